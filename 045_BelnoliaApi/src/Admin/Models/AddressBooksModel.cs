using System;
using System.ComponentModel;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents an address book summary
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [Description("Represents a address book summary")]
    public class AddressBookSummary : Summary
    {

    }

    /// <summary>
    /// Represents an Address Book
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [Description("Represents a address book")]
    public class AddressBook : IAdministeredObject
    {
        /// <summary>
        /// The address book's identifier
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 0, IsRequired = true)]
        [Description("The address book's identifier")]
        public string Id { get; set; }

        /// <summary>
        /// The address book's state
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 1, IsRequired = true)]
        [Description("The address book's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The address book's timestamp
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 2, IsRequired = true)]
        [Description("The address book's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// Required
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 12, IsRequired = true)]
        [Description("AddressBook's description")]
        public string Description { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 13, IsRequired = true)]
        [Description("AddressBook's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// The address book's creator
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 200, IsRequired = true)]
        [Description("The address book's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The address book's creation time
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 201, IsRequired = true)]
        [Description("The address book's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The address book's last modificator
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 202, IsRequired = true)]
        [Description("The address book's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The address book's last modification time
        /// </summary>
        /// <remarks>
        /// Required.
        /// </remarks>
        [System.Runtime.Serialization.DataMember(Order = 203, IsRequired = true)]
        [Description("The address book's last modification time")]
        public DateTime Modified { get; set; }
    }

    /// <summary>
    /// Data for address book updates
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [Description("Represents address book data's updatable data")]
    [TrackModifiedProperties(true)]
    public class AddressBookData
    {
        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 12, IsRequired = false)]
        [Description("AddressBook's description")]
        public string Description { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 13, IsRequired = false)]
        [Description("AddressBook's administration group")]
        public string GroupKey { get; set; }
    }

    /// <summary>
    /// Data for address book's creation 
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [Description("Represents address book's creation data")]
    [TrackModifiedProperties(true)]
    public class AddressBookCreationData
    {
        /// <summary>
        /// Required
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 12, IsRequired = true)]
        [Description("AddressBook's description")]
        public string Description { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 13, IsRequired = false)]
        [Description("AddressBook's administration group")]
        public string GroupKey { get; set; }
    }
}
