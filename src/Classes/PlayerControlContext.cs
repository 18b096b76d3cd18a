using System;
using System.Diagnostics.CodeAnalysis;

namespace AudioRecorderFree.Classes
{
	/// <summary>
	/// Information structure for the player
	/// </summary>
	internal class PlayerControlContext : BaseBindingItem
	{
		#region Backing fields
		private AudioRecorderFree.Interfaces.IMusicTracks m_project = null;

		private MusicTrack m_currentTrack = null;

		private MusicStudio.Interop.Classes.AudioSource m_currentAudioSource = null;

		private string m_sTitle = null;

		private double m_fDuration = 0;

		private double m_fCurrentTime = 0;
		#endregion

		#region Construction & destruction
		/// <summary>
		/// Constructor.
		/// </summary>
		public PlayerControlContext()
		{
			// Gives the XAML designer a sample track to render; it is never used at runtime.
			if (IsInDesignMode)
			{
				MusicTrack track = new MusicTrack();
				track.Title = "Track Title 1";
				track.Filename = "Filename 1";
				track.FileSize = 123456789;
				track.IsChecked = true;
				track.Duration = 12345;

				m_currentTrack = track;
			}
		}
		#endregion

		#region Readonly property updates
		/// <summary>
		/// Updates all properties that rely on other properties and are therefore read-only.
		/// </summary>
		protected void UpdateReadonlyProperties()
		{
			OnPropertyChanged("HasTrack");
			OnPropertyChanged("HasAudioSource");
			OnPropertyChanged("HasPlayableContent");
			OnPropertyChanged("CoverArt");
		}
		#endregion

		#region Project
		/// <summary>
		/// Specifies that (optional) underlying music track of the context.
		/// Needed for the player to be able to walk through all tracks and to decide whether it can play the "previous" or "next" track in the list.
		/// </summary>
		public AudioRecorderFree.Interfaces.IMusicTracks Project
		{
			get
			{
				return m_project;
			}
			set
			{
				m_project = value;

				// The project is assigned first, because the CurrentTrackIndex setter returns at
				// once without a project. When the new project is null, the old index value stays.
				Track = null;
				CurrentTrackIndex = -1;
			}
		}

		/// <summary>
		/// Specifies the number of tracks in the project (regardless if it is null)
		/// </summary>
		public int RealProjectTrackCount
		{
			get
			{
				if (m_project == null)
				{
					return 0;
				}

				return m_project.Tracks.Count;
			}
		}

		/// <summary>
		/// Specifies the number of project tracks which are checked
		/// </summary>
		public int ProjectCheckedTrackCount
		{
			get
			{
				if (m_project == null)
				{
					return 0;
				}

				int nCount = 0;
				// The count is recomputed on every read by walking all tracks.
				foreach (MusicTrack track in m_project.Tracks)
				{
					if (track.IsChecked)
					{
						nCount++;
					}
				}
				return nCount;
			}
		}

		/// <summary>
		/// Specifies whether only the tracks which are checked in Project should be played.
		/// </summary>
		public bool DoPlayCheckedProjectTracksOnly { get; set; }
		#endregion

		#region Get previous next track within project
		/// <summary>
		/// Returns the index of the previous track before the <see cref="CurrentTrackIndex" />
		/// </summary>
		/// <returns>-1 if no valid track</returns>
		private int GetPreviousProjectTrackIndex()
		{
			// Navigation needs at least one checked track, even when unchecked tracks may be
			// played. From index -1 there is never a previous track.
			if ((ProjectCheckedTrackCount <= 0) || (m_currentTrackIndex <= 0))
			{
				return -1;
			}

			// walk backwards to the first playable track
			for (int nPrev = m_currentTrackIndex - 1; nPrev >= 0; nPrev--)
			{
				// When DoPlayCheckedProjectTracksOnly is false, this returns the immediate
				// neighbour.
				if (m_project.Tracks[nPrev].IsChecked || !DoPlayCheckedProjectTracksOnly)
				{
					return nPrev;
				}
			}

			return -1;
		}

		/// <summary>
		/// Returns the index of the next track after the <see cref="CurrentTrackIndex" />
		/// </summary>
		/// <returns>-1 if no valid track</returns>
		private int GetNextProjectTrackIndex()
		{
			int nAllTrackCount = RealProjectTrackCount;
			if ((ProjectCheckedTrackCount <= 0) || (m_currentTrackIndex >= nAllTrackCount - 1))
			{
				return -1;
			}

			// walk forward to the first playable track
			for (int nNext = m_currentTrackIndex + 1; nNext < nAllTrackCount; nNext++)
			{
				if (m_project.Tracks[nNext].IsChecked || !DoPlayCheckedProjectTracksOnly)
				{
					return nNext;
				}
			}

			return -1;
		}
		#endregion

