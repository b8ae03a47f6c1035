/*
 * Gives agents default security roles and turns per-user supervision view restrictions into
 * generated roles, working directly on the database of every application whose ID is "admin" in
 * Http.config. For each such application it opens one connection for all writes and a second one
 * only for reading restriction rows. It then runs a fixed sequence of SQL blocks: first a
 * membership insert, then, gated through the shared atLeastOneChange flag, the Roles row and its
 * default ObjectsSecurity rights. Each block catches and logs its own exception, so one failed
 * statement does not stop the blocks after it. A last step gives a default supervisor role to
 * supervising agents that have no restriction rows at all.
 */
using System;
using System.Linq;
using System.Text;
using ZalriRex.Data;
using System.Data.SqlClient;
using ZalriRex.ApplicationServer;

namespace RightsConverter
{
    /// <summary>
    /// Holds only the entry point and keeps no state between runs, so everything a run does depends
    /// on what the database already holds. Most statements are written so that a second run adds
    /// only what is still missing.
    /// </summary>
    class Program
    {
        /// <summary>
        /// The arguments are never read. The configuration file is always opened by the bare name
        /// "Http.config", and the outcome is reported only as console lines starting with "-- ".
        /// </summary>
        static void Main(string[] args)
        {

            // Puts a NullMonitoring object into the current AppDomain's data under the key
            // "Monitoring". This happens before the settings container is built, so anything that
            // container or the connection helper reads from that slot already finds a value.
            System.AppDomain.CurrentDomain.SetData("Monitoring", new ZalriRex.ApplicationServer.Diagnostics.NullMonitoring());
            Console.WriteLine("Opening Http.config");
            // Builds the container with the bare file name and a null second argument. Its Domains
            // collection is walked only after Reload has run.
            var httpSettingsContainer = new ZalriRex.ApplicationServer.Configuration.HttpSettingsContainer("Http.config", null);
            httpSettingsContainer.Reload();
            Console.WriteLine("Http.config opened");
            // Walks every application of every configured domain. Each matching application gets
            // its own connections and its own pass through all the steps below, and a failure
            // inside one pass is caught before the loop moves to the next application.
            foreach (var domainSettings in httpSettingsContainer.Domains)
            {
                foreach (var appSettings in domainSettings.Applications)
                {
                    // Plain string equality is ordinal and case-sensitive, so an application ID of
                    // "Admin" or "ADMIN" is skipped and no SQL runs for it.
                    if (appSettings.ApplicationID == "admin")
                    {
                        // Resolves the database settings stored under the "connection" key of this
                        // domain and application pair. The returned object creates each connection
                        // below.
                        var dbProps = DBConnectionHelper.GetDBConnectionProperties(domainSettings, appSettings, "connection");
                        Console.WriteLine(string.Format("-- Found connection {0}", dbProps.ToString()));
                        // Carries one fact from a step to the step after it: whether the last
                        // statement affected any row. Each membership block that feeds a role and
                        // rights chain resets the flag first, so a value left over from the
                        // previous chain cannot trigger the next one.
                        bool atLeastOneChange = false;
                        // This connection runs every insert and update in the pass, including
                        // those issued while the restriction reader is open.
                        var connection = dbProps.CreateConnection();
                        // Used only for the restriction reader further down. An open data reader
                        // generally blocks its connection for other commands (SqlClient without
                        // MARS), so the writes issued inside the read loop go through the first
                        // connection instead.
                        var connection2 = dbProps.CreateConnection();
                        var connection3 = dbProps.CreateConnection();
                        {
                            // One try covers the whole pass. Anything not caught by an inner
                            // block, such as a failed Open, lands in the catch at the end, which
                            // skips every remaining step for this application.
                            try
                            {
                                // If Open throws, nothing is written for this application. The
                                // exception is logged, the finally still calls Close, and the
                                // outer loop goes on to the next application.
                                connection.Open();
                                {//insert default agent role membership for those missing
                                    var command3 = connection.CreateCommand();

                                    try
                                    {
                                        // Adds every active agent with CustomerVisibilityLevel
                                        // above zero who is not yet a member of this role. The NOT
                                        // IN subquery keeps reruns from adding duplicate
                                        // memberships. This block neither reads nor sets
                                        // atLeastOneChange, so it never creates a Roles or
                                        // ObjectsSecurity row.
                                        command3.CommandText = "insert into RoleMembers (AgentId, RoleId) select Id, 'defaultagentrole++++++++++++++++' from agents where active = 1 and CustomerVisibilityLevel >0 and id not in (select agentId from RoleMembers where RoleId = 'defaultagentrole++++++++++++++++' )";
                                        // ExecuteNonQuery returns the number of rows inserted. If
                                        // every matching agent is already a member, the count is 0
                                        // and the line prints "-- 0 users assigned to agent role".
                                        int affect = command3.ExecuteNonQuery();
                                        Console.WriteLine(string.Format("-- {0} users assigned to agent role", affect));
                                    }
                                    catch (Exception ex)
                                    {
                                        // Formatting the exception through {0} prints its full
                                        // ToString text, stack trace included. The block then
                                        // ends, and the next membership block still runs on the
                                        // same open connection.
                                        Console.WriteLine(string.Format("-- {0} while assigning agent role", ex));

                                    }
                                    finally
                                    {
                                        // Disposing in finally releases the command whether or not
                                        // ExecuteNonQuery threw. The same null check and Dispose
                                        // pattern closes every block below.
                                        if (command3 != null)
                                            command3.Dispose();
                                    }
                                }
                                {//insert default restricted agent role membership for those missing
                                    // This block's command variable shadows nothing; each brace
                                    // block declares its own command3 so that every statement gets
                                    // a fresh command object.
                                    var command3 = connection.CreateCommand();

                                    try
                                    {
                                        // Takes the agents whose CustomerVisibilityLevel is
                                        // exactly zero, so together with the block above every
                                        // active agent lands in one of the two roles. An agent
                                        // whose level is NULL matches neither comparison in SQL
                                        // and is assigned to neither role.
                                        command3.CommandText = "insert into RoleMembers (AgentId, RoleId) select Id, 'defaultragentrole+++++++++++++++' from agents where active = 1 and CustomerVisibilityLevel =0 and id not in (select agentId from RoleMembers where RoleId = 'defaultragentrole+++++++++++++++' )";
                                        int affect = command3.ExecuteNonQuery();
                                        // atLeastOneChange is still false here from its
                                        // declaration, because the agent role block does not touch
                                        // it. So the role and rights steps below run only when
                                        // this insert added at least one member.
                                        if (affect > 0)
                                        {
                                            atLeastOneChange = true;
                                        }
                                        Console.WriteLine(string.Format("-- {0} users assigned to restricted agent role", affect));
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while assigning restricted agent role", ex));

                                    }
                                    finally
                                    {
                                        if (command3 != null)
                                            command3.Dispose();
                                    }
                                }
                                // The role row is created only after members were added in this
                                // same run. Example: first run, 3 agents added, so the flag is
                                // true and the Roles insert runs. On a later run where nobody new
                                // qualifies, the count is 0 and both the role and the rights steps
                                // are skipped.
                                if (atLeastOneChange)
                                {//create default restricted role
                                    // The flag is cleared before the insert, so if ExecuteNonQuery
                                    // throws, the catch only logs, the flag stays false and the
                                    // rights step below is skipped.
                                    atLeastOneChange = false;

                                    var command4 = connection.CreateCommand();

                                    try
                                    {
                                        // The role id repeats the one used in the membership
                                        // insert above. NotAllowedMeansDenied is written as 0, and
                                        // every value is a literal, so no parameters are needed.
                                        command4.CommandText = "insert into Roles (Id, Description, NotAllowedMeansDenied) values ('defaultragentrole+++++++++++++++', 'Restricted agent', 0)";
                                        int affect = command4.ExecuteNonQuery();
                                        if (affect > 0)
                                        {
                                            atLeastOneChange = true;
                                        }
                                        Console.WriteLine(string.Format("-- {0} restricted agent role created", affect));

                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while creating the restricted agent role", ex));

                                    }
                                    finally
                                    {
                                        if (command4 != null)
                                            command4.Dispose();
                                    }

                                }
                                // Runs only when the Roles insert reported a row, so the rights
                                // are never written for a role whose creation failed in this run.
                                if (atLeastOneChange)
                                {//create default restrited rights
                                    // The flag is cleared first and set again below when the
                                    // rights row is written. Only the reset at the start of the
                                    // next role chain stops that value from carrying further.
                                    atLeastOneChange = false;

                                    var command4 = connection.CreateCommand();

                                    try
                                    {
                                        // Gives the role the right 'agent…' on the secured object
                                        // 'defaultsetting…' with ListAllowed, ReadAllowed,
                                        // WriteAllowed, CreateAllowed and DeleteAllowed set to 1,
                                        // and PowerUser and FullControl left NULL. The value list
                                        // is positional, so it must stay in the same order as the
                                        // column list.
                                        command4.CommandText = "insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values ('defaultragentrole+++++++++++++++', 'defaultsetting++++++++++++++++++', 'agent+++++++++++++++++++++++++++', 1,1,1,1,1, null, null)";
                                        int affect = command4.ExecuteNonQuery();
                                        if (affect > 0)
                                        {
                                            atLeastOneChange = true;
                                        }
                                        // The printed count is the row count of this single-row
                                        // insert, so it is 1 when the insert succeeds.
                                        Console.WriteLine(string.Format("-- {0} restricted agent default rights affected", affect));

                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while affecting restricted agent default rights", ex));

                                    }
                                    finally
                                    {
                                        if (command4 != null)
                                            command4.Dispose();
                                    }

                                }
                                {//insert default reporter role membership for those missing
                                    // Like the agent role block, this one has no role or rights
                                    // chain after it and leaves atLeastOneChange as the rights
                                    // step above left it.
                                    var command3 = connection.CreateCommand();

                                    try
                                    {
                                        // Selects active agents with ReportingLevel above zero who
                                        // are not yet members. A NULL ReportingLevel fails the
                                        // comparison, so such agents are not added.
                                        command3.CommandText = "insert into RoleMembers (AgentId, RoleId) select Id, 'defaultreporterrole+++++++++++++' from agents where active = 1 and ReportingLevel >0 and id not in (select agentId from RoleMembers where RoleId = 'defaultreporterrole+++++++++++++' )";
                                        int affect = command3.ExecuteNonQuery();
                                        Console.WriteLine(string.Format("-- {0} users assigned to reporter role", affect));
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while assigning reporter role", ex));

                                    }
                                    finally
                                    {
                                        if (command3 != null)
                                            command3.Dispose();
                                    }
                                }
                                {//insert default recording role membership for those missing
                                    // Another membership-only block with no flag handling; only
                                    // the insert itself runs here.
                                    var command3 = connection.CreateCommand();

                                    try
                                    {
                                        // Selects active agents with RecordingPlaybackLevel above
                                        // zero who are not yet in this role. As with the other
                                        // membership inserts, rerunning it adds only new
                                        // qualifiers.
                                        command3.CommandText = "insert into RoleMembers (AgentId, RoleId) select Id, 'defaultrecordingrole++++++++++++' from agents where active = 1 and RecordingPlaybackLevel >0 and id not in (select agentId from RoleMembers where RoleId = 'defaultrecordingrole++++++++++++' )";
                                        int affect = command3.ExecuteNonQuery();
                                        Console.WriteLine(string.Format("-- {0} users assigned to recording role", affect));
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while assigning recording role", ex));

                                    }
                                    finally
                                    {
                                        if (command3 != null)
                                            command3.Dispose();
                                    }
                                }
                                {//insert default expert read only admin role membership for those missing
                                    // This reset matters here: the restricted agent rights step
                                    // may have left the flag true, and without clearing it the
                                    // expert read only admin role would be created even when this
                                    // insert adds nobody.
                                    atLeastOneChange = false;
                                    var command3 = connection.CreateCommand();

                                    try
                                    {
                                        // Takes active agents with Expert = 1 and
                                        // AdministrationLevel = 1. The next chain takes the same
                                        // level with Expert NULL or 0, so the two roles split
                                        // level 1 by the Expert column.
                                        command3.CommandText = "insert into RoleMembers (AgentId, RoleId) select Id, 'defaultxroadminrole+++++++++++++' from agents where active = 1 and Expert=1 and AdministrationLevel=1 and id not in (select agentId from RoleMembers where RoleId = 'defaultxroadminrole+++++++++++++' )";
                                        int affect = command3.ExecuteNonQuery();
                                        if (affect > 0)
                                        {
                                            atLeastOneChange = true;
                                        }
                                        Console.WriteLine(string.Format("-- {0} users assigned to expert read only admin role", affect));
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while assigning expert read only admin role", ex));

                                    }
                                    finally
                                    {
                                        if (command3 != null)
                                            command3.Dispose();
                                    }
                                }
                                // Same gate as for the restricted agent role: the role row is
                                // inserted only when this run's membership insert added at least
                                // one agent.
                                if (atLeastOneChange)
                                {//create default expert read only admin role
                                    atLeastOneChange = false;

                                    var command4 = connection.CreateCommand();

                                    try
                                    {
                                        // Inserts the role with NotAllowedMeansDenied = 0. The
                                        // flag is set only if a row was written, which in turn
                                        // allows the rights insert that follows.
                                        command4.CommandText = "insert into Roles (Id, Description, NotAllowedMeansDenied) values ('defaultxroadminrole+++++++++++++', 'Expert read only admin', 0)";
                                        int affect = command4.ExecuteNonQuery();
                                        if (affect > 0)
                                        {
                                            atLeastOneChange = true;
                                        }
                                        Console.WriteLine(string.Format("-- {0} expert read only admin role created", affect));

                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while creating the expert read only admin role", ex));

                                    }
                                    finally
                                    {
                                        if (command4 != null)
                                            command4.Dispose();
                                    }

                                }
                                // Runs only when the role row was just written in this run, so the
                                // rights always follow a successful Roles insert.
                                if (atLeastOneChange)
                                {//create default expert read only admin rights
                                    // The flag is cleared and the rights insert below does not set
                                    // it again, so this chain always ends with the flag false.
                                    atLeastOneChange = false;

                                    var command4 = connection.CreateCommand();

                                    try
                                    {
                                        // Right 'admin…' on 'defaultsetting…' with ListAllowed,
                                        // ReadAllowed and PowerUser set to 1; WriteAllowed,
                                        // CreateAllowed, DeleteAllowed and FullControl stay NULL.
                                        // The non-expert read only role below gets the same row
                                        // without PowerUser.
                                        command4.CommandText = "insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values ('defaultxroadminrole+++++++++++++', 'defaultsetting++++++++++++++++++', 'admin+++++++++++++++++++++++++++', 1, 1, null, null, null, 1, null)";
                                        int affect = command4.ExecuteNonQuery();
                                        Console.WriteLine(string.Format("-- {0} expert read only admin default rights affected", affect));

                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while affecting exypert read only admin default rights", ex));

                                    }
                                    finally
                                    {
                                        if (command4 != null)
                                            command4.Dispose();
                                    }

                                }
                                {//insert default read only admin role membership for those missing
                                    // Cleared so this chain depends only on its own membership
                                    // insert, not on what the previous chain left behind.
                                    atLeastOneChange = false;
                                    var command3 = connection.CreateCommand();

                                    try
                                    {
                                        // Covers AdministrationLevel = 1 agents whose Expert is
                                        // NULL or 0. An agent with Expert holding any other value,
                                        // for example 2, matches neither this query nor the Expert
                                        // = 1 query above.
                                        command3.CommandText = "insert into RoleMembers (AgentId, RoleId) select Id, 'defaultroadminrole++++++++++++++' from agents where active = 1 and (Expert is null or Expert=0) and AdministrationLevel=1 and id not in (select agentId from RoleMembers where RoleId = 'defaultroadminrole++++++++++++++' )";
                                        int affect = command3.ExecuteNonQuery();
                                        if (affect > 0)
                                        {
                                            atLeastOneChange = true;
                                        }
                                        Console.WriteLine(string.Format("-- {0} users assigned to read only admin role", affect));
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while assigning read only admin role", ex));

                                    }
                                    finally
                                    {
                                        if (command3 != null)
                                            command3.Dispose();
                                    }
                                }
                                // Gate for creating the read only admin role; skipped when no
                                // agent was added in this run or when the membership insert threw.
                                if (atLeastOneChange)
                                {//create default read only admin role
                                    atLeastOneChange = false;

                                    var command4 = connection.CreateCommand();

                                    try
                                    {
                                        // The role row is written only after its members exist in
                                        // RoleMembers from the step above.
                                        command4.CommandText = "insert into Roles (Id, Description, NotAllowedMeansDenied) values ('defaultroadminrole++++++++++++++', 'Read only admin', 0)";
                                        int affect = command4.ExecuteNonQuery();
                                        if (affect > 0)
                                        {
                                            atLeastOneChange = true;
                                        }
                                        Console.WriteLine(string.Format("-- {0} read only admin role created", affect));

                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while creating the read only admin role", ex));

                                    }
                                    finally
                                    {
                                        if (command4 != null)
                                            command4.Dispose();
                                    }

                                }
                                // Executes only after a successful role insert in this run.
                                if (atLeastOneChange)
                                {//create default read only admin rights
                                    atLeastOneChange = false;

                                    var command4 = connection.CreateCommand();

                                    try
                                    {
                                        // The narrowest admin row: only ListAllowed and
                                        // ReadAllowed are 1, and every other permission column is
                                        // NULL.
                                        command4.CommandText = "insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values ('defaultroadminrole++++++++++++++', 'defaultsetting++++++++++++++++++', 'admin+++++++++++++++++++++++++++', 1, 1, null, null, null, null, null)";
                                        int affect = command4.ExecuteNonQuery();
                                        Console.WriteLine(string.Format("-- {0} read only admin default rights affected", affect));

                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while affecting read only admin default rights", ex));

                                    }
                                    finally
                                    {
                                        if (command4 != null)
                                            command4.Dispose();
                                    }

                                }
                                {//insert default expert modify only admin role membership for those missing
                                    // Reset so the expert modify only chain reacts only to its own
                                    // membership count.
                                    atLeastOneChange = false;
                                    var command3 = connection.CreateCommand();

                                    try
                                    {
                                        // Takes active agents with Expert = 1 and
                                        // AdministrationLevel = 2. The non-expert modify only role
                                        // below takes the remaining level 2 agents whose Expert is
                                        // NULL or 0.
                                        command3.CommandText = "insert into RoleMembers (AgentId, RoleId) select Id, 'defaultxmoadminrole+++++++++++++' from agents where active = 1 and Expert = 1 and AdministrationLevel=2 and id not in (select agentId from RoleMembers where RoleId = 'defaultxmoadminrole+++++++++++++' )";
                                        int affect = command3.ExecuteNonQuery();
                                        if (affect > 0)
                                        {
                                            atLeastOneChange = true;
                                        }
                                        Console.WriteLine(string.Format("-- {0} users assigned to expert modify only admin role", affect));
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while assigning expert  modify only admin role", ex));

                                    }
                                    finally
                                    {
                                        if (command3 != null)
                                            command3.Dispose();
                                    }
                                }
                                // Creates the role only when the insert above reported new members
                                // in this run.
                                if (atLeastOneChange)
                                {//create default expert modify only admin role
                                    atLeastOneChange = false;

                                    var command4 = connection.CreateCommand();

                                    try
                                    {
                                        // Same insert shape as the other generated roles: id,
                                        // description, and NotAllowedMeansDenied = 0.
                                        command4.CommandText = "insert into Roles (Id, Description, NotAllowedMeansDenied) values ('defaultxmoadminrole+++++++++++++', 'Expert modify only admin', 0)";
                                        int affect = command4.ExecuteNonQuery();
                                        if (affect > 0)
                                        {
                                            atLeastOneChange = true;
                                        }
                                        Console.WriteLine(string.Format("-- {0} expert  modify only admin role created", affect));

                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while creating the expert  modify only admin role", ex));

                                    }
                                    finally
                                    {
                                        if (command4 != null)
                                            command4.Dispose();
                                    }

                                }
                                // Writes the rights only after the role row was written in this
                                // run.
                                if (atLeastOneChange)
                                {//create default expert modify only admin rights
                                    atLeastOneChange = false;

                                    var command4 = connection.CreateCommand();

                                    try
                                    {
                                        // ListAllowed, ReadAllowed, WriteAllowed and PowerUser are
                                        // 1; CreateAllowed, DeleteAllowed and FullControl stay
                                        // NULL. That is the expert read only row plus
                                        // WriteAllowed.
                                        command4.CommandText = "insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values ('defaultxmoadminrole+++++++++++++', 'defaultsetting++++++++++++++++++', 'admin+++++++++++++++++++++++++++', 1, 1, 1, null, null, 1, null)";
                                        int affect = command4.ExecuteNonQuery();
                                        Console.WriteLine(string.Format("-- {0} expert  modify only admin default rights affected", affect));

                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while affecting expert  modify only admin default rights", ex));

                                    }
                                    finally
                                    {
                                        if (command4 != null)
                                            command4.Dispose();
                                    }

                                }
                                {//insert default modify only admin role membership for those missing
                                    // Reset before the non-expert modify only chain, even though
                                    // the rights step above already left the flag false.
                                    atLeastOneChange = false;
                                    var command3 = connection.CreateCommand();

                                    try
                                    {
                                        // AdministrationLevel = 2 with Expert NULL or 0, the
                                        // complement of the expert modify only query for the same
                                        // level.
                                        command3.CommandText = "insert into RoleMembers (AgentId, RoleId) select Id, 'defaultmoadminrole++++++++++++++' from agents where active = 1 and (Expert is null or Expert = 0) and AdministrationLevel=2 and id not in (select agentId from RoleMembers where RoleId = 'defaultmoadminrole++++++++++++++' )";
                                        int affect = command3.ExecuteNonQuery();
                                        if (affect > 0)
                                        {
                                            atLeastOneChange = true;
                                        }
                                        Console.WriteLine(string.Format("-- {0} users assigned to modify only admin role", affect));
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while assigning modify only admin role", ex));

                                    }
                                    finally
                                    {
                                        if (command3 != null)
                                            command3.Dispose();
                                    }
                                }
                                // Role creation gate; skipped on a run that adds nobody to this
                                // role.
                                if (atLeastOneChange)
                                {//create default modify only admin role
                                    atLeastOneChange = false;

                                    var command4 = connection.CreateCommand();

                                    try
                                    {
                                        // Creates the modify only admin role row after its members
                                        // were inserted above.
                                        command4.CommandText = "insert into Roles (Id, Description, NotAllowedMeansDenied) values ('defaultmoadminrole++++++++++++++', 'Modify only admin', 0)";
                                        int affect = command4.ExecuteNonQuery();
                                        if (affect > 0)
                                        {
                                            atLeastOneChange = true;
                                        }
                                        Console.WriteLine(string.Format("-- {0} modify only admin role created", affect));

                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while creating the modify only admin role", ex));

                                    }
                                    finally
                                    {
                                        if (command4 != null)
                                            command4.Dispose();
                                    }

                                }
                                // Runs only after the Roles insert above reported a row.
                                if (atLeastOneChange)
                                {//create default modify only admin rights
                                    atLeastOneChange = false;

                                    var command4 = connection.CreateCommand();

                                    try
                                    {
                                        // ListAllowed, ReadAllowed and WriteAllowed are 1, and the
                                        // other four columns stay NULL. That is the read only
                                        // admin row plus WriteAllowed.
                                        command4.CommandText = "insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values ('defaultmoadminrole++++++++++++++', 'defaultsetting++++++++++++++++++', 'admin+++++++++++++++++++++++++++', 1, 1, 1, null, null, null, null)";
                                        int affect = command4.ExecuteNonQuery();
                                        Console.WriteLine(string.Format("-- {0} modify only admin default rights affected", affect));

                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while affecting modify only admin default rights", ex));

                                    }
                                    finally
                                    {
                                        if (command4 != null)
                                            command4.Dispose();
                                    }

                                }
                                {//insert default admin role membership for those missing
                                    // Membership only, like the reporter and recording blocks: no
                                    // role or rights row is created for this id, and the flag is
                                    // neither read nor set.
                                    var command3 = connection.CreateCommand();

                                    try
                                    {
                                        // Takes AdministrationLevel = 3 agents with expert = 1.
                                        // Level 3 agents whose expert is NULL or 0 go to the not
                                        // expert admin role in the next block.
                                        command3.CommandText = "insert into RoleMembers (AgentId, RoleId) select Id, 'defaultadminrole++++++++++++++++' from agents where active = 1 and AdministrationLevel=3 and expert=1 and id not in (select agentId from RoleMembers where RoleId = 'defaultadminrole++++++++++++++++' )";
                                        int affect = command3.ExecuteNonQuery();
                                        Console.WriteLine(string.Format("-- {0} users assigned to admin role", affect));
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while assigning admin role", ex));

                                    }
                                    finally
                                    {
                                        if (command3 != null)
                                            command3.Dispose();
                                    }
                                }
                                {//insert default not expert admin role membership for those missing
                                    // Cleared here because the next chain must react only to its
                                    // own insert count.
                                    atLeastOneChange = false;
                                    var command3 = connection.CreateCommand();

                                    try
                                    {
                                        // The complement of the admin role query for level 3:
                                        // expert NULL or 0.
                                        command3.CommandText = "insert into RoleMembers (AgentId, RoleId) select Id, 'defaultxxadminrole++++++++++++++' from agents where active = 1 and AdministrationLevel=3 and (expert is null or expert=0) and id not in (select agentId from RoleMembers where RoleId = 'defaultxxadminrole++++++++++++++' )";
                                        int affect = command3.ExecuteNonQuery();
                                        if (affect > 0)
                                        {
                                            atLeastOneChange = true;
                                        }
                                        Console.WriteLine(string.Format("-- {0} users assigned to not expert admin role", affect));
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while assigning not expert admin role", ex));

                                    }
                                    finally
                                    {
                                        if (command3 != null)
                                            command3.Dispose();
                                    }
                                }
                                // Creates the not expert admin role only when this run added
                                // members to it.
                                if (atLeastOneChange)
                                {//create default not expert admin role
                                    atLeastOneChange = false;

                                    var command4 = connection.CreateCommand();

                                    try
                                    {
                                        // Inserts the not expert admin role row with
                                        // NotAllowedMeansDenied = 0; the flag below opens the
                                        // rights step only if this row was written.
                                        command4.CommandText = "insert into Roles (Id, Description, NotAllowedMeansDenied) values ('defaultxxadminrole++++++++++++++', 'Not expert full admin', 0)";
                                        int affect = command4.ExecuteNonQuery();
                                        if (affect > 0)
                                        {
                                            atLeastOneChange = true;
                                        }
                                        Console.WriteLine(string.Format("-- {0} not expert admin role created", affect));

                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while creating thenot expert admin role", ex));

                                    }
                                    finally
                                    {
                                        if (command4 != null)
                                            command4.Dispose();
                                    }

                                }
                                // Rights for the not expert admin role, gated on the role insert
                                // above.
                                if (atLeastOneChange)
                                {//create not expert default admin rights
                                    atLeastOneChange = false;

                                    var command4 = connection.CreateCommand();

                                    try
                                    {
                                        // Sets ListAllowed through DeleteAllowed to 1 and leaves
                                        // PowerUser and FullControl NULL on right 'admin…'. This
                                        // is the same flag pattern the restricted agent role gets
                                        // on 'agent…'.
                                        command4.CommandText = "insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values ('defaultxxadminrole++++++++++++++', 'defaultsetting++++++++++++++++++', 'admin+++++++++++++++++++++++++++', 1, 1, 1, 1, 1, null, null)";
                                        int affect = command4.ExecuteNonQuery();
                                        Console.WriteLine(string.Format("-- {0} not expert admin default rights affected", affect));

                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while affecting not expert admin default rights", ex));

                                    }
                                    finally
                                    {
                                        if (command4 != null)
                                            command4.Dispose();
                                    }

                                }
                                {//insert default HR admin role membership for those missing
                                    // Reset for the HR admin chain. Unlike the levels 1 to 3
                                    // chains, this one does not look at Expert.
                                    atLeastOneChange = false;

                                    var command3 = connection.CreateCommand();

                                    try
                                    {
                                        // Takes every active agent with AdministrationLevel = 4
                                        // who is not yet a member, expert or not.
                                        command3.CommandText = "insert into RoleMembers (AgentId, RoleId) select Id, 'defaulthradminrole++++++++++++++' from agents where active = 1 and AdministrationLevel=4 and id not in (select agentId from RoleMembers where RoleId = 'defaulthradminrole++++++++++++++' )";
                                        int affect = command3.ExecuteNonQuery();
                                        if (affect > 0)
                                        {
                                            atLeastOneChange = true;
                                        }
                                        Console.WriteLine(string.Format("-- {0} users assigned to HR admin role", affect));
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while assigning HR admin role", ex));

                                    }
                                    finally
                                    {
                                        if (command3 != null)
                                            command3.Dispose();
                                    }
                                }
                                // Creates the HR admin role only if this run added someone to it.
                                if (atLeastOneChange)
                                {//create default HR admin role
                                    atLeastOneChange = false;

                                    var command4 = connection.CreateCommand();

                                    try
                                    {
                                        // Inserts the HR admin role row. The flag set below gates
                                        // the four rights inserts that follow.
                                        command4.CommandText = "insert into Roles (Id, Description, NotAllowedMeansDenied) values ('defaulthradminrole++++++++++++++', 'HR admin', 0)";
                                        int affect = command4.ExecuteNonQuery();
                                        if (affect > 0)
                                        {
                                            atLeastOneChange = true;
                                        }
                                        Console.WriteLine(string.Format("-- {0} HR admin role created", affect));

                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while creating the HR admin role", ex));

                                    }
                                    finally
                                    {
                                        if (command4 != null)
                                            command4.Dispose();
                                    }

                                }
                                // Four rights rows follow, but only when the role row was written
                                // in this run.
                                if (atLeastOneChange)
                                {//create HR default admin rights
                                    atLeastOneChange = false;

                                    var command4 = connection.CreateCommand();

                                    // This try has no catch of its own, because each insert inside
                                    // it catches its own exception. Its only job is to dispose the
                                    // shared command in finally.
                                    try
                                    {
                                        // Sums the rows written by the four inserts below and is
                                        // printed once at the end.
                                        int affect = 0;
                                        // Each insert has its own try, so a failure in one, for
                                        // example a duplicate row, is logged with its number in
                                        // brackets and the remaining inserts still run.
                                        try
                                        {
                                            // The first insert assigns with = rather than +=. If
                                            // it throws, affect keeps its initial 0, and the later
                                            // inserts add to that.
                                            command4.CommandText = @"insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values ('defaulthradminrole++++++++++++++', 'defaultsetting++++++++++++++++++', 'admin+++++++++++++++++++++++++++', 1, null, null, null, null, null, null)";
                                            affect = command4.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine(string.Format("-- {0} while affecting HR admin default rights(1)", ex));
                                        }
                                        try
                                        {
                                            // The same command object is reused by swapping
                                            // CommandText. No parameters are involved, so nothing
                                            // needs clearing between runs.
                                            command4.CommandText = @"insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values ('defaulthradminrole++++++++++++++', 'defaultsetting++++++++++++++++++', 'adminagents+++++++++++++++++++++', 1, 1, 1, 1, 1, 1, 1)";
                                            affect += command4.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine(string.Format("-- {0} while affecting HR admin default rights(2)", ex));
                                        }
                                        try
                                        {
                                            // Full rights row, with all seven permission columns
                                            // at 1, on 'adminteams…'.
                                            command4.CommandText = @"insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values ('defaulthradminrole++++++++++++++', 'defaultsetting++++++++++++++++++', 'adminteams++++++++++++++++++++++', 1, 1, 1, 1, 1, 1, 1)";
                                            affect += command4.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine(string.Format("-- {0} while affecting HR admin default rights(3)", ex));
                                        }
                                        try
                                        {
                                            // Full rights row on 'adminqueues…', the last of the
                                            // three full rights given to this role.
                                            command4.CommandText = @"insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values ('defaulthradminrole++++++++++++++', 'defaultsetting++++++++++++++++++', 'adminqueues+++++++++++++++++++++', 1, 1, 1, 1, 1, 1, 1)";
                                            affect += command4.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine(string.Format("-- {0} while affecting HR admin default rights(4)", ex));
                                        }
                                        // Example: if the 'admin…' insert throws and the other
                                        // three each write one row, affect is 0 + 1 + 1 + 1 and
                                        // the line prints "-- 3 HR admin default rights affected".
                                        Console.WriteLine(string.Format("-- {0} HR admin default rights affected", affect));

                                    }
                                    finally
                                    {
                                        if (command4 != null)
                                            command4.Dispose();
                                    }

                                }
                                {//insert default Data management admin role membership for those missing
                                    // Reset before the data management chain; the HR rights step
                                    // left the flag false, but this block does not depend on that.
                                    atLeastOneChange = false;

                                    var command3 = connection.CreateCommand();

                                    try
                                    {
                                        // Takes active agents with AdministrationLevel = 5 who are
                                        // not yet members, with no Expert filter.
                                        command3.CommandText = "insert into RoleMembers (AgentId, RoleId) select Id, 'defaultdmadminrole++++++++++++++' from agents where active = 1 and AdministrationLevel=5 and id not in (select agentId from RoleMembers where RoleId = 'defaultdmadminrole++++++++++++++' )";
                                        int affect = command3.ExecuteNonQuery();
                                        if (affect > 0)
                                        {
                                            atLeastOneChange = true;
                                        }
                                        Console.WriteLine(string.Format("-- {0} users assigned to data management admin role", affect));
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while assigning data management admin role", ex));

                                    }
                                    finally
                                    {
                                        if (command3 != null)
                                            command3.Dispose();
                                    }
                                }
                                // Gate for creating the data management admin role in this run.
                                if (atLeastOneChange)
                                {//create default Data management admin role
                                    atLeastOneChange = false;

                                    var command4 = connection.CreateCommand();

                                    try
                                    {
                                        // Inserts the data management admin role row; it is
                                        // written only when members were just added above.
                                        command4.CommandText = "insert into Roles (Id, Description, NotAllowedMeansDenied) values ('defaultdmadminrole++++++++++++++', 'Data management admin', 0)";
                                        int affect = command4.ExecuteNonQuery();
                                        if (affect > 0)
                                        {
                                            atLeastOneChange = true;
                                        }
                                        Console.WriteLine(string.Format("-- {0} data management admin role created", affect));

                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while creating the data management admin role", ex));

                                    }
                                    finally
                                    {
                                        if (command4 != null)
                                            command4.Dispose();
                                    }

                                }
                                // Two rights rows follow, gated on the role insert above.
                                if (atLeastOneChange)
                                {//create Data management default admin rights
                                    atLeastOneChange = false;

                                    var command4 = connection.CreateCommand();

                                    try
                                    {
                                        // Same counting scheme as the HR block: the first insert
                                        // assigns, the second adds, and each failure is logged
                                        // separately.
                                        int affect = 0;
                                        try
                                        {
                                            // Right 'admin…' with only ListAllowed set to 1, the
                                            // same list-only row the HR and restricted admin roles
                                            // get.
                                            command4.CommandText = @"insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values ('defaultdmadminrole++++++++++++++', 'defaultsetting++++++++++++++++++', 'admin+++++++++++++++++++++++++++', 1, null, null, null, null, null, null)";
                                            affect = command4.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine(string.Format("-- {0} while affecting data management admin default rights(1)", ex));
                                        }
                                        try
                                        {
                                            // 'admincampaigns…' with ListAllowed, ReadAllowed and
                                            // PowerUser at 1. This is the same flag pattern the
                                            // expert read only admin role has on 'admin…'.
                                            command4.CommandText = @"insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values ('defaultdmadminrole++++++++++++++', 'defaultsetting++++++++++++++++++', 'admincampaigns++++++++++++++++++', 1, 1, null, null, null, 1, null)";
                                            affect += command4.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine(string.Format("-- {0} while affecting data management admin default rights(2)", ex));
                                        }
                                        Console.WriteLine(string.Format("-- {0} data management admin default rights affected", affect));

                                    }
                                    finally
                                    {
                                        if (command4 != null)
                                            command4.Dispose();
                                    }

                                }

                                {//insert default Restricted admin role membership for those missing
                                    // Reset for the restricted admin chain, the last of the fixed
                                    // role chains.
                                    atLeastOneChange = false;

                                    var command3 = connection.CreateCommand();

                                    try
                                    {
                                        // Takes active agents with AdministrationLevel = 6 who are
                                        // not yet members.
                                        command3.CommandText = "insert into RoleMembers (AgentId, RoleId) select Id, 'defaultrradminrole++++++++++++++' from agents where active = 1 and AdministrationLevel=6 and id not in (select agentId from RoleMembers where RoleId = 'defaultrradminrole++++++++++++++' )";
                                        int affect = command3.ExecuteNonQuery();
                                        if (affect > 0)
                                        {
                                            atLeastOneChange = true;
                                        }
                                        Console.WriteLine(string.Format("-- {0} users assigned to restricted admin role", affect));

                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while assigning restricted admin role", ex));

                                    }
                                    finally
                                    {
                                        if (command3 != null)
                                            command3.Dispose();
                                    }
                                }
                                // Creates the restricted admin role only when new members were
                                // added in this run.
                                if (atLeastOneChange)
                                {//create default Restricted admin role
                                    atLeastOneChange = false;

                                    var command4 = connection.CreateCommand();

                                    try
                                    {
                                        // Inserts the restricted admin role row; the rights step
                                        // below depends on this row having been written.
                                        command4.CommandText = "insert into Roles (Id, Description, NotAllowedMeansDenied) values ('defaultrradminrole++++++++++++++', 'Restricted admin', 0)";
                                        int affect = command4.ExecuteNonQuery();
                                        if (affect > 0)
                                        {
                                            atLeastOneChange = true;
                                        }
                                        Console.WriteLine(string.Format("-- {0} restricted admin role created", affect));

                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while creating the restricted admin role", ex));

                                    }
                                    finally
                                    {
                                        if (command4 != null)
                                            command4.Dispose();
                                    }

                                }
                                // Five rights rows follow, gated on the role insert above.
                                if (atLeastOneChange)
                                {//create Restricted default admin rights
                                    atLeastOneChange = false;

                                    var command4 = connection.CreateCommand();

                                    try
                                    {
                                        // The five rows combine the HR rows (list-only 'admin…'
                                        // plus full 'adminagents…', 'adminteams…' and
                                        // 'adminqueues…') with the data management
                                        // 'admincampaigns…' row. With all five written the printed
                                        // total is 5.
                                        int affect = 0;
                                        try
                                        {
                                            // Right 'admin…' with only ListAllowed set, just as in
                                            // the HR and data management chains.
                                            command4.CommandText = @"insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values ('defaultrradminrole++++++++++++++', 'defaultsetting++++++++++++++++++', 'admin+++++++++++++++++++++++++++', 1, null, null, null, null, null, null)";
                                            affect = command4.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine(string.Format("-- {0} while affecting restricted admin default rights(1)", ex));
                                        }
                                        try
                                        {
                                            // Full rights on 'adminagents…', the same row the HR
                                            // chain writes for its own role.
                                            command4.CommandText = @"insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values ('defaultrradminrole++++++++++++++', 'defaultsetting++++++++++++++++++', 'adminagents+++++++++++++++++++++', 1, 1, 1, 1, 1, 1, 1)";
                                            affect += command4.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine(string.Format("-- {0} while affecting restricted admin default rights(2)", ex));
                                        }
                                        try
                                        {
                                            // Full rights on 'adminteams…' for the restricted
                                            // admin role.
                                            command4.CommandText = @"insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values ('defaultrradminrole++++++++++++++', 'defaultsetting++++++++++++++++++', 'adminteams++++++++++++++++++++++', 1, 1, 1, 1, 1, 1, 1)";
                                            affect += command4.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine(string.Format("-- {0} while affecting restricted admin default rights(3)", ex));
                                        }
                                        try
                                        {
                                            // Full rights on 'adminqueues…' for the restricted
                                            // admin role.
                                            command4.CommandText = @"insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values ('defaultrradminrole++++++++++++++', 'defaultsetting++++++++++++++++++', 'adminqueues+++++++++++++++++++++', 1, 1, 1, 1, 1, 1, 1)";
                                            affect += command4.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine(string.Format("-- {0} while affecting restricted admin default rights(4)", ex));
                                        }
                                        try
                                        {
                                            // 'admincampaigns…' with list, read and PowerUser
                                            // only, matching the data management row.
                                            command4.CommandText = @"insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values ('defaultrradminrole++++++++++++++', 'defaultsetting++++++++++++++++++', 'admincampaigns++++++++++++++++++', 1, 1, null, null, null, 1, null)";
                                            affect += command4.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine(string.Format("-- {0} while affecting restricted admin default rights(5)", ex));
                                        }

                                        // Prints the number of the five inserts that succeeded; a
                                        // failed insert adds nothing.
                                        Console.WriteLine(string.Format("-- {0} restricted admin default rights affected", affect));

                                    }
                                    finally
                                    {
                                        if (command4 != null)
                                            command4.Dispose();
                                    }

                                }


                                // Opened only now, after all fixed role chains have finished on
                                // the first connection.
                                connection2.Open();
                                using (var command = connection2.CreateCommand())
                                {
                                    // Returns each restriction row of active agents with
                                    // SupervisionLevel above zero, with the agent's Account added.
                                    // An agent is skipped if they already belong to a role that
                                    // has any 'supervisor…' right row. Sorting by UserId then
                                    // precedence groups each user's rows together and puts them in
                                    // ascending precedence order, which the loop relies on.
                                    command.CommandText = @"select a.Account as account, vw.* 
                                                    from viewrestrictions vw 
                                                    inner join agents a on a.Id = vw.UserId 
                                                    where UserId in (select ID from Agents where Active = 1 and SupervisionLevel > 0) 
                                                    and UserId not in (
                                                    select AgentId from RoleMembers rm inner join ObjectsSecurity os on os.RoleId = rm.RoleId and os.RightId = 'supervisor++++++++++++++++++++++'
                                                    )
                                                    order by UserId, precedence";
                                    // The reader stays open on connection2 for the whole loop
                                    // while the inserts run on the first connection.
                                    var reader = command.ExecuteReader();
                                    // roleId holds the generated role of the user being processed;
                                    // userId is the user whose rows are being read; deprecedenced
                                    // tells whether that user's remaining rows must be skipped.
                                    string roleId = null;
                                    string userId = null;
                                    bool deprecedenced = false;

                                    while (reader.Read())
                                    {
                                        // UserId is read as a string and compared by value with
                                        // the previous row's user.
                                        var newUserId = reader.GetString(reader.GetOrdinal("UserId"));
                                        // True on the first row of each user. Since rows come
                                        // grouped by UserId, each user enters this branch once and
                                        // gets exactly one generated role per run.
                                        if (userId != newUserId)
                                        {
                                            userId = newUserId;
                                            // Cleared so the previous user's skip state does not
                                            // hide the new user's rows.
                                            deprecedenced = false;
                                            var agentAccount = reader.GetString(reader.GetOrdinal("Account"));
                                            // Format "N" gives 32 hex digits with no hyphens, so
                                            // every restricted user gets a distinct role id.
                                            roleId = Guid.NewGuid().ToString("N");
                                            // This command runs on the first connection, because
                                            // connection2 is busy with the open reader.
                                            var command2 = connection.CreateCommand();
                                            try
                                            {
                                                // The new role starts with NotAllowedMeansDenied =
                                                // 0. A type 0 row that is allowed can later switch
                                                // it to 1 through the update below.
                                                command2.CommandText = "insert into Roles (Id, Description, NotAllowedMeansDenied) values (@roleId, @description, 0)";
                                                command2.Parameters.AddWithValue("@roleId", roleId);
                                                // Example: for an agent whose Account is "jdoe", the
                                                // description written is "Restricted supervisor
                                                // jdoe".
                                                command2.Parameters.AddWithValue("@description", string.Format("Restricted supervisor {0}", agentAccount));
                                                var affect = command2.ExecuteNonQuery();
                                                Console.WriteLine(string.Format("-- {0} restricted supervisor role created", affect));
                                            }
                                            catch (Exception ex)
                                            {
                                                Console.WriteLine(string.Format("-- {0} while creating the restricted supervisor role", ex));
                                            }

                                            try
                                            {
                                                // Clearing sits inside the second try, so it runs
                                                // even when the role insert threw. Without it, a
                                                // second @roleId would be added to the same command.
                                                command2.Parameters.Clear();
                                                command2.CommandText = "insert into RoleMembers (AgentId, RoleId) values (@agentId, @roleId)";
                                                command2.Parameters.AddWithValue("@agentId", userId);
                                                command2.Parameters.AddWithValue("@roleId", roleId);
                                                var affect = command2.ExecuteNonQuery();
                                                // If the role insert above failed, this membership
                                                // still points at the generated id; any error is
                                                // logged by the catch below.
                                                Console.WriteLine(string.Format("-- {0} users assigned to supervisor role", affect));
                                            }
                                            catch (Exception ex)
                                            {
                                                Console.WriteLine(string.Format("-- {0} while assigning supervisor role", ex));

                                            }
                                            finally
                                            {
                                                // This finally belongs to the second try but
                                                // disposes the command used by both inserts.
                                                if (command2 != null)
                                                    command2.Dispose();
                                            }

                                        }

                                        // Once a type 0 row has been handled for a user, all of
                                        // that user's later rows in precedence order are passed
                                        // over.
                                        if (deprecedenced)
                                        {
                                            continue;
                                        }
                                        // userId already equals newUserId here, both on a user's
                                        // first row and on their later rows.
                                        userId = newUserId;
                                        string domainId;
                                        // TargetId is read under its own try because GetString
                                        // throws on a NULL column. The catch turns that case into
                                        // a null domainId.
                                        try
                                        {
                                            domainId = reader.GetString(reader.GetOrdinal("TargetId"));
                                        }
                                        catch
                                        {
                                            domainId = null;
                                        }
                                        // Allowed and TargetType are read without a null guard. A
                                        // NULL in either throws out of the loop to the outer
                                        // catch, which ends this application's pass.
                                        bool allowed = reader.GetBoolean(reader.GetOrdinal("Allowed"));
                                        int targetType = reader.GetInt32(reader.GetOrdinal("TargetType"));
                                        // Type 0 rows end the user's processing in either branch.
                                        // Rows of any type with a lower precedence value were
                                        // already handled above.
                                        if (targetType == 0)
                                        {
                                            // A denied type 0 row gives the role a full
                                            // 'supervisor…' right, with all seven columns at 1, on
                                            // 'defaultsetting…'.
                                            if (!allowed)
                                            {
                                                // Uses the first connection because the reader still
                                                // holds connection2.
                                                var command2 = connection.CreateCommand();
                                                try
                                                {
                                                    command2.CommandText = @"insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values (@roleId, 'defaultsetting++++++++++++++++++', 'supervisor++++++++++++++++++++++', 1, 1, 1, 1, 1, 1, 1)";
                                                    command2.Parameters.AddWithValue("@roleId", roleId);
                                                    var affect = command2.ExecuteNonQuery();
                                                    Console.WriteLine(string.Format("-- {0} supervision restriction removed", affect));
                                                }
                                                catch (Exception ex)
                                                {
                                                    Console.WriteLine(string.Format("-- {0} while removing supervision restriction", ex));
                                                }
                                                finally
                                                {
                                                    if (command2 != null)
                                                        command2.Dispose();
                                                }
                                            }
                                            else
                                            {//update restricted supervisor role
                                                // An allowed type 0 row writes no rights row and
                                                // only sets NotAllowedMeansDenied = 1 on the user's
                                                // generated role.
                                                var command2 = connection.CreateCommand();

                                                try
                                                {
                                                    command2.CommandText = "Update Roles set NotAllowedMeansDenied = 1 where Id = @roleId";
                                                    command2.Parameters.AddWithValue("@roleId", roleId);
                                                    var affect = command2.ExecuteNonQuery();
                                                    Console.WriteLine(string.Format("-- {0} restricted supervisor role updated", affect));

                                                }
                                                catch (Exception ex)
                                                {
                                                    Console.WriteLine(string.Format("-- {0} while updating the restricted supervisor role", ex));

                                                }
                                                finally
                                                {
                                                    if (command2 != null)
                                                        command2.Dispose();
                                                }
                                            }
                                            // Set after either branch, so every later row of this
                                            // user is skipped by the check above.
                                            deprecedenced = true;

                                        }
                                        else if (targetType == 9)
                                        {
                                            // Type 9 rows write a 'supervisorown…' row on
                                            // 'defaultsetting…' instead of a per-target row, and
                                            // they do not stop processing of the user's later
                                            // rows.
                                            var command2 = connection.CreateCommand();
                                            try
                                            {
                                                // Only the integer 1 or 0 is formatted into the SQL
                                                // text. Example: with Allowed false, all seven
                                                // permission values become 0.
                                                command2.CommandText = string.Format(@"insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values (@roleId, 'defaultsetting++++++++++++++++++', 'supervisorown+++++++++++++++++++', {0}, {0}, {0}, {0}, {0}, {0}, {0})", allowed ? 1 : 0);
                                                command2.Parameters.AddWithValue("@roleId", roleId);
                                                var affect = command2.ExecuteNonQuery();
                                                Console.WriteLine(string.Format("-- {0} supervision restriction created", affect));
                                            }
                                            catch (Exception ex)
                                            {
                                                Console.WriteLine(string.Format("-- {0} while creating supervision restriction", ex));
                                            }
                                            finally
                                            {
                                                if (command2 != null)
                                                    command2.Dispose();
                                            }
                                        }
                                        else
                                        {
                                            // Every other type writes a 'supervisor…' right on the
                                            // row's TargetId, all allowed or all denied. Example:
                                            // rows in precedence order of type 9 allowed, type 3
                                            // denied on target D, and type 0 allowed produce a
                                            // 'supervisorown…' row with 1s, a 'supervisor…' row on
                                            // D with 0s, and then the role update.
                                            var command2 = connection.CreateCommand();
                                            try
                                            {
                                                command2.CommandText = string.Format(@"insert into ObjectsSecurity (RoleId, SecuredAdminObjectId, RightId, ListAllowed, ReadAllowed, WriteAllowed, CreateAllowed, DeleteAllowed, PowerUser, FullControl) values (@roleId, @domainId, 'supervisor++++++++++++++++++++++', {0}, {0}, {0}, {0}, {0}, {0}, {0})", allowed ? 1 : 0);
                                                command2.Parameters.AddWithValue("@roleId", roleId);
                                                // A null parameter value is not sent as SQL NULL, so
                                                // a missing TargetId is passed as an empty string
                                                // instead.
                                                command2.Parameters.AddWithValue("@domainId", domainId ?? string.Empty);
                                                var affect = command2.ExecuteNonQuery();
                                                Console.WriteLine(string.Format("-- {0} supervision restriction created", affect));
                                            }
                                            catch (Exception ex)
                                            {
                                                Console.WriteLine(string.Format("-- {0} while creating supervision restriction", ex));
                                            }
                                            finally
                                            {
                                                if (command2 != null)
                                                    command2.Dispose();
                                            }
                                        }
                                    }
                                }
                                // The read connection is closed once the loop ends. Its own try
                                // keeps a failing Close from skipping the default supervisor step
                                // below.
                                if (connection2 != null)
                                {
                                    try
                                    {
                                        connection2.Close();
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(ex.ToString());
                                    }
                                }
                                {//insert default supervisor role membership for those missing
                                    // Runs on the first connection after the restriction pass.
                                    var command3 = connection.CreateCommand();

                                    try
                                    {
                                        // Covers supervising active agents with no
                                        // ViewRestrictions rows at all, the agents the restriction
                                        // pass never sees. Those with restrictions got a generated
                                        // role above instead, and NOT IN keeps existing members
                                        // from being added twice.
                                        command3.CommandText = "insert into RoleMembers (AgentId, RoleId) select Id, 'defaultsuprole++++++++++++++++++' from agents where supervisionlevel > 0 and Active = 1 and id not in ( select userid from ViewRestrictions) and id not in (select agentId from RoleMembers where RoleId = 'defaultsuprole++++++++++++++++++' )";
                                        int affect = command3.ExecuteNonQuery();
                                        Console.WriteLine(string.Format("-- {0} users assigned to default supervisor role", affect));
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("-- {0} while assigning default supervisor role", ex));

                                    }
                                    finally
                                    {
                                        if (command3 != null)
                                            command3.Dispose();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Reached when Open fails or a statement outside the per-block
                                // catches throws. The rest of the steps are skipped for this
                                // application only.
                                Console.WriteLine(ex.ToString());
                            }
                            finally
                            {
                                // Runs after success or failure. The nested try keeps a failing
                                // Close from escaping the loop, so the remaining domains and
                                // applications are still processed.
                                if (connection != null)
                                {
                                    try
                                    {
                                        connection.Close();
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(ex.ToString());
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }
    }
}
