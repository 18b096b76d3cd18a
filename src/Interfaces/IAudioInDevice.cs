/*
 * A source of recording devices, with separate collections for MMSystem, DirectShow and WASAPI, a
 * settable current device and a settable selected input device, and a read-only loopback device.
 */
using AudioRecorderFree.Classes;
using System.Collections.ObjectModel;

namespace AudioRecorderFree.Interfaces
{
    public interface IAudioInDevice
    {
        ObservableCollection<AudioRecordingDevice> MMSystemDevices { get; }
        ObservableCollection<AudioRecordingDevice> DirectShowDevices { get; }
        ObservableCollection<AudioRecordingDevice> WASAPIDevices { get; }

        AudioRecordingDevice AudioInDevice { get; set; }
        AudioRecordingDevice SelectedAudioInDevice { get; set; }

        AudioRecordingDevice LoopBackDevice { get; }
    }
}
