/*
 * Runs the application server as a Windows service, or in the foreground with -console, and also
 * handles the install, uninstall and license command-line modes. Main reads the arguments. Install
 * and uninstall run a TransactedInstaller over this executable and over each DLL beside it that
 * exports a type marked RunInstaller(true). When the process cannot act directly, it relaunches
 * itself elevated. OnStart sets up monitoring, can wait for another service, picks the TCP and UDP
 * servers and loads add-ons from configuration, then loads the channel and device settings, starts
 * the add-ons and starts the servers last; OnStop shuts the servers down, then stops the add-ons
 * and threads. Shared state (configuration, servers, monitoring, settings) lives in static fields
 * and is also published as AppDomain data.
 */
namespace ZalriRex.ApplicationServer {
    using System;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Collections;
    using System.Configuration.Install;
    using System.Reflection;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Text;
    using System.IO;
    using System.Collections.Generic;
    using ZalriRex.Tools.Diagnostics;
    using System.Collections.Concurrent;

    /// <summary>
    /// Implementation class of the application server
    /// </summary>
    public class CRAppServer : ServiceBase, IApplicationServer {
        /// <summary>
        /// These counters stay null unless the static constructor's Bind call fills them. OnStart
        /// writes only UpTimeCounter, only when the PerfCountersEnabled flag is set, and ignores
        /// any failure.
        /// </summary>
        internal static ZalriRex.Tools.Diagnostics.PerformanceCounter RequestsPerSec = null;
        internal static ZalriRex.Tools.Diagnostics.PerformanceCounter ActiveSessions = null;
        internal static ZalriRex.Tools.Diagnostics.PerformanceCounter QueuedRequests = null;
        internal static ZalriRex.Tools.Diagnostics.PerformanceCounter AsyncRequests = null;
        internal static ZalriRex.Tools.Diagnostics.PerformanceCounter UpTimeCounter = null;
        /// <summary>
        /// Runs before Main and before any instance exists, so the resource managers and
        /// AppSettings are ready for every later step. The PerfCountersEnabled flag is stored first
        /// and read back below. It is true unless the PerfCounters app setting equals "none" in any
        /// letter case, so a missing key leaves counters enabled.
        /// </summary>
        static CRAppServer() {
            m_ResourceManager = new ResourceManager("CRAppServer.strings", Assembly.GetExecutingAssembly());
            m_HttpResourceManager = new ResourceManager("CRAppServer.http", Assembly.GetExecutingAssembly());
            m_AppSettings = new Configuration.AppSettings();
            AppDomain.CurrentDomain.SetData("PerfCountersEnabled", !"none".Equals(System.Configuration.ConfigurationManager.AppSettings["PerfCounters"], StringComparison.OrdinalIgnoreCase));
            // Points relative file names such as CRAppServer.install.log and
            // CRAppServer.install.state at the executable's folder; a service process does not
            // otherwise start there.
            System.Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // The flag is read back as a nullable bool, so missing or non-bool data counts as
            // false.
            if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault()) {
                try {
                    Diagnostics.PerformanceCounters.CommonCounters.Bind(typeof(CRAppServer), true);
                } catch (Exception ex) {
                    // A bind failure is only traced, preferring the inner exception when there is
                    // one; startup continues with the counters left unbound.
                    System.Diagnostics.Trace.WriteLine((ex.InnerException ?? ex).ToString());
                }
            }
        }
        /// <summary>
        /// Loaded add-ons in load order. Every read and write of this list in this class takes a
        /// lock on it, because AddAddOn and GetAddOn may run on other threads than OnStart and
        /// OnStop.
        /// </summary>
        private ArrayList m_AddOns = new ArrayList();
        /// <summary>
        /// Maps plugin ids to add-ons for GetAddOn, including cached misses stored as null. Adding
        /// an add-on clears it, so a cached miss cannot hide a newly loaded add-on.
        /// </summary>
        private ConcurrentDictionary<string, IApplicationServerAddOn> m_AddOnsCache = new ConcurrentDictionary<string, IApplicationServerAddOn>();
        /// <summary>
        /// Replaced by the constructor that takes a name; InitializeComponent copies it to
        /// ServiceName.
        /// </summary>
        private string m_ServiceName = "CRAppServer";
        /// <summary>
        /// Keys are lowercased type names, which makes factory lookups case-insensitive.
        /// </summary>
        private SortedList m_TypeFactories = new SortedList();
#region Service Names
        /// <summary>
        /// Keeps the default service name.
        /// </summary>
        public CRAppServer()  {
            InitializeComponent();
        }
        /// <param name="serviceName"></param>
        public CRAppServer(string serviceName)  {
            // Must be assigned before InitializeComponent, which copies it into ServiceName.
            m_ServiceName = serviceName;
            InitializeComponent();
        } 

#endregion
#region String Tables
        private static ResourceManager m_ResourceManager;
        private static ResourceManager m_HttpResourceManager;
        /// <summary>
        /// Returns the resource manager instance for CRAppServer
        /// </summary>
        public static ResourceManager ResourceManager { get { return m_ResourceManager; } }
        /// <summary>
        /// Returns the resource manager instance for the HTTP server within CRAppServer
        /// </summary>
        public static ResourceManager HttpResourceManager { get { return m_HttpResourceManager; } }

        /// <summary>
        /// Returns the specified string from the HTTP module resource manager
        /// </summary>
        /// <param name="name">The name of the resource</param>
        /// <param name="culture">The culture for the resource manager to use</param>
        /// <returns>The resource, or an empty string if not found.</returns>
        public static string GetHttpString(string name, System.Globalization.CultureInfo culture) {
            // ResourceManager returns null for a missing name, which is turned into an empty
            // string so callers never get null.
            string szReturn = CRAppServer.HttpResourceManager.GetString(name, culture);
            if (szReturn != null) return szReturn;
            return String.Empty;
        }

