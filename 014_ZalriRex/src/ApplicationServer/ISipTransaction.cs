namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// A SIP transaction as its messages see it: a failed send is reported to it.
    /// </summary>
    public interface ISipTransaction
    {
        void Process(SipRequest request);
        void Process(SipResponse response);
        void TransportError();
        SipRequest InitialRequest { get; }
    }

    /// <summary>
    /// The dialog a SIP message belongs to.
    /// </summary>
    public interface ISipDialog
    {
    }
}
