using System;
using System.Runtime.CompilerServices;


namespace EmbeddedResources
{
	internal class EmbeddedAssemblyLoader
	{
		private static readonly System.Reflection.Assembly s_EmbeddedAssembly;

		static EmbeddedAssemblyLoader()
		{
			AppDomain.CurrentDomain.ResourceResolve += EmbeddedAssemblyLoader.OnResourceResolve;
			AppDomain.CurrentDomain.AssemblyResolve += EmbeddedAssemblyLoader.OnAssemblyResolve;
			System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			string text = EmbeddedAssemblyLoader.GetResourceName(executingAssembly);
			EmbeddedAssemblyLoader.s_EmbeddedAssembly = System.Reflection.Assembly.Load(text);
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
			string text = EmbeddedAssemblyLoader.GetResourceName(executingAssembly);
			System.Reflection.Assembly result = null;
			bool isEmbedded = args.Name.StartsWith(text);
			if (isEmbedded)
			{
				System.IO.Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(text);
				byte[] array = ResourceDecoder.Decode(97L, manifestResourceStream);
				result = System.Reflection.Assembly.Load(array);
			}
			return result;
		}

		private static string GetResourceName(System.Reflection.Assembly assembly)
		{
			string text = assembly.FullName;
			int num = text.IndexOf(',');
			bool hasComma = num >= 0;
			if (hasComma)
			{
				text = text.Substring(0, num);
			}
			return text + "&";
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
				result = EmbeddedAssemblyLoader.s_EmbeddedAssembly;
			}
			return result;
		}
	}
}
