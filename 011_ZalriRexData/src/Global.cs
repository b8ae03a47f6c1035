/*
 * Converts a dialing mode, given as text or as a number, into an OutboundMode, and holds two data
 * types the rest of the program fills. TopicDataType is a plain container for one topic's values,
 * with three constructors that set different subsets of its fields. MessageList builds a
 * SortedList of numbered log texts: its constructor sets the three level prefixes, loads the
 * common messages, then adds the set for the chosen list type. Message then looks a text up by its
 * number and appends that number in brackets.
 */
using System;

namespace ZalriRex.Data
{
    public static class ConvertList
    {
        /// <summary>
        /// Matches the name regardless of letter case by upper-casing it first: "Predictive"
        /// becomes "PREDICTIVE" and yields OutboundMode.Predictive.
        /// </summary>
        public static OutboundMode DialingModeToOutboundMode(string value)
        {
            // value must not be null, as ToUpper is called on it directly; nothing is trimmed, so
            // "Power " with a trailing space falls to the default.
            switch (value.ToUpper())
            {
                case "CALLBACKSONLY":
                    return OutboundMode.CallbacksOnly;
                case "PREVIEW":
                    return OutboundMode.Preview;
                case "PROGRESSIVE":
                    return OutboundMode.Progressive;
                case "POWER":
                    return OutboundMode.Power;
                case "PREDICTIVE":
                    return OutboundMode.Predictive;
                case "FIXED":
                    return OutboundMode.Fixed;
                case "RESTRICTEDPOWER":
                    return OutboundMode.RestrictedPower;
                case "SEARCH":
                    return OutboundMode.Search;
                case "WORKFLOW":
                    return OutboundMode.Workflow;
                // Any unlisted name maps to Undefined rather than raising an error.
                default:
                    return OutboundMode.Undefined;
            }
        }

        /// <summary>
        /// The numeric form of the same mapping: 1 to 9 follow the order of the names above, from
        /// CallbacksOnly to Workflow, so 5 yields Predictive.
        /// </summary>
        public static OutboundMode DialingModeToOutboundMode(int value)
        {
            switch (value)
            {
                case 1:
                    return OutboundMode.CallbacksOnly;
                case 2:
                    return OutboundMode.Preview;
                case 3:
                    return OutboundMode.Progressive;
                case 4:
                    return OutboundMode.Power;
                case 5:
                    return OutboundMode.Predictive;
                case 6:
                    return OutboundMode.Fixed;
                case 7:
                    return OutboundMode.RestrictedPower;
                case 8:
                    return OutboundMode.Search;
                case 9:
                    return OutboundMode.Workflow;
                // Zero, negative numbers and anything above 9 map to Undefined.
                default:
                    return OutboundMode.Undefined;
            }
        }
    }

    /// <summary>
    /// Holds one topic's recorded values (a yes/no answer, a quantity, a money amount with its
    /// symbol, a comment and a language id) plus three markers that no constructor sets.
    /// </summary>
    public class TopicDataType
    {
        private string m_Topic;
        private string m_TopicId;
        private bool m_ValueLogic;
        private double m_ValueQuantity;
        private decimal m_MoneyValue;
        private string m_SymbolMoney;
        private string m_ValueComment;
        private string m_LanguageId;
        /// <summary>
        /// Positive, Argued and IsContactQualification change only through their properties, so a
        /// new instance starts with 0, false and false.
        /// </summary>
        private int m_Positive;
        private bool m_Argued;
        private bool m_IsContactQualification;
        public TopicDataType()
        {
        }

