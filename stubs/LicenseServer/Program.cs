// Stand-in for the vendor's licence server (http://<host>/Request.ashx), which the licence tool of
// CrAppServer (CrAppServer.exe -license) posts its requests and renewals to. It listens on this
// machine only and refuses every request the way the tool expects a refusal: an HTTP error status
// with the reason in the X-LicMessage header. It issues no licence.
//
//   dotnet stubs/LicenseServer/bin/Debug/net10.0/LicenseServer.dll [port]      (default 8099)
//   CrAppServer.exe -license -h 127.0.0.1:8099 ...   or   -f http://127.0.0.1:8099/Request.ashx
using System;
using System.IO;
using System.Net;
using System.Text;

namespace LicenseServerStandIn
{
    public static class Program
    {
        public const string Refusal = "Licence request refused: this licence server issues no licences";

        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8099;
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                Console.WriteLine("Licence server stand-in listening on http://127.0.0.1:{0}/Request.ashx", port);
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    try
                    {
                        Answer(context);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex.Message);
                    }
                }
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            Console.WriteLine("{0} {1} ({2} bytes) from {3}: refused", request.HttpMethod, request.Url.PathAndQuery, body.Length, request.RemoteEndPoint);
            HttpListenerResponse response = context.Response;
            bool known = request.Url.AbsolutePath.Equals("/Request.ashx", StringComparison.OrdinalIgnoreCase);
            response.StatusCode = known ? 403 : 404;
            response.Headers["X-LicMessage"] = known ? Refusal : "Unknown licence service " + request.Url.AbsolutePath;
            byte[] text = Encoding.UTF8.GetBytes(response.Headers["X-LicMessage"]);
            response.ContentType = "text/plain";
            response.OutputStream.Write(text, 0, text.Length);
            response.Close();
        }
    }
}
