// Stand-in for the proprietary Peru framework's FileSystemManager and FileObject: the details of
// a file on the real file system.
using System;
using System.IO;

namespace Peru
{
    public static class FileSystemManager
    {
        /// <summary>
        /// null when the Uri names no existing file.
        /// </summary>
        public static FileObject GetFileObject(Uri uri)
        {
            if (!System.FileExists(uri))
            {
                return null;
            }
            return new FileObject(Pathes.UriToNativePath(uri));
        }
    }

    public class FileObject : IDisposable
    {
        private readonly string m_path;

        internal FileObject(string nativePath)
        {
            m_path = nativePath;
        }

        /// <summary>
        /// The creation time in microseconds since 1970-01-01 UTC; below 0 when it is unknown
        /// (a file deleted meanwhile gives 1601).
        /// </summary>
        public long GetCreatedTimeMicros()
        {
            return (File.GetCreationTimeUtc(m_path) - DateTime.UnixEpoch).Ticks / 10;
        }

        /// <summary>
        /// A FileObject holds no open handle, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
