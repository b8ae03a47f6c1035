/*
 * A 51-byte opaque native value whose size is fixed by its layout attribute.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 51)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueBlock51
{
    private long data;
}
