namespace PASCH.MSDB5500.Net.AdminServer
{
    /// <summary>
    /// The holder of hidden constant strings that SupervisionBaseClass and Production read (the key
    /// format and separators of the published values, the production key). Their texts are not in the
    /// tree and are not decoded: each constant hands back its own name.
    /// </summary>
    internal static class ScriptSerializer
    {
        internal const string ADAPTER_REPORTERROR_EVENTLOGON60_EVENTLOGON60_INDEXZERO7 = nameof(ADAPTER_REPORTERROR_EVENTLOGON60_EVENTLOGON60_INDEXZERO7);
        internal const string ADAPTER_REPORTERROR_EVENTLOGON60_EVENTLOGON60_INDEXZERO40 = nameof(ADAPTER_REPORTERROR_EVENTLOGON60_EVENTLOGON60_INDEXZERO40);
        internal const string ADAPTER_REPORTERROR_EVENTLOGON60_EVENTLOGON60_INDEXZERO55 = nameof(ADAPTER_REPORTERROR_EVENTLOGON60_EVENTLOGON60_INDEXZERO55);
        internal const string ADAPTER_REPORTERROR_EVENTLOGON60_EVENTLOGON60_INDEXZERO59 = nameof(ADAPTER_REPORTERROR_EVENTLOGON60_EVENTLOGON60_INDEXZERO59);
        internal const string ADAPTER_REPORTERROR_EVENTLOGON60_SHAREINFO65_INDEXONE54_EVENTLOGON60_ADAPTER65_OBJECT47 = nameof(ADAPTER_REPORTERROR_EVENTLOGON60_SHAREINFO65_INDEXONE54_EVENTLOGON60_ADAPTER65_OBJECT47);
    }
}
