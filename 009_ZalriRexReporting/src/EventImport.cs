/*
 * Polls an events database for rows after the last processed id, turns each row into a typed
 * parameter list and forwards it to the EventShipping method chosen by the row's event number.
 * LoadEventFormDB drives the flow: it reads a batch through EventsDatabase, and for each row it
 * clears _Parameters, fills it first from the URL-encoded Parameters column through SetDataInfo
 * and then from fixed columns, and calls SendEvent. SendEvent casts the entries back to the types
 * each shipping method takes. The resume id, the database handle and the monitoring sink are
 * static, so all instances share them. Failures for a row or an event are logged through
 * MonitoringLog and do not stop the loop.
 */
using System;
using System.Threading;
using System.IO;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using ZalriRex.Tools.Threading;
using ZalriRex.Tools.Remoting;

namespace ZalriRex.Reporting
{
	/// <summary>
	/// Each instance keeps its own parameter list, counters and shipping target. It reads and
	/// advances the static event id, so two instances share one resume position and the last
	/// constructed one decides which database is read.
	/// </summary>
	public class EventImport
	{
		/// <summary>
		/// Counts polls since the last one that returned a row. A null reader always adds one. A
		/// reader with no rows adds one only while the count is below 10000. Any row resets it to
		/// zero. It only appears in the log line LoadEventFormDB writes.
		/// </summary>
		private int m_InfoReadsWihtoutData = 0;
		/// <summary>
		/// Time of the previous LoadEventFormDB call. MinValue means there has been no call yet and
		/// selects the shorter log line. The same value is the start time for measuring the query.
		/// </summary>
		private DateTime m_InfoLastRun = DateTime.MinValue;
		/// <summary>
		/// Threshold for the slow query log line. The five-argument TimeSpan constructor takes
		/// days, hours, minutes, seconds and milliseconds, so 60000 ms is one minute.
		/// </summary>
		private TimeSpan m_InfoSqlQueryWrnTime = new TimeSpan(0,0,0,0,60000);

		/// <summary>
		/// Shared by all instances. The constructor fills it from the AppDomain data slot named
		/// Monitoring and, if it is still null, the Monitoring property fills it on first use.
		/// </summary>
		private static IMonitoring m_Monitoring = null;
		/// <summary>
		/// Static handle that every constructor call replaces. LoadEventFormDB reads through it,
		/// and DebugActive forwards its flag to it.
		/// </summary>
		private static EventsDatabase m_DatabaseEvent = null;
		/// <summary>
		/// Set only through CallbackReporting, which also rebuilds m_QueueReporintg around the new
		/// callback.
		/// </summary>
		private static WaitCallback m_CallbackReporting;
		/// <summary>
		/// Public, and replaced by a new pool each time CallbackReporting is set.
		/// </summary>
		public static QueueProcessingPool m_QueueReporintg;
		/// <summary>
		/// Id of the last row read. Because it is static, it is the resume point for every
		/// instance. The constructor seeds it with lastEventId, and each row overwrites it with its
		/// Ident column before the rest of the row is parsed.
		/// </summary>
		private static Int64 m_CurrentEventId = 0;
		private static Int64 m_PreviousEventId = 0;
		/// <summary>
		/// Parameters of the row being processed, keyed by EventClassData. A value may be a string,
		/// int, bool, DateTime, TimeSpan or Int64, depending on whether it came from SetDataInfo or
		/// from a fixed column, and SendEvent casts it back to that type. The list is cleared
		/// before each row, so it holds only one row's data at a time.
		/// </summary>
		private SortedList<EventClassData, object> _Parameters =
			new SortedList<EventClassData, object>();
		internal static FileStream m_RawStream;
		/// <summary>
		/// Starts as true, so every MonitoringLog call is written until DebugActive is turned off.
		/// </summary>
		private bool m_DebugActive = true;
		/// <summary>
		/// Supplies the text of the error the constructor logs when the events database cannot be
		/// created.
		/// </summary>
		private MessageList m_MessageList = new MessageList(MessageList.MessageListType.Ed);
		/// <summary>
		/// Batch size passed to EventsDatabase.Read. Zero or less selects the Read overload that
		/// takes no count.
		/// </summary>
		private int m_QueryAmount = 0;
		/// <summary>
		/// Used only when EventsDatabase is created in the constructor, so changing it afterwards
		/// does not affect the existing database object.
		/// </summary>
		private int _DatabaseTimeOut = 0;

		private static StreamFormatter m_Formatter = new StreamFormatter();

		/// <summary>
		/// Receives every event SendEvent dispatches. It also owns the named queue Reporting, which
		/// GetQueueCount and SetCallbackQueue use.
		/// </summary>
		public EventShipping _EventShipping = new EventShipping();

		/// <summary>
		/// Stores the settings, resolves monitoring and creates the events database. lastEventId
		/// becomes the shared resume point that the next LoadEventFormDB passes to Read.
		/// </summary>
		public EventImport(IDbManagementAddon dbManagementAddon, string dbType, DBConnectionProperties connectionProperties, bool multiTable, int amount, int timeOut, Int64 lastEventId, bool databaseUpdate)
		{
			_DatabaseTimeOut = timeOut;
			// Taken straight from the AppDomain here. If it is null, the Monitoring property
			// builds a fallback the first time a log entry is written.
			m_Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;

			m_QueryAmount = amount;
			m_CurrentEventId = lastEventId;
			// A failure to create the database is logged and not rethrown, so the object is still
			// constructed. m_DatabaseEvent then keeps its earlier value, which is null if no
			// instance created one before.
			try
			{
				m_DatabaseEvent = new EventsDatabase(dbManagementAddon, dbType, connectionProperties, _DatabaseTimeOut, databaseUpdate);
				// Set right after construction, so the table mode is in place before the first
				// Read.
				m_DatabaseEvent.MultiTable = multiTable;
			}
			catch (Exception Err)
			{
				// string.Format inserts dbType into the message text. With the default DebugActive
				// of true, MonitoringLog writes both lines.
				MonitoringLog(string.Format(m_MessageList.Message(32000), dbType), MonitoringLevel.ShowStopper | MonitoringLevel.Standard);
				MonitoringLog(Err.ToString(), MonitoringLevel.ShowStopper | MonitoringLevel.Standard);
			}
		}

