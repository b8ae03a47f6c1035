/*
 * Keeps inbound contact statistics. InboundHistory stores running totals, as counts and TimeSpan
 * durations, and for each one tracks the highest value assigned since its peak was last read.
 * Inbound holds SLA settings next to real-time, history and production objects. Every total setter
 * raises the inherited Update flag only when the value changes, then stores it and lifts the
 * matching peak field if the new value is larger. Each peak getter returns the stored peak and
 * resets it to the current total, so a peak covers the interval between two reads and reading it
 * has a side effect.
 */
using System;
using ZalriRex.Statistics;
using ZalriRex.Supervision;

namespace ZalriRex.Statistics
{
    /// <summary>
    /// Marked both for .NET serialization and for the dispatcher serializer, with a key name and a
    /// prefix. Every public property is tagged as a dispatcher field, and most peak properties are
    /// additionally flagged with PeakValue. Instances are created by Inbound's constructor and
    /// reached through Inbound.History.
    /// </summary>
    [Serializable]
    [DispatcherSerializable ( KeyName = "@@History", Prefix = "History" )]
    public class InboundHistory : SupervisionBaseClass
    {
        /// <summary>
        /// Each current total is a plain field backed by a property further down, and most counts
        /// are paired with a TimeSpan of the same name plus a Time suffix. Every one of these
        /// fields has a Peak counterpart below that its setter keeps at or above the highest value
        /// assigned since the last peak read.
        /// </summary>
        private int m_Receieved;
        private TimeSpan m_ReceievedTime;
        private int m_Closed;
        private TimeSpan m_ClosedTime;
        private int m_EndInSystemProcessing;
        private TimeSpan m_EndInSystemProcessingTime;
        private int m_EndInIvr;
        private TimeSpan m_EndInIvrTime;
        private int m_IvrFinish;
        private TimeSpan m_IvrFinishTime;
        private int m_IvrAbandon;
        private TimeSpan m_IvrAbandonTime;
        private int m_Abandoned;
        private TimeSpan m_AbandonedTime;
        private int m_HandledByAgent;
        private TimeSpan m_HandledByAgentTime;
        /// <summary>
        /// These two overflow counts have no TimeSpan partner, unlike most of the totals above
        /// them.
        /// </summary>
        private int m_OverflowedCount;
        private int m_OverflowedContact;
        private int m_Waiting;
        private TimeSpan m_WaitingTime;
        private int m_Direct;
        private TimeSpan m_DirectTime;
        private int m_Transfer;
        private TimeSpan m_TransferTime;

        /// <summary>
        /// The message counters are counts only and have no duration fields.
        /// </summary>
        private int m_ContactMsgSend;
        private int m_ContactMsgReceived;

        /// <summary>
        /// SLA figures are stored as int here, although the matching peak fields for the two ratios
        /// are double.
        /// </summary>
        private int m_Sla_HandledInTime;
        private int m_Sla_RatioToHandle;
        private int m_Sla_RatioHandledInTime;


        /// <summary>
        /// All peak fields start at zero or TimeSpan.Zero through default initialisation. If a
        /// total is only ever assigned values at or below zero, its peak stays at zero until a peak
        /// read copies the total into it. For example, setting Receieved to -2 leaves
        /// m_PeakReceieved at 0, and reading PeakReceieved then returns 0 and sets the peak to -2.
        /// </summary>
        private int m_PeakReceieved;
        private TimeSpan m_PeakReceievedTime;
        private int m_PeakClosed;
        private TimeSpan m_PeakClosedTime;
        private int m_PeakEndInSystemProcessing;
        private TimeSpan m_PeakEndInSystemProcessingTime;
        private int m_PeakEndInIvr;
        private TimeSpan m_PeakEndInIvrTime;
        private int m_PeakIvrFinish;
        private TimeSpan m_PeakIvrFinishTime;
        private int m_PeakIvrAbandon;
        private TimeSpan m_PeakIvrAbandonTime;
        private int m_PeakAbandoned;
        private TimeSpan m_PeakAbandonedTime;
        private int m_PeakHandledByAgent;
        private TimeSpan m_PeakHandledByAgentTime;
        private int m_PeakOverflowedCount;
        private int m_PeakOverflowedContact;
        private int m_PeakWaiting;
        private TimeSpan m_PeakWaitingTime;
        private int m_PeakDirect;
        private TimeSpan m_PeakDirectTime;
        private int m_PeakTransfer;
        private TimeSpan m_PeakTransferTime;
        private int m_PeakContactMsgSend;
        private int m_PeakContactMsgReceived;

