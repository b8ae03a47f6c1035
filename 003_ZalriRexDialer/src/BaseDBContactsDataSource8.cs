/*
 * Fetches batches of dialer contacts from a database, locks the contacts it returns, and writes
 * their dialing status back. Subclasses bind the SQL parameters through the abstract Prepare*
 * methods, and this class runs the shared commands inherited from its base. Each fetch follows the
 * same path: a throttle check, then OpenConnection, Prepare*, reading rows into ContactInformation
 * objects, and a lock command over the collected contact ids that keeps the whole batch or drops
 * all of it. All database work happens under lock(this), because the command objects and their
 * connections are shared fields. Separate empty-fetch counters for general contacts, progressive
 * contacts and callbacks decide when later fetches are skipped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.Dialer
{
	/// <summary>
	/// Concrete subclasses supply PrepareSetStatus, PrepareRetrieval, PrepareProgressiveRetrieval
	/// and PrepareNonTargetedCallbacks. This class opens the connections, executes the commands and
	/// maps each result column onto ContactInformation by its column name.
	/// </summary>
	public abstract class BaseDBContactsDataSource8 : BaseDBContactsDataSource7, IContactsDataSource10, IContactsDataSource11
	{
		protected List<string> m_SkillRelatedFields = new List<string>();
		/// <summary>
		/// These are result-column names whose values are comma-separated skill lists. The entry at
		/// position i is paired with m_SkillLevels[i], so both lists must stay the same length and
		/// in the same order.
		/// </summary>
		protected List<string> m_SkillRelatedFieldsAliases = new List<string>();
		/// <summary>
		/// Each entry is the level text appended after every skill read from the matching alias
		/// column. CleanupUsingLevels also parses the first space-separated token of each entry as
		/// an integer, so every entry must begin with one.
		/// </summary>
		protected List<string> m_SkillLevels = new List<string>();

		protected BaseDBContactsDataSource8()
		{

		}

		#region IContactsDataSource Members

		/// <summary>
		/// Sets the contact dialing status.
		/// </summary>
		/// <param name="internalId">The internal id.</param>
		/// <param name="activity">The activity.</param>
		/// <param name="contactId">The contact id.</param>
		/// <param name="disconnectReason">The disconnect reason.</param>
		/// <param name="destination">The destination.</param>
		/// <param name="originator">The originator.</param>
		/// <param name="originatorStrategy">The originator strategy.</param>
		/// <param name="destinationStrategy">The destination strategy.</param>
		public void SetContactDialingStatus(
			string internalId,
			String activity,
			String contactId,
			DialDisconnectionReason disconnectReason,
			String destination,
			String originator,
			int originatorStrategy,
			int destinationStrategy)
		{
			// The lock stops m_SetStatusCommand and its connection from being used by two threads
			// at once. The fetch methods take the same lock, so a status write waits until any
			// fetch in progress has finished.
			lock (this)
			{
				try
				{
					// The connection is opened before PrepareSetStatus runs, so a subclass may set
					// parameters that depend on an open connection.
					OpenConnection(m_SetStatusCommand);
					// This overload has no dial counters, so it passes 0 for totalDialed and
					// String.Empty for dialHistory; the subclass decides what those values do to
					// the stored row.
					PrepareSetStatus(
						internalId,
						activity,
						contactId,
						disconnectReason,
						destination,
						originator,
						originatorStrategy,
						destinationStrategy,
						0,
						String.Empty);
					// The affected-row count is discarded, so updating zero rows is not reported.
					m_SetStatusCommand.ExecuteNonQuery();
				} 
				catch (Exception exp)
				{
					// Failures are logged and not rethrown, so a caller cannot tell whether the
					// status was written.
					Monitoring.Log(
						String.Format(
							"While executing {0}: {1}",
							m_SetStatusCommand.CommandText,
							exp),
						m_ContextTrace,
						MonitoringLevel.ERROR);
				}
				finally
				{
					try
					{
						// The close has its own try so that a failing Close neither hides the
						// logged error nor escapes the finally. The next call reopens the
						// connection through OpenConnection.
						m_SetStatusCommand.Connection.Close();
					}
					catch { }
				}
			}
		}
	
		/// <summary>
		/// Sets the contact dialing status.
		/// </summary>
		/// <param name="internalid">The internalid.</param>
		/// <param name="activity">The activity.</param>
		/// <param name="contactId">The contact id.</param>
		/// <param name="disconnectReason">The disconnect reason.</param>
		/// <param name="destination">The destination.</param>
		/// <param name="originator">The originator.</param>
		/// <param name="originatorStrategy">The originator strategy.</param>
		/// <param name="destinationStrategy">The destination strategy.</param>
		/// <param name="totalDialed">The total dialed.</param>
		/// <param name="dialHistory">The dial history.</param>
		public void SetContactDialingStatus(
			string internalid,
			String activity,
			String contactId,
			DialDisconnectionReason disconnectReason,
			String destination,
			String originator,
			int originatorStrategy,
			int destinationStrategy,
			int totalDialed,
			string dialHistory)
		{
			lock (this)
			{
				try
				{
					OpenConnection(m_SetStatusCommand);
					// Identical to the other overload except that the caller's totalDialed and
					// dialHistory are forwarded unchanged.
					PrepareSetStatus(
						internalid,
						activity,
						contactId,
						disconnectReason,
						destination,
						originator,
						originatorStrategy,
						destinationStrategy,
						totalDialed,
						dialHistory);
					m_SetStatusCommand.ExecuteNonQuery();
				}
				catch (Exception exp)
				{
					Monitoring.Log(
						String.Format(
							"While executing {0}: {1}",
							m_SetStatusCommand.CommandText,
							exp),
						m_ContextTrace,
						MonitoringLevel.ERROR);
				}
				finally
				{
					try
					{
						m_SetStatusCommand.Connection.Close();
					}
					catch { }
				}
			}
		}
		
		/// <summary>
		/// The implementation must load all the arguments into m_SetStatusCommand. It is called
		/// inside the lock and after OpenConnection, and any exception it throws is logged by the
		/// caller.
		/// </summary>
		protected abstract void PrepareSetStatus (
			string internalId,
			String activity,
			String contactId,
			DialDisconnectionReason reason,
			String destination,
			String originator,
			int originatorStrategy,
			int destinationStrategy,
			int totalDialed,
			string dialHistory);

		
		/// <summary>
		/// Works out the highest level in m_SkillLevels and keeps only the skills whose level
		/// reaches it. Example: with m_SkillLevels {"3 a", "5 b"} the maximum is 5, so
		/// "Sales:5,Support:4,Tech" becomes "Sales". Support is dropped because 4 &lt; 5, and Tech
		/// is dropped because it has no level.
		/// </summary>
		private string CleanupUsingLevels(string skills)
		{
			// A null skills string is returned as null, so Prepare* receives null rather than an
			// empty string.
			if (skills == null)
				return null;


			// When m_SkillLevels is empty, max stays 0 and every entry with a level of 0 or more
			// is kept.
			int max = 0;
			foreach (string s in m_SkillLevels)
			{
				// int.Parse throws FormatException if an entry does not start with an integer.
				// Every call site of this method is inside its caller's try, so the whole fetch
				// then returns an all-null batch.
				int i = int.Parse(s.Split(new string[] { " " }, StringSplitOptions.None)[0]);
				if (i > max)
					max = i;
			}

			List<string> skill = new List<string>();
			// Empty pieces are not removed, but they split into a single part and are then dropped
			// by the length check.
			foreach (string s in skills.Split(new string[] { "," }, StringSplitOptions.None))
			{
				string[] parts = s.Split(new string[] { ":" }, StringSplitOptions.None);
				// Exactly one colon is required: "A:2:3" yields three parts and is dropped. A
				// non-numeric level after the colon makes int.Parse throw.
				if (parts.Length == 2 && int.Parse(parts[1]) >= max)
				{
					skill.Add(parts[0]);
				}
			}
			// When no skill passes, the result is an empty string, not null.
			return String.Join(",", skill.ToArray());
		}

		/// <summary>
		/// Gets the next contacts.
		/// </summary>
		/// <param name="count">The count.</param>
		/// <param name="media">The media.</param>
		/// <param name="activity">The activity.</param>
		/// <param name="skills">The skills.</param>
		/// <returns></returns>
		public ContactInformation[] GetNextContacts(int count, MediaType media, String activity, String skills)
		{
			// Throttles fetching after repeated empty results. A negative
			// m_MaxConsecutiveEndDetection selects time mode and a positive one selects call-count
			// mode; at 0 the throttle is off. These early returns leave
			// m_ConsecutiveEndDetectionsGeneral unchanged.
			if (m_MaxConsecutiveEndDetection < 0 && m_ConsecutiveEndDetectionsGeneral > 0)
			{
				// Time mode: after one empty fetch, calls before m_SkipGeneralUntil return an
				// empty array. m_MaxSkipCount is read here as milliseconds.
				if (DateTime.Now < m_SkipGeneralUntil)
					return new ContactInformation[0];

				// Once the window has passed, a new window starts and this call queries. While
				// results stay empty, the database is queried at most once per window.
				m_SkipGeneralUntil = DateTime.Now.AddMilliseconds(m_MaxSkipCount);
			}
			else if (m_MaxConsecutiveEndDetection > 0 && m_ConsecutiveEndDetectionsGeneral >= m_MaxConsecutiveEndDetection)
			{
				// Count mode: with m_MaxConsecutiveEndDetection 3 and m_MaxSkipCount 2, after
				// three empty fetches the next two calls return empty and the third one queries.
				if (m_SkipGeneralCount < m_MaxSkipCount)
				{
					m_SkipGeneralCount++;
					return new ContactInformation[0];
				}
			}
			// Every call that goes on to query resets the skip count. Count mode therefore skips
			// m_MaxSkipCount calls again after each further empty result.
			m_SkipGeneralCount = 0;

			IDataReader reader;
			ContactDestinationField field;
			// The array always has count slots, and slots with no row stay null, so callers must
			// check each entry. A negative count throws here, outside the try, and the exception
			// reaches the caller.
			ContactInformation[] info = new ContactInformation[count];
			SortedList<int, ContactDestination> destinations = new SortedList<int, ContactDestination>();
			ContactDestination destination = null;
			// The retrieval and lock commands and their connections are shared fields, so the
			// whole read-then-lock sequence runs under one lock.
			lock (this)
			{
				ContactDestination target = null;
				try
				{
					OpenConnection(m_RetrievalCommand);
					// Skills are filtered through CleanupUsingLevels before the subclass binds
					// them, so the query only sees skills at the top level.
					PrepareRetrieval(count, media, activity, CleanupUsingLevels(skills));

					// SingleResult asks the provider for only the first result set, which is the
					// only one this loop reads.
					reader = m_RetrievalCommand.ExecuteReader(CommandBehavior.SingleResult);

					String fieldName;
					int cnt = 0;
					// Reading stops at count rows even when the query returns more, so info is
					// never indexed past its end.
					while (reader.Read() && cnt < count)
					{
						// The destination map and the target are rebuilt for each row so that no
						// values carry over from the previous contact.
						destinations = new SortedList<int, ContactDestination>();
						target = new ContactDestination();
						// The target media defaults to VOICE unless a TargetMedia column overrides
						// it.
						target.Media = MediaType.VOICE;
						info[cnt] = new ContactInformation();
						info[cnt].ActivityId = activity;
						// addedFields records which CD columns have already been offered to
						// AddOtherSetting for this row, so each stripped name is added at most
						// once.
						List<string> addedFields = new List<String>();
						List<string> addedSkills = new List<String>();
						for (int index = 0; index < reader.FieldCount; index++)
						{
							try
							{
								fieldName = reader.GetName(index);
								// The alias check runs before the prefix checks, so an alias
								// column is treated as a skill list whatever its name begins with.
								int skillIndex = m_SkillRelatedFieldsAliases.IndexOf(fieldName);
								if (skillIndex > -1)
								{
									// Empty pieces are removed. Example: with the value
									// "Sales,,Support" and level "5", the entries "Sales 5" and
									// "Support 5" are added.
									foreach (string s in reader.GetValue(index).ToString().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries))
									{
										addedSkills.Add(s + " " + m_SkillLevels[skillIndex]);
									}
								}
								else if (fieldName.StartsWith("CD"))
								{
									// After "CD" is stripped, the rest is compared with the
									// configured field names.
									fieldName = fieldName.Substring(2);
									// A column that matches the contact id, customer id or
									// description name fills that property and never reaches the
									// destination map.
									if (fieldName.CompareTo(m_FieldContactId) == 0)
									{
										info[cnt].ContactId = reader.GetValue(index).ToString();
									}
									else if (fieldName.CompareTo(m_FieldCustomerId) == 0)
									{
										info[cnt].CustomerId = reader.GetValue(index).ToString();
									}
									else if (fieldName.CompareTo(m_FieldDescription) == 0)
									{
										info[cnt].Description = reader.GetValue(index).ToString();
									}
									else
									{
										// TryGetValue sets field to null when the name is unknown,
										// so unknown CD columns only reach the other-settings step
										// below.
										m_DestinationFields.TryGetValue(fieldName, out field);
										if (field != null)
										{
											// TryGetValue resets destination to null on a miss, so
											// a new ContactDestination is created the first time
											// each Sequence appears in a row.
											destinations.TryGetValue(field.Sequence, out destination);

											if (destination == null)
											{
												destination = new ContactDestination();
												InitializeDestination(destination, field.Sequence);

												// The SortedList keeps destinations keyed by
												// Sequence. If columns for Sequence 2 come before
												// those for Sequence 1, AddDestination still
												// receives 1 first.
												destinations.Add(field.Sequence, destination);
											}
											// Meanings not listed in this switch leave the
											// destination unchanged.
											switch (field.Meaning)
											{
												case DestinationFieldMeaning.Destination:
													destination.Destination = reader.GetValue(index).ToString();
													break;
												case DestinationFieldMeaning.DestinationType:
													destination.SetType(reader.GetValue(index));
													break;
												case DestinationFieldMeaning.DestinationCost:
													destination.SetCost(reader.GetValue(index));
													break;
												case DestinationFieldMeaning.DestinationRole:
													destination.SetRole(reader.GetValue(index));
													break;
												case DestinationFieldMeaning.DestinationMedia:
													destination.SetMedia(reader.GetValue(index));
													break;
											}
										}
									}
									// This step runs for every CD column, including the contact
									// id, customer id and description columns and the destination
									// columns.
									if (!addedFields.Contains(fieldName))
									{
										int otherMeaning = -1;

										// TryGetValue overwrites the -1 with 0 when the name is
										// missing, so only names mapped to a positive meaning are
										// stored.
										m_OtherMeaningFulFields.TryGetValue(fieldName, out otherMeaning);

										if (otherMeaning > 0)
											info[cnt].AddOtherSetting(otherMeaning, reader.GetValue(index));

										addedFields.Add(fieldName);
									}
								}
								else
								{
									// Every other column loses its first two characters whatever
									// they are, so the query must give these columns a
									// two-character prefix. A name shorter than two characters
									// throws, which the catch below logs.
									fieldName = fieldName.Substring(2);
									if (fieldName.CompareTo("State") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											// IsCallback is true only when the state equals
											// ContactState.CALLBACK, and a NULL state leaves it
											// unset.
											info[cnt].IsCallback = reader.GetInt32(index) == (int)ContactState.CALLBACK;
										}
									}
									else if (fieldName.CompareTo("ExpectedProfit") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].ExpectedProfit = Convert.ToInt32(reader.GetValue(index));
										}
									}
									else if (fieldName.CompareTo("LastDialStatusCount") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].ConsecutiveEndReasonCount = Convert.ToInt32(reader.GetValue(index));
										}
									}
									else if (fieldName.CompareTo("LastDialStatus") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											// The integer is cast without a range check, so a
											// value outside the enum is kept as it is.
											info[cnt].LastEndReason = (DialDisconnectionReason)Convert.ToInt32(reader.GetValue(index));
										}
									}
									else if (fieldName.CompareTo("TotalDialed") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].TotalDialed = Convert.ToInt32(reader.GetValue(index));
										}
									}
									else if (fieldName.CompareTo("ImportTag") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].ImportTag = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("AreaId") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].AreaId = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("UUI") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].UUI = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("ImportSequence") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].ImportSequence = Convert.ToInt32(reader.GetValue(index));
										}
									}
									else if (fieldName.CompareTo("TargetDestination") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											target.Destination = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("TargetMedia") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											target.Media = (MediaType)reader.GetInt32(index);
										}
									}
									else if (fieldName.CompareTo(m_FieldContactId) == 0)
									{
										// The contact id can also arrive through this unprefixed
										// path, and the column read last wins. GetString throws on
										// a non-string column, and that error is logged per
										// column.
										if (!reader.IsDBNull(index))
										{
											info[cnt].ContactId = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("DialEndDate") == 0)
									{
										// A non-null value that GetDateTime cannot read is
										// ignored, which leaves MaxExecutionTime at its default.
										if (!reader.IsDBNull(index))
										{
											try
											{
												info[cnt].MaxExecutionTime = reader.GetDateTime(index);
											}
											catch (Exception) { }
										}
										else
										{
											// A NULL end date means no deadline, which is
											// represented as DateTime.MaxValue.
											info[cnt].MaxExecutionTime = DateTime.MaxValue;
										}
									}
									else if (fieldName.CompareTo("Voicemail") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].Voicemail = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("VoicemailResource") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].VoicemailResource = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("LastOriginator") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].LastOriginator = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("LastDialedDestination") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].LastDestination = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("OriginatorStrategy") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].OriginatorStrategy = reader.GetInt32(index);
										}
									}
									else if (fieldName.CompareTo("DestinationStrategy") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].DestinationStrategy = reader.GetInt32(index);
										}
									}
									else if (fieldName.CompareTo("DialHistory") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].DialHistory = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("DialStartDate") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].DialStartDate = reader.GetDateTime(index);
										}
									}
									else if (fieldName.CompareTo("RestrictedDialStartDate") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].RestrictedDialStartDate = reader.GetDateTime(index);
										}
									}
									else if (fieldName.CompareTo("DialingModeOverride") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].DialingModeOverride = reader.GetInt32(index);
										}
									}
								}
							}
							catch (Exception exp)
							{
								// A failure is caught per column, so a bad value is logged and
								// skipped while the rest of the row and the row itself are kept.
								Monitoring.Log(
									String.Format(
										"While executing {0}: {1}",
										m_RetrievalCommand.CommandText,
										exp),
									m_ContextTrace,
									MonitoringLevel.ERROR);
							}
						}
						// Skill entries are joined with single spaces. Example: "Sales 5" and
						// "Support 5" become "Sales 5 Support 5".
						if (addedSkills.Count > 0)
						{
							info[cnt].Skills = String.Join(" ", addedSkills.ToArray());
						}
						// The target is attached only when it has a destination, so a TargetMedia
						// column on its own has no effect.
						if (!String.IsNullOrEmpty(target.Destination))
						{
							info[cnt].TargetDestination = target;
						}

						// Destinations are added in ascending Sequence order, as the SortedList
						// gives them.
						foreach (ContactDestination dest in destinations.Values)
						{
							info[cnt].AddDestination(dest);
						}

						// LastProfit is overwritten on every row, so afterwards it holds the
						// expected profit of the last row read.
						LastProfit = info[cnt].ExpectedProfit;
						cnt++;
					}

					// The reader is closed before the lock command runs.
					reader.Close();
					// Ids are collected in row order from the filled slots only.
					List<string> ids = new List<string>();
					for (int i = 0; i < info.Length; i++)
					{
						if (info[i] != null)
						{
							ids.Add(info[i].ContactId);
						}
					}

					// When no rows were read, no lock command is sent and the array of nulls is
					// returned.
					if (ids.Count > 0)
					{
						//We need to set them as locked now
						OpenConnection(m_LockCommand);
						PrepareLock(ids.ToArray());
						// -1 is the value kept when ExecuteNonQuery throws, and it can never equal
						// a non-zero id count, so a failed lock always cancels the batch.
						int batchRes = -1;
						try
						{
							batchRes = m_LockCommand.ExecuteNonQuery();
						}
						catch (Exception exp)
						{
							Monitoring.Log(
							String.Format(
								"While executing {0}: {1}",
								m_LockCommand.CommandText,
								exp),
							m_ContextTrace,
							MonitoringLevel.ERROR);
						}
						// The batch is all-or-nothing. If five ids are sent and only four rows are
						// updated, for example because another process locked one first, all five
						// slots are nulled.
						if (batchRes != ids.Count)
						{
							Monitoring.Log(
								String.Format("Cancelling batch because lock request affected {0} records (instead of {1})",
													batchRes,
													ids.Count),
								m_ContextTrace,
								MonitoringLevel.WARNING);

							for (int i = 0; i < info.Length; i++)
							{
								info[i] = null;
							}
						}
					}
				}
				catch (Exception exp)
				{
					// Any failure while opening, preparing, executing or reading lands here, and
					// the whole batch is dropped.
					Monitoring.Log(
						String.Format(
							"While executing {0}: {1}",
							m_RetrievalCommand.CommandText,
							exp),
						m_ContextTrace,
						MonitoringLevel.ERROR);
					for (int i = 0; i < info.Length; i++)
					{
						info[i] = null;
					}
				}
				finally
				{
					try
					{
						// Both connections are closed, each in its own try. The lock connection is
						// closed even when it was never opened in this call.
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
			// The cap stops the counter from wrapping to a negative value after many empty
			// fetches.
			if (m_ConsecutiveEndDetectionsGeneral < Int32.MaxValue)
				m_ConsecutiveEndDetectionsGeneral++;

			// Any returned contact resets the counter to 0, so only consecutive empty fetches
			// build up toward the throttle.
			for (int i = 0; i < info.Length; i++)
			{
				if (info[i] != null)
					m_ConsecutiveEndDetectionsGeneral = 0;
			}

			return info;
		}
		
		/// <summary>
		/// The implementation must bind count, media, activity and the filtered skills into
		/// m_RetrievalCommand. The column names it returns must follow the alias, "CD" and
		/// two-character-prefix conventions parsed above.
		/// </summary>
		protected abstract void PrepareRetrieval(int count, MediaType media, String currentActivity, String skills);

		/// <summary>
		/// Gets the next progressive contacts.
		/// </summary>
		/// <param name="count">The count.</param>
		/// <param name="media">The media.</param>
		/// <param name="activity">The activity.</param>
		/// <param name="skills">The skills.</param>
		/// <returns></returns>
		public ContactInformation[] GetNextProgressiveContacts(int count, MediaType media, String activity, string skills)
		{
			// The throttle works as in GetNextContacts but with its own counter, deadline and skip
			// count, so empty progressive fetches do not hold back general fetches. Rows are
			// parsed the same way, except that ActivityId is not set and CD columns are not passed
			// to AddOtherSetting.
			if (m_MaxConsecutiveEndDetection < 0 && m_ConsecutiveEndDetectionsProgressive > 0)
			{
				if (DateTime.Now < m_SkipProgressiveContactsUntil)
					return new ContactInformation[0];

				m_SkipProgressiveContactsUntil = DateTime.Now.AddMilliseconds(m_MaxSkipCount);
			}
			else if (m_MaxConsecutiveEndDetection > 0 && m_ConsecutiveEndDetectionsProgressive >= m_MaxConsecutiveEndDetection)
			{
				if (m_SkipProgressiveContactsCount < m_MaxSkipCount)
				{
					m_SkipProgressiveContactsCount++;
					return new ContactInformation[0];
				}
			}
			// Resets only the progressive skip count.
			m_SkipProgressiveContactsCount = 0;

			IDataReader reader;
			ContactDestinationField field;
			ContactInformation[] info = new ContactInformation[count];
			SortedList<int, ContactDestination> destinations = new SortedList<int, ContactDestination>();
			ContactDestination destination = null;
			lock (this)
			{
				ContactDestination target = null;
				try
				{
					OpenConnection(m_RetrievalProgressiveCommand);
					// Skills pass through the same level filter before
					// m_RetrievalProgressiveCommand is prepared.
					PrepareProgressiveRetrieval(count, media, activity, CleanupUsingLevels(skills));

					reader = m_RetrievalProgressiveCommand.ExecuteReader(CommandBehavior.SingleResult);
					String fieldName;
					int cnt = 0;
					// Count caps the rows read, as in GetNextContacts.
					while (reader.Read() && cnt < count)
					{
						target = new ContactDestination();
						target.Media = MediaType.VOICE;
						destinations = new SortedList<int, ContactDestination>();
						info[cnt] = new ContactInformation();
						List<string> addedSkills = new List<String>();
						for (int index = 0; index < reader.FieldCount; index++)
						{
							try
							{
								fieldName = reader.GetName(index);
								// Skill alias columns take precedence over the prefix rules here
								// as well.
								int skillIndex = m_SkillRelatedFieldsAliases.IndexOf(fieldName);
								if (skillIndex > -1)
								{
									foreach (string s in reader.GetValue(index).ToString().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries))
									{
										addedSkills.Add(s + " " + m_SkillLevels[skillIndex]);
									}
								}
								else if (fieldName.StartsWith("CD"))
								{
									fieldName = fieldName.Substring(2);
									if (fieldName.CompareTo(m_FieldContactId) == 0)
									{
										info[cnt].ContactId = reader.GetValue(index).ToString();
									}
									else if (fieldName.CompareTo(m_FieldCustomerId) == 0)
									{
										info[cnt].CustomerId = reader.GetValue(index).ToString();
									}
									else if (fieldName.CompareTo(m_FieldDescription) == 0)
									{
										info[cnt].Description = reader.GetValue(index).ToString();
									}
									else
									{
										// CD columns that are not configured destination fields
										// are ignored in this method.
										m_DestinationFields.TryGetValue(fieldName, out field);
										if (field != null)
										{
											destinations.TryGetValue(field.Sequence, out destination);

											if (destination == null)
											{
												destination = new ContactDestination();
												InitializeDestination(destination, field.Sequence);

												destinations.Add(field.Sequence, destination);
											}
											switch (field.Meaning)
											{
												case DestinationFieldMeaning.Destination:
													destination.Destination = reader.GetValue(index).ToString();
													break;
												case DestinationFieldMeaning.DestinationType:
													destination.SetType(reader.GetValue(index));
													break;
												case DestinationFieldMeaning.DestinationCost:
													destination.SetCost(reader.GetValue(index));
													break;
												case DestinationFieldMeaning.DestinationRole:
													destination.SetRole(reader.GetValue(index));
													break;
												case DestinationFieldMeaning.DestinationMedia:
													destination.SetMedia(reader.GetValue(index));
													break;
											}
										}
									}
								}
								else
								{
									// The two-character strip applies to all remaining columns, so
									// the same aliasing rules hold for the progressive query.
									fieldName = fieldName.Substring(2);
									if (fieldName.CompareTo("State") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].IsCallback = reader.GetInt32(index) == (int)ContactState.CALLBACK;
										}
									}
									else if (fieldName.CompareTo("ExpectedProfit") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].ExpectedProfit = Convert.ToInt32(reader.GetValue(index));
										}
									}
									else if (fieldName.CompareTo("LastDialStatusCount") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].ConsecutiveEndReasonCount = Convert.ToInt32(reader.GetValue(index));
										}
									}
									else if (fieldName.CompareTo("LastDialStatus") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].LastEndReason = (DialDisconnectionReason)Convert.ToInt32(reader.GetValue(index));
										}
									}
									else if (fieldName.CompareTo("TotalDialed") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].TotalDialed = Convert.ToInt32(reader.GetValue(index));
										}
									}
									else if (fieldName.CompareTo("ImportTag") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].ImportTag = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("AreaId") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].AreaId = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("UUI") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].UUI = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("ImportSequence") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].ImportSequence = Convert.ToInt32(reader.GetValue(index));
										}
									}
									else if (fieldName.CompareTo("TargetDestination") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											target.Destination = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo(m_FieldContactId) == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].ContactId = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("TargetMedia") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											target.Media = (MediaType)reader.GetInt32(index);
										}
									}
									else if (fieldName.CompareTo("DialEndDate") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											try
											{
												info[cnt].MaxExecutionTime = reader.GetDateTime(index);
											}
											catch (Exception) { }
										}
										else
										{
											info[cnt].MaxExecutionTime = DateTime.MaxValue;
										}
									}
									else if (fieldName.CompareTo("Voicemail") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].Voicemail = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("VoicemailResource") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].VoicemailResource = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("LastOriginator") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].LastOriginator = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("LastDialedDestination") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].LastDestination = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("OriginatorStrategy") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].OriginatorStrategy = reader.GetInt32(index);
										}
									}
									else if (fieldName.CompareTo("DestinationStrategy") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].DestinationStrategy = reader.GetInt32(index);
										}
									}
									else if (fieldName.CompareTo("DialHistory") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].DialHistory = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("DialStartDate") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].DialStartDate = reader.GetDateTime(index);
										}
									}
									else if (fieldName.CompareTo("RestrictedDialStartDate") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].RestrictedDialStartDate = reader.GetDateTime(index);
										}
									}
									else if (fieldName.CompareTo("DialingModeOverride") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].DialingModeOverride = reader.GetInt32(index);
										}
									}
								}
							}
							catch (Exception exp)
							{
								Monitoring.Log(
									String.Format(
										"While executing {0}: {1}",
										m_RetrievalCommand.CommandText,
										exp),
									m_ContextTrace,
									MonitoringLevel.ERROR);
							}
						}
						if (addedSkills.Count > 0)
						{
							info[cnt].Skills = String.Join(" ", addedSkills.ToArray());
						}
						// The target is attached only when TargetDestination produced a non-empty
						// value.
						if (!String.IsNullOrEmpty(target.Destination))
						{
							info[cnt].TargetDestination = target;
						}

						foreach (ContactDestination dest in destinations.Values)
						{
							info[cnt].AddDestination(dest);
						}

						// Progressive fetches also overwrite LastProfit, so it reflects whichever
						// fetch read a row most recently.
						LastProfit = info[cnt].ExpectedProfit;
						cnt++;
					}

					reader.Close();
					List<string> ids = new List<string>();
					for (int i = 0; i < info.Length; i++)
					{
						if (info[i] != null)
						{
							ids.Add(info[i].ContactId);
						}
					}

					if (ids.Count > 0)
					{
						//We need to set them as locked now
						OpenConnection(m_LockCommand);
						PrepareLock(ids.ToArray());
						int batchRes = -1;
						try
						{
							batchRes = m_LockCommand.ExecuteNonQuery();
						}
						catch (Exception exp)
						{
							Monitoring.Log(
							String.Format(
								"While executing {0}: {1}",
								m_LockCommand.CommandText,
								exp),
							m_ContextTrace,
							MonitoringLevel.ERROR);
						}
						// The same all-or-nothing rule applies: any mismatch, including the -1
						// left by a failed lock, nulls every slot.
						if (batchRes != ids.Count)
						{
							Monitoring.Log(
								String.Format("Cancelling batch because lock request affected {0} records (instead of {1})",
													batchRes,
													ids.Count),
								m_ContextTrace,
								MonitoringLevel.WARNING);
							for (int i = 0; i < info.Length; i++)
							{
								info[i] = null;
							}
						}
					}
				}
				catch (Exception exp)
				{
					Monitoring.Log(
						String.Format(
							"While executing {0}: {1}",
							m_RetrievalCommand.CommandText,
							exp),
						m_ContextTrace,
						MonitoringLevel.ERROR);
					for (int i = 0; i < info.Length; i++)
					{
						info[i] = null;
					}
				}
				finally
				{
					try
					{
						// The progressive command's connection is closed here, together with the
						// shared lock connection.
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

			// This counter feeds only the progressive throttle at the top of the method.
			if (m_ConsecutiveEndDetectionsProgressive < Int32.MaxValue)
				m_ConsecutiveEndDetectionsProgressive++;

			for (int i = 0; i < info.Length; i++)
			{
				if (info[i] != null)
					m_ConsecutiveEndDetectionsProgressive = 0;
			}

			return info;
		}

		protected abstract void PrepareProgressiveRetrieval(int count, MediaType media, String currentActivity, String skills);

		/// <summary>
		/// Gets the non targeted callbacks.
		/// </summary>
		/// <param name="count">The count.</param>
		/// <param name="media">The media.</param>
		/// <param name="activity">The activity.</param>
		/// <param name="skills">The skills.</param>
		/// <returns></returns>
		public ContactInformation[] GetNonTargetedCallbacks(int count, MediaType media, String activity, bool needDialingModeOverride, string skills)
		{
			// The callback fetch keeps its own throttle state as well, so its empty results are
			// counted separately from the other two kinds.
			if (m_MaxConsecutiveEndDetection < 0 && m_ConsecutiveEndDetectionsCallbacks > 0)
			{
				if (DateTime.Now < m_SkipCallbacksContactsUntil)
					return new ContactInformation[0];

				m_SkipCallbacksContactsUntil = DateTime.Now.AddMilliseconds(m_MaxSkipCount);
			}
			else if (m_MaxConsecutiveEndDetection > 0 && m_ConsecutiveEndDetectionsCallbacks >= m_MaxConsecutiveEndDetection)
			{
				if (m_SkipCallbacksCount < m_MaxSkipCount)
				{
					m_SkipCallbacksCount++;
					return new ContactInformation[0];
				}
			}
			// Resets only the callback skip count.
			m_SkipCallbacksCount = 0;

			IDataReader reader;
			ContactDestinationField field;
			ContactInformation[] info = new ContactInformation[count];
			SortedList<int, ContactDestination> destinations = new SortedList<int, ContactDestination>();
			ContactDestination destination = null;
			lock (this)
			{
				ContactDestination target = null;
				try
				{
					OpenConnection(m_RetrievalNonTargetedCallbacksCommand);
					// needDialingModeOverride is only passed through to the subclass, which
					// decides how it shapes the query. Skills are filtered first as in the other
					// fetches.
					PrepareNonTargetedCallbacks(count, media, activity, needDialingModeOverride, CleanupUsingLevels(skills));

					reader = m_RetrievalNonTargetedCallbacksCommand.ExecuteReader(CommandBehavior.SingleResult);
					String fieldName;
					int cnt = 0;
					while (reader.Read() && cnt < count)
					{
						target = new ContactDestination();
						target.Media = MediaType.VOICE;
						destinations = new SortedList<int, ContactDestination>();
						info[cnt] = new ContactInformation();
						// Unlike the progressive fetch, this method offers CD columns to
						// AddOtherSetting, once per stripped name per row.
						List<string> addedFields = new List<String>();
						List<string> addedSkills = new List<String>();
						for (int index = 0; index < reader.FieldCount; index++)
						{
							try
							{
								fieldName = reader.GetName(index);
								int skillIndex = m_SkillRelatedFieldsAliases.IndexOf(fieldName);
								if (skillIndex > -1)
								{
									foreach (string s in reader.GetValue(index).ToString().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries))
									{
										addedSkills.Add(s + " " + m_SkillLevels[skillIndex]);
									}
								}
								else if (fieldName.StartsWith("CD"))
								{
									fieldName = fieldName.Substring(2);
									if (fieldName.CompareTo(m_FieldContactId) == 0)
									{
										info[cnt].ContactId = reader.GetValue(index).ToString();
									}
									else if (fieldName.CompareTo(m_FieldCustomerId) == 0)
									{
										info[cnt].CustomerId = reader.GetValue(index).ToString();
									}
									else if (fieldName.CompareTo(m_FieldDescription) == 0)
									{
										info[cnt].Description = reader.GetValue(index).ToString();
									}
									else
									{
										m_DestinationFields.TryGetValue(fieldName, out field);
										if (field != null)
										{
											destinations.TryGetValue(field.Sequence, out destination);

											if (destination == null)
											{
												destination = new ContactDestination();
												InitializeDestination(destination, field.Sequence);

												destinations.Add(field.Sequence, destination);
											}
											switch (field.Meaning)
											{
												case DestinationFieldMeaning.Destination:
													destination.Destination = reader.GetValue(index).ToString();
													break;
												case DestinationFieldMeaning.DestinationType:
													destination.SetType(reader.GetValue(index));
													break;
												case DestinationFieldMeaning.DestinationCost:
													destination.SetCost(reader.GetValue(index));
													break;
												case DestinationFieldMeaning.DestinationRole:
													destination.SetRole(reader.GetValue(index));
													break;
												case DestinationFieldMeaning.DestinationMedia:
													destination.SetMedia(reader.GetValue(index));
													break;
											}
										}
									}
									// The deduplication matches GetNextContacts: a repeated
									// stripped name is offered only once per row.
									if (!addedFields.Contains(fieldName))
									{
										int otherMeaning = -1;

										m_OtherMeaningFulFields.TryGetValue(fieldName, out otherMeaning);

										if (otherMeaning > 0)
											info[cnt].AddOtherSetting(otherMeaning, reader.GetValue(index));

										addedFields.Add(fieldName);
									}
								}
								else
								{
									fieldName = fieldName.Substring(2);
									if (fieldName.CompareTo("State") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].IsCallback = reader.GetInt32(index) == (int)ContactState.CALLBACK;
										}
									}
									else if (fieldName.CompareTo("ExpectedProfit") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].ExpectedProfit = Convert.ToInt32(reader.GetValue(index));
										}
									}
									else if (fieldName.CompareTo("LastDialStatusCount") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].ConsecutiveEndReasonCount = Convert.ToInt32(reader.GetValue(index));
										}
									}
									else if (fieldName.CompareTo("LastDialStatus") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].LastEndReason = (DialDisconnectionReason)Convert.ToInt32(reader.GetValue(index));
										}
									}
									else if (fieldName.CompareTo("TotalDialed") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].TotalDialed = Convert.ToInt32(reader.GetValue(index));
										}
									}
									else if (fieldName.CompareTo("ImportTag") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].ImportTag = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("AreaId") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].AreaId = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("UUI") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].UUI = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("ImportSequence") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].ImportSequence = Convert.ToInt32(reader.GetValue(index));
										}
									}
									else if (fieldName.CompareTo("TargetDestination") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											target.Destination = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo(m_FieldContactId) == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].ContactId = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("TargetMedia") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											target.Media = (MediaType)reader.GetInt32(index);
										}
									}
									else if (fieldName.CompareTo("DialEndDate") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											try
											{
												info[cnt].MaxExecutionTime = reader.GetDateTime(index);
											}
											catch (Exception) { }
										}
										else
										{
											info[cnt].MaxExecutionTime = DateTime.MaxValue;
										}
									}
									else if (fieldName.CompareTo("Voicemail") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].Voicemail = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("VoicemailResource") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].VoicemailResource = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("LastOriginator") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].LastOriginator = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("LastDialedDestination") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].LastDestination = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("OriginatorStrategy") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].OriginatorStrategy = reader.GetInt32(index);
										}
									}
									else if (fieldName.CompareTo("DestinationStrategy") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].DestinationStrategy = reader.GetInt32(index);
										}
									}
									else if (fieldName.CompareTo("DialHistory") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].DialHistory = reader.GetString(index);
										}
									}
									else if (fieldName.CompareTo("DialStartDate") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].DialStartDate = reader.GetDateTime(index);
										}
									}
									else if (fieldName.CompareTo("RestrictedDialStartDate") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].RestrictedDialStartDate = reader.GetDateTime(index);
										}
									}
									else if (fieldName.CompareTo("DialingModeOverride") == 0)
									{
										if (!reader.IsDBNull(index))
										{
											info[cnt].DialingModeOverride = reader.GetInt32(index);
										}
									}
								}
							}
							catch (Exception exp)
							{
								Monitoring.Log(
									String.Format(
										"While executing {0}: {1}",
										m_RetrievalCommand.CommandText,
										exp),
									m_ContextTrace,
									MonitoringLevel.ERROR);
							}
						}
						if (addedSkills.Count > 0)
						{
							info[cnt].Skills = String.Join(" ", addedSkills.ToArray());
						}
						if (!String.IsNullOrEmpty(target.Destination))
						{
							info[cnt].TargetDestination = target;
						}

						foreach (ContactDestination dest in destinations.Values)
						{
							info[cnt].AddDestination(dest);
						}

						LastProfit = info[cnt].ExpectedProfit;
						cnt++;
					}

					reader.Close();

					List<string> ids = new List<string>();
					for (int i = 0; i < info.Length; i++)
					{
						if (info[i] != null)
						{
							ids.Add(info[i].ContactId);
						}
					}

					// Fetched callbacks are locked, and the batch is cancelled if the lock affects a
					// different number of records. A lock error jumps to the outer catch, which
					// also cancels the batch.
					if (ids.Count > 0)
					{
						//We need to set them as locked now
						OpenConnection(m_LockCommand);
						PrepareLock(ids.ToArray());
						int batchRes = m_LockCommand.ExecuteNonQuery();
						if (batchRes != ids.Count)
						{
							Monitoring.Log(
								String.Format("Cancelling batch because lock request affected {0} records (instead of {1})",
													batchRes,
													ids.Count),
								m_ContextTrace,
								MonitoringLevel.WARNING);
							for (int i = 0; i < info.Length; i++)
							{
								info[i] = null;
							}
						}
					}
				}
				catch (Exception exp)
				{
					Monitoring.Log(
						String.Format(
							"While executing {0}: {1}",
							m_RetrievalCommand.CommandText,
							exp),
						m_ContextTrace,
						MonitoringLevel.ERROR);
					for (int i = 0; i < info.Length; i++)
					{
						info[i] = null;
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

			// This counter drives the callback throttle only, with the same cap and reset rules as
			// the general counter.
			if (m_ConsecutiveEndDetectionsCallbacks < Int32.MaxValue)
				m_ConsecutiveEndDetectionsCallbacks++;

			for (int i = 0; i < info.Length; i++)
			{
				if (info[i] != null)
					m_ConsecutiveEndDetectionsCallbacks = 0;
			}

			return info;
		}

		/// <summary>
		/// The implementation binds the arguments into m_RetrievalNonTargetedCallbacksCommand, and
		/// its result columns follow the same naming rules as the other retrieval queries.
		/// </summary>
		protected abstract void PrepareNonTargetedCallbacks(int count, MediaType media, String currentActivity, bool dialingModeOverrideNeeded, string skills);

		#endregion
	}
}
