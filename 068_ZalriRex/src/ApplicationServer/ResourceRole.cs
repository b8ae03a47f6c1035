namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Role of a media resource a conversation uses (players, recorders, bridges, gateways).
    /// </summary>
    public enum ResourceRole
    {
        General = 0,
        Voice,
        Wait,
        Playback,
        Announcer,
        AnsweringMachineDetector,
        ConferenceBridge,
        HoldMusicPlayer,
        IvrPlayer,
        QueueLoopPlayer,
        RecordingPlayer,
        Ringer,
        Recording,
        MediaStore,
        Monitoring,
        OutboundGateway,
        SimpleOut = OutboundGateway,    // the SIP core's spelling of the outbound gateway (Resources.OutboundGateway)
        InRouterality,
        ManipulationIn,
        USER_AGENT,
        USER_DEFAULT_QUEUE,
        USER_QUEUE1,
        USER_VOICE,
        USER_NOANSWER,
        USER_SIP,
    }
}