        private int m_PeakSla_HandledInTime;
        /// <summary>
        /// These double peaks are compared against and reset from int totals, which C# widens to
        /// double implicitly, so they only ever hold whole-number values.
        /// </summary>
        private double m_PeakSla_RatioToHandle;
        private double m_PeakSla_RatioHandledInTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="InboundHistory" /> class.
        /// </summary>
        public InboundHistory()
        {
        }

        #region "Total"

        /// <summary>
        /// The same setter shape is repeated for every total in this region: flag the change, store
        /// the value, then raise the peak.
        /// </summary>
        [DispatcherSerializableField]
        public int Receieved
        {
            get { return m_Receieved; }
            set
            {
                // Update is raised only when the value really differs. Assigning the same number
                // leaves the flag as it was, and this setter never clears it, so clearing is left
                // to whatever consumes the flag.
                if (m_Receieved != value)
                {
                    Update = true;
                }
                // The assignment runs even when the value is equal, which has no effect but keeps
                // the code free of an else branch.
                m_Receieved = value;
                // A strict comparison is used, so an equal value leaves the peak alone. For
                // example, with the peak at 5, setting 8 lifts the peak to 8, and then setting 3
                // leaves it at 8 while Receieved reads 3.
                if (m_PeakReceieved < value)
                {
                    m_PeakReceieved = value;
                }
            }
        }

        /// <summary>
        /// TimeSpan values are compared by ticks, both for the change check and for the peak check.
        /// </summary>
        [DispatcherSerializableField]
        public TimeSpan ReceievedTime
        {
            get { return m_ReceievedTime; }
            set
            {
                if (m_ReceievedTime != value)
                {
                    Update = true;
                }
                m_ReceievedTime = value;
                // For example, setting 00:02:00 and then 00:01:30 leaves the peak at 00:02:00
                // until PeakReceievedTime is read.
                if (m_PeakReceievedTime < value)
                {
                    m_PeakReceievedTime = value;
                }
            }
        }

        /// <summary>
        /// The count of closed contacts follows the same flag-store-peak sequence as Receieved.
        /// </summary>
        [DispatcherSerializableField]
        public int Closed
        {
            get { return m_Closed; }
            set
            {
                if (m_Closed != value)
                {
                    Update = true;
                }
                m_Closed = value;
                // Nothing ties Closed to Receieved, so the two totals and their peaks move
                // independently of each other.
                if (m_PeakClosed < value)
                {
                    m_PeakClosed = value;
                }
            }
        }

        [DispatcherSerializableField]
        public TimeSpan ClosedTime
        {
            get { return m_ClosedTime; }
            set
            {
                if (m_ClosedTime != value)
                {
                    Update = true;
                }
                m_ClosedTime = value;
                if (m_PeakClosedTime < value)
                {
                    m_PeakClosedTime = value;
                }
            }
        }

        /// <summary>
        /// This count follows the same pattern, and its peak is kept in
        /// m_PeakEndInSystemProcessing.
        /// </summary>
        [DispatcherSerializableField]
        public int EndInSystemProcessing
        {
            get { return m_EndInSystemProcessing; }
            set
            {
                if (m_EndInSystemProcessing != value)
                {
                    Update = true;
                }
                m_EndInSystemProcessing = value;
                if (m_PeakEndInSystemProcessing < value)
                {
                    m_PeakEndInSystemProcessing = value;
                }
            }
        }

