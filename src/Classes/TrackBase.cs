/*
 * Base bindable track item holding a title, derived display titles, a date, a duration, a source
 * URI and a source time range, raising property-change notifications for data binding. Setting
 * Title rebuilds the short title and the tooltip title from the source URI's file name, not from
 * the title value itself. SourceURI keeps its own clone and disposes the previous one when
 * replaced. Disposal clears it through that same setter, once per instance. The icon comes from
 * the application resources when the track is constructed.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows;
using Peru;
using System.Runtime.CompilerServices;

namespace AudioRecorderFree.Classes
{
    public class TrackBase : BaseBindingItem, IDisposable
    {
        #region member data

        /// <summary>
        /// Empty defaults keep TitleShort and TitleLong non-null before Title is ever set.
        /// </summary>
        protected string m_sTitle = "";
        protected string m_sDisplayTitle = "";
        protected string m_sToolTipTitle = "";
        private long m_nDateTime;
        protected double m_fLength;
        protected Peru.Uri m_sourceURI;
        protected double m_fSourceStartTime;
        

        /// Bitmap Image for this track
        private BitmapSource m_pIcon;
        #endregion

        #region construction/destruction
        public TrackBase()
        {
            // The as-cast leaves Icon null when the resource is missing or is not a BitmapSource.
            m_pIcon = Application.Current.Resources["AudioRecorder.AudioTrackImage"] as BitmapSource;
        }


        /// <summary>
        /// Copies only the source URI, title, date and duration; the source start, end and duration
        /// keep their defaults. A null argument returns before the icon is loaded, so Icon stays
        /// null.
        /// </summary>
        public TrackBase(TrackBase baseTrack)
        {
            if (baseTrack == null)
            {
                return;
            }
            // SourceURI goes first: the Title setter derives the short and tooltip titles from it.
            this.SourceURI = baseTrack.SourceURI;
            this.Title = baseTrack.Title;
            this.Date = baseTrack.Date;
            this.Duration = baseTrack.Duration;
            m_pIcon = Application.Current.Resources["AudioRecorder.AudioTrackImage"] as BitmapSource;
        }
        #endregion

        #region properties
        public BitmapSource Icon
        {
            get
            {
                return m_pIcon;
            }
        }

        public string Title
        {
            get
            {
                return m_sTitle;
            }
            set
            {
                m_sTitle = value;
                // The display title comes from the source file name. For example, a file named
                // MyLongRecordingName gives the tooltip MyLongRecordingName and the short title
                // MyLongRecording... after truncation at 15 characters.
                m_sDisplayTitle = Pathes.GetFileNameWithoutExtension(SourceURI);
                m_sToolTipTitle = m_sDisplayTitle;

                if (m_sDisplayTitle.Length > m_trackNameMaxChars)
                {
                    m_sDisplayTitle = m_sDisplayTitle.Substring(0, m_trackNameMaxChars) + "...";
                }

                // All three notifications are raised because one Title assignment changes the
                // title and both derived titles.
                OnPropertyChanged("Title");
                OnPropertyChanged("TitleShort");
                OnPropertyChanged("TitleLong");
            }
        }


        /// <summary>
        /// The character limit for TitleShort, applied only inside the Title setter.
        /// </summary>
        private int m_trackNameMaxChars = 15;


        public string TitleShort
        {
            get
            {
                return m_sDisplayTitle;
            }
            set
            {
                // A value set here is not truncated, and the next Title assignment overwrites it.
                m_sDisplayTitle = value;
                OnPropertyChanged("TitleShort");
            }
        }

        public string TitleLong
        {
            get
            {
                return m_sToolTipTitle;
            }
            set
            {
                m_sToolTipTitle = value;
                OnPropertyChanged("TitleLong");
            }
        }

        public Int64 Date
        {
            get
            {
                // Stored values of zero or below read back as 0.
                if (m_nDateTime <= 0)
                {
                    return 0;
                }
                return m_nDateTime;
            }
            set
            {
                m_nDateTime = value;
                OnPropertyChanged("Date");
            }
        }


        public double Duration
        {
            get
            {
                return m_fLength;
            }
            set
            {
                m_fLength = value;
                // NaN and negative lengths are stored as 0, so setting -2.5 makes Duration read 0;
                // positive values are kept unchanged.
                if (Double.IsNaN(m_fLength))
                {
                    m_fLength = 0;
                }
                else if (m_fLength < 0)
                {
                    m_fLength = 0;
                }
                OnPropertyChanged("Duration");
            }
        }

        public Peru.Uri SourceURI
        {
            get
            {
                return m_sourceURI;
            }
            set
            {
                // The old URI is disposed before the new value is cloned in, so the track owns its
                // copy and the caller keeps its own object. No property change is raised for
                // SourceURI.
                if (m_sourceURI != null)
                {
                    m_sourceURI.Dispose();
                }
                m_sourceURI = Utils.ClonePeruUri(value);
            }
        }


        public double SourceStartTime
        {
            get
            {
                return m_fSourceStartTime;
            }
            set
            {
                m_fSourceStartTime = value;
                OnPropertyChanged("SourceStartTime");
            }
        }

        protected double m_fSourceEndTime = -1;
        public double SourceEndTime
        {
            get
            {
                return m_fSourceEndTime;
            }
            set
            {
                m_fSourceEndTime = value;
                OnPropertyChanged("SourceEndTime");
            }
        }

        protected double m_fSourceDuration = -1;
        public double SourceDuration
        {
            get
            {
                return m_fSourceDuration;
            }
            set
            {
                m_fSourceDuration = value;
                OnPropertyChanged("SourceDuration");
            }
        }

        #endregion


        #region disposal

        protected bool m_bIsDisposed;

        /// <summary>
        /// Synchronized locks the instance, so concurrent Dispose calls run one after another and
        /// only the first clears the source URI.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected virtual void DisposeInstance()
        {
            if (!m_bIsDisposed)
            {
                // Assigning null goes through the SourceURI setter, which disposes the held URI.
                SourceURI = null;
            }
            m_bIsDisposed = true;
        }

        public virtual void Dispose()
        {
            DisposeInstance();
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
