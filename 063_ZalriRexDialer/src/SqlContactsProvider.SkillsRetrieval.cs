/*
 * Rebuilds three reusable SQL commands, one each for regular, progressive and non-targeted
 * callback contact retrieval, before each fetch. Each method clears its command's parameters,
 * binds the requested count, the current activity, the local time and the skills string, and then
 * appends the shared filter parameters from m_filterParams. For any media other than Default it
 * also builds a WHERE extension from the static and dynamic destination fields for that media and
 * wraps it between a base request string and a suffix. For Default it returns before touching
 * CommandText, so the command keeps whatever text it had before.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using ZalriRex;

namespace ZalriRex.Dialer
{
    public partial class SqlContactsProvider : BaseDBContactsDataSource10
    {
        /// <summary>
        /// Fills m_RetrievalCommand for a fetch of up to count contacts. Unlike the two methods
        /// below, it adds the m_filterParams instances themselves rather than copies made by
        /// CreateParam.
        /// </summary>
        protected override void PrepareRetrieval(int count, MediaType media, string activity, string skills)
        {

            // The command object is reused across calls, so clearing first keeps parameters from a
            // previous call from being added again under the same names.
            m_RetrievalCommand.Parameters.Clear();
            m_RetrievalCommand.Parameters.Add(new SqlParameter("@number", count));
            SqlParameter param1 = new SqlParameter("@currentActivity", activity);
            param1.SqlDbType = SqlDbType.Char;
            param1.Size = 32;
            m_RetrievalCommand.Parameters.Add(param1);
            // DateTime.Now is the local clock of this process, not the database server's time.
            m_RetrievalCommand.Parameters.Add(new SqlParameter("@now", DateTime.Now));
            SqlParameter param2 = new SqlParameter("@skills", SqlDbType.NVarChar, -1);
            // A SqlParameter whose Value is null counts as not supplied, so a null skills string
            // is sent as DBNull to reach SQL as NULL; size -1 makes it nvarchar(max).
            if (skills == null)
                param2.SqlValue = DBNull.Value;
            else
                param2.SqlValue = skills;
            m_RetrievalCommand.Parameters.Add(param2);

            // The filter parameters are bound in both branches. Only non-Default media goes on to
            // rewrite CommandText.
            if (media == MediaType.Default)
            {
                for (int i = 0; i < m_filterParams.Count; i++)
                    m_RetrievalCommand.Parameters.Add(m_filterParams[i]);
                return;
            }
            for (int i = 0; i < m_filterParams.Count; i++)
                m_RetrievalCommand.Parameters.Add(m_filterParams[i]);

            // Each static field becomes a plain non-null test; for example, fields Phone and
            // Mobile give "CD.[Phone] is not null" and "CD.[Mobile] is not null".
            string[] conditions1 = GetStaticDestinationFields(media);
            string[] conditions2s = new string[conditions1.Length];
            for (int i = 0; i < conditions2s.Length; i++)
            {
                conditions2s[i] = string.Format("CD.[{0}] is not null", conditions1[i]);
            }
            // Dynamic fields need both a media match and a destination, so each entry yields one
            // condition plus one parameter.
            DestinationMediaCondition[] conditions2 = GetDynamicDestinationFields(media);
            string[] conditions3s = new string[conditions2.Length];
            for (int i = 0; i < conditions3s.Length; i++)
            {
                // The index i links the placeholder @dyn{i} to the parameter added on the next
                // line. With MediaField M and DestinationField D at i=0, this gives "(CD.[M]=@dyn0
                // and CD.[D] is not null)", with @dyn0 bound to media.
                conditions3s[i] = string.Format("(CD.[{0}]=@dyn{1} and CD.[{2}] is not null)", conditions2[i].MediaField, i, conditions2[i].DestinationField);
                m_RetrievalCommand.Parameters.Add(new SqlParameter("@dyn" + i, media));
            }
            // All conditions are ORed, and the result is ORed again with a stored target
            // destination whose TargetMedia equals the media's integer value or is null. That
            // value is inlined as text, not bound as a parameter. With no conditions at all, only
            // base and suffix are joined and argument {1} goes unused.
            if (conditions3s.Length > 0)
                m_RetrievalCommand.CommandText = string.Format("{0} and ({1} or (SD.TargetDestination is not null and (SD.TargetMedia={3} or SD.TargetMedia is null) ) ) {2}", m_BaseRetrievalCommandRequest, string.Join(" or ", conditions2s.Concat(conditions3s)), m_BaseRetrievalCommandRequestSuffix, (int)media);
            else if (conditions2s.Length > 0)
                m_RetrievalCommand.CommandText = string.Format("{0} and ({1} or (SD.TargetDestination is not null and (SD.TargetMedia={3} or SD.TargetMedia is null))) {2}", m_BaseRetrievalCommandRequest, string.Join(" or ", conditions2s), m_BaseRetrievalCommandRequestSuffix, (int)media);
            else
                m_RetrievalCommand.CommandText = string.Format("{0} {2}", m_BaseRetrievalCommandRequest, string.Join(" or ", conditions2s), m_BaseRetrievalCommandRequestSuffix);
        }

        /// <summary>
        /// Same steps as PrepareRetrieval, but applied to m_RetrievalProgressiveCommand with the
        /// progressive base request and suffix.
        /// </summary>
        protected override void PrepareProgressiveRetrieval(int count, MediaType media, string currentActivity, string skills)
        {
            m_RetrievalProgressiveCommand.Parameters.Clear();
            m_RetrievalProgressiveCommand.Parameters.Add(new SqlParameter("@number", count));
            SqlParameter param1 = new SqlParameter("@currentActivity", currentActivity);
            param1.SqlDbType = SqlDbType.Char;
            param1.Size = 32;
            m_RetrievalProgressiveCommand.Parameters.Add(param1);
            m_RetrievalProgressiveCommand.Parameters.Add(new SqlParameter("@now", DateTime.Now));
            SqlParameter param2 = new SqlParameter("@skills", SqlDbType.NVarChar, -1);
            if (skills == null)
                param2.SqlValue = DBNull.Value;
            else
                param2.SqlValue = skills;
            m_RetrievalProgressiveCommand.Parameters.Add(param2);

            // Here each filter parameter passes through CreateParam before being added, in both
            // branches.
            if (media == MediaType.Default)
            {
                for (int i = 0; i < m_filterParams.Count; i++)
                    m_RetrievalProgressiveCommand.Parameters.Add(CreateParam(m_filterParams[i]));
                return;
            }
            for (int i = 0; i < m_filterParams.Count; i++)
                m_RetrievalProgressiveCommand.Parameters.Add(CreateParam(m_filterParams[i]));

            // The destination conditions, dynamic parameters and three-way choice of CommandText
            // match PrepareRetrieval.
            string[] conditions1 = GetStaticDestinationFields(media);
            string[] conditions2s = new string[conditions1.Length];
            for (int i = 0; i < conditions2s.Length; i++)
            {
                conditions2s[i] = string.Format("CD.[{0}] is not null", conditions1[i]);
            }
            DestinationMediaCondition[] conditions2 = GetDynamicDestinationFields(media);
            string[] conditions3s = new string[conditions2.Length];
            for (int i = 0; i < conditions3s.Length; i++)
            {
                conditions3s[i] = string.Format("(CD.[{0}]=@dyn{1} and CD.[{2}] is not null)", conditions2[i].MediaField, i, conditions2[i].DestinationField);
                m_RetrievalProgressiveCommand.Parameters.Add(new SqlParameter("@dyn" + i, media));
            }
            if (conditions3s.Length > 0)
                m_RetrievalProgressiveCommand.CommandText = string.Format("{0} and ({1} or (SD.TargetDestination is not null and (SD.TargetMedia={3} or SD.TargetMedia is null)) ) {2}", m_BaseProgressiveRetrievalCommandRequest, string.Join(" or ", conditions2s.Concat(conditions3s)), m_BaseProgressiveRetrievalCommandRequestSuffix, (int)media);
            else if (conditions2s.Length > 0)
                m_RetrievalProgressiveCommand.CommandText = string.Format("{0} and ({1} or (SD.TargetDestination is not null and (SD.TargetMedia={3} or SD.TargetMedia is null))) {2}", m_BaseProgressiveRetrievalCommandRequest, string.Join(" or ", conditions2s), m_BaseProgressiveRetrievalCommandRequestSuffix, (int)media);
            else
                m_RetrievalProgressiveCommand.CommandText = string.Format("{0} {2}", m_BaseProgressiveRetrievalCommandRequest, string.Join(" or ", conditions2s), m_BaseProgressiveRetrievalCommandRequestSuffix);
        }

        protected override void PrepareNonTargetedCallbacks(int count, MediaType media, string currentActivity, bool dialingModeOverrideNeeded, string skills)
        {
            m_RetrievalNonTargetedCallbacksCommand.Parameters.Clear();
            // This flag is bound before @number, making it the first entry in the parameter
            // collection.
            m_RetrievalNonTargetedCallbacksCommand.Parameters.Add(new SqlParameter("@dialingModeOverrideNeeded", dialingModeOverrideNeeded));
            m_RetrievalNonTargetedCallbacksCommand.Parameters.Add(new SqlParameter("@number", count));

            SqlParameter param1 = new SqlParameter("@currentActivity", currentActivity);
            param1.SqlDbType = SqlDbType.Char;
            param1.Size = 32;
            m_RetrievalNonTargetedCallbacksCommand.Parameters.Add(param1);

            m_RetrievalNonTargetedCallbacksCommand.Parameters.Add(new SqlParameter("@now", DateTime.Now));

            SqlParameter param2 = new SqlParameter("@skills", SqlDbType.NVarChar, -1);
            if (skills == null)
                param2.SqlValue = DBNull.Value;
            else
                param2.SqlValue = skills;
            m_RetrievalNonTargetedCallbacksCommand.Parameters.Add(param2);

            // As in the progressive method, filter parameters are passed through CreateParam
            // before being added, in both branches.
            if (media == MediaType.Default)
            {
                for (int i = 0; i < m_filterParams.Count; i++)
                    m_RetrievalNonTargetedCallbacksCommand.Parameters.Add(CreateParam(m_filterParams[i]));
                return;
            }
            for (int i = 0; i < m_filterParams.Count; i++)
                m_RetrievalNonTargetedCallbacksCommand.Parameters.Add(CreateParam(m_filterParams[i]));

            // The static and dynamic destination conditions are built the same way as in
            // PrepareRetrieval, using this command's own base request and suffix.
            string[] conditions1 = GetStaticDestinationFields(media);
            string[] conditions2s = new string[conditions1.Length];
            for (int i = 0; i < conditions2s.Length; i++)
            {
                conditions2s[i] = string.Format("CD.[{0}] is not null", conditions1[i]);
            }
            DestinationMediaCondition[] conditions2 = GetDynamicDestinationFields(media);
            string[] conditions3s = new string[conditions2.Length];
            for (int i = 0; i < conditions3s.Length; i++)
            {
                conditions3s[i] = string.Format("(CD.[{0}]=@dyn{1} and CD.[{2}] is not null)", conditions2[i].MediaField, i, conditions2[i].DestinationField);
                m_RetrievalNonTargetedCallbacksCommand.Parameters.Add(new SqlParameter("@dyn" + i, media));
            }
            if (conditions3s.Length > 0)
                m_RetrievalNonTargetedCallbacksCommand.CommandText = string.Format("{0} and ({1} or (SD.TargetDestination is not null and (SD.TargetMedia={3} or SD.TargetMedia is null)) ) {2}", m_BaseNonTargetedCallbacksRetrievalCommandRequest, string.Join(" or ", conditions2s.Concat(conditions3s)), m_BaseNonTargetedCallbacksRetrievalCommandRequestSuffix, (int)media);
            else if (conditions2s.Length > 0)
                m_RetrievalNonTargetedCallbacksCommand.CommandText = string.Format("{0} and ({1} or (SD.TargetDestination is not null and (SD.TargetMedia={3} or SD.TargetMedia is null))) {2}", m_BaseNonTargetedCallbacksRetrievalCommandRequest, string.Join(" or ", conditions2s), m_BaseNonTargetedCallbacksRetrievalCommandRequestSuffix, (int)media);
            else
                m_RetrievalNonTargetedCallbacksCommand.CommandText = string.Format("{0} {2}", m_BaseNonTargetedCallbacksRetrievalCommandRequest, string.Join(" or ", conditions2s), m_BaseNonTargetedCallbacksRetrievalCommandRequestSuffix);
        }

        private List<SqlParameter> m_filterParams = new List<SqlParameter>();

    }
}
