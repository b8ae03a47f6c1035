// Example of the host's part for 069's IISHandler and IISModule, which IIS loads from a site's web.config:
// IIS is not here, so this host serves the site folder through System.Web (Mono's ASP.NET runtime) the
// same way. The site folder gets what IIS would find in it: bin/ with BelnoliaInstall.dll (and this
// host), and a web.config registering the module and the handler (written when missing).
//
// Usage: mono IISHost.exe <site folder> [<url path>...]    (default path: /)
// Prints, per request, the status line, the headers the module adds and the handler's answer.
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace Belnolia.Install.Examples
{
    public class IISHost : MarshalByRefObject
    {
        const string WebConfig = @"<?xml version=""1.0""?>
<configuration>
  <system.web>
    <httpModules><add name=""BelnoliaInstall"" type=""Belnolia.Install.IISModule, BelnoliaInstall"" /></httpModules>
    <httpHandlers><add verb=""GET"" path=""*"" type=""Belnolia.Install.IISHandler, BelnoliaInstall"" /></httpHandlers>
  </system.web>
</configuration>
";

        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: IISHost <site folder> [<url path>...]");
                return 1;
            }
            string site = Path.GetFullPath(args[0]);
            string bin = Path.Combine(site, "bin");
            Directory.CreateDirectory(bin);
            foreach (string file in new[] { typeof(IISHandler).Assembly.Location, typeof(IISHost).Assembly.Location })
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)), true);
            if (!File.Exists(Path.Combine(site, "web.config")))
                File.WriteAllText(Path.Combine(site, "web.config"), WebConfig);

            IISHost host = (IISHost)ApplicationHost.CreateApplicationHost(typeof(IISHost), "/", site);
            foreach (string path in args.Length > 1 ? System.Linq.Enumerable.Skip(args, 1) : new[] { "/" })
                Console.Write(host.Get(path));
            return 0;
        }

        /// <summary>
        /// Runs one GET through the site's ASP.NET pipeline (module and handler of its web.config).
        /// </summary>
        public string Get(string path)
        {
            StringWriter body = new StringWriter();
            Request request = new Request(path.TrimStart('/'), body);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne(30000);
            return request.Head.ToString() + "\n" + body + "\n";
        }

        /// <summary>
        /// The request as IIS hands it over, keeping the status line and headers that go back.
        /// </summary>
        class Request : SimpleWorkerRequest
        {
            public readonly StringBuilder Head = new StringBuilder();
            public readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);

            public Request(string page, TextWriter output) : base(page, null, output) { }

            public override void SendStatus(int statusCode, string statusDescription) { Head.AppendFormat("HTTP/1.1 {0} {1}\n", statusCode, statusDescription); }
            public override void SendKnownResponseHeader(int index, string value) { Head.AppendFormat("{0}: {1}\n", GetKnownResponseHeaderName(index), value); }
            public override void SendUnknownResponseHeader(string name, string value) { Head.AppendFormat("{0}: {1}\n", name, value); }
            public override void EndOfRequest() { base.EndOfRequest(); Done.Set(); }
        }
    }
}
