/*
 * An internal 24-byte native value, kept to this assembly, that exposes nothing readable.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace ZDK {
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    internal unsafe struct IContextEventsHandler
    {
        private long data;
    }
}
