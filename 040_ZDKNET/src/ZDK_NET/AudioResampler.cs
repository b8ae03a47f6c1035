/*
 * Resampler choices numbered from zero: Default is 0 and Webrtc 4.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum AudioResampler {
        Default,
        Internal,
        iPhone,
        Speex,
        Webrtc,
    }
}
