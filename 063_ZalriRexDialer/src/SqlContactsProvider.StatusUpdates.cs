/*
 * Prepares the SQL commands that update a contact's dialing state and read contacts back for
 * dialing, each time such a step is about to run. Each override clears the parameters of one of
 * the class's reused SqlCommand fields and binds the current call's values to it. Some overrides
 * also rebuild the command text. The retrieval and count builders start from a base request and a
 * suffix, and between them they insert a condition on the media's static and dynamic destination
 * fields. They also copy filter parameters from the shared m_filterParams list. The count builder
 * derives its queries from the retrieval text by cutting it at " from" and at "ORDER BY", so the
 * base request and suffix must contain both markers.
 */
using System;
using System.Data.SqlClient;
using System.Linq;

namespace ZalriRex.Dialer
{
    public partial class SqlContactsProvider : BaseDBContactsDataSource10
    {
        #region Parameter preparation, to be implemented by provider
        /// <summary>
        /// SQL implementation of PrepareSetRetryNotBefore
        /// </summary>
        /// <param name="internalId">contact identifier</param>
        /// <param name="state">state passed</param>
        /// <param name="dialStartDate">new dial start date</param>
        protected override void PrepareSetRetryNotBefore(
            string internalId,
            ZalriRex.ContactState state,
            DateTime dialStartDate,
            int dialingModeOverride,
            string activityChange,
            bool increaseDialed)
        {
            // The command object is reused across calls, so the previous call's parameters are
            // cleared first; without this they would remain alongside the new ones.
            m_SetRetryNotBeforeCommand.Parameters.Clear();
            SqlParameter toReturn = null;

            // The flag is sent as an integer, so true binds 1 and false binds 0.
            int l_IncreaseDialed = increaseDialed ? 1 : 0;
            m_SetRetryNotBeforeCommand.Parameters.Add(new SqlParameter("@increaseDialed", l_IncreaseDialed));

            // A C# null parameter value is not sent as SQL NULL, so a missing activity is bound as
            // DBNull.Value. Both branches give the parameter the same fixed-length Char type of
            // size 32, so the only difference between them is the value.
            if (activityChange == null)
            {
                toReturn = new SqlParameter("@currentActivity", DBNull.Value);
                toReturn.SqlDbType = System.Data.SqlDbType.Char;
                toReturn.Size = 32;
                m_SetRetryNotBeforeCommand.Parameters.Add(toReturn);
            }
            else
            {
                toReturn = new SqlParameter("@currentActivity", activityChange);
                toReturn.SqlDbType = System.Data.SqlDbType.Char;
                toReturn.Size = 32;
                m_SetRetryNotBeforeCommand.Parameters.Add(toReturn);
            }
            m_SetRetryNotBeforeCommand.Parameters.Add(new SqlParameter("@state", (int)state));
            m_SetRetryNotBeforeCommand.Parameters.Add(new SqlParameter("@dialStartDate", dialStartDate));
            m_SetRetryNotBeforeCommand.Parameters.Add(new SqlParameter("@dialingModeOverride", dialingModeOverride));
            // @now comes from the local clock of the process building the command, not from the
            // database server.
            m_SetRetryNotBeforeCommand.Parameters.Add(new SqlParameter("@now", DateTime.Now));
            // Parameters are matched by name, so the order in which they are added does not have
            // to follow the order in the SQL text.
            m_SetRetryNotBeforeCommand.Parameters.Add(new SqlParameter("@id", internalId));
        }

        /// <summary>
        /// SQL implementation of PrepareDoNotRetry.
        /// </summary>
        /// <param name="internalId">contact identifier</param>
        /// <param name="state">state passed</param>
        protected override void PrepareDoNotRetry(string internalId, ZalriRex.ContactState state, string agentId, bool increaseDialed)
        {
            int l_IncreaseDialed = increaseDialed ? 1 : 0;

            // A null or empty agent selects the command that has no @agent parameter. Any other
            // value selects the agent variant. Only the chosen command is cleared and refilled, so
            // the other command keeps whatever parameters it had from its last use.
            if (string.IsNullOrEmpty(agentId))
            {
                m_SetDoNotRetryCommand.Parameters.Clear();
                m_SetDoNotRetryCommand.Parameters.Add(new SqlParameter("@increaseDialed", l_IncreaseDialed));
                m_SetDoNotRetryCommand.Parameters.Add(new SqlParameter("@state", (int)state));
                m_SetDoNotRetryCommand.Parameters.Add(new SqlParameter("@id", internalId));
                m_SetDoNotRetryCommand.Parameters.Add(new SqlParameter("@now", DateTime.Now));
            }
            else
            {
                m_SetDoNotRetryAgentCommand.Parameters.Clear();
                m_SetDoNotRetryAgentCommand.Parameters.Add(new SqlParameter("@increaseDialed", l_IncreaseDialed));
                m_SetDoNotRetryAgentCommand.Parameters.Add(new SqlParameter("@state", (int)state));
                m_SetDoNotRetryAgentCommand.Parameters.Add(new SqlParameter("@agent", agentId));
                m_SetDoNotRetryAgentCommand.Parameters.Add(new SqlParameter("@now", DateTime.Now));
                m_SetDoNotRetryAgentCommand.Parameters.Add(new SqlParameter("@id", internalId));
            }
        }

