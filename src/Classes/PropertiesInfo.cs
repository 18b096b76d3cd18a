/*
 * Gathers the machine's audio input devices into three bindable lists, one per media API
 * (MMSystem, DirectShow, WASAPI), and holds the recorder's current choices: input device, loopback
 * mode, output folder, filename, codec and media API. The constructor fills the lists.
 * LoadCustomProperties then reads saved values from AppInfo.ValueStore and picks a device, and
 * StoreCustomProperties writes them back. SelectedAudioInDevice, IsLoopBack and AudioInDevice
 * share the fields m_pSelectedDevice and m_pAudioInDevice, so the device actually used follows the
 * selection or the loopback device. CleanUp disposes the folder Uri and every device the instance
 * holds.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using AudioRecorderFree.Interfaces;
using Peru;
using Peru.Types;
using Peru.Media;

#endregion

namespace AudioRecorderFree.Classes
{
    /// <summary>
    /// Implements the codec, device and filename interfaces, plus change notification so bound UI
    /// sees device switches.
    /// </summary>
    public class PropertiesInfo : ISelectedCodec, IAudioInDevice, ISelectedFilename, INotifyPropertyChanged
    {
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Read once when the type is initialised; when true, Devices returns sample entries
        /// instead of real hardware.
        /// </summary>
        public static readonly bool IsInDesignMode = DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject());

        #region Struct & const

		/// <summary>
		/// Keeps one PropertyChangedEventArgs per property name, so repeated notifications reuse
		/// the same object.
		/// </summary>
		private readonly Dictionary<string, PropertyChangedEventArgs> _propertyChangedArgsCache = new Dictionary<string, PropertyChangedEventArgs>();
		/// <summary>
		/// Codec id used when no codec selection is stored; GetFallbackCodec also returns it.
		/// </summary>
		private readonly string FALLBACK_FILE_FORMAT = "mp3";

        #endregion

        #region Properties

		/// <summary>
		/// Each list holds the wrapped devices of one media API; Devices returns one of them
		/// depending on MediaApi.
		/// </summary>
		private ObservableCollection<AudioRecordingDevice> mmSystemDevices = new ObservableCollection<AudioRecordingDevice>();
		private ObservableCollection<AudioRecordingDevice> directShowDevices = new ObservableCollection<AudioRecordingDevice>();
		private ObservableCollection<AudioRecordingDevice> wasapiDevices = new ObservableCollection<AudioRecordingDevice>();
		/// <summary>
		/// Wraps the system default loopback device even when loopback is hidden, so IsLoopBack can
		/// still switch to it; null if the system reports none.
		/// </summary>
		private AudioRecordingDevice loopbackDevice = null;

        /// <summary>
        /// m_pSelectedDevice is the user's pick; m_pAudioInDevice is the device in use, which
        /// equals the pick unless loopback mode is on.
        /// </summary>
        private AudioRecordingDevice m_pSelectedDevice = null;
        private AudioRecordingDevice m_pAudioInDevice = null;
        private string m_sInputDeviceName = "";
        private string m_sDateFormat = "dd.MM.yyyy";
        /// <summary>
        /// Owned by this instance and disposed in CleanUp.
        /// </summary>
        private Peru.Uri m_selectedFolder = null;
        private bool m_bIsLoopBack = false;

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Construction & Destruction

		public PropertiesInfo ()
		{
			log.Info("Collecting recording devices");

			// UNKNOWN makes Devices return an empty collection until LoadCustomProperties sets a
			// real API.
			MediaApi = MediaAPI.UNKNOWN;

            // m_bIsLoopBack is still false from its initialiser here, so the stored setting alone
            // decides whether loopback devices get listed.
            bool bShowLoopBack = m_bIsLoopBack || AppInfo.ValueStore.LoadBool(
                Constants.Registry_Recording_ShowLoopBackInRecording, false);

			AudioInDevice aAudioInDevice = null;
			// Get all devices
			for(int i = 0; i < Peru.Media.System.AudioInDevices.Count; i++)
			{
				aAudioInDevice = Peru.Media.System.AudioInDevices[i];
                // The null check comes first so IsLoopBack is never read on a missing entry.
                bool bIsLoopBack = aAudioInDevice != null && aAudioInDevice.IsLoopBack;

				if(aAudioInDevice != null)
				{
                    // A loopback device found in the list is skipped unless showing loopback is
                    // enabled; any other device always passes.
                    if (!bIsLoopBack || bShowLoopBack)
                    {
                        if (aAudioInDevice.MediaAPI == MediaAPI.MMSystem)
                        {
                            logDevice(aAudioInDevice, "MMSystem");
                            mmSystemDevices.Add(new AudioRecordingDevice(aAudioInDevice));
                        }
                        else if (aAudioInDevice.MediaAPI == MediaAPI.DirectShow)
                        {
                            logDevice(aAudioInDevice, "DirectShow");
                            directShowDevices.Add(new AudioRecordingDevice(aAudioInDevice));
                        }
                        else if (aAudioInDevice.MediaAPI == MediaAPI.WASAPI)
                        {
                            logDevice(aAudioInDevice, "WASAPI");
                            wasapiDevices.Add(new AudioRecordingDevice(aAudioInDevice));
                        }
                        else
                        {
                            // Devices of any other API go into no list, so they are disposed here.
                            aAudioInDevice.Dispose();
                            aAudioInDevice = null;
                        }
                    }
				}
			}

			// Get loop back device
			aAudioInDevice = Peru.Media.System.AudioInDevices.DefaultLoopBackDevice;
			if(aAudioInDevice != null)
			{
				// Wrapped before the visibility check, so LoopBackDevice is available even when it
				// is not added to a list.
				loopbackDevice = new AudioRecordingDevice(aAudioInDevice);
                // Unlike the loop above, this adds the loopback device only when loopback is
                // shown; DirectShow is checked last here.
                if (bShowLoopBack)
                {
				    if(loopbackDevice.MediaAPI == MediaAPI.MMSystem)
				    {
					    logDevice(aAudioInDevice, "MMSystem");
					    mmSystemDevices.Add(loopbackDevice);
				    }
				    else if(loopbackDevice.MediaAPI == MediaAPI.WASAPI)
				    {
					    logDevice(aAudioInDevice, "WASAPI");
					    wasapiDevices.Add(loopbackDevice);
				    }
				    else if(loopbackDevice.MediaAPI == MediaAPI.DirectShow)
				    {
					    logDevice(aAudioInDevice, "DirectShow");
					    directShowDevices.Add(loopbackDevice);
				    }
                }
			}
			else
			{
				log.Warning("Missing loopback device!");
				loopbackDevice = null;
			}
		}

        ~PropertiesInfo()
        {
        }

		/// <summary>
		/// Disposes each held object and sets its field to null. Each list's items are disposed
		/// before the list is cleared, so bound views become empty.
		/// </summary>
		public void CleanUp ()
		{
			// delete Uri
			if(m_selectedFolder != null)
			{
				m_selectedFolder.Dispose();
			}
			m_selectedFolder = null;

			// delete SelectedDevice
			if(m_pSelectedDevice != null)
			{
				m_pSelectedDevice.Dispose();
			}
			m_pSelectedDevice = null;

			// delete LoopBackDevice
			if(loopbackDevice != null)
			{
				loopbackDevice.Dispose();
			}
			loopbackDevice = null;

			// delete AudioInDevice
			if(m_pAudioInDevice != null)
			{
				m_pAudioInDevice.Dispose();
			}
			m_pAudioInDevice = null;

			// delete Device collections
			// MMSystem
			for(int i = 0; i < mmSystemDevices.Count; i++)
			{
				mmSystemDevices[i].Dispose();
			}
			mmSystemDevices.Clear();
			// DirectShow
			for(int i = 0; i < directShowDevices.Count; i++)
			{
				directShowDevices[i].Dispose();
			}
			directShowDevices.Clear();
			// WASAPI
			for(int i = 0; i < wasapiDevices.Count; i++)
			{
				wasapiDevices[i].Dispose();
			}
			wasapiDevices.Clear();
		}

        #endregion

        #region Interface ISelectedFilename

        public string SelectedDateFormat
        {
            get { return m_sDateFormat; } set { m_sDateFormat = value; }
        }

        public string Filename
        {
            get;
            set;
        }

        #endregion

        #region Interface ISelectedOutput
        public Peru.Uri SelectedFolder
        {
            get { return m_selectedFolder; }
        }

		/// <summary>
		/// An empty string returns false before any conversion. A converted Uri that is not a
		/// folder is disposed and false is returned, so m_selectedFolder changes only when the new
		/// value is a folder.
		/// </summary>
		public bool SetSelectedFolder (string newFolderPathOrUri)
		{
			// sanity check(s)
            if (newFolderPathOrUri.Length <= 0)
            {
                return false;
            }

			Peru.Uri newFolder = Utils.PeruUriFromString(newFolderPathOrUri);
			if(!newFolder.IsFolder)
			{
				newFolder.Dispose();
				return false;
			}

			// set new folder
			m_selectedFolder = newFolder;

			return true;
		}

		/// <summary>
		/// Always true, so the result page always shows the output folder.
		/// </summary>
		public bool DisplayOutputFolderOnResultPage
		{
			get { return true; }
		}
		#endregion

		#region Interface IDevices
		/// <summary>
		/// The setter goes through AudioInDevice, which stops a running recording on the previous
		/// device. True switches to loopbackDevice (possibly null) and false switches back to the
		/// selected device.
		/// </summary>
		public bool IsLoopBack
		{
			get { return m_bIsLoopBack; }

            set
            {
                m_bIsLoopBack = value;
                if (m_bIsLoopBack)
                {
                    AudioInDevice = loopbackDevice;
                }
                else
                {
                    AudioInDevice = m_pSelectedDevice;
                }
            }
		}
		#endregion

        #region Interface ISelectedCodec

        /// <summary>
        /// LoadCustomProperties sets this to the codec whose ID matches SelectedCodecId; otherwise
        /// it keeps its previous value.
        /// </summary>
        public ICodec Codec
        {
            get;
            set;
        }

		#endregion

		#region Interface ISelectedDevice

		public ObservableCollection<AudioRecordingDevice> MMSystemDevices
		{
			get { return mmSystemDevices; }
		}

		public ObservableCollection<AudioRecordingDevice> DirectShowDevices
		{
			get { return directShowDevices; }
		}

		public ObservableCollection<AudioRecordingDevice> WASAPIDevices
		{
			get { return wasapiDevices; }
		}

		public AudioRecordingDevice LoopBackDevice
		{
			get { return loopbackDevice; }
		}

		/// <summary>
		/// Outside design mode, returns the list matching MediaApi. Any other value, such as
		/// UNKNOWN or the -1 loaded when nothing is stored, yields a fresh empty collection that is
		/// not kept, so items added to it are lost.
		/// </summary>
		public ObservableCollection<AudioRecordingDevice> Devices
		{
			get
			{
				if(IsInDesignMode)
				{
					ObservableCollection<AudioRecordingDevice> arrDevices = new ObservableCollection<AudioRecordingDevice>();
					arrDevices.Add( new AudioRecordingDevice("Audio Device 1", MediaAPI.MMSystem, AudioDeviceState.AUDIO_DEVICE_STATE_UNKNOWN));
					arrDevices.Add( new AudioRecordingDevice("Audio Device 2", MediaAPI.MMSystem, AudioDeviceState.AUDIO_DEVICE_STATE_ACTIVE));
					AudioRecordingDevice aDevice = new AudioRecordingDevice("Audio Device with very very long name", MediaAPI.WASAPI, AudioDeviceState.AUDIO_DEVICE_STATE_UNPLUGGED); 
					aDevice.IsSelected = true;
					arrDevices.Add( aDevice );
					arrDevices.Add( new AudioRecordingDevice("Audio Device 4", MediaAPI.DirectShow, AudioDeviceState.AUDIO_DEVICE_STATE_DISABLED));

					return arrDevices;
				}

				if(MediaApi == MediaAPI.MMSystem)
					return MMSystemDevices;
				else if(MediaApi == MediaAPI.WASAPI)
					return WASAPIDevices;
				else if(MediaApi == MediaAPI.DirectShow)
					return DirectShowDevices;

				return new ObservableCollection<AudioRecordingDevice>();
			}
		}

        /// <summary>
        /// Before switching, a device that is recording gets DontAddFile set and is then stopped.
        /// This happens even when the same device is assigned again.
        /// </summary>
        public AudioRecordingDevice AudioInDevice
        {
            get { return m_pAudioInDevice; }
            set
            {
                if(m_pAudioInDevice != null)
                {
                    if(m_pAudioInDevice.IsRecording)
                    {
                        m_pAudioInDevice.DontAddFile = true;
                        m_pAudioInDevice.StopRecording(true);
                    }
                }

                m_pAudioInDevice = value;
                this.OnPropertyChanged("AudioInDevice");
            }
        }

		/// <summary>
		/// Writes m_pAudioInDevice directly instead of using the AudioInDevice setter, so a running
		/// recording is not stopped. In loopback mode only the selection changes, yet both
		/// notifications are still raised.
		/// </summary>
		public AudioRecordingDevice SelectedAudioInDevice
		{
			get { return m_pSelectedDevice; }
			set
			{
				m_pSelectedDevice = value;

                if (!IsLoopBack)
                {
                    m_pAudioInDevice = m_pSelectedDevice;
                }

                this.OnPropertyChanged("SelectedAudioInDevice");
                this.OnPropertyChanged("AudioInDevice");
			}
		}

		/// <summary>
		/// Raises no change notification, although Devices depends on it.
		/// </summary>
		public MediaAPI MediaApi { get; set; }

		private void logDevice (AudioInDevice device, string apiLayer)
		{
			log.Info("[" + apiLayer + "] " + device.Name);
		}

      #endregion

	    #region Interface IKnowOutputPath

		/// <summary>
		/// Returns the selected folder as a display path for the result page.
		/// </summary>
		public string GetSelectedFolder ()
		{
			// convert Uri into string
			return Utils.PeruUriToDisplayPath(SelectedFolder, true, true);
		}

        #endregion

        #region Interface ICustomizeable

        public string GetFallbackCodec()
        {
            return FALLBACK_FILE_FORMAT;
        }
        public string SelectedCodecId { get; set; }
        #endregion


        public string SelectedInputDeviceName
        {
            get
            {
                return m_sInputDeviceName;
            }
        }

        public bool IsSortLibrary { get; set; }

		/// <summary>
		/// Order matters here. MediaApi must be loaded before Devices is enumerated, and IsLoopBack
		/// is applied last so it can redirect AudioInDevice after the selected device is settled.
		/// An empty stored filename falls back to a localized default, and invalid characters are
		/// then replaced with "_". An empty stored folder makes SetSelectedFolder return false and
		/// leaves the folder as it was.
		/// </summary>
		public void LoadCustomProperties ()
		{
			log.Info("Load Custom Properties - Load");

			string sValue = AppInfo.ValueStore.LoadString(Constants.Registry_Output_Setting_Filename, "");
            if (sValue.Length <= 0)
            {
                sValue = Lang._("AudioRecorder.Settings.DefaultFilename", "My New Record");
            }
            this.Filename = Peru.System.FixInvalidCharsInFilename(sValue, "_");

			string sSelectedFolder = AppInfo.ValueStore.LoadString(Constants.Registry_Output_Setting_OutputPath, "");
			this.SetSelectedFolder(sSelectedFolder);

            this.IsSortLibrary = AppInfo.ValueStore.LoadBool (Constants.Registry_Setting_Common_SortLibrary, true);

			// Codec
			this.SelectedCodecId = AppInfo.ValueStore.LoadString(Constants.Registry_Codec_Selected, FALLBACK_FILE_FORMAT);
			// If several codecs share the stored ID, the last one wins, because the loop does not
			// break.
			foreach(ICodec codec in CodecFactory.Codecs)
			{
				if(codec != null)
				{
					if(this.SelectedCodecId == codec.ID)
					{
						this.Codec = codec;
					}
				}
			}

            // media api
            MediaApi = (MediaAPI)AppInfo.ValueStore.LoadInt(Constants.Registry_MediaApi_Settings, -1);

            // inputDrive
            m_sInputDeviceName = AppInfo.ValueStore.LoadString(Constants.Registry_InputDevice_Settings, "");

            // Check devices and look if there is a saved one if yes select it if not the default
            // If saved device isn't found take default one from system
            foreach (AudioRecordingDevice aRecordingDevice in this.Devices)
            {
                // Names are compared only within the list for the loaded MediaApi. For example, a
                // saved WASAPI device name is not found if the stored API is MMSystem. The first
                // match wins.
                if (aRecordingDevice != null && aRecordingDevice.Name == this.SelectedInputDeviceName)
                {
                    log.Info("AudioInDevice: custom stettings");
                    this.SelectedAudioInDevice = aRecordingDevice;
                    this.AudioInDevice = this.SelectedAudioInDevice;
                    break;
                }
            }
            if (this.AudioInDevice == null)
            {
                log.Info("AudioInDevice == null");
                // When nothing matched, the system default device is wrapped and MediaApi is
                // switched to its API, so Devices then lists that API's devices.
                this.SelectedAudioInDevice = new AudioRecordingDevice(Peru.Media.System.AudioInDevices.SystemDefault);
                if (this.SelectedAudioInDevice != null)
                {
                    log.Info("AudioInDevice: default");
                    this.MediaApi = SelectedAudioInDevice.MediaAPI;
			        this.AudioInDevice = this.SelectedAudioInDevice;

                    if (SelectedAudioInDevice.Device != null)
                    {
                        // Updates the remembered name so SelectedInputDeviceName reflects the
                        // default device.
                        m_sInputDeviceName = SelectedAudioInDevice.Device.Name;
                    }
                }
            }
			this.IsLoopBack = AppInfo.ValueStore.LoadBool(Constants.Registry_IsLoopBack_Settings, false);

			log.Info("Load Custom Properties - Done");
		}

		/// <summary>
		/// Writes the values that LoadCustomProperties reads. An empty or missing folder is stored
		/// as an empty string. In loopback mode AudioInDevice is the loopback device, so its name
		/// is the one saved. A missing device name or a MediaApi of -1 leaves the earlier stored
		/// value in place.
		/// </summary>
		public void StoreCustomProperties ()
		{
            // set output path / filename
			AppInfo.ValueStore.StoreString(Constants.Registry_Output_Setting_Filename, this.Filename);

			if(this.SelectedFolder != null && !this.SelectedFolder.IsEmpty)
			{
				AppInfo.ValueStore.StoreString(Constants.Registry_Output_Setting_OutputPath, SelectedFolder.ToString());
			}
			else
			{
				AppInfo.ValueStore.StoreString(Constants.Registry_Output_Setting_OutputPath, "");
			}

            AppInfo.ValueStore.StoreBool(Constants.Registry_Setting_Common_SortLibrary, IsSortLibrary);

            // store selected input device
            if (AudioInDevice != null && AudioInDevice.Device != null)
            {
                AppInfo.ValueStore.StoreString(Constants.Registry_InputDevice_Settings, AudioInDevice.Device.Name);
            }

            // store selected media api
            if ((int)MediaApi != -1)
            {
			    AppInfo.ValueStore.StoreInt(Constants.Registry_MediaApi_Settings, (int)MediaApi);
            }

            foreach (ICodec codec in CodecFactory.Codecs)
            {
                // Each codec stores its own settings under a key built by putting its ID in place
                // of %CODECID%.
                string key = Constants.Registry_Codec_Settings.Replace("%CODECID%", codec.ID);
                codec.Store(key);
            }

			AppInfo.ValueStore.StoreString(Constants.Registry_Codec_Selected, this.SelectedCodecId);

			AppInfo.ValueStore.StoreBool(Constants.Registry_IsLoopBack_Settings, IsLoopBack);
		}

        /// <summary>
        /// Returns false only when all three lists are empty and the selected device has an empty
        /// name. SelectedAudioInDevice must be set by then, as LoadCustomProperties does. The
        /// message is queued on the UI dispatcher, so this method returns before the message
        /// appears.
        /// </summary>
        public bool CheckInputDevices()
        {
	        log.Info("mmSystemDevices.Count: " + mmSystemDevices.Count.ToString());
	        log.Info("wasapiDevices.Count: " + wasapiDevices.Count.ToString());
	        log.Info("directShowDevices.Count: " + directShowDevices.Count.ToString());
            if ((mmSystemDevices.Count < 1 &&
                wasapiDevices.Count < 1 &&
                directShowDevices.Count < 1)
                && SelectedAudioInDevice.Name.Length < 1)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)delegate()
                {
                    AppInfo.MainWindow.ShowNoDevicesFoundMessage();
                });

                return false;
            }
            return true;

        }

		#region INotifyPropertyChanged Members
        /// <summary>
        /// Copies the handler to a local before the null check, then sends the cached event args
        /// for the name, creating them the first time a name is used.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null && _propertyChangedArgsCache != null)
            {
                if (!_propertyChangedArgsCache.ContainsKey(name))
                {
                    _propertyChangedArgsCache[name] = new PropertyChangedEventArgs(name);
                }

                handler(this, _propertyChangedArgsCache[name]);
            }
        }

        #endregion
    }
}
