/*
 * Numbers why a contact is dialed; Unknown is -1, not the default zero.
 */
namespace ZalriRex.Data
{
    // System.Int32
    public enum DialReason
    {
        Unknown = -1,
        NotACallback = 0,
        Callback = 1,
        TargetedCallback = 2,
    }
}
