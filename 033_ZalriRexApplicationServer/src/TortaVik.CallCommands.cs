/*
 * Carries out voice commands that arrive from the dispatcher for agents and contacts, and reports
 * dialer progress and agent dialer state back to the dispatcher as item data and triggers. Most
 * handlers take a contact's "@@LowerLevelInfo" value as a conversation id and look up the matching
 * conversation in m_Core to act on it. The consultation handler resolves a destination in a fixed
 * order: activity, then queue, then agent, then external number. The queue and agent paths put the
 * original call on hold and enqueue a new dispatcher contact. The activity and external-number
 * paths place a call directly through EvtMakeCallRequested. Recording and listen handlers read
 * their options from dispatcher item data or from the trigger parameters, and store any result
 * back on the contact.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Runtime.InteropServices;

using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Dispatcher;


using ZalriRex;
using ZalriRex.ApplicationServer;
using ZalriRex.Admin;
using System.Security.Cryptography.X509Certificates;
using System.Linq;

namespace ZalriRex.ApplicationServer
{
	public partial class TortaVik : ICtiController
	{
		/// <summary>
		/// Resolves the consultation target in this order: an activity (by id, then as an inbound
		/// voice activity), a queue (short code, then id), an agent (account, then id). Anything
		/// else is treated as a phone number, which goes through numbering rules, blacklist and
		/// carrier handling. Each path that places or enqueues a call returns right away, so at
		/// most one consultation is started per request.
		/// </summary>
		private void OnDoVoiceConsultationCall(string agentId, string destination, string activeContactId)
		{
			Admin.Carrier defaultCarrier = m_Admin.GetCarrier("defaultcarrier++++++++++++++++++");

			string conversationId = null;

			// The contact's lower-level info holds the conversation id; when no data comes back,
			// conversationId stays null.
			object[] infos = m_DispatcherClient.GetItemData(DispatcherItemTypes.Contact, activeContactId, new string[] { "@@LowerLevelInfo" });

			if (destination != null) {
				// Trims the destination and removes every inner space, so " 02 123 45 " becomes
				// "0212345" before any lookup or rule matching.
				destination = destination.Trim().Replace(" ", string.Empty);
			}

			string source = string.Empty;

			if (infos != null)
			{
				conversationId = infos[0] as string;
			}

			try
			{
				// Logging sits in an empty catch so that a logging failure cannot abort the
				// command.
				Monitoring.Log(string.Format("OnDoVoiceConsultationCall {0} {1} {2} {3}", agentId, activeContactId, destination, conversationId), "DispatcherEvt");
			}
			catch
			{
			}

			NumberingRule matchingRule = null;

			ICtiConversation conversation = m_Core.GetConversation(conversationId);

			if (conversation != null)
			{
				// The agent's own party is found by using the agent id as the party address; null
				// means the agent is not yet a party in the conversation.
				ICtiParty originalDestinationParty = conversation.GetPartyByAddress(agentId);

				if (originalDestinationParty == null)
				{
					// The call is not received by the agent yet, so it is pretty hard to make an consultation
					// call until that (the call is not connected) happens. We put the request on hold and
					// ask then for the repetition of the request.
					conversation.SetUserData(ConversationExtraData.Generic3, new object[] { agentId, destination, activeContactId });

					// Answer will be initiated when the call is connected
					OnDoRetrieve(DispatcherItemTypes.Agent, agentId, string.Empty, activeContactId);

					return;
				}

				if (originalDestinationParty != null)
				{

					// An activity is looked up by id first; if none is found, the destination is
					// tried as the key of an inbound voice activity.
					ZalriRex.Admin.IActivity destinationActivity = m_Admin.GetActivity(destination);

					if (destinationActivity == null) {
						destinationActivity = m_Admin.GetInboundActivity(destination, MediaType.Voice);
					}

					if (destinationActivity != null)
					{
						// For an activity target, the destination is built from the fixed
						// "consult" value at the agent's location, not from the dialed string.
						Destination consultDestination = InterpretDestination("consult", originalDestinationParty.Location, conversation, null);
						consultDestination.Role = PartyRole.Called;

						// When neither the consultation-recording flag nor the transfer-recording
						// flag is set, a recording id is made here: a 32-character hex GUID if the
						// activity needs recording, otherwise an empty string. It is stored under
						// "x-cr-rec" and also sent as a header. In the other case no "x-cr-rec"
						// header is sent and the property is set to empty.
						if (((m_Admin.RecordingSettings.Mode & RecordingModeFlags.RecordingStartOnConsultationMade)) == 0 && ((m_Admin.RecordingSettings.Mode & RecordingModeFlags.TransferForMoreExtensiveRecording)) == 0)
						{
							string recordingId = m_Admin.RecordingNeeded(destinationActivity.Id)?Guid.NewGuid().ToString("N"):string.Empty;

							conversation.Properties.Add("x-cr-rec", recordingId);

							consultDestination.RawValue = IncludeHeaders(
								consultDestination.RawValue, m_Settings.AgentSpecialHeader,
								string.Format("x-cr-ani={0}", conversation.Customer.ShortANI),
								string.Format("x-cr-rec={0}", recordingId),
                                string.Format("x-cr-acc={0}", m_Settings.ServerId),
								string.Format("x-cr-act={0}", destinationActivity.Id),
								string.Format("x-cr-con={0}", conversation.GetUserData(ConversationExtraData.ReferenceId))
								);
						}
						else
						{
							consultDestination.RawValue = IncludeHeaders(
								consultDestination.RawValue, m_Settings.AgentSpecialHeader,
								string.Format("x-cr-ani={0}", conversation.Customer.ShortANI),
                                string.Format("x-cr-acc={0}", m_Settings.ServerId),
								string.Format("x-cr-act={0}", destinationActivity.Id),
								string.Format("x-cr-con={0}", conversation.GetUserData(ConversationExtraData.ReferenceId))
								);

							conversation.Properties.Add("x-cr-rec", string.Empty);
						}

						// The consultation leg is not auto-answered at the called side.
						consultDestination.AutoAnswer = false;

						// The call is placed with the agent's party as the originating party; the
						// return that follows skips the queue, agent and number lookups.
						EvtMakeCallRequested(conversation, originalDestinationParty, consultDestination);

						return;
					}

					
					// A queue is looked up by short code first, then by queue id.
					ZalriRex.Admin.Queue queue = m_Admin.GetQueueByShortCode(destination);

					if (queue == null)
					{
						queue = m_Admin.GetQueue(destination);
					}

					if (queue != null)
					{
						// Put original contact on hold first
						OnDoHold(DispatcherItemTypes.Agent, agentId, null, conversation.GetUserData(ConversationExtraData.ReferenceId) as string);

						// The consultation gets its own contact id, kept in Generic1 so the
						// original conversation can be linked to the consultation contact.
						string consultContactId = StatPhoneGetContactId();

						conversation.SetUserData(ConversationExtraData.Generic1, consultContactId);

						m_DispatcherClient.AddItem(DispatcherItemTypes.Contact, consultContactId);
						// The key and value arrays line up by position. "@@LowerLevelInfo" points
						// at the same conversation as the original contact, and
						// "@@ConsultationRequestor" records the requesting agent. AddItem and
						// SetItemData come before the "@@Enqueue" trigger, so the item exists and
						// carries its queue when it is enqueued.
						m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, consultContactId,
							new string[] { "@@Queue", "@@Media", "@@LowerLevelInfo", "@@ConsultationRequestor", "@@AgentConnectionTimeout" },
							new object[] { queue.Id, MediaType.Voice, conversationId, agentId, m_Settings.AgentConnectionTimeout });

						m_DispatcherClient.TriggerItem(DispatcherItemTypes.Contact, consultContactId, "@@Enqueue", null);

						string recordingId = string.Empty;
						
						try
						{
							// If "x-cr-rec" is missing or cannot be read, the recording id stays
							// empty.
							recordingId = conversation.Properties["x-cr-rec"];
						}
						catch
						{
						}

						try
						{
							// Statistics errors are swallowed, so a failure here does not affect
							// the consultation that is already enqueued.
							StatTempConsultStarted(conversation.GetUserData(ConversationExtraData.ReferenceId) as string, queue.Id, conversation.Agent.Address, recordingId, true);
						}
						catch
						{
						}

						return;
					}

					// An agent is looked up by account first, then by agent id.
					ZalriRex.Admin.Agent searchAgent = m_Admin.GetAgentByAccount(destination);

					if (searchAgent == null)
					{
						searchAgent = m_Admin.GetAgent(destination);
					}


					// No agent matches the raw destination, so it is handled as a number. The
					// caller identification is worked out from the agent party's URI and the
					// conversation's activity, and it becomes the source for rule matching.
					if (searchAgent == null)
					{
						source = GetCallerIdentification(m_Core.UriByAssociationId(originalDestinationParty.Address), originalDestinationParty.Address, true, conversation.GetUserData(ConversationExtraData.ActivityInfo) as ZalriRex.Admin.IActivity, null);

						ZalriRex.Admin.Agent agent = m_Admin.GetAgent(agentId);

						if (!string.IsNullOrEmpty(originalDestinationParty.Location))
						{
							// A numbering rule is looked up only when the agent party has a
							// location; without one, matchingRule stays null and no restriction or
							// replacement applies.
							matchingRule = m_Admin.GetMatchingNumberingRule(originalDestinationParty.Location, source, destination, NumberingCallType.Internal);
						}
						
						if (matchingRule != null)
						{
							// A disallowed destination sends a warning to the agent and returns
							// before the original call is put on hold.
							if (!matchingRule.Allowed)
							{
								if (agent != null) {
									WarningDestinationNotAllowed(agent.Id);
								}
								
								return;
							}

							// The rule's replacements rewrite the destination and the source in
							// place; later steps only see the rewritten values.
							if (!string.IsNullOrEmpty(matchingRule.DestinationReplace))
							{
								destination = matchingRule.ApplyDestinationReplacement(destination);
							}
							if (!string.IsNullOrEmpty(matchingRule.SourceReplace))
							{
								source = matchingRule.ApplySourceReplacement(source);
							}
						}

						// The blacklist is checked against the destination after any rule
						// replacement; any positive result blocks the call.
						if (CheckBlackList(activeContactId, null, destination, -1) > 0)
						{
							if (agent != null) {
								WarningDestinationNotAllowed(agent.Id);
							}

							return;
						}

						// The agent lookup is repeated with the rewritten destination, so a rule
						// that maps a number onto an agent account or id leads into the agent path
						// below.
						searchAgent = m_Admin.GetAgentByAccount(destination);

						if (searchAgent == null)
						{
							searchAgent = m_Admin.GetAgent(destination);
						}
					}

					string formattedConsultationDestination = string.Empty;

					// Mirrors the queue path, except that "@@Queue" carries the agent id, so the
					// consultation contact is enqueued for that agent.
					if (searchAgent != null)
					{
						// Put original contact on hold first
						OnDoHold(DispatcherItemTypes.Agent, agentId, null, conversation.GetUserData(ConversationExtraData.ReferenceId) as string);

						string consultContactId = StatPhoneGetContactId();

						conversation.SetUserData(ConversationExtraData.Generic1, consultContactId);

						m_DispatcherClient.AddItem(DispatcherItemTypes.Contact, consultContactId);
						m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, consultContactId,
							new string[] { "@@Queue", "@@Media", "@@LowerLevelInfo", "@@ConsultationRequestor", "@@AgentConnectionTimeout" },
							new object[] { searchAgent.Id, MediaType.Voice, conversationId, agentId, m_Settings.AgentConnectionTimeout });

						m_DispatcherClient.TriggerItem(DispatcherItemTypes.Contact, consultContactId, "@@Enqueue", null);

						string recordingId = string.Empty;
						
						try
						{
							recordingId = conversation.Properties["x-cr-rec"];
						}
						catch
						{
						}

						try
						{
							StatTempConsultStarted(conversation.GetUserData(ConversationExtraData.ReferenceId) as string, searchAgent.Id, conversation.Agent.Address, recordingId, true);
						}
						catch
						{
						}

						return;
					}


					// Set once a carrier header or extended carrier settings have been applied; it
					// stops the default-carrier fallback below from adding a second provider
					// header.
					bool headerForCarrierAdded = false;

					if (matchingRule != null)
					{
						// Take the routing aspect under consideration during generation of the header
						if (!string.IsNullOrEmpty(matchingRule.CarrierSelection))
						{
							Destination dest = null;
							string destSpecProvider = null;

							// The preferred carrier starts as the rule's CarrierSelection and is
							// replaced by the carrier's Code when that carrier exists. Its prefix
							// is prepended: for example, prefix "9" with destination "0212345"
							// gives "90212345".
							string preferedCarrierId = matchingRule.CarrierSelection;

							Admin.Carrier c = m_Admin.GetCarrier(matchingRule.CarrierSelection);

							if (c != null)
							{
								if (!string.IsNullOrEmpty(c.Prefix))
								{
									destination = c.Prefix + destination;
								}

								preferedCarrierId = c.Code;

								
							}

							// The prefixed number is interpreted for the selected carrier, and its
							// raw value is the base onto which the provider header is added.
							dest = InterpretDestination(destination, originalDestinationParty.Location, matchingRule.CarrierSelection);
							destSpecProvider = dest.RawValue;

							// When a carrier id is known and the destination needs a carrier, an
							// "x-cr-prov" header is added. HandleExtendedCarrierSettings may then
							// change the destination through ref, and when it returns true the
							// carrier is recorded as the conversation's RoutedCarrier. Otherwise
							// the destination changes only if the extended settings apply.
							if (!String.IsNullOrEmpty(preferedCarrierId) && (dest == null || dest.CarrierNeeded))
							{
								destination = IncludeHeaders(destSpecProvider, string.Format("x-cr-prov={0}", preferedCarrierId));

								if (HandleExtendedCarrierSettings(m_Admin, null, c, ref destination))
								{
									conversation.SetUserData(ConversationExtraData.RoutedCarrier, c);
								}

								headerForCarrierAdded = true;
							}
							else
							{
								if (HandleExtendedCarrierSettings(m_Admin, null, c, ref destSpecProvider))
								{
									destination = destSpecProvider;
									headerForCarrierAdded = true;

									conversation.SetUserData(ConversationExtraData.RoutedCarrier, c);
								}
							}
						}
					}

					// The fallback uses the fixed default-carrier key. Its prefix is prepended
					// only if that carrier exists, and a provider header is added only if the
					// carrier exists and the interpreted destination needs a carrier.
					if (!headerForCarrierAdded)
					{
						Admin.Carrier defCarrier = m_Admin.GetCarrier("defaultcarrier++++++++++++++++++");
						if (defCarrier != null) 
							if (!string.IsNullOrEmpty(defCarrier.Prefix))
							{
								destination = defCarrier.Prefix + destination;
							}
							
						Destination dest = InterpretDestination(destination, originalDestinationParty.Location, "defaultcarrier++++++++++++++++++");
						string destSpecProvider = dest.RawValue;

						if (defCarrier != null && (dest == null || dest.CarrierNeeded))
						{
							destination = IncludeHeaders(destSpecProvider, string.Format("x-cr-prov={0}", defCarrier.Code));
							headerForCarrierAdded = true;
						}
						
					}

					// The external path always stores a fresh 32-character GUID under "x-cr-rec"
					// before the call is interpreted.
					formattedConsultationDestination = destination;

					// Call interpretation
					conversation.Properties.Add("x-cr-rec", System.Guid.NewGuid().ToString("N"));

					// The final destination is interpreted in the conversation's context, marked
					// as the called party, and given the agent special header.
					Destination formattedDestination = InterpretDestination(formattedConsultationDestination, originalDestinationParty.Location, conversation, null);
					formattedDestination.Role = PartyRole.Called;

					formattedDestination.RawValue = IncludeHeaders(formattedDestination.RawValue, m_Settings.AgentSpecialHeader);
					
					formattedDestination.AutoAnswer = false;

					if (searchAgent != null && m_Settings.ConsultationModelIsFull) {
						formattedDestination.Address = searchAgent.Id;
					}

					// OutboundOriginatorPattern is a format string whose {0} is filled with the
					// source from the caller identification and any rule replacement; the result
					// is added as an extra header.
					if (!string.IsNullOrEmpty(m_Settings.OutboundOriginatorPattern))
					{
						formattedDestination.RawValue = IncludeHeaders(formattedDestination.RawValue, string.Format(m_Settings.OutboundOriginatorPattern, source));
					}

					EvtMakeCallRequested(conversation, originalDestinationParty, formattedDestination);
				}
			}
		}

		/// <summary>
		/// Starts a trial dial only when the agent has a known location and a URI; otherwise
		/// nothing is dispatched. An outbound activity on the contact can override the location,
		/// choose the originator and reformat the number for rule matching. The external numbering
		/// rule and the blacklist must both pass before DispatchDialerTrialDial is called with the
		/// unformatted destination.
		/// </summary>
		private void OnDoVoiceTrialCall(string agentId, string destination, string activeContactId)
		{
			if (destination != null)
			{
				destination = destination.Trim().Replace(" ", string.Empty);
			}

			var source = string.Empty;

			string locationId = null;
			string activityId = null;
			string customerId = null;

			try
			{
				Monitoring.Log(string.Format("OnDoVoiceTrialCall {0} {1} {2}", agentId, destination, activeContactId), "DispatcherEvt");
			}
			catch
			{
			}

			m_LocationAgentLookup.TryGetValue(agentId, out locationId);

			string from = m_Core.UriByAssociationId(agentId);

			Monitoring.Log(String.Format("Location:{0} From:{1}", locationId, from),"TortaVik");

			if (!string.IsNullOrEmpty(locationId) && !string.IsNullOrEmpty(from))
			{
				Agent agent = m_Admin.GetAgent(agentId);

				OutboundActivity oa = null;

				try
				{
					// Any failure while reading contact data leaves activityId and customerId
					// null, and the dial continues without an activity.
					object[] contactData = m_DispatcherClient.GetItemData(DispatcherItemTypes.Contact, activeContactId, "@@ActivityId", "@@CustomerId");

					activityId = contactData[0] as string;

					if (contactData[1] != null) {
						customerId = contactData[1] as string;	
					}
				}
				catch
				{
				}


				if (!string.IsNullOrEmpty(activityId))
				{
					oa = m_Admin.GetActivity(activityId) as OutboundActivity;
				}

				var dialedDestination = destination;

				if (oa != null)
				{
					if (oa.LocationId != null) {
						locationId = oa.LocationId;
					}

					if (!string.IsNullOrEmpty(oa.Originator))
					{
						// The originator priority is: the activity's originator (only the first
						// entry of a ";"-separated list, so "A;B" uses "A"), then the agent's
						// caller identification, then the carrier's default originator.
						source = m_Admin.GetOriginator(oa.Originator.Split(new string[] { ";" }, StringSplitOptions.None)[0], oa.CarrierId);
					}
					else if (!string.IsNullOrEmpty(agent.CallerIdentification))
					{
						source = agent.CallerIdentification;
					}
					else
					{
						ZalriRex.Admin.Carrier carrier = m_Admin.GetCarrier(oa.CarrierId);

						if (carrier != null && !string.IsNullOrEmpty(carrier.DefaultOriginator))
						{
							source = m_Admin.GetOriginator(carrier.DefaultOriginator, oa.CarrierId);
						}
					}

					// The campaign-formatted number is used only for numbering-rule matching; the
					// blacklist check and the dispatched dial both use the original destination.
					dialedDestination = HandleNumberFormat(destination, oa.CampaignId, locationId);					
				}

				

				NumberingRule matchingRule = m_Admin.GetMatchingNumberingRule(locationId, source, dialedDestination, NumberingCallType.External);

				// Only Allowed is checked here; unlike the consultation path, the rule's source
				// and destination replacements are not applied.
				if (matchingRule != null &&  !matchingRule.Allowed)
				{
					if (agent != null) {
						WarningDestinationNotAllowed(agent.Id);
					}
					
					return;
				}

				if (CheckBlackList(activeContactId, oa, destination, -1) > 0)
				{
					if (agent != null) {
						WarningDestinationNotAllowed(agent.Id);
					}

					return;
				}

				DispatchDialerTrialDial(activeContactId, destination, MediaType.Voice, agentId, null, activityId, customerId, locationId, false, source);
			}	
		}

		/// <summary>
		/// Dispatches a reconnect dial for the contact. When the agent has a location and a URI, an
		/// internal numbering rule is checked first and a disallowed rule stops the dial. When
		/// location or URI is missing, no rule is checked and the dial is still dispatched, with
		/// whatever location was found.
		/// </summary>
		private void OnDoVoiceReconnectCall(string agentId, string destination, string activeContactId)
		{
			ZalriRex.Admin.Carrier defaultCarrier = m_Admin.GetCarrier("defaultcarrier++++++++++++++++++");

			string conversationId = null;

			object[] infos = m_DispatcherClient.GetItemData(DispatcherItemTypes.Contact, activeContactId, new string[] { "@@LowerLevelInfo" });

			if (destination != null)
			{
				destination = destination.Trim().Replace(" ", string.Empty);
			}

			var originator = string.Empty;

			if (infos != null)
			{
				conversationId = infos[0] as string;
			}
			Monitoring.Log(string.Format("OnDoVoiceReconnectCall {0} {1} {2} {3}", agentId, destination, activeContactId, conversationId), "DispatcherEvt");
			NumberingRule matchingRule = null;

			try
			{
				string locationId = null;
				m_LocationAgentLookup.TryGetValue(agentId, out locationId);

				string from = m_Core.UriByAssociationId(agentId);

				Monitoring.Log(String.Format("Location:{0} From:{1}", locationId, from), "TortaVik");

				Agent agent = null;
				if (!string.IsNullOrEmpty(locationId) && !string.IsNullOrEmpty(from)) {
					agent = m_Admin.GetAgent(agentId);
					var dialedDestination = destination;
                    
					if (agent != null) {
                        // originator is always empty at this point, so the default carrier's
                        // originator is tried first whenever a default carrier exists.
                        if (string.IsNullOrEmpty(originator) && defaultCarrier != null)
                        {
                            originator = string.IsNullOrEmpty(defaultCarrier.DefaultOriginator) ? null : m_Admin.GetOriginator(defaultCarrier.DefaultOriginator, "defaultcarrier++++++++++++++++++");                                
                        }

                        // The rule is matched with the default carrier's originator as the source,
                        // which may be null or empty.
                        matchingRule = m_Admin.GetMatchingNumberingRule(locationId, originator, dialedDestination, NumberingCallType.Internal);
                    }
                    // If no rule matched, including when the agent was not found, matching is
                    // retried with the user part of the agent's URI as the source.
                    if (matchingRule == null) {
                        from = ExtractUserFromUriString(from);
                        if (!string.IsNullOrEmpty(from)) {
                            matchingRule = m_Admin.GetMatchingNumberingRule(locationId, from, dialedDestination, NumberingCallType.Internal);
                        }
                    }

					if (matchingRule != null && !matchingRule.Allowed)
					{
						if (agent != null) { 
							WarningDestinationNotAllowed(agent.Id);
						}
						return;
					}
				}
				DispatchDialerReconnectDial(activeContactId, destination, MediaType.Voice, agentId, locationId);
			}
			catch (Exception exp) { 
				// Any exception is logged and ends the command, so no reconnect dial is dispatched
				// after a failure.
				Monitoring.Log(exp);
			}
		}

		/// <summary>
		/// Only contact items are handled; the digits are the parameters as a string. When the
		/// conversation has an agent party, the digits go to the party related to it. When it has
		/// no agent party, they go to the customer.
		/// </summary>
		private void OnDoSendDtmf(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
		{
			try
			{
				if (item == DispatcherItemTypes.Contact)
				{
					string conversationId = m_DispatcherClient.GetItemData(item, itemId, "@@LowerLevelInfo") as string;

					Monitoring.Log(string.Format("OnDoSendDtmf {0} {1}", itemId, parameters), "DispatcherEvt");

					ICtiConversation conversation = m_Core.GetConversation(conversationId);

					if (conversation != null)
					{
						ICtiParty agentParty = conversation.Agent;
						ICtiParty otherParty = null;

						if (agentParty != null)
						{
							 otherParty = conversation.GetRelatedParty(agentParty);

							if (otherParty != null)
							{
								otherParty.SendDtmf(parameters as string);
							}
						}
						
						else if (conversation.Customer != null)
						{
							conversation.Customer.SendDtmf(parameters as string);
						}
					}
				}
			}
			catch (Exception exp)
			{
				Monitoring.Log(exp.ToString(), "TortaVik", MonitoringLevel.Error);
			}

		}


		/// <summary>
		/// With DropConnectionOnPause enabled, the conversation bound to the agent is killed only
		/// when it has no parties left, so a conversation that still has parties is left running.
		/// </summary>
		private void OnVoiceConnectionNotNeeded(DispatcherItemTypes item, string itemId, string propertyName, object value)
		{


			if (m_Settings.DropConnectionOnPause && item == DispatcherItemTypes.Agent)
			{
				ICtiConversation conv = m_Core.GetConversationByAssociationId(itemId);

				if (conv != null && conv.Parties.Length == 0) {
					conv.Kill();
				}


			}
		}


		private void OnDoStartRecording(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
		{
			if (item == DispatcherItemTypes.Agent)
			{
				string contactId = (string)parameters;

				int recordingMode = -1;
				RecordingAuthorizationMode recordingAuthorizationMode = RecordingAuthorizationMode.None;

				Monitoring.Log(string.Format("OnDoStartRecording {0} {1}", itemId, contactId), "DispatcherEvt");

				object[] infos = m_DispatcherClient.GetItemData(DispatcherItemTypes.Contact, contactId, "@@LowerLevelInfo", "@@RecordingSequence", "@@RecordingForbidden");

				string conversationId = infos[0] as string;

				if (infos[1] != null)
				{
					recordingMode = (int)infos[1];
				}

				if (infos[2] != null)
				{
					if (infos[2] is RecordingAuthorizationMode)
					{
						recordingAuthorizationMode = (RecordingAuthorizationMode)infos[2];
					}
					else
					{
						if (infos[2] is int)
						{
							recordingAuthorizationMode = (RecordingAuthorizationMode)((int)infos[2]);
						}
						else
						{
							if (infos[2] is string)
							{
                                recordingAuthorizationMode = (RecordingAuthorizationMode)Enum.Parse(typeof(RecordingAuthorizationMode), (string)infos[2]);
							}
						}
					}
				}
			
				// Without a live conversation there is nothing to record, so the command ends and
				// no sequence is stored.
				ICtiConversation conv = m_Core.GetConversation(conversationId);
				if (conv == null)
				{
					return;
				}

				ZalriRex.Admin.IActivity act = null;

				try
				{
					act = conv.GetUserData(ConversationExtraData.ActivityInfo) as ZalriRex.Admin.IActivity;
				}
				catch
				{
				}
				
				int mode = 1;

				if (recordingMode > -1)
				{
					mode = recordingMode;
				}
				else
				{
					if (act != null)
					{
						if (m_Admin.RecordingNeeded(act.Id))
						{
							mode = 1;
						}
						else
						{
							mode = 0;
						}
					}
					else
					{
						if (m_Admin.RecordingNeeded(null))
						{
							mode = 1;
						}
						else
						{
							mode = 0;
						}
					}
				}

				int newRecordingStatus;

				// In single-file mode, the contact's one-shot
				// "@@IgnoreNextRecordingSingleFileMode" flag is passed to StartRecording. The flag
				// is reset to false once used, so it affects only this start; a missing or
				// unreadable flag counts as false.
				if ((m_Admin.RecordingSettings.Mode & RecordingModeFlags.ConsiderSingleFileRecordingMode) != 0)
				{
					
					bool ignoreSingleFileMode = false;
					try
					{	
						object ignoreSingleFileRecording = m_DispatcherClient.GetItemData(DispatcherItemTypes.Contact, contactId, "@@IgnoreNextRecordingSingleFileMode");
						
						if (ignoreSingleFileRecording != null)
						{
							ignoreSingleFileMode = (bool)ignoreSingleFileRecording;
						}
					}
					catch
					{
					}

					newRecordingStatus = conv.StartRecording(mode, recordingAuthorizationMode, m_Admin.RecordingSettings, ignoreSingleFileMode);

					if (ignoreSingleFileMode)
					{ 
						m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, contactId, "@@IgnoreNextRecordingSingleFileMode", false);
					}
				}
				else
				{
					newRecordingStatus = conv.StartRecording(mode, recordingAuthorizationMode, m_Admin.RecordingSettings, false);
				}

				// Only a non-negative result is stored; the next start on this contact reads it
				// back as its mode.
				if (newRecordingStatus >= 0)
				{
					m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, contactId, "@@RecordingSequence", newRecordingStatus);
				}
			}
		}

		/// <summary>
		/// The contact id comes from the parameters for agent items and from the item id for
		/// contact items; other item types do nothing. The authorization mode is parsed the same
		/// way as on start.
		/// </summary>
		private void OnDoStopRecording(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
		{
			string contactId = null;

			if (item == DispatcherItemTypes.Agent)
			{
				contactId = (string)parameters;
			}

			if (item == DispatcherItemTypes.Contact)
			{
				contactId = itemId;
			}

			if (contactId != null)
			{
				Monitoring.Log(string.Format("OnDoStopRecording {0} {1}", itemId, contactId), "DispatcherEvt");
				object[] infos = m_DispatcherClient.GetItemData(DispatcherItemTypes.Contact, contactId, "@@LowerLevelInfo", "@@RecordingSequence", "@@RecordingForbidden");
				ICtiConversation conv = m_Core.GetConversation(infos[0] as string);

				RecordingAuthorizationMode recordingAuthorizationMode = RecordingAuthorizationMode.None;

				if (infos[2] != null)
				{
					if (infos[2] is RecordingAuthorizationMode)
					{
						recordingAuthorizationMode = (RecordingAuthorizationMode)infos[2];
					}
					else
					{
						if (infos[2] is int)
						{
							recordingAuthorizationMode = (RecordingAuthorizationMode)((int)infos[2]);
						}
						else
						{
							if (infos[2] is string)
							{
                                recordingAuthorizationMode = (RecordingAuthorizationMode)Enum.Parse(typeof(RecordingAuthorizationMode), (string)infos[2]);
							}
						}
					}
				}

				if (conv != null)
				{
					conv.StopRecording(recordingAuthorizationMode);
				}
			}
		}



		/// <summary>
		/// The parameters are an array of contact id, activation flag and "resourceId/path". When
		/// activating, the text is split on '/': for example, "R1/a.wav" gives resource "R1" and
		/// path "a.wav", which is played through that resource's recording player. A value with no
		/// '/' throws when the path is read, and the exception is caught and logged. When
		/// deactivating, the agent's active listen conversation is cleared only if it has no
		/// customer, so a customer call is left alone.
		/// </summary>
		private void OnDoRecordingListen(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
		{
			if (item == DispatcherItemTypes.Agent)
			{
				object[] infos = parameters as object[];

				string contactId = infos[0] as string;
				bool activated = (bool)infos[1];
				string RecordingRootsAndPath = infos[2] as string;

				Monitoring.Log(string.Format("OnDoRecordingListen {0} {1} {2}", itemId, contactId, activated), "DispatcherEvt");

				if (RecordingRootsAndPath != null)
				{
					if (activated)
					{
						try
						{
							string[] tmp =
							RecordingRootsAndPath.Split(new char[] { '/' });
							
							//First item is the resource id. 
							if (!string.IsNullOrEmpty(tmp[0]))
							{
								var resource = m_Admin.GetResource(tmp[0]);

								if (resource!=null) { 

								string resourceRoot = resource.RecordingPlayer;

								ListenRecording(itemId, tmp[1], resourceRoot);
                                }
                                else
                            {

									Monitoring.Log(string.Format("Could not retrive resource with id {0}",tmp[0]), "TortaVik");
								}
							}
							else
							{
								Monitoring.Log(string.Format("No resource id found in {0}", RecordingRootsAndPath), "TortaVik");
							}

						}
						catch (Exception exp)
						{
							Monitoring.Log(exp, "TortaVik");
						}

					}
					else
					{
						string listenConv = m_DispatcherClient.GetItemData(item, itemId, "@@ActiveRecordingListenConversation") as string;

						if (!string.IsNullOrEmpty(listenConv))
						{
							ICtiConversation conv = m_Core.GetConversation(listenConv);

							if (conv != null && conv.Customer == null)
							{
								conv.Clear();
							}
						}
					}
				}
				else
				{
					Monitoring.Log(string.Format("No recording is specified while  requesting recording listen"), "TortaVik");
				}
			}
		}

		private void OnDoVoicemailListen(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
		{
			if (item == DispatcherItemTypes.Agent)
			{
				object[] infos = parameters as object[];

				string contactId = infos[0] as string;
				bool activated = (bool)infos[1];
				string RecordingRootsAndPath = infos[2] as string;

				Monitoring.Log(string.Format("OnDoVoicemailListen {0} {1} {2}", itemId, contactId, activated), "DispatcherEvt");
				
				if (RecordingRootsAndPath != null)
				{
					if (activated)
					{
						try
						{
							string[] tmp =
							RecordingRootsAndPath.Split(new char[] { '/' });
							
							//First item is the resource id. 
							if (!string.IsNullOrEmpty(tmp[0]))
							{
								var resource = m_Admin.GetResource(tmp[0]);

								if (resource!=null) { 

								string resourceRoot = resource.RecordingPlayer;

								ListenRecording(itemId, tmp[1], resourceRoot);
                                }
                                else
                            {

									Monitoring.Log(string.Format("Could not retrive resource with id {0}",tmp[0]), "TortaVik");
								}
							}
							else
							{
								Monitoring.Log(string.Format("No resource id found in {0}", RecordingRootsAndPath), "TortaVik");
							}

						}
						catch (Exception exp)
						{
							Monitoring.Log(exp, "TortaVik");
						}

					}
					else
					{
						string listenConv = m_DispatcherClient.GetItemData(item, itemId, "@@ActiveRecordingListenConversation") as string;

						if (!string.IsNullOrEmpty(listenConv))
						{
							ICtiConversation conv = m_Core.GetConversation(listenConv);

							if (conv != null && conv.Customer == null)
							{
								conv.Clear();
							}
						}
					}
				}
				else
				{
					if (string.IsNullOrEmpty(contactId))
					{
						Monitoring.Log("ContactId not specified while handling OnDoVoicemailListen!", "TortaVik");
					}
					else
					{
						if (activated)
						{

							try
							{
								object[] voicemailInfos = m_DispatcherClient.GetItemData(DispatcherItemTypes.Contact, contactId, "@@Voicemail", "@@VoicemailResource");
								// The first value is the voicemail path and the second is the
								// resource id that supplies the recording player.
								string resourceId = voicemailInfos[1] as string;
                                
								if (!string.IsNullOrEmpty(resourceId))
								{
									ZalriRex.Admin.Resource resource = m_Admin.GetResource(resourceId);

									if (resource != null)
									{
										string recordingRoot = resource.RecordingPlayer;

										ListenRecording(itemId, voicemailInfos[0] as string, recordingRoot);
									}
									else
									{
										Monitoring.Log(string.Format("Could not retrive resource with id {0}", resourceId), "TortaVik");
									}
								}
								else
								{
									Monitoring.Log(string.Format("@@VoicemailResource is not  available on the dispatcher for contact {0}", contactId), "TortaVik");
								}
							}
							catch (Exception exp)
							{
								Monitoring.Log(exp, "TortaVik");
							}

						}
						else
						{
							string listenConv = m_DispatcherClient.GetItemData(item, itemId, "@@ActiveRecordingListenConversation") as string;

							if (!string.IsNullOrEmpty(listenConv))
							{
								ICtiConversation conv = m_Core.GetConversation(listenConv);

								if (conv != null && conv.Customer == null)
								{
									conv.Clear();
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The parameters are an array of contact id and activation flag. Activation plays the
		/// contact's last conversation recording and logs any failure. Deactivation clears the
		/// agent's listen conversation, but only when it has no customer.
		/// </summary>
		private void OnDoDoLastConversationListen(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
		{

			if (item == DispatcherItemTypes.Agent)
			{
				object[] infos = parameters as object[];

				string contactId = infos[0] as string;
				bool activated = (bool)infos[1];

				Monitoring.Log(string.Format("OnDoDoLastConversationListen {0} {1} {2}", itemId, contactId, activated), "DispatcherEvt");

				if (activated)
				{
					try
					{
						ListenLastConversationRecording(itemId, contactId);

					}
					catch (Exception exp)
					{
						Monitoring.Log(exp, "TortaVik");
					}


				}
				else
				{
					string listenConv = m_DispatcherClient.GetItemData(item, itemId, "@@ActiveRecordingListenConversation") as string;

					if (!string.IsNullOrEmpty(listenConv))
					{
						ICtiConversation conv = m_Core.GetConversation(listenConv);

						if (conv != null && conv.Customer == null)
						{
							conv.Clear();
						}
					}
				}
			}

		}

		private void DispatchDialerSetCallProgress(string dialId, DialingState state, DialDisconnectionReason reason, string relatedAgent = null)
		{
			if (String.IsNullOrEmpty(dialId))
			{
				return;
			}

			try
			{
				m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, dialId, "@@DialState", state.ToString());

				if (state == DialingState.Finish)
				{
					m_DispatcherClient.SetItemData(DispatcherItemTypes.Contact, dialId, "@@DisconnectReason", reason.ToString());
				}
				Monitoring.Log(string.Format("DialingProgress {0} {1} {2}", dialId, state.ToString(), reason.ToString()), "DispatcherCmd");

				
				m_DispatcherClient.TriggerItem(DispatcherItemTypes.Contact, dialId, "@@DialingProgress", new string[] { state.ToString(), reason.ToString(), relatedAgent });
			}
			catch (Exception exp)
			{
				Monitoring.Log(exp, "TortaVik");
			}
		}

		private void DispatchDialerSetAgentOnline(string agentId, ZalriRex.Admin.IActivity act)
		{
			try
			{
				Monitoring.Log(string.Format("DialerAgentOnline {0} {1}", agentId, act == null ? string.Empty : act.Id), "DispatcherCmd");
				m_DispatcherClient.TriggerItem(DispatcherItemTypes.Agent, agentId, "@@DialerAgentOnline", act == null ? string.Empty : act.Id);
			}
			catch (Exception exp)
			{
				Monitoring.Log(exp, "TortaVik");
			}
		}

		private void DispatchDialerSetAgentWrapup(string agentId)
		{
			try
			{
				Monitoring.Log(string.Format("DialerAgentWrapup {0}", agentId), "DispatcherCmd");
				m_DispatcherClient.TriggerItem(DispatcherItemTypes.Agent, agentId, "@@DialerAgentWrapup", null);
			}
			catch (Exception exp)
			{
				Monitoring.Log(exp, "TortaVik");
			}
		}
	}
}
