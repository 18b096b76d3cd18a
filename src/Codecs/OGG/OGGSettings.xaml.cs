/*
 * Codec settings panel whose override compares each of four quality toggle buttons with the
 * inherited Codec, sets their checked states, and returns the matching button to the base class.
 */
using System.Windows;
using System.Windows.Controls;
using AudioRecorderFree.Controls.Codec;

namespace AudioRecorderFree.Codecs.OGG
{
	public partial class OGGSettings : CodecSettingsBase
	{
		public OGGSettings()
		{
			InitializeComponent();
		}
		

		#region Overrides of CodecSettingsBase

		protected override QualityToggleButton DoUpdateQualityCheckedStates()
		{
			// Every state is assigned before the first return, so buttons that don't match Codec
			// end up unchecked.
			BtnMedium.IsChecked = BtnMedium.IsQuality( Codec );
			BtnGood.IsChecked = BtnGood.IsQuality( Codec );
			BtnCd.IsChecked= BtnCd.IsQuality( Codec );
		    BtnHq.IsChecked = BtnHq.IsQuality( Codec );
		    // Checked in the order Medium, Good, Cd, Hq, so the first match is returned.
		    if (BtnMedium.IsChecked.Value)
		        return BtnMedium;
		    if (BtnGood.IsChecked.Value)
		        return BtnGood;
            if (BtnCd.IsChecked.Value)
		        return BtnCd;
		    if (BtnHq.IsChecked.Value)
		        return BtnHq;

		    // No preset matches Codec, so all four buttons are unchecked.
		    return null;
		}
      
		#endregion
	}
}
