using System;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Role of a party in a conversation. Flags: a party's role is tested with
    /// (role &amp; X) == X, and DoNothing is combined with another role. Spellings of one role share
    /// its value.
    /// </summary>
    [Flags]
    public enum PartyRole
    {
        Unknown = 0,
        General = 1 << 0,
        Agent = 1 << 1,
        AGENT = Agent,
        EndpointAgent = 1 << 2,
        Customer = 1 << 3,
        ROLE_CUSTOMER = Customer,
        Consultation = 1 << 4,
        ConsultedAgent = 1 << 5,
        Called = 1 << 6,
        Destination = 1 << 7,
        DestinationSecondary = 1 << 8,
        Entrant = 1 << 9,
        Insider = 1 << 10,
        Outsider = 1 << 11,
        PrivateParty = 1 << 12,
        Ivr = 1 << 13,
        IVR = Ivr,
        Vmail = 1 << 14,
        VOICEMAIL = Vmail,
        QueueServer = 1 << 15,
        QUEUE = QueueServer,
        SURVEY = 1 << 16,
        TEST = 1 << 17,
        DONOTHING = 1 << 18,
        Preprocessor = 1 << 19,
        Noise = 1 << 20,
        RecordingServer = 1 << 21,
        Recorder = RecordingServer,
        HoldServer = 1 << 22,
        Hold = HoldServer,
        SoftHold = 1 << 23,
        AmdServer = 1 << 24,
        Announcer = 1 << 25,
        ConferenceBridge = 1 << 26,
        MonitoringServer = 1 << 27,
        ExternalMon = 1 << 28,
        ROLE_MONITORING_COACH = 1 << 29,
        PstnEndpoint = 1 << 30,
        Ringer = 1 << 31,
    }
}
