using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Xml;
using ZalriRex.ApplicationServer;

namespace ZalriRex.Data
{
	/// <summary>
	/// Stores the instances of one [DBSerializable] type in one table of the database that the
	/// connection properties name. It builds the Table from the DB* attributes, creates the command
	/// builders and runs what they build, and creates or updates the table (and the database) in
	/// VerifyAndUpdateStructure. ErrorHasOccured tells whether the last operation failed.
	/// </summary>
	public class DataManager
	{
		/// <summary>
		/// Declared length of the types that take none: Field.CheckLength does not compare it.
		/// </summary>
		const int NoLength = -10;

		DatabasePurpose m_Purpose;
		IDbManagementAddon m_DbManagementAddon;
		DBConnectionProperties m_ConnectionProperties;
		Type m_Type;
		Table m_Table;
		int m_CommandTimeout;
		bool m_ErrorHasOccured;

		public DataManager(DatabasePurpose purpose, IDbManagementAddon dbManagementAddon, DBConnectionProperties connectionProperties, Type type)
			: this(purpose, dbManagementAddon, connectionProperties, type, null, 30)
		{
		}

		/// <summary>
		/// commandTimeout is the timeout in seconds of every statement this manager runs.
		/// </summary>
		public DataManager(DatabasePurpose purpose, IDbManagementAddon dbManagementAddon, DBConnectionProperties connectionProperties, Type type, int commandTimeout)
			: this(purpose, dbManagementAddon, connectionProperties, type, null, commandTimeout)
		{
		}

		/// <summary>
		/// tableName, when given, replaces the table name of the type's DBSerializable attribute.
		/// </summary>
		public DataManager(DatabasePurpose purpose, IDbManagementAddon dbManagementAddon, DBConnectionProperties connectionProperties, Type type, string tableName, int commandTimeout)
		{
			m_Purpose = purpose;
			m_DbManagementAddon = dbManagementAddon;
			m_ConnectionProperties = connectionProperties;
			m_Type = type;
			m_CommandTimeout = commandTimeout;
			m_Table = CreateTable(type, tableName);
		}

		public bool ErrorHasOccured
		{
			get { return m_ErrorHasOccured; }
		}

		public RetrieveManager CreateRetrieveManager()
		{
			return new RetrieveManager(this, m_Table);
		}

		public AddManager CreateAddManager()
		{
			return new AddManager(this, m_Table);
		}

		public UpdateManager CreateUpdateManager()
		{
			return new UpdateManager(this, m_Table);
		}

		public DeleteManager CreateDeleteManager()
		{
			return new DeleteManager(this, m_Table);
		}

		public RetrieveAndLockManager CreateRetrieveAndLockManager()
		{
			return new RetrieveAndLockManager(this, m_Table);
		}

		public RetrieveAndDeleteManager CreateRetrieveAndDeleteManager()
		{
			return new RetrieveAndDeleteManager(this, m_Table);
		}

		#region Table definition

		/// <summary>
		/// Column type of a property without FieldType: strings are NVarChar, Nullable&lt;T&gt;
		/// follows T and enums their underlying type.
		/// </summary>
		internal static SqlDbType GetSqlDbType(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type.IsEnum)
				type = Enum.GetUnderlyingType(type);
			switch (Type.GetTypeCode(type)) {
				case TypeCode.String:
					return SqlDbType.NVarChar;
				case TypeCode.Boolean:
					return SqlDbType.Bit;
				case TypeCode.Byte:
					return SqlDbType.TinyInt;
				case TypeCode.Int16:
					return SqlDbType.SmallInt;
				case TypeCode.Int32:
					return SqlDbType.Int;
				case TypeCode.Int64:
					return SqlDbType.BigInt;
				case TypeCode.Single:
					return SqlDbType.Real;
				case TypeCode.Double:
					return SqlDbType.Float;
				case TypeCode.Decimal:
					return SqlDbType.Decimal;
				case TypeCode.DateTime:
					return SqlDbType.DateTime;
			}
			if (type == typeof(Guid))
				return SqlDbType.UniqueIdentifier;
			if (type == typeof(XmlDocument))
				return SqlDbType.Xml;
			if (type == typeof(byte[]))
				return SqlDbType.VarBinary;
			throw new NotSupportedException(string.Format("No column type for {0}", type));
		}

		static bool HasLength(SqlDbType type)
		{
			return type == SqlDbType.Char || type == SqlDbType.VarChar || type == SqlDbType.NChar || type == SqlDbType.NVarChar || type == SqlDbType.VarBinary || type == SqlDbType.Binary;
		}

