/*
 * Network reachability classes numbered from zero in listed order; Blocked is 0 and Unknown is the
 * last value, 8.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum NetworkType {
        Blocked,
        SymmetricFirewall,
        Open,
        FullConeNAT,
        SymmetricNAT,
        PortRestrictedNAT,
        RestrictConeNAT,
        NotSymmetricNAT,
        Unknown,
    }
}
