namespace ZalriRex.ApplicationServer.Diagnostics
{
    /// <summary>Categories of the dialer's log lines.</summary>
    public static class LoggerNames
    {
        public const string Exception = "Exception";
        public const string Manual = "Manual";
    }
}
