/*
 * Reserves 8 bytes for a native C++ type; managed code cannot read its contents.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
unsafe struct ICorRuntimeHost
{
    private long data;
}
