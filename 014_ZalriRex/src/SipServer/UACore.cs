using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Tools.Collections;
using ZalriRex.Tools.Threading;
using PerformanceCounter = ZalriRex.Tools.Diagnostics.PerformanceCounter;

namespace ZalriRex.SipServer
{
    /// <summary>
    /// The SIP user-agent core of one SIP domain (created by <see cref="SipProcessor"/>): it hands
    /// each received request to its server transaction and then, by method, to the registrar, the
    /// calls, the dialogs and the subscriptions; requests the core sends get a client transaction;
    /// it keeps the transactions, dialogs, calls and conversations, the transaction timers, the
    /// devices, the controllers (created from the <c>controllertype</c> setting) and the counters,
    /// and is the <see cref="ICtiCore"/> those controllers work through.
    /// </summary>
    public partial class UACore : ICtiCore
    {
        #region Monitoring and locks

        private static IMonitoring s_Monitoring;

        /// <summary>The server's monitoring (AppDomain data "Monitoring"), or one that discards everything.</summary>
        public static IMonitoring Monitoring
        {
            get
            {
                if (s_Monitoring == null) s_Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
                return s_Monitoring ?? new NullMonitoring();
            }
        }

        /// <summary>The event packages the server handles, as written in Allow-Events.</summary>
        public static string SupportedEventPackages
        {
            get { return string.Join(", ", new string[] { MessageSummaryEventHandler.Name, PresenceEventHandler.Name, ReferEventHandler.Name }); }
        }

        /// <summary>While true, every Lock/Unlock pair records how long its tag waited and held.</summary>
        public static bool ProfileLocks;

        private class LockProfile
        {
            public string Name;
            public long Count;
            public double WaitMs;
            public double HeldMs;
            public double MaxHeldMs;
        }

        private static readonly Dictionary<string, LockProfile> s_LockProfiles = new Dictionary<string, LockProfile>();

        [ThreadStatic]
        private static Dictionary<string, Stopwatch> t_Held;

        [ThreadStatic]
        private static Stack<KeyValuePair<ReaderWriterLock, LockCookie>> t_Upgrades;

        private static void ProfileAcquired(string tag, string name, double waitMs)
        {
            if (!ProfileLocks) return;
            lock (s_LockProfiles)
            {
                LockProfile profile;
                if (!s_LockProfiles.TryGetValue(tag, out profile)) s_LockProfiles[tag] = profile = new LockProfile { Name = name };
                profile.Count++;
                profile.WaitMs += waitMs;
            }
            if (t_Held == null) t_Held = new Dictionary<string, Stopwatch>();
            t_Held[tag] = Stopwatch.StartNew();
        }

        private static void ProfileReleased(string tag)
        {
            Stopwatch held;
            if (t_Held == null || !t_Held.TryGetValue(tag, out held)) return;
            t_Held.Remove(tag);
            lock (s_LockProfiles)
            {
                LockProfile profile;
                if (!s_LockProfiles.TryGetValue(tag, out profile)) return;
                profile.HeldMs += held.Elapsed.TotalMilliseconds;
                profile.MaxHeldMs = Math.Max(profile.MaxHeldMs, held.Elapsed.TotalMilliseconds);
            }
        }

        /// <summary>An HTML table of the profiled locks; reading it starts a new profile.</summary>
        public static string LockProfilingResults
        {
            get
            {
                StringBuilder builder = new StringBuilder("<HTML><BODY><TABLE><TR><TH>Tag</TH><TH>Name</TH><TH>Count</TH><TH>Wait (ms)</TH><TH>Held (ms)</TH><TH>Longest held (ms)</TH></TR>");
                lock (s_LockProfiles)
                {
                    foreach (KeyValuePair<string, LockProfile> pair in s_LockProfiles)
                        builder.AppendFormat("<TR><TD>{0}</TD><TD>{1}</TD><TD>{2}</TD><TD>{3:0.###}</TD><TD>{4:0.###}</TD><TD>{5:0.###}</TD></TR>",
                            WebUtility.HtmlEncode(pair.Key), WebUtility.HtmlEncode(pair.Value.Name), pair.Value.Count, pair.Value.WaitMs, pair.Value.HeldMs, pair.Value.MaxHeldMs);
                    s_LockProfiles.Clear();
                }
                return builder.Append("</TABLE></BODY></HTML>").ToString();
            }
        }

        /// <summary>Takes the monitor of target; tag names the place in the code, name the object.</summary>
        public static void Lock(object target, string tag, string name)
        {
            Stopwatch wait = ProfileLocks ? Stopwatch.StartNew() : null;
            Monitor.Enter(target);
            if (wait != null) ProfileAcquired(tag, name, wait.Elapsed.TotalMilliseconds);
        }

