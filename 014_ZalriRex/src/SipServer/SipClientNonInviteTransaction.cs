using System;
using ZalriRex.ApplicationServer;
using ZalriRex.Tools;
using ZalriRex.Tools.Collections;

namespace ZalriRex.SipServer
{
    /// <summary>
    /// Provides SIP non-INVITE client transactions functionality.
    /// </summary>
    public class SipClientNonInviteTransaction : SipClientTransaction
    {
        /// <summary>
        /// Increment is T1, then 2 x , up to T2 maximum.
        /// </summary>
        private int m_TimerELastIncrement;
        /// <summary>
        /// Non-INVITE transactionstate.
        /// </summary>
        protected NonInviteTransactionState m_TransactionState;

        /// <summary>
        /// Initializes a new instance of the SipClientNonInviteTransaction class.
        /// </summary>
        /// <param name="initialrequest">Client request that started the transaction.</param>
        /// <param name="core">SIP transaction core.</param>
        public SipClientNonInviteTransaction(SipRequest initialrequest, UACore core) : base(initialrequest, core)
        {
            //Timer F is set for 64*T1.
            m_Core.m_AsyncClientNonInviteTransactionTimer.Add(null, null, 64 * m_Core.Settings.T1, new AsyncExecutionTimeoutDelegate(FEllapsed));
            //Timer E is T1
            m_TimerELastIncrement = m_Core.Settings.T1;
            //If we are not using reliable transport, start sending the request until timer Trying  expires.
            if (ReliableTransport == false)
            {
                // The first retransmission waits exactly T1. Later ones are scheduled from the
                // state setter.
                m_Core.m_AsyncClientNonInviteTransactionTimer.Add(null, null, m_TimerELastIncrement, new AsyncExecutionTimeoutDelegate(ETryingEllapsed));
            }
        }

        /// <summary>
        /// Non-INVITE transaction state.
        /// </summary>
        protected NonInviteTransactionState TransactionState
        {
            set
            {

                switch (value)
                {
                    case NonInviteTransactionState.Trying:
                        // Each retransmission in Trying doubles the interval, capped at T2. The
                        // constructor already waited T1, so with T1 = 500 and T2 = 4000 the waits
                        // run 500, 1000, 2000, 4000, 4000, and so on until Timer F ends the
                        // transaction.
                        m_TimerELastIncrement *= 2;
                        //T2 is maximum Timer E.
                        if (m_TimerELastIncrement > m_Core.Settings.T2)
                        {
                            // T2 caps the retransmission interval so that a long Timer F window
                            // does not leave large gaps between resends.
                            m_TimerELastIncrement = m_Core.Settings.T2;
                        }
                        //If we are not using reliable transport, start sending the request until timer Trying  expires.
                        if (ReliableTransport == false)
                        {
                            m_Core.m_AsyncClientNonInviteTransactionTimer.Add(null, null, m_TimerELastIncrement, new AsyncExecutionTimeoutDelegate(ETryingEllapsed));
                        }
                        break;
                    // Proceeding keeps resending at T2 rather than growing the interval, because a
                    // provisional response showed the peer received the request.
                    case NonInviteTransactionState.Proceeding:
                        //If we are not using reliable transport, start sending the request with T2.
                        if (ReliableTransport == false)
                        {
                            m_Core.m_AsyncClientNonInviteTransactionTimer.Add(null, null, m_Core.Settings.T2, new AsyncExecutionTimeoutDelegate(EProceedingEllapsed));
                        }
                        break;
                    case NonInviteTransactionState.Completed:
                        //If we are using reliable transport, finish the transaction.
                        if (ReliableTransport == true)
                        {
                            // On a reliable transport no late response copies are expected, so
                            // Timer K runs with zero delay and the transaction moves straight on
                            // to Terminated.
                            m_Core.m_AsyncClientNonInviteTransactionTimer.Add(null, null, 0, new AsyncExecutionTimeoutDelegate(KEllapsed));
                        }
                        else
                        {
                            //Set Timer K to wait for late responses.
                            m_Core.m_AsyncClientNonInviteTransactionTimer.Add(null, null, m_Core.Settings.T4, new AsyncExecutionTimeoutDelegate(KEllapsed));
                        }
                    
                        //Alert of transaction completition.
                        TransactionCompleted(m_LastReceived);
                        break;
                    // Termination goes through TransactionTerminated, which first reports
                    // completion if it has not been reported, so the core always sees completed
                    // before terminated.
                    case NonInviteTransactionState.Terminated:
                        //Alert transaction finished.
                        TransactionTerminated(m_LastReceived);
                        break;
                }
                // The new state is stored only after the switch has run. While the side effects
                // and core notifications run, the getter still returns the previous state.
                m_TransactionState = value;
            }
            get
            {
                return m_TransactionState;
            }
        }

