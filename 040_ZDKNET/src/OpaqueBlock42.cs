/*
 * Holds 42 opaque bytes of native storage, with no readable fields.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 42)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueBlock42
{
    private long data;
}
