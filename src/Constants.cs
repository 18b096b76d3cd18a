/*
 * Collects string constants: keys for the settings file, help topic names and a temporary file
 * extension. ValueStore treats each key as one flat string, so the backslashes group names only by
 * convention and create no nesting in the file. A key must not contain '=', because ValueStore
 * splits each stored line at its first '=' and would read such a key back cut short.
 */
namespace AudioRecorderFree
{
    /// <summary>
    /// Keys of the value store, help topics and file name parts. A codec's settings key holds
    /// %CODECID%, and the key that results holds %SETTING%.
    /// </summary>
    public static class Constants
    {
        public const string Registry_LanguageId = "LanguageId";

        /// <summary>
        /// Verbatim strings keep the backslash literal, so each of these keys is stored exactly as
        /// written.
        /// </summary>
        public const string Registry_MainWindowMaximized = @"MainWindow\Maximized";
        public const string Registry_MainWindowX = @"MainWindow\X";
        public const string Registry_MainWindowY = @"MainWindow\Y";
        public const string Registry_MainWindowWidth = @"MainWindow\Width";
        public const string Registry_MainWindowHeight = @"MainWindow\Height";

        public const string Registry_Output_Setting_Filename = @"Output\Filename";
        public const string Registry_Output_Setting_OutputPath = @"Output\OutputPath";
        public const string Registry_Setting_Common_SortLibrary = @"Common\SortLibrary";

        public const string Registry_Codec_Selected = @"Codec\Selected";
        /// <summary>
        /// Replacing %CODECID% with an id such as 3 and %SETTING% with SampleRate gives the key
        /// Codec\3\SampleRate.
        /// </summary>
        public const string Registry_Codec_Settings = @"Codec\%CODECID%\%SETTING%";
        public const string Registry_Codec_Setting_SampleRate = "SampleRate";
        public const string Registry_Codec_Setting_Channels = "Channels";
        public const string Registry_Codec_Setting_BytesPerSample = "BytesPerSample";
        public const string Registry_Codec_Setting_KBitRateNominal = "KBitRateNominal";

        public const string Registry_MediaApi_Settings = @"Recording\MediaApi";
        public const string Registry_InputDevice_Settings = @"Recording\InputDevice";
        public const string Registry_IsLoopBack_Settings = @"Recording\IsLoopBack";
        public const string Registry_Recording_ShowLoopBackInRecording = @"Recording\ShowLoopBackInRecording";

        public const string Registry_ShowMessage_DeleteTracks = @"ShowMessage\DeleteTracks";
        public const string Registry_ShowMessage_DeleteTracks_Result = @"ShowMessage\DeleteTracks_Result";

        public const string HelpTopic_MainGUI = "MainGUI";
        public const string HelpTopic_Editor = "Editor";
        public const string HelpTopic_Settings = "Settings";

        public const string AudioRecorderTempExtension = ".tmp";
    }
}
