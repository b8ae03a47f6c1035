/*
 * Two choices numbered from zero: HoldOthers is 0 and DoNothing 1.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum ActiveCallChange {
        HoldOthers,
        DoNothing,
    }
}
