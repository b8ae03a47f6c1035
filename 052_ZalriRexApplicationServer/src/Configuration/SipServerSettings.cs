/*
 * Holds the settings of one SIP server domain, read from an XML element by Prepare and exposed to
 * the rest of the server as read-only properties. Prepare reads each attribute with a fallback
 * value and clears a cached Regex only when its pattern text changes. It then reconciles the
 * channel and credential lists by key: it marks every entry invalid, revalidates or adds those
 * named by child elements, and unloads and removes whatever is still invalid. The pattern
 * properties compile their Regex lazily and keep it until Prepare changes the pattern. Unload
 * releases the credential entries before the base class unloads.
 */
namespace ZalriRex.ApplicationServer.Configuration
{
	using System;
	using System.Collections;
	using System.Text.RegularExpressions;

	using System.Xml;

	public class SipServerSettings : BaseDomainSettings, ICtiSettings
	{
		/// <summary>
		/// Text read from the clearfailedreinvite attribute, "404" when absent; it is handed out as
		/// a string and not parsed here.
		/// </summary>
		string m_ClearFailedReinvite;
		int		m_Debug;
		/// <summary>
		/// Raw pattern texts for classifying call outcomes; each one is compiled on demand into the
		/// matching Regex field below.
		/// </summary>
		string	m_Busy;
		string	m_NoAnswer;
		string	m_Disturbed;
		string	m_AnsweringMachine;
		string	m_E1Down;
		string  m_Congestion;

		/// <summary>
		/// Validator name and rule for dynamic agent stations; the rule text is compiled lazily
		/// into the Regex field that follows.
		/// </summary>
		string m_DynamicAgentStationValidator;
		string m_DynamicAgentStationValidationRule;
		Regex m_DynamicAgentStationValidationRuleRegex;

		/// <summary>
		/// Regex caches for the outcome patterns. Null means "not compiled yet" or "no pattern", so
		/// a getter with an empty pattern rechecks the text on every read.
		/// </summary>
		Regex m_BusyRegex;
		Regex m_NoAnswerRegex;
		Regex m_DisturbedRegex;
		Regex m_AnsweringMachineRegex;
		Regex m_E1DownRegex;
		Regex m_CongestionRegex;

		/// <summary>
		/// Pattern texts that filter which requests get the INVITE, BYE and CANCEL delays; they are
		/// compiled lazily like the outcome patterns.
		/// </summary>
		string m_InviteDelayFilter;
		string m_ByeDelayFilter;
		string m_CancelDelayFilter;

		/// <summary>
		/// Compiled caches of the delay filters, reset to null by Prepare whenever the filter text
		/// changes.
		/// </summary>
		Regex m_InviteDelayFilterRegex;
		Regex m_ByeDelayFilterRegex;
		Regex m_CancelDelayFilterRegex;


		int m_CheckValidDialog;
		int m_MaxInactiveDialogDuration;
		int m_AgentQueuesMaxWaitOverflow;
		int m_DevicesCleanUpInterval;
		int m_DevicesUnusedTime;
		int m_T1;
		int m_T2;
		int m_T4;
		int m_TimerDValue;
		int m_PathMTU;
		int m_DtmfsLength;
		int m_InviteDelay;
		int m_ByeDelay;
		int m_CancelDelay;

		bool m_ConsultationModelIsFull;
		bool m_ConsultedAgentBecomesNotReady;
		bool m_ConsultedAgentMustBeReady;
		string m_ConsultedAgentAllowedStates;

		bool	m_DoNotCheckMaxChannels;
		bool	m_StickyResources;

		int		m_DefaultRegistrarExpiration;
		int		m_ForceRegistrarExpiration;
		int		m_RegistrarExpirationDeviation;
		int		m_MinRegistrarExpiration;

		int		m_DefaultSubscribeExpiration;
		int		m_MinSubscribeExpiration;

		int		m_TransportLayerSenderThreads;
		string m_ControllerType;
		bool m_RingbackResource;
		string m_AdminConnection;
		string m_EventShippingType;
		string	m_SiteId;
		string	m_DefaultDoNewCallSuffix;
		bool	m_SecureManualCalls;
		/// <summary>
		/// Filled from the securetargetedcalls attribute and exposed as SecureTargetedCalls, not
		/// under its own field name.
		/// </summary>
		bool	m_SecurePersonalCalls;
		bool	m_CacheCredentials;
		int		m_AgentConnectionTimeout;
		int		m_MainConnectionTimeout;
		int		m_MinimumConnectionTimeoutBeforeRing;
		int		m_OverflowDisconnectCode;
		int		m_SendMonGroupDelay;
		int     m_MinimumRingDuration;
		string  m_RingTimeAmd;
		/// <summary>
		/// Clamped to zero or more in Prepare, so a negative attribute value never reaches callers.
		/// </summary>
		int		m_InboundQueueMusicDelay;
		int		m_OutboundQueueMusicDelay;
		string	m_RegistrationAddress;
		string	m_PostRecordedConversationCommand;

		string	m_InitialConnector;
		string	m_PreConnection;

		int		m_RegistrationFrequency;
		/// <summary>
		/// True only when preferedtransfermethod is exactly "refer"; every other value, including a
		/// missing attribute, means false.
		/// </summary>
		bool	m_ReferIsPrefered;
		/// <summary>
		/// Comma-separated list of address prefixes that NeedContactReplacement tests a contact
		/// address against.
		/// </summary>
		string	m_ContactReplaceForNat;

		/// <summary>
		/// Channel settings, kept sorted after every add so that Prepare can find entries by key
		/// with BinarySearch.
		/// </summary>
		ArrayList		m_Channels = new ArrayList();
		/// <summary>
		/// Source of channel objects; Prepare asks it for each channel key and drops a listed
		/// channel once the container no longer knows the key.
		/// </summary>
		ChannelSettingsContainer	m_ChanContainer;
		bool				m_ControlledRecording;
		string				m_ResourcesConfig;
		string				m_Authentication;
		/// <summary>
		/// Credential settings per key, kept sorted for BinarySearch just like m_Channels.
		/// </summary>
		ArrayList			m_AuthenticationSettings = new ArrayList();
		int					m_NatMappingMode;
		bool				m_IgnorePublic;
		/// <summary>
		/// Comma- or semicolon-separated list of "address" or "address:port" entries used by
		/// IsTrusted.
		/// </summary>
		string				m_Trusted;
		string				m_AgentSpecialHeader;
		string				m_ACDCallLabel;
		bool				m_UseSimpleRefer;
		int					m_MaxPendingRetries;
		bool				m_AllowDirectCalls;
		bool				m_DequeueOnDistributedNullConversation;

		int m_CarrierOverloadMinimumDelay;
		int m_CarrierMaximumEnqueueDuration;
		bool m_DialRequestEnqueuedByCarriers;

		bool				m_AllowInboundToAgentAccount;
		bool				m_DirectCallsForcePause;
		bool				m_SendMonGroup;

		int m_MaxMonoPartyDuration;
		int m_AutoReadyDelay;

		string				m_HangupCauseCodeHeader;

		string m_PhoneCommandsPrefix;
		string m_PhoneCommandReady;
		string m_PhoneCommandPause;
		string m_PhoneCommandLogin;
		string m_PhoneCommandLogout;
		string m_PhoneCommandListen;
		string m_RingerSendOnlyAddress;

		int m_DisableAgentConversationReuse;
		/// <summary>
		/// First entry of the lowercased host attribute list, set in Prepare.
		/// </summary>
		string m_FredOutgoingHostName;
		int m_DynamicCostResetInterval;

