/*
 * Declares MessageEventsHandler, which has instance delegates for message status and error events
 * and matching static Unmanaged fields. Also declares the Message part that holds the native
 * pointer and the static listener pointer.
 */
using System;
using System.Runtime.CompilerServices;
namespace ZDK_NET
{
    public class MessageEventsHandler
    {
        public OnMessageStatusChanged OnMessageStatusChanged;
        public OnMessageExtendedError OnMessageExtendedError;
        public MessageEventsHandler()
        {
            OnMessageStatusChanged = null;
            OnMessageExtendedError = null;
        }
        public static OnMessageStatusChangedUnmanaged OnMessageStatusChangedManaged = null;
        public static OnMessageExtendedErrorUnmanaged OnMessageExtendedErrorManaged = null;
    }
    public unsafe partial class Message : ZHandle, System.IDisposable
    {
	public ZDK.IMessage *cppRef;
        static unsafe GeneralStatusEventListener* MessageEventsHandler_Listener = null;
        /// <summary>
        /// Runs RegisterEventListeners during static initialization, after the listener pointer
        /// above has been set to null.
        /// </summary>
        static bool RegisteredEventListeners = RegisterEventListeners();
    }
}
