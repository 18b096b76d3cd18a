// Stand-in for the proprietary audio engine's smaller types: MusicStudioInteropException (what the
// engine throws), ITrackCommand (player commands; none exist here), FileTag (which formats carry
// tags) and BeatFinder (beat analysis, which the program never turns on: it analyses nothing).
using System;
using System.IO;

namespace MusicStudio.Interop.Exceptions
{
    public class MusicStudioInteropException : Exception
    {
        public MusicStudioInteropException(string message)
            : base(message)
        {
        }
    }
}

namespace MusicStudio.Interop.Interfaces
{
    public interface ITrackCommand
    {
    }
}

namespace MusicStudio.Interop.Classes
{
    public static class FileTag
    {
        private static readonly string[] s_tagged = { ".mp3", ".ogg", ".opus", ".flac", ".wma", ".ape" };

        /// <summary>
        /// True for the formats with a tag block (ID3, Vorbis comments, ASF, APE tags).
        /// </summary>
        public static bool AreSupported(Peru.Uri file)
        {
            return Array.IndexOf(s_tagged, Path.GetExtension(file.Path).ToLowerInvariant()) >= 0;
        }
    }

    /// <summary>
    /// Finds no beats: 0 BPM, start 0, end -1 (unknown).
    /// </summary>
    public class BeatFinder : IDisposable
    {
        public delegate bool ProgressCallback(double progress);

        public BeatFinder(AudioSource source, ProgressCallback callback, double startTime, double endTime, bool flag)
        {
            RecommendedEndTime = -1;
        }

        public double BeatsPerMinute { get; private set; }
        public double RecommendedStartTime { get; private set; }
        public double RecommendedEndTime { get; private set; }

        public void Dispose()
        {
        }
    }
}
