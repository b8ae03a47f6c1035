/*
 * Builds the text of a SQL Server WHERE condition for selecting contacts, together with the
 * SqlParameter objects that text refers to, from two filter descriptions. The user filter's parts
 * test CD columns, and each part may be wrapped in a quota-progress calculation. The system
 * filter's parts test SD columns, appointment functions in another database, or quota combinations
 * spread over several fields. BaseRetrievalFilterPart walks the user parts first and then the
 * system parts, appending each clause to one StringBuilder and joining clauses with AND or OR
 * according to each part's And flag. Every literal operand becomes a parameter appended to the
 * shared m_filterParams list, named from that list's current Count so names stay distinct while
 * entries are only appended. SkillsRequirement parts also feed the three m_Skill lists, and the
 * method returns null when neither filter has any part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZalriRex.Admin;
using static ZalriRex.Admin.DataFilter;
using System.Data.SqlClient;

namespace ZalriRex.Dialer
{
    public partial class SqlContactsProvider : BaseDBContactsDataSource10
    {
        string BaseRetrievalFilterPart()
        {
            // The quota delays are added first, as integer parameters, before any filter part is
            // read. In the SQL built below they appear only inside dbo.AvgProgress calls, yet they
            // are added even when no quota calculation ends up in the text.
            m_filterParams.Add(CreateParam("@minDate", DataFieldsConfiguration.DBTypes.ftInteger, m_QuotasMinimumDelay));
            // Every generated AvgProgress call passes its arguments in the order quota parameter,
            // @now, @minDate, @maxDate, granularity. Renaming either parameter here means changing
            // every such call in both loops below.
            m_filterParams.Add(CreateParam("@maxDate", DataFieldsConfiguration.DBTypes.ftInteger, m_QuotasMaximumDelay));

            // This one variable is shared by all parts. Each branch assigns it right before
            // reading ParameterName, so no part ever reads a value left behind by an earlier part.
            SqlParameter pszFilterField;
            // Holds the QuotaId parameter for the current quota expression. In the user loop it is
            // found by name or created; in the system loop a fresh one is created for each
            // qualifying field.
            SqlParameter pszQuotaField;
            //define filter
            StringBuilder strFilter = null;
            // strFilter stays null unless a filter with at least one part is present. The system
            // block below uses that null to decide whether it has to wrap an earlier user
            // condition.
            if (m_UserFilter != null)
            {
                // A user filter with an empty Parts list is treated exactly like a missing one and
                // contributes no text at all.
                if (m_UserFilter.Parts.Count > 0)
                {
                    // 512 is only the starting capacity; the builder grows as needed, and the
                    // quota expressions alone can run to several hundred characters each.
                    strFilter = new StringBuilder(512);

                    // Parts are emitted in list order with no parentheses around them, so SQL
                    // operator precedence decides the grouping. AND binds tighter than OR, which
                    // means parts A AND B OR C evaluate as (A AND B) OR C.
                    for (int i = 0; i < m_UserFilter.Parts.Count; i++)
                    {
                        // When OperandIsField is set, Operand names a column rather than holding a
                        // value. Column operands are written into the SQL text, while literal
                        // operands are bound as parameters.
                        bool bFilterFieldOperand = m_UserFilter.Parts[i].OperandIsField;

                        //if quota calculation is requested
                        if (m_UserFilter.Parts[i].Aggregator != DataFilter.Aggregator.None)
                        {
                            // The QuotaId parameter is keyed by the field name: FieldName Region
                            // gives @quotaRegion. Its value is the field name itself as text, and
                            // the generated SQL compares that value against QuotaId.
                            string strQuotParamName = string.Format("@quota{0}", m_UserFilter.Parts[i].FieldName);
                            // The name is looked up before creating anything, so several parts on
                            // the same field share one @quota parameter instead of adding the same
                            // name twice. string.Equals is ordinal here, so names that differ only
                            // in case count as different.
                            pszQuotaField = m_filterParams.FirstOrDefault(p => p.ParameterName.Equals(strQuotParamName));
                            if (pszQuotaField == null)
                            {
                                // A new parameter is created only for the first part on a given
                                // field; later parts on that field find it through the lookup
                                // above.
                                pszQuotaField = CreateParam(strQuotParamName, DataFieldsConfiguration.DBTypes.ftText, m_UserFilter.Parts[i].FieldName);
                                m_filterParams.Add(pszQuotaField);
                            }
                            // strCalculation becomes one SQL expression that yields the contact's
                            // progress for this quota on a scale where 100 marks the threshold.
                            // Which form it takes depends on m_QuotasGranularity and on
                            // m_QuotasTimeRelatedFieldIsNow.
                            string strCalculation = null;
                            // A positive granularity selects time-sliced quota rows, through
                            // dbo.GetTimeSequence or dbo.AvgProgress. A granularity of zero or
                            // below falls back to the summary rows whose Sequence is -1.
                            if (m_QuotasGranularity > 0)
                            {
                                // When the time field is "now" and the minimum delay is positive,
                                // progress is the constant 100 for every contact. Each comparison
                                // then reduces to comparing 100, or 100 times Target, with the
                                // operand, and the percentage forms of IsEmpty can never match.
                                if (m_QuotasTimeRelatedFieldIsNow && m_QuotasMinimumDelay>0)
                                {
                                    // The value is interpolated with no placeholders, so the
                                    // result is just the literal text (100).
                                    strCalculation = $"(100)";
                                }
                                else if (m_QuotasTimeRelatedFieldIsNow)
                                {
                                    // A CD value of 0 yields null, which makes the whole quota
                                    // test unknown for that contact. A null CD value only accepts
                                    // a time-slice row that is already at or above 100, and
                                    // otherwise yields 99: a stored 120 gives 120, while a stored
                                    // 80 or no row gives 99. Any other CD value takes the slice's
                                    // RelativeProgress, or 0 when no row matches the slice
                                    // computed from m_QuotasTimerelatedField and the granularity.
                                    strCalculation = $@"(CASE WHEN CD.[{m_UserFilter.Parts[i].FieldName}]=0 THEN 
                                                CAST(null as int) 
                                            WHEN CD.[{m_UserFilter.Parts[i].FieldName}] is null then 
                                                    COALESCE((SELECT RelativeProgress FROM {m_QuotasTable} WHERE QuotaId = {pszQuotaField.ParameterName} and 100 <= RelativeProgress and dbo.GetTimeSequence({m_QuotasTimerelatedField}, {m_QuotasGranularity}) = Sequence), 99)
                                            ELSE 
                                                    COALESCE((SELECT RelativeProgress FROM {m_QuotasTable} WHERE QuotaId = {pszQuotaField.ParameterName} and dbo.GetTimeSequence({m_QuotasTimerelatedField}, {m_QuotasGranularity}) = Sequence), 0) 
                                            END)";
                                }
                                else
                                {
                                    // A CD value of 0 yields null. If m_QuotasTimerelatedField is
                                    // null, an AvgProgress of 100 or more is used as it is; a
                                    // lower one is averaged with 99 for a null CD value or with 0
                                    // for a set one, so 60 gives 79.5 or 30. If the time field is
                                    // set, a null CD value always averages with a slice of 100 or
                                    // more, or with 99 when there is none. A set CD value keeps an
                                    // average of 100 or more, and otherwise averages it with the
                                    // slice or 0, so an average of 60 and a slice of 40 give 50.
                                    strCalculation = $@"CASE WHEN CD.[{m_UserFilter.Parts[i].FieldName}]=0 THEN 
                                        CAST(null as int) 
                                    WHEN CD.[{m_UserFilter.Parts[i].FieldName}] is null then 
                                        CASE WHEN {m_QuotasTimerelatedField} is null THEN
                                            CASE WHEN dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity}) >= 100 THEN 
                                                dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity}) 
                                            ELSE 
                                                (99.0 + dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity})) / 2.0
                                            END
                                        ELSE
                                            (dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity}) + COALESCE((SELECT RelativeProgress FROM {m_QuotasTable} WHERE QuotaId = {pszQuotaField.ParameterName} and 100 <= RelativeProgress and dbo.GetTimeSequence({m_QuotasTimerelatedField}, {m_QuotasGranularity}) = Sequence), 99) ) /2.0
                                        END
                                    ELSE 
                                        CASE WHEN {m_QuotasTimerelatedField} is null THEN
                                            CASE WHEN dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity}) >= 100 THEN 
                                                dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity}) 
                                            ELSE 
                                                (0.0 + dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity})) / 2.0
                                            END
                                        ELSE
                                            CASE WHEN dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity}) >= 100 THEN 
                                                dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity}) 
                                            ELSE 
                                                (dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity}) + COALESCE((SELECT RelativeProgress FROM {m_QuotasTable} WHERE QuotaId = {pszQuotaField.ParameterName} and dbo.GetTimeSequence({m_QuotasTimerelatedField}, {m_QuotasGranularity}) = Sequence), 0) ) / 2.0
                                            END
                                        END                                           
                                    END";
                                }
                            }
                            else
                            {
                                // Without granularity, only the summary rows with Sequence = -1
                                // are read. A CD value of 0 gives null. A null CD value takes
                                // RelativeProgress only when it is at least 100 and otherwise
                                // gives 99; any other value takes RelativeProgress, or 0 when the
                                // row is missing. A stored 85 therefore yields 99 for a null CD
                                // value and 85 for a set one.
                                strCalculation = $@"CASE WHEN CD.[{m_UserFilter.Parts[i].FieldName}]=0 THEN 
                                        CAST(null as int) 
                                    WHEN CD.[{m_UserFilter.Parts[i].FieldName}] is null then 
                                        COALESCE((SELECT RelativeProgress FROM {m_QuotasTable} WHERE QuotaId = {pszQuotaField.ParameterName} and 100 <= RelativeProgress and Sequence = -1), 99)
                                    ELSE 
                                        COALESCE((SELECT RelativeProgress FROM {m_QuotasTable} WHERE QuotaId = {pszQuotaField.ParameterName} and Sequence=-1), 0)
                                    END";
                            }

                            //simple quota existance
                            #region simple quota existance
                            if (m_UserFilter.Parts[i].Operator == OperatorsHelper.OperatorType.IsNotEmpty)
                            {
                                // IsNotEmpty and IsEmpty never read an operand; they only ask
                                // whether the chosen quota expression is null. The Avg forms
                                // multiply by the Target of the Sequence = -1 row, so a missing
                                // target row also makes the expression null.
                                if (m_UserFilter.Parts[i].Aggregator == DataFilter.Aggregator.AvgCompleted)
                                    strFilter.AppendFormat("not {0}*(SELECT Target from {1} where QuotaId = {2} and Sequence = -1) is null ", strCalculation, m_QuotasTable, pszQuotaField.ParameterName);
                                else if (m_UserFilter.Parts[i].Aggregator == DataFilter.Aggregator.AvgWaiting)
                                    strFilter.AppendFormat("not (100-{0})*(SELECT Target from {1} where QuotaId = {2} and Sequence = -1) is null ", strCalculation, m_QuotasTable, pszQuotaField.ParameterName);
                                else if (m_UserFilter.Parts[i].Aggregator == DataFilter.Aggregator.PercentageCompleted)
                                    strFilter.AppendFormat("not {0} is null ", strCalculation);
                                else if (m_UserFilter.Parts[i].Aggregator == DataFilter.Aggregator.PercentageWaiting)
                                    strFilter.AppendFormat("not 100-{0} is null ", strCalculation);
                            }
                            else if (m_UserFilter.Parts[i].Operator == OperatorsHelper.OperatorType.IsEmpty)
                            {
                                // This block mirrors the IsNotEmpty block without the leading not.
                                // Take progress 30 and Target 200 under AvgWaiting: (100-30)*200 =
                                // 14000, which is not null, so the clause is false for that
                                // contact.
                                if (m_UserFilter.Parts[i].Aggregator == DataFilter.Aggregator.AvgCompleted)
                                    strFilter.AppendFormat("{0}*(SELECT Target from {1} where QuotaId = {2} and Sequence = -1) is null ", strCalculation, m_QuotasTable, pszQuotaField.ParameterName);
                                else if (m_UserFilter.Parts[i].Aggregator == DataFilter.Aggregator.AvgWaiting)
                                    strFilter.AppendFormat("(100-{0})*(SELECT Target from {1} where QuotaId = {2} and Sequence = -1) is null ", strCalculation, m_QuotasTable, pszQuotaField.ParameterName);
                                else if (m_UserFilter.Parts[i].Aggregator == DataFilter.Aggregator.PercentageCompleted)
                                    strFilter.AppendFormat("{0} is null ", strCalculation);
                                else if (m_UserFilter.Parts[i].Aggregator == DataFilter.Aggregator.PercentageWaiting)
                                    strFilter.AppendFormat("(100-{0}) is null ", strCalculation);
                            }
                            #endregion
                            else
                            {
                                // Only the six plain comparison operators get a SQL symbol for
                                // aggregated parts. Any other operator leaves strOperator null,
                                // and AppendFormat then writes it as empty text.
                                string strOperator = null;
                                #region operator
                                // The symbol is written between the quota expression and the
                                // operand, which the aggregator switch below appends as two
                                // separate pieces.
                                switch (m_UserFilter.Parts[i].Operator)
                                {
                                    case OperatorsHelper.OperatorType.Equal:
                                        strOperator = "=";
                                        break;
                                    case OperatorsHelper.OperatorType.Less:
                                        strOperator = "<";
                                        break;
                                    case OperatorsHelper.OperatorType.LessOrEqual:
                                        strOperator = "<=";
                                        break;
                                    case OperatorsHelper.OperatorType.NotEqual:
                                        strOperator = "<>";
                                        break;
                                    case OperatorsHelper.OperatorType.Greater:
                                        strOperator = ">";
                                        break;
                                    case OperatorsHelper.OperatorType.GreaterOrEqual:
                                        strOperator = ">=";
                                        break;
                                }
                                #endregion

                                // The aggregator chooses the left side of the test. AvgCompleted
                                // is progress times Target, AvgWaiting is (100 - progress) times
                                // Target, PercentageCompleted is progress itself, and
                                // PercentageWaiting is 100 - progress. The right side is a column
                                // or a fresh parameter, chosen the same way as in the
                                // non-aggregated branch.
                                switch (m_UserFilter.Parts[i].Aggregator)
                                {
                                    case DataFilter.Aggregator.AvgCompleted:
                                        {
                                            // The placeholders are filled as {0} expression, {2}
                                            // quota table, {3} quota parameter and {1} operator,
                                            // with the operator written last so the operand can
                                            // follow it. Progress 40, Target 500 and operator >
                                            // give 40*500 > operand, which is 20000 > operand.
                                            strFilter.AppendFormat("{0}*(SELECT Target from {2} where QuotaId = {3} and Sequence = -1) {1} ", strCalculation, strOperator, m_QuotasTable, pszQuotaField.ParameterName);
                                            // A column operand that starts with SD.[ is copied as
                                            // written so it can refer to an SD column. Any other
                                            // column name is wrapped as CD.[name].
                                            if (bFilterFieldOperand)
                                            {
                                                // Check if it's filtered basing on a field of another table
                                                if (m_UserFilter.Parts[i].Operand.StartsWith("SD.[")) {
                                                    strFilter.AppendFormat("{0} ", m_UserFilter.Parts[i].Operand);
                                                }
                                                else {
                                                    strFilter.AppendFormat("CD.[{0}] ", m_UserFilter.Parts[i].Operand);
                                                }
                                            }
                                            else
                                            {
                                                // The parameter is named from the list size before
                                                // it is added: with 4 entries present it becomes
                                                // @filter4, and the next one becomes @filter5. Its
                                                // SQL type follows the part's DBType.
                                                pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), m_UserFilter.Parts[i].DBType, m_UserFilter.Parts[i].Operand);
                                                m_filterParams.Add(pszFilterField);
                                                // The trailing space keeps this clause separate from
                                                // the connector or clause that follows.
                                                strFilter.AppendFormat("{0} ", pszFilterField.ParameterName);
                                            }
                                        }
                                        break;
                                    case DataFilter.Aggregator.AvgWaiting:
                                        {
                                            // AvgWaiting uses (100 - progress) times Target. With
                                            // progress 30 and Target 200 the left side is 70*200 =
                                            // 14000, which is then compared with the operand.
                                            strFilter.AppendFormat("(100 -{0})*(SELECT Target from {2} where QuotaId = {3} and Sequence = -1) {1} ", strCalculation, strOperator, m_QuotasTable, pszQuotaField.ParameterName);
                                            if (bFilterFieldOperand)
                                            {
                                                // Check if it's filtered basing on a field of another table
                                                if (m_UserFilter.Parts[i].Operand.StartsWith("SD.[")) {
                                                    strFilter.AppendFormat("{0} ", m_UserFilter.Parts[i].Operand);
                                                }
                                                else {
                                                    strFilter.AppendFormat("CD.[{0}] ", m_UserFilter.Parts[i].Operand);
                                                }
                                            }
                                            else
                                            {
                                                // The naming rule is the same as for AvgCompleted.
                                                // The parameter is added to the list before its name
                                                // goes into the text, so within this loop the list
                                                // order follows the order in which names appear.
                                                pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), m_UserFilter.Parts[i].DBType, m_UserFilter.Parts[i].Operand);
                                                m_filterParams.Add(pszFilterField);
                                                strFilter.AppendFormat("{0} ", pszFilterField.ParameterName);
                                            }
                                        }
                                        break;
                                    case DataFilter.Aggregator.PercentageCompleted:
                                        {
                                            // PercentageCompleted compares the raw progress. A
                                            // progress of 79.5 tested with >= against a parameter
                                            // of 75 passes.
                                            strFilter.AppendFormat("{0} {1} ", strCalculation, strOperator);
                                            if (bFilterFieldOperand)
                                            {
                                                // Check if it's filtered basing on a field of another table
                                                if (m_UserFilter.Parts[i].Operand.StartsWith("SD.[")) {
                                                    strFilter.AppendFormat("{0} ", m_UserFilter.Parts[i].Operand);
                                                }
                                                else {
                                                    strFilter.AppendFormat("CD.[{0}] ", m_UserFilter.Parts[i].Operand);
                                                }
                                            }
                                            else
                                            {
                                                pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), m_UserFilter.Parts[i].DBType, m_UserFilter.Parts[i].Operand);
                                                m_filterParams.Add(pszFilterField);
                                                strFilter.AppendFormat("{0} ", pszFilterField.ParameterName);
                                            }
                                        }
                                        break;
                                    case DataFilter.Aggregator.PercentageWaiting:
                                        {
                                            // PercentageWaiting compares 100 minus progress. A
                                            // progress of 79.5 gives 20.5, so a test of < 25
                                            // passes and a test of > 25 fails.
                                            strFilter.AppendFormat("(100 - {0}) {1} ", strCalculation, strOperator);
                                            if (bFilterFieldOperand)
                                            {
                                                // Check if it's filtered basing on a field of another table
                                                if (m_UserFilter.Parts[i].Operand.StartsWith("SD.[")) {
                                                    strFilter.AppendFormat("{0} ", m_UserFilter.Parts[i].Operand);
                                                }
                                                else {
                                                    strFilter.AppendFormat("CD.[{0}] ", m_UserFilter.Parts[i].Operand);
                                                }
                                            }
                                            else
                                            {
                                                pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), m_UserFilter.Parts[i].DBType, m_UserFilter.Parts[i].Operand);
                                                m_filterParams.Add(pszFilterField);
                                                strFilter.AppendFormat("{0} ", pszFilterField.ParameterName);
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                        else
                        {
                            #region no aggregation
                            // Without aggregation, each part tests CD.[FieldName] directly.
                            // Comparison and LIKE operators take an operand; the emptiness, truth,
                            // date-versus-now and list operators build their text from the field
                            // alone or from the list in Operand.
                            switch (m_UserFilter.Parts[i].Operator)
                            {
                                case OperatorsHelper.OperatorType.Equal:
                                    {
                                        // A column operand gives a column-to-column test:
                                        // FieldName City with operand HomeCity produces CD.[City]
                                        // = CD.[HomeCity]. An operand starting with SD.[ is used
                                        // as written, giving CD.[City] = SD.[...].
                                        if (bFilterFieldOperand)
                                        {
                                            // Check if it's filtered basing on a field of another table
                                            if (m_UserFilter.Parts[i].Operand.StartsWith("SD.[")) {
                                                strFilter.AppendFormat("CD.[{0}] = {1} ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                            else {
                                                strFilter.AppendFormat("CD.[{0}] = CD.[{1}] ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                        }
                                        else
                                        {
                                            // A literal operand is bound as a parameter of the
                                            // part's DBType, producing text such as CD.[City] =
                                            // @filter3. An equality against a null field is
                                            // unknown, so rows where the field is null do not
                                            // pass.
                                            pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), m_UserFilter.Parts[i].DBType, m_UserFilter.Parts[i].Operand);
                                            m_filterParams.Add(pszFilterField);
                                            strFilter.AppendFormat("CD.[{0}] = {1} ", m_UserFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                        }
                                    }
                                    break;
                                // LessMinutesWithoutCalling shares the plain < output. No minute
                                // arithmetic is added, so the operand is compared with the field
                                // value as given.
                                case OperatorsHelper.OperatorType.Less:
                                case OperatorsHelper.OperatorType.LessMinutesWithoutCalling:
                                    {
                                        if (bFilterFieldOperand)
                                        {
                                            // Check if it's filtered basing on a field of another table
                                            if (m_UserFilter.Parts[i].Operand.StartsWith("SD.[")) {
                                                strFilter.AppendFormat("CD.[{0}] < {1} ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                            else {
                                                strFilter.AppendFormat("CD.[{0}] < CD.[{1}] ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                        }
                                        else
                                        {
                                            // With 2 entries already in the list, operand 18 on
                                            // field Age becomes @filter2 and the text becomes
                                            // CD.[Age] < @filter2.
                                            pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), m_UserFilter.Parts[i].DBType, m_UserFilter.Parts[i].Operand);
                                            m_filterParams.Add(pszFilterField);
                                            strFilter.AppendFormat("CD.[{0}] < {1} ", m_UserFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                        }
                                    }
                                    break;
                                // <= follows the same three-way choice as <: an SD.[ column as
                                // written, a CD column, or a parameter of the part's DBType.
                                case OperatorsHelper.OperatorType.LessOrEqual:
                                    {
                                        if (bFilterFieldOperand)
                                        {
                                            // Check if it's filtered basing on a field of another table
                                            if (m_UserFilter.Parts[i].Operand.StartsWith("SD.[")) {
                                                strFilter.AppendFormat("CD.[{0}] <= {1} ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                            else {
                                                strFilter.AppendFormat("CD.[{0}] <= CD.[{1}] ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                        }
                                        else
                                        {
                                            pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), m_UserFilter.Parts[i].DBType, m_UserFilter.Parts[i].Operand);
                                            m_filterParams.Add(pszFilterField);
                                            strFilter.AppendFormat("CD.[{0}] <= {1} ", m_UserFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                        }
                                    }
                                    break;
                                // IsEmptyQuotas tests whether the field equals 0. That is the same
                                // value that makes the quota calculations above return null.
                                case OperatorsHelper.OperatorType.IsEmptyQuotas:
                                    {
                                        strFilter.AppendFormat("CD.[{0}] = 0 ", m_UserFilter.Parts[i].FieldName);
                                    }
                                    break;
                                // IsNotEmpty and IsEmpty test only for SQL null, so an empty
                                // string counts as not empty here.
                                case OperatorsHelper.OperatorType.IsNotEmpty:
                                    {
                                        strFilter.AppendFormat("not CD.[{0}] is null ", m_UserFilter.Parts[i].FieldName);
                                    }
                                    break;
                                case OperatorsHelper.OperatorType.IsEmpty:
                                    {
                                        strFilter.AppendFormat("CD.[{0}] is null ", m_UserFilter.Parts[i].FieldName);
                                    }
                                    break;
                                // This operator matches only the empty string ''. For a null field
                                // the comparison is unknown, so the row is excluded.
                                case OperatorsHelper.OperatorType.IsEmptyOrEmptyStringValue:
                                    {
                                        strFilter.AppendFormat("CD.[{0}]='' ", m_UserFilter.Parts[i].FieldName);
                                    }
                                    break;
                                // NotEmptyString keeps null fields and non-empty strings and
                                // excludes only ''. EmptyString below keeps null and '', and
                                // NotEmptyNotEmptyString requires a value that is also not ''.
                                case OperatorsHelper.OperatorType.NotEmptyString:
                                    {
                                        strFilter.AppendFormat("(CD.[{0}] is null OR CD.[{0}]<>'') ", m_UserFilter.Parts[i].FieldName);
                                    }
                                    break;
                                case OperatorsHelper.OperatorType.EmptyString:
                                    {
                                        strFilter.AppendFormat("(CD.[{0}] is null OR CD.[{0}]='') ", m_UserFilter.Parts[i].FieldName);
                                    }
                                    break;
                                case OperatorsHelper.OperatorType.NotEmptyNotEmptyString:
                                    {
                                        strFilter.AppendFormat("(not CD.[{0}] is null and CD.[{0}]<>'') ", m_UserFilter.Parts[i].FieldName);
                                    }
                                    break;
                                // IsTrue compares with 1, so a field holding 1 passes and a field
                                // holding 0 or null fails.
                                case OperatorsHelper.OperatorType.IsTrue:
                                    {
                                        strFilter.AppendFormat("CD.[{0}]=1 ", m_UserFilter.Parts[i].FieldName);
                                    }
                                    break;
                                // Like passes its operand straight to SQL LIKE. Wildcards such as
                                // % and _ must therefore already be in the parameter value or the
                                // column: a value of 06% matches texts that start with 06.
                                case OperatorsHelper.OperatorType.Like:
                                    {
                                        if (bFilterFieldOperand)
                                        {
                                            // Check if it's filtered basing on a field of another table
                                            if (m_UserFilter.Parts[i].Operand.StartsWith("SD.[")) {
                                                strFilter.AppendFormat("CD.[{0}] like {1} ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                            else {
                                                strFilter.AppendFormat("CD.[{0}] like CD.[{1}] ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                        }
                                        else
                                        {
                                            pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), m_UserFilter.Parts[i].DBType, m_UserFilter.Parts[i].Operand);
                                            m_filterParams.Add(pszFilterField);
                                            strFilter.AppendFormat("CD.[{0}] like {1} ", m_UserFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                        }
                                    }
                                    break;
                                // NOT LIKE on a null field is unknown, so rows with a null field
                                // are excluded here as well as rows that match the pattern.
                                case OperatorsHelper.OperatorType.NotLike:
                                    {
                                        if (bFilterFieldOperand)
                                        {
                                            // Check if it's filtered basing on a field of another table
                                            if (m_UserFilter.Parts[i].Operand.StartsWith("SD.[")) {
                                                strFilter.AppendFormat("CD.[{0}] not like {1} ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                            else {
                                                strFilter.AppendFormat("CD.[{0}] not like CD.[{1}] ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                        }
                                        else
                                        {
                                            pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), m_UserFilter.Parts[i].DBType, m_UserFilter.Parts[i].Operand);
                                            m_filterParams.Add(pszFilterField);
                                            strFilter.AppendFormat("CD.[{0}] not like {1} ", m_UserFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                        }
                                    }
                                    break;
                                // <> also drops rows where either side is null, because a
                                // comparison with null is unknown rather than true.
                                case OperatorsHelper.OperatorType.NotEqual:
                                    {
                                        if (bFilterFieldOperand)
                                        {
                                            // Check if it's filtered basing on a field of another table
                                            if (m_UserFilter.Parts[i].Operand.StartsWith("SD.[")) {
                                                strFilter.AppendFormat("CD.[{0}] <> {1} ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                            else {
                                                strFilter.AppendFormat("CD.[{0}] <> CD.[{1}] ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                        }
                                        else
                                        {
                                            pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), m_UserFilter.Parts[i].DBType, m_UserFilter.Parts[i].Operand);
                                            m_filterParams.Add(pszFilterField);
                                            strFilter.AppendFormat("CD.[{0}] <> {1} ", m_UserFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                        }
                                    }
                                    break;
                                // GreaterMinutesWithoutCalling shares the plain > output,
                                // mirroring how LessMinutesWithoutCalling is paired with Less
                                // above.
                                case OperatorsHelper.OperatorType.Greater:
                                case OperatorsHelper.OperatorType.GreaterMinutesWithoutCalling:
                                    {
                                        if (bFilterFieldOperand)
                                        {
                                            // Check if it's filtered basing on a field of another table
                                            if (m_UserFilter.Parts[i].Operand.StartsWith("SD.[")) {
                                                strFilter.AppendFormat("CD.[{0}] > {1} ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                            else {
                                                strFilter.AppendFormat("CD.[{0}] > CD.[{1}] ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                        }
                                        else
                                        {
                                            // A literal operand becomes a parameter of the part's
                                            // DBType. For a date field, the parameter value is
                                            // therefore converted as a date by CreateParam, not as
                                            // a count of minutes.
                                            pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), m_UserFilter.Parts[i].DBType, m_UserFilter.Parts[i].Operand);
                                            m_filterParams.Add(pszFilterField);
                                            strFilter.AppendFormat("CD.[{0}] > {1} ", m_UserFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                        }
                                    }
                                    break;
                                case OperatorsHelper.OperatorType.GreaterOrEqual:
                                    {
                                        if (bFilterFieldOperand)
                                        {
                                            // Check if it's filtered basing on a field of another table
                                            if (m_UserFilter.Parts[i].Operand.StartsWith("SD.[")) {
                                                strFilter.AppendFormat("CD.[{0}] >= {1} ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                            else {
                                                strFilter.AppendFormat("CD.[{0}] >= CD.[{1}] ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                        }
                                        else
                                        {
                                            pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), m_UserFilter.Parts[i].DBType, m_UserFilter.Parts[i].Operand);
                                            m_filterParams.Add(pszFilterField);
                                            strFilter.AppendFormat("CD.[{0}] >= {1} ", m_UserFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                        }
                                    }
                                    break;
                                // The field is compared with SQL Server's getdate(), so the
                                // server's clock decides, and no operand is read.
                                case OperatorsHelper.OperatorType.GreaterThanDateTime:
                                    {
                                        strFilter.AppendFormat("CD.[{0}] > getdate() ", m_UserFilter.Parts[i].FieldName);
                                    }
                                    break;
                                // LessThanDateTime keeps rows whose field lies before the server's
                                // current time; a null field is unknown and excluded.
                                case OperatorsHelper.OperatorType.LessThanDateTime:
                                    {
                                        strFilter.AppendFormat("CD.[{0}] < getdate() ", m_UserFilter.Parts[i].FieldName);
                                    }
                                    break;
                                // LessCurrTimeMinutes keeps rows whose field lies more than N
                                // minutes in the past: a field of 10:00, now 10:45 and N 30 give
                                // DATEDIFF 45 > 30. A literal N is always bound as an integer,
                                // whatever DBType says.
                                case OperatorsHelper.OperatorType.LessCurrTimeMinutes:
                                    {
                                        if (bFilterFieldOperand)
                                        {
                                            // Check if it's filtered basing on a field of another table
                                            if (m_UserFilter.Parts[i].Operand.StartsWith("SD.[")) {
                                                strFilter.AppendFormat("DATEDIFF( minute, CD.[{0}], getdate()) > {1} ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                            else {
                                                strFilter.AppendFormat("DATEDIFF( minute, CD.[{0}], getdate()) > CD.[{1}] ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                        }
                                        else
                                        {
                                            // The parameter type is forced to integer because N is
                                            // a number of minutes, not a value of the field's own
                                            // type.
                                            pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), DataFieldsConfiguration.DBTypes.ftInteger, m_UserFilter.Parts[i].Operand);
                                            m_filterParams.Add(pszFilterField);
                                            strFilter.AppendFormat("DATEDIFF( minute, CD.[{0}], getdate()) > {1} ", m_UserFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                        }
                                    }
                                    break;
                                // CurrTimeLessMinutes swaps the DATEDIFF arguments, so it keeps
                                // rows more than N minutes in the future: a field of 11:30, now
                                // 10:45 and N 30 give 45 > 30.
                                case OperatorsHelper.OperatorType.CurrTimeLessMinutes:
                                    {
                                        if (bFilterFieldOperand)
                                        {
                                            // Check if it's filtered basing on a field of another table
                                            if (m_UserFilter.Parts[i].Operand.StartsWith("SD.[")) {
                                                strFilter.AppendFormat("DATEDIFF( minute, getdate(), CD.[{0}]) > {1} ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                            else {
                                                strFilter.AppendFormat("DATEDIFF( minute, getdate(), CD.[{0}]) > CD.[{1}] ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                        }
                                        else
                                        {
                                            pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), DataFieldsConfiguration.DBTypes.ftInteger, m_UserFilter.Parts[i].Operand);
                                            m_filterParams.Add(pszFilterField);
                                            strFilter.AppendFormat("DATEDIFF( minute, getdate(), CD.[{0}]) > {1} ", m_UserFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                        }
                                    }
                                    break;
                                // GreaterCurrTimeMinutes compares against -N, so it keeps rows
                                // earlier than N minutes ahead of now. A field of 11:00 with now
                                // 10:45 and N 30 gives -15 > -30, which passes; a field of 11:30
                                // gives -45 and fails.
                                case OperatorsHelper.OperatorType.GreaterCurrTimeMinutes:
                                    {
                                        if (bFilterFieldOperand)
                                        {
                                            // Check if it's filtered basing on a field of another table
                                            if (m_UserFilter.Parts[i].Operand.StartsWith("SD.[")) {
                                                strFilter.AppendFormat("DATEDIFF( minute, CD.[{0}], getdate()) > -{1} ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                            else {
                                                strFilter.AppendFormat("DATEDIFF( minute, CD.[{0}], getdate()) > -CD.[{1}] ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                        }
                                        else
                                        {
                                            // Putting a minus sign before the parameter name
                                            // negates its value in SQL, so a parameter holding 30
                                            // compares against -30.
                                            pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), DataFieldsConfiguration.DBTypes.ftInteger, m_UserFilter.Parts[i].Operand);
                                            m_filterParams.Add(pszFilterField);
                                            strFilter.AppendFormat("DATEDIFF( minute, CD.[{0}], getdate()) > -{1} ", m_UserFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                        }
                                    }
                                    break;
                                // CurrTimeGreaterMinutes keeps rows later than N minutes before
                                // now. With now 10:45 and N 30, a field of 10:00 gives DATEDIFF
                                // -45, which fails, while a field of 10:30 gives -15 and passes.
                                case OperatorsHelper.OperatorType.CurrTimeGreaterMinutes:
                                    {
                                        if (bFilterFieldOperand)
                                        {
                                            // Check if it's filtered basing on a field of another table
                                            if (m_UserFilter.Parts[i].Operand.StartsWith("SD.[")) {
                                                strFilter.AppendFormat("DATEDIFF( minute, getdate(), CD.[{0}]) > -{1} ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                            else {
                                                strFilter.AppendFormat("DATEDIFF( minute, getdate(), CD.[{0}]) > -CD.[{1}] ", m_UserFilter.Parts[i].FieldName, m_UserFilter.Parts[i].Operand);
                                            }
                                        }
                                        else
                                        {
                                            pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), DataFieldsConfiguration.DBTypes.ftInteger, m_UserFilter.Parts[i].Operand);
                                            m_filterParams.Add(pszFilterField);
                                            strFilter.AppendFormat("DATEDIFF( minute, getdate(), CD.[{0}]) > -{1} ", m_UserFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                        }
                                    }
                                    break;
                                // FromList reads one value per line. Splitting on both LF and CR
                                // with empty entries removed handles CRLF, LF and CR line ends
                                // alike, so 5 and 7 on two lines give exactly two items.
                                case OperatorsHelper.OperatorType.FromList:
                                    {
                                        string[] items = m_UserFilter.Parts[i].Operand.Split(new[] { Convert.ToChar(10), Convert.ToChar(13) }, StringSplitOptions.RemoveEmptyEntries);
                                        // Collects only the parameter names, in line order, for
                                        // the IN list.
                                        List<string> requestItems = new List<string>();
                                        foreach (string item in items)
                                        {
                                            // Any exception from the compatibility check or from
                                            // CreateParam is swallowed, so a bad line only drops
                                            // itself from the list.
                                            try
                                            {
                                                // Lines that IsCompatible rejects for the part's
                                                // DBType are skipped before any parameter is
                                                // created, so no parameter name is used up by them.
                                                if (!IsCompatible(m_UserFilter.Parts[i].DBType, item)) continue;

                                                pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), m_UserFilter.Parts[i].DBType, item);
                                                m_filterParams.Add(pszFilterField);
                                                requestItems.Add(pszFilterField.ParameterName);
                                            }
                                            catch { }
                                        }

                                        // When no line survives, the text 1=1 is written instead.
                                        // That keeps the condition complete for the connector that
                                        // follows, and this part then places no restriction of its
                                        // own.
                                        if (requestItems.Count > 0)
                                        {
                                            strFilter.AppendFormat("CD.[{0}] in ({1}) ", m_UserFilter.Parts[i].FieldName, string.Join(",", requestItems));
                                        }
                                        else
                                        {
                                            // Passing an empty argument array makes AppendFormat
                                            // append the text unchanged.
                                            strFilter.AppendFormat("1=1 ", Array.Empty<object>());
                                        }
                                    }
                                    break;
                                // SkillsRequirement passes when @skills is null or when every
                                // comma-separated value in the field also appears in @skills. A
                                // field of a,b with @skills a,b,c leaves 0 unmatched values and
                                // passes; a field of a,d leaves d unmatched and fails. Values are
                                // compared exactly as STRING_SPLIT returns them, so a space after
                                // a comma becomes part of the value.
                                case OperatorsHelper.OperatorType.SkillsRequirement:
                                    {
                                        strFilter.AppendFormat(
                                            "(@skills IS NULL OR (select count(*) from (SELECT VALUE FROM STRING_SPLIT(CD.[{0}], ',')) A left join (SELECT VALUE FROM STRING_SPLIT(@skills, ',')) B on A.value = B.value where B.value is null) = 0) ",
                                            m_UserFilter.Parts[i].FieldName);
                                        // The tested column is recorded with a CD-prefixed alias,
                                        // so Skills becomes CD.[Skills] AS [CDSkills]. The three
                                        // skill lists grow together, one entry per
                                        // SkillsRequirement part, so index k in each refers to the
                                        // same part. This method only appends to them.
                                        m_SkillRelatedFields.Add("CD.[" + m_UserFilter.Parts[i].FieldName + "] AS [CD" + m_UserFilter.Parts[i].FieldName + "]");
                                        m_SkillRelatedFieldsAliases.Add("CD" + m_UserFilter.Parts[i].FieldName);
                                        // The part's Operand is stored unchanged; it is not turned
                                        // into a parameter and does not appear in the generated
                                        // condition.
                                        m_SkillLevels.Add(m_UserFilter.Parts[i].Operand);
                                    }
                                    break;
                            }
                            #endregion
                        }
                        // Part i's And flag decides the connector between part i and part i+1, and
                        // the last part's flag is never read.
                        if (i < m_UserFilter.Parts.Count - 1)
                        {
                            if (m_UserFilter.Parts[i].And)
                            {
                                strFilter.Append(" AND ");
                            }
                            else
                            {
                                strFilter.Append(" OR ");
                            }
                        }
                    }
                }
            }

            //define quota related system fields filter
            if (m_SystemFilter != null)
            {
                // System parts are appended after the user condition. When there is user text, it
                // is parenthesised and joined with AND, so OR terms on either side cannot mix with
                // each other.
                if (m_SystemFilter.Parts.Count > 0)
                {
                    // iSystemStart marks where the system text begins so that it can be
                    // parenthesised as a whole at the end. It stays 0 when there is no user text.
                    int iSystemStart = 0;
                    if (strFilter == null)
                        strFilter = new StringBuilder(512);
                    else
                    {
                        // User text A OR B becomes (A OR B) AND , and iSystemStart then equals
                        // that length, 13 characters in this simplified example.
                        strFilter.Insert(0, "(");
                        strFilter.Append(") AND ");
                        iSystemStart = strFilter.Length;
                    }

                    // This walk follows the user loop, except that a part which cannot be built
                    // sets bSkipOperator and then writes neither text nor connector.
                    for (int i = 0; i < m_SystemFilter.Parts.Count; i++)
                    {
                        // OperandIsField is honoured by the quota and comparison branches below;
                        // the emptiness, truth and date-versus-now operators ignore it.
                        bool bFilterFieldOperand = m_SystemFilter.Parts[i].OperandIsField;

                        // Only the appointment branches set this flag, when m_AppointmentsContext
                        // or m_FieldAppointmentArea is empty, and it suppresses this part's own
                        // trailing connector. The previous part's connector has already been
                        // written, so parts A AND, skipped B, C give A AND C.
                        bool bSkipOperator = false;
                        //if quota related field
                        if (QuotaCombinationHelper.IsValid(m_SystemFilter.Parts[i].FieldName))
                        {
                            // A field name that QuotaCombinationHelper recognises is not a column.
                            // It selects a combination that aggregates quota progress over every
                            // entry of m_OtherMeaningFulFields whose value is 28. bCompare picks
                            // MAX when true and MIN when false; bComplementary picks a bare
                            // percentage when true and Target times a percentage when false;
                            // bRelated picks progress when true and 100 minus progress when false.
                            bool bCompare = false;
                            bool bComplementary = false;
                            bool bRelated = false;

                            QuotaCombination quotaRelation = QuotaCombinationHelper.GetCombination(m_SystemFilter.Parts[i].FieldName);
                            // A combination that is not listed leaves all three flags false. That
                            // produces MIN over Target times (100 - progress), the same as
                            // MinQuotaIsNotCompleted.
                            switch (quotaRelation)
                            {
                                // MaxQuotaIsCompleted takes MAX over Target*(progress) for each
                                // qualifying field, while MaxQuotaIsWaiting further down takes MAX
                                // over the bare progress.
                                case QuotaCombination.MaxQuotaIsCompleted:
                                    bCompare = true;
                                    bComplementary = false;
                                    bRelated = true;
                                    break;
                                case QuotaCombination.MaxQuotaIsNotCompleted:
                                    bCompare = true;
                                    bComplementary = false;
                                    bRelated = false;
                                    break;
                                case QuotaCombination.MaxQuotaIsWaiting:
                                    bCompare = true;
                                    bComplementary = true;
                                    bRelated = true;
                                    break;
                                case QuotaCombination.MaxQuotaIsNotWaiting:
                                    bCompare = true;
                                    bComplementary = true;
                                    bRelated = false;
                                    break;
                                case QuotaCombination.MinQuotaIsCompleted:
                                    bCompare = false;
                                    bComplementary = false;
                                    bRelated = true;
                                    break;
                                case QuotaCombination.MinQuotaIsNotCompleted:
                                    bCompare = false;
                                    bComplementary = false;
                                    bRelated = false;
                                    break;
                                case QuotaCombination.MinQuotaIsWaiting:
                                    bCompare = false;
                                    bComplementary = true;
                                    bRelated = true;
                                    break;
                                case QuotaCombination.MinQuotaIsNotWaiting:
                                    bCompare = false;
                                    bComplementary = true;
                                    bRelated = false;
                                    break;
                            }

                            //create quota calculation function
                            List<string> targetFieldNames = new List<string>();
                            // Reset so that the quota parameter can only come from fields found in
                            // this pass.
                            pszQuotaField = null;
                            // m_OtherMeaningFulFields is read by position through Keys and Values.
                            // Each qualifying field adds exactly one expression to
                            // targetFieldNames, so its length equals the number of entries whose
                            // value is 28.
                            for (int j = 0; j < m_OtherMeaningFulFields.Count; j++)
                            {
                                string strFieldName = m_OtherMeaningFulFields.Keys[j];
                                var type = m_OtherMeaningFulFields.Values[j];
                                if (type == 28)
                                {
                                    // Unlike the user loop, nothing is looked up by name here. The
                                    // name comes from the list size, for example @quota7, so a new
                                    // parameter is added for every qualifying field in every
                                    // combination part, even when the same field already has one.
                                    pszQuotaField = CreateParam(string.Format("@quota{0}", m_filterParams.Count), DataFieldsConfiguration.DBTypes.ftText, strFieldName);
                                    m_filterParams.Add(pszQuotaField);
                                    // The three forms below repeat the user-loop calculations,
                                    // with strFieldName as the CD column and this pass's fresh
                                    // @quota parameter.
                                    string strCalculation = null;
                                    if (m_QuotasGranularity > 0)
                                    {
                                        if (m_QuotasTimeRelatedFieldIsNow && m_QuotasMinimumDelay > 0)
                                        {
                                            strCalculation = $"(100)";
                                        }
                                        else if (m_QuotasTimeRelatedFieldIsNow)
                                        {
                                            strCalculation = $@"(CASE WHEN CD.[{strFieldName}]=0 THEN 
                                                CAST(null as int) 
                                            WHEN CD.[{strFieldName}] is null then 
                                                    COALESCE((SELECT RelativeProgress FROM {m_QuotasTable} WHERE QuotaId = {pszQuotaField.ParameterName} and 100 <= RelativeProgress and dbo.GetTimeSequence({m_QuotasTimerelatedField}, {m_QuotasGranularity}) = Sequence), 99)
                                            ELSE 
                                                    COALESCE((SELECT RelativeProgress FROM {m_QuotasTable} WHERE QuotaId = {pszQuotaField.ParameterName} and dbo.GetTimeSequence({m_QuotasTimerelatedField}, {m_QuotasGranularity}) = Sequence), 0) 
                                            END)";
                                        }
                                        else
                                        {
                                            // The branches and worked values are the same as in
                                            // the user-loop form: with the time field null, an
                                            // average of 60 gives 79.5 for a null CD value and 30
                                            // for a set one.
                                            strCalculation = $@"CASE WHEN CD.[{strFieldName}]=0 THEN 
                                        CAST(null as int) 
                                    WHEN CD.[{strFieldName}] is null then 
                                        CASE WHEN {m_QuotasTimerelatedField} is null THEN
                                            CASE WHEN dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity}) >= 100 THEN 
                                                dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity}) 
                                            ELSE 
                                                (99.0 + dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity})) / 2.0
                                            END
                                        ELSE
                                            (dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity}) + COALESCE((SELECT RelativeProgress FROM {m_QuotasTable} WHERE QuotaId = {pszQuotaField.ParameterName} and 100 <= RelativeProgress and dbo.GetTimeSequence({m_QuotasTimerelatedField}, {m_QuotasGranularity}) = Sequence), 99) ) /2.0
                                        END
                                    ELSE 
                                        CASE WHEN {m_QuotasTimerelatedField} is null THEN
                                            CASE WHEN dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity}) >= 100 THEN 
                                                dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity}) 
                                            ELSE 
                                                (0.0 + dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity})) / 2.0
                                            END
                                        ELSE
                                            CASE WHEN dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity}) >= 100 THEN 
                                                dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity}) 
                                            ELSE 
                                                (dbo.AvgProgress{m_QuotasTable}({pszQuotaField.ParameterName},@now, @minDate, @maxDate, {m_QuotasGranularity}) + COALESCE((SELECT RelativeProgress FROM {m_QuotasTable} WHERE QuotaId = {pszQuotaField.ParameterName} and dbo.GetTimeSequence({m_QuotasTimerelatedField}, {m_QuotasGranularity}) = Sequence), 0) ) / 2.0
                                            END
                                        END                                           
                                    END";
                                        }
                                    }
                                    else
                                    {
                                        // Unlike the user-loop form for zero or negative
                                        // granularity, rows here are still matched through
                                        // dbo.GetTimeSequence with the configured granularity, not
                                        // through Sequence = -1. A CD value of 0 still yields
                                        // null.
                                        strCalculation = $@"CASE WHEN CD.[{strFieldName}]=0 THEN 
                                        CAST(null as int) 
                                    WHEN CD.[{strFieldName}] is null then 
                                        COALESCE((SELECT RelativeProgress FROM {m_QuotasTable} WHERE QuotaId = {pszQuotaField.ParameterName} and 100 <= RelativeProgress and dbo.GetTimeSequence({m_QuotasTimerelatedField}, {m_QuotasGranularity}) = Sequence), 99)
                                    ELSE 
                                         COALESCE((SELECT RelativeProgress FROM {m_QuotasTable} WHERE QuotaId = {pszQuotaField.ParameterName} and dbo.GetTimeSequence({m_QuotasTimerelatedField}, {m_QuotasGranularity}) = Sequence), 0)
                                    END";
                                    }
                                    // Each expression is wrapped in parentheses so that it can
                                    // stand as one row of the VALUES list built below. With two
                                    // fields the list reads (expr1 ),(expr2 ).
                                    if (bComplementary)
                                    {
                                        // The bare percentage forms: progress itself when bRelated
                                        // is true, and 100 minus progress otherwise.
                                        if (bRelated)
                                            targetFieldNames.Add(string.Format("({0} )", strCalculation));
                                        else
                                            targetFieldNames.Add(string.Format("(100-{0} )", strCalculation));
                                    }
                                    else
                                    {
                                        // Target comes from the field's own Sequence = -1 row. A
                                        // missing row makes that entry null, and MAX and MIN skip
                                        // nulls when reducing the list.
                                        if (bRelated)
                                            targetFieldNames.Add(string.Format("((SELECT Target from {1} where QuotaId = {2} and Sequence = -1)*({0}) )", strCalculation, m_QuotasTable, pszQuotaField.ParameterName));
                                        else
                                            targetFieldNames.Add(string.Format("((SELECT Target from {1} where QuotaId = {2} and Sequence = -1)*(100-{0}) )", strCalculation, m_QuotasTable, pszQuotaField.ParameterName));
                                    }
                                }
                            }

                            //simple quota existance
                            #region simple quota existance
                            if (m_SystemFilter.Parts[i].Operator == OperatorsHelper.OperatorType.IsNotEmpty)
                            {
                                // VALUES turns the per-field expressions into a single column v,
                                // and MAX or MIN reduces them to one value per contact. IsNotEmpty
                                // holds when at least one field's expression is not null, because
                                // both aggregates ignore nulls.
                                strFilter.AppendFormat("not (SELECT {0}(V) FROM (VALUES {2}) AS B(v)) is null", bCompare ? "MAX" : "MIN", bCompare ? int.MaxValue : int.MinValue, string.Join(",", targetFieldNames));
                            }
                            else if (m_SystemFilter.Parts[i].Operator == OperatorsHelper.OperatorType.IsEmpty)
                            {
                                // IsEmpty holds only when every field's expression is null, for
                                // example when each field's CD value is 0 and the calculation is
                                // not the constant (100) form.
                                strFilter.AppendFormat("(SELECT {0}(V) FROM (VALUES {2}) AS B(v)) is null", bCompare ? "MAX" : "MIN", bCompare ? int.MaxValue : int.MinValue, string.Join(",", targetFieldNames));
                            }
                            #endregion
                            else
                            {
                                // The same six-symbol mapping as in the user loop. Any other
                                // operator leaves strOperator null, which is written as empty
                                // text.
                                string strOperator = null;
                                #region operator
                                switch (m_SystemFilter.Parts[i].Operator)
                                {
                                    case OperatorsHelper.OperatorType.Equal:
                                        strOperator = "=";
                                        break;
                                    case OperatorsHelper.OperatorType.Less:
                                        strOperator = "<";
                                        break;
                                    case OperatorsHelper.OperatorType.LessOrEqual:
                                        strOperator = "<=";
                                        break;
                                    case OperatorsHelper.OperatorType.NotEqual:
                                        strOperator = "<>";
                                        break;
                                    case OperatorsHelper.OperatorType.Greater:
                                        strOperator = ">";
                                        break;
                                    case OperatorsHelper.OperatorType.GreaterOrEqual:
                                        strOperator = ">=";
                                        break;
                                }
                                #endregion

                                // The COALESCE default applies when every per-field value is null.
                                // Bare progress falls back to 100 and 100 minus progress falls
                                // back to 0. Target times progress falls back to the largest
                                // target in a table literally named Quotas, not m_QuotasTable, and
                                // Target times (100 - progress) falls back to 0.
                                if (bComplementary)
                                {
                                    if (bRelated)
                                    {
                                        if (bFilterFieldOperand)
                                        {
                                            // Check if it's filtered basing on a field of another table
                                            if (m_SystemFilter.Parts[i].Operand.StartsWith("SD.[")){
                                                // MaxQuotaIsWaiting with progress values 40 and 70
                                                // and the test >= 60 takes MAX = 70, so 70 >= 60
                                                // passes. If both values were null, 100 would be
                                                // compared instead.
                                                strFilter.AppendFormat("(SELECT COALESCE({0}(V), 100) FROM (VALUES {2}) AS B(v)) {3} {4}", bCompare ? "MAX" : "MIN", bCompare ? int.MaxValue : int.MinValue, string.Join(",", targetFieldNames), strOperator, m_SystemFilter.Parts[i].Operand);
                                            }
                                            else {
                                                // A column operand without the SD.[ prefix is
                                                // wrapped as CD.[name], as in the user loop; only
                                                // the non-quota branch below inserts operands raw.
                                                strFilter.AppendFormat("(SELECT COALESCE({0}(V), 100) FROM (VALUES {2}) AS B(v)) {3} CD.[{4}]", bCompare ? "MAX" : "MIN", bCompare ? int.MaxValue : int.MinValue, string.Join(",", targetFieldNames), strOperator, m_SystemFilter.Parts[i].Operand);
                                            }
                                        }
                                        else
                                        {
                                            // In this quota branch a literal operand uses the
                                            // @filter prefix, while the non-quota system branch
                                            // below uses @sfilter. Both take their number from the
                                            // current list size.
                                            pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                            m_filterParams.Add(pszFilterField);
                                            strFilter.AppendFormat("(SELECT COALESCE({0}(V), 100) FROM (VALUES {2}) AS B(v)) {3} {4}", bCompare ? "MAX" : "MIN", bCompare ? int.MaxValue : int.MinValue, string.Join(",", targetFieldNames), strOperator, pszFilterField.ParameterName);
                                        }
                                    }
                                    else
                                    {
                                        if (bFilterFieldOperand)
                                        {
                                            // Check if it's filtered basing on a field of another table
                                            if (m_SystemFilter.Parts[i].Operand.StartsWith("SD.[")) {
                                                // MaxQuotaIsNotWaiting uses 100 - progress, so
                                                // values 40 and 70 become 60 and 30, and MAX gives
                                                // 60.
                                                strFilter.AppendFormat("(SELECT COALESCE({0}(V), 0) FROM (VALUES {2}) AS B(v)) {3} {4}", bCompare ? "MAX" : "MIN", bCompare ? int.MaxValue : int.MinValue, string.Join(",", targetFieldNames), strOperator, m_SystemFilter.Parts[i].Operand);
                                            }
                                            else {
                                                strFilter.AppendFormat("(SELECT COALESCE({0}(V), 0) FROM (VALUES {2}) AS B(v)) {3} CD.[{4}]", bCompare ? "MAX" : "MIN", bCompare ? int.MaxValue : int.MinValue, string.Join(",", targetFieldNames), strOperator, m_SystemFilter.Parts[i].Operand);
                                            }
                                        }
                                        else
                                        {
                                            pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                            m_filterParams.Add(pszFilterField);
                                            strFilter.AppendFormat("(SELECT COALESCE({0}(V), 0) FROM (VALUES {2}) AS B(v)) {3} {4}", bCompare ? "MAX" : "MIN", bCompare ? int.MaxValue : int.MinValue, string.Join(",", targetFieldNames), strOperator, pszFilterField.ParameterName);
                                        }
                                    }
                                }
                                else
                                {
                                    if (bRelated)
                                    {
                                        if (bFilterFieldOperand)
                                        {
                                            // Check if it's filtered basing on a field of another table
                                            if (m_SystemFilter.Parts[i].Operand.StartsWith("SD.[")) {
                                                // With Target 200 and progress values 50 and 80 on
                                                // two fields, MAX yields 200*80 = 16000. When both
                                                // values are null, the largest target in Quotas is
                                                // compared instead.
                                                strFilter.AppendFormat("(SELECT COALESCE({0}(V), (select max(target) from Quotas)) FROM (VALUES {2}) AS B(v)) {3} {4}", bCompare ? "MAX" : "MIN", bCompare ? int.MaxValue : int.MinValue, string.Join(",", targetFieldNames), strOperator, m_SystemFilter.Parts[i].Operand);
                                            }
                                            else {
                                                strFilter.AppendFormat("(SELECT COALESCE({0}(V), (select max(target) from Quotas)) FROM (VALUES {2}) AS B(v)) {3} CD.[{4}]", bCompare ? "MAX" : "MIN", bCompare ? int.MaxValue : int.MinValue, string.Join(",", targetFieldNames), strOperator, m_SystemFilter.Parts[i].Operand);
                                            }
                                        }
                                        else
                                        {
                                            pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                            m_filterParams.Add(pszFilterField);
                                            strFilter.AppendFormat("(SELECT COALESCE({0}(V), (select max(target) from Quotas)) FROM (VALUES {2}) AS B(v)) {3} {4}", bCompare ? "MAX" : "MIN", bCompare ? int.MaxValue : int.MinValue, string.Join(",", targetFieldNames), strOperator, pszFilterField.ParameterName);
                                        }
                                    }
                                    else
                                    {
                                        if (bFilterFieldOperand)
                                        {
                                            // Check if it's filtered basing on a field of another table
                                            if (m_SystemFilter.Parts[i].Operand.StartsWith("SD.[")) {
                                                // Target times (100 - progress): Target 200 with
                                                // progress values 50 and 80 gives 10000 and 4000, so
                                                // MIN takes 4000 and MAX takes 10000. When every
                                                // value is null, 0 is compared.
                                                strFilter.AppendFormat("(SELECT COALESCE({0}(V), 0) FROM (VALUES {2}) AS B(v)) {3} {4}", bCompare ? "MAX" : "MIN", bCompare ? int.MaxValue : int.MinValue, string.Join(",", targetFieldNames), strOperator, m_SystemFilter.Parts[i].Operand);
                                            }
                                            else {
                                                strFilter.AppendFormat("(SELECT COALESCE({0}(V), 0) FROM (VALUES {2}) AS B(v)) {3} CD.[{4}]", bCompare ? "MAX" : "MIN", bCompare ? int.MaxValue : int.MinValue, string.Join(",", targetFieldNames), strOperator, m_SystemFilter.Parts[i].Operand);
                                            }
                                        }
                                        else
                                        {
                                            pszFilterField = CreateParam(string.Format("@filter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                            m_filterParams.Add(pszFilterField);
                                            strFilter.AppendFormat("(SELECT COALESCE({0}(V), 0) FROM (VALUES {2}) AS B(v)) {3} {4}", bCompare ? "MAX" : "MIN", bCompare ? int.MaxValue : int.MinValue, string.Join(",", targetFieldNames), strOperator, pszFilterField.ParameterName);
                                        }
                                    }
                                }
                            }
                        }
                        //not quota related field
                        else
                        {
                            // Non-quota system parts test SD.[FieldName]. When AppointmentFunction
                            // is set, they instead call a function named by FieldName in the dbo
                            // schema of the database named by m_AppointmentsContext, passing it
                            // CD.[m_FieldAppointmentArea].
                            switch (m_SystemFilter.Parts[i].Operator)
                            {
                                case OperatorsHelper.OperatorType.Equal:
                                    {
                                        // FieldName Fn, area Area and context Ctx give
                                        // [Ctx].dbo.Fn(CD.[Area]) = @sfilter5.
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                if (bFilterFieldOperand)
                                                {
                                                    // A column operand is inserted exactly as written,
                                                    // with no CD.[ ] wrapping, so it must already be a
                                                    // complete SQL expression such as SD.[Other].
                                                    strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) = {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, m_SystemFilter.Parts[i].Operand);
                                                }
                                                else
                                                {
                                                    pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                                    m_filterParams.Add(pszFilterField);
                                                    strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) = {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, pszFilterField.ParameterName);
                                                }
                                            }
                                            else
                                            {
                                                // Without both a context name and an area name no
                                                // appointment clause can be formed. The break leaves
                                                // the switch with nothing appended, and
                                                // bSkipOperator keeps this part's connector out as
                                                // well.
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (bFilterFieldOperand)
                                            {
                                                // A non-appointment column operand is also inserted
                                                // raw: an operand of CD.[Age] on field MinAge gives
                                                // SD.[MinAge] = CD.[Age].
                                                strFilter.AppendFormat("SD.[{0}] = {1} ", m_SystemFilter.Parts[i].FieldName, m_SystemFilter.Parts[i].Operand);
                                            }
                                            else
                                            {
                                                // Literal operands use the @sfilter prefix plus the
                                                // current list size; with 6 entries present the name
                                                // is @sfilter6.
                                                pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                                m_filterParams.Add(pszFilterField);
                                                strFilter.AppendFormat("SD.[{0}] = {1} ", m_SystemFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                            }
                                        }
                                    }
                                    break;
                                // As in the user loop, LessMinutesWithoutCalling produces the same
                                // plain < comparison and adds no minute arithmetic.
                                case OperatorsHelper.OperatorType.Less:
                                case OperatorsHelper.OperatorType.LessMinutesWithoutCalling:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                if (bFilterFieldOperand)
                                                {
                                                    strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) < {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, m_SystemFilter.Parts[i].Operand);
                                                }
                                                else
                                                {
                                                    pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                                    m_filterParams.Add(pszFilterField);
                                                    strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) < {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, pszFilterField.ParameterName);
                                                }
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (bFilterFieldOperand)
                                            {
                                                strFilter.AppendFormat("SD.[{0}] < {1} ", m_SystemFilter.Parts[i].FieldName, m_SystemFilter.Parts[i].Operand);
                                            }
                                            else
                                            {
                                                pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                                m_filterParams.Add(pszFilterField);
                                                strFilter.AppendFormat("SD.[{0}] < {1} ", m_SystemFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                            }
                                        }
                                    }
                                    break;
                                // <= follows the same appointment-or-column split as the Equal
                                // case, including the skip when the appointment names are missing.
                                case OperatorsHelper.OperatorType.LessOrEqual:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                if (bFilterFieldOperand)
                                                {
                                                    strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) <= {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, m_SystemFilter.Parts[i].Operand);
                                                }
                                                else
                                                {
                                                    pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                                    m_filterParams.Add(pszFilterField);
                                                    strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) <= {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, pszFilterField.ParameterName);
                                                }
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (bFilterFieldOperand)
                                            {
                                                strFilter.AppendFormat("SD.[{0}] <= {1} ", m_SystemFilter.Parts[i].FieldName, m_SystemFilter.Parts[i].Operand);
                                            }
                                            else
                                            {
                                                pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                                m_filterParams.Add(pszFilterField);
                                                strFilter.AppendFormat("SD.[{0}] <= {1} ", m_SystemFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                            }
                                        }
                                    }
                                    break;
                                // IsEmptyQuotas tests for 0, on either the function result or the
                                // SD column.
                                case OperatorsHelper.OperatorType.IsEmptyQuotas:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) = 0 ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext);
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            strFilter.AppendFormat("SD.[{0}] = 0 ", m_SystemFilter.Parts[i].FieldName);
                                        }
                                    }
                                    break;
                                // IsNotEmpty tests only for SQL null; an empty string returned by
                                // the function or held in the column counts as present.
                                case OperatorsHelper.OperatorType.IsNotEmpty:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                strFilter.AppendFormat("not [{2}].dbo.{0}(CD.[{1}]) is null ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext);
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            strFilter.AppendFormat("not SD.[{0}] is null ", m_SystemFilter.Parts[i].FieldName);
                                        }
                                    }
                                    break;
                                // As in the user loop, this matches only ''; a null value does not
                                // match.
                                case OperatorsHelper.OperatorType.IsEmptyOrEmptyStringValue:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}])='' ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext);
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            strFilter.AppendFormat("SD.[{0}] ='' ", m_SystemFilter.Parts[i].FieldName);
                                        }
                                    }
                                    break;
                                // The appointment form calls the function twice, once for each
                                // side of the OR, so it is evaluated twice per row in the text.
                                case OperatorsHelper.OperatorType.NotEmptyString:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                strFilter.AppendFormat("([{2}].dbo.{0}(CD.[{1}]) is null OR [{2}].dbo.{0}(CD.[{1}])<>'') ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext);
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            strFilter.AppendFormat("(SD.[{0}] is null OR SD.[{0}]<>'') ", m_SystemFilter.Parts[i].FieldName);
                                        }
                                    }
                                    break;
                                case OperatorsHelper.OperatorType.EmptyString:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                strFilter.AppendFormat("([{2}].dbo.{0}(CD.[{1}]) is null OR [{2}].dbo.{0}(CD.[{1}])='') ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext);
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            strFilter.AppendFormat("(SD.[{0}] is null OR SD.[{0}]='') ", m_SystemFilter.Parts[i].FieldName);
                                        }
                                    }
                                    break;
                                case OperatorsHelper.OperatorType.NotEmptyNotEmptyString:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                strFilter.AppendFormat("(not [{2}].dbo.{0}(CD.[{1}]) is null AND [{2}].dbo.{0}(CD.[{1}])<>'') ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext);
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            strFilter.AppendFormat("(not SD.[{0}] is null AND SD.[{0}]<>'') ", m_SystemFilter.Parts[i].FieldName);
                                        }
                                    }
                                    break;
                                case OperatorsHelper.OperatorType.IsEmpty:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) is null ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext);
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            strFilter.AppendFormat("SD.[{0}] is null ", m_SystemFilter.Parts[i].FieldName);
                                        }
                                    }
                                    break;
                                // IsTrue compares with 1; the appointment form writes = 1 with
                                // spaces and the SD form writes =1, which SQL treats the same.
                                case OperatorsHelper.OperatorType.IsTrue:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) = 1 ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext);
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            strFilter.AppendFormat("SD.[{0}]=1 ", m_SystemFilter.Parts[i].FieldName);
                                        }
                                    }
                                    break;
                                // LIKE patterns take their wildcards from the operand, exactly as
                                // in the user loop.
                                case OperatorsHelper.OperatorType.Like:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                if (bFilterFieldOperand)
                                                {
                                                    strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) like {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, m_SystemFilter.Parts[i].Operand);
                                                }
                                                else
                                                {
                                                    pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                                    m_filterParams.Add(pszFilterField);
                                                    strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) like {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, pszFilterField.ParameterName);
                                                }
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (bFilterFieldOperand)
                                            {
                                                strFilter.AppendFormat("SD.[{0}] like {1} ", m_SystemFilter.Parts[i].FieldName, m_SystemFilter.Parts[i].Operand);
                                            }
                                            else
                                            {
                                                pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                                m_filterParams.Add(pszFilterField);
                                                strFilter.AppendFormat("SD.[{0}] like {1} ", m_SystemFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                            }
                                        }
                                    }
                                    break;
                                // NOT LIKE excludes rows whose function result or column is null,
                                // together with rows that match the pattern.
                                case OperatorsHelper.OperatorType.NotLike:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                if (bFilterFieldOperand)
                                                {
                                                    strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) not like {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, m_SystemFilter.Parts[i].Operand);
                                                }
                                                else
                                                {
                                                    pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                                    m_filterParams.Add(pszFilterField);
                                                    strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) not like {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, pszFilterField.ParameterName);
                                                }
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (bFilterFieldOperand)
                                            {
                                                strFilter.AppendFormat("SD.[{0}] not like {1} ", m_SystemFilter.Parts[i].FieldName, m_SystemFilter.Parts[i].Operand);
                                            }
                                            else
                                            {
                                                pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                                m_filterParams.Add(pszFilterField);
                                                strFilter.AppendFormat("SD.[{0}] not like {1} ", m_SystemFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                            }
                                        }
                                    }
                                    break;
                                case OperatorsHelper.OperatorType.NotEqual:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                if (bFilterFieldOperand)
                                                {
                                                    strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) <> {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, m_SystemFilter.Parts[i].Operand);
                                                }
                                                else
                                                {
                                                    pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                                    m_filterParams.Add(pszFilterField);
                                                    strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) <> {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, pszFilterField.ParameterName);
                                                }
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (bFilterFieldOperand)
                                            {
                                                strFilter.AppendFormat("SD.[{0}] <> {1} ", m_SystemFilter.Parts[i].FieldName, m_SystemFilter.Parts[i].Operand);
                                            }
                                            else
                                            {
                                                pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                                m_filterParams.Add(pszFilterField);
                                                strFilter.AppendFormat("SD.[{0}] <> {1} ", m_SystemFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                            }
                                        }
                                    }
                                    break;
                                // GreaterMinutesWithoutCalling shares the plain > form here too.
                                case OperatorsHelper.OperatorType.Greater:
                                case OperatorsHelper.OperatorType.GreaterMinutesWithoutCalling:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                if (bFilterFieldOperand)
                                                {
                                                    strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) > {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, m_SystemFilter.Parts[i].Operand);
                                                }
                                                else
                                                {
                                                    pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                                    m_filterParams.Add(pszFilterField);
                                                    strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) > {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, pszFilterField.ParameterName);
                                                }
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (bFilterFieldOperand)
                                            {
                                                strFilter.AppendFormat("SD.[{0}] > {1} ", m_SystemFilter.Parts[i].FieldName, m_SystemFilter.Parts[i].Operand);
                                            }
                                            else
                                            {
                                                pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                                m_filterParams.Add(pszFilterField);
                                                strFilter.AppendFormat("SD.[{0}] > {1} ", m_SystemFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                            }
                                        }
                                    }
                                    break;
                                case OperatorsHelper.OperatorType.GreaterOrEqual:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                if (bFilterFieldOperand)
                                                {
                                                    strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) >= {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, m_SystemFilter.Parts[i].Operand);
                                                }
                                                else
                                                {
                                                    pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                                    m_filterParams.Add(pszFilterField);
                                                    strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) >= {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, pszFilterField.ParameterName);
                                                }
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (bFilterFieldOperand)
                                            {
                                                strFilter.AppendFormat("SD.[{0}] >= {1} ", m_SystemFilter.Parts[i].FieldName, m_SystemFilter.Parts[i].Operand);
                                            }
                                            else
                                            {
                                                pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, m_SystemFilter.Parts[i].Operand);
                                                m_filterParams.Add(pszFilterField);
                                                strFilter.AppendFormat("SD.[{0}] >= {1} ", m_SystemFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                            }
                                        }
                                    }
                                    break;
                                // Both date forms compare with the server's getdate(); no operand
                                // is read, and a missing appointment context still skips the part.
                                case OperatorsHelper.OperatorType.GreaterThanDateTime:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) > getdate() ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext);
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            strFilter.AppendFormat("SD.[{0}] > getdate() ", m_SystemFilter.Parts[i].FieldName);
                                        }
                                    }
                                    break;
                                case OperatorsHelper.OperatorType.LessThanDateTime:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                strFilter.AppendFormat("[{2}].dbo.{0}(CD.[{1}]) < getdate() ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext);
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            strFilter.AppendFormat("SD.[{0}] < getdate() ", m_SystemFilter.Parts[i].FieldName);
                                        }
                                    }
                                    break;
                                // These are the same four minute operators as in the user loop,
                                // with the function result or the SD column as the date and a
                                // literal N always bound as an integer. With N 15,
                                // LessCurrTimeMinutes keeps dates more than 15 minutes before now.
                                case OperatorsHelper.OperatorType.LessCurrTimeMinutes:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                if (bFilterFieldOperand)
                                                {
                                                    strFilter.AppendFormat("DATEDIFF( minute, [{2}].dbo.{0}(CD.[{1}]), getdate()) > {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, m_SystemFilter.Parts[i].Operand);
                                                }
                                                else
                                                {
                                                    // The integer type is forced because N counts
                                                    // minutes, whatever the part's DBType says.
                                                    pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), DataFieldsConfiguration.DBTypes.ftInteger, m_SystemFilter.Parts[i].Operand);
                                                    m_filterParams.Add(pszFilterField);
                                                    strFilter.AppendFormat("DATEDIFF( minute, [{2}].dbo.{0}(CD.[{1}]), getdate()) > {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, pszFilterField.ParameterName);
                                                }
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (bFilterFieldOperand)
                                            {
                                                strFilter.AppendFormat("DATEDIFF( minute, SD.[{0}], getdate()) > {1} ", m_SystemFilter.Parts[i].FieldName, m_SystemFilter.Parts[i].Operand);
                                            }
                                            else
                                            {
                                                pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), DataFieldsConfiguration.DBTypes.ftInteger, m_SystemFilter.Parts[i].Operand);
                                                m_filterParams.Add(pszFilterField);
                                                strFilter.AppendFormat("DATEDIFF( minute, SD.[{0}], getdate()) > {1} ", m_SystemFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                            }
                                        }
                                    }
                                    break;
                                // CurrTimeLessMinutes keeps dates more than N minutes ahead: a
                                // date of 12:00 with now 11:30 and N 20 gives 30 > 20.
                                case OperatorsHelper.OperatorType.CurrTimeLessMinutes:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                if (bFilterFieldOperand)
                                                {
                                                    strFilter.AppendFormat("DATEDIFF( minute, getdate(), [{2}].dbo.{0}(CD.[{1}])) > {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, m_SystemFilter.Parts[i].Operand);
                                                }
                                                else
                                                {
                                                    pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), DataFieldsConfiguration.DBTypes.ftInteger, m_SystemFilter.Parts[i].Operand);
                                                    m_filterParams.Add(pszFilterField);
                                                    strFilter.AppendFormat("DATEDIFF( minute, getdate(), [{2}].dbo.{0}(CD.[{1}])) > {3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, pszFilterField.ParameterName);
                                                }
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (bFilterFieldOperand)
                                            {
                                                strFilter.AppendFormat("DATEDIFF( minute, getdate(), SD.[{0}]) > {1} ", m_SystemFilter.Parts[i].FieldName, m_SystemFilter.Parts[i].Operand);
                                            }
                                            else
                                            {
                                                pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), DataFieldsConfiguration.DBTypes.ftInteger, m_SystemFilter.Parts[i].Operand);
                                                m_filterParams.Add(pszFilterField);
                                                strFilter.AppendFormat("DATEDIFF( minute, getdate(), SD.[{0}]) > {1} ", m_SystemFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                            }
                                        }
                                    }
                                    break;
                                // GreaterCurrTimeMinutes keeps dates earlier than N minutes ahead
                                // of now: a date of 11:40 with now 11:30 and N 20 gives -10 > -20.
                                case OperatorsHelper.OperatorType.GreaterCurrTimeMinutes:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                if (bFilterFieldOperand)
                                                {
                                                    strFilter.AppendFormat("DATEDIFF( minute, [{2}].dbo.{0}(CD.[{1}]), getdate()) > -{3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, m_SystemFilter.Parts[i].Operand);
                                                }
                                                else
                                                {
                                                    pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), DataFieldsConfiguration.DBTypes.ftInteger, m_SystemFilter.Parts[i].Operand);
                                                    m_filterParams.Add(pszFilterField);
                                                    strFilter.AppendFormat("DATEDIFF( minute, [{2}].dbo.{0}(CD.[{1}]), getdate()) > -{3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, pszFilterField.ParameterName);
                                                }
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (bFilterFieldOperand)
                                            {
                                                strFilter.AppendFormat("DATEDIFF( minute, SD.[{0}], getdate()) > -{1} ", m_SystemFilter.Parts[i].FieldName, m_SystemFilter.Parts[i].Operand);
                                            }
                                            else
                                            {
                                                pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), DataFieldsConfiguration.DBTypes.ftInteger, m_SystemFilter.Parts[i].Operand);
                                                m_filterParams.Add(pszFilterField);
                                                strFilter.AppendFormat("DATEDIFF( minute, SD.[{0}], getdate()) > -{1} ", m_SystemFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                            }
                                        }
                                    }
                                    break;
                                // CurrTimeGreaterMinutes keeps dates later than N minutes before
                                // now: a date of 11:20 with now 11:30 and N 20 gives -10 > -20.
                                case OperatorsHelper.OperatorType.CurrTimeGreaterMinutes:
                                    {
                                        if (m_SystemFilter.Parts[i].AppointmentFunction)
                                        {
                                            if (!string.IsNullOrEmpty(m_AppointmentsContext) && !string.IsNullOrEmpty(m_FieldAppointmentArea))
                                            {
                                                if (bFilterFieldOperand)
                                                {
                                                    strFilter.AppendFormat("DATEDIFF( minute, getdate(), [{2}].dbo.{0}(CD.[{1}])) > -{3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, m_SystemFilter.Parts[i].Operand);
                                                }
                                                else
                                                {
                                                    pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), DataFieldsConfiguration.DBTypes.ftInteger, m_SystemFilter.Parts[i].Operand);
                                                    m_filterParams.Add(pszFilterField);
                                                    strFilter.AppendFormat("DATEDIFF( minute, getdate(), [{2}].dbo.{0}(CD.[{1}])) > -{3} ", m_SystemFilter.Parts[i].FieldName, m_FieldAppointmentArea, m_AppointmentsContext, pszFilterField.ParameterName);
                                                }
                                            }
                                            else
                                            {
                                                bSkipOperator = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (bFilterFieldOperand)
                                            {
                                                strFilter.AppendFormat("DATEDIFF( minute, getdate(), SD.[{0}]) > -{1} ", m_SystemFilter.Parts[i].FieldName, m_SystemFilter.Parts[i].Operand);
                                            }
                                            else
                                            {
                                                pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), DataFieldsConfiguration.DBTypes.ftInteger, m_SystemFilter.Parts[i].Operand);
                                                m_filterParams.Add(pszFilterField);
                                                strFilter.AppendFormat("DATEDIFF( minute, getdate(), SD.[{0}]) > -{1} ", m_SystemFilter.Parts[i].FieldName, pszFilterField.ParameterName);
                                            }
                                        }
                                    }
                                    break;
                                // FromList does not read the AppointmentFunction flag, so the list
                                // always tests the SD column directly.
                                case OperatorsHelper.OperatorType.FromList:
                                    {
                                        string[] items = m_SystemFilter.Parts[i].Operand.Split(new[] { Convert.ToChar(10), Convert.ToChar(13) }, StringSplitOptions.RemoveEmptyEntries);
                                        List<string> requestItems = new List<string>();
                                        foreach (string item in items)
                                        {
                                            try
                                            {
                                                // Incompatible lines are skipped and exceptions are
                                                // swallowed, just as in the user loop.
                                                if (!IsCompatible(m_SystemFilter.Parts[i].DBType, item)) continue;

                                                // Parameters here use the @sfilter prefix; with 9
                                                // entries present, two kept lines become @sfilter9
                                                // and @sfilter10.
                                                pszFilterField = CreateParam(string.Format("@sfilter{0}", m_filterParams.Count), m_SystemFilter.Parts[i].DBType, item);
                                                m_filterParams.Add(pszFilterField);
                                                requestItems.Add(pszFilterField.ParameterName);
                                            }
                                            catch { }
                                        }
                                        // When no line survives, 1=1 is written; otherwise the
                                        // clause matches the user-loop form but with
                                        // SD.[FieldName].
                                        if (requestItems.Count > 0)
                                            strFilter.AppendFormat("SD.[{0}] in ({1}) ", m_SystemFilter.Parts[i].FieldName, string.Join(",", requestItems));
                                        else
                                            strFilter.AppendFormat("1=1 ", Array.Empty<object>());
                                    }
                                    break;
                                // The test is the same as in the user loop but against
                                // SD.[FieldName]. The alias gets an SD prefix, as in SD.[Skills]
                                // AS [SDSkills], so user and system skill parts on the same field
                                // receive distinct aliases.
                                case OperatorsHelper.OperatorType.SkillsRequirement:
                                    {
                                        strFilter.AppendFormat(
                                            "(@skills IS NULL OR (select count(*) from (SELECT VALUE FROM STRING_SPLIT(SD.[{0}], ',')) A left join (SELECT VALUE FROM STRING_SPLIT(@skills, ',')) B on A.value = B.value where B.value is null) = 0) ",
                                            m_SystemFilter.Parts[i].FieldName);
                                        m_SkillRelatedFields.Add("SD.[" + m_SystemFilter.Parts[i].FieldName + "] AS [SD" + m_SystemFilter.Parts[i].FieldName + "]");
                                        m_SkillRelatedFieldsAliases.Add("SD" + m_SystemFilter.Parts[i].FieldName);
                                        // This part's Operand goes to m_SkillLevels at the same
                                        // index as the column and alias appended just above.
                                        m_SkillLevels.Add(m_SystemFilter.Parts[i].Operand);
                                    }
                                    break;
                            }
                        }
                        // bSkipOperator only ever blocks this part's own connector; the next part
                        // is still processed normally.
                        if (i < m_SystemFilter.Parts.Count - 1 && !bSkipOperator)
                        {
                            if (m_SystemFilter.Parts[i].And)
                            {
                                strFilter.Append(" AND ");
                            }
                            else
                            {
                                strFilter.Append(" OR ");
                            }
                        }
                    }
                    // If the last part was skipped, the text can end with the previous part's
                    // connector, and when no system part produced text it ends with the ) AND
                    // added above. Cutting 5 or 4 characters removes exactly " AND " or " OR ".
                    string strTail = strFilter.ToString();
                    if (strTail.EndsWith(" AND "))
                        strFilter.Length -= 5;
                    else if (strTail.EndsWith(" OR "))
                        strFilter.Length -= 4;
                    // Wraps the system clauses when both filters produced text, so (A) AND B OR C
                    // becomes (A) AND (B OR C). If the system added nothing, the trim has already
                    // cut back to (A), which is shorter than iSystemStart, so no empty parentheses
                    // are written.
                    if (iSystemStart > 0 && strFilter.Length > iSystemStart)
                    {
                        strFilter.Insert(iSystemStart, "(");
                        strFilter.Append(")");
                    }
                }
            }
            // Returns null only when neither filter had parts. A system filter whose every part
            // was skipped, with no user text, leaves an empty string instead.
            return strFilter?.ToString();
        }
    }
}
