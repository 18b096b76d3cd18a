/*
 * Builds output file and folder names for recorded tracks from a format string with
 * percent-delimited placeholders, and turns such names into target Uris.
 * ReplaceTrackValuesInFormatString fills the track-based placeholders, drops incomplete or empty
 * percent pairs with checkFormatString, then fills in the codec name. Generate(track, format) runs
 * it with slashes inside values turned into dashes, then rebuilds the result as cleaned segments
 * joined by backslashes. The Uri overloads place such a relative name under a target folder, and
 * the file variant can add a number so that no existing file is hit.
 */
using System;
using Peru;
using System.Text.RegularExpressions;
using AudioRecorderFree.Classes;
using Ash_Lang2.Interop;
using Uri = Peru.Uri;

namespace AudioRecorderFree.Classes
{
    public static class FilenameGenerator
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Placeholders are filled in a fixed order. %TITLE_OR_FILENAME% is first rewritten to
        /// %FILENAME% or %TITLE%, depending on whether the title is empty. Then %FILENAME%,
        /// %TARGETFILENAME% and %CURRENT_FORMAT% are filled, then checkFormatString runs, and
        /// %FORMAT% is filled last. So percent signs in the codec name escape that filter, while
        /// those in track values do not. %TITLE% is not substituted in this method. track must not
        /// be null.
        /// </summary>
        public static string ReplaceTrackValuesInFormatString(MusicTrack track, string format, bool bReplaceSlashes = false)
        {
            string filename = format;
            //keep slashes (prevents a path interpretation --> always on folder structure level)
            filename = filename.Replace("\\", "%~SLASH~%").Replace("/", "%~SLASH~%");
            // Slashes are masked so that FixInvalidCharsInPath cannot alter them; restoring writes
            // '/' for both kinds, so "Live\%FILENAME%" becomes "Live/%FILENAME%".
            filename = Peru.System.FixInvalidCharsInPath(filename, "", false);
            filename = filename.Replace("%~SLASH~%", "/");
            string trackName = "";
            string fileExt = "";
            // The name comes from the source Uri when it has one, otherwise from track.Filename.
            // fileExt loses leading and trailing dots and spaces, so ".wav" becomes "wav" here and
            // "WAV" in %CURRENT_FORMAT%.
            if ((track.SourceURI != null) && !track.SourceURI.IsEmpty)
            {
                trackName = Pathes.GetFileNameWithoutExtension(track.SourceURI);
                fileExt = track.SourceURI.FileExtension.Trim(new char[] { '.', ' ' });
            }
            else
            {
                if (track.Filename != null)
                {
                    trackName = track.Filename;
                }
            }

            if (filename.Contains("%TITLE_OR_FILENAME%"))
            {
                if (track.Title == null || track.Title.Length < 1)
                {
                    filename = filename.Replace("%TITLE_OR_FILENAME%", "%FILENAME%");
                }
                else
                {
                    filename = filename.Replace("%TITLE_OR_FILENAME%", "%TITLE%");
                }
            }


        filename = replacePlaceholder(filename, "%FILENAME%", trackName, trackName, bReplaceSlashes);
            // A missing target name yields "---", while an empty file name stays empty, since its
            // default is that same empty value.
            filename = replacePlaceholder(filename, "%TARGETFILENAME%", track.TargetFilename, "---", bReplaceSlashes);
            filename = replacePlaceholder(filename, "%CURRENT_FORMAT%", fileExt.ToUpper(), "", bReplaceSlashes);
            filename = checkFormatString(filename);

            string dest_format = "";
            AudioRecorderFree.Interfaces.ISelectedCodec selectedCodec = AppInfo.PropertiesInfo;
            if (selectedCodec != null && selectedCodec.Codec != null)
            {
                dest_format = selectedCodec.Codec.Name;
            }
            // Without a selected codec, the localized "Unknown Format" text is inserted instead.
            filename = replacePlaceholder(filename, "%FORMAT%", dest_format, Lang._("AudioRecorder.FilenameGenerator.UnknownFormat", "Unknown Format"), bReplaceSlashes);


            // A space goes in after any percent sign followed by two upper-case hex digits, so
            // "90%AB" becomes "90% AB" and no such percent-escape shape is left in the name.
            filename = Regex.Replace(filename, "%([0-9A-F][0-9A-F])", "% $1");

            filename = Utils.StripControlCharacters(filename);

            return filename;

        }

