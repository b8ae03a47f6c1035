using System;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;

namespace SipServer.Tests
{
    /// <summary>
    /// The call controller of the test server (sip.config controllertype): it accepts the
    /// registration of a phone that the admin database holds, as the product's controller does,
    /// and every subscription; calls and the other events are left alone.
    /// </summary>
    public class RegistrationController : ICtiController
    {
        private readonly ICtiSettings m_Settings;

        public RegistrationController(ICtiSettings settings)
        {
            m_Settings = settings;
        }

        public bool OnRegistrationRequest(string registrationId)
        {
            AdminAccess admin = m_Settings.Domain["AdminAccess"] as AdminAccess;
            return admin != null && admin.GetPhoneByAddress(registrationId) != null;
        }

        public bool EvtSubscriptionRequested(string subscriptionResource, string requestor, string subscriptionEvent) { return true; }
        public string TraceInfo { get { return "<P>Test registration controller</P>"; } }
        public void StatPhoneContactRecordingStart(string contactId, string fileName, string counter) { }
        public void StatPhoneContactRecordingStop(string contactId) { }
        public bool EvtPopupRequested(string requestor, string destination) { return false; }
        public bool EvtPopupRequested(ICtiConversation conversation, ICtiParty requestor, string destination) { return false; }
        public bool EvtMakeCallRequested(ICtiConversation conversation, ICtiParty requestor, Destination destination) { return false; }
        public bool EvtMakeCallRequested(string requestor, Destination destination) { return false; }
        public bool EvtTransferRequested(ICtiConversation conversation, ICtiParty requestor, string destination) { return false; }
        public void EvtSubscriptionInitiated(ICtiSubscription subscription) { }
        public void EvtSubscriptionTerminated(ICtiSubscription subscription) { }
        public void EvtNotificationReceived(ICtiSubscription subscription) { }
        public void EvtDtmfReceived(ICtiConversation conversation, ICtiParty party, string dtmf) { }
        public void EvtConversationDataChanged(ICtiConversation conversation, IConversationProperties newProperties) { }
        public void EvtPartyOffered(ICtiConversation conversation, ICtiParty party) { }
        public void EvtPartyConnected(ICtiConversation conversation, ICtiParty party) { }
        public void EvtHiddenPartyConnected(ICtiConversation conversation, ICtiParty party) { }
        public void EvtPartyHeld(ICtiConversation conversation, ICtiParty party) { }
        public void EvtPartyDialing(ICtiConversation conversation, ICtiParty party) { }
        public void EvtPartyRinging(ICtiConversation conversation, ICtiParty party) { }
        public void EvtPartyDisconnected(ICtiConversation conversation, ICtiParty party, int reason) { }
        public void EvtHiddenPartyDisconnected(ICtiConversation conversation, ICtiParty party, int reason) { }
        public void EvtConferenceStatusChanged(ICtiConversation conversation, bool created) { }
        public void EvtTransferring(ICtiConversation from, ICtiParty[] removedParties, ICtiConversation to, ICtiParty[] addedParties) { }
        public void EvtTransferSucceeded(ICtiConversation conv) { }
        public void EvtTransferFailed(ICtiConversation conv) { }
        public void EvtRegistrationAdded(string registrationId) { }
        public void EvtRegistrationRemoved(string registrationId) { }
        public void EvtRegistrationUpdated(string registrationId) { }
        public void Stop() { }
        public Destination GetInternalDestinationMapping(ICtiConversation conversation, Destination destination, string internalDestination) { return destination; }
        public Destination GetResource(ICtiConversation conversation, PartyRole role) { return null; }
    }
}