        /// <summary>
        /// The paired duration for the count above, peaked by tick comparison.
        /// </summary>
        [DispatcherSerializableField]
        public TimeSpan EndInSystemProcessingTime
        {
            get { return m_EndInSystemProcessingTime; }
            set
            {
                if (m_EndInSystemProcessingTime != value)
                {
                    Update = true;
                }
                m_EndInSystemProcessingTime = value;
                if (m_PeakEndInSystemProcessingTime < value)
                {
                    m_PeakEndInSystemProcessingTime = value;
                }
            }
        }

        /// <summary>
        /// The same setter pattern, with the peak in m_PeakEndInIvr.
        /// </summary>
        [DispatcherSerializableField]
        public int EndInIvr
        {
            get { return m_EndInIvr; }
            set
            {
                if (m_EndInIvr != value)
                {
                    Update = true;
                }
                m_EndInIvr = value;
                if (m_PeakEndInIvr < value)
                {
                    m_PeakEndInIvr = value;
                }
            }
        }

        /// <summary>
        /// The duration paired with EndInIvr.
        /// </summary>
        [DispatcherSerializableField]
        public TimeSpan EndInIvrTime
        {
            get { return m_EndInIvrTime; }
            set
            {
                if (m_EndInIvrTime != value)
                {
                    Update = true;
                }
                m_EndInIvrTime = value;
                if (m_PeakEndInIvrTime < value)
                {
                    m_PeakEndInIvrTime = value;
                }
            }
        }

        /// <summary>
        /// The same setter pattern, with the peak in m_PeakIvrFinish.
        /// </summary>
        [DispatcherSerializableField]
        public int IvrFinish
        {
            get { return m_IvrFinish; }
            set
            {
                if (m_IvrFinish != value)
                {
                    Update = true;
                }
                m_IvrFinish = value;
                if (m_PeakIvrFinish < value)
                {
                    m_PeakIvrFinish = value;
                }
            }
        }

        /// <summary>
        /// The duration paired with IvrFinish.
        /// </summary>
        [DispatcherSerializableField]
        public TimeSpan IvrFinishTime
        {
            get { return m_IvrFinishTime; }
            set
            {
                if (m_IvrFinishTime != value)
                {
                    Update = true;
                }
                m_IvrFinishTime = value;
                if (m_PeakIvrFinishTime < value)
                {
                    m_PeakIvrFinishTime = value;
                }
            }
        }

        /// <summary>
        /// The same setter pattern, with the peak in m_PeakIvrAbandon.
        /// </summary>
        [DispatcherSerializableField]
        public int IvrAbandon
        {
            get { return m_IvrAbandon; }
            set
            {
                if (m_IvrAbandon != value)
                {
                    Update = true;
                }
                m_IvrAbandon = value;
                if (m_PeakIvrAbandon < value)
                {
                    m_PeakIvrAbandon = value;
                }
            }
        }

        /// <summary>
        /// The duration paired with IvrAbandon.
        /// </summary>
        [DispatcherSerializableField]
        public TimeSpan IvrAbandonTime
        {
            get { return m_IvrAbandonTime; }
            set
            {
                if (m_IvrAbandonTime != value)
                {
                    Update = true;
                }
                m_IvrAbandonTime = value;
                if (m_PeakIvrAbandonTime < value)
                {
                    m_PeakIvrAbandonTime = value;
                }
            }
        }

        /// <summary>
        /// The same setter pattern, with the peak in m_PeakAbandoned.
        /// </summary>
        [DispatcherSerializableField]
        public int Abandoned
        {
            get { return m_Abandoned; }
            set
            {
                if (m_Abandoned != value)
                {
                    Update = true;
                }
                m_Abandoned = value;
                if (m_PeakAbandoned < value)
                {
                    m_PeakAbandoned = value;
                }
            }
        }

