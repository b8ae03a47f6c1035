using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ZalriRex.Data
{
    /// <summary>
    /// The SQL Server datalink (System.Data.SqlClient), created by type name from the events and
    /// reporting database settings ("SQL", or "ZalriRex.Data.SQLDatalink, CRDatalink"). Values travel
    /// as parameters. Between BeginTransaction and CommitTransaction (or RollbackTransaction) every
    /// statement runs on one open connection in one transaction; outside one each statement opens its
    /// own connection.
    /// </summary>
    public class SQLDatalink : IDatalink
    {
        private SqlConnection m_Connection;
        private SqlTransaction m_Transaction;

        public string ConnectionProperties { get; set; }
        public bool DebugActive { get; set; }
        public Exception LastException { get; private set; }
        public int CommandTimeout { get; set; } = 30;

        public string BuildInsertQuery(ArrayList fields, ArrayList values, string tabelname)
        {
            return string.Format("INSERT INTO {0} ({1}) VALUES ({2})", Name(tabelname),
                string.Join(", ", fields.Cast<object>().Select(f => Name(f.ToString()))),
                string.Join(", ", Enumerable.Range(0, fields.Count).Select(i => "@p" + i)));
        }

        public string BuildUpdateQuery(ArrayList fields, ArrayList values, string tabelname)
        {
            return BuildUpdateQuery(fields, values, tabelname, null);
        }

        public string BuildUpdateQuery(ArrayList fields, ArrayList values, string tabelname, string Criteria)
        {
            return string.Format("UPDATE {0} SET {1}{2}", Name(tabelname),
                string.Join(", ", Enumerable.Range(0, fields.Count).Select(i => Name(fields[i].ToString()) + " = @p" + i)),
                string.IsNullOrEmpty(Criteria) ? "" : " WHERE " + Criteria);
        }

        public int Insert(string query)
        {
            return Execute(query);
        }

        public int Insert(ArrayList fields, ArrayList values, string tabelname)
        {
            return Run(BuildInsertQuery(fields, values, tabelname), values, null, null, c => c.ExecuteNonQuery());
        }

        public int InsertReturnIdentity(ArrayList fields, ArrayList values, string tabelname)
        {
            return Run(BuildInsertQuery(fields, values, tabelname) + "; SELECT CAST(SCOPE_IDENTITY() AS int)", values, null, null, c => Convert.ToInt32(c.ExecuteScalar()));
        }

        public int Update(string query)
        {
            return Execute(query);
        }

        public int Update(ArrayList fields, ArrayList values, string tabelname)
        {
            return Run(BuildUpdateQuery(fields, values, tabelname), values, null, null, c => c.ExecuteNonQuery());
        }

        public int Update(ArrayList fields, ArrayList values, string tabelname, string Criteria)
        {
            return Run(BuildUpdateQuery(fields, values, tabelname, Criteria), values, null, null, c => c.ExecuteNonQuery());
        }

        public int Update(ArrayList fields, ArrayList values, string tabelname, string criteriaField, object criteriaValue)
        {
            return Run(BuildUpdateQuery(fields, values, tabelname, Name(criteriaField) + " = @c"), values, "@c", criteriaValue, c => c.ExecuteNonQuery());
        }

        public IDataReader Select(string query)
        {
            return Select(query, new object[0]);
        }

        /// <summary>A query with its values as @p0, @p1... The reader closes its own connection outside a transaction.</summary>
        public IDataReader Select(string query, params object[] values)
        {
            try
            {
                SqlCommand command = Command(query, new ArrayList(values));
                return command.ExecuteReader(m_Transaction == null ? CommandBehavior.CloseConnection : CommandBehavior.Default);
            }
            catch (Exception e)
            {
                LastException = e;
                return null;
            }
        }

        public int Execute(string query)
        {
            return Run(query, new ArrayList(), null, null, c => c.ExecuteNonQuery());
        }

        public void BeginTransaction()
        {
            if (m_Transaction != null)
                return;
            m_Connection = new SqlConnection(ConnectionProperties);
            m_Connection.Open();
            m_Transaction = m_Connection.BeginTransaction();
        }

        public bool CommitTransaction()
        {
            try
            {
                if (m_Transaction != null)
                    m_Transaction.Commit();
                return true;
            }
            catch (Exception e)
            {
                LastException = e;
                return false;
            }
            finally
            {
                Close();
            }
        }

        public void RollbackTransaction()
        {
            try
            {
                if (m_Transaction != null)
                    m_Transaction.Rollback();
            }
            catch (Exception e)
            {
                LastException = e;
            }
            finally
            {
                Close();
            }
        }

        private void Close()
        {
            m_Transaction = null;
            if (m_Connection != null)
                m_Connection.Dispose();
            m_Connection = null;
        }

        /// <summary>Runs a statement; -1 and LastException when it fails.</summary>
        private int Run(string query, ArrayList values, string criteriaName, object criteriaValue, Func<SqlCommand, int> run)
        {
            SqlCommand command = null;
            try
            {
                command = Command(query, values);
                if (criteriaName != null)
                    command.Parameters.AddWithValue(criteriaName, criteriaValue ?? DBNull.Value);
                return run(command);
            }
            catch (Exception e)
            {
                LastException = e;
                return -1;
            }
            finally
            {
                if (command != null && m_Transaction == null)
                    command.Connection.Dispose();
            }
        }

        private SqlCommand Command(string query, ArrayList values)
        {
            SqlConnection connection = m_Connection;
            if (m_Transaction == null)
            {
                connection = new SqlConnection(ConnectionProperties);
                connection.Open();
            }
            SqlCommand command = connection.CreateCommand();
            command.CommandText = query;
            command.CommandTimeout = CommandTimeout;
            command.Transaction = m_Transaction;
            for (int i = 0; i < values.Count; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command;
        }

        /// <summary>A table or column name in brackets.</summary>
        internal static string Name(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
    }

    /// <summary>
    /// The reporting database's default datalink ("ZalriRex.Data.TransactedSQLDataLink, CRDatalink"):
    /// the SQL Server datalink, whose rows go into the reporting database in the transactions the
    /// reporting engine opens around each import pass.
    /// </summary>
    public class TransactedSQLDataLink : SQLDatalink
    {
    }

    /// <summary>
    /// Creates the databases and tables of the datalink databases: a table has a column per public
    /// property of its row class (an identity key first when asked).
    /// </summary>
    internal static class DatalinkSchema
    {
        internal static IDatalink Create(string dbType, DBConnectionProperties connectionProperties, int timeout)
        {
            IDatalink link = (IDatalink)Activator.CreateInstance(Type.GetType(dbType, true));
            link.ConnectionProperties = connectionProperties.GetConnectionString();
            if (link is SQLDatalink && timeout > 0)
                ((SQLDatalink)link).CommandTimeout = timeout;
            return link;
        }

        /// <summary>Creates the database when it does not exist, and tells the management add-on.</summary>
        internal static void CreateDatabase(DBConnectionProperties connectionProperties, IDbManagementAddon dbManagementAddon, DatabasePurpose purpose)
        {
            string catalog = connectionProperties.GetInitialCatalog();
            using (SqlConnection connection = connectionProperties.CreateConnectionNoInitialCatalog())
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT DB_ID(@name)";
                    command.Parameters.AddWithValue("@name", catalog);
                    object id = command.ExecuteScalar();
                    if (id != null && id != DBNull.Value)
                        return;
                    command.CommandText = "CREATE DATABASE " + SQLDatalink.Name(catalog);
                    command.ExecuteNonQuery();
                }
                connection.ChangeDatabase(catalog);
                if (dbManagementAddon != null)
                    dbManagementAddon.DatabaseCreated(connection, purpose);
            }
        }

        internal static void CreateTable(IDatalink link, Type rowType, string table, string identity)
        {
            StringBuilder columns = new StringBuilder();
            if (identity != null)
                columns.Append(SQLDatalink.Name(identity)).Append(" bigint IDENTITY(1,1) PRIMARY KEY");
            foreach (PropertyInfo property in Columns(rowType))
            {
                if (property.Name == identity)
                    continue;
                if (columns.Length > 0)
                    columns.Append(", ");
                columns.Append(SQLDatalink.Name(property.Name)).Append(' ').Append(SqlType(property.PropertyType)).Append(" NULL");
            }
            int result = link.Execute(string.Format("IF OBJECT_ID(N'{0}') IS NULL CREATE TABLE {1} ({2})", table.Replace("'", "''"), SQLDatalink.Name(table), columns));
            if (result < 0 && link.LastException != null)
                throw link.LastException;
        }

        /// <summary>The stored properties of a row class: the readable and writable public ones.</summary>
        internal static PropertyInfo[] Columns(Type rowType)
        {
            return rowType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && SqlType(p.PropertyType) != null).ToArray();
        }

        internal static void Row(object row, string identity, out ArrayList fields, out ArrayList values)
        {
            fields = new ArrayList();
            values = new ArrayList();
            foreach (PropertyInfo property in Columns(row.GetType()))
            {
                if (property.Name == identity)
                    continue;
                object value = property.GetValue(row, null);
                if (value is DateTime && (DateTime)value < new DateTime(1753, 1, 1))
                    value = null;
                fields.Add(property.Name);
                values.Add(value);
            }
        }

        private static string SqlType(Type type)
        {
            if (type == typeof(string)) return "nvarchar(max)";
            if (type == typeof(int) || type.IsEnum) return "int";
            if (type == typeof(long)) return "bigint";
            if (type == typeof(bool)) return "bit";
            if (type == typeof(DateTime)) return "datetime";
            if (type == typeof(double)) return "float";
            if (type == typeof(decimal)) return "decimal(18,4)";
            return null;
        }
    }
}
