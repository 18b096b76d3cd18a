/*
 * Tests the codec registry in three ways: the order and lookup of the codecs that initialisation
 * offers, reading stored settings back into a fresh instance, and the correction of stored values
 * that fall outside a codec's lists. The static constructor sets up the shared codec list on first
 * use. Key makes a per-codec storage key with a "test-" prefix on the ID, so these keys differ
 * from ones built from the bare ID. The assembly attribute runs test classes one at a time,
 * because they share the factory's codec instances and the value store.
 */
using System;
using System.Linq;
using AudioRecorderFree.Classes;
using AudioRecorderFree.Interfaces;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AudioRecorderFree.Tests
{
    public class CodecTests
    {
        static CodecTests()
        {
            // Init runs only while the list is empty, so the codecs are set up once, whichever
            // test class loads first.
            if (CodecFactory.Codecs.Count == 0) CodecFactory.Init();
        }

        private static string Key(ICodec codec)
        {
            // Only %CODECID% is filled in here; %SETTING% stays in the key for Store and Load, or
            // for the test below, to replace per setting.
            return Constants.Registry_Codec_Settings.Replace("%CODECID%", "test-" + codec.ID);
        }

        [Fact]
        public void InitOffersTheSevenFeaturedCodecsByName()
        {
            string[] names = { "MP3", "WMA", "OGG", "WAV", "FLAC", "OPUS", "APE" };
            // Sequence equality compares position by position, so the order of the codecs matters,
            // not just their set.
            Assert.Equal(names, CodecFactory.Codecs.Select(c => c.Name));
            foreach (string name in names)
            {
                // The lower-case lookup must find the upper-case name, so the lookup has to ignore
                // case.
                Assert.Equal(name, CodecFactory.FindCodecByName(name.ToLower()).Name);
            }
            Assert.Null(CodecFactory.FindCodecByName("aac"));
        }

        [Fact]
        public void StoreThenLoadGivesBackTheValues()
        {
            foreach (ICodec codec in CodecFactory.Codecs)
            {
                codec.SampleRate = 16000;
                codec.Channels = 1;
                codec.BytesPerSample = 1;
                codec.KBitRateNominal = 128;
                codec.Store(Key(codec));

                // The second argument allows a non-public parameterless constructor. The instance
                // starts from its defaults, so the values it ends up with can only come from Load.
                ICodec loaded = (ICodec)Activator.CreateInstance(codec.GetType(), true);
                loaded.Load(Key(codec));
                Assert.Equal(16000, loaded.SampleRate);
                Assert.Equal(codec.Channels, loaded.Channels);
                Assert.Equal(codec.BytesPerSample, loaded.BytesPerSample);
                // The bit rate is checked only for the lossy formats. Nothing is asserted about it
                // for WAV, FLAC or APE.
                if (codec.Name != "WAV" && codec.Name != "FLAC" && codec.Name != "APE")
                {
                    Assert.Equal(128, loaded.KBitRateNominal);
                }
            }
        }

        [Fact]
        public void LoadCorrectsStoredValuesOutsideItsLists()
        {
            foreach (ICodec codec in CodecFactory.Codecs)
            {
                string key = Key(codec);
                // The raw values go straight into the store, bypassing Store. This lets Load meet
                // values that no codec would write itself.
                AppInfo.ValueStore.StoreInt(key.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), 12345);
                AppInfo.ValueStore.StoreInt(key.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), 5);
                AppInfo.ValueStore.StoreInt(key.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), 3);
                AppInfo.ValueStore.StoreInt(key.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), 999);

                codec.Load(key);
                Assert.Equal(48000, codec.SampleRate);
                Assert.Equal(2, codec.Channels);
                Assert.Equal(2, codec.BytesPerSample);
            }
            // Both checks rely on the lookup returning the same instances that the loop has just
            // loaded.
            Assert.Equal(320, CodecFactory.FindCodecByName("mp3").KBitRateNominal);
            Assert.Equal(192, CodecFactory.FindCodecByName("wma").KBitRateNominal);
        }
    }
}