		#region HasPreviousTrack / HasNextTrack
		/// <summary>
		/// Checks whether the context knows a previous track and thus can activate a "previous" button
		/// </summary>
		public bool HasPreviousTrack
		{
			get
			{
				return (GetPreviousProjectTrackIndex() != -1);
			}
		}

		/// <summary>
		/// Checks whether the context knows a next track and thus can activate a "next" button
		/// </summary>
		public bool HasNextTrack
		{
			get
			{
				return (GetNextProjectTrackIndex() != -1) && (m_currentTrackIndex >= 0);
			}
		}
		#endregion

		#region CurrentTrackItem
		// Backing field
		private int m_currentTrackIndex = -1;

		/// <summary>
		/// Specifies the currently played track's index inside <see cref="Project" />
		/// </summary>
		public int CurrentTrackIndex
		{
			get
			{
				return m_currentTrackIndex;
			}
			set
			{
				// Without a project the index is ignored. An out-of-range value becomes -1 and
				// clears the track.
				if (m_project == null)
				{
					return;
				}
				m_currentTrackIndex = value;
				if ((m_currentTrackIndex < 0) || (m_currentTrackIndex >= RealProjectTrackCount))
				{
					m_currentTrackIndex = -1;
					Track = null;
				}
				else
				{
					Track = m_project.Tracks[m_currentTrackIndex];
				}

				OnPropertyChanged("CurrentTrackIndex");
				OnPropertyChanged("HasPreviousTrack");
				OnPropertyChanged("HasNextTrack");
			}
		}

		/// <summary>
		/// Gets the correct previous track within project and sets it to <see cref="CurrentTrackIndex" />
		/// </summary>
		public bool GoToPreviousProjectTrack()
		{
			int nOldTrackIndex = m_currentTrackIndex;
			int nPrev = GetPreviousProjectTrackIndex();
			if (nPrev == -1)
			{
				return false;
			}

			CurrentTrackIndex = nPrev;

			// True only if the index actually changed.
			return (nOldTrackIndex != m_currentTrackIndex);
		}

		/// <summary>
		/// Gets the correct next track within project and sets it to <see cref="CurrentTrackIndex" />
		/// </summary>
		public bool GoToNextProjectTrack()
		{
			int nOldTrackIndex = m_currentTrackIndex;
			int nNext = GetNextProjectTrackIndex();
			if (nNext == -1)
			{
				return false;
			}

			CurrentTrackIndex = nNext;

			return (nOldTrackIndex != m_currentTrackIndex);
		}
		#endregion

		#region Track
		/// <summary>
		/// Checks whether the context holds a track
		/// </summary>
		public bool HasTrack
		{
			get
			{
				return (m_currentTrack != null);
			}
		}

		/// <summary>
		/// Specifies that music track with which the context is associated
		/// </summary>
		public MusicTrack Track
		{
			get
			{
				return m_currentTrack;
			}
			set
			{
				// Assigning the same track only refreshes Duration; the audio source and play
				// position are kept.
				if (Object.ReferenceEquals(m_currentTrack, value) == true)
				{
					Duration = (m_currentTrack != null) ? m_currentTrack.Duration : 0;
					return;
				}

				// Switching tracks disposes the old audio source, so InitTrackAudioSource must be
				// called again for the new track.
				if (m_currentAudioSource != null)
				{
					// prevent a mem-leak
					m_currentAudioSource.Dispose();
				}
				m_currentAudioSource = null;

				m_currentTrack = value;
				UpdateReadonlyProperties();
				if (m_currentTrack != null)
				{
					Duration = m_currentTrack.Duration;
				}
				else
				{
					Duration = 0;
					// Title is reset only when the track is cleared; assigning a new track leaves
					// the old title in place.
					Title = null;
				}
				CurrentTime = 0;
			}
		}
		#endregion

		#region Track AudioSource
		/// <summary>
		/// Checks whether the context has a track audio channel
		/// </summary>
		public bool HasTrackAudioSource
		{
			get
			{
				return (m_currentTrack != null) && (m_currentAudioSource != null);
			}
		}

