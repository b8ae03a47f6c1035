/*
 * A 41-byte native C++ value whose size comes from the layout attribute.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 41)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueBlock41
{
    private long data;
}
