/*
 * Keeps extension functions in a keyed collection whose key is the lower-cased name, so names
 * differing only in case share one key. Adding a second item with the same key throws. Contains
 * and Remove by item look up that same key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Belnolia.Applications.AgentExtensions
{
    class ExtensionFunctions : KeyedCollection<string, IExtensionFunction>
    {
        public ExtensionFunctions()
        {
        }

        protected override string GetKeyForItem(IExtensionFunction item)
        {
            return item.Name.ToLowerInvariant();
        }

        new public bool Contains(IExtensionFunction extension)
        {
            return base.Contains(GetKeyForItem(extension));
        }

        new public bool Remove(IExtensionFunction extension)
        {
            return base.Remove(GetKeyForItem(extension));
        }
    }
}
