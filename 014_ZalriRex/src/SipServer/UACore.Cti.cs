using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;

namespace ZalriRex.SipServer
{
    /// <summary>
    /// The <see cref="ICtiCore"/> that the controllers work through: conversations, stations and
    /// their association ids, registrations, resources and gateways, subscriptions.
    /// </summary>
    public partial class UACore
    {
        public int IncrementDialingCounter(string resourceId)
        {
            return m_Devices.ModifyOutboundChannelCounter(resourceId, 1, 0);
        }

        public void EnsureAgent(ICtiParty party, string associationId, string monitoringUniqueId)
        {
            SipParty sipParty = party as SipParty;
            if (sipParty != null) sipParty.EnsureAgent(associationId, monitoringUniqueId);
        }

        public bool IsDestinationValid(string destination)
        {
            if (string.IsNullOrEmpty(destination)) return false;
            IdentityHeader identity = new IdentityHeader(destination);
            return identity.Uri != null && identity.Uri.IsValid;
        }

        public ConversationResult MakeCall(Destination destination, ICtiController controller, NameValueCollection properties, SortedList<ConversationExtraData, object> userData, bool allowConversationReuse)
        {
            if (allowConversationReuse && !string.IsNullOrEmpty(destination.Address))
            {
                ICtiConversation existing = GetConversationByAssociationId(destination.Address);
                if (existing != null) return new ConversationResult(existing);
            }
            return MakeCall(destination, controller, properties, userData);
        }

        /// <summary>Calls the destination in a new conversation that controller handles.</summary>
        public ConversationResult MakeCall(Destination destination, ICtiController controller, NameValueCollection properties, SortedList<ConversationExtraData, object> userData)
        {
            if (destination == null || !IsDestinationValid(destination.RawValue))
                return new ConversationResult(ResultCode.Failed, "Invalid destination");
            try
            {
                SipCall call = new SipCall(new IdentityHeader(destination.RawValue).Uri, destination.Role, this, controller, destination.Address, properties, userData,
                    destination.ExternalLine, destination.DialerRequest, destination.AutoAnswer, false);
                return new ConversationResult(call.Conversation);
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex, "UACore");
                return new ConversationResult(ex);
            }
        }

        public IRegistrationHandler RegistrationHandler
        {
            get { return m_Registrar; }
        }

        public ICtiConversation GetConversation(string conversationId)
        {
            if (string.IsNullOrEmpty(conversationId)) return null;
            foreach (SipConversation conversation in Conversations)
                if (conversation.Id == conversationId) return conversation;
            return null;
        }

        /// <summary>The conversation named by the properties x-cr-con (its id) or x-cr-cid (its call id).</summary>
        public ICtiConversation GetConversation(IConversationProperties properties)
        {
            if (properties == null) return null;
            if (properties.Contains("x-cr-con")) return GetConversation(properties["x-cr-con"]);
            if (properties.Contains("x-cr-cid"))
            {
                string callId = properties["x-cr-cid"];
                foreach (SipConversation conversation in Conversations)
                    if (conversation.Properties.Contains("x-cr-cid") && conversation.Properties["x-cr-cid"] == callId) return conversation;
                return GetConversationByCallId(callId);
            }
            return null;
        }

        public ICtiConversation GetConversationByCallId(string sipCallId)
        {
            SipCall call = GetSipCall(sipCallId);
            return call == null ? null : call.Conversation;
        }

        public ICtiConversation[] GetConversations(ConversationExtraData userDataKey, object userDataValue)
        {
            List<ICtiConversation> found = new List<ICtiConversation>();
            foreach (SipConversation conversation in Conversations)
                if (object.Equals(conversation.GetUserData(userDataKey), userDataValue)) found.Add(conversation);
            return found.ToArray();
        }

        /// <summary>The conversation of the station an agent (association id) is on.</summary>
        public ICtiConversation GetConversationByAssociationId(string associationId)
        {
            Device device = m_Devices.GetDeviceFromAssociationId(associationId);
            if (device == null) return null;
            foreach (SipCall call in device.Calls)
                if (call != null && call.Conversation != null && !call.Dying) return call.Conversation;
            return null;
        }

        public void KillConversation(string id)
        {
            ICtiConversation conversation = GetConversation(id);
            if (conversation != null) conversation.Kill();
        }

        public int GetOutboundPrivateLines(string location)
        {
            return m_Devices.GetOutboundPrivateLines(location);
        }

        public int GetPrivateLines(string location)
        {
            return m_Devices.GetPrivateLines(location);
        }

        public bool IsInboundAllowed(ICtiParty party)
        {
            return party != null && m_Devices.IsInboundAllowed(party.ResourceId);
        }

        public bool IsGatewayRelated(string address)
        {
            return m_Devices.IsGatewayRelated(address);
        }

