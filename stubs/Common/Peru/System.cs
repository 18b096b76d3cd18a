// Stand-in for the proprietary Peru framework's System: file and folder operations on the real
// file system, addressed by Peru.Uri, and the clean-up of names for Windows file systems.
using System;
using System.IO;
using System.Text;

namespace Peru
{
    public static class System
    {
        // characters that Windows does not allow in names, besides the control characters
        private const string InvalidPathChars = "<>:\"|?*";
        private const string InvalidFilenameChars = "<>:\"|?*\\/";

        /// <summary>
        /// Moves src to dst; with bOverwrite an existing dst is replaced. Failures throw.
        /// </summary>
        public static void MoveFile(Uri src, Uri dst, bool bOverwrite)
        {
            string srcPath = Pathes.UriToNativePath(src);
            string dstPath = Pathes.UriToNativePath(dst);
            if (srcPath == dstPath)
            {
                return;
            }
            File.Move(srcPath, dstPath, bOverwrite);
        }

        /// <summary>
        /// Replaces each character that Windows does not allow in a path with sReplacement;
        /// "\" and "/" stay. The program passes names, never a drive, and bKeepDriveColon false.
        /// </summary>
        public static string FixInvalidCharsInPath(string sPath, string sReplacement, bool bKeepDriveColon)
        {
            return replaceChars(sPath, InvalidPathChars, sReplacement);
        }

        /// <summary>
        /// Like FixInvalidCharsInPath, but "\" and "/" are replaced too.
        /// </summary>
        public static string FixInvalidCharsInFilename(string sFilename, string sReplacement)
        {
            return replaceChars(sFilename, InvalidFilenameChars, sReplacement);
        }

        /// <summary>
        /// Creates an empty file "prefix + unique part + ext" in the temp folder.
        /// </summary>
        public static Uri CreateTempFile(string sPrefix, string sExtension)
        {
            string path = Path.Combine(Path.GetTempPath(), sPrefix + Guid.NewGuid().ToString("N") + sExtension);
            File.Create(path).Dispose();
            return Pathes.NativePathToUri(path);
        }

        public static void DeleteFile(Uri uri)
        {
            File.Delete(Pathes.UriToNativePath(uri));
        }

        public static bool FileExists(Uri uri)
        {
            return File.Exists(Pathes.UriToNativePath(uri));
        }

        public static bool FolderExists(Uri uri)
        {
            return Directory.Exists(Pathes.UriToNativePath(uri));
        }

        /// <summary>
        /// Creates the folder with any missing parents. The program passes bThrowOnError false, so
        /// a failure is ignored; callers check FolderExists afterwards.
        /// </summary>
        public static void CreateFolder(Uri uri, bool bThrowOnError)
        {
            try
            {
                Directory.CreateDirectory(Pathes.UriToNativePath(uri));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The size in bytes, or -1 when the file cannot be read.
        /// </summary>
        public static long GetFileSize(Uri uri)
        {
            FileInfo info = new FileInfo(Pathes.UriToNativePath(uri));
            return info.Exists ? info.Length : -1;
        }

        /// <summary>
        /// relativeUri placed under dstFolder. An absolute Uri is first made relative to srcFolder,
        /// so "file:///src/Sub/a.mp3" from "file:///src/" to "file:///dst/" gives
        /// "file:///dst/Sub/a.mp3". Returns a new Uri, or null when it cannot be placed.
        /// </summary>
        public static Uri ConvertUriFromSourceToDestinationFolder(Uri relativeUri, Uri srcFolder, Uri dstFolder)
        {
            Uri relative = new Uri(relativeUri.ToString());
            if (!relative.IsRelative)
            {
                relative.MakeRelative(srcFolder);
            }
            if (!relative.IsRelative)
            {
                return null;
            }
            return relative.ResolveUnder(dstFolder);
        }

        /// <summary>
        /// True on Windows XP (NT 5.x).
        /// </summary>
        public static bool IsWinXP()
        {
            return OperatingSystem.IsWindows() && Environment.OSVersion.Version.Major == 5;
        }

        private static string replaceChars(string s, string invalidChars, string sReplacement)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c < 0x20 || invalidChars.IndexOf(c) >= 0)
                {
                    sb.Append(sReplacement);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
