/*
 * Code-behind for the recorder's main window. It wires the recordings list, the normal and editor
 * players, recording start and stop with a delayed watchdog timer, the settings panels, the cut
 * editor, compact mode, shortcuts and problem reports. Most shared state lives in static AppInfo
 * fields: IsRecord, IsEditMode, MusicInfo.SelectedRecordTrack and PropertiesInfo. Handlers here
 * both read and set these fields, so the order of those assignments matters. The constructor
 * subscribes the lifecycle events. ContentRendered queues a one-time startup check and prepares
 * the players, Loaded restores the saved geometry and loads files, and Closing stores state and
 * releases the players.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using AudioRecorderFree.Classes;
using AudioRecorderFree.Classes.Worker;
using AudioRecorderFree.Controls;
using AudioRecorderFree.Dialogs;
using Ash_Inet;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Peru;
using System.Windows.Media;
using Adav2.Interop;
using Ash_Lang2;
using Ash_Lang2.Interop;
using MusicStudio.Interop;

namespace AudioRecorderFree
{
	public partial class MainWindow : ChromelessShortCutWindow
	{
		/// <summary>
		/// Class-wide logger. The handlers below catch exceptions and write them here instead of
		/// rethrowing them.
		/// </summary>
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		#region Member Variable
		/// <summary>
		/// Set when playback was paused with the start/pause button. While it is true, pressing
		/// play again does not reassign the selected track to the players.
		/// </summary>
		private bool m_bIsPause = false;
		/// <summary>
		/// Makes sure the body of the startup action queued in MainWindow_ContentRendered runs at
		/// most once for this window.
		/// </summary>
		private bool m_bShownHandled = false;
		/// <summary>
		/// Created in the queued startup action. AshInetInteropWindow returns it, so it is null
		/// until that action has run.
		/// </summary>
		private WindowInteropHelper	m_ashInetWindowInteropHelper;
		/// <summary>
		/// The selected settings menu item and its panel, kept as a pair by ChangeMenuPanel. Both
		/// are null until settings are first opened.
		/// </summary>
		private AudioRecorderFree.Controls.SettingsMenuItem m_pSelectedMenuItem; 
		private AudioRecorderFree.Dialogs.BaseSettingsPanel m_pSelectedSettingsPanel; 
		private bool	m_bIsSettings = false; 							// if true settings view will show
		private DispatcherTimer m_recordViewTimer;						// time recording activity	
		/// <summary>
		/// storeWindowPosition reads this flag so that it saves the normal geometry rather than the
		/// 350 x 200 compact size.
		/// </summary>
		private bool m_bIsCompactMode = false;							// if main window is in compact mode		

		/// <summary>
		/// The window geometry captured by SwitchToCompactMode_Click. SwitchToMain_Click restores
		/// it, and storeWindowPosition saves it while the window is compact.
		/// </summary>
		private double m_fNormalHeight;
		private double m_fNormalWidth;
		private double m_fNormalTop;
		private double m_fNormalLeft;
		private double m_fNormalMinHeight;
		private double m_fNormalMinWidth;    
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// InitializeComponent must run first, because every named control used below is created by
		/// it.
		/// </summary>
		public MainWindow()
		{
			this.InitializeComponent();

			this.Title = Codeman.ApplicationName;
			// Stored globally so that message boxes in this class can use AppInfo.MainWindow as
			// their owner.
			AppInfo.MainWindow = this;
			Init(); // ChromelessShortCutWindow

			ContentRendered += MainWindow_ContentRendered;
			Loaded += MainWindow_Loaded;
			Closing += MainWindow_Closing;

			// Each settings menu label gets its localized text. The panels then copy it, so the
			// title shown by ChangeMenuPanel matches the menu entry.
			CommonLabel.MenuLabel = Lang._("AudioRecorder.MainWindow.SettingsMenu.Common", "Common");
			InputLabel.MenuLabel = Lang._("AudioRecorder.MainWindow.SettingsMenu.Input", "Input");
			OutputLabel.MenuLabel = Lang._("AudioRecorder.MainWindow.SettingsMenu.Output", "Output");
			ServiceLabel.MenuLabel = Lang._("AudioRecorder.MainWindow.SettingsMenu.Service", "Service");

			// ChangeMenuPanel passes a panel's MenuName to TitleControl as the heading, so each
			// name must equal the text of its menu label.
			CommonPanel.MenuName = CommonLabel.MenuLabel;
			InputPanel.MenuName = InputLabel.MenuLabel;
			OutputPanel.MenuName = OutputLabel.MenuLabel;
			ServicePanel.MenuName = ServiceLabel.MenuLabel;

			PlayerStartPauseButton.PlayToolTip = Lang._("AudioRecorder.MainWindow.Player.Play", "Play");
			PlayerStartPauseButton.PauseToolTip = Lang._("AudioRecorder.MainWindow.Player.Pause", "Pause");
			

		}

		~MainWindow()
		{
			ContentRendered -= MainWindow_ContentRendered;
			Closing -= MainWindow_Closing;
		}
		#endregion

		#region EventHandlers
		/// <summary>
		/// Does two things. It queues the startup check with BeginInvoke, so that check runs after
		/// this handler returns and after the list binding and player setup below. It then binds
		/// the list and resets both players right away.
		/// </summary>
		private void MainWindow_ContentRendered(object sender, EventArgs e)
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				// From this point on AshInetInteropWindow is non-null, even if OnWindowShown
				// fails.
				m_ashInetWindowInteropHelper = new WindowInteropHelper(this);
				if (!m_bShownHandled)
				{
					m_bShownHandled = true;
					// A false result closes the window and skips the logging setup, the message
					// count and the checks below.
					if (!MusicStudio.Interop.MusicStudio.OnWindowShown(this))
					{
						Close();
						return;
					}
					else
					{
						// The log folder override is assigned before InitializeLogManager is
						// called, so the manager is set up with that path.
						AshApplication app = (AshApplication)Application.Current;
						app.LogFolderOverridePath = AshInetManager.GetLogPath();
						app.InitializeLogManager();
					}

					// Builds one message-type entry per index. For example, a count of 3 asks for
					// the types at 0, 1 and 2. The same count is also shown as a badge on the
					// Service menu label.
					int count = AshInetManager.GetInAppMessageCount();
					AppInfo.InAppMessages = createInAppMessageList(count);
					AppInfo.InAppMessageCount = count;
					SetInAppMessageCount(AppInfo.InAppMessageCount);

					// EnsureHandle returns the native window handle and creates it if needed. If
					// the checks fail, the window closes.
					if (!AshInetManager.StartAllChecks(this.AshInetInteropWindow.EnsureHandle()))
					{
						this.Close();
					}
				}
			}));

			// The list box shows the shared RecordingTracks collection, so adding or deleting
			// files through AppInfo.MusicInfo is what updates the list.
			MediathekListBox.DataContext = AppInfo.MusicInfo.RecordingTracks;
			MediathekListBox.ItemsSource = AppInfo.MusicInfo.RecordingTracks;
			MainToolPanel.Visibility = Visibility.Visible;
			EditorToolPanel.Visibility = Visibility.Collapsed;

			// The main player starts empty: no source, no tracklist navigation, and both the
			// play/pause control and the title/album display hidden.
			Player.AudioSource = null;
			Player.DoAllowTracklistNavigation = false;
			Player.SetPlayPauseVisibility(false);
			Player.SetTitleAndAlbumVisibility(false);
			Player.SetTitleAndAlbum(null, null);
			Player.PlayPauseChanged += Player_PlayPauseChanged;
			// A small nonzero duration. The same value is set when the list selection is cleared.
			Player.PlayerProperties.Duration = 0.1;

			EditorPlayer.AudioSource = null;
			EditorPlayer.DoAllowTracklistNavigation = false;
			EditorPlayer.SetPlayPauseVisibility(false);
			EditorPlayer.SetTitleAndAlbumVisibility(false);
			EditorPlayer.SetTitleAndAlbum(null, null);
			// Both players report to the same handler, so the shared start/pause button follows
			// whichever player is currently playing.
			EditorPlayer.PlayPauseChanged += Player_PlayPauseChanged;

			// Enables play and stop only if a track is already selected.
			UpdatePlayerControls();

			TitleControl.SaveRenameTrack += TitleControl_SaveRenameTrack;
			DeviceSwitchControl.DeviceSwitchChanged += DeviceSwitchControl_DeviceSwitchChanged;

		}

		/// <summary>
		/// Acts only when the value really changes. It then stores the loopback flag and refreshes
		/// the input settings panel, so repeated events with the same value are ignored.
		/// </summary>
		private void DeviceSwitchControl_DeviceSwitchChanged(bool isLoopBack)
		{
			if (AppInfo.PropertiesInfo.IsLoopBack != isLoopBack)
			{
				AppInfo.PropertiesInfo.IsLoopBack = isLoopBack;
				this.InputPanel.UpdateControls();
			}
		}

		/// <summary>
		/// Restores the saved geometry. The current size and position serve as defaults when
		/// nothing is stored. Sizes are clamped to be non-negative and then raised to the minimum
		/// size. For example, a stored width of -5 with MinWidth 600 becomes 0 and then 600. After
		/// correctWindowCoordinates they are clamped to non-negative again.
		/// </summary>
		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			bool bIsMaximized = AppInfo.ValueStore.LoadBool(Constants.Registry_MainWindowMaximized, false);
			int x = AppInfo.ValueStore.LoadInt(Constants.Registry_MainWindowX, (int) this.Left);
			int y = AppInfo.ValueStore.LoadInt(Constants.Registry_MainWindowY, (int) this.Top);
			int height = System.Math.Max(0, AppInfo.ValueStore.LoadInt(Constants.Registry_MainWindowHeight, (int) this.Height));
			int width = System.Math.Max(0, AppInfo.ValueStore.LoadInt(Constants.Registry_MainWindowWidth, (int)this.Width));
			width = System.Math.Max(width, (int) this.MinWidth);
			height = System.Math.Max(height, (int) this.MinHeight);

			correctWindowCoordinates(ref x, ref y, ref width, ref height, true);
			width = System.Math.Max(0, width);
			height = System.Math.Max(0, height);
			this.Top = y;
			this.Left = x;
			this.Width = width;
			this.Height = height;

			log.Info("Window hight x width: " + this.Height + " x " + this.Width);
			log.Info("Window top x left: " + this.Top + " x " + this.Left);

			// AppMaxMin_Click toggles the state, so this maximizes only because the window is not
			// maximized at this point. It also swaps the maximize and restore buttons.
			if (bIsMaximized)
			{
				this.AppMaxMin_Click(null, null);
			}

			// Vorhandene Dateien in den Benutzerordner laden und darstellen
			AppInfo.LoadFilesFromRoot();

			// Geräteverbindung prüfen		
			AppInfo.PropertiesInfo.CheckInputDevices();        

			// The compact-mode timer display binds to PropertiesInfo.
			this.CmRecTimer.DataContext = AppInfo.PropertiesInfo;

			HandleAddShortCuts();
		}

		/// <summary>
		/// Saves position and properties first, then stops any recording and releases both players.
		/// Each player's source is cleared while holding AppInfo.PlayerLock. Afterwards the
		/// watchdog timer stops and the shared state is cleaned up. Any exception is logged, and
		/// the close is not cancelled.
		/// </summary>
		private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				this.m_pSelectedMenuItem = null;
				this.storeWindowPosition();
				AppInfo.PropertiesInfo.StoreCustomProperties();
				this.HandleRecordStopButtonClicked();
				Player.ReleasePlayer();
				lock (AppInfo.PlayerLock)
				{
					Player.AudioSource = null;
				}

				EditorPlayer.ReleasePlayer();
				lock (AppInfo.PlayerLock)
				{
					EditorPlayer.AudioSource = null;
				}

				if (this.m_recordViewTimer != null)
				{
					this.m_recordViewTimer.Stop();
				}
				this.m_recordViewTimer = null;

				AppInfo.MusicInfo.CleanUp();
				AppInfo.PropertiesInfo.CleanUp();

				this.RemoveAllShortCuts();
				
			}
			catch (Exception oException)
			{
				log.Exception(oException);
			}
		}

		/// <summary>
		/// The command strings registered here must match the ones compared in doExecuteShortCut.
		/// </summary>
		private void HandleAddShortCuts()
		{
			AddShortCut(new KeyGesture(Key.F1), "Help");
			AddShortCut(new KeyGesture(Key.Delete), "Entf");
			log.Info("HandleAddShortCuts");
		}

		/// <summary>
		/// Returns true when it handles a command. It returns false for unknown commands, and for
		/// Delete when no track is selected.
		/// </summary>
		protected override bool doExecuteShortCut(string sCommand)
		{
			if (sCommand == "Help")
			{
				ShowHelp();
				return true;
			}
			if (sCommand == "Entf" && AppInfo.MusicInfo.SelectedRecordTrack != null)
			{
				this.DeleteItem_Click(null, null);
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// The maximized flag is always stored. Size and position are stored only for a
		/// non-maximized window, so the last normal geometry survives a maximized session. Values
		/// are truncated to int, and sizes are clamped at 0; for example, a height of 812.6 is
		/// stored as 812.
		/// </summary>
		public void storeWindowPosition()
		{
			AppInfo.ValueStore.StoreBool(Constants.Registry_MainWindowMaximized, this.Maximized);

			if (this.Maximized == false)
			{

				double height = this.Height;
				double width = this.Width;
				double top = this.Top;
				double left = this.Left;

				// In compact mode the normal geometry saved before shrinking is stored instead, so
				// the next start opens at full size.
				if (m_bIsCompactMode)
				{
					height = m_fNormalHeight;
					width = m_fNormalWidth;
					top = m_fNormalTop;
					left = m_fNormalLeft;
				}
				AppInfo.ValueStore.StoreInt(Constants.Registry_MainWindowY, (int) top);
				AppInfo.ValueStore.StoreInt(Constants.Registry_MainWindowX, (int) left);
				AppInfo.ValueStore.StoreInt(Constants.Registry_MainWindowHeight, System.Math.Max(0,(int)height));
				AppInfo.ValueStore.StoreInt(Constants.Registry_MainWindowWidth, System.Math.Max(0, (int)width));
			}
		}

		public void SetInAppMessageCount(int count)
		{
			this.ServiceLabel.InAppMessageCount = count;
		}

		/// <summary>
		/// File watchers are turned off during the move. Both try blocks catch their exceptions, so
		/// the watchers are always turned back on at the end.
		/// </summary>
		private void TitleControl_SaveRenameTrack()
		{
			AppInfo.MusicInfo.DisableWatchers();

			try
			{
				MusicTrack selectedTrack = AppInfo.MusicInfo.SelectedRecordTrack;
				if (selectedTrack != null)
				{
					PropertiesInfo properties = AppInfo.PropertiesInfo;

					Peru.Uri newName = null;
					try
					{
						// If name generation throws, newName stays null and the file is not moved.
						newName = FilenameGenerator.Generate(properties.SelectedFolder, selectedTrack.Filename, false);
					}
					catch (Exception oException)
					{
						log.Exception(oException);
						newName = null;
					}
					if (newName != null)
					{
						Peru.System.MoveFile(selectedTrack.SourceURI, newName, true);
						log.Info("Rename Track - Done");
						// SourceURI is updated only after MoveFile returns, and then the selected
						// track is refreshed through UpdateSelectedTrack.
						selectedTrack.SourceURI = newName;

						AppInfo.MusicInfo.UpdateSelectedTrack();
					}
				}
			}
			catch (Exception oException)
			{
				log.Exception(oException);
			}
			
			AppInfo.MusicInfo.EnableWatchers();
		}

		/// <summary>
		/// Keeps the shared start/pause toggle in step with the player's own play/pause state.
		/// </summary>
		private void Player_PlayPauseChanged(bool isPlay)
		{
			this.PlayerStartPauseButton.IsChecked = isPlay;
		}


		#endregion

		#region TopButtons
		/// <summary>
		/// Closing is refused while a recording is running. The user is asked to stop it first.
		/// </summary>
		private void AppExit_Click(object sender, System.EventArgs e)
		{
			if (AppInfo.IsRecord)
			{
				ShowStopRecordingMessage();
				return;
			}

			this.Close();
		}

		private void AppMinimize_Click(object sender, System.EventArgs e)
		{
			this.Minimized = true;
		}

		/// <summary>
		/// Toggles the maximized state. Exactly one of the maximize and restore buttons stays
		/// visible, matching the new state.
		/// </summary>
		private void AppMaxMin_Click(object sender, System.EventArgs e)
		{
			this.Maximized = !this.Maximized;

			if (this.Maximized == false)
			{

				AppMaximize.Visibility = Visibility.Visible;
				AppMaxMin.Visibility = Visibility.Collapsed;
			}
			else
			{

				AppMaximize.Visibility = Visibility.Collapsed;
				AppMaxMin.Visibility = Visibility.Visible;
			}
		}
		/// <summary>
		/// The menu is built on the first click and then reused. Later clicks only open it.
		/// </summary>
		private void PelmerelButton_Click(object sender, EventArgs e)
		{
			if (PelmerelButton.ContextMenu == null)
			{
				ContextMenu ashchampooMenu = new ContextMenu();
				AshInetHelper.CreateAshInetMenu(ashchampooMenu, Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENUTYPE_PELMEREL);
				PelmerelButton.ContextMenu = ashchampooMenu;
			}
			PelmerelButton.ContextMenu.IsOpen = true;
		}

		/// <summary>
		/// Built once, with the Help item first, then the AshInet help entries with separators,
		/// then About. Later clicks reopen the same menu.
		/// </summary>
		private void HelpButton_Click(object sender, System.EventArgs e)
		{
			if (HelpButton.ContextMenu == null)
			{
				ContextMenu helpMenu = new ContextMenu();
				MenuItem helpContext = new MenuItem();
				helpContext.Header = Lang._("AudioRecorder.MainWindow.Help", "Help");
				helpContext.Click += (object s1, RoutedEventArgs e1) =>
				{
					ShowHelp();
				};
				helpMenu.Items.Add(helpContext);
				if (helpMenu.Items.Count > 0)
				{
					helpMenu.Items.Add(new Separator());
				}

				AshInetHelper.CreateAshInetMenu(helpMenu, Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENUTYPE_HELP);
				if (helpMenu.Items.Count > 0)
				{
					helpMenu.Items.Add(new Separator());
				}
				helpContext = new MenuItem();
				helpContext.Header = Lang._("AudioRecorder.MainWindow.AboutDialog.Title", "About...");
				helpContext.Click += (object s2, RoutedEventArgs e2) =>
				{
					// A new About dialog is created, sized 600 x 500 and shown modally on each
					// click.
					AboutDialog aboutDialog = new AboutDialog(false);
					TitleContentControl titleContent = new TitleContentControl();
					aboutDialog.Header = titleContent;
					aboutDialog.Width = 600;
					aboutDialog.Height = 500;
					aboutDialog.Title = Lang._("AudioRecorder.MainWindow.AboutDialog.Title", "About...");
					aboutDialog.CenterOnParent(this);
					aboutDialog.ProductText = Codeman.ApplicationName + " (" + Codeman.VersionLong + ")";
					aboutDialog.ProductCopyright = Codeman.ApplicationCopyright;				
					aboutDialog.ShowDialog();
				};
				helpMenu.Items.Add(helpContext);
				HelpButton.ContextMenu = helpMenu;
			}
			HelpButton.ContextMenu.IsOpen = true;
		}

		/// <summary>
		/// Later checks override earlier ones, so settings takes priority over the editor, and the
		/// editor over the main view.
		/// </summary>
		private void ShowHelp()
		{
			String helpTopic = Constants.HelpTopic_MainGUI;
			if (AppInfo.IsEditMode)
			{
				helpTopic = Constants.HelpTopic_Editor;
			}
			if (m_bIsSettings)
			{
				helpTopic = Constants.HelpTopic_Settings;
			}
			MusicStudio.Interop.MusicStudio.ShowHelp(helpTopic);
		}

		/// <summary>
		/// The chosen language ID is sent to AshInetManager and stored only when the dialog returns
		/// true. A cancelled dialog changes nothing.
		/// </summary>
		private void LanguageButton_Click(object sender, System.EventArgs e)
		{
			LanguageDialog dlg = new LanguageDialog("AudioRecorderCS", "", "");
			TitleContentControl titleLangDlg = new TitleContentControl();
			dlg.Header = titleLangDlg;
			dlg.Title = Lang._("AudioRecorder.MainWindow.LanguageDialog.Title", "Select language...");
			dlg.CenterOnParent(this);
			if (dlg.HandleShowModal())
			{
				string fullID = AshLangManager.CurrentLanguage.FullID;
				AshInetManager.SetProductLang(fullID);
				AppInfo.ValueStore.StoreString(Constants.Registry_LanguageId, fullID);
			}
		}
		#endregion

		#region cut-editor top buttons
		/// <summary>
		/// The cut editor opens only when a recording is selected; otherwise the user gets a
		/// message.
		/// </summary>
		private void CutEditorButton_Click(object sender, System.EventArgs e)
		{
			if (AppInfo.MusicInfo.SelectedRecordTrack == null)
			{
				String message = Lang._("AudioRecorder.MainWindow.NotSelect.Message", "No record selected. Please select a record.");
				String caption = Lang._("AudioRecorder.Messages.Information.Caption", "Information");
				AudioRecorderMessageBox.ShowMessage(AppInfo.MainWindow, caption, message);
			}
			else
			{
				UpdateToolControls(true);
			}
			
			
		}

		/// <summary>
		/// Blocked while recording. The first time, it opens the Common panel. Later it reopens the
		/// panel that was last selected.
		/// </summary>
		private void SettingsButton_Click(object sender, System.EventArgs e)
		{
			if (AppInfo.IsRecord)
			{
				ShowStopRecordingMessage();
				return;
			}
			if (m_pSelectedMenuItem == null || m_pSelectedSettingsPanel == null)
			{
				CommonLabel_ItemClicked();
			}
			else
			{
				var toBeChangedMenuItem = m_pSelectedMenuItem;
				var toBeChangedPanel = m_pSelectedSettingsPanel;
				// ChangeMenuPanel returns early when given the item already selected. Clearing the
				// selection first forces the last panel to be shown again and its title to be set.
				ChangeMenuPanel(null, "", null);
				ChangeMenuPanel(toBeChangedPanel, toBeChangedPanel.MenuName, toBeChangedMenuItem);
			}
			SettingsControlsUpdate(true);
		}

		/// <summary>
		/// In normal mode the record toggle's new checked state decides what happens: checked while
		/// idle starts recording, any other state stops it. In compact mode the compact button
		/// decides, the timer is shown or hidden, and its state is copied back to RecordButton.
		/// </summary>
		private void RecordStopButton_Click(object sender, RoutedEventArgs e)
		{
			if (AppInfo.PropertiesInfo.AudioInDevice == null || AppInfo.PropertiesInfo.AudioInDevice.Name.Length == 0)
			{
				AppInfo.MainWindow.ShowNoDevicesFoundMessage();
				return;
			}
			// Marked as handled only after the device check has passed.
			e.Handled = true;
			if (!m_bIsCompactMode)
			{
				if ((RecordButton.IsChecked == true) && !AppInfo.IsRecord)
				{
					HandleRecordButtonClicked();
				}
				else
				{
					HandleRecordStopButtonClicked();
				}
			}
			else
			{
				if ((CmRecordButton.IsChecked == true) && !AppInfo.IsRecord)
				{
					HandleRecordButtonClicked();
					CmRecTimer.Visibility = Visibility.Visible;
				}
				else
				{
					HandleRecordStopButtonClicked();
					CmRecTimer.Visibility = Visibility.Hidden;
				}
				RecordButton.IsChecked = CmRecordButton.IsChecked.Value;
			}
		}

		/// <summary>
		/// Checks in order that there is an input device and a non-empty filename without invalid
		/// characters. If the device is already recording, this toggles pause instead of starting a
		/// new recording.
		/// </summary>
		public void HandleRecordButtonClicked()
		{
			if (AppInfo.PropertiesInfo.AudioInDevice == null)
			{
				String message = Lang._("AudioRecorder.MainWindow.NoAudioInDevice.Message", "No input device selected. Please select an input device.");
				String caption = Lang._("AudioRecorder.Messages.Information.Caption", "Information");
				AudioRecorderMessageBox.ShowMessage(AppInfo.MainWindow, caption, message);
				RecordButton.IsChecked = false;
				return;
			}
			

			PropertiesInfo properties = AppInfo.PropertiesInfo;

			if (properties == null)
				return;

			if (AppInfo.PropertiesInfo.AudioInDevice.IsRecording)
			{
				AppInfo.PropertiesInfo.AudioInDevice.TogglePauseRecording();
				return;
			}

			String filename = properties.Filename;

			if (filename == null || filename.Length == 0)
			{
				AudioRecorderMessageBox.ShowMessage(
					AppInfo.MainWindow,
					Lang._("AudioRecorder.Messages.Information.Caption", "Information"),
					Lang._("AudioRecorder.Pages.OutputPage.Message.FilenameMissing.text",
					       "Please enter a filename.")
					);
				return;
			}

			// If replacing invalid characters with "_" changes the name, then the name contained
			// some. For example, "a:b" would become "a_b" and is rejected.
			if (Peru.System.FixInvalidCharsInPath(filename, "_", false) != filename)
			{
				AudioRecorderMessageBox.ShowMessage(
					AppInfo.MainWindow,
					Lang._("AudioRecorder.Messages.Information.Caption", "Information"),
					Lang._("AudioRecorder.Pages.OutputPage.Message.FilenameWithInvalidCharacters.text",
					       "The filename cannot contain any of the following characters:\n < > : \" \\ / | ? *")
					);
				return;
			}

			// Player stoppen
			Player.ReleasePlayer();

			if (RecordButton.IsChecked != true)
			{
				RecordButton.IsChecked = true;
			}

			// The interface switches to recording before the asynchronous start. If
			// StartRecordingAsync returns false, each of these steps is undone.
			Animation.RecordStart();
			AppInfo.IsRecord = true;
			this.UpdateInRecordingUsability();

			this.StartRecordViewer();
			if (!AppInfo.PropertiesInfo.AudioInDevice.StartRecordingAsync(this.AudioInDevice_OnRecordingError))
			{
				this.RecordButton.IsChecked = false;
				AppInfo.IsRecord = false;
				Animation.RecordStop();
				this.EndRecordViewer();
				this.UpdateInRecordingUsability();
			}
		}

		/// <summary>
		/// Does nothing unless the device is recording, so Closing can call it unconditionally.
		/// </summary>
		public void HandleRecordStopButtonClicked()
		{
			if (AppInfo.PropertiesInfo.AudioInDevice != null && AppInfo.PropertiesInfo.AudioInDevice.IsRecording)
			{
				AppInfo.PropertiesInfo.AudioInDevice.StopRecording(false);
				AppInfo.IsRecord = false;
				Animation.RecordStop();
				this.EndRecordViewer();
				this.UpdateInRecordingUsability();
				if (RecordButton.IsChecked != false)
				{
					RecordButton.IsChecked = false;
				}
			}
		}

		/// <summary>
		/// Runs its work through the application dispatcher, so it may be raised from a thread
		/// other than the UI thread. Invoke blocks that caller until the action, including the
		/// message box call, has returned.
		/// </summary>
		private void AudioInDevice_OnRecordingError(object sender, string sErrorType, string sLocalizedErrorMessage)
		{
			System.Windows.Application.Current.Dispatcher.Invoke (new Action (
				() =>
				{
					EndRecordViewer();
					AudioRecorderMessageBox.ShowMessage(AppInfo.MainWindow, Lang._("AudioRecorder.Messages.Information.Caption", "Information"), sLocalizedErrorMessage);
					AppInfo.IsRecord = false;
					Animation.RecordStop();
					this.RecordButton.IsChecked = false;
					this.UpdateInRecordingUsability();
				}));
		}


		#region record view
		/// <summary>
		/// Any running watchdog is stopped first. A one-shot 2-second delay then creates the
		/// 1-second watchdog, so the first check comes about 3 seconds after recording starts.
		/// </summary>
		private void StartRecordViewer()
		{
			// Timer for Recordview
			if (m_recordViewTimer != null)
			{
				m_recordViewTimer.Stop();
				m_recordViewTimer = null;
			}
			DispatcherTimer delayTimer = new DispatcherTimer();
			delayTimer.Interval = TimeSpan.FromSeconds(2);
			delayTimer.Start();
			// The delay timer stops itself in its first tick, so it creates exactly one watchdog
			// timer.
			delayTimer.Tick += (object sender, EventArgs args) =>
			{
				this.m_recordViewTimer = new DispatcherTimer();
				this.m_recordViewTimer.Interval = TimeSpan.FromSeconds(1);
				this.m_recordViewTimer.Tick += this.m_recordViewTimer_Tick;
				this.m_recordViewTimer.Start();
				delayTimer.Stop();
				delayTimer = null;
			};
		}

		/// <summary>
		/// Stops and drops the watchdog. A new one is made only by StartRecordViewer.
		/// </summary>
		private void EndRecordViewer()
		{
			if (this.m_recordViewTimer != null)
			{
				this.m_recordViewTimer.Stop();
			}
			this.m_recordViewTimer = null;

		}

		/// <summary>
		/// Checks once per tick whether the device is recording but still waiting for data.
		/// Loopback recording and a missing device are not checked.
		/// </summary>
		private void m_recordViewTimer_Tick(object sender, System.EventArgs e)
		{
			if (AppInfo.PropertiesInfo.AudioInDevice == null ||
				AppInfo.PropertiesInfo.IsLoopBack)
			{
				return;
			}

			if (AppInfo.PropertiesInfo.AudioInDevice.IsWaitingForData && 
				AppInfo.PropertiesInfo.AudioInDevice.IsRecording)
			{
				String message = Lang._("AudioRecorder.AudioRecordingDevice.Error.InternalError.Text", "An error occurred while recording from device '%DEVICENAME%'. Please try a different device or API type. If this happens again, please contact our customer service for assistance.");
				message = message.Replace("%DEVICENAME%", AppInfo.PropertiesInfo.AudioInDevice.Name);
				String caption = Lang._("AudioRecorder.Messages.Information.Caption", "Information");

				// The timer waits while the message is open, so no second message opens on top of
				// it. Recording is stopped only when the message box returns true; otherwise the
				// check goes on, unless the viewer has ended or replaced this timer meanwhile.
				DispatcherTimer timer = (DispatcherTimer)sender;
				timer.Stop();
				if (AudioRecorderMessageBox.ShowMessage(AppInfo.MainWindow, caption, message))
				{
					this.HandleRecordStopButtonClicked();
				}
				else if (timer == this.m_recordViewTimer)
				{
					timer.Start();
				}
			}
		}
		#endregion

		/// <summary>
		/// Sets the start cut at the editor's current thumb position. The end button below passes
		/// false instead.
		/// </summary>
		private void StartCutPositionButton_Click(object sender, System.EventArgs e)
		{
			EditorPlayer.SetCutCurrentThumbPosition(true);
		}

		private void EndCutPositionButton_Click(object sender, System.EventArgs e)
		{
			EditorPlayer.SetCutCurrentThumbPosition(false);
		}

		#endregion

		#region player logic
		/// <summary>
		/// The toggle's new checked state chooses play or pause. A fresh start loads the selected
		/// track into both players first, while resuming after a pause does not. With no track
		/// selected, the button is unchecked again. AppInfo.IsEditMode chooses the player that
		/// acts.
		/// </summary>
		private void PlayerStartPauseButton_Click(object sender, RoutedEventArgs e)
		{
			
			e.Handled = true;

			if (Player == null || EditorPlayer == null)
				return;

			if (PlayerStartPauseButton.IsChecked == true)
			{
				if (m_bIsPause == false)
				{
					var track = AppInfo.MusicInfo.SelectedRecordTrack;
					if (track == null)
					{
						this.PlayerStartPauseButton.IsChecked = false;
						return;
					}

					Player.PlayerProperties.Track = track;
					EditorPlayer.SetTrack(track);
				}

				if (!AppInfo.IsEditMode)
				{
					Player.Play();
				}
				else
				{
					EditorPlayer.Play();
				}
				m_bIsPause = false;
			}
			else
			{
				if (!AppInfo.IsEditMode)
				{
					Player.Pause();
				}
				else
				{
					EditorPlayer.Pause();
				}

				m_bIsPause = true;
			}

		}

		/// <summary>
		/// Stops only the player that is active in the current mode and unchecks the start/pause
		/// toggle.
		/// </summary>
		private void PlayerStopButton_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			if (!AppInfo.IsEditMode)
			{
				if (Player != null)
				{
					Player.Stop();
					this.PlayerStartPauseButton.IsChecked = false;
				}
			}
			else
			{
				if (EditorPlayer != null)
				{
					EditorPlayer.Stop();
					this.PlayerStartPauseButton.IsChecked = false;
				}
			}
		}
		#endregion

		#region list events
		/// <summary>
		/// The selection is written to AppInfo and to both players, and it updates the title and
		/// the delete button. An empty selection clears all of these.
		/// </summary>
		private void MediathekListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			MusicTrack selectedItem = MediathekListBox.SelectedItem as MusicTrack;
			if (selectedItem != null)
			{
				AppInfo.MusicInfo.SelectedRecordTrack = selectedItem;
				Player.PlayerProperties.Track = selectedItem;
				EditorPlayer.SetTrack(selectedItem);
				TitleControl.UpdateTitle(selectedItem);
				DeleteItem.IsEnabled = true;
			}
			else
			{
				AppInfo.MusicInfo.SelectedRecordTrack = null;
				Player.PlayerProperties.Track = null;
				Player.PlayerProperties.Duration = 0.1; // Damit ist die CurrentDuration auch immer kleiner
				EditorPlayer.SetTrack(null);
				TitleControl.UpdateTitle(null);
				DeleteItem.IsEnabled = false;
			}
			UpdatePlayerControls();
		}

		/// <summary>
		/// Play and stop are enabled exactly when a track is selected.
		/// </summary>
		private void UpdatePlayerControls()
		{
			int buttonState = (AppInfo.MusicInfo.SelectedRecordTrack == null) ? 0 : 1;
			this.PlayerStartPauseButton.IsEnabled = buttonState != 0;
			this.PlayerStopButton.IsEnabled = buttonState != 0;
		}
		#endregion

		#region edit
		private void AbortEditorButton_Click(object sender, System.EventArgs e)
		{
			this.AbortCutEditor();
		}

		/// <summary>
		/// Stops the editor player, then switches back to the main layout and ends edit mode.
		/// </summary>
		public void AbortCutEditor()
		{
			EditorPlayer.Stop();
			UpdateToolControls(false);
		}

		/// <summary>
		/// Switches between the editor layout and the main layout and stops the player that is
		/// being hidden. It sets AppInfo.IsEditMode, which the play, help, list-click, delete and
		/// logo handlers all read. The list items are disabled while editing.
		/// </summary>
		private void UpdateToolControls(bool bShowEditor)
		{
			if (bShowEditor)
			{
				this.EditorBackground.Visibility = Visibility.Visible;
				this.MainToolPanel.Visibility = Visibility.Collapsed;
				this.EditorToolPanel.Visibility = Visibility.Visible;
				this.DeviceSwitchControl.Visibility = Visibility.Collapsed;
				this.RecordButton.Visibility = Visibility.Collapsed;
				this.NavigationControlPanel.HorizontalAlignment = HorizontalAlignment.Left;
				this.EditorControlPanel.Visibility = System.Windows.Visibility.Visible;
				
				Player.Stop();
				Player.Visibility = Visibility.Collapsed;
				EditorPlayer.SetToDefault();
				EditorPlayer.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				this.EditorBackground.Visibility = Visibility.Collapsed;
				this.MainToolPanel.Visibility = Visibility.Visible;
				this.EditorToolPanel.Visibility = Visibility.Collapsed;
				this.DeviceSwitchControl.Visibility = Visibility.Visible;
				this.RecordButton.Visibility = Visibility.Visible;
				this.NavigationControlPanel.HorizontalAlignment = HorizontalAlignment.Center;
				this.EditorControlPanel.Visibility = Visibility.Collapsed;

				EditorPlayer.Stop();
				EditorPlayer.ReleasePlayer();
				EditorPlayer.Visibility = System.Windows.Visibility.Collapsed;
				Player.Visibility = Visibility.Visible;
			}
			AppInfo.IsEditMode = bShowEditor;
			Animation.IsEnabled = !bShowEditor;
			Animation.changeMode(bShowEditor);

			MediathekListEnable(!bShowEditor);
		}

		/// <summary>
		/// Forces a layout pass first so that item containers exist. ContainerFromItem returns null
		/// for items that have no generated container, and those items are skipped.
		/// </summary>
		public void MediathekListEnable(bool enable)
		{
			System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				this.UpdateLayout();
			}));
			
			try
			{
				if (MediathekListBox.Items.Count > 0)
				{
					foreach (MusicTrack listItem in MediathekListBox.Items)
					{
						if (MediathekListBox != null)
						{
							ListBoxItem listBoxItem = MediathekListBox.ItemContainerGenerator.ContainerFromItem(listItem) as ListBoxItem;
							if (listBoxItem != null) { 
								if (enable)
								{
									listBoxItem.IsEnabled = true;
								}
								else
								{

									listBoxItem.IsEnabled = false;
								}
							}
						}
					}
				}
			}
			catch (Exception oException)
			{
				log.Exception(oException);
			}
		}

		/// <summary>
		/// While recording, every control that could change the track, the device or the window
		/// state is disabled. Only then is the switch to compact mode shown.
		/// </summary>
		private void UpdateInRecordingUsability()
		{
			bool isEnabled = !AppInfo.IsRecord;
			this.RenameButton.IsEnabled = isEnabled;
			this.CutEditorButton.IsEnabled = isEnabled;
			this.PlayerStartPauseButton.IsEnabled = isEnabled;
			this.PlayerStopButton.IsEnabled = isEnabled;
			this.TitleControl.IsEnabled = isEnabled;
			this.DeviceSwitchControl.IsEnabled = isEnabled;
			this.MediathekListBox.IsEnabled = isEnabled;
			this.OutputFolderControl.IsEnabled = isEnabled;
			this.AppMinimize.IsEnabled = isEnabled;
			this.AppMaximize.IsEnabled = isEnabled;
			this.AppMaxMin.IsEnabled = isEnabled;
			if (AppInfo.IsRecord)
			{
				this.SwitchToCompactMode.Visibility = Visibility.Visible;
			}
			else
			{
				SwitchToCompactMode.Visibility = Visibility.Collapsed;
            }
		    
		}

		/// <summary>
		/// Asks for confirmation before overwriting. The cut range comes from the editor, and the
		/// progress storyboard runs until SaveTrack_SaveTrackCompleted ends it.
		/// </summary>
		private void SaveButton_Click(object sender, System.EventArgs e)
		{
			log.Info("Save file");
			String message = Lang._("AudioRecorder.SaveTrackWorker.message", "%FILENAME% already exists.\n Do you want to overwrite it?");
			message = message.Replace("%FILENAME%", AppInfo.MusicInfo.SelectedRecordTrack.Filename);
            String caption = Lang._("AudioRecorder.SaveTrackWorker.caption", "Save");

			if (AudioRecorderMessageBox.ShowMessage(AppInfo.MainWindow, caption, message, true))
			{
				// The second argument is false here and true in SaveAsButton_Click.
				SaveEditTrack save = new SaveEditTrack(new SaveTrackWorker(), false);
				save.SaveTrackCompleted += SaveTrack_SaveTrackCompleted;
				double startPos = EditorPlayer.EditorControl.getStartCutTimestamp();
				double endPos = EditorPlayer.EditorControl.getEndCutTimestamp();

				Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
				   () =>
				   {
					   this.BeginStoryboard((System.Windows.Media.Animation.Storyboard)this.Resources["beginLengthyProgress"]);
				   }));

				save.Execute(startPos, endPos);
			}
		}

		/// <summary>
		/// Example: a start of 5.0 and an end of 12.5 give a duration of 7.5, so a copy is saved.
		/// If start equals end, nothing happens.
		/// </summary>
		private void SaveAsButton_Click(object sender, System.EventArgs e)
		{
			log.Info("Save copy file");

			SaveEditTrack save = new SaveEditTrack(new SaveTrackWorker(), true);
			save.SaveTrackCompleted += SaveTrack_SaveTrackCompleted;
			double startPos = EditorPlayer.EditorControl.getStartCutTimestamp();
			double endPos = EditorPlayer.EditorControl.getEndCutTimestamp();
			double duration = endPos - startPos;
			// A copy is saved only when the end cut lies after the start cut; only then is the
			// progress overlay shown, which the completion handler ends.
			if (duration > 0d)
			{
				Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
				() =>
				{
					this.BeginStoryboard((System.Windows.Media.Animation.Storyboard)this.Resources["beginLengthyProgress"]);
				}));

				save.Execute(startPos, endPos);
			}
		}

		/// <summary>
		/// The end storyboard is queued to the dispatcher. If the file name is not yet listed, the
		/// file is added from its parent folder. Otherwise the selected track is reloaded and given
		/// to both players again. Either way the editor then closes.
		/// </summary>
		private void SaveTrack_SaveTrackCompleted(Peru.Uri targetURI)
		{
			Dispatcher.BeginInvoke(new Action(
				() =>
				{
					this.BeginStoryboard((System.Windows.Media.Animation.Storyboard)this.Resources["endLengthyProgress"]);
				}));

			// A null target means the save failed, so there is no file to add or reload.
			if (targetURI == null)
			{
				UpdateToolControls(false);
				return;
			}
			
			String filename = Pathes.GetFileNameWithoutExtension(targetURI);
			if (AppInfo.MusicInfo.ContainsFilename(filename) == false)
			{
				List<AddFileInfo> fileList = new List<AddFileInfo>();
				fileList.Add(new AddFileInfo(targetURI));
				// The parent folder URI is disposed by the using block once AddFiles returns.
				using (Peru.Uri uri = targetURI.ParentFolderURI)
				{
					AppInfo.MusicInfo.AddFiles(uri.ToString(), fileList, false);
				}
			}
			else
			{
				AppInfo.MusicInfo.UpdateSelectedTrack();
				Player.PlayerProperties.Track = AppInfo.MusicInfo.SelectedRecordTrack;
				EditorPlayer.SetTrack(AppInfo.MusicInfo.SelectedRecordTrack);
			}

			UpdateToolControls(false);
		}

		/// <summary>
		/// For example, a value of 42 is shown as "42 %".
		/// </summary>
		public void SetProgressLabel(int progress)
		{
			this.ProgressLabel.Content = progress + " %";            
		}


		#endregion

		#region ashinet
		/// <summary>
		/// Null until the startup action in MainWindow_ContentRendered has run.
		/// </summary>
		public WindowInteropHelper AshInetInteropWindow
		{
			get { return m_ashInetWindowInteropHelper; }
		}

		/// <summary>
		/// If bClearOldLogs is set, earlier report files are cleared. Log files are added only when
		/// forced or when crash logs exist: forced adds all logs and crashes, otherwise the current
		/// log and the crashes. Then the report is sent.
		/// </summary>
		public void SendReport(bool bClearOldLogs, bool bForceAllFiles)
		{
			if (bClearOldLogs)
			{
				Ash_Inet.Ash_Inet2.ainet_ProblemReportClearFiles();
			}

			if (bForceAllFiles ||
				((App)Application.Current).HasCrashLogs())
			{
				var files = bForceAllFiles ? ((App)Application.Current).GetLogFileList_AllLogsAndAllCrashes() : ((App)Application.Current).GetLogFileList_ActualLogAndAllCrashes();
				foreach (var sLogFile in files)
				{
					Ash_Inet.Ash_Inet2.ainet_ProblemReportAddFile(sLogFile);
				}
			}

			// always add current ADAV log to the problem report:
			Peru.Uri adavLogFilePath = Peru.System.CreateTempFile("adavlog_", ".log");
			if(adavLogFilePath!=null)
			{
				// The temp file is written only when ADAV is initialized. Otherwise it is added
				// without being written here. Failures in writing or adding are ignored, so the
				// report is still sent.
				if(ADAV.IsInitialized)
				{
					string systemInfo=ADAV.SystemInfoText;
					string adavLogCopy=ADAV.LogText;
					try
					{
						using (StreamWriter adavLogWriter = new StreamWriter(Pathes.UriToNativePath(adavLogFilePath)))
						{
							adavLogWriter.WriteLine(systemInfo);
							adavLogWriter.WriteLine(adavLogCopy);
						}
					}
					catch (System.Exception)
					{
					}
				}

				try
				{
					Ash_Inet.Ash_Inet2.ainet_ProblemReportAddFile(Pathes.UriToNativePath(adavLogFilePath));
				}
				catch (System.Exception)
				{
				}
			}

			// Needs the interop helper from the startup action; before that this property is null.
			Ash_Inet.Ash_Inet2.ainet_ProblemReportSend(AshInetInteropWindow.EnsureHandle());
		}

		/// <summary>
		/// Returns the message types for indexes 0 to count - 1. A count of zero or less gives an
		/// empty list.
		/// </summary>
		private List<Ash_Inet.Ash_Inet2.InAppMessageType> createInAppMessageList(int count)
		{
			List<Ash_Inet.Ash_Inet2.InAppMessageType> list = new List<Ash_Inet.Ash_Inet2.InAppMessageType>();
			for (int i = 0; i < count; i++)
			{
				list.Add(AshInetManager.GetInAppMessageType(i));
			}

			return list;

		}
		#endregion
		#region Settings
		/// <summary>
		/// Closes the open panel and stores the properties. If the output folder changed, the files
		/// are reloaded from the new folder and the flag is reset. Then the title is restored and
		/// the main view shown, with the device switch set to match the stored loopback flag.
		/// </summary>
		private void BackToMain_Click(object sender, RoutedEventArgs e)
		{
			if (m_pSelectedSettingsPanel != null)
			{
				m_pSelectedSettingsPanel.PanelClose();
			}
			AppInfo.PropertiesInfo.StoreCustomProperties();
			if (AppInfo.IsOutputFolderChanged)
			{	    
				AppInfo.MusicInfo.AddFilesFromRootFolder(AppInfo.PropertiesInfo.GetSelectedFolder());
				AppInfo.IsOutputFolderChanged = false;
			}

			//empty title label
			var track = AppInfo.MusicInfo.SelectedRecordTrack;
			if (track == null)
			{
				TitleControl.UpdateTitle(null, "");
			}
			else
			{
				TitleControl.UpdateTitle(track); 
			}
			SettingsControlsUpdate(false);
			DeviceSwitchControl.UpdateDevice(AppInfo.PropertiesInfo.IsLoopBack);
		}

		/// <summary>
		/// Shows or hides the settings view. m_bIsSettings is read by ShowHelp and by
		/// TitleLogoImage_MouseUp.
		/// </summary>
		private void SettingsControlsUpdate(bool isSettings)
		{
			if (isSettings)
			{
				SettingsMenu.Visibility = Visibility.Visible;
				SettingsMenuPanel.Visibility = Visibility.Visible;
				MediathekPanel.Visibility = Visibility.Collapsed;
				MainTopPanel.Background = Application.Current.Resources["SettingsPanelBackground"] as System.Windows.Media.SolidColorBrush;
				Player.Stop();
				Player.Visibility = System.Windows.Visibility.Collapsed;
			}
			else
			{
				// All panels are collapsed when leaving, so reopening shows only the panel chosen
				// then.
				SettingsMenuItemsCollapsed();  // last View
				SettingsMenu.Visibility = Visibility.Collapsed;
				SettingsMenuPanel.Visibility = Visibility.Collapsed;
				MediathekPanel.Visibility = Visibility.Visible;
				Player.Visibility = System.Windows.Visibility.Visible;
				MainTopPanel.Background = Brushes.Transparent;
			}
			NavigationGrid.IsEnabled = !isSettings;
			SettingsButton.IsEnabled = !isSettings;
			RenameButton.IsEnabled = !isSettings;
			CutEditorButton.IsEnabled = !isSettings;
			m_bIsSettings = isSettings;
			
		}

		private void CommonLabel_ItemClicked()
		{
			ChangeMenuPanel(CommonPanel, CommonPanel.MenuName, CommonLabel);
		}

		private void InputLabel_ItemClicked()
		{
			ChangeMenuPanel(InputPanel, InputPanel.MenuName, InputLabel);
		}

		private void OutputLabel_ItemClicked()
		{
			ChangeMenuPanel(OutputPanel, OutputPanel.MenuName, OutputLabel);
		}

		private void ServiceLabel_ItemClicked()
		{
			ChangeMenuPanel(ServicePanel, ServicePanel.MenuName, ServiceLabel);
		}

		/// <summary>
		/// Returns at once if pMenuItem is already selected. Otherwise it deselects the old item,
		/// closes the old panel and selects the new one. Properties are stored on every switch.
		/// Passing null for the panel and item clears the selection without showing any panel.
		/// </summary>
		void ChangeMenuPanel(BaseSettingsPanel panel, string sMenuName, SettingsMenuItem pMenuItem)
		{ 
			if (this.m_pSelectedMenuItem == pMenuItem)
			{
				return;
			}

			if (this.m_pSelectedMenuItem != null)
			{
				this.m_pSelectedMenuItem.Deselect();
			}
			this.m_pSelectedMenuItem = pMenuItem;

			if(this.m_pSelectedSettingsPanel != null)
			{
				this.m_pSelectedSettingsPanel.PanelClose();
			}
			this.m_pSelectedSettingsPanel = panel;

			if (this.m_pSelectedMenuItem != null && !this.m_pSelectedMenuItem.IsSelected)
			{
				this.m_pSelectedMenuItem.Select();
			}
			
			AppInfo.PropertiesInfo.StoreCustomProperties();

			SettingsMenuItemsCollapsed();  // last View
			if (panel != null)
			{
				panel.Visibility = Visibility.Visible;
				TitleControl.UpdateTitle(null, sMenuName);
			}
			
		}

		/// <summary>
		/// Hides all four settings panels, so at most one is visible after ChangeMenuPanel.
		/// </summary>
		private void SettingsMenuItemsCollapsed()
		{
			CommonPanel.Visibility = Visibility.Collapsed;
			InputPanel.Visibility = Visibility.Collapsed;
			OutputPanel.Visibility = Visibility.Collapsed;
			ServicePanel.Visibility = Visibility.Collapsed;
		}

		#endregion
		public void ShowNoDevicesFoundMessage()
		{
			String message = Lang._("AudioRecorder.MainWindow.Message.NoDevicesFound", "No recording devices found.");
			String caption = Lang._("AudioRecorder.Messages.Information.Caption", "Information");
			AudioRecorderMessageBox.ShowMessage(AppInfo.MainWindow, caption, message);
		}

		public void ShowStopRecordingMessage()
		{
			String message = Lang._("AudioRecorder.MainWindow.Message.StopRecord", "Recording in progress. To continue, please stop recording.");
			String caption = Lang._("AudioRecorder.Messages.Information.Caption", "Information");
			AudioRecorderMessageBox.ShowMessage(AppInfo.MainWindow, caption, message);
		}

		/// <summary>
		/// Renaming is blocked while recording and needs a selected track. The rename itself
		/// happens when TitleControl raises SaveRenameTrack.
		/// </summary>
		private void RenameButton_Click(object sender, System.EventArgs e)
		{
			if (AppInfo.IsRecord)
			{
				ShowStopRecordingMessage();
				return;
			}
			else if (AppInfo.MusicInfo.SelectedRecordTrack == null)
			{
				String message = Lang._("AudioRecorder.MainWindow.NotSelect.Message", "No record selected. Please select a record.");
				String caption = Lang._("AudioRecorder.Messages.Information.Caption", "Information");
				AudioRecorderMessageBox.ShowMessage(AppInfo.MainWindow, caption, message);
			}
			else
			{
				TitleControl.changeToEditMode();
			}
		}

		/// <summary>
		/// Runs as a preview handler. In edit mode, marking the event handled stops the list from
		/// changing its selection.
		/// </summary>
		private void MediathekListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (AppInfo.IsEditMode)
			{
				String message = Lang._("AudioRecorder.MainWindow.Mediathek.EditorActiv.Message", "Please leave the editing mode or save edited track to select another track.");
				String caption = Lang._("AudioRecorder.MainWindow.Mediathek.EditorActiv.Caption", "Unable to Select");
				AudioRecorderMessageBox.ShowMessage(AppInfo.MainWindow, caption, message);
				e.Handled = true;
			}
		}

		/// <summary>
		/// A click on the logo leaves the settings view and aborts the cut editor, whichever of
		/// them is open.
		/// </summary>
		private void TitleLogoImage_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (m_bIsSettings)
			{
				BackToMain_Click(sender, null);
			}

			if (AppInfo.IsEditMode)
			{
				AbortCutEditor();
			}
		}

		/// <summary>
		/// A mouse press anywhere outside the title control while it is in edit mode calls
		/// RenameTrack(true). As a preview handler, it runs before the clicked control's own
		/// handlers.
		/// </summary>
		private void ARMainWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{

			if (TitleControl.IsEdit == true && !TitleControl.IsMouseOver)
			{
				TitleControl.RenameTrack(true);
			}
		}

        /// <summary>
        /// Two stored values are used: whether to show the confirmation, and the remembered answer
        /// (default true). When the dialog is suppressed, the remembered answer decides. Checking
        /// the ignore box stores both values for later.
        /// </summary>
        private void DeleteItem_Click(object sender, System.EventArgs e)
        {

            Boolean doDelete = AppInfo.DoShowMessageDialog(Constants.Registry_ShowMessage_DeleteTracks_Result, true);
            if (AppInfo.DoShowMessageDialog(Constants.Registry_ShowMessage_DeleteTracks, true))
            {
                String caption = Lang._("AudioRecorder.MainWindow.Delete.Caption", "Delete Record");
                String message = Lang._("AudioRecorder.MainWindow.Delete.Message", "Permanently delete the selected file?");
                AudioRecorderMessageBox messageBox = new AudioRecorderMessageBox(AppInfo.MainWindow, true, true);
                messageBox.HandleShowModal(caption, message);
                if (messageBox.IsIgnoredChecked)
                {
                    AppInfo.SetShowMessageDialog(Constants.Registry_ShowMessage_DeleteTracks, false);
                    AppInfo.SetShowMessageDialog(Constants.Registry_ShowMessage_DeleteTracks_Result, messageBox.Result);
                }
                doDelete = messageBox.Result;
            }
            if (doDelete)
            {
                MusicTrack Item = AppInfo.MusicInfo.SelectedRecordTrack;
                if (Item != null)
                {
                    // The cut editor is closed before the selected track is deleted.
                    if (AppInfo.IsEditMode)
					{
						AbortCutEditor();
					}
                    AppInfo.MusicInfo.DeleteTrack(Item);

                }
            }
        }

		/// <summary>
		/// The title text width is recalculated each time the top panel changes size.
		/// </summary>
		private void MainTopPanel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.TitleControl.SetNewTextWidth();
		}

		public void SaveButtonUpdateUsability(bool isEnabled)
		{
			this.SaveButton.IsEnabled = isEnabled;
		}

		/// <summary>
		/// Saves the normal geometry, then shrinks the window to 350 x 200, centered over the old
		/// window. Example: Left 100 and width 1000 give 100 + 500 - 175 = 425. The minimum size is
		/// set to zero so it cannot hold the window above the compact size.
		/// </summary>
		private void SwitchToCompactMode_Click(object sender, RoutedEventArgs e)
		{
			m_bIsCompactMode = true;
			m_fNormalHeight = ActualHeight;
			m_fNormalWidth = ActualWidth;
			m_fNormalTop = Top;
			m_fNormalLeft = Left;
			m_fNormalMinHeight = MinHeight;
			m_fNormalMinWidth = MinWidth;
			Height = 200;
			Width = 350;
			MinHeight = 0;
			MinWidth = 0;
			Top = m_fNormalTop + (m_fNormalHeight / 2) -(Height / 2);
			Left = m_fNormalLeft + (m_fNormalWidth / 2) - (Width / 2);
			Resizable = false;
			// The switch is shown only while recording, so the compact record button starts out
			// checked.
			CmRecordButton.IsChecked = true;
			CmRecTimer.Visibility = Visibility.Visible;
			if (AppInfo.PropertiesInfo.AudioInDevice != null && AppInfo.PropertiesInfo.AudioInDevice.Name.Length > 0)
			{
				CmRecordDeviceName.Text = AppInfo.PropertiesInfo.AudioInDevice.Name;
			}

			CompactWindow.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Restores the saved minimum size and geometry and shows "---" again in place of the
		/// device name.
		/// </summary>
		private void SwitchToMain_Click(object sender, RoutedEventArgs e)
		{
			m_bIsCompactMode = false;
			Resizable = true;
			MinHeight = m_fNormalMinHeight;
			MinWidth = m_fNormalMinWidth;
			Top = m_fNormalTop;
			Left = m_fNormalLeft;
			Height = m_fNormalHeight;
			Width = m_fNormalWidth;
			CmRecordDeviceName.Text = "---";
			CompactWindow.Visibility = Visibility.Collapsed;
		}
	}
}
