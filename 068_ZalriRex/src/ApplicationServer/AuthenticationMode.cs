namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Zero means no authentication, so an unset AuthenticationMode field already reads as None.
    /// </summary>
    public enum AuthenticationMode { None=0, Basic=1, Digest=2, Bearer=3, Rest=4, Server=5, Insecure=6 }
}
