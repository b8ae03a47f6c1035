/*
 * A 28-byte opaque native value with sequential layout.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
unsafe struct _s__ThrowInfo
{
    private int data;
}
