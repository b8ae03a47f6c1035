/*
 * Declares the public events of AdminAccess that subscribers can attach to for additions, updates
 * and deletions of phones, numbering rules, view restrictions, callback rules, address books,
 * plannings, resources, locations and topics, plus team additions. Each handler's signature comes
 * from the matching delegate type. These declarations hold only the subscriber lists and keep no
 * other state.
 */
using System.DirectoryServices;
using System.Net.Mail;
using System.Windows.Forms;
using Microsoft.JScript;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Security.Cryptography;
namespace ZalriRex.Admin
{
    public partial class AdminAccess
    {
        #region Delegates, Events, Event Handlers, and variables

        /// <summary>
        /// Field-like events stay null until a handler is attached, so code that raises them needs
        /// a null check or ?.Invoke; attached handlers run in the order they were added, on the
        /// raising thread.
        /// </summary>
        public event PhoneAddedDelegate PhoneAddedEvent;
        public event PhoneUpdatedDelegate PhoneUpdatedEvent;
        public event PhoneDeletedDelegate PhoneDeletedEvent;
        public event NumberingRuleAddedDelegate NumberingRuleAddedEvent;
        public event NumberingRuleUpdatedDelegate NumberingRuleUpdatedEvent;
        public event NumberingRuleDeletedDelegate NumberingRuleDeletedEvent;
        public event ViewRestrictionAddedDelegate ViewRestrictionAddedEvent;
        public event ViewRestrictionUpdatedDelegate ViewRestrictionUpdatedEvent;
        public event ViewRestrictionDeletedDelegate ViewRestrictionDeletedEvent;
        public event CallbackRuleAddedDelegate CallbackRuleAddedEvent;
        public event CallbackRuleUpdatedDelegate CallbackRuleUpdatedEvent;
        public event CallbackRuleDeletedDelegate CallbackRuleDeletedEvent;
        public event AddressBookAddedDelegate AddressBookAddedEvent;
        public event AddressBookUpdatedDelegate AddressBookUpdatedEvent;
        public event AddressBookDeletedDelegate AddressBookDeletedEvent;
        public event PlanningAddedDelegate PlanningAddedEvent;
        public event PlanningUpdatedDelegate PlanningUpdatedEvent;
        public event PlanningDeletedDelegate PlanningDeletedEvent;
        public event ResourceAddedDelegate ResourceAddedEvent;
        public event ResourceUpdatedDelegate ResourceUpdatedEvent;
        public event ResourceDeletedDelegate ResourceDeletedEvent;
        public event LocationAddedDelegate LocationAddedEvent;
        public event LocationUpdatedDelegate LocationUpdatedEvent;
        /// <summary>
        /// Location costs have their own event, separate from LocationUpdatedEvent, so a handler
        /// attached to one is not called through the other.
        /// </summary>
        public event LocationCostsUpdatedDelegate LocationCostsUpdatedEvent;
        public event LocationDeletedDelegate LocationDeletedEvent;
        public event TopicAddedDelegate TopicAddedEvent;
        public event TopicUpdatedDelegate TopicUpdatedEvent;
        public event TopicDeletedDelegate TopicDeletedEvent;
        /// <summary>
        /// Teams get only an added event here, with no update or delete counterpart to subscribe
        /// to.
        /// </summary>
        public event TeamAddedDelegate TeamAddedEvent;
        #endregion
    }
}
