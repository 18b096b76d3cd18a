/*
 * Provides one grabber handle that marks either the start or the end of a cut range. Which end it
 * marks is resolved from the CutPosition string when the control loads; the other grabber image is
 * then hidden and the margin is pushed to that side. The mouse handlers set IsDrag and IsHover,
 * and each of those setters calls changeState to swap between the normal and hover icons. IsDrag
 * also claims the shared AppInfo.DragElement slot, but only while that slot is None. CurrentSecond
 * passes the time and CutSplitterPosition to a label, so setTimestampLabel must be called first
 * for that to happen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace AudioRecorderFree.Controls
{
    /// <summary>
    /// Interaction logic for PlayerCutSplitter.xaml
    /// </summary>
    public partial class PlayerCutSplitter : UserControl
    {
        /// <summary>
        /// None means the side has not been resolved yet; the Position getter replaces it with
        /// Start or End on first read.
        /// </summary>
        public enum CutPositions{ None, Start, End};
        /// <summary>
        /// Typed as a string rather than the enum. Only the exact value "End" selects the end side;
        /// any other value, including null, selects Start.
        /// </summary>
        public static readonly DependencyProperty CutPositionProperty = DependencyProperty.Register("CutPosition", typeof(String), typeof(PlayerCutSplitter), new PropertyMetadata());


        #region membervariables
        Point m_placementOffset = new Point(0, 0);
        Point m_pDefaultPosition = new Point(0, 0);
        /// <summary>
        /// Caches the resolved side. SetOffset, changeState and IsDrag all branch on it, so it must
        /// be resolved before they run.
        /// </summary>
        CutPositions m_pPosition = CutPositions.None;
        bool m_bIsDrag = false;
        bool m_bIsHover = false;
        PlayerTimestamp m_pTimestampLabel = null;
        double m_fTimestamp = 0;
        BitmapSource m_pStartIcon;
        BitmapSource m_pStartIconHover;
        BitmapSource m_pEndIcon;
        BitmapSource m_pEndIconHover;

        #endregion


        #region construction

        public PlayerCutSplitter()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(PlayerCutSplitter_Loaded);

            // The icons are read with 'as', so a missing resource key or a value that is not a
            // BitmapSource leaves that field null.
            m_pStartIcon = Application.Current.Resources["AudioRecorder.CutEditor.StartCutGrabber.Normal"] as BitmapSource;
            m_pStartIconHover = Application.Current.Resources["AudioRecorder.CutEditor.StartCutGrabber.Hover"] as BitmapSource;
            m_pEndIcon = Application.Current.Resources["AudioRecorder.CutEditor.EndCutGrabber.Normal"] as BitmapSource;
            m_pEndIconHover = Application.Current.Resources["AudioRecorder.CutEditor.EndCutGrabber.Hover"] as BitmapSource;
        }


        #endregion

        void PlayerCutSplitter_Loaded(object sender, RoutedEventArgs e)
        {
            // Reading Position here fixes the side for the rest of the control's life, so
            // CutPosition has to be set before Loaded fires, for example in XAML.
            m_pPosition = Position;
            if (m_pPosition == CutPositions.End)
            {
                StartCut.Visibility = System.Windows.Visibility.Hidden;
            }

            else EndCut.Visibility = System.Windows.Visibility.Hidden;
           
            // -6 pulls the handle six units past its left edge for a start grabber, or past its
            // right edge for an end grabber.
            SetOffset(-6);
        }


        public void Default()
        {
            // Puts the handle back at its stored default point and reapplies the margin that
            // Loaded set.
            CutSplitterPosition = DefaultCutSplitterPosition;
            SetOffset(-6);
        }


        /// <summary>
        /// Stores a reference to a timestamp-label-control
        /// </summary>
        /// <param name="stampLabel"></param>
        public void setTimestampLabel(PlayerTimestamp stampLabel) { m_pTimestampLabel = stampLabel; }


        /// <summary>
        /// Timestamp controls
        /// </summary>
        private PlayerTimestamp TimestampLabel
        {
            get { return m_pTimestampLabel; }
        }

        /// <summary>
        /// Cursor position in seconds
        /// </summary>
        public double CurrentSecond
        {
            get { return m_fTimestamp; }
            set
            {
                m_fTimestamp=value;
                // Skipped when no label is attached. The label gets the seconds, the current point
                // and the default X, in that order.
                if (TimestampLabel != null) TimestampLabel.SetPosition(m_fTimestamp, CutSplitterPosition, DefaultCutSplitterPosition.X);
            }
        }


        public bool IsDrag
        {
            get { return m_bIsDrag; }
            set { if (value == true)
                  { 
                      // A request to start dragging is ignored while another element holds the
                      // drag slot, so m_bIsDrag stays false and the icon does not change.
                      if(AppInfo.DragElement == AppInfo.DragElements.None)
                      {
                        m_bIsDrag = value;
                        // Any side other than Start, including an unresolved None, registers as
                        // EndCut.
                        if(m_pPosition==CutPositions.Start) AppInfo.DragElement = AppInfo.DragElements.StartCut;
                        else AppInfo.DragElement = AppInfo.DragElements.EndCut;
                      }
                  }
                  else
                  { m_bIsDrag = value;
                    AppInfo.DragElement = AppInfo.DragElements.None;}
                    changeState(); }
        }

        public bool IsHover
        {
            get { return m_bIsHover; }
            set { m_bIsHover= value; changeState(); }
        }


        #region public methods

        public void changeState()
        {
            if (m_pPosition == CutPositions.Start)
            {
                // Dragging and hovering both show the hover icon. The normal icon comes back only
                // when neither flag is set.
                if (m_bIsDrag) StartCut.Source = m_pStartIconHover;
                else if (!m_bIsDrag && m_bIsHover) StartCut.Source = m_pStartIconHover;
                else StartCut.Source = m_pStartIcon;
            }
            else
            {
                if (m_bIsDrag) EndCut.Source = m_pEndIconHover;
                else if (!m_bIsDrag && m_bIsHover) EndCut.Source = m_pEndIconHover;
                else EndCut.Source = m_pEndIcon;
            }
        }

        public void SetOffset(double offset)
        {
            if (m_pPosition == CutPositions.Start)
            {
                // Example: SetOffset(-6) on a start grabber gives Margin (-6, 0, 0, -20). On an
                // end grabber it gives (0, 0, -6, -20). The bottom margin is always -20.
                Margin = new Thickness(offset, 0, 0,-20);
            }
            else
            {
                Margin = new Thickness(0, 0, offset,-20);
            }
            UpdateLayout();

        }


        public Point CutSplitterPosition
        {
            get;
            set;
        }

        public Point DefaultCutSplitterPosition
        {
            get
            {
                return m_pDefaultPosition;
            }
            set
            {   m_pDefaultPosition = value;
                // Setting the default also moves the current point to it.
                CutSplitterPosition = m_pDefaultPosition;
            }
        }

        public void SetDefaultPositionX(double fValueX)
        {
            // Changes only the default X and leaves CutSplitterPosition as it is, unlike the
            // DefaultCutSplitterPosition setter.
            m_pDefaultPosition.X = fValueX;
        }

        #endregion

        public CutPositions Position
        {
            get
            {
                if(m_pPosition==CutPositions.None)
                {
                    if ("End".Equals(CutPosition))
                    {
                        m_pPosition = CutPositions.End;
                    }
                    else
                    {
                        m_pPosition = CutPositions.Start;
                    }
                }
                return m_pPosition;
            }
        }


        public String CutPosition
        {
            get { return (string)GetValue(CutPositionProperty); }
            set { SetValue(CutPositionProperty, value); }
        }


        private void PlayerCutSplitter_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Keeps the drag flag in step with the real button state. If the button was released
            // without a MouseLeftButtonUp reaching this control, the next mouse move ends the
            // drag.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (IsDrag == false)
                {
                    IsDrag = true;
                }
            }
            else if (IsDrag)
            {
                IsDrag = false;
            }
        }

        private void CutSplitterControl_MouseEnter(object sender, MouseEventArgs e)
        {
            IsHover = true;
        }

        private void CutSplitterControl_MouseLeave(object sender, MouseEventArgs e)
        {
            IsHover = false;
        }

        private void CutSplitterControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsDrag = true;
        }

        private void CutSplitterControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IsDrag = false;
        }


    }
}
