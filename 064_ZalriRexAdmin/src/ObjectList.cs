/*
 * Declares the callback signatures that report admin objects being added, deleted or updated, plus
 * int-backed enums for overflow handling, outbound closing, numbering call types and restriction
 * targets. Each added or deleted delegate takes the single object, and each updated delegate takes
 * the previous and the new value so a handler can compare them. Several enums give one value many
 * names, so conversions and switches must go by the number.
 */
using System;
using Belnolia.Client;

namespace ZalriRex.Admin
{
	/// <summary>
	/// It carries no data; a handler learns nothing beyond the fact of the call.
	/// </summary>
	public delegate void InitializedDelegate();
	public delegate void PluginAddedDelegate(Plugin added);
	public delegate void PluginDeletedDelegate(Plugin deleted);
	public delegate void PluginUpdatedDelegate(Plugin oldValue, Plugin newValue);
	public delegate void PreprocessorAddedDelegate(Preprocessor added);
	public delegate void PreprocessorDeletedDelegate(Preprocessor deleted);
	public delegate void PreprocessorUpdatedDelegate(Preprocessor oldValue, Preprocessor newValue);
	public delegate void QueueAddedDelegate(Queue added);
	public delegate void QueueDeletedDelegate(Queue deleted);
	public delegate void QueueUpdatedDelegate(Queue oldValue, Queue newValue);
	public delegate void SettingAddedDelegate(Setting added);
	public delegate void SettingDeletedDelegate(Setting deleted);
	public delegate void SettingUpdatedDelegate(Setting oldValue, Setting newValue);	
	public delegate void QualificationAddedDelegate(Qualification added);
	public delegate void QualificationDeletedDelegate(Qualification deleted);
	public delegate void QualificationUpdateDelegate(Qualification oldValue, Qualification newValue);
	public delegate void LocationAddedDelegate(Location added);
	public delegate void LocationDeletedDelegate(Location deleted);
	public delegate void LocationUpdatedDelegate(Location oldValue, Location newValue);
	/// <summary>
	/// Unlike its neighbours, it pairs LocationCost values rather than Location values.
	/// </summary>
	public delegate void LocationCostsUpdatedDelegate(LocationCost oldvalue, LocationCost newValue);
	public delegate void ViewRestrictionAddedDelegate(ViewRestriction added);
	public delegate void ViewRestrictionDeletedDelegate(ViewRestriction deleted);
	public delegate void ViewRestrictionUpdatedDelegate(ViewRestriction oldValue, ViewRestriction newValue);
	public delegate void PhoneAddedDelegate(Phone added);
	public delegate void PhoneDeletedDelegate(Phone deleted);
	public delegate void PhoneUpdatedDelegate(Phone oldValue, Phone newValue);
	/// <summary>
	/// The category and type arrive as a plain string and int, not as any enum declared here.
	/// </summary>
	public delegate void TraceAdminEventDelegate(string user, string id, string category, int type, string message);
	public delegate void SkillAddedDelegate(Skill added);
	public delegate void SkillDeletedDelegate(Skill deleted);
	public delegate void SkillUpdatedDelegate(Skill oldValue, Skill newValue);
	public delegate void InboundActivityAddedDelegate(InboundActivity added);
	public delegate void InboundActivityDeletedDelegate(InboundActivity deleted);
	public delegate void InboundActivityUpdatedDelegate(InboundActivity oldValue, InboundActivity newValue);
	public delegate void LanguageAddedDelegate(Language added);
	public delegate void LanguageDeletedDelegate(Language deleted);
	public delegate void LanguageUpdatedDelegate(Language oldValue, Language newValue);
	public delegate void NumberingRuleAddedDelegate(NumberingRule added);
	public delegate void NumberingRuleDeletedDelegate(NumberingRule deleted);
	public delegate void NumberingRuleUpdatedDelegate(NumberingRule oldValue, NumberingRule newValue);
	public delegate void ResourceAddedDelegate(Resource added);
	public delegate void ResourceDeletedDelegate(Resource deleted);
	public delegate void ResourceUpdatedDelegate(Resource oldValue, Resource newValue);
	public delegate void TeamAddedDelegate(Team added);
	public delegate void TeamDeletedDelegate(Team deleted);
	public delegate void TeamUpdatedDelegate(Team oldValue, Team newValue);
	public delegate void TopicAddedDelegate(Topic added);
	public delegate void TopicDeletedDelegate(Topic deleted);
	public delegate void TopicUpdatedDelegate(Topic oldValue, Topic newValue);
	public delegate void OutboundActivityAddedDelegate(OutboundActivity added);
	public delegate void OutboundActivityDeletedDelegate(OutboundActivity deleted);
	public delegate void OutboundActivityUpdatedDelegate(OutboundActivity oldValue, OutboundActivity newValue);
	public delegate void PlanningAddedDelegate(Planning added);
	public delegate void PlanningDeletedDelegate(Planning deleted);
	public delegate void PlanningUpdatedDelegate(Planning oldValue, Planning newValue);
	public delegate void PauseAddedDelegate(Pause added);
	public delegate void PauseDeletedDelegate(Pause deleted);
	public delegate void PauseUpdatedDelegate(Pause oldValue, Pause newValue);
	/// <summary>
	/// It takes only a campaign id string, not a Campaign object, so a handler must look the
	/// campaign up to learn more.
	/// </summary>
	public delegate void SetupHighAvailabilityEventDelegate(string campaignid);

