/*
 * A List that ignores an item already present, using Contains with default equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belnolia.Applications
{
    public class UniqueList<T> : System.Collections.Generic.List<T>
    {
        public UniqueList()
        {
        }
        public void Add(T item)
        {
            // Contains scans the list, so each Add costs O(n).
            if (!this.Contains(item))
            {
                base.Add(item);
            }
        }
    }
}
