/*
 * Acts as the CTI controller: it turns dispatcher triggers and admin carrier changes into
 * telephony actions and answers queries from the SIP service. The constructor chooses monitoring,
 * hooks AdminAccess carrier events and starts the worker threads for dialer requests, contact
 * removal and per-carrier delayed requests. It then registers every trigger, data-change and call
 * handler on the dispatcher client. The constructor publishes each carrier as a device item with
 * its queue limit, and the carrier add and update handlers publish them again. Static helpers
 * reshape SIP URI strings, and the request handlers approve popups and calls and queue
 * consultation calls through the delayed-request pool.
 */
using ZalriRex.Admin;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;
using ZalriRex.Tools;
using ZalriRex.Tools.Collections;
using ZalriRex.Tools.Diagnostics;
using ZalriRex.Tools.Threading;
using static Belnolia.DispatcherWellKnown.Service;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using PerformanceCounter = ZalriRex.Tools.Diagnostics.PerformanceCounter;
using NullMonitoring = ZalriRex.ApplicationServer.Diagnostics.NullMonitoring;

namespace ZalriRex.ApplicationServer
{
    public partial class TortaVik : ICtiController
    {
        /// <summary>
        /// Core CTI engine; queried for private lines, for conversations by call id, and for
        /// destination validity during consultation requests.
        /// </summary>
        internal ICtiCore m_Core;

        /// <summary>
        /// Supplies the server id, the debug level, the shared Domain bag holding AdminAccess and
        /// Dispatcher, and the carrier enqueue options.
        /// </summary>
        internal ICtiSettings m_Settings;

        /// <summary>
        /// Stays null when the settings domain holds no IDispatcher, and the carrier event handlers
        /// return early in that case.
        /// </summary>
        private DispatcherClient m_DispatcherClient;

        public PerformanceCounter StatsEventsQueueLength;
        /// <summary>
        /// Attached to the dialer thread's queue counter only when the PerfCountersEnabled domain
        /// flag is true.
        /// </summary>
        public PerformanceCounter DialerRequestsQueueLength;
        /// <summary>
        /// Set to the domain-supplied monitor when Debug is above zero, otherwise to a
        /// NullMonitoring limited to Information through Critical.
        /// </summary>
        private IMonitoring Monitoring;

        internal AdminAccess m_Admin;

        internal SortedList<string, IApplicationServerCustomObject> m_ManagerRecorders = new SortedList<string, IApplicationServerCustomObject>();

        internal SortedList<string, string> m_LocationAgentLookup = new SortedList<string, string>();

        private SortedList<string, AgentMonitoringHelper> m_AgentsWaitingForNext = new SortedList<string, AgentMonitoringHelper>();
        private Dictionary<string, string> m_AgentsConversationCleanup = new Dictionary<string, string>();

        private SortedList<string, ICtiSubscription> m_Subscriptions = new SortedList<string, ICtiSubscription>();

        /// <summary>
        /// Computed once in the constructor from the local time zone, so it keeps that offset for
        /// the life of the controller.
        /// </summary>
        private TimeSpan m_UtcOffset;

        private QueueProcessingThread m_DialerProcessingThread;

        private QueueProcessingThread m_ContactTerminator;

        private ConcurrentDictionary<string, CarrierDelayInfo> m_CarrierDelayInfos = new ConcurrentDictionary<string, CarrierDelayInfo>();

        private AsyncExecutionTimer m_Delayer = new AsyncExecutionTimer();

        /// <summary>
        /// Pool sized to the carrier count (at least one thread), and grown by the carrier-added
        /// handler.
        /// </summary>
        private QueueProcessingPool m_CapsDelayHelper;

        private DateTime m_LastCarrierOverloadWarning = DateTime.MinValue;

        private const int maxMeasures = 50;

        private SortedList<string, ConcurrentStack<Stopwatch>> measures = new SortedList<string, ConcurrentStack<Stopwatch>>();

