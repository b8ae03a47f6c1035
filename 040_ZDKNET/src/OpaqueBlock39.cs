/*
 * Holds 39 bytes of native storage, fixed by the layout attribute rather than its field.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 39)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueBlock39
{
    private long data;
}
