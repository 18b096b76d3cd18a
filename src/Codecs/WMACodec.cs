/*
 * Keeps the WMA recording settings as bindable properties. It persists sample rate, channels,
 * nominal bit rate and bytes per sample through the application value store. Load checks each
 * value against a fixed list or the range 1 to 2 and replaces anything else. Store writes the four
 * values back under the same keys.
 */
using AudioRecorderFree.Classes;
using AudioRecorderFree.Interfaces;
using System.Windows.Controls;

namespace AudioRecorderFree.Codecs
{
    internal class WMACodec : BaseBindingItem, ICodec
    {
        /// <summary>
        /// These are the accepted sample rates. An unlisted stored rate falls back to the last
        /// entry, 48000, so a stored 8000 becomes 48000.
        /// </summary>
        private int[] sampleRates = { 11000, 16000, 22100, 32000, 44100, 48000 };
        /// <summary>
        /// These are the nominal bit rates in kBit/s. The largest, and the fallback for an unlisted
        /// value, is 192.
        /// </summary>
        private int[] bitrates = {  8, 10, 12, 16, 20, 32, 40, 48, 64, 96, 128, 160, 192  };

        /// <summary>
        /// Name and ID are virtual, so a derived codec can report different identifiers.
        /// </summary>
        public virtual string Name => "WMA";
        public virtual string ID => "wma";
        public virtual bool IsDeviceFormat => false;
        public string[] FileExtension => new string[] { ".wma" };
        /// <summary>
        /// Always returns null. SettingsPage names a settings view by path.
        /// </summary>
        public ContentControl Settings => null;

        private int sampleRate = 44100;
        public int SampleRate { get => sampleRate; set { sampleRate = value; OnPropertyChanged(nameof(SampleRate)); } }
        private int channels = 2;
        public int Channels { get => channels; set { channels = value; OnPropertyChanged(nameof(Channels)); } }
        private int kBitRateNominal = 160;
        private int bytesPerSample = 2;
        public int BytesPerSample { get => bytesPerSample; set { bytesPerSample = value; OnPropertyChanged(nameof(BytesPerSample)); OnPropertyChanged(nameof(BitsPerSample)); } }
        /// <summary>
        /// Setting bits uses integer division by eight, so 16 bits sets 2 bytes and 8 sets 1. Both
        /// names are notified on every change.
        /// </summary>
        public int BitsPerSample { get => bytesPerSample * 8; set { bytesPerSample = value / 8; OnPropertyChanged(nameof(BitsPerSample)); OnPropertyChanged(nameof(BytesPerSample)); } }
        public double AudioQuality { get; set; } = 0;
        public int KBitRateNominal { get => kBitRateNominal; set { kBitRateNominal = value; OnPropertyChanged(nameof(KBitRateNominal)); } }
        public int KBitRateMin { get; set; } = 0;
        public int KBitRateMax { get; set; } = 0;
        public Types.Quality Quality { get; set; } = Types.Quality.CUSTOM;

        public string SettingsPage => "Codecs/WMA/WMASettings.xaml";

        public void Load(string baseID)
        {
            sampleRate = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), 44100);
            if (System.Array.IndexOf(sampleRates, sampleRate) == -1)
                sampleRate = sampleRates[sampleRates.Length - 1];
            channels = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), 2);
            if (channels != 1 && channels != 2)
                channels = 2;
            // A loaded value of 192000 is not in the list, so it is replaced by 192. A stored 128
            // is kept as is.
            kBitRateNominal = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), 192000);
            if (System.Array.IndexOf(bitrates, kBitRateNominal) == -1)
                kBitRateNominal = bitrates[bitrates.Length - 1];
            bytesPerSample = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), 2);
            if (bytesPerSample != 1 && bytesPerSample != 2)
                bytesPerSample = 2;
        }

        public void Store(string baseID)
        {
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), sampleRate);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), channels);
            // Reads the nominal bit rate through the property, which returns the same field.
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), KBitRateNominal);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), bytesPerSample);
        }
        /// <summary>
        /// At 44100 Hz and 192 kBit/s, the default separator gives WMA, 44100 Hz and 192 kBit/s on
        /// separate lines.
        /// </summary>
        public string ToString(string sSeparator = "\n") => Name + sSeparator + SampleRate + " Hz" + sSeparator + kBitRateNominal + " kBit/s";
    }
}
