/*
 * Decides, for a conversation about to be queued, whether it should overflow rather than enter its
 * queue, and resolves the caller ID to present on outbound legs. VerifyOverflow may first poll
 * WaitStabilized once per conversation, then reads distribution counts from the dispatcher and
 * tests them against the activity's no-agent action and the queue's overflow condition. If neither
 * fires, it arms the queue's wait-time overflow properties and dispatches the enqueue. The
 * extended-carrier helpers find the carrier's add-on through the app domain's "ApplicationServer"
 * object and call its IExtendedCarrier<> methods by reflection, logging any exception and
 * returning false.
 */
using System;
using System.Linq;
using ZalriRex.Dispatcher;
using System.Xml.Serialization;
using ZalriRex.Dispatcher.RulesEngine;
using ZalriRex.Sip.Library;
using ZalriRex.ApplicationServer.Diagnostics;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using ZalriRex.Cti;
using ZalriRex.Cti.Events;
using ZalriRex.Admin;
using ZalriRex.Data;

namespace ZalriRex.ApplicationServer
{
    public partial class TortaVik : ICtiController
    {
        /// <summary>
        /// Takes an object so any caller can pass the conversation untyped; if the cast fails or
        /// the conversation has no item id, nothing happens and the contact is neither overflowed
        /// nor enqueued.
        /// </summary>
        private void VerifyOverflow(object conversationObject)
        {
            ICtiConversation conversation = conversationObject as ICtiConversation;
            if (conversation != null)
            {
                string itemId = conversation.GetUserData(ConversationExtraData.App_ItemId) as string;
                if (!string.IsNullOrEmpty(itemId))
                {
                    // The flag is cleared before waiting, so only the first pass for a
                    // conversation waits for stabilization; later calls go straight to the
                    // overflow checks.
                    if (conversation.GetUserData(ConversationExtraData.VerifyStabilization_FlagOneTime) != null && (bool)conversation.GetUserData(ConversationExtraData.VerifyStabilization_FlagOneTime))
                    {
                        conversation.SetUserData(ConversationExtraData.VerifyStabilization_FlagOneTime, false);
                        // Polls WaitStabilized at most 100 times, sleeping maxMeasures between
                        // tries; if it never reports true, the checks run anyway after the last
                        // sleep.
                        for (int i = 0; i < 100; i++)
                        {
                            if (WaitStabilized(conversation))
                            {
                                break;
                            }
                            Monitoring.Log("Waiting stabilization", "TortaVik");
                            Thread.Sleep(maxMeasures);
                        }
                    }

                    Monitoring.Log("Verifying overflow started", "TortaVik");
                    
                    // The three requested fields come back by position: index 0 is the
                    // distribution info, 1 the activity id, 2 the queue id. The code below reads
                    // them in that order.
                    object[] itemData = m_DispatcherClient.GetItemData(DispatcherItemTypes.DispatcherItemType_Conversation, itemId, new string[] { "@@DistributionInfo", "@@ActivityId", "@@Queue" });
                    string distributionInfo = itemData[0] as string;
                    string[] distributionPointsString = null;
                    if (!string.IsNullOrEmpty(distributionInfo))
                    {
                        Monitoring.Log(string.Format("Verifying overflow conditions {0}", distributionInfo), "TortaVik");
                        // The distribution info is a comma list whose first three fields are the
                        // routable agents in the group, the agents in the group, and the agents
                        // checked, as the variables below are named.
                        distributionPointsString = distributionInfo.Split(new char[] { ',' });
                    }
                    else
                    {
                        distributionPointsString = new string[0];
                    }

                    // Each count stays -1 when its field is missing or not an integer, because
                    // every parse swallows its exception. For example, "4,3" gives group 4,
                    // in-group 3 and checked -1.
                    int realAgentsCheked = -1;
                    int realAgentsGroup = -1;
                    int realAgentsInGroup = -1;
                    string queueId = itemData[2] as string;
                    string activityId = itemData[1] as string;
                    try
                    {
                        realAgentsGroup = int.Parse(distributionPointsString[0]);
                    }
                    catch { }
                    try
                    {
                        realAgentsInGroup = int.Parse(distributionPointsString[1]);
                    }
                    catch { }
                    try
                    {
                        realAgentsCheked = int.Parse(distributionPointsString[2]);
                    }
                    catch { }
                    // With no routable agents, the activity's no-agent action wins over any queue
                    // condition. It is recorded as a RealAgentRoutable overflow and ends the
                    // method without enqueuing.
                    if (realAgentsGroup == 0 && activityId != null)
                    {
                        ClosedAction closedAction = null;
                        closedAction = m_Admin.GetNoAgentAction(activityId);
                        // A null action, or one whose type is None, falls through to the queue
                        // checks instead.
                        if (closedAction != null && closedAction.ActionTypeValue != OverflowAction.None)
                        {
                            StatPhoneContactOverflow(itemId, OriginatorType.Activity, activityId, OverflowCondition.RealAgentRoutable, string.Empty, string.Empty, closedAction.ActionTypeValue, closedAction.Param);
                            ExecuteOverflowAction(itemId, closedAction, conversation, m_Admin.GetActivity(activityId), null);
                            return;
                        }
                    }
                   
                    // Without both a queue id and an activity id, no queue condition is tested and
                    // the contact is enqueued directly.
                    if (queueId != null && activityId != null)
                    {
                        Queue queue = m_Admin.GetQueue(queueId);
                        if (queue != null)
                        {
                            bool queueOverflow = false;
                            // Conditions with no case here, such as OnParameterMaxWait, leave
                            // queueOverflow false. They are handled later through the properties
                            // set in ResetOverflowConditions.
                            switch (queue.OverflowConditionValue)
                            {
                                // Overflows unconditionally, whatever the agent counts are.
                                case OverflowCondition.RealAgentLoggedIn:
                                    {
                                        queueOverflow = true;
                                    }
                                    break;
                                case OverflowCondition.RealAgentsCheckedHigherThan:
                                    {
                                        // Uses the third distribution field. A missing field
                                        // leaves -1, which only exceeds a negative parameter.
                                        queueOverflow = realAgentsCheked > queue.OverflowConditionParam;
                                    }
                                    break;
                                case OverflowCondition.RealAgentRoutable:
                                    {
                                        // Gives the same test as the activity no-agent check
                                        // above, but applies the queue's own action.
                                        queueOverflow = realAgentsGroup == 0;
                                    }
                                    break;
                                case OverflowCondition.NoConditions:
                                    {
                                        queueOverflow = false;
                                    }
                                    break;
                                case OverflowCondition.RoutableAgentUsage:
                                    {
                                        // A zero group is treated as full usage, which also keeps
                                        // the division below from dividing by zero.
                                        if (realAgentsGroup == 0)
                                        {
                                            queueOverflow = true;
                                        }
                                        else
                                        {
                                            // Compares the ratio of in-group to routable agents,
                                            // as floats, with the parameter. For example, "4,3,…"
                                            // gives 3/4 = 0.75, which overflows when the parameter
                                            // is 0.5 and not when it is 0.8.
                                            queueOverflow = ((float)realAgentsInGroup / (float)realAgentsGroup) > queue.OverflowConditionParam;
                                        }
                                    }
                                    break;
                                case OverflowCondition.RealAgentLoggedInUsageLessThan:
                                    {
                                        // If the checked count is missing it stays -1, so any
                                        // parameter above -1 triggers overflow.
                                        if (realAgentsCheked < queue.OverflowConditionParam)
                                        {
                                            queueOverflow = true;
                                        }
                                    }
                                    break;
                                // EWT overflow is not decided here; ResetOverflowConditions sets
                                // @@MaxEWTOverflow instead.
                                case OverflowCondition.OnEWT:
                                    {
                                    }
                                    break;
                            }
                            if (queueOverflow)
                            {
                                ClosedAction closedAction = new ClosedAction();
                                // The forced queue is written before the action type is checked,
                                // so it stays on the conversation even when the action is None and
                                // the contact is enqueued.
                                conversation.SetUserData(ConversationExtraData.ForceQueueFromSubmit, queueId);

                                // The action is built from the queue's overflow settings under the
                                // fixed closed reason "ovfqueue", in contrast to the activity
                                // path, which uses the configured ClosedAction as returned.
                                closedAction.ClosedReasonId = "ovfqueue";
                                closedAction.ActionType = queue.OverflowActionType;
                                closedAction.Param = queue.OverflowParam;
                                closedAction.RerouteParam = queue.OverflowRerouteParam;
                                // A queue whose overflow action is None never overflows, even when
                                // its condition holds. It falls through to the normal enqueue.
                                if (closedAction.ActionTypeValue != OverflowAction.None)
                                {
                                    // With this setting on, the overflow is recorded between a
                                    // zero-length queue start and end, so queue statistics count
                                    // the contact as having passed through the queue; otherwise
                                    // only the overflow is recorded.
                                    if (m_Settings.QueueStatsOnImmediateOverflow)
                                    {
                                        StatPhoneContactQueueStarted(itemId, queue.Id, false, 0, -1);
                                        StatPhoneContactOverflow(itemId, OriginatorType.Queue, queue.Id, queue.OverflowConditionValue, queue.OverflowConditionParam.ToString(), string.Empty, queue.OverflowActionTypeValue, queue.OverflowParam);
                                        StatPhoneContactQueueEnded(itemId, queue.Id, false, 0, -1, 0, -1);
                                    }
                                    else
                                    {
                                        StatPhoneContactOverflow(itemId, OriginatorType.Queue, queue.Id, queue.OverflowConditionValue, queue.OverflowConditionParam.ToString(), string.Empty, queue.OverflowActionTypeValue, queue.OverflowParam);
                                    }
                                    ExecuteOverflowAction(itemId, closedAction, conversation, m_Admin.GetActivity(activityId), null);
                                    return;
                                }
                            }
                        }
                    }
                    // This is reached when no overflow action ran. It records the queue for
                    // connection statistics and sets the deferred overflow properties before
                    // dispatching.
                    conversation.SetUserData(ConversationExtraData.StatsWhenConnectingQueue, queueId);
                    ResetOverflowConditions(conversation, queueId);
                    // The item id is read again from the conversation rather than reusing itemId,
                    // and the properties are passed as a name-value collection.
                    DispatchACDContactEnqueue(conversation.GetUserData(ConversationExtraData.App_ItemId) as string, conversation.Id, conversation.Properties.ToNameValueCollection());
                }
            }
        }