        /// <summary>
        /// Returns the specified string from the HTTP module resource manager
        /// </summary>
        /// <param name="name">The name of the resource</param>
        /// <returns>The resource, or an empty string if not found.</returns>
        public static string GetHttpString(string name) {
            string szReturn = CRAppServer.HttpResourceManager.GetString(name);
            if (szReturn != null) return szReturn;
            return String.Empty;
        }

        /// <summary>
        /// Returns the specified string from the HTTP module resource manager
        /// </summary>
        /// <param name="name">The name of the resource</param>
        /// <param name="culture">The culture for the resource manager to use</param>
        /// <returns>The resource, or an empty string if not found.</returns>
        public static string GetHttpString(int name, System.Globalization.CultureInfo culture) {
            // The number's text is the resource key; for example 12 looks up "12".
            string szReturn = CRAppServer.HttpResourceManager.GetString(name.ToString(), culture);
            if (szReturn != null) return szReturn;
            return String.Empty;
        }

        /// <summary>
        /// Returns the specified string from the HTTP module resource manager
        /// </summary>
        /// <param name="name">The name of the resource</param>
        /// <returns>The resource, or an empty string if not found.</returns>
        public static string GetHttpString(int name) {
            // Same lookup as above, using the current UI culture of the thread.
            string szReturn = CRAppServer.HttpResourceManager.GetString(name.ToString());
            if (szReturn != null) return szReturn;
            return String.Empty;
        }
#endregion
        /// <summary>
        /// Returns the specified string from the resource manager
        /// </summary>
        /// <param name="name">The name of the resource</param>
        /// <param name="culture">The culture for the resource manager to use</param>
        /// <returns>The resource, or an empty string if not found.</returns>
        public static string GetString(string name, System.Globalization.CultureInfo culture) {
            // A missing resource yields an empty string rather than null.
            string szReturn = CRAppServer.ResourceManager.GetString(name, culture);
            if (szReturn != null) return szReturn;
            return String.Empty;
        }

        /// <summary>
        /// Like the culture overload above, but a missing resource returns the caller's
        /// defaultValue, which may itself be null.
        /// </summary>
        public static string GetString(string name, string defaultValue, System.Globalization.CultureInfo culture) {
            string szReturn = CRAppServer.ResourceManager.GetString(name, culture);
            if (szReturn != null) return szReturn;
            return defaultValue;
        }

        /// <summary>
        /// Returns the specified string from the resource manager
        /// </summary>
        /// <param name="name">The name of the resource</param>
        /// <returns>The resource, or an empty string if not found.</returns>
        public static string GetString(string name) {
            // Uses the current UI culture of the calling thread.
            string szReturn = CRAppServer.ResourceManager.GetString(name);
            if (szReturn != null) return szReturn;
            return String.Empty;
        }

        /// <summary>
        /// A missing resource returns defaultValue instead of an empty string.
        /// </summary>
        public static string GetString(string name, string defaultValue) {
            string szReturn = CRAppServer.ResourceManager.GetString(name);
            if (szReturn != null) return szReturn;
            return defaultValue;
        }
        /// <summary>
        /// Set by OnStart before any add-on is loaded, so add-ons can reach the server through
        /// Running during their OnLoad; null before that.
        /// </summary>
        private static CRAppServer m_RunningServer = null;
        /// <summary>
        /// Gets a reference to the running CRAppServer object
        /// </summary>
        internal static CRAppServer Running { get { return m_RunningServer; } }
        /// <summary>
        /// Null until OnStart reads the applicationServer section or falls back to a default
        /// handler.
        /// </summary>
        private static Configuration.ConfigurationHandler m_Configuration = null;
        /// <summary>
        /// Gets a reference to the application configuration object
        /// </summary>
        public static Configuration.ConfigurationHandler Configuration { get { return m_Configuration; } }
        /// <summary>
        /// Null until OnStart builds it from the channels file.
        /// </summary>
        private static Configuration.ChannelSettingsContainer m_ChannelSettings = null;
        /// <summary>
        /// Gets a reference to the channel settings object
        /// </summary>
        public static Configuration.ChannelSettingsContainer ChannelSettings { get { return m_ChannelSettings; } }
        /// <summary>
        /// Reachable from other code only through the "DevicesSettings" AppDomain data that OnStart
        /// sets.
        /// </summary>
        private static ZalriRex.ApplicationServer.Configuration.DevicesSettingsContainer m_DevicesSettings=null;
        /// <summary>
        /// Created in OnStart. OnStop, AddAddOn and the power handlers log through it, so they
        /// assume OnStart has already run.
        /// </summary>
        private static Diagnostics.IMonitoring m_Monitoring;
        private static ZalriRex.ApplicationServer.Configuration.AppSettings m_AppSettings;
        /// <summary>
        /// Gets a reference to the system settings object
        /// </summary>
        public static Configuration.AppSettings AppSettings { get { return m_AppSettings; } }
        /// <summary>
        /// Created in OnStart, where the TcpServerMode setting chooses the async or plain variant.
        /// </summary>
        private static TcpServer m_TcpServer = null;
        /// <summary>
        /// Gets the TCP listening instance
        /// </summary>
        internal static TcpServer TcpServer { get { return m_TcpServer; } }
        /// <summary>
        /// Created in OnStart, where the UdpServerMode setting chooses the async or plain variant.
        /// </summary>
        private static UdpServer m_UdpServer = null;
        /// <summary>
        /// Gets the UDP listening instance
        /// </summary>
        internal static UdpServer UdpServer { get { return m_UdpServer; } }
        /// <summary>
        /// Disposed in Dispose when it is not null.
        /// </summary>
        private System.ComponentModel.Container components;

        /// <summary>
        /// Reads the high-resolution tick count; OnStart stores it as the uptime counter's starting
        /// raw value.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(out Int64 value);

