using System.Text.RegularExpressions;
using ZalriRex.ApplicationServer;

namespace TortaVik.Tests
{
    /// <summary>
    /// The controller's settings as the SIP core hands them (052's SipServerSettings, read from
    /// sip.config): every member settable, the defaults of an empty domain element set by Defaults.
    /// </summary>
    public class ControllerSettings : ICtiSettings
    {
        public string ServerId { get; set; }
        public string HttpServerRoot { get; set; }
        public string DynamicAgentStationValidator { get; set; }
        public Regex DynamicAgentStationValidationRule { get; set; }
        public Regex E1Down { get; set; }
        public Regex Busy { get; set; }
        public Regex AnsweringMachine { get; set; }
        public Regex NoAnswer { get; set; }
        public Regex Disturbed { get; set; }
        public Regex Congestion { get; set; }
        public bool RingbackResource { get; set; }
        public bool UnknownEndResaonIsNoAnswer { get; set; }
        public string SiteId { get; set; }
        public string AdminConnection { get; set; }
        public string EventShippingType { get; set; }
        public int AgentConnectionTimeout { get; set; }
        public int GenerateDummyRingbackDelay { get; set; }
        public string InitialConnector { get; set; }
        public string PreConnection { get; set; }
        public int MainConnectionTimeout { get; set; }
        public int MinimumConnectionTimeoutBeforeRing { get; set; }
        public int AgentQueuesMaxWaitOverflow { get; set; }
        public int InboundQueueMusicDelay { get; set; }
        public int SendMonGroupDelay { get; set; }
        public int MinimumRingDuration { get; set; }
        public string RingTimeAmd { get; set; }
        public int OutboundQueueMusicDelay { get; set; }
        public bool SecureManualCalls { get; set; }
        public bool SecureTargetedCalls { get; set; }
        public string RegistrationAddress { get; set; }
        public string DefaultDoNewCallSuffix { get; set; }
        public string OutboundOriginatorPattern { get; set; }
        public bool ControlledRecording { get; set; }
        public string RecordingFolderName { get; set; }
        public IDomain Domain { get; set; }
        public string AgentSpecialHeader { get; set; }
        public int Debug { get; set; }
        public string ACDCallLabel { get; set; }
        public bool AllowDirectCalls { get; set; }
        public bool DequeueOnDistributedNullConversation { get; set; }
        public bool DialRequestEnqueuedByCarriers { get; set; }
        public int CarrierOverloadMinimumDelay { get; set; }
        public int CarrierMaximumEnqueueDuration { get; set; }
        public bool AllowInboundToAgentAccount { get; set; }
        public bool DirectCallsForcePause { get; set; }
        public bool DropConnectionOnPause { get; set; }
        public bool StopRecordingOnExternalTransfer { get; set; }
        public int AutoReadyDelay { get; set; }
        public bool ConsultationModelIsFull { get; set; }
        public bool ConsultedAgentMustBeReady { get; set; }
        public string ConsultedAgentAllowedStates { get; set; }
        public bool ConsultedAgentBecomesNotReady { get; set; }
        public bool MapExtToAgtForBlind { get; set; }
        public bool SipCallerIdentification { get; set; }
        public string SipCallerIdentificationFormat { get; set; }
        public bool TargetedCallsQueued { get; set; }
        public string PhoneCommandsPrefix { get; set; }
        public string PhoneCommandLogin { get; set; }
        public string PhoneCommandLogout { get; set; }
        public string PhoneCommandReady { get; set; }
        public string PhoneCommandPause { get; set; }
        public string PhoneCommandListen { get; set; }
        public bool SendMonGroup { get; set; }
        public int OverflowDisconnectCode { get; set; }
        public bool ResetSkillsOnQueueForward { get; set; }
        public bool ResetLanguagesOnQueueForward { get; set; }
        public string MonitorPrevious { get; set; }
        public string MonitorWarn { get; set; }
        public string MonitorNext { get; set; }
        public string MonitorWaitNext { get; set; }
        public bool BroadcastDTMFs { get; set; }
        public bool QueueStatsOnImmediateOverflow { get; set; }
        public bool NumberingRulesReplaceStatDestination { get; set; }
        public string PostRecordedConversationCommand { get; set; }
    }
}
