// Part of the stand-in for the proprietary audio engine (MusicStudio.Interop): runs Debian's
// ffmpeg/ffprobe programs, which decode and encode the audio files, and the PCM helpers the
// engine stand-in shares. PCM is interleaved: 1 byte = unsigned 8 bit, 2/3/4 bytes = signed
// little-endian 16/24/32 bit.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using MusicStudio.Interop.Exceptions;

namespace MusicStudio.Interop.Classes
{
    internal static class Ffmpeg
    {
        internal static Process Start(string program, bool writeInput, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo(program)
            {
                UseShellExecute = false,
                RedirectStandardInput = writeInput,
                RedirectStandardOutput = !writeInput,
                RedirectStandardError = true
            };
            foreach (string arg in args)
                info.ArgumentList.Add(arg);
            return Process.Start(info);
        }

        /// <summary>
        /// Runs the program to its end; returns its standard output, its error output in errors.
        /// </summary>
        internal static int Run(string program, out string output, out string errors, params string[] args)
        {
            using (Process p = Start(program, false, args))
            {
                var err = p.StandardError.ReadToEndAsync();
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                errors = err.Result.Trim();
                return p.ExitCode;
            }
        }

        /// <summary>
        /// The duration in seconds of a file with an audio stream, or -1 when it has none or
        /// cannot be read.
        /// </summary>
        internal static double Probe(string path)
        {
            string output, errors;
            if (Run("ffprobe", out output, out errors, "-v", "error", "-select_streams", "a",
                "-show_entries", "stream=codec_type:format=duration", "-of", "default=nw=1:nk=1", path) != 0)
                return -1;
            string[] lines = output.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            double duration;
            if (Array.IndexOf(lines, "audio") < 0 || !double.TryParse(lines[lines.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out duration))
                return -1;
            return duration;
        }

        /// <summary>
        /// Decodes length seconds (all when negative) from start on into PCM of the given format.
        /// </summary>
        internal static byte[] Decode(string path, double start, double length, int sampleRate, int channels, int bytesPerSample)
        {
            using (Process p = Start("ffmpeg", false, "-v", "error", "-nostdin", "-ss", Num(start), "-t", Num(length < 0 ? 1e9 : length),
                "-i", path, "-vn", "-f", RawFormat(bytesPerSample), "-ac", Num(channels), "-ar", Num(sampleRate), "-"))
            {
                var err = p.StandardError.ReadToEndAsync();
                MemoryStream pcm = new MemoryStream();
                p.StandardOutput.BaseStream.CopyTo(pcm);
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new MusicStudioInteropException("Could not decode '" + path + "': " + err.Result.Trim());
                return pcm.ToArray();
            }
        }

        /// <summary>
        /// ffmpeg's name of the raw PCM format: u8, s16le, s24le or s32le.
        /// </summary>
        internal static string RawFormat(int bytesPerSample)
        {
            return bytesPerSample == 1 ? "u8" : "s" + (bytesPerSample * 8) + "le";
        }

        internal static string Num(double value)
        {
            return value.ToString("0.######", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes a sample in -1..1 at offset.
        /// </summary>
        internal static void PutSample(byte[] pcm, int offset, double sample, int bytesPerSample)
        {
            sample = Math.Max(-1.0, Math.Min(1.0, sample));
            if (bytesPerSample == 1)
            {
                pcm[offset] = (byte)Math.Round(128 + sample * 127);
                return;
            }
            long value = (long)Math.Round(sample * ((1L << (bytesPerSample * 8 - 1)) - 1));
            for (int i = 0; i < bytesPerSample; i++)
                pcm[offset + i] = (byte)(value >> (8 * i));
        }
    }
}
