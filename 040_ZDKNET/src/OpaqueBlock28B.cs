/*
 * A second 28-byte opaque native value, distinct in type from OpaqueBlock28A.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
unsafe struct OpaqueBlock28B
{
    private int data;
}
