using System;
using System.Data;
using System.Collections.Generic;
using System.Xml;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using System.Collections.Specialized;
using ZalriRex.Admin;
using System.Data.SqlClient;

namespace ZalriRex.Dialer
{
	/// <summary>
	/// Base class for contacts data sources that use a database
	/// </summary>
	public abstract class BaseDBContactsDataSource : IContactsDataSource
	{
		# region Protected Fields

		/// <summary>
		/// System data table
		/// </summary>
		protected string m_SystemDataTable = "SystemData";
		/// <summary>
		/// Contacts database user data table
		/// </summary>
		protected string m_UserDataTable = "Data";
		/// <summary>
		/// Campaign quotas table
		/// </summary>
		protected string m_QuotasTable = "Quotas";
		/// <summary>
		/// Time related to quota cache expirations
		/// </summary>
		protected string m_QuotasTimerelatedField;
		/// <summary>
		/// Minimum delay the quotas data has, in milliseconds
		/// </summary>
		protected int m_QuotasMinimumDelay;
		/// <summary>
		/// Maximum delay the quotas data has, in milliseconds
		/// </summary>
		protected int m_QuotasMaximumDelay = int.MaxValue;
		/// <summary>
		/// Only relevant when m_TimeRelatedField has a value. Means that there is no 'granularity' in the time related field,
		/// so that any calculation based in its values needs also to provide it with relative 0 or current time when querying quota rows
		/// </summary>
		protected bool m_QuotasTimeRelatedFieldIsNow;
		/// <summary>
		/// Granularity of quota values' expirations
		/// </summary>
		protected int m_QuotasGranularity;
		/// <summary>
		/// The campaign id associated with the rows in the quotas table
		/// </summary>
		protected string m_CampaignId = string.Empty;

		#endregion

		# region Protected Methods

		/// <summary>
		/// Prepares the data sources retrieval operation to get non-targeted callbacks
		/// </summary>
		/// <param name="count">Number of contacts each thread will request when polling the data source</param>
		/// <param name="media">The media type queues that the data source will provide contacts to</param>
		/// <param name="currentActivity">Current activity of queues associated to this data source</param>
		/// <param name="dialingModeOverrideNeeded">True if dialing mode should be zero or greater</param>
		protected abstract void PrepareNonTargetedCallbacks(int count, MediaType media, string currentActivity, bool dialingModeOverrideNeeded);
		/// <summary>
		/// Prepares the data sources lock operation
		/// </summary>
		protected abstract void PrepareLock(object[] ids);
		/// <summary>
		/// Prepares the data sources unlock operation
		/// </summary>
		protected abstract void PrepareUnlock(object[] ids);
		/// <summary>
		/// Prepares the data sources set qualification operation
		/// </summary>
		protected abstract void PrepareSetQualification(string internalId, string qualificationId);
		/// <summary>
		/// Prepares data sources retrieval operation using contact id
		/// </summary>
		/// <param name="internalId">Guid for contact whose data is requested</param>
		protected abstract void PrepareRetrievalById(string internalId);
		/// <summary>
		/// Prepares data sources retrieval operation using contact id and customer id
		/// </summary>
		/// <param name="internalId">Guid for contact whose data is requested</param>
		protected abstract void PrepareRetrievalByCustomerId(string internalId, string customerId);
		/// <summary>
		/// Prepares the data sources retrieval operation to get next contacts
		/// </summary>
		/// <param name="count">Number of contacts each thread will request when polling the data source</param>
		/// <param name="media">The media type queues that the data source will provide contacts to</param>
		/// <param name="currentActivity">Current activity of queues associated to this data source</param>
		protected abstract void PrepareRetrieval(int count, MediaType media, string currentActivity);
		/// <summary>
		/// Prepares the data sources retrieval operation to get next contacts
		/// </summary>
		/// <param name="count">Number of contacts each thread will request when polling the data source</param>
		/// <param name="media">The media type queues that the data source will provide contacts to</param>
		/// <param name="currentActivity">Current activity of queues associated to this data source</param>
		protected abstract void PrepareProgressiveRetrieval(int count, MediaType media, string currentActivity);
		/// <summary>
		/// Prepares the data sources retrieval operation to get next targeted callback contacts
		/// </summary>
		/// <param name="media">The media type queues that the data source will provide contacts to</param>
		/// <param name="currentActivity">Current activity of queues associated to this data source</param>
		protected abstract void PrepareGetTargetedCallbacksRetrieval(MediaType media, string currentActivity);
		/// <summary>
		/// Prepares the data sources set callback operation
		/// </summary>
		protected abstract void PrepareSetCallback(string internalId, string agentId, string targetHandler, string targetActivityId, string previousActivity, string targetDestination, DateTime dialStartDate, DateTime dialEndDate, int dialingModeOverride, bool increaseDialed);
		/// <summary>
		/// Prepares the data sources set retry at operation
		/// </summary>
		protected abstract void PrepareSetRetryAt(string internalId, ContactState state, DateTime dialStartDate, int dialingModeOverride, string activityChange, bool increaseDialed);
		/// <summary>
		/// Prepares the data sources set retry not before operation
		/// </summary>
		protected abstract void PrepareSetRetryNotBefore(string internalId, ContactState state, DateTime dialStartDate, int dialingModeOverride, string activityChange, bool increaseDialed);
		/// <summary>
		/// Prepares the data sources do not retry operation
		/// </summary>
		protected abstract void PrepareDoNotRetry(string internalId, ContactState state, string agentId, bool increaseDialed);
		/// <summary>
		/// Prepares the data sources set status operation
		/// </summary>
		protected abstract void PrepareSetStatus(string internalId, string activity, string contactId, DialDisconnectionReason reason, string destination);
		/// <summary>
		/// Prepares the data sources set new activity operation
		/// </summary>
		protected abstract void PrepareSetNewActivity(string internalId, string newActivityId, ContactState state, string handlerActivity, string handler);
		/// <summary>
		/// Prepares the data sources get system data information operation
		/// </summary>
		protected abstract void PrepareGetSystemDataInformationRetrieval(MediaType media, string activity);
		/// <summary>
		/// Prepares a database action
		/// </summary>
		/// <param name="toExecute"></param>
		protected abstract void PrepareDBAction(string toExecute);
		/// <summary>
		/// Prepares the data source operation to select missed contacts
		/// </summary>
		/// <param name="count">Maximum number of contacts to return</param>
		/// <param name="delayMinutes">Number of minutes required after missedOn time before considering the contact</param>
		protected abstract void PrepareVerifyMissed(int count, int delayMinutes, int dialingModeOverride, int sortInfo);

