/*
 * Holds 20 bytes of native C++ storage that managed code cannot read.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
unsafe struct _s__RTTIClassHierarchyDescriptor
{
    private int data;
}
