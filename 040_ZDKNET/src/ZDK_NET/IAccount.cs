/*
 * Declares the callback holders for account and SIP probe events, plus the Account part that keeps
 * the native pointer and static listener state. Each handler class pairs public instance delegate
 * fields, null until the user assigns them, with static fields of the matching Unmanaged delegate
 * types. Account's static field initializer calls RegisterEventListeners once, during the class's
 * static initialization.
 */
using System;
using System.Runtime.CompilerServices;
namespace ZDK_NET
{
    public class AccountEventsHandler
    {
        /// <summary>
        /// Per-instance delegates: each handler object carries its own set, and a field left null
        /// means no callback is assigned for that event.
        /// </summary>
        public OnAccountStatusChanged OnAccountStatusChanged;
        public OnAccountRetryingRegistration OnAccountRetryingRegistration;
        public OnAccountIncomingCall OnAccountIncomingCall;
        public OnAccountChatMessageReceived OnAccountChatMessageReceived;
        public OnAccountExtendedError OnAccountExtendedError;
        public OnAccountUserSipOutboundMissing OnAccountUserSipOutboundMissing;
        public OnAccountCallOwnershipChanged OnAccountCallOwnershipChanged;
        public OnAccountSipHeaderFields OnAccountSipHeaderFields;
        public OnStunNetworkDiscovered OnStunNetworkDiscovered;
        /// <summary>
        /// Setting every field to null explicitly matches the default for reference fields, so a
        /// new handler starts with no callbacks.
        /// </summary>
        public AccountEventsHandler()
        {
            OnAccountStatusChanged = null;
            OnAccountRetryingRegistration = null;
            OnAccountIncomingCall = null;
            OnAccountChatMessageReceived = null;
            OnAccountExtendedError = null;
            OnAccountUserSipOutboundMissing = null;
            OnAccountCallOwnershipChanged = null;
            OnAccountSipHeaderFields = null;
            OnStunNetworkDiscovered = null;
        }
        /// <summary>
        /// Static fields: a single value each, shared by all AccountEventsHandler instances, unlike
        /// the instance delegates above.
        /// </summary>
        public static OnAccountStatusChangedUnmanaged OnAccountStatusChangedManaged = null;
        public static OnAccountRetryingRegistrationUnmanaged OnAccountRetryingRegistrationManaged = null;
        public static OnAccountIncomingCallUnmanaged OnAccountIncomingCallManaged = null;
        public static OnAccountChatMessageReceivedUnmanaged OnAccountChatMessageReceivedManaged = null;
        public static OnAccountExtendedErrorUnmanaged OnAccountExtendedErrorManaged = null;
        public static OnAccountUserSipOutboundMissingUnmanaged OnAccountUserSipOutboundMissingManaged = null;
        public static OnAccountCallOwnershipChangedUnmanaged OnAccountCallOwnershipChangedManaged = null;
        public static OnAccountSipHeaderFieldsUnmanaged OnAccountSipHeaderFieldsManaged = null;
        public static OnStunNetworkDiscoveredUnmanaged OnStunNetworkDiscoveredManaged = null;
    }
    public class SIPProbeEventsHandler
    {
        public OnProbeError OnProbeError;
        public OnProbeState OnProbeState;
        public OnProbeSuccess OnProbeSuccess;
        public OnProbeFailed OnProbeFailed;
        public SIPProbeEventsHandler()
        {
            OnProbeError = null;
            OnProbeState = null;
            OnProbeSuccess = null;
            OnProbeFailed = null;
        }
        /// <summary>
        /// Also static, with one Unmanaged-typed delegate per probe event shared by every
        /// SIPProbeEventsHandler.
        /// </summary>
        public static OnProbeErrorUnmanaged OnProbeErrorManaged = null;
        public static OnProbeStateUnmanaged OnProbeStateManaged = null;
        public static OnProbeSuccessUnmanaged OnProbeSuccessManaged = null;
        public static OnProbeFailedUnmanaged OnProbeFailedManaged = null;
    }
    public unsafe partial class Account : ZHandle, System.IDisposable
    {
	/// <summary>
	/// Native account pointer that the disposal code in Account.cs passes to Module1.delPtr and
	/// nulls after an explicit Dispose.
	/// </summary>
	public ZDK.IAccount *cppRef;
        /// <summary>
        /// Both listener pointers are static: one per class rather than per Account, and both start
        /// as null.
        /// </summary>
        static unsafe GeneralStatusEventListener* AccountEventsHandler_Listener = null;
        static unsafe GeneralStatusEventListener* SIPProbeEventsHandler_Listener = null;
        /// <summary>
        /// Field initializers in one file run in textual order, so the listener pointers above are
        /// set to null before RegisterEventListeners runs. Anything it stores in them is therefore
        /// not overwritten afterwards.
        /// </summary>
        static bool RegisteredEventListeners = RegisterEventListeners();
    }
}
