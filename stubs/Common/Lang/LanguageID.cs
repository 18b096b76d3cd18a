// Stand-in for the proprietary language-id library's LanguageID: a language named by its
// lower-case culture id, e.g. "en-us" or "de-de".
using System.Globalization;

namespace LangID2.Interop
{
    public class LanguageID
    {
        private readonly string m_fullId;

        public LanguageID(string fullId)
        {
            m_fullId = fullId.ToLowerInvariant();
        }

        /// <summary>
        /// The language of the user interface culture ("" for the invariant culture).
        /// </summary>
        public static LanguageID SystemLanguageID
        {
            get { return new LanguageID(CultureInfo.CurrentUICulture.Name); }
        }

        public string FullID
        {
            get { return m_fullId; }
        }
    }
}
