/*
 * Encodes either a MusicTrack's source file or a supplied AudioSource into the format described by
 * an ICodec. Execute checks the target and input, builds the source if needed, and encodes into a
 * temp file derived from the target. It then moves that temp file onto the target. A finally block
 * disposes what Execute created, deletes any leftover temp file and forces a garbage collection.
 * Progress comes from the encoder through a callback, by default AudioConvertCallbackFunc. That
 * callback updates the track, raises Progress and returns the inverse of Aborted to the encoder.
 * OnDoThrowEncoderException lets a caller decide whether an encoding failure is rethrown.
 */
using LangID2.Interop;
using MusicStudio.Interop.Classes;
using System;
using System.IO;
using System.Windows;
using Peru;
using AudioRecorderFree.Interfaces;

namespace AudioRecorderFree.Classes
{
    public class TrackConverter
    {
        #region private members
        /// <summary>
        /// Each constructor sets exactly one of track and source; the other stays null.
        /// </summary>
        private MusicTrack track;
        private AudioSource source;
        private Peru.Uri targetURI;
        private bool tempFile;
        private bool aborted;
        private ICodec codec;
        private AudioEncoder.AudioEncoderCallback progressCallback;
        #endregion

        #region constructor/destructor

        /// <summary>
        /// A handler returning true makes Execute rethrow the encoder exception. Returning false
        /// swallows it, and Execute goes on to cleanup and the move.
        /// </summary>
        public delegate bool OnDoThrowEncoderExceptionHandler(Exception ex);
        /// <summary>
        /// Consturctor with source[File]MusicTrack as paramter.
        /// </summary>
        /// <param name="track">Source [file]music track</param>
        /// <param name="targetURI">Conversion output file.</param>
        /// <param name="tempFile">True - output file is a temp file. False output file is ther regular target file.</param>
        public TrackConverter(MusicTrack track, ICodec codec, Peru.Uri targetURI, bool tempFile)
        {
            Aborted = false;
            this.track = track;
            this.init(codec, targetURI, tempFile);
        }

        /// <summary>
        /// Constructor with raw AudioSource as parameter.
        /// <param name="source">Converter source.</param>
        /// </summary>
        /// <param name="targetURI">Conversion output file.</param>
        /// <param name="tempFile">True - output file is a temp file. False output file is ther regular target file.</param>
        public TrackConverter(AudioSource source, ICodec codec, Peru.Uri targetURI, bool tempFile)
        {
            Aborted = false;
            this.source = source;
            this.init(codec, targetURI, tempFile);
        }

        /// <summary>
        /// Common initialization code for converter constructors.
        /// </summary>
        /// <param name="targetURI">Conversion output file.</param>
        /// <param name="tempFile">True - output file is a temp file. False output file is ther regular target file.</param>
        private void init(ICodec codec, Peru.Uri targetURI, bool tempFile)
        {
            this.targetURI = targetURI;
            this.tempFile = tempFile;
            this.codec = codec;
            // Only the track constructor sets track before calling init, so the temp target is
            // recorded on the track only in that case.
            if (tempFile && track != null)
            {
                track.TempSourceURI = this.targetURI;
            }
        }
        #endregion

        #region public methods/events
        public event Types.ProgressHandler Progress;
        public event OnDoThrowEncoderExceptionHandler OnDoThrowEncoderException;


