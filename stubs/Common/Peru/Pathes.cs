// Stand-in for the proprietary Peru framework's Pathes: converts between native paths of the
// running system and Peru.Uri values.
using System.IO;

namespace Peru
{
    public static class Pathes
    {
        /// <summary>
        /// "file:///x/Take.mp3" gives "Take"; a null Uri gives "".
        /// </summary>
        public static string GetFileNameWithoutExtension(Uri uri)
        {
            if (uri == null)
            {
                return "";
            }
            string name = uri.Filename;
            return name.Substring(0, name.Length - uri.FileExtension.Length);
        }

        /// <summary>
        /// "/home/u/a.mp3", "C:\Music\a.mp3" and "\\server\share\" give file URIs; a path that
        /// does not start at a root ("Sub\a.mp3") gives a relative Uri. "\" and "/" both separate,
        /// and a trailing separator marks a folder.
        /// </summary>
        public static Uri NativePathToUri(string nativePath)
        {
            return Uri.FromNativePath(nativePath);
        }

        /// <summary>
        /// The path in the form of the running system: "/home/u/a.mp3" on Linux, "C:\Music\a.mp3"
        /// on Windows; a folder keeps its trailing separator, a relative Uri stays relative.
        /// </summary>
        public static string UriToNativePath(Uri uri)
        {
            string path = uri.Path;
            char separator = Path.DirectorySeparatorChar;
            if (uri.Host.Length > 0)
            {
                path = "//" + uri.Host + path;
            }
            else if (separator == '\\' && path.Length >= 3 && path[0] == '/' && path[2] == ':')
            {
                // "/C:/Music/" is "C:\Music\"
                path = path.Substring(1);
            }
            return path.Replace('/', separator);
        }

        public static Uri GetParentFolderUri(Uri uri)
        {
            return uri.ParentFolderURI;
        }
    }
}
