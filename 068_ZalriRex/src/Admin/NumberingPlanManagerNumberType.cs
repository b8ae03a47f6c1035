using System;

namespace ZalriRex.Admin
{
    /// <summary>
    /// Kinds of numbers a numbering plan manager lists; flags, so one value can name several kinds.
    /// </summary>
    [Flags]
    public enum NumberingPlanManagerNumberType
    {
        None = 0,
        Geographic = 0x1,
        Mobile = 0x2,
        NationalService = 0x4,
    }
}
