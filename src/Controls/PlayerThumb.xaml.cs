/*
 * Provides the playhead grabber that the user drags along the timeline. The mouse handlers set
 * IsDrag and IsHover. Each of those setters calls changeState, which swaps the grabber icon and
 * shows the attached timestamp label only while the grabber is hovered or dragged. Starting a drag
 * claims AppInfo.DragElement as ThumbGrabber, but only while that slot is None. Releasing the left
 * button over the grabber ends the drag and then raises PlayerSkip. CurrentSecond passes the time
 * and Position to the label, which must first be attached with setTimestampLabel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace AudioRecorderFree.Controls
{
    /// <summary>
    /// Interaction logic for PlayerThumb.xaml
    /// </summary>
    public partial class PlayerThumb : UserControl
    {
        public delegate void PlayerSkipHandler();

        /// <summary>
        /// Raised only from the left-button-up handler. A drag that ends through PreviewMouseMove
        /// does not raise it.
        /// </summary>
        public event PlayerSkipHandler PlayerSkip;
        Point m_pDefaultPosition = new Point(0, 0);
        bool m_bIsDrag=false;
        bool m_bIsHover=false;
        BitmapSource m_pIcon;
        BitmapSource m_pIconHover;
        PlayerTimestamp m_pTimestampLabel = null;
        double m_fTimestamp = 0;
        

        #region construction
        public PlayerThumb()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(PlayerThumb_Loaded);
            // The icons are read with 'as', so a missing resource key or a value that is not a
            // BitmapSource leaves that field null.
            m_pIcon = Application.Current.Resources["AudioRecorder.CutEditor.ThumbGrabber.Normal"] as BitmapSource;
            m_pIconHover = Application.Current.Resources["AudioRecorder.CutEditor.ThumbGrabber.Hover"] as BitmapSource;
        }


        void PlayerThumb_Loaded(object sender, RoutedEventArgs e)
        {
            // -5 moves the grabber five units left of its layout slot. SetOffset always sets the
            // right margin to -6.
            SetOffset(-5);
        }


        #endregion


        public void Default()
        {
            // Puts the grabber back at its stored default point and reapplies the offset that
            // Loaded set.
            Position = DefaultPosition;
            SetOffset(-5);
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
                m_fTimestamp = value;
                // Skipped when no label is attached. The label gets the seconds, the current point
                // and the default X.
                if (TimestampLabel != null) TimestampLabel.SetPosition(m_fTimestamp, Position, DefaultPosition.X);
            }
        }


        public bool IsDrag
        {
            get { return m_bIsDrag; }
            set { if (value == true) {
                      // A request to start dragging is ignored while another element holds the
                      // drag slot, so m_bIsDrag stays false.
                      if(AppInfo.DragElement == AppInfo.DragElements.None)
                      {
                        m_bIsDrag = value;
                        AppInfo.DragElement = AppInfo.DragElements.ThumbGrabber;
                      }
                  }
                  else { 
                      m_bIsDrag = value;
                      AppInfo.DragElement = AppInfo.DragElements.None;}
                      changeState(); 
            }
        }

        public bool IsHover
        {
            get { return m_bIsHover; }
            set { m_bIsHover= value; changeState(); }
        }


        #region public methods

        public void changeState()
        {
            if (m_bIsDrag) 
            {
                Grabber.Source = m_pIconHover;
                // Dragging and hovering both show the hover icon and the label. Otherwise the
                // label is hidden, not collapsed, so it keeps its layout space.
                if (TimestampLabel != null) TimestampLabel.Visibility = System.Windows.Visibility.Visible;
            }
            else if (!m_bIsDrag && m_bIsHover) 
            {
                Grabber.Source=m_pIconHover;
                if (TimestampLabel != null) TimestampLabel.Visibility = System.Windows.Visibility.Visible;
            }
            else 
            {
                Grabber.Source =m_pIcon;
                if (TimestampLabel != null) TimestampLabel.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        public void SetOffset(double offset)
        {
            Margin = new Thickness(offset, 0, -6, 0);
           
            UpdateLayout();

        }

        public Point Position
        {
            get; 
            set; 
        }

        public Point DefaultPosition
        {
            get 
            {
                return m_pDefaultPosition;
            }
            set
            {   m_pDefaultPosition = value;
                // Setting the default also moves the current point to it.
                Position = m_pDefaultPosition;
            }
        }
        #endregion

        private void ThumbGrabber_MouseEnter(object sender, MouseEventArgs e)
        {
            IsHover = true;
        }

        private void ThumbGrabber_MouseLeave(object sender, MouseEventArgs e)
        {
            IsHover = false;
        }

        private void ThumbGrabber_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           IsDrag = true;
        }
        
        private void ThumbGrabber_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            
            // Keeps the drag flag in step with the button state. If the button was released
            // without a button-up event reaching the grabber, the next mouse move ends the drag,
            // without raising PlayerSkip.
            if (e.LeftButton == MouseButtonState.Pressed) 
            {
                if (IsDrag == false) {
                    IsDrag = true;
                }
            }
            else if (IsDrag) 
            { 
                IsDrag = false;
            }
        }

        private void ThumbGrabber_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The drag is ended and the drag slot is freed before PlayerSkip runs, so handlers see
            // the grabber as no longer dragging.
            IsDrag = false;
            if (PlayerSkip != null) PlayerSkip();
        }


    }
}
