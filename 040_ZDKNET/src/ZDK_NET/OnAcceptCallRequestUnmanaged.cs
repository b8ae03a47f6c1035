/*
 * The pointer-based form of the accept callback, taking a raw pointer and a ZDK enum.
 */
using System.Runtime.CompilerServices;
using std;
namespace ZDK_NET {
    public unsafe delegate void OnAcceptCallRequestUnmanaged(FixedBlock16Slot41* coordinator, ZDK.CallMediaChannel acceptedMedia);
}
