// Stand-in for the proprietary Peru framework's Uri: a path URI such as "file:///home/u/a.mp3" or
// "file:///C:/Music/a.mp3", or a relative one such as "Sub/a.mp3". The constructor takes a URI
// string or a native path written with "\" or "/"; a trailing separator marks a folder.
using System;
using System.Collections.Generic;
using System.Text;

namespace Peru
{
    public class Uri : IDisposable
    {
        private const string FileScheme = "file";
        // characters that are written as %XX in the string form of an absolute Uri
        private const string EscapedChars = " \"#%<>?[\\]^`{|}";

        private string m_scheme = "";   // "" for a relative Uri
        private string m_host = "";     // the server of a UNC path, else ""
        private string m_path = "";     // unescaped, "/" separated; a folder ends with "/"
        private string m_fragment;      // unescaped, null when there is none

        /// <summary>
        /// A string that starts with "file:" is read as a URI and unescaped; anything else is read
        /// as a native path (see Pathes.NativePathToUri).
        /// </summary>
        public Uri(string uriOrPath)
        {
            if (uriOrPath.StartsWith(FileScheme + ":", StringComparison.OrdinalIgnoreCase))
            {
                parseUri(uriOrPath.Substring(FileScheme.Length + 1));
            }
            else
            {
                parseNativePath(uriOrPath);
            }
        }

        private Uri()
        {
        }

        internal static Uri FromNativePath(string nativePath)
        {
            Uri uri = new Uri();
            uri.parseNativePath(nativePath);
            return uri;
        }

        internal string Host
        {
            get { return m_host; }
        }

        public bool IsEmpty
        {
            get { return m_path.Length == 0; }
        }

        public bool IsFolder
        {
            get { return m_path.EndsWith("/"); }
        }

        public bool IsRelative
        {
            get { return m_scheme.Length == 0; }
        }

        /// <summary>
        /// "file" for a path URI, "" for a relative one.
        /// </summary>
        public string Scheme
        {
            get { return m_scheme; }
        }

        public string Path
        {
            get { return m_path; }
        }

        public string EscapedPath
        {
            get { return escape(m_path); }
        }

        /// <summary>
        /// The fragment with its leading "#", or "" when there is none.
        /// </summary>
        public string EscapedFragment
        {
            get { return m_fragment == null ? "" : "#" + escape(m_fragment); }
        }

        /// <summary>
        /// The last path segment with its extension; for a folder, the folder's name.
        /// </summary>
        public string Filename
        {
            get
            {
                string path = m_path.TrimEnd('/');
                return path.Substring(path.LastIndexOf('/') + 1);
            }
        }

        /// <summary>
        /// The extension with its leading ".", e.g. ".mp3"; "" for a folder or a name without one.
        /// </summary>
        public string FileExtension
        {
            get
            {
                if (IsFolder)
                {
                    return "";
                }
                string name = Filename;
                int dot = name.LastIndexOf('.');
                if (dot < 0 || dot == name.Length - 1)
                {
                    return "";
                }
                return name.Substring(dot);
            }
        }

        public bool HasFileExtension
        {
            get { return FileExtension.Length > 0; }
        }

        /// <summary>
        /// A new Uri of the folder that holds this file or folder; null when there is none (the
        /// root, a drive, or a relative name without a folder).
        /// </summary>
        public Uri ParentFolderURI
        {
            get
            {
                string path = IsFolder ? m_path.Substring(0, m_path.Length - 1) : m_path;
                int slash = path.LastIndexOf('/');
                if (slash < 0 || (!IsRelative && isDrive(path.Substring(1))))
                {
                    return null;
                }
                Uri parent = new Uri();
                parent.m_scheme = m_scheme;
                parent.m_host = m_host;
                parent.m_path = path.Substring(0, slash + 1);
                return parent;
            }
        }

        /// <summary>
        /// Makes this Uri relative to the folder baseFolder (or to the folder of baseFolder when it
        /// is a file), e.g. "file:///a/b/c.mp3" against "file:///a/" gives "b/c.mp3", against
        /// "file:///a/d/" gives "../b/c.mp3". A folder that is the base itself gives "./". Nothing
        /// changes when this Uri is relative already or the two have no common root.
        /// </summary>
        public void MakeRelative(Uri baseFolder)
        {
            if (baseFolder == null || IsRelative || baseFolder.IsRelative || !sameText(m_host, baseFolder.m_host))
            {
                return;
            }
            string basePath = baseFolder.m_path.Substring(0, baseFolder.m_path.LastIndexOf('/') + 1);
            string[] baseSegments = basePath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string[] segments = m_path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            int folderCount = IsFolder ? segments.Length : segments.Length - 1;
            int common = 0;
            while (common < baseSegments.Length && common < folderCount && sameText(baseSegments[common], segments[common]))
            {
                common++;
            }
            if (common == 0 && segments.Length > 0 && baseSegments.Length > 0 && isDrive(segments[0]))
            {
                return;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = common; i < baseSegments.Length; i++)
            {
                sb.Append("../");
            }
            sb.Append(string.Join("/", segments, common, segments.Length - common));
            if (IsFolder && segments.Length > common)
            {
                sb.Append('/');
            }
            m_path = sb.Length > 0 ? sb.ToString() : "./";
            m_scheme = "";
            m_host = "";
        }

