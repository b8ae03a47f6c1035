/*
 * Attribute that takes one string argument and discards it.
 */
using System;

namespace A
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
