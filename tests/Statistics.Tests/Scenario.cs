using System;
using System.Collections.Generic;
using ZalriRex;
using ZalriRex.Data;
using ZalriRex.Dispatcher;

namespace Statistics.Tests
{
    /// <summary>
    /// The events a controller sends for an inbound call, in order, each with the dispatcher item it
    /// is triggered on ("@@StatEvent"). The events carry every id, so that the state machines can take
    /// them directly too (through the event server the item's id and data fill them).
    /// </summary>
    public static class Scenario
    {
        public sealed class Step
        {
            public DispatcherItemTypes Item;
            public string ItemId;
            public Events Event;
        }

        /// <summary>Offered, enqueued, dialled to the agent, answered, dequeued and hung up by the customer.</summary>
        public static List<Step> Answered(AdminData admin, string contactId)
        {
            var steps = Offered(admin, contactId);
            steps.Add(Agent(new AgentDialing { AgentId = admin.AgentId, ContactId = contactId, TeamId = admin.TeamId }));
            steps.Add(Contact(new AgentProcessing { ContactId = contactId, AgentId = admin.AgentId, TeamId = admin.TeamId }));
            steps.Add(Contact(new Dequeue { ContactId = contactId, QueueId = admin.QueueId, ActivityId = admin.ActivityId, Direction = ContactDirection.Inbound }));
            steps.Add(Contact(new PhoneContactConnected { ContactId = contactId }));
            steps.Add(Contact(new ContactDisconnected { ContactId = contactId, DisconnectParty = DisconnectParty.Customer }));
            return steps;
        }

        /// <summary>
        /// A web chat offered and enqueued, taken by the agent and ended, as the web chat and the agent's desktop send it:
        /// the desktop initiates it (@@ContactInitiated on the agent), on which the web chat sends AgentProcessing; the
        /// web chat ends it (ContactDisconnected), then the agent closes it (@@ContactTerminated).
        /// </summary>
        public static List<Step> ChatAnswered(AdminData admin, string contactId)
        {
            var steps = Offered(admin, contactId, true);
            steps.Add(new Step { Item = DispatcherItemTypes.Agent, ItemId = admin.AgentId, Event = new ContactInitiated { ContactId = contactId, AgentId = admin.AgentId } });
            steps.Add(Contact(new AgentProcessing { ContactId = contactId, AgentId = admin.AgentId, TeamId = admin.TeamId }));
            steps.Add(Contact(new Dequeue { ContactId = contactId, QueueId = admin.QueueId, ActivityId = admin.ActivityId, Direction = ContactDirection.Inbound }));
            steps.Add(Contact(new ContactDisconnected { ContactId = contactId, DisconnectParty = DisconnectParty.ControlingParty }));
            steps.Add(new Step { Item = DispatcherItemTypes.Agent, ItemId = admin.AgentId, Event = new ContactTerminated { ContactId = contactId, AgentId = admin.AgentId } });
            return steps;
        }

        /// <summary>Offered and enqueued (a call, or a web chat); the customer leaves while waiting.</summary>
        public static List<Step> Abandoned(AdminData admin, string contactId, bool chat = false)
        {
            var steps = Offered(admin, contactId, chat);
            steps.Add(Contact(new ContactDisconnected { ContactId = contactId, DisconnectParty = DisconnectParty.Customer }));
            return steps;
        }

        public static List<Step> Offered(AdminData admin, string contactId, bool chat = false)
        {
            return new List<Step>
            {
                Contact(chat ? (ContactEvents)new ChatContactOffered { ContactId = contactId, ActivityId = admin.ActivityId, CampaignId = admin.CampaignId, ContactType = MediaType.Chat, Originator = "visitor", Destination = "webchat" }
                    : new PhoneContactOffered { ContactId = contactId, ActivityId = admin.ActivityId, CampaignId = admin.CampaignId, Originator = "3211", Destination = "100" }),
                Contact(new Enqueue { ContactId = contactId, QueueId = admin.QueueId }),
            };
        }

        /// <summary>The agent's login and voice readiness, as the event server ships them.</summary>
        public static List<Events> AgentReady(AdminData admin)
        {
            return new List<Events>
            {
                new AgentLogin { AgentId = admin.AgentId, UserRoles = UserRoles.Agent },
                new AgentReady { AgentId = admin.AgentId, Media = MediaType.Voice, TeamId = admin.TeamId },
            };
        }

        static Step Contact(ContactEvents e)
        {
            return new Step { Item = DispatcherItemTypes.Contact, ItemId = e.ContactId, Event = e };
        }

        static Step Agent(AgentEvents e)
        {
            return new Step { Item = DispatcherItemTypes.Agent, ItemId = e.AgentId, Event = e };
        }
    }
}
