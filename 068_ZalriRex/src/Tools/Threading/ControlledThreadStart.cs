namespace ZalriRex.Tools.Threading
{
    /// <summary>
    /// Body of a ControlledThread; it receives the thread object that runs it, so a loop can ask
    /// whether it must stop.
    /// </summary>
    public delegate void ControlledThreadStart(ControlledThread ownerThread);
}
