/*
 * Holds 20 opaque bytes of native storage; the fields are not visible to callers.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
unsafe struct OpaqueBlock20
{
    private int data;
}
