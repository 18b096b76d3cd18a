/*
 * Codec settings panel whose override checks or unchecks each of four quality buttons against the
 * inherited Codec and reports the button that matches.
 */
using System.Windows.Controls;
using AudioRecorderFree.Controls.Codec;

namespace AudioRecorderFree.Codecs.FLAC
{
	public partial class FLACSettings : CodecSettingsBase
	{
		public FLACSettings()
		{
			InitializeComponent();
		}
		#region Overrides of CodecSettingsBase

		
		protected override QualityToggleButton DoUpdateQualityCheckedStates()
		{
			// All four states are refreshed first, so a button that matched an earlier Codec is
			// unchecked here.
			BtnMedium.IsChecked = BtnMedium.IsQuality(Codec);
			BtnGood.IsChecked = BtnGood.IsQuality(Codec);
			BtnCd.IsChecked = BtnCd.IsQuality(Codec);
			BtnHq.IsChecked = BtnHq.IsQuality(Codec);
			// The order Medium, Good, Cd, Hq decides which button is returned when more than one
			// matches.
			if (BtnMedium.IsChecked.Value)
				return BtnMedium;
			if (BtnGood.IsChecked.Value)
				return BtnGood;
			if (BtnCd.IsChecked.Value)
				return BtnCd;
			if (BtnHq.IsChecked.Value)
				return BtnHq;

			return null;
		}
      
		#endregion
	}
}
