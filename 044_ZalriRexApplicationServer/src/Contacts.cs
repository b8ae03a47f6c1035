/*
 * Keeps contact records in the dispatcher, reports contact statistics, and turns dispatcher
 * triggers into .NET events for the controller. New creates the contact item and stamps it with
 * this controller's id; Disconnect and Close send statistics through the same @@StatEvent trigger,
 * and Delete removes the item. Each incoming trigger goes to an OnPreprocess handler, which builds
 * the event arguments from the item type, item id and parameters. The handler passes them on only
 * when the contact's stored @@ControllerId equals this controller's id. The On methods then log,
 * raise the public event and, unless a handler set Cancel, release the agent through Agents and
 * record a disconnect.
 */
using ZalriRex.Data;
using ZalriRex.Dispatcher;
using System;


namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Signature of the Reply event; ReplyArgs carries the contact, the agent and the reply
    /// destination taken from the trigger parameters.
    /// </summary>
    public delegate void ContactRepliedDelegate(object sender, ReplyArgs args);
    /// <summary>
    /// Signature shared by the Initiated, Terminate, Hangup, Hold and Retrieve events here and by
    /// the connected events of Agents.
    /// </summary>
    public delegate void ContactToAgentDelegate(object sender, ContactAgentArgs args);

    /// <summary>
    /// Controls Contact Activities by sending and receiving messages from the Contact Router Home Controller.
    /// </summary>
    public class Contacts
    {
        // Fields
        private ControllerMessages m_ControllerMessages;

        /// <summary>
        /// Only code in this assembly can construct this class. ControllerMessages does so after it
        /// has created its DispatcherClient, which every registration below depends on.
        /// </summary>
        internal Contacts(ControllerMessages owner)
        {
            // The owner supplies the dispatcher client, the controller id used for the ownership
            // check, the monitoring log, and the Agents instance used to release agents.
            m_ControllerMessages = owner;

            // Register trigger targets
            m_ControllerMessages.DispatcherClient.RegisterTriggerTarget("@@ContactInitiated", OnPreprocessContactInitiated);
            // Each registered handler accepts the trigger on either a contact item or an agent
            // item and swaps the roles of item id and parameters to match.
            m_ControllerMessages.DispatcherClient.RegisterTriggerTarget("@@ContactTerminated", OnPreprocessContactTerminated);

            // These triggers request actions on an activity. @@ContactToClose acts only on email
            // contacts whose content type has bit 4 set.
            m_ControllerMessages.DispatcherClient.RegisterTriggerTarget("@@DoSendReply", OnPreprocessSendReply);
            m_ControllerMessages.DispatcherClient.RegisterTriggerTarget("@@DoForward", OnPreprocessForward);
            m_ControllerMessages.DispatcherClient.RegisterTriggerTarget("@@DoHangup", OnPreprocessHangup);
            m_ControllerMessages.DispatcherClient.RegisterTriggerTarget("@@ContactToClose", OnPreprocessContactToClose);
            m_ControllerMessages.DispatcherClient.RegisterTriggerTarget("@@DoHold", OnPreprocessHold);
            m_ControllerMessages.DispatcherClient.RegisterTriggerTarget("@@DoRetrieve", OnPreprocessRetrieve);
        }

        public void New(string contactId, MediaType media, string destination, string originator, string activityId, string campaignId, string contentLink, string contentHandler, int contentType)
        {
            DispatcherClient dispatcher = m_ControllerMessages.DispatcherClient;

            dispatcher.AddItem(DispatcherItemTypes.Contact, contactId);
            // Keys and values are matched by position, so both arrays must keep the same length
            // and order. Media is stored as the enum value, which GetMediaType casts back. Content
            // type is stored as text, so 5 becomes "5" and GetContentType parses it again.
            dispatcher.SetItemData(DispatcherItemTypes.Contact, contactId,
                new string[]
                {
                    "@@Destination",
                    "@@Originator",
                    "@@ActivityId",
                    "@@Direction",
                    "@@Media",
                    "@@ContentLink",
                    "@@ControllerId",
                    "@@ContentHandler",
                    "@@ContentType"
                },
                new object[]
                {
                    destination,
                    originator,
                    activityId,
                    "I",
                    media,
                    contentLink,
                    m_ControllerMessages.ControllerId,
                    contentHandler,
                    contentType.ToString()
                });

            // Only Chat, EmailNew and Voice produce an offered statistics event. Any other media
            // type still gets its item data stored but raises no event.
            switch (media)
            {
                case MediaType.Chat:
                    ChatContactOffered chatContact = new ChatContactOffered()
                    {
                        ContactType = MediaType.Chat,
                        ContactId = contactId,
                        ActivityId = activityId,
                        CampaignId = campaignId,
                        Originator = originator,
                        Destination = destination
                    };
                    // Statistics leave through the @@StatEvent trigger on the contact item, the
                    // same route Disconnect, Close and OnInitiated use.
                    dispatcher.TriggerItem(DispatcherItemTypes.Contact, contactId, "@@StatEvent", chatContact);
                    break;
                case MediaType.EmailNew:
                    EMailContactOffered emailContact = new EMailContactOffered()
                    {
                        ContactType = MediaType.EmailNew,
                        ContactId = contactId,
                        ActivityId = activityId,
                        CampaignId = campaignId,
                        Originator = originator,
                        Destination = destination
                    };
                    dispatcher.TriggerItem(DispatcherItemTypes.Contact, contactId, "@@StatEvent", emailContact);
                    break;
                case MediaType.Voice:
                    PhoneContactOffered phoneContact = new PhoneContactOffered()
                    {
                        ContactType = MediaType.Voice,
                        ContactId = contactId,
                        ActivityId = activityId,
                        CampaignId = campaignId,
                        Originator = originator,
                        Destination = destination
                    };
                    dispatcher.TriggerItem(DispatcherItemTypes.Contact, contactId, "@@StatEvent", phoneContact);
                    break;
                default:
                    break;
            };
        }

        /// <summary>
        /// Records a disconnection statistic only. EndReason is always 0, and the contact item
        /// stays in the dispatcher until Delete removes it.
        /// </summary>
        public void Disconnect(string contactId, DisconnectParty originator, MappedReason reason)
        {
            DispatcherClient dispatcher = m_ControllerMessages.DispatcherClient;
            ContactDisconnected eventData = new ContactDisconnected()
            {
                ContactId = contactId,
                MappedReason = reason,
                DisconnectParty = originator,
                EndReason = 0
            };
            dispatcher.TriggerItem(DispatcherItemTypes.Contact, contactId, "@@StatEvent", eventData);
        }

        /// <summary>
        /// Records that the activity is closed, with the reaction and its free-text parameter. Like
        /// Disconnect, it does not remove the contact item.
        /// </summary>
        public void Close(string contactId, Reaction reaction, string reactionParam)
        {
            DispatcherClient dispatcher = m_ControllerMessages.DispatcherClient;
            ActivityIsClosed eventData = new ActivityIsClosed()
            {
                ContactId = contactId,
                Reaction = reaction,
                ReactionValue = reactionParam
            };
            dispatcher.TriggerItem(DispatcherItemTypes.Contact, contactId, "@@StatEvent", eventData);
        }

        public void Delete(string contactId)
        {
            // A null or empty id returns at once without calling the dispatcher.
            if (string.IsNullOrEmpty(contactId))
                return;

            m_ControllerMessages.DispatcherClient.RemoveItem(DispatcherItemTypes.Contact, contactId);
        }

        public MediaType GetMediaType(string contactId)
        {
            // Relies on @@Media holding the MediaType that New stored. If the value comes back
            // null, the unboxing cast throws.
            return (MediaType)m_ControllerMessages.DispatcherClient.GetItemData(DispatcherItemTypes.Contact, contactId, "@@Media");
        }

        public int GetContentType(string contactId)
        {
            // A value that is not a string falls back to "0" and gives 0. A stored "6" gives 6,
            // and non-numeric text makes int.Parse throw.
            return int.Parse(m_ControllerMessages.DispatcherClient.GetItemData(DispatcherItemTypes.Contact, contactId, "@@ContentType") as string ?? "0");
        }

        /// <summary>
        /// Handlers of Initiated, Forward, Reply and Hangup can set Cancel on the arguments to stop
        /// the follow-up dispatcher actions. Terminate, Hold and Retrieve have no follow-up, so
        /// Cancel has no effect for them.
        /// </summary>
        public event ContactToAgentDelegate Initiated;
        public event ContactToAgentDelegate Terminate;
        public event ContactRepliedDelegate Reply;
        public event ContactForwardedDelegate Forward;
        public event ContactToAgentDelegate Hangup;
        public event ContactToAgentDelegate Hold;
        public event ContactToAgentDelegate Retrieve;

        private void OnPreprocessContactInitiated(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            // On a contact item the parameters are the agent id as a string. On an agent item they
            // must be an object array with the contact id first; any other type makes the indexing
            // throw.
            ContactAgentArgs args = new ContactAgentArgs() { AgentId = itemType == DispatcherItemTypes.Contact ? (parameters as string) : itemId, ContactId = itemType == DispatcherItemTypes.Contact ? itemId : ((parameters as object[])[0] as string) };

            // Check if the contact was initiated by this instance of the Router component
            if (m_ControllerMessages.ControllerId.Equals(m_ControllerMessages.DispatcherClient.GetItemData(DispatcherItemTypes.Contact, args.ContactId, "@@ControllerId")))
            {
                // Reached only when the contact carries this controller's id, so contacts created
                // by other controller instances are ignored.
                OnInitiated(args);
            }
        }

        /// <summary>
        /// Parameters may arrive either as a plain string or as an object array whose first element
        /// is the id. For example, an agent item "A1" with parameters {"C7"} gives ContactId "C7"
        /// and AgentId "A1". An empty array leaves the id null.
        /// </summary>
        private void OnPreprocessContactTerminated(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            ContactAgentArgs args = new ContactAgentArgs();
            if (DispatcherItemTypes.Contact == itemType)
            {
                args.ContactId = itemId;
                args.AgentId = parameters as string;
                if (args.AgentId == null)
                {
                    object[] tmpParams = parameters as object[];
                    if (tmpParams != null && tmpParams.Length > 0)
                    {
                        args.AgentId = tmpParams[0] as string;
                    }
                }
            }
            else
            {
                args.ContactId = parameters as string;
                if (args.ContactId == null)
                {
                    object[] tmpParams = parameters as object[];
                    if (tmpParams != null && tmpParams.Length > 0)
                    {
                        args.ContactId = tmpParams[0] as string;
                    }
                }
                args.AgentId = itemId;
            }

            // Check if the contact was initiated by this instance of the Router component
            if (m_ControllerMessages.ControllerId.Equals(m_ControllerMessages.DispatcherClient.GetItemData(DispatcherItemTypes.Contact, args.ContactId, "@@ControllerId")))
            {
                OnTerminated(args);
            }
        }

        private void OnPreprocessSendReply(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            // Parameters must be a string array of at least two elements: the other party's id,
            // then the destination. A different type fails the cast, and a shorter array fails the
            // indexing.
            ReplyArgs args = null;
            if (itemType == DispatcherItemTypes.Contact)
                args = new ReplyArgs() { ContactId = itemId, AgentId = ((string[])parameters)[0], Destination = ((string[])parameters)[1] };
            else
                args = new ReplyArgs() { AgentId = itemId, ContactId = ((string[])parameters)[0], Destination = ((string[])parameters)[1] };

            // Check if the contact was initiated by this instance of the Router component
            if (m_ControllerMessages.ControllerId.Equals(m_ControllerMessages.DispatcherClient.GetItemData(DispatcherItemTypes.Contact, args.ContactId, "@@ControllerId")))
            {
                OnReply(args);
            }
        }

        /// <summary>
        /// Parameters must be a string array. Index 0 is the other party's id, and the optional
        /// entries are 1 destination, 2 delay, 3 send-reply flag. For example,
        /// {"A1","Q5","30","true"} on contact "C7" gives agent A1, destination Q5, delay 30 and
        /// SendReply true.
        /// </summary>
        private void OnPreprocessForward(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            ForwardArgs args = null;
            string[] forwardData = (string[])parameters;

            int delay = 0;
            bool sendReply = false;

            if (itemType == DispatcherItemTypes.Contact)
                args = new ForwardArgs() { ContactId = itemId, AgentId = forwardData[0] };
            else
                args = new ForwardArgs() { AgentId = itemId, ContactId = forwardData[0] };

            if (forwardData.Length > 1)
                args.Destination = forwardData[1];
            // A delay that does not parse leaves args.Delay unset. The same holds for the
            // send-reply flag below, so bad text is ignored rather than rejected.
            if (forwardData.Length > 2 && int.TryParse(forwardData[2], out delay))
                args.Delay = delay;
            if (forwardData.Length > 3 && bool.TryParse(forwardData[3], out sendReply))
                args.SendReply = sendReply;

            // Check if the contact was initiated by this instance of the Router component
            if (m_ControllerMessages.ControllerId.Equals(m_ControllerMessages.DispatcherClient.GetItemData(DispatcherItemTypes.Contact, args.ContactId, "@@ControllerId")))
            {
                OnForward(args);
            }
        }

        private void OnPreprocessHangup(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            // The string parameter holds whichever id the item does not. On a contact item it is
            // the agent id, and on an agent item it is the contact id.
            ContactAgentArgs args = new ContactAgentArgs() { AgentId = itemType == DispatcherItemTypes.Contact ? (parameters as string) : itemId, ContactId = itemType == DispatcherItemTypes.Contact ? itemId : (parameters as string) };

            // Check if the contact was initiated by this instance of the Router component
            if (m_ControllerMessages.ControllerId.Equals(m_ControllerMessages.DispatcherClient.GetItemData(DispatcherItemTypes.Contact, args.ContactId, "@@ControllerId")))
            {
                OnHangup(args);
            }
        }

        private void OnPreprocessContactToClose(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            // Uses the same id mapping as hangup. Whether anything happens is decided later in
            // OnContactToClose from the media and content type.
            ContactAgentArgs args = new ContactAgentArgs() { AgentId = itemType == DispatcherItemTypes.Contact ? (parameters as string) : itemId, ContactId = itemType == DispatcherItemTypes.Contact ? itemId : (parameters as string) };

            // Check if the contact was initiated by this instance of the Router component
            if (m_ControllerMessages.ControllerId.Equals(m_ControllerMessages.DispatcherClient.GetItemData(DispatcherItemTypes.Contact, args.ContactId, "@@ControllerId")))
            {
                OnContactToClose(args);
            }
        }

        private void OnPreprocessHold(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            // Uses the same id mapping as hangup. Hold and retrieve only log and raise their
            // events, with no dispatcher follow-up.
            ContactAgentArgs args = new ContactAgentArgs() { ContactId = itemType == DispatcherItemTypes.Contact ? itemId : (parameters as string), AgentId = itemType == DispatcherItemTypes.Contact ? (parameters as string) : itemId };

            // Check if the contact was initiated by this instance of the Router component
            if (m_ControllerMessages.ControllerId.Equals(m_ControllerMessages.DispatcherClient.GetItemData(DispatcherItemTypes.Contact, args.ContactId, "@@ControllerId")))
            {
                OnHold(args);
            }
        }

        private void OnPreprocessRetrieve(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
        {
            ContactAgentArgs args = new ContactAgentArgs() { ContactId = itemType == DispatcherItemTypes.Contact ? itemId : (parameters as string), AgentId = itemType == DispatcherItemTypes.Contact ? (parameters as string) : itemId };

            // Check if the contact was initiated by this instance of the Router component
            if (m_ControllerMessages.ControllerId.Equals(m_ControllerMessages.DispatcherClient.GetItemData(DispatcherItemTypes.Contact, args.ContactId, "@@ControllerId")))
            {
                OnRetrieve(args);
            }
        }

        protected virtual void OnInitiated(ContactAgentArgs args)
        {
            m_ControllerMessages.Monitoring.Log(string.Format("Contact initiated {0} {1}", args.ContactId, args.AgentId), m_ControllerMessages.ControllerName);
            if (Initiated != null)
                Initiated(this, args);

            if (!args.Cancel)
            {
                ZalriRex.Data.AgentProcessing eventData = new AgentProcessing()
                {
                    ContactId = args.ContactId,
                    AgentId = args.AgentId,
                    TeamId = m_ControllerMessages.DispatcherClient.GetItemData(DispatcherItemTypes.Contact, args.ContactId, "@@Team") as string
                };
                m_ControllerMessages.DispatcherClient.TriggerItem(DispatcherItemTypes.Contact, args.ContactId, "@@StatEvent", eventData);
            }
        }

        /// <summary>
        /// Only logs and raises Terminate. It sends no statistic and does not release the agent.
        /// </summary>
        protected virtual void OnTerminated(ContactAgentArgs args)
        {
            m_ControllerMessages.Monitoring.Log(string.Format("Contact terminated {0} {1}", args.ContactId, args.AgentId), m_ControllerMessages.ControllerName);
            if (Terminate != null)
                Terminate(this, args);
        }

        protected virtual void OnForward(ForwardArgs args)
        {
            m_ControllerMessages.Monitoring.Log(string.Format("Contact forwarded {0} {1} {2}", args.ContactId, args.AgentId, args.Destination), m_ControllerMessages.ControllerName);
            if (Forward != null)
                Forward(this, args);

            if (!args.Cancel)
            {
                if (args.DestinationType == ForwardDestinationType.Queue)
                {
                    // The queue and forwarding agent are stored before @@Enqueue fires, so
                    // whatever handles that trigger can read them from the contact.
                    m_ControllerMessages.DispatcherClient.SetItemData(DispatcherItemTypes.Contact, args.ContactId, new string[] { "@@Queue", "@@ForwardingAgent" }, new object[] { args.Destination, args.AgentId });
                    m_ControllerMessages.DispatcherClient.TriggerItem(DispatcherItemTypes.Contact, args.ContactId, "@@Enqueue", args.AgentId);
                }

                // Agent no longer owns the activity
                switch(GetMediaType(args.ContactId))
                {
                    case MediaType.Chat:
                        m_ControllerMessages.Agents.ChatDisconnected(args.AgentId, args.ContactId);
                        break;
                    case MediaType.EmailNew:
                        m_ControllerMessages.Agents.MailDisconnected(args.AgentId, args.ContactId);
                        break;
                    case MediaType.Voice:
                        m_ControllerMessages.Agents.VoiceDisconnected(args.AgentId, args.ContactId);
                        break;
                    default:
                        break;
                }

                // Stat - disconnect the wrap-mapped contact
                m_ControllerMessages.Contacts.Disconnect(args.ContactId, DisconnectParty.Controller, MappedReason.Transfered);
            }
        }

        /// <summary>
        /// Follows the same release and disconnect steps as a non-queue forward. The destination is
        /// only logged and passed to the Reply handlers; nothing here sends the reply itself.
        /// </summary>
        protected virtual void OnReply(ReplyArgs args)
        {
            m_ControllerMessages.Monitoring.Log(string.Format("Contact replied {0} {1} {2}", args.ContactId, args.AgentId, args.Destination), m_ControllerMessages.ControllerName);
            if (Reply != null)
                Reply(this, args);

            if (!args.Cancel)
            {
                // Agent no longer owns the activity
                switch (GetMediaType(args.ContactId))
                {
                    case MediaType.Chat:
                        m_ControllerMessages.Agents.ChatDisconnected(args.AgentId, args.ContactId);
                        break;
                    case MediaType.EmailNew:
                        m_ControllerMessages.Agents.MailDisconnected(args.AgentId, args.ContactId);
                        break;
                    case MediaType.Voice:
                        m_ControllerMessages.Agents.VoiceDisconnected(args.AgentId, args.ContactId);
                        break;
                    default:
                        break;
                }

                // Stat - disconnect the wrap-mapped contact
                m_ControllerMessages.Contacts.Disconnect(args.ContactId, DisconnectParty.Controller, MappedReason.Transfered);
            }
        }

        /// <summary>
        /// Follows the same release steps as a reply, but the disconnect is recorded with party
        /// Client instead of Controller.
        /// </summary>
        protected virtual void OnHangup(ContactAgentArgs args)
        {
            m_ControllerMessages.Monitoring.Log(string.Format("Contact hangup {0} {1}", args.ContactId, args.AgentId), m_ControllerMessages.ControllerName);
            if (Hangup != null)
                Hangup(this, args);

            if (!args.Cancel)
            {
                // Agent no longer owns the activity
                switch (GetMediaType(args.ContactId))
                {
                    case MediaType.Chat:
                        m_ControllerMessages.Agents.ChatDisconnected(args.AgentId, args.ContactId);
                        break;
                    case MediaType.EmailNew:
                        m_ControllerMessages.Agents.MailDisconnected(args.AgentId, args.ContactId);
                        break;
                    case MediaType.Voice:
                        m_ControllerMessages.Agents.VoiceDisconnected(args.AgentId, args.ContactId);
                        break;
                    default:
                        break;
                }

                // Stat - disconnect the wrap-mapped contact
                m_ControllerMessages.Contacts.Disconnect(args.ContactId, DisconnectParty.Client, MappedReason.Transfered);
            }
        }

        /// <summary>
        /// Acts only for email contacts whose content type has bit 4 set, and it raises the Hangup
        /// event rather than an event of its own. Cancel skips only releasing the agent; the
        /// disconnect statistic is sent either way.
        /// </summary>
        protected virtual void OnContactToClose(ContactAgentArgs args)
        {
            m_ControllerMessages.Monitoring.Log(string.Format("Contact to close {0} {1}", args.ContactId, args.AgentId), m_ControllerMessages.ControllerName);
            if (GetMediaType(args.ContactId) == MediaType.EmailNew)
            {
                int contentType = GetContentType(args.ContactId);
                // A content type of 6 (binary 110) gives 6 & 4 = 4 and proceeds. A content type of
                // 3 gives 0, so nothing is raised or sent.
                if ((contentType & 4) == 4)
                {
                    if (Hangup != null)
                        Hangup(this, args);

                    if (!args.Cancel)
                    {
                        // Agent no longer owns the activity
                        m_ControllerMessages.Agents.MailDisconnected(args.AgentId, args.ContactId);
                    }

                    // Stat - disconnect the wrap-mapped contact
                    m_ControllerMessages.Contacts.Disconnect(args.ContactId, DisconnectParty.Client, MappedReason.Transfered);
                }
            }
        }

        /// <summary>
        /// Logs the hold and raises Hold. Hold handlers receive the arguments only after the
        /// ownership check in OnPreprocessHold.
        /// </summary>
        protected virtual void OnHold(ContactAgentArgs args)
        {
            m_ControllerMessages.Monitoring.Log(string.Format("Contact hold {0} {1}", args.ContactId, args.AgentId), m_ControllerMessages.ControllerName);
            if (Hold != null)
                Hold(this, args);
        }

        /// <summary>
        /// Logs the retrieve and raises Retrieve, the counterpart of Hold. No dispatcher data or
        /// statistics change.
        /// </summary>
        protected virtual void OnRetrieve(ContactAgentArgs args)
        {
            m_ControllerMessages.Monitoring.Log(string.Format("Contact retrieve {0} {1}", args.ContactId, args.AgentId), m_ControllerMessages.ControllerName);
            if (Retrieve != null)
                Retrieve(this, args);
        }
    }
}