        /// <summary>
        /// Converts a queue's wait-based overflow conditions into conversation properties that are
        /// read at enqueue time. Each property is written only when the condition matches, its
        /// parameter is non-negative and an action is configured.
        /// </summary>
        private void ResetOverflowConditions(ICtiConversation conversation, string queueId)
        {
            Queue queue = m_Admin.GetQueue(queueId);
            if (queue != null && queue.OverflowConditionValue == OverflowCondition.OnParameterMaxWait &&
                queue.OverflowConditionParam >= 0 && queue.OverflowActionTypeValue != OverflowAction.None)
            {
                // The parameter is cast to int before formatting, so a value of 30.7 is written as
                // "30".
                conversation.Properties.Add("@@MaxWaitOverflow", ((int)queue.OverflowConditionParam).ToString());
            }
            else
            {
                // A property that is already present is blanked with an empty value rather than
                // left holding an old queue's limit. An absent one is not created.
                if (conversation.Properties.Contains("@@MaxWaitOverflow"))
                {
                    conversation.Properties.Add("@@MaxWaitOverflow", string.Empty);
                }
            }
            //EWTOverflow
            if (queue != null && queue.OverflowConditionValue == OverflowCondition.OnEWT &&
                queue.OverflowConditionParam >= 0 && queue.OverflowActionTypeValue != OverflowAction.None)
            {
                // Follows the same rules as the max-wait property, applied to the OnEWT condition.
                conversation.Properties.Add("@@MaxEWTOverflow", ((int)queue.OverflowConditionParam).ToString());
            }
            else
            {
                if (conversation.Properties.Contains("@@MaxEWTOverflow"))
                {
                    conversation.Properties.Add("@@MaxEWTOverflow", string.Empty);
                }
            }
        }

