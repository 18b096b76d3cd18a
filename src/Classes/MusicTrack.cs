using System;
using System.IO;

namespace AudioRecorderFree.Classes
{
	/// <summary>
	/// Extension of the <see cref="TrackBase" />, used in music tracks
	/// </summary>
	public class MusicTrack : TrackBase
	{
		/// <summary>
		/// Progress, ProgressText and Converted only hold and announce the values set on them; this
		/// class never computes them.
		/// </summary>
		private double progress = 0;
		private string progressText = "";
		private bool converted = false;

		private long estimatedFileSize = 0;
		private long fileSize = 0;

		#region Construction & destruction
		/// <summary>
		/// Constructor
		/// </summary>
		public MusicTrack()
		{
			IsChecked = true;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="baseTrack">the track to read initial values from</param>
		public MusicTrack(TrackBase baseTrack)
			: base(baseTrack)
		{
			IsChecked = true;
			// A null source track leaves the new track not dirty; otherwise the source's Dirty
			// flag is carried over.
			Dirty = (baseTrack == null) ? false : baseTrack.Dirty;
		}

		/// <summary>
		/// Destructor
		/// makes sure that <see cref="Dispose()" /> is called also when deleting the object normally.
		/// </summary>
		~MusicTrack()
		{
			// DisposeInstance is synchronized and checks m_bIsDisposed, so its cleanup runs at
			// most once even if Dispose was already called explicitly.
			Dispose();
		}
		#endregion

		#region Estimating the output filesize
		/// <summary>
		/// Primitive estimation of the output file size
		/// </summary>
		public long EstimatedFileSize
		{
			get
			{
				return estimatedFileSize;
			}
			set
			{
				estimatedFileSize = value;
				OnPropertyChanged("EstimatedFileSize");
			}
		}
		#endregion

		#region Actual filesize
		/// <summary>
		/// Specifies the size of the associated file (cached)
		/// </summary>
		public long FileSize
		{
			get
			{
				return fileSize;
			}
			set
			{
				fileSize = value;
				OnPropertyChanged("FileSize");
			}
		}
		#endregion

		#region Comment
		/// <summary>
		/// Specifies the comment
		/// </summary>
		public string Comment { get; set; }
		#endregion

		#region Check states
		private bool _checked = true;
		/// <summary>
		/// Specifies whether the entry is checked or not
		/// </summary>
		public bool IsChecked
		{
			get
			{
				return _checked;
			}
			set
			{
				_checked = value;
				OnPropertyChanged("IsChecked");
			}
		}
		#endregion

		#region Filename
		/// <summary>
		/// Shortcut to <see cref="TrackBase.Title" />
		/// </summary>
		public string Filename
		{
			get
			{
				return Title;
			}
			set
			{
				Title = value;
			}
		}

		/// <summary>
		/// Re-sets the filename
		/// </summary>
		/// <param name="rename">specifies a filename without extension, the file extension is the one of the source file</param>
		public void RenameFilename(string rename)
		{
			// Requires SourceURI to be set. The source extension is appended directly with no
			// separator, so "Song" becomes "Song" followed by the source's FileExtension.
			Filename = rename + m_sourceURI.FileExtension;
		}
		#endregion

		#region Source URI
		/// <summary>
		/// Property <see cref="TrackBase.SourceURI" /> declared here
		/// </summary>
		public new Peru.Uri SourceURI
		{
			get { return m_sourceURI; }
			set
			{
				// The previous URI is disposed before it is replaced. The stored value is what
				// ClonePeruUri returns, not the instance passed in.
				if (m_sourceURI != null)
				{
					m_sourceURI.Dispose();
				}
				m_sourceURI = Utils.ClonePeruUri(value);

				OnPropertyChanged("SourceURI");
				// Always lower-cased; null when there is no source or the source has no extension.
				if ((m_sourceURI != null) && (m_sourceURI.HasFileExtension))
				{
					CorrectFileExtension = m_sourceURI.FileExtension.ToLower();
				}
				else
				{
					CorrectFileExtension = null;
				}

				// Tag support is only queried for a non-empty source; a null or empty URI leaves
				// it false.
				if ((m_sourceURI != null) && (!m_sourceURI.IsEmpty))
				{
					SupportsFileTags = MusicStudio.Interop.Classes.FileTag.AreSupported(m_sourceURI);
				}
				else
				{
					SupportsFileTags = false;
				}
			}
		}
		#endregion

		#region Target file
		/// <summary>
		/// Specifies the target path (folder).
		/// </summary>
		public string TargetPath { get; set; }

		// backing field for property TargetFilename
		private string m_sTargetFileName = null;
		/// <summary>
		/// File name (including extension) of target file (relative to <see cref="TargetPath" />
		/// </summary>
		public string TargetFilename
		{
			get
			{
				return m_sTargetFileName;
			}
			set
			{
				m_sTargetFileName = value;
				OnPropertyChanged("TargetFilename");
			}
		}

		// backing field for <see cref="TempSourceURI" />
		private Peru.Uri m_tempSourceURI = null;
		/// <summary>
		/// Temporary source URI. Specifies a temorary source filename of a file that should be output to <see cref="TargetFilename" />.
		/// </summary>
		public Peru.Uri TempSourceURI
		{
			get { return m_tempSourceURI; }
			set
			{
				// Same disposal and ClonePeruUri rule as SourceURI. Unlike SourceURI, no
				// PropertyChanged is raised.
				if (m_tempSourceURI != null)
				{
					m_tempSourceURI.Dispose();
				}
				m_tempSourceURI = Utils.ClonePeruUri(value);
			}
		}
		#endregion

		#region Progress / Converted
		/// <summary>
		/// Listener for the encoder's progress
		/// </summary>
		public double Progress
		{
			get
			{
				return progress;
			}
			set
			{
				progress = value;
				OnPropertyChanged("Progress");
			}
		}

		/// <summary>
		/// Listener for the encoder's progress text
		/// </summary>
		public string ProgressText
		{
			get
			{
				return progressText;
			}
			set
			{
				progressText = value;
				OnPropertyChanged("ProgressText");
			}
		}

		/// <summary>
		/// Flag which indicates that a track has already been converted and should be hightlighted as such.
		/// </summary>
		public bool Converted
		{
			get
			{
				return converted;
			}
			set
			{
				converted = value;
				OnPropertyChanged("Converted");
			}
		}
		#endregion

		#region Full target names
		/// <summary>
		/// Returns the full target filename
		/// </summary>
		public string FullTargetFilename
		{
			get
			{
				string path = TargetPath;
				// Requires TargetPath to be non-null. A separator is added only when missing, and
				// all backslashes become slashes. For example, "C:\Music" and "a.mp3" give
				// "C:/Music/a.mp3".
				if (!path.EndsWith(@"/") && !path.EndsWith(@"\"))
				{
					path = path + @"\";
				}
				path = path + TargetFilename;
				path = path.Replace(@"\", @"/");
				return path;
			}
		}
		#endregion

		#region Extension-related properties
		// backing field for CorrectFileExtension
		private string m_sCorrectFileExtension = null;
		/// <summary>
		/// Returns the correct/suggested file extension
		/// </summary>
		public string CorrectFileExtension
		{
			get
			{
				return m_sCorrectFileExtension;
			}
			set
			{
				m_sCorrectFileExtension = value;
				OnPropertyChanged("CorrectFileExtension");
			}
		}
		#endregion

		#region Playable
		// backing field for IsPlayable
		private bool m_bIsPlayable = true;
		/// <summary>
		/// Specifies whether the TrackBase can be played
		/// </summary>
		public bool IsPlayable
		{
			get
			{
				return m_bIsPlayable;
			}
			set
			{
				m_bIsPlayable = value;
				OnPropertyChanged("IsPlayable");
			}
		}
		#endregion

		#region Custom Tags Supported
		// backing field for SupportsFileTags
		private bool m_bSupportsFileTags = false;
		/// <summary>
		/// Specifies whether the source file supports file tags
		/// </summary>
		public bool SupportsFileTags
		{
			get
			{
				return m_bSupportsFileTags;
			}
			set
			{
				m_bSupportsFileTags = value;
				OnPropertyChanged("SupportsFileTags");
			}
		}
		#endregion

		#region Beats per minute / BPM
		private double m_fBpms = 0d;
		/// <summary>
		/// Property <see cref="TrackBase.BeatsPerMinute" />
		/// </summary>
		public double BeatsPerMinute
		{
			get { return m_fBpms; }
			set
			{
				// A new BPM value ends any pending load and resets SpeedFactor to 1. Callers must
				// call updateSpeedFactor again to apply a target tempo.
				m_fBpms = value;
				m_bIsLoadingBpm = false;
				OnPropertyChanged("BeatsPerMinute");
				OnPropertyChanged("IsLoadingBeats");
				SpeedFactor = 1d;
			}
		}

		private bool m_bIsLoadingBpm = false;
		/// <summary>
		/// Property <see cref="TrackBase.IsLoadingBeats" />
		/// </summary>
		public bool IsLoadingBeats
		{
			get { return m_bIsLoadingBpm; }
			set
			{
				m_bIsLoadingBpm = value;
				OnPropertyChanged("IsLoadingBeats");
				// Starting a load, or holding a negative BPM, zeroes the BPM and resets
				// SpeedFactor. Both announce BeatsPerMinute without going through its setter.
				if ((m_bIsLoadingBpm) || (m_fBpms < 0))
				{
					m_fBpms = 0;
					OnPropertyChanged("BeatsPerMinute");
					SpeedFactor = 1d;
				}
			}
		}

		private double m_fRecommendedStartTime = 0d;
		/// <summary>
		/// Property <see cref="TrackBase.RecommendedStartTime" />
		/// </summary>
		public double RecommendedStartTime
		{
			get { return m_fRecommendedStartTime; }
			set
			{
				m_fRecommendedStartTime = value;
				OnPropertyChanged("RecommendedStartTime");
			}
		}

		private double m_fRecommendedEndTime = -1d;
		/// <summary>
		/// Property <see cref="TrackBase.RecommendedEndTime" />
		/// </summary>
		public double RecommendedEndTime
		{
			get { return m_fRecommendedEndTime; }
			set
			{
				m_fRecommendedEndTime = value;
				OnPropertyChanged("RecommendedEndTime");
			}
		}
		#endregion

		#region Speed Factor
		private double m_fSpeedFactor = 1d;
		/// <summary>
		/// Property <see cref="TrackBase.SpeedFactor" />
		/// </summary>
		public double SpeedFactor
		{
			get { return m_fSpeedFactor; }
			protected set
			{
				// Changes smaller than 0.00001 are dropped, so no event is raised for them.
				if (Utils.IsDoubleEqual(m_fSpeedFactor, value, 0.00001))
				{
					return;
				}
				m_fSpeedFactor = value;
				OnPropertyChanged("SpeedFactor");
			}
		}

		/// <summary>
		/// Method <see cref="TrackBase.updateSpeedFactor" /> implemented
		/// </summary>
		public void updateSpeedFactor(double fTargetBpm)
		{
			// An unknown or zero BPM gives a neutral factor of 1 instead of dividing by zero.
			if (m_fBpms <= 0)
			{
				SpeedFactor = 1d;
				return;
			}

			// The factor is the target tempo over the track tempo. For example, a target of 120
			// with a track at 100 gives 1.2.
			SpeedFactor = (fTargetBpm / m_fBpms);
		}
		#endregion

		#region Is selected
		private bool m_bIsSelected = false;
		/// <summary>
		/// Specifies whether the track is selected
		/// </summary>
		public bool IsSelected
		{
			get
			{
				return m_bIsSelected;
			}
			set
			{
				// DisplayCoverArt is announced too, because it depends on the selection state.
				if (value != m_bIsSelected)
				{
					m_bIsSelected = value;
					OnPropertyChanged("IsSelected");
					OnPropertyChanged("DisplayCoverArt");
				}
			}
		}
		#endregion

		#region Is single selected item
		private bool m_bIsSingleSelected = false;
		/// <summary>
		/// Specifies that only one item is selected in a track list
		/// </summary>
		public bool IsSingleSelectedItem
		{
			get
			{
				return m_bIsSingleSelected;
			}
			set
			{
				if (value != m_bIsSingleSelected)
				{
					m_bIsSingleSelected = value;
					OnPropertyChanged("IsSingleSelectedItem");
					OnPropertyChanged("DisplayCoverArt");
				}
			}
		}
		#endregion

		#region Myself (one "data-bindable" reference to "this")
		/// <summary>
		/// Specifies an instance of itself
		/// </summary>
		public MusicTrack ItSelf
		{
			get
			{
				// Bindings to ItSelf only refresh when FireItSelfChanged raises the event; the
				// reference itself never changes.
				return this;
			}
		}

		/// <summary>
		/// Fires the event that signalizes that <see cref="ItSelf" /> has changed
		/// </summary>
		public void FireItSelfChanged()
		{
			OnPropertyChanged("ItSelf");
		}
		#endregion

		#region Disposal
		/// <summary>
		/// Overridden 
		/// Disposes all resources used by the object.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected override void DisposeInstance()
		{
			if (m_bIsDisposed == false)
			{
				// IsPlayable is cleared first, and assigning null disposes the temporary URI
				// before the base cleanup runs.
				IsPlayable = false;
				TempSourceURI = null;
				base.DisposeInstance();
			}
			m_bIsDisposed = true;
		}
		#endregion
	}
}
