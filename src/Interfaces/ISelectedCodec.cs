/*
 * Exposes the currently chosen ICodec, which can be read and replaced.
 */
namespace AudioRecorderFree.Interfaces
{
    public interface ISelectedCodec
    {
        ICodec Codec { get; set; }
    }
}