		bool m_MapExtToAgtForBlind;
		bool m_InboundAffectAssociationId;
		/// <summary>
		/// Compiled eagerly in Prepare, unlike the other patterns; null when the attribute is
		/// empty.
		/// </summary>
		Regex m_HiddenAniPattern;

		bool m_SipCallerIdentification;
		string m_SipCallerIdentificationFormat;

		bool m_TargetedCallsQueued;

		string m_RecordingFolderName;
		string m_HttpServerRoot;

		string m_OutboundOriginatorPattern;

		bool m_ResourcesLoadBalanced;
		bool m_ResourcesLoadBalancingIncludeInbound;

		bool m_UnknownEndResaonIsNoAnswer;

		bool m_TraceMissingHangupCauseCodeHeader;
		bool m_AllowDynamicCost;

		bool m_ResetSkillsOnQueueForward;
		bool m_ResetLanguagesOnQueueForward;

		bool m_DropConnectionOnPause;
		bool m_StopRecordingOnExternalTransfer;

		int m_GenerateDummyRingbackDelay;

		string				m_MonitorPrevious;
		string				m_MonitorWarn;
		string				m_MonitorNext;
		string				m_MonitorWaitNext;
		bool				m_BroadcastDTMFs;

		bool m_QueueStatsOnImmediateOverflow;

		bool m_NumberingRulesReplaceStatDestination;

		bool m_RegisterDisabled;
		bool m_KeepStrictRegistrationBindings;
		
		/// <summary>
		/// The key goes to the base class and is later returned by ServerId; DomainType is fixed to
		/// "sip" for every instance.
		/// </summary>
		public SipServerSettings(string key, ChannelSettingsContainer channelscontainer)
			: base(key)
		{
			m_ChanContainer = channelscontainer;
			DomainType = "sip";
		}

		public string FredOutgoingHostName
		{
			get
			{
				return m_FredOutgoingHostName;
			}
		}

		public bool MapExtToAgtForBlind
		{
			get
			{
				return m_MapExtToAgtForBlind;
			}
		}

		public Regex HiddenAniPattern
		{
			get
			{
				return m_HiddenAniPattern;
			}
		}

		public bool InboundAffectAssociationId
		{
			get
			{
				return m_InboundAffectAssociationId;
			}
		}
		public bool UseSimpleRefer
		{
			get
			{
				return m_UseSimpleRefer;
			}
		}

		/// <summary>
		/// Lazily compiles m_E1Down on first read and returns the same Regex afterwards. With an
		/// empty pattern it returns null and checks again on the next read, and a pattern the Regex
		/// constructor rejects throws from this getter.
		/// </summary>
		public Regex E1Down
		{
			get
			{
				if (m_E1DownRegex != null)
					return m_E1DownRegex;
				if (string.IsNullOrEmpty(m_E1Down))
				{
					m_E1DownRegex = null;
				}
				else
				{
					m_E1DownRegex = new Regex(m_E1Down);
				}
				return m_E1DownRegex;
			}
		}
		/// <summary>
		/// Same lazy compile as E1Down; with the default text "^486$" a status text matches only
		/// when it is exactly 486.
		/// </summary>
		public Regex Busy
		{
			get
			{
				if (m_BusyRegex != null)
					return m_BusyRegex;
				if (string.IsNullOrEmpty(m_Busy))
				{
					m_BusyRegex = null;
				}
				else
				{
					m_BusyRegex = new Regex(m_Busy);
				}
				return m_BusyRegex;
			}
		}
		/// <summary>
		/// Lazy compile like E1Down; the default pattern is empty, so this returns null unless
		/// congestion is configured.
		/// </summary>
		public Regex Congestion
		{
			get
			{
				if (m_CongestionRegex != null)
					return m_CongestionRegex;
				if (string.IsNullOrEmpty(m_Congestion))
				{
					m_CongestionRegex = null;
				}
				else
				{
					m_CongestionRegex = new Regex(m_Congestion);
				}
				return m_CongestionRegex;
			}
		}
		/// <summary>
		/// Lazy compile like E1Down, built from the answeringmachine attribute or its default.
		/// </summary>
		public Regex AnsweringMachine
		{
			get
			{
				if (m_AnsweringMachineRegex != null)
					return m_AnsweringMachineRegex;
				if (string.IsNullOrEmpty(m_AnsweringMachine))
				{
					m_AnsweringMachineRegex = null;
				}
				else
				{
					m_AnsweringMachineRegex = new Regex(m_AnsweringMachine);
				}
				return m_AnsweringMachineRegex;
			}
		}
		/// <summary>
		/// Lazy compile like E1Down; the default "^487$|^603$" matches either of those two texts
		/// exactly and nothing longer.
		/// </summary>
		public Regex NoAnswer
		{
			get
			{
				if (m_NoAnswerRegex != null)
					return m_NoAnswerRegex;
				if (string.IsNullOrEmpty(m_NoAnswer))
				{
					m_NoAnswerRegex = null;
				}
				else
				{
					m_NoAnswerRegex = new Regex(m_NoAnswer);
				}
				return m_NoAnswerRegex;
			}
		}
		/// <summary>
		/// Lazy compile like E1Down; the default matches the exact text 404.
		/// </summary>
		public Regex Disturbed
		{
			get
			{
				if (m_DisturbedRegex != null)
					return m_DisturbedRegex;
				if (string.IsNullOrEmpty(m_Disturbed))
				{
					m_DisturbedRegex = null;
				}
				else
				{
					m_DisturbedRegex = new Regex(m_Disturbed);
				}
				return m_DisturbedRegex;
			}
		}
		/// <summary>
		/// Lazily compiled from dynamicagentstationvalidationrule; null when no rule is set, which
		/// leaves callers to decide what an absent rule means.
		/// </summary>
		public Regex DynamicAgentStationValidationRule
		{
			get
			{
				if (m_DynamicAgentStationValidationRuleRegex != null)
					return m_DynamicAgentStationValidationRuleRegex;

				if (string.IsNullOrEmpty(m_DynamicAgentStationValidationRule))
					m_DynamicAgentStationValidationRuleRegex = null;
				else
					m_DynamicAgentStationValidationRuleRegex = new Regex(m_DynamicAgentStationValidationRule); 
						
				return m_DynamicAgentStationValidationRuleRegex;
			}
		}
		public string DynamicAgentStationValidator
		{
			get
			{
				return m_DynamicAgentStationValidator;
			}
		}

		/// <summary>
		/// Lazy compile of the INVITE delay filter; null when no filter text is configured.
		/// </summary>
		public Regex InviteDelayFilter
		{
			get
			{
				if (m_InviteDelayFilterRegex != null)
					return m_InviteDelayFilterRegex;
				if (string.IsNullOrEmpty(m_InviteDelayFilter))
				{
					m_InviteDelayFilterRegex = null;
				}
				else
				{
					m_InviteDelayFilterRegex = new Regex(m_InviteDelayFilter);
				}
				return m_InviteDelayFilterRegex;
			}
		}

		/// <summary>
		/// Lazy compile of the BYE delay filter, following the same rules as InviteDelayFilter.
		/// </summary>
		public Regex ByeDelayFilter
		{
			get
			{
				if (m_ByeDelayFilterRegex != null)
					return m_ByeDelayFilterRegex;
				if (string.IsNullOrEmpty(m_ByeDelayFilter))
				{
					m_ByeDelayFilterRegex = null;
				}
				else
				{
					m_ByeDelayFilterRegex = new Regex(m_ByeDelayFilter);
				}
				return m_ByeDelayFilterRegex;
			}
		}