        public static void Unlock(object target, string tag)
        {
            ProfileReleased(tag);
            Monitor.Exit(target);
        }

        public static void LockRead(ReaderWriterLock target, string tag, string name)
        {
            Stopwatch wait = ProfileLocks ? Stopwatch.StartNew() : null;
            target.AcquireReaderLock(Timeout.Infinite);
            if (wait != null) ProfileAcquired(tag, name, wait.Elapsed.TotalMilliseconds);
        }

        public static void UnlockRead(ReaderWriterLock target, string tag)
        {
            ProfileReleased(tag);
            target.ReleaseReaderLock();
        }

        public static void LockWrite(ReaderWriterLock target, string tag, string name)
        {
            Stopwatch wait = ProfileLocks ? Stopwatch.StartNew() : null;
            target.AcquireWriterLock(Timeout.Infinite);
            if (wait != null) ProfileAcquired(tag, name, wait.Elapsed.TotalMilliseconds);
        }

        public static void UnlockWrite(ReaderWriterLock target, string tag)
        {
            ProfileReleased(tag);
            target.ReleaseWriterLock();
        }

        /// <summary>Upgrades the read lock this thread holds to a write lock, until UnlockUpgradedWrite.</summary>
        public static void LockUpgradeToWrite(ReaderWriterLock target, string tag, string name)
        {
            Stopwatch wait = ProfileLocks ? Stopwatch.StartNew() : null;
            LockCookie cookie = target.UpgradeToWriterLock(Timeout.Infinite);
            if (t_Upgrades == null) t_Upgrades = new Stack<KeyValuePair<ReaderWriterLock, LockCookie>>();
            t_Upgrades.Push(new KeyValuePair<ReaderWriterLock, LockCookie>(target, cookie));
            if (wait != null) ProfileAcquired(tag, name, wait.Elapsed.TotalMilliseconds);
        }

        /// <summary>Goes back to the read lock of the last upgrade this thread made.</summary>
        public static void UnlockUpgradedWrite(string tag)
        {
            ProfileReleased(tag);
            KeyValuePair<ReaderWriterLock, LockCookie> upgrade = t_Upgrades.Pop();
            LockCookie cookie = upgrade.Value;
            upgrade.Key.DowngradeFromWriterLock(ref cookie);
        }

        /// <summary>The canonical form of a SIP URI text (the text itself when it does not parse).</summary>
        public static string InternalGetCanonicalSipUri(string sipuri)
        {
            if (string.IsNullOrEmpty(sipuri)) return sipuri;
            SipURI uri = new SipURI(sipuri);
            return uri.IsValid ? uri.CanonicalForm : sipuri;
        }

        #endregion

        private readonly SipProcessor m_Transport;
        private readonly SipServerSettings m_Settings;
        private readonly SipRegistrar m_Registrar;
        private readonly Devices m_Devices;
        private readonly List<ICtiController> m_Controllers = new List<ICtiController>();
        private ICtiControllerMaster m_ControllerMaster;
        private readonly IAgentStationValidator m_StationValidator;
        private readonly ControlledThread m_Maintenance;

        private readonly List<SipServerTransaction> m_ServerTransactions = new List<SipServerTransaction>();
        private readonly List<SipClientTransaction> m_ClientTransactions = new List<SipClientTransaction>();
        private readonly Dictionary<string, SipBaseDialog> m_Dialogs = new Dictionary<string, SipBaseDialog>();
        private readonly Dictionary<string, SipSubscribeDialog> m_SubscribeDialogs = new Dictionary<string, SipSubscribeDialog>();
        private readonly Dictionary<string, SipCall> m_SipCalls = new Dictionary<string, SipCall>();
        private readonly List<SipConversation> m_Conversations = new List<SipConversation>();
        private readonly Dictionary<string, KeyValuePair<DateTime, SipRequest>> m_AckAssociations = new Dictionary<string, KeyValuePair<DateTime, SipRequest>>();

        public AsyncExecutionTimer m_AsyncServerInviteTransactionTimer = new AsyncExecutionTimer(true);
        public AsyncExecutionTimer m_AsyncServerNonInviteTransactionTimer = new AsyncExecutionTimer(true);
        public AsyncExecutionTimer m_AsyncClientInviteTransactionTimer = new AsyncExecutionTimer(true);
        public AsyncExecutionTimer m_AsyncClientNonInviteTransactionTimer = new AsyncExecutionTimer(true);

