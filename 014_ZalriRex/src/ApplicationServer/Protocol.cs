namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Transport of a SIP message, as written in a Via header ("SIP/2.0/UDP") or a transport URI
    /// parameter; names are parsed case-insensitively.
    /// </summary>
    public enum Protocol
    {
        UDP = 0,
        TCP = 1,
        TLS = 2,
        SCTP = 3
    }

    /// <summary>
    /// The IP transport of a channel; its values match those of <see cref="Protocol"/>.
    /// </summary>
    public enum IPProtocolType
    {
        Udp = Protocol.UDP,
        Tcp = Protocol.TCP
    }
}
