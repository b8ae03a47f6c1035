/*
 * Serializable data contracts for a contact handed to an agent and for the qualification action
 * applied to that contact. Both hold only auto-properties marked as data members, so every
 * property takes part in serialization. ClassMapping registers AgentContactInfo under the key
 * "ContactInfo", the same key DialerContactInfo uses, and AgentQualificationAction under
 * "QualificationAction".
 */
using System;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models
{
#pragma warning disable CS1591

    #region Agent

    /// <summary>
    /// Sealed, with public setters and no constructor logic: string properties stay null and enum
    /// properties keep their zero value until a caller assigns them.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class AgentContactInfo
    {
        [DataMember]
        public MediaType Media { get; set; }

        [DataMember]
        public string ContactId { get; set; }

        [DataMember]
        public ContactState State { get; set; }

        [DataMember]
        public string Origin { get; set; }

        [DataMember]
        public string Destination { get; set; }

        [DataMember]
        public string UUI { get; set; }

        [DataMember]
        public string Language { get; set; }

        [DataMember]
        public string ActivityId { get; set; }

        [DataMember]
        public string QueueId { get; set; }

        [DataMember]
        public ContactDirection Direction { get; set; }

        [DataMember]
        public string Context { get; set; }

        [DataMember]
        public string CustomerId { get; set; }

        [DataMember]
        public string CustomerDescription { get; set; }

        [DataMember]
        public string InternalId { get; set; }

        [DataMember]
        public string Script { get; set; }

        [DataMember]
        public string CampaignId { get; set; }

        [DataMember]
        public string ScriptParams { get; set; }
    }

    /// <summary>
    /// Value-type members have no null state, so an unset instance serializes RetryDelay as
    /// TimeSpan.Zero, the callback times as DateTime.MinValue, and the counters and flags as 0 and
    /// false.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class AgentQualificationAction
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public bool Argued { get; set; }

        [DataMember]
        public int Positive { get; set; }

        [DataMember]
        public QualificationActionType Action { get; set; }

        [DataMember]
        public string NewActivityId { get; set; }

        [DataMember]
        public int SystemMapping { get; set; }

        [DataMember]
        public string ActionParameters { get; set; }

        [DataMember]
        public string CustomValue { get; set; }

        [DataMember]
        public bool Exportable { get; set; }

        [DataMember]
        public bool TriggerHangup { get; set; }

        [DataMember]
        public bool IgnoreMaxDialAttempts { get; set; }

        [DataMember]
        public TimeSpan RetryDelay { get; set; }

        [DataMember]
        public string CallbackNumber { get; set; }

        /// <summary>
        /// CallbackStartTime and CallbackEndTime are independent DateTime values, and nothing in
        /// this class checks that the start comes before the end.
        /// </summary>
        [DataMember]
        public DateTime CallbackStartTime { get; set; }

        [DataMember]
        public DateTime CallbackEndTime { get; set; }

        [DataMember]
        public string CallbackTargetAgent { get; set; }

        [DataMember]
        public string Memo { get; set; }
    }

    #endregion

#pragma warning restore CS1591
}
