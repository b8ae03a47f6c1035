namespace ZalriRex
{
    /// <summary>
    /// The dialing state of a contact in a campaign's system data (column State), as the dialer,
    /// the campaign procedures and the admin's contact states (Resources "ContactState...") number
    /// it: the end states of a dial follow DialDisconnectionReason, then the agent's verdicts, the
    /// callback (15), preview (16) and maximum-attempts (17) states the campaign procedures test.
    /// The dialer's other spellings share the value of the state they name.
    /// </summary>
    public enum ContactState
    {
        None = 0,
        NormalClearing = 1,
        Completed = NormalClearing,
        Busy = 2,
        NoAnswer = 3,
        NotReached = NoAnswer,
        Congestion = 4,
        Fax = 5,
        AnsweringMachine = 6,
        Abandoned = 7,
        Agent = 8,
        /// <summary>The call scripts' spelling: a contact an agent reached and is qualifying.</summary>
        Qualifying = Agent,
        AgentUnavailable = 9,
        AgentNotAvailable = AgentUnavailable,
        Disturbed = 10,
        ValidityEllapsed = 11,
        Positive = 12,
        NegativePlus = 13,
        NegativeMinus = 14,
        /// <summary>A call that reached the customer: the agent's qualification closes it, not the dialer.</summary>
        NotAProspect = NegativeMinus,
        Callback = 15,
        CALLBACK = Callback,
        /// <summary>A callback within its dial window.</summary>
        Eligible = Callback,
        Preview = 16,
        MaxAttempts = 17,
        MaxDialAttemptsReached = MaxAttempts,
        MaxDialAttemptsExit = MaxAttempts,
        Locked = 18,
        BlackListed = 19,
        Excluded = BlackListed,
        DoNotCall = BlackListed,
    }
}
