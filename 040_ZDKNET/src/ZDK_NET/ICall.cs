/*
 * Declares the callback holders for call and video renderer events, plus the Call part that stores
 * the native call pointer and static listener state. CallEventsHandler has a public delegate field
 * for each call, DTMF, transfer, ZRTP, header and video event, all starting null, and a static
 * Unmanaged-typed field for each. VideoRendererEventsHandler follows the same pattern for received
 * video frames. Call's static initializer invokes RegisterEventListeners once, after its listener
 * pointers are set to null.
 */
using System;

namespace ZDK_NET
{
    public class CallEventsHandler
    {
        /// <summary>
        /// Instance delegates: each handler object carries its own set, and a field left null means
        /// nothing is assigned for that event.
        /// </summary>
        public OnCallStatusChanged OnCallStatusChanged;
        public OnCallExtendedError OnCallExtendedError;
        public OnCallNetworkStatistics OnCallNetworkStatistics;
        public OnCallNetworkQualityLevel OnCallNetworkQualityLevel;
        public OnCallSecurityLevelChanged OnCallSecurityLevelChanged;
        public OnCallDTMFResult OnCallDTMFResult;
        public OnCallDTMFReceived OnCallDTMFReceived;
        public OnCallTransferSucceeded OnCallTransferSucceeded;
        public OnCallTransferFailure OnCallTransferFailure;
        public OnCallTransferStarted OnCallTransferStarted;
        public OnCallZrtpFailed OnCallZrtpFailed;
        public OnCallZrtpSuccess OnCallZrtpSuccess;
        public OnCallZrtpSecondaryError OnCallZrtpSecondaryError;
        public OnCallSipHeaderFields OnCallSipHeaderFields;
        public OnVideoOffered OnVideoOffered;
        public OnVideoStarted OnVideoStarted;
        public OnVideoStopped OnVideoStopped;
        public OnVideoCameraChanged OnVideoCameraChanged;
        public OnVideoFormatSelected OnVideoFormatSelected;
        /// <summary>
        /// Resets every field explicitly; reference fields are null by default anyway, so a new
        /// handler starts with no callbacks.
        /// </summary>
        public CallEventsHandler()
        {
            OnCallStatusChanged = null;
            OnCallExtendedError = null;
            OnCallNetworkStatistics = null;
            OnCallNetworkQualityLevel = null;
            OnCallSecurityLevelChanged = null;
            OnCallDTMFResult = null;
            OnCallDTMFReceived = null;
            OnCallTransferSucceeded = null;
            OnCallTransferFailure = null;
            OnCallTransferStarted = null;
            OnCallZrtpFailed = null;
            OnCallZrtpSuccess = null;
            OnCallZrtpSecondaryError = null;
            OnCallSipHeaderFields = null;
            OnVideoOffered = null;
            OnVideoStarted = null;
            OnVideoStopped = null;
            OnVideoCameraChanged = null;
            OnVideoFormatSelected = null;
        }
        /// <summary>
        /// Static: these nineteen fields hold one value each for the whole class, whichever handler
        /// instance is used.
        /// </summary>
        public static OnCallStatusChangedUnmanaged OnCallStatusChangedManaged = null;
        public static OnCallExtendedErrorUnmanaged OnCallExtendedErrorManaged = null;
        public static OnCallNetworkStatisticsUnmanaged OnCallNetworkStatisticsManaged = null;
        public static OnCallNetworkQualityLevelUnmanaged OnCallNetworkQualityLevelManaged = null;
        public static OnCallSecurityLevelChangedUnmanaged OnCallSecurityLevelChangedManaged = null;
        public static OnCallDTMFResultUnmanaged OnCallDTMFResultManaged = null;
        public static OnCallDTMFReceivedUnmanaged OnCallDTMFReceivedManaged = null;
        public static OnCallTransferSucceededUnmanaged OnCallTransferSucceededManaged = null;
        public static OnCallTransferFailureUnmanaged OnCallTransferFailureManaged = null;
        public static OnCallTransferStartedUnmanaged OnCallTransferStartedManaged = null;
        public static OnCallZrtpFailedUnmanaged OnCallZrtpFailedManaged = null;
        public static OnCallZrtpSuccessUnmanaged OnCallZrtpSuccessManaged = null;
        public static OnCallZrtpSecondaryErrorUnmanaged OnCallZrtpSecondaryErrorManaged = null;
        public static OnCallSipHeaderFieldsUnmanaged OnCallSipHeaderFieldsManaged = null;
        public static OnVideoOfferedUnmanaged OnVideoOfferedManaged = null;
        public static OnVideoStartedUnmanaged OnVideoStartedManaged = null;
        public static OnVideoStoppedUnmanaged OnVideoStoppedManaged = null;
        public static OnVideoCameraChangedUnmanaged OnVideoCameraChangedManaged = null;
        public static OnVideoFormatSelectedUnmanaged OnVideoFormatSelectedManaged = null;
    }        
    /// <summary>
    /// Handler for the single frame-received event, built the same way as CallEventsHandler.
    /// </summary>
    public class VideoRendererEventsHandler
    {
        public OnVideoFrameReceived OnVideoFrameReceived;
        public VideoRendererEventsHandler()
        {
            OnVideoFrameReceived = null;
        }
        /// <summary>
        /// Static counterpart of OnVideoFrameReceived, shared by all VideoRendererEventsHandler
        /// instances.
        /// </summary>
        public static OnVideoFrameReceivedUnmanaged OnVideoFrameReceivedManaged = null;
    }
    public unsafe partial class Call : ZHandle, System.IDisposable
    {
	/// <summary>
	/// Native call pointer that Call.cs passes to Module1.delPtr and nulls after an explicit
	/// Dispose.
	/// </summary>
	public ZDK.ICall *cppRef;
        /// <summary>
        /// Both listener pointers are static, so there is one of each per class rather than per
        /// Call instance.
        /// </summary>
        static unsafe GeneralStatusEventListener* CallEventsHandler_Listener = null;
        static unsafe GeneralStatusEventListener* VideoRendererEventsHandler_Listener = null;
        /// <summary>
        /// Initialized after the listener fields in textual order. RegisterEventListeners therefore
        /// sees them already null, and any value it writes to them stays.
        /// </summary>
        static bool RegisteredEventListeners = RegisterEventListeners();
    }
}