        /// <summary>
        /// Sets only topic, logic, quantity, money value and comment; TopicId, MoneySymbol and
        /// LanguageId stay null.
        /// </summary>
        public TopicDataType(string topic, bool logic, double quantity, decimal moneyValue, string commment)
        {
            m_Topic = topic;
            m_ValueComment = commment;
            m_ValueLogic = logic;
            m_MoneyValue = moneyValue;
            m_ValueQuantity = quantity;
        }
        /// <summary>
        /// Sets every field except m_Positive, m_Argued and m_IsContactQualification, which keep
        /// their defaults.
        /// </summary>
        public TopicDataType(string topic, string topicId, bool logic, double quantity, decimal moneyValue, string moneySymbol, string commment, string languageId)
        {
            m_Topic = topic;
            m_TopicId = topicId;
            m_ValueComment = commment;
            m_ValueLogic = logic;
            m_MoneyValue = moneyValue;
            m_SymbolMoney = moneySymbol;
            m_ValueQuantity = quantity;
            m_LanguageId = languageId;
        }
        #region PublicProperties

        public string Topic
        {
            get { return m_Topic; }
            set { m_Topic = value; }
        }

        public string TopicId
        {
            get { return m_TopicId; }
            set { m_TopicId = value; }
        }

        public bool Logic
        {
            get { return m_ValueLogic; }
            set { m_ValueLogic = value; }
        }

        public double Quantity
        {
            get { return m_ValueQuantity; }
            set { m_ValueQuantity = value; }
        }

        public decimal MoneyValue
        {
            get { return m_MoneyValue; }
            set { m_MoneyValue = value; }
        }

        public string MoneySymbol
        {
            get { return m_SymbolMoney; }
            set { m_SymbolMoney = value; }
        }

        public string Comment
        {
            get { return m_ValueComment; }
            set { m_ValueComment = value; }
        }

        public string LanguageId
        {
            get { return m_LanguageId; }
            set { m_LanguageId = value; }
        }

        public int Positive
        {
            get { return m_Positive; }
            set { m_Positive = value; }
        }

        public bool Argued
        {
            get { return m_Argued; }
            set { m_Argued = value; }
        }

        public bool IsContactQualification
        {
            get { return m_IsContactQualification; }
            set { m_IsContactQualification = value; }
        }
        #endregion

        /// <summary>
        /// Shows the topic and four values only: B is Logic, Q Quantity, M MoneyValue and C
        /// Comment; id, symbol, language and the three markers are left out.
        /// </summary>
        public override string ToString()
        {
            // Topic "Price" with true, 2, 1.5m and "ok" gives "Topic Price value B[True] Q[2]
            // M[1.5] C[ok]"; numbers follow the current culture's separator, and a null topic or
            // comment prints as empty.
            return string.Format("Topic {0} value B[{1}] Q[{2}] M[{3}] C[{4}]", m_Topic, m_ValueLogic.ToString(), m_ValueQuantity.ToString(), m_MoneyValue.ToString(), m_ValueComment);
        }
    }


    /// <summary>
    /// Keeps log texts, each already carrying its level prefix, keyed by number: 10000 and 11000
    /// are common, the 20000s belong to the state machine, the 30000s to the event server and 40000
    /// to the datalink.
    /// </summary>
    public class MessageList
    {
        /// <summary>
        /// Picks the extra set the typed constructor loads; the aliases share values, so AGENTEVENT
        /// loads the state machine set and Ed or AppServerCore the event server set.
        /// </summary>
        public enum MessageListType
        {
            StateMachine,
            EventServer,
            Datalink,

            // The spellings the state machines (038), the event import (009) and the event server (010) use.
            AGENTEVENT = StateMachine,
            Ed = EventServer,
            AppServerCore = EventServer,
        }

