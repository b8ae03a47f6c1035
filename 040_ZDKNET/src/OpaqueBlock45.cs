/*
 * A 45-byte opaque native value, reached only through raw pointers.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 45)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueBlock45
{
    private long data;
}
