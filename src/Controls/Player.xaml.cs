/*
 * A playback control that drives a single interop player shared app-wide through AppInfo.Player,
 * which is created, resumed, paused and disposed only while AppInfo.PlayerLock is held. The play
 * and pause buttons, the keyboard shortcut and the public Play, Pause and Stop methods all go
 * through OnPlayButtonClicked and OnPauseButtonClicked, and subscribers can veto either action.
 * The interop player reports progress through Player_Position, which pushes seeker updates onto
 * the dispatcher. When a track reaches its end, the same callback releases the player and can
 * advance to the next project track. Every teardown goes through DisposePlayerNoLock, which resets
 * the seeker, disposes and clears the shared player and unchecks the play button.
 */
using AudioRecorderFree.Classes;
using AudioRecorderFree.Interfaces;
using MusicStudio.Interop.Classes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MusicStudio.Interop.Interfaces;
using MusicStudio.Interop;

namespace AudioRecorderFree.Controls
{

    public partial class Player : VisibilityDependentUserControl
    {
        /// <summary>
        /// Returning false from a handler vetoes the click, and the button's checked state is then
        /// put back.
        /// </summary>
        public delegate bool      PlayerButtonClickHandler(Player sender);
        public delegate void       PlayPauseChangedHandler(bool isPlay);
        public delegate void    PlayerPositionHandler(Player sender, double fCurrentPosition, double fDuration);

        /// <summary>
        /// Position in seconds passed to Seek right after a freshly created player starts. It is
        /// applied after the seeker's own position, so when it is above zero it wins.
        /// </summary>
        public double PlayStartOffset { get; set; }

        public event PlayerButtonClickHandler PlayButtonClick;
        public event PlayerButtonClickHandler PauseButtonClick;
        public event PlayPauseChangedHandler  PlayPauseChanged;
        public event PlayerPositionHandler PlayerPosition;
        public event RoutedPropertyChangedEventHandler<int> PlayerChangedProjectTrack;


        /// <summary>
        /// Time the last progress update was forwarded, used to throttle Play reports to roughly
        /// four per second.
        /// </summary>
        private DateTime m_LastEventTimestamp = DateTime.Now;
        /// <summary>
        /// Last state the interop player reported. Stop and StopAndPlay also set it to Stop so that
        /// the next Stop report is not taken as the end of a track.
        /// </summary>
        private MusicStudio.Interop.Player.PlayerState m_lastEventPlayerState = MusicStudio.Interop.Player.PlayerState.Stop;
        
        public Player()
        {
            InitializeComponent();

            PlayStartOffset = 0.00;

            // The control starts at full volume before any interop player exists.
            this.VolumeControlButton.UpdateVolumeFromInteropPlayer(1.00);

            return;
        }

        /// <summary>
        /// AppInfo.Player is shared static state, so finalizing this control disposes and clears
        /// whichever player is current at that time, under the player lock that the UI thread
        /// also takes.
        /// </summary>
        ~Player()
        {
            lock (AppInfo.PlayerLock)
            {
                if (AppInfo.Player != null)
                    AppInfo.Player.Dispose();
                AppInfo.Player = null;
            }
        }


        /// <summary>
        /// Read-only view of the last state reported through Player_Position, or set by Stop and
        /// StopAndPlay.
        /// </summary>
        public MusicStudio.Interop.Player.PlayerState LastEventPlayerState
        {
            get
            {
                return this.m_lastEventPlayerState;
            }
        }


        public MusicStudio.Interop.Classes.AudioSource AudioSource
        {
            get
            {
                return this.PlayerProperties.AudioSource;
            }
            set
            {
                this.PlayerProperties.AudioSource = value;
            }
        }

        public void DeselectTrackIfSelected(MusicTrack track)
        {
            // The match is by reference, so an equal but distinct MusicTrack instance leaves the
            // current selection alone.
            if (ReferenceEquals(track, this.PlayerProperties.Track))
            {
                // The player is released before the track is cleared, so a track playing at that
                // moment stops and the seeker is reset.
                this.ReleasePlayer();

                this.PlayerProperties.Track = null;
            }
            return;
        }