		/// <summary>
		/// Inits the track's audio channel, if possible
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification="Reviewed. Suppression is OK here.")]
		public void InitTrackAudioSource()
		{
			// Does nothing without a track or when a source already exists.
			if ((m_currentTrack == null) || (m_currentAudioSource != null))
			{
				return;
			}

			m_currentAudioSource = Utils.CreateAudioSourceFromMusicTrack(m_currentTrack,	
				// standard sample rate of 44100
				44100, 
				// we also force the conversion into a standard number of channels: 2 (since that is what display and analysis expect)
				2, 
				// and fixed number of bits per sample
				2,
				// in case of player we want to normalize the tracks to -1db (make audio louder)
				true
				);
			
			// update properties that depend on track and channel
			UpdateReadonlyProperties();
			// On success, the source's duration replaces the track's stored duration. A null
			// result leaves Duration unchanged.
			if (m_currentAudioSource != null)
			{
				Duration = m_currentAudioSource.Duration;
			}
		}

		/// <summary>
		/// Inits the track's audio channel, if possible, for use in the editor.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification="Reviewed. Suppression is OK here.")]
		public void InitTrackAudioSourceForEditor()
		{
			// Unlike InitTrackAudioSource, this builds a new source whenever a track is set, even
			// if one is already held; that one is disposed.
			if (m_currentTrack == null)
			{
				return;
			}
			if (m_currentAudioSource != null)
			{
				// prevent a mem-leak
				m_currentAudioSource.Dispose();
			}

			m_currentAudioSource = Utils.CreateAudioSourceFromMusicTrack(m_currentTrack,	
				// standard sample rate of 44100
				44100,
				// we also force the conversion into a standard number of channels: 2 (since that is what display and analysis expect)
				2, 
				// and fixed number of bits per sample
				2,
				// normalize the track
				true
				);
			
			// update properties that depend on track and channel
			UpdateReadonlyProperties();
			if (m_currentAudioSource != null)
			{
				Duration = m_currentAudioSource.Duration;
			}
		}
		#endregion

		#region AudioChannel
		/// <summary>
		/// Checks whether the context holds an audio source
		/// </summary>
		public bool HasAudioSource
		{
			get
			{
				return (m_currentAudioSource != null);
			}
		}

		/// <summary>
		/// Specifies the audio output channel of the context
		/// </summary>
		public MusicStudio.Interop.Classes.AudioSource AudioSource
		{
			get
			{
				return m_currentAudioSource;
			}
			set
			{
				if (Object.ReferenceEquals(m_currentAudioSource, value))
				{
					return;
				}

				// An externally assigned source detaches the track without disposing it, so
				// HasTrack becomes false.
				if (m_currentTrack != null)
				{
					// reset the track in case
					m_currentTrack = null;
				}

				if (m_currentAudioSource != null)
				{
					// prevent a mem-leak
					m_currentAudioSource.Dispose();
				}

				m_currentAudioSource = value;

				// update properties that depend on the channel
				UpdateReadonlyProperties();
				if (m_currentAudioSource == null)
				{
					Duration = 0;
				}
				else
				{
					Duration = m_currentAudioSource.Duration;
				}
				Title = null;
				CurrentTime = 0;
			}
		}
		#endregion

		#region Title
		/// <summary>
		/// Specifies that title of the track that should be displayed in the tracklist
		/// </summary>
		public string Title
		{
			get
			{
				if (m_sTitle == null)
				{
					return Ash_Lang2.Interop.Lang._("AudioRecorder.Player.NoTitle", "No record selected");
				}
				return m_sTitle;
			}
			set
			{
				// Whitespace-only titles are stored as null, so "   " shows the localized
				// placeholder.
				string newtitle = (value == null) ? null : value.Trim();
				if ((newtitle != null) && (newtitle.Length < 1))
				{
					newtitle = null;
				}

				if (m_sTitle == newtitle)
				{
					return;
				}

				m_sTitle = newtitle;
				OnPropertyChanged("Title");
			}
		}
		#endregion

		#region Duration
		/// <summary>
		/// Specifies that duration of the context
		/// </summary>
		public double Duration
		{
			get
			{
				return m_fDuration;
			}
			set
			{
				if (Utils.IsDoubleEqual(m_fDuration, value, double.Epsilon))
				{
					return;
				}

				m_fDuration = value;

				// NaN and negative durations are stored as 0. CurrentTime is not re-clamped here.
				if (double.IsNaN(m_fDuration))
				{
					m_fDuration = 0;
				}
				else if (m_fDuration < 0)
				{
					m_fDuration = 0;
				}

				OnPropertyChanged("Duration");
			}
		}
		#endregion

		#region CurrentTime
		/// <summary>
		/// Specifies the current play time of the context
		/// </summary>
		public double CurrentTime
		{
			get
			{
				return m_fCurrentTime;
			}
			set
			{
				if (Utils.IsDoubleEqual(m_fCurrentTime, value, double.Epsilon))
				{
					return;
				}

				m_fCurrentTime = value;

				if (double.IsNaN(m_fCurrentTime))
				{
					m_fCurrentTime = 0;
				}
				else if (m_fCurrentTime < 0)
				{
					m_fCurrentTime = 0;
				}
				else if (m_fCurrentTime > m_fDuration)
				{
					m_fCurrentTime = m_fDuration;
				}

				OnPropertyChanged("CurrentTime");
			}
		}
		#endregion
	}
}
