/*
 * Call media channels numbered from zero: Audio is 0 and Video 1.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum CallMediaChannel {
        Audio,
        Video,
    }
}
