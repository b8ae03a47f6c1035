using ZalriRex.ApplicationServer;
using ZalriRex.Dispatcher;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// An event raise during the enqueue process of a interaction.
    /// </summary>
    public class ContactArgs
    {
        /// <summary>
        /// Gets or sets the interaction id.
        /// </summary>
        /// <value>
        /// The interaction id.
        /// </value>
        public string ContactId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the action should be cancelled. 
        /// Consumers can cancel the action, by setting this value before returning control to the ICM.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the action should be cancelled; otherwise, <c>false</c>.
        /// </value>
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Populated by the <see cref="ACD.Enqueued"/>, <see cref="ACD.Dequeued"/> and <see cref="ACD.QueuePositionChanged"/> events.
    /// </summary>
    public class QueueArgs : ContactArgs
    {
        /// <summary>
        /// Gets or sets the queue id.
        /// </summary>
        /// <value>
        /// The queue id.
        /// </value>
        public string QueueId { get; set; }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        public int Position { get; set; }

        /// <summary>
        /// Gets or sets the EWT.
        /// </summary>
        /// <value>
        /// The ewt.
        /// </value>
        public int EWT { get; set; }

        /// <summary>
        /// Gets or sets the representative count adjustment. This value can be used to adjust the actual queue position by multiplying it with another value to represent dependent contacts.
        /// </summary>
        /// <value>
        /// The representative count adjustment.
        /// </value>
        public int RepresentativeCountAdjustment { get; set; }

        /// <summary>
        /// Gets or sets the queue insert time. In the case of <see cref="ACD.QueuePositionChanged"/>, this would be the last queue insert time, which might not be accurate in some disaster recovery situations.
        /// </summary>
        /// <value>
        /// The queue insert time.
        /// </value>
        public DateTime QueueInsertTime { get; set; }
    }

    /// <summary>
    /// Populated by the <see cref="ACD.QueuePositionChanged"/> event.
    /// </summary>
    public class QueueDetailArgs : QueueArgs
    {
        /// <summary>
        /// Gets or sets the secure position - the front of the queue position visible to agents.
        /// </summary>
        /// <value>
        /// The secure position.
        /// </value>
        public int SecurePosition { get; set; }

        /// <summary>
        /// Gets or sets the secure EWT.
        /// </summary>
        /// <value>
        /// The secure EWT.
        /// </value>
        public int SecureEWT { get; set; }
    }

    /// <summary>
    /// Populated by the <see cref="ACD.Dequeued"/> event.
    /// </summary>
    public class DequeueArgs : QueueDetailArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DequeueArgs"/> is overflowed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if overflowed; otherwise, <c>false</c>.
        /// </value>
        public bool Overflowed { get; set; }

        /// <summary>
        /// Gets or sets the representative count.
        /// </summary>
        /// <value>
        /// The number of representative tasks the contact represented.
        /// </value>
        public int RepresentativeCount { get; set; }
    }

    /// <summary>
    /// Holds method and event information related to queuing and distributing
    /// </summary>
    public class ACD
    {
        /// <summary>
        /// Supplies the dispatcher client, monitoring log, controller id and the contact and agent
        /// services used by every member.
        /// </summary>
        ControllerMessages m_ControllerMessages;

        /// <summary>
        /// Fires when a contact is found for distribution on a free agent
        /// </summary>
        public event DistributionFoundDelegate DistributionFound;

        /// <summary>
        /// Fies when a contact has been dequeued
        /// </summary>
        public event DequeuedDelegate Dequeued;

        /// <summary>
        /// Fires when a contact has been enqueued
        /// </summary>
        public event EnqueuedDelegate Enqueued;

        /// <summary>
        /// Fires when a contact's position has changed
        /// </summary>
        public event QueuePositionChangedDelegate QueuePositionChanged;

        /// <summary>
        /// The four dispatcher triggers are registered here, so queue events start reaching this
        /// instance as soon as it is built.
        /// </summary>
        internal ACD(ControllerMessages owner)
        {
            m_ControllerMessages = owner;

            m_ControllerMessages.DispatcherClient.RegisterTriggerTarget("@@Enqueued", OnPreprocessACDEnqueued);
            m_ControllerMessages.DispatcherClient.RegisterTriggerTarget("@@Dequeued", OnPreprocessACDDequeued);
            m_ControllerMessages.DispatcherClient.RegisterTriggerTarget("@@DistributionFound", OnPreprocessACDDistributionFound);
            m_ControllerMessages.DispatcherClient.RegisterTriggerTarget("@@QueuePositionChanged", OnPreprocessACDQueuePositionChanged);
        }

        /// <summary>
        /// Holds the representative count last recorded per contact id, so later updates, requeues
        /// and dequeues can report differences. Entries are added on enqueue and removed on dequeue
        /// or when replaced.
        /// </summary>
        ConcurrentDictionary<string, int> m_RepresentatveCounts = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Updates a contact already being managed by the ACD with a new representative count
        /// </summary>
        /// <param name="contactId">The contact id to update</param>
        /// <param name="queueId">The queue id the contact is enqueued on</param>
        /// <param name="representativeCount">The number of representative tasks this contact represents</param>
        public void Update(string contactId, string queueId, int representativeCount)
        {
            // Runs before the count is changed, so the log shows the attempt even if a later call
            // throws.
            m_ControllerMessages.Monitoring.Log(string.Format("Update {0}", contactId), m_ControllerMessages.ControllerName);
            int representativeCountAdjustment = 0;
            int preExisting = 0;
            // Loop until the count is stored without a concurrent writer changing it between the
            // read and the write; each retry re-reads the current value.
            while (true)
            {
                if (m_RepresentatveCounts.TryGetValue(contactId, out preExisting))
                {
                    // TryUpdate only succeeds if the stored value still equals preExisting, so a
                    // lost race falls back to the top of the loop instead of overwriting another
                    // thread's value.
                    if (!m_RepresentatveCounts.TryUpdate(contactId, representativeCount, preExisting))
                        continue;

                    // Only the difference is reported, so reporting can shift its totals without
                    // recounting. Example: stored 3, new count 5, adjustment +2; new count 1 gives
                    // -2.
                    representativeCountAdjustment = representativeCount - preExisting;
                }
                else
                {
                    // The id was not tracked. If another thread adds it first, the stored value
                    // becomes that thread's value plus representativeCount, and that sum is
                    // returned.
                    preExisting = m_RepresentatveCounts.AddOrUpdate(contactId, representativeCount, (key,oldValue)=> oldValue + representativeCount );

                    // When the returned value equals representativeCount the add was fresh, so the
                    // whole count is the adjustment.
                    if(preExisting == representativeCount )
                        representativeCountAdjustment = representativeCount;
                    else
                        representativeCountAdjustment = representativeCount - preExisting;
                }
                break;
            }

            // Both triggers carry the difference, never the absolute count, so repeated updates
            // with the same value send an adjustment of 0.
            m_ControllerMessages.DispatcherClient.TriggerItem(DispatcherItemTypes.CampaignIndex, contactId, "@@Update", representativeCountAdjustment);
            Data.QueuePositionChanged queuePositionChanged = new Data.QueuePositionChanged { ContactId = contactId, QueueId = queueId, RepresentativeCountAdjustment = representativeCountAdjustment };
            m_ControllerMessages.DispatcherClient.TriggerItem(DispatcherItemTypes.CampaignIndex, contactId, "@@StatEvent", queuePositionChanged);
        }

        /// <summary>
        /// Enqueues a new contact
        /// </summary>
        /// <param name="contactId">The contact id to enqueue</param>
        /// <param name="queue">The queue to enqueue the contact on</param>
        /// <param name="initialWait">The initial wait time in seconds</param>
        /// <param name="initialProfit">The initial profit</param>
        /// <param name="skills">Comma delimited skills list string that matches skills in the ICM</param>
        /// <param name="languages">Comma delimited list of languages. To specify a required languages, enclose the language with a start (*) or plus (+) prefix. Example "en-US*,pt-BR,fr-FR"</param>
        public void Enqueue(string contactId, string queue, int initialWait, int initialProfit, string skills, string languages)
        {
            Enqueue(contactId, queue, initialWait, initialProfit, skills, languages, 0, null);
        }

        /// <summary>
        /// Enqueues a new contact
        /// </summary>
        /// <param name="contactId">The contact id to enqueue</param>
        /// <param name="queue">The queue to enqueue the contact on</param>
        /// <param name="initialWait">The initial wait time in seconds</param>
        /// <param name="initialProfit">The initial profit</param>
        /// <param name="skills">Comma delimited skills list string that matches skills in the ICM</param>
        /// <param name="languages">Comma delimited list of languages. To specify a required languages, enclose the language with a start (*) or plus (+) prefix. Example "en-US*,pt-BR,fr-FR"</param>
        /// <param name="representativeCount">The number of representative tasks this contact represents</param> 
        /// <param name="replacedContactId">The contact id that is being requeued by this one. This can be used to adjust the representive task count out correctly</param> 
        public void Enqueue(string contactId, string queue, int initialWait, int initialProfit, string skills, string languages, int representativeCount, string replacedContactId)
        {
            // Item data keys and their values are kept in parallel lists. An entry added to one
            // must be added to the other at the same index.
            List<string> temp = new List<string>();
            List<object> tempVal = new List<object>();

            temp.Add("@@InitialWait");
            tempVal.Add(initialWait.ToString());

            temp.Add("@@InitialProfit");
            tempVal.Add(initialProfit.ToString());

            // Skills and languages are only sent when non-empty, so an empty value never
            // overwrites them with a blank.
            if (!string.IsNullOrEmpty(skills))
            {
                temp.Add("@@Skills");
                tempVal.Add(skills);
            }
            if (!string.IsNullOrEmpty(languages))
            {
                temp.Add("@@Language");
                tempVal.Add(languages);
            }

            temp.Add("@@Queue");
            tempVal.Add(queue);

            temp.Add("@@DistributionOptions");
            // The distribution options key is always sent, with a null value.
            tempVal.Add(null);

            int representativeCountAdjustment = 0;

            // A requeue moves the tracked count from the replaced contact to the new one. Only the
            // net change is reported, so tasks are not counted twice.
            if (!string.IsNullOrEmpty(replacedContactId))
            {
                int preExisting;
                // Example: the replaced contact held 4 and the new one holds 4, so the adjustment
                // is 0. If the replaced id is unknown, the full new count is reported.
                if (m_RepresentatveCounts.TryRemove(replacedContactId, out preExisting))
                    representativeCountAdjustment = representativeCount - preExisting;
                else
                    representativeCountAdjustment = representativeCount;

                // A duplicate enqueue keeps the count already stored for this id and is only
                // logged. The adjustment computed above is still sent.
                if(!m_RepresentatveCounts.TryAdd(contactId, representativeCount))
                    m_ControllerMessages.Monitoring.Log(string.Format("Enqueuing item multiple times {0}!", contactId ), m_ControllerMessages. ControllerName);
            }
            else
            {
                if (!m_RepresentatveCounts.TryAdd(contactId, representativeCount))
                    m_ControllerMessages.Monitoring.Log(string.Format("Enqueuing item multiple times {0}!", contactId), m_ControllerMessages.ControllerName);
                // With no replaced contact, the whole representative count is new to reporting.
                representativeCountAdjustment = representativeCount;
            }

            temp.Add("@@RepresentativeCount");
            tempVal.Add(representativeCount);

            temp.Add("@@RepresentativeCountAdjustment");
            tempVal.Add(representativeCountAdjustment);

            // Counts are only written to the log when either the count or the adjustment is
            // non-zero.
            m_ControllerMessages.Monitoring.Log("Enqueue " + contactId + (string.IsNullOrEmpty(replacedContactId) ? string.Empty : " (" + replacedContactId + ")") + " " + ((representativeCount != 0 || representativeCountAdjustment != 0) ? string.Format(" virtual:{0} diff:{1}", representativeCount, representativeCountAdjustment) : string.Empty), m_ControllerMessages.ControllerName);

            // The item data must be written before the enqueue trigger so that the trigger's
            // processing sees the queue, skills and counts.
            m_ControllerMessages.DispatcherClient.SetItemData(DispatcherItemTypes.CampaignIndex, contactId, temp.ToArray(), tempVal.ToArray());
            m_ControllerMessages.DispatcherClient.TriggerItem(DispatcherItemTypes.CampaignIndex, contactId, "@@Enqueue", null);
        }

        /// <summary>
        /// Dequeues a contact already enqueued
        /// </summary>
        /// <param name="contactId">The contact id to dequeue</param>
        public void Dequeue(string contactId)
        {
            m_ControllerMessages.Monitoring.Log(string.Format("Dequeue {0}", contactId), m_ControllerMessages.ControllerName);
            int preExisting;
            // The tracked count is removed whether or not it is positive. The log line is written
            // only when the contact still stood for tasks.
            if (m_RepresentatveCounts.TryRemove(contactId, out preExisting) && preExisting > 0)
                m_ControllerMessages.Monitoring.Log(string.Format("Dequeuing contact {0}, still representing {1} items", contactId, preExisting), m_ControllerMessages.ControllerName);
            // The dequeue trigger is sent even when the id was never tracked here.
            m_ControllerMessages.DispatcherClient.TriggerItem(DispatcherItemTypes.CampaignIndex, contactId, "@@Dequeue", null);
        }

        /// <summary>
        /// ICM event preprocessor - Calls <see cref="OnDistributionFound"/>
        /// </summary>
        /// <param name="item">The item type</param>
        /// <param name="itemId">The contact id</param>
        /// <param name="triggerId">Not used</param>
        /// <param name="parameters">Not used</param>
        void OnPreprocessACDDistributionFound(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            if (item == DispatcherItemTypes.CampaignIndex)
            {
                object[] distributionResult = m_ControllerMessages.DispatcherClient.GetItemData(item, itemId, new string[] { "@@ControllerId", "@@Agent", "@@Team", "@@Originator", "@@Destination", "@@Direction" });
                // Triggers arrive for every controller. Only items whose controller id matches
                // this one are handled, so each contact is distributed by one controller.
                if (m_ControllerMessages.ControllerId.Equals(distributionResult[0]))
                {
                    string agentId = distributionResult[1] as string;
                    // A null or non-string agent value means no agent was assigned, and nothing is
                    // raised.
                    if (agentId != null)
                    {
                        string teamId = distributionResult[2] as string;
                        string originator = distributionResult[3] as string;
                        string destination = distributionResult[4] as string;

                        // When the direction value equals "I" the originator is reported as Info;
                        // any other value, including null, reports the destination.
                        string info = ("I".Equals(distributionResult[5])) ? originator : destination;

                        DistributionFoundArgs args = new DistributionFoundArgs { AgentId = agentId, ContactId = itemId, Info = info, TeamId = teamId };
                        OnDistributionFound(args);
                    }
                }
            }
        }

        /// <summary>
        /// ICM event preprocessor - Calls <see cref="OnDequeued"/>
        /// </summary>
        /// <param name="item">The item type</param>
        /// <param name="itemId">The contact id</param>
        /// <param name="triggerId">Not used</param>
        /// <param name="parameters">Not used</param>
        void OnPreprocessACDDequeued(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            if (item == DispatcherItemTypes.CampaignIndex)
            {
                object[] dequeueResult = m_ControllerMessages.DispatcherClient.GetItemData(item, itemId, new string[] { "@@ControllerId", "@@Queue", "@@Position", "@@EstimatedWait", "@@SecurePosition", "@@SecureEstimatedWait", "@@Overflowed", "@@RepresentativeCount" });

                // Dequeue, enqueue and position triggers are ignored unless this controller owns
                // the item.
                if (m_ControllerMessages.ControllerId.Equals(dequeueResult[0]))
                {
                    string queueId = dequeueResult[1] as string;
                    string srawPosition = dequeueResult[2] as string;
                    // The estimated wait read from the dispatcher is held in this local and
                    // becomes EWT.
                    string srawFrontPosition = dequeueResult[3] as string;
                    string ssecurePosition = dequeueResult[4] as string;
                    string ssecureFrontPosition = dequeueResult[5] as string;
                    int rawPosition = 0;
                    int rawFrontPosition = 0;
                    int securePosition = 0;
                    int secureFrontPosition = 0;
                    // Values that are not numeric strings, or that are missing, leave the
                    // positions and waits at 0 instead of failing the event.
                    int.TryParse(srawPosition, out rawPosition);
                    int.TryParse(srawFrontPosition, out rawFrontPosition);
                    int.TryParse(ssecurePosition, out securePosition);
                    int.TryParse(ssecureFrontPosition, out secureFrontPosition);
                    bool overflowed = false;
                    // An overflowed value that is not a bool is ignored and leaves the flag false.
                    if (dequeueResult[6] != null)
                    {
                        try
                        {
                            overflowed = (bool)dequeueResult[6];
                        }
                        catch { }
                    }
                    // A missing representative count becomes 0. A non-null value of another type
                    // throws on the cast.
                    DequeueArgs dequeueArgs = new DequeueArgs { ContactId = itemId, QueueId = queueId, Position = rawPosition, EWT = rawFrontPosition, SecurePosition = securePosition, SecureEWT = secureFrontPosition, Overflowed = overflowed, RepresentativeCount = (dequeueResult[7] == null) ? 0 : (int)dequeueResult[7] };

                    // The overflowed flag is cleared before the handlers run, so a later dequeue
                    // of the same item starts false unless the dispatcher sets it again.
                    m_ControllerMessages.DispatcherClient.SetItemData(item, itemId, "@@Overflowed", false);
                    OnDequeued(dequeueArgs);
                }
            }
        }

        /// <summary>
        /// ICM event processor - Calls <see cref="OnEnqueued"/>
        /// </summary>
        /// <param name="item">The item type</param>
        /// <param name="itemId">The contact id</param>
        /// <param name="triggerId">Not used</param>
        /// <param name="parameters">Not used</param>
        void OnPreprocessACDEnqueued(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            if (item == DispatcherItemTypes.CampaignIndex)
            {
                object[] enqueueResult = m_ControllerMessages.DispatcherClient.GetItemData(item, itemId, new string[] { "@@ControllerId", "@@Queue", "@@Position", "@@EstimatedWait", "@@RepresentativeCountAdjustment", "@@QueueInsertTime" });

                if (m_ControllerMessages.ControllerId.Equals(enqueueResult[0]))
                {
                    string queueId = enqueueResult[1] as string;
                    string srawPosition = enqueueResult[2] as string;
                    string srawFrontPosition = enqueueResult[3] as string;
                    int rawPosition = 0;
                    int rawFrontPosition = 0;
                    int.TryParse(srawPosition, out rawPosition);
                    int.TryParse(srawFrontPosition, out rawFrontPosition);
                    // The current local time is used when no insert time is stored or the stored
                    // value is not a DateTime.
                    DateTime queueInsertTime = DateTime.Now;
                    if (enqueueResult[5] != null)
                    {
                        try
                        {
                            queueInsertTime = (DateTime)enqueueResult[5];
                        }
                        catch { }
                    }
                    // A missing adjustment becomes 0. A non-null value of another type throws on
                    // the cast.
                    QueueArgs args = new QueueArgs { ContactId = itemId, QueueId = queueId, Position = rawPosition, EWT = rawFrontPosition, RepresentativeCountAdjustment = (enqueueResult[4] == null) ? 0 : (int)enqueueResult[4], QueueInsertTime = queueInsertTime };
                    OnEnqueued(args);
                }
            }
        }

        /// <summary>
        /// ICM event processor - Calls <see cref="OnQueuePositionChanged"/>
        /// </summary>
        /// <param name="item">The item type</param>
        /// <param name="itemId">The contact id</param>
        /// <param name="triggerId">Not used</param>
        /// <param name="parameters">Not used</param>
        void OnPreprocessACDQueuePositionChanged(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
        {
            if (item == DispatcherItemTypes.CampaignIndex)
            {
                object[] queueChangedResult = m_ControllerMessages.DispatcherClient.GetItemData(item, itemId, new string[] { "@@ControllerId", "@@Queue", "@@Position", "@@EstimatedWait", "@@SecurePosition", "@@SecureEstimatedWait" });

                if (m_ControllerMessages.ControllerId.Equals(queueChangedResult[0]))
                {
                    string queueId = queueChangedResult[1] as string;
                    string srawPosition = queueChangedResult[2] as string;
                    string srawFrontPosition = queueChangedResult[3] as string;
                    string ssecurePosition = queueChangedResult[4] as string;
                    string ssecureFrontPosition = queueChangedResult[5] as string;
                    int rawPosition = 0;
                    int rawFrontPosition = 0;
                    int securePosition = 0;
                    int secureFrontPosition = 0;
                    int.TryParse(srawPosition, out rawPosition);
                    int.TryParse(srawFrontPosition, out rawFrontPosition);
                    int.TryParse(ssecurePosition, out securePosition);
                    int.TryParse(ssecureFrontPosition, out secureFrontPosition);
                    // This event carries no representative count adjustment, so it stays 0 here.
                    QueueDetailArgs queueChangedArgs = new QueueDetailArgs { ContactId = itemId, QueueId = queueId, Position = rawPosition, EWT = rawFrontPosition, SecurePosition = securePosition, SecureEWT = secureFrontPosition };
                    OnQueuePositionChanged(queueChangedArgs);
                }
            }
        }

        /// <summary>
        /// ACD event handler for DistributionFound
        /// </summary>
        /// <param name="args">Distribution Found event arguments</param>
        /// <remarks>The custom event handler is raised first, then the cancellation is checked and the contact placed on the agent</remarks>
        protected virtual void OnDistributionFound(DistributionFoundArgs args)
        {
            m_ControllerMessages.Monitoring.Log(string.Format("DistributionFound {0} {1} {2} {3}", args.ContactId, args.AgentId, args.TeamId, args.Info), m_ControllerMessages. ControllerName);
            // Subscribers run first and can set Cancel to stop the agent from being connected.
            if (DistributionFound != null)
                DistributionFound(this, args);

            if (!args.Cancel)
            {
                // Only chat and e-mail contacts are placed on the agent. Any other media type is
                // left untouched, even when not cancelled.
                MediaType mediaType = m_ControllerMessages.Contacts.GetMediaType(args.ContactId);
                if (mediaType == MediaType.Chat)
                {
                    // The agent's chat availability is updated before the chat is connected, with
                    // the same argument values for mail below.
                    m_ControllerMessages.Agents.AvailableChat(args.AgentId, false, true, 1);
                    m_ControllerMessages.Agents.ChatConnected(args.AgentId, args.ContactId);
                }
                else if (mediaType == MediaType.Email)
                {
                    m_ControllerMessages.Agents.AvailableMail(args.AgentId, false, true, 1);
                    m_ControllerMessages.Agents.MailConnected(args.AgentId, args.ContactId);
                }
            }
        }

        /// <summary>
        /// ACD event handler for Dequeued
        /// </summary>
        /// <param name="args">Dequeue event arguments</param>
        /// <remarks>The report stat event is triggered directly on the report engine after calling the custom event handler</remarks>
        protected virtual void OnDequeued(DequeueArgs args)
        {
            if (Dequeued != null)
                Dequeued(this, args);

            // A cancelled dequeue is not logged and posts no statistic. Handlers can therefore
            // keep a contact out of reporting.
            if (!args.Cancel)
            {
                Data.Dequeue dequeue = new Data.Dequeue { ContactId = args.ContactId, QueueId = args.QueueId, QueuePosition = args.Position, EstimatedWaiting = args.EWT, BroadcastedQueuePosition = args.SecurePosition, BroadcastedEstimatedWaiting = args.SecureEWT, RepresentativeCount = args.RepresentativeCount };
                m_ControllerMessages.Monitoring.Log(string.Format("Dequeued {0} {1}", args.ContactId, args.QueueId), m_ControllerMessages. ControllerName);
                m_ControllerMessages.DispatcherClient.TriggerItem(DispatcherItemTypes.CampaignIndex, args.ContactId, "@@StatEvent", dequeue);
            }
        }

        /// <summary>
        /// ACD event handler for Enqueued
        /// </summary>
        /// <param name="args">Queue event arguments</param>
        /// <remarks>The report stat event is triggered directly on the report engine after calling the custom event handler</remarks>
        protected virtual void OnEnqueued(QueueArgs args)
        {
            m_ControllerMessages.Monitoring.Log(string.Format("Enqueued {0} {1}", args.ContactId, args.QueueId), m_ControllerMessages. ControllerName);

            if (Enqueued != null)
                Enqueued(this, args);

            // A cancelled enqueue posts no statistic. The dispatcher enqueue has already happened
            // at this point.
            if (!args.Cancel)
            {
                // The insert time is converted to UTC so reporting stores the moment of queuing
                // rather than the moment the statistic was posted.
                Data.Enqueue enqueue = new Data.Enqueue {ContactId = args.ContactId, QueueId = args.QueueId, QueuePosition = args.Position, EstimatedWaiting = args.EWT, RepresentativeCountAdjustment = args.RepresentativeCountAdjustment, UTCDateTimeOverride = args.QueueInsertTime.ToUniversalTime() };
                m_ControllerMessages.DispatcherClient.TriggerItem(DispatcherItemTypes.CampaignIndex, args.ContactId, "@@StatEvent", enqueue);
            }
        }

        /// <summary>
        /// ACD event handler for Queue Position Changed
        /// </summary>
        /// <param name="args">Queue position changed event arguments</param>
        /// <remarks>The report stat event is triggered directly on the report engine after calling the custom event handler</remarks>
        protected virtual void OnQueuePositionChanged(QueueDetailArgs args)
        {
            m_ControllerMessages.Monitoring.Log(string.Format("QueuePositionChanged {0} {1} {2} {3}", args.ContactId, args.QueueId, args.Position, args.RepresentativeCountAdjustment), m_ControllerMessages. ControllerName);

            if (QueuePositionChanged != null)
                QueuePositionChanged(this, args);

            // A cancelled position change posts no statistic.
            if (!args.Cancel)
            {
                Data.QueuePositionChanged queuePositionChanged = new Data.QueuePositionChanged { ContactId = args.ContactId, QueueId = args.QueueId, QueuePosition = args.Position, EstimatedWaiting = args.EWT, RepresentativeCountAdjustment = args.RepresentativeCountAdjustment };
                m_ControllerMessages.DispatcherClient.TriggerItem(DispatcherItemTypes.CampaignIndex, args.ContactId, "@@StatEvent", queuePositionChanged);
            }
        }
    }

    /// <summary>
    /// Contact event arguments that also carry an agent.
    /// </summary>
    public class ContactAgentArgs : ContactArgs
    {
        /// <summary>
        /// Gets or sets the agent id.
        /// </summary>
        /// <value>
        /// The agent id.
        /// </value>
        public string AgentId { get; set; }
    }
}
