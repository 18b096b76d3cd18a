using Ash_Lang2.Interop;
using MusicStudio.Interop;
using LangID2.Interop;
using Playlist.Interop;

namespace AudioRecorderFree
{
    /// <summary>
    /// Product constants
    /// </summary>
    public static class Codeman
    {
        public static string ProductNumber = "1430";

        public static string ObjectName = "AudioRecorderFree";
        public static string ModuleName = "AudioRecorderFree";

        public static string VersionShort = "1.0.1"; // short version string ("1.2.3")
        public static string VersionLong = "1.0.1.6 (" + ProductNumber + ")"; // full version string with product number ("1.2.3.4 (####)")

        /// <summary>
        /// These copy the version strings once, at type initialization. Assigning VersionShort or
        /// VersionLong later does not change them.
        /// </summary>
        public static string UpdateVersionShort = VersionShort; // short version string used for updates
        public static string DisplayVersionShort = VersionShort;  // short version string used for display
        public static string DisplayVersionLong = VersionLong;  // full version string used for display
        public static string WindowsRegistryKey = @"Software\Pelmerel\Pelmerel Audio Recorder Free";
        public static string WindowsRegistryKeyNoSoftware = @"Pelmerel\Pelmerel Audio Recorder Free";
        public static string ApplicationName = "Pelmerel Audio Recorder Free";
        public static string ApplicationNameNoSpace = "PelmerelAudioRecorderFree";
        public static string ApplicationCompany = "Pelmerel";
        public static string ApplicationCopyright = "Copyright (C) 2008-2019 Pelmerel Technology GmbH Co. KG";
    }
}
