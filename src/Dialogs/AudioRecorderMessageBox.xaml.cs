/*
 * A modal message dialog with three static entry points: a plain message with an optional abort
 * button, a countdown that closes itself with a preset result, and a message with a button that
 * opens log text. Each creates a box, and HandleShowModal fills in the caption and text, shows it
 * through the base dialog and then detaches the owner. The layout of the bottom panel is chosen in
 * Window_ContentRendered. There, log content takes priority over the countdown, and a
 * DispatcherTimer counts down once per second. OnClosing stops the timer and copies the "don't
 * show again" checkbox into IsIgnoredChecked.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using System.Windows.Threading;

namespace AudioRecorderFree.Dialogs
{
    /// <summary>
    /// Interaction logic for AudioRecorderMessageBox.xaml
    /// </summary>
    public partial class AudioRecorderMessageBox : BaseDialog
    {
        #region Construction and Destruction

        public static bool ShowMessage(Window owner, string sCaption, string sMessage, bool bShowAbortButton = false)
        {
            AudioRecorderMessageBox m = new AudioRecorderMessageBox(owner, bShowAbortButton, false);

            return m.HandleShowModal(sCaption, sMessage);
        }

        public static bool ShowMessage(Window owner, string sCaption, string sMessage, int nSecondsToAutoClose, bool bAutoCloseResult = true)
        {
            // The countdown variant always shows the abort button, so the user can answer before
            // the timer does.
            AudioRecorderMessageBox m = new AudioRecorderMessageBox(owner, true, false)
            {
                SecondsToAutoClose = nSecondsToAutoClose,
                AutoCloseResult = bAutoCloseResult
            };

            return m.HandleShowModal(sCaption, sMessage);
        }

        public static bool ShowMessage(Window owner, string sCaption, string sMessage, string sLogFileContent)
        {
            AudioRecorderMessageBox m = new AudioRecorderMessageBox(owner, false, false)
            {
                LogFileContent = sLogFileContent
            };

            return m.HandleShowModal(sCaption, sMessage);
        }

        public AudioRecorderMessageBox(Window owner, bool bShowAbortButton, bool bShowDontAskAgain)
        {
            InitializeComponent();
            IsIgnoredChecked = false;
            dontShowAgainCheckBox.Visibility = bShowDontAskAgain ? Visibility.Visible : System.Windows.Visibility.Collapsed;
            AutoCloseRemainingSecondsText = Lang._("AudioRecorder.Dialogs.MessageBox.AutoContinueLabel", "Continue in %SECONDS% seconds");
            // -1 turns the countdown off; only a value above zero starts a timer.
            SecondsToAutoClose = -1;
            AutoCloseResult = true;
            Owner = owner;
            ShowAbortButton = bShowAbortButton;
            LogFileContent = null;
        }
        #endregion Construction and Destruction

        public int SecondsToAutoClose { get; set; }

        public bool AutoCloseResult { get; set; }

        public string AutoCloseRemainingSecondsText { get; set; }
        
        public string LogFileContent { get; set; }

        public bool IsIgnoredChecked { get; set; }

        public void ShowIgnoreCheckbox()
        {
            dontShowAgainCheckBox.Visibility = Visibility.Visible;
        }

        public bool HandleShowModal(string sTitle, string sMessage)
        {
            CaptionLabel.Content = sTitle;
            MessageTextBlock.Text = sMessage;
            bool bResult = HandleShowModal();
            // Clearing Owner after the modal call returns keeps the closed box from staying tied
            // to the owner window.
            Owner = null;
            
            return bResult;
        }

        void logButton_Click(object sender, RoutedEventArgs e)
        {
            ShowLogDialog showLog = new ShowLogDialog(AppInfo.MainWindow, LogFileContent);
            showLog.HandleShowModal();
        }

        void m_timer_Tick(object sender, EventArgs e)
        {
            // Example: with SecondsToAutoClose = 3 the label starts at 3, the ticks show 2, 1 and
            // 0, and the third tick closes the box.
            m_nSecondsTillClose--;

            if (m_BottomPanel != null && m_BottomPanel.Children.Count > 0)
            {
                // The countdown label is the only child of the bottom panel, because
                // Window_ContentRendered clears the panel before adding it.
                TextBlock tb = m_BottomPanel.Children[0] as TextBlock;

                if (tb != null)
                {
					tb.Text = AutoCloseRemainingSecondsText.Replace("%SECONDS%", m_nSecondsTillClose + "");
                }
            }

            if (m_nSecondsTillClose == 0)
            {
                m_timer.Stop();
                m_timer = null;
                
                Dispatcher.Invoke(new Action(() =>
					{
                		// Closing on timeout sets both DialogResult and Result to AutoCloseResult,
                		// the same value as choosing it by hand.
                		DialogResult = AutoCloseResult;
						Result = AutoCloseResult;
						Close();
					}), null);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The timer is stopped on every close, including a user close before the countdown
            // ends, so no tick runs after the window is gone.
            if (m_timer != null)
                m_timer.Stop();
            m_timer = null;
            IsIgnoredChecked = dontShowAgainCheckBox.IsChecked == true;
            base.OnClosing(e);
        }

        #region Event Handlers
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Log content takes priority: when it is set, no countdown starts even if
            // SecondsToAutoClose is positive.
            if (LogFileContent != null)
            {
                if (m_BottomPanel != null)
                {
                    Button logButton = new Button();
                    logButton.Content = Lang._("AudioRecorder.Dialogs.ShowLog", "Show Log");
                    logButton.Click += new RoutedEventHandler(logButton_Click);
					logButton.Style = (Style)Application.Current.Resources["AudioRecorder.Style.Button"];

                    // The log button is added after the existing bottom controls, while the
                    // countdown label below replaces them.
                    m_BottomPanel.Children.Add(logButton);
                }
            }
            else if (SecondsToAutoClose > 0)
            {
                m_nSecondsTillClose = SecondsToAutoClose;

                if (m_BottomPanel != null)
                {
                    TextBlock secondsLabel = new TextBlock();
					secondsLabel.Style = Application.Current.Resources["AudioRecorder.Style.TextBlock"] as Style;
					secondsLabel.Text = AutoCloseRemainingSecondsText.Replace("%SECONDS%", m_nSecondsTillClose + "");

                    m_BottomPanel.Children.Clear();
                    m_BottomPanel.Children.Add(secondsLabel);
                }

                m_timer = new DispatcherTimer();
                m_timer.Interval = TimeSpan.FromSeconds(1);
                m_timer.Tick += new EventHandler(m_timer_Tick);
                m_timer.Start();
            }
        }
        #endregion // Event Handlers

        #region Data members

        private DispatcherTimer m_timer;

        private int m_nSecondsTillClose;
        #endregion // Data members
    }
}
