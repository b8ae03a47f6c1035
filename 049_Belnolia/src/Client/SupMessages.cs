/*
 * Declares client codes for agent states, user roles, information kinds and qualification actions.
 * A second namespace block adds supervision notification kinds to the applications namespace.
 */
using ZalriRex;
using System;

namespace Belnolia.Client
{
    /// <summary>
    /// Values are implicit, so Undefined is 0 and each later state is one higher.
    /// </summary>
    public enum AgentsStateCode
    {
        Undefined,
        Off,
        Login,
        Pause,
        Waiting,
        OnLine,
        WrapUp,
        Logout,
        Supervision,
        Preview,
    }

    /// <summary>
    /// Roles are bit flags, so one user can hold several. Agent plus Supervisor is 3, and Unknown
    /// shares None's zero.
    /// </summary>
    [Flags]
    public enum ClientRoles
    {
        None = 0,
        Unknown = None,
        Agent = 1,
        Supervisor = 2,
        Administrator = 4,
        SysAdmin = 8,
        ReportViewer = 16,
        WallDisplay = 32,
        QualityController = 64,
    }

    public enum InfoCodes
    {
        SystemStatus,
        Qualifications,
        PredefinedTexts,
        Attachments,
        AgentsInfo,
        ContactProperty,
        AgentSubState,
        AgentProperty,
        SupervisionData,
        ContextData,
        CallbacksAgenda,
        AddressBook,
        AppendToABHistory,
        LoadABHistory,
        SaveABHistory,
        WaitingContacts,
        PickupQueues,
        RecordingPlayback,
        RecordingSave,
        SoftphoneStats,
        ScreenRecording,
        Teams,
    }

    public enum QualificationAction
    {
        None,
        DoNotRetry,
        RetryAt,
        RetryNotBefore,
        Callback,
        TargetedCallback,
        ChangeActivity,
    }
}

namespace Belnolia.Applications
{
    /// <summary>
    /// Combinable supervision notifications; voice listening plus screen viewing is 0x05, and None
    /// means no bit is set.
    /// </summary>
    [Flags]
    public enum SupNotificationType
    {
        None = 0x00,
        VoiceListen = 0x01,
        VoiceRecord = 0x02,
        ViewScreen = 0x04,
    }
}
