using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Belnolia.Agenda;
using Belnolia.Applications.AgentExtensions;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Data;
using ZalriRex.Dispatcher;

namespace A
{
    /// <summary>
    /// The agenda server is one class in three renderings: CK (CK*.cs, obfuscated names), the
    /// request routing of CK.RequestRouting.cs and the pages of CK.FieldsAndPages.cs. The fields
    /// are those CK.FieldsAndPages.cs declares; the other renderings reach them under their own
    /// names here, as they reach HandleRequest as AppointmentsMemberPage.
    /// </summary>
    partial class CK
    {
        /// <summary>The AdminAccess of the settings, else the domain's.</summary>
        private AdminAccess _admin
        {
            get { return adminAccess ?? Domain["AdminAccess"] as AdminAccess; }
            set { adminAccess = value; }
        }
        private AdminAccess _access { get { return _admin; } }
        private DBConnectionProperties _agendaDb { get { return connectionProperties; } }
        private DBConnectionProperties config { get { return connectionProperties; } }
        private DispatcherClient _dispatcher { get { return dispatcherClient; } }
        private HttpDomainSettings _applicationSettings { get { return domainSettings; } }
        private Dictionary<string, IAgendaLink> _agendaLinks { get { return agendaLinks; } }
        private Dictionary<string, List<IInfoTarget>> _infoTargets { get { return infoTargets; } }
        private static char[] splitterAmp { get { return parameterSeparators; } }
        private static char[] splitterEqual { get { return valueSeparators; } }

        // The pages and handlers under the names the routing of the renderings calls them by.
        private void AppointmentsMemberPage(IHttpRequest request, bool showIndex, AppointmentsMember member, SortedDictionary<string, string> parameters) { HandleRequest(request, showIndex, member, parameters); }

        /// <summary>A member's description (title) and mailbox (text), JavaScript-escaped when asked.</summary>
        private string MemberDescription(string memberId, bool escape)
        {
            AppointmentsMember member = _admin.GetAppointmentsMember(memberId);
            string text = member == null ? memberId : member.Description;
            return escape ? Microsoft.JScript.GlobalObject.escape(text) : text;
        }
        private string MemberMailbox(string memberId, bool escape)
        {
            AppointmentsMember member = _admin.GetAppointmentsMember(memberId);
            string text = member == null ? memberId : member.MailboxId;
            return escape ? Microsoft.JScript.GlobalObject.escape(text) : text;
        }
        private string MemberDescription(string memberId) { return MemberDescription(memberId, false); }
        private string MemberMailbox(string memberId) { return MemberMailbox(memberId, false); }

        /// <summary>The answer of a request action (StoreRequestedAppointment, DeleteRequestedAppointments) that succeeded: the appointments it was about.</summary>
        private string JoinedAppointmentIds()
        {
            return string.Join(listSeparator.ToString(), agendaManagerInfo.System.AppointmentIds);
        }

        /// <summary>
        /// The domain's dispatcher and agent session manager, under the names the other applications
        /// of the domain share them: CK's dispatcher client gets the dispatcher, and the agenda's
        /// agent functions register with ClientApp (IAgentExtensionRegistrar).
        /// </summary>
        private void JoinDomain()
        {
            if (dispatcherClient != null && dispatcherClient.Dispatcher == null)
                dispatcherClient.Dispatcher = Domain["Dispatcher"] as IDispatcher;
            IAgentExtensionRegistrar registrar = Domain["AgentSessionManager"] as IAgentExtensionRegistrar;
            if (registrar == null)
            {
                Monitoring.Log("No agent session manager: the agenda's agent functions are not registered", "Agenda");
                return;
            }
            foreach (IExtensionFunction function in new IExtensionFunction[] { new GetAppointmentsFunction(this), new ListTimeSlotFunction(this), new GetMemberAppointmentsFunction(this), new BookAppointmentFunction(this), new CancelAppointmentFunction(this), new GetAppointmentFunction(this), new FindAppointmentsMembersFunction(this) })
            {
                if (!registrar.IsExtensionFunctionRegistered(function))
                    registrar.RegisterExtensionFunction(function);
            }
        }

