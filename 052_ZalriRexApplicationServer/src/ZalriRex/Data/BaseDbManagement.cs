/*
 * Sets up SQL Server security for a newly created database from a list of credentials that Init
 * stores and DatabaseCreated later reads. For each credential chosen by its roles and the database
 * purpose, it may create a Windows account, a server login, a database user, role memberships and
 * a default database, in that order. Each step is governed by its own AutoCreate flag. Each step
 * runs in its own try/catch that writes the exception to Trace and moves on, so one failing step
 * does not stop the later steps or the other credentials. Init must run before DatabaseCreated, or
 * no credential is processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using ZalriRex.ApplicationServer;

namespace ZalriRex.Data
{
    public class BaseDbManagement : MarshalByRefObject, IDbManagementAddon
    {
        /// <summary>
        /// Stays null until Init assigns it; while it is null DatabaseCreated does nothing.
        /// </summary>
        protected IEnumerable<UserCredential> UserCredentials
        {
            get;
            set;
        }

        public virtual void Init(string domain, IEnumerable<UserCredential> userCredentials)
        {
            UserCredentials = userCredentials;
        }

        /// <summary>
        /// All commands run on the given connection, which must already be open; CREATE USER,
        /// sp_addrolemember and the default-database step act on the database the connection is
        /// currently using.
        /// </summary>
        public virtual void DatabaseCreated(SqlConnection connection, DatabasePurpose purpose)
        {
            if (UserCredentials != null)
            {
                foreach(UserCredential credential in UserCredentials)
                {
                    // Selection rule: DboRole or Admin is processed for every purpose, while
                    // CRRole alone is processed only outside CRLog and CRStatistics. For example,
                    // a CRRole-only credential is skipped for a CRLog database but handled for
                    // CRQueue.
                    bool processUser = false;
                    if (credential.Roles.HasFlag(DbRole.DboRole) || credential.Roles.HasFlag(DbRole.Admin))
                    {
                        processUser = true;
                    }
                    else if (credential.Roles.HasFlag(DbRole.CRRole) && purpose != DatabasePurpose.CRLog && purpose != DatabasePurpose.CRStatistics)
                    {
                        processUser = true;
                    }

                    if (processUser)
                    {
                        if (credential.IsWindowsUser)
                        {
                            // The Windows account is created only when it does not exist yet and
                            // user auto-creation was requested.
                            if (!credential.IsExistingWindowsUser && credential.AutoCreate.HasFlag(AutoCreateLevel.AutoCreateUser))
                            {
                                credential.CreateWindowUser();
                            }

                            // The login is made only when the account already existed or user
                            // creation was not requested, and AutoCreateLogin is set. The else
                            // branch only writes a trace message, and it is also taken when
                            // AutoCreateLogin is simply not set.
                            if ((credential.IsExistingWindowsUser || !credential.AutoCreate.HasFlag(AutoCreateLevel.AutoCreateUser)) && credential.AutoCreate.HasFlag(AutoCreateLevel.AutoCreateLogin))
                            {
                                try
                                {
                                    using (SqlCommand command = connection.CreateCommand())
                                    {
                                        command.CommandText = "select name from sys.server_principals where type = 'U' and name=@user";
                                        command.Parameters.AddWithValue("@user", string.Format("{0}\\{1}", credential.Domain, credential.User));
                                        object value = command.ExecuteScalar();
                                        // ExecuteScalar returns null when no row matches, so the
                                        // login is created only if it is not already there.
                                        if (value == null || value == DBNull.Value)
                                        {
                                            // CREATE LOGIN cannot take its name as a parameter, so
                                            // the statement is built as dynamic SQL. quotename
                                            // wraps the name in brackets so the backslash stays
                                            // part of one identifier. The same command is reused,
                                            // so @user is still bound.
                                            command.CommandText = "declare @cmd nvarchar(max);set @cmd ='CREATE LOGIN ' + quotename(@user) + ' FROM WINDOWS'; EXEC(@cmd)";
                                            command.ExecuteNonQuery();
                                        }
                                    }
                                }
                                catch (Exception rEx)
                                {
                                    Trace.WriteLine(rEx.ToString(), "BaseDbManagementAddon");
                                }
                            }
                            else
                            {
                                Trace.WriteLine(string.Format("Aborting user creation {0} because current context does not have right to create a new user", credential.User), "BaseDbManagement");
                            }
                        }
                        else
                        {
                            // A SQL login has no Windows account behind it, so only the
                            // AutoCreateLogin flag decides whether it is created.
                            if (credential.AutoCreate.HasFlag(AutoCreateLevel.AutoCreateLogin))
                            {
                                // need to create a SQL user at the server first
                                try
                                {
                                    using (SqlCommand command = connection.CreateCommand())
                                    {
                                        // Type 'S' selects SQL logins, which are named by the bare
                                        // user name with no domain prefix.
                                        command.CommandText = "select name from sys.server_principals where type = 'S' and name=@user";
                                        command.Parameters.AddWithValue("@user", string.Format("{0}", credential.User));
                                        object value = command.ExecuteScalar();
                                        if (value == null || value == DBNull.Value)
                                        {
                                            // quotename with a single quote doubles any quote
                                            // inside the password. The dynamic text is
                                            // nvarchar(max), so it keeps every character of
                                            // the name and password.
                                            command.CommandText = "declare @cmd nvarchar(max);set @cmd ='CREATE LOGIN ' + quotename(@user) + ' WITH PASSWORD=N' + quotename(@pwd, '''') + ', CHECK_EXPIRATION=OFF, CHECK_POLICY=OFF'; EXEC(@cmd)";
                                            // @pwd is added only after the lookup query, because
                                            // only the CREATE LOGIN statement uses it.
                                            command.Parameters.AddWithValue("@pwd", string.Format("{0}", credential.Password));
                                            command.ExecuteNonQuery();
                                        }
                                    }
                                }
                                catch (Exception rEx)
                                {
                                    Trace.WriteLine(rEx.ToString(), "BaseDbManagementAddon");
                                }
                            }
                        }

                        // No existence check is made here. If the user is already present, the
                        // resulting error is traced and the role step below still runs.
                        if (credential.AutoCreate.HasFlag(AutoCreateLevel.AutoCreateDbUser))
                        {
                            // now need to create database user
                            try
                            {
                                using (SqlCommand command = connection.CreateCommand())
                                {   
                                    // The database user gets the same name as its login, so one
                                    // @user value fills both quotename calls.
                                    command.CommandText = "declare @cmd nvarchar(max);set @cmd ='CREATE USER ' + quotename(@user) + ' FOR LOGIN ' + quotename(@user); EXEC(@cmd)";
                                    if (credential.IsWindowsUser)
                                    {
                                        command.Parameters.AddWithValue("@user", string.Format("{0}\\{1}", credential.Domain, credential.User));
                                    }
                                    else
                                    {
                                        command.Parameters.AddWithValue("@user", string.Format("{0}", credential.User));
                                    }
                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (Exception rEx)
                            {
                                Trace.WriteLine(rEx.ToString(), "BaseDbManagementAddon");
                            }
                        }

                        if (credential.AutoCreate.HasFlag(AutoCreateLevel.AutoCreateDbRoleMember))
                        {
                            // now apply the database roles
                            try
                            {
                                using (SqlCommand command = connection.CreateCommand())
                                {
                                    // As the first statement of a batch, the procedure name runs
                                    // without EXEC. The two parameters are created once and only
                                    // their values change on each pass.
                                    command.CommandText = "sp_addrolemember @role, @user";
                                    command.Parameters.Add(command.CreateParameter());
                                    command.Parameters[0].ParameterName = "@role";
                                    command.Parameters[0].DbType = DbType.String;
                                    command.Parameters.Add(command.CreateParameter());
                                    command.Parameters[1].ParameterName = "@user";
                                    command.Parameters[1].DbType = DbType.String;

                                    // The try wraps the whole loop, so a failure on one role skips
                                    // every role after it. Each role is sent as its enum name,
                                    // e.g. DbRole.Admin becomes "Admin".
                                    foreach (DbRole role in credential.Roles.ToEnumerable())
                                    {                                  
                                        command.Parameters[0].Value = role.ToString();
                                        command.Parameters[1].Value = credential.IsWindowsUser ? string.Format("{0}\\{1}", credential.Domain, credential.User) : credential.User.ToString();
                                        command.ExecuteNonQuery();
                                    }

                                }
                            }
                            catch (Exception rEx)
                            {
                                Trace.WriteLine(rEx.ToString(), "BaseDbManagementAddon");
                            }
                        }
                        // Only two cases get a default database. The first is a CRQueue database
                        // when Roles equals exactly CRRole, so CRRole combined with any other flag
                        // does not qualify. The second is a CRData database when the Admin flag is
                        // present.
                        if (credential.AutoCreate.HasFlag(AutoCreateLevel.DefaultDb))
                        {
                            if ((purpose == DatabasePurpose.CRQueue && credential.Roles == DbRole.CRRole) || (purpose == DatabasePurpose.CRData && credential.Roles.HasFlag(DbRole.Admin)))
                            {
                                // Windows users whose account did not exist are skipped unless
                                // login creation was requested.
                                if (!credential.IsWindowsUser || credential.IsExistingWindowsUser || credential.AutoCreate.HasFlag(AutoCreateLevel.AutoCreateLogin))
                                {
                                    try
                                    {
                                        using (SqlCommand command = connection.CreateCommand())
                                        {
                                            command.CommandText = "declare @cmd nvarchar(max);set @cmd ='ALTER LOGIN ' + quotename(@user) + ' WITH DEFAULT_DATABASE=' + quotename(@db); EXEC(@cmd)";
                                            // connection.Database is the database the connection
                                            // is on, so the login's default becomes the newly
                                            // created database.
                                            command.Parameters.AddWithValue("@db", string.Format("{0}", connection.Database));
                                            if (!credential.IsWindowsUser)
                                            {
                                                command.Parameters.AddWithValue("@user", string.Format("{0}", credential.User));
                                            }
                                            else
                                            {
                                                command.Parameters.AddWithValue("@user", string.Format("{0}\\{1}", credential.Domain, credential.User));
                                            }
                                            command.ExecuteNonQuery();
                                        }
                                    }
                                    catch (Exception rEx)
                                    {
                                        Trace.WriteLine(rEx.ToString(), "BaseDbManagementAddon");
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
