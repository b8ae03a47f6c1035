/*
 * Reserves 36 opaque bytes for a native value, without the unsafe-value-type marking.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
unsafe struct _s__RTTICompleteObjectLocator2
{
    private int data;
}
