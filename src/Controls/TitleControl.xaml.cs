/*
 * Shows the current track's title in a text box and lets the user rename the track in place. Three
 * pieces of state (the track, a hover flag and an edit flag) are set by UpdateTitle, the mouse
 * handlers and the buttons. UpdateControls turns that state into the visibility of the rename, OK
 * and abort controls. Renaming runs from the rename button to OK or Enter and then RenameTrack,
 * which checks the name against the music library, renames the track and raises SaveRenameTrack;
 * abort restores the long title.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.ComponentModel;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;



using Common;

using AudioRecorderFree.Classes;
using AudioRecorderFree.Dialogs;

#endregion Using Directives

namespace AudioRecorderFree.Controls
{
    public partial class TitleControl : UserControl, INotifyPropertyChanged
    {
        #region Events & Vars

        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        private MusicTrack m_pTrack = null;
        /// <summary>
        /// Static, so this command and its gesture list are shared by every TitleControl instance.
        /// </summary>
        private static RoutedCommand m_pMyShortCutCommand = new RoutedCommand();

        private bool m_bIsHover = false;
        private bool m_bEdit = false;

        public delegate void SaveRenameTrackHandler();
        public event SaveRenameTrackHandler SaveRenameTrack;

        #endregion Events & Vars

        #region Constructor

        public TitleControl()
        {
            this.InitializeComponent();
            this.DataContext = this;
            UpdateTitle(null);
            // The width setup reads ActualWidth of the main window's top panel, which is 0 before
            // layout, so it waits for Loaded.
            this.Loaded += TitleControl_Loaded;
        }

        void TitleControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetNewTextWidth();

            // Enter with no modifiers runs EnterKeyExecuted, which renames only while in edit
            // mode; the gesture is added on each Loaded event.
            m_pMyShortCutCommand.InputGestures.Add(new KeyGesture(Key.Return, ModifierKeys.None));
            this.CommandBindings.Add(new CommandBinding(m_pMyShortCutCommand, EnterKeyExecuted));            
        }
        #endregion Constructor

        /// <summary>
        /// Updates the title
        /// </summary>
        /// <param name="track">The track.</param>
        public void UpdateTitle(MusicTrack track)
        {
            this.m_pTrack = track;

            // With no track, the title is a single space rather than empty, so UpdateControls
            // keeps the text box visible. Passing "" to the other overload would collapse it
            // instead.
            if (m_pTrack != null)
            { DisplayTitle = track.TitleLong; }
            else
            { DisplayTitle = " "; }
           
            
            m_bIsHover = false;
            m_bEdit = false;
            this.UpdateControls();
        }

        /// <summary>
        /// Same as UpdateTitle(track), but shows the given text instead of the track's long title,
        /// and also resets hover and edit state.
        /// </summary>
        public void UpdateTitle(MusicTrack track, string sTitle)
        {
            this.m_pTrack = track;
            DisplayTitle = sTitle;
            m_bIsHover = false;
            m_bEdit = false;
            this.UpdateControls();
        }

        /// <summary>
        /// The text box is enabled only in edit mode. With a track, the rename button shows only
        /// when hovered and not editing, and the OK/abort panel shows only while editing. Without a
        /// track, both are collapsed, and the text box is collapsed only when the title is empty.
        /// The 24-pixel sizes are reapplied on every call, and UpdateLayout forces a layout pass at
        /// once.
        /// </summary>
        public void UpdateControls()
        {
            this.TitleTextBox.IsEnabled = m_bEdit;

            if (m_pTrack != null)
            {
                this.TitleTextBox.Visibility = System.Windows.Visibility.Visible;
                
                if (m_bIsHover && !m_bEdit)
                {
                    this.RenameTitle.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.RenameTitle.Visibility = System.Windows.Visibility.Hidden;
                }
                if (m_bEdit)
                {                    
                    this.EditTitlePanel.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.EditTitlePanel.Visibility = System.Windows.Visibility.Collapsed;
                }
                
            }
            else
            {
                if (DisplayTitle.Length <= 0) { this.TitleTextBox.Visibility = System.Windows.Visibility.Collapsed; }
                else { if (this.TitleTextBox.Visibility == System.Windows.Visibility.Collapsed) { this.TitleTextBox.Visibility = System.Windows.Visibility.Visible; } }
                this.RenameTitle.Visibility = System.Windows.Visibility.Collapsed;
                this.EditTitlePanel.Visibility = System.Windows.Visibility.Collapsed;
            }

            this.RenameTitle.Width = 24;
            this.RenameTitle.Height = 24;

            this.OKTitle.Width = 24;
            this.OKTitle.Height = 24;

            this.AbortTitle.Width = 24;
            this.AbortTitle.Height = 24;

            this.UpdateLayout();
        }

        /// <summary>
        /// Raises PropertyChanged so the XAML, bound through DataContext = this, picks up the new
        /// text.
        /// </summary>
        public string DisplayTitle
        {
            get { return m_sDisplayTitle;}
            set
            {
                m_sDisplayTitle = value;
                OnPropertyChanged("DisplayTitle");
            }
        }
        private string m_sDisplayTitle = "";

        private void RenameTitle_Click(object sender, EventArgs e)
        {
            changeToEditMode();
        }

        public void changeToEditMode()
        {
            m_bEdit = true;
            UpdateControls();
        }

        /// <summary>
        /// While the application is in edit mode, hover state is frozen, so the rename button
        /// neither appears nor vanishes.
        /// </summary>
        private void titleUserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (AppInfo.IsEditMode == true) { return; }
            this.SetNewTextWidth();
            m_bIsHover = true;
            UpdateControls();
        }

        private void titleUserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (AppInfo.IsEditMode == true) { return; }
            m_bIsHover = false;
            UpdateControls();
        }

        private void OKTitle_Click(object sender, EventArgs e)
        {
            RenameTrack(false);
        }

        /// <summary>
        /// Checks the text box's current text. If the name is free, the track is renamed when
        /// present, SaveRenameTrack fires and edit mode ends, even with no track. If the name is
        /// taken, an outside click silently restores the long title and leaves edit mode. Otherwise
        /// a message names the rejected file and edit mode stays on.
        /// </summary>
        public void RenameTrack(bool bIsOutsideClick = false)
        {
            string sTitle = TitleTextBox.Text;
            
            if (AppInfo.MusicInfo.ContainsFilename(sTitle) == false)
            {
                if (m_pTrack != null)
                {
                    this.m_pTrack.RenameFilename(sTitle);
                    
                }

                if (SaveRenameTrack != null) { SaveRenameTrack(); }
                m_bEdit = false;
                UpdateControls();
            }
            else
            {
                if (bIsOutsideClick == true) { this.DisplayTitle = m_pTrack.TitleLong; m_bEdit = false; this.UpdateControls(); return; }
                log.Info("TitleControl: filename contains in mediathek");
                string sDisplayText = Ash_Lang2.Interop.Lang._("AudioRecorder.titleControl.fileExist.message", "The file '%FILE%' already exists. Please select a different filename.");
                // Substitutes the rejected name for the %FILE% placeholder in the localized text.
                sDisplayText = sDisplayText.Replace("%FILE%", sTitle);
                string sCaption = Ash_Lang2.Interop.Lang._("AudioRecorder.titleControl.fileExist.caption", "Filename exist");
                AudioRecorderMessageBox.ShowMessage(AppInfo.MainWindow, sCaption, sDisplayText, false);

            }
        }

        /// <summary>
        /// Discards the typed name by resetting DisplayTitle to the track's long title before
        /// leaving edit mode.
        /// </summary>
        private void AbortTitle_Click(object sender, EventArgs e)
        {
            this.DisplayTitle = m_pTrack.TitleLong;
            m_bEdit = false;
            UpdateControls();
        }

        public bool IsEdit
        {
            get { return m_bEdit; }
        }

        /// <summary>
        /// Called on Loaded and on every hover enter, so the limit follows the current width of the
        /// main window's top panel.
        /// </summary>
        public void SetNewTextWidth()
        {
            // Keeps the box 80 narrower than the top panel, never below 0; for example, 600 gives 520.
            this.TitleTextBox.MaxWidth = Math.Max(0, AppInfo.MainWindow.MainTopPanel.ActualWidth - 80);
        }

        private void EnterKeyExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.m_bEdit)
            {
                RenameTrack();
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null && _propertyChangedArgsCache != null)
            {
                if (!_propertyChangedArgsCache.ContainsKey(name))
                    _propertyChangedArgsCache[name] = new PropertyChangedEventArgs(name);
                handler(this, _propertyChangedArgsCache[name]);
            }
        }
        private readonly Dictionary<String, PropertyChangedEventArgs> _propertyChangedArgsCache = new Dictionary<string, PropertyChangedEventArgs>();

        #endregion
    }
}
