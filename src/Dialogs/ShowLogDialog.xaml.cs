/*
 * Dialog that shows the log text it is given and lets the user save that text to a file. The
 * constructor fills the text block and hides the abort button. When the content has rendered, a
 * localized Save button is added. Clicking it opens a save dialog that starts on the desktop and
 * writes the shown text to the chosen file. A failed write is logged and reported in a message
 * box.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Ash_Lang2.Interop;

namespace AudioRecorderFree.Dialogs
{
    public partial class ShowLogDialog : BaseDialog
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public ShowLogDialog(Window owner, string sLogText)
        {
            InitializeComponent();
            Owner = owner;
            ShowAbortButton = false;
            LogTextBlock.Text = sLogText;
        }

        void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveLogFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveLogFileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            // The universal sortable "u" format has colons in its time part, and Windows file
            // names cannot hold colons, so they become dashes.
            saveLogFileDialog.FileName = Codeman.ApplicationName + " - Log - " + DateTime.Now.ToString("u").Replace(":", "-");
            saveLogFileDialog.DefaultExt = ".txt";
            saveLogFileDialog.Filter = "Log File (.txt)|*.txt";
            if (saveLogFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string logFile = saveLogFileDialog.FileName;
                try
                {
                    // File.CreateText overwrites any existing file, and the using block flushes
                    // and closes the writer before the try block ends.
                    using (StreamWriter oStreamWriter = File.CreateText(logFile))
                    {
                        oStreamWriter.Write(LogTextBlock.Text);
                    }
                }
                catch(Exception ex)
                {
                    log.Info("Error writing log file");
                    log.Exception(ex);
                    // The error message is built from a localized template with the exception text
                    // put in place of its placeholder. The message box is owned by the main
                    // window, not by this dialog.
                    string sMessage = Lang._("AudioRecorder.Dialogs.ShowLog.CouldNotSaveLogFileError", "Unable to write the log file. The system reported the following error:\n%ERROR_MESSAGE%");
                    sMessage = sMessage.Replace("%ERROR_MESSAGE%", ex.Message);
                    AudioRecorderMessageBox.ShowMessage(AppInfo.MainWindow, Lang._("AudioRecorder.Messages.Information.Caption", "Information"), sMessage, false);
                }
            }
        }

        void Window_ContentRendered(object sender, EventArgs e)
        {
            Button btn = new Button();
            btn.Content = Lang._("AudioRecorder.Dialogs.ShowLog.ButtonLabel.SaveLog", "Save");
            btn.Click += new RoutedEventHandler(SaveButton_Click);
            btn.Style = (Style)Application.Current.Resources["AudioRecorder.Style.Button"];
            // If there is no bottom panel, the button goes straight into LayoutRoot in the third
            // grid row (index 2).
            if (m_BottomPanel != null)
            {
                m_BottomPanel.Children.Add(btn);
            }
            else
            {
                btn.SetValue(Grid.RowProperty, 2);
                LayoutRoot.Children.Add(btn);
            }
        }
    }
}
