/*
 * Reserves 16 bytes for a native C++ value, with no readable fields.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
unsafe struct _EXCEPTION_POINTERS
{
    private long data;
}
