/*
 * Handles voice call-control events for TortaVik: transfer requests, presence subscription checks,
 * allowed-action updates, DTMF routing and contact property updates. TransferRequested tries to
 * match the destination string to an agent, a queue or an inbound activity, and does the lookup a
 * second time after a numbering rule has rewritten the destination and the blacklist has been
 * checked. An internal match transfers through InternalEvtTransferRequested and enqueues the
 * contact with the dispatcher. Any other destination becomes an external destination with carrier
 * and caller-id headers, sent as a delayed transfer request. The methods share state through
 * conversation user data, the conversation Properties collection and m_AgentsWaitingForNext.
 */
namespace ZalriRex.ApplicationServer
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Admin;
	using ZalriRex.ApplicationServer.Diagnostics;
	using ZalriRex.Dispatcher;
	using ZalriRex.Tools;
	using ZalriRex.Tools.Collections;

	public partial class TortaVik : ICtiController
	{
		#region Call Control Events Handling
		/// <summary>
		/// Lookup precedence is agent, then queue, then inbound activity, then an extension mapped
		/// to an agent, then an outside number. Returns false only when a numbering rule forbids
		/// the destination or the blacklist matches it. When requestor or destination is null
		/// nothing is done, yet the method still returns true.
		/// </summary>
		internal bool TransferRequested(
			ICtiConversation conversation,
			ICtiParty requestor,
			string destination,
			bool agentRequest)
		{
			// Stays false until an internal transfer is issued; the catch block below uses it to
			// decide whether to stop or fall through to the outside-number path.
			bool result = false;
			Monitoring.Log(
				String.Format("Transfer requested to {0} in conversation {1}", destination, conversation.Id),
				"TortaVik");
			// The x-cr-rec property is removed before any check runs, so it is gone even when the
			// transfer is rejected later.
			conversation.Properties.Remove("x-cr-rec");
			string contactId = conversation.GetUserData(ConversationExtraData.ContactId) as string;
			Destination forwardDestination = null;

			// Stored before validation, so the flag is set even on transfers that end up refused.
			conversation.SetUserData(ConversationExtraData.AgentRequest, agentRequest);

			if (requestor != null && destination != null)
			{
				NumberingRule rule = null;
				Agent agentRequestor = m_Admin.GetAgent(requestor.Address);
				// The forward statistic starts before the destination is checked, so a rejected
				// transfer still opens a stat entry.
				StatTempForwardStart(contactId, destination, requestor.Address);

				// Agents are looked up by account first and then by id. Queues are looked up by
				// short code and then by id. The activity lookup casts with as, so a non-inbound
				// activity counts as no match.
				Agent agent = m_Admin.GetAgentByAccount(destination);
				if (agent == null)
				{
					agent = m_Admin.GetAgent(destination);
				}

				Queue queue = m_Admin.GetQueueByShortCode(destination);
				if (queue == null)
				{
					queue = m_Admin.GetQueue(destination);
				}

				InboundActivity dnis =
					m_Admin.GetInboundActivity(destination, MediaType.Voice, null);
				if (dnis == null)
				{
					dnis = m_Admin.GetActivity(destination) as InboundActivity;
				}

				// Numbering rules apply only to destinations that match nothing internal, and only
				// when the requestor has a Location. The rule keyed by the agent's account wins
				// over the one keyed by the requestor's ShortDNIS. The chosen rule is kept for
				// source replacement and carrier selection further down.
				if (agent == null && queue == null && dnis == null)
				{
					if (!String.IsNullOrEmpty(requestor.Location))
					{
						if (agentRequestor != null)
						{
							rule = m_Admin.GetMatchingNumberingRule(
								requestor.Location,
								agentRequestor.Account,
								destination,
								NumberingCallType.Outbound);
						}

						if (rule == null)
						{
							rule = m_Admin.GetMatchingNumberingRule(
								requestor.Location, requestor.ShortDNIS, destination, NumberingCallType.Outbound);
						}
					}

					if (rule != null)
					{
						// A disallowed rule rejects the transfer. The agent is warned only when
						// the requestor resolves to a known agent.
						if (rule.Allowed == false)
						{
							if (agentRequestor != null)
							{
								WarningDestinationNotAllowed(agentRequestor.Id);
							}

							return false;
						}

						if (!String.IsNullOrEmpty(rule.DestinationReplace))
						{
							// The rewritten destination is what the second round of internal
							// lookups and the external path both use.
							destination = rule.ApplyDestinationReplacement(destination);
						}
					}

					// A positive blacklist count rejects the transfer. This check runs only on
					// destinations that did not match internally at first.
					if (CheckBlackList(contactId, null, destination, -1) > 0)
					{
						if (agentRequestor != null)
						{
							WarningDestinationNotAllowed(agentRequestor.Id);
						}

						return false;
					}

					// The lookups run again because the rule may have rewritten an outside number
					// into an internal code. For example, a rewritten "5001" that is an agent
					// account sends the call down the agent branch.
					agent = m_Admin.GetAgentByAccount(destination);
					if (agent == null)
					{
						agent = m_Admin.GetAgent(destination);
					}

					queue = m_Admin.GetQueueByShortCode(destination);
					if (queue == null)
					{
						queue = m_Admin.GetQueue(destination);
					}

					dnis = m_Admin.GetInboundActivity(destination, MediaType.Voice, null);
					if (dnis == null)
					{
						dnis = m_Admin.GetActivity(destination) as InboundActivity;
					}
				}

				// An exception in the agent, queue or activity branches is logged and not
				// rethrown. Unless an internal transfer was already issued, control then falls
				// through to the outside-number path with the destination as it stands.
				try
				{
					if (agent != null)
					{
						// A pending RequestedSkillTag makes the agent and queue branches return
						// false without transferring anything.
						if (conversation.GetUserData(ConversationExtraData.RequestedSkillTag) != null)
						{
							return result;
						}

						// With a positive overflow setting, the requestor's address and the
						// @@MaxWaitOverflow value are recorded on the conversation.
						if (m_Settings.AgentQueuesMaxWaitOverflow > 0)
						{
							conversation.SetUserData(ConversationExtraData.RequestorAddress, requestor.Address);
							conversation.Properties.Add(
								"@@MaxWaitOverflow", m_Settings.AgentQueuesMaxWaitOverflow.ToString());
						}

						// The transfer target is the conversation's InRouterality resource URI;
						// the agent id only travels in the CRIVRqueue property and the
						// blind-transfer user data.
						conversation.Properties.Add("CRIVRqueue", agent.Id);
						conversation.SetUserData(ConversationExtraData.BlindTransferDestination, agent.Id);
						forwardDestination = VerifyDestination(
							conversation,
							new Destination(
								conversation.GetResourceUri(ResourceRole.InRouterality),
								PartyRole.DestinationSecondary,
								string.Empty));
						conversation.SetUserData(ConversationExtraData.BlindTransferParameters, agent.Id);
						Monitoring.Log(
							String.Format("Adding InternalTransfer {0}", agent.Id), "TortaVik");
						// Queue settings are filled in from the conversation's activity data
						// before the transfer is issued.
						EnsureQueueSettingsDefined(
							conversation, conversation.GetUserData(ConversationExtraData.ActivityData) as IActivity);
						// InternalEvtTransferRequested returns true in every case, so from here on
						// result is true and a later exception will not fall through to the
						// external path.
						result = InternalEvtTransferRequested(conversation, requestor, forwardDestination);

						// The dispatcher's @@LowerLevelInfo item for the contact supplies the
						// conversation id passed to the enqueue call.
						string conversationId =
							m_DispatcherClient.GetItemData(
								DispatcherItemTypes.Contact,
								contactId,
								"@@LowerLevelInfo") as string;
						Monitoring.Log(String.Format("Got conversationId {0}", conversationId), "TortaVik");

						// Remove followed by Add leaves the key present with an empty value, so
						// the enqueued properties reset skills and languages rather than omit
						// them.
						if (m_Settings.ResetSkillsOnQueueForward)
						{
							conversation.Properties.Remove("CRIVRskills");
							conversation.Properties.Add("CRIVRskills", string.Empty);
						}

						if (m_Settings.ResetLanguagesOnQueueForward)
						{
							conversation.Properties.Remove("CRIVRlan");
							conversation.Properties.Add("CRIVRlan", string.Empty);
						}

						// Enqueues with a NameValueCollection snapshot of the properties taken
						// after the resets above.
						DispatchACDContactEnqueue(
							contactId, conversationId, conversation.Properties.ToNameValueCollection());

						return result;
					}

					if (queue != null)
					{
						if (conversation.GetUserData(ConversationExtraData.RequestedSkillTag) != null)
						{
							return result;
						}

						conversation.Properties.Add("CRIVRqueue", queue.Id);
						conversation.SetUserData(ConversationExtraData.BlindTransferDestination, queue.Id);
						// A queue with a WaitResource sends the caller there. A queue without one
						// uses the router resource, as the agent branch does.
						if (!String.IsNullOrEmpty(queue.WaitResource))
						{
							forwardDestination = VerifyDestination(
								conversation,
								new Destination(
									queue.WaitResource,
									PartyRole.DestinationSecondary,
									string.Empty));
						}
						else
						{
							forwardDestination = VerifyDestination(
								conversation,
								new Destination(
									conversation.GetResourceUri(ResourceRole.InRouterality),
									PartyRole.DestinationSecondary,
									string.Empty));
						}
						conversation.SetUserData(ConversationExtraData.BlindTransferParameters, queue.Id);
						Monitoring.Log(
							String.Format("Adding InternalTransfer {0}", queue.Id), "TortaVik");
						EnsureQueueSettingsDefined(
							conversation, conversation.GetUserData(ConversationExtraData.ActivityData) as IActivity);
						result = InternalEvtTransferRequested(conversation, requestor, forwardDestination);

						string conversationId =
							m_DispatcherClient.GetItemData(
								DispatcherItemTypes.Contact,
								contactId,
								"@@LowerLevelInfo") as string;
						Monitoring.Log(String.Format("Got conversationId {0}", conversationId), "TortaVik");

						if (m_Settings.ResetSkillsOnQueueForward)
						{
							conversation.Properties.Remove("CRIVRskills");
							conversation.Properties.Add("CRIVRskills", string.Empty);
						}

						if (m_Settings.ResetLanguagesOnQueueForward)
						{
							conversation.Properties.Remove("CRIVRlan");
							conversation.Properties.Add("CRIVRlan", string.Empty);
						}

						Monitoring.Log(
							string.Format(
								"Checking overflow on contact {0}, conversation {1}", contactId, conversationId),
							"TortaVik");
						// Cancels any overflow timer pending for this contact; exceptions from the
						// removal are ignored so that the transfer goes on.
						try
						{
							AsyncExecutionTimer.Global.Remove(string.Format("Ovf{0}", contactId));
						}
						catch { }

						// Without a lower-level conversation the branch returns before it resets
						// the lower-level properties, arms the overflow timer or enqueues.
						ICtiConversation lowerLevel = m_Core.GetConversation(conversationId);
						if (lowerLevel == null)
						{
							return result;
						}

						// The lower-level conversation gets the same empty-value resets, because
						// its properties are what the enqueue below sends.
						if (m_Settings.ResetSkillsOnQueueForward)
						{
							lowerLevel.Properties.Remove("CRIVRskills");
							lowerLevel.Properties.Add("CRIVRskills", string.Empty);
						}

						if (m_Settings.ResetLanguagesOnQueueForward)
						{
							lowerLevel.Properties.Remove("CRIVRlan");
							lowerLevel.Properties.Add("CRIVRlan", string.Empty);
						}

						// The lower-level conversation is marked to ignore contact events and its
						// overflow state is reset for this queue. VerifyOverflow is then scheduled
						// under the same Ovf key removed above, so a repeated transfer replaces
						// the earlier timer.
						lowerLevel.SetUserData(ConversationExtraData.IgnoreContactEvents, true);
						ResetOverflowConditions(lowerLevel, queue.Id);
						AsyncExecutionTimer.Global.Add(
							string.Format("Ovf{0}", contactId),
							lowerLevel,
							10000,
							this.VerifyOverflow);
						// Unlike the agent branch, this enqueue sends the lower-level
						// conversation's properties and passes the extra true flag.
						DispatchACDContactEnqueue(
							contactId, conversationId, lowerLevel.Properties.ToNameValueCollection(), true);

						return result;
					}

					if (dnis != null)
					{
						// An inbound activity match only records the activity id and clears the
						// agent party with code 409; no transfer call is made and true is
						// returned.
						conversation.SetUserData(ConversationExtraData.InboundQueueActivity, dnis.Id);
						conversation.Clear(
							conversation.Agent, 409);
						return true;
					}

					if (m_Settings.MapExtToAgtForBlind)
					{
						string realDestination = destination;
						if (destination.Contains("@"))
						{
							if (!destination.StartsWith("sip:"))
							{
								realDestination = "sip:" + destination;
							}
						}
						else
						{
							string sip = m_Settings.DefaultDoNewCallSuffix;
							string[] tokens = sip.Split(
								new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
							if (tokens.Length > 0)
							{
								sip = tokens[0];
							}

							realDestination = "sip:" + destination + "@" + sip;
						}

						// The association id of that URI names the agent, if any. A hit follows
						// the agent branch, without the overflow settings or the
						// EnsureQueueSettingsDefined step.
						string assIdReal = m_Core.GetAssociationId(realDestination);

						if (!string.IsNullOrEmpty(assIdReal))
						{
							agent = m_Admin.GetAgent(assIdReal);
							if (agent != null)
							{
								conversation.Properties.Add("CRIVRqueue", agent.Id);
								conversation.SetUserData(ConversationExtraData.BlindTransferDestination, agent.Id);
								forwardDestination = VerifyDestination(
									conversation,
									new Destination(
										conversation.GetResourceUri(ResourceRole.InRouterality),
										PartyRole.DestinationSecondary,
										string.Empty));
								conversation.SetUserData(ConversationExtraData.BlindTransferParameters, agent.Id);
								Monitoring.Log(
									String.Format("Adding InternalTransfer {0}", agent.Id), "TortaVik");
								result = InternalEvtTransferRequested(
									conversation, requestor, forwardDestination);

								string conversationId =
									m_DispatcherClient.GetItemData(
										DispatcherItemTypes.Contact,
										contactId,
										"@@LowerLevelInfo") as string;
								Monitoring.Log(
									String.Format("Got conversationId {0}", conversationId), "TortaVik");

								// Here the skill and language properties are removed outright
								// rather than reset to empty values.
								if (m_Settings.ResetSkillsOnQueueForward)
								{
									conversation.Properties.Remove("CRIVRskills");
								}

								if (m_Settings.ResetLanguagesOnQueueForward)
								{
									conversation.Properties.Remove("CRIVRlan");
								}

								DispatchACDContactEnqueue(
									contactId, conversationId, conversation.Properties.ToNameValueCollection());

								return result;
							}
						}
					}
				}
				catch (Exception ex)
				{
					Monitoring.Log(ex, "TortaVik");
					// Returns only if an internal transfer was already issued; otherwise the
					// external path runs with the destination as it stands.
					if (result)
					{
						return result;
					}
				}

				// Outside-number path. selectedCarrier ends up in the delayed request; the default
				// carrier is fetched by its fixed key and is the fallback.
				Carrier selectedCarrier = null;
				Carrier defaultCarrier = m_Admin.GetCarrier("defaultcarrier++++++++++++++++++");
				// The caller id is derived from the requestor's address and the conversation's
				// activity data, and the numbering rule may rewrite it below.
				string callerId = GetCallerIdentification(
					m_Core.UriByAssociationId(requestor.Address),
					requestor.Address,
					true,
					conversation.GetUserData(ConversationExtraData.ActivityData) as IActivity,
					null);
				bool carrierAssigned = false;

				if (rule != null)
				{
					if (!string.IsNullOrEmpty(rule.SourceReplace))
					{
						callerId = rule.ApplySourceReplacement(callerId);
					}

					// When the rule names a known carrier, its prefix goes in front of the
					// destination and its Code becomes the x-cr-prov value. For example, prefix
					// "10" and "5551234" give "105551234". An unknown carrier leaves the rule's
					// raw selection text as the value.
					if (!String.IsNullOrEmpty(rule.CarrierSelection))
					{
						Destination plainDestination = null;
						string plainDestinationValue = null;
						string carrierSelection = rule.CarrierSelection;
						Carrier carrier = m_Admin.GetCarrier(rule.CarrierSelection);
						if (carrier != null)
						{
							if (!String.IsNullOrEmpty(carrier.Prefix))
							{
								destination = carrier.Prefix + destination;
							}

							carrierSelection = carrier.Code;
							selectedCarrier = carrier;
						}

						plainDestination = InterpretDestination(destination, requestor.Location, rule.CarrierSelection);
						plainDestinationValue = plainDestination.RawValue;

						if (!String.IsNullOrEmpty(carrierSelection)
							&& (plainDestination == null || plainDestination.CarrierNeeded == true))
						{
							// The x-cr-prov header is added only when the parsed destination needs
							// a carrier.
							destination = IncludeHeaders(
								plainDestinationValue, "x-cr-prov=" + carrierSelection);
							carrierAssigned = true;

							// HandleExtendedCarrierSettings may rewrite destination through ref;
							// when it returns true, the carrier is kept for cross-referencing.
							if (HandleExtendedCarrierSettings(m_Admin, null, carrier, ref destination))
							{
								conversation.SetUserData(
									ConversationExtraData.CarrierForCrossRef, carrier);
							}
						}
						else if (HandleExtendedCarrierSettings(m_Admin, null, carrier, ref plainDestinationValue))
						{
							conversation.SetUserData(
								ConversationExtraData.CarrierForCrossRef, carrier);
							destination = plainDestinationValue;
							carrierAssigned = true;
						}
					}
				}

				// Without a carrier from the rule, the default carrier's prefix is applied and its
				// code goes in the header when the destination needs a carrier.
				if (!carrierAssigned)
				{
					selectedCarrier = defaultCarrier;
					if (!string.IsNullOrEmpty(defaultCarrier.Prefix))
					{
						destination = defaultCarrier.Prefix + destination;
					}

					Destination plainDestination = InterpretDestination(
						destination, requestor.Location, "defaultcarrier++++++++++++++++++");
					string plainDestinationValue = plainDestination.RawValue;

					if (plainDestination == null || plainDestination.CarrierNeeded == true)
					{
						destination = IncludeHeaders(
							plainDestinationValue, "x-cr-prov=" + defaultCarrier.Code);
						carrierAssigned = true;
					}
				}

				// The caller id goes in through OutboundOriginatorPattern as the format argument
				// {0}, after any carrier header.
				if (!string.IsNullOrEmpty(callerId))
				{
					destination = IncludeHeaders(
						destination,
						string.Format(m_Settings.OutboundOriginatorPattern, callerId));
				}

				// The final parse adds the AgentSpecialHeader. The default carrier header is added
				// here only if no earlier step assigned a carrier.
				forwardDestination = InterpretDestination(destination, requestor.Location, null);
				forwardDestination.RawValue = IncludeHeaders(
					forwardDestination.RawValue, m_Settings.AgentSpecialHeader);
				if (forwardDestination == null || forwardDestination.CarrierNeeded == true)
				{
					if (!carrierAssigned)
					{
						forwardDestination.RawValue = IncludeHeaders(
							forwardDestination.RawValue, "x-cr-prov=" + defaultCarrier.Code);

						selectedCarrier = defaultCarrier;
					}
				}
				
				// External transfers are neither auto-answered nor internal lines. The requestor
				// address is stored only when the requestor has the agent role.
				forwardDestination.AutoAnswer = false;
				forwardDestination.ExternalLine = true;
				conversation.SetUserData(ConversationExtraData.RequestedExternalTransfer, true);

				if (requestor.IsRoleAgent && !string.IsNullOrEmpty(requestor.Address))
				{
					conversation.SetUserData(ConversationExtraData.RequestorAddress, requestor.Address);
				}

				forwardDestination.Role = PartyRole.Entrant;
				// The external transfer is queued as a delayed request together with the selected
				// carrier. The method returns true before that request runs, so an external
				// failure is not seen by the caller.
				this.EnqueueDelayedRequest(
					new DelayedInternalEvtTransferRequested(
						this, conversation, requestor, forwardDestination, selectedCarrier, null),
					true);
				return true;
			}

			return true;
		}

		/// <summary>
		/// Performs the transfer and always returns true. On success it may stop recording,
		/// dispatches a voice disconnect for the requestor, dispatches a future disconnect for each
		/// party's public sequence number, and records stats. On failure it logs and warns the
		/// conversation's agent.
		/// </summary>
		internal bool InternalEvtTransferRequested(ICtiConversation conversation, ICtiParty requestor, Destination destination)
		{
			ConversationResult transferResult = conversation.Transfer(requestor, destination);
			if (transferResult.IsSuccess)
			{
				if (m_Settings.StopRecordingOnExternalTransfer)
				{
					transferResult.Conversation.StopRecording(RecordingAuthorizationMode.Targeted);
				}

				DispatchAgentVoiceDisconnected(
					requestor.Address, conversation.GetUserData(ConversationExtraData.ContactId) as string);
				for (int index = 0; index < conversation.Parties.Length; index++)
				{
					DispatchFutureAgentVoiceDisconnected(
						requestor.Address,
						conversation.GetUserData(ConversationExtraData.ContactId) as string,
						conversation.Parties[index].PublicSequenceNumber);
				}

				StatAgentVoiceDisconnected(
					conversation.GetUserData(ConversationExtraData.ContactId) as string, requestor.Address);
			}
			else
			{
				Monitoring.Log(
					String.Format(
						"Transfer is failed ({0}) in conversation {1}",
						transferResult.Description,
						conversation.Id),
					"TortaVik");
				// The warning goes to the conversation's agent party, which need not be the
				// requestor.
				m_DispatcherClient.SetAgentWarning(
					conversation.Agent.Address, "Forward failed: incorrect destination");
			}

			return true;
		}

		public bool EvtSubscriptionRequested(string subscriptionResource, string requestor, string subscriptionEvent)
		{
			Monitoring.Log(
				String.Format("{0} requested from {1} on {2}", subscriptionResource, requestor, subscriptionEvent),
				"Subscription");
			// Only "presence" subscriptions are accepted. With an '@', the user part minus any
			// "sip:" must be an agent account; for example, "sip:alice@host" checks "alice". A
			// resource without an '@' is accepted as is.
			if (subscriptionEvent != null && subscriptionEvent.Equals("presence"))
			{
				int position = subscriptionResource.IndexOf('@');
				if (position >= 0)
				{
					string account = subscriptionResource.Substring(0, position);
					account = account.Replace("sip:", string.Empty);
					if (m_Admin.GetAgentByAccount(account) != null)
					{
						return true;
					}

					return false;
				}

				return true;
			}

			return false;
		}

		private void CheckAllowedVoiceActions(ICtiConversation conversation)
		{
			// Sends the contact the action set that fits the agent party's state. Nothing is sent
			// when there is no contact id, no agent party, or the agent party is released.
			if (conversation != null)
			{
				string contactId = conversation.GetUserData(ConversationExtraData.ContactId) as string;
				if (string.IsNullOrEmpty(contactId))
				{
					return;
				}

				ICtiParty limitAffected = null;
				ICtiParty cti = conversation.Agent;

				limitAffected = cti;
				if (cti != null && limitAffected.State != PartyState.Released)
				{
					// More than two active parties adds Join and DualTransfer to the set. When the
					// agent holds everyone, Retrieve replaces Hold, Transfer and Consult.
					if (conversation.ActiveParties > 2)
					{
						if (conversation.IsHoldingEveryone(limitAffected))
						{
							DispatchContactVoiceAllowedActions(
								contactId,
								VoiceAllowedActions.Retrieve
								| VoiceAllowedActions.Join
								| VoiceAllowedActions.DualTransfer
								| VoiceAllowedActions.Release);
						}
						else
						{
							DispatchContactVoiceAllowedActions(
								contactId,
								VoiceAllowedActions.Hold
								| VoiceAllowedActions.Transfer
								| VoiceAllowedActions.Join
								| VoiceAllowedActions.Consult
								| VoiceAllowedActions.DualTransfer
								| VoiceAllowedActions.Release);
						}
					}
					else
					{
						if (conversation.IsHoldingEveryone(limitAffected))
						{
							DispatchContactVoiceAllowedActions(
								contactId,
								VoiceAllowedActions.Retrieve | VoiceAllowedActions.Release);
						}
						else
						{
							DispatchContactVoiceAllowedActions(
								contactId,
								VoiceAllowedActions.Hold
								| VoiceAllowedActions.Transfer
								| VoiceAllowedActions.Consult
								| VoiceAllowedActions.Release);
						}
					}
				}
			}
		}

		/// <summary>
		///     Called when a DTMF is detected during a call
		/// </summary>
		/// <param name="conversation">ICtiConversation object associated to the conversation between agent and caller</param>
		/// <param name="party">The party the DTMF was received from</param>
		/// <param name="dtmf">Must be only one caracter (eg: "#")</param>
		public void EvtDtmfReceived(ICtiConversation conversation, ICtiParty party, string dtmf)
		{
			// Three modes: a monitoring conversation (MonitoringCustomerAddress set) treats digits
			// as monitor commands; otherwise digits are either broadcast or relayed to the related
			// party only.
			string monitoringPartyAddress = null;
			if ((monitoringPartyAddress =
				conversation.GetUserData(ConversationExtraData.MonitoringCustomerAddress) as string) != null)
			{
				// A digit from a party other than the stored monitoring address makes sure that
				// party is associated as the monitoring agent.
				if (!string.IsNullOrEmpty(monitoringPartyAddress) &&
					!monitoringPartyAddress.Equals(party.Address))
				{
					Monitoring.Log(
						string.Format(
							"Ensuring associationid for agent: party ({0} {1}) -> {2}",
							party.ANI,
							party.Address,
							monitoringPartyAddress),
						"ListenIVR2");
					m_Core.EnsureAgent(party, monitoringPartyAddress, null);
				}

				// Commands match by prefix with StartsWith. Next and previous take the agent off
				// the wait list and start a new listen from the stored timestamp, or from
				// DateTime.MinValue when none is stored, with true meaning next.
				if (dtmf.StartsWith(m_Settings.MonitorNext) || dtmf.StartsWith(m_Settings.MonitorPrevious))
				{
					if (m_AgentsWaitingForNext.ContainsKey(monitoringPartyAddress))
					{
						m_AgentsWaitingForNext.Remove(monitoringPartyAddress);
					}

					object latestStartDate = conversation.GetUserData(ConversationExtraData.TimeStamp);
					object monitoringPartyAddressData =
						conversation.GetUserData(ConversationExtraData.MonitoringCustomerAddress);
					SortedList<ConversationExtraData, object> userData = new SortedList<ConversationExtraData, object>();
					userData.Add(ConversationExtraData.MonitoringCustomerAddress, monitoringPartyAddressData);

					this.ListenRequested(
						monitoringPartyAddress,
						latestStartDate == null ? DateTime.MinValue : (DateTime)latestStartDate,
						userData, 
						dtmf.StartsWith(m_Settings.MonitorNext));
				}
				else if (dtmf.StartsWith(m_Settings.MonitorWarn)
					&& conversation.GetUserData(ConversationExtraData.WhisperOtherConversationId) != null)
				{
					ICtiConversation affected =
						m_Core.GetConversation(
							conversation.GetUserData(ConversationExtraData.WhisperOtherConversationId) as string);

					if (affected != null)
					{
						m_DispatcherClient.TriggerItem(
							DispatcherItemTypes.Agent,
							monitoringPartyAddress,
							"@@MonitorWarn",
							affected.GetUserData(ConversationExtraData.ContactId));

						Monitoring.Log(
							string.Format(
								"Triggering @@MonitorWarn on {0} with param {1}",
								monitoringPartyAddress,
								affected.GetUserData(ConversationExtraData.ContactId)),
							"TortaVik");
					}
				}
				else if (dtmf.StartsWith(m_Settings.MonitorWaitNext))
				{
					object monitoringPartyAddressData =
						conversation.GetUserData(ConversationExtraData.MonitoringCustomerAddress);
					SortedList<ConversationExtraData, object> userData = new SortedList<ConversationExtraData, object>();
					userData.Add(ConversationExtraData.MonitoringCustomerAddress, monitoringPartyAddressData);

					// An agent already waiting only gets its user data replaced. A new entry is
					// added only for a non-empty address.
					if (m_AgentsWaitingForNext.ContainsKey(monitoringPartyAddress))
					{
						m_AgentsWaitingForNext[monitoringPartyAddress].UserData = userData;
						return;
					}

					Monitoring.Log(
						string.Format(
							"Adding {0} in AgentsWaitingForNext collection due to DTMF 8",
							monitoringPartyAddress),
						"ListenIVR2");
					if (!string.IsNullOrEmpty(monitoringPartyAddress))
					{
						m_AgentsWaitingForNext.Add(
							monitoringPartyAddress, new AgentMonitoringHelper(userData));
					}
					else
					{
						Monitoring.Log("No effective add done due to empty value!", "ListenIVR2");
					}
				}
			}
			else if (m_Settings.BroadcastDTMFs)
			{
				// With a linked conversation, only non-agent digits are forwarded, through the
				// linked conversation's preprocessor.
				if (conversation.GetUserData(ConversationExtraData.LinkedConversation) != null)
				{
					if (!party.IsRoleAgent)
					{
						(conversation.GetUserData(ConversationExtraData.LinkedConversation) as ICtiConversation).
							Preprocessor.SendDtmf(dtmf);
					}
				}
				else
				{
					foreach (ICtiParty cti in conversation.AllParties)
					{
						if (cti != party)
						{
							// Without one, every other party gets the digit except Entrant parties
							// that have a non-null address other than "customer".
							if (cti.Role != PartyRole.Entrant || cti.Address == null || cti.Address == "customer")
							{
								cti.SendDtmf(dtmf);
							}
						}
					}
				}
			}
			else
			{
				ICtiParty destinationParty = null;
				// Default mode: the digit goes only to the party related to the sender and is
				// dropped when there is none.
				destinationParty = conversation.GetRelatedParty(party);
				if (destinationParty != null)
				{
					destinationParty.SendDtmf(dtmf);
				}
			}
		}

		/// <summary>
		///     Updates the properties of the conversation that belongs to a contact
		/// </summary>
		public void OnContactPropertiesUpdated(string contactId, Dictionary<string, string> properties)
		{
			// The conversation is found by its x-cr-con property equal to the contact id; an
			// unknown contact is ignored.
			ConversationProperties condition = new ConversationProperties();
			condition.Add("x-cr-con", contactId);

			ICtiConversation target = m_Core.GetConversation(condition);
			if (target != null)
			{
				ConversationProperties attributes = new ConversationProperties();
				foreach (KeyValuePair<string, string> pair in properties)
				{
					attributes.Add(pair.Key, pair.Value);
				}

				(target.Properties as ConversationProperties).Merge(attributes);
				// The new values are merged into the conversation's properties, and
				// EvtConversationDataChanged receives only the updated attributes, not the full
				// set.
				EvtConversationDataChanged(target, attributes);
			}
		}
		#endregion
	}
}
