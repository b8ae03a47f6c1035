/*
 * A 74-byte opaque native value, marked as an unsafe value type.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 74)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueBlock74
{
    private long data;
}