        public void SetTitleAndAlbum(string sTitle,string sAlbum)
        {
            this.PlayerProperties.Title = sTitle;
        }

        public void SetTitleAndAlbumVisibility(bool bIsVisible)
        {
            if (bIsVisible)
            {
                if (this.TitleAndAlbumGrid.Visibility != Visibility.Visible)
                    this.TitleAndAlbumGrid.Visibility = Visibility.Visible;
                // With the title row shown, the seeker moves to the top. Without it, the seeker is
                // centred vertically.
                PlayerSeeker.VerticalAlignment = VerticalAlignment.Top;
            }
            else
            {
                if (this.TitleAndAlbumGrid.Visibility != Visibility.Collapsed)
                    this.TitleAndAlbumGrid.Visibility = Visibility.Collapsed;
                PlayerSeeker.VerticalAlignment = VerticalAlignment.Center;
            }

            InvalidateVisual();
        }

        public void SetPlayPauseVisibility(bool bIsVisible)
        {
            if (bIsVisible)
            {
                if (this.PlayPauseButton.Visibility != Visibility.Visible)
                    this.PlayPauseButton.Visibility = Visibility.Visible;
            }
            else
            {
                if (this.PlayPauseButton.Visibility != Visibility.Collapsed)
                    this.PlayPauseButton.Visibility = Visibility.Collapsed;
            }

            InvalidateVisual();
        }
        


        public IMusicTracks Project
        {
            get { return this.PlayerProperties.Project; }
            set { this.PlayerProperties.Project = value; }
        }

        /// <summary>
        /// Tell at which index the broweser is now pointing
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool SetProjectTrack(int index)
        {
            // Any running player is stopped and disposed before the index changes, so a new track
            // never continues the old audio.
            lock(AppInfo.PlayerLock)
            {
                if ( AppInfo.Player != null )
                {
                    AppInfo.Player.Stop();
                    this.DisposePlayerNoLock();
                }
            }

            this.PlayerProperties.CurrentTrackIndex = index;
            
            // The result is false when PlayerProperties did not accept the index, for example when
            // the setter clamps or rejects it.
            return this.PlayerProperties.CurrentTrackIndex == index;
        }

        public bool DoAllowTracklistNavigation
        {
            get
            {
                // Only the previous button is checked, because the setter always keeps both
                // buttons in the same state.
                return this.PrevTrackButton.Visibility == Visibility.Visible;
            }
            set
            {
                if ( value )
                {
                    this.PrevTrackButton.Visibility = Visibility.Visible;
                    this.NextTrackButton.Visibility = Visibility.Visible;
                }
                else
                {
                    this.PrevTrackButton.Visibility = Visibility.Collapsed;
                    this.NextTrackButton.Visibility = Visibility.Collapsed;
                }
                return;
            }
        }

        public bool DoPlayCheckedTracksOnly
        {
            get
            {
                return this.PlayerProperties.DoPlayCheckedProjectTracksOnly;
            }
            set
            {
                this.PlayerProperties.DoPlayCheckedProjectTracksOnly = value;
            }
        }

        /// <summary>
        /// Takes no lock of its own. ReleasePlayer, SetProjectTrack, the track navigation methods
        /// and the button handlers call it while holding PlayerLock. It returns true only when a
        /// player existed and was disposed. Either way, the play button ends unchecked.
        /// </summary>
        private bool DisposePlayerNoLock()
        {
            bool bRet;

            // Forced, so the seeker is zeroed even though the last reported state may not be Play.
            this.setProgress(0.0, 0.0, true);

            if (AppInfo.Player != null)
            {
                // Stop is skipped for a player that already reports Stop.
                if (AppInfo.Player.State != MusicStudio.Interop.Player.PlayerState.Stop)
                {
                    AppInfo.Player.Stop();
                }

                // Checked again because Stop runs interop code between the first check and this
                // one.
                if (AppInfo.Player != null)
                {
                    AppInfo.Player.Dispose();
                }


                AppInfo.Player = null;

                // Zeroed a second time in case a progress update came in while the player was
                // stopping.
                this.setProgress(0.0, 0.0, true);

                if (this.PlayPauseChanged != null)
                {
                    // Listeners hear false only when a player was actually torn down.
                    this.PlayPauseChanged(false);
                }
                bRet = true;
            }
            else
                bRet = false;

            if (this.PlayPauseButton != null)
            {
                this.PlayPauseButton.IsChecked = false;
            }

            return bRet;
        }
        
