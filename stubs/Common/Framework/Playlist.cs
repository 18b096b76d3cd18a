// Stand-in for the proprietary playlist library (Playlist.Interop): the program only asks which
// playlist types exist (Utils.getSupportedPlaylistFileExtensions, never called); this stand-in knows none.
using System;

namespace Playlist.Interop
{
    public static class PlaylistFactory
    {
        public static int PlaylistTypeCount
        {
            get { return 0; }
        }

        /// <summary>
        /// There are no playlist types, so every index is out of range and gives null.
        /// </summary>
        public static PlaylistType GetPlayListType(int index)
        {
            return null;
        }
    }

    public class PlaylistType : IDisposable
    {
        public string[] Extensions { get; private set; }

        public void Dispose()
        {
        }
    }
}
