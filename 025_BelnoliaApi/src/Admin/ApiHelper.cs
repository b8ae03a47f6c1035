using Belnolia.Api.ContextData;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Belnolia.Api.Admin
{
    /// <summary> Utility methods for new API. </summary>
    public static class ApiHelper
    {
        /// <summary>
        /// Keyed by object reference; an entry is released when its object is collected.
        /// </summary>
        private static ConditionalWeakTable<object, IEnumerable<string>> m_objectsModifiedProperties = new ConditionalWeakTable<object, IEnumerable<string>>();

        /// <summary>
        /// return properties that have a changed value since the last GET,
        /// the value can be null
        /// </summary>
        /// <param name="obj">a data object from ContextDataApi</param>
        public static IEnumerable<string> GetModifiedProperties(this object obj)
        {
            // A null object has no entry, so null is returned rather than throwing.
            if (obj == null)
                return null;
            if (m_objectsModifiedProperties.TryGetValue(obj, out IEnumerable<string> modProp))
            {
                return modProp;
            }
            else
                return null;
        }

        /// <summary>
        /// return properties that have a changed value since the last GET
        /// the object needs to be passed object the next PUT to record
        /// explictly changed null value.
        /// </summary>
        /// <param name="obj">a data object from ContextDataApi</param>
        public static IEnumerable<string> RemoveModifiedProperties(object obj)
        {
            if (obj == null)
                return null;
            // Removing consumes the entry, so a later Get for the same object returns null.
            if (m_objectsModifiedProperties.TryGetValue(obj, out IEnumerable<string> modProp) && m_objectsModifiedProperties.Remove(obj))
            {
                return modProp;
            }
            else
                return null;
        }

        /// <summary>
        /// add a list of properties to the map to preserve changes for xxxApi.PUT methods
        /// </summary>
        /// <param name="obj">object that will be used in a PUT method later</param>
        /// <param name="properties">properties names to preserve changes</param>
        public static void AddModifiedProperties(object obj, IEnumerable<string> properties)
        {
            if (obj == null)
                return;
            // The first list is kept; a second call for an object that is already
            // present does not replace it until RemoveModifiedProperties clears that entry.
            m_objectsModifiedProperties.GetValue(obj, key => properties);
        }
    }
}
