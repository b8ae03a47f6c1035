/*
 * Reserves 8 opaque bytes for a native value, without the unsafe-value-type marking.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
unsafe struct OpaqueBlock8
{
    private long data;
}
