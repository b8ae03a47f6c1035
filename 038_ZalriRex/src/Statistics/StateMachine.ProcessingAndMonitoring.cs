/*
 * Applies agent-to-contact and supervisor events to the state machine's contact table
 * (m_ContactList) and agent table (m_AgentList). The contact handlers look up the contact and
 * agent and stamp CurrentEventId. They move the agent's action on the contact with ValueChange, or
 * the agent's own state with AgentStateChange, and call the matching notifier
 * (AgentContactActionChanged, AgentStateChanged, ContactStateChanged) only when that change
 * returns true. The supervisor handlers add or remove a supervisor on an agent and return the
 * affected agent's key, or null. Consult entries form a queue: tempConsultNew appends one and
 * tempConsultEnd closes the oldest.
 */
using System;
using System.Collections.Generic;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;

namespace ZalriRex.Statistics
{
	public abstract partial class StateMachine
	{
		#region [ .: Protected Methods :.										]

		/// <summary>
		/// Moves the agent on this contact to Talking. The branch depends on the agent's current
		/// action on the contact: on hold, selected or dialing, disconnected, critical error, or
		/// anything else. An agent not yet on the contact goes through optional auto-login, is set
		/// In_Work and gets a new ContactAgentActionList. Every path that does not return early
		/// ends by recomputing the contact state. An unknown contact id is logged with message
		/// 21000 and nothing changes.
		/// </summary>
		protected virtual void AgentProcessing ( AgentProcessing info )
		{
			ContactDescription contact = null;

			if ( m_ContactList.TryGetValue( info.ContactId, out contact ) )
			{
				contact.CurrentEventId  = info.EventId;
				// Cleared on every processing event for a known contact, whatever branch follows.
				contact.IsTransferd = false;

				ContactAgentActionList agent = null;
				if ( contact.CurrentAgentList.TryGetValue(info.AgentId, out agent) )
				{
					MonitoringLog(String.Format(this.m_MessageList.Message(21020), info.AgentId, info.ContactId, agent.Current.Value.ToString(), agent.Role), MonitoringLevel.Information);
			 
					// On hold, both sub-branches record Talking and stamp the agent's event id,
					// but neither moves the agent to In_Work. Only a Transfer-role agent also
					// clears the hold flag.
					if ( contact.IsOnHold )
					{
						if ( agent.Role == AgentContactRole.Transfer )
						{
							contact.IsOnHold = false;
							if (contact.ValueChange( info.AgentId, AgentContactAction.Talking, info.UTCDateTime, info.TimezoneOffset ))
							{
								AgentContactActionChanged( contact, info.AgentId );
							}

							AgentDescription description = null;

							if ( m_AgentList.TryGetValue(info.AgentId, out description))
							{
								description.CurrentEventId  = info.EventId;
							}
							else
							{
								MonitoringLog(m_MessageList.Message(21200),MonitoringLevel.Error);
							}
						}
						else
						{
							if ( contact.ValueChange( info.AgentId, AgentContactAction.Talking, info.UTCDateTime, info.TimezoneOffset ))
							{
								AgentContactActionChanged( contact, info.AgentId );
							}

							AgentDescription description = null;
							if ( m_AgentList.TryGetValue(info.AgentId, out description))
							{
								description.CurrentEventId  = info.EventId;
							}
							else
							{
								MonitoringLog(m_MessageList.Message(21200),MonitoringLevel.Error);
							}
						}
					}
					else if ( agent.Current.Value == AgentContactAction.Selected || agent.Current.Value == AgentContactAction.Dialing || agent.Current.Value == AgentContactAction.CompletedDialing )
					{
						AgentDescription description = null;
						if ( m_AgentList.TryGetValue(info.AgentId, out description))
						{
							description.CurrentEventId  = info.EventId;
							if (description.AgentStateChange ( AgentStates.In_Work, info.UTCDateTime, info.TimezoneOffset, description.Parameters.CurrentPauseId, description.CurrentWaitingId  ))
							{
								this.AgentStateChanged(description);
							}

							if (description.CurrentContacts.ContainsKey( info.ContactId ) == false)
							{
								// The indexer returns the same object as contact, which was found
								// above.
								description.CurrentContacts.Add( info.ContactId, this.m_ContactList[info.ContactId] );;
							}
								// Called here after the contact is linked, and again below after
								// Talking is recorded, so the media check sees both the new link
								// and the new action.
								CheckAgentMediaStates( description );
						}
						else
						{
							MonitoringLog(m_MessageList.Message(21200),MonitoringLevel.Error);
							return;
						}

						contact.CurrentEventId  = info.EventId;
						contact.CurrentAgentList[ info.AgentId ].Role = this.CheckAgentRole (contact, info.AgentId);
						contact.CurrentAgentList[ info.AgentId ].Connected = true;


						if ( contact.ValueChange( info.AgentId, AgentContactAction.Talking, info.UTCDateTime, info.TimezoneOffset ))
						{
							AgentContactActionChanged( contact, info.AgentId );
						}
							CheckAgentMediaStates( description );
					}
					else if ( agent.Current.Value == AgentContactAction.Disconnected  )
					{
						MonitoringLog(String.Format(this.m_MessageList.Message(21250), info.AgentId, info.ContactId),MonitoringLevel.Information);
						// If the contact is not yet marked disconnected but dialing has finished,
						// AgentReady and ContactTerminated events are built from this event's ids
						// and timestamp. They are passed to the normal handlers as if they had
						// arrived from outside.
						if ( !contact.IsDisconnected )
						{
							if ( contact.IsDialingFinished )
							{
							
								MonitoringLog(String.Format(this.m_MessageList.Message(21270), info.AgentId, info.ContactId),MonitoringLevel.Information);
		
								AgentReady Ready = new AgentReady();
								Ready.AgentId	 = info.AgentId;
								Ready.EventId	 = info.EventId;
								Ready.Media		 = contact.Parameters.ContactType;
								Ready.ServerId	 = info.ServerId;
								Ready.SiteId	 = info.SiteId;							
								Ready.TeamId	 = info.TeamId;
								Ready.TimezoneOffset = info.TimezoneOffset;
								Ready.UTCDateTime= info.UTCDateTime;

								this.AgentReady(Ready);

								ContactTerminated Termnated	= new ContactTerminated();
								Termnated.AgentId = info.AgentId;
								Termnated.ContactId = info.ContactId;
								Termnated.EventId = info.EventId;
								Termnated.ServerId = info.ServerId;
								Termnated.SiteId = info.SiteId;
								Termnated.TimezoneOffset = info.TimezoneOffset;
								Termnated.UTCDateTime = info.UTCDateTime;

								this.ContactTerminated(Termnated);
							}
						}

						// The flags are read after the synthesized events above have run, so their
						// effects count here. The agent is re-attached unless the contact is
						// disconnected, dialing is finished and the mode is not progressive. In
						// ProgressiveMode it is re-attached with any flag values. With both flags
						// true in any other mode, nothing further happens.
						if ( !(contact.IsDisconnected &&  contact.IsDialingFinished && contact.Parameters.DialingMode != OutboundMode.ProgressiveMode) )
						{
							MonitoringLog(String.Format(this.m_MessageList.Message(21280), info.AgentId, info.ContactId),MonitoringLevel.Information);
						
							// The entry existed at the lookup above. It is rebuilt here only if
							// one of the calls made since removed it.
							if ( contact.CurrentAgentList.ContainsKey( info.AgentId ) == false)
							{
								contact.CurrentAgentList.Add(info.AgentId,new ContactAgentActionList());
								contact.CurrentAgentList[ info.AgentId ].AgentId		= info.AgentId;
								contact.CurrentAgentList[ info.AgentId ].TeamId		= info.TeamId;
								contact.CurrentAgentList[ info.AgentId ].Role = this.CheckAgentRole (contact, info.AgentId);
								contact.CurrentAgentList[ info.AgentId ].Connected = true;
								agent = contact.CurrentAgentList[ info.AgentId ];
							}

							if ( contact.ValueChange( info.AgentId, AgentContactAction.Talking, info.UTCDateTime, info.TimezoneOffset ))
							{
								AgentContactActionChanged( contact, info.AgentId );
							}

							AgentDescription description = null;
							if ( m_AgentList.TryGetValue(info.AgentId, out description) )
							{
								description.CurrentEventId  = info.EventId;
								if (description.AgentStateChange ( AgentStates.In_Work, info.UTCDateTime, info.TimezoneOffset, description.Parameters.CurrentPauseId, description.CurrentWaitingId ))
								{
									// The handler's return value is not used.
									bool temp = this.AgentStateChanged(description);
								}
								if ( description.CurrentContacts.ContainsKey( info.ContactId ) == false )
								{
									description.CurrentContacts.Add( info.ContactId, this.m_ContactList[info.ContactId] );;
								}

								CheckAgentMediaStates( description );
							}
							else
							{
								MonitoringLog(m_MessageList.Message(21200),MonitoringLevel.Error);
								return;
							}
						}						
					}
					else if ( agent.Current.Value == AgentContactAction.CriticalError )
					{
						MonitoringLog(String.Format(this.m_MessageList.Message(21263), info.ContactId, info.AgentId), MonitoringLevel.Information);
					}
					else
					{
						// Any other current action, such as Talking, is logged as an error without
						// changing the agent. The contact state is still recomputed.
						MonitoringLog( String.Format( m_MessageList.Message(21265), info.ContactId, info.AgentId), MonitoringLevel.Error );
					}

				}
				else
				{
					// The agent is new to this contact. With AutoLoginAgent set, an unknown agent
					// is logged in as Voice8 before the lookup below, so that lookup can succeed.
					if (m_AgentList.ContainsKey(info.AgentId) == false)
					{
						if ( m_Config.AutoLoginAgent )
						{
							this.AutoLoginAgent( info.AgentId, info.ServerId, info.SiteId, info.TimezoneOffset, info.UTCDateTime, MediaType.Voice8 );
						}
					}
				
					AgentDescription description = null;

					if ( m_AgentList.TryGetValue(info.AgentId, out description) )
					{
						description.CurrentEventId  = info.EventId;
						if (description.AgentStateChange ( AgentStates.In_Work, info.UTCDateTime, info.TimezoneOffset, description.Parameters.CurrentPauseId, description.CurrentWaitingId ))
						{
							bool temp = this.AgentStateChanged(description);
						}
						if ( description.CurrentContacts.ContainsKey( info.ContactId ) == false )
						{
							description.CurrentContacts.Add( info.ContactId, this.m_ContactList[info.ContactId]  );;
						}
						CheckAgentMediaStates( description );
					}
					else
					{
						MonitoringLog(m_MessageList.Message(21200),MonitoringLevel.Error);
						// Returning here leaves the contact without this agent entry and skips the
						// contact-state recompute.
						return;
					}

					contact.CurrentEventId  = info.EventId;

					// Set once, while it is still 0. It holds the milliseconds from the start of
					// the contact's latest state-history entry to this event. Example: state
					// started 10:00:00.000 and the event is at 10:00:02.500, giving 2500. History
					// must hold at least one entry.
					if ( contact.RecordingMarker == 0 )
					{
						contact.RecordingMarker = Convert.ToInt64( info.UTCDateTime.Subtract( contact.ContactStateList.History[ contact.ContactStateList.History.Count-1 ].StartTime ).TotalMilliseconds );
					}

					// TryGetValue above found no entry for this agent, so Add does not meet a
					// duplicate key.
					contact.CurrentAgentList.Add(info.AgentId,new ContactAgentActionList());
					contact.CurrentAgentList[ info.AgentId ].AgentId		= info.AgentId;
					contact.CurrentAgentList[ info.AgentId ].TeamId		= info.TeamId;
					contact.CurrentAgentList[ info.AgentId ].Role = this.CheckAgentRole (contact, info.AgentId);
					contact.CurrentAgentList[ info.AgentId ].Connected = true;

					// The configured queue/IVR stop runs before Talking is recorded for the new
					// agent.
					if ( m_Config.AutoStopQueueIvrAfterAgentProcessing )
					{
						ContactIsDiconnected( contact, info.UTCDateTime, info.TimezoneOffset );
					}

					if ( contact.ValueChange( info.AgentId, AgentContactAction.Talking, info.UTCDateTime, info.TimezoneOffset ))
					{
						AgentContactActionChanged( contact, info.AgentId );
					}
				}

				// CheckContactState derives the contact's state from its current agents and flags.
				// ContactStateChanged fires only when ValueChange reports a real change.
				if ( this.m_ContactList[ info.ContactId ].ValueChange( this.CheckContactState( this.m_ContactList[ info.ContactId ] ), info.UTCDateTime, info.TimezoneOffset) == true )
				{
					this.ContactStateChanged( this.m_ContactList[ info.ContactId ] );
				}
			}
			else
			{
				MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Records an agent being selected for an outbound contact. An agent already on the contact
		/// is moved back to Selected only if its current action is CompletedDialing; any other
		/// action leaves it untouched. A new agent is added as Selected. Unlike AgentProcessing,
		/// this handler never changes the agent's own state and never recomputes the contact state.
		/// </summary>
		protected virtual void AgentDialing ( AgentDialing info )
		{
			ContactDescription contact = null;
			if ( m_ContactList.TryGetValue(info.ContactId, out contact) )
			{
				contact.CurrentEventId  = info.EventId;
				
				// Optional auto-login so the agent lookups below can find the agent.
				if (m_AgentList.ContainsKey(info.AgentId) == false)
				{
					if ( m_Config.AutoLoginAgent )
					{
						this.AutoLoginAgent( info.AgentId, info.ServerId, info.SiteId, info.TimezoneOffset, info.UTCDateTime, MediaType.Voice8 );
					}
				}
				ContactAgentActionList agent =  null;

				if ( contact.CurrentAgentList.TryGetValue( info.AgentId, out agent ) )
				{
					if ( agent.Current.Value == AgentContactAction.CompletedDialing )
					{
						agent.TeamId		= info.TeamId;
						if ( contact.ValueChange( info.AgentId, AgentContactAction.Selected, info.UTCDateTime, info.TimezoneOffset ))
						{
							AgentContactActionChanged( contact, info.AgentId );
						}

						AgentDescription description = null;

						if ( m_AgentList.TryGetValue(info.AgentId, out description) )
						{
							description.CurrentEventId  = info.EventId;
							if (description.CurrentContacts.ContainsKey( info.ContactId ) == false)
							{
								description.CurrentContacts.Add( info.ContactId, m_ContactList[info.ContactId] );;
							}
							CheckAgentMediaStates( description );
						}
						else
						{
							MonitoringLog(m_MessageList.Message(21200),MonitoringLevel.Error);
							return;
						}
					}
				}
				else
				{
					// The new entry gets AgentId and TeamId here, while Role and Connected are set
					// only when AgentProcessing later sees the agent.
					contact.CurrentAgentList.Add(info.AgentId,new ContactAgentActionList());

					contact.CurrentAgentList[ info.AgentId ].AgentId		= info.AgentId;
					contact.CurrentAgentList[ info.AgentId ].TeamId		= info.TeamId;

					if ( contact.ValueChange( info.AgentId, AgentContactAction.Selected, info.UTCDateTime, info.TimezoneOffset ))
					{
						AgentContactActionChanged( contact, info.AgentId );
					}

					AgentDescription description = null;
					if ( m_AgentList.TryGetValue(info.AgentId, out description) )
					{
						description.CurrentEventId  = info.EventId;
				
						if (description.CurrentContacts.ContainsKey( info.ContactId ) == false)
						{
							description.CurrentContacts.Add( info.ContactId, m_ContactList[info.ContactId] );;
						}
						CheckAgentMediaStates( description );
					}
					else
					{
						MonitoringLog( m_MessageList.Message(21200),MonitoringLevel.Error);
						return;
					}
				}
			}
			else
			{
				MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Handles a failed reach of an agent. In ProgressiveMode the agent's action becomes
		/// CompletedDialing whatever it was, and the agent stays on the contact. In other modes
		/// only a Selected or Dialing agent becomes Unreachable; it is detached from the agent's
		/// contacts and moved from the current agents to the history list. Any other action is
		/// logged as an error.
		/// </summary>
		protected virtual void AgentUnreachable ( AgentUnreachable info )
		{
			ContactDescription contact = null;

			if ( m_ContactList.TryGetValue(info.ContactId, out contact) )
			{
				contact.CurrentEventId  = info.EventId;
		
				ContactAgentActionList agent = null;
				if ( contact.CurrentAgentList.TryGetValue(info.AgentId, out agent) )
				{
					if ( contact.Parameters.DialingMode == OutboundMode.ProgressiveMode )
					{
						if (contact.ValueChange( info.AgentId, AgentContactAction.CompletedDialing, info.UTCDateTime, info.TimezoneOffset ))
						{
							this.AgentContactActionChanged( contact, info.AgentId );
							// If ValueChange reports no change, control falls through to the end
							// of the method, with the same result.
							return;
						}
					}
					else
					{
						if ( agent.Current.Value == AgentContactAction.Selected || agent.Current.Value == AgentContactAction.Dialing )
						{
							if (contact.ValueChange( info.AgentId, AgentContactAction.Unreachable, info.UTCDateTime, info.TimezoneOffset ))
							{
								this.AgentContactActionChanged( contact, info.AgentId );
							}

							// Uses the AgentList property rather than the m_AgentList field used
							// elsewhere in this file.
							if ( this.AgentList.ContainsKey( info.AgentId ))
							{
								if ( this.AgentList[ info.AgentId ].CurrentContacts.ContainsKey( info.ContactId ) )
								{
									// ContactRemovedFromAgent is notified only when the contact is
									// still active for this agent. The link is removed in either
									// case.
									if ( this.AgentList[ info.AgentId ].CurrentContacts[ info.ContactId ].GetActive( info.AgentId ) )
									{
										this.ContactRemovedFromAgent( AgentList[ info.AgentId ], this.AgentList[ info.AgentId ].CurrentContacts[ info.ContactId ], info.TimezoneOffset, info.UTCDateTime );
									}

									this.AgentList[ info.AgentId ].CurrentContacts.Remove( info.ContactId );
								}
							}
						
							// The history keeps the same entry object, including the Unreachable
							// action just recorded.
							contact.HistoryAgentList.Add(agent);
							
							contact.CurrentAgentList.Remove(info.AgentId);


							return;
						}
						else
						{
							MonitoringLog( String.Format(m_MessageList.Message(21251), info.ContactId, info.AgentId ),MonitoringLevel.Error);
							return;
						}
					}
				}
				else
				{
					MonitoringLog( String.Format(this.m_MessageList.Message(21250), info.ContactId, info.AgentId ),MonitoringLevel.Error);
					return;
				}

			}
			else
			{
				MonitoringLog(m_MessageList.Message(21000), MonitoringLevel.Error);
			}
		}
		/// <summary>
		/// Replaces an agent's teams with the semicolon-separated TeamId, and clears them when
		/// TeamId is null or blank. Example: "A;B" gives ["A","B"]. Split does not trim, so "A; B"
		/// gives "A" and " B". The team aggregates are refreshed only for a Logged_in or Ready
		/// agent. The new state is logged for every known agent.
		/// </summary>
		protected virtual void AgentTeamChange ( AgentTeamChange info )
		{
			AgentDescription agent = null;
			if ( AgentList.TryGetValue( info.AgentId, out agent ) )
			{
				// The copy is taken before Teams is replaced, so UpdateTeam_AgentInfo can compare
				// the old teams with the new ones.
				string[] oldTeams = agent.Parameters.Teams.ToArray();
				if ( info.TeamId == null || info.TeamId.Trim() == "" )
				{
					agent.Parameters.Teams = new List<string>();
				}
				else
				{
					agent.Parameters.Teams = new List<string>( info.TeamId.Split(';') );
				}

				bool TeamInfoChanged = false;

				// In any other state the teams are replaced but no team totals are recalculated.
				if ( this.m_AgentList[ info.AgentId ].AgentStateList.Current.Value == AgentStates.Logged_in || this.m_AgentList[ info.AgentId ].AgentStateList.Current.Value == AgentStates.Ready )
				{
					this.UpdateTeam_AgentInfo( this.m_AgentList[ info.AgentId ], oldTeams );
					TeamInfoChanged = true;
				}
				if ( TeamInfoChanged )
				{
					CalculateRealTimeTeamAgentInfo( this.m_AgentList[ info.AgentId ] );
				}
				this.MonitoringLog( String.Format( m_MessageList.Message( 21034 ), info.AgentId, this.m_AgentList[ info.AgentId ].AgentStateList.Current.Value.ToString()  ), MonitoringLevel.Information );
			}
			else
			{
				MonitoringLog( m_MessageList.Message(21200), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Here info.AgentId is the supervisor. The agents are scanned in dictionary order, and the
		/// key of the first agent that drops this supervisor is returned. The scan stops there, so
		/// a supervisor on several agents is removed from only one per call. Returns null if no
		/// agent had the supervisor.
		/// </summary>
		protected virtual string MonitorEnd ( MonitorEnd info )
		{
		

			foreach(System.Collections.Generic.KeyValuePair<string,  AgentDescription> KVP in this.m_AgentList)
			{
				if (KVP.Value.RemoveMonitoringSup( info.AgentId ))
				{
					return KVP.Key;
				}
			}
			return null;
		}
		/// <summary>
		/// Returns SpiedAgentId whenever the spied agent exists, even when AddMonitoringSup returns
		/// false. Returns null for an unknown agent.
		/// </summary>
		protected virtual string MonitorStart ( MonitorStart info )
		{
			AgentDescription monitored = null;

			this.m_AgentList.TryGetValue( info.SpiedAgentId, out monitored );

			if ( monitored != null )
			{
				bool retval = monitored.AddMonitoringSup( info.AgentId );
				return info.SpiedAgentId;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Same first-match scan as MonitorEnd, for listening supervisors.
		/// </summary>
		protected virtual string VoiceListeningStop ( VoiceListeningStop info )
		{
			foreach(System.Collections.Generic.KeyValuePair<string,  AgentDescription> KVP in this.m_AgentList)
			{
				if (KVP.Value.RemoveListeningSup( info.AgentId ))
				{
					return KVP.Key;
				}
			}

			return null;
		}
		/// <summary>
		/// Supervisor listeninfg start request processed
		/// </summary>
		protected virtual string VoiceListeningStart ( VoiceListeningStart info )
		{
			// The spied agent's id is returned whenever it exists, whatever AddListeningSup
			// returned.
			AgentDescription monitored = null;

			this.m_AgentList.TryGetValue( info.SpiedAgentId, out monitored );

			if ( monitored != null )
			{
				bool retval = monitored.AddListeningSup( info.AgentId );
				return info.SpiedAgentId;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Same first-match scan as MonitorEnd, for screen-viewing supervisors.
		/// </summary>
		protected virtual string ViewScreenStop ( ViewScreenStop info )
		{
			foreach(System.Collections.Generic.KeyValuePair<string,  AgentDescription> KVP in this.m_AgentList)
			{
				if (KVP.Value.RemoveViewingSup( info.AgentId ))
				{
					return KVP.Key;
				}
			}

			return null;
		}

		/// <summary>
		/// Only the looked-up agent object decides the result; the exits flag is not read.
		/// </summary>
		protected virtual string ViewScreenStart ( ViewScreenStart info )
		{

			AgentDescription monitored = null;

			bool exits =  this.m_AgentList.TryGetValue( info.SpiedAgentId, out monitored );

			if ( monitored != null )
			{
				bool retval = monitored.AddViewingSup( info.AgentId );
				return info.SpiedAgentId;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Does nothing here; being virtual, a derived class may handle the warning.
		/// </summary>
		protected virtual void MonitorWarning(MonitorWarning info)
		{

		}

		/// <summary>
		/// Unlike the monitor handlers, info.AgentId is the recorded agent and RequestorSup is the
		/// supervisor. Returns the agent id whenever the agent exists.
		/// </summary>
		protected virtual string AddRecordingRequest ( AddRecordingRequest info )
		{
			AgentDescription monitored = null;
			m_AgentList.TryGetValue( info.AgentId, out monitored );

			if ( monitored != null )
			{
				bool retval = monitored.AddRecordingSup( info.RequestorSup );
				return info.AgentId;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Mirrors AddRecordingRequest. The result of RemoveRecordingSup is not used.
		/// </summary>
		protected virtual string RemoveRecordingRequest ( RemoveRecordingRequest info )
		{
			AgentDescription monitored = null;
			bool found =  m_AgentList.TryGetValue( info.AgentId, out monitored );


			if ( monitored != null )
			{
				bool retval = monitored.RemoveRecordingSup( info.RequestorSup );
				return info.AgentId;
			}
			else
			{
				return null;
			}
		}


		/// <summary>
		/// Closes the oldest consult on the contact. If that consult is a forward, the method
		/// returns before anything else changes. Otherwise IsTransferd takes info.Transfer, and the
		/// contact state is recomputed when it is true. The entry's durations are stored and the
		/// entry moves to HistoryConsultList.
		/// </summary>
		protected virtual void tempConsultEnd ( tempConsultEnd info ) 
		{
			ContactDescription contact = null;

			if ( m_ContactList.TryGetValue(info.ContactId, out contact) )
			{
				contact.CurrentEventId  = info.EventId;
				if (contact.CurrentConsultList.Count > 0)
				{
					if (contact.CurrentConsultList[0].IsForward)
					{
						return;
					}
				}
				contact.IsTransferd = info.Transfer;
				// The recompute runs even when the consult list is empty.
				if (contact.IsTransferd == true)
				{
					if ( this.m_ContactList[ info.ContactId ].ValueChange( this.CheckContactState( this.m_ContactList[ info.ContactId ] ), info.UTCDateTime, info.TimezoneOffset) == true )
					{
						this.ContactStateChanged( this.m_ContactList[ info.ContactId ] );
					}

				}

				if (contact.CurrentConsultList.Count<1)
				{
					return;
				}

				contact.CurrentConsultList[0].Transfered = info.Transfer;

				try
				{
					// DateTime.MaxValue means the time was never set, so that duration is left
					// unchanged. Durations are whole seconds: connect at 10:00:00 and end at
					// 10:01:30.4 give 90, since Convert.ToInt32 rounds to the nearest integer,
					// with halves to even.
					if (contact.CurrentConsultList[0].ConnectDateTimeValue != DateTime.MaxValue)
					{
						contact.CurrentConsultList[0].ConsultDuration   = Convert.ToInt32( info.UTCDateTime.Subtract(contact.CurrentConsultList[0].ConnectDateTimeValue).TotalSeconds );
					}

					if (contact.CurrentConsultList[0].ConferenceStart != DateTime.MaxValue)
					{
						contact.CurrentConsultList[0].ConferenceDuration   = Convert.ToInt32( info.UTCDateTime.Subtract(contact.CurrentConsultList[0].ConferenceStart).TotalSeconds );
					}
				}
				catch (Exception)
				{
					// On an exception only ConsultDuration is reset to 0. A ConferenceDuration
					// already written stays.
					MonitoringLog( m_MessageList.Message(21210),MonitoringLevel.Error);
					contact.CurrentConsultList[0].ConsultDuration   =0;
				}

				contact.HistoryConsultList.Add(contact.CurrentConsultList[0]);
				contact.CurrentConsultList.RemoveAt(0);
			}
			else
			{
				MonitoringLog(m_MessageList.Message(21000),MonitoringLevel.Error);
			}

		}
		/// <summary>
		/// Stops any transfer in progress on the contact before appending a new consult.
		/// tempConsultEnd always takes index 0, so consults close in the order they were opened.
		/// </summary>
		protected virtual void tempConsultNew (tempConsultNew info ) 
		{
			ContactDescription contact = null;

			if ( m_ContactList.TryGetValue(info.ContactId, out contact) )
			{
				contact.CurrentEventId  = info.EventId;

				StopCurrentTransfer( contact, info.UTCDateTime, info.TimezoneOffset );

				ContactConsultItem consultitem = new ContactConsultItem();
				consultitem.Destination		= info.Destination;
				consultitem.DateTimeValue		= info.UTCDateTime;
				consultitem.TimeZone		= info.TimezoneOffset;
				consultitem.Originator		= info.Originator;
				consultitem.RecordingId = info.RecordingId;
				consultitem.DestinationIsInternal = info.DestinationIsInternal;

				contact.CurrentConsultList.Add(consultitem);
		
			}
			else
			{
				MonitoringLog(m_MessageList.Message(21000),MonitoringLevel.Error);
			}

		}

		/// <summary>
		/// Appends a reconnect record to the contact. It changes no agent or contact state and does
		/// not stop a current transfer.
		/// </summary>
		protected virtual void Reconnect ( Reconnect info ) 
		{
			ContactDescription contact = null;

			if ( m_ContactList.TryGetValue(info.ContactId, out contact) )
			{
				contact.CurrentEventId  = info.EventId;

				ContactReconnectItem consultitem = new ContactReconnectItem();
				consultitem.Destination		= info.Destination;
				consultitem.DateTimeValue		= info.UTCDateTime;
				consultitem.TimeZone		= info.TimezoneOffset;
				consultitem.Originator		= info.Originator;

				contact.CurrentReconnectList.Add(consultitem);
		
			}
			else
			{
				MonitoringLog(m_MessageList.Message(21000),MonitoringLevel.Error);
			}

		}


		#endregion
	}


}
