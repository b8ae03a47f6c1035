/*
 * Reserves 12 opaque bytes for a native C++ value, with no readable fields.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
unsafe struct OpaqueBlock12
{
    private int data;
}
