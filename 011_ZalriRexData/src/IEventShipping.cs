/*
 * Declares the contract a component implements to take in events about agents, contacts, queues,
 * IVR steps, recordings, transcriptions and the event server. Most event kinds come as three
 * overloads: one that starts with a long eventId, one with the same fields but no eventId, and one
 * that takes a single object whose type shares the event's name. Almost every positional overload
 * starts with a UTC DateTime, a TimeSpan offset, SiteId and ServerId, followed by the event's own
 * fields. Apart from the ContactId members, which return a string, every member returns void.
 */
namespace ZalriRex.Data
{
    /// <summary>
    /// None of these members has a default body, so each implementing class must supply every
    /// overload. Adding an overload here breaks every implementer until the new overload is added
    /// there too. Overload resolution does not depend on the order of declaration, so reordering
    /// members changes nothing for callers.
    /// </summary>
    public interface IEventShipping
    {
        /// <summary>
        /// The leading long eventId is the only thing that sets this overload apart from the next
        /// one, since the first parameter types differ (long against DateTime). An int literal in
        /// that position converts to long, so it binds here. userRoles is typed as UserRoles, while
        /// AgentClientRoles takes its roles as a plain int.
        /// </summary>
        void AgentLogin(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, ZalriRex.Data.UserRoles userRoles, string extention, string ipAddress);

        /// <summary>
        /// The parameter names are the same as in the overload above. Named arguments written for
        /// one overload therefore also bind to the other, except eventId, which this overload does
        /// not have, so a caller here cannot supply an id.
        /// </summary>
        void AgentLogin(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string AgentId, ZalriRex.Data.UserRoles userRoles, string extention, string ipAddress);

        /// <summary>
        /// The file has no using directives, so AgentLogin as a parameter type is looked up in
        /// ZalriRex.Data and then in the enclosing ZalriRex namespace. The whole event travels as
        /// one value, which lets its type gain fields without this signature changing.
        /// </summary>
        void AgentLogin(AgentLogin dataInfo);


        void AgentActiveContact(AgentActiveContact dataInfo);

        void AgentActiveContact(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string contactId);

        void AgentActiveContact(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string AgentId, string contactId);


        /// <summary>
        /// clientRoles is a plain int in all three overloads, so the compiler does not limit the
        /// values a caller passes. This contrasts with the UserRoles enum that AgentLogin takes.
        /// </summary>
        void AgentClientRoles(AgentClientRoles dataInfo);

        void AgentClientRoles(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, int clientRoles);

        void AgentClientRoles(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string AgentId, int clientRoles);

        /// <summary>
        /// Logout carries only the common header plus AgentId. Its three overloads differ only in
        /// whether eventId is present and in the object form.
        /// </summary>
        void AgentLogout(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId);

        void AgentLogout(System.DateTime UTCDateTime,
            System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId);

        void AgentLogout(AgentLogout dataInfo);


        /// <summary>
        /// MediaType is qualified with ZalriRex rather than ZalriRex.Data. The same type appears as
        /// media in AgentReady and as ContactType in the contact-offered and dialing events.
        /// </summary>
        void AgentNotReady(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, ZalriRex.MediaType media);

        void AgentNotReady(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string AgentId, ZalriRex.MediaType media);

        void AgentNotReady(AgentNotReady dataInfo);

        /// <summary>
        /// ContactId comes before AgentId here, while AgentDialing and AgentActiveContact put
        /// AgentId first. Both are strings, so arguments swapped by position still compile. Named
        /// arguments avoid that mistake.
        /// </summary>
        void AgentProcessing(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string AgentId, string teamId);

        void AgentProcessing(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string AgentId, string teamId);

        void AgentProcessing(AgentProcessing dataInfo);

        /// <summary>
        /// teamId comes last and follows media. AgentProcessing, AgentDialing and AgentTeamChange
        /// also take teamId as a string.
        /// </summary>
        void AgentReady(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, ZalriRex.MediaType media, string teamId);

        void AgentReady(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string AgentId, ZalriRex.MediaType media, string teamId);

        void AgentReady(AgentReady dataInfo);

        /// <summary>
        /// The order is AgentId, then contactId, then teamId, all strings. Compare AgentProcessing
        /// before reordering arguments at a call site, because the compiler cannot catch a swap
        /// between them.
        /// </summary>
        void AgentDialing(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string contactId, string teamId);

