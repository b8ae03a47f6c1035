using System;
using System.Collections.Generic;
using System.IO;

namespace ZalriRex.Dialer
{
    /// <summary>DialerDiagnostics provides execution information for the dialer, which can be dumped to be processed later.</summary>
    public class DialerDiagnostics
    {
        private string dialingGroup;
        private string activity;
        private DateTime start;
        private TimeSpan duration;
        private int agentsTotal;
        private int agentsTargeted;
        private int agentsReady;
        private int agentsWrapup;
        private int agentsLocked;
        private int contactsLocked;
        private bool progressive;
        private bool needingProgressive;
        private bool nonMixedModePredictive;
        private bool mixedModePredictive;
        private int locks;
        private bool waitingForAgents;
        private int prediction;
        private bool limitedByLinesRestriction;
        private bool limitedByAmountOfDialableRecords;
        private bool limitedByAbandonRate;
        private bool limitedByMaxDial;
        private bool limitedByCarrierCaps;

        /// <summary>ctor initializes a DialerDiagnostics instance.</summary>
        public DialerDiagnostics(string dialingGroup)
        {
            // StartTime is taken in UTC, matching the "u" format used when dumping.
            DialingGroup = dialingGroup;
            StartTime = DateTime.UtcNow;
        }

        /// <summary>The global queue to collect diagnostics from dialers.</summary>
        private static Queue<DialerDiagnostics> diagnostics = new Queue<DialerDiagnostics>();

        /// <summary>DialingGroup identifies the dialed group.</summary>
        public string DialingGroup { get { return dialingGroup; } set { dialingGroup = value; } }

        /// <summary>CurrentActivity identifies the active activity.</summary>
        public string CurrentActivity { get { return activity; } set { activity = value; } }

        /// <summary>StartTime is the time the iteration started.</summary>
        public DateTime StartTime { get { return start; } set { start = value; } }

        /// <summary>Duration is the time the iteration took.</summary>
        public TimeSpan Duration { get { return duration; } set { duration = value; } }

        /// <summary>AgentsTotal is the total number of agents belonging to this dialing group.</summary>
        public int AgentsTotal { get { return agentsTotal; } set { agentsTotal = value; } }

        /// <summary>AgentsTargeted is the number of agents which can accept contacts from the dialer group (some agents can have been specifically dedicated to IVR campaigns, for instance).</summary>
        public int AgentsTargeted { get { return agentsTargeted; } set { agentsTargeted = value; } }

        /// <summary>AgentsReady is the number of targeted agents which are in the Ready state.</summary>
        public int AgentsReady { get { return agentsReady; } set { agentsReady = value; } }

        /// <summary>AgentsWrapup is the number of targeted agents which are in the Wrapup state.</summary>
        public int AgentsWrapup { get { return agentsWrapup; } set { agentsWrapup = value; } }

        /// <summary>AgentsLocked is the number of targeted agents which are locked to a contact which is to be assigned at the designated moment in time.</summary>
        public int AgentsLocked { get { return agentsLocked; } set { agentsLocked = value; } }

        /// <summary>LockedConnectedOrProgressingCalls is the number of contacts which have been locked but not assigned yet.</summary>
        public int LockedConnectedOrProgressingCalls { get { return contactsLocked; } set { contactsLocked = value; } }

        /// <summary>IsProgressive indicates whether the dialing group is in progressive mode, considering the activity</summary>
        public bool IsProgressive { get { return progressive; } set { progressive = value; } }

        /// <summary>IsNeedingProgressive indicates whether the dialing group is in need of more progressive mode to catch up with expirations.</summary>
        public bool IsNeedingProgressive { get { return needingProgressive; } set { needingProgressive = value; } }

        /// <summary>IsNonMixedModePredictive indicates whether the dialing group has predictive in non mixed mode.</summary>
        public bool IsNonMixedModePredictive { get { return nonMixedModePredictive; } set { nonMixedModePredictive = value; } }

        /// <summary>IsMixedModePredictive indicates whether the dialing group has mixed mode predictive.</summary>
        public bool IsMixedModePredictive { get { return mixedModePredictive; } set { mixedModePredictive = value; } }

        /// <summary>NewAgentsLocks identifies the number of agents which are locked as a result of this dial iteration.</summary>
        public int NewAgentsLocks { get { return locks; } set { locks = value; } }

        /// <summary>WaitingForAgent indicates whether there is a free agent preventing dial to continue.</summary>
        public bool WaitingForAgent { get { return waitingForAgents; } set { waitingForAgents = value; } }

        /// <summary>DialPrediction is the prediction the dialer group has done.</summary>
        public int DialPrediction { get { return prediction; } set { prediction = value; } }

