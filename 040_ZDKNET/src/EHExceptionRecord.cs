/*
 * Reserves 64 bytes for a native C++ value, exposing no readable fields.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 64)]
[NativeCppClass]
unsafe struct EHExceptionRecord
{
    private long data;
}
