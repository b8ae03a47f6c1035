using System;
using System.Data.SqlClient;
using Tests.Common;
using ZalriRex.Admin;
using ZalriRex.Data;

namespace Statistics.Tests
{
    /// <summary>
    /// An admin database of its own, made by AdminAccess as the server makes it, holding what the
    /// state machines count under: a team, a queue, a campaign (inactive, so that AdminAccess creates
    /// no campaign database), an inbound activity of the campaign on the queue, and an agent.
    /// </summary>
    public sealed class AdminData
    {
        public readonly string Database;
        public readonly string TeamId = NewId(), QueueId = NewId(), CampaignId = NewId(), ActivityId = NewId(), AgentId = NewId();

        public AdminData(string prefix)
        {
            SqlServerStandIn.EnsureStarted();
            Database = prefix + QueueId.Substring(0, 8);
            AdminAccess admin = new AdminAccess(new DBConnectionProperties(SqlServerStandIn.ConnectionString(Database)));
            admin.Start(true, true);
            admin.Stop();
            using (SqlConnection connection = new SqlConnection(SqlServerStandIn.ConnectionString(Database)))
            {
                connection.Open();
                Run(connection, "INSERT INTO Teams (Id, Description, Cost, AutoReadyDelay, WrapupTime, PostWrapupOptionsValue, AddressBookOptionsValue, State) VALUES (@p0, 'Team', 0, 0, 0, 0, 0, 1)", TeamId);
                Run(connection, "INSERT INTO Queues (Id, Description, Active, MediaType, HighPriority, PickupAllowed, OverflowActionType, OverflowCondition, OverflowConditionParam, MaxAllowedEWT, EWTDefaultServiceTime, EWTHistoryDuration, EWTHistoryLength, State) VALUES (@p0, 'Queue', 1, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1)", QueueId);
                Run(connection, "INSERT INTO Campaigns (Id, Active, Description, State) VALUES (@p0, 0, 'Campaign', 1)", CampaignId);
                Run(connection, "INSERT INTO Activities (Id, CampaignId, Active, Description, MediaType, QueueId, AutoReadyDelay, WrapupTime, PostWrapupOptionsValue, QualificationRequired, DisableManualQualification, RecordingPlaybackLevel, ListenAllowed, ScreenRecordingValue, AutomaticTranscriptionBehaviorValue, KeepRecording, Lines, TimeOffset, AddressBookOptionsValue, IsCallbackNumberReadOnly, State) VALUES (@p0, @p1, 1, 'Inbound', 1, @p2, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1)", ActivityId, CampaignId, QueueId);
                Run(connection, "INSERT INTO InboundActivities (Id, Reject, Ring, TransmitEWT, TransmitPosition, WaitMusicLength, SlaTime, SlaMode, State) VALUES (@p0, 0, 0, 0, 0, 0, 20, 1, 1)", ActivityId);
                Run(connection, "INSERT INTO Agents (Id, Account, Active, Expert, AdministrationLevel, SupervisionLevel, ReportingLevel, RecordingPlaybackLevel, CustomerVisibilityLevel, AutoReadyDelay, WrapupTime, PostWrapupOptionsValue, AddressBookOptionsValue, State) VALUES (@p0, 'agent', 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1)", AgentId);
            }
        }

        /// <summary>The admin configuration of the database, started.</summary>
        public AdminAccess Open()
        {
            AdminAccess admin = new AdminAccess(new DBConnectionProperties(SqlServerStandIn.ConnectionString(Database)));
            admin.Start(true, false);
            return admin;
        }

        static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        static void Run(SqlConnection connection, string sql, params object[] values)
        {
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                command.ExecuteNonQuery();
            }
        }
    }
}
