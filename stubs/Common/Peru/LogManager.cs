// Stand-in for the proprietary Peru framework's LogManager: the one global log manager, whose
// handle the application hands to the audio engine and frees on exit.
using System;
using System.Runtime.InteropServices;

namespace Peru
{
    public class LogManager : IDisposable
    {
        private static LogManager s_instance;

        private GCHandle m_handle;

        private LogManager()
        {
            m_handle = GCHandle.Alloc(this);
        }

        public static LogManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new LogManager();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// The handle of the global instance (GCHandle.FromIntPtr gives it back).
        /// </summary>
        public static IntPtr GetGlobalLogmanagerInstancePtr()
        {
            return GCHandle.ToIntPtr(Instance.m_handle);
        }

        /// <summary>
        /// Frees the handle (the application does this once, on exit).
        /// </summary>
        public void Dispose()
        {
            m_handle.Free();
        }
    }
}
