using System;
using System.Collections.Generic;
using System.IO;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;

namespace AppServer.Tests
{
    /// <summary>
    /// What the configuration classes read from the AppDomain when they run inside the server
    /// ("Monitoring" and "ApplicationServer", whose type factories name protocol and domain
    /// handlers), set up for tests that use them in this process.
    /// </summary>
    internal static class TestHost
    {
        public static readonly TestApplicationServer Server = new TestApplicationServer();

        static TestHost()
        {
            AppDomain.CurrentDomain.SetData("Monitoring", new NullMonitoring());
            AppDomain.CurrentDomain.SetData("ApplicationServer", Server);
            Server.RegisterTypeFactory("NatCheck", new TypeFactory(typeof(string)));
            Server.RegisterTypeFactory("NetStat", new TypeFactory(typeof(int)));
            Server.RegisterTypeFactory("StaticFile", new TypeFactory(typeof(object)));
        }

        public static void Prepare()
        {
        }

        public static string WriteFile(string name, string text)
        {
            string dir = Path.Combine(Path.GetTempPath(), "appserver-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        internal class TestApplicationServer : IApplicationServer
        {
            private readonly Dictionary<string, IApplicationServerTypeFactory> m_Factories = new Dictionary<string, IApplicationServerTypeFactory>(StringComparer.OrdinalIgnoreCase);

            public void RegisterTypeFactory(string typeName, IApplicationServerTypeFactory typeFactory) { m_Factories[typeName] = typeFactory; }
            public void UnregisterTypeFactory(string typeName) { m_Factories.Remove(typeName); }
            public IApplicationServerTypeFactory GetTypeFactory(string typeName)
            {
                IApplicationServerTypeFactory factory;
                return typeName != null && m_Factories.TryGetValue(typeName, out factory) ? factory : null;
            }
            public IApplicationServerAddOn GetAddOn(string id) { return null; }
        }

        private class TypeFactory : IApplicationServerTypeFactory
        {
            private readonly Type m_Type;
            public TypeFactory(Type type) { m_Type = type; }
            public Type GetRealType() { return m_Type; }
            public object CreateInstance(object[] activationData) { return Activator.CreateInstance(m_Type); }
        }
    }
}
