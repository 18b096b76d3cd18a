namespace AudioRecorderFree.Interfaces
{
    /// <summary>
    /// Describes if different playlist entries can share 
    /// </summary>
    public enum PlaylistHandling
    {
        /// <summary>
        /// Multiple Playlist entries must be treadted as own Tracks
        /// </summary>
        LoadTracks,

        /// <summary>
        /// Playlist Tracks will be loaded only once. 
        /// </summary>
        LoadUniqueFiles
    }
}
