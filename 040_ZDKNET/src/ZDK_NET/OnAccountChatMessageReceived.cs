/*
 * A callback type that receives an account, a peer string and the message content.
 */
using System.Runtime.CompilerServices;
namespace ZDK_NET {
    public delegate void OnAccountChatMessageReceived(Account account, string pPeer, string pContent);
}
