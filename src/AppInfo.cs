/*
 * Holds the program's process-wide state as static members. The settings store exists from type
 * initialization on, but PropertiesInfo and MusicInfo stay null until Init creates them, so
 * LoadFilesFromRoot must run after Init. ShutDown disposes and clears Player inside PlayerLock, so
 * other code that takes that lock around Player never finds it half disposed. The message-dialog
 * helpers only pass a caller's key and bool through to the settings store.
 */
using System;
using System.Collections.Generic;
using AudioRecorderFree.Classes;

namespace AudioRecorderFree
{
    /// <summary>
    /// The program's shared state: settings, the track list, the player and the mode flags.
    /// ValueStore works before Init, since the language is read in BeforeStartup.
    /// </summary>
    public static class AppInfo
    {
        public enum DragElements { None, ThumbGrabber, StartCut, EndCut }

        /// <summary>The formats this build offers; the codec panel shows seven.</summary>
        public class FeatureSet
        {
            public bool EnableMp3Support = true;
            public bool EnableWmaSupport = true;
            public bool EnableOggSupport = true;
            public bool EnableWavSupport = true;
            public bool EnableFlacSupport = true;
            public bool EnableOpusSupport = true;
            public bool EnableApeSupport = true;
            public bool EnableDeviceFormats = false;
        }

        private static readonly object playerLock = new object();

        /// <summary>
        /// The file lies in an AudioRecorderFree subfolder of the user's application-data folder.
        /// ValueStore reads the file only on first access, so creating the store here touches no
        /// file.
        /// </summary>
        public static ValueStore ValueStore { get; } = new ValueStore(System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AudioRecorderFree", "settings.txt"));

        public static FeatureSet Features { get; } = new FeatureSet();

        public static MainWindow MainWindow { get; set; }
        public static PropertiesInfo PropertiesInfo { get; private set; }
        public static MusicInfo MusicInfo { get; private set; }
        public static MusicStudio.Interop.Player Player { get; set; }
        public static object PlayerLock { get { return playerLock; } }

        public static bool IsRecord { get; set; }
        public static bool IsEditMode { get; set; }
        public static bool IsOutputFolderChanged { get; set; }
        public static bool IsDesignMode { get { return BaseBindingItem.IsInDesignMode; } }
        public static DragElements DragElement { get; set; }

        public static List<Ash_Inet.Ash_Inet2.InAppMessageType> InAppMessages { get; set; }
        public static int InAppMessageCount { get; set; }

        public static void Init()
        {
            // Calling Init again replaces both objects and drops any track list built so far.
            PropertiesInfo = new PropertiesInfo();
            MusicInfo = new MusicInfo();
        }

        public static void ShutDown()
        {
            lock (PlayerLock)
            {
                // The null check lets ShutDown run before any player was set, or run twice.
                if (Player != null)
                {
                    Player.Dispose();
                    Player = null;
                }
            }
        }

        public static void LoadFilesFromRoot()
        {
            MusicInfo.AddFilesFromRootFolder(PropertiesInfo.GetSelectedFolder());
        }

        public static bool DoShowMessageDialog(string regKey, bool def)
        {
            // A missing key, or stored text other than True or False, yields def.
            return ValueStore.LoadBool(regKey, def);
        }

        public static void SetShowMessageDialog(string regKey, bool value)
        {
            ValueStore.StoreBool(regKey, value);
        }
    }
}
