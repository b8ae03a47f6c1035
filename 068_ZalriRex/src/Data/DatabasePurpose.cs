namespace ZalriRex.Data
{
    /// <summary>
    /// What a database created by the server is for; IDbManagementAddon.DatabaseCreated receives
    /// it to decide which credentials get access.
    /// </summary>
    public enum DatabasePurpose
    {
        Configuration = 0,
        ZalriRexProject,
        CRData,
        CRLog,
        CRQueue,
        CRStatistics,
        Control,
        DispatcherData,
        Supervision,
        AgendaMonitoring,
        BlackList,
        BlacklistData = BlackList,
        BlackListApplication = BlackList,
    }
}