        /// <summary>
        /// The agenda database of every appointments context (the agenda connection for the
        /// context): its tables Belnolia.Usec (one row a member of the context, with its area) and
        /// Belnolia.Appointments, the view AppointmentsMembers (the appointments by member, as
        /// GetMemberAppointments reads them), then the monitoring add-ons of the contexts.
        /// </summary>
        private void CheckAgendaDatabases()
        {
            foreach (AppointmentsContext context in _admin.AppointmentsContexts)
            {
                try
                {
                    using (SqlConnection connection = connectionProperties.CreateConnectionNoInitialCatalog(context.Id))
                    {
                        connection.Open();
                        string database = connectionProperties.GetInitialCatalog(context.Id);
                        SqlCommand command = new SqlCommand(string.Format("if db_id(@db) is null create database [{0}]", database.Replace("]", "]]")), connection);
                        command.Parameters.AddWithValue("@db", database);
                        command.ExecuteNonQuery();
                        connection.ChangeDatabase(database);
                        new SqlCommand(AgendaSchema, connection).ExecuteNonQuery();
                        command = new SqlCommand("DELETE FROM Belnolia.Usec WHERE AppointmentsContextId = @Context", connection);
                        command.Parameters.AddWithValue("@Context", context.Id);
                        command.ExecuteNonQuery();
                        foreach (AppointmentsMember member in context.Members)
                        {
                            command = new SqlCommand("INSERT INTO Belnolia.Usec (IdObj, Id, AppointmentsContextId, AppointmentsAreaId) VALUES (@Id, @Id, @Context, @Area)", connection);
                            command.Parameters.AddWithValue("@Id", member.Id);
                            command.Parameters.AddWithValue("@Context", context.Id);
                            AppointmentsArea area = context.Areas.Find(a => a.Members.Contains(member));
                            command.Parameters.AddWithValue("@Area", area == null ? (object)DBNull.Value : area.Id);
                            command.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Monitoring.Log(ex, "Agenda");
                }
            }
            try { CheckMonitoringAddons(); }
            catch (Exception ex) { Monitoring.Log(ex, "Agenda"); }
        }

        private const string AgendaSchema =
            "if not exists (select * from sys.schemas where name = 'Belnolia') exec('create schema Belnolia');" +
            "if object_id('Belnolia.Usec') is null create table Belnolia.Usec (IdObj char(32) not null primary key, Id char(32) not null, AppointmentsContextId char(32) null, AppointmentsAreaId char(32) null);" +
            "if object_id('Belnolia.Appointments') is null create table Belnolia.Appointments (Id char(32) not null primary key, UsersecId char(32) not null, AppointmentsContextId char(32) null, " +
            "AppointmentsAreaId char(32) null, AcdactivitiesId char(32) null, AcdcampaignactivitiesId char(32) null, Description nvarchar(255) null, FromTime datetime not null, ToTime datetime not null, " +
            "DisabledContactId char(32) null, Label nvarchar(255) null, ResourceId char(32) null, HasExported bit not null default 0, Subject nvarchar(255) null, Source int null);" +
            "if object_id('AppointmentsMembers') is null exec('create view AppointmentsMembers as select UsersecId as UserName, FromTime as Start, ToTime as [End], " +
            "isnull(Label, '''') as ExternalKey, isnull(Description, '''') as ExternalRef from Belnolia.Appointments');";

        internal string ListTimeSlot(AppointmentsContext context, DateTime from, string contactdescr, bool overlapping)
        {
            return GetWeekSchedule(context, from, null, false);
        }

        internal string ListAppointments(string activityId, DateTime start, int duration, string externalKey, string contactDescription)
        {
            IActivity activity = _admin.GetActivity(activityId);
            Campaign campaign = activity == null ? null : _admin.GetCampaign(activity.CampaignId);
            if (campaign == null || campaign.AppointmentsContextValue == null) return "";
            return ListAppointments(campaign, activity, null, campaign.AppointmentsContextValue, start, duration, externalKey, contactDescription);
        }

        /// <summary>
        /// The appointments of the context (of the campaign, when given) that overlap start to
        /// start + duration minutes, a line each: id;from;to (ms since 1970, UTC);member;label.
        /// </summary>
        internal string ListAppointments(Campaign campaign, IActivity activity, string queueId, AppointmentsContext context, DateTime start, int duration, string externalKey, string contactDescription)
        {
            StringBuilder result = new StringBuilder();
            DateTime epochUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            using (SqlConnection connection = connectionProperties.CreateConnectionNoInitialCatalog(context.Id))
            {
                connection.Open();
                connection.ChangeDatabase(connectionProperties.GetInitialCatalog(context.Id));
                SqlCommand command = new SqlCommand("SELECT Id, UsersecId, FromTime, ToTime, Label FROM Belnolia.Appointments WHERE AppointmentsContextId = @Context AND FromTime < @To AND ToTime > @From" +
                    (campaign == null ? "" : " AND AcdactivitiesId = @Campaign") + " ORDER BY FromTime", connection);
                command.Parameters.AddWithValue("@Context", context.Id);
                command.Parameters.AddWithValue("@From", start);
                command.Parameters.AddWithValue("@To", start.AddMinutes(duration));
                if (campaign != null) command.Parameters.AddWithValue("@Campaign", campaign.Id);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Append(reader["Id"].ToString().Trim()).Append(';')
                            .Append((((DateTime)reader["FromTime"]).ToUniversalTime() - epochUtc).Ticks / TimeSpan.TicksPerMillisecond).Append(';')
                            .Append((((DateTime)reader["ToTime"]).ToUniversalTime() - epochUtc).Ticks / TimeSpan.TicksPerMillisecond).Append(';')
                            .Append(reader["UsersecId"].ToString().Trim()).Append(';')
                            .Append(Microsoft.JScript.GlobalObject.escape(reader["Label"] as string ?? "")).AppendLine();
                    }
                }
            }
            return result.ToString();
        }
    }
}
