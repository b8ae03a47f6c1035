using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.SipServer
{
    /// <summary>
    /// A conversation: the SIP calls (legs) that belong together, one party per device, with its
    /// properties and user data. Party state changes of its calls are turned into the events of
    /// its controller; the services of <see cref="ICtiConversation"/> act on the calls of the
    /// parties named.
    /// </summary>
    public class SipConversation : ICtiConversation
    {
        private readonly UACore m_Core;
        private readonly string m_Id = Guid.NewGuid().ToString("N");
        private readonly DateTime m_CreationTime = DateTime.Now;
        private readonly ConversationProperties m_Properties = new ConversationProperties();
        private readonly SipParties m_SipParties = new SipParties();
        private readonly List<SipCall> m_Calls = new List<SipCall>();
        private ICtiController m_Controller;
        private ICtiConversation m_ParentConversation;
        private int m_Sequence;
        private bool m_Clearing;
        private DateTime m_OnePartySince = DateTime.MinValue;

        /// <summary>User data of the conversation; a new conversation of a call shares it with the old one.</summary>
        internal SortedList<ConversationExtraData, object> m_UserData = new SortedList<ConversationExtraData, object>();

        /// <summary>A conversation for call (added to it), handled by controller.</summary>
        public SipConversation(SipCall call, ICtiController controller)
        {
            m_Core = call.Core;
            m_Controller = controller ?? m_Core.GetController(this);
            m_Core.AddConversation(this);
            if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault()) SipServer.SipConversationsCounter.Increment();
            AddCall(call);
        }

        private static IMonitoring Monitoring
        {
            get { return UACore.Monitoring; }
        }

        #region Calls and parties

        public SipParties SipParties
        {
            get { return m_SipParties; }
        }

        /// <summary>Adds call as a leg (once); its device's party is created or referenced again.</summary>
        public void AddCall(SipCall call)
        {
            lock (m_Calls)
            {
                if (m_Calls.Contains(call)) return;
                m_Calls.Add(call);
            }
            m_SipParties.Add(call, ++m_Sequence);
        }

        /// <summary>Removes a leg; the conversation ends with its last leg.</summary>
        public void RemoveCall(SipCall call)
        {
            if (call == null) return;
            bool last;
            lock (m_Calls)
            {
                if (!m_Calls.Remove(call)) return;
                last = m_Calls.Count == 0;
            }
            try { m_SipParties.Remove(call); }
            catch (ArgumentException) { }
            if (last)
            {
                m_Core.RemoveConversation(this);
                if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault()) SipServer.SipConversationsCounter.Decrement();
            }
        }

        private SipCall[] Calls
        {
            get { lock (m_Calls) return m_Calls.ToArray(); }
        }

        /// <summary>The call through which a party of this conversation acts (its last active leg).</summary>
        public SipCall GetSipCall(ICtiParty party)
        {
            SipParty sipParty = party as SipParty;
            return sipParty == null ? null : sipParty.LastActive;
        }

        public void ChangeDevice(SipCall call, Device device)
        {
            m_SipParties.ChangeDevice(call, device);
        }

        public PartyRole GetRoleByCallId(string callId)
        {
            foreach (SipCall call in Calls)
                if (call.ID == callId) return call.Role;
            return PartyRole.Unknown;
        }

        /// <summary>True when call holds another leg of this conversation.</summary>
        public bool IsCallHolder(SipCall call)
        {
            foreach (SipCall other in Calls)
                if (other != call && other.IsHeldBy(call)) return true;
            return false;
        }

        #endregion

        #region Events

        /// <summary>
        /// A leg changed state: a leg that answered completes the legs that called it (the caller
        /// is answered with its session description), its party's state follows, and a leg that
        /// ended leaves.
        /// </summary>
        public void EvtSipCallStateChanged(SipCall call)
        {
            if (call.State == PartyState.Connected && call.OldState != PartyState.Connected)
                foreach (SipCall other in Calls)
                    if (other != call && other.IsMatchingPotentialDestination(call)) other.FinishConnectTo(call);
            m_SipParties.SipCallStateChanged(call);
            if (call.Dying || call.State == PartyState.Unknown && call.OldState != PartyState.Unknown) RemoveCall(call);
            m_OnePartySince = Parties.Length == 1 ? (m_OnePartySince == DateTime.MinValue ? DateTime.Now : m_OnePartySince) : DateTime.MinValue;
        }

        /// <summary>A party's logical state changed: the controller hears of it.</summary>
        public void EvtPartyStateChanged(SipParty party, PartyState oldState, PartyState newState, int reason)
        {
            ICtiController controller = m_Controller;
            if (controller == null) return;
            switch (newState)
            {
                case PartyState.Dialing:
                    controller.EvtPartyDialing(this, party);
                    break;
                case PartyState.Ringing:
                    if (party.Direction == PartyDirection.Inbound && oldState == PartyState.Unknown) controller.EvtPartyOffered(this, party);
                    else controller.EvtPartyRinging(this, party);
                    break;
                case PartyState.Connected:
                    if (party.Hidden) controller.EvtHiddenPartyConnected(this, party);
                    else controller.EvtPartyConnected(this, party);
                    break;
                case PartyState.Held:
                    controller.EvtPartyHeld(this, party);
                    break;
                case PartyState.Unknown:
                case PartyState.Disconnected:
                    if (party.Hidden) controller.EvtHiddenPartyDisconnected(this, party, reason);
                    else controller.EvtPartyDisconnected(this, party, reason);
                    break;
            }
        }

        public void ProcessDtmf(SipCall call, byte[] dtmfs)
        {
            m_SipParties.ProcessDtmf(call, dtmfs);
        }

        /// <summary>A DTMF relay body received from a party, handed to the controller.</summary>
        public void EvtDtmfReceived(SipParty party, byte[] dtmf)
        {
            if (m_Controller == null || dtmf == null) return;
            DtmfRelay relay = new DtmfRelay(dtmf);
            if (!string.IsNullOrEmpty(relay.Signal)) m_Controller.EvtDtmfReceived(this, party, relay.Signal);
        }

        /// <summary>New properties from outside: merged, then the controller hears of them.</summary>
        public void TriggerConversationDataChanged(NameValueCollection newProperties)
        {
            ConversationProperties changed = new ConversationProperties();
            changed.Load(newProperties);
            m_Properties.Merge(changed);
            if (m_Controller != null) m_Controller.EvtConversationDataChanged(this, changed);
        }

        public static void HandleEvtTransferring(ICtiController controller, ICtiConversation from, ICtiParty[] removedParties, ICtiConversation to, ICtiParty[] addedParties)
        {
            if (controller != null) controller.EvtTransferring(from, removedParties, to, addedParties);
        }

        #endregion

        #region Properties and user data

        public ConversationProperties Properties
        {
            get { return m_Properties; }
        }

        IConversationProperties ICtiConversation.Properties
        {
            get { return m_Properties; }
        }

        public void MergeProperties(NameValueCollection properties)
        {
            if (properties != null) m_Properties.Merge(properties);
        }

        public void MergeProperties(ConversationProperties properties)
        {
            if (properties != null) m_Properties.Merge(properties);
        }

        /// <summary>Hands the recording properties (x-cr-rec...) on to the conversation a call moves to.</summary>
        public void TransferRecordingProperties(SipConversation destination)
        {
            for (int i = 0; i < m_Properties.Count; i++)
            {
                string name = m_Properties.PropertyName(i);
                if (name != null && name.StartsWith("x-cr-rec", StringComparison.OrdinalIgnoreCase))
                {
                    if (destination.m_Properties.Contains(name)) destination.m_Properties.Remove(name);
                    destination.m_Properties.Add(name, m_Properties[i]);
                }
            }
        }

        public SortedList<ConversationExtraData, object> GetUserDataCollection()
        {
            return m_UserData;
        }

        public void SetUserData(ConversationExtraData key, object value)
        {
            lock (m_UserData) m_UserData[key] = value;
        }

        public object GetUserData(ConversationExtraData extraData)
        {
            object value;
            lock (m_UserData) return m_UserData.TryGetValue(extraData, out value) ? value : null;
        }

        public object RemoveUserData(ConversationExtraData extraData)
        {
            lock (m_UserData)
            {
                object value;
                if (!m_UserData.TryGetValue(extraData, out value)) return null;
                m_UserData.Remove(extraData);
                return value;
            }
        }

        public void ClearUserData()
        {
            lock (m_UserData) m_UserData.Clear();
        }

        public void ClearUserData(IEnumerable<ConversationExtraData> exclusions)
        {
            lock (m_UserData)
            {
                HashSet<ConversationExtraData> keep = new HashSet<ConversationExtraData>(exclusions ?? new ConversationExtraData[0]);
                foreach (ConversationExtraData key in m_UserData.Keys.ToArray())
                    if (!keep.Contains(key)) m_UserData.Remove(key);
            }
        }

        #endregion

        #region ICtiConversation properties

        public string Id { get { return m_Id; } }

        public DateTime CreationTime { get { return m_CreationTime; } }

        public ICtiController Controller
        {
            get { return m_Controller; }
            set { m_Controller = value; }
        }

        public ICtiConversation ParentConversation
        {
            get { return m_ParentConversation; }
            set { m_ParentConversation = value; }
        }

        public bool Clearing { get { return m_Clearing; } }

        public ICtiParty[] Parties { get { return m_SipParties.ToArray(false); } }

        public ICtiParty[] AllParties { get { return m_SipParties.ToArray(true); } }

        public int ActiveParties
        {
            get { return Parties.Count(p => p.State != PartyState.Unknown && p.State != PartyState.Idle && p.State != PartyState.Disconnected); }
        }

        private ICtiParty First(Func<ICtiParty, bool> test)
        {
            return AllParties.FirstOrDefault(test);
        }

        /// <summary>The party monitoring this conversation (the one whose call carried x-cr-mon).</summary>
        public ICtiParty MonitorId { get { return First(p => !string.IsNullOrEmpty(p.MonitorId)); } }
        public ICtiParty ConferenceBridge { get { return First(p => p.IsRoleConferenceBridge); } }
        public ICtiParty ConsultedAgent { get { return First(p => p.IsRoleConsultedAgent); } }
        public ICtiParty Agent { get { return First(p => p.IsRoleAgent); } }
        public ICtiParty Customer { get { return First(p => p.IsRoleCustomer); } }
        public ICtiParty Preprocessor { get { return First(p => p.IsRolePreprocessor); } }
        public ICtiParty AmdServer { get { return First(p => p.IsRoleAmdServer); } }
        public ICtiParty QueueServer { get { return First(p => p.IsRoleQueueServer); } }
        public ICtiParty MonitoringServer { get { return First(p => p.IsRoleMonitoringServer); } }
        public ICtiParty Announcer { get { return First(p => p.IsRoleAnnouncer); } }

        /// <summary>More than two parties, or a conference bridge.</summary>
        public bool IsConference { get { return ConferenceBridge != null || Parties.Length > 2; } }

        /// <summary>A conference bridge with at least two other parties on it.</summary>
        public bool IsRealConference { get { return ConferenceBridge != null && Parties.Length > 2; } }

        public bool IsMonitoringConversation { get { return MonitoringServer != null || MonitorId != null; } }

        /// <summary>How long the conversation has had a single visible party.</summary>
        public TimeSpan TimeOneParty
        {
            get { return m_OnePartySince == DateTime.MinValue ? TimeSpan.Zero : DateTime.Now.Subtract(m_OnePartySince); }
        }

        #endregion

        #region ICtiConversation services

        public ICtiParty GetPartyByAddress(string address)
        {
            return First(p => string.Equals(p.Address, address, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The party on the other end of party's active leg.</summary>
        public ICtiParty GetRelatedParty(ICtiParty party)
        {
            SipCall call = GetSipCall(party);
            if (call == null || call.ConnectedTo == null) return null;
            return m_SipParties[call.ConnectedTo];
        }

        public ICtiParty GetToBeRetrieved()
        {
            return First(p => p.State == PartyState.Held);
        }

        private static PartyResult Failed(string description)
        {
            return new PartyResult(ResultCode.Failed, description);
        }

        private static SipParty AsParty(ICtiParty party)
        {
            return party as SipParty;
        }

        public PartyResult MakeCall(Destination destination)
        {
            ICtiParty[] parties = Parties;
            return parties.Length == 0 ? Failed("No party to call from") : MakeCall(parties[0], destination);
        }

        public PartyResult MakeCall(ICtiParty requestor, Destination destination)
        {
            return MakeCall(requestor, destination, false, false);
        }

        public PartyResult MakeCall(ICtiParty requestor, Destination destination, bool allowAgentConversationReuse)
        {
            return MakeCall(requestor, destination, allowAgentConversationReuse, false);
        }

        /// <summary>Connects requestor to the destination in a new leg of this conversation.</summary>
        public PartyResult MakeCall(ICtiParty requestor, Destination destination, bool allowAgentConversationReuse, bool ensureNoAnnoucer)
        {
            SipParty party = AsParty(requestor);
            if (party == null || destination == null) return Failed("Unknown party or destination");
            if (ensureNoAnnoucer && Announcer != null) Clear(Announcer, 0);
            try
            {
                ICtiParty called = party.ConnectTo(destination, false, false);
                return called == null ? Failed("Could not call " + destination.RawValue) : new PartyResult(called);
            }
            catch (Exception ex)
            {
                return new PartyResult(ex);
            }
        }

        public PartyResult MakeCall(ICtiParty requestor, ICtiParty destination)
        {
            SipParty party = AsParty(requestor);
            if (party == null || destination == null) return Failed("Unknown party");
            ICtiParty connected = party.ConnectTo(destination, false);
            return connected == null ? Failed("Could not connect") : new PartyResult(connected);
        }

        public PartyResult Hold(ICtiParty requestor)
        {
            return Hold(requestor, null);
        }

        /// <summary>Requestor puts the party of its active leg on hold.</summary>
        public PartyResult Hold(ICtiParty requestor, string destination)
        {
            SipCall call = GetSipCall(requestor);
            if (call == null || call.ConnectedTo == null) return Failed("Nothing to hold");
            ICtiParty held = m_SipParties[call.ConnectedTo];
            call.Hold(call.ConnectedTo);
            return new PartyResult(held);
        }

        public PartyResult SystemHold(ICtiParty requestor)
        {
            return Hold(requestor);
        }

        public bool SystemBlackHole(ICtiParty party, ICtiParty inrelation)
        {
            SipParty sipParty = AsParty(party);
            return sipParty != null && sipParty.BlackHole();
        }

        public bool UndoSystemBlackHole(ICtiParty party, ICtiParty inrelation)
        {
            SipParty sipParty = AsParty(party);
            return sipParty != null && inrelation != null && sipParty.ConnectTo(inrelation, false) != null;
        }

        public PartyResult Retrieve(ICtiParty requestor)
        {
            return Retrieve(requestor, GetToBeRetrieved());
        }

        public PartyResult Retrieve(ICtiParty requestor, ICtiParty toRetrieve)
        {
            SipCall call = GetSipCall(requestor);
            SipCall held = GetSipCall(toRetrieve);
            if (call == null || held == null) return Failed("Nothing to retrieve");
            call.Retrieve(held);
            return new PartyResult(toRetrieve);
        }

        public bool IsHoldingEveryone(ICtiParty requestor)
        {
            return Parties.Where(p => p != requestor).All(p => p.State == PartyState.Held);
        }

        /// <summary>Holds the active party and retrieves the held one.</summary>
        public PartyResult Alternate(ICtiParty requestor)
        {
            ICtiParty held = GetToBeRetrieved();
            if (held == null) return Failed("Nobody on hold");
            Hold(requestor);
            return Retrieve(requestor, held);
        }

        public void Kill()
        {
            m_Clearing = true;
            foreach (SipCall call in Calls) call.Kill();
        }

        public PartyResult Clear(ICtiParty requestor)
        {
            SipCall call = GetSipCall(requestor);
            if (call == null) return Failed("Unknown party");
            call.Clear();
            return new PartyResult(requestor);
        }

        public PartyResult Clear(ICtiParty toBeCleared, int reason)
        {
            SipCall call = GetSipCall(toBeCleared);
            if (call == null) return Failed("Unknown party");
            call.Clear(reason);
            return new PartyResult(toBeCleared);
        }

        public PartyResult ClearByAddress(string address)
        {
            ICtiParty party = GetPartyByAddress(address);
            return party == null ? Failed("No party at " + address) : Clear(party);
        }

        public PartyArrayResult Clear()
        {
            ICtiParty[] parties = AllParties;
            m_Clearing = true;
            foreach (SipCall call in Calls) call.Clear();
            return new PartyArrayResult(parties);
        }

        public PartyArrayResult Clear(int reason)
        {
            ICtiParty[] parties = AllParties;
            m_Clearing = true;
            foreach (SipCall call in Calls) call.Clear(reason);
            return new PartyArrayResult(parties);
        }

        public PartyResult Redirect(Destination destination)
        {
            return Redirect(destination, 0);
        }

        /// <summary>Redirects (3xx) the unanswered inbound leg to the destination.</summary>
        public PartyResult Redirect(Destination destination, int validity)
        {
            foreach (SipCall call in Calls)
            {
                if (call.Direction == PartyDirection.Inbound && call.State != PartyState.Connected)
                {
                    ICtiParty party = m_SipParties[call];
                    return call.Redirect(new IdentityHeader(destination.RawValue).Uri, validity) ? new PartyResult(party) : Failed("Redirect refused");
                }
            }
            return Failed("No unanswered inbound call");
        }

        public ConversationResult Transfer(ICtiParty requestor)
        {
            return Transfer(requestor, (ICtiController)null);
        }

        /// <summary>Connects the party on hold with the party of requestor's active leg, then clears requestor.</summary>
        public ConversationResult Transfer(ICtiParty requestor, ICtiController controller)
        {
            ICtiParty held = GetToBeRetrieved();
            ICtiParty active = GetRelatedParty(requestor);
            if (held == null || active == null) return new ConversationResult(ResultCode.Failed, "Nothing to transfer");
            return Transfer(requestor, held, controller, active);
        }

        public ConversationResult Transfer(ICtiParty requestor, ICtiParty destination)
        {
            return Transfer(requestor, destination, null);
        }

        public ConversationResult Transfer(ICtiParty requestor, ICtiParty destination, ICtiController controller)
        {
            ICtiParty related = GetRelatedParty(requestor) ?? GetToBeRetrieved();
            if (related == null) return new ConversationResult(ResultCode.Failed, "Nothing to transfer");
            return Transfer(requestor, related, controller, destination);
        }

        private ConversationResult Transfer(ICtiParty requestor, ICtiParty from, ICtiController controller, ICtiParty to)
        {
            SipParty party = AsParty(from);
            if (party == null || party.ConnectTo(to, true) == null) return new ConversationResult(ResultCode.Failed, "Transfer failed");
            if (controller != null) m_Controller = controller;
            Clear(requestor);
            return new ConversationResult(this);
        }

        public ConversationResult Transfer(ICtiParty requestor, Destination destination)
        {
            return Transfer(requestor, destination, null);
        }

        /// <summary>
        /// Hands requestor's other party to the destination: by REFER when its device allows it,
        /// else by a new leg; requestor leaves.
        /// </summary>
        public ConversationResult Transfer(ICtiParty requestor, Destination destination, ICtiController controller)
        {
            SipParty related = AsParty(GetRelatedParty(requestor) ?? GetToBeRetrieved());
            if (related == null || destination == null) return new ConversationResult(ResultCode.Failed, "Nothing to transfer");
            if (controller != null) m_Controller = controller;
            if (related.AllowsRefer)
            {
                related.SendRefer(destination);
                return new ConversationResult(this);
            }
            if (related.ConnectTo(destination, true, false) == null) return new ConversationResult(ResultCode.Failed, "Transfer failed");
            Clear(requestor);
            return new ConversationResult(this);
        }

        public PartyResult Reconnect(ICtiParty requestor, Destination destination)
        {
            SipParty party = AsParty(requestor);
            if (party == null || destination == null) return Failed("Unknown party or destination");
            ICtiParty called = party.ConnectTo(destination, true);
            return called == null ? Failed("Reconnect failed") : new PartyResult(called);
        }

        public PartyResult SecureReconnect(ICtiParty requestor, Destination destination)
        {
            SipParty party = AsParty(requestor);
            if (party == null || destination == null) return Failed("Unknown party or destination");
            ICtiParty called = party.SecureConnectTo(destination, true);
            return called == null ? Failed("Reconnect failed") : new PartyResult(called);
        }

        public PartyArrayResult Conference(ICtiParty requestor)
        {
            string bridge = GetResourceUri(ResourceRole.ConferenceBridge, requestor);
            if (string.IsNullOrEmpty(bridge)) return new PartyArrayResult(ResultCode.Failed, "No conference bridge");
            return Conference(requestor, new Destination(bridge, PartyRole.ConferenceBridge, bridge));
        }

        /// <summary>Every party is moved onto the conference bridge.</summary>
        public PartyArrayResult Conference(ICtiParty requestor, Destination conferenceBridge)
        {
            List<ICtiParty> joined = new List<ICtiParty>();
            SipParty first = AsParty(requestor);
            if (first == null) return new PartyArrayResult(ResultCode.Failed, "Unknown party");
            ICtiParty bridge = first.ConnectTo(conferenceBridge, true, false);
            if (bridge == null) return new PartyArrayResult(ResultCode.Failed, "Could not reach the bridge");
            joined.Add(first);
            foreach (ICtiParty party in Parties)
            {
                SipParty other = AsParty(party);
                if (other == null || other == first || other == bridge || other.IsRoleConferenceBridge) continue;
                if (other.ConnectTo(conferenceBridge, true, false) != null) joined.Add(other);
            }
            return new PartyArrayResult(joined.ToArray());
        }

        /// <summary>replacement takes the place of toReplace: it is connected to toReplace's other party, which toReplace leaves.</summary>
        public ConversationResult Replace(ICtiParty toReplace, ICtiParty replacement)
        {
            SipParty party = AsParty(GetRelatedParty(toReplace));
            if (party == null || replacement == null || party.ChangeDestination(replacement) == null)
                return new ConversationResult(ResultCode.Failed, "Replace failed");
            Clear(toReplace);
            return new ConversationResult(this);
        }

        /// <summary>
        /// Adds a hidden leg to the recording resource; the result is the file counter the
        /// recording goes on from.
        /// </summary>
        public int StartRecording(int initialFileCounter, RecordingAuthorizationMode recordingAuthorization, RecordingSettings settings, bool ignoreSingleFileMode)
        {
            string recorder = GetResourceUri(ResourceRole.Recording);
            ICtiParty[] parties = Parties;
            if (string.IsNullOrEmpty(recorder) || parties.Length == 0) return -1;
            SipParty party = AsParty(parties[0]);
            return party.ConnectTo(new Destination(recorder, PartyRole.RecordingServer, recorder), false, true) == null ? -1 : initialFileCounter;
        }

        public bool StopRecording()
        {
            bool stopped = false;
            foreach (ICtiParty party in AllParties)
            {
                if (!party.IsRoleRecordingServer) continue;
                Clear(party);
                stopped = true;
            }
            return stopped;
        }

        public bool StopRecording(RecordingAuthorizationMode recordingAuthorization)
        {
            return StopRecording();
        }

        public void Popup(ICtiParty target, string url)
        {
            SipParty party = AsParty(target);
            if (party != null) party.Popup(url);
        }

        public string GetOutboundGateway(string carrier, out string resource)
        {
            return m_Core.Devices.GetOutboundGatewayUri(this, carrier, out resource);
        }

        public string GetResourceUri(ResourceRole role)
        {
            return m_Core.Devices.GetResourceUri(role, this);
        }

        public string GetResourceUri(ResourceRole role, ICtiParty party)
        {
            return party == null ? GetResourceUri(role) : m_Core.Devices.GetResourceUri(role, party);
        }

        public int CurrentResourceFailed(ResourceRole role)
        {
            return m_Core.Devices.CurrentResourceFailed(role, this);
        }

        #endregion

        public override string ToString()
        {
            return m_Id;
        }
    }
}
