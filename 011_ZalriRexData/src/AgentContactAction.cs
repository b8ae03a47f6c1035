namespace ZalriRex.Data
{
    /// <summary>
    /// The numbers are given explicitly, so existing members must keep their values.
    /// </summary>
    public enum AgentContactAction
    {
        Undefined = 0,
        Dialing = 1,
        OnLine = 2,
        OnHold = 3,
        WrapUp = 4,
        End = 5,
        ScriptPopUp = 6,
        Preview = 7,
        Monitoring = 8,
        AgentWaiting = 9,
        ContactActive = 10,
        Disconnected = 11,
        CompletedDialing = 13,
        Unreachable = 14,
        CriticalError = 15,
        ConfigureCRTResponse = 16,
        Passive = 17,
        PassiveOnHold = 18,
        Ringing = 19,
        Reserved = 20,
        Requested = 21,
        WorkingOnContact = 22,
        Retrieved = 23,
        Busy = 24,
        Paused = 25,
        Transferred = 26,
        Consult = 27,
        ConsultCall = 28,
        VOICE_WHILE_PROCESSING = 29,
        READY = 30,
        ContactRemoved = 31,

        // The other spellings the state machines (038) use; a spelling shares the value of the action
        // it names. Actions one switch tells apart keep distinct values.
        AgentDialing = Dialing,
        AGENT_DIALING = Dialing,
        Online = OnLine,
        Talking = OnLine,
        Active = OnLine,
        Connected = OnLine,
        AGENT_CONNECTED = OnLine,
        Hold = OnHold,
        ActiveOnHold = OnHold,
        Wrapup = WrapUp,
        PROCESSING = WrapUp,
        Responding = WrapUp,
        Terminated = End,
        Completed = End,
        ScriptPopup = ScriptPopUp,
        // The agent taken for a contact: AgentDialing records it for a call, ContactInitiated (ScriptPopup) for a
        // chat, whose AgentProcessing follows it; no switch tells the two apart.
        Selected = ScriptPopUp,
        AgentPreview = Preview,
        Pending = Preview,
        MonitoringTalking = Monitoring,
        Waiting = AgentWaiting,
        DISCONNECTED = Disconnected,
        UNREACHABLE = Unreachable,
        Offering = Ringing,
    }

}
