/*
 * A named list of MessagingMessage items, marked as a data contract, with only an empty
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Models.Messaging
{
    [Serializable]
    [DataContract]
    [Description("Messaging messages list")]
    public class MessagingMessageList : List<MessagingMessage>
    {
        public MessagingMessageList() { }
    }
}
