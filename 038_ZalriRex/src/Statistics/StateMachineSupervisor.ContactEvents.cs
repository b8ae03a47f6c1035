/*
 * Overrides the contact and agent event handlers of the base statistics state machine and turns
 * each event into supervision notifications. Most handlers first note whether the contact or agent
 * is already in m_ContactList or m_AgentList, then call the base handler, and then raise
 * OnSupervisionItemChanged only for the items that were known beforehand. Some handlers also
 * adjust Inbound, Outbound and Queue real-time counters around the base call. ContactDisconnected,
 * VoiceDisconnected and ContactTerminated can retire a contact: they copy it into _Contact history
 * when ContactKeepHistory is set, drop it from m_ContactList and both too-early sets, and raise
 * removed and history-added events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using ZalriRex.Statistics;
using ZalriRex.Supervision;

namespace ZalriRex.Statistics
{
	/// <summary>
	/// Stats state machine
	/// </summary>
	public partial class StateMachineSupervisor : StateMachine
	{
		//
		// state machine
		//
		protected override void AgentProcessing( AgentProcessing info)
		{
			// Both presence flags are taken before the base call, so an agent or contact that only
			// becomes known during base.AgentProcessing gets no change notification for this
			// event.
			bool logon = m_AgentList.ContainsKey( info.AgentId);
			bool update = m_ContactList.ContainsKey( info.ContactId);
			// Number of agents currently attached to the contact, or 0 when the contact is
			// unknown. It is only used in the log line below.
			int teamOldestAgg = m_ContactList.ContainsKey( info.ContactId) ? m_ContactList[ info.ContactId].CurrentAgentList.Count : 0;
			MonitoringLog( string.Format( m_MessageList.Message( 21408), info.ContactId, info.AgentId, teamOldestAgg));

			base.AgentProcessing( info);

			if( update)
			{
				OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Realtime));
			}
			if( logon)
			{
				OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.AgentId, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
			}
		}

		/// <summary>
		/// Logs the event, runs the base handler, then moves a known agent into the Dialing state
		/// and links the contact to that agent.
		/// </summary>
		protected override void AgentDialing( AgentDialing info)
		{
			MonitoringLog( string.Format( m_MessageList.Message( 21600), info.ContactId, info.AgentId, info.TeamId));

			bool logon = m_AgentList.ContainsKey( info.AgentId);
			bool update = m_ContactList.ContainsKey( info.ContactId);

			base.AgentDialing( info);

			AgentDescription agent;
			if( m_AgentList.TryGetValue( info.AgentId, out agent))
			{
				agent.CurrentEventId = info.EventId;
				// Keeps the agent's current pause and waiting ids. AgentStateChanged is called
				// only when AgentStateChange reports that the state actually changed.
				if( agent.AgentStateChange( AgentStates.Dialing, info.UTCDateTime, info.TimezoneOffset, agent.Parameters.CurrentPauseId, agent.CurrentWaitingId))
				{
					bool updated = AgentStateChanged( agent);
				}
				// The contact is linked only if it is not linked yet and is present in
				// m_ContactList, so the same contact id is never added twice to CurrentContacts.
				if( !agent.CurrentContacts.ContainsKey( info.ContactId))
				{
					if( m_ContactList.ContainsKey( info.ContactId))
					{
						agent.CurrentContacts.Add( info.ContactId, m_ContactList[ info.ContactId]);
					}
				}
				CheckAgentMediaStates( agent);
			}
			else
			{
				// An unknown agent ends the handler here, so no contact or agent notification is
				// raised, even if the contact was known.
				MonitoringLog( m_MessageList.Message( 21200), MonitoringLevel.Error);
				return;
			}
			if( update)
			{
				OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Realtime));
			}
			if( logon)
			{
				OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.AgentId, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
			}
		}

		protected override void AgentUnreachable(AgentUnreachable info)
		{
			// Despite its name, this flag tests the contact list, and only the contact is
			// notified.
			bool logon = m_ContactList.ContainsKey( info.ContactId);
			base.AgentUnreachable( info);
			if( logon)
			{
				OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Realtime));
			}
		}

		protected override void SetCustomerId(SetCustomerId info)
		{
			bool logon = m_ContactList.ContainsKey( info.ContactId);
			base.SetCustomerId(info);
			if( logon)
			{
				// Uses a Parameter refresh instead of Realtime, unlike the other single-contact
				// handlers in this file.
				OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Parameter));
			}
		}

		protected override void ChatMessage(ChatMessage info)
		{
			ContactDescription contact;

			MonitoringLog( string.Format( m_MessageList.Message( 21776), info.Originator, info.Destination, info.ContactId));

			// Internal messages are logged and dropped before the base call, so they neither reach
			// the state machine nor touch any counter or notification.
			if( info.MessageType == MessageEventType.Internal)
			{
				MonitoringLog( string.Format( m_MessageList.Message( 21926), info.Originator, info.Destination, info.ContactId));
				return;
			}

			MonitoringLog( string.Format( m_MessageList.Message( 21776), info.Originator, info.Destination, info.ContactId));
			base.ChatMessage( info);

			// The originator and every listed destination that is a known agent get a History
			// refresh.
			if( this.m_AgentList.ContainsKey( info.Originator))
			{
				OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.Originator, SupervisionDataClass.Agent, SupervisionRefreshType.History));
			}
			// Destination is a comma-separated list of ids. The tokens are matched exactly as
			// split, without trimming, so "a1, a2" yields " a2".
			string[] tokens = info.Destination.Split( new char[] { ',' });
			for( int i = 0; i < tokens.Length; i++)
			{
				if( this.m_AgentList.ContainsKey( tokens[ i]))
				{
					OnSupervisionItemChanged( new SupervisionChangeEventArgs( tokens[ i], SupervisionDataClass.Agent, SupervisionRefreshType.History));
				}
			}

			if( m_ContactList.TryGetValue( info.ContactId, out contact))
			{
				OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Realtime));

				if( contact.Parameters.ContactDirection == ContactDirection.Inbound)
				{
					Inbound inbound;
					if( _Inbound.TryGetValue( contact.Parameters.ActivityId, out inbound))
					{
						// Announcements are not counted in either direction, but they still
						// trigger the Inbound notification below.
						if( ( info.Flags & (UInt32) MessageEventFlags.Announcement) == 0)
						{
							// A message counts as received from the contact only when it is not a
							// hidden note and has no originator. For example, Flags 0 with
							// Originator "" increments ContactMsgReceived, while Originator "a1",
							// or a hidden note with an empty originator, increments
							// ContactMsgSend.
							if( ( info.Flags & (UInt32)MessageEventFlags.AgentHiddenNote) == 0 && string.IsNullOrEmpty( info.Originator))
							{
								inbound.RealTime.ContactMsgReceived++;
							}
							else
							{
								inbound.RealTime.ContactMsgSend++;
							}
						}
						OnSupervisionItemChanged( new SupervisionChangeEventArgs( contact.Parameters.ActivityId, SupervisionDataClass.Inbound, SupervisionRefreshType.Realtime));
					}
				}
			}
		}

		protected override void ContactDisconnected(ContactDisconnected info)
		{
			// A contact that was unknown before the base call ends the handler right after base,
			// with no notification and no retirement check.
			bool update = m_ContactList.ContainsKey( info.ContactId);
			base.ContactDisconnected(info);
			if( update)
			{
				// Combines the Parameter and Realtime refresh flags, because a disconnect affects
				// both.
				OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Parameter | SupervisionRefreshType.Realtime));
			}
			else
			{
				return;
			}
			ContactDescription contact;
			if( m_ContactList.TryGetValue( info.ContactId, out contact))
			{
				MonitoringLog( string.Format( m_MessageList.Message( 22072), info.ContactId, contact.CurrentAgentList.Count));
				// The contact is retired only once no agent is working on it any longer. While
				// agents remain, it stays in m_ContactList.
				if( ContactWorkingAgentCount( contact) == 0)
				{
					MonitoringLog( string.Format( m_MessageList.Message( 22202)));
					ContactDescription completedContact;

					// If the id is already in history, the handler logs an error and returns. The
					// contact then stays in m_ContactList, and _Contact is not overwritten.
					if( _Contact.TryGetValue( info.ContactId, out completedContact))
					{
						MonitoringLog( string.Format( m_MessageList.Message( 21007), info.ContactId), MonitoringLevel.Error);
						return;
					}
					if( m_Config.ContactKeepHistory)
					{
						_Contact.Add( info.ContactId, contact);
					}
					// Removing the id from both too-early sets clears any pending early event for
					// a contact that is now gone.
					bool removed = m_ContactList.Remove( info.ContactId);
					m_ContactInitiatedReceivedTooEarly.Remove( info.ContactId);
					m_ContactDisconnectedReceivedTooEarly.Remove( info.ContactId);

					OnSupervisionItemRemoved( new SupervisionEventArgs( info.ContactId, SupervisionDataClass.Contact));
					if( m_Config.ContactKeepHistory)
					{
						OnSupervisionItemAdded( new SupervisionEventArgs( info.ContactId, SupervisionDataClass.ContactHistory));
					}
				}
			}
			else
			{
				// Reached when the contact was known before the base call but is no longer in
				// m_ContactList afterwards.
				MonitoringLog( m_MessageList.Message( 21000), MonitoringLevel.Error);
			}
		}

		protected override void ContactHeld(ContactHeld info)
		{
			MonitoringLog( string.Format( m_MessageList.Message( 22313), info.ContactId, info.ContactHeldReason.ToString()));
			bool update = m_ContactList.ContainsKey( info.ContactId);
			base.ContactHeld( info);
			if( update)
			{
				OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Realtime));
			}
		}

		protected override void ContactPreview(ContactPreview info)
		{
			MonitoringLog( string.Format( m_MessageList.Message( 22426), info.ContactId, info.AgentId));
			bool update = m_ContactList.ContainsKey( info.ContactId);
			bool logon = m_AgentList.ContainsKey( info.AgentId);

			base.ContactPreview(info);

			if( update)
			{
				OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Realtime));
			}
			if( logon)
			{
				OnSupervisionItemChanged(new SupervisionChangeEventArgs( info.AgentId, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
			}
		}

		protected override void ContactTopic(ContactTopic info)
		{
			bool update = m_ContactList.ContainsKey( info.ContactId);

			base.ContactTopic( info);
			if( update)
			{
				OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Realtime));
			}
		}

		protected override void VoiceDisconnected( VoiceDisconnected info)
		{
			// A voice disconnect without an agent id is logged and ignored before the base call.
			if( info.AgentId == null || info.AgentId == "")
			{
				MonitoringLog( string.Format( m_MessageList.Message( 22594), info.AgentId, info.ContactId));
				return;
			}
			bool contact_update = m_ContactList.ContainsKey( info.ContactId);
			bool agent_update = m_AgentList.ContainsKey( info.AgentId);
			ContactDescription contact;
			// The filtering below applies only to known contacts. An unknown contact goes straight
			// to the base handler.
			if( m_ContactList.TryGetValue( info.ContactId, out contact))
			{
				ContactAgentActionList csList;
				if( contact.CurrentAgentList.TryGetValue( info.AgentId, out csList))
				{
					AgentContactAction? stateAction = ( AgentContactAction?) csList.Current.Value;
					// If the agent's latest action on this contact is already Completed or
					// Transferred, the event is ignored and the base handler is not called.
					if( stateAction == AgentContactAction.Completed || stateAction == AgentContactAction.Transferred)
					{
						MonitoringLog( string.Format( m_MessageList.Message( 22730), info.AgentId, info.ContactId));
						return;
					}
				}
				else
				{
					// An agent that is not attached to a known contact also makes the handler skip
					// the base call.
					MonitoringLog( string.Format( m_MessageList.Message( 22886), info.AgentId, info.ContactId));
					return;
				}
			}

			base.VoiceDisconnected(info);
			if( contact_update)
			{
				OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Realtime));
			}
			if( agent_update)
			{
				OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.AgentId, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
			}

			if( m_ContactList.TryGetValue( info.ContactId, out contact))
			{
				MonitoringLog( string.Format( m_MessageList.Message( 23030), info.ContactId, contact.CurrentAgentList.Count, contact.IsDisconnected));
				// Retirement here needs two things: no working agents and a contact already marked
				// as disconnected. If either is missing, the contact stays live.
				if( ContactWorkingAgentCount( contact) == 0)
				{
					if( contact.IsDisconnected)
					{
						MonitoringLog( string.Format( m_MessageList.Message( 23230)));
						ContactDescription completedContact;
											
						if( _Contact.TryGetValue( info.ContactId, out completedContact))
						{
							MonitoringLog( string.Format( m_MessageList.Message( 21007), info.ContactId), MonitoringLevel.Error);
							return;
						}
						if( m_Config.ContactKeepHistory)
						{
							_Contact.Add( info.ContactId, contact);
						}

						m_ContactList.Remove( info.ContactId);
						m_ContactInitiatedReceivedTooEarly.Remove( info.ContactId);
						bool r = m_ContactDisconnectedReceivedTooEarly.Remove( info.ContactId);

						OnSupervisionItemRemoved( new SupervisionEventArgs( info.ContactId, SupervisionDataClass.Contact));
						if( m_Config.ContactKeepHistory)
						{
							OnSupervisionItemAdded( new SupervisionEventArgs( info.ContactId, SupervisionDataClass.ContactHistory));
						}
					}
				}
			}
			else
			{
				// Also reached when the contact was unknown from the start, because such contacts
				// pass through to the base handler.
				MonitoringLog( m_MessageList.Message( 21000), MonitoringLevel.Error);
			}
		}

		protected override void ContactTerminated(ContactTerminated info)
		{
			bool contact_update = m_ContactList.ContainsKey( info.ContactId);
			bool agent_update = m_AgentList.ContainsKey( info.AgentId);
			// valid only records whether the agent was attached to the contact, and it is used
			// only in the log line after the base call.
			bool valid = false;

			MonitoringLog( string.Format( m_MessageList.Message( 23337), info.AgentId, info.ContactId));
			
			ContactDescription contact;
			if( m_ContactList.TryGetValue( info.ContactId, out contact))
			{
				ContactAgentActionList agen;
				if( contact.CurrentAgentList.TryGetValue( info.AgentId, out agen))
				{
					MonitoringLog( string.Format( m_MessageList.Message( 23462), info.AgentId, agen.Current.Value.ToString(), info.ContactId));
					valid = true;
				}
				else
				{
					MonitoringLog( string.Format( m_MessageList.Message( 23606), info.AgentId, info.ContactId), MonitoringLevel.Error);
					valid = false;
				}
			}

			base.ContactTerminated( info);
			if( contact_update)
			{
				OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Realtime));
			}
			else
			{
				// An unknown contact, or, in the next branch, an unknown agent, ends the handler
				// after base. A known contact terminated by an unknown agent is therefore never
				// retired here.
				return;
			}
			if( agent_update)
			{
				OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.AgentId, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
			}
			else
			{
				return;
			}

			if( m_ContactList.TryGetValue( info.ContactId, out contact))
			{
				MonitoringLog( string.Format( m_MessageList.Message( 23838), info.ContactId, contact.ContactStateList.Current.Value.ToString(), valid.ToString()));

				// Unlike the two disconnect handlers, retirement here depends on the contact's
				// current state being Completed, not on the working-agent count.
				if( contact.ContactStateList.Current.Value != ContactState.Completed)
				{
					MonitoringLog( string.Format( m_MessageList.Message( 24004), info.ContactId, contact.CurrentAgentList.Count));
					return;
				}
				ContactDescription completedContactA;
				// An id that is already in history is logged as an error, and the contact is left
				// in m_ContactList.
				if( _Contact.TryGetValue( info.ContactId, out completedContactA))
				{
					MonitoringLog( string.Format( m_MessageList.Message( 21007), info.ContactId), MonitoringLevel.Error);
					return;
				}
				MonitoringLog( string.Format( m_MessageList.Message( 24152), info.ContactId));
				if( m_Config.ContactKeepHistory)
				{
					_Contact.Add( info.ContactId, contact);
				}
				bool res = m_ContactList.Remove( info.ContactId);
				bool rem_init = m_ContactInitiatedReceivedTooEarly.Remove( info.ContactId);
				bool rem_dis = m_ContactDisconnectedReceivedTooEarly.Remove( info.ContactId);
				OnSupervisionItemRemoved( new SupervisionEventArgs( info.ContactId, SupervisionDataClass.Contact));
				if( m_Config.ContactKeepHistory)
				{
					OnSupervisionItemAdded( new SupervisionEventArgs( info.ContactId, SupervisionDataClass.ContactHistory));
				}
			}
			else
			{
				MonitoringLog( m_MessageList.Message( 21000), MonitoringLevel.Error);
			}
		}

		protected override void Dequeue(Dequeue info)
		{
			MonitoringLog( string.Format( m_MessageList.Message( 24320), info.ContactId, info.QueueId));
			Inbound inbound;

			// The counters are adjusted before the base call by the signed Adjustment carried in
			// the event. For Direction None, only an error is logged, and the base handler still
			// runs.
			switch( info.Direction)
			{
				case ContactDirection.None:
					MonitoringLog( m_MessageList.Message( 21003), MonitoringLevel.Error);
					break;
				case ContactDirection.Inbound:
					if( _Inbound.TryGetValue( info.ActivityId, out inbound))
					{
						// For inbound, Adjustment changes both the waiting and the active-contact
						// count. For outbound, it changes Waiting only.
						inbound.RealTime.Waiting += info.Adjustment;
						inbound.RealTime.ActiveContacts += info.Adjustment;
					}
					break;
				case ContactDirection.Outbound:
					// The outbound lookup is skipped when ActivityId is null.
					if( info.ActivityId != null)
					{
						Outbound qt;
						if( _Outbound.TryGetValue( info.ActivityId, out qt))
						{
							qt.RealTime.Waiting += info.Adjustment;
						}
					}
					break;
			}

			base.Dequeue(info);
		}

		/// <summary>
		/// Notifies the contact only when it was known before the base call.
		/// </summary>
		protected override void EndIVR(EndIVR info)
		{
			bool update = m_ContactList.ContainsKey( info.ContactId);
			base.EndIVR(info);
			if( update)
			{
				OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Realtime));
			}
		}

		protected override void Enqueue(Enqueue info)
		{
			bool update = m_ContactList.ContainsKey( info.ContactId);

			// remember contact's queue status before calling base Enqueue
			ContactDescription contact;
			// foundCQI records whether the contact already had an entry for this queue before the
			// base call. If it did, the queue statistics below are not incremented a second time.
			bool foundCQI = false;
			if( m_ContactList.TryGetValue( info.ContactId, out contact))
			{
				ContactQueueInformation contactQueueInfo;
				if( contact.CurrentQueueList.TryGetValue( info.QueueId, out contactQueueInfo))
				{
					foundCQI = true;	
				}

				// A disconnected contact is logged and dropped before the base call, so there is
				// no counter change and no notification.
				if( contact.IsDisconnected)
				{
					MonitoringLog( string.Format( m_MessageList.Message( 24423), info.ContactId));
					return;
				}

				switch( contact.Parameters.ContactDirection)
				{
					case ContactDirection.None:
						MonitoringLog( m_MessageList.Message( 21003), MonitoringLevel.Error);
						break;
					case ContactDirection.Inbound:
						Inbound inbound;
						if( _Inbound.TryGetValue( contact.Parameters.ActivityId, out inbound))
						{
							// Direction counters use RepresentativeCountAdjustment alone. The
							// queue counter below adds one more for the contact itself.
							inbound.RealTime.Waiting += info.RepresentativeCountAdjustment;
							inbound.RealTime.ActiveContacts += info.RepresentativeCountAdjustment;
						}
						break;
					case ContactDirection.Outbound:
						Outbound qt;
						if( _Outbound.TryGetValue( contact.Parameters.ActivityId, out qt))
						{
							qt.RealTime.Waiting += info.RepresentativeCountAdjustment;
						}
						break;
				}
			}

			base.Enqueue(info);

			// Notifies the contact if it was known either before or after the base call, so a
			// contact first added by base.Enqueue is included too.
			if( update || m_ContactList.ContainsKey( info.ContactId))
			{
				OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.ContactId, SupervisionDataClass.Contact, SupervisionRefreshType.Realtime));
				if( m_ContactList.TryGetValue( info.ContactId, out contact))
				{
					if( !foundCQI)
					{
						Queue queueStats;
						Inbound inbound;

						if( _Queue.TryGetValue( info.QueueId, out queueStats))
						{
							// For example, an adjustment of 0 raises Waiting by 1, and an
							// adjustment of 2 raises it by 3. MaxQueueSize then keeps the highest
							// Waiting seen so far.
							queueStats.RealTime.Waiting += info.RepresentativeCountAdjustment + 1;
							AddRealTimeTeamQueueInfo( queueStats);
							if( queueStats.RealTime.Waiting > queueStats.History.MaxQueueSize)
							{
								queueStats.History.MaxQueueSize = queueStats.RealTime.Waiting;
							}

							// The oldest enqueue time is stored in whole seconds. Dividing by
							// TicksPerSecond drops the fraction, so 25,000,000 ticks becomes 2,
							// which is rebuilt below as 20,000,000 ticks.
							queueStats.RealTime.OldestEnqueue = GetOldestCurrentContactQueueInformationInQueue( info.QueueId)/TimeSpan.TicksPerSecond;
							// The wait of the oldest contact is the event time minus that rebuilt
							// instant. MaxWaitingTime keeps the largest wait seen so far.
							if( info.UTCDateTime.Subtract( new DateTime( queueStats.RealTime.OldestEnqueue*10000000))>queueStats.History.MaxWaitingTime)
							{
								queueStats.History.MaxWaitingTime = info.UTCDateTime.Subtract( new DateTime( queueStats.RealTime.OldestEnqueue*10000000));
							}
							// A personnel queue shares its id with an agent, so the agent is
							// refreshed instead of a queue entry, and only when that agent is
							// known.
							if( queueStats.Type == QueueType.Personnel)
							{
								if( m_AgentList.ContainsKey( info.QueueId))
								{
									OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.QueueId, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
								}
							}
							else
							{
								OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.QueueId, SupervisionDataClass.Queue, SupervisionRefreshType.Realtime|SupervisionRefreshType.History));
							}

							// The inbound activity's oldest enqueue is recomputed across all of
							// its queues, also in whole seconds.
							if( _Inbound.TryGetValue( contact.Parameters.ActivityId, out inbound))
							{
								inbound.RealTime.OldestEnqueue = GetOldestCurrentContactQueueInformationInActivity( contact.Parameters.ActivityId)/TimeSpan.TicksPerSecond;
								this.OnSupervisionItemChanged( new SupervisionChangeEventArgs( inbound.Id, SupervisionDataClass.Inbound, SupervisionRefreshType.Realtime));
							}
						}
						else
						{
							try
							{
								// For a queue id not seen before, a Queue is created with a
								// placeholder description and the event's queue type, and then
								// gets the same counter updates as an existing queue.
								_Queue.Add( info.QueueId, new Queue());
								_Queue[ info.QueueId].Id = info.QueueId;
								_Queue[ info.QueueId].Description = m_MessageList.Message( 20600);
								_Queue[ info.QueueId].Type = info.QueueType;
								_Queue[ info.QueueId].RealTime.Waiting += info.RepresentativeCountAdjustment + 1;
								if( _Queue[ info.QueueId].RealTime.Waiting > _Queue[ info.QueueId].History.MaxQueueSize)
								{
									_Queue[ info.QueueId].History.MaxQueueSize = _Queue[ info.QueueId].RealTime.Waiting;
								}

								_Queue[ info.QueueId].RealTime.OldestEnqueue = GetOldestCurrentContactQueueInformationInQueue( info.QueueId)/TimeSpan.TicksPerSecond;
								if( info.UTCDateTime.Subtract( new DateTime( _Queue[ info.QueueId].RealTime.OldestEnqueue*10000000)) > _Queue[ info.QueueId].History.MaxWaitingTime)
								{
									_Queue[ info.QueueId].History.MaxWaitingTime = info.UTCDateTime.Subtract( new DateTime( _Queue[ info.QueueId].RealTime.OldestEnqueue*10000000));
								}

								if( _Queue[ info.QueueId].Type == QueueType.Personnel)
								{
									if( m_AgentList.ContainsKey( info.QueueId))
									{
										// A new personnel queue is attached to the matching
										// agent's PersonnelQueue. The existing-queue branch above
										// does not set it.
										m_AgentList[ info.QueueId].PersonnelQueue = _Queue[ info.QueueId];
										OnSupervisionItemChanged( new SupervisionChangeEventArgs( info.QueueId, SupervisionDataClass.Agent, SupervisionRefreshType.Realtime));
									}
								}
								else
								{
									// A new non-personnel queue raises an added event, whereas an
									// existing one raises a changed event with Realtime and
									// History.
									OnSupervisionItemAdded( new SupervisionEventArgs( info.QueueId, SupervisionDataClass.Queue));
								}
								if( _Inbound.TryGetValue( contact.Parameters.ActivityId, out inbound))
								{
									inbound.RealTime.OldestEnqueue = GetOldestCurrentContactQueueInformationInActivity( contact.Parameters.ActivityId)/TimeSpan.TicksPerSecond;
									this.OnSupervisionItemChanged( new SupervisionChangeEventArgs( inbound.Id, SupervisionDataClass.Inbound, SupervisionRefreshType.Realtime));
								}
								MonitoringLog( m_MessageList.Message( 21601), MonitoringLevel.Error);
							}
							catch( Exception e)
							{
								// Any exception while building the new queue is logged as two
								// warnings and not rethrown, so the handler still returns
								// normally.
								MonitoringLog( m_MessageList.Message( 22600), MonitoringLevel.Warning);
								MonitoringLog( e.ToString(), MonitoringLevel.Warning);
							}
						}
					}
					
				}
				else
				{
					// Reached when the contact was known before the base call but is missing
					// afterwards.
					MonitoringLog( m_MessageList.Message( 21000), MonitoringLevel.Error);
				}
			}
			else
			{
				// Neither before nor after the base call was the contact known, so nothing is
				// notified.
				return;
			}
		}
	}
}