		/// <summary>
		/// One field per public property carrying DBSerializableField, named after the property;
		/// the key columns follow their Ordinal, index columns the property order.
		/// </summary>
		internal static Table CreateTable(Type type, string tableName)
		{
			var serializable = (DBSerializableAttribute)Attribute.GetCustomAttribute(type, typeof(DBSerializableAttribute), true);
			var table = new Table(tableName ?? (serializable != null ? serializable.TableName : null) ?? type.Name,
				serializable != null ? serializable.Description : null,
				(serializable != null ? serializable.Version : null) ?? string.Empty);
			var pkFields = new List<IndexPkField>();
			var identities = new List<IdentityField>();
			var indexes = new Dictionary<string, List<IndexPkField>>();
			var names = new HashSet<string>();

			foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
				var field = (DBSerializableFieldAttribute)Attribute.GetCustomAttribute(pi, typeof(DBSerializableFieldAttribute), true);
				if (field == null || !names.Add(pi.Name))
					continue;
				SqlDbType dbType = field.HasFieldType ? field.FieldType : GetSqlDbType(pi.PropertyType);
				table.AddField(pi, pi.Name, dbType, HasLength(dbType) ? field.Length : NoLength, false, field.Nullable, field.Description, field.Collate, field.Default, null, false, null);

				var pk = (DBPrimaryKeyFieldAttribute)Attribute.GetCustomAttribute(pi, typeof(DBPrimaryKeyFieldAttribute), true);
				if (pk != null)
					pkFields.Add(new IndexPkField(pi.Name, pk.Ordinal, true));
				if (Attribute.IsDefined(pi, typeof(DBIdentityFieldAttribute), true))
					identities.Add(new IdentityField(pi.Name, 1, 1));
				foreach (DBIndexFieldAttribute index in Attribute.GetCustomAttributes(pi, typeof(DBIndexFieldAttribute), true)) {
					List<IndexPkField> columns;
					if (!indexes.TryGetValue(index.IndexName, out columns))
						indexes.Add(index.IndexName, columns = new List<IndexPkField>());
					columns.Add(new IndexPkField(pi.Name, columns.Count, true));
				}
			}

