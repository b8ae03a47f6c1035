/*
 * A 48-byte native C++ value with no fields that managed code can read.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 48)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueBlock48
{
    private long data;
}
