/*
 * Reserves 59 bytes of native storage, laid out sequentially with no readable fields.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 59)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueBlock59
{
    private long data;
}
