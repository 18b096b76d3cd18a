/*
 * Works as a settings panel that exposes the output file name and output folder for binding. It
 * reads and writes both through the shared AppInfo.PropertiesInfo object. In the designer, each
 * property returns sample text and ignores writes. The folder getter falls back to a folder under
 * My Music, creating and storing it when none is usable. The setter accepts only values that parse
 * as folders. A folder browser button and a sort checkbox feed the same shared settings.
 */
using System;
using System.Windows;
using System.ComponentModel;
using AudioRecorderFree.Classes;
using Ash_Lang2.Interop;

namespace AudioRecorderFree.Dialogs
{
	/// <summary>
	/// Interaction logic for CommonPanel.xaml
	/// </summary>
	public partial class CommonPanel:BaseSettingsPanel
    {
        AudioRecorderFree.Interfaces.ISelectedFilename m_project;
        /// <summary>
        /// Evaluated once, when the type is initialised.
        /// </summary>
        public static readonly bool IsInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
        private string m_sOutputFolder;

		public CommonPanel()
		{
			this.InitializeComponent();
			this.DataContext = this.CommonUserControl;
            this.m_project = AppInfo.PropertiesInfo;
            this.SortListBoxCheckBox.IsChecked = AppInfo.PropertiesInfo.IsSortLibrary;
		}

        public string EnteredFileName
		{
            get
            {
                if (IsInDesignMode)
                    return "target-filename.ext";
                // A null project or file name yields an empty string rather than null.
                if (m_project == null || m_project.Filename == null)
                    return "";
                return this.m_project.Filename;
            }
            set
            {
                if (m_project == null)
                    return;
                if (IsInDesignMode)
                    return;
                this.m_project.Filename = value;
                this.OnPropertyChanged("EnteredFileName");
            }
		}
		public string SelectedOutputFolder
		{
			get
			{
                if (IsInDesignMode)
                    return @"C:\The currently\selected\Path\";

                // The fallback is taken when no folder is stored or the stored folder no longer
                // exists.
                if (m_project.SelectedFolder == null || !Peru.System.FolderExists(m_project.SelectedFolder))
                {

                    string sPath = "";
                    if (sPath == null || sPath.Length <= 0)
                    {
                        // Example: a My Music path such as "C:\Users\Music" becomes
                        // "C:\Users\Music\" plus Codeman.ModuleName plus "\". A path already
                        // ending in a separator is used unchanged, without the module name.
                        sPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                        if (!(sPath.EndsWith("/") || sPath.EndsWith("\\")))
                            sPath = sPath + "\\" + Codeman.ModuleName + "\\";
                        if (!Peru.System.FolderExists(Utils.PeruUriFromString(sPath)))
                            Peru.System.CreateFolder(Utils.PeruUriFromString(sPath), false);
                        // Storing the created folder lets later reads take the else branch.
                        AppInfo.PropertiesInfo.SetSelectedFolder(sPath);
                    }
                    this.m_sOutputFolder = sPath;
                }
                else
                    this.m_sOutputFolder = Utils.PeruUriToDisplayPath(this.m_project.SelectedFolder, true, true);

				return this.m_sOutputFolder;
			}
			set
			{
                if (m_project == null)
                    return;
                if (IsInDesignMode)
                    return;
                
                // Setting the same value does nothing and raises no notification.
                if (this.m_sOutputFolder != value)
				{
                    if (Utils.PeruUriFromString(value).IsFolder)
                    {
                        AppInfo.IsOutputFolderChanged = true;
                        this.m_sOutputFolder = value;
                        this.m_project.SetSelectedFolder(this.m_sOutputFolder);
                    }
                    else
                    {
                        // On rejection, neither the field nor the stored folder changes, and the
                        // user sees a localised message.
                        string sInvalidFolder = Lang._("AudioRecorder.Dialogs.CommonPanel.InvalidTargetFolder.Text", "'%OUTPUTFOLDER%' is not a valid output folder. Please select a different output folder.");
                        sInvalidFolder = sInvalidFolder.Replace("%OUTPUTFOLDER%", value);
                        string sCaption = Lang._("AudioRecorder.Messages.Information.Caption", "Information");
                        AudioRecorderMessageBox.ShowMessage(AppInfo.MainWindow, sCaption, sInvalidFolder, false);
                    }

					// Raised on both branches. After a rejection, the binding re-reads the getter,
					// which rebuilds the path from the stored folder and so reverts the shown
					// text.
					this.OnPropertyChanged("SelectedOutputFolder");                    
				}
			}
		}
		
		private void OpenfolderBtn_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();

			dlg.Description = Lang._("AudioRecorder.Dialogs.CommonPanel.Description", "Please select the output folder.");
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				string sFolder = dlg.SelectedPath;
				// A trailing backslash is appended before the value goes through the setter's
				// folder check.
				SelectedOutputFolder = sFolder +@"\";
			}
			// The dialog is disposed whatever the user chose.
			dlg.Dispose();
		}

        private void SortListBoxCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Each click writes straight to the shared properties, which also seeded the checkbox
            // in the constructor.
            AppInfo.PropertiesInfo.IsSortLibrary = (bool)this.SortListBoxCheckBox.IsChecked;
        }
	}
}
