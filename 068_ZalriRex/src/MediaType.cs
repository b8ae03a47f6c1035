using System;

namespace ZalriRex
{
    /// <summary>
    /// The media of a contact, an activity or an agent's availability. Flags: a set of medias is an OR of
    /// members (MediaType.All, "media &amp; MediaType.eM_PHONE"). The values are those of the API model's
    /// media types (Belnolia.Api.Admin.Models.MediaType), as stored in the admin tables (EnumMediaTypes).
    /// The other spellings the tree uses share the value of the media they name, declared after the
    /// name of the API model, which is the one a value is written under (EnumText.Of).
    /// </summary>
    [Flags]
    public enum MediaType
    {
        None = 0,
        Undefined = None,
        Unknown = None,
        MediaUndefined = None,
        Default = None,
        Agent = None,

        Voice = 1,
        VOICE = Voice,
        Voice8 = Voice,
        Phone = Voice,
        PhoneCall = Voice,
        Call = Voice,
        Telephony = Voice,
        MediaTelephony = Voice,
        MediaIndividualTelephony = Voice,
        MediaCallback = Voice,
        /// <summary>Synchronous (telephone) medias.</summary>
        eM_PHONE = Voice,

        Chat = 2,
        MediaChat = Chat,
        Messaging = Chat,
        Messenger = Chat,
        ChatMessaging = Chat,
        SOCIALNETWORK = Chat,
        /// <summary>Asynchronous (internet) medias.</summary>
        eM_INTERNET = Chat,

        Mail = 4,
        Email = Mail,
        EMAIL = Mail,
        EmailNew = Mail,
        MediaEmail = Mail,

        Custom1 = 8,
        Custom = Custom1,
        Other = Custom1,

        Custom2 = 16,
        Internal = Custom2,

        All = Voice | Chat | Mail | Custom | Custom2,
    }
}
