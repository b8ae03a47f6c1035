namespace ZalriRex.Data
{
    // System.Int32
    public enum ContactInternalDialingState
    {
        /// <summary>
        /// Zero is Disconnected, so an unset value reads as Disconnected.
        /// </summary>
        Disconnected = 0,
        Preview = 1,
        Dialing = 2,
        Connected = 3,
        AnswerMachineDetection = 4,
    }
}
