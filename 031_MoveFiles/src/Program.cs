/*
 * Runs Service1 under the service control manager, or, when the first argument minus its first
 * character is console (e.g. -console or /console), starts it directly and sleeps forever to keep
 * the process alive.
 */
using System.ServiceProcess;

namespace MoveFiles
{
    static class Program
    {
        // Le point d'entrée principal de l'application.
        static void Main(string[] args)
        {
            ServiceBase[] ServicesToRun = new ServiceBase[]
                {
                    new Service1()
                };
            if (args.Length > 0 && args[0].Length > 0 && args[0].Substring(1).Equals("console",System.StringComparison.OrdinalIgnoreCase))
            {
                // instead of a ServiceBase.Run(ServicesToRun);
                ((Service1)ServicesToRun[0]).DoStart(args);
                while (true) System.Threading.Thread.Sleep(100);
            }
            ServiceBase.Run(ServicesToRun);

        }

    }
}