        void AgentDialing(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string AgentId, string contactId, string teamId);

        void AgentDialing(AgentDialing dataInfo);

        void AgentUnreachable(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string contactId);

        void AgentUnreachable(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string AgentId, string contactId);

        void AgentUnreachable(AgentUnreachable dataInfo);

        /// <summary>
        /// The pause and waiting overloads have the same shape. Only the last string's name
        /// differs, pauseReasonId here and reasonId in AgentSetWaitingCodeId, which matters for
        /// named arguments.
        /// </summary>
        void AgentSetPauseCodeId(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string pauseReasonId);

        void AgentSetPauseCodeId(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string AgentId, string pauseReasonId);

        void AgentSetPauseCodeId(AgentSetPauseCodeId dataInfo);

        void AgentSetWaitingCodeId(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string reasonId);

        void AgentSetWaitingCodeId(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string AgentId, string reasonId);

        void AgentSetWaitingCodeId(AgentSetWaitingCodeId dataInfo);

        void AgentTeamChange(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string AgentId, string teamId);

        void AgentTeamChange(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string AgentId, string teamId);

        void AgentTeamChange(AgentTeamChange dataInfo);


        /// <summary>
        /// From here through ViewScreenStop the parameters use lower-case names such as uTCDateTime
        /// and siteId. C# names are case-sensitive, so a named argument written as UTCDateTime for
        /// an agent event does not bind to these members.
        /// </summary>
        void MonitorWarning(long eventId, System.DateTime uTCDateTime, System.TimeSpan timezoneOffset, string siteId, string serverId, string agentId, string contactId);

        void MonitorWarning(System.DateTime uTCDateTime, System.TimeSpan timezoneOffset, string siteId, string serverId,
            string agentId, string contactId);

        void MonitorWarning(MonitorWarning dataInfo);


        /// <summary>
        /// agentId and spiedAgentId are adjacent strings after contactId. Swapping them by position
        /// compiles and reverses which agent is which.
        /// </summary>
        void MonitorStart(long eventId, System.DateTime uTCDateTime, System.TimeSpan timezoneOffset, string siteId, string serverId, string agentId, string contactId, string spiedAgentId);

        void MonitorStart(System.DateTime uTCDateTime, System.TimeSpan timezoneOffset, string siteId, string serverId,
            string agentId, string contactId, string spiedAgentId);

        void MonitorStart(MonitorStart dataInfo);


        /// <summary>
        /// The end event carries no contactId or spiedAgentId, only agentId. Any pairing with a
        /// MonitorStart call therefore rests on agentId alone.
        /// </summary>
        void MonitorEnd(long eventId, System.DateTime uTCDateTime, System.TimeSpan timezoneOffset, string siteId, string serverId, string agentId);

        void MonitorEnd(System.DateTime uTCDateTime, System.TimeSpan timezoneOffset, string siteId, string serverId,
            string agentId);

        void MonitorEnd(MonitorEnd dataInfo);


        /// <summary>
        /// This is the screen counterpart of MonitorStart without a contactId. spiedAgentId again
        /// follows agentId.
        /// </summary>
        void ViewScreenStart(long eventId, System.DateTime uTCDateTime, System.TimeSpan timezoneOffset, string siteId, string serverId, string agentId, string spiedAgentId);

        void ViewScreenStart(System.DateTime uTCDateTime, System.TimeSpan timezoneOffset, string siteId, string serverId,
            string agentId, string spiedAgentId);

        void ViewScreenStart(ViewScreenStart dataInfo);


        /// <summary>
        /// Like MonitorEnd, the stop event identifies only agentId.
        /// </summary>
        void ViewScreenStop(long eventId, System.DateTime uTCDateTime, System.TimeSpan timezoneOffset, string siteId, string serverId, string agentId);

        void ViewScreenStop(System.DateTime uTCDateTime, System.TimeSpan timezoneOffset, string siteId, string serverId,
            string agentId);

        void ViewScreenStop(ViewScreenStop dataInfo);


