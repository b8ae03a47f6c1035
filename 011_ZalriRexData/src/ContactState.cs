namespace ZalriRex.Data
{
    public enum ContactState
    {
        /// <summary>
        /// Undefined is zero. The member spellings are part of the names, so renaming one changes
        /// any text produced from it.
        /// </summary>
        Undefined = 0,
        SystemProcessing = 1,
        Ivr = 2,
        Queued = 3,
        Online = 4,
        WrapUp = 5,
        Transferd = 6,
        Closed = 7,
        WorkCompleted = Closed,
        Connected = 8,
        Ended = 9,
        IvrSucces = 10,
        Preview = 11,
        Overflow = 12,
        Hold = 13,
    }

}
