using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AppServer.Tests
{
    /// <summary>
    /// Runs a program of the repository (bin/CrAppServer.exe under Mono, the licence server
    /// stand-in under dotnet) and collects what it writes.
    /// </summary>
    internal sealed class ServerProcess : IDisposable
    {
        private readonly Process m_Process;
        private readonly StringBuilder m_Output = new StringBuilder();

        public static string RepoRoot
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (dir != null && !File.Exists(Path.Combine(dir, "Backend.sln"))) dir = Path.GetDirectoryName(dir);
                if (dir == null) throw new InvalidOperationException("Backend.sln not found above " + AppDomain.CurrentDomain.BaseDirectory);
                return dir;
            }
        }

        /// <summary>
        /// A fresh folder holding the server of bin/ with the shipped configuration, its channels
        /// moved to the given port.
        /// </summary>
        public static string NewServerFolder(int port)
        {
            string bin = Path.Combine(RepoRoot, "bin");
            string dir = Path.Combine(Path.GetTempPath(), "crappserver-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string name in new[] { "CrAppServer.exe", "CrAppServer.exe.config", "ZenbeTix.dll", "CrAppServerSettings.dll", "BelnoliaInstall.dll", "Microsoft.JScript.dll", "channels.config", "devicesfeatures.config" })
                File.Copy(Path.Combine(bin, name), Path.Combine(dir, name));
            // The built-in services' channels (7001) move to the given port, any other channel to a free one.
            string channels = Path.Combine(dir, "channels.config");
            Dictionary<string, int> ports = new Dictionary<string, int> { { "7001", port } };
            File.WriteAllText(channels, Regex.Replace(File.ReadAllText(channels), "port=\"(\\d+)\"", m =>
            {
                int moved;
                if (!ports.TryGetValue(m.Groups[1].Value, out moved)) ports[m.Groups[1].Value] = moved = FreePort();
                return "port=\"" + moved + "\"";
            }));
            return dir;
        }

        public static int FreePort()
        {
            while (true)
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                try
                {
                    using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port))) return port;
                }
                catch (SocketException) { }
            }
        }

        public static ServerProcess Mono(string dir, string arguments)
        {
            return new ServerProcess("mono", "CrAppServer.exe " + arguments, dir);
        }

        public ServerProcess(string fileName, string arguments, string workingDirectory)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments);
            info.WorkingDirectory = workingDirectory;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.RedirectStandardInput = true;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            m_Process = new Process { StartInfo = info };
            m_Process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (m_Output) m_Output.AppendLine(e.Data); };
            m_Process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (m_Output) m_Output.AppendLine(e.Data); };
            m_Process.Start();
            m_Process.BeginOutputReadLine();
            m_Process.BeginErrorReadLine();
            m_Process.StandardInput.Close();
        }

        public string Output
        {
            get { lock (m_Output) return m_Output.ToString(); }
        }

        public int Id { get { return m_Process.Id; } }

        public bool WaitForExit(int milliseconds)
        {
            if (!m_Process.WaitForExit(milliseconds)) return false;
            m_Process.WaitForExit();
            return true;
        }

        /// <summary>
        /// Waits until the output holds the text; false after the timeout.
        /// </summary>
        public bool WaitForOutput(string text, int milliseconds)
        {
            return WaitFor(() => Output.Contains(text), milliseconds);
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// True while the process exists and has not ended (a zombie has ended).
        /// </summary>
        public static bool IsRunning(int pid)
        {
            try { return !File.ReadAllText("/proc/" + pid + "/stat").Contains(") Z "); }
            catch (IOException) { return false; }
        }

        public static void Signal(int pid, string signal)
        {
            using (Process kill = Process.Start(new ProcessStartInfo("kill", "-" + signal + " " + pid) { UseShellExecute = false }))
                kill.WaitForExit();
        }

        /// <summary>
        /// Sends a request on a new TCP connection and reads the answer until the server closes it.
        /// </summary>
        public static string TcpExchange(int port, string request, out int localPort)
        {
            using (TcpClient client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port);
                localPort = ((IPEndPoint)client.Client.LocalEndPoint).Port;
                client.ReceiveTimeout = 10000;
                NetworkStream stream = client.GetStream();
                byte[] data = Encoding.ASCII.GetBytes(request);
                stream.Write(data, 0, data.Length);
                MemoryStream answer = new MemoryStream();
                byte[] buffer = new byte[4096];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0) answer.Write(buffer, 0, read);
                return Encoding.UTF8.GetString(answer.ToArray());
            }
        }

        public static string UdpExchange(int port, string request, out int localPort)
        {
            using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                localPort = ((IPEndPoint)client.Client.LocalEndPoint).Port;
                client.Client.ReceiveTimeout = 10000;
                byte[] data = Encoding.ASCII.GetBytes(request);
                client.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, port));
                IPEndPoint from = null;
                return Encoding.UTF8.GetString(client.Receive(ref from));
            }
        }

        public void Dispose()
        {
            try { if (!m_Process.HasExited) m_Process.Kill(); } catch { }
            m_Process.Dispose();
        }
    }
}
