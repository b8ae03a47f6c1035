/*
 * Declares an attribute that takes a string argument and keeps nothing.
 */
using System;

namespace A {
	class AssemblyInfoAttribute : Attribute {
		public AssemblyInfoAttribute(string str) { }
	}
}
