/*
 * Runs beat detection on a background worker for a queue of MusicTracks. AddTrack and RemoveTrack
 * change the queue from other threads under a lock on the list. The work loop analyses the head
 * track outside the lock, then writes its tempo and recommended start and end times back and
 * removes it, but only if it is still the head. The loop ends when the queue is empty or
 * cancellation is requested; cancelling also stops a running analysis through the progress
 * callback.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;

using Common;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

using MusicStudio.Interop.Classes;


using AudioRecorderFree.Interfaces;
using AudioRecorderFree.Classes.Editor;

namespace AudioRecorderFree.Classes.Worker
{
    public class BeatFinderWorker : AshBackgroundWorker
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Pending tracks, head first; the list is also the lock object shared by the worker's
        /// methods.
        /// </summary>
        private List<MusicTrack> aTracks = new List<MusicTrack>();

        public BeatFinderWorker() : base()
        {
            // Needed so that CancellationPending can become true; both the loop and the progress
            // callback poll it.
            WorkerSupportsCancellation = true;

            this.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BeatFinderWorker_DoWork);
        }

        ~BeatFinderWorker()
        {
            this.DoWork -= new System.ComponentModel.DoWorkEventHandler(this.BeatFinderWorker_DoWork);
        }

        /// <summary>
        /// Marks the track as loading and queues it once; a track that is already queued is
        /// ignored.
        /// </summary>
        public void AddTrack(MusicTrack track)
        {
            if (track == null) return;
            lock (aTracks)
            {
                if (!aTracks.Contains(track))
                {
                    track.IsLoadingBeats = true;
                    aTracks.Add(track);
                }
            }
        }

        /// <summary>
        /// A track removed while it is being analysed keeps its old values, because the head check
        /// in the loop then fails and the results are dropped.
        /// </summary>
        public void RemoveTrack(MusicTrack track)
        {
            if (track == null) return;
            lock (aTracks)
            {
                aTracks.Remove(track);
            }
        }

        private void BeatFinderWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            MusicTrack pTrack = null;
            AudioSource pAudioSource = null;
            while (true)
            {
                pTrack = null;
                double beatsPerMinute = 0;
                double fRecommendedStartTime = 0;
                double fRecommendedEndTime = -1;

                if (CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                lock (aTracks)
                {
                    // An empty queue ends the work, so tracks added afterwards need a new run of
                    // the worker.
                    if (aTracks.Count <= 0) break;
                    pTrack = aTracks[0];
                }

                // A head track that is not playable yet stays at the head, and the loop polls
                // every 10 ms until it becomes playable or is removed.
                if (pTrack == null || !pTrack.IsPlayable)
                {
                    Thread.Sleep(10);
                    continue;
                }

                try
                {
                    // Opens the track's range at 44100 Hz, two channels and two bytes per sample,
                    // left open for the analysis.
                    pAudioSource = Utils.CreateAudioSourceFromMusicTrack(pTrack, 44100, 2, 2, true);
                    if (CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }
                    if (pAudioSource != null && pAudioSource.IsOk)
                    {
                        using (MusicStudio.Interop.Classes.BeatFinder beatFinder = new MusicStudio.Interop.Classes.BeatFinder(pAudioSource, beatFinderProgressCallback, -1, -1, false))
                        {
                            beatsPerMinute = beatFinder.BeatsPerMinute;
                            fRecommendedStartTime = beatFinder.RecommendedStartTime;
                            fRecommendedEndTime = beatFinder.RecommendedEndTime;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On failure the defaults, 0 BPM and an end time of -1, are still written back
                    // below, so the track leaves the queue.
                    log.Info("BeatFinderWorker - Error while analyzing file: " + pTrack.SourceURI);
                    log.Exception(ex);
                    beatsPerMinute = 0;
                    fRecommendedStartTime = 0;
                    fRecommendedEndTime = -1;
                }
                finally
                {
                    if (pAudioSource != null)
                    {
                        pAudioSource.Dispose();
                    }
                    pAudioSource = null;
                }
                // after stream analyzation finished: set bpm value after sample reading
                if (!CancellationPending)
                {
                    // Reached only when cancellation was not requested; on cancel the results are
                    // dropped and the track stays queued.
                    lock (aTracks)
                    {
                        if (aTracks.Count > 0 && aTracks[0] == pTrack) // check if track was deleted while sample reading
                        {
                            aTracks.RemoveAt(0);
                            pTrack.BeatsPerMinute = beatsPerMinute;
                            pTrack.RecommendedStartTime = fRecommendedStartTime;
                            pTrack.RecommendedEndTime = fRecommendedEndTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returning false asks BeatFinder to stop as soon as cancellation is requested.
        /// </summary>
        bool beatFinderProgressCallback(double fProgress)
        {
            return CancellationPending ? false : true;
        }
    }
}
