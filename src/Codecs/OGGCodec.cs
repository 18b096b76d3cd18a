/*
 * Keeps the OGG recording settings as bindable properties. It persists sample rate, channels,
 * bytes per sample and nominal bit rate through the application value store. Load checks each
 * value against a fixed list or range before assigning the field, and Store writes the same four
 * fields back under matching keys.
 */
using AudioRecorderFree.Classes;
using AudioRecorderFree.Interfaces;

namespace AudioRecorderFree.Codecs
{
    public class OGGCodec : BaseBindingItem, ICodec
    {
        private int[] sampleRates = { 8000, 11025, 16000, 22050, 32000, 44100, 48000 };
        /// <summary>
        /// These are the nominal bit rates in kBit/s. A stored value that is not in this list is
        /// replaced by the last entry, 500.
        /// </summary>
        private int[] bitrates = { 64, 96, 112, 128, 160, 192, 224, 256, 320, 500 };

        public string Name => "OGG";
        public string ID => "ogg";
        public virtual bool IsDeviceFormat => false;
        public string[] FileExtension => new string[] { ".ogg" };

        private int sampleRate = 44100;
        public int SampleRate { get => sampleRate; set { sampleRate = value; OnPropertyChanged(nameof(SampleRate)); } }
        private int channels = 2;
        /// <summary>
        /// Always reports 2 channels. An assignment is discarded and only raises a change
        /// notification.
        /// </summary>
        public int Channels { get => 2; set => OnPropertyChanged(nameof(Channels)); }
        private int kBitRateNominal = 192;
        private int bytesPerSample = 2;
        public int BytesPerSample { get => bytesPerSample; set { bytesPerSample = value; OnPropertyChanged(nameof(BytesPerSample)); OnPropertyChanged(nameof(BitsPerSample)); } }
        /// <summary>
        /// Setting bits uses integer division by eight, so 16 bits sets 2 bytes and 8 sets 1. Both
        /// setters notify both names, so bound views of either one stay in step.
        /// </summary>
        public int BitsPerSample { get => bytesPerSample * 8; set { bytesPerSample = value / 8; OnPropertyChanged(nameof(BitsPerSample)); OnPropertyChanged(nameof(BytesPerSample)); } }
        /// <summary>
        /// AudioQuality always reads 0 and ignores assignments. KBitRateMin and KBitRateMax are
        /// plain values that start at 0.
        /// </summary>
        public double AudioQuality { get => 0; set { } }
        public int KBitRateNominal { get => kBitRateNominal; set { kBitRateNominal = value; OnPropertyChanged(nameof(KBitRateNominal)); } }
        public int KBitRateMin { get; set; } = 0;
        public int KBitRateMax { get; set; } = 0;
        public Types.Quality Quality { get; set; } = Types.Quality.CUSTOM;

        public string SettingsPage => "Codecs/OGG/OGGSettings.xaml";

        public void Load(string baseID)
        {
            // Keys come from baseID with %SETTING% replaced by each setting's name. An unlisted
            // sample rate such as 96000 becomes 48000.
            sampleRate = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), 44100);
            if (System.Array.IndexOf(sampleRates, sampleRate) == -1)
                sampleRate = sampleRates[sampleRates.Length - 1];
            channels = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), 2);
            if (channels != 1 && channels != 2)
                channels = 2;
            bytesPerSample = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), 2);
            if (bytesPerSample != 1 && bytesPerSample != 2)
                bytesPerSample = 2;
            // The bit rate is loaded last. The fallback 320 is listed and kept, while an unlisted
            // 100 becomes 500.
            kBitRateNominal = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), 320);
            if (System.Array.IndexOf(bitrates, kBitRateNominal) == -1)
                kBitRateNominal = bitrates[bitrates.Length - 1];
        }

        public void Store(string baseID)
        {
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), sampleRate);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), channels);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), bytesPerSample);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), kBitRateNominal);
        }
        /// <summary>
        /// At 48000 Hz and 192 kBit/s, the default separator gives OGG, 48000 Hz and 192 kBit/s on
        /// separate lines.
        /// </summary>
        public string ToString(string sSeparator = "\n") => Name + sSeparator + SampleRate + " Hz" + sSeparator + KBitRateNominal + " kBit/s";
    }
}
