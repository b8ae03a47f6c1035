/*
 * A public 24-byte opaque native value behind a single private field.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace ZDK {
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    public unsafe struct IPushConfig
    {
        private long data;
    }
}
