/*
 * Wraps native ZDK interface pointers in managed classes, each holding one pointer in a public
 * cppRef field and handing it to Module1.delPtr when the wrapper is disposed or finalized. Every
 * wrapper except Context uses the same split: public Dispose() calls Dispose(true), which runs
 * ReleaseOnDispose and clears cppRef, then suppresses finalization; an undisposed wrapper is
 * finalized through Dispose(false), which runs ReleaseOnFinalize and leaves cppRef as is. Wrappers
 * with events also have a static constructor that nulls their static listener pointers and stores
 * RegisterEventListeners' result once per type. The EventsHandler classes pair per-instance
 * callback delegates with static per-event delegates shared by the whole type.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace ZDK_NET
{
    public partial class Conference : ZHandle, IDisposable
    {
        /// <summary>
        /// The runtime runs this once per type, before the first Conference is created or any
        /// static member is used. All three listener pointers are set to null first, and only then
        /// is RegisterEventListeners called.
        /// </summary>
        static unsafe Conference()
        {
            ConferenceEventsHandler_Listener = null;
            CallEventsHandler_Listener = null;
            VideoRendererEventsHandler_Listener = null;
            // The result goes into a static field, so it records one outcome for the Conference
            // type, not one per object.
            RegisteredEventListeners = RegisterEventListeners();
        }

        /// <summary>
        /// The new wrapper's cppRef stays null until some code assigns the public field; a null
        /// cppRef reaching Dispose() is caught by the null test in ReleaseOnDispose.
        /// </summary>
        public Conference()
        {
        }

        /// <summary>
        /// Runs only if Dispose() was never called, because Dispose() calls GC.SuppressFinalize. It
        /// takes the disposing == false branch, so the release goes through ReleaseOnFinalize.
        /// </summary>
        ~Conference()
        {
            Dispose(disposing: false);
        }

        /// <summary>
        /// Frees the native IConference that cppRef points to. cppRef must be a live pointer from
        /// the native side. It is set to null afterwards, so a repeated call frees nothing.
        /// </summary>
        private unsafe void ReleaseOnDispose()
        {
            if (cppRef == null)
                return;
            Module1.delPtr(cppRef);
            cppRef = null;
            // Keeps the wrapper reachable until delPtr has returned, so the GC cannot count it as
            // dead and queue its finalizer while the native release is still running.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The finalizer path. It has no null test and leaves cppRef unchanged, passing whatever
        /// the field holds to Module1.delPtr.
        /// </summary>
        private unsafe void ReleaseOnFinalize()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// On .NET Framework this attribute lets handlers in the method see corrupted-state
        /// exceptions such as access violations. MarshalAs(U1) makes disposing marshal as a
        /// one-byte bool.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Example: a using block ending calls Dispose(), which passes true and reaches
            // ReleaseOnDispose. A GC finalization passes false and reaches ReleaseOnFinalize.
            if (disposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        /// <summary>
        /// Releases first and suppresses finalization second, so once delPtr has run here the
        /// finalizer cannot call it again for the same object. Example: Dispose() then collection
        /// gives one delPtr call.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Without this call the finalizer would still run later and take the ReleaseOnFinalize
            // path for an object that was already disposed.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The raw native IConference pointer this wrapper owns. It is public, so any code can read
        /// or replace it, and the value it holds when disposal or finalization runs is the value
        /// passed to Module1.delPtr.
        /// </summary>
        public unsafe ZDK.IConference* cppRef;

        /// <summary>
        /// These three static listener pointers are shared by every Conference instance. The static
        /// constructor sets them to null before registration.
        /// </summary>
        private static unsafe GeneralStatusEventListener* ConferenceEventsHandler_Listener;

        private static unsafe GeneralStatusEventListener* CallEventsHandler_Listener;

        private static unsafe GeneralStatusEventListener* VideoRendererEventsHandler_Listener;

        /// <summary>
        /// Set once by the static constructor from RegisterEventListeners, and the same for every
        /// Conference object.
        /// </summary>
        private static bool RegisteredEventListeners;
    }

    /// <summary>
    /// Groups the three CallsProvider event callbacks. Each instance has its own delegate fields,
    /// which start null, and the class also has one static field per event, typed with the matching
    /// Unmanaged delegate.
    /// </summary>
    public class CallsProviderEventsHandler
    {
        /// <summary>
        /// Instance field, so two handler objects can carry different callbacks for the same event.
        /// </summary>
        public OnCallsProviderActiveCallChanged OnCallsProviderActiveCallChanged;

        public OnCallsProviderCallAdded OnCallsProviderCallAdded;

        public OnCallsProviderCallRemoved OnCallsProviderCallRemoved;

        public CallsProviderEventsHandler()
        {
            OnCallsProviderActiveCallChanged = null;
            OnCallsProviderCallAdded = null;
            OnCallsProviderCallRemoved = null;
        }

        /// <summary>
        /// Static, so this delegate slot is shared across all CallsProviderEventsHandler instances
        /// and starts null before any instance exists.
        /// </summary>
        public static OnCallsProviderActiveCallChangedUnmanaged OnCallsProviderActiveCallChangedManaged = null;

        public static OnCallsProviderCallAddedUnmanaged OnCallsProviderCallAddedManaged = null;

        public static OnCallsProviderCallRemovedUnmanaged OnCallsProviderCallRemovedManaged = null;
    }

    public partial class CallsProvider : ZHandle, IDisposable
    {
        /// <summary>
        /// Runs once for the CallsProvider type. It clears the single listener pointer and then
        /// records whether RegisterEventListeners reported success.
        /// </summary>
        static unsafe CallsProvider()
        {
            CallsProviderEventsHandler_Listener = null;
            // RegisterEventListeners is called after the listener pointer has been set, so it
            // starts from a null listener.
            RegisteredEventListeners = RegisterEventListeners();
        }

        public CallsProvider()
        {
        }

        ~CallsProvider()
        {
            Dispose(disposing: false);
        }

        /// <summary>
        /// Unlike Conference's version there is no null test. cppRef goes to delPtr as it stands
        /// and is then set to null, so a second Dispose() hands delPtr a null pointer rather than
        /// the earlier one.
        /// </summary>
        private unsafe void ReleaseOnDispose()
        {
            Module1.delPtr(cppRef);
            // Clearing the field after the release makes sure no later read of cppRef on this
            // object sees the pointer that was just passed to delPtr.
            cppRef = null;
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Reached only from the finalizer. Once the object is being collected, nothing needs
        /// cppRef cleared, so the field is left untouched.
        /// </summary>
        private unsafe void ReleaseOnFinalize()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        /// <summary>
        /// Same order as the other wrappers: release through Dispose(true), then SuppressFinalize,
        /// then KeepAlive so the object lives until both calls finish.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The native ICallsProvider pointer owned by this wrapper. Its value at disposal time
        /// decides what delPtr receives.
        /// </summary>
        public unsafe ZDK.ICallsProvider* cppRef;

        /// <summary>
        /// A static pointer shared by all CallsProvider objects. It is nulled once in the static
        /// constructor.
        /// </summary>
        private static unsafe GeneralStatusEventListener* CallsProviderEventsHandler_Listener;

        /// <summary>
        /// One registration result for the whole CallsProvider type.
        /// </summary>
        private static bool RegisteredEventListeners;
    }
 
    /// <summary>
    /// Holds the single default-account callback. It is a per-instance delegate, paired with a
    /// static Unmanaged-typed field.
    /// </summary>
    public class AccountProviderEventsHandler
    {
        public OnDefaultAccountChanged OnDefaultAccountChanged;

        public AccountProviderEventsHandler()
        {
            OnDefaultAccountChanged = null;
        }

        /// <summary>
        /// A static slot shared by every AccountProviderEventsHandler, null until something assigns
        /// it.
        /// </summary>
        public static OnDefaultAccountChangedUnmanaged OnDefaultAccountChangedManaged = null;
    }

    public partial class AccountProvider : ZHandle, IDisposable
    {
        /// <summary>
        /// Type initializer for AccountProvider. It nulls the listener pointer, then stores the
        /// result of RegisterEventListeners.
        /// </summary>
        static unsafe AccountProvider()
        {
            AccountProviderEventsHandler_Listener = null;
            RegisteredEventListeners = RegisterEventListeners();
        }

        public AccountProvider()
        {
        }

        ~AccountProvider()
        {
            Dispose(disposing: false);
        }

        /// <summary>
        /// Passes cppRef to Module1.delPtr and then nulls it. KeepAlive holds the wrapper until the
        /// native call is done.
        /// </summary>
        private unsafe void ReleaseOnDispose()
        {
            Module1.delPtr(cppRef);
            cppRef = null;
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseOnFinalize()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The native IAccountProvider pointer this wrapper owns.
        /// </summary>
        public unsafe ZDK.IAccountProvider* cppRef;

        /// <summary>
        /// One listener pointer for the whole AccountProvider type, not one per object.
        /// </summary>
        private static unsafe GeneralStatusEventListener* AccountProviderEventsHandler_Listener;

        private static bool RegisteredEventListeners;
    }

    /// <summary>
    /// Holds the conference-added and conference-removed callbacks, each as an instance delegate
    /// plus a static Unmanaged-typed counterpart.
    /// </summary>
    public class ConferenceProviderEventsHandler
    {
        public OnConferenceAdded OnConferenceAdded;

        public OnConferenceRemoved OnConferenceRemoved;

        public ConferenceProviderEventsHandler()
        {
            OnConferenceAdded = null;
            OnConferenceRemoved = null;
        }

        /// <summary>
        /// Static, so assigning it affects the whole type rather than one handler object.
        /// </summary>
        public static OnConferenceAddedUnmanaged OnConferenceAddedManaged = null;

        public static OnConferenceRemovedUnmanaged OnConferenceRemovedManaged = null;
    }

    public partial class ConferenceProvider : ZHandle, IDisposable
    {
        /// <summary>
        /// Runs once before ConferenceProvider is first used, setting the listener to null and then
        /// recording the registration result.
        /// </summary>
        static unsafe ConferenceProvider()
        {
            ConferenceProviderEventsHandler_Listener = null;
            RegisteredEventListeners = RegisterEventListeners();
        }

        public ConferenceProvider()
        {
        }

        ~ConferenceProvider()
        {
            Dispose(disposing: false);
        }

        /// <summary>
        /// The disposing path: delPtr first, then cppRef is cleared, then KeepAlive stops early
        /// collection during the call.
        /// </summary>
        private unsafe void ReleaseOnDispose()
        {
            Module1.delPtr(cppRef);
            cppRef = null;
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseOnFinalize()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The native IConferenceProvider pointer released by both disposal paths.
        /// </summary>
        public unsafe ZDK.IConferenceProvider* cppRef;

        private static unsafe GeneralStatusEventListener* ConferenceProviderEventsHandler_Listener;

        private static bool RegisteredEventListeners;
    }

    /// <summary>
    /// Holds the DNS success and failure callbacks, with an instance field and a static
    /// Unmanaged-typed field for each.
    /// </summary>
    public class DNSRequestEventsHandler
    {
        public OnDnsResult OnDnsResult;

        public OnDnsFailed OnDnsFailed;

        public DNSRequestEventsHandler()
        {
            OnDnsResult = null;
            OnDnsFailed = null;
        }

        /// <summary>
        /// Shared by all DNSRequestEventsHandler instances and null at type load.
        /// </summary>
        public static OnDnsResultUnmanaged OnDnsResultManaged = null;

        public static OnDnsFailedUnmanaged OnDnsFailedManaged = null;
    }

    public partial class DNSRequest : ZHandle, IDisposable
    {
        /// <summary>
        /// Type initializer for DNSRequest: the listener pointer is nulled before
        /// RegisterEventListeners runs, and its bool result is kept.
        /// </summary>
        static unsafe DNSRequest()
        {
            DNSRequestEventsHandler_Listener = null;
            RegisteredEventListeners = RegisterEventListeners();
        }

        public DNSRequest()
        {
        }

        ~DNSRequest()
        {
            Dispose(disposing: false);
        }

        /// <summary>
        /// Releases the native request through delPtr, then clears cppRef so the field no longer
        /// holds that pointer.
        /// </summary>
        private unsafe void ReleaseOnDispose()
        {
            Module1.delPtr(cppRef);
            cppRef = null;
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseOnFinalize()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The native IDNSRequest pointer owned by this wrapper.
        /// </summary>
        public unsafe ZDK.IDNSRequest* cppRef;

        private static unsafe GeneralStatusEventListener* DNSRequestEventsHandler_Listener;

        private static bool RegisteredEventListeners;
    }

    /// <summary>
    /// A wrapper with no static constructor or listener fields. It only owns a native
    /// IDNSRequestProvider pointer and releases it with the shared dispose pattern.
    /// </summary>
    public class DNSRequestProvider : ZHandle, IDisposable
    {
        public DNSRequestProvider()
        {
        }

        ~DNSRequestProvider()
        {
            Dispose(disposing: false);
        }

        /// <summary>
        /// cppRef is passed as is to delPtr and then set to null.
        /// </summary>
        private unsafe void ReleaseOnDispose()
        {
            Module1.delPtr(cppRef);
            cppRef = null;
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseOnFinalize()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Whatever is stored here when Dispose() or the finalizer runs is handed to
        /// Module1.delPtr.
        /// </summary>
        public unsafe ZDK.IDNSRequestProvider* cppRef;
    }


    public partial class ContextConfiguration : ZHandle, IDisposable
    {
        /// <summary>
        /// A wrapper with no event registration. Its lifetime logic is only the dispose/finalize
        /// pair around cppRef.
        /// </summary>
        public ContextConfiguration()
        {
        }

        ~ContextConfiguration()
        {
            Dispose(disposing: false);
        }

        private unsafe void ReleaseOnDispose()
        {
            Module1.delPtr(cppRef);
            cppRef = null;
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseOnFinalize()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The native IContextConfiguration pointer, released on Dispose() or finalization.
        /// </summary>
        public unsafe ZDK.IContextConfiguration* cppRef;
    }

    /// <summary>
    /// An owner of a native ITLSConfiguration pointer, with no events. Disposal follows the same
    /// two paths as the other wrappers.
    /// </summary>
    public class TLSConfiguration : ZHandle, IDisposable
    {
        public TLSConfiguration()
        {
        }

        ~TLSConfiguration()
        {
            Dispose(disposing: false);
        }

        private unsafe void ReleaseOnDispose()
        {
            Module1.delPtr(cppRef);
            cppRef = null;
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseOnFinalize()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The pointer passed to delPtr by both ReleaseOnDispose and ReleaseOnFinalize.
        /// </summary>
        public unsafe ZDK.ITLSConfiguration* cppRef;
    }

    /// <summary>
    /// Owns a native IEncryptionConfiguration pointer and has no events or static state.
    /// </summary>
    public class EncryptionConfiguration : ZHandle, IDisposable
    {
        public EncryptionConfiguration()
        {
        }

        ~EncryptionConfiguration()
        {
            Dispose(disposing: false);
        }

        private unsafe void ReleaseOnDispose()
        {
            Module1.delPtr(cppRef);
            cppRef = null;
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseOnFinalize()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Cleared only on the Dispose() path. The finalizer path leaves it as it was.
        /// </summary>
        public unsafe ZDK.IEncryptionConfiguration* cppRef;
    }

    /// <summary>
    /// Owns a native ISound pointer. It is released once through Dispose(), or through the
    /// finalizer if Dispose() is never called.
    /// </summary>
    public class Sound : ZHandle, IDisposable
    {
        public Sound()
        {
        }

        ~Sound()
        {
            Dispose(disposing: false);
        }

        private unsafe void ReleaseOnDispose()
        {
            Module1.delPtr(cppRef);
            cppRef = null;
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseOnFinalize()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The native ISound pointer given to Module1.delPtr on release.
        /// </summary>
        public unsafe ZDK.ISound* cppRef;
    }

    /// <summary>
    /// Holds seven audio callbacks, covering level changes, device state and device errors. Each
    /// has an instance delegate that starts null and a static Unmanaged-typed field shared by the
    /// type.
    /// </summary>
    public class AudioEventsHandler
    {
        public OnInputLevelChange OnInputLevelChange;

        public OnOutputLevelChange OnOutputLevelChange;

        public OnRingLevelChange OnRingLevelChange;

        public OnEnergyLevelChange OnEnergyLevelChange;

        public OnDeviceStateChange OnDeviceStateChange;

        public OnDeviceError OnDeviceError;

        public OnDeviceOpenError OnDeviceOpenError;

        public AudioEventsHandler()
        {
            OnInputLevelChange = null;
            OnOutputLevelChange = null;
            OnRingLevelChange = null;
            OnEnergyLevelChange = null;
            OnDeviceStateChange = null;
            OnDeviceError = null;
            OnDeviceOpenError = null;
        }

        /// <summary>
        /// These seven static fields are type-wide slots, null when the type loads, and independent
        /// of any handler object's instance delegates.
        /// </summary>
        public static OnInputLevelChangeUnmanaged OnInputLevelChangeManaged = null;

        public static OnOutputLevelChangeUnmanaged OnOutputLevelChangeManaged = null;

        public static OnRingLevelChangeUnmanaged OnRingLevelChangeManaged = null;

        public static OnEnergyLevelChangeUnmanaged OnEnergyLevelChangeManaged = null;

        public static OnDeviceStateChangeUnmanaged OnDeviceStateChangeManaged = null;

        public static OnDeviceErrorUnmanaged OnDeviceErrorManaged = null;

        public static OnDeviceOpenErrorUnmanaged OnDeviceOpenErrorManaged = null;
    }

    public partial class AudioEndpointControl : ZHandle, IDisposable
    {
        /// <summary>
        /// Type initializer for AudioEndpointControl: it nulls the listener pointer and then stores
        /// the registration result.
        /// </summary>
        static unsafe AudioEndpointControl()
        {
            AudioEventsHandler_Listener = null;
            // Registration happens once per type here, not in the instance constructor, so
            // creating many controls does not repeat it.
            RegisteredEventListeners = RegisterEventListeners();
        }

        public AudioEndpointControl()
        {
        }

        ~AudioEndpointControl()
        {
            Dispose(disposing: false);
        }

        private unsafe void ReleaseOnDispose()
        {
            Module1.delPtr(cppRef);
            cppRef = null;
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseOnFinalize()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The native IAudioEndpointControl pointer this wrapper owns.
        /// </summary>
        public unsafe ZDK.IAudioEndpointControl* cppRef;

        /// <summary>
        /// Shared by all AudioEndpointControl objects and null before registration.
        /// </summary>
        private static unsafe GeneralStatusEventListener* AudioEventsHandler_Listener;

        private static bool RegisteredEventListeners;
    }

    /// <summary>
    /// Owns a native IVideoEndpointControl pointer. It has no static constructor and no listener
    /// fields.
    /// </summary>
    public class VideoEndpointControl : ZHandle, IDisposable
    {
        public VideoEndpointControl()
        {
        }

        ~VideoEndpointControl()
        {
            Dispose(disposing: false);
        }

        private unsafe void ReleaseOnDispose()
        {
            Module1.delPtr(cppRef);
            cppRef = null;
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseOnFinalize()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The value here at disposal time is what delPtr receives.
        /// </summary>
        public unsafe ZDK.IVideoEndpointControl* cppRef;
    }

    /// <summary>
    /// Owns a native IRingBackToneControl pointer and uses the common dispose/finalize pair.
    /// </summary>
    public class RingBackToneControl : ZHandle, IDisposable
    {
        public RingBackToneControl()
        {
        }

        ~RingBackToneControl()
        {
            Dispose(disposing: false);
        }

        private unsafe void ReleaseOnDispose()
        {
            Module1.delPtr(cppRef);
            cppRef = null;
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseOnFinalize()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Cleared after delPtr on the Dispose() path only.
        /// </summary>
        public unsafe ZDK.IRingBackToneControl* cppRef;
    }

    /// <summary>
    /// Owns a native ILog pointer, with no events.
    /// </summary>
    public class Log : ZHandle, IDisposable
    {
        public Log()
        {
        }

        ~Log()
        {
            Dispose(disposing: false);
        }

        private unsafe void ReleaseOnDispose()
        {
            Module1.delPtr(cppRef);
            cppRef = null;
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseOnFinalize()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The native ILog pointer released through Module1.delPtr.
        /// </summary>
        public unsafe ZDK.ILog* cppRef;
    }

    public partial class ProxyConfig : ZHandle, IDisposable
    {
        /// <summary>
        /// A wrapper for a native IProxyConfig pointer. It has no event registration.
        /// </summary>
        public ProxyConfig()
        {
        }

        ~ProxyConfig()
        {
            Dispose(disposing: false);
        }

        private unsafe void ReleaseOnDispose()
        {
            Module1.delPtr(cppRef);
            cppRef = null;
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseOnFinalize()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The pointer freed by both disposal paths. Dispose() also sets it to null.
        /// </summary>
        public unsafe ZDK.IProxyConfig* cppRef;
    }

    public partial class ProxyManager : ZHandle, IDisposable
    {
        /// <summary>
        /// A wrapper for a native IProxyManager pointer, released with the same dispose/finalize
        /// split.
        /// </summary>
        public ProxyManager()
        {
        }

        ~ProxyManager()
        {
            Dispose(disposing: false);
        }

        private unsafe void ReleaseOnDispose()
        {
            Module1.delPtr(cppRef);
            cppRef = null;
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseOnFinalize()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The native IProxyManager pointer owned by this wrapper.
        /// </summary>
        public unsafe ZDK.IProxyManager* cppRef;
    }

    /// <summary>
    /// Owns a native ISecureCertData pointer and has no events.
    /// </summary>
    public class SecureCertData : ZHandle, IDisposable
    {
        public SecureCertData()
        {
        }

        ~SecureCertData()
        {
            Dispose(disposing: false);
        }

        private unsafe void ReleaseOnDispose()
        {
            Module1.delPtr(cppRef);
            cppRef = null;
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseOnFinalize()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Passed to delPtr on release and nulled only when Dispose() is called explicitly.
        /// </summary>
        public unsafe ZDK.ISecureCertData* cppRef;
    }

    /// <summary>
    /// Holds the context certificate-status and activation-completed callbacks, each with an
    /// instance delegate and a static Unmanaged-typed field.
    /// </summary>
    public class ContextEventsHandler
    {
        public OnContextSecureCertStatus OnContextSecureCertStatus;

        public OnContextActivationCompleted OnContextActivationCompleted;

        public ContextEventsHandler()
        {
            OnContextSecureCertStatus = null;
            OnContextActivationCompleted = null;
        }

        /// <summary>
        /// Static slots shared by every ContextEventsHandler, both null at type load.
        /// </summary>
        public static OnContextSecureCertStatusUnmanaged OnContextSecureCertStatusManaged = null;

        public static OnContextActivationCompletedUnmanaged OnContextActivationCompletedManaged = null;
    }

    public partial class Context : ZHandle, IDisposable
    {
        /// <summary>
        /// Type initializer for Context. It nulls the listener pointer and then records what
        /// RegisterEventListeners returned.
        /// </summary>
        static unsafe Context()
        {
            ContextEventsHandler_Listener = null;
            RegisteredEventListeners = RegisterEventListeners();
        }

        public Context()
        {
        }

        /// <summary>
        /// Calls Dispose(false), which has an empty body in this class, so finalizing a Context
        /// runs no release.
        /// </summary>
        ~Context()
        {
            Dispose(disposing: false);
        }

        /// <summary>
        /// Unlike the other wrappers, this Dispose(bool) has no body and does not call delPtr in
        /// either branch, so cppRef is never passed to delPtr or cleared by this class.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        /// <summary>
        /// With Dispose(bool) empty, calling this only suppresses the finalizer and keeps the
        /// object alive until the call returns.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The native IContext pointer. No code in this class releases or clears it.
        /// </summary>
        public unsafe ZDK.IContext* cppRef;

        /// <summary>
        /// A static listener pointer shared across all Context objects and nulled once.
        /// </summary>
        private static unsafe GeneralStatusEventListener* ContextEventsHandler_Listener;

        private static bool RegisteredEventListeners;
    }

    /// <summary>
    /// Holds five call-request callbacks: accept, reject, hold, resume and end. Each has an
    /// instance delegate and a static Unmanaged-typed counterpart.
    /// </summary>
    public class OSCallCordinatorEventsHandler
    {
        public OnAcceptCallRequest OnAcceptCallRequest;

        public OnRejectCallRequest OnRejectCallRequest;

        public OnHoldCallRequest OnHoldCallRequest;

        public OnResumeCallRequest OnResumeCallRequest;

        public OnEndCallRequest OnEndCallRequest;

        public OSCallCordinatorEventsHandler()
        {
            OnAcceptCallRequest = null;
            OnRejectCallRequest = null;
            OnHoldCallRequest = null;
            OnResumeCallRequest = null;
            OnEndCallRequest = null;
        }

        /// <summary>
        /// These five static fields are shared by the whole type and start null, separate from any
        /// instance's delegates.
        /// </summary>
        public static OnAcceptCallRequestUnmanaged OnAcceptCallRequestManaged = null;

        public static OnRejectCallRequestUnmanaged OnRejectCallRequestManaged = null;

        public static OnHoldCallRequestUnmanaged OnHoldCallRequestManaged = null;

        public static OnResumeCallRequestUnmanaged OnResumeCallRequestManaged = null;

        public static OnEndCallRequestUnmanaged OnEndCallRequestManaged = null;
    }

    public partial class OSCallRepresentative : ZHandle, IDisposable
    {
        /// <summary>
        /// Type initializer for OSCallRepresentative. It nulls the coordinator listener pointer,
        /// then stores the registration result once for the type.
        /// </summary>
        static unsafe OSCallRepresentative()
        {
            OSCallCordinatorEventsHandler_Listener = null;
            RegisteredEventListeners = RegisterEventListeners();
        }

        public OSCallRepresentative()
        {
        }

        ~OSCallRepresentative()
        {
            Dispose(disposing: false);
        }

        /// <summary>
        /// Passes cppRef to delPtr, then clears it. KeepAlive prevents collection until the native
        /// call returns.
        /// </summary>
        private unsafe void ReleaseOnDispose()
        {
            Module1.delPtr(cppRef);
            cppRef = null;
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseOnFinalize()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The native IOSCallRepresentative pointer this wrapper owns.
        /// </summary>
        public unsafe ZDK.IOSCallRepresentative* cppRef;

        /// <summary>
        /// One listener pointer for the whole OSCallRepresentative type, set to null in the static
        /// constructor.
        /// </summary>
        private static unsafe GeneralStatusEventListener* OSCallCordinatorEventsHandler_Listener;

        private static bool RegisteredEventListeners;
    }

    /// <summary>
    /// Owns a native IOSCallCoordinator pointer and has no static constructor or listeners.
    /// </summary>
    public class OSCallCoordinator : ZHandle, IDisposable
    {
        public OSCallCoordinator()
        {
        }

        ~OSCallCoordinator()
        {
            Dispose(disposing: false);
        }

        private unsafe void ReleaseOnDispose()
        {
            Module1.delPtr(cppRef);
            cppRef = null;
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseOnFinalize()
        {
            Module1.delPtr(cppRef);
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseOnDispose();
            else
                ReleaseOnFinalize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The native IOSCallCoordinator pointer handed to delPtr on release.
        /// </summary>
        public unsafe ZDK.IOSCallCoordinator* cppRef;
    }

    /// <summary>
    /// Has no fields or callbacks of any kind, and its constructor does nothing.
    /// </summary>
    public class VideoSinkEventsHandler
    {
        public VideoSinkEventsHandler()
        {
        }
    }
}
