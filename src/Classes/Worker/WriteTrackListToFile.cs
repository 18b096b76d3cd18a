/*
 * Base class for workers that encode an editor Track into a file. DoWriteTrackListToFile checks
 * its inputs, turns the track into XML with TrackXmlWriter and passes the XML to
 * DoWriteXmlTrackToFile. That method opens an AudioSource in the codec's sample format and runs a
 * TrackConverter into the target Uri. Progress reaches the subclass's AudioConvert_CallbackFunc
 * through one delegate, created in the constructor and attached to each converter.
 */
using System;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using AudioRecorderFree.Interfaces;

namespace AudioRecorderFree.Classes.Worker
{
    public abstract class WriteTrackListToFile
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Created once per worker and attached to every converter this instance runs.
        /// </summary>
        private MusicStudio.Interop.Classes.AudioEncoder.AudioEncoderCallback progressCallback;
        /// <summary>
        /// Subclasses report progress from here, and the bool they return is handed back to the
        /// converter as the callback's result.
        /// </summary>
        protected abstract bool AudioConvert_CallbackFunc(double progress, int streamIndex);

        public WriteTrackListToFile()
        {
            this.progressCallback = new MusicStudio.Interop.Classes.AudioEncoder.AudioEncoderCallback(this.AudioConvert_CallbackFunc);
        }


        /// <summary>
        /// Every input is checked before any work starts, and a missing or non-file argument
        /// throws.
        /// </summary>
        protected void DoWriteTrackListToFile(AudioRecorderFree.Classes.Editor.Track track, ICodec codec, Peru.Uri targetURI)
        {
            if (track == null)
            {
                throw new ArgumentNullException("DoWriteTrackListToFile: track = null");
            }
            if (codec == null)
            {
                throw new ArgumentNullException("DoWriteTrackListToFile: codec = null");
            }
            if (targetURI == null)
            {
                throw new ArgumentNullException("DoWriteTrackListToFile: targetURI = null");
            }
            if (targetURI.IsEmpty || targetURI.IsFolder)
            {
                throw new ArgumentNullException("DoWriteTrackListToFile: targetURI is no file");
            }

            string xmlTrack = AudioRecorderFree.Classes.Editor.TrackXmlWriter.createXmlFromTrack(track);
            DoWriteXmlTrackToFile(xmlTrack, codec, targetURI);
        }

        /// <summary>
        /// An empty XML string throws ArgumentException; the other checks throw
        /// ArgumentNullException.
        /// </summary>
        protected void DoWriteXmlTrackToFile(string xmlTrack, ICodec codec, Peru.Uri targetURI)
        {
            if (xmlTrack == null)
            {
                throw new ArgumentNullException("DoWriteXmlTrackListToFile: xmlTrackList = null");
            }
            if (xmlTrack.Length < 1)
            {
                throw new ArgumentException("DoWriteXmlTrackListToFile: xmlTrackList is empty");
            }
            if (codec == null)
            {
                throw new ArgumentNullException("DoWriteXmlTrackListToFile: codec = null");
            }
            if (targetURI == null)
            {
                throw new ArgumentNullException("DoWriteXmlTrackListToFile: targetURI = null");
            }
            if (targetURI.IsEmpty || targetURI.IsFolder)
            {
                throw new ArgumentNullException("DoWriteXmlTrackListToFile: targetURI is no file");
            }

            MusicStudio.Interop.Classes.AudioSource pAudioSource = null;
            try
            {
                pAudioSource = new MusicStudio.Interop.Classes.AudioSource(xmlTrack, codec.SampleRate, codec.Channels, codec.BytesPerSample);
                // A source that is not ok throws with the XML in the message, and the finally
                // block below still disposes the source.
                if (pAudioSource == null || !pAudioSource.IsOk)
                {
                    throw new Exception("could not create audio source from trackxml: " + xmlTrack);
                }

                TrackConverter pConverter = new TrackConverter(pAudioSource, codec, targetURI, false);
                pConverter.ConvertCallback = this.progressCallback;
                pConverter.Execute();
            }
            catch (MusicStudio.Interop.Exceptions.MusicStudioInteropException ex)
            {
                // Only interop exceptions are logged here; every exception still propagates to the
                // caller.
                log.Exception(ex);
                throw;
            }
            finally
            {
                // The source is disposed on every path, and then a full collection with finalizers
                // runs after each write.
                if (pAudioSource != null)
                {
                    pAudioSource.Dispose();
                }
                pAudioSource = null;

                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
    }
}