		/// <summary>
		/// Resolves the sink in order: the cached static field, then the AppDomain data slot named
		/// Monitoring, then a TraceMonitoring created by reflection with logging turned on. The
		/// result is cached in the static field, so later instances reuse it.
		/// </summary>
		public IMonitoring Monitoring
		{
			get
			{
				if (m_Monitoring == null)
				{
					m_Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
				}
				if (m_Monitoring == null)
				{
					// Type.GetType needs the assembly-qualified form "Namespace.Type, Assembly".
					// It returns null when the type cannot be found, and CreateInstance then
					// throws.
					m_Monitoring = Activator.CreateInstance(Type.GetType("ZalriRex.ApplicationServer.Diagnostics.TraceMonitoring, CrAppServer")) as IMonitoring;
					m_Monitoring.LogLevel = MonitoringLevel.TurnOn;
				}
				return m_Monitoring;
			}
			set
			{
				// Replaces the static sink, so the new value is used by every instance.
				m_Monitoring = value;
			}
		}

		/// <summary>
		/// Setting the callback also builds a new QueueProcessingPool from it, with the argument 1,
		/// a name and below-normal thread priority. The previous pool object is replaced, not
		/// reused.
		/// </summary>
		public static WaitCallback CallbackReporting
		{
			get { return m_CallbackReporting; }
			set
			{
				m_CallbackReporting = value;
				// Built on every set, including when the same callback is assigned again.
				m_QueueReporintg = new QueueProcessingPool(1, m_CallbackReporting, "Reporting processing thread", ThreadPriority.BelowNormal);
			}
		}

		/// <summary>
		/// Reads and writes the static id. A value set here is seen by every instance and is the id
		/// that the next LoadEventFormDB passes to Read.
		/// </summary>
		public long CurrentEventId
		{
			get { return m_CurrentEventId; }
			set { m_CurrentEventId = value; }
		}

		/// <summary>
		/// Exposes the empty-poll counter so callers can read or reset it. LoadEventFormDB sets it
		/// back to 0 on the first row.
		/// </summary>
		public int InfoReadsWihtoutData
		{
			get { return m_InfoReadsWihtoutData; }
			set { m_InfoReadsWihtoutData = value; }
		}

		/// <summary>
		/// LoadEventFormDB compares the measured query time with this value using strictly greater
		/// than, so a query that takes exactly this long is not reported.
		/// </summary>
		public TimeSpan InfoSqlQueryWrnTime
		{
			get { return m_InfoSqlQueryWrnTime; }
			set { m_InfoSqlQueryWrnTime = value; }
		}

		/// <summary>
		/// Also pushes the flag to the database object when there is one. If the database could not
		/// be created, only the local flag changes.
		/// </summary>
		public bool DebugActive
		{
			get { return m_DebugActive; }
			set
			{
				m_DebugActive = value;
				if (m_DatabaseEvent != null)
				{
					m_DatabaseEvent.DebugActive = value;
				}
			}
		}

		/// <summary>
		/// Writes under category Import when debugging is on. When it is off, only entries whose
		/// level equals Warning or ShowStopper are kept, under category Import!. The test uses ==,
		/// not a flag test, so a combined level such as ShowStopper | Standard passes only if its
		/// value equals one of those two.
		/// </summary>
		protected void MonitoringLog(string text, MonitoringLevel monLevel)
		{
			if (m_DebugActive)
			{
				// Goes through the property rather than the field, so the lazy fallback sink is
				// created if nothing was registered.
				Monitoring.Log(text, "Import", monLevel);
			}
			else
			{
				if (monLevel == MonitoringLevel.Warning || monLevel == MonitoringLevel.ShowStopper)
				{
					Monitoring.Log(text, "Import!", monLevel);
				}
			}
		}

		/// <summary>
		/// Counts items waiting in EventShipping's Reporting queue, not in the static
		/// m_QueueReporintg pool.
		/// </summary>
		public int GetQueueCount()
		{
			return _EventShipping.QueuePool("Reporting").Count;
		}

		/// <summary>
		/// Registers the callback on EventShipping under the same Reporting name that GetQueueCount
		/// reads.
		/// </summary>
		public void SetCallbackQueue(WaitCallback waitCallback)
		{
			_EventShipping.AddCallbackQueue("Reporting", waitCallback);
		}