        /// <summary>
        /// SQL implementation of PrepareSetNewActivity
        /// </summary>
        /// <param name="internalId">contact identifier</param>
        /// <param name="newActivityId">new activity identifier</param>
        /// <param name="state">state passed</param>
        protected override void PrepareSetNewActivity(string internalId, string newActivityId, ZalriRex.ContactState state, string handlerActivity, string handler)
        {
            m_SetNewActivityCommand.Parameters.Clear();

            // Here @id is given an explicit Char type of size 32. The other methods let SqlClient
            // infer the type of @id from the string value.
            SqlParameter l_Id = new SqlParameter("@id", internalId);
            l_Id.SqlDbType = System.Data.SqlDbType.Char;
            l_Id.Size = 32;
            m_SetNewActivityCommand.Parameters.Add(l_Id);

            // Each of the three nullable strings follows the same pattern: null binds
            // DBNull.Value, anything else binds the string. Every branch uses a Char type of size
            // 32.
            if (newActivityId == null)
            {
                SqlParameter l_NewActivityId = new SqlParameter("@currentActivity", DBNull.Value);
                l_NewActivityId.SqlDbType = System.Data.SqlDbType.Char;
                l_NewActivityId.Size = 32;
                m_SetNewActivityCommand.Parameters.Add(l_NewActivityId);
            }
            else
            {
                SqlParameter l_NewActivityId = new SqlParameter("@currentActivity", newActivityId);
                l_NewActivityId.SqlDbType = System.Data.SqlDbType.Char;
                l_NewActivityId.Size = 32;
                m_SetNewActivityCommand.Parameters.Add(l_NewActivityId);
            }
            // handlerActivity feeds the @lastHandlerActivity parameter, and handler feeds @agent
            // further down.
            if (handlerActivity == null)
            {
                SqlParameter l_NewActivityId = new SqlParameter("@lastHandlerActivity", DBNull.Value);
                l_NewActivityId.SqlDbType = System.Data.SqlDbType.Char;
                l_NewActivityId.Size = 32;
                m_SetNewActivityCommand.Parameters.Add(l_NewActivityId);
            }
            else
            {
                SqlParameter l_NewActivityId = new SqlParameter("@lastHandlerActivity", handlerActivity);
                l_NewActivityId.SqlDbType = System.Data.SqlDbType.Char;
                l_NewActivityId.Size = 32;
                m_SetNewActivityCommand.Parameters.Add(l_NewActivityId);
            }
            m_SetNewActivityCommand.Parameters.Add(new SqlParameter("@state", (int)state));

            if (handler == null)
            {
                SqlParameter l_NewActivityId = new SqlParameter("@agent", DBNull.Value);
                l_NewActivityId.SqlDbType = System.Data.SqlDbType.Char;
                l_NewActivityId.Size = 32;
                m_SetNewActivityCommand.Parameters.Add(l_NewActivityId);
            }
            else
            {
                SqlParameter l_NewActivityId = new SqlParameter("@agent", handler);
                l_NewActivityId.SqlDbType = System.Data.SqlDbType.Char;
                l_NewActivityId.Size = 32;
                m_SetNewActivityCommand.Parameters.Add(l_NewActivityId);
            }
            m_SetNewActivityCommand.Parameters.Add(new SqlParameter("@now", DateTime.Now));
            // The text is reset to the base request on every call, so this command always runs
            // m_BaseSetNewActivityRequest and never text left over from an earlier call.
            m_SetNewActivityCommand.CommandText = m_BaseSetNewActivityRequest;
        }

