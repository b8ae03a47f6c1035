/*
 * Echo cancellation modes numbered from zero: Off is 0 and Hardware 2.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum EchoCancellationType {
        Off,
        Software,
        Hardware,
    }
}
