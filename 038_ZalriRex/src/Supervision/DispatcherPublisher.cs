using System;
using System.Threading;

using DS = ZalriRex.Tools.Threading;
using Dispatcher = ZalriRex.Dispatcher;
using Threading = System.Threading;
using D = ZalriRex.Dispatcher;
using ZalriRex.ApplicationServer.Diagnostics;
using DispatcherSetType = ZalriRex.Supervision.DispatcherType;


namespace ZalriRex.Supervision
{
    /// <summary>
    /// Classe implementando il metodo di scrittura richiesta da Thread Dispatcher, per utilizzi uniformi
    /// in tutto il codice.
    /// Il presupposto è l'atomicità richiesta sull'aggiornamento dei valori statistici.
    /// Attraverso la gestione delle eventuali eccezioni ed il monitoring
    /// </summary>
    public class DispatcherPublisher
    {
        #region Private Fields

        private const string QueueThreadName = "DispatcherPublishingQueue";
        private Threading.WaitCallback m_WorkerCallback;
        private DS.QueueProcessingThread m_QueueProcessingThread;
        private static ZalriRex.ApplicationServer.Diagnostics.IMonitoring s_Monitoring = null;
        private Dispatcher.IDispatcherClient m_DispatcherClient;
        private bool m_DebugActive = false;
        private bool m_DispatchEvents = true;


        #endregion

        #region Constructors

        /// <summary>
        /// Costruttore di default
        /// </summary>
        public DispatcherPublisher()
        {
            // Leaves the dispatcher client null. AddToQueue returns false until DispatcherClient
            // is assigned.
            Initialize();
        }

        /// <summary>Initializes a new instance of the <see cref="DispatcherPublisher"/> class.</summary>
        /// <param name="dispatcherClient">The dispatcher client.</param>
        public DispatcherPublisher(Dispatcher.IDispatcherClient dispatcherClient)
        {
            this.m_DispatcherClient = dispatcherClient;
            Initialize();
        }

        /// <summary>
        /// Metodo usato per l'inizializzazione degli elementi del dispatcher
        /// </summary>
        private void Initialize()
        {
            //Assegna il campo threadworker come metodo di callback per il thread processing
            m_WorkerCallback = new WaitCallback(WorkerThread);
            // The queue thread calls WorkerThread once for each enqueued item, so all dispatcher
            // writes happen on that thread.
            this.m_QueueProcessingThread = new DS.QueueProcessingThread(m_WorkerCallback, @"DispatcherPublishingQueue", ThreadPriority.Normal);
            // Lets AddToQueue enqueue items before StartProcessing has been called.
            m_QueueProcessingThread.AllowEnqueueBeforeStart = true;
            // The static field is overwritten by every new instance. The most recently constructed
            // publisher decides the monitor, and a null lookup defers to the Monitoring getter's
            // fallback.
            s_Monitoring = AppDomain.CurrentDomain.GetData(@"Monitoring") as ZalriRex.ApplicationServer.Diagnostics.IMonitoring;
        }

        #endregion

        #region Public Properties

        /// <summary>Gets or sets the monitoring.</summary>
        /// <value>The monitoring.</value>
        public static ZalriRex.ApplicationServer.Diagnostics.IMonitoring Monitoring
        {
            get
            {
                if (s_Monitoring == null)
                {
                    s_Monitoring = AppDomain.CurrentDomain.GetData(@"Monitoring") as ZalriRex.ApplicationServer.Diagnostics.IMonitoring;
                }
                if (s_Monitoring == null)
                {
                    // If the type name cannot be resolved, Type.GetType returns null and
                    // CreateInstance throws, so the first log call throws instead of logging.
                    s_Monitoring = Activator.CreateInstance(Type.GetType(@"ZalriRex.ApplicationServer.Diagnostics.Monitoring,ZalriRex.ApplicationServer.Core.Common")) as ZalriRex.ApplicationServer.Diagnostics.IMonitoring;
                    s_Monitoring.LogLevel = MonitoringLevel.IsServiceDebug |
                                   MonitoringLevel.IsMonitoringEnabled |
                                   MonitoringLevel.IsError |
                                   MonitoringLevel.IsWarning;

                }
                return s_Monitoring;
            }
            set
            {
                s_Monitoring = value;
            }
        }


        /// <summary>Gets or sets the dispatcher client.</summary>
        /// <value>The dispatcher client.</value>
        public Dispatcher.IDispatcherClient DispatcherClient
        {
            get { return m_DispatcherClient; }
            set { m_DispatcherClient = value; }
        }
        /// <summary>Gets or sets a value indicating whether [debug active].</summary>
        /// <value>
        /// 	<c>true</c> if [debug active]; otherwise, <c>false</c>.
        /// </value>
        public bool DebugActive
        {
            get { return m_DebugActive; }
            set { m_DebugActive = value; }
        }

