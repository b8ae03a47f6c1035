/*
 * Contract for extracting a string area from a campaign, given dependency values.
 */
using ZalriRex.Admin;

namespace Belnolia.Applications
{
    public interface ICampaignDataAreaExtractor
    {
        void Init(Campaign camp);
        string[] GetDependencies();
        string ExtractArea(object[] depencyValues);
    }
}
