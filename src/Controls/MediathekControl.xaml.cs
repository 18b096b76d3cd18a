/*
 * A clickable label and folder icon that switch to a highlight brush and hover image while the
 * mouse is over them. On mouse-up, it opens the currently selected output folder in Windows
 * Explorer and then restores the normal look.
 */
using System;
using AudioRecorderFree.Interfaces;
using Peru;

namespace AudioRecorderFree.Controls
{
    public partial class MediathekControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Normal and hover folder icons are read once from application resources and swapped on
        /// mouse enter and leave.
        /// </summary>
        System.Windows.Media.Imaging.BitmapSource m_pIcon = null;
        System.Windows.Media.Imaging.BitmapSource m_pIconHover = null;

        public MediathekControl()
        {
            this.InitializeComponent();

            m_pIcon = System.Windows.Application.Current.Resources["AudioRecorder.MainWindow.OpenFolder.Normal"] as System.Windows.Media.Imaging.BitmapSource;
            m_pIconHover = System.Windows.Application.Current.Resources["AudioRecorder.MainWindow.OpenFolder.Hover"] as System.Windows.Media.Imaging.BitmapSource;
        }

        private void MediaControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MediaLabel.Foreground = System.Windows.Application.Current.Resources["SettingsLabelActive"] as System.Windows.Media.SolidColorBrush;
            OpenOutputFolderIcon.Source = m_pIconHover;
        }

        private void MediaControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MediaLabel.Foreground = System.Windows.Media.Brushes.White;
            OpenOutputFolderIcon.Source = m_pIcon;
        }

        private void MediaControl_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The selected folder is taken from the application's properties object only if it
            // implements ISelectedFilename; otherwise the click does nothing.
            ISelectedFilename pISelFile = AudioRecorderFree.AppInfo.PropertiesInfo as ISelectedFilename;
            if (pISelFile != null)
            {

                Peru.Uri pFolder = null;
                if (pISelFile != null)
                {
                    pFolder = pISelFile.SelectedFolder;
                }

                // Only a folder URI is opened, and null or non-folder selections are ignored.
                if (pFolder != null && pFolder.IsFolder == true)
                {
                    var path = Peru.Pathes.UriToNativePath(pFolder );

                    // Explorer is started from the WINDIR directory, and the path is quoted so
                    // that spaces keep it as one argument.
                    var windir = System.Environment.GetEnvironmentVariable("WINDIR");
                    var prc = new System.Diagnostics.Process();
                    prc.StartInfo.FileName = windir + @"\explorer.exe";
                    prc.StartInfo.Arguments = "\"" + path + "\"";
                    prc.Start();
                    // Disposing the Process object releases its handle without closing the
                    // Explorer window.
                    prc.Dispose();

                    // Restores the non-hover label brush and icon after the folder has been
                    // opened.
                    MediaLabel.Foreground = System.Windows.Media.Brushes.White;
                    OpenOutputFolderIcon.Source = m_pIcon;
                }
            }
        }
    }
}
