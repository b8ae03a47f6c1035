using System.Runtime.CompilerServices;
namespace ZDK_NET {
    /// <summary>
    /// Values count up from zero; reordering shifts every later number.
    /// </summary>
    public enum AccountStatus {
        None,
        Registering,
        Registered,
        Unregistered,
        Failure,
        Unregistering,
        // The spellings of the SDK version the softphone (036) was written for.
        Disabled,
        Error = Failure,
    }
}
