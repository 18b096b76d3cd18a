namespace AudioRecorderFree.Types
{
    /// <summary>Reports progress of recording or converting; returning false asks to abort.</summary>
    public delegate bool ProgressHandler(ProgressType type, string text, double progress);

    public enum ProgressType { RECORDING, CONVERTING }

    public enum Quality { MEDIUM, GOOD, CD, HQ, CUSTOM }

    /// <summary>Raised when a track is loaded and its tags and length are known.</summary>
    public delegate void TrackLoaded(object sender, AudioRecorderFree.Classes.MusicTrack track);
}
