using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.Data
{
    /// <summary>
    /// The names and constants the event server's classes (EventsDispatcher, EventProcessing,
    /// ElmeVexConfig) read: dispatcher data keys and trigger values as the clients (049) and the
    /// controllers (033, 044) set them, AppDomain data slots as the application server fills them,
    /// and the events database types as the reporting engine (056) names them.
    /// </summary>
    internal static class Globals
    {
        public const string cnSQLODBC = "ODBC";
        public const string cnSQLOLEDB = "OLEDB";
        public const string cnSQLSQL = "SQL";
        public const string cnSQLORACLE = "ORACLE";

        public const string cnDBEventsODBC = "ZalriRex.Data.OdbcDatalink, CRDatalink";
        public const string cnDBEventsOLEDB = "ZalriRex.Data.OleDBDatalink, CRDatalink";
        public const string cnDBEventsMSSQL = "ZalriRex.Data.SQLDatalink, CRDatalink";
        public const string cnDBEventsORACLE = "ZalriRex.Data.OracleDatalink, CRDatalink";

        public const string gMonitoringAppDomainName = "Monitoring";

        public static class gMonitoring
        {
            public const MonitoringLevel All = MonitoringLevel.All;
        }

        public static class Values
        {
            /// <summary>The attribute of an &lt;add key="..." value="..."/&gt; setting.</summary>
            public const string cnValue = "value";
        }

        public static class Properties
        {
            public const string cnUnavailable = "Unavailable";
            /// <summary>The state machines' own default (ConfigParameters.IvrInfoPositive).</summary>
            public const string cnIvrInfoPositiveDefaultValue = "Aftersamtale;Ja";
        }
    }

    internal static class WellKnown
    {
        public static class Trace
        {
            public const string Event = "EventServer";
            public const string EventError = "EventServer.Error";
        }

        public static class ApplicationServerMonitoring
        {
            public const string EventlogActiveMonitoring = "ZalriRex.Tools.Diagnostics.TraceMonitoring, ZenbeTix";
        }

        /// <summary>The contact item's data keys.</summary>
        public static class ContactMetadataKey
        {
            public const string SourceTargetList = "@@ContactListId";
            public const string SourceUuiList = "@@UUI";
            public const string SourceCustomerList = "@@CustomerId";
            public const string ContactDirection = "@@Direction";
            public const string ActivityObjectId = "@@ActivityId";
        }
    }

    internal static class WellKnownValueNames
    {
        /// <summary>The AppDomain slot of the application server's monitoring.</summary>
        public const string ProcessMonitoring = "Monitoring";
        /// <summary>The agent item's data key of its client roles.</summary>
        public const string Roles = "@@ClientRoles";
        /// <summary>The "@@Direction" values of the controllers.</summary>
        public const string DirectionTypeInbound = "I";
        public const string DirectionTypeOutbound = "O";

        public static class ProjectTriggers
        {
            public const string SystemActionTimeBased = "@@SystemActionTimeBased";
            public const string SystemActionNoTime = "@@SystemActionNoTime";
        }
    }

    /// <summary>The agent item's data keys.</summary>
    internal static class Keys
    {
        public const string Extension = "@@Extension";
        public const string IPAddress = "@@SourceIP";
        public const string ViewableTeamsString = "@@Teams";
    }

    /// <summary>The values of the agent's "@@SessionState" trigger.</summary>
    internal static class SessionEventThr
    {
        public const string Open = "Connected";
        public const string Close = "Disconnected";
    }

    /// <summary>The message list of the event server, cast to MessageList.MessageListType.</summary>
    internal enum MessageListType
    {
        EVENT = MessageList.MessageListType.EventServer,
    }
}

namespace ZalriRex.Dispatcher.Services
{
    /// <summary>The source ids of the client requests the event server takes.</summary>
    internal static class DispatcherControlFacility
    {
        public static class ClientRequest
        {
            public const string ContactExtraData = "@@ContactExtraData";
        }
    }
}

namespace A
{
    /// <summary>
    /// The lookup of the event server's hidden strings (A.JH.A(n)). The strings are encrypted in a
    /// table that is not in the tree; they are not decoded: the lookup hands back the id it was given.
    /// </summary>
    internal static class JH
    {
        internal static string A(int id)
        {
            return id.ToString();
        }
    }
}
