/*
 * A WPF toggle button that shows a play or pause bitmap from application resources, with a hover
 * variant while the mouse is over it, and switches its tooltip between two bindable strings. The
 * Loaded, Checked and Unchecked handlers all pass IsChecked through the ChangeChecked setter,
 * which mirrors it into a private flag and refreshes the tooltip. The check and mouse handlers
 * then call UpdateIcon, which raises PropertyChanged for Icon so bindings re-read the image.
 */
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

namespace AudioRecorderFree.Controls
{
    /// <summary>
    /// PlayPauseToggleButton - Shows a toggle button to start/pause
    /// </summary>
    public class PlayPauseToggleButton : ToggleButton, INotifyPropertyChanged
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public PlayPauseToggleButton()
        {
            // Bindings without an explicit source inside the control resolve against the control
            // itself, so its content can bind to Icon directly.
            this.DataContext = this;
            Checked += PlayPauseToggleButton_Checked;
            Unchecked += PlayPauseToggleButton_Unchecked;
            Loaded += PlayPauseToggleButton_Loaded;
            MouseEnter += PlayPauseToggleButton_MouseEnter;
            MouseLeave += PlayPauseToggleButton_MouseLeave;

            // Init icon
            m_pIcon = Application.Current.Resources["AudioRecorder.PlayPauseToggle.Play.Normal"] as BitmapSource;
        }

        /// <summary>
        /// The finalizer detaches the Checked and mouse handlers.
        /// </summary>
        ~PlayPauseToggleButton()
        {
            Checked -= PlayPauseToggleButton_Checked;
            MouseEnter -= PlayPauseToggleButton_MouseEnter;
            MouseLeave -= PlayPauseToggleButton_MouseLeave;
        }

        private void PlayPauseToggleButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            m_bHover = false;
            UpdateIcon();
        }

        private void PlayPauseToggleButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            m_bHover = true;
            UpdateIcon();
        }

        private void PlayPauseToggleButton_Loaded(object sender, RoutedEventArgs e)
        {
            // This syncs the flag and tooltip with the initial IsChecked before any toggle. The
            // icon keeps the Play.Normal image set in the constructor. The cast throws if
            // IsChecked is null.
            ChangeChecked = (bool)IsChecked;
        }

        private void PlayPauseToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            ChangeChecked = (bool)IsChecked;
            UpdateIcon();
        }

        private void PlayPauseToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            ChangeChecked = (bool)IsChecked;
            UpdateIcon();
        }

        private void UpdateIcon()
        {
            try
            {
                // The four conditions are mutually exclusive, so exactly one assigns. For example,
                // checked and hovered picks Pause.Hover.
                if ((!m_bIsChecked) && (!m_bHover))      m_pIcon = Application.Current.Resources["AudioRecorder.PlayPauseToggle.Play.Normal"]  as BitmapSource;
                if ((!m_bIsChecked) && (m_bHover))       m_pIcon = Application.Current.Resources["AudioRecorder.PlayPauseToggle.Play.Hover"]   as BitmapSource;
                if ((m_bIsChecked) && (!m_bHover))       m_pIcon = Application.Current.Resources["AudioRecorder.PlayPauseToggle.Pause.Normal"] as BitmapSource;
                if ((m_bIsChecked) && (m_bHover))        m_pIcon = Application.Current.Resources["AudioRecorder.PlayPauseToggle.Pause.Hover"]  as BitmapSource;

                // This is raised after the assignment so listeners read the new bitmap.
                OnPropertyChanged("Icon");
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
        }
        public BitmapSource Icon
        {
            get { return m_pIcon; }
        }

        private void UpdateToolTip()
        {
            // Comparing the nullable with true sends both false and null to the play tooltip.
            if (IsChecked == true)
            {
                ToolTip = PauseToolTip;
            }
            else
            {
                ToolTip = PlayToolTip;
            }

        }

        #region Member
        private bool m_bIsChecked;
        private bool m_bHover;
        private BitmapSource m_pIcon;

        /// <summary>
        /// Handlers pass the current IsChecked, so the guard below skips writing it back. That
        /// prevents setting IsChecked from raising Checked or Unchecked again in a loop. An
        /// external set of the opposite value writes IsChecked, whose event re-enters here with an
        /// equal value and stops.
        /// </summary>
        public bool ChangeChecked
        {
            get
            {
                return m_bIsChecked;
            }

            set
            {
                if (m_bIsChecked != value)
                {
                    m_bIsChecked = value;
                }
                // IsChecked.Value throws when IsChecked is null.
                if (IsChecked.Value != value)
                    IsChecked = value;

                UpdateToolTip();
                // This forces a synchronous layout pass after the tooltip change.
                UpdateLayout();
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The default is null, so until it is set the play state shows no tooltip.
        /// </summary>
        public static readonly DependencyProperty PlayToolTipProperty = DependencyProperty.Register("PlayToolTip", typeof(String), typeof(PlayPauseToggleButton), new PropertyMetadata(null));

        public string PlayToolTip
        {
            get { return (string)GetValue(PlayToolTipProperty); }
            set { SetValue(PlayToolTipProperty, value); }
        }

        public static readonly DependencyProperty PauseToolTipProperty = DependencyProperty.Register("PauseToolTip", typeof(String), typeof(PlayPauseToggleButton), new PropertyMetadata(null));

        public string PauseToolTip
        {
            get { return (string)GetValue(PauseToolTipProperty); }
            set { SetValue(PauseToolTipProperty, value); }
        }

        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null && _propertyChangedArgsCache != null)
            {
                // One args object is created per property name and reused, so repeated Icon
                // notifications allocate only once.
                if (!_propertyChangedArgsCache.ContainsKey(name))
                {
                    _propertyChangedArgsCache[name] = new PropertyChangedEventArgs(name);
                }
                handler(this, _propertyChangedArgsCache[name]);
            }
        }

        readonly Dictionary<string, PropertyChangedEventArgs> _propertyChangedArgsCache = new Dictionary<string, PropertyChangedEventArgs>();
        #endregion
    }
}
