/*
 * Keeps dispatcher items and their key/value data in one SQL Server table, keyed by item type,
 * item id and data key. The constructor prepares storage once: it creates the database when DB_ID
 * finds none and the table when OBJECT_ID finds none, grants role permissions, and creates or
 * alters two stored procedures. An item is marked by a row with an empty DataKey, and its data
 * entries are rows with non-empty keys whose values are stored as FormatterTool text. Every
 * repository method opens its own connection and reports failure as false or null instead of
 * throwing.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Collections.Generic;
using System.Data.SqlClient;

using ZalriRex.Data;
using ZalriRex.ApplicationServer.Configuration;

namespace ZalriRex.Dispatcher
{
	public class DispatcherSqlRepository : IDispatcherRepository
	{
		DBConnectionProperties m_ConnectionProperties;
		string m_TableName;

		/// <summary>
		/// Setup errors are traced rather than thrown, so construction completes even when the
		/// database cannot be reached.
		/// </summary>
		public DispatcherSqlRepository(HttpDomainSettings domainSettings, DBConnectionProperties connectionProperties, string tableName)
		{
			m_ConnectionProperties = connectionProperties;
			m_TableName = tableName;

			// This name is used only when the design connection does not name a database.
			string dbName = "DispatcherData";
			SqlConnection conn = m_ConnectionProperties.CreateDesignConnection();
			try
			{
				if (conn.Database != null && conn.Database.Length>0)
				{
					dbName = conn.Database;
				}

				// If opening fails, for example because the catalog does not exist yet, the code
				// retries without an initial catalog so it can still reach the server and create
				// the database.
				try
				{
					conn.MonitorConnection();
					conn.Open();
				} 
				catch (SqlException)
				{
					conn.ConnectionString = m_ConnectionProperties.GetDesignConnectionStringNoInitialCatalog();
					conn.MonitorConnection();
					conn.Open();
				}

				// Check DB existence
				object val = null;

				// val is declared outside this block so that finally can tell whether the database
				// was just created.
				try
				{
					SqlCommand comm = conn.CreateCommand();
					comm.CommandText = "SELECT DB_ID(@dbName)";
					comm.Parameters.AddWithValue("@dbName", dbName);
					comm.CommandType = CommandType.Text;
					val = comm.ExecuteScalar();
					comm.Dispose();

					// DB_ID yields NULL when no database with that name exists.
					if ( val==null || val==DBNull.Value)
					{
						// Not found...
						Trace.WriteLine("Creating database...", "AlteZa");
						comm = conn.CreateCommand();
						// Closing brackets in the name are doubled so that it stays a single
						// bracketed identifier.
						comm.CommandText = "CREATE DATABASE ["+dbName.Replace("]", "]]")+"]";
						comm.CommandType = CommandType.Text;
						comm.ExecuteNonQuery();
						conn.ChangeDatabase(dbName);
						DataManager.CreateDefaultRoles(conn);
						if (domainSettings.DbManagementAddon != null)
						{
							try
							{
								// A failure in the add-on is only traced; setup goes on.
								domainSettings.DbManagementAddon.DatabaseCreated(conn, DatabasePurpose.DispatcherData);
							} 
							catch (Exception e)
							{
								Trace.WriteLine(e.ToString(), "AlteZa");
							}
						}

						comm.Dispose();
					}
					else 
					{
						// Default roles are ensured in both branches because the GrantPermissions
						// calls below need them.
						conn.ChangeDatabase(dbName);
						DataManager.CreateDefaultRoles(conn);
					}

					// Verify table
					comm = conn.CreateCommand();
					// The 'U' type limits the lookup to user tables.
					comm.CommandText = "SELECT OBJECT_ID(@tableName, 'U')";
					comm.Parameters.AddWithValue("@tableName", (object)m_TableName ?? DBNull.Value);
					comm.CommandType = CommandType.Text;
					object tableId = comm.ExecuteScalar();
					comm.Dispose();

					// Create table if missing
					if (tableId == null || tableId==DBNull.Value)
					{
						comm = conn.CreateCommand();
						// The primary key allows one row per key per item, and DataValue may be
						// NULL.
						comm.CommandText = String.Format("CREATE TABLE [{0}]( [ItemType] [int] NOT NULL, [ItemId] [varchar](250) NOT NULL, [DataKey] [varchar](250) NOT NULL, [DataValue] [varchar](max) NULL, CONSTRAINT [PK_DispatcherStore] PRIMARY KEY CLUSTERED ( [ItemType] ASC, [ItemId] ASC, [DataKey] ASC ) WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]) ON [PRIMARY]", m_TableName);
						comm.CommandType = CommandType.Text;
						comm.ExecuteNonQuery();

						DataManager.GrantPermissions(conn, m_TableName, DbRole.WebAppRole, DbPermission.SelectDataAndExecSps);
						DataManager.GrantPermissions(conn, m_TableName, DbRole.DispatcherRole, DbPermission.SelectDeleteInsertUpdateData);
						DataManager.GrantPermissions(conn, m_TableName, DbRole.CrAdmin, DbPermission.FullControl);
						
						comm.Dispose();
					}

					// Inserts the empty-key marker row only when it is missing, so storing the
					// same item twice still leaves one row.
					DataManager.CreateOrAlter(conn, SqlObjectType.SqlStoredProcedure,
						"DispatcherStoreItem", String.Format(@"
 @ItemType int,
 @ItemId varchar(250)
AS 
BEGIN
	if (select count(*) from [{0}] where [ItemType]=@ItemType and [ItemId]=@ItemId and [DataKey]='') = 0
		insert into [{0}] ([ItemType], [ItemId], [DataKey]) values (@ItemType, @ItemId, '')
END", m_TableName), DbRole.WebAppRole, DbPermission.ExecStoredProc);

					// Ensures the marker row, then upserts the key: an existing key with a null
					// value is deleted, an existing key with a value is updated, and a missing key
					// is inserted, even with a null value.
					DataManager.CreateOrAlter(conn, SqlObjectType.SqlStoredProcedure,
						"DispatcherStoreData", String.Format(@"
	@ItemType int,
 @ItemId varchar(250),
 @DataKey varchar(250),
 @DataValue varchar(MAX)
 AS
BEGIN
 if (select count(*) from [{0}] where ItemType=@ItemType and ItemId=@ItemId and DataKey='') = 0 
	insert into [{0}] (ItemType, ItemId, DataKey) values (@ItemType, @ItemId, '')
 if (select count(*) from [{0}] where ItemType=@ItemType and ItemId=@ItemId and DataKey=@DataKey) > 0 
	if @DataValue is null 
		delete from [{0}] where ItemType=@ItemType and ItemId=@ItemId and DataKey=@DataKey
	else		update [{0}] set DataValue=@DataValue where ItemType=@ItemType and ItemId=@ItemId and DataKey=@DataKey
 else
	insert into [{0}] (ItemType, ItemId, DataKey, DataValue) values (@ItemType, @ItemId, @DataKey, @DataValue)
END", m_TableName), DbRole.WebAppRole, DbPermission.ExecStoredProc);
				}
				finally
				{
					conn.Close();

					// Only after a new database was created does it check that a connection
					// succeeds within the 10000 limit, which the trace message calls 10 seconds.
					if (val == null || val==DBNull.Value)
					{
						if (!m_ConnectionProperties.VerifyConnection(10000))
						{
							Trace.WriteLine("Connection cannot be established to database AlteZa in less than 10 secs.", "AlteZa");
						}
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine(e.ToString(), "AlteZa");
			}
		}

		#region Dispatcher Repository Functions

		public bool Store(DispatcherItemTypes item, string itemId)
		{
			// Returns true only when the stored procedure ran without an exception.
			SqlConnection conn = m_ConnectionProperties.CreateConnection();
			SqlCommand comm = conn.CreateCommand();
			try
			{
				conn.MonitorConnection();
				conn.Open();
			}
			catch
			{
				return false;
			}
			try
			{
				comm.CommandType = CommandType.StoredProcedure;
				comm.CommandText = "DispatcherStoreItem";
				comm.Parameters.AddWithValue("@ItemType", (int)item);
				comm.Parameters.AddWithValue("@ItemId", itemId);
				comm.ExecuteNonQuery();
				return true;
			}
			catch
			{
			}
			finally
			{
				comm.Dispose();
				conn.Dispose();
			}
			return false;
		}

		public bool Store(DispatcherItemTypes item, string itemId, string key, object value)
		{
			// The empty key is reserved for the item marker row, so null or empty keys are
			// rejected.
			if (string.IsNullOrEmpty(key))
			{
				return false;
			}

			SqlConnection conn = m_ConnectionProperties.CreateConnection();
			SqlCommand comm = conn.CreateCommand();
			try
			{
				conn.MonitorConnection();
				conn.Open();
			}
			catch
			{
				return false;
			}
			FormatterTool formatter = FormatterTool.GetFromPool();
			try
			{
				string strval = null;
				// A null value is sent as DBNull, which makes the procedure delete an existing
				// key. A value that serializes to zero bytes is treated as a failure.
				if (value != null)
				{
					formatter.Serialize(value);
					if (formatter.DataSize == 0)
					{
						return false;
					}
					strval = formatter.GetData();
				}
				
				comm.CommandType = CommandType.StoredProcedure;
				comm.CommandText = "DispatcherStoreData";
				comm.Parameters.AddWithValue("@ItemType", (int)item);
				comm.Parameters.AddWithValue("@ItemId", itemId);
				comm.Parameters.AddWithValue("@DataKey", key);

				if (strval != null)
				{
					comm.Parameters.AddWithValue("@DataValue", strval);
				} 
				else
				{
					comm.Parameters.Add("@DataValue", System.Data.SqlDbType.VarChar).Value = DBNull.Value;
				}

				comm.ExecuteNonQuery();
				return true;
			}
			catch 
			{
			}
			finally
			{
				formatter.ReleaseToPool();
				comm.Dispose();
				conn.Dispose();
			}
			return false;
		}

		public object Retrieve(DispatcherItemTypes item, string itemId, string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return null;
			}

			SqlConnection conn = m_ConnectionProperties.CreateConnection();
			SqlCommand comm = conn.CreateCommand();
			try
			{
				conn.MonitorConnection();
				conn.Open();
			}
			catch
			{
				return null;
			}
			FormatterTool formatter = FormatterTool.GetFromPool();
			try
			{
				comm.CommandType = CommandType.Text;
				comm.CommandText = String.Format("select DataValue from [{0}] where ItemType=@ItemType and ItemId=@ItemId and DataKey=@DataKey", m_TableName);
				comm.Parameters.AddWithValue("@ItemType", (int)item);
				comm.Parameters.AddWithValue("@ItemId", itemId);
				comm.Parameters.AddWithValue("@DataKey", key);

				// ExecuteScalar gives null when no row exists and DBNull for a NULL value; the "as
				// string" cast turns both into a null result.
				string strval = comm.ExecuteScalar() as string;
				if (strval == null)
				{
					return null;
				}

				return formatter.Deserialize(strval);
			}
			catch
			{
			}
			finally
			{
				formatter.ReleaseToPool();
				comm.Dispose();
				conn.Dispose();
			}
			return null;
		}

		public IDispatcherData[] Retrieve(DispatcherItemTypes item, string itemId)
		{
			SqlConnection conn = m_ConnectionProperties.CreateConnection();
			SqlCommand comm = conn.CreateCommand();
			try
			{
				conn.MonitorConnection();
				conn.Open();
			}
			catch
			{
				return null;
			}
			FormatterTool formatter = FormatterTool.GetFromPool();
			try
			{
				comm.CommandType = CommandType.Text;
				// DataKey<>'' leaves out the marker row. An item with no data gives an empty
				// array, while a failure is traced and gives null.
				comm.CommandText = String.Format("select DataKey,DataValue from [{0}] where ItemType=@ItemType and ItemId=@ItemId and DataKey<>''", m_TableName);
				comm.Parameters.AddWithValue("@ItemType", (int)item);
				comm.Parameters.AddWithValue("@ItemId", itemId);

				SqlDataReader reader = comm.ExecuteReader();

				List<IDispatcherData> list = new List<IDispatcherData>();
				while (reader.Read())
				{
					string dataKey = reader.GetString(0);
					object val = null;
					if (!reader.IsDBNull(1))
					{
						string strval = reader.GetString(1);
						val = formatter.Deserialize(strval);
					}
					list.Add(new BaseDispatcherData(item, itemId, dataKey, val));
				}

				return list.ToArray();
			}
			catch (Exception e)
			{
				Trace.WriteLine(string.Format("While retrieving data from persistent repository ({1}): {0}", 
					e, conn != null ? conn.ConnectionString : "-"), "Dispatcher");
			}
			finally
			{
				formatter.ReleaseToPool();
				comm.Dispose();
				conn.Dispose();
			}
			return null;
		}
		public IDispatcherItem[] ListItems()
		{
			SqlConnection conn = m_ConnectionProperties.CreateConnection();
			SqlCommand comm = conn.CreateCommand();
			try
			{
				conn.MonitorConnection();
				conn.Open();
			}
			catch
			{
				return null;
			}
			try
			{
				comm.CommandType = CommandType.Text;
				// Each marker row stands for one item, so every stored item is listed once.
				comm.CommandText = String.Format("select ItemType,ItemId from [{0}] where DataKey=''", m_TableName);

				SqlDataReader reader = comm.ExecuteReader();

				List<IDispatcherItem> list = new List<IDispatcherItem>();
				while (reader.Read())
				{
					list.Add(new BaseDispatcherItem((DispatcherItemTypes)reader.GetInt32(0), reader.GetString(1)));
				}

				return list.ToArray();
			}
			catch
			{
			}
			finally
			{
				comm.Dispose();
				conn.Dispose();
			}
			return null;
		}

		public bool Remove(DispatcherItemTypes item, string itemId)
		{
			SqlConnection conn = m_ConnectionProperties.CreateConnection();
			SqlCommand comm = conn.CreateCommand();
			try
			{
				conn.MonitorConnection();
				conn.Open();
			}
			catch
			{
				return false;
			}
			try
			{
				comm.CommandType = CommandType.Text;
				// Deletes the marker row and all data rows of the item; returns true if any row
				// was removed.
				comm.CommandText = String.Format("delete from [{0}] where ItemType=@ItemType and ItemId=@ItemId", m_TableName);
				comm.Parameters.AddWithValue("@ItemType", (int)item);
				comm.Parameters.AddWithValue("@ItemId", itemId);
				return comm.ExecuteNonQuery() > 0;
			}
			catch
			{
			}
			finally
			{
				comm.Dispose();
				conn.Dispose();
			}
			return false;
		}

		public bool Remove(DispatcherItemTypes item, string itemId, string key)
		{
			SqlConnection conn = m_ConnectionProperties.CreateConnection();
			SqlCommand comm = conn.CreateCommand();
			try
			{
				conn.MonitorConnection();
				conn.Open();
			}
			catch
			{
				return false;
			}
			try
			{
				comm.CommandType = CommandType.Text;
				// Removes a single key row. An empty key matches the marker row and leaves the
				// item's data rows in place.
				comm.CommandText = String.Format("delete from [{0}] where ItemType=@ItemType and ItemId=@ItemId and DataKey=@DataKey", m_TableName);
				comm.Parameters.AddWithValue("@ItemType", (int)item);
				comm.Parameters.AddWithValue("@ItemId", itemId);
				comm.Parameters.AddWithValue("@DataKey", key);
				return comm.ExecuteNonQuery() > 0;
			}
			catch
			{
			}
			finally
			{
				comm.Dispose();
				conn.Dispose();
			}
			return false;
		}
		#endregion
	}
}
