using System.Xml.Serialization;
using System.Xml.Schema;
using System.Text.RegularExpressions;

namespace ZalriRex.ApplicationServer
{
	/// <summary>
	/// Read-only server settings. Implementations supply the values and callers never write them
	/// back.
	/// </summary>
	public interface ICtiSettings
	{
        string ServerId { get; }
        string HttpServerRoot { get; }
		string DynamicAgentStationValidator { get; }
		/// <summary>
		/// Compiled rule that dynamic agent stations are checked against, next to the validator
		/// name above it.
		/// </summary>
		Regex DynamicAgentStationValidationRule { get; }
		/// <summary>
		/// These patterns sort call end reasons into outcomes such as busy, answering machine, no
		/// answer and congestion.
		/// </summary>
		Regex E1Down { get; }
		Regex Busy { get; }
		Regex AnsweringMachine { get; }
		Regex NoAnswer { get; }
		Regex Disturbed { get; }
		Regex Congestion { get; }
		bool RingbackResource { get; }
		/// <summary>
		/// When true, an end reason that matches none of the patterns above is treated as no
		/// answer.
		/// </summary>
		bool UnknownEndResaonIsNoAnswer { get; }
		string SiteId { get; }
		string AdminConnection { get; }
		string EventShippingType { get; }
		/// <summary>
		/// Timeouts and delays are plain ints with no unit in their type; only
		/// CarrierOverloadMinimumDelay is documented as milliseconds.
		/// </summary>
		int AgentConnectionTimeout { get; }
        int GenerateDummyRingbackDelay { get; }
		string InitialConnector { get; }
		string PreConnection { get; }
		int MainConnectionTimeout { get; }
		int MinimumConnectionTimeoutBeforeRing { get; }
		int AgentQueuesMaxWaitOverflow { get; }
		int InboundQueueMusicDelay { get; }
		int SendMonGroupDelay { get; }
		int MinimumRingDuration { get; }
		string RingTimeAmd { get; }
		int OutboundQueueMusicDelay { get; }
		/// <summary>
		/// These flags decide whether manual calls and targeted calls are handled in secure mode.
		/// </summary>
		bool SecureManualCalls { get; }
		bool SecureTargetedCalls { get; }
		/// <summary>
		/// Address on which registration server listens. Does not include <b>sip:</b> prefix.
		/// </summary>
		string RegistrationAddress { get; }
		string DefaultDoNewCallSuffix { get; }
		string OutboundOriginatorPattern { get; }
		bool ControlledRecording { get; }
		string RecordingFolderName { get; }
		/// <summary>
		/// Domain this components works for. All other components must have the same value of this property. Do not change this without reason.
		/// </summary>
		IDomain Domain { get; }
		string AgentSpecialHeader { get; }
		int Debug { get; }
		string ACDCallLabel { get; }
        bool AllowDirectCalls { get; }
        bool DequeueOnDistributedNullConversation { get; }
        bool DialRequestEnqueuedByCarriers { get; }
        /// <summary>
        /// Time (in milliseconds) to wait in-between to attempts to get line if we know immediately by other means (not by waiting) that we dont have lines free.
        /// </summary>
        int CarrierOverloadMinimumDelay { get; }

        /// <summary>
        /// Maximum enqueue duration time for carriers 
        /// </summary>
        int CarrierMaximumEnqueueDuration { get; }
        bool AllowInboundToAgentAccount { get;}
		/// <summary>
		/// Since 2.7.1 it can be done with hold disabling (on/off). When its on, direct call is paused after agent is added to it. Agent can unpause then.
		/// Do not use <c>false</c> in your production server.
		/// </summary>
		bool DirectCallsForcePause { get;}
		/// <summary>
		/// Decides whether a paused agent keeps the connection or has it dropped.
		/// </summary>
		bool DropConnectionOnPause { get; }
        bool StopRecordingOnExternalTransfer { get; }
        // anble agent ready after call delay
        int AutoReadyDelay { get; }
        // Enable audible feedback to consult agent if mtc unit is not used.
        // Agent is brough off hold when call with customer is terminated.
		bool ConsultationModelIsFull { get; }
		/// <summary>
		/// Together with ConsultedAgentAllowedStates and ConsultedAgentBecomesNotReady, this sets
		/// which agents can be consulted and what happens to them after the consultation.
		/// </summary>
		bool ConsultedAgentMustBeReady { get; }
		/// <summary>
		/// Optional separator: , or ;
		/// </summary>
		string ConsultedAgentAllowedStates { get; }
		bool ConsultedAgentBecomesNotReady { get; }
        /// <summary>
        /// Always map consulted agent to extension now, since we use real sip as well
        /// </summary>
        bool MapExtToAgtForBlind { get; }
        bool SipCallerIdentification { get; }
        string SipCallerIdentificationFormat { get; }

		/// <summary>
		/// Call will queue for a route if route is busy.
		/// </summary>
		bool TargetedCallsQueued { get; }

		/// <summary>
		/// All phone commands share this prefix; each command below is the text that follows it.
		/// </summary>
		string PhoneCommandsPrefix { get; }
		string PhoneCommandLogin { get; }
		string PhoneCommandLogout { get; }
		string PhoneCommandReady { get; }
		string PhoneCommandPause { get; }
		string PhoneCommandListen { get; }
		bool SendMonGroup { get; }

		/// <summary>
		/// Disconnect code sent to the caller when a queue overflows.
		/// </summary>
		int OverflowDisconnectCode { get; }
		
		/// <summary>
		/// When true, skills and languages are cleared when a call moves on to another queue, so
		/// the new queue routes it afresh.
		/// </summary>
		bool ResetSkillsOnQueueForward { get; }
		bool ResetLanguagesOnQueueForward { get; }
		string MonitorPrevious { get; }
		string MonitorWarn { get; }
		string MonitorNext { get; }
		string MonitorWaitNext { get; }
        bool BroadcastDTMFs { get; }
        bool QueueStatsOnImmediateOverflow { get; }
        /// <summary>
        /// When used to replace stat destination in calls originated by Belnolia (campaign, phone commands) numbering rules will not be completly ignored.
        /// It is a temporary solution, should eventually replace QueueStatsOnImmediateOverflow completly.
        /// </summary>
        bool NumberingRulesReplaceStatDestination { get; }
        string PostRecordedConversationCommand { get; }
    }
}
