/*
 * Describes a codec: read-only name, ID, file extensions and settings page, writable sample rate,
 * channel, quality and bit-rate values, a Dirty flag, and Load and Store keyed by a base ID.
 */
namespace AudioRecorderFree.Interfaces
{
    public interface ICodec
    {
        string Name { get; }
        string ID { get; }
        string[] FileExtension { get; }
        string SettingsPage { get; }
        int SampleRate { get; set; }
        int Channels { get; set; }
        int BytesPerSample { get; set; }
        double AudioQuality { get; set; }
        int KBitRateNominal { get; set; }
        int KBitRateMin { get; set; }
        int KBitRateMax { get; set; }
        int BitsPerSample { get; set; }
        bool Dirty { get; set; }

        void Load(string baseID);
        void Store(string baseID); 

        bool IsDeviceFormat { get; }
       
        string ToString(string sSeparator);

    }
}
