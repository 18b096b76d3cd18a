/*
 * Keeps the Opus recording settings as bindable properties. It persists channels, nominal bit
 * rate, sample rate and bytes per sample through the application value store. Load checks each
 * value against a fixed list or the range 1 to 2 and substitutes a default otherwise. Store writes
 * the same fields under the same keys in the same order.
 */
using AudioRecorderFree.Classes;
using AudioRecorderFree.Interfaces;

namespace AudioRecorderFree.Codecs
{
    internal class OPUSCodec : BaseBindingItem, ICodec
    {
        /// <summary>
        /// These are the accepted sample rates. An unlisted stored rate falls back to the last
        /// entry, 48000, so a stored 22050 becomes 48000.
        /// </summary>
        private int[] sampleRates = {8000 , 12000, 16000, 24000, 44100, 48000 };
        /// <summary>
        /// These are the accepted nominal bit rates in kBit/s; an unlisted value falls back to 510.
        /// </summary>
        private int[] bitrates = { 64, 96, 128, 160, 192, 256, 320 , 510};

        public string Name => "OPUS";
        public string ID => "opus";
        public virtual bool IsDeviceFormat => false;
        public string[] FileExtension => new string[] { ".opus" };

        private int sampleRate = 44100;
        /// <summary>
        /// Besides SampleRate, the setter raises a change notification under the name
        /// SampleRateIndex.
        /// </summary>
        public int SampleRate { get => sampleRate; set { sampleRate = value; OnPropertyChanged(nameof(SampleRate)); OnPropertyChanged("SampleRateIndex"); } }
        private int channels = 2;
        public int Channels { get => channels; set { channels = value; OnPropertyChanged(nameof(Channels)); } }
        /// <summary>
        /// Starts at 160 kBit/s until Load replaces it.
        /// </summary>
        private int kBitRateNominal = 160;
        private int bytesPerSample = 2;
        public int BytesPerSample { get => bytesPerSample; set { bytesPerSample = value; OnPropertyChanged(nameof(BytesPerSample)); OnPropertyChanged(nameof(BitsPerSample)); } }
        /// <summary>
        /// Bits are turned into bytes by integer division, so 16 sets 2 and 24 sets 3. These
        /// setters apply no range check, unlike Load.
        /// </summary>
        public int BitsPerSample { get => bytesPerSample * 8; set { bytesPerSample = value / 8; OnPropertyChanged(nameof(BitsPerSample)); OnPropertyChanged(nameof(BytesPerSample)); } }
        public int BytesPerSampleIndex { get; set; } = 0;
        public double AudioQuality { get => 0; set { } }
        public int KBitRateNominal { get => kBitRateNominal; set { kBitRateNominal = value; OnPropertyChanged(nameof(KBitRateNominal)); } }
        /// <summary>
        /// The minimum and maximum bit rates always read -1 and ignore assignments.
        /// </summary>
        public int KBitRateMin { get => -1; set { } }
        public int KBitRateMax { get => -1; set { } }
        public string SettingsPage => "Codecs/OPUS/OPUSSettings.xaml";

        public void Load(string baseID)
        {
            channels = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), 2);
            if (channels != 1 && channels != 2)
                channels = 2;
            // Loading raises no change notifications. The fallback 320 is listed and kept, while a
            // stored 500 is unlisted and becomes 510.
            kBitRateNominal = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), 320);
            if (System.Array.IndexOf(bitrates, kBitRateNominal) == -1)
                kBitRateNominal = bitrates[bitrates.Length - 1];
            sampleRate = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), 44100);
            if (System.Array.IndexOf(sampleRates, sampleRate) == -1)
                sampleRate = sampleRates[sampleRates.Length - 1];
            bytesPerSample = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), 2);
            if (bytesPerSample != 1 && bytesPerSample != 2)
                bytesPerSample = 2;
        }

        public void Store(string baseID)
        {
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), channels);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), kBitRateNominal);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), sampleRate);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), bytesPerSample);
        }
        /// <summary>
        /// At 48000 Hz and 160 kBit/s, this yields OPUS, 48000 Hz and 160 kBit/s, joined by the
        /// separator (a newline by default).
        /// </summary>
        public string ToString(string sSeparator = "\n") => Name + sSeparator + SampleRate + " Hz" + sSeparator + KBitRateNominal + " kBit/s";
    }
}
