/*
 * IP version choices numbered from zero: Automatic is 0 and IPv6 2.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum IpVersionType {
        Automatic,
        IPv4,
        IPv6,
    }
}
