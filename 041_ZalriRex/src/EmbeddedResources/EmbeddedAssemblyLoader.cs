/*
 * Loads an assembly stored as a manifest resource of the running assembly and lets the app domain
 * find it and the resources inside it. The static constructor registers both resolve handlers
 * before calling Assembly.Load with the resource name. That name cannot be found normally, so the
 * load goes through OnAssemblyResolve, which reads the resource stream, passes it through
 * ResourceDecoder.Decode and loads the resulting bytes. The loaded assembly is kept in
 * s_EmbeddedAssembly for OnResourceResolve. Initialize has an empty body; calling it only forces
 * the static constructor to run.
 */
using System;
using System.Runtime.CompilerServices;


namespace EmbeddedResources
{
	internal class EmbeddedAssemblyLoader
	{
		private static readonly System.Reflection.Assembly s_EmbeddedAssembly;

		static EmbeddedAssemblyLoader()
		{
			// Both handlers must be attached before the Assembly.Load below, or that load has
			// nothing to resolve it.
			AppDomain.CurrentDomain.ResourceResolve += EmbeddedAssemblyLoader.OnResourceResolve;
			AppDomain.CurrentDomain.AssemblyResolve += EmbeddedAssemblyLoader.OnAssemblyResolve;
			System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			string resourceName = EmbeddedAssemblyLoader.GetResourceName(executingAssembly);
			EmbeddedAssemblyLoader.s_EmbeddedAssembly = System.Reflection.Assembly.Load(resourceName);
		}

		public EmbeddedAssemblyLoader()
		{
		}

		internal static void Initialize()
		{
		}

		private static System.Reflection.Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
		{
			System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			string resourceName = EmbeddedAssemblyLoader.GetResourceName(executingAssembly);
			System.Reflection.Assembly result = null;
			// The constructor's Load asks for exactly this name, so it matches here; any other
			// name returns null and resolution goes on elsewhere.
			bool isEmbedded = args.Name.StartsWith(resourceName);
			if (isEmbedded)
			{
				System.IO.Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(resourceName);
				byte[] assemblyBytes = ResourceDecoder.Decode(97L, manifestResourceStream);
				result = System.Reflection.Assembly.Load(assemblyBytes);
			}
			return result;
		}

		private static string GetResourceName(System.Reflection.Assembly assembly)
		{
			string name = assembly.FullName;
			int comma = name.IndexOf(',');
			bool hasComma = comma >= 0;
			if (hasComma)
			{
				name = name.Substring(0, comma);
			}
			// Keeps only the simple name, so "App, Version=..., Culture=..." becomes "App&".
			return name + "&";
		}

		private static System.Reflection.Assembly OnResourceResolve(object sender, ResolveEventArgs args)
		{
			bool isLoaded = EmbeddedAssemblyLoader.s_EmbeddedAssembly != null;
			System.Reflection.Assembly result;
			if (isLoaded)
			{
				string[] manifestResourceNames = EmbeddedAssemblyLoader.s_EmbeddedAssembly.GetManifestResourceNames();
				for (int i = 0; i < manifestResourceNames.Length; i++)
				{
					bool isMatch = manifestResourceNames[i] == args.Name;
					if (isMatch)
					{
						result = EmbeddedAssemblyLoader.s_EmbeddedAssembly;
						return result;
					}
				}
				result = null;
			}
			else
			{
				// Reached only when the field is null, so this also returns null.
				result = EmbeddedAssemblyLoader.s_EmbeddedAssembly;
			}
			return result;
		}
	}
}
