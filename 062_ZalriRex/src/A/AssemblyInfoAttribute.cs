/*
 * Assembly-level metadata for the application server, plus an attribute type that accepts one
 * string argument, does nothing with it, and may be applied to the assembly any number of times.
 */
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;

[assembly: ComVisible(false)]
[assembly: AssemblyTitle("CRAppServer")]
[assembly: AssemblyDescription("24CallCenter application server")]
[assembly: AssemblyCompany("Example Vendor")]
[assembly: AssemblyProduct("CRAppServer")]
[assembly: AssemblyVersion("3.3.1374.47")]

#pragma warning disable 164, 618
[assembly: System.Security.AllowPartiallyTrustedCallers]
#pragma warning restore 1591, 618

namespace A
{
    /// <summary>
    /// AllowMultiple lets several instances decorate one assembly; the constructor below discards
    /// its argument, so applying it records nothing readable at run time.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = true)]
    class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
