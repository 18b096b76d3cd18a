using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;

namespace AudioRecorderFree.Controls
{
    /// <summary>
    /// A Slider that keeps SeekerPosition separate from Value. Outside a drag, SeekerPosition
    /// changes move Value. While the user drags or holds a click, Value moves freely and
    /// SeekerPosition only takes it over when the drag ends.
    /// </summary>
    public class PlayerSeeker : Slider
    {
        public enum PlayerModus{None, Normal, Editor};
        public static readonly RoutedEvent SeekerPositionChangedEvent = EventManager.RegisterRoutedEvent("SeekerPositionChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(PlayerSeeker));
        /// <summary>
        /// Binds two-way by default, so a bound position follows user seeks without Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty SeekerPositionProperty = DependencyProperty.Register("SeekerPosition", typeof(double), typeof(PlayerSeeker), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnSeekerPositionChanged)));


        public PlayerSeeker() 
        {
            // A press on the track jumps Value to the pointer, and OnValueChanged treats that as
            // the start of a drag.
            IsMoveToPointEnabled = true; 

            // The application style is only used when no style was set, so an explicit style wins.
            if (this.Style == null)
            {
                this.Style = Application.Current.Resources["AudioRecorder.SliderStyle"] as Style;
            }
        }

        /// <summary>
        /// -1.0 marks that no drag is in progress.
        /// </summary>
        private double m_fDragStartedValue = -1.0;

        #region SeekerPosition

        /// <summary>
        /// Occures when the seeker position has changed
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> SeekerPositionChanged
        {
            add { AddHandler(SeekerPositionChangedEvent, value); }
            remove { RemoveHandler(SeekerPositionChangedEvent, value); }
        }

        /// <summary>
        /// A property wrapper for the <see cref="SeekerPositionProperty"/> dependency property.
        /// </summary>
        public double SeekerPosition
        {
            get
            {
                return (double)GetValue(SeekerPositionProperty);
            }
            set
            {
                SetValue(SeekerPositionProperty, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="SeekerPositionChanged"/> event.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected void RaiseSeekerPositionChangedEvent(double oldValue, double newValue)
        {
            RoutedPropertyChangedEventArgs<double> routedPropertyChangedEventArgs = new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, SeekerPositionChangedEvent);
            RaiseEvent(routedPropertyChangedEventArgs);
        }

        /// <summary>
        /// Called when the <see cref="SeekerPositionProperty"/> dependency property has changed.
        /// </summary>
        /// <param name="d"><see cref="DependencyObject"/> the property has changed for.</param>
        /// <param name="e">The event arguments.</param>
        public static void OnSeekerPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlayerSeeker ctrl = (PlayerSeeker)d;
            ctrl.UpdateSliderValueIfNotDragging((double)e.NewValue);
        }
        #endregion


        #region TimePreviewContentTemplateProperty

        public static readonly DependencyProperty TimePreviewContentTemplateProperty = DependencyProperty.Register("TimePreviewContentTemplate", typeof(DataTemplate), typeof(PlayerSeeker), new PropertyMetadata(DefaultTimePreviewContentTemplate, new PropertyChangedCallback(OnTimePreviewContentTemplateChanged)));

        /// <summary>Gets or sets the DataTemplate for the time preview adorner popup.</summary>
        [Description("Gets or sets the DataTemplate for the time preview adorner popup.")]    
        [Category("Appearance")]
        public DataTemplate TimePreviewContentTemplate
        {
            get { return (DataTemplate)GetValue(TimePreviewContentTemplateProperty);}
            set { SetValue(TimePreviewContentTemplateProperty, value); }
        }


        /// <summary>
        /// Called when time preview content template has changed.
        /// </summary>
        /// <param name="d">The changed object.</param>
        /// <param name="e">The arguments.</param>
        public static void OnTimePreviewContentTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlayerSeeker ctrl = (PlayerSeeker)d;
            // Avoiding the Earth-disrupting chain of events...
            ctrl.Dispatcher.BeginInvoke(new Action<PlayerSeeker>(_ctrl => ctrl.UpdateTimePreviewContentTemplate()), ctrl);
        }

        /// <summary>
        /// Default DataTemplate for the time preview content.
        /// </summary>
        public static DataTemplate DefaultTimePreviewContentTemplate
        {
            get
            {
                // Every read builds a new template. The TextBlock binds to the content itself,
                // which is the clamped slider value.
                DataTemplate dt = new DataTemplate();
                FrameworkElementFactory fef;

                fef = new FrameworkElementFactory(typeof(StackPanel));
                fef.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);

                FrameworkElementFactory fefText = new FrameworkElementFactory(typeof(TextBlock));
                
                fefText.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                
                fefText.SetValue(TextBlock.MarginProperty, new Thickness(1, 0, 1, 0));

                fefText.SetBinding(TextBlock.TextProperty, new Binding());


                fef.AppendChild(fefText);
                dt.VisualTree = fef;

                return dt;
            }
        }
        #endregion

