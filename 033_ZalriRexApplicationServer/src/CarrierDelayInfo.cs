using System;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// The pacing of one carrier: when its last call was placed, so the next waits the carrier's
    /// dialing delay.
    /// </summary>
    internal class CarrierDelayInfo
    {
        public DateTime LastCall = DateTime.MinValue;
    }
}
