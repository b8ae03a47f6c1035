// Stand-in for the messaging service (TELBEVEX "NCS") that the messaging channel (055, setting TELBEVEXServiceUri,
// header x-api-key = ApiKey) lists its providers, their endpoints and the conversation contexts from. It listens on
// this machine only and keeps what it is given in memory (and in the --data file, when given, across runs). Every
// request needs the header x-api-key equal to --api-key (else 401). The read routes are the ones 055 calls; the
// write routes are how the service's administrator (or a test) fills it:
//
//   GET  /ncs/providers                    [{"id","description"}]
//   POST /ncs/providers                    {"id","description"}: adds or replaces a provider (201)
//   GET  /ncs/providers/{id}/endpoints     [{"id","description"}] (404 for an unknown provider)
//   POST /ncs/providers/{id}/endpoints     {"id","description"}: adds or replaces an endpoint of the provider (201)
//   GET  /admin/contexts                   [{"objectId","name","defaultVersion"}]
//   POST /admin/contexts                   {"objectId","name","defaultVersion"}: adds or replaces a context (201)
//
//   dotnet stubs/MessagingService/bin/Debug/net10.0/MessagingService.dll [--port 8097] [--api-key messaging-key] [--data file.json]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace MessagingServiceStandIn
{
    public static class Program
    {
        private static JsonObject s_Data = new JsonObject { ["providers"] = new JsonArray(), ["contexts"] = new JsonArray() };
        private static string s_ApiKey = "messaging-key";
        private static string s_DataFile;

        public static int Main(string[] args)
        {
            int port = 8097;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--api-key") s_ApiKey = args[i + 1];
                else if (args[i] == "--data") s_DataFile = args[i + 1];
            }
            if (s_DataFile != null && File.Exists(s_DataFile))
                s_Data = JsonNode.Parse(File.ReadAllText(s_DataFile)).AsObject();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                Console.WriteLine("Messaging service stand-in listening on http://127.0.0.1:{0}", port);
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    try
                    {
                        lock (s_Data)
                            Answer(context);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex.Message);
                        try { Send(context.Response, 400, new JsonObject { ["error"] = ex.Message }); } catch { }
                    }
                }
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            Console.WriteLine("{0} {1} from {2}", request.HttpMethod, request.Url.AbsolutePath, request.RemoteEndPoint);
            if (request.Headers["x-api-key"] != s_ApiKey)
            {
                Send(context.Response, 401, new JsonObject { ["error"] = "invalid api key" });
                return;
            }
            JsonArray list = null;
            string key = "id";
            if (path.Length == 2 && path[0] == "ncs" && path[1] == "providers")
                list = s_Data["providers"].AsArray();
            else if (path.Length == 2 && path[0] == "admin" && path[1] == "contexts")
            {
                list = s_Data["contexts"].AsArray();
                key = "objectId";
            }
            else if (path.Length == 4 && path[0] == "ncs" && path[1] == "providers" && path[3] == "endpoints")
            {
                JsonObject provider = Find(s_Data["providers"].AsArray(), "id", Uri.UnescapeDataString(path[2]));
                if (provider == null)
                {
                    Send(context.Response, 404, new JsonObject { ["error"] = "unknown provider" });
                    return;
                }
                list = (provider["endpoints"] ?? (provider["endpoints"] = new JsonArray())).AsArray();
            }
            if (list == null)
            {
                Send(context.Response, 404, new JsonObject { ["error"] = "not found" });
            }
            else if (request.HttpMethod == "GET")
            {
                // The provider's endpoints are listed by their own route, not within the provider.
                Send(context.Response, 200, new JsonArray(list.Select(item =>
                {
                    JsonObject copy = item.DeepClone().AsObject();
                    copy.Remove("endpoints");
                    return (JsonNode)copy;
                }).ToArray()));
            }
            else if (request.HttpMethod == "POST")
            {
                JsonObject item;
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    item = JsonNode.Parse(reader.ReadToEnd()).AsObject();
                string id = item[key]?.GetValue<string>();
                if (string.IsNullOrEmpty(id))
                    throw new ArgumentException("no " + key);
                JsonObject old = Find(list, key, id);
                if (old != null)
                {
                    if (old["endpoints"] != null)
                        item["endpoints"] = old["endpoints"].DeepClone();
                    list.Remove(old);
                }
                list.Add(item);
                if (s_DataFile != null)
                    File.WriteAllText(s_DataFile, s_Data.ToJsonString());
                Send(context.Response, 201, item);
            }
            else
            {
                Send(context.Response, 405, new JsonObject { ["error"] = "method not allowed" });
            }
        }

        private static JsonObject Find(JsonArray list, string key, string id)
        {
            return list.Select(n => n.AsObject()).FirstOrDefault(o => o[key]?.GetValue<string>() == id);
        }

        private static void Send(HttpListenerResponse response, int status, JsonNode body)
        {
            byte[] data = Encoding.UTF8.GetBytes(body.ToJsonString());
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }
    }
}
