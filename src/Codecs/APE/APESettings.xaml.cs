/*
 * Codec settings panel that keeps its four quality toggle buttons in step with the inherited Codec
 * and gives the base class the button that matches it.
 */
using System.Windows.Controls;
using AudioRecorderFree.Controls.Codec;

namespace AudioRecorderFree.Codecs.APE
{
	public partial class APESettings : CodecSettingsBase
	{
		public APESettings()
		{
			InitializeComponent();
		}

		
		#region Overrides of CodecSettingsBase

		protected override QualityToggleButton DoUpdateQualityCheckedStates()
		{
			// Each button's state is set before any return, so buttons that no longer match Codec
			// are unchecked.
			BtnMedium.IsChecked = BtnMedium.IsQuality(Codec);
			BtnGood.IsChecked = BtnGood.IsQuality(Codec);
			BtnCd.IsChecked = BtnCd.IsQuality(Codec);
			BtnHq.IsChecked = BtnHq.IsQuality(Codec);
			// If several buttons match, the first in the order Medium, Good, Cd, Hq is returned,
			// but all of them stay checked.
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
