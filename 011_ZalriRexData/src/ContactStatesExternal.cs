/*
 * Numbers a contact's external state in two ranges, 1 to 11 and 101 to 108, so any value above 100
 * falls in the second group.
 */
namespace ZalriRex.Data
{
	public enum ContactStatesExternal
    {
        /// <summary>
        /// Zero, the value of an unset field, is Undefined.
        /// </summary>
        Undefined = 0,
        Closeing = 1,
        SystemPreprocessing = 2,
        EndedInQueue = 3,
        Overflow = 4,
        Agent = 5,
        Rerouted = 6,
        IvrAbandon = 7,
        Transfer = 8,
        IvrSucces = 9,
        Hold = 10,
        Preview = 11,

        Fax = 101,
        Disturbed = 102,
        NoAnswer = 103,
        AnwseringMachine = 104,
        Busy = 105,
        UnknownFailure = 106,
        Congestion = 107,
        ActivityChanged = 108,
    }
}
