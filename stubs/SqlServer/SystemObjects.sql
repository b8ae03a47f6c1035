-- Part of the SQL Server stand-in (see Program.cs): the system tables and procedures of msdb and master
-- that the project calls, made in their database the first time a session needs them (Backup.cs).
-- SQL Server Agent is not here: jobs and schedules are recorded, never run. Log shipping keeps its
-- configuration as SQL Server does, and takes the last backup and restore from msdb's history.
USE msdb
GO
CREATE TABLE backupset (backup_set_id int IDENTITY(1,1) PRIMARY KEY, database_name nvarchar(128), backup_finish_date datetime, type char(1), physical_device_name nvarchar(260))
GO
CREATE TABLE restorehistory (restore_history_id int IDENTITY(1,1) PRIMARY KEY, destination_database_name nvarchar(128), restore_date datetime, restore_type char(1), backup_file nvarchar(260))
GO
CREATE TABLE sysjobs (job_id uniqueidentifier PRIMARY KEY, name nvarchar(128), enabled tinyint, date_created datetime)
GO
CREATE VIEW sysjobs_view AS SELECT job_id, name, enabled, date_created FROM sysjobs
GO
CREATE TABLE sysschedules (schedule_id int IDENTITY(1,1) PRIMARY KEY, schedule_uid uniqueidentifier, name nvarchar(128), enabled int, freq_type int, freq_interval int, freq_subday_type int, freq_subday_interval int)
GO
CREATE TABLE sysjobschedules (schedule_id int, job_id uniqueidentifier)
GO
CREATE TABLE log_shipping_primary_databases (primary_id uniqueidentifier PRIMARY KEY, primary_database nvarchar(128), backup_directory nvarchar(500), backup_share nvarchar(500), backup_retention_period int, backup_job_id uniqueidentifier, monitor_server nvarchar(128), user_specified_monitor bit, monitor_server_security_mode bit, last_backup_file nvarchar(500), last_backup_date datetime, backup_compression tinyint)
GO
CREATE TABLE log_shipping_primary_secondaries (primary_id uniqueidentifier, secondary_server nvarchar(128), secondary_database nvarchar(128))
GO
CREATE TABLE log_shipping_secondary (secondary_id uniqueidentifier PRIMARY KEY, primary_server nvarchar(128), primary_database nvarchar(128), backup_source_directory nvarchar(500), backup_destination_directory nvarchar(500), file_retention_period int, copy_job_id uniqueidentifier, restore_job_id uniqueidentifier, monitor_server nvarchar(128), monitor_server_security_mode bit, user_specified_monitor bit, last_copied_file nvarchar(500), last_copied_date datetime)
GO
CREATE TABLE log_shipping_secondary_databases (secondary_database nvarchar(128) PRIMARY KEY, secondary_id uniqueidentifier, restore_delay int, restore_all bit, restore_mode bit, disconnect_users bit, block_size int, buffer_count int, max_transfer_size int, last_restored_file nvarchar(500), last_restored_date datetime)
GO
CREATE PROCEDURE sp_add_job @job_name nvarchar(128), @enabled tinyint = 1, @job_id uniqueidentifier = NULL OUTPUT
AS
BEGIN
    IF EXISTS (SELECT 1 FROM msdb.dbo.sysjobs WHERE name = @job_name)
    BEGIN
        RAISERROR('The specified @job_name (''%s'') already exists.', 16, 1, @job_name)
        RETURN 1
    END
    SET @job_id = newid()
    INSERT INTO msdb.dbo.sysjobs (job_id, name, enabled, date_created) VALUES (@job_id, @job_name, @enabled, getdate())
    RETURN 0
END
GO
CREATE PROCEDURE sp_update_job @job_id uniqueidentifier = NULL, @job_name nvarchar(128) = NULL, @enabled tinyint = NULL
AS
BEGIN
    IF @job_id IS NULL SELECT @job_id = job_id FROM msdb.dbo.sysjobs WHERE name = @job_name
    IF NOT EXISTS (SELECT 1 FROM msdb.dbo.sysjobs WHERE job_id = @job_id)
    BEGIN
        RAISERROR('The specified @job_id does not exist.', 16, 1)
        RETURN 1
    END
    IF @enabled IS NOT NULL UPDATE msdb.dbo.sysjobs SET enabled = @enabled WHERE job_id = @job_id
    RETURN 0
