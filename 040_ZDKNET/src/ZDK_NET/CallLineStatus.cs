using System.Runtime.CompilerServices;
namespace ZDK_NET {
    /// <summary>
    /// NA is 0; Terminated is 7, the last value.
    /// </summary>
    public enum CallLineStatus {
        NA,
        Dialing,
        Failed,
        Ringing,
        Active,
        Held,
        EarlyMedia,
        Terminated,
    }
}
