/*
 * Folds one finished contact into the supervisor's running production statistics. Counters and
 * times go to the contact's campaign, to its inbound or outbound activity for voice contacts, to
 * each agent in the contact's agent history that is found in memory, and to each team of those
 * agents. AccumulateContactProduction first resolves the campaign and activity from in-memory
 * maps, then reuses those references when it spreads per-action durations across the same targets.
 * Failed lookups are written to the monitoring log and processing continues. Change notifications
 * go out per team as it is updated, per agent after its entry, and for the campaign and activity
 * once at the end.
 */
using ZalriRex;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using ZalriRex.Properties;
using ZalriRex.Supervision;
using System;
using System.Timers;
namespace ZalriRex.Statistics
{
	public partial class StateMachineSupervisor : StateMachine
	{
		/// <summary>
		/// Works in three passes over one contact. The first updates outcome counters on the
		/// campaign, the second does the same for the voice activity, and the third handles each
		/// agent-history entry for the agent, its teams and its action durations. The third pass
		/// reads the campaign, inbound and outbound locals set by the first two, so the passes
		/// cannot be reordered. Nothing guards against the same contact being passed twice; each
		/// call adds its amounts again.
		/// </summary>
		private void AccumulateContactProduction(ContactDescription contact)
		{
			// These three start as null because later steps test them even when no lookup assigned
			// them. For any contact that is not a voice contact, inbound and outbound are never
			// assigned and stay null. Their action durations then reach only the campaign, agents
			// and teams.
			CampaignDescription campaign = null;
			Inbound inbound = null;
			Outbound outbound = null;
			// The campaign is keyed by the contact's CampaignId. The block below runs only when
			// the key exists, and it still tests for null in case the map holds a null entry.
			if (this._Campaign.TryGetValue(contact.Parameters.CampaignId, out campaign))
			{
				if (contact.IsQualified)
				{
					if (campaign != null)
					{
						// A contact counts as completed only when the qualification action is
						// Handled and the system mapping is Success. Only then is the contact's
						// total time added to CompletedContactsTime.
						if (contact.ContactQualification.Action == ContactActionEnum.Handled && contact.ContactQualification.SystemMapping == ContactClass.Success)
						{
							campaign.Production.AddOneToValue(SupProduction.CompletedContacts);
							campaign.Production.AddToValue(contact.TimeTotalContact, SupProduction.CompletedContactsTime);
						}
						// QualifiedCount grows for every qualified contact, whether or not it was
						// completed. So for any target, CompletedContacts from this method never
						// exceeds QualifiedCount.
						campaign.Production.AddOneToValue(SupProduction.QualifiedCount);
						if (contact.ContactQualification.Argued)
						{
							campaign.Production.AddOneToValue(SupProduction.ArguedCount);
						}
						// The sign of Positive picks at most one bucket, and a value of zero
						// touches neither. Argued is checked separately, so one contact can count
						// as both argued and positive.
						if (contact.ContactQualification.Positive > 0)
						{
							campaign.Production.AddOneToValue(SupProduction.PositiveCount);
							campaign.Production.AddToValue(contact.ContactQualification.Positive, SupProduction.PositiveSum);
						}
						else if (contact.ContactQualification.Positive < 0)
						{
							campaign.Production.AddOneToValue(SupProduction.NegativeCount);
							// The raw negative value is passed on, so a qualification with
							// Positive = -2 sends -2 to NegativeSum, not 2.
							campaign.Production.AddToValue(contact.ContactQualification.Positive, SupProduction.NegativeSum);
						}
					}
				}
				else if (campaign != null)
				{
					// Unqualified contacts get only this counter; the completed, argued and sign
					// counters are skipped.
					campaign.Production.AddOneToValue(SupProduction.NotQualifiedCount);
				}
				if (campaign != null)
				{
					// Each connected entry in the agent history adds one. A contact passed between
					// two agents who were both connected raises AgentHandledCount by 2 for this
					// campaign.
					foreach (ContactAgentActionList current in contact.HistoryAgentList)
					{
						if (current.Connected)
						{
							campaign.Production.AddOneToValue(SupProduction.AgentHandledCount);
						}
					}
				}
			}
			else
			{
				// A missing campaign only logs an error. The activity and agent passes below still
				// run, and campaign-level action times are skipped where campaign is null.
				this.MonitoringLog(string.Format("G|Not found campaign {0} in memory for Contact {1}", contact.Parameters.CampaignId, contact.Parameters.ContactId), MonitoringLevel.Error);
			}
			// Only voice contacts look up an activity. The Email case does nothing here, and Chat
			// or any other type has no case, so both activity references stay null.
			switch (contact.Parameters.ContactType)
			{
			case MediaType.Voice:
				// Only the Inbound direction uses the inbound map. Every other direction,
				// Undefined included, falls through to the outbound lookup further down.
				if (contact.Parameters.ContactDirection == ContactDirection.Inbound)
				{
					// Activities are keyed by ActivityId, not by CampaignId. The counters that
					// follow mirror the campaign block exactly.
					if (this._Inbound.TryGetValue(contact.Parameters.ActivityId, out inbound))
					{
						if (contact.IsQualified)
						{
							if (inbound != null)
							{
								if (contact.ContactQualification.Action == ContactActionEnum.Handled && contact.ContactQualification.SystemMapping == ContactClass.Success)
								{
									inbound.Production.AddOneToValue(SupProduction.CompletedContacts);
									inbound.Production.AddToValue(contact.TimeTotalContact, SupProduction.CompletedContactsTime);
								}
								inbound.Production.AddOneToValue(SupProduction.QualifiedCount);
								if (contact.ContactQualification.Argued)
								{
									inbound.Production.AddOneToValue(SupProduction.ArguedCount);
								}
								if (contact.ContactQualification.Positive > 0)
								{
									inbound.Production.AddOneToValue(SupProduction.PositiveCount);
									inbound.Production.AddToValue(contact.ContactQualification.Positive, SupProduction.PositiveSum);
								}
								else if (contact.ContactQualification.Positive < 0)
								{
									inbound.Production.AddOneToValue(SupProduction.NegativeCount);
									inbound.Production.AddToValue(contact.ContactQualification.Positive, SupProduction.NegativeSum);
								}
							}
						}
						else if (inbound != null)
						{
							inbound.Production.AddOneToValue(SupProduction.NotQualifiedCount);
						}
						if (inbound != null)
						{
							// The same connected-entry count as for the campaign, applied to the
							// inbound activity.
							foreach (ContactAgentActionList current in contact.HistoryAgentList)
							{
								if (current.Connected)
								{
									inbound.Production.AddOneToValue(SupProduction.AgentHandledCount);
								}
							}
						}
					}
					else
					{
						this.MonitoringLog(string.Format("G|Not found Inbound {0} in memory for Contact {1}", contact.Parameters.ActivityId, contact.Parameters.ContactId), MonitoringLevel.Error);
					}
				}
				else if (this._Outbound.TryGetValue(contact.Parameters.ActivityId, out outbound))
				{
					// Outbound side of the voice branch, with the same completed, qualified,
					// argued and sign rules as for the campaign.
					if (contact.IsQualified)
					{
						if (outbound != null)
						{
							if (contact.ContactQualification.Action == ContactActionEnum.Handled && contact.ContactQualification.SystemMapping == ContactClass.Success)
							{
								outbound.Production.AddOneToValue(SupProduction.CompletedContacts);
								outbound.Production.AddToValue(contact.TimeTotalContact, SupProduction.CompletedContactsTime);
							}
							outbound.Production.AddOneToValue(SupProduction.QualifiedCount);
							if (contact.ContactQualification.Argued)
							{
								outbound.Production.AddOneToValue(SupProduction.ArguedCount);
							}
							if (contact.ContactQualification.Positive > 0)
							{
								outbound.Production.AddOneToValue(SupProduction.PositiveCount);
								outbound.Production.AddToValue(contact.ContactQualification.Positive, SupProduction.PositiveSum);
							}
							else if (contact.ContactQualification.Positive < 0)
							{
								outbound.Production.AddOneToValue(SupProduction.NegativeCount);
								outbound.Production.AddToValue(contact.ContactQualification.Positive, SupProduction.NegativeSum);
							}
						}
					}
					else if (outbound != null)
					{
						outbound.Production.AddOneToValue(SupProduction.NotQualifiedCount);
					}
					if (outbound != null)
					{
						foreach (ContactAgentActionList current in contact.HistoryAgentList)
						{
							if (current.Connected)
							{
								outbound.Production.AddOneToValue(SupProduction.AgentHandledCount);
							}
						}
					}
				}
				else
				{
					// Logged for any non-Inbound voice contact whose ActivityId is not in the
					// outbound map. The contact still reaches the agent pass with outbound null.
					this.MonitoringLog(string.Format("G|Not found Outbound {0} in memory for Contact {1}", contact.Parameters.ActivityId, contact.Parameters.ContactId), MonitoringLevel.Error);
				}
				break;
			// Email contacts have no activity statistics here, but their agents and teams are
			// still updated below.
			case MediaType.Email:
				break;
			}
			// Each history entry is handled on its own. If the same agent appears in two entries,
			// that agent and its teams get the qualification counters twice for one contact.
			for (int agentIndex = 0; agentIndex < contact.HistoryAgentList.Count; agentIndex++)
			{
				AgentDescription agentDescription;
				// Entries whose agent is not in memory are skipped entirely, including their teams
				// and action durations.
				if (this.m_AgentList.TryGetValue(contact.HistoryAgentList[agentIndex].AgentId, out agentDescription))
				{
					if (contact.IsQualified)
					{
						// Same completed rule as for the campaign, applied to the agent.
						if (contact.ContactQualification.Action == ContactActionEnum.Handled && contact.ContactQualification.SystemMapping == ContactClass.Success)
						{
							agentDescription.Production.AddOneToValue(SupProduction.CompletedContacts);
							agentDescription.Production.AddToValue(contact.TimeTotalContact, SupProduction.CompletedContactsTime);
						}
						agentDescription.Production.AddOneToValue(SupProduction.QualifiedCount);
						if (contact.ContactQualification.Argued)
						{
							agentDescription.Production.AddOneToValue(SupProduction.ArguedCount);
						}
						if (contact.ContactQualification.Positive > 0)
						{
							agentDescription.Production.AddOneToValue(SupProduction.PositiveCount);
							agentDescription.Production.AddToValue(contact.ContactQualification.Positive, SupProduction.PositiveSum);
						}
						else if (contact.ContactQualification.Positive < 0)
						{
							agentDescription.Production.AddOneToValue(SupProduction.NegativeCount);
							agentDescription.Production.AddToValue(contact.ContactQualification.Positive, SupProduction.NegativeSum);
						}
						// Teams are credited through the agent, once per team per agent entry. If
						// two agents of the same team worked the contact, that team's
						// QualifiedCount rises by 2. Team ids missing from the team map are
						// silently skipped.
						for (int teamIndex = 0; teamIndex < agentDescription.Parameters.Teams.Count; teamIndex++)
						{
							TeamDescription teamDescription;
							if (this._Team.TryGetValue(agentDescription.Parameters.Teams[teamIndex], out teamDescription))
							{
								if (contact.ContactQualification.Action == ContactActionEnum.Handled && contact.ContactQualification.SystemMapping == ContactClass.Success)
								{
									teamDescription.Production.AddOneToValue(SupProduction.CompletedContacts);
									teamDescription.Production.AddToValue(contact.TimeTotalContact, SupProduction.CompletedContactsTime);
								}
								teamDescription.Production.AddOneToValue(SupProduction.QualifiedCount);
								if (contact.ContactQualification.Argued)
								{
									teamDescription.Production.AddOneToValue(SupProduction.ArguedCount);
								}
								if (contact.ContactQualification.Positive > 0)
								{
									teamDescription.Production.AddOneToValue(SupProduction.PositiveCount);
									teamDescription.Production.AddToValue(contact.ContactQualification.Positive, SupProduction.PositiveSum);
								}
								else if (contact.ContactQualification.Positive < 0)
								{
									teamDescription.Production.AddOneToValue(SupProduction.NegativeCount);
									teamDescription.Production.AddToValue(contact.ContactQualification.Positive, SupProduction.NegativeSum);
								}
								// A notification is raised per team here and again in every later
								// block that touches the team. For example, a qualified contact,
								// one agent in two teams and one Online action produce six team
								// notifications. Listeners may therefore see intermediate totals.
								this.OnSupervisionItemChanged(new SupervisionChangeEventArgs(teamDescription.Id, SupervisionDataClass.Team, SupervisionRefreshType.Production));
							}
						}
					}
					else
					{
						// The unqualified path gives the agent and each of its teams only
						// NotQualifiedCount.
						agentDescription.Production.AddOneToValue(SupProduction.NotQualifiedCount);
						for (int teamIndex = 0; teamIndex < agentDescription.Parameters.Teams.Count; teamIndex++)
						{
							TeamDescription teamDescription;
							if (this._Team.TryGetValue(agentDescription.Parameters.Teams[teamIndex], out teamDescription))
							{
								teamDescription.Production.AddOneToValue(SupProduction.NotQualifiedCount);
								this.OnSupervisionItemChanged(new SupervisionChangeEventArgs(teamDescription.Id, SupervisionDataClass.Team, SupervisionRefreshType.Production));
							}
						}
					}
					// Handled counts and history counters apply only to entries flagged Connected.
					// Action durations below are added whether or not the entry was connected.
					if (contact.HistoryAgentList[agentIndex].Connected)
					{
						agentDescription.Production.AddOneToValue(SupProduction.AgentHandledCount);
						// The overall handled count and time grow before the media type is
						// checked. For Undefined or unknown types, ContactHandled can therefore
						// exceed the sum of the per-media counters.
						agentDescription.SupervisionHistory.ContactHandled++;
						agentDescription.SupervisionHistory.ContactHandledTime += contact.TimeTotalContact;
						switch (contact.Parameters.ContactType)
						{
						// An undefined media type is logged, but the totals just above have
						// already been incremented.
						case MediaType.Undefined:
							this.MonitoringLog(string.Format("G|Not allow count activity for contact {0}. Contact type undefined", contact.Parameters.ContactId), MonitoringLevel.Error);
							break;
						case MediaType.Voice:
							// Voice splits by direction into inbound and outbound history
							// counters; other directions are logged only.
							switch (contact.Parameters.ContactDirection)
							{
							case ContactDirection.Undefined:
								this.MonitoringLog(string.Format("G|Not allow count activity for contact {0}. Contact direction undefined", contact.Parameters.ContactId), MonitoringLevel.Error);
								break;
							case ContactDirection.Inbound:
								agentDescription.SupervisionHistory.ContactInboundHandled++;
								agentDescription.SupervisionHistory.ContactInboundHandledTime += contact.TimeTotalContact;
								break;
							case ContactDirection.Outbound:
								agentDescription.SupervisionHistory.ContactOutboundHandled++;
								agentDescription.SupervisionHistory.ContactOutboundHandledTime += contact.TimeTotalContact;
								break;
							default:
								this.MonitoringLog(string.Format("G|Not implemented analysis ContactId {0} ContactDirection {1}", contact.Parameters.ContactId, contact.Parameters.ContactDirection.ToString()), MonitoringLevel.Error);
								break;
							}
							break;
						// Email and Chat each keep their own handled count and time. This differs
						// from the activity pass, where only Voice did anything.
						case MediaType.Email:
							agentDescription.SupervisionHistory.ContactEMailHandled++;
							agentDescription.SupervisionHistory.ContactEMailHandledTime += contact.TimeTotalContact;
							break;
						case MediaType.Chat:
							agentDescription.SupervisionHistory.ContactChatHandled++;
							agentDescription.SupervisionHistory.ContactChatHandledTime += contact.TimeTotalContact;
							break;
						default:
							this.MonitoringLog(string.Format("G|Not implemented analysis ContactId {0} ContactType {1}", contact.Parameters.ContactId, contact.Parameters.ContactType.ToString()), MonitoringLevel.Error);
							break;
						}
					}
					// Walks this agent's action history for the contact, and each action's
					// Duration is routed by its type. Only Dialing, Online, OnHold and WrapUp add
					// time.
					for (int actionIndex = 0; actionIndex < contact.HistoryAgentList[agentIndex].History.Count; actionIndex++)
					{
						ContactAgentActionItem contactAgentActionItem = contact.HistoryAgentList[agentIndex].History[actionIndex];
						switch (contactAgentActionItem.Value)
						{
						case AgentContactAction.Undefined:
							this.MonitoringLog(string.Format("G|Undefined action {0} @{1} @{2}", contactAgentActionItem.Value.ToString(), agentDescription.Parameters.AgentId, contact.Parameters.ContactId), MonitoringLevel.Error);
							break;
						case AgentContactAction.Dialing:
							// Each timed action first adds its duration to the plain time bucket
							// of the agent, every team, the campaign and whichever activity was
							// found. At most one of inbound and outbound is non-null, so the
							// activity gets the time once.
							agentDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionTime);
							for (int teamIndex = 0; teamIndex < agentDescription.Parameters.Teams.Count; teamIndex++)
							{
								TeamDescription teamDescription;
								if (this._Team.TryGetValue(agentDescription.Parameters.Teams[teamIndex], out teamDescription))
								{
									teamDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionTime);
									this.OnSupervisionItemChanged(new SupervisionChangeEventArgs(teamDescription.Id, SupervisionDataClass.Team, SupervisionRefreshType.Production));
								}
							}
							if (campaign != null)
							{
								campaign.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionTime);
							}
							if (outbound != null)
							{
								outbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionTime);
							}
							if (inbound != null)
							{
								inbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionTime);
							}
							// For qualified contacts the same duration also goes to the argued
							// bucket and to at most one of the positive or negative buckets. For
							// example, a 30-unit Dialing action on an argued contact with Positive
							// = 1 adds 30 to DialingActionTime, DialingActionArgTime and
							// DialingActionPosTime. It adds nothing to DialingActionNegTime.
							if (contact.IsQualified)
							{
								if (contact.ContactQualification.Argued)
								{
									agentDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionArgTime);
								}
								if (contact.ContactQualification.Positive > 0)
								{
									agentDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionPosTime);
								}
								else if (contact.ContactQualification.Positive < 0)
								{
									agentDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionNegTime);
								}
								// Team split times follow the agent's split exactly and raise
								// another team notification each.
								for (int teamIndex = 0; teamIndex < agentDescription.Parameters.Teams.Count; teamIndex++)
								{
									TeamDescription teamDescription;
									if (this._Team.TryGetValue(agentDescription.Parameters.Teams[teamIndex], out teamDescription))
									{
										if (contact.ContactQualification.Argued)
										{
											teamDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionArgTime);
										}
										if (contact.ContactQualification.Positive > 0)
										{
											teamDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionPosTime);
										}
										else if (contact.ContactQualification.Positive < 0)
										{
											teamDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionNegTime);
										}
										this.OnSupervisionItemChanged(new SupervisionChangeEventArgs(teamDescription.Id, SupervisionDataClass.Team, SupervisionRefreshType.Production));
									}
								}
								// Campaign and activity split times are added only for targets
								// resolved in the earlier passes. A campaign missing from memory
								// simply receives none.
								if (campaign != null)
								{
									if (contact.ContactQualification.Argued)
									{
										campaign.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionArgTime);
									}
									if (contact.ContactQualification.Positive > 0)
									{
										campaign.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionPosTime);
									}
									else if (contact.ContactQualification.Positive < 0)
									{
										campaign.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionNegTime);
									}
								}
								if (outbound != null)
								{
									if (contact.ContactQualification.Argued)
									{
										outbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionArgTime);
									}
									if (contact.ContactQualification.Positive > 0)
									{
										outbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionPosTime);
									}
									else if (contact.ContactQualification.Positive < 0)
									{
										outbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionNegTime);
									}
								}
								if (inbound != null)
								{
									if (contact.ContactQualification.Argued)
									{
										inbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionArgTime);
									}
									if (contact.ContactQualification.Positive > 0)
									{
										inbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionPosTime);
									}
									else if (contact.ContactQualification.Positive < 0)
									{
										inbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.DialingActionNegTime);
									}
								}
							}
							break;
						// Online follows the Dialing pattern step for step but writes to the
						// Online time buckets.
						case AgentContactAction.Online:
							agentDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionTime);
							for (int teamIndex = 0; teamIndex < agentDescription.Parameters.Teams.Count; teamIndex++)
							{
								TeamDescription teamDescription;
								if (this._Team.TryGetValue(agentDescription.Parameters.Teams[teamIndex], out teamDescription))
								{
									teamDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionTime);
									this.OnSupervisionItemChanged(new SupervisionChangeEventArgs(teamDescription.Id, SupervisionDataClass.Team, SupervisionRefreshType.Production));
								}
							}
							if (campaign != null)
							{
								campaign.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionTime);
							}
							if (outbound != null)
							{
								outbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionTime);
							}
							if (inbound != null)
							{
								inbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionTime);
							}
							// Online split times use the same argued and sign rules; zero Positive
							// adds only the argued part, if any.
							if (contact.IsQualified)
							{
								if (contact.ContactQualification.Argued)
								{
									agentDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionArgTime);
								}
								if (contact.ContactQualification.Positive > 0)
								{
									agentDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionPosTime);
								}
								else if (contact.ContactQualification.Positive < 0)
								{
									agentDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionNegTime);
								}
								for (int teamIndex = 0; teamIndex < agentDescription.Parameters.Teams.Count; teamIndex++)
								{
									TeamDescription teamDescription;
									if (this._Team.TryGetValue(agentDescription.Parameters.Teams[teamIndex], out teamDescription))
									{
										if (contact.ContactQualification.Argued)
										{
											teamDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionArgTime);
										}
										if (contact.ContactQualification.Positive > 0)
										{
											teamDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionPosTime);
										}
										else if (contact.ContactQualification.Positive < 0)
										{
											teamDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionNegTime);
										}
										this.OnSupervisionItemChanged(new SupervisionChangeEventArgs(teamDescription.Id, SupervisionDataClass.Team, SupervisionRefreshType.Production));
									}
								}
								if (campaign != null)
								{
									if (contact.ContactQualification.Argued)
									{
										campaign.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionArgTime);
									}
									if (contact.ContactQualification.Positive > 0)
									{
										campaign.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionPosTime);
									}
									else if (contact.ContactQualification.Positive < 0)
									{
										campaign.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionNegTime);
									}
								}
								if (outbound != null)
								{
									if (contact.ContactQualification.Argued)
									{
										outbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionArgTime);
									}
									if (contact.ContactQualification.Positive > 0)
									{
										outbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionPosTime);
									}
									else if (contact.ContactQualification.Positive < 0)
									{
										outbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionNegTime);
									}
								}
								if (inbound != null)
								{
									if (contact.ContactQualification.Argued)
									{
										inbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionArgTime);
									}
									if (contact.ContactQualification.Positive > 0)
									{
										inbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionPosTime);
									}
									else if (contact.ContactQualification.Positive < 0)
									{
										inbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnlineActionNegTime);
									}
								}
							}
							break;
						// OnHold follows the same pattern into the OnHold buckets.
						case AgentContactAction.OnHold:
							agentDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionTime);
							for (int teamIndex = 0; teamIndex < agentDescription.Parameters.Teams.Count; teamIndex++)
							{
								TeamDescription teamDescription;
								if (this._Team.TryGetValue(agentDescription.Parameters.Teams[teamIndex], out teamDescription))
								{
									teamDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionTime);
									this.OnSupervisionItemChanged(new SupervisionChangeEventArgs(teamDescription.Id, SupervisionDataClass.Team, SupervisionRefreshType.Production));
								}
							}
							if (campaign != null)
							{
								campaign.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionTime);
							}
							if (outbound != null)
							{
								outbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionTime);
							}
							if (inbound != null)
							{
								inbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionTime);
							}
							// Qualified OnHold time is split the same way across agent, teams,
							// campaign and activity.
							if (contact.IsQualified)
							{
								if (contact.ContactQualification.Argued)
								{
									agentDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionArgTime);
								}
								if (contact.ContactQualification.Positive > 0)
								{
									agentDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionPosTime);
								}
								else if (contact.ContactQualification.Positive < 0)
								{
									agentDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionNegTime);
								}
								for (int teamIndex = 0; teamIndex < agentDescription.Parameters.Teams.Count; teamIndex++)
								{
									TeamDescription teamDescription;
									if (this._Team.TryGetValue(agentDescription.Parameters.Teams[teamIndex], out teamDescription))
									{
										if (contact.ContactQualification.Argued)
										{
											teamDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionArgTime);
										}
										if (contact.ContactQualification.Positive > 0)
										{
											teamDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionPosTime);
										}
										else if (contact.ContactQualification.Positive < 0)
										{
											teamDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionNegTime);
										}
										this.OnSupervisionItemChanged(new SupervisionChangeEventArgs(teamDescription.Id, SupervisionDataClass.Team, SupervisionRefreshType.Production));
									}
								}
								if (campaign != null)
								{
									if (contact.ContactQualification.Argued)
									{
										campaign.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionArgTime);
									}
									if (contact.ContactQualification.Positive > 0)
									{
										campaign.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionPosTime);
									}
									else if (contact.ContactQualification.Positive < 0)
									{
										campaign.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionNegTime);
									}
								}
								if (outbound != null)
								{
									if (contact.ContactQualification.Argued)
									{
										outbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionArgTime);
									}
									if (contact.ContactQualification.Positive > 0)
									{
										outbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionPosTime);
									}
									else if (contact.ContactQualification.Positive < 0)
									{
										outbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionNegTime);
									}
								}
								if (inbound != null)
								{
									if (contact.ContactQualification.Argued)
									{
										inbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionArgTime);
									}
									if (contact.ContactQualification.Positive > 0)
									{
										inbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionPosTime);
									}
									else if (contact.ContactQualification.Positive < 0)
									{
										inbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.OnHoldActionNegTime);
									}
								}
							}
							break;
						// WrapUp follows the same pattern into the WrapUp buckets.
						case AgentContactAction.WrapUp:
							agentDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionTime);
							for (int teamIndex = 0; teamIndex < agentDescription.Parameters.Teams.Count; teamIndex++)
							{
								TeamDescription teamDescription;
								if (this._Team.TryGetValue(agentDescription.Parameters.Teams[teamIndex], out teamDescription))
								{
									teamDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionTime);
									this.OnSupervisionItemChanged(new SupervisionChangeEventArgs(teamDescription.Id, SupervisionDataClass.Team, SupervisionRefreshType.Production));
								}
							}
							if (campaign != null)
							{
								campaign.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionTime);
							}
							if (outbound != null)
							{
								outbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionTime);
							}
							if (inbound != null)
							{
								inbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionTime);
							}
							// Qualified WrapUp time is split the same way; the order of targets
							// matches the other action types.
							if (contact.IsQualified)
							{
								if (contact.ContactQualification.Argued)
								{
									agentDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionArgTime);
								}
								if (contact.ContactQualification.Positive > 0)
								{
									agentDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionPosTime);
								}
								else if (contact.ContactQualification.Positive < 0)
								{
									agentDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionNegTime);
								}
								for (int teamIndex = 0; teamIndex < agentDescription.Parameters.Teams.Count; teamIndex++)
								{
									TeamDescription teamDescription;
									if (this._Team.TryGetValue(agentDescription.Parameters.Teams[teamIndex], out teamDescription))
									{
										if (contact.ContactQualification.Argued)
										{
											teamDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionArgTime);
										}
										if (contact.ContactQualification.Positive > 0)
										{
											teamDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionPosTime);
										}
										else if (contact.ContactQualification.Positive < 0)
										{
											teamDescription.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionNegTime);
										}
										this.OnSupervisionItemChanged(new SupervisionChangeEventArgs(teamDescription.Id, SupervisionDataClass.Team, SupervisionRefreshType.Production));
									}
								}
								if (campaign != null)
								{
									if (contact.ContactQualification.Argued)
									{
										campaign.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionArgTime);
									}
									if (contact.ContactQualification.Positive > 0)
									{
										campaign.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionPosTime);
									}
									else if (contact.ContactQualification.Positive < 0)
									{
										campaign.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionNegTime);
									}
								}
								if (outbound != null)
								{
									if (contact.ContactQualification.Argued)
									{
										outbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionArgTime);
									}
									if (contact.ContactQualification.Positive > 0)
									{
										outbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionPosTime);
									}
									else if (contact.ContactQualification.Positive < 0)
									{
										outbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionNegTime);
									}
								}
								if (inbound != null)
								{
									if (contact.ContactQualification.Argued)
									{
										inbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionArgTime);
									}
									if (contact.ContactQualification.Positive > 0)
									{
										inbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionPosTime);
									}
									else if (contact.ContactQualification.Positive < 0)
									{
										inbound.Production.AddToValue(contactAgentActionItem.Duration, SupProduction.WrapUpActionNegTime);
									}
								}
							}
							break;
						// Paused and Ringing actions are logged as errors, and their durations are
						// not added to any target.
						case AgentContactAction.Paused:
							this.MonitoringLog(string.Format("G|Not implemented action {0} @{1} @{2}", contactAgentActionItem.Value.ToString(), agentDescription.Parameters.AgentId, contact.Parameters.ContactId), MonitoringLevel.Error);
							break;
						case AgentContactAction.Ringing:
							this.MonitoringLog(string.Format("G|Not implemented action {0} @{1} @{2}", contactAgentActionItem.Value.ToString(), agentDescription.Parameters.AgentId, contact.Parameters.ContactId), MonitoringLevel.Error);
							break;
						// Any action value not covered above is logged like Undefined, with no
						// time added.
						default:
							this.MonitoringLog(string.Format("G|Undefined action {0} @{1} @{2}", contactAgentActionItem.Value.ToString(), agentDescription.Parameters.AgentId, contact.Parameters.ContactId), MonitoringLevel.Error);
							break;
						}
					}
					// One notification per processed entry, with History and Production combined
					// as flags. It is raised after all counters and times for this entry are in
					// place.
					this.OnSupervisionItemChanged(new SupervisionChangeEventArgs(agentDescription.Parameters.AgentId, SupervisionDataClass.Agent, SupervisionRefreshType.History | SupervisionRefreshType.Production));
				}
				else
				{
					// Teams of an unknown agent are not credited, because team lookup goes only
					// through the agent's own team list.
					this.MonitoringLog(string.Format("G|Not found agent {0} in memory for Contact {1} teams are not recalculated", contact.HistoryAgentList[agentIndex].AgentId, contact.Parameters.ContactId), MonitoringLevel.Error);
				}
			}
			// Campaign and activity notifications are raised once, after every agent's durations
			// have been added. Listeners therefore see the final totals for this contact.
			if (campaign != null)
			{
				this.OnSupervisionItemChanged(new SupervisionChangeEventArgs(campaign.Id, SupervisionDataClass.Campaign, SupervisionRefreshType.Production));
			}
			if (inbound != null)
			{
				this.OnSupervisionItemChanged(new SupervisionChangeEventArgs(inbound.Id, SupervisionDataClass.Inbound, SupervisionRefreshType.Production));
			}
			if (outbound != null)
			{
				this.OnSupervisionItemChanged(new SupervisionChangeEventArgs(outbound.Id, SupervisionDataClass.Outbound, SupervisionRefreshType.Production));
			}
		}
	}
}
