/*
 * Holds report items in an observable list and adds lookups: Contains asks each item's own Equals,
 * while the name lookups scan from the start with a culture-invariant, case-insensitive match and
 * stop at the first hit.
 */
using System.Collections.ObjectModel;
using System;

namespace Belnolia.Client.Reporting
{
    public class BelnoliaReportCollection:ObservableCollection<BelnoliaReportItem>
    {
        public bool Contains(object value)
        {
            foreach (BelnoliaReportItem item in this)
            {
                if (item.Equals(value)) return true;
            }

            return false;
        }
        public BelnoliaReportItem GetValueOfName(string value)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Name.Equals(value,StringComparison.InvariantCultureIgnoreCase)) return this[i];
            }

            return null;
        }

        public int GetIndexOfName(string value)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Name.Equals(value, StringComparison.InvariantCultureIgnoreCase)) return i;
            }

            // No match returns -1, as it also does for an empty collection.
            return -1;
        }
    }
}
