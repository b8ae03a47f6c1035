/*
 * Declares the contract for searching context records and for adding or updating them, with user
 * data and optional system data passed separately.
 */
using Belnolia.Api.Models.ContextData;

namespace Belnolia.Api.ContextData
{
    public interface IContextDataApi
    {
        // Search
        SearchResult Search(string contextId, SearchFilter filter, DataOptions options = DataOptions.Default);

        DataRecord Add(string contextId, object userData, object systemData = null);
        DataRecord Update(string contextId, string internalId, object userData, object systemData = null);
    }
}
