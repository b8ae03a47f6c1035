/*
 * Audio and video codecs share one numbering from zero: NA is 0, h264, vp8 and h264_hwd are 4 to
 * 6, and G722 is 19.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum AudioVideoCodecs {
        NA,
        G729,
        GSM,
        iLBC_20,
        h264,
        vp8,
        h264_hwd,
        SPEEX_NARROW,
        SPEEX_WIDE,
        SPEEX_ULTRA,
        G726,
        OPUS_NARROW,
        OPUS_WIDE,
        OPUS_SUPER,
        OPUS_FULL,
        AMR,
        AMR_WB,
        PCMU,
        PCMA,
        G722,
    }
}