        /// <summary>
        /// SQL implementation of PrepareSetStatus
        /// </summary>
        /// <param name="internalId">contact identifier</param>
        /// <param name="reason">call result</param>
        protected override void PrepareSetStatus(string internalId, string activity, string contactId, ZalriRex.DialDisconnectionReason reason, string dialedDestination)
        {
            // This short overload binds five parameters. The longer overload below fills the same
            // m_SetStatusCommand, so any text that refers to @originator, the strategies,
            // @totalDialed or @dialHistory has to be run through the longer overload.
            m_SetStatusCommand.Parameters.Clear();
            m_SetStatusCommand.Parameters.Add(new SqlParameter("@status", (int)reason));
            m_SetStatusCommand.Parameters.Add(new SqlParameter("@id", internalId));
            m_SetStatusCommand.Parameters.Add(new SqlParameter("@lastHandlerActivity", activity));
            m_SetStatusCommand.Parameters.Add(new SqlParameter("@lastContactId", contactId));

            // A null destination is bound as DBNull.Value so the parameter still exists and
            // carries SQL NULL.
            if (dialedDestination == null)
            {
                m_SetStatusCommand.Parameters.Add(new SqlParameter("@destination", DBNull.Value));
            }
            else
            {
                m_SetStatusCommand.Parameters.Add(new SqlParameter("@destination", dialedDestination));
            }
        }

        /// <summary>
        /// SQL implementation of PrepareSetStatus
        /// </summary>
        /// <param name="internalId">contact identifier</param>
        /// <param name="reason">call result</param>
        protected override void PrepareSetStatus(string internalId, string activity, string contactId, ZalriRex.DialDisconnectionReason reason, string dialedDestination,
            string originator, int originatorStrategy, int destinationStrategy, int totalDialed, string dialHistory)
        {
            // This overload binds the same first five parameters as the short one, then adds the
            // originator, the two strategy integers, the total dialed count and the dial history.
            m_SetStatusCommand.Parameters.Clear();
            m_SetStatusCommand.Parameters.Add(new SqlParameter("@status", (int)reason));
            m_SetStatusCommand.Parameters.Add(new SqlParameter("@id", internalId));
            m_SetStatusCommand.Parameters.Add(new SqlParameter("@lastHandlerActivity", activity));
            m_SetStatusCommand.Parameters.Add(new SqlParameter("@lastContactId", contactId));

            if (dialedDestination == null)
            {
                m_SetStatusCommand.Parameters.Add(new SqlParameter("@destination", DBNull.Value));
            }
            else
            {
                m_SetStatusCommand.Parameters.Add(new SqlParameter("@destination", dialedDestination));
            }
            // A null originator becomes SQL NULL, as the destination does above.
            if (originator == null)
            {
                m_SetStatusCommand.Parameters.Add(new SqlParameter("@originator", DBNull.Value));
            }
            else
            {
                m_SetStatusCommand.Parameters.Add(new SqlParameter("@originator", originator));
            }

            m_SetStatusCommand.Parameters.Add(new SqlParameter("@originatorStrategy", originatorStrategy));
            m_SetStatusCommand.Parameters.Add(new SqlParameter("@destinationStrategy", destinationStrategy));
            m_SetStatusCommand.Parameters.Add(new SqlParameter("@totalDialed", totalDialed));
            // The test is written the other way round from the ones above, but the effect is the
            // same: null dial history binds DBNull.Value.
            if (dialHistory != null)
            {
                m_SetStatusCommand.Parameters.Add(new SqlParameter("@dialHistory", dialHistory));
            }
            else
            {
                m_SetStatusCommand.Parameters.Add(new SqlParameter("@dialHistory", DBNull.Value));
            }
        }

       
        /// <summary>
        /// SQL implementation of PrepareGetTargetedCallbacksRetrieval
        /// </summary>
        /// <param name="media">media of contacts</param>
        /// <param name="currentActivity">activity to load</param>
        protected override void PrepareGetTargetedCallbacksRetrieval(ZalriRex.MediaType media, string currentActivity)
        {
            m_RetrievalTargetedCallbacksCommand.Parameters.Clear();

            // The activity is bound as a fixed-length Char of size 32, which matches how the
            // update methods bind activity values.
            SqlParameter l_CurrentActivity = new SqlParameter("@currentActivity", currentActivity);
            l_CurrentActivity.SqlDbType = System.Data.SqlDbType.Char;
            l_CurrentActivity.Size = 32;
            m_RetrievalTargetedCallbacksCommand.Parameters.Add(l_CurrentActivity);

            m_RetrievalTargetedCallbacksCommand.Parameters.Add(new SqlParameter("@now", DateTime.Now));

            // For phone media the command text is rebuilt with no destination condition. Only the
            // quota and date filter parameters are bound, so the text must reference no other filter names.
            if (media == ZalriRex.MediaType.Phone)
            {
                m_RetrievalTargetedCallbacksCommand.CommandText = string.Format("{0} {1}",
                    m_BaseTargetedCallbacksRetrievalCommandRequest, m_BaseTargetedCallbacksRetrievalCommandRequestSuffix);
                // Only filter parameters whose names start with @sortquota, @minDate or @maxDate
                // are copied, and each goes through CreateParam. The match is on the prefix, so a
                // name such as @sortquota2 is also copied.
                for (int i = 0; i < m_filterParams.Count; i++)
                {
                    if (m_filterParams[i].ParameterName.StartsWith("@sortquota")
                        || m_filterParams[i].ParameterName.StartsWith("@minDate")
                        || m_filterParams[i].ParameterName.StartsWith("@maxDate"))
                    {
                        m_RetrievalTargetedCallbacksCommand.Parameters.Add(CreateParam(m_filterParams[i]));
                    }
                }
            }
            else
            {
                // The same three filter prefixes are copied here before the destination condition
                // is built.
                for (int i = 0; i < m_filterParams.Count; i++)
                {
                    if (m_filterParams[i].ParameterName.StartsWith("@sortquota")
                        || m_filterParams[i].ParameterName.StartsWith("@minDate")
                        || m_filterParams[i].ParameterName.StartsWith("@maxDate"))
                    {
                        m_RetrievalTargetedCallbacksCommand.Parameters.Add(CreateParam(m_filterParams[i]));
                    }
                }

                // Each static destination field becomes a non-null test. For example, fields A and
                // B give "CD.[A] is not null" and "CD.[B] is not null".
                string[] l_StaticFields = GetStaticDestinationFields(media);
                string[] l_StaticParams = new string[l_StaticFields.Length];
                for (int i = 0; i < l_StaticParams.Length; i++)
                {
                    l_StaticParams[i] = string.Format("CD.[{0}] is not null", l_StaticFields[i]);
                }

                // Each dynamic pair becomes a test that the media field equals @dynN and that the
                // destination field is non-null. A matching @dynN parameter is bound to the media,
                // and the shared index i ties each piece of text to its parameter. For example,
                // the first pair yields "(CD.[M]=@dyn0 and CD.[D] is not null)" and adds the
                // parameter @dyn0.
                BaseDBContactsDataSource.DestinationMediaCondition[] l_DestinationMedia = GetDynamicDestinationFields(media);
                string[] l_DynamicParams = new string[l_DestinationMedia.Length];

                for (int i = 0; i < l_DynamicParams.Length; i++)
                {
                    l_DynamicParams[i] = string.Format("(CD.[{0}]=@dyn{1} and CD.[{2}] is not null)", l_DestinationMedia[i].MediaField, i, l_DestinationMedia[i].DestinationField);
                    m_RetrievalTargetedCallbacksCommand.Parameters.Add(new SqlParameter("@dyn" + i, media));
                }

                // All static and dynamic tests are joined with "or" inside one parenthesised "and"
                // clause, placed between the base request and the suffix. For example, one static
                // test and one dynamic test give "base and (CD.[A] is not null or (CD.[M]=@dyn0
                // and CD.[D] is not null) ) suffix".
                if (l_DynamicParams.Length > 0)
                {
                    m_RetrievalTargetedCallbacksCommand.CommandText = string.Format("{0} and ({1} ) {2}",
                        m_BaseTargetedCallbacksRetrievalCommandRequest, string.Join(" or ", l_StaticParams.Concat(l_DynamicParams)), m_BaseTargetedCallbacksRetrievalCommandRequestSuffix);
                }
                else if (l_StaticParams.Length > 0)
                {
                    m_RetrievalTargetedCallbacksCommand.CommandText = string.Format("{0} and ({1}) {2}",
                        m_BaseTargetedCallbacksRetrievalCommandRequest, string.Join(" or ", l_StaticParams), m_BaseTargetedCallbacksRetrievalCommandRequestSuffix);
                }
                else
                {
                    // With no static and no dynamic fields, no destination condition is added, and
                    // the text matches the phone case.
                    m_RetrievalTargetedCallbacksCommand.CommandText = string.Format("{0} {1}",
                        m_BaseTargetedCallbacksRetrievalCommandRequest, m_BaseTargetedCallbacksRetrievalCommandRequestSuffix);
                }

            }
            
        }

