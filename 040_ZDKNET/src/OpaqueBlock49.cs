/*
 * Holds 49 bytes of native storage and is marked as an unsafe value type.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 49)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueBlock49
{
    private long data;
}
