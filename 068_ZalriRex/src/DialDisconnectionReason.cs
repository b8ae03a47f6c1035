namespace ZalriRex
{
    /// <summary>
    /// Why a dial attempt ended, as the dialer reports it and the contact lists store it (LastEndReason,
    /// an int column). The first members are the ones the admin lists in EnumDialDisconnections
    /// (Resources "DialDisconnectionReason..."); the other spellings the tree uses share the value of
    /// the reason they name, new reasons follow.
    /// </summary>
    public enum DialDisconnectionReason
    {
        None = 0,
        _unknown = None,
        Unknown = None,
        NormalClearing = 1,
        HungUp = NormalClearing,
        Busy = 2,
        BusyNumber = Busy,
        NoAnswer = 3,
        Timeout = NoAnswer,
        Congestion = 4,
        NetworkCongestion = Congestion,
        NetworkLineProblem = Congestion,
        ExceededCongestionCount = Congestion,
        Fax = 5,
        AnsweringMachine = 6,
        Abandoned = 7,
        Agent = 8,
        AgentUnavailable = 9,
        AgentNotAvailable = AgentUnavailable,
        Disturbed = 10,
        ValidityEllapsed = 11,
        BusyOrBad = 12,
        WrongNumber = 13,
        InvalidNumber = WrongNumber,
        NotAProspect = 14,
        DoNotCall = 15,
        BlackList = DoNotCall,
        HungUpInitialTalk = 16,
        DueToContactsManipulation = 17,
        DueToNoMoreLinesAvailable = 18,
        CancelledRuleBasedDialing = 19,
        ContactActive_ResendContact = 20,
        QandTimeViolation = 21,
        /// <summary>
        /// The dialer's end of a contact none of whose dials got through (too many congestions):
        /// above the other reasons, since the dialer keeps the highest reason of a contact's dials.
        /// </summary>
        NotReached = 22,
    }
}
