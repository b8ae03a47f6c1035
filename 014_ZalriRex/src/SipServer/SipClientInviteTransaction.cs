/*
 * Runs the client side of a SIP INVITE transaction as a state machine. Sending moves it into
 * Calling, 1xx responses lead to Proceeding, 2xx to Terminated, and 3xx or higher to Completed
 * with an ACK and then to Terminated through timer D. Timers A (retransmit, unreliable transport
 * only), B (timeout) and D (linger) are queued on the core's m_AsyncClientInviteTransactionTimer.
 * Their callbacks, like the response handler, take UACore.Lock on the transaction. Assigning
 * TransactionState is what schedules timers and signals the core, and one-shot flags make sure
 * started, ringing, progress, completed and terminated are each reported to the core at most once.
 */
using System;
using System.Diagnostics;
using System.Web;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using System.Threading;
using ZalriRex.Tools.Collections;

namespace ZalriRex.SipServer
{
    public class SipClientInviteTransaction: SipClientTransaction
    {
        /// <summary>
        /// Current timer A interval. It starts at T1 and is doubled by every assignment of Calling.
        /// </summary>
        int m_TimerALastIncrement = 0;
        protected ClientInviteTransactionState m_TransactionState;
        /// <summary>
        /// Ringing and session progress have separate flags, so each kind of provisional response
        /// is reported once even when both arrive.
        /// </summary>
        private bool m_RingingSignaled = false;
        private bool m_ProgressSignaled = false;

        /// <summary>
        /// Schedules the first timer A at T1 (only when the transport is not reliable) and timer B
        /// at 64*T1. Example: T1=500 puts timer B at 32000. The request itself is sent by
        /// ProcessRequest.
        /// </summary>
        public SipClientInviteTransaction(SipRequest initialrequest, UACore core): base(initialrequest, core)
        {
            m_TimerALastIncrement = m_Core.Settings.T1;
            if (!ReliableTransport)
                m_Core.m_AsyncClientInviteTransactionTimer.Add(null, null, m_TimerALastIncrement, new AsyncExecutionTimeoutDelegate(AEllapsed));
            m_Core.m_AsyncClientInviteTransactionTimer.Add(null, null, 64 * m_Core.Settings.T1, new AsyncExecutionTimeoutDelegate(BEllapsed));
            
        }

        /// <summary>
        /// The side effects run before m_TransactionState is updated, so TransactionCompleted and
        /// TransactionTerminated run while the old state is still stored. Assigning Proceeding or
        /// None has no side effect.
        /// </summary>
        protected ClientInviteTransactionState TransactionState
        {
            get
            {
                return m_TransactionState;
            }
            set
            {
                switch (value)
                {
                    case ClientInviteTransactionState.Calling:
                        // The interval doubles on each retransmission. For example, with T1=500 ms
                        // the firings come at 500, then 1000, 2000 and so on. They stop once the
                        // state has left None and Calling, because AEllapsed then does nothing.
                        m_TimerALastIncrement *= 2;
                        if (!ReliableTransport)
                            m_Core.m_AsyncClientInviteTransactionTimer.Add(null, null, m_TimerALastIncrement, new AsyncExecutionTimeoutDelegate(AEllapsed));
                        break;
                    // On a reliable transport timer D is queued with 0, so the transaction
                    // terminates on the timer's next run instead of waiting TimerDValue. Each
                    // assignment of Completed queues another timer D, and DEllapsed ignores those
                    // that fire after termination.
                    case ClientInviteTransactionState.Completed:
                        if (ReliableTransport)
                            m_Core.m_AsyncClientInviteTransactionTimer.Add(null, null, 0, new AsyncExecutionTimeoutDelegate(DEllapsed));
                        else
                            m_Core.m_AsyncClientInviteTransactionTimer.Add(null, null, m_Core.Settings.TimerDValue, new AsyncExecutionTimeoutDelegate(DEllapsed));
                        TransactionCompleted(m_LastReceived);
                        break;
                    // Also covers the completed signal, because TransactionTerminated signals
                    // completion first if that has not happened.
                    case ClientInviteTransactionState.Terminated:
                        TransactionTerminated(m_LastReceived);
                        break;
                }
                m_TransactionState = value;
            }
        }

