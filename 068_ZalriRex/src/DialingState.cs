namespace ZalriRex
{
    /// <summary>
    /// The progress of one dial, as the controller reports it to the dialer ("@@DialingProgress"
    /// trigger on the dial's item: state name, end reason name, related agent) and as the dialer
    /// keeps it per contact. The controller's spellings share the value of the dialer's state they
    /// name: a dial that ended (Idle, NotConnected) is Undialed. Processing (the customer's leg is
    /// being placed) is a state of its own, which the dialer's switch passes over.
    /// </summary>
    public enum DialingState
    {
        Undialed = 0,
        Idle = Undialed,
        NotConnected = Undialed,
        Finish = Undialed,
        Pending = 1,
        Dialing = 2,
        Progressing = 3,
        ProgressDetected = 4,
        Connected = 5,
        Processing = 6,
    }
}
