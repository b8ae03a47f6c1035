using System;
using System.Diagnostics;
using System.Threading;
using ZalriRex.Tools;
using ZalriRex.Tools.Collections;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.SipServer
{
  public class SipServerInviteTransaction:SipServerTransaction
  {
    /// <summary>
    /// Interval for the next retransmission of a final response over an unreliable transport. It
    /// starts at T1, doubles each time Completed is entered and is capped at T2.
    /// </summary>
    private int m_TimerGLastIncrement;
    /// <summary>
    /// Ringing uses these flags so that a non-183 provisional response and a 183 session progress
    /// are each reported to the core at most once per transaction.
    /// </summary>
    private bool m_RingingSignaled,m_ProgressingSignaled;

    /// <summary>
    /// The timer callbacks read this field directly. The property setter assigns it only after the
    /// side effects for the new state have run.
    /// </summary>
    protected ServerInviteTransactionState m_TransactionState;

    public SipServerInviteTransaction(SipRequest initialrequest,UACore core):
      base(initialrequest,core)
    {
      m_TimerGLastIncrement = m_Core.Settings.T1;
    }

    /// <summary>
    /// Setting the state runs the side effects for the new value first and stores it last, so
    /// inside the switch m_TransactionState still holds the old state.
    /// </summary>
    protected ServerInviteTransactionState TransactionState
    {
      get
      {
        return m_TransactionState;
      }
      set
      {
        switch(value)
        {
          case ServerInviteTransactionState.Completed:
          { 
            if(!ReliableTransport)
            {
              // Timer G example: if T1 is 500 and T2 is 4000, successive entries into Completed
              // schedule retransmissions after 500, 1000, 2000, 4000 and 4000 ms, because
              // GEllapsed re-enters Completed each time. On a reliable transport no retransmission
              // is scheduled, though the interval still doubles.
              m_Core.m_AsyncServerInviteTransactionTimer.Add(null,null,m_TimerGLastIncrement,new AsyncExecutionTimeoutDelegate(GEllapsed));
            }
            m_TimerGLastIncrement*=2;
            if(m_TimerGLastIncrement>m_Core.Settings.T2) m_TimerGLastIncrement=m_Core.Settings.T2;
            
            // Timer H is armed only on the first entry into Completed, because GEllapsed and
            // retransmitted INVITEs re-enter this state repeatedly. With a T1 of 500 it fires
            // after 32000 ms.
            if(m_TransactionState != ServerInviteTransactionState.Completed)
            {
              m_Core.m_AsyncServerInviteTransactionTimer.Add(null,null,64*m_Core.Settings.T1,new AsyncExecutionTimeoutDelegate(HEllapsed));
            }

            // Calling this on every re-entry does no harm, because TransactionCompleted reports to
            // the core only once.
            TransactionCompleted(m_Response);
            break;
          }
          case ServerInviteTransactionState.Confirmed:
          { 
            // On a reliable transport the Confirmed state ends almost at once. Otherwise it lasts
            // T4, and ProcessRequest ignores any ACKs that arrive meanwhile.
            if( ReliableTransport)
            {
              // We immediately try with 0 ms
              // Could cause the transaction to pass to the terminate state using less 64T1 
              m_Core.m_AsyncServerInviteTransactionTimer.Add(null,null,0,new AsyncExecutionTimeoutDelegate(IEllapsed));
            }
            else
            {
              m_Core.m_AsyncServerInviteTransactionTimer.Add(null,null,m_Core.Settings.T4,new AsyncExecutionTimeoutDelegate(IEllapsed));
            }
            break;
          }
          case ServerInviteTransactionState.Accepted:
          { 
            // We wait 64T1 for retransmitting 2xx
            m_Core.m_AsyncServerInviteTransactionTimer.Add(null,null,64*m_Core.Settings.T1,new AsyncExecutionTimeoutDelegate(LEllapsed));

            // I look it here otherwise no call control plugins will work
            TransactionCompleted(m_Response);
            break;
          }
          case ServerInviteTransactionState.Terminated:
          { 
            // TransactionTerminated first reports completion if that never happened, so a
            // transport error in Start still produces both notifications.
            TransactionTerminated(m_Response);
            break; 
          }
          case ServerInviteTransactionState.Proceeding:
          {
            break;
          }
        }

        m_TransactionState = value;
      }
    }

    #region Private Methods

    /// <summary>
    /// Handles the initial INVITE, its retransmissions and the ACK. Any exception is logged under
    /// Transactions and never reaches the caller.
    /// </summary>
    public override void ProcessRequest(SipRequest request)
    {
      try
      {
        m_LastReceived = request;

        // Until the application answers, the reply is a 100 Trying built from the initial request
        // and bound to this transaction, so the first INVITE can be answered immediately.
        if(m_Response==null)
        {
          m_Response = new SipResponse(m_InitialRequest,new SipResponse.ResponseStatus(100,"Trying"));
          m_Response.Transaction = this;
        }

        switch(m_LastReceived.Verb)
        {
            // Invite received
          case "INVITE":
          {
            if (TransactionState == ServerInviteTransactionState.Start)
            {
                // First INVITE: the transaction enters Proceeding and sends the held response,
                // which is the Trying unless a response was already stored.
                TransactionState = ServerInviteTransactionState.Proceeding;
                m_Core.Transport.Process(m_Response);
            }
            else if (TransactionState == ServerInviteTransactionState.Completed)
            {
                // A retransmitted INVITE after a final response gets that response again.
                // Re-entering Completed also schedules another timer G at the doubled interval.
                TransactionState = ServerInviteTransactionState.Completed;
                m_Core.Transport.Process(m_Response);
            }
            else if (TransactionState != ServerInviteTransactionState.Accepted)
            {
                // Retransmitted INVITEs in Accepted are dropped without a log. In any other state,
                // Proceeding included, an error is logged.
                SipTransaction.Monitoring.Log("Incompatible transaction state in SipServerInviteTransaction!",MonitoringLevel.Error);
            }
            break;
          }
            // Ack received
          case "ACK":
          {
            // An ACK moves a Completed transaction to Confirmed. An ACK in Confirmed is a
            // retransmission and is ignored silently; in any other state it is logged.
            if ( TransactionState == ServerInviteTransactionState.Completed ) 
            {
                TransactionState = ServerInviteTransactionState.Confirmed;
            }
            else if (TransactionState != ServerInviteTransactionState.Confirmed  )
            {
                SipTransaction.Monitoring.Log(String.Format("Incompatible transaction state in SipServerInviteTransaction! ({0}, Callid: {1}, Cseq:{2})",TransactionState,m_InitialRequest.SipHeaders.CallID.ToString(),m_InitialRequest.SipHeaders.CSeq.ToString()),MonitoringLevel.Error);
            }
            break;
          }
        }
        // Runs after every request, but the core hears of the start only once.
        TransactionStarted();
      }
      catch (Exception ex)
      {
        SipTransaction.Monitoring.Log(ex.ToString(), "Transactions");
      }
    }

    /// <summary>
    /// Sends a response chosen by the application. Each class of response is stored and sent only
    /// in Start, with one exception: a 2xx in Accepted. In all other states the response is logged
    /// and discarded.
    /// </summary>
    public override void ProcessResponse(SipResponse response)
    {
      try
      {       
        if (response.Is1xx)     // If response is between 100-199
        {
          // Responses are accepted while the transaction proceeds (Start is Proceeding); once a
          // final response was sent, a later 1xx is logged and dropped.
          if (TransactionState == ServerInviteTransactionState.Start)
          {
            m_Response = response;
            if (response.Status.Code > 100) // Don't signal Trying
            {
              // A dialog is looked up or created so that the ringing notification has one. A 183
              // is reported as session progress, and any other code above 100 as ringing.
              SipDialog dialog = m_Core.GetDialog(m_InitialRequest, m_Response);
              if (dialog == null) dialog = m_Core.CreateDialog(m_InitialRequest, m_Response);
              Ringing(dialog, response.Status.Code == 183);
            }

            // The state changes before the response goes to the transport.
            TransactionState = ServerInviteTransactionState.Proceeding;
            m_Core.Transport.Process(m_Response);
          }
          else
          {
            SipTransaction.Monitoring.Log(String.Format("Invalid transaction state(1xx)(current:{0}, should be {1})",TransactionState,ServerInviteTransactionState.Proceeding),MonitoringLevel.Error);
          }
        }
        else if (response.Is2xx)    // If response is between 200-299
        {
          if (TransactionState == ServerInviteTransactionState.Start)
          {
            m_Response = response;    
            // A 2xx updates an existing dialog or creates a new one. Entering Accepted then arms
            // timer L.
            SipDialog dialog = m_Core.GetDialog(m_InitialRequest, m_Response);
            if (dialog != null) dialog.Update(m_Response);
            else m_Core.CreateDialog(m_InitialRequest, m_Response); 
            TransactionState = ServerInviteTransactionState.Accepted;
            m_Core.Transport.Process(m_Response);
          }
          else if (TransactionState == ServerInviteTransactionState.Accepted)
          {
            // Further 2xx responses in Accepted replace the stored response and are forwarded.
            m_Response = response;
            m_Core.Transport.Process(m_Response);      
          }
          else
          {
            SipTransaction.Monitoring.Log(String.Format("Invalid transaction state(2xx)(current:{0}, should be {1})", TransactionState, ServerInviteTransactionState.Proceeding), MonitoringLevel.Error);
          }
        }
        else
        {
          if(TransactionState == ServerInviteTransactionState.Start)
          {
            m_Response = response;
            // A response that is neither 1xx nor 2xx updates an existing dialog but never creates
            // one. Entering Completed then arms timers G and H before the response is sent.
            SipDialog dialog = m_Core.GetDialog(m_InitialRequest, m_Response);
            if (dialog != null) dialog.Update(m_Response);
            TransactionState = ServerInviteTransactionState.Completed;
            m_Core.Transport.Process(m_Response);
          }  
          else
          {
            SipTransaction.Monitoring.Log(String.Format("Invalid transaction state(current:{0}, should be {1}) in {2} while processing {3}", TransactionState, ServerInviteTransactionState.Proceeding, m_InitialRequest.SipHeaders.CallID.ToString(), response.Status.Rawstatus), MonitoringLevel.Error);
          }
        }
      }
      catch (Exception ex)
      {
        SipTransaction.Monitoring.Log(ex.ToString(), "Transactions");
      }
    }

    #endregion

    /// <summary>
    /// Terminates at once on a transport failure, which triggers the completed and terminated
    /// notifications.
    /// </summary>
    public override void TransportError()
    {
      // Every Lock in this class is paired with an Unlock in finally using the same identifier
      // string, so the lock is released even if the state change throws.
      UACore.Lock(this, "AB7E4F7F-52F1-4900-B1D7-5111B4C90AE6", "ZalriRex.SipServer.SipServerInviteTransaction");
      try
      {
        TransactionState = ServerInviteTransactionState.Terminated;
      }
      finally { UACore.Unlock(this, "AB7E4F7F-52F1-4900-B1D7-5111B4C90AE6"); }
    }

    /// <summary>
    /// Ringing and session progress are tracked independently. For example, one call with false and
    /// one with true give two notifications, while a repeated call with false gives only one.
    /// </summary>
    private void Ringing(SipDialog dialog, bool isSessionProgress)
    {
      UACore.Lock(this, "C5A8C098-4988-4480-8617-95F1740D0D8B", "ZalriRex.SipServer.SipServerInviteTransaction");
      try
      {
        if(!isSessionProgress && !m_RingingSignaled)
        {
          m_Core.ServerTransactionRinging(dialog, isSessionProgress);
          m_RingingSignaled = true;
        }
        if(isSessionProgress && !m_ProgressingSignaled)
        {
          m_Core.ServerTransactionRinging(dialog, isSessionProgress);
          m_ProgressingSignaled = true; 
        }
      }
      finally { UACore.Unlock(this, "C5A8C098-4988-4480-8617-95F1740D0D8B"); }
    }

    /// <summary>
    /// This method locks m_StartedSyncObject rather than the transaction itself. The flag is set
    /// only after the core has been notified.
    /// </summary>
    protected void TransactionStarted()
    {
      UACore.Lock(m_StartedSyncObject, "7297C699-A976-4024-AB50-074D6DCCF900", "ZalriRex.SipServer.SipServerInviteTransaction");
      try
      {
        if(!m_StartedSignaled)
        {
          m_Core.TransactionStarted(this);
          m_StartedSignaled = true;
        }
      }
      finally { UACore.Unlock(m_StartedSyncObject, "7297C699-A976-4024-AB50-074D6DCCF900"); }
    }

    /// <summary>
    /// m_CompletedActivated records that completion has run. m_CompletedSignaled keeps the core
    /// from hearing it twice, because Completed can be entered many times.
    /// </summary>
    protected override void TransactionCompleted(SipResponse result)
    {
      
      m_CompletedActivated = true;
      
      /* I check if the transaction has been set to completed already, so it doesn't toogle the old state */
      if(!m_CompletedSignaled)
      {
        m_Core.TransactionCompleted(this,result);
      }
      m_CompletedSignaled = true;
    }

    /// <summary>
    /// Makes sure completion is reported before termination, and termination only once. The
    /// counters are decremented only when the AppDomain data slot PerfCountersEnabled holds true; a
    /// missing or non-bool value counts as false.
    /// </summary>
    protected override void TransactionTerminated(SipResponse result)
    {
      if(!m_CompletedActivated)
      {
        TransactionCompleted(result);
      }
      
      if(!m_TerminatedSignaled)
      {
        m_Core.TransactionTerminated(this,result);
        if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault())
        {
          m_Core.ActiveTransactionCounter.Decrement();
          SipServer.ActiveTransactionCounter.Decrement();
        }
        m_TerminatedSignaled = true;
      }
    }
    
    #region TimerEllapsed callbacks
    /// <summary>
    /// Timer G: while the transaction is still Completed, resend the final response and re-enter
    /// Completed, which schedules the next G at the doubled interval. Once an ACK or termination
    /// changes the state, the chain stops.
    /// </summary>
    public void GEllapsed(Object state)
    {
      UACore.Lock(this, "864D29A3-7019-477F-ABBF-C7EEFED9C106", "ZalriRex.SipServer.SipServerInviteTransaction");
      try
      { 
        if(m_TransactionState == ServerInviteTransactionState.Completed)
        {
          m_Core.Transport.Process(m_Response);
          TransactionState = ServerInviteTransactionState.Completed;
        }
      }
      finally { UACore.Unlock(this, "864D29A3-7019-477F-ABBF-C7EEFED9C106"); }
    }

    /// <summary>
    /// Timer H: no ACK arrived within 64*T1, so a transaction that is still Completed terminates.
    /// </summary>
    public void HEllapsed(Object state)
    {
      UACore.Lock(this, "8A8994A1-6CBB-403F-9802-13B465B66697", "ZalriRex.SipServer.SipServerInviteTransaction");
      try
      {
        if(m_TransactionState == ServerInviteTransactionState.Completed)
        {
          TransactionState = ServerInviteTransactionState.Terminated;
        }
      }
      finally { UACore.Unlock(this, "8A8994A1-6CBB-403F-9802-13B465B66697"); }
    }

    public void IEllapsed(Object state)
    {
      UACore.Lock(this, "EE72CB87-5E5F-43A9-9736-094C4D23F3DA", "ZalriRex.SipServer.SipServerInviteTransaction");
      try
      {
        if(m_TransactionState == ServerInviteTransactionState.Confirmed)
        {
          TransactionState = ServerInviteTransactionState.Terminated;
        }
      }
      finally { UACore.Unlock(this, "EE72CB87-5E5F-43A9-9736-094C4D23F3DA"); }
    }

    public void LEllapsed(Object state)
    {
      UACore.Lock(this, "6444813C-A3C7-406D-8233-E6A6729E6FBE", "ZalriRex.SipServer.SipServerInviteTransaction");
      try
      {
        // Timer L ends the Accepted state; if the state has already changed, it does nothing.
        if(m_TransactionState == ServerInviteTransactionState.Accepted)
        {
          TransactionState = ServerInviteTransactionState.Terminated;
        }
      }
      finally { UACore.Unlock(this, "6444813C-A3C7-406D-8233-E6A6729E6FBE"); }  
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets the state of this transaction in an string format
    /// </summary>
    /// <value>The state description</value>
    public override string StateDescription
    {
      get 
      { 
        // Returns the enum name of the current state.
        return m_TransactionState.ToString();
      }
    }
    #endregion 
  }
}