        /// <summary>
        /// Process a response that has been matched with this transaction.
        /// </summary>
        /// <param name="response">Matched response.</param>
        public override void ProcessResponse(SipResponse response)
        {
            UACore.Lock(this, "3B8E2A51-6C47-4F0D-9E21-A7D4C58B1F36", "ZalriRex.SipServer.SipClientNonInviteTransaction");
            try
            {
                //Store received response.
                m_LastReceived = response;
                // Any status outside 100 to 199, including values below 100, counts as final here.
                if (m_LastReceived.StatusCode >= 100 && m_LastReceived.StatusCode < 200)
                {
                    // A provisional response after a final one is ignored. Proceeding on top of
                    // Proceeding leaves the running Timer E as it is.
                    switch (TransactionState)
                    {
                        //If in trying or proceeding, go to proceeding.
                        case NonInviteTransactionState.Completed:
                            break;
                        case NonInviteTransactionState.Terminated:
                            break;
                        case NonInviteTransactionState.Trying:
                            TransactionState = NonInviteTransactionState.Proceeding;
                            break;
                        case NonInviteTransactionState.Proceeding:
                            break;
                    }
                }
                else
                {
                    //Non provisional response received, complete transaction.
                    switch (TransactionState)
                    {
                        // The first final response completes the transaction. Repeated final
                        // responses in Completed or Terminated only update the stored response.
                        case NonInviteTransactionState.Trying:
                            TransactionState = NonInviteTransactionState.Completed;
                            break;
                        case NonInviteTransactionState.Proceeding:
                            TransactionState = NonInviteTransactionState.Completed;
                            break;
                        case NonInviteTransactionState.Completed:
                            break;
                        case NonInviteTransactionState.Terminated:
                            break;
                    }
                }
            }
            catch (Exception E)
            {
                // Exceptions are logged and swallowed, so a caller never learns that processing
                // failed.
                Monitoring.Log(E.ToString(), "Transactions");
            }
            finally
            {
                UACore.Unlock(this, "3B8E2A51-6C47-4F0D-9E21-A7D4C58B1F36");
            }
        }

        /// <summary>
        /// Process a request that has been matched with this transaction.
        /// </summary>
        /// <param name="request">Matched request.</param>
        public override void ProcessRequest(SipRequest request)
        {
            try
            {
                //Forward request to the appropriate transport.
                m_Core.Transport.Process(request);
                //Notify transaction has started.
                TransactionStarted();
            }
            catch (Exception E)
            {
                // A transport failure here is logged and not raised, and TransactionStarted is
                // then skipped.
                Monitoring.Log(E.ToString(), "Transactions");
            }
        }

        /// <summary>
        /// Process a transport error.
        /// </summary>
        public override void TransportError()
        {
            // The transaction lock serialises this call with the timer callbacks, which run on
            // other threads and read and change the state.
            UACore.Lock(this, "19D3670C-801E-4199-A4AA-5C60C5881389", "ZalriRex.SipServer.SipClientNonInviteTransaction");
            try
            {
                //Close transaction.
                TransactionState = NonInviteTransactionState.Terminated;
            }
            finally
            {
                UACore.Unlock(this, "19D3670C-801E-4199-A4AA-5C60C5881389");
            }
        }

