namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// The statistics events of TortaVik.StatEvents.cs's builders that had no sender: each goes to the
    /// reporting side as an @@StatEvent trigger, on the contact's item (the agent's for an agent event),
    /// as its siblings do.
    /// </summary>
    public partial class TortaVik : ICtiController
    {
        private void StatAgentUnreachable(ZalriRex.Data.AgentUnreachable obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_AGENT, obj.AgentId, "@@StatEvent", obj);
        }

        private void StatTempConsultStarted(ZalriRex.Data.tempConsultNew obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatReconnect(ZalriRex.Data.Reconnect obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatTempConsultProgress(ZalriRex.Data.tempConsultProgress obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatTempConsultEnd(ZalriRex.Data.tempConsultEnd obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatTempForwardStart(ZalriRex.Data.tempForwardRequest obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }

        private void StatTempForwardResult(ZalriRex.Data.tempForwardResult obj)
        {
            this.m_DispatcherClient.TriggerItem(Dispatcher.DispatcherItemTypes.DSPTCH_CONTACT, obj.ContactId, "@@StatEvent", obj);
        }
    }
}