        /// <summary>
        /// Fifteen parameters, nine of them strings in a row after ContactType, so order mistakes
        /// still compile. This overload names the user-to-user field uui, while the next overload
        /// names it UUI. A named argument must use the spelling of the overload it targets.
        /// </summary>
        void PhoneContactOffered(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, ZalriRex.MediaType ContactType, string destination, string originator, string uui, string activityId, string lowLevelInfo, string campaignId, string recordingId, string threadId);

        void PhoneContactOffered(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, ZalriRex.MediaType ContactType, string destination, string originator, string UUI,
            string activityId, string lowLevelInfo, string campaignId, string recordingId, string threadId);

        void PhoneContactOffered(PhoneContactOffered dataInfo);


        /// <summary>
        /// role is a plain int and deviceDescription a free string. The signature places no limits
        /// on either.
        /// </summary>
        void PhoneContactReconnect(long eventId, System.DateTime uTCDateTime, System.TimeSpan timezoneOffset, string siteId, string serverId, string contactId, string deviceDescription, int role);

        void PhoneContactReconnect(System.DateTime uTCDateTime, System.TimeSpan timezoneOffset, string siteId, string serverId,
            string contactId, string deviceDescription, int role);

        void PhoneContactReconnect(PhoneContactReconnect dataInfo);

        /// <summary>
        /// Twenty parameters: the PhoneContactOffered fields, then dialingMode, lockedDialing,
        /// dialReason, enqueuedCallback and rebootedId, with threadId still last. lockedDialing and
        /// enqueuedCallback are both bool with an int between them, so a swap by position compiles.
        /// </summary>
        void PhoneContactDialing(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, ZalriRex.MediaType ContactType, string destination, string originator, string uui, string activityId, string lowLevelInfo, string campaignId, string recordingId, ZalriRex.Data.OutboundMode dialingMode, bool lockedDialing, int dialReason, bool enqueuedCallback, string rebootedId, string threadId);

        void PhoneContactDialing(System.DateTime UTCDateTime,
            System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId,
            ZalriRex.MediaType ContactType, string destination, string originator, string uui, string activityId,
            string lowLevelInfo, string campaignId, string recordingId, ZalriRex.Data.OutboundMode dialingMode, bool lockedDialing,
            int dialReason, bool enqueuedCallback, string rebootedId, string threadId);

        void PhoneContactDialing(PhoneContactDialing dataInfo);


        /// <summary>
        /// After originator the order is activityId, campaignId, lowLevelInfo. PhoneContactOffered
        /// uses activityId, lowLevelInfo, campaignId. Code that passes arguments to both must not
        /// reuse one order, since all three are strings.
        /// </summary>
        void EMailContactOffered(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, ZalriRex.MediaType ContactType, string destination, string originator, string activityId, string campaignId, string lowLevelInfo, string subject, string threadId);

        void EMailContactOffered(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, ZalriRex.MediaType ContactType, string destination, string originator,
            string activityId, string campaignId, string lowLevelInfo, string subject, string threadId);

        void EMailContactOffered(EMailContactOffered dataInfo);


        /// <summary>
        /// Both positional overloads split across two lines. destinationIsInternal is the only
        /// non-string field after the header, and it comes last.
        /// </summary>
        void tempConsultNew(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string destination, string originator, string recordingId, bool destinationIsInternal);

        void tempConsultNew(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string destination, string originator, string recordingId, bool destinationIsInternal);

        /// <summary>
        /// The type tempConsultNew shares its lower-case name with the method. C# resolves the
        /// parameter type and the method name separately, so both can coexist.
        /// </summary>
        void tempConsultNew(tempConsultNew dataInfo);

        /// <summary>
        /// Reconnect is the only event here with just an object form and no positional overloads.
        /// Callers must build a Reconnect value first.
        /// </summary>
        void Reconnect(Reconnect dataInfo);


        /// <summary>
        /// connected comes before consultedAgent. The overloads take no AgentId field, so
        /// consultedAgent is the only agent reference.
        /// </summary>
        void tempConsultProgress(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, bool connected, string consultedAgent);

        void tempConsultProgress(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, bool connected, string consultedAgent);

        void tempConsultProgress(tempConsultProgress dataInfo);


        /// <summary>
        /// transfer is the only event-specific field beyond ContactId.
        /// </summary>
        void tempConsultEnd(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, bool transfer);

