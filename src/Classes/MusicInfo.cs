/*
 * Keeps the library's track list, fills it from a folder and keeps it in step with the file
 * system. AddFilesFromRootFolder scans the folder tree, empties the list through CleanUp and hands
 * the files to AddFiles. Its background worker probes each file with testLoadTrack and queues the
 * playable ones for insertion on the UI thread, at the index from getIndex. The completion handler
 * re-arms a FileSystemWatcher, whose create, rename and delete handlers update single entries. The
 * list and the add worker are static; m_ListLock and m_WatcherLock guard list and watcher.
 */
using Peru;
using System;
using System.Windows;
using System.Collections.ObjectModel;
using MusicStudio.Interop.Classes;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Common;
using AudioRecorderFree.Dialogs;
using System.ComponentModel;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Uri = Peru.Uri;
using StringComparer = Peru.StringComparer;

namespace AudioRecorderFree.Classes
{
    public class MusicInfo
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// When set, testLoadTrack passes it to the audio source factory and queues each playable
        /// track on bpmWorker.
        /// </summary>
        protected bool doAnalyzeBeatsOnAddFiles;
        /// <summary>
        /// Guards creating, feeding and clearing bpmWorker between the add worker thread and the
        /// beat worker's completion handler.
        /// </summary>
        private object bpmLocker = new object();

        protected AudioRecorderFree.Classes.Worker.BeatFinderWorker bpmWorker;

        /// <summary>
        /// Static, so every instance shares one list. It is changed through the dispatcher; Insert
        /// and Clear run under m_ListLock, while the removals do not.
        /// </summary>
        private static ObservableCollection<MusicTrack> Tracks = new ObservableCollection<MusicTrack>();

        /// <summary>
        /// Null while watching is off. Each event handler returns early when it finds null here, so
        /// events raised after DisableWatchers are ignored. The first instance has no handlers
        /// attached until EnableWatchers replaces it.
        /// </summary>
        private FileSystemWatcher m_pWatcher = new FileSystemWatcher();

        /// <summary>
        /// Static. The completion handler ignores any worker that is no longer the one stored here.
        /// </summary>
        private static AshBackgroundWorker addFilesWorker = null;

        private object m_WatcherLock = new object();

        private object m_ListLock = new object();

        private bool _addAllFiles = false;

        /// <summary>
        /// When set, the folder scan returns an empty list and shows no error messages.
        /// </summary>
        private bool m_bIsClosing;

        /// <summary>
        /// The file to select after the current add completes, or null when nothing is to be
        /// selected.
        /// </summary>
        private AddFileInfo m_pRecordFile;

        /// <summary>
        /// If the comparer cannot be created, it stays null. NumericBasedStringComparer then
        /// reports every pair as equal, and getIndex then returns Tracks.Count, so sorted inserts
        /// append at the end.
        /// </summary>
        public MusicInfo()
        {

            this.SelectedRecordTrack = null;
            try
            {
                numericBasedStringComparer = StringComparer.CreateStringComparer(StringComparerType.SortOrderIngnoreSymbols);
            }
            catch (Exception ex)
            {
                numericBasedStringComparer = null;
                log.Exception(ex);
            }
        }

        ~MusicInfo()
        {
            if (numericBasedStringComparer != null)
            {
                numericBasedStringComparer.Dispose();
            }
        }

        /// <summary>
        /// Order matters. The watcher goes off first, so no event adds to the list being cleared.
        /// The add worker is cancelled and its reference dropped, so its completion handler returns
        /// early and leaves the watchers alone. The beat worker is then cancelled, and the list is
        /// cleared on the UI thread. Invoke waits for that, so the list is empty when CleanUp
        /// returns. Monitor locks are re-entrant, so the nested lock in DisableWatchers does not
        /// block.
        /// </summary>
        public virtual void CleanUp()
        {
            lock (m_WatcherLock)
            {
                this.DisableWatchers();
            }

            if (addFilesWorker != null)
            {
                addFilesWorker.CancelAsync();
                addFilesWorker = null;
            }
            
            stopLoadingBeatValues();

            Application.Current.Dispatcher.Invoke(() =>
            {
                lock (this.m_ListLock)
                {
                    Tracks.Clear();
                }
            });
        }

