/*
 * Output device roles numbered from zero: Normal is 0 and Disable 2.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum AudioOutputDeviceType {
        Normal,
        Ringing,
        Disable,
    }
}
