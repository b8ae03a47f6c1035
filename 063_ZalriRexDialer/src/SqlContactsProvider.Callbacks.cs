/*
 * Builds and installs per-instance stored procedures for targeted callback retrieval, and fills
 * the parameters of the provider's shared lock, unlock, lookup, set-callback and retry commands.
 * The two Persist methods first call PrepareGetTargetedCallbacksRetrieval so that
 * m_RetrievalTargetedCallbacksCommand holds current text and parameters. They then turn every
 * parameter except @now into a T-SQL declare plus set, wrap the command text in a procedure body,
 * and create or alter it under a name ending in Id. The Prepare methods reuse the same command
 * objects between calls, so each one clears the parameter collection before adding its own set.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

using ZalriRex.Data;

namespace ZalriRex.Dialer
{
	public partial class SqlContactsProvider : BaseDBContactsDataSource10
	{
		/// <summary>
		/// Doubles every single quote so a value can be placed inside a quoted T-SQL literal, for
		/// example O'Neil becomes O''Neil; null yields an empty string, so the literal becomes ''.
		/// </summary>
		private static string EscapeSqlLiteral(object value)
		{
			return value == null ? string.Empty : value.ToString().Replace("'", "''");
		}

		/// <summary>
		/// Builds the same body as PersistTargetedCallbacksRetrieval and then rewrites it with
		/// plain string replacements into a window-based variant named "GetTargetedCallbacksEx" +
		/// Id. Each replacement only takes effect where its exact substring appears in the command
		/// text, so rewording that text changes the result without any error.
		/// </summary>
		protected void PersistTargetedCallbacksRetrievalEx(DBConnectionProperties connectionProperties)
		{
			try
			{
				// The values filled in here are turned into constants inside the procedure text,
				// so the procedure reflects them as they were at the moment it was persisted.
				PrepareGetTargetedCallbacksRetrieval(MediaType.Voice, Id);
				StringBuilder sb = new StringBuilder(512);
				List<string> lParams = new List<string>();
				// Only @now stays a real procedure argument; the text begins at the parameter
				// list, so the procedure name is supplied separately to CreateOrAlter.
				sb.AppendLine("(@now datetime) as begin");
				foreach (SqlParameter param in m_RetrievalTargetedCallbacksCommand.Parameters)
				{
					// @now is already declared in the header above, and @number is skipped, so
					// neither gets a declare or a set.
					if (param.ParameterName.Equals("@now") || param.ParameterName.Equals("@number"))
						continue;
        			// @currentActivity is always declared as char(32) and set to this instance's
        			// Id rather than to the parameter's own value, which ties the procedure to the
        			// same Id that suffixes its name.
        			if(param.ParameterName.Equals("@currentActivity"))
        			{
        				sb.AppendFormat("declare @currentActivity char(32);\n");
		     			lParams.Add(string.Format("set @currentActivity ='{0}';", EscapeSqlLiteral(Id)));
		     			continue;
        			}

					// Maps each parameter's SqlDbType to a declaration. Image, Money, NChar, NText
					// and any type without a case produce neither a declare nor a set.
					switch (param.SqlDbType)
					{
						case SqlDbType.Bit:
							sb.AppendFormat("declare {0} bit;\n", param.ParameterName);
							// Bit, Decimal, Float and Int values are inserted unquoted, using the
							// string form of SqlValue.
							lParams.Add(string.Format("set {0} = {1};", param.ParameterName, param.SqlValue));
							break;
						case SqlDbType.Char:
							sb.AppendFormat("declare {0} char({1});\n", param.ParameterName, param.Size);
							// Char and DateTime values are quoted and escaped, so the DateTime
							// literal uses the string form of its SqlValue.
							lParams.Add(string.Format("set {0} = '{1}';", param.ParameterName, EscapeSqlLiteral(param.SqlValue)));
							break;
						case SqlDbType.DateTime:
							sb.AppendFormat("declare {0} datetime;\n", param.ParameterName);
							lParams.Add(string.Format("set {0} = '{1}';", param.ParameterName, EscapeSqlLiteral(param.SqlValue)));
							break;
						case SqlDbType.Decimal:
							sb.AppendFormat("declare {0} decimal;\n", param.ParameterName);
							lParams.Add(string.Format("set {0} = {1};", param.ParameterName, param.SqlValue));
							break;
						case SqlDbType.Float:
							sb.AppendFormat("declare {0} float;\n", param.ParameterName);
							lParams.Add(string.Format("set {0} = {1};", param.ParameterName, param.SqlValue));
							break;
						case SqlDbType.Int:
							sb.AppendFormat("declare {0} int;\n", param.ParameterName);
							lParams.Add(string.Format("set {0} = {1};", param.ParameterName, param.SqlValue));
							break;
						case SqlDbType.Image:
						case SqlDbType.Money:
							break;
						case SqlDbType.NChar:
							break;
						case SqlDbType.NText:
							break;
						case SqlDbType.NVarChar:
							// A negative Size selects MAX: Size -1 gives nvarchar(MAX), while Size
							// 50 gives nvarchar(50).
							if (param.Size < 0)
								sb.AppendFormat("declare {0} nvarchar(MAX);\n", param.ParameterName);
							else
								sb.AppendFormat("declare {0} nvarchar({1});\n", param.ParameterName, param.Size);
							// DBNull is written as an unquoted NULL; any other value is escaped
							// and quoted.
							if (param.SqlValue == DBNull.Value)
								lParams.Add(string.Format("set {0} = NULL;", param.ParameterName));
							else
								lParams.Add(string.Format("set {0} = '{1}';", param.ParameterName, EscapeSqlLiteral(param.SqlValue)));
							break;
						case SqlDbType.VarChar:
							if (param.Size < 0)
								sb.AppendFormat("declare {0} varchar(MAX);\n", param.ParameterName);
							else
								sb.AppendFormat("declare {0} varchar({1});\n", param.ParameterName, param.Size);
							if (param.SqlValue == DBNull.Value)
								lParams.Add(string.Format("set {0} = NULL;", param.ParameterName));
							else
								lParams.Add(string.Format("set {0} = '{1}';", param.ParameterName, EscapeSqlLiteral(param.SqlValue)));
							break;

					}
				}

				// The set statements are appended only after every declare, so each variable
				// exists before it is assigned; that is why the declares and sets are collected in
				// two separate places.
				foreach (string s in lParams)
					sb.AppendLine(s);

				// The command text goes after the assignments, and " end" closes the begin opened
				// in the header.
				sb.Append(m_RetrievalTargetedCallbacksCommand.CommandText);
				sb.Append(" end");

				// Taking the text as a string allows the replacements below to reshape it before
				// it is installed.
				string commandText = sb.ToString();

				// Replaces the single @now argument with a time window, a flag that widens the
				// activity filter, and an agent filter.
				commandText = commandText.Replace("(@now datetime)", "(@start datetime, @end datetime, @includeAllActivities bit, @agent nvarchar(32))");
				// Together with the next line, this selects rows by their DialStartDate inside the
				// window: with @start 09:00 and @end 10:00, a start of 09:30 matches, while a
				// start of 08:30 does not, whatever its end date.
				commandText = commandText.Replace("SD.DialStartDate<@now", "SD.DialStartDate<@end");
				commandText = commandText.Replace("SD.DialEndDate>@now", "SD.DialStartDate>@start");
				// Every remaining use of @now in the calls and CASE below is moved to @start,
				// because @now no longer exists in the new signature.
				commandText = commandText.Replace("@now, @minDate, @maxDate", "@start, @minDate, @maxDate");
				commandText = commandText.Replace("WHEN @now is null", "WHEN @start is null");
				commandText = commandText.Replace("dbo.GetTimeSequence(@now,", "dbo.GetTimeSequence(@start,");
				// When @includeAllActivities is 1, rows whose CurrentActivity does not start with
				// '_' are also returned, in addition to rows for this instance's activity and rows
				// with no activity.
				commandText = commandText.Replace("(SD.CurrentActivity=@currentActivity OR SD.CurrentActivity is null)"
					, "(SD.CurrentActivity=@currentActivity OR SD.CurrentActivity is null OR (@includeAllActivities=1 AND SUBSTRING(SD.CurrentActivity,1,1)<>'_' ))");
				// T1700305.1.Dialer.Callback-of-a-target-skill-to-an-agent
				commandText = commandText.Replace("SD.TargetHandler is not null", "(SD.TargetHandler = @agent OR @agent is null)");
				// T1700305.1.Dialer.Callback-of-a-target-skill-to-an-agent - If I agent has two callbacks from the same destination, I need to know the time of the most recent one
				commandText = commandText.Replace("SD.DialEndDate as SDDialEndDate", "SD.DialEndDate as SDDialEndDate, SD.DialStartDate as SDDialStartDate");

				// With connection properties, a separate design connection is opened and disposed
				// by the using block; without them, the retrieval command's own connection is
				// opened and used.
				if (connectionProperties != null)
				{
					using (SqlConnection connection = CreateDesignConnection(connectionProperties))
					{
						OpenConnection(connection);
						// The procedure is created or altered and granted Execute for the
						// CollectorUser role.
						DataManager.CreateOrAlter(connection, SqlObjectType.SqlStoredProcedure, "GetTargetedCallbacksEx" + Id, commandText, DbRole.CollectorUser, DbPermission.Execute);
					}
				}
				else
				{
					// This connection is not disposed here; it is closed in the finally block
					// below.
					OpenConnection(m_RetrievalTargetedCallbacksCommand.Connection);
					DataManager.CreateOrAlter(m_RetrievalTargetedCallbacksCommand.Connection as SqlConnection, SqlObjectType.SqlStoredProcedure, "GetTargetedCallbacksEx" + Id, commandText, DbRole.CollectorUser, DbPermission.Execute);
				}
			}
			catch (Exception e)
			{
				// Failures are only traced. The caller gets no exception, and the procedure may be
				// left as it was before.
				Trace.WriteLine(e.ToString());
			}
			finally
			{
				try
				{
					// Runs on both paths, including after a failure. Any exception raised while
					// closing is discarded so that it cannot replace the outcome of the try block.
					m_RetrievalTargetedCallbacksCommand.Connection.Close();
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Passing null makes the install use the retrieval command's own connection.
		/// </summary>
		protected void PersistTargetedCallbacksRetrieval()
		{
			PersistTargetedCallbacksRetrieval(null);
		}

		protected void PersistTargetedCallbacksRetrieval(DBConnectionProperties connectionProperties)
		{
			try
			{
				PrepareGetTargetedCallbacksRetrieval(MediaType.Voice, Id);
				StringBuilder sb = new StringBuilder(512);
				List<string> lParams = new List<string>();
				sb.AppendLine("(@now datetime) as begin");
				foreach (SqlParameter param in m_RetrievalTargetedCallbacksCommand.Parameters)
				{
					if (param.ParameterName.Equals("@now") || param.ParameterName.Equals("@number"))
						continue;
        			if(param.ParameterName.Equals("@currentActivity"))
        			{
        				sb.AppendFormat("declare @currentActivity char(32);\n");
		     			lParams.Add(string.Format("set @currentActivity ='{0}';", EscapeSqlLiteral(Id)));
		     			continue;
        			}

					switch (param.SqlDbType)
					{
						case SqlDbType.Bit:
							sb.AppendFormat("declare {0} bit;\n", param.ParameterName);
							lParams.Add(string.Format("set {0} = {1};", param.ParameterName, param.SqlValue));
							break;
						case SqlDbType.Char:
							sb.AppendFormat("declare {0} char({1});\n", param.ParameterName, param.Size);
							lParams.Add(string.Format("set {0} = '{1}';", param.ParameterName, EscapeSqlLiteral(param.SqlValue)));
							break;
						case SqlDbType.DateTime:
							sb.AppendFormat("declare {0} datetime;\n", param.ParameterName);
							lParams.Add(string.Format("set {0} = '{1}';", param.ParameterName, EscapeSqlLiteral(param.SqlValue)));
							break;
						case SqlDbType.Decimal:
							sb.AppendFormat("declare {0} decimal;\n", param.ParameterName);
							lParams.Add(string.Format("set {0} = {1};", param.ParameterName, param.SqlValue));
							break;
						case SqlDbType.Float:
							sb.AppendFormat("declare {0} float;\n", param.ParameterName);
							lParams.Add(string.Format("set {0} = {1};", param.ParameterName, param.SqlValue));
							break;
						case SqlDbType.Int:
							sb.AppendFormat("declare {0} int;\n", param.ParameterName);
							lParams.Add(string.Format("set {0} = {1};", param.ParameterName, param.SqlValue));
							break;
						case SqlDbType.Image:
						case SqlDbType.Money:
							break;
						case SqlDbType.NChar:
							break;
						case SqlDbType.NText:
							break;
						case SqlDbType.NVarChar:
							if (param.Size < 0)
								sb.AppendFormat("declare {0} nvarchar(MAX);\n", param.ParameterName);
							else
								sb.AppendFormat("declare {0} nvarchar({1});\n", param.ParameterName, param.Size);
							if (param.SqlValue == DBNull.Value)
								lParams.Add(string.Format("set {0} = NULL;", param.ParameterName));
							else
								lParams.Add(string.Format("set {0} = '{1}';", param.ParameterName, EscapeSqlLiteral(param.SqlValue)));
							break;
						case SqlDbType.VarChar:
							if (param.Size < 0)
								sb.AppendFormat("declare {0} varchar(MAX);\n", param.ParameterName);
							else
								sb.AppendFormat("declare {0} varchar({1});\n", param.ParameterName, param.Size);
							if (param.SqlValue == DBNull.Value)
								lParams.Add(string.Format("set {0} = NULL;", param.ParameterName));
							else
								lParams.Add(string.Format("set {0} = '{1}';", param.ParameterName, EscapeSqlLiteral(param.SqlValue)));
							break;

					}
				}

				foreach (string s in lParams)
					sb.AppendLine(s);

				sb.Append(m_RetrievalTargetedCallbacksCommand.CommandText);
				sb.Append(" end");

				// The connection choice and the clean-up in the finally block match those of
				// PersistTargetedCallbacksRetrievalEx.
				if (connectionProperties != null)
				{
					using (SqlConnection connection = CreateDesignConnection(connectionProperties))
					{
						OpenConnection(connection);
						DataManager.CreateOrAlter(connection, SqlObjectType.SqlStoredProcedure, "GetTargetedCallbacks" + Id, sb.ToString(), DbRole.CollectorUser, DbPermission.Execute);
					}
				}
				else
				{
					OpenConnection(m_RetrievalTargetedCallbacksCommand.Connection);
					DataManager.CreateOrAlter(m_RetrievalTargetedCallbacksCommand.Connection as SqlConnection, SqlObjectType.SqlStoredProcedure, "GetTargetedCallbacks" + Id, sb.ToString(), DbRole.CollectorUser, DbPermission.Execute);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine(e.ToString());
			}
			finally
			{
				try
				{
					m_RetrievalTargetedCallbacksCommand.Connection.Close();
				}
				catch
				{
				}
			}
		}

		protected override void PrepareRetrievalById(string internalId)
		{
			m_RetrievalByIdCommand.Parameters.Clear();
			m_RetrievalByIdCommand.Parameters.Add(new SqlParameter("@number", 1));

			SqlParameter param = new SqlParameter("@id", internalId);
			param.SqlDbType = System.Data.SqlDbType.Char;
			param.Size = 32;
			// A parameter whose Value is null is treated by ADO.NET as not supplied, so null is
			// turned into DBNull to send SQL NULL.
			if (internalId == null)
				param.SqlValue = DBNull.Value;
			m_RetrievalByIdCommand.Parameters.Add(param);
		}

		protected override void PrepareRetrievalByCustomerId(string internalId, string customerId)
		{
			m_RetrievalByCustomerIdCommand.Parameters.Clear();
			m_RetrievalByCustomerIdCommand.Parameters.Add(new SqlParameter("@number", 1));

			SqlParameter param = new SqlParameter("@id", internalId);
			param.SqlDbType = System.Data.SqlDbType.Char;
			param.Size = 32;
			if (internalId == null)
				param.SqlValue = DBNull.Value;
			m_RetrievalByCustomerIdCommand.Parameters.Add(param);

			param = new SqlParameter("@custid", customerId);
			if (customerId == null)
				param.SqlValue = DBNull.Value;
			m_RetrievalByCustomerIdCommand.Parameters.Add(param);
		}
		
		//T1700306.1.Dialer.Assigning-callbacks-from-one-skill-to-an-agent
		protected override void PrepareRetrieval(int count, ZalriRex.MediaType media, string activity)
		{
			// Forwards to the four-argument overload with null as the last argument.
			PrepareRetrieval(count, media, activity, null);
		}
		//T1700306.1.Dialer.Assigning-callbacks-from-one-skill-to-an-agent
		protected override void PrepareProgressiveRetrieval(int count, ZalriRex.MediaType media, string currentActivity)
		{
			// Forwards to the four-argument overload with null as the last argument.
			PrepareProgressiveRetrieval(count, media, currentActivity, null);
		}
		//T1700306.1.Dialer.Assigning-callbacks-from-one-skill-to-an-agent
		protected override void PrepareNonTargetedCallbacks(int count, ZalriRex.MediaType media, string currentActivity, bool dialingModeOverrideNeeded)
		{
			// Forwards to the five-argument overload with null as the last argument.
			PrepareNonTargetedCallbacks(count, media, currentActivity, dialingModeOverrideNeeded, null);
		}

		protected override void PrepareLock(object[] ids)
		{
			m_LockCommand.Parameters.Clear();
			string[] parameters = new string[ids.Length];
			for( int i = 0; i < ids.Length; i++ )
			{
				parameters[i] = "@id" + i.ToString();
				m_LockCommand.Parameters.Add( new SqlParameter( parameters[i], ids[i]));
			}
			m_LockCommand.CommandText = string.Format( "{0} and {1} in ({2})", m_BaseLockCommandRequest, m_FieldContactId, string.Join( ",", parameters));
		}
		
		protected override void PrepareUnlock(object[] ids)
		{
			m_UnlockCommand.Parameters.Clear();
			string[] parameters = new string[ids.Length];
			for( int i = 0; i < ids.Length; i++ )
			{
				parameters[i] = "@id" + i.ToString();
				m_UnlockCommand.Parameters.Add( new SqlParameter( parameters[i], ids[i]));
			}
			m_UnlockCommand.CommandText = string.Format( "{0} and {1} in ({2})", m_BaseUnlockCommandRequest, m_FieldContactId, string.Join( ",", parameters));
		}

		protected override void PrepareSetCallback(string internalId, string agentId,
			string targetHandler, string targetActivityId, string previousActivity, string targetDestination,
			DateTime dialStartDate, DateTime dialEndDate, int dialingModeOverride, bool increaseDialed)
		{
			m_SetCallbackCommand.Parameters.Clear();

			// The bool is sent as the integer 1 or 0.
			int increase;
			if (increaseDialed)
				increase = 1;
			else
				increase = 0;

			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@increaseDialed", increase));

			SqlParameter param = null;

			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@state", 15));
			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@dialStartDate", dialStartDate));
			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@dialEndDate", dialEndDate));

			// An empty string is treated exactly like null, so an empty handler is stored as NULL
			// and not as ''.
			if (string.IsNullOrEmpty(targetHandler))
			{
				param = new SqlParameter();
				param.ParameterName = "@targetHandler";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = DBNull.Value;
			}
			else
			{
				param = new SqlParameter();
				param.ParameterName = "@targetHandler";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = targetHandler;
			}
			m_SetCallbackCommand.Parameters.Add(param);
			if (string.IsNullOrEmpty(targetDestination))
			{
				param = new SqlParameter();
				param.ParameterName = "@targetDestination";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = DBNull.Value;
			}
			else
			{
				param = new SqlParameter();
				param.ParameterName = "@targetDestination";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = targetDestination;
			}
			m_SetCallbackCommand.Parameters.Add(param);

			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@dialingModeOverride", dialingModeOverride));
			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@id", internalId));
			// DateTime.Now is local time taken when the parameters are prepared, not when the
			// command runs.
			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@now", DateTime.Now));


			// This overload has no voicemail input, so the parameter is always present with a NULL
			// value and a size of 100.
			param = new SqlParameter();
			param.ParameterName = "@voicemail";
			param.DbType = DbType.String;
			param.Size = 100;
			param.Value = DBNull.Value;
			m_SetCallbackCommand.Parameters.Add(param);


			// Empty or null activity ids are sent as NULL, in the same way as targetHandler and
			// targetDestination.
			if (string.IsNullOrEmpty(targetActivityId))
			{
				param = new SqlParameter();
				param.ParameterName = "@currentActivity";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = DBNull.Value;
			}
			else
			{
				param = new SqlParameter();
				param.ParameterName = "@currentActivity";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = targetActivityId;
			}
			m_SetCallbackCommand.Parameters.Add(param);


			if (string.IsNullOrEmpty(previousActivity))
			{
				param = new SqlParameter();
				param.ParameterName = "@previousActivity";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = DBNull.Value;
			}
			else
			{
				param = new SqlParameter();
				param.ParameterName = "@previousActivity";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = previousActivity;
			}
			m_SetCallbackCommand.Parameters.Add(param);
		}//PrepareSetCallback

		protected override void PrepareSetCallback(string internalId, string agentId,
			string targetHandler, string targetActivityId, string previousActivity,
			string targetDestination, DateTime dialStartDate, DateTime dialEndDate,
			int dialingModeOverride, bool increaseDialed, string voicemail,
			string voicemailResource)
		{
			m_SetCallbackCommand.Parameters.Clear();

			int increase;
			if (increaseDialed)
				increase = 1;
			else
				increase = 0;

			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@increaseDialed", increase));

			SqlParameter param = null;

			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@state", 15));
			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@dialStartDate", dialStartDate));
			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@dialEndDate", dialEndDate));

			if (string.IsNullOrEmpty(targetHandler))
			{
				param = new SqlParameter();
				param.ParameterName = "@targetHandler";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = DBNull.Value;
			}
			else
			{
				param = new SqlParameter();
				param.ParameterName = "@targetHandler";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = targetHandler;
			}
			m_SetCallbackCommand.Parameters.Add(param);

			if (string.IsNullOrEmpty(targetDestination))
			{
				param = new SqlParameter();
				param.ParameterName = "@targetDestination";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = DBNull.Value;
			}
			else
			{
				param = new SqlParameter();
				param.ParameterName = "@targetDestination";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = targetDestination;
			}
			m_SetCallbackCommand.Parameters.Add(param);

			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@dialingModeOverride", dialingModeOverride));
			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@id", internalId));
			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@now", DateTime.Now));

			// An empty voicemail is sent as NULL; otherwise the text is sent with a size of 100.
			if (string.IsNullOrEmpty(voicemail))
			{
				param = new SqlParameter();
				param.ParameterName = "@voicemail";
				param.DbType = DbType.String;
				param.Size = 100;
				param.Value = DBNull.Value;
			}
			else
			{
				param = new SqlParameter();
				param.ParameterName = "@voicemail";
				param.DbType = DbType.String;
				param.Size = 100;
				param.Value = voicemail;
			}
			m_SetCallbackCommand.Parameters.Add(param);

			// The resource is sent as NULL whenever voicemail is empty, even if a resource is
			// given. Otherwise voicemailResource is passed unchanged.
			if (string.IsNullOrEmpty(voicemail))
			{
				param = new SqlParameter();
				param.ParameterName = "@voicemailresource";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = DBNull.Value;
			}
			else
			{
				param = new SqlParameter();
				param.ParameterName = "@voicemailresource";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = voicemailResource;
			}
			m_SetCallbackCommand.Parameters.Add(param);

			if (string.IsNullOrEmpty(targetActivityId))
			{
				param = new SqlParameter();
				param.ParameterName = "@currentActivity";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = DBNull.Value;
			}
			else
			{
				param = new SqlParameter();
				param.ParameterName = "@currentActivity";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = targetActivityId;
			}
			m_SetCallbackCommand.Parameters.Add(param);


			if (string.IsNullOrEmpty(previousActivity))
			{
				param = new SqlParameter();
				param.ParameterName = "@previousActivity";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = DBNull.Value;
			}
			else
			{
				param = new SqlParameter();
				param.ParameterName = "@previousActivity";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = previousActivity;
			}
			m_SetCallbackCommand.Parameters.Add(param);
		}//PrepareSetCallback

		protected override void PrepareSetCallback(string internalId, string agentId,
			string targetHandler, string targetActivityId, string previousActivity,
			string targetDestination, DateTime dialStartDate, DateTime dialEndDate,
			int dialingModeOverride, bool increaseDialed, string voicemail,
			string voicemailResource, string uui)
		{
			m_SetCallbackCommand.Parameters.Clear();

			int increase;
			if (increaseDialed)
				increase = 1;
			else
				increase = 0;

			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@increaseDialed", increase));

			SqlParameter param = null;

			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@state", 15));
			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@dialStartDate", dialStartDate));
			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@dialEndDate", dialEndDate));

			if (string.IsNullOrEmpty(targetHandler))
			{
				param = new SqlParameter();
				param.ParameterName = "@targetHandler";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = DBNull.Value;
			}
			else
			{
				param = new SqlParameter();
				param.ParameterName = "@targetHandler";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = targetHandler;
			}
			m_SetCallbackCommand.Parameters.Add(param);

			if (string.IsNullOrEmpty(targetDestination))
			{
				param = new SqlParameter();
				param.ParameterName = "@targetDestination";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = DBNull.Value;
			}
			else
			{
				param = new SqlParameter();
				param.ParameterName = "@targetDestination";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = targetDestination;
			}
			m_SetCallbackCommand.Parameters.Add(param);

			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@dialingModeOverride", dialingModeOverride));
			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@id", internalId));
			m_SetCallbackCommand.Parameters.Add(new SqlParameter("@now", DateTime.Now));

			if (string.IsNullOrEmpty(voicemail))
			{
				param = new SqlParameter();
				param.ParameterName = "@voicemail";
				param.DbType = DbType.String;
				param.Size = 100;
				param.Value = DBNull.Value;
			}
			else
			{
				param = new SqlParameter();
				param.ParameterName = "@voicemail";
				param.DbType = DbType.String;
				param.Size = 100;
				param.Value = voicemail;
			}
			m_SetCallbackCommand.Parameters.Add(param);

			// As in the previous overload, the resource parameter depends on voicemail being
			// empty, not on voicemailResource.
			if (string.IsNullOrEmpty(voicemail))
			{
				param = new SqlParameter();
				param.ParameterName = "@voicemailresource";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = DBNull.Value;
			}
			else
			{
				param = new SqlParameter();
				param.ParameterName = "@voicemailresource";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = voicemailResource;
			}
			m_SetCallbackCommand.Parameters.Add(param);

			// Empty or null uui becomes SQL NULL, so the column receives NULL rather than an empty
			// string.
			if (string.IsNullOrEmpty(uui))
			{
				param = new SqlParameter();
				param.ParameterName = "@uui";
				param.DbType = DbType.String;
				param.Size = 250;
				param.Value = DBNull.Value;
			}
			else
			{
				param = new SqlParameter();
				param.ParameterName = "@uui";
				param.DbType = DbType.String;
				param.Size = 250;
				param.Value = uui;
			}
			m_SetCallbackCommand.Parameters.Add(param);

			if (string.IsNullOrEmpty(targetActivityId))
			{
				param = new SqlParameter();
				param.ParameterName = "@currentActivity";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = DBNull.Value;
			}
			else
			{
				param = new SqlParameter();
				param.ParameterName = "@currentActivity";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = targetActivityId;
			}
			m_SetCallbackCommand.Parameters.Add(param);


			if (string.IsNullOrEmpty(previousActivity))
			{
				param = new SqlParameter();
				param.ParameterName = "@previousActivity";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = DBNull.Value;
			}
			else
			{
				param = new SqlParameter();
				param.ParameterName = "@previousActivity";
				param.DbType = DbType.String;
				param.Size = 32;
				param.Value = previousActivity;
			}
			m_SetCallbackCommand.Parameters.Add(param);
		}//PrepareSetCallback

		protected override void PrepareSetRetryAt(string internalId, ContactState state,
			DateTime dialStartDate, int dialingModeOverride, string activityChange, bool increaseDialed )
		{
			m_SetRetryAtCommand.Parameters.Clear();
			SqlParameter param = null;

			int increase;
			if (increaseDialed)
				increase = 1;
			else
				increase = 0;

			m_SetRetryAtCommand.Parameters.Add(new SqlParameter("@increaseDialed", increase));


			// Only null becomes NULL here. An empty string is sent as an empty char(32) value,
			// unlike the empty-string checks in PrepareSetCallback.
			if (activityChange == null)
			{
				param = new SqlParameter("@currentActivity", DBNull.Value);
				param.SqlDbType = System.Data.SqlDbType.Char;
				param.Size = 32;
				m_SetRetryAtCommand.Parameters.Add(param);
			}
			else
			{
				param = new SqlParameter("@currentActivity", activityChange);
				param.SqlDbType = System.Data.SqlDbType.Char;
				param.Size = 32;
				m_SetRetryAtCommand.Parameters.Add(param);
			}
			// The ContactState is sent as its underlying integer.
			m_SetRetryAtCommand.Parameters.Add(new SqlParameter("@state", (int)state));
			m_SetRetryAtCommand.Parameters.Add(new SqlParameter("@dialStartDate", dialStartDate));
			m_SetRetryAtCommand.Parameters.Add(new SqlParameter("@dialingModeOverride", dialingModeOverride));
			m_SetRetryAtCommand.Parameters.Add(new SqlParameter("@id", internalId));
			m_SetRetryAtCommand.Parameters.Add(new SqlParameter("@now", DateTime.Now));
		}
	}//SqlContactsProvider
}//ZalriRex.Dialer
