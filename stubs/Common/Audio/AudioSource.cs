// Stand-in for the proprietary audio engine's PCM source (MusicStudio.Interop.Classes.AudioSource):
// PCM in memory at the sample rate, channels and bytes per sample asked for. A file is decoded
// by ffmpeg; a track list (the <AudioRecorder><Tracks><Track> XML of TrackXmlWriter) is rendered
// from each track's SourceStartTime..SourceEndTime of its Uri, placed at its TrackStart; an input
// device is read live, in real time, raising the recording, read time-out and volume callbacks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;

namespace MusicStudio.Interop.Classes
{
    public class AudioSource : IDisposable
    {
        /// <summary>
        /// The recorded position in seconds; false stops the recording.
        /// </summary>
        public delegate bool RecordingCallbackHandler(double positionSeconds);
        /// <summary>
        /// No data came from the device for a second; false stops the recording.
        /// </summary>
        public delegate bool RecordingReadTimeoutCallbackHandler();
        /// <summary>
        /// Peak levels (0..1) of the data just read.
        /// </summary>
        public delegate void RecordingVolumeCallbackHandler(double left, double right);

        private const int ReadTimeoutMs = 1000;
        private const int MaxQueuedSeconds = 10;

        private class Span
        {
            public double TrackStart, SourceStart, SourceEnd;
            public string Path;
        }

        private readonly object m_lock = new object();
        private readonly int m_sampleRate, m_channels, m_bytesPerSample;
        private readonly double m_duration;
        private readonly string m_file = null;
        private readonly List<Span> m_tracks = null;
        private byte[] m_pcm = null;                // the opened file or track list
        private long m_pos = 0;
        private bool m_bDisposed = false;

        private readonly Peru.Media.AudioInDevice m_device = null;
        private readonly Queue<byte[]> m_queue = new Queue<byte[]>();  // recorded, not yet read
        private int m_queueOffset = 0;
        private long m_queuedBytes = 0;
        private long m_recordedFrames = 0;
        private long m_deviceFrames = 0;
        private float[] m_lastDeviceFrame = null;
        private volatile bool m_bEnded = false;
        private Thread m_captureThread = null;
        private RecordingCallbackHandler m_recordingCallback = null;
        private RecordingReadTimeoutCallbackHandler m_readTimeoutCallback = null;
        private RecordingVolumeCallbackHandler m_volumeCallback = null;

        private AudioSource(int sampleRate, int channels, int bytesPerSample)
        {
            m_sampleRate = sampleRate;
            m_channels = channels;
            m_bytesPerSample = bytesPerSample;
        }

        public AudioSource(Peru.Media.AudioInDevice device, int sampleRate, int channels, int bytesPerSample)
            : this(sampleRate, channels, bytesPerSample)
        {
            m_device = device;
            IsOk = device.IsOpened;
            if (IsOk)
            {
                m_captureThread = new Thread(Capture) { IsBackground = true, Name = "AudioSource capture" };
                m_captureThread.Start();
            }
        }

        public AudioSource(Peru.Uri file, int sampleRate, int channels, int bytesPerSample, bool openNow)
            : this(sampleRate, channels, bytesPerSample)
        {
            m_file = Peru.Pathes.UriToNativePath(file);
            m_duration = Ffmpeg.Probe(m_file);
            IsOk = m_duration >= 0;
            if (IsOk && openNow)
                Open();
        }

        public AudioSource(string trackXml, int sampleRate, int channels, int bytesPerSample)
            : this(sampleRate, channels, bytesPerSample)
        {
            m_tracks = new List<Span>();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(trackXml);
            foreach (XmlElement track in doc.SelectNodes("/AudioRecorder/Tracks/Track"))
            {
                Span span = new Span();
                span.TrackStart = ParseDouble(track["TrackStart"]);
                span.SourceStart = ParseDouble(track["SourceStartTime"]);
                span.SourceEnd = ParseDouble(track["SourceEndTime"]);
                // A track without Uri is silence.
                if (track["Uri"] != null)
                {
                    using (Peru.Uri uri = new Peru.Uri(track["Uri"].InnerText))
                        span.Path = Peru.Pathes.UriToNativePath(uri);
                }
                m_tracks.Add(span);
                m_duration = Math.Max(m_duration, span.TrackStart + Math.Max(0, span.SourceEnd - span.SourceStart));
            }
            IsOk = m_tracks.Count > 0 && m_tracks.TrueForAll(t => t.Path == null || File.Exists(t.Path));
        }

