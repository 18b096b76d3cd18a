/*
 * Runs a looping dot animation and keeps its layout in step with the control's size. When the
 * canvas becomes visible, a base storyboard resource is cloned once per element and started at
 * staggered times. When the canvas is hidden, every clone is stopped and dropped. Layout is
 * recomputed when the canvas is resized, when p0 changes size while DotSizeFactor is positive, and
 * when DotSizeFactor is set through its property wrapper. m_aStoryboards is the shared state: null
 * or empty means nothing is running.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System;

namespace AudioRecorderFree.Controls
{
    /// <summary>
    /// Interaction logic for ProgressRing.xaml
    /// </summary>
    public partial class ProgressRing : UserControl
    {
        /// <summary>
        /// The metadata default reads DefaultDotStyle once, at registration, so all instances share
        /// that single Style object as their default.
        /// </summary>
        public static readonly DependencyProperty DotStyleProperty = 
            DependencyProperty.Register("DotStyle", typeof(Style), typeof(ProgressRing), new PropertyMetadata(DefaultDotStyle));
        /// <summary>
        /// Defaults to 0.1. XAML and bindings set a dependency property through SetValue directly,
        /// so values set that way skip the clamp and the layout update in the wrapper below.
        /// </summary>
        public static readonly DependencyProperty DotSizeFactorProperty =
            DependencyProperty.Register("DotSizeFactor", typeof(double), typeof(ProgressRing), new PropertyMetadata(0.1));

        /// <summary>
        /// Holds the running clones. UpdatePointAnimations starts a new set only when this list is
        /// null or empty, so repeated visibility events do not stack animations.
        /// </summary>
        List<Storyboard> m_aStoryboards;

        /// <summary>
        /// Each read builds a new Style: at least 1x1, white fill and stroke, half opacity.
        /// </summary>
        public static Style DefaultDotStyle
        {
            get
            {
                Style style = new Style(typeof(Ellipse));
                style.Setters.Add(new Setter(Ellipse.MinHeightProperty, 1.0));
                style.Setters.Add(new Setter(Ellipse.MinWidthProperty, 1.0));
                style.Setters.Add(new Setter(Ellipse.FillProperty, Brushes.White));
                style.Setters.Add(new Setter(Ellipse.StrokeProperty, Brushes.White));
                style.Setters.Add(new Setter(Ellipse.OpacityProperty, 0.5));
                return style;
            }
        }

        [Category("Appearance")]
        [Description("Gets or sets the style of each rotating point.")]
        public Style DotStyle
        {
            get { return (Style)GetValue(DotStyleProperty); }
            set { SetValue(DotStyleProperty, value); }
        }

        [Category("Appearance")]
        [Description("Gets or sets a factor to resize the dots in propertion to the current control size (To use style definitions set to 0).")]
        public double DotSizeFactor
        {
            get { return (double)GetValue(DotSizeFactorProperty); }
            set
            {
                // Clamps to the range 0 to 1: 1.5 is stored as 1.0 and -0.2 as 0.0. Layout is then
                // recomputed at once so the dot sizes follow.
                if (value < 0.0)
                    SetValue(DotSizeFactorProperty, 0.0);
                else if (value > 1.0)
                    SetValue(DotSizeFactorProperty, 1.0);
                else
                    SetValue(DotSizeFactorProperty,value);

                UpdatePointMarginsAndTranslates();
            }
        }

        public ProgressRing()
        {
            InitializeComponent();
            m_aStoryboards = null;
        }

        /// <summary>
        /// Cloning gives each element its own targets and begin time, leaving the shared resource
        /// untouched. Every child must be a DoubleAnimation, or the cast in the foreach throws.
        /// </summary>
        private void ApplyStoryboardToPoint(Storyboard baseStoryBoard, DependencyObject targetElement, double fStartTimeMillis)
        {
            if (baseStoryBoard == null || targetElement == null)
                return;

            Storyboard board = baseStoryBoard.Clone();
            board.BeginTime = TimeSpan.FromMilliseconds(fStartTimeMillis);

            foreach (DoubleAnimation animation in board.Children)
                Storyboard.SetTarget(animation, targetElement);

            // The clone is recorded before Begin so the stop path can reach it. The list must
            // already exist; UpdatePointAnimations creates it before calling here.
            m_aStoryboards.Add(board);
            board.Begin();
        }

        private void UpdatePointAnimations(bool bStartAnimation)
        {
            if (bStartAnimation) // Start or if still running restart
            {
                if (m_aStoryboards == null)
                    m_aStoryboards = new List<Storyboard>();

                // Start all animations if currently none are running...
                if (m_aStoryboards.Count < 1)
                {
                    // FindResource throws if the key cannot be found. The five clones start 100 ms
                    // apart (0, 100, 200, 300, 400), which staggers the elements along the same
                    // motion.
                    Storyboard baseStoryBoard = (Storyboard)FindResource("MyMetroLoadingBaseAnimation");

                    ApplyStoryboardToPoint(baseStoryBoard, p0, 0.0);
                    ApplyStoryboardToPoint(baseStoryBoard, p1, 100.0);
                    ApplyStoryboardToPoint(baseStoryBoard, p2, 200.0);
                    ApplyStoryboardToPoint(baseStoryBoard, p3, 300.0);
                    ApplyStoryboardToPoint(baseStoryBoard, p4, 400.0);
                }
            }
            else // Stop...
            {
                // After a stop the list is set back to null, so the next visible state restarts
                // all five clones from the beginning.
                if (m_aStoryboards != null)
                {
                    foreach (Storyboard board in m_aStoryboards)
                        board.Stop();

                    m_aStoryboards.Clear();
                    m_aStoryboards = null;
                }
            }
        }

        /// <summary>
        /// Every element is sized and placed from p0's current ActualWidth, so p0 is the size
        /// reference for all five.
        /// </summary>
        private void UpdatePointMarginsAndTranslates()
        {
            double fWidth = baseCanvas.ActualWidth;
            double fHeight = baseCanvas.ActualHeight;
            double fSize = p0.ActualWidth;

            if (Double.IsNaN(fWidth) || Double.IsInfinity(fWidth) ||
                Double.IsNaN(fHeight) || Double.IsInfinity(fHeight) ||
                Double.IsNaN(fSize) || Double.IsInfinity(fSize))
                return;

            // Re-set the canvas positions to be slap in the middle of the canvas...
            double x = fWidth / 2.0 - fSize / 2.0;
            // Example: on a 100x80 canvas with p0 10 wide, x = 50 - 5 = 45 and y = 40 - 5 = 35, so
            // each element's top-left sits at (45, 35).
            double y = fHeight / 2.0 - fSize / 2.0;
            p0.Margin = new Thickness(x, y, 0.0, 0.0);
            p1.Margin = new Thickness(x, y, 0.0, 0.0);
            p2.Margin = new Thickness(x, y, 0.0, 0.0);
            p3.Margin = new Thickness(x, y, 0.0, 0.0);
            p4.Margin = new Thickness(x, y, 0.0, 0.0);

            // Dot size caluclation
            double fNewSize = fSize;

            // A factor of 0 keeps the size from the style. With a factor of 0.1 on a 100x80
            // canvas, the size becomes min(100, 80) * 0.1 = 8.
            if (DotSizeFactor > 0.0)
                fNewSize = Math.Min(fWidth,fHeight) * DotSizeFactor;

            e0.Width = fNewSize;
            e0.Height = fNewSize;
            e1.Width = fNewSize;
            e1.Height = fNewSize;
            e2.Width = fNewSize;
            e2.Height = fNewSize;
            e3.Width = fNewSize;
            e3.Height = fNewSize;
            e4.Width = fNewSize;
            e4.Height = fNewSize;

            // After everything is placed correclty, update the translation center as well (Note the size is now the new size)...
            double fNewTranslateCenter = Math.Min(fWidth,fHeight) / (-2.0) + fNewSize / 2.0;
            // Continuing the example: -80 / 2 + 8 / 2 = -36, which shifts each element up so its
            // outer edge reaches the edge of the smaller canvas side.
            et0.Y = fNewTranslateCenter;
            et1.Y = fNewTranslateCenter;
            et2.Y = fNewTranslateCenter;
            et3.Y = fNewTranslateCenter;
            et4.Y = fNewTranslateCenter;
        }

        // ##########################################
        // Event Handling...

        private void Canvas_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisible true starts the animations (if none are running) and false stops them, so
            // a hidden ring uses no storyboards.
            UpdatePointAnimations((bool)e.NewValue);
        }

        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdatePointMarginsAndTranslates();
        }

        private void p0_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Do not require update to that style defined size change...
            if (DotSizeFactor <= 0.0)
                return;

            // With a positive factor the size is derived from the canvas, so p0 size changes
            // re-run the layout. With factor 0 the style's size is left as it is.
            UpdatePointMarginsAndTranslates();
        }
    }
}
