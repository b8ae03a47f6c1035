/*
 * Decides, once a conversation reaches a queue, whether an overflow action runs instead of
 * enqueueing, using distribution counters read from the dispatcher and the overflow settings of
 * the activity and queue. If no overflow fires, it stores the queue's wait limits on the
 * conversation properties and then dispatches the enqueue. Caller identification is resolved
 * through a fixed order of sources, ending in a default carrier. Carrier add-ons are reached
 * through the application server stored in AppDomain data and called by reflection on their
 * IExtendedCarrier<> interface, for answering machine detection and for adding a carrier header to
 * a dial destination.
 */
using System;
using System.Linq;
using System.Threading;
using ZalriRex.Admin;
using ZalriRex.Data;
using ZalriRex.Dispatcher;
using ZalriRex.ApplicationServer.Diagnostics;
using System.Collections.Generic;



namespace ZalriRex.ApplicationServer
{
	
    public partial class TortaVik : ICtiController
	{
        #region Overflow Handling

        /// <summary>
        /// Takes a plain object, so any argument that is not an ICtiConversation, or a conversation
        /// with no stored item id, makes it return without doing anything. Every path ends in
        /// exactly one of two outcomes: an overflow action runs, or the conversation is enqueued.
        /// </summary>
        private void VerifyOverflow(object conversationObject)
        {
            ICtiConversation conversation = conversationObject as ICtiConversation;

            if (conversation != null) {

                string itemId = conversation.GetUserData(ConversationExtraData.ItemId) as string;
                if (!string.IsNullOrEmpty(itemId)) {

                    //
                    // In the case of a multilevel conversation, we should wait for the conversation to be stable
                    // in the queue before verifying the overflow condition.
                    //
                    var waitForGatherOverflowDoneConv = conversation.GetUserData(ConversationExtraData.WaitForGatherOverflowDoneConv);
                    if (waitForGatherOverflowDoneConv != null &&
                        (bool)waitForGatherOverflowDoneConv)
                    {
                        // The flag is cleared before waiting, so only the first verification after
                        // it is set waits for stabilization. The loop makes at most 100 tries with
                        // 50 ms sleeps, roughly five seconds plus the time spent in
                        // WaitStabilized. Verification goes ahead whether or not the conversation
                        // stabilized.
                        conversation.SetUserData(ConversationExtraData.WaitForGatherOverflowDoneConv, false);


                        for (int count = 0; count < 100; count++) {

                            if (WaitStabilized(conversation)) {
                                break;
                            }

                            Monitoring.Log("Waiting stabilization", "TortaVik");
                            Thread.Sleep(50);
                        }
                    }

                    Monitoring.Log("Verifying overflow started", "TortaVik");

                    // The result array follows the order of the requested fields: index 0 is
                    // distribution info, 1 is activity id and 2 is queue.
                    object[] res = m_DispatcherClient.GetItemData(DispatcherItemTypes.Conversation, itemId, new string[] { "@@DistributionInfo", "@@ActivityId", "@@Queue" });

                    string distinfo = res[0] as string;

                    string[] distinfos = null;

                    // Distribution info is a comma-separated list of counters. A null or empty
                    // value becomes an empty array, so every parse below fails and leaves its
                    // default.
                    if (!string.IsNullOrEmpty(distinfo)) {

                        Monitoring.Log($"Verifying overflow conditions {distinfo}", "TortaVik");
                        distinfos = distinfo.Split(',');

                    } else {
                        distinfos = new string[] { };
                    }


                    // -1 marks a counter that could not be read. Each parse swallows its
                    // exception, so a short or non-numeric list leaves the remaining counters at
                    // -1. Example: "3,1" gives distributed 3, active 1 and mediaactive -1.
                    int active = -1;
                    int distributed = -1;
                    int mediaactive = -1;

                    string workingQueue = res[2] as string;
                    string currentActivity = res[1] as string;

                    try {
                        distributed = System.Int32.Parse(distinfos[0]);
                    } catch { }

                    try {
                        active = System.Int32.Parse(distinfos[1]);
                    } catch { }

                    try {
                        mediaactive = System.Int32.Parse(distinfos[2]);
                    } catch { }

                    // The activity's no-agent action is checked before the queue condition and
                    // wins when it applies. It needs distributed to be exactly 0, so an unreadable
                    // counter (-1) skips it.
                    if (distributed == 0 && currentActivity != null) {
                        ClosedAction noAgentAction = null;
                        noAgentAction = m_Admin.GetNoAgentAction(currentActivity);
                        if (noAgentAction != null && noAgentAction.ActionTypeValue != OverflowAction.None) {

                            // write in the stats that there was no agent action (overflow)
                            StatPhoneContactOverflow(itemId, OriginatorType.Activity, currentActivity, OverflowCondition.NoAgent, string.Empty, string.Empty, noAgentAction.ActionTypeValue, noAgentAction.Param);
                            ExecuteOverflowAction(itemId, noAgentAction, conversation, m_Admin.GetActivity(currentActivity), null);
                            return;
                        }
                    }

                    if(workingQueue != null && currentActivity != null) { 
                        Queue queue = m_Admin.GetQueue(workingQueue);
                        if (queue != null) {

                            bool overflow = false;

                            // Worked cases: RatioActiveAgents with param 0.5, distributed 4 and
                            // active 3 gives 0.75 > 0.5, so it overflows. Distributed 0 overflows
                            // directly and never divides. For MediaActivationTimeout, an unread
                            // mediaactive of -1 is below any non-negative param, so it overflows.
                            // EWTTooHigh and MaximumWaitTime never trigger here; they are passed
                            // on as properties by ResetOverflowConditions.
                            switch (queue.OverflowConditionValue) {

                                case OverflowCondition.InQueueTooLong:
                                    overflow = true;
                                    break;

                                case OverflowCondition.NoAgentInNetwork:
                                    overflow = active > queue.OverflowConditionParam;
                                    break;

                                case OverflowCondition.NoAgent:
                                    overflow = (distributed == 0);
                                    break;

                                case OverflowCondition.None:
                                    overflow = false;
                                    break;

                                case OverflowCondition.RatioActiveAgents:
                                    if (distributed == 0) {
                                        overflow = true;
                                    } else {
                                        overflow = (float)active / distributed > queue.OverflowConditionParam;
                                    }
                                    break;

                                case OverflowCondition.MediaActivationTimeout:
                                    if(mediaactive < queue.OverflowConditionParam) {
                                        overflow = true;
                                    }
                                    break;

                                case OverflowCondition.EWTTooHigh:
                                    break;

                                default:
                                    break;
                            }

                            if (overflow) {

                                ClosedAction closedAction = new ClosedAction();

                                // Records which queue triggered the overflow before the action
                                // runs.
                                conversation.SetUserData(ConversationExtraData.ActivatedOverflowQueueId, workingQueue);

                                closedAction.ClosedReasonId = "ovfqueue";
                                closedAction.ActionType = queue.OverflowActionType;
                                closedAction.Param = queue.OverflowParam;
                                closedAction.RerouteParam = queue.OverflowRerouteParam;
                                
                                // If the queue's action type is None, an overflow found above
                                // falls through to the enqueue path below.
                                if (closedAction.ActionTypeValue != OverflowAction.None) {
                                    // With this setting on, queue-started, overflow and
                                    // queue-ended records are written together, so the immediate
                                    // overflow appears as a zero-length stay in the queue.
                                    // Otherwise only the overflow record is written.
                                    if (m_Settings.QueueStatsOnImmediateOverflow) {
                                        StatPhoneContactQueueStarted(itemId, queue.Id, false, 0, -1);
                                        StatPhoneContactOverflow(itemId, OriginatorType.Queue, queue.Id, queue.OverflowConditionValue, queue.OverflowConditionParam.ToString(), string.Empty, queue.OverflowActionTypeValue, queue.OverflowParam);
                                        StatPhoneContactQueueEnded(itemId, queue.Id, false, 0, -1, 0, -1);
                                    } else {
                                        StatPhoneContactOverflow(itemId, OriginatorType.Queue, queue.Id, queue.OverflowConditionValue, queue.OverflowConditionParam.ToString(), string.Empty, queue.OverflowActionTypeValue, queue.OverflowParam);
                                    }
                                        ExecuteOverflowAction(itemId, closedAction, conversation, m_Admin.GetActivity(currentActivity), null);
                                        return;
                                }
                            }
                        }
                    }

                    // Non-overflow path. ResetOverflowConditions must run before Properties is
                    // converted for the enqueue dispatch, so the wait-limit properties it writes
                    // travel with the enqueue.
                    conversation.SetUserData(ConversationExtraData.OverflowQueueId, workingQueue);

                    ResetOverflowConditions(conversation, workingQueue);

                    DispatchACDContactEnqueue(conversation.GetUserData(ConversationExtraData.ItemId) as string, conversation.Id, conversation.Properties.ToNameValueCollection());
                }
            }
        }

