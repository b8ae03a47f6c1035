using System;
using System.ComponentModel;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents an address book entry summary
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [Description("Represents a AddressBookEntry summary")]
    public class AddressBookEntrySummary : Summary
    {

    }

    /// <summary>
    /// Represents an Address Book Entry
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [Description("Represents an AddressBookEntry")]
    public class AddressBookEntry : IAdministeredObject
    {
        /// <summary>
        /// The address entry's identifier
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 0, IsRequired = true)]
        [Description("The AddressBookEntry's identifier")]
        public string Id { get; set; }

        /// <summary>
        /// The address entry's state
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 1, IsRequired = true)]
        [Description("The AddressBookEntry's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The address entry's timestamp
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 2, IsRequired = true)]
        [Description("The AddressBookEntry's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 12, IsRequired = true)]
        [Description("AddressBookEntry's description")]
        public string Description { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 13, IsRequired = true)]
        [Description("AddressBookEntry's shortcode")]
        public string ShortCode { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 14, IsRequired = true)]
        [Description("AddressBookEntry's sequence")]
        public int Sequence { get; set; }


        /// <summary>
        /// The related address book
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 15, IsRequired = true)]
        [Description("Related address book")]
        public AddressBookSummary AddressBook { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 16, IsRequired = true)]
        [Description("Adress book entry type")]
        public AddressBookEntryType Type { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 17, IsRequired = true)]
        [Description("Identifier of the object represented by the address book entry (only valid when type is Agent, Queue, Team or Activity)")]
        public Summary Target { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 21, IsRequired = true)]
        [Description("AddressBookEntry's category")]
        public string Category { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 22, IsRequired = true)]
        [Description("AddressBookEntry's availability")]
        public AddressBookEntryAvailability Availability { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 23, IsRequired = true)]
        [Description("AddressBookEntry's phone (when type is contact)")]
        public string Phone { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 24, IsRequired = true)]
        [Description("AddressBookEntry's email (when type is contact)")]
        public string Email { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 25, IsRequired = true)]
        [Description("AddressBookEntry's instant messaging address (when type is contact)")]
        public string IMAddress { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 26, IsRequired = true)]
        [Description("AddressBookEntry's activity closed behavior (when type is activity)")]
        public AddressBookActivityClosedBehavior ActivityClosedBehavior { get; set; }


        /// <summary>
        /// The address book entry's creator
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 200, IsRequired = true)]
        [Description("The AddressBookEntry's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The address book entry's creation time
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 201, IsRequired = true)]
        [Description("The AddressBookEntry's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The address book entry's last modificator
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 202, IsRequired = true)]
        [Description("The AddressBookEntry's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The address book entry's last modification time
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 203, IsRequired = true)]
        [Description("The AddressBookEntry's last modification time")]
        public DateTime Modified { get; set; }
    }

    /// <summary>
    /// Data for address book entry updates
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [Description("Represents AddressBookEntry data's updatable data")]
    [TrackModifiedProperties(true)]
    public class AddressBookEntryData
    {
        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 12, IsRequired = false)]
        [Description("AddressBookEntry's description")]
        public string Description { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 13, IsRequired = false)]
        [Description("AddressBookEntry's shortcode")]
        public string ShortCode { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 14, IsRequired = false)]
        [Description("AddressBookEntry's sequence")]
        public int? Sequence { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 16, IsRequired = false)]
        [Description("Adress book entry type")]
        public AddressBookEntryType? Type { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 17, IsRequired = false)]
        [Description("Identifier of the object represented by the address book entry (only valid when type is Agent, Queue, Team or Activity)")]
        public Identifier? Target { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 21, IsRequired = false)]
        [Description("AddressBookEntry's category")]
        public string Category { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 22, IsRequired = false)]
        [Description("AddressBookEntry's availability")]
        public AddressBookEntryAvailability? Availability { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 23, IsRequired = false)]
        [Description("AddressBookEntry's phone (when type is contact)")]
        public string Phone { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 24, IsRequired = false)]
        [Description("AddressBookEntry's email (when type is contact)")]
        public string Email { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 25, IsRequired = false)]
        [Description("AddressBookEntry's instant messaging address (when type is contact)")]
        public string IMAddress { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 26, IsRequired = false)]
        [Description("AddressBookEntry's activity closed behavior (when type is activity)")]
        public AddressBookActivityClosedBehavior? ActivityClosedBehavior { get; set; }
    }

    /// <summary>
    /// Data for address book entry's creation 
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [Description("Represents AddressBookEntry's creation data")]
    [TrackModifiedProperties(true)]
    public class AddressBookEntryCreationData
    {
        /// <summary>
        /// Required
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 12, IsRequired = true)]
        [Description("AddressBookEntry's description")]
        public string Description { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 13, IsRequired = false)]
        [Description("AddressBookEntry's shortcode")]
        public string ShortCode { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 14, IsRequired = true)]
        [Description("AddressBookEntry's sequence")]
        public int Sequence { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 16, IsRequired = true)]
        [Description("Adress book entry type")]
        public AddressBookEntryType Type { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 17, IsRequired = false)]
        [Description("Identifier of the object represented by the address book entry (only valid when type is Agent, Queue, Team or Activity)")]
        public Identifier? Target { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 21, IsRequired = false)]
        [Description("AddressBookEntry's category")]
        public string Category { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 22, IsRequired = false, EmitDefaultValue = true)]
        [DefaultValue(AddressBookEntryAvailability.Consulting | AddressBookEntryAvailability.Forwarding)]
        [Description("AddressBookEntry's availability")]
        public AddressBookEntryAvailability? Availability { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 23, IsRequired = false)]
        [Description("AddressBookEntry's phone (when type is contact)")]
        public string Phone { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 24, IsRequired = false)]
        [Description("AddressBookEntry's email (when type is contact)")]
        public string Email { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 25, IsRequired = false)]
        [Description("AddressBookEntry's instant messaging address (when type is contact)")]
        public string IMAddress { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 26, IsRequired = false, EmitDefaultValue = true)]
        [DefaultValue(AddressBookActivityClosedBehavior.Default)]
        [Description("AddressBookEntry's activity closed behavior (when type is activity)")]
        public AddressBookActivityClosedBehavior? ActivityClosedBehavior { get; set; }
    }
}