END
GO
CREATE PROCEDURE sp_delete_job @job_id uniqueidentifier = NULL, @job_name nvarchar(128) = NULL, @delete_unused_schedule bit = 1
AS
BEGIN
    IF @job_id IS NULL SELECT @job_id = job_id FROM msdb.dbo.sysjobs WHERE name = @job_name
    IF NOT EXISTS (SELECT 1 FROM msdb.dbo.sysjobs WHERE job_id = @job_id)
    BEGIN
        RAISERROR('The specified @job_id does not exist.', 16, 1)
        RETURN 1
    END
    IF @delete_unused_schedule = 1
        DELETE FROM msdb.dbo.sysschedules WHERE schedule_id IN (SELECT schedule_id FROM msdb.dbo.sysjobschedules WHERE job_id = @job_id)
            AND schedule_id NOT IN (SELECT schedule_id FROM msdb.dbo.sysjobschedules WHERE job_id <> @job_id)
    DELETE FROM msdb.dbo.sysjobschedules WHERE job_id = @job_id
    DELETE FROM msdb.dbo.sysjobs WHERE job_id = @job_id
    RETURN 0
END
GO
CREATE PROCEDURE sp_help_schedule @schedule_id int = NULL, @schedule_name nvarchar(128) = NULL
AS
BEGIN
    SELECT schedule_id, schedule_uid, name AS schedule_name, enabled, freq_type, freq_interval, freq_subday_type, freq_subday_interval,
        (SELECT count(*) FROM msdb.dbo.sysjobschedules js WHERE js.schedule_id = s.schedule_id) AS job_count
    FROM msdb.dbo.sysschedules s
    WHERE (@schedule_id IS NULL OR schedule_id = @schedule_id) AND (@schedule_name IS NULL OR name = @schedule_name)
    ORDER BY schedule_id
    RETURN 0
END
GO
CREATE PROCEDURE sp_add_schedule @schedule_name nvarchar(128), @enabled tinyint = 1, @freq_type int = 0, @freq_interval int = 0, @freq_subday_type int = 0, @freq_subday_interval int = 0, @schedule_uid uniqueidentifier = NULL OUTPUT, @schedule_id int = NULL OUTPUT
AS
BEGIN
    SET @schedule_uid = newid()
    INSERT INTO msdb.dbo.sysschedules (schedule_uid, name, enabled, freq_type, freq_interval, freq_subday_type, freq_subday_interval)
    VALUES (@schedule_uid, @schedule_name, @enabled, @freq_type, @freq_interval, @freq_subday_type, @freq_subday_interval)
    SET @schedule_id = SCOPE_IDENTITY()
    RETURN 0
END
GO
CREATE PROCEDURE sp_attach_schedule @job_id uniqueidentifier = NULL, @job_name nvarchar(128) = NULL, @schedule_id int = NULL, @schedule_name nvarchar(128) = NULL
AS
BEGIN
    IF @job_id IS NULL SELECT @job_id = job_id FROM msdb.dbo.sysjobs WHERE name = @job_name
    IF NOT EXISTS (SELECT 1 FROM msdb.dbo.sysjobs WHERE job_id = @job_id)
    BEGIN
        RAISERROR('The specified @job_id does not exist.', 16, 1)
        RETURN 1
    END
    IF @schedule_id IS NULL
    BEGIN
        IF (SELECT count(*) FROM msdb.dbo.sysschedules WHERE name = @schedule_name) > 1
        BEGIN
            RAISERROR('There are two or more schedules named "%s". Specify @schedule_id instead of @schedule_name to uniquely identify the schedule.', 16, 1, @schedule_name)
            RETURN 1
        END
        SELECT @schedule_id = schedule_id FROM msdb.dbo.sysschedules WHERE name = @schedule_name
    END
    IF @schedule_id IS NULL
    BEGIN
        RAISERROR('The specified @schedule_name (''%s'') does not exist.', 16, 1, @schedule_name)
        RETURN 1
    END
    INSERT INTO msdb.dbo.sysjobschedules (schedule_id, job_id) VALUES (@schedule_id, @job_id)
    RETURN 0
