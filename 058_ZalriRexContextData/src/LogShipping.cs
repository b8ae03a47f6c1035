/*
 * Sets up, inspects, removes and fails over SQL Server transaction log shipping between one
 * primary and one secondary instance. The eight settings from the constructor or
 * LogShippingSettings feed FormatCommand, which fills the numbered placeholders of the T-SQL
 * templates below. LoadCommandText lets a .sql file in the working directory replace any template.
 * SetupLogShipping runs its steps in a fixed order: it forces FULL recovery, backs up on the
 * primary, copies the .bak through the file system, restores it on the secondary, makes sure the
 * Agent schedules exist on each server, and only then configures both sides. Server messages on
 * each connection reach Trace, which routes them according to TraceMode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;

namespace ZalriRex.ContextData
{
    /// <summary>
    /// Each value is a number of minutes. VerifySchedules creates one daily Agent schedule per
    /// distinct value that repeats every that many minutes. The member name is embedded in the
    /// schedule name 'LS_Backup_&lt;name&gt;Priority', which the setup templates attach their jobs
    /// to.
    /// </summary>
    public enum SchedulePriority
    {
        Default = 60,
        /// <summary>
        /// Normal has the same value as Default, so the two give a single schedule. VerifySchedules
        /// and SetupLogShipping both name it through ToString on the same value, so the names they
        /// produce agree.
        /// </summary>
        Normal = Default,
        Low = 24*60,
        High = 5
    }

    /// <summary>
    /// None drops messages, Console (and its alias Output) writes to standard output, and Default
    /// sends them to System.Diagnostics.Trace under the category "LogShipping".
    /// </summary>
    public enum TraceMode
    {
        Default,
        None,
        Console,
        Output = Console
    }

    public class LogShipping
    {
        /// <summary>
        /// FormatCommand fills the placeholders in every template: {0} is the raw database name,
        /// {1}–{4} are the primary and secondary local and network paths, {5} is the backup file,
        /// {6} and {7} are the primary and secondary servers, and {8} is the priority name. {9} is
        /// the database quoted as a string literal and {10} is the database quoted as a bracketed
        /// identifier. The backup is written to the primary local path as the primary server sees
        /// it.
        /// </summary>
        static string Cmd_InitialBackup = "BACKUP DATABASE [{10}] TO  DISK = N'{1}\\{5}' WITH NOFORMAT, INIT,  NAME = N'{9}-Initial log shipping backup', SKIP, NOREWIND, NOUNLOAD,  STATS = 10";
        /// <summary>
        /// The restore reads from the secondary local path and uses NORECOVERY, so the database
        /// stays in the restoring state and can accept the shipped logs. REPLACE overwrites an
        /// existing database of the same name.
        /// </summary>
        static string Cmd_InitialRestore = "RESTORE DATABASE [{10}] FROM  DISK = N'{3}\\{5}' WITH  FILE = 1,  NORECOVERY,  NOUNLOAD,  REPLACE,  STATS = 10";

        /// <summary>
        /// Registers the primary database and its backup job, with retention periods given in
        /// minutes. The backup job is attached to the priority schedule and enabled only when
        /// registration returned 0. The template then links the secondary server. The schedule must
        /// already exist, which VerifySchedules ensures.
        /// </summary>
        static string Cmd_SetupPrimary = @"
SET NOCOUNT ON;

DECLARE @LS_BackupJobId	AS uniqueidentifier 
DECLARE @LS_PrimaryId	AS uniqueidentifier 
DECLARE @SP_Add_RetCode	As int 


EXEC @SP_Add_RetCode = master.dbo.sp_add_log_shipping_primary_database 
		@database = N'{9}' 
		,@backup_directory = N'{1}' 
		,@backup_share = N'{2}' 
		,@backup_job_name = N'LSBackup_{9}' 
		,@backup_retention_period = 1440
		,@backup_threshold = 60 
		,@threshold_alert_enabled = 1
		,@history_retention_period = 5760 
		,@backup_job_id = @LS_BackupJobId OUTPUT 
		,@primary_id = @LS_PrimaryId OUTPUT 
		,@overwrite = 1 


IF (@@ERROR = 0 AND @SP_Add_RetCode = 0) 
BEGIN 

	EXEC msdb.dbo.sp_attach_schedule @job_id = @LS_BackupJobId, @schedule_name = 'LS_Backup_{8}Priority'
	EXEC msdb.dbo.sp_update_job @job_id = @LS_BackupJobId, @enabled = 1 
END 


EXEC master.dbo.sp_add_log_shipping_alert_job 

EXEC master.dbo.sp_add_log_shipping_primary_secondary 
		@primary_database = N'{9}' 
		,@secondary_server = N'{7}' 
		,@secondary_database = N'{9}' 
		,@overwrite = 1 ";

        /// <summary>
        /// The source directory {2} is the primary's network share and the destination {4} is the
        /// secondary's share. The copy and restore jobs share the priority schedule. restore_mode 0
        /// keeps the restores in NORECOVERY.
        /// </summary>
        static string Cmd_SetupSecondary = @"
SET NOCOUNT ON;

DECLARE @LS_Secondary__CopyJobId	AS uniqueidentifier 
DECLARE @LS_Secondary__RestoreJobId	AS uniqueidentifier 
DECLARE @LS_Secondary__SecondaryId	AS uniqueidentifier 
DECLARE @LS_Add_RetCode	As int 


EXEC @LS_Add_RetCode = master.dbo.sp_add_log_shipping_secondary_primary 
		@primary_server = N'{6}' 
		,@primary_database = N'{9}' 
		,@backup_source_directory = N'{2}' 
		,@backup_destination_directory = N'{4}' 
		,@copy_job_name = N'LSCopy_{9}' 
		,@restore_job_name = N'LSRestore_{9}' 
		,@file_retention_period = 1440 
		,@overwrite = 1 
		,@copy_job_id = @LS_Secondary__CopyJobId OUTPUT 
		,@restore_job_id = @LS_Secondary__RestoreJobId OUTPUT 
		,@secondary_id = @LS_Secondary__SecondaryId OUTPUT 

IF (@@ERROR = 0 AND @LS_Add_RetCode = 0) 
BEGIN 


EXEC msdb.dbo.sp_attach_schedule @job_id = @LS_Secondary__CopyJobId, @schedule_name = 'LS_Backup_{8}Priority'
EXEC msdb.dbo.sp_attach_schedule @job_id = @LS_Secondary__RestoreJobId, @schedule_name = 'LS_Backup_{8}Priority'


END 


DECLARE @LS_Add_RetCode2	As int 


IF (@@ERROR = 0 AND @LS_Add_RetCode = 0) 
BEGIN 

EXEC @LS_Add_RetCode2 = master.dbo.sp_add_log_shipping_secondary_database 
		@secondary_database = N'{9}' 
		,@primary_server = N'{6}' 
		,@primary_database = N'{9}' 
		,@restore_delay = 0 
		,@restore_mode = 0 
		,@disconnect_users	= 0 
		,@restore_threshold = 45   
		,@threshold_alert_enabled = 1 
		,@history_retention_period	= 5760 
		,@overwrite = 1 

END 


IF (@@error = 0 AND @LS_Add_RetCode = 0) 
BEGIN 

EXEC msdb.dbo.sp_update_job @job_id = @LS_Secondary__CopyJobId, @enabled = 1 
EXEC msdb.dbo.sp_update_job @job_id = @LS_Secondary__RestoreJobId, @enabled = 1 

END 
";

        /// <summary>
        /// Undoes only the primary side: it first drops the link to the secondary, then the primary
        /// database registration.
        /// </summary>
        static string Cmd_RemovePrimary = @"
SET NOCOUNT ON;

EXEC master.dbo.sp_delete_log_shipping_primary_secondary 
		@primary_database = N'{9}' 
		,@secondary_server = N'{7}' 
		,@secondary_database = N'{9}' 

EXEC master.dbo.sp_delete_log_shipping_primary_database 
		@database = N'{9}' 
";

        /// <summary>
        /// Runs on the secondary. It deletes the jobs whose names start with LSRestore or LSCopy
        /// and end with the database name. It then recovers the database, which brings it online
        /// and ends further log restores.
        /// </summary>
        public static string Cmd_Failover = @"
DECLARE @JobId	AS uniqueidentifier 
SELECT @JobId=job_id FROM msdb.dbo.sysjobs_view WHERE lower(name) like lower(N'LSRestore%{9}')
IF @JobId is not null
	EXEC msdb.dbo.sp_delete_job @job_id=@JobId, @delete_unused_schedule=1
SELECT @JobId=job_id FROM msdb.dbo.sysjobs_view WHERE lower(name) like lower(N'LSCopy%{9}')
IF @JobId is not null
	EXEC msdb.dbo.sp_delete_job @job_id=@JobId, @delete_unused_schedule=1

RESTORE DATABASE [{10}] WITH RECOVERY
";

        /// <summary>
        /// Holds the server names, the connection strings (CS) and the local and network backup
        /// folders for each side.
        /// </summary>
        private string m_PrimaryServer;
        private string m_SecondaryServer;
        private string m_PrimaryCS;
        private string m_SecondaryCS;
        private string m_PrimaryLocalPath;
        private string m_SecondaryLocalPath;
        /// <summary>
        /// The network paths are optional. When a network path is empty, the file copy in
        /// SetupLogShipping uses the local path of the same side instead.
        /// </summary>
        private string m_PrimaryNetworkPath;
        private string m_SecondaryNetworkPath;


        public TraceMode TraceMode { get; set; }


        public LogShipping(string primaryServer, string secondaryServer,
            string primaryCS, string secondaryCS,
            string primaryLocalPath, string secondaryLocalPath,
            string primaryNetworkPath, string secondaryNetworkPath)
        {
            m_PrimaryServer = primaryServer;
            m_SecondaryServer = secondaryServer;
            m_PrimaryCS = primaryCS;
            m_SecondaryCS = secondaryCS;
            m_PrimaryLocalPath = primaryLocalPath;
            m_SecondaryLocalPath = secondaryLocalPath;
            m_PrimaryNetworkPath = primaryNetworkPath;
            m_SecondaryNetworkPath = secondaryNetworkPath;
        }

        /// <summary>
        /// Leaves every setting null, so LogShippingSettings must be called before any method that
        /// connects or formats a command.
        /// </summary>
        public LogShipping()
        {
            ;
        }


        /// <summary>
        /// Replaces all eight settings at once, with the same effect as the full constructor.
        /// </summary>
        public void LogShippingSettings(string primaryServer, string secondaryServer,
     string primaryCS, string secondaryCS,
     string primaryLocalPath, string secondaryLocalPath,
     string primaryNetworkPath, string secondaryNetworkPath)
        {
            m_PrimaryServer = primaryServer;
            m_SecondaryServer = secondaryServer;
            m_PrimaryCS = primaryCS;
            m_SecondaryCS = secondaryCS;
            m_PrimaryLocalPath = primaryLocalPath;
            m_SecondaryLocalPath = secondaryLocalPath;
            m_PrimaryNetworkPath = primaryNetworkPath;
            m_SecondaryNetworkPath = secondaryNetworkPath;
        }


        #region Tracing

        private void Trace(string message)
        {
            if (this.TraceMode == TraceMode.None)
                return;

            if (this.TraceMode == TraceMode.Console)
                Console.WriteLine(message);
            else
                System.Diagnostics.Trace.WriteLine(message, "LogShipping");
        }

        #endregion


        /// <summary>
        /// Lists every non-system database on the primary with its recovery and state codes, then
        /// adds log shipping details from both servers. Both connections stay open for the whole
        /// pass.
        /// </summary>
        public LogShippingStatus[] GetStatus()
        {
            List<LogShippingStatus> list = new List<LogShippingStatus>();

            using (SqlConnection pc = new SqlConnection(m_PrimaryCS))
            {
                pc.Open();
                pc.ChangeDatabase("master");

                using (SqlConnection sc = new SqlConnection(m_SecondaryCS))
                {
                    sc.Open();
                    sc.ChangeDatabase("master");

                    using (SqlCommand cmd = pc.CreateCommand())
                    {
                        cmd.CommandText = "select * from sys.databases where lower(name) not in ('master','model','tempdb','msdb') order by name";
                        using (SqlDataReader read = cmd.ExecuteReader())
                        {
                            while (read.Read())
                            {
                                LogShippingStatus status = new LogShippingStatus(read["name"].ToString());
                                // sys.databases stores recovery_model and state as tinyint, hence
                                // GetByte.
                                status.RecoveryCode = read.GetByte(read.GetOrdinal("recovery_model"));
                                status.RecoveryModel = read.GetString(read.GetOrdinal("recovery_model_desc"));
                                status.StateCode = read.GetByte(read.GetOrdinal("state"));
                                status.State = read.GetString(read.GetOrdinal("state_desc"));
                                list.Add(status);
                            }
                        }
                    }

                    FillLogShippingStatus(pc, sc, list);
                }
            }

            return list.ToArray();
        }


        /// <summary>
        /// Works like the list form but for one name, compared case-insensitively. Returns null
        /// when the primary has no such database.
        /// </summary>
        public LogShippingStatus GetStatus(string database)
        {
            List<LogShippingStatus> list = new List<LogShippingStatus>();

            using (SqlConnection pc = new SqlConnection(m_PrimaryCS))
            {
                pc.Open();
                pc.ChangeDatabase("master");

                using (SqlConnection sc = new SqlConnection(m_SecondaryCS))
                {
                    sc.Open();
                    sc.ChangeDatabase("master");

                    using (SqlCommand cmd = pc.CreateCommand())
                    {
                        cmd.CommandText = "select * from sys.databases where lower(name)=lower(@name)";
                        cmd.Parameters.AddWithValue("@name", database);
                        using (SqlDataReader read = cmd.ExecuteReader())
                        {
                            while (read.Read())
                            {
                                LogShippingStatus status = new LogShippingStatus(read["name"].ToString());
                                status.RecoveryCode = read.GetByte(read.GetOrdinal("recovery_model"));
                                status.RecoveryModel = read.GetString(read.GetOrdinal("recovery_model_desc"));
                                status.StateCode = read.GetByte(read.GetOrdinal("state"));
                                status.State = read.GetString(read.GetOrdinal("state_desc"));
                                list.Add(status);
                            }
                        }
                    }

                    FillLogShippingStatus(pc, sc, list);
                }
            }

            if (list.Count > 0)
                return list[0];
            else
                return null;
        }


        /// <summary>
        /// For each database, the primary's help procedure supplies the primary id, the folders and
        /// the last backup time. The secondary's procedure supplies the secondary id, the
        /// destination folder and the last restore time. A database without log shipping returns no
        /// row, so its ids stay Guid.Empty, which is what IsActive tests. An exception for one
        /// database goes to the console, keeps any fields already set, and the loop moves on to the
        /// next database.
        /// </summary>
        private void FillLogShippingStatus(SqlConnection pc, SqlConnection sc, List<LogShippingStatus> list)
        {
            foreach (LogShippingStatus item in list)
            {
                try
                {
                    using (SqlCommand cmd = pc.CreateCommand())
                    {
                        cmd.CommandText = "sp_help_log_shipping_primary_database";
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@database", item.DatabaseName);
                        using (SqlDataReader read = cmd.ExecuteReader())
                        {
                            if (read.Read())
                            {
                                item.PrimaryID = read.GetGuid(read.GetOrdinal("primary_id"));
                                item.PrimaryLocalPath = read.GetString(read.GetOrdinal("backup_directory"));
                                item.PrimaryNetworkPath = read.GetString(read.GetOrdinal("backup_share"));
                                item.LastBackupTime = read.GetDateTime(read.GetOrdinal("last_backup_date"));
                            }
                        }
                    }

                    using (SqlCommand cmd = sc.CreateCommand())
                    {
                        cmd.CommandText = "sp_help_log_shipping_secondary_database";
                        cmd.CommandType = CommandType.StoredProcedure;
                        // The lookup uses the primary's database name, so the secondary's copy
                        // must carry the same name.
                        cmd.Parameters.AddWithValue("@secondary_database", item.DatabaseName);
                        using (SqlDataReader read = cmd.ExecuteReader())
                        {
                            if (read.Read())
                            {
                                item.SecondaryID = read.GetGuid(read.GetOrdinal("secondary_id"));
                                item.SecondaryLocalPath = read.GetString(read.GetOrdinal("backup_destination_directory"));
                                item.LastRestoreTime = read.GetDateTime(read.GetOrdinal("last_restored_date"));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }
        }


        public void SetupLogShipping(string database)
        {
            // Default is a 60-minute schedule.
            SetupLogShipping(database, SchedulePriority.Default);
        }

        /// <summary>
        /// The order of steps matters. The restore needs the copied backup file, the secondary
        /// configuration needs the database left restoring, and attaching the jobs needs the
        /// schedules that VerifySchedules creates. Steps already done stay in place if a later step
        /// throws.
        /// </summary>
        public void SetupLogShipping(string database, SchedulePriority priority)
        {
            // The existing extension is replaced: "Sales" becomes "Sales.bak", and "Sales.v2" also
            // becomes "Sales.bak".
            string backupFileName = Path.ChangeExtension(database, ".bak");

            // Every member name has at least three letters. An undefined value such as 7 renders
            // as "7" and falls back to High, a 5-minute schedule.
            SchedulePriority p = SchedulePriority.High;

            if (priority.ToString().Length >= 3)
                p = priority;

            using (SqlConnection cs = new SqlConnection(m_PrimaryCS))
            {
                cs.Open();
                cs.ChangeDatabase("master");
                cs.InfoMessage += SqlInfoMessage;

                Trace("");
                Trace("Verifying database settings");
                byte recoveryModel = 0;

                using (SqlCommand cmd = cs.CreateCommand())
                {
                    cmd.CommandText = "select recovery_model from sys.databases where lower(name)=lower(@name)";
                    cmd.Parameters.AddWithValue("@name", database);
                    // ExecuteScalar returns null when the database doesn't exist, so this unboxing
                    // throws before anything is changed.
                    recoveryModel = (byte)cmd.ExecuteScalar();
                }
                // In sys.databases, 1 means FULL. Log shipping needs log backups, which the SIMPLE
                // model doesn't allow.
                if (recoveryModel != 1)
                {
                    Trace("Setting recovery model");
                    using (SqlCommand cmd = cs.CreateCommand())
                    {
                        cmd.CommandText = string.Format("ALTER DATABASE [{0}] SET RECOVERY FULL", database.Replace("]", "]]"));
                        // The 600-second timeout gives large databases time for this step, the
                        // backup and the restore.
                        cmd.CommandTimeout = 600;
                        cmd.ExecuteNonQuery();
                    }
                }

                Trace("");
                Trace("Performing initial backup");
                using (SqlCommand cmd = cs.CreateCommand())
                {
                    cmd.CommandText = FormatCommand(
                        LoadCommandText("LogShipping_InitialBackup", Cmd_InitialBackup),
                        database, backupFileName, null);
                    cmd.CommandTimeout = 600;
                    cmd.ExecuteNonQuery();
                }
            }

            // The copy runs in this process's file system and prefers the shares. FileMode.Create
            // overwrites an older .bak at the target.
            string copyFrom = Path.Combine(string.IsNullOrEmpty(m_PrimaryNetworkPath) ? m_PrimaryLocalPath : m_PrimaryNetworkPath, backupFileName);
            string copyTo = Path.Combine(string.IsNullOrEmpty(m_SecondaryNetworkPath) ? m_SecondaryLocalPath : m_SecondaryNetworkPath, backupFileName);
            Trace("");
            Trace(string.Format("Copying backup file from {0} to {1}", copyFrom, copyTo));
            using (Stream src = File.Open(copyFrom, FileMode.Open, FileAccess.Read))
            using (Stream dst = File.Open(copyTo, FileMode.Create, FileAccess.ReadWrite))
            {
                // Copies in 4000-byte chunks. A Read that returns 0 marks the end of the file.
                byte[] buffer = new byte[4000];
                int count;
                while ((count = src.Read(buffer, 0, buffer.Length)) > 0)
                {
                    dst.Write(buffer, 0, count);
                }
            }

            using (SqlConnection cs = new SqlConnection(m_SecondaryCS))
            {
                cs.Open();
                cs.ChangeDatabase("master");
                cs.InfoMessage += SqlInfoMessage;

                Trace("");
                Trace("Performing initial restore");
                using (SqlCommand cmd = cs.CreateCommand())
                {
                    cmd.CommandText = FormatCommand(
                        LoadCommandText("LogShipping_InitialRestore", Cmd_InitialRestore),
                        database, backupFileName, null);
                    cmd.CommandTimeout = 600;
                    cmd.ExecuteNonQuery();
                }
            }

            using (SqlConnection cs = new SqlConnection(m_PrimaryCS))
            {
                cs.Open();
                // The connection switches to msdb because VerifySchedules calls sp_help_schedule
                // and sp_add_schedule without a database prefix.
                cs.ChangeDatabase("msdb");
                cs.InfoMessage += SqlInfoMessage;
                Trace("");
                Trace("Verifying primary schedules");
                VerifySchedules(cs);
                Trace("");
                Trace("Performing primary log shipping setup");
                using (SqlCommand cmd = cs.CreateCommand())
                {
                    cmd.CommandText = FormatCommand(
                        LoadCommandText("LogShipping_SetupPrimary", Cmd_SetupPrimary),
                        database, backupFileName, p.ToString());
                    cmd.ExecuteNonQuery();
                }
            }

            using (SqlConnection cs = new SqlConnection(m_SecondaryCS))
            {
                cs.Open();
                cs.ChangeDatabase("msdb");
                cs.InfoMessage += SqlInfoMessage;
                Trace("");
                Trace("Verifying secondary schedules");
                VerifySchedules(cs);
                Trace("");
                Trace("Performing secondary log shipping setup");
                using (SqlCommand cmd = cs.CreateCommand())
                {
                    cmd.CommandText = FormatCommand(
                        LoadCommandText("LogShipping_SetupSecondary", Cmd_SetupSecondary),
                        database, backupFileName, p.ToString());
                    cmd.ExecuteNonQuery();
                }
            }

        }

        /// <summary>
        /// Removes only the primary-side configuration. The secondary's jobs and its copy of the
        /// database are left untouched.
        /// </summary>
        public void RemoveLogShipping(string database)
        {
            using (SqlConnection cs = new SqlConnection(m_PrimaryCS))
            {
                cs.Open();
                cs.ChangeDatabase("master");
                cs.InfoMessage += SqlInfoMessage;
                Trace("Removing primary log shipping");
                using (SqlCommand cmd = cs.CreateCommand())
                {
                    cmd.CommandText = FormatCommand(
                        LoadCommandText("LogShipping_RemovePrimary", Cmd_RemovePrimary),
                        database, string.Empty, null);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Forwards server informational messages, such as the progress lines that STATS = 10
        /// prints every ten percent, to Trace.
        /// </summary>
        private void SqlInfoMessage(object sender, SqlInfoMessageEventArgs e)
        {
            this.Trace(e.Message);
        }

        /// <summary>
        /// string.Format renders a null argument as empty. Any brace in a .sql override that isn't
        /// a placeholder must be doubled, or Format throws.
        /// </summary>
        private string FormatCommand(string commandText, string database, string backupFileName, string priority)
        {
            return string.Format(commandText,
                database,
                QuoteLiteral(m_PrimaryLocalPath), QuoteLiteral(m_PrimaryNetworkPath),
                QuoteLiteral(m_SecondaryLocalPath), QuoteLiteral(m_SecondaryNetworkPath),
                QuoteLiteral(backupFileName),
                QuoteLiteral(m_PrimaryServer), QuoteLiteral(m_SecondaryServer),
                priority,
                QuoteLiteral(database), QuoteIdentifier(database));
        }

        /// <summary>
        /// Doubling single quotes keeps a value inside an N'...' literal: O'Brien becomes O''Brien.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Doubling a closing bracket keeps a value inside [...]: a]b becomes a]]b.
        /// </summary>
        private static string QuoteIdentifier(string value)
        {
            return value == null ? null : value.Replace("]", "]]");
        }

        /// <summary>
        /// With no default text, this overload returns null when the file is missing.
        /// </summary>
        private string LoadCommandText(string command)
        {
            return LoadCommandText(command, null);
        }

        private string LoadCommandText(string command, string defaultText)
        {
            // The file name is relative to the current working directory: "LogShipping_Failover"
            // becomes "LogShipping_Failover.sql". If that file exists, its text replaces the
            // built-in template completely.
            string fileName = Path.ChangeExtension(command, ".sql");
            string result = defaultText;
            if (File.Exists(fileName))
            {
                result = File.ReadAllText(fileName);
            }
            return result;
        }

        /// <summary>
        /// Makes sure the server has one Agent schedule per distinct priority, named through
        /// ToString the same way SetupLogShipping names them. Names already present are matched
        /// case-insensitively and crossed out; the rest are created. With the current enum this
        /// means three schedules, for 5, 60 and 1440 minutes.
        /// </summary>
        private void VerifySchedules(SqlConnection cs)
        {
            // Distinct: Default and Normal are one priority and one schedule.
            Array values = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Cast<SchedulePriority>(Enum.GetValues(typeof(SchedulePriority)))));
            string[] scheduleNames = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                scheduleNames[i] = "LS_Backup_" + ((SchedulePriority)values.GetValue(i)).ToString() + "Priority";
            }

            using (SqlCommand cmd = cs.CreateCommand())
            {
                cmd.CommandText = "sp_help_schedule";
                cmd.CommandType = CommandType.StoredProcedure;
                using (SqlDataReader read = cmd.ExecuteReader())
                {
                    while (read.Read())
                    {
                        for (int i = 0; i < values.Length; i++)
                        {
                            if (!(read["schedule_name"] is DBNull) && read["schedule_name"].ToString().Equals(scheduleNames[i], StringComparison.OrdinalIgnoreCase))
                            {
                                // A null entry means the schedule already exists. The break stops
                                // at the first match for this row.
                                scheduleNames[i] = null;
                                break;
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < values.Length; i++)
            {
                if (scheduleNames[i] != null)
                {
                    using (SqlCommand cmd = cs.CreateCommand())
                    {
                        cmd.CommandText = "sp_add_schedule";
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@schedule_name", scheduleNames[i]);
                        cmd.Parameters.AddWithValue("@enabled", 1);
                        // freq_type 4 means daily and freq_subday_type 4 counts in minutes. For
                        // example, High gives a schedule that runs every 5 minutes all day.
                        cmd.Parameters.AddWithValue("@freq_type", 4);
                        cmd.Parameters.AddWithValue("@freq_interval", 1);
                        cmd.Parameters.AddWithValue("@freq_subday_type", 4);
                        cmd.Parameters.AddWithValue("@freq_subday_interval", (int)values.GetValue(i));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Brings online each non-system database on the secondary that is restoring or in standby,
        /// after removing its copy and restore jobs. A failure on one database is traced and the
        /// other databases continue.
        /// </summary>
        public void Failover()
        {
            using (SqlConnection sc = new SqlConnection(m_SecondaryCS))
            {
                sc.Open();
                sc.ChangeDatabase("master");
                sc.InfoMessage += SqlInfoMessage;
                Trace("");
                Trace("Performing failover");

                List<string> list = new List<string>();
                using (SqlCommand cmd = sc.CreateCommand())
                {
                    cmd.CommandText = "select * from sys.databases where lower(name) not in ('master','model','tempdb','msdb') order by name";
                    using (SqlDataReader read = cmd.ExecuteReader())
                    {
                        while (read.Read())
                        {
                            LogShippingStatus status = new LogShippingStatus(read["name"].ToString());
                            byte stateCode = read.GetByte(read.GetOrdinal("state"));
                            bool standByMode = read.GetBoolean(read.GetOrdinal("is_in_standby"));
                            // A state of 1 in sys.databases means RESTORING.
                            if (stateCode == 1 || standByMode)
                            {
                                list.Add(read["name"].ToString());
                            }
                        }
                    }
                }

                foreach (string item in list)
                {
                    try
                    {
                        using (SqlCommand cmd = sc.CreateCommand())
                        {
                            Trace(String.Format("\t{0}", item));
                            cmd.CommandText = FormatCommand(LoadCommandText("LogShipping_Failover", Cmd_Failover),
                                item, null, null);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the given text unchanged in the named database on the primary, tracing any server
        /// messages.
        /// </summary>
        public void ExecOnPrimary(string database, string commandText)
        {
            using (SqlConnection cs = new SqlConnection(m_PrimaryCS))
            {
                cs.Open();
                cs.ChangeDatabase(database);
                cs.InfoMessage += SqlInfoMessage;
                Trace("Executing on primary");
                using (SqlCommand cmd = cs.CreateCommand())
                {
                    cmd.CommandText = commandText;
                    cmd.ExecuteNonQuery();
                }
            }
        }

    }
}
