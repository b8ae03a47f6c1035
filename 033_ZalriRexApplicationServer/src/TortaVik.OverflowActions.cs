/*
 * Turns an activity's configured skills and languages into conversation properties, and carries
 * out one overflow action on a CTI conversation. The action can be a disconnect, a prompt, a
 * preprocessor run or an outside call. ExecuteOverflowAction picks a branch from whether a queue
 * is given and whether the activity is inbound or outbound, then from the action type. Each branch
 * writes routing properties and user data onto the conversation before it places a call, so
 * whatever answers the call can read them. Placing a call means MakeCall when the customer is the
 * only party, and Reconnect when other parties are present. OnDistributionInfoChanged takes a
 * scheduled overflow for a dispatcher item off the global timer and hands it to VerifyOverflow,
 * and WaitStabilized reports whether every party is connected or ringing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZalriRex.Admin;
using ZalriRex.Tools.Collections;
using ZalriRex.Dispatcher;

namespace ZalriRex.ApplicationServer
{
    public partial class TortaVik : ICtiController
    {
        /// <summary>
        /// Appends the activity's usable skills to the conversation's "CRIVRskills" property as one
        /// space-separated text. Each skill becomes "id level minlevel", with "(duration)" added
        /// when it has a decrease duration.
        /// </summary>
        private void AddDefaultSkills(InboundActivity activity, ICtiConversation conversation)
        {
            // With no skill list on the activity, the conversation is left untouched.
            if (activity.ActivitySkills != null)
            {
                List<string> skills = new List<string>();

                foreach (ActivitySkill skill in activity.ActivitySkills)
                {
                    // A skill whose Level and MinLevel are both zero or below is skipped, so it
                    // never reaches the property.
                    if (skill.Level > 0 || skill.MinLevel > 0)
                    {
                        if (skill.DecreaseDuration > 0)
                        {
                            // For example, skill "S1" with Level 5, MinLevel 3 and
                            // DecreaseDuration 30 becomes "S1 5 3(30)", and without a duration it
                            // becomes "S1 5 3".
                            skills.Add(skill.SkillId + " " + skill.Level + " " + skill.MinLevel + "(" + skill.DecreaseDuration + ")");
                        }
                        else
                        {
                            skills.Add(skill.SkillId + " " + skill.Level + " " + skill.MinLevel);
                        }
                    }
                }

                // Nothing is written when every skill was filtered out, so an existing value is
                // not touched.
                if (skills.Count > 0)
                {
                    // A null result from the indexer is treated as "no skills yet". Otherwise the
                    // new entries are joined after the existing text with a single space.
                    string existingSkills = conversation.Properties["CRIVRskills"];

                    if (existingSkills == null)
                        conversation.Properties.Add("CRIVRskills", String.Join(" ", skills.ToArray()));
                    else
                        conversation.Properties.Add("CRIVRskills", existingSkills + " " + String.Join(" ", skills.ToArray()));
                }
            }
        }

        /// <summary>
        /// Does the same as AddDefaultSkills for languages, writing to "CRIVRlan". It also picks a
        /// primary language for "x-cr-lan".
        /// </summary>
        private void AddDefaultLanguages(InboundActivity activity, ICtiConversation conversation)
        {
            if (activity.ActivityLanguages != null)
            {
                List<string> languages = new List<string>();
                string primarylanguage = null;
                float maxlevel = 0;

                foreach (ActivityLanguage lan in activity.ActivityLanguages)
                {
                    if (lan.Level > 0 || lan.MinLevel > 0)
                    {
                        if (lan.DecreaseDuration > 0)
                        {
                            // Uses the same entry format as skills, for example "de 6 2(15)" or
                            // "de 6 2".
                            languages.Add(lan.LanguageId + " " + lan.Level + " " + lan.MinLevel + "(" + lan.DecreaseDuration + ")");
                        }
                        else
                        {
                            languages.Add(lan.LanguageId + " " + lan.Level + " " + lan.MinLevel);
                        }

                        // The primary language is the first language with the strictly highest
                        // Level. With en at 4 and then de at 6, de wins. A later language with an
                        // equal level does not replace the current one. A language kept only
                        // because MinLevel > 0, with Level 0, can never become primary.
                        if (lan.Level > maxlevel)
                        {
                            maxlevel = lan.Level;
                            primarylanguage = lan.LanguageId;
                        }
                    }
                }

                if (languages.Count > 0)
                {
                    // Existing language entries are kept and the new ones are appended after a
                    // space. CheckPath later receives this combined text when resolving prompts.
                    string existingLanguages = conversation.Properties["CRIVRlan"];

                    if (existingLanguages == null)
                    {
                        conversation.Properties.Add("CRIVRlan", String.Join(" ", languages.ToArray()));
                    }
                    else
                    {
                        conversation.Properties.Add("CRIVRlan", existingLanguages + " " + String.Join(" ", languages.ToArray()));
                    }
                }

                // "x-cr-lan" is written only when no value is present yet, so an earlier primary
                // language wins over this activity's choice.
                if (primarylanguage != null && conversation.Properties["x-cr-lan"] == null)
                {
                    conversation.Properties.Add("x-cr-lan", primarylanguage);
                }
            }
        }

        /// <summary>
        /// Picks the primary language with the same highest-Level rule as AddDefaultLanguages, but
        /// stores it only in "x-cr-actlan". It does not touch "CRIVRlan".
        /// </summary>
        private void AddDefaultLanguagesProposal(InboundActivity activity, ICtiConversation conversation)
        {
			// Any exception thrown while reading the languages or writing the property is caught
			// and discarded, so callers continue regardless.
			try
			{
				if(activity.ActivityLanguages != null)
				{
					string primarylanguage = null;
					float maxlevel = 0;
				
					foreach(ActivityLanguage lan in activity.ActivityLanguages)
					{
						if(lan.Level > 0 || lan.MinLevel > 0)
						{
							if(lan.Level > maxlevel)
							{
								maxlevel = lan.Level;
								primarylanguage = lan.LanguageId;
							}
						}
					}
				
					// As with "x-cr-lan", an existing "x-cr-actlan" value is never replaced.
					if(primarylanguage != null && conversation.Properties["x-cr-actlan"] == null)
					{
						conversation.Properties.Add("x-cr-actlan", primarylanguage);
					}
				}
			}
			catch
			{
			}
		}

        /// <summary>
        /// Runs the closed/overflow action ca for the activity act on the conversation. A non-null
        /// queue selects the queue path, which accepts inbound activities only. Without a queue,
        /// the method branches on whether act is inbound or outbound. Action types outside the four
        /// handled ones do nothing.
        /// </summary>
        private void ExecuteOverflowAction(string contactId, ClosedAction ca, ICtiConversation conversation, IActivity act, Queue queue = null)
        {
            string ownId;
            Preprocessor prep = null;
            string preprocessorConfig = null;

            // Without an activity there is nothing to act on, so the method returns before
            // touching the conversation.
            if (act == null)
                return;

            // Queue path. It is the same as the inbound-without-queue path, except that an
            // "ovfprompt" reason builds the config name from the queue id instead of the activity
            // id.
            if (queue != null)
            {
                InboundActivity ibAct = act as InboundActivity;

                // With a queue given, an activity that is not inbound is ignored.
                if (ibAct == null)
                    return;

                // Disconnect hangs up the customer with the configured overflow disconnect code.
                if (ca.ActionTypeValue == OverflowAction.Disconnect)
                {
                    conversation.Clear(conversation.Customer, m_Settings.OverflowDisconnectCode);
                }
                else if (ca.ActionTypeValue == OverflowAction.PlayPrompt)
                {
                    // The customer is rung only while it is the sole party and the activity asks
                    // for ringing.
                    if (conversation.Parties.Length <= 1 && ibAct.Ring)
                        conversation.Customer.Ring();

                    // Clearing the waiting preprocessor ensures the prompt call is not treated as
                    // a preprocessor call.
                    conversation.SetUserData(ConversationExtraData.PreprocessorWaiting, null);

					// The prompt path comes from CheckPath, which is given the action parameter
					// and the collected "CRIVRlan" language entries.
					conversation.Properties.Add("x-cr-prompt", m_Admin.CheckPath(ca.Param, conversation.Properties["CRIVRlan"]));

                    // "x-cr-acc" tells the called resource which server handled the contact.
                    conversation.Properties.Add("x-cr-acc", m_Settings.ServerId);

                    // The prompt is played by calling the general resource URI of the
                    // conversation.
                    string destination = conversation.GetResourceUri(ResourceRole.General);

					// Waits for the queue server to connect before the call is placed. It polls at
					// most 10 times with a 50 ms sleep each, so the wait is 500 ms at most. It
					// then continues even if the queue server is still not connected. With no
					// queue server, there is no wait.
					ICtiParty qsrv = conversation.QueueServer;
					for(int wt = 0; qsrv != null && qsrv.State != PartyState.Connected && wt < 10; wt++) {
						System.Threading.Thread.Sleep(50);
					}

                    PartyResult result;
                    // When the customer is the only party, a new call to the prompt resource is
                    // made. Otherwise the customer is reconnected to it.
                    if (conversation.Parties.Length <= 1)
                        result = conversation.MakeCall(conversation.Customer, VerifyDestination(conversation, new Destination(destination, PartyRole.General, destination)));
                    else
                        result = conversation.Reconnect(conversation.Customer, VerifyDestination(conversation, new Destination(destination, PartyRole.General, destination)));

                    // Only a successful result that carries a party is stored as the taken-over
                    // party.
                    if (result != null && result.IsSuccess && result.Party != null)
                        conversation.SetUserData(ConversationExtraData.TakenOverParty, result.Party);
                }
                else if (ca.ActionTypeValue == OverflowAction.ExecuteAction)
                {
                    // The action parameter names the preprocessor to run. When it is unknown, prep
                    // stays null and no call is made further down.
                    Preprocessor prepo = m_Admin.GetPreprocessor(ca.Param);

                    if (prepo != null)
                    {
                        prep = prepo;

                        // set closed reason - preprocessor config link
                        if (!string.IsNullOrEmpty(ca.ClosedReasonId))
                        {
                            // The config file name depends on the closed reason. "ovfprompt" gives
                            // "q" + queue id, so queue 7 gives "q7.cfg". "ovfqueue" gives the
                            // original queue exterior + ".cfg", which is just ".cfg" when that
                            // value is missing. Any other reason gives activity id + reason, so
                            // "A1" with "r2" gives "A1r2.cfg". Without a reason, a planning id
                            // gives "c" + activity id, and neither gives "n" + activity id.
                            if (ca.ClosedReasonId.Equals("ovfprompt"))
                                preprocessorConfig = "q" + queue.Id + ".cfg";
                            else if (ca.ClosedReasonId.Equals("ovfqueue"))
                                preprocessorConfig = ((conversation.GetUserData(ConversationExtraData.OriginalQueueExterior) as string) + ".cfg");
                            else
                                preprocessorConfig = act.Id + ca.ClosedReasonId + ".cfg";
                        }
                        else if (!string.IsNullOrEmpty(ca.PlanningId))
                            preprocessorConfig = "c" + act.Id + ".cfg";
                        else
                            preprocessorConfig = "n" + act.Id + ".cfg";
                    }

                    // Ringing and the property writes below happen even when the preprocessor was
                    // not found.
                    if (conversation.Parties.Length <= 1 && ibAct.Ring)
                        conversation.Customer.Ring();

                    // "x-cr-act" and "x-cr-con" carry the activity and contact ids to the
                    // preprocessor.
                    conversation.Properties.Add("x-cr-act", ibAct.Id);
                    conversation.Properties.Add("x-cr-con", contactId);

                    ownId = conversation.Customer.ANI;
                    if (ownId.StartsWith("sip:", StringComparison.OrdinalIgnoreCase))
                        ownId = ownId.Substring(4);
                    int spos = ownId.IndexOf("@");
                    if (spos >= 0)
                        ownId = ownId.Substring(0, spos);

                    // The restricted short ANI and the short DNIS are passed on, not the raw
                    // customer values.
                    conversation.Properties.Add("x-cr-ani", conversation.Customer.RestrictedShortANI);
                    conversation.Properties.Add("x-cr-dnis", conversation.Customer.ShortDNIS);

                    // "CRIVRprof" receives the activity's initial profit as text.
                    conversation.Properties.Add("CRIVRprof", ibAct.InitialProfit.ToString());

                    // The preprocessor properties and the call depend on a found preprocessor.
                    if (prep != null)
                    {
                        conversation.Properties.Add("x-cr-ivr", prep.Id);
                        conversation.Properties.Add("x-cr-ivrcfg", preprocessorConfig);
                        conversation.Properties.Add("x-cr-acc", m_Settings.ServerId);

                        // Marks the conversation as waiting for this preprocessor before the call
                        // is placed.
                        conversation.SetUserData(ConversationExtraData.PreprocessorWaiting, prep);

						// The same bounded wait for the queue server as on the prompt path, at
						// most 500 ms.
						ICtiParty qsrv = conversation.QueueServer;
						for(int wt = 0; qsrv != null && qsrv.State != PartyState.Connected && wt < 10; wt++) {
							System.Threading.Thread.Sleep(50);
						}

						// All contact properties are sent before the call is placed.
						DispatchAllContactProperties(conversation);

                        // The preprocessor's Resource is the call target, reached through MakeCall
                        // or Reconnect according to the party count.
                        if (conversation.Parties.Length <= 1)
                            conversation.MakeCall(conversation.Customer, VerifyDestination(conversation, new Destination(prep.Resource, PartyRole.General, prep.Resource)));
                        else
                            conversation.Reconnect(conversation.Customer, VerifyDestination(conversation, new Destination(prep.Resource, PartyRole.General, prep.Resource)));
                    }
                }
                else if (ca.ActionTypeValue == OverflowAction.MakeCall)
                {
                    // Unlike the other branches, ringing here also checks that a customer exists.
                    if (conversation.Parties.Length <= 1 && ibAct.Ring && conversation.Customer != null)
                        conversation.Customer.Ring();

                    Carrier dialCarrier = null;
                    // These are the defaults used when no numbering rule matches: the raw action
                    // parameter as number, the core's default originator, and this fixed carrier
                    // code.
                    string dnis = ca.Param;
                    string originator = m_Core.DefaultOriginator;
                    string carrierCode = "defaultcarrier++++++++++++++++++";

                    // A numbering rule is looked up for a transfer from the customer's location,
                    // the activity id and the number.
                    NumberingRule rule = m_Admin.GetMatchingNumberingRule(conversation.Customer.Location, act.Id, dnis, NumberingCallType.Transfer);
                    if (rule != null)
                    {
                        // A matching rule that forbids the call ends the action before any
                        // property, recording or call change.
                        if (!rule.Allowed)
                            return;

                        // The rule may rewrite the dialled number.
                        dnis = rule.ApplyDestinationReplacement(dnis);

                        // The source replacement is applied to the activity id. It replaces the
                        // originator only when it yields a different, non-null value.
                        string ani = rule.ApplySourceReplacement(act.Id);
                        if (ani != null && !ani.Equals(act.Id))
                            originator = ani;

                        // A matching rule always supplies the carrier code, replacing the default.
                        carrierCode = rule.Carrier;
                    }

                    // The number is resolved against the customer's location to a destination
                    // whose raw value is then extended.
                    Destination dest = InterpretDestination(dnis, conversation.Customer.Location, null);
                    string rawDestination = dest.RawValue;

                    // When an originator is known, it is formatted with OutboundOriginatorPattern
                    // and added as a header to the raw destination.
                    if (!String.IsNullOrEmpty(originator))
                        rawDestination = IncludeHeaders(rawDestination, new string[] { String.Format(m_Settings.OutboundOriginatorPattern, originator) });

                    // The destination is rebuilt from the extended raw value with an unknown role
                    // and the name "customer".
                    dest = new Destination(rawDestination, PartyRole.Unknown, "customer");

                    conversation.Properties.Add("x-cr-acc", m_Settings.ServerId);

                    // When the destination needs a carrier, the carrier comes from carrierCode.
                    // Otherwise it comes from any carrier identifier the destination carries.
                    if (dest == null || dest.CarrierNeeded)
                    {
                        dialCarrier = m_Admin.GetCarrier(carrierCode);

                        if (dialCarrier != null)
                        {
                            // "x-cr-prov" records the chosen carrier's code.
                            conversation.Properties.Add("x-cr-prov", dialCarrier.Code);

                            if (!String.IsNullOrEmpty(dialCarrier.Prefix))
                            {
                                // When the carrier has a prefix, the prefixed number is resolved
                                // again and gets the same originator header. The header is added
                                // here because the earlier header is lost when the destination is
                                // rebuilt.
                                dest = InterpretDestination(dialCarrier.Prefix + dnis, conversation.Customer.Location, null);
                                rawDestination = dest.RawValue;
                                if (!String.IsNullOrEmpty(originator))
                                    rawDestination = IncludeHeaders(rawDestination, new string[] { String.Format(m_Settings.OutboundOriginatorPattern, originator) });
                                dest = new Destination(rawDestination, PartyRole.Unknown, "customer");
                            }
                        }
                    }
                    else if (dest != null && !String.IsNullOrEmpty(dest.CarrierIdentifier))
                    {
                        dialCarrier = m_Admin.GetCarrier(dest.CarrierIdentifier);
                    }

					// Marks the final destination as an outside line.
					dest.ExternalLine = true;

					// The same bounded queue-server wait, placed before dialling out.
					ICtiParty qsrv = conversation.QueueServer;
					for(int wt = 0; qsrv != null && qsrv.State != PartyState.Connected && wt < 10; wt++) {
						System.Threading.Thread.Sleep(50);
					}

                    // The dispatcher item for this contact gets "@@RecordingForbidden" set to
                    // ContactStop before the outside call starts.
                    m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, conversation.GetUserData(ConversationExtraData.ZalriRexdId) as string, "@@RecordingForbidden", RecordingAuthorizationMode.ContactStop);

                    // With no reroute prompt, the outside call is queued as a delayed
                    // MakeCall-or-Reconnect request to the destination and carrier.
                    if (string.IsNullOrEmpty(ca.RerouteParam))
                    {
                        EnqueueDelayedRequest(new DelayedConversationMakeCallOrReconnect(this, conversation, conversation.Customer, dest, dialCarrier, null), true);
                    }
                    else
                    {
                        // With a reroute prompt, the prompt is played first and the outside call
                        // is left for later.
                        conversation.Properties.Add("x-cr-acc", m_Settings.ServerId);
                        conversation.Properties.Add("x-cr-prompt", m_Admin.CheckPath(ca.RerouteParam, conversation.Properties["CRIVRlan"]));

                        // A fresh GUID query string makes each reroute prompt URI unique. For
                        // example, the result is the resource URI followed by "?" and a new GUID.
                        string destination = conversation.GetResourceUri(ResourceRole.General) + "?" + Guid.NewGuid().ToString();

                        // The outside destination and carrier are kept on the conversation so they
                        // are available after the prompt.
                        conversation.SetUserData(ConversationExtraData.OutsideCallDestination, dest);
                        conversation.SetUserData(ConversationExtraData.OutsideCallCarrier, dialCarrier);

                        // The prompt call uses the plain destination without VerifyDestination and
                        // carries the name "reroutemessage".
                        if (conversation.Parties.Length <= 1)
                            conversation.MakeCall(conversation.Customer, new Destination(destination, PartyRole.General, "reroutemessage"));
                        else
                            conversation.Reconnect(conversation.Customer, new Destination(destination, PartyRole.General, "reroutemessage"));
                    }

                    // The recording is also stopped on the conversation when the settings ask for
                    // it on external transfers.
                    if (m_Settings.StopRecordingOnExternalTransfer)
                        conversation.StopRecording(RecordingAuthorizationMode.ContactStop);
                }
            }
            else if (act is InboundActivity)
            {
                // Inbound path without a queue. It matches the queue path step for step, except
                // for the "ovfprompt" config name.
                InboundActivity ibAct = act as InboundActivity;

                if (ibAct == null)
                    return;

                // Same disconnect as on the queue path.
                if (ca.ActionTypeValue == OverflowAction.Disconnect)
                {
                    conversation.Clear(conversation.Customer, m_Settings.OverflowDisconnectCode);
                }
                else if (ca.ActionTypeValue == OverflowAction.PlayPrompt)
                {
                    // Same prompt flow as on the queue path: ring, clear the waiting preprocessor,
                    // set the properties, wait for the queue server, then call.
                    if (conversation.Parties.Length <= 1 && ibAct.Ring)
                        conversation.Customer.Ring();

                    conversation.SetUserData(ConversationExtraData.PreprocessorWaiting, null);

					conversation.Properties.Add("x-cr-prompt", m_Admin.CheckPath(ca.Param, conversation.Properties["CRIVRlan"]));

                    conversation.Properties.Add("x-cr-acc", m_Settings.ServerId);

                    string destination = conversation.GetResourceUri(ResourceRole.General);

					// Bounded wait for the queue server, at most 10 polls of 50 ms.
					ICtiParty qsrv = conversation.QueueServer;
					for(int wt = 0; qsrv != null && qsrv.State != PartyState.Connected && wt < 10; wt++) {
						System.Threading.Thread.Sleep(50);
					}

                    PartyResult result;
                    if (conversation.Parties.Length <= 1)
                        result = conversation.MakeCall(conversation.Customer, VerifyDestination(conversation, new Destination(destination, PartyRole.General, destination)));
                    else
                        result = conversation.Reconnect(conversation.Customer, VerifyDestination(conversation, new Destination(destination, PartyRole.General, destination)));

                    // Keeps the prompt party as taken over only on a successful result with a
                    // party.
                    if (result != null && result.IsSuccess && result.Party != null)
                        conversation.SetUserData(ConversationExtraData.TakenOverParty, result.Party);
                }
                else if (ca.ActionTypeValue == OverflowAction.ExecuteAction)
                {
                    // Unknown preprocessor names leave prep null, and then no call follows.
                    Preprocessor prepo = m_Admin.GetPreprocessor(ca.Param);

                    if (prepo != null)
                    {
                        prep = prepo;

                        // set closed reason - preprocessor config link
                        if (!string.IsNullOrEmpty(ca.ClosedReasonId))
                        {
                            // Without a queue, "ovfprompt" maps to "o" + activity id, so activity
                            // "A1" gives "oA1.cfg". The other reasons map as on the queue path.
                            if (ca.ClosedReasonId.Equals("ovfprompt"))
                                preprocessorConfig = "o" + act.Id + ".cfg";
                            else if (ca.ClosedReasonId.Equals("ovfqueue"))
                                preprocessorConfig = ((conversation.GetUserData(ConversationExtraData.OriginalQueueExterior) as string) + ".cfg");
                            else
                                preprocessorConfig = act.Id + ca.ClosedReasonId + ".cfg";
                        }
                        else if (!string.IsNullOrEmpty(ca.PlanningId))
                            preprocessorConfig = "c" + act.Id + ".cfg";
                        else
                            preprocessorConfig = "n" + act.Id + ".cfg";
                    }

                    // Ringing and the contact properties are applied even when no preprocessor was
                    // found.
                    if (conversation.Parties.Length <= 1 && ibAct.Ring)
                        conversation.Customer.Ring();

                    conversation.Properties.Add("x-cr-act", ibAct.Id);
                    conversation.Properties.Add("x-cr-con", contactId);

                    ownId = conversation.Customer.ANI;
                    if (ownId.StartsWith("sip:", StringComparison.OrdinalIgnoreCase))
                        ownId = ownId.Substring(4);
                    int spos = ownId.IndexOf("@");
                    if (spos >= 0)
                        ownId = ownId.Substring(0, spos);

                    // Same ANI, DNIS and profit properties as on the queue path.
                    conversation.Properties.Add("x-cr-ani", conversation.Customer.RestrictedShortANI);
                    conversation.Properties.Add("x-cr-dnis", conversation.Customer.ShortDNIS);

                    conversation.Properties.Add("CRIVRprof", ibAct.InitialProfit.ToString());

                    // Only a found preprocessor leads to the waiting flag, the property dispatch
                    // and the call.
                    if (prep != null)
                    {
                        conversation.Properties.Add("x-cr-ivr", prep.Id);
                        conversation.Properties.Add("x-cr-ivrcfg", preprocessorConfig);
                        conversation.Properties.Add("x-cr-acc", m_Settings.ServerId);

                        conversation.SetUserData(ConversationExtraData.PreprocessorWaiting, prep);

						// Same bounded queue-server wait before the preprocessor call.
						ICtiParty qsrv = conversation.QueueServer;
						for(int wt = 0; qsrv != null && qsrv.State != PartyState.Connected && wt < 10; wt++) {
							System.Threading.Thread.Sleep(50);
						}

						// Contact properties go out before the preprocessor is called.
						DispatchAllContactProperties(conversation);

                        if (conversation.Parties.Length <= 1)
                            conversation.MakeCall(conversation.Customer, VerifyDestination(conversation, new Destination(prep.Resource, PartyRole.General, prep.Resource)));
                        else
                            conversation.Reconnect(conversation.Customer, VerifyDestination(conversation, new Destination(prep.Resource, PartyRole.General, prep.Resource)));
                    }
                }
                else if (ca.ActionTypeValue == OverflowAction.MakeCall)
                {
                    // Outside-call flow for inbound activities, identical to the queue path.
                    if (conversation.Parties.Length <= 1 && ibAct.Ring && conversation.Customer != null)
                        conversation.Customer.Ring();

                    Carrier dialCarrier = null;
                    string dnis = ca.Param;
                    string originator = m_Core.DefaultOriginator;
                    string carrierCode = "defaultcarrier++++++++++++++++++";

                    // A rule that matches can forbid the call, rewrite the number and originator,
                    // and pick the carrier.
                    NumberingRule rule = m_Admin.GetMatchingNumberingRule(conversation.Customer.Location, act.Id, dnis, NumberingCallType.Transfer);
                    if (rule != null)
                    {
                        if (!rule.Allowed)
                            return;

                        dnis = rule.ApplyDestinationReplacement(dnis);

                        string ani = rule.ApplySourceReplacement(act.Id);
                        if (ani != null && !ani.Equals(act.Id))
                            originator = ani;

                        carrierCode = rule.Carrier;
                    }

                    // The first destination is resolved without a carrier prefix.
                    Destination dest = InterpretDestination(dnis, conversation.Customer.Location, null);
                    string rawDestination = dest.RawValue;

                    if (!String.IsNullOrEmpty(originator))
                        rawDestination = IncludeHeaders(rawDestination, new string[] { String.Format(m_Settings.OutboundOriginatorPattern, originator) });

                    dest = new Destination(rawDestination, PartyRole.Unknown, "customer");

                    conversation.Properties.Add("x-cr-acc", m_Settings.ServerId);

                    // The carrier comes from carrierCode when one is needed, and from the
                    // destination's own identifier otherwise.
                    if (dest == null || dest.CarrierNeeded)
                    {
                        dialCarrier = m_Admin.GetCarrier(carrierCode);

                        if (dialCarrier != null)
                        {
                            conversation.Properties.Add("x-cr-prov", dialCarrier.Code);

                            if (!String.IsNullOrEmpty(dialCarrier.Prefix))
                            {
                                // With a carrier prefix, the prefixed number is resolved again and
                                // the originator header is re-added.
                                dest = InterpretDestination(dialCarrier.Prefix + dnis, conversation.Customer.Location, null);
                                rawDestination = dest.RawValue;
                                if (!String.IsNullOrEmpty(originator))
                                    rawDestination = IncludeHeaders(rawDestination, new string[] { String.Format(m_Settings.OutboundOriginatorPattern, originator) });
                                dest = new Destination(rawDestination, PartyRole.Unknown, "customer");
                            }
                        }
                    }
                    else if (dest != null && !String.IsNullOrEmpty(dest.CarrierIdentifier))
                    {
                        dialCarrier = m_Admin.GetCarrier(dest.CarrierIdentifier);
                    }

					// The destination is flagged as an outside line before use.
					dest.ExternalLine = true;

					// Bounded wait for the queue server before dialling out.
					ICtiParty qsrv = conversation.QueueServer;
					for(int wt = 0; qsrv != null && qsrv.State != PartyState.Connected && wt < 10; wt++) {
						System.Threading.Thread.Sleep(50);
					}

                    // Recording for the contact is forbidden at the dispatcher before the outside
                    // call.
                    m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, conversation.GetUserData(ConversationExtraData.ZalriRexdId) as string, "@@RecordingForbidden", RecordingAuthorizationMode.ContactStop);

                    // Without a reroute prompt, the outside call is queued directly. With one, the
                    // prompt runs first.
                    if (string.IsNullOrEmpty(ca.RerouteParam))
                    {
                        EnqueueDelayedRequest(new DelayedConversationMakeCallOrReconnect(this, conversation, conversation.Customer, dest, dialCarrier, null), true);
                    }
                    else
                    {
                        conversation.Properties.Add("x-cr-acc", m_Settings.ServerId);
                        conversation.Properties.Add("x-cr-prompt", m_Admin.CheckPath(ca.RerouteParam, conversation.Properties["CRIVRlan"]));

                        // Each reroute prompt URI gets a new GUID query string.
                        string destination = conversation.GetResourceUri(ResourceRole.General) + "?" + Guid.NewGuid().ToString();

                        // The outside destination and carrier are stored for use once the prompt
                        // ends.
                        conversation.SetUserData(ConversationExtraData.OutsideCallDestination, dest);
                        conversation.SetUserData(ConversationExtraData.OutsideCallCarrier, dialCarrier);

                        if (conversation.Parties.Length <= 1)
                            conversation.MakeCall(conversation.Customer, new Destination(destination, PartyRole.General, "reroutemessage"));
                        else
                            conversation.Reconnect(conversation.Customer, new Destination(destination, PartyRole.General, "reroutemessage"));
                    }

                    // Conversation recording stops here too when the settings ask for it.
                    if (m_Settings.StopRecordingOnExternalTransfer)
                        conversation.StopRecording(RecordingAuthorizationMode.ContactStop);
                }
            }
            else if (act is OutboundActivity)
            {
                // Outbound path. It does not ring the customer and does not wait for a queue
                // server, and "CRIVRprof" is always "0".
                OutboundActivity obAct = act as OutboundActivity;

                if (obAct == null)
                    return;

                if (ca.ActionTypeValue == OverflowAction.Disconnect)
                {
                    // Before the clear, GeneratedException is set on the conversation, which the
                    // inbound disconnects do not do.
                    conversation.SetUserData(ConversationExtraData.GeneratedException, true);
                    conversation.Clear(conversation.Customer, m_Settings.OverflowDisconnectCode);
                }
                else if (ca.ActionTypeValue == OverflowAction.PlayPrompt)
                {
                    // The prompt call is placed right away, with no queue-server wait.
                    conversation.SetUserData(ConversationExtraData.PreprocessorWaiting, null);
                    conversation.Properties.Add("x-cr-acc", m_Settings.ServerId);

					conversation.Properties.Add("x-cr-prompt", m_Admin.CheckPath(ca.Param, conversation.Properties["CRIVRlan"]));

                    string destination = conversation.GetResourceUri(ResourceRole.General);

                    PartyResult result;
                    if (conversation.Parties.Length <= 1)
                        result = conversation.MakeCall(conversation.Customer, VerifyDestination(conversation, new Destination(destination, PartyRole.General, destination)));
                    else
                        result = conversation.Reconnect(conversation.Customer, VerifyDestination(conversation, new Destination(destination, PartyRole.General, destination)));

                    // On success with a party, that party is kept as taken over.
                    if (result != null && result.IsSuccess && result.Party != null)
                        conversation.SetUserData(ConversationExtraData.TakenOverParty, result.Party);
                }
                else if (ca.ActionTypeValue == OverflowAction.ExecuteAction)
                {
                    // Unknown preprocessor names lead to no call.
                    Preprocessor prepo = m_Admin.GetPreprocessor(ca.Param);

                    if (prepo != null)
                    {
                        prep = prepo;

                        // set closed reason - preprocessor config link
                        if (!string.IsNullOrEmpty(ca.ClosedReasonId))
                        {
                            // Outbound uses the same "o" + activity id name for "ovfprompt" as the
                            // inbound path without a queue.
                            if (ca.ClosedReasonId.Equals("ovfprompt"))
                                preprocessorConfig = "o" + act.Id + ".cfg";
                            else if (ca.ClosedReasonId.Equals("ovfqueue"))
                                preprocessorConfig = ((conversation.GetUserData(ConversationExtraData.OriginalQueueExterior) as string) + ".cfg");
                            else
                                preprocessorConfig = act.Id + ca.ClosedReasonId + ".cfg";
                        }
                        else if (!string.IsNullOrEmpty(ca.PlanningId))
                            preprocessorConfig = "c" + act.Id + ".cfg";
                        else
                            preprocessorConfig = "n" + act.Id + ".cfg";
                    }

                    conversation.Properties.Add("x-cr-act", obAct.Id);
                    conversation.Properties.Add("x-cr-con", contactId);

                    // The ANI, DNIS and activity properties are written as on the inbound paths,
                    // whether or not a preprocessor was found.
                    ownId = conversation.Customer.ANI;
                    if (ownId.StartsWith("sip:", StringComparison.OrdinalIgnoreCase))
                        ownId = ownId.Substring(4);
                    int spos = ownId.IndexOf("@");
                    if (spos >= 0)
                        ownId = ownId.Substring(0, spos);

                    conversation.Properties.Add("x-cr-ani", conversation.Customer.RestrictedShortANI);
                    conversation.Properties.Add("x-cr-dnis", conversation.Customer.ShortDNIS);

                    // Outbound activities pass a fixed profit of "0" instead of an initial profit.
                    conversation.Properties.Add("CRIVRprof", "0");

                    if (prep != null)
                    {
                        conversation.Properties.Add("x-cr-ivr", prep.Id);
                        conversation.Properties.Add("x-cr-ivrcfg", preprocessorConfig);
                        conversation.Properties.Add("x-cr-acc", m_Settings.ServerId);

                        conversation.SetUserData(ConversationExtraData.PreprocessorWaiting, prep);

                        // Contact properties are dispatched with no queue-server wait, and then
                        // the preprocessor is called.
                        DispatchAllContactProperties(conversation);

                        if (conversation.Parties.Length <= 1)
                            conversation.MakeCall(conversation.Customer, VerifyDestination(conversation, new Destination(prep.Resource, PartyRole.General, prep.Resource)));
                        else
                            conversation.Reconnect(conversation.Customer, VerifyDestination(conversation, new Destination(prep.Resource, PartyRole.General, prep.Resource)));
                    }
                }
                else if (ca.ActionTypeValue == OverflowAction.MakeCall)
                {
                    // The outside call starts without ringing the customer. The number, originator
                    // and carrier are resolved as on the inbound paths.
                    Carrier dialCarrier = null;
                    string dnis = ca.Param;
                    string originator = m_Core.DefaultOriginator;
                    string carrierCode = "defaultcarrier++++++++++++++++++";

                    // A matching rule that forbids the transfer ends the action with nothing
                    // changed.
                    NumberingRule rule = m_Admin.GetMatchingNumberingRule(conversation.Customer.Location, act.Id, dnis, NumberingCallType.Transfer);
                    if (rule != null)
                    {
                        if (!rule.Allowed)
                            return;

                        dnis = rule.ApplyDestinationReplacement(dnis);

                        string ani = rule.ApplySourceReplacement(act.Id);
                        if (ani != null && !ani.Equals(act.Id))
                            originator = ani;

                        carrierCode = rule.Carrier;
                    }

                    // The destination is resolved, then rebuilt with the originator header as on
                    // the inbound paths.
                    Destination dest = InterpretDestination(dnis, conversation.Customer.Location, null);
                    string rawDestination = dest.RawValue;

                    if (!String.IsNullOrEmpty(originator))
                        rawDestination = IncludeHeaders(rawDestination, new string[] { String.Format(m_Settings.OutboundOriginatorPattern, originator) });


                    dest = new Destination(rawDestination, PartyRole.Unknown, "customer");

                    conversation.Properties.Add("x-cr-acc", m_Settings.ServerId);

                    // Carrier selection and the prefix handling follow the inbound paths.
                    if (dest == null || dest.CarrierNeeded)
                    {
                        dialCarrier = m_Admin.GetCarrier(carrierCode);

                        if (dialCarrier != null)
                        {
                            conversation.Properties.Add("x-cr-prov", dialCarrier.Code);

                            if (!String.IsNullOrEmpty(dialCarrier.Prefix))
                            {
                                dest = InterpretDestination(dialCarrier.Prefix + dnis, conversation.Customer.Location, null);
                                rawDestination = dest.RawValue;
                                if (!String.IsNullOrEmpty(originator))
                                    rawDestination = IncludeHeaders(rawDestination, new string[] { String.Format(m_Settings.OutboundOriginatorPattern, originator) });
                                dest = new Destination(rawDestination, PartyRole.Unknown, "customer");
                            }
                        }
                    }
                    else if (dest != null && !String.IsNullOrEmpty(dest.CarrierIdentifier))
                    {
                        dialCarrier = m_Admin.GetCarrier(dest.CarrierIdentifier);
                    }

                    // Recording is forbidden at the dispatcher before the call. Here this happens
                    // before ExternalLine is set.
                    m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, conversation.GetUserData(ConversationExtraData.ZalriRexdId) as string, "@@RecordingForbidden", RecordingAuthorizationMode.ContactStop);

                    // As on the inbound paths, the destination is flagged as an outside line
                    // before it is used for dialling or stored.
                    dest.ExternalLine = true;

                    // No reroute prompt means the outside call is queued at once.
                    if (string.IsNullOrEmpty(ca.RerouteParam))
                    {
                        EnqueueDelayedRequest(new DelayedConversationMakeCallOrReconnect(this, conversation, conversation.Customer, dest, dialCarrier, null), true);
                    }
                    else
                    {
                        conversation.Properties.Add("x-cr-acc", m_Settings.ServerId);
                        conversation.Properties.Add("x-cr-prompt", m_Admin.CheckPath(ca.RerouteParam, conversation.Properties["CRIVRlan"]));

                        // Here the reroute URI is the plain general resource URI, with no GUID
                        // query string.
                        string destination = conversation.GetResourceUri(ResourceRole.General);

                        // The outside destination and carrier are saved for use after the reroute
                        // prompt.
                        conversation.SetUserData(ConversationExtraData.OutsideCallDestination, dest);
                        conversation.SetUserData(ConversationExtraData.OutsideCallCarrier, dialCarrier);

                        if (conversation.Parties.Length <= 1)
                            conversation.MakeCall(conversation.Customer, new Destination(destination, PartyRole.General, "reroutemessage"));
                        else
                            conversation.Reconnect(conversation.Customer, new Destination(destination, PartyRole.General, "reroutemessage"));
                    }

                    // The recording stops when external transfers are configured to stop it.
                    if (m_Settings.StopRecordingOnExternalTransfer)
                        conversation.StopRecording(RecordingAuthorizationMode.ContactStop);
                }
            }
        }

        /// <summary>
        /// React on distribution info change
        /// </summary>
        /// <param name="item">Item type</param>
        /// <param name="itemId">Item id</param>
        /// <param name="propertyName">Property name</param>
        /// <param name="value">Value</param>
        private void OnDistributionInfoChanged(DispatcherItemTypes item, string itemId, string propertyName, object value)
        {
            // if some contact has any "overflow execution" scheduled, try to handle it
            object requestedOverflow = AsyncExecutionTimer.Global.Remove(String.Format("Ovf{0}", itemId));
            // Removing the entry before verifying means a scheduled overflow is handled at most
            // once through this event.
            if (requestedOverflow != null)
                VerifyOverflow(requestedOverflow);
        }

        /// <summary>
        /// Returns true when every party of the conversation is connected or ringing, and false as
        /// soon as any party is in another state. A conversation with no parties counts as
        /// stabilized.
        /// </summary>
        private bool WaitStabilized(ICtiConversation conversation)
        {
            foreach (ICtiParty itParty in conversation.Parties)
            {
                if (itParty.State != PartyState.Connected && itParty.State != PartyState.Ringing)
                    return false;
            }

            return true;
        }
    }
}