        void tempConsultEnd(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, bool transfer);

        void tempConsultEnd(tempConsultEnd dataInfo);


        /// <summary>
        /// destination and agentId are adjacent strings after ContactId, so a positional swap
        /// compiles.
        /// </summary>
        void tempForwardRequest(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string destination, string agentId);

        void tempForwardRequest(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string destination, string agentId);

        void tempForwardRequest(tempForwardRequest dataInfo);


        /// <summary>
        /// transfered and external are adjacent bools, so passing them in the wrong order still
        /// compiles. Named arguments must use the spelling transfered as it stands.
        /// </summary>
        void tempForwardResult(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, bool transfered, bool external);

        void tempForwardResult(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, bool transfered, bool external);

        void tempForwardResult(tempForwardResult dataInfo);


        /// <summary>
        /// AmdId is passed here and again to AnswerMachineInfo. That string is the only field the
        /// two events share beyond the header and ContactId.
        /// </summary>
        void AnswerMachineDetectionStart(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string AmdId);

        void AnswerMachineDetectionStart(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string AmdId);

        void AnswerMachineDetectionStart(AnswerMachineDetectionStart dataInfo);

        /// <summary>
        /// amdResult is typed as AmdResult and comes last. description is a free string that sits
        /// before it.
        /// </summary>
        void AnswerMachineInfo(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string AmdId, string description, ZalriRex.Data.AmdResult amdResult);

        void AnswerMachineInfo(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string AmdId, string description, ZalriRex.Data.AmdResult amdResult);

        void AnswerMachineInfo(AnswerMachineInfo dataInfo);

        /// <summary>
        /// The order is contactId, then agentId, lower-case like the agent events that take a
        /// contact.
        /// </summary>
        void ContactPreview(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string contactId, string agentId);

        void ContactPreview(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string contactId, string agentId);

        void ContactPreview(ContactPreview dataInfo);

        /// <summary>
        /// This has fewer fields than PhoneContactOffered: no uui, lowLevelInfo or recordingId.
        /// campaignId directly follows activityId, and threadId is again last.
        /// </summary>
        void ChatContactOffered(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, ZalriRex.MediaType ContactType, string destination, string originator, string activityId, string campaignId, string threadId);

        void ChatContactOffered(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, ZalriRex.MediaType ContactType, string destination, string originator, string activityId,
            string campaignId, string threadId);

        void ChatContactOffered(ChatContactOffered dataInfo);

        /// <summary>
        /// ContactDisconnected has four positional overloads. These two both take eventId and
        /// differ only by the trailing MappedReason. With eventId the call has nine arguments
        /// without mappedReason and ten with it, so the argument count alone picks the overload.
        /// </summary>
        void ContactDisconnected(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string originator, ZalriRex.Data.DisconnectParty disconnectParty, int endReason);
        void ContactDisconnected(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string originator, ZalriRex.Data.DisconnectParty disconnectParty, int endReason, ZalriRex.Data.MappedReason mappedReason);

        /// <summary>
        /// The two overloads without eventId capitalise Originator, DisconnectParty and EndReason,
        /// while the eventId overloads use originator, disconnectParty and endReason. Named
        /// arguments must match each overload's spelling.
        /// </summary>
        void ContactDisconnected(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string Originator, ZalriRex.Data.DisconnectParty DisconnectParty, int EndReason);
        void ContactDisconnected(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string Originator, ZalriRex.Data.DisconnectParty DisconnectParty, int EndReason, ZalriRex.Data.MappedReason mappedReason);

        void ContactDisconnected(ContactDisconnected dataInfo);

        /// <summary>
        /// The parameter shares its name with its type ContactHeldReason, which C# allows. Inside
        /// an implementation, references to that name resolve as described in the C# rules for a
        /// simple name that matches both a member and its type.
        /// </summary>
        void ContactHeld(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, ZalriRex.Data.ContactHeldReason ContactHeldReason);

        void ContactHeld(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, ZalriRex.Data.ContactHeldReason ContactHeldReason);

        void ContactHeld(ContactHeld dataInfo);

