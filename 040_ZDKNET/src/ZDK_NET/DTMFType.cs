/*
 * DTMF transport modes numbered from zero: NA is 0 and Disabled 4.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum DTMFType {
        NA,
        MediaInband,
        MediaOutband,
        SignallingOutband,
        Disabled,
    }
}
