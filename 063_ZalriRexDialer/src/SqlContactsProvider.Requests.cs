/*
 * Builds the SQL text that the contacts provider keeps in its m_Base...Request fields:
 * WHERE-clause bodies and ORDER BY suffixes for each kind of contact retrieval, lock and unlock
 * updates, and campaign-specific command names. SystemSortOrder turns the configured system sort
 * parts into ORDER BY terms, some of them quota-progress expressions. It also registers the
 * @sortquota parameters those terms need in the shared m_filterParams list. Each
 * Initialize...Retrieval method appends dialing-mode, current-activity, state, date and attempt
 * predicates to a caller-supplied base query, then stores the system sort ahead of the campaign
 * sort. The stored strings refer to parameters such as @now, @id, @custId, @currentActivity,
 * @minDate and @maxDate, which must be bound when the commands run.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using ZalriRex.Admin;
using static ZalriRex.Admin.DataFieldsConfiguration;
using static ZalriRex.Admin.DataFilter;

namespace ZalriRex.Dialer
{
    public partial class SqlContactsProvider : BaseDBContactsDataSource10
    {
        /// <summary>
        /// Joins the user sort parts into a comma-separated list on CD columns, in part order. For
        /// example, parts (Name ascending, City descending) give "CD.[Name] asc,CD.[City] desc". A
        /// null sort or one with no parts yields an empty string, which callers can test with
        /// IsNullOrEmpty.
        /// </summary>
        private string BaseSortOrder()
        {
            if (m_UserSortOrder != null && m_UserSortOrder.Parts.Count > 0)
            {
                List<string> sortParts = new List<string>();
                for (int i = 0; i < m_UserSortOrder.Parts.Count; i++)
                {
                    if (m_UserSortOrder.Parts[i].Ascending)
                        sortParts.Add(string.Format("CD.[{0}] asc", m_UserSortOrder.Parts[i].FieldName));
                    else
                        sortParts.Add(string.Format("CD.[{0}] desc", m_UserSortOrder.Parts[i].FieldName));
                }
                // The loop adds exactly one entry per part, so this holds whenever the outer check
                // passed.
                if (sortParts.Count > 0)
                    return string.Join(",", sortParts.ToArray());
            }
            return string.Empty;
        }
        private string SystemSortOrder()
        {
            if (m_SystemSortOrder != null && m_SystemSortOrder.Parts.Count > 0)
            {
                List<string> sortParts = new List<string>();
                for (int i = 0; i < m_SystemSortOrder.Parts.Count; i++)
                {
                    // Appointment parts produce nothing when either the appointments context or
                    // the appointment-area field is unset, so the result can be empty even though
                    // parts are configured.
                    if (m_SystemSortOrder.Parts[i].AppointmentFunction)
                    {
                        if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                        {
                            // With context A, function name F and area column X, this yields
                            // "[A].dbo.F(CD.[X]) asc".
                            if (m_SystemSortOrder.Parts[i].Ascending)
                                sortParts.Add(string.Format("[{0}].dbo.{1}(CD.[{2}]) asc", m_AppointmentsContext, m_SystemSortOrder.Parts[i].FieldName, m_FieldAppointmentArea));
                            else
                                sortParts.Add(string.Format("[{0}].dbo.{1}(CD.[{2}]) desc", m_AppointmentsContext, m_SystemSortOrder.Parts[i].FieldName, m_FieldAppointmentArea));
                        }
                    }
                    else if (QuotaCombinationHelper.IsValid(m_SystemSortOrder.Parts[i].FieldName))
                    {
                        // Flags decoded from the combination. isMax picks MAX rather than MIN over
                        // the per-quota values. isMin, set by the Reversed variants, selects the
                        // unweighted progress form. canBeNull selects raw progress instead of 100
                        // minus progress and chooses a non-zero fallback. A combination outside
                        // the eight cases leaves all three false.
                        bool isMax = false;
                        bool isMin = false;
                        bool canBeNull = false;

                        QuotaCombination combination = QuotaCombinationHelper.GetCombination(m_SystemSortOrder.Parts[i].FieldName);

                        switch (combination)
                        {
                            case QuotaCombination.MaxWithoutValueToNull: isMax = true; canBeNull = true; isMin = false; break;
                            case QuotaCombination.MaxWithValueToNull: isMax = true; canBeNull = false; isMin = false; break;
                            case QuotaCombination.MaxReversedWithoutValueToNull: isMax = true; canBeNull = true; isMin = true; break;
                            case QuotaCombination.MaxReversedWithValueToNull: isMax = true; canBeNull = false; isMin = true; break;
                            case QuotaCombination.MinWithoutValueToNull: isMax = false; canBeNull = true; isMin = false; break;
                            case QuotaCombination.MinWithValueToNull: isMax = false; canBeNull = false; isMin = false; break;
                            case QuotaCombination.MinReversedWithoutValueToNull: isMax = false; canBeNull = true; isMin = true; break;
                            case QuotaCombination.MinReversedWithValueToNull: isMax = false; canBeNull = false; isMin = true; break;
                        }

                        // One SQL expression per quota field, placed in a VALUES list so that a
                        // single MAX or MIN can be taken across all quota fields of the row.
                        List<string> dynamicParts = new List<string>();

                        SqlParameter param = null;
                        // Every field configured with the QuotaField purpose contributes. Keys[j]
                        // is its column name and is also handed to CreateParam for the @sortquota
                        // parameter, which the SQL compares with QuotaId in the quota table.
                        for (int j = 0; j < m_OtherMeaningFulFields.Count; j++)
                        {
                            if (m_OtherMeaningFulFields.Values[j] == (int)DataFieldsConfiguration.FieldPurpose.QuotaField)
                            {
                                string strQuotParamName = string.Format("@sortquota{0}", m_OtherMeaningFulFields.Keys[j]);

                                // Looks up an already registered parameter by name.
                                // SystemSortOrder runs once for each retrieval initializer while
                                // m_filterParams is shared, so adding the parameter again would
                                // put the same name into the command twice.
                                param = m_filterParams.FirstOrDefault(p => p.ParameterName.Equals(strQuotParamName));
                                if (param == null)
                                {
                                    param = CreateParam(strQuotParamName, DBTypes.DBText, m_OtherMeaningFulFields.Keys[j]);
                                    m_filterParams.Add(param);
                                }
                                // progress is a per-row SQL expression for the quota's relative
                                // progress. In every form, a value of 0 in the contact's quota
                                // column maps to NULL, and MAX and MIN skip NULLs.
                                string progress = null;
                                // A positive granularity makes the lookup use the row whose
                                // Sequence equals dbo.GetTimeSequence of the time-related field
                                // and the granularity. Otherwise only the row with Sequence=-1 is
                                // consulted.
                                if (m_QuotasGranularity > 0)
                                {

                                    // When the time-related field is flagged as now and a minimum
                                    // delay is set, every quota gets the constant progress 100, so
                                    // these terms rank all rows alike.
                                    if(m_QuotasTimeRelatedFieldIsNow && m_QuotasMinimumDelay > 0)
                                    {
                                        progress = string.Format(@"(100)");
                                    }
                                    else if (m_QuotasTimeRelatedFieldIsNow)
                                    {
                                        // A NULL quota column counts as 99 unless the current
                                        // sequence already reached 100 or more, in which case that
                                        // progress is used. A non-NULL column takes the current
                                        // sequence's progress, or 0 when no such row exists.
                                        progress = string.Format(@"(CASE WHEN CD.[{0}]=0 THEN 
                                                CAST(null as int) 
                                            WHEN CD.[{0}] is null then 
                                                    COALESCE((SELECT RelativeProgress FROM {1} WHERE QuotaId = {2} and 100 <= RelativeProgress and dbo.GetTimeSequence({3}, {4}) = Sequence), 99)
                                            ELSE 
                                                    COALESCE((SELECT RelativeProgress FROM {1} WHERE QuotaId = {2} and dbo.GetTimeSequence({3}, {4}) = Sequence), 0) 
                                            END)",
                                               m_OtherMeaningFulFields.Keys[j], m_QuotasTable, param.ParameterName, m_QuotasTimerelatedField, m_QuotasGranularity);
                                    }
                                    else
                                    {
                                        // Blends dbo.AvgProgress, whose name is suffixed with the
                                        // quota table name and which takes @now, @minDate and
                                        // @maxDate, with the stored sequence progress. An average
                                        // of 100 or more is used as is; below 100 the two are
                                        // averaged. Example: average 60 with sequence progress 80
                                        // gives (60+80)/2.0 = 70. For a NULL quota column with no
                                        // sequence row at 100 or above, average 60 gives
                                        // (60+99)/2.0 = 79.5.
                                        progress = string.Format(@"(CASE WHEN CD.[{0}]=0 THEN 
                                                CAST(null as int) 
                                            WHEN CD.[{0}] is null then 
                                                CASE WHEN {3} is null THEN
                                                    CASE WHEN dbo.AvgProgress{1}({2},@now, @minDate, @maxDate, {4}) >= 100 THEN 
                                                        dbo.AvgProgress{1}({2},@now, @minDate, @maxDate, {4}) 
                                                    ELSE 
                                                        (99.0 + dbo.AvgProgress{1}({2},@now, @minDate, @maxDate, {4})) / 2.0
                                                    END
                                                ELSE
                                                    (dbo.AvgProgress{1}({2},@now, @minDate, @maxDate, {4}) + COALESCE((SELECT RelativeProgress FROM {1} WHERE QuotaId = {2} and 100 <= RelativeProgress and dbo.GetTimeSequence({3}, {4}) = Sequence), 99) ) /2.0
                                                END
                                            ELSE 
                                                CASE WHEN {3} is null THEN
                                                    CASE WHEN dbo.AvgProgress{1}({2},@now, @minDate, @maxDate, {4}) >= 100 THEN 
                                                        dbo.AvgProgress{1}({2},@now, @minDate, @maxDate, {4}) 
                                                    ELSE 
                                                        (0.0 + dbo.AvgProgress{1}({2},@now, @minDate, @maxDate, {4})) / 2.0
                                                    END
                                                ELSE
                                                    CASE WHEN dbo.AvgProgress{1}({2},@now, @minDate, @maxDate, {4}) >= 100 THEN 
                                                        dbo.AvgProgress{1}({2},@now, @minDate, @maxDate, {4}) 
                                                    ELSE 
                                                        (dbo.AvgProgress{1}({2},@now, @minDate, @maxDate, {4}) + COALESCE((SELECT RelativeProgress FROM {1} WHERE QuotaId = {2} and dbo.GetTimeSequence({3}, {4}) = Sequence), 0) ) / 2.0
                                                    END
                                                END                                           
                                            END)",
                                                                    m_OtherMeaningFulFields.Keys[j],
                                                                    m_QuotasTable,
                                                                    param.ParameterName,
                                                                    m_QuotasTimerelatedField,
                                                                    m_QuotasGranularity);
                                    }

                                }
                                else
                                {
                                    // Whole-period form. A NULL quota column yields the stored
                                    // progress when it is already 100 or more, else 99. A non-NULL
                                    // column yields the stored progress, or 0 when no Sequence=-1
                                    // row exists.
                                    progress = string.Format(@"(CASE WHEN CD.[{0}]=0 THEN 
                                                CAST(null as int) 
                                            WHEN CD.[{0}] is null then 
                                                COALESCE((SELECT RelativeProgress FROM {1} WHERE QuotaId = {2} and 100 <= RelativeProgress and Sequence=-1), 99)
                                            ELSE 
                                                COALESCE((SELECT RelativeProgress FROM {1} WHERE QuotaId = {2} and Sequence=-1), 0)
                                            END)",
                                               m_OtherMeaningFulFields.Keys[j], m_QuotasTable, param.ParameterName);
                                }
                                
                                // Reversed combinations sort on progress itself, or on 100 minus
                                // progress when canBeNull is false; for example, progress 70
                                // becomes 30.
                                if (isMin)
                                {
                                    if(canBeNull)
                                    {
                                        dynamicParts.Add(progress);
                                    }
                                    else
                                    {
                                        dynamicParts.Add(string.Format("100-{0}", progress));
                                    }
                                }
                                else
                                {
                                    // Non-reversed combinations weight by the quota's whole-period
                                    // Target. For example, Target 200 and progress 70 give 200*70
                                    // = 14000 when canBeNull is set, and 200*(100-70) = 6000
                                    // otherwise.
                                    if(canBeNull)
                                    {
                                        dynamicParts.Add(string.Format("(SELECT Target from {1} where QuotaId = {2} and Sequence = -1)*({0})", progress, m_QuotasTable, param.ParameterName));
                                    }
                                    else
                                    {
                                        dynamicParts.Add(string.Format("((SELECT Target from {1} where QuotaId = {2} and Sequence = -1)*(100-{0}))", progress, m_QuotasTable, param.ParameterName));
                                    }
                                }
                                
                            }
                        }
                        // Takes MAX or MIN over the VALUES built from dynamicParts. COALESCE
                        // supplies the value used when every entry is NULL: 100 or 0 for reversed
                        // combinations, and the largest Target in the quota table or 0 for the
                        // others, depending on canBeNull.
                        if (isMin)
                        {
                            if (canBeNull)
                                sortParts.Add(string.Format("(SELECT COALESCE({0}(V), 100) FROM (VALUES {2}) AS B(v)) {3}", isMax ? "MAX" : "MIN", isMax ? int.MaxValue : int.MinValue, string.Join(",", dynamicParts), m_SystemSortOrder.Parts[i].Ascending ? "ASC" : "DESC"));
                            else
                                sortParts.Add(string.Format("(SELECT COALESCE({0}(V), 0) FROM (VALUES {2}) AS B(v)) {3}", isMax ? "MAX" : "MIN", isMax ? int.MaxValue : int.MinValue, string.Join(",", dynamicParts), m_SystemSortOrder.Parts[i].Ascending ? "ASC" : "DESC"));
                        }
                        else
                        {
                            if(canBeNull)
                                sortParts.Add(string.Format("(SELECT COALESCE({0}(V), (select max(target) from {4})) FROM (VALUES {2}) AS B(v)) {3}", isMax ? "MAX" : "MIN", isMax ? int.MaxValue : int.MinValue, string.Join(",", dynamicParts), m_SystemSortOrder.Parts[i].Ascending ? "ASC" : "DESC", m_QuotasTable));
                            else
                                sortParts.Add(string.Format("(SELECT COALESCE({0}(V), 0) FROM (VALUES {2}) AS B(v)) {3}", isMax ? "MAX" : "MIN", isMax ? int.MaxValue : int.MinValue, string.Join(",", dynamicParts), m_SystemSortOrder.Parts[i].Ascending ? "ASC" : "DESC"));
                        }
                    }
                    else
                    {
                        // Any other field sorts on the SD column of the same name.
                        if (m_SystemSortOrder.Parts[i].Ascending)
                            sortParts.Add(string.Format("SD.[{0}] asc", m_SystemSortOrder.Parts[i].FieldName));
                        else
                            sortParts.Add(string.Format("SD.[{0}] desc", m_SystemSortOrder.Parts[i].FieldName));
                    }
                }
                // Parts are joined in configured order, so earlier parts take precedence and later
                // ones only break ties.
                if (sortParts.Count > 0)
                    return string.Join(",", sortParts.ToArray());
            }

            return string.Empty;
        }

        void InitializeRetrievalById(string selectPart)
        {
            m_BaseRetrievalByIdCommandRequest = string.Format(@"{0} WHERE SD.Internal__Id__=@id",
                                                              selectPart);
        }
        void InitializeRetrievalByCustomerId(string selectPart)
        {
            if (string.IsNullOrEmpty(m_FieldCustomerId))
            {
                m_BaseRetrievalByCustomerIdCommandRequest = string.Format(@"{0} WHERE SD.Internal__Id__=@id",
                                                              selectPart);
            }
            else
            {
                m_BaseRetrievalByCustomerIdCommandRequest = string.Format(@"{0} WHERE SD.Internal__Id__=@id or CD.[{1}]=@custId",
                                                               selectPart, m_FieldCustomerId);
            }
        }

        /// <summary>
        /// Builds the body and ORDER BY suffix for contacts outside progressive dialing.
        /// baseIntermediateRetrieval is continued with AND, so it must already end inside a WHERE
        /// condition.
        /// </summary>
        void InitializeRetrieval(string baseIntermediateRetrieval, string campSort)
        {
            // Keeps contacts whose override is neither Progressive nor Bliend. NULL is admitted
            // explicitly because the <> comparisons alone would reject it.
            string baseDialingMode = string.Format("((SD.DialingModeOverride <> {0} AND SD.DialingModeOverride <> {1}) OR SD.DialingModeOverride is null)",
                (int)ZalriRex.Admin.DataFieldsConfiguration.DialingMode.Progressive,
                (int)ZalriRex.Admin.DataFieldsConfiguration.DialingMode.Bliend);

            string baseCurrentActivity = null;
            // Without an activity filter, a contact matches when its activity equals
            // @currentActivity or is unset. Otherwise each recognised part becomes one condition,
            // the conditions are ORed, and parts with any other operator add nothing.
            if (m_CurrentActivityFilter == null || m_CurrentActivityFilter.Parts.Count == 0)
                baseCurrentActivity = " AND (SD.CurrentActivity=@currentActivity or SD.CurrentActivity is null)";
            else
            {
                List<string> baseCurrentActivityParts = new List<string>();
                for (int i = 0; i < m_CurrentActivityFilter.Parts.Count; i++)
                {
                    // Activities are told apart by a leading underscore. A constant operand is
                    // inlined as a quoted literal after EscapeSqlLiteral instead of being bound as
                    // a parameter.
                    if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.IsNull)
                        baseCurrentActivityParts.Add("SD.CurrentActivity is null");
                    else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.IsEqualTo)
                        baseCurrentActivityParts.Add("SD.CurrentActivity=@currentActivity");
                    else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.NotUserActivity)
                        baseCurrentActivityParts.Add("substring(SD.CurrentActivity,1,1) <> '_'");
                    else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.SystemActivity)
                        baseCurrentActivityParts.Add("substring(SD.CurrentActivity,1,1) = '_'");
                    else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.IsSameAsConstant)
                        baseCurrentActivityParts.Add(string.Format("SD.CurrentActivity = '{0}'", EscapeSqlLiteral(m_CurrentActivityFilter.Parts[i].Operand)));

                }
                baseCurrentActivity = string.Format(" AND ({0})", string.Join(" OR ", baseCurrentActivityParts.ToArray()));
            }

            // declareDeleted keeps rows that are not Locked and not excluded.
            // declareNotBeforeAndNotDeleted keeps non-Eligible rows whose start date is unset or
            // already past. declareEligible keeps Eligible rows inside their dial window that have
            // no target handler.
            string declareDeleted = string.Format("( (SD.State<>{0} OR SD.State is null) AND (SD.Excluded=0 OR SD.Excluded is null) )",
                                       (int)ContactState.Locked);
            string declareNotBeforeAndNotDeleted = string.Format("( (SD.State<>{0} OR SD.State is null) AND (SD.DialStartDate is null OR SD.DialStartDate<@now ))",
                                        (int)ContactState.Eligible);
            string declareEligible = string.Format("( SD.State={0} AND SD.DialStartDate<@now AND SD.DialEndDate>@now AND SD.TargetHandler is null )",
                                 (int)ContactState.Eligible);
            // A NULL or negative MaxDialAttempts means no limit; a limit of 3 admits rows with
            // TotalDialed from 0 to 2.
            string declareTotalDialedOk = "( SD.MaxDialAttempts is null OR SD.MaxDialAttempts<0 OR SD.MaxDialAttempts>SD.TotalDialed )";

            // System sort terms come first and the campaign sort breaks ties. When both are empty,
            // the suffix field is not assigned and keeps whatever value it held before.
            string baseSortOrder = SystemSortOrder();
            if (string.IsNullOrEmpty(baseSortOrder))
            {
                if (!string.IsNullOrEmpty(campSort))
                    m_BaseRetrievalCommandRequestSuffix = string.Format(@"ORDER BY {0}", campSort);
            }
            else
            {
                if (string.IsNullOrEmpty(campSort))
                    m_BaseRetrievalCommandRequestSuffix = string.Format(@"ORDER BY {0}", baseSortOrder);
                else
                    m_BaseRetrievalCommandRequestSuffix = string.Format(@"ORDER BY {0}, {1}", baseSortOrder, campSort);
            }

            // Resulting shape: base AND mode AND (activity) AND deleted AND (notBefore OR
            // eligible) AND attempts. The activity fragment brings its own leading AND, which is
            // why the format has none before {2}.
            m_BaseRetrievalCommandRequest = string.Format(@"{0} AND {1} {2} AND {3} AND ( {4} OR {5}) AND {6} ",
                                                         baseIntermediateRetrieval,
                                                         baseDialingMode,
                                                         baseCurrentActivity,
                                                         declareDeleted,
                                                         declareNotBeforeAndNotDeleted,
                                                         declareEligible,
                                                         declareTotalDialedOk);
        }

        /// <summary>
        /// Same construction as InitializeRetrieval, but it keeps only contacts whose override is
        /// Progressive or Bliend, so a NULL override is excluded, and it writes the progressive
        /// request fields.
        /// </summary>
        void InitializeProgressiveRetrieval(string baseIntermediateRetrieval, string campSort)
        {
            string baseDialingMode = string.Format("(SD.DialingModeOverride = {0} OR SD.DialingModeOverride = {1})",
                                                   (int)ZalriRex.Admin.DataFieldsConfiguration.DialingMode.Progressive,
                                                   (int)ZalriRex.Admin.DataFieldsConfiguration.DialingMode.Bliend);

            string baseCurrentActivity = null;
            // Each retrieval builder holds its own copy of this activity loop, so their behaviour
            // only matches while every copy is edited the same way.
            if (m_CurrentActivityFilter == null || m_CurrentActivityFilter.Parts.Count == 0)
                baseCurrentActivity = " AND (SD.CurrentActivity=@currentActivity or SD.CurrentActivity is null)";
            else
            {
                List<string> baseCurrentActivityParts = new List<string>();
                for (int i = 0; i < m_CurrentActivityFilter.Parts.Count; i++)
                {
                    if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.IsNull)
                        baseCurrentActivityParts.Add("SD.CurrentActivity is null");
                    else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.IsEqualTo)
                        baseCurrentActivityParts.Add("SD.CurrentActivity=@currentActivity");
                    else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.NotUserActivity)
                        baseCurrentActivityParts.Add("substring(SD.CurrentActivity,1,1) <> '_'");
                    else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.SystemActivity)
                        baseCurrentActivityParts.Add("substring(SD.CurrentActivity,1,1) = '_'");
                    else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.IsSameAsConstant)
                        baseCurrentActivityParts.Add(string.Format("SD.CurrentActivity = '{0}'", EscapeSqlLiteral(m_CurrentActivityFilter.Parts[i].Operand)));

                }
                baseCurrentActivity = string.Format(" AND ({0})", string.Join(" OR ", baseCurrentActivityParts.ToArray()));
            }
            string declareDeleted = string.Format("( (SD.State<>{0} OR SD.State is null) AND (SD.Excluded = 0 OR SD.Excluded is null) )",
                                       (int)ContactState.Locked);
            string declareNotBeforeAndNotDeleted = string.Format("( (SD.State<>{0} OR SD.State is null) AND (SD.DialStartDate is null OR SD.DialStartDate<@now ))",
                                        (int)ContactState.Eligible);
            string declareEligible = string.Format("(SD.State={0} AND SD.DialStartDate<@now AND SD.DialEndDate>@now AND SD.TargetHandler is null)",
                                 (int)ContactState.Eligible);
            string declareTotalDialedOk = "( SD.MaxDialAttempts is null OR SD.MaxDialAttempts<0 OR SD.MaxDialAttempts>SD.TotalDialed )";
            // Same ordering rule as InitializeRetrieval: system terms, then the campaign sort,
            // with the suffix left untouched when both are empty.
            string baseSortOrder = SystemSortOrder();
            if (string.IsNullOrEmpty(baseSortOrder))
            {
                if (!string.IsNullOrEmpty(campSort))
                    m_BaseProgressiveRetrievalCommandRequestSuffix = string.Format(@"ORDER BY {0}", campSort);
            }
            else
            {
                if (string.IsNullOrEmpty(campSort))
                    m_BaseProgressiveRetrievalCommandRequestSuffix = string.Format(@"ORDER BY {0}", baseSortOrder);
                else
                    m_BaseProgressiveRetrievalCommandRequestSuffix = string.Format(@"ORDER BY {0}, {1}", baseSortOrder, campSort);
            }
            m_BaseProgressiveRetrievalCommandRequest = string.Format(@"{0} AND {1} {2} AND {3} AND ( {4} OR {5} ) AND {6} ",
                                                             baseIntermediateRetrieval,
                                                             baseDialingMode,
                                                             baseCurrentActivity,
                                                             declareDeleted,
                                                             declareNotBeforeAndNotDeleted,
                                                             declareEligible,
                                                             declareTotalDialedOk);

        }
        void InitializeNonTargetedCallbacksRetrieval(string baseIntermediateRetrieval, string campSort)
        {
            string baseDialingMode = string.Format("(@dialingModeOverrideNeeded=0 OR SD.DialingModeOverride = {0} OR SD.DialingModeOverride = {1})",
                                                   (int)ZalriRex.Admin.DataFieldsConfiguration.DialingMode.Progressive,
                                                   (int)ZalriRex.Admin.DataFieldsConfiguration.DialingMode.Bliend);

            string baseCurrentActivity = null;
            if (m_CurrentActivityFilter == null || m_CurrentActivityFilter.Parts.Count == 0)
                baseCurrentActivity = " AND (SD.CurrentActivity=@currentActivity or SD.CurrentActivity is null)";
            else
            {
                List<string> baseCurrentActivityParts = new List<string>();
                for (int i = 0; i < m_CurrentActivityFilter.Parts.Count; i++)
                {
                    if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.IsNull)
                        baseCurrentActivityParts.Add("SD.CurrentActivity is null");
                    else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.IsEqualTo)
                        baseCurrentActivityParts.Add("SD.CurrentActivity=@currentActivity");
                    else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.SystemActivity)
                        baseCurrentActivityParts.Add("substring(SD.CurrentActivity,1,1) = '_'");
                    else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.NotUserActivity)
                        baseCurrentActivityParts.Add("substring(SD.CurrentActivity,1,1) <> '_'");
                    else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.IsSameAsConstant)
                        baseCurrentActivityParts.Add(string.Format("SD.CurrentActivity = '{0}'", EscapeSqlLiteral(m_CurrentActivityFilter.Parts[i].Operand)));
                }
                baseCurrentActivity = string.Format(" AND ({0})", string.Join(" OR ", baseCurrentActivityParts.ToArray()));
            }

            // This builder has no separate Locked check and no not-before alternative. Only
            // Eligible, non-excluded rows inside their dial window with no TargetHandler qualify,
            // still subject to the attempt limit.
            string declareEligible = string.Format("( ( SD.Excluded=0 OR SD.Excluded is null )AND SD.State={0} AND SD.DialStartDate<@now AND SD.DialEndDate>@now AND SD.TargetHandler is null)",
                                 (int)ContactState.Eligible);
            string declareTotalDialedOk = "( SD.MaxDialAttempts is null OR SD.MaxDialAttempts<0 OR SD.MaxDialAttempts>SD.TotalDialed )";

            // Ordering follows the same system-then-campaign rule, written to the non-targeted
            // callbacks suffix.
            string baseSortOrder = SystemSortOrder();
            if (string.IsNullOrEmpty(baseSortOrder))
            {
                if (!string.IsNullOrEmpty(campSort))
                    m_BaseNonTargetedCallbacksRetrievalCommandRequestSuffix = string.Format(@"ORDER BY {0}", campSort);
            }
            else
            {
                if (string.IsNullOrEmpty(campSort))
                    m_BaseNonTargetedCallbacksRetrievalCommandRequestSuffix = string.Format(@"ORDER BY {0}", baseSortOrder);
                else
                    m_BaseNonTargetedCallbacksRetrievalCommandRequestSuffix = string.Format(@"ORDER BY {0}, {1}", baseSortOrder, campSort);
            }


            // Shape: base AND mode AND (activity) AND eligible AND attempts, with the activity
            // fragment again carrying its own AND.
            m_BaseNonTargetedCallbacksRetrievalCommandRequest = string.Format(@"{0} AND {1} {2} AND {3} AND {4} ",
                                                                 baseIntermediateRetrieval,
                                                                 baseDialingMode,
                                                                 baseCurrentActivity,
                                                                 declareEligible,
                                                                 declareTotalDialedOk);


        }
        void InitializeTargetedCallbackRetrieval(string baseIntermediateRetrieval, string campSort)
        {
        }
        /// <summary>
        /// Targeted callbacks require a non-null TargetHandler and apply no dialing-mode or
        /// attempt-limit test. baseRetrieval is continued with WHERE, so it must not already
        /// contain one, and the activity fragment therefore has no leading AND.
        /// </summary>
        void InitializeTargetedCallbacksRetrieval(string baseRetrieval, string campSort)
        {
            string baseCurrentActivity = null;
            if (m_CurrentActivityFilter == null || m_CurrentActivityFilter.Parts.Count == 0)
                baseCurrentActivity = " (SD.CurrentActivity=@currentActivity or SD.CurrentActivity is null)";
            else
            {
                List<string> baseCurrentActivityParts = new List<string>();
                for (int i = 0; i < m_CurrentActivityFilter.Parts.Count; i++)
                {
                    if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.IsNull)
                        baseCurrentActivityParts.Add("SD.CurrentActivity is null");
                    else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.IsEqualTo)
                        baseCurrentActivityParts.Add("SD.CurrentActivity=@currentActivity");
                    else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.NotUserActivity)
                        baseCurrentActivityParts.Add("substring(SD.CurrentActivity,1,1) <> '_'");
                    else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.SystemActivity)
                        baseCurrentActivityParts.Add("substring(SD.CurrentActivity,1,1) = '_'");
                    else if (m_CurrentActivityFilter.Parts[i].Operator == OperatorsHelper.OperatorType.IsSameAsConstant)
                        baseCurrentActivityParts.Add(string.Format("SD.CurrentActivity = '{0}'", EscapeSqlLiteral(m_CurrentActivityFilter.Parts[i].Operand)));
                }
                baseCurrentActivity = string.Format(" ({0})", string.Join(" OR ", baseCurrentActivityParts.ToArray()));
            }
            string declareDeleted = string.Format("( (SD.State<>{0} OR SD.State is null) AND (SD.Excluded=0 OR SD.Excluded is null ))",
                                                  (int)ContactState.Locked);
            string declareEligible = string.Format("(SD.State={0} AND SD.DialStartDate<@now AND SD.DialEndDate>@now AND SD.TargetHandler is not null)",
                                 (int)ContactState.Eligible);

            // Same system-then-campaign ordering, stored in the targeted callbacks suffix.
            string baseSortOrder = SystemSortOrder();
            if (string.IsNullOrEmpty(baseSortOrder))
            {
                if (!string.IsNullOrEmpty(campSort))
                    m_BaseTargetedCallbacksRetrievalCommandRequestSuffix = string.Format(@"ORDER BY {0}", campSort);
            }
            else
            {
                if (string.IsNullOrEmpty(campSort))
                    m_BaseTargetedCallbacksRetrievalCommandRequestSuffix = string.Format(@"ORDER BY {0}", baseSortOrder);
                else
                    m_BaseTargetedCallbacksRetrievalCommandRequestSuffix = string.Format(@"ORDER BY {0}, {1}", baseSortOrder, campSort);
            }
            m_BaseTargetedCallbacksRetrievalCommandRequest = string.Format(@"{0} WHERE {1} AND {2} AND {3} ",
                                                                 baseRetrieval,
                                                                 baseCurrentActivity,
                                                                 declareDeleted,
                                                                 declareEligible);
        }

        /// <summary>
        /// Locks each row of the system data table that is not already Locked and saves the prior
        /// state in PreviousState. The guard stops a second lock from overwriting PreviousState
        /// with Locked. In the SET clause, State on the right-hand side is the value before the
        /// update.
        /// </summary>
        void InitializeLockCommand()
        {
            m_BaseLockCommandRequest = string.Format("update [{0}] set State={1}, [PreviousState]=State where State<>{1}", m_SystemDataTable, (int)ContactState.Locked);
        }
        /// <summary>
        /// Undoes the lock by restoring PreviousState on Locked rows only, so it depends on the
        /// lock command having saved that value.
        /// </summary>
        void InitializeUnlockCommand()
        {
            m_BaseUnlockCommandRequest = string.Format("update [{0}] set State=[PreviousState] where State={1}", m_SystemDataTable, (int)ContactState.Locked);
        }

        /// <summary>
        /// Command names carry the campaign id as a suffix; for example, id 12 gives
        /// InternalSetNewActivity12. m_CampaignId must therefore be set before these initializers
        /// run.
        /// </summary>
        void InitializeSetNewActivity()
        {
            m_BaseSetNewActivityRequest = "InternalSetNewActivity" + m_CampaignId;
        }

        void InitializeCallbackRequest()
        {
            m_BaseSetCallbackRequest= "InternalSetCallback" + m_CampaignId;
        }

        void InitializeRetryAtRequest()
        {
            m_BaseSetRetryAtRequest= "InternalSetRetryAt" + m_CampaignId;
        }

        void InitializeRetryNotBeforeRequest()
        {
            m_BaseSetRetryNotBeforeRequest= "InternalSetRetryNotBefore" + m_CampaignId;
        }

        /// <summary>
        /// Sets two names for the same campaign: the general do-not-retry command and its Agent
        /// variant.
        /// </summary>
        void InitializeDoNotRetryRequest()
        {
            m_BaseSetDoNotRetryRequest = "InternalSetDoNotRetry" + m_CampaignId;
            m_BaseSetDoNotRetryAgentRequest = "InternalSetDoNotRetryAgent" + m_CampaignId;
        }

    }
}