		/// <summary>
		/// Runs one poll: it reads rows after m_CurrentEventId, converts each row to parameters and
		/// dispatches it. Callers call it repeatedly, and each call resumes from the id the
		/// previous call reached.
		/// </summary>
		public void LoadEventFormDB()
		{
			// The interval to the previous call is logged only when there was one. It is computed
			// before m_InfoLastRun is overwritten below.
			if (m_InfoLastRun == DateTime.MinValue)
			{
				MonitoringLog("LoadEventFormDB. CurrentID: " + m_CurrentEventId.ToString() + ". Try :" + m_InfoReadsWihtoutData, MonitoringLevel.Information);
			}
			else
			{
				MonitoringLog("LoadEventFormDB. CurrentID: " + m_CurrentEventId.ToString() + ". Try :" + m_InfoReadsWihtoutData + ". Previous check was " + DateTime.Now.Subtract(m_InfoLastRun).TotalSeconds + " secondes ago.", MonitoringLevel.Information);
			}
			// Stamped before the query so that the check after Read measures the query time. It
			// also becomes the next call's previous-check time. Example: stamped at 10:00:00, Read
			// returns at 10:01:05, 65 s exceeds the one-minute default and the slow query line is
			// written.
			m_InfoLastRun = DateTime.Now;

			IDataReader dReader;
			// A zero or negative batch size uses the one-argument Read. A positive size, such as
			// 500, is passed along with the id.
			if (m_QueryAmount <= 0)
			{
				dReader = m_DatabaseEvent.Read(m_CurrentEventId);
			}
			else
			{
				dReader = m_DatabaseEvent.Read(m_CurrentEventId, m_QueryAmount);
			}
			// Strictly greater than the threshold. The elapsed time is measured again inside the
			// message, so the logged figure can be slightly larger than the one tested.
			if (DateTime.Now.Subtract(m_InfoLastRun) > m_InfoSqlQueryWrnTime)
			{
				MonitoringLog("LoadEventFormDB. Wrn: query execution time was " + DateTime.Now.Subtract(m_InfoLastRun).TotalMilliseconds + "ms", MonitoringLevel.Debug);
			}
			// A null reader counts as a poll without data and ends the call; there is no reader to
			// close.
			if (dReader == null)
			{
				m_InfoReadsWihtoutData++;

				return;
			}
			else
			{
				// A non-null reader is counted as empty up front, and the first row resets the
				// count, so only batches with no rows leave it raised. The cap of 10000 applies
				// only on this path. Example: three empty polls give 3, then a poll with one row
				// gives 0.
				if (m_InfoReadsWihtoutData < 10000)
				{
					m_InfoReadsWihtoutData++;
				}
			}

			// Rows are handled one at a time in the order the reader returns them, and each row
			// reuses the same _Parameters list.
			while (dReader.Read())
			{

				// Reset on every row, so the counter is 0 after any batch that had at least one
				// row.
				m_InfoReadsWihtoutData = 0;

				EventClassNames ecEvent;
				try
				{
					// Cleared for each row, so defaults that SendEvent added for the previous row
					// are gone before this row is filled.
					_Parameters.Clear();
					// Keeps the id of the row before this one.
					m_PreviousEventId = m_CurrentEventId;
					// The id advances before the row is parsed, so a row that throws later still
					// moves the resume point past it.
					m_CurrentEventId = Convert.ToInt64(dReader["Ident"]);
					// The free-form parameters go in first. The fixed columns below use Add, so if
					// the string already carried one of these keys, Add throws ArgumentException
					// and the whole row is logged in the catch.
					SetDataInfo(dReader["Parameters"].ToString());
					// Unboxed directly, so the UTCDateTime column must come back from the reader
					// as a DateTime value.
					_Parameters.Add(EventClassData.UTCDateTime, (System.DateTime) dReader["UTCDateTime"]);
					// The column holds minutes. TimeSpan(0, m, 0) means hours, minutes, seconds,
					// so 120 becomes 02:00:00 and -90 becomes -01:30:00.
					_Parameters.Add(EventClassData.TimezoneOffset, new TimeSpan(0, Convert.ToInt32(dReader["TimezoneOffset"]), 0));
					// ServerId and SiteId are stored as strings through ToString, matching the
					// string casts in every SendEvent case.
					_Parameters.Add(EventClassData.ServerId, dReader["ServerId"].ToString());
					_Parameters.Add(EventClassData.SiteId, dReader["SiteId"].ToString());
					// Stored as a boxed Int64 to match the (Int64) cast that every SendEvent case
					// applies.
					_Parameters.Add(EventClassData.Ident, m_CurrentEventId);

					// EventId is read as a 16-bit number and cast to the enum. Any number
					// converts, and one the switch does not list reaches its default branch.
					ecEvent = (EventClassNames) Convert.ToInt16(dReader["EventId"]);
					// SendEvent catches its own errors, so a failing event does not reach the
					// catch below.
					SendEvent(ecEvent);
				}
				catch (Exception exc)
				{
					// Errors from reading columns or from SetDataInfo end only this row, and the
					// loop continues with the next one.
					MonitoringLog("ERR: probelm loading Event from db", MonitoringLevel.ShowStopper | MonitoringLevel.Standard);
					MonitoringLog(exc.ToString(), MonitoringLevel.ShowStopper | MonitoringLevel.Standard);
				}
			}
			// Closed only after every row has been read.
			dReader.Close();
		}

