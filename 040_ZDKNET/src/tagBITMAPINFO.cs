/*
 * Reserves 44 opaque bytes for a native value, marked as an unsafe value type.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 44)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct tagBITMAPINFO
{
    private int data;
}
