/*
 * Wraps DispatcherClient's generic item-data and trigger calls into typed send and listen pairs
 * for agents, contacts and the transcription service. Each sender packs its arguments into one
 * payload: an array, an ArrayList copy, a dictionary or a boxed value tuple. Some senders write
 * item data instead of, or before, firing a trigger. Each Register method installs a lambda that
 * unpacks that same layout by position and calls a typed delegate. Most events come with two
 * Register overloads, one whose delegate receives the item id and one that receives a
 * DispatcherEventInfo. Senders and listeners share only trigger ids, data keys and payload order,
 * so both sides must be changed together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using static Belnolia.DispatcherWellKnown.Service.WellKnown;

namespace ZalriRex.Dispatcher
{
    /// <summary>
    /// Has no fields. Every method works only through the DispatcherClient it extends, and the
    /// delegate types nested at the end are the typed signatures the registered handlers receive.
    /// </summary>
    public static class DispatcherExtensions
    {
        #region Agent Available

        /// <summary>
        /// Returns false without sending anything when the sequence is null or empty; otherwise the
        /// result is whatever TriggerItem reports. Count() walks the whole sequence when it is not
        /// a collection, and that same sequence object is then handed to TriggerItem as the
        /// payload.
        /// </summary>
        public static bool SetAgentAvailable(this DispatcherClient dispatcherClient, string agentId, IEnumerable<AgentMediaAvailability> availabilities)
        {
            if (availabilities == null || availabilities.Count() <= 0)
                return false;

            return dispatcherClient.TriggerItem(DispatcherItemTypes.Agent, agentId, "@@Available", availabilities);
        }

        /// <summary>
        /// Wraps a single availability in a one-element array, so receivers see the same
        /// IEnumerable&lt;AgentMediaAvailability&gt; payload shape as the sequence overload. A null
        /// item returns false and fires no trigger.
        /// </summary>
        public static bool SetAgentAvailable(this DispatcherClient dispatcherClient, string agentId, AgentMediaAvailability availability)
        {
            if (availability == null)
                return false;

            return dispatcherClient.TriggerItem(DispatcherItemTypes.Agent, agentId, "@@Available", new AgentMediaAvailability[] { availability });
        }

        /// <summary>
        /// Registers only for agent items. The handler receives the agent's id and the payload cast
        /// with as, which yields null rather than throwing when the payload is not an
        /// IEnumerable&lt;AgentMediaAvailability&gt;.
        /// </summary>
        public static void RegisterAgentAvailableHandler(this DispatcherClient dispatcherClient, AgentAvailableHandlerDelegate agentAvailableHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget(DispatcherItemTypes.Agent, "@@Available", (itemType, itemId, triggerId, parameters) =>
            {
                agentAvailableHandlerDelegate(itemId, parameters as IEnumerable<AgentMediaAvailability>);
            });
        }

        /// <summary>
        /// Unlike the id-based overload, this registration passes no item type, only the trigger
        /// id. The delegate receives the DispatcherEventInfo in place of the agent id.
        /// </summary>
        public static void RegisterAgentAvailableHandler(this DispatcherClient dispatcherClient, AgentAvailableEventHandlerDelegate agentAvailableHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget("@@Available", (eventInfo, key, parameters) =>
            {
                agentAvailableHandlerDelegate(eventInfo, parameters as IEnumerable<AgentMediaAvailability>);
            });
        }

        #endregion

        #region Indirect Agent Available

        public static bool SetIndirectAgentAvailable(this DispatcherClient dispatcherClient, string agentId, IEnumerable<AgentMediaAvailability> availabilities)
        {
            if (availabilities == null || availabilities.Count() <= 0)
                return false;

            return dispatcherClient.TriggerItem(DispatcherItemTypes.Agent, agentId, "@@IndirectAvailable", availabilities);
        }

        public static bool SetIndirectAgentAvailable(this DispatcherClient dispatcherClient, string agentId, AgentMediaAvailability availability)
        {
            if (availability == null)
                return false;

            return dispatcherClient.TriggerItem(DispatcherItemTypes.Agent, agentId, "@@IndirectAvailable", new AgentMediaAvailability[] { availability });
        }

        /// <summary>
        /// Only an id-based listener exists for the indirect trigger. It reuses
        /// AgentAvailableHandlerDelegate, so the callback's signature alone does not show whether a
        /// call came from the direct or the indirect trigger.
        /// </summary>
        public static void RegisterIndirectAgentAvailableHandler(this DispatcherClient dispatcherClient, AgentAvailableHandlerDelegate agentAvailableHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget(DispatcherItemTypes.Agent, "@@IndirectAvailable", (itemType, itemId, triggerId, parameters) =>
            {
                agentAvailableHandlerDelegate(itemId, parameters as IEnumerable<AgentMediaAvailability>);
            });
        }

        #endregion

        #region Agent Softphone Network Info

        public static bool SetAgentSoftphoneNetworkInfo(this DispatcherClient dispatcherClient, string agentId, string phoneSessionId, int qualityLevel, int avgInputBitRate, int avgOutputBitRate, int avgJitter, int maxJitter, int avgLoss, int maxLoss, bool intermediate)
        {
            // The key array and the value array pair up by position, so both must keep the same
            // length and order. The receiving handlers read these keys back and map them by index.
            var succeed = dispatcherClient.SetItemData(DispatcherItemTypes.Agent, agentId, new string[] { "@@SoftphoneSessionId", "@@SoftphoneQualityLevel", "@@SoftphoneAvgInputBitRate", "@@SoftphoneAvgOutputBitRate", "@@SoftphoneAvgJitter", "@@SoftphoneMaxJitter", "@@SoftphoneAvgLoss", "@@SoftphoneMaxLoss", "@@SoftphoneIntermediate" }, new object[] { phoneSessionId, qualityLevel, avgInputBitRate, avgOutputBitRate, avgJitter, maxJitter, avgLoss, maxLoss, intermediate });
            if (succeed)
                dispatcherClient.TriggerItem(DispatcherItemTypes.Agent, agentId, "@@AgentSoftphoneNetworkInfo", null);

            return succeed;
        }

        public static void RegisterAgentSoftphoneNetworkInfoHandler(this DispatcherClient dispatcherClient, AgentSoftphoneNetworkInfoHandlerDelegate agentSoftphoneNetworkInfoHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget("@@AgentSoftphoneNetworkInfo", (itemType, itemId, triggerId, parameters) =>
            {
                // SetAgentSoftphoneNetworkInfo does not write @@ActiveContact. The value read here
                // is whatever the agent item holds under that key at the moment of reading.
                var qualityDatas = dispatcherClient.GetItemData(
                    itemType, itemId,
                    "@@SoftphoneSessionId",
                    "@@SoftphoneQualityLevel",
                    "@@SoftphoneAvgInputBitRate",
                    "@@SoftphoneAvgOutputBitRate",
                    "@@SoftphoneAvgJitter",
                    "@@SoftphoneMaxJitter",
                    "@@SoftphoneAvgLoss",
                    "@@SoftphoneMaxLoss",
                    "@@ActiveContact",
                    "@@SoftphoneIntermediate"
                );

                // Index 8 (@@ActiveContact) is passed as contactId, ahead of the session id at
                // index 0. The (int) and (bool) casts unbox directly, so a stored value of another
                // type throws InvalidCastException. Nothing in this lambda catches it, unlike the
                // contact-finished and voice-call handlers.
                agentSoftphoneNetworkInfoHandlerDelegate(
                    itemId,
                    (string)qualityDatas[8],
                    (string)qualityDatas[0],
                    (int)qualityDatas[1],
                    (int)qualityDatas[2],
                    (int)qualityDatas[3],
                    (int)qualityDatas[4],
                    (int)qualityDatas[5],
                    (int)qualityDatas[6],
                    (int)qualityDatas[7],
                    (bool)qualityDatas[9]
                );
            });
        }

        /// <summary>
        /// Does the same read-back as the id-based overload, but takes the item to read from
        /// eventInfo.SourceType and eventInfo.SourceId. The delegate receives the event info in
        /// place of the agent id.
        /// </summary>
        public static void RegisterAgentSoftphoneNetworkInfoHandler(this DispatcherClient dispatcherClient, AgentSoftphoneNetworkInfoEventHandlerDelegate agentSoftphoneNetworkInfoHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget("@@AgentSoftphoneNetworkInfo", (eventInfo, key, parameters) =>
            {
                var qualityDatas = dispatcherClient.GetItemData(
                    eventInfo.SourceType, eventInfo.SourceId,
                    "@@SoftphoneSessionId",
                    "@@SoftphoneQualityLevel",
                    "@@SoftphoneAvgInputBitRate",
                    "@@SoftphoneAvgOutputBitRate",
                    "@@SoftphoneAvgJitter",
                    "@@SoftphoneMaxJitter",
                    "@@SoftphoneAvgLoss",
                    "@@SoftphoneMaxLoss",
                    "@@ActiveContact",
                    "@@SoftphoneIntermediate"
                );

                agentSoftphoneNetworkInfoHandlerDelegate(
                    eventInfo,
                    (string)qualityDatas[8],
                    (string)qualityDatas[0],
                    (int)qualityDatas[1],
                    (int)qualityDatas[2],
                    (int)qualityDatas[3],
                    (int)qualityDatas[4],
                    (int)qualityDatas[5],
                    (int)qualityDatas[6],
                    (int)qualityDatas[7],
                    (bool)qualityDatas[9]
                );
            });
        }

        #endregion

        #region Agent and Service Warning

        public static bool SetAgentWarning(this DispatcherClient dispatcherClient, string agentId, string strFormat, params object[] objParams)
        {

            // ArrayList collects mixed types. ToArray() returns an object[], which is the shape
            // the @@Warning handlers cast back with as object[].
            var al = new ArrayList();
            al.Add(strFormat);

            foreach (var obj in objParams)
            {
                al.Add(obj);
            }

            return dispatcherClient.TriggerItem(DispatcherItemTypes.Agent, agentId, "@@Warning", al.ToArray());
        }

        public static bool SetAgentCallWarning(this DispatcherClient dispatcherClient, string agentId, int code, string contactId, string strFormat, params object[] objParams)
        {

            var al = new ArrayList();
            al.Add(code);
            al.Add(contactId);
            al.Add(strFormat);

            foreach (var obj in objParams)
            {
                al.Add(obj);
            }

            return dispatcherClient.TriggerItem(DispatcherItemTypes.Agent, agentId, "@@CallWarning", al.ToArray());
        }

        public static bool SetServiceWarning(this DispatcherClient dispatcherClient, string serviceId, string targetAgent, string strFormat, params object[] objParams)
        {
            var al = new ArrayList();
            al.Add(targetAgent); // agentId
            al.Add(strFormat); // format
            foreach (var obj in objParams) // parms
            {
                al.Add(obj);
            }

            return dispatcherClient.TriggerItem(DispatcherItemTypes.Service, serviceId, "@@Warning", al.ToArray());
        }

        public static void RegisterWarningHandler(this DispatcherClient dispatcherClient, WarningHandlerDelegate warningHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget("@@Warning", (itemType, itemId, triggerId, parameters) =>
            {
                object[] args = parameters as object[];

                if (itemType == DispatcherItemTypes.Service)
                {
                    warningHandlerDelegate(itemId, args[0] as string, args[1] as string, args.Skip(2).ToArray());
                }
                else
                {
                    // serviceId is passed as null for non-service items. That null is what lets
                    // the callback tell an agent warning from a service warning.
                    warningHandlerDelegate(null, itemId, args[0] as string, args.Skip(1).ToArray());
                }
            });
        }

        /// <summary>
        /// The callback's order differs from the payload's. Code and contact id come from payload
        /// indexes 0 and 1, the agent id comes from the triggering item, and the format and
        /// remaining arguments come from index 2 onward.
        /// </summary>
        public static void RegisterWarningHandler(this DispatcherClient dispatcherClient, CallWarningHandlerDelegate warningHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget("@@CallWarning", (itemType, itemId, triggerId, parameters) =>
            {
                object[] args = parameters as object[];

                warningHandlerDelegate((int)args[0], args[1] as string, itemId, args[2] as string, args.Skip(3).ToArray());
            });
        }

        /// <summary>
        /// The event form has no separate service id argument; for a service warning the service is
        /// identified only through eventInfo, and the agent id comes from payload index 0. For
        /// other item types, eventInfo.SourceId is passed as the agent id.
        /// </summary>
        public static void RegisterWarningHandler(this DispatcherClient dispatcherClient, WarningEventHandlerDelegate warningHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget("@@Warning", (eventInfo, key, parameters) =>
            {
                object[] args = parameters as object[];

                if (eventInfo.SourceType == DispatcherItemTypes.Service)
                {
                    warningHandlerDelegate(eventInfo, args[0] as string, args[1] as string, args.Skip(2).ToArray());
                }
                else
                {
                    warningHandlerDelegate(eventInfo, eventInfo.SourceId, args[0] as string, args.Skip(1).ToArray());
                }
            });
        }

        #endregion

        #region Contact Finished

        /// <summary>
        /// Sends nine values in a fixed order, but the handlers here read only the first three:
        /// comDuration, qualificationId and enqueueDuration. The other six remain in the array for
        /// receivers that index further into it.
        /// </summary>
        public static bool SetContactFinished(this DispatcherClient dispatcherClient,
                                              string contactId,
                                              TimeSpan comDuration,
                                              string qualificationId,
                                              TimeSpan enqueueDuration,
                                              TimeSpan wrapupDuration,
                                              TimeSpan previewDuration,
                                              TimeSpan onHoldDuration,
                                              TimeSpan queueDuration,
                                              TimeSpan onlineDuration,
                                              TimeSpan holdDuration)
        {
            return dispatcherClient.TriggerItem(DispatcherItemTypes.Contact,
                                                contactId,
                                                "@@ContactFinished",
                                                new object[] { comDuration,
                                                    qualificationId,
                                                    enqueueDuration,
                                                    wrapupDuration,
                                                    previewDuration,
                                                    onHoldDuration,
                                                    queueDuration,
                                                    onlineDuration,
                                                    holdDuration});
        }

        /// <summary>
        /// Requires an object[] of at least three entries; a shorter array or a payload of another
        /// type is traced and dropped. The try block covers both the casts and the delegate call,
        /// so their exceptions are written to Trace instead of leaving this lambda. Example:
        /// SetContactFinished's nine-entry array passes the Length &gt; 2 check.
        /// </summary>
        public static void RegisterContactFinishedHandler(this DispatcherClient dispatcherClient, ContactFinishedHandlerDelegate contactFinishedHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget("@@ContactFinished", (itemType, itemId, triggerId, parameters) =>
          {
              object[] childArgs = parameters as object[];

              if (childArgs != null && childArgs.Length > 2)
              {
                  try
                  {
                      contactFinishedHandlerDelegate(itemId, (TimeSpan)childArgs[0], (string)childArgs[1], (TimeSpan)childArgs[2]);
                  }
                  catch (Exception e)
                  {
                      Trace.WriteLine(e.ToString());
                  }
              }
              else
              {
                  Trace.WriteLine("@@ContactFinished parameters issue!");
              }
          });
        }

        /// <summary>
        /// Applies the same length guard and Trace handling as the id-based overload, with the
        /// DispatcherEventInfo passed in place of the contact id.
        /// </summary>
        public static void RegisterContactFinishedHandler(this DispatcherClient dispatcherClient, ContactFinishedEventHandlerDelegate contactFinishedEventHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget("@@ContactFinished", (eventInfo, key, parameters) =>
            {
                object[] childArgs = parameters as object[];

                if (childArgs != null && childArgs.Length > 2)
                {
                    try
                    {
                        contactFinishedEventHandlerDelegate(eventInfo, (TimeSpan)childArgs[0], (string)childArgs[1], (TimeSpan)childArgs[2]);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e.ToString());
                    }
                }
                else
                {
                    Trace.WriteLine("@@ContactFinished parameters issue!");
                }
            });
        }

        #endregion

        #region Do Voice Personal Call

        /// <summary>
        /// The payload is [destination, originator] on the agent item. The handlers require at
        /// least two entries and cast both to string.
        /// </summary>
        public static bool DoVoicePersonalCall(this DispatcherClient dispatcherClient, string agentId, string destination, string originator)
        {
            return dispatcherClient.TriggerItem(DispatcherItemTypes.Agent,
                                                agentId,
                                                "@@DoVoicePersonalCall",
                                                new object[] { destination,
                                                               originator });
        }

        /// <summary>
        /// Length &gt; 1 means at least two entries. A (string) cast lets null through but throws
        /// on any other type; that exception, like any thrown by the delegate, is caught and
        /// written to Trace.
        /// </summary>
        public static void RegisterDoVoicePersonalCallHandler(this DispatcherClient dispatcherClient, DoVoicePersonalCallHandlerDelegate doVoicePersonalCallHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget("@@DoVoicePersonalCall", (itemType, itemId, triggerId, parameters) =>
                {
                    object[] childArgs = parameters as object[];

                    if (childArgs != null && childArgs.Length > 1)
                    {
                        try
                        {
                            doVoicePersonalCallHandlerDelegate(itemId, (string)childArgs[0], (string)childArgs[1]);
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine(e.ToString());
                        }
                    }
                    else
                    {
                        Trace.WriteLine("@@DoVoicePersonalCall parameters issue!");
                    }
                });
        }

        /// <summary>
        /// Uses the same guard and Trace handling as the id-based overload, passing the event info
        /// instead of the agent id.
        /// </summary>
        public static void RegisterDoVoicePersonalCallHandler(this DispatcherClient dispatcherClient, DoVoicePersonalCallEventHandlerDelegate doVoicePersonalCallEventHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget("@@DoVoicePersonalCall", (eventInfo, key, parameters) =>
            {
                object[] childArgs = parameters as object[];

                if (childArgs != null && childArgs.Length > 1)
                {
                    try
                    {
                        doVoicePersonalCallEventHandlerDelegate(eventInfo, (string)childArgs[0], (string)childArgs[1]);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e.ToString());
                    }
                }
                else
                {
                    Trace.WriteLine("@@DoVoicePersonalCall parameters issue!");
                }
            });
        }

        #endregion

        #region Do Voice Consultation Call

        /// <summary>
        /// Uses the same two-string payload shape as the personal call, but the second entry is the
        /// active contact id. The trial and reconnect calls below use this layout too, each under
        /// its own trigger id.
        /// </summary>
        public static bool DoVoiceConsultationCall(this DispatcherClient dispatcherClient, string agentId, string destination, string activeContactId)
        {
            return dispatcherClient.TriggerItem(DispatcherItemTypes.Agent,
                                                agentId,
                                                "@@DoVoiceConsultationCall",
                                                new object[] { destination,
                                                               activeContactId });
        }

        /// <summary>
        /// Mirrors the personal-call handler: it needs at least two payload entries, passes them on
        /// as destination and active contact id, and traces any failure.
        /// </summary>
        public static void RegisterDoVoiceConsultationCallHandler(this DispatcherClient dispatcherClient, DoVoiceConsultationCallHandlerDelegate doVoiceConsultationCallHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget("@@DoVoiceConsultationCall", (itemType, itemId, triggerId, parameters) =>
                {
                    object[] childArgs = parameters as object[];

                    if (childArgs != null && childArgs.Length > 1)
                    {
                        try
                        {
                            doVoiceConsultationCallHandlerDelegate(itemId, (string)childArgs[0], (string)childArgs[1]);
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine(e.ToString());
                        }
                    }
                    else
                    {
                        Trace.WriteLine("@@DoVoiceConsultationCall parameters issue!");
                    }
                });
        }

        /// <summary>
        /// Event-info form of the consultation listener, with the same guard and Trace handling.
        /// </summary>
        public static void RegisterDoVoiceConsultationCallHandler(this DispatcherClient dispatcherClient, DoVoiceConsultationCallEventHandlerDelegate doVoiceConsultationCallEventHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget("@@DoVoiceConsultationCall", (eventInfo, key, parameters) =>
            {
                object[] childArgs = parameters as object[];

                if (childArgs != null && childArgs.Length > 1)
                {
                    try
                    {
                        doVoiceConsultationCallEventHandlerDelegate(eventInfo, (string)childArgs[0], (string)childArgs[1]);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e.ToString());
                    }
                }
                else
                {
                    Trace.WriteLine("@@DoVoiceConsultationCall parameters issue!");
                }
            });
        }

        #endregion

        #region Do Voice Trial Call

        public static bool DoVoiceTrialCall(this DispatcherClient dispatcherClient, string agentId, string destination, string activeContactId)
        {
            return dispatcherClient.TriggerItem(DispatcherItemTypes.Agent,
                                                agentId,
                                                "@@DoVoiceTrialCall",
                                                new object[] { destination,
                                                               activeContactId });
        }

        /// <summary>
        /// Needs at least two string entries and traces cast or delegate failures, like the other
        /// voice-call listeners.
        /// </summary>
        public static void RegisterDoVoiceTrialCallHandler(this DispatcherClient dispatcherClient, DoVoiceTrialCallHandlerDelegate doVoiceTrialCallHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget("@@DoVoiceTrialCall", (itemType, itemId, triggerId, parameters) =>
                {
                    object[] childArgs = parameters as object[];

                    if (childArgs != null && childArgs.Length > 1)
                    {
                        try
                        {
                            doVoiceTrialCallHandlerDelegate(itemId, (string)childArgs[0], (string)childArgs[1]);
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine(e.ToString());
                        }
                    }
                    else
                    {
                        Trace.WriteLine("@@DoVoiceTrialCall parameters issue!");
                    }
                });
        }

        /// <summary>
        /// Event-info form of the trial-call listener.
        /// </summary>
        public static void RegisterDoVoiceTrialCallHandler(this DispatcherClient dispatcherClient, DoVoiceTrialCallEventHandlerDelegate doVoiceTrialCallEventHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget("@@DoVoiceTrialCall", (eventInfo, key, parameters) =>
            {
                object[] childArgs = parameters as object[];

                if (childArgs != null && childArgs.Length > 1)
                {
                    try
                    {
                        doVoiceTrialCallEventHandlerDelegate(eventInfo, (string)childArgs[0], (string)childArgs[1]);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e.ToString());
                    }
                }
                else
                {
                    Trace.WriteLine("@@DoVoiceTrialCall parameters issue!");
                }
            });
        }

        #endregion

        #region Do Voice Reconnect Call

        public static bool DoVoiceReconnectCall(this DispatcherClient dispatcherClient, string agentId, string destination, string activeContactId)
        {
            return dispatcherClient.TriggerItem(DispatcherItemTypes.Agent,
                                                agentId,
                                                "@@DoVoiceReconnectCall",
                                                new object[] { destination,
                                                               activeContactId });
        }

        /// <summary>
        /// Same guard, casts and Trace handling as the other voice-call listeners, keyed to the
        /// reconnect trigger id.
        /// </summary>
        public static void RegisterDoVoiceReconnectCallHandler(this DispatcherClient dispatcherClient, DoVoiceReconnectCallHandlerDelegate doVoiceReconnectCallHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget("@@DoVoiceReconnectCall", (itemType, itemId, triggerId, parameters) =>
                {
                    object[] childArgs = parameters as object[];

                    if (childArgs != null && childArgs.Length > 1)
                    {
                        try
                        {
                            doVoiceReconnectCallHandlerDelegate(itemId, (string)childArgs[0], (string)childArgs[1]);
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine(e.ToString());
                        }
                    }
                    else
                    {
                        Trace.WriteLine("@@DoVoiceReconnectCall parameters issue!");
                    }
                });
        }

        /// <summary>
        /// Event-info form of the reconnect listener.
        /// </summary>
        public static void RegisterDoVoiceReconnectCallHandler(this DispatcherClient dispatcherClient, DoVoiceReconnectCallEventHandlerDelegate doVoiceReconnectCallEventHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget("@@DoVoiceReconnectCall", (eventInfo, key, parameters) =>
            {
                object[] childArgs = parameters as object[];

                if (childArgs != null && childArgs.Length > 1)
                {
                    try
                    {
                        doVoiceReconnectCallEventHandlerDelegate(eventInfo, (string)childArgs[0], (string)childArgs[1]);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e.ToString());
                    }
                }
                else
                {
                    Trace.WriteLine("@@DoVoiceReconnectCall parameters issue!");
                }
            });
        }

        #endregion

        #region Contact properties

        public static bool UpdateContactProperties(this DispatcherClient dispatcherClient, string contactId, Dictionary<string, string> properties)
        {
            // The Keys and Values of a single Dictionary enumerate in matching order, so the two
            // arrays pair up by index. ToArray<object>() produces the object[] that SetItemData
            // takes. Example: {"Lang":"fr","Tier":"2"} becomes keys ["Lang","Tier"] and values
            // ["fr","2"].
            var updated = dispatcherClient.SetItemData(DispatcherItemTypes.Contact, contactId, properties.Keys.ToArray(), properties.Values.ToArray<object>());
            if (updated)
            {
                dispatcherClient.TriggerItem(DispatcherItemTypes.Contact, contactId, "@@ContactPropertiesUpdated", properties);
            }
            return updated;
        }

        /// <summary>
        /// Registers only for contact items and hands over the dictionary that was sent. The as
        /// cast gives null if the payload is some other type.
        /// </summary>
        public static void RegisterContactPropertiesUpdatedHandler(this DispatcherClient dispatcherClient, ContactPropertiesUpdatedHandlerDelegate contactPropertiesUpdatedHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget(DispatcherItemTypes.Contact, "@@ContactPropertiesUpdated", (itemType, itemId, triggerId, parameters) =>
            {
                contactPropertiesUpdatedHandlerDelegate(itemId, parameters as Dictionary<string, string>);
            });
        }

        /// <summary>
        /// Passes the callback's key argument in the delegate's contactId position, together with
        /// the event info and the dictionary.
        /// </summary>
        public static void RegisterContactPropertiesUpdatedHandler(this DispatcherClient dispatcherClient, ContactPropertiesUpdatedEventHandlerDelegate contactPropertiesUpdatedEvenetHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget(DispatcherItemTypes.Contact, "@@ContactPropertiesUpdated", (eventInfo, key, parameters) =>
            {
                contactPropertiesUpdatedEvenetHandlerDelegate(eventInfo, key, parameters as Dictionary<string, string>);
            });
        }

        #endregion

        #region ScreenRecording

        public static bool SetScreenRecording(this DispatcherClient dispatcherClient, string contactId, string screenRecording)
        {
            return dispatcherClient.SetItemData(DispatcherItemTypes.Contact, contactId, "@@ScreenRecording", screenRecording);
        }

        public static void RegisterScreenRecordingUpdatedHandler(this DispatcherClient dispatcherClient, ScreenRecordingUpdatedHandlerDelegate screenRecordingUpdatedHandlerDelegate)
        {
            dispatcherClient.RegisterDataChangeTarget(DispatcherItemTypes.Contact, "@@ScreenRecording", (itemType, itemId, triggerId, parameters) =>
            {
                screenRecordingUpdatedHandlerDelegate(itemId, parameters as string);
            });
        }

        /// <summary>
        /// This overload registers without an item-type filter and forwards the key argument as
        /// contactId.
        /// </summary>
        public static void RegisterScreenRecordingUpdatedHandler(this DispatcherClient dispatcherClient, ScreenRecordingUpdatedEventHandlerDelegate screenRecordingUpdatedEventHandlerDelegate)
        {
            dispatcherClient.RegisterDataChangeTarget("@@ScreenRecording", (eventInfo, key, parameters) =>
            {
                screenRecordingUpdatedEventHandlerDelegate(eventInfo, key, parameters as string);
            });
        }

        #endregion

        #region Transcription        

        /// <summary>
        /// Adds a service item under TranscriptionHandler.ServiceId. Every transcription trigger
        /// and listener below targets this same item id.
        /// </summary>
        public static bool TranscriptionServiceAvailable(this DispatcherClient dispatcherClient)
        {
            return dispatcherClient.AddItem(DispatcherItemTypes.Service, TranscriptionHandler.ServiceId);
        }

        /// <summary>
        /// The payload is a boxed value tuple. Tuple element names exist only at compile time, so
        /// the handler's cast matches by arity and element types alone. Reordering fields here
        /// without changing the handler swaps values without any error, and a different arity makes
        /// the cast throw InvalidCastException.
        /// </summary>
        public static bool Transcribe(this DispatcherClient dispatcherClient, string contactId, string requestor, string recordingId, string transcriptionRuleSet)
        {
            return dispatcherClient.TriggerItem(DispatcherItemTypes.Service, TranscriptionHandler.ServiceId, "@@Transcribe", (contactId, requestor, recordingId, transcriptionRuleSet));
        }

        /// <summary>
        /// Filters on both the service type and TranscriptionHandler.ServiceId, then unboxes the
        /// tuple. The cast is not inside any try block, so a payload of another shape throws out of
        /// this lambda.
        /// </summary>
        public static void RegisterTranscribeHandler(this DispatcherClient dispatcherClient, TranscribeHandlerDelegate transcribeHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget(DispatcherItemTypes.Service, TranscriptionHandler.ServiceId, "@@Transcribe", (itemType, itemId, triggerId, parameters) =>
            {
                var transcribeParameters = ((string ContactId, string Requestor, string RecordingId, string TranscriptionRuleSet))parameters;
                transcribeHandlerDelegate(transcribeParameters.ContactId, transcribeParameters.Requestor, transcribeParameters.RecordingId, transcribeParameters.TranscriptionRuleSet);
            });
        }

        /// <summary>
        /// Same tuple unpacking as the id-based overload, with the DispatcherEventInfo passed
        /// first.
        /// </summary>
        public static void RegisterTranscribeHandler(this DispatcherClient dispatcherClient, TranscribeEventHandlerDelegate transcribeEventHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget(DispatcherItemTypes.Service, TranscriptionHandler.ServiceId, "@@Transcribe", (eventInfo, key, parameters) =>
            {
                var transcribeParameters = ((string ContactId, string Requestor, string RecordingId, string TranscriptionRuleSet))parameters;
                transcribeEventHandlerDelegate(eventInfo, transcribeParameters.ContactId, transcribeParameters.Requestor, transcribeParameters.RecordingId, transcribeParameters.TranscriptionRuleSet);
            });
        }

        /// <summary>
        /// Calls the same registration with a null delegate. The cast to DispatcherEventDelegate is
        /// needed for overload resolution, because a bare null converts to any delegate type.
        /// </summary>
        public static void UnregisterTranscribeHandler(this DispatcherClient dispatcherClient)
        {
            dispatcherClient.RegisterTriggerTarget(DispatcherItemTypes.Service, TranscriptionHandler.ServiceId, "@@Transcribe", (DispatcherEventDelegate)null);
        }

        /// <summary>
        /// A five-string tuple with transcriptionId second. The started handlers unpack it in this
        /// same order.
        /// </summary>
        public static bool TranscribeStarted(this DispatcherClient dispatcherClient, string contactId, string transcriptionId, string requestor, string recordingId, string transcriptionRuleSet)
        {
            return dispatcherClient.TriggerItem(DispatcherItemTypes.Service, TranscriptionHandler.ServiceId, "@@TranscribeStarted", (contactId, transcriptionId, requestor, recordingId, transcriptionRuleSet));
        }

        /// <summary>
        /// Unpacks the five-element tuple and forwards the fields in order; apart from the arity,
        /// this works like RegisterTranscribeHandler.
        /// </summary>
        public static void RegisterTranscribeStartedHandler(this DispatcherClient dispatcherClient, TranscribeStartedHandlerDelegate transcribeFailedHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget(DispatcherItemTypes.Service, TranscriptionHandler.ServiceId, "@@TranscribeStarted", (itemType, itemId, triggerId, parameters) =>
            {
            var transcribeFailedParameters = ((string ContactId, string TranscriptionId, string Requestor, string RecordingId, string TranscriptionRuleSet))parameters;
            transcribeFailedHandlerDelegate(transcribeFailedParameters.ContactId, transcribeFailedParameters.TranscriptionId, transcribeFailedParameters.Requestor, transcribeFailedParameters.RecordingId, transcribeFailedParameters.TranscriptionRuleSet);
            });
        }

        /// <summary>
        /// Event-info form of the started listener, with the same tuple layout.
        /// </summary>
        public static void RegisterTranscribeStartedHandler(this DispatcherClient dispatcherClient, TranscribeStartedEventHandlerDelegate transcribeFailedEventHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget(DispatcherItemTypes.Service, TranscriptionHandler.ServiceId, "@@TranscribeStarted", (eventInfo, key, parameters) =>
            {
            var transcribeFailedParameters = ((string ContactId, string TranscriptionId, string Requestor, string RecordingId, string TranscriptionRuleSet))parameters;
            transcribeFailedEventHandlerDelegate(eventInfo, transcribeFailedParameters.ContactId, transcribeFailedParameters.TranscriptionId, transcribeFailedParameters.Requestor, transcribeFailedParameters.RecordingId, transcribeFailedParameters.TranscriptionRuleSet);
            });
        }

        /// <summary>
        /// A failure carries only the transcription id and a message, so listeners can identify the
        /// request only by transcriptionId.
        /// </summary>
        public static bool TranscribeFailed(this DispatcherClient dispatcherClient, string transcriptionId, string message)
        {
            return dispatcherClient.TriggerItem(DispatcherItemTypes.Service, TranscriptionHandler.ServiceId, "@@TranscribeFailed", (transcriptionId, message));
        }

        /// <summary>
        /// Unboxes the two-string tuple; a payload of another shape throws InvalidCastException out
        /// of the lambda.
        /// </summary>
        public static void RegisterTranscribeFailedHandler(this DispatcherClient dispatcherClient, TranscribeFailedHandlerDelegate transcribeFailedHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget(DispatcherItemTypes.Service, TranscriptionHandler.ServiceId, "@@TranscribeFailed", (itemType, itemId, triggerId, parameters) =>
            {
                var transcribeFailedParameters = ((string TranscriptionId, string Message))parameters;
                transcribeFailedHandlerDelegate(transcribeFailedParameters.TranscriptionId, transcribeFailedParameters.Message);
            });
        }

        /// <summary>
        /// Event-info form of the failure listener.
        /// </summary>
        public static void RegisterTranscribeFailedHandler(this DispatcherClient dispatcherClient, TranscribeFailedEventHandlerDelegate transcribeFailedEventHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget(DispatcherItemTypes.Service, TranscriptionHandler.ServiceId, "@@TranscribeFailed", (eventInfo, key, parameters) =>
            {
                var transcribeFailedParameters = ((string TranscriptionId, string Message))parameters;
                transcribeFailedEventHandlerDelegate(eventInfo, transcribeFailedParameters.TranscriptionId, transcribeFailedParameters.Message);
            });
        }

        /// <summary>
        /// A seven-string tuple. The completed handlers rely on this exact order, with
        /// transcriptionId first.
        /// </summary>
        public static bool TranscribeCompleted(this DispatcherClient dispatcherClient, string transcriptionId, string transcription, string transcriptionDetails, string transcriptionScore, string transcriptionFollowUp, string transcriptionSummary, string transcriptionTags)
        {
            return dispatcherClient.TriggerItem(DispatcherItemTypes.Service, TranscriptionHandler.ServiceId, "@@TranscribeCompleted", (transcriptionId, transcription, transcriptionDetails, transcriptionScore, transcriptionFollowUp, transcriptionSummary, transcriptionTags));
        }

        /// <summary>
        /// Unboxes the seven-string tuple and forwards each field to the delegate in the same
        /// position.
        /// </summary>
        public static void RegisterTranscribeCompletedHandler(this DispatcherClient dispatcherClient, TranscribeCompletedHandlerDelegate transcribeCompletedHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget(DispatcherItemTypes.Service, TranscriptionHandler.ServiceId, "@@TranscribeCompleted", (itemType, itemId, triggerId, parameters) =>
            {
                var transcribeCompletedParameters = ((string TranscriptionId, string Transcription, string TranscriptionDetails, string TranscriptionScore, string TranscriptionFollowUp, string TranscriptionSummary, string TranscriptionTags))parameters;
                transcribeCompletedHandlerDelegate(transcribeCompletedParameters.TranscriptionId, transcribeCompletedParameters.Transcription, transcribeCompletedParameters.TranscriptionDetails, transcribeCompletedParameters.TranscriptionScore, transcribeCompletedParameters.TranscriptionFollowUp, transcribeCompletedParameters.TranscriptionSummary, transcribeCompletedParameters.TranscriptionTags);
            });
        }

        /// <summary>
        /// Event-info form of the completion listener, with the same seven-field layout.
        /// </summary>
        public static void RegisterTranscribeCompletedHandler(this DispatcherClient dispatcherClient, TranscribeCompletedEventHandlerDelegate transcribeCompletedEventHandlerDelegate)
        {
            dispatcherClient.RegisterTriggerTarget(DispatcherItemTypes.Service, TranscriptionHandler.ServiceId, "@@TranscribeCompleted", (eventInfo, key, parameters) =>
            {
                var transcribeCompletedParameters = ((string TranscriptionId, string Transcription, string TranscriptionDetails, string TranscriptionScore, string TranscriptionFollowUp, string TranscriptionSummary, string TranscriptionTags))parameters;
                transcribeCompletedEventHandlerDelegate(eventInfo, transcribeCompletedParameters.TranscriptionId, transcribeCompletedParameters.Transcription, transcribeCompletedParameters.TranscriptionDetails, transcribeCompletedParameters.TranscriptionScore, transcribeCompletedParameters.TranscriptionFollowUp, transcribeCompletedParameters.TranscriptionSummary, transcribeCompletedParameters.TranscriptionTags);
            });
        }

        #endregion

        #region Delegates

        #region Agent Available
        /// <summary>
        /// Each event has a pair of delegates: the Event form takes a DispatcherEventInfo where the
        /// plain form takes the item id.
        /// </summary>
        public delegate void AgentAvailableEventHandlerDelegate(DispatcherEventInfo eventInfo, IEnumerable<AgentMediaAvailability> availabilities);
        public delegate void AgentAvailableHandlerDelegate(string agentId, IEnumerable<AgentMediaAvailability> availabilities);
        #endregion

        #region Agent Softphone Network Info
        public delegate void AgentSoftphoneNetworkInfoEventHandlerDelegate(DispatcherEventInfo eventInfo, string contactId, string phoneSessionId, int qualityLevel, int avgInputBitRate, int avgOutputBitRate, int avgJitter, int maxJitter, int avgLoss, int maxLoss, bool intermediate);
        public delegate void AgentSoftphoneNetworkInfoHandlerDelegate(string agentId, string contactId, string phoneSessionId, int qualityLevel, int avgInputBitRate, int avgOutputBitRate, int avgJitter, int maxJitter, int avgLoss, int maxLoss, bool intermediate);
        #endregion

        #region Agent and Service Warning
        /// <summary>
        /// params lets the handlers pass the array of remaining arguments straight through as
        /// warningParams.
        /// </summary>
        public delegate void WarningEventHandlerDelegate(DispatcherEventInfo eventInfo, string agentId, string warningFormat, params object[] warningParams);
        /// <summary>
        /// serviceId is null when the warning came from a non-service item.
        /// </summary>
        public delegate void WarningHandlerDelegate(string serviceId, string agentId, string warningFormat, params object[] warningParams);
        /// <summary>
        /// agentId is the triggering item's id, while code and contactId come from the payload.
        /// </summary>
        public delegate void CallWarningHandlerDelegate(int code, string contactId, string agentId, string warningFormat, params object[] warningParams);
        #endregion

        #region Contact Finished
        /// <summary>
        /// Only the first three of the nine values SetContactFinished sends reach these delegates.
        /// </summary>
        public delegate void ContactFinishedEventHandlerDelegate(DispatcherEventInfo eventInfo, TimeSpan comDuration, string qualificationId, TimeSpan enqueueDuration);
        public delegate void ContactFinishedHandlerDelegate(string contactId, TimeSpan comDuration, string qualificationId, TimeSpan enqueueDuration);
        #endregion

        #region Do Voice Personal Call
        public delegate void DoVoicePersonalCallEventHandlerDelegate(DispatcherEventInfo eventInfo, string destination, string originator);
        public delegate void DoVoicePersonalCallHandlerDelegate(string agentId, string destination, string originator);
        #endregion

        #region Do Voice Consultation Call
        public delegate void DoVoiceConsultationCallEventHandlerDelegate(DispatcherEventInfo eventInfo, string destination, string activeContactId);
        public delegate void DoVoiceConsultationCallHandlerDelegate(string agentId, string destination, string activeContactId);
        #endregion

        #region Do Voice Trial Call
        public delegate void DoVoiceTrialCallEventHandlerDelegate(DispatcherEventInfo eventInfo, string destination, string activeContactId);
        public delegate void DoVoiceTrialCallHandlerDelegate(string agentId, string destination, string activeContactId);
        #endregion

        #region Do Voice Reconnect Call
        public delegate void DoVoiceReconnectCallEventHandlerDelegate(DispatcherEventInfo eventInfo, string destination, string activeContactId);
        public delegate void DoVoiceReconnectCallHandlerDelegate(string agentId, string destination, string activeContactId);
        #endregion

        #region Contact properties
        public delegate void ContactPropertiesUpdatedEventHandlerDelegate(DispatcherEventInfo eventInfo, string contactId, Dictionary<string, string> properties);
        public delegate void ContactPropertiesUpdatedHandlerDelegate(string contactId, Dictionary<string, string> properties);
        #endregion

        #region ScreenRecording
        public delegate void ScreenRecordingUpdatedEventHandlerDelegate(DispatcherEventInfo eventInfo, string contactId, string screenRecording);
        public delegate void ScreenRecordingUpdatedHandlerDelegate(string contactId, string screenRecording);
        #endregion

        #region Transcription
        /// <summary>
        /// The field order in each transcription delegate matches the tuple layout its sender
        /// builds.
        /// </summary>
        public delegate void TranscribeEventHandlerDelegate(DispatcherEventInfo eventInfo, string contactId, string requestor, string recordingId, string transcriptionRuleSet);
        public delegate void TranscribeHandlerDelegate(string contactId, string requestor, string recordingId, string transcriptionRuleSet);
        public delegate void TranscribeStartedEventHandlerDelegate(DispatcherEventInfo eventInfo, string contactId, string transcriptionId, string requestor, string recordingId, string transcriptionRuleSet);
        public delegate void TranscribeStartedHandlerDelegate(string contactId, string transcriptionId, string requestor, string recordingId, string transcriptionRuleSet);
        public delegate void TranscribeFailedEventHandlerDelegate(DispatcherEventInfo eventInfo, string transcriptionId, string message);
        public delegate void TranscribeFailedHandlerDelegate(string transcriptionId, string message);
        public delegate void TranscribeCompletedEventHandlerDelegate(DispatcherEventInfo eventInfo, string transcriptionId, string transcription, string transcriptionDetails, string transcriptionScore, string transcriptionFollowUp, string transcriptionSummary, string transcriptionTags);
        public delegate void TranscribeCompletedHandlerDelegate(string transcriptionId, string transcription, string transcriptionDetails, string transcriptionScore, string transcriptionFollowUp, string transcriptionSummary, string transcriptionTags);
        #endregion

        #endregion
    }
}
