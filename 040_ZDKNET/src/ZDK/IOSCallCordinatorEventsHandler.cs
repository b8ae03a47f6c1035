/*
 * An internal 24-byte native value, hidden from other assemblies, with no readable fields.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace ZDK {
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal unsafe struct IOSCallCordinatorEventsHandler
    {
        private long data;
    }
}
