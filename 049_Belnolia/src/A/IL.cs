/*
 * Hooks the app domain's resource and assembly resolution so that an assembly stored as an
 * embedded resource of this one can be loaded. The resource name is this assembly's simple name
 * followed by '&'. AssemblyResolve reads that resource, passes it through GL.J and loads the
 * bytes. ResourceResolve answers resource requests from the loaded assembly when it holds the
 * requested name.
 */
using System;
using System.Reflection;
using System.IO;

namespace A {
	using A;

	class IL {
		static readonly Assembly assembly;
		static IL() {
			AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(CurrentDomain_ResourceResolve);
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
			Assembly thisAssembly = Assembly.GetExecutingAssembly();
			string assemblyResourceName = GetAssemblyResourceName(thisAssembly);
	// Loading by this name goes through CurrentDomain_AssemblyResolve, which is why both handlers
	// are attached first.
	assembly = Assembly.Load(assemblyResourceName);
	}
	public IL() {
	}
	internal static void EntryPoint() { }
	static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args) {
	Assembly thisAssembly = Assembly.GetExecutingAssembly();

	string assemblyResourceName = GetAssemblyResourceName(thisAssembly);
	if (args.Name.StartsWith(assemblyResourceName)) {
	Stream stream = thisAssembly.GetManifestResourceStream(assemblyResourceName);
	byte[] rawAssembly = GL.J(97L, stream);
	return Assembly.Load(rawAssembly);
	}

	return null;
	}
	static string GetAssemblyResourceName(Assembly assembly) {
	// Strip off everything beginning with the first comma 
	string assemblyResourceName = assembly.FullName;
	int index = assemblyResourceName.IndexOf(',');
	if (index >= 0)
	assemblyResourceName = assemblyResourceName.Substring(0, index);
	return assemblyResourceName + '&';
	}
	static Assembly CurrentDomain_ResourceResolve(object sender, ResolveEventArgs args) {
	if (assembly != null) {
	foreach (string resourceName in assembly.GetManifestResourceNames()) {
	if (resourceName == args.Name)
	return assembly;
	}

	return null;
	}

	return assembly;
	}
	}
}
