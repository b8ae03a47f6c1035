/*
 * Holds what server INVITE and non-INVITE transactions share: the initial and last received
 * request, the current response, and an identifier taken from the top Via. Each Process overload
 * binds a request or response to this transaction and hands it to the core's
 * ProcessServerTransaction under the transaction's lock. Match and MatchCancel compare an incoming
 * request with the initial request to decide whether it belongs to this transaction.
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
  public abstract class SipServerTransaction:SipTransaction
  {
    protected SipResponse m_Response;
    protected SipRequest m_LastReceived;
    /// <summary>
    /// Set only when the top Via branch has the seven-character prefix checked below; otherwise it
    /// stays null.
    /// </summary>
    public string m_Id;

    public SipServerTransaction(SipRequest initialrequest,UACore core):
      base(initialrequest,core)
    {
      m_LastReceived = initialrequest;

      ViaHeader via=initialrequest.SipHeaders.Via[0];
      string branchparam=via.Parameters.Branch;
      // Requires the seven-character prefix plus at least one more character. For example, branch
      // z9hG4bKabc gives abc followed by the Via sent-by and the method name.
      if(branchparam!=null && branchparam.Length>7 && branchparam[0]=='z' && branchparam[1]=='9' && branchparam[2]=='h' && branchparam[3]=='G' && branchparam[4]=='4' && branchparam[5]=='b' && branchparam[6]=='K')
      {
        m_Id = branchparam.Substring(7) + via.SentBy + initialrequest.RequestLine.Method;
      }
   }

    /// <summary>
    /// Starts as the initial request; the subclasses replace it with each request passed to
    /// ProcessRequest.
    /// </summary>
    public SipRequest LastReceived{get{return m_LastReceived;}}

    /// <summary>The last response sent (or about to be sent) by this transaction.</summary>
    public SipResponse LastResponse{get{return m_Response;}}

    /// <summary>
    /// Empty defaults; the invite and non-invite subclasses override both methods.
    /// </summary>
    public virtual void ProcessRequest(SipRequest request)
    {
    }

    public virtual void ProcessResponse(SipResponse response)
    {
    }

    /// <summary>
    /// Binds the request to this transaction before the core sees it, and holds this transaction's
    /// lock while doing so.
    /// </summary>
    public override void Process(SipRequest request) {
      UACore.Lock(this, "A40752A2-28E9-4405-BF34-FD5245FA31EB", "ZalriRex.SipServer.SipServerTransaction");
      try {
        request.Transaction = this;
        m_Core.ProcessServerTransaction(request);
      } finally { 
        UACore.Unlock(this, "A40752A2-28E9-4405-BF34-FD5245FA31EB"); 
      }
    }

    public override void Process(SipResponse response) {
      UACore.Lock(this, "E2DEBDBA-83B9-41BC-857F-575B573CD91E", "ZalriRex.SipServer.SipServerTransaction");
      try {
        response.Transaction = this;
        m_Core.ProcessServerTransaction(response);
      } finally { 
        UACore.Unlock(this, "E2DEBDBA-83B9-41BC-857F-575B573CD91E"); 
      }
    }

    /// <summary>
    /// Compares the request with the initial request by Call-ID, CSeq, request URI, From and To
    /// tags and the full text of the top Via. The rules differ by method.
    /// </summary>
    public bool Match(SipRequest request)
    {
      if(request.RequestLine.Method == SipRequest.Method.INVITE)
      {
        // For INVITE, the To tag also matches when the new request has none and the initial
        // request has one.
        if( request.SipHeaders.CallID.Value == m_InitialRequest.SipHeaders.CallID.Value &&
            request.SipHeaders.CSeq.ToString() == m_InitialRequest.SipHeaders.CSeq.ToString() &&
            request.RequestLine.URI.CompareTo(m_InitialRequest.RequestLine.URI)==0 &&
            (request.SipHeaders.To.Parameters.Tag == m_InitialRequest.SipHeaders.To.Parameters.Tag || (request.SipHeaders.To.Parameters.Tag == null && m_InitialRequest.SipHeaders.To.Parameters.Tag != null)) &&  
            request.SipHeaders.From.Parameters.Tag == m_InitialRequest.SipHeaders.From.Parameters.Tag && 
            request.SipHeaders.Via[0].ToString() == m_InitialRequest.SipHeaders.Via[0].ToString()) return true;
        return false;
      }
      else
      {
        if(request.RequestLine.Method == SipRequest.Method.ACK)
        {
          // An ACK's CSeq method differs from the INVITE's, so only the sequence number is
          // compared. Its To tag must equal the one in the response sent, which requires
          // m_Response to be set.
          return ( request.SipHeaders.CallID.Value == m_InitialRequest.SipHeaders.CallID.Value &&
            request.SipHeaders.CSeq.Sequence == m_InitialRequest.SipHeaders.CSeq.Sequence &&
            request.RequestLine.URI.CompareTo(m_InitialRequest.RequestLine.URI)==0 &&
            request.SipHeaders.From.Parameters.Tag == m_InitialRequest.SipHeaders.From.Parameters.Tag && 
            request.SipHeaders.Via[0].ToString() == m_InitialRequest.SipHeaders.Via[0].ToString() &&
            request.SipHeaders.To.Parameters.Tag == m_Response.SipHeaders.To.Parameters.Tag);
        }
        else
        {
          // Other methods must match every field exactly, with CSeq compared as text.
          return ( request.SipHeaders.CallID.Value == m_InitialRequest.SipHeaders.CallID.Value &&
            request.SipHeaders.CSeq.ToString() == m_InitialRequest.SipHeaders.CSeq.ToString() &&
            request.RequestLine.URI.CompareTo(m_InitialRequest.RequestLine.URI)==0 &&
            request.SipHeaders.To.Parameters.Tag == m_InitialRequest.SipHeaders.To.Parameters.Tag && 
            request.SipHeaders.From.Parameters.Tag == m_InitialRequest.SipHeaders.From.Parameters.Tag && 
            request.SipHeaders.Via[0].ToString() == m_InitialRequest.SipHeaders.Via[0].ToString());
        }
      }
    }

    public bool MatchCancel(SipRequest request)
    {
      // When the branch starts with the magic cookie, the branch and sent-by are enough, and
      // transactions started by ACK or CANCEL are never matched.
      if(request.SipHeaders.Via[0].Parameters.Branch!=null && request.SipHeaders.Via[0].Parameters.Branch.StartsWith(BranchHeaderParameter.MagicCookie))
      {
        return (
          request.SipHeaders.Via[0].Parameters.Branch == m_InitialRequest.SipHeaders.Via[0].Parameters.Branch &&
          request.SipHeaders.Via[0].SentBy == m_InitialRequest.SipHeaders.Via[0].SentBy && 
          m_InitialRequest.RequestLine.Method!= SipRequest.Method.ACK && 
          m_InitialRequest.RequestLine.Method!= SipRequest.Method.CANCEL);
      }
      else
      {
        // RFC2543
        return ( 
          request.RequestLine.URI.CompareTo(m_InitialRequest.RequestLine.URI)==0 &&
          request.SipHeaders.To.Parameters.Tag == m_InitialRequest.SipHeaders.To.Parameters.Tag && 
          request.SipHeaders.From.Parameters.Tag == m_InitialRequest.SipHeaders.From.Parameters.Tag && 
          request.SipHeaders.CallID.Value == m_InitialRequest.SipHeaders.CallID.Value &&
          request.SipHeaders.CSeq.Sequence == m_InitialRequest.SipHeaders.CSeq.Sequence && 
          request.SipHeaders.Via[0].ToString() == m_InitialRequest.SipHeaders.Via[0].ToString());
      }
    }
  }
}