        /// <summary>
        /// OnThumbDragStarted override remembers the value at which dragging started.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            // A track press may already have started the drag in OnValueChanged, and the start
            // value recorded there is kept.
            if (!m_bIsDragging)
            {
                m_bIsDragging = true;
                m_fDragStartedValue = this.Value;
            }
            base.OnThumbDragStarted(e);
        }

        /// <summary>
        /// OnThumbDragCompleted takes over the dragged value as the seeker position.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            double oldValue = m_fDragStartedValue;
            double newValue = this.Value;

            // Set while m_bIsDragging is still true, so the change callback does not write Value
            // back.
            this.SeekerPosition = newValue;
            
            m_fDragStartedValue = -1.0;
            RaiseSeekerPositionChangedEvent(oldValue, newValue);

            m_bIsDragging = false;

            base.OnThumbDragCompleted(e);
        }

        /// <summary>
        /// OnValueChanged is overridden to keep track of the last value.
        /// This is necessary to discard moving changes during dragging.
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);

            if (!m_bIsDragging)
            {
                // A held left button inside the control means a track click, unless the change
                // came from SeekerPosition (a position update during playback). Recording
                // oldValue and returning leaves publishing to OnThumbDragCompleted.
                bool bLeftMouseDown = System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed;
                bool bIgnoreLeftButton = true;
                Point posMouseOver;
                bool bClickEventEnabled = false;

                if (bLeftMouseDown)
                {
                    posMouseOver = System.Windows.Input.Mouse.GetPosition(this);
                    // Coordinates of 0 count as outside, while ActualWidth and ActualHeight count
                    // as inside.
                    bIgnoreLeftButton = posMouseOver.X <= 0 || posMouseOver.Y <= 0 ||
                        posMouseOver.X > this.ActualWidth || posMouseOver.Y > this.ActualHeight;

                    if (m_bIsDragging == false && bLeftMouseDown && !bIgnoreLeftButton && !m_bSeekerPositionIsChanging)
                    {
                        m_bIsDragging = true;
                        m_fDragStartedValue = oldValue;
                        return;
                    }
                }

                // Skips changes that came from SeekerPosition, so they are not echoed back and
                // raise no event.
                if (!m_bSeekerPositionIsChanging && (!bClickEventEnabled))
                {
                    // The change callback writes newValue into Value, which already holds it, so
                    // this does not re-enter.
                    SetValue(SeekerPositionProperty, newValue);
                    RaiseSeekerPositionChangedEvent(oldValue, newValue);
                }
            }
        }

        bool m_bIsDragging;
        bool m_bSeekerPositionIsChanging;
        double m_fDragOffsetValue;
        Track m_track;
        ContentAdorner m_timePreviewAdorner;
        /// <summary>
        /// Half the thumb's Width, read when the template is applied, which bounds the preview
        /// horizontally.
        /// </summary>
        double m_pHalfThumb;

        /// <summary>
        /// Updates the slider value if it is not being dragged.
        /// </summary>
        protected void UpdateSliderValueIfNotDragging(double fNewValue)
        {
            if (!m_bIsDragging)
            {
                // Marks the Value change as coming from SeekerPosition. While dragging, incoming
                // positions are dropped and not replayed afterwards.
                m_bSeekerPositionIsChanging = true;
                Value = fNewValue;
                m_bSeekerPositionIsChanging = false;
            }
        }

        protected void UpdateTimePreviewContentTemplate()
        {
            // Before the first mouse move there is no adorner, and it is then created with the
            // current template.
            if (m_timePreviewAdorner == null) return;
            m_timePreviewAdorner.setContentTemplate(TimePreviewContentTemplate);
        }

        /// <summary>
        /// Looks up the track of the template and hooks up the thumb events.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Detach from old ones:
            if (m_track != null && m_track.Thumb != null)
            {
                m_track.Thumb.MouseEnter -= Thumb_MouseEnter;
            }

            // The template must name its Track "PART_Track". Without it the thumb is not hooked
            // and the preview stays hidden.
            m_track = Template.FindName("PART_Track", this) as Track;

            // We need to hook up events for the thumb ourselves.
            if (m_track != null && null != m_track.Thumb)
            {
                m_track.Thumb.MouseEnter += Thumb_MouseEnter;
                m_pHalfThumb = m_track.Thumb.Width/2;
            }
        }


        private void Thumb_MouseEnter(object sender, MouseEventArgs e)
        {
            // When the pointer enters the thumb with the button already held, such as after a
            // track press, a synthetic MouseLeftButtonDown lets the Thumb start its own drag.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                MouseButtonEventArgs me = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left);
                me.RoutedEvent = UIElement.MouseLeftButtonDownEvent;
                (sender as Thumb).RaiseEvent(me);
            }
        }
        /// <summary>
        /// Calculates the preview adorner values.
        /// </summary>
        /// <param name="e">Arguments</param>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            if (m_timePreviewAdorner == null)
            {
                // Created lazily and removed on mouse leave, so it is rebuilt on each re-entry.
                // With no adorner layer, no preview is shown.
                AdornerLayer al = AdornerLayer.GetAdornerLayer(this);
                if (al != null)
                {
                    m_timePreviewAdorner = new ContentAdorner(this, TimePreviewContentTemplate);

                    al.Add(m_timePreviewAdorner);
                }
                else
                {
                    m_timePreviewAdorner = null;
                    return;
                }
            }


            Point pPosition = new Point(0, 0);
            double fMinWidth = 0;
            double fMaxWidth = this.ActualWidth;
            // While dragging, the preview shows the current Value rather than the value under the
            // pointer.
            double valueByPosition = this.Value;

            if (null == m_track)
            {
                m_timePreviewAdorner.Visibility = Visibility.Hidden;
            }
            else
            {
                m_timePreviewAdorner.Visibility = Visibility.Visible;
                fMinWidth = m_pHalfThumb;
                // For a 400 wide track and a half thumb of 5, the preview stays between x 5 and
                // 395.
                fMaxWidth = m_track.ActualWidth - fMinWidth;

                if (!m_bIsDragging)
                {
                    pPosition = e.MouseDevice.GetPosition(m_track);
                    valueByPosition = m_track.ValueFromPoint(pPosition) - m_fDragOffsetValue;
                }
            }

            // With Minimum 0, Maximum 120 and a pointer value of 125, the preview shows 120.
            m_timePreviewAdorner.Content = Math.Max(Minimum, Math.Min(Maximum, valueByPosition));

            pPosition = e.GetPosition(this);
            if (pPosition.X < fMinWidth)
            {
                pPosition.X = fMinWidth;
            }
            else if (pPosition.X > fMaxWidth)
            {
                pPosition.X = fMaxWidth;
            }

            pPosition.Y = 0; //draw on top the control
            m_timePreviewAdorner.PlacementOffset = pPosition;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (m_timePreviewAdorner != null)
            {
                AdornerLayer al = AdornerLayer.GetAdornerLayer(this);
                if (al != null)
                {
                    al.Remove(m_timePreviewAdorner);
                    // Cleared so the next mouse move creates a fresh adorner.
                    m_timePreviewAdorner = null;
                }
            }
        }
    }
}
