/*
 * Holds 704 bytes of native C++ storage with no fields visible from managed code.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 704)]
[NativeCppClass]
unsafe struct GeneralStatusEventListener
{
    private long data;
}
