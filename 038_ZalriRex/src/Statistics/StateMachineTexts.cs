using System.Resources;

namespace ZalriRex.Statistics
{
    /// <summary>
    /// The log texts the agent handlers of the state machine read (Strings.X). The class is not in the
    /// tree; the texts are written from their names and arguments.
    /// </summary>
    internal static class Strings
    {
        internal const string Agent_0_Login = "Agent {0} login";
        internal const string New_Agent_0_added_to_real_time_report = "New agent {0} added to the real time report";
        internal const string Agent_0__in_state__1_got_double_login_LastLoginTimeUtc__2__Global_LoginEventDelay___3 = "Agent {0} in state {1} got a double login. LastLoginTimeUtc: {2}, Global_LoginEventDelay: {3}";
        internal const string Agent__0__Likely_got_a_double_login = "Agent {0} likely got a double login";
        internal const string Ignoring_login_event_for_agent__0_because_he_is_in_a_state___1_and_existing_login_information_is_still_valid___2_ = "Ignoring the login event for agent {0}, because the agent is in state {1} and the existing login information is still valid ({2})";
        internal const string Agent_0__is_in_state__1 = "Agent {0} is in state {1}";
        internal const string Contact_with_ID__StringContactId__specified_in_AgentActiveContactId_for_Agent__StringAgentId__does_not_exist = "Contact {0}, the active contact of agent {1}, does not exist";
        internal const string Logging_out__0_History__1 = "Logging out {0}. History: {1}";
        internal const string Log_off_of__0__complete__History__1 = "Log off of {0} complete. History: {1}";
        internal const string StateMachine_EndQueueContact_QueueId_does_not_existQID0CID1 = "EndQueueContact: queue {0} does not exist for contact {1}";
        internal const string PauseAutoReadyDelay = "Auto ready delay";
        internal const string PauseInitialState = "Initial state";
        internal const string PauseForced = "Forced pause";
        internal const string PauseSystemPage = "System page";
        internal const string Unknown = "Unknown";
    }

    /// <summary>
    /// The message numbers of the supervisor's admin listeners; the texts are in 011's MessageList.
    /// </summary>
    internal static class Err
    {
        internal const int Supervision_YouCantStartTheSupervisorBecauseThe = 24600;
    }

    internal static class Inf
    {
        internal const int Supervision_STSetForType = 24700;
        internal const int Supervision_AddQueue = 24701;
        internal const int Supervision_UpdateQueue = 24702;
        internal const int Supervision_DeleteQueue = 24703;
        internal const int Supervision_AddInbound = 24704;
        internal const int Supervision_UpdateInbound = 24705;
        internal const int Supervision_DeleteInbound = 24706;
        internal const int Supervision_AddOutbound = 24707;
        internal const int Supervision_UpdateOutbound = 24708;
        internal const int Supervision_DeleteOutbound = 24709;
    }

    public partial class StateMachineSupervisor
    {
        /// <summary>
        /// The supervisor's messages (StateMachineMessages.resx).
        /// </summary>
        private static readonly ResourceManager RM = new ResourceManager("ZalriRex.Statistics.StateMachineMessages", typeof(StateMachineSupervisor).Assembly);
    }
}

namespace ZalriRex.Properties
{
    /// <summary>
    /// The texts of the base state machine (Properties.Resources.X). The class is not in the tree; the
    /// texts are written from their names and arguments.
    /// </summary>
    internal static class Resources
    {
        internal const string UNKNOWN = "Unknown";
        internal const string END = "End";
        internal const string PROGRESSIVEDIALING = "Progressive dialing for contact {0}";
        internal const string IVRSTARTALREADYEXIST = "StartIVR: contact {0} is already in IVR {1}";
        internal const string EVENTSERVERISSTARTED = "The event server is started";
        internal const string EVENTSERVERISSTOPED = "The event server is stopped";
        internal const string SILENTINVITERECEIVED = "Silent invitation received, not counted";
        internal const string MSGTORECEVIEDWHILENOIVR = "Message to an agent on contact {0}, which is neither in an IVR nor in a queue";
        internal const string SipSITIMEOUT = "Contact {0} timed out in system processing";
        internal const string AverageMethodError = "Contact {0} is still in the list after its timeout disconnect";
        internal const string FakeDataWritten = "Timeout disconnect written for contact {0}";
        internal const string CHECKPOINTINIT = "Saving the state machine";
        internal const string CHECKPOINTNODIR = "The state machine folder could not be created";
        internal const string CHECKPOINTREPLACEFAIL = "The state machine file {0} could not replace the saved one: {1}";
        internal const string CHECKPOINTSAVEFAIL = "The state machine file {0} could not be saved: {1}";
    }
}

namespace ZalriRex.Statistics
{
    /// <summary>
    /// The qualification values the supervisor's production compares a contact's qualification with
    /// (ContactQualification.Action and SystemMapping): a contact is completed when its qualification
    /// ends the contact (no retry) and maps to a positive result.
    /// </summary>
    internal static class ContactActionEnum
    {
        internal const int Handled = (int)QualificationAction.DoNotRetry;
    }

    internal static class ContactClass
    {
        /// <summary>The system mapping of a qualification with a positive result.</summary>
        internal const int Success = 1;
    }
}