        protected void stopLoadingBeatValues()
        {
            if (bpmWorker != null)
            {
                bpmWorker.CancelAsync();
            }
        }

        public ObservableCollection<MusicTrack> RecordingTracks
        {
            get { 
                return Tracks; 
            }
        }

        public MusicTrack SelectedRecordTrack { get; set; }

        /// <summary>
        /// Matches by file name only, compared in lower case, so the folder is ignored. The first
        /// match is selected in the library list box, with its index looked up on the UI thread.
        /// trackUri and every track's SourceURI must be non-null.
        /// </summary>
        public void SetSelectedRecordTrack(Uri trackUri)
        {
            if (Tracks.Count == 0)
            {
                return;
            }
            foreach (MusicTrack track in Tracks)
            {
                if (track != null)
                {
                    if (track.SourceURI.Filename.ToLower().Equals(trackUri.Filename.ToLower()))
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            int idx = Tracks.IndexOf(track);

                            AppInfo.MainWindow.MediathekListBox.SelectedIndex = idx;
                        }));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Compares base names without extension in lower case, so "Take.wav" and "take.mp3" count
        /// as the same name.
        /// </summary>
        public bool ContainsFilename(string filename)
        {
            foreach (MusicTrack recordTrack in RecordingTracks)
            {
                string trackFilename = Pathes.GetFileNameWithoutExtension(recordTrack.SourceURI);
                if (trackFilename.ToLower().Equals(filename.ToLower()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The watcher stays off for the whole add and is re-armed by the completion handler,
        /// unless bKeepWatchers is set (an add the watcher itself asks for, so that further new
        /// files are still seen). The file is remembered for selection only when bSelect is set
        /// and exactly one file is passed. The static worker reference is replaced with a new
        /// worker.
        /// </summary>
        public void AddFiles(String sRootURI, List<AddFileInfo> aFiles, bool bSelect = false, bool bKeepWatchers = false)
        {
            if (!bKeepWatchers)
            {
                AppInfo.MusicInfo.DisableWatchers();
            }
            if (bSelect)
            {
                if (aFiles.Count == 1)
                {
                    this.m_pRecordFile = aFiles[0];
                }
                else
                {
                    this.m_pRecordFile = null;
                }
            }
            else
            {
                this.m_pRecordFile = null;
            }
            addFilesWorker = new Common.AshBackgroundWorker();
            addFilesWorker.WorkerSupportsCancellation = true;
            // The worker enumerates this same list object on its own thread.
            addFilesWorker.UserData = aFiles;
            addFilesWorker.DoWork += new DoWorkEventHandler(addFilesWorker_DoWork);
            addFilesWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(addFilesWorker_RunWorkerCompleted);
            addFilesWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread. Cancellation is checked before each file, so a cancel takes
        /// effect after the file in progress. A full garbage collection follows each file.
        /// </summary>
        void addFilesWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as AshBackgroundWorker;
            if (worker != null)
            {
                List<AddFileInfo> aFiles = worker.UserData as List<AddFileInfo>;

                foreach (AddFileInfo file in aFiles)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    addFile(file, worker);
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            else
            {
                log.Warning("MusicTracksProject.addFilesWorker_DoWork: worker = null");
            }
        }

        void addFilesWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A worker cancelled by CleanUp leaves the worker started since then, and its
            // watchers, to that worker.
            if (addFilesWorker != sender)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                AppInfo.MainWindow.UpdateLayout();
            }));

            if (AppInfo.IsEditMode)
            {
                AppInfo.MainWindow.MediathekListEnable(!AppInfo.IsEditMode);
            }
            if (this.m_pRecordFile != null)
            {
                this.SetSelectedRecordTrack(this.m_pRecordFile.Uri);
            }
            
            // Watchers are re-armed only when the work ended without error and no recording runs.
            // Disabling first replaces a watcher that stayed on through a bKeepWatchers add. After
            // an error they stay off.
            if (e.Error == null)
            {
                DisableWatchers();
                if (!AppInfo.IsRecord)
                {
                    EnableWatchers();
                }
            }
            if (addFilesWorker != null)
            {
                addFilesWorker.Dispose();
            }
            
            addFilesWorker = null;

            // release all waveforms
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Builds a track from the file and inserts it only when testLoadTrack can open it, so
        /// unplayable files never reach the list. Start offset and duration are taken only when
        /// positive. The creation time goes from microseconds to milliseconds, e.g. 1,500,000
        /// becomes 1500; a negative value leaves Date unset.
        /// </summary>
        private bool addFile(AddFileInfo file, AshBackgroundWorker worker)
        {
            MusicTrack track = new MusicTrack();

            track.SourceURI = file.Uri;
            track.Filename = file.Uri.Filename;
            track.FileSize = Peru.System.GetFileSize(file.Uri);
            if (file.SourceStartOffset > 0.0)
            {
                track.SourceStartTime = file.SourceStartOffset;
            }
            if (file.Duration > 0.0)
            {
                track.SourceDuration = file.Duration;
            }
            track.SourceEndTime = file.SourceStartOffset;

            FileObject fileObject = FileSystemManager.GetFileObject(file.Uri);
            if (fileObject != null)
            {
                long createdMicros = fileObject.GetCreatedTimeMicros();
                if (createdMicros >= 0)
                {
                    track.Date = createdMicros / 1000;
                }
                fileObject.Dispose();
            }

            // calculate relative target path
            var fileUri = file.Uri;
            var fileFolderUri = fileUri.ParentFolderURI;
            if (fileFolderUri == null)
            {
                fileFolderUri = fileUri;
            }
            // The target path is the file's parent folder made relative to that same folder; a
            // file without a parent folder serves as its own base.
            Uri relativeTargetPath = Pathes.GetParentFolderUri(file.Uri);
            relativeTargetPath.MakeRelative(fileFolderUri);
            string strRelativeTargetPath = relativeTargetPath.ToString();
            relativeTargetPath.Dispose();

            // Collapses runs of "../" and then turns every remaining "../" into "./", so
            // "../../../x/" becomes "../../x/", then "../x/", then "./x/".
            while (strRelativeTargetPath.Contains("../../"))
            {
                strRelativeTargetPath = strRelativeTargetPath.Replace("../../", "../");
            }

            if (strRelativeTargetPath.StartsWith("../"))
            {
                strRelativeTargetPath = strRelativeTargetPath.Replace("../", "./");
            }
            track.TargetPath = strRelativeTargetPath;

            track.IsPlayable = false;
            if (testLoadTrack(track))
            {
                track.Dirty = false;
                try
                {
                    // BeginInvoke does not wait, so the worker moves on while the insert is
                    // queued. The index is computed only when the insert runs, under the list
                    // lock.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        lock (this.m_ListLock)
                        {
                            // A cancelled load belongs to a list that CleanUp has cleared since.
                            if (worker.CancellationPending)
                            {
                                return;
                            }
                            int idx = getIndex(track);

                            Tracks.Insert(idx, track);
                            AppInfo.MainWindow.MediathekListEnable(!AppInfo.IsEditMode);
                        }

                    }));
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                }
            }
            return true;
        }

        /// <summary>
        /// Refreshes the selected track's name, size and creation date from its source file and
        /// probes it again. Errors are logged, not thrown.
        /// </summary>
        public void UpdateSelectedTrack()
        {
            try
            {
                if (this.SelectedRecordTrack != null)
                {
                    this.SelectedRecordTrack.Filename = this.SelectedRecordTrack.SourceURI.Filename;
                    this.SelectedRecordTrack.FileSize = Peru.System.GetFileSize(this.SelectedRecordTrack.SourceURI);
                    FileObject fileObject = null;
                    fileObject = Peru.FileSystemManager.GetFileObject(this.SelectedRecordTrack.SourceURI);
                    if (fileObject != null)
                    {
                        long createdMicros = fileObject.GetCreatedTimeMicros();
                        if (createdMicros >= 0)
                        {
                            this.SelectedRecordTrack.Date = createdMicros / 1000;
                        }
                        fileObject.Dispose();
                    }

                    this.testLoadTrack(this.SelectedRecordTrack);
                }

            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
        }

        /// <summary>
        /// Does the same refresh for a given track, but without exception handling, so failures
        /// reach the caller. The rename handler calls it on the UI thread after changing SourceURI.
        /// </summary>
        public void UpdateSelectedTrack(MusicTrack track)
        {
            if (track != null)
            {
                track.Filename = track.SourceURI.Filename;
                track.FileSize = Peru.System.GetFileSize(track.SourceURI);
                FileObject fileObject = null;
                fileObject = Peru.FileSystemManager.GetFileObject(track.SourceURI);
                long createdMicros = fileObject.GetCreatedTimeMicros();
                if (createdMicros >= 0)
                {
                    track.Date = createdMicros / 1000;
                }
                fileObject.Dispose();

                this.testLoadTrack(track);
            }
        }

        /// <summary>
        /// Opens the track as an audio source to check that it plays and copies its duration. A
        /// start offset without a duration gets the source's full duration as SourceDuration.
        /// IsPlayable ends true on success and false on a failed or throwing open. The source is
        /// disposed in catch or finally, and the reference is nulled so it is not disposed twice.
        /// </summary>
        private bool testLoadTrack(MusicTrack track)
        {
            bool bRetVal = false;
            AudioSource testSource = null;
            try
            {
                track.IsPlayable = true;
                testSource = Utils.CreateAudioSourceFromMusicTrack(track, 44100, 2, 2, doAnalyzeBeatsOnAddFiles);
                if (testSource != null && testSource.IsOk)
                {
                    track.Duration = testSource.Duration;

                    if (track.SourceStartTime > 0.0 && track.SourceDuration <= 0.0)
                    {
                        track.SourceDuration = testSource.Duration;
                    }
                    // The first playable track starts a beat worker, and later ones join its queue
                    // while it runs. Its completion handler clears the field, so the next track
                    // after that starts a new worker.
                    if (doAnalyzeBeatsOnAddFiles)
                    {
                        lock (this.bpmLocker)
                        {
                            if (bpmWorker != null)
                            {
                                bpmWorker.AddTrack(track);
                            }
                            else
                            {
                                bpmWorker = new AudioRecorderFree.Classes.Worker.BeatFinderWorker();

                                bpmWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bpmWorker_RunWorkerCompleted);
                                bpmWorker.AddTrack(track);
                                bpmWorker.RunWorkerAsync();
                            }
                        }
                    }
                    bRetVal = true;
                }
                else
                {
                    track.IsPlayable = false;
                    bRetVal = false;
                }
            }
            catch(Exception ex)
            {
                if (testSource != null)
                {
                    testSource.Dispose();
                }
                testSource = null;
                log.Info("AddFile: Could not create audio source");
                log.Exception(ex);
                track.IsPlayable = false;
                bRetVal = false;
            }
            finally
            {
                if (testSource != null)
                {
                    testSource.Dispose();
                }
                testSource = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            return bRetVal;
        }

        void bpmWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (this.bpmLocker)
            {
                if (bpmWorker != null)
                {
                    bpmWorker.Dispose();
                }
                bpmWorker = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Returns false only for a null or empty path. A path that is not a folder, or a folder
        /// without matching files, re-arms the watchers and returns true. When files are found,
        /// CleanUp empties the list before AddFiles starts, and the watchers come back from the
        /// add's completion handler. The watcher watches the selected folder from the properties,
        /// not sRootPath.
        /// </summary>
        public bool AddFilesFromRootFolder(String sRootPath)
        {
            if (sRootPath == null || sRootPath.Length < 1)
            {
                return false;
            }

            DisableWatchers();

            List<string> extensions = new List<string>();


            extensions = this.getAllowedFileExtensions();
            Uri u = Utils.PeruUriFromString(sRootPath);

            if (u.IsFolder)
            {
                List<AddFileInfo> allFiles = GetAllFilesInNativePath(sRootPath, extensions);
                log.Info("allFiles.Count(): "+allFiles.Count);
                
                if (allFiles != null && allFiles.Count > 0)
                {
                    CleanUp();
                    AddFiles(sRootPath, allFiles, false);
                }
                else
                {
                    EnableWatchers();
                }
            }
            else
            {
                EnableWatchers();
            }

            return true;
        }

        /// <summary>
        /// Scans folder and all its subfolders, skipping hidden and system files; a file whose
        /// attributes cannot be read counts as normal and is kept. ToList runs the lazy enumeration
        /// inside the try, so an error anywhere in the tree ends the whole scan with an empty
        /// result and a localized message.
        /// </summary>
        private List<AddFileInfo> GetAllFilesInNativePath(string folder, List<string> extensions)
        {
            List<AddFileInfo> allFiles = new List<AddFileInfo>();
            try
            {
                var allFilesList = Directory
                                        .EnumerateFiles(folder, "*.*", SearchOption.AllDirectories)
                                        .Where(file =>
                                        {
                                            FileAttributes attr = FileAttributes.Normal;
                                            try
                                            {
                                                attr = File.GetAttributes(file);
                                            }
                                            catch (Exception)
                                            {
                                                attr = FileAttributes.Normal;
                                            }
                                            if ((attr & FileAttributes.Hidden) == FileAttributes.Hidden ||
                                                    (attr & FileAttributes.System) == FileAttributes.System)
                                                { return false; }
                                            // With _addAllFiles set, every visible file passes.
                                            // Otherwise files without an extension are skipped,
                                            // and the lower-cased extension must appear exactly as
                                            // listed by the codecs.
                                            if (_addAllFiles)
                                            {
                                                return true;
                                            }
                                            string ext = Utils.getFileExtensionFromFilePath(file);
                                            if (ext == null || ext.Length < 1)
                                            {
                                                return false;
                                            }
                                            ext = ext.ToLower();
                                            return extensions.Contains(ext);
                                        })
                                        .ToList();

                if (m_bIsClosing)
                {
                    return allFiles;
                }

                allFilesList.ForEach(f =>
                {
                    allFiles.Add(new AddFileInfo(f));
                });
                if (m_bIsClosing)
                {
                    allFiles.Clear();
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                log.Error("failed to open folder: " + folder);
                log.Exception(ex);
                string strMessage = Lang._("AudioRecorder.musicInfo.notfound.message", "The folder no longer exists or has become inaccessible.");
                string strTitle = Lang._("AudioRecorder.musicInfo.notfound.caption", "Could not add folder");
                if (!m_bIsClosing)
                {
                    AudioRecorderMessageBox.ShowMessage(AppInfo.MainWindow, strTitle, strMessage, false);
                }
            }
            catch (System.Security.SecurityException ex)
            {
                log.Error("failed to open folder: " + folder);
                log.Exception(ex);
                string strMessage = Lang._("AudioRecorder.musicInfo.noaccess.message", "You don't have the permission to access this folder.");
                string strTitle = Lang._("AudioRecorder.musicInfo.noaccess.caption", "Could not add folder");
                if (!m_bIsClosing)
                {
                    AudioRecorderMessageBox.ShowMessage(AppInfo.MainWindow, strTitle, strMessage, false);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                log.Error("failed to open folder: " + folder);
                log.Exception(ex);
                string strMessage = Lang._("AudioRecorder.musicInfo.noaccess.message", "You don't have the permission to access this folder.");
                string strTitle = Lang._("AudioRecorder.musicInfo.noaccess.caption", "Could not add folder");
                if (!m_bIsClosing)
                {
                    AudioRecorderMessageBox.ShowMessage(AppInfo.MainWindow, strTitle, strMessage, false);
                }
            }
            catch (Exception ex)
            {
                log.Error("failed to open folder: " + folder);
                log.Exception(ex);
                string strMessage = Lang._("AudioRecorder.musicInfo.openfolderfailed.message", "An error occurred while opening the folder.");
                string strTitle = Lang._("AudioRecorder.musicInfo.openfolderfailed.caption", "Could not add folder");
                if (!m_bIsClosing)
                {
                    AudioRecorderMessageBox.ShowMessage(AppInfo.MainWindow, strTitle, strMessage, false);
                }
            }
            return allFiles;
        }

        /// <summary>
        /// Lists every codec's extensions in codec order, keeping duplicates.
        /// </summary>
        List<string> getAllowedFileExtensions()
        {
            List<string> extensions = new List<string>();
            foreach (AudioRecorderFree.Interfaces.ICodec codec in CodecFactory.Codecs)
            {
                foreach (string ext in codec.FileExtension)
                {
                    extensions.Add(ext);
                }
            }
            return extensions;
        }

        /// <summary>
        /// Unhooks the handlers, stops and disposes the watcher and clears the field; a call when
        /// it is already null does nothing.
        /// </summary>
        public void DisableWatchers()
        {
            lock (m_WatcherLock)
            {
                if (m_pWatcher != null)
                {
                    m_pWatcher.Renamed -= new RenamedEventHandler(onFileRenamed);
                    m_pWatcher.Deleted -= new FileSystemEventHandler(onFileDeleted);
                    m_pWatcher.Created -= new FileSystemEventHandler(onFileCreated);
                    m_pWatcher.EnableRaisingEvents = false;
                    m_pWatcher.Dispose();
                    m_pWatcher = null;
                }
            }
        }
        
        /// <summary>
        /// Nothing is armed while recording. A new watcher on the selected folder replaces any old
        /// one. It covers only that folder, not its subfolders, although the scan is recursive. If
        /// it cannot be created, the error is logged and the field stays null.
        /// </summary>
        public void EnableWatchers()
        {
            if (AppInfo.IsRecord)
            {
                return;
            }
            lock (m_WatcherLock)
            {
                if (m_pWatcher != null)
                {
                    DisableWatchers();
                }
                FileSystemWatcher fileSystemWatcher = null;
                try
                {
                    fileSystemWatcher = new FileSystemWatcher(Pathes.UriToNativePath(AppInfo.PropertiesInfo.SelectedFolder));
                    if (fileSystemWatcher != null)
                    {
                        fileSystemWatcher.IncludeSubdirectories = false;
                        fileSystemWatcher.EnableRaisingEvents = true;
                        fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
                        fileSystemWatcher.Renamed += new RenamedEventHandler(onFileRenamed);
                        fileSystemWatcher.Deleted += new FileSystemEventHandler(onFileDeleted);
                        fileSystemWatcher.Created += new FileSystemEventHandler(onFileCreated);

                        this.m_pWatcher = fileSystemWatcher;

                    }
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                    fileSystemWatcher = null;
                }
            }
        }

        /// <summary>
        /// Runs on a watcher thread. Only supported extensions pass. The add goes through AddFiles,
        /// which keeps the watcher on, so files created in the meantime are added as well.
        /// </summary>
        private void onFileCreated(object sender, FileSystemEventArgs e)
        {
            // The watcher lock is held only for the null check and released before the list lock
            // is taken.
            lock (this.m_WatcherLock)
            {
                if (this.m_pWatcher == null)
                {
                    return;
                }
            }
            // The list lock is held while AddFiles starts its worker; the insert itself happens
            // later on the UI thread.
            lock (this.m_ListLock)
            {
                bool valid = true;
                String path = e.FullPath;

                Uri fileUri = Pathes.NativePathToUri(path);

                List<string> extensions = this.getAllowedFileExtensions();
                
                string ext = Utils.getFileExtensionFromFilePath(path);
                if (ext == null || ext.Length < 1)
                {
                    return;
                }
                ext = ext.ToLower();
                if (!extensions.Contains(ext))
                {
                    valid = false;
                }
                if ((fileUri != null) && valid)
                {
                    handleOnFileCreated(fileUri);
                }
            }
        }

        /// <summary>
        /// Matches the old full URI. If the new base name is already listed, the entry is left as
        /// it is. When no entry was updated, the new path is handled like a created file. Invoke
        /// blocks this thread until the UI thread has finished, so bFound is read afterwards; the
        /// list lock is let go meanwhile, as the inserts on the UI thread take it too.
        /// </summary>
        private void onFileRenamed(object sender, RenamedEventArgs e)
        {
            lock (this.m_WatcherLock)
            {
                if (this.m_pWatcher == null)
                {
                    return;
                }
            }
            lock (this.m_ListLock)
            {
                String path = e.FullPath;
                Uri oldUri = Pathes.NativePathToUri(e.OldFullPath);
                Uri newUri = Pathes.NativePathToUri(path);

                bool bFound = false;
                foreach (MusicTrack track in Tracks)
                {
                    // Entries match by full Uri here, unlike ContainsFilename, which compares base
                    // names only.
                    if (track.SourceURI.Equals(oldUri))
                    {
                        bool selectedTrack = false;
                        if (SelectedRecordTrack != null && SelectedRecordTrack.SourceURI.Equals(oldUri))
                        {
                            selectedTrack = true;
                        }
                        System.Threading.Monitor.Exit(this.m_ListLock);
                        try
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                string newName = Pathes.GetFileNameWithoutExtension(newUri);
                                //recheck, to be sure (newfound file case --> no double entry!)
                                if (!AppInfo.MusicInfo.ContainsFilename(newName))
                                {
                                    if (track != null)
                                    {
                                        track.RenameFilename(newName);
                                    }
                                    track.SourceURI = newUri;
                                    this.UpdateSelectedTrack(track);

                                    if (selectedTrack)
                                    {
                                        AppInfo.MainWindow.TitleControl.UpdateTitle(track);
                                    }
                                    bFound = true;
                                }
                            }));
                        }
                        finally
                        {
                            System.Threading.Monitor.Enter(this.m_ListLock);
                        }
                        // The loop stops at the first match. The list may have changed on the UI
                        // thread while the lock was let go, and enumerating it further could then
                        // throw.
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                // No extension check is made on this path, unlike in onFileCreated.
                if (!bFound)
                {
                    handleOnFileCreated(newUri);
                    log.Info("onFileRenamed - not found");
                }
            }
        }

        private void onFileDeleted(object sender, FileSystemEventArgs e)
        {
            lock (this.m_WatcherLock)
            {
                if (this.m_pWatcher == null)
                {
                    return;
                }
            }
            // Removes the first entry whose Uri equals the deleted path; Invoke blocks until the
            // UI thread is done. In edit mode, the cut editor is aborted before the track leaves
            // the list.
            lock (this.m_ListLock)
            {
                Uri newUri = Pathes.NativePathToUri(e.FullPath);
                foreach (MusicTrack track in Tracks)
                {
                    if (track.SourceURI.Equals(newUri))
                    {
                        // The list lock is let go while the UI thread removes the entry, as
                        // the inserts there take it too.
                        System.Threading.Monitor.Exit(this.m_ListLock);
                        try
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                if (AppInfo.IsEditMode)
                                {
                                    AppInfo.MainWindow.AbortCutEditor();
                                }
                                Tracks.Remove(track);
                            }));
                        }
                        finally
                        {
                            System.Threading.Monitor.Enter(this.m_ListLock);
                        }
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a single file without selecting it and keeps the watcher on, so further new files
        /// are still seen.
        /// </summary>
        private void handleOnFileCreated(Uri newUri)
        {
            List<AddFileInfo> addFilesList = new List<AddFileInfo>();
            addFilesList.Add(new AddFileInfo(newUri));
            AddFiles(AppInfo.PropertiesInfo.GetSelectedFolder(), addFilesList, false, true);
        }

        /// <summary>
        /// The watcher is off while the file is deleted, so this delete does not reach
        /// onFileDeleted. The entry leaves the list before the file is deleted, and EnableWatchers
        /// re-arms afterwards unless recording.
        /// </summary>
        public void DeleteTrack(MusicTrack track)
        {
            this.DisableWatchers();
            Uri uri = track.SourceURI;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Tracks.Remove(track);
            }));
            Peru.System.DeleteFile(uri);
            this.EnableWatchers();
        }


        static StringComparer numericBasedStringComparer;

        /// <summary>
        /// A null Uri or a missing comparer counts as equal; otherwise the full string forms of
        /// both Uris are compared.
        /// </summary>
        private static int NumericBasedStringComparer(Uri uri1, Uri uri2)
        {
            if (uri1 == null || uri2 == null || numericBasedStringComparer == null)
            {
                return 0;
            }
            string s1 = uri1.ToString();
            string s2 = uri2.ToString();

            return numericBasedStringComparer.CompareStrings(s1, s2);
        }

        /// <summary>
        /// Returns an insert position that keeps Tracks ordered by source Uri, or the end when
        /// library sorting is off. For more than two entries, a coarse search narrows the range
        /// while the remaining half is above 10. A linear scan then returns the first entry that
        /// compares greater. An equal entry found during the search puts the new one right after
        /// it, and no greater entry means after middle_idx. With 30 entries all greater: index 29
        /// is tested, the range shrinks to 15, half is 7, and the scan from 0 returns 0.
        /// </summary>
        private int getIndex(MusicTrack item)
        {
            if (!AppInfo.PropertiesInfo.IsSortLibrary)
            {
                return Tracks.Count;
            }
            if (Tracks.Count == 0)
            {
                return 0;
            }
            int idx = -1;
            bool bexit = false;
            //using browser binary search
            int low_border = 0;
            int middle_idx = Tracks.Count - 1;
            int high_border = Tracks.Count - 1;
            Uri sourceUri = item.SourceURI;
            // With two or fewer entries the search is skipped and the scan covers all of them, so
            // a new item greater than both of two entries gets index 2.
            if (Tracks.Count > 2)
            {
                do
                {
                    int compVal = NumericBasedStringComparer(Tracks[middle_idx].SourceURI, sourceUri);
                    if (compVal < 0)
                    {
                        low_border = middle_idx;
                        middle_idx = high_border;
                        int half = (middle_idx - low_border) / 2;
                        if (half > 10)
                        {
                            middle_idx -= half;
                        }
                        else
                        {
                            break;
                        }
                    }
                    if (compVal > 0)
                    {
                        high_border = middle_idx;
                        int half = (middle_idx - low_border) / 2;
                        if (half > 10)
                        {
                            middle_idx -= half;
                        }
                        else
                        {
                            break;
                        }
                    }
                    if (compVal == 0)
                    {
                        idx = middle_idx + 1;
                        bexit = true;
                    }
                } while (bexit == false);
            }

            if (idx < 0)
            {
                for (int i = low_border; i <= middle_idx; i++)
                {
                    if (NumericBasedStringComparer(Tracks[i].SourceURI, sourceUri) > 0)
                    {
                        idx = i;
                        break;
                    }
                }
            }


            if (idx < 0)
            {
                return middle_idx + 1;
            }
            return idx;
        }
    }
}