        /// <summary>
        /// SQL implementation of PrepareSetQualification
        /// </summary>
        /// <param name="internalId">contact unique identifier</param>
        /// <param name="qualificationId">qualification to set</param>
        protected override void PrepareSetQualification(string internalId, string qualificationId)
        {
            // This overload and the five-argument overload below both fill
            // m_SetQualificationCommand. This one binds only @qualification and @id.
            m_SetQualificationCommand.Parameters.Clear();
            m_SetQualificationCommand.Parameters.Add(new SqlParameter("@qualification", qualificationId));
            m_SetQualificationCommand.Parameters.Add(new SqlParameter("@id", internalId));
        }

        /// <summary>
        /// Implementation of PrepareGetSystemDataInformationRetrieval
        /// </summary>
        /// <param name="media">media of the required contacts</param>
        /// <param name="activity">activity of the required contacts</param>
        protected override void PrepareGetSystemDataInformationRetrieval(ZalriRex.MediaType media, string activity)
        {
            m_GetSystemDataInformationCommand.Parameters.Clear();
            SqlParameter l_CurrentActivity = new SqlParameter("@currentActivity", activity);
            l_CurrentActivity.SqlDbType = System.Data.SqlDbType.Char;
            l_CurrentActivity.Size = 32;
            m_GetSystemDataInformationCommand.Parameters.Add(l_CurrentActivity);
            m_GetSystemDataInformationCommand.Parameters.Add(new SqlParameter("@now", DateTime.Now));

            // Size -1 declares NVarChar(max). @skills is always bound as NULL here.
            SqlParameter skillNameString = new SqlParameter("@skills", System.Data.SqlDbType.NVarChar, -1);
            skillNameString.SqlValue = DBNull.Value;
            m_GetSystemDataInformationCommand.Parameters.Add(skillNameString);

            // Every filter parameter is copied here, not only the three prefixes used for
            // callbacks. A new SqlParameter is built with the original's type, size, direction,
            // nullability, precision, scale, source mapping and value. A new instance is needed
            // because a SqlParameter can belong to only one parameter collection at a time.
            for (int i = 0; i < m_filterParams.Count; i++)
            {
                SqlParameter l_param = new SqlParameter(m_filterParams[i].ParameterName,
                                                        m_filterParams[i].SqlDbType, m_filterParams[i].Size, m_filterParams[i].Direction,
                                                        m_filterParams[i].IsNullable, m_filterParams[i].Precision, m_filterParams[i].Scale,
                                                        m_filterParams[i].SourceColumn, m_filterParams[i].SourceVersion, m_filterParams[i].Value);
                m_GetSystemDataInformationCommand.Parameters.Add(l_param);
            }
        }
        #endregion

