/*
 * Drives one shared audio player (AppInfo.Player, guarded by AppInfo.PlayerLock) from a WPF editor
 * control with a play/pause toggle, previous/next track buttons, a seeker and a Space shortcut.
 * Play creates the player on demand from PlayerProperties' audio source and positions it from the
 * editor's thumb and cut markers. It then subscribes Player_Position, whose reports update
 * progress, move the thumb and, on the change to Stop, release the player and move to the next
 * project track. Stopping, track changes and deselection all pass through DisposePlayerNoLock,
 * which stops, disposes and clears the shared player and resets progress to the start cut. The
 * editor control reports back through its StopPlayer, PlayerCurrentTime and PlayerSkip events, and
 * m_fCutEndTime keeps the cut end at which the editor paused playback, so a later Play can choose
 * between resuming and restarting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using AudioRecorderFree.Classes;

namespace AudioRecorderFree.Controls {
	/// <summary>
	/// Interaction logic for EditorPlayer.xaml
	/// </summary>
	public partial class EditorPlayer : VisibilityDependentUserControl
	{
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Position in seconds that a newly created player seeks to right after Play() starts it,
        /// overriding the thumb and start-cut seeks; only values above 0 are applied.
        /// </summary>
        public double PlayStartOffset { get; set; }

        public delegate void PlayPauseChangedHandler(bool isPlay);

        /// <summary>
        /// Subscribers can veto play or pause by returning false; with several subscribers, only
        /// the return value of the last one invoked is used.
        /// </summary>
        public event PlayerButtonClickHandler PlayButtonClick;
        public event PlayerButtonClickHandler PauseButtonClick;
        public event PlayPauseChangedHandler PlayPauseChanged;
        public event PlayerPositionHandler     PlayerPosition;
        public event RoutedPropertyChangedEventHandler<int> PlayerChangedProjectTrack;

        public delegate bool PlayerButtonClickHandler(EditorPlayer sender);
        public delegate void PlayerPositionHandler(EditorPlayer sender, double fCurrentPosition, double fDuration);

        /// <summary>
        /// Time of the last position report forwarded to the UI, used to throttle Play reports to
        /// one per 250 ms.
        /// </summary>
        private DateTime m_LastEventTimestamp = DateTime.Now;
        /// <summary>
        /// State from the most recent Player_Position report; setProgress only applies unforced
        /// updates while this is Play, and Player_Position compares against it to detect the change
        /// into Stop.
        /// </summary>
        private MusicStudio.Interop.Player.PlayerState m_lastEventPlayerState = MusicStudio.Interop.Player.PlayerState.Stop;

        /// <summary>
        /// Cut end time at which the editor last stopped playback, or -1 when none is recorded;
        /// OnPlayButtonClicked compares the current end cut against it before resuming a paused
        /// player.
        /// </summary>
        private double      m_fCutEndTime       = -1;

		/// <summary>
		/// Initializes a new instance of the EditorPlayer class.
		/// </summary>
		public EditorPlayer()
        {
            InitializeComponent();

            PlayStartOffset = 0;

            // Starts the volume control at full volume before any player exists; the level is
            // pushed to a player each time playback starts or resumes.
            VolumeControlButton.UpdateVolumeFromInteropPlayer(1.0);

            EditorControl.StopPlayer += EditorControl_StopPlayer;
            EditorControl.PlayerCurrentTime += EditorControl_PlayerCurrentTime;
            EditorControl.PlayerSkip += EditorControl_PlayerSkip;
        }



        /// <summary>
        /// Seeks the shared player when the editor asks to skip, but only while it is playing;
        /// Invoke runs the check and the seek synchronously on the UI dispatcher.
        /// </summary>
        void EditorControl_PlayerSkip(double skipTime)
        {
            if (AppInfo.Player == null)
                return;

            Application.Current.Dispatcher.Invoke(() =>
            {
                if (AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Play)
                {
                    AppInfo.Player.Seek(skipTime);
                }
            });
        }

        /// <summary>
        /// Mirrors the editor's current time into the bound player properties.
        /// </summary>
        void EditorControl_PlayerCurrentTime(double curTime)
        {
            PlayerProperties.CurrentTime = curTime;
        }

        /// <summary>
        /// Runs on the finalizer thread. It disposes whichever player AppInfo currently holds and
        /// clears the shared reference, under the player lock that the UI thread also takes.
        /// </summary>
        ~EditorPlayer()
        {
            this.EditorControl.StopPlayer -= EditorControl_StopPlayer;
            lock (AppInfo.PlayerLock)
            {
                if (AppInfo.Player != null)
                    AppInfo.Player.Dispose();

                AppInfo.Player = null;
            }
        }

        /// <summary>
        /// Pauses playback and stores the cut end reported by the editor, so that pressing play
        /// again with the end cut unchanged restarts playback instead of resuming past the cut.
        /// </summary>
        void EditorControl_StopPlayer(double CutEndTime)
        {
            Pause();

            m_fCutEndTime = CutEndTime;

            if (this.PlayPauseChanged != null)
            {
                this.PlayPauseChanged(false);
            }
        }

        public MusicStudio.Interop.Player.PlayerState LastEventPlayerState
        {
            get { return this.m_lastEventPlayerState; }
        }

        /// <summary>
        /// Passes through to PlayerProperties; OnPlayButtonClicked reads it after
        /// InitTrackAudioSource and refuses to play when it is null or not IsOk.
        /// </summary>
        public MusicStudio.Interop.Classes.AudioSource AudioSource
        {
            get { return this.PlayerProperties.AudioSource; }
            set { this.PlayerProperties.AudioSource = value; }
        }

        // deselect track of player (i.e. after track is deleted)
        public void DeselectTrackIfSelected(MusicTrack track)
        {
            // Reference equality, so only the exact instance held by the player counts; an equal
            // but different track object is left alone.
            if (object.ReferenceEquals(track, this.PlayerProperties.Track))
            {
                this.ReleasePlayer();

                this.PlayerProperties.Track = null;
            }
        }


        public void SetTitleAndAlbum(string sTitle, string sAlbum)
        {
            this.PlayerProperties.Title = sTitle;
        }

        public void SetTitleAndAlbumVisibility(bool bIsVisible)
        {
            if (bIsVisible)
            {
                if (TitleAndAlbumGrid.Visibility != Visibility.Visible)
                    TitleAndAlbumGrid.Visibility = Visibility.Visible;
            }
            else
            {
                if (TitleAndAlbumGrid.Visibility != Visibility.Collapsed)
                    TitleAndAlbumGrid.Visibility = Visibility.Collapsed;

            }
            this.InvalidateVisual();
        }


        public void SetPlayPauseVisibility(bool bIsVisible)
        {
            if (bIsVisible)
            {
                if (PlayPauseButton.Visibility != Visibility.Visible)
                    PlayPauseButton.Visibility = Visibility.Visible;
            }
            else
            {
                if (PlayPauseButton.Visibility != Visibility.Collapsed)
                    PlayPauseButton.Visibility = Visibility.Collapsed;

            }
            this.InvalidateVisual();
        }


        /// <summary>
        /// Keeps the editor's timeline length in step with the track; a null track sets the
        /// duration to 0.
        /// </summary>
        public void SetTrack(MusicTrack track)
        {
            this.PlayerProperties.Track = track;
            if (track != null)
            {
                EditorControl.TrackDuration = track.Duration;
            }
            else
            {
                EditorControl.TrackDuration = 0;
            }
        }
       



        #region DoAllowTracklistNavigation Property

        public bool DoAllowTracklistNavigation
        {
            // Reports only the previous-track button's visibility; the setter always changes both
            // buttons together.
            get { return PrevTrackButton.Visibility == Visibility.Visible; }
            set
            {
                if (value == true)
                {
                    PrevTrackButton.Visibility = Visibility.Visible;
                    NextTrackButton.Visibility = Visibility.Visible;

                }
                else
                {
                    PrevTrackButton.Visibility = Visibility.Collapsed;
                    NextTrackButton.Visibility = Visibility.Collapsed;

                }
            }
        }

        #endregion DoAllowTracklistNavigation Property

        #region DoPlayCheckedTracksOnly Property

        public bool DoPlayCheckedTracksOnly
        {
            get { return this.PlayerProperties.DoPlayCheckedProjectTracksOnly; }
            set { this.PlayerProperties.DoPlayCheckedProjectTracksOnly = value; }
        }

        #endregion DoPlayCheckedTracksOnly Property

        /// <summary>
        /// Does not take AppInfo.PlayerLock itself; ReleasePlayer and the lock blocks in the play,
        /// pause and track navigation methods call it while holding that lock. It returns true only
        /// when a player existed and was disposed. The button is unchecked and progress is reset to
        /// the start cut even when there was no player.
        /// </summary>
        private bool DisposePlayerNoLock()
        {
            bool      res = false;
            double fStartCutTimestamp = 0.0;

            fStartCutTimestamp = EditorControl.getStartCutTimestamp();

            // Forced, so the reset applies even though the last reported state may not be Play.
            setProgress(fStartCutTimestamp, this.PlayerProperties.Duration, true);

            if (AppInfo.Player != null)
            {
                if (AppInfo.Player.State != MusicStudio.Interop.Player.PlayerState.Stop)
                {
                    AppInfo.Player.Stop();
                }

                // The player is cleared after disposal so the next Play builds a fresh instance
                // from the current audio source.
                if (AppInfo.Player != null)
                    AppInfo.Player.Dispose();

                AppInfo.Player = null;

                setProgress(fStartCutTimestamp, this.PlayerProperties.Duration, true);

                if (PlayPauseChanged != null)
                {
                    PlayPauseChanged(false);
                }

                res = true;
            }


            if (PlayPauseButton != null)
            {
                PlayPauseButton.IsChecked = false;
            }

            return res;
        }

        /// <summary>
        /// Takes the player lock and disposes the shared player if there is one. It returns false
        /// when no player existed, which Player_Position uses to tell whether its own release
        /// already happened.
        /// </summary>
        public bool ReleasePlayer()
        {
            bool      res = false;

            lock (AppInfo.PlayerLock)
            {
                if (AppInfo.Player != null)
                    res = this.DisposePlayerNoLock();
            }
            return res;
        }

        /// <summary>
        /// Unforced updates are dropped unless the last reported state is Play. Example: a Pause
        /// report sets m_lastEventPlayerState to Pause before its queued setProgress runs, so the
        /// paused position is not written.
        /// </summary>
        private void setProgress(double fValue, double fMaximum, bool bForceUpdate = false)
        {
            if (this.PlayerProperties == null)
                return;

            if (bForceUpdate == true || m_lastEventPlayerState == MusicStudio.Interop.Player.PlayerState.Play)
            {
                this.PlayerProperties.Duration = fMaximum;
                this.PlayerProperties.CurrentTime = fValue;
            }
        }



        /// <summary>
        /// Position callback of the shared player; UI work is queued through BeginInvoke and the
        /// method always returns true.
        /// </summary>
        private bool Player_Position(double duration, double position, MusicStudio.Interop.Player.PlayerState state)
        {
            // end of track reached, go to next track
            if (state == MusicStudio.Interop.Player.PlayerState.Stop && m_lastEventPlayerState != state)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // True when the player was still there, i.e. the track played to its
                        // end rather than being stopped and released already.
                        bool bPlayerReleased = DisposePlayerNoLock();

                        PlayPauseButton.IsChecked = false;

                        // Combined with the earlier result, so either disposal counts as a
                        // release; if neither found a player, playback was already stopped
                        // elsewhere and no auto-advance happens.
                        bPlayerReleased = this.ReleasePlayer() || bPlayerReleased;

                        if (this.PlayerProperties.HasTrack == true && bPlayerReleased == true)
                        {
                            // When there is no next project track, the current track is shown
                            // rewound at 0 with its full duration.
                            if (!DoGoToNextProjectTrack(true) && this.PlayerProperties.Track != null)
                            {
                                this.PlayerProperties.CurrentTime = 0;
                                this.PlayerProperties.Duration = this.PlayerProperties.Track.Duration;
                            }
                        }
                    }
                ));
            }
            // Updated before the queued UI work runs, so that work sees this report's state.
            m_lastEventPlayerState = state;

            // Non-Play reports always pass; Play reports pass only when more than 250 ms have
            // elapsed. Example: Play reports 100 ms and 300 ms after the last forwarded one, so
            // only the second reaches the UI.
            if (state != MusicStudio.Interop.Player.PlayerState.Play || (DateTime.Now - m_LastEventTimestamp).TotalMilliseconds > 250)
            {
                m_LastEventTimestamp = DateTime.Now;

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    setProgress(position, duration);

                    if (PlayerPosition != null)
                    {
                        PlayerPosition(this, position, duration);

                    }

                    // The thumb is left where it is on Pause reports, so a user-placed thumb is
                    // kept for resume.
                    if (state != MusicStudio.Interop.Player.PlayerState.Pause)
                    {
                         EditorControl.ThumbPosition(position);
                    }
                }
                ));
            }

            return true;
        }

        /// <summary>
        /// Cut splitters are locked while playing and unlocked again by Pause and Stop.
        /// </summary>
        public void Play()
        {
            this.EditorControl.CutSplittersEnabled(false);

            OnPlayButtonClicked();          
        }

        public void Pause()
        {
            OnPauseButtonClicked();

            this.EditorControl.CutSplittersEnabled(true);
            
        }

        /// <summary>
        /// Stops and disposes the player, rewinds the thumb to 0 and clears the stored cut end, so
        /// the next Play starts a fresh player.
        /// </summary>
        public void Stop()
        {
            PlayPauseButton.IsChecked = false;

            if (AppInfo.Player != null)
            {
                if (AppInfo.Player != null)
                {
                    AppInfo.Player.Stop();


                    EditorControl.ThumbPosition(0);

                    this.DisposePlayerNoLock();

                    m_fCutEndTime = -1;
                }
            }
            m_lastEventPlayerState = MusicStudio.Interop.Player.PlayerState.Stop;


            EditorControl.CutSplittersEnabled(true);
        }


        /// <summary>
        /// Stops the player but keeps the instance, and clears the stored cut end and the last
        /// reported state.
        /// </summary>
        private void StopAndPlay()
        {
            PlayPauseButton.IsChecked = false;

            if (AppInfo.Player != null)
            {
                 if (AppInfo.Player != null)
                 {
                     AppInfo.Player.Stop();

                     m_fCutEndTime = -1;
                 }
            }
            m_lastEventPlayerState = MusicStudio.Interop.Player.PlayerState.Stop;
        }




        /// <summary>
        /// Shared by the toggle button, the shortcut, Play() and the auto-advance paths. It
        /// resumes, restarts or creates the shared player depending on its state, and sets the
        /// toggle button to match the result.
        /// </summary>
        private void OnPlayButtonClicked()
        {
            var track = PlayerProperties.Track;
            if (track != null)
            {
                // Rebuilds the audio source from the selected track before it is read below.
                PlayerProperties.InitTrackAudioSource();
            }
            var audioSource = PlayerProperties.AudioSource;
            if (audioSource == null || !audioSource.IsOk)
            {
                PlayPauseButton.IsChecked = false;
                return;
            }

            // A veto from a PlayButtonClick subscriber leaves the button unchecked and no player
            // is touched.
            if (PlayButtonClick != null && PlayButtonClick(this) == false)
            {
                PlayPauseButton.IsChecked = false;
                return;
            }

            lock (AppInfo.PlayerLock)
            {
                if (AppInfo.Player != null)
                {
                    if (AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Pause)
                    {
                        // Example: the editor stopped playback at an end cut of 30, so
                        // m_fCutEndTime is 30. If the end cut is now 45, then 45 > 30 and playback
                        // resumes from the thumb. If it is still 30, the else branch stops and
                        // restarts.
                        if (EditorControl.getEndCutTimestamp() > m_fCutEndTime)
                        {
                            VolumeControlButton.UpdateInteropPlayerVolume();

                            double fThumbTimestamp = EditorControl.getThumbTimestamp();

                            if (fThumbTimestamp > 0)
                            {
                                AppInfo.Player.Seek(fThumbTimestamp);
                            }

                            // Pause is called on a paused player to resume it; the state read
                            // afterwards decides whether the button stays checked or the player is
                            // disposed.
                            AppInfo.Player.Pause();


                            if (AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Play)
                            {
                                if (PlayPauseButton.IsChecked != true)
                                    PlayPauseButton.IsChecked = true;

                            }
                            else
                            {
                                DisposePlayerNoLock();
                            }
                            return;
                        }
                        else
                        {
                            // Monitor locks are reentrant, so Stop can dispose the player while
                            // this lock is held; the queued Play then finds no player and creates
                            // a new one.
                            this.Stop();

                                Dispatcher.BeginInvoke(new System.Action(() =>
                                    {
                                        if (PlayPauseChanged != null)
                                        {
                                            PlayPauseChanged(true);
                                        }

                                        Play();
                                    }
                                ));

                            return;
                        }
                    }
                    else
                    if (AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Stop)
                    {
                        // A player that has stopped on its own is only disposed here, and playback
                        // does not restart until play is pressed again.
                        DisposePlayerNoLock();
                        return;
                    }
                    else
                    {
                        // The player is already playing, so only the button state is corrected.
                        if (PlayPauseButton.IsChecked != true)
                            PlayPauseButton.IsChecked = true;

                        return;
                    }

                }
                else
                {
                    AppInfo.Player = new MusicStudio.Interop.Player(audioSource);


                    if (track != null)
                    {
                        EditorControl.TrackDuration = track.Duration;
                    }
                    // The thumb seek happens first; a later start cut replaces it. Example: thumb
                    // 5 and start cut 10 seek to 5, then to 10.
                    double fThumbTimestamp = EditorControl.getThumbTimestamp();
                    if (fThumbTimestamp > 0)
                    {
                        AppInfo.Player.Seek(fThumbTimestamp);
                    }

                    double fStartCutTimestamp = EditorControl.getStartCutTimestamp();
                    if (fStartCutTimestamp >= 0)
                    {
                        if (fStartCutTimestamp > fThumbTimestamp)
                        {
                            AppInfo.Player.Seek(fStartCutTimestamp);
                        }
                    }
                    else
                    {
                        // A negative start cut is logged and playback starts from 0, overriding
                        // any thumb seek.
                        log.Info("EditorControl.getStartCutTimestamp < 0");
                        AppInfo.Player.Seek(0);
                    }

                    VolumeControlButton.UpdateInteropPlayerVolume();

                    // The handler is attached before Play so the first state reports are received.
                    AppInfo.Player.Position += Player_Position;
                    AppInfo.Player.Play();
 
                    if (PlayStartOffset > 0)
                    {
                        AppInfo.Player.Seek(PlayStartOffset);
                    }

                    if (PlayPauseButton.IsChecked != true)
                        PlayPauseButton.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// It's not ideal to have a specific function when we actually want to pass about arbitrary messages to the Player.
        /// </summary>
        /// <param name="command"></param>
        public void ProcessCommand(MusicStudio.Interop.Interfaces.ITrackCommand command)
        {
            // Forwards the command under the player lock and does nothing when no player exists.
            lock(AppInfo.PlayerLock)
            {
                if (AppInfo.Player != null)
                {
                    AppInfo.Player.ProcessCommand(command);
                }
            }
        }

        #region PlayPauseButton

        private void OnPauseButtonClicked()
        {
            // A veto from a PauseButtonClick subscriber keeps the button checked, since playback
            // continues.
            if (PauseButtonClick != null && PauseButtonClick(this) == false)
            {
                PlayPauseButton.IsChecked = true;
                return;
            }

            lock(AppInfo.PlayerLock)
            {
                if (AppInfo.Player == null)
                {
                    PlayPauseButton.IsChecked = false;
                    return;
                }

                if (AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Stop)
                {
                    DisposePlayerNoLock();

                    PlayPauseButton.IsChecked = false;
                }
                else
                {
                    // Pause toggles the player, so the state read afterwards decides the button,
                    // which may stay checked if the player resumed instead.
                    AppInfo.Player.Pause();

                    if (AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Play)
                    {
                        if (PlayPauseButton.IsChecked != true)
                            PlayPauseButton.IsChecked = true;
                    }
                    else
                    {
                        PlayPauseButton.IsChecked = false;

                    }
                }
            }
        }


        #endregion PlayPauseButton


        #region PrevTrackButton

        private void PrevTrackButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            this.GoToPrevTrack();
        }

        /// <summary>
        /// Records under the lock whether the player was playing, disposes it, then changes track
        /// outside the lock. Playback restarts on the new track only if it was playing before.
        /// </summary>
        public void GoToPrevTrack()
        {
            bool  bIsPlaying = false;
            lock (AppInfo.PlayerLock)
            {
                bIsPlaying = AppInfo.Player != null && AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Play;


                if (AppInfo.Player != null)
                {
                    DisposePlayerNoLock();
                }
            }

            int iOldIdx = this.PlayerProperties.CurrentTrackIndex;

            if (this.PlayerProperties.GoToPreviousProjectTrack() == true)
            {
                if (this.PlayerChangedProjectTrack != null)
                {
                    // Sends the old and new track indexes so listeners can follow the change.
                    this.PlayerChangedProjectTrack(this, new RoutedPropertyChangedEventArgs<int>(iOldIdx, this.PlayerProperties.CurrentTrackIndex));
                }

                if (bIsPlaying == true)
                {
                    // Queued on the dispatcher, so playback starts after this call and the change
                    // handlers have finished.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        OnPlayButtonClicked();
                    }));
                }
            }
        }
        #endregion PrevTrackButton


        #region NextTrackButton

        private void NextTrackButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            this.GotoNextTrack();
        }

        public void GotoNextTrack()
        {
            bool  bIsPlaying = false;
            lock (AppInfo.PlayerLock)
            {
                bIsPlaying = AppInfo.Player != null && AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Play;

                if (AppInfo.Player != null)
                {
                    DisposePlayerNoLock();
                }
            }

            DoGoToNextProjectTrack(bIsPlaying);
        }

        /// <summary>
        /// Returns true only when PlayerProperties moved to another project track; Player_Position
        /// uses false to rewind the current track instead.
        /// </summary>
        private bool DoGoToNextProjectTrack(bool bDoStartPlayingNextTrack)
        {
            int iOldIdx = this.PlayerProperties.CurrentTrackIndex;

            if (this.PlayerProperties.GoToNextProjectTrack() == true)
            {
                if (this.PlayerChangedProjectTrack != null)
                {
                    this.PlayerChangedProjectTrack(this, new RoutedPropertyChangedEventArgs<int>(iOldIdx, this.PlayerProperties.CurrentTrackIndex));
                }
                if (bDoStartPlayingNextTrack == true)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        OnPlayButtonClicked();
                    }));
                }

                return true;
            }

            return false;
        }
        #endregion NextTrackButton


        #region PlayPauseButton_Click

        private void PlayPauseButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            TogglePlayPause();
        }

        /// <summary>
        /// Relies on the button's checked state already being changed: checked asks for play and
        /// unchecked asks for pause. A click does this before the handler runs; the shortcut path
        /// changes it by hand first.
        /// </summary>
        public void TogglePlayPause()
        {
            if (PlayPauseButton == null)
                return;

            if (PlayPauseButton.IsChecked == true)
            {
                this.OnPlayButtonClicked();
            }
            else
            {
                this.OnPauseButtonClicked();
            }
        }
        #endregion PlayPauseButton_Click

        #region PlayerSeeker_SeekerPositionChanged

        private void PlayerSeeker_SeekerPositionChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            e.Handled = true;

            // The new value is passed as an argument and applied later on the dispatcher under the
            // lock; seeks are ignored when there is no player or it is stopped.
            this.Dispatcher.BeginInvoke(new Action<double>((_newValue) =>
            {
                lock (AppInfo.PlayerLock)
                {
                    if (AppInfo.Player != null && AppInfo.Player.State != MusicStudio.Interop.Player.PlayerState.Stop)
                        AppInfo.Player.Seek(_newValue);
                }
            }), e.NewValue);
        }
        #endregion PlayerSeeker_SeekerPositionChanged

        #region VisibilityDependentUserControl methods

        /// <summary>
        /// The Space shortcut is only registered while the control is visible, so hidden instances
        /// do not react to it.
        /// </summary>
        protected override void OnVisibilityChanged(bool oldValue, bool newValue)
        {
            if (oldValue == newValue) return;

            if (newValue == true)
            {
                this.InitShortCuts();
            }
            else
            {
                this.RemoveShortCuts();
            }
        }

        protected override void doInitShortCuts()
        {
            this.AddShortCut(new KeyGesture(Key.Space), "Player_TogglePlayPause");
        }


        /// <summary>
        /// Returns true only when the toggle command was handled. The button is flipped first
        /// because TogglePlayPause reads its checked state to choose play or pause.
        /// </summary>
        protected override bool doExecuteShortCut(string sCommand)
        {
            if (!this.isRegisteredShortCutCommand(sCommand))
            {
                return false;
            }
            if (sCommand == "Player_TogglePlayPause")
            {
                if (this.PlayPauseButton != null)
                {
                    this.PlayPauseButton.IsChecked = !this.PlayPauseButton.IsChecked.Value;
                    this.TogglePlayPause();
                    return true;
                }
            }

            return false;
        }

        #endregion VisibilityDependentUserControl methods

        /// <summary>
        /// Resets the editor control's own state; the shared player is not touched.
        /// </summary>
        public void SetToDefault()
        {
            this.EditorControl.CleanUp();
        }
        
        /// <summary>
        /// Places a start or end cut at the editor's current thumb position, as chosen by the flag.
        /// </summary>
        public void SetCutCurrentThumbPosition(bool bIsStartCut)
        {
            this.EditorControl.SetCutOnCurrentThumbPosition(bIsStartCut);
            
        }


    }



}
