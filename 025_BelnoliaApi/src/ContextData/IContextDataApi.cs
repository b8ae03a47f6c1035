namespace Belnolia.Api.ContextData
{
    using Belnolia.Api.Models.ContextData;

    /// <summary>
    /// IContextDataApi
    /// 
    /// Context Data Api Context Builder
    /// </summary>
    public interface IContextDataApi
    {
        /// <summary>
        /// Ides a search
        /// </summary>
        /// <param name="contextId">Context ID to query.</param>
        /// <param name="filter">Filters to apply.</param>
        /// <param name="options">Result options to apply.</param>
        /// <returns>search results</returns>
        SearchResult Search(string contextId, SearchFilter filter, DataOptions options = DataOptions.Data | DataOptions.SystemData);

        /// <summary>
        /// Ides an add
        /// </summary>
        /// <param name="contextId">Context ID to add to.</param>
        /// <param name="userData">Context data.</param>
        /// <param name="systemData">System data.</param>
        /// <returns>added record</returns>
        DataRecord Add(string contextId, object userData, object systemData = null);

        /// <summary>
        /// Updates an existing record.
        /// </summary>
        /// <param name="contextId">Context ID to update within.</param>
        /// <param name="internalId">Unique ID to update.</param>
        /// <param name="userData">Context data.</param>
        /// <param name="systemData">System data.</param>
        /// <returns>Updated record.</returns>
        DataRecord Update(string contextId, string internalId, object userData, object systemData = null);
    }
}
