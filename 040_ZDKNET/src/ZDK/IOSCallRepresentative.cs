/*
 * A public native value of only 8 bytes, unlike its 24-byte neighbours.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace ZDK {
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    public unsafe struct IOSCallRepresentative
    {
        private long data;
    }
}
