using System;
using System.Resources;
using System.Runtime.CompilerServices;

namespace A
{
#if false // Repeats AssemblyInfoAttribute.cs's class; kept out of the build.
	internal class AssemblyInfoAttribute : Attribute { public AssemblyInfoAttribute(string str) {} }
#endif
}