        public PerformanceCounter ActiveTransactionCounter = new PerformanceCounter();
        public PerformanceCounter ActiveRegistrationCounter = new PerformanceCounter();
        public PerformanceCounter DevicesCounter = new PerformanceCounter();
        public PerformanceCounter SipTransportSenderCounter = new PerformanceCounter();
        public PerformanceCounter SipTransportReceiverCounter = new PerformanceCounter();
        public PerformanceCounter SipTransportDelayedSenderCounter = new PerformanceCounter();

        public UACore(SipProcessor transport, SipServerSettings settings)
        {
            m_Transport = transport;
            m_Settings = settings;
            m_Registrar = new SipRegistrar(this);
            m_Devices = new Devices(this);
            WatchAdmin(settings.Domain["AdminAccess"] as ZalriRex.Admin.AdminAccess);
            m_StationValidator = CreateStationValidator(settings);
            LoadControllers(settings);
            m_Maintenance = new ControlledThread(new ControlledThreadStart(Maintain), "SIP core maintenance " + settings.Key);
            m_Maintenance.Start();
        }

        /// <summary>The transport layer: messages to send go through its queues.</summary>
        public SipProcessor Transport { get { return m_Transport; } }

        public SipServerSettings Settings { get { return m_Settings; } }

        public Devices Devices { get { return m_Devices; } }

        public SipRegistrar Registrar { get { return m_Registrar; } }

        /// <summary>The controllers that handle the calls, registrations and subscriptions of this core.</summary>
        public ICtiController[] Controllers
        {
            get { lock (m_Controllers) return m_Controllers.ToArray(); }
        }

        /// <summary>
        /// The devices learn the phones and resources of the admin configuration (their
        /// locations, carriers and roles): those loaded now, then every change.
        /// </summary>
        private void WatchAdmin(ZalriRex.Admin.AdminAccess admin)
        {
            if (admin == null) return;
            admin.PhoneAddedEvent += m_Devices.PhoneAdded;
            admin.PhoneUpdatedEvent += (old, phone) => m_Devices.PhoneUpdated(phone);
            admin.PhoneDeletedEvent += m_Devices.PhoneDeleted;
            admin.ResourceAddedEvent += m_Devices.ResourceAdded;
            admin.ResourceUpdatedEvent += (old, resource) => m_Devices.ResourceUpdated(resource);
            admin.ResourceDeletedEvent += m_Devices.ResourceDeleted;
            foreach (ZalriRex.Admin.Phone phone in admin.Phones) m_Devices.PhoneAdded(phone);
            foreach (ZalriRex.Admin.Resource resource in admin.Resources) m_Devices.ResourceAdded(resource);
        }

        private static IAgentStationValidator CreateStationValidator(SipServerSettings settings)
        {
            try
            {
                Type type = Type.GetType(settings.DynamicAgentStationValidator, true);
                IAgentStationValidator validator = (IAgentStationValidator)Activator.CreateInstance(type);
                validator.Init(settings);
                return validator;
            }
            catch (Exception ex)
            {
                Monitoring.Log(string.Format("Could not create agent station validator '{0}': {1}", settings.DynamicAgentStationValidator, ex.Message), "UACore", MonitoringLevel.Error);
                return null;
            }
        }

        /// <summary>
        /// Creates the controller named by the controllertype setting ("Type, Assembly"), with its
        /// ICtiSettings constructor when it has one. A master controller is handed this core and
        /// the settings, and its controllers are the core's.
        /// </summary>
        private void LoadControllers(SipServerSettings settings)
        {
            if (string.IsNullOrEmpty(settings.ControllerType))
            {
                Monitoring.Log(string.Format("No controller configured for SIP domain {0}", settings.Key), "UACore", MonitoringLevel.Warning);
                return;
            }
            try
            {
                Type type = Type.GetType(settings.ControllerType, true);
                object instance = type.GetConstructor(new Type[] { typeof(ICtiSettings) }) != null
                    ? Activator.CreateInstance(type, new object[] { settings })
                    : Activator.CreateInstance(type);
                ICtiControllerMaster master = instance as ICtiControllerMaster;
                if (master != null)
                {
                    master.Settings = settings;
                    master.Core = this;
                    m_ControllerMaster = master;
                    m_Controllers.AddRange(master.Controllers);
                }
                else if (instance is ICtiController)
                {
                    m_Controllers.Add((ICtiController)instance);
                }
                Monitoring.Log(string.Format("Controller {0} loaded for SIP domain {1}", type.FullName, settings.Key), "UACore");
            }
            catch (Exception ex)
            {
                Monitoring.Log(string.Format("Could not load controller '{0}': {1}", settings.ControllerType, ex), "UACore", MonitoringLevel.Error);
            }
        }

