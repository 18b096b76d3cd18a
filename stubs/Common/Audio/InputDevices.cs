// Stand-in for the proprietary Peru framework's media types (Peru.Types.MediaAPI,
// Peru.Types.AudioDeviceState) and audio input devices (Peru.Media): there is no sound card, so
// each input is a device stand-in that records a test tone in real time while it is recording.
using System;
using System.Diagnostics;

namespace Peru.Types
{
    public enum MediaAPI
    {
        UNKNOWN = 0,
        MMSystem = 1,
        DirectShow = 2,
        WASAPI = 3
    }

    public enum AudioDeviceState
    {
        AUDIO_DEVICE_STATE_UNKNOWN = 0,
        AUDIO_DEVICE_STATE_ACTIVE = 1,
        AUDIO_DEVICE_STATE_DISABLED = 2,
        AUDIO_DEVICE_STATE_UNPLUGGED = 3,
        RECORDING = 4,
        RECORDING_PAUSED = 5
    }
}

namespace Peru.Media
{
    using Peru.Types;

    /// <summary>
    /// A capture format of an input device.
    /// </summary>
    public class AudioFormat : IDisposable
    {
        internal AudioFormat(int sampleRate, int channels, int bytesPerSample)
        {
            SampleRate = sampleRate;
            Channels = channels;
            BytesPerSample = bytesPerSample;
        }

        internal int SampleRate { get; private set; }
        internal int Channels { get; private set; }
        internal int BytesPerSample { get; private set; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// An input that records a 440 Hz test tone (half scale, times Volume) in real time between
    /// StartRecording and PauseRecording or Close. Each object is its own handle on the input.
    /// </summary>
    public class AudioInDevice : IDisposable
    {
        private readonly Stopwatch m_recordClock = new Stopwatch();    // runs only while recording
        private readonly object m_lock = new object();
        private readonly int m_id;
        private AudioFormat m_format = null;
        private long m_framesRead = 0;
        private bool m_bDisposed = false;

        internal AudioInDevice(int id, string name, MediaAPI api, bool isLoopBack)
        {
            m_id = id;
            Name = name;
            MediaAPI = api;
            IsLoopBack = isLoopBack;
            State = AudioDeviceState.AUDIO_DEVICE_STATE_ACTIVE;
            Volume = 1.0;
        }

        public string Name { get; private set; }
        public MediaAPI MediaAPI { get; private set; }
        public bool IsLoopBack { get; private set; }
        public AudioDeviceState State { get; private set; }

        /// <summary>
        /// Input gain, 0..1.
        /// </summary>
        public double Volume { get; set; }

        public IntPtr Instance
        {
            get { return m_bDisposed ? IntPtr.Zero : new IntPtr(m_id); }
        }

        public bool IsOpened
        {
            get { return m_format != null; }
        }

        /// <summary>
        /// The input captures 16-bit mono or stereo at 44.1 or 48 kHz: the nearest of these.
        /// </summary>
        public AudioFormat FindBestFittingAudioFormat(int sampleRate, int channels, int bytesPerSample)
        {
            return new AudioFormat(sampleRate > 46050 ? 48000 : 44100, channels < 2 ? 1 : 2, 2);
        }

        public void Open(AudioFormat format)
        {
            Close();
            // A copy: the caller disposes its format after opening.
            m_format = new AudioFormat(format.SampleRate, format.Channels, format.BytesPerSample);
        }

        public void Close()
        {
            lock (m_lock)
            {
                m_format = null;
                m_recordClock.Reset();
                m_framesRead = 0;
                State = AudioDeviceState.AUDIO_DEVICE_STATE_ACTIVE;
            }
        }

        /// <summary>
        /// Starts recording, or resumes it after a pause.
        /// </summary>
        public void StartRecording()
        {
            lock (m_lock)
            {
                m_recordClock.Start();
                State = AudioDeviceState.RECORDING;
            }
        }

        public void PauseRecording()
        {
            lock (m_lock)
            {
                if (State != AudioDeviceState.RECORDING)
                    return;
                m_recordClock.Stop();
                State = AudioDeviceState.RECORDING_PAUSED;
            }
        }

        /// <summary>
        /// The frames recorded since the last call, as samples in -1..1 interleaved in the open
        /// format's channels, or null when nothing new was recorded.
        /// </summary>
        internal float[] Read(out int sampleRate, out int channels)
        {
            lock (m_lock)
            {
                sampleRate = m_format == null ? 0 : m_format.SampleRate;
                channels = m_format == null ? 0 : m_format.Channels;
                if (m_format == null)
                    return null;

                long frames = (long)(m_recordClock.Elapsed.TotalSeconds * sampleRate) - m_framesRead;
                if (frames <= 0)
                    return null;

                float[] samples = new float[frames * channels];
                for (long i = 0; i < frames; i++)
                {
                    float s = (float)(0.5 * Volume * Math.Sin(2 * Math.PI * 440 * (m_framesRead + i) / sampleRate));
                    for (int c = 0; c < channels; c++)
                        samples[i * channels + c] = s;
                }
                m_framesRead += frames;
                return samples;
            }
        }

        public void Dispose()
        {
            Close();
            m_bDisposed = true;
        }
    }

    /// <summary>
    /// The inputs: one per media API; the loop-back input is offered separately.
    /// </summary>
    public class AudioInDeviceList
    {
        internal AudioInDeviceList()
        {
        }

        public int Count
        {
            get { return 3; }
        }

        public AudioInDevice this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return new AudioInDevice(1, "Microphone (Test Tone)", MediaAPI.MMSystem, false);
                    case 1: return new AudioInDevice(2, "Microphone (Test Tone)", MediaAPI.DirectShow, false);
                    case 2: return new AudioInDevice(3, "Microphone (Test Tone)", MediaAPI.WASAPI, false);
                    default: throw new ArgumentOutOfRangeException("index");
                }
            }
        }

        public AudioInDevice DefaultLoopBackDevice
        {
            get { return new AudioInDevice(4, "Stereo Mix (Test Tone)", MediaAPI.WASAPI, true); }
        }

        public AudioInDevice SystemDefault
        {
            get { return this[2]; }
        }
    }

    public static class System
    {
        private static readonly AudioInDeviceList s_devices = new AudioInDeviceList();

        public static AudioInDeviceList AudioInDevices
        {
            get { return s_devices; }
        }
    }
}
