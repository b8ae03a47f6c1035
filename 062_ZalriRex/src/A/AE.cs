/*
 * Lets the runtime find an assembly, and the manifest resources inside it, that are held as an
 * embedded resource of this assembly. The static constructor registers both resolve handlers and
 * then calls Assembly.Load on the name built by GetAssemblyName. When the runtime cannot find that
 * name otherwise, AssemblyResolveHandler reads the same-named resource stream, passes it through
 * YD.J and loads the returned bytes. ResourceResolveHandler then answers resource lookups from the
 * loaded assembly kept in m_FriendlyAssembly.
 */
namespace A
{
	using System;
	using System.IO;
	using System.Resources;
	using System.Reflection;


	internal class AE
	{
		static AE()
		{
			// Both handlers must be attached before the Assembly.Load below, because that load
			// depends on AssemblyResolveHandler supplying the assembly.
			AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(AE.ResourceResolveHandler);
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AE.AssemblyResolveHandler);

			Assembly currentAssembly = Assembly.GetExecutingAssembly();
			string assemblyName = AE.GetAssemblyName(currentAssembly);
			AE.m_FriendlyAssembly = Assembly.Load(assemblyName);
		}

		public AE()
		{
		}

		/// <summary>
		/// The body is empty, but the first call still makes the runtime run the static
		/// constructor, and that sets up the handlers.
		/// </summary>
		internal static void B()
		{
		}
		

		private static Assembly AssemblyResolveHandler(Object sender, ResolveEventArgs resolveArgs)
		{
			Assembly currentAssembly = Assembly.GetExecutingAssembly();
			string assemblyName = AE.GetAssemblyName(currentAssembly);
			// Only names beginning with this assembly's short name plus '&' are handled; any other
			// request gets null, so other handlers or normal probing decide it.
			if (resolveArgs.Name.StartsWith(assemblyName))
			{
				Stream stream = currentAssembly.GetManifestResourceStream(assemblyName);
				byte[] modbArray = YD.J(97L, stream);
				return Assembly.Load(modbArray);
			}

			return null;
		}

		private static string GetAssemblyName(Assembly assembly)
		{
			string aName = assembly.FullName;
			int comma = aName.IndexOf(',');
			if (comma >= 0)
			{
				aName = aName.Substring(0, comma);
			}
			return aName + '&';
		}

		private static readonly Assembly m_FriendlyAssembly;

		private static Assembly ResourceResolveHandler(Object sender, ResolveEventArgs resolveArgs)
		{
			// Before the static constructor has stored the assembly, every resource request gets
			// null.
			if (AE.m_FriendlyAssembly == null)
			{
				return AE.m_FriendlyAssembly;
			}
			string[] resourceNames = AE.m_FriendlyAssembly.GetManifestResourceNames();
			string[] array = resourceNames;
			int num = 0;
			// The requested name is matched exactly, with case counted; the first match returns
			// the loaded assembly, and no match returns null.
			while (num < array.Length)
			{
				string text = array[num];
				if (text == resolveArgs.Name)
				{
					return AE.m_FriendlyAssembly;
				}
				num++;
			}
			return null;
		}
	}
}