	/// <summary>
	/// Overflow action
	/// </summary>
	public enum OverflowAction : int
	{
		/// <summary>
		/// Values 0 to 5 are distinct, and every later name is an alias of one of them; for
		/// example, PlayPrompt, PlayMessage and TextOnly are all 2.
		/// </summary>
		None		= 0,

		Disconnect	= 1,

		Message	= 2,

		IVR		= 3,
		
		/// <summary>
		/// Four names share 4: Rerout, MakeCall, ForwardToTarget and Reroute. ToString on such a
		/// value may return any of them, so store and compare the number, not the name.
		/// </summary>
		Rerout		= 4,

		// The call handlers' spellings of the same actions.
		Accept			= None,
		PlayPrompt		= Message,
		ExecuteAction	= IVR,
		MakeCall		= Rerout,
		ForwardToTarget	= Rerout,

		// The migration's (023) spellings: a message played, a V1 preprocessor (IVR) run.
		PlayMessage		= Message,
		PreprocessorV1	= IVR,

		// The chat channels' spellings (055, 074): a text said before the end, a preprocessor run; the web
		// chat's goodbye message, said before it ends the conversation.
		TextOnly		= Message,
		PreprocessorIVR	= IVR,
		Reroute			= Rerout,
		/// <summary>
		/// Goodbye is the one value, 5, that no other name shares.
		/// </summary>
		Goodbye			= 5
	}

	/// <summary>
	/// It has four distinct values, 0 to 3, with no aliases, unlike the enums around it.
	/// </summary>
	public enum OutboundClosingAction : int
	{
		None		= 0,
		PauseActivity = 1,
		ChangeDialingMode = 2,
		RedirectToActivity = 3
	}

	/// <summary>
	/// Type of number an activity has
	/// </summary>
	public enum NumberingCallType : int
	{
		/// <summary>
		/// Only three values exist, 0 to 2, and the thirteen names below fold into them.
		/// </summary>
		InboundGeneral	= 0,
		OutboundGeneral	= 1,
		OutboundActivity= 2,
		// The call handler's spellings: calls reaching the system (gateway calls included), calls
		// agents place (manual, consultation, transfer, forward, reconnect) and the calls of
		// outbound activities (previews, trials).
		Inbound			= InboundGeneral,
		InboundCR		= InboundGeneral,
		/// <summary>
		/// Undefined is 0, the same as Inbound, so an unset field of this type, which defaults to
		/// 0, reads as InboundGeneral.
		/// </summary>
		Undefined		= InboundGeneral,
		Outbound		= OutboundGeneral,
		OutboundCall	= OutboundGeneral,
		Call			= OutboundGeneral,
		/// <summary>
		/// Consult, Transfer and Forward are all 1, so after a cast from int no code can tell which
		/// of them was meant.
		/// </summary>
		Consult			= OutboundGeneral,
		Transfer		= OutboundGeneral,
		Forward			= OutboundGeneral,
		Internal		= OutboundGeneral,
		OutboundCR		= OutboundActivity,
		AgentCall		= OutboundActivity,
		/// <summary>
		/// External and AgentCall are 2, the same as OutboundActivity, not OutboundGeneral.
		/// </summary>
		External		= OutboundActivity
	}

	public enum RestrictionTargetType : int
	{
		/// <summary>
		/// Values 0 to 11 are distinct, and the four aliases below map onto 0, 2, 3 and 10. Any, 0,
		/// is also the value of an unset field of this type.
		/// </summary>
		Any = 0, 
		Campaign = 1, 
		Inbound = 2, 
		Outbound = 3,
		Mail = 4,
		Chat = 5,
		Queue = 6, 
		Team = 7, 
		Agent = 8, 
		MyTeams = 9,
		CommunicationChannel = 10,
		SupervisorGroup = 11,

		// The supervision's spellings of the same targets.
		All = Any,
		InboundActivity = Inbound,
		OutboundActivity = Outbound,
		Channel = CommunicationChannel
	}
}
