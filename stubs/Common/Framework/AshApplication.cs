// Stand-in for the proprietary Common framework's AshApplication: the application base class that
// asks BeforeStartup before anything else starts, knows the language folder, points the logger at
// its folder, writes a crash log for an unhandled exception, and lists the log files of that
// folder for a problem report.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Common.Logging.Classes;

namespace Common
{
    /// <summary>
    /// false ends the run, with Environment.ExitCode as the handler set it.
    /// </summary>
    public delegate bool AshStartupEventHandler(object sender, StartupEventArgs e);

    public class AshApplication : Application
    {
        [Flags]
        public enum Features
        {
            Registry = 1,
            LogfileManagners = 2
        }

        private const string CrashLogPrefix = "crash_";

        private string m_logFolderOverridePath;

        public event AshStartupEventHandler BeforeStartup;

        /// <summary>
        /// The program asks for both features, the registry and the log files.
        /// </summary>
        public AshApplication(Features features)
        {
            AppDomain.CurrentDomain.UnhandledException += writeCrashLog;
        }

        /// <summary>
        /// Raises BeforeStartup before the derived class's start-up code and the start-up window.
        /// A handler that returns false ends the process here with Environment.ExitCode, so
        /// nothing that follows base.OnStartup in the derived class runs (Shutdown alone would end
        /// the run only after OnStartup returned).
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            AshStartupEventHandler handler = BeforeStartup;
            if (handler != null && !handler(this, e))
            {
                Environment.Exit(Environment.ExitCode);
            }
            base.OnStartup(e);
        }

        /// <summary>
        /// The folder InitializeLogManager moves the log to.
        /// </summary>
        public string LogFolderOverridePath
        {
            set { m_logFolderOverridePath = value; }
        }

        /// <summary>
        /// The "Languages" folder beside the executable, with a trailing separator (a folder).
        /// </summary>
        public string LanguagePath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Languages") + Path.DirectorySeparatorChar; }
        }

        public void InitializeLogManager()
        {
            LogfileManager.Instance.LogFolder = m_logFolderOverridePath;
        }

        public bool HasCrashLogs()
        {
            return logFiles(CrashLogPrefix + "*.log").Count > 0;
        }

        public IEnumerable<string> GetLogFileList_AllLogsAndAllCrashes()
        {
            return logFiles("*.log");
        }

        public IEnumerable<string> GetLogFileList_ActualLogAndAllCrashes()
        {
            List<string> files = new List<string>();
            string current = LogfileManager.Instance.CurrentLogFile;
            if (File.Exists(current))
            {
                files.Add(current);
            }
            files.AddRange(logFiles(CrashLogPrefix + "*.log"));
            return files;
        }

        private static List<string> logFiles(string pattern)
        {
            string folder = LogfileManager.Instance.LogFolder;
            return Directory.Exists(folder) ? new List<string>(Directory.GetFiles(folder, pattern)) : new List<string>();
        }

        private void writeCrashLog(object sender, UnhandledExceptionEventArgs e)
        {
            string folder = LogfileManager.Instance.LogFolder;
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, CrashLogPrefix + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log"),
                DateTime.Now + " unhandled exception:" + Environment.NewLine + e.ExceptionObject + Environment.NewLine);
        }
    }
}