		/// <summary>
		/// Lazy compile of the CANCEL delay filter, following the same rules as InviteDelayFilter.
		/// </summary>
		public Regex CancelDelayFilter
		{
			get
			{
				if (m_CancelDelayFilterRegex != null)
					return m_CancelDelayFilterRegex;
				if (string.IsNullOrEmpty(m_CancelDelayFilter))
				{
					m_CancelDelayFilterRegex = null;
				}
				else
				{
					m_CancelDelayFilterRegex = new Regex(m_CancelDelayFilter);
				}
				return m_CancelDelayFilterRegex;
			}
		}

		public bool UnknownEndResaonIsNoAnswer
		{
			get
			{
				return m_UnknownEndResaonIsNoAnswer;
			}
		}
		public int Debug
		{
			get
			{
				return m_Debug;
			}
		}

		/// <summary>
		/// Defaults to -1 in Prepare when the pathmtu attribute is absent.
		/// </summary>
		public int	PathMTU
		{
			get 
			{
				return m_PathMTU;
			}
		}

		public int	MaxInactiveDialogDuration
		{
			get 
			{
				return m_MaxInactiveDialogDuration;
			}
		}

		public int	AgentQueuesMaxWaitOverflow
		{
			get 
			{
				return m_AgentQueuesMaxWaitOverflow;
			}
		}

		/// <summary>
		/// Exposes m_CheckValidDialog, read from the validdialogcheck attribute with a default of
		/// 60.
		/// </summary>
		public int	ValidDialogCheck
		{
			get 
			{
				return m_CheckValidDialog;
			}
		}

		public int DynamicCostResetInterval
		{
			get
			{
				return m_DynamicCostResetInterval;
			}
		}

		public int DevicesCleanUpInterval
		{
			get
			{
				return m_DevicesCleanUpInterval;
			}
		}

		public int DevicesUnusedTime
		{
			get
			{
				return m_DevicesUnusedTime;
			}
		}

		public bool AllowDynamicCost
		{
			get
			{
				return m_AllowDynamicCost;
			}
		}

		public bool ConsultationModelIsFull
		{
			get 
			{
				return m_ConsultationModelIsFull;
			}
		}

		public bool ConsultedAgentBecomesNotReady
		{
			get 
			{
				return m_ConsultedAgentBecomesNotReady;
			}
		}

		public bool ConsultedAgentMustBeReady
		{
			get 
			{
				return m_ConsultedAgentMustBeReady;
			}
		}

		public string ConsultedAgentAllowedStates
		{
			get 
			{
				return m_ConsultedAgentAllowedStates;
			}
		}

		public int InviteDelay
		{
			get 
			{
				return m_InviteDelay;
			}
		}

		public int CancelDelay
		{
			get 
			{
				return m_CancelDelay;
			}
		}

		public int ByeDelay
		{
			get 
			{
				return m_ByeDelay;
			}
		}

		public bool	DoNotCheckMaxChannels
		{
			get
			{
				return m_DoNotCheckMaxChannels;
			}
		}

		public bool	StickyResources
		{
			get
			{
				return m_StickyResources;
			}
		}

		public bool DropConnectionOnPause
		{
			get
			{
				return m_DropConnectionOnPause;
			}
		}
		public bool StopRecordingOnExternalTransfer
		{
			get
			{
				return m_StopRecordingOnExternalTransfer;
			}
		}
		/// <summary>
		/// Timer values default to 500, 4000, 5000 and 32000 for T1, T2, T4 and Timer D when
		/// Prepare finds no attribute.
		/// </summary>
		public int  T1
		{
			get
			{
				return m_T1;
			}
		}

		public int  T2
		{
			get
			{
				return m_T2;
			}
		}

		public int  T4
		{
			get
			{
				return m_T4;
			}
		}

		public int  TimerDValue
		{
			get
			{
				return m_TimerDValue;
			}
		}

		public int  DtmfsLength
		{
			get
			{
				return m_DtmfsLength;
			}
		}

		public bool RegisterDisabled
		{
			get
			{
				return m_RegisterDisabled;
			}
		}

		public bool KeepStrictRegistrationBindings
		{
			get
			{
				return m_KeepStrictRegistrationBindings;
			}
		}

		public int	DefaultRegistrarExpiration
		{
			get
			{
				return m_DefaultRegistrarExpiration;
			}
		}
		/// <summary>
		/// Defaults to -1 when the forceregistrarexpiration attribute is absent.
		/// </summary>
		public int	ForceRegistrarExpiration
		{
			get
			{
				return m_ForceRegistrarExpiration;
			}
		}
		public int	RegistrarExpirationDeviation
		{
			get
			{
				return m_RegistrarExpirationDeviation;
			}
		}
		public int	MinRegistrarExpiration
		{
			get
			{
				return m_MinRegistrarExpiration;
			}
		}

		public int	DefaultSubscribeExpiration
		{
			get
			{
				return m_DefaultSubscribeExpiration;
			}
		}

		public int	MinSubscribeExpiration
		{
			get
			{
				return m_MinSubscribeExpiration;
			}
		}

		public int	TransportLayerSenderThreads 
		{
			get
			{
				return m_TransportLayerSenderThreads;
			}
		}
		/// <summary>
		/// Virtual, so a derived settings class can supply its own controller type instead of the
		/// configured text.
		/// </summary>
		public virtual string ControllerType
		{
			get
			{
				return m_ControllerType;
			}
		}
		public bool RingbackResource
		{
			get
			{
				return m_RingbackResource;
			}
		}
		public string AdminConnection
		{
			get
			{
				return m_AdminConnection;
			}
		}
		public string EventShippingType
		{
			get
			{
				return m_EventShippingType;
			}
		}
		/// <summary>
		/// Returns the key given to the constructor, so the server id and the settings key are
		/// always the same value.
		/// </summary>
		public string ServerId
		{
			get
			{
				return Key;
			}
		}
		public string SiteId
		{
			get
			{
				return m_SiteId;
			}
		}
		public string DefaultDoNewCallSuffix
		{
			get
			{
				return m_DefaultDoNewCallSuffix;
			}
		}
		public string InitialConnector
		{
			get
			{
				return m_InitialConnector;
			}
		}
		public string PreConnection
		{
			get
			{
				return m_PreConnection;
			}
		}

		public int AgentConnectionTimeout
		{
			get
			{
				return m_AgentConnectionTimeout;
			}
		}

		public int GenerateDummyRingbackDelay
		{
			get
			{
				return m_GenerateDummyRingbackDelay;
			}
		}

