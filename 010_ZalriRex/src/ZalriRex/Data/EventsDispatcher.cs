/*
 * Turns Dispatcher notifications into typed event records and hands each one to the matching
 * method on an EventShipping instance. Three kinds of input arrive. Event triggers carry a
 * DispatcherEventInfo, a trigger id and a loosely typed parameters object. Item-data changes carry
 * an item type, id, data key and value. Item add and remove calls carry just the item type and id.
 * Handlers filter on the source item type, read extra agent or contact data from the shared
 * DispatcherClient where needed, stamp a time, and ship the record. Most handlers catch every
 * exception and report it through Log rather than letting it reach the Dispatcher. Both
 * collaborators must be set, by constructor or property, before any handler runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalriRex;
using ZalriRex.Dispatcher;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using System.Data.SqlTypes;

namespace ZalriRex.Data
{
	/// <summary>
	/// Implements event sinks. Together with an Dispatcher.DispatcherClient it can manage asynchronous events for the EventServer's EventShipping class
	/// </summary>
	/// <remarks>
	/// It's all set up so that you can sub class it and change the individual
	/// event handlers as you see fit.  The base implementation just manages the
	/// events
	/// </remarks>
	public class EventsDispatcher
	{
		/// <summary>
		/// Filled on first read of Monitoring and reused after that; the setter can replace it at
		/// any time.
		/// </summary>
		IMonitoring _monitor = null;

		/// <summary>
		/// Used only for GetItemData lookups that add agent roles, extension, IP address, teams and
		/// contact metadata to outgoing records.
		/// </summary>
		DispatcherClient _DispatcherClient;

		/// <summary>
		/// Every record built here is passed to one of its methods. Nothing is queued or buffered
		/// locally, so a slow or throwing shipper directly affects the calling handler.
		/// </summary>
		EventShipping _EventShipping;

		/// <summary>
		/// Starts true, so verbose per-event lines are written from construction until a caller
		/// switches it off.
		/// </summary>
		bool _DebugActive = true;

		/// <summary>
		/// Stores both references without null checks. A null here only surfaces later, as an
		/// exception inside a handler, where most handlers log it and drop the event.
		/// </summary>
		public EventsDispatcher(DispatcherClient dispatcherClient, EventShipping eventShipping)
		{
			_DispatcherClient = dispatcherClient;
			_EventShipping = eventShipping;
		}

		/// <summary>
		/// Resolves the monitor lazily in two steps. It first looks in the current AppDomain data
		/// slot named by ProcessMonitoring. If that slot is empty or holds another type, it creates
		/// an instance from a type name.
		/// </summary>
		public IMonitoring Monitoring
		{
			get
			{
				if (_monitor == null)
				{
					// The 'as' cast turns a slot that holds a non-IMonitoring object into null,
					// which then falls through to the created fallback instance.
					_monitor = AppDomain.CurrentDomain.GetData(WellKnownValueNames.ProcessMonitoring) as IMonitoring;
				}

				if (_monitor == null)
				{
					// Type.GetType resolves the assembly-qualified name at run time; the created
					// object is cast to IMonitoring the same way as the slot value.
					_monitor = Activator.CreateInstance(Type.GetType(
						WellKnown.ApplicationServerMonitoring.EventlogActiveMonitoring)) as IMonitoring;

					// The log level is set only on this fallback instance, so a monitor supplied
					// through the AppDomain slot or the setter keeps its own level.
					_monitor.LogLevel = MonitoringLevel.VerboseWarning |
						MonitoringLevel.InformationWarning | MonitoringLevel.Warning | MonitoringLevel.Error;
				}

				return _monitor;
			}
			set
			{
				_monitor = value;
			}
		}

		/// <summary>
		/// Swapping the client affects the next lookup of any handler; records already shipped are
		/// not revisited.
		/// </summary>
		public DispatcherClient DispatcherClient
		{
			get
			{
				return _DispatcherClient;
			}
			set
			{
				_DispatcherClient = value;
			}
		}

		/// <summary>
		/// Replacing this redirects all later records, including follow-up events built inside
		/// OnStateEvent.
		/// </summary>
		public EventShipping EventShipping
		{
			get
			{
				return _EventShipping;
			}
			set
			{
				_EventShipping = value;
			}
		}


		/// <summary>
		/// Read only by Log, so it has no effect on the lines that handlers write by calling
		/// Monitoring.Log directly.
		/// </summary>
		public bool DebugActive
		{
			get { return _DebugActive; }
			set { _DebugActive = value; }
		}

		/// <summary>
		/// Filters by DebugActive. When it is true, every message goes to the Event trace category
		/// at its given level. When it is false, only Information and Error messages are written,
		/// to the EventError category. VerboseWarning and Warning messages are then dropped; for
		/// example, the unknown-event-class warning in OnStateEvent disappears once debugging is
		/// off.
		/// </summary>
		void Log(string text, MonitoringLevel monitoringLevel)
		{
			if (_DebugActive)
			{
				this.Monitoring.Log(text, WellKnown.Trace.Event, monitoringLevel);
			} 
			else if (monitoringLevel == MonitoringLevel.Information || monitoringLevel == MonitoringLevel.Error)
			{
				// Error-level failure reports from the catch blocks reach this branch, so handler
				// failures stay visible with debugging off.
				this.Monitoring.Log(text, WellKnown.Trace.EventError, monitoringLevel);
			}
		}


		/// <summary>
		/// Needs no Dispatcher lookup: all quality figures come in as typed arguments and are
		/// copied unchanged. The agent id comes from eventInfo.SourceId and the time from the event
		/// itself.
		/// </summary>
		public void OnAgentSoftphoneNetworkInfo(DispatcherEventInfo eventInfo, string contactId, string phoneSessionId,
			int qualityLevel, int avgInputBitRate, int avgOutputBitRate, int avgJitter, int maxJitter,
			int avgLoss, int maxLoss, bool intermediate)
		{
			// TimeSpan(0, minutes, 0) reads EventUtcOffset as minutes. An offset of 120 becomes
			// 02:00:00 and -330 becomes -05:30:00. The same conversion is used by every handler
			// that takes a DispatcherEventInfo.
			var e = new AgentSoftphoneNetworkInfo
			{
				EventId = 0,
				UTCDateTime = eventInfo.EventUtcTime,
				TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
				SiteId = "",
				ServerId = "",
				AgentId = eventInfo.SourceId,
				ContactId = contactId,
				SoftphoneSessionId = phoneSessionId,
				SoftphoneQualityLevel = qualityLevel,
				SoftphoneAvgInputBitRate = avgInputBitRate,
				SoftphoneAvgOutputBitRate = avgOutputBitRate,
				SoftphoneAvgJitter = avgJitter,
				SoftphoneMaxJitter = maxJitter,
				SoftphoneAvgLoss = avgLoss,
				SoftphoneMaxLoss = maxLoss,
				SoftphoneIntermediate = intermediate,
			};

			// No try/catch surrounds this method, so an exception from the shipper goes back to
			// the caller.
			_EventShipping.AgentSoftphoneNetworkInfo(e);
		}

		/// <summary>
		/// Splits one availability list into up to two events. Available media are OR-ed into an
		/// AgentReady mask and unavailable media into an AgentNotReady mask. For example, Voice and
		/// Chat available with Email unavailable ships AgentReady(Voice|Chat) and then
		/// AgentNotReady(Email). An empty list ships nothing.
		/// </summary>
		public void OnAgentAvailable(DispatcherEventInfo eventInfo, IEnumerable<AgentMediaAvailability> availabilities)
		{
			MediaType readyFlags = MediaType.None;
            // The sequence is enumerated twice, here and again for the unavailable pass, so it
            // must be re-enumerable and yield the same items both times.
            foreach (AgentMediaAvailability a in availabilities.Where(a => a.Available))
			{
                readyFlags |= a.MediaType;
			}

			// A mask of None means no media were available, and the ready event and its team
			// lookups are skipped entirely.
			if (readyFlags != MediaType.None)
			{
				// Two separate agent lookups: a single viewable-teams string and an array of
				// administered teams. Neither lookup is guarded, so a throwing client propagates
				// out of this method.
				var teamId = DispatcherClient.GetItemData(
					DispatcherItemTypes.Agent, eventInfo.SourceId, Keys.ViewableTeamsString) as string;
				var teams = DispatcherClient.GetItemData(
					DispatcherItemTypes.Agent, eventInfo.SourceId, "inAdministeredTeam") as string[];

				var e = new AgentReady()
				{
					EventId = 0,
					UTCDateTime = eventInfo.EventUtcTime,
					TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
					SiteId = "",
					ServerId = "",
					AgentId = eventInfo.SourceId,
					Media = readyFlags,
				};

				// The administered-teams array wins when present and is joined with commas, so
				// ["T1","T2"] gives "T1,T2". The viewable-teams string is used only when the array
				// is missing. With both missing, TeamId is an empty string rather than null.
				if (teams == null && teamId == null)
					e.TeamId = "";
				else if (teams == null)
					e.TeamId = teamId;
				else
					e.TeamId = String.Join(",", teams);

				_EventShipping.AgentReady(e);
			}

			// The mask is reset before the second pass; without this, ready media would also be
			// reported as not ready.
			readyFlags = MediaType.None;
            foreach (AgentMediaAvailability a in availabilities.Where(a => a.Available == false))
			{
                readyFlags |= a.MediaType;
			}

			// The ready and not-ready events share the same source timestamp, and ready is always
			// shipped first when both apply.
			if (readyFlags != MediaType.None)
			{
				var e = new AgentNotReady()
				{
					EventId = 0,
					UTCDateTime = eventInfo.EventUtcTime,
					TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
					SiteId = "",
					ServerId = "",
					AgentId = eventInfo.SourceId,
					Media = readyFlags,
				};
				{
					_EventShipping.AgentNotReady(e);
				}
			}
		}

		/// <summary>
		/// An item-data handler: it reacts to a changed pause code on an agent. Only a non-empty
		/// string value produces an event, so clearing the pause code (null or "") or storing a
		/// non-string ships nothing and is not logged.
		/// </summary>
		public void OnSetPauseCodeId(DispatcherItemTypes sourceItem, string sourceId, string dataKey, object dataValue)
		{
			try
			{
				if (sourceItem == DispatcherItemTypes.Agent)
				{
					if (!string.IsNullOrEmpty(dataValue as string))
					{
						Log(string.Format("{0} {1} {2}", sourceItem.ToString(), sourceId, dataKey), MonitoringLevel.VerboseWarning);

						// Item-data changes carry no event time, so the local clock is read once
						// and split into a UTC time and the current zone offset. A local 14:00 in
						// a UTC+2 zone gives UTCDateTime 12:00 and offset 02:00.
						DateTime t = DateTime.Now;
						AgentSetPauseCodeId e = new AgentSetPauseCodeId()
						{
							EventId = 0,
							UTCDateTime = t.ToUniversalTime(),
							TimezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(t),
							SiteId = "",
							ServerId = "",
							AgentId = sourceId,
							PauseReasonId = dataValue as string,
						};
						{
							_EventShipping.AgentSetPauseCodeId(e);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log AgentSetPauseCodeId event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Unlike OnSetPauseCodeId, this handler logs before filtering and ships for any agent
		/// change, including a null or non-string value, which becomes a null ReasonId.
		/// </summary>
		public void OnSetWaitingCodeId(DispatcherItemTypes sourceItem, string sourceId, string dataKey, object dataValue)
		{
			try
			{
				// The key and ids are logged, not the value itself.
				Log(string.Format("{0} {1} {2}", sourceItem.ToString(), sourceId, dataKey), MonitoringLevel.VerboseWarning);

				if (sourceItem == DispatcherItemTypes.Agent)
				{
					DateTime t = DateTime.Now;
					AgentSetWaitingCodeId e = new AgentSetWaitingCodeId()
					{
						EventId = 0,
						UTCDateTime = t.ToUniversalTime(),
						TimezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(t),
						SiteId = "",
						ServerId = "",
						AgentId = sourceId,
						ReasonId = dataValue as string,
					};
					{
						_EventShipping.AgentSetWaitingCodeId(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log AgentSetWaitingCodeId event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Handles session open and close triggers for agents. A parameters value equal to
		/// SessionEventThr.Open ships AgentLogin. Any other value ships AgentLogout. A null
		/// parameters makes the ToString call in the first log line throw, so the outer catch logs
		/// the failure and nothing is shipped.
		/// </summary>
		public void OnSessionState(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);

				if (eventInfo.SourceType == DispatcherItemTypes.Agent)
				{
					// The comparison is a string equality after an 'as' cast, so a non-string
					// parameter is treated as a close and produces a logout.
					if (parameters as string == SessionEventThr.Open)
					{
						Log("Processing AgentLogin.", MonitoringLevel.VerboseWarning);

						UserRoles roles = UserRoles.Agent;
						string extension = "";
						string IpAddress = "";


						// Each of the three agent lookups has its own empty catch. A missing or
						// mistyped value, such as a null that cannot be unboxed to UserRoles,
						// keeps that field's default of Agent or an empty string, and the login is
						// still shipped.
						try
						{
							roles = (UserRoles)DispatcherClient.GetItemData(DispatcherItemTypes.Agent, eventInfo.SourceId, WellKnownValueNames.Roles);
						}
						catch (Exception)
						{
						}
						try
						{
							extension = (string)DispatcherClient.GetItemData(DispatcherItemTypes.Agent, eventInfo.SourceId, Keys.Extension);
						}
						catch (Exception)
						{
						}

						try
						{
							IpAddress = (string)DispatcherClient.GetItemData(DispatcherItemTypes.Agent, eventInfo.SourceId, Keys.IPAddress);
						}
						catch (Exception)
						{
						}

						DateTime t = DateTime.Now;
						AgentLogin e = new AgentLogin();
						e.AgentId = eventInfo.SourceId;
						e.EventId = 0;
						e.ServerId = "";
						e.SiteId = "";
						// Login and logout here take the Dispatcher event time, while the
						// equivalent OnItemAdded and OnItemRemoved records use the local clock.
						e.UTCDateTime = eventInfo.EventUtcTime;
						e.TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0);
						e.UserRoles = roles;
						e.Extension = extension;
						e.IpAddress = IpAddress;
						{
							_EventShipping.AgentLogin(e);
						}
					}
					else
					{
						// The logout record carries only the agent id and time; roles, extension
						// and address are not looked up.
						Log("Processing AgentLogout.", MonitoringLevel.VerboseWarning);

						DateTime t = DateTime.Now;
						AgentLogout e = new AgentLogout();
						e.AgentId = eventInfo.SourceId;
						e.EventId = 0;
						e.ServerId = "";
						e.SiteId = "";
						e.UTCDateTime = eventInfo.EventUtcTime;
						e.TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0);
						{
							_EventShipping.AgentLogout(e);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log Agent Login event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Event-trigger variant: contact sources only, the contact id comes from SourceId and the
		/// customer id from parameters. A non-string parameter gives a null CustomerId.
		/// </summary>
		public void OnCustomerId(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);



				// Agent or other sources are logged above but otherwise ignored.
				if (eventInfo.SourceType == DispatcherItemTypes.Contact)
				{
					DateTime t = DateTime.Now;
					SetCustomerId e = new SetCustomerId()
					{
						EventId = 0,
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						SiteId = "",
						ServerId = "",
						ContactId = eventInfo.SourceId,
						CustomerId = parameters as string,
					};
					{
						_EventShipping.SetCustomerId(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log SetCustomerId event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Item-data variant of the same event. It builds an identical SetCustomerId but stamps it
		/// with the local clock instead of a Dispatcher event time.
		/// </summary>
		public void OnCustomerId(DispatcherItemTypes sourceItem, string sourceId, string dataKey, object dataValue)
		{
			try
			{
				Log(string.Format("{0} {1} {2}",
					sourceItem.ToString(), sourceId, dataKey
					),
					MonitoringLevel.VerboseWarning
					);


				if (sourceItem == DispatcherItemTypes.Contact)
				{
					// Local time is read here rather than at the log call, so the stamp reflects
					// when the record was built.
					DateTime t = DateTime.Now;
					SetCustomerId e = new SetCustomerId()
					{
						EventId = 0,
						UTCDateTime = t.ToUniversalTime(),
						TimezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(t),
						SiteId = "",
						ServerId = "",
						ContactId = sourceId,
						CustomerId = dataValue as string,
					};
					{
						_EventShipping.SetCustomerId(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log SetCustomerId event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}


		/// <summary>
		/// Same shape as the event-trigger OnCustomerId. The screen-recording value is passed on as
		/// a string, and a non-string gives null.
		/// </summary>
		public void OnSetScreenRecording(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);


				if (eventInfo.SourceType == DispatcherItemTypes.Contact)
				{
					DateTime t = DateTime.Now;
					SetScreenRecording e = new SetScreenRecording()
					{
						EventId = 0,
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						SiteId = "",
						ServerId = "",
						ContactId = eventInfo.SourceId,
						ScreenRecording = parameters as string,
					};
					{
						_EventShipping.SetScreenRecording(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log SetScreenRecording event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Item-data counterpart of the handler above, stamped from the local clock.
		/// </summary>
		public void OnSetScreenRecording(DispatcherItemTypes sourceItem, string sourceId, string dataKey, object dataValue)
		{
			try
			{
				Log(string.Format("{0} {1} {2}",
					sourceItem.ToString(), sourceId, dataKey),
					MonitoringLevel.VerboseWarning
					);
				if (sourceItem == DispatcherItemTypes.Contact)
				{
					DateTime t = DateTime.Now;
					SetScreenRecording e = new SetScreenRecording()
					{
						EventId = 0,
						UTCDateTime = t.ToUniversalTime(),
						TimezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(t),
						SiteId = "",
						ServerId = "",
						ContactId = sourceId,
						ScreenRecording = dataValue as string,
					};
					{
						_EventShipping.SetScreenRecording(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log SetScreenRecording event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Agent-only. The value must be a boxed int; the unboxing cast throws on any other type,
		/// including null, and the outer catch then logs and drops the event.
		/// </summary>
		public void OnClientRoles(DispatcherItemTypes sourceItem, string sourceId, string dataKey, object dataValue)
		{
			try
			{
				// Calls Monitoring directly instead of Log, so this line is written regardless of
				// DebugActive, and it includes the data value itself.
				Monitoring.Log(string.Format("{0} {1} {2}: {3}", sourceItem.ToString(), sourceId, dataKey, dataValue), MonitoringLevel.VerboseWarning);

				if (sourceItem == DispatcherItemTypes.Agent)
				{
					DateTime t = DateTime.Now;
					// The local clock supplies the stamp, as in the other item-data handlers.
					var e = new AgentClientRoles
								{
									EventId = 0,
									UTCDateTime = t.ToUniversalTime(),
									TimezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(t),
									SiteId = "",
									ServerId = "",
									AgentId = sourceId,
									ClientRoles = (int)dataValue,
								};
					{
						_EventShipping.AgentClientRoles(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log AgentClientRoles event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Agent-only. The new active contact id is the data value; a cleared value ships with a
		/// null ContactId rather than being skipped.
		/// </summary>
		public void OnActiveContact(DispatcherItemTypes sourceItem, string sourceId, string dataKey, object dataValue)
		{
			try
			{
				// Also bypasses the DebugActive filter by calling Monitoring.Log directly.
				Monitoring.Log(string.Format("{0} {1} {2}: {3}", sourceItem.ToString(), sourceId, dataKey, dataValue), MonitoringLevel.VerboseWarning);

				if (sourceItem == DispatcherItemTypes.Agent)
				{
					DateTime t = DateTime.Now;
					var e = new AgentActiveContact
								{
									EventId = 0,
									UTCDateTime = t.ToUniversalTime(),
									TimezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(t),
									SiteId = "",
									ServerId = "",
									AgentId = sourceId,
									ContactId = dataValue as string,
								};
					{
						_EventShipping.AgentActiveContact(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log AgentActiveContact event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Agent-only. It accepts either a single contact id string or an object array. Any other
		/// parameter type passes both checks and ships nothing.
		/// </summary>
		public void OnContactTerminated(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);

				if (eventInfo.SourceType == DispatcherItemTypes.Agent)
				{
					// either a string contactId, which means there is only one contact when this contact is terminated (old behavior)
                    // or an array with contactId, relatedContactId

					var idOrId = parameters as string;
					DateTime t = DateTime.Now;
                    var eventOut = new ContactTerminated();
					if (idOrId != null)
					{
						var id = idOrId as string;
						eventOut.AgentId = eventInfo.SourceId;
						eventOut.ContactId = id;
						eventOut.EventId = 0;
						eventOut.ServerId = "";
						eventOut.SiteId = "";
						eventOut.UTCDateTime = eventInfo.EventUtcTime;
						eventOut.TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0);
						_EventShipping.ContactTerminated(eventOut);
					}
					else
					{
						// The array form needs at least two entries: [0] is the terminated contact
						// and [1] the related contact. A shorter array throws on indexing and is
						// handled by the outer catch without shipping.
						var idAndRelatedId = parameters as object[];
						if (idAndRelatedId != null)
						{
							var id = idAndRelatedId[0] as string;
							var relatedId = idAndRelatedId[1] as string;
						    eventOut.AgentId = eventInfo.SourceId;
						    eventOut.ContactId = id;
						    eventOut.EventId = 0;
						    eventOut.ServerId = "";
						    eventOut.SiteId = "";
						    eventOut.RelatedContactId = relatedId;
						    eventOut.UTCDateTime = eventInfo.EventUtcTime;
						    eventOut.TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0);
						    _EventShipping.ContactTerminated(eventOut);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log ContactTerminated event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Only logs the trigger. ContactRelationship records are shipped through OnStateEvent's
		/// contact branch, which receives a ready-made event object.
		/// </summary>
		public void OnContactRelationship(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);
			}
			catch (Exception ex)
			{
				Log("Failed to log ContactRelationship event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}


		/// <summary>
		/// Agent-only. It ships a VoiceDisconnected record whose ContactId is the string in
		/// parameters.
		/// </summary>
		public void OnChatDisconnected(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);


				if (eventInfo.SourceType == DispatcherItemTypes.Agent)
				{
					DateTime t = DateTime.Now;
					// A non-string parameter leaves ContactId null but still ships.
					VoiceDisconnected e = new VoiceDisconnected()
					{
						EventId = 0,
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						SiteId = "",
						ServerId = "",
						AgentId = eventInfo.SourceId,
						ContactId = parameters as string,
					};
					{
						_EventShipping.VoiceDisconnected(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log VoiceDisconnected event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Has no try/catch and no log, so any exception, such as a null or short parameter array,
		/// goes back to the caller.
		/// </summary>
		public void OnContactExtraData(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			if (eventInfo.SourceType == DispatcherItemTypes.ClientRequest)
			{
				// Reacts only to client requests whose SourceId matches the ContactExtraData
				// request id; other client requests pass through silently.
				if (eventInfo.SourceId == ZalriRex.Dispatcher.Services.DispatcherControlFacility.ClientRequest.ContactExtraData)
				{
					// The request array is read positionally: [0] contact id, [1] a
					// ContactExternalTypes key (unboxed, so it must be that enum), [2] a section
					// name, and [3] an untyped payload.
					object[] extraData = parameters	as object[];
					var contactId = extraData[0] as string;
					var dataKey = (ContactExternalTypes)extraData[1];
					var dataSection = extraData[2] as string;
					var data = extraData[3];
					// Site and server ids are passed as empty strings, matching the empty values
					// set on records elsewhere.
					_EventShipping.ContactExtraData("", "", contactId, dataKey, dataSection, data);
				}
			}
		}


		/// <summary>
		/// Ships events that the Dispatcher already built as Events objects in parameters. It
		/// chooses the shipping method by matching the object's runtime class name against
		/// EventClassNames. The source type picks one of three branches: Contact, Agent or
		/// StateMachine. All other source types are ignored after logging.
		/// </summary>
		public void OnStateEvent(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
                Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);

				if (eventInfo.SourceType == DispatcherItemTypes.Contact)
				{
					Log(string.Format("Handling Event EventShipping is Connected"), MonitoringLevel.VerboseWarning);

					// A null SourceId returns before parameters is touched, so no error is logged.
					if (eventInfo.SourceId == null)
					{
						return;
					}
					// The 'as' cast gives null for a non-Events parameter. The next line then
					// throws, and the outer catch logs it.
					var myBase = parameters as Events;
                    // Enum.Parse throws when the class name is not an EventClassNames member, so
                    // an unlisted event class ends in the outer catch rather than in the default
                    // case below.
                    EventClassNames eventClass = (EventClassNames)Enum.Parse(typeof(EventClassNames), myBase.GetType().Name);
					// Any time already set on the incoming object is overwritten with the
					// Dispatcher event time. The one exception is Enqueue, which can restore its
					// own override below.
					myBase.UTCDateTime = eventInfo.EventUtcTime;
					myBase.TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0);
					((ContactEvents)myBase).ContactId = eventInfo.SourceId;

					// The ContactId assignment above casts to ContactEvents before this switch, so
					// every event reaching a contact case must derive from ContactEvents, or the
					// cast throws first.
					switch (eventClass)
					{
						case EventClassNames.ContactRelationship:
							_EventShipping.ContactRelationship((ContactRelationship)myBase);
							break;
						case EventClassNames.PhoneContactOffered:
							_EventShipping.PhoneContactOffered((PhoneContactOffered)myBase);
							// The offered event is shipped before the metadata lookup, so a
							// failing lookup cannot hold it back. The empty catch keeps such a
							// failure from reaching the outer handler.
							try
							{
								// One GetItemData call asks for three metadata keys and returns an
								// object array in the same order: contact list id, UUI, customer
								// id.
								var extraData = DispatcherClient.GetItemData(DispatcherItemTypes.Contact, eventInfo.SourceId,
									WellKnown.ContactMetadataKey.SourceTargetList,
									WellKnown.ContactMetadataKey.SourceUuiList,
									WellKnown.ContactMetadataKey.SourceCustomerList) as object[];
								// Fewer than three entries ships none of the follow-ups. Each
								// entry that is a non-empty string ships its own Set event built
								// from the offered event's contact id and time, so the follow-ups
								// share that timestamp.
								if (extraData != null && extraData.Length > 2)
								{
									// Contactlistid
									if (!string.IsNullOrEmpty(extraData[0] as string))
										_EventShipping.SetContactListId(CreateSetContactListId(extraData[0] as string, (ContactEvents)myBase, eventInfo));
									// UUI
									if (!string.IsNullOrEmpty(extraData[1] as string))
										_EventShipping.SetUui(CreateSetUui(extraData[1] as string, (ContactEvents)myBase, eventInfo));
									// Customerid
									if (!string.IsNullOrEmpty(extraData[2] as string))
										_EventShipping.SetCustomerId(CreateSetCustomerId(extraData[2] as string, (ContactEvents)myBase, eventInfo));
								}
							}
							catch (Exception)
							{
							}

							break;
						case EventClassNames.PhoneContactAccepted:
							_EventShipping.PhoneContactAccepted((PhoneContactAccepted)myBase);
							break;
						case EventClassNames.PhoneContactRinging:
							_EventShipping.PhoneContactRinging((PhoneContactRinging)myBase);
							break;
						case EventClassNames.PhoneContactDialing:
							_EventShipping.PhoneContactDialing((PhoneContactDialing)myBase);
							break;
						case EventClassNames.PhoneContactConnected:
							_EventShipping.PhoneContactConnected((PhoneContactConnected)myBase);
							break;
						case EventClassNames.ContactDisconnected:
							_EventShipping.ContactDisconnected((ContactDisconnected)myBase);
							break;
						case EventClassNames.ContactHeld:
							_EventShipping.ContactHeld((ContactHeld)myBase);
							break;
						case EventClassNames.StartIVR:
							_EventShipping.StartIVR((StartIVR)myBase);
							break;
						case EventClassNames.IVRInfo:
							_EventShipping.IVRInfo((IVRInfo)myBase);
							break;
						case EventClassNames.EndIVR:
							_EventShipping.EndIVR((EndIVR)myBase);
							break;
						case EventClassNames.DialingFinished:
							_EventShipping.DialingFinished((DialingFinished)myBase);
							break;
						case EventClassNames.SetLanguage:
							_EventShipping.SetLanguage((SetLanguage)myBase);
							break;
						case EventClassNames.Enqueue:
							var enqueue = (Enqueue)myBase;
							// UTCDateTimeOverride replaces the Dispatcher time unless it holds
							// SqlDateTime.MinValue, which serves as the 'not set' value here.
							if (SqlDateTime.MinValue != enqueue.UTCDateTimeOverride)
								enqueue.UTCDateTime = enqueue.UTCDateTimeOverride;
							_EventShipping.Enqueue(enqueue);
							break;
						case EventClassNames.Dequeue:
							var dequeue = (Dequeue)myBase;
							// Reads the contact's direction and activity object id in one lookup,
							// outside any try. A failure of this call itself goes to the outer
							// catch and the Dequeue is not shipped.
							var contactData = DispatcherClient.GetItemData(DispatcherItemTypes.Contact, eventInfo.SourceId, 
								WellKnown.ContactMetadataKey.ContactDirection, 
								WellKnown.ContactMetadataKey.ActivityObjectId) as object[];
							try
							{
								// Contact direction
								// As of 8.1.200 the Contact direction is a type object 
								// (before it was a ZalriRex.ApplicationServer.ContactDirection)
								// so we need to convert
								if (contactData[0] is string)
								{
									// Only the inbound and outbound names are mapped. Any other
									// string leaves Direction at whatever value the Dequeue
									// already had.
									if (contactData[0] as string == WellKnownValueNames.DirectionTypeInbound)
										dequeue.Direction = ContactDirection.Inbound;
									else if (contactData[0] as string == WellKnownValueNames.DirectionTypeOutbound)
										dequeue.Direction = ContactDirection.Outbound;
								}
								else
									dequeue.Direction = (ContactDirection)contactData[0];
							}
							catch { }
							// Read outside the swallowing try. If the lookup returned no array,
							// this line throws, the outer catch logs it, and the Dequeue is not
							// shipped.
							dequeue.ActivityId = contactData[1] as string;
							_EventShipping.Dequeue(dequeue);
							break;
						case EventClassNames.QueuePositionChanged:
							var queuePositionChanged = (QueuePositionChanged)myBase;
							_EventShipping.QueuePositionChanged(queuePositionChanged);
							break;
						case EventClassNames.AgentProcessing:
							_EventShipping.AgentProcessing((AgentProcessing)myBase);
							break;
                        case EventClassNames.VoiceDisconnected:
							_EventShipping.VoiceDisconnected((VoiceDisconnected)myBase);
							break;
						case EventClassNames.AnswerMachineInfo:
							_EventShipping.AnswerMachineInfo((AnswerMachineInfo)myBase);
							break;
						case EventClassNames.AnswerMachineDetectionStart:
							_EventShipping.AnswerMachineDetectionStart((AnswerMachineDetectionStart)myBase);
							break;
						case EventClassNames.SetCustomerId:
							_EventShipping.SetCustomerId((SetCustomerId)myBase);
							break;
						case EventClassNames.SetScreenRecording:
							_EventShipping.SetScreenRecording((SetScreenRecording)myBase);
							break;
						case EventClassNames.SetContactListId:
							_EventShipping.SetContactListId((SetContactListId)myBase);
							break;
						case EventClassNames.ContactQualification:
							_EventShipping.ContactQualification((ContactQualification)myBase);
							break;
						case EventClassNames.tempConsultEnd:
							_EventShipping.tempConsultEnd((tempConsultEnd)myBase);
							break;
						case EventClassNames.tempConsultNew:
							_EventShipping.tempConsultNew((tempConsultNew)myBase);
							break;
						case EventClassNames.Reconnect:
							_EventShipping.Reconnect((Reconnect)myBase);
							break;
						case EventClassNames.tempConsultProgress:
							_EventShipping.tempConsultProgress((tempConsultProgress)myBase);
							break;
						case EventClassNames.ActivityIsClosed:
							_EventShipping.ActivityIsClosed((ActivityIsClosed)myBase);
							break;
						case EventClassNames.EMailContactOffered:
							_EventShipping.EMailContactOffered((EMailContactOffered)myBase);
							try
							{
								var extraData = DispatcherClient.GetItemData(DispatcherItemTypes.Contact, eventInfo.SourceId,
									WellKnown.ContactMetadataKey.SourceTargetList,
									WellKnown.ContactMetadataKey.SourceUuiList,
									WellKnown.ContactMetadataKey.SourceCustomerList) as object[];
								if (extraData != null && extraData.Length > 2)
								{
									// Contactlistid
									if (!string.IsNullOrEmpty(extraData[0] as string))
										_EventShipping.SetContactListId(CreateSetContactListId(extraData[0] as string, (ContactEvents)myBase, eventInfo));
									// UUI
									if (!string.IsNullOrEmpty(extraData[1] as string))
										_EventShipping.SetUui(CreateSetUui(extraData[1] as string, (ContactEvents)myBase, eventInfo));
									// Customerid
									if (!string.IsNullOrEmpty(extraData[2] as string))
										_EventShipping.SetCustomerId(CreateSetCustomerId(extraData[2] as string, (ContactEvents)myBase, eventInfo));
								}
							}
							catch (Exception)
							{
							}
							break;
						case EventClassNames.ChatContactOffered:
							_EventShipping.ChatContactOffered((ChatContactOffered)myBase);

							try
							{
								var extraData = DispatcherClient.GetItemData(DispatcherItemTypes.Contact, eventInfo.SourceId,
									WellKnown.ContactMetadataKey.SourceTargetList,
									WellKnown.ContactMetadataKey.SourceUuiList,
									WellKnown.ContactMetadataKey.SourceCustomerList) as object[];
								if (extraData != null && extraData.Length > 2)
								{
									// Contactlistid
									if (!string.IsNullOrEmpty(extraData[0] as string))
										_EventShipping.SetContactListId(CreateSetContactListId(extraData[0] as string, (ContactEvents)myBase, eventInfo));
									// UUI
									if (!string.IsNullOrEmpty(extraData[1] as string))
										_EventShipping.SetUui(CreateSetUui(extraData[1] as string, (ContactEvents)myBase, eventInfo));
									// Customerid
									if (!string.IsNullOrEmpty(extraData[2] as string))
										_EventShipping.SetCustomerId(CreateSetCustomerId(extraData[2] as string, (ContactEvents)myBase, eventInfo));
								}
							}
							catch (Exception)
							{
							}

							break;
						case EventClassNames.Overflow:
							_EventShipping.Overflow((Overflow)myBase);
							break;
						case EventClassNames.tempForwardRequest:
							_EventShipping.tempForwardRequest((tempForwardRequest)myBase);
							break;
						case EventClassNames.tempForwardResult:
							_EventShipping.tempForwardResult((tempForwardResult)myBase);
							break;
						// Reached only for names that parse but have no case here. The warning is
						// dropped by Log when DebugActive is off.
						default:
							Log(string.Format("Unknown Contact event class. Ignoring! {0} {1} {2}, {3} {4}",
								eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString(), myBase.ToString()),
								MonitoringLevel.Warning
								);
							break;
					}
				}
				else if (eventInfo.SourceType == DispatcherItemTypes.Agent)
				{
					Log(string.Format("Handling Event EventShipping is Connected"), MonitoringLevel.VerboseWarning);

					if (eventInfo.SourceId == null)
					{
						return;
					}

					// Unlike the contact branch, the time is stamped before the class name is
					// parsed, and no id is written until a case is chosen.
					var myBase = parameters as Events;
					myBase.UTCDateTime = eventInfo.EventUtcTime;
					myBase.TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0);

					EventClassNames eventClass = (EventClassNames)Enum.Parse(typeof(EventClassNames), myBase.GetType().Name);

					switch (eventClass)
					{
						// AgentId is filled only for AgentDialing and AgentUnreachable; other
						// agent-sourced classes keep the id they arrived with.
						case EventClassNames.AgentDialing:
							((AgentEvents)myBase).AgentId = eventInfo.SourceId;
							_EventShipping.AgentDialing((AgentDialing)myBase);
							break;
						case EventClassNames.AgentUnreachable:
							((AgentEvents)myBase).AgentId = eventInfo.SourceId;
							_EventShipping.AgentUnreachable((AgentUnreachable)myBase);
							break;
						// ContactQualification can arrive from an agent source as well as a
						// contact source. Here it is shipped without setting AgentId or ContactId.
						case EventClassNames.ContactQualification:
							_EventShipping.ContactQualification((ContactQualification)myBase);
							break;
						default:
							Log(string.Format("Unknown Agent event class. Ignoring! {0} {1} {2}, {3} {4}",
								eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString(), myBase.ToString()),
								MonitoringLevel.Warning
								);
							break;
					}
				}
				else if (eventInfo.SourceType == DispatcherItemTypes.StateMachine)
				{
					// StateMachine sources support only StateMachineReset; every other class is
					// logged as unknown and dropped.
					Log(string.Format("Handling Event EventShipping is Connected"), MonitoringLevel.VerboseWarning);
					if (eventInfo.SourceId == null)
					{
						return;
					}
					// Same null-parameter handling as the agent branch: a non-Events parameter
					// throws on the next line and lands in the outer catch.
					var myBase = parameters as Events;
					myBase.UTCDateTime = eventInfo.EventUtcTime;
					myBase.TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0);
					EventClassNames eventClass = (EventClassNames)Enum.Parse(typeof(EventClassNames), myBase.GetType().Name);
					switch (eventClass)
					{
						case EventClassNames.StateMachineReset:
							_EventShipping.StateMachineReset((StateMachineReset)myBase);
							break;
						default:
							Log(string.Format("Unknown StateMachine event class. Ignoring! {0} {1} {2}, {3} {4}",
								eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString(), myBase.ToString()),
								MonitoringLevel.Warning
								);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log OnStateEvent event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Event handler invoked when Dispatcher routes a request to create Initiated event to Eventshipper.
		/// </summary>
		/// <param name="eventInfo">The eventInfo is used to source the contact, agent and timing info.</param>
		/// <param name="triggerId">The triggerId is the request routed by Dispatcher.</param>
		/// <param name="parameters">The parameters array contain the mandatory contactId as well as an outbound ScriptId, if any.</param>
		public void OnContactInitiated(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);

				if (eventInfo.SourceType != DispatcherItemTypes.Agent)
				{
					return;
				}

				if (eventInfo.SourceId == null)
				{
					return;
				}

				// The direct casts require an object array whose [0] is a string or null and whose
				// [1] is a string or null. Another type, or an array with fewer than two entries,
				// throws and is logged without shipping.
				var parms = (object[])parameters;
				var contactId = (string)parms[0];
				// A null contact id ships nothing and logs nothing beyond the trace line above.
				if (contactId != null)
				{
					DateTime t = DateTime.Now;
					var e = new ContactInitiated
										  {
														AgentId = eventInfo.SourceId,
														ContactId = contactId,
														EventId = 0,
														ServerId = "",
														SiteId = "",
														UTCDateTime = eventInfo.EventUtcTime,
														TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
														ScriptId = (string)parms[1],
										  };
					_EventShipping.ContactInitiated(e);
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log ContactInitiated event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Event handler invoked when Dispatcher routes a request to create VoiceConference event to Eventshipper.
		/// </summary>
		/// <param name="eventInfo">The eventInfo is used to source the contact, agent and timing info.</param>
		/// <param name="triggerId">The triggerId is the request routed by Dispatcher.</param>
		/// <param name="parameters">The parameters array contain the mandatory contactId as well as an flag indicating conf start by intialization or ready action.</param>
		public void OnVoiceConference(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);

				if (eventInfo.SourceType != DispatcherItemTypes.Agent)
				{
					return;
				}

				if (eventInfo.SourceId == null)
				{
					return;
				}

				// The array needs at least two entries, and [1] must be a boxed bool for
				// ConferenceStarted; a missing or non-bool value throws into the catch.
				var parms = (object[])parameters;
				var contactId = (string)parms[0];
				if (contactId != null)
				{
					DateTime t = DateTime.Now;
					var e = new VoiceConference
					{
						AgentId = eventInfo.SourceId,
						ContactId = contactId,
						EventId = 0,
						ServerId = "",
						SiteId = "",
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						ConferenceStarted = (bool)parms[1],
					};

					// The third entry is optional. When it is absent, Transferred keeps the value
					// the VoiceConference constructor gives it.
					if (parms.Length > 2)
						e.Transferred = (bool)parms[2];

					_EventShipping.VoiceConference(e);
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log VoiceConference event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}



		/// <summary>
		/// Overloaded event handler
		/// </summary>
		public void OnItemAdded(DispatcherItemTypes sourceItem, string sourceId)
		{
			try
			{
				// Only agent additions produce events; other item types added to the Dispatcher
				// are ignored without logging.
				if (sourceItem == DispatcherItemTypes.Agent)
				{
					Log(string.Format("Logging in agent {0} type: {1}", sourceId, sourceItem.ToString()), MonitoringLevel.VerboseWarning);

					UserRoles roles = UserRoles.Agent;
					string extension = "";
					string IpAddress = "";

					try
					{
						// Same three guarded lookups as the login branch of OnSessionState, with
						// the same defaults when a lookup fails.
						roles = (UserRoles)DispatcherClient.GetItemData(DispatcherItemTypes.Agent, sourceId, WellKnownValueNames.Roles);
					}
					catch (Exception)
					{
					}

					try
					{
						extension = (string)DispatcherClient.GetItemData(DispatcherItemTypes.Agent, sourceId, Keys.Extension);
					}
					catch (Exception)
					{
					}

					try
					{
						IpAddress = (string)DispatcherClient.GetItemData(DispatcherItemTypes.Agent, sourceId, Keys.IPAddress);
					}
					catch (Exception)
					{
					}

					// The time comes from the local clock, not from a Dispatcher event, because
					// item-added calls carry only a type and an id.
					DateTime nowt = DateTime.Now;
					// Casting through SqlDateTime and back rounds the UTC time to SQL Server
					// datetime precision of 1/300 second. The stored value then matches what a
					// datetime column would hold.
					AgentLogin e = new AgentLogin()
					{
						EventId = 0,
						UTCDateTime = ((SqlDateTime)nowt.ToUniversalTime()).Value,
						TimezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(nowt),
						SiteId = "",
						ServerId = "",
						AgentId = sourceId,
						UserRoles = roles,
						Extension = extension,
						IpAddress = IpAddress,
					};
					{
						_EventShipping.AgentLogin(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log ItemAdded event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Agent removals become AgentLogout records; other item types are ignored.
		/// </summary>
		public void OnItemRemoved(DispatcherItemTypes sourceItem, string sourceId)
		{
			try
			{
				if (sourceItem == DispatcherItemTypes.Agent)
				{
					Log(string.Format("Logging out agent {0} type: {1}", sourceId, sourceItem.ToString()), MonitoringLevel.VerboseWarning);



					DateTime t = DateTime.Now;
					// Same SqlDateTime rounding as in OnItemAdded, so login and logout stamps from
					// these two paths have equal precision.
					AgentLogout e = new AgentLogout()
					{
						EventId = 0,
						UTCDateTime = ((SqlDateTime)t.ToUniversalTime()).Value,
						TimezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(t),
						SiteId = "",
						ServerId = "",
						AgentId = sourceId,
					};
					{
						_EventShipping.AgentLogout(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log ItemRemoved event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Agent-only. The new administered teams arrive as a string array and are shipped as one
		/// comma-joined TeamId.
		/// </summary>
		public void OnAgentTeamsChanged(DispatcherItemTypes sourceItem, string sourceId, string dataKey, object dataValue)
		{
			try
			{
				if (sourceItem == DispatcherItemTypes.Agent)
				{
					Log(string.Format("Changing teams for {0}, {1} {2}, {3}",
						sourceItem.ToString(), sourceId, dataKey, dataValue as string), MonitoringLevel.VerboseWarning);

					// Starts null so that a value which is not a string array ends up as an empty
					// TeamId below.
					var teamsAdministered = (string[])null;
					try
					{
						teamsAdministered = dataValue as string[];
					}
					catch (Exception ex)
					{
						Log("Invalid argument, expected string[]", MonitoringLevel.Warning);
						Log(ex.ToString(), MonitoringLevel.Warning);
					}
					DateTime nowt = DateTime.Now;
					AgentTeamChange e = new AgentTeamChange()
					{
						EventId = 0,
						UTCDateTime = ((SqlDateTime)nowt.ToUniversalTime()).Value,
						TimezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(nowt),
						SiteId = "",
						ServerId = "",
						AgentId = sourceId,
					};
					{
						// ["A","B","C"] becomes "A,B,C"; a null or mistyped value becomes "", and
						// the change is still shipped.
						if (teamsAdministered == null)
							e.TeamId = "";
						else
							e.TeamId = String.Join(",", teamsAdministered);

						_EventShipping.AgentTeamChange(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log TeamChange event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Contact-only item-data handler; the list id is the data value as a string, and the time
		/// is from the local clock.
		/// </summary>
		public void OnContactListId(DispatcherItemTypes sourceItem, string sourceId, string dataKey, object dataValue)
		{
			try
			{
				Log(string.Format("{0} {1} {2}",
					sourceItem.ToString(), sourceId, dataKey
					),
					MonitoringLevel.VerboseWarning
					);

				if (sourceItem == DispatcherItemTypes.Contact)
				{
					DateTime t = DateTime.Now;
					SetContactListId e = new SetContactListId()
					{
						EventId = 0,
						UTCDateTime = t.ToUniversalTime(),
						TimezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(t),
						SiteId = "",
						ServerId = "",
						ContactId = sourceId,
						ContactListId = dataValue as string,
					};
					{
						_EventShipping.SetContactListId(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log SetContactListId event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Contact-only. It ships the recording resource id from the data value; a non-string value
		/// becomes null.
		/// </summary>
		public void OnResourceId(DispatcherItemTypes sourceItem, string sourceId, string dataKey, object dataValue)
		{
			try
			{
				Log(string.Format("{0} {1} {2}",
					sourceItem.ToString(), sourceId, dataKey
					),
					MonitoringLevel.VerboseWarning
					);

				if (sourceItem == DispatcherItemTypes.Contact)
				{
					DateTime t = DateTime.Now;
					SetRecordingResourceId e = new SetRecordingResourceId()
					{
						EventId = 0,
						UTCDateTime = t.ToUniversalTime(),
						TimezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(t),
						SiteId = "",
						ServerId = "",
						ContactId = sourceId,
						ResourceId = dataValue as string,
					};
					{
						_EventShipping.SetRecordingResourceId(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log SetRecordingResourceId event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Contact-only. It maps several value shapes onto one RecordingForbidden flag, which
		/// starts false so that a null or unrecognised type reports recording as allowed.
		/// </summary>
		public void OnRecordingForbidden(DispatcherItemTypes sourceItem, string sourceId, string dataKey, object dataValue)
		{
			try
			{
				Log(string.Format("{0} {1} {2}",
					sourceItem.ToString(), sourceId, dataKey
					),
					MonitoringLevel.VerboseWarning
					);

				if (sourceItem == DispatcherItemTypes.Contact)
				{
					DateTime t = DateTime.Now;
					SetRecordingForbidden e = new SetRecordingForbidden()
					{
						EventId = 0,
						UTCDateTime = t.ToUniversalTime(),
						TimezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(t),
						SiteId = "",
						ServerId = "",
						ContactId = sourceId,
						RecordingForbidden = false,
					};

					if (dataValue != null)
					{
						// A RecordingAuthorizationMode value forbids recording for anything but
						// Allow. An int forbids it for any nonzero value, so 0 gives false and 2
						// gives true. A string is parsed as an enum name, where "Allow" gives
						// false, and an unknown name throws into the catch without shipping.
						if (dataValue is RecordingAuthorizationMode)
							e.RecordingForbidden = (((RecordingAuthorizationMode)dataValue) != RecordingAuthorizationMode.Allow);
						else if (dataValue is int)
							e.RecordingForbidden = (((int)dataValue) != 0);
						else if (dataValue is string)
							e.RecordingForbidden = (((RecordingAuthorizationMode)Enum.Parse(typeof(RecordingAuthorizationMode), (string)dataValue)) != RecordingAuthorizationMode.Allow);
					}
					{
						_EventShipping.SetRecordingForbidden(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log SetRecordingForbidden event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Contact-only. It ships the user-to-user information string from the data value, stamped
		/// with the local clock.
		/// </summary>
		public void OnUui(DispatcherItemTypes sourceItem, string sourceId, string dataKey, object dataValue)
		{
			try
			{
				Log(string.Format("{0} {1} {2}",
					sourceItem.ToString(), sourceId, dataKey
					),
					MonitoringLevel.VerboseWarning
					);

				if (sourceItem == DispatcherItemTypes.Contact)
				{
					DateTime t = DateTime.Now;
					SetUui e = new SetUui()
					{
						EventId = 0,
						UTCDateTime = t.ToUniversalTime(),
						TimezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(t),
						SiteId = "",
						ServerId = "",
						ContactId = sourceId,
						UUI = dataValue as string,
					};
					{
						_EventShipping.SetUui(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log SetUui event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Agent-only. ContactId is the string in parameters, and the agent id and time come from
		/// the event.
		/// </summary>
		public void OnPreview(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);

				if (eventInfo.SourceType == DispatcherItemTypes.Agent)
				{
					var e = new ContactPreview
					{
						EventId = 0,
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						SiteId = "",
						ServerId = "",
						AgentId = eventInfo.SourceId,
						ContactId = parameters as string,
					};
					{
						_EventShipping.ContactPreview(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log PreviewShown event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		// Eventserver State change events

		public void OnEventserverStateChange(bool isStarted)
		{
			// Takes only a started flag and no Dispatcher data, so both the UTC time and the
			// offset come from the local clock.
			try
			{
				Log(string.Format("Eventserver state changed; Is started: {0}", isStarted), MonitoringLevel.VerboseWarning);

				DateTime t = DateTime.Now;
				EventserverStateChange e = new EventserverStateChange()
				{
					EventId = 0,
					UTCDateTime = t.ToUniversalTime(),
					TimezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(t),
					SiteId = "",
					ServerId = "",
					IsStarted = isStarted,
				};
				{
					_EventShipping.EventserverStateChange(e);
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log EventserverStateChange event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Contact-only. It expects parameters as a string array of up to five entries: message
		/// type, originator, destination, flags and message text.
		/// </summary>
		public void OnChatMessage(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				// Bypasses DebugActive by calling Monitoring.Log directly.
				Monitoring.Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);

				if (eventInfo.SourceType == DispatcherItemTypes.Contact)
				{
					// A direct cast: any parameter that is not a string array throws into the
					// catch.
					var messageParams = (string[])parameters;
					// A short array is reported at Error level, but processing continues and
					// missing entries take defaults below.
					if (messageParams.Length < 5)
					{
						Log(string.Format("Invalid arguments for Dispatcher ContactMessageTriggerId '{0}'", messageParams.Length), MonitoringLevel.Error);
					}
					// Entries [0] and [3] go through int.Parse, so a non-numeric string throws and
					// nothing is shipped. For example, ["1","a","b","0","hi"] gives MessageType 1,
					// Flags 0 and Message "hi", while ["1"] alone gives empty originator,
					// destination and message with Flags 0.
					var e = new ChatMessage()
					{
						EventId = 0,
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						SiteId = "",
						ServerId = "",
						MessageType = (MessageEventType)(messageParams.Length > 0 ? int.Parse(messageParams[0]) : 0),
						Originator = messageParams.Length > 1 ? messageParams[1] : "",
						Destination = messageParams.Length > 2 ? messageParams[2] : "",
						Flags = messageParams.Length > 3 ? int.Parse(messageParams[3]) : 0,
						Message = messageParams.Length > 4 ? messageParams[4] : "",
						ContactId = eventInfo.SourceId
					};
					{
						_EventShipping.ChatMessage(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log ChatMessage event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Contact-only. It builds a time-based dialer action from an object array: [0] action as
		/// int, [1] time as DateTime, [2] activity change as string.
		/// </summary>
		public void OnDialerAction_SystemActionTimeBased(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);

				if (eventInfo.SourceType == DispatcherItemTypes.Contact)
				{
					// The array may be shorter than three entries: the error is logged and the
					// missing values default to -1, DateTime.MinValue and "". A present entry of
					// the wrong type throws on its cast.
					var messageParams = (object[])parameters;
					if (messageParams.Length < 3)
					{
						Log(string.Format("Invalid arguments for Dispatcher ContactMessageTriggerId '{0}'", messageParams.Length), MonitoringLevel.Error);
					}
                    // TriggerName records which dialer trigger produced the action, since both
                    // dialer handlers ship the same DialerAction type.
                    var e = new DialerAction()
					{
						EventId = 0,
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						SiteId = "",
						ServerId = "",
						TriggerName = WellKnownValueNames.ProjectTriggers.SystemActionTimeBased,
						Action = messageParams.Length > 0 ? (int)messageParams[0] : -1,
                        Time = messageParams.Length > 1 ? (DateTime)messageParams[1] : DateTime.MinValue,
                        ActivityChange = messageParams.Length > 2 ? (string)messageParams[2] : "",
						ContactId = eventInfo.SourceId
					};
					{
						_EventShipping.DialerAction(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log DialerAction_SystemActionTimeBased event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Same DialerAction record as the time-based handler, but with no time entry: [0] is the
		/// action and [1] the activity change.
		/// </summary>
		public void OnDialerAction_SystemActionNoTime(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);

				if (eventInfo.SourceType == DispatcherItemTypes.Contact)
				{
					var messageParams = (object[])parameters;
					if (messageParams.Length < 2)
					{
						Log(string.Format("Invalid arguments for Dispatcher ContactMessageTriggerId '{0}'", messageParams.Length), MonitoringLevel.Error);
					}
                    // Time is always DateTime.MinValue here, which marks the action as untimed.
                    var e = new DialerAction()
					{
						EventId = 0,
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						SiteId = "",
						ServerId = "",
						TriggerName = WellKnownValueNames.ProjectTriggers.SystemActionNoTime,
						Action = messageParams.Length > 0 ? (int)messageParams[0] : -1,
                        Time = DateTime.MinValue,
                        ActivityChange = messageParams.Length > 1 ? (string)messageParams[1] : "",
						ContactId = eventInfo.SourceId
					};
					{
						_EventShipping.DialerAction(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log DialerAction_SystemActionNoTime event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}


		/// <summary>
		/// Event handler invoked when Dispatcher routes a request to create PhoneContactReconnect event to Eventshipper.
		/// </summary>
		/// <param name="eventInfo">The eventInfo is used to source the contact, agent and timing info.</param>
		/// <param name="triggerId">The triggerId is the request routed by Dispatcher.</param>
		/// <param name="parameters">The parameters array contain the mandatory device description.</param>
		public void OnVoiceReconnect(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);

				if (eventInfo.SourceType == DispatcherItemTypes.Contact)
				{
					// Reads [0] as a device description and [1] as a boxed int role. A short array
					// logs an error and falls back to string.Empty and -1.
					var messageParams = (object[])parameters;
					if (messageParams.Length < 2)
					{
						Log(string.Format("Invalid arguments for Dispatcher ContactMessageTriggerId '{0}'", messageParams.Length), MonitoringLevel.Error);
					}
					// The description uses 'as string', so a non-string entry gives null, while a
					// non-int role entry throws into the catch.
					var e = new PhoneContactReconnect
					{
						EventId = 0,
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						SiteId = "",
						ServerId = "",
						ContactId = eventInfo.SourceId,
						DeviceDescription = (messageParams.Length > 0 ? messageParams[0] as string : string.Empty),
                        Role = (messageParams.Length > 1 ? (int)messageParams[1] : -1),
					};
					{
						_EventShipping.PhoneContactReconnect(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log PhoneContactReconnect event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Event handler invoked when Dispatcher routes a request to create RecordingStart event to Eventshipper.
		/// </summary>
		/// <param name="eventInfo">The eventInfo is used to source the contact, agent and timing info.</param>
		/// <param name="triggerId">The triggerId is the request routed by Dispatcher.</param>
		/// <param name="parameters">The parameters array contain the file name and the counter.</param>
		public void OnRecordingStart(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);

				if (eventInfo.SourceType == DispatcherItemTypes.Contact)
				{
					// Reads [0] as the file name and [1] as the counter, both through 'as string'.
					// Entries of other types become null instead of throwing.
					var messageParams = (object[])parameters;
					if (messageParams.Length < 2)
					{
						Log(string.Format("Invalid arguments for Dispatcher ContactMessageTriggerId '{0}'", messageParams.Length), MonitoringLevel.Error);
					}
					var e = new RecordingStart
					{
						EventId = 0,
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						SiteId = "",
						ServerId = "",
						ContactId = eventInfo.SourceId,
						Filename = (messageParams.Length > 0 ? messageParams[0] as string : string.Empty),
						Counter = (messageParams.Length > 1 ? messageParams[1] as string : string.Empty),
					};
					{
						_EventShipping.RecordingStart(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log RecordingStart event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Event handler invoked when Dispatcher routes a request to create a RecordingStop event to Eventshipper.
		/// </summary>
		/// <param name="eventInfo">The eventInfo is used to source the contact, agent and timing info.</param>
		/// <param name="triggerId">The triggerId is the request routed by Dispatcher.</param>
		/// <param name="parameters">No parameters.</param>
		public void OnRecordingStop(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				// The log omits parameters, so a null parameters object does not throw here and
				// the stop event still ships.
				Log(string.Format("{0} {1} {2}",
					eventInfo.SourceId, triggerId, eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);

				if (eventInfo.SourceType == DispatcherItemTypes.Contact)
				{
					var e = new RecordingStop
					{
						EventId = 0,
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						SiteId = "",
						ServerId = "",
						ContactId = eventInfo.SourceId,
					};
					{
						_EventShipping.RecordingStop(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log RecordingStop event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

        /// <summary>
        /// Called internally with typed arguments. It has no source-type filter and no trace line,
        /// and it ships a failed transcription by id and message.
        /// </summary>
        internal void OnTranscriptionFailedEvent(DispatcherEventInfo eventInfo, string id, string message)
        {
            try
            {
                var e = new TranscriptionFailedEvent
                    {
                        EventId = 0,
                        UTCDateTime = eventInfo.EventUtcTime,
                        TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
                        SiteId = "",
                        ServerId = "",
                        Id = id,
                        Message = message
                    };
                _EventShipping.TranscriptionFailedEvent(e);
            }
            catch (Exception ex)
            {
                Log("Failed to log TranscriptionFailedEvent event.", MonitoringLevel.Error);
                Log(ex.ToString(), MonitoringLevel.Error);
            }
        }

        /// <summary>
        /// Ships the start of a transcription. The contact, requestor, recording and rule-set
        /// values are copied unchanged from the typed arguments.
        /// </summary>
        internal void OnTranscriptionStartedEvent(DispatcherEventInfo eventInfo, string contactId, string id,
            string requestor, string recordingId, string ruleSet)
        {
            try
            {
                var e = new TranscriptionStartedEvent
                    {
                        EventId = 0,
                        UTCDateTime = eventInfo.EventUtcTime,
                        TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
                        SiteId = "",
                        ServerId = "",
                        ContactId = contactId,
                        Id = id,
                        Requestor = requestor,
                        RecordingId = recordingId,
                        RuleSet = ruleSet
                    };
                _EventShipping.TranscriptionStartedEvent(e);
            }
            catch (Exception ex)
            {
                Log("Failed to log TranscriptionStartedEvent event.", MonitoringLevel.Error);
                Log(ex.ToString(), MonitoringLevel.Error);
            }
        }

        /// <summary>
        /// Ships a finished transcription. The text and each analysis part are passed through as
        /// strings without parsing.
        /// </summary>
        internal void OnTranscriptionCompletedEvent(DispatcherEventInfo eventInfo, string id, string transcription, string transcriptionDetails, 
            string transcriptionScore, string transcriptionFollowUp, string transcriptionSummary, string transcriptionTags)
        {
            try
            {
                var e = new TranscriptionCompletedEvent
                    {
                        EventId = 0,
                        UTCDateTime = eventInfo.EventUtcTime,
                        TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
                        SiteId = "",
                        ServerId = "",
                        Id = id,
                        Transcription = transcription,
						TranscriptionDetails = transcriptionDetails,
	                    TranscriptionScore = transcriptionScore,
	                    TranscriptionFollowUp = transcriptionFollowUp,
	                    TranscriptionSummary = transcriptionSummary,
	                    TranscriptionTags = transcriptionTags
                    };
                _EventShipping.TranscriptionCompletedEvent(e);
            }
            catch (Exception ex)
            {
                Log("Failed to log TranscriptionCompletedEvent event.", MonitoringLevel.Error);
                Log(ex.ToString(), MonitoringLevel.Error);
            }
        }

		/// <summary>
		/// Event handler invoked when Dispatcher routes a formal request to create an AddRecordingRequest event to Eventshipper.
		/// </summary>
		public void OnAddRecordingRequest(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				// Agent-only, with no trace line. The requesting supervisor id is parameters as a
				// string, and a non-string gives null.
				if (eventInfo.SourceType == DispatcherItemTypes.Agent)
				{
					var e = new AddRecordingRequest
					{
						EventId = 0,
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						SiteId = "",
						ServerId = "",
						AgentId = eventInfo.SourceId,
						RequestorSup = parameters as string,
					};
					{
						_EventShipping.AddRecordingRequest(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log AddRecordingRequest event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Event handler invoked when Dispatcher routes a request to create a RemoveRecordingRequest event to Eventshipper.
		/// </summary>
		public void OnRemoveRecordingRequest(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				// Mirror of OnAddRecordingRequest that ships a removal request built the same way.
				if (eventInfo.SourceType == DispatcherItemTypes.Agent)
				{
					var e = new RemoveRecordingRequest
					{
						EventId = 0,
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						SiteId = "",
						ServerId = "",
						AgentId = eventInfo.SourceId,
						RequestorSup = parameters as string,
					};
					{
						_EventShipping.RemoveRecordingRequest(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log RemoveRecordingRequest event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Event handler invoked when Dispatcher routes a formal event to create a MonitorWarning event to Eventshipper.
		/// </summary>
		/// <param name="eventInfo"></param>
		/// <param name="triggerId"></param>
		/// <param name="parameters"></param>
		public void OnMonitorWarn(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);

				if (eventInfo.SourceType == DispatcherItemTypes.Agent)
				{
					// Expects an object array whose [0] is the monitored contact id. An empty
					// array logs an error and ships with string.Empty as ContactId.
					var messageParams = (object[])parameters;
					if (messageParams.Length < 1)
					{
						Log(string.Format("Invalid arguments for MonitorWarning event '{0}'", messageParams.Length), MonitoringLevel.Error);
					}
					var e = new MonitorWarning
					{
						EventId = 0,
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						SiteId = "",
						ServerId = "",
						AgentId = eventInfo.SourceId,
						ContactId = (messageParams.Length > 0 ? messageParams[0] as string : string.Empty),
					};
					{
						_EventShipping.MonitorWarning(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log MonitorWarning event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}


		public void OnMonitorStart(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);

				if (eventInfo.SourceType == DispatcherItemTypes.Agent)
				{
					// [0] is the contact id and [1] the agent being monitored. Missing entries
					// fall back to string.Empty, and entries of another type become null.
					var messageParams = (object[])parameters;
					if (messageParams.Length < 1)
					{
						Log(string.Format("Invalid arguments for MonitorStart event '{0}'", messageParams.Length), MonitoringLevel.Error);
					}
					var e = new MonitorStart
					{
						EventId = 0,
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						SiteId = "",
						ServerId = "",
						AgentId = eventInfo.SourceId,
						ContactId = (messageParams.Length > 0 ? messageParams[0] as string : string.Empty),
						SpiedAgentId = (messageParams.Length > 1 ? messageParams[1] as string : string.Empty),
					};
					{
						_EventShipping.MonitorStart(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log OnMonitor_Start event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}
	
		
		public void OnMonitorEnd(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				// Logs null in place of parameters, so a null parameters object does not throw and
				// MonitorEnd still ships.
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, null, eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);

				if (eventInfo.SourceType == DispatcherItemTypes.Agent)
				{
					var e = new MonitorEnd
					{
						EventId = 0,
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						SiteId = "",
						ServerId = "",
						AgentId = eventInfo.SourceId,
					};
					{
						_EventShipping.MonitorEnd(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log MonitorEnd event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}


		public void OnVoiceListeningStart(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				// Unlike the stop handler, this trace calls parameters.ToString(), so a null
				// parameters object sends the start event into the catch unshipped.
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);

				if (eventInfo.SourceType == DispatcherItemTypes.Agent)
				{
					// The monitored agent id is parameters as a string.
					VoiceListeningStart e = new VoiceListeningStart()
					{
						EventId = 0,
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						SiteId = "",
						ServerId = "",
						AgentId = eventInfo.SourceId,
						SpiedAgentId = parameters as string,
					};
					{
						_EventShipping.VoiceListeningStart(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log OnVoice_ListeningStart event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}


		public void OnVoiceListeningStop(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				// Same null-tolerant trace as OnMonitorEnd, so the stop event does not depend on
				// parameters.
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, null, eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);

				if (eventInfo.SourceType == DispatcherItemTypes.Agent)
				{
					VoiceListeningStop e = new VoiceListeningStop()
					{
						EventId = 0,
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						SiteId = "",
						ServerId = "",
						AgentId = eventInfo.SourceId,
					};
					{
						_EventShipping.VoiceListeningStop(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log OnVoice_ListeningStop event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}

		public void OnViewScreenStart(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, parameters.ToString(), eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);

				if (eventInfo.SourceType == DispatcherItemTypes.Agent)
				{
					// A non-string parameter leaves SpiedAgentId null; the event is still shipped.
					string spiedAgentId = parameters as string;

					ViewScreenStart e = new ViewScreenStart()
					{
						EventId = 0,
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						SiteId = "",
						ServerId = "",
						AgentId = eventInfo.SourceId,
						SpiedAgentId = spiedAgentId,
					};
					{
						_EventShipping.ViewScreenStart(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log OnView_ScreenStart event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}


		public void OnViewScreenStop(DispatcherEventInfo eventInfo, string triggerId, object parameters)
		{
			try
			{
				// Null-tolerant trace, as in the other stop handlers.
				Log(string.Format("{0} {1} {2}, {3}",
					eventInfo.SourceId, triggerId, null, eventInfo.SourceType.ToString()),
					MonitoringLevel.VerboseWarning
					);

				if (eventInfo.SourceType == DispatcherItemTypes.Agent)
				{
					ViewScreenStop e = new ViewScreenStop()
					{
						EventId = 0,
						UTCDateTime = eventInfo.EventUtcTime,
						TimezoneOffset = new TimeSpan(0, eventInfo.EventUtcOffset, 0),
						SiteId = "",
						ServerId = "",
						AgentId = eventInfo.SourceId,
					};
					{
						_EventShipping.ViewScreenStop(e);
					}
				}
			}
			catch (Exception ex)
			{
				Log("Failed to log OnView_ScreenStop event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
		}
		
		/// <summary>
		/// Builds the follow-up contact-list event for the offered cases in OnStateEvent. It copies
		/// contact id, time, zone offset and site and server ids from the offered event so both
		/// records line up. It returns null only if building the object throws.
		/// </summary>
		SetContactListId CreateSetContactListId(string contactListId, ContactEvents metadata, DispatcherEventInfo eventInfo)
		{
			try
			{
				SetContactListId setContactListId = new SetContactListId()
				{
					EventId = 0,
					UTCDateTime = metadata.UTCDateTime,
					TimezoneOffset = metadata.TimezoneOffset,
					SiteId = metadata.SiteId,
					ServerId = metadata.ServerId,
					ContactId = metadata.ContactId,
					ContactListId = contactListId
				};
				return setContactListId;
			}
			catch (Exception ex)
			{
				Log("Failed to log CreateSetContactListId event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
			return null;
		}

		/// <summary>
		/// Same copying rule as CreateSetContactListId, carrying the UUI string instead.
		/// </summary>
		SetUui CreateSetUui(string uui, ContactEvents metadata, DispatcherEventInfo eventInfo)
		{
			try
			{
				SetUui setUui = new SetUui()
				{
					EventId = 0,
					UTCDateTime = metadata.UTCDateTime,
					TimezoneOffset = metadata.TimezoneOffset,
					SiteId = metadata.SiteId,
					ServerId = metadata.ServerId,
					ContactId = metadata.ContactId,
					UUI = uui,
				};
				return setUui;
			}
			catch (Exception ex)
			{
				Log("Failed to log CreateSetContactListId event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
			return null;
		}

		/// <summary>
		/// Same copying rule again, carrying the customer id. On failure it logs at Error level and
		/// returns null.
		/// </summary>
		SetCustomerId CreateSetCustomerId(string customerId, ContactEvents metadata, DispatcherEventInfo eventInfo)
		{
			try
			{
				SetCustomerId setCustomerId = new SetCustomerId()
				{
					EventId = 0,
					UTCDateTime = metadata.UTCDateTime,
					TimezoneOffset = metadata.TimezoneOffset,
					SiteId = metadata.SiteId,
					ServerId = metadata.ServerId,
					ContactId = metadata.ContactId,
					CustomerId = customerId,
				};
				return setCustomerId;
			}
			catch (Exception ex)
			{
				Log("Failed to log CreateSetContactListId event.", MonitoringLevel.Error);
				Log(ex.ToString(), MonitoringLevel.Error);
			}
			return null;
		}
	}
}
