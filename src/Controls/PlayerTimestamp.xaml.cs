/*
 * Shows a playback time label and places itself over a point by changing its Margin. Its bindings
 * read from the control itself, and setting CurrentTime raises PropertyChanged so the label
 * updates. SetPosition works out an offset that centres the control on a given X, mirrors it when
 * the control is right-aligned, and passes it to SetOffset. SetOffset picks which Margin sides to
 * use from the control's alignments.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace AudioRecorderFree.Controls
{
    /// <summary>
    /// Interaction logic for PlayerTimestamp.xaml
    /// </summary>
    public partial class PlayerTimestamp : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds one event args object per property name, so repeated notifications reuse it.
        /// </summary>
        private readonly Dictionary<string, PropertyChangedEventArgs> _propertyChangedArgsCache = new Dictionary<string, PropertyChangedEventArgs>();
        double m_fCurrentTime = 0;
        public PlayerTimestamp()
        {
            InitializeComponent();
            // Makes XAML bindings resolve against this control's own properties, such as
            // CurrentTime.
            DataContext = this;

            Loaded += PlayerTimestamp_Loaded;
        }

        private void PlayerTimestamp_Loaded(object sender, RoutedEventArgs e)
        {
            // Negative half the width; a width of 80 gives -40, centring the control on its anchor
            // edge.
            double offset = (ActualWidth / 2) * -1;
            SetOffset(offset);
        }

        public void SetOffset(double offset)
        {
            // The -20 pushes the control 20 units past the bottom edge, or past the top edge
            // otherwise.
            if (VerticalAlignment == VerticalAlignment.Bottom)
            {
                if (HorizontalAlignment == HorizontalAlignment.Left)
                    Margin = new Thickness(offset, 0, 0, -20);
                else
                    Margin = new Thickness(0, 0, offset, -20);
            }
            else
            {
                if (HorizontalAlignment == HorizontalAlignment.Left)
                    Margin = new Thickness(offset, -20, -25, 0);
                else
                    Margin = new Thickness(0, -20, offset, 0);
            }

            // Forces a layout pass so the new margin takes effect at once.
            UpdateLayout();
        }


        public void SetPosition(double time, Point position, double startPositionX)
        {
            CurrentTime = time;

            // Centres the control on position.X: an X of 200 and a width of 80 give an offset of
            // 160.
            double offset = position.X - (ActualWidth / 2);
            // Right-aligned margins count from the right, so the offset is mirrored: 500 - 160 -
            // 80 = 260.
            if (HorizontalAlignment == HorizontalAlignment.Right)
                offset = startPositionX - offset - ActualWidth;

            SetOffset(offset);
        }

        public Point Position { get; set; }
        public double CurrentTime
        {
            get 
            {
                return m_fCurrentTime;
            }
            set 
            {
                m_fCurrentTime = value;
                OnPropertyChanged("CurrentTime");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            // Reads the handler into a local once, so a handler removed after the null check is
            // not called as null.
            if (handler != null && _propertyChangedArgsCache != null)
            {
                if (!_propertyChangedArgsCache.ContainsKey(name))
                    _propertyChangedArgsCache[name] = new PropertyChangedEventArgs(name);
                
                handler(this, _propertyChangedArgsCache[name]);
            }
        }
    }
}
