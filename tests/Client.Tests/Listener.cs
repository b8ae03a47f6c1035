using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using AppServer.Tests;

namespace Client.Tests
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 for the rules tests: it records each request (method, URL,
    /// body) and answers what the test's handler returns (status, text).
    /// </summary>
    internal sealed class Listener : IDisposable
    {
        public sealed class Request
        {
            public string Method, Url, Body, Authorization;
        }

        private readonly HttpListener m_Listener = new HttpListener();
        private readonly Func<Request, Tuple<int, string>> m_Handler;
        public readonly List<Request> Requests = new List<Request>();

        public Listener(Func<Request, Tuple<int, string>> handler)
        {
            m_Handler = handler;
            Port = ServerProcess.FreePort();
            m_Listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            m_Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }

        public Uri Uri(string path) { return new Uri("http://127.0.0.1:" + Port + path); }

        private void Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try { context = m_Listener.GetContext(); }
                catch { return; }
                Request request = new Request { Method = context.Request.HttpMethod, Url = context.Request.Url.PathAndQuery, Authorization = context.Request.Headers["Authorization"] };
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    request.Body = reader.ReadToEnd();
                lock (Requests) Requests.Add(request);
                Tuple<int, string> answer = m_Handler(request);
                byte[] data = Encoding.UTF8.GetBytes(answer.Item2 ?? "");
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            m_Listener.Close();
        }
    }
}
