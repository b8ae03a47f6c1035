using System;

namespace ZalriRex.AgendaServer
{
    /// <summary>A period of a day of a PlanningMap: from, to, and whether it is worked.</summary>
    public class PlanningMapItem
    {
        public PlanningMapItem(DateTime from, DateTime to, bool working)
        {
            From = from;
            To = to;
            Working = working;
        }

        public DateTime From { get; private set; }
        public DateTime To { get; private set; }
        public bool Working { get; private set; }
    }
}