		/// <summary>
		/// Saves destination information
		/// </summary>
		/// <param name="destination"></param>
		/// <param name="sequence"></param>
		protected void InitializeDestination(ContactDestination destination, int sequence)
		{
			// Only fixed-value mappings for this sequence are applied, meaning Value is zero or
			// more. Column-backed mappings carry -1 and are filled from the row instead.
			IList<ContactDestinationField> destinationFields = m_DestinationFields.Values;
			for (int i = 0; i < destinationFields.Count; i++)
			{
				if (destinationFields[i].Sequence == sequence &&
					destinationFields[i].Value >= 0)
				{
					switch (destinationFields[i].Meaning)
					{
						case DestinationFieldMeaning.DestinationCost:
							destination.Cost = destinationFields[i].Value;
							break;
						case DestinationFieldMeaning.DestinationMedia:
							destination.SetMedia(destinationFields[i].Value);
							break;
						case DestinationFieldMeaning.DestinationRole:
							destination.SetRole(destinationFields[i].Value);
							break;
						case DestinationFieldMeaning.DestinationType:
							destination.SetType(destinationFields[i].Value);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Retrieves requested destination fields
		/// </summary>
		/// <param name="media"></param>
		/// <returns></returns>
		protected string[] GetStaticDestinationFields(MediaType media)
		{
			// A static media mapping qualifies when its bits are a subset of the requested media.
			// For example, a value of 1 matches media 3 (1 & 3 == 1). For each such mapping, the
			// destination field with the same sequence is added.
			List<string> fields = new List<string>();
			IList<ContactDestinationField> destinationFields = m_DestinationFields.Values;
			for (int i = 0; i < destinationFields.Count; i++)
			{
				int mediavalue = (int) media;
				if (destinationFields[i].Meaning == DestinationFieldMeaning.DestinationMedia &&
					destinationFields[i].Value >= 0 &&
					(destinationFields[i].Value & mediavalue) == destinationFields[i].Value)
				{
					for (int j = 0; j < destinationFields.Count; j++)
					{
						if (destinationFields[j].Meaning == DestinationFieldMeaning.Destination &&
							destinationFields[j].Sequence == destinationFields[i].Sequence)
						{
							fields.Add(destinationFields[j].Name);
							break;
						}
					}
				}
			}
			return fields.ToArray();
		}

		/// <summary>
		/// Retrieves requested destination fields
		/// </summary>
		/// <param name="media"></param>
		/// <returns></returns>
		protected DestinationMediaCondition[] GetDynamicDestinationFields(MediaType media)
		{
			// Only runtime media columns are collected, marked by a negative Value. Entries are
			// keyed by sequence so that a destination column and its media column are paired. A
			// sequence missing either half is dropped.
			SortedList<int, DestinationMediaCondition> destinations = new SortedList<int, DestinationMediaCondition>();
			IList<ContactDestinationField> destinationFields = m_DestinationFields.Values;
			DestinationMediaCondition toSet = null;
			for (int i = 0; i < destinationFields.Count; i++)
			{
				if (destinationFields[i].Meaning == DestinationFieldMeaning.DestinationMedia &&
					destinationFields[i].Value < 0)
				{
					// TryGetValue sets toSet to null when the key is absent. That is what makes
					// the null test a valid "not yet seen" check.
					destinations.TryGetValue(destinationFields[i].Sequence, out toSet);
					if (toSet == null)
					{
						toSet = new DestinationMediaCondition(string.Empty, destinationFields[i].Name);
						destinations.Add(destinationFields[i].Sequence, toSet);
					}
					else
					{
						destinations[destinationFields[i].Sequence].MediaField = destinationFields[i].Name;
					}
				}
				else if (destinationFields[i].Meaning == DestinationFieldMeaning.Destination)
				{
					destinations.TryGetValue(destinationFields[i].Sequence, out toSet);
					if (toSet == null)
					{
						toSet = new DestinationMediaCondition(destinationFields[i].Name, string.Empty);
						destinations.Add(destinationFields[i].Sequence, toSet);
					}
					else
					{
						destinations[destinationFields[i].Sequence].DestinationField = destinationFields[i].Name;
					}
				}
			}
			List<DestinationMediaCondition> conditions = new List<DestinationMediaCondition>();
			for (int i = 0; i < destinations.Count; i++)
			{
				if (!String.IsNullOrEmpty(destinations.Values[i].DestinationField) &&
					!String.IsNullOrEmpty(destinations.Values[i].MediaField))
				{
					conditions.Add(destinations.Values[i]);
				}
			}
			return conditions.ToArray();
		}

		/// <summary>
		/// Opens the connection of a command, switching to the configured database when needed
		/// </summary>
		/// <param name="command">Command whose connection is opened</param>
		protected void OpenConnection(IDbCommand command)
		{
			SqlConnectionExtension.MonitorConnection(command.Connection);
			command.Connection.Open();
			// The connection switches to m_DatabaseChange only when it is set and differs from the
			// database the connection string opened.
			if (m_DatabaseChange != null && !m_DatabaseChange.Equals(command.Connection.Database))
			{
				command.Connection.ChangeDatabase(m_DatabaseChange);
			}
		}

		/// <summary>
		/// Opens a connection, switching to the configured database when needed
		/// </summary>
		/// <param name="connection">Connection to open</param>
		protected void OpenConnection(IDbConnection connection)
		{
			SqlConnectionExtension.MonitorConnection(connection);
			connection.Open();
			if (m_DatabaseChange != null && !m_DatabaseChange.Equals(connection.Database))
			{
				connection.ChangeDatabase(m_DatabaseChange);
			}
		}

		#endregion

		# region Initialization

		/// <summary>
		/// Initializes contacts provider.
		/// </summary>
		/// <param name="id">id (usually campaign internal id) to identify contacts to provide contacts from.</param>
		/// <param name="connection">Connection string for data source</param>
		/// <param name="dataSource">Data source</param>
		/// <param name="configuration">XML Configuration for the data source</param>
		/// <param name="extraData">Any other information coming from source</param>
		public virtual void Initialize(string id, string connection, string dataSource, XmlNodeList configuration, NameValueCollection extraData)
		{
			m_ContextTrace = string.Format("ContactsProvider({0})", id);

			m_Id = id;
			m_Configuration = configuration;

			// Unknown node names are ignored. Fields that are absent from the configuration stay
			// null.
			for (int i = 0; i < configuration.Count; i++)
			{
				string nodeName = configuration[i].Name;
				switch (nodeName)
				{
					case "contactId":
						m_FieldContactId = configuration[i].InnerText;
						break;
					case "description":
						m_FieldDescription = configuration[i].InnerText;
						break;
					case "customerId":
						m_FieldCustomerId = configuration[i].InnerText;
						break;
					case "appointmentArea":
						m_FieldAppointmentArea = configuration[i].InnerText;
						break;
					case "UserFilter":
						m_UserFilter = new DataFilter(configuration[i]);
						break;
					case "SystemFilter":
						m_SystemFilter = new DataFilter(configuration[i]);
						break;
					case "CurrentActivityFilter":
						m_CurrentActivityFilter = new DataFilter(configuration[i]);
						break;
					case "UserSortOrders":
						m_UserSortOrder = new DataSortOrder(configuration[i]);
						break;
					case "SystemSortOrders":
						m_SystemSortOrder = new DataSortOrder(configuration[i]);
						break;
					case "others":
						XmlNodeList configOthers = configuration[i].SelectNodes("meaning");
						for (int j = 0; j < configOthers.Count; j++)
						{
							XmlNode toparse = configOthers.Item(j);
							string fieldName = toparse.Attributes["fieldname"].Value;
							int meaning = XmlConvert.ToInt32(toparse.Attributes["role"].Value);
							// SortedList.Add throws on a duplicate field name, which aborts the
							// rest of Initialize.
							m_OtherMeaningFulFields.Add(fieldName, meaning);
						}
						break;
					case "destinations":
						XmlNodeList configDestinations = configuration[i].SelectNodes("destination");
						// The position j of each destination node becomes its sequence number. All
						// attributes on one node share it, which is how they are grouped into a
						// single ContactDestination.
						for (int j = 0; j < configDestinations.Count; j++)
						{
							XmlNode toparse = configDestinations.Item(j);
							string fieldName = toparse.Attributes["value"].Value;
							// Each column name is a key in m_DestinationFields. A column reused
							// across destinations or meanings makes Add throw.
							m_DestinationFields.Add(
								fieldName,
								new ContactDestinationField(fieldName, DestinationFieldMeaning.Destination, -1, j)
								);
							XmlAttribute attribute = toparse.Attributes["mediafield"];
							if (attribute != null)
							{
								m_DestinationFields.Add(
									attribute.Value,
									new ContactDestinationField(attribute.Value, DestinationFieldMeaning.DestinationMedia, -1, j)
									);
							}
							attribute = toparse.Attributes["typefield"];
							if (attribute != null)
							{
								m_DestinationFields.Add(
									attribute.Value,
									new ContactDestinationField(attribute.Value, DestinationFieldMeaning.DestinationType, -1, j)
									);
							}
							attribute = toparse.Attributes["rolefield"];
							if (attribute != null)
							{
								m_DestinationFields.Add(
									attribute.Value,
									new ContactDestinationField(attribute.Value, DestinationFieldMeaning.DestinationRole, -1, j)
									);
							}
							attribute = toparse.Attributes["costfield"];
							if (attribute != null)
							{
								m_DestinationFields.Add(
									attribute.Value,
									new ContactDestinationField(attribute.Value, DestinationFieldMeaning.DestinationCost, -1, j)
									);
							}
							attribute = toparse.Attributes["mediavalue"];
							// A fixed media value is accepted either as an enum name
							// (case-insensitive) or as an integer. A random key is used so that
							// fixed values never collide with real column names. A value that is
							// neither a name nor an integer throws from int.Parse.
							if (attribute != null)
							{
								fieldName = attribute.Value;
								try
								{
									MediaType meaning = (MediaType)Enum.Parse(typeof(MediaType), fieldName, true);
									fieldName = Guid.NewGuid().ToString("N");
									m_DestinationFields.Add(
										fieldName,
										new ContactDestinationField(fieldName, DestinationFieldMeaning.DestinationMedia, (int)meaning, j)
										);
								}
								catch
								{
									fieldName = Guid.NewGuid().ToString("N");
									m_DestinationFields.Add(
										fieldName,
										new ContactDestinationField(fieldName, DestinationFieldMeaning.DestinationMedia, int.Parse(attribute.Value), j)
										);
								}
							}
							attribute = toparse.Attributes["typevalue"];
							if (attribute != null)
							{
								fieldName = attribute.Value;
								try
								{
									ContactDestinationType meaning = (ContactDestinationType)Enum.Parse(typeof(ContactDestinationType), fieldName, true);
									fieldName = Guid.NewGuid().ToString("N");
									m_DestinationFields.Add(
										fieldName,
										new ContactDestinationField(fieldName, DestinationFieldMeaning.DestinationType, (int)meaning, j)
										);
								}
								catch
								{
									fieldName = Guid.NewGuid().ToString("N");
									m_DestinationFields.Add(
										fieldName,
										new ContactDestinationField(fieldName, DestinationFieldMeaning.DestinationType, int.Parse(attribute.Value), j)
										);
								}
							}
							attribute = toparse.Attributes["rolevalue"];
							if (attribute != null)
							{
								fieldName = attribute.Value;
								try
								{
									ContactDestinationRole meaning = (ContactDestinationRole)Enum.Parse(typeof(ContactDestinationRole), fieldName, true);
									fieldName = Guid.NewGuid().ToString("N");
									m_DestinationFields.Add(
										fieldName,
										new ContactDestinationField(fieldName, DestinationFieldMeaning.DestinationRole, (int)meaning, j)
										);
								}
								catch
								{
									fieldName = Guid.NewGuid().ToString("N");
									m_DestinationFields.Add(
										fieldName,
										new ContactDestinationField(fieldName, DestinationFieldMeaning.DestinationRole, int.Parse(attribute.Value), j)
										);
								}
							}
							attribute = toparse.Attributes["costvalue"];
							if (attribute != null)
							{
								// This key is a hyphenated Guid, unlike the "N" format used above.
								// Either form is unique.
								fieldName = Guid.NewGuid().ToString();
								m_DestinationFields.Add(
									fieldName,
									new ContactDestinationField(fieldName, DestinationFieldMeaning.DestinationCost, int.Parse(attribute.Value), j)
									);
							}
						}
						break;
				}
			}
		}

		#endregion

		#region Utility Properties

		/// <summary>
		/// Saves last profit provided by the abstract data source and returns it back in a read
		/// </summary>
		public int LastProfit
		{
			// The five slots form a ring buffer: a profit goes to the slot at the index, which then
			// moves on, back to slot 0 after the last slot (the buffer is then full).
			set
			{
				m_LastExpectedProfits[m_LastExpectedProfitIndex] = value;
				if (m_LastExpectedProfitIndex == m_LastExpectedProfits.Length - 1)
				{
					m_LastExpectedProfitsInitialized = true;
					m_LastExpectedProfitIndex = 0;
				}
				else
					m_LastExpectedProfitIndex++;
			}
			get { return m_LastExpectedProfits[(m_LastExpectedProfitIndex + m_LastExpectedProfits.Length - 1) % m_LastExpectedProfits.Length]; }
		}

		/// <summary>
		/// Identifier for this data source
		/// </summary>
		public string Id
		{
			get { return m_Id; }
		}

		/// <summary>
		/// Gets the actual expected profit for this data source
		/// </summary>
		public int ExpectedProfit
		{
			// The average is taken over all five slots once the buffer has wrapped. Before that it
			// covers the slots written, those before the index. For example, with values 10 and 20
			// and the index at 2, the result is 30 / 2 = 15. Integer division truncates.
			get
			{
				int partialSum = 0;
				for (int i = 0; i < m_LastExpectedProfits.Length; i++)
				{
					partialSum += m_LastExpectedProfits[i];
				}
				if (m_LastExpectedProfitsInitialized)
				{
					return partialSum / m_LastExpectedProfits.Length;
				}
				return partialSum / Math.Max(1, m_LastExpectedProfitIndex);
			}
		}

		private int[] m_LastExpectedProfits = new int[5];
		private int m_LastExpectedProfitIndex;
		private bool m_LastExpectedProfitsInitialized;

		#endregion

		#region Avoid Consecutive End Detections

		/// <summary>
		/// Max number of consecutive contacts whose state is "Done" that will allow another call to be executed
		/// </summary>
		public int MaxConsecutiveEndDetections
		{
			get { return m_MaxConsecutiveEndDetection; }
			set { m_MaxConsecutiveEndDetection = value; }
		}
		/// <summary>
		/// Number of times a data source retrieval will return no contacts. This is an ugly solution that tries to implement an adaptive polling
		/// on the handling threads: it is setup performed once, then all threads should respect that. Hence, to emulated progressive dialing, the same
		/// thread will execute retrieval operations, the one with the best expected profit.
		/// </summary>
		protected int m_ConsecutiveEndDetectionsGeneral;
		/// <summary>
		/// Same logic as m_ConsecutiveEndDetectionsGeneral but taking record on progressive retrievals count.
		/// </summary>
		protected int m_ConsecutiveEndDetectionsProgressive;
		/// <summary>
		/// Same logic as m_ConsecutiveEndDetectionsGeneral but taking record on non-targeted callbacks retrieval count.
		/// </summary>
		protected int m_ConsecutiveEndDetectionsCallbacks;
		/// <summary>
		/// Maximum consecutive loops not executing a data retrieval operation.
		/// </summary>
		protected int m_MaxConsecutiveEndDetection = 100;
		/// <summary>
		/// Forced blockage time for retrievals in general
		/// </summary>
		protected DateTime m_SkipGeneralUntil = DateTime.MinValue;
		/// <summary>
		/// Forced blockage time for progressive retrievals
		/// </summary>
		protected DateTime m_SkipProgressiveContactsUntil = DateTime.MinValue;
		/// <summary>
		/// Forced blockage time for callbacks retrievals
		/// </summary>
		protected DateTime m_SkipCallbacksContactsUntil = DateTime.MinValue;
		/// <summary>
		/// Internal counter to avoid consecutive end detections
		/// </summary>
		protected int m_SkipGeneralCount;
		/// <summary>
		/// Internal counter to avoid consecutive end detections
		/// </summary>
		protected int m_SkipProgressiveContactsCount;
		/// <summary>
		/// Internal counter to avoid consecutive end detections
		/// </summary>
		protected int m_SkipCallbacksCount;
		/// <summary>
		/// Maximum number of times that any retrieval operation may be skipped
		/// </summary>
		public int MaxRetrievalSkipped
		{
			get { return m_MaxSkipCount; }
			set { m_MaxSkipCount = value; }
		}
		/// <summary>
		/// Maximum number of times that any retrieval operation may be skipped
		/// </summary>
		protected int m_MaxSkipCount = 5;

		#endregion

		#region Base Data Source Operations

		/// <summary>
		/// Stores the information about a contact dialing attempt status
		/// </summary>
		/// <param name="internalId">Guid of contact whose dial information has changed</param>
		/// <param name="activity">Current activity</param>
		/// <param name="contactId">ContactId of contact whose dial information has changed</param>
		/// <param name="disconnectReason">Disconnect reason that the dial connection reported for this contact</param>
		public void SetContactDialingStatus(string internalId, string activity, string contactId, DialDisconnectionReason disconnectReason, string destination)
		{
			// Every data operation locks the instance because the command objects and their
			// connections are shared fields. Concurrent use would interleave the parameters and
			// connection state.
			lock (this)
			{
				try
				{
					OpenConnection(m_SetStatusCommand);
					PrepareSetStatus(internalId, activity, contactId, disconnectReason, destination);
					m_SetStatusCommand.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_SetStatusCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning
						);
				}
				finally
				{
					// Closing happens in its own try so that a failure during close cannot hide
					// the original error, which has already been logged.
					try { m_SetStatusCommand.Connection.Close(); }
					catch { }
				}
			}
		}

		/// <summary>
		/// Stores information that makes contact provider to fetch in the future the userdata/contactinfo of contact as a callback
		/// </summary>
		/// <param name="contactId">ContactId of contact whose information needs to be stored</param>
		/// <param name="targetHandler">Target targetHandler to which the callback is (see ContactCallback class)</param>
		/// <param name="targetActivityId">Target targetActivityId for callback request (see ContactCallback class)</param>
		/// <param name="previousActivity"></param>
		/// <param name="targetDestination">The destination number or address that the agent has to use in the callback</param>
		/// <param name="dialStartDate">The date before which the callback should not be executed</param>
		/// <param name="dialEndDate">The date after which the callback might not be relevant</param>
		/// <param name="dialingModeOverride">Any parameter used to directly schedule the callback entry to be assigned of newly freed agents in the corresponding output queue</param>
		/// <param name="increaseDialed"></param>
		public void SuggestNextActionIsCallback(
			string contactId, string agentId, string targetHandler, string targetActivityId, string previousActivity,
			string targetDestination, DateTime dialStartDate, DateTime dialEndDate, int dialingModeOverride,
			bool increaseDialed)
		{
			lock (this)
			{
				try
				{
					OpenConnection(m_SetCallbackCommand);
					// The user-data row is created first, only if the table exists and the row is
					// missing, so that a callback for an unknown contact has a row to join. Every
					// destination column receives the same @Phone value.
					if (!string.IsNullOrEmpty(m_FieldContactId))
					{
						SqlCommand execute = m_SetCallbackCommand.Connection.CreateCommand() as SqlCommand;
						List<string> fields = new List<string>();
						List<string> parameters = new List<string>();
						for (int i = 0; i < m_DestinationFields.Count; i++)
						{
							if (m_DestinationFields.Values[i].Meaning == DestinationFieldMeaning.Destination)
							{
								fields.Add(m_DestinationFields.Values[i].Name);
								parameters.Add("@Phone");
							}
						}
						if (fields.Count > 0)
						{
							execute.CommandText = string.Format(@"if OBJECT_ID(N'{2}',N'U') is not null if not exists (select * from [{2}] where Internal__Id__=@InternalID) "
								+ " insert into [{2}] (Internal__Id__, {0}) values (@InternalID, {1})",
								string.Join(",", fields.ToArray()), string.Join(",", parameters.ToArray()), m_UserDataTable);
						}
						else
						{
							execute.CommandText = string.Format(@"if OBJECT_ID(N'{0}',N'U') is not null if not exists (select * from [{0}] where Internal__Id__=@InternalID) "
								+ " insert into [{0}] (Internal__Id__) values (@InternalID)", m_UserDataTable);
						}
						// A null destination is sent as DBNull, because AddWithValue with a C#
						// null would leave the parameter without a value.
						execute.Parameters.AddWithValue("@InternalID", contactId);
						if (targetDestination != null)
						{
							execute.Parameters.AddWithValue("@Phone", targetDestination);
						}
						else
						{
							execute.Parameters.AddWithValue("@Phone", DBNull.Value);
						}
						execute.ExecuteNonQuery();
					}
					PrepareSetCallback(contactId, agentId, targetHandler, targetActivityId,
						previousActivity, targetDestination, dialStartDate, dialEndDate, dialingModeOverride,
						increaseDialed);
					m_SetCallbackCommand.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_SetCallbackCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning
						);
				}
				finally
				{
					try { m_SetCallbackCommand.Connection.Close(); }
					catch { }
				}
			}
		}

		/// <summary>
		/// Stores information that makes contact provider to sets date of contact's next editable date
		/// </summary>
		/// <param name="contactId">ContactId of contact whose information needs to be stored</param>
		/// <param name="state">State of contact that decided to retry at the given date</param>
		/// <param name="dialStartDate">The date at which the contact should be retried</param>
		/// <param name="dialingModeOverride">Any parameter used to directly schedule the callback entry to be assigned of newly freed agents in the corresponding output queue</param>
		/// <param name="activityChange">To which new Available Connection Group to direct the contact</param>
		public void SuggestNextActionIsRetryAt(string contactId, ContactState state, DateTime dialStartDate, int dialingModeOverride, string activityChange, bool increaseDialed)
		{
			lock (this)
			{
				try
				{
					OpenConnection(m_SetRetryAtCommand);
					PrepareSetRetryAt(contactId, state, dialStartDate, dialingModeOverride, activityChange, increaseDialed);
					m_SetRetryAtCommand.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_SetRetryAtCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning
						);
				}
				finally
				{
					try { m_SetRetryAtCommand.Connection.Close(); }
					catch { }
				}
			}
		}

		/// <summary>
		/// Stores information that makes contact provider to set date of contact's DialStartDate
		/// </summary>
		/// <param name="contactId">ContactId of contact whose information needs to be stored</param>
		/// <param name="state">State of contact that decided to retry at the given date</param>
		/// <param name="dialStartDate">The date before which the contact should not be retried</param>
		/// <param name="dialingModeOverride">Any parameter used to directly schedule the callback entry to be assigned of newly freed agents in the corresponding output queue</param>
		/// <param name="activityChange">To which new Available Connection Group to direct the contact</param>
		public void SuggestNextActionIsRetryNotBefore(string contactId, ContactState state, DateTime dialStartDate, int dialingModeOverride, string activityChange, bool increaseDialed)
		{
			lock (this)
			{
				try
				{
					OpenConnection(m_SetRetryNotBeforeCommand);
					PrepareSetRetryNotBefore(contactId, state, dialStartDate, dialingModeOverride, activityChange, increaseDialed);
					m_SetRetryNotBeforeCommand.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_SetRetryNotBeforeCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning
						);
				}
				finally
				{
					try { m_SetRetryNotBeforeCommand.Connection.Close(); }
					catch { }
				}
			}
		}