        /// <summary>
        /// Besides the header, this takes two ints, positive and later action and systemMapping,
        /// plus several strings. Swapping action and systemMapping by position compiles. positive
        /// is an int, not a bool, while argued is a bool.
        /// </summary>
        void ContactQualification(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, int positive, bool argued, string contactQualificationId, ZalriRex.Data.OriginatorType originatorType, string originatorId, int action, int systemMapping, string parameters, string memo);

        void ContactQualification(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, int positive, bool argued, string contactQualificationId,
            ZalriRex.Data.OriginatorType originatorType, string originatorId, int action, int systemMapping, string parameters, string memo);

        void ContactQualification(ContactQualification dataInfo);

        /// <summary>
        /// positive and argued come after originatorId here, but right after ContactId in
        /// ContactQualification. Calls to both cannot share one argument order.
        /// </summary>
        void ContactTopic(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string topic, string value, ZalriRex.Data.OriginatorType originatorType, string originatorId, int positive, bool argued, bool isContactQualification);

        void ContactTopic(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string topic, string value, ZalriRex.Data.OriginatorType originatorType, string originatorId,
            int positive, bool argued, bool isContactQualification);

        void ContactTopic(ContactTopic dataInfo);

        /// <summary>
        /// relationshipType is a RelationTypes value and relationshipId a string, both last. Unlike
        /// most contact events, this one writes contactId in lower case.
        /// </summary>
        void ContactRelationship(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string contactId, ZalriRex.Data.OriginatorType originatorType, string originatorId, ZalriRex.Data.RelationTypes relationshipType, string relationshipId);

        void ContactRelationship(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string contactId, ZalriRex.Data.OriginatorType originatorType, string originatorId, ZalriRex.Data.RelationTypes relationshipType, string relationshipId);

        void ContactRelationship(ContactRelationship dataInfo);

        /// <summary>
        /// relatedContactId and ContactId are both strings. A swap compiles and attaches the event
        /// to the wrong contact.
        /// </summary>
        void ContactTerminated(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string agentId, string relatedContactId);

        void ContactTerminated(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string agentId, string relatedContactId);

        void ContactTerminated(ContactTerminated dataInfo);

        void VoiceDisconnected(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string AgentId);

        void VoiceDisconnected(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string ContactId, string AgentId);

        void VoiceDisconnected(VoiceDisconnected dataInfo);

        /// <summary>
        /// counter is a string, not a number, so callers pass its text form.
        /// </summary>
        void RecordingStart(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string siteId, string serverId, string contactId, string fileName, string counter);

        void RecordingStart(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string siteId, string serverId,
            string contactId, string fileName, string counter);

        void RecordingStart(RecordingStart dataInfo);


        /// <summary>
        /// resourceId is the only event-specific field and is named differently from the
        /// recordingId taken by other events.
        /// </summary>
        void SetRecordingResourceId(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string siteId, string serverId, string contactId, string resourceId);

        void SetRecordingResourceId(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string siteId, string serverId,
            string contactId, string resourceId);

        void SetRecordingResourceId(SetRecordingResourceId dataInfo);


        /// <summary>
        /// forbidden is a plain bool, while SetScreenRecording takes its value as a string.
        /// </summary>
        void SetRecordingForbidden(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string siteId, string serverId, string contactId, bool forbidden);

        void SetRecordingForbidden(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string siteId, string serverId,
            string contactId, bool forbidden);

        void SetRecordingForbidden(SetRecordingForbidden dataInfo);


        /// <summary>
        /// Dequeue has four positional overloads. The two with eventId take 12 arguments, or 13
        /// when queueType is included; the two without eventId take 11 or 12. Five int fields in
        /// this overload (QueuePosition through representativeCount) are open to silent order
        /// mistakes.
        /// </summary>
        void Dequeue(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string QueueId, int QueuePosition, int BroadcastedQueuePosition, int EstimatedWaiting, int BroadcastedEstimatedWaiting, int representativeCount);

        /// <summary>
        /// queueType goes just before representativeCount, not at the end. Adding it to an existing
        /// call means inserting it before the last int.
        /// </summary>
        void Dequeue(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string QueueId, int QueuePosition, int BroadcastedQueuePosition, int EstimatedWaiting, int BroadcastedEstimatedWaiting, ZalriRex.Data.QueueType queueType, int representativeCount);

        void Dequeue(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string QueueId, int QueuePosition, int BroadcastedQueuePosition, int EstimatedWaiting,
            int BroadcastedEstimatedWaiting, int representativeCount);

