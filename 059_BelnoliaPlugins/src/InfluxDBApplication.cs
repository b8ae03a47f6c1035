/*
 * Publishes supervision data from the dispatcher to an InfluxDB v2 server over its HTTP API. Live
 * values go to a realtime bucket, per-period aggregates go to one or more history buckets, and
 * entity labels and enumerations go to a config bucket. Dispatcher_DataChanged parses each update
 * into the per-measurement MeasurementState and marks the entity dirty. RealtimeLoop writes dirty
 * entities synchronously. TickLoop samples every entity into period accumulators each second,
 * emits a history batch whenever a bucket's write slot rolls over, and queues pending config rows
 * for the single write thread. The bucket plan and the field plan are read back from the config
 * bucket at start and on reload, swapped in as whole objects, and can also be rewritten through
 * the admin actions in ProcessRequest.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using ZalriRex.Tools.Threading;
using ZalriRex.ApplicationServer;
using ZalriRex.Dispatcher;
using ZalriRex.Admin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Belnolia.Plugins
{
    /// <summary>
    /// Log, PluginSettings and Domain come from the base class, since they are not declared here.
    /// The host calls Load, then Start, then Unload. Everything between Start and Unload runs on
    /// three threads (sampling, realtime and writing) plus the host threads that deliver dispatcher
    /// events, admin-access events and HTTP requests.
    /// </summary>
    public class InfluxDBApplication : ZalriRex.ApplicationServer.BaseApplication2<InfluxDBSettings>
    {
        /// <summary>
        /// The config bucket always goes by this name: ReadPlanFromConfig renames whatever config
        /// bucket the plan describes to it. The same word is also the role string that marks a
        /// bucketConfig row as the config bucket.
        /// </summary>
        private const string ConfigBucket = "config";
        /// <summary>
        /// Each point of this measurement describes one bucket: the bucket name is a tag, and role,
        /// enabled, retention, shard, period, refresh, coalescing and heartbeat are fields. It is
        /// written by WriteBucketConfig and read back with last() and a pivot by
        /// ReadPlanFromConfig.
        /// </summary>
        private const string BucketConfigMeasurement = "bucketConfig";
        /// <summary>
        /// Each point of this measurement is tagged with a measurement name and a field name and
        /// carries two booleans, realtime and history. WriteFieldConfig writes one point for every
        /// field, and ReadFieldPlanFromConfig reads them back.
        /// </summary>
        private const string FieldConfigMeasurement = "fieldConfig";

        /// <summary>
        /// The dispatcher data keys whose values arrive as string arrays. A FieldSpec picks one of
        /// these keys and an element index within its array, and DescribeDataKey turns each key
        /// into a group name for the admin panel.
        /// </summary>
        private const string ParametersDataKey = "@@Parameters";
        private const string RealTimeDataKey = "@@RealTime";
        private const string HistoryDataKey = "@@History";
        private const string ProductionDataKey = "@@Production";
        private const string ContactListDataKey = "@@ContactListInfo";
        private const string RemarksDataKey = "@@Remarks";
        /// <summary>
        /// Name of the ConfigTracker that holds enumeration entries; PublishEnumeration submits one
        /// entry per value into it.
        /// </summary>
        private const string EnumMeasurement = "enum";
        /// <summary>
        /// The tag that carries an entity's readable label on every realtime and history line. The
        /// same string is reused as the JSON key "name" when bucket lists and token permissions are
        /// read from the server.
        /// </summary>
        private const string LabelTagName = "name";
        /// <summary>
        /// Enumeration types combine with a value index to form config keys, so "agentState/3"
        /// holds the name at index 3 of AgentStateNames.
        /// </summary>
        private const string AgentStateEnumType = "agentState";
        private const string OutboundModeEnumType = "outboundMode";

        // Agent state names, indexed by the state code.
        private static readonly string[] AgentStateNames = new[]
        {
            "Undefined", "Off", "Login", "Pause", "Waiting", "OnLine", "WrapUp", "Logout",
            "Supervision", "Preview", "WaitingForVoice", "QualityControl", "Administration", "Reporting", "Alerting"
        };

        /// <summary>
        /// These three codes are the states that LoggedInFlag treats as not logged in; at these
        /// positions AgentStateNames reads Undefined, Off and Logout.
        /// </summary>
        private const int AgentStateUndefined = 0;
        private const int AgentStateOff = 1;
        private const int AgentStateLoggedOut = 7;

        /// <summary>
        /// Dialing-mode names indexed by mode code. OutboundModeText returns the raw text unchanged
        /// for any code outside 0 to 9.
        /// </summary>
        private static readonly string[] OutboundModeNames = new[]
        {
            "Undefined", "CallbacksOnly", "Preview", "Progressive", "Power", "Predictive", "Fixed", "RestrictedPower", "Search", "Workflow"
        };

        /// <summary>
        /// The sampling thread wakes every 200 ms, so a change of UTC second is noticed within 200
        /// ms. The same value is the default realtime coalescing interval, both in DefaultPlan and
        /// for a bucketConfig row that has no coalesceMs.
        /// </summary>
        private const int TickIntervalMs = 200;
        /// <summary>
        /// A new second is sampled when its Second value divides by this number; with 1, every
        /// second that the tick thread sees is sampled.
        /// </summary>
        private const int SampleIntervalSeconds = 1;
        /// <summary>
        /// This single timeout covers HTTP writes and admin calls, the wait for the sampling and
        /// realtime threads to stop in Unload, and RequestBody's wait for a complete body.
        /// </summary>
        private const int WriteTimeoutMs = 5000;
        /// <summary>
        /// Once the write queue holds this many batches, Enqueue drops new ones and counts them in
        /// m_DroppedBatches instead of growing the queue.
        /// </summary>
        private const int MaxPendingBatches = 300;
        /// <summary>
        /// ReportError logs at most one message per 60 s window; every error still replaces
        /// m_LastError for the status page.
        /// </summary>
        private const int ErrorLogThrottleMs = 60000;
        /// <summary>
        /// Start raises the process-wide DefaultConnectionLimit to at least this value, and every
        /// write also sets it on its own ServicePoint.
        /// </summary>
        private const int MaxConnections = 8;
        /// <summary>
        /// A realtime or history batch that is older than 30 s when the write thread reaches it is
        /// dropped unsent; config batches are exempt from this age check.
        /// </summary>
        private const int MaxBatchAgeMs = 30000;
        /// <summary>
        /// Upper limit for BackOff's doubling delay.
        /// </summary>
        private const int BackoffMaxMs = 60000;
        /// <summary>
        /// CoalesceWait clamps the realtime bucket's coalesceMs into the range 20 to 1000 ms.
        /// </summary>
        private const int MinCoalesceMs = 20;
        private const int MaxCoalesceMs = 1000;

        // Seconds from 0001-01-01 to 1970-01-01.
        private const double TicksEpochToUnixSeconds = 6.21355968e+10;

        /// <summary>
        /// The base for ToUnixSeconds, ToUnixMilliseconds and InstantUnixMs. Its Kind is Utc so
        /// that subtracting it from a DateTime.UtcNow value gives real elapsed time.
        /// </summary>
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Each FieldSpec lists the field name written to InfluxDB, the data key and element index
        /// it is read from, how history treats it, its InfluxDB type, and an optional converter.
        /// The dispatcher id prefix "Queue_" is stripped to give the queueId tag. oldestEnqueuedAt
        /// and longestWaitSeconds both read realtime element 1: the realtime bucket receives the
        /// instant, and history receives only the elapsed seconds.
        /// </summary>
        private static readonly MeasurementSpec QueueSpec = new MeasurementSpec("queue", "queueId", "Queue_", LabelTagName, new FieldSpec[]
        {
            new FieldSpec("waiting", RealTimeDataKey, 0, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("oldestEnqueuedAt", RealTimeDataKey, 1, FieldTreatment.LastOnly, FieldType.Integer, InstantUnixMs).OffByDefaultInHistory(),
            new FieldSpec("longestWaitSeconds", RealTimeDataKey, 1, FieldTreatment.Aggregated, FieldType.Integer, ElapsedSecondsSince, FieldScope.HistoryOnly),
            new FieldSpec("agentsReady", RealTimeDataKey, 2, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("alertLevel", RealTimeDataKey, 3, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("custom1", RealTimeDataKey, 4, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom2", RealTimeDataKey, 5, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom3", RealTimeDataKey, 6, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom4", RealTimeDataKey, 7, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom5", RealTimeDataKey, 8, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom6", RealTimeDataKey, 9, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom7", RealTimeDataKey, 10, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom8", RealTimeDataKey, 11, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom9", RealTimeDataKey, 12, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom10", RealTimeDataKey, 13, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("received", HistoryDataKey, 0, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("receivedSeconds", HistoryDataKey, 1, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("handled", HistoryDataKey, 2, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("handledSeconds", HistoryDataKey, 3, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("handledWithoutWait", HistoryDataKey, 4, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("handledWithoutWaitSeconds", HistoryDataKey, 5, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("handledAfterWait", HistoryDataKey, 6, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("handledAfterWaitSeconds", HistoryDataKey, 7, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("handledByOverflow", HistoryDataKey, 8, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("handledByOverflowSeconds", HistoryDataKey, 9, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("abandoned", HistoryDataKey, 10, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("abandonedSeconds", HistoryDataKey, 11, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("maxWaitingContacts", HistoryDataKey, 12, FieldTreatment.LastOnly, FieldType.Integer),
            new FieldSpec("maxWaitSeconds", HistoryDataKey, 13, FieldTreatment.LastOnly, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("handledWithinSla", HistoryDataKey, 14, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("answerRatePercent", HistoryDataKey, 15, FieldTreatment.LastOnly, FieldType.Float, RatioToPercent),
            new FieldSpec("serviceLevelPercent", HistoryDataKey, 16, FieldTreatment.LastOnly, FieldType.Float, RatioToPercent)
        });

        /// <summary>
        /// loggedIn, stateName and state all read realtime element 0, as a flag through
        /// LoggedInFlag, as a name through AgentStateText, and as the raw code. In the history
        /// array, counts at indexes 0 to 18 pair with durations 21 places further on, so pauseCount
        /// 1 goes with pauseSeconds 22. Preview and alerting use 40 to 43 and messages use 19 and
        /// 20. MillisecondsToSeconds turns 90000 into 90.
        /// </summary>
        private static readonly MeasurementSpec AgentSpec = new MeasurementSpec("agent", "agentId", "Agent_", LabelTagName, new FieldSpec[]
        {
            new FieldSpec("pauseReason", ParametersDataKey, 8, FieldTreatment.LastOnly, FieldType.String),
            new FieldSpec("sessionStartedAt", ParametersDataKey, 12, FieldTreatment.LastOnly, FieldType.Integer, InstantUnixMs).OffByDefaultInHistory(),
            new FieldSpec("loggedIn", RealTimeDataKey, 0, FieldTreatment.Flag, FieldType.Boolean, LoggedInFlag),
            new FieldSpec("stateName", RealTimeDataKey, 0, FieldTreatment.LastOnly, AgentStateText),
            new FieldSpec("state", RealTimeDataKey, 0, FieldTreatment.LastOnly, FieldType.Integer),
            new FieldSpec("stateChangedAt", RealTimeDataKey, 2, FieldTreatment.LastOnly, FieldType.Integer, InstantUnixMs).OffByDefaultInHistory(),
            new FieldSpec("voiceAvailable", RealTimeDataKey, 4, FieldTreatment.Flag, FieldType.Boolean),
            new FieldSpec("chatAvailable", RealTimeDataKey, 6, FieldTreatment.Flag, FieldType.Boolean),
            new FieldSpec("emailAvailable", RealTimeDataKey, 8, FieldTreatment.Flag, FieldType.Boolean),
            new FieldSpec("personalWaiting", RealTimeDataKey, 11, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("personalAbandoned", RealTimeDataKey, 12, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("personalHandled", RealTimeDataKey, 13, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("personalReceived", RealTimeDataKey, 14, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("alertLevel", RealTimeDataKey, 15, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("custom1", RealTimeDataKey, 16, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom2", RealTimeDataKey, 17, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom3", RealTimeDataKey, 18, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom4", RealTimeDataKey, 19, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom5", RealTimeDataKey, 20, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom6", RealTimeDataKey, 21, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom7", RealTimeDataKey, 22, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom8", RealTimeDataKey, 23, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom9", RealTimeDataKey, 24, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom10", RealTimeDataKey, 25, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("recording", RealTimeDataKey, 39, FieldTreatment.Flag, FieldType.Boolean),
            new FieldSpec("targetedCallbacks", RealTimeDataKey, 42, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("softphoneQuality", RealTimeDataKey, 43, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("softphoneInputBitrate", RealTimeDataKey, 44, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("softphoneOutputBitrate", RealTimeDataKey, 45, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("softphoneJitter", RealTimeDataKey, 46, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("softphoneMaxJitter", RealTimeDataKey, 47, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("softphoneLoss", RealTimeDataKey, 48, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("softphoneMaxLoss", RealTimeDataKey, 49, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("undefinedCount", HistoryDataKey, 0, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("undefinedSeconds", HistoryDataKey, 21, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("pauseCount", HistoryDataKey, 1, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("pauseSeconds", HistoryDataKey, 22, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("offCount", HistoryDataKey, 2, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("offSeconds", HistoryDataKey, 23, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("waitingCount", HistoryDataKey, 3, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("waitingSeconds", HistoryDataKey, 24, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("wrapupCount", HistoryDataKey, 4, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("wrapupSeconds", HistoryDataKey, 25, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("wrapupInboundCount", HistoryDataKey, 5, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("wrapupInboundSeconds", HistoryDataKey, 26, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("wrapupOutboundCount", HistoryDataKey, 6, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("wrapupOutboundSeconds", HistoryDataKey, 27, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("wrapupEmailCount", HistoryDataKey, 7, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("wrapupEmailSeconds", HistoryDataKey, 28, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("wrapupChatCount", HistoryDataKey, 8, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("wrapupChatSeconds", HistoryDataKey, 29, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("onlineCount", HistoryDataKey, 9, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("onlineSeconds", HistoryDataKey, 30, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("onlineInboundCount", HistoryDataKey, 10, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("onlineInboundSeconds", HistoryDataKey, 31, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("onlineOutboundCount", HistoryDataKey, 11, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("onlineOutboundSeconds", HistoryDataKey, 32, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("onlineEmailCount", HistoryDataKey, 12, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("onlineEmailSeconds", HistoryDataKey, 33, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("onlineChatCount", HistoryDataKey, 13, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("onlineChatSeconds", HistoryDataKey, 34, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("contactsHandled", HistoryDataKey, 14, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("contactsHandledSeconds", HistoryDataKey, 35, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("contactsInbound", HistoryDataKey, 15, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("contactsInboundSeconds", HistoryDataKey, 36, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("contactsOutbound", HistoryDataKey, 16, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("contactsOutboundSeconds", HistoryDataKey, 37, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("contactsEmail", HistoryDataKey, 17, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("contactsEmailSeconds", HistoryDataKey, 38, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("contactsChat", HistoryDataKey, 18, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("contactsChatSeconds", HistoryDataKey, 39, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("previewCount", HistoryDataKey, 40, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("previewSeconds", HistoryDataKey, 41, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("alertingCount", HistoryDataKey, 42, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("alertingSeconds", HistoryDataKey, 43, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("messagesSent", HistoryDataKey, 19, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("messagesReceived", HistoryDataKey, 20, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("qualifiedPositive", ProductionDataKey, 0, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("qualifiedPositiveValue", ProductionDataKey, 1, FieldTreatment.Cumulative, FieldType.Float).OffByDefault(),
            new FieldSpec("qualifiedNegative", ProductionDataKey, 2, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("qualifiedNegativeValue", ProductionDataKey, 3, FieldTreatment.Cumulative, FieldType.Float).OffByDefault(),
            new FieldSpec("qualifiedArgued", ProductionDataKey, 4, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("qualified", ProductionDataKey, 5, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("notQualified", ProductionDataKey, 6, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("completedContacts", ProductionDataKey, 23, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("completedContactsSeconds", ProductionDataKey, 24, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("agentHandled", ProductionDataKey, 51, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault()
        });

        /// <summary>
        /// Inbound history pairs a count at an even index with its duration at the next odd index,
        /// for example received 0 and receivedSeconds 1. oldestEnqueuedAt and longestWaitSeconds
        /// share realtime element 9 in the same way as the queue measurement's pair.
        /// </summary>
        private static readonly MeasurementSpec InboundSpec = new MeasurementSpec("inbound", "activityId", "Inbound_", LabelTagName, new FieldSpec[]
        {
            new FieldSpec("activeContacts", RealTimeDataKey, 0, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("systemProcessing", RealTimeDataKey, 1, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("inClosedHours", RealTimeDataKey, 2, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("inIvr", RealTimeDataKey, 3, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("waiting", RealTimeDataKey, 4, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("online", RealTimeDataKey, 5, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("wrapup", RealTimeDataKey, 6, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("overflowing", RealTimeDataKey, 7, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("transferring", RealTimeDataKey, 8, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("oldestEnqueuedAt", RealTimeDataKey, 9, FieldTreatment.LastOnly, FieldType.Integer, InstantUnixMs).OffByDefaultInHistory(),
            new FieldSpec("longestWaitSeconds", RealTimeDataKey, 9, FieldTreatment.Aggregated, FieldType.Integer, ElapsedSecondsSince, FieldScope.HistoryOnly),
            new FieldSpec("agentsReady", RealTimeDataKey, 10, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("liveMessagesSent", RealTimeDataKey, 11, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("liveMessagesReceived", RealTimeDataKey, 12, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("alertLevel", RealTimeDataKey, 13, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("custom1", RealTimeDataKey, 14, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom2", RealTimeDataKey, 15, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom3", RealTimeDataKey, 16, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom4", RealTimeDataKey, 17, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom5", RealTimeDataKey, 18, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom6", RealTimeDataKey, 19, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom7", RealTimeDataKey, 20, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom8", RealTimeDataKey, 21, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom9", RealTimeDataKey, 22, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom10", RealTimeDataKey, 23, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("received", HistoryDataKey, 0, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("receivedSeconds", HistoryDataKey, 1, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("closedContacts", HistoryDataKey, 2, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("closedContactsSeconds", HistoryDataKey, 3, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("endedInSystemProcessing", HistoryDataKey, 4, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("endedInSystemProcessingSeconds", HistoryDataKey, 5, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("endedInIvr", HistoryDataKey, 6, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("endedInIvrSeconds", HistoryDataKey, 7, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("completedIvr", HistoryDataKey, 8, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("completedIvrSeconds", HistoryDataKey, 9, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("abandonedInIvr", HistoryDataKey, 10, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("abandonedInIvrSeconds", HistoryDataKey, 11, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("abandoned", HistoryDataKey, 12, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("abandonedSeconds", HistoryDataKey, 13, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("handled", HistoryDataKey, 14, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("handledSeconds", HistoryDataKey, 15, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("overflowEvents", HistoryDataKey, 16, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("overflowedContacts", HistoryDataKey, 17, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("handledAfterWait", HistoryDataKey, 18, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("handledAfterWaitSeconds", HistoryDataKey, 19, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("handledWithoutWait", HistoryDataKey, 20, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("handledWithoutWaitSeconds", HistoryDataKey, 21, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("handledByTransfer", HistoryDataKey, 22, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("handledByTransferSeconds", HistoryDataKey, 23, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("messagesSent", HistoryDataKey, 24, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("messagesReceived", HistoryDataKey, 25, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("handledWithinSla", HistoryDataKey, 26, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("answerRatePercent", HistoryDataKey, 27, FieldTreatment.LastOnly, FieldType.Float, RatioToPercent),
            new FieldSpec("serviceLevelPercent", HistoryDataKey, 28, FieldTreatment.LastOnly, FieldType.Float, RatioToPercent),
            new FieldSpec("qualifiedPositive", ProductionDataKey, 0, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("qualifiedPositiveValue", ProductionDataKey, 1, FieldTreatment.Cumulative, FieldType.Float).OffByDefault(),
            new FieldSpec("qualifiedNegative", ProductionDataKey, 2, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("qualifiedNegativeValue", ProductionDataKey, 3, FieldTreatment.Cumulative, FieldType.Float).OffByDefault(),
            new FieldSpec("qualifiedArgued", ProductionDataKey, 4, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("qualified", ProductionDataKey, 5, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("notQualified", ProductionDataKey, 6, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("completedContacts", ProductionDataKey, 23, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("completedContactsSeconds", ProductionDataKey, 24, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("agentHandled", ProductionDataKey, 51, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault()
        });

        /// <summary>
        /// dialingMode and dialingModeName both read parameters element 0, once as the raw code and
        /// once through OutboundModeText. The remarks array supplies a text remark and two values
        /// scaled by RatioToPercent, and the contact-list array supplies record counts.
        /// </summary>
        private static readonly MeasurementSpec OutboundSpec = new MeasurementSpec("outbound", "activityId", "Outbound_", LabelTagName, new FieldSpec[]
        {
            new FieldSpec("dialingMode", ParametersDataKey, 0, FieldTreatment.LastOnly, FieldType.Integer),
            new FieldSpec("dialingModeName", ParametersDataKey, 0, FieldTreatment.LastOnly, OutboundModeText),
            new FieldSpec("running", ParametersDataKey, 1, FieldTreatment.Flag, FieldType.Boolean),
            new FieldSpec("systemProcessing", RealTimeDataKey, 0, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("inClosedHours", RealTimeDataKey, 1, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("inIvr", RealTimeDataKey, 2, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("waiting", RealTimeDataKey, 3, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("online", RealTimeDataKey, 4, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("wrapup", RealTimeDataKey, 5, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("transferring", RealTimeDataKey, 6, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("overflowing", RealTimeDataKey, 7, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("preview", RealTimeDataKey, 8, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("alertLevel", RealTimeDataKey, 9, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("custom1", RealTimeDataKey, 10, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom2", RealTimeDataKey, 11, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom3", RealTimeDataKey, 12, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom4", RealTimeDataKey, 13, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom5", RealTimeDataKey, 14, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom6", RealTimeDataKey, 15, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom7", RealTimeDataKey, 16, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom8", RealTimeDataKey, 17, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom9", RealTimeDataKey, 18, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom10", RealTimeDataKey, 19, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("targetedCallbacks", RealTimeDataKey, 20, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("dialed", HistoryDataKey, 0, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("dialedSeconds", HistoryDataKey, 1, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("endedInSystemProcessing", HistoryDataKey, 2, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("endedInSystemProcessingSeconds", HistoryDataKey, 3, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("endedInIvr", HistoryDataKey, 4, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("endedInIvrSeconds", HistoryDataKey, 5, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("completedIvr", HistoryDataKey, 6, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("completedIvrSeconds", HistoryDataKey, 7, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("abandonedInIvr", HistoryDataKey, 8, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("abandonedInIvrSeconds", HistoryDataKey, 9, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("abandoned", HistoryDataKey, 10, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("abandonedSeconds", HistoryDataKey, 11, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("overflowEvents", HistoryDataKey, 12, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("overflowedContacts", HistoryDataKey, 13, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("handled", HistoryDataKey, 14, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("handledSeconds", HistoryDataKey, 15, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds),
            new FieldSpec("handledWithoutWait", HistoryDataKey, 16, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("handledWithoutWaitSeconds", HistoryDataKey, 17, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("handledAfterWait", HistoryDataKey, 18, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("handledAfterWaitSeconds", HistoryDataKey, 19, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("handledByTransfer", HistoryDataKey, 20, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("handledByTransferSeconds", HistoryDataKey, 21, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("dialerRemark", RemarksDataKey, 0, FieldTreatment.LastOnly, FieldType.String),
            new FieldSpec("connectionProbabilityPercent", RemarksDataKey, 1, FieldTreatment.Aggregated, FieldType.Float, RatioToPercent),
            new FieldSpec("congestionPercent", RemarksDataKey, 2, FieldTreatment.Aggregated, FieldType.Float, RatioToPercent),
            new FieldSpec("records", ContactListDataKey, 0, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("recordsToDial", ContactListDataKey, 1, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("recordsNeverDialed", ContactListDataKey, 2, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("recordsToCallBack", ContactListDataKey, 3, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("recordsToRedial", ContactListDataKey, 4, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("recordsNotToRedial", ContactListDataKey, 5, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("qualifiedPositive", ProductionDataKey, 0, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("qualifiedPositiveValue", ProductionDataKey, 1, FieldTreatment.Cumulative, FieldType.Float).OffByDefault(),
            new FieldSpec("qualifiedNegative", ProductionDataKey, 2, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("qualifiedNegativeValue", ProductionDataKey, 3, FieldTreatment.Cumulative, FieldType.Float).OffByDefault(),
            new FieldSpec("qualifiedArgued", ProductionDataKey, 4, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("qualified", ProductionDataKey, 5, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("notQualified", ProductionDataKey, 6, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("completedContacts", ProductionDataKey, 23, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("completedContactsSeconds", ProductionDataKey, 24, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("agentHandled", ProductionDataKey, 51, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault()
        });

        /// <summary>
        /// A campaign reads only the parameters, contact-list and production arrays, so it has no
        /// realtime or history data-key fields.
        /// </summary>
        private static readonly MeasurementSpec CampaignSpec = new MeasurementSpec("campaign", "campaignId", "Campaign_", LabelTagName, new FieldSpec[]
        {
            new FieldSpec("inboundActivities", ParametersDataKey, 4, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("outboundActivities", ParametersDataKey, 6, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("alertLevel", ParametersDataKey, 7, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("custom1", ParametersDataKey, 8, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom2", ParametersDataKey, 9, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom3", ParametersDataKey, 10, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom4", ParametersDataKey, 11, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom5", ParametersDataKey, 12, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom6", ParametersDataKey, 13, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom7", ParametersDataKey, 14, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom8", ParametersDataKey, 15, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom9", ParametersDataKey, 16, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("custom10", ParametersDataKey, 17, FieldTreatment.Aggregated, FieldType.Integer).OffByDefault(),
            new FieldSpec("records", ContactListDataKey, 0, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("recordsToDial", ContactListDataKey, 1, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("recordsNeverDialed", ContactListDataKey, 2, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("recordsToCallBack", ContactListDataKey, 3, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("recordsToRedial", ContactListDataKey, 4, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("recordsNotToRedial", ContactListDataKey, 5, FieldTreatment.Aggregated, FieldType.Integer),
            new FieldSpec("qualifiedPositive", ProductionDataKey, 0, FieldTreatment.Cumulative, FieldType.Integer),
            new FieldSpec("qualifiedPositiveValue", ProductionDataKey, 1, FieldTreatment.Cumulative, FieldType.Float).OffByDefault(),
            new FieldSpec("qualifiedNegative", ProductionDataKey, 2, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("qualifiedNegativeValue", ProductionDataKey, 3, FieldTreatment.Cumulative, FieldType.Float).OffByDefault(),
            new FieldSpec("qualifiedArgued", ProductionDataKey, 4, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("qualified", ProductionDataKey, 5, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("notQualified", ProductionDataKey, 6, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("completedContacts", ProductionDataKey, 23, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault(),
            new FieldSpec("completedContactsSeconds", ProductionDataKey, 24, FieldTreatment.Cumulative, FieldType.Float, MillisecondsToSeconds).OffByDefault(),
            new FieldSpec("agentHandled", ProductionDataKey, 51, FieldTreatment.Cumulative, FieldType.Integer).OffByDefault()
        });

        /// <summary>
        /// This fixed order drives every iteration: state creation, sampling, realtime sweeps, the
        /// order of lines within history batches, the status page and the field views.
        /// Dispatcher_DataChanged takes the first spec whose prefix matches, and since none of the
        /// five prefixes begins another, the order does not change which spec matches.
        /// </summary>
        private static readonly MeasurementSpec[] Measurements = new MeasurementSpec[]
        {
            QueueSpec, AgentSpec, InboundSpec, OutboundSpec, CampaignSpec
        };

        /// <summary>
        /// Set in Start, detached in Unload, and then disposed and cleared.
        /// </summary>
        private DispatcherClient m_Dispatcher;
        private AdminAccess m_AdminAccess;
        /// <summary>
        /// Runs TickLoop: sampling, history emission and config queuing.
        /// </summary>
        private ControlledThread m_TickThread;
        /// <summary>
        /// Single consumer of queued batches through ProcessWriteBatch. Enqueue reads its Count, so
        /// it has to exist before the tick thread starts.
        /// </summary>
        private QueueProcessingThread m_WriteThread;

        /// <summary>
        /// One MeasurementState per measurement, keyed by measurement name. The constructor fills
        /// it and nothing adds to it later, so every m_States[spec.Measurement] lookup finds an
        /// entry.
        /// </summary>
        private readonly Dictionary<string, MeasurementState> m_States = new Dictionary<string, MeasurementState>();

        /// <summary>
        /// One tracker per measurement, plus one for enumerations at the end. Admin-access handlers
        /// Submit entries, TickLoop checks HasPending, EnqueueConfig appends pending lines, and
        /// MarkWritten runs only after the server accepts them.
        /// </summary>
        private ConfigTracker m_QueueConfig = new ConfigTracker(QueueSpec.Measurement);
        private ConfigTracker m_AgentConfig = new ConfigTracker(AgentSpec.Measurement);
        private ConfigTracker m_InboundConfig = new ConfigTracker(InboundSpec.Measurement);
        private ConfigTracker m_OutboundConfig = new ConfigTracker(OutboundSpec.Measurement);
        private ConfigTracker m_CampaignConfig = new ConfigTracker(CampaignSpec.Measurement);
        private ConfigTracker m_EnumConfig = new ConfigTracker(EnumMeasurement);

        /// <summary>
        /// The UTC second seen by the previous tick, or -1 before the first tick so that nothing is
        /// counted as skipped. It is used only on the sampling thread.
        /// </summary>
        private int m_LastRealtimeSecond = -1;

        /// <summary>
        /// The outcome of the last ReloadPlan, stamped with its time. It is guarded by m_StatusSync
        /// and shown on the status page.
        /// </summary>
        private string m_LastPlanReport;

        // The bucket plan in force: the built-in defaults until the config bucket has been read.
        private BucketPlan m_Plan = DefaultPlan();

        /// <summary>
        /// Describes where m_Plan came from. ApplyPlan replaces it with each new plan, and
        /// ReloadPlan quotes it when a read fails and the old plan stays.
        /// </summary>
        private string m_PlanSource = "built-in defaults, the config bucket has not been read yet";

        // The per-field plan, as read back from the config bucket's fieldConfig measurement.
        // Falls back to each field's own defaults whenever a row is missing.
        private FieldPlan m_FieldPlan = DefaultFieldPlan();
        /// <summary>
        /// The counterpart of m_PlanSource for m_FieldPlan. It is set by ReloadPlan and by
        /// ActionSetFields.
        /// </summary>
        private string m_FieldPlanSource = "built-in defaults, the config bucket has not been read yet";

        // The last write slot of each history bucket, used by the tick loop to know when one is due.
        private long[] m_HistoryRefreshSlots = new long[0];
        /// <summary>
        /// The heartbeat slot that RealtimeLoop saw last. It starts at -1, which no real slot
        /// equals, so the first pass is a heartbeat that writes every present field.
        /// </summary>
        private long m_HeartbeatSlot = -1;

        /// <summary>
        /// Runs RealtimeLoop. It writes synchronously through WriteNow instead of going through the
        /// write queue.
        /// </summary>
        private ControlledThread m_RealtimeThread;
        /// <summary>
        /// Counts realtime writes the server accepted. It is incremented and read with Interlocked.
        /// </summary>
        private long m_RealtimeWrites;
        /// <summary>
        /// Guards the status fields shown by ProcessRequest: the realtime counts,
        /// m_LastWriteStatus, m_LastPlanReport, m_LastError and m_LastErrorLogUtc.
        /// </summary>
        private readonly object m_StatusSync = new object();
        private int m_LastRealtimeEntities;
        private int m_LastRealtimeLines;
        /// <summary>
        /// Maps each bucket name to a one-line outcome of its last write, replaced on every
        /// attempt.
        /// </summary>
        private Dictionary<string, string> m_LastWriteStatus = new Dictionary<string, string>();
        /// <summary>
        /// The service URI with trailing slashes removed, or null when unset; a null value makes
        /// IsConfigured false.
        /// </summary>
        private string m_BaseUri;
        private string m_LastError;
        /// <summary>
        /// Starts at MinValue so that the first error is always logged.
        /// </summary>
        private DateTime m_LastErrorLogUtc = DateTime.MinValue;
        /// <summary>
        /// Counts batches dropped for a full queue, during back-off, or for age.
        /// </summary>
        private long m_DroppedBatches;
        /// <summary>
        /// Counts UTC seconds that passed between two ticks without being sampled.
        /// </summary>
        private long m_SkippedTicks;
        /// <summary>
        /// Incremented by BackOff and reset to zero by any accepted write; it sets the back-off
        /// length.
        /// </summary>
        private int m_ConsecutiveFailures;
        /// <summary>
        /// ProcessWriteBatch drops batches until this time; MinValue means no back-off is in force.
        /// </summary>
        private DateTime m_NextAttemptUtc = DateTime.MinValue;
        /// <summary>
        /// 1 while a config batch is queued or being sent, otherwise 0. EnqueueConfig sets it with
        /// CompareExchange, and the batch's OnCompleted clears it.
        /// </summary>
        private int m_ConfigWriteInFlight;
        /// <summary>
        /// Length in characters of the last realtime body built, shown on the status page.
        /// </summary>
        private int m_LastRealtimeBytes;

        public InfluxDBApplication()
        {
            // Every measurement gets its state up front, so the dispatcher and admin handlers
            // never have to create one.
            foreach (var spec in Measurements)
                m_States.Add(spec.Measurement, new MeasurementState(spec));
        }

        // -------------------------------------------------------------------------------------
        // Value conversions.

        private static string AgentStateText(string raw)
        {
            int state;
            // Turns a numeric agent state into its name, so "3" becomes "Pause". Text that does
            // not parse, such as "abc", or a code outside the table, such as "42", comes back
            // unchanged.
            if (!int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out state))
                return raw;

            if (state < 0 || state >= AgentStateNames.Length)
                return raw;

            return AgentStateNames[state];
        }

        /// <summary>
        /// Same lookup as AgentStateText over the dialing-mode table, so "5" becomes "Predictive"
        /// and "12" stays "12".
        /// </summary>
        private static string OutboundModeText(string raw)
        {
            int mode;
            if (!int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out mode))
                return raw;

            if (mode < 0 || mode >= OutboundModeNames.Length)
                return raw;

            return OutboundModeNames[mode];
        }

        // A large value counts seconds since 0001-01-01; a small one is milliseconds since midnight.
        private static double InstantUnixMs(double raw, DateTime nowUtc)
        {
            // Zero or a negative value means no instant was given, and 0 is written for it.
            if (raw <= 0)
                return 0;

            double nowMilliseconds = (nowUtc - UnixEpoch).TotalMilliseconds;
            double instant;

            // The int.MaxValue threshold separates the two encodings. For example, a raw value
            // equal to TicksEpochToUnixSeconds plus 3600 gives 3,600,000 ms after the Unix epoch.
            if (raw > int.MaxValue)
            {
                instant = (raw - TicksEpochToUnixSeconds) * 1000;
            }
            else
            {
                // The small encoding is read as a time of day on today's UTC date. If now is
                // 00:00:05 and raw is 86,395,000 (23:59:55), the result lands in the future, so
                // one day of 86,400,000 ms is subtracted to reach 23:59:55 yesterday.
                instant = ToUnixSeconds(nowUtc.Date) * 1000d + raw;
                if (instant > nowMilliseconds)
                    instant -= 86400000;
            }

            // An instant still in the future after that correction is written as 0 instead of a
            // time ahead of the clock.
            return instant > nowMilliseconds ? 0 : instant;
        }

        private static double ElapsedSecondsSince(double raw, DateTime nowUtc)
        {
            // Gives the age of the same raw instant that InstantUnixMs converts, in seconds. It is
            // the history-only companion of oldestEnqueuedAt.
            if (raw <= 0)
                return 0;

            if (raw > int.MaxValue)
            {
                // Integer seconds since year 1, taken from the current ticks, minus the raw
                // seconds. A raw value in the future clamps to 0.
                double elapsed = nowUtc.Ticks / TimeSpan.TicksPerSecond - raw;
                return elapsed < 0 ? 0 : elapsed;
            }

            // Milliseconds since midnight. If now is 00:00:05 (5000 ms) and raw is 86,395,000, the
            // difference is -86,390,000, and adding one day gives 10,000 ms, which returns 10 s.
            double milliseconds = nowUtc.TimeOfDay.TotalMilliseconds - raw;
            if (milliseconds < 0)
                milliseconds += 86400000;

            return milliseconds / 1000;
        }

        private static double MillisecondsToSeconds(double raw, DateTime nowUtc)
        {
            // For example 1500 ms becomes 1.5. nowUtc is unused; it is there because every numeric
            // converter shares one signature.
            return raw / 1000;
        }

        private static double RatioToPercent(double raw, DateTime nowUtc)
        {
            // Divides by 100000, so 2,500,000 becomes 25.
            return raw / 100000;
        }

        private static double LoggedInFlag(double raw, DateTime nowUtc)
        {
            // The raw value is truncated to an int state code. Undefined (0), Off (1) and Logout
            // (7) give 0; any other state, such as Waiting (4), gives 1.
            int state = (int)raw;
            return (state == AgentStateUndefined || state == AgentStateOff || state == AgentStateLoggedOut) ? 0 : 1;
        }

        // -------------------------------------------------------------------------------------
        // Plans.

        private static BucketPlan DefaultPlan()
        {
            // Builds the plan used until the config bucket is read: a config bucket that never
            // expires (retention 0), realtime kept 86400 s, history0 with 30 s periods refreshed
            // every 10 s and kept 604800 s, and history1 hourly, refreshed every 60 s and kept
            // 63072000 s. Each call returns new objects, so ApplyPlan can edit History and Problem
            // without touching another plan.
            var config = new BucketSpec
            {
                Name = ConfigBucket, Role = BucketRole.Config, Enabled = true,
                RetentionSeconds = 0, ShardSeconds = 604800,
                Description = "Configuration, labels and the bucket plan - never expires"
            };

            var realtime = new BucketSpec
            {
                Name = "realtime", Role = BucketRole.Realtime, Enabled = true,
                RetentionSeconds = 86400, ShardSeconds = 3600,
                CoalesceMs = TickIntervalMs, HeartbeatSeconds = 60,
                Description = "Live state, written as the dispatcher changes - 24 hours"
            };

            var fine = new BucketSpec
            {
                Name = "history0", Role = BucketRole.History, Enabled = true,
                RetentionSeconds = 604800, ShardSeconds = 3600,
                PeriodSeconds = 30, RefreshSeconds = 10,
                Description = "Fine-grained history, 30 s points - 7 days"
            };

            var hourly = new BucketSpec
            {
                Name = "history1", Role = BucketRole.History, Enabled = true,
                RetentionSeconds = 63072000, ShardSeconds = 604800,
                PeriodSeconds = 3600, RefreshSeconds = 60,
                Description = "Hourly history - 2 years"
            };

            // All lists config, realtime and then the history buckets, in that order. It is what
            // ApplyRetentions, token creation and the status page walk, and ApplyPlan does not
            // rebuild it.
            return new BucketPlan
            {
                Config = config,
                Realtime = realtime,
                History = new[] { fine, hourly },
                All = new[] { config, realtime, fine, hourly }
            };
        }

        private static string Validate(BucketSpec bucket)
        {
            // Returns the first problem as text, or null when the bucket is usable. A config or
            // realtime bucket only needs a name.
            if (string.IsNullOrEmpty(bucket.Name))
                return "the bucket name is empty";

            if (bucket.Role != BucketRole.History)
                return null;

            if (bucket.PeriodSeconds < 1)
                return "periodSeconds must be positive";

            if (bucket.RefreshSeconds < 0)
                return "refreshSeconds cannot be negative";

            // A period that divides 3600 puts the boundaries computed in SampleAccumulators (now
            // minus now modulo period) on whole hours too. For example, 30 s or 900 s is accepted
            // and 7 s is rejected.
            if (3600 % bucket.PeriodSeconds != 0)
                return "periodSeconds must divide 3600";

            // A refresh of 0 skips this check. Otherwise a whole number of refreshes has to fit in
            // each period, so a 30 s period with a 10 s refresh passes and the same period with a
            // 7 s refresh fails.
            if (bucket.RefreshSeconds > 0 && bucket.PeriodSeconds % bucket.RefreshSeconds != 0)
                return "periodSeconds must be a multiple of refreshSeconds";

            // A retention of 0 passes as never expiring. Otherwise it has to cover two periods, so
            // a 3600 s period needs at least 7200 s.
            if (bucket.RetentionSeconds != 0 && bucket.RetentionSeconds < 2 * bucket.PeriodSeconds)
                return "retentionSeconds must hold at least two periods";

            return null;
        }

        private static FieldPlan DefaultFieldPlan()
        {
            // Builds one FieldMask per measurement from each field's own defaults. The masks are
            // indexed by position in spec.Fields, the same index the code uses as a field's Slot,
            // so For() never returns null for the five known measurements on a plan built here.
            var plan = new FieldPlan();

            foreach (var spec in Measurements)
            {
                var realtime = new bool[spec.Fields.Length];
                var history = new bool[spec.Fields.Length];

                for (int i = 0; i < spec.Fields.Length; i++)
                {
                    realtime[i] = spec.Fields[i].DefaultRealtime;
                    history[i] = spec.Fields[i].DefaultHistory;
                }

                plan.Set(spec.Measurement, new FieldMask(realtime, history));
            }

            return plan;
        }

        private static string DescribeFieldPlan(FieldPlan plan)
        {
            // Summarises how many fields are on per measurement, against the maximum possible.
            // Counting with a null mask gives that maximum. The output reads "queue rt on/max hist
            // on/max (names)" for each measurement, followed by totals.
            var builder = new StringBuilder();
            int totalRealtime = 0;
            int totalNames = 0;
            int allRealtime = 0;
            int allNames = 0;

            foreach (var spec in Measurements)
            {
                int onRealtime, onHistory, names;
                FieldPlan.Count(spec, plan.For(spec.Measurement), out onRealtime, out onHistory, out names);

                int maxRealtime, maxHistory, maxNames;
                FieldPlan.Count(spec, null, out maxRealtime, out maxHistory, out maxNames);

                if (builder.Length > 0)
                    builder.Append(", ");

                builder.AppendFormat("{0} rt {1}/{2} hist {3}/{4} ({5}/{6} names)",
                    spec.Measurement, onRealtime, maxRealtime, onHistory, maxHistory, names, maxNames);

                totalRealtime += onRealtime;
                totalNames += names;
                allRealtime += maxRealtime;
                allNames += maxNames;
            }

            return string.Format("{0} | total {1}/{2} realtime fields, {3}/{4} history names",
                builder, totalRealtime, allRealtime, totalNames, allNames);
        }

        private void ApplyPlan(BucketPlan plan, string source)
        {
            // A history bucket with an invalid period cannot be written to safely: the aggregation
            // slot arithmetic relies on the validation contract. Drop it from the plan and say so.
            var usableHistory = new List<BucketSpec>();
            // Each history bucket is checked before any state is touched, so the accumulators are
            // configured only for buckets whose period arithmetic holds.
            for (int i = 0; i < plan.History.Length; i++)
            {
                string problem = Validate(plan.History[i]);
                if (problem == null)
                    usableHistory.Add(plan.History[i]);
                else
                {
                    // The problem stays on the spec. Since All is not rebuilt, the dropped bucket
                    // still appears in ActionGetPlan and on the status page with its reason.
                    plan.History[i].Problem = problem;
                    Log(string.Format("History bucket {0} is unusable and will not be written to: {1}",
                        plan.History[i].Name ?? "(unnamed)", problem));
                }
            }

            // History is replaced only when something was dropped, which keeps the survivors in
            // their sorted order.
            if (usableHistory.Count != plan.History.Length)
                plan.History = usableHistory.ToArray();

            // The old history list is captured before the swap so that ConfigureHistory and the
            // slot carry-over can match buckets by name.
            BucketSpec[] previous = m_Plan != null ? m_Plan.History : new BucketSpec[0];
            long[] previousSlots = m_HistoryRefreshSlots;

            // Every measurement's history state is reshaped to the new bucket list before m_Plan
            // changes, so a tick that reads the new plan finds state arrays that match it.
            foreach (var state in m_States.Values)
                state.ConfigureHistory(plan.History, previous);

            // A history bucket carries its refresh slot across a reload, so a reload does not
            // rewrite everything - unless its write cadence changed.
            var slots = new long[plan.History.Length];
            // Each slot is matched by name and write cadence. An unchanged history0 keeps its slot
            // and is not rewritten straight away. A new bucket, or one whose cadence changed,
            // starts at -1, and since a real slot is never -1 it is written on the next tick.
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i] = -1;
                for (int j = 0; j < previous.Length && j < previousSlots.Length; j++)
                {
                    if (string.Equals(previous[j].Name, plan.History[i].Name, StringComparison.Ordinal) &&
                        previous[j].WriteEverySeconds == plan.History[i].WriteEverySeconds)
                    {
                        slots[i] = previousSlots[j];
                        break;
                    }
                }
            }

            // The slots are assigned before the plan. TickLoop bounds its loop by both array
            // lengths, so a tick that falls between the two assignments cannot index past either
            // array.
            m_HistoryRefreshSlots = slots;
            m_Plan = plan;
            m_PlanSource = source;
        }

        public override Boolean Load(string appID, IApplicationDefinition appDefinition)
        {
            // The base load has to succeed first, because PluginSettings is read right after it.
            if (base.Load(appID, appDefinition))
            {
                Log(string.Format("Loading application with settings {0}", PluginSettings));

                // A missing or empty ServiceUri leaves m_BaseUri null, and then IsConfigured
                // blocks every write and admin call.
                m_BaseUri = NormalizeBaseUri(PluginSettings != null ? PluginSettings.ServiceUri : null);

                if (!IsConfigured())
                    Log("ServiceUri, Token and Organization must all be set: nothing will be published until they are.");

                // Starts on the built-in plan; the configured one is read when the plugin starts.
                ApplyPlan(DefaultPlan(), "built-in defaults, the config bucket has not been read yet");
                // Load never calls the server; the real plan is read in Start by ReloadPlan.
                Log("Bucket plan: " + m_Plan);

                return true;
            }

            return false;
        }

        public override Boolean Start()
        {
            // Nothing below runs unless the base start succeeds. A false return at any check
            // leaves no thread started.
            if (base.Start())
            {
                Log("Starting");

                // Subscribes to supervision items with composite values; only string-array values
                // are used by Dispatcher_DataChanged.
                m_Dispatcher = new DispatcherClient(Domain["Dispatcher"] as IDispatcher,
                    DispatcherItemTypes.Supervision, DispatcherEventTypes.All, DispatcherDataModes.CompositeValues);
                if (m_Dispatcher == null)
                {
                    Log("Could not start because there is no available dispatcher");
                    return false;
                }

                m_AdminAccess = Domain["AdminAccess"] as AdminAccess;
                if (m_AdminAccess == null)
                {
                    Log("Could not start because there is no available admin access module");
                    return false;
                }

                try
                {
                    // OR-ing in TLS 1.2 keeps the protocols already enabled. A failure here is
                    // ignored so that Start can continue.
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                }
                catch
                {
                }

                try
                {
                    // Turning off 100-continue avoids an extra round trip before each POST body.
                    // The connection limit is only ever raised, never lowered.
                    ServicePointManager.Expect100Continue = false;
                    if (ServicePointManager.DefaultConnectionLimit < MaxConnections)
                        ServicePointManager.DefaultConnectionLimit = MaxConnections;
                }
                catch
                {
                }

                // Handlers are attached first and existing items are then replayed through the
                // same handler, so the current values are loaded as if each had just changed.
                m_Dispatcher.DataChanged += new DispatcherDataDelegate(Dispatcher_DataChanged);
                m_Dispatcher.ItemRemoved += new DispatcherItemDelegate(Dispatcher_ItemRemoved);

                foreach (IDispatcherItem act in m_Dispatcher.ListItems(DispatcherItemTypes.Supervision))
                {
                    foreach (IDispatcherData data in m_Dispatcher.ListItemData(act.ItemType, act.ItemId))
                        Dispatcher_DataChanged(act.ItemType, act.ItemId, data.Key, data.Value);
                }

                // Enumeration entries are queued in the config tracker here; the next tick writes
                // them.
                PublishEnumerations();

                // Existing entities are labelled and queued for config first, then the add and
                // update events are attached for later changes.
                foreach (Queue queue in m_AdminAccess.Queues)
                    AdminAccess_QueueAdded(queue);

                foreach (Agent agent in m_AdminAccess.Agents)
                    AdminAccess_AgentAdded(agent);

                foreach (InboundActivity activity in m_AdminAccess.InboundActivities)
                    AdminAccess_InboundAdded(activity);

                foreach (OutboundActivity activity in m_AdminAccess.OutboundActivities)
                    AdminAccess_OutboundAdded(activity);

                foreach (Campaign campaign in m_AdminAccess.Campaigns)
                    AdminAccess_CampaignAdded(campaign);

                m_AdminAccess.QueueAddedEvent += new QueueAddedDelegate(AdminAccess_QueueAdded);
                m_AdminAccess.QueueUpdatedEvent += new QueueUpdatedDelegate(AdminAccess_QueueUpdated);
                m_AdminAccess.AgentAddedEvent += new AgentAddedDelegate(AdminAccess_AgentAdded);
                m_AdminAccess.AgentUpdatedEvent += new AgentUpdatedDelegate(AdminAccess_AgentUpdated);
                m_AdminAccess.InboundActivityAddedEvent += new InboundActivityAddedDelegate(AdminAccess_InboundAdded);
                m_AdminAccess.InboundActivityUpdatedEvent += new InboundActivityUpdatedDelegate(AdminAccess_InboundUpdated);
                m_AdminAccess.OutboundActivityAddedEvent += new OutboundActivityAddedDelegate(AdminAccess_OutboundAdded);
                m_AdminAccess.OutboundActivityUpdatedEvent += new OutboundActivityUpdatedDelegate(AdminAccess_OutboundUpdated);
                m_AdminAccess.CampaignAddedEvent += new CampaignAddedDelegate(AdminAccess_CampaignAdded);
                m_AdminAccess.CampaignUpdatedEvent += new CampaignUpdatedDelegate(AdminAccess_CampaignUpdated);

                // Reads the bucket plan and the field plan from the config bucket.
                ReloadPlan("start-up");

                // Started after ReloadPlan, whose server calls run on this thread. It has to exist
                // before the tick thread, because Enqueue reads its Count.
                m_WriteThread = new QueueProcessingThread(ProcessWriteBatch, "InfluxDB write thread", ThreadPriority.BelowNormal);
                m_WriteThread.Start();

                m_TickThread = new ControlledThread(new ControlledThreadStart(TickLoop), "InfluxDB sampling thread", ThreadPriority.Normal);
                // The sampling thread starts with the plan that ReloadPlan just applied.
                m_TickThread.Start();

                // The realtime writer runs on its own thread, at the realtime bucket's coalescing
                // interval rather than at the sampling tick.
                m_RealtimeThread = new ControlledThread(new ControlledThreadStart(RealtimeLoop), "InfluxDB realtime thread", ThreadPriority.Normal);
                // The realtime thread reads m_Plan.Realtime on every pass, so a later reload
                // changes its cadence without a restart.
                m_RealtimeThread.Start();

                return true;
            }

            return false;
        }

        public override Boolean Unload()
        {
            // Handlers are detached before the threads stop, so no new values arrive while they
            // shut down.
            Log("Unloading");

            if (m_AdminAccess != null)
            {
                m_AdminAccess.QueueAddedEvent -= new QueueAddedDelegate(AdminAccess_QueueAdded);
                m_AdminAccess.QueueUpdatedEvent -= new QueueUpdatedDelegate(AdminAccess_QueueUpdated);
                m_AdminAccess.AgentAddedEvent -= new AgentAddedDelegate(AdminAccess_AgentAdded);
                m_AdminAccess.AgentUpdatedEvent -= new AgentUpdatedDelegate(AdminAccess_AgentUpdated);
                m_AdminAccess.InboundActivityAddedEvent -= new InboundActivityAddedDelegate(AdminAccess_InboundAdded);
                m_AdminAccess.InboundActivityUpdatedEvent -= new InboundActivityUpdatedDelegate(AdminAccess_InboundUpdated);
                m_AdminAccess.OutboundActivityAddedEvent -= new OutboundActivityAddedDelegate(AdminAccess_OutboundAdded);
                m_AdminAccess.OutboundActivityUpdatedEvent -= new OutboundActivityUpdatedDelegate(AdminAccess_OutboundUpdated);
                m_AdminAccess.CampaignAddedEvent -= new CampaignAddedDelegate(AdminAccess_CampaignAdded);
                m_AdminAccess.CampaignUpdatedEvent -= new CampaignUpdatedDelegate(AdminAccess_CampaignUpdated);
            }

            if (m_Dispatcher != null)
            {
                m_Dispatcher.DataChanged -= new DispatcherDataDelegate(Dispatcher_DataChanged);
                m_Dispatcher.ItemRemoved -= new DispatcherItemDelegate(Dispatcher_ItemRemoved);
            }

            if (m_TickThread != null)
                m_TickThread.Stop(WriteTimeoutMs);

            if (m_RealtimeThread != null)
                m_RealtimeThread.Stop(WriteTimeoutMs);

            if (m_WriteThread != null)
                m_WriteThread.Stop();

            if (m_Dispatcher != null)
            {
                // Disposed only after its events are detached and the threads are down.
                m_Dispatcher.Dispose();
                m_Dispatcher = null;
            }

            return base.Unload();
        }

        public override void PluginSettingsChanged(InfluxDBSettings oldValue, InfluxDBSettings newValue)
        {
            // Only the base URI is cached. Token and Organization are read from PluginSettings on
            // each call, so they take effect at once. The bucket plan is not reread here.
            Log("Settings changed");
            m_BaseUri = NormalizeBaseUri(newValue != null ? newValue.ServiceUri : null);

            if (!IsConfigured())
                Log("ServiceUri, Token and Organization must all be set: nothing will be published until they are.");
        }

        // -------------------------------------------------------------------------------------
        // Live data in.

        private void Dispatcher_DataChanged(DispatcherItemTypes sourceItem, string sourceId, string dataKey, object dataValue)
        {
            // Only supervision items carrying a string array are parsed; any other value is
            // ignored.
            if (sourceItem != DispatcherItemTypes.Supervision || sourceId == null)
                return;

            var array = dataValue as string[];
            if (array == null)
                return;

            foreach (var spec in Measurements)
            {
                // An id such as "Agent_1234" matches the agent spec, and "1234" becomes the
                // agentId tag and the key for labels and state.
                if (!sourceId.StartsWith(spec.ItemPrefix))
                    continue;

                // A data key that none of the matched spec's fields reads ends the handling of
                // this update.
                var fields = spec.ForDataKey(dataKey);
                if (fields == null)
                    return;

                var state = m_States[spec.Measurement];
                var entityId = sourceId.Substring(spec.ItemPrefix.Length);
                // The entity is created on its first update and stays until
                // Dispatcher_ItemRemoved.
                var values = state.GetOrAdd(entityId);

                // Becomes the timestamp of a realtime line for a change, and feeds
                // DescribeFreshness.
                values.LastUpdateUtc = DateTime.UtcNow;

                foreach (var field in fields)
                {
                    // When the array is too short for a field, that field keeps its previous
                    // value.
                    if (field.Index >= array.Length)
                        continue;

                    var raw = array[field.Index];

                    if (field.Type == FieldType.String)
                    {
                        // String values arrive escaped.
                        values.SetText(field.Slot, field.ConvertText(Microsoft.JScript.GlobalObject.unescape(raw ?? string.Empty)));
                        // The text goes through the JScript unescape and then the field's text
                        // converter; for stateName, "%33" would become "3" and then "Pause".
                        continue;
                    }

                    double number;

                    // Parsed with the invariant culture, so "12.5" is read the same on every
                    // server locale.
                    if (!double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    {
                        // The agent dispatcher can deliver booleans as True/False.
                        bool flag;
                        // A value that is neither a number nor a boolean is skipped and keeps
                        // whatever the slot held before.
                        if (!bool.TryParse(raw, out flag))
                            continue;

                        number = flag ? 1 : 0;
                    }

                    // The number is stored raw; conversion happens at publish and sampling time,
                    // so time-based converters can use the moment of writing.
                    values.Set(field.Slot, number);
                }

                // The entity is marked dirty only after all its fields are stored, so the realtime
                // sweep, which clears the flag with Exchange, sees the whole update.
                Interlocked.Exchange(ref values.Dirty, 1);
                return;
            }
        }

        private void Dispatcher_ItemRemoved(DispatcherItemTypes sourceItem, string sourceId)
        {
            // Removes the entity's values and history state by the same prefix stripping. Labels
            // are kept, so a returning entity shows its old label until the admin side sends a new
            // one.
            if (sourceItem != DispatcherItemTypes.Supervision || sourceId == null)
                return;

            foreach (var spec in Measurements)
            {
                if (!sourceId.StartsWith(spec.ItemPrefix))
                    continue;

                var state = m_States[spec.Measurement];
                state.Remove(sourceId.Substring(spec.ItemPrefix.Length));
                return;
            }
        }

        // -------------------------------------------------------------------------------------
        // Enumerations and entity labels.

        private void PublishEnumerations()
        {
            // Both tables are published in full on every start; the tracker's per-key entries take
            // care of repeats.
            PublishEnumeration(AgentStateEnumType, AgentStateNames);
            PublishEnumeration(OutboundModeEnumType, OutboundModeNames);
        }

        private void PublishEnumeration(string enumType, string[] names)
        {
            // The value rides in the config key: it is what has to be unique within the
            // enumeration type.
            for (int i = 0; i < names.Length; i++)
            {
                // For example, the key "outboundMode/4" holds value 4 described as "Power".
                m_EnumConfig.Submit(enumType + "/" + i, new EnumConfigEntry
                {
                    EnumType = enumType,
                    Value = i,
                    Description = names[i]
                });
            }
        }

        private void AdminAccess_QueueAdded(Queue added)
        {
            // Queues with State 0 or below are skipped. Unlike the other entity types, queues are
            // not filtered on Active.
            if (added == null || added.State <= 0)
                return;

            // The label prefers the description, then the short code, then the id, so a queue with
            // neither description nor short code is labelled by its id.
            string label = added.Description;
            if (string.IsNullOrEmpty(label))
                label = added.ShortCode;
            if (string.IsNullOrEmpty(label))
                label = added.Id;

            // Later realtime and history lines for this queue carry this label through
            // AppendLabelTag.
            m_States[QueueSpec.Measurement].Labels[added.Id] = label;

            // Null strings are sent as empty strings, so each config entry always has every
            // column.
            m_QueueConfig.Submit(added.Id, new QueueConfigEntry
            {
                QueueId = added.Id,
                Description = added.Description ?? string.Empty,
                ShortCode = added.ShortCode ?? string.Empty,
                SupGroup = added.SupGroupKey ?? string.Empty
            });
        }

        private void AdminAccess_QueueUpdated(Queue oldValue, Queue newValue)
        {
            // An update is handled exactly like an add: the label is overwritten, and the entry is
            // resubmitted under the same id key.
            AdminAccess_QueueAdded(newValue);
        }

        private void AdminAccess_AgentAdded(Agent added)
        {
            // Agents are skipped when their state is 0 or below or when they are inactive.
            if (added == null || added.State <= 0 || !added.Active)
                return;

            // An agent is labelled by its account, falling back to its id.
            string label = string.IsNullOrEmpty(added.Account) ? added.Id : added.Account;

            // The label map is written from host event threads and read by the writer threads.
            m_States[AgentSpec.Measurement].Labels[added.Id] = label;

            m_AgentConfig.Submit(added.Id, new AgentConfigEntry
            {
                AgentId = added.Id,
                Account = added.Account ?? string.Empty,
                FirstName = added.FirstName ?? string.Empty,
                LastName = added.LastName ?? string.Empty,
                SupGroup = added.SupGroupKey ?? string.Empty
            });
        }

        private void AdminAccess_AgentUpdated(Agent oldValue, Agent newValue)
        {
            AdminAccess_AgentAdded(newValue);
        }

        private void AdminAccess_InboundAdded(InboundActivity added)
        {
            // Inactive or non-positive activities are ignored. The label falls back to the id when
            // there is no description.
            if (added == null || added.State <= 0 || !added.Active)
                return;

            m_States[InboundSpec.Measurement].Labels[added.Id] =
                string.IsNullOrEmpty(added.Description) ? added.Id : added.Description;

            // The inbound activity's SLA targets are copied into its config entry, and a positive
            // SlaMode counts as SLA enabled.
            m_InboundConfig.Submit(added.Id, new InboundConfigEntry
            {
                ActivityId = added.Id,
                Description = added.Description ?? string.Empty,
                SupGroup = added.SupGroupKey ?? string.Empty,
                SlaAnswerTargetPercent = added.SlaPercentageToHandle,
                SlaServiceTargetPercent = added.SlaPercentageHandledInTime,
                SlaSeconds = added.SlaTime,
                SlaEnabled = added.SlaMode > 0,
                SlaIncludesOverflow = added.SlaIncludeOverflow
            });
        }

        private void AdminAccess_InboundUpdated(InboundActivity oldValue, InboundActivity newValue)
        {
            AdminAccess_InboundAdded(newValue);
        }

        private void AdminAccess_OutboundAdded(OutboundActivity added)
        {
            if (added == null || added.State <= 0 || !added.Active)
                return;

            m_States[OutboundSpec.Measurement].Labels[added.Id] =
                string.IsNullOrEmpty(added.Description) ? added.Id : added.Description;

            // Outbound activities and campaigns share the generic named entry, which takes its tag
            // name from the measurement spec, so the config line uses activityId or campaignId.
            m_OutboundConfig.Submit(added.Id, new NamedConfigEntry
            {
                TagName = OutboundSpec.TagName,
                EntityId = added.Id,
                Description = added.Description ?? string.Empty,
                SupGroup = added.SupGroupKey ?? string.Empty
            });
        }

        private void AdminAccess_OutboundUpdated(OutboundActivity oldValue, OutboundActivity newValue)
        {
            AdminAccess_OutboundAdded(newValue);
        }

        private void AdminAccess_CampaignAdded(Campaign added)
        {
            if (added == null || added.State <= 0 || !added.Active)
                return;

            m_States[CampaignSpec.Measurement].Labels[added.Id] =
                string.IsNullOrEmpty(added.Description) ? added.Id : added.Description;

            // Uses the same entry shape as outbound activities, tagged by campaignId.
            m_CampaignConfig.Submit(added.Id, new NamedConfigEntry
            {
                TagName = CampaignSpec.TagName,
                EntityId = added.Id,
                Description = added.Description ?? string.Empty,
                SupGroup = added.SupGroupKey ?? string.Empty
            });
        }

        private void AdminAccess_CampaignUpdated(Campaign oldValue, Campaign newValue)
        {
            AdminAccess_CampaignAdded(newValue);
        }

        // -------------------------------------------------------------------------------------
        // Sampling.

        private void TickLoop(ControlledThread owner)
        {
            // Loops until owner.Wait reports that the thread is stopping. Each pass runs at most
            // every 200 ms.
            while (owner.Wait(TickIntervalMs))
            {
                try
                {
                    var nowUtc = DateTime.UtcNow;

                    // The clock can jump and Second repeats every minute, so detect a change
                    // rather than a difference, and count the seconds that slipped past.
                    if (nowUtc.Second != m_LastRealtimeSecond)
                    {
                        // Counts the seconds between two seen seconds, wrapping at the minute. If
                        // the last second was 58 and now is 1, (1 - 58 + 60) % 60 - 1 gives 2
                        // skipped, namely 59 and 0.
                        if (m_LastRealtimeSecond >= 0)
                        {
                            int skipped = ((nowUtc.Second - m_LastRealtimeSecond + 60) % 60) - 1;
                            if (skipped > 0)
                                Interlocked.Add(ref m_SkippedTicks, skipped);
                        }

                        m_LastRealtimeSecond = nowUtc.Second;

                        // With SampleIntervalSeconds at 1, every newly seen second is sampled
                        // exactly once.
                        bool sampleTick = (nowUtc.Second % SampleIntervalSeconds) == 0;
                        if (sampleTick)
                            SampleAccumulators(nowUtc);
                    }

                    // Each history bucket is written when its own slot rolls over.
                    var plan = m_Plan;
                    // The plan and the slots are read once into locals so that a concurrent
                    // ApplyPlan cannot mix arrays from two plans within this pass.
                    var refreshSlots = m_HistoryRefreshSlots;
                    long nowSeconds = ToUnixSeconds(nowUtc);

                    for (int i = 0; i < plan.History.Length && i < refreshSlots.Length; i++)
                    {
                        // With a 10 s cadence, nowSeconds 1005 falls in slot 100 and 1010 in slot
                        // 101, so the bucket is written once when 1010 is reached.
                        long slot = nowSeconds / plan.History[i].WriteEverySeconds;
                        if (refreshSlots[i] != slot)
                        {
                            // The slot is recorded before the batch is built, so a batch that
                            // fails or is dropped is not retried within the same slot.
                            refreshSlots[i] = slot;
                            EnqueueHistory(plan, i);
                        }
                    }

                    // Config is queued only when some tracker has pending entries; EnqueueConfig
                    // also refuses while another config batch is in flight.
                    if (m_QueueConfig.HasPending || m_AgentConfig.HasPending || m_EnumConfig.HasPending ||
                        m_InboundConfig.HasPending || m_OutboundConfig.HasPending || m_CampaignConfig.HasPending)
                    {
                        EnqueueConfig(nowUtc);
                    }
                }
                catch (Exception ex)
                {
                    // One failed tick is reported and the loop goes on to the next one.
                    ReportError("Publishing tick failed: " + ex);
                }
            }
        }

        private void SampleAccumulators(DateTime nowUtc)
        {
            // Feeds every present value of every entity into the open period of each history
            // bucket, once per second.
            var plan = m_Plan;
            long nowSeconds = ToUnixSeconds(nowUtc);

            var epochs = new long[plan.History.Length];
            // The start of the current period: with a 30 s period, nowSeconds 1005 gives 1005 - 15
            // = 990.
            for (int i = 0; i < epochs.Length; i++)
                epochs[i] = nowSeconds - (nowSeconds % plan.History[i].PeriodSeconds);

            // One array, reused for every entity and refilled per entity with that entity's
            // accumulator in each bucket.
            var targets = new PeriodAccumulator[plan.History.Length];

            foreach (var spec in Measurements)
            {
                var state = m_States[spec.Measurement];
                var history = state.History;
                // Uses the smaller of the plan's and the state's bucket counts, so a reload in
                // progress cannot push the index past either array.
                int bucketCount = Math.Min(targets.Length, history.Length);
                if (bucketCount == 0)
                    continue;

                foreach (var pair in state.Values)
                {
                    var values = pair.Value;

                    for (int i = 0; i < bucketCount; i++)
                        targets[i] = GetAccumulator(history[i], pair.Key, epochs[i]);

                    foreach (var field in spec.Fields)
                    {
                        // Fields that have not arrived yet are skipped. The field plan mask is not
                        // applied here; it is applied only when history lines are written.
                        if (!field.InHistory || !values.Present[field.Slot])
                            continue;

                        if (field.Type == FieldType.String)
                        {
                            // For a text field, only the last text in each period is kept for
                            // emission.
                            string text = values.Texts[field.Slot] ?? string.Empty;
                            for (int i = 0; i < bucketCount; i++)
                                targets[i].AddText(field.Slot, text);
                            continue;
                        }

                        // Converted at the sampling moment, so values such as elapsed wait keep
                        // growing every second even without a dispatcher update.
                        double value = field.Convert(values.Values[field.Slot], nowUtc);
                        for (int i = 0; i < bucketCount; i++)
                            targets[i].Add(field.Slot, value, field.Treatment);
                    }
                }
            }
        }

        // -------------------------------------------------------------------------------------
        // Realtime: written as the dispatcher changes, plus a low-rate heartbeat.

        private void PublishRealtime(bool heartbeat)
        {
            // Does nothing without a realtime bucket or complete settings; dirty flags stay set
            // until a later pass can send them.
            var bucket = m_Plan.Realtime;
            if (bucket == null || !IsConfigured())
                return;

            var nowUtc = DateTime.UtcNow;
            // Realtime lines are stamped in milliseconds, and ProcessWriteBatch sends them with
            // precision=ms.
            long nowMilliseconds = ToUnixMilliseconds(nowUtc);
            var builder = new StringBuilder();
            int lineCount = 0;
            int changedEntities = 0;
            // Entities whose lines made it into this body. Their staged values are committed or
            // discarded together once the write's outcome is known.
            var committed = new List<EntityValues>();

            // Read once for the whole sweep.
            var plan = m_FieldPlan;

            // The field plan snapshot taken above is applied to every measurement in this pass.
            foreach (var spec in Measurements)
            {
                var state = m_States[spec.Measurement];
                // A null mask means every field is on; a plan built by DefaultFieldPlan has a mask
                // for every measurement.
                var mask = plan.For(spec.Measurement);

                foreach (var pair in state.Values)
                {
                    var values = pair.Value;

                    // "Changed since the last write": an attempt that never reached the server
                    // leaves the entity marked dirty, so it is tried again.
                    bool changed = Interlocked.Exchange(ref values.Dirty, 0) != 0;
                    // A heartbeat writes every entity, changed or not, and every present field, so
                    // each series gets a point at least once per heartbeat period.
                    if (!changed && !heartbeat)
                        continue;

                    // Counts entities touched, including those that end up with no field to write.
                    changedEntities++;

                    int entityLines = 0;
                    var fields = new StringBuilder();

                    foreach (var field in spec.Fields)
                    {
                        if (!field.InRealtime || !values.Present[field.Slot])
                            continue;

                        // A null mask means every field is on.
                        if (mask != null && !mask.Realtime[field.Slot])
                            continue;

                        // Numbers are compared as a double, strings by value.
                        if (field.Type == FieldType.String)
                        {
                            // Outside a heartbeat, a text equal to the last published one is
                            // skipped.
                            string text = values.Texts[field.Slot] ?? string.Empty;

                            if (!heartbeat && values.HasPublished[field.Slot] &&
                                string.Equals(values.PublishedTexts[field.Slot], text, StringComparison.Ordinal))
                            {
                                continue;
                            }

                            if (entityLines > 0)
                                fields.Append(',');

                            LineProtocol.AppendStringField(fields, field.Name, text);
                            // The text is staged, not marked published, until the server accepts
                            // the write.
                            values.StageText(field.Slot, text);
                            entityLines++;
                            continue;
                        }

                        {
                            // Converted exactly as history samples are, with the same now for
                            // every field in this pass.
                            double converted = field.Convert(values.Values[field.Slot], nowUtc);

                            // Values are compared by exact equality of the converted double, so
                            // any change in the converted value is written.
                            if (!heartbeat && values.HasPublished[field.Slot] && values.Published[field.Slot] == converted)
                                continue;

                            if (entityLines > 0)
                                fields.Append(',');

                            LineProtocol.AppendTypedField(fields, field.Name, converted, field.Type);
                            // Staged alongside the text fields; CommitStaged or DiscardStaged
                            // decides its fate after the write.
                            values.Stage(field.Slot, converted);
                            entityLines++;
                        }
                    }

                    // An entity whose present fields were all unchanged writes no line; its dirty
                    // flag is already cleared, so it is not retried.
                    if (entityLines == 0)
                        continue;

                    // A change carries the instant it happened rather than the moment it was flushed.
                    long pointMilliseconds = heartbeat ? nowMilliseconds : ToUnixMilliseconds(values.LastUpdateUtc);
                    // Falls back to now when the update time is unset or lies in the future, for
                    // example after the clock moves backwards.
                    if (pointMilliseconds <= 0 || pointMilliseconds > nowMilliseconds)
                        pointMilliseconds = nowMilliseconds;

                    // Produces lines such as "agent,agentId=1234,name=label
                    // state=4i,stateName="Waiting" <ms>". The exact field syntax is
                    // LineProtocol's.
                    builder.Append(spec.Measurement).Append(',')
                        .Append(spec.TagName).Append('=').Append(LineProtocol.EscapeTag(pair.Key));

                    AppendLabelTag(builder, spec, state, pair.Key);

                    builder.Append(' ')
                        .Append(fields)
                        .Append(' ')
                        .Append(pointMilliseconds.ToString(CultureInfo.InvariantCulture))
                        .Append('\n');

                    lineCount++;
                    committed.Add(values);
                }
            }

            if (lineCount == 0)
                return;

            var body = builder.ToString();
            // Recorded before sending, so the status page shows the size even of a failed body.
            m_LastRealtimeBytes = body.Length;

            // Sends on this thread and blocks for up to the write timeout. It goes through the
            // same back-off and age checks as queued batches.
            if (WriteNow(bucket, body, lineCount))
            {
                // Only after acceptance do the staged values become the baseline that later passes
                // compare against.
                for (int i = 0; i < committed.Count; i++)
                    committed[i].CommitStaged();

                Interlocked.Increment(ref m_RealtimeWrites);
            }
            else
            {
                // The attempt never reached the server, so none of it may be recorded as
                // published: the next pass has to send all of it again.
                for (int i = 0; i < committed.Count; i++)
                {
                    // The staged values are discarded and the entity re-marked dirty. This also
                    // happens when back-off refused the attempt without sending.
                    committed[i].DiscardStaged();
                    Interlocked.Exchange(ref committed[i].Dirty, 1);
                }
            }

            // Both counts are written together so that the status page reads a matching pair.
            lock (m_StatusSync)
            {
                m_LastRealtimeEntities = changedEntities;
                m_LastRealtimeLines = lineCount;
            }
        }

        // The dirty signal is coalesced: a change can be up to CoalesceMs late. That is the price
        // of not sending a write per dispatcher update under load.

        private static int CoalesceWait(BucketSpec realtime)
        {
            // For example, an unset or zero interval gives 20, 5 gives 20, 200 gives 200 and 5000
            // is capped at 1000.
            if (realtime == null || realtime.CoalesceMs <= 0)
                return MinCoalesceMs;

            return Math.Min(MaxCoalesceMs, Math.Max(MinCoalesceMs, realtime.CoalesceMs));
        }

        private void RealtimeLoop(ControlledThread owner)
        {
            // The first wait comes from the plan in force when the thread starts; each pass
            // recomputes it, so a reload takes effect after the next pass.
            int wait = CoalesceWait(m_Plan.Realtime);

            while (owner.Wait(wait))
            {
                try
                {
                    var bucket = m_Plan.Realtime;
                    if (bucket == null)
                        continue;

                    wait = CoalesceWait(bucket);

                    // A heartbeat period of 0 or below falls back to 60 s.
                    int heartbeatSeconds = bucket.HeartbeatSeconds > 0 ? bucket.HeartbeatSeconds : 60;
                    // With 60 s heartbeats, nowSeconds 1019 is slot 16 and 1020 is slot 17, so the
                    // pass at 1020 is a heartbeat.
                    long slot = ToUnixSeconds(DateTime.UtcNow) / heartbeatSeconds;
                    bool heartbeat = slot != m_HeartbeatSlot;
                    if (heartbeat)
                        m_HeartbeatSlot = slot;

                    // Runs every coalescing interval, whether or not anything is dirty; without
                    // dirty entities and outside a heartbeat it builds no body.
                    PublishRealtime(heartbeat);
                }
                catch (Exception ex)
                {
                    // A failed pass is reported and the loop continues at the same wait.
                    ReportError("Realtime publishing failed: " + ex);
                }
            }
        }

        private PeriodAccumulator GetAccumulator(HistoryState history, string entityId, long periodEpoch)
        {
            PeriodAccumulator accumulator;
            // A new entity's accumulator starts in the current period. GetOrAdd keeps a single
            // instance per entity if two threads race.
            if (!history.Accumulators.TryGetValue(entityId, out accumulator))
                accumulator = history.Accumulators.GetOrAdd(entityId, new PeriodAccumulator(history.SlotCount, periodEpoch));

            // A new period starts on this slot: whatever the last one accumulated is emitted as-is.
            if (accumulator.PeriodEpoch != periodEpoch)
            {
                // A period in which nothing was sampled is dropped instead of being emitted empty.
                // The snapshot carries the entity id for EnqueueHistory.
                if (accumulator.HasSamples)
                    history.Completed.Enqueue(accumulator.Snapshot(entityId));

                // The same accumulator object is reused for the new period, so the open-period
                // entry in Accumulators never has to be replaced.
                accumulator.Reset(periodEpoch);
            }

            return accumulator;
        }

        // -------------------------------------------------------------------------------------
        // Write path.

        private static string DescribeFreshness(MeasurementState state)
        {
            // Reports the newest and oldest update ages among an entity type's known entities, for
            // example "updates 0s..42s old (oldest: 17)".
            var now = DateTime.UtcNow;
            double oldest = -1;
            double newest = -1;
            string oldestId = null;

            foreach (var pair in state.Values)
            {
                double age = (now - pair.Value.LastUpdateUtc).TotalSeconds;
                if (oldest < 0 || age > oldest)
                {
                    oldest = age;
                    oldestId = pair.Key;
                }

                if (newest < 0 || age < newest)
                    newest = age;
            }

            // -1 is left only when the measurement has no entities.
            if (oldest < 0)
                return "no entity yet";

            return string.Format(CultureInfo.InvariantCulture,
                "updates {0:F0}s..{1:F0}s old (oldest: {2})", newest, oldest, oldestId);
        }

        private void EnqueueHistory(BucketPlan plan, int bucketIndex)
        {
            // Builds one batch for one history bucket, holding closed periods and, unless the
            // bucket is CompletedOnly, the open ones.
            var bucket = plan.History[bucketIndex];
            var builder = new StringBuilder();
            int lineCount = 0;

            // The period each line was written for, with what it looked like. The latter is what
            // lets the next emission of the same period be recognised as unchanged.
            var emitted = new List<KeyValuePair<PeriodAccumulator, string>>();
            // Receives the rendered field text of each line as AppendHistoryLine builds it.
            string fields;

            // Per history state, how many lines it added to this batch; it becomes LastLines for
            // the status page.
            var fieldsSent = new Dictionary<HistoryState, int>();
            var fieldPlan = m_FieldPlan;

            foreach (var spec in Measurements)
            {
                var state = m_States[spec.Measurement];

                // A measurement whose state has fewer history buckets than the plan contributes
                // nothing to the missing ones.
                if (bucketIndex >= state.History.Length)
                    continue;

                // The field plan is read once into a local, so every line in the batch follows the
                // same plan.
                var mask = fieldPlan.For(spec.Measurement);
                var history = state.History[bucketIndex];
                int fieldsBefore = lineCount;

                PeriodAccumulator completed;
                // Closed periods are drained and written with force set, so they always get one
                // final line even when unchanged since the last refresh.
                while (history.Completed.TryDequeue(out completed))
                {
                    if (AppendHistoryLine(builder, spec, state, completed.EntityId, completed, mask, true, out fields))
                    {
                        emitted.Add(new KeyValuePair<PeriodAccumulator, string>(completed, fields));
                        lineCount++;
                    }
                }

                // Open periods are re-sent at every refresh so that the current period's numbers
                // stay up to date in the bucket.
                if (!bucket.CompletedOnly)
                {
                    foreach (var pair in history.Accumulators)
                    {
                        if (AppendHistoryLine(builder, spec, state, pair.Key, pair.Value, mask, false, out fields))
                        {
                            emitted.Add(new KeyValuePair<PeriodAccumulator, string>(pair.Value, fields));
                            lineCount++;
                        }
                    }
                }

                // The difference between running totals gives this measurement's share, for
                // example 12 lines before and 19 after gives 7.
                fieldsSent[history] = lineCount - fieldsBefore;
            }

            // LastLines records how many lines each history state contributed to this batch.
            if (lineCount > 0)
            {
                // LastLines is updated only when the batch has lines, so an empty refresh keeps
                // the last non-empty counts.
                foreach (var pair in fieldsSent)
                    pair.Key.LastLines = pair.Value;
            }

            // LastEmittedFields changes only on acceptance. After a failed or dropped write the
            // old text stays, the comparison fails next time, and the open period is sent again.
            Enqueue(bucket, builder, lineCount, delegate
            {
                for (int i = 0; i < emitted.Count; i++)
                    emitted[i].Key.LastEmittedFields = emitted[i].Value;
            }, null);
        }
        private static void AppendLabelTag(StringBuilder builder, MeasurementSpec spec, MeasurementState state, string entityId)
        {
            // Measurements without a label tag get only the id tag.
            if (spec.LabelTag == null)
                return;

            string label;
            // An entity with no label yet, or an empty one, is labelled with its id.
            if (!state.Labels.TryGetValue(entityId, out label) || string.IsNullOrEmpty(label))
                label = entityId;

            builder.Append(',').Append(spec.LabelTag).Append('=').Append(LineProtocol.EscapeTag(label));
        }

        private static bool AppendHistoryLine(StringBuilder builder, MeasurementSpec spec, MeasurementState state,
            string entityId, PeriodAccumulator accumulator, FieldMask mask, bool force, out string emittedFields)
        {
            // Renders one period of one entity. It returns false, with nothing appended, when no
            // field qualifies or when an open period is unchanged.
            int fieldCount = 0;
            var fields = new StringBuilder();
            emittedFields = null;

            foreach (var field in spec.Fields)
            {
                if (!field.InHistory)
                    continue;

                // Fields switched off in the field plan are left out, even though they were
                // sampled.
                if (mask != null && !mask.History[field.Slot])
                    continue;

                // A field never sampled in this period is left out instead of being written as
                // zero.
                if (accumulator.Samples[field.Slot] == 0)
                    continue;

                if (fieldCount > 0)
                    fields.Append(',');

                if (field.Type == FieldType.String)
                {
                    LineProtocol.AppendStringField(fields, field.Name, accumulator.LastText[field.Slot] ?? string.Empty);
                    fieldCount++;
                    continue;
                }

                // Every numeric field writes its last value under its own name, which is all a
                // LastOnly field writes.
                LineProtocol.AppendTypedField(fields, field.Name, accumulator.Last[field.Slot], field.Type);
                fieldCount++;

                // An aggregated field adds Min, Max and Avg, so "waiting" also produces
                // waitingMin, waitingMax and waitingAvg; the average is always a float.
                if (field.Treatment == FieldTreatment.Aggregated)
                {
                    fields.Append(',');
                    LineProtocol.AppendTypedField(fields, field.Name + "Min", accumulator.Min[field.Slot], field.Type);
                    fields.Append(',');
                    LineProtocol.AppendTypedField(fields, field.Name + "Max", accumulator.Max[field.Slot], field.Type);
                    fields.Append(',');
                    LineProtocol.AppendFloatField(fields, field.Name + "Avg", accumulator.Average(field.Slot));
                }
                else if (field.Treatment == FieldTreatment.Cumulative)
                {
                    // A cumulative field adds its change over the period as nameDelta.
                    fields.Append(',');
                    LineProtocol.AppendTypedField(fields, field.Name + "Delta", accumulator.Delta[field.Slot], field.Type);
                }
                else if (field.Treatment == FieldTreatment.Flag)
                {
                    // A flag adds nameSecondsDelta, the integer count the accumulator keeps as
                    // FlagTrue.
                    fields.Append(',');
                    LineProtocol.AppendIntegerField(fields, field.Name + "SecondsDelta", accumulator.FlagTrue[field.Slot]);
                }
            }

            if (fieldCount == 0)
                return false;

            var renderedFields = fields.ToString();

            // An open period is re-emitted on every refresh: if nothing in it changed, the same
            // numbers and timestamp are not written again.
            if (!force && string.Equals(renderedFields, accumulator.LastEmittedFields, StringComparison.Ordinal))
                return false;

            // The rendered fields are returned so that the caller can record them once the write
            // is accepted.
            emittedFields = renderedFields;

            // The timestamp is the period start in seconds, and history batches are sent with
            // precision=s, so every refresh of one period lands on the same point.
            builder.Append(spec.Measurement).Append(',')
                .Append(spec.TagName).Append('=').Append(LineProtocol.EscapeTag(entityId));

            AppendLabelTag(builder, spec, state, entityId);

            builder
                .Append(' ')
                .Append(fields)
                .Append(' ')
                .Append(accumulator.PeriodEpoch.ToString(CultureInfo.InvariantCulture))
                .Append('\n');

            return true;
        }

        private void EnqueueConfig(DateTime nowUtc)
        {
            // Without settings nothing is written; pending entries stay pending for a later tick.
            if (!IsConfigured())
                return;

            // Config changes are marked written only when the write is accepted, and only one
            // config write is in flight at a time, so a stale value never lands behind a newer one.
            if (Interlocked.CompareExchange(ref m_ConfigWriteInFlight, 1, 0) != 0)
                return;

            // Every config line in this batch shares one second-precision timestamp.
            long nowSeconds = ToUnixSeconds(nowUtc);
            var builder = new StringBuilder();

            var queuesWritten = new List<KeyValuePair<string, IConfigEntry>>();
            var agentsWritten = new List<KeyValuePair<string, IConfigEntry>>();
            var enumsWritten = new List<KeyValuePair<string, IConfigEntry>>();
            var inboundsWritten = new List<KeyValuePair<string, IConfigEntry>>();
            var outboundsWritten = new List<KeyValuePair<string, IConfigEntry>>();
            var campaignsWritten = new List<KeyValuePair<string, IConfigEntry>>();

            // Each tracker appends its pending lines and lists what it appended, so exactly those
            // entries can be marked written later; entries submitted meanwhile stay pending.
            int lineCount = m_QueueConfig.AppendPending(builder, nowSeconds, queuesWritten)
                          + m_AgentConfig.AppendPending(builder, nowSeconds, agentsWritten)
                          + m_EnumConfig.AppendPending(builder, nowSeconds, enumsWritten)
                          + m_InboundConfig.AppendPending(builder, nowSeconds, inboundsWritten)
                          + m_OutboundConfig.AppendPending(builder, nowSeconds, outboundsWritten)
                          + m_CampaignConfig.AppendPending(builder, nowSeconds, campaignsWritten);

            // With nothing to write, the in-flight flag is released at once, since no batch will
            // release it.
            if (lineCount == 0)
            {
                Interlocked.Exchange(ref m_ConfigWriteInFlight, 0);
                return;
            }

            // Sent to the config bucket. Config batches are exempt from the age limit, so one that
            // waits long in the queue is still sent.
            Enqueue(m_Plan.Config, builder, lineCount, delegate
            {
                m_QueueConfig.MarkWritten(queuesWritten);
                m_AgentConfig.MarkWritten(agentsWritten);
                m_EnumConfig.MarkWritten(enumsWritten);
                m_InboundConfig.MarkWritten(inboundsWritten);
                m_OutboundConfig.MarkWritten(outboundsWritten);
                m_CampaignConfig.MarkWritten(campaignsWritten);
            }, delegate
            {
                // Whatever the outcome, the next write may be tried.
                Interlocked.Exchange(ref m_ConfigWriteInFlight, 0);
            });
        }

        private void Enqueue(BucketSpec bucket, StringBuilder builder, int lineCount)
        {
            // Convenience overload with no acceptance or completion callbacks.
            Enqueue(bucket, builder, lineCount, null, null);
        }

        // OnAccepted fires when the server has taken the write; OnCompleted fires last, once the
        // attempt is over, whatever its outcome.

        private void Enqueue(BucketSpec bucket, StringBuilder builder, int lineCount, Action onAccepted, Action onCompleted)
        {
            // Every early exit still runs onCompleted, so a config write's in-flight flag is
            // always released.
            if (lineCount == 0 || !IsConfigured())
            {
                if (onCompleted != null)
                    onCompleted();

                return;
            }

            // When the queue is full the batch is dropped and counted.
            if (m_WriteThread.Count >= MaxPendingBatches)
            {
                Interlocked.Increment(ref m_DroppedBatches);
                ReportError(string.Format("Write queue is full ({0} batches pending), dropping a {1} batch",
                    m_WriteThread.Count, bucket.Name));

                if (onCompleted != null)
                    onCompleted();

                return;
            }

            // The body is copied out of the builder here, and CreatedUtc starts the age clock that
            // ProcessWriteBatch checks.
            var batch = new InfluxWriteBatch
            {
                CreatedUtc = DateTime.UtcNow,
                Bucket = bucket.Name,
                Role = bucket.Role,
                Body = builder.ToString(),
                LineCount = lineCount,
                OnAccepted = onAccepted,
                OnCompleted = onCompleted
            };

            m_WriteThread.Enqueue(batch);
        }

        private void ProcessWriteBatch(object state)
        {
            // Runs on the write thread for queued batches and on the realtime thread through
            // WriteNow. OnCompleted runs on every path.
            var batch = state as InfluxWriteBatch;
            if (batch == null)
                return;

            var settings = PluginSettings;
            // Settings may have been cleared after the batch was queued; the batch is then
            // completed without sending.
            if (settings == null || string.IsNullOrEmpty(m_BaseUri))
            {
                if (batch.OnCompleted != null)
                    batch.OnCompleted();

                return;
            }

            // During an outage writes are dropped rather than retried late: by the time the server
            // is back the batch would be both stale and out of order with the points around it.
            var now = DateTime.UtcNow;
            // Batches that reach the writer during back-off are dropped and counted.
            if (now < m_NextAttemptUtc)
            {
                Interlocked.Increment(ref m_DroppedBatches);
                if (batch.OnCompleted != null)
                    batch.OnCompleted();

                return;
            }

            // A history batch queued 31 s ago, for example, is dropped; config batches are never
            // aged out.
            if (batch.Role != BucketRole.Config && (now - batch.CreatedUtc).TotalMilliseconds > MaxBatchAgeMs)
            {
                Interlocked.Increment(ref m_DroppedBatches);
                if (batch.OnCompleted != null)
                    batch.OnCompleted();

                return;
            }

            var stopwatch = Stopwatch.StartNew();

            // Realtime batches carry millisecond timestamps and everything else carries seconds,
            // so the precision parameter has to match the role.
            var uri = string.Format("{0}/api/v2/write?{1}&bucket={2}&precision={3}",
                m_BaseUri, OrgParameter(), Uri.EscapeDataString(batch.Bucket),
                batch.Role == BucketRole.Realtime ? "ms" : "s");

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = "POST";
                request.ContentType = "text/plain; charset=utf-8";
                // The v2 write API takes the token in an Authorization header of the form "Token
                // <value>".
                request.Headers.Add("Authorization", "Token " + settings.Token);
                request.Timeout = WriteTimeoutMs;
                request.ReadWriteTimeout = WriteTimeoutMs;
                request.KeepAlive = true;
                request.ServicePoint.Expect100Continue = false;
                request.ServicePoint.ConnectionLimit = MaxConnections;

                // The body is sent as UTF-8, and ContentLength is the byte count, which can exceed
                // the character count in LineCount logs.
                var data = Encoding.UTF8.GetBytes(batch.Body);
                request.ContentLength = data.Length;

                using (var stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);

                // GetResponse throws a WebException for error status codes, so reaching this block
                // means the server accepted the write.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    SetWriteStatus(batch.Bucket, string.Format("{0:u} {1} ({2} lines, {3} bytes, {4} ms)",
                        DateTime.UtcNow, (int)response.StatusCode, batch.LineCount, data.Length, stopwatch.ElapsedMilliseconds));

                    // Any accepted write clears the failure count and ends back-off.
                    Interlocked.Exchange(ref m_ConsecutiveFailures, 0);
                    m_NextAttemptUtc = DateTime.MinValue;

                    if (batch.OnAccepted != null)
                        batch.OnAccepted();
                }
            }
            catch (WebException wex)
            {
                // When the server answered, its status and body replace the exception message in
                // the report.
                string detail = wex.Message;

                var response = wex.Response as HttpWebResponse;
                if (response != null)
                {
                    try
                    {
                        using (var reader = new StreamReader(response.GetResponseStream()))
                            detail = ((int)response.StatusCode) + ": " + reader.ReadToEnd();
                    }
                    catch
                    {
                    }

                    // The error response is closed so that its connection goes back to the pool.
                    response.Close();
                }

                SetWriteStatus(batch.Bucket, string.Format("{0:u} failed after {1} ms",
                    DateTime.UtcNow, stopwatch.ElapsedMilliseconds));

                ReportError(string.Format("Write to bucket {0} failed after {1} ms ({2} lines, {3} bytes): {4}",
                    batch.Bucket, stopwatch.ElapsedMilliseconds, batch.LineCount, batch.Body.Length, detail));

                // Both failure branches back off; the batch itself is not retried.
                BackOff();
            }
            catch (Exception ex)
            {
                SetWriteStatus(batch.Bucket, string.Format("{0:u} failed after {1} ms",
                    DateTime.UtcNow, stopwatch.ElapsedMilliseconds));

                ReportError(string.Format("Write to bucket {0} failed after {1} ms ({2} lines, {3} bytes): {4}",
                    batch.Bucket, stopwatch.ElapsedMilliseconds, batch.LineCount, batch.Body.Length, ex.Message));

                BackOff();
            }
            finally
            {
                // Runs after success and failure alike, after OnAccepted, which makes OnCompleted
                // the last callback.
                if (batch.OnCompleted != null)
                    batch.OnCompleted();
            }
        }

        private void BackOff()
        {
            // The delay doubles per consecutive failure: 1 gives 2000 ms, 2 gives 4000 ms, 5 gives
            // 32000 ms, and 6 or more give 64000 ms, capped to 60000 ms.
            int failures = Interlocked.Increment(ref m_ConsecutiveFailures);
            int delayMs = (int)Math.Min(BackoffMaxMs, 1000L << Math.Min(failures, 6));
            m_NextAttemptUtc = DateTime.UtcNow.AddMilliseconds(delayMs);
        }

        // The organization is passed as orgID when it is a 16-digit hex ID, as org otherwise.

        private string OrgParameter()
        {
            // An empty organization gives an empty parameter. Callers then build URIs that end in
            // "?" or "?&", as when the setting is missing.
            var settings = PluginSettings;
            var organization = settings != null ? settings.Organization : null;
            if (string.IsNullOrEmpty(organization))
                return string.Empty;

            var isIdentifier = organization.Length == 16;
            for (int i = 0; isIdentifier && i < organization.Length; i++)
            {
                // A 16-character string of 0 to 9 and a to f, in either case, is sent as orgID;
                // anything else, such as a name, is sent as org.
                char c = organization[i];
                isIdentifier = (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
            }

            return (isIdentifier ? "orgID=" : "org=") + Uri.EscapeDataString(organization);
        }

        // The organization's hex ID: the setting itself when it is one, else looked up by name.
        private string OrganizationId()
        {
            // Needed for token creation, which takes the organization's ID in its JSON body.
            var settings = PluginSettings;
            var organization = settings != null ? settings.Organization : null;
            if (string.IsNullOrEmpty(organization))
                return null;

            // No lookup is needed when the setting already reads as an ID.
            if (OrgParameter().StartsWith("orgID=", StringComparison.Ordinal))
                return organization;

            string response;
            int status;
            // Asks the server for the organization by name and takes the id of the first match.
            if (!Call("GET", string.Format("{0}/api/v2/orgs?{1}", m_BaseUri, OrgParameter()),
                      null, "application/json", null, out response, out status))
                return null;

            try
            {
                // An empty list or an unreadable answer gives null, which ActionCreateToken
                // reports as unresolvable.
                var orgs = JObject.Parse(response)["orgs"] as JArray;
                return orgs != null && orgs.Count > 0 ? (string)orgs[0]["id"] : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Makes one synchronous HTTP call with the token header. It returns true only when no
        /// exception occurred; on failure, status and response still hold the server's code and
        /// body when it answered.
        /// </summary>
        private bool Call(string method, string uri, string contentType, string accept, string body, out string response, out int status)
        {
            response = null;
            status = 0;

            var settings = PluginSettings;
            if (settings == null)
                return false;

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = method;
                request.Headers.Add("Authorization", "Token " + settings.Token);
                request.Timeout = WriteTimeoutMs;
                request.ReadWriteTimeout = WriteTimeoutMs;
                request.ServicePoint.Expect100Continue = false;

                // An accept of null leaves the default header, which DELETE and write calls use.
                if (accept != null)
                    request.Accept = accept;

                // The body, its content type and its length are set only when there is a body, so
                // GET and DELETE send none.
                if (body != null)
                {
                    request.ContentType = contentType;
                    var data = Encoding.UTF8.GetBytes(body);
                    request.ContentLength = data.Length;
                    using (var stream = request.GetRequestStream())
                        stream.Write(data, 0, data.Length);
                }

                using (var reply = (HttpWebResponse)request.GetResponse())
                {
                    status = (int)reply.StatusCode;
                    using (var reader = new StreamReader(reply.GetResponseStream()))
                        response = reader.ReadToEnd();
                }

                return true;
            }
            catch (WebException wex)
            {
                // GetResponse throws for 4xx and 5xx, so the server's error text is read from the
                // exception's response.
                var reply = wex.Response as HttpWebResponse;
                if (reply != null)
                {
                    status = (int)reply.StatusCode;
                    try
                    {
                        using (var reader = new StreamReader(reply.GetResponseStream()))
                            response = reader.ReadToEnd();
                    }
                    catch
                    {
                    }

                    reply.Close();
                }
                else
                {
                    // With no response at all, for example on a timeout or a refused connection,
                    // status stays 0 and the exception message is returned.
                    response = wex.Message;
                }

                return false;
            }
            catch (Exception ex)
            {
                response = ex.Message;
                return false;
            }
        }

        // Splits one line of the CSV that a Flux query answers with.
        private static List<string> SplitCsvLine(string line)
        {
            // Handles quoted fields and doubled quotes, so the line a,"b,""c""",d splits into a,
            // b,"c" and d.
            var fields = new List<string>();
            var builder = new StringBuilder();
            bool quoted = false;

            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];

                if (quoted)
                {
                    if (c == '"')
                    {
                        if (i + 1 < line.Length && line[i + 1] == '"')
                        {
                            builder.Append('"');
                            i++;
                        }
                        else
                        {
                            quoted = false;
                        }
                    }
                    else
                    {
                        builder.Append(c);
                    }

                    continue;
                }

                // A quote opens quoting only at the start of a field; a quote in the middle of an
                // unquoted field is kept as text.
                if (c == '"' && builder.Length == 0)
                    quoted = true;
                else if (c == ',')
                {
                    fields.Add(builder.ToString());
                    builder.Length = 0;
                }
                else
                {
                    builder.Append(c);
                }
            }

            // The last field is added after the loop, so a line ending in a comma yields a final
            // empty field.
            fields.Add(builder.ToString());
            return fields;
        }

        // Only data rows become dictionaries; annotation rows are dropped.
        private static List<Dictionary<string, string>> ParseAnnotatedCsv(string csv)
        {
            // Each data row becomes a dictionary from column name to text; empty or null input
            // gives an empty list.
            var rows = new List<Dictionary<string, string>>();
            if (string.IsNullOrEmpty(csv))
                return rows;

            // CRLF endings are normalised, so a trailing \r never ends up in the last column.
            var lines = csv.Replace("\r\n", "\n").Split('\n');
            string[] headers = null;

            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                if (line.Length == 0 || line[0] == '#')
                {
                    // A blank line or an annotation ends the table in progress; the next row is
                    // the header of a new one.
                    headers = null;
                    // Resets the header so that the next non-annotation line is read as a new
                    // table's header.
                    continue;
                }

                var values = SplitCsvLine(line);

                if (headers == null)
                {
                    // The first line of each table supplies the column names for the rows that
                    // follow.
                    headers = values.ToArray();
                    continue;
                }

                var row = new Dictionary<string, string>(StringComparer.Ordinal);
                // A row shorter than its header gets only the columns it has; extra cells are
                // ignored.
                for (int j = 0; j < headers.Length && j < values.Count; j++)
                {
                    // Flux CSV begins with an unnamed annotation column; columns with empty names
                    // are not stored.
                    if (headers[j].Length > 0)
                        row[headers[j]] = values[j];
                }

                rows.Add(row);
            }

            return rows;
        }

        private static string Text(Dictionary<string, string> row, string column)
        {
            string value;
            // A missing column gives null, which Number and Flag treat as absent.
            return row.TryGetValue(column, out value) ? value : null;
        }

        private static long Number(Dictionary<string, string> row, string column, long fallback)
        {
            var value = Text(row, column);
            if (string.IsNullOrEmpty(value))
                return fallback;

            long number;
            // Both a missing value and an unparseable one such as "12.5" give the fallback.
            return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number : fallback;
        }

        private static bool Flag(Dictionary<string, string> row, string column, bool fallback)
        {
            var value = Text(row, column);
            if (string.IsNullOrEmpty(value))
                return fallback;

            bool parsed;
            // Uses bool.TryParse, which takes "true" or "false" in any case; anything else gives
            // the fallback.
            return bool.TryParse(value, out parsed) ? parsed : fallback;
        }

        private BucketPlan ReadPlanFromConfig(out string source)
        {
            // Returns null, leaving the plan in force, on any read failure or on a plan that does
            // not have exactly one realtime bucket and at least one history bucket.
            source = null;

            // Without settings there is nothing to read, and ReloadPlan keeps the current plan.
            if (!IsConfigured())
                return null;

            // Pivoted so that each bucket is one row with a column per setting.
            const string query =
                "from(bucket: \"" + ConfigBucket + "\")\n" +
                "  |> range(start: 0)\n" +
                "  |> filter(fn: (r) => r._measurement == \"" + BucketConfigMeasurement + "\")\n" +
                "  |> last()\n" +
                "  |> pivot(rowKey: [\"bucket\"], columnKey: [\"_field\"], valueColumn: \"_value\")\n" +
                "  |> group()";

            // The query text is sent as a body over POST, and the answer is requested as annotated
            // CSV.
            var uri = string.Format("{0}/api/v2/query?{1}", m_BaseUri, OrgParameter());

            string response;
            int status;
            // A failed call carries the HTTP status and server text in the report.
            if (!Call("POST", uri, "application/vnd.flux", "application/csv", query, out response, out status))
            {
                ReportError(string.Format("Could not read the bucket plan from the {0} bucket ({1}): {2}",
                    ConfigBucket, status, response));
                return null;
            }

            var rows = ParseAnnotatedCsv(response);
            // An empty config bucket is only logged; the plan in force stays.
            if (rows.Count == 0)
            {
                Log(string.Format("The {0} bucket holds no {1} rows. Run section 04 of the provisioning collection.",
                    ConfigBucket, BucketConfigMeasurement));
                return null;
            }

            BucketSpec configBucket = null;
            BucketSpec realtimeBucket = null;
            int realtimeBuckets = 0;
            var history = new List<BucketSpec>();
            var disabled = new List<string>();

            foreach (var row in rows)
            {
                // A row without a bucket tag cannot be placed and is skipped.
                var name = Text(row, "bucket");
                if (string.IsNullOrEmpty(name))
                    continue;

                // A missing enabled column counts as enabled. Disabled names, such as buckets
                // retired by a rename, are listed in the source text.
                if (!Flag(row, "enabled", true))
                {
                    disabled.Add(name);
                    continue;
                }

                var role = Text(row, "role");

                BucketRole parsedRole;
                // The role is matched without regard to case; the config role is the same word as
                // the config bucket's name.
                if (string.Equals(role, ConfigBucket, StringComparison.OrdinalIgnoreCase))
                    parsedRole = BucketRole.Config;
                else if (string.Equals(role, "realtime", StringComparison.OrdinalIgnoreCase))
                    parsedRole = BucketRole.Realtime;
                else if (string.Equals(role, "history", StringComparison.OrdinalIgnoreCase))
                    parsedRole = BucketRole.History;
                else
                {
                    Log(string.Format("Bucket {0} has role \"{1}\", which is not config, realtime or history. Ignored.",
                        name, role ?? "(none)"));
                    continue;
                }

                // Missing numbers default to 0, except coalescing, which defaults to 200 ms, and
                // heartbeat, which defaults to 60 s.
                var spec = new BucketSpec
                {
                    Name = name,
                    Role = parsedRole,
                    Enabled = true,
                    Description = Text(row, "description"),
                    RetentionSeconds = Number(row, "retentionSeconds", 0),
                    ShardSeconds = Number(row, "shardSeconds", 0),
                    PeriodSeconds = (int)Number(row, "periodSeconds", 0),
                    RefreshSeconds = (int)Number(row, "refreshSeconds", 0),
                    CoalesceMs = (int)Number(row, "coalesceMs", TickIntervalMs),
                    HeartbeatSeconds = (int)Number(row, "heartbeatSeconds", 60)
                };

                // When several rows claim the config role, the last one read wins.
                if (parsedRole == BucketRole.Config)
                    configBucket = spec;
                else if (parsedRole == BucketRole.Realtime)
                {
                    realtimeBucket = spec;
                    realtimeBuckets++;
                }
                else
                    history.Add(spec);
            }

            // Exactly one realtime bucket: two would double every realtime point.
            if (realtimeBuckets != 1)
            {
                // Each realtime bucket is counted, so zero and two both keep the old plan.
                ReportError(string.Format("The bucket plan describes {0} realtime buckets, exactly one is needed. Keeping the plan in force.",
                    realtimeBuckets));
                return null;
            }

            // Without a history bucket nothing would be aggregated, so the old plan stays.
            if (history.Count == 0)
            {
                ReportError("The bucket plan describes no history bucket. Keeping the plan in force.");
                return null;
            }

            // The sort fixes each history bucket's index, and that index ties it to refresh slots
            // and to every state's history array, so the finest period comes first.
            history.Sort(delegate(BucketSpec a, BucketSpec b)
            {
                // Shortest period first, then by name.

                int byPeriod = a.PeriodSeconds.CompareTo(b.PeriodSeconds);
                return byPeriod != 0 ? byPeriod : string.Compare(a.Name, b.Name, StringComparison.Ordinal);
            });

            // The config bucket always goes by its fixed name.
            if (configBucket == null)
                configBucket = DefaultPlan().Config;
            else
                configBucket.Name = ConfigBucket;

            // All follows the same order as DefaultPlan: config, realtime, then history.
            var all = new List<BucketSpec>();
            all.Add(configBucket);
            all.Add(realtimeBucket);
            all.AddRange(history);

            // For example: "the config bucket, 4 buckets, ignoring disabled old1".
            source = string.Format("the {0} bucket, {1} bucket{2}{3}", ConfigBucket, all.Count, all.Count == 1 ? string.Empty : "s",
                disabled.Count == 0 ? string.Empty : ", ignoring disabled " + string.Join(", ", disabled.ToArray()));

            return new BucketPlan
            {
                Config = configBucket,
                Realtime = realtimeBucket,
                History = history.ToArray(),
                All = all.ToArray()
            };
        }

        // Never creates a bucket: the service token is not expected to be able to. A missing
        // bucket is reported instead.
        private string ApplyRetentions(BucketPlan plan)
        {
            // Only sets retention and shard duration on buckets that already exist, through PATCH,
            // and returns a short summary for the reload report.
            if (!IsConfigured())
                return "not configured";

            // Bucket listing asks for at most 100 entries, so a bucket beyond that is reported as
            // missing.
            var listUri = string.Format("{0}/api/v2/buckets?{1}&limit=100", m_BaseUri, OrgParameter());

            string response;
            int status;
            if (!Call("GET", listUri, null, "application/json", null, out response, out status))
            {
                ReportError(string.Format("Could not list the buckets ({0}): {1}", status, response));
                return "could not list the buckets";
            }

            var existing = new Dictionary<string, JObject>(StringComparer.Ordinal);

            try
            {
                var buckets = (JArray)JObject.Parse(response)["buckets"];
                if (buckets != null)
                {
                    foreach (var value in buckets)
                    {
                        var bucket = value as JObject;
                        // Buckets are indexed by their JSON "name", read through the LabelTagName
                        // constant that holds the same word.
                        var name = bucket != null ? (string)bucket[LabelTagName] : null;
                        if (!string.IsNullOrEmpty(name))
                            existing[name] = bucket;
                    }
                }
            }
            catch (Exception ex)
            {
                ReportError("Could not read the bucket list: " + ex.Message);
                return "could not read the bucket list";
            }

            int changed = 0;
            int missing = 0;
            int unchanged = 0;

            // Walks All, so the config and realtime buckets are checked as well as history.
            for (int i = 0; i < plan.All.Length; i++)
            {
                var bucket = plan.All[i];

                JObject found;
                // A missing bucket is reported and skipped; writes to it fail until it is created
                // elsewhere.
                if (!existing.TryGetValue(bucket.Name, out found))
                {
                    missing++;
                    ReportError(string.Format("Bucket {0} is in the plan but does not exist on the server, and the service token cannot create one. Run section 02 of the provisioning collection. Nothing will be written to it.", bucket.Name));
                    continue;
                }

                var id = (string)found["id"];

                long current = 0;
                long currentShard = 0;
                var rules = found["retentionRules"] as JArray;
                if (rules != null && rules.Count > 0)
                {
                    // Only the first retention rule is compared; a bucket without rules reads as
                    // 0, that is, never expiring.
                    current = (long?)rules[0]["everySeconds"] ?? 0;
                    currentShard = (long?)rules[0]["shardGroupDurationSeconds"] ?? 0;
                }

                // A planned shard of 0 means "no opinion", so only retention is compared for it.
                bool retentionDiffers = current != bucket.RetentionSeconds;
                bool shardDiffers = bucket.ShardSeconds != 0 && currentShard != bucket.ShardSeconds;

                if (!retentionDiffers && !shardDiffers)
                {
                    unchanged++;
                    continue;
                }

                // The body is for example
                // {"retentionRules":[{"type":"expire","everySeconds":86400,"shardGroupDurationSeconds":3600}]}.
                var body = new StringBuilder();
                body.Append("{\"retentionRules\":[{\"type\":\"expire\",\"everySeconds\":")
                    .Append(bucket.RetentionSeconds.ToString(CultureInfo.InvariantCulture));
                if (bucket.ShardSeconds > 0)
                    body.Append(",\"shardGroupDurationSeconds\":")
                        .Append(bucket.ShardSeconds.ToString(CultureInfo.InvariantCulture));
                body.Append("}]}");

                // The PATCH is addressed by the bucket's server ID, not by its name.
                var uri = string.Format("{0}/api/v2/buckets/{1}", m_BaseUri, Uri.EscapeDataString(id ?? string.Empty));

                if (Call("PATCH", uri, "application/json", "application/json", body.ToString(), out response, out status))
                {
                    changed++;
                    Log(string.Format("Bucket {0}: retention {1} s -> {2} s, shard {3} s -> {4} s",
                        bucket.Name, current, bucket.RetentionSeconds, currentShard, bucket.ShardSeconds));
                }
                else
                {
                    ReportError(string.Format("Could not set the retention of bucket {0} ({1}): {2}",
                        bucket.Name, status, response));
                }
            }

            // For example: "3 already correct, 1 patched, 0 missing".
            return string.Format("{0} already correct, {1} patched, {2} missing", unchanged, changed, missing);
        }

        private FieldPlan ReadFieldPlanFromConfig(out string source)
        {
            // Returns null on a failed read. An empty fieldConfig gives the built-in defaults,
            // with a source text saying so.
            source = null;

            if (!IsConfigured())
                return null;

            // The pivot by measurement and field tags gives one row per field, with realtime and
            // history as columns.
            const string query =
                "from(bucket: \"" + ConfigBucket + "\")\n" +
                "  |> range(start: 0)\n" +
                "  |> filter(fn: (r) => r._measurement == \"" + FieldConfigMeasurement + "\")\n" +
                "  |> last()\n" +
                "  |> pivot(rowKey: [\"measurement\", \"field\"], columnKey: [\"_field\"], valueColumn: \"_value\")\n" +
                "  |> group()";

            var uri = string.Format("{0}/api/v2/query?{1}", m_BaseUri, OrgParameter());

            string response;
            int status;
            if (!Call("POST", uri, "application/vnd.flux", "application/csv", query, out response, out status))
            {
                ReportError(string.Format("Could not read the field plan from the {0} bucket ({1}): {2}",
                    ConfigBucket, status, response));
                return null;
            }

            // Starts from every field's own defaults, so fields without a row keep them.
            var plan = DefaultFieldPlan();
            var rows = ParseAnnotatedCsv(response);

            if (rows.Count == 0)
            {
                source = string.Format("built-in defaults, the {0} bucket holds no {1} rows", ConfigBucket, FieldConfigMeasurement);
                return plan;
            }

            int applied = 0;
            int differing = 0;
            int unknown = 0;

            foreach (var row in rows)
            {
                var measurement = Text(row, "measurement");
                var fieldName = Text(row, "field");
                // A row without both tags cannot name a field and is skipped without being
                // counted.
                if (string.IsNullOrEmpty(measurement) || string.IsNullOrEmpty(fieldName))
                    continue;

                MeasurementSpec spec = null;
                // The measurement is looked up by exact, case-sensitive name among the five specs.
                for (int i = 0; i < Measurements.Length; i++)
                {
                    if (string.Equals(Measurements[i].Measurement, measurement, StringComparison.Ordinal))
                    {
                        spec = Measurements[i];
                        break;
                    }
                }

                // An unknown measurement also gives -1, so both cases count as unknown.
                var slot = spec != null ? spec.IndexOfField(fieldName) : -1;
                if (slot < 0)
                {
                    // A field or measurement this version does not have is counted and skipped.
                    unknown++;
                    continue;
                }

                var field = spec.Fields[slot];
                var mask = plan.For(measurement);

                // A field stays off wherever it cannot be published at all.
                bool realtime = field.InRealtime && Flag(row, "realtime", field.DefaultRealtime);
                // A missing or unparseable flag falls back to the field's default, and InRealtime
                // or InHistory can force a flag off whatever the row says.
                bool history = field.InHistory && Flag(row, "history", field.DefaultHistory);

                // The mask returned by For belongs to this new plan, so the edits do not touch the
                // plan in force until it is swapped in.
                mask.Realtime[slot] = realtime;
                mask.History[slot] = history;
                applied++;

                // Counts fields whose effective setting differs from the built-in default, not
                // rows that merely exist.
                if (realtime != field.DefaultRealtime || history != field.DefaultHistory)
                    differing++;
            }

            plan.Overrides = differing;

            // For example: "the config bucket, 120 rows, 4 differing from the defaults, 2 naming
            // fields this version does not have".
            source = string.Format("the {0} bucket, {1} row{2}, {3} differing from the defaults{4}",
                ConfigBucket, applied, applied == 1 ? string.Empty : "s", differing,
                unknown == 0 ? string.Empty : string.Format(", {0} naming fields this version does not have", unknown));

            return plan;
        }

        private string ReloadPlan(string trigger)
        {
            string source;
            // Reads the bucket plan, applies retentions, then reads the field plan, logging and
            // recording each step. It runs on the caller's thread, including during admin
            // requests.
            var plan = ReadPlanFromConfig(out source);

            string report;

            if (plan == null)
            {
                // The plan in force stays.
                report = string.Format("{0}: the plan could not be read, still using {1}", trigger, m_PlanSource);
            }
            else
            {
                // A new plan goes through ApplyPlan, so invalid history buckets are dropped there
                // as well.
                ApplyPlan(plan, source);
                report = string.Format("{0}: {1} -> {2}", trigger, source, plan);
            }

            // Retentions are applied to whatever plan is now in force, the old one when the read
            // failed.
            var retentions = ApplyRetentions(m_Plan);
            report += " | retentions: " + retentions;

            Log(report);
            // Each bucket is logged on its own line under the summary.
            foreach (var spec in m_Plan.All)
                Log("  " + spec);

            // The field plan lives in the same config bucket and is re-read along with the bucket plan.
            string fieldSource;
            // The field plan is read even when the bucket plan could not be.
            var fieldPlan = ReadFieldPlanFromConfig(out fieldSource);

            string fieldReport;
            if (fieldPlan == null)
                fieldReport = string.Format("fields: could not be read, still using {0}", m_FieldPlanSource);
            else
            {
                // The field plan is swapped in as a whole object; sweeps already running keep the
                // snapshot they read.
                m_FieldPlan = fieldPlan;
                m_FieldPlanSource = fieldSource;
                fieldReport = "fields: " + fieldSource;
            }

            Log(fieldReport);
            Log("  " + DescribeFieldPlan(m_FieldPlan));
            report += " | " + fieldReport;

            // The report is stored under the status lock with a timestamp for the status page.
            lock (m_StatusSync)
            {
                m_LastPlanReport = string.Format("{0:u} {1}", DateTime.UtcNow, report);
            }

            return report;
        }

        // -------------------------------------------------------------------------------------
        // Admin: reading, granting and revoking, over the plugin's own service token.

        // The query parameter that selects an admin action.
        private const string ActionParameter = "action";

        // -------------------------------------------------------------------------------------
        // Admin: bucket plan.

        // Maps each bucket on the server by name to its ID and retention.

        private bool ListServerBuckets(out Dictionary<string, KeyValuePair<string, long>> buckets, out string error)
        {
            // Maps each server bucket name to its ID and first-rule retention. It returns false,
            // with the error set, when listing or parsing fails.
            buckets = new Dictionary<string, KeyValuePair<string, long>>(StringComparer.Ordinal);
            error = null;

            string response;
            int status;
            if (!Call("GET", string.Format("{0}/api/v2/buckets?{1}&limit=100", m_BaseUri, OrgParameter()),
                      null, "application/json", null, out response, out status))
            {
                error = string.Format("could not list the buckets ({0}): {1}", status, response);
                return false;
            }

            try
            {
                var list = (JArray)JObject.Parse(response)["buckets"];
                if (list != null)
                {
                    foreach (var value in list)
                    {
                        var bucket = value as JObject;
                        var name = bucket != null ? (string)bucket[LabelTagName] : null;
                        if (string.IsNullOrEmpty(name))
                            continue;

                        var rules = bucket["retentionRules"] as JArray;
                        // A bucket without retention rules reads as 0.
                        long retention = rules != null && rules.Count > 0 ? (long?)rules[0]["everySeconds"] ?? 0 : 0;

                        // A repeated name keeps the last entry listed.
                        buckets[name] = new KeyValuePair<string, long>((string)bucket["id"], retention);
                    }
                }
            }
            catch (Exception ex)
            {
                error = "could not read the bucket list: " + ex.Message;
                return false;
            }

            return true;
        }

        private void ActionGetPlan(IHttpRequest request)
        {
            Dictionary<string, KeyValuePair<string, long>> existing;
            string error;
            // The admin view needs the server's state, so a listing failure is answered with 502.
            if (!ListServerBuckets(out existing, out error))
            {
                SendError(request, 502, error);
                return;
            }

            // One snapshot of the plan, so the view matches a single plan even during a reload.
            var plan = m_Plan;
            var rows = new List<BucketView>();

            for (int i = 0; i < plan.All.Length; i++)
            {
                var bucket = plan.All[i];

                KeyValuePair<string, long> found;
                bool exists = existing.TryGetValue(bucket.Name, out found);

                // Id is the server's ID or null, which is what ActionSetPlan later expects back
                // for each bucket.
                rows.Add(new BucketView
                {
                    Id = exists ? found.Key : null,
                    Name = bucket.Name,
                    Role = bucket.Role.ToString().ToLowerInvariant(),
                    Enabled = bucket.Enabled,
                    Description = bucket.Description,
                    RetentionSeconds = bucket.RetentionSeconds,
                    ShardSeconds = bucket.ShardSeconds,
                    PeriodSeconds = bucket.PeriodSeconds,
                    RefreshSeconds = bucket.RefreshSeconds,
                    CoalesceMs = bucket.CoalesceMs,
                    HeartbeatSeconds = bucket.HeartbeatSeconds,
                    ServerRetentionSeconds = exists ? found.Value : -1,
                    ExistsOnServer = exists,
                    Problem = bucket.Problem
                });
            }

            // The valid periods go with the plan so that the panel can offer only accepted values.
            SendJson(request, new { source = m_PlanSource, configBucket = ConfigBucket, buckets = rows, periods = ValidPeriods() });
        }

        // The periods a history bucket may use: the divisors of an hour.
        private static int[] ValidPeriods()
        {
            // Lists the 45 divisors of 3600, from 1, 2, 3, 4, 5, 6, 8 up to 1800 and 3600.
            var periods = new List<int>();
            for (int seconds = 1; seconds <= 3600; seconds++)
            {
                if (3600 % seconds == 0)
                    periods.Add(seconds);
            }

            return periods.ToArray();
        }

        // Renames and sets the retention of each bucket on the server, then rewrites the bucket
        // plan in the config bucket from what was sent, disabling the old name of each renamed
        // bucket, and reloads it.

        private void ActionSetPlan(IHttpRequest request, string payload)
        {
            // The plan arrives as a JSON list of BucketView in the plan query value.
            if (string.IsNullOrEmpty(payload))
            {
                SendError(request, 400, "no plan supplied");
                return;
            }

            Dictionary<string, KeyValuePair<string, long>> existing;
            string error;
            if (!ListServerBuckets(out existing, out error))
            {
                SendError(request, 502, error);
                return;
            }

            // Reverse index from server ID to current name, used to detect renames.
            var byId = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var pair in existing)
                byId[pair.Value.Key] = pair.Key;

            List<BucketView> wanted;
            try
            {
                // Admin-only properties in the payload are read but not written to the config
                // bucket.
                wanted = JsonConvert.DeserializeObject<List<BucketView>>(payload);
            }
            catch (Exception ex)
            {
                SendError(request, 400, "the plan is not valid JSON: " + ex.Message);
                return;
            }

            if (wanted == null || wanted.Count == 0)
            {
                SendError(request, 400, "the plan is empty");
                return;
            }

            // A bucket the server does not have cannot be given a retention, let alone created, so
            // it is rejected rather than half applied.
            var notes = new List<string>();
            // Every bucket is checked and every problem gathered before anything changes on the
            // server.
            for (int i = 0; i < wanted.Count; i++)
            {
                var bucket = wanted[i];

                // A bucket name may only contain letters, digits, dash and underscore, so
                // "history-2" passes and "history 2" fails.
                if (string.IsNullOrEmpty(bucket.Id) || !byId.ContainsKey(bucket.Id))
                    notes.Add(string.Format("{0}: no such bucket on the server. This plugin cannot create one — run the provisioning collection.",
                        bucket.Name ?? "(unnamed)"));
                else if (string.IsNullOrEmpty(bucket.Name) || !System.Text.RegularExpressions.Regex.IsMatch(bucket.Name, "^[A-Za-z0-9_-]+$"))
                    notes.Add(string.Format("{0}: a bucket name must be letters, digits, dash or underscore.", bucket.Name ?? "(unnamed)"));
                else
                {
                    // History rules are checked on a BucketSpec built from the view.
                    string problem = Validate(ToSpec(bucket));
                    if (problem != null)
                        notes.Add(string.Format("{0}: {1}", bucket.Name, problem));
                }
            }

            // The config and realtime buckets may not be removed from the plan.
            bool hasConfig = false;
            // Roles are compared in lower case; any other role counts toward none of these checks.
            bool hasRealtime = false;
            int enabledHistory = 0;
            for (int i = 0; i < wanted.Count; i++)
            {
                // Only enabled history buckets count toward the one that has to remain.
                string role = (wanted[i].Role ?? string.Empty).ToLowerInvariant();
                if (role == "config")
                    hasConfig = true;
                else if (role == "realtime")
                    hasRealtime = true;
                else if (role == "history" && wanted[i].Enabled)
                    enabledHistory++;
            }

            // Both checks go into the same note list, so a single reply reports every problem.
            if (!hasConfig || !hasRealtime)
                notes.Add("the plan needs the config and realtime buckets; they cannot be removed from it.");

            if (enabledHistory == 0)
                notes.Add("at least one history bucket has to stay enabled, or nothing is aggregated.");

            // Any note rejects the whole plan, with the notes joined by newlines.
            if (notes.Count > 0)
            {
                SendError(request, 400, string.Join("\n", notes.ToArray()));
                return;
            }

            var changed = new List<string>();
            var renamed = new List<string>();
            var retired = new List<string>();

            for (int i = 0; i < wanted.Count; i++)
            {
                var bucket = wanted[i];
                // The old name comes from the server listing by ID, which every bucket was checked
                // to have.
                var oldName = byId[bucket.Id];
                bool rename = !string.Equals(oldName, bucket.Name, StringComparison.Ordinal);

                // Only the name and the retention are compared; a bucket with neither changed is
                // left alone on the server.
                long currentRetention = existing[oldName].Value;
                // Only retention is compared; a change of shard alone leaves the server untouched.
                bool retentionChanged = currentRetention != bucket.RetentionSeconds;

                if (!rename && !retentionChanged)
                {
                    changed.Add(string.Format("{0}: unchanged on the server", bucket.Name));
                    continue;
                }

                // A rename and a retention change go in one PATCH.
                var body = new StringBuilder();
                // A rename adds a name property, and the retention rule is always included, so a
                // rename also restates the retention.
                body.Append('{');
                bool any = false;

                if (rename)
                {
                    body.Append("\"name\":").Append(JsonConvert.ToString(bucket.Name));
                    any = true;
                }

                if (any)
                    body.Append(',');

                // A shard of 0 or below leaves the shard duration out of the rule.
                body.Append("\"retentionRules\":[{\"type\":\"expire\",\"everySeconds\":")
                    .Append(bucket.RetentionSeconds.ToString(CultureInfo.InvariantCulture));
                if (bucket.ShardSeconds > 0)
                    body.Append(",\"shardGroupDurationSeconds\":")
                        .Append(bucket.ShardSeconds.ToString(CultureInfo.InvariantCulture));
                body.Append("}]}");

                string response;
                int status;
                // One PATCH per bucket. The first failure ends the request with 502, so later
                // buckets are not sent.
                bool done = Call("PATCH",
                    string.Format("{0}/api/v2/buckets/{1}", m_BaseUri, Uri.EscapeDataString(bucket.Id)),
                    "application/json", "application/json", body.ToString(), out response, out status);

                if (done)
                {
                    string summary = string.Format("{0}: {1}{2}",
                        bucket.Name,
                        rename ? "renamed from " + oldName + ", " : string.Empty,
                        retentionChanged ? "retention " + currentRetention + " -> " + bucket.RetentionSeconds + " s" : "retention unchanged");
                    changed.Add(summary);

                    // Every bucket changed on the server is listed here, renamed or not; retired
                    // holds only the old names of renamed ones.
                    renamed.Add(summary);
                    if (rename)
                        retired.Add(oldName);
                }
                else
                {
                    SendError(request, 502, string.Format("could not update bucket {0} ({1}): {2}",
                        bucket.Name, status, response));
                    return;
                }
            }

            // The plan is rewritten before it is re-read, so a reload reports what is in the
            // config bucket rather than what was asked for.
            string configNote;
            // The plan is written only after every server change succeeded.
            if (!WriteBucketConfig(wanted, retired, out configNote))
            {
                SendError(request, 502, configNote);
                return;
            }

            Log(string.Format("Bucket plan rewritten from the admin: {0} bucket(s), {1} changed on the server",
                wanted.Count, renamed.Count));
            for (int i = 0; i < renamed.Count; i++)
                Log("  " + renamed[i]);
            for (int i = 0; i < retired.Count; i++)
                Log(string.Format("  {0}: retired from the plan after a rename", retired[i]));

            // The reload reads back what was just written and reapplies retentions.
            var report = ReloadPlan("admin");
            SendJson(request, new { applied = changed, retired = retired, reload = report });
        }

        private static BucketSpec ToSpec(BucketView view)
        {
            // Any role other than config or realtime, including a missing one, maps to History,
            // which makes Validate apply the history rules.
            BucketRole role = BucketRole.History;
            string name = (view.Role ?? string.Empty).ToLowerInvariant();
            if (name == "config")
                role = BucketRole.Config;
            else if (name == "realtime")
                role = BucketRole.Realtime;

            return new BucketSpec
            {
                Name = view.Name, Role = role, Enabled = view.Enabled, Description = view.Description,
                RetentionSeconds = view.RetentionSeconds, ShardSeconds = view.ShardSeconds,
                PeriodSeconds = view.PeriodSeconds, RefreshSeconds = view.RefreshSeconds,
                CoalesceMs = view.CoalesceMs, HeartbeatSeconds = view.HeartbeatSeconds
            };
        }

        // Writes one bucketConfig point per bucket, stamped with the moment of the save. The
        // admin-only properties (ExistsOnServer, ServerRetentionSeconds, Problem) are not written.

        private bool WriteBucketConfig(List<BucketView> wanted, List<string> retired, out string error)
        {
            // Writes the whole plan as one batch to the config bucket, synchronously, bypassing
            // the write queue.
            error = null;

            // All points share one second-precision timestamp, so last() in ReadPlanFromConfig
            // sees them as one save.
            long epoch = ToUnixSeconds(DateTime.UtcNow);
            var builder = new StringBuilder();
            int points = 0;

            for (int i = 0; i < wanted.Count; i++)
            {
                var bucket = wanted[i];
                string role = (bucket.Role ?? string.Empty).ToLowerInvariant();

                // Produces lines such as bucketConfig,bucket=history0
                // role="history",enabled=true,retentionSeconds=604800i,... with the epoch at the
                // end.
                builder.Append(BucketConfigMeasurement).Append(",bucket=").Append(LineProtocol.EscapeTag(bucket.Name)).Append(' ');
                LineProtocol.AppendStringField(builder, "role", role);
                builder.Append(',');
                LineProtocol.AppendBooleanField(builder, "enabled", bucket.Enabled);
                builder.Append(',');
                LineProtocol.AppendIntegerField(builder, "retentionSeconds", bucket.RetentionSeconds);
                builder.Append(',');
                LineProtocol.AppendIntegerField(builder, "shardSeconds", bucket.ShardSeconds);
                // Period and refresh are written only for history buckets.
                if (role == BucketRole.History.ToString().ToLowerInvariant())
                {
                    builder.Append(',');
                    LineProtocol.AppendIntegerField(builder, "periodSeconds", bucket.PeriodSeconds);
                    builder.Append(',');
                    LineProtocol.AppendIntegerField(builder, "refreshSeconds", bucket.RefreshSeconds);
                }
                // Coalescing and heartbeat are written only for the realtime bucket.
                if (role == "realtime")
                {
                    builder.Append(',');
                    LineProtocol.AppendIntegerField(builder, "coalesceMs", bucket.CoalesceMs);
                    builder.Append(',');
                    LineProtocol.AppendIntegerField(builder, "heartbeatSeconds", bucket.HeartbeatSeconds);
                }
                builder.Append(',');
                LineProtocol.AppendStringField(builder, "description", bucket.Description ?? string.Empty);
                builder.Append(' ').Append(epoch.ToString(CultureInfo.InvariantCulture)).Append('\n');

                points++;
            }

            // A retired name's latest reading is disabled in place rather than deleted: the old
            // name simply reads as "not in the plan" from now on.
            for (int i = 0; i < retired.Count; i++)
            {
                // Only enabled=false is written for an old name; its other fields keep their
                // earlier values, and ReadPlanFromConfig skips it as disabled.
                builder.Append(BucketConfigMeasurement).Append(",bucket=").Append(LineProtocol.EscapeTag(retired[i])).Append(' ');
                LineProtocol.AppendBooleanField(builder, "enabled", false);
                builder.Append(' ').Append(epoch.ToString(CultureInfo.InvariantCulture)).Append('\n');

                points++;
            }

            // Unreachable after the empty-plan check in ActionSetPlan, but it keeps the method
            // safe to call on its own.
            if (points == 0)
            {
                error = "nothing to write";
                return false;
            }

            // Sent directly through Call, so back-off and the write queue do not apply to it.
            var uri = string.Format("{0}/api/v2/write?{1}&bucket={2}&precision=s",
                m_BaseUri, OrgParameter(), Uri.EscapeDataString(ConfigBucket));

            string response;
            int status;
            if (!Call("POST", uri, "text/plain; charset=utf-8", null, builder.ToString(), out response, out status))
            {
                error = string.Format("could not write the plan to the {0} bucket ({1}): {2}", ConfigBucket, status, response);
                return false;
            }

            return true;
        }

        private void ActionGetFields(IHttpRequest request)
        {
            // Builds a view of every field, whether on or off, with what it can do, its default
            // and its current setting.
            var plan = m_FieldPlan;
            var measurements = new List<object>();

            foreach (var spec in Measurements)
            {
                var mask = plan.For(spec.Measurement);
                var rows = new List<FieldView>();

                for (int i = 0; i < spec.Fields.Length; i++)
                {
                    var field = spec.Fields[i];

                    // The group is the readable name of the field's data key, and type and
                    // treatment are sent in lower case.
                    rows.Add(new FieldView
                    {
                        Measurement = spec.Measurement,
                        Name = field.Name,
                        Group = DescribeDataKey(field.DataKey),
                        Type = field.Type.ToString().ToLowerInvariant(),
                        Treatment = field.Treatment.ToString().ToLowerInvariant(),

                        // Where a field can be published at all is fixed by the field itself, so
                        // the panel can grey out the checkbox that has no meaning.
                        CanRealtime = field.InRealtime,
                        CanHistory = field.InHistory,

                        DefaultRealtime = field.DefaultRealtime,
                        DefaultHistory = field.DefaultHistory,

                        Realtime = field.InRealtime && (mask == null || mask.Realtime[i]),
                        History = field.InHistory && (mask == null || mask.History[i]),

                        HistoryNames = field.HistoryNameCount
                    });
                }

                // Per-measurement totals under the current mask go with the rows.
                int onRealtime, onHistory, names;
                FieldPlan.Count(spec, mask, out onRealtime, out onHistory, out names);

                measurements.Add(new
                {
                    measurement = spec.Measurement,
                    fields = rows,
                    realtimeCount = onRealtime,
                    historyCount = onHistory,
                    historyNames = names
                });
            }

            SendJson(request, new { source = m_FieldPlanSource, configBucket = ConfigBucket, measurements = measurements });
        }

        private static string DescribeDataKey(string dataKey)
        {
            // Maps each known data key to a readable group name.
            switch (dataKey)
            {
                case ParametersDataKey:
                    return "Supervision parameters";
                case RealTimeDataKey:
                    return "Supervision realtime";
                case HistoryDataKey:
                    return "Supervision history";
                case ProductionDataKey:
                    return "Supervision production";
                case ContactListDataKey:
                    return "Supervision contact list";
                case RemarksDataKey:
                    return "Supervision remarks";
                default:
                    // An unknown key is shown without its leading @ characters; a null or empty
                    // key becomes an empty string.
                    return string.IsNullOrEmpty(dataKey) ? string.Empty : dataKey.TrimStart('@');
            }
        }

        // Rewrites the field plan in the config bucket from what the panel sent, keyed by
        // measurement and field name. A name this version does not recognise is counted and
        // reported rather than quietly dropped.
        private void ActionSetFields(IHttpRequest request, string payload)
        {
            // The field plan arrives in the request body as a JSON list of FieldView, because it
            // is too long for the query string.
            if (string.IsNullOrEmpty(payload))
            {
                SendError(request, 400, "no field plan supplied");
                return;
            }

            List<FieldView> wanted;
            try
            {
                // Only Measurement, Name, Realtime and History from each view are used.
                wanted = JsonConvert.DeserializeObject<List<FieldView>>(payload);
            }
            catch (Exception ex)
            {
                SendError(request, 400, "the field plan is not valid JSON: " + ex.Message);
                return;
            }

            if (wanted == null || wanted.Count == 0)
            {
                SendError(request, 400, "the field plan is empty");
                return;
            }

            // Starts from the defaults, not the current plan: a field the panel did not send
            // gets its default rather than a stale setting.
            var newPlan = DefaultFieldPlan();
            // Counts fields applied, fields not recognised, and the changes against the plan in
            // force.
            int applied = 0;
            int unknown = 0;
            var changed = new List<string>();
            // The current plan is only compared against; it is never modified.
            var current = m_FieldPlan;

            for (int i = 0; i < wanted.Count; i++)
            {
                var view = wanted[i];

                MeasurementSpec spec = null;
                for (int j = 0; j < Measurements.Length; j++)
                {
                    if (string.Equals(Measurements[j].Measurement, view.Measurement, StringComparison.Ordinal))
                    {
                        spec = Measurements[j];
                        break;
                    }
                }

                // Unknown measurements and unknown field names are both counted and skipped.
                var slot = spec != null ? spec.IndexOfField(view.Name) : -1;
                if (slot < 0)
                {
                    unknown++;
                    continue;
                }

                var field = spec.Fields[slot];
                var mask = newPlan.For(spec.Measurement);
                // The setting in force before the edit, used only to list what changed.
                var before = current.For(spec.Measurement);

                // A request to turn on a field that cannot be published there is quietly turned
                // off.
                bool realtime = field.InRealtime && view.Realtime;
                bool history = field.InHistory && view.History;

                // The edit goes into the new plan's own mask.
                mask.Realtime[slot] = realtime;
                mask.History[slot] = history;
                applied++;

                // Only what actually changed is listed.
                if (before != null &&
                    (before.Realtime[slot] != realtime || before.History[slot] != history))
                {
                    // For example: "agent.pauseSeconds: realtime False -> False, history True ->
                    // False".
                    changed.Add(string.Format("{0}.{1}: realtime {2} -> {3}, history {4} -> {5}",
                        spec.Measurement, field.Name, before.Realtime[slot], realtime,
                        before.History[slot], history));
                }

                // The override count is against the built-in defaults, not against the previous
                // plan.
                if (realtime != field.DefaultRealtime || history != field.DefaultHistory)
                    newPlan.Overrides++;
            }

            // A payload that names only unknown fields is rejected, so it cannot reset the whole
            // plan to defaults.
            if (applied == 0)
            {
                SendError(request, 400, "the field plan names no field this version has");
                return;
            }

            string error;
            // The new plan is written to the config bucket before it replaces the one in force, so
            // a failed write changes nothing.
            if (!WriteFieldConfig(newPlan, out error))
            {
                SendError(request, 502, error);
                return;
            }

            Log(string.Format("Field plan rewritten from the admin: {0} field(s), {1} differing from the defaults, {2} changed",
                applied, newPlan.Overrides, changed.Count));
            for (int i = 0; i < changed.Count; i++)
                Log("  " + changed[i]);
            if (unknown > 0)
                Log(string.Format("  {0} field(s) ignored: this version does not have them", unknown));

            // Takes effect at the next realtime pass and the next history batch.
            m_FieldPlan = newPlan;
            m_FieldPlanSource = string.Format(
                "the admin, {0} field{1}, {2} differing from the defaults",
                applied, applied == 1 ? string.Empty : "s", newPlan.Overrides);

            var summary = DescribeFieldPlan(newPlan);
            Log("  " + summary);

            SendJson(request, new
            {
                applied = applied,
                unknown = unknown,
                changed = changed,
                overrides = newPlan.Overrides,
                summary = summary
            });
        }

        private bool WriteFieldConfig(FieldPlan plan, out string error)
        {
            // Writes every field of every measurement, on or off, as one batch, so a reload reads
            // back the full plan.
            error = null;

            long epoch = ToUnixSeconds(DateTime.UtcNow);
            var builder = new StringBuilder();
            int points = 0;

            foreach (var spec in Measurements)
            {
                // A measurement without a mask would have no settings to write and is skipped.
                var mask = plan.For(spec.Measurement);
                if (mask == null)
                    continue;

                for (int i = 0; i < spec.Fields.Length; i++)
                {
                    // Produces lines such as fieldConfig,measurement=agent,field=state
                    // realtime=true,history=true with the epoch at the end.
                    builder.Append(FieldConfigMeasurement)
                        .Append(",measurement=").Append(LineProtocol.EscapeTag(spec.Measurement))
                        .Append(",field=").Append(LineProtocol.EscapeTag(spec.Fields[i].Name))
                        .Append(' ');
                    LineProtocol.AppendBooleanField(builder, "realtime", mask.Realtime[i]);
                    builder.Append(',');
                    LineProtocol.AppendBooleanField(builder, "history", mask.History[i]);
                    builder.Append(' ').Append(epoch.ToString(CultureInfo.InvariantCulture)).Append('\n');

                    points++;
                }
            }

            if (points == 0)
            {
                error = "nothing to write";
                return false;
            }

            // Goes straight to the config bucket through Call, outside the write queue.
            var uri = string.Format("{0}/api/v2/write?{1}&bucket={2}&precision=s",
                m_BaseUri, OrgParameter(), Uri.EscapeDataString(ConfigBucket));

            string response;
            int status;
            if (!Call("POST", uri, "text/plain; charset=utf-8", null, builder.ToString(), out response, out status))
            {
                error = string.Format("could not write the field plan to the {0} bucket ({1}): {2}",
                    ConfigBucket, status, response);
                return false;
            }

            return true;
        }

        private void ActionGetTokens(IHttpRequest request)
        {
            string response;
            int status;
            // Lists the organization's authorizations, answering 502 when the listing fails.
            if (!Call("GET", string.Format("{0}/api/v2/authorizations?{1}", m_BaseUri, OrgParameter()),
                      null, "application/json", null, out response, out status))
            {
                SendError(request, 502, string.Format("could not list the tokens ({0}): {1}", status, response));
                return;
            }

            var tokens = new List<TokenView>();

            try
            {
                var list = (JArray)JObject.Parse(response)["authorizations"];
                if (list != null)
                {
                    foreach (var value in list)
                    {
                        var token = value as JObject;
                        if (token == null)
                            continue;

                        // Only read-only tokens are listed; a token with any write permission is
                        // left out.
                        var permissions = token["permissions"] as JArray;
                        // A token is listed only when none of its permissions is a write.
                        bool hasWrite = false;
                        var buckets = new List<string>();

                        if (permissions != null)
                        {
                            foreach (var permission in permissions)
                            {
                                // A permission's JSON "action" is read through the ActionParameter
                                // constant, which holds the same word.
                                if (string.Equals((string)permission[ActionParameter], "write", StringComparison.Ordinal))
                                    hasWrite = true;

                                var resource = permission["resource"];
                                // Resource names are collected once each, in the order first seen.
                                var name = resource != null ? (string)resource[LabelTagName] : null;
                                if (!string.IsNullOrEmpty(name) && !buckets.Contains(name))
                                    buckets.Add(name);
                            }
                        }

                        // Any write permission hides the token, even if it also has reads.
                        if (hasWrite)
                            continue;

                        // Id, description, status and token value are copied as the server reports
                        // them.
                        tokens.Add(new TokenView
                        {
                            Id = (string)token["id"],
                            Description = (string)token["description"],
                            Status = (string)token["status"],
                            Token = (string)token["token"],
                            Buckets = buckets.ToArray()
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                SendError(request, 502, "could not read the token list: " + ex.Message);
                return;
            }

            SendJson(request, new { tokens = tokens });
        }

        // One read grant per planned bucket that currently exists on the server, by the ID the
        // server reports for it.
        private void ActionCreateToken(IHttpRequest request, string description)
        {
            var settings = PluginSettings;

            // The organization ID is resolved first, because each permission and the request body
            // need it.
            var orgId = OrganizationId();
            if (string.IsNullOrEmpty(orgId))
            {
                SendError(request, 502, "could not resolve the organization ID");
                return;
            }

            Dictionary<string, KeyValuePair<string, long>> existing;
            string error;
            if (!ListServerBuckets(out existing, out error))
            {
                SendError(request, 502, error);
                return;
            }

            var plan = m_Plan;
            var permissions = new StringBuilder();
            var grantedBuckets = new List<string>();

            // Read grants go only to planned buckets that exist on the server; missing ones are
            // left out.
            for (int i = 0; i < plan.All.Length; i++)
            {
                KeyValuePair<string, long> found;
                if (!existing.TryGetValue(plan.All[i].Name, out found))
                    continue;

                if (grantedBuckets.Count > 0)
                    permissions.Append(',');

                // Each grant reads
                // {"action":"read","resource":{"type":"buckets","id":...,"orgID":...}}, and the
                // IDs are JSON-escaped by JsonConvert.
                permissions
                    .Append("{\"action\":\"read\",\"resource\":{\"type\":\"buckets\",\"id\":")
                    .Append(JsonConvert.ToString(found.Key))
                    .Append(",\"orgID\":")
                    .Append(JsonConvert.ToString(orgId))
                    .Append("}}");

                grantedBuckets.Add(plan.All[i].Name);
            }

            if (grantedBuckets.Count == 0)
            {
                SendError(request, 400, "none of the planned buckets exist on the server, so there is nothing to grant read on");
                return;
            }

            // An empty description becomes "read only". The token is created active with the
            // listed permissions.
            var body = string.Format(
                "{{\"orgID\":{0},\"description\":{1},\"status\":\"active\",\"permissions\":[{2}]}}",
                JsonConvert.ToString(orgId),
                JsonConvert.ToString(string.IsNullOrEmpty(description) ? "read only" : description),
                permissions);

            string response;
            int status;
            // The POST goes to the authorizations endpoint without org query parameters, since the
            // organization is in the body.
            if (!Call("POST", string.Format("{0}/api/v2/authorizations", m_BaseUri),
                      "application/json", "application/json", body, out response, out status))
            {
                SendError(request, 502, string.Format("could not create the token ({0}): {1}", status, response));
                return;
            }

            try
            {
                // The new token's id, description, status and value come from the server's answer.
                var created = JObject.Parse(response);
                Log(string.Format("Read-only token created from the admin: \"{0}\", read on {1} bucket(s)",
                    (string)created["description"], grantedBuckets.Count));

                SendJson(request, new
                {
                    id = (string)created["id"],
                    description = (string)created["description"],
                    status = (string)created["status"],
                    token = (string)created["token"],
                    buckets = grantedBuckets.ToArray()
                });
            }
            catch (Exception ex)
            {
                SendError(request, 502, "the token was created but the answer could not be read: " + ex.Message);
            }
        }

        private void ActionDeleteToken(IHttpRequest request, string id)
        {
            // Deletes a token only after fetching it and checking that it has no write permission.
            if (string.IsNullOrEmpty(id))
            {
                SendError(request, 400, "no token id supplied");
                return;
            }

            // Checks the token first, so that a token carrying any write permission is never
            // deleted from here.
            string response;
            // A failed GET is answered with 404, whatever the cause.
            int status;
            if (!Call("GET", string.Format("{0}/api/v2/authorizations/{1}", m_BaseUri, Uri.EscapeDataString(id)),
                      null, "application/json", null, out response, out status))
            {
                SendError(request, 404, string.Format("no such token ({0}): {1}", status, response));
                return;
            }

            try
            {
                var permissions = JObject.Parse(response)["permissions"] as JArray;
                if (permissions != null)
                {
                    foreach (var permission in permissions)
                    {
                        // A single write permission blocks deletion with 403.
                        if (string.Equals((string)permission[ActionParameter], "write", StringComparison.Ordinal))
                        {
                            SendError(request, 403, "this token carries write permissions, so it is not a read-only token and this screen will not delete it");
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SendError(request, 502, "could not read the token before deleting it: " + ex.Message);
                return;
            }

            // DELETE sends no body and no accept header.
            if (!Call("DELETE", string.Format("{0}/api/v2/authorizations/{1}", m_BaseUri, Uri.EscapeDataString(id)),
                      null, null, null, out response, out status))
            {
                SendError(request, 502, string.Format("could not delete the token ({0}): {1}", status, response));
                return;
            }

            Log(string.Format("Read-only token deleted from the admin: {0}", id));
            SendJson(request, new { deleted = id });
        }

        private static void SendJson(IHttpRequest request, object payload)
        {
            // The date and expires headers carry the same RFC 1123 stamp, and together with
            // no-cache they keep the reply from being cached.
            string now = DateTime.Now.ToString("r");
            request.Response.Headers.Add("date", now);
            request.Response.Headers.Add("cache-control", "no-cache");
            request.Response.Headers.Add("expires", now);
            request.Response.Headers.Add("Content-Type", "application/json");
            request.Response.SendBuffer(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payload)));
        }

        private void SendError(IHttpRequest request, int status, string message)
        {
            // The status number goes into the logged message and the JSON error text.
            ReportError(string.Format("Admin action failed ({0}): {1}", status, message));
            request.Response.Headers.Add("Content-Type", "application/json");
            request.Response.SendBuffer(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { error = message })));
        }

        private bool ProcessAction(IHttpRequest request)
        {
            // Requests without an action parameter are not admin actions and fall through to the
            // status page.
            var action = QueryValue(request, ActionParameter);
            if (string.IsNullOrEmpty(action))
                return false;

            // Every action needs the server, so an unconfigured plugin answers all of them with a
            // 503 message.
            if (!IsConfigured())
            {
                SendError(request, 503, "ServiceUri, Token and Organization must all be set before the buckets or the tokens can be administered.");
                return true;
            }

            try
            {
                // Action names are matched without regard to case, so GetPlan and getplan are the
                // same action.
                switch (action.ToLowerInvariant())
                {
                    case "getplan":
                        ActionGetPlan(request);
                        return true;

                    case "setplan":
                        ActionSetPlan(request, QueryValue(request, "plan"));
                        return true;

                    case "getfields":
                        ActionGetFields(request);
                        return true;

                    // A long list of per-field flags, so it travels as a body rather than
                    // squeezed into the query string every other action uses.
                    case "setfields":
                        ActionSetFields(request, RequestBody(request));
                        return true;

                    case "gettokens":
                        ActionGetTokens(request);
                        return true;

                    case "createtoken":
                        ActionCreateToken(request, QueryValue(request, "description"));
                        return true;

                    case "deletetoken":
                        ActionDeleteToken(request, QueryValue(request, "id"));
                        return true;

                    default:
                        SendError(request, 400, "unknown action: " + action);
                        return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception an action lets through is answered as a 500 error and logged.
                SendError(request, 500, ex.Message);
                return true;
            }
        }

        // Waits for the whole body before reading it.
        private static string RequestBody(IHttpRequest request)
        {
            // Returns null when there is no request, when the body is not complete within 5 s,
            // when it is empty, or when reading fails.
            if (request == null)
                return null;

            try
            {
                // The body can arrive after the headers, so the full request is waited for before
                // RawData is read.
                if (!request.WaitForCompletion(WriteTimeoutMs))
                    return null;

                var data = request.RawData;
                return data == null || data.Length == 0 ? null : Encoding.UTF8.GetString(data);
            }
            catch
            {
                return null;
            }
        }

        private static string QueryValue(IHttpRequest request, string name)
        {
            // Returns the first value whose name matches without regard to case, or null when
            // there is none.
            var query = request != null && request.Url != null ? request.Url.Query : null;
            if (string.IsNullOrEmpty(query))
                return null;

            // Splits the raw query, so a value containing a literal & would be cut at it.
            var pairs = query.TrimStart('?').Split('&');
            for (int i = 0; i < pairs.Length; i++)
            {
                int separator = pairs[i].IndexOf('=');
                if (separator < 0)
                    continue;

                // A plus sign means a space here, so "description=read+only" gives "read only".
                if (string.Equals(pairs[i].Substring(0, separator), name, StringComparison.OrdinalIgnoreCase))
                    return Uri.UnescapeDataString(pairs[i].Substring(separator + 1).Replace("+", "%20"));
            }

            return null;
        }

        private bool IsConfigured()
        {
            // All three settings are needed: the base URI, the token and the organization.
            var settings = PluginSettings;
            return settings != null &&
                   !string.IsNullOrEmpty(m_BaseUri) &&
                   !string.IsNullOrEmpty(settings.Token) &&
                   !string.IsNullOrEmpty(settings.Organization);
        }

        private static string NormalizeBaseUri(string serviceUri)
        {
            if (string.IsNullOrEmpty(serviceUri))
                return null;

            // Trailing slashes are removed so that "/api/v2/..." can be appended without doubling
            // the slash.
            return serviceUri.TrimEnd('/');
        }

        private static bool IsRequested(IHttpRequest request, string name)
        {
            // A bare name or any value other than 0 or false counts as requested, so "?reload" and
            // "?reload=1" both reload and "?reload=0" does not.
            var query = request != null && request.Url != null ? request.Url.Query : null;
            if (string.IsNullOrEmpty(query))
                return false;

            var pairs = query.TrimStart('?').Split('&');
            for (int i = 0; i < pairs.Length; i++)
            {
                var separator = pairs[i].IndexOf('=');
                var key = separator < 0 ? pairs[i] : pairs[i].Substring(0, separator);

                if (!string.Equals(key, name, StringComparison.OrdinalIgnoreCase))
                    continue;

                var value = separator < 0 ? null : pairs[i].Substring(separator + 1);
                return string.IsNullOrEmpty(value) || (value != "0" && !string.Equals(value, "false", StringComparison.OrdinalIgnoreCase));
            }

            return false;
        }

        // Writes synchronously on the calling thread and reports whether the server accepted it.
        private bool WriteNow(BucketSpec bucket, string body, int lineCount)
        {
            // Wraps a body in a batch and runs ProcessWriteBatch on the calling thread, which is
            // how the realtime writer bypasses the queue.
            bool accepted = false;
            var batch = new InfluxWriteBatch
            {
                CreatedUtc = DateTime.UtcNow,
                Bucket = bucket.Name,
                Role = bucket.Role,
                Body = body,
                LineCount = lineCount,
                OnAccepted = delegate { accepted = true; }
            };

            // The acceptance delegate sets the captured flag. It runs only on a write the server
            // took, so back-off, age drops and failures all return false.
            ProcessWriteBatch(batch);
            return accepted;
        }

        private static long ToUnixMilliseconds(DateTime utc)
        {
            // Truncates toward zero, so a sub-millisecond remainder is dropped.
            return (long)(utc - UnixEpoch).TotalMilliseconds;
        }

        private static long ToUnixSeconds(DateTime utc)
        {
            // Truncates toward zero, so 1005.9 s after the epoch gives 1005.
            return (long)(utc - UnixEpoch).TotalSeconds;
        }

        private void SetWriteStatus(string bucket, string status)
        {
            // One entry per bucket name, replaced on each attempt.
            lock (m_StatusSync)
                m_LastWriteStatus[bucket] = status;
        }

        private void ReportError(string message)
        {
            bool log;

            // The message is always recorded; only the first error after a quiet minute is logged,
            // so later errors within that minute are not.
            lock (m_StatusSync)
            {
                m_LastError = string.Format("{0:u} {1}", DateTime.UtcNow, message);
                log = (DateTime.UtcNow - m_LastErrorLogUtc).TotalMilliseconds >= ErrorLogThrottleMs;
                if (log)
                    m_LastErrorLogUtc = DateTime.UtcNow;
            }

            if (log)
                Log(message);
        }

        public override void ProcessRequest(IHttpRequest request)
        {
            var sb = new StringBuilder();
            var settings = PluginSettings;

            // An admin action answers the request on its own and the status page is not built.
            if (ProcessAction(request))
                return;

            // Only on explicit request, so polling the status page does not turn into a
            // read API call every time.
            if (IsRequested(request, "reload"))
            {
                // Reloading here runs the full ReloadPlan, including its server calls, before the
                // page is built.
                sb.AppendLine("[reload]");
                sb.AppendLine(ReloadPlan("status page"));
                sb.AppendLine();
            }

            sb.AppendLine("[settings]");
            if (settings == null)
            {
                sb.AppendLine("(none)");
            }
            else
            {
                sb.AppendFormat("ServiceUri={0}", settings.ServiceUri).AppendLine();
                sb.AppendFormat("Organization={0}", settings.Organization).AppendLine();
                // Only whether a token is set is shown, never its value.
                sb.AppendFormat("Token={0}", string.IsNullOrEmpty(settings.Token) ? "(not set)" : "(set)").AppendLine();
            }
            sb.AppendFormat("Configured={0}", IsConfigured()).AppendLine();

            var plan = m_Plan;
            sb.AppendLine();
            sb.AppendLine("[bucket plan]");
            sb.AppendFormat("Source={0}", m_PlanSource).AppendLine();
            // Lists every planned bucket, including history buckets dropped by validation.
            for (int i = 0; i < plan.All.Length; i++)
                sb.AppendFormat("  {0}", plan.All[i]).AppendLine();
            lock (m_StatusSync)
                sb.AppendFormat("LastRead={0}", m_LastPlanReport ?? "(never)").AppendLine();
            sb.AppendLine("Append ?reload=1 to this URL to re-read it from the config bucket.");

            sb.AppendLine();
            sb.AppendLine("[field plan]");
            sb.AppendFormat("Source={0}", m_FieldPlanSource).AppendLine();
            sb.AppendLine("  " + DescribeFieldPlan(m_FieldPlan));

            sb.AppendLine();
            sb.AppendLine("[measurements]");
            // Listed in the fixed order of Measurements rather than that of m_States, so the
            // page does not reshuffle on every poll.
            foreach (var spec in Measurements)
            {
                // Each measurement shows its known entities, field slots and freshness, then per
                // history bucket the lines of its last batch, its open accumulators and its closed
                // periods waiting to be written.
                var state = m_States[spec.Measurement];

                sb.AppendFormat("{0}: {1} known, {2} fields, {3}",
                    spec.Measurement, state.Values.Count, spec.SlotCount, DescribeFreshness(state)).AppendLine();

                for (int i = 0; i < state.History.Length && i < plan.History.Length; i++)
                {
                    // Loops up to the shorter of the state and plan arrays, in case a reload is
                    // under way.
                    sb.AppendFormat("    {0}: {1} dirty on the last write, {2} accumulators, {3} periods waiting",
                        plan.History[i].Name, state.History[i].LastLines,
                        state.History[i].Accumulators.Count,
                        state.History[i].Completed.Count).AppendLine();
                }
            }

            sb.AppendLine();
            sb.AppendLine("[state]");
            sb.AppendFormat("PendingQueueConfig={0}", m_QueueConfig.PendingCount).AppendLine();
            sb.AppendFormat("PendingAgentConfig={0}", m_AgentConfig.PendingCount).AppendLine();
            sb.AppendFormat("PendingEnumConfig={0}", m_EnumConfig.PendingCount).AppendLine();
            sb.AppendFormat("PendingInboundConfig={0}", m_InboundConfig.PendingCount).AppendLine();
            sb.AppendFormat("PendingOutboundConfig={0}", m_OutboundConfig.PendingCount).AppendLine();
            sb.AppendFormat("PendingCampaignConfig={0}", m_CampaignConfig.PendingCount).AppendLine();
            sb.AppendFormat("PendingBatches={0}", m_WriteThread != null ? m_WriteThread.Count : 0).AppendLine();
            sb.AppendFormat("DroppedBatches={0}", Interlocked.Read(ref m_DroppedBatches)).AppendLine();
            sb.AppendFormat("SkippedSampleTicks={0}", Interlocked.Read(ref m_SkippedTicks)).AppendLine();
            sb.AppendFormat("ConsecutiveFailures={0}", m_ConsecutiveFailures).AppendLine();
            sb.AppendFormat("BackoffUntil={0}", m_NextAttemptUtc == DateTime.MinValue ? "(none)" : m_NextAttemptUtc.ToString("u")).AppendLine();

            sb.AppendLine();
            sb.AppendLine("[realtime writer]");
            // Counts entities currently waiting for the realtime writer.
            int dirty = 0;
            foreach (var spec in Measurements)
            {
                foreach (var pair in m_States[spec.Measurement].Values)
                {
                    if (pair.Value.Dirty != 0)
                        dirty++;
                }
            }

            sb.AppendFormat("CoalesceMs={0}", plan.Realtime != null ? plan.Realtime.CoalesceMs : 0).AppendLine();
            sb.AppendFormat("HeartbeatSeconds={0}", plan.Realtime != null ? plan.Realtime.HeartbeatSeconds : 0).AppendLine();
            sb.AppendFormat("Writes={0}", Interlocked.Read(ref m_RealtimeWrites)).AppendLine();
            sb.AppendFormat("DirtyNow={0}", dirty).AppendLine();
            lock (m_StatusSync)
                sb.AppendFormat("LastWrite={0} entities touched, {1} lines written, {2} bytes",
                    m_LastRealtimeEntities, m_LastRealtimeLines, m_LastRealtimeBytes).AppendLine();

            sb.AppendLine();
            sb.AppendLine("[last writes]");
            // Per-bucket write status and the last error are read under one lock, so they match
            // each other.
            lock (m_StatusSync)
            {
                foreach (var pair in m_LastWriteStatus)
                    sb.AppendFormat("{0}: {1}", pair.Key, pair.Value).AppendLine();

                sb.AppendLine();
                sb.AppendLine("[last error]");
                sb.AppendLine(m_LastError ?? "(none)");
            }

            request.Response.SendText(sb.ToString());
        }

        /// <summary>
        /// The admin panel's view of one bucket, used both in getplan answers and in setplan
        /// payloads.
        /// </summary>
        private class BucketView
        {
            /// <summary>
            /// The server's bucket ID. ActionSetPlan requires it and finds renames through it.
            /// </summary>
            public string Id;
            public string Name;
            public string Role;
            public bool Enabled;
            public string Description;
            public long RetentionSeconds;
            public long ShardSeconds;
            public int PeriodSeconds;
            public int RefreshSeconds;
            public int CoalesceMs;
            public int HeartbeatSeconds;
            /// <summary>
            /// -1 when the bucket does not exist on the server.
            /// </summary>
            public long ServerRetentionSeconds;
            public bool ExistsOnServer;
            /// <summary>
            /// Set only for a history bucket that validation dropped from the plan.
            /// </summary>
            public string Problem;
        }

        /// <summary>
        /// A token as listed or created through the admin, with the buckets its permissions name.
        /// </summary>
        private class TokenView
        {
            public string Id;
            public string Description;
            public string Status;
            public string Token;
            public string[] Buckets;
        }

        /// <summary>
        /// One field's row in the admin panel. Realtime and History are the only members read back
        /// by ActionSetFields.
        /// </summary>
        private class FieldView
        {
            public string Measurement;
            public string Name;
            public string Group;
            public string Type;
            public string Treatment;
            public bool CanRealtime;
            public bool CanHistory;
            public bool DefaultRealtime;
            public bool DefaultHistory;
            public bool Realtime;
            public bool History;
            /// <summary>
            /// How many history field names this field produces, taken from
            /// FieldSpec.HistoryNameCount.
            /// </summary>
            public int HistoryNames;
        }
    }
}
