/*
 * Lists five agent states with implicit values 0 to 4, so LoggedOff is the default.
 */
namespace ZalriRex.ACD
{
    public enum AgentState
    {
        LoggedOff,
        NotReady,
        Ready,
        HighPriorityPickup,
        UpdateTeams
    }
}