        /// <summary>LimitedByLinesRestriction indicates that the amount of lines allowed limits the dialing.</summary>
        public bool LimitedByLinesRestriction { get { return limitedByLinesRestriction; } set { limitedByLinesRestriction = value; } }

        /// <summary>LimitedByAmountOfDialableRecords indicates that if there a lack of contacts to dial limits the dialing.</summary>
        public bool LimitedByAmountOfDialableRecords { get { return limitedByAmountOfDialableRecords; } set { limitedByAmountOfDialableRecords = value; } }

        /// <summary>LimitedByAbandonRate indicates that the amount of Abandoned allowed limits the dialing.</summary>
        public bool LimitedByAbandonRate { get { return limitedByAbandonRate; } set { limitedByAbandonRate = value; } }

        /// <summary>LimitedByMaxDialPerAgent indicates that the amount of contacts allowed to be dialed by agent limits the dialing.</summary>
        public bool LimitedByMaxDialPerAgent { get { return limitedByMaxDial; } set { limitedByMaxDial = value; } }

        /// <summary>LimitedByCarrierCaps indicates that the limit of carrier capacity is reached.</summary>
        public bool LimitedByCarrierCaps { get { return limitedByCarrierCaps; } set { limitedByCarrierCaps = value; } }

        /// <summary>Stop ends this diagnostic collection and registers it in the queue for later collection.</summary>
        public void Stop()
        {
            DateTime now = DateTime.UtcNow;
            // Duration is measured from StartTime. That is the construction time unless the
            // property was set later, in which case the measurement starts from that value.
            Duration = now.Subtract(StartTime);
            // The queue is static and shared by every dialing group, and it holds entries until
            // Dump runs. Calling Stop twice on one instance enqueues it twice, so it is dumped
            // twice.
            diagnostics.Enqueue(this);
        }

        /// <summary>Dump dumps all existing diagnsotics collected.</summary>
        public static void Dump(string fileName)
        {
            // CreateText overwrites any existing file. Each dump therefore holds one header plus
            // only the entries queued since the previous dump, because dumped entries are
            // dequeued.
            using (StreamWriter sw = File.CreateText(fileName))
            {
                // '?' is the field separator. The header order must match the value array below,
                // which puts IsMixedModePredictive before IsNonMixedModePredictive and lists the
                // limits starting with LimitedByAbandonRate, unlike the declaration order.
                sw.WriteLine("DialingGroup?CurrentActivity?StartTime?Duration?AgentsTotal?AgentsTargeted?AgentsReady?AgentsWrapup?AgentsLocked?LockedConnectedOrProgressingCalls?IsProgressive?IsNeedingProgressive?IsMixedModePredictive?IsNonMixedModePredictive?NewAgentsLocks?WaitingForAgent?DialPrediction?LimitedByAbandonRate?LimitedByAmountOfDialableRecords?LimitedByLinesRestriction?LimitedByMaxDialPerAgent?LimitedByCarrierCaps");

                while (diagnostics.Count > 0)
                {
                    DialerDiagnostics diagnostic = diagnostics.Dequeue();
                    // Null entries produce no row.
                    if (diagnostic != null)
                    {
                        // StartTime uses the "u" pattern, yyyy-MM-dd HH:mm:ssZ. Duration is cast
                        // to int, so whole milliseconds are kept and a fraction is dropped: 1.9 ms
                        // becomes 1. Booleans are written as lowercase "true" or "false", and a
                        // null group or activity name becomes an empty field.
                        sw.WriteLine(string.Join("?", new object[] {
                            diagnostic.DialingGroup, diagnostic.CurrentActivity, diagnostic.StartTime.ToString("u"), (int)diagnostic.Duration.TotalMilliseconds,
                            diagnostic.AgentsTotal, diagnostic.AgentsTargeted, diagnostic.AgentsReady, diagnostic.AgentsWrapup, diagnostic.AgentsLocked, diagnostic.LockedConnectedOrProgressingCalls,
                            diagnostic.IsProgressive ? "true" : "false", diagnostic.IsNeedingProgressive ? "true" : "false", diagnostic.IsMixedModePredictive ? "true" : "false", diagnostic.IsNonMixedModePredictive ? "true" : "false",
                            diagnostic.NewAgentsLocks, diagnostic.WaitingForAgent ? "true" : "false", diagnostic.DialPrediction, diagnostic.LimitedByAbandonRate ? "true" : "false",
                            diagnostic.LimitedByAmountOfDialableRecords ? "true" : "false", diagnostic.LimitedByLinesRestriction ? "true" : "false",
                            diagnostic.LimitedByMaxDialPerAgent ? "true" : "false", diagnostic.LimitedByCarrierCaps ? "true" : "false" }));
                    }
                }
            }
            diagnostics.Clear();
        }
    }
}
