/*
 * Holds 24 bytes of native C++ storage behind a single private field.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
unsafe struct TPtrObj
{
    private long data;
}