        /// <summary>
        /// Copies format while dropping malformed percent groups. Text outside a group is copied at
        /// once; a group is copied only when its closing '%' arrives and it holds at least one
        /// character between the signs. So "a%%b" gives "ab", "%TITLE% x" stays as it is, and an
        /// unclosed tail is lost, e.g. "50% off" gives "50".
        /// </summary>
        private static string checkFormatString(string format)
        {
            string result = "";
            string cTempStack = "";
            bool percentFound = false;
            for (int iFormatPos = 0; iFormatPos < format.Length; iFormatPos++)
            {
                Char c = format[iFormatPos];
                cTempStack += c.ToString();
                //Start einer Funktion?
                if (c.Equals('%') && !percentFound)
                {
                    percentFound = true;
                }
                //Ende Funktion
                else if (c.Equals('%') & percentFound)
                {
                    percentFound = false;
                    //Wenn der String (nach greedy left strip) nicht nur aus 
                    //dem Funktionsaufruf besteht, alle Zeichen dazu addieren, ansonsten
                    //ist die Funktion ungültig und wird nicht hinzugefügt
                    if (cTempStack.Length > 2)
                    {
                        result += cTempStack;
                    }
                    cTempStack = "";

                }
                //Kein Funktionsaufruf
                else if (!c.Equals('%') && !percentFound)
                {
                    result += c.ToString();
                    cTempStack = "";
                }
            }
            return result;
        }

