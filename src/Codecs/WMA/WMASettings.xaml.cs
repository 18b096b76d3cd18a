/*
 * Codec settings panel that checks each of four quality toggle buttons against the inherited Codec
 * and returns the matching one to the base class.
 */
using System.Windows.Controls;
using AudioRecorderFree.Controls.Codec;

namespace AudioRecorderFree.Codecs.WMA
{
	public partial class WMASettings : CodecSettingsBase
	{
		public WMASettings()
		{
			InitializeComponent();
		}

		
		#region Overrides of CodecSettingsBase

		protected override QualityToggleButton DoUpdateQualityCheckedStates()
		{
			// Each button's state is set before any return, so buttons that don't match Codec are
			// unchecked.
			BtnMedium.IsChecked = BtnMedium.IsQuality(Codec);
			BtnGood.IsChecked = BtnGood.IsQuality(Codec);
			BtnCd.IsChecked = BtnCd.IsQuality(Codec);
			BtnHq.IsChecked = BtnHq.IsQuality(Codec);
			// When several buttons match, the earliest of Medium, Good, Cd, Hq is returned and the
			// others stay checked.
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
