/*
 * Keeps the MP3 recording settings (channels, nominal bit rate, sample rate and sample size) as
 * bindable properties. Load reads them from the application value store and checks each against a
 * fixed list or range, and Store writes them back. The setters raise change notifications,
 * including for paired or derived property names. Load sets the fields directly, so bindings are
 * not told about loaded values.
 */
using AudioRecorderFree.Classes;
using AudioRecorderFree.Interfaces;

namespace AudioRecorderFree.Codecs
{
    internal class MP3Codec : BaseBindingItem, ICodec
    {
        /// <summary>
        /// Load falls back to the last entry of each list, 48000 Hz or 320 kBit/s, when a stored
        /// value is not listed.
        /// </summary>
        private int[] sampleRates = { 8000, 11025, 16000, 22050, 32000, 44100, 48000 };
        private int[] bitrates = { 32, 64, 96, 128, 160, 192, 256, 320 };

        /// <summary>
        /// Name and ID are virtual, so a derived codec can report different identifiers.
        /// </summary>
        public virtual string Name => "MP3";
        public virtual string ID => "mp3";
        public virtual bool IsDeviceFormat => false;
        public string[] FileExtension => new string[] { ".mp3" };

        private int sampleRate = 44100;
        /// <summary>
        /// The setter also raises a change notification under the name SampleRateIndex, so bindings
        /// on that name refresh.
        /// </summary>
        public int SampleRate { get => sampleRate; set { sampleRate = value; OnPropertyChanged(nameof(SampleRate)); OnPropertyChanged("SampleRateIndex"); } }
        private int channels = 2;
        public int Channels { get => channels; set { channels = value; OnPropertyChanged(nameof(Channels)); } }
        private int kBitRateNominal = 192;
        private int bytesPerSample = 2;
        public int BytesPerSample { get => bytesPerSample; set { bytesPerSample = value; OnPropertyChanged(nameof(BytesPerSample)); OnPropertyChanged(nameof(BitsPerSample)); } }
        /// <summary>
        /// Setting bits divides by eight with integer division: 16 gives 2 bytes, 12 gives 1, and
        /// any value below 8 gives 0.
        /// </summary>
        public int BitsPerSample { get => bytesPerSample * 8; set { bytesPerSample = value/8; OnPropertyChanged(nameof(BitsPerSample)); OnPropertyChanged(nameof(BytesPerSample)); } }
        public int BytesPerSampleIndex { get; set; } = 0;
        public double AudioQuality { get => 0; set { } }
        public int KBitRateNominal { get => kBitRateNominal; set { kBitRateNominal = value; OnPropertyChanged(nameof(KBitRateNominal)); } }
        /// <summary>
        /// The minimum and maximum bit rates always read -1 and ignore assignments.
        /// </summary>
        public int KBitRateMin { get => -1; set { } }
        public int KBitRateMax { get => -1; set { } }
        public string SettingsPage => "Codecs/MP3/MP3Settings.xaml";

        public void Load(string baseID)
        {
            channels = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), 2);
            if (channels != 1 && channels != 2)
                channels = 2;
            kBitRateNominal = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), 320);
            // The fallback default 320 is in the list and is kept. A stored 100 is not listed and
            // becomes 320.
            if (System.Array.IndexOf(bitrates, kBitRateNominal) == -1)
                kBitRateNominal = bitrates[bitrates.Length-1];
            sampleRate = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), 44100);
            if (System.Array.IndexOf(sampleRates, sampleRate) == -1)
                sampleRate = sampleRates[sampleRates.Length - 1];
            bytesPerSample = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), 2);
            // Only 1 or 2 bytes per sample survive loading; any other value becomes 2.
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
        /// At 44100 Hz and 192 kBit/s with the default separator, this gives three lines: MP3,
        /// 44100 Hz and 192 kBit/s.
        /// </summary>
        public string ToString(string sSeparator = "\n") => Name + sSeparator + SampleRate + " Hz" + sSeparator + KBitRateNominal + " kBit/s";
    }
}
