/*
 * An internal opaque native value of 8 bytes, hidden from other assemblies.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace ZDK {
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal unsafe struct IZHandle
    {
        private long data;
    }
}