        /// <summary>
        /// The controller of a conversation that none was given (an incoming call): the master
        /// controller's choice, else the first controller.
        /// </summary>
        public ICtiController GetController(ICtiConversation conversation)
        {
            if (m_ControllerMaster != null) return m_ControllerMaster.GetController(conversation);
            ICtiController[] controllers = Controllers;
            return controllers.Length > 0 ? controllers[0] : null;
        }

        /// <summary>Stops the controllers, the timers and the maintenance thread, waiting at most timeout ms.</summary>
        public void Stop(int timeout)
        {
            foreach (ICtiController controller in Controllers)
            {
                try { controller.Stop(); }
                catch (Exception ex) { Monitoring.Log(ex); }
            }
            m_Maintenance.Stop(timeout);
            m_AsyncServerInviteTransactionTimer.Dispose();
            m_AsyncServerNonInviteTransactionTimer.Dispose();
            m_AsyncClientInviteTransactionTimer.Dispose();
            m_AsyncClientNonInviteTransactionTimer.Dispose();
        }

        /// <summary>Dialog keep-alive checks, device clean-up and dynamic cost resets, once a second.</summary>
        private void Maintain(ControlledThread owner)
        {
            DateTime lastDialogCheck = DateTime.Now;
            while (owner.Wait(1000))
            {
                try
                {
                    if (m_Settings.ValidDialogCheck > 0 && DateTime.Now.Subtract(lastDialogCheck).TotalSeconds >= m_Settings.ValidDialogCheck)
                    {
                        lastDialogCheck = DateTime.Now;
                        VerifyDialogsValidity();
                    }
                    m_Devices.MakeClean(m_Settings.DevicesCleanUpInterval, m_Settings.DevicesUnusedTime);
                    m_Devices.ResetDynamicCosts(m_Settings.DynamicCostResetInterval);
                    lock (m_AckAssociations)
                    {
                        List<string> old = new List<string>();
                        foreach (KeyValuePair<string, KeyValuePair<DateTime, SipRequest>> pair in m_AckAssociations)
                            if (DateTime.Now.Subtract(pair.Value.Key).TotalMilliseconds > 64 * m_Settings.T1) old.Add(pair.Key);
                        foreach (string key in old) m_AckAssociations.Remove(key);
                    }
                }
                catch (Exception ex)
                {
                    Monitoring.Log(ex, "UACore");
                }
            }
        }

        #region Messages

        /// <summary>
        /// A received request goes to the server transaction it belongs to (a new one when none
        /// matches); a request to send gets a client transaction (an ACK goes straight out).
        /// </summary>
        public void Process(SipRequest request)
        {
            if (request.IsReceived)
            {
                ProcessReceived(request);
                return;
            }
            if (request.RequestLine.Method == SipRequest.Method.ACK)
            {
                m_Transport.Process(request);
                return;
            }
            SipClientTransaction transaction = request.RequestLine.Method == SipRequest.Method.INVITE
                ? (SipClientTransaction)new SipClientInviteTransaction(request, this)
                : new SipClientNonInviteTransaction(request, this);
            lock (m_ClientTransactions) m_ClientTransactions.Add(transaction);
            SipDialog dialog = request.Dialog as SipDialog;
            if (dialog != null) dialog.CurrentTransaction = transaction;
            transaction.Process(request);
        }

        /// <summary>
        /// A response built here goes out through its transaction; a received response that no
        /// client transaction matched is a retransmitted 2xx to an INVITE, answered with its ACK
        /// again.
        /// </summary>
        public void Process(SipResponse response)
        {
            if (!response.IsReceived)
            {
                if (response.Transaction == null) response.Transaction = FindServerTransaction(response);
                if (response.Transaction != null) response.Transaction.Process(response);
                else m_Transport.Process(response);
                return;
            }
            if (response.Is2xx && response.SipHeaders.CSeq.Verb == SipRequest.Method.INVITE.ToString())
            {
                KeyValuePair<DateTime, SipRequest> ack;
                bool found;
                lock (m_AckAssociations) found = m_AckAssociations.TryGetValue(response.GetHashString(), out ack);
                if (found) m_Transport.Process(ack.Value);
            }
            response.RemoveHash();
        }

        private SipServerTransaction FindServerTransaction(SipResponse response)
        {
            lock (m_ServerTransactions)
            {
                foreach (SipServerTransaction transaction in m_ServerTransactions)
                {
                    ViaHeader via = transaction.InitialRequest.SipHeaders.Via[0];
                    if (via.Parameters.Branch == response.SipHeaders.Via[0].Parameters.Branch && via.SentBy == response.SipHeaders.Via[0].SentBy &&
                        transaction.InitialRequest.SipHeaders.CSeq.ToString() == response.SipHeaders.CSeq.ToString())
                        return transaction;
                }
            }
            return null;
        }

