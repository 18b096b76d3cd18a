/*
 * Static helpers used across the recorder. They convert between Peru.Uri objects, native paths and
 * display strings, build temporary and relative Uris, search the WPF visual tree, compare doubles
 * with NaN handled, and create audio sources for a whole file or a time range of it. A range-based
 * source is built by describing the range as an editor Track and passing its XML to AudioSource,
 * while a whole file is opened directly. The remaining helpers gather playlist extensions, extract
 * file extensions and convert Peru timestamps.
 */
using AudioRecorderFree.Classes;
using AudioRecorderFree.Interfaces;
using MusicStudio.Interop.Classes;
using Ash_Lang2.Interop;
using MusicStudio.Interop;
using Common.Logging.Classes;

namespace AudioRecorderFree.Classes
{
    using System;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public static class Utils
    {
        private static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Returns a new Uri built from the string form, which the caller owns. A null or empty
        /// Uri, or one with an empty string form, gives null.
        /// </summary>
        public static Peru.Uri ClonePeruUri(Peru.Uri uri)
        {
            if (uri == null || uri.IsEmpty)
            {
                return null;
            }
            String sUri = uri.ToString();
            if (sUri == null || sUri.Length < 1)
            {
                return null;
            }
            return new Peru.Uri(sUri);
        }

        /// <summary>
        /// Prefers the native path form and falls back to the Uri's own string form when the
        /// conversion throws or yields nothing. A null or empty Uri gives an empty string.
        /// </summary>
        public static string PeruUriToString(Peru.Uri uri)
        {
            if (uri == null || uri.IsEmpty)
            {
                return "";
            }
            string s = uri.ToString();
            try
            {
                String su = Peru.Pathes.UriToNativePath(uri);
                if (su != null && su.Length > 0)
                {
                    s = su;
                }
            }
            catch (Exception)
            {
                // do nothing
            }

            return s;
        }

        public static Peru.Uri PeruUriFromString(string sUri)
        {
            if (sUri == null || sUri.Length <= 0) return null;

            Peru.Uri pUri = null;
            try
            {
                if (sUri.IndexOf(":/", 2) >= 0)
                {
                    pUri = new Peru.Uri(sUri);
                }
                else
                {
                    pUri = Peru.Pathes.NativePathToUri(sUri);
                }
            }
            catch (Exception)
            {
                pUri = null;
            }
            return pUri;
        }

        public static string PeruUriToDisplayPath(Peru.Uri uri, bool bRemoveFragment = true, bool bRemoveScheme = true)
        {
            if (uri == null || uri.IsEmpty)
            {
                return "";
            }
            string sDisplayPath = PeruUriToString(uri);

            // remove the scheme (e.g. peru:// )
            if(bRemoveScheme)
            {
                string sScheme = uri.Scheme;
                if (sScheme != null && sScheme.Length > 0 && sDisplayPath.StartsWith(sScheme + ":")) sDisplayPath = sDisplayPath.Substring(sScheme.Length + 1);
            }
            while (sDisplayPath.StartsWith("/"))
            {
                sDisplayPath = sDisplayPath.Substring(1);
            }

            // The last '#' is taken as the start of the fragment, so a '#' inside the path
            // survives when a fragment follows it.
            int nPos = sDisplayPath.LastIndexOf("#");
            if (bRemoveFragment && nPos >= 0)
            {
                sDisplayPath = sDisplayPath.Remove(nPos);
            }
            sDisplayPath = sDisplayPath.Replace(uri.EscapedPath, uri.Path);

            return sDisplayPath;
        }

        /// <summary>
        /// Builds the temporary name by inserting the temp extension before the fragment, which
        /// ends the string form, so the fragment stays at the end. Without a fragment it is
        /// appended. A null or folder Uri yields null.
        /// </summary>
        public static Peru.Uri getTempFileUri(Peru.Uri fileUri)
        {
            if (fileUri == null || fileUri.IsFolder) return null;
            string sUri = fileUri.ToString();
            string sFragment = fileUri.EscapedFragment;
            if (sFragment == null || sFragment.Length < 1)
            {
                sUri += Constants.AudioRecorderTempExtension;
            }
            else
            {
                sUri = sUri.Substring(0, sUri.Length - sFragment.Length) + Constants.AudioRecorderTempExtension + sFragment;
            }
            return new Peru.Uri(sUri);
        }

        // find ancestor object of the control, in which event occured
        public static T FindAncestor<T>(System.Windows.DependencyObject current, bool bReturnTopMost = false)
            where T : class
        {
            // Walks up with VisualTreeHelper.GetParent and returns the nearest match. With
            // bReturnTopMost, a match searches again from its parent and returns the outermost
            // match found above it, falling back to this one. Reaching the root, or starting from
            // null, gives default(T).
            do
            {
                if (current is T)
                {
                    if (bReturnTopMost)
                    {
                        System.Windows.DependencyObject dependencyObject =
                            FindAncestor<T>(System.Windows.Media.VisualTreeHelper.GetParent(current), bReturnTopMost) as System.Windows.DependencyObject;

                        if (dependencyObject != null && dependencyObject is T) return (T)(object)dependencyObject;
                    }

                    return (T)(object)current;
                }
                if (current == null) return default(T);
                current = System.Windows.Media.VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return default(T);
        }


        /// <summary>
        /// NaN counts as equal only to NaN, unlike the == operator. The default epsilon is the
        /// smallest positive double, so without an explicit tolerance the values must match almost
        /// exactly. For example, 0.1 + 0.2 against 0.3 differs by about 5.5e-17 and is unequal
        /// unless a tolerance such as 1e-9 is passed.
        /// </summary>
        public static bool IsDoubleEqual(double first, double second, double epsilon = double.Epsilon)
        {
            // doubles are not exacte and the double.epsilon is not save to use: https://en.wikipedia.org/wiki/Epsilon
            
            // therfore some epsilon tolerance is necessary

            if (double.IsNaN(first) || double.IsNaN(second))
            {
                return double.IsNaN(first) && double.IsNaN(second);
            }

            return Math.Abs(first - second) <= epsilon;
        }

        // create AudioSource from MusicTrack
        // calling class is responsible for disposing
        public static MusicStudio.Interop.Classes.AudioSource CreateAudioSourceFromMusicTrack(MusicTrack track, ICodec codec,
            bool doLeaveOpenAfterTesting)
        {
            // Takes the output format from the codec. A null track, a track that is not playable
            // or a null codec gives null.
            if (track == null || !track.IsPlayable || codec == null) return null;
            return CreateAudioSourceFromMusicTrack(track.SourceURI, track.SourceStartTime,
                track.SourceDuration, track.SpeedFactor, codec.SampleRate, codec.Channels, codec.BytesPerSample,
                doLeaveOpenAfterTesting);
        }

        public static MusicStudio.Interop.Classes.AudioSource CreateAudioSourceFromMusicTrack(MusicTrack track, int sampleRate, int channels, int bytesPerSample,
            bool doLeaveOpenAfterTesting)
        {
            // Same as the codec overload, but with the sample format given directly.
            if (track == null || !track.IsPlayable) return null;
            return CreateAudioSourceFromMusicTrack(track.SourceURI, track.SourceStartTime,
                track.SourceDuration, track.SpeedFactor, sampleRate, channels, bytesPerSample, doLeaveOpenAfterTesting);
        }


        // create AudioSource from source field of MusicTrack
        // calling class is responsible for disposing
        public static MusicStudio.Interop.Classes.AudioSource CreateAudioSourceFromMusicTrack(Peru.Uri sourceUri,
            double fSrcStartTime, double fSrcDuration, double fSrcSpeedFactor, int sampleRate, int channels, int bytesPerSample, bool doLeaveOpenAfterTesting)
        {
            if (sourceUri == null || sourceUri.IsEmpty || sourceUri.IsFolder)
            {
                return null;
            }

            MusicStudio.Interop.Classes.AudioSource pAudioSource = null;
            // A speed factor within 0.00001 of 1 counts as normal speed. Any start offset, set
            // duration or other speed sends the request through an editor Track and its XML;
            // otherwise the file is opened whole. A null, empty or folder Uri has already returned
            // null above.
            bool bHasValidSpeedFactor = Math.Abs(fSrcSpeedFactor - 1.0) > 0.00001; // not 1.0
            if (fSrcStartTime > 0 || fSrcDuration > 0 || bHasValidSpeedFactor)
            {
                AudioRecorderFree.Classes.Editor.Track pTrack = null;
                // A duration of zero or less means "up to the end of the source", so the file is
                // opened to read its length. For example, start 30 on a 180 s file gives source 30
                // to 180, and a start at or past the end gives null.
                if (fSrcDuration <= 0)
                {
                    pTrack = AudioRecorderFree.Classes.Editor.TrackUtils.createTrackFromUri(sourceUri, false, null);
                    if (pTrack == null || pTrack.SourceEndTime <= fSrcStartTime) return null;
                    pTrack.SourceStartTime = fSrcStartTime;
                }
                else
                {
                    pTrack = new AudioRecorderFree.Classes.Editor.Track(sourceUri, fSrcStartTime, fSrcStartTime + fSrcDuration);
                }


                // The range is placed at timeline 0, so the resulting source begins at the range
                // start.
                pTrack.TrackStart = 0;
                pAudioSource = new MusicStudio.Interop.Classes.AudioSource(AudioRecorderFree.Classes.Editor.TrackXmlWriter.createXmlFromTrack(pTrack), sampleRate, channels, bytesPerSample);

                // A source that is not ok is returned as it is, not as null, so callers must check
                // IsOk and dispose it themselves.
                if (pAudioSource == null || !pAudioSource.IsOk)
                {
                    return pAudioSource;
                }

                // The XML constructor takes no open flag, so the source is opened here when the
                // caller asked for it to stay open.
                if (doLeaveOpenAfterTesting && !pAudioSource.IsOpened)
                {
                    pAudioSource.Open();
                }
                return pAudioSource;
            }

            pAudioSource = new MusicStudio.Interop.Classes.AudioSource(sourceUri, sampleRate, channels, bytesPerSample, doLeaveOpenAfterTesting);
            return pAudioSource;
        }

        /// <summary>
        /// Turns forward slashes into backslashes before the native conversion, and folders get a
        /// trailing backslash; for example, "music/rock" as a folder becomes "music\rock\".
        /// </summary>
        public static Peru.Uri getRelativePeruUriFromString(string sPath, bool bIsFolder)
        {
            if (sPath == null || sPath.Length < 1) return null;
            string s = sPath.Replace("/", "\\");
            if (bIsFolder && !s.EndsWith("\\"))
            {
                s += "\\";
            }
            return Peru.Pathes.NativePathToUri(s);
        }

        /// <summary>
        /// Removes every character in the Unicode Other category, which includes tabs and line
        /// breaks as well as format and private-use characters. Null or empty input gives an empty
        /// string.
        /// </summary>
        public static string StripControlCharacters(String sInput)
        {
            if (sInput == null || sInput.Length < 1) return "";

            return System.Text.RegularExpressions.Regex.Replace(sInput, @"[\p{C}]", "");
        }

        // get all supported file extensions
        public static System.Collections.Generic.List<string> getSupportedPlaylistFileExtensions()
        {
            // Queries each registered playlist type by index and appends its extensions in that
            // order. Duplicates across types are kept, and null types are skipped. Each type is
            // disposed once its extensions have been copied.
            System.Collections.Generic.List<string> extensions = new System.Collections.Generic.List<string>();
            Playlist.Interop.PlaylistType playlistType = null;
            int nPlaylistCount = 0;

            nPlaylistCount = Playlist.Interop.PlaylistFactory.PlaylistTypeCount;
            for (int nPlaylist = 0; nPlaylist < nPlaylistCount; nPlaylist++)
            {
                playlistType = Playlist.Interop.PlaylistFactory.GetPlayListType(nPlaylist);

                if (playlistType == null) continue;

                string[] extensionsObj = playlistType.Extensions;

                if (extensionsObj != null && extensionsObj.Count() > 0)
                {
                    extensions.AddRange(playlistType.Extensions);
                }

                playlistType.Dispose();
                playlistType = null;
            }
            return extensions;
        }

        /// <summary>
        /// The function gets the complete fileExtension from a full (local) file path.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>'.' + file ending</returns>
        public static string getFileExtensionFromFilePath(string filePath)
        {
            if (filePath == null || filePath.Length < 1)
            {
                return null;
            }

            string fileExtension = null;

            try
            {
                // PeruUriFromString returns null for paths it cannot parse. The resulting
                // NullReferenceException is caught here, so the string fallback below runs.
                fileExtension = Utils.PeruUriFromString(filePath).FileExtension;

            }
            catch (Exception)
            {
                fileExtension = null;
            }

            if (fileExtension == null || fileExtension.Length < 1)
            {
                // The fallback takes the text from the last dot; for example, "a.tar.gz" gives
                // ".gz", while a trailing dot as in "a." or no dot at all leaves null.
                int pos = filePath.LastIndexOf(".");
                if (pos >= 0 && pos < filePath.Length - 1)
                {
                    fileExtension = filePath.Substring(pos);
                }
            }

            return fileExtension;
        }

        /// <summary>
        /// Peru times (TrackBase.Date) are milliseconds since 1970-01-01 UTC; the result is local
        /// time.
        /// </summary>
        public static DateTime getDateTimeFromPeruTime(long lMilliseconds)
        {
            // Values outside the range that DateTimeOffset supports throw
            // ArgumentOutOfRangeException.
            return DateTimeOffset.FromUnixTimeMilliseconds(lMilliseconds).LocalDateTime;
        }
    }
}
