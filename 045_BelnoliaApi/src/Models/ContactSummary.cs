using System;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models
{
    /// <summary>
    /// Description of a contact
    /// </summary>
    [Serializable]
    [DataContract]
    [System.ComponentModel.Description("Description of a contact")]
    public class ContactSummary
    {
        /// <summary>
        /// Unique identifier of the contact
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Unique identifier of the contact")]
        public string ContactId { get; protected set; }

        /// <summary>
        /// Unique identifier of the enclosing conversation
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Unique identifier of the enclosing conversation")]
        public string ConversationId { get; protected set; }

        /// <summary>
        /// Time of contact creation
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Time of contact creation")]
        public DateTime StartTime { get; protected set; }

        /// <summary>
        /// Media type used to handle a contact
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Media type used to handle a contact")]
        public ContactMediaType MediaType { get; protected set; }

        /// <summary>
        /// Connection type of the contact
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Connection type of the contact")]
        public ContactConnection Connection { get; protected set; }

        /// <summary>
        /// Remote party of the contact
        /// </summary>
        [DataMember]
        [System.ComponentModel.Description("Remote party of the contact")]
        public string RemoteParty { get; protected set; }
    }
}
