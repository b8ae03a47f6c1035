/*
 * Base for client-side SIP transactions. It holds the last response received, an aborted flag and
 * an id made from the top Via branch and the CSeq method. Both Process overloads run under
 * UACore.Lock: they stamp the message with this transaction and pass it to the core. Subclasses
 * override the ProcessResponse, ProcessRequest, Abort and Match hooks, which by default do nothing
 * or return false.
 */
using System;
using ZalriRex.ApplicationServer;

namespace ZalriRex.SipServer
{
    public abstract class SipClientTransaction: SipTransaction
    {
        protected bool m_Aborted = false;
        protected SipResponse m_LastReceived;
        public String m_Id;

        public SipClientTransaction(SipRequest initialrequest, UACore core): base(initialrequest, core)
        {
            // The id is the branch followed by the method. A null branch gives just the method.
            m_Id = initialrequest.SipHeaders.Via[0].Parameters.Branch + initialrequest.SipHeaders.CSeq.Verb;
        }

        public SipResponse LastReceived
        {
            get
            {
                return m_LastReceived;
            }
        }

        public virtual void ProcessResponse(SipResponse response)
        {

        }

        public virtual void ProcessRequest(SipRequest request)
        {

        }

        public override void Process(SipResponse response)
        {
            UACore.Lock(this, "A916A09F-EFE4-49CA-A9B5-445CF8BF9F5B", typeof(SipClientTransaction).FullName);
            try
            {
                response.Transaction = this;
                m_Core.ProcessClientTransaction(response);
            }
            finally
            {
                UACore.Unlock(this, "A916A09F-EFE4-49CA-A9B5-445CF8BF9F5B");
            }
        }

        public override void Process(SipRequest request)
        {
            UACore.Lock(this, "23CD0990-AF5C-459D-AE39-F42B8C3189B1", typeof(SipClientTransaction).FullName);
            try
            {
                request.Transaction = this;
                m_Core.ProcessClientTransaction(request);
            }
            finally
            {
                UACore.Unlock(this, "23CD0990-AF5C-459D-AE39-F42B8C3189B1");
            }
        }

        public bool Aborted
        {
            get
            {
                return m_Aborted;
            }
        }

        /// <summary>
        /// A response belongs to this transaction when its top Via branch and its CSeq method both
        /// equal those of the initial request. The CSeq number is not compared.
        /// </summary>
        public bool Match(SipResponse response)
        {
            return response.SipHeaders.Via[0].Parameters.Branch == m_InitialRequest.SipHeaders.Via[0].Parameters.Branch &&
                response.SipHeaders.CSeq.Verb == m_InitialRequest.SipHeaders.CSeq.Verb;
        }

        public virtual void Abort()
        {
            m_Aborted = true;
        }

        public virtual bool MatchInvite(SipRequest inviteRequest)
        {
            return false;
        }

        public virtual bool MatchCancel(SipRequest cancelRequest)
        {
            return false;
        }
    }
}
