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
    }
}
