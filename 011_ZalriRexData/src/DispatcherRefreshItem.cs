/*
 * Bit values meant to be OR-ed: all is 63 (1+2+4+8+16+32), the later names alias single bits, and
 * zero has no name.
 */
namespace ZalriRex.Data
{
    public enum DispatcherRefreshItem
    {
        Agent = 1,
        Queue = 2,
        Inbound = 4,
        Outbound = 8,
        Campaign = 16,
        Team = 32,
        all = Agent | Queue | Inbound | Outbound | Campaign | Team,

        // The 038 spellings.
        DispatcherRefreshItemAgent = Agent,
        DispatcherRefreshItemQueue = Queue,
        DispatcherRefreshItemInbound = Inbound,
        DispatcherRefreshItemOutbound = Outbound,
        DispatcherRefreshItemCampaign = Campaign,
        Queues = Queue,
        Teams = Team,
    }
}
