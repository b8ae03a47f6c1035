/*
 * A separate 16-byte opaque native value, distinct in type from _GUID.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct __s_GUID
{
    private int data;
}