        /// <summary>
        /// Close the given transaction.
        /// </summary>
        public override void Abort()
        {
            // base.Abort runs under the same lock before the state moves to Terminated, so no
            // timer callback can act in between.
            UACore.Lock(this, "F6411423-C9D4-4072-8002-15D9F7A3765C", "ZalriRex.SipServer.SipClientNonInviteTransaction");
            try
            {
                //Stop the transaction.
                base.Abort();
                //Changing the state to terminated, should release the transaction.
                TransactionState = NonInviteTransactionState.Terminated;
            }
            finally
            {
                UACore.Unlock(this, "F6411423-C9D4-4072-8002-15D9F7A3765C");
            }
        }

        /// <summary>
        /// Transaction has started.
        /// </summary>
        protected void TransactionStarted()
        {
            UACore.Lock(m_StartedSyncObject, "80DE6597-F3C9-445D-B908-63DB3FD6A790", "ZalriRex.SipServer.SipClientNonInviteTransaction.m_StartedSyncObject");
            try
            {
                // The core is told about the start only once, even if requests are processed more
                // than once. The started lock keeps concurrent callers from signalling twice.
                if (m_StartedSignaled == false)
                {
                    m_Core.TransactionStarted(this);
                    m_StartedSignaled = true;
                }
            }
            finally
            {
                UACore.Unlock(m_StartedSyncObject, "80DE6597-F3C9-445D-B908-63DB3FD6A790");
            }
        }

        /// <summary>
        /// Transaction has completed.
        /// </summary>
        /// <param name="result">Received response that completes the transaction.</param>
        protected override void TransactionCompleted(SipResponse result)
        {
            //Transaction completed state changed.
            m_CompletedActivated = true;
            //If the completion has not been signaled...
            if (m_CompletedSignaled == false)
            {
                // The core receives at most one completion notice per transaction, whether it
                // comes from Completed or from Terminated.
                m_Core.TransactionCompleted(this, result);
            }
            m_CompletedSignaled = true;
        }

        /// <summary>
        /// Transaction has terminated.
        /// </summary>
        /// <param name="result">Received response.</param>
        protected override void TransactionTerminated(SipResponse result)
        {
            //If the completing has not been actived...
            if (m_CompletedActivated == false)
            {
                //Go to completed.
                TransactionCompleted(result);
            }
            //If the termination has not been signaled...
            if (m_TerminatedSignaled == false)
            {
                //Signal the termination...
                m_Core.TransactionTerminated(this, result);
                // The counters drop only when the domain data holds a boolean true. A missing or
                // non-boolean value leaves them as they are. Because this sits inside the
                // termination guard, they drop at most once.
                if (AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool? == true)
                {
                    m_Core.ActiveTransactionCounter.Decrement();
                    SipServer.ActiveTransactionCounter.Decrement();
                }
                //And set signaled.
                m_TerminatedSignaled = true;
            }
        }

        /// <summary>
        /// Determines whether the given request matches the transaction.
        /// </summary>
        /// <param name="request">Request to match.</param>
        /// <returns>True if the request matches.</returns>
        public override bool MatchInvite(SipRequest request)
        {
            // A branch carrying the magic cookie is matched on branch and sent-by alone. Without
            // it, the request URI, From tag, Call-ID, CSeq number and full top Via must all agree.
            // Call-ID is compared by its text value. Either way, a match also
            // requires the initial request to be CANCEL.
            if (request.SipHeaders.Via[0].Parameters.Branch != null && request.SipHeaders.Via[0].Parameters.Branch.StartsWith(BranchHeaderParameter.MagicCookie) == true)
            {
                //Branch comparison    
                return request.SipHeaders.Via[0].Parameters.Branch == m_InitialRequest.SipHeaders.Via[0].Parameters.Branch && request.SipHeaders.Via[0].SentBy == m_InitialRequest.SipHeaders.Via[0].SentBy && m_InitialRequest.RequestLine.Method == SipRequest.Method.CANCEL; 
            }
            else
            {
                //Best Effort    
                return request.RequestLine.URI.CompareTo(m_InitialRequest.RequestLine.URI) == 0 &&
                request.SipHeaders.From.Parameters.Tag == m_InitialRequest.SipHeaders.From.Parameters.Tag &&
                request.SipHeaders.CallID.ToString() == m_InitialRequest.SipHeaders.CallID.ToString() &&
                request.SipHeaders.CSeq.Sequence == m_InitialRequest.SipHeaders.CSeq.Sequence &&
                request.SipHeaders.Via[0].ToString() == m_InitialRequest.SipHeaders.Via[0].ToString() &&
                m_InitialRequest.RequestLine.Method == SipRequest.Method.CANCEL;
            }
        }

