/*
 * Declares the contact-side event payloads. Each concrete class derives from ContactEvents, which
 * adds a contact identifier to the timestamp, offset, site and server held by Events. The classes
 * hold no logic beyond field-backed properties. BaseEvent.EncodeParameter reads them by reflection
 * and looks each name up in EventClassData, so their public names and types decide the encoded
 * output. Renaming a property or changing its type changes that output. Creating any of them runs
 * the Events constructor, which stamps the current UTC time and local offset.
 */
using ZalriRex.ApplicationServer.Diagnostics;
using System;
using System.Web;

namespace ZalriRex.Data
{
    /// <summary>
    /// Shared base for contact events. It is abstract and its constructor is protected, so it
    /// exists only as part of a derived class.
    /// </summary>
    [Serializable]
    public abstract class ContactEvents : Events
    {
        /// <summary>
        /// Stored as supplied, with no format check; a null value encodes as an empty ContactId
        /// pair.
        /// </summary>
        string m_ContactId;

        protected ContactEvents()
        { }

        /// <summary>
        /// EncodeParameter does not skip this name, so it is emitted for every class below
        /// alongside each class's own properties.
        /// </summary>
        public string ContactId
        {
            get { return m_ContactId; }
            set { m_ContactId = value; }
        }
    }

    /// <summary>
    /// Payload for the start of a consultation. DestinationIsInternal is a bool, so it encodes as
    /// "True" or "False"; unset strings such as RecordingId encode as empty values.
    /// </summary>
    [Serializable]
    public class tempConsultNew : ContactEvents
    {
        string m_Destination;
        string m_Originator;
        string m_RecordingId;
        bool m_DestinationIsInternal;

        public string Destination
        {
            get { return m_Destination; }
            set { m_Destination = value; }
        }

        public string Originator
        {
            get { return m_Originator; }
            set { m_Originator = value; }
        }

        public string RecordingId
        {
            get { return m_RecordingId; }
            set { m_RecordingId = value; }
        }

        public bool DestinationIsInternal
        {
            get { return m_DestinationIsInternal; }
            set { m_DestinationIsInternal = value; }
        }
    }

    /// <summary>
    /// Consultation progress, holding a connection flag and the consulted party's identifier.
    /// Nothing here checks one against the other.
    /// </summary>
    [Serializable]
    public class tempConsultProgress : ContactEvents
    {
        string m_ConsultedAgent;
        bool m_Connected;

        public bool Connected
        {
            get { return m_Connected; }
            set { m_Connected = value; }
        }

        public string ConsultedAgent
        {
            get { return m_ConsultedAgent; }
            set { m_ConsultedAgent = value; }
        }
    }

    /// <summary>
    /// End of a consultation. Transfer is false until set, so an event built without setting it
    /// encodes "False".
    /// </summary>
    [Serializable]
    public class tempConsultEnd : ContactEvents
    {
        bool m_Transfer;

        public bool Transfer
        {
            get { return m_Transfer; }
            set { m_Transfer = value; }
        }
    }


    /// <summary>
    /// Forward request. AgentId is declared here because ContactEvents carries only ContactId.
    /// </summary>
    [Serializable]
    public class tempForwardRequest : ContactEvents
    {
        string m_Destination;
        string m_AgentId;

        public string Destination
        {
            get { return m_Destination; }
            set { m_Destination = value; }
        }

        public string AgentId
        {
            get { return m_AgentId; }
            set { m_AgentId = value; }
        }
    }

    /// <summary>
    /// Forward outcome with two flags, both false until set. The property is spelled Transfered,
    /// and that exact name is looked up in EventClassData, so renaming it changes the encoded key.
    /// </summary>
    [Serializable]
    public class tempForwardResult : ContactEvents
    {
        bool m_Transfered;
        bool m_External;

        public bool Transfered
        {
            get { return m_Transfered; }
            set { m_Transfered = value; }
        }

        public bool External
        {
            get { return m_External; }
            set { m_External = value; }
        }
    }

