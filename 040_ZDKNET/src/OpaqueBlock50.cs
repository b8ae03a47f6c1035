/*
 * Reserves 50 opaque bytes for a native C++ value, laid out sequentially.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 50)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueBlock50
{
    private long data;
}