        /// <summary>The client transaction a received response belongs to (RFC 3261 17.1.3).</summary>
        public SipClientTransaction GetMatchingTransaction(SipResponse response)
        {
            lock (m_ClientTransactions)
            {
                foreach (SipClientTransaction transaction in m_ClientTransactions)
                    if (transaction.Match(response)) return transaction;
            }
            return null;
        }

        private void ProcessReceived(SipRequest request)
        {
            SipServerTransaction existing = null;
            lock (m_ServerTransactions)
            {
                foreach (SipServerTransaction transaction in m_ServerTransactions)
                {
                    if (Matches(transaction, request))
                    {
                        existing = transaction;
                        break;
                    }
                }
            }
            if (existing != null)
            {
                // A retransmission, or the ACK of a failure response: the transaction absorbs it.
                existing.Process(request);
                request.RemoveHash();
                return;
            }
            if (request.RequestLine.Method == SipRequest.Method.ACK)
            {
                ProcessAck(request);
                request.RemoveHash();
                return;
            }
            SipServerTransaction created = request.RequestLine.Method == SipRequest.Method.INVITE
                ? (SipServerTransaction)new SipServerInviteTransaction(request, this)
                : new SipServerNonInviteTransaction(request, this);
            lock (m_ServerTransactions) m_ServerTransactions.Add(created);
            created.Process(request);
        }

        /// <summary>
        /// Whether request belongs to the server transaction (RFC 3261 17.2.3): with an RFC 3261
        /// branch, by branch, sent-by and method (an ACK belongs to the INVITE it acknowledges when
        /// that INVITE was refused); otherwise by the transaction's own header comparison. A CANCEL
        /// starts a transaction of its own.
        /// </summary>
        private static bool Matches(SipServerTransaction transaction, SipRequest request)
        {
            SipRequest.Method method = request.RequestLine.Method;
            SipRequest.Method initial = transaction.InitialRequest.RequestLine.Method;
            if (method == SipRequest.Method.CANCEL) return false;
            bool ack = method == SipRequest.Method.ACK;
            if (ack && (initial != SipRequest.Method.INVITE || transaction.LastResponse == null || transaction.LastResponse.Is2xx)) return false;
            if (!ack && initial != method) return false;
            string branch = request.SipHeaders.Via[0].Parameters.Branch;
            if (branch != null && branch.StartsWith(BranchHeaderParameter.MagicCookie))
            {
                ViaHeader via = transaction.InitialRequest.SipHeaders.Via[0];
                return branch == via.Parameters.Branch && request.SipHeaders.Via[0].SentBy == via.SentBy;
            }
            return transaction.Match(request);
        }

        /// <summary>
        /// Runs under the transaction's lock: the first request of a transaction goes to the
        /// method's handler (an INVITE is first answered 100 Trying), a later one to the
        /// transaction's state machine.
        /// </summary>
        public void ProcessServerTransaction(SipRequest request)
        {
            SipServerTransaction transaction = (SipServerTransaction)request.Transaction;
            if (request != transaction.InitialRequest)
            {
                transaction.ProcessRequest(request);
                return;
            }
            if (request.RequestLine.Method == SipRequest.Method.INVITE)
            {
                SipResponse trying = new SipResponse(request, new SipResponse.ResponseStatus(100, "Trying"));
                trying.Transaction = transaction;
                m_Transport.Process(trying);
            }
            else
            {
                transaction.ProcessRequest(request);
            }
            try
            {
                Dispatch(request);
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex, "UACore");
                Respond(request, 500, "Server Internal Error");
            }
        }

        public void ProcessServerTransaction(SipResponse response)
        {
            SipServerTransaction transaction = (SipServerTransaction)response.Transaction;
            transaction.ProcessResponse(response);
        }

        public void ProcessClientTransaction(SipRequest request)
        {
            ((SipClientTransaction)request.Transaction).ProcessRequest(request);
        }

        public void ProcessClientTransaction(SipResponse response)
        {
            ((SipClientTransaction)response.Transaction).ProcessResponse(response);
        }

        /// <summary>Answers request with a response through its server transaction.</summary>
        internal SipResponse Respond(SipRequest request, int code, string reason)
        {
            SipResponse response = new SipResponse(request, new SipResponse.ResponseStatus(code, reason));
            Respond(request, response);
            return response;
        }

        internal void Respond(SipRequest request, SipResponse response)
        {
            if (request.Transaction != null) request.Transaction.Process(response);
            else m_Transport.Process(response);
        }

