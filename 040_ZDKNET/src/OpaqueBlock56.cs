/*
 * A 56-byte native C++ value exposing nothing beyond its raw storage.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 56)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueBlock56
{
    private long data;
}
