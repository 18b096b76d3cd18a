/*
 * Codec settings panel whose override marks each of four quality buttons checked only if it
 * matches the inherited Codec, then returns the matching button.
 */
using System.Windows.Controls;
using AudioRecorderFree.Controls.Codec;
namespace AudioRecorderFree.Codecs.WAV
{
	public partial class WAVSettings : CodecSettingsBase
	{
		public WAVSettings()
		{
			InitializeComponent();
		}

		
		#region Overrides of CodecSettingsBase

		protected override QualityToggleButton DoUpdateQualityCheckedStates()
		{
			// All four states are written first, so a button left over from an earlier Codec is
			// unchecked.
			BtnMedium.IsChecked = BtnMedium.IsQuality(Codec);
			BtnGood.IsChecked = BtnGood.IsQuality(Codec);
			BtnCd.IsChecked = BtnCd.IsQuality(Codec);
			BtnHq.IsChecked = BtnHq.IsQuality(Codec);
			// The order Medium, Good, Cd, Hq picks the returned button when more than one matches.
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
