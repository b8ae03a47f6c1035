/*
 * Reads and writes dialer contact rows through command objects inherited from the base data
 * sources. LockContacts opens the lock command's connection, lets PrepareLock fill it from the
 * ids, runs it and closes the connection. GetContactNoLock follows the same steps with the
 * retrieval-by-id command, then turns the single returned row into a ContactInformation by column
 * name. Both methods hold a lock on the data source instance for the whole
 * open-prepare-execute-close sequence, so concurrent callers cannot interleave parameter setup and
 * execution on the shared commands. Failures are logged through Monitoring rather than thrown to
 * the caller.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using ZalriRex.ApplicationServer;
using ZalriRex.Dialer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.Dialer
{

	/// <summary>
	/// Adds a contact-locking operation on top of BaseDBContactsDataSource8, working through the
	/// inherited m_LockCommand and OpenConnection.
	/// </summary>
	public abstract class BaseDBContactsDataSource9 : BaseDBContactsDataSource8, IContactsDataSource12
	{
        /// <summary>
        /// Runs the lock command once for the whole array of ids; how the ids are bound is left to
        /// PrepareLock. Nothing is returned, so a failed lock shows only in the log, not to the
        /// caller.
        /// </summary>
        public void LockContacts(string[] ids)
        {
            // Locking on the instance keeps another thread from re-preparing m_LockCommand between
            // PrepareLock and ExecuteNonQuery. GetContactNoLock takes the same lock, so the two
            // never run at once on one instance.
            lock (this)
            {
                try
                {
                    // The connection must be open before the command is prepared and run; the
                    // finally block below closes it again on both success and failure.
                    OpenConnection(m_LockCommand);
                    PrepareLock(ids);
                    m_LockCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    // The exception is logged with the command text and swallowed, so callers
                    // carry on exactly as when the lock succeeded.
                    Monitoring.Log(String.Format("While executing {0}: {1}", m_LockCommand.CommandText, e), m_ContextTrace, MonitoringLevel.Error);
                }
                finally
                {
                    // Close is wrapped on its own so an error while closing cannot escape the
                    // finally block and out of the method.
                    try
                    {
                        m_LockCommand.Connection.Close();
                    }
                    catch { }
                }
            }
        }
    }

	/// <summary>
	/// Adds reading one contact by id into a ContactInformation, with its destinations, target
	/// destination and dialing state, on top of the locking class.
	/// </summary>
	public abstract class BaseDBContactsDataSource10 : BaseDBContactsDataSource9, IContactsDataSource13
	{
        /// <summary>
        /// Returns null when the query yields no row or when an error occurs before the row is
        /// read. An error in a single column is logged and that column skipped, and a later error
        /// keeps what was already built, so the result can be partly filled. Only the first row is
        /// used.
        /// </summary>
        public ContactInformation GetContactNoLock(string contactId)
        {
            IDataReader reader = null;
            ContactDestinationField destinationField = null;
            ContactInformation contactInformation = null;
            // Destinations are collected by their Sequence number. The SortedList keeps them in
            // ascending sequence order, and that is the order in which they are later passed to
            // AddDestination, whatever the column order in the row.
            SortedList<int, ContactDestination> destinations = new SortedList<int, ContactDestination>();
            ContactDestination destination = null;
            ContactDestination targetDestination = null;
            
            // Same instance lock as LockContacts, which stops another thread from re-preparing the
            // shared m_RetrievalByIdCommand during the read.
            lock (this)
            {
                try
                {
                    OpenConnection(m_RetrievalByIdCommand);
                    PrepareRetrievalById(contactId);
                    // SingleResult asks the provider for only the first result set.
                    reader = m_RetrievalByIdCommand.ExecuteReader(CommandBehavior.SingleResult);                    
                    // No row means the contact was not found; contactInformation stays null and is
                    // returned as such.
                    if (reader.Read())
                    {
                        // The target destination starts with Custom1 media, so a TargetDestination
                        // column without a TargetMedia column still has a media value. It is
                        // attached only if a destination string is read.
                        targetDestination = new ContactDestination();
                        targetDestination.Media = MediaType.Custom1;
                        contactInformation = new ContactInformation();
                        string fieldName;
                        // Remembers the CD field names already checked against
                        // m_OtherMeaningFulFields. A name that appears in more than one column
                        // therefore adds its other setting only once, from the first such column.
                        List<string> namedFields = new List<string>();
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
                                        contactInformation.ContactId = reader.GetValue(i).ToString();
                                    }
                                    else if (fieldName.CompareTo(m_FieldCustomerId) == 0)
                                    {
                                        contactInformation.CustomerId = reader.GetValue(i).ToString();
                                    }
                                    else if (fieldName.CompareTo(m_FieldDescription) == 0)
                                    {
                                        contactInformation.Description = reader.GetValue(i).ToString();
                                    }
                                    else
                                    {
                                        // TryGetValue sets destinationField to null when the name
                                        // is not a destination field, so a value left over from an
                                        // earlier column is not reused.
                                        m_DestinationFields.TryGetValue(fieldName, out destinationField);
                                        if (destinationField != null)
                                        {
                                            // A missing sequence also resets destination to null,
                                            // so a new ContactDestination is created and
                                            // registered the first time any column of that
                                            // sequence is seen. For example, two columns mapped to
                                            // Sequence 1 and one mapped to Sequence 2 give two
                                            // destinations, the first filled from both of its
                                            // columns.
                                            destinations.TryGetValue(destinationField.Sequence, out destination);
                                            if (destination == null)
                                            {
                                                destination = new ContactDestination();
                                                InitializeDestination(destination, destinationField.Sequence);
                                                destinations.Add(destinationField.Sequence, destination);
                                            }

                                            // Each column sets one attribute of its destination. A
                                            // Meaning outside the five listed sets nothing, but
                                            // the destination created above is still added.
                                            switch (destinationField.Meaning)
                                            {
                                                case DestinationFieldMeaning.Destination:
                                                    destination.Destination = reader.GetValue(i).ToString();
                                                    break;
                                                case DestinationFieldMeaning.DestinationType:
                                                    destination.SetType(reader.GetValue(i));
                                                    break;
                                                case DestinationFieldMeaning.DestinationCost:
                                                    destination.SetCost(reader.GetValue(i));
                                                    break;
                                                case DestinationFieldMeaning.DestinationRole:
                                                    destination.SetRole(reader.GetValue(i));
                                                    break;
                                                case DestinationFieldMeaning.DestinationMedia:
                                                    destination.SetMedia(reader.GetValue(i));
                                                    break;
                                            }
                                            
                                        }
                                    }
                                    // This check runs for every CD column, including the contact
                                    // id, customer id, description and destination columns, so any
                                    // of them can also become an other setting if it is listed in
                                    // m_OtherMeaningFulFields.
                                    if (!namedFields.Contains(fieldName))
                                    {
                                        int meaning = -1;
                                        // On a miss, TryGetValue writes 0 over the initial -1.
                                        // Only positive meanings are kept, so map entries of 0 or
                                        // below are never added.
                                        m_OtherMeaningFulFields.TryGetValue(fieldName, out meaning);
                                        if (meaning > 0)
                                        {//Aggiungo le informazioni della chiamata alle altre impostazioni
                                            contactInformation.AddOtherSetting(meaning, reader.GetValue(i));
                                        }

                                        namedFields.Add(fieldName);
                                    }
                                        
                                }
                                else
                                {
                                    // Every other column also loses its first two characters
                                    // before being matched against the fixed names below. A column
                                    // name shorter than two characters throws here, and that throw
                                    // is caught and logged for this column only.
                                    fieldName = fieldName.Substring(2);
                                    if (fieldName.CompareTo("State") == 0)
                                    {
                                        // A null state leaves IsCallback at the value
                                        // ContactInformation starts with; only the exact value 15
                                        // counts as a callback.
                                        if (!reader.IsDBNull(i))
                                            contactInformation.IsCallback = reader.GetInt32(i) == 15; //(int)ContactState.Callback
                                    }
                                    else if (fieldName.CompareTo("ExpectedProfit") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            contactInformation.ExpectedProfit = Convert.ToInt32(reader.GetValue(i));
                                    }
                                    else if (fieldName.CompareTo("TargetDestination") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            targetDestination.Destination = reader.GetString(i);
                                    }
                                    else if (fieldName.CompareTo("TargetMedia") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            targetDestination.Media = (MediaType)reader.GetInt32(i);
                                    }
                                    else if (fieldName.CompareTo("TargetHandler") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            contactInformation.TargetHandler = reader.GetString(i);
                                    }
                                    else if (fieldName.CompareTo("LastDialStatusCount") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            contactInformation.ConsecutiveEndReasonCount = reader.GetInt32(i);
                                    }
                                    else if (fieldName.CompareTo("LastDialStatus") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            contactInformation.LastEndReason = (DialDisconnectionReason)reader.GetInt32(i);
                                    }
                                    else if (fieldName.CompareTo("TotalDialed") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            contactInformation.TotalDialed = reader.GetInt32(i);
                                    }
                                    else if (fieldName.CompareTo("ImportTag") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            contactInformation.ImportTag = reader.GetString(i);
                                    }
                                    else if (fieldName.CompareTo("AreaId") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            contactInformation.AreaId = reader.GetString(i);
                                    }
                                    else if (fieldName.CompareTo("UUI") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            contactInformation.UUI = reader.GetString(i);
                                    }
                                    else if (fieldName.CompareTo("ImportSequence") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            contactInformation.ImportSequence = reader.GetInt32(i);
                                    }
                                    else if (fieldName.CompareTo(m_FieldContactId) == 0)
                                    {
                                        // The contact id can come from a CD column or from this
                                        // one; whichever column comes later in the row overwrites
                                        // the other. Here a non-null value is read with GetString.
                                        if (!reader.IsDBNull(i))
                                            contactInformation.ContactId = reader.GetString(i);
                                    }
                                    else if (fieldName.CompareTo("DialEndDate") == 0)
                                    {
                                        // A null end date means no limit and becomes
                                        // DateTime.MaxValue. A value GetDateTime cannot return
                                        // leaves MaxExecutionTime unchanged.
                                        if (!reader.IsDBNull(i))
                                        {
                                            try
                                            {
                                                contactInformation.MaxExecutionTime = reader.GetDateTime(i);
                                            }
                                            catch
                                            {
                                                ;//DateTime is out of range (0001-9999)
                                            }
                                        }
                                        else
                                        {
                                            contactInformation.MaxExecutionTime = DateTime.MaxValue;
                                        }
                                    }
                                    else if (fieldName.CompareTo("Voicemail") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            contactInformation.Voicemail = reader.GetString(i);
                                    }
                                    else if (fieldName.CompareTo("VoicemailResource") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            contactInformation.VoicemailResource = reader.GetString(i);
                                    }
                                    else if (fieldName.CompareTo("LastOriginator") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            contactInformation.LastOriginator = reader.GetString(i);
                                    }
                                    else if (fieldName.CompareTo("LastDialedDestination") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            contactInformation.LastDestination = reader.GetString(i);
                                    }
                                    else if (fieldName.CompareTo("OriginatorStrategy") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            contactInformation.OriginatorStrategy = reader.GetInt32(i);
                                    }
                                    else if (fieldName.CompareTo("DestinationStrategy") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            contactInformation.DestinationStrategy = reader.GetInt32(i);
                                    }
                                    else if (fieldName.CompareTo("DialHistory") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            contactInformation.DialHistory = reader.GetString(i);
                                    }
                                    else if (fieldName.CompareTo("DialStartDate") == 0)
                                    {
                                        // Unlike DialEndDate, a failing GetDateTime here is not
                                        // caught locally; the per-column handler logs it and
                                        // leaves DialStartDate unchanged.
                                        if (!reader.IsDBNull(i))
                                            contactInformation.DialStartDate = reader.GetDateTime(i);
                                    }
                                    else if (fieldName.CompareTo("RestrictedDialStartDate") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            contactInformation.RestrictedDialStartDate = reader.GetDateTime(i);
                                    }
                                    else if (fieldName.CompareTo("DialingModeOverride") == 0)
                                    {
                                        if (!reader.IsDBNull(i))
                                            contactInformation.DialingModeOverride = reader.GetInt32(i);
                                    }
                                    else
                                    {
                                        //Field with no meaning -> ignored.
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Logs the error and moves on to the next column, so one bad value
                                // does not lose the rest of the row.
                                Monitoring.Log(String.Format("While executing {0}: {1}", m_RetrievalByIdCommand.CommandText, e), m_ContextTrace, MonitoringLevel.Error);
                            }
                        }//for

                        // An empty or missing target destination string leaves TargetDestination
                        // unset and discards any TargetMedia that was read.
                        if (!String.IsNullOrEmpty(targetDestination.Destination))
                            contactInformation.TargetDestination = targetDestination;

                        // Destinations are added only after all columns are read, in ascending
                        // Sequence order from the sorted list.
                        foreach (ContactDestination dest in destinations.Values)
                        {
                            contactInformation.AddDestination(dest);
                        }

                        // LastProfit records the expected profit of the last contact found through
                        // this method. Without an ExpectedProfit column, it takes whatever value
                        // ContactInformation starts with.
                        LastProfit = contactInformation.ExpectedProfit;
                    }
                    reader.Close();
                }
                catch (Exception e)
                {
					// Any failure in opening, preparing, executing or reading is logged here;
					// contactInformation keeps whatever was built before the failure.
					Monitoring.Log(String.Format("While executing {0}: {1}", m_RetrievalByIdCommand.CommandText, e), m_ContextTrace, MonitoringLevel.Error);
                }
                finally
                {
                    try
                    {
                        // Closing in finally releases the connection whether or not the row was
                        // read; errors from Close are ignored.
                        m_RetrievalByIdCommand.Connection.Close();
                    }
                    catch {}
                }
            }

            // A new ContactInformation is created for each row found, and it is returned after the
            // lock is released.
            return contactInformation;  
        }
    }

    /// <summary>
    /// Names which attribute of a ContactDestination a configured CD column fills;
    /// m_DestinationFields pairs each such column name with one of these meanings and a Sequence.
    /// </summary>
    public enum DestinationFieldMeaning
    {
        /// <summary>
        /// The values are explicit, and Role is 2 while Cost is 3, the reverse of the order in
        /// which the switch above tests them. The switch matches by name, so that order does not
        /// matter there.
        /// </summary>
        Destination = 0,
        DestinationType = 1,
        DestinationRole = 2,
        DestinationCost = 3,
        DestinationMedia = 4
    }
}
