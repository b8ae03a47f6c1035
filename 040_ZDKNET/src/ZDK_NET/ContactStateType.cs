/*
 * Contact presence states numbered from zero: Offline is 0 and Unknown 2.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum ContactStateType {
        Offline,
        Online,
        Unknown,
    }
}