			if (pkFields.Count > 0) {
				var key = pkFields.OrderBy(f => f.Ordinal).ToArray();
				table.AddPrimaryKey(key.Select(f => f.Field).ToArray(), key.Select(f => f.Ascending).ToArray(), true);
			}
			foreach (IdentityField identity in identities)
				table.SetIdentity(identity.Field, identity.Seed, identity.Increment);
			foreach (KeyValuePair<string, List<IndexPkField>> index in indexes)
				table.AddIndex(index.Key, index.Value.Select(f => f.Field).ToArray(), index.Value.Select(f => f.Ascending).ToArray(), false);
			return table;
		}

		#endregion

		#region Structure

		/// <summary>
		/// Creates the database when it does not exist (then its default roles, and the
		/// management add-on is told), then creates the table, or alters what differs from the
		/// attributes. An up-to-date table is left untouched. Returns false when a statement
		/// failed.
		/// </summary>
		public bool VerifyAndUpdateStructure()
		{
			m_ErrorHasOccured = false;
			if (!m_Table.DefinitionValid) {
				Error(string.Format("Type {0} defines no table", m_Type), null);
				return false;
			}
			string catalog = m_ConnectionProperties.GetDesignInitialCatalog();
			try {
				using (SqlConnection connection = string.IsNullOrEmpty(catalog) ? m_ConnectionProperties.CreateDesignConnection() : m_ConnectionProperties.CreateDesignConnectionNoInitialCatalog()) {
					connection.Open();
					if (!string.IsNullOrEmpty(catalog))
						OpenDatabase(connection, catalog);
					ReadStructure(connection);
					if (!m_Table.Valid)
						Trace.WriteLine(m_Table.ValidityMessage, "DataManager");
					foreach (string statement in StructureCommands(connection)) {
						try {
							Execute(connection, statement);
						} catch (Exception e) {
							Error(statement, e);
						}
					}
				}
			} catch (Exception e) {
				Error(string.Format("Verifying table {0}", m_Table.Name), e);
			}
			return !m_ErrorHasOccured;
		}

		void OpenDatabase(SqlConnection connection, string catalog)
		{
			object id;
			using (SqlCommand command = connection.CreateCommand()) {
				command.CommandText = "SELECT DB_ID(@name)";
				command.Parameters.AddWithValue("@name", catalog);
				id = command.ExecuteScalar();
			}
			if (id != null && id != DBNull.Value) {
				connection.ChangeDatabase(catalog);
				return;
			}
			Execute(connection, string.Format("CREATE DATABASE [{0}]", catalog.Replace("]", "]]")));
			connection.ChangeDatabase(catalog);
			CreateDefaultRoles(connection);
			if (m_DbManagementAddon != null) {
				try {
					m_DbManagementAddon.DatabaseCreated(connection, m_Purpose);
				} catch (Exception e) {
					Trace.WriteLine(e.ToString(), "DataManager");
				}
			}
		}

		/// <summary>
		/// Feeds the live columns of the table (INFORMATION_SCHEMA) and its 'key' and 'version'
		/// properties into m_Table.
		/// </summary>
		void ReadStructure(SqlConnection connection)
		{
			m_Table.Valid = false;
			using (SqlCommand command = connection.CreateCommand()) {
				command.CommandTimeout = m_CommandTimeout;
				command.CommandText = "SELECT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, IS_NULLABLE, COLUMN_DEFAULT FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table";
				command.Parameters.AddWithValue("@table", m_Table.Name);
				using (SqlDataReader reader = command.ExecuteReader()) {
					while (reader.Read()) {
						m_Table.Exists = true;
						m_Table.CheckField(reader.GetString(0));
						if (m_Table.CurrentField < 0)
							continue;
						try {
							m_Table.CheckDataType(reader.GetString(1));
						} catch (ArgumentException) {
							// A type SqlDbType does not name stays invalid and is altered.
						}
						m_Table.CheckLength(reader.IsDBNull(2) ? string.Empty : Convert.ToString(reader.GetValue(2)));
						m_Table.CheckNullable(reader.GetString(3));
						m_Table.CheckDefault(reader.IsDBNull(4) ? string.Empty : reader.GetString(4));
					}
				}
				if (!m_Table.Exists)
					return;
				command.CommandText = "SELECT name, value FROM ::fn_listextendedproperty(NULL, 'user', 'dbo', 'table', @table, NULL, NULL)";
				using (SqlDataReader reader = command.ExecuteReader()) {
					while (reader.Read()) {
						string value = Convert.ToString(reader.GetValue(1));
						if (reader.GetString(0) == "key")
							m_Table.Key = value;
						else if (reader.GetString(0) == "version")
							m_Table.Version = value;
					}
				}
			}
		}

		/// <summary>
		/// A new table: its creation, key, indexes and descriptions. An existing one that differs:
		/// the field changes; the key and indexes are dropped first and made again when a column
		/// that exists is altered or the version changed, since both may cover it.
		/// </summary>
		List<string> StructureCommands(SqlConnection connection)
		{
			var statements = new List<string>();
			if (m_Table.Exists && m_Table.Valid)
				return statements;
			bool rebuild = !m_Table.Exists || m_Table.m_Fields.All(f => f.Valid) || m_Table.m_Fields.Any(f => f.Exists && !f.Valid);
			if (m_Table.Exists && rebuild) {
				statements.AddRange(m_Table.DropIndexesCommands);
				if (m_Table.m_PrimaryKey.Fields.Length > 0) {
					using (SqlCommand command = connection.CreateCommand()) {
						command.CommandText = "SELECT COUNT(*) FROM sysobjects WHERE name = @name";
						command.Parameters.AddWithValue("@name", "PK_" + m_Table.Key);
						if (Convert.ToInt32(command.ExecuteScalar()) > 0)
							statements.Add(m_Table.DropPkCommand);
					}
				}
			}
			statements.AddRange(m_Table.UpdateCommands);
			if (rebuild) {
				if (m_Table.CreatePkCommand != null)
					statements.Add(m_Table.CreatePkCommand);
				statements.AddRange(m_Table.CreateIndexesCommands.Where(s => s != null));
			}
			statements.AddRange(m_Table.CreateDescriptionCommands);
			statements.AddRange(m_Table.HandleSecurityCommands);
			return statements;
		}

		int Execute(SqlConnection connection, string statement)
		{
			using (SqlCommand command = connection.CreateCommand()) {
				command.CommandTimeout = m_CommandTimeout;
				command.CommandText = statement;
				return command.ExecuteNonQuery();
			}
		}

		#endregion

		#region Execution of the command builders

		internal object[] Retrieve(RetrieveManager manager)
		{
			lock (manager) {
				return Run(manager.Command, command => Read(command), null);
			}
		}

		internal int Add(AddManager manager)
		{
			lock (manager) {
				return Run(manager.Command, command => command.ExecuteNonQuery(), -1);
			}
		}

		internal int Update(UpdateManager manager)
		{
			lock (manager) {
				return Run(manager.Command, command => command.ExecuteNonQuery(), -1);
			}
		}

		internal int Delete(DeleteManager manager)
		{
			lock (manager) {
				return Run(manager.Command, command => command.ExecuteNonQuery(), -1);
			}
		}

		/// <summary>
		/// In one transaction: the retrieve, then the update of each retrieved row by its key.
		/// Returns the rows as they were read.
		/// </summary>
		internal object[] RetrieveAndLock(RetrieveAndLockManager manager)
		{
			lock (manager) {
				return RunForEach(manager.RetrieveCommand, obj => {
					manager.SetLock(obj);
					return manager.UpdateCommand;
				});
			}
		}

		/// <summary>
		/// In one transaction: the retrieve, then the delete of each retrieved row by its key.
		/// </summary>
		internal object[] RetrieveAndDelete(RetrieveAndDeleteManager manager)
		{
			lock (manager) {
				return RunForEach(manager.RetrieveCommand, obj => {
					manager.SetLock(obj);
					return manager.DeleteCommand;
				});
			}
		}

		object[] Read(SqlCommand command)
		{
			var list = new List<object>();
			using (SqlDataReader reader = command.ExecuteReader()) {
				while (reader.Read()) {
					object obj = m_Table.Retrieve(m_Type, reader);
					if (obj != null)
						list.Add(obj);
				}
			}
			return list.ToArray();
		}

		T Run<T>(SqlCommand command, Func<SqlCommand, T> action, T failed)
		{
			m_ErrorHasOccured = false;
			try {
				using (SqlConnection connection = m_ConnectionProperties.CreateConnection()) {
					connection.Open();
					command.Connection = connection;
					command.CommandTimeout = m_CommandTimeout;
					return action(command);
				}
			} catch (Exception e) {
				Error(command.CommandText, e);
				return failed;
			} finally {
				command.Connection = null;
			}
		}

		object[] RunForEach(SqlCommand retrieve, Func<object, SqlCommand> next)
		{
			m_ErrorHasOccured = false;
			SqlCommand current = retrieve;
			try {
				using (SqlConnection connection = m_ConnectionProperties.CreateConnection()) {
					connection.Open();
					using (SqlTransaction transaction = connection.BeginTransaction()) {
						retrieve.Connection = connection;
						retrieve.Transaction = transaction;
						retrieve.CommandTimeout = m_CommandTimeout;
						object[] objs = Read(retrieve);
						foreach (object obj in objs) {
							current = next(obj);
							current.Connection = connection;
							current.Transaction = transaction;
							current.CommandTimeout = m_CommandTimeout;
							current.ExecuteNonQuery();
						}
						transaction.Commit();
						return objs;
					}
				}
			} catch (Exception e) {
				Error(current.CommandText, e);
				return null;
			} finally {
				retrieve.Connection = null;
				retrieve.Transaction = null;
				current.Connection = null;
				current.Transaction = null;
			}
		}

		void Error(string statement, Exception e)
		{
			m_ErrorHasOccured = true;
			Trace.WriteLine(string.Format("{0} failed on table {1}: {2}", statement, m_Table.Name, e), "DataManager");
		}

		#endregion

		#region Statements

		/// <summary>
		/// Runs a statement (a batch) in the manager's database and returns the rows it affected;
		/// -1 and ErrorHasOccured on failure. Used by AdminAccess for its own maintenance batches.
		/// </summary>
		public int ExecuteCommand(string statement)
		{
			m_ErrorHasOccured = false;
			try {
				using (SqlConnection connection = m_ConnectionProperties.CreateConnection()) {
					connection.Open();
					return Execute(connection, statement);
				}
			} catch (Exception e) {
				Error(statement, e);
				return -1;
			}
		}

		/// <summary>
		/// Runs a statement in the manager's database and returns the first column of its first row;
		/// null and ErrorHasOccured on failure.
		/// </summary>
		public object ExecuteScalar(string statement)
		{
			m_ErrorHasOccured = false;
			try {
				using (SqlConnection connection = m_ConnectionProperties.CreateConnection()) {
					connection.Open();
					using (SqlCommand command = connection.CreateCommand()) {
						command.CommandTimeout = m_CommandTimeout;
						command.CommandText = statement;
						return command.ExecuteScalar();
					}
				}
			} catch (Exception e) {
				Error(statement, e);
				return null;
			}
		}

		#endregion

		#region Procedures, functions and security

		/// <summary>
		/// Creates the object, or alters it when one of that type and name exists, in the
		/// manager's database. A failure is reported through ErrorHasOccured and gives -1.
		/// </summary>
		public int CreateOrAlter(SqlObjectType objectType, string name, string definition, DbRole role, DbPermission permission)
		{
			m_ErrorHasOccured = false;
			try {
				using (SqlConnection connection = m_ConnectionProperties.CreateDesignConnection()) {
					connection.Open();
					return CreateOrAlter(connection, objectType, name, definition, role, permission);
				}
			} catch (Exception e) {
				Error(string.Format("Creating {0} {1}", objectType.GlobalName, name), e);
				return -1;
			}
		}

		/// <summary>
		/// Runs "CREATE|ALTER {procedure|function|...} [dbo].[name] definition" on the opened
		/// connection (definition is what follows the name: parameters, AS and body), then grants
		/// permission on it to role. A failing create or alter throws.
		/// </summary>
		public static int CreateOrAlter(SqlConnection connection, SqlObjectType objectType, string name, string definition, DbRole role, DbPermission permission)
		{
			int result;
			using (SqlCommand command = connection.CreateCommand()) {
				command.CommandText = "SELECT COUNT(*) FROM sysobjects WHERE name = @name AND xtype = @type";
				command.Parameters.AddWithValue("@name", name);
				command.Parameters.AddWithValue("@type", objectType.ShortName);
				bool exists = Convert.ToInt32(command.ExecuteScalar()) > 0;
				command.Parameters.Clear();
				command.CommandText = string.Format("{0} {1} [dbo].[{2}] {3}", exists ? "ALTER" : "CREATE", objectType.GlobalName.ToUpperInvariant(), name.Replace("]", "]]"), definition);
				result = command.ExecuteNonQuery();
			}
			GrantPermissions(connection, name, role, permission);
			return result;
		}

		/// <summary>
		/// Grants the permissions to each role of role on [dbo].[objectName]. Select and
		/// SelectOverride give SELECT, Grant gives CONTROL. Failures are traced; returns false
		/// when one failed.
		/// </summary>
		public static bool GrantPermissions(SqlConnection connection, string objectName, DbRole role, DbPermission permission)
		{
			var names = new List<string>();
			if ((permission & (DbPermission.Select | DbPermission.SelectOverride)) != 0)
				names.Add("SELECT");
			if (permission.HasFlag(DbPermission.Insert))
				names.Add("INSERT");
			if (permission.HasFlag(DbPermission.Update))
				names.Add("UPDATE");
			if (permission.HasFlag(DbPermission.Delete))
				names.Add("DELETE");
			if (permission.HasFlag(DbPermission.Execute))
				names.Add("EXECUTE");
			if (permission.HasFlag(DbPermission.References))
				names.Add("REFERENCES");
			if (permission.HasFlag(DbPermission.Grant))
				names.Add("CONTROL");
			bool ok = true;
			if (names.Count == 0)
				return ok;
			foreach (Enum r in role.ToEnumerable()) {
				string statement = string.Format("GRANT {0} ON [dbo].[{1}] TO [{2}]", string.Join(", ", names), objectName.Replace("]", "]]"), r);
				try {
					using (SqlCommand command = connection.CreateCommand()) {
						command.CommandText = statement;
						command.ExecuteNonQuery();
					}
				} catch (Exception e) {
					ok = false;
					Trace.WriteLine(string.Format("{0} failed: {1}", statement, e), "DataManager");
				}
			}
			return ok;
		}

		/// <summary>
		/// Creates in the connection's database every DbRole that it does not hold yet, named as
		/// the enum member. Returns false when one failed.
		/// </summary>
		public static bool CreateDefaultRoles(SqlConnection connection)
		{
			bool ok = true;
			foreach (DbRole role in Enum.GetValues(typeof(DbRole))) {
				if (role == DbRole.None)
					continue;
				try {
					using (SqlCommand command = connection.CreateCommand()) {
						command.CommandText = "declare @cmd nvarchar(max);set @cmd = 'CREATE ROLE ' + quotename(@role);if not exists(select * from sys.database_principals where name = @role) EXEC(@cmd)";
						command.Parameters.AddWithValue("@role", role.ToString());
						command.ExecuteNonQuery();
					}
				} catch (Exception e) {
					ok = false;
					Trace.WriteLine(string.Format("Creating role {0} failed: {1}", role, e), "DataManager");
				}
			}
			return ok;
		}

		#endregion
	}
}
