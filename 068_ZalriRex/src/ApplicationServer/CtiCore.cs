using System;
using System.Collections;
using System.Collections.Generic;
using ZalriRex;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Event handling (reacting to events) CTI logic is encapsulated in implementers of this interface
    /// </summary>
    public interface ICtiController
    {
        #region SERVICES
        /// <summary>
        /// Recording has not been implemented by any controller and it's replaced by
        /// partial recording defined at Conversation objects. The two methods below
        /// are kept just for backwards compatibility
        /// </summary>
        /// <param name="contactId"></param>
        /// <param name="fileName"></param>
        /// <param name="counter"></param>
        void StatPhoneContactRecordingStart(string contactId, string fileName , string counter );
        /// <summary>
        /// Kept only for callers built against it; recording lives on the conversation objects.
        /// </summary>
        void StatPhoneContactRecordingStop( string contactId );
        #endregion SERVICES

        #region EVENT HANDLING
        /// <summary>
        /// The CTI script must handle it and return TRUE
        /// </summary>
        bool EvtPopupRequested(string requestor, string destination);
        /// <summary>
        /// The CTI script must handle it and return true
        /// </summary>
        bool EvtPopupRequested(ICtiConversation conversation, ICtiParty requestor, string destination);
        /// <summary>
        /// The CTI script must handle it and return TRUE
        /// </summary>
        bool EvtMakeCallRequested(ICtiConversation conversation, ICtiParty requestor, Destination destination);
        /// <summary>
        /// The CTI script must handle it and return TRUE
        /// </summary>
        bool EvtMakeCallRequested(string requestor, Destination destination);
        /// <summary>
        /// The CTI script must handle it and return TRUE
        /// </summary>
        bool EvtTransferRequested(ICtiConversation conversation, ICtiParty requestor, string destination);
        /// <summary>
        /// Specific subscription event requested. Handle it so the subscription gets active or update it if it's already active and return TRUE.
        /// If it's terminating then just cancel any alarm associated to it and return TRUE.
        /// </summary>
        bool EvtSubscriptionRequested(string subscriptionResource, string requestor, string subscriptionEvent);
        /// <summary>
        /// Auxiliary string for monitoring purposes
        /// </summary>
        String TraceInfo { get; }

        // These Event Notifications only must do something when running under control of a ICtiCore object
        // By default they establish direct links between the CtiBrigde and the Calling Party
        // Subscription related events
        /// <summary>
        /// ICtiBridge instances expose active subscription. This is needed for any controller that needs to terminate conversations based 
        /// on Bridge or Messaging Server restarts.
        /// </summary>
        void EvtSubscriptionInitiated(ICtiSubscription subscription);
        /// <summary>
        /// Subscription events matter only under an ICtiCore; with no core they do nothing.
        /// </summary>
        void EvtSubscriptionTerminated(ICtiSubscription subscription);
        void EvtNotificationReceived(ICtiSubscription subscription);
        // DTMF handling
        void EvtDtmfReceived(ICtiConversation conversation, ICtiParty party, string dtmf);
        // Conversation Data handling events
        /// <summary>
        /// At least one property has changed or added. Update copy on ICtiConversation
        /// </summary>
        /// <param name="conversation"></param>
        /// <param name="newProperties"></param>
        void EvtConversationDataChanged(ICtiConversation conversation, IConversationProperties newProperties);
        // Party status related events
        void EvtPartyOffered(ICtiConversation conversation, ICtiParty party);
        void EvtPartyConnected(ICtiConversation conversation, ICtiParty party);
        void EvtHiddenPartyConnected(ICtiConversation conversation, ICtiParty party);
        void EvtPartyHeld(ICtiConversation conversation, ICtiParty party);
        void EvtPartyDialing(ICtiConversation conversation, ICtiParty party);
        void EvtPartyRinging(ICtiConversation conversation, ICtiParty party);
        /// <summary>
        /// reason carries the disconnect cause as an int; the hidden variant is for parties not
        /// shown in Parties.
        /// </summary>
        void EvtPartyDisconnected(ICtiConversation conversation, ICtiParty party, int reason);
        void EvtHiddenPartyDisconnected(ICtiConversation conversation, ICtiParty party, int reason);
        // Conference events
        void EvtConferenceStatusChanged(ICtiConversation conversation, bool created);
        // Transfer related events
        void EvtTransferring(ICtiConversation from, ICtiParty[] removedParties, ICtiConversation to, ICtiParty[] addedParties);
        void EvtTransferSucceeded(ICtiConversation conv);
        void EvtTransferFailed(ICtiConversation conv);
        // Registration, implies subscription but it's clearer to separate them
        void EvtRegistrationAdded(string registrationId);
        /// <summary>
        /// Unlike the other registration events this returns a bool, letting the controller accept
        /// or refuse the registration.
        /// </summary>
        bool OnRegistrationRequest( string registrationId);
        void EvtRegistrationRemoved(string registrationId);
        void EvtRegistrationUpdated(string registrationId);
        /// <summary>
        /// Force subscription termination with the resource
        /// </summary>
        void Stop();
        #endregion EVENT HANDLING

        // Defaults to original mapping
        /// <summary>
        /// Defined by the controller the destination to be used when the conversation is launched by a controller using a logical name only
        /// </summary>
        Destination GetInternalDestinationMapping(ICtiConversation conversation, Destination destination, String internalDestination);
        /// <summary>
        /// Defined by the Controller the resource to be used in Outcalls, Forwarders
        /// </summary>
        /// <param name="conversation"></param>
        /// <param name="role"></param>
        /// <returns></returns>
        Destination GetResource(ICtiConversation conversation, PartyRole role);
    }

    public interface ICtiControllerMaster
   	{
        /// <summary>
        /// Return the instance controller associated to conversation or null if there is not any
        /// </summary>
		ICtiController GetController(ICtiConversation conversation);
        /// <summary>
        /// All controllers managed by this master controller
        /// </summary>
        ICtiController[] Controllers { get; }
        // Needed for controllers to access the bridge instance that handles its events
        ICtiCore Core { get; set; }
        // Needed for controllers to access resources
        ICtiSettings Settings { get; set; }
    }

   	/// <summary>
	/// Models a Conversation
	/// </summary>
	public interface ICtiConversation
	{
        #region PROPERTIES

        /// <summary>
        /// Conference monitor 
        /// </summary>
        ICtiParty MonitorId { get; }
        PartyResult MakeCall(Destination destination);
        /// <summary>
        /// Creation time of the conversation
        /// </summary>
        DateTime CreationTime { get; }
		/// <summary>
		/// Active parties, eventually including Announcer
		/// </summary>
		int ActiveParties { get; }
		/// <summary>
		/// Party collection in the Conversation Object, filtering out Announcer
		/// </summary>
		ICtiParty[] Parties { get; }
		/// <summary>
		/// Full party collection in the conversation object
		/// </summary>
		ICtiParty[] AllParties { get; }
        /// <summary>
        /// Conversation identifier, unique
        /// </summary>
        String Id { get; }
        /// <summary>
        /// Conference bridge conventional party
        /// </summary>
		ICtiParty ConferenceBridge { get; }
        /// <summary>
        /// Consulted agent convenitional party
        /// </summary>
        ICtiParty ConsultedAgent { get; }
        /// <summary>
        /// Agent party
        /// </summary>
        ICtiParty Agent { get; }
        /// <summary>
        /// Customer party
        /// </summary>
        ICtiParty Customer { get; }
        /// <summary>
        /// Preprocessor conventional party
        /// </summary>
        ICtiParty Preprocessor { get; }
        ICtiParty AmdServer { get; }
        ICtiParty QueueServer { get; }
        /// <summary>
        /// MonitoringServer
        /// </summary>
        ICtiParty MonitoringServer { get; }
        /// <summary>
        /// Conventional party for announces
        /// </summary>
        ICtiParty Announcer { get; }
        /// <summary>
        /// True if the conversation is in conference mode
        /// </summary>
        bool IsConference { get; }
        /// <summary>
        /// Parent conversation, if there is one
        /// </summary>
        ICtiConversation ParentConversation { get; }

        /// <summary>
        /// Bulk collection for conversation properties, passed on to the controller
        /// </summary>
        IConversationProperties Properties { get; }
        /// <summary>
        /// Clear userData associanted to the conversation
        /// </summary>
        void ClearUserData();
        /// <summary>
        /// Same as ICtiConversation.ClearUserData but keep those UserData items indicated in exclusions
        /// </summary>
        /// <param name="exclusions"></param>
        void ClearUserData(IEnumerable<ZalriRex.ApplicationServer.ConversationExtraData> exclusions);
        /// <summary>
        /// Set a new value in the UserData collection for a given key
        /// </summary>
        void SetUserData(ConversationExtraData key, Object value);
        /// <summary>
        /// Get value of the object associated to a UserData key
        /// </summary>
        object GetUserData(ConversationExtraData extraData);
        /// <summary>
        /// Remove and return the object associated to a UserData key
        /// </summary>
        object RemoveUserData(ConversationExtraData extraData);
        /// <summary>
        /// Processes CTI Events for this conversation. Controller can be null for
        /// conversations that don't needd the CTI intelligence.
        /// </summary>
        ICtiController Controller { get; set; }
        #endregion PROPERTIES

        #region SERVICES
        /// <summary>
        /// Get party from address
        /// </summary>
        /// <returns></returns>
        ICtiParty GetPartyByAddress(string address);
        /// <summary>
        /// Return the customer if party is an agent or the agent if the party is the customer
        /// </summary>
        ICtiParty GetRelatedParty(ICtiParty party);

        /// <summary>
        /// Hold the requesting party
        /// </summary>
        PartyResult Hold(ICtiParty requestor);

		/// <summary>
		/// Hold if the destination is in the conversation. If it's blank then hold the requestor
		/// </summary>
		PartyResult Hold(ICtiParty requestor, string destination);

        /// <summary>
        /// System wide hold. Internally uses verbatim phone number strings in any party to determine if it's placed on hold or blackholed
        /// </summary>
		bool SystemBlackHole(ICtiParty party, ICtiParty inrelation);

        /// <summary>
        /// The internal implementation of hold that calls into ICtiParty
        /// </summary>
        /// <param name="requestor"></param>
        /// <returns></returns>
        PartyResult SystemHold(ICtiParty requestor);

        /// <summary>
        /// Retrieve the requesting party
        /// </summary>
        PartyResult Retrieve(ICtiParty requestor);

        bool IsHoldingEveryone(ICtiParty requestor);

        /// <summary>
        /// Retrieve the party
        /// </summary>
        PartyResult Retrieve(ICtiParty requestor, ICtiParty toRetrieve);

        /// <summary>
        /// Hold the requestor and retrieve the other one
        /// </summary>
        PartyResult Alternate(ICtiParty requestor);

        /// <summary>
        /// Default implementation makes the requestor's call
        /// </summary>
        PartyResult MakeCall(ICtiParty requestor, Destination destination, bool allowAgentConversationReuse);
        /// <summary>
        /// Make a call preventing endless loops between agents by limiting the number of destination changed for any conversation
        /// </summary>
        PartyResult MakeCall(ICtiParty requestor, Destination destination, bool allowAgentConversationReuse, bool ensureNoAnnoucer);

        /// <summary>
        /// New call with default settings, agent conversation reuse allowed
        /// </summary>
        PartyResult MakeCall(ICtiParty requestor, Destination destination);

        /// <summary>
        /// Make the call directly to the party, allowing any local address
        /// </summary>
        PartyResult MakeCall(ICtiParty requestor, ICtiParty destination);

        /// <summary>
        /// Clear conversation by destroying all the parties, for bridge cleanup 
        /// </summary>
        void Kill();

        /// <summary>
        /// Clear any party from the conversation
        /// </summary>
        PartyResult Clear( ICtiParty requestor);

        /// <summary>
        /// Clear a specific party using reason 
        /// </summary>
        PartyResult Clear(ICtiParty toBeCleared, int reason);

        /// <summary>
        /// Clear a party using its address, irrespective of it's role
        /// </summary>
        PartyResult ClearByAddress(string address);

        /// <summary>
        /// Clear conversation by destroying all parties, for bridge cleanup
        /// </summary>
        PartyArrayResult Clear();

        /// <summary>
        /// Clear conversation by requesting all parties to hangup with the given reason
        /// </summary>
        PartyArrayResult Clear(int reason);

        /// <summary>
        /// SIP Redirect for 3PCC
        /// </summary>
        PartyResult Redirect(Destination destination, int validity);
        /// <summary>
        /// SIP Redirect for 3PCC
        /// </summary>
        PartyResult Redirect(Destination destination);

        /// <summary>
        /// Transfer conversation to the requested party
        /// </summary>
        ConversationResult Transfer(ICtiParty requestor);
        /// <summary>
        /// Transfer conversation to the requested party managed by the given controller
        /// </summary>
        ConversationResult Transfer(ICtiParty requestor, ICtiController controller);
        /// <summary>
        /// Blind transfer conversation to the requested party
        /// </summary>
        ConversationResult Transfer(ICtiParty requestor, ICtiParty destination);
        /// <summary>
        /// Blind transfer conversation to the requested party managed by the given controller
        /// </summary>
        ConversationResult Transfer(ICtiParty requestor, ICtiParty destination, ICtiController controller);
        /// <summary>
        /// Launch new conversation, blind transfer
        /// </summary>
        ConversationResult Transfer(ICtiParty requestor, Destination destination);
        /// <summary>
        /// Launch new conversation, blind transfer managed by the given controller
        /// </summary>
        ConversationResult Transfer(ICtiParty requestor, Destination destination, ICtiController controller);
        /// <summary>
        /// Destroy Requestor, alternate the other, and connect it to the Destination
        /// </summary>
        PartyResult Reconnect(ICtiParty requestor, Destination destination);
        
        /// <summary>
        /// Same as PartyResult Reconnect(ICtiParty, Destination) but with a specific (secure) transport destination
        /// </summary>
        PartyResult SecureReconnect(ICtiParty requestor, Destination destination);

        /// <summary>
        /// Default conference
        /// </summary>
        PartyArrayResult Conference(ICtiParty requestor);
        /// <summary>
        /// Conference using a specific conference bridge
        /// </summary>
        PartyArrayResult Conference(ICtiParty requestor, Destination conferenceBridge);

        /// <summary>
        /// Replace party fromconversation with a party from a different conversation with the same requestor as this one
        /// </summary>
		ConversationResult Replace( ICtiParty toReplace, ICtiParty replacement);

        /// <summary>
        /// Start recording
        /// </summary>
        /// <param name="initialFileCounter">Initial file counter</param>
        /// <param name="recordingAuthorization">Authorization flags</param>
        /// <param name="settings">Encrypted recording strings</param>
        /// <param name="ignoreSingleFileMode">Ignore single file mode</param>
        int StartRecording(int initialFileCounter, RecordingAuthorizationMode recordingAuthorization, RecordingSettings settings, bool ignoreSingleFileMode);
        /// <summary>
        /// Undo system wide hold, see ICtiConversation.SystemBlackHole
        /// </summary>
		bool UndoSystemBlackHole(ICtiParty party, ICtiParty inrelation);

        /// <summary>
        /// Same as original but returns the result when stopping the recording
        /// </summary>
        bool StopRecording();
        /// <summary>
        /// Same as original but returns the result when stopping the recording
        /// </summary>
        bool StopRecording(RecordingAuthorizationMode recordingAuthorization);
        /// <summary>
        /// Launch popup script
        /// </summary>
        void Popup(ICtiParty target, string url);

        /// <summary>
        /// Return outbound gateway for an specific carrier
        /// </summary>
        String GetOutboundGateway(string carrier, out String resource);

        /// <summary>
        /// Get an external resource for a given role. Defined in IApplicationServer.ResourceConnections 
        /// element inside Application element in Settings.xml file
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        String GetResourceUri(ResourceRole role);

        /// <summary>
        /// Get an external ResourceRole resource managed by the Controller and the Provider of the party
        /// </summary>
        /// <param name="role"></param>
        /// <param name="party"></param>
        /// <returns></returns>
        String GetResourceUri(ResourceRole role, ICtiParty party);

        /// <summary>
        /// Let the CTI business logic avoid using the indicated uri for the conversation
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        int CurrentResourceFailed(ResourceRole role);

        /// <summary>
        /// Locally calculated party that needs to be retrieved from Hold
        /// </summary>
        /// <returns></returns>
        ICtiParty GetToBeRetrieved ();
        #endregion SERVICES

        /// <summary>
        /// True while the conversation is being cleared; event handlers can check it to avoid
        /// acting on parties that are going away.
        /// </summary>
        bool Clearing { get; }
    }
}
