/*
 * Reads an XML configuration file, turns the code snippets in it into C# source, compiles that
 * source in memory and keeps one delegate per configured property, so Publish can compute and
 * assign those properties on supervision objects. OnConfigurationChanged runs once from the
 * constructor when the file exists, and again whenever the FileSystemWatcher reports a change. A
 * reload that fails leaves the previous compiled assembly and dispatch entries in use. _assembly
 * and _dispatchEntries are swapped together under lock(this), the same lock Publish holds while it
 * dispatches. The same file also sets a tick count per type, which drives a one-second Timer that
 * raises RefreshRequested for every type whose count divides the elapsed ticks.
 */
#region Usings

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;

using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Statistics;
using A;

using Microsoft.CSharp;

#endregion

namespace ZalriRex.Supervision
{
    internal class SupervisionPublisher
    {
        #region Private Classes
        
        /// <summary>
        /// Indexes entries by Kind plus Key. Adding an entry whose key is already present throws;
        /// the outer catch of the reload then logs it and drops the whole reload.
        /// </summary>
        private class DispatchEntryCollection: KeyedCollection<string, DispatchEntry>
        {
            #region Constructors and Destructors
            public DispatchEntryCollection() {
            }
            #endregion
            #region Methods
            protected override string GetKeyForItem(DispatchEntry item) {
                return item.Kind.ToString(YN.A(34799)) + YN.A(34808) + item.Key;
            }            
            #endregion
        }

        /// <summary>
        /// Kind is 1 for an entry built from a field node and 2 for one built from the node read
        /// into reInitCodeNode. _fieldPropLine is the property Publish writes, and _fieldPropClass,
        /// when not null, is the property of _type whose value holds _fieldPropLine. Delegate is
        /// filled in only after a successful compile.
        /// </summary>
        private class DispatchEntry
        {
            #region Private Variables
            public int Kind;
            public Type _type;
            public PropertyInfo _fieldPropClass;
            public PropertyInfo _fieldPropLine;
            public string Key { get; set; }
            public Delegate Delegate { get; set; }
            #endregion
        }
        #endregion

        public event RefreshHandler RefreshRequested;
        private IMonitoring _log;
        /// <summary>
        /// The five types that the configuration is scanned for and that the timer checks, in this
        /// order.
        /// </summary>
        private Type[] _pList;
        /// <summary>
        /// Timer ticks between refreshes for each type; 0 turns refresh off for that type. A type
        /// with no matching node in a reloaded file keeps its earlier count.
        /// </summary>
        private Dictionary<Type,int> _tlGlobalCounter;
        private FileSystemWatcher _watcher;
        private Assembly _assembly;
        private DispatchEntryCollection _dispatchEntries;
        private Timer _refreshTimer;
        /// <summary>
        /// Lets OnTimerTick skip a tick while the previous one is still running.
        /// </summary>
        private bool _timerBusy;
        /// <summary>
        /// Never reset, including when a reload recreates the timer.
        /// </summary>
        private long _tickCounter;

        public SupervisionPublisher(string configurationPath) {
            _pList = new[] {
                typeof(Queue),
                typeof(Inbound),
                typeof(AgentDescription),
                typeof(Outbound),
                typeof(CampaignDescription)
          };

            _tlGlobalCounter = new Dictionary<Type, int>();
            _tlGlobalCounter[typeof(Queue)] = 0;
            _tlGlobalCounter[typeof(Inbound)] = 0;
            _tlGlobalCounter[typeof(AgentDescription)] = 0;
            _tlGlobalCounter[typeof(Outbound)] = 0;
            _tlGlobalCounter[typeof(CampaignDescription)] = 0;

            try {
                _watcher = new FileSystemWatcher(Path.GetDirectoryName(configurationPath), Path.GetFileName(configurationPath));
                // Events stay off until the first load has finished, so the direct call below and
                // a watcher event cannot overlap.
                _watcher.EnableRaisingEvents = false;
                _watcher.Changed += this.OnConfigurationChanged;
                if (File.Exists(configurationPath)) {
                    // Runs the first load directly with a built Created event and a null sender,
                    // which the handler does not read.
                    this.OnConfigurationChanged(null, new FileSystemEventArgs(WatcherChangeTypes.Created, Path.GetDirectoryName(configurationPath), Path.GetFileName(configurationPath)));
                }
                _watcher.EnableRaisingEvents = true;
            } catch (Exception _exception) {
                this.Monitoring.Log(_exception, YN.A(32316));
            }
        }

