/*
 * Reserves 38 bytes for a native C++ value and is marked as an unsafe value type.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 38)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueBlock38
{
    private long data;
}
