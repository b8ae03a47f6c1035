/*
 * Abstract base classes for a database-backed contacts source, stacked so that each level adds one
 * interface's operations to the one below it. Database operations lock the instance, open the
 * connection of a shared command through OpenConnection, and let a subclass fill that command
 * through an abstract Prepare method. They then execute the command and close the connection in a
 * finally block, so exceptions never reach the caller. The missed-callback operations share one
 * command and differ only in the arguments given to PrepareVerifyMissed. Initialize turns XML
 * configuration into field names, filters, sort orders and a destination field map, and the
 * callback methods later read that map to build an insert into the user data table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using ZalriRex;
using ZalriRex.Data;
using System.Xml;
using System.Xml.Schema;
using System.Data.SqlClient;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Admin;
using System.Collections;
using System.Collections.Specialized;

namespace ZalriRex.Dialer {
	/// <summary>
	/// Adds qualification and missed-callback handling. Each public method here returns nothing and
	/// reports failures only through Monitoring.Log under the m_ContextTrace category.
	/// </summary>
	public abstract class BaseDBContactsDataSource2 : BaseDBContactsDataSource, IContactsDataSource2 {
		/// <summary>
		/// Implementations fill m_VerifyMissedCommand. The callers below choose the mode through
		/// the last argument: 1 for retry-not-before, -1 for retry-at, 0 for do-not-retry and -2
		/// for callback.
		/// </summary>
		protected abstract void PrepareVerifyMissed(int count, int consecutiveness, int delayMinutes, int validity, int dialingModeOverride, bool looseTarget, int sortInfo);

		protected abstract void PrepareSetQualification(string internalId, string qualificationId, bool argued, int positive, bool exportable);

		/// <summary>
		/// A failed update is logged and swallowed, so the caller cannot tell it apart from
		/// success.
		/// </summary>
		public void SetQualification(string contactId, string qualificationId, bool argued, int positive, bool exportable) {
			// The lock serializes use of the shared command object, whose parameters are set by
			// Prepare and whose connection is opened and closed per call; without it, two threads
			// could overwrite each other's parameters between prepare and execute.
			lock (this) {
				try {
					// The connection is opened before the subclass prepares the parameters, and
					// the command is executed only after both steps.
					OpenConnection(m_SetQualificationCommand);
					PrepareSetQualification(contactId, qualificationId, argued, positive, exportable);
					m_SetQualificationCommand.ExecuteNonQuery();
				} catch (Exception ex) {
					Monitoring.Log(string.Format("While executing {0}: {1}", m_SetQualificationCommand.CommandText, ex), m_ContextTrace, MonitoringLevel.Errors);
				} finally {
					try {
						// Close gets its own try so that a failing close cannot throw out of the
						// finally block and replace the outcome already logged.
						m_SetQualificationCommand.Connection.Close();
					} catch {
					}
				}
			}
		}

		/// <summary>
		/// Runs the verify-missed command with validity -1, looseTarget false and mode 1, and
		/// collects the first column of every returned row as a string. On failure the list keeps
		/// the rows read before the error, so it may be empty but is never null.
		/// </summary>
		protected void VerifyMissedAndRetryNotBefore(int count, int consecutiveness, int delayInMinutes,
			int dialInProgressive, out IEnumerable<string> targetedHandlers) {

			IDataReader targetedHandlersDr = null;
			List<string> targetedHandlersList = new List<string>();

			lock (this) {
				try {
					OpenConnection(m_VerifyMissedCommand);
					PrepareVerifyMissed(count, consecutiveness, delayInMinutes, -1, dialInProgressive, false, 1);
					// SingleResult asks the provider for only the first result set, so any later
					// result sets from the command are ignored.
					targetedHandlersDr = m_VerifyMissedCommand.ExecuteReader(CommandBehavior.SingleResult);
					while (targetedHandlersDr.Read())
						targetedHandlersList.Add(targetedHandlersDr.GetString(0));
					// The logged count is the number of handler rows read. With three rows
					// returned, for example, the message reads "<Id> converted 3 callbacks to
					// retries".
					Monitoring.Log(
						String.Format("{0} converted {1} callbacks to retries", Id, targetedHandlersList.Count),
						"ContactProvider"
					);
				} catch (Exception e) {
					Monitoring.Log(string.Format("While executing {0}: {1}", m_VerifyMissedCommand.CommandText, e), m_ContextTrace, MonitoringLevel.Errors);
				} finally {
					try {
						m_VerifyMissedCommand.Connection.Close();
					} catch {
					}
				}
			}
			// Assigned outside the lock and the try, so the out parameter is set on every path,
			// including after a logged exception.
			targetedHandlers = targetedHandlersList;
		}

		/// <summary>
		/// Same flow as VerifyMissedAndRetryNotBefore; only the mode argument differs, -1 here
		/// instead of 1.
		/// </summary>
		protected void VerifyMissedAndRetryAt(int count, int consecutiveness, int delayInMinutes,
			int dialInProgressive, out IEnumerable<string> targetedHandlers) {

			IDataReader targetedHandlersDr = null;
			List<string> targetedHandlersList = new List<string>();

			lock (this) {
				try {
					OpenConnection(m_VerifyMissedCommand);
					PrepareVerifyMissed(count, consecutiveness, delayInMinutes, -1, dialInProgressive, false, -1);
					targetedHandlersDr = m_VerifyMissedCommand.ExecuteReader(CommandBehavior.SingleResult);
					while (targetedHandlersDr.Read())
						targetedHandlersList.Add(targetedHandlersDr.GetString(0));
					Monitoring.Log(
						String.Format("{0} converted {1} callbacks to Retries", Id, targetedHandlersList.Count),
						"ContactProvider"
					);
				} catch (Exception e) {
					Monitoring.Log(string.Format("While executing {0}: {1}", m_VerifyMissedCommand.CommandText, e), m_ContextTrace, MonitoringLevel.Errors);
				} finally {
					try {
						m_VerifyMissedCommand.Connection.Close();
					} catch {
					}
				}
			}
			targetedHandlers = targetedHandlersList;
		}

		/// <summary>
		/// Passes -1 for both delay and validity, 0 for the dialing mode and 0 for the mode, so the
		/// caller supplies only count and consecutiveness.
		/// </summary>
		protected void VerifyMissedAndDoNotRetry(int count, int consecutiveness,
			out IEnumerable<string> targetedHandlers) {
			IDataReader targetedHandlersDr = null;
			List<string> targetedHandlersList = new List<string>();

			lock (this) {
				try {
					OpenConnection(m_VerifyMissedCommand);
					PrepareVerifyMissed(count, consecutiveness, -1, -1, 0, false, 0);
					targetedHandlersDr = m_VerifyMissedCommand.ExecuteReader(CommandBehavior.SingleResult);
					while (targetedHandlersDr.Read())
						targetedHandlersList.Add(targetedHandlersDr.GetString(0));
					Monitoring.Log(
						String.Format("{0} converted {1} callbacks to do not retry", Id, targetedHandlersList.Count),
						"ContactProvider"
					);
				} catch (Exception e) {
					Monitoring.Log(string.Format("While executing {0}: {1}", m_VerifyMissedCommand.CommandText, e), m_ContextTrace, MonitoringLevel.Errors);
				} finally {
					try {
						m_VerifyMissedCommand.Connection.Close();
					} catch {
					}
				}
			}
			targetedHandlers = targetedHandlersList;
		}

		/// <summary>
		/// Unlike the retry variants, this forwards validityInMinutes and looseTaregtHandler, and
		/// it selects mode -2.
		/// </summary>
		protected void VerifyMissedAndCallback(int count, int consecutiveness, int delayInMinutes, int validityInMinutes,
			int dialInProgressive, bool looseTaregtHandler, out IEnumerable<string> targetedHandlers) {
			IDataReader targetedHandlersDr = null;
			List<string> targetedHandlersList = new List<string>();

			lock (this) {
				try {
					OpenConnection(m_VerifyMissedCommand);
					PrepareVerifyMissed(count, consecutiveness, delayInMinutes, validityInMinutes, dialInProgressive, looseTaregtHandler, -2);
					targetedHandlersDr = m_VerifyMissedCommand.ExecuteReader(CommandBehavior.SingleResult);
					while (targetedHandlersDr.Read())
						targetedHandlersList.Add(targetedHandlersDr.GetString(0));
					Monitoring.Log(
						String.Format("{0} moved {1} callbacks", Id, targetedHandlersList.Count),
						"ContactProvider"
					);
				} catch (Exception e) {
					Monitoring.Log(string.Format("While executing {0}: {1}", m_VerifyMissedCommand.CommandText, e), m_ContextTrace, MonitoringLevel.Errors);
				} finally {
					try {
						m_VerifyMissedCommand.Connection.Close();
					} catch {
					}
				}
			}
			targetedHandlers = targetedHandlersList;
		}

		/// <summary>
		/// The public overloads run the matching protected method and discard the list of targeted
		/// handlers.
		/// </summary>
		public
			void VerifyMissedAndRetryNotBefore(int count, int consecutiveness, int delayInMinutes,
			int dialInProgressive) {
			IEnumerable<string> targetedHandlers;
			VerifyMissedAndRetryNotBefore(count, consecutiveness, delayInMinutes, dialInProgressive, out targetedHandlers);
		}

		public
			void VerifyMissedAndRetryAt(int count, int consecutiveness, int delayInMinutes,
			int dialInProgressive) {
			IEnumerable<string> targetedHandlers;
			VerifyMissedAndRetryAt(count, consecutiveness, delayInMinutes, dialInProgressive, out targetedHandlers);
		}

		public
			void VerifyMissedAndDoNotRetry(int count, int consecutiveness) {
			IEnumerable<string> targetedHandlers;
			VerifyMissedAndDoNotRetry(count, consecutiveness, out targetedHandlers);
		}

		public void VerifyMissedAndCallback(int count, int consecutiveness, int delayInMinutes, int validityInMinutes,
			int dialInProgressive, bool looseTaregtHandler)
		{
			IEnumerable<string> targetedHandlers;
			VerifyMissedAndCallback(count, consecutiveness, delayInMinutes, validityInMinutes,
				dialInProgressive, looseTaregtHandler, out targetedHandlers);
		}
	}

	/// <summary>
	/// Adds dialable-contact counts, each read as a scalar from its own command.
	/// </summary>
	public abstract class BaseDBContactsDataSource3 : BaseDBContactsDataSource2, IContactsDataSource3
	{
		/// <summary>
		/// Command objects whose text and parameters come from the subclass. GetDialableNowCount
		/// runs the first two, and each must return an int for the cast to succeed.
		/// </summary>
		protected IDbCommand m_DialiableNowCountCmd;
		protected IDbCommand m_DialiableNextHourCountCmd;
		protected IDbCommand m_DialiableTargetedCBNowCountCmd;
		protected IDbCommand m_DialiableTargetedCBNextHourCountCmd;

		protected abstract void PrepareDialableCount(MediaType media, string currentActivity);

		/// <summary>
		/// Returns a four-slot array in which slot 0 holds the count dialable now and slot 1 the
		/// count for the next hour. Slots 2 and 3 stay 0 in this method. Any failure leaves its
		/// slot at 0 and is not logged, so 0 can mean either no contacts or an error.
		/// </summary>
		public int[] GetDialableNowCount(MediaType media, string currentActivity) {
			int[] result = new int[4];
			lock (this) {
				try {
					// Parameters are prepared before either connection opens. A failure here is
					// ignored, and both queries still run with whatever parameters they already
					// hold.
					PrepareDialableCount(media, currentActivity);
				}
				catch { }
				try {
					// Each query has its own try, so a failure in the first (including an
					// InvalidCastException when the scalar is null or not an int) does not stop
					// the second.
					OpenConnection(m_DialiableNowCountCmd);
					result[0] = (int)m_DialiableNowCountCmd.ExecuteScalar();
				} catch {
				} finally {
					try {
						m_DialiableNowCountCmd.Connection.Close();
					} catch { }
				}
				try {
					OpenConnection(m_DialiableNextHourCountCmd);
					result[1] = (int)m_DialiableNextHourCountCmd.ExecuteScalar();
				}
				catch { }
				finally {
					try {
						m_DialiableNextHourCountCmd.Connection.Close();
					}
					catch { }
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Adds configuration-driven initialization.
	/// </summary>
	public abstract class BaseDBContactsDataSource4 : BaseDBContactsDataSource3, IContactsDataSource4 {
		/// <summary>
		/// Stores the identity and table name, then dispatches each configuration node on its
		/// exact, case-sensitive element name. Unknown names are skipped, and for the scalar fields
		/// a later element with the same name overwrites an earlier one. Any parse failure below is
		/// not caught here and propagates out of Initialize.
		/// </summary>
		public virtual void Initialize(string id,
			ZalriRex.Data.DBConnectionProperties connectionProperties, string dataSource,
			XmlNodeList configuration, NameValueCollection extraData) {

			m_UserDataTable = dataSource;
			// Category used by every error log in these classes; for id "A" it becomes
			// "ContactsProvider(A)".
			m_ContextTrace = String.Format("ContactsProvider({0})", id);
			m_Id = id;
			m_Configuration = configuration;

			for (int elementIdx = 0; elementIdx < configuration.Count; elementIdx++) {
				switch (configuration[elementIdx].Name) {
					case "contactId":
						m_FieldContactId = configuration[elementIdx].InnerText;
						break;
					case "description":
						m_FieldDescription = configuration[elementIdx].InnerText;
						break;
					case "customerId":
						m_FieldCustomerId = configuration[elementIdx].InnerText;
						break;
					case "appointmentArea":
						m_FieldAppointmentArea = configuration[elementIdx].InnerText;
						break;

					// Filter and sort-order objects are built directly from the XML element, which
					// is handed to their constructors.
					case "UserFilter":
						m_UserFilter = new DataFilter(configuration[elementIdx]);
						break;
					case "SystemFilter":
						m_SystemFilter = new DataFilter(configuration[elementIdx]);
						break;
					case "CurrentActivityFilter":
						m_CurrentActivityFilter = new DataFilter(configuration[elementIdx]);
						break;

					case "UserSortOrders":
						m_UserSortOrder = new DataSortOrder(configuration[elementIdx]);
						break;
					case "SystemSortOrders":
						m_SystemSortOrder = new DataSortOrder(configuration[elementIdx]);
						break;

					// Each "meaning" child maps its fieldname attribute to an integer role read
					// with XmlConvert.ToInt32. If either attribute is missing, the indexer yields
					// null and the Value access throws.
					case "others":
						XmlNodeList otherMeaningElements
							= configuration[elementIdx].SelectNodes("meaning");
						for (int otherMeaningFulIdx = 0; otherMeaningFulIdx < otherMeaningElements.Count; otherMeaningFulIdx++) {
							XmlNode currentOtherMeaningFulNode = otherMeaningElements.Item(otherMeaningFulIdx);
							string otherMeaningFulField
								= currentOtherMeaningFulNode.Attributes["fieldname"].Value;
							int otherMeaning
								= XmlConvert.ToInt32(currentOtherMeaningFulNode.Attributes["role"].Value);
							m_OtherMeaningFulFields.Add(otherMeaningFulField, otherMeaning);
						}
						break;


					// Every "destination" element contributes several entries that all carry its
					// position destinationFldIdx, which ties together the fields of one
					// destination. The value attribute is required.
					case "destinations":
						XmlNodeList destinationElements
							= configuration[elementIdx].SelectNodes("destination");
						for (int destinationFldIdx = 0; destinationFldIdx < destinationElements.Count; destinationFldIdx++) {
							XmlNode currentDestinationNode = destinationElements.Item(destinationFldIdx);
							XmlAttribute currentAttribute;
							string fieldName;
							currentAttribute = currentDestinationNode.Attributes["value"];
							fieldName = currentAttribute.Value;
							// A fixed value of -1 marks an entry whose content comes from the
							// named column rather than from the configuration.
							m_DestinationFields.Add(fieldName,
								new ContactDestinationField(fieldName, DestinationFieldMeaning.Destination,
									-1, destinationFldIdx));

							// Other media fields
							currentAttribute = currentDestinationNode.Attributes["mediafield"];
							if (currentAttribute != null) {
								fieldName = currentAttribute.Value;
								m_DestinationFields.Add(fieldName,
									new ContactDestinationField(fieldName, DestinationFieldMeaning.DestinationMedia,
										-1, destinationFldIdx));
							}

							currentAttribute = currentDestinationNode.Attributes["typefield"];
							if (currentAttribute != null) {
								fieldName = currentAttribute.Value;
								m_DestinationFields.Add(fieldName,
									new ContactDestinationField(fieldName, DestinationFieldMeaning.DestinationType,
										-1, destinationFldIdx));
							}

							currentAttribute = currentDestinationNode.Attributes["rolefield"];
							if (currentAttribute != null) {
								fieldName = currentAttribute.Value;
								m_DestinationFields.Add(fieldName,
									new ContactDestinationField(fieldName, DestinationFieldMeaning.DestinationRole,
										-1, destinationFldIdx));
							}

							currentAttribute = currentDestinationNode.Attributes["costfield"];
							if (currentAttribute != null) {
								fieldName = currentAttribute.Value;
								m_DestinationFields.Add(fieldName,
									new ContactDestinationField(fieldName, DestinationFieldMeaning.DestinationCost,
										-1, destinationFldIdx));
							}

							// All possible fixed values
							currentAttribute = currentDestinationNode.Attributes["mediavalue"];
							// A fixed value has no column, so the entry's key is a new GUID in "N"
							// format, which keeps it unique in m_DestinationFields. The text is
							// parsed case-insensitively as a MediaType name or number; if
							// Enum.Parse rejects it, Int32.Parse is tried, and an exception there
							// propagates.
							if (currentAttribute != null) {
								fieldName = currentAttribute.Value;
								try {
									MediaType intValue =
										(MediaType)Enum.Parse(typeof(MediaType), fieldName, true);
									fieldName = Guid.NewGuid().ToString("N");
									m_DestinationFields.Add(fieldName,
										new ContactDestinationField(fieldName,
											DestinationFieldMeaning.DestinationMedia,
											(int)intValue,
											destinationFldIdx));
								}
								catch {
									fieldName = Guid.NewGuid().ToString("N");
									m_DestinationFields.Add(fieldName,
										new ContactDestinationField(fieldName,
											DestinationFieldMeaning.DestinationMedia,
											Int32.Parse(currentAttribute.Value),
											destinationFldIdx));
								}
							}

							currentAttribute = currentDestinationNode.Attributes["typevalue"];
							// Same scheme as mediavalue, parsed against ContactDestinationType.
							if (currentAttribute != null) {
								fieldName = currentAttribute.Value;
								try {
									ContactDestinationType intValue =
										(ContactDestinationType)Enum.Parse(typeof(ContactDestinationType), fieldName, true);
									fieldName = Guid.NewGuid().ToString("N");
									m_DestinationFields.Add(fieldName,
										new ContactDestinationField(fieldName,
											DestinationFieldMeaning.DestinationType,
											(int)intValue,
											destinationFldIdx));
								}
								catch {
									fieldName = Guid.NewGuid().ToString("N");
									m_DestinationFields.Add(fieldName,
										new ContactDestinationField(fieldName,
											DestinationFieldMeaning.DestinationType,
											Int32.Parse(currentAttribute.Value),
											destinationFldIdx));
								}
							}

							currentAttribute = currentDestinationNode.Attributes["rolevalue"];
							// Same scheme as mediavalue, parsed against ContactDestinationRole.
							if (currentAttribute != null) {
								fieldName = currentAttribute.Value;
								try {
									ContactDestinationRole intValue =
										(ContactDestinationRole)Enum.Parse(typeof(ContactDestinationRole), fieldName, true);
									fieldName = Guid.NewGuid().ToString("N");
									m_DestinationFields.Add(fieldName,
										new ContactDestinationField(fieldName,
											DestinationFieldMeaning.DestinationRole,
											(int)intValue,
											destinationFldIdx));
								}
								catch {
									fieldName = Guid.NewGuid().ToString("N");
									m_DestinationFields.Add(fieldName,
										new ContactDestinationField(fieldName,
											DestinationFieldMeaning.DestinationRole,
											Int32.Parse(currentAttribute.Value),
											destinationFldIdx));
								}
							}

							currentAttribute = currentDestinationNode.Attributes["costvalue"];
							// Cost has no enum, so the value must be a plain integer. The key here
							// is a GUID in the default hyphenated format, which is still unique.
							if (currentAttribute != null) {
								fieldName = Guid.NewGuid().ToString();
								m_DestinationFields.Add(fieldName,
									new ContactDestinationField(fieldName,
										DestinationFieldMeaning.DestinationCost,
										Int32.Parse(currentAttribute.Value),
										destinationFldIdx));
							}
						}
						break;
				}
			}
		}
	}

	/// <summary>
	/// Adds callback scheduling, which can first create a user-data row for the contact.
	/// </summary>
	public abstract class BaseDBContactsDataSource5 : BaseDBContactsDataSource4, IContactsDataSource6 {
		protected abstract void PrepareSetCallback(string internalId, string agentId,
			string targetHandler, string targetActivityId,
			string previousActivity, string targetDestination,
			DateTime dialStartDate, DateTime dialEndDate,
			int dialingModeOverride, bool increaseDialed,
			string voicemail, string voicemailResource);

		/// <summary>
		/// Doubles each closing bracket so the name can sit inside [ ]; for example "a]b" becomes
		/// "a]]b", and null stays null.
		/// </summary>
		protected static string EscapeTableName(string tableName) {
			return tableName == null ? null : tableName.Replace("]", "]]");
		}

		/// <summary>
		/// Brackets the escaped name and doubles single quotes so it fits inside an N'...' string
		/// literal. Tracing "O'x]": escaping gives "O'x]]", bracketing gives "[O'x]]]", and the
		/// result is "[O''x]]]".
		/// </summary>
		protected static string TableNameLiteral(string tableName) {
			return ("[" + EscapeTableName(tableName) + "]").Replace("'", "''");
		}

		/// <summary>
		/// When m_FieldContactId is configured, ensures a user-data row exists for the contact and
		/// then runs the callback command. Both steps share one connection under the same lock, and
		/// an exception in the insert skips the callback command; it is only logged.
		/// </summary>
		public void SuggestNextActionIsCallback(string contactId, string agentId,
			string targetHandler, string targetActivityId,
			string previousActivity, string targetDestination,
			DateTime dialStartDate, DateTime dialEndDate,
			int dialingModeOverride, bool increaseDialed,
			string voicemail, string voicemailResource) {
			lock (this) {
				try {
					OpenConnection(m_SetCallbackCommand);
					// Update alt' fields
					if (!String.IsNullOrEmpty(m_FieldContactId)) {
						// The extra command is created from the already-open connection of
						// m_SetCallbackCommand. If that connection does not yield a SqlCommand,
						// the cast gives null and the resulting exception is logged.
						SqlCommand updatePhoneCommand
							= m_SetCallbackCommand.Connection.CreateCommand() as SqlCommand;
						List<string> fieldsList = new List<string>();
						List<string> parametersList = new List<string>();
						// Every Destination-meaning field is bound to the same @Phone, so the
						// target destination goes into each destination column. With fields Phone1
						// and Phone2 the insert reads "(Internal__Id__, Phone1,Phone2) values
						// (@InternalID, @Phone,@Phone)".
						for (int destinationFldIdx = 0; destinationFldIdx < m_DestinationFields.Count; destinationFldIdx++) {
							if (m_DestinationFields.Values[destinationFldIdx].Meaning
									== DestinationFieldMeaning.Destination) {
								fieldsList.Add(m_DestinationFields.Values[destinationFldIdx].Name);
								parametersList.Add("@Phone");
							}
						}
						if (fieldsList.Count > 0) {
							// OBJECT_ID with type 'U' makes the statement do nothing when the
							// table is not an existing user table. The not-exists check means an
							// existing row for the id is left unchanged and is never updated here.
							updatePhoneCommand.CommandText = String.Format(
								"if OBJECT_ID(N'{3}',N'U') is not null if not exists (select * from [{2}] where Internal__Id__=@InternalID)  insert into [{2}] (Internal__Id__, {0}) values (@InternalID, {1})",
								String.Join(",", fieldsList.ToArray()), String.Join(",", parametersList.ToArray()),
								EscapeTableName(m_UserDataTable), TableNameLiteral(m_UserDataTable));
						} else {
							// With no destination fields configured, only the id column is
							// inserted.
							updatePhoneCommand.CommandText = String.Format(
								"if OBJECT_ID(N'{1}',N'U') is not null if not exists (select * from [{0}] where Internal__Id__=@InternalID)  insert into [{0}] (Internal__Id__) values (@InternalID)",
								EscapeTableName(m_UserDataTable), TableNameLiteral(m_UserDataTable));
						}

						// @InternalID
						updatePhoneCommand.Parameters.AddWithValue("@InternalID", contactId);
						// @Phone
						if (targetDestination != null)
							updatePhoneCommand.Parameters.AddWithValue("@Phone", targetDestination);
						else
							updatePhoneCommand.Parameters.AddWithValue("@Phone", DBNull.Value);

						updatePhoneCommand.ExecuteNonQuery();
					}
					// Perform setcallback
					PrepareSetCallback(contactId, agentId, targetHandler, targetActivityId,
						previousActivity, targetDestination, dialStartDate, dialEndDate,
						dialingModeOverride, increaseDialed, voicemail, voicemailResource);
					// Runs only after the optional insert has succeeded, using the parameters
					// PrepareSetCallback has just set.
					m_SetCallbackCommand.ExecuteNonQuery();
				}
				catch (Exception ex) {
					Monitoring.Log(string.Format("While executing {0}: {1}", m_SetCallbackCommand.CommandText, ex), m_ContextTrace, MonitoringLevel.Errors);
				}
				finally {
					try {
						m_SetCallbackCommand.Connection.Close();
					}
					catch { }
				}
			}
		}
	}

	/// <summary>
	/// Adds a callback variant that also carries a uui value to the subclass.
	/// </summary>
	public abstract class BaseDBContactsDataSource6 : BaseDBContactsDataSource5, IContactsDataSource7 {

		/// <summary>
		/// Overload of the twelve-argument PrepareSetCallback, so a concrete subclass must
		/// implement both.
		/// </summary>
		protected abstract void PrepareSetCallback(string internalId, string agentId,
			string targetHandler, string targetActivityId,
			string previousActivity, string targetDestination,
			DateTime dialStartDate, DateTime dialEndDate,
			int dialingModeOverride, bool increaseDialed,
			string voicemail, string voicemailResource, string uui);
		

		/// <summary>
		/// Same flow as the overload in BaseDBContactsDataSource5, including the optional user-data
		/// insert; the only difference is that uui is passed on to the thirteen-argument
		/// PrepareSetCallback.
		/// </summary>
		public void SuggestNextActionIsCallback(string contactId, string agentId,
			string targetHandler, string targetActivityId,
			string previousActivity, string targetDestination,
			DateTime dialStartDate, DateTime dialEndDate,
			int dialingModeOverride, bool increaseDialed,
			string voicemail, string voicemailResource, string uui) {
			lock (this) {
				try {
					OpenConnection(m_SetCallbackCommand);
					// Update alt' fields
					if (!String.IsNullOrEmpty(m_FieldContactId)) {
						SqlCommand updatePhoneCommand
							= m_SetCallbackCommand.Connection.CreateCommand() as SqlCommand;
						List<string> fieldsList = new List<string>();
						List<string> parametersList = new List<string>();
						for (int destinationFldIdx = 0; destinationFldIdx < m_DestinationFields.Count; destinationFldIdx++) {
							if (m_DestinationFields.Values[destinationFldIdx].Meaning
									== DestinationFieldMeaning.Destination) {
								fieldsList.Add(m_DestinationFields.Values[destinationFldIdx].Name);
								parametersList.Add("@Phone");
							}
						}
						if (fieldsList.Count > 0) {
							updatePhoneCommand.CommandText = String.Format(
								"if OBJECT_ID(N'{3}',N'U') is not null if not exists (select * from [{2}] where Internal__Id__=@InternalID)  insert into [{2}] (Internal__Id__, {0}) values (@InternalID, {1})",
								String.Join(",", fieldsList.ToArray()), String.Join(",", parametersList.ToArray()),
								EscapeTableName(m_UserDataTable), TableNameLiteral(m_UserDataTable));
						}
						else {
							updatePhoneCommand.CommandText = String.Format(
								"if OBJECT_ID(N'{1}',N'U') is not null if not exists (select * from [{0}] where Internal__Id__=@InternalID)  insert into [{0}] (Internal__Id__) values (@InternalID)",
								EscapeTableName(m_UserDataTable), TableNameLiteral(m_UserDataTable));
						}

						// @InternalID
						updatePhoneCommand.Parameters.AddWithValue("@InternalID", contactId);
						// @Phone
						if (targetDestination != null)
							updatePhoneCommand.Parameters.AddWithValue("@Phone", targetDestination);
						else
							updatePhoneCommand.Parameters.AddWithValue("@Phone", DBNull.Value);

						// Runs under the same lock and connection as the callback command that
						// follows.
						updatePhoneCommand.ExecuteNonQuery();
					}
					// Perform setcallback
					PrepareSetCallback(contactId, agentId, targetHandler, targetActivityId,
						previousActivity, targetDestination, dialStartDate, dialEndDate,
						dialingModeOverride, increaseDialed, voicemail, voicemailResource, uui);
					m_SetCallbackCommand.ExecuteNonQuery();
				}
				catch (Exception ex) {
					Monitoring.Log(string.Format("While executing {0}: {1}", m_SetCallbackCommand.CommandText, ex), m_ContextTrace, MonitoringLevel.Errors);
				}
				finally {
					try {
						m_SetCallbackCommand.Connection.Close();
					}
					catch { }
				}
			}
		}
	}

	/// <summary>
	/// Exposes the lists of targeted handlers through explicit IContactsDataSource8
	/// implementations, which forward to the protected methods of BaseDBContactsDataSource2.
	/// </summary>
	public abstract class BaseDBContactsDataSource7 : BaseDBContactsDataSource6, IContactsDataSource8 {
		/// <summary>
		/// Callers reach these methods only through an IContactsDataSource8 reference; on the class
		/// itself the public overloads still discard the list.
		/// </summary>
		void IContactsDataSource8.VerifyMissedAndRetryNotBefore(int count, int consecutiveness, int delayInMinutes,
			int dialingModeOverride, out IEnumerable<string> targetHandlers) {

			VerifyMissedAndRetryNotBefore(count, consecutiveness, delayInMinutes,
				dialingModeOverride, out targetHandlers);
		}

		void IContactsDataSource8.VerifyMissedAndRetryAt(int count, int consecutiveness, int delayInMinutes,
			int dialingModeOverride, out IEnumerable<string> targetHandlers) {
			VerifyMissedAndRetryAt(count, consecutiveness, delayInMinutes, dialingModeOverride,
				out targetHandlers);
		}

		void IContactsDataSource8.VerifyMissedAndDoNotRetry(int count, int consecutiveness,
			out IEnumerable<string> targetHandlers) {
			VerifyMissedAndDoNotRetry(count, consecutiveness, out targetHandlers);
		}

		/// <summary>
		/// Forwards validityInMinutes and looseTaregtHandler unchanged, so mode -2 and its
		/// parameters match the public VerifyMissedAndCallback.
		/// </summary>
		void IContactsDataSource8.VerifyMissedAndCallback(int count, int consecutiveness,
			int delayInMinutes, int validityInMinutes, int dialingModeOverride, bool looseTaregtHandler,
			out IEnumerable<string> targetHandlers) {
			VerifyMissedAndCallback(count, consecutiveness, delayInMinutes, validityInMinutes,
				dialingModeOverride, looseTaregtHandler, out targetHandlers);
		}
	}
}