END
GO
USE master
GO
CREATE PROCEDURE sp_add_log_shipping_primary_database @database nvarchar(128), @backup_directory nvarchar(500), @backup_share nvarchar(500), @backup_job_name nvarchar(128),
    @backup_retention_period int = 4320, @monitor_server nvarchar(128) = NULL, @monitor_server_security_mode bit = 1, @monitor_server_login nvarchar(128) = NULL, @monitor_server_password nvarchar(128) = NULL,
    @backup_threshold int = 60, @threshold_alert int = 14420, @threshold_alert_enabled bit = 0, @history_retention_period int = 5760,
    @backup_job_id uniqueidentifier = NULL OUTPUT, @primary_id uniqueidentifier = NULL OUTPUT, @overwrite bit = 0, @ignoreremotemonitor bit = 0, @backup_compression tinyint = 2
AS
BEGIN
    IF DB_ID(@database) IS NULL
    BEGIN
        RAISERROR('Database ''%s'' does not exist.', 16, 1, @database)
        RETURN 1
    END
    IF EXISTS (SELECT 1 FROM msdb.dbo.log_shipping_primary_databases WHERE primary_database = @database)
    BEGIN
        IF @overwrite = 0
        BEGIN
            RAISERROR('The database ''%s'' is already configured as a primary for log shipping.', 16, 1, @database)
            RETURN 1
        END
        DELETE FROM msdb.dbo.log_shipping_primary_secondaries WHERE primary_id IN (SELECT primary_id FROM msdb.dbo.log_shipping_primary_databases WHERE primary_database = @database)
        EXEC master.dbo.sp_delete_log_shipping_primary_database @database = @database
    END
    EXEC msdb.dbo.sp_add_job @job_name = @backup_job_name, @enabled = 0, @job_id = @backup_job_id OUTPUT
    SET @primary_id = newid()
    INSERT INTO msdb.dbo.log_shipping_primary_databases (primary_id, primary_database, backup_directory, backup_share, backup_retention_period, backup_job_id, monitor_server, user_specified_monitor, monitor_server_security_mode, last_backup_file, last_backup_date, backup_compression)
    SELECT @primary_id, @database, @backup_directory, @backup_share, @backup_retention_period, @backup_job_id, isnull(@monitor_server, @@SERVERNAME), 0, @monitor_server_security_mode,
        (SELECT TOP 1 physical_device_name FROM msdb.dbo.backupset WHERE database_name = @database ORDER BY backup_set_id DESC),
        (SELECT TOP 1 backup_finish_date FROM msdb.dbo.backupset WHERE database_name = @database ORDER BY backup_set_id DESC), @backup_compression
    RETURN 0
END
GO
CREATE PROCEDURE sp_add_log_shipping_alert_job @alert_job_id uniqueidentifier = NULL OUTPUT
AS
BEGIN
    SELECT @alert_job_id = job_id FROM msdb.dbo.sysjobs WHERE name = 'LSAlert_' + @@SERVERNAME
    IF @alert_job_id IS NULL EXEC msdb.dbo.sp_add_job @job_name = 'LSAlert_' + @@SERVERNAME, @job_id = @alert_job_id OUTPUT
    RETURN 0
END
GO
CREATE PROCEDURE sp_add_log_shipping_primary_secondary @primary_database nvarchar(128), @secondary_server nvarchar(128), @secondary_database nvarchar(128), @overwrite bit = 0
AS
BEGIN
    DECLARE @primary_id uniqueidentifier
    SELECT @primary_id = primary_id FROM msdb.dbo.log_shipping_primary_databases WHERE primary_database = @primary_database
    IF @primary_id IS NULL
    BEGIN
        RAISERROR('The database ''%s'' is not configured as a primary for log shipping.', 16, 1, @primary_database)
        RETURN 1
    END
    DELETE FROM msdb.dbo.log_shipping_primary_secondaries WHERE primary_id = @primary_id AND secondary_server = @secondary_server AND secondary_database = @secondary_database
    INSERT INTO msdb.dbo.log_shipping_primary_secondaries (primary_id, secondary_server, secondary_database) VALUES (@primary_id, @secondary_server, @secondary_database)
    RETURN 0
