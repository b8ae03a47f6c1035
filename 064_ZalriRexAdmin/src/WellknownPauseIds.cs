namespace ZalriRex.Admin
{
    /// <summary>
    /// The pause codes the system sets itself (ClientApp sets them, the state machines read them). They start
    /// with "ZZZZZ", which tells them from the pauses of the admin configuration, and are 32 characters long
    /// as the ids of those are.
    /// </summary>
    public static class WellknownPauseIds
    {
        public const string Initial = "ZZZZZInitial++++++++++++++++++++";
        public const string AutoReadyDelay = "ZZZZZAutoReadyDelay+++++++++++++";
        public const string Forced = "ZZZZZForced+++++++++++++++++++++";
        public const string SystemPage = "ZZZZZSystemPage+++++++++++++++++";
    }
}
