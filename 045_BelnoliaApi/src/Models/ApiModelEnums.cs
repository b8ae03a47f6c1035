using System;
using System.ComponentModel;

namespace Belnolia.Api.Models
{
#pragma warning disable CS1591

    /// <summary>
    /// Media of a contact as the agent and dialer workflow models carry it (AgentContactInfo.Media,
    /// ContactDestination.Media). The values are those of the admin media types (Admin.Models.MediaType),
    /// so the dialer and the client map their media onto it by name or by value.
    /// </summary>
    [Description("Media of a contact")]
    public enum MediaType
    {
        Unknown = 0,
        None = Unknown,
        Call = 1,
        Voice = Call,
        Chat = 2,
        Email = 4,
        Mail = Email,
        Custom1 = 8,
        Custom2 = 16,
    }

    /// <summary>
    /// State of a contact as seen by the agent (049 maps its state codes C, D, X, A, P onto it).
    /// </summary>
    [Description("State of a contact")]
    public enum ContactState
    {
        Unknown = 0,
        WaitingAgent,
        ConnectedToAgent,
        Processing,
        Dummy,
        End,
    }

    [Description("Direction of a contact")]
    public enum ContactDirection
    {
        Unknown = 0,
        Inbound,
        Outbound,
    }

    /// <summary>
    /// What the contact manager does after a qualification. The values are those of the qualification
    /// actions of the admin configuration (ZalriRex.QualificationAction), which 049 stores as (int).
    /// </summary>
    [Description("Actions applied after a qualification")]
    public enum QualificationActionType
    {
        None = 0,
        DoNotRetry = 1,
        RetryAt = 2,
        RetryNotBefore = 3,
        Callback = 4,
        TargetedCallback = 5,
        ChangeActivity = 6,
        DoNotRetryAndBlacklist = 7,
    }

    /// <summary>
    /// What the dialer does with a contact after a dialer workflow (DialerContactAction, with its Delay).
    /// </summary>
    [Description("Actions applied by the dialer after a workflow")]
    public enum DialerActionType
    {
        None = 0,
        Dial,
        Delay,
        Cancel,
    }

    /// <summary>
    /// What the import does with the records after an import workflow (ImportContactsAction).
    /// </summary>
    [Description("Actions applied by the import after a workflow")]
    public enum ImportContactsActionType
    {
        None = 0,
        Import,
        Cancel,
    }

    /// <summary>
    /// Kind and reach of a contact destination, as flags: the dialer ORs a destination's type (Home,
    /// Work) and role (Direct, Indirect), parsed by name, into one value.
    /// </summary>
    [Flags]
    [Description("Kind and reach of a contact address")]
    public enum ContactAddressType
    {
        None = 0,
        Undefined = None,
        HomeAddress = 1,
        Home = HomeAddress,
        WorkAddress = 2,
        Work = WorkAddress,
        ReachDirect = 4,
        Direct = ReachDirect,
        ReachIndirect = 8,
        Indirect = ReachIndirect,
    }

    /// <summary>
    /// Meaning of a contact data field; the values are those of the dialer's field meanings
    /// (ZalriRex.Admin.FieldMeanings) and of the admin models' CampaignFieldMeaning.
    /// </summary>
    [Description("Contact fields meanings")]
    public enum FieldMeaning
    {
        None = 0,
        CustomerId = 1,
        ContactDescription = 2,
        PotentialProfit = 3,
        HomePhoneNumber = 4,
        BusinessPhoneNumber = 5,
        HomeMobileNumber = 6,
        BusinessMobileNumber = 7,
        HomeEmail = 8,
        BusinessEmail = 9,
        HomeChat = 10,
        BusinessChat = 11,
        HomeFax = 12,
        BusinessFax = 13,
        MaxDial = 14,
        AppointmentId = 15,
        AppointmentArea = 16,
        AppointmentDateTime = 17,
        Address1 = 18,
        Address2 = 19,
        PostalCode = 20,
        Country = 21,
        City = 22,
        Region = 23,
        Latitude = 24,
        Longitude = 25,
        OptInDate = 26,
        OptInStatus = 27,
        Quota = 28,
    }

    /// <summary>
    /// Why the last dial of a contact ended; the values are those of the dialer's reasons
    /// (ZalriRex.DialDisconnectionReason).
    /// </summary>
    [Description("Dial disconnection reasons")]
    public enum DialDisconnectionReason
    {
        None = 0,
        NormalClearing = 1,
        Busy = 2,
        NoAnswer = 3,
        Congestion = 4,
        Fax = 5,
        AnsweringMachine = 6,
        Abandoned = 7,
        Agent = 8,
        AgentUnavailable = 9,
        Disturbed = 10,
        ValidityEllapsed = 11,
        BusyOrBad = 12,
        WrongNumber = 13,
        NotAProspect = 14,
        DoNotCall = 15,
        HungUpInitialTalk = 16,
        DueToContactsManipulation = 17,
        DueToNoMoreLinesAvailable = 18,
        CancelledRuleBasedDialing = 19,
        ContactActive_ResendContact = 20,
        QandTimeViolation = 21,
    }

    /// <summary>
    /// Dialing mode override of a contact; None (0) means no override. The other values are those of the
    /// activities' dialing modes.
    /// </summary>
    [Description("Outbound dialing modes")]
    public enum DialingMode
    {
        None = 0,
        CallbacksOnly = 1,
        Preview = 2,
        Progressive = 3,
        Power = 4,
        Predictive = 5,
        Fixed = 6,
        RestrictedPower = 7,
        Search = 8,
        Workflow = 9,
    }

    [Description("Media type used to handle a contact")]
    public enum ContactMediaType
    {
        Unknown = 0,
        Voice,
        Chat,
        Email,
        Messaging,
    }

    [Description("Connection type of a contact")]
    public enum ContactConnection
    {
        Unknown = 0,
        Inbound,
        Outbound,
        Internal,
    }

    [Description("Recording modes")]
    public enum RecordingMode
    {
        Unknown = 0,
        Standard,
        OnDemand,
    }

    [Description("Recording formats")]
    public enum RecordingFormat
    {
        Unknown = 0,
        Wav,
        Mp3,
    }

    [Description("Recording codecs")]
    public enum RecordingCodec
    {
        Unknown = 0,
        PCMU,
        PCMA,
        G729,
    }

    [Description("Transcription modes")]
    public enum TranscriptionMode
    {
        Unknown = 0,
        Automatic,
        Manual,
    }

    [Description("Transcription formats")]
    public enum TranscriptionFormat
    {
        Unknown = 0,
        Text,
        Json,
    }

    [Description("Payload encodings")]
    public enum PayloadEncoding
    {
        None = 0,
        Base64,
    }

    [Description("Signature algorithms")]
    public enum SignatureAlgorithm
    {
        None = 0,
        RS256,
    }

#pragma warning restore CS1591
}