END
GO
CREATE PROCEDURE sp_add_log_shipping_secondary_primary @primary_server nvarchar(128), @primary_database nvarchar(128), @backup_source_directory nvarchar(500), @backup_destination_directory nvarchar(500),
    @copy_job_name nvarchar(128), @restore_job_name nvarchar(128), @file_retention_period int = 14420, @monitor_server nvarchar(128) = NULL, @monitor_server_security_mode bit = 1,
    @monitor_server_login nvarchar(128) = NULL, @monitor_server_password nvarchar(128) = NULL,
    @copy_job_id uniqueidentifier = NULL OUTPUT, @restore_job_id uniqueidentifier = NULL OUTPUT, @secondary_id uniqueidentifier = NULL OUTPUT, @overwrite bit = 0, @ignoreremotemonitor bit = 0
AS
BEGIN
    SELECT @secondary_id = secondary_id FROM msdb.dbo.log_shipping_secondary WHERE primary_server = @primary_server AND primary_database = @primary_database
    IF @secondary_id IS NOT NULL
    BEGIN
        IF @overwrite = 0
        BEGIN
            RAISERROR('The primary database ''%s'' on ''%s'' is already configured for this secondary.', 16, 1, @primary_database, @primary_server)
            RETURN 1
        END
        SELECT @copy_job_id = copy_job_id, @restore_job_id = restore_job_id FROM msdb.dbo.log_shipping_secondary WHERE secondary_id = @secondary_id
        EXEC msdb.dbo.sp_delete_job @job_id = @copy_job_id
        EXEC msdb.dbo.sp_delete_job @job_id = @restore_job_id
        DELETE FROM msdb.dbo.log_shipping_secondary WHERE secondary_id = @secondary_id
    END
    EXEC msdb.dbo.sp_add_job @job_name = @copy_job_name, @enabled = 0, @job_id = @copy_job_id OUTPUT
    EXEC msdb.dbo.sp_add_job @job_name = @restore_job_name, @enabled = 0, @job_id = @restore_job_id OUTPUT
    SET @secondary_id = newid()
    INSERT INTO msdb.dbo.log_shipping_secondary (secondary_id, primary_server, primary_database, backup_source_directory, backup_destination_directory, file_retention_period, copy_job_id, restore_job_id, monitor_server, monitor_server_security_mode, user_specified_monitor)
    VALUES (@secondary_id, @primary_server, @primary_database, @backup_source_directory, @backup_destination_directory, @file_retention_period, @copy_job_id, @restore_job_id, isnull(@monitor_server, @@SERVERNAME), @monitor_server_security_mode, 0)
    RETURN 0
END
GO
CREATE PROCEDURE sp_add_log_shipping_secondary_database @secondary_database nvarchar(128), @primary_server nvarchar(128), @primary_database nvarchar(128), @restore_delay int = 0, @restore_all bit = 1,
    @restore_mode bit = 0, @disconnect_users bit = 0, @block_size int = -1, @buffer_count int = -1, @max_transfer_size int = NULL, @restore_threshold int = 45, @threshold_alert int = 14421,
    @threshold_alert_enabled bit = 0, @history_retention_period int = 5760, @overwrite bit = 0, @ignoreremotemonitor bit = 0
AS
BEGIN
    DECLARE @secondary_id uniqueidentifier
    SELECT @secondary_id = secondary_id FROM msdb.dbo.log_shipping_secondary WHERE primary_server = @primary_server AND primary_database = @primary_database
    IF @secondary_id IS NULL OR DB_ID(@secondary_database) IS NULL
    BEGIN
        RAISERROR('The secondary database ''%s'' or its primary ''%s'' on ''%s'' is not set up.', 16, 1, @secondary_database, @primary_database, @primary_server)
        RETURN 1
    END
    IF EXISTS (SELECT 1 FROM msdb.dbo.log_shipping_secondary_databases WHERE secondary_database = @secondary_database)
    BEGIN
        IF @overwrite = 0
        BEGIN
            RAISERROR('The database ''%s'' is already configured as a secondary for log shipping.', 16, 1, @secondary_database)
            RETURN 1
        END
        DELETE FROM msdb.dbo.log_shipping_secondary_databases WHERE secondary_database = @secondary_database
    END
    INSERT INTO msdb.dbo.log_shipping_secondary_databases (secondary_database, secondary_id, restore_delay, restore_all, restore_mode, disconnect_users, block_size, buffer_count, max_transfer_size, last_restored_file, last_restored_date)
    SELECT @secondary_database, @secondary_id, @restore_delay, @restore_all, @restore_mode, @disconnect_users, @block_size, @buffer_count, @max_transfer_size,
        (SELECT TOP 1 backup_file FROM msdb.dbo.restorehistory WHERE destination_database_name = @secondary_database ORDER BY restore_history_id DESC),
        (SELECT TOP 1 restore_date FROM msdb.dbo.restorehistory WHERE destination_database_name = @secondary_database ORDER BY restore_history_id DESC)
    RETURN 0