        /// <summary>
        /// The duration paired with Abandoned.
        /// </summary>
        [DispatcherSerializableField]
        public TimeSpan AbandonedTime
        {
            get { return m_AbandonedTime; }
            set
            {
                if (m_AbandonedTime != value)
                {
                    Update = true;
                }
                m_AbandonedTime = value;
                if (m_PeakAbandonedTime < value)
                {
                    m_PeakAbandonedTime = value;
                }
            }
        }

        /// <summary>
        /// The same setter pattern, with the peak in m_PeakHandledByAgent.
        /// </summary>
        [DispatcherSerializableField]
        public int HandledByAgent
        {
            get { return m_HandledByAgent; }
            set
            {
                if (m_HandledByAgent != value)
                {
                    Update = true;
                }
                m_HandledByAgent = value;
                if (m_PeakHandledByAgent < value)
                {
                    m_PeakHandledByAgent = value;
                }
            }
        }

        /// <summary>
        /// The duration paired with HandledByAgent.
        /// </summary>
        [DispatcherSerializableField]
        public TimeSpan HandledByAgentTime
        {
            get { return m_HandledByAgentTime; }
            set
            {
                if (m_HandledByAgentTime != value)
                {
                    Update = true;
                }
                m_HandledByAgentTime = value;
                if (m_PeakHandledByAgentTime < value)
                {
                    m_PeakHandledByAgentTime = value;
                }
            }
        }

        /// <summary>
        /// This overflow count has a peak but no duration.
        /// </summary>
        [DispatcherSerializableField]
        public int OverflowedCount
        {
            get { return m_OverflowedCount; }
            set
            {
                if (m_OverflowedCount != value)
                {
                    Update = true;
                }
                m_OverflowedCount = value;
                if (m_PeakOverflowedCount < value)
                {
                    m_PeakOverflowedCount = value;
                }
            }
        }

        /// <summary>
        /// A second overflow count, kept separately from OverflowedCount, with its own peak and no
        /// duration.
        /// </summary>
        [DispatcherSerializableField]
        public int OverflowedContact
        {
            get { return m_OverflowedContact; }
            set
            {
                if (m_OverflowedContact != value)
                {
                    Update = true;
                }
                m_OverflowedContact = value;
                if (m_PeakOverflowedContact < value)
                {
                    m_PeakOverflowedContact = value;
                }
            }
        }

        /// <summary>
        /// Waiting can go down as well as up, which is where the peak differs most from the total.
        /// For example, assigning 3, then 7, then 2 leaves Waiting at 2 and the peak at 7.
        /// </summary>
        [DispatcherSerializableField]
        public int Waiting
        {
            get { return m_Waiting; }
            set
            {
                if (m_Waiting != value)
                {
                    Update = true;
                }
                m_Waiting = value;
                if (m_PeakWaiting < value)
                {
                    m_PeakWaiting = value;
                }
            }
        }

        /// <summary>
        /// The duration paired with Waiting, peaked the same way.
        /// </summary>
        [DispatcherSerializableField]
        public TimeSpan WaitingTime
        {
            get { return m_WaitingTime; }
            set
            {
                if (m_WaitingTime != value)
                {
                    Update = true;
                }
                m_WaitingTime = value;
                if (m_PeakWaitingTime < value)
                {
                    m_PeakWaitingTime = value;
                }
            }
        }

        /// <summary>
        /// The same setter pattern, with the peak in m_PeakDirect.
        /// </summary>
        [DispatcherSerializableField]
        public int Direct
        {
            get { return m_Direct; }
            set
            {
                if (m_Direct != value)
                {
                    Update = true;
                }
                m_Direct = value;
                if (m_PeakDirect < value)
                {
                    m_PeakDirect = value;
                }
            }
        }

