/*
 * Drives real recording, conversion and cutting end to end, each test in its own temp folder under
 * a fresh GUID that Dispose removes. Record opens the first input device and feeds an AudioSource
 * into a TrackConverter. It ends the run by making ConvertCallback return false once the wall
 * clock passes the wanted seconds. DurationOf reopens a written file to measure its length, and
 * the assertions compare lengths within small tolerances. NewCodec builds codecs of the factory's
 * types with their defaults, so changing their settings leaves the shared factory codecs
 * untouched.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AudioRecorderFree.Classes;
using AudioRecorderFree.Classes.Editor;
using AudioRecorderFree.Classes.Worker;
using AudioRecorderFree.Interfaces;
using MusicStudio.Interop.Classes;
using Xunit;

namespace AudioRecorderFree.Tests
{
    /// <summary>
    /// Recording, conversion and cutting through the project's own classes and the engine
    /// stand-in (ffmpeg, jmac). Not reachable on Linux: the conversion of a MusicTrack (its
    /// constructor reads Application.Current), so the missing-file path of TrackConverter.
    /// </summary>
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// The folder is not created here, which is why Dispose deletes it only if something has
        /// created it since.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ARF-engine-" + Guid.NewGuid().ToString("N"));

        static EngineTests()
        {
            // Same once-only setup guard as in CodecTests, so both classes share one codec list.
            if (CodecFactory.Codecs.Count == 0) CodecFactory.Init();
        }

        public void Dispose()
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        /// <summary>
        /// A codec with its defaults, made as CodecFactory makes it.
        /// </summary>
        private static ICodec NewCodec(string name)
        {
            // Only the type is taken from the factory's codec, so none of its current settings
            // carry over. The true flag allows a non-public constructor.
            return (ICodec)Activator.CreateInstance(CodecFactory.FindCodecByName(name).GetType(), true);
        }

        private static double DurationOf(Peru.Uri file)
        {
            using (AudioSource source = new AudioSource(file, 44100, 2, 2, false))
            {
                // On failure the assertion message shows the file's URI, which tells which
                // conversion produced an unreadable file.
                Assert.True(source.IsOk, file.ToString());
                return source.Duration;
            }
        }

        /// <summary>
        /// Records as AudioRecordingDevice's worker does, stopped by the converter callback;
        /// returns the seconds recorded.
        /// </summary>
        private double Record(ICodec codec, Peru.Uri target, double seconds)
        {
            Peru.Media.AudioInDevice device = Peru.Media.System.AudioInDevices[0];
            // The format closest to 44100 Hz, 2 channels, 2 bytes is opened on the device and then
            // disposed right after Open.
            using (Peru.Media.AudioFormat format = device.FindBestFittingAudioFormat(44100, 2, 2))
                device.Open(format);
            double recorded = 0;
            bool stopped = false;
            using (AudioSource source = new AudioSource(device, codec.SampleRate, codec.Channels, codec.BytesPerSample))
            {
                Assert.True(source.IsOk);
                // The position is kept only until stop is requested, so recorded holds the last
                // position reached before the stop. Returning true keeps the recording going.
                source.SetRecordingCallback(position => { if (!stopped) recorded = position; return true; });
                TrackConverter converter = new TrackConverter(source, codec, target, false);
                Stopwatch clock = Stopwatch.StartNew();
                // The assignment inside the expression sets stopped and makes the callback return
                // false once the elapsed time reaches seconds. For example, with seconds = 1.0,
                // the first callback at or after 1.0 s returns false.
                converter.ConvertCallback = (progress, stream) => !(stopped = clock.Elapsed.TotalSeconds >= seconds);
                // Recording has to start before Execute, because Execute keeps converting until
                // the callback above returns false.
                device.StartRecording();
                converter.Execute();
            }
            device.Dispose();
            return recorded;
        }

        private Peru.Uri Target(string name)
        {
            return new Peru.Uri(Path.Combine(dir, name));
        }

        [Fact]
        public void RecordingStoppedByTheCallbackGivesAFileOfTheRecordedLength()
        {
            Peru.Uri target = Target("Take.mp3");
            double recorded = Record(NewCodec("MP3"), target, 1.0);

            // A one-second request may overrun by up to half a second, depending on when the
            // callback fires.
            Assert.InRange(recorded, 0.9, 1.5);
            Assert.InRange(DurationOf(target), recorded - 0.1, recorded + 0.1);
            // The converter must leave no ".tmp" file beside the finished target.
            Assert.False(File.Exists(Path.Combine(dir, "Take.mp3.tmp")));
        }

        [Fact]
        public void RecordingConvertsIntoEachCodecsFormat()
        {
            Peru.Uri recording = Target("Take.wav");
            Record(NewCodec("WAV"), recording, 1.0);
            double length = DurationOf(recording);

            foreach (string name in new[] { "MP3", "WMA", "OGG", "WAV", "FLAC", "OPUS", "APE" })
            {
                ICodec codec = NewCodec(name);
                // The name is built from the codec's first extension, so each format writes its
                // own file next to the WAV.
                Peru.Uri target = Target("Converted" + codec.FileExtension[0]);
                using (AudioSource source = Utils.CreateAudioSourceFromMusicTrack(recording, 0, 0, 1.0, codec.SampleRate, codec.Channels, codec.BytesPerSample, true))
                    new TrackConverter(source, codec, target, false).Execute();

                // Converted files may come out up to 0.1 s longer than the source, but no more
                // than 0.01 s shorter.
                Assert.InRange(DurationOf(target), length - 0.01, length + 0.1);
            }
        }

        [Fact]
        public void ConversionRejectsAMissingTargetOrSource()
        {
            ICodec codec = NewCodec("WAV");
            using (AudioSource missing = new AudioSource(Target("Missing.wav"), 44100, 2, 2, false))
            {
                Assert.Throws<ArgumentException>(() => new TrackConverter(missing, codec, null, false).Execute());
                // A URI made from a string with a trailing "/" reads as a folder, and a folder
                // target is rejected just like a null one.
                Assert.Throws<ArgumentException>(() => new TrackConverter(missing, codec, new Peru.Uri(dir + "/"), false).Execute());
                // The target is valid here, so the failure comes from the unreadable source and
                // surfaces as a plain Exception with this exact message.
                Exception ex = Assert.Throws<Exception>(() => new TrackConverter(missing, codec, Target("Out.wav"), false).Execute());
                Assert.Equal("Could not create AudioSource.", ex.Message);
            }
            // The failed source check must not create the target file.
            Assert.False(File.Exists(Path.Combine(dir, "Out.wav")));
        }

        [Fact]
        public void FailedEncodingKeepsTheExistingTarget()
        {
            Peru.Uri recording = Target("Take.wav");
            Record(NewCodec("WAV"), recording, 0.5);
            string existing = Path.Combine(dir, "Take.opus");
            // Marker content, so the final check can tell whether the earlier file was
            // overwritten.
            File.WriteAllText(existing, "earlier take");

            // 510 kbit/s is on OPUSCodec's list, but the encoder refuses it for one channel
            ICodec opus = NewCodec("OPUS");
            opus.Channels = 1;
            opus.KBitRateNominal = 510;
            using (AudioSource source = Utils.CreateAudioSourceFromMusicTrack(recording, 0, 0, 1.0, opus.SampleRate, opus.Channels, opus.BytesPerSample, true))
            {
                // The encoder's own exception reaches the caller rather than being swallowed by
                // the converter.
                Assert.Throws<MusicStudio.Interop.Exceptions.MusicStudioInteropException>(() => new TrackConverter(source, opus, Target("Take.opus"), false).Execute());
            }
            Assert.Equal("earlier take", File.ReadAllText(existing));
            // A failed encode must also leave no temp file behind beside the kept target.
            Assert.False(File.Exists(existing + Constants.AudioRecorderTempExtension));
        }

        /// <summary>
        /// Exposes the protected DoWriteTrackListToFile. The progress callback always returns true,
        /// so the write never stops early.
        /// </summary>
        private class CutWriter : WriteTrackListToFile
        {
            protected override bool AudioConvert_CallbackFunc(double progress, int streamIndex)
            {
                return true;
            }

            public void Write(Track track, ICodec codec, Peru.Uri target)
            {
                DoWriteTrackListToFile(track, codec, target);
            }
        }

        [Fact]
        public void CutRenderedFromTheTrackXmlHasTheCutsLength()
        {
            ICodec codec = NewCodec("WAV");
            Peru.Uri recording = Target("Take.wav");
            Record(codec, recording, 1.2);

            // as SaveTrackWorker.Execute builds the cut
            Track cut = TrackUtils.createTrackFromUri(recording, false, null);
            cut.SourceStartTime = 0.25;
            // The cut runs from 0.25 s to 0.75 s of the source, so the file should last 0.5 s,
            // checked as 0.49 to 0.51.
            cut.SourceEndTime = 0.75;
            cut.TrackStart = 0;
            Peru.Uri target = Target("Take - Copy.wav");
            new CutWriter().Write(cut, codec, target);

            Assert.InRange(DurationOf(target), 0.49, 0.51);

            // a failed encode reaches the caller (the encoder refuses 510 kbit/s for one channel)
            ICodec opus = NewCodec("OPUS");
            opus.Channels = 1;
            opus.KBitRateNominal = 510;
            Assert.Throws<MusicStudio.Interop.Exceptions.MusicStudioInteropException>(() => new CutWriter().Write(cut, opus, Target("Take - Copy.opus")));
        }

        [Fact]
        public void RecordTestEndsWithoutError()
        {
            AudioRecordingDevice device = new AudioRecordingDevice(Peru.Media.System.AudioInDevices[0]);
            string error = null;
            // The handler stores the error type it is given, so a null afterwards means the
            // handler was never called with an error.
            device.StartTestRecordingAsync((sender, type, message) => error = type);
            System.Threading.Thread.Sleep(300);
            // The test recording runs for about 300 ms before it is stopped. Both error checks
            // below must then find nothing.
            device.StopRecording(true);

            Assert.Null(device.LastRecordingErrorType);
            Assert.Null(error);
            device.Dispose();
        }
    }
}