        //Path oder Filename erstellen
        public static string Generate(MusicTrack track, string format)
        {
            // Slashes inside placeholder values have already become dashes, so only slashes from
            // the format itself split the name. Empty or whitespace-only segments vanish, e.g.
            // "Rock//Live/x" becomes "Rock\Live\x". Each segment is cleaned with
            // FixInvalidCharsInFilename except in design mode.
            string resultFilename = ReplaceTrackValuesInFormatString(track, format, true);
            //make platform-independent
            string[] tmpFilename = resultFilename.Replace("/", @"\").Split(new char[] { '\\' });
            resultFilename = "";
            foreach (string dirname in tmpFilename)
            {
                if (!string.IsNullOrWhiteSpace(dirname))
                {
                    string temp_dirname = dirname;
                    if (!AppInfo.IsDesignMode)
                    {
                        temp_dirname = Peru.System.FixInvalidCharsInFilename(dirname, "");
                    }
                    if (resultFilename != "")
                    {
                        resultFilename += @"\";
                    }
                    resultFilename += temp_dirname;
                }
            }


            return resultFilename;
        }

        /// <summary>
        /// Every occurrence of the placeholder is replaced. A null or empty value inserts
        /// defaultText instead. With bReplaceSlashes, both slash kinds in the value become '-', so
        /// "AC/DC" gives "AC-DC" and cannot add a folder level; defaultText is inserted unchanged.
        /// </summary>
        private static string replacePlaceholder(string inputText, string placeholder, string value, string defaultText, bool bReplaceSlashes)
        {
            string filteredValue = value;

            if (bReplaceSlashes)
            {
                if (filteredValue != null)
                {
                    //replaceslashes
                    filteredValue = filteredValue.Replace("\\", "-").Replace("/", "-");
                }
            }

            if (filteredValue != null && filteredValue.Length > 0)
            {
                return inputText.Replace(placeholder, filteredValue);
            }
            else
            {
                return inputText.Replace(placeholder, defaultText);
            }
        }

        
        /// <summary>
        /// Places filename under targetFolderUri. A filename that is not relative is made relative
        /// to its own parent folder, which then serves as the source folder for the conversion.
        /// With bEnsureNotExisting, a counter in parentheses goes before the extension text until
        /// no file exists there; with an extension ".wav", "take.wav" becomes "take(1).wav", then
        /// "take(2).wav". Each try is built from the original text. Any failure is rethrown wrapped
        /// with the filename, and the returned Uri belongs to the caller.
        /// </summary>
        public static Uri Generate(Uri targetFolderUri, String filename, bool bEnsureNotExisting = true)
        {
            try
            {
                if (targetFolderUri == null)
                {
                    throw new Exception(string.Format("Missing target folder for '{0}'", filename));
                }
                if (!targetFolderUri.IsFolder)
                {
                    throw new Exception(String.Format("Failed to create filename for folder '{0}'", Utils.PeruUriToString(targetFolderUri)));
                }
                Uri relativeFilename = Utils.getRelativePeruUriFromString(filename, false);
                Uri parentRelativeFilenameUri = null;
                if (!relativeFilename.IsRelative)
                {
                    parentRelativeFilenameUri = relativeFilename.ParentFolderURI;
                    relativeFilename.MakeRelative(parentRelativeFilenameUri);
                }
                string ext = relativeFilename.FileExtension;
                string altRelFilenameString = relativeFilename.ToString();
                Uri targetAudioFileUri = Peru.System.ConvertUriFromSourceToDestinationFolder(relativeFilename, (parentRelativeFilenameUri != null) ? parentRelativeFilenameUri : targetFolderUri, targetFolderUri);
                if (bEnsureNotExisting && targetAudioFileUri != null)
                {
                    int iter = 1;
                    while (Peru.System.FileExists(targetAudioFileUri))
                    {
                        // The Uris of the previous attempt are disposed before they are replaced.
                        relativeFilename.Dispose();
                        relativeFilename = new Uri(altRelFilenameString.Substring(0, altRelFilenameString.Length - ext.Length) + "(" + (iter) + ")" + ext);
                        targetAudioFileUri.Dispose();
                        targetAudioFileUri = Peru.System.ConvertUriFromSourceToDestinationFolder(relativeFilename, (parentRelativeFilenameUri != null) ? parentRelativeFilenameUri : targetFolderUri, targetFolderUri);
                        iter++;
                    }
                }
                if (parentRelativeFilenameUri != null)
                {
                    parentRelativeFilenameUri.Dispose();
                }
                relativeFilename.Dispose();
                return targetAudioFileUri;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Failed to create filename from '{0}'", filename), ex);
            }

        }

        /// <summary>
        /// Maps a folder name the same way as the file variant, but without the existence check;
        /// the relative Uri is parsed with the flag true instead of false.
        /// </summary>
        public static Uri GenerateFolder(Uri targetFolderUri, String subfoldername)
        {
            try
            {
                if (targetFolderUri == null)
                {
                    throw new Exception(String.Format("Missing target folder for sub folder '{0}'", subfoldername));
                }
                if (!targetFolderUri.IsFolder)
                {
                    throw new Exception(String.Format("Failed to create sub folder for folder '{0}'", Utils.PeruUriToString(targetFolderUri)));
                }
                Uri relativeSubFoldername = Utils.getRelativePeruUriFromString(subfoldername, true);
                Uri parentRelativeSubfolderUri = null;
                if (!relativeSubFoldername.IsRelative)
                {
                    parentRelativeSubfolderUri = relativeSubFoldername.ParentFolderURI;
                    relativeSubFoldername.MakeRelative(parentRelativeSubfolderUri);
                }
                Uri targetSubfolderUri = Peru.System.ConvertUriFromSourceToDestinationFolder(relativeSubFoldername, (parentRelativeSubfolderUri != null) ? parentRelativeSubfolderUri : targetFolderUri, targetFolderUri);
                if (parentRelativeSubfolderUri != null)
                {
                    parentRelativeSubfolderUri.Dispose();
                }
                relativeSubFoldername.Dispose();

                return targetSubfolderUri;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Failed to create sub folder from '{0}'", subfoldername), ex);
            }

        }
    }
}
