/*
 * Declares the application server's Windows performance counters as ten categories and builds one
 * static CounterRegistration for each. Each category pairs a public registration field with a
 * private GlobalCounterInfo array. Every array entry gives a counter name, a display name, help
 * text and a System.Diagnostics counter type. C# runs these array initializers in text order
 * before the static constructor body, and the constructor then hands each array to its
 * registration with a category name, a help string and a flag. Other code reaches the counters
 * through the public fields, and CountersType forwards a static setting of CounterRegistration.
 */
using ZalriRex.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ZalriRex.ApplicationServer.Diagnostics {
    /// <summary>
    /// Everything useful here is static, so an instance created through the empty constructor
    /// carries no state of its own.
    /// </summary>
    public class PerformanceCounters {
        /// <summary>
        /// The static constructor assigns this. C# runs that constructor before the first access to
        /// any static member, so readers never see it unassigned. The field is not readonly, so any
        /// code can still replace it.
        /// </summary>
        public static ZalriRex.Tools.Diagnostics.CounterRegistration CommonCounters;

        #region .ctor

        /// <summary>
        /// Has no body; the counters do not depend on any instance being created.
        /// </summary>
        public PerformanceCounters() {
        }

        #endregion

        #region Counter definitions

        /// <summary>
        /// RequestsPerSec is a rate counter: the reported value is the change in its raw count
        /// divided by the elapsed time between samples, so 50 increments over 5 seconds show
        /// 10/sec. UpTimeCounter is an ElapsedTime counter, so its reported value is the time since
        /// the raw value, not a count. The other three report their raw value as it stands at
        /// sample time.
        /// </summary>
        static private ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] CommonCountersInfo = new ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] {
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("RequestsPerSec", "Received requests/sec", "Number of client requests received per second", PerformanceCounterType.RateOfCountsPerSecond32),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("ActiveSessions", "Active sessions", "", PerformanceCounterType.NumberOfItems32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("QueuedRequests", "Queued requests", "", PerformanceCounterType.NumberOfItems32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("AsyncRequests", "Asynchronous requests", "", PerformanceCounterType.NumberOfItems32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("UpTimeCounter", "Up time", "", PerformanceCounterType.ElapsedTime ),
        };

        /// <summary>
        /// Assigned in the static constructor from UdpCountersInfo, with the flag false.
        /// </summary>
        public static ZalriRex.Tools.Diagnostics.CounterRegistration UdpCounters;
        /// <summary>
        /// Holds two NumberOfItems32 gauges and one rate counter. DroppedRetransmissionsCounter
        /// therefore reports a per-second rate, while the other two report their current raw
        /// values.
        /// </summary>
        static private ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] UdpCountersInfo = new ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] {
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("UdpProcessingCounter", "Processing Queue Length", "Number of client requests received per second", PerformanceCounterType.NumberOfItems32),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("RetransmitsSizeCounter", "Retransmissions collection size", "", PerformanceCounterType.NumberOfItems32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("DroppedRetransmissionsCounter", "Dropped retransmissions/sec", "", PerformanceCounterType.RateOfCountsPerSecond32 ),
        };

        /// <summary>
        /// Assigned in the static constructor from ChannelCountersInfo; this is one of the four
        /// registrations created with the flag true.
        /// </summary>
        public static ZalriRex.Tools.Diagnostics.CounterRegistration ChannelCounters;
        /// <summary>
        /// A single gauge, so this category exposes only ConnectedClientCounter.
        /// </summary>
        static private ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] ChannelCountersInfo = new ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] {
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("ConnectedClientCounter", "Connected clients", "Number of active clients", PerformanceCounterType.NumberOfItems32)
        };

        public static ZalriRex.Tools.Diagnostics.CounterRegistration AsyncChannelCounters;
        /// <summary>
        /// Covers two resources, send argument objects and buffers, with the same four-counter
        /// pattern each. Allocated and Free are gauges read as current values. Push and Pop are
        /// rates, so a raw count rising from 200 to 260 over 3 seconds reads as 20/sec. The two
        /// accept counters follow the same split: the queue length is a gauge and AcceptCounter is
        /// a rate.
        /// </summary>
        static private ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] AsyncChannelCountersInfo = new ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] {
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("ClientQueueLengthCounter", "Transmit queue length", "", PerformanceCounterType.NumberOfItems32),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("AsyncSendArgsAllocatedCounter", "IOCP transactions allocated", "", PerformanceCounterType.NumberOfItems32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("AsyncSendArgsFreeCounter", "IOCP transactions available", "", PerformanceCounterType.NumberOfItems32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("AsyncSendArgsPushCounter", "IOCP transactions requested/sec", "", PerformanceCounterType.RateOfCountsPerSecond32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("AsyncSendArgsPopCounter", "IOCP transactions freed/sec", "", PerformanceCounterType.RateOfCountsPerSecond32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("AsyncBufferAllocatedCounter", "IOCP data blocks allocated", "", PerformanceCounterType.NumberOfItems32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("AsyncBufferFreeCounter", "IOCP data blocks available", "", PerformanceCounterType.NumberOfItems32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("AsyncBufferPushCounter", "IOCP data blocks requested/sec", "", PerformanceCounterType.RateOfCountsPerSecond32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("AsyncBufferPopCounter", "IOCP data blocks freed/sec", "", PerformanceCounterType.RateOfCountsPerSecond32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("AcceptQueueLengthCounter", "Pending connection requests", "", PerformanceCounterType.NumberOfItems32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("AcceptCounter", "Connection requests/sec", "", PerformanceCounterType.RateOfCountsPerSecond32 ),
        };

        /// <summary>
        /// Assigned in the static constructor from SipInstancesCountersInfo, with the flag true.
        /// </summary>
        public static ZalriRex.Tools.Diagnostics.CounterRegistration SipInstanceCounters;
        /// <summary>
        /// All nineteen entries are NumberOfItems32, so each reports the raw value that was last
        /// set rather than a rate. Counter names must be unique within one category, and this array
        /// is the longest place where a repeated name could slip in.
        /// </summary>
        static private ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] SipInstancesCountersInfo = new ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] {
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("SipCallsCounter", "Calls count", "Number of calls currently connected", PerformanceCounterType.NumberOfItems32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("DevicesCounter", "Devices count", "", PerformanceCounterType.NumberOfItems32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("ActiveRegistrationCounter", "Active registrations", "", PerformanceCounterType.NumberOfItems32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("SipConversationsCounter", "Conversations count", "", PerformanceCounterType.NumberOfItems32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("ActiveTransactionCounter", "Active transactions", "", PerformanceCounterType.NumberOfItems32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("SipTransportSenderCounter", "Transport layer sender queue size", "", PerformanceCounterType.NumberOfItems32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("SipTransportDelayedSenderCounter", "Transport layer delayed sender queue size", "", PerformanceCounterType.NumberOfItems32 ),
			new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("SipTransportReceiverCounter", "Transport layer receiver queue size", "", PerformanceCounterType.NumberOfItems32 ),
			new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("ClientTransactionCounter", "Client transaction queue length", "", PerformanceCounterType.NumberOfItems32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("ServerTransactionCounter", "Server transaction queue length", "", PerformanceCounterType.NumberOfItems32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("SipServerQueueLength", "Server queue length", "", PerformanceCounterType.NumberOfItems32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("ServerInviteTransactionCounter", "Server invite transaction queue length", "", PerformanceCounterType.NumberOfItems32 ),
			new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("ClientInviteTransactionCounter", "Client invite transaction queue length", "", PerformanceCounterType.NumberOfItems32 ),
			new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("ServerNonInviteTransactionCounter", "Server non invite transaction queue length", "", PerformanceCounterType.NumberOfItems32 ),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("ClientNonInviteTransactionCounter", "Client non invite transaction queue length", "", PerformanceCounterType.NumberOfItems32 ),
			new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("ServerInviteTransactionsTimerCounter", "Server invite transaction timer queue length", "", PerformanceCounterType.NumberOfItems32 ),
			new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("ServerNonInviteTransactionsTimerCounter", "Server non invite transaction timer queue length", "", PerformanceCounterType.NumberOfItems32 ),
			new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("ClientInviteTransactionsTimerCounter", "Client invite transaction timer queue length", "", PerformanceCounterType.NumberOfItems32 ),
			new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("ClientNonInviteTransactionsTimerCounter", "Client non invite transaction timer queue length", "", PerformanceCounterType.NumberOfItems32 )
		};

        public static ZalriRex.Tools.Diagnostics.CounterRegistration HttpCounters;
        /// <summary>
        /// The display names "Server queue length" and "Requests processed/sec" also occur in other
        /// categories. That is allowed because each array is registered under its own category
        /// name.
        /// </summary>
        static private ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] HttpCountersInfo = new ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] {
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("HttpServerQueueLength", "Server queue length", "", PerformanceCounterType.NumberOfItems32 ),
			new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("HttpServerProcessingCounter", "Requests processed/sec", "", PerformanceCounterType.RateOfCountsPerSecond32 )
        };

        public static ZalriRex.Tools.Diagnostics.CounterRegistration ReportingCounters;
        /// <summary>
        /// Has the same shape as HttpCountersInfo, with one gauge for queue length and one
        /// per-second rate, but it is registered under a separate category.
        /// </summary>
        static private ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] ReportingCountersInfo = new ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] {
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("ReportingQueueLength", "Reporting queue length", "", PerformanceCounterType.NumberOfItems32 ),
			new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("ReportingProcessingCounter", "Requests processed/sec", "", PerformanceCounterType.RateOfCountsPerSecond32 )
        };

        public static ZalriRex.Tools.Diagnostics.CounterRegistration AcdCounters;
        /// <summary>
        /// Licenses and LicensesInUse are both plain gauges. Neither value is derived from the
        /// other here; each is set on its own.
        /// </summary>
        static private ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] AcdCountersInfo = new ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] {
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("Licenses", "Licenses", "", PerformanceCounterType.NumberOfItems32),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("LicensesInUse", "Licenses in use", "", PerformanceCounterType.NumberOfItems32),
        };

        public static ZalriRex.Tools.Diagnostics.CounterRegistration AcdWaitingCounters;
        /// <summary>
        /// Holds a single gauge, registered with the flag true, unlike AcdCountersInfo, which is
        /// registered with false.
        /// </summary>
        static private ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] AcdWaitingCountersInfo = new ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] {
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("ContactsWaiting", "Contacts waiting", "", PerformanceCounterType.NumberOfItems32),
        };

        /// <summary>
        /// The dialer's counters, one instance per activity (its ActivityEngine binds them).
        /// </summary>
        public static ZalriRex.Tools.Diagnostics.CounterRegistration DialerInstancesCounters;
        /// <summary>
        /// Three gauges registered under the Dialer Activities category, with the flag true.
        /// </summary>
        static private ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] DialerInstancesCountersInfo = new ZalriRex.Tools.Diagnostics.GlobalCounterInfo[] {
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("UnlockedDialingCounter", "Dials without agent", "", PerformanceCounterType.NumberOfItems32),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("LockedDialingCounter", "Dials for a locked agent", "", PerformanceCounterType.NumberOfItems32),
            new ZalriRex.Tools.Diagnostics.GlobalCounterInfo("LinesInUseCounter", "Lines in use", "", PerformanceCounterType.NumberOfItems32),
        };

        #endregion

        /// <summary>
        /// Each Info array referenced below is a static field initializer. C# runs those
        /// initializers before this body, so no array is null when it is passed in.
        /// </summary>
        static PerformanceCounters() {
            // The third argument is true for exactly four registrations, Channels, SIP Instances,
            // ACD Queues and Dialer Activities, and false for the other six.
            CommonCounters = new ZalriRex.Tools.Diagnostics.CounterRegistration("ZalriRex Application Server", "No help available", false, CommonCountersInfo);
            UdpCounters = new ZalriRex.Tools.Diagnostics.CounterRegistration("ZalriRex UDP service", "No help available", false, UdpCountersInfo);
            ChannelCounters = new ZalriRex.Tools.Diagnostics.CounterRegistration("ZalriRex Channels", "No help available", true, ChannelCountersInfo);
            AsyncChannelCounters = new ZalriRex.Tools.Diagnostics.CounterRegistration("ZalriRex Asynchronous Channels", "No help available", false, AsyncChannelCountersInfo);
            SipInstanceCounters = new ZalriRex.Tools.Diagnostics.CounterRegistration("ZalriRex SIP Instances", "No help available", true, SipInstancesCountersInfo);
            HttpCounters = new ZalriRex.Tools.Diagnostics.CounterRegistration("ZalriRex HTTP Server", "No help available", false, HttpCountersInfo);
            ReportingCounters = new ZalriRex.Tools.Diagnostics.CounterRegistration("ZalriRex Reporting Server", "No help available", false, ReportingCountersInfo);
            AcdCounters = new ZalriRex.Tools.Diagnostics.CounterRegistration("ZalriRex ACD", "No help available", false, AcdCountersInfo);
            AcdWaitingCounters = new ZalriRex.Tools.Diagnostics.CounterRegistration("ZalriRex ACD Queues", "No help available", true, AcdWaitingCountersInfo);
            // This is the last of the ten registrations. Adding a category takes a new public
            // field, a new Info array and a matching line here.
            DialerInstancesCounters = new ZalriRex.Tools.Diagnostics.CounterRegistration("ZalriRex Dialer Activities", "No help available", true, DialerInstancesCountersInfo);
        }

        #region Static properties

        /// <summary>
        /// Reading or setting this property is an access to a static member, so it first triggers
        /// the static constructor. All ten registrations are therefore already built before a new
        /// type is stored.
        /// </summary>
        public static Type CountersType {
            // Returns the value held statically on CounterRegistration, so it matches what any
            // other code sees through that class.
            get { return ZalriRex.Tools.Diagnostics.CounterRegistration.InternalCountersType; }
            // Writes straight to CounterRegistration's static setting. The change therefore
            // applies process-wide, not just to this class.
            set { ZalriRex.Tools.Diagnostics.CounterRegistration.InternalCountersType = value; }
        }

        #endregion
    }
}
