// Example of the host's part for the updater steps of 069 (IUpdater, [AutomaticUpdate]): the installer
// that discovers and runs them is not in the tree. This host runs the steps of the assemblies it is
// given over one UpdateContext on a folder, the way an installer would.
//
// Usage: mono UpdaterHost.exe <folder> <installed version> <new version> <assembly.dll> [...]
// Every IUpdater class marked [AutomaticUpdate(v)] with installed < v <= new runs, in version then
// priority order: Prepare on all, Update on all, then Commit on all, or Rollback on all when one fails.
// The context: BaseLocation <folder>, BackupLocation <folder>/backup (BackupFile copies a file there),
// TempLocation <folder>/temp, Log <folder>/update.log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Belnolia.Install.Examples
{
    static class UpdaterHost
    {
        static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("Usage: UpdaterHost <folder> <installed version> <new version> <assembly.dll> [...]");
                return 1;
            }
            string folder = Path.GetFullPath(args[0]);
            Version installed = new Version(args[1]), target = new Version(args[2]);
            var steps = new List<KeyValuePair<AutomaticUpdateAttribute, IUpdater>>();
            foreach (string file in args.Skip(3))
                foreach (Type type in Assembly.LoadFrom(file).GetTypes())
                    if (typeof(IUpdater).IsAssignableFrom(type) && !type.IsAbstract)
                        foreach (AutomaticUpdateAttribute attribute in type.GetCustomAttributes(typeof(AutomaticUpdateAttribute), false))
                            if (attribute.Version > installed && attribute.Version <= target)
                                steps.Add(new KeyValuePair<AutomaticUpdateAttribute, IUpdater>(attribute, (IUpdater)Activator.CreateInstance(type)));
            steps = steps.OrderBy(s => s.Key.Version).ThenBy(s => s.Key.Priority).ToList();

            UpdateContext context = new UpdateContext
            {
                BaseLocation = folder,
                BackupLocation = Path.Combine(folder, "backup"),
                TempLocation = Path.Combine(folder, "temp")
            };
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(context.BackupLocation);
            Directory.CreateDirectory(context.TempLocation);
            context.Log = new StreamWriter(Path.Combine(folder, "update.log"), true) { AutoFlush = true };
            context.BackupFile = (fileName, compress, overwrite) =>
            {
                string copy = Path.Combine(context.BackupLocation, Path.GetFileName(fileName));
                if (File.Exists(copy) && !overwrite) return false;
                File.Copy(fileName, copy, true);
                return true;
            };

            bool ok = true;
            foreach (var step in steps)
            {
                Console.WriteLine("{0} {1}: prepare", step.Key.Version, step.Value.GetType().FullName);
                ok = ok && step.Value.Prepare(context, installed, target);
            }
            foreach (var step in steps)
            {
                if (!ok) break;
                Console.WriteLine("{0} {1}: update", step.Key.Version, step.Value.GetType().FullName);
                ok = step.Value.Update(context, installed, target);
            }
            foreach (var step in steps)
            {
                Console.WriteLine("{0} {1}: {2}", step.Key.Version, step.Value.GetType().FullName, ok ? "commit" : "rollback");
                if (ok) step.Value.Commit(context, installed, target);
                else step.Value.Rollback(context, installed, target);
            }
            context.Log.Close();
            Console.WriteLine("{0} step(s) {1}", steps.Count, ok ? "done" : "rolled back");
            return ok ? 0 : 2;
        }
    }
}
