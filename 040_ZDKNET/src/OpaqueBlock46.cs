/*
 * Holds 46 bytes of native C++ storage behind one private field.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 46)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct OpaqueBlock46
{
    private long data;
}
