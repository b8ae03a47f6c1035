/*
 * The pointer-based form of the ownership callback, taking raw pointers and a ZDK enum.
 */
using System.Runtime.CompilerServices;
using std;
namespace ZDK_NET {
    public unsafe delegate void OnAccountCallOwnershipChangedUnmanaged(FixedBlock16Slot05* account, FixedBlock16Slot16* call, ZDK.OwnershipChange action);
}