        /// <summary>
        /// TrackXmlWriter always writes the three times, with "." decimals.
        /// </summary>
        private static double ParseDouble(XmlElement element)
        {
            return double.Parse(element.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public bool IsOk { get; private set; }

        /// <summary>
        /// Seconds; for a device, the time recorded so far.
        /// </summary>
        public double Duration
        {
            get { return m_device != null ? Position : m_duration; }
        }

        public bool IsOpened
        {
            get { return m_device != null ? IsOk : m_pcm != null; }
        }

        /// <summary>
        /// Decodes the file, or renders the track list, into memory.
        /// </summary>
        public void Open()
        {
            lock (m_lock)
            {
                if (m_pcm != null || m_bDisposed)
                    return;
                m_pcm = m_file != null ? Ffmpeg.Decode(m_file, 0, -1, m_sampleRate, m_channels, m_bytesPerSample) : Render();
                m_pos = Math.Min(m_pos, m_pcm.Length);     // a seek before opening
            }
        }

        private byte[] Render()
        {
            byte[] pcm = new byte[Frames(m_duration) * FrameSize];
            if (m_bytesPerSample == 1)
                Array.Fill(pcm, (byte)128);     // silence of unsigned 8 bit
            foreach (Span span in m_tracks)
            {
                if (span.Path == null || span.SourceEnd <= span.SourceStart)
                    continue;
                byte[] part = Ffmpeg.Decode(span.Path, span.SourceStart, span.SourceEnd - span.SourceStart, m_sampleRate, m_channels, m_bytesPerSample);
                long offset = Frames(span.TrackStart) * FrameSize;
                Array.Copy(part, 0, pcm, offset, Math.Min(part.Length, pcm.Length - offset));
            }
            return pcm;
        }

        public void Close()
        {
            lock (m_lock)
            {
                m_pcm = null;
                m_pos = 0;
            }
        }

        public void SetRecordingCallback(RecordingCallbackHandler callback)
        {
            m_recordingCallback = callback;
        }

        public void SetRecordingReadTimeoutCallback(RecordingReadTimeoutCallbackHandler callback)
        {
            m_readTimeoutCallback = callback;
        }

        public void SetRecordingVolumeCallback(RecordingVolumeCallbackHandler callback)
        {
            m_volumeCallback = callback;
        }

        public void Dispose()
        {
            lock (m_lock)
            {
                m_bDisposed = true;
                m_pcm = null;
            }
            EndRecording();
            if (m_captureThread != null)
                m_captureThread.Join();
        }

        #region Reading (encoder, player)

        private int FrameSize
        {
            get { return m_channels * m_bytesPerSample; }
        }

        private long Frames(double seconds)
        {
            return (long)Math.Round(seconds * m_sampleRate);
        }

        internal int BytesPerSecond
        {
            get { return m_sampleRate * FrameSize; }
        }

        /// <summary>
        /// Seconds read so far; for a device, seconds recorded so far. Setting it seeks.
        /// </summary>
        internal double Position
        {
            get
            {
                if (m_device != null)
                    return (double)Interlocked.Read(ref m_recordedFrames) / m_sampleRate;
                lock (m_lock)
                    return (double)m_pos / BytesPerSecond;
            }
            set
            {
                lock (m_lock)
                {
                    long length = m_pcm != null ? m_pcm.Length : Frames(m_duration) * FrameSize;
                    m_pos = Math.Max(0, Math.Min(Frames(value) * FrameSize, length));
                }
            }
        }

        /// <summary>
        /// 0..1 of a file or track list; 0 for a device, whose end is not known.
        /// </summary>
        internal double Progress
        {
            get
            {
                lock (m_lock)
                    return (m_device != null || m_pcm == null) ? 0 : (m_pcm.Length == 0 ? 1 : (double)m_pos / m_pcm.Length);
            }
        }

        internal bool IsAtEnd
        {
            get
            {
                lock (m_lock)
                {
                    if (m_bDisposed)
                        return true;
                    return m_device != null ? (m_bEnded && m_queue.Count == 0) : (m_pcm != null && m_pos >= m_pcm.Length);
                }
            }
        }

        /// <summary>
        /// Copies whole frames into buffer and returns the bytes copied. A file or track list is
        /// opened first if needed; a device waits up to 100 ms for recorded data. 0 at the end.
        /// </summary>
        internal int Read(byte[] buffer)
        {
            if (m_device == null)
                Open();
            lock (m_lock)
            {
                int count = buffer.Length - buffer.Length % FrameSize;
                if (m_bDisposed)
                    return 0;
                if (m_device == null)
                {
                    count = (int)Math.Min(count, m_pcm.Length - m_pos);
                    Array.Copy(m_pcm, m_pos, buffer, 0, count);
                    m_pos += count;
                    return count;
                }

                if (m_queue.Count == 0 && !m_bEnded)
                    Monitor.Wait(m_lock, 100);
                int done = 0;
                while (done < count && m_queue.Count > 0)
                {
                    byte[] chunk = m_queue.Peek();
                    int n = Math.Min(count - done, chunk.Length - m_queueOffset);
                    Array.Copy(chunk, m_queueOffset, buffer, done, n);
                    done += n;
                    m_queueOffset += n;
                    m_queuedBytes -= n;
                    if (m_queueOffset == chunk.Length)
                    {
                        m_queue.Dequeue();
                        m_queueOffset = 0;
                    }
                }
                return done;
            }
        }

        #endregion

        #region Live recording

        private void EndRecording()
        {
            lock (m_lock)
            {
                m_bEnded = true;
                Monitor.PulseAll(m_lock);
            }
        }

        /// <summary>
        /// Reads the device every 10 ms while the source lives: converts what was recorded,
        /// queues it for Read, reports levels and position; reports a read time-out after a
        /// second without data (e.g. while paused).
        /// </summary>
        private void Capture()
        {
            DateTime lastData = DateTime.Now;
            while (!m_bEnded)
            {
                int deviceRate, deviceChannels;
                float[] samples = m_device.Read(out deviceRate, out deviceChannels);
                if (samples == null)
                {
                    Thread.Sleep(10);
                    if ((DateTime.Now - lastData).TotalMilliseconds >= ReadTimeoutMs)
                    {
                        lastData = DateTime.Now;
                        if (!m_bEnded && m_readTimeoutCallback != null && !m_readTimeoutCallback())
                            EndRecording();
                    }
                    continue;
                }
                lastData = DateTime.Now;

                double left, right;
                byte[] pcm = ConvertFromDevice(samples, deviceRate, deviceChannels, out left, out right);
                lock (m_lock)
                {
                    m_queue.Enqueue(pcm);
                    m_queuedBytes += pcm.Length;
                    // Like a device buffer that overruns: what nobody reads (a record test) is
                    // dropped after MaxQueuedSeconds.
                    while (m_queuedBytes > (long)MaxQueuedSeconds * BytesPerSecond)
                    {
                        m_queuedBytes -= m_queue.Dequeue().Length - m_queueOffset;
                        m_queueOffset = 0;
                    }
                    Monitor.PulseAll(m_lock);
                }
                if (!m_bEnded && m_volumeCallback != null)
                    m_volumeCallback(left, right);
                if (!m_bEnded && m_recordingCallback != null && !m_recordingCallback(Position))
                    EndRecording();
            }
        }

        /// <summary>
        /// Converts device frames to this source's format: linear interpolation between device
        /// frames for the sample rate; a mono source takes the left channel, a stereo source from
        /// a mono device gets it twice. Frames are counted from the start so chunks join.
        /// </summary>
        private byte[] ConvertFromDevice(float[] samples, int deviceRate, int deviceChannels, out double left, out double right)
        {
            left = right = 0;
            int inFrames = samples.Length / deviceChannels;
            for (int i = 0; i < inFrames; i++)
            {
                left = Math.Max(left, Math.Abs(samples[i * deviceChannels]));
                right = Math.Max(right, Math.Abs(samples[i * deviceChannels + deviceChannels - 1]));
            }

            long firstIn = m_deviceFrames;                      // device index of samples[0]
            long lastIn = firstIn + inFrames - 1;
            long outEnd = lastIn * m_sampleRate / deviceRate + 1; // output frames that lie before lastIn
            int outFrames = (int)(outEnd - m_recordedFrames);
            byte[] pcm = new byte[Math.Max(0, outFrames) * FrameSize];
            for (int k = 0; k < outFrames; k++)
            {
                double p = (double)(m_recordedFrames + k) * deviceRate / m_sampleRate;
                long i0 = (long)p;
                double f = p - i0;
                for (int c = 0; c < m_channels; c++)
                {
                    int ch = Math.Min(c, deviceChannels - 1);
                    double s0 = i0 < firstIn ? m_lastDeviceFrame[ch] : samples[(i0 - firstIn) * deviceChannels + ch];
                    double s1 = i0 + 1 > lastIn ? s0 : samples[(i0 + 1 - firstIn) * deviceChannels + ch];
                    Ffmpeg.PutSample(pcm, (k * m_channels + c) * m_bytesPerSample, s0 + (s1 - s0) * f, m_bytesPerSample);
                }
            }
            m_lastDeviceFrame = new float[deviceChannels];
            Array.Copy(samples, (inFrames - 1) * deviceChannels, m_lastDeviceFrame, 0, deviceChannels);
            m_deviceFrames += inFrames;
            Interlocked.Add(ref m_recordedFrames, Math.Max(0, outFrames));
            return pcm;
        }

        #endregion
    }
}
