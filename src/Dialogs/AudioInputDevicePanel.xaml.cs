/*
 * A settings panel that lets the user record either through loopback ("what you hear") or from a
 * chosen input device under one of three media APIs (MMSystem, DirectShow, WASAPI). It reads and
 * writes the shared AppInfo.PropertiesInfo, both directly and through m_audioProject, which holds
 * that same object. On the first Loaded event it picks an API if none is stored and restores the
 * saved device by name. Only after that does the MediaApi setter write changes back and clear the
 * device. The two checkboxes act as an exclusive pair kept in step by UpdateControls, and the test
 * button and PanelClose start and stop a test recording.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using AudioRecorderFree.Interfaces;
using Ash_Lang2.Interop;
using Peru.Types;
using Peru;
using AudioRecorderFree.Classes;

namespace AudioRecorderFree.Dialogs
{
    /// <summary>
    /// Interaction logic for AudioInputDevicePanel.xaml
    /// </summary>
    public partial class AudioInputDevicePanel : BaseSettingsPanel
	{
		#region Constructors and Destructors

		public AudioInputDevicePanel()
		{
			InitializeComponent();
			
			// Set the data context on the child elements
			this.DataContext = AudioInputUserControl;
			// m_audioProject is the shared properties object seen through IAudioInDevice; later
			// code treats it as possibly null.
			m_audioProject = AppInfo.PropertiesInfo;

			// The design surface gets no Loaded handler, so no device lookup or API selection runs
			// there.
			if (!IsInDesignMode)
				this.Loaded += new RoutedEventHandler(AudioInputDevicePanel_Loaded);

			m_pIcon = Application.Current.Resources["AudioRecorder.Settings.WhatHear"] as BitmapSource;
			m_pIconInactive = Application.Current.Resources["AudioRecorder.Settings.WhatHearInactiv"] as BitmapSource;
		}
		#endregion

		void AudioInputDevicePanel_Loaded(object sender, RoutedEventArgs e)
		{
            // API selection and device restore run only once; the loopback sync below runs on
            // every Loaded.
            if (!loaded)
			{
                if (m_audioProject != null)
				{
                    MediaAPI selectedApi = AppInfo.PropertiesInfo.MediaApi;
					// -1 means no API is stored. The choice depends on the platform and on which
					// API lists devices: on XP the order is MMSystem, DirectShow, WASAPI, and
					// elsewhere WASAPI, MMSystem, DirectShow. Example: on a newer Windows with no
					// WASAPI devices but some MMSystem ones, MMSystem is chosen.
					if ((int)selectedApi == -1)
					{
						if (Peru.System.IsWinXP())
						{
							if (HasMMSystemDevices)
								selectedApi = Peru.Types.MediaAPI.MMSystem;
							else if (HasDirectShowDevices)
								selectedApi = Peru.Types.MediaAPI.DirectShow;
							else if (HasWasapiDevices)
								selectedApi = Peru.Types.MediaAPI.WASAPI;
						}
						else
						{
							if (HasWasapiDevices)
								selectedApi = Peru.Types.MediaAPI.WASAPI;
							else if (HasMMSystemDevices)
								selectedApi = Peru.Types.MediaAPI.MMSystem;
							else if (HasDirectShowDevices)
								selectedApi = Peru.Types.MediaAPI.DirectShow;
						}
					}
					// If no API has any device, the value stays -1 and the field keeps its
					// MMSystem default. Because loaded is still false, this assignment does not
					// write back or clear the device.
					if ((int)selectedApi != -1)
                        MediaApi = selectedApi;

					// Find the selected device based on the name
					foreach (AudioRecordingDevice device in Devices)
					{
						// The first device whose name equals the saved name wins; without a match,
						// SelectedDevice stays as the project holds it.
						if (device != null && device.Name == AppInfo.PropertiesInfo.SelectedInputDeviceName)
						{
							SelectedDevice = device;
							break;
						}
					}
				}

				if (SelectedDevice != null)
				{
                    // A selected device with an empty name disables testing and shows the
                    // no-devices label.
                    if (SelectedDevice.Name.Length == 0)
                    {
                        TestAudioDeviceButton.IsEnabled = false;
                        NoDevicesLabel.Visibility = Visibility.Visible;
                    }
				}
                // From here on, MediaApi changes write to the properties and reset the device.
                loaded = true;
			}
            if (AppInfo.PropertiesInfo.IsLoopBack)
            {
                LoopBackCheckBox.IsChecked = true;
                SelectDeviceCheckBox.IsChecked = false;
            }
            else
            {
                LoopBackCheckBox.IsChecked = false;
                SelectDeviceCheckBox.IsChecked = true;
            }
            UpdateControls();
		}
        private bool loaded = false;

		public MediaAPI MediaApi 
		{
			get { return m_selectedApi; }
			set 
			{ 
				// An unchanged value returns early, so no notifications are raised.
				if (m_selectedApi == value)
					return;

				m_selectedApi = value;
                if (loaded)
				{
					AppInfo.PropertiesInfo.MediaApi = value;
					// Clearing the device on an API switch keeps a device from the old API from
					// staying selected; each branch below shows the no-devices label when the new
					// API's list is empty.
					SelectedDevice = null;
					if (value == Peru.Types.MediaAPI.DirectShow)
					{
						if (!HasDirectShowDevices)
							NoDevicesLabel.Visibility = Visibility.Visible;
						else
							NoDevicesLabel.Visibility = Visibility.Hidden;
					}
					if (value == Peru.Types.MediaAPI.MMSystem)
					{
						if (!HasMMSystemDevices)
							NoDevicesLabel.Visibility = Visibility.Visible;
						else
							NoDevicesLabel.Visibility = Visibility.Hidden;
					}
					if (value == Peru.Types.MediaAPI.WASAPI)
					{
						if (!HasWasapiDevices)
							NoDevicesLabel.Visibility = Visibility.Visible;
						else
							NoDevicesLabel.Visibility = Visibility.Hidden;
					}
				}
				// The three Is*Selected flags are derived from m_selectedApi, so they are
				// re-announced with it, together with Devices.
				OnPropertyChanged("MediaApi");
				OnPropertyChanged("IsMMSystemApiSelected");
				OnPropertyChanged("IsWasapiApiSelected");
				OnPropertyChanged("IsDirectShowApiSelected");
				OnPropertyChanged("Devices");
			}
		}
        private MediaAPI m_selectedApi = MediaAPI.MMSystem;

		public bool IsMMSystemApiSelected
		{
			get { return m_selectedApi == Peru.Types.MediaAPI.MMSystem; }
			set 
			{ 
				// A false value is ignored, so unchecking one option never changes the API; only
				// the newly checked one sets it.
				if (value == true)
					MediaApi = Peru.Types.MediaAPI.MMSystem;
			}
		}

		public bool HasMMSystemDevices
		{
			get 
			{
                // In design mode MMSystem and WASAPI report devices and DirectShow reports none.
                if (IsInDesignMode)
                    return true;
				return m_audioProject != null && m_audioProject.MMSystemDevices.Count > 0;
			}
		}

		public bool IsWasapiApiSelected
		{
			get { return m_selectedApi == Peru.Types.MediaAPI.WASAPI; }
			set 
			{ 
				if (value == true)
					MediaApi = Peru.Types.MediaAPI.WASAPI;
			}
		}
		public bool HasWasapiDevices
		{
			get
			{
                if (IsInDesignMode)
                    return true;
				return m_audioProject != null && m_audioProject.WASAPIDevices.Count > 0;
			}
		}

        public bool IsDirectShowApiSelected
		{
			get { return m_selectedApi == Peru.Types.MediaAPI.DirectShow; }
			set 
			{ 
				if (value == true)
					MediaApi = Peru.Types.MediaAPI.DirectShow;
			}
		}
		public bool HasDirectShowDevices
		{
			get
			{
                if (IsInDesignMode)
                    return false;
				return m_audioProject != null && m_audioProject.DirectShowDevices.Count > 0;
			}
		}

		public System.Collections.ObjectModel.ObservableCollection<AudioRecordingDevice> Devices
		{
			get { return AppInfo.PropertiesInfo.Devices; }
		}

		public AudioRecordingDevice SelectedDevice
		{
			get 
            {
                if (IsInDesignMode)
                {
                    // In design mode a placeholder DirectShow device is returned so the layout
                    // shows a selection.
                    return new AudioRecordingDevice("Selected Recording Device", Peru.Types.MediaAPI.DirectShow, Peru.Types.AudioDeviceState.AUDIO_DEVICE_STATE_ACTIVE);
                }
                if (m_audioProject == null)
                    return null;
                return m_audioProject.SelectedAudioInDevice;
            }
			set 
			{
                // The early return compares against AudioInDevice, while the assignment goes to
                // SelectedAudioInDevice.
                if (m_audioProject == null || m_audioProject.AudioInDevice == value)
                    return;

                m_audioProject.SelectedAudioInDevice = value;
                
                if (value == null)
                {
                    // The test button is enabled exactly when a device is set.
                    TestAudioDeviceButton.IsEnabled = false;
                }
                else
                {
                    TestAudioDeviceButton.IsEnabled = true;
                }
                
                OnPropertyChanged("SelectedDevice");
                OnPropertyChanged("IsDeviceSelected");
			}
		}

		private void TestAudioDeviceButton_Click(object sender, EventArgs e)
		{
			if (m_audioProject == null || m_audioProject.AudioInDevice == null)
				return;

            // The button is disabled while the start or stop call runs and is re-enabled on every
            // path that gets that far.
            TestAudioDeviceButton.IsEnabled = false;

			// A second click on a running test stops it, with DontAddFile set before
			// StopRecording.
			if (m_audioProject.AudioInDevice.IsRecording)
			{
                m_audioProject.AudioInDevice.DontAddFile = true;
                m_audioProject.AudioInDevice.StopRecording(true);
			}
			else
			{
                if (!m_audioProject.AudioInDevice.CanRecord)
                {
                    // A device that cannot record reports its last error through the same handler
                    // that the asynchronous test gets for its own errors.
                    AudioInDevice_OnRecordingError(this, m_audioProject.AudioInDevice.LastRecordingErrorType, m_audioProject.AudioInDevice.LastLocalizedRecordingErrorMessage);
                    TestAudioDeviceButton.IsEnabled = true;
                    return;
                }
				m_audioProject.AudioInDevice.StartTestRecordingAsync(new AudioRecordingDevice.RecordingErrorHandler(AudioInDevice_OnRecordingError));
			}
            TestAudioDeviceButton.IsEnabled = true;
		}

        void AudioInDevice_OnRecordingError(object sender, string sErrorType, string sLocalizedErrorMessage)
        {
            // The error type is ignored; only the localized message is shown, under an Information
            // caption and without an abort button.
            AudioRecorderMessageBox.ShowMessage(AppInfo.MainWindow,
                Lang._("AudioRecorder.Messages.Information.Caption", "Information"),
                sLocalizedErrorMessage,
                false);
        }

        private void LoopBack_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking loopback switches to device selection, and SelectDevice_Click does the
            // reverse, so one mode is always active.
            if (LoopBackCheckBox.IsChecked == true)
            {
                AppInfo.PropertiesInfo.IsLoopBack = true;
            }
            else
                AppInfo.PropertiesInfo.IsLoopBack = false;
            UpdateControls();
        }

        private void SelectDevice_Click(object sender, RoutedEventArgs e)
        {
            if (SelectDeviceCheckBox.IsChecked == true)
            {
                AppInfo.PropertiesInfo.IsLoopBack = false;
            }
            else
                AppInfo.PropertiesInfo.IsLoopBack = true;
            UpdateControls();
        }

        public void UpdateControls()
        {
            // Loopback mode shows the active icon, then disables the device grid and dims it to
            // 0.3 opacity. Both checkboxes are set each time, so they never disagree with
            // IsLoopBack.
            if (AppInfo.PropertiesInfo.IsLoopBack)
            {
                WhatHearIcon.Source = m_pIcon;
                SelectDeviceGrid.IsEnabled = false;
                SelectDeviceGrid.Opacity = 0.3;
                SelectDeviceCheckBox.IsChecked = false;
                LoopBackCheckBox.IsChecked = true;
            }
            else
            {
                WhatHearIcon.Source = m_pIconInactive;
                SelectDeviceGrid.IsEnabled = true;
                SelectDeviceGrid.Opacity = 1;
                SelectDeviceCheckBox.IsChecked = true;
                LoopBackCheckBox.IsChecked = false;

            }
        }

        #region Validation

		/// <summary>
		/// When the panel closes, a test recording in progress is stopped with DontAddFile set, as
		/// in the test button's stop path.
		/// </summary>
		public override void PanelClose()
		{
			if (m_audioProject == null || m_audioProject.AudioInDevice == null)
				return;

			if (m_audioProject.AudioInDevice.IsRecording)
			{
				// Stop the recording without needing to wait on the event
                m_audioProject.AudioInDevice.DontAddFile = true;
                m_audioProject.AudioInDevice.StopRecording(true);
			}
		}

        #endregion // Validation
        /// <summary>
        /// Evaluated once per process from a fresh DependencyObject; every design-mode branch in
        /// the panel reads this flag.
        /// </summary>
        public static readonly bool IsInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
        private IAudioInDevice m_audioProject;
        private BitmapSource m_pIcon;
        private BitmapSource m_pIconInactive;
    }
}