        /// <summary>
        /// For the MaximumWaitTime and EWTTooHigh conditions, it writes the queue's param, cast to
        /// int, into the matching property. This happens only when the param is non-negative and an
        /// action is configured. Otherwise a property that already exists is overwritten with an
        /// empty string, so a limit left by a previous queue is cleared. A null queue clears both.
        /// </summary>
        private void ResetOverflowConditions(ICtiConversation conversation, string queueId) {

            Queue queue = m_Admin.GetQueue(queueId);

            if (queue != null && queue.OverflowConditionValue == OverflowCondition.MaximumWaitTime && queue.OverflowConditionParam >= 0 && queue.OverflowActionTypeValue != OverflowAction.None) {
                conversation.Properties.Add("@@MaxWaitOverflow", ((int)queue.OverflowConditionParam).ToString());
            } else if (conversation.Properties.Contains("@@MaxWaitOverflow")) {
                conversation.Properties.Add("@@MaxWaitOverflow", string.Empty);
            }

            if (queue != null && queue.OverflowConditionValue == OverflowCondition.EWTTooHigh && queue.OverflowConditionParam >= 0 && queue.OverflowActionTypeValue != OverflowAction.None) {
                conversation.Properties.Add("@@MaxEWTOverflow", ((int)queue.OverflowConditionParam).ToString());
            } else if (conversation.Properties.Contains("@@MaxEWTOverflow")) {
                conversation.Properties.Add("@@MaxEWTOverflow", string.Empty);
            }
            
        }