        #region methods requiring SQL approach (depends on Sql version)
        /// <summary>
        /// Set the command text of the DbAction command of the concrete implementation.
        /// </summary>
        /// <param name="toExecute">the action to execute</param>
        protected override void PrepareDBAction(string toExecute)
        {
            // The given string is treated as the name of a stored procedure, and the command type
            // tells SqlClient to call it by that name. No parameters are touched here.
            m_DBActionCommand.CommandText = toExecute;
            m_DBActionCommand.CommandType = System.Data.CommandType.StoredProcedure;
        }

        /// <summary>
        /// SQL implementation of PrepareVerifyMissed
        /// </summary>
        /// <param name="count">count of contacts to verify</param>
        /// <param name="delayMinutes">delay to create the missed activity if reinjected</param>
        protected override void PrepareVerifyMissed(int count, int delayMinutes, int dialingModeOverride, int sortInfo)
        {
            // m_VerifyMissedRequest is a format string, and its {0} receives the assignment list
            // chosen below. A negative delay is tested first, so it takes precedence over
            // sortInfo. For example, delayMinutes -1 with sortInfo -2 takes the first branch.
            m_VerifyMissedCommand.Parameters.Clear();
            if (delayMinutes < 0)
            {
                // In this branch State is set to the integer of BusyOrBad, written into the text
                // as a literal. The old State is kept in PreviousState and CurrentActivity is set
                // to '_DNR'. This overload always binds @consecutiveness as 1.
                m_VerifyMissedCommand.CommandText = string.Format(m_VerifyMissedRequest,
                    string.Format("State={0}, PreviousState = State, CurrentActivity='_DNR'", (int)DialDisconnectionReason.BusyOrBad));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@count", count));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@now", DateTime.Now));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@consecutiveness", 1));
            }
            else if (sortInfo == -2)
            {
                // The text sets SortInfo to the literal -2, so no @sortinfo is bound. Both dates
                // move 600 minutes past their own current values, and @dialmode supplies the
                // dialing mode override.
                m_VerifyMissedCommand.CommandText = string.Format(m_VerifyMissedRequest,
                    "dialstartdate = dateadd(mi, 600, dialstartdate),dialenddate = dateadd(mi, 600, dialenddate),SortInfo = -2, dialingmodeoverride = @dialmode");
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@count", count));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@now", DateTime.Now));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@dialmode", dialingModeOverride));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@consecutiveness", 1));
            }
            else
            {
                // In this branch the start date moves 600 minutes past its current value, the end
                // date is cleared, and both SortInfo and the dialing mode come from parameters.
                m_VerifyMissedCommand.CommandText = string.Format(m_VerifyMissedRequest,
                    string.Format("State={0}, PreviousState = State, dialstartdate = dateadd(mi, 600, dialstartdate),dialenddate = null, SortInfo = @sortinfo, dialingmodeoverride = @dialmode", (int)DialDisconnectionReason.BusyOrBad));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@count", count));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@now", DateTime.Now));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@sortinfo", sortInfo));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@dialmode", dialingModeOverride));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@consecutiveness", 1));
            }

        }
        #endregion



        /// <summary>
        /// SQL implementation of PrepareSetQualification
        /// </summary>
        /// <param name="internalId">contact unique identifier</param>
        /// <param name="qualificationId">qualification to set</param>
        protected override void PrepareSetQualification(string internalId, string qualificationId, bool argued, int positive, bool exportable)
        {
            // This overload binds three more parameters than the two-argument version: two
            // booleans, inferred as bit, and the integer @positive. Its text must therefore name
            // all five.
            m_SetQualificationCommand.Parameters.Clear();
            m_SetQualificationCommand.Parameters.Add(new SqlParameter("@qualification", qualificationId));
            m_SetQualificationCommand.Parameters.Add(new SqlParameter("@argued", argued));
            m_SetQualificationCommand.Parameters.Add(new SqlParameter("@positive", positive));
            m_SetQualificationCommand.Parameters.Add(new SqlParameter("@exportable", exportable));
            m_SetQualificationCommand.Parameters.Add(new SqlParameter("@id", internalId));
        }

        /// <summary>
        /// SQL implementation of PrepareVerifyMissed
        /// </summary>
        /// <param name="count">count of contacts to verify</param>
        /// <param name="consecutiveness">number of time to do the same dial status to trigger missed: if actual call result is not the same as the previous one, count is reinitialized</param>
        /// <param name="delayMinutes">delay to create the missed activity if reinjected</param>
        /// <param name="validity">validity period, to filter out contats with which more time than the allocated validity period has elapsed since the creation of the missed activity contact</param>
        protected override void PrepareVerifyMissed(int count, int consecutiveness, int delayMinutes, int validity, int dialingModeOverride, bool looseTarget, int sortInfo)
        {
            // Every branch also tracks a run of equal dial statuses. LastDialStatusCount goes up
            // by 1 when the stored LastDialStatus was already BusyOrBad and restarts at 1
            // otherwise. SQL Server evaluates every SET expression against the row's values before
            // the update, so the case reads the old LastDialStatus even though LastDialStatus is
            // assigned earlier in the list. For example, a stored count of 2 with status BusyOrBad
            // becomes 3.
            m_VerifyMissedCommand.Parameters.Clear();
            if (delayMinutes < 0)
            {
                m_VerifyMissedCommand.CommandText = 
                    string.Format(m_VerifyMissedRequest,
                    string.Format("State={0}, PreviousState = State, CurrentActivity='_DNR', LastDialStatus = {0}, LastDialStatusCount = case when LastDialStatus = {0} then LastDialStatusCount +1 else 1 end",(int)DialDisconnectionReason.BusyOrBad));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@count", count));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@now", DateTime.Now));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@consecutiveness", consecutiveness));
            }
            else if (sortInfo == -2)
            {
                // Here the dates are computed from the server's getdate() and not from the stored
                // dates. With delay 30 and validity 120, the start is now plus 30 minutes and the
                // end is now plus 150 minutes. When looseTarget is set, ",targethandler = null" is
                // appended right after the dialing mode assignment.
                m_VerifyMissedCommand.CommandText = string.Format(m_VerifyMissedRequest,
                    string.Format("dialstartdate = dateadd(mi, {0}, getdate()),dialenddate = dateadd(mi, {1}, getdate()),SortInfo = -2, dialingmodeoverride = @dialmode {2}, LastDialStatus = {3}, LastDialStatusCount = case when LastDialStatus = {3} then LastDialStatusCount +1 else 1 end ",
                        delayMinutes, delayMinutes + validity, looseTarget ? ",targethandler = null" : string.Empty, (int)DialDisconnectionReason.BusyOrBad));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@count", count));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@now", DateTime.Now));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@dialmode", dialingModeOverride));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@consecutiveness", consecutiveness));
            }
            else
            {
                // The delay is concatenated into the inner format string as literal text. For
                // example, a delay of 15 gives "dateadd(mi, 15, getdate())". The end date is
                // cleared, and SortInfo comes from @sortinfo.
                m_VerifyMissedCommand.CommandText = string.Format(m_VerifyMissedRequest,
                    string.Format("State={0}, PreviousState = State, dialstartdate = dateadd(mi, " + delayMinutes + ", getdate()),dialenddate = null, SortInfo = @sortinfo, dialingmodeoverride = @dialmode, LastDialStatus = {0}, LastDialStatusCount = case when LastDialStatus = {0} then LastDialStatusCount +1 else 1 end", (int)DialDisconnectionReason.BusyOrBad));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@count", count));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@now", DateTime.Now));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@sortinfo", sortInfo));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@dialmode", dialingModeOverride));
                m_VerifyMissedCommand.Parameters.Add(new SqlParameter("@consecutiveness", consecutiveness));
            }

        }

        /// <summary>
        /// Sql implementation of PrepareDialableCount
        /// </summary>
        /// <param name="media"></param>
        /// <param name="currentActivity"></param>
        protected override void PrepareDialableCount(ZalriRex.MediaType media, string currentActivity)
        {
            // The two count commands are inherited fields. Each is built like the retrieval
            // command and then rewritten into a count query further down.
            base.m_DialiableNowCountCmd.Parameters.Clear();

            SqlParameter l_CurrentActivity = new SqlParameter("@currentActivity", currentActivity);
            l_CurrentActivity.SqlDbType = System.Data.SqlDbType.Char;
            l_CurrentActivity.Size = 32;
            base.m_DialiableNowCountCmd.Parameters.Add(l_CurrentActivity);
            base.m_DialiableNowCountCmd.Parameters.Add(new SqlParameter("@now", DateTime.Now));

            // Phone media adds no destination condition. The command text is rebuilt from the base
            // request and suffix alone, and the count rewrite below is applied to it.
            if (media == ZalriRex.MediaType.Phone)
            {
                m_DialiableNowCountCmd.CommandText = string.Format("{0} {1}",
                    m_BaseRetrievalCommandRequest, m_BaseRetrievalCommandRequestSuffix);
                for (int i = 0; i < m_filterParams.Count; i++)
                {
                    // Unlike the callback retrieval, every filter parameter is copied, and only
                    // its name and value are used. SqlClient therefore infers the type from the
                    // value.
                    base.m_DialiableNowCountCmd.Parameters.Add(new SqlParameter(m_filterParams[i].ParameterName, m_filterParams[i].Value));
                }
            }
            else
            {
                for (int i = 0; i < m_filterParams.Count; i++)
                {
                    base.m_DialiableNowCountCmd.Parameters.Add(new SqlParameter(m_filterParams[i].ParameterName, m_filterParams[i].Value));
                }

                // The destination condition is built the same way as for targeted callbacks.
                // Contacts whose TargetDestination is set are also accepted when their TargetMedia
                // matches or is null.
                string[] l_StaticFields = GetStaticDestinationFields(media);
                string[] l_StaticParams = new string[l_StaticFields.Length];
                for (int i = 0; i < l_StaticParams.Length; i++)
                {
                    l_StaticParams[i] = string.Format("CD.[{0}] is not null", l_StaticFields[i]);
                }

                BaseDBContactsDataSource.DestinationMediaCondition[] l_DestinationMedia = GetDynamicDestinationFields(media);
                string[] l_DynamicParams = new string[l_DestinationMedia.Length];

                for (int i = 0; i < l_DynamicParams.Length; i++)
                {
                    l_DynamicParams[i] = string.Format("(CD.[{0}]=@dyn{1} and CD.[{2}] is not null)", l_DestinationMedia[i].MediaField, i, l_DestinationMedia[i].DestinationField);
                    base.m_DialiableNowCountCmd.Parameters.Add(new SqlParameter("@dyn" + i, media));
                }

                if (l_DynamicParams.Length > 0)
                {
                    // The media-type value is written into the text as an integer literal, not as
                    // a parameter. Targeted contacts count when their target media matches or is
                    // unset. Placeholders {2} and {3} are in swapped order on purpose: the suffix
                    // must stay last.
                    m_DialiableNowCountCmd.CommandText = string.Format("{0} and ({1} or (SD.TargetDestination is not null and (SD.TargetMedia={3} or SD.TargetMedia is null) ) ) {2}",
                        m_BaseRetrievalCommandRequest, string.Join(" or ", l_StaticParams.Concat(l_DynamicParams)), m_BaseRetrievalCommandRequestSuffix, (int)media);
                }
                else if (l_StaticParams.Length > 0)
                {
                    m_DialiableNowCountCmd.CommandText = string.Format("{0} and ({1} or (SD.TargetDestination is not null and (SD.TargetMedia={3} or SD.TargetMedia is null))) {2}",
                        m_BaseRetrievalCommandRequest, string.Join(" or ", l_StaticParams), m_BaseRetrievalCommandRequestSuffix, (int)media);
                }
                else
                {
                    // The "{0} {2}" format skips the joined static string. That string is empty
                    // here anyway, because there are no static fields.
                    m_DialiableNowCountCmd.CommandText = string.Format("{0} {2}",
                        m_BaseRetrievalCommandRequest, string.Join(" or ", l_StaticParams), m_BaseRetrievalCommandRequestSuffix);
                }

            }

            // Everything before the first " from" is replaced by "select count(*)", and the text
            // is then cut at the first "ORDER BY". For example, "select A, B from T where C ORDER
            // BY D" becomes "select count(*)  from T where C ". Both searches are case-sensitive.
            // If either marker is absent, IndexOf returns -1 and Substring throws
            // ArgumentOutOfRangeException.
            m_DialiableNowCountCmd.CommandText = "select count(*) " + m_DialiableNowCountCmd.CommandText.Substring(m_DialiableNowCountCmd.CommandText.IndexOf(" from"));
            m_DialiableNowCountCmd.CommandText = m_DialiableNowCountCmd.CommandText.Substring(0, m_DialiableNowCountCmd.CommandText.IndexOf("ORDER BY"));

            // The second count is built the same way, except that @now is one hour after the local
            // time. It therefore counts contacts that will be dialable an hour later than the
            // first count.
            base.m_DialiableNextHourCountCmd.Parameters.Clear();

            l_CurrentActivity = new SqlParameter("@currentActivity", currentActivity);
            l_CurrentActivity.SqlDbType = System.Data.SqlDbType.Char;
            l_CurrentActivity.Size = 32;
            base.m_DialiableNextHourCountCmd.Parameters.Add(l_CurrentActivity);
            // This is the only difference in parameters from the first count command. Everything
            // after it repeats the same construction.
            base.m_DialiableNextHourCountCmd.Parameters.Add(new SqlParameter("@now", DateTime.Now.AddHours(1)));

            if (media == ZalriRex.MediaType.Phone)
            {
                m_DialiableNextHourCountCmd.CommandText = string.Format("{0} {1}",
                    m_BaseRetrievalCommandRequest, m_BaseRetrievalCommandRequestSuffix);
                for (int i = 0; i < m_filterParams.Count; i++)
                {
                    base.m_DialiableNextHourCountCmd.Parameters.Add(new SqlParameter(m_filterParams[i].ParameterName, m_filterParams[i].Value));
                }
            }
            else
            {
                for (int i = 0; i < m_filterParams.Count; i++)
                {
                    base.m_DialiableNextHourCountCmd.Parameters.Add(new SqlParameter(m_filterParams[i].ParameterName, m_filterParams[i].Value));
                }

                string[] l_StaticFields = GetStaticDestinationFields(media);
                string[] l_StaticParams = new string[l_StaticFields.Length];
                for (int i = 0; i < l_StaticParams.Length; i++)
                {
                    l_StaticParams[i] = string.Format("CD.[{0}] is not null", l_StaticFields[i]);
                }

                BaseDBContactsDataSource.DestinationMediaCondition[] l_DestinationMedia = GetDynamicDestinationFields(media);
                string[] l_DynamicParams = new string[l_DestinationMedia.Length];

                for (int i = 0; i < l_DynamicParams.Length; i++)
                {
                    l_DynamicParams[i] = string.Format("(CD.[{0}]=@dyn{1} and CD.[{2}] is not null)", l_DestinationMedia[i].MediaField, i, l_DestinationMedia[i].DestinationField);
                    base.m_DialiableNextHourCountCmd.Parameters.Add(new SqlParameter("@dyn" + i, media));
                }

                if (l_DynamicParams.Length > 0)
                {
                    m_DialiableNextHourCountCmd.CommandText = string.Format("{0} and ({1} or (SD.TargetDestination is not null and (SD.TargetMedia={3} or SD.TargetMedia is null) ) ) {2}",
                        m_BaseRetrievalCommandRequest, string.Join(" or ", l_StaticParams.Concat(l_DynamicParams)), m_BaseRetrievalCommandRequestSuffix, (int)media);
                }
                else if (l_StaticParams.Length > 0)
                {
                    m_DialiableNextHourCountCmd.CommandText = string.Format("{0} and ({1} or (SD.TargetDestination is not null and (SD.TargetMedia={3} or SD.TargetMedia is null))) {2}",
                        m_BaseRetrievalCommandRequest, string.Join(" or ", l_StaticParams), m_BaseRetrievalCommandRequestSuffix, (int)media);
                }
                else
                {
                    m_DialiableNextHourCountCmd.CommandText = string.Format("{0} {2}",
                        m_BaseRetrievalCommandRequest, string.Join(" or ", l_StaticParams), m_BaseRetrievalCommandRequestSuffix);
                }

            }

            // The same rewrite applies here, with the same requirement that the built text
            // contains " from" and "ORDER BY".
            base.m_DialiableNextHourCountCmd.CommandText = "select count(*) " + m_DialiableNextHourCountCmd.CommandText.Substring(m_DialiableNextHourCountCmd.CommandText.IndexOf(" from"));
            base.m_DialiableNextHourCountCmd.CommandText = base.m_DialiableNextHourCountCmd.CommandText.Substring(0, m_DialiableNextHourCountCmd.CommandText.IndexOf("ORDER BY"));

        }
    }
}
