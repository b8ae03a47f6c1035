namespace ZalriRex.Dialer
{
    /// <summary>Texts of the dialer's manual-dial log lines.</summary>
    internal static class ResourcesDispatcherLink
    {
        internal const string ContactForManualDialCanceled = "The workflow canceled the manual dial {0}";
        internal const string ManualLinesUpdated = "Manual lines in use: {0} at location {1}";
    }
}
