/*
 * Defines shared admin-model building blocks. These are an attribute marking tracked payload
 * types, the Summary base that many empty summary contracts extend, the Identifier struct used for
 * references, and a TypeConverter that builds an Identifier from a string. A dynamic parameter
 * definition contract is declared here too. The empty summary classes differ from Summary only by
 * type. The serializer names each data contract after its class by default, so each one still gets
 * its own contract name.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Without an AttributeUsage it can be applied to any target, once per target. Track has a
    /// private setter, so the flag passed to the constructor is the only value it ever holds.
    /// </summary>
    public class TrackModifiedPropertiesAttribute : Attribute
    {
        public bool Track { get; private set; }

        public TrackModifiedPropertiesAttribute(bool track)
        {
            Track = track;
        }
    }



    /// <summary>
    /// Members take orders 0 to 2, and the serializer writes base-class members before those of
    /// derived classes. Every summary subtype therefore starts with Id, Uri and Description in that
    /// order.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class Summary
    {
        [DataMember(Order = 0), System.ComponentModel.Description("The object's identifier")]
        public string Id { get; set; }

        [DataMember(Order = 1), System.ComponentModel.Description("The URI to access object's details")]
        public Uri Uri { get; set; }

        [System.ComponentModel.Description("The object's description"), DataMember(Order = 2)]
        public string Description { get; set; }
    }


    /// <summary>
    /// Being a struct, an unset Identifier still exists, with Id and Uri both null. The Identifier?
    /// members in CampaignData add a separate "no value" state on top of that.
    /// </summary>
    [Serializable]
    [DataContractAttribute]
    public struct Identifier
    {
        [DataMember(Order = 0), System.ComponentModel.Description("The object's identifier")]
        public string Id { get; set; }

        [DataMember(Order = 1), System.ComponentModel.Description("The URI to access object's details")]
        public Uri Uri { get; set; }
    }

    /// <summary>
    /// Builds Identifier values from input; only Id is ever set, and Uri stays null on every
    /// result.
    /// </summary>
    public class IdentifierConverter : TypeConverter
    {
        // Override the CanConvertFrom method of TypeConverter. 
        // The ITypeDescriptorContext interface provides the context for the 
        // conversion. Typically, this interface is used at design time to 
        // provide information about the design-time container. 
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only string is added to what the base converter accepts. A char is not reported
            // here, so a caller that checks CanConvertFrom first gets the base answer for char.
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        // Override the ConvertFrom method of TypeConverter. 
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // A string becomes Id unchanged, so "42" yields an Identifier with Id "42" and a null
            // Uri. Any char value, whatever the character, maps to the same fixed Id literal and
            // not to the character itself.
            if(value is string)
                return new Identifier() { Id = (string)value };
            else if (value is char)
                return new Identifier() { Id = "defaultcbrules++++++++++++++++++" };
            // A null value or any other type reaches the base ConvertFrom, which throws
            // NotSupportedException for input it cannot convert.
            return base.ConvertFrom(context, culture, value);
        }
    }

    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class UserProfileSummary : Summary
    {
    }

    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class SecurityContextSummary : Summary
    {
    }

    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class WorkflowSummary : Summary
    {
    } 
    
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class AppointmentsContextSummary : Summary
    {
    }

    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class GDPRProviderSummary : Summary
    {

    }

    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class ScriptSummary : Summary
    {

    }
   
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class WaitMusicProcessorSummary : Summary
    {

    } 
    
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class CallbackRulesetSummary : Summary
    {

    }

    /// <summary>
    /// Its DataMembers have no Order, so the serializer writes them alphabetically by name.
    /// IsRequired = false is already the default. IsTemplate is a plain bool, so it is written as
    /// false when never set.
    /// </summary>
    [Serializable,
        System.Runtime.Serialization.DataContract]
    public class DynamicParameterDefinition
    {
        [System.Runtime.Serialization.DataMember]
        public string Id { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }
        
        [System.Runtime.Serialization.DataMember]
        public DynamicParameterType Type { get; set; }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public string ShortCode { get; set; }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public string ListId { get; set; }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public string ParentId { get; set; }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public string TemplateId { get; set; }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public bool IsTemplate { get; set; }

        [System.Runtime.Serialization.DataMember(IsRequired = false)]
        public string Description { get; set; }
    }

    [Serializable]
    [DataContract]
    public class AgentLanguageSummary : Summary
    {

    }
}
