/*
 * A callback type that receives an account, a call and the ownership change applied.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public delegate void OnAccountCallOwnershipChanged(Account account, Call call, OwnershipChange action);
}