		public int MainConnectionTimeout
		{
			get
			{
				return m_MainConnectionTimeout;
			}
		}
		public int MinimumConnectionTimeoutBeforeRing
		{
			get
			{
				return m_MinimumConnectionTimeoutBeforeRing;
			}
		}
		public int SendMonGroupDelay
		{
			get
			{
				return m_SendMonGroupDelay;
			}
		}
		public int MinimumRingDuration
		{
			get
			{
				return m_MinimumRingDuration;
			}
		}
		public string RingTimeAmd
		{
			get
			{
				return m_RingTimeAmd;
			}
		}
		public int InboundQueueMusicDelay
		{
			get
			{
				return m_InboundQueueMusicDelay;
			}
		}
		public int OverflowDisconnectCode
		{
			get
			{
				return m_OverflowDisconnectCode;
			}
		}
		public int OutboundQueueMusicDelay
		{
			get
			{
				return m_OutboundQueueMusicDelay;
			}
		}
		public bool SecureManualCalls
		{
			get
			{
				return m_SecureManualCalls;
			}
		}
		/// <summary>
		/// Backed by m_SecurePersonalCalls and read from the securetargetedcalls attribute, which
		/// defaults to true.
		/// </summary>
		public bool SecureTargetedCalls
		{
			get
			{
				return m_SecurePersonalCalls;
			}
		}
		public bool CacheCredentials
		{
			get
			{
				return m_CacheCredentials;
			}
		}
		public string HangupCauseCodeHeader
		{
			get 
			{ 
				return m_HangupCauseCodeHeader; 
			}
		}
		public bool TraceMissingHangupCauseCodeHeader
		{
			get
			{
				return m_TraceMissingHangupCauseCodeHeader;
			}
		}
		public string RegistrationAddress
		{
			get 
			{ 
				return m_RegistrationAddress; 
			}
		}
		public string PostRecordedConversationCommand
		{
			get
			{
				return m_PostRecordedConversationCommand; 
			}
		}
		public int RegistrationFrequency
		{
			get 
			{ 
				return m_RegistrationFrequency; 
			}
		}
		public bool ReferIsPrefered
		{
			get
			{
				return m_ReferIsPrefered; 
			}
		}
		public string ContactReplaceForNat
		{
			get
			{
				return m_ContactReplaceForNat;
			}
		}
		public bool ControlledRecording
		{
			get
			{
				return m_ControlledRecording;
			}
		}
		public bool NeedContactReplacement(string contactAddress)
		{
			if (string.IsNullOrEmpty(m_ContactReplaceForNat))
				return false;
			// RemoveEmptyEntries drops the blanks left by doubled or trailing commas, so an empty
			// prefix never matches every address.
			string[] parts = m_ContactReplaceForNat.Split(new string[]{","}, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < parts.Length; ++i)
			{
				if (contactAddress.StartsWith(parts[i]))
					return true;
			}
			return false;
		}
		/// <summary>
		/// ToArray builds a new typed array on each read, so callers may change the array without
		/// touching the internal list, though the entries themselves are shared.
		/// </summary>
		public SipAuthenticationSettings[]		AuthenticationSettings
		{
			get
			{
				return m_AuthenticationSettings.ToArray(typeof(SipAuthenticationSettings)) as SipAuthenticationSettings[];
			}
		}
		/// <summary>
		/// Returns a fresh array copy of the channel list on each read; IsSentBy and GetChannel
		/// take one copy and loop over it.
		/// </summary>
		public ChannelSettings[]		Channels
		{
			get
			{
				return m_Channels.ToArray(typeof(ChannelSettings)) as ChannelSettings[];
			}
		}
		/// <summary>
		/// Checks whether a sent-by value names one of this server's channels. IgnorePublic selects
		/// the private or the public side of each channel.
		/// </summary>
		public bool IsSentBy(string sentBy)
		{
			ChannelSettings[] channels = Channels;

			// A match is either the channel's full sent-by text or its bare address when the port
			// is 5060. A channel on port 5070 therefore matches only through its sent-by text,
			// because a bare address implies the default port.
			if (IgnorePublic)
			{
				for (int i = 0; i < channels.Length; ++i)
					if (channels[i].PrivateSentBy == sentBy 
					||
						(channels[i].PrivateAddress.ToString() == sentBy
						 &&
						 channels[i].PrivatePort == 5060
						)
					)
						return true;

			}
			else
			{
				// Public side of the same test, used when IgnorePublic is false.
				for (int i = 0; i < channels.Length; ++i)
					if (channels[i].PublicSentBy == sentBy 
					||
						(channels[i].PublicAddress.ToString() == sentBy
						&&
						channels[i].PublicPort == 5060
						)
					)
						return true;
			}
			return false;
		}

		public string		Authentication
		{
			get
			{
				return m_Authentication;
			}
		}

		public int			NatMappingMode
		{
			get
			{
				return m_NatMappingMode;
			}
		}

		public string		Trusted
		{
			get
			{
				return m_Trusted;
			}
		}

		public string       AgentSpecialHeader
		{
			get
			{
				return m_AgentSpecialHeader;
			}
		}

		public string		ACDCallLabel
		{
			get
			{
				return m_ACDCallLabel;
			}
		}

		public int MaxPendingRetries
		{
			get
			{
				return m_MaxPendingRetries;
			}
		}

		public int CarrierOverloadMinimumDelay
		{
			get
			{
				return m_CarrierOverloadMinimumDelay;
			}
		}

		public int CarrierMaximumEnqueueDuration
		{
			get
			{
				return m_CarrierMaximumEnqueueDuration;
			}
		}

		public bool DialRequestEnqueuedByCarriers
		{
			get
			{
				return m_DialRequestEnqueuedByCarriers;
			}
		}

		public bool AllowDirectCalls
		{
			get
			{
				return m_AllowDirectCalls;
			}
		}

		public bool DequeueOnDistributedNullConversation
		{
			get
			{
				return m_DequeueOnDistributedNullConversation;
			}
		}

		public bool AllowInboundToAgentAccount
		{
			get
			{
				return m_AllowInboundToAgentAccount;
			}
		}

		public bool DirectCallsForcePause
		{
			get
			{
				return m_DirectCallsForcePause;
			}
		}

		public bool SendMonGroup
		{
			get
			{
				return m_SendMonGroup;
			}
		}

		public bool ResourcesLoadBalanced
		{
			get 
			{
				return m_ResourcesLoadBalanced; 
			}
		}

		public bool ResourcesLoadBalancingIncludeInbound
		{
			get 
			{ 
				return m_ResourcesLoadBalancingIncludeInbound; 
			}
		}

		public int MaxMonoPartyDuration
		{
			get
			{
				return m_MaxMonoPartyDuration;
			}
		}

		public int AutoReadyDelay
		{
			get
			{
				return m_AutoReadyDelay;
			}
		}

		public string PhoneCommandsPrefix
		{
			get
			{
				return m_PhoneCommandsPrefix;
			}
		}

		public string PhoneCommandReady
		{
			get
			{
				return m_PhoneCommandReady;
			}
		}

		public string PhoneCommandPause
		{
			get
			{
				return m_PhoneCommandPause;
			}
		}

		public string PhoneCommandLogin
		{
			get
			{
				return m_PhoneCommandLogin;
			}
		}

		public string PhoneCommandLogout
		{
			get
			{
				return m_PhoneCommandLogout;
			}
		}

		public string PhoneCommandListen
		{
			get
			{
				return m_PhoneCommandListen;
			}
		}

		public string RingerSendOnlyAddress
		{
			get
			{
				return m_RingerSendOnlyAddress;
			}
		}

		public int DisableAgentConversationReuse
		{
			get
			{
				return m_DisableAgentConversationReuse;
			}
		}

		public string ClearFailedReinvite
		{
			get
			{
				return m_ClearFailedReinvite;
			}
		}

		public bool SipCallerIdentification
		{
			get
			{
				return m_SipCallerIdentification;
			}
		}

		public string SipCallerIdentificationFormat
		{
			get
			{
				return m_SipCallerIdentificationFormat;
			}
		}

		public bool TargetedCallsQueued 
		{
			get
			{
				return m_TargetedCallsQueued;
			}
		}

		public string RecordingFolderName
		{
			get
			{
				return m_RecordingFolderName;

			}
		}

		public string HttpServerRoot
		{
			get
			{
				return m_HttpServerRoot; 
			}
		}

		public string OutboundOriginatorPattern
		{
			get
			{ 
				return m_OutboundOriginatorPattern; 
			}
		}

		public bool ResetSkillsOnQueueForward
		{
			get
			{
				return m_ResetSkillsOnQueueForward;
			}
		}
		public bool ResetLanguagesOnQueueForward
		{
			get
			{
				return m_ResetLanguagesOnQueueForward;
			}
		}

		public string		MonitorPrevious
		{
			get 
			{
				return m_MonitorPrevious;
			}
		}

		public string		MonitorWarn
		{
			get 
			{
				return m_MonitorWarn;
			}
		}

		public string		MonitorNext
		{
			get 
			{
				return m_MonitorNext;
			}
		}