        /// <summary>
        /// Each Load method fills this with Add, which throws ArgumentException on a repeated key,
        /// so numbers must stay unique across the common set and the chosen set.
        /// </summary>
        System.Collections.Generic.SortedList<int, string> m_Mesesage;
        /// <summary>
        /// Prefixes are joined to each text as it is added, so all three must be set before any
        /// Load method runs.
        /// </summary>
        string m_PrefixWarning;
        string m_PrefixInfo;
        string m_PrefixError;
        public MessageList()
        {
            m_PrefixError = "ERR: ";
            m_PrefixInfo = "INFO: ";
            m_PrefixWarning = "WRN: ";
            // Runs after the prefixes are set: joining a null prefix adds nothing, so called
            // earlier the common texts would lose their level marks.
            LoadCommon();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the list exists and holds the common
        /// messages before the chosen set is added; otherwise Add would meet a null list.
        /// </summary>
        public MessageList(MessageListType ListType)
            : this()
        {
            switch (ListType)
            {
                case MessageListType.StateMachine:
                    LoadStateMachine();
                    break;
                case MessageListType.EventServer:
                    LoadEventServer();
                    break;
                case MessageListType.Datalink:
                    LoadDatalink();
                    break;
                // A value outside the three, such as a cast integer 7, loads only the common
                // messages.
                default:
                    break;
            }
        }

        /// <summary>
        /// The SortedList indexer throws KeyNotFoundException for an unloaded number, such as 20400
        /// on a list built for the event server.
        /// </summary>
        public string Message(int index)
        {
            // Placeholders inside a text are not filled here: Message(11000) returns "WRN: ──►
            // Unknown Event: {0} (11000)".
            return string.Format("{0} ({1})", m_Mesesage[index], index.ToString());
        }

        void LoadCommon()
        {
            // Creates a new list, so LoadCommon must run before the other Load methods; calling it
            // again would discard a set already added.
            m_Mesesage = new System.Collections.Generic.SortedList<int, string>();
            int i = 10000;
            m_Mesesage.Add(i, m_PrefixInfo + "───────────── Process Event: {0}, id={1} ─────────────");
            i = 11000;
            m_Mesesage.Add(i, m_PrefixWarning + "──► Unknown Event: {0}");
        }

        /// <summary>
        /// Blocks start at a base held in i and grow by offset; the handlers' and admin listeners'
        /// messages then use literal keys from 21020 to 24709 that fall between the blocks without
        /// repeating any.
        /// </summary>
        void LoadStateMachine()
        {
            int i = 20400;
            m_Mesesage.Add(i, m_PrefixInfo + "Unknown campaign");
            i = 20600;
            m_Mesesage.Add(i, m_PrefixInfo + "Unknown queue");

            i = 20800;
            m_Mesesage.Add(i, m_PrefixInfo + "State machine is running mode {0}");

            i = 21000;
            m_Mesesage.Add(i, m_PrefixWarning + "This contact isn't in the collections");
            // Offsets give consecutive numbers: 21000 + 5 is 21005, the text about a contact type
            // that doesn't exist.
            m_Mesesage.Add(i + 1, m_PrefixWarning + "This contact is already in the list");
            m_Mesesage.Add(i + 2, m_PrefixWarning + "Unknown contact type. No action is taken");
            m_Mesesage.Add(i + 3, m_PrefixWarning + "Unknown contact direction. No action is taken");
            m_Mesesage.Add(i + 4, m_PrefixWarning + "Contact direction doesn't exist. No action is taken");
            m_Mesesage.Add(i + 5, m_PrefixWarning + "Contact type doesn’t exist. No action is taken");
            m_Mesesage.Add(i + 6, m_PrefixWarning + "This basic contact state doesn't apply here.(BCS:{0}, CID:{1})");
            m_Mesesage.Add(i + 7, m_PrefixWarning + "This contact is already in the history list. (CID:{0})");

            i = 21200;
            m_Mesesage.Add(i, m_PrefixWarning + "This agent isn't in the collections");

            i = 21400;
            m_Mesesage.Add(i, m_PrefixWarning + "This campaign isn't in the collections. No actions is taken");
            m_Mesesage.Add(i + 1, m_PrefixWarning + "This campaign is not in the list. But was create");
            i = 21600;
            m_Mesesage.Add(i, m_PrefixWarning + "This queue isn't in the collections. No actions is taken");
            m_Mesesage.Add(i + 1, m_PrefixWarning + "This queue is not in the list. But was create");

            i = 22400;
            m_Mesesage.Add(i, m_PrefixError + "Can't create this campaign.");

            i = 22600;
            m_Mesesage.Add(i, m_PrefixError + "Can't create this queue.");

            // The messages the state machines' handlers log (038), with their arguments.
            m_Mesesage.Add(21020, m_PrefixInfo + "AgentProcessing: agent {0} on contact {1}, current action {2}, role {3}");
            m_Mesesage.Add(21034, m_PrefixInfo + "AgentTeamChange: agent {0} in state {1}");
            m_Mesesage.Add(21210, m_PrefixError + "Consult duration could not be calculated");
            m_Mesesage.Add(21250, m_PrefixWarning + "Agent and contact do not match (first id {0}, second id {1})");
            m_Mesesage.Add(21251, m_PrefixWarning + "Contact {0}: agent {1} is neither selected nor dialing");
            m_Mesesage.Add(21263, m_PrefixWarning + "Contact {0}: agent {1} is in critical error");
            m_Mesesage.Add(21265, m_PrefixWarning + "Contact {0}: agent {1} is processing in an unexpected action");
            m_Mesesage.Add(21270, m_PrefixInfo + "Agent {0} processes contact {1} again: ready and terminated");
            m_Mesesage.Add(21280, m_PrefixInfo + "Agent {0} is back on contact {1}");
            m_Mesesage.Add(21408, m_PrefixInfo + "AgentProcessing: contact {0}, agent {1}, agents on the contact {2}");
            m_Mesesage.Add(21776, m_PrefixInfo + "ChatMessage from {0} to {1} on contact {2}");
            m_Mesesage.Add(21926, m_PrefixInfo + "Internal chat message from {0} to {1} on contact {2} is not counted");
            m_Mesesage.Add(22072, m_PrefixInfo + "ContactDisconnected: contact {0}, agents on the contact {1}");
            m_Mesesage.Add(22202, m_PrefixInfo + "ContactDisconnected: no agent left, the contact moves to history");
            m_Mesesage.Add(22313, m_PrefixInfo + "ContactHeld: contact {0}, reason {1}");
            m_Mesesage.Add(22426, m_PrefixInfo + "ContactPreview: contact {0}, agent {1}");
            m_Mesesage.Add(22594, m_PrefixWarning + "VoiceDisconnected without agent ({0}) on contact {1} is ignored");
            m_Mesesage.Add(22730, m_PrefixWarning + "VoiceDisconnected: agent {0} already left contact {1}");
            m_Mesesage.Add(22886, m_PrefixWarning + "VoiceDisconnected: agent {0} is not on contact {1}");
            m_Mesesage.Add(23030, m_PrefixInfo + "VoiceDisconnected: contact {0}, agents on the contact {1}, disconnected {2}");
            m_Mesesage.Add(23230, m_PrefixInfo + "VoiceDisconnected: no agent left, the contact moves to history");
            m_Mesesage.Add(23337, m_PrefixInfo + "ContactTerminated: agent {0}, contact {1}");
            m_Mesesage.Add(23462, m_PrefixInfo + "ContactTerminated: agent {0} in action {1} on contact {2}");
            m_Mesesage.Add(23606, m_PrefixWarning + "ContactTerminated: agent {0} is not on contact {1}");
            m_Mesesage.Add(23838, m_PrefixInfo + "ContactTerminated: contact {0} in state {1} (agent found: {2})");
            m_Mesesage.Add(24004, m_PrefixInfo + "ContactTerminated: contact {0} stays, agents on the contact {1}");
            m_Mesesage.Add(24152, m_PrefixInfo + "ContactTerminated: contact {0} moves to history");
            m_Mesesage.Add(24320, m_PrefixInfo + "Dequeue: contact {0} from queue {1}");
            m_Mesesage.Add(24423, m_PrefixWarning + "Enqueue: contact {0} is disconnected, not queued");

            // The supervisor's admin listeners (038 Err and Inf).
            m_Mesesage.Add(24600, m_PrefixError + "The supervisor can't follow the admin changes, because the admin access failed");
            m_Mesesage.Add(24700, m_PrefixInfo + "State machine set for type {0}");
            m_Mesesage.Add(24701, m_PrefixInfo + "Add queue {0}");
            m_Mesesage.Add(24702, m_PrefixInfo + "Update queue {0}");
            m_Mesesage.Add(24703, m_PrefixInfo + "Delete queue {0}");
            m_Mesesage.Add(24704, m_PrefixInfo + "Add inbound activity {0}");
            m_Mesesage.Add(24705, m_PrefixInfo + "Update inbound activity {0}");
            m_Mesesage.Add(24706, m_PrefixInfo + "Delete inbound activity {0}");
            m_Mesesage.Add(24707, m_PrefixInfo + "Add outbound activity {0}");
            m_Mesesage.Add(24708, m_PrefixInfo + "Update outbound activity {0}");
            m_Mesesage.Add(24709, m_PrefixInfo + "Delete outbound activity {0}");
        }

        /// <summary>
        /// Three blocks: 30000 to 30012 for reading the configuration, 30100 and 30101 for creating
        /// the datalink and event ids, 32000 to 32002 for database problems.
        /// </summary>
        void LoadEventServer()
        {
            int i = 30000;
            m_Mesesage.Add(i, m_PrefixInfo + "Loading EventServer DB config...");
            m_Mesesage.Add(i + 1, m_PrefixInfo + "Read EventDatabaseType: {0}");
            m_Mesesage.Add(i + 2, m_PrefixInfo + "Set default EventDatabaseType: {0}");
            m_Mesesage.Add(i + 3, m_PrefixInfo + "Read EventDatabaseConnectionString: {0}");
            m_Mesesage.Add(i + 4, m_PrefixInfo + "EventDatabaseConnectionString is not in the config file");
            m_Mesesage.Add(i + 5, m_PrefixInfo + "Read EventDatabaseMultiTable: {0}");
            m_Mesesage.Add(i + 6, m_PrefixInfo + "Set default EventDatabaseMultiTable: {0}");
            m_Mesesage.Add(i + 7, m_PrefixInfo + "Read SupervisionNotInQueueTime: {0}");
            m_Mesesage.Add(i + 8, m_PrefixInfo + "Set default SupervisionNotInQueueTime: {0}");
            m_Mesesage.Add(i + 9, m_PrefixInfo + "Read SupervisionLogoutAgentsDelete: {0}");
            m_Mesesage.Add(i + 10, m_PrefixInfo + "Set default SupervisionLogoutAgentsDelete: {0}");
            m_Mesesage.Add(i + 11, m_PrefixInfo + "Read AdminDatabaseConnectionString: {0}");
            m_Mesesage.Add(i + 12, m_PrefixInfo + "AdminDatabaseConnectionString is not in the config file");
            i = 30100;
            m_Mesesage.Add(i, m_PrefixInfo + "Creating datalink. database type: {0}. Connectionstring: {1}");
            m_Mesesage.Add(i + 1, m_PrefixInfo + "──► EventId: {0}");

            i = 32000;
            m_Mesesage.Add(i, m_PrefixInfo + "──○ Can't create a datalink of this type ({0})");
            m_Mesesage.Add(i + 1, m_PrefixInfo + "──○ Error while connection to the database ({0})");
            m_Mesesage.Add(i + 2, m_PrefixInfo + "──○ Problem while adding Event to the DB");
        }

        /// <summary>
        /// Adds the single number 40000 to the common messages.
        /// </summary>
        void LoadDatalink()
        {
            int i = 40000;
            m_Mesesage.Add(i, m_PrefixInfo + "Loading EventServer DB config...");
        }
    }
}