        /// <summary>
        /// Watcher events are off for the whole reload and switched back on at the end, also after
        /// an exception caught inside, so edits made during a reload do not start a second one.
        /// </summary>
        private void OnConfigurationChanged(object sender, FileSystemEventArgs B) {
            this.Monitoring.Log(YN.A(33973) + B.FullPath, YN.A(32316));
            _watcher.EnableRaisingEvents = false;

            
            try {
                // Set once any event node carries a tick count that parses; it decides below
                // whether the timer runs.
                bool _checkRefersh = false;
                StringBuilder fileCode = new StringBuilder(5000);

                XmlDocument _xmlDocument = new XmlDocument();
  
                // Built apart from _dispatchEntries and published only after a successful compile,
                // so Publish keeps using the old entries until then.
                DispatchEntryCollection keyCollection = new DispatchEntryCollection();

                try {
                    StreamReader streamReader = new StreamReader(File.Open(B.FullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                    try {
                        _xmlDocument.LoadXml(streamReader.ReadToEnd());
                    }
                    finally {
                        if (streamReader != null) {
                            ((IDisposable)streamReader).Dispose();
                        }
                    }
                } catch {
                    // When the first open or parse throws, wait 200 ms and try once more; a second
                    // failure goes to the outer catch and aborts the reload.
                    Thread.Sleep(200);
                    using (StreamReader streamReader = new StreamReader((Stream)File.Open(B.FullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        _xmlDocument.LoadXml(streamReader.ReadToEnd());
                }
                fileCode.AppendLine(YN.A(34052));
                fileCode.AppendLine(YN.A(34079));
                // AppendLine returns the same StringBuilder, so _stringBuilderProps,
                // _stringBuilderMethods, fileMethod and _stringBuilderEnd all refer to fileCode.
                // Every snippet is therefore appended to its end in the order it is met, between
                // these opening lines and the closing line added after the loop.
                StringBuilder _stringBuilderProps = fileCode.AppendLine(YN.A(34118));
                StringBuilder _stringBuilderMethods = fileCode.AppendLine(YN.A(34179));
                fileCode.AppendLine(YN.A(34242));
                foreach (Type type in _pList) {
                    
                    using (System.Xml.XmlNodeList nodelist = _xmlDocument.SelectNodes(YN.A(34317) + type.Name + YN.A(34372))) {
                        foreach (XmlNode eventNode in nodelist) {
                            
                            // A count that parses is stored; one that does not, or a missing
                            // attribute, gives 0. With several event nodes for one type, the last
                            // one wins.
                            if (eventNode.Attributes[YN.A(34377)] != null) {
                                    try {
                                        _tlGlobalCounter[type] = int.Parse(eventNode.Attributes[YN.A(34377)].Value);
                                        _checkRefersh = true;
                                    } catch {
                                        _tlGlobalCounter[type] = 0;
                                    }
                            }
                            else {
                                _tlGlobalCounter[type] = 0;
                            }
                            
                            using (System.Xml.XmlNodeList propertyList = eventNode.SelectNodes(YN.A(34410))) {
                                foreach (System.Xml.XmlNode propNode in propertyList) {
                                    string _propClass = propNode.Attributes[YN.A(34431)].Value;
                                    using (System.Xml.XmlNodeList fieldList = propNode.SelectNodes(YN.A(34440))) {
                                        foreach (System.Xml.XmlNode fieldNode in fieldList) {
                                            
                                            int _lineNumber = int.Parse(fieldNode.Attributes[YN.A(34457)].Value);
                                            string _lineProperty = YN.A(34468) + _lineNumber.ToString();
                                            string _dispatchKey = type.Name + YN.A(34495) + _propClass + YN.A(34495) + _lineProperty;

                                            XmlNode codeNode = fieldNode.SelectSingleNode(YN.A(34498));
                                            this.Monitoring.Log(YN.A(34517) + type.Name + YN.A(7888) + _propClass + YN.A(7888) + _lineProperty, YN.A(32316));
                                            // A field node without code text adds neither a method
                                            // nor an entry. The generated method text embeds
                                            // type.Name, the dispatch key and the trimmed code.
                                            if (codeNode != null && codeNode.HasChildNodes) {
                                                string code = (codeNode.FirstChild.Value ?? YN.A(34538)).Trim();
                                                StringBuilder fileMethod = _stringBuilderMethods.AppendLine(YN.A(34543) + type.Name + YN.A(34568) + _dispatchKey + YN.A(34583) + type.Name + YN.A(34594) + code + YN.A(34605));
                                                // An empty class attribute means the line property
                                                // is looked up on the type itself. Otherwise it
                                                // names a property of the type whose property type
                                                // must carry the line property; if that class
                                                // property is missing, the null lookup throws and
                                                // aborts the reload. A missing line property only
                                                // leaves _fieldPropLine null, and Publish then skips
                                                // the entry.
                                                if (string.IsNullOrEmpty(_propClass)) {
                                                    keyCollection.Add(new DispatchEntry {
                                                        Kind = 1,
                                                      _type = type,
                                                      _fieldPropClass = null,
                                                        _fieldPropLine = type.GetProperty(_lineProperty),
                                                      Key = _dispatchKey
                                                    });
                                                }
                                                else {
                                                    keyCollection.Add(new DispatchEntry {
                                                        Kind = 1,
                                                      _type = type,
                                                      _fieldPropClass = type.GetProperty(_propClass),
                                                        _fieldPropLine = type.GetProperty(_propClass).PropertyType.GetProperty(_lineProperty),
                                                      Key = _dispatchKey
                                                    });
                                                }
                                            }
                                        }
                                    }

                                    // An optional second snippet per property node becomes a Kind
                                    // 2 entry whose target is the property named by YN.A(34690)
                                    // rather than a numbered one, with the same lookup rules as
                                    // above.
                                    XmlNode reInitCodeNode = propNode.SelectSingleNode(YN.A(34610));
                                    if (reInitCodeNode != null) {
                                        XmlNode _codeNode = reInitCodeNode.SelectSingleNode(YN.A(34625));
                                        if (_codeNode != null) {
                                            string _dispatchKey = type.Name + YN.A(34495) + _propClass + YN.A(34640);
                                            XmlNode _codeInnerNode = _codeNode.SelectSingleNode(YN.A(34498));
                                            this.Monitoring.Log(YN.A(34517) + type.Name + YN.A(7888) + _propClass + YN.A(34665), YN.A(32316));
                                            if (_codeInnerNode != null) {
                                                if (_codeInnerNode.HasChildNodes) {
                                                    string code = (_codeInnerNode.FirstChild.Value ?? YN.A(34538)).Trim();
                                                    StringBuilder fileMethod = _stringBuilderMethods.AppendLine(YN.A(34543) + type.Name + YN.A(34568) + _dispatchKey + YN.A(34583) + type.Name + YN.A(34594) + code + YN.A(34605));
                                                    if (string.IsNullOrEmpty(_propClass)) {
                                                        keyCollection.Add(new DispatchEntry {
                                                            Kind = 2,
                                                            _type = type,
                                                            _fieldPropClass = null,
                                                            _fieldPropLine = type.GetProperty(YN.A(34690)),
                                                            Key = _dispatchKey
                                                        });
                                                    }
                                                    else {
                                                        keyCollection.Add(new DispatchEntry {
                                                            Kind = 2,
                                                            _type = type,
                                                            _fieldPropClass = type.GetProperty(_propClass),
                                                            _fieldPropLine = type.GetProperty(_propClass).PropertyType.GetProperty(YN.A(34690)),
                                                            Key = _dispatchKey
                                                        });
                                                    }
                                                }
                                            }
                                        }
                                    }                                    
                                }
                            }
                        }
                    }
                }
                StringBuilder _stringBuilderEnd = fileCode.AppendLine(YN.A(34711));
                CSharpCodeProvider codeProvider = new CSharpCodeProvider();
                CompilerParameters comp = new CompilerParameters {
                    GenerateExecutable = false,
                    GenerateInMemory = true
                };
                // References the running assembly by file name so that the compiled source can
                // bind to types from it.
                comp.ReferencedAssemblies.Add(Path.GetFileName(Assembly.GetExecutingAssembly().CodeBase));
                CompilerResults results = codeProvider.CompileAssemblyFromSource(comp, fileCode.ToString());
                
                // Every diagnostic is logged, but HasErrors counts only errors, so warnings alone
                // do not block the swap.
                foreach (CompilerError error in results.Errors) {
                    this.Monitoring.Log(YN.A(34714) + error.ErrorText, YN.A(32316));
                }

                if (!results.Errors.HasErrors) {
                    if (results.CompiledAssembly != null) {
                        // First throws when no type of that name exists, which aborts the reload.
                        // Each entry's Key must name a public field on the created object that
                        // holds a delegate, since Type.GetField(string) finds public fields only.
                        Type algorithmType = results.CompiledAssembly.GetTypes().First(e => e.Name == YN.A(34811));
                        object algorithmObject = algorithmType.InvokeMember(null, BindingFlags.CreateInstance, null, null, null);

                        foreach (var keyDelegatePair in keyCollection) {
                            keyDelegatePair.Delegate = (Delegate)algorithmType.GetField(keyDelegatePair.Key).GetValue(algorithmObject);
                        }
                        // Both fields change together under the lock Publish holds, so a dispatch
                        // never pairs entries from one load with the assembly of another.
                        lock (this) {
                            _assembly = results.CompiledAssembly;
                            _dispatchEntries = keyCollection;
                        }
                    }
                }

                // Runs even when compilation failed. The timer is recreated on every reload that
                // found a count and disposed when none was found. With a 1 s period, a count of 5
                // raises RefreshRequested about every 5 seconds.
                if (_checkRefersh) {
                    if (_refreshTimer != null) {
                        _refreshTimer.Dispose();
                        _refreshTimer = null;
                    }
                    _refreshTimer = new Timer(OnTimerTick, null, TimeSpan.FromSeconds(1.0) /* initial delay */, TimeSpan.FromSeconds(1.0) /* interval */);
                }
                else {
                    if (_refreshTimer != null) {
                        _refreshTimer.Dispose();
                        _refreshTimer = null;
                    }
                }
                
            }
            catch (Exception _exception) {
                this.Monitoring.Log(_exception, YN.A(32316));
            }
            _watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Computes the configured properties for one object, and returns at once before the first
        /// successful load. It uses only entries whose _type equals the object's exact runtime
        /// type, so derived types do not match. An exception is logged and skips the remaining
        /// entries for that call.
        /// </summary>
        public void Publish(SupervisionBaseClass supervisionObject) {
            try {
                Type type = null;
                object obj = null;
                if (_dispatchEntries == null) {
                    return;
                }
                lock (this) {
                    foreach (DispatchEntry e in _dispatchEntries.Where(k => k._type.Equals(supervisionObject.GetType()))) {
                        
                        if (e._fieldPropLine != null) {
                            Delegate _delegateAsynchronous = e.Delegate;
                            
                            // Fallback for an entry without a delegate: it creates one instance of
                            // the first type in _assembly per call and reads the field named by
                            // Key.
                            if (_delegateAsynchronous == null) {
                                if (type == null) {
                                    type = _assembly.GetTypes()[0];
                                    obj = type.InvokeMember(null, BindingFlags.CreateInstance, null, null, null);
                                }
                                _delegateAsynchronous = (Delegate)type.GetField(e.Key).GetValue(obj);
                            }
                            // Writes to the object itself when _fieldPropClass is null, and
                            // otherwise to the object held in that property; the value is the
                            // delegate's result with supervisionObject as its only argument.
                            e._fieldPropLine.SetValue((e._fieldPropClass == null) ? supervisionObject : e._fieldPropClass.GetValue(supervisionObject), 
                                _delegateAsynchronous.DynamicInvoke(supervisionObject));
                        }
                    }
                }
            } catch (Exception _exception) {
                this.Monitoring.Log(_exception, YN.A(32316));
            }
        }

        /// <summary>
        /// Runs once a second. Types with a count of 0 are skipped, and the others fire when the
        /// tick number is a multiple of their count.
        /// </summary>
        private void OnTimerTick(object state) {
            if (_timerBusy) {
                return;
            }
            _timerBusy = true;
            try {
                _tickCounter++;
                foreach (Type type in _pList) {
                    if (_tlGlobalCounter.ContainsKey(type) && _tlGlobalCounter[type] > 0) {
                        // With a count of 3, the event fires on ticks 3, 6, 9 and so on; a count
                        // of 1 fires on every tick.
                        if (_tickCounter % _tlGlobalCounter[type] == 0) {
                            RefreshRequested?.Invoke(type, _tlGlobalCounter[type]);
                        }
                    }
                }
            }
            catch(Exception _exception){
                this.Monitoring.Log(_exception, YN.A(32316));
            }
            finally {
                _timerBusy = false;
            }
        }

        /// <summary>
        /// Resolved on first use: first from the AppDomain data slot YN.A(273), otherwise by
        /// creating the type named by YN.A(294) with all levels enabled. The result is cached in
        /// _log, and the setter replaces it.
        /// </summary>
        public IMonitoring Monitoring {
            get {
                if (_log == null) {
                    _log = AppDomain.CurrentDomain.GetData(YN.A(273)) as IMonitoring;
                }
                if (_log == null) {
                    _log = Activator.CreateInstance(Type.GetType(YN.A(294))) as IMonitoring;
                    _log.LogLevel = MonitoringLevel.AllLevels;    
                }
                return _log;
            }
            set {
                _log = value;
            }
        }

        #region Nested Types
        /// <summary>
        /// Receives the supervision type and its configured tick count.
        /// </summary>
        public delegate void RefreshHandler(Type type, int refreshDuration);
        #endregion
    }
}
