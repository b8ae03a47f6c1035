/*
 * A 36-byte opaque native value, marked as an unsafe value type.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct _s__RTTIBaseClassDescriptor
{
    private int data;
}