        /// <summary>Gets or sets a value indicating whether [dispatch events].</summary>
        /// <value>
        /// 	<c>true</c> if [dispatch events]; otherwise, <c>false</c>.
        /// </value>
        public bool DispatchEvents
        {
            get { return m_DispatchEvents; }
            set { m_DispatchEvents = value; }
        }

        /// <summary>
        /// Ritorna la proprietà del thead di processamento delle code
        /// </summary>
        public DS.QueueProcessingThread QueueProcessing
        {
            get
            {
                return m_QueueProcessingThread;
            }
        }

        #endregion

        #region public functions

        /// <summary>Starts the processing.</summary>
        public void StartProcessing()
        {
            m_QueueProcessingThread.Start();
        }

        /// <summary>Gets the queue count.</summary>
        /// <returns></returns>
        public int GetQueueCount()
        {
            return m_QueueProcessingThread.Count;
        }

        #endregion

        /// <summary>Monitorings the log.</summary>
        /// <param name="text">The text.</param>
        /// <param name="monLevel">The mon level.</param>
        protected void MonitoringLog(string text, MonitoringLevel monLevel)
        {
            // With debug on, every level is logged. Otherwise only Critical and Error are logged,
            // compared by equality, so a combined flag value is not matched.
            if (m_DebugActive)
            {
                Monitoring.Log(text, @"Dispatcher Debug", monLevel);
            }
            else if (monLevel == MonitoringLevel.IsCritical || monLevel == MonitoringLevel.IsError)
            {
                Monitoring.Log(text, @"Monitoring Debug", monLevel);
            }
        }

        /// <summary>Monitorings the log priority.</summary>
        /// <param name="text">The text.</param>
        /// <param name="monLevel">The mon level.</param>
        protected void MonitoringLogPriority(string text, MonitoringLevel monLevel)
        {
            // Logs regardless of DebugActive. Used for failed dispatcher operations so they are
            // always recorded.
            Monitoring.Log(text, @"Dispatcher Debug", monLevel);
        }

        /// <summary>Workers the thread.</summary>
        /// <param name="state">The queued item.</param>
        internal void WorkerThread(object state)
        {
            try
            {
                // Invalid items are logged as warnings, which appear only when DebugActive is on.
                if (state == null)
                {
                    MonitoringLog(@"DispatcherPublisher worker thread has received null arguments", MonitoringLevel.IsWarning);
                    return;
                }
                // Exact type match, so a subclass of DispatcherPublisherArg is rejected.
                if (state.GetType() != typeof(DispatcherPublisherArg))
                {
                    MonitoringLog(string.Format(@"DispatcherPublisher worker thread has received an invalid arguments type. Expected: {0}, received: {1}", typeof(DispatcherPublisherArg), state.GetType()), MonitoringLevel.IsWarning);
                    return;
                }
                DispatcherPublisherArg dispatcherPublisherArg = (DispatcherPublisherArg)state;
                // An empty Identifier is not a publish request. It sends a processing trigger for
                // the Supervised item type and returns. The result is ignored and any exception is
                // swallowed.
                if (dispatcherPublisherArg.Identifier == @"")
                {
                    try
                    {
                        m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.Supervised, dispatcherPublisherArg.Identifier, @"<Trigger type='Processing' />", null);
                    }
                    catch { }
                    return;
                }
                switch (dispatcherPublisherArg.Action)
                {
                    case DisptacherAction.Add:
                        // A failed add is logged regardless of CheckResult, and SetData is still
                        // attempted.
                        bool succeeded = AddDispatcherItem(dispatcherPublisherArg);
                        if (!succeeded)
                        {
                            MonitoringLogPriority(string.Format(@"AddItem operation failed with result '{0}' for item {1}", succeeded, dispatcherPublisherArg.Identifier), MonitoringLevel.IsServiceDebug);
                        }
                        succeeded = SetData(dispatcherPublisherArg);
                        break;
                    case DisptacherAction.Remove:
                        // A failed remove is logged only when CheckResult is set.
                        succeeded = m_DispatcherClient.RemoveItem(dispatcherPublisherArg.DispatcherItemTypes, dispatcherPublisherArg.Identifier);
                        if (dispatcherPublisherArg.CheckResult && !succeeded)
                        {
                            MonitoringLogPriority(string.Format(@"RemoveItem operation failed with result '{0}' for item {1}", succeeded, dispatcherPublisherArg.Identifier), MonitoringLevel.IsServiceDebug);
                        }
                        break;
                    case DisptacherAction.Update:
                        succeeded = SetData(dispatcherPublisherArg);
                        break;
                    default:
                        MonitoringLog(string.Format(@"The action '{0}' is not valid in the update procedure", dispatcherPublisherArg.Action.ToString()), MonitoringLevel.IsWarning);
                        break;
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // Nested so that a failure while building the item text still leaves a generic
                    // error line before the exception is logged.
                    MonitoringLog(@"Uncatched exception during DispatcherPublisher operation of object item " + ((DispatcherPublisherArg)state).ToString(), MonitoringLevel.IsError);
                }
                catch
                {
                    MonitoringLog(@"Uncatched exception during DispatcherPublisher operation", MonitoringLevel.IsError);
                }
                MonitoringLog(ex.ToString(), MonitoringLevel.IsError);
            }
            BufferDispatched();
        }

