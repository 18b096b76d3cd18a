/*
 * Saves a time range of a MusicTrack's source file with the codec selected in the application's
 * properties, either over the source file or to a new "Copy" file in the selected folder. Execute
 * reads the whole file into an editor Track, trims it to the cut range and hands it to
 * DoWriteTrackListToFile from the base class. Encoder progress comes back through
 * AudioConvert_CallbackFunc and is forwarded to the Progress event, whose handler can stop the
 * encoder by returning false. Results are read afterwards from TargetUri, Aborted and LastError.
 */
using System;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using AudioRecorderFree.Classes.Editor;
using Playlist.Interop;

namespace AudioRecorderFree.Classes.Worker
{
    public class SaveTrackWorker : WriteTrackListToFile
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Collects the messages of the errors set through LastError, one per line.
        /// </summary>
        private String m_logFileContent = "";
        public event Types.ProgressHandler Progress;

        private System.Exception m_lastError = null;

        private Peru.Uri m_pTargetURI = null;

        /// <summary>
        /// Progress last sent to listeners; the value -1 makes the first report always pass the
        /// threshold.
        /// </summary>
        private double lastProgress = -1;

        public SaveTrackWorker()
            : base()
        {
        }


        /**
         * Writes the cut part of the track to the source file or to a copy.
         */

        public void Execute(MusicTrack pMusicTrack, bool bIsCopy, double cutStartTime, double cutEndTime)
        {
            // Exceptions never leave this method. Callers learn the outcome only through TargetUri,
            // which is null after a failure or an abort, Aborted and LastError.
            try
            {
                MusicTrack pTrack = pMusicTrack;

                if (Aborted) return;

                if (pTrack == null) return;

                AudioRecorderFree.Classes.Editor.Track pEditorTrack = AudioRecorderFree.Classes.Editor.TrackUtils.createTrackFromUri(pTrack.SourceURI, false, null);
                if (pEditorTrack == null)
                {
                    throw new Exception("Could not load track data for file: " + pTrack.SourceURI.Filename);
                }

                // A cutEndTime of zero or less keeps the source's full length, so a cut from 10 to
                // 0 on a 180 s file saves 10 to 180.
                pEditorTrack.SourceStartTime = cutStartTime;
                if (cutEndTime > 0)
                {
                    pEditorTrack.SourceEndTime = cutEndTime;
                }
                pEditorTrack.TrackStart = 0;

                PropertiesInfo pInfo = AppInfo.PropertiesInfo;
                AudioRecorderFree.Interfaces.ICodec pCodec = null;
                m_pTargetURI = null;

                if (pInfo != null && pInfo.Codec != null)
                {
                    if (bIsCopy)
                    {
                        // Builds the copy name from the source name without its extension, then "
                        // - ", the translated word for Copy and the codec's first extension; for
                        // example, "song - Copy" followed by that extension.
                        string sFileName = (Peru.Pathes.GetFileNameWithoutExtension(pTrack.SourceURI) + " - %COPY%").Replace("%COPY%", Ash_Lang2.Interop.Lang._("AudioRecorder.SaveTrackWorker.copy",  "Copy")) + pInfo.Codec.FileExtension[0];
                        
                        try
                        {
                            // A failure here leaves the target null, which the check below turns
                            // into an ArgumentException.
                            m_pTargetURI = AudioRecorderFree.Classes.FilenameGenerator.Generate(pInfo.SelectedFolder, sFileName, true);
                        }
                        catch (Exception ex)
                        {
                            log.Exception(ex);
                            m_pTargetURI = null;
                        }
                    }
                    else
                    {
                        // Overwrites the source file itself, encoded with the selected codec. The
                        // worker owns a copy of the track's URI, as it owns a generated one.
                        m_pTargetURI = Utils.ClonePeruUri(pTrack.SourceURI);
                    }

                    pCodec = pInfo.Codec;
                }
                else
                {
                    // Without properties or a codec the target stays null, so the write below
                    // fails with an ArgumentException and LastError is set.
                    log.Warning("AudioRecordingDevice: Missing Project or codec for recording.");
                }

                try
                {
                    if (m_pTargetURI == null || m_pTargetURI.IsEmpty || m_pTargetURI.IsFolder)
                    {
                        throw new ArgumentException("SaveTrackWorker - invalid targetURI");
                    }
                    DoWriteTrackListToFile(pEditorTrack, pCodec, m_pTargetURI);
                }
                catch (Exception ex)
                {
                    // Logs which file failed and rethrows, so the outer catch records LastError
                    // and disposes the target.
                    if (m_pTargetURI != null)
                    {
                        log.Info("SaveTrackWorker - Error while writing file: " + m_pTargetURI);
                    }
                    else
                    {
                        log.Info("SaveTrackWorker - Error while writing file");
                    }
                    log.Exception(ex);
                    throw;
                }


                // On abort the target is disposed and cleared, so TargetUri reports no output.
                if (Aborted)
                {
                    if (m_pTargetURI != null)
                    {
                        m_pTargetURI.Dispose();
                    }
                    m_pTargetURI = null;
                }
            }
            catch (Exception ex)
            {
                log.Exception(ex);
                LastError = ex;
                if (m_pTargetURI != null)
                {
                    m_pTargetURI.Dispose();
                }
                m_pTargetURI = null;
            }
            finally
            {
                // Runs on every exit, including the early returns: it clears the MusicStudio
                // temporary data and forces a full collection.
                MusicStudio.Interop.MusicStudio.ClearTempDataMemoryManager();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return;
        }
        
        public virtual bool Aborted { get; set; }

        public Peru.Uri TargetUri
        {
            get { return m_pTargetURI; }
        }


        /// <summary>
        /// Called by the encoder at each progress step; a NaN progress is reported to listeners as
        /// 0. Once Aborted is set the method returns false, which is the converter's signal to
        /// stop.
        /// </summary>
        protected override bool AudioConvert_CallbackFunc(double progress, int streamIndex)
        {
            double finalprogress = progress;

            if (HasProgressListener())
            {
                if (double.IsNaN(progress))
                {
                    log.Warning("AudioConvertCallbackFunc: parameter 'progress' of type double is 'NaN'");
                    finalprogress = 0.0;
                }
                fireProgress(Types.ProgressType.CONVERTING, "", finalprogress);
            }
            return !Aborted;
        }


        /**
         * return true if progessWorker is running
         */
        private bool HasProgressListener()
        {
            return (Progress != null) ? true : false;
        }

        /**
         * fire progress to progressWorker or launcher to inform them about progress status
         */
        protected void fireProgress(Types.ProgressType progressType, string progressText, double progress)
        {
            // Throttles reports: a report is sent only when progress has grown by at least 0.005
            // since the last one or has gone back. For example, after 0.30 a value of 0.302 is
            // skipped, 0.31 is sent, and a drop to 0.1 is also sent. The handler's answer
            // overwrites Aborted, so a true return also clears an earlier abort.
            if (Progress != null && (progress - lastProgress >= 0.005 || progress < lastProgress))
            {
                lastProgress = progress;
                Aborted = !Progress(progressType, progressText, progress);
            }
        }

        public virtual Exception LastError
        {
            get { return m_lastError; }
            protected set
            {
                // Setting the same error again adds nothing to the collected messages; setting
                // null clears the error without adding text.
                if (m_lastError == value) return;
                m_lastError = value;
                if (m_lastError != null && m_logFileContent != null)
                {
                    m_logFileContent += m_lastError.Message + Environment.NewLine;
                }
            }
        }
    }
}
