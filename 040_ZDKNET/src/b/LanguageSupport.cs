/*
 * An internal 8-byte opaque native value inside namespace b.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace b {
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal unsafe struct LanguageSupport
    {
        private long data;
    }
}
