using System;

namespace ZalriRex.ApplicationServer.Diagnostics
{
    /// <summary>
    /// Level of a monitored item, and the mask of levels a monitor lets through: an item is kept when
    /// it shares a flag with the monitor's LogLevel. The folders spell the same level several ways;
    /// each spelling is a member and spellings of one meaning share one value.
    /// </summary>
    [Flags]
    public enum MonitoringLevel
    {
        None = 0,

        Critical = 0x0001,
        CriticalError = Critical,
        FatalError = Critical,
        Emergency = Critical,
        ShowStopper = Critical,
        Terminal = Critical,
        IsCritical = Critical,

        Error = 0x0002,
        ERROR = Error,
        Errors = Error,
        error = Error,
        Exception = Error,
        FAIL = Error,
        IsError = Error,
        ConnectionError = Error,
        Major = Error,

        Warning = 0x0004,
        WARNING = Warning,
        Warn = Warning,
        Warnings = Warning,
        IsWarning = Warning,
        HighWarning = Warning,
        Medium = Warning,
        Minor = Warning,

        Information = 0x0008,
        Info = Information,
        INFO = Information,
        Informational = Information,
        INFORMATIONAL = Information,
        InformationImportant = Information,
        Normal = Information,
        Standard = Information,
        NormalWithProductionInfo = Information,
        High = Information,
        One = Information,
        Log = Information,
        Event = Information,
        IsMonitoringEnabled = Information,

        Assertion = 0x0010,
        Assert = Assertion,

        Debug = 0x0020,
        DebugMin = Debug,
        IsServiceDebug = Debug,
        Diagnostic = Debug,
        Trace = Debug,
        TRACE = Debug,
        Low = Debug,
        SubRoutine = Debug,

        Verbose = 0x0040,
        VERBOSE = Verbose,
        DebugVerbose = Verbose,
        NormalVerbose = Verbose,
        Detailed = Verbose,
        Details = Verbose,
        Full = Verbose,
        FULLDETAIL = Verbose,
        FULLDETAILVERBOSE = Verbose,

        Service = 0x0080,
        Administrative = 0x0100,
        Business = 0x0200,
        Interoperation = 0x0400,
        Commands = 0x0800,

        ErrorWarning = Error | Warning,
        WarningInformation = Warning | Information,
        InformationWarning = Warning | Information,
        VerboseWarning = Warning | Verbose,

        AllowAll = 0x7FFFFFFF,
        All = AllowAll,
        AllLevels = AllowAll,
        TurnOn = AllowAll,
    }
}
