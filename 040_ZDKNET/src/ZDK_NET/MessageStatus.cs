/*
 * Message send states numbered from zero: NA is 0 and SendingFailed 3.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum MessageStatus {
        NA,
        Sending,
        Sent,
        SendingFailed,
    }
}
