/*
 * A 28-byte opaque native value; its contents are reachable only through pointers.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
unsafe struct OpaqueBlock28A
{
    private int data;
}
