/*
 * Builds the SQL Server pieces a contacts provider needs: typed SqlParameters, checks that a value
 * can be converted to a configured field type, and the text of a contact retrieval query.
 * CreateParam and IsCompatible are static helpers that use the same Convert calls per DBTypes
 * case, so a value IsCompatible accepts converts the same way in CreateParam. The two retrieval
 * helpers return query text that is meant to be combined. BaseRetrievalRowCountPart returns a SET
 * ROWCOUNT prefix that needs a @number parameter. BaseRetrievalSelectPart reads the instance's
 * field configuration and returns a select list plus a FROM clause over a contact table aliased CD
 * and the system data table aliased SD.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZalriRex.Admin;
using static ZalriRex.Admin.DataFieldsConfiguration;
using System.Data.SqlClient;
using System.Data;

namespace ZalriRex.Dialer
{
    /// <summary>
    /// Implementation of BaseDBContactsDataSource10 for SQL server
    /// </summary>
    public partial class SqlContactsProvider : BaseDBContactsDataSource10
    {
        /// <summary>
        /// These are instance fields, so each provider object keeps its own command strings. Four
        /// of them are declared beside a matching Suffix field.
        /// </summary>
        private string m_BaseLockCommandRequest;
        private string m_BaseUnlockCommandRequest;
        private string m_BaseSetNewActivityRequest;
        private string m_BaseSetCallbackRequest;
        private string m_BaseSetRetryAtRequest;
        private string m_BaseSetRetryNotBeforeRequest;
        private string m_BaseSetDoNotRetryRequest;
        private string m_BaseSetDoNotRetryAgentRequest;
        private string m_BaseRetrievalByIdCommandRequest;
        private string m_BaseRetrievalByCustomerIdCommandRequest;
        private string m_BaseRetrievalCommandRequest;
        private string m_BaseRetrievalCommandRequestSuffix;
        private string m_BaseProgressiveRetrievalCommandRequest;
        private string m_BaseProgressiveRetrievalCommandRequestSuffix;
        private string m_BaseTargetedCallbacksRetrievalCommandRequest;
        private string m_BaseTargetedCallbacksRetrievalCommandRequestSuffix;
        private string m_BaseSetStatusRequest;
        private string m_BaseSetQualificationRequest;
        private string m_GetSystemDataInformationRequest;
        private string m_VerifyMissedRequest;
        private string m_BaseNonTargetedCallbacksRetrievalCommandRequest;
        private string m_BaseNonTargetedCallbacksRetrievalCommandRequestSuffix;
        private string m_AppointmentsContext;

        /// <summary>
        /// Creates SqlParameter based on passed one
        /// </summary>
        /// <param name="paramToCopy">Parameter that would be copied</param>
        /// <returns>New SqlParameter</returns>
        private static SqlParameter CreateParam(SqlParameter paramToCopy)
        {
            // A new object is built instead of reusing the source, so one template parameter can
            // feed several commands. ADO.NET refuses a parameter that already belongs to another
            // command's parameter collection.
            SqlParameter result = new SqlParameter();
            result.ParameterName = paramToCopy.ParameterName;
            result.Direction = paramToCopy.Direction;
            result.SqlDbType = paramToCopy.SqlDbType;
            result.SqlValue = paramToCopy.SqlValue;
            result.Size = paramToCopy.Size;

            // Only these five properties carry over. Others, such as Precision, Scale and
            // SourceColumn, keep their defaults on the copy.
            return result;
        }

        /// <summary>
        /// Check if value is compatible with dbtype.
        /// </summary>
        /// <param name="dbtype">Type of field</param>
        /// <param name="paramValue">Parameter value</param>
        /// <returns>True if parameter is compatible. False if not.</returns>
        private static bool IsCompatible(DBTypes dbtype, object paramValue)
        {
            // Each case tries the same Convert call that CreateParam uses and reports whether it
            // threw. A null value passes every typed case, because these Convert overloads turn
            // null into a default (false, '\0', DateTime.MinValue, 0, 0.0 or an empty string)
            // instead of throwing.
            switch (dbtype)
            {
                case DBTypes.dtBool:
                    try
                    {
                        Convert.ToBoolean(paramValue);
                        return true;
                    }
                    catch { return false; }
                case DBTypes.dtChar:
                    try
                    {
                        // For a string, Convert.ToChar needs exactly one character. So "A" is
                        // compatible and "AB" or "" is not.
                        Convert.ToChar(paramValue);
                        return true;
                    }
                    catch { return false; }
                case DBTypes.dtDate:
                    try
                    {
                        Convert.ToDateTime(paramValue);
                        return true;
                    }
                    catch { return false; }
                case DBTypes.dtFloat:
                    try
                    {
                        // String input is parsed with the current thread culture, so whether "1.5"
                        // or "1,5" counts as a float depends on the machine's settings.
                        Convert.ToDouble(paramValue);
                        return true;
                    }
                    catch { return false; }
                case DBTypes.dtInt:
                    try
                    {
                        // A double such as 3.7 is accepted because Convert rounds it to 4. The
                        // string "3.7" throws FormatException and 3000000000 throws
                        // OverflowException, so both return false.
                        Convert.ToInt32(paramValue);
                        return true;
                    }
                    catch { return false; }
                case DBTypes.dtString:
                    try
                    {
                        // This succeeds for almost any value, since it only fails if the value's
                        // own conversion to text throws.
                        Convert.ToString(paramValue);
                        return true;
                    }
                    catch { return false; }
                // A field of undefined type, or any enum value not listed above, is never reported
                // as compatible.
                case DBTypes.dtUndefined:
                default:
                    return false;

            }
        }

        /// <summary>
        /// Creates SqlParameter based on requested info
        /// </summary>
        /// <param name="paramName">Name of parameter</param>
        /// <param name="dbtype">Type of parameter</param>
        /// <param name="paramValue">Value of parameter</param>
        /// <returns>New SqlParameter</returns>
        private static SqlParameter CreateParam(string paramName, DBTypes dbtype, object paramValue)
        {
            SqlParameter parameter = new SqlParameter();
            parameter.ParameterName = paramName;
            // Every parameter made here is input-only. Output parameters can only come from the
            // copying overload.
            parameter.Direction = ParameterDirection.Input;
            // Each typed case converts first and sets SqlDbType only after the conversion
            // succeeds. On failure the raw value is stored with no explicit type, so ADO.NET
            // infers the type from the value and any mismatch is left to the server. An enum value
            // outside these cases leaves Value unset.
            switch (dbtype)
            {
                case DBTypes.dtBool:
                    parameter.Value = paramValue;
                    try
                    {
                        parameter.Value = Convert.ToBoolean(paramValue);
                        // If ToBoolean throws, for example on the string "yes", the catch keeps
                        // the raw value and SqlDbType stays unset.
                        parameter.SqlDbType = SqlDbType.Bit;
                    }
                    catch
                    {
                        parameter.Value = paramValue;
                    }
                    break;
                case DBTypes.dtChar:
                    try
                    {
                        parameter.Value = Convert.ToChar(paramValue);
                        parameter.SqlDbType = SqlDbType.Char;
                    }
                    catch
                    {
                        parameter.Value = paramValue;
                    }
                    break;
                case DBTypes.dtDate:
                    try
                    {
                        parameter.Value = Convert.ToDateTime(paramValue);
                        parameter.SqlDbType = SqlDbType.DateTime;
                    }
                    catch
                    {
                        parameter.Value = paramValue;
                    }
                    break;
                case DBTypes.dtFloat:
                    try
                    {
                        parameter.Value = Convert.ToDouble(paramValue);
                        parameter.SqlDbType = SqlDbType.Float;
                    }
                    catch
                    {
                        parameter.Value = paramValue;
                    }
                    break;
                case DBTypes.dtInt:
                    try
                    {
                        parameter.Value = Convert.ToInt32(paramValue);
                        // For example, "42" becomes Int 42. "4.2" makes ToInt32 throw, so the
                        // string is sent as-is and its type is inferred as NVarChar.
                        parameter.SqlDbType = SqlDbType.Int;
                    }
                    catch
                    {
                        parameter.Value = paramValue;
                    }
                    break;
                case DBTypes.dtString:
                    try
                    {
                        parameter.Value = Convert.ToString(paramValue);
                        parameter.SqlDbType = SqlDbType.VarChar;
                        // Size is fixed at 250 on both paths, so a longer input string is cut to
                        // 250 characters when the command sends it.
                        parameter.Size = 250;
                    }
                    catch
                    {
                        parameter.Value = paramValue;
                        parameter.Size = 250;
                    }
                    break;
                case DBTypes.dtUndefined:
                    // No conversion is tried. The value goes through unchanged and its SQL type is
                    // inferred by ADO.NET.
                    parameter.Value = paramValue;
                    break;
            }
            return parameter;
        }

        /// <summary>
        /// Generates pard of SQL quiery that describes a rowcount limitation.
        /// </summary>
        /// <returns>Part of SQL quiery</returns>
        private string BaseRetrievalRowCountPart()
        {
            // The command that uses this text must carry a @number parameter. SET ROWCOUNT caps
            // the rows of every later statement on the same connection until it is set back to 0.
            return @"set rowcount @number";
        }

        /// <summary>
        /// Generates part of SQL quiery that describes fields selection.
        /// </summary>
        /// <returns>Part of SQL quiery</returns>
        private string BaseRetrievalSelectPart(string dataSource)
        {
            // This collects extra select expressions from three sources, in a fixed order:
            // destination fields, other meaningful fields, then skill-related fields.
            List<string> allBonusFields = new List<string>();
            for (int i = 0; i < m_DestinationFields.Count; i++)
            {
                // Only destination entries whose Value is -1 are selected as columns. For example,
                // an entry named Phone1 with Value -1 adds CD.[Phone1] as [CDPhone1], while one
                // with Value 3 adds nothing.
                if (m_DestinationFields.Values[i].Value == -1)
                {
                    allBonusFields.Add(String.Format("CD.[{0}] as [CD{0}]", m_DestinationFields.Values[i].Name));
                }
            }
            for(int i=0;i<m_OtherMeaningFulFields.Count;i++)
            {
                // The keys of this list are used as column names, wrapped in brackets and aliased
                // with a CD prefix, just like the destination fields.
                allBonusFields.Add(String.Format("CD.[{0}] as [CD{0}]", m_OtherMeaningFulFields.Keys[i]));
            }

            foreach (var skillRelatedField in m_SkillRelatedFields)
            {
                // Skill-related entries are added exactly as stored, with no brackets or alias, so
                // each must already be a valid select expression.
                allBonusFields.Add(skillRelatedField);
            }

            string result;
            // Six templates are chosen by whether a description field and a customer id field are
            // configured and whether any extra fields were found. Every branch returns the same SD
            // columns; only the CD columns and the FROM clause change. Unused format arguments are
            // ignored by String.Format.
            if (String.IsNullOrEmpty(m_FieldDescription))
            {
                if (String.IsNullOrEmpty(m_FieldCustomerId))
                {
                    if (allBonusFields.Count == 0)
                    {
                        // With no CD columns to return, the contact table is joined only when a
                        // user filter or sort order has parts, since those may refer to CD
                        // columns. Otherwise the query reads SD alone.
                        if ((m_UserFilter != null && m_UserFilter.Parts.Count > 0) || (m_UserSortOrder != null && m_UserSortOrder.Parts.Count > 0))
                        {
                            //there is need to check all fields that are used in filter
                            result = String.Format(
@"select SD.Internal__Id__ as SDInternal__Id__, SD.DialEndDate as SDDialEndDate, SD.State as SDState, SD.ExpectedProfit as SDExpectedProfit, SD.TargetDestination as SDTargetDestination, SD.TargetMedia as SDTargetMedia, SD.TargetHandler as SDTargetHandler, SD.LastDialStatusCount as SDLastDialStatusCount, SD.LastDialStatus as SDLastDialStatus, SD.TotalDialed as SDTotalDialed, SD.ImportTag as SDImportTag, SD.ImportSequence as SDImportSequence, SD.Voicemail as SDVoicemail, SD.DialingModeOverride as SDDialingModeOverride, SD.VoicemailResource as SDVoicemailResource, SD.LastOriginator as SDLastOriginator, SD.LastDialedDestination as SDLastDialedDestination, SD.OriginatorStrategy as SDOriginatorStrategy, SD.DestinationStrategy as SDDestinationStrategy, SD.DialHistory as SDDialHistory, SD.RestrictedDialStartDate as SDRestrictedDialStartDate, SD.UUI as SDUUI from {2} CD inner join {3} SD on CD.[{0}]=SD.Internal__Id__ ",
                                m_FieldContactId, String.Join(",", allBonusFields.ToArray()), dataSource, m_SystemDataTable);
                        }
                        else
                        {
                            //here's no need to check all fields that are used in filter
                            result = String.Format(
@"select SD.Internal__Id__ as SDInternal__Id__, SD.DialEndDate as SDDialEndDate, SD.State as SDState, SD.ExpectedProfit as SDExpectedProfit, SD.TargetDestination as SDTargetDestination, SD.TargetMedia as SDTargetMedia, SD.TargetHandler as SDTargetHandler, SD.LastDialStatusCount as SDLastDialStatusCount, SD.LastDialStatus as SDLastDialStatus, SD.TotalDialed as SDTotalDialed, SD.ImportTag as SDImportTag, SD.ImportSequence as SDImportSequence, SD.Voicemail as SDVoicemail, SD.DialingModeOverride as SDDialingModeOverride, SD.VoicemailResource as SDVoicemailResource, SD.LastOriginator as SDLastOriginator, SD.LastDialedDestination as SDLastDialedDestination, SD.OriginatorStrategy as SDOriginatorStrategy, SD.DestinationStrategy as SDDestinationStrategy, SD.DialHistory as SDDialHistory, SD.RestrictedDialStartDate as SDRestrictedDialStartDate, SD.UUI as SDUUI from {3} SD ",
                                m_FieldContactId, String.Join(",", allBonusFields.ToArray()), dataSource, m_SystemDataTable);
                        }
                    }
                    else
                    {
                        // Here the extras are joined with commas and placed between literal
                        // commas. This is safe only because this branch runs when the list is not
                        // empty.
                        result = String.Format(
@"select SD.Internal__Id__ as SDInternal__Id__, CD.[{0}] as [CD{0}], {1}, SD.DialEndDate as SDDialEndDate, SD.State as SDState, SD.ExpectedProfit as SDExpectedProfit, SD.TargetDestination as SDTargetDestination, SD.TargetMedia as SDTargetMedia, SD.TargetHandler as SDTargetHandler, SD.LastDialStatusCount as SDLastDialStatusCount, SD.LastDialStatus as SDLastDialStatus, SD.TotalDialed as SDTotalDialed, SD.ImportTag as SDImportTag, SD.ImportSequence as SDImportSequence, SD.Voicemail as SDVoicemail, SD.DialingModeOverride as SDDialingModeOverride, SD.VoicemailResource as SDVoicemailResource, SD.LastOriginator as SDLastOriginator, SD.LastDialedDestination as SDLastDialedDestination, SD.OriginatorStrategy as SDOriginatorStrategy,SD.DestinationStrategy as SDDestinationStrategy, SD.DialHistory as SDDialHistory, SD.RestrictedDialStartDate as SDRestrictedDialStartDate, SD.UUI as SDUUI from {2} CD inner join {3} SD on CD.[{0}]=SD.Internal__Id__ ",
                            m_FieldContactId, String.Join(",", allBonusFields.ToArray()), dataSource, m_SystemDataTable);
                    }
                }
                else
                {
                    if (allBonusFields.Count == 0)
                    {
                        // The extras list is empty in this branch, so argument {2} is left out of
                        // the template and no stray comma is produced.
                        result = String.Format(
@"select SD.Internal__Id__ as SDInternal__Id__, CD.[{0}] as [CD{0}], CD.[{1}] as [CD{1}], SD.DialEndDate as SDDialEndDate, SD.State as SDState, SD.ExpectedProfit as SDExpectedProfit, SD.TargetDestination as SDTargetDestination, SD.TargetMedia as SDTargetMedia, SD.TargetHandler as SDTargetHandler, SD.LastDialStatusCount as SDLastDialStatusCount, SD.LastDialStatus as SDLastDialStatus, SD.TotalDialed as SDTotalDialed, SD.ImportTag as SDImportTag, SD.ImportSequence as SDImportSequence, SD.Voicemail as SDVoicemail, SD.DialingModeOverride as SDDialingModeOverride, SD.VoicemailResource as SDVoicemailResource, SD.LastOriginator as SDLastOriginator, SD.LastDialedDestination as SDLastDialedDestination, SD.OriginatorStrategy as SDOriginatorStrategy,SD.DestinationStrategy as SDDestinationStrategy, SD.DialHistory as SDDialHistory, SD.RestrictedDialStartDate as SDRestrictedDialStartDate, SD.UUI as SDUUI from {3} CD inner join {4} SD on CD.[{0}]=SD.Internal__Id__ ",
                            m_FieldContactId, m_FieldCustomerId, String.Join(",", allBonusFields.ToArray()), dataSource, m_SystemDataTable);
                    }
                    else
                    {
                        result = String.Format(
@"select SD.Internal__Id__ as SDInternal__Id__, CD.[{0}] as [CD{0}], CD.[{1}] as [CD{1}], {2}, SD.DialEndDate as SDDialEndDate, SD.State as SDState, SD.ExpectedProfit as SDExpectedProfit, SD.TargetDestination as SDTargetDestination, SD.TargetMedia as SDTargetMedia, SD.TargetHandler as SDTargetHandler, SD.LastDialStatusCount as SDLastDialStatusCount,  SD.LastDialStatus as SDLastDialStatus, SD.TotalDialed as SDTotalDialed, SD.ImportTag as SDImportTag, SD.ImportSequence as SDImportSequence, SD.Voicemail as SDVoicemail, SD.DialingModeOverride as SDDialingModeOverride, SD.VoicemailResource as SDVoicemailResource, SD.LastOriginator as SDLastOriginator, SD.LastDialedDestination as SDLastDialedDestination, SD.OriginatorStrategy as SDOriginatorStrategy,SD.DestinationStrategy as SDDestinationStrategy, SD.DialHistory as SDDialHistory, SD.RestrictedDialStartDate as SDRestrictedDialStartDate, SD.UUI as SDUUI from {3} CD inner join {4} SD on CD.[{0}]=SD.Internal__Id__ ",
                            m_FieldContactId, m_FieldCustomerId, String.Join(",", allBonusFields.ToArray()), dataSource, m_SystemDataTable);
                    }
                }
            }
            else
            {
                if (String.IsNullOrEmpty(m_FieldCustomerId))
                {
                    // Each extra is prefixed with ", " and concatenated, so an empty list adds
                    // nothing. For example, one extra CD.[Zip] as [CDZip] yields ", CD.[Zip] as
                    // [CDZip]" directly after the description column.
                    result = String.Format(
@"select SD.Internal__Id__ as SDInternal__Id__, CD.[{0}] as [CD{0}], CD.[{1}] as [CD{1}]{2}, SD.DialEndDate as SDDialEndDate, SD.State as SDState, SD.ExpectedProfit as SDExpectedProfit, SD.TargetDestination as SDTargetDestination, SD.TargetMedia as SDTargetMedia, SD.TargetHandler as SDTargetHandler, SD.LastDialStatusCount as SDLastDialStatusCount, SD.LastDialStatus as SDLastDialStatus, SD.TotalDialed as SDTotalDialed, SD.ImportTag as SDImportTag, SD.ImportSequence as SDImportSequence, SD.Voicemail as SDVoicemail, SD.DialingModeOverride as SDDialingModeOverride, SD.VoicemailResource as SDVoicemailResource, SD.LastOriginator as SDLastOriginator, SD.LastDialedDestination as SDLastDialedDestination, SD.OriginatorStrategy as SDOriginatorStrategy,SD.DestinationStrategy as SDDestinationStrategy, SD.DialHistory as SDDialHistory, SD.RestrictedDialStartDate as SDRestrictedDialStartDate, SD.UUI as SDUUI from {3} CD inner join {4} SD on CD.[{0}]=SD.Internal__Id__ ",
                        m_FieldContactId, m_FieldDescription, String.Concat(allBonusFields.Select(field => ", " + field)), dataSource, m_SystemDataTable);
                }
                else
                {
                    result = String.Format(
@"select SD.Internal__Id__ as SDInternal__Id__, CD.[{0}] as [CD{0}], CD.[{1}] as [CD{1}], CD.[{2}] as [CD{2}]{3}, SD.DialEndDate as SDDialEndDate, SD.State as SDState, SD.ExpectedProfit as SDExpectedProfit, SD.TargetDestination as SDTargetDestination, SD.TargetMedia as SDTargetMedia, SD.TargetHandler as SDTargetHandler, SD.LastDialStatusCount as SDLastDialStatusCount, SD.LastDialStatus as SDLastDialStatus, SD.TotalDialed as SDTotalDialed, SD.ImportTag as SDImportTag, SD.ImportSequence as SDImportSequence, SD.Voicemail as SDVoicemail, SD.DialingModeOverride as SDDialingModeOverride, SD.VoicemailResource as SDVoicemailResource, SD.LastOriginator as SDLastOriginator, SD.LastDialedDestination as SDLastDialedDestination, SD.OriginatorStrategy as SDOriginatorStrategy,SD.DestinationStrategy as SDDestinationStrategy, SD.DialHistory as SDDialHistory, SD.RestrictedDialStartDate as SDRestrictedDialStartDate, SD.UUI as SDUUI from {4} CD inner join {5} SD on CD.[{0}]=SD.Internal__Id__ ",
                        m_FieldContactId, m_FieldDescription, m_FieldCustomerId, String.Concat(allBonusFields.Select(field => ", " + field)), dataSource, m_SystemDataTable);
                }
            }
            // Every template ends with a space after the FROM clause, so the caller can append
            // further clauses such as a WHERE or ORDER BY directly.
            return result;
        }
    }
}
