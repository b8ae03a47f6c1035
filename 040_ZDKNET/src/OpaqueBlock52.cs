/*
 * Holds 52 bytes of native storage that managed code cannot read.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 52)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueBlock52
{
    private long data;
}