		public string		MonitorWaitNext
		{
			get 
			{
				return m_MonitorWaitNext;
			}
		}

		public bool			BroadcastDTMFs
		{
			get
			{
				return m_BroadcastDTMFs;
			}
		}

		public bool QueueStatsOnImmediateOverflow
		{
			get
			{
				return m_QueueStatsOnImmediateOverflow;
			}
		}

		public bool NumberingRulesReplaceStatDestination
		{
			get 
			{ 
				return m_NumberingRulesReplaceStatDestination; 
			}
		}

		/// <summary>
		/// Linear search over a copy of the channel list by exact key; returns null when no channel
		/// has that key.
		/// </summary>
		public ChannelSettings GetChannel(string channelkey)
		{
			ChannelSettings[] channels = Channels;

			for (int i = 0; i < channels.Length; ++i)
				if (channels[i].Key == channelkey)
					return channels[i];
			return null;
		}
		public bool IgnorePublic
		{
			get
			{
				return m_IgnorePublic;
			}
		}
		public string ResourcesConfig
		{
			get
			{
				return m_ResourcesConfig; 
			}
		}

		/// <summary>
		/// Returns true when the endpoint matches any entry of the trusted list; a null endpoint
		/// returns false.
		/// </summary>
		public bool IsTrusted(System.Net.IPEndPoint ipep)
		{
			if (ipep != null)
			{
			// Entries may be separated by commas or semicolons. For example, "A:5060;B" trusts
			// address A only on port 5060 and address B on any port.
			foreach (string ipt in m_Trusted.Split(',', ';'))
			{
				string[] splits = ipt.Split(':');
				// An "address:port" entry needs both the address text and a parsable, equal port;
				// an unparsable port makes that entry fail rather than throw.
				if (splits.Length == 2)
				{
					int port;
					if (ipep.Address.ToString().Equals(splits[0])
						&& int.TryParse(splits[1], out port)
						&& port == ipep.Port
					)
					{
						return true;
					}
				}
				else if (splits.Length != 0)
				{
					// An entry without a port trusts every port of that address; an empty entry
					// compares against "" and never matches a real address.
					if (ipep.Address.ToString().Equals(splits[0]))
					{
						return true;
					}
				}
			}
			}
			return false;
		}