    /// <summary>
    /// Chat message payload. MessageType is one of the enums written as its integer. Message is
    /// URL-encoded, so text holding "&amp;" or "=" does not break the query string.
    /// </summary>
    [Serializable]
    public class ChatMessage : ContactEvents
    {
        string m_Message;
        MessageEventType m_MessageType;
        string m_Destination;
        string m_Originator;
        /// <summary>
        /// Plain integer with no meaning enforced here. It is 0 until set and encodes in decimal,
        /// so 5 becomes "5".
        /// </summary>
        int m_Flags;

        public string Message
        {
            get { return m_Message; }
            set { m_Message = value; }
        }

        public MessageEventType MessageType
        {
            get { return m_MessageType; }
            set { m_MessageType = value; }
        }
        public string Destination
        {
            get { return m_Destination; }
            set { m_Destination = value; }
        }

        public string Originator
        {
            get { return m_Originator; }
            set { m_Originator = value; }
        }

        public int Flags
        {
            get { return m_Flags; }
            set { m_Flags = value; }
        }
    }

    /// <summary>
    /// Answering-machine detection result. AmdResult is written as its integer, and AmdId is also
    /// present on AnswerMachineDetectionStart.
    /// </summary>
    [Serializable]
    public class AnswerMachineInfo : ContactEvents
    {
        string m_Description;
        AmdResult m_AmdResult;
        string m_AmdId;

        public string AmdId
        {
            get { return m_AmdId; }
            set { m_AmdId = value; }
        }

        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }

