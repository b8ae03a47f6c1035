/*
 * Serializable data contracts for dialing: the state of one contact queued to be dialed, an action
 * to take on it after a delay, and the destinations it can be reached at. Each type only holds
 * data members and has no logic. ClassMapping registers DialerContactInfo under "ContactInfo" and
 * DialerContactAction under "ContactAction".
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models
{
#pragma warning disable CS1591

    #region Dialer

    [Serializable]
    [DataContract]
    public sealed class DialerContactInfo
    {
        /// <summary>
        /// The constructor initializes nothing, so Destinations, DataFields and DataProperties stay
        /// null until assigned, and readers must allow for that.
        /// </summary>
        public DialerContactInfo() { }

        [DataMember]
        public string InternalId { get; set; }

        /// <summary>
        /// Each entry is a ContactDestination that pairs a media type and an address type with an
        /// address and a cost.
        /// </summary>
        [DataMember]
        public IList<ContactDestination> Destinations { get; set; }

        #region "Data Values"

        [DataMember]
        public IDictionary<string, object> DataFields { get; set; }

        /// <summary>
        /// Keyed by FieldMeaning, and each key maps to a sequence of values, so one meaning can
        /// carry several values, unlike DataFields, where each name holds one object.
        /// </summary>
        [DataMember]
        public IDictionary<FieldMeaning, IEnumerable<object>> DataProperties { get; set; }

        [DataMember]
        public string ContactId { get; set; }

        [DataMember]
        public string CustomerId { get; set; }

        [DataMember]
        public string Voicemail { get; set; }

        [DataMember]
        public string VoicemailResource { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public int ExpectedProfit { get; set; }

        [DataMember]
        public bool IsCallback { get; set; }

        /// <summary>
        /// Non-nullable, so an unassigned value serializes as DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime MaxExecutionTime { get; set; }

        [DataMember]
        public string TargetHandler { get; set; }

        [DataMember]
        public string ContactListId { get; set; }

        [DataMember]
        public int ConsecutiveEndReasonCount { get; set; }

        [DataMember]
        public DialDisconnectionReason LastEndReason { get; set; }

        [DataMember]
        public int TotalDialed { get; set; }

        [DataMember]
        public string ImportTag { get; set; }

        [DataMember]
        public string AreaId { get; set; }

        [DataMember]
        public string UUI { get; set; }

        [DataMember]
        public int ImportSequence { get; set; }

        [DataMember]
        public DialingMode DialingModeOverride { get; set; }

        [DataMember]
        public string ActivityId { get; set; }

        [DataMember]
        public string CampaignId { get; set; }

        #region Originators / destinations

        [DataMember]
        public string Originator { get; set; }

        [DataMember]
        public string LastOriginator { get; set; }

        [DataMember]
        public int OriginatorStrategy { get; set; }

        [DataMember]
        public int DestinationStrategy { get; set; }

        [DataMember]
        public string LastDestination { get; set; }

        [DataMember]
        public string CarrierId { get; set; }

        [DataMember]
        public string LocationId { get; set; }

        #endregion

        #endregion
    }

    [Serializable]
    [DataContract]
    public class DialerContactAction
    {
        [DataMember]
        public DialerActionType ActionType { get; set; }

        /// <summary>
        /// Delay is TimeSpan.Zero when not set.
        /// </summary>
        [DataMember]
        public TimeSpan Delay { get; set; }
    }

    [Serializable]
    [DataContract]
    public class ContactDestination
    {
        /// <summary>
        /// Cost is a public field, not a property, but the data contract serializer still includes
        /// it because DataMember applies to fields too.
        /// </summary>
        [DataMember]
        public int Cost;

        [DataMember]
        public MediaType Media { get; set; }

        [DataMember]
        public ContactAddressType AddressType { get; set; }

        [DataMember]
        public string Address { get; set; }
    }

    #endregion

#pragma warning restore CS1591
}
