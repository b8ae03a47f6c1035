using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using ZalriRex.ApplicationServer;

namespace Belnolia.Plugins
{
    /// <summary>
    /// One accepted bucket definition: its name, role, retention, shard duration and timing.
    /// For history buckets PeriodSeconds decides the length of a period, and RefreshSeconds
    /// decides whether the still-open period is also written.
    /// The realtime bucket also carries its coalescing window and heartbeat.
    /// </summary>
    internal class BucketSpec
    {
        public string Name;
        public BucketRole Role;
        public bool Enabled;
        public string Description;

        /// <summary>Seconds. 0 = INFINITE.</summary>
        public long RetentionSeconds;
        public long ShardSeconds;

        /// <summary>Length of a history period. History buckets only.</summary>
        public int PeriodSeconds;

        /// <summary>0 = completed periods only; positive = also write the still-open period.</summary>
        public int RefreshSeconds;

        /// <summary>Why this bucket should not be written to, or null if it may be.</summary>
        public string Problem;

        /// <summary>Coalescing window of the realtime bucket, in ms.</summary>
        public int CoalesceMs;

        /// <summary>Heartbeat of the realtime bucket, in seconds.</summary>
        public int HeartbeatSeconds;

        /// <summary>
        /// How often a history bucket is written: the refresh interval, or the period when there
        /// is none.
        /// </summary>
        public int WriteEverySeconds
        {
            // A negative RefreshSeconds also falls back to the period, while CompletedOnly is true
            // only for exactly 0. For example, period 3600 with refresh 60 writes every 60 s.
            get { return RefreshSeconds <= 0 ? PeriodSeconds : RefreshSeconds; }
        }

        public bool CompletedOnly
        {
            get { return RefreshSeconds == 0; }
        }

        public override string ToString()
        {
            // Any role other than Realtime and History is described as config.
            string roles = Role == BucketRole.Realtime
                ? string.Format(CultureInfo.InvariantCulture, "{0} (realtime, coalesce {1} ms, heartbeat {2} s, retention {3})",
                    Name, CoalesceMs, HeartbeatSeconds, DescribeRetention())
                : Role == BucketRole.History
                    ? string.Format(CultureInfo.InvariantCulture, "{0} (history, period {1} s, {2}, retention {3})",
                        Name, PeriodSeconds,
                        CompletedOnly ? "completed periods only" : "refresh " + RefreshSeconds.ToString(CultureInfo.InvariantCulture) + " s",
                        DescribeRetention())
                    : string.Format(CultureInfo.InvariantCulture, "{0} (config, retention {1})", Name, DescribeRetention());
            return roles + (Problem == null ? string.Empty : "  <-- NOT WRITTEN TO: " + Problem);
        }

        public string DescribeRetention()
        {
            // Whole days print as days and anything else as whole hours, truncated: 172800 gives
            // "2 d", 5400 gives "1 h".
            if (RetentionSeconds == 0)
                return "infinite";
            if (RetentionSeconds % 86400 == 0)
                return (RetentionSeconds / 86400).ToString(CultureInfo.InvariantCulture) + " d";
            return (RetentionSeconds / 3600).ToString(CultureInfo.InvariantCulture) + " h";
        }
    }

    /// <summary>
    /// The applied bucket definitions: one configuration bucket, one realtime bucket, and any
    /// number of history buckets.
    /// </summary>
    internal class BucketPlan
    {
        /// <summary>
        /// Config and Realtime stay null until assigned; ToString lists only the names in All.
        /// </summary>
        public BucketSpec[] History = new BucketSpec[0];
        public BucketSpec Config;
        public BucketSpec Realtime;
        public BucketSpec[] All = new BucketSpec[0];

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Names are comma-separated, and an empty plan gives an empty string.
            for (int i = 0; i < All.Length; i++)
            {
                if (i > 0)
                    builder.Append(", ");
                builder.Append(All[i].Name);
            }
            return builder.ToString();
        }
    }

    /// <summary>
    /// One write request for a bucket.
    /// </summary>
    internal class InfluxWriteBatch
    {
        public string Bucket;
        public BucketRole Role;
        public string Body;
        public int LineCount;
        public DateTime CreatedUtc;

        /// <summary>
        /// Runs when the store accepts the request.
        /// </summary>
        public Action OnAccepted;

        /// <summary>
        /// Runs when the request completes.
        /// </summary>
        public Action OnCompleted;
    }
}
