/*
 * Bit flags for media kinds, which combine with bitwise OR into one byte.
 */
using System;

namespace Belnolia.Client
{
    #region MediaTypes Enum
    [Flags]
    public enum MediaTypes : byte
    {
        None = 0,
        Voice = 0x01,
        Mail = 0x02,
        Chat = 0x04,
        /// <summary>
        /// Sets all eight bits, so it also covers bits that no member names.
        /// </summary>
        Any = 0xff
    }
    #endregion MediaTypes Enum
}