        public AmdResult AmdResult
        {
            get { return m_AmdResult; }
            set { m_AmdResult = value; }
        }
    }

    /// <summary>
    /// Start of a detection run. It carries only AmdId besides the inherited contact identifier.
    /// </summary>
    [Serializable]
    public class AnswerMachineDetectionStart : ContactEvents
    {
        string m_AmdId;

        public string AmdId
        {
            get { return m_AmdId; }
            set { m_AmdId = value; }
        }
    }

    /// <summary>
    /// Inbound phone offer. The field initializer sets the media type to MediaType.Phone before the
    /// base constructors run, so callers need not set ContactType; it encodes as the enum's
    /// integer.
    /// </summary>
    [Serializable]
    public class PhoneContactOffered : ContactEvents
    {
        /// <summary>
        /// Can be changed after construction; a deserialized instance takes its stored value.
        /// </summary>
        private MediaType m_ContactType = MediaType.Phone;
        string m_Destination;
        string m_Originator;
        /// <summary>
        /// Kept as an opaque string that nothing here parses or limits; its URL-escaped form goes
        /// straight into the encoded string.
        /// </summary>
        string m_UUI;
        string m_ActivityId;
        string m_LowLevelInfo;
        string m_CampaignId;
        string m_RecordingId;
        string m_PluginId;
        string m_ThreadId;

        public MediaType ContactType
        {
            get
            {
                return m_ContactType;
            } set
            {
                m_ContactType = value;
            }
        }

        public string Destination
        {
            get
            {
                return m_Destination;
            }
            set
            {
                m_Destination = value;
            }
        }

        public string Originator
        {
            get
            {
                return m_Originator;
            }
            set
            {
                m_Originator = value;
            }
        }

        public string UUI
        {
            get
            {
                return m_UUI;
            }
            set
            {
                m_UUI = value;
            }
        }

        public string ActivityId
        {
            get
            {
                return m_ActivityId;
            }
            set
            {
                m_ActivityId = value;
            }
        }

        public string LowLevelInfo
        {
            get
            {
                return m_LowLevelInfo;
            }
            set
            {
                m_LowLevelInfo = value;
            }
        }

        public string CampaignId
        {
            get
            {
                return m_CampaignId;
            }
            set
            {
                m_CampaignId = value;
            }
        }

        public string RecordingId
        {
            get
            {
                return m_RecordingId;
            }
            set
            {
                m_RecordingId = value;
            }
        }
        
        public string PluginId
        {
            get
            {
                return m_PluginId;
            }
            set
            {
                m_PluginId = value;
            }
        }

        public string ThreadId
        {
            get
            {
                return m_ThreadId;
            }
            set
            {
                m_ThreadId = value;
            }
        }
    }
    
    /// <summary>
    /// Has no fields of its own, so it encodes to just the ContactId pair; only the type tells it
    /// apart.
    /// </summary>
    [Serializable]
    public class PhoneContactAccepted : ContactEvents
    {
     }
    
    /// <summary>
    /// Same shape as PhoneContactAccepted; only the runtime type separates the two.
    /// </summary>
    [Serializable]
    public class PhoneContactConnected : ContactEvents
    {
    }
    
    /// <summary>
    /// Reconnect payload. Role is a raw int, not an enum, so EncodeParameter writes its decimal
    /// value with no mapping, for example 2 as "2".
    /// </summary>
    [Serializable]
    public class PhoneContactReconnect : ContactEvents
    {
        string m_DeviceDescription;
        int m_Role;

        public string DeviceDescription
        {
            get { return m_DeviceDescription; }
            set { m_DeviceDescription = value; }
        }

        public int Role
        {
            get { return m_Role; }
            set { m_Role = value; }
        }
    }

    /// <summary>
    /// Preview payload naming an agent. AgentId is declared here because ContactEvents does not
    /// derive from AgentEvents.
    /// </summary>
    [Serializable]
    public class ContactPreview : ContactEvents
    {
        string m_AgentId;

        public string AgentId
        {
            get { return m_AgentId; }
            set { m_AgentId = value; }
        }
    }

    /// <summary>
    /// Outbound dialing payload. Unlike PhoneContactOffered, ContactType has no initializer, so it
    /// holds the enum's zero value until a caller sets it. DialingMode is encoded as an integer,
    /// and DialReason stays a raw int.
    /// </summary>
    [Serializable]
    public class PhoneContactDialing : ContactEvents
    {
        MediaType m_ContactType;
        string m_Destination;
        string m_Originator;
        string m_UUI;
        string m_ActivityId;
        string m_LowLevelInfo;
        string m_CampaignId;
        string m_RecordingId;
        OutboundMode m_DialingMode;
        /// <summary>
        /// LockedDialing and EnqueuedCallback are bools that encode as "True" or "False".
        /// </summary>
        bool m_LockedDialing;
        int m_DialReason;
        /// <summary>
        /// Only the property name EnqueuedCallback reaches EncodeParameter; this field's spelling
        /// has no effect on the output.
        /// </summary>
        bool m_EnquedCallback;
        string m_PluginId;
        string m_ThreadId;
        string m_RebootedId;

        public bool EnqueuedCallback
        {
            get
            {
                return m_EnquedCallback;
            }
            set
            {
                m_EnquedCallback = value;
            }
        }

        public MediaType ContactType
        {
            get
            {
                return m_ContactType;
            }
            set
            {
                m_ContactType = value;
            }
        }

        public string Destination
        {
            get
            {
                return m_Destination;
            }
            set
            {
                m_Destination = value;
            }
        }

        public string Originator
        {
            get
            {
                return m_Originator;
            }
            set
            {
                m_Originator = value;
            }
        }

        public string UUI
        {
            get
            {
                return m_UUI;
            }
            set
            {
                m_UUI = value;
            }
        }

        public string ActivityId
        {
            get
            {
                return m_ActivityId;
            }
            set
            {
                m_ActivityId = value;
            }
        }

        public string LowLevelInfo
        {
            get
            {
                return m_LowLevelInfo;
            }
            set
            {
                m_LowLevelInfo = value;
            }
        }

        public string CampaignId
        {
            get
            {
                return m_CampaignId;
            }
            set
            {
                m_CampaignId = value;
            }
        }

        public string RecordingId
        {
            get
            {
                return m_RecordingId;
            }
            set
            {
                m_RecordingId = value;
            }
        }

        public OutboundMode DialingMode
        {
            get
            {
                return m_DialingMode;
            }
            set
            {
                m_DialingMode = value;
            }
        }

        public bool LockedDialing
        {
            get
            {
                return m_LockedDialing;
            }
            set
            {
                m_LockedDialing = value;
            }
        }

        public int DialReason
        {
            get
            {
                return m_DialReason;
            }
            set
            {
                m_DialReason = value;
            }
        }
        
        public string PluginId
        {
            get
            {
                return m_PluginId;
            }
            set
            {
                m_PluginId = value;
            }
        }

        public string ThreadId
        {
            get
            {
                return m_ThreadId;
            }
            set
            {
                m_ThreadId = value;
            }
        }

        public string RebootedId
        {
            get
            {
                return m_RebootedId;
            }
            set
            {
                m_RebootedId = value;
            }
        }

    }
    
    /// <summary>
    /// No fields of its own; it encodes to the ContactId pair only.
    /// </summary>
    [Serializable]
    public class PhoneContactRinging : ContactEvents
    {
    }

    /// <summary>
    /// Hold event. The property shares its name with the ContactHeldReason enum type, which
    /// EncodeParameter lists, so the value is written as an integer.
    /// </summary>
    [Serializable]
    public class ContactHeld : ContactEvents
    {
        ContactHeldReason m_ContactHeldReason;

        public ContactHeldReason ContactHeldReason
        {
            get
            {
                return m_ContactHeldReason;
            }
            set
            {
                m_ContactHeldReason = value;
            }
        }
    }
    
    /// <summary>
    /// Disconnect payload. DisconnectParty and MappedReason are written as integers and EndReason
    /// in decimal. Nothing here keeps EndReason and MappedReason consistent.
    /// </summary>
    [Serializable]
    public class ContactDisconnected : ContactEvents
    {
        string m_Originator;
        DisconnectParty m_DisconnectParty;
        int m_EndReason;
        MappedReason m_MappedReason;

        public string Originator
        {
            get
            {
                return m_Originator;
            }
            set
            {
                m_Originator = value;
            }
        }

        public DisconnectParty DisconnectParty
        {
            get
            {
                return m_DisconnectParty;
            }
            set
            {
                m_DisconnectParty = value;
            }
        }

        public int EndReason
        {
            get
            {
                return m_EndReason;
            }
            set
            {
                m_EndReason = value;
            }
        }

        public MappedReason MappedReason
        {
            get
            {
                return m_MappedReason;
            }
            set
            {
                m_MappedReason = value;
            }
        }

    }
    
    /// <summary>
    /// Email offer. The field initializer sets the media type to MediaType.Email. Subject is
    /// URL-encoded like other strings, so its spaces become "+".
    /// </summary>
    [Serializable]
    public class EMailContactOffered : ContactEvents
    {
        private MediaType m_ContactType = MediaType.Email;
        string m_Destination;
        string m_Originator;
        string m_Subject;
        string m_ActivityId;
        string m_CampaignId;
        string m_LowLevelInfo;
        string m_PluginId;
        string m_ThreadId;

        public MediaType ContactType
        {
            get
            {
                return m_ContactType;
            }
            set
            {
                m_ContactType = value;
            }
        }

        public string Destination
        {
            get
            {
                return m_Destination;
            }
            set
            {
                m_Destination = value;
            }
        }

        public string Originator
        {
            get
            {
                return m_Originator;
            }
            set
            {
                m_Originator = value;
            }
        }

        public string Subject
        {
            get
            {
                return m_Subject;
            }
            set
            {
                m_Subject = value;
            }
        }

        public string ActivityId
        {
            get
            {
                return m_ActivityId;
            }
            set
            {
                m_ActivityId = value;
            }
        }

        public string CampaignId
        {
            get
            {
                return m_CampaignId;
            }
            set
            {
                m_CampaignId = value;
            }
        }

        public string LowLevelInfo
        {
            get
            {
                return m_LowLevelInfo;
            }
            set
            {
                m_LowLevelInfo = value;
            }
        }
              

        public string PluginId
        {
            get
            {
                return m_PluginId;
            }
            set
            {
                m_PluginId = value;
            }
        }

        public string ThreadId
        {
            get
            {
                return m_ThreadId;
            }
            set
            {
                m_ThreadId = value;
            }
        }
    }
    
    /// <summary>
    /// Chat offer that starts with MediaType.Chat. It has no UUI or LowLevelInfo property, so those
    /// keys are absent from its output rather than empty.
    /// </summary>
    [Serializable]
    public class ChatContactOffered : ContactEvents
    {
        private MediaType m_ContactType = MediaType.Chat;
        string m_Destination;
        string m_Originator;
        string m_ActivityId;
        string m_CampaignId;
        string m_PluginId;
        string m_ThreadId;

        public MediaType ContactType
        {
            get
            {
                return m_ContactType;
            }
            set
            {
                m_ContactType = value;
            }
        }

        public string Destination
        {
            get
            {
                return m_Destination;
            }
            set
            {
                m_Destination = value;
            }
        }

        public string Originator
        {
            get
            {
                return m_Originator;
            }
            set
            {
                m_Originator = value;
            }
        }
        
        public string ActivityId
        {
            get
            {
                return m_ActivityId;
            }
            set
            {
                m_ActivityId = value;
            }
        }

        public string CampaignId
        {
            get
            {
                return m_CampaignId;
            }
            set
            {
                m_CampaignId = value;
            }
        }


        public string PluginId
        {
            get
            {
                return m_PluginId;
            }
            set
            {
                m_PluginId = value;
            }
        }

        public string ThreadId
        {
            get
            {
                return m_ThreadId;
            }
            set
            {
                m_ThreadId = value;
            }
        }

    }
    
    /// <summary>
    /// Encodes to two pairs, ContactId and CustomerId, keyed by their EventClassData numbers when
    /// those members exist.
    /// </summary>
    [Serializable]
    public class SetCustomerId : ContactEvents
    {
        string m_CustomerId;

        public string CustomerId
        {
            get { return m_CustomerId; }
            set { m_CustomerId = value; }
        }
    }

    /// <summary>
    /// Carries a contact list identifier next to ContactId; the string is passed through unchecked.
    /// </summary>
    [Serializable]
    public class SetContactListId : ContactEvents
    {
        string m_ContactListId;

        public string ContactListId
        {
            get { return m_ContactListId; }
            set { m_ContactListId = value; }
        }
    }

    /// <summary>
    /// Carries UUI on its own, a property the offered and dialing events also declare.
    /// </summary>
    [Serializable]
    public class SetUui : ContactEvents
    {
        string m_UUI;

        public string UUI
        {
            get { return m_UUI; }
            set { m_UUI = value; }
        }
    }

    /// <summary>
    /// Any string is accepted as LangCode, including null, which encodes as an empty value.
    /// </summary>
    [Serializable]
    public class SetLanguage : ContactEvents
    {
        string m_LangCode;

        public string LangCode
        {
            get { return m_LangCode; }
            set { m_LangCode = value; }
        }
    }

    /// <summary>
    /// IVR start. IsPostProcessor is false until set and encodes as "True" or "False".
    /// </summary>
    [Serializable]
    public class StartIVR : ContactEvents
    {
        string m_IvrId;
        bool m_IsPostProcessor;

        public string IvrId
        {
            get { return m_IvrId; }
            set { m_IvrId = value; }
        }

        public bool IsPostProcessor
        {
            get { return m_IsPostProcessor; }
            set { m_IsPostProcessor = value; }
        }
    }

    /// <summary>
    /// Property and Value each become their own pair. For example, "lang" and "en" produce two
    /// separate key=value entries, not one combined entry.
    /// </summary>
    [Serializable]
    public class IVRInfo : ContactEvents
    {
        string m_Property;
        string m_Value;
        string m_IvrId;

        public string IvrId
        {
            get { return m_IvrId; }
            set { m_IvrId = value; }
        }

        public string Property
        {
            get { return m_Property; }
            set { m_Property = value; }
        }

        public string Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
    }

    /// <summary>
    /// IVR end, carrying only IvrId besides ContactId.
    /// </summary>
    [Serializable]
    public class EndIVR : ContactEvents
    {
        string m_IvrId;

        public string IvrId
        {
            get { return m_IvrId; }
            set { m_IvrId = value; }
        }
    }
}
