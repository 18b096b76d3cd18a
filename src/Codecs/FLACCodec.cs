/*
 * Keeps the FLAC recording settings as bindable properties and persists three of them. Load reads
 * sample rate, channels and bytes per sample from the application value store and replaces any
 * out-of-range value. Store writes the same three fields back under the same keys. The bit rate
 * and quality members are plain holders that are never loaded or stored.
 */
using AudioRecorderFree.Classes;
using AudioRecorderFree.Interfaces;

namespace AudioRecorderFree.Codecs
{
    internal class FLACCodec : BaseBindingItem, ICodec
    {
        /// <summary>
        /// These are the accepted sample rates. Load replaces any stored rate that is not in this
        /// list with the last entry, 48000.
        /// </summary>
        private int[] sampleRates = { 16000, 22050, 32000, 44100, 48000 };

        public string Name => "FLAC";
        public string ID => "flac";
        public virtual bool IsDeviceFormat => false;
        public string[] FileExtension => new string[] { ".flac" };

        private int sampleRate = 44100;
        public int SampleRate { get => sampleRate; set { sampleRate = value; OnPropertyChanged(nameof(SampleRate)); } }
        private int channels = 2;
        public int Channels { get => channels; set { channels = value; OnPropertyChanged(nameof(Channels)); } }
        private int bytesPerSample = 2;
        /// <summary>
        /// Both sample-size properties report a fixed 16-bit format (2 bytes) and discard
        /// assignments.
        /// </summary>
        public int BytesPerSample { get => 2; set { } }
        public int BitsPerSample { get => 16; set { } }
        public double AudioQuality { get; set; } = 0;
        public int KBitRateNominal { get; set; } = 0;
        public int KBitRateNominalIndex { get; set; } = 0;
        public int KBitRateMin { get; set; } = 0;
        public int KBitRateMax { get; set; } = 0;
        public Types.Quality Quality { get; set; } = Types.Quality.CUSTOM;

        public string SettingsPage => "Codecs/FLAC/FLACSettings.xaml";

        public void Load(string baseID)
        {
            // Each key is baseID with its %SETTING% placeholder replaced by the setting's name, so
            // one template yields a separate key per setting. The fields are assigned directly, so
            // no change notification is raised while loading. A stored 44100 is kept, and a stored
            // 96000 becomes 48000.
            sampleRate = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), 44100);
            if (System.Array.IndexOf(sampleRates, sampleRate) == -1)
                sampleRate = sampleRates[sampleRates.Length - 1];
            channels = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), 2);
            if (channels != 1 && channels != 2)
                channels = 2;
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
        /// With the default separator, a 44100 Hz setting yields "FLAC" and "44100 Hz" on two
        /// lines.
        /// </summary>
        public string ToString(string sSeparator = "\n") => Name + sSeparator + SampleRate + " Hz";
    }
}
