using System;
using System.Linq;

namespace ZalriRex.Data
{
    /// <summary>
    /// Typen der Meldung.
    /// </summary>
    public enum MessageEventType
    {
        /// <summary>
        /// Ein Agent hat sich in die Konferenz eingewählt.
        /// </summary>
        Enter,

        /// <summary>
        /// Ein Agent hat die Konferenz verlassen.
        /// </summary>
        Leave,

        /// <summary>
        /// Ein Contact beginnt zu sprechen.
        /// </summary>
        Say,

        /// <summary>
        /// Ein Agent whispert in die Conference.
        /// </summary>
        Whisper,

        /// <summary>
        /// Ein Kanal wurde von Suspend auf Active gesetzt.
        /// </summary>
        Activate,

        /// <summary>
        /// Die Zeit zum Warten ist um.
        /// </summary>
        Wait,
        Silent = 6,

        // The 038 spelling of a note between agents.
        Internal = Whisper,
    }

    /// <summary>
    /// Mögliche Reaktionen, nachdem die Wart Zeit abgelaufen ist.
    /// </summary>
    public enum Reaction
    {
        /// <summary>
        /// Noch keine Verarbeitung ausgeführt.
        /// </summary>
        None,

        /// <summary>
        /// Den Anrufer trennen.
        /// </summary>
        Disconnect,

        /// <summary>
        /// Eine Nachricht abspielen.
        /// </summary>
        Message,

        /// <summary>
        /// Eine IVR Route starten.
        /// </summary>
        IVR,

        /// <summary>
        /// Den Anrufer umleiten.
        /// </summary>
        Rerout
    }

    /// <summary>
    /// User access level
    /// </summary>
    [Flags]
    public enum UserRoles
    {
        /// <summary>
        /// Undefined
        /// </summary>
        None = 0,

        /// <summary>
        /// Simple agent with restricted access level
        /// </summary>
        Agent = 0x0001,

        /// <summary>
        /// Supervisor
        /// </summary>
        Supervisor = 0x0002,

        /// <summary>
        /// Administrator
        /// </summary>
        Administrator = 0x0004,

        /// <summary>
        /// System Administrator
        /// </summary>
        SysAdmin = 0x0008,

        /// <summary>
        /// View Report
        /// </summary>
        ReportViewer = 0x0010,

        /// <summary>
        /// Wall Display
        /// </summary>
        WallDisplay = 0x0020,

        /// <summary>
        /// Quality Controller
        /// </summary>
        QualityController = 0x0040,
        AgentEmail = 0x0080,
        CHAT = 0x0100,
        FAX = 0x0200,
        DataAccess = 0x0400,
        LeaveForBreak = 0x0800,
        LeaveForLunch = 0x1000,
        LeaveForMeeting = 0x2000,
        LeaveForOtherReason = 0x4000,

        // The other spellings the state machines (038) use: the voice role is the plain agent's.
        VOICE = Agent,
        EMAIL = AgentEmail,
        SOCIALNETWORK = CHAT,
        Configurator = SysAdmin,
        ReportUser = ReportViewer,
    }

    /// <summary>
    /// Describe a reason
    /// </summary>
    public enum MappedReason
    {
        /// <summary>
        /// Undefined.
        /// </summary>
        Undefined,

        /// <summary>
        /// Fax recognized
        /// </summary>
        Fax,

        /// <summary>
        /// Gestörter Dialog
        /// </summary>
        Disturbed,

        /// <summary>
        /// Timeout.
        /// </summary>
        NoAnswer,

        /// <summary>
        /// Anrufbeantworter erkannt
        /// </summary>
        AnwseringMachine,

        /// <summary>
        /// Target Server busy.
        /// </summary>
        Busy,

        /// <summary>
        /// Target Server of the Target Pool hangup the call.
        /// </summary>
        NormalClearing = 8,

        /// <summary>
        /// Due to overload bycircuts unavailable.
        /// </summary>
        Congestion = 9,

        /// <summary>
        /// The contact was transferred away.
        /// </summary>
        Transfered = 10,

        /// <summary>
        /// The contact was transferred again (listening and quality conversations).
        /// </summary>
        Retransferred = 11,

        // The other spellings the tree uses for a normal end of the contact.
        Hangup = NormalClearing,
        END = NormalClearing,

        // The other spellings the state machines (038) use.
        RingbackOrNetworkProblem = 12,
        NumberNotExist = 13,
        None = Undefined,
        Unknown = Undefined,
        Timeout = NoAnswer,
        TooManyCalls = Congestion,
        DisconnectProblem = Disturbed,
        AnswerMachineDetected = AnwseringMachine,

        // The chat channels' spellings (055, 074): a conversation ended by one of its parties, or refused
        // by its activity.
        DisconnectNormal = NormalClearing,
        EndChat = NormalClearing,
        ControlledNetworkBlock = 14,
        AgentCouldNotTalk = 15,
    }

    /// <summary>
    /// Logging type
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// Bezeichnet eine Meldung, die nicht in der Datenbank eingetragen wird.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Meldungen, die nur aus Debugging-Gründen eingetragen werden.
        /// </summary>
        Debug = 1,

        /// <summary>
        /// Informationen.
        /// </summary>
        Info = 2,

        /// <summary>
        /// Warnungen.
        /// </summary>
        Warning = 3,

        /// <summary>
        /// Ein Fehler.
        /// </summary>
        Error = 4,

        /// <summary>
        /// Ein kritischer Fehler.
        /// </summary>
        Critical = 5,

        /// <summary>
        /// Eine unspezifische Meldung.
        /// </summary>
        Other = 99
    }

    /// <summary>
    /// IVR type
    /// </summary>
    public enum IvrType
    {
        /// <summary>
        /// Default
        /// </summary>
        Default,

        /// <summary>
        /// Answering machine detection
        /// </summary>
        Amd,

        // The 038 spellings.
        Ivr = Default,
        AnswerMachineDetection = Amd,
    }

    /// <summary>
    /// Reasons defined by the server signalling, squaring the relationship level 2. Because they are evaluated extentively, the enum holds the Ids of the database
    /// If the reasons shall be extended, the database and their Subclasses have to be changed.
    /// </summary>
    public enum QueueReason
    {
        /// <summary>
        /// call rejected
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Queue reason is normal queued
        /// </summary>
        Queued = 1,
        /// <summary>
        /// queue reason is a prequeue
        /// </summary>
        QueuePreprocessing = 2,

        // The 038 spellings: a contact enters a queue at setup, or while an IVR step (preprocessing) is open.
        Setup = Queued,
        EndConsult = QueuePreprocessing,
    }

    /// <summary>
    /// Differ between normal queues or personnel queues.
    /// </summary>
    public enum QueueType
    {
        /// <summary>
        /// Undefined queue type.
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// queue is a normal queue for incoming calls.
        /// </summary>
        Standard = 1,
        /// <summary>
        /// queue is a queue created from the peer to peer queue configuration.
        /// </summary>
        Personnel = 2,
        // The controller's spelling of an agent's personal queue.
        PRIVATE_QUEUE = Personnel,
        InboundTask = 3,
        ManualList = 4,

        // The other spellings the state machines (038) use; the ACD queues are the ones the supervisor
        // keeps statistics for.
        None = Undefined,
        Unknown = Undefined,
        Acd = Standard,
        StatBased = Standard,
        Agent = Personnel,
    }
}
