using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Timers;

namespace AudioRecorderFree.Controls
{
    /// <summary>
    /// Interaction logic for PlayerVolumeToggleButton.xaml
    /// </summary>
    public partial class PlayerVolumeToggleButton : VisibilityDependentUserControl
    {
        /// <summary>
        /// Two-way by default so the slider binding writes back here. Every change is pushed to the
        /// player and resyncs the mute button, with 0.0 to 1.0 matching the slider range.
        /// </summary>
        public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register("Volume", typeof(double), typeof(PlayerVolumeToggleButton), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnVolumeChanged));
        /// <summary>
        /// Timer interval in milliseconds, so the popup is given one second before the pending hide
        /// lapses.
        /// </summary>
        private static readonly double HIDE_TIMER_DELAY = 1000.0;

        MouseButtonEventHandler m_mainWindowMouseDownCallback = null;

        /// <summary>
        /// Set only while UpdateMuteButtonState changes IsChecked, so the Checked and Unchecked
        /// handlers do not call MutePlayer or UnmutePlayer. Without it, dragging the slider to 0
        /// would store 0 as the unmute volume, and raising it would snap back to the old saved
        /// volume.
        /// </summary>
        private bool m_bIsInternalCheckStateUpdate = false;
        /// <summary>
        /// Volume restored on unmute. It starts at full volume, so unmuting before any mute or drag
        /// gives 1.0.
        /// </summary>
        private double m_fUnmuteVolume = 1.0;
        private System.Timers.Timer m_hideVolumePopupTimer = null;

        public PlayerVolumeToggleButton()
        {
            InitializeComponent();
        }

        ~PlayerVolumeToggleButton()
        {
            if (m_mainWindowMouseDownCallback != null)
                AppInfo.MainWindow.MouseDown -= m_mainWindowMouseDownCallback;

            m_mainWindowMouseDownCallback = null;
        }

        /// <summary>
        /// The handler is always removed first, so at most one subscription exists. It is added
        /// again only when the control becomes visible. With no main window nothing is subscribed.
        /// </summary>
        protected override void OnVisibilityChanged(bool oldValue, bool newValue)
        {
            base.OnVisibilityChanged(oldValue, newValue);

            if (AppInfo.MainWindow == null)
                return;

            // In any case remove the event handler
            if (m_mainWindowMouseDownCallback != null)
                AppInfo.MainWindow.MouseDown -= m_mainWindowMouseDownCallback;

            m_mainWindowMouseDownCallback = null;

            if (newValue == true) // Ok, ve got visible, lets listen for mousedown
            {
                m_mainWindowMouseDownCallback = new MouseButtonEventHandler(MainWindow_MouseDown);
                AppInfo.MainWindow.MouseDown += m_mainWindowMouseDownCallback;
            }
        }

