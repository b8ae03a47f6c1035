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
        // The spellings of the SDK version the softphone (036) was written for.
        Connected = Active,
        Finished = Terminated,
        Released = Terminated + 1,
        UserBusy,
        Offered,
        Disrupted,
    }
}
