namespace ZalriRex
{
    /// <summary>
    /// Condition that made a contact overflow, carried by the Overflow event. The members and
    /// values are those of the API model's overflow conditions.
    /// </summary>
    public enum OverflowCondition
    {
        None = 0,
        Always = 1,
        NoAgentLoggedIn = 2,
        ItemsInQueueThreshold = 3,
        RatioInQueueAgents = 4,
        MaxWait = 5,
        AgentsReadySmallerThan = 6,
        MaxEWT = 7,
        // The controller's spellings (TortaVik VerifyOverflow): an overflow checked as soon as the
        // queue asks (Always), no agent logged in, too many contacts in the queue, the ratio of
        // queued contacts to agents, too few agents ready on the media, the wait and the EWT limits.
        InQueueTooLong = Always,
        NoAgent = NoAgentLoggedIn,
        NoAgentInNetwork = ItemsInQueueThreshold,
        RatioActiveAgents = RatioInQueueAgents,
        MaximumWaitTime = MaxWait,
        MediaActivationTimeout = AgentsReadySmallerThan,
        EWTTooHigh = MaxEWT,
    }
}
