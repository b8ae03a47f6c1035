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
        // The other spellings the tree uses: the controller ends a contact on the system's side,
        // the client (the agent's desktop) on the agent's.
        Controller = System,
        Client = Agent,
        Other = 4,
        // The 038 spellings: the local side is the system's.
        Unknown = Undefined,
        Local = System,
        // The chat channels' spellings (055, 074): the engine refuses a conversation; the party that
        // controls it (customer or agent) ends it.
        Engine = System,
        ControlingParty = 5,
    }

}
