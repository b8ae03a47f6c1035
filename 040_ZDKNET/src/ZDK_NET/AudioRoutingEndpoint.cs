/*
 * Audio routing targets numbered from zero in listed order, with Default as 0 and
 * WiredHeadsetSpeakerOnly as 6.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum AudioRoutingEndpoint {
        Default,
        Earpiece,
        Speakerphone,
        Bluetooth,
        BluetoothWithNoiseAndEchoCancellation,
        WiredHeadset,
        WiredHeadsetSpeakerOnly,
    }
}
