/*
 * Holds the recording mode, Standard by default, and four start and stop command strings. ToString
 * joins the mode's number and the commands without separators, treating nulls as empty, so value 2
 * with only RecStopMixedCmd "x" gives "2x".
 */
using System;

namespace ZalriRex.ApplicationServer
{
    public class RecordingSettings
    {
        public RecordingMode Mode { get; set; }

        public String RecStartUnmixedCmd { get; set; }

        public String RecStopUnmixedCmd { get; set; }

        public String RecStartMixedCmd { get; set; }

        public String RecStopMixedCmd { get; set; }

        public RecordingSettings()
        {
            Mode = RecordingMode.Standard;
        }

        public override string ToString()
        {
            return ((Int32)Mode).ToString() + (RecStartUnmixedCmd ?? String.Empty) + (RecStopUnmixedCmd ?? String.Empty) + (RecStartMixedCmd ?? String.Empty) + (RecStopMixedCmd ?? String.Empty);
        }
    }
}
