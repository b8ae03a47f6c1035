namespace ZalriRex.Data
{
    // System.Int32
    public enum DisconnectParty
    {
        /// <summary>
        /// Zero is Undefined, so an unset value names no party.
        /// </summary>
        Undefined = 0,
        Agent = 1,
        Customer = 2,
        System = 3,

        // The 038 spellings: the local side is the system's.
        Unknown = Undefined,
        Local = System,
    }

}
