/*
 * Reserves 44 bytes for a native value and is marked as an unsafe value type.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 44)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueBlock44
{
    private long data;
}
