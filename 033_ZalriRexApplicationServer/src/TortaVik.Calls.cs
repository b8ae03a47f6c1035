using System;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using ZalriRex.Tools.Collections;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// The controller as the core's master controller (it is handed the core and the settings), and
    /// the party connected and disconnected events: the contact's connection and end on the dispatcher,
    /// the agents' desktops and the statistics.
    /// </summary>
    public partial class TortaVik : ICtiController, ICtiControllerMaster
    {
        #region ICtiControllerMaster
        public ICtiCore Core
        {
            get { return m_Core; }
            set { m_Core = value; }
        }

        public ICtiSettings Settings
        {
            get { return m_Settings; }
            set { m_Settings = value; }
        }

        public ICtiController[] Controllers
        {
            get { return new ICtiController[] { this }; }
        }

        public ICtiController GetController(ICtiConversation conversation)
        {
            return this;
        }
        #endregion

        public void EvtPartyConnected(ICtiConversation conversation, ICtiParty party)
        {
            Monitoring.Log(string.Format("Party {0}({2}) connected in conversation {1} (controller {3})", party.DeviceDescription, conversation.Id, party.Role, m_Settings.ServerId), "TortaVik");

            // The party answered: its connection timeout no longer applies.
            m_Delayer.Remove(conversation.Id + party.SequenceNumber.ToString());

            string contactId = conversation.GetUserData(ConversationExtraData.ContactId) as string;

            if (party.IsRoleAgent)
            {
                // The contact reached its agent: it leaves the queue and its overflow checks.
                AsyncExecutionTimer.Global.Remove(string.Format("Ovf{0}", contactId));
                string chainId = conversation.GetUserData(ConversationExtraData.CHAIN_ID) as string;
                if (chainId != null)
                {
                    DispatchACDContactDequeue(chainId);
                    conversation.SetUserData(ConversationExtraData.CHAIN_ID, null);
                }
                if (conversation.GetUserData(ConversationExtraData.ConnectedToCsr) == null)
                {
                    conversation.SetUserData(ConversationExtraData.ConnectedToCsr, party.Address);
                    StatPhoneContactConnected(contactId);
                }
                StatAgentProcessing(contactId, party.Address, party.PublicSequenceNumber, conversation.GetUserData(ConversationExtraData.TeamId) as string);
                DispatchAgentVoiceConnected(party.Address, contactId);
            }
            else if (party.IsRoleConsultedAgent)
            {
                StatTempConsultProgress(contactId, true, party.Address);
                DispatchAgentTrigger(party.Address, "@@ConsultedVoiceConnected", contactId);
            }
            else if (party.IsRoleCustomer)
            {
                string dialId = conversation.GetUserData(ConversationExtraData.DialId) as string;
                if (dialId != null)
                {
                    // A dialed customer answered: the dial is done, the contact goes to its agent or queue.
                    DispatchDialerSetCallProgress(dialId, DialingState.Connected, DialDisconnectionReason.Unknown);
                    ConnectDialedCustomer(conversation, party, contactId);
                }
            }

            CheckAllowedVoiceActions(conversation);
        }

        /// <summary>
        /// The dialed customer goes to the agent the dial was for (its phone), else to the dial's queue.
        /// </summary>
        private void ConnectDialedCustomer(ICtiConversation conversation, ICtiParty customer, string contactId)
        {
            string agentId = conversation.GetUserData(ConversationExtraData.AgentRequest) as string;
            string queueId = conversation.GetUserData(ConversationExtraData.QueueId) as string;
            if (!string.IsNullOrEmpty(agentId))
            {
                string agentUri = m_Core.UriByAssociationId(agentId);
                if (!string.IsNullOrEmpty(agentUri))
                {
                    conversation.SetUserData(ConversationExtraData.EXTRADATA_CustomerGUID, contactId);
                    conversation.MakeCall(customer, new Destination(IncludeHeaders(agentUri, m_Settings.AgentSpecialHeader), PartyRole.Agent, agentId));
                    return;
                }
                Monitoring.Log(string.Format("Agent {0} of dial {1} has no phone", agentId, contactId), "TortaVik");
            }
            if (!string.IsNullOrEmpty(queueId))
            {
                conversation.Properties.Add("CRIVRqueue", queueId);
                DispatchACDContactEnqueue(contactId, conversation.Id, conversation.Properties.ToNameValueCollection(), true);
            }
        }

        public void EvtPartyDisconnected(ICtiConversation conversation, ICtiParty party, int reason)
        {
            Monitoring.Log(string.Format("Party {0}({3}) disconnected in conversation {1} with reason {2}", party.DeviceDescription, conversation.Id, reason, party.Role), "TortaVik");

            m_Delayer.Remove(conversation.Id + party.SequenceNumber.ToString());

            string contactId = conversation.GetUserData(ConversationExtraData.ContactId) as string;

            if (party.IsRoleAgent)
            {
                DispatchAgentVoiceDisconnected(party.Address, contactId);
                StatAgentVoiceDisconnected(contactId, party.Address);
                // The agent hung up on its customer: the contact ends.
                if (conversation.Customer != null && conversation.Customer.State != PartyState.Released && conversation.ConsultedAgent == null && !conversation.IsConference)
                {
                    StatPhoneContactDisconnected(conversation, party.Address, DisconnectParty.Agent, reason, MapDisconnectReason(reason));
                    DispatchContactDisconnected(contactId);
                    conversation.Clear();
                }
            }
            else if (party.IsRoleConsultedAgent)
            {
                StatTempConsultProgress(contactId, false, party.Address);
                DispatchAgentTrigger(party.Address, "@@ConsultedVoiceDisconnected", contactId);
            }
            else if (party.IsRoleCustomer)
            {
                AsyncExecutionTimer.Global.Remove(string.Format("Ovf{0}", contactId));

                MappedReason mapped = MapDisconnectReason(reason);
                string dialId = conversation.GetUserData(ConversationExtraData.DialId) as string;
                if (dialId != null)
                {
                    DialDisconnectionReason dialReason = MapDialDisconnectReason(reason);
                    Carrier carrier = conversation.GetUserData(ConversationExtraData.RoutedCarrier) as Carrier;
                    if (ExtendedCarrierDetectedAnsxeringMachine(conversation.Properties, carrier, reason))
                    {
                        dialReason = DialDisconnectionReason.AnsweringMachine;
                        mapped = MappedReason.AnwseringMachine;
                    }
                    DispatchDialerSetCallProgress(dialId, DialingState.Finish, conversation.GetUserData(ConversationExtraData.ConnectedToCsr) == null ? dialReason : DialDisconnectionReason.NormalClearing);
                }

                StatPhoneContactDisconnected(conversation, party.Address, DisconnectParty.Customer, reason, mapped);
                DispatchContactDisconnected(contactId);
                if (conversation.Agent != null && conversation.Agent.State != PartyState.Released)
                {
                    DispatchAgentVoiceDisconnected(conversation.Agent.Address, contactId);
                }
                // The customer is gone: the agent, the queue or the IVR it was connected to are released.
                conversation.Clear();
            }
            else if (conversation.Customer != null && conversation.Customer.State != PartyState.Connected && conversation.ActiveParties == 1)
            {
                // The leg the caller was put through to ended before it answered: the caller is left alone.
                conversation.Clear();
            }

            CheckAllowedVoiceActions(conversation);
        }

        /// <summary>
        /// The statistics' reason of a disconnect code, by the settings' expressions (Busy, NoAnswer,
        /// AnsweringMachine, Disturbed, Congestion, E1Down) matched against the code; any other code
        /// is a normal clearing (an unknown one a no answer when UnknownEndResaonIsNoAnswer).
        /// </summary>
        private MappedReason MapDisconnectReason(int reason)
        {
            string code = reason.ToString();
            if (Matches(m_Settings.Busy, code)) return MappedReason.Busy;
            if (Matches(m_Settings.NoAnswer, code)) return MappedReason.NoAnswer;
            if (Matches(m_Settings.AnsweringMachine, code)) return MappedReason.AnwseringMachine;
            if (Matches(m_Settings.Disturbed, code)) return MappedReason.Disturbed;
            if (Matches(m_Settings.Congestion, code) || Matches(m_Settings.E1Down, code)) return MappedReason.Congestion;
            if (reason == 0 || reason == 200) return MappedReason.NormalClearing;
            return m_Settings.UnknownEndResaonIsNoAnswer ? MappedReason.NoAnswer : MappedReason.NormalClearing;
        }

        private DialDisconnectionReason MapDialDisconnectReason(int reason)
        {
            switch (MapDisconnectReason(reason))
            {
                case MappedReason.Busy: return DialDisconnectionReason.Busy;
                case MappedReason.NoAnswer: return DialDisconnectionReason.NoAnswer;
                case MappedReason.AnwseringMachine: return DialDisconnectionReason.AnsweringMachine;
                case MappedReason.Disturbed: return DialDisconnectionReason.Disturbed;
                case MappedReason.Congestion: return DialDisconnectionReason.Congestion;
                default: return DialDisconnectionReason.NormalClearing;
            }
        }

        private static bool Matches(System.Text.RegularExpressions.Regex expression, string code)
        {
            return expression != null && expression.IsMatch(code);
        }
    }
}
