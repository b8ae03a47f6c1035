using Belnolia.Api.Models;
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Belnolia.Api.Admin.Models
{    
    /// <summary>
    /// Represents address book settings
    /// </summary>
    [DataContract]
    [Serializable]
    [Description("Represents address book settings")]
    public class AddressBookSettings 
    {
        /// <summary>
        /// Address book action
        /// </summary>
        [Description("Address book action")]
        [DataMember(IsRequired = true, Order = 1)]
        public AddressBookOptionRestricted  Action { get; set; }
        /// <summary>
        /// Address book identifier
        /// </summary>
        [Description("Address book identifier")]
        [DataMember(IsRequired = true, Order = 2)]
        public AddressBookSummary  AddressBook { get; set; }
    }
    
    /// <summary>
    /// Represents address book settings
    /// </summary>
    [DataContract]
    [Serializable]
    [Description("Represents address book settings")]
    [TrackModifiedProperties(true)]
    public class AddressBookSettingsCreationData 
    {
        /// <summary>
        /// Address book action
        /// </summary>
        [Description("Address book action")]
        [DataMember(IsRequired = true, Order = 1)]
        public AddressBookOptionRestricted  Action { get; set; }
        /// <summary>
        /// Address book identifier
        /// </summary>
        [Description("Address book identifier")]
        [DataMember(IsRequired = true, Order = 2)]
        public Identifier  AddressBook { get; set; }
    }
    
    /// <summary>
    /// Represents address book settings
    /// </summary>
    [DataContract]
    [Serializable]
    [Description("Represents address book settings")]
    [TrackModifiedProperties(true)]
    public class AddressBookSettingsData 
    {
        /// <summary>
        /// Address book action
        /// </summary>
        [Description("Address book action")]
        [DataMember(IsRequired = false, Order = 1)]
        public Nullable<AddressBookOptionRestricted>  Action { get; set; }
        /// <summary>
        /// Address book identifier
        /// </summary>
        [Description("Address book identifier")]
        [DataMember(IsRequired = false, Order = 2)]
        public Nullable<Identifier>  AddressBook { get; set; }
    }
}