		/// <summary>
		/// Decides on the contact's end
		/// </summary>
		/// <param name="contactId"></param>
		/// <param name="state"></param>
		/// <param name="agentId"></param>
		/// <param name="increaseDialed"></param>
		public void SuggestNextActionIsDoNotRetry(string contactId, ContactState state, string agentId, bool increaseDialed)
		{
			// An empty agent selects the command without agent data. Otherwise the agent-specific
			// command runs. Both are prepared by the same PrepareDoNotRetry.
			if (string.IsNullOrEmpty(agentId))
			{
				lock (this)
				{
					try
					{
						OpenConnection(m_SetDoNotRetryCommand);
						PrepareDoNotRetry(contactId, state, agentId, increaseDialed);
						m_SetDoNotRetryCommand.ExecuteNonQuery();
					}
					catch (Exception ex)
					{
						Monitoring.Log(
							string.Format("While executing {0}: {1}",
								m_SetDoNotRetryCommand.CommandText, ex),
							m_ContextTrace, MonitoringLevel.Warning
							);
					}
					finally
					{
						try { m_SetDoNotRetryCommand.Connection.Close(); }
						catch { }
					}
				}
				return;
			}
			lock (this)
			{
				try
				{
					OpenConnection(m_SetDoNotRetryAgentCommand);
					PrepareDoNotRetry(contactId, state, agentId, increaseDialed);
					m_SetDoNotRetryAgentCommand.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_SetDoNotRetryAgentCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning
						);
				}
				finally
				{
					try { m_SetDoNotRetryAgentCommand.Connection.Close(); }
					catch { }
				}
			}
		}

