/*
 * Creates editor tracks: one from a media Uri, which is opened to read its duration, and a test
 * track over a given range.
 */
using System;
using System.Collections.Generic;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using AudioRecorderFree.Classes.Worker;

namespace AudioRecorderFree.Classes.Editor
{
    public class TrackUtils
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public delegate Boolean CreateTrackFromUriHandler(Peru.Uri uri, double fProgress);

        /// <summary>
        /// Opens the Uri as an audio source at 44100 Hz, two channels and two bytes per sample,
        /// only to learn its duration, then returns a track covering source 0 to that duration. A
        /// null, empty or folder Uri gives null, as does a source that is not ok. An exception is
        /// logged, and whatever track was built so far is returned.
        /// </summary>
        public static Track createTrackFromUri(Peru.Uri uri, bool bFetchStreamSamples,
            CreateTrackFromUriHandler callback)
        {
            if (uri == null || uri.IsEmpty || uri.IsFolder) 
            {
                return null;
            }
            Track pTrack = null;
            MusicStudio.Interop.Classes.AudioSource pAudioSource = null;

            try
            {
                pAudioSource = new MusicStudio.Interop.Classes.AudioSource(uri, 44100, 2, 2, bFetchStreamSamples);
                if(pAudioSource != null && pAudioSource.IsOk)
                {
                    pTrack = new Track(uri, 0, pAudioSource.Duration);
                    // Disposed and cleared here so the finally block does not dispose it a second
                    // time.
                    pAudioSource.Dispose();
                    pAudioSource = null;
                }
                return pTrack;
            }
            catch (Exception ex)
            {
                log.Info("createTrackFromUri Exception for: " + uri);
                log.Exception(ex);
                return pTrack;
            }
            finally
            {
                if (pAudioSource != null)
                {
                    pAudioSource.Dispose();
                }
                pAudioSource = null;
            }
        }


        /// <summary>
        /// Builds a track with no Uri over the given source range, placed at fTrackStart. The
        /// sample count is the full source duration divided by the 0.01 s interval, truncated, plus
        /// one so both ends get a value. Left values follow the sine and right values the cosine of
        /// the time in seconds, scaled by fMaxAmplitude.
        /// </summary>
        public static Track createTestTrackWithAmplitudeData(double fTrackStart, double fSourceStart, double fSourceEnd, double fCompleteSourceDuration, double fMaxAmplitude)
        {
            Track sourceTrack = new Track(null, fSourceStart, fSourceEnd);
            sourceTrack.TrackStart = fTrackStart;
            
            int nSampleCount = (int)(fCompleteSourceDuration / TrackConstants.TrackValueInterval) + 1;
            List<float> leftAmpl = new List<float>();
            List<float> rightAmpl = new List<float>();

            for (int counter = 0; counter < nSampleCount; counter++)
            {
                double fTime = counter * TrackConstants.TrackValueInterval;

                leftAmpl.Add((float)(Math.Sin(fTime) * fMaxAmplitude));
                rightAmpl.Add((float)(Math.Cos(fTime) * fMaxAmplitude));
            }
            return sourceTrack;
        }
    }
}
