/*
 * A callback type that receives a coordinator and the call media channel that was accepted.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public delegate void OnAcceptCallRequest(OSCallCoordinator coordinator, CallMediaChannel acceptedMedia);
}