        /// <summary>The contact bound to a registered address of record.</summary>
        public string UriByRegistrationId(string registrationId)
        {
            return m_Registrar.BindingFromRegisteredDestination(GetCanonicalSipUri(registrationId));
        }

        public string RegistrationIdByUri(string uri)
        {
            return m_Registrar.RegisteredDestinationFromBinding(uri) ?? m_Registrar.RegisteredDestinationFromBinding(GetCanonicalSipUri(uri));
        }

        /// <summary>Where the station of an agent (association id) is reached: its contact, or its address.</summary>
        public string UriByAssociationId(string associationId)
        {
            Device device = m_Devices.GetDeviceFromAssociationId(associationId);
            if (device == null) return null;
            if (!string.IsNullOrEmpty(device.RegistrationId))
                return UriByRegistrationId(device.RegistrationId) ?? device.RegistrationId;
            return device.ID;
        }

        /// <summary>
        /// Puts an agent (association id) on the station with the given short id; the station
        /// validator checks the station unless told not to. Returns the station's address.
        /// </summary>
        public string SetAssociationId(string stationShortId, string associationId, out bool wasFound, bool ignoreValidation)
        {
            Phone phone = m_Devices.GetPhone(stationShortId);
            wasFound = phone != null;
            if (phone == null) return null;
            if (!ignoreValidation && m_StationValidator != null && !m_StationValidator.Validate(phone.Address)) return null;
            m_Devices.AddPhoneAssociationId(phone, associationId);
            return phone.Address;
        }

        public string GetAssociationId(string registrationId)
        {
            return GetAssociationId(registrationId, false);
        }

        public string GetAssociationId(string registrationId, bool allowSearchingByDeviceId)
        {
            Device device = m_Devices.GetDeviceFromRegistrationId(registrationId);
            if (device == null && allowSearchingByDeviceId) device = m_Devices.GetDeviceById(registrationId);
            return device == null ? null : device.AssociationId;
        }

        public void RemoveAssociationId(string associationId)
        {
            m_Devices.RemovePhoneAssociationId(associationId);
        }

        /// <summary>Conversations an agent could listen to: a customer and an agent both connected.</summary>
        public ICtiConversation[] GetPotentialConversationsToListen()
        {
            List<ICtiConversation> found = new List<ICtiConversation>();
            foreach (SipConversation conversation in Conversations)
            {
                ICtiParty customer = conversation.Customer;
                ICtiParty agent = conversation.Agent;
                if (customer != null && agent != null && customer.State == PartyState.Connected && agent.State == PartyState.Connected) found.Add(conversation);
            }
            return found.ToArray();
        }

        public string GetResourceUri(ResourceRole role, string location)
        {
            return m_Devices.GetResourceUri(role, location);
        }

        public string GetOutboundGateway(string location, string carrier, out string resource)
        {
            return m_Devices.GetOutboundGatewayUri(location, carrier, out resource);
        }

        public int CurrentResourceFailed(ResourceRole role, string location, string deviceId)
        {
            return m_Devices.CurrentResourceFailed(role, location, deviceId);
        }

        /// <summary>Subscribes to eventType at resource; the 2xx makes the subscription (see TransactionCompleted).</summary>
        public void InitiateSubscription(string subscriptionId, string resource, string eventType, int validity)
        {
            SipURI uri = new IdentityHeader(resource).Uri;
            if (uri == null || !uri.IsValid)
            {
                Monitoring.Log(string.Format("Cannot subscribe to invalid resource {0}", resource), "UACore");
                return;
            }
            Process(Subscription.GetSubscriptionInitiatorRequest(subscriptionId, uri, m_Settings, eventType, validity, this));
        }

        public string GetCanonicalSipUri(string sipuri)
        {
            return InternalGetCanonicalSipUri(sipuri);
        }

        /// <summary>The user part of the From of calls the server places: the server id, or the host name.</summary>
        public string DefaultOriginator
        {
            get { return string.IsNullOrEmpty(m_Settings.ServerId) ? m_Settings.FredOutgoingHostName : m_Settings.ServerId; }
        }

        /// <summary>
        /// The best channel to send to uri on: the channel a device at uri registered on, else the
        /// first of the domain's channels with the wanted transport (UDP or not), else the first channel.
        /// </summary>
        public ZalriRex.ApplicationServer.Configuration.ChannelSettings GetBestChannel(SipURI uri, bool udp)
        {
            Device device = uri == null ? null : m_Devices.GetDeviceById(uri.CanonicalForm);
            ZalriRex.ApplicationServer.Configuration.ChannelSettings registered = device == null ? null : m_Settings.GetChannel(device.ChannelId);
            if (registered != null) return registered;
            ZalriRex.ApplicationServer.Configuration.ChannelSettings[] channels = m_Settings.Channels;
            foreach (ZalriRex.ApplicationServer.Configuration.ChannelSettings channel in channels)
                if (channel.Udp == udp) return channel;
            return channels.Length > 0 ? channels[0] : null;
        }
    }
}