        /// <summary>
        /// Release the current in mem audio processing, without disposing the info in the player seeker and time info
        /// Used when we display audio track in the tracklist, to let the music track itr perform audio operations
        /// </summary>
        public bool ReleasePlayer()
        {
            bool bRet;            
            // Same result as DisposePlayerNoLock, with the check and the disposal done atomically
            // under the shared player lock.
            lock(AppInfo.PlayerLock)
            {
                if (AppInfo.Player != null)
                {
                    bRet = this.DisposePlayerNoLock();
                }
                else
                    bRet = false;
            }
            return bRet;
        }

        #region IPlayer

        /// <summary>
        /// Unless forced, the seeker only changes while the last reported state is Play. This keeps
        /// a paused or stopped player from moving it.
        /// </summary>
        private void setProgress(double fValue, double fMaximum,bool bForceUpdate = false)
        {
            if (this.PlayerProperties == null)
                return;
            // Example: a Pause report at 12.5 s arrives, and m_lastEventPlayerState is already
            // Pause when the dispatched update runs, so the seeker stays where it was.
            if (bForceUpdate || this.m_lastEventPlayerState == MusicStudio.Interop.Player.PlayerState.Play)
            {
                this.PlayerProperties.Duration = fMaximum;
                this.PlayerProperties.CurrentTime = fValue;
            }
            return;
        }