END
GO
CREATE PROCEDURE sp_help_log_shipping_primary_database @database nvarchar(128) = NULL, @primary_id uniqueidentifier = NULL
AS
BEGIN
    SELECT primary_id, primary_database, backup_directory, backup_share, backup_retention_period, backup_compression, backup_job_id, monitor_server, monitor_server_security_mode,
        60 AS backup_threshold, 14420 AS threshold_alert, 0 AS threshold_alert_enabled, last_backup_file, last_backup_date, last_backup_date AS last_backup_date_utc, 5760 AS history_retention_period
    FROM msdb.dbo.log_shipping_primary_databases
    WHERE (@database IS NULL OR primary_database = @database) AND (@primary_id IS NULL OR primary_id = @primary_id)
    RETURN 0
END
GO
CREATE PROCEDURE sp_help_log_shipping_secondary_database @secondary_database nvarchar(128) = NULL, @secondary_id uniqueidentifier = NULL
AS
BEGIN
    SELECT s.secondary_id, s.primary_server, s.primary_database, s.backup_source_directory, s.backup_destination_directory, s.file_retention_period, s.copy_job_id, s.restore_job_id,
        s.monitor_server, s.monitor_server_security_mode, d.secondary_database, d.restore_delay, d.restore_all, d.restore_mode, d.disconnect_users, d.block_size, d.buffer_count,
        d.max_transfer_size, s.last_copied_file, s.last_copied_date, d.last_restored_file, d.last_restored_date
    FROM msdb.dbo.log_shipping_secondary_databases d INNER JOIN msdb.dbo.log_shipping_secondary s ON s.secondary_id = d.secondary_id
    WHERE (@secondary_database IS NULL OR d.secondary_database = @secondary_database) AND (@secondary_id IS NULL OR d.secondary_id = @secondary_id)
    RETURN 0
END
GO
CREATE PROCEDURE sp_delete_log_shipping_primary_secondary @primary_database nvarchar(128), @secondary_server nvarchar(128), @secondary_database nvarchar(128)
AS
BEGIN
    DELETE FROM msdb.dbo.log_shipping_primary_secondaries
    WHERE secondary_server = @secondary_server AND secondary_database = @secondary_database
        AND primary_id IN (SELECT primary_id FROM msdb.dbo.log_shipping_primary_databases WHERE primary_database = @primary_database)
    RETURN 0
END
GO
CREATE PROCEDURE sp_delete_log_shipping_primary_database @database nvarchar(128)
AS
BEGIN
    DECLARE @primary_id uniqueidentifier, @backup_job_id uniqueidentifier
    SELECT @primary_id = primary_id, @backup_job_id = backup_job_id FROM msdb.dbo.log_shipping_primary_databases WHERE primary_database = @database
    IF @primary_id IS NULL
    BEGIN
        RAISERROR('The database ''%s'' is not configured as a primary for log shipping.', 16, 1, @database)
        RETURN 1
    END
    IF EXISTS (SELECT 1 FROM msdb.dbo.log_shipping_primary_secondaries WHERE primary_id = @primary_id)
    BEGIN
        RAISERROR('The primary database ''%s'' still has secondaries.', 16, 1, @database)
        RETURN 1
    END
    IF EXISTS (SELECT 1 FROM msdb.dbo.sysjobs WHERE job_id = @backup_job_id) EXEC msdb.dbo.sp_delete_job @job_id = @backup_job_id
    DELETE FROM msdb.dbo.log_shipping_primary_databases WHERE primary_id = @primary_id
    RETURN 0
END
