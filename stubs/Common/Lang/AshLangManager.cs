// Stand-in for the proprietary language library's AshLangManager: knows the folders and groups
// that language files come from and the current language, and loads the texts of that language.
// A language file is "<folder>/<group>.<language id>.txt" (e.g. "AudioRecorderCS.de-de.txt") of
// "key=text" lines. Only files that exist are read, so without language files every text is
// English.
using System;
using System.Collections.Generic;
using System.IO;
using LangID2.Interop;

namespace Ash_Lang2
{
    public static class AshLangManager
    {
        private const string English = "en-us";

        private static readonly object s_lock = new object();
        private static readonly List<KeyValuePair<string, string>> s_sources = new List<KeyValuePair<string, string>>();
        private static LanguageID s_current = new LanguageID(English);
        private static Dictionary<string, string> s_texts = new Dictionary<string, string>();

        public static event EventHandler LanguageChanged;

        /// <summary>
        /// Registers the folder (a Peru Uri string) and group of language files and loads that
        /// group's texts of the current language.
        /// </summary>
        public static void AddEx(string folderUri, string langGroup)
        {
            string folder = Peru.Pathes.UriToNativePath(new Peru.Uri(folderUri));
            lock (s_lock)
            {
                s_sources.Add(new KeyValuePair<string, string>(folder, langGroup));
                s_texts = loadTexts(s_current);
            }
        }

        /// <summary>
        /// Setting a language of another id loads its texts and raises LanguageChanged.
        /// </summary>
        public static LanguageID CurrentLanguage
        {
            get
            {
                lock (s_lock)
                {
                    return s_current;
                }
            }
            set
            {
                lock (s_lock)
                {
                    if (value.FullID == s_current.FullID)
                    {
                        return;
                    }
                    s_current = value;
                    s_texts = loadTexts(value);
                }
                EventHandler handler = LanguageChanged;
                if (handler != null)
                {
                    handler(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// English and every language that has a file of langGroup in a registered folder.
        /// </summary>
        public static List<LanguageID> GetLanguages(string langGroup)
        {
            List<LanguageID> languages = new List<LanguageID>();
            languages.Add(new LanguageID(English));
            lock (s_lock)
            {
                foreach (KeyValuePair<string, string> source in s_sources)
                {
                    if (source.Value != langGroup || !Directory.Exists(source.Key))
                    {
                        continue;
                    }
                    foreach (string file in Directory.GetFiles(source.Key, langGroup + ".*.txt"))
                    {
                        string name = Path.GetFileNameWithoutExtension(file);
                        LanguageID language = new LanguageID(name.Substring(langGroup.Length + 1));
                        if (!languages.Exists(l => l.FullID == language.FullID))
                        {
                            languages.Add(language);
                        }
                    }
                }
            }
            return languages;
        }

        /// <summary>
        /// The text of key in the current language, or null when no loaded file has it.
        /// </summary>
        internal static string GetText(string key)
        {
            string text;
            lock (s_lock)
            {
                return s_texts.TryGetValue(key, out text) ? text : null;
            }
        }

        /// <summary>
        /// Reads "<group>.<id>.txt" of each registered folder. Later files win for the same key.
        /// </summary>
        private static Dictionary<string, string> loadTexts(LanguageID language)
        {
            Dictionary<string, string> texts = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> source in s_sources)
            {
                string file = Path.Combine(source.Key, source.Value + "." + language.FullID + ".txt");
                if (!File.Exists(file))
                {
                    continue;
                }
                foreach (string line in File.ReadAllLines(file))
                {
                    int equals = line.IndexOf('=');
                    if (equals <= 0)
                    {
                        continue;
                    }
                    texts[line.Substring(0, equals).Trim()] = line.Substring(equals + 1);
                }
            }
            return texts;
        }
    }
}
