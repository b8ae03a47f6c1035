using Belnolia.Api.ContextData;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Belnolia.Api.Admin
{
    /// <summary> Utility methods for new API. </summary>
    public static class ApiHelper
    {
        /// <summary>
        /// Keyed by GetHashCode, not by reference: two objects with equal hash codes share one
        /// entry, and an object whose hash code changes after its fields change can no longer find
        /// its entry.
        /// </summary>
        private static ConcurrentDictionary<int, IEnumerable<string>> m_objectsModifiedProperties = new ConcurrentDictionary<int, IEnumerable<string>>();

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
            if (m_objectsModifiedProperties.TryGetValue(obj.GetHashCode(), out IEnumerable<string> modProp))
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
            if (m_objectsModifiedProperties.TryRemove(obj.GetHashCode(), out IEnumerable<string> modProp))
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
            // TryAdd keeps the first list; a second call for an object whose hash code is already
            // present does not replace it until RemoveModifiedProperties clears that key.
            m_objectsModifiedProperties.TryAdd(obj.GetHashCode(), properties);
        }
    }
}
