namespace ZalriRex.Data
{
    /// <summary>
    /// Contact type id written by the reporting state machine.
    /// </summary>
    public enum ContactType
    {
        Unknown = 0,
        OutgoingVoice,
        OutgoingPredictive,
        IncomingEmail,
        OutgoingEmail,
        IncomingChat,
        OutgoingChat,
    }
}
