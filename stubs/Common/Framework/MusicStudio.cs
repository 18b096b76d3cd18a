// Stand-in for the proprietary audio engine's start-up, language and help calls
// (MusicStudio.Interop.MusicStudio): the engine stand-in needs no native set-up and has no native
// logger, so these log what they are given; help is not shipped, so ShowHelp logs the topic.
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MusicStudio.Interop
{
    public static class MusicStudio
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// 0 = the engine may start.
        /// </summary>
        public static int OnBeforeStartup()
        {
            return 0;
        }

        public static void Init_GUI(string appName, string productNo, string updateVersion, bool bFlag, string registryKey, string langFullId)
        {
            log.Info("Init_GUI: " + appName + " " + productNo + " " + updateVersion + ", " + bFlag + ", key " + registryKey + ", language " + langFullId);
        }

        /// <summary>
        /// 0 = started.
        /// </summary>
        public static int InitStartup()
        {
            return 0;
        }

        public static bool OnWindowShown(global::System.Windows.Window window)
        {
            log.Info("window shown: " + window.Title);
            return true;
        }

        /// <summary>
        /// The engine stand-in logs through LogfileManager itself, so it forwards nothing.
        /// </summary>
        public static void AddProxyLogManager(global::System.IntPtr logManager)
        {
        }

        public static void RemoveProxyLogManager(global::System.IntPtr logManager)
        {
        }

        public static void SetLanguageID(LangID2.Interop.LanguageID languageID)
        {
            log.Info("engine language: " + languageID.FullID);
        }

        public static void ShowHelp(string topic)
        {
            log.Info("help requested: " + topic + " (no help ships)");
        }

        public static void ClearTempDataMemoryManager()
        {
            global::System.GC.Collect();
        }

        public static void DeInitAll()
        {
            log.Info("engine shut down");
        }
    }
}
