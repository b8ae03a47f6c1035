/*
 * Combinable flags: Video | SMS gives 3, and zero means none is set.
 */
using System;

namespace ZalriRex.Data
{
    // System.Int32
    [Flags]
    public enum ContactSubTypes
    {
        Undefined = 0,
        Video = 1,
        SMS = 2,
        Fax = 4,
    }
}
