/*
 * Declares contracts and enumerations for several namespaces and contains no executable logic
 * apart from two string field initializers. The admin part covers checking and clearing phone
 * numbers, converting number formats and synchronizing sound files. The application-server part
 * covers hosted applications and the factories that create their types, network client channels,
 * HTTP headers and cookies, and a Cti call-control model. In that model, ICtiControllerMaster
 * picks an ICtiController for each ICtiConversation and holds the shared ICtiCore and
 * ICtiSettings. Conversations expose their ICtiParty members and report changes to their
 * controller through the Evt methods. Several interfaces are extended by numbered descendants,
 * such as IApplicationServerTypeFactory2 to 4, so an implementer can take on more members by
 * inheriting a later level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using ZalriRex.Admin;
using Belnolia.DispatcherWellKnown;

namespace ZalriRex.Admin {
    /// <summary>
    /// Every method takes the domain string first. CheckNumbers and ClearReservations take a
    /// session string. AssignNumbers and ClearNumbers take a carrier and an explicit list of
    /// numbers instead. The check and assign methods return sequences of strings, and both clear
    /// methods return sequences of string pairs.
    /// </summary>
    public interface INumberingPlanValidator {
        IEnumerable<string> CheckNumbers(string domain, string session, string carrier, IEnumerable<string> numbers);
        IEnumerable<string> AssignNumbers(string domain, string carrier, IEnumerable<string> numbers);
        IEnumerable<Tuple<string, string>> ClearReservations(string domain, string session);
        IEnumerable<Tuple<string, string>> ClearNumbers(string domain, string carrier, IEnumerable<string> numbers);
        /// <summary>
        /// Subscribers receive a plain string as the event argument, the same shape as the Trace
        /// event on IBlackListProvider.
        /// </summary>
        event EventHandler<string> Trace;
    }
}
namespace Belnolia.DispatcherWellKnown {
    /// <summary>
    /// The two names are public static fields rather than constants. Callers therefore read the
    /// current field value at run time, and the literal is not inlined into their compiled code.
    /// </summary>
    public static class Contact { public static class Triggers   { public static string MergeProperties	= "@@MergeProperties"; } public static class Data   { public static string Properties	= "@@Properties"; } }
}
namespace ZalriRex.Admin {
    /// <summary>
    /// The values are explicit and contiguous from 0 to 28. None is 0, so a default-initialized
    /// field reads as None. IBlackListProvider.CheckNumber uses this type both for its numberType
    /// argument and as the key half of each meanings tuple.
    /// </summary>
    public enum FieldMeanings { None=0, CustomerId=1, ContactDescription=2, PotentialProfit=3, HomePhoneNumber=4, BusinessPhoneNumber=5, HomeMobileNumber=6, BusinessMobileNumber=7, HomeEmail=8, BusinessEmail=9, HomeChat=10, BusinessChat=11, HomeFax=12, BusinessFax=13, MaxDial=14, AppointmentId=15, AppointmentArea=16, AppointmentDateTime=17, Address1=18, Address2=19, PostalCode=20, Country=21, City=22, Region=23, Latitude=24, Longitude=25, OptInDate=26, OptInStatus=27, Quota=28 }
}
namespace ZalriRex.Admin {
    /// <summary>
    /// The numbering starts at 1, so default(DialingMode) is 0, which matches no named member.
    /// IBlackListProvider.CheckNumber receives one of these values.
    /// </summary>
    public enum DialingMode { CallbacksOnly=1, Preview=2, Progressive=3, Power=4, Predictive=5, Fixed=6, RestrictedPower=7, Search=8, Workflow=9 }
}
namespace ZalriRex.Admin {
    /// <summary>
    /// Conversion is always expressed relative to another engine instance. CanConvertTo pairs with
    /// ConvertTo and CanConvertFrom pairs with ConvertFrom. Each takes the other engine as its
    /// argument, and each Convert method maps one phone string to another.
    /// </summary>
    public interface INumberFormatEngine {
        bool CanConvertTo(INumberFormatEngine format);
        bool CanConvertFrom(INumberFormatEngine format);
        string ConvertTo(string phone, INumberFormatEngine format);
        string ConvertFrom(string phone, INumberFormatEngine format);
        string Description { get; }
    }
}
namespace ZalriRex.Admin {
    /// <summary>
    /// Initialize receives two independent path and settings pairs. soundFilePath with
    /// soundSyncSettings serves sounds, and mohFilePath with mohSyncSettings serves moh. The two
    /// Synchronize methods each take a sequence of resource names and report the outcome as a bool.
    /// </summary>
    public interface ISoundFilesSynchronizationAddon {
        void Initialize(string domain, string soundFilePath, string mohFilePath, string soundSyncSettings, string mohSyncSettings);
        bool SynchronizeSounds(IEnumerable<string> resources);
        bool SynchronizeMoh(IEnumerable<string> resources);
    }
}
namespace ZalriRex.ApplicationServer {
    /// <summary>
    /// IApplicationDefinition.Authentication uses this type directly.
    /// IApplicationServerTypeFactory4.MustAuthenticate uses it as a nullable value, where null is a
    /// separate state from None (0).
    /// </summary>
    public enum AuthenticationMode { None=0, Basic=1, Digest=2, Bearer=3 }
    /// <summary>
    /// These keys index the user data on ICtiConversation (SetUserData, GetUserData,
    /// RemoveUserData). They also key the SortedList passed to ICtiCore.MakeCall and the lookup in
    /// ICtiCore.GetConversations. Values run contiguously from 0 to 58, and a SortedList orders
    /// enum keys by these underlying numbers.
    /// </summary>
    public enum ConversationExtraData { ContactId=0, Activity=1, ActivityId=2, Preprocessor=3, LastAgentId=4, Enqueued=5, DialId=6, Destination=7, AgentId=8, CustomerId=9, OutboundDestination=10, AgentDialingContactId=11, MonitoredConversation=12, ContactListId=13, TeamId=14, HangupAfterPreprocessor=15, InternalTransferDestination=16, BeingEnqueued=17, HoldMusicReplacesRingback=18, DestinationWhenTransferFails=19, ConsultationDestination=20, ConsultationRequestor=21, TransferRequestedByAgent=22, InternalCti=23, IsDirect=24, LockedDialing=25, CallbackRequestHandled=26, AgentDistributedTo=27, InitialDial=28, Custom0=29, Custom1=30, Custom2=31, Custom3=32, AgentDialingDispatched=33, MonitoredContact=34, QueueId=35, LastListen=36, ViewRestrictions=37, Originator=38, ClearedDueToOverflow=39, RerouteDestination=40, ListenAllowed=41, RecordingResourceUri=42, DTMFSpy=43, IsPostprocessor=44, ContactDisconnected=45, VoicemailRequestHandled=46, ListeningRecording=47, Announce=48, PersonnalizedAnnounce=49, Distributing=50, RelatedContactId=51, ConsultationContactId=52, IsConference=53, TransferRequested=54, IndirectAvailableVoice=55, ForceManagerOnCustomerConnected=56, RecordingResourceId=57, RecordingId=58 }
    /// <summary>
    /// A handler receives the request together with an array of session events, whose encoding
    /// options are listed in HttpSessionEventFormat.
    /// </summary>
    public delegate void EventRequestHandler( IHttpRequest request, IHttpSessionEvent[] sessionEvents );
    /// <summary>
    /// Only None is given a value (0). Processed and Async take 1 and 2 implicitly, so inserting a
    /// member before them would renumber them.
    /// </summary>
    public enum HttpServerProcessingMode { None = 0, Processed, Async }
    public enum HttpServerSessionMode { None=0, Cookie=1, URL=2, Builtin=3 }
    public enum HttpServerTransferMode { Default=0, Chunked=1 }
    /// <summary>
    /// Serialized is 0, so an unset field of this type defaults to it.
    /// </summary>
    public enum HttpSessionEventFormat { Serialized=0, PlainText=1, Base64Text=2, UriText=3 }
    /// <summary>
    /// Init receives the whole ICtiSettings object before any phone string is passed to Validate,
    /// which answers with a bool.
    /// </summary>
    public interface IAgentStationValidator {
        void Init( ICtiSettings settings );
        bool Validate( string phone );
    }
    /// <summary>
    /// The lifecycle methods Load, Start and Unload report success as a bool. Add, Remove and the
    /// indexer form a string-to-string store, separate from the read-only Settings collection.
    /// Authorize and GetCredential both receive the current session alongside the user data.
    /// </summary>
    public interface IApplication {
        bool Load( string appID, IApplicationDefinition appDefinition );
        bool Start();
        bool Unload();
        void Add( string key, string value );
        void Remove( string key );
        bool Authorize( NetworkCredential credential, IHttpSession session );
        NetworkCredential GetCredential( string userName, IHttpSession session );
        string this[ string key ] { get; set; }
        string ApplicationID { get; }
        NameValueCollection Settings { get; }
        IDomain Domain { get; }
        void ProcessRequest( IHttpRequest request );
    }
    /// <summary>
    /// AcceptBodyTransfer is the only added member. Code holding an IApplication must test for
    /// IApplication2 before it can call it.
    /// </summary>
    public interface IApplication2 : IApplication {
        bool AcceptBodyTransfer(IHttpRequest request);
    }
    /// <summary>
    /// All members are read-only. Application returns an IApplication whose Load method takes an
    /// IApplicationDefinition, so the two types refer to each other.
    /// </summary>
    public interface IApplicationDefinition {
        string ApplicationID { get; }
        string SessionID { get; }
        string Name { get; }
        Type HandlerType { get; }
        bool Preload { get; }
        bool DebugMode { get; }
        bool SessionLess { get; }
        string RedirectOnSessionExpired { get; }
        TimeSpan SessionTimeout { get; }
        bool ReuseSessionId { get; }
        AuthenticationMode Authentication { get; }
        IApplication Application { get; }
        NameValueCollection Settings { get; }
        IDomain Domain { get; }
    }
    /// <summary>
    /// Type factories are registered, removed and looked up by a type-name string.
    /// </summary>
    public interface IApplicationServer {
        void RegisterTypeFactory( string typeName, IApplicationServerTypeFactory typeFactory );
        void UnregisterTypeFactory( string typeName );
        IApplicationServerTypeFactory GetTypeFactory( string typeName );
    }
    /// <summary>
    /// Each callback receives the server instance. OnLoad also receives an argument array and a
    /// settings string.
    /// </summary>
    public interface IApplicationServerAddOn {
        void OnLoad( IApplicationServer mainApplication, string[] args, string settings );
        void OnStart( IApplicationServer mainApplication );
        void OnStop( IApplicationServer mainApplication );
    }
    /// <summary>
    /// Members are reached by string name with object values, so the compiler does no type
    /// checking. Invoke takes its arguments as a params array.
    /// </summary>
    public interface IApplicationServerCustomObject {
        object Invoke( string method, params object[] parameters );
        object Get( string property );
        void Set( string property, object value );
    }
    /// <summary>
    /// GetRealType reports a Type, and CreateInstance builds an object from an activation data
    /// array.
    /// </summary>
    public interface IApplicationServerTypeFactory {
        Type GetRealType();
        object CreateInstance( object[] activationData );
    }
    /// <summary>
    /// This level adds registration callbacks and a preload flag. An implementer of any later level
    /// must supply these too.
    /// </summary>
    public interface IApplicationServerTypeFactory2 : IApplicationServerTypeFactory {
        void OnRegister();
        void OnUnregister();
        bool MustPreload { get; }
    }
    /// <summary>
    /// This level adds only the MustShareHandler flag.
    /// </summary>
    public interface IApplicationServerTypeFactory3 : IApplicationServerTypeFactory2 {
        bool MustShareHandler { get; }
    }
    /// <summary>
    /// The nullable return lets an implementer answer with no value, which is distinct from
    /// AuthenticationMode.None.
    /// </summary>
    public interface IApplicationServerTypeFactory4 : IApplicationServerTypeFactory3 {
        AuthenticationMode? MustAuthenticate { get; }
    }
    /// <summary>
    /// This extends IIpServer with a settable trace source and a pool of AsyncBuffer objects.
    /// IClientChannel2 exposes PopAsyncBuffer and PushAsyncBuffer alongside it.
    /// </summary>
    public interface IAsyncIpServer : IIpServer {
        TraceSource TraceSource { get; set; }
        Pool<AsyncBuffer> AsyncBuffersPool { get; }
    }
    /// <summary>
    /// ProcessAuthenticateRequest receives the commands already split into a key-sorted dictionary,
    /// plus the remaining parameters. AuthenticateUser takes the agent as an untyped object and a
    /// trustedAuthentication flag next to the password.
    /// </summary>
    public interface IAuthenticationApp {
        void ProcessAuthenticateRequest( IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters );
        bool AuthenticateUser( object agent, string password, bool trustedAuthentication );
    }
    /// <summary>
    /// Authenticate yields a ClaimsIdentity for a request. RequestAuthentication returns an int
    /// instead.
    /// </summary>
    public interface IAuthenticationProvider {
        ClaimsIdentity Authenticate( IHttpRequest request );
        int RequestAuthentication( IHttpRequest request );
    }
    /// <summary>
    /// The factory builds a provider from an XmlDocument. The provider's own InitializeProvider
    /// takes an XmlDocument again, plus the application definition.
    /// </summary>
    public interface IBlackListFactory {
        IBlackListProvider GetBlackListProvider( XmlDocument settings );
    }
    public interface IBlackListProvider {
        event EventHandler<string> Trace;
        void InitializeProvider( XmlDocument settings, IApplicationDefinition appDefinition );
        /// <summary>
        /// The result is an int. Category may be null, and meanings carries (FieldMeanings, object)
        /// pairs, so the value half must be cast by the implementer.
        /// </summary>
        int CheckNumber(string number, FieldMeanings numberType, int? category, DialingMode dialingMode, IList<Tuple<FieldMeanings, object>> meanings);
        /// <summary>
        /// addedDate is nullable. The remaining arguments are plain values, one per blacklist
        /// attribute.
        /// </summary>
        void AddNumber( string number, int level, string categories, string comment, DateTime? addedDate, int source, string contactId );
        void RemoveNumber( string number );
    }
    /// <summary>
    /// The method takes one list for each AddNumber parameter, in the same order, so the entries at
    /// position i together describe one number. It reports its result as an int.
    /// </summary>
    public interface IBlackListProviderBulkAdder {
        int AddNumbers( IList<string> numbers, IList<int> levels, IList<string> categories, IList<string> comments, IList<DateTime?> addedDates, IList<int> sources, IList<string> contactIds );
    }
    /// <summary>
    /// This binds a provider to a category and returns a bool.
    /// </summary>
    public interface IBlackListVerifier {
        bool InitBlackListVerification( IBlackListProvider provider, int category );
    }
    /// <summary>
    /// Each channel carries two sockets (Socket and OutSocket) and both endpoints. ServerState is
    /// read-only while ClientState is settable. ProcessIncomingData and Send use the buffer, offset
    /// and count convention, acting on count bytes starting at buffer[offset].
    /// </summary>
    public interface IClientChannel {
        string ChannelSettingsKey { get; }
        bool SecureCookies { get; }
        bool HttpOnlyCookies { get; }
        IIpServer Server { get; }
        IAsyncIpServer AsyncServer { get; }
        IClientChannelGroup ClientChannelGroup { get; }
        Socket Socket { get; }
        Socket OutSocket { get; }
        EndPoint ServerEndPoint { get; }
        EndPoint ClientEndPoint { get; }
        string ClientKey { get; }
        DateTime LastActivity { get; }
        object ServerState { get; }
        object ClientState { get; set; }
        bool ConnectionLess { get; }
        void ProcessIncomingData( byte[] buffer, int offset, int count );
        void Send( byte[] buffer, int offset, int count );
        void Disconnect();
    }
    /// <summary>
    /// This adds tracing, pooled AsyncBuffer handling and bool-returning Send overloads. Passing an
    /// AsyncBuffer[] binds to the array overload rather than the IEnumerable one, because C#
    /// overload resolution prefers the more specific parameter type.
    /// </summary>
    public interface IClientChannel2 : IClientChannel {
        TraceSource TraceSource { get; }
        TraceSwitch TraceSwitch { get; }
        AsyncBuffer PopAsyncBuffer();
        void PushAsyncBuffer( AsyncBuffer buffer );
        bool Send( AsyncBuffer buffer );
        bool Send( AsyncBuffer[] buffers );
        bool Send( IEnumerable<AsyncBuffer> buffers );
    }
    /// <summary>
    /// A group tracks the channels of one IIpServer through Add and Remove, exposes how many it
    /// holds, and offers Shutdown.
    /// </summary>
    public interface IClientChannelGroup {
        IIpServer Server { get; }
        int Count { get; }
        void Add( IClientChannel client );
        void Remove( IClientChannel client );
        void Shutdown();
    }
    /// <summary>
    /// Properties are reachable both by position, where PropertyName gives the name at an index,
    /// and by key. ToNameValueCollection, EncodedString and the ToString overloads give different
    /// serialized views.
    /// </summary>
    public interface IConversationProperties {
        int Count { get; }
        string this[ int index ] { get; }
        string PropertyName( int index );
        string this[ string key ] { get; }
        string EncodedString { get; }
        bool Contains( string key );
        void Remove( string propertyName );
        void Add( string propertyName, string propertyValue );
        void Clear();
        NameValueCollection ToNameValueCollection();
        string ToString( string separator );
        /// <summary>
        /// A call with only a separator binds to the single-parameter overload. C# prefers a method
        /// applicable in normal form over a params method in expanded form.
        /// </summary>
        string ToString( string separator, params string[] toFilterOut );
    }
    /// <summary>
    /// This repeats the Load, Start and Unload shape of IApplication without inheriting from it. It
    /// adds SettingsChanged, which takes a fresh IApplicationDefinition, and EnqueueAdminUpdate.
    /// </summary>
    public interface ICrossAppDomainApplication {
        bool Start();
        void SettingsChanged(IApplicationDefinition settings);
        bool Load(string appID, IApplicationDefinition appDefinition);
        bool Unload();
        void EnqueueAdminUpdate();
    }
    /// <summary>
    /// Most members are Evt callbacks about conversations, parties, subscriptions and
    /// registrations. The Requested callbacks and OnRegistrationRequest return a bool, while the
    /// rest return nothing. EvtPopupRequested and EvtMakeCallRequested each have a string-requestor
    /// overload and an overload taking a conversation and party.
    /// </summary>
    public interface ICtiController {
        string TraceInfo {get;}
        void StatPhoneContactRecordingStart( string contactId, string fileName, string counter );
        void StatPhoneContactRecordingStop( string contactId );
        bool EvtPopupRequested( string requestor, string destination );
        bool EvtPopupRequested( ICtiConversation conversation, ICtiParty requestor, string destination );
        bool EvtMakeCallRequested( ICtiConversation conversation, ICtiParty requestor, Destination destination );
        bool EvtMakeCallRequested( string requestor, Destination destination );
        bool EvtTransferRequested( ICtiConversation conversation, ICtiParty requestor, string destination );
        bool EvtSubscriptionRequested( string subscriptionResource, string requestor, string subscriptionEvent );
        void EvtSubscriptionInitiated( ICtiSubscription subscription );
        void EvtSubscriptionTerminated( ICtiSubscription subscription );
        void EvtNotificationReceived( ICtiSubscription subscription );
        void EvtDtmfReceived( ICtiConversation conversation, ICtiParty party, string dtmf );
        void EvtConversationDataChanged( ICtiConversation conversation, IConversationProperties newProperties);
        void EvtPartyOffered( ICtiConversation conversation, ICtiParty party );
        void EvtPartyConnected( ICtiConversation conversation, ICtiParty party );
        void EvtHiddenPartyConnected( ICtiConversation conversation, ICtiParty party );
        void EvtPartyHeld( ICtiConversation conversation, ICtiParty party );
        void EvtPartyDialing( ICtiConversation conversation, ICtiParty party );
        void EvtPartyRinging( ICtiConversation conversation, ICtiParty party );
        /// <summary>
        /// The reason arrives as a bare int, the same type Clear(toBeCleared, reason) on
        /// ICtiConversation accepts.
        /// </summary>
        void EvtPartyDisconnected( ICtiConversation conversation, ICtiParty party, int reason );
        void EvtHiddenPartyDisconnected( ICtiConversation conversation, ICtiParty party, int reason );
        void EvtConferenceStatusChanged( ICtiConversation conversation, bool created);
        /// <summary>
        /// The source and target conversations arrive together with the parties removed from the
        /// first and added to the second, as arrays.
        /// </summary>
        void EvtTransferring( ICtiConversation from, ICtiParty[] removedParties, ICtiConversation to, ICtiParty[] addedParties );
        void EvtTransferSucceeded( ICtiConversation conv );
        void EvtTransferFailed( ICtiConversation conv );
        void EvtRegistrationAdded( string registrationId );
        bool OnRegistrationRequest( string registrationId );
        void EvtRegistrationRemoved( string registrationId );
        void EvtRegistrationUpdated( string registrationId );
        void Stop();
        /// <summary>
        /// Both lookups return a Destination. The mapping variant also receives the original
        /// destination and an internal destination string.
        /// </summary>
        Destination GetInternalDestinationMapping( ICtiConversation conversation, Destination destination, string internalDestination );
        Destination GetResource( ICtiConversation conversation, PartyRole role );
    }
    /// <summary>
    /// GetController selects a controller per conversation. Core and Settings are settable, unlike
    /// most members in this file.
    /// </summary>
    public interface ICtiControllerMaster {
        ICtiController GetController( ICtiConversation conversation );
        ICtiController[] Controllers { get; }
        ICtiCore Core { get; set; }
        ICtiSettings Settings { get; set; }
    }
    /// <summary>
    /// Besides the Parties and AllParties arrays, each role has a dedicated ICtiParty accessor.
    /// Controller is settable, so a conversation can be handed to another ICtiController, as the
    /// Transfer overloads that take a controller also suggest.
    /// </summary>
    public interface ICtiConversation {
        ICtiParty MonitorId { get; }
        PartyResult MakeCall( Destination destination );
        DateTime CreationTime { get; }
        int ActiveParties { get; }
        ICtiParty[] Parties { get; }
        ICtiParty[] AllParties { get; }
        string Id { get; }
        ICtiParty ConferenceBridge { get; }
        ICtiParty ConsultedAgent { get; }
        ICtiParty Agent { get; }
        ICtiParty Customer { get; }
        ICtiParty Preprocessor { get; }
        ICtiParty AmdServer { get; }
        ICtiParty QueueServer { get; }
        ICtiParty MonitoringServer { get; }
        ICtiParty Announcer { get; }
        bool IsConference { get; }
        ICtiConversation ParentConversation { get; }
        IConversationProperties Properties { get; }
        void ClearUserData();
        /// <summary>
        /// The value is typed Object, so value types are boxed when stored and must be cast back
        /// after GetUserData.
        /// </summary>
        void SetUserData(ConversationExtraData key, Object value);
        Object GetUserData( ConversationExtraData extraData );
        Object RemoveUserData( ConversationExtraData extraData );
        ICtiController Controller { get; set; }
        ICtiParty GetPartyByAddress( string address );
        ICtiParty GetRelatedParty( ICtiParty party );
        PartyResult Hold( ICtiParty requestor );
        PartyResult Hold( ICtiParty requestor, string destination );
        bool SystemBlackHole( ICtiParty party, ICtiParty inrelation );
        PartyResult SystemHold(ICtiParty requestor);
        PartyResult Retrieve( ICtiParty requestor );
        bool IsHoldingEveryone( ICtiParty requestor );
        PartyResult Retrieve(ICtiParty requestor, ICtiParty toRetrieve);
        PartyResult Alternate( ICtiParty requestor );
        /// <summary>
        /// These MakeCall overloads differ only in one or two trailing bool flags.
        /// </summary>
        PartyResult MakeCall( ICtiParty requestor, Destination destination, bool allowAgentConversationReuse );
        PartyResult MakeCall( ICtiParty requestor, Destination destination, bool allowAgentConversationReuse, bool ensureNoAnnoucer );
        PartyResult MakeCall( ICtiParty requestor, Destination destination );
        PartyResult MakeCall( ICtiParty requestor, ICtiParty destination );
        void Kill();
        PartyResult Clear( ICtiParty requestor );
        /// <summary>
        /// The two Clear overloads with a party return a PartyResult. The parameterless and
        /// reason-only forms return a PartyArrayResult.
        /// </summary>
        PartyResult Clear( ICtiParty toBeCleared, int reason );
        PartyResult ClearByAddress( string address );
        PartyArrayResult Clear();
        PartyArrayResult Clear( int reason );
        PartyResult Redirect( Destination destination, int validity );
        PartyResult Redirect( Destination destination );
        /// <summary>
        /// Transfer comes in six overloads, taking a party or a Destination as target, each with
        /// and without a controller. A bare null second argument cannot choose between the
        /// ICtiParty and ICtiController overloads and does not compile.
        /// </summary>
        ConversationResult Transfer( ICtiParty requestor );
        ConversationResult Transfer( ICtiParty requestor, ICtiController controller );
        ConversationResult Transfer( ICtiParty requestor, ICtiParty destination );
        ConversationResult Transfer( ICtiParty requestor, ICtiParty destination, ICtiController controller );
        ConversationResult Transfer( ICtiParty requestor, Destination destination );
        ConversationResult Transfer( ICtiParty requestor, Destination destination, ICtiController controller );
        PartyResult Reconnect( ICtiParty requestor, Destination destination );
        PartyResult SecureReconnect( ICtiParty requestor, Destination destination );
        PartyArrayResult Conference( ICtiParty requestor );
        PartyArrayResult Conference( ICtiParty requestor, Destination conferenceBridge );
        /// <summary>
        /// Besides the recording settings, the caller supplies a starting file counter and an
        /// authorization mode, and receives an int.
        /// </summary>
        int StartRecording( int initialFileCounter, RecordingAuthorizationMode recordingAuthorization, RecordingSettings settings, bool ignoreSingleFileMode );
        bool UndoSystemBlackHole(ICtiParty party, ICtiParty inrelation);
        bool StopRecording();
        bool StopRecording(RecordingAuthorizationMode recordingAuthorization);
        void Popup( ICtiParty target, string url );
        bool Clearing {get;}
        /// <summary>
        /// The gateway is returned and the resource comes back through the out parameter.
        /// ICtiCore.GetOutboundGateway follows the same pattern but also takes a location.
        /// </summary>
        string GetOutboundGateway( string carrier, out string resource );
        string GetResourceUri( ResourceRole role );
        string GetResourceUri( ResourceRole role, ICtiParty party );
        int CurrentResourceFailed( ResourceRole role );
        ICtiParty GetToBeRetrieved();
    }
    /// <summary>
    /// Conversations can be looked up by id, by properties, by SIP call id, by association id or by
    /// a user-data key and value. The two MakeCall overloads differ only by allowConversationReuse.
    /// </summary>
    public interface ICtiCore {
        int IncrementDialingCounter( string resourceId );
        void EnsureAgent( ICtiParty party, string associationId, string monitoringUniqueId );
        bool IsDestinationValid( string destination );
        ConversationResult MakeCall( Destination destination, ICtiController controller, NameValueCollection properties, SortedList<ConversationExtraData, object> userData, bool allowConversationReuse );
        ConversationResult MakeCall( Destination destination, ICtiController controller, NameValueCollection properties, SortedList<ConversationExtraData, object> userData );
        IRegistrationHandler RegistrationHandler { get; }
        ICtiConversation GetConversation(string conversationId);
        ICtiConversation GetConversation(IConversationProperties properties);
        ICtiConversation GetConversationByCallId(string sipCallId);
        ICtiConversation[] GetConversations( ConversationExtraData userDataKey, object userDataValue );
        ICtiConversation GetConversationByAssociationId( string associationId );
        void KillConversation(string id);
        int GetOutboundPrivateLines(string location);
        int GetPrivateLines(string location);
        bool IsInboundAllowed( ICtiParty party );
        bool IsGatewayRelated( string address );
        /// <summary>
        /// The registration and URI mappings come in pairs, one for each direction.
        /// </summary>
        string UriByRegistrationId( string registrationId );
        string RegistrationIdByUri( string uri );
        string UriByAssociationId( string associationId );
        /// <summary>
        /// Whether the station was found is returned through wasFound, separately from the string
        /// result.
        /// </summary>
        string SetAssociationId(string stationShortId, string associationId, out bool wasFound, bool ignoreValidation);
        string GetAssociationId( string registrationId );
        string GetAssociationId( string registrationId, bool allowSearchingByDeviceId );
        void RemoveAssociationId(string associationId);
        ICtiConversation[] GetPotentialConversationsToListen();
        string GetResourceUri( ResourceRole role, string location );
        string GetOutboundGateway( string location, string carrier, out string resource );
        int CurrentResourceFailed( ResourceRole role, string location, string deviceId );
        void InitiateSubscription( string subscriptionId, string resource, string eventType, int validity );
        string GetCanonicalSipUri( string sipuri );
        string DefaultOriginator { get; }
    }
    /// <summary>
    /// This extends the event-package handler with settable message-waiting flags and four
    /// voice-message counters.
    /// </summary>
    public interface ICtiMessageWaitingSubscription : ICtiSubscriptionEventPackageHandler {
        bool MessagesWaiting { get; set; }
        int NewVoiceMessages { get; set; }
        int OldVoiceMessages { get; set; }
        int UrgentNewVoiceMessages { get; set; }
        int UrgentOldVoiceMessages { get; set; }
    }
    /// <summary>
    /// Most members are read-only. Location, Address and HeldByAssociationId have setters. Role is
    /// exposed both as a PartyRole value and as a set of IsRole booleans.
    /// </summary>
    public interface ICtiParty {
        DateTime FirstProgress { get; }
        DateTime LastProgress { get; }
        ProgressStep ProgressState { get; }
        PartyState PreviousState { get; }
        PartyState State { get; }
        PartyDirection Direction { get; }
        PartyRole Role { get; }
        string Location { get; set; }
        string ResourceId { get; }
        string DeviceDescription { get; }
        string DNIS { get; }
        string ShortDNIS { get; }
        string ANI { get; }
        string MonitorId { get; }
        string ID { get; }
        string ShortANI { get; }
        string RestrictedShortANI { get; }
        string Address { get; set; }
        ICtiConversation Conversation { get; }
        int SequenceNumber { get; }
        int PublicSequenceNumber { get; }
        PopupCapabilities PopupCapabilities { get; }
        string HeldByAssociationId { get; set; }
        void Ring();
        void SendDtmf( string dtmf );
        void SendCustomInfo();
        void SendCustomInfo(string content);
        void SendMessage(string message);
        bool IsRoleUnknown { get; }
        bool IsRoleAgent { get; }
        bool IsRoleConsultedAgent { get; }
        bool IsRoleCustomer { get; }
        bool IsRoleHoldServer { get; }
        bool IsRoleQueueServer { get; }
        bool IsRolePreprocessor { get; }
        bool IsRoleRinger { get; }
        bool IsRoleConferenceBridge { get; }
        bool IsRoleAmdServer { get; }
        bool IsRoleMonitoringServer { get; }
        bool IsRoleRecordingServer { get; }
        bool IsRoleAnnouncer { get; }
        void Kill();
    }
    /// <summary>
    /// State and AgentId can be set, while User and Station are read-only.
    /// </summary>
    public interface ICtiPresenceSubscription : ICtiSubscriptionEventPackageHandler {
        string State { get; set; }
        string User { get; }
        string Station { get; }
        string AgentId { get; set; }
    }
    /// <summary>
    /// Every member is a read-only getter, so settings are consumed here, never changed. The int
    /// members carry timeouts and delays with no unit stated in these declarations.
    /// </summary>
    public interface ICtiSettings {
        string ServerId { get; }
        string HttpServerRoot { get; }
        string DynamicAgentStationValidator { get; }
        /// <summary>
        /// These Regex properties hand callers ready-built patterns to match with. The rule used
        /// for agent stations sits next to the DynamicAgentStationValidator string.
        /// </summary>
        Regex DynamicAgentStationValidationRule { get; }
        Regex E1Down				{ get; }
        Regex Busy					{ get; }
        Regex AnsweringMachine		{ get; }
        Regex NoAnswer				{ get; }
        Regex Disturbed				{ get; }
        Regex Congestion			{ get; }
        bool RingbackResource { get; }
        bool UnknownEndResaonIsNoAnswer { get; }
        string SiteId { get;}
        string AdminConnection { get; }
        string EventShippingType { get; }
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
        bool SecureManualCalls { get; }
        bool SecureTargetedCalls { get; }
        string RegistrationAddress { get; }
        string DefaultDoNewCallSuffix { get; }
        string OutboundOriginatorPattern { get; }
        bool ControlledRecording { get; }
        string RecordingFolderName { get; }
        IDomain Domain { get; }
        string AgentSpecialHeader { get; }
        int Debug { get; }
        string ACDCallLabel { get; }
        bool AllowDirectCalls { get; }
        bool DialRequestEnqueuedByCarriers { get; }
        int CarrierOverloadMinimumDelay { get; }
        bool AllowInboundToAgentAccount { get; }
        bool DirectCallsForcePause { get; }
        bool DropConnectionOnPause { get; }
        bool StopRecordingOnExternalTransfer { get; }
        int AutoReadyDelay { get; }
        bool ConsultationModelIsFull { get; }
        bool ConsultedAgentMustBeReady { get; }
        string ConsultedAgentAllowedStates { get; }
        bool ConsultedAgentBecomesNotReady { get; }
        bool MapExtToAgtForBlind { get; }
        bool SipCallerIdentification { get; }
        string SipCallerIdentificationFormat { get; }
        bool TargetedCallsQueued { get; }
        string PhoneCommandsPrefix { get; }
        string PhoneCommandLogin { get; }
        string PhoneCommandLogout { get; }
        string PhoneCommandReady { get; }
        string PhoneCommandPause { get; }
        string PhoneCommandListen { get; }
        bool SendMonGroup { get; }
        int OverflowDisconnectCode { get; }
        bool ResetSkillsOnQueueForward { get; }
        bool ResetLanguagesOnQueueForward { get; }
        string MonitorPrevious { get; }
        string MonitorWarn { get; }
        string MonitorNext { get; }
        string MonitorWaitNext { get; }
        bool BroadcastDTMFs { get; }
        bool QueueStatsOnImmediateOverflow { get; }
        bool NumberingRulesReplaceStatDestination { get; }
        string PostRecordedConversationCommand { get; }
        bool EnforceEnqueuedCallbackActivitySettings { get; }
        bool EnforceVoicemailActivitySettings { get; }
    }
    /// <summary>
    /// A subscription exposes its role, key and event-package handler, along with Terminate and
    /// Notify.
    /// </summary>
    public interface ICtiSubscription {
        void Terminate();
        void Notify();
        SubscriptionRole Role { get; }
        string Key { get; }
        ICtiSubscriptionEventPackageHandler EventPackageHandler { get; }
    }
    /// <summary>
    /// This holds only the package name. The message-waiting and presence subscription interfaces
    /// extend it with their own state.
    /// </summary>
    public interface ICtiSubscriptionEventPackageHandler {
        string EventPackageName { get; }
    }
    /// <summary>
    /// SendData reports an int, while ProcessData returns nothing. Both use the buffer, offset and
    /// count slice convention.
    /// </summary>
    public interface IDataTransport {
        void ChannelOpened();
        void ProcessData( byte[] data, int offset, int count );
        int SendData( byte[] data, int offset, int count );
    }
    /// <summary>
    /// Unlike the string-valued store on IApplication, domain entries hold object values.
    /// </summary>
    public interface IDomain {
        string DomainId { get; }
        void Add( string key, object value );
        void Remove( string key );
        object this[ string key ] { get; set; }
    }
    public interface IDomainTypeProvider {
        string DomainType {get;}
    }
    /// <summary>
    /// A cookie is also a header value. Its name is fixed, while its value, domain, path and expiry
    /// can be changed.
    /// </summary>
    public interface IHttpCookie : IHttpHeaderValue {
        string CookieName { get; }
        string CookieValue { get; set; }
        string Domain { get; set; }
        string Path { get; set; }
        DateTime Expires { get; set; }
    }
    /// <summary>
    /// Each Add overload adds one more cookie attribute than the previous one, ending with a form
    /// that takes a whole IHttpCookie. Cookies can be indexed by name or by position.
    /// </summary>
    public interface IHttpCookiesCollection {
        void Add( string cookieName, string cookieValue );
        void Add( string cookieName, string cookieValue, string path );
        void Add( string cookieName, string cookieValue, string path, string domain );
        void Add( string cookieName, string cookieValue, string path, string domain, DateTime expires );
        void Add( IHttpCookie cookie );
        void Remove( string cookieName );
        void Clear();
        IHttpCookie this[ string cookieName ] { get; }
        IHttpCookie this[ int index ] { get; }
        string[] Keys { get; }
        IHttpCookie[] Values { get; }
    }
    /// <summary>
    /// A header has a name and may hold several values. Add returns an int, and values can be
    /// inserted or removed by index. The header is also enumerable and comparable.
    /// </summary>
    public interface IHttpHeader : IEnumerable, IComparable {
        string Name { get; }
        string Value { get; set; }
        IHttpHeaderValue this[int index] { get; }
        int Count { get; }
        int Add( string headerValue );
        int Add( IHttpHeaderValue headerValue );
        void Insert( int index, string headerValue );
        void Insert( int index, IHttpHeaderValue headerValue );
        void RemoveAt( int index );
    }
    /// <summary>
    /// Because every class inherits object.ToString, the redeclared ToString member is satisfied
    /// without extra code.
    /// </summary>
    public interface IHttpHeaderValue {
        string Value { get; set; }
        string ToString();
    }
    /// <summary>
    /// Add and Set both accept a whole header. Log writes the collection to the given monitoring
    /// object with a prefix and level.
    /// </summary>
    public interface IHttpHeadersCollection {
        void Add( string headerName, string headerValue );
        void Add( string headerName, IHttpHeaderValue headerValue );
        void Add( IHttpHeader header );
        void Set( IHttpHeader header );
        void Remove( string headerName );
        void Clear();
        int Count { get; }
        IHttpHeader this[ string headerName ] { get; }
        IHttpHeader this[ int index ] { get; }
        string[] Keys { get; }
        object[] Values { get; }
        void Log( ZalriRex.ApplicationServer.Diagnostics.IMonitoring monitoring, string strPrefix, ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel level );
    }
}
