/*
 * Runs the record icon's animations and handles clicks on it. RecordStart chains IdleFadeOut, then
 * RecFadeIn, then the Recording storyboard looped forever. RecordStop limits Recording to a single
 * iteration and chains RecFadeOut into IdelFadeIn. A click checks for an input device and then
 * asks the main window to start or stop, depending on AppInfo.IsRecord. Hover swaps between two
 * bitmaps taken from application resources, and changeMode switches between the animation grid and
 * the edit icon.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Peru;

namespace AudioRecorderFree.Controls
{
    /// <summary>
    /// Interaction logic for RecordAnimation.xaml
    /// </summary>
    public partial class RecordAnimation : System.Windows.Controls.UserControl
    {
        // ##########################################
        // member fields...
        private System.Windows.Media.Animation.Storyboard m_pRecordingBoard;
        System.Windows.Media.Imaging.BitmapSource m_pIcon;
        System.Windows.Media.Imaging.BitmapSource m_pIconHover;

        // ##########################################
        // constructor and destructor...
        public RecordAnimation()
        {
            InitializeComponent();

            // Kept as the resource instance, not a clone, so RecordStop changes the same object
            // that RecordStart began.
            m_pRecordingBoard = (Storyboard)Resources["Recording"];
            DataContext = AppInfo.PropertiesInfo;

            // The as cast yields null if a key is missing or not a BitmapSource; hovering then
            // sets Icon.Source to null.
            m_pIcon = Application.Current.Resources["AudioRecorder.Animation.Base"] as BitmapSource;
            m_pIconHover = Application.Current.Resources["AudioRecorder.Animation.BaseHover"] as BitmapSource;
        }

        // ##########################################
        // member functions...
        public void RecordStart()
        {
            AppInfo.MusicInfo.DisableWatchers();

            // Cloned so each call attaches its Completed handler to a fresh copy, and handlers do
            // not pile up on the shared resource.
            Storyboard board = ((Storyboard)Resources["IdleFadeOut"]).Clone();

            board.Completed += delegate(object s, System.EventArgs e)
            {
                Storyboard board2 = ((Storyboard)Resources["RecFadeIn"]).Clone();

                board2.Completed += delegate(object s2, System.EventArgs e2)
                {
                    m_pRecordingBoard.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
                    BeginStoryboard(m_pRecordingBoard);
                };

                BeginStoryboard(board2);
            };

            BeginStoryboard(board);
        }

        public void RecordStop()
        {
            // An iteration count of 1.0 replaces Forever.
            m_pRecordingBoard.RepeatBehavior = new System.Windows.Media.Animation.RepeatBehavior(1.0);
            Storyboard board = ((Storyboard)Resources["RecFadeOut"]).Clone();

            board.Completed += delegate(object s, System.EventArgs e)
            {
                // Uses the key IdelFadeIn as it stands and begins the resource directly, without
                // cloning.
                BeginStoryboard((Storyboard)Resources["IdelFadeIn"]);
            };

            BeginStoryboard(board);
        }

        // Event Handling

        void Icon_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // check for audio device before start...
            if (AppInfo.PropertiesInfo.AudioInDevice == null || AppInfo.PropertiesInfo.AudioInDevice.Name.Length == 0)
            {
                AppInfo.MainWindow.ShowNoDevicesFoundMessage();
                return;
            }

            // Marked handled only after a device is found, so on the no-device path the event
            // keeps routing.
            e.Handled = true;

            // The same click starts or stops recording, depending on AppInfo.IsRecord.
            if (AppInfo.IsRecord == false)
                AppInfo.MainWindow.HandleRecordButtonClicked();
            else
                AppInfo.MainWindow.HandleRecordStopButtonClicked();
        }

        void Icon_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Icon.Source = m_pIcon;
        }

        void Icon_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Icon.Source = m_pIconHover;
        }
        public void changeMode(bool isEdit)
        {
            if (isEdit)
            {
                // Hidden keeps the grid's layout space in edit mode, while the edit icon is
                // collapsed outside edit mode and then takes no space.
                RecordAnimationGrid.Visibility = Visibility.Hidden;
                EditRecordIcon.Visibility = Visibility.Visible;
            }
            else
            {
                RecordAnimationGrid.Visibility = Visibility.Visible;
                EditRecordIcon.Visibility = Visibility.Collapsed;
            }
        }
    }
}
