using System;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Recording options of a domain, as flags (tested with Mode &amp; X).
    /// </summary>
    [Flags]
    public enum RecordingMode
    {
        Standard = 0,
        CALL_END = 0x01,
        CONSULT = 0x02,
        OnDemand = 0x04,
        Session = 0x08,
        SingleFile = 0x10,
    }
}
