using System;
using System.Collections.Generic;
using System.Data.Common;

namespace ZalriRex.Admin
{
    public enum DialingMode
    {
        /// <summary>
        /// Numbering starts at 1, so a default (zero) DialingMode matches no named mode.
        /// </summary>
        CallbacksOnly = 1,
        Preview = 2,
        Progressive = 3,
        Power = 4,
        Predictive = 5,
        Fixed = 6,
        RestrictedPower = 7,
        Search = 8,
        PowerDialing = Power,
        PredictiveDialing = Predictive,

        /// <summary>
        /// Workflow stands apart from the numbered dialing styles above it; values are explicit, so
        /// persisted numbers must not be renumbered.
        /// </summary>
        Workflow = 9,
        CustomDialing = 10,
        Local = 11,

        /// <summary>
        /// A dial made for an inbound contact (agent calls, consultations, transfers), outside any
        /// outbound mode; zero, so it maps to no outbound mode.
        /// </summary>
        Inbound = 0,

        /// <summary>
        /// The dialer's spellings. Those of an admin mode share its value (the planned
        /// "change dialing mode" numbers of the dialer's Activity are admin modes); the kinds of
        /// single dials (campaign, ghost, test, call) and the disabled activity have their own.
        /// </summary>
        None = 0,
        Activity = CallbacksOnly,
        ProgressiveLimited = CallbacksOnly,
        ActivityAndExtended = Preview,
        Progressive2 = Preview,
        Automatic = Power,
        RestrictedPowerAbandonRate = RestrictedPower,
        UnattendedPredictive = Fixed,
        UnattendedAutomatic = Fixed,
        UnattendedPower = Fixed,
        UnattendedProgressive = Search,
        Voicemail = Workflow,
        Campaign = 12,
        Ghost = 13,
        Test = 14,
        Call = 15,
        Disabled = 16
    }

    public enum FieldMeanings
    {
        /// <summary>
        /// None is zero, the default value, so an unset field meaning reads as None.
        /// </summary>
        None,
        Unknown = None,
        General = None,
        CustomerId,
        ContactDescription,
        PotentialProfit,
        HomePhoneNumber,
        TelNr = HomePhoneNumber,
        BusinessPhoneNumber,
        HomeMobileNumber,
        BusinessMobileNumber,
        HomeEmail,
        BusinessEmail,
        HomeChat,
        BusinessChat,
        HomeFax,
        BusinessFax,
        MaxDial,
        AppointmentId,
        AppointmentArea,
        AppointmentDateTime,
        Address1,
        Address2,
        PostalCode,
        Country,
        City,
        Region,
        Latitude,
        Longitude,
        OptInDate,
        Date = OptInDate,
        DateOfData = OptInDate,
        OptInStatus,

        /// <summary>
        /// Members take implicit values by position, so inserting a member shifts every later
        /// value; add new meanings only at the end.
        /// </summary>
        Quota,
        MobileNumber,
        TollfreeNumber,
        CampaignStructure,
        IqGridOptIn,
        // The customer id as context data lookups name it ("_Id", "_Query").
        Id = CustomerId,
        Query = CustomerId,

        /// <summary>
        /// The dialer's spellings of the first and second phone and e-mail destinations.
        /// </summary>
        Phone1 = HomePhoneNumber,
        Phone2 = BusinessPhoneNumber,
        Email1 = HomeEmail,
        Email2 = BusinessEmail,

        /// <summary>
        /// The context data service's and the call scripts' spellings: the caller's number, the
        /// customer's phones and e-mail, the customer id.
        /// </summary>
        Cli = HomePhoneNumber,
        ClientNumber = HomePhoneNumber,
        CustomerPhone = HomePhoneNumber,
        CustomerWorkPhone = BusinessPhoneNumber,
        Email = HomeEmail,
        email = HomeEmail,
        CusId = CustomerId,
    }

    public interface INumberFormatEngine
    {
        string Description { get; }

        /// <summary>
        /// Callers check CanConvertTo or CanConvertFrom before calling the matching Convert method
        /// with the same format.
        /// </summary>
        bool CanConvertTo(INumberFormatEngine format);
        bool CanConvertFrom(INumberFormatEngine format);
        string ConvertTo(string phone, INumberFormatEngine format);
        string ConvertFrom(string phone, INumberFormatEngine format);
    }

    public interface INumberingPlanManager
    {
        event EventHandler<string> Trace;

        void Initialize(string domain);
        bool IsActive(string carrier);
        IEnumerable<string> ListGeographicalZones(string user, string carrier);
        /// <summary>
        /// Returns a single NumberingPlanManagerNumberType, which is then passed back to
        /// ListNumbers as the wanted types.
        /// </summary>
        NumberingPlanManagerNumberType ListAvailableNumberTypes(string user, string carrier, string geographicalZone);
        IEnumerable<string> ListNumbers(string user, string carrier, string geographicalZone, NumberingPlanManagerNumberType numberTypes);
        IEnumerable<string> ReserveNumbers(string user, string carrier, IEnumerable<string> numbers);
        /// <summary>
        /// Each returned pair describes a released reservation for the user; the same pair shape
        /// comes back from AssignNumbers and goes into UnassignNumbers.
        /// </summary>
        IEnumerable<ValueTuple<string, string>> ClearReservations(string user);
        IEnumerable<ValueTuple<string, string>> AssignNumbers(string user, string carrier, IEnumerable<string> numbers);
        IEnumerable<ValueTuple<string, string>> UnassignNumbers(string user, string carrier, IEnumerable<ValueTuple<string, string>> numbers);
    }

    public interface ISoundFilesSynchronizationAddon
    {
        /// <summary>
        /// Sound files and music-on-hold each get their own path and settings string, matching the
        /// two separate Synchronize methods.
        /// </summary>
        void Initialize(string domain, string soundFilePath, string mohFilePath, string soundSyncSettings, string mohSyncSettings);
        bool SynchronizeSounds(IEnumerable<string> resources);
        bool SynchronizeMoh(IEnumerable<string> resources);
    }
}