        /// <summary>
        /// Caller ID precedence: a non-empty forced value first, then the originator of an outbound
        /// activity, then the agent, phone and carrier lookups of the overload below.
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
                // Only the first ';'-separated segment of the activity's originator is used, and
                // it is resolved together with the activity's carrier id.
                return m_Admin.GetOriginator(outboundActivity.Originator.Split(new string[] { ";" }, StringSplitOptions.None)[0], outboundActivity.CarrierId);
            }
            return GetCallerIdentification(phoneAddress, associationId, fallbackOnDefaultCarrier);
        }

        /// <summary>
        /// Returns the first non-empty caller ID from the agent, then the phone, then the default
        /// carrier. A null result means nothing was found and no fallback was requested, while an
        /// empty string means the fallback was tried and failed.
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
                else
                {
                    // If the address matches no phone, or its phone has no caller ID, the address
                    // is mapped to a registration id and the phone lookup is repeated once with
                    // that.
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
            }
            // Looks up the carrier stored under a fixed id and uses its default originator.
            if (fallbackOnDefaultCarrier)
            {
                Carrier carrier = m_Admin.GetCarrier("defaultcarrier++++++++++++++++++");
                if (carrier != null && !string.IsNullOrEmpty(carrier.DefaultOriginator))
                {
                    return carrier.DefaultOriginator;
                }
                return string.Empty;
            }
            return null;
        }

        /// <summary>
        /// Returns the inbound customer's short ANI so it can be passed on as caller ID. It returns
        /// null when the feature is disabled, there is no conversation or customer, or the customer
        /// is not inbound.
        /// </summary>
        internal static string GetCustomerCallerIdToPresent(ICtiConversation conversation, bool enabled)
        {
            if (!enabled || conversation == null)
            {
                return null;
            }
            var customer = conversation.Customer;
            if (customer == null || customer.Direction != PartyDirection.PartyDirection_Inbound)
            {
                return null;
            }
            var callerId = customer.ShortANI;
            // Withheld numbers arrive as "Hidden" or "anonymous"; they are matched
            // case-insensitively and yield null, the same as an empty ANI.
            if (string.IsNullOrEmpty(callerId)
                || callerId.Equals("Hidden", StringComparison.OrdinalIgnoreCase)
                || callerId.Equals("anonymous", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return callerId;
        }

        /// <summary>
        /// Asks the carrier's add-on whether an answering machine was detected, passing the
        /// conversation's "x-cr-carrier" property and the disconnect code. It returns false when
        /// there is no carrier, no plugin settings, no add-on, no IExtendedCarrier&lt;&gt;
        /// interface, or any exception.
        /// </summary>
        private bool ExtendedCarrierDetectedAnsxeringMachine(IConversationProperties conversationProperties, Carrier carrier, int disconnectCode)
        {
            try
            {
                if (carrier == null)
                {
                    return false;
                }
                if (!string.IsNullOrEmpty(carrier.PluginSettings))
                {
                    // The plugin id is the first ';'-separated segment of the carrier's plugin
                    // settings; the helpers below use the same rule.
                    string pluginId = carrier.PluginSettings.Split(new string[] { ";" }, StringSplitOptions.None)[0];
                    IApplicationServerAddOn addOn = (AppDomain.CurrentDomain.GetData("ApplicationServer") as IApplicationServer).GetAddOn(pluginId);
                    Type addOnInterface = null;
                    // The interface is found by its generic definition, so any type argument
                    // matches. Its method is then invoked by name through reflection.
                    if (addOn != null &&
                    (addOnInterface = addOn.GetType().GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IExtendedCarrier<>))) != null)
                    {
                        //if some extended carrier detect machine we need then finish the conversation and assume it has happened
                        return (bool)addOnInterface.GetMethod("AnsweringMachineDetected").Invoke(addOn, new object[] { conversationProperties["x-cr-carrier"], disconnectCode });
                    }
                }
            }
            catch (Exception ex) { Monitoring.Log(ex.ToString()); }
            return false;
        }

        private bool ExtendedCarrierAnsxeringMachineDetectionEnabled(IConversationProperties conversationProperties, Carrier carrier)
        {
            try
            {
                if (carrier != null && !string.IsNullOrEmpty(carrier.PluginSettings))
                {
                    string pluginId = carrier.PluginSettings.Split(new string[] { ";" }, StringSplitOptions.None)[0];
                    IApplicationServerAddOn addOn = (AppDomain.CurrentDomain.GetData("ApplicationServer") as IApplicationServer).GetAddOn(pluginId);
                    Type addOnInterface = null;
                    if (addOn != null &&
                    (addOnInterface = addOn.GetType().GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IExtendedCarrier<>))) != null)
                    {
                        //check if the machine detection is enabled at the plugin
                        return (bool)addOnInterface.GetMethod("AnsweringMachineDetectionEnabled").Invoke(addOn, new object[] { conversationProperties["x-cr-carrier"] });
                    }
                }
            }
            catch (Exception ex) { Monitoring.Log(ex.ToString()); }
            return false;
        }

        /// <summary>
        /// Adds carrier-specific headers to destination through the add-on's AddCarrierSettings. It
        /// returns true only when headers were appended. Destination is left unchanged on every
        /// false path, including exceptions, which are logged.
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
                    string pluginId = carrier.PluginSettings.Split(new string[] { ";" }, StringSplitOptions.None)[0];
                    IApplicationServerAddOn addOn = (AppDomain.CurrentDomain.GetData("ApplicationServer") as IApplicationServer).GetAddOn(pluginId);
                    Type extendedCarrier = null;
                    Plugin plugin = admin.GetPlugin(pluginId);
                    // Besides an add-on implementing IExtendedCarrier<>, the plugin record must
                    // exist with State equal to 13; otherwise no headers are added.
                    if (plugin != null && plugin.State == 13
                        && addOn != null &&
                    (extendedCarrier = addOn.GetType().GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IExtendedCarrier<>))) != null)
                    {
                        //if some extended carrier then add headers
                        string headers = null;
                        // When an activity id is given, the activity's settings for this plugin
                        // take precedence; otherwise the carrier's own plugin settings are passed.
                        if (!string.IsNullOrEmpty(activityId))
                        {
                            headers = extendedCarrier.GetMethod("AddCarrierSettings").Invoke(addOn, new object[] { admin.GetActivityPluginSettings(activityId, pluginId) }) as string;
                        }
                        else
                        {
                            headers = extendedCarrier.GetMethod("AddCarrierSettings").Invoke(addOn, new object[] { admin.GetCarrierPluginSettings(carrier) }) as string;
                        }
                        // A null or empty result from AddCarrierSettings means no headers; a
                        // non-empty one is appended as the single header "x-cr-carrier=" followed
                        // by that text.
                        if (!string.IsNullOrEmpty(headers))
                        {
                            destination = IncludeHeaders(destination, new String[] { "x-cr-carrier=" + headers });
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex) { Monitoring.Log(ex.ToString()); }
            return false;
        }
    }
}
