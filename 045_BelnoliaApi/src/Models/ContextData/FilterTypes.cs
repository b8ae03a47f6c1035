/*
 * Search filter kinds; Default is 0, which is what any unset FilterType holds.
 */
namespace Belnolia.Api.Models.ContextData
{
    public enum FilterTypes
    {
        Default,
        PhoneNumbers
    }
}
