/*
 * Rejection reasons numbered from zero in listed order, with NA as 0 and InvalidCallState as 5.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum OSCallRejectionReason {
        NA,
        UserIgnored,
        TimedOut,
        OtherIncomingCall,
        EmergencyCallExists,
        InvalidCallState,
    }
}