        /// <summary>
        /// Priority order: a non-empty forced id is returned unchanged. Next, an outbound activity
        /// with an originator resolves the first ';'-separated entry together with the activity's
        /// carrier id; "A;B" uses "A". Otherwise the agent, phone and carrier lookup decides.
        /// </summary>
        private string GetCallerIdentification(string phoneAddress, string associationId, bool fallbackOnDefaultCarrier, IActivity activity, string forcedCallerId)
        {
            if (!string.IsNullOrEmpty(forcedCallerId))
            {
                return forcedCallerId;
            }

            OutboundActivity outboundActivity = activity as OutboundActivity;

            if (outboundActivity != null && !string.IsNullOrEmpty(outboundActivity.Originator))
            {
                return m_Admin.GetOriginator(outboundActivity.Originator.Split(new string[] { ";" }, StringSplitOptions.None)[0], outboundActivity.CarrierId);
            }

            return GetCallerIdentification(phoneAddress, associationId, fallbackOnDefaultCarrier);
        }

        /// <summary>
        /// Sources in order: the agent's own caller id, then the phone found by the address, then
        /// the phone found by the registration id mapped from that address. Last comes the default
        /// carrier's originator. When fallback is requested but yields nothing, the result is an
        /// empty string. When fallback is not requested, the result is null, so callers can tell
        /// the two cases apart.
        /// </summary>
        private string GetCallerIdentification(string phoneAddress, string associationId, bool fallbackOnDefaultCarrier)
        {
            Agent agent = null;

            if (!string.IsNullOrEmpty(associationId))
            {
                agent = m_Admin.GetAgent(associationId);
                
                if (agent != null && !string.IsNullOrEmpty(agent.CallerIdentification))
                {
                    return agent.CallerIdentification;
                }
            }

            if (!string.IsNullOrEmpty(phoneAddress))
            {
                Phone phone = m_Admin.GetPhoneByAddress(phoneAddress);
                if (phone != null && !string.IsNullOrEmpty(phone.CallerIdentification))
                {
                    return phone.CallerIdentification;
                }

                // The address is replaced by its registration id, and the phone is looked up again
                // only when that mapping is non-empty.
                phoneAddress = m_Core.RegistrationIdByUri(phoneAddress);
                if (!string.IsNullOrEmpty(phoneAddress))
                {
                    phone = m_Admin.GetPhoneByAddress(phoneAddress);
                    if (phone != null && !string.IsNullOrEmpty(phone.CallerIdentification))
                    {
                        return phone.CallerIdentification;
                    }
                }
            }

            if (fallbackOnDefaultCarrier)
            {
                Carrier defaultCarrier = m_Admin.GetCarrier("defaultcarrier++++++++++++++++++");
                if (defaultCarrier != null && !string.IsNullOrEmpty(defaultCarrier.DefaultOriginator))
                {
                    return defaultCarrier.DefaultOriginator;
                }
                else
                {
                    return string.Empty;
                }
            }

            return null;
        }

        #endregion