        public override void ProcessResponse(SipResponse response)
        {
            UACore.Lock(this, "5D0C3B7E-2A94-4E61-B8F3-19C7A6E4D205", typeof(SipClientInviteTransaction).FullName);
            try
            {
                m_LastReceived = response;
                // The 1xx band. 100 Trying only advances the state, while 101 to 199 also find or
                // create a dialog and report ringing or progress.
                if (m_LastReceived.StatusCode >= SipResponse.ResponseStatus.Trying && m_LastReceived.StatusCode < SipResponse.ResponseStatus.OK)
                {
                    if (m_LastReceived.StatusCode > SipResponse.ResponseStatus.Trying)
                    {
                        SipDialog dialog = m_Core.GetDialog(m_InitialRequest, m_LastReceived);
                        if (dialog == null)
                        {
                            dialog = m_Core.CreateDialog(m_InitialRequest, m_LastReceived);
                        }
                        if (dialog != null)
            {
                            dialog.LastReceived = m_LastReceived;
                        }
                        // A SessionProgress status is reported as progress and any other
                        // provisional status as ringing. Ringing decides whether the core is told.
                        Ringing(dialog, m_LastReceived.StatusCode == SipResponse.ResponseStatus.SessionProgress);                         
                    }
                    //RFC 3261 17.1.1.2
                    if (m_TransactionState == ClientInviteTransactionState.None || m_TransactionState == ClientInviteTransactionState.Calling)
                    {
                        TransactionState = ClientInviteTransactionState.Proceeding;
                    }
                    else if (m_TransactionState == ClientInviteTransactionState.Proceeding)
                    {
                        // A reassignment with no side effect, since Proceeding has no case in the
                        // setter.
                        TransactionState = ClientInviteTransactionState.Proceeding;
                    }
                    else
                    {
                        // A provisional response after Completed or Terminated changes nothing
                        // beyond this warning.
                        Monitoring.Log(String.Format("Received {0} while state is {1}", m_LastReceived.StatusCode, m_TransactionState), MonitoringLevel.Warning);
                    }
                }
                else if (m_LastReceived.StatusCode >= SipResponse.ResponseStatus.OK && m_LastReceived.StatusCode < 300)
                {
                    SipDialog dialog = m_Core.GetDialog(m_InitialRequest, m_LastReceived);
                    if (dialog != null)
                    {
                        dialog.Update(m_LastReceived);
                    }
                    else
                    {
                        m_Core.CreateDialog(m_InitialRequest, m_LastReceived);
                    }
                    TransactionState = ClientInviteTransactionState.Terminated;
                }
                else if (m_LastReceived.StatusCode >= SipResponse.ResponseStatus.MultipleChoises)
                {
                    SipDialog dialog = m_Core.GetDialog(m_InitialRequest, m_LastReceived);
                    if (dialog != null)
                    {
                        dialog.Update(m_LastReceived);
                    }
                    SendAck();
                    if (m_TransactionState == ClientInviteTransactionState.None || m_TransactionState == ClientInviteTransactionState.Calling)
                    {
                        //RFC 3261 17.1.1.2
                        TransactionState = ClientInviteTransactionState.Completed;
                    }
                    else if (m_TransactionState == ClientInviteTransactionState.Proceeding)
                    {
                        TransactionState = ClientInviteTransactionState.Completed;
                    }
                    else if (m_TransactionState == ClientInviteTransactionState.Completed)
                    {
                        TransactionState = ClientInviteTransactionState.Completed;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown. The finally block always releases the
                // lock.
                Monitoring.Log(ex.ToString(), "Transactions");
            }
            finally
            {
                UACore.Unlock(this, "5D0C3B7E-2A94-4E61-B8F3-19C7A6E4D205");
            }
        }

        /// <summary>
        /// Sends the INVITE and then signals the start once. This path does not lock the
        /// transaction itself, and TransactionStarted locks its own sync object.
        /// </summary>
        public override void ProcessRequest(SipRequest request)
        {
            try
            {
                m_Core.Transport.Process(request);
                TransactionStarted();
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex.ToString(), "Transactions");
            }
        }

        /// <summary>
        /// Any transport failure ends the transaction right away, which signals completion and
        /// termination if they have not been signalled yet.
        /// </summary>
        public override void TransportError()
        {
            UACore.Lock(this, "60855A0A-8B7E-4177-B042-CFDEE9304EBF", typeof(SipClientInviteTransaction).FullName);
            try
            {
                TransactionState = ClientInviteTransactionState.Terminated;
            }
            finally
            {
                UACore.Unlock(this, "60855A0A-8B7E-4177-B042-CFDEE9304EBF");
            }
        }

        /// <summary>
        /// Builds the ACK for a failure response. It copies the Request-URI, Call-ID, From, Via,
        /// Route and send parameters from the INVITE, takes To from the response so the remote tag
        /// is included, and uses the response's CSeq number with method ACK.
        /// </summary>
        private void SendAck()
        {
            SipRequest ack = new SipRequest(m_Core.Settings);
            ack.RequestLine = new SipRequest.RequestLineInfo(SipRequest.Method.ACK, m_InitialRequest.RequestLine.URI);
            ack.SipHeaders.CallID = m_InitialRequest.SipHeaders.CallID;
            ack.SipHeaders.From = m_InitialRequest.SipHeaders.From;
            ack.SipHeaders.To = m_LastReceived.SipHeaders.To;
            ack.SipHeaders.Via = m_InitialRequest.SipHeaders.Via;
            ack.SipHeaders.CSeq = new CSeqHeader(m_LastReceived.SipHeaders.CSeq.Sequence, SipRequest.Method.ACK);
            ack.SipHeaders.Route = m_InitialRequest.SipHeaders.Route;
            ack.SendParams = m_InitialRequest.SendParams;
            m_Core.Transport.Process(ack);
        }

        /// <summary>
        /// Reports each kind at most once. The flag is set after the core call, so if that call
        /// throws, the kind can be reported again later.
        /// </summary>
        private void Ringing(SipDialog dialog, bool isSessionProgress)
        {
            UACore.Lock(this, "A0B2CCF6-101F-4E8D-92E0-31F07B1A4A60", typeof(SipClientInviteTransaction).FullName);
            try
            {
                
                if (isSessionProgress)
                {
                    if (!m_ProgressSignaled)
                    {
                        m_Core.ClientTransactionRinging(dialog, isSessionProgress);
                        m_ProgressSignaled = true;
                    }
                }
                else
                {
                    if (!m_RingingSignaled)
                    {
                        m_Core.ClientTransactionRinging(dialog, isSessionProgress);
                        m_RingingSignaled = true;
                    }
                }
            }
            finally
            {
                UACore.Unlock(this, "A0B2CCF6-101F-4E8D-92E0-31F07B1A4A60");
            }
        }

        /// <summary>
        /// The base call sets Aborted, and then termination signals the core.
        /// </summary>
        public override void Abort()
        {
            UACore.Lock(this, "CFFF0721-F56A-42A9-990A-C9A6F9A81E66", typeof(SipClientInviteTransaction).FullName);
            try
            {
                base.Abort();
                TransactionState = ClientInviteTransactionState.Terminated;
            }
            finally
            {
                UACore.Unlock(this, "CFFF0721-F56A-42A9-990A-C9A6F9A81E66");
            }
        }

        /// <summary>
        /// Uses m_StartedSyncObject rather than the transaction lock, so starting does not block on
        /// response or timer handling.
        /// </summary>
        protected void TransactionStarted()
        {
            UACore.Lock(m_StartedSyncObject, "DF104EF9-63B3-4530-A597-466F96E6F42F", typeof(SipClientInviteTransaction).FullName + ".m_StartedSyncObject");
            try
            {
                if (!m_StartedSignaled)
                {
                    m_Core.TransactionStarted(this);
                    m_StartedSignaled = true;
                }
            }
            finally
            {
                UACore.Unlock(m_StartedSyncObject, "DF104EF9-63B3-4530-A597-466F96E6F42F");
            }
        }

        /// <summary>
        /// m_CompletedActivated is set first, so TransactionTerminated will not call this again.
        /// The core is notified only on the first call.
        /// </summary>
        protected override void TransactionCompleted(SipResponse result)
        {
            m_CompletedActivated = true;
            if (!m_CompletedSignaled)
            {
                m_Core.TransactionCompleted(this, result);
            }
            m_CompletedSignaled = true;
        }

        /// <summary>
        /// Completion is always signalled before termination. The performance counters are
        /// decremented only when the "PerfCountersEnabled" slot holds a boxed true, and only on the
        /// first termination.
        /// </summary>
        protected override void TransactionTerminated(SipResponse result)
        {
            if (!m_CompletedActivated)
            {
                TransactionCompleted(result);
            }
            if (!m_TerminatedSignaled)
            {
                    m_Core.TransactionTerminated(this, result);
                    if (AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool? == true)
                    {
                        m_Core.ActiveTransactionCounter.Decrement();
                        SipServer.ActiveTransactionCounter.Decrement();
                    }
                m_TerminatedSignaled = true;
            }
        }

        /// <summary>
        /// A CANCEL whose top Via branch starts with the magic cookie matches on branch and
        /// sent-by. Otherwise it matches on Request-URI, From tag, Call-ID, CSeq number and the
        /// full text of the top Via. The CSeq method is not compared, because a CANCEL carries its
        /// own method.
        /// </summary>
        public override bool MatchCancel(SipRequest request)
        {
            if (request.SipHeaders.Via[0].Parameters.Branch != null && request.SipHeaders.Via[0].Parameters.Branch.StartsWith(BranchHeaderParameter.MagicCookie))
            {
                return request.SipHeaders.Via[0].Parameters.Branch == m_InitialRequest.SipHeaders.Via[0].Parameters.Branch &&
                    request.SipHeaders.Via[0].SentBy == m_InitialRequest.SipHeaders.Via[0].SentBy;
            }
            else
            {
                if (request.RequestLine.URI.CompareTo(m_InitialRequest.RequestLine.URI) == 0 &&
                    request.SipHeaders.From.Parameters.Tag == m_InitialRequest.SipHeaders.From.Parameters.Tag &&
                    request.SipHeaders.CallID.ToString() == m_InitialRequest.SipHeaders.CallID.ToString() &&
                    request.SipHeaders.CSeq.Sequence == m_InitialRequest.SipHeaders.CSeq.Sequence &&
                    request.SipHeaders.Via[0].ToString().Equals(m_InitialRequest.SipHeaders.Via[0].ToString()))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public void AEllapsed(object state)
        {
            UACore.Lock(this, "832DF84B-6497-4676-9B2F-6FC6BBAE90B5", typeof(SipClientInviteTransaction).FullName);
            try
            {
            // Retransmission is done only while no response has arrived. After that, the
            // transaction's state has moved away from None and Calling, so the timer is left to lapse.
            if (m_TransactionState == ClientInviteTransactionState.None || m_TransactionState == ClientInviteTransactionState.Calling)
            {
                // The retransmission happens first, and then assigning Calling doubles the
                // interval and queues the next firing, so each firing schedules the next one.
                m_Core.Transport.Process(m_InitialRequest);
                TransactionState = ClientInviteTransactionState.Calling;
            }
            }
            finally
            {
                UACore.Unlock(this, "832DF84B-6497-4676-9B2F-6FC6BBAE90B5");
            }
        }

        public void BEllapsed(object state)
        {
            UACore.Lock(this, "1EFB6184-B033-49D7-80C8-6DA28C7D7AC1", typeof(SipClientInviteTransaction).FullName);
            try
            {
            // This times out only while no response has been received. Proceeding is neither None
            // nor Calling, so a transaction that has received a provisional response is never ended by timer B.
            if (m_TransactionState == ClientInviteTransactionState.None || m_TransactionState == ClientInviteTransactionState.Calling)
            {
                // Terminating notifies the core, and the log uses an empty id when m_Id is null.
                TransactionState = ClientInviteTransactionState.Terminated;
                    Monitoring.Log(string.Format("Invite client transaction ({0}) timed out", m_Id != null ? m_Id : string.Empty), MonitoringLevel.Warning);
            }
            }
            finally
            {
                UACore.Unlock(this, "1EFB6184-B033-49D7-80C8-6DA28C7D7AC1");
            }
        }

        /// <summary>
        /// Fires only from Completed. Timer D firings that were queued by repeated Completed
        /// assignments find Terminated and do nothing.
        /// </summary>
        public void DEllapsed(object state)
        {
            UACore.Lock(this, "46E91A6A-63B8-424D-97D3-C28603B0CEE5", typeof(SipClientInviteTransaction).FullName);
            try
            {
            if (m_TransactionState == ClientInviteTransactionState.Completed)
            {
                TransactionState = ClientInviteTransactionState.Terminated;
            }
            }
            finally
            {
                UACore.Unlock(this, "46E91A6A-63B8-424D-97D3-C28603B0CEE5");
            }
        }

        /// <summary>
        /// The name of the current state enum value.
        /// </summary>
        public override string StateDescription
        {
            get
            {
                return TransactionState.ToString();
            }
        }
    }
}
