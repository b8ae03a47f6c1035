/*
 * Plain data holders for an application server: recording settings with a mode and four command
 * strings, a call destination with routing flags, and a family of results. Result carries a code
 * and a description, and three subclasses add a conversation, a party or a party array. Each
 * subclass has a success constructor that stores its payload and failure constructors (code, code
 * plus description, or exception) that leave the payload null, so callers check IsSuccess before
 * reading it. The types share no state and need no call order.
 */
using System;
using ZalriRex.ApplicationServer;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// The mode starts as RecordingMode.Standard and all four command strings start null until
    /// assigned.
    /// </summary>
    public class RecordingSettings
    {
        private RecordingMode mode;
        private string recStartUnmixedCmd;
        private string recStopUnmixedCmd;
        private string recStartMixedCmd;
        private string recStopMixedCmd;

        public RecordingMode Mode
        {
            get { return this.mode; }
            set { this.mode = value; }
        }

        public string RecStartUnmixedCmd { get { return this.recStartUnmixedCmd; } set { this.recStartUnmixedCmd = value; } }
        public string RecStopUnmixedCmd { get { return this.recStopUnmixedCmd; } set { this.recStopUnmixedCmd = value; } }
        public string RecStartMixedCmd { get { return this.recStartMixedCmd; } set { this.recStartMixedCmd = value; } }
        public string RecStopMixedCmd { get { return this.recStopMixedCmd; } set { this.recStopMixedCmd = value; } }

        public RecordingSettings()
        {
            this.Mode = RecordingMode.Standard;
        }

        public override string ToString()
        {
            // Joins the numeric mode with the commands in start-unmixed, stop-unmixed,
            // start-mixed, stop-mixed order, with no separator and with null taken as empty; for
            // example, a mode whose integer value is 2 with only RecStartMixedCmd set to "rec"
            // gives "2rec".
            return (((int)Mode).ToString() +
                (RecStartUnmixedCmd == null ? string.Empty : RecStartUnmixedCmd) +
                (RecStopUnmixedCmd == null ? string.Empty : RecStopUnmixedCmd) +
                (RecStartMixedCmd == null ? string.Empty : RecStartMixedCmd) +
                (RecStopMixedCmd == null ? string.Empty : RecStopMixedCmd));
        }
    }

    /// <summary>
    /// Mutable description of a call target; RawValue keeps the destination string as given, beside
    /// a separate Address and a party role.
    /// </summary>
    public class Destination
    {
        private String m_Destination;
        private PartyRole m_Role;
        private string m_Address;
        private bool m_Hidden;
        private bool m_ExternalLine;
        private bool m_DialerRequest;
        private bool m_AutoAnswer;

        /// <summary>
        /// Backs DialerRequestFlagged, which is separate from DialerRequest; it starts false and no
        /// constructor changes it.
        /// </summary>
        private bool m_DialerRequestCounted = false;

        /// <summary>
        /// UseCarrier starts true, and no constructor overrides it, so only the setter can turn it
        /// off.
        /// </summary>
        private bool m_UseCarrier = true;

        /// <summary>
        /// Stays null unless ResourceId is set; no constructor takes it.
        /// </summary>
        private string m_ResourceId = null;

        public string RawValue
        {
            get { return this.m_Destination; }
            set { this.m_Destination = value; }
        }

        public PartyRole Role
        {
            get { return this.m_Role; }
            set { this.m_Role = value; }
        }

        public string Address
        {
            get { return this.m_Address; }
            set { this.m_Address = value; }
        }

        public Boolean Hidden
        {
            get { return this.m_Hidden; }
            set { this.m_Hidden = value; }
        }

        public Boolean ExternalLine
        {
            get { return this.m_ExternalLine; }
            set { this.m_ExternalLine = value; }
        }

        public Boolean DialerRequest
        {
            get { return this.m_DialerRequest; }
            set { this.m_DialerRequest = value; }
        }

        public Boolean DialerRequestFlagged
        {
            get { return this.m_DialerRequestCounted; }
            set { this.m_DialerRequestCounted = value; }
        }

        public Boolean AutoAnswer
        {
            get { return this.m_AutoAnswer; }
            set { this.m_AutoAnswer = value; }
        }

        public bool UseCarrier
        {
            get { return this.m_UseCarrier; }
            set { this.m_UseCarrier = value; }
        }

        public String ResourceId
        {
            get { return this.m_ResourceId; }
            set { this.m_ResourceId = value; }
        }

        /// <summary>
        /// The only constructor that takes the auto-answer flag; like the other two, it forces
        /// DialerRequest, ExternalLine and Hidden to false.
        /// </summary>
        public Destination(String destination, PartyRole role, string address, Boolean autoanswer)
        {
            this.m_AutoAnswer = autoanswer;
            this.m_DialerRequest = false;
            this.m_ExternalLine = false;
            this.m_Hidden = false;
            this.m_Destination = destination;
            this.m_Role = role;
            this.m_Address = address;
        }

        public Destination(String destination, PartyRole role, string address)
        {
            this.m_AutoAnswer = false;
            this.m_DialerRequest = false;
            this.m_ExternalLine = false;
            this.m_Hidden = false;
            this.m_Destination = destination;
            this.m_Role = role;
            this.m_Address = address;
        }

        /// <summary>
        /// Without a role argument, Role is set to PartyRole.Unknown.
        /// </summary>
        public Destination(String destination, string address)
        {
            this.m_AutoAnswer = false;
            this.m_DialerRequest = false;
            this.m_ExternalLine = false;
            this.m_Hidden = false;
            this.m_Address = address;
            this.m_Destination = destination;
            this.m_Role = PartyRole.Unknown;
        }
    }

    /// <summary>
    /// Code and Description have no setters, so a result cannot change after construction.
    /// </summary>
    public class Result
    {
        private ResultCode m_code;
        private string m_Description;

        public ResultCode Code
        {
            get { return this.m_code; }
        }

        public string Description
        {
            get { return this.m_Description; }
        }

        /// <summary>
        /// True only for ResultCode.Success; every other code, including Failed from the exception
        /// constructor, counts as failure.
        /// </summary>
        public Boolean IsSuccess
        {
            get { return this.m_code == ResultCode.Success; }
        }

        public Result(ResultCode code)
        {
            this.m_code = code;
            // This overload stores an empty string, not null, as the description.
            this.m_Description = System.String.Empty;
        }

        public Result(ResultCode code, string description)
        {
            this.m_code = code;
            this.m_Description = description;
        }

        /// <summary>
        /// Always records ResultCode.Failed and uses exception.ToString(), which holds the type,
        /// message and stack trace; the exception must not be null, since ToString is called on it.
        /// </summary>
        public Result(Exception exception)
        {
            this.m_code = ResultCode.Failed;
            this.m_Description = exception.ToString();
        }
    }

    public class ConversationResult : Result
    {
        private ICtiConversation m_conversation;
        public ICtiConversation Conversation
        {
            get { return this.m_conversation; }
        }

        /// <summary>
        /// Reports Success whatever is passed in, so a null conversation still gives IsSuccess
        /// true.
        /// </summary>
        public ConversationResult(ICtiConversation conversation)
            : base(ResultCode.Success)
        {
            this.m_conversation = conversation;
        }

        /// <summary>
        /// Chains to the two-argument overload with an empty description; Conversation stays null
        /// on every non-success path.
        /// </summary>
        public ConversationResult(ResultCode code)
            : this(code, String.Empty)
        {
        }

        public ConversationResult(ResultCode code, string description)
            : base(code, description)
        {
        }

        public ConversationResult(Exception exception)
            : base(exception)
        {
        }
    }

    public class PartyResult : Result
    {
        private ICtiParty m_party;
        public ICtiParty Party
        {
            get { return this.m_party; }
        }

        /// <summary>
        /// Reports Success even for a null party; the failure constructors below leave Party null.
        /// </summary>
        public PartyResult(ICtiParty party)
            : base(ResultCode.Success)
        {
            this.m_party = party;
        }

        public PartyResult(ResultCode code)
            : this(code, String.Empty)
        {
        }

        public PartyResult(ResultCode code, string description)
            : base(code, description)
        {
        }

        public PartyResult(Exception exception)
            : base(exception)
        {
        }
    }

    public class PartyArrayResult : Result
    {
        private ICtiParty[] m_parties;
        public ICtiParty[] Parties
        {
            get { return this.m_parties; }
        }

        /// <summary>
        /// Stores the array reference as given and reports Success, even when the array is null or
        /// empty.
        /// </summary>
        public PartyArrayResult(ICtiParty[] parties)
            : base(ResultCode.Success)
        {
            this.m_parties = parties;
        }

        public PartyArrayResult(ResultCode code)
            : this(code, String.Empty)
        {
        }

        public PartyArrayResult(ResultCode code, string description)
            : base(code, description)
        {
        }

        public PartyArrayResult(Exception exception)
            : base(exception)
        {
        }
    }
}