		/// <summary>
		/// Dispatches the current _Parameters to the EventShipping method for eventClass. The cases
		/// read their entries with direct casts, so a missing key raises KeyNotFoundException and a
		/// value of the wrong type raises InvalidCastException. Both are caught at the end and
		/// logged, and the event is not shipped. Entries that SetDataInfo left as strings are
		/// turned into numbers or booleans here with int.Parse and bool.Parse.
		/// </summary>
		public void SendEvent(EventClassNames eventClass)
		{
			try
			{
				switch (eventClass)
				{
					// ExternalTime has no conversion in SetDataInfo, so it is passed on as the
					// decoded string. ContactExternalType arrives as an int and is cast to the
					// enum through int. This case passes no timestamp or timezone.
					case EventClassNames.ContactExtraData:
						_EventShipping.ContactExtraData(
						(Int64)_Parameters[EventClassData.Ident],
						(string)_Parameters[EventClassData.SiteId],
						(string)_Parameters[EventClassData.ServerId],
						(string)_Parameters[EventClassData.ContactId],
						(ContactExternalTypes)(int)_Parameters[EventClassData.ContactExternalType],
						(string)_Parameters[EventClassData.ExternalSource],
						_Parameters[EventClassData.ExternalTime]);
						break;
					case EventClassNames.AnswerMachineDetectionStart:
						_EventShipping.AnswerMachineDetectionStart(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.CallId]
						);
						break;
					// Result is one of the keys SetDataInfo parses as int, which is what lets it
					// be cast to AmdResult here.
					case EventClassNames.AnswerMachineInfo:
						_EventShipping.AnswerMachineInfo(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.CallId],
							(string)_Parameters[EventClassData.MediaId],
							(AmdResult)_Parameters[EventClassData.Result]
						);
						break;
					// Rows without a role, team or agent type get defaults. The role is the int 1,
					// so the UserRoles cast works, and the two ids are empty strings. Assigning
					// through the indexer adds a missing key.
					case EventClassNames.AgentLogin:
						if (!(_Parameters.ContainsKey(EventClassData.UserRole)))
							_Parameters[EventClassData.UserRole] = 1;
						if (!(_Parameters.ContainsKey(EventClassData.AgentTeamId)))
							_Parameters[EventClassData.AgentTeamId] = "";
						if (!(_Parameters.ContainsKey(EventClassData.AgentType)))
							_Parameters[EventClassData.AgentType] = "";
						_EventShipping.AgentLogin(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId],
							(UserRoles)_Parameters[EventClassData.UserRole],
							(string)_Parameters[EventClassData.AgentType],
							(string)_Parameters[EventClassData.AgentTeamId]
						);
						break;
					case EventClassNames.AgentActiveContact:
						_EventShipping.AgentActiveContact(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId],
							(string)_Parameters[EventClassData.ContactId]
						);
						break;
					// ClientRoles is converted to int by SetDataInfo and passed unchanged.
					case EventClassNames.AgentClientRoles:
						_EventShipping.AgentClientRoles(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId],
							(Int32)_Parameters[EventClassData.ClientRoles]
						);
						break;
					case EventClassNames.AgentLogout:
						_EventShipping.AgentLogout(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId]
						);
						break;
					// One row can produce two shipments. If PauseReasonId is present, the pause
					// code is sent first inside its own try, so a failure there is logged and
					// AgentNotReady is still shipped. Reason arrives as an int and is cast to
					// MediaType.
					case EventClassNames.AgentNotReady:
						try
						{
							if (_Parameters.ContainsKey(EventClassData.PauseReasonId))
								_EventShipping.AgentSetPauseCodeId(
									(Int64)_Parameters[EventClassData.Ident],
									(DateTime)_Parameters[EventClassData.UTCDateTime],
									(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
									(string)_Parameters[EventClassData.SiteId],
									(string)_Parameters[EventClassData.ServerId],
									(string)_Parameters[EventClassData.AgentId],
									(string)_Parameters[EventClassData.PauseReasonId]
								);
						}
						catch (Exception Err)
						{
							MonitoringLog("ERR: problem importing old EventClassNames.AgentNotReady (EventClassData.PauseReasonId)" + "", MonitoringLevel.Standard | MonitoringLevel.Debug);
							MonitoringLog(Err.ToString(), MonitoringLevel.Standard | MonitoringLevel.Debug);
						}
						_EventShipping.AgentNotReady(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId],
							(MediaType)_Parameters[EventClassData.Reason]
						);
						break;
					case EventClassNames.AgentSetPauseCodeId:
						_EventShipping.AgentSetPauseCodeId(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId],
							(string)_Parameters[EventClassData.PauseReasonId]
						);
						break;
					case EventClassNames.AgentDialing:
						_EventShipping.AgentDialing(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.TeamId]
						);
						break;
					case EventClassNames.AgentUnreachable:
						_EventShipping.AgentUnreachable(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId],
							(string)_Parameters[EventClassData.ContactId]
						);
						break;
					case EventClassNames.AgentProcessing:
						_EventShipping.AgentProcessing(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.AgentId],
							(string)_Parameters[EventClassData.ThisDN]
						);
						break;
					// Reason is the same int key used by AgentNotReady. ThisDN stays a string.
					case EventClassNames.AgentReady:
						_EventShipping.AgentReady(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId],
							(MediaType)_Parameters[EventClassData.Reason],
							(string)_Parameters[EventClassData.ThisDN]
						);
						break;
					// The seven counters and Relayed are converted by SetDataInfo to int and bool.
					// A row missing any of them fails the whole event.
					case EventClassNames.AgentSoftphoneNetworkInfo:
						_EventShipping.AgentSoftphoneNetworkInfo(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.ExternalObjectId],
							(int)_Parameters[EventClassData.TotalJitterBufferLoss],
							(int)_Parameters[EventClassData.ConcealedVoiceBufferLoss],
							(int)_Parameters[EventClassData.DiscardedVoiceBufferLoss],
							(int)_Parameters[EventClassData.TotalSentPackets],
							(int)_Parameters[EventClassData.TotalReceivedPackets],
							(int)_Parameters[EventClassData.TotalSentOctets],
							(int)_Parameters[EventClassData.TotalReceivedOctets],
							(bool)_Parameters[EventClassData.Relayed]
						);
						break;
					// MediaType is an int from SetDataInfo and is cast to the enum. The address
					// fields are passed as decoded strings.
					case EventClassNames.ChatContactOffered:
						_EventShipping.ChatContactOffered(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(MediaType)_Parameters[EventClassData.MediaType],
							(string)_Parameters[EventClassData.SourceAddress],
							(string)_Parameters[EventClassData.CollectedAddress],
							(string)_Parameters[EventClassData.ConversionTable],
							(string)_Parameters[EventClassData.UniquePointId],
							(string)_Parameters[EventClassData.ExternalSource]
						);
						break;
					// ContactState is left as a string by SetDataInfo and parsed here.
					// DisconnectedSide and MappedDisconnectReason arrive as ints.
					case EventClassNames.ContactDisconnected:
						_EventShipping.ContactDisconnected(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.UniquePointId],
							(DisconnectParty)_Parameters[EventClassData.DisconnectedSide],
							int.Parse((string)_Parameters[EventClassData.ContactState]),
							(MappedReason)_Parameters[EventClassData.MappedDisconnectReason]
						);
						break;
					case EventClassNames.ContactHeld:
						_EventShipping.ContactHeld(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(ContactHeldReason)_Parameters[EventClassData.HeldReason]
						);
						break;
					case EventClassNames.ContactRelationship:
						_EventShipping.ContactRelationship(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(OriginatorType)_Parameters[EventClassData.OriginatorType],
							(string)_Parameters[EventClassData.OriginatorId],
							(RelationTypes)_Parameters[EventClassData.RelationType],
							(string)_Parameters[EventClassData.RelatedActivityId]
						);
						break;
					// MergeWarnings and RelatedQueues default to empty strings. The remaining
					// numeric and boolean fields are required and parsed from strings. For
					// example, Attempt "2" becomes 2, and ConsiderForFallback "True" becomes true,
					// because bool.Parse ignores case.
					case EventClassNames.ContactQualification:
						if (!(_Parameters.ContainsKey(EventClassData.MergeWarnings)))
							_Parameters.Add(EventClassData.MergeWarnings, "");
						if (!(_Parameters.ContainsKey(EventClassData.RelatedQueues)))
							_Parameters.Add(EventClassData.RelatedQueues, "");
						_EventShipping.ContactQualification(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							int.Parse((string)_Parameters[EventClassData.SelectedInterflowQueue]),
							bool.Parse((string)_Parameters[EventClassData.ConsiderForFallback]),
							(string)_Parameters[EventClassData.UserInfo],
							(OriginatorType)_Parameters[EventClassData.OriginatorType],
							(string)_Parameters[EventClassData.OriginatorId],
							int.Parse((string)_Parameters[EventClassData.Attempt]),
							int.Parse((string)_Parameters[EventClassData.TotalAttempts]),
							(string)_Parameters[EventClassData.MergeWarnings],
							(string)_Parameters[EventClassData.RelatedQueues]
						);
						break;
					// TotalAttempts, ConsiderForFallback and IsRouted are parsed from strings
					// here. OriginatorType arrives as an int.
					case EventClassNames.ContactTopic:
						_EventShipping.ContactTopic(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.ReasonCode],
							(string)_Parameters[EventClassData.Comment],
							(OriginatorType)_Parameters[EventClassData.OriginatorType],
							(string)_Parameters[EventClassData.OriginatorId],
							int.Parse((string)_Parameters[EventClassData.TotalAttempts]),
							bool.Parse((string)_Parameters[EventClassData.ConsiderForFallback]),
							bool.Parse((string)_Parameters[EventClassData.IsRouted])
						);
						break;
					case EventClassNames.ContactTerminated:
						_EventShipping.ContactTerminated(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.AgentId],
							(string)_Parameters[EventClassData.ContactInitiatorType]
						);
						break;
					case EventClassNames.VoiceDisconnected:
						_EventShipping.VoiceDisconnected(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.AgentId]
						);
						break;
					// QueueType defaults to 1 when absent. When present, SetDataInfo has already
					// made it an int, so both paths give an int for the QueueType cast. Position
					// and the other counts stay strings until int.Parse here.
					case EventClassNames.Dequeue:
						if (!(_Parameters.ContainsKey(EventClassData.QueueType)))
							_Parameters.Add(EventClassData.QueueType, 1);
						_EventShipping.Dequeue(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.QueueId],
							int.Parse((string)_Parameters[EventClassData.Position]),
							int.Parse((string)_Parameters[EventClassData.BackupPosition]),
							int.Parse((string)_Parameters[EventClassData.TotalPositions]),
							int.Parse((string)_Parameters[EventClassData.BroadcastedEstimatedWaiting]),
							(QueueType)_Parameters[EventClassData.QueueType],
							int.Parse((string)_Parameters[EventClassData.RepresentativeCount])
						);
						break;
					case EventClassNames.EMailContactOffered:
						_EventShipping.EMailContactOffered(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(MediaType)_Parameters[EventClassData.MediaType],
							(string)_Parameters[EventClassData.SourceAddress],
							(string)_Parameters[EventClassData.CollectedAddress],
							(string)_Parameters[EventClassData.ConversionTable],
							(string)_Parameters[EventClassData.UniquePointId],
							(string)_Parameters[EventClassData.Subject],
							(string)_Parameters[EventClassData.Message],
							(string)_Parameters[EventClassData.ExternalSource]
						);
						break;
					case EventClassNames.EndConsult:
						_EventShipping.EndConsult(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId]
						);
						break;
					case EventClassNames.EndIVR:
						_EventShipping.EndIVR(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.IvrId]
						);
						break;
					case EventClassNames.DialingFinished:
						_EventShipping.DialingFinished(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.UniquePointId]
						);
						break;
					// Same QueueType default as Dequeue, written with the indexer instead of Add.
					// Both forms only add, because the key is known to be missing.
					case EventClassNames.Enqueue:
						if (!(_Parameters.ContainsKey(EventClassData.QueueType)))
							_Parameters[EventClassData.QueueType] = 1;
						_EventShipping.Enqueue(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.QueueId],
							int.Parse((string)_Parameters[EventClassData.TotalInQueue]),
							int.Parse((string)_Parameters[EventClassData.TotalPositions]),
							(QueueType)_Parameters[EventClassData.QueueType],
							int.Parse((string)_Parameters[EventClassData.NumberOfAttachedData])
						);
						break;
					case EventClassNames.IVRInfo:
						_EventShipping.IVRInfo(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.IvrId],
							(string)_Parameters[EventClassData.VXMLAccessInfo],
							(string)_Parameters[EventClassData.UniquePointId]
						);
						break;
					// When only FaultyWFConnId is present, its value is copied to
					// OriginatorIdErrEvent, which the call below needs. An existing
					// OriginatorIdErrEvent is never overwritten.
					case EventClassNames.ActivityIsClosed:
						if (_Parameters.ContainsKey(EventClassData.FaultyWFConnId) && !(_Parameters.ContainsKey(EventClassData.OriginatorIdErrEvent)))
							_Parameters[EventClassData.OriginatorIdErrEvent] = _Parameters[EventClassData.FaultyWFConnId];
						_EventShipping.ActivityIsClosed(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(Reaction)_Parameters[EventClassData.ReactionType],
							(string)_Parameters[EventClassData.OriginatorIdErrEvent]
						);
						break;
					case EventClassNames.Overflow:
						_EventShipping.Overflow(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(OriginatorType)_Parameters[EventClassData.OriginatorType],
							(string)_Parameters[EventClassData.OriginatorId],
							(OverflowCondition)_Parameters[EventClassData.OverflowCondition],
							(string)_Parameters[EventClassData.ConditionValue],
							(Reaction)_Parameters[EventClassData.ReactionType],
							(string)_Parameters[EventClassData.ReactionValue]
						);
						break;
					case EventClassNames.PhoneContactAccepted:
						_EventShipping.PhoneContactAccepted(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId]
						);
						break;
					case EventClassNames.PhoneContactConnected:
						_EventShipping.PhoneContactConnected(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId]
						);
						break;
					// Four optional fields get defaults, each stored in the type its cast expects:
					// DialingMode "", OutboundMode 0, IsTransfer false and OriginalQueue -1.
					// CallForwardEnabled has no default, so a row without it fails.
					case EventClassNames.PhoneContactDialing:
						if (!(_Parameters.ContainsKey(EventClassData.DialingMode)))
							_Parameters[EventClassData.DialingMode] = "";
						if (!(_Parameters.ContainsKey(EventClassData.OutboundMode)))
							_Parameters[EventClassData.OutboundMode] = 0;
						if (!(_Parameters.ContainsKey(EventClassData.IsTransfer)))
							_Parameters[EventClassData.IsTransfer] = false;
						if (!(_Parameters.ContainsKey(EventClassData.OriginalQueue)))
							_Parameters[EventClassData.OriginalQueue] = -1;
						_EventShipping.PhoneContactDialing(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(MediaType)_Parameters[EventClassData.MediaType],
							(string)_Parameters[EventClassData.SourceAddress],
							(string)_Parameters[EventClassData.CollectedAddress],
							(string)_Parameters[EventClassData.DialedNumber],
							(string)_Parameters[EventClassData.ConversionTable],
							(string)_Parameters[EventClassData.UniquePointId],
							(string)_Parameters[EventClassData.ExternalSource],
							(string)_Parameters[EventClassData.DialingMode],
							(OutboundMode)_Parameters[EventClassData.OutboundMode],
							(bool)_Parameters[EventClassData.IsTransfer],
							(int)_Parameters[EventClassData.OriginalQueue],
							(bool)_Parameters[EventClassData.CallForwardEnabled],
							(string)_Parameters[EventClassData.SecondarySourceAddress],
							(string)_Parameters[EventClassData.ConnectionInitiatorType]
						);
						break;
					case EventClassNames.PhoneContactOffered:
						if (!(_Parameters.ContainsKey(EventClassData.DialingMode)))
							_Parameters[EventClassData.DialingMode] = "";
						_EventShipping.PhoneContactOffered(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(MediaType)_Parameters[EventClassData.MediaType],
							(string)_Parameters[EventClassData.Destination],
							(string)_Parameters[EventClassData.Originator],
							(string)_Parameters[EventClassData.UUI],
							(string)_Parameters[EventClassData.ActivityId],
							(string)_Parameters[EventClassData.LowLevelInfo],
							(string)_Parameters[EventClassData.CampaignId],
							(string)_Parameters[EventClassData.RecordingId],
							(string)_Parameters[EventClassData.ThreadId]
						);
						break;
					case EventClassNames.PhoneContactRinging:
						_EventShipping.PhoneContactRinging(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId]
						);
						break;
					// Same QueueType default and string-to-int parsing as Dequeue, except that
					// NumberOfAttachedData is passed in place of RepresentativeCount.
					case EventClassNames.QueuePositionChanged:
						if (!(_Parameters.ContainsKey(EventClassData.QueueType)))
							_Parameters[EventClassData.QueueType] = 1;
						_EventShipping.QueuePositionChanged(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.QueueId],
							int.Parse((string)_Parameters[EventClassData.Position]),
							int.Parse((string)_Parameters[EventClassData.BackupPosition]),
							int.Parse((string)_Parameters[EventClassData.TotalPositions]),
							int.Parse((string)_Parameters[EventClassData.BroadcastedEstimatedWaiting]),
							(QueueType)_Parameters[EventClassData.QueueType],
							int.Parse((string)_Parameters[EventClassData.NumberOfAttachedData])
						);
						break;
					case EventClassNames.SendAutoAnswer:
						_EventShipping.SendAutoAnswer(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId]
						);
						break;
					case EventClassNames.SendAutoReceive:
						_EventShipping.SendAutoReceive(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId]
						);
						break;
					case EventClassNames.SetLanguage:
						_EventShipping.SetLanguage(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.Language]
						);
						break;
					// IsSelfservice is not in SetDataInfo's bool list, so it is parsed from its
					// string here.
					case EventClassNames.StartIVR:
						_EventShipping.StartIVR(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.IvrId],
							bool.Parse((string)_Parameters[EventClassData.IsSelfservice])
						);
						break;
					case EventClassNames.StartPhoneConsult:
						_EventShipping.StartPhoneConsult(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.TargetAgentId],
							(string)_Parameters[EventClassData.ConsultedAddress]
						);
						break;
					case EventClassNames.SetCustomerId:
						_EventShipping.SetCustomerId(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.CustomerId]
						);
						break;
					case EventClassNames.SetScreenRecording:
						_EventShipping.SetScreenRecording(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.ScreenRecordingFilePath]
						);
						break;
					case EventClassNames.SetContactListId:
						_EventShipping.SetContactListId(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.ContactList]
						);
						break;
					case EventClassNames.ContactInitiated:
						_EventShipping.ContactInitiated(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.AgentId],
							(string)_Parameters[EventClassData.ScriptId]
						);
						break;
					case EventClassNames.tempConsultEnd:
						_EventShipping.tempConsultEnd(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							bool.Parse((string)_Parameters[EventClassData.IsFinal])
						);
						break;
					// DialedNumber defaults to an empty string. WarmConsult must be present and
					// has already been made a bool by SetDataInfo.
					case EventClassNames.tempConsultNew:
						if (!(_Parameters.ContainsKey(EventClassData.DialedNumber)))
							_Parameters[EventClassData.DialedNumber] = "";
						_EventShipping.tempConsultNew(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.TargetAgentId],
							(string)_Parameters[EventClassData.ConsultedAddress],
							(string)_Parameters[EventClassData.DialedNumber],
							(bool)_Parameters[EventClassData.WarmConsult]
						);
						break;
					// Same DialedNumber default as tempConsultNew.
					case EventClassNames.Reconnect:
						if (!(_Parameters.ContainsKey(EventClassData.DialedNumber)))
							_Parameters[EventClassData.DialedNumber] = "";
						_EventShipping.Reconnect(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.ReconnectedAddress],
							(string)_Parameters[EventClassData.DialedNumber]
						);
						break;
					// HasMedia is parsed from a string here. The same key is parsed again in
					// tempForwardResult.
					case EventClassNames.tempConsultProgress:
						_EventShipping.tempConsultProgress(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							bool.Parse((string)_Parameters[EventClassData.HasMedia]),
							(string)_Parameters[EventClassData.ConsultAnswerAddress]
						);
						break;
					case EventClassNames.tempForwardRequest:
						_EventShipping.tempForwardRequest(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.DestinationAddress],
							(string)_Parameters[EventClassData.Language]
						);
						break;
					case EventClassNames.tempForwardResult:
						_EventShipping.tempForwardResult(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							bool.Parse((string)_Parameters[EventClassData.Success]),
							bool.Parse((string)_Parameters[EventClassData.HasMedia])
						);
						break;
					// Reason is stored as an int, so ToString passes its decimal text, for example
					// 3 becomes "3", rather than an enum name. If the int parse failed in
					// SetDataInfo, the original text is passed unchanged.
					case EventClassNames.StateMachineReset:
						_EventShipping.StateMachineReset(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							_Parameters[EventClassData.Reason].ToString()
						);
						break;
					case EventClassNames.ContactPreview:
						_EventShipping.ContactPreview(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.AgentId]
						);
						break;
					case EventClassNames.AgentTeamChange:
						_EventShipping.AgentTeamChange(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId],
							(string)_Parameters[EventClassData.AgentTeamId]
						);
						break;
					case EventClassNames.EventserverStateChange:
						_EventShipping.EventserverStateChange(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							bool.Parse((string)_Parameters[EventClassData.IsRecovering])
						);
						break;
					case EventClassNames.AgentSetWaitingCodeId:
						_EventShipping.AgentSetWaitingCodeId(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId],
							(string)_Parameters[EventClassData.WaitingTime]
						);
						break;
					// UserMessageEvent arrives as an int for the MessageEventType cast.
					// ChatSelectInitialMessageGroup is a string parsed here.
					case EventClassNames.ChatMessage:
						_EventShipping.ChatMessage(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.ConversationId],
							(MessageEventType)_Parameters[EventClassData.UserMessageEvent],
							(string)_Parameters[EventClassData.UniquePointId],
							(string)_Parameters[EventClassData.SourceAddress],
							int.Parse((string)_Parameters[EventClassData.ChatSelectInitialMessageGroup])
						);
						break;
					case EventClassNames.SetUui:
						_EventShipping.SetUui(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.Uui]
						);
						break;
					// Severity is parsed from its string. OriginatorType is stored as an int, so
					// ToString yields its number as text.
					case EventClassNames.LogEvent:
						_EventShipping.LogEvent(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.LogMessage],
							(string)_Parameters[EventClassData.CallId],
							int.Parse((string)_Parameters[EventClassData.Severity]),
							_Parameters[EventClassData.OriginatorType].ToString()
						);
						break;

					// Type is left as a string by SetDataInfo and parsed to int here.
					case EventClassNames.RecordingEvent:
						_EventShipping.RecordingEvent(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.UserId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.RecordingId],
							int.Parse((string)_Parameters[EventClassData.Type])
						);
						break;
					case EventClassNames.TranscriptionStartedEvent:
						_EventShipping.TranscriptionStartedEvent(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.CallId],
							(string)_Parameters[EventClassData.TranscriptionSessionId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.AgentId],
							(string)_Parameters[EventClassData.WaveIndex]
						);
						break;
					case EventClassNames.TranscriptionFailedEvent:
						_EventShipping.TranscriptionFailedEvent(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.CallId],
							(string)_Parameters[EventClassData.EventErrorParameter]
						);
						break;
					case EventClassNames.TranscriptionCompletedEvent:
						_EventShipping.TranscriptionCompletedEvent(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.CallId],
							(string)_Parameters[EventClassData.FullTranscript],
							(string)_Parameters[EventClassData.HighConfidenceTranscript],
							(string)_Parameters[EventClassData.LowConfidenceTranscript],
							(string)_Parameters[EventClassData.HitRegionList],
							(string)_Parameters[EventClassData.HitList],
							(string)_Parameters[EventClassData.WaveIndex]
						);
						break;
					// ClassificationTime is the only key SetDataInfo parses to DateTime. If that
					// parse failed, the string stays in place and this cast throws.
					case EventClassNames.DialerAction:
						_EventShipping.DialerAction(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId],
							(string)_Parameters[EventClassData.DialerAction],
							int.Parse((string)_Parameters[EventClassData.NumberOfDials]),
							(DateTime)_Parameters[EventClassData.ClassificationTime],
							(string)_Parameters[EventClassData.DialerMode]
						);
						break;
					case EventClassNames.PhoneContactReconnect:
						_EventShipping.PhoneContactReconnect(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.UniquePointId],
							int.Parse((string)_Parameters[EventClassData.ContactState])
						);
						break;
					case EventClassNames.MonitorWarning:
						_EventShipping.MonitorWarning(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId],
							(string)_Parameters[EventClassData.ContactId]
						);
						break;
					case EventClassNames.MonitorStart:
						_EventShipping.MonitorStart(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.ViewScreenFilePath]
						);
						break;
					case EventClassNames.MonitorEnd:
						_EventShipping.MonitorEnd(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId]
						);
						break;
					case EventClassNames.ViewScreenStart:
						_EventShipping.ViewScreenStart(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId],
							(string)_Parameters[EventClassData.ViewScreenFilePath]
						);
						break;
					case EventClassNames.ViewScreenStop:
						_EventShipping.ViewScreenStop(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId]
						);
						break;
					case EventClassNames.RecordingStart:
						_EventShipping.RecordingStart(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.AgentInitiatedRecordingDirectory],
							(string)_Parameters[EventClassData.AgentInitiatedRecordingPath]
						);
						break;
					case EventClassNames.RecordingStop:
						_EventShipping.RecordingStop(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId]
						);
						break;
					case EventClassNames.AddRecordingRequest:
						_EventShipping.AddRecordingRequest(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId],
							(string)_Parameters[EventClassData.RecordReason]
						);
						break;
					case EventClassNames.RemoveRecordingRequest:
						_EventShipping.RemoveRecordingRequest(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.AgentId],
							(string)_Parameters[EventClassData.RecordReason]
						);
						break;
					case EventClassNames.SetRecordingResourceId:
						_EventShipping.SetRecordingResourceId(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.MediaId]
						);
						break;
					// IsForbidden is one of the keys SetDataInfo converts to bool.
					case EventClassNames.SetRecordingForbidden:
						_EventShipping.SetRecordingForbidden(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(bool)_Parameters[EventClassData.IsForbidden]
						);
						break;
					// IsParticipant and ResetOtherAgents are both converted to bool by SetDataInfo
					// and are required.
					case EventClassNames.VoiceConference:
						_EventShipping.VoiceConference(
							(Int64)_Parameters[EventClassData.Ident],
							(DateTime)_Parameters[EventClassData.UTCDateTime],
							(TimeSpan)_Parameters[EventClassData.TimezoneOffset],
							(string)_Parameters[EventClassData.SiteId],
							(string)_Parameters[EventClassData.ServerId],
							(string)_Parameters[EventClassData.ContactId],
							(string)_Parameters[EventClassData.AgentId],
							(bool)_Parameters[EventClassData.IsParticipant],
							(bool)_Parameters[EventClassData.ResetOtherAgents]
						);
						break;

					// New events. not managed.
					case EventClassNames.AssignedAgent: break;
					case EventClassNames.AssignedQueue: break;
					case EventClassNames.ContactAssigned: break;
					case EventClassNames.ContactMaterialised: break;

					// Reached by any enum value not listed above, including a number from the
					// EventId column that has no name. The event is logged and dropped.
					default:
						MonitoringLog("ERR: import event unknown (" + eventClass.ToString() + ") ", MonitoringLevel.Standard | MonitoringLevel.Debug);
						break;
				}
			}
			catch (Exception Err)
			{
				// Any cast or parse failure above lands here. LoadEventFormDB has already moved
				// m_CurrentEventId past this row.
				MonitoringLog("ERR: problem while importing event " + eventClass.ToString() + " ", MonitoringLevel.Standard | MonitoringLevel.Debug);
				MonitoringLog(Err.ToString(), MonitoringLevel.Standard | MonitoringLevel.Debug);
			}
		}

		/// <summary>
		/// Parses a string of the form Key=value&amp;Key=value into _Parameters. It splits on
		/// '&amp;' first and URL-decodes each piece afterwards, so an encoded %26 inside a value
		/// stays in that value. The key is everything before the first '=' and the value everything
		/// after it, so "AgentId=a%3Db" decodes to key AgentId and value "a=b". Keys must be
		/// EventClassData names, otherwise the parse throws out to the caller.
		/// </summary>
		public void SetDataInfo(string parameters)
		{
			int i;
			char[] argSeparator = { '&' };
			string[] paramsSplitted;
			string param;
			string data;
			EventClassData pCode;

			// Split keeps empty pieces, so "A=1&&B=2" yields an empty middle piece. That piece has
			// no '=', so Substring below throws.
			paramsSplitted = parameters.Split(argSeparator);
			for (i = 0; i < paramsSplitted.Length; i++)
			{
				// UrlDecode also turns '+' into a space, so a literal plus must arrive as %2B.
				param = System.Web.HttpUtility.UrlDecode(paramsSplitted[i]);

				// Enum.Parse is case-sensitive here and also accepts a number in place of a name.
				// An unknown name, or a piece without '=' (IndexOf returns -1, so Substring gets
				// length -1), throws. The exception is not caught in this method, so the rest of
				// the string is skipped and LoadEventFormDB logs the row.
				pCode = (EventClassData) Enum.Parse(typeof(EventClassData), param.Substring(0, param.IndexOf("=")));
				// Example: "Position=3" has '=' at index 8 and length 10, so the value starts at
				// index 9 with length 1 and is "3".
				data = param.Substring(param.IndexOf("=") + 1, param.Length - (param.IndexOf("=") + 1));

				// Values stay strings unless a case below converts them. A failed conversion is
				// logged and the string is kept, so the mismatch shows up later as a cast error in
				// SendEvent.
				object propValue = data;
				switch (pCode)
				{
					case EventClassData.ClassificationTime:
						try
						{
							// DateTime.Parse uses the current culture, so the accepted date
							// formats depend on the host's settings.
							propValue = DateTime.Parse(data);
						}
						catch (Exception Err)
						{
							MonitoringLog("ERR: converting " + pCode.ToString() + " to datetime." + "(Parameters: " + parameters + "", MonitoringLevel.ShowStopper | MonitoringLevel.Standard);
							MonitoringLog(Err.ToString(), MonitoringLevel.ShowStopper | MonitoringLevel.Standard);
						}
						break;
					// SendEvent casts these keys to bool, so they must be converted here.
					// bool.Parse accepts "True" or "false" in any case and allows surrounding
					// whitespace.
					case EventClassData.WarmConsult:
					case EventClassData.IsForbidden:
					case EventClassData.IsParticipant:
					case EventClassData.ResetOtherAgents:
					case EventClassData.Relayed:
					case EventClassData.IsTransfer:
					case EventClassData.CallForwardEnabled:
						try
						{
							propValue = bool.Parse(data);
						}
						catch (Exception Err)
						{
							MonitoringLog("ERR: converting " + pCode.ToString() + " to bool." + "(Parameters: " + parameters + "", MonitoringLevel.ShowStopper | MonitoringLevel.Standard);
							MonitoringLog(Err.ToString(), MonitoringLevel.ShowStopper | MonitoringLevel.Standard);
						}
						break;

					// Named here to keep them as strings. They behave the same as the default
					// branch.
					case EventClassData.ConnectionInitiatorType:
					case EventClassData.ContactInitiatorType:
					case EventClassData.DialingMode:
					case EventClassData.EventErrorParameter:
					case EventClassData.FullTranscript:
					case EventClassData.HighConfidenceTranscript:
					case EventClassData.HitList:
					case EventClassData.HitRegionList:
					case EventClassData.LowConfidenceTranscript:
					case EventClassData.RoutingType:
					case EventClassData.UserInfo:
					case EventClassData.WaveIndex:
						break;
					// SendEvent casts these to int or to enums, which needs a boxed int. The text
					// must be a plain integer such as "2" or "-1", otherwise the string is kept
					// and the later cast fails.
					case EventClassData.Result:
					case EventClassData.HeldReason:
					case EventClassData.MediaType:
					case EventClassData.DisconnectedSide:
					case EventClassData.MappedDisconnectReason:
					case EventClassData.Reason:
					case EventClassData.OriginatorType:
					case EventClassData.TransferedAttempt:
					case EventClassData.QueueType:
					case EventClassData.UserRole:
					case EventClassData.OutboundMode:
					case EventClassData.OverflowCondition:
					case EventClassData.ReactionType:
					case EventClassData.RelationType:
					case EventClassData.UserMessageEvent:
					case EventClassData.OriginalQueue:
					case EventClassData.ContactExternalType:
					case EventClassData.TotalJitterBufferLoss:
					case EventClassData.ConcealedVoiceBufferLoss:
					case EventClassData.DiscardedVoiceBufferLoss:
					case EventClassData.TotalSentPackets:
					case EventClassData.TotalReceivedPackets:
					case EventClassData.TotalSentOctets:
					case EventClassData.TotalReceivedOctets:
					case EventClassData.ClientRoles:
						try
						{
							propValue = int.Parse(data);
						}
						catch (Exception Err)
						{
							MonitoringLog("ERR: converting " + pCode.ToString() + " to int32." + "(Parameters: " + parameters + "", MonitoringLevel.ShowStopper | MonitoringLevel.Standard);
							MonitoringLog(Err.ToString(), MonitoringLevel.ShowStopper | MonitoringLevel.Standard);
						}
						break;
					default: break;
				}
				// Add throws when the key is already present, so if a key repeats in the string,
				// the first value wins and the repeat is logged.
				try
				{
					_Parameters.Add(pCode, propValue);
				}
				catch (Exception Err)
				{
					MonitoringLog("ERR: adding parameter " + pCode.ToString() + " with value " + propValue.ToString() + " to the array." + "(Parameters: " + parameters + "", MonitoringLevel.ShowStopper | MonitoringLevel.Standard);
					MonitoringLog(Err.ToString(), MonitoringLevel.ShowStopper | MonitoringLevel.Standard);
				}
			}
		}
	}
}