        /// <summary>
        /// This and FreeConsole give license mode a console of its own when it cannot attach to the
        /// parent's.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeConsole();

        /// <summary>
        /// Called with UInt32.MaxValue, the Win32 value for attaching to the parent process's
        /// console.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool AttachConsole(uint dwProcessId);

        /// <summary>
        /// Assembly resolver for reflection only requests to bridge issues with loading framework 3.0 assemblies
        /// </summary>
        private static Assembly ReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args) {
            // Resolves dependencies while installers are scanned. It first tries a reflection-only
            // load by full name and swallows any failure. If that gives nothing, it loads the
            // assembly normally only to learn its file path, then loads that path reflection-only.
            // An exception from the normal load reaches the code that triggered the resolve.
            System.Reflection.AssemblyName anm = new AssemblyName(args.Name);
            Assembly asm = null;
            try {
                asm = Assembly.ReflectionOnlyLoad(anm.FullName);
            } catch { }
            if (asm == null) {
                asm = Assembly.Load(anm);
                asm = Assembly.ReflectionOnlyLoadFrom(asm.Location);
            }
            return asm;
        }

        /// <summary>
        /// Examines the current directory looking for assemblies that contain installers
        /// </summary>
        /// <returns>An array of paths to assemblies containing installers</returns>
        private static string[] FindAssembliesToInstall() {
            // The resolve handler is attached only for this scan. Removing it with a new delegate
            // works because delegates to the same static method compare equal.
            List<string> retVal = new List<string>();
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += new ResolveEventHandler(ReflectionOnlyAssemblyResolve);
            // Search for assemblies
            foreach(string file in System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "*.dll")) {
                try {
                    // Reflection-only loading lets types be inspected without running assembly
                    // code. Any failure while loading or reading types skips the whole file
                    // through the catch below.
                    foreach(Type t in Assembly.ReflectionOnlyLoadFrom(file).GetExportedTypes()) {
                        bool found = false;
                        // Attributes are matched by the constructor's declaring type name because
                        // reflection-only metadata cannot create attribute instances.
                        foreach(CustomAttributeData cad in CustomAttributeData.GetCustomAttributes(t)) {
                            if(cad.Constructor.DeclaringType.FullName == "System.ComponentModel.RunInstallerAttribute") {
                                // With no constructor arguments, only the first named argument
                                // counts: a true bool marks the type, and either way no further
                                // attributes of this type are checked.
                                if(cad.ConstructorArguments.Count == 0) {
                                    if(cad.NamedArguments.Count > 0) {
                                        if(cad.NamedArguments[0].TypedValue.ArgumentType.Equals(typeof(bool)) &&
                                            (bool)cad.NamedArguments[0].TypedValue.Value) found = true;
                                        break;
                                    } else break;
                                } else if(cad.ConstructorArguments[0].ArgumentType.Equals(typeof(bool))) {
                                    // RunInstaller(true) marks the type; RunInstaller(false)
                                    // leaves found unset and the scan moves to the next attribute.
                                    if((bool)cad.ConstructorArguments[0].Value) { found = true; break; }
                                }
                            }
                        }
                        // One marked type is enough for the file, so the type loop ends. The
                        // Contains check keeps each path once.
                        if(found) {
                            if(!retVal.Contains(file)) retVal.Add(file);
                            break;
                        }
                    }
                } catch(Exception) { } // Ignore exceptions and invalid assemblies
            }
            // Detaches the handler so later reflection-only loads in this process do not use it.
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= new ResolveEventHandler(ReflectionOnlyAssemblyResolve);
            return retVal.ToArray();
        }

        /// <summary>
        /// Serializes the installation state
        /// </summary>
        /// <param name="w">The XmlWriter instance to write the stage to</param>
        /// <param name="ht">The IDictionary containing the state</param>
        private static void SerializeState(XmlWriter w, IDictionary ht) {
            // Writes each key as an element, recursing into nested dictionaries and arrays of
            // dictionaries. For example {"a": Hashtable{"b": 5}} becomes <a
            // dictionary="System.Collections.Hashtable"><b type="System.Int32"> holding
            // XmlSerializer output for 5 </b></a>. A non-string key, a null value or a value
            // XmlSerializer cannot handle throws; Main catches that and keeps whatever was already
            // written.
            foreach(string key in ht.Keys) {
                w.WriteStartElement(key);
                if(ht[key] is IDictionary) {
                    w.WriteAttributeString("dictionary", ht[key].GetType().FullName);
                    SerializeState(w, (IDictionary)ht[key]);
                } else if(ht[key] is IDictionary[]) {
                    // Each array item gets an element named by its index, with its runtime type in
                    // a type attribute.
                    w.WriteAttributeString("array", typeof(IDictionary).FullName);
                    for(int i = 0; i < ((IDictionary[])ht[key]).Length; i++) {
                        w.WriteStartElement(i.ToString());
                        w.WriteAttributeString("type", ((IDictionary[])ht[key])[i].GetType().FullName);
                        SerializeState(w, ((IDictionary[])ht[key])[i]);
                        w.WriteEndElement();
                    }
                } else {
                    // Leaf values record their runtime type next to the serialized content.
                    w.WriteAttributeString("type", ht[key].GetType().FullName);
                    XmlSerializer s = new XmlSerializer(ht[key].GetType());
                    s.Serialize(w, ht[key]);
                }
                w.WriteEndElement();
            }
        }

        /// <summary>
        /// Provides for the installation and running of the application service.
        /// </summary>
        /// <param name="args">-console; -install [; installAs\installOnly[; -serviceName:name] [; -serviceLogin:[userName:password] [; -serviceStart[:auto|manual|disabled]]  (argument values with special characters must be enclosed in quotes); -uninstall [; uninstallAs\uninstallOnly[; -serviceName:name]]</param>

        private static void Main(string[] args) {
            // Favors shorter GC pauses for the whole process lifetime, whichever mode runs.
            System.Runtime.GCSettings.LatencyMode = System.Runtime.GCLatencyMode.SustainedLowLatency;
            ServiceBase[] ServicesToRun;
            // A first argument that does not start with '-' or '/' names the service. For example
            // {"Relay", "-console"} runs as "Relay". The name is not removed from args, but the
            // option loop skips it because it has no prefix.
            if(args.Length > 0 && args[0].Length > 0 && "-/".IndexOf(args[0][0]) < 0) {
                ServicesToRun = new ServiceBase[] { new CRAppServer(args[0]) };
            } else {
                ServicesToRun = new ServiceBase[] { new CRAppServer() };
            }
            // Options are checked in order and the first install, uninstall, license or console
            // option ends Main. Other options are ignored here. With none of these, the process
            // runs as a service.
            for(int i = 0; i < args.Length; i++) {
                string szArg = args[i];
                // A bare "-" or "/" is skipped. Matching uses the lowercased text after the
                // prefix, so "-installOnly" and "/InstallAs" both count as install.
                if(szArg.Length > 1 && "-/".IndexOf(szArg[0]) >= 0) {
                    if(szArg.ToLower().Substring(1).StartsWith("install") || szArg.ToLower().Substring(1).StartsWith("uninstall")) {
                        // Works in this process when the option ends in "installas", the marker
                        // added by the elevated relaunch, or when Console.In is not of
                        // StreamReader.Null's type and the user is in the Administrators role.
                        // "-uninstallAs" lowercases to "uninstallas", which also ends in
                        // "installas".
                        if (szArg.ToLower().Substring(1).EndsWith("installas") ||
                            (!(System.Console.In.GetType() == System.IO.StreamReader.Null.GetType()) && (new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent()).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator)))) {
                            // All installers share one context, so parameters and the log file are
                            // common to the executable and every discovered DLL.
                            string[] files = FindAssembliesToInstall();
                            TransactedInstaller ti = new TransactedInstaller();
                            List<string> argB = new List<string>();
                            // The context sees only the current option and those after it. For
                            // example {"Relay", "-install", "-serviceName:X"} gives {"-install",
                            // "-serviceName:X"}.
                            for(int j = i; j < args.Length; j++) argB.Add(args[j]);
                            ti.Context = new InstallContext("CRAppServer.install.log", argB.ToArray());
                            // The installer classes read assemblypath as the path of the
                            // executable to register.
                            ti.Context.Parameters["assemblypath"] = System.Reflection.Assembly.GetExecutingAssembly().Location;
                            ti.Installers.Add(new ExeInstaller());

                            foreach(string file in files) {
                                // The full args given here are not used as this installer's
                                // context, because UseNewContext is false and the shared context
                                // replaces it.
                                AssemblyInstaller ai = new AssemblyInstaller(file, args);
                                ai.Context = ti.Context;
                                ai.UseNewContext = false;
                                ti.Installers.Add(ai);
                            }

                            try {
                                // StartsWith("install") is false for "uninstall...", so only
                                // installs take this branch.
                                if (szArg.ToLower().Substring(1).StartsWith("install")) {
                                    IDictionary savedState = new Hashtable();
                                    try {
                                        // Installers fill savedState during Install. If any of
                                        // them fails, the catch below rolls back with the state
                                        // gathered so far and returns.
                                        ti.Install(savedState);
                                        // After a successful install, writes the installed
                                        // assembly paths and the saved state to
                                        // CRAppServer.install.state in the executable's folder. A
                                        // serialization error leaves a partial state element but
                                        // still closes the document.
                                        using (XmlTextWriter w = new XmlTextWriter("CRAppServer.install.state", Encoding.UTF8)) {
                                            w.WriteStartDocument();
                                            w.WriteStartElement("install");
                                            w.WriteStartElement("assemblies");
                                            foreach (string f in files)
                                                w.WriteElementString("assembly", f);
                                            w.WriteEndElement();
                                            w.WriteStartElement("state");
                                            try {
                                                SerializeState(w, savedState);
                                            } catch { }
                                            w.WriteEndElement();
                                            w.WriteEndElement();
                                            w.WriteEndDocument();
                                        }
                                    } catch(Exception) {
                                        // If Rollback itself throws, the outer catch swallows it
                                        // and Main returns.
                                        ti.Rollback(savedState);
                                        return;
                                    }
                                } else {
                                    ti.Uninstall(null);
                                }
                            } catch(Exception) {
                            }
                            return;
                        } else {
                            // Relaunches this executable through the shell with the runas verb so
                            // it runs elevated. The current option gets "As" appended, so the
                            // child works directly. For example {"-install", "-serviceName:X"}
                            // becomes "-installAs" "-serviceName:X", each argument wrapped in
                            // quotes.
                            System.Diagnostics.ProcessStartInfo psi = new
                                    System.Diagnostics.ProcessStartInfo(Assembly.GetEntryAssembly().Location);
                            args[i] = args[i] + "As";
                            psi.Arguments = "\"" + string.Join("\" \"", args) + "\"";
                            psi.Verb = "runas";
                            psi.UseShellExecute = true;
                            Process process = new Process() { StartInfo = psi };
                            process.Start();
                            // Waits at most 60 seconds for the elevated child; Main returns either
                            // way.
                            process.WaitForExit(60000);
                        }
                        return;
                    } else if (szArg.ToLower().Substring(1).StartsWith("license")) {
                        // Uses the same test as install: act here when relaunched with
                        // "licenseas", or when console input is real and the user is an
                        // administrator.
                        if (szArg.ToLower().Substring(1).EndsWith("licenseas") ||
                            (!(System.Console.In.GetType() == System.IO.StreamReader.Null.GetType()) && (new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent()).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator)))) {
                            // Write to current console
                            // Outside Windows the process already writes to the console it was started from.
                            bool allocatedConsole = Environment.OSVersion.Platform != PlatformID.Win32NT;
                            try {
                                // allocatedConsole true means no console of our own needs freeing:
                                // either the platform is not Win32NT or attaching to the parent's
                                // console worked. Any P/Invoke failure is swallowed, leaving the
                                // platform default.
                                if (AttachConsole(UInt32.MaxValue))
                                {
                                    allocatedConsole = true;
                                }
                            } catch {}
                            if (!allocatedConsole)
                            {
                                // With no parent console to attach to, a new console is created
                                // and freed in the finally block.
                                AllocConsole();
                            }
                            try {
                                // The license program gets the full argument list, including the
                                // service name and the license option.
                                global::License.Program.LicenceMain(args);
                            } catch (Exception ex) {
                                System.Diagnostics.Trace.WriteLine(ex.ToString());
                                throw ex;
                            } finally {
                                if (!allocatedConsole)
                                    FreeConsole();
                            }
                            // Ends the process at once after the license program returns, so
                            // nothing after this line runs.
                            Process.GetCurrentProcess().Kill();
                        } else {
                            try {
                                System.Diagnostics.ProcessStartInfo psi = new
                                        System.Diagnostics.ProcessStartInfo(Assembly.GetEntryAssembly().Location);
                                // The child gets "-licenseAs" followed only by the arguments after
                                // the current one. For example {"-license", "key.txt"} becomes
                                // "-licenseAs" "key.txt", and a leading service name is dropped.
                                List<string> tmpArgs = new List<string>(args).GetRange(i + 1, args.Length - i - 1);
                                tmpArgs.Insert(0, "-licenseAs");
                                psi.Arguments = "\"" + string.Join("\" \"", tmpArgs.ToArray()) + "\"";
                                psi.Verb = "runas";
                                psi.UseShellExecute = true;
                                Process process = new Process() { StartInfo = psi };
                                process.Start();
                                process.WaitForExit(60000);
                            } catch (Exception ex) {
                                System.Diagnostics.Trace.WriteLine(ex.ToString());
                                throw ex;
                            }
                        }
                        return;
                    } else if(szArg.ToLower().Substring(1) == "console") {
                        bool bLoop = true;
                        foreach(ServiceBase srv in ServicesToRun) ((CRAppServer)srv).OnStart(args);
                        // Ctrl+C ends the loop so OnStop runs.
                        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; bLoop = false; };
                        while(bLoop) System.Threading.Thread.Sleep(100);
                        foreach(ServiceBase srv in ServicesToRun) ((CRAppServer)srv).OnStop();
                        return;
                    }
                }
            }
            // Hands the services to the service manager; returns when they stop.
            Run(ServicesToRun);
            
        }


        /// <summary>
        /// Initalizes the CRAppServer object
        /// </summary>
        private void InitializeComponent() {
            this.ServiceName = m_ServiceName;
        }

        /// <summary>
        /// Cleans up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // Only managed disposal touches the component container; the base class always runs.
            if(disposing) {
                if(components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Reads "-wait &lt;service&gt;", which also consumes the next argument, and "-console".
        /// Option names are compared case-sensitively here. A -wait with nothing after it leaves
        /// szWait null.
        /// </summary>
        protected override void OnStart(string[] args) {
            try {
                string szWait = null;
                bool bConsole = false;
                for(int i = 0; i < args.Length; i++)
                    if(args[i].Length > 0 && "-/".IndexOf(args[i][0]) >= 0) {
                        string szOption = args[i].Substring(1);
                        if(szOption.Equals("wait")) {
                            if((i = i + 1) < args.Length) {
                                szWait = args[i];
                            }
                        } else if (szOption.Equals("console")) {
                            bConsole = true;
                        }
                    }
            // Threading tools get a monitor before any of their threads start.
            TraceMonitoring monitoringHelper = new TraceMonitoring();
            ZalriRex.Tools.Threading.ControlledThread.Monitoring = monitoringHelper;
            ZalriRex.Tools.Threading.QueueProcessingThread.Monitoring = monitoringHelper;
            // Each start gets a fresh id in the N format: 32 hex digits without dashes.
            AppDomain.CurrentDomain.SetData("ApplicationServerInstanceId",Guid.NewGuid().ToString("N"));
            AppDomain.CurrentDomain.SetData("ApplicationServer", this);
            Type monitoringType = null;
            try {
                // The MonitoringType setting is resolved case-insensitively and without throwing.
                // An unknown type, a failed construction or a type that is not IMonitoring falls
                // back to TraceMonitoring with a DefaultMonitoring alert.
                if(!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["MonitoringType"])) monitoringType = Type.GetType(System.Configuration.ConfigurationManager.AppSettings["MonitoringType"], false, true);
            } catch {}
            if(monitoringType != null) {
                try {
                    m_Monitoring = Activator.CreateInstance(monitoringType) as Diagnostics.IMonitoring;
                } catch {}
            }
            if(m_Monitoring == null) {
                m_Monitoring = new Diagnostics.TraceMonitoring();
                m_Monitoring.Alert(GetString("DefaultMonitoring"));
            }
            // Logging is fully open whichever monitor was chosen.
            m_Monitoring.LogLevel = Diagnostics.MonitoringLevel.AllowAll;
            AppDomain.CurrentDomain.SetData("Monitoring", m_Monitoring);
            try {
                // Wait for other services
                for(int i = 0; i < 10; i++) {
                    try {
                        if(!bConsole)
                            RequestAdditionalTime(60000);
                    } catch { } // Ignore if can't request the additional time.
                    if(string.IsNullOrEmpty(szWait)) break;
                    try {
                    using(System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController(szWait)) {
                        if(sc.Status == System.ServiceProcess.ServiceControllerStatus.Stopped) {
                            m_Monitoring.Log("Starting " + sc.DisplayName);
                            sc.Start();
                            // ServiceController caches status, so Refresh is needed before the
                            // Running check sees the result of Start.
                            sc.Refresh();
                        }
                        if(sc.Status != System.ServiceProcess.ServiceControllerStatus.Running) {
                            m_Monitoring.Log("Waiting for " + sc.DisplayName);
                            System.Threading.Thread.Sleep(5000);
                            continue;
                        }
                    }
                    break;
                    } catch { break; }
                }
            } catch { }
            {
                long nTemp;
                if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault()) {
                    // Stores the current tick count as the uptime baseline; a null counter or
                    // P/Invoke failure is ignored.
                    try { QueryPerformanceCounter(out nTemp); UpTimeCounter.RawValue = nTemp; } catch { }
                }
                // "async" in any letter case selects the async server. Any other value, or none,
                // selects the plain one. The servers are only created here and are started after
                // channels and add-ons are ready.
                if("async".Equals(System.Configuration.ConfigurationManager.AppSettings["TcpServerMode"], StringComparison.OrdinalIgnoreCase)) {
                    m_TcpServer = new TcpAsyncServer();
                } else {
                    m_TcpServer = new TcpServer();
                }
                if("async".Equals(System.Configuration.ConfigurationManager.AppSettings["UdpServerMode"], StringComparison.OrdinalIgnoreCase)) {
                    m_UdpServer = new UdpAsyncServer();
                } else {
                    m_UdpServer = new UdpServer();
                }
                // Published so code that can reach only the AppDomain can still find the servers.
                AppDomain.CurrentDomain.SetData("TcpServer", m_TcpServer);
                AppDomain.CurrentDomain.SetData("UdpServer", m_UdpServer);
				m_RunningServer = this;
                // A missing section, or one of another type, gives null; the default handler below
                // then takes its place.
                m_Configuration = System.Configuration.ConfigurationManager.GetSection("applicationServer") as Configuration.ConfigurationHandler;
                m_Monitoring.Log(string.Format(GetString("StartingApp"), Assembly.GetExecutingAssembly().FullName), "CrAppServer");
                // Reports x64 for a 64-bit process, Wow64 for a 32-bit process on a 64-bit OS, and
                // x86 otherwise.
                m_Monitoring.Log("Run mode " + (RunningEnvironment.Is64BitOS ? (RunningEnvironment.Is64BitProcess ? "x64" : "Wow64") : "x86"), "CrAppServer");
                // Power feedback is logged by OnPowerFeedback, and OnPowerEvent switches it on
                // during AC failures.
                PowerStatusMonitoring.ProvideFeedback += new PowerStatusMonitoring.PowerStatusFeedback(OnPowerFeedback);
                if(m_Configuration == null) {
                    m_Monitoring.Log(GetString("DefaultConfig"), "CrAppServer");
                    m_Configuration = new Configuration.ConfigurationHandler();
                }
                // Load the add-ons
                foreach(Configuration.ConfigurationHandler.AddOnDefinition plugin in m_Configuration.AddOns.AddOns) {
                    IApplicationServerAddOn addOn = null;
                    RequestMoreTime(60000);
                    try {
                        addOn = Activator.CreateInstance(plugin.Type) as IApplicationServerAddOn;
                        if(addOn == null) m_Monitoring.Log(string.Format("Addon module '{0}' not loaded", plugin.Name), "CrAppServer", Diagnostics.MonitoringLevel.Information);
                        else {
                            // The IApplicationServerAddOn3 view is tested first.
                            // That view and IApplicationServerAddOn2 both get
                            // plugin.ExtraSettings as their fourth argument.
                            var addOn3 = addOn as IApplicationServerAddOn3;
                            var addOn2 = addOn as IApplicationServerAddOn2;
                            if (addOn3 != null)
                                addOn3.OnLoad(this, args, plugin.Settings, plugin.ExtraSettings);
                            else if (addOn2 != null)
                                addOn2.OnLoad(this, args, plugin.Settings, plugin.ExtraSettings);
                            else
                            addOn.OnLoad(this, args, plugin.Settings);
                            // An add-on joins the list only after OnLoad succeeds. Clearing the
                            // cache drops any null that GetAddOn stored for its id earlier.
                            m_Monitoring.Log(string.Format("Addon module '{0}' loaded", plugin.Name), "CrAppServer", Diagnostics.MonitoringLevel.Information);
                            lock (m_AddOns)
                                m_AddOns.Add(addOn);
                            m_AddOnsCache.Clear();
                        }
                    } catch(Exception ex) {
                        m_Monitoring.Log(ex, "CrAppServer");
                    }
                }
                // Start up the TypeFactories
                RegisterTypeFactory("NatCheck", new NatCheckTypeFactory());
                // Stored under "natcheck" and "netstat"; RegisterTypeFactory throws if either name
                // is already registered.
                RegisterTypeFactory("NetStat", new NetStatTypeFactory());
                // Load the channel configuration
                string szChannelsConfig = System.Configuration.ConfigurationManager.AppSettings["ChannelsConfiguration"];
                // Falls back to channels.config beside the entry assembly only when the key is
                // absent; an empty value is used as given.
                if(szChannelsConfig == null) szChannelsConfig = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "channels.config");
                m_ChannelSettings = new Configuration.ChannelSettingsContainer(szChannelsConfig);
                // Handlers are attached before Reload, so any NewChannel or RemoveChannel that
                // Reload raises reaches them. They use the servers created above, before those are
                // started.
                m_ChannelSettings.NewChannel += new Configuration.SettingsChangedDelegate(OnNewChannel);
                m_ChannelSettings.RemoveChannel += new Configuration.SettingsChangedDelegate(OnRemoveChannel);
                m_ChannelSettings.Reload();

                // Load the devices configuration
                string szDevicesConfig = System.Configuration.ConfigurationManager.AppSettings["DevicesConfiguration"];
				// Falls back to devicesfeatures.config beside the entry assembly when the key is
				// absent.
				if(szDevicesConfig == null) szDevicesConfig = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "devicesfeatures.config");
                m_DevicesSettings = new ZalriRex.ApplicationServer.Configuration.DevicesSettingsContainer(szDevicesConfig);
                m_DevicesSettings.Reload();
                // Published only after both containers have loaded.
                AppDomain.CurrentDomain.SetData("ChannelSettings", m_ChannelSettings);
                AppDomain.CurrentDomain.SetData("DevicesSettings", m_DevicesSettings);
				ArrayList before;
				// Add-ons are started from a copy taken under the lock, so the lock is not held
				// while their OnStart code runs. Add-ons added meanwhile through AddAddOn, which
				// starts its own, are not started twice.
				lock(m_AddOns)
					before = new ArrayList(m_AddOns);
	            for(int i = 0; i < before.Count; i++) {
		            IApplicationServerAddOn addOn = before[i] as IApplicationServerAddOn;
					RequestMoreTime(60000);
		            try {
			            // One add-on's failing OnStart is logged and the others still start.
			            addOn.OnStart(this);
			            m_Monitoring.Log(string.Format("Addon module '{0}' started", addOn.GetType()), "CrAppServer", Diagnostics.MonitoringLevel.Information);
		            } catch(Exception ex) {
			            m_Monitoring.Log(ex, "CrAppServer");
		            }
	            }
                // Listening starts last, once channels, add-ons and type factories are in place.
                m_TcpServer.Start();
                m_UdpServer.Start();
            }
            } catch(Exception ex) {
                // Any startup failure is traced and rethrown, so the service start fails.
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Adds the specified add-on.
        /// </summary>
        /// <param name="typeName">The name of the type to that implements IApplicationServerAddOn</param>
        /// <param name="settings">The settings to pass to the IApplicationServerAddOn instance</param>
        /// <param name="domainSettings">The settings to pass to the AppDomain started for the add-on</param>
        public bool AddAddOn(string typeName, object settings, object domainSettings) {
            // Returns true when the type is loaded now or was already loaded. It returns false
            // when the type is not found, is not an add-on, or any step throws. Type.GetType needs
            // an assembly-qualified name for types outside this assembly and mscorlib.
            IApplicationServerAddOn addOn = null;
            try {
                Type t = Type.GetType(typeName);
                if (t == null) {
                    m_Monitoring.Log(string.Format("Could not get type '{0}' while adding addon! (*)", typeName), "CrAppServer", Diagnostics.MonitoringLevel.Information);
                    return false;
                }
                // The duplicate check, creation, OnLoad and OnStart all run under the lock, so two
                // callers cannot load the same type twice.
                lock(m_AddOns) {
                    for(int i = 0; i < m_AddOns.Count; i++) {
                        // Duplicates are detected by exact runtime type, and the existing instance
                        // is kept.
                        if ((m_AddOns[i] as IApplicationServerAddOn).GetType() == t) {
                            // Already loaded.
                            return true;
                        }
                    }
                    addOn = Activator.CreateInstance(t) as IApplicationServerAddOn;
                    if (addOn == null) {
                        m_Monitoring.Log(string.Format("Addon module '{0}' not loaded (*)", typeName), "CrAppServer", Diagnostics.MonitoringLevel.Information);
                        return false;
                    }
                    string configFile = null;
                    XmlDocument settingsNode = settings as XmlDocument;
                    if (settingsNode != null) {
                        try {
                            // Reads configFile from a root element named Settings. For example
                            // <Settings configFile="x.config"/> gives "x.config". A missing node
                            // or attribute leaves configFile null.
                            configFile = settingsNode.SelectSingleNode("Settings").Attributes["configFile"].Value;
                        } catch { } // Ignore if it is here or not.
                    }
                    IApplicationServerAddOn3 addOn3 = addOn as IApplicationServerAddOn3;
                    // Here only the IApplicationServerAddOn3 view gets the raw settings; others
                    // receive just configFile. args is null in both cases.
                    if (addOn3 != null)
                        addOn3.OnLoad(this, null, configFile, settings);
                    else
                        addOn.OnLoad(this, null, configFile);
                    m_Monitoring.Log(string.Format("Addon module '{0}' loaded (*)", typeName), "CrAppServer", Diagnostics.MonitoringLevel.Information);
                    // The add-on is listed before OnStart. If OnStart throws, it stays in the
                    // list, the cache is not cleared and the method returns false.
                    m_AddOns.Add(addOn);
                    addOn.OnStart(this);
                    m_Monitoring.Log(string.Format("Addon module '{0}' started (*)", typeName), "CrAppServer", Diagnostics.MonitoringLevel.Information);
                    m_AddOnsCache.Clear();
                    return true;
                }
            } catch(Exception ex) {
                m_Monitoring.Log(ex, "CrAppServer");
            }
            return false;
        }

        /// <summary>
        /// Gets the requested add-on instance
        /// </summary>
        /// <param name="id">The id (plugin name) of the plugin to retrieve.</param>
        /// <returns>The found IApplicationServerAddOn instance, null if not found</returns>
        public IApplicationServerAddOn GetAddOn(string id) {
            IApplicationServerAddOn addOn;
            // A cached entry, including a cached null for an unknown id, is returned without
            // taking the lock.
            if (m_AddOnsCache.TryGetValue(id, out addOn))
                return addOn;

            lock (m_AddOns) {
                for (int i = 0; i < m_AddOns.Count; i++) {
                    if (m_AddOns[i] != null) {
                        // Ids come from assembly-level PluginAttribute entries on each add-on's
                        // assembly. The first add-on in load order whose assembly carries the id
                        // wins, and the id comparison is case-sensitive.
                        object[] att = Attribute.GetCustomAttributes(m_AddOns[i].GetType().Assembly, true);
                        if (att != null) {
                            foreach (Attribute ent in att) {
                                PluginAttribute pa = ent as PluginAttribute;
                                if (pa != null) { if (pa.Id.Equals(id)) {
                                        m_AddOnsCache.AddOrUpdate(id, m_AddOns[i] as IApplicationServerAddOn, (v,d) => m_AddOns[i] as IApplicationServerAddOn);
                                        return m_AddOns[i] as IApplicationServerAddOn;
                                    } }
                            }
                        }
                    }
                }
            }
            // Misses are cached as null until the next add-on is added and clears the cache.
            m_AddOnsCache.AddOrUpdate(id, (IApplicationServerAddOn)null, (v,d) => null);
            return null;
        }

        public void OnNewChannel(Configuration.BaseSettings settings) {
            Configuration.ChannelSettings d = settings as Configuration.ChannelSettings;
            // UDP channels go to the UDP server and all others to the TCP server. Both servers
            // must already exist, which OnStart ensures before loading channels.
            if(d.Udp) UdpServer.Listen(d);
            else TcpServer.Listen(d);
        }

        /// <summary>
        /// A channel removed from channels.config stops listening.
        /// </summary>
        public void OnRemoveChannel(Configuration.BaseSettings settings) {
            Configuration.ChannelSettings d = settings as Configuration.ChannelSettings;
            // Listeners are identified by the channel's private address and port, so those values
            // must match the ones the channel was opened with.
            System.Net.IPEndPoint endPoint = new System.Net.IPEndPoint(d.PrivateAddress, d.PrivatePort);
            if(d.Udp) UdpServer.UnListen(endPoint);
            else TcpServer.UnListen(endPoint);
        }

        private void RequestMoreTime(int milliseconds) {
            // Failures are ignored, for example in console mode, where no service manager is
            // involved.
            try { RequestAdditionalTime(milliseconds); } catch {}
        }
        protected override void OnStop() {
            m_Monitoring.Log("Service stop requested...", "CrAppServer");
            RequestMoreTime(60000);
            // Stops network traffic first, then stops add-ons in load order under the lock, each
            // with 60 more seconds and its failures logged. Finally it gives the threading helpers
            // 10 seconds to stop.
            TcpServer.Shutdown();
            UdpServer.Shutdown();
            lock (m_AddOns) {
                for (int i = 0; i < m_AddOns.Count; i++) {
                    IApplicationServerAddOn ia = m_AddOns[i] as IApplicationServerAddOn;
                    RequestMoreTime(60000);
                    try {
                        ia.OnStop(this);
                    } catch (Exception ex) {
                        m_Monitoring.Log(ex, "CrAppServer");
                    }
                }
            }
            RequestMoreTime(60000);
            m_Monitoring.Log("Service stopped", "CrAppServer");
            try {
                ZalriRex.Tools.Threading.ThreadingShutdown.StopAll(10000);
            } catch { }
        }
        protected override void OnShutdown() {
            m_Monitoring.Log("System shutdown requested", "CrAppServer");
            // System shutdown runs the same sequence as a stop.
            OnStop();
        }
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus) {
            switch(powerStatus) {
            // Returning false refuses the suspend request.
            case PowerBroadcastStatus.QuerySuspend:
                m_Monitoring.Log("Request to suspend system denied", "CrAppServer");
                return false; //Deny system suspension
            case PowerBroadcastStatus.PowerStatusChange:
                // Power changed - enable monitoring to report power usage changes
                SystemPowerStatus status = new SystemPowerStatus();
                // Periodic feedback is turned on once when AC power goes offline. OnPowerFeedback
                // turns it off again when power returns.
                if(status.LineStatus == SystemPowerStatus.ACLineStatus.Offline && !PowerStatusMonitoring.Enabled) {
                    m_Monitoring.Log("Power failure.  Regular feedback will be provided.", "CrAppServer");
                    PowerStatusMonitoring.Enabled = true;
                }
                break;
            }
            return base.OnPowerEvent(powerStatus);
        }
        protected void OnPowerFeedback(SystemPowerStatus Status) {
            m_Monitoring.Log(Status.ToString(), "CrAppServer");
            // Every feedback is logged. Any line status other than Offline, including an unknown
            // one, ends the feedback mode.
            if(Status.LineStatus != SystemPowerStatus.ACLineStatus.Offline) {
                if(PowerStatusMonitoring.Enabled) {
                    PowerStatusMonitoring.Enabled = false;
                    m_Monitoring.Log("Normal power operation restored.", "CrAppServer");
                }
            }
        }

        #region IApplicationServer Members


        public void RegisterTypeFactory(string typeName, IApplicationServerTypeFactory typeFactory) {
            // Lowercased keys make lookups case-insensitive. A null name throws. A duplicate name
            // throws from SortedList.Add before OnRegister, so the existing factory stays. Errors
            // from OnRegister are swallowed.
            m_TypeFactories.Add(typeName.ToLowerInvariant(), typeFactory);
            if (typeFactory is IApplicationServerTypeFactory2) {
                try {
                    ((IApplicationServerTypeFactory2)typeFactory).OnRegister();
                } catch { }
            }
        }

        public void UnregisterTypeFactory(string typeName) {
            // An unknown name gives null, so Remove does nothing and no OnUnregister is called.
            // Errors from OnUnregister are swallowed.
            object t = m_TypeFactories[typeName.ToLowerInvariant()];
            m_TypeFactories.Remove(typeName.ToLowerInvariant());
            if (t is IApplicationServerTypeFactory2) {
                try {
                    ((IApplicationServerTypeFactory2)t).OnUnregister();
                } catch {} 
            }
        }

        public IApplicationServerTypeFactory GetTypeFactory(string typeName) {
            if(typeName == null) return null;
            // Lookup ignores case: "NatCheck" finds the factory stored as "natcheck". A null or
            // unknown name gives null.
            return m_TypeFactories[typeName.ToLowerInvariant()] as IApplicationServerTypeFactory;
        }
        #endregion
    }
}