        private Dictionary<string, SSHElement> m_PostConversationSShClients = new Dictionary<string, SSHElement>();

        public TortaVik(ICtiSettings settings)
        {
            // The domain value is read as a nullable bool, so a missing or non-bool entry counts
            // as false through GetValueOrDefault.
            var perf = AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?;
            if (perf.GetValueOrDefault())
            {
                try
                {
                    // Any exception from binding the counters is swallowed, so counter setup
                    // cannot stop the controller from being built.
                    ControllerPerformanceCounters.CommonCounters.Bind(this, settings.ServerId, true);
                }
                catch
                {
                }
            }
            m_Settings = settings;

            m_UtcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            try
            {
                if (m_Settings.Debug > 0)
                {
                    Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
                }
                else
                {
                    Monitoring = new NullMonitoring();
                    Monitoring.LogLevel = MonitoringLevel.Information | MonitoringLevel.Warning | MonitoringLevel.Error | MonitoringLevel.Critical;
                }
            }
            catch
            {
            }
            Monitoring.Log(string.Format("Controller {0} starting...", m_Settings.ServerId), "TortaVik");

            // A missing AdminAccess is logged as critical but construction goes on; the pool
            // sizing and the carrier loop below both check for null.
            m_Admin = m_Settings.Domain["AdminAccess"] as AdminAccess;
            if (m_Admin == null)
            {
                Monitoring.Log("No shared AdminAccess available!", "TortaVik", MonitoringLevel.Critical);
            }
            else
            {
            // Admin calls back into this controller to evaluate dialer numbering rules, and
            // carrier changes are routed to the two handlers below.
            m_Admin.EvaluateDialerNumberingRulesDelegate = EvaluateDialerNumberingRules;

            m_Admin.CarrierAddedEvent += M_Admin_CarrierAddedEvent;
            m_Admin.CarrierUpdatedEvent += M_Admin_CarrierUpdatedEvent;
            }

            // Thread count equals the number of carriers, with a minimum of one: no admin or zero
            // carriers gives 1, and four carriers gives 4.
            m_CapsDelayHelper = new QueueProcessingPool(m_Admin == null || m_Admin.Carriers.Length == 0 ? 1 : m_Admin.Carriers.Length, ProcessDelayedRequest, "Dialer request by carrier", ThreadPriority.Normal);
            m_DialerProcessingThread = new QueueProcessingThread(ProcessDialerRequest, "Dialer processing thread", ThreadPriority.Normal, 0);
            if (perf.GetValueOrDefault())
            {
                // The counter is attached before Start so the queue length is tracked from the
                // first request.
                m_DialerProcessingThread.QueueCounter = DialerRequestsQueueLength;
            }
            m_DialerProcessingThread.Start();
            m_ContactTerminator = new QueueProcessingThread(ProcessContactRemoval, "Contact terminator processing thread", ThreadPriority.Normal, 3600000);
            m_ContactTerminator.Start();

            IDispatcher dispatcher = m_Settings.Domain["Dispatcher"] as IDispatcher;
            if (dispatcher != null)
            {
                // Only a MainDispatcher client also subscribes to device items and to Executed
                // events; any other dispatcher gets agent and queue items with removal,
                // data-change and trigger events.
                if (dispatcher is MainDispatcher)
                {
                    m_DispatcherClient = new DispatcherClient(dispatcher, DispatcherItemTypes.DeviceType | DispatcherItemTypes.AgentType | DispatcherItemTypes.QueueType, DispatcherEventTypes.ItemRemoved | DispatcherEventTypes.DataChanged | DispatcherEventTypes.Triggered | DispatcherEventTypes.Executed, DispatcherDataModes.Full);
                }
                else
                {
                    m_DispatcherClient = new DispatcherClient(dispatcher, DispatcherItemTypes.AgentType | DispatcherItemTypes.QueueType, DispatcherEventTypes.ItemRemoved | DispatcherEventTypes.DataChanged | DispatcherEventTypes.Triggered, DispatcherDataModes.Full);
                }

                m_DispatcherClient.ItemRemoved += OnItemRemoved;
                try
                {
                    // A failure to add the SIP service device is ignored so the handler
                    // registrations below still run.
                    m_DispatcherClient.AddItem(DispatcherItemTypes.DeviceType, WellKnown.Sip.ServiceId);
                }
                catch
                {
                }

                m_DispatcherClient.ItemExecuted += OnItemExecuted;

                // Each "@@" trigger name is bound to its handler; the dispatcher invokes these
                // when the matching trigger fires on a subscribed item.
                m_DispatcherClient.RegisterTriggerTarget("@@SessionState", OnSessionState);
                m_DispatcherClient.RegisterAgentAvailableHandler(OnAgentAvailable);
                m_DispatcherClient.RegisterIndirectAgentAvailableHandler(OnIndirectAgentAvailable);
                m_DispatcherClient.RegisterTriggerTarget("@@WrapupStateChanged", OnAgentWrapupStateChanged);

                m_DispatcherClient.RegisterTriggerTarget("@@DoLogin", OnDoLogin);
                m_DispatcherClient.RegisterTriggerTarget("@@DoLogout", OnDoLogout);
                m_DispatcherClient.RegisterTriggerTarget("@@DoHangup", OnDoHangup);
                m_DispatcherClient.RegisterTriggerTarget("@@DoHold", OnDoHold);
                m_DispatcherClient.RegisterTriggerTarget("@@DoRetrieve", OnDoRetrieve);
                m_DispatcherClient.RegisterTriggerTarget("@@DoAlternate", OnDoAlternate);
                m_DispatcherClient.RegisterTriggerTarget("@@DoConference", OnDoConference);
                m_DispatcherClient.RegisterTriggerTarget("@@DoExternalSpy", OnExternalSpy);
                m_DispatcherClient.RegisterTriggerTarget("@@DoTransfer", OnDoTransfer);
                m_DispatcherClient.RegisterTriggerTarget("@@DoForward", OnDoForward);

                m_DispatcherClient.RegisterTriggerTarget("@@DoNewCall", OnDoNewCall);
                m_DispatcherClient.RegisterTriggerTarget("@@VoiceListeningStart", OnVoiceListeningStart);
                m_DispatcherClient.RegisterTriggerTarget("@@VoiceListeningStop", OnVoiceListeningStop);
                m_DispatcherClient.RegisterTriggerTarget("@@DoSendDtmf", OnDoSendDtmf);

                m_DispatcherClient.RegisterTriggerTarget("@@EnterSearchMode", OnEnterSearchMode);

                m_DispatcherClient.RegisterTriggerTarget("@@DoStartRecording", OnDoStartRecording);
                m_DispatcherClient.RegisterTriggerTarget("@@DoStopRecording", OnDoStopRecording);

                m_DispatcherClient.RegisterTriggerTarget("@@Enqueued", OnACDEnqueued);
                m_DispatcherClient.RegisterTriggerTarget("@@Dequeued", OnACDDequeued);
                m_DispatcherClient.RegisterTriggerTarget("@@DistributionFound", OnACDDistributionFound);
                m_DispatcherClient.RegisterTriggerTarget("@@QueuePositionChanged", OnACDQueuePositionChanged);

                m_DispatcherClient.RegisterTriggerTarget("@@RequestDial", OnDialerRequestDial);
                m_DispatcherClient.RegisterTriggerTarget("@@CancelDial", OnDialerCancelDial);
                m_DispatcherClient.RegisterTriggerTarget("@@VoiceConnectionNotNeeded", OnVoiceConnectionNotNeeded);

                // Recording listen and voicemail listen triggers share one handler.
                m_DispatcherClient.RegisterTriggerTarget("@@DoRecordingListen", OnDoVoicemailListen);
                m_DispatcherClient.RegisterTriggerTarget("@@DoVoicemailListen", OnDoVoicemailListen);
                m_DispatcherClient.RegisterTriggerTarget("@@DoLastConversationListen", OnDoDoLastConversationListen);

                m_DispatcherClient.RegisterDataChangeTarget("@@DistributionInfo", OnDistributionInfoChanged);
                m_DispatcherClient.RegisterDataChangeTarget("@@Pause", OnPauseChanged);
                m_DispatcherClient.RegisterDataChangeTarget("@@RecordingForbidden", OnRecordingForbidden);

                m_DispatcherClient.RegisterDoVoicePersonalCallHandler(OnDoVoicePersonalCall);
                m_DispatcherClient.RegisterDoVoiceConsultationCallHandler(OnDoVoiceConsultationCall);
                m_DispatcherClient.RegisterDoVoiceTrialCallHandler(OnDoVoiceTrialCall);
                m_DispatcherClient.RegisterDoVoiceReconnectCallHandler(OnDoVoiceReconnectCall);

                m_DispatcherClient.RegisterContactPropertiesUpdatedHandler(OnContactPropertiesUpdated);

                // Every carrier becomes a device item; the queue length limit is published only
                // when dialing by carrier is enabled and the carrier has a positive dialing delay.
                if (m_Admin != null)
                {
                    foreach (var c in m_Admin.Carriers)
                    {
                        m_DispatcherClient.AddItem(DispatcherItemTypes.DeviceType, c.Id);
                        
                        if (m_Settings.DialRequestEnqueuedByCarriers && c.DialingDelay > 0)
                        {
                            m_DispatcherClient.SetItemData(DispatcherItemTypes.DeviceType, c.Id, "@@MaxQueueLength", CarrierMaxQueueLength(c));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends each non-empty header as a query parameter, using '?' for the first one unless
        /// the base already contains '?', and '&amp;' after that. Example: "sip:a@b" with "x=1",
        /// "", "y=2" gives "sip:a@b?x=1&amp;y=2", while "sip:a@b?z=0" with "x=1" gives
        /// "sip:a@b?z=0&amp;x=1".
        /// </summary>
        public static string IncludeHeaders(string strBase, params string[] headers)
        {
            // Despite its name, the flag is true once a query part exists, so true means the next
            // header is joined with '&'.
            bool first = strBase.IndexOf('?') >= 0;

            for (int i = 0; i < headers.Length; i++)
            {
                if (!string.IsNullOrEmpty(headers[i]))
                {
                    if (first)
                    {
                        strBase += "&" + headers[i];
                    }
                    else
                    {
                        strBase += "?" + headers[i];
                        first = true;
                    }
                }
            }
            return strBase;
        }

        /// <summary>
        /// Keeps the text before the first '@', then the text after the first ':'. Example:
        /// "sip:1234@host" becomes "sip:1234" and then "1234"; "1234@host" becomes "1234", and a
        /// string with neither character is returned unchanged.
        /// </summary>
        private static string ExtractUserFromUriString(string strUri)
        {
            var p = strUri.Split('@');
            if (p.Length > 1)
            {
                strUri = p[0];
            }

            // Splitting into at most two parts keeps any further colons, so "sip:user:pw" yields
            // "user:pw".
            p = strUri.Split(new char[] { ':' }, 2);
            if (p.Length > 1)
            {
                strUri = p[1];
            }
            return strUri;
        }

        /// <summary>
        /// Removes a leading "sip:" or "sips:" scheme and everything from the first '@'. Example:
        /// "sips:100@pbx" becomes "100@pbx" and then "100". The match is case-sensitive, so "SIP:"
        /// is left in place.
        /// </summary>
        private static string CleanVoiceDestination(string destination)
        {
            if (destination.StartsWith("sip:"))
            {
                destination = destination.Substring(4);
            }
            if (destination.StartsWith("sips:"))
            {
                destination = destination.Substring(5);
            }
            int gip = -1;
            gip = destination.IndexOf("@");
            if (gip >= 0)
            {
                destination = destination.Substring(0, gip);
            }
            return destination;
        }

        /// <summary>
        /// Number of requests that fit into the configured maximum enqueue duration at this
        /// carrier's dialing delay. The duration is multiplied by 1000 before it is divided by the
        /// delay. Example: duration 30 and delay 250 give 30000 / 250 = 120; delay 40000 gives 0,
        /// which is raised to the minimum of 1.
        /// </summary>
        private int CarrierMaxQueueLength(Admin.Carrier c)
        {
            if (c.DialingDelay <= 0)
            {
                // A carrier without a delay is given no practical limit.
                return int.MaxValue;
            }
            return Math.Max(1, m_Settings.CarrierMaximumEnqueueDuration * 1000 / c.DialingDelay);
        }

        /// <summary>
        /// The pool only grows, never shrinks. Every carrier is then republished, not only the
        /// added one, using the same rule as the constructor.
        /// </summary>
        private void M_Admin_CarrierAddedEvent(Admin.Carrier added)
        {
            if (m_CapsDelayHelper.ThreadCount < m_Admin.Carriers.Length)
            {
                m_CapsDelayHelper.ThreadCount = m_Admin.Carriers.Length;
            }
            // Without a dispatcher there is nothing to publish the carriers to.
            if (m_DispatcherClient == null) return;
            foreach (var c in m_Admin.Carriers)
            {
                m_DispatcherClient.AddItem(DispatcherItemTypes.DeviceType, c.Id);
                if (m_Settings.DialRequestEnqueuedByCarriers && c.DialingDelay > 0)
                {
                    m_DispatcherClient.SetItemData(DispatcherItemTypes.DeviceType, c.Id, "@@MaxQueueLength", CarrierMaxQueueLength(c));
                }
            }
        }

        private void M_Admin_CarrierUpdatedEvent(Admin.Carrier oldValue, Admin.Carrier newValue)
        {
            // The old and new values are ignored. All carriers are refreshed, so a changed dialing
            // delay updates the published limit. Without a dispatcher there is nothing to publish to.
            if (m_DispatcherClient == null) return;
            foreach (var c in m_Admin.Carriers)
            {
                m_DispatcherClient.AddItem(DispatcherItemTypes.DeviceType, c.Id);
                if (m_Settings.DialRequestEnqueuedByCarriers && c.DialingDelay > 0)
                {
                    m_DispatcherClient.SetItemData(DispatcherItemTypes.DeviceType, c.Id, "@@MaxQueueLength", CarrierMaxQueueLength(c));
                }
            }
        }

        /// <summary>
        /// Answers synchronous queries that the SIP service device runs through the dispatcher. A
        /// null or empty string parameter, an unknown trigger, another source, or a call id with no
        /// conversation all return null.
        /// </summary>
        private object OnItemExecuted(DispatcherItemTypes sourceItem, string sourceId, string triggerId, object parameters)
        {
            if (sourceItem == DispatcherItemTypes.DeviceType && sourceId == WellKnown.Sip.ServiceId)
            {
                if (triggerId == "@@GetOutboundPrivateLines")
                {
                    string remote = parameters as string;
                    if (!string.IsNullOrEmpty(remote))
                    {
                        return m_Core.GetOutboundPrivateLines(remote);
                    }
                }
                else if (triggerId == "@@GetPrivateLines")
                {
                    string remote = parameters as string;
                    if (!string.IsNullOrEmpty(remote))
                    {
                        return m_Core.GetPrivateLines(remote);
                    }
                }
                else if (triggerId == Belnolia.DispatcherWellKnown.Service.WellKnown.Sip.Execute.GetContactId)
                {
                    string strCallId = parameters as string;

                    ICtiConversation conv = m_Core.GetConversationByCallId(strCallId);
                    if (conv != null)
                    {
                        // The contact id is read from the conversation's user data, not from the
                        // core.
                        return conv.GetUserData(ConversationExtraData.ContactId);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Popup requests are logged and always approved.
        /// </summary>
        public bool EvtPopupRequested(string requestor, string destination)
        {
            Monitoring.Log(string.Format("Popup requested to {0} from {1}", destination, requestor), "TortaVik");

            return true;
        }

        /// <summary>
        /// Always approves after logging; the conversation and requestor do not affect the result.
        /// </summary>
        public bool EvtPopupRequested(ICtiConversation conversation, ICtiParty requestor, string destination)
        {
            Monitoring.Log(string.Format("Popup requested to {0} in conversation {1}", destination, conversation), "TortaVik");
            bool output = true;

            return output;
        }

        #region Call Creation

        /// <summary>
        /// Plain make-call requests are logged and always approved.
        /// </summary>
        public bool EvtMakeCallRequested(string requestor, Destination destination)
        {
            Monitoring.Log(string.Format("Make call requested to {0} from {1}", destination, requestor), "TortaVik");
            return true;
        }

        /// <summary>
        /// Consultation request; returns true on every path. A call is placed only when the
        /// requestor already holds every other party. Otherwise the destination and requestor are
        /// stored in the conversation's user data and a hold is requested, and no call is placed
        /// from here.
        /// </summary>
        public bool EvtMakeCallRequested(ICtiConversation conversation, ICtiParty requestor, Destination destination)
        {
            Monitoring.Log(string.Format("Consultation requested to {0} in conversation {1}", destination.RawValue, conversation.Id), "TortaVik");

            if (requestor != null && destination != null)
            {
                if (conversation.IsHoldingEveryone(requestor))
                {
                    // An invalid destination only produces an agent warning; dispatcher errors
                    // while warning are ignored, and the request still reports true.
                    if (!m_Core.IsDestinationValid(destination.RawValue))
                    {
                        try
                        {
                            m_DispatcherClient.SetAgentWarning(requestor.Address, "Consultation failed: incorrect destination or lack of resource.");
                        }
                        catch { }
                        return true;
                    }

                    Admin.Carrier c = null;
                    // Tags the conversation with this server's id before the outbound call is
                    // queued.
                    conversation.Properties.Add("x-cr-acc", m_Settings.ServerId);

                    // Carrier choice: the default carrier (found by a fixed key) when the
                    // destination needs one, whose Code is also recorded under x-cr-prov;
                    // otherwise the explicitly named carrier; otherwise none.
                    if (destination == null || destination.CarrierNeeded)
                    {
                        c = m_Admin.GetCarrier("defaultcarrier++++++++++++++++++");
                        conversation.Properties.Add("x-cr-prov", c.Code);
                    }
                    else if (destination != null && !string.IsNullOrEmpty(destination.CarrierIdentifier))
                    {
                        c = m_Admin.GetCarrier(destination.CarrierIdentifier);
                    }

                    destination.ExternalLine = true;
                    // The call is queued on the per-carrier delay pool instead of being made here;
                    // it is flagged as a consultation only when the destination's role is
                    // Consultation.
                    EnqueueDelayedRequest(new DelayedConversationMakeCall(this, conversation, requestor, destination, destination.Role == PartyRole.Consultation, c, MakeCallQueued), true);
                }
                else
                {
                    conversation.SetUserData(ConversationExtraData.PendingConsultAddress, destination);
                    conversation.SetUserData(ConversationExtraData.PendingConsultRequestor, requestor);
                    conversation.Hold(requestor);
                }
            }
            return true;
        }


        /// <summary>
        /// Transfers share TransferRequested, called here with its final flag set to false.
        /// </summary>
        public bool EvtTransferRequested(ICtiConversation conversation, ICtiParty requestor, string destination)
        {
            return TransferRequested(conversation, requestor, destination, false);
        }
        #endregion
    }
}