        /// <summary>
        /// The duration paired with Direct.
        /// </summary>
        [DispatcherSerializableField]
        public TimeSpan DirectTime
        {
            get { return m_DirectTime; }
            set
            {
                if (m_DirectTime != value)
                {
                    Update = true;
                }
                m_DirectTime = value;
                if (m_PeakDirectTime < value)
                {
                    m_PeakDirectTime = value;
                }
            }
        }

        /// <summary>
        /// The same setter pattern, with the peak in m_PeakTransfer.
        /// </summary>
        [DispatcherSerializableField]
        public int Transfer
        {
            get { return m_Transfer; }
            set
            {
                if (m_Transfer != value)
                {
                    Update = true;
                }
                m_Transfer = value;
                if (m_PeakTransfer < value)
                {
                    m_PeakTransfer = value;
                }
            }
        }

        /// <summary>
        /// The duration paired with Transfer.
        /// </summary>
        [DispatcherSerializableField]
        public TimeSpan TransferTime
        {
            get { return m_TransferTime; }
            set
            {
                if (m_TransferTime != value)
                {
                    Update = true;
                }
                m_TransferTime = value;
                if (m_PeakTransferTime < value)
                {
                    m_PeakTransferTime = value;
                }
            }
        }

        /// <summary>
        /// This message count has a peak but no duration.
        /// </summary>
        [DispatcherSerializableField]
        public int ContactMsgSend
        {
            get { return m_ContactMsgSend; }
            set
            {
                if (m_ContactMsgSend != value)
                {
                    Update = true;
                }
                m_ContactMsgSend = value;
                if (m_PeakContactMsgSend < value)
                {
                    m_PeakContactMsgSend = value;
                }
            }
        }

        /// <summary>
        /// This message count has a peak but no duration.
        /// </summary>
        [DispatcherSerializableField]
        public int ContactMsgReceived
        {
            get { return m_ContactMsgReceived; }
            set
            {
                if (m_ContactMsgReceived != value)
                {
                    Update = true;
                }
                m_ContactMsgReceived = value;
                if (m_PeakContactMsgReceived < value)
                {
                    m_PeakContactMsgReceived = value;
                }
            }
        }

        /// <summary>
        /// The SLA count follows the same pattern, with an int peak.
        /// </summary>
        [DispatcherSerializableField]
        public int Sla_HandledInTime
        {
            get { return m_Sla_HandledInTime; }
            set
            {
                if (m_Sla_HandledInTime != value)
                {
                    Update = true;
                }
                m_Sla_HandledInTime = value;
                if (m_PeakSla_HandledInTime < value)
                {
                    m_PeakSla_HandledInTime = value;
                }
            }
        }

        /// <summary>
        /// The int value is compared against a double peak, and the assignment at the peak step
        /// widens it to double. For example, setting 42 stores 42.0 in m_PeakSla_RatioToHandle if
        /// that peak was lower.
        /// </summary>
        [DispatcherSerializableField]
        public int Sla_RatioToHandle
        {
            get { return m_Sla_RatioToHandle; }
            set
            {
                if (m_Sla_RatioToHandle != value)
                {
                    Update = true;
                }
                m_Sla_RatioToHandle = value;
                if (m_PeakSla_RatioToHandle < value)
                {
                    m_PeakSla_RatioToHandle = value;
                }
            }
        }

        /// <summary>
        /// This ratio uses the same int-to-double peak handling as Sla_RatioToHandle.
        /// </summary>
        [DispatcherSerializableField]
        public int Sla_RatioHandledInTime
        {
            get { return m_Sla_RatioHandledInTime; }
            set
            {
                if (m_Sla_RatioHandledInTime != value)
                {
                    Update = true;
                }
                m_Sla_RatioHandledInTime = value;
                if (m_PeakSla_RatioHandledInTime < value)
                {
                    m_PeakSla_RatioHandledInTime = value;
                }
            }
        }

        #endregion "Total"

        #region "Peak"

