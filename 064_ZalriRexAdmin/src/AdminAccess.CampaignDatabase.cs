/*
 * Creates or upgrades the SQL Server database of one campaign. It first checks
 * master..sysdatabases for the database, runs the DataManager structure check on table tb, and
 * calls ClusterCreateDatabase only if that first check found no database. It then adds two indexes
 * to tb, grants role permissions on object vw, back-fills one column, and creates or alters a
 * family of stored procedures whose names end in dt and which update or insert rows of tb keyed by
 * Internal__Id__. Last, it creates the quota table qu if it is missing and rebuilds the
 * time-sequence and AvgProgress scalar functions. The steps up to the procedures swallow or log
 * their own errors, but exceptions from the quota table and function steps propagate to the
 * caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Windows.Forms;
using ZalriRex.Data;
namespace ZalriRex.Admin
{
    public partial class AdminAccess
    {
        #region ClusterCreateDatabase_ext (method)






        /// <summary>
        /// dt is used in two ways: through RemoveProcess as the database name to look up and switch
        /// to, and unchanged as the suffix of every stored procedure name. tb is the campaign
        /// table, vw is an object that gets permissions, and qu is the quota table and the suffix
        /// of the AvgProgress functions.
        /// </summary>
        private void ClusterCreateDatabase_ext(string dt, string tb, string vw, string qu)
        {
            // This first connection only checks whether the database exists. It targets whatever
            // database GetConnectionString names, because the query is qualified with master.
            SqlConnection connection = new SqlConnection();
            connection.ConnectionString = this.GetConnectionString();
            // create stays false when the lookup throws. A failed check therefore never leads to a
            // ClusterCreateDatabase call.
            bool create = false;



            try
            {
                connection.MonitorConnection();
                connection.Open();
                SqlCommand cmd = connection.CreateCommand();
                // ExecuteScalar returns the first column of the first row, or null when no row
                // matches. A missing database therefore gives a null result and sets create.
                cmd.CommandText = "select * from master..sysdatabases where name = @name";
                // A null name is sent as DBNull. Since name = NULL matches no row, that also sets
                // create to true.
                cmd.Parameters.AddWithValue("@name", (object)this.RemoveProcess(dt) ?? DBNull.Value);
                object result = cmd.ExecuteScalar();
                if (result == null || result == DBNull.Value)
                    create = true;
            }
            catch (Exception ex)
            {
                // The error is only logged. The method goes on to the structure check with create
                // still false.
                Monitoring.Log(ex.ToString(), "DataManager", ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.Error);
            }
            finally
            {
                // The connection is closed in finally, so it is released whether or not the query
                // succeeded.
                connection.Close();
            }

            // The structure check runs before the database is created. An exception from it skips
            // the ClusterCreateDatabase call, because both calls are in the same try block.
            try
            {

                // Connection properties are taken for dt, the raw name, not the RemoveProcess
                // result.
                ZalriRex.Data.DBConnectionProperties connectionProperties = this.GetConnectionProperties(dt);

                Data.DataManager manager = null;
                // IsV2 chooses which type, DialerSystemDataV2 or DialerSystemData, the manager is
                // built from. Every other argument, including tb and 1200, is the same in both
                // branches.
                if (IsV2)
                    manager = new ZalriRex.Data.DataManager(ZalriRex.Data.DatabasePurpose.ZalriRexProject, dataConnection, connectionProperties, typeof(DialerSystemDataV2), tb, 1200);
                else
                    manager = new ZalriRex.Data.DataManager(ZalriRex.Data.DatabasePurpose.ZalriRexProject, dataConnection, connectionProperties, typeof(DialerSystemData), tb, 1200);


                // The manager checks and updates the structure of table tb through the
                // dataConnection and properties given above.
                manager.VerifyAndUpdateStructure();
                if (create)
                    this.ClusterCreateDatabase(dt);
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), "DataManager", ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.Error);
            }


            // The variable is declared outside the try so that finally can reach it. The null
            // check there covers a failure in the constructor itself.
            SqlConnection connection_alter1 = null;
            try
            {
                connection_alter1 = new SqlConnection();
                connection_alter1.ConnectionString = this.GetConnectionString();
                connection_alter1.MonitorConnection();
                connection_alter1.Open();
                // Every step from here on switches to the campaign database, so the unqualified
                // names tb, vw and sysindexes resolve inside it.
                connection_alter1.ChangeDatabase(this.RemoveProcess(dt));
                SqlCommand command_alter1 = connection_alter1.CreateCommand();
                // The index is named after the table, so for tb "Contacts" it is
                // IX_Contacts_Multi. It is keyed on Internal__Id__ and carries the dialing columns
                // as included columns. The NOT EXISTS check on that name in sysindexes makes a
                // second run do nothing.
                command_alter1.CommandText = string.Format("if(NOT EXISTS(SELECT name FROM sysindexes WHERE name = 'IX_{0}_Multi'))CREATE NONCLUSTERED INDEX [IX_{0}_Multi] ON [{0}] ([Internal__Id__] ASC) INCLUDE ( [CurrentActivity],[State],[DialStartDate],[DialEndDate],[TotalDialed],[MaxDialAttempts],[EXCLUDED]) WITH (SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, IGNORE_DUP_KEY = OFF, ONLINE = OFF) ON [PRIMARY]", tb);
                int ret_alter1 = command_alter1.ExecuteNonQuery();
            }
            catch { }
            finally
            {
                if (connection_alter1 != null)
                    connection_alter1.Close();
            }
            // This block is built like the one above, and any error in it is dropped without being
            // logged.
            SqlConnection connection_alter2 = null;
            try
            {
                connection_alter2 = new SqlConnection();
                connection_alter2.ConnectionString = this.GetConnectionString();
                connection_alter2.MonitorConnection();
                connection_alter2.Open();
                connection_alter2.ChangeDatabase(this.RemoveProcess(dt));
                SqlCommand command_alter2 = connection_alter2.CreateCommand();
                // IX_{tb}_Multi_2 has a ten-column composite key that starts with
                // DialingModeOverride and includes the target and priority columns. It too is
                // created only when no index of that name exists yet.
                command_alter2.CommandText = string.Format("if(NOT EXISTS(SELECT name FROM sysindexes WHERE name = 'IX_{0}_Multi_2'))CREATE NONCLUSTERED INDEX [IX_{0}_Multi_2] ON [{0}] ([DialingModeOverride] ASC,[Internal__Id__] ASC,[State] ASC,[DialStartDate] ASC,[DialEndDate] ASC,[TargetHandler] ASC,[MaxDialAttempts] ASC,[TotalDialed] ASC,[CurrentActivity] ASC,[Excluded] ASC) INCLUDE ( [TargetDestination],[TargetMedia],[ExpectedProfit],[Priority]) WITH (SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF) ON [PRIMARY]", tb);
                int ret_alter2 = command_alter2.ExecuteNonQuery();
            }
            catch { }
            finally
            {
                if (connection_alter2 != null)
                    connection_alter2.Close();
            }


            // connection0 is reused by every later step, and each block below assigns it a fresh
            // SqlConnection.
            SqlConnection connection0 = null;
            try
            {
                connection0 = new SqlConnection();
                connection0.ConnectionString = this.GetConnectionString();
                connection0.MonitorConnection();
                connection0.Open();
                connection0.ChangeDatabase(this.RemoveProcess(dt));
                SqlCommand cmd0 = connection0.CreateCommand();
                // Permissions are granted only when an object named vw exists in sysobjects. When
                // it is absent, the block changes nothing.
                cmd0.CommandText = "select name from sysobjects where name = @name";
                cmd0.Parameters.AddWithValue("@name", (object)vw ?? DBNull.Value);
                object obQueue0 = cmd0.ExecuteScalar();
                if (obQueue0 != null && obQueue0 != DBNull.Value)
                {
                    // The three grants rise step by step: DataReader may only select, DataWriter
                    // may also insert, update and delete, and StoredProcedureExecuter may
                    // additionally execute.
                    ZalriRex.Data.DataManager.GrantPermissions(connection0, vw, ZalriRex.Data.DbRole.DataReader, ZalriRex.Data.DbPermission.Select);
                    ZalriRex.Data.DataManager.GrantPermissions(connection0, vw, ZalriRex.Data.DbRole.DataWriter, ZalriRex.Data.DbPermission.SelectInsertUpdateDelete);
                    ZalriRex.Data.DataManager.GrantPermissions(connection0, vw, ZalriRex.Data.DbRole.StoredProcedureExecuter, ZalriRex.Data.DbPermission.SelectInsertUpdateDeleteExecute);
                }
            }
            catch { }
            finally
            {
                if (connection0 != null)
                    connection0.Close();
            }

            try
            {
                connection0 = new SqlConnection();
                connection0.ConnectionString = this.GetConnectionString();
                connection0.MonitorConnection();
                connection0.Open();
                connection0.ChangeDatabase(this.RemoveProcess(dt));
                SqlCommand cmd0 = connection0.CreateCommand();
                // Rows that already have a LastQualification but no exportable flag get the flag
                // set to 1. Rows without a qualification, and flags already set, are left alone,
                // so running this again has no effect.
                cmd0.CommandText = string.Format("UPDATE [{0}] set LastqualificationExportable = 1 where lastqualificationexportable is null and lastqualification is not null", tb);
                cmd0.ExecuteNonQuery();
            }
            catch { }
            finally
            {
                if (connection0 != null)
                    connection0.Close();
            }



            try
            {
                // This connection stays open for all the CreateOrAlter calls and for the quota and
                // function steps. A failure while opening it is swallowed here, and the later
                // steps use connection0 as it stands.
                connection0 = new SqlConnection();
                connection0.ConnectionString = this.GetConnectionString();
                connection0.MonitorConnection();
                connection0.Open();
                connection0.ChangeDatabase(this.RemoveProcess(dt));
            }
            catch { }
            try
            {
                // Every procedure below is passed to CreateOrAlter with DbRole.DataReader and
                // DbPermission.Execute. In the SQL, columns on the right of SET read the row's
                // values as they were before the update. LastDialStatusCount counts repeats of the
                // same status: statuses 3, 3, 5 give 1, 2, then 1. DialHistory merges the stored
                // and the new ';'-lists, keeps the four largest values by string order, and writes
                // them back in ascending order. For example, "a;c" plus "b;d;e" becomes "b;c;d;e".
                int ret_ss = ZalriRex.Data.DataManager.CreateOrAlter(connection0, ZalriRex.Data.SqlObjectType.SqlStoredProcedure, "InternalSetStatus" + dt, string.Format(@"
                        (
                        @id char(32),
                        @status int,
                        @lastHandlerActivity char(32),
                        @lastContactId char(32),
                        @destination varchar(100),
                        @originator varchar(100),
                        @originatorStrategy int,
                        @totalDialed int,
                        @dialHistory varchar(max),
                        @destinationStrategy int
                        )
                        AS
                        BEGIN

                        update [{0}] set LastDialStatus=@status, LastDialedDestination=@destination, LastDialStatusCount = case when LastDialStatus is not null and LastDialStatus=@status then LastDialStatusCount + 1 else 1 end, lasthandlerActivity = @lastHandlerActivity, lastcontactid = @lastContactId, LastOriginator=@originator, OriginatorStrategy=@originatorStrategy, DestinationStrategy=@destinationStrategy, TotalDialed = TotalDialed + @totalDialed, DialedCurrentActivity=DialedCurrentActivity+@totalDialed, DialHistory=(select string_Agg(value, ';') from (select top 4 value from (select top 4 value from (select value from string_split(DialHistory, ';') union all select value from  string_split(@dialHistory, ';')) x order by value desc) y order by value asc) z) WHERE Internal__Id__=@id
                        

                        END", tb), ZalriRex.Data.DbRole.DataReader, ZalriRex.Data.DbPermission.Execute);
            }
            catch { }
            try
            {
                // The procedure only updates. An @id that has no row in tb changes nothing and
                // inserts nothing.
                int ret_qu = ZalriRex.Data.DataManager.CreateOrAlter(connection0, ZalriRex.Data.SqlObjectType.SqlStoredProcedure, "InternalSetQualification" + dt, string.Format(@"
                        (
                        @id char(32),
                        @qualification char(32),
                        @argued bit,
                        @positive int,
                        @exportable bit
                        )
                        AS
                        BEGIN

                        update [{0}] set LastQualification=@qualification, LastQualificationArgued=@argued, LastQualificationPositive=@positive, LastQualificationExportable=@exportable WHERE Internal__Id__=@id
                        

                        END", tb), ZalriRex.Data.DbRole.DataReader, ZalriRex.Data.DbPermission.Execute);
            }
            catch { }
            try
            {
                // This is an upsert on Internal__Id__. A null @currentActivity keeps the current
                // activity, but an activity starting with '_' is replaced by PreviousActivity.
                // PreviousActivity takes the old CurrentActivity unless that one started with '_'.
                // LastActivityChange moves to @now only for a new, different activity that does
                // not start with '_'; a null one never moves it. SortInfo counts up from 0 or more
                // and restarts at 1 when negative: 2 becomes 3, and -1 becomes 1.
                int ret_set = ZalriRex.Data.DataManager.CreateOrAlter(connection0, ZalriRex.Data.SqlObjectType.SqlStoredProcedure, "InternalSetRetryNotBefore" + dt, string.Format(@"
                        (
                        @id char(32),
                        @state int,
                        @currentActivity char(32),
                        @now datetime,
                        @dialStartDate datetime,
                        @increaseDialed int,
                        @dialingModeOverride int
                        )
                        AS
                        BEGIN

                        if exists (select * from [{0}] where Internal__Id__=@id) update [{0}] set State=@state, CurrentActivity=case when @currentActivity is null then case when substring(CurrentActivity,1,1)='_' then PreviousActivity else CurrentActivity end else @currentActivity end, LastActivityChange = case when substring(@currentActivity,1,1)<>'_' and @currentActivity<>CurrentActivity then @now else LastActivityChange end, PreviousActivity=case when substring(CurrentActivity,1,1)='_' then PreviousActivity else CurrentActivity end, DialStartDate=@dialStartDate, SortInfo=case when SortInfo>=0 then SortInfo+1 else 1 end, DialingModeOverride=@dialingModeOverride WHERE Internal__Id__=@id else insert into [{0}] (State, CurrentActivity, DialStartDate, SortInfo, DialingModeOverride, Internal__Id__) values (@state, @currentActivity, @dialStartDate, 1, @dialingModeOverride, @id)

                        END", tb), ZalriRex.Data.DbRole.DataReader, ZalriRex.Data.DbPermission.Execute);
            }
            catch { }
            try
            {
                // The update and insert paths differ. The update sets DialStartDate to @now and
                // resets DialedCurrentActivity and SortInfo to 0, but leaves LastHandlerActivity
                // alone. The insert stores a null DialStartDate and writes @lastHandlerActivity.
                int ret_new = ZalriRex.Data.DataManager.CreateOrAlter(connection0, ZalriRex.Data.SqlObjectType.SqlStoredProcedure, "InternalSetNewActivity" + dt, string.Format(@"
                        (
                        @id char(32),
                        @state int,
                        @currentActivity char(32),
                        @now datetime,
                        @agent char(32),
                        @lastHandlerActivity char(32)
                        )
                        AS
                        BEGIN

                        if exists (select * from [{0}] where Internal__Id__=@id) update [{0}] set State=@state, DialStartDate=@now, DialEndDate=null, CurrentActivity=@currentActivity, PreviousActivity=case when substring(CurrentActivity,1,1)='_' then PreviousActivity else CurrentActivity end, DialedCurrentActivity=0, SortInfo=0, LastActivityChange=@now, LastHandler=@agent WHERE Internal__Id__=@id else insert into [{0}] (State, DialStartDate, DialEndDate, CurrentActivity, DialedCurrentActivity, LastActivityChange, LastHandlerActivity, LastHandler, Internal__Id__) values (@state, null, null, @currentActivity, 0, @now, @lastHandlerActivity, @agent, @id)

                        END", tb), ZalriRex.Data.DbRole.DataReader, ZalriRex.Data.DbPermission.Execute);
            }
            catch { }
            try
            {
                // The branch depends on @state. State 17 parks the row under '_MAX', state 14
                // leaves it untouched, and any other state parks it under '_DNR'. Both branches
                // that update clear the dial dates and keep the '_' rule for PreviousActivity.
                // There is no insert path.
                int ret_dnr = ZalriRex.Data.DataManager.CreateOrAlter(connection0, ZalriRex.Data.SqlObjectType.SqlStoredProcedure, "InternalSetDoNotRetry" + dt, string.Format(@"
                        (
                        @id char(32),
                        @state int,                        
                        @now datetime,
                        @increaseDialed int
                        )
                        AS
                        BEGIN
                        if @state=17 
                        begin
                            update [{0}] set State=@state, DialStartDate=null, DialEndDate=null, CurrentActivity='_MAX', PreviousActivity=case when substring(CurrentActivity,1,1)='_' then PreviousActivity else CurrentActivity end WHERE Internal__Id__=@id
                        end
                        else
                        begin
                            if @state<>14 
                            begin
                                update [{0}] set State=@state, DialStartDate=null, DialEndDate=null, CurrentActivity='_DNR', PreviousActivity=case when substring(CurrentActivity,1,1)='_' then PreviousActivity else CurrentActivity end WHERE Internal__Id__=@id
                            end
                        end

                        END", tb), ZalriRex.Data.DbRole.DataReader, ZalriRex.Data.DbPermission.Execute);
            }
            catch { }
            try
            {
                // Unlike InternalSetDoNotRetry, no state is skipped. State 17 gives '_MAX' without
                // recording the agent. Any other state records LastHandler and LastHandlingTime,
                // then sets '_PRV' for state 16 and '_AGT' for the rest.
                int ret_dnra = ZalriRex.Data.DataManager.CreateOrAlter(connection0, ZalriRex.Data.SqlObjectType.SqlStoredProcedure, "InternalSetDoNotRetryAgent" + dt, string.Format(@"
                        (
                        @id char(32),
                        @state int,                        
                        @now datetime,
                        @agent char(32),
                        @increaseDialed int
                        )
                        AS
                        BEGIN
                        if @state=17 
                        begin
                            update [{0}] set State=@state, DialStartDate=null, DialEndDate=null, CurrentActivity='_MAX', PreviousActivity=case when substring(CurrentActivity,1,1)='_' then PreviousActivity else CurrentActivity end WHERE Internal__Id__=@id
                        end
                        else
                        begin
                            update [{0}] set State=@state, LastHandler=@agent, LastHandlingTime=@now, DialStartDate=null, DialEndDate=null, CurrentActivity=case when @state=16 then '_PRV' else '_AGT' end, PreviousActivity=case when substring(CurrentActivity,1,1)='_' then PreviousActivity else CurrentActivity end WHERE Internal__Id__=@id
                        end

                        END", tb), ZalriRex.Data.DbRole.DataReader, ZalriRex.Data.DbPermission.Execute);
            }
            catch { }
            try
            {
                // This follows the same activity rules as InternalSetRetryNotBefore, but SortInfo
                // is fixed at -1 on both paths instead of counting. Taken together, the procedures
                // write 0 for a new activity, 1 or more for retry-not-before, -1 for retry-at and
                // -2 for callbacks.
                int ret_rr = ZalriRex.Data.DataManager.CreateOrAlter(connection0, ZalriRex.Data.SqlObjectType.SqlStoredProcedure, "InternalSetRetryAt" + dt, string.Format(@"
                        (
                        @id char(32),
                        @state int,      
                        @currentActivity char(32),
                        @now datetime,
                        @dialStartDate datetime,
                        @dialingModeOverride int,
                        @increaseDialed int
                        )
                        AS
                        BEGIN

                        if exists (select * from [{0}] where Internal__Id__=@id) update [{0}] set State=@state, CurrentActivity=case when @currentActivity is null then case when substring(CurrentActivity,1,1)='_' then PreviousActivity else CurrentActivity end else @currentActivity end, LastActivityChange = case when substring(@currentActivity,1,1)<>'_' and @currentActivity<>CurrentActivity then @now else LastActivityChange end, PreviousActivity=case when substring(CurrentActivity,1,1)='_' then PreviousActivity else CurrentActivity end  , DialStartDate=@dialStartDate, SortInfo=-1, DialingModeOverride=@dialingModeOverride WHERE Internal__Id__=@id else insert into [{0}] (State, CurrentActivity, DialStartDate, SortInfo, DialingModeOverride, Internal__Id__) values (@state, @currentActivity, @dialStartDate, -1, @dialingModeOverride, @id)                        

                        END", tb), ZalriRex.Data.DbRole.DataReader, ZalriRex.Data.DbPermission.Execute);
            }
            catch { }
            try
            {
                // The update keeps CreationTime and LastHandlingTime as they are. The insert
                // stamps CreationTime with getdate(), uses @previousActivity as given, and sets
                // LastActivityChange and LastHandlingTime to @now. Both paths write the target,
                // voicemail and UUI columns and set SortInfo to -2.
                int ret_rc = ZalriRex.Data.DataManager.CreateOrAlter(connection0, ZalriRex.Data.SqlObjectType.SqlStoredProcedure, "InternalSetCallback" + dt, string.Format(@"
                        (
                        @id char(32),
                        @state int,                           
                        @currentActivity char(32),
                        @previousActivity char(32),
                        @now datetime,
                        @dialStartDate datetime,
                        @dialEndDate datetime,
                        @targetHandler char(32),
                        @targetDestination varchar(100),
                        @dialingModeOverride int,
                        @increaseDialed int,
                        @voicemail varchar(100),
                        @voicemailresource char(32),
                        @uui varchar(250)
                        )
                        AS
                        BEGIN

                        if exists (select * from [{0}] where Internal__Id__=@id) update [{0}] set State=@state, DialStartDate=@dialStartDate, DialEndDate=@dialEndDate, CurrentActivity=case when @currentActivity is null then case when substring(CurrentActivity,1,1)='_' then PreviousActivity else CurrentActivity end else @currentActivity end, PreviousActivity=case when substring(CurrentActivity,1,1)='_' then PreviousActivity else CurrentActivity end, LastActivityChange = case when substring(@currentActivity,1,1)<>'_' and @currentActivity<>CurrentActivity then @now else LastActivityChange end, TargetHandler=@targetHandler, [TargetDestination]=@targetDestination, SortInfo=-2, DialingModeOverride=@dialingModeOverride, Voicemail=@voicemail, VoicemailResource = @voicemailresource, UUI = @uui  WHERE Internal__Id__=@id else insert into [{0}] (State, CreationTime, DialStartDate, DialEndDate, CurrentActivity, PreviousActivity, TargetHandler, [TargetDestination], SortInfo, DialingModeOverride, Internal__Id__, DialedCurrentActivity, LastActivityChange, LastHandlingTime, Voicemail, VoicemailResource, UUI) values (@state, getdate(), @dialStartDate, @dialEndDate, @currentActivity, @previousActivity, @targetHandler, @targetDestination, -2, @dialingModeOverride, @id, 0, @now, @now, @voicemail, @voicemailresource, @uui)

                        END", tb), ZalriRex.Data.DbRole.DataReader, ZalriRex.Data.DbPermission.Execute);
            }
            catch { }
            try
            {
                // This procedure has the same effect as InternalSetRetryNotBefore, but State is
                // always 9 and the old State is kept in PreviousState. @now falls back to
                // getdate() when null.
                int ret_rnb = ZalriRex.Data.DataManager.CreateOrAlter(connection0, ZalriRex.Data.SqlObjectType.SqlStoredProcedure, "SetRetryNotBefore" + dt, string.Format(@"
                        (
                        @id char(32),
                        @agent char(32),
                        @currentActivity char(32),
                        @now datetime,
                        @dialStartDate datetime,
                        @dialingModeOverride int
                        )
                        AS
                        BEGIN
                        if(@now is null)
                        begin
	                        set @now = getdate();
                        end
                        if exists (select * from [{0}] where Internal__Id__=@id) update [{0}] set  State=9, PreviousState=State, CurrentActivity=case when @currentActivity is null then case when substring(CurrentActivity,1,1)='_' then PreviousActivity else CurrentActivity end else @currentActivity end, LastActivityChange = case when substring(@currentActivity,1,1)<>'_' and @currentActivity<>CurrentActivity then @now else LastActivityChange end, PreviousActivity=case when substring(CurrentActivity,1,1)='_' then PreviousActivity else CurrentActivity end, DialStartDate=@dialStartDate, SortInfo=case when SortInfo>=0 then SortInfo+1 else 1 end, DialingModeOverride=@dialingModeOverride WHERE Internal__Id__=@id else insert into [{0}] ( State, CurrentActivity, DialStartDate, SortInfo, DialingModeOverride, Internal__Id__) values (9, @currentActivity, @dialStartDate, 1, @dialingModeOverride, @id)
                        END", tb), ZalriRex.Data.DbRole.DataReader, ZalriRex.Data.DbPermission.Execute);
            }
            catch { }
            try
            {
                // Unlike InternalSetDoNotRetry, this one inserts a '_DNR' row with state 9 when
                // @id is missing, and it ignores any state argument.
                int ret_rnd = ZalriRex.Data.DataManager.CreateOrAlter(connection0, ZalriRex.Data.SqlObjectType.SqlStoredProcedure, "SetDoNotRetry" + dt, string.Format(@"
                        (
                        @id char(32),
                        @agent char(32),
                        @now datetime
                        )
                        AS
                        BEGIN

                        if(@now is null)
                        begin
	                        set @now = getdate();
                        end

                        if exists (select * from [{0}] where Internal__Id__=@id) update [{0}] set  State=9, PreviousState=State, DialStartDate=null, DialEndDate=null, CurrentActivity='_DNR', PreviousActivity=case when substring(CurrentActivity,1,1)='_' then PreviousActivity else CurrentActivity end WHERE Internal__Id__=@id else insert into [{0}] (State, CurrentActivity, Internal__Id__) values ( 9, '_DNR', @id)

                        END", tb), ZalriRex.Data.DbRole.DataReader, ZalriRex.Data.DbPermission.Execute);
            }
            catch { }
            try
            {
                // This is the state-9 form of InternalSetRetryAt. It saves PreviousState and fixes
                // SortInfo at -1 on both paths.
                int ret_ra = ZalriRex.Data.DataManager.CreateOrAlter(connection0, ZalriRex.Data.SqlObjectType.SqlStoredProcedure, "SetRetryAt" + dt, string.Format(@"
                        (
                        @id char(32),
                        @agent char(32),
                        @currentActivity char(32),
                        @now datetime,
                        @dialStartDate datetime,
                        @dialingModeOverride int
                        )
                        AS
                        BEGIN

                        if(@now is null)
                        begin
	                        set @now = getdate();
                        end

                        if exists (select * from [{0}] where Internal__Id__=@id) update [{0}] set State=9, PreviousState=State, CurrentActivity=case when @currentActivity is null then case when substring(CurrentActivity,1,1)='_' then PreviousActivity else CurrentActivity end else @currentActivity end, LastActivityChange = case when substring(@currentActivity,1,1)<>'_' and @currentActivity<>CurrentActivity then @now else LastActivityChange end, PreviousActivity=case when substring(CurrentActivity,1,1)='_' then PreviousActivity else CurrentActivity end  , DialStartDate=@dialStartDate, SortInfo=-1, DialingModeOverride=@dialingModeOverride WHERE Internal__Id__=@id else insert into [{0}] ( State, CurrentActivity, DialStartDate, SortInfo, DialingModeOverride, Internal__Id__) values ( 9, @currentActivity, @dialStartDate, -1, @dialingModeOverride, @id)

                        END", tb), ZalriRex.Data.DbRole.DataReader, ZalriRex.Data.DbPermission.Execute);
            }
            catch { }
            try
            {
                // This is the state-15 form of InternalSetCallback. Its insert path writes no
                // CreationTime and no voicemail or UUI columns.
                int ret_rcb = ZalriRex.Data.DataManager.CreateOrAlter(connection0, ZalriRex.Data.SqlObjectType.SqlStoredProcedure, "SetCallback" + dt, string.Format(@"
                        (
                        @id char(32),
                        @agent char(32),
                        @currentActivity char(32),
                        @now datetime,
                        @dialStartDate datetime,
                        @dialEndDate datetime,
                        @targetHandler char(32),
                        @targetDestination varchar(100),
                        @dialingModeOverride int
                        )
                        AS
                        BEGIN

                        if(@now is null)
                        begin
	                        set @now = getdate();
                        end

                        if exists (select * from [{0}] where Internal__Id__=@id) update [{0}] set State=15, PreviousState=State, DialStartDate=@dialStartDate, DialEndDate=@dialEndDate, CurrentActivity=case when @currentActivity is null then case when substring(CurrentActivity,1,1)='_' then PreviousActivity else CurrentActivity end else @currentActivity end, PreviousActivity=case when substring(CurrentActivity,1,1)='_' then PreviousActivity else CurrentActivity end, LastActivityChange = case when substring(@currentActivity,1,1)<>'_' and @currentActivity<>CurrentActivity then @now else LastActivityChange end, TargetHandler=@targetHandler, [TargetDestination]=@targetDestination, SortInfo=-2, DialingModeOverride=@dialingModeOverride WHERE Internal__Id__=@id else insert into [{0}] (State, DialStartDate, DialEndDate, CurrentActivity, TargetHandler, [TargetDestination], SortInfo, DialingModeOverride, Internal__Id__, DialedCurrentActivity, LastActivityChange, LastHandlingTime) values (15, @dialStartDate, @dialEndDate, @currentActivity, @targetHandler, @targetDestination, -2, @dialingModeOverride, @id, 0, @now, @now)

                        END", tb), ZalriRex.Data.DbRole.DataReader, ZalriRex.Data.DbPermission.Execute);
            }
            catch { }

            bool doQu = false;
            // This block and everything after it run outside any try, so an exception here leaves
            // the method before connection0 is closed at the end.
            using (SqlCommand cmd = connection0.CreateCommand())
            {
                // object_id with type 'U' looks only for user tables. It returns NULL when no
                // table named qu exists, which turns on creation.
                cmd.CommandText = @"select object_id (@name, 'U')";
                cmd.Parameters.AddWithValue("@name", (object)qu ?? DBNull.Value);
                object ob = cmd.ExecuteScalar();
                doQu = (ob == null || ob == DBNull.Value);
            }
            if (doQu)
                using (SqlCommand cmd = connection0.CreateCommand())
                {
                    // The key is QuotaId plus Sequence, and QuotaId uses a case- and
                    // accent-insensitive collation, so ids that differ only in case or accents
                    // collide. For example, Target 200 and Progress 50 give TargetDistance 150,
                    // RelativeProgress 25.0 and RelativeTargetDistance 75.0. When Target is 0 or
                    // less, both percentages are 0 rather than a division by zero. Only
                    // placeholder {1}, qu, appears in the text.
                    cmd.CommandText = string.Format(@"CREATE TABLE [dbo].[{1}](
	                [QuotaId] [nvarchar](250) COLLATE Latin1_General_CI_AI,
                    [Sequence] [int], 
                    [Target] [int] NULL DEFAULT ((0)),
                    [ComputationMethod]  [int] NULL DEFAULT ((0)),
                    [TargetComputationMethod] [int] NULL DEFAULT ((0)),
                    [Progress] [int] NULL DEFAULT ((0)),
                    [TargetDistance] as [Target]-[Progress],
                    [RelativeProgress] as case when [Target]>0 then [Progress]*100.0/[Target] else 0 end,
                    [RelativeTargetDistance] as case when [Target]>0 then ([Target]-[Progress])*100.0/[Target] else 0 end,
                    CONSTRAINT [PK_{1}] PRIMARY KEY CLUSTERED 
                (
	                    [QuotaId] ASC,
                        [Sequence] ASC

                )WITH (PAD_INDEX  = OFF, IGNORE_DUP_KEY = OFF) ON [PRIMARY]
                ) ON [PRIMARY]", dt, qu);
                    // The full DDL text is logged under the "AdminAccess" source before it runs.
                    Monitoring.Log(cmd.CommandText, "AdminAccess");

                    int ret = cmd.ExecuteNonQuery();
                    // These grants follow the same three-role pattern as for vw. They are issued
                    // only when the table has just been created, so an existing quota table does
                    // not get them again.
                    ZalriRex.Data.DataManager.GrantPermissions(connection0, qu, ZalriRex.Data.DbRole.DataReader, ZalriRex.Data.DbPermission.Select);
                    ZalriRex.Data.DataManager.GrantPermissions(connection0, qu, ZalriRex.Data.DbRole.DataWriter, ZalriRex.Data.DbPermission.SelectInsertUpdateDelete);
                    ZalriRex.Data.DataManager.GrantPermissions(connection0, qu, ZalriRex.Data.DbRole.StoredProcedureExecuter, ZalriRex.Data.DbPermission.SelectInsertUpdateDeleteExecute);
                }



            // aggregated time-sequences 
            using (SqlCommand cmd = connection0.CreateCommand())
            {
                // The function is dropped first because CREATE FUNCTION fails if it already
                // exists. Type 'FN' limits the check to scalar functions. These functions belong
                // to the database rather than to tb, and every call of this method rebuilds them.
                cmd.CommandText = @"IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[GetTimeSequence]') AND type in (N'FN'))DROP Function [dbo].[GetTimeSequence]";
                int ret = cmd.ExecuteNonQuery();
                // Buckets are counted from cast(0 as datetime), which SQL Server takes as
                // 1900-01-01 00:00. For example, with granularity 1 the time 02:40 that day gives
                // 40/15 = 2 plus 2 hours × 4 = 8, so 10. A null date or granularity of 0 or less
                // gives -1. A granularity above 6 leaves @return unset, so the result is NULL.
                cmd.CommandText = @"create function [dbo].[GetTimeSequence]
                                            ( @dte datetime, @granularity int ) 
                                            returns int
                                            as 
                                            begin
	                                            declare @return int

                                    	
	                                            if @dte is null 
		                                        begin
			                                        select @return = -1
		                                        end
	                                            else
	                                            if @granularity <= 0 
		                                        begin
			                                        select @return = -1
		                                        end
	                                            else
	                                            if @granularity = 1 -- 15 minutes
		                                        begin
			                                        select @return = DATEPART(minute, @dte)/15 + DATEDIFF(hour, cast(0 as datetime), @dte)*4
		                                        end
	                                            else if @granularity = 2 -- 30 minutes
		                                        begin
			                                        select @return = DATEPART(minute, @dte)/30 + DATEDIFF(hour, cast(0 as datetime), @dte)*2
		                                        end
	                                            else if @granularity = 3 -- 1 hour
		                                        begin
			                                        select @return = DATEDIFF(hour, cast(0 as datetime), @dte)
		                                        end
	                                            else if @granularity = 4 -- 1 day
		                                        begin
			                                        select @return = DATEDIFF(day, cast(0 as datetime), @dte)
		                                        end
	                                            else if @granularity = 5 -- 1 week
		                                        begin			                                        
			                                        select @return = DATEDIFF(week, cast(0 as datetime), @dte)
		                                        end
	                                            else if @granularity = 6 -- 1 month
		                                        begin
			                                        select @return = DATEDIFF(month, cast(0 as datetime), @dte)
		                                        end
	                                            
	                                            RETURN @return
                                            end";
                // The function must exist before the AvgProgress functions below are created,
                // because they call dbo.GetTimeSequence.
                cmd.ExecuteNonQuery();
                ZalriRex.Data.DataManager.GrantPermissions(connection0, "GetTimeSequence", ZalriRex.Data.DbRole.DataReader, ZalriRex.Data.DbPermission.Execute);

                // As with GetTimeSequence, the old version is dropped so the following CREATE
                // cannot collide with it.
                cmd.CommandText = @"IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[GetTimeSequenceDescription]') AND type in (N'FN'))DROP Function [dbo].[GetTimeSequenceDescription]";
                ret = cmd.ExecuteNonQuery();
                // This function turns a bucket number back into "start - end" text from the same
                // 1900 base. For example, sequence 10 with granularity 1 spans minutes 150 to 165,
                // that is 02:30 to 02:45 on 1900-01-01. A null or negative sequence, a granularity
                // of 0 or less, or a granularity above 6 gives NULL.
                cmd.CommandText = @"create function [dbo].[GetTimeSequenceDescription]
                                            ( @sequence int, @granularity int ) 
                                            returns nvarchar(200)
                                            as 
                                            begin
	                                            declare @return nvarchar(200)

                                    	
	                                            if @sequence is null or @sequence < 0
		                                        begin
			                                        select @return = null
		                                        end
	                                            else
	                                            if @granularity <= 0 
		                                        begin
			                                        select @return = null
		                                        end
	                                            else
	                                            if @granularity = 1 -- 15 minutes
		                                        begin
			                                        select @return = cast(DATEADD(minute, @sequence * 15, cast(0 as datetime)) as nvarchar(50))  + ' - ' + cast(DATEADD(minute, (@sequence+1) * 15, cast(0 as datetime)) as nvarchar(50)) 
		                                        end
	                                            else if @granularity = 2 -- 30 minutes
		                                        begin
			                                        select @return = cast(DATEADD(minute, @sequence * 30, cast(0 as datetime)) as nvarchar(50))  + ' - ' + cast(DATEADD(minute, (@sequence+1) * 30, cast(0 as datetime)) as nvarchar(50)) 
		                                        end
	                                            else if @granularity = 3 -- 1 hour
		                                        begin
			                                        select @return = cast(DATEADD(hour, @sequence, cast(0 as datetime)) as nvarchar(50)) + ' - ' + cast(DATEADD(hour, @sequence +1, cast(0 as datetime)) as nvarchar(50))
		                                        end
	                                            else if @granularity = 4 -- 1 day
		                                        begin
			                                        select @return = cast(DATEADD(day, @sequence, cast(0 as datetime)) as nvarchar(50)) + ' - ' + cast(DATEADD(day, @sequence +1, cast(0 as datetime)) as nvarchar(50))
		                                        end
	                                            else if @granularity = 5 -- 1 week
		                                        begin			                                        
			                                        select @return = cast(DATEADD(week, @sequence, cast(0 as datetime)) as nvarchar(50)) + ' - ' + cast(DATEADD(week, @sequence +1, cast(0 as datetime)) as nvarchar(50))
		                                        end
	                                            else if @granularity = 6 -- 1 month
		                                        begin
			                                        select @return = cast(DATEADD(month, @sequence, cast(0 as datetime)) as nvarchar(50)) + ' - ' + cast(DATEADD(month, @sequence +1, cast(0 as datetime)) as nvarchar(50))
		                                        end
	                                            
	                                            RETURN @return
                                            end";
                cmd.ExecuteNonQuery();
                // Like every function here, it is granted Execute for the DataReader role only.
                ZalriRex.Data.DataManager.GrantPermissions(connection0, "GetTimeSequenceDescription", ZalriRex.Data.DbRole.DataReader, ZalriRex.Data.DbPermission.Execute);

                // The average progress of the quota table the contact providers read
                // (SqlContactsProvider: AvgProgress<table> in the quota sort orders and filters,
                // AvgProgressGlobal<table> in the supervision figures): the mean RelativeProgress of
                // one quota, or of all, in whole percents, over the sequences @minDelay to @maxDelay
                // sequences before the one of @now (every sequence when the granularity gives none);
                // 0 without rows.
                foreach (string function in new[] { "AvgProgress" + qu, "AvgProgressGlobal" + qu })
                {
                    // The global variant has neither the @quotaId parameter nor the QuotaId
                    // filter. Both variants share the one template below.
                    bool global = function.StartsWith("AvgProgressGlobal");
                    // The drop checks each name, and the names include qu, so each quota table
                    // gets its own pair of functions.
                    cmd.CommandText = string.Format(@"IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[{0}]') AND type in (N'FN'))DROP Function [dbo].[{0}]", function);
                    cmd.ExecuteNonQuery();
                    // Placeholder {2} adds the @quotaId parameter and {3} adds the QuotaId filter;
                    // both are empty for the global variant. For example, with @current 100,
                    // @minDelay 1 and @maxDelay 3, sequences 97 to 99 are averaged. The cast to
                    // int truncates, so 33.9 becomes 33.
                    cmd.CommandText = string.Format(@"create function [dbo].[{0}]
                                            ( {2}@now datetime, @minDelay int, @maxDelay int, @granularity int )
                                            returns int
                                            as
                                            begin
                                                declare @current int
                                                declare @return int
                                                select @current = dbo.GetTimeSequence(@now, @granularity)
                                                select @return = cast(avg(RelativeProgress) as int) from [dbo].[{1}]
                                                    where {3}(@current < 0 or (@current - Sequence >= @minDelay and @current - Sequence <= @maxDelay))
                                                RETURN isnull(@return, 0)
                                            end", function, qu, global ? "" : "@quotaId nvarchar(250), ", global ? "" : "QuotaId = @quotaId and ");
                    cmd.ExecuteNonQuery();
                    // Each of the two functions is granted Execute for the DataReader role.
                    ZalriRex.Data.DataManager.GrantPermissions(connection0, function, ZalriRex.Data.DbRole.DataReader, ZalriRex.Data.DbPermission.Execute);
                }
            }


            // The close is only reached if none of the unguarded steps above threw. An error
            // during the close itself is ignored.
            if (connection0 != null)
                try
                {
                    connection0.Close();
                }
                catch { }
        }

        #endregion
    }
}
