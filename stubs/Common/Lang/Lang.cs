// Stand-in for the proprietary language library's Lang: the text of a key in the current
// language, or the English text the caller gives when no loaded language file has the key.
namespace Ash_Lang2.Interop
{
    public static class Lang
    {
        public static string _(string key, string englishText)
        {
            string text = AshLangManager.GetText(key);
            return text != null ? text : englishText;
        }
    }
}
