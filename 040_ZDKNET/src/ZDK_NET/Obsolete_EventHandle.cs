/*
 * A contract for types that expose an event handle as a 64-bit integer.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public unsafe interface Obsolete_EventHandle {
        long EventHandle();
    }
}
