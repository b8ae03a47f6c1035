namespace ZalriRex.Admin
{
    /// <summary>
    /// The pause codes the system sets itself. They start with "ZZZZZ", which no pause of the admin
    /// configuration does, so readers (the state machines) tell them apart from configured pauses.
    /// </summary>
    public static class WellknownPauseIds
    {
        public const string AutoReadyDelay = "ZZZZZAutoReadyDelay";
        public const string Initial = "ZZZZZInitial";
        public const string Forced = "ZZZZZForced";
        public const string SystemPage = "ZZZZZSystemPage";
    }
}
