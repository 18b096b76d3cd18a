/*
 * Codec settings panel that syncs four quality toggle buttons with the inherited Codec and returns
 * the one that matches to the base class.
 */
using AudioRecorderFree.Controls.Codec;
using System.Windows.Controls;
namespace AudioRecorderFree.Codecs.MP3
{
	public partial class MP3Settings : CodecSettingsBase
	{
		public MP3Settings()
		{
			InitializeComponent();
		}

		protected override QualityToggleButton DoUpdateQualityCheckedStates()
		{
			// All four buttons are updated before returning, so stale checks are cleared.
			BtnMedium.IsChecked = BtnMedium.IsQuality( Codec );
			BtnGood.IsChecked = BtnGood.IsQuality( Codec );
			BtnCd.IsChecked = BtnCd.IsQuality( Codec );
			BtnHq.IsChecked = BtnHq.IsQuality( Codec );

			// When several match, the earliest of Medium, Good, Cd, Hq wins.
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
	}
}