        void Dequeue(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string QueueId, int QueuePosition, int BroadcastedQueuePosition, int EstimatedWaiting,
            int BroadcastedEstimatedWaiting, ZalriRex.Data.QueueType queueType, int representativeCount);

        void Dequeue(Dequeue dataInfo);


        /// <summary>
        /// EndConsult takes only ContactId, while tempConsultEnd also takes a transfer flag.
        /// </summary>
        void EndConsult(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId);

        void EndConsult(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId);

        void EndConsult(EndConsult dataInfo);

        /// <summary>
        /// ivrId here matches the ivrId taken by StartIVR and IVRInfo.
        /// </summary>
        void EndIVR(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string ivrId);

        void EndIVR(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string ivrId);

        void EndIVR(EndIVR dataInfo);


        /// <summary>
        /// ContactListId is also the value set by SetContactListId, there named contactListId.
        /// </summary>
        void DialingFinished(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string ContactListId);

        void DialingFinished(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string ContactListId);

        void DialingFinished(DialingFinished dataInfo);


        /// <summary>
        /// Enqueue has no broadcasted position or waiting fields, unlike Dequeue and
        /// QueuePositionChanged. With eventId it takes 10 arguments, or 11 with queueType.
        /// </summary>
        void Enqueue(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string QueueId, int QueuePosition, int EstimatedWaiting, int representativeCount);

        /// <summary>
        /// As in Dequeue, queueType sits before representativeCount.
        /// </summary>
        void Enqueue(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string QueueId, int QueuePosition, int EstimatedWaiting, ZalriRex.Data.QueueType queueType, int representativeCount);

        void Enqueue(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string QueueId, int QueuePosition, int EstimatedWaiting, int representativeCount);

        void Enqueue(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string QueueId, int QueuePosition, int EstimatedWaiting, ZalriRex.Data.QueueType queueType, int representativeCount);

        void Enqueue(Enqueue dataInfo);


        /// <summary>
        /// property and value are two free strings after ivrId. Swapping them by position compiles.
        /// </summary>
        void IVRInfo(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string ivrId, string property, string value);

        void IVRInfo(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string ivrId, string property, string value);

        void IVRInfo(IVRInfo dataInfo);


        /// <summary>
        /// reaction is typed as Reaction, while reactionValue is a free string that the signature
        /// does not tie to it.
        /// </summary>
        void ActivityIsClosed(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, ZalriRex.Data.Reaction reaction, string reactionValue);

        void ActivityIsClosed(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, ZalriRex.Data.Reaction reaction, string reactionValue);

        void ActivityIsClosed(ActivityIsClosed dataInfo);

        /// <summary>
        /// OverflowCondition comes from the ZalriRex namespace, while Reaction and OriginatorType
        /// come from ZalriRex.Data. Each typed field is followed by a string value: condition with
        /// conditionValue, reaction with reactionValue.
        /// </summary>
        void Overflow(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, ZalriRex.Data.OriginatorType originatorType, string originatorId, ZalriRex.OverflowCondition condition, string conditionValue, ZalriRex.Data.Reaction reaction, string reactionValue);

        void Overflow(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, ZalriRex.Data.OriginatorType originatorType, string originatorId,
            ZalriRex.OverflowCondition condition, string conditionValue, ZalriRex.Data.Reaction reaction, string reactionValue);

        void Overflow(Overflow dataInfo);

        /// <summary>
        /// Accepted, Connected and Ringing all carry only the header and ContactId, so all three
        /// have identical positional shapes.
        /// </summary>
        void PhoneContactAccepted(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId);

        void PhoneContactAccepted(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId);

        void PhoneContactAccepted(PhoneContactAccepted dataInfo);


        void PhoneContactConnected(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId);

        void PhoneContactConnected(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId);

        void PhoneContactConnected(PhoneContactConnected dataInfo);


        /// <summary>
        /// SetContactListId, SetUui, SetCustomerId, SetScreenRecording and SetLanguage all have the
        /// same shape: the header, ContactId and one string.
        /// </summary>
        void SetContactListId(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string contactListId);

        void SetContactListId(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string contactListId);

        void SetContactListId(SetContactListId dataInfo);


