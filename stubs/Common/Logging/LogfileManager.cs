// Stand-in for the proprietary Common framework's LogfileManager: hands out a logger per class
// that appends lines (time, level, class, message) to the current log file in the log folder.
// Logging never throws into the caller.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Common.Logging.Interfaces;

namespace Common.Logging.Classes
{
    public class LogfileManager
    {
        private static readonly LogfileManager s_instance = new LogfileManager();

        private readonly object m_lock = new object();
        private readonly string m_fileName;
        private string m_logFolder;

        private LogfileManager()
        {
            m_fileName = "AudioRecorderFree_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + Environment.ProcessId + ".log";
            m_logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AudioRecorderFree", "Logs");
        }

        public static LogfileManager Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// The folder of the log files. Setting it moves the rest of the log of this run to a file
        /// of the same name in the new folder.
        /// </summary>
        public string LogFolder
        {
            get
            {
                lock (m_lock)
                {
                    return m_logFolder;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_logFolder = value;
                }
            }
        }

        /// <summary>
        /// The full path of the file this run logs to.
        /// </summary>
        public string CurrentLogFile
        {
            get
            {
                lock (m_lock)
                {
                    return Path.Combine(m_logFolder, m_fileName);
                }
            }
        }

        /// <summary>
        /// A logger named after the class whose code calls this (for a static field, the class
        /// that declares the field).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ILog GetCurrentClassLogger()
        {
            return new ClassLogger(this, new StackFrame(1, false).GetMethod().DeclaringType.FullName);
        }

        private void write(string level, string className, string message)
        {
            try
            {
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + className + ": " + message + Environment.NewLine;
                lock (m_lock)
                {
                    Directory.CreateDirectory(m_logFolder);
                    File.AppendAllText(Path.Combine(m_logFolder, m_fileName), line);
                }
            }
            catch (Exception)
            {
                // a log line that cannot be written is dropped
            }
        }

        private class ClassLogger : ILog
        {
            private readonly LogfileManager m_manager;
            private readonly string m_className;

            public ClassLogger(LogfileManager manager, string className)
            {
                m_manager = manager;
                m_className = className;
            }

            public void Info(string message)
            {
                m_manager.write("INFO", m_className, message);
            }

            public void Warning(string message)
            {
                m_manager.write("WARNING", m_className, message);
            }

            public void Error(string message)
            {
                m_manager.write("ERROR", m_className, message);
            }

            public void Exception(Exception exception)
            {
                m_manager.write("ERROR", m_className, exception.ToString());
            }
        }
    }
}