        /// <summary>
        /// Timer E for trying state. 
        /// This procedure may be executed asynchronously outside transaction.
        /// </summary>
        /// <param name="state">Async execution state.</param>
        public void ETryingEllapsed(object state)
        {
            UACore.Lock(this, "6F55179D-FCF5-4393-894C-8FF8AFEAF1EA", "ZalriRex.SipServer.SipClientNonInviteTransaction");
            try
            {
                // Timers are never cancelled. This state check makes a timer that fires after the
                // state has changed do nothing.
                if (TransactionState == NonInviteTransactionState.Trying)
                {
                    m_Core.Transport.Process(m_InitialRequest);
                    // Assigning Trying again doubles the interval and schedules the next Timer E,
                    // so this assignment is what keeps the retransmission loop going.
                    TransactionState = NonInviteTransactionState.Trying;
                }
            }
            finally
            {
                UACore.Unlock(this, "6F55179D-FCF5-4393-894C-8FF8AFEAF1EA");
            }
        }

        /// <summary>
        /// Timer E for proceeding state.
        /// This procedure may be executed asynchronously outside transaction.
        /// </summary>
        /// <param name="state">Async execution state.</param>
        public void EProceedingEllapsed(object state)
        {
            UACore.Lock(this, "E58CCCD1-9BB7-490C-883E-79DE29F9CCF7", "ZalriRex.SipServer.SipClientNonInviteTransaction");
            try
            {
                if (TransactionState == NonInviteTransactionState.Proceeding)
                {
                    m_Core.Transport.Process(m_InitialRequest);
                    // Assigning Proceeding again schedules another Timer E at T2, so in this state
                    // resends repeat at a fixed T2 interval.
                    TransactionState = NonInviteTransactionState.Proceeding;
                }
            }
            finally
            {
                UACore.Unlock(this, "E58CCCD1-9BB7-490C-883E-79DE29F9CCF7");
            }
        }

        /// <summary>
        /// Timer F. Non-invite transaction.
        /// This procedure may be executed asynchronously outside transaction.
        /// </summary>
        /// <param name="state">Async execution state.</param>
        public void FEllapsed(object state)
        {
            UACore.Lock(this, "CA89FCD8-5CDD-4743-8DA2-56E76AE71E56", "ZalriRex.SipServer.SipClientNonInviteTransaction");
            try
            {
                // Timer F only ends a transaction that has had no final response. Once Completed,
                // Timer K is in charge of ending it.
                if (TransactionState == NonInviteTransactionState.Trying ||
                TransactionState == NonInviteTransactionState.Proceeding)
                {
                    TransactionState = NonInviteTransactionState.Terminated;
                }
            }
            finally
            {
                UACore.Unlock(this, "CA89FCD8-5CDD-4743-8DA2-56E76AE71E56");
            }
        }

        /// <summary>
        /// Timer K. Non-invite transaction.
        /// This procedure may be executed asynchronously outside transaction.
        /// </summary>
        /// <param name="state">Async execution state.</param>
        public void KEllapsed(object state)
        {
            UACore.Lock(this, "F3614E1B-1585-4AC1-9166-E657595AE52C", "ZalriRex.SipServer.SipClientNonInviteTransaction");
            try
            {
                if (TransactionState == NonInviteTransactionState.Completed)
                {
                    TransactionState = NonInviteTransactionState.Terminated;
                }
            }
            finally
            {
                UACore.Unlock(this, "F3614E1B-1585-4AC1-9166-E657595AE52C");
            }
        }

        /// <summary>
        /// State description.
        /// </summary>
        public override string StateDescription
        {
            get
            {
                // This is the enum name of the current state, for display.
                return TransactionState.ToString();
            }
        }

    }
}
