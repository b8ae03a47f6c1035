/*
 * Audio source presets numbered from zero: None is 0 and Unprocessed 5.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum AudioSourcePresetType {
        None,
        Generic,
        CamCoder,
        VoiceRecognition,
        VoiceCommunication,
        Unprocessed,
    }
}