        void SetUui(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string uui);

        void SetUui(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string uui);

        void SetUui(SetUui dataInfo);


        /// <summary>
        /// Target is a single free string and the only field after the header. No contact or agent
        /// id is passed.
        /// </summary>
        void StateMachineReset(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string Target);

        void StateMachineReset(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string Target);

        void StateMachineReset(StateMachineReset dataInfo);


        /// <summary>
        /// item comes before type, and both are enums from ZalriRex.Data. No contact or agent id is
        /// taken.
        /// </summary>
        void StateMachineSendDispatcher(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, ZalriRex.Data.DispatcherRefreshItem item, ZalriRex.Data.DispatcherRefreshType type);

        void StateMachineSendDispatcher(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            ZalriRex.Data.DispatcherRefreshItem item, ZalriRex.Data.DispatcherRefreshType type);

        void StateMachineSendDispatcher(StateMachineSendDispatcher dataInfo);

        void PhoneContactRinging(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId);

        void PhoneContactRinging(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId);

        void PhoneContactRinging(PhoneContactRinging dataInfo);

        /// <summary>
        /// QueuePositionChanged has the same four positional overloads and parameter order as
        /// Dequeue, so the argument counts 12 and 13 with eventId apply here too.
        /// </summary>
        void QueuePositionChanged(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string QueueId, int QueuePosition, int BroadcastedQueuePosition, int EstimatedWaiting, int BroadcastedEstimatedWaiting, int representativeCount);

        void QueuePositionChanged(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string QueueId, int QueuePosition, int BroadcastedQueuePosition, int EstimatedWaiting, int BroadcastedEstimatedWaiting, ZalriRex.Data.QueueType queueType, int representativeCount);

        void QueuePositionChanged(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string QueueId, int QueuePosition, int BroadcastedQueuePosition, int EstimatedWaiting,
            int BroadcastedEstimatedWaiting, int representativeCount);

        void QueuePositionChanged(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string QueueId, int QueuePosition, int BroadcastedQueuePosition, int EstimatedWaiting,
            int BroadcastedEstimatedWaiting, ZalriRex.Data.QueueType queueType, int representativeCount);

        void QueuePositionChanged(QueuePositionChanged dataInfo);


        /// <summary>
        /// SendAutoAnswer and SendAutoReceive differ only in name. Both take the header and
        /// ContactId.
        /// </summary>
        void SendAutoAnswer(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId);

        void SendAutoAnswer(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId);

        void SendAutoAnswer(SendAutoAnswer dataInfo);

        void SendAutoReceive(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId);

        void SendAutoReceive(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId);

        void SendAutoReceive(SendAutoReceive dataInfo);


        void SetCustomerId(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string customerId);

        void SetCustomerId(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string customerId);

        void SetCustomerId(SetCustomerId dataInfo);


        /// <summary>
        /// screenRecording is a string here, not the bool used by SetRecordingForbidden.
        /// </summary>
        void SetScreenRecording(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string screenRecording);

        void SetScreenRecording(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string screenRecording);

        void SetScreenRecording(SetScreenRecording dataInfo);


        /// <summary>
        /// LangCode is a free string. The signature does not restrict its format.
        /// </summary>
        void SetLanguage(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string LangCode);

        void SetLanguage(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string LangCode);

        void SetLanguage(SetLanguage dataInfo);


        /// <summary>
        /// isPostProcessor is the only non-string field and comes last.
        /// </summary>
        void StartIVR(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string ivrId, bool isPostProcessor);

        void StartIVR(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string ivrId, bool isPostProcessor);

        void StartIVR(StartIVR dataInfo);


        /// <summary>
        /// Destination and ConsultationContactId are adjacent strings after ContactId. A positional
        /// swap compiles.
        /// </summary>
        void StartPhoneConsult(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string Destination, string ConsultationContactId);

        void StartPhoneConsult(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string Destination, string ConsultationContactId);

        void StartPhoneConsult(StartPhoneConsult dataInfo);

        /// <summary>
        /// These are the only members that return a value, a string. The method name ContactId can
        /// coexist with the many parameters of the same name, because parameters are scoped to
        /// their own signatures.
        /// </summary>
        string ContactId(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId);

        string ContactId(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId);

