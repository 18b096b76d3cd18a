/*
 * Runs a track save off the UI thread and hands the result back through the completion event.
 * Execute turns off the music watchers and packs the selected record track, the save worker, the
 * copy flag and the cut range into one argument for a background worker. DoWork runs the save
 * worker synchronously on that thread and leaves its target URI in the background worker's
 * UserData. The completion handler reads that URI and raises the event. It then disposes the
 * background worker and turns the watchers back on. The shared thread field links these steps, so
 * an instance should run one save at a time.
 */
using Common.Logging.Interfaces;
using LangID2.Interop;
using Playlist.Interop;
using System;
using System.ComponentModel;
using System.Windows;

namespace AudioRecorderFree.Classes
{
    /// <summary>
    /// Saves the selected record track on a background worker, forwards worker progress to the main
    /// window's progress label, and raises SaveTrackCompleted with the worker's target URI when it
    /// finishes (null when the save failed).
    /// </summary>
    public class SaveEditTrack
    {
        #region Constants
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        #endregion

        #region Working data
        /// <summary>
        /// Bundles every input for one save, so the background thread uses the values captured when
        /// Execute was called rather than reading AppInfo later.
        /// </summary>
        private class SaveTrackWorkerData
        {
            public SaveTrackWorkerData(MusicTrack track, Worker.SaveTrackWorker worker, bool bIsCopy,
                double cutStartTime, double cutEndTime)
            {
                this.Track = track;
                this.IsCopy = bIsCopy;
                this.Worker = worker;
                this.CutStartTime = cutStartTime;
                this.CutEndTime = cutEndTime;
            }

            public MusicTrack Track { get; set; }
            public bool IsCopy { get; set; }
            public Worker.SaveTrackWorker Worker { get; set; }
            public double CutStartTime { get; set; }
            public double CutEndTime { get; set; }
        }

        #endregion

        #region private data
        private Worker.SaveTrackWorker m_pSaveWorker;
        private Common.AshBackgroundWorker thread;
        private bool m_bIsCopy;
        #endregion

        #region Delegates
        public delegate void SaveTrackCompletedHandler(Peru.Uri targetURI);
        #endregion

        #region Events
        public event SaveTrackCompletedHandler SaveTrackCompleted;
        #endregion

        #region Construction/Destruction
        public SaveEditTrack(Worker.SaveTrackWorker worker, bool bIsCopy = false)
        {
            if (this.m_pSaveWorker == null)
            {
                this.m_pSaveWorker = worker;
            }
            // The copy flag is fixed for the instance and passed to the worker on every Execute.
            this.m_bIsCopy = bIsCopy;
        }
        #endregion

        #region Public methods

        public void Execute(double cutStartTime, double cutEndTime)
        {
            try
            {
                AppInfo.MusicInfo.DisableWatchers();
                // The selected record track is read at call time, so a selection change during the
                // save does not affect this run.
                SaveTrackWorkerData data = new SaveTrackWorkerData(AppInfo.MusicInfo.SelectedRecordTrack, m_pSaveWorker, this.m_bIsCopy, cutStartTime, cutEndTime);
                // A new background worker is created on each call and kept in the shared field,
                // because DoWork and the completion handler both read UserData from it.
                thread = new Common.AshBackgroundWorker();
                thread.WorkerSupportsCancellation = true;
                thread.DoWork += thread_DoWork;
                thread.RunWorkerCompleted += thread_RunWorkerCompleted;
                thread.RunWorkerAsync(data);
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
        }

        private void thread_DoWork(object sender, DoWorkEventArgs e)
        {
            SaveTrackWorkerData data = (SaveTrackWorkerData)e.Argument;
            Worker.SaveTrackWorker worker = data.Worker;
            if (worker != null)
            {
                // The progress handler is attached only while the synchronous worker.Execute runs
                // on this thread.
                worker.Progress += worker_Progress;
                worker.Execute(data.Track, data.IsCopy, data.CutStartTime, data.CutEndTime);
                worker.Progress -= worker_Progress;
                // The result goes back through UserData rather than e.Result, and the completion
                // handler casts it back to a Peru.Uri.
                this.thread.UserData = worker.TargetUri;
            }
            else
            {
                SaveEditTrack.log.Warning("SaveEditTrack.thread_DoWork: worker = null");
            }
        }

        private void thread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception thrown in DoWork arrives here as e.Error. It is only logged, and
            // subscribers are still notified.
            if (e.Error != null)
            {
                log.Exception(e.Error);
            }
            // UserData stays null when there was no worker or the save failed, and the completion
            // event then reports a null target.
            Peru.Uri targetURI = (Peru.Uri)this.thread.UserData;
            if (SaveTrackCompleted != null)
            {
                SaveTrackCompleted(targetURI);
            }

            // Watchers are turned back on only after subscribers have handled the result and the
            // background worker is released.
            if (this.thread != null) this.thread.Dispose();
            this.thread = null;
            AppInfo.MusicInfo.EnableWatchers();
        }


        /// <summary>
        /// Turns the fractional progress into a whole percentage by truncating it, so 0.378 becomes
        /// 37 and any value of zero or below becomes 0.
        /// </summary>
        private bool worker_Progress(Types.ProgressType progressType, string progressText, double progress)
        {
            int newValue = 0;
            if (progress > 0.0)
            {
                newValue = (int)(100.0 * progress / 1.0);
            }

            //All UI-Actions must be done in UIDispatcher. Otherwise porgressbar will break.
            Application.Current.Dispatcher.Invoke(delegate
            {
                // Dispatcher.Invoke is synchronous, so the save thread waits until the label
                // update has run on the UI thread.
                AppInfo.MainWindow.SetProgressLabel(newValue);
            }
            );
            // Always reports true back to the save worker, whatever the progress value.
            return true;
        }
        #endregion
    }
}
