/*
 * Reserves 16 bytes of native storage behind one private field.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
unsafe struct __std_exception_data
{
    private long data;
}