		/// <summary>
		/// Loads or reloads every setting from the element. Because it keeps and reconciles
		/// existing channel and credential objects, it can run again on an already loaded instance.
		/// </summary>
		internal override void Prepare(XmlNode xmlNode)
		{
			base.Prepare(xmlNode);

			// The server type comes from servertype, or from type when servertype is missing or
			// empty; it is used near the end of Prepare to resolve InstanceType.
			string serverType = ConfigurationHandler.AttributeValue(xmlNode, "servertype", string.Empty);

			if(string.IsNullOrEmpty(serverType))
				serverType =  ConfigurationHandler.AttributeValue(xmlNode, "type", string.Empty);
			
			// Each call passes a fallback value whose type also selects the AttributeValue
			// overload, so the field type and the fallback type must agree.
			this.m_ClearFailedReinvite = ConfigurationHandler.AttributeValue(xmlNode, "clearfailedreinvite", "404");
			AutoLoad = ConfigurationHandler.AttributeValue(xmlNode, "autoload", true);
			m_DynamicCostResetInterval = ConfigurationHandler.AttributeValue(xmlNode, "dynamiccostresetinterval", 3600);
			
			m_ConsultationModelIsFull = ConfigurationHandler.AttributeValue(xmlNode, "consultationmodelisfull", false);
			m_ConsultedAgentBecomesNotReady = ConfigurationHandler.AttributeValue(xmlNode, "consultedagentbecomesnotready", false);
			m_ConsultedAgentMustBeReady = ConfigurationHandler.AttributeValue(xmlNode, "consultedagentmustbeready", false);
			m_ConsultedAgentAllowedStates = ConfigurationHandler.AttributeValue(xmlNode, "consultedagentallowedstates", string.Empty);
			m_DynamicAgentStationValidator = ConfigurationHandler.AttributeValue(xmlNode, "dynamicagentstationvalidator", "ZalriRex.SipServer.DefaultAgentStationValidator, CRSipServer");
            m_UseSimpleRefer = ConfigurationHandler.AttributeValue(xmlNode, "usesimplerefer", true);
			m_DisableAgentConversationReuse = ConfigurationHandler.AttributeValue(xmlNode, "disableagentconversationreuse", 1);

			m_AllowDirectCalls = ConfigurationHandler.AttributeValue(xmlNode, "allowdirectcalls", true);
			m_DequeueOnDistributedNullConversation = ConfigurationHandler.AttributeValue(xmlNode, "dequeueondistributednullconversation", true);
			m_DialRequestEnqueuedByCarriers = ConfigurationHandler.AttributeValue(xmlNode, "dialrequestenqueuedbycarriers", true);
			m_CarrierOverloadMinimumDelay = ConfigurationHandler.AttributeValue(xmlNode, "carrieroverloadminimumdelay", 30);
			m_CarrierMaximumEnqueueDuration = ConfigurationHandler.AttributeValue(xmlNode, "carrierMaximumEnqueueDuration", 5);
			m_AllowInboundToAgentAccount = ConfigurationHandler.AttributeValue(xmlNode, "allowinboundToagentaccount", false);
			m_DirectCallsForcePause = ConfigurationHandler.AttributeValue(xmlNode, "directcallsforcepause", false);
			m_SendMonGroup = ConfigurationHandler.AttributeValue(xmlNode, "sendmongroup", true);
			m_DropConnectionOnPause = ConfigurationHandler.AttributeValue(xmlNode, "dropconnectiononpause", false);
			m_StopRecordingOnExternalTransfer = ConfigurationHandler.AttributeValue(xmlNode, "stoprecordingonexternaltransfer", false);
			m_ResetSkillsOnQueueForward = ConfigurationHandler.AttributeValue(xmlNode, "resetskillsonqueueforward", false);
			m_ResetLanguagesOnQueueForward = ConfigurationHandler.AttributeValue(xmlNode, "resetlanguagesonqueueforward", false);

			m_MonitorPrevious = ConfigurationHandler.AttributeValue(xmlNode, "monitorprevious", "*");
			m_MonitorWarn = ConfigurationHandler.AttributeValue(xmlNode, "monitorwarn", "0");
			m_MonitorNext = ConfigurationHandler.AttributeValue(xmlNode, "monitornext", "#");
			m_MonitorWaitNext = ConfigurationHandler.AttributeValue(xmlNode, "monitorwaitnext", "8");
			m_BroadcastDTMFs = ConfigurationHandler.AttributeValue(xmlNode, "broadcastdtmfs", false);
			m_TraceMissingHangupCauseCodeHeader = ConfigurationHandler.AttributeValue(xmlNode, "tracemissinghangupcausecodeheader", false);

			m_ResourcesLoadBalanced = ConfigurationHandler.AttributeValue(xmlNode, "resourcesloadbalanced", false);
			m_ResourcesLoadBalancingIncludeInbound = ConfigurationHandler.AttributeValue(xmlNode, "resourcesloadbalancingincludesinbound", false);
			m_DoNotCheckMaxChannels = ConfigurationHandler.AttributeValue(xmlNode, "donotcheckmaxchannels", false);
			m_StickyResources = ConfigurationHandler.AttributeValue(xmlNode, "stickyresources", false);
			m_AllowDynamicCost = ConfigurationHandler.AttributeValue(xmlNode, "allowdynamiccost", true);
			m_QueueStatsOnImmediateOverflow = ConfigurationHandler.AttributeValue(xmlNode, "queuestatsonimmediateoverflow", false);
			m_NumberingRulesReplaceStatDestination = ConfigurationHandler.AttributeValue(xmlNode, "numberingrulesreplacestatdestination", true);

			// Filter texts are read into locals first so they can be compared with the current
			// values before any cache is touched.
			string inviteDelayFilter = ConfigurationHandler.AttributeValue(xmlNode, "invitedelayfilter", string.Empty);
			string byeDelayFilter = ConfigurationHandler.AttributeValue(xmlNode, "byedelayfilter", string.Empty);
			string cancelDelayFilter = ConfigurationHandler.AttributeValue(xmlNode, "canceldelayfilter", string.Empty);

			// On the first Prepare the stored text is null, so Equals returns false and the text
			// is stored. On later calls an unchanged text keeps the compiled Regex, and a changed
			// one clears it so the getter recompiles.
			if (!inviteDelayFilter.Equals(this.m_InviteDelayFilter))
			{
				m_InviteDelayFilter = inviteDelayFilter;
				this.m_InviteDelayFilterRegex = null;
			}


			if (!cancelDelayFilter.Equals(this.m_CancelDelayFilter))
			{
				m_CancelDelayFilter = cancelDelayFilter;
				this.m_CancelDelayFilterRegex = null;
			}

			if (!byeDelayFilter.Equals(this.m_ByeDelayFilter))
			{
				m_ByeDelayFilter = byeDelayFilter;
				this.m_ByeDelayFilterRegex = null;
			}
			// Outcome pattern texts with their fallbacks; only busy, noanswer, answeringmachine
			// and disturbed have non-empty defaults.
			string e1Down = ConfigurationHandler.AttributeValue(xmlNode, "e1down", string.Empty);
			string busy = ConfigurationHandler.AttributeValue(xmlNode, "busy", "^486$");
			string noanswer = ConfigurationHandler.AttributeValue(xmlNode, "noanswer", "^487$|^603$");
			string answeringMachine = ConfigurationHandler.AttributeValue(xmlNode, "answeringmachine", "^987$");
			string disturb = ConfigurationHandler.AttributeValue(xmlNode, "disturbed", "^404$");
			string congestion = ConfigurationHandler.AttributeValue(xmlNode, "congestion", string.Empty);
			string dynamicAgentStationValidationRule = ConfigurationHandler.AttributeValue(xmlNode, "dynamicagentstationvalidationrule", string.Empty);

			// Each outcome pattern follows the same rule as the delay filters: store the new text
			// and drop the cached Regex only when the text differs.
			if (!e1Down.Equals(this.m_E1Down))
			{
				m_E1Down = e1Down;
				this.m_E1DownRegex = null;
			}

			if (!busy.Equals(this.m_Busy))
			{
				m_Busy = busy;
				this.m_BusyRegex = null;
			}
			if (!noanswer.Equals(this.m_NoAnswer))
			{
				m_NoAnswer = noanswer;
				this.m_NoAnswerRegex = null;
			}
			if (!answeringMachine.Equals(this.m_AnsweringMachine))
			{
				m_AnsweringMachine = answeringMachine;
				this.m_AnsweringMachineRegex = null;
			}
			if (!disturb.Equals(this.m_Disturbed))
			{
				m_Disturbed = disturb;
				this.m_DisturbedRegex = null;
			}
			if (!congestion.Equals(this.m_Congestion))
			{
				m_Congestion = congestion;
				this.m_CongestionRegex = null;
			}
			// The station validation rule follows the same change-detection rule, so its compiled
			// Regex survives a reload that leaves it unchanged.
			if (!dynamicAgentStationValidationRule.Equals(this.m_DynamicAgentStationValidationRule))
			{
				m_DynamicAgentStationValidationRule = dynamicAgentStationValidationRule;
				this.m_DynamicAgentStationValidationRuleRegex = null;
			}

			this.m_HangupCauseCodeHeader = ConfigurationHandler.AttributeValue(xmlNode, "hangupcausecodeheader", string.Empty);
			m_InitialConnector = ConfigurationHandler.AttributeValue(xmlNode, "initialconnector", string.Empty);
			m_PreConnection = ConfigurationHandler.AttributeValue(xmlNode, "preconnection", string.Empty);
			m_HttpServerRoot = ConfigurationHandler.AttributeValue(xmlNode, "httpserverroot", string.Empty);
			m_MaxPendingRetries = ConfigurationHandler.AttributeValue(xmlNode, "maxpendingretries", 10);
			m_MaxMonoPartyDuration = ConfigurationHandler.AttributeValue(xmlNode, "maxmonopartyduration", 0);

			m_Debug = ConfigurationHandler.AttributeValue(xmlNode, "debug", 1);
			m_PathMTU = ConfigurationHandler.AttributeValue(xmlNode, "pathmtu", -1);
			m_CheckValidDialog = ConfigurationHandler.AttributeValue(xmlNode, "validdialogcheck", 60);
			m_MaxInactiveDialogDuration = ConfigurationHandler.AttributeValue(xmlNode, "maxinactivedialogduration", 120);
			m_AgentQueuesMaxWaitOverflow = ConfigurationHandler.AttributeValue(xmlNode, "agentqueuesmaxwaitoverflow", -1);
			m_DevicesCleanUpInterval = ConfigurationHandler.AttributeValue(xmlNode, "devicescleanupinterval", 600);
			m_DevicesUnusedTime = ConfigurationHandler.AttributeValue(xmlNode, "devicesunusedtime", 3600);
			m_InviteDelay = ConfigurationHandler.AttributeValue(xmlNode, "invitedelay", 0);
			m_CancelDelay = ConfigurationHandler.AttributeValue(xmlNode, "canceldelay", 0);
			m_ByeDelay = ConfigurationHandler.AttributeValue(xmlNode, "byedelay", 0);
			m_T1 = ConfigurationHandler.AttributeValue(xmlNode, "t1", 500);
			m_T2 = ConfigurationHandler.AttributeValue(xmlNode, "t2", 4000);
			m_T4 = ConfigurationHandler.AttributeValue(xmlNode, "t4", 5000);
			m_TimerDValue = ConfigurationHandler.AttributeValue(xmlNode, "timerd", 32000);
			m_DtmfsLength = ConfigurationHandler.AttributeValue(xmlNode, "dtmfslength", 500);
			m_DefaultRegistrarExpiration = ConfigurationHandler.AttributeValue(xmlNode, "defaultregistrarexpiration", 600);
			m_RegisterDisabled = ConfigurationHandler.AttributeValue(xmlNode, "registerDisabled", false);
			m_KeepStrictRegistrationBindings = ConfigurationHandler.AttributeValue(xmlNode, "keepstrictregistrationbindings", false);
			m_ForceRegistrarExpiration = ConfigurationHandler.AttributeValue(xmlNode, "forceregistrarexpiration", -1);
			m_RegistrarExpirationDeviation = ConfigurationHandler.AttributeValue(xmlNode, "registrarexpirationdeviation", 0);
			m_MinRegistrarExpiration = ConfigurationHandler.AttributeValue(xmlNode, "minregistrarexpiration", 10);
			m_DefaultSubscribeExpiration = ConfigurationHandler.AttributeValue(xmlNode, "defaultsubscribeexpiration", 600);
			m_MinSubscribeExpiration = ConfigurationHandler.AttributeValue(xmlNode, "minsubscribeexpiration", 10);
			m_TransportLayerSenderThreads = ConfigurationHandler.AttributeValue(xmlNode, "transportlayersenderthreads", 8);
			m_ControllerType = ConfigurationHandler.AttributeValue(xmlNode, "controllertype", string.Empty);
			m_ContactReplaceForNat = ConfigurationHandler.AttributeValue(xmlNode, "contactreplacefornat", string.Empty);
			m_AdminConnection = ConfigurationHandler.AttributeValue(xmlNode, "adminconnection", string.Empty);
			m_EventShippingType = ConfigurationHandler.AttributeValue(xmlNode, "eventshippingtype", string.Empty);
			m_SiteId = ConfigurationHandler.AttributeValue(xmlNode, "siteid", string.Empty);
			m_DefaultDoNewCallSuffix = ConfigurationHandler.AttributeValue(xmlNode, "defaultdonewcallsuffix", string.Empty);
			// Publishes the suffix in the AppDomain under a key built from the domain id plus a
			// fixed string, so code holding only the domain id can read it back. The value is
			// republished on every Prepare.
			System.AppDomain.CurrentDomain.SetData(this.Domain.DomainId + "EF17CEC6-EAD0-4C56-A64D-0AC7837A6C38", m_DefaultDoNewCallSuffix);
			m_AgentConnectionTimeout = ConfigurationHandler.AttributeValue(xmlNode, "agentconnectiontimeout", 15000);
			m_MainConnectionTimeout = ConfigurationHandler.AttributeValue(xmlNode, "mainconnectiontimeout", 20000);
			m_MinimumConnectionTimeoutBeforeRing = ConfigurationHandler.AttributeValue(xmlNode, "minimumconnectiontimeoutbeforering", 0);
			m_OverflowDisconnectCode = ConfigurationHandler.AttributeValue(xmlNode, "overflowdisconnectcode", 404);
			m_GenerateDummyRingbackDelay = ConfigurationHandler.AttributeValue(xmlNode, "generatedummyringbackdelay", -1);
			m_InboundQueueMusicDelay = ConfigurationHandler.AttributeValue(xmlNode, "inboundqueuemusicdelay", 250);
			// A negative delay becomes 0, so callers never see a negative value; for example, -250
			// is stored as 0.
			if (m_InboundQueueMusicDelay < 0)
			{
				m_InboundQueueMusicDelay = 0;
			}
			m_SendMonGroupDelay = ConfigurationHandler.AttributeValue(xmlNode, "sendmongroupdelay", 1000);
			m_MinimumRingDuration = ConfigurationHandler.AttributeValue(xmlNode, "minimumringduration", -1);
			m_RingTimeAmd = ConfigurationHandler.AttributeValue(xmlNode, "ringtimeamd", string.Empty);
			m_OutboundQueueMusicDelay = ConfigurationHandler.AttributeValue(xmlNode, "outboundqueuemusicdelay", 250);
			// Same clamp as the inbound delay: negative configured values become 0.
			if (m_OutboundQueueMusicDelay < 0)
			{
				m_OutboundQueueMusicDelay = 0;
			}
			m_RecordingFolderName = ConfigurationHandler.AttributeValue(xmlNode, "recordingfoldername", string.Empty);
			m_RingbackResource = ConfigurationHandler.AttributeValue(xmlNode, "ringbackresource", false);
			m_SecureManualCalls = ConfigurationHandler.AttributeValue(xmlNode, "securemanualcalls", true);
			m_SecurePersonalCalls = ConfigurationHandler.AttributeValue(xmlNode, "securetargetedcalls", true);
			m_CacheCredentials = ConfigurationHandler.AttributeValue(xmlNode, "cachecredentials", false);
			m_UnknownEndResaonIsNoAnswer = ConfigurationHandler.AttributeValue(xmlNode, "unknownendreasonisnoanswer", true);
			m_ControlledRecording = ConfigurationHandler.AttributeValue(xmlNode, "controlledrecording", false);

			m_RegistrationAddress = ConfigurationHandler.AttributeValue(xmlNode, "registrationaddress", string.Empty);
			m_PostRecordedConversationCommand = ConfigurationHandler.AttributeValue(xmlNode, "postrecordedconversationcommand", string.Empty);
			// Two attribute spellings are read. The second one wins whenever it is non-empty,
			// otherwise the first is kept; with both set, the value of outboundoriginatorpattern
			// is used.
			m_OutboundOriginatorPattern = ConfigurationHandler.AttributeValue(xmlNode, "outboundoriginatorpatern", string.Empty);
			string oob = ConfigurationHandler.AttributeValue(xmlNode, "outboundoriginatorpattern", string.Empty);
			if(!string.IsNullOrEmpty(oob))
				m_OutboundOriginatorPattern = oob;
			m_RegistrationFrequency = ConfigurationHandler.AttributeValue(xmlNode, "registrationfrequency", 600);

			string preferedTransferMethod = ConfigurationHandler.AttributeValue(xmlNode, "preferedtransfermethod", "invite");

			// The comparison is ordinal and case-sensitive, so "Refer" or "REFER" leaves
			// m_ReferIsPrefered false.
			m_ReferIsPrefered = preferedTransferMethod.Equals("refer");

			// Raw host list; it is processed after the hosts are invalidated further down, not
			// here.
			string fredHost = ConfigurationHandler.AttributeValue(xmlNode, "host", string.Empty);


			m_ResourcesConfig = ConfigurationHandler.AttributeValue(xmlNode, "resourceconfig", "Resource.config"); 

			m_Authentication = ConfigurationHandler.AttributeValue(xmlNode, "sipauthentication", string.Empty);

			m_NatMappingMode = ConfigurationHandler.AttributeValue(xmlNode, "natmappingmode", 0);
			m_IgnorePublic = ConfigurationHandler.AttributeValue(xmlNode, "ignorepublic", false);
		
			m_Trusted = ConfigurationHandler.AttributeValue(xmlNode, "trusted", string.Empty);

			m_PhoneCommandLogin = ConfigurationHandler.AttributeValue(xmlNode, "phonecommandlogin", "1");
			m_PhoneCommandLogout = ConfigurationHandler.AttributeValue(xmlNode, "phonecommandlogout", "9");
			m_PhoneCommandListen = ConfigurationHandler.AttributeValue(xmlNode, "phonecommandlisten", string.Empty);

			m_PhoneCommandReady = ConfigurationHandler.AttributeValue(xmlNode, "phonecommandready", "2");
			m_PhoneCommandPause = ConfigurationHandler.AttributeValue(xmlNode, "phonecommandpause", "3");

			m_PhoneCommandsPrefix = ConfigurationHandler.AttributeValue(xmlNode, "phonecommandsprefix", string.Empty);

			m_RingerSendOnlyAddress = ConfigurationHandler.AttributeValue(xmlNode, "ringersendonlyaddress", string.Empty);

			m_AutoReadyDelay = ConfigurationHandler.AttributeValue(xmlNode, "autoreadydelay", -1);

			m_AgentSpecialHeader = ConfigurationHandler.AttributeValue(xmlNode, "agentspecialheader", string.Empty);

			m_ACDCallLabel = ConfigurationHandler.AttributeValue(xmlNode, "labelacdcall", "ACD call");

			m_MapExtToAgtForBlind = ConfigurationHandler.AttributeValue(xmlNode, "mapexttoagtforblind", false);
			m_InboundAffectAssociationId = ConfigurationHandler.AttributeValue(xmlNode, "inboundaffectassociationid", false);
			m_SipCallerIdentification = ConfigurationHandler.AttributeValue(xmlNode, "sipcalleridentification", false);
			m_SipCallerIdentificationFormat = ConfigurationHandler.AttributeValue(xmlNode, "sipcalleridentificationformat", string.Empty);

			m_TargetedCallsQueued = ConfigurationHandler.AttributeValue(xmlNode, "targetedcallsqueued", true);

			string hiddenaniPattern = ConfigurationHandler.AttributeValue(xmlNode, "hiddenanipattern", string.Empty);

			// An empty attribute clears the pattern. A pattern that fails to compile is caught,
			// and the field keeps whatever value it had before this call.
			if(string.IsNullOrEmpty(hiddenaniPattern))
				m_HiddenAniPattern = null;
			else
			{
				try
				{
					m_HiddenAniPattern = new Regex(hiddenaniPattern);
				}
				catch
				{	
				}
			}

			try
			{
				// Resolves InstanceType through the application server stored in the AppDomain
				// under "ApplicationServer". Any failure along the way, including a missing server
				// or an unknown type, is swallowed and leaves InstanceType unchanged.
				IApplicationServer appserv = System.AppDomain.CurrentDomain.GetData("ApplicationServer") as IApplicationServer;
				InstanceType = appserv.GetTypeFactory(serverType).GetRealType();
			}
			catch
			{
			}
			// Marks every known channel and credential entry invalid; the child-element loop
			// revalidates those still listed, and the sweeps at the end remove the rest.
			foreach (ChannelSettings cs in m_Channels)
				cs.Invalidate();
			foreach (SipAuthenticationSettings sas in m_AuthenticationSettings)
				sas.Invalidate();
			// Hosts go through the same sequence. InvalidateHosts runs first, then ValidateHost
			// for each listed name, then RemoveInvalidHosts, and changing that order would drop or
			// keep the wrong hosts.
			this.InvalidateHosts();
			if (fredHost != null)
			{
				// Names are lowercased and split on comma or semicolon; the first becomes
				// FredOutgoingHostName. An empty attribute gives a single empty entry, so the name
				// becomes "".
				string[] parts = fredHost.ToLowerInvariant().Split(',', ';');
				this.m_FredOutgoingHostName = parts[0];
				foreach (string part in parts)
					this.ValidateHost(part);
			}
			this.RemoveInvalidHosts();

			foreach (XmlNode xmln in xmlNode.ChildNodes)
			{
				// Credential elements are matched by key. An existing entry is reloaded in place,
				// a new one is created, added and the list re-sorted so later BinarySearch calls
				// stay correct; elements without a key are ignored.
				if (xmln.Name == "sipcredentials")
				{
					string channelkey = ConfigurationHandler.AttributeValue(xmln, "key", string.Empty);
					if (channelkey.Length > 0)
					{
						int	index = this.m_AuthenticationSettings.BinarySearch(channelkey);
						SipAuthenticationSettings cs = null;
						if (index >= 0)
						{
							cs = m_AuthenticationSettings[index] as SipAuthenticationSettings;
						}
						else
						{
							cs = new SipAuthenticationSettings(this, channelkey);
							this.m_AuthenticationSettings.Add(cs);
							this.m_AuthenticationSettings.Sort();
						}
						// The second argument is true only for an entry created just now. An entry
						// that is not valid after loading leaves the list at once.
						cs.Load(xmln, index < 0);
						if (!cs.Valid)
							m_AuthenticationSettings.Remove(cs);
					}
				}
				else if (xmln.Name == "channel")
				{

					// Channel elements are matched by key against the sorted list, and elements
					// without a key are skipped.
					string channelkey = ConfigurationHandler.AttributeValue(xmln, "key", string.Empty);
					if (channelkey.Length > 0)
					{
						int	index = this.m_Channels.BinarySearch(channelkey);
						ChannelSettings	cs = null;
						if (index >= 0)
						{
							// A listed channel the container no longer knows is removed from the
							// list here without Unload. One it still knows is revalidated so the
							// final sweep keeps it.
							if (this.m_ChanContainer.GetChannelByKey(channelkey) == null)
							{
								m_Channels.RemoveAt(index);
							}
							else
							{
								cs = m_Channels[index] as ChannelSettings;
								cs.Validate();
							}
						}
						else
						{
							// A new key is looked up in the container; a lookup that throws is
							// treated like a missing channel and nothing is added.
							try
							{
								cs = this.m_ChanContainer.GetChannelByKey(channelkey);
							}
							catch
							{
							}
							if (cs != null)
							{
								cs.Validate();
								m_Channels.Add(cs);
								// Sorting after each add keeps the list ordered for the
								// BinarySearch calls on later channel elements in this same loop.
								this.m_Channels.Sort();
							}
						}
					}
				}
			}
			// Final sweep over the credentials: entries still invalid are unloaded and removed.
			// The i-- keeps the index on the element that slid into the freed slot; in a list [A,
			// B, C] with B invalid, C is checked next at the same index.
			for (int i = 0; i < m_AuthenticationSettings.Count; ++i)
			{
				SipAuthenticationSettings	cs = m_AuthenticationSettings[i] as SipAuthenticationSettings;
				if (!cs.Valid)
				{
					cs.Unload();
					m_AuthenticationSettings.RemoveAt(i--);
					continue;
				}
			}
			// Same sweep for channels. Entries not named by any channel element in this call are
			// still invalid here, so they are unloaded and dropped.
			for (int i = 0; i < m_Channels.Count; ++i)
			{
				ChannelSettings	cs = m_Channels[i] as ChannelSettings;
				if (!cs.Valid)
				{
					cs.Unload();
					m_Channels.RemoveAt(i--);
					continue;
				}
			}
		}

