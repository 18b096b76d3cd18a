using AudioRecorderFree.Classes;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace AudioRecorderFree.Interfaces
{
    /// <summary>Defines an interface for containers that hold a music track listing used by the audiorecorder.</summary>
    public interface IMusicTracks
    {
        /// <summary>Gets a value indicating whether currently operating system folder istracks are added to the listing.</summary>
        /// <value><c>true</c> if this instance is adding files otherwise, <c>false</c>.</value>
        bool IsAddingFiles { get; }

        /// <summary>Operating System adding of folder content is started.</summary>
        /// <param name="rootURI">The root URI.</param>
        /// <param name="aFiles">The list of file entries to be added.</param>
        void AddFiles(string rootURI, List<AddFileInfo> aFiles);

        /// <summary>
        /// Stops an AddFiles run in progress; IsAddingFiles reports whether one is running.
        /// </summary>
        void CancelAddFilesProgress();

        /// <summary>Gets the tracks listings of the music provider</summary>
        /// <value>The tracks.</value>
        ObservableCollection<MusicTrack> Tracks { get; }

        /// <summary>Occurs when a track is loaded and the metatags and length are known.</summary>
        event Types.TrackLoaded TrackLoaded;

        /// <summary>Gets a value indicating whether meta tags of tracks can be changed.</summary>
        /// <value><c>true</c> if this instance can edit file tags; otherwise, <c>false</c>.</value>
        bool CanEditFileTags { get; }

        /// <summary>Gets the duration of all tracks.</summary>
        /// <value>The complete duration of all tracks in seconds.</value>
        double CompleteDuration { get; }

        /// <summary>Gets the estimated size of the file depending on audio settings .</summary>
        /// <value>The estimated size of the file in bytes.</value>
        long EstimatedSize { get; }

        /// <summary>Gets the estimat type.</summary>
        /// <value>The estimate type.</value>
        EstimateType EstimateType { get; }

        /// <summary>Gets a value indicating whether it is possible to reorder the tracks.</summary>
        /// <value><c>true</c> if this instance can reorder tracks; otherwise, <c>false</c>.</value>
        bool CanReorderTracks { get; }

        /// <summary>Gets the visualization style of the the trackitem styled by the music provider</summary>
        /// <value>The track item style.</value>
        Style TrackListViewItemStyle { get; }

        /// <summary>Gets a value indicating whether the listing of the tracks can be changed.</summary>
        /// <value><c>true</c> if this instance can change track list; otherwise, <c>false</c>.</value>
        bool CanChangeTrackList { get; }

        /// <summary>Gets a value indicating whether it is possible to add all audio files of a selected folder.</summary>
        /// <value><c>true</c> if additit visible and possible to add all files of a folder<c>false</c>.</value>
        bool DoAddAllFiles { get; }

        /// <summary>Gets a value indicating whether shuffle tracks is allowed.</summary>
        /// <value><c>true</c> if allowed; otherwise, <c>false</c>.</value>
        bool AllowShuffleTracks { get; }
        /// <summary>
        /// Chooses whether a playlist listing the same file more than once yields separate tracks
        /// or a single one.
        /// </summary>
        PlaylistHandling HandlePlaylists { get; }

        /// <summary>Gets a short desription to label the tracklisting.</summary>
        object TracklistDescription { get; }

        /// <summary>Updates the estimated size and the estimated size type. This is neccessary on track changes.</summary>
        void updateEstimatedSize();

        /// <summary>Check if we must display an message dialog for these Music Tracks in the project or if not already displayed in this session.</summary>
        /// <param name="sMessageTypRegistryName">Name of the s message typ registry.</param>
        /// <returns><c>true</c> if this message dialog for this audio track is still not closed.</returns>
        bool ShowMessageDialogForProject(string sMessageTypRegistryName);

        /// <summary>Sets update the show message dialog registry flag.</summary>
        /// <param name="sMessageTypRegistryName">Name of the s message typ registry.</param>
        /// <param name="bValue">if set to <c>true</c> [b value].</param>
        void SetShowMessageDialogForProject(string sMessageTypRegistryName, bool bValue);
    }
}
