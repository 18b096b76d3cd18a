/*
 * Codec settings panel that keeps four quality toggle buttons in step with the inherited Codec and
 * tells the base class which one is selected.
 */
using System.Windows.Controls;
using AudioRecorderFree.Controls.Codec;

namespace AudioRecorderFree.Codecs.OPUS
{
	public partial class OPUSSettings : CodecSettingsBase
	{
		public OPUSSettings()
		{
			InitializeComponent();
		}

		
		#region Overrides of CodecSettingsBase

		protected override QualityToggleButton DoUpdateQualityCheckedStates()
		{
			// Each button is refreshed before any return, so a button that no longer matches is
			// cleared.
			BtnMedium.IsChecked = BtnMedium.IsQuality(Codec);
			BtnGood.IsChecked = BtnGood.IsQuality(Codec);
			BtnCd.IsChecked = BtnCd.IsQuality(Codec);
			BtnHq.IsChecked = BtnHq.IsQuality(Codec);
			// If several buttons match, the first of Medium, Good, Cd, Hq is returned, though all
			// of them stay checked.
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
