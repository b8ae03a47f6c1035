/*
 * Runs the server side of a non-INVITE transaction. Retransmitted requests are answered with the
 * last response. Responses from the application set the state, Proceeding for 1xx and Completed
 * otherwise, and are then sent. Entering Completed arms timer J on the core's shared non-invite
 * timer. JEllapsed or TransportError moves the transaction to Terminated, and completion and
 * termination are each reported to the core once.
 */
using System;
using System.Diagnostics;
using System.Threading;
using ZalriRex.Tools;
using ZalriRex.Tools.Collections;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.SipServer
{
  public class SipServerNonInviteTransaction:SipServerTransaction
  {
    protected NonInviteTransactionState m_TransactionState;

    private DateTime m_TimerJ = DateTime.MaxValue;

    public SipServerNonInviteTransaction(SipRequest initialRequest,UACore core):
      base(initialRequest,core)
    {
    }

    /// <summary>
    /// Side effects run before the new value is stored; Trying and Proceeding have none.
    /// </summary>
    protected NonInviteTransactionState TransactionState
    {
      get
      {
        return m_TransactionState;
      }
      set
      {
        switch(value)
        {
          case NonInviteTransactionState.Completed:
          { 
            // Timer J waits 0 ms on a reliable transport and 64*T1 otherwise, for example 32000 ms
            // with a T1 of 500. During that time retransmitted requests keep getting the final
            // response.
            if(ReliableTransport)
            {
              // We immediately try with 0 ms
              // Could cause the transaction to pass to the terminate state using less 64T1 
              m_Core.m_AsyncServerNonInviteTransactionTimer.Add(null,null,0,new AsyncExecutionTimeoutDelegate(JEllapsed));
            }
            else
            {
              m_Core.m_AsyncServerNonInviteTransactionTimer.Add(null,null,64*m_Core.Settings.T1,new AsyncExecutionTimeoutDelegate(JEllapsed));
            }
            TransactionCompleted(m_Response);
            break; 
          }
          case NonInviteTransactionState.Terminated:
          { 
            TransactionTerminated(m_Response);
            break; 
          }
          case NonInviteTransactionState.Trying:
          {
            // Nothing to do
            break;
          }
          case NonInviteTransactionState.Proceeding:
          { 
            // Nothing to do
            break;
          }
        }

        m_TransactionState = value;
      }
    }

    #region Private Methods

    public override void ProcessRequest(SipRequest request)
    {
      try      
      {
        m_LastReceived = request;

        // A request received in Proceeding or Completed is a retransmission and gets the last
        // response again. In Trying or Terminated nothing is sent.
        switch(TransactionState)
        {
          case NonInviteTransactionState.Proceeding:
          {
            TransactionState = NonInviteTransactionState.Proceeding;
            m_Core.Transport.Process(m_Response);
            break;
          }
          case NonInviteTransactionState.Completed:
          {
            // Each re-entry into Completed schedules another timer J. The first one to fire
            // terminates the transaction, and the later ones find the state changed and do
            // nothing.
            TransactionState = NonInviteTransactionState.Completed;
            m_Core.Transport.Process(m_Response);
              break;
          }
          // These are the base ones: Trying and Terminated
          case NonInviteTransactionState.Trying:
          {
            break;
          }
          case NonInviteTransactionState.Terminated:
          {
            break; 
          }
        }
        TransactionStarted();

      }
      catch(Exception ex)
      {
        SipTransaction.Monitoring.Log(ex.ToString(),"Transactions");
      }
    }

    /// <summary>
    /// There is no state check here: every response is stored, moves the state (a 1xx to
    /// Proceeding, any other code to Completed) and is then sent.
    /// </summary>
    public override void ProcessResponse(SipResponse response)
    {
      try
      {
        m_Response = response;

        if (m_Response.Is1xx)
        {
          TransactionState = NonInviteTransactionState.Proceeding;
        }
        else
        {
          TransactionState = NonInviteTransactionState.Completed;
        }
        m_Core.Transport.Process(m_Response);
      }
      catch(Exception ex)
      {
        SipTransaction.Monitoring.Log(ex.ToString(),"Transactions");
      }
    }
    #endregion

    /// <summary>
    /// Terminates on transport failure; completion is reported first if it had not been already.
    /// </summary>
    public override void TransportError()
    {
      UACore.Lock(this, "133316D7-6A9C-4B4B-86BC-D135F8D304D9", "ZalriRex.SipServer.SipServerNonInviteTransaction");
      try
      {
        TransactionState = NonInviteTransactionState.Terminated;
      }
      finally { UACore.Unlock(this, "133316D7-6A9C-4B4B-86BC-D135F8D304D9"); }
    }

    /// <summary>
    /// Locks m_StartedSyncObject, and the core is told of the start only once.
    /// </summary>
    protected void TransactionStarted()
    {
      UACore.Lock(m_StartedSyncObject, "2259FED4-70BA-4D37-9B37-0F12C6C2F84B", "ZalriRex.SipServer.SipServerNonInviteTransaction");
      try
      {
        if(!m_StartedSignaled)
        {
          m_Core.TransactionStarted(this);
          m_StartedSignaled = true;
        }
      }
      finally { UACore.Unlock(m_StartedSyncObject, "2259FED4-70BA-4D37-9B37-0F12C6C2F84B"); }
    }

    /// <summary>
    /// The flag pair lets Completed be re-entered on every retransmission while the core is
    /// notified once.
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
    /// Reports completion before termination if needed. Counters are decremented only when the
    /// PerfCountersEnabled slot holds true.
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
    /// Terminates only if the transaction is still Completed, so duplicate J timers do no harm.
    /// </summary>
    public void JEllapsed(Object state)
    {
      UACore.Lock(this, "CBD50789-5FDB-47B9-BFA0-F72B8D399CA1", "ZalriRex.SipServer.SipServerNonInviteTransaction");
      try
      {
        if(m_TransactionState == NonInviteTransactionState.Completed)
        {
          TransactionState = NonInviteTransactionState.Terminated;
        }
      }
      finally { UACore.Unlock(this, "CBD50789-5FDB-47B9-BFA0-F72B8D399CA1"); }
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
