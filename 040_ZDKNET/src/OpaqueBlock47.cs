/*
 * Reserves 47 opaque bytes, sized by the layout attribute, for a native value.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 47)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueBlock47
{
    private long data;
}