        /// <summary>
        /// Every peak getter from here on is read-and-reset rather than a plain read. Any access,
        /// including logging or a debugger evaluating the property, starts a new peak interval.
        /// Continuing the Waiting example, reading PeakWaiting returns 7 and resets the peak to 2,
        /// and a following read with no set in between returns 2.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public int PeakReceieved
        {
            get
            {
                // The peak is captured before the reset. Swapping these two lines would return the
                // current total instead of the peak.
                int lRes = m_PeakReceieved;
                // Resetting to the current total rather than to zero keeps the peak at or above
                // the total for the next interval.
                m_PeakReceieved = m_Receieved;
                // Peak reads never touch Update, so only total setters mark the object as changed.
                return lRes;
            }
        }

        /// <summary>
        /// This TimeSpan peak is read and reset the same way, and the reset copies the current
        /// ReceievedTime.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public TimeSpan PeakReceievedTime
        {
            get
            {
                TimeSpan lRes = m_PeakReceievedTime;
                m_PeakReceievedTime = m_ReceievedTime;
                return lRes;
            }
        }

        /// <summary>
        /// Returns the highest Closed value since the previous read, then resets the peak to the
        /// current Closed.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public int PeakClosed
        {
            get
            {
                int lRes = m_PeakClosed;
                m_PeakClosed = m_Closed;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the ClosedTime peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public TimeSpan PeakClosedTime
        {
            get
            {
                TimeSpan lRes = m_PeakClosedTime;
                m_PeakClosedTime = m_ClosedTime;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the EndInSystemProcessing peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public int PeakEndInSystemProcessing
        {
            get
            {
                int lRes = m_PeakEndInSystemProcessing;
                m_PeakEndInSystemProcessing = m_EndInSystemProcessing;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the EndInSystemProcessingTime peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public TimeSpan PeakEndInSystemProcessingTime
        {
            get
            {
                TimeSpan lRes = m_PeakEndInSystemProcessingTime;
                m_PeakEndInSystemProcessingTime = m_EndInSystemProcessingTime;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the EndInIvr peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public int PeakEndInIvr
        {
            get
            {
                int lRes = m_PeakEndInIvr;
                m_PeakEndInIvr = m_EndInIvr;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the EndInIvrTime peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public TimeSpan PeakEndInIvrTime
        {
            get
            {
                TimeSpan lRes = m_PeakEndInIvrTime;
                m_PeakEndInIvrTime = m_EndInIvrTime;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the IvrFinish peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public int PeakIvrFinish
        {
            get
            {
                int lRes = m_PeakIvrFinish;
                m_PeakIvrFinish = m_IvrFinish;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the IvrFinishTime peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public TimeSpan PeakIvrFinishTime
        {
            get
            {
                TimeSpan lRes = m_PeakIvrFinishTime;
                m_PeakIvrFinishTime = m_IvrFinishTime;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the IvrAbandon peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public int PeakIvrAbandon
        {
            get
            {
                int lRes = m_PeakIvrAbandon;
                m_PeakIvrAbandon = m_IvrAbandon;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the IvrAbandonTime peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public TimeSpan PeakIvrAbandonTime
        {
            get
            {
                TimeSpan lRes = m_PeakIvrAbandonTime;
                m_PeakIvrAbandonTime = m_IvrAbandonTime;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the Abandoned peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public int PeakAbandoned
        {
            get
            {
                int lRes = m_PeakAbandoned;
                m_PeakAbandoned = m_Abandoned;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the AbandonedTime peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public TimeSpan PeakAbandonedTime
        {
            get
            {
                TimeSpan lRes = m_PeakAbandonedTime;
                m_PeakAbandonedTime = m_AbandonedTime;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the HandledByAgent peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public int PeakHandledByAgent
        {
            get
            {
                int lRes = m_PeakHandledByAgent;
                m_PeakHandledByAgent = m_HandledByAgent;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the HandledByAgentTime peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public TimeSpan PeakHandledByAgentTime
        {
            get
            {
                TimeSpan lRes = m_PeakHandledByAgentTime;
                m_PeakHandledByAgentTime = m_HandledByAgentTime;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the OverflowedCount peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public int PeakOverflowedCount
        {
            get
            {
                int lRes = m_PeakOverflowedCount;
                m_PeakOverflowedCount = m_OverflowedCount;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the OverflowedContact peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public int PeakOverflowedContact
        {
            get
            {
                int lRes = m_PeakOverflowedContact;
                m_PeakOverflowedContact = m_OverflowedContact;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the Waiting peak. As the Waiting setter example shows, the returned
        /// value can exceed the current total.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public int PeakWaiting
        {
            get
            {
                int lRes = m_PeakWaiting;
                m_PeakWaiting = m_Waiting;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the WaitingTime peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public TimeSpan PeakWaitingTime
        {
            get
            {
                TimeSpan lRes = m_PeakWaitingTime;
                m_PeakWaitingTime = m_WaitingTime;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the Direct peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public int PeakDirect
        {
            get
            {
                int lRes = m_PeakDirect;
                m_PeakDirect = m_Direct;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the DirectTime peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public TimeSpan PeakDirectTime
        {
            get
            {
                TimeSpan lRes = m_PeakDirectTime;
                m_PeakDirectTime = m_DirectTime;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the Transfer peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public int PeakTransfer
        {
            get
            {
                int lRes = m_PeakTransfer;
                m_PeakTransfer = m_Transfer;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the TransferTime peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public TimeSpan PeakTransferTime
        {
            get
            {
                TimeSpan lRes = m_PeakTransferTime;
                m_PeakTransferTime = m_TransferTime;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the ContactMsgSend peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public int PeakContactMsgSend
        {
            get
            {
                int lRes = m_PeakContactMsgSend;
                m_PeakContactMsgSend = m_ContactMsgSend;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the ContactMsgReceived peak.
        /// </summary>
        [DispatcherSerializableField (PeakValue = true)]
        public int PeakContactMsgReceived
        {
            get
            {
                int lRes = m_PeakContactMsgReceived;
                m_PeakContactMsgReceived = m_ContactMsgReceived;
                return lRes;
            }
        }

        /// <summary>
        /// These last three peak getters carry the field attribute without the PeakValue flag, but
        /// they reset in the same way as the others.
        /// </summary>
        [DispatcherSerializableField]
        public int PeakSla_HandledInTime
        {
            get
            {
                int lRes = m_PeakSla_HandledInTime;
                m_PeakSla_HandledInTime = m_Sla_HandledInTime;
                return lRes;
            }
        }

        /// <summary>
        /// Returns the double peak and resets it by widening the current int total to double.
        /// </summary>
        [DispatcherSerializableField]
        public double PeakSla_RatioToHandle
        {
            get
            {
                double lRes = m_PeakSla_RatioToHandle;
                // The implicit int-to-double conversion here is exact for every int value, so the
                // reset loses nothing.
                m_PeakSla_RatioToHandle = m_Sla_RatioToHandle;
                return lRes;
            }
        }

        /// <summary>
        /// Read-and-reset for the second SLA ratio, using the same int-to-double reset.
        /// </summary>
        [DispatcherSerializableField]
        public double PeakSla_RatioHandledInTime
        {
            get
            {
                double lRes = m_PeakSla_RatioHandledInTime;
                m_PeakSla_RatioHandledInTime = m_Sla_RatioHandledInTime;
                return lRes;
            }
        }

        #endregion "Peak"
    }

    /// <summary>
    /// Marked for the dispatcher serializer with a key name and no prefix. Its state combines the
    /// SLA settings defined here with the members inherited from Activity.
    /// </summary>
    [Serializable]
    [DispatcherSerializable ( KeyName = "@@Parameters" )]
    public class Inbound : Activity
    {
        /// <summary>
        /// The SLA settings are kept as separate fields. Nothing in the shown code relates them to
        /// the SLA totals in InboundHistory or derives one from the other.
        /// </summary>
        private double m_Sla_PercentageHandledInTime;
        private double m_Sla_PercentageToHandle;
        /// <summary>
        /// The SLA time starts at zero until a caller assigns one.
        /// </summary>
        private TimeSpan m_Sla_Time = TimeSpan.Zero;
        private int m_Sla_Mode;
        /// <summary>
        /// Overflow is included by default. Because the setter flags only real changes, assigning
        /// true to a new instance does not raise Update.
        /// </summary>
        private bool m_Sla_IncludeOverflow = true;
        /// <summary>
        /// The three child objects are created in the constructor, so they are non-null until a
        /// caller assigns null through a setter.
        /// </summary>
        private InboundRealTime m_RealTime;
        private InboundHistory m_History;
        private Production _Production;

        /// <summary>
        /// Initializes a new instance of the <see cref="Inbound" /> class.
        /// </summary>
        public Inbound()
        {
            // All three children are created before the constructor returns, so callers can use
            // RealTime, History and Production without a null check on a freshly built instance.
            m_RealTime = new InboundRealTime ();
            m_History = new InboundHistory ();
            _Production = new Production();
        }

        public double Sla_PercentageHandledInTime
        {
            get { return m_Sla_PercentageHandledInTime; }
            set
            {
                // Unlike the InboundHistory setters, the store happens only inside the change
                // check, and Update is raised only on a real change. Doubles compare exactly, so
                // NaN never equals itself, and each NaN assignment raises Update again.
                if (m_Sla_PercentageHandledInTime != value)
                {
                    Update = true;
                    m_Sla_PercentageHandledInTime = value;
                }
            }
        }

        public double Sla_PercentageToHandle
        {
            get { return m_Sla_PercentageToHandle; }
            set
            {
                // Uses the same exact double comparison, so assigning NaN flags a change every
                // time.
                if (m_Sla_PercentageToHandle != value)
                {
                    Update = true;
                    m_Sla_PercentageToHandle = value;
                }
            }
        }

        public TimeSpan Sla_Time
        {
            get { return m_Sla_Time; }
            set
            {
                // Flags a change only when the ticks differ.
                if (m_Sla_Time != value)
                {
                    Update = true;
                    m_Sla_Time = value;
                }
            }
        }

        public int Sla_Mode
        {
            get { return m_Sla_Mode; }
            set
            {
                // The mode is a plain int with no range check, so any value is accepted and
                // flagged only if it differs.
                if (m_Sla_Mode != value)
                {
                    Update = true;
                    m_Sla_Mode = value;
                }
            }
        }

        public bool Sla_IncludeOverflow
        {
            get { return m_Sla_IncludeOverflow; }
            set
            {
                // Toggling this setting raises Update; assigning the current value does not.
                if (m_Sla_IncludeOverflow != value)
                {
                    Update = true;
                    m_Sla_IncludeOverflow = value;
                }
            }
        }

        public InboundRealTime RealTime
        {
            get { return m_RealTime; }
            // Replacing the child does not raise Update and accepts null. A later read of RealTime
            // then returns whatever was assigned.
            set { m_RealTime = value; }
        }

        public InboundHistory History
        {
            get { return m_History; }
            // Replacing History swaps in a whole new set of totals and peaks without raising
            // Update. Peaks kept by the old instance stay with that object.
            set { m_History = value; }
        }

        public Production Production
        {
            get
            {
                return _Production;
            }

            set
            {
                // Assignment is unconditional and does not touch Update.
                _Production = value;
            }
        }

        /// <summary>
        /// Returns a new array on each call, with five values always in this order: Id,
        /// Description, GroupKey, CampaignId, CampaignName.
        /// </summary>
        protected string[] DipatcherValues()
        {
            return new string[] {Id, Description, GroupKey, CampaignId, CampaignName};
        }
    }
}