        /// <summary>
        /// This Uri placed under folder, e.g. "Sub/a.mp3" under "file:///x/" gives "file:///x/Sub/a.mp3".
        /// "." and ".." segments are resolved.
        /// </summary>
        internal Uri ResolveUnder(Uri folder)
        {
            Uri result = new Uri();
            result.m_scheme = folder.m_scheme;
            result.m_host = folder.m_host;
            string path = folder.m_path.Substring(0, folder.m_path.LastIndexOf('/') + 1) + m_path;
            result.m_path = folder.IsRelative ? path : normalize(path);
            result.m_fragment = m_fragment;
            return result;
        }

        /// <summary>
        /// An absolute Uri gives its escaped URI form ("file:///home/u/My%20Song.mp3"); a relative
        /// one gives its plain relative path ("Sub/My Song.mp3"). Both read back through the
        /// constructor to an equal Uri.
        /// </summary>
        public override string ToString()
        {
            if (IsRelative)
            {
                return m_path;
            }
            return FileScheme + "://" + m_host + escape(m_path) + EscapedFragment;
        }

        public override bool Equals(object obj)
        {
            Uri other = obj as Uri;
            return other != null && m_scheme == other.m_scheme && sameText(m_host, other.m_host)
                && sameText(m_path, other.m_path) && m_fragment == other.m_fragment;
        }

        public override int GetHashCode()
        {
            string path = OperatingSystem.IsWindows() ? m_path.ToLowerInvariant() : m_path;
            return m_scheme.GetHashCode() ^ path.GetHashCode();
        }

        /// <summary>
        /// A Uri holds no native resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// rest is what follows "file:", e.g. "///home/u/a.mp3" or "//server/share/a.mp3".
        /// </summary>
        private void parseUri(string rest)
        {
            m_scheme = FileScheme;
            int hash = rest.IndexOf('#');
            if (hash >= 0)
            {
                m_fragment = global::System.Uri.UnescapeDataString(rest.Substring(hash + 1));
                rest = rest.Substring(0, hash);
            }
            if (rest.StartsWith("//"))
            {
                int slash = rest.IndexOf('/', 2);
                if (slash < 0)
                {
                    slash = rest.Length;
                }
                m_host = rest.Substring(2, slash - 2);
                rest = rest.Substring(slash);
            }
            m_path = normalize(global::System.Uri.UnescapeDataString(rest));
        }

        private void parseNativePath(string nativePath)
        {
            string s = nativePath.Replace('\\', '/');
            if (s.Length >= 2 && isDrive(s.Substring(0, 2)))
            {
                m_scheme = FileScheme;
                m_path = normalize("/" + s);
            }
            else if (s.StartsWith("//"))
            {
                // UNC path: //server/share/...
                int slash = s.IndexOf('/', 2);
                m_scheme = FileScheme;
                m_host = slash < 0 ? s.Substring(2) : s.Substring(2, slash - 2);
                m_path = slash < 0 ? "/" : normalize(s.Substring(slash));
            }
            else if (s.StartsWith("/"))
            {
                m_scheme = FileScheme;
                m_path = normalize(s);
            }
            else
            {
                m_path = s;
            }
        }

        /// <summary>
        /// Resolves "." and ".." and drops empty segments of an absolute path; keeps a trailing "/".
        /// </summary>
        private static string normalize(string path)
        {
            string[] parts = path.Split('/');
            string last = parts[parts.Length - 1];
            bool isFolder = last.Length == 0 || last == "." || last == "..";
            List<string> segments = new List<string>();
            foreach (string part in parts)
            {
                if (part.Length == 0 || part == ".")
                {
                    continue;
                }
                if (part == "..")
                {
                    if (segments.Count > 0 && !(segments.Count == 1 && isDrive(segments[0])))
                    {
                        segments.RemoveAt(segments.Count - 1);
                    }
                    continue;
                }
                segments.Add(part);
            }
            if (segments.Count == 0)
            {
                return "/";
            }
            return "/" + string.Join("/", segments) + (isFolder ? "/" : "");
        }

        private static string escape(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c < 0x20 || c == 0x7F || EscapedChars.IndexOf(c) >= 0)
                {
                    sb.Append('%').Append(((int)c).ToString("X2"));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        private static bool isDrive(string segment)
        {
            return segment.Length == 2 && char.IsAsciiLetter(segment[0]) && segment[1] == ':';
        }

        /// <summary>
        /// Paths compare without case on Windows, with case elsewhere.
        /// </summary>
        internal static bool sameText(string a, string b)
        {
            return string.Equals(a, b, OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
    }
}