        /// <summary>
        /// When the queue ran empty (only the item just done is counted), the buffer of published
        /// items is in the dispatcher: the supervision database (SupervisionHttpApplication, 073)
        /// takes this trigger on its domain item as the signal to store what changed.
        /// </summary>
        private void BufferDispatched()
        {
            if (m_QueueProcessingThread.Count <= 1)
            {
                try { m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.Domain, @"033746BA3B754C63ABDF4E872BAED03C", @"@@BufferDispatched", null); }
                catch { }
            }
        }

        /// <summary>Adds the dispatcher item.</summary>
        /// <param name="dispatcherArg">The dispatcher arg.</param>
        /// <returns></returns>
        internal bool AddDispatcherItem(DispatcherPublisherArg dispatcherArg)
        {
            return m_DispatcherClient.AddItem(dispatcherArg.DispatcherItemTypes, dispatcherArg.Identifier);
        }

        /// <summary>Sets the data.</summary>
        /// <param name="dispatcherArg">The dispatcher arg.</param>
        internal bool SetData(DispatcherPublisherArg dispatcherArg)
        {
            bool flag = false;
            try
            {
                // For a single value, only Keys[0] and Values[0] are sent, so both must hold at
                // least one element.
                if (dispatcherArg.Type == DispatcherSetType.Value)
                {
                    flag = m_DispatcherClient.SetItemData(dispatcherArg.DispatcherItemTypes, dispatcherArg.Identifier, dispatcherArg.Keys[0], dispatcherArg.Values[0]);
                }
                else
                {
                    flag = m_DispatcherClient.SetItemData(dispatcherArg.DispatcherItemTypes, dispatcherArg.Identifier, dispatcherArg.Keys, dispatcherArg.Values);
                }
                // With CheckResult set, a failed write adds the item and then retries once, and
                // the retry's result is returned. Without CheckResult, a failed write returns
                // false and nothing is logged.
                if (dispatcherArg.CheckResult && !flag)
                {
                    MonitoringLogPriority(string.Format(@"SetData operation failed the first time with result '{0}' for item {1} ", flag, dispatcherArg.Identifier), MonitoringLevel.IsServiceDebug);

                    flag = AddDispatcherItem(dispatcherArg);
                    if (!flag)
                    {
                        MonitoringLogPriority(string.Format(@"AddItem operation failed with result '{0}' for item {1} ", flag, dispatcherArg.Identifier), MonitoringLevel.IsServiceDebug);
                    }
                    if (dispatcherArg.Type == DispatcherSetType.Value)
                    {
                        flag = m_DispatcherClient.SetItemData(dispatcherArg.DispatcherItemTypes, dispatcherArg.Identifier, dispatcherArg.Keys[0], dispatcherArg.Values[0]);
                    }
                    else
                    {
                        flag = m_DispatcherClient.SetItemData(dispatcherArg.DispatcherItemTypes, dispatcherArg.Identifier, dispatcherArg.Keys, dispatcherArg.Values);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged here and false is returned, so they never reach
                // WorkerThread's handler.
                MonitoringLog(@"Exception during SetData operation " + ex.ToString(), MonitoringLevel.IsError);
            }
            return flag;
        }

        /// <summary>Adds to queue.</summary>
        /// <param name="arg">The arg.</param>
        /// <returns></returns>
        public bool AddToQueue(DispatcherPublisherArg arg)
        {
            // With dispatching off, every argument, including null, is dropped and reported as
            // accepted.
            if (!m_DispatchEvents)
            {
                return true;
            }
            if (arg == null)
            {
                // Thrown only when dispatching is on, because the check above returns first
                // otherwise.
                throw new ArgumentNullException(@"Null argument for publising item");//the only exception with no logging, releasing exception to caller
            }
            // Without a queue or client, the item is not queued and false is returned.
            if (m_QueueProcessingThread == null || m_DispatcherClient == null)
            {
                return false;
            }

            // Processing is asynchronous. True means the item was queued, not that it was written
            // to the dispatcher.
            m_QueueProcessingThread.Enqueue(arg);

            return true;
        }

    }
}