		/// <summary>
		/// Unloads and removes credential entries one at a time from the front until the list is
		/// empty, then lets the base class unload.
		/// </summary>
		internal override void Unload()
		{
			while (m_AuthenticationSettings.Count > 0)
			{
				(m_AuthenticationSettings[0] as SipAuthenticationSettings).Unload();
				m_AuthenticationSettings.RemoveAt(0);
			}
			base.Unload();
		}
		/// <summary>
		/// Builds an HTML table of every public property name and value, sorted by name. Reading
		/// properties by reflection also runs the lazy Regex getters, so a bad pattern throws
		/// there. Any exception is caught and its text is returned in place of the table.
		/// </summary>
		public string ToHTMLString()
		{
			try
			{
				System.Reflection.PropertyInfo[] pis = this.GetType().GetProperties();
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append("<H1>SIP settings</H1>");
				sb.Append("<TABLE>");
				sb.Append("<TR><TH>Name</TH><TH>Value</TH></TR>");
				Array.Sort(pis, 
					delegate(System.Reflection.PropertyInfo a, System.Reflection.PropertyInfo b)
				{
					return a.Name.CompareTo(b.Name);
				}
				);
				foreach (System.Reflection.PropertyInfo pi in pis)
				{
					// AppendFormat writes each value through its ToString, so a null property
					// shows as an empty cell.
					sb.AppendFormat("<TR><TD>{0}</TD><TD>{1}</TD></TR>", pi.Name, pi.GetValue(this, null));
				}
				sb.Append("</TABLE>");
				return sb.ToString();
			}
			catch (Exception exc)
			{
				return (exc.ToString());
			}
		}


		/// <summary>
		/// Packs each address's bytes, most significant first, into a long and returns the absolute
		/// difference. Two IPv4 addresses equal except that the third byte differs by one give 256.
		/// With 16-byte IPv6 addresses the shifts push the first eight bytes out of the 64-bit
		/// value, so only the last eight bytes count.
		/// </summary>
		public static long IpDistance(System.Net.IPAddress addr1, System.Net.IPAddress addr2)
		{
			byte[] bytes = addr1.GetAddressBytes();
			long ip = 0;
			long ip2 = 0;
			for (int i = 0; i < bytes.Length; ++i)
			{
				ip <<= 8;
				ip += bytes[i];
			}
			bytes = addr2.GetAddressBytes();
			for (int i = 0; i < bytes.Length; ++i)
			{
				ip2 <<= 8;
				ip2 += bytes[i];
			}
			return Math.Abs(ip - ip2);
		}
	}
}
