namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Outcome of a CTI request (Result.Code).
    /// </summary>
    public enum ResultCode
    {
        Success = 0,
        Failed = 1,
    }
}