        /// <summary>
        /// Convert audio file or direct audio stream to the respective audio codec (MP3, Ogg) format.
        /// </summary>
        public void Execute()
        {
            // All argument checks run before any temp file, format or encoder is created.
            if (targetURI == null || targetURI.IsEmpty)
            {
                throw new ArgumentException("Missing target file path.");
            }

            if (targetURI.IsFolder)
            {
                throw new ArgumentException("Target path is not a file path.");
            }

            // With a raw AudioSource the track checks are skipped.
            if (source == null)
            {
                if (track == null || track.SourceURI == null || track.SourceURI.IsEmpty || track.SourceURI.IsFolder)
                {
                    throw new ArgumentException("Missing track or track source URI.");
                }
            }

            // Encoding writes to this temp file, and the target path is written only by the final
            // move.
            Peru.Uri fileUri = Utils.getTempFileUri(targetURI);
            if (fileUri == null)
            {
                throw new Exception(String.Format("Could not create temp file name for '{0}'", Utils.PeruUriToString(targetURI)));
            }

            bool autoCreated = false;
            AudioFormat outputFormat = null;
            AudioEncoder encoder = null;
            try
            {
                if (source == null && track != null)
                {
                    // autoCreated marks the source as owned by this call, so the cleanup paths
                    // dispose it; a caller-supplied source is not disposed.
                    source = Utils.CreateAudioSourceFromMusicTrack(track, this.codec, true);
                    autoCreated = true;
                }
            
                // The error is chosen in order: no track or URI gives a generic error, a missing
                // file gives FileNotFoundException, and anything else gives an error naming the
                // file.
                if (source == null || !source.IsOk)
                {
                    if (track == null || track.SourceURI == null)
                    {
                        throw new Exception("Could not create AudioSource.");
                    }
                    else if (!Peru.System.FileExists(track.SourceURI)) 
                    {
                        throw new System.IO.FileNotFoundException("The file '" + Utils.PeruUriToString(track.SourceURI) + "' is missing.");
                    }
                    else
                    {
                        throw new Exception("Could not create AudioSource for file '" + Utils.PeruUriToString(track.SourceURI) + "'.");
                    }
                }

                // The open state is recorded before encoding, so afterwards the source is closed
                // only if it was not already open.
                bool isSourceOpen = source.IsOpened;

                // The codec stores bit rates in kilobits, so a nominal 128 is passed as 128000.
                outputFormat = new AudioFormat(fileUri,
                    codec.SampleRate, codec.Channels, codec.BytesPerSample, 
                    codec.AudioQuality,
                    codec.KBitRateNominal * 1000,
                    codec.KBitRateMin * 1000,
                    codec.KBitRateMax * 1000);

                if (outputFormat == null || !outputFormat.IsOk)
                {
                    if (track != null && track.SourceURI != null) { 
                        throw new Exception("Could not find target AudioFormat for file '" + Utils.PeruUriToString(track.SourceURI) + "'.");
                    } else
                    {
                        throw new Exception("Could not find target AudioFormat.");
                    }
                    
                }

                // A callback set through ConvertCallback is kept. Because the finally block clears
                // it, a custom callback applies to one Execute only.
                if (progressCallback == null)
                {
                    progressCallback = AudioConvertCallbackFunc;
                }

                // Create output directory if needed
                Peru.Uri parentDirURI = targetURI.ParentFolderURI;
                // The folder is created only when missing and then checked again, since
                // CreateFolder's outcome is not read directly.
                if (parentDirURI != null && parentDirURI.IsFolder && !Peru.System.FolderExists(parentDirURI))
                {
                    Peru.System.CreateFolder(parentDirURI, false);

                    if (!Peru.System.FolderExists(parentDirURI))
                    {
                        // The path text is captured before the URI is disposed, so the message can
                        // still name it.
                        string sParentDir = Utils.PeruUriToString(parentDirURI);
                        parentDirURI.Dispose();
                        throw new UnauthorizedAccessException(String.Format("Could not create target directory '{0}'", sParentDir));
                    }
                }
                if (parentDirURI != null)
                {
                    parentDirURI.Dispose();
                }
                parentDirURI = null;

                // Start conversion.
                try
                {
                    encoder = new AudioEncoder(source, outputFormat);
                    encoder.Callback = progressCallback;
                    // Encode runs synchronously on the calling thread and invokes the progress
                    // callback while it works.
                    encoder.Encode();
                    encoder.Callback = null;
                    encoder.Dispose();
                    encoder = null;
                }
                catch (Exception ex)
                {
                    // Without a handler the exception is always rethrown; with one, its return
                    // value decides.
                    if (OnDoThrowEncoderException == null)
                    {
                        throw;
                    } else
                    {
                        if (OnDoThrowEncoderException.Invoke(ex))
                        {
                            throw;
                        }
                    }
                } finally
                {
                    if (encoder != null)
                    {
                        encoder.Callback = null;
                        encoder.Dispose();
                    }
                    encoder = null;
                }
                // Free resources.
                if (outputFormat.IsOpened)
                {
                    outputFormat.Close();
                }
                outputFormat.Dispose();
                outputFormat = null;

                // Closes only a source that was not already open before encoding began.
                if (!isSourceOpen)
                {
                    source.Close();
                }

                if (autoCreated && source != null)
                {
                    source.Dispose();
                }
                // Clearing the field means an instance built from a raw AudioSource can run
                // Execute once; a second call has neither source nor track and fails validation.
                source = null;

                // Move file to target
                Peru.System.MoveFile(fileUri, targetURI, true);
            }
            finally
            {
                // On success everything here was already nulled, so these disposals act only on
                // exception paths.
                if (encoder != null)
                {
                    encoder.Callback = null;
                    encoder.Dispose();
                }
                encoder = null;

                if (outputFormat != null)
                {
                    outputFormat.Dispose();
                }
                outputFormat = null;

                if (autoCreated && source != null)
                {
                    // The AudioSource was automatically created by us
                    // So it's good style to dispose it now here.
                    source.Dispose();
                    source = null;
                }

                // Delete temp file (ignore errors)
                if (fileUri != null)
                {
                    // Cleanup errors are ignored so they cannot replace an exception already
                    // propagating out of Execute.
                    try
                    {
                        if (Peru.System.FileExists(fileUri))
                        {
                            Peru.System.DeleteFile(fileUri);
                        }
                    }
                    catch (Exception) { }
                    fileUri.Dispose();
                }
                fileUri = null;

                if (progressCallback != null)
                {
                    progressCallback = null;
                }
                // Runs at the end of every Execute, on success or failure, and blocks until
                // pending finalizers finish.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        public AudioEncoder.AudioEncoderCallback ConvertCallback
        {
            get
            {
                return progressCallback;
            }
            set
            {
                progressCallback = value;
            }
        }


        /// <summary>
        /// Reports progress only when a track is present; a converter built from a raw source
        /// updates nothing and raises no Progress. The localized text falls back to a default with
        /// %TRACKNAME% replaced by the track's file name.
        /// </summary>
        public bool AudioConvertCallbackFunc(double progress, int streamIndex)
        {
            if (track != null)
            {
                track.Progress = progress;
                string progressText = Ash_Lang2.Interop.Lang._("AudioRecorder.trackconverting.progresstext.converting", "Converting: %TRACKNAME%");
                progressText = progressText.Replace("%TRACKNAME%", track.Filename);
                track.ProgressText = progressText;
                if (this.Progress != null)
                {
                    Progress(Types.ProgressType.CONVERTING, progressText, progress);
                }
            }
            // Setting Aborted to true makes every later callback return false to the encoder.
            return !Aborted;
        }
        #endregion

        #region public properties
        /// <summary>
        /// Aborted is reset only in the constructors, not at the start of each Execute.
        /// </summary>
        public bool Aborted {
            get
            {
                return aborted;
            }
            set
            {
                aborted = value;
            }
        }

        public MusicTrack Track
        {
            get
            {
                return track;
            }
        }

        #endregion

    }
}