        /// <summary>
        /// The object form takes a ConactId value as it stands, not a type named after the method.
        /// </summary>
        string ContactId(ConactId dataInfo);


        /// <summary>
        /// message precedes messageType, and originator precedes destination. flags is a plain int,
        /// so the compiler does not restrict its bits.
        /// </summary>
        void ChatMessage(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string message, ZalriRex.Data.MessageEventType messageType, string originator, string destination, int flags);

        void ChatMessage(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string message, ZalriRex.Data.MessageEventType messageType, string originator, string destination,
            int flags);

        void ChatMessage(ChatMessage dataInfo);


        /// <summary>
        /// UTCDateTime and time are both DateTime. Swapping them by position compiles, and the
        /// event would carry the wrong timestamp.
        /// </summary>
        void DialerAction(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string ContactId, string triggerName, int action, System.DateTime time, string activityChange);

        void DialerAction(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string ContactId, string triggerName, int action, System.DateTime time, string activityChange);

        void DialerAction(DialerAction dataInfo);


        /// <summary>
        /// type is a plain int here and in RecordingEvent. The positional overloads appear without
        /// blank lines between them, but each is still a separate member.
        /// </summary>
        void LogEvent(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string user, string id, string category, int type, string message);
        void LogEvent(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string user,
            string id, string category, int type, string message);
        void LogEvent(LogEvent dataInfo);


        /// <summary>
        /// user comes first after the header, then contactId and recordingId, both strings.
        /// </summary>
        void RecordingEvent(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, string user, string contactId, string recordingId, int type);
        void RecordingEvent(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            string user, string contactId, string recordingId, int type);
        void RecordingEvent(RecordingEvent dataInfo);

        /// <summary>
        /// TranscriptionFailedEvent and TranscriptionCompletedEvent take id but no contactId or
        /// recordingId. id is the only identifying field they share with this event.
        /// </summary>
        void TranscriptionStartedEvent(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset,
            string SiteId, string ServerId, string id, string requestor, string contactId, string recordingId,
            string ruleSet);

        void TranscriptionStartedEvent(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string id, string requestor, string contactId, string recordingId, string ruleSet);

        void TranscriptionStartedEvent(TranscriptionStartedEvent dataInfo);

        /// <summary>
        /// message is the only field after id.
        /// </summary>
        void TranscriptionFailedEvent(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset,
            string SiteId, string ServerId, string id, string message);

        void TranscriptionFailedEvent(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string id, string message);

        void TranscriptionFailedEvent(TranscriptionFailedEvent dataInfo);

        /// <summary>
        /// Six result fields follow id, all strings, including transcriptionScore. Passing them in
        /// the wrong order still compiles.
        /// </summary>
        void TranscriptionCompletedEvent(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset,
            string SiteId, string ServerId, string id, string transcription, string transcriptionDetails,
            string transcriptionScore, string transcriptionFollowUp, string transcriptionSummary,
            string transcriptionTags);

        void TranscriptionCompletedEvent(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId,
            string ServerId, string id, string transcription, string transcriptionDetails, string transcriptionScore,
            string transcriptionFollowUp, string transcriptionSummary, string transcriptionTags);

        void TranscriptionCompletedEvent(TranscriptionCompletedEvent dataInfo);

        /// <summary>
        /// ContactExtraData is the only event without the DateTime and TimeSpan header.
        /// propertyValue is object, so value types such as int or bool are boxed when passed.
        /// </summary>
        void ContactExtraData(long eventId, string SiteId, string ServerId, string contactId, ZalriRex.Data.ContactExternalTypes contactType, string propertyName, object propertyValue);
        void ContactExtraData(string SiteId, string ServerId, string contactId, ZalriRex.Data.ContactExternalTypes contactType, string propertyName, object propertyValue);
        void ContactExtraData(ContactExtraData dataInfo);


        /// <summary>
        /// isStarted is the only event field. It carries no contact or agent id.
        /// </summary>
        void EventserverStateChange(long eventId, System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId, bool isStarted);
        void EventserverStateChange(System.DateTime UTCDateTime, System.TimeSpan TimezoneOffset, string SiteId, string ServerId,
            bool isStarted);
        void EventserverStateChange(EventserverStateChange dataInfo);
    }
}
