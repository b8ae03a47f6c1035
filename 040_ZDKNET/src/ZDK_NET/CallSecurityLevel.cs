/*
 * Call security levels numbered from zero: None is 0 and SdesSrtp 3.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum CallSecurityLevel {
        None,
        ZrtpUnconfirmed,
        ZrtpSrtp,
        SdesSrtp,
    }
}
