/*
 * Output file name and folder; the folder changes only through SetSelectedFolder, which returns a
 * bool.
 */
using Peru;

namespace AudioRecorderFree.Interfaces
{
    public interface ISelectedFilename
    {
        string Filename { get; set; }
        Uri SelectedFolder { get; }
        bool SetSelectedFolder(string newFolderPathOrUri);

        bool DisplayOutputFolderOnResultPage { get; }
    }
}
