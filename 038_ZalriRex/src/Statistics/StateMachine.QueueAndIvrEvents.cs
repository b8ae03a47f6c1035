/*
 * Records queue, IVR, conference, disconnect and termination events against the contacts kept in
 * m_ContactList and the agents kept in m_AgentList. Most handlers look the contact up by ContactId
 * and log an error when it is missing. Handlers move per-contact entries for agents, queues, IVR
 * sessions and consults from their current collections into history collections as each one ends.
 * After changing data, several handlers ask CheckContactState or CheckAgentState for the derived
 * state, and they call ContactStateChanged or AgentStateChanged only when ValueChange reports a
 * real change. ContactFinished is called once no working agent remains on a contact and the
 * disconnect conditions are met.
 */
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using StopWatchTimeSpan = System.TimeSpan;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalriRex.Statistics
{
	public abstract partial class StateMachine
	{
		/// <summary>
		/// Works on the consult at index 0 of CurrentConsultList in two phases. A start event fixes
		/// the consult duration and stamps ConferenceStart. The later end event adds the conference
		/// time and moves the consult into HistoryConsultList.
		/// </summary>
		protected virtual void VoiceConference(VoiceConference info)
		{
			MonitoringLog(string.Format(global::A.YN.A(9000), info.AgentId, info.ContactId, info.ConferenceStarted), MonitoringLevel.Debug);
			if (this.m_ContactList.TryGetValue(info.ContactId, out ContactDescription contactDescription))
			{
				contactDescription.CurrentEventId = info.EventId;
				// With no open consult there is nothing to time, so the event is logged as an
				// error and ignored.
				if (contactDescription.CurrentConsultList.Count < 1)
				{
					this.MonitoringLog(string.Format(global::A.YN.A(9105), contactDescription.Parameters.ContactId), MonitoringLevel.Error);
					return;
				}
				if (info.ConferenceStarted)
				{
					// DateTime.MaxValue marks a connect time that was never set. For example, a
					// connect time of 10:00:00 and a conference start of 10:02:30 give
					// ConsultDuration 150; Convert.ToInt32 rounds fractional seconds to the
					// nearest even integer.
					if (contactDescription.CurrentConsultList[0].ConnectDateTimeValue != DateTime.MaxValue)
					{
						ContactConsultItem contactConsultItem = contactDescription.CurrentConsultList[0];
						contactConsultItem.ConsultDuration = Convert.ToInt32(info.UTCDateTime.Subtract(contactDescription.CurrentConsultList[0].ConnectDateTimeValue).TotalSeconds);
					}
					else
					{
						MonitoringLog(string.Format(global::A.YN.A(9237), contactDescription.Parameters.ContactId), MonitoringLevel.Error);
					}
					// ConferenceStart is stamped even when the consult duration could not be
					// computed, and the consult stays current until the matching end event.
					contactDescription.CurrentConsultList[0].ConferenceStart = info.UTCDateTime;
					return;
				}
				// The elapsed time is added to any earlier ConferenceDuration. For example, 20
				// seconds already stored, with a start at 10:02:30 and an end at 10:03:10, gives
				// 20 + 40 = 60.
				if (contactDescription.CurrentConsultList[0].ConferenceStart != DateTime.MaxValue)
				{
					ContactConsultItem contactConsultItem3;
					ContactConsultItem contactConsultItem = contactConsultItem3 = contactDescription.CurrentConsultList[0];
					int conferenceDuration = contactConsultItem3.ConferenceDuration;
					contactConsultItem.ConferenceDuration = conferenceDuration + Convert.ToInt32(info.UTCDateTime.Subtract(contactDescription.CurrentConsultList[0].ConferenceStart).TotalSeconds);
				}
				else
				{
					this.MonitoringLog(string.Format(global::A.YN.A(9403), contactDescription.Parameters.ContactId), MonitoringLevel.Error);
				}
				// The consult is archived and removed even when ConferenceStart was unset, so a
				// stray end event still closes it.
				contactDescription.CurrentConsultList[0].Transfered = info.Transferred;
				contactDescription.HistoryConsultList.Add(contactDescription.CurrentConsultList[0]);
				contactDescription.CurrentConsultList.RemoveAt(0);
				return;
			}
			MonitoringLog(string.Format(global::A.YN.A(9577), info.ContactId), MonitoringLevel.Error);
		}

		/// <summary>
		/// Closes one agent's part in a contact on both sides: the contact's agent list and the
		/// agent's contact list. It then refreshes the agent's state, finishes the contact when
		/// nothing keeps it alive, and recomputes the contact state.
		/// </summary>
		protected virtual void ContactTerminated(ZalriRex.Data.ContactTerminated info)
		{
			if (this.m_ContactList.TryGetValue(info.ContactId, out ContactDescription contactDescription))
			{
				contactDescription.CurrentEventId = info.EventId;
				if (contactDescription.CurrentAgentList.TryGetValue(info.AgentId, out ContactAgentActionList contactAgentActionList))
				{
					// AgentContactActionChanged fires only on a real change. The action list is
					// archived and removed whether or not the value changed.
					if (contactDescription.ValueChange(info.AgentId, AgentContactAction.Terminated, info.UTCDateTime, info.TimezoneOffset))
					{
						AgentContactActionChanged(contactDescription, info.AgentId);
					}
					contactDescription.HistoryAgentList.Add(contactAgentActionList);
					contactDescription.CurrentAgentList.Remove(info.AgentId);
				}
				else
				{
					MonitoringLog(string.Format(global::A.YN.A(9678), info.AgentId, info.ContactId), MonitoringLevel.Debug);
				}
				if (this.m_AgentList.TryGetValue(info.AgentId, out var agentDescription))
				{
					agentDescription.CurrentEventId = info.EventId;
					if (agentDescription.CurrentContacts.ContainsKey(info.ContactId))
					{
						// ContactRemovedFromAgent runs only while the contact is still active for
						// this agent. The entry in CurrentContacts is removed in either case.
						if (agentDescription.CurrentContacts[info.ContactId].GetActive(info.AgentId))
						{
							ContactRemovedFromAgent(agentDescription, agentDescription.CurrentContacts[info.ContactId], info.TimezoneOffset, info.UTCDateTime);
						}
					}
					agentDescription.CurrentContacts.Remove(info.ContactId);
				}
				else
				{
					this.MonitoringLog(this.m_MessageList.Message(21200), MonitoringLevel.Error);
				}
				if (this.m_AgentList.ContainsKey(info.AgentId))
				{
					// The agent state is recalculated with the agent's current pause and waiting
					// ids. Because of the short-circuiting &&, AgentStateChanged runs only when
					// AgentStateChange reports a change; the combined result is not used.
					if (this.m_AgentList[info.AgentId].AgentStateChange(this.CheckAgentState(this.m_AgentList[info.AgentId]), info.UTCDateTime, info.TimezoneOffset, agentDescription.Parameters.CurrentPauseId, agentDescription.CurrentWaitingId) && this.AgentStateChanged(this.m_AgentList[info.AgentId]))
					{
					}
					MonitoringLog(string.Format(global::A.YN.A(9876), info.AgentId, this.m_AgentList[info.AgentId].AgentStateList.Current.Value.ToString()), MonitoringLevel.Debug);
				}
				// A contact is finished only when it has no working agent and no open IVR session,
				// and it is either flagged disconnected or not connected.
				if (ContactWorkingAgentCount(contactDescription) == 0 && contactDescription.CurrentIvrList.Count == 0 && (contactDescription.IsDisconnected || !contactDescription.IsConnected))
				{
					// The related contact is pointed back at this contact, and HasRelated is set,
					// before ContactFinished runs. An unknown related id is only logged.
					if (!string.IsNullOrEmpty(info.RelatedContactId))
					{
						this.m_ContactList.TryGetValue(info.RelatedContactId, out var relatedContact);
						if (relatedContact != null)
						{
							relatedContact.RelatedContactId = info.ContactId;
							contactDescription.HasRelated = true;
						}
						else
						{
							MonitoringLog(string.Format(global::A.YN.A(10003), info.ContactId), MonitoringLevel.Debug);
						}
					}
					ContactFinished(contactDescription, info.UTCDateTime, info.TimezoneOffset);
					this.MonitoringLog(string.Format(global::A.YN.A(10102), info.ContactId), MonitoringLevel.Debug);
				}
				// For predictive dialing, the state is not recomputed once the contact has reached
				// Finished. Other modes always recompute.
				if (contactDescription.Parameters.DialingMode == OutboundMode.Predictive)
				{
					if (contactDescription.ContactStateList.Current.Value != ContactState.Finished && contactDescription.ValueChange(CheckContactState(contactDescription), info.UTCDateTime, info.TimezoneOffset))
					{
						ContactStateChanged(contactDescription);
					}
				}
				else if (contactDescription.ValueChange(CheckContactState(contactDescription), info.UTCDateTime, info.TimezoneOffset))
				{
					ContactStateChanged(contactDescription);
				}
				MonitoringLog(string.Format(global::A.YN.A(10229), info.ContactId, contactDescription.ContactStateList.Current.Value.ToString()), MonitoringLevel.Debug);
			}
			else
			{
				MonitoringLog(this.m_MessageList.Message(21000), MonitoringLevel.Error);
			}
		}

		protected virtual void VoiceDisconnected(ZalriRex.Data.VoiceDisconnected info)
		{
			// Events carrying this fixed agent id are logged and dropped before any contact
			// lookup.
			if (info.AgentId == global::A.YN.A(10361))
			{
				MonitoringLog(global::A.YN.A(10378), MonitoringLevel.Debug);
				return;
			}
			if (this.m_ContactList.TryGetValue(info.ContactId, out ContactDescription contactDescription))
			{
				contactDescription.CurrentEventId = info.EventId;
				// Disconnects for a contact that is not connected are only logged with its state
				// and connection flag.
				if (contactDescription.IsConnected)
				{
					if (contactDescription.CurrentAgentList.TryGetValue(info.AgentId, out ContactAgentActionList contactAgentActionList))
					{
						MonitoringLog(string.Format(global::A.YN.A(10471), new object[] { info.AgentId, contactAgentActionList.ScriptPopup, info.ContactId, contactDescription.IsDisconnected, contactDescription.IsOnHold.ToString() }), MonitoringLevel.Debug);
						// A disconnect while the agent's current action is Hold ends the hold on
						// the contact.
						if (contactAgentActionList.Current.Value == AgentContactAction.Hold)
						{
							contactDescription.IsOnHold = false;
						}
						// When ScriptPopup is set, the agent stays in CurrentAgentList and moves
						// to the ConfigureCRTResponse action instead of being removed.
						if (contactAgentActionList.ScriptPopup)
						{
							MonitoringLog(string.Format(global::A.YN.A(10741),Array.Empty<object>()), MonitoringLevel.Debug);
							if (contactDescription.ValueChange(info.AgentId, AgentContactAction.ConfigureCRTResponse, info.UTCDateTime, info.TimezoneOffset))
							{
								AgentContactActionChanged(contactDescription, info.AgentId);
							}
						}
						else
						{
							// Without a script popup, the agent's action list is marked
							// Terminated, archived and removed. The agent side is then detached
							// the same way as in ContactTerminated.
							if (contactDescription.ValueChange(info.AgentId, AgentContactAction.Terminated, info.UTCDateTime, info.TimezoneOffset))
							{
								AgentContactActionChanged(contactDescription, info.AgentId);
							}
							contactDescription.HistoryAgentList.Add(contactAgentActionList);
							bool result = contactDescription.CurrentAgentList.Remove(info.AgentId);
							if (this.m_AgentList.TryGetValue(info.AgentId, out var agentDescription))
							{
								agentDescription.CurrentEventId = info.EventId;
								if (agentDescription.CurrentContacts[info.ContactId].GetActive(info.AgentId))
								{
									ContactRemovedFromAgent(agentDescription, agentDescription.CurrentContacts[info.ContactId], info.TimezoneOffset, info.UTCDateTime);
								}
								agentDescription.CurrentContacts.Remove(info.ContactId);
							}
							else
							{
								this.MonitoringLog(this.m_MessageList.Message(21200), MonitoringLevel.Error);
							}
							// Unlike ContactTerminated, this check needs the contact to be flagged
							// disconnected and does not look at open IVR sessions.
							if (ContactWorkingAgentCount(contactDescription) == 0 && contactDescription.IsDisconnected)
							{
								this.MonitoringLog(string.Format(global::A.YN.A(10824), Array.Empty<object>()), MonitoringLevel.Debug);
								ContactFinished(contactDescription, info.UTCDateTime, info.TimezoneOffset);
							}
						}
						// The agent state is refreshed on both the popup path and the removal
						// path.
						if (this.m_AgentList[info.AgentId].AgentStateChange(this.CheckAgentState(this.m_AgentList[info.AgentId]), info.UTCDateTime, info.TimezoneOffset, this.m_AgentList[info.AgentId].Parameters.CurrentPauseId, this.m_AgentList[info.AgentId].CurrentWaitingId) && this.AgentStateChanged(this.m_AgentList[info.AgentId]))
						{
						}
						MonitoringLog(string.Format(global::A.YN.A(10945), info.AgentId, m_AgentList[info.AgentId].AgentStateList.Current.Value.ToString()), MonitoringLevel.Debug);
						if (contactDescription.ValueChange(CheckContactState(contactDescription), info.UTCDateTime, info.TimezoneOffset))
						{
							ContactStateChanged(contactDescription);
						}
						MonitoringLog(string.Format(global::A.YN.A(11072), info.ContactId, contactDescription.ContactStateList.Current.Value.ToString()), MonitoringLevel.Debug);
					}
					else
					{
						MonitoringLog(string.Format(global::A.YN.A(11204), info.ContactId, info.AgentId), MonitoringLevel.Error);
					}
				}
				else
				{
					MonitoringLog(string.Format(global::A.YN.A(11362), info.ContactId, contactDescription.ContactStateList.Current.Value.ToString(), contactDescription.IsConnected.ToString()), MonitoringLevel.Debug);
				}
			}
			else
			{
				MonitoringLog(this.m_MessageList.Message(21000), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Copies the final queue figures from the event onto the open queue entry, then hands the
		/// closing work to EndQueueContact.
		/// </summary>
		protected virtual void Dequeue(ZalriRex.Data.Dequeue info)
		{
			if (this.m_ContactList.TryGetValue(info.ContactId, out var contactDescription))
			{
				if (contactDescription.CurrentQueueList.TryGetValue(info.QueueId, out var queueInformation))
				{
					queueInformation.QueueEstWaiting = info.EstimatedWaiting;
					queueInformation.QueuePostion = info.QueuePosition;
					queueInformation.BroadcastedQueueEstWaiting = info.BroadcastedEstimatedWaiting;
					queueInformation.BroadcastedQueuePosition = info.BroadcastedQueuePosition;
					queueInformation.Adjustment = info.Adjustment;
					// The last argument is true only when the contact has just moved from Queued
					// to Connected, which tells a dequeue to an agent apart from other dequeues.
					EndQueueContact(contactDescription, info.QueueId, info.UTCDateTime, info.TimezoneOffset, contactDescription.ContactStateList.Previous.Value == ContactState.Queued && contactDescription.ContactStateList.Current.Value == ContactState.Connected);
				}
				else
				{
					this.MonitoringLog(string.Format(global::A.YN.A(11582), info.ContactId, info.QueueId), MonitoringLevel.Error);
				}
			}
			else
			{
				this.MonitoringLog(this.m_MessageList.Message(21000), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// A contact id that is already known is rejected with an error, so a repeated offer never
		/// overwrites an existing contact.
		/// </summary>
		protected virtual void EMailContactOffered(ZalriRex.Data.EMailContactOffered info)
		{
			if (this.m_ContactList.TryGetValue(info.ContactId, out var contactDescription))
			{
				MonitoringLog(this.m_MessageList.Message(21001), MonitoringLevel.Error);
				return;
			}
			// The new mail contact is always inbound, and its parameters are copied from the offer
			// event.
			this.m_ContactList.Add(info.ContactId, new ContactDescription());
			this.m_ContactList[info.ContactId].CurrentEventId = info.EventId;
			this.m_ContactList[info.ContactId].Parameters.ContactId = info.ContactId;
			this.m_ContactList[info.ContactId].Parameters.ThreadId = info.ThreadId;
			this.m_ContactList[info.ContactId].Parameters.ContactType = MediaType.Mail;
			this.m_ContactList[info.ContactId].Parameters.ActivityId = info.ActivityId;
			this.m_ContactList[info.ContactId].Parameters.CampaignId = info.CampaignId;
			this.m_ContactList[info.ContactId].Parameters.Originator = info.Originator;
			this.m_ContactList[info.ContactId].Parameters.Destination = info.Destination;
			this.m_ContactList[info.ContactId].Parameters.Subject = info.Subject;
			this.m_ContactList[info.ContactId].Parameters.ServerId = info.ServerId;
			this.m_ContactList[info.ContactId].Parameters.SiteId = info.SiteId;
			this.m_ContactList[info.ContactId].Parameters.ContactDirection = ContactDirection.Inbound;
			// Arrived is set first so that it is recorded as a state transition. The second
			// ValueChange then moves the contact on to whatever CheckContactState derives.
			if (this.m_ContactList[info.ContactId].ValueChange(ContactState.Arrived, info.UTCDateTime, info.TimezoneOffset))
			{
				ContactStateChanged(this.m_ContactList[info.ContactId]);
			}
			if (this.m_ContactList[info.ContactId].ValueChange(this.CheckContactState(this.m_ContactList[info.ContactId]), info.UTCDateTime, info.TimezoneOffset))
			{
				ContactStateChanged(this.m_ContactList[info.ContactId]);
			}
		}

		protected virtual void EndConsult(ZalriRex.Data.EndConsult info)
		{
		}

		/// <summary>
		/// Closes the open IVR session, moves it into history, recomputes the contact state and
		/// restarts the timing of every open queue from the IVR end time.
		/// </summary>
		protected virtual void EndIVR(ZalriRex.Data.EndIVR info)
		{
			if (this.m_ContactList.TryGetValue(info.ContactId, out ContactDescription contactDescription))
			{
				contactDescription.CurrentEventId = info.EventId;
				if (contactDescription.CurrentIvrList.Count < 1)
				{
					this.MonitoringLog(string.Format(global::A.YN.A(11673), info.ContactId), MonitoringLevel.Error);
					return;
				}
				// More than one open IVR is logged, but processing continues. Only one session is
				// archived, and the Clear below drops the others without adding them to history.
				if (contactDescription.CurrentIvrList.Count > 1)
				{
					this.MonitoringLog(string.Format(global::A.YN.A(11742), info.ContactId), MonitoringLevel.Error);
				}
				if (contactDescription.CurrentIvrList.TryGetValue(info.IvrId, out var ivrInformation))
				{
					// The duration is the end time minus the start time; for example, a start at
					// 10:00:00 and an end at 10:01:15 give 75 seconds. An end property is also
					// recorded on the session.
					ivrInformation.Duration = info.UTCDateTime.Subtract(ivrInformation.StartDateTime);
					ivrInformation.AddProperty(this.Config.IvrInfoEnd, global::A.YN.A(2638), info.UTCDateTime, info.TimezoneOffset);
					contactDescription.HistoryIvrList.Add(ivrInformation);
				}
				else
				{
					this.MonitoringLog(string.Format(global::A.YN.A(11813), info.ContactId, info.IvrId), MonitoringLevel.Error);
					// When the event's IVR id is unknown, the first entry in enumeration order is
					// closed and archived instead.
					contactDescription.CurrentIvrList.ElementAt(0).Value.Duration = info.UTCDateTime.Subtract(contactDescription.CurrentIvrList.ElementAt(0).Value.StartDateTime);
					contactDescription.HistoryIvrList.Add(contactDescription.CurrentIvrList.ElementAt(0).Value);
				}
				contactDescription.CurrentIvrList.Clear();
				if (this.m_ContactList[info.ContactId].ValueChange(this.CheckContactState(this.m_ContactList[info.ContactId]), info.UTCDateTime, info.TimezoneOffset))
				{
					ContactStateChanged(this.m_ContactList[info.ContactId]);
				}
				// Each open queue entry is closed with its duration up to the IVR end and moved to
				// history. It is then recreated with the same id and queue type, a start at the
				// IVR end, zero duration and reason Setup, so time queued after the IVR is
				// measured on its own.
				if (contactDescription.CurrentQueueList.Count > 0)
				{
					List<string> list = new List<string>();
					SortedList<string, QueueType> sortedList = new SortedList<string, QueueType>();
					// The loop walks a ToList copy of the values, which lets entries be removed
					// from CurrentQueueList inside it.
					List<ContactQueueInformation>.Enumerator enumerator = contactDescription.CurrentQueueList.Values.ToList().GetEnumerator();
					while (enumerator.MoveNext())
					{
						ContactQueueInformation current = enumerator.Current;
						list.Add(current.Id);
						sortedList.Add(current.Id, current.QueueType);
						ContactQueueInformation contactQueueInformation = current;
						contactQueueInformation.Duration = info.UTCDateTime.Subtract(current.StartDateTime);
						contactDescription.HistoryQueueList.Add(current);
						bool result = contactDescription.CurrentQueueList.Remove(current.Id);
					}
					List<string>.Enumerator enumerator2 = list.GetEnumerator();
					while (enumerator2.MoveNext())
					{
						string current2 = enumerator2.Current;
						QueueType queueType = QueueType.None;
						// The queue type is taken from the saved snapshot, with None as the
						// fallback when an id has no entry.
						if (sortedList.ContainsKey(current2))
						{
							queueType = sortedList[current2];
						}
						contactDescription.CurrentQueueList.Add(current2, new ContactQueueInformation(current2, info.UTCDateTime, info.TimezoneOffset, default(StopWatchTimeSpan), 0, QueueReason.Setup, queueType));
					}
				}
			}
			else
			{
				MonitoringLog(this.m_MessageList.Message(21000), MonitoringLevel.Error);
			}
		}

		protected virtual void DialingFinished(DialingFinished info)
		{
		}

		/// <summary>
		/// Creates the contact on the fly when the first event seen for it is an enqueue.
		/// </summary>
		protected virtual void Enqueue(ZalriRex.Data.Enqueue info)
		{
			if (!this.m_ContactList.ContainsKey(info.ContactId))
			{
				CreateContact(info.UTCDateTime, info.TimezoneOffset, info.ContactId);
			}
			if (this.m_ContactList.TryGetValue(info.ContactId, out var contactDescription))
			{
				contactDescription.CurrentEventId = info.EventId;
				// Contacts already disconnected are not queued again; the event is only logged.
				if (contactDescription.IsDisconnected)
				{
					MonitoringLog(string.Format(global::A.YN.A(11916), info.ContactId), MonitoringLevel.Debug);
					return;
				}
				contactDescription.IsTransferd = false;
				// A second enqueue to a queue the contact is already in is rejected, which keeps
				// one open entry per queue id.
				if (contactDescription.CurrentQueueList.TryGetValue(info.QueueId, out var _))
				{
					MonitoringLog(string.Format(global::A.YN.A(12068), info.ContactId, info.QueueId), MonitoringLevel.Error);
					return;
				}
				// The reason is EndConsult while an IVR session is open, and Setup otherwise.
				if (contactDescription.CurrentIvrList.Count > 0)
				{
					contactDescription.CurrentQueueList.Add(info.QueueId, new ContactQueueInformation(info.QueueId, info.UTCDateTime, info.TimezoneOffset, default(StopWatchTimeSpan), 1, QueueReason.EndConsult, info.QueueType));
				}
				else
				{
					contactDescription.CurrentQueueList.Add(info.QueueId, new ContactQueueInformation(info.QueueId, info.UTCDateTime,info.TimezoneOffset, default(StopWatchTimeSpan), 1, QueueReason.Setup, info.QueueType));
				}
				contactDescription.CurrentQueueList[info.QueueId].QueueEstWaiting = info.EstimatedWaiting;
				contactDescription.CurrentQueueList[info.QueueId].Adjustment = info.RepresentativeCountAdjustment;
				contactDescription.CurrentQueueList[info.QueueId].QueuePostion = info.QueuePosition;
				contactDescription.CurrentQueueList[info.QueueId].Sequence = 1;
				if (this.m_ContactList[info.ContactId].ValueChange(CheckContactState(this.m_ContactList[info.ContactId]), info.UTCDateTime, info.TimezoneOffset))
				{
					ContactStateChanged(this.m_ContactList[info.ContactId]);
				}
			}
			else
			{
				MonitoringLog(this.m_MessageList.Message(21000), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Stores an IVR property on the matching open session. The configured positive-result
		/// property also sets EndState and the contact's IsIvrPositive flag.
		/// </summary>
		protected virtual void IVRInfo(ZalriRex.Data.IVRInfo info)
		{
			MonitoringLog(string.Format(global::A.YN.A(12161), info.ContactId, info.Property, info.Value), MonitoringLevel.Debug);
			if (this.m_ContactList.TryGetValue(info.ContactId, out var contactDescription))
			{
				contactDescription.CurrentEventId = info.EventId;
				if (contactDescription.CurrentIvrList.TryGetValue(info.IvrId, out var ivrInformation))
				{
					if (info.Property == this.m_Config.IvrInfoPositive)
					{
						// int.Parse throws on a non-numeric value, which aborts the handler before
						// the property is stored. Any value above zero counts as positive.
						ivrInformation.EndState = int.Parse(info.Value);
						if (ivrInformation.EndState > 0)
						{
							contactDescription.IsIvrPositive = true;
						}
						else
						{
							contactDescription.IsIvrPositive = false;
						}
					}
					// Every property is stored with its timestamp, including the positive-result
					// one.
					ivrInformation.AddProperty(info.Property, info.Value, info.UTCDateTime, info.TimezoneOffset);
				}
				else if (contactDescription.CurrentIvrList.Count == 0)
				{
					// The log message separates two cases: the contact has no IVR session at all,
					// or it has open sessions but none with this id.
					MonitoringLog(string.Format(global::A.YN.A(12315), info.ContactId, info.IvrId), MonitoringLevel.Error);
				}
				else
				{
					MonitoringLog(string.Format(global::A.YN.A(12406), info.ContactId, info.IvrId), MonitoringLevel.Error);
				}
			}
			else
			{
				MonitoringLog(this.m_MessageList.Message(21000), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Marks the contact closed, keeps the closing reaction, adds an overflow record for the
		/// closure and recomputes the state, which may now reflect IsClosed.
		/// </summary>
		protected virtual void ActivityIsClosed(ZalriRex.Data.ActivityIsClosed info)
		{
			if (this.m_ContactList.TryGetValue(info.ContactId, out var contactDescription))
			{
				contactDescription.CurrentEventId = info.EventId;
				contactDescription.IsClosed = true;
				contactDescription.ClosingReaction = info.Reaction;
				contactDescription.ClosingReactionValue = info.ReactionValue;
				contactDescription.OverflowList.Add(new db_Overflow(info.ContactId, info.UTCDateTime, info.TimezoneOffset, 3, contactDescription.Parameters.ActivityId, 8, string.Empty, (int)info.Reaction, info.ReactionValue));
				if (this.m_ContactList[info.ContactId].ValueChange(CheckContactState(this.m_ContactList[info.ContactId]), info.UTCDateTime, info.TimezoneOffset))
				{
					ContactStateChanged(this.m_ContactList[info.ContactId]);
				}
			}
			else
			{
				MonitoringLog(this.m_MessageList.Message(21000), MonitoringLevel.Error);
			}
		}

		protected virtual void Overflow(ZalriRex.Data.Overflow info)
		{
			if (this.m_ContactList.TryGetValue(info.ContactId, out var contactDescription))
			{
				// Overflow events for disconnected contacts are dropped before CurrentEventId is
				// updated.
				if (contactDescription.IsDisconnected)
				{
					MonitoringLog(string.Format(global::A.YN.A(12527), info.ContactId), MonitoringLevel.Debug);
					return;
				}
				contactDescription.CurrentEventId = info.EventId;
				// Every accepted overflow is kept in OverflowList, whatever kind of originator
				// sent it.
				contactDescription.OverflowList.Add(new db_Overflow(info.ContactId, info.UTCDateTime, info.TimezoneOffset,(int) info.OriginatorType, info.OriginatorId,(int) info.Condition, info.ConditionValue, (int)info.Reaction, info.ReactionValue));
				// Only an overflow from a queue that is still open on the contact flags that queue
				// entry with IsToOverflow.
				if (info.OriginatorType == OriginatorType.Queue && contactDescription.CurrentQueueList.TryGetValue(info.OriginatorId, out var queueInformation))
				{
					queueInformation.IsToOverflow = true;
				}
				if (this.m_ContactList[info.ContactId].ValueChange(CheckContactState(contactDescription), info.UTCDateTime, info.TimezoneOffset))
				{
					ContactStateChanged(contactDescription);
				}
			}
			else
			{
				MonitoringLog(this.m_MessageList.Message(21000), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Marks dialing as finished for a known contact. For voice contacts, it may also switch
		/// the timing from setup to communication.
		/// </summary>
		protected virtual void PhoneContactAccepted(PhoneContactAccepted info)
		{
			if (this.m_ContactList.TryGetValue(info.ContactId, out var contactDescription))
			{
				contactDescription.IsDialingFinished = true;
				// When the config does not use voice reconnect for setup, the accept time both
				// starts the communication duration and stops the setup duration.
				if (!m_Config.Processing_UseVoiceReconnectForSetup && contactDescription.Parameters.ContactType == MediaType.Voice)
				{
					ComDurationStart(info.UTCDateTime, contactDescription);
					SetupDurationStop(info.UTCDateTime, contactDescription);
				}
			}
			else
			{
				MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);
			}
		}
	}
}
