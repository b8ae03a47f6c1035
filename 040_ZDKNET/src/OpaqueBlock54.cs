/*
 * Reserves 54 opaque bytes for a native value, marked as an unsafe value type.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 54)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueBlock54
{
    private long data;
}
