// Stand-in for the proprietary audio engine's encoder (MusicStudio.Interop.Classes.AudioEncoder)
// and its output format (MusicStudio.Interop.Classes.AudioFormat). Debian's ffmpeg encodes
// (mp3 = libmp3lame, ogg = libvorbis, flac, wav, wma = wmav2 in asf, opus = libopus at 48 kHz),
// and Debian's jmac encodes ape from a wav that ffmpeg writes. The codec follows from the
// target's extension; a temp suffix behind it (e.g. "Take.mp3.tmp") is looked through.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using MusicStudio.Interop.Exceptions;

namespace MusicStudio.Interop.Classes
{
    public class AudioFormat : IDisposable
    {
        private static readonly string[] s_extensions = { ".mp3", ".ogg", ".flac", ".wav", ".wma", ".opus", ".ape" };

        private readonly string m_path;
        private readonly string m_extension;   // null when no codec fits
        private readonly int m_sampleRate, m_channels, m_bytesPerSample, m_bitRate;
        private Process m_encoder = null;
        private Task<string> m_encoderErrors = null;

        public AudioFormat(Peru.Uri targetFile, int sampleRate, int channels, int bytesPerSample, double audioQuality,
            int bitRateNominalBps, int bitRateMinBps, int bitRateMaxBps)
        {
            m_path = Peru.Pathes.UriToNativePath(targetFile);
            m_sampleRate = sampleRate;
            m_channels = channels;
            m_bytesPerSample = bytesPerSample;
            m_bitRate = bitRateNominalBps;

            string extension = Path.GetExtension(m_path).ToLowerInvariant();
            if (Array.IndexOf(s_extensions, extension) < 0)
                extension = Path.GetExtension(Path.GetFileNameWithoutExtension(m_path)).ToLowerInvariant();
            m_extension = Array.IndexOf(s_extensions, extension) < 0 ? null : extension;
        }

        public bool IsOk
        {
            get { return m_extension != null && m_sampleRate > 0 && m_channels > 0 && m_bytesPerSample >= 1 && m_bytesPerSample <= 4; }
        }

        /// <summary>
        /// True while an encoding into the file runs.
        /// </summary>
        public bool IsOpened
        {
            get { return m_encoder != null; }
        }

        private string WavPath
        {
            get { return m_path + ".wav"; }
        }

        /// <summary>
        /// Starts ffmpeg, which reads PCM of this format from its input and writes the file.
        /// </summary>
        internal void Open()
        {
            string pcm = Ffmpeg.RawFormat(m_bytesPerSample);
            List<string> args = new List<string> { "-v", "error", "-y", "-f", pcm, "-ar", Ffmpeg.Num(m_sampleRate), "-ac", Ffmpeg.Num(m_channels), "-i", "-" };
            bool lossy = true;
            switch (m_extension)
            {
                case ".mp3": args.AddRange(new[] { "-c:a", "libmp3lame", "-f", "mp3" }); break;
                case ".ogg": args.AddRange(new[] { "-c:a", "libvorbis", "-f", "ogg" }); break;
                case ".wma": args.AddRange(new[] { "-c:a", "wmav2", "-f", "asf" }); break;
                case ".opus": args.AddRange(new[] { "-c:a", "libopus", "-ar", "48000", "-f", "opus" }); break;
                case ".flac": args.AddRange(new[] { "-c:a", "flac", "-f", "flac" }); lossy = false; break;
                default: args.AddRange(new[] { "-c:a", "pcm_" + pcm, "-f", "wav" }); lossy = false; break;   // wav, and ape's wav
            }
            if (lossy && m_bitRate > 0)
                args.AddRange(new[] { "-b:a", Ffmpeg.Num(m_bitRate) });
            args.Add(m_extension == ".ape" ? WavPath : m_path);

            m_encoder = Ffmpeg.Start("ffmpeg", true, args.ToArray());
            m_encoderErrors = m_encoder.StandardError.ReadToEndAsync();
        }

        internal void Write(byte[] pcm, int count)
        {
            try
            {
                m_encoder.StandardInput.BaseStream.Write(pcm, 0, count);
            }
            catch (IOException ex)
            {
                Close();        // throws with ffmpeg's message when ffmpeg failed
                throw new MusicStudioInteropException("Encoding into '" + m_path + "' stopped: " + ex.Message);
            }
        }

        /// <summary>
        /// Ends the encoding and completes the file.
        /// </summary>
        public void Close()
        {
            try
            {
                try
                {
                    m_encoder.StandardInput.Close();
                }
                catch (IOException)
                {
                }
                m_encoder.WaitForExit();
                if (m_encoder.ExitCode != 0)
                    throw new MusicStudioInteropException("Encoding into '" + m_path + "' failed: " + m_encoderErrors.Result.Trim());
            }
            finally
            {
                m_encoder.Dispose();
                m_encoder = null;
            }

            if (m_extension == ".ape")
            {
                try
                {
                    string output, errors;
                    File.Delete(m_path);
                    Ffmpeg.Run("jmac", out output, out errors, "c2", WavPath, m_path);
                    // jmac ends with 0 even when it fails; its output file tells.
                    if (!File.Exists(m_path) || new FileInfo(m_path).Length == 0)
                        throw new MusicStudioInteropException("Encoding into '" + m_path + "' failed: " + (errors.Length > 0 ? errors : output.Trim()));
                }
                finally
                {
                    File.Delete(WavPath);
                }
            }
        }

        public void Dispose()
        {
            if (m_encoder != null)
            {
                try
                {
                    m_encoder.Kill();
                    m_encoder.WaitForExit();
                }
                catch (InvalidOperationException)
                {
                }
                m_encoder.Dispose();
                m_encoder = null;
            }
            if (m_extension == ".ape")
                File.Delete(WavPath);
        }
    }

    public class AudioEncoder : IDisposable
    {
        /// <summary>
        /// Progress 0..1 (0 for a live source); false stops the encoding.
        /// </summary>
        public delegate bool AudioEncoderCallback(double progress, int streamIndex);

        private readonly AudioSource m_source;
        private readonly AudioFormat m_format;

        public AudioEncoder(AudioSource source, AudioFormat outputFormat)
        {
            m_source = source;
            m_format = outputFormat;
        }

        public AudioEncoderCallback Callback { get; set; }

        /// <summary>
        /// Pulls the source in chunks of 0.1 s into the output and calls Callback after each,
        /// until the source ends or Callback returns false; then completes the file. TrackConverter
        /// checks the source and the format (IsOk) before.
        /// </summary>
        public void Encode()
        {
            byte[] buffer = new byte[Math.Max(1, m_source.BytesPerSecond / 10)];
            m_format.Open();
            while (true)
            {
                int count = m_source.Read(buffer);
                if (count > 0)
                    m_format.Write(buffer, count);
                else if (m_source.IsAtEnd)
                    break;

                AudioEncoderCallback callback = Callback;
                if (callback != null && !callback(m_source.Progress, 0))
                    break;
            }
            m_format.Close();
        }

        public void Dispose()
        {
        }
    }
}
