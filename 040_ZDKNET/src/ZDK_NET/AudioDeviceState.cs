/*
 * Audio device states numbered from zero in listed order: Active is 0 and Unknown 3.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum AudioDeviceState {
        Active,
        Disabled,
        Unplugged,
        Unknown,
    }
}
