/*
 * Kinds of estimate that IMusicTracks.EstimateType reports alongside EstimatedSize.
 */
namespace AudioRecorderFree.Interfaces
{
    public enum EstimateType
    {
        NONE,
        CODEC,
        FILE
    }
}
