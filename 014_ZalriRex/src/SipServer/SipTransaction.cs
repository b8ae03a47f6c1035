/*
 * Abstract base for SIP transactions that records the initial request, the owning UACore, the
 * creation time and whether the transport is reliable. Subclasses override the two Process
 * overloads, TransportError and the completion and termination hooks, all of which do nothing
 * here. The static constructor resolves the shared Monitoring instance once from the AppDomain
 * data slot. Each constructed transaction also bumps the per-core and server-wide active
 * transaction counters when the performance counter flag is set.
 */
using System;

using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.SipServer
{
    public abstract class SipTransaction : ISipTransaction
    {
        public abstract string StateDescription { get; }
        protected object m_StartedSyncObject = new object();
        protected DateTime m_CreationTime;
        protected UACore m_Core;
        protected SipRequest m_InitialRequest;
        protected bool m_IsValid = true;
        protected static IMonitoring Monitoring;
        
        protected bool m_StartedSignaled = false;
        protected bool m_TerminatedSignaled = false;
        protected bool m_CompletedSignaled = false;

        protected bool m_CompletedActivated = false;
        protected bool m_ReliableTransport;

        static SipTransaction()
        {
            try
            {
                // A missing slot or a value of another type gives null through "as", and any
                // exception is swallowed so that type initialization cannot fail.
                Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
            }
            catch
            {
            }
        }

        public SipTransaction(SipRequest initialrequest, UACore core)
        {
            m_Core = core;
            m_InitialRequest = initialrequest;
            // The client channel takes precedence, and send parameters are consulted only when no
            // channel is attached.
            if (m_InitialRequest.ClientChannel != null)
            {
                m_ReliableTransport = !m_InitialRequest.ClientChannel.ConnectionLess;
            }
            else if (m_InitialRequest.SendParams != null)
            {
                // Both enums are compared by numeric value, so any transport other than UDP, such
                // as TCP, counts as reliable.
                m_ReliableTransport = (int)m_InitialRequest.SendParams.Transport != (int)IPProtocolType.Udp;
            }
            else
            {
                Monitoring.Log("Could not determine the reliability of transport while creating transaction", "SipTransactions", MonitoringLevel.Error);
                m_ReliableTransport = false;
            }
            // A missing or non-boolean slot reads as false through "as bool?" and "??", leaving
            // the counters untouched.
            if (AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool? ?? false)
            {
                m_Core.ActiveTransactionCounter.Increment();
                SipServer.ActiveTransactionCounter.Increment();
            }
            m_CreationTime = System.DateTime.Now;
        }

        protected bool ReliableTransport { get { return m_ReliableTransport; } }

        protected virtual void TransactionCompleted(SipResponse response) { }
        protected virtual void TransactionTerminated(SipResponse result) { }

        public virtual void Process(SipRequest request)
        {
        }

        public virtual void Process(SipResponse response)
        {
        }
         public virtual void TransportError()
        {
        }
        /// <summary>
        /// Reports m_CompletedActivated, not m_CompletedSignaled, so it depends on how subclasses
        /// set that flag.
        /// </summary>
        public bool IsCompleted { get { return m_CompletedActivated; } }
        public SipRequest InitialRequest { get { return m_InitialRequest; } }

        /// <summary>
        /// A plain settable flag that starts true; nothing in this class reads it.
        /// </summary>
        public bool Valid
        {
            get
            {
                return m_IsValid;
            }
            set
            {
                m_IsValid = value;
            }
        }

        public DateTime CreationTime { get { return m_CreationTime; } }
    }
}