        #endregion

        #region Transactions

        public void TransactionStarted(SipTransaction transaction)
        {
        }

        /// <summary>
        /// A final response was sent or received: the call, dialog or subscription that the
        /// transaction serves hears of it.
        /// </summary>
        public void TransactionCompleted(SipTransaction transaction, SipResponse result)
        {
            try
            {
                SipRequest request = transaction.InitialRequest;
                SipResponse response = result ?? SipResponse.TimeoutResponse;
                SipCall call = GetSipCall(request.SipHeaders.CallID.Value);
                if (transaction is SipServerTransaction)
                {
                    if (request.RequestLine.Method == SipRequest.Method.INVITE && call != null && request == call.LastInvite)
                    {
                        if (response.Is2xx) call.EvtConnected();
                        else if (call.Dialog == null && !call.Dying) call.EvtDisconnected();
                    }
                    return;
                }
                bool success = response != SipResponse.TimeoutResponse && response != SipResponse.FatalTransportErrorResponse && response.Is2xx;
                switch (request.RequestLine.Method)
                {
                    case SipRequest.Method.INVITE:
                        if (success) InviteAccepted(request, response, call);
                        else if (call != null && call.Dialog == null && !call.Dying)
                        {
                            // Refused before any early dialog: the final status is the clear reason.
                            call.ClearInfo = response.StatusCode;
                            call.EvtDisconnected();
                        }
                        break;
                    case SipRequest.Method.BYE:
                        SipDialog byeDialog = request.Dialog as SipDialog;
                        if (byeDialog != null) DialogTerminated(byeDialog);
                        break;
                    case SipRequest.Method.SUBSCRIBE:
                        SipSubscribeDialog subscribeDialog = request.Dialog as SipSubscribeDialog;
                        if (success)
                        {
                            if (subscribeDialog == null)
                            {
                                subscribeDialog = new SipSubscribeDialog(this, request, response);
                                lock (m_SubscribeDialogs) m_SubscribeDialogs[subscribeDialog.Key] = subscribeDialog;
                            }
                            subscribeDialog.ProcessSubscription(request, response);
                        }
                        else if (subscribeDialog != null)
                        {
                            subscribeDialog.SubscribeFailed(request, response);
                        }
                        break;
                    case SipRequest.Method.NOTIFY:
                        SipSubscribeDialog notifyDialog = request.Dialog as SipSubscribeDialog;
                        if (!success && notifyDialog != null) notifyDialog.NotificationFailed(request, response);
                        break;
                }
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex, "UACore");
            }
        }

        /// <summary>
        /// A 2xx to an INVITE sent here: its session description is the call's remote one; the
        /// ACK goes out at once, or waits while the call waits for the other side's session
        /// description (the call sends it with NeedCompletion*).
        /// </summary>
        private void InviteAccepted(SipRequest request, SipResponse response, SipCall call)
        {
            SipDialog dialog = GetDialog(request, response);
            if (call != null && response.Body != null && response.Body.Length > 0) call.RemoteSdp = new SessionDescription(response.Body);
            if (call != null && call.WaitingConnectTo != null)
            {
                call.NeedCompletionSequence = response.SipHeaders.CSeq.Sequence;
                call.NeedCompletionHash = response.GetHashString();
            }
            else if (dialog != null)
            {
                SipRequest ack = dialog.SendAck(response.SipHeaders.CSeq.Sequence);
                if (ack != null) AddAckAssociation(response.GetHashString(), ack);
            }
            if (call != null && call.State != PartyState.Connected) call.EvtConnected();
        }

        public void TransactionTerminated(SipTransaction transaction, SipResponse result)
        {
            if (transaction is SipServerTransaction)
                lock (m_ServerTransactions) m_ServerTransactions.Remove((SipServerTransaction)transaction);
            else
                lock (m_ClientTransactions) m_ClientTransactions.Remove((SipClientTransaction)transaction);
            transaction.InitialRequest.RemoveHash();
        }

        public void ServerTransactionRinging(SipDialog dialog, bool isSessionProgress)
        {
            if (dialog != null) dialog.LastRealActivity = DateTime.Now;
        }

        public void ClientTransactionRinging(SipDialog dialog, bool isSessionProgress)
        {
            if (dialog == null) return;
            SipCall call = GetSipCall(dialog.CallId);
            if (call != null) call.EvtRinging(isSessionProgress);
        }

        /// <summary>Keeps the ACK sent for a 2xx, so a retransmission of that 2xx gets it again.</summary>
        public void AddAckAssociation(string hash, SipRequest ack)
        {
            if (string.IsNullOrEmpty(hash) || ack == null) return;
            lock (m_AckAssociations) m_AckAssociations[hash] = new KeyValuePair<DateTime, SipRequest>(DateTime.Now, ack);
        }

        #endregion

        #region Dialogs

        private void AddDialog(SipBaseDialog dialog)
        {
            lock (m_Dialogs) m_Dialogs[dialog.Key] = dialog;
        }

        public SipDialog GetDialog(SipRequest inviteRequest, SipResponse inviteResponse)
        {
            string id = SipDialog.GetDialogId(inviteRequest, inviteResponse);
            if (id == null) return null;
            SipBaseDialog dialog;
            lock (m_Dialogs) m_Dialogs.TryGetValue(id, out dialog);
            return dialog as SipDialog;
        }

        /// <summary>The dialog of an in-dialog request, by Call-ID and tags.</summary>
        public SipBaseDialog GetDialog(SipMessage message)
        {
            string id = SipDialog.GetDialogId(message);
            if (id == null) return null;
            SipBaseDialog dialog;
            lock (m_Dialogs) m_Dialogs.TryGetValue(id, out dialog);
            return dialog;
        }

        /// <summary>A dialog made by a response to an INVITE, handed to its call.</summary>
        public SipDialog CreateDialog(SipRequest inviteRequest, SipResponse inviteResponse)
        {
            if (inviteResponse.SipHeaders.To.Parameters.Tag == null) return null;
            SipDialog dialog = new SipDialog(this, inviteRequest, inviteResponse);
            AddDialog(dialog);
            SipCall call = GetSipCall(inviteRequest.SipHeaders.CallID.Value);
            if (call != null) call.DialogCreated(dialog);
            return dialog;
        }

        public void DialogTerminated(SipDialog dialog)
        {
            DialogTerminated(dialog, 0);
        }

        public void DialogTerminated(SipDialog dialog, int reason)
        {
            lock (m_Dialogs) m_Dialogs.Remove(dialog.Key);
            SipCall call = GetSipCall(dialog.CallId);
            if (call != null && call.Dialog == dialog) call.DialogDestroyed(dialog, reason);
        }

        public void SubscribeDialogTerminated(SipSubscribeDialog dialog)
        {
            lock (m_SubscribeDialogs)
            {
                SipSubscribeDialog stored;
                if (m_SubscribeDialogs.TryGetValue(dialog.Key, out stored) && stored == dialog) m_SubscribeDialogs.Remove(dialog.Key);
            }
        }

        /// <summary>Probes every established INVITE dialog (an INFO, or a BYE after too long idle).</summary>
        public void VerifyDialogsValidity()
        {
            List<SipDialog> dialogs = new List<SipDialog>();
            lock (m_Dialogs)
                foreach (SipBaseDialog dialog in m_Dialogs.Values)
                    if (dialog is SipDialog && !dialog.IsEarly) dialogs.Add((SipDialog)dialog);
            foreach (SipDialog dialog in dialogs)
            {
                try { dialog.CheckStillAlive(); }
                catch (Exception ex) { Monitoring.Log(ex, "UACore"); }
            }
        }

        #endregion

        #region Subscriptions

        public void SubscriptionAdded(Subscription subscription)
        {
            foreach (ICtiController controller in Controllers) controller.EvtSubscriptionInitiated(subscription);
        }

        public void SubscriptionTerminated(Subscription subscription)
        {
            foreach (ICtiController controller in Controllers) controller.EvtSubscriptionTerminated(subscription);
        }

        public void NotificationReceived(Subscription subscription)
        {
            foreach (ICtiController controller in Controllers) controller.EvtNotificationReceived(subscription);
        }

        #endregion

        #region Calls and conversations

        public void AddSipCall(SipCall call)
        {
            lock (m_SipCalls) m_SipCalls[call.ID] = call;
        }

        public void RemoveSipCall(SipCall call)
        {
            lock (m_SipCalls)
            {
                SipCall stored;
                if (m_SipCalls.TryGetValue(call.ID, out stored) && stored == call) m_SipCalls.Remove(call.ID);
            }
        }

        public SipCall GetSipCall(string callId)
        {
            if (callId == null) return null;
            SipCall call;
            lock (m_SipCalls) m_SipCalls.TryGetValue(callId, out call);
            return call;
        }

        internal void AddConversation(SipConversation conversation)
        {
            lock (m_Conversations) m_Conversations.Add(conversation);
        }

        public void RemoveConversation(SipConversation conversation)
        {
            lock (m_Conversations) m_Conversations.Remove(conversation);
        }

        internal SipConversation[] Conversations
        {
            get { lock (m_Conversations) return m_Conversations.ToArray(); }
        }

        public ICtiConversation GetFirstConversation()
        {
            lock (m_Conversations) return m_Conversations.Count > 0 ? m_Conversations[0] : null;
        }

        #endregion

        #region Diagnostics

        /// <summary>HTML tables of the core's transactions, dialogs, calls and conversations.</summary>
        public string DiagnosticTrace()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("<H2>SIP domain {0}</H2>", WebUtility.HtmlEncode(m_Settings.Key));
            builder.Append("<H3>Transactions</H3><TABLE><TR><TH>Kind</TH><TH>Method</TH><TH>Call-ID</TH><TH>State</TH><TH>Created</TH></TR>");
            lock (m_ServerTransactions)
                foreach (SipServerTransaction t in m_ServerTransactions) AppendTransaction(builder, "server", t);
            lock (m_ClientTransactions)
                foreach (SipClientTransaction t in m_ClientTransactions) AppendTransaction(builder, "client", t);
            builder.Append("</TABLE><H3>Dialogs</H3><TABLE><TR><TH>Key</TH><TH>Kind</TH><TH>Early</TH><TH>Last activity</TH></TR>");
            lock (m_Dialogs)
                foreach (SipBaseDialog dialog in m_Dialogs.Values)
                    builder.AppendFormat("<TR><TD>{0}</TD><TD>{1}</TD><TD>{2}</TD><TD>{3}</TD></TR>", WebUtility.HtmlEncode(dialog.Key), dialog.GetType().Name, dialog.IsEarly, dialog.LastRealActivity);
            lock (m_SubscribeDialogs)
                foreach (SipBaseDialog dialog in m_SubscribeDialogs.Values)
                    builder.AppendFormat("<TR><TD>{0}</TD><TD>{1}</TD><TD>{2}</TD><TD>{3}</TD></TR>", WebUtility.HtmlEncode(dialog.Key), dialog.GetType().Name, dialog.IsEarly, dialog.LastRealActivity);
            builder.Append("</TABLE><H3>Calls</H3><TABLE><TR><TH>Call-ID</TH><TH>Direction</TH><TH>State</TH><TH>Role</TH><TH>Conversation</TH></TR>");
            lock (m_SipCalls)
                foreach (SipCall call in m_SipCalls.Values)
                    builder.AppendFormat("<TR><TD>{0}</TD><TD>{1}</TD><TD>{2}</TD><TD>{3}</TD><TD>{4}</TD></TR>", WebUtility.HtmlEncode(call.ID), call.Direction, call.State, call.Role, call.Conversation == null ? string.Empty : call.Conversation.Id);
            builder.AppendFormat("</TABLE><H3>Conversations ({0})</H3>", Conversations.Length);
            builder.Append("<H3>Registrations</H3>").Append(m_Registrar.TraceInfo);
            builder.Append("<H3>Transport</H3>").Append(m_Transport.TraceInfo);
            return builder.ToString();
        }

        private static void AppendTransaction(StringBuilder builder, string kind, SipTransaction t)
        {
            builder.AppendFormat("<TR><TD>{0}</TD><TD>{1}</TD><TD>{2}</TD><TD>{3}</TD><TD>{4}</TD></TR>", kind, t.InitialRequest.RequestLine.Method,
                WebUtility.HtmlEncode(t.InitialRequest.SipHeaders.CallID.Value), t.StateDescription, t.CreationTime);
        }

        /// <summary>
        /// The trace page of the SIP application: the part the query names (?devices, ?lines,
        /// ?registrations, ?controllers, ?nat), or all of them.
        /// </summary>
        public string TraceInfo(string query)
        {
            string q = (query ?? string.Empty).TrimStart('?').ToLowerInvariant();
            bool all = q.Length == 0;
            StringBuilder builder = new StringBuilder();
            if (all || q.Contains("registrations")) builder.Append("<H2>Registrations</H2>").Append(m_Registrar.TraceInfo);
            if (all || q.Contains("devices")) builder.Append("<H2>Devices</H2>").Append(m_Devices.TraceInfo);
            if (all || q.Contains("lines")) builder.Append("<H2>Lines</H2>").Append(m_Devices.LinesUsageTraceInfo);
            if (all || q.Contains("nat")) builder.Append(m_Transport.TraceInfo);
            if (all || q.Contains("controllers"))
                foreach (ICtiController controller in Controllers)
                    builder.AppendFormat("<H2>{0}</H2>", WebUtility.HtmlEncode(controller.GetType().FullName)).Append(controller.TraceInfo);
            return builder.ToString();
        }

        #endregion
    }
}