        void MainWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            stopTimerToHideVolumePopup();
        }

        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }


        /// <summary>
        /// Player failures are swallowed so the mute button still follows the new value.
        /// </summary>
        public static void OnVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (AppInfo.Player != null)
                    AppInfo.Player.Volume = (double)e.NewValue;
            }
            catch (System.Exception) { }

            // update our mute button...
            ((PlayerVolumeToggleButton)d).UpdateMuteButtonState();
        }

        public void UpdateInteropPlayerVolume()
        {
            try
            {
                if (AppInfo.Player != null)
                    AppInfo.Player.Volume = Volume;
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// The fallback applies both when there is no player and when reading its volume throws.
        /// </summary>
        public void UpdateVolumeFromInteropPlayer(double fFallbackVolume = 1.0)
        {
            // Update our volume from the player's volume...

            try
            {
                if (AppInfo.Player != null)
                    Volume = AppInfo.Player.Volume;
                else
                    Volume = fFallbackVolume;
            }
            catch (System.Exception)
            {
                Volume = fFallbackVolume;
            }

            // update our mute button...
            UpdateMuteButtonState();
        }

        private void UpdateMuteButtonState()
        {
            // Set button named MuteButton state according to the volume level

            m_bIsInternalCheckStateUpdate = true;
            // Any volume at or below zero counts as muted.
            MuteButton.IsChecked = (Volume <= 0.0);
            m_bIsInternalCheckStateUpdate = false;
        }

        /// <summary>
        /// The saved volume is overwritten on every call, so muting while Volume is already 0
        /// stores 0 and a later unmute stays silent.
        /// </summary>
        public void MutePlayer()
        {
            m_fUnmuteVolume = Volume;
            Volume = 0.0;
        }

        public void UnmutePlayer()
        {
            // Restore to previously saved volume...
            Volume = m_fUnmuteVolume;
        }

        /// <summary>
        /// Edges count as inside. Any exception, such as the element not being connected to a
        /// presentation source, counts as not over.
        /// </summary>
        private bool isMouseOverMuteButtonOrVolumePopup(Point absMousePos)
        {
            // Checks if the cursor is above named button named MuteButton or the volume popup we show when hovering the button ...

            try
            {
                Point posMute = MuteButton.PointFromScreen(absMousePos);

                if (posMute.X < 0.0 || posMute.Y < 0.0 || posMute.X > MuteButton.ActualWidth || posMute.Y > MuteButton.ActualHeight) // Hovering not over the mute button...
                {
                    posMute = VolumePopupBorder.PointFromScreen(absMousePos);

                    if (posMute.X < 0.0 || posMute.Y < 0.0 || posMute.X > VolumePopupBorder.ActualWidth || posMute.Y > VolumePopupBorder.ActualHeight) // Hovering not over the popup either...
                        return false;
                }

                return true;
            }
            catch (System.Exception) { }

            return false;
        }

        /// <summary>
        /// Each call restarts the full one-second delay rather than extending the earlier timer.
        /// </summary>
        private void triggerTimerToHideVolumePopup()
        {
            // Starts a timer to delay the closing of the popup...

            if (m_hideVolumePopupTimer != null)
            {
                m_hideVolumePopupTimer.Stop();
                m_hideVolumePopupTimer.Dispose();
            }

            m_hideVolumePopupTimer = new System.Timers.Timer(HIDE_TIMER_DELAY);
            // Elapsed is raised on a thread-pool thread, so this handler must not touch WPF
            // elements directly.
            m_hideVolumePopupTimer.Elapsed += new ElapsedEventHandler(m_hideVolumePopupTimer_Elapsed);
            m_hideVolumePopupTimer.Start();
        }

        private void stopTimerToHideVolumePopup()
        {
            // Stops the timer for the delayed ...

            if (m_hideVolumePopupTimer != null)
            {
                m_hideVolumePopupTimer.Stop();
                m_hideVolumePopupTimer.Dispose();
            }

            m_hideVolumePopupTimer = null;
        }

        void m_hideVolumePopupTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // AutoReset defaults to true, so stopping here is what makes the timer fire only once.
            // The field is cleared only while it still holds this timer, not a newer one.
            ((System.Timers.Timer)sender).Stop();
            System.Threading.Interlocked.CompareExchange(ref m_hideVolumePopupTimer, null, (System.Timers.Timer)sender);
        }

        private void MuteToggleButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // Cancel the timer again in case we regain to the button or enter the popup volume frame...

            stopTimerToHideVolumePopup();
        }

        private void MuteToggleButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (isMouseOverMuteButtonOrVolumePopup(PointToScreen(e.GetPosition(this))))
                return; // We are still or nevertheless over the mute button or within the popup

            triggerTimerToHideVolumePopup();
        }

        private void VolumePopup_MouseEnter(object sender, MouseEventArgs e)
        {            
            stopTimerToHideVolumePopup();
        }

        private void VolumePopup_MouseLeave(object sender, MouseEventArgs e)
        {
            if (isMouseOverMuteButtonOrVolumePopup(PointToScreen(e.GetPosition(this))))
                return; // We are still or nevertheless over the mute button or within the popup

            triggerTimerToHideVolumePopup();
        }

        private void MuteToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // Prevent bubling up to application main window ... else the popup will immediately close on a click on the button ...

            e.Handled = true;

            // Mute when check state changed by the user...
            if (!m_bIsInternalCheckStateUpdate)
                MutePlayer();
        }

        private void MuteToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Prevent bubling up to application main window ... else the popup will immediately close on a click on the button ...

            e.Handled = true;

            // Unmute when check state changed by the user...
            if (!m_bIsInternalCheckStateUpdate)
                UnmutePlayer();
        }

        private void VolumeSlider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The drag was not cancelled and we still have sound on then reset the fallback volume to this new volume
            // By this you won't loose your fallback volume (e.g. while doing muting/unmuting) while registering each volume change

            if (e.Canceled || Volume <= 0.0)
                return;

            m_fUnmuteVolume = Volume;
        }
    }
}
