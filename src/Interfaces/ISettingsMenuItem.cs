/*
 * Gives a settings menu entry a MenuName that can be read and written.
 */
namespace AudioRecorderFree.Interfaces
{
    public interface ISettingsMenuItem
    {
        string MenuName { get; set; }
    }
}
