/*
 * Declares one shared trace source for realtime contact diagnostics, which logs at every level,
 * plus integer event identifiers to pass with its trace calls.
 */
using System.Diagnostics;

namespace Belnolia.Api.Diagnostics
{
    public static class Tracers
    {
        /// <summary>
        /// All lets every severity through unless listener filters narrow it.
        /// </summary>
        private static readonly SourceLevels DefaultLevel = SourceLevels.All;
        public static readonly TraceSource RealtimeContacts = new TraceSource("Belnolia.Api.Realtime.Contacts", DefaultLevel);
    }

    public static class Events
    {
        public static readonly int Unknown = 0;
        public static readonly int DataRetrieved = 100001;
        public static readonly int KeyNotFound = 200001;
    }
}
