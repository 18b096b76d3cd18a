/*
 * Keeps uncompressed WAVE recording settings as bindable properties. It persists sample rate,
 * channels and bytes per sample through the application value store. Load checks each value and
 * substitutes a default when it is out of range, and Store writes the same three fields back under
 * matching keys. AudioQuality and KBitRateNominal always read 0 and discard assignments.
 */
using AudioRecorderFree.Classes;
using AudioRecorderFree.Interfaces;

namespace AudioRecorderFree.Codecs
{
    /// <summary>
    /// Represents a codec for saving audio as uncompressed WAVE format.
    /// </summary>
    public class WAVCodec : BaseBindingItem, ICodec
    {
        /// <summary>
        /// These are the accepted rates. An unlisted stored rate such as 11025 falls back to the
        /// last entry, 48000.
        /// </summary>
        private int[] sampleRates = { 8000, 16000, 22050, 32000, 44100, 48000 };

        public string Name => "WAV";
        public string ID => "wav";
        public virtual bool IsDeviceFormat => false;
        public string[] FileExtension => new string[] { ".wav" };

        private int sampleRate = 44100;
        public int SampleRate { get => sampleRate; set { sampleRate = value; OnPropertyChanged(nameof(SampleRate)); } }
        private int channels = 2;
        public int Channels { get => channels; set { channels = value; OnPropertyChanged(nameof(Channels)); } }
        private int bytesPerSample = 2;
        public int BytesPerSample { get => bytesPerSample; set { bytesPerSample = value; OnPropertyChanged(nameof(BytesPerSample)); OnPropertyChanged(nameof(BitsPerSample)); } }
        /// <summary>
        /// Setting bits uses integer division by eight: 16 bits sets 2 bytes, 8 sets 1, and 12 also
        /// sets 1. Both names are notified, so either binding refreshes.
        /// </summary>
        public int BitsPerSample { get => bytesPerSample * 8; set { bytesPerSample = value / 8; OnPropertyChanged(nameof(BitsPerSample)); OnPropertyChanged(nameof(BytesPerSample)); } }
        public double AudioQuality { get => 0; set { } }
        public int KBitRateNominal { get => 0; set { } }
        public int KBitRateMin { get; set; } = 0;
        public int KBitRateMax { get; set; } = 0;
        public Types.Quality Quality { get; set; } = Types.Quality.CUSTOM;

        public string SettingsPage => "Codecs/WAV/WAVSettings.xaml";

        public void Load(string baseID)
        {
            // Each key is baseID with %SETTING% replaced by the setting name. The fields are
            // assigned directly, so no change notifications fire while loading.
            sampleRate = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), 44100);
            if (System.Array.IndexOf(sampleRates, sampleRate) == -1)
                sampleRate = sampleRates[sampleRates.Length - 1];
            channels = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), 2);
            if (channels != 1 && channels != 2)
                channels = 2;
            // Only 1 or 2 bytes per sample are kept, so loading yields an 8-bit or 16-bit format;
            // any other value becomes 2.
            bytesPerSample = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), 2);
            if (bytesPerSample != 1 && bytesPerSample != 2)
                bytesPerSample = 2;
        }

        public void Store(string baseID)
        {
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), sampleRate);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), channels);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), bytesPerSample);
        }
        /// <summary>
        /// Unlike the compressed codecs, this summary ends with bit depth. At 44100 Hz and 2 bytes,
        /// it reads WAV, 44100 Hz and 16 Bit.
        /// </summary>
        public string ToString(string sSeparator = "\n") => Name + sSeparator + SampleRate + " Hz" + sSeparator + BitsPerSample + " Bit";
    }
}
