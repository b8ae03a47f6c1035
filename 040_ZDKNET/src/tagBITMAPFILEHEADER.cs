/*
 * Holds 14 bytes of native storage behind a two-byte private field.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 14)]
[NativeCppClass]
[UnsafeValueType]
unsafe struct tagBITMAPFILEHEADER
{
    private short data;
}
