namespace ZalriRex.Data
{
    // System.Int32
    public enum ContactHeldReason
    {
        /// <summary>
        /// Zero means Undefined, so a default value carries no reason.
        /// </summary>
        Undefined = 0,
        ByAgent = 1,
        SwitchToOtherContact = 2,
        // Held by the voice application (the controller's hold of a party).
        VOICE_APPLICATION = 3,
    }
}