        /// <summary>
        /// Callback subscribed to the interop player's Position event. It may run off the UI
        /// thread, so every UI change is queued on the dispatcher. It always returns true.
        /// </summary>
        private bool Player_Position(double duration, double position, MusicStudio.Interop.Player.PlayerState state)
        {
            // Reacts only to the transition into Stop. A repeated Stop report is ignored,
            // and so is one that follows Stop or StopAndPlay, because both already set the last
            // state to Stop.
            if (state == MusicStudio.Interop.Player.PlayerState.Stop && this.m_lastEventPlayerState != state)
            {
                // Queued first, so the teardown runs before the progress update queued below.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // True when the player was still there, i.e. the track played to its end
                    // rather than being stopped and released already.
                    bool bPlayerReleased = this.DisposePlayerNoLock();

                    this.PlayPauseButton.IsChecked = false;
                    // ReleasePlayer runs again under the lock. The result is OR-ed so that a
                    // disposal done by either call counts.
                    bPlayerReleased = this.ReleasePlayer() || bPlayerReleased;

                    // at the end of a track and we are browsing the project tracks
                    // let us start play the next track, the play button is already 'play':
                    if (    this.PlayerProperties.HasTrack
                         && bPlayerReleased
                         && this.DoGoToNextProjectTrack(true) == false )
                    {
                        if (this.PlayerProperties.Track != null)
                        {
                            this.PlayerProperties.CurrentTime = 0.0;
                            this.PlayerProperties.Duration = this.PlayerProperties.Track.Duration;
                        }
                    }
                }));
            }

            // Recorded before the queued actions run, so they see the state of this report.
            this.m_lastEventPlayerState = state;

            // if paused => make sure we won't skip to next actions
            if ( state != MusicStudio.Interop.Player.PlayerState.Play ||
                (DateTime.Now - this.m_LastEventTimestamp).TotalMilliseconds > 250)
            {
                this.m_LastEventTimestamp = DateTime.Now;

                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Because of the state check inside setProgress, this moves the seeker only if
                    // Play is still the last state when the dispatcher gets to it.
                    this.setProgress(position, duration);

                    if (this.PlayerPosition != null)
                        this.PlayerPosition(this,position, duration);

                }));
            }
            return true;
        }

        /// <summary>
        /// Perform a play button click to simulate the play
        /// </summary>
        public void Play() 
        {
            // Unlike a real click, this does not set IsChecked first. OnPlayButtonClicked checks
            // the button itself when playback starts or resumes.
            this.OnPlayButtonClicked();
        }

        /// <summary>
        /// Perform a pause button click to simulate the pause
        /// </summary>
        public void Pause() 
        {
            this.OnPauseButtonClicked();
        }

        public void Stop()
        {
            // Unchecked before the player is touched, so the button shows stopped even when there
            // is no player.
            this.PlayPauseButton.IsChecked = false;
            if (AppInfo.Player != null)
            {
                AppInfo.Player.Stop();
                this.DisposePlayerNoLock();
            }
            // Marking the state Stop here keeps a later Stop callback from being treated
            // as the end of a track.
            this.m_lastEventPlayerState = MusicStudio.Interop.Player.PlayerState.Stop;
            return;
        }


        /// <summary>
        /// Do not trigger any event
        /// </summary>
        private void StopAndPlay()
        {
            // Unlike Stop, the shared player stays assigned, so a later play sees a stopped player
            // and disposes it before creating a new one.
            this.PlayPauseButton.IsChecked = false;
            if (AppInfo.Player != null)
            {
                AppInfo.Player.Stop();
            }
            // The player is stopped but not disposed or cleared. Marking the state Stop
            // suppresses the end-of-track handling in Player_Position.
            this.m_lastEventPlayerState = MusicStudio.Interop.Player.PlayerState.Stop;
            return;
        }

        #endregion


        /// <summary>
        /// Order of checks: the audio source must exist and be usable, then PlayButtonClick may
        /// veto. Only after both does the shared player get resumed, recycled or created under the
        /// lock.
        /// </summary>
        private void OnPlayButtonClicked()
        {
            if (this.PlayerProperties.Track != null)
            {
                // A selected track rebuilds the audio source each time, so the source read next
                // reflects that track.
                this.PlayerProperties.InitTrackAudioSource();
            }
            AudioSource _curAudioSource = this.PlayerProperties.AudioSource;

            if (    _curAudioSource == null
                 || _curAudioSource.IsOk == false)
            {
                this.PlayPauseButton.IsChecked = false;
            }

            else if (this.PlayButtonClick != null && this.PlayButtonClick(this) == false)
            {
                this.PlayPauseButton.IsChecked = false;
            }

            else
            {
                lock (AppInfo.PlayerLock)
                {
                    // Player exists? => it is either stopped or paused, pause it (resume it when paused)
                    if ( AppInfo.Player != null )
                    {
                        // Pause? let us resume it!
                        if ( AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Pause )
                        {
                            // The volume control is pushed to the player before resuming, because
                            // the control may have changed while it was paused.
                            this.VolumeControlButton.UpdateInteropPlayerVolume();

                            // Pause is also what resumes here. The resulting state is checked, and
                            // if it is not Play the player is disposed instead.
                            AppInfo.Player.Pause();

                            if (AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Play)
                            {
                                if(this.PlayPauseButton.IsChecked != true)
                                    this.PlayPauseButton.IsChecked = true;
                                return;
                            }
                            else
                            {
                                // No new player is created in this call. The button is left as the
                                // click set it and the method returns below.
                                this.DisposePlayerNoLock();
                            }
                        }

                        // Stopped => make it disposed
                        else if ( AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Stop )
                        {
                            // A stopped player is only disposed here. Playback starts on the next
                            // press, which then finds no player.
                            this.DisposePlayerNoLock();
                        }

                        // Not disposed and not paused... is it playing?
                        else
                        {
                            if(this.PlayPauseButton.IsChecked != true)
                                this.PlayPauseButton.IsChecked = true;
                        }
                        // All three branches for an existing player return here without creating a
                        // new one.
                        return;
                    }

                    // Create, initialize, configure player for first start
                    else
                    {
                        // The new player takes the current audio source, and it starts from the
                        // seeker's position when that is above zero.
                        AppInfo.Player = new MusicStudio.Interop.Player(_curAudioSource);

                        if (this.PlayerSeeker.Value > 0.0)
                            AppInfo.Player.Seek(this.PlayerSeeker.Value);

                        this.VolumeControlButton.UpdateInteropPlayerVolume();

                        // Subscribed before Play so that the first state and position reports are
                        // not missed.
                        AppInfo.Player.Position += this.Player_Position;
                        AppInfo.Player.Play();

                        // Seeking after Play overrides the seeker position seeked to above.
                        if (this.PlayStartOffset > 0.0)
                            AppInfo.Player.Seek( this.PlayStartOffset);


                        if (this.PlayPauseButton.IsChecked != true)
                            this.PlayPauseButton.IsChecked = true;

                        return;
                    }
                }
            }
            return;
        }

        public void ProcessCommand(ITrackCommand command)
        {
            lock (AppInfo.PlayerLock)
            {
                // Commands are dropped silently when no player exists.
                if (AppInfo.Player != null)
                    AppInfo.Player.ProcessCommand(command);
            }
            return;
        }

        private void OnPauseButtonClicked()
        {
            // A vetoed pause puts the button back to checked, the playing look.
            if (this.PauseButtonClick != null && this.PauseButtonClick(this) == false)
            {
                this.PlayPauseButton.IsChecked = true;
            }
            else            
            {
                lock (AppInfo.PlayerLock)
                {
                    if ( AppInfo.Player == null )
                    {
                        this.PlayPauseButton.IsChecked = false;
                    }
                    else
                    {
                        // A player that already stopped on its own is disposed rather than paused.
                        if ( AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Stop )
                        {
                            this.DisposePlayerNoLock();
                            this.PlayPauseButton.IsChecked = false;
                        }
                        else
                        {
                            // On a playing player this pauses it. The state is read back
                            // afterwards, and the button is checked only if the player is still
                            // playing.
                            AppInfo.Player.Pause();

                            if (AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Play )
                            {
                                if ( this.PlayPauseButton.IsChecked != true)
                                    this.PlayPauseButton.IsChecked = true;
                            }
                            else
                                this.PlayPauseButton.IsChecked = false;
                        }
                    }
                }
            }
            return;
        }

        #region Internal events

        /// <summary>
        /// Marked handled so the click does not bubble to parent controls.
        /// </summary>
        private void PrevTrackButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.GoToPrevTrack();
        }

        public void GoToPrevTrack()
        {
            bool bCanPlayPreviousTrack;
            lock (AppInfo.PlayerLock)
            {
                // Whether the player was playing is sampled before disposal. Only in that case
                // does the newly selected track start automatically.
                bCanPlayPreviousTrack =     (AppInfo.Player != null) 
                                         && (AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Play);
                if (AppInfo.Player != null)
                {
                    this.DisposePlayerNoLock();
                }
            }
            
            int iOldIdx = this.PlayerProperties.CurrentTrackIndex;
            // The event fires only when the index actually moved. It carries the old index and the
            // index PlayerProperties holds afterwards.
            if ( this.PlayerProperties.GoToPreviousProjectTrack() )
            {
                if (this.PlayerChangedProjectTrack != null)
                {
                    this.PlayerChangedProjectTrack(this, new RoutedPropertyChangedEventArgs<int>(iOldIdx, this.PlayerProperties.CurrentTrackIndex));
                }
                if (bCanPlayPreviousTrack)
                {
                    //we need to dispatch the event to make it async - else app freeze:
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.OnPlayButtonClicked();
                    }));
                }
            }
            return;
        }

        private void NextTrackButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.GotoNextTrack();
        }

        public void GotoNextTrack()
        {
            bool bCanPlayNextTrack;

            lock (AppInfo.PlayerLock)
            {
                // Same sampling as in GoToPrevTrack: autoplay of the next track depends on whether
                // the player was playing before disposal.
                bCanPlayNextTrack =     (AppInfo.Player != null) 
                                     && (AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Play);
                if (AppInfo.Player != null)
                {
                    this.DisposePlayerNoLock();
                }
            }

            this.DoGoToNextProjectTrack(bCanPlayNextTrack);
            return;
        }

        /// <summary>
        /// Returns false when PlayerProperties could not move forward, and then no event is raised
        /// and nothing is played. Player_Position uses that false to rewind the current track
        /// instead.
        /// </summary>
        private bool DoGoToNextProjectTrack(bool bDoStartPlayingNextTrack)
        {
            int iOldIdx = this.PlayerProperties.CurrentTrackIndex;
            if (this.PlayerProperties.GoToNextProjectTrack())
            {
                if (this.PlayerChangedProjectTrack != null)
                {
                    this.PlayerChangedProjectTrack(this, new RoutedPropertyChangedEventArgs<int>(iOldIdx, this.PlayerProperties.CurrentTrackIndex));
                }

                if (bDoStartPlayingNextTrack)
                {
                    //we need to dispatch the event to make it async - else app freeze:
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.OnPlayButtonClicked();
                    }));
                }
                return true;
            }
            return false;
        }

        private void PlayPauseButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.TogglePlayPause();

            return;
        }

        /// <summary>
        /// By the time this runs, IsChecked holds the requested state: checked means play and
        /// unchecked means pause.
        /// </summary>
        public void TogglePlayPause()
        {
            if (this.PlayPauseButton == null)
                return;

            if (this.PlayPauseButton.IsChecked == true)
                this.OnPlayButtonClicked();
            else
                this.OnPauseButtonClicked();
        }

        private void PlayerSeeker_SeekerPositionChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            e.Handled = true;

            // The new value is passed as an argument and applied later on the dispatcher under the
            // lock. Moving the seeker while stopped or with no player changes only its value, and
            // a new player picks that value up as its start position.
            this.Dispatcher.BeginInvoke((Action<double>)((_newValue) =>
            {
                lock (AppInfo.PlayerLock)
                {
                    if (    AppInfo.Player != null 
                        && AppInfo.Player.State != MusicStudio.Interop.Player.PlayerState.Stop)
                    {
                        AppInfo.Player.Seek(_newValue);
                    }
                }
                return;
            }), e.NewValue);
            return;
        }

        protected override void OnVisibilityChanged(bool oldValue, bool newValue)
        {
            // Repeated notifications with the same value do nothing, so shortcuts are never
            // registered or removed twice.
            if (oldValue == newValue)
                return;

            if ( newValue )
            {
                this.InitShortCuts();
            }
            else
            {
                // remove the shortcuts if becoming invisible
                this.RemoveShortCuts();
            }
            return;
        }

        #endregion


        //local shortcuts related overrided/new
        protected override void doInitShortCuts()
        {
            //play
            AddShortCut(new KeyGesture(Key.Space), "Player_TogglePlayPause");
        }

        /// <summary>
        /// Commands not registered through AddShortCut are refused, and only the play/pause command
        /// is handled here.
        /// </summary>
        protected override bool doExecuteShortCut(string sCommand)
        {
            if (!isRegisteredShortCutCommand(sCommand))
                return false;

            if (sCommand == "Player_TogglePlayPause" && this.PlayPauseButton != null)
            {
                // A real click flips IsChecked before PlayPauseButton_Click runs. Flipping it here
                // gives TogglePlayPause the same input as a click.
                this.PlayPauseButton.IsChecked = !this.PlayPauseButton.IsChecked.Value;
                this.TogglePlayPause();
                return true;
            }

            return false;
        }
    }
}
