using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents a phone summary
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a phone summary")]
    public class PhoneSummary : Summary
    { }

    /// <summary>
    /// Represents a phone
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a phone")]
    public class Phone : IAdministeredObject
    {
        /// <summary>
        /// The phone's identifier
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        [Description("The phone's identifier")]
        public string Id { get; set; }

        /// <summary>
        /// The phone's state
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [Description("The phone's state")]
        public AdminObjectState State { get; set; }

        /// <summary>
        /// The phone's timestamp
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        [Description("The phone's timestamp")]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// Phone's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("Phone's description")]
        public string Description { get; set; }

        /// <summary>
        /// Phone's administration group
        /// </summary>
        [DataMember(Order = 13, IsRequired = true)]
        [Description("Phone's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Phone's shortcode
        /// </summary>
        [DataMember(Order = 14, IsRequired = true)]
        [Description("Phone's shortcode")]
        public string ShortCode { get; set; }

        /// <summary>
        /// Phone's caller identification
        /// </summary>
        [DataMember(Order = 15, IsRequired = true)]
        [Description("Phone's caller identification")]
        public string CallerIdentification { get; set; }

        /// <summary>
        /// Phone's MAC address
        /// </summary>
        [DataMember(Order = 16, IsRequired = true)]
        [Description("Phone's MAC address")]
        public string MacAddress { get; set; }

        /// <summary>
        /// Phone's address
        /// </summary>
        [DataMember(Order = 17, IsRequired = true)]
        [Description("Phone's address")]
        public string Address { get; set; }

        /// <summary>
        /// Phone's user agent
        /// </summary>
        [DataMember(Order = 18, IsRequired = true)]
        [Description("Phone's user agent")]
        public string UserAgent { get; set; }

        /// <summary>
        /// Phone's associated agent
        /// </summary>
        [DataMember(Order = 19, IsRequired = true)]
        [Description("Phone's associated agent")]
        public AgentSummary AssociatedAgent { get; set; }

        /// <summary>
        /// Phone's registration type
        /// </summary>
        [DataMember(Order = 20, IsRequired = true)]
        [Description("Phone's registration type")]
        public PhoneRegistrationType Registration { get; set; }

        /// <summary>
        /// Phone's location (when not using registration on resource)
        /// </summary>
        [DataMember(Order = 21, IsRequired = true)]
        [Description("Phone's location (when not using registration on resource)")]
        public LocationSummary Location { get; set; }

        /// <summary>
        /// Phone's resource (when registering on resource)
        /// </summary>
        [DataMember(Order = 22, IsRequired = true)]
        [Description("Phone's resource (when registering on resource)")]
        public ResourceSummary Resource { get; set; }

        /// <summary>
        /// Phone's carrier (when not using registration)
        /// </summary>
        [DataMember(Order = 23, IsRequired = true)]
        [Description("Phone's carrier (when not using registration)")]
        public CarrierSummary Carrier { get; set; }

        /// <summary>
        /// Indicates if phone increase line counters (when not regsitering on application server)
        /// </summary>
        [DataMember(Order = 24, IsRequired = true)]
        [Description("Indicates if phone increase line counters (when not regsitering on application server)")]
        public bool ExternalLine { get; set; }

        /// <summary>
        /// Indicates if phone keep connection open
        /// </summary>
        [DataMember(Order = 25, IsRequired = true)]
        [Description("Indicates if phone keep connection open")]
        public bool KeepConnected { get; set; }

        /// <summary>
        /// Indicates if phone is the integrated softphone
        /// </summary>
        [DataMember(Order = 26, IsRequired = true)]
        [Description("Indicates if phone is the integrated softphone")]
        public bool IntegratedSoftphone { get; set; }

        /// <summary>
        /// Indicates if phone must auto answer
        /// </summary>
        [DataMember(Order = 27, IsRequired = true)]
        [Description("Indicates if phone must auto answer")]
        public bool AutoAnswer { get; set; }

        /// <summary>
        /// The phone's creator
        /// </summary>
        [DataMember(Order = 200, IsRequired = true)]
        [Description("The phone's creator")]
        public UserSummary CreatedBy { get; set; }

        /// <summary>
        /// The phone's creation time
        /// </summary>
        [DataMember(Order = 201, IsRequired = true)]
        [Description("The phone's creation time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// The phone's last modificator
        /// </summary>
        [DataMember(Order = 202, IsRequired = true)]
        [Description("The phone's last modificator")]
        public UserSummary ModifiedBy { get; set; }

        /// <summary>
        /// The phone's last modification time
        /// </summary>
        [DataMember(Order = 203, IsRequired = true)]
        [Description("The phone's last modification time")]
        public DateTime Modified { get; set; }
    }

    /// <summary>
    /// Represents phone data's updatable data
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents phone data's updatable data")]
    [TrackModifiedProperties(true)]
    public class PhoneData
    {
        /// <summary>
        /// Phone's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = false)]
        [Description("Phone's description")]
        public string Description { get; set; }

        /// <summary>
        /// Phone's administration group
        /// </summary>
        [DataMember(Order = 13, IsRequired = false)]
        [Description("Phone's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Phone's shortcode
        /// </summary>
        [DataMember(Order = 14, IsRequired = false)]
        [Description("Phone's shortcode")]
        public string ShortCode { get; set; }

        /// <summary>
        /// Phone's caller identification
        /// </summary>
        [DataMember(Order = 15, IsRequired = false)]
        [Description("Phone's caller identification")]
        public string CallerIdentification { get; set; }

        /// <summary>
        /// Phone's MAC address
        /// </summary>
        [DataMember(Order = 16, IsRequired = false)]
        [Description("Phone's MAC address")]
        public string MacAddress { get; set; }

        /// <summary>
        /// Phone's address
        /// </summary>
        [DataMember(Order = 17, IsRequired = false)]
        [Description("Phone's address")]
        public string Address { get; set; }

        /// <summary>
        /// Phone's user agent
        /// </summary>
        [DataMember(Order = 18, IsRequired = false)]
        [Description("Phone's user agent")]
        public string UserAgent { get; set; }

        /// <summary>
        /// Phone's associated agent
        /// </summary>
        [DataMember(Order = 19, IsRequired = false)]
        [Description("Phone's associated agent")]
        public Identifier? AssociatedAgent { get; set; }

        /// <summary>
        /// Phone's registration type
        /// </summary>
        [DataMember(Order = 20, IsRequired = false)]
        [Description("Phone's registration type")]
        public PhoneRegistrationType? Registration { get; set; }

        /// <summary>
        /// Phone's location (when not using registration on resource)
        /// </summary>
        [DataMember(Order = 21, IsRequired = false)]
        [Description("Phone's location (when not using registration on resource)")]
        public Identifier? Location { get; set; }

        /// <summary>
        /// Phone's resource (when registering on resource)
        /// </summary>
        [DataMember(Order = 22, IsRequired = false)]
        [Description("Phone's resource (when registering on resource)")]
        public Identifier? Resource { get; set; }

        /// <summary>
        /// Phone's carrier (when not using registration)
        /// </summary>
        [DataMember(Order = 23, IsRequired = false)]
        [Description("Phone's carrier (when not using registration)")]
        public Identifier? Carrier { get; set; }

        /// <summary>
        /// Indicates if phone increase line counters (when not regsitering on application server)
        /// </summary>
        [DataMember(Order = 24, IsRequired = false)]
        [Description("Indicates if phone increase line counters (when not regsitering on application server)")]
        public bool? ExternalLine { get; set; }

        /// <summary>
        /// Indicates if phone keep connection open
        /// </summary>
        [DataMember(Order = 25, IsRequired = false)]
        [Description("Indicates if phone keep connection open")]
        public bool? KeepConnected { get; set; }

        /// <summary>
        /// Indicates if phone is the integrated softphone
        /// </summary>
        [DataMember(Order = 26, IsRequired = false)]
        [Description("Indicates if phone is the integrated softphone")]
        public bool? IntegratedSoftphone { get; set; }

        /// <summary>
        /// Indicates if phone must auto answer
        /// </summary>
        [DataMember(Order = 27, IsRequired = false)]
        [Description("Indicates if phone must auto answer")]
        public bool? AutoAnswer { get; set; }
    }

    /// <summary>
    /// Represents phone's creation data
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents phone's creation data")]
    [TrackModifiedProperties(true)]
    public class PhoneCreationData
    {
        /// <summary>
        /// Phone's description
        /// </summary>
        [DataMember(Order = 12, IsRequired = true)]
        [Description("Phone's description")]
        public string Description { get; set; }

        /// <summary>
        /// Phone's administration group
        /// </summary>
        [DataMember(Order = 13, IsRequired = false)]
        [Description("Phone's administration group")]
        public string GroupKey { get; set; }

        /// <summary>
        /// Phone's shortcode
        /// </summary>
        [DataMember(Order = 14, IsRequired = true)]
        [Description("Phone's shortcode")]
        public string ShortCode { get; set; }

        /// <summary>
        /// Phone's caller identification
        /// </summary>
        [DataMember(Order = 15, IsRequired = false)]
        [Description("Phone's caller identification")]
        public string CallerIdentification { get; set; }

        /// <summary>
        /// Phone's MAC address
        /// </summary>
        [DataMember(Order = 16, IsRequired = false)]
        [Description("Phone's MAC address")]
        public string MacAddress { get; set; }

        /// <summary>
        /// Phone's address
        /// </summary>
        [DataMember(Order = 17, IsRequired = true)]
        [Description("Phone's address")]
        public string Address { get; set; }

        /// <summary>
        /// Phone's user agent
        /// </summary>
        [DataMember(Order = 18, IsRequired = false)]
        [Description("Phone's user agent")]
        public string UserAgent { get; set; }

        /// <summary>
        /// Phone's associated agent
        /// </summary>
        [DataMember(Order = 19, IsRequired = false)]
        [Description("Phone's associated agent")]
        public Identifier? AssociatedAgent { get; set; }

        /// <summary>
        /// Phone's registration type
        /// </summary>
        [DataMember(Order = 20, IsRequired = true)]
        [Description("Phone's registration type")]
        public PhoneRegistrationType Registration { get; set; }

        /// <summary>
        /// Phone's location (when not using registration on resource)
        /// </summary>
        [DataMember(Order = 21, IsRequired = false)]
        [Description("Phone's location (when not using registration on resource)")]
        public Identifier? Location { get; set; }

        /// <summary>
        /// Phone's resource (when registering on resource)
        /// </summary>
        [DataMember(Order = 22, IsRequired = false)]
        [Description("Phone's resource (when registering on resource)")]
        public Identifier? Resource { get; set; }

        /// <summary>
        /// Phone's carrier (when not using registration)
        /// </summary>
        [DataMember(Order = 23, IsRequired = false)]
        [Description("Phone's carrier (when not using registration)")]
        public Identifier? Carrier { get; set; }

        /// <summary>
        /// Indicates if phone increase line counters (when not regsitering on application server)
        /// </summary>
        [DataMember(Order = 24, IsRequired = false, EmitDefaultValue = true)]
        [Description("Indicates if phone increase line counters (when not regsitering on application server)")]
        [DefaultValue(true)]
        public bool? ExternalLine { get; set; }

        /// <summary>
        /// Indicates if phone keep connection open
        /// </summary>
        [DataMember(Order = 25, IsRequired = false, EmitDefaultValue = true)]
        [Description("Indicates if phone keep connection open")]
        [DefaultValue(false)]
        public bool? KeepConnected { get; set; }

        /// <summary>
        /// Indicates if phone is the integrated softphone
        /// </summary>
        [DataMember(Order = 26, IsRequired = false, EmitDefaultValue = true)]
        [Description("Indicates if phone is the integrated softphone")]
        [DefaultValue(false)]
        public bool? IntegratedSoftphone { get; set; }

        /// <summary>
        /// Indicates if phone must auto answer
        /// </summary>
        [DataMember(Order = 27, IsRequired = false, EmitDefaultValue = true)]
        [Description("Indicates if phone must auto answer")]
        [DefaultValue(false)]
        public bool? AutoAnswer { get; set; }
    }

    /// <summary>
    /// Represents a processor summary
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a processor summary")]
    public class ProcessorSummary : Summary
    { }
}
