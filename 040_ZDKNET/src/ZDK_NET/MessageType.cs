/*
 * Message kinds numbered from zero: NA is 0, Simple 1 and XMPP 3.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public enum MessageType {
        NA,
        Simple,
        MSRP,
        XMPP,
    }
}
