using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;

namespace ZalriRex.Data
{
    public static class SqlConnectionExtension
    {
        static List<String> m_Connections = new List<string>();

        public static void MonitorConnection(this IDbConnection con)
        {
        }

        /// <summary>
        /// Keeps retrying Open every 100 ms after SQL errors until it succeeds; failed logins and
        /// other errors are thrown to the caller. The default timeout of -1 retries
        /// forever. For other values, the timeout in milliseconds is checked only after a failed
        /// attempt, so timeout 0 still allows one attempt plus a 100 ms sleep.
        /// </summary>
        public static bool TryOpen(this SqlConnection connection, int timeout = -1)
        {
            DateTime start = DateTime.Now;
            do
            {
                try
                {
                    connection.MonitorConnection();

                    connection.Open();



                    return true;
                }
                catch (SqlException ex) when (ex.Number != 18456)
                {
                    // This sleep comes before the timeout check, so a false result arrives at
                    // least 100 ms after the last failure.
                    Thread.Sleep(100);
                    if (timeout != -1)
                    {
                        if (DateTime.Now.Subtract(start).TotalMilliseconds >= timeout) return false;
                    }
                }
            } while (true);
        }
    }
}
