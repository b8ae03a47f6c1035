/*
 * Holds 16 opaque bytes of native storage and is marked as an unsafe value type.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct _GUID
{
    private int data;
}
