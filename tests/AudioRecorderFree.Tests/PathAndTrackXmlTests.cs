/*
 * Checks three things: how FilenameGenerator picks free names inside a folder, how Utils converts
 * between path strings and Peru.Uri, and the number and URI format in TrackXmlWriter's output. The
 * constructor creates a unique temp folder for each test instance, and Dispose deletes it with
 * everything in it. FolderUri adds a trailing separator, which makes the URI read as a folder.
 * Generate turns its result back into a native path, so the expectations can be built with
 * Path.Combine.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using AudioRecorderFree.Classes;
using AudioRecorderFree.Classes.Editor;
using Xunit;

namespace AudioRecorderFree.Tests
{
    /// <summary>
    /// File names, path strings and the track XML, each in a temp folder of its own.
    /// (The natural sort of the library goes through MusicInfo, which needs WPF's Dispatcher, so it
    /// is not tested here.)
    /// </summary>
    public class PathAndTrackXmlTests : IDisposable
    {
        private readonly string m_folder;

        public PathAndTrackXmlTests()
        {
            m_folder = Path.Combine(Path.GetTempPath(), "AudioRecorderFree.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        private Peru.Uri FolderUri()
        {
            return Utils.PeruUriFromString(m_folder + Path.DirectorySeparatorChar);
        }

        private string Generate(string name)
        {
            return Utils.PeruUriToString(FilenameGenerator.Generate(FolderUri(), name, true));
        }

        [Fact]
        public void GeneratePlacesTheNameUnderTheFolderAndCountsPastExistingFiles()
        {
            string take = Path.Combine(m_folder, "Take.mp3");
            // With no such file present, the name is used unchanged.
            Assert.Equal(take, Generate("Take.mp3"));

            // Generate only picks a name and does not create the file. The test writes each file
            // itself so that the next call has to count further.
            File.WriteAllText(take, "");
            string take1 = Path.Combine(m_folder, "Take(1).mp3");
            Assert.Equal(take1, Generate("Take.mp3"));
            File.WriteAllText(take1, "");
            Assert.Equal(Path.Combine(m_folder, "Take(2).mp3"), Generate("Take.mp3"));

            // the counter goes before the last extension only; a name without one gets it at the end
            File.WriteAllText(Path.Combine(m_folder, "Old.mp3.mp3"), "");
            Assert.Equal(Path.Combine(m_folder, "Old.mp3(1).mp3"), Generate("Old.mp3.mp3"));
            File.WriteAllText(Path.Combine(m_folder, "Take"), "");
            Assert.Equal(Path.Combine(m_folder, "Take(1)"), Generate("Take"));

            // a Windows-style relative name keeps its sub folder; an absolute name keeps only its name
            Assert.Equal(Path.Combine(m_folder, "Sub", "Take.mp3"), Generate("Sub\\Take.mp3"));
            // Only the last segment of an absolute name survives, so "elsewhere" is dropped and
            // the file lands directly under the folder.
            Assert.Equal(Path.Combine(m_folder, "Other.wav"), Generate(Path.Combine(Path.GetTempPath(), "elsewhere", "Other.wav")));
        }

        [Fact]
        public void GenerateWrapsTheCauseWhenTheFolderIsMissingOrNotAFolder()
        {
            // A null folder still yields an Exception whose message names the file, with the
            // actual cause in InnerException.
            Exception missing = Assert.Throws<Exception>(() => FilenameGenerator.Generate(null, "Take.mp3", true));
            Assert.Contains("Take.mp3", missing.Message);
            Assert.Contains("Missing target folder", missing.InnerException.Message);

            // With no trailing separator this URI reads as a file, so it is refused as a folder.
            Peru.Uri file = Utils.PeruUriFromString(Path.Combine(m_folder, "Take.mp3"));
            Exception notFolder = Assert.Throws<Exception>(() => FilenameGenerator.Generate(file, "Take.mp3", true));
            Assert.Contains("Take.mp3", notFolder.Message);
            Assert.Contains("Failed to create filename for folder", notFolder.InnerException.Message);
        }

        [Fact]
        public void UtilsConvertsLinuxPathsAndWindowsStyleRelativeNames()
        {
            // The space and "#" both get escaped in the URI form, " " as %20 and "#" as %23.
            // Without the escaping, reading the URI back would cut the name at "#" and treat the
            // rest as a fragment.
            string path = Path.Combine(m_folder, "My Song #1.final.mp3");
            Peru.Uri uri = Utils.PeruUriFromString(path);
            Assert.Equal(path, Utils.PeruUriToString(uri));
            // the URI form reads back to the same path
            Assert.Equal(path, Utils.PeruUriToString(Utils.PeruUriFromString(uri.ToString())));
            // Only the last dot counts, so ".final.mp3" gives ".mp3".
            Assert.Equal(".mp3", Utils.getFileExtensionFromFilePath(path));

            Peru.Uri relative = Utils.PeruUriFromString("Sub\\Name.mp3");
            // The backslash becomes "/" and the name stays relative. Converting back uses the
            // platform's separator, as Path.Combine does.
            Assert.Equal(Path.Combine("Sub", "Name.mp3"), Utils.PeruUriToString(relative));
            Assert.Equal(".mp3", Utils.getFileExtensionFromFilePath("Sub\\Name.mp3"));

            // The empty cases are asymmetric: null converts to "" and "" converts to null.
            Assert.Equal("", Utils.PeruUriToString(null));
            Assert.Null(Utils.PeruUriFromString(""));
        }

        [Fact]
        public void TrackXmlWritesPointDecimalsAndTheUriUnderAGermanCulture()
        {
            CultureInfo saved = CultureInfo.CurrentCulture;
            // German culture writes decimals with a comma, so any culture-dependent formatting in
            // the writer would show up here. The finally block restores the culture for later
            // tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                string path = Path.Combine(m_folder, "Take 1.mp3");
                using (Track track = new Track(Utils.PeruUriFromString(path), 1.5, 12.25))
                {
                    track.TrackStart = 0.75;
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(TrackXmlWriter.createXmlFromTrack(track));

                    // the writer writes "." whatever the culture
                    XmlNode node = doc.SelectSingleNode("/AudioRecorder/Tracks/Track");
                    // The patterns accept trailing zeros, so both "0.75" and "0.750000" pass.
                    Assert.Matches(@"^0\.750*$", node["TrackStart"].InnerText);
                    Assert.Matches(@"^1\.50*$", node["SourceStartTime"].InnerText);
                    Assert.Matches(@"^12\.250*$", node["SourceEndTime"].InnerText);
                    // The stored URI must read back to the original path, spaces included.
                    Assert.Equal(path, Utils.PeruUriToString(Utils.PeruUriFromString(node["Uri"].InnerText)));
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }
    }
}
