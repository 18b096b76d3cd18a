/*
 * Describes the APE output format for the codec interface: a fixed name, id and .ape extension, a
 * settings page path, and a sample rate and channel count that raise change notifications when set
 * through their properties. Load and Store persist the rate, the channels and a bytes-per-sample
 * value through the application value store. Each key is formed by putting a setting name in place
 * of the "%SETTING%" marker in the caller's base id. Load checks each value it reads against the
 * accepted set before keeping it. The bitrate, quality and audio-quality values are plain
 * auto-properties that are not persisted here.
 */
using AudioRecorderFree.Interfaces;
using AudioRecorderFree.Types;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace AudioRecorderFree.Codecs
{
    internal class APECodec : Classes.BaseBindingItem, ICodec
    {
        /// <summary>
        /// The rates Load accepts; the last entry is the fallback for any other stored value.
        /// </summary>
        int[] sampleRates = new int[] { 16000, 22050, 32000, 44100, 48000 };

        int sampleRate = 44100;
        int channels = 2;
        int bytesPerSample = 2;

        public APECodec()
        {
        }

        public string Name
        {
            get
            {
                return "APE";
            }
        }

        public string ID
        {
            get
            {
                return "ape";
            }
        }

        public virtual bool IsDeviceFormat
        {
            get
            {
                return false;
            }
        }

        public string[] FileExtension
        {
            get
            {
                return new string[] { ".ape" };
            }
        }

        public int SampleRate
        {
            get
            {
                return sampleRate;
            }
            set
            {
                sampleRate = value;
                OnPropertyChanged("SampleRate");
            }
        }

        public int Channels
        {
            get
            {
                return channels;
            }
            set
            {
                channels = value;
                OnPropertyChanged("Channels");
            }
        }

        /// <summary>
        /// Fixed at 2 whatever the field holds, and assignments are discarded, so BitsPerSample is
        /// always 16.
        /// </summary>
        public int BytesPerSample
        {
            get
            {
                return 2;
            }
            set
            {

            }
        }

        public int BitsPerSample
        {
            get
            {
                return BytesPerSample * 8;
            }
            set
            {

            }
        }

        public double AudioQuality
        {
            get;
            set;
        }

        public int KBitRateNominal
        {
            get;
            set;
        }
        public int KBitRateNominalIndex
        {
            get;
            set;
        }

        public int KBitRateMin
        {
            get;
            set;
        }

        public int KBitRateMax
        {
            get;
            set;
        }

        public Quality Quality
        {
            get;
            set;
        }

        public string SettingsPage
        {
            get
            {
                return @"Codecs/APE/APESettings.xaml";
            }
        }

        public void Load(string baseID)
        {
            // Writes the fields directly rather than through the properties, so loading raises no
            // change notification.
            sampleRate = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), 44100);
            // A stored rate outside the list, such as 11025, becomes 48000.
            if (System.Array.IndexOf(sampleRates, sampleRate) == -1)
            {
                sampleRate = sampleRates[sampleRates.Length - 1];
            }
            channels = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), 2);
            // Any count other than 1 or 2, including 0 or a negative value, resets to stereo.
            if (channels != 1 && channels != 2) channels = 2;
            bytesPerSample = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), 2);
            if (bytesPerSample != 1 && bytesPerSample != 2) bytesPerSample = 2;
        }

        /// <summary>
        /// Uses the same keys as Load, so a stored value reads back unchanged if it is in the
        /// accepted set.
        /// </summary>
        public void Store(string baseID)
        {
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), sampleRate);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), channels);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), bytesPerSample);
        }

        public string ToString(string sSeparator = "\n")
        {
            // With the default separator this gives "APE\n44100 Hz".
            return Name + sSeparator + SampleRate + " Hz";
        }
    }
}
