/*
 * Layers numbered from zero; SIP, IAX, XMPP, RTSP, ZRTP and MSRP each have a Local entry directly
 * before the plain one, so SIPLocal is 2 and SIP is 3.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum LayerType {
        Unknown,
        Wrapper,
        SIPLocal,
        SIP,
        IAXLocal,
        IAX,
        XMPPLocal,
        XMPP,
        RTSPLocal,
        RTSP,
        ZRTPLocal,
        ZRTP,
        MSRPLocal,
        MSRP,
        HTTP,
        APIDispatche,
        Activation,
        Application,
    }
}
