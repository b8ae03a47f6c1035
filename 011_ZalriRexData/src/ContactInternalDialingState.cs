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
        SysProcessing = 5,

        // The 038 spelling of the state a disconnected contact is reset to.
        Ready = Disconnected,
    }
}
