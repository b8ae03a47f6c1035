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
    }
}
