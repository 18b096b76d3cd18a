/*
 * Wraps one audio input device for a recorder UI. It exposes the device's name, API, state and
 * volume as bindable properties and runs each recording on a BackgroundWorker. StartRecordingAsync
 * or StartTestRecordingAsync pick a codec and target, then StartRecordingWorker launches the
 * worker. The worker opens the device, builds an AudioSource and, outside test mode, a
 * TrackConverter that encodes to the target file. The audio source's callbacks update the
 * position, waiting-for-data and peak-volume properties, and they read the shared
 * m_bRecordingAborted flag that StopRecording sets to end a run. The worker's finally block clears
 * m_recordingThread, which both marks a running recording and blocks a second start.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Common.Logging.Classes;
using Ash_Lang2.Interop;


using AudioRecorderFree.Interfaces;

using MusicStudio.Interop.Classes;


namespace AudioRecorderFree.Classes
{
    /// <summary>
    /// Getters that check IsInDesignMode return fixed sample values so bound views show something
    /// without a device. Property changes are announced through OnPropertyChanged with the property
    /// name as a string, so renaming a property means updating those strings too.
    /// </summary>
    public class AudioRecordingDevice : BaseBindingItem, System.IDisposable
    {
        /// <summary>
        /// Receives the error type key and the localized text built for it. The key is
        /// "Start.Recording" when the worker could not start, or the message of the exception that
        /// ended the run.
        /// </summary>
        public delegate void RecordingErrorHandler(object sender, string sErrorType, string sLocalizedErrorMessage);
        private static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();



        /// <summary>
        /// Set from the device in the device constructor, or from the argument in the name-only
        /// constructor.
        /// </summary>
        private string                                      m_sName = null;
        /// <summary>
        /// Read only when m_device is null; with a device, MediaAPI asks the device directly.
        /// </summary>
        private Peru.Types.MediaAPI                         m_api = Peru.Types.MediaAPI.UNKNOWN;
        /// <summary>
        /// Used as the State value only for instances built without a device.
        /// </summary>
        private Peru.Types.AudioDeviceState                 m_state = Peru.Types.AudioDeviceState.AUDIO_DEVICE_STATE_UNKNOWN;
        private bool                                        m_bIsSelected = false;
        private Peru.Media.AudioInDevice                    m_device = null;


        /// <summary>
        /// Shared stop flag. StopRecording sets it, and so does the CanRecord probe or a
        /// RecordingProgress handler that returns false. The worker's wait loop reads it, and the
        /// recording and encoder callbacks return its negation so the audio source and converter
        /// end the run.
        /// </summary>
        private bool                                        m_bRecordingAborted = false;
        /// <summary>
        /// True only while the CanRecord probe runs. RecordingCallbackFunc then aborts on its first
        /// call, volume updates are skipped, and both button texts show their start labels.
        /// </summary>
        private bool                                        m_bIsCanRecordTest = false;
        /// <summary>
        /// Cached probe result for CanRecord: -1 means not probed yet, 0 means failed or still
        /// probing, and 1 means the device can record.
        /// </summary>
        private int                                         m_nCanRecord = -1;
        /// <summary>
        /// Non-null from StartRecordingWorker until the worker's finally block clears it.
        /// IsRecording is derived from this, and a non-null value makes any further start fail.
        /// </summary>
        private System.ComponentModel.BackgroundWorker      m_recordingThread = null;
        private Interfaces.ICodec                           m_recordingCodec = null;
        private Peru.Uri                                    m_recordTargetFile = null;
        /// <summary>
        /// True only for test runs, which never create a target file or converter. The worker
        /// resets it to false when it finishes.
        /// </summary>
        private bool                                        m_bIsInTestMode = false;
        /// <summary>
        /// Starts true only for real recordings. The read-timeout callback sets it and the first
        /// positive position clears it.
        /// </summary>
        private bool                                        m_bIsWaitingForData = false;
        private double                                      m_fRecordLeftVolume = 0.0;
        private double                                      m_fRecordRightVolume = 0.0;
        private double                                      m_fRecordSeconds = 0.0;
        private AudioEncoder.AudioEncoderCallback           m_progressCallback = null;
        private AudioSource.RecordingCallbackHandler        m_recordingCallback = null;

        private AudioSource.RecordingReadTimeoutCallbackHandler m_recordingReadTimeoutCallback = null;
        private AudioSource.RecordingVolumeCallbackHandler      m_recordingVolumeCallback = null;
        private RecordingErrorHandler                           m_currentRecordingErrorCallback = null;



        /// <summary>
        /// Time of the last RecordSeconds update, used to throttle position updates.
        /// </summary>
        private DateTime        m_lastRecSecondsUpdateTime  = DateTime.Now;
        /// <summary>
        /// Minimum gap between RecordSeconds updates, in milliseconds.
        /// </summary>
        private readonly int    RECORD_SECONDS_UPDATE_TIMEOUT = 250;    // 1/4s
        private DateTime        m_lastRecVolumeUpdateTime = DateTime.Now;
        /// <summary>
        /// Peak-hold values for the left [0] and right [1] channel, collected between two meter
        /// updates.
        /// </summary>
        private double[]        m_volumeBuffer = new double[2];
        /// <summary>
        /// Minimum gap between meter updates, in milliseconds.
        /// </summary>
        private readonly int    VOLUME_UPDATE_TIMEOUT = 150;    // ~ 1/7s


        /// <summary>
        /// Builds an entry that carries only a name, an API and a state. With no device, CanRecord
        /// is false, every start fails and Volume reads 1.0. The callback delegates are never
        /// created here.
        /// </summary>
        public AudioRecordingDevice(string sName, Peru.Types.MediaAPI api, Peru.Types.AudioDeviceState state)
        {
            m_sName = sName;
            m_api   = api;
            m_state = state;
            IsLoopBack = false;
        }

        /// <summary>
        /// Disposes the native device first, so the following Dispose call only sets DontAddFile
        /// and runs StopRecording.
        /// </summary>
        ~AudioRecordingDevice()
        {
            if (m_device != null)       
                m_device.Dispose();
            
            m_device = null;
            Dispose();
        }

        /// <summary>
        /// Wraps a live device. A null device leaves the callback delegates null, which is harmless
        /// because StartRecordingWorker refuses to run without a device.
        /// </summary>
        public AudioRecordingDevice(Peru.Media.AudioInDevice device)
        {
            m_device = device;

            if (m_device == null)
            {
                // An empty name rather than null keeps Name usable in messages.
                m_sName = "";
            }
            else
            {
                m_sName    = device.Name;
                m_api      = device.MediaAPI;
                
                // Spaces are removed and the text is lowercased before matching. For example,
                // "Stereo Mix (Device)" becomes "stereomix(device)" and is flagged as loop-back
                // even if the device itself does not report it.
                var strTest = m_sName.Replace(" ", "").ToLower();
                IsLoopBack = device.IsLoopBack || (strTest.Contains("loopback")) || (strTest.Contains("stereomix"));
                

                // These delegates are stored in fields, so the same instances stay referenced as
                // long as this object. Each recording hands these instances to its AudioSource and
                // TrackConverter.
                m_progressCallback             = new AudioEncoder.AudioEncoderCallback(AudioConvertCallbackFunc);
                m_recordingCallback            = new AudioSource.RecordingCallbackHandler(RecordingCallbackFunc);
                m_recordingReadTimeoutCallback = new AudioSource.RecordingReadTimeoutCallbackHandler(RecordingReadTimeoutCallbackFunc);
                m_recordingVolumeCallback      = new AudioSource.RecordingVolumeCallbackHandler(RecordingVolumeCallbackFunc);
            }
        }

        /*
        #######################################################################
        #######################################################################
        #######################################################################
         *  Properties
        #######################################################################
        #######################################################################
        #######################################################################
        */

        #region Properties

        public string Name
        {
            get
            {
                return m_sName;
            }

            set
            {
                m_sName = value;
                OnPropertyChanged("Name");
            }
        }

        public Peru.Types.MediaAPI MediaAPI
        {
            get
            {
                // The live device value wins; m_api is only a fallback.
                return m_device != null ? m_device.MediaAPI : m_api;
            }
        }

        public Peru.Types.AudioDeviceState State
        {
            get
            {
                return m_device == null ? m_state : m_device.State;
            }
        }

        public double Volume
        {
            get
            {
                if (IsInDesignMode)
                    return 0.7;

                // Without a device, the volume reads 1.0 and setting it is ignored.
                return m_device == null ? 1.0 : m_device.Volume;
            }

            set
            {
                // Without a device, or when the value is unchanged, nothing is written and no
                // change is announced.
                if ((m_device == null) || (m_device.Volume == value))
                    return;

                m_device.Volume = value;
                OnPropertyChanged("Volume");
            }
        }

        public Peru.Media.AudioInDevice Device
        {
            get
            {
                return m_device;
            }
        }

        public bool IsSelected
        {
            get
            {
                return m_bIsSelected;
            }

            set
            {
                // Raises a notification only on an actual change, so repeated selection does not
                // trigger bound handlers.
                if (value != m_bIsSelected)
                {
                    m_bIsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsLoopBack
        {
            // Set only by the constructors, from the device flag or the name match.
            get; protected set;
        }


        #endregion Properties

        /*
        -----------------------------------------------------------------------
        -----------------------------------------------------------------------
            Recording Progress Methods
        -----------------------------------------------------------------------
        -----------------------------------------------------------------------
        */

        #region Recording Progress Methods

        public event Types.ProgressHandler RecordingProgress;

        /// <summary>
        /// Raised from the worker thread, and only for real (non-test) recordings, including ones
        /// that fail right after starting.
        /// </summary>
        public event EventHandler RecordingStarted;

        /// <summary>
        /// Raised from the worker's finally block for every real recording, whether it succeeded or
        /// failed.
        /// </summary>
        public event EventHandler RecordingStopped;

        /// <summary>
        /// Null means the last run had no error. It is cleared at each worker start and set to
        /// "Start.Recording" or the exception message on failure.
        /// </summary>
        public string LastRecordingErrorType { get; set; }

        /// <summary>
        /// Localized text for LastRecordingErrorType, built from the same error key.
        /// </summary>
        public string LastLocalizedRecordingErrorMessage { get; set; }
        #endregion Recording Progress Methods


        /*
        -----------------------------------------------------------------------
        -----------------------------------------------------------------------
            Record-Test Methods
        -----------------------------------------------------------------------
        -----------------------------------------------------------------------
        */

        #region Start Record-Test Methods


        public bool CanRecord
        {
            // On first use, runs a blocking probe: it starts a test recording without a callback,
            // then StopRecording(true) waits up to about 5 s for the worker to end. Because
            // StopRecording sets the abort flag at once, the test's wait loop exits immediately.
            // The probe therefore checks that a format is found, the device opens and the
            // AudioSource is built. The result is cached.
            get
            {
                if (IsInDesignMode)
                    return true;

                if (m_device == null)
                    return false;

                if (m_nCanRecord < 0)
                {
                    // Set to 0 before probing, so a read of CanRecord during the probe returns
                    // false instead of starting a second probe.
                    m_nCanRecord = 0;

                    m_bIsCanRecordTest = true;
                    LastRecordingErrorType = null;
                    StartTestRecordingAsync(null);

                    StopRecording(true);
                    m_bIsCanRecordTest = false;

                    // Success depends only on whether an error type was recorded by the time
                    // StopRecording returned.
                    if (LastRecordingErrorType == null)
                        m_nCanRecord = 1;
                }

                return m_nCanRecord > 0;
            }
        }


        /// <summary>
        /// Starts a recording that writes no file. Failures are not returned; they reach the caller
        /// only through errorCallback and the Last* properties.
        /// </summary>
        public void StartTestRecordingAsync(RecordingErrorHandler errorCallback)
        {
            var propertiesInfo = AppInfo.PropertiesInfo;

            if ((propertiesInfo != null) && (propertiesInfo.Codec != null))
            {
                // Uses the codec from the current properties when there is one, and otherwise the
                // codec found by the name "MP3".
                m_recordingCodec = propertiesInfo.Codec;
            }
            else
            {
                // Get codec by name
                m_recordingCodec = CodecFactory.FindCodecByName("MP3");
            }


            // The worker clears this callback when it finishes, so each callback serves exactly
            // one run.
            m_currentRecordingErrorCallback = errorCallback;


            m_bIsInTestMode = true;
            // With no target file, the worker skips the file checks and runs only the wait loop.
            m_recordTargetFile = null;
            DontAddFile = true;

            if (!StartRecordingWorker())
            {
                // A start failure is reported synchronously here, before this method returns.
                LastRecordingErrorType = "Start.Recording";
                string sMsg = Lang._("AudioRecorder.AudioRecordingDevice.Error.InternalError.Text", "An error occurred while recording from device '%DEVICENAME%'. Please try a different device or API type. If this happens again, please contact our customer service for assistance.");
                LastLocalizedRecordingErrorMessage = sMsg.Replace("%DEVICENAME%", Name);

                if (m_currentRecordingErrorCallback != null)
                {
                    m_currentRecordingErrorCallback(this, LastRecordingErrorType, LastLocalizedRecordingErrorMessage);
                    m_currentRecordingErrorCallback = null;
                }
            }
        }

        /// <summary>
        /// Returns false in two cases. If generating the target path throws, the exception is only
        /// logged and errorCallback is not called. If the worker cannot start, errorCallback is
        /// called. Without properties or a codec, m_recordingCodec becomes null, so
        /// StartRecordingWorker fails and the error path below runs.
        /// </summary>
        public bool StartRecordingAsync(RecordingErrorHandler errorCallback)
        {
            var propertiesInfo     = AppInfo.PropertiesInfo;
            

            if ((propertiesInfo != null) && (null != propertiesInfo.Codec))
            {
                m_bIsInTestMode = false;


                // Create new track name
                string sNewFilename = propertiesInfo.Filename + propertiesInfo.Codec.FileExtension[0];


                // Get track path (real audio)
                try
                {
                    // Builds a unique target Uri in the selected folder. The worker disposes it
                    // and resets the field when the run ends.
                    m_recordTargetFile = FilenameGenerator.Generate(propertiesInfo.SelectedFolder, sNewFilename, true);
                }
                catch (System.Exception ex)
                {
                    log.Exception(ex);
                    return false;
                }

                m_recordingCodec = propertiesInfo.Codec;
                // The worker sets this back to true at its start, and to false again only once a
                // converter exists.
                DontAddFile = false;
            }
            else
            {
                log.Warning("AudioRecordingDevice: Missing Project or codec for recording.");
                m_recordingCodec = null;
            }


            m_currentRecordingErrorCallback = errorCallback;



            // Start background worker for recording
            if (!StartRecordingWorker())
            {
                LastRecordingErrorType = "Start.Recording";
                string sMsg = Lang._("AudioRecorder.AudioRecordingDevice.Error.InternalError.Text", "An error occurred while recording from device '%DEVICENAME%'. Please try a different device or API type. If this happens again, please contact our customer service for assistance.");
                LastLocalizedRecordingErrorMessage = sMsg.Replace("%DEVICENAME%", Name);

                if (m_currentRecordingErrorCallback != null)
                {
                    m_currentRecordingErrorCallback(this, LastRecordingErrorType, LastLocalizedRecordingErrorMessage);
                    m_currentRecordingErrorCallback = null;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false without side effects when the device, its native instance or the codec is
        /// missing, or when a worker already exists. Otherwise it resets the error and abort state
        /// and starts the worker.
        /// </summary>
        private bool StartRecordingWorker()
        {

            if ((m_device == null) || (m_device.Instance == System.IntPtr.Zero) || (null == m_recordingCodec))
            {
                log.Warning(string.Format("AudioRecordingDevice: Missing base device or codec for test (Test-Mode: {0})", m_bIsInTestMode.ToString()));
                return false;
            }


            // Check if still recording
            if (m_recordingThread != null)
            {
                log.Warning(string.Format("AudioRecordingDevice: Recording already running (Test-Mode: {0})", m_bIsInTestMode.ToString()));
                return false;
            }



            // Start record in background
            LastRecordingErrorType = null;
            LastLocalizedRecordingErrorMessage = null;
            m_bRecordingAborted = false;
            // Only real recordings start in the waiting state; a test run shows no waiting
            // indicator.
            m_bIsWaitingForData = ! m_bIsInTestMode;

            m_recordingThread = new BackgroundWorker();

            if (m_recordingThread == null)
            {
                log.Warning(string.Format("AudioRecordingDevice: Could not create BackgroundWorker (Test-Mode: {0})", m_bIsInTestMode.ToString()));
                return false;
            }


            // Cancellation and progress reporting of the BackgroundWorker are unused. Runs are
            // stopped through m_bRecordingAborted, and progress is reported through property
            // changes and RecordingProgress.
            m_recordingThread.WorkerSupportsCancellation = false;
            m_recordingThread.WorkerReportsProgress = false;
            m_recordingThread.DoWork += m_recordingThread_DoWork;
            m_recordingThread.RunWorkerCompleted += m_recordingThread_RunWorkerCompleted;

            // Raised on the calling thread after m_recordingThread is set, so bindings already
            // read IsRecording as true.
            OnPropertyChanged("IsRecording");
            OnPropertyChanged("IsRecordingPaused");
            OnPropertyChanged("IsCurrentlyRecording");
            OnPropertyChanged("IsWaitingForData");
            OnPropertyChanged("RecordTestButtonText");
            OnPropertyChanged("RecordStartPauseButtonText");
            m_recordingThread.RunWorkerAsync();
            return true;
        }

        #endregion Start Record-Test Methods


        #region UI-Bindings

        /// <summary>
        /// Also true during the CanRecord probe, because the probe runs a real worker.
        /// </summary>
        public bool IsRecording
        {
            get
            {
                if (IsInDesignMode)
                    return true;

                return m_recordingThread != null;
            }
        }

        public bool IsCurrentlyRecording
        {
            get
            {
                if (IsInDesignMode)
                    return false;

                // Short-circuits on IsRecording, so m_device is only dereferenced while a worker
                // exists, and a worker can only start with a device.
                return (IsRecording) && (!m_bIsWaitingForData) && (m_device.State == Peru.Types.AudioDeviceState.RECORDING);
            }
        }

        public bool IsRecordingPaused
        {
            get
            {
                if (IsInDesignMode)
                    return true;

                // The paused state is read from the device itself; this class keeps no pause flag.
                return (IsRecording) && (m_device.State == Peru.Types.AudioDeviceState.RECORDING_PAUSED);
            }
        }

        public bool IsWaitingForData
        {
            get
            {
                if (IsInDesignMode)
                    return false;

                // A paused device never counts as waiting for data, even if the flag is still set.
                if ((m_recordingThread == null) || (m_device.State == Peru.Types.AudioDeviceState.RECORDING_PAUSED))
                    return false;

                return m_bIsWaitingForData;
            }
        }


        public string RecordTestButtonText
        {
            get
            {
                // During the CanRecord probe this still shows "Run Test", so the probe is not
                // visible in the UI.
                return IsRecording && (! m_bIsCanRecordTest) ? Lang._("AudioRecorder.AudioRecordingDevice.TestButtonText.Stop", "Stop Test") : Lang._("AudioRecorder.AudioRecordingDevice.TestButtonText.Start", "Run Test");
            }
        }

        public string RecordStartPauseButtonText
        {
            get
            {
                // Chooses one of three labels: Start when idle or probing, Continue when paused,
                // and Pause while recording.
                if (!IsRecording || (m_bIsCanRecordTest))
                    return Lang._("AudioRecorder.AudioRecordingDevice.ButtonText.Start", "Start");
                else if (IsRecordingPaused)
                    return Lang._("AudioRecorder.AudioRecordingDevice.ButtonText.Continue", "Continue");
                else
                    return Lang._("AudioRecorder.AudioRecordingDevice.ButtonText.Pause", "Pause");
            }
        }


        /// <summary>
        /// Written from the volume callback on the audio thread and reset to 0 when a run ends.
        /// </summary>
        public double RecordLeftVolume
        {
            get
            {
                if (IsInDesignMode)
                    return 0.5;

                return m_fRecordLeftVolume;
            }

            set
            {
                m_fRecordLeftVolume = value;
                OnPropertyChanged("RecordLeftVolume");
            }
        }

        public double RecordRightVolume
        {
            get
            {
                if (IsInDesignMode)
                    return 0.8;

                return m_fRecordRightVolume;
            }

            set
            {
                m_fRecordRightVolume = value;
                OnPropertyChanged("RecordRightVolume");
            }
        }

        /// <summary>
        /// Written from the recording callback, in at most one update every 250 ms.
        /// </summary>
        public double RecordSeconds
        {
            get
            {
                if (IsInDesignMode)
                    return 78.25;

                return m_fRecordSeconds;
            }

            set
            {
                m_fRecordSeconds = value;
                OnPropertyChanged("RecordSeconds");
            }
        }

        /// <summary>
        /// When true at the end of a real recording, the file is deleted instead of added to the
        /// music list. Dispose sets it, so disposing during a recording discards the file.
        /// </summary>
        public bool DontAddFile { get; set; }
        #endregion UI-Bindings


        #region Stop-Record & Pause-Record

        /// <summary>
        /// Sets the abort flag. With bWaitUntilStopped false, it returns at once, and the worker
        /// ends when a callback next returns false or the test wait loop sees the flag. With true,
        /// it polls every 50 ms: after 101 polls (about 5.05 s) it logs a timeout and returns while
        /// the worker may still run.
        /// </summary>
        public void StopRecording(bool bWaitUntilStopped = true)
        {
            if (m_recordingThread == null)
                return;

            log.Info("Stop recording (" + bWaitUntilStopped.ToString() + ")");



            // Allow the recording to be aborted
            m_bRecordingAborted = true;


            // Wait until recording is stopped
            if (bWaitUntilStopped)
            {
                int nCounter = 0;

                // The worker's finally block clears m_recordingThread on the worker thread, so
                // this loop can end even when called from the thread that would handle
                // RunWorkerCompleted.
                while (m_recordingThread != null)
                {
                    System.Threading.Thread.Sleep(50);
                    ++nCounter;

                    // Timeout: 5s
                    if (nCounter > 100)
                    {
                        log.Warning("Stop Recording -> wait timeout");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing without a running worker. Otherwise it switches the device between
        /// RECORDING_PAUSED and recording by calling PauseRecording or StartRecording, and all
        /// derived UI properties are re-announced.
        /// </summary>
        public void TogglePauseRecording()
        {
            if (m_recordingThread == null)
                return;

            if (m_device.State == Peru.Types.AudioDeviceState.RECORDING_PAUSED)
            {
                log.Info("Resume recording");
                m_device.StartRecording();
            }
            else
            {
                log.Info("Pause recording");
                m_device.PauseRecording();
            }

            OnPropertyChanged("IsRecordingPaused");
            OnPropertyChanged("IsCurrentlyRecording");
            OnPropertyChanged("IsWaitingForData");
            OnPropertyChanged("RecordStartPauseButtonText");
        }

        #endregion Stop-Record & Pause-Record



        /// <summary>
        /// Runs on a thread-pool thread. It validates its inputs by throwing exceptions whose
        /// messages double as error keys, records through the device, then adds or deletes the
        /// target file. All failures are mapped to localized text in the catch block, and the
        /// finally block resets the shared state.
        /// </summary>
        private void m_recordingThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // This makes a run count as discard until a converter exists; if it is set again later
            // (by Dispose), the written file is deleted.
            DontAddFile = true;
            // Holds the test flag until a successful run sets it to true. RunWorkerCompleted here
            // does not read it.
            e.Result = m_bIsInTestMode;

            try
            {
                RecordSeconds = 0;

                // Notify about the start, if this is not a test
                if ((!m_bIsInTestMode) && (RecordingStarted != null))
                    RecordingStarted(this, new System.EventArgs());

                if (m_device == null)
                    throw new Exception("Missing.AudioInDevice");

                if (m_recordingCodec == null)
                    throw new Exception("Missing.RecordingCodec");


                if (m_bIsInTestMode)
                {
                    log.Info("Start recording test");
                }
                else
                {
                    if (m_recordTargetFile == null)
                        throw new Exception("Missing.TargetFileUri");

                    if ((m_recordTargetFile.IsEmpty) || (m_recordTargetFile.IsFolder))
                        throw new Exception("Invalid.TargetFileUri");

                    log.Info("Start recording to: " + m_recordTargetFile.ToString());
                }

                
                // The device format is chosen independently of the codec. The AudioSource below is
                // created with the codec's own sample rate, channel count and bytes per sample.
                using (Peru.Media.AudioFormat audioFormat = m_device.FindBestFittingAudioFormat(44100, 2, 2))
                {
                    if (audioFormat == null)
                        throw new Exception("No.AudioFormat");

                    // A device left open (the finally block below closes it after every run) is
                    // closed so that it can be reopened with the chosen format.
                    if (m_device.IsOpened)  
                        m_device.Close();

                    // Opens the device with the format chosen above.
                    m_device.Open(audioFormat);

                    // Verify open state
                    if (!m_device.IsOpened)
                        throw new Exception("AudioInDevice.NotOpen");

                    // Clears the peak buffer, so the first meter update does not carry peaks from
                    // a previous run.
                    m_volumeBuffer[0] = 0;
                    m_volumeBuffer[1] = 0;


                    // The using block disposes the source before the file is added or deleted
                    // below.
                    using (AudioSource audioSource = new AudioSource(m_device, m_recordingCodec.SampleRate, m_recordingCodec.Channels, m_recordingCodec.BytesPerSample))
                    {
                        if ((audioSource == null) || (!audioSource.IsOk))
                            throw new Exception("No.AudioSource");

                        // All callbacks are attached before StartRecording, so the first data and
                        // timeouts already reach them.
                        audioSource.SetRecordingCallback(m_recordingCallback);
                        audioSource.SetRecordingReadTimeoutCallback(m_recordingReadTimeoutCallback);
                        audioSource.SetRecordingVolumeCallback(m_recordingVolumeCallback);

                        TrackConverter  converter = null;

                        if (!m_bIsInTestMode)
                        {
                            DontAddFile = false;
                            // Wires the converter to the recording progress callback and to the
                            // encoder-exception filter below.
                            converter = new TrackConverter(audioSource, m_recordingCodec, m_recordTargetFile, false);

                            if (converter == null)
                                throw new Exception("No.TrackConverter");

                            converter.ConvertCallback = m_progressCallback;
                            converter.OnDoThrowEncoderException += TrackConverter_OnDoThrowEncoderException;
                            log.Info("AudioRecordingDevice: Started recording to: " + m_recordTargetFile.ToString());
                        }
                        else
                        {
                            log.Info("AudioRecordingDevice: Started recording test");
                        }

                        // Start recording
                        m_device.StartRecording();

                        // Start conversion
                        if (converter != null)
                        {
                            // Blocks this worker until encoding ends, which happens once the
                            // recording and encoder callbacks return false after
                            // m_bRecordingAborted is set.
                            converter.Execute();
                            converter = null;
                        }
                        else
                        {
                            // Wait until recording is stopped
                            while (!m_bRecordingAborted)
                                System.Threading.Thread.Sleep(20);
                        }


                        // Reached only without an exception. It zeroes the meters and clears the
                        // waiting flag, so the UI returns to idle.
                        e.Result = true;
                        RecordLeftVolume = 0;
                        RecordRightVolume = 0;
                        m_bIsWaitingForData = false;
                        log.Info("AudioRecordingDevice: Stop recording");
                    }


                    // Add newly created file to project?
                    if (!m_bIsInTestMode)
                    {
                        // True here only if DontAddFile was set during the run, which Dispose
                        // does.
                        if (DontAddFile)
                        {
                            // Delete existing file
                            try
                            {
                                Peru.System.DeleteFile(m_recordTargetFile);
                            }
                            catch (Exception ex)
                            {
                                log.Warning(string.Format("AudioRecordingDevice WARNING: Could not delete temp file '{0}'\nException-Type: {1}\nMessage: {2}", m_recordTargetFile.ToString(), ex.GetType().ToString(), ex.Message));
                            }
                        }
                        else
                        {
                            // Hands the new file to the music list under its parent folder.
                            var addFiles = new System.Collections.Generic.List<AddFileInfo>();
                            addFiles.Add(new AddFileInfo(m_recordTargetFile));

                            // The parent-folder Uri is disposed right after it is used.
                            using (Peru.Uri folder = m_recordTargetFile.ParentFolderURI)
                            {
                                AppInfo.MusicInfo.AddFiles(folder.ToString(), addFiles, true);
                            }
                        }
                    }


                    // Close device
                    if (m_device.IsOpened)
                        m_device.Close();
                }
            }
            catch (Exception exOuter)
            {
                // The exception message becomes the error type. The keys thrown above, such as
                // "No.AudioFormat", thereby select the matching localized text below.
                LastRecordingErrorType = exOuter.Message;
                log.Exception(exOuter);


                // Compute local error message
                if (exOuter is System.UnauthorizedAccessException)
                {
                    string sMsg = Lang._("AudioRecorder.AudioRecordingDevice.Error.UnauthorizedAccessException", "Could not write file '%FILEPATH%', because the access was denied.");
                    LastLocalizedRecordingErrorMessage = sMsg.Replace("%FILEPATH%", Utils.PeruUriToDisplayPath(m_recordTargetFile, true, true));
                }
                else if (exOuter is System.IO.FileNotFoundException)
                {
                    LastLocalizedRecordingErrorMessage = Lang._("AudioRecorder.AudioRecordingDevice.Error.FileNotFoundException", "Unable to record because a file is missing. Maybe it was deleted or renamed.");
                }
                else
                {
                    switch (exOuter.Message)
                    {
                        case "Invalid.TargetFileUri":
                            {
                                string sMsg = Lang._("AudioRecorder.AudioRecordingDevice.Error.InvalidTargetFile.Text", "'%FILEPATH%' is not a valid file path. Please us select a different path.");
                                LastLocalizedRecordingErrorMessage = sMsg.Replace("%FILEPATH%", Utils.PeruUriToDisplayPath(m_recordTargetFile, true, true));
                            }
                            break;

                        // Both failures mean the device could not be opened in a usable format, so
                        // the message names the device and the API.
                        case "No.AudioFormat":
                        case "AudioInDevice.NotOpen":
                            {
                                string sMsg = Lang._("AudioRecorder.AudioRecordingDevice.Error.CanNotOpenAudioInDevice.Text", "Could not open the device '%DEVICENAME%' for recording. Please try a different device or API (not %APINAME%).");
                                sMsg = sMsg.Replace("%DEVICENAME%", Name);
                                LastLocalizedRecordingErrorMessage = sMsg.Replace("%APINAME%", MediaAPI.ToString());
                            }
                            break;

                        case "Project.Not.IMusicTracks":
                            {
                                string sMsg = Lang._("AudioRecorder.AudioRecordingDevice.Error.CanNotAddfile.Text", "Could not add the recorded file '%FILEPATH%'. It won't be displayed in the file list, but the file is available.");
                                LastLocalizedRecordingErrorMessage = sMsg.Replace("%FILEPATH%", Utils.PeruUriToDisplayPath(m_recordTargetFile, true, true));
                            }
                            break;

                        case "Recording.Stopped.Without.UserAbort":
                        case "Missing.AudioInDevice":
                        case "Missing.RecordingCodec":
                        case "Missing.TargetFileUri":
                        case "No.AudioSource":
                        case "No.TrackConverter":
                            {
                                string sMsg = Lang._("AudioRecorder.AudioRecordingDevice.Error.InternalError.Text", "An error occurred while recording from device '%DEVICENAME%'. Please try a different device or API type. If this happens again, please contact our customer service for assistance.");
                                LastLocalizedRecordingErrorMessage = sMsg.Replace("%DEVICENAME%", Name);
                            }
                            break;

                        // Any other message is shown verbatim inside the general error text.
                        default:
                            {
                                string sMsg = Lang._("AudioRecorder.AudioRecordingDevice.Error.GeneralError.Text", "An error occurred while recording from device '%DEVICENAME%'. The system returned the following error:\n%ERROR_MESSAGE%");
                                sMsg = sMsg.Replace("%DEVICENAME%", Name);
                                LastLocalizedRecordingErrorMessage = sMsg.Replace("%ERROR_MESSAGE%", exOuter.Message);
                            }
                            break;
                    }
                }


                // Notify the error callback
                if (m_currentRecordingErrorCallback != null)
                    m_currentRecordingErrorCallback(this, LastRecordingErrorType, LastLocalizedRecordingErrorMessage);
            }
            finally
            {
                // A run that threw after Open skipped the Close above.
                if (m_device != null && m_device.IsOpened)
                    m_device.Close();
                // The next real start generates a fresh target Uri.
                if (m_recordTargetFile != null) m_recordTargetFile.Dispose();
                m_recordTargetFile = null;
                m_volumeBuffer[0] = 0;
                m_volumeBuffer[1] = 0;
                // Dropping the callback here means a later run never reports to an earlier caller.
                m_currentRecordingErrorCallback = null;

                // This reads m_bIsInTestMode before the reset below, so the order of these two
                // steps matters.
                if ((! m_bIsInTestMode) && (RecordingStopped != null))
                    RecordingStopped(this, new System.EventArgs());

                m_bIsInTestMode = false;
                // Clearing this here, on the worker thread, ends StopRecording's wait loop and
                // allows a new start. This happens before RunWorkerCompleted runs.
                m_recordingThread = null;
                m_bIsWaitingForData = false;
                // Raised from the worker thread after every run, so bindings return to the idle
                // state.
                OnPropertyChanged("IsRecording");
                OnPropertyChanged("IsRecordingPaused");
                OnPropertyChanged("IsCurrentlyRecording");
                OnPropertyChanged("IsWaitingForData");
                OnPropertyChanged("RecordTestButtonText");
                OnPropertyChanged("RecordStartPauseButtonText");
                log.Info("AudioRecordingDevice: Recording worker finally done");
            }

        }

        /// <summary>
        /// Returns false only for a MusicStudioInteropException whose message contains both "null"
        /// and "not eof", compared case-insensitively. The log entry labels that case as ignored by
        /// loop-back recording. Every other exception returns true.
        /// </summary>
        bool TrackConverter_OnDoThrowEncoderException(System.Exception ex)
        {
            if ( (ex is MusicStudio.Interop.Exceptions.MusicStudioInteropException) &&
                 (ex.Message.ToLower().Contains("null")) &&
                 (ex.Message.ToLower().Contains("not eof")) )
            {
                log.Info("Loop-back recording ignores: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// By the time this runs, the worker's finally block has normally already cleared
        /// m_recordingThread.
        /// </summary>
        private void m_recordingThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            log.Info("AudioRecordingDevice: Recording worker completed");

            // A worker started since then (a new recording, or a record test after the CanRecord
            // probe) is kept.
            if (m_recordingThread != sender)
                return;
            // Reached only when m_recordingThread still refers to this worker at completion.
            m_recordingThread.Dispose();

            m_recordingThread = null;
        }




        /// <summary>
        /// The progress values are ignored; the converter keeps going until the abort flag is set.
        /// </summary>
        private bool AudioConvertCallbackFunc(double progress, int streamIndex)
        {
            return ! m_bRecordingAborted;
        }
        

        /// <summary>
        /// Called with the recording position in seconds, and returns true to keep recording.
        /// During the CanRecord probe, the first call aborts the run.
        /// </summary>
        private bool RecordingCallbackFunc(double fPosition)
        {
            // Check if we are in test mode
            if (m_bIsCanRecordTest)
            {
                m_bRecordingAborted = true;
                return false;
            }


            // Update the recording position only in 0.25s steps
            if ((DateTime.Now - m_lastRecSecondsUpdateTime).TotalMilliseconds >= RECORD_SECONDS_UPDATE_TIMEOUT)
            {
                m_lastRecSecondsUpdateTime = DateTime.Now;
                RecordSeconds = fPosition;
            }


            // Finalize "waiting for data" 
            if (m_bIsWaitingForData && (fPosition > 0))
            {
                m_bIsWaitingForData = false;
                OnPropertyChanged("IsWaitingForData");
                OnPropertyChanged("IsCurrentlyRecording");
            }

            // A RecordingProgress handler that returns false stops the recording.
            if ((RecordingProgress != null) && (! RecordingProgress(Types.ProgressType.RECORDING, "", fPosition)))
                m_bRecordingAborted = true;

            return ! m_bRecordingAborted;
        }


        /// <summary>
        /// Called when a read gets no data in time, and returns true to keep waiting.
        /// </summary>
        private bool RecordingReadTimeoutCallbackFunc()
        {
            // Check if recording was paused
            if ((m_device != null) && (m_device.State == Peru.Types.AudioDeviceState.RECORDING_PAUSED))
                return true;


            // Enable "waiting for data" 
            if (! m_bIsWaitingForData)
            {
                m_bIsWaitingForData = true;
                OnPropertyChanged("IsWaitingForData");
                OnPropertyChanged("IsCurrentlyRecording");
            }

            // The position -1 tells RecordingProgress handlers that no data has arrived. A handler
            // that returns false aborts the run.
            if ((RecordingProgress != null) && (!RecordingProgress(Types.ProgressType.RECORDING, "", -1)))
                m_bRecordingAborted = true;

            return ! m_bRecordingAborted;
        }


        /// <summary>
        /// Keeps the per-channel peak and publishes it at most every 150 ms. For example, left
        /// values 0.2, 0.6 and 0.3 within one interval publish 0.6 at the first call after 150 ms.
        /// The buffer is then reset, so the next interval starts from 0.
        /// </summary>
        private void RecordingVolumeCallbackFunc(double fLeft, double fRight)
        {
            // Check if we are in test mode
            if (m_bIsCanRecordTest)
                return;

            m_volumeBuffer[0] = Math.Max(m_volumeBuffer[0], fLeft);
            m_volumeBuffer[1] = Math.Max(m_volumeBuffer[1], fRight);


            // Only update the values in 150ms steps
            if ((DateTime.Now - m_lastRecVolumeUpdateTime).TotalMilliseconds < VOLUME_UPDATE_TIMEOUT)
                return;

            m_lastRecVolumeUpdateTime = DateTime.Now;

            RecordLeftVolume = m_volumeBuffer[0];
            RecordRightVolume = m_volumeBuffer[1];

            m_volumeBuffer[0] = 0;
            m_volumeBuffer[1] = 0;
        }


        /// <summary>
        /// Marks any running real recording for discard, then waits up to about 5 s for the worker
        /// before disposing the native device.
        /// </summary>
        public void Dispose()
        {
            DontAddFile = true;
            // The wait lets the worker delete the file and close the device before m_device is
            // released.
            StopRecording();

            if (m_device != null)
            {
                m_device.Dispose();
                m_device = null;
            }
        }


        
    }
}
