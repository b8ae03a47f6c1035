using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using Tests.Common;
using Xunit;
using ZalriRex.Data;

// The trace listener below is process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Data.Tests
{
    /// <summary>
    /// A fresh database name on the SQL Server stand-in for each test (the DataManager creates it),
    /// and what the tests read back from it.
    /// </summary>
    static class TestDatabase
    {
        public static DBConnectionProperties Create(string prefix)
        {
            SqlServerStandIn.EnsureStarted();
            return new DBConnectionProperties(SqlServerStandIn.ConnectionString(prefix + "_" + Guid.NewGuid().ToString("N").Substring(0, 12)));
        }

        public static SqlConnection Open(DBConnectionProperties db)
        {
            var connection = db.CreateConnection();
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Column name to "type length nullable default" from INFORMATION_SCHEMA.
        /// </summary>
        public static Dictionary<string, string> Columns(DBConnectionProperties db, string table)
        {
            var columns = new Dictionary<string, string>();
            using (var connection = Open(db))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, IS_NULLABLE, COLUMN_DEFAULT FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table";
                command.Parameters.AddWithValue("@table", table);
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        columns.Add(reader.GetString(0), string.Format("{0} {1} {2} {3}", reader.GetString(1), reader.GetValue(2), reader.GetString(3), reader.GetValue(4)).Trim());
            }
            return columns;
        }
    }

    /// <summary>
    /// Collects what the DataManager traces (it traces a table that is created or altered, and
    /// every failed statement).
    /// </summary>
    sealed class DataManagerLog : TraceListener
    {
        public readonly List<string> Lines = new List<string>();

        public DataManagerLog()
        {
            Trace.Listeners.Add(this);
        }

        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
        }

        public override void WriteLine(string message, string category)
        {
            if (category == "DataManager")
                lock (Lines)
                    Lines.Add(message);
        }

        protected override void Dispose(bool disposing)
        {
            Trace.Listeners.Remove(this);
            base.Dispose(disposing);
        }
    }
}
