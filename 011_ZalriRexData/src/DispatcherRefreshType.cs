/*
 * Bit values naming which data kinds to refresh; All is 15 (1+2+4+8), None is 0, and the later
 * names alias single bits.
 */
namespace ZalriRex.Data
{
    public enum DispatcherRefreshType
    {
        None = 0,
        Parameter = 1,
        Realtime = 2,
        History = 4,
        Production = 8,
        All = Parameter | Realtime | History | Production,

        // The 038 spellings.
        DispatcherRefreshParameter = Parameter,
        DispatcherRefreshRealtime = Realtime,
        DispatcherRefreshHistory = History,
        DispatcherRefreshProduction = Production,
    }
}
