/*
 * Reserves 236 opaque bytes for a native C++ value, laid out sequentially.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 236)]
[NativeCppClass]
unsafe struct OpaqueBlock236
{
    private int data;
}
