/*
 * Represents a piece of an audio source placed on a timeline. SourceStartTime and SourceEndTime
 * select the range inside the source in seconds, TrackStart places that range, and Duration and
 * TrackEnd are derived from these values. The track owns its Uri and disposes it both when a new
 * one is set and when the track is disposed, which is why Clone and CutAt give each copy its own
 * Uri through SetUri. CutAt splits one track into two by moving the source boundary between them.
 */
using System;
using System.Reflection;
using System.Text;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace AudioRecorderFree.Classes.Editor
{
    public class Track : ICloneable, IDisposable
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Set once disposal has run, so later Dispose calls leave the Uri alone.
        /// </summary>
        private bool m_bIsDisposed = false;

        /// <summary>
        /// Starts with no Uri and an empty range from 0 to 0.
        /// </summary>
        public Track()
        {
            this.Uri = null;
            init(0, 0);
        }

        public Track(Peru.Uri uri, double fSourceStartTime, double fSourceEndTime)
        {
            this.SetUri(uri);
            init(fSourceStartTime, fSourceEndTime);
        }
        public Track(double fSourceStartTime, double fSourceEndTime, string sUri)
        {
            this.SetUri(sUri);
            init(fSourceStartTime, fSourceEndTime);
        }
        
        
        /// <summary>
        /// Runs Dispose when the object is collected without an explicit Dispose call.
        /// </summary>
        ~Track()
        {
            Dispose();
        }

        private void init(double fSourceStartTime, double fSourceEndTime)
        {
            this.SourceStartTime = fSourceStartTime;
            this.SourceEndTime = fSourceEndTime;
        }

        public Peru.Uri Uri { get; protected set; }

        /// <summary>
        /// Goes through the string form, so the track holds a Uri built by PeruUriFromString rather
        /// than the caller's object. A null or empty Uri becomes an empty string, which leaves Uri
        /// null.
        /// </summary>
        public void SetUri(Peru.Uri uri)
        {
            if (uri == null || uri.IsEmpty)
            {
                SetUri("");
                return;
            }
            SetUri(uri.ToString());
        }
        /// <summary>
        /// Disposes the current Uri first, so callers must not keep using it. A string that
        /// PeruUriFromString cannot parse also leaves Uri null.
        /// </summary>
        public void SetUri(string sUri)
        {
            if (this.Uri != null)
            {
                this.Uri.Dispose();
            }
            this.Uri = Utils.PeruUriFromString(sUri);
        }

        public double SourceStartTime { get; set; }
        public double SourceEndTime { get; set; }
        /// <summary>
        /// Length of the selected source range; it is negative when the end lies before the start.
        /// </summary>
        public double Duration
        {
            get { return this.SourceEndTime - this.SourceStartTime; }
        }



        public double TrackStart { get; set; }
        /// <summary>
        /// Timeline end; for example, TrackStart 10 with a source range of 5 to 25 ends at 30.
        /// </summary>
        public double TrackEnd
        {
            get { return this.TrackStart + this.Duration; }
        }

        /// <summary>
        /// Lists every public property by reflection, one per line, for log messages; a getter that
        /// throws is left out.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(base.ToString());
            sb.Append("\n");
            PropertyInfo[] properties = this.GetType().GetProperties();
            foreach (PropertyInfo pi in properties)
            {
                try
                {
                    var value = pi.GetValue(this, null);
                    sb.AppendLine(pi.Name + ": " + ((value == null) ? "null" : value.ToString()));
                }
                catch (Exception)
                {
                    // Do nothing.
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Worked example: TrackStart 10 and source 5 to 25, so the track spans 10 to 30 on the
        /// timeline. Cutting at 18 gives an offset of 8, so this track keeps source 5 to 13 and the
        /// new track takes source 13 to 25, starting at 18 plus fSilenceBetweenTracks. Cutting at
        /// exactly 30 leaves the new track with zero length, so it is disposed and null is
        /// returned, while this track keeps its full range.
        /// </summary>
        public Track CutAt(double fAtTimeStamp, double fSilenceBetweenTracks = 0)
        {
            // A cut point outside the track's timeline span changes nothing and returns null.
            if (this.TrackStart > fAtTimeStamp || this.TrackEnd < fAtTimeStamp)
            {
                log.Warning("Track.CutAt: Track outside split timestamp (split time: " + fAtTimeStamp + " ): " + this.ToString());
                return null;
            }
            Track pNewTrack = (Track)this.Clone();
            if (pNewTrack == null)
            {
                log.Warning("could not split track (timestamp: " + fAtTimeStamp + ").");
            }
            // The offset is divided by a factor fixed at 1, so timeline seconds map one to one
            // onto source seconds.
            double speedFactor = 1;
            double fDiffTrackStart = fAtTimeStamp - this.TrackStart;
            this.SourceEndTime = this.SourceStartTime + fDiffTrackStart/speedFactor;
            pNewTrack.SourceStartTime = pNewTrack.SourceStartTime + fDiffTrackStart/speedFactor;
            pNewTrack.TrackStart = fAtTimeStamp + fSilenceBetweenTracks;
            if (pNewTrack.Duration <= 0)
            {
                log.Info("Track.CutAt: Cut empty track (split time: " + fAtTimeStamp + " ): " + this.ToString());
                pNewTrack.Dispose();
                return null;
            }
            return pNewTrack;
        }

        /// <summary>
        /// Copies the range and the position. SetUri gives the copy its own Uri, so disposing one
        /// track does not dispose the other's.
        /// </summary>
        public object Clone()
        {
            Track newTrack = new Track();

            newTrack.SetUri(this.Uri);
            newTrack.SourceStartTime = this.SourceStartTime;
            newTrack.SourceEndTime = this.SourceEndTime;
            newTrack.TrackStart = this.TrackStart;

            return newTrack;
        }

        /// <summary>
        /// Locks on the instance so that concurrent Dispose calls dispose the Uri at most once.
        /// </summary>
        protected void DisposeInstance()
        {
            lock (this)
            {
                if (!m_bIsDisposed)
                {
                    if (this.Uri != null)
                    {
                        this.Uri.Dispose();
                    }
                    Uri = null;
                }
                m_bIsDisposed = true;
            }
        }

        /// <summary>
        /// Suppresses finalization after disposing, so the finalizer does not run Dispose again.
        /// </summary>
        public virtual void Dispose()
        {
            DisposeInstance();
            GC.SuppressFinalize(this);
        }
    }
}
