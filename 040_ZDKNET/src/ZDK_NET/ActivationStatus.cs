/*
 * Activation outcomes numbered from zero in listed order: Success is 0, Expired 11 and NA 12.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum ActivationStatus {
        Success,
        Unparsable,
        FailedDecrypt,
        Failed,
        FailedDeadline,
        FailedChecksum,
        FailedId,
        FailedCache,
        FailedHttp,
        FailedCurl,
        FailedSignCheck,
        Expired,
        NA,
    }
}
