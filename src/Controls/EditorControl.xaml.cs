/*
 * Turns a strip of pixels into a timeline for one track. X positions map linearly to seconds over
 * TrackDuration and back again. Mouse handlers let the user drag a playback thumb and two cut
 * splitters. Each move is checked against the cut range or the gap between splitters, then the
 * thumb margin, cut-out widths, played-area width and the marker's CurrentSecond are recomputed.
 * Times go out through events when the thumb moves, is released, or playback passes the end cut,
 * and ThumbPosition is the inward path from the player. CleanUp must run before SizeChanged
 * rescales anything, because it sets m_fWidth and the default marker positions.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AudioRecorderFree.Controls
{
    /// <summary>
    /// Interaction logic for EditorControl.xaml
    /// </summary>
    public partial class EditorControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Used only to record exceptions thrown while a drag is processed in
        /// UserControl_PreviewMouseMove.
        /// </summary>
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        public delegate void PlayerCurrentTimeHandler(double curTime);
        /// <summary>
        /// Raised with the thumb's time in seconds each time changeThumbGrabberPosition accepts a
        /// move, and with time 0 from CleanUp.
        /// </summary>
        public event PlayerCurrentTimeHandler PlayerCurrentTime;

        public delegate void PlayerSkipHandler(double skipTime);
        /// <summary>
        /// Raised with the thumb's time when the user releases the thumb or the thumb itself
        /// reports a skip, so the listener can seek.
        /// </summary>
        public event PlayerSkipHandler PlayerSkip;


        public delegate void StopPlayerHandler(double CutEndTime);
        /// <summary>
        /// Raised from ThumbPosition with the end cut time when playback moves past the end
        /// splitter.
        /// </summary>
        public event StopPlayerHandler StopPlayer;

        /// <summary>
        /// Pixel width that spans the whole track; every seconds/pixel conversion divides by or
        /// scales with it. It is set once in CleanUp and then only by SizeUpdate.
        /// </summary>
        private double m_fWidth;

        /// <summary>
        /// True until the first CleanUp has set default positions; while it is true, size changes
        /// are ignored.
        /// </summary>
        private bool m_bFirst = true;

        public EditorControl()
        {
            InitializeComponent();

            ThumbGrabber.PlayerSkip += new PlayerThumb.PlayerSkipHandler(ThumbGrabber_PlayerSkip);
        }

        /// <summary>
        /// Forwards the thumb's own skip notification, converting its stored x position into
        /// seconds.
        /// </summary>
        private void ThumbGrabber_PlayerSkip()
        {
            if (PlayerSkip != null) PlayerSkip(CalcPositionToDuration(ThumbGrabber.Position.X));
        }

        public double TrackDuration { get; set; } //in Seconds

        /// <summary>
        /// Inward path from the player; it does nothing to the thumb while the user is dragging it,
        /// so playback cannot fight the mouse.
        /// </summary>
        public void ThumbPosition(double curTimestamp)
        {
            if (ThumbGrabber.IsDrag == false)
            {
                double tmpPosition = CalcDurationToPosition(curTimestamp);

                // A false result means the time falls outside the cut range; during playback the
                // thumb is pinned to the end splitter and the player is told to stop there.
                if (changeThumbGrabberPosition(new Point(tmpPosition, 0)) == false)
                {
                    if (AppInfo.Player != null && AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Play)
                    {
                        changeThumbGrabberPosition(EndCutSpliter.CutSplitterPosition);
                        if (StopPlayer != null) StopPlayer(getEndCutTimestamp());
                    }
                }

                // While recording, the thumb is always snapped back to the start cut, overriding
                // any position set above.
                if (AppInfo.Player != null && AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.PLS_RECORD)
                {
                    changeThumbGrabberPosition(StartCutSpliter.CutSplitterPosition);
                }
            }
            // Forces a layout pass so the ActualWidth values read by later position updates
            // reflect the widths just set.
            this.UpdateLayout();
        }

        /// <summary>
        /// Linear seconds-to-pixels mapping, clamped below at 0. Example: 30 s of a 120 s track on
        /// a 600 px editor gives 30*600/120 = 150.
        /// </summary>
        private double CalcDurationToPosition(double curTimestamp)
        {
            double curPosition = 0;

            curPosition = curTimestamp * m_fWidth / TrackDuration;

            if (curPosition < 0)
            {
                curPosition = 0;
            }

            return curPosition;
        }

        /// <summary>
        /// Inverse of CalcDurationToPosition. Example: x=150 on 600 px gives 25 percent, then 0.25,
        /// then 30 s of 120. The exact right edge returns TrackDuration directly.
        /// </summary>
        public double CalcPositionToDuration(Double fXValue)
        {
            double fDuration = 0;

            if (fXValue == m_fWidth)
            {
                return TrackDuration;
            }

            double fPercent = fXValue * 100 / m_fWidth;

            fPercent /= 100;

            fDuration = TrackDuration * fPercent;

            return fDuration;
        }

        #region move thumb grabber and cut splitters

        /// <summary>
        /// Handles splitter and thumb dragging for the whole control. With the left button down, it
        /// moves whichever element is dragged. Otherwise it ends every drag. In both cases it then
        /// refreshes the save button.
        /// </summary>
        private void UserControl_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Point position = e.GetPosition(this);

            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                //set position in left/right bondary when mouse hover the editor border
                double fTmpPositionX = (position.X >= 0 ? position.X : 0);
                // Clamping to [0, m_fWidth] keeps a drag that leaves the editor pinned to the
                // nearest edge instead of producing an out-of-range time.
                fTmpPositionX = (fTmpPositionX <= m_fWidth ? fTmpPositionX : m_fWidth);

                position.X = fTmpPositionX;

                try
                {
                    #region set position for cut splitter and thumb grabber

                    if (ThumbGrabber.IsDrag == false)
                    {
                        // A hovered splitter becomes the dragged one here, so a drag only starts
                        // from a splitter under the mouse.
                        checkDraggedCutSplitterState();

                        if (changeCutSplitterPosition(position))
                        {
                            PlayerCutSplitter tDraggedCut = getDraggedCutSplitter();

                            if (tDraggedCut != null)
                            {
                                tDraggedCut.CurrentSecond = CalcPositionToDuration(tDraggedCut.CutSplitterPosition.X);

                                // If the start cut passes the thumb going right, or the end cut
                                // passes it going left, the thumb is pushed along. The move then
                                // goes through the normal range check against the splitters just
                                // moved.
                                if ((this.PlayerThumb.Margin.Left < tDraggedCut.CutSplitterPosition.X && tDraggedCut.Position == PlayerCutSplitter.CutPositions.Start) ||
                                    (this.PlayerThumb.Margin.Left > tDraggedCut.CutSplitterPosition.X && tDraggedCut.Position == PlayerCutSplitter.CutPositions.End))
                                {
                                    changeThumbGrabberPosition(position);
                                }
                            }
                        }
                    }
                    else
                    {
                        changeThumbGrabberPosition(position);
                    }

                    #endregion
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                }
            }
            else
            {
                // Releasing the button ends both kinds of drag and clears the global drag marker,
                // so the next press starts fresh.
                PlayerCutSplitter tDraggedCut = getDraggedCutSplitter();

                if (tDraggedCut != null)
                {
                    tDraggedCut.IsDrag = false;
                }

                if (ThumbGrabber.IsDrag == true)
                {
                    ThumbGrabber.IsDrag = false;
                }

                AppInfo.DragElement = AppInfo.DragElements.None;
            }

            //Save Button usability
            AppInfo.MainWindow.SaveButtonUpdateUsability(IsDurationChanged());
        }

        /// <summary>
        /// Moves the dragged splitter and resizes its shaded cut-out. Point is a struct, so
        /// changing position.X afterwards only changes the local offset value, not the stored
        /// CutSplitterPosition.
        /// </summary>
        private bool changeCutSplitterPosition(Point position)
        {
            PlayerCutSplitter tDraggedCut = getDraggedCutSplitter();

            if (tDraggedCut != null && PositionCheck(tDraggedCut, position))
            {
                tDraggedCut.CutSplitterPosition = position;

                // Both branches use the start splitter's width as the splitter width, minus one
                // pixel.
                double splitterWidth = this.StartCutSpliter.ActualWidth - 1;

                if (tDraggedCut.Position == PlayerCutSplitter.CutPositions.Start)
                {
                    StartCutOut.Width = position.X;

                    position.X = position.X - splitterWidth;

                    if (this.PlayerThumb.Margin.Left < StartCutOut.ActualWidth)
                    {
                        this.PlayedArea.Width = 0;
                    }
                    else
                    {
                        this.PlayedArea.Width = this.PlayerThumb.Margin.Left - StartCutOut.ActualWidth;
                    }
                }
                else
                {
                    // Simplifies to m_fWidth - x - splitterWidth. Example: width 600, end at 500,
                    // ActualWidth 11 gives offset 90, and EndCutOut becomes 100, the distance from
                    // x to the right edge.
                    position.X = (m_fWidth + splitterWidth) - (position.X + (2 * splitterWidth));

                    this.EndCutOut.Width = position.X + splitterWidth;
                }

                tDraggedCut.SetOffset(position.X);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts a thumb move only inside the cut range. It updates the stored position and the
        /// margin, which stay equal, then the played area from the start cut-out, then announces
        /// the new time.
        /// </summary>
        private bool changeThumbGrabberPosition(Point position)
        {
            if (PositionCheck(position))
            {
                ThumbGrabber.Position = position;

                this.PlayerThumb.Margin = new Thickness(position.X, 0, 0, 0);

                if (position.X < StartCutOut.ActualWidth)
                {
                    this.PlayedArea.Width = 0;
                }
                else
                {
                    this.PlayedArea.Width = position.X - StartCutOut.ActualWidth;
                }

                if (PlayerCurrentTime != null) PlayerCurrentTime(CalcPositionToDuration(position.X));

                // Half of (ActualWidth - 1) centres the thumb on x. Example: ActualWidth 11 gives
                // 5, so x=200 gets offset 195.
                double splitterWidth = (ThumbGrabber.ActualWidth - 1) / 2;

                position.X = position.X - splitterWidth;

                ThumbGrabber.SetOffset(position.X);
                ThumbGrabber.CurrentSecond = CalcPositionToDuration(ThumbGrabber.Position.X);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Allows a splitter move if, after moving, the splitters would still be more than 10 px
        /// apart. The distance moved is subtracted whichever way the move goes. Otherwise it allows
        /// only moves that widen the range. Example: start 100, end 115, moving start to 95 gives
        /// 15-5=10, which is not &gt;10, but 95 &lt;= 100, so the move is accepted.
        /// </summary>
        private bool PositionCheck(PlayerCutSplitter pDraggedCut, Point position)
        {
            bool result = false;

            double tmpStartCutSplitter = StartCutSpliter.CutSplitterPosition.X;
            double tmpEndCutSplitter = EndCutSpliter.CutSplitterPosition.X;

            double tmpDistance = pDraggedCut.CutSplitterPosition.X - position.X;

            if (tmpDistance < 0) tmpDistance *= -1;

            if (tmpEndCutSplitter - tmpStartCutSplitter - tmpDistance > 10)
            {
                result = true;
            }
            else if (pDraggedCut.Position == PlayerCutSplitter.CutPositions.Start)
            {
                result = tmpStartCutSplitter >= position.X ? true : false;
            }
            else
            {
                result = tmpEndCutSplitter <= position.X ? true : false;
            }

            return result;
        }

        /// <summary>
        /// Inclusive bounds: the thumb may sit exactly on either splitter.
        /// </summary>
        private bool PositionCheck(Point position)
        {
            bool result = false;

            double tmpStartCutSplitter = StartCutSpliter.CutSplitterPosition.X;
            double tmpEndCutSplitter = EndCutSpliter.CutSplitterPosition.X;

            if (tmpStartCutSplitter <= position.X && tmpEndCutSplitter >= position.X)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// If both splitters are hovered and neither is dragged, the start splitter wins. Once it
        /// is set, the second test sees it dragging and leaves the end splitter alone.
        /// </summary>
        private void checkDraggedCutSplitterState()
        {
            if (StartCutSpliter != null && StartCutSpliter.IsDrag == false && StartCutSpliter.IsHover == true && EndCutSpliter.IsDrag == false)
            {
                StartCutSpliter.IsDrag = true;
            }

            if (EndCutSpliter != null && EndCutSpliter.IsDrag == false && EndCutSpliter.IsHover == true && StartCutSpliter.IsDrag == false)
            {
                EndCutSpliter.IsDrag = true;
            }
        }

        /// <summary>
        /// The start splitter takes priority if both flags are somehow set.
        /// </summary>
        private PlayerCutSplitter getDraggedCutSplitter()
        {
            if (StartCutSpliter != null && StartCutSpliter.IsDrag == true)
            {
                return StartCutSpliter;
            }

            if (EndCutSpliter != null && EndCutSpliter.IsDrag == true)
            {
                return EndCutSpliter;
            }

            return null;
        }

        /// <summary>
        /// Places the chosen cut exactly at the thumb, using the same offset and cut-out arithmetic
        /// as a drag. The gap rule still applies, so a cut too close to the other splitter is
        /// silently skipped.
        /// </summary>
        public void SetCutOnCurrentThumbPosition(bool bIsStartCut)
        {
            double fThumbXPos = this.ThumbGrabber.Position.X;
            Point position = new Point(fThumbXPos, 0);

            double splitterWidth = this.StartCutSpliter.ActualWidth - 1;

            if (bIsStartCut)
            {
                if (PositionCheck(StartCutSpliter, position))
                {
                    StartCutSpliter.CutSplitterPosition = position;
                    StartCutSpliter.CurrentSecond = CalcPositionToDuration(StartCutSpliter.CutSplitterPosition.X);

                    StartCutSpliter.SetOffset(position.X - splitterWidth);

                    this.StartCutOut.Width = position.X;

                    // Uses Width rather than ActualWidth, so the played area reflects the cut-out
                    // just set without waiting for layout.
                    PlayedArea.Width = this.PlayerThumb.Margin.Left - StartCutOut.Width;
                }
            }
            else
            {
                if (PositionCheck(EndCutSpliter, position))
                {
                    EndCutSpliter.CutSplitterPosition = position;
                    EndCutSpliter.CurrentSecond = CalcPositionToDuration(EndCutSpliter.CutSplitterPosition.X);

                    // Same as the drag formula: offset = m_fWidth - x - splitterWidth, and the
                    // cut-out then spans from x to the right edge.
                    double fTmp = m_fWidth - (position.X + splitterWidth);
                    EndCutSpliter.SetOffset(fTmp);

                    this.EndCutOut.Width = fTmp + splitterWidth;
                }
            }
        }

        public void CutSplittersEnabled(bool isEnable)
        {
            StartCutSpliter.IsEnabled = isEnable;
            EndCutSpliter.IsEnabled = isEnable;
        }

        public double getStartCutTimestamp()
        {
            return CalcPositionToDuration(StartCutSpliter.CutSplitterPosition.X);
        }

        public double getEndCutTimestamp()
        {
            return CalcPositionToDuration(EndCutSpliter.CutSplitterPosition.X);
        }

        public double getThumbTimestamp()
        {
            // Reads the thumb margin, which changeThumbGrabberPosition, CleanUp and SizeUpdate
            // keep equal to the thumb's position.
            return CalcPositionToDuration(this.PlayerThumb.Margin.Left);
        }

        #endregion

        /// <summary>
        /// Resets the editor to an uncut state with the thumb at the start. On the first call it
        /// also fixes m_fWidth, defines the default marker positions and binds the timestamp
        /// labels. Clearing m_bFirst then lets size changes through.
        /// </summary>
        public void CleanUp()
        {
            if (m_fWidth == 0)
            {
                m_fWidth = this.ActualWidth;
            }

            // Keeps the working width from falling below the control's MinWidth.
            m_fWidth = Math.Max(this.MinWidth, m_fWidth);

            if(m_bFirst == true)
            {
                StartCutSpliter.DefaultCutSplitterPosition = new Point(0, 0);
                StartCutSpliter.setTimestampLabel(this.StartTimestamp);
                StartCutSpliter.CurrentSecond = CalcPositionToDuration(StartCutSpliter.CutSplitterPosition.X);

                EndCutSpliter.DefaultCutSplitterPosition = new Point(m_fWidth, 0);
                EndCutSpliter.setTimestampLabel(this.EndTimestamp);
                EndCutSpliter.CurrentSecond = CalcPositionToDuration(EndCutSpliter.CutSplitterPosition.X);

                ThumbGrabber.DefaultPosition = new Point(0, 0);
                ThumbGrabber.setTimestampLabel(this.ThumbTimestamp);
                ThumbGrabber.CurrentSecond = CalcPositionToDuration(ThumbGrabber.Position.X);

                m_bFirst = false;
            }

            StartCutSpliter.Default();
            StartCutSpliter.CurrentSecond = CalcPositionToDuration(StartCutSpliter.CutSplitterPosition.X);

            EndCutSpliter.Default();
            EndCutSpliter.CurrentSecond = CalcPositionToDuration(EndCutSpliter.CutSplitterPosition.X);

            // The thumb is reset to x=0 and the listener is told time 0. The offset then goes
            // negative by half the thumb width, so the thumb is centred on the left edge.
            Point position = new Point(0, 0);
            ThumbGrabber.Default();
            ThumbGrabber.CurrentSecond = CalcPositionToDuration(ThumbGrabber.Position.X);

            this.PlayerThumb.Margin = new Thickness(position.X, 0, 0, 0);

            if (PlayerCurrentTime != null) PlayerCurrentTime(CalcPositionToDuration(position.X));

            double splitterWidth = (ThumbGrabber.ActualWidth - 1) / 2;

            position.X = position.X - splitterWidth;

            ThumbGrabber.SetOffset(position.X);

            this.StartCutOut.Width = 0;
            this.EndCutOut.Width = 0;
            this.PlayedArea.Width = 0;

            //Save Button usability
            AppInfo.MainWindow.SaveButtonUpdateUsability(false);
            AppInfo.MainWindow.SetProgressLabel(0);
        }

        /// <summary>
        /// Rescales all three markers to a new width while keeping their times. The times must be
        /// read before m_fWidth changes, because every conversion depends on it. Example: 600→900
        /// px moves a start cut at 150 px (30 s of 120) to 225 px.
        /// </summary>
        public void SizeUpdate(double newWidth)
        {
            double fStartTimestamp = CalcPositionToDuration(StartCutSpliter.CutSplitterPosition.X);
            double fEndTimestamp = CalcPositionToDuration(EndCutSpliter.CutSplitterPosition.X);
            double fThumbTimestamp = CalcPositionToDuration(ThumbGrabber.Position.X);

            m_fWidth = newWidth;

            #region StartCutSpliter position update

            double fStartXValue = CalcDurationToPosition(fStartTimestamp);
            Point position = new Point(fStartXValue, 0);
            StartCutSpliter.CutSplitterPosition = position;

            double splitterWidth = StartCutSpliter.ActualWidth - 1;

            // Negative positions cannot occur after CalcDurationToPosition's clamp, but the
            // cut-out width is still guarded at 0.
            if (position.X >= 0)
            {
                StartCutOut.Width = position.X;
            }
            else
            {
                StartCutOut.Width = 0;
            }

            position.X = position.X - splitterWidth;

            // Computed against the old thumb margin; the thumb section below recomputes the played
            // area with the rescaled thumb.
            if (this.PlayerThumb.Margin.Left < StartCutOut.ActualWidth)
            {
                this.PlayedArea.Width = 0;
            }
            else
            {
                this.PlayedArea.Width = this.PlayerThumb.Margin.Left - StartCutOut.ActualWidth;
            }

            StartCutSpliter.SetOffset(position.X);

            StartCutSpliter.CurrentSecond = CalcPositionToDuration(StartCutSpliter.CutSplitterPosition.X);

            #endregion

            #region EndCutSpliter position update

            double fEndXValue = CalcDurationToPosition(fEndTimestamp);
            position = new Point(fEndXValue, 0);

            EndCutSpliter.CutSplitterPosition = position;

            position.X = (m_fWidth + splitterWidth) - (position.X + (2 * splitterWidth));

            if ((position.X + splitterWidth) >= 0)
            {
                this.EndCutOut.Width = position.X + splitterWidth;
            }
            else
            {
                this.EndCutOut.Width = 0;
            }

            EndCutSpliter.SetOffset(position.X);
            // Updates the end splitter's default to the new right edge, so a later Default() in
            // CleanUp puts it at the edge of the resized control.
            EndCutSpliter.SetDefaultPositionX(m_fWidth);

            EndCutSpliter.CurrentSecond = CalcPositionToDuration(EndCutSpliter.CutSplitterPosition.X);

            #endregion

            #region Thumb Grabber position update

            double fThumbXValue = CalcDurationToPosition(fThumbTimestamp);
            position = new Point(fThumbXValue, 0);

            ThumbGrabber.Position = position;

            this.PlayerThumb.Margin = new Thickness(position.X, 0, 0, 0);

            if (position.X < StartCutOut.ActualWidth)
            {
                this.PlayedArea.Width = 0;
            }
            else
            {
                this.PlayedArea.Width = position.X - StartCutOut.ActualWidth;
            }

            splitterWidth = (ThumbGrabber.ActualWidth - 1) / 2;

            position.X = position.X - splitterWidth;

            ThumbGrabber.SetOffset(position.X);
            ThumbGrabber.CurrentSecond = CalcPositionToDuration(ThumbGrabber.Position.X);

            #endregion
        }

        /// <summary>
        /// Ignored until CleanUp has run, because before that m_fWidth and the default positions
        /// are not set.
        /// </summary>
        private void UserControl_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (m_bFirst == false)
            {
                SizeUpdate(this.ActualWidth);
            }
        }

        #region Thumb Grabber

        /// <summary>
        /// A press outside the cut range is marked handled, which stops the bubbling
        /// MouseLeftButtonDown below, so the thumb neither jumps nor starts dragging there.
        /// </summary>
        private void PlayAreaGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point position = e.GetPosition(this);

            if (position.X < StartCutSpliter.CutSplitterPosition.X || position.X > EndCutSpliter.CutSplitterPosition.X)
            {
                e.Handled = true;
                return;
            }

            ThumbGrabber.IsDrag = true;
        }

        /// <summary>
        /// X is not clamped here; changeThumbGrabberPosition's range check rejects positions
        /// outside the cuts.
        /// </summary>
        private void PlayAreaGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (ThumbGrabber.IsDrag == true)
            {
                Point position = e.GetPosition(this);

                changeThumbGrabberPosition(position);
            }
        }

        /// <summary>
        /// Jumps the thumb to the click, unless a splitter drag is in progress.
        /// </summary>
        private void PlayAreaGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //ignore when the cut splitter and thumb grabber are overlapped.
            if (getDraggedCutSplitter() == null)
            {
                Point position = e.GetPosition(this);

                changeThumbGrabberPosition(position);
            }
        }

        /// <summary>
        /// Ending the drag and then raising PlayerSkip makes the player seek only once, on release,
        /// not on every mouse move.
        /// </summary>
        private void PlayerThumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ThumbGrabber.IsDrag = false;

            if (PlayerSkip != null) PlayerSkip(CalcPositionToDuration(ThumbGrabber.Position.X));
        }

        #endregion

        #region Utility

        /// <summary>
        /// Reports whether the cuts shorten the track by more than 0.001 s. Example: on a 120 s
        /// track, cuts spanning 119.9995 s count as unchanged. A zero or negative TrackDuration
        /// always counts as unchanged.
        /// </summary>
        private bool IsDurationChanged()
        {
            bool IsModified = true;

            if (TrackDuration > 0)
            {
                double fStartCutTimestamp = getStartCutTimestamp();
                double fEndCutTimestamp = getEndCutTimestamp();

                double fDuration = fEndCutTimestamp - fStartCutTimestamp;

                double fTrackDuration = TrackDuration;

                if (fDuration == fTrackDuration || fDuration >= (fTrackDuration - 0.001))
                {
                    IsModified = false;
                }
            }
            else
            {
                IsModified = false;
            }

            return IsModified;
        }

        #endregion
    }
}
