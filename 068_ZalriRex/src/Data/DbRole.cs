using System;

namespace ZalriRex.Data
{
    /// <summary>
    /// Database roles, as flags. Each member's name is the name of the role in the database
    /// (BaseDbManagement passes role.ToString() to sp_addrolemember, and credentials name their
    /// roles in http.config by these names), so every name has a value of its own.
    /// </summary>
    [Flags]
    public enum DbRole : long
    {
        None = 0,
        Admin = 1L << 0,
        Agent = 1L << 1,
        ApplicationUser = 1L << 2,
        BillingAccess = 1L << 3,
        CRRole = 1L << 4,
        CollectorUser = 1L << 5,
        Configuration = 1L << 6,
        CrAdmin = 1L << 7,
        DataReader = 1L << 8,
        DataWriter = 1L << 9,
        DbController = 1L << 10,
        DbDataCollector = 1L << 11,
        DbOwner = 1L << 12,
        DbViewer = 1L << 13,
        DboRole = 1L << 14,
        Dialer = 1L << 15,
        DispatcherRole = 1L << 16,
        Importer = 1L << 17,
        MainApplication = 1L << 18,
        Observer = 1L << 19,
        Operator = 1L << 20,
        PowerUser = 1L << 21,
        Reports = 1L << 22,
        SpecificResources = 1L << 23,
        StoredProcedureExecuter = 1L << 24,
        Supervisor = 1L << 25,
        Technical = 1L << 26,
        Users = 1L << 27,
        Viewer = 1L << 28,
        WebAppRole = 1L << 29,
        WebCallback = 1L << 30,
        db_datareader = 1L << 31,
        ncrdesign = 1L << 32,
        ncrdesignadmin = 1L << 33,
    }
}