        /// <summary>
        /// The plugin name is the text before the first ';' in PluginSettings. The add-on's
        /// interface is found as any constructed IExtendedCarrier&lt;&gt;, because the type
        /// argument is not known here, so the method is called by reflection. The add-on receives
        /// the conversation's "x-cr-carrier" property and the disconnect code. A null carrier,
        /// missing plugin settings, a missing add-on or any exception, which is logged, gives
        /// false.
        /// </summary>
        private bool ExtendedCarrierDetectedAnsxeringMachine(IConversationProperties conversationProperties, Carrier carrier, int disconnectCode)
        {
            try
            {
                if (carrier == null){
                    return false;
                }
                if (!string.IsNullOrEmpty(carrier.PluginSettings))
                {
                    string plugin = carrier.PluginSettings.Split(new string[] { ";" }, StringSplitOptions.None)[0];
                    IApplicationServerAddOn addOn = (AppDomain.CurrentDomain.GetData("ApplicationServer") as IApplicationServer).GetAddOn(plugin);
                    Type addOnInterface = null;

                    if (addOn != null && (addOnInterface = addOn.GetType().GetInterfaces().FirstOrDefault(
                        x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IExtendedCarrier<>))) != null)
                    {
                        return (bool)addOnInterface.GetMethod("AnsweringMachineDetected")
                            .Invoke(addOn, new object[] { conversationProperties["x-cr-carrier"], disconnectCode });
                    }
                }
            } catch (Exception ex)
            {
                Monitoring.Log(ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Uses the same plugin and interface lookup as above and asks the add-on whether detection
        /// is enabled for the carrier value in "x-cr-carrier". It returns false whenever the lookup
        /// fails or throws.
        /// </summary>
        private bool ExtendedCarrierAnsxeringMachineDetectionEnabled(IConversationProperties conversationProperties, Carrier carrier)
        {
            try
            {
                if (carrier != null && !string.IsNullOrEmpty(carrier.PluginSettings))
                {
                    string plugin = carrier.PluginSettings.Split(new string[] { ";" }, StringSplitOptions.None)[0];
                    IApplicationServerAddOn addOn = (AppDomain.CurrentDomain.GetData("ApplicationServer") as IApplicationServer).GetAddOn(plugin);
                    Type addOnInterface = null;

                    if (addOn != null && (addOnInterface = addOn.GetType().GetInterfaces().FirstOrDefault(
                        x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IExtendedCarrier<>))) != null)
                    {

                        return (bool)addOnInterface.GetMethod("AnsweringMachineDetectionEnabled")
                            .Invoke(addOn, new object[] { conversationProperties["x-cr-carrier"] });
                    }
                }
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Beyond the add-on lookup, this also requires the plugin record returned by admin to
        /// exist with State 13. Activity-level plugin settings are passed when an activity id is
        /// given; otherwise the carrier-level settings are passed.
        /// </summary>
        private bool HandleExtendedCarrierSettings(AdminAccess admin, string activityId, Carrier carrier, ref string destination)
        {
            try
            {
                if (carrier == null)
                {
                    return false;
                }
                if (!string.IsNullOrEmpty(carrier.PluginSettings))
                {
                    string plugin = carrier.PluginSettings.Split(new string[] { ";" }, StringSplitOptions.None)[0];
                    IApplicationServerAddOn addOn = (AppDomain.CurrentDomain.GetData("ApplicationServer") as IApplicationServer).GetAddOn(plugin);
                    Type addOnInterface = null;
                    var pluginCarrierObj = admin.GetPlugin(plugin);

                    if (pluginCarrierObj != null && pluginCarrierObj.State == 13 && addOn != null && (addOnInterface = addOn.GetType().GetInterfaces().FirstOrDefault(
                        x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IExtendedCarrier<>))) != null)
                    {
                        string xcrCarrierId = null;

                        if (!string.IsNullOrEmpty(activityId))
                        {
                            xcrCarrierId = addOnInterface.GetMethod("AddCarrierSettings").Invoke(addOn, new object[] { admin.GetActivityPluginSettings(activityId, plugin) }) as string;
                        }
                        else
                        {
                            xcrCarrierId = addOnInterface.GetMethod("AddCarrierSettings").Invoke(addOn, new object[] { admin.GetCarrierPluginSettings(carrier) }) as string;
                        }
                        // Only a non-empty id from the add-on changes destination:
                        // "x-cr-carrier=<id>" is added as a header through IncludeHeaders and the
                        // method returns true. In every other case destination stays as passed in
                        // and the result is false.
                        if (!string.IsNullOrEmpty(xcrCarrierId))
                        {
                            destination = IncludeHeaders(destination, new string[] { $"x-cr-carrier={xcrCarrierId}" });
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString());
            }
            return false;
        }
    }
}
