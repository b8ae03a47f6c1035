/*
 * Hooks the current AppDomain's AssemblyResolve and ResourceResolve events in a static
 * constructor, which runs the first time the type is touched, for example through the empty
 * Initialize. When the runtime asks for an assembly whose name starts with the executing
 * assembly's short name plus "&", the manifest resource of that name is read, handed to HG.J, and
 * the returned bytes are loaded as an assembly. The same name is loaded once at startup into
 * s_ResourceAssembly, which then answers resource lookups for any manifest resource name it
 * contains.
 */
using System;
using System.Reflection;
using System.IO;

namespace A
{
internal class EmbeddedAssemblyResolver
{
    private static readonly System.Reflection.Assembly s_ResourceAssembly;

    static EmbeddedAssemblyResolver()
    {
        System.AppDomain.CurrentDomain.ResourceResolve += OnResourceResolve;
        System.AppDomain.CurrentDomain.AssemblyResolve += EmbeddedAssemblyResolver.OnAssemblyResolve;
        System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
        string x = EmbeddedAssemblyResolver.GetResourceName(assembly);
        // If the runtime cannot find this name by itself it raises AssemblyResolve, which is why
        // both handlers are attached before this load.
        EmbeddedAssemblyResolver.s_ResourceAssembly = System.Reflection.Assembly.Load(x);
    }

    /// <summary>
    /// Calling this only forces the static constructor to run.
    /// </summary>
    internal static void Initialize()
    {
    }

    private static System.Reflection.Assembly OnAssemblyResolve(object sender, System.ResolveEventArgs args)
    {
        System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
        string text = EmbeddedAssemblyResolver.GetResourceName(executingAssembly);
        // A prefix match, so any requested full name beginning with the short name plus "&" is
        // served from the same resource.
        if (args.Name.StartsWith(text))
        {
            Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(text);
            byte[] b = HG.J(97L, manifestResourceStream);
            return System.Reflection.Assembly.Load(b);
        }
        return null;
    }

    private static string GetResourceName(System.Reflection.Assembly assembly)
    {
        string fullName = assembly.FullName;
        int num = fullName.IndexOf(',');
        if (num >= 0)
        {
            fullName = fullName.Substring(0, num);
        }
        return fullName + "&";
    }

    private static System.Reflection.Assembly OnResourceResolve(object sender, System.ResolveEventArgs args)
    {
        if (EmbeddedAssemblyResolver.s_ResourceAssembly != null)
        {
            string[] manifestResourceNames = EmbeddedAssemblyResolver.s_ResourceAssembly.GetManifestResourceNames();
            foreach (string text in manifestResourceNames)
            {
                if (text == args.Name)
                {
                    return EmbeddedAssemblyResolver.s_ResourceAssembly;
                }
            }
            return null;
        }
        // Reached only when s_ResourceAssembly is null, so null is returned and the runtime
        // carries on searching.
        return EmbeddedAssemblyResolver.s_ResourceAssembly;
    }
}
}
