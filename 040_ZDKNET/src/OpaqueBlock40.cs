/*
 * Reserves 40 opaque bytes for a native value, marked as an unsafe value type.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 40)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueBlock40
{
    private long data;
}
