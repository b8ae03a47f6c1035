namespace Belnolia.Api.Realtime
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using Belnolia.Api.Realtime.Models;

    /// <summary>
    /// IDynamicParametersApi
    /// 
    /// Dynamic Parameters Api Parameter Builder
    /// </summary>
    public interface IDynamicParametersApi
    {
        // DYNAMIC PARAMETERS - API
        /// <summary>
        /// Is a ListContactDynamicParameters
        /// Retrieves all Dynamic Parameters for a specified contact UUID.
        /// </summary>
        /// <param name="contactId">contactId</param>
        /// <returns>IEnumerable DynamicParameterValue</returns>
        IEnumerable<DynamicParameterValue> ListContactDynamicParameters(string contactId);

        /// <summary>
        /// Is a ListContactDynamicParameters
        /// Retrieves all Dynamic Parameters for a specified contact UUID.
        /// </summary>
        /// <param name="DParams">DParams</param>
        /// <param name="Language">language</param>
        /// <returns>IEnumerable DynamicParameterValue</returns>
        IEnumerable<DynamicParameterValue> ListContactDynamicParameters(NameValueCollection DParams, string Language);

        /// <summary>
        /// Is a ListContactDynamicParameters
        /// Retrieves a group of Dynamic Parameters, for a specified contact UUID, identified by their parent UUID.
        /// </summary>
        /// <param name="contactId">contactId</param>
        /// <param name="parentId">parentId</param>
        /// <param name="includeChildren">includeChildren</param>
        /// <returns>IEnumerable DynamicParameterValue</returns>
        IEnumerable<DynamicParameterValue> ListContactDynamicParameters(string contactId, string parentId, bool includeChildren = false);

        /// <summary>
        /// Is a ListContactDynamicParameters
        /// Retrieves a group of Dynamic Parameters, for a specified contact UUID, identified by their parent UUID.
        /// </summary>
        /// <param name="DParams">DParams</param>
        /// <param name="Language">Language</param>
        /// <param name="parentId">parentId</param>
        /// <param name="includeChildren">includeChildren</param>
        /// <returns>IEnumerable DynamicParameterValue</returns>
        IEnumerable<DynamicParameterValue> ListContactDynamicParameters(NameValueCollection DParams, string Language, string parentId, bool includeChildren = false);

        /// <summary>
        /// Is a GetContactDynamicParameter
        /// Retrieves a group of Dynamic Parameters, for a specified contact uuid, identified by their parent uuid.
        /// </summary>
        /// <param name="contactId">contactId</param>
        /// <param name="parentId">parentId</param>
        /// <param name="includeChildren">true to include children.</param>
        /// <returns>Dynamic Parameter Value</returns>
        DynamicParameterValue GetContactDynamicParameter(string contactId, string parentId, bool includeChildren = false);
    }
}
