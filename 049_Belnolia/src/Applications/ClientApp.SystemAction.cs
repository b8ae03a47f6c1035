using System;
using ZalriRex.Dispatcher;

namespace Belnolia.Applications
{
    public partial class ClientApp
    {
        /// <summary>
        /// Publishes the system action that a qualification asks of the dialer on the contact, for the
        /// event server (its DialerAction events): "@@SystemActionTimeBased" { action, time, activity
        /// change } when the action has a time, else "@@SystemActionNoTime" { action, activity change }.
        /// </summary>
        private bool DispatchSystemAction(string contactId, Belnolia.Client.QualificationAction action, DateTime time, string activityChange)
        {
            if (time != DateTime.MinValue)
                return m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, contactId, "@@SystemActionTimeBased", new object[] { (int)action, time, activityChange ?? string.Empty });
            return m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, contactId, "@@SystemActionNoTime", new object[] { (int)action, activityChange ?? string.Empty });
        }
    }
}
