/*
 * Holds 57 opaque bytes; its size comes from the attribute, not from the field.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 57)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueBlock57
{
    private long data;
}