		/// <summary>
		/// Stores information that makes contact provider to fetch in the future the userdata/contactinfo of contact
		/// </summary>
		/// <param name="contactId">ContactId of contact whose information needs to be stored</param>
		/// <param name="newActivityId">New activity to use for next 'dials'</param>
		/// <param name="state">The contactstate value that should be written for this contact</param>
		/// <param name="handlerActivity">Activity to be used for dealing with the current callback request</param>
		/// <param name="handler">The targetHandler associater with the activity</param>
		public void SetNewActivity(string contactId, string newActivityId, ContactState state, string handlerActivity, string handler)
		{
			lock (this)
			{
				try
				{
					OpenConnection(m_SetNewActivityCommand);
					PrepareSetNewActivity(contactId, newActivityId, state, handlerActivity, handler);
					m_SetNewActivityCommand.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_SetNewActivityCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning
						);
				}
				finally
				{
					try { m_SetNewActivityCommand.Connection.Close(); }
					catch { }
				}
			}
		}

		/// <summary>
		/// Unlocks the given contacts
		/// </summary>
		/// <param name="ids">Ids of the contacts to unlock</param>
		public void UnlockContacts(string[] ids)
		{
			lock (this)
			{
				try
				{
					OpenConnection(m_UnlockCommand);
					PrepareUnlock(ids);
					m_UnlockCommand.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_UnlockCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning);
				}
				finally
				{
					try
					{
						m_UnlockCommand.Connection.Close();
					}
					catch { }
				}
			}
		}

		/// <summary>
		/// Sets an agent data qualification
		/// </summary>
		/// <param name="contactId">ContactId of contact whose qualification will be set</param>
		/// <param name="qualificationId">New qualification id</param>
		public void SetQualification(string contactId, string qualificationId)
		{
			lock (this)
			{
				try
				{
					OpenConnection(m_SetQualificationCommand);
					PrepareSetQualification(contactId, qualificationId);
					m_SetQualificationCommand.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_SetQualificationCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning
						);
				}
				finally
				{
					try { m_SetQualificationCommand.Connection.Close(); }
					catch { }
				}
			}
		}

		/// <summary>
		/// System data for a given campaign, media and current activity
		/// </summary>
		/// <param name="media">Media type</param>
		/// <param name="activity">Current activity</param>
		/// <returns>System dta information object</returns>
		public SystemDataInformation GetSystemDataInformation(MediaType media, string activity)
		{
			SystemDataInformation result = new SystemDataInformation();
			lock (this)
			{
				IDataReader reader = null;
				try
				{
					OpenConnection(m_GetSystemDataInformationCommand);
					PrepareGetSystemDataInformationRetrieval(media, activity);
					reader = m_GetSystemDataInformationCommand.ExecuteReader();
					// Only the first row is read. Null columns leave the SystemDataInformation
					// defaults in place. On error, an object with those defaults is returned.
					if (reader.Read())
					{
						if (!reader.IsDBNull(0))
							result.CampaignTotal = reader.GetInt32(0);
						if (!reader.IsDBNull(1))
							result.CampaignToCall = reader.GetInt32(1);
						if (!reader.IsDBNull(2))
							result.CampaignFresh = reader.GetInt32(2);
						if (!reader.IsDBNull(3))
							result.CampaignCalbacks = reader.GetInt32(3);
						if (!reader.IsDBNull(4))
							result.ActTotal = reader.GetInt32(4);
						if (!reader.IsDBNull(5))
							result.ActToCall = reader.GetInt32(5);
						if (!reader.IsDBNull(6))
							result.ActFresh = reader.GetInt32(6);
						if (!reader.IsDBNull(7))
							result.ActCallbacks = reader.GetInt32(7);
						if (!reader.IsDBNull(8))
							result.AvgQuotaProgress = reader.GetInt32(8);
					}
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_GetSystemDataInformationCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning
						);
				}
				finally
				{
					try { reader.Close(); }
					catch { }
					try { m_GetSystemDataInformationCommand.Connection.Close(); }
					catch { }
				}
			}
			return result;
		}

		/// <summary>
		/// Executes an attempt on the connection
		/// </summary>
		/// <param name="toExecute">Statement to execute</param>
		public IDictionary<string, int> DBAction(string toExecute)
		{
			Dictionary<string, int> result = new Dictionary<string, int>();
			lock (this)
			{
				try
				{
					OpenConnection(m_DBActionCommand);
					PrepareDBAction(toExecute);
					IDataReader reader = m_DBActionCommand.ExecuteReader();
					while (reader.Read())
					{
						// Each row must contain a string and an int. A duplicate key throws, and
						// the rows gathered up to that point are returned.
						result.Add(reader.GetString(0), reader.GetInt32(1));
					}
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_DBActionCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning
						);
				}
				finally
				{
					try { m_DBActionCommand.Connection.Close(); }
					catch { }
				}
			}
			return result;
		}

		/// <summary>
		/// Retrieves contact information from storage
		/// </summary>
		/// <param name="contactId">Contact identification</param>
		public ContactInformation GetContact(string contactId)
		{
			IDataReader reader = null;
			ContactDestinationField destField;
			ContactInformation result = null;
			SortedList<int, ContactDestination> destinations = new SortedList<int, ContactDestination>();
			ContactDestination field = null, tdest = null;
			lock (this)
			{
				try
				{
					OpenConnection(m_RetrievalByIdCommand);
					PrepareRetrievalById(contactId);
					reader = m_RetrievalByIdCommand.ExecuteReader(CommandBehavior.SingleResult);
					if (reader.Read())
					{
						tdest = new ContactDestination();
						tdest.Media = MediaType.Voice;
						result = new ContactInformation();
						List<string> fields = new List<string>();
						string fieldName;
						for (int i = 0; i < reader.FieldCount; i++)
						{
							try
							{
								fieldName = reader.GetName(i);
								if (fieldName.StartsWith("CD"))
								{
									fieldName = fieldName.Substring(2);
									if (fieldName.CompareTo(m_FieldContactId) == 0)
									{
										result.ContactId = reader.GetValue(i).ToString();
									}
									else if (fieldName.CompareTo(m_FieldCustomerId) == 0)
									{
										result.CustomerId = reader.GetValue(i).ToString();
									}
									else if (fieldName.CompareTo(m_FieldDescription) == 0)
									{
										result.Description = reader.GetValue(i).ToString();
									}
									else
									{
										//Customer data has the prefix 'CD' in database
										m_DestinationFields.TryGetValue(fieldName, out destField);
										if (destField != null)
										{
											destinations.TryGetValue(destField.Sequence, out field);
											if (field == null)
											{
												field = new ContactDestination();
												InitializeDestination(field, destField.Sequence);
												destinations.Add(destField.Sequence, field);
											}
											switch (destField.Meaning)
											{
												case DestinationFieldMeaning.Destination:
													field.Destination = reader.GetValue(i).ToString();
													break;
												case DestinationFieldMeaning.DestinationType:
													field.SetType(reader.GetValue(i));
													break;
												case DestinationFieldMeaning.DestinationCost:
													field.SetCost(reader.GetValue(i));
													break;
												case DestinationFieldMeaning.DestinationRole:
													field.SetRole(reader.GetValue(i));
													break;
												case DestinationFieldMeaning.DestinationMedia:
													field.SetMedia(reader.GetValue(i));
													break;
											}
										}
									}
									// A name repeated across columns contributes its meaning only
									// once.
									if (!fields.Contains(fieldName))
									{
										int meaning = -1;
										m_OtherMeaningFulFields.TryGetValue(fieldName, out meaning);
										if (meaning > 0)
										{
											result.AddOtherSetting(meaning, reader.GetValue(i));
										}
										fields.Add(fieldName);
									}
								}
								else
								{
									// Other fields, which has the prefix 'T$_' in database
									fieldName = fieldName.Substring(2);
									// A State value of 15 marks the contact as a callback.
									if (fieldName.CompareTo("State") == 0)
									{
										if (!reader.IsDBNull(i))
											result.IsCallback = reader.GetInt32(i) == 15;
									}
									else if (fieldName.CompareTo("ExpectedProfit") == 0)
									{
										if (!reader.IsDBNull(i))
											result.ExpectedProfit = Convert.ToInt32(reader.GetValue(i));
									}
									else if (fieldName.CompareTo("TargetDestination") == 0)
									{
										if (!reader.IsDBNull(i))
											tdest.Destination = reader.GetString(i);
									}
									else if (fieldName.CompareTo("TargetMedia") == 0)
									{
										if (!reader.IsDBNull(i))
											tdest.Media = (MediaType) reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("TargetHandler") == 0)
									{
										if (!reader.IsDBNull(i))
											result.TargetHandler = reader.GetString(i);
									}
									else if (fieldName.CompareTo("LastDialStatusCount") == 0)
									{
										if (!reader.IsDBNull(i))
											result.ConsecutiveEndReasonCount = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("LastDialStatus") == 0)
									{
										if (!reader.IsDBNull(i))
											result.LastEndReason = (DialDisconnectionReason) reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("TotalDialed") == 0)
									{
										if (!reader.IsDBNull(i))
											result.TotalDialed = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("ImportTag") == 0)
									{
										if (!reader.IsDBNull(i))
											result.ImportTag = reader.GetString(i);
									}
									else if (fieldName.CompareTo("AreaId") == 0)
									{
										if (!reader.IsDBNull(i))
											result.AreaId = reader.GetString(i);
									}
									else if (fieldName.CompareTo("UUI") == 0)
									{
										if (!reader.IsDBNull(i))
											result.UUI = reader.GetString(i);
									}
									else if (fieldName.CompareTo("ImportSequence") == 0)
									{
										if (!reader.IsDBNull(i))
											result.ImportSequence = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo(m_FieldContactId) == 0)
									{
										if (!reader.IsDBNull(i))
											result.ContactId = reader.GetString(i);
									}
									else if (fieldName.CompareTo("DialEndDate") == 0)
									{
										if (!reader.IsDBNull(i))
										{
											try
											{
												result.MaxExecutionTime = reader.GetDateTime(i);
												continue;
											}
											catch { continue; }
										}
										result.MaxExecutionTime = DateTime.MaxValue;
									}
									else if (fieldName.CompareTo("Voicemail") == 0)
									{
										if (!reader.IsDBNull(i)) result.Voicemail = reader.GetString(i);
									}
									else if (fieldName.CompareTo("VoicemailResource") == 0)
									{
										if (!reader.IsDBNull(i)) result.VoicemailResource = reader.GetString(i);
									}
									else if (fieldName.CompareTo("LastOriginator") == 0)
									{
										if (!reader.IsDBNull(i)) result.LastOriginator = reader.GetString(i);
									}
									else if (fieldName.CompareTo("LastDialedDestination") == 0)
									{
										if (!reader.IsDBNull(i)) result.LastDestination = reader.GetString(i);
									}
									else if (fieldName.CompareTo("OriginatorStrategy") == 0)
									{
										if (!reader.IsDBNull(i)) result.OriginatorStrategy = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("DestinationStrategy") == 0)
									{
										if (!reader.IsDBNull(i)) result.DestinationStrategy = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("DialHistory") == 0)
									{
										if (!reader.IsDBNull(i)) result.DialHistory = reader.GetString(i);
									}
									else if (fieldName.CompareTo("DialStartDate") == 0)
									{
										if (!reader.IsDBNull(i)) result.DialStartDate = reader.GetDateTime(i);
									}
									else if (fieldName.CompareTo("RestrictedDialStartDate") == 0)
									{
										if (!reader.IsDBNull(i)) result.RestrictedDialStartDate = reader.GetDateTime(i);
									}
									else if (fieldName.CompareTo("DialingModeOverride") == 0)
									{
										if (!reader.IsDBNull(i)) result.DialingModeOverride = reader.GetInt32(i);
									}
								}
							}
							catch (Exception ex)
							{
								Monitoring.Log(
									string.Format("While executing {0}: {1}",
										m_RetrievalCommand.CommandText, ex),
									m_ContextTrace, MonitoringLevel.Warning);
							}
						}
						if (!string.IsNullOrEmpty(tdest.Destination))
						{
							result.TargetDestination = tdest;
						}
						foreach (ContactDestination item in destinations.Values)
						{
							result.AddDestination(item);
						}
						LastProfit = result.ExpectedProfit;
					}
					reader.Close();
					// The lock runs only after the reader is closed, because the connection cannot
					// carry a second command while a reader is still open.
					if (result != null && result.ContactId != null)
					{
						//	Cannot be null but anyways
						OpenConnection(m_LockCommand);
						PrepareLock(new object[] { result.ContactId });
						m_LockCommand.ExecuteNonQuery();
					}
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_RetrievalByIdCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning);
				}
				finally
				{
					try
					{
						m_RetrievalByIdCommand.Connection.Close();
					}
					catch { }
					try
					{
						m_LockCommand.Connection.Close();
					}
					catch { }
				}
			}
			return result;
		}

		/// <summary>
		/// Retrieves contact information from storage
		/// </summary>
		/// <param name="contactId">Contact identification</param>
		public ContactInformation GetContact(string contactId, string customerId)
		{
			IDataReader reader = null;
			ContactDestinationField destField;
			ContactInformation result = null;
			SortedList<int, ContactDestination> destinations = new SortedList<int, ContactDestination>();
			ContactDestination field = null, tdest = null;
			lock (this)
			{
				try
				{
					OpenConnection(m_RetrievalByCustomerIdCommand);
					PrepareRetrievalByCustomerId(contactId, customerId);
					reader = m_RetrievalByCustomerIdCommand.ExecuteReader(CommandBehavior.SingleResult);
					if (reader.Read())
					{
						tdest = new ContactDestination();
						tdest.Media = MediaType.Voice;
						result = new ContactInformation();
						List<string> fields = new List<string>();
						string fieldName;
						for (int i = 0; i < reader.FieldCount; i++)
						{
							try
							{
								fieldName = reader.GetName(i);
								if (fieldName.StartsWith("CD"))
								{
									fieldName = fieldName.Substring(2);
									if (fieldName.CompareTo(m_FieldContactId) == 0)
									{
										result.ContactId = reader.GetValue(i).ToString();
									}
									else if (fieldName.CompareTo(m_FieldCustomerId) == 0)
									{
										result.CustomerId = reader.GetValue(i).ToString();
									}
									else if (fieldName.CompareTo(m_FieldDescription) == 0)
									{
										result.Description = reader.GetValue(i).ToString();
									}
									else
									{
										//	Customer data has the prefix 'CD' in database
										m_DestinationFields.TryGetValue(fieldName, out destField);
										if (destField != null)
										{
											destinations.TryGetValue(destField.Sequence, out field);
											if (field == null)
											{
												field = new ContactDestination();
												InitializeDestination(field, destField.Sequence);
												destinations.Add(destField.Sequence, field);
											}
											switch (destField.Meaning)
											{
												case DestinationFieldMeaning.Destination:
													field.Destination = reader.GetValue(i).ToString();
													break;
												case DestinationFieldMeaning.DestinationType:
													field.SetType(reader.GetValue(i));
													break;
												case DestinationFieldMeaning.DestinationCost:
													field.SetCost(reader.GetValue(i));
													break;
												case DestinationFieldMeaning.DestinationRole:
													field.SetRole(reader.GetValue(i));
													break;
												case DestinationFieldMeaning.DestinationMedia:
													field.SetMedia(reader.GetValue(i));
													break;
											}
										}
									}
									if (!fields.Contains(fieldName))
									{
										int meaning = -1;
										m_OtherMeaningFulFields.TryGetValue(fieldName, out meaning);
										if (meaning > 0)
										{
											result.AddOtherSetting(meaning, reader.GetValue(i));
										}
										fields.Add(fieldName);
									}
								}
								else
								{
									// Other fields, which has the prefix 'T$_' in database
									fieldName = fieldName.Substring(2);
									if (fieldName.CompareTo("State") == 0)
									{
										if (!reader.IsDBNull(i))
											result.IsCallback = reader.GetInt32(i) == 15;
									}
									else if (fieldName.CompareTo("ExpectedProfit") == 0)
									{
										if (!reader.IsDBNull(i))
											result.ExpectedProfit = Convert.ToInt32(reader.GetValue(i));
									}
									else if (fieldName.CompareTo("TargetDestination") == 0)
									{
										if (!reader.IsDBNull(i))
											tdest.Destination = reader.GetString(i);
									}
									else if (fieldName.CompareTo("TargetMedia") == 0)
									{
										if (!reader.IsDBNull(i))
											tdest.Media = (MediaType) reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("TargetHandler") == 0)
									{
										if (!reader.IsDBNull(i))
											result.TargetHandler = reader.GetString(i);
									}
									else if (fieldName.CompareTo("LastDialStatusCount") == 0)
									{
										if (!reader.IsDBNull(i))
											result.ConsecutiveEndReasonCount = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("LastDialStatus") == 0)
									{
										if (!reader.IsDBNull(i))
											result.LastEndReason = (DialDisconnectionReason) reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("TotalDialed") == 0)
									{
										if (!reader.IsDBNull(i))
											result.TotalDialed = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("ImportTag") == 0)
									{
										if (!reader.IsDBNull(i))
											result.ImportTag = reader.GetString(i);
									}
									else if (fieldName.CompareTo("AreaId") == 0)
									{
										if (!reader.IsDBNull(i))
											result.AreaId = reader.GetString(i);
									}
									else if (fieldName.CompareTo("UUI") == 0)
									{
										if (!reader.IsDBNull(i))
											result.UUI = reader.GetString(i);
									}
									else if (fieldName.CompareTo("ImportSequence") == 0)
									{
										if (!reader.IsDBNull(i))
											result.ImportSequence = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo(m_FieldContactId) == 0)
									{
										if (!reader.IsDBNull(i))
											result.ContactId = reader.GetString(i);
									}
									else if (fieldName.CompareTo("DialEndDate") == 0)
									{
										if (!reader.IsDBNull(i))
										{
											try
											{
												result.MaxExecutionTime = reader.GetDateTime(i);
												continue;
											}
											catch { continue; }
										}
										result.MaxExecutionTime = DateTime.MaxValue;
									}
									else if (fieldName.CompareTo("Voicemail") == 0)
									{
										if (!reader.IsDBNull(i)) result.Voicemail = reader.GetString(i);
									}
									else if (fieldName.CompareTo("VoicemailResource") == 0)
									{
										if (!reader.IsDBNull(i)) result.VoicemailResource = reader.GetString(i);
									}
									else if (fieldName.CompareTo("LastOriginator") == 0)
									{
										if (!reader.IsDBNull(i)) result.LastOriginator = reader.GetString(i);
									}
									else if (fieldName.CompareTo("LastDialedDestination") == 0)
									{
										if (!reader.IsDBNull(i)) result.LastDestination = reader.GetString(i);
									}
									else if (fieldName.CompareTo("OriginatorStrategy") == 0)
									{
										if (!reader.IsDBNull(i)) result.OriginatorStrategy = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("DestinationStrategy") == 0)
									{
										if (!reader.IsDBNull(i)) result.DestinationStrategy = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("DialHistory") == 0)
									{
										if (!reader.IsDBNull(i)) result.DialHistory = reader.GetString(i);
									}
									else if (fieldName.CompareTo("DialStartDate") == 0)
									{
										if (!reader.IsDBNull(i)) result.DialStartDate = reader.GetDateTime(i);
									}
									else if (fieldName.CompareTo("RestrictedDialStartDate") == 0)
									{
										if (!reader.IsDBNull(i)) result.RestrictedDialStartDate = reader.GetDateTime(i);
									}
									else if (fieldName.CompareTo("DialingModeOverride") == 0)
									{
										if (!reader.IsDBNull(i)) result.DialingModeOverride = reader.GetInt32(i);
									}
								}
							}
							catch (Exception ex)
							{
								Monitoring.Log(
									string.Format("While executing {0}: {1}",
										m_RetrievalByCustomerIdCommand.CommandText, ex),
									m_ContextTrace, MonitoringLevel.Warning);
							}
						}
						if (!string.IsNullOrEmpty(tdest.Destination))
						{
							result.TargetDestination = tdest;
						}
						foreach (ContactDestination item in destinations.Values)
						{
							result.AddDestination(item);
						}
						LastProfit = result.ExpectedProfit;
					}
					reader.Close();
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_RetrievalByCustomerIdCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning);
				}
				finally
				{
					try
					{
						m_RetrievalByCustomerIdCommand.Connection.Close();
					}
					catch { }
				}
			}
			return result;
		}

		/// <summary>
		/// Retrieves next contacts
		/// </summary>
		/// <param name="count">Number of contacts to retrieve from data source</param>
		/// <param name="media">Media of contacts requested</param>
		/// <param name="activity">Queue activity of contacts requested</param>
		/// <returns>Contacts information, a null object position if the attempt failed, where count is the lenght of the array</returns>
		public ContactInformation[] GetNextContacts(int count, MediaType media, string activity)
		{
			// Throttling has two modes chosen by the sign of m_MaxConsecutiveEndDetection. When it
			// is negative and the last poll was empty, m_MaxSkipCount is read as a number of
			// milliseconds. Calls inside that window return an empty array, and the first call
			// after it opens a new window and queries again. When it is positive, the count of
			// empty polls in a row is compared against it. Once the threshold is reached, up to
			// m_MaxSkipCount calls return empty before one real query runs. With the defaults of
			// 100 and 5, that means after 100 empty polls only every sixth call reaches the
			// database until a contact is found. A value of zero disables throttling.
			if (m_MaxConsecutiveEndDetection < 0 && m_ConsecutiveEndDetectionsGeneral > 0)
			{
				if (DateTime.Now < m_SkipGeneralUntil)
				{
					return new ContactInformation[0];
				}
				else
				{
					// The value is added as milliseconds, not as a count. With m_MaxSkipCount = 5,
					// empty polls in this mode are spaced at least 5 ms apart.
					m_SkipGeneralUntil = DateTime.Now.AddMilliseconds(m_MaxSkipCount);
				}
			}
			else if (m_MaxConsecutiveEndDetection > 0 && m_ConsecutiveEndDetectionsGeneral >= m_MaxConsecutiveEndDetection
				&& m_SkipGeneralCount < m_MaxSkipCount)
			{
				// The skip counter is checked and updated outside the lock, so concurrent callers
				// may each skip or each query.
				m_SkipGeneralCount++;
				return new ContactInformation[0];
			}
			// Reaching this point means a real query runs. Resetting the counter here makes the
			// next skip run start again from zero.
			m_SkipGeneralCount = 0;
			IDataReader reader = null;
			ContactDestinationField destField;
			// The array is sized to count. Slots past the last row read stay null, and callers
			// must treat null entries as "no contact".
			ContactInformation[] result = new ContactInformation[count];
			SortedList<int, ContactDestination> destinations = new SortedList<int, ContactDestination>();
			ContactDestination field = null, tdest = null;
			lock (this)
			{
				try
				{
					OpenConnection(m_RetrievalCommand);
					PrepareRetrieval(count, media, activity);
					reader = m_RetrievalCommand.ExecuteReader(CommandBehavior.SingleResult);
					int o;
					string fieldName;
					// Read() comes first in the condition, so when count is reached one extra row
					// is consumed and discarded. Only the first count rows are kept.
					for (o = 0; reader.Read() && o < count; o++)
					{
						// Destination data is rebuilt for every row so that destinations from one
						// contact never leak into the next.
						destinations = new SortedList<int, ContactDestination>();
						tdest = new ContactDestination();
						tdest.Media = MediaType.Voice;
						result[o] = new ContactInformation();
						result[o].ActivityId = activity;
						List<string> fields = new List<string>();
						for (int i = 0; i < reader.FieldCount; i++)
						{
							try
							{
								fieldName = reader.GetName(i);
								// Column names are dispatched by their first two characters. "CD"
								// marks user-data columns that are matched against the configured
								// field names. Every other column has its first two characters
								// removed and is matched against fixed system names. A system
								// column therefore needs a two-character prefix, or its name will
								// not match.
								if (fieldName.StartsWith("CD"))
								{
									fieldName = fieldName.Substring(2);
									if (fieldName.CompareTo(m_FieldContactId) == 0)
									{
										result[o].ContactId = reader.GetValue(i).ToString();
									}
									else if (fieldName.CompareTo(m_FieldCustomerId) == 0)
									{
										result[o].CustomerId = reader.GetValue(i).ToString();
									}
									else if (fieldName.CompareTo(m_FieldDescription) == 0)
									{
										result[o].Description = reader.GetValue(i).ToString();
									}
									else
									{
										//Customer data has the prefix 'CD' in database
										m_DestinationFields.TryGetValue(fieldName, out destField);
										if (destField != null)
										{
											destinations.TryGetValue(destField.Sequence, out field);
											if (field == null)
											{
												field = new ContactDestination();
												InitializeDestination(field, destField.Sequence);
												destinations.Add(destField.Sequence, field);
											}
											switch (destField.Meaning)
											{
												case DestinationFieldMeaning.Destination:
													field.Destination = reader.GetValue(i).ToString();
													break;
												case DestinationFieldMeaning.DestinationType:
													field.SetType(reader.GetValue(i));
													break;
												case DestinationFieldMeaning.DestinationCost:
													field.SetCost(reader.GetValue(i));
													break;
												case DestinationFieldMeaning.DestinationRole:
													field.SetRole(reader.GetValue(i));
													break;
												case DestinationFieldMeaning.DestinationMedia:
													field.SetMedia(reader.GetValue(i));
													break;
											}
										}
									}
									// A user field is offered to m_OtherMeaningFulFields only once
									// per contact. Only roles greater than zero are stored,
									// because TryGetValue leaves meaning at 0 for unmapped fields.
									if (!fields.Contains(fieldName))
									{
										int meaning = -1;
										m_OtherMeaningFulFields.TryGetValue(fieldName, out meaning);
										if (meaning > 0)
										{
											result[o].AddOtherSetting(meaning, reader.GetValue(i));
										}
										fields.Add(fieldName);
									}
								}
								else
								{
									// Other fields, which has the prefix 'T$_' in database
									fieldName = fieldName.Substring(2);
									if (fieldName.CompareTo("State") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].IsCallback = reader.GetInt32(i) == 15;
									}
									else if (fieldName.CompareTo("ExpectedProfit") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].ExpectedProfit = Convert.ToInt32(reader.GetValue(i));
									}
									else if (fieldName.CompareTo("LastDialStatusCount") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].ConsecutiveEndReasonCount = Convert.ToInt32(reader.GetValue(i));
									}
									else if (fieldName.CompareTo("LastDialStatus") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].LastEndReason = (DialDisconnectionReason) Convert.ToInt32(reader.GetValue(i));
									}
									else if (fieldName.CompareTo("TotalDialed") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].TotalDialed = Convert.ToInt32(reader.GetValue(i));
									}
									else if (fieldName.CompareTo("ImportTag") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].ImportTag = reader.GetString(i);
									}
									else if (fieldName.CompareTo("AreaId") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].AreaId = reader.GetString(i);
									}
									else if (fieldName.CompareTo("UUI") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].UUI = reader.GetString(i);
									}
									else if (fieldName.CompareTo("ImportSequence") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].ImportSequence = Convert.ToInt32(reader.GetValue(i));
									}
									else if (fieldName.CompareTo("TargetDestination") == 0)
									{
										if (!reader.IsDBNull(i))
											tdest.Destination = reader.GetString(i);
									}
									else if (fieldName.CompareTo("TargetMedia") == 0)
									{
										if (!reader.IsDBNull(i))
											tdest.Media = (MediaType) reader.GetInt32(i);
									}
									else if (fieldName.CompareTo(m_FieldContactId) == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].ContactId = reader.GetString(i);
									}
									else if (fieldName.CompareTo("DialEndDate") == 0)
									{
										if (!reader.IsDBNull(i))
										{
											try
											{
												result[o].MaxExecutionTime = reader.GetDateTime(i);
												// continue avoids falling through to the MaxValue
												// assignment below.
												continue;
											}
											catch { continue; }
										}
										result[o].MaxExecutionTime = DateTime.MaxValue;
									}
									else if (fieldName.CompareTo("Voicemail") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].Voicemail = reader.GetString(i);
									}
									else if (fieldName.CompareTo("VoicemailResource") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].VoicemailResource = reader.GetString(i);
									}
									else if (fieldName.CompareTo("LastOriginator") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].LastOriginator = reader.GetString(i);
									}
									else if (fieldName.CompareTo("LastDialedDestination") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].LastDestination = reader.GetString(i);
									}
									else if (fieldName.CompareTo("OriginatorStrategy") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].OriginatorStrategy = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("DestinationStrategy") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].DestinationStrategy = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("DialHistory") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].DialHistory = reader.GetString(i);
									}
									else if (fieldName.CompareTo("DialStartDate") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].DialStartDate = reader.GetDateTime(i);
									}
									else if (fieldName.CompareTo("RestrictedDialStartDate") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].RestrictedDialStartDate = reader.GetDateTime(i);
									}
									else if (fieldName.CompareTo("DialingModeOverride") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].DialingModeOverride = reader.GetInt32(i);
									}
								}
							}
							catch (Exception ex)
							{
								Monitoring.Log(
									string.Format("While executing {0}: {1}",
										m_RetrievalCommand.CommandText, ex),
									m_ContextTrace, MonitoringLevel.Warning);
							}
						}
						if (!string.IsNullOrEmpty(tdest.Destination))
						{
							result[o].TargetDestination = tdest;
						}
						foreach (ContactDestination item in destinations.Values)
						{
							result[o].AddDestination(item);
						}
						// Each row read updates the rolling profit window, so ExpectedProfit
						// reflects the most recent rows.
						LastProfit = result[o].ExpectedProfit;
					}
					reader.Close();
					List<string> ids = new List<string>();
					for (int i = 0; i < result.Length; i++)
					{
						if (result[i] != null)
						{
							ids.Add(result[i].ContactId);
						}
					}
					// Every contact in the batch is locked with one statement. The lock must cover
					// exactly ids.Count rows. If it affects any other number, including -1 after
					// an exception, the whole batch is discarded. This keeps a caller from
					// receiving contacts it does not hold.
					if (ids.Count > 0)
					{
						OpenConnection(m_LockCommand);
						PrepareLock(ids.ToArray());
						int changed = -1;
						try
						{
							changed = m_LockCommand.ExecuteNonQuery();
						}
						catch (Exception ex)
						{
							Monitoring.Log(
								string.Format("While executing {0}: {1}",
									m_LockCommand.CommandText, ex),
								m_ContextTrace, MonitoringLevel.Warning);
						}
						// On a partial lock, the rows that were locked are not unlocked here.
						if (changed != ids.Count)
						{
							Monitoring.Log(
								string.Format("Cancelling batch because lock request affected {0} records (instead of {1})",
									changed, ids.Count),
								m_ContextTrace, MonitoringLevel.Debug);
							for (int i = 0; i < result.Length; i++)
							{
								result[i] = null;
							}
						}
					}
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_RetrievalCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning);
					for (int i = 0; i < result.Length; i++)
					{
						result[i] = null;
					}
				}
				finally
				{
					try
					{
						m_RetrievalCommand.Connection.Close();
					}
					catch { }
					try 
					{ 
						m_LockCommand.Connection.Close(); 
					}
					catch { }
				}
			}
			// The cap at int.MaxValue keeps the counter from wrapping negative after very long
			// idle periods.
			if (m_ConsecutiveEndDetectionsGeneral < int.MaxValue)
			{
				m_ConsecutiveEndDetectionsGeneral++;
			}
			// Any non-null slot resets the empty-poll streak. A batch cancelled by a failed lock
			// counts as empty.
			for (int i = 0; i < result.Length; i++)
			{
				if (result[i] != null)
				{
					m_ConsecutiveEndDetectionsGeneral = 0;
				}
			}
			return result;
		}

		/// <summary>
		/// Retrieves next contacts, we are sure to be retrieving targeted contacts that are waiting to be assigned to a particular output queue
		/// </summary>
		/// <param name="count">Number of contacts to retrieve from data source</param>
		/// <param name="media">Media of contacts requested</param>
		/// <param name="activity">Queue activity of contacts requested</param>
		/// <returns>Contacts information, a null object position if the attempt failed, where count is the lenght of the array</returns>
		public ContactInformation[] GetNextProgressiveContacts(int count, MediaType media, string activity)
		{
			// The throttling here matches GetNextContacts but uses its own counters, so
			// progressive polling is paced independently of general polling.
			if (m_MaxConsecutiveEndDetection < 0 && m_ConsecutiveEndDetectionsProgressive > 0)
			{
				if (DateTime.Now < m_SkipProgressiveContactsUntil)
				{
					return new ContactInformation[0];
				}
				else
				{
					m_SkipProgressiveContactsUntil = DateTime.Now.AddMilliseconds(m_MaxSkipCount);
				}
			}
			else if (m_MaxConsecutiveEndDetection > 0 && m_ConsecutiveEndDetectionsProgressive >= m_MaxConsecutiveEndDetection
				&& m_SkipProgressiveContactsCount < m_MaxSkipCount)
			{
				m_SkipProgressiveContactsCount++;
				return new ContactInformation[0];
			}
			m_SkipProgressiveContactsCount = 0;
			IDataReader reader = null;
			ContactDestinationField destField;
			ContactInformation[] result = new ContactInformation[count];
			SortedList<int, ContactDestination> destinations = new SortedList<int, ContactDestination>();
			ContactDestination field = null, tdest = null;
			lock (this)
			{
				try
				{
					OpenConnection(m_RetrievalProgressiveCommand);
					PrepareProgressiveRetrieval(count, media, activity);
					reader = m_RetrievalProgressiveCommand.ExecuteReader(CommandBehavior.SingleResult);
					int o;
					string fieldName;
					for (o = 0; reader.Read() && o < count; o++)
					{
						tdest = new ContactDestination();
						tdest.Media = MediaType.Voice;
						destinations = new SortedList<int,ContactDestination>();
						result[o] = new ContactInformation();
						// Unlike the other retrievals, this loop does not map configured
						// meaningful fields into AddOtherSetting, and it does not set ActivityId.
						for (int i = 0; i < reader.FieldCount; i++)
						{
							try
							{
								fieldName = reader.GetName(i);
								if (fieldName.StartsWith("CD"))
								{
									fieldName = fieldName.Substring(2);
									if (fieldName.CompareTo(m_FieldContactId) == 0)
									{
										result[o].ContactId = reader.GetValue(i).ToString();
									}
									else if (fieldName.CompareTo(m_FieldCustomerId) == 0)
									{
										result[o].CustomerId = reader.GetValue(i).ToString();
									}
									else if (fieldName.CompareTo(m_FieldDescription) == 0)
									{
										result[o].Description = reader.GetValue(i).ToString();
									}
									else
									{
										//Customer data has the prefix 'CD' in database
										m_DestinationFields.TryGetValue(fieldName, out destField);
										if (destField != null)
										{
											destinations.TryGetValue(destField.Sequence, out field);
											if (field == null)
											{
												field = new ContactDestination();
												InitializeDestination(field, destField.Sequence);
												destinations.Add(destField.Sequence, field);
											}
											switch (destField.Meaning)
											{
												case DestinationFieldMeaning.Destination:
													field.Destination = reader.GetValue(i).ToString();
													break;
												case DestinationFieldMeaning.DestinationType:
													field.SetType(reader.GetValue(i));
													break;
												case DestinationFieldMeaning.DestinationCost:
													field.SetCost(reader.GetValue(i));
													break;
												case DestinationFieldMeaning.DestinationRole:
													field.SetRole(reader.GetValue(i));
													break;
												case DestinationFieldMeaning.DestinationMedia:
													field.SetMedia(reader.GetValue(i));
													break;
											}
										}
									}
								}
								else
								{
									// Other fields, which has the prefix 'T$_' in database
									fieldName = fieldName.Substring(2);
									if (fieldName.CompareTo("State") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].IsCallback = reader.GetInt32(i) == 15;
									}
									else if (fieldName.CompareTo("ExpectedProfit") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].ExpectedProfit = Convert.ToInt32(reader.GetValue(i));
									}
									else if (fieldName.CompareTo("LastDialStatusCount") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].ConsecutiveEndReasonCount = Convert.ToInt32(reader.GetValue(i));
									}
									else if (fieldName.CompareTo("LastDialStatus") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].LastEndReason = (DialDisconnectionReason) Convert.ToInt32(reader.GetValue(i));
									}
									else if (fieldName.CompareTo("TotalDialed") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].TotalDialed = Convert.ToInt32(reader.GetValue(i));
									}
									else if (fieldName.CompareTo("ImportTag") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].ImportTag = reader.GetString(i);
									}
									else if (fieldName.CompareTo("AreaId") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].AreaId = reader.GetString(i);
									}
									else if (fieldName.CompareTo("UUI") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].UUI = reader.GetString(i);
									}
									else if (fieldName.CompareTo("ImportSequence") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].ImportSequence = Convert.ToInt32(reader.GetValue(i));
									}
									else if (fieldName.CompareTo("TargetDestination") == 0)
									{
										if (!reader.IsDBNull(i))
											tdest.Destination = reader.GetString(i);
									}
									else if (fieldName.CompareTo(m_FieldContactId) == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].ContactId = reader.GetString(i);
									}
									else if (fieldName.CompareTo("TargetMedia") == 0)
									{
										if (!reader.IsDBNull(i))
											tdest.Media = (MediaType) reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("DialEndDate") == 0)
									{
										if (!reader.IsDBNull(i))
										{
											try
											{
												result[o].MaxExecutionTime = reader.GetDateTime(i);
												continue;
											}
											catch { continue; }
										}
										result[o].MaxExecutionTime = DateTime.MaxValue;
									}
									else if (fieldName.CompareTo("Voicemail") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].Voicemail = reader.GetString(i);
									}
									else if (fieldName.CompareTo("VoicemailResource") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].VoicemailResource = reader.GetString(i);
									}
									else if (fieldName.CompareTo("LastOriginator") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].LastOriginator = reader.GetString(i);
									}
									else if (fieldName.CompareTo("LastDialedDestination") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].LastDestination = reader.GetString(i);
									}
									else if (fieldName.CompareTo("OriginatorStrategy") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].OriginatorStrategy = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("DestinationStrategy") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].DestinationStrategy = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("DialHistory") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].DialHistory = reader.GetString(i);
									}
									else if (fieldName.CompareTo("DialStartDate") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].DialStartDate = reader.GetDateTime(i);
									}
									else if (fieldName.CompareTo("RestrictedDialStartDate") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].RestrictedDialStartDate = reader.GetDateTime(i);
									}
									else if (fieldName.CompareTo("DialingModeOverride") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].DialingModeOverride = reader.GetInt32(i);
									}
								}
							}
							catch (Exception ex)
							{
								Monitoring.Log(
									string.Format("While executing {0}: {1}",
										m_RetrievalCommand.CommandText, ex),
									m_ContextTrace, MonitoringLevel.Warning);
							}
						}
						if (!string.IsNullOrEmpty(tdest.Destination))
						{
							result[o].TargetDestination = tdest;
						}
						foreach (ContactDestination item in destinations.Values)
						{
							result[o].AddDestination(item);
						}
						LastProfit = result[o].ExpectedProfit;
					}
					reader.Close();
					List<string> ids = new List<string>();
					for (int i = 0; i < result.Length; i++)
					{
						if (result[i] != null)
						{
							ids.Add(result[i].ContactId);
						}
					}
					if (ids.Count > 0)
					{
						OpenConnection(m_LockCommand);
						PrepareLock(ids.ToArray());
						int changed = -1;
						try
						{
							changed = m_LockCommand.ExecuteNonQuery();
						}
						catch (Exception ex)
						{
							Monitoring.Log(
								string.Format("While executing {0}: {1}",
									m_LockCommand.CommandText, ex),
								m_ContextTrace, MonitoringLevel.Warning);
						}
						if (changed != ids.Count)
						{
							Monitoring.Log(
								string.Format("Cancelling batch because lock request affected {0} records (instead of {1})",
									changed, ids.Count),
								m_ContextTrace, MonitoringLevel.Debug);
							for (int i = 0; i < result.Length; i++)
							{
								result[i] = null;
							}
						}
					}
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_RetrievalCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning);
					for (int i = 0; i < result.Length; i++)
					{
						result[i] = null;
					}
				}
				finally
				{
					try
					{
						m_RetrievalProgressiveCommand.Connection.Close();
					}
					catch { }
					try 
					{ 
						m_LockCommand.Connection.Close(); 
					}
					catch { }
				}
			}
			if (m_ConsecutiveEndDetectionsProgressive < int.MaxValue)
			{
				m_ConsecutiveEndDetectionsProgressive++;
			}
			for (int i = 0; i < result.Length; i++)
			{
				if (result[i] != null)
				{
					m_ConsecutiveEndDetectionsProgressive = 0;
				}
			}
			return result;
		}

		/// <summary>
		/// Retrieves next callbacks
		/// </summary>
		/// <param name="count">Number of contacts to retrieve from data source</param>
		/// <param name="media">Media of contacts requested</param>
		/// <param name="activity">Queue activity of contacts requested</param>
		/// <param name="needDialingModeOverride">True if dialing mode should be greater than or equal to 0</param>
		/// <returns>Contacts information, a null object position if the attempt failed, where count is the lenght of the array</returns>
		public ContactInformation[] GetNonTargetedCallbacks(int count, MediaType media, string activity, bool needDialingModeOverride)
		{
			// The throttling here matches GetNextContacts but uses counters kept only for
			// non-targeted callbacks.
			if (m_MaxConsecutiveEndDetection < 0 && m_ConsecutiveEndDetectionsCallbacks > 0)
			{
				if (DateTime.Now < m_SkipCallbacksContactsUntil)
				{
					return new ContactInformation[0];
				}
				else
				{
					m_SkipCallbacksContactsUntil = DateTime.Now.AddMilliseconds(m_MaxSkipCount);
				}
			}
			else if (m_MaxConsecutiveEndDetection > 0 && m_ConsecutiveEndDetectionsCallbacks >= m_MaxConsecutiveEndDetection
				&& m_SkipCallbacksCount < m_MaxSkipCount)
			{
				m_SkipCallbacksCount++;
				return new ContactInformation[0];
			}
			m_SkipCallbacksCount = 0;
			IDataReader reader = null;
			ContactDestinationField destField;
			ContactInformation[] result = new ContactInformation[count];
			SortedList<int, ContactDestination> destinations = new SortedList<int, ContactDestination>();
			ContactDestination field = null, tdest = null;
			lock (this)
			{
				try
				{
					OpenConnection(m_RetrievalNonTargetedCallbacksCommand);
					PrepareNonTargetedCallbacks(count, media, activity, needDialingModeOverride);
					reader = m_RetrievalNonTargetedCallbacksCommand.ExecuteReader(CommandBehavior.SingleResult);
					int o;
					string fieldName;
					for (o = 0; reader.Read() && o < count; o++)
					{
						tdest = new ContactDestination();
						tdest.Media = MediaType.Voice;
						destinations = new SortedList<int, ContactDestination>();
						result[o] = new ContactInformation();
						List<string> fields = new List<string>();
						for (int i = 0; i < reader.FieldCount; i++)
						{
							try
							{
								fieldName = reader.GetName(i);
								if (fieldName.StartsWith("CD"))
								{
									fieldName = fieldName.Substring(2);
									//	Customer data has the prefix 'CD' in database
									if (fieldName.CompareTo(m_FieldContactId) == 0)
									{
										result[o].ContactId = reader.GetValue(i).ToString();
									}
									else if (fieldName.CompareTo(m_FieldCustomerId) == 0)
									{
										result[o].CustomerId = reader.GetValue(i).ToString();
									}
									else if (fieldName.CompareTo(m_FieldDescription) == 0)
									{
										result[o].Description = reader.GetValue(i).ToString();
									}
									else
									{
										m_DestinationFields.TryGetValue(fieldName, out destField);
										if (destField != null)
										{
											destinations.TryGetValue(destField.Sequence, out field);
											if (field == null)
											{
												field = new ContactDestination();
												InitializeDestination(field, destField.Sequence);
												destinations.Add(destField.Sequence, field);
											}
											switch (destField.Meaning)
											{
												case DestinationFieldMeaning.Destination:
													field.Destination = reader.GetValue(i).ToString();
													break;
												case DestinationFieldMeaning.DestinationType:
													field.SetType(reader.GetValue(i));
													break;
												case DestinationFieldMeaning.DestinationCost:
													field.SetCost(reader.GetValue(i));
													break;
												case DestinationFieldMeaning.DestinationRole:
													field.SetRole(reader.GetValue(i));
													break;
												case DestinationFieldMeaning.DestinationMedia:
													field.SetMedia(reader.GetValue(i));
													break;
											}
										}
									}
									if (!fields.Contains(fieldName))
									{
										int meaning = -1;
										m_OtherMeaningFulFields.TryGetValue(fieldName, out meaning);
										if (meaning > 0)
										{
											result[o].AddOtherSetting(meaning, reader.GetValue(i));
										}
										fields.Add(fieldName);
									}
								}
								else
								{
									// Other fields, which has the prefix 'T$_' in database
									fieldName = fieldName.Substring(2);
									if (fieldName.CompareTo("State") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].IsCallback = reader.GetInt32(i) == 15;
									}
									else if (fieldName.CompareTo("ExpectedProfit") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].ExpectedProfit = Convert.ToInt32(reader.GetValue(i));
									}
									else if (fieldName.CompareTo("LastDialStatusCount") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].ConsecutiveEndReasonCount = Convert.ToInt32(reader.GetValue(i));
									}
									else if (fieldName.CompareTo("LastDialStatus") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].LastEndReason = (DialDisconnectionReason) Convert.ToInt32(reader.GetValue(i));
									}
									else if (fieldName.CompareTo("TotalDialed") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].TotalDialed = Convert.ToInt32(reader.GetValue(i));
									}
									else if (fieldName.CompareTo("ImportTag") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].ImportTag = reader.GetString(i);
									}
									else if (fieldName.CompareTo("AreaId") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].AreaId = reader.GetString(i);
									}
									else if (fieldName.CompareTo("UUI") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].UUI = reader.GetString(i);
									}
									else if (fieldName.CompareTo("ImportSequence") == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].ImportSequence = Convert.ToInt32(reader.GetValue(i));
									}
									else if (fieldName.CompareTo("TargetDestination") == 0)
									{
										if (!reader.IsDBNull(i))
											tdest.Destination = reader.GetString(i);
									}
									else if (fieldName.CompareTo(m_FieldContactId) == 0)
									{
										if (!reader.IsDBNull(i))
											result[o].ContactId = reader.GetString(i);
									}
									else if (fieldName.CompareTo("TargetMedia") == 0)
									{
										if (!reader.IsDBNull(i))
											tdest.Media = (MediaType) reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("DialEndDate") == 0)
									{
										if (!reader.IsDBNull(i))
										{
											try
											{
												result[o].MaxExecutionTime = reader.GetDateTime(i);
												continue;
											}
											catch { continue; }
										}
										result[o].MaxExecutionTime = DateTime.MaxValue;
									}
									else if (fieldName.CompareTo("Voicemail") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].Voicemail = reader.GetString(i);
									}
									else if (fieldName.CompareTo("VoicemailResource") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].VoicemailResource = reader.GetString(i);
									}
									else if (fieldName.CompareTo("LastOriginator") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].LastOriginator = reader.GetString(i);
									}
									else if (fieldName.CompareTo("LastDialedDestination") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].LastDestination = reader.GetString(i);
									}
									else if (fieldName.CompareTo("OriginatorStrategy") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].OriginatorStrategy = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("DestinationStrategy") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].DestinationStrategy = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("DialHistory") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].DialHistory = reader.GetString(i);
									}
									else if (fieldName.CompareTo("DialStartDate") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].DialStartDate = reader.GetDateTime(i);
									}
									else if (fieldName.CompareTo("RestrictedDialStartDate") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].RestrictedDialStartDate = reader.GetDateTime(i);
									}
									else if (fieldName.CompareTo("DialingModeOverride") == 0)
									{
										if (!reader.IsDBNull(i)) result[o].DialingModeOverride = reader.GetInt32(i);
									}
								}
							}
							catch (Exception ex)
							{
								Monitoring.Log(
									string.Format("While executing {0}: {1}",
										m_RetrievalCommand.CommandText, ex),
									m_ContextTrace, MonitoringLevel.Warning);
							}
						}
						if (!string.IsNullOrEmpty(tdest.Destination))
						{
							result[o].TargetDestination = tdest;
						}
						foreach (ContactDestination item in destinations.Values)
						{
							result[o].AddDestination(item);
						}
						LastProfit = result[o].ExpectedProfit;
					}
					reader.Close();
					List<string> ids = new List<string>();
					for (int i = 0; i < result.Length; i++)
					{
						if (result[i] != null)
						{
							ids.Add(result[i].ContactId);
						}
					}
					// A lock that affects another number of rows than fetched cancels the batch.
					if (ids.Count > 0)
					{
						OpenConnection(m_LockCommand);
						PrepareLock(ids.ToArray());
						int changed = m_LockCommand.ExecuteNonQuery();
						if (changed != ids.Count)
						{
							Monitoring.Log(
								string.Format("Cancelling batch because lock request affected {0} records (instead of {1})",
									changed, ids.Count),
								m_ContextTrace, MonitoringLevel.Debug);
							for (int i = 0; i < result.Length; i++)
							{
								result[i] = null;
							}
						}
					}
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_RetrievalCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning);
					for (int i = 0; i < result.Length; i++)
					{
						result[i] = null;
					}
				}
				finally
				{
					try
					{
						m_RetrievalNonTargetedCallbacksCommand.Connection.Close();
					}
					catch { }
					try 
					{ 
						m_LockCommand.Connection.Close(); 
					}
					catch { }
				}
			}
			if (m_ConsecutiveEndDetectionsCallbacks < int.MaxValue)
			{
				m_ConsecutiveEndDetectionsCallbacks++;
			}
			for (int i = 0; i < result.Length; i++)
			{
				if (result[i] != null)
				{
					m_ConsecutiveEndDetectionsCallbacks = 0;
				}
			}
			return result;
		}

		/// <summary>
		/// This method returns every row the prepared command yields, with no count limit and no
		/// throttling. The rows are not locked here.
		/// </summary>
		public ContactInformation[] GetTargetedCallbacks(MediaType media, string currentActivity)
		{
			IDataReader reader = null;
			ContactDestinationField destField;
			List<ContactInformation> candidates = new List<ContactInformation>();
			SortedList<int, ContactDestination> destinations = new SortedList<int, ContactDestination>();
			ContactDestination field = null, tdest = null;
			lock (this)
			{
				try
				{
					OpenConnection(m_RetrievalTargetedCallbacksCommand);
					PrepareGetTargetedCallbacksRetrieval(media, currentActivity);
					reader = m_RetrievalTargetedCallbacksCommand.ExecuteReader(CommandBehavior.SingleResult);
					string fieldName;
					int o = 0;
					while (reader.Read())
					{
						destinations = new SortedList<int, ContactDestination>();
						candidates.Add(new ContactInformation());
						try
						{
							candidates[o].ActivityId = currentActivity;
						}
						catch
						{ //	targetactivity invalid: some imported records could lack of this field
						}
						tdest = new ContactDestination();
						tdest.Media = MediaType.Voice;
						List<string> fields = new List<string>();
						for (int i = 0; i < reader.FieldCount; i++)
						{
							try
							{
								fieldName = reader.GetName(i);
								if (fieldName.StartsWith("CD"))
								{
									fieldName = fieldName.Substring(2);
									//	Customer data has the prefix 'CD' in database
									if (fieldName.CompareTo(m_FieldContactId) == 0)
									{
										candidates[o].ContactId = reader.GetValue(i).ToString();
									}
									else if (fieldName.CompareTo(m_FieldCustomerId) == 0)
									{
										candidates[o].CustomerId = reader.GetValue(i).ToString();
									}
									else if (fieldName.CompareTo(m_FieldDescription) == 0)
									{
										candidates[o].Description = reader.GetValue(i).ToString();
									}
									else
									{
										m_DestinationFields.TryGetValue(fieldName, out destField);
										if (destField != null)
										{
											destinations.TryGetValue(destField.Sequence, out field);
											if (field == null)
											{
												field = new ContactDestination();
												InitializeDestination(field, destField.Sequence);
												destinations.Add(destField.Sequence, field);
											}
											switch (destField.Meaning)
											{
												case DestinationFieldMeaning.Destination:
													field.Destination = reader.GetValue(i).ToString();
													break;
												case DestinationFieldMeaning.DestinationType:
													field.SetType(reader.GetValue(i));
													break;
												case DestinationFieldMeaning.DestinationCost:
													field.SetCost(reader.GetValue(i));
													break;
												case DestinationFieldMeaning.DestinationRole:
													field.SetRole(reader.GetValue(i));
													break;
												case DestinationFieldMeaning.DestinationMedia:
													field.SetMedia(reader.GetValue(i));
													break;
											}
										}
									}
									if (!fields.Contains(fieldName))
									{
										int meaning = -1;
										m_OtherMeaningFulFields.TryGetValue(fieldName, out meaning);
										if (meaning > 0)
										{
											candidates[o].AddOtherSetting(meaning, reader.GetValue(i));
										}
										fields.Add(fieldName);
									}
								}
								else
								{
									fieldName = fieldName.Substring(2);
									// Other fields, which has the prefix 'T$_' in database
									if (fieldName.CompareTo("State") == 0)
									{
										if (!reader.IsDBNull(i))
											candidates[o].IsCallback = reader.GetInt32(i) == 15;
									}
									else if (fieldName.CompareTo("ExpectedProfit") == 0)
									{
										if (!reader.IsDBNull(i))
											candidates[o].ExpectedProfit = Convert.ToInt32(reader.GetValue(i));
									}
									else if (fieldName.CompareTo("TargetDestination") == 0)
									{
										if (!reader.IsDBNull(i))
											tdest.Destination = reader.GetString(i);
									}
									else if (fieldName.CompareTo("TargetMedia") == 0)
									{
										if (!reader.IsDBNull(i))
											tdest.Media = (MediaType) reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("TargetHandler") == 0)
									{
										if (!reader.IsDBNull(i))
											candidates[o].TargetHandler = reader.GetString(i);
									}
									else if (fieldName.CompareTo("LastDialStatusCount") == 0)
									{
										if (!reader.IsDBNull(i))
											candidates[o].ConsecutiveEndReasonCount = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("LastDialStatus") == 0)
									{
										if (!reader.IsDBNull(i))
											candidates[o].LastEndReason = (DialDisconnectionReason) reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("TotalDialed") == 0)
									{
										if (!reader.IsDBNull(i))
											candidates[o].TotalDialed = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("ImportTag") == 0)
									{
										if (!reader.IsDBNull(i))
											candidates[o].ImportTag = reader.GetString(i);
									}
									else if (fieldName.CompareTo("AreaId") == 0)
									{
										if (!reader.IsDBNull(i))
											candidates[o].AreaId = reader.GetString(i);
									}
									else if (fieldName.CompareTo("UUI") == 0)
									{
										if (!reader.IsDBNull(i))
											candidates[o].UUI = reader.GetString(i);
									}
									else if (fieldName.CompareTo("ImportSequence") == 0)
									{
										if (!reader.IsDBNull(i))
											candidates[o].ImportSequence = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("DialEndDate") == 0)
									{
										if (!reader.IsDBNull(i))
										{
											try
											{
												candidates[o].MaxExecutionTime = reader.GetDateTime(i);
												continue;
											}
											catch { continue; }
										}
										candidates[o].MaxExecutionTime = DateTime.MaxValue;
									}
									else if (fieldName.CompareTo(m_FieldContactId) == 0)
									{
										if (!reader.IsDBNull(i))
											candidates[o].ContactId = reader.GetString(i);
									}
									else if (fieldName.CompareTo("Voicemail") == 0)
									{
										if (!reader.IsDBNull(i)) candidates[o].Voicemail = reader.GetString(i);
									}
									else if (fieldName.CompareTo("VoicemailResource") == 0)
									{
										if (!reader.IsDBNull(i)) candidates[o].VoicemailResource = reader.GetString(i);
									}
									else if (fieldName.CompareTo("LastOriginator") == 0)
									{
										if (!reader.IsDBNull(i)) candidates[o].LastOriginator = reader.GetString(i);
									}
									else if (fieldName.CompareTo("LastDialedDestination") == 0)
									{
										if (!reader.IsDBNull(i)) candidates[o].LastDestination = reader.GetString(i);
									}
									else if (fieldName.CompareTo("OriginatorStrategy") == 0)
									{
										if (!reader.IsDBNull(i)) candidates[o].OriginatorStrategy = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("DestinationStrategy") == 0)
									{
										if (!reader.IsDBNull(i)) candidates[o].DestinationStrategy = reader.GetInt32(i);
									}
									else if (fieldName.CompareTo("DialHistory") == 0)
									{
										if (!reader.IsDBNull(i)) candidates[o].DialHistory = reader.GetString(i);
									}
									else if (fieldName.CompareTo("DialStartDate") == 0)
									{
										if (!reader.IsDBNull(i)) candidates[o].DialStartDate = reader.GetDateTime(i);
									}
									else if (fieldName.CompareTo("RestrictedDialStartDate") == 0)
									{
										if (!reader.IsDBNull(i)) candidates[o].RestrictedDialStartDate = reader.GetDateTime(i);
									}
									else if (fieldName.CompareTo("DialingModeOverride") == 0)
									{
										if (!reader.IsDBNull(i)) candidates[o].DialingModeOverride = reader.GetInt32(i);
									}
								}
							}
							catch (Exception ex)
							{
								Monitoring.Log(
									string.Format("While executing {0}: {1}",
										m_RetrievalTargetedCallbacksCommand.CommandText, ex),
									m_ContextTrace, MonitoringLevel.Warning);
							}
						}
						if (!string.IsNullOrEmpty(tdest.Destination))
						{
							candidates[o].TargetDestination = tdest;
						}
						foreach (ContactDestination item in destinations.Values)
						{
							candidates[o].AddDestination(item);
						}
						LastProfit = candidates[o].ExpectedProfit;
						// o is advanced by hand to track the candidate just added. The list index
						// and o must stay in step.
						++o;
					}
					reader.Close();
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_RetrievalTargetedCallbacksCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning);
				}
				finally
				{
					try
					{
						m_RetrievalTargetedCallbacksCommand.Connection.Close();
					}
					catch { }
				}
			}
			return candidates.ToArray();
		}

		#endregion

		#region Verify Missed Contacts Operations

		/// <summary>
		/// Selects missed contacts and sets their state by issuing the below atomic operation:
		/// Transition callback from 'missed' to 'involvedest', incrementing LastDialStatusCount
		/// and setting LastDestination to missed target destination
		/// </summary>
		/// <param name="count">Maximum number of contacts to return</param>
		/// <param name="delay">Number of minutes required after missedOn time before considering the contact</param>
		/// <returns>IEnumerable with targeted handlers</returns>
		protected void VerifyMissedAndRetryNotBefore(int count, int delay, int dialingModeOverride,
			out IEnumerable<string> targetedHandlers)
		{
			IDataReader reader = null;
			List<string> targets = new List<string>();
			lock (this)
			{
				try
				{
					OpenConnection(m_VerifyMissedCommand);
					// The last argument to PrepareVerifyMissed selects the outcome. The Verify
					// methods pass 1, -1, 0 and -2 for retry-not-before, retry-at, do-not-retry
					// and callback. The returned handlers are the first column of each row.
					PrepareVerifyMissed(count, delay, dialingModeOverride, 1);
					reader = m_VerifyMissedCommand.ExecuteReader(CommandBehavior.SingleResult);
					while (reader.Read())
					{
						targets.Add(reader.GetString(0));
					}
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_VerifyMissedCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning);
				}
				finally
				{
					try
					{
						m_VerifyMissedCommand.Connection.Close();
					}
					catch { }
				}
			}
			targetedHandlers = targets;
		}

		/// <summary>
		/// Selects missed contacts and sets their state by issuing the below atomic operation:
		/// Transition callback from 'missed' to 'involvedest', incrementing LastDialStatusCount
		/// and setting LastDestination to missed target destination
		/// </summary>
		/// <param name="count">Maximum number of contacts to return</param>
		/// <param name="delay">Number of minutes required after missedOn time before considering the contact</param>
		/// <returns>IEnumerable with targeted handlers</returns>
		protected void VerifyMissedAndRetryAt(int count, int delay, int dialingModeOverride,
			out IEnumerable<string> targetedHandlers)
		{
			IDataReader reader = null;
			List<string> targets = new List<string>();
			lock (this)
			{
				try
				{
					OpenConnection(m_VerifyMissedCommand);
					PrepareVerifyMissed(count, delay, dialingModeOverride, -1);
					reader = m_VerifyMissedCommand.ExecuteReader(CommandBehavior.SingleResult);
					while (reader.Read())
					{
						targets.Add(reader.GetString(0));
					}
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_VerifyMissedCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning);
				}
				finally
				{
					try
					{
						m_VerifyMissedCommand.Connection.Close();
					}
					catch { }
				}
			}
			targetedHandlers = targets;
		}

		/// <summary>
		/// Selects missed contacts and sets their state by issuing the below atomic operation:
		/// Transition callback from 'missed' to 'involvedest', incrementing LastDialStatusCount
		/// and setting LastDestination to missed target destination
		/// </summary>
		/// <param name="count">Maximum number of contacts to return</param>
		/// <returns>IEnumerable with targeted handlers</returns>
		protected void VerifyMissedAndDoNotRetry(int count,
			out IEnumerable<string> targetedHandlers)
		{
			IDataReader reader = null;
			List<string> targets = new List<string>();
			lock (this)
			{
				try
				{
					OpenConnection(m_VerifyMissedCommand);
					// Do-not-retry passes -1 as the delay and 0 as the dialing mode because
					// neither applies to that outcome.
					PrepareVerifyMissed(count, -1, 0, 0);
					reader = m_VerifyMissedCommand.ExecuteReader(CommandBehavior.SingleResult);
					while (reader.Read())
					{
						targets.Add(reader.GetString(0));
					}
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_VerifyMissedCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning);
				}
				finally
				{
					try
					{
						m_VerifyMissedCommand.Connection.Close();
					}
					catch { }
				}
			}
			targetedHandlers = targets;
		}

		/// <summary>
		/// Selects missed contacts and sets their state by issuing the below atomic operation:
		/// Transition callback from 'missed' to 'involvedest', incrementing LastDialStatusCount
		/// and setting LastDestination to missed target destination
		/// </summary>
		/// <param name="count">Maximum number of contacts to return</param>
		/// <param name="delay">Number of minutes required after missedOn time before considering the contact</param>
		/// <returns>IEnumerable with targeted handlers</returns>
		protected void VerifyMissedAndCallback(int count, int delay, int dialingModeOverride,
			out IEnumerable<string> targetedHandlers)
		{
			IDataReader reader = null;
			List<string> targets = new List<string>();
			lock (this)
			{
				try
				{
					OpenConnection(m_VerifyMissedCommand);
					PrepareVerifyMissed(count, delay, dialingModeOverride, -2);
					reader = m_VerifyMissedCommand.ExecuteReader(CommandBehavior.SingleResult);
					while (reader.Read())
					{
						targets.Add(reader.GetString(0));
					}
				}
				catch (Exception ex)
				{
					Monitoring.Log(
						string.Format("While executing {0}: {1}",
							m_VerifyMissedCommand.CommandText, ex),
						m_ContextTrace, MonitoringLevel.Warning);
				}
				finally
				{
					try
					{
						m_VerifyMissedCommand.Connection.Close();
					}
					catch { }
				}
			}
			targetedHandlers = targets;
		}

		/// <summary>
		/// Selects missed contacts and sets their state by issuing the below atomic operation:
		/// Transition callback from 'missed' to 'involvedest', incrementing LastDialStatusCount
		/// and setting LastDestination to missed target destination
		/// </summary>
		/// <param name="count">Maximum number of contacts to return</param>
		/// <param name="delay">Number of minutes required after missedOn time before considering the contact</param>
		public void VerifyMissedAndRetryNotBefore(int count, int delay, int dialingModeOverride)
		{
			IEnumerable<string> targetedHandlers;
			VerifyMissedAndRetryNotBefore(count, delay, dialingModeOverride, out targetedHandlers);
		}

		/// <summary>
		/// Selects missed contacts and sets their state by issuing the below atomic operation:
		/// Transition callback from 'missed' to 'involvedest', incrementing LastDialStatusCount
		/// and setting LastDestination to missed target destination
		/// </summary>
		/// <param name="count">Maximum number of contacts to return</param>
		/// <param name="delay">Number of minutes required after missedOn time before considering the contact</param>
		public void VerifyMissedAndRetryAt(int count, int delay, int dialingModeOverride)
		{
			IEnumerable<string> targetedHandlers;
			VerifyMissedAndRetryAt(count, delay, dialingModeOverride, out targetedHandlers);
		}

		/// <summary>
		/// Selects missed contacts and sets their state by issuing the below atomic operation:
		/// Transition callback from 'missed' to 'involvedest', incrementing LastDialStatusCount
		/// and setting LastDestination to missed target destination
		/// </summary>
		/// <param name="count">Maximum number of contacts to return</param>
		public void VerifyMissedAndDoNotRetry(int count)
		{
			IEnumerable<string> targetedHandlers;
			VerifyMissedAndDoNotRetry(count, out targetedHandlers);
		}

		/// <summary>
		/// Selects missed contacts and sets their state by issuing the below atomic operation:
		/// Transition callback from 'missed' to 'involvedest', incrementing LastDialStatusCount
		/// and setting LastDestination to missed target destination
		/// </summary>
		/// <param name="count">Maximum number of contacts to return</param>
		/// <param name="delay">Number of minutes required after missedOn time before considering the contact</param>
		public void VerifyMissedAndCallback(int count, int delay, int dialingModeOverride)
		{
			IEnumerable<string> targetedHandlers;
			VerifyMissedAndCallback(count, delay, dialingModeOverride, out targetedHandlers);
		}

		#endregion

		#region Query Data Sources and Utility Methods

		/// <summary>
		/// Destroys this data source
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Compares this data source to another data source in terms of their expected profits
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public int CompareTo(object obj)
		{
			// Null and non-data-source objects sort as greater than this instance.
			if (obj == null) return -1;
			if (obj is IContactsDataSource)
			{
				return ExpectedProfit.CompareTo(((IContactsDataSource) obj).ExpectedProfit);
			}
			return -1;
		}

		#endregion

		#region Database connection pool

		/// <summary>
		/// Database connection pool enabled flag
		/// </summary>
		private bool m_UseConnectionPool = true;
		/// <summary>
		/// Database connection pool enabled flag
		/// </summary>
		public bool UseConnectionPool
		{
			get { return m_UseConnectionPool; }
			set { m_UseConnectionPool = value; }
		}
		#endregion

		#region Logging Related

		/// <summary>
		///	The instance of a monitoring facility to trace cache related operations
		/// </summary>
		private IMonitoring m_Monitoring;
		/// <summary>
		///	Accesses the default monitoring instance associated to this data source
		///	Monitoring instances are mutually exclusive for cache storage pool 
		///	instances, but will be shared for all clients of a single cache pool.
		/// </summary>
		public IMonitoring Monitoring
		{
			get
			{
				// Until a monitor is assigned, a null monitor is created lazily, so calls to Log
				// are always safe to make.
				if (m_Monitoring == null)
				{
					m_Monitoring = new NullMonitoring();
					m_Monitoring.LogLevel =
						MonitoringLevel.ConnectionError |
						MonitoringLevel.FatalError |
						MonitoringLevel.Information |
						MonitoringLevel.Warning |
						MonitoringLevel.Debug;
				}
				return m_Monitoring;
			}
			set { m_Monitoring = value; }
		}

		#endregion

		protected string m_DatabaseChange;

		protected string m_Id;
		protected XmlNodeList m_Configuration;
		protected IDbCommand m_RetrievalCommand;
		protected IDbCommand m_RetrievalProgressiveCommand;
		protected IDbCommand m_RetrievalByCustomerIdCommand;
		protected IDbCommand m_RetrievalByIdCommand;
		protected IDbCommand m_RetrievalTargetedCallbackCommand;
		protected IDbCommand m_RetrievalTargetedCallbacksCommand;
		protected IDbCommand m_LockCommand;
		protected IDbCommand m_SetNewActivityCommand;
		protected IDbCommand m_SetCallbackCommand;
		protected IDbCommand m_SetRetryAtCommand;
		protected IDbCommand m_SetRetryNotBeforeCommand;
		protected IDbCommand m_SetDoNotRetryCommand;
		protected IDbCommand m_SetDoNotRetryAgentCommand;
		protected IDbCommand m_UnlockCommand;
		protected IDbCommand m_SetStatusCommand;
		protected IDbCommand m_SetQualificationCommand;
		protected IDbCommand m_GetSystemDataInformationCommand;
		protected IDbCommand m_DBActionCommand;

		protected IDbCommand m_VerifyMissedCommand;
		protected IDbCommand m_RetrievalNonTargetedCallbacksCommand;

		protected DataFilter m_UserFilter;
		protected DataFilter m_SystemFilter;
		protected DataFilter m_CurrentActivityFilter;
		protected DataSortOrder m_UserSortOrder;
		protected DataSortOrder m_SystemSortOrder;

		protected SortedList<string, ContactDestinationField> m_DestinationFields = new SortedList<string, ContactDestinationField>();
		protected SortedList<string, int> m_OtherMeaningFulFields = new SortedList<string, int>();

		protected string m_FieldContactId;
		protected string m_FieldDescription;
		protected string m_FieldCustomerId;
		protected string m_FieldAppointmentArea;

		protected int m_MaxDials = -1;

		protected string m_ContextTrace;

		protected BaseDBContactsDataSource()
		{
		}

		public class DestinationMediaCondition
		{
			public string DestinationField;
			public string MediaField;
			public DestinationMediaCondition()
			{
				DestinationField = string.Empty;
				MediaField = string.Empty;
			}
			public DestinationMediaCondition(string destination, string media)
			{
				DestinationField = destination;
				MediaField = media;
			}
		}
	}
}
