/*
 * Declares the telephony core that places calls, finds and ends conversations, maps registration
 * ids, URIs and association ids to one another, and picks resources, gateways and line counts per
 * location. Callers start a conversation with MakeCall. They can later find it by conversation id,
 * SIP call id, association id, properties, or a user-data key and value. Association ids have
 * their own set, get and remove members.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace ZalriRex.ApplicationServer
{
    public interface ICtiCore
    {
        int IncrementDialingCounter(string resourceId);
        void EnsureAgent(ICtiParty party, string associationId, string monitoringUniqueId);
        bool IsDestinationValid(string destination);
        /// <summary>
        /// The overload with allowConversationReuse lets the caller choose whether a conversation
        /// may be reused. The shorter overload leaves that choice to the implementation.
        /// </summary>
        ConversationResult MakeCall(Destination destination, ICtiController controller, System.Collections.Specialized.NameValueCollection properties, System.Collections.Generic.SortedList<ConversationExtraData, object> userData, bool allowConversationReuse);
        ConversationResult MakeCall(Destination destination, ICtiController controller, System.Collections.Specialized.NameValueCollection properties, System.Collections.Generic.SortedList<ConversationExtraData, object> userData);
        IRegistrationHandler RegistrationHandler { get; }
        ICtiConversation GetConversation(string conversationId);
        ICtiConversation GetConversation(IConversationProperties properties);
        ICtiConversation GetConversationByCallId(string sipCallId);
        ICtiConversation[] GetConversations(ConversationExtraData userDataKey, object userDataValue);
        ICtiConversation GetConversationByAssociationId(string associationId);
        void KillConversation(string id);
        int GetOutboundPrivateLines(string location);
        int GetPrivateLines(string location);
        bool IsInboundAllowed(ICtiParty party);
        bool IsGatewayRelated(string address);
        string UriByRegistrationId(string registrationId);
        string RegistrationIdByUri(string uri);
        string UriByAssociationId(string associationId);
        /// <summary>
        /// wasFound is an out parameter, so it is always assigned on a normal return, even when the
        /// station short id matches nothing.
        /// </summary>
        string SetAssociationId(string stationShortId, string associationId, out bool wasFound, bool ignoreValidation);
        string GetAssociationId(string registrationId);
        /// <summary>
        /// The overload adds a flag that allows searching by device id.
        /// </summary>
        string GetAssociationId(string registrationId, bool allowSearchingByDeviceId);
        void RemoveAssociationId(string associationId);
        ICtiConversation[] GetPotentialConversationsToListen();
        /// <summary>
        /// location defaults to null, so a resource can be requested by role alone.
        /// </summary>
        string GetResourceUri(ResourceRole role, string location = null);
        /// <summary>
        /// Returns the gateway and hands back a resource through the out parameter, which is set on
        /// every normal return.
        /// </summary>
        string GetOutboundGateway (string location, string carrier, out string resource);
        int CurrentResourceFailed(ResourceRole role, string location, string deviceId);
        void InitiateSubscription(string subscriptionId, string resource, string eventType, int validity);
        string GetCanonicalSipUri(string sipuri);
        string DefaultOriginator {get;}
    }
}
