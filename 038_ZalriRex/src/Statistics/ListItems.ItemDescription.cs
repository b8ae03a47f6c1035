/*
 * Specializes the list to ItemDescription entries and applies the plain change rule, with no
 * minimum duration and no data text. The first value opens the timeline, equal values are ignored,
 * and each differing value closes the current entry into History with its rounded duration and
 * returns true.
 */
using System;
using System.Security.Cryptography;


namespace ZalriRex.Statistics
{
    [Serializable]
    public class ListItems<T> : ListItems<ItemDescription<T>, T>
    {
        public ListItems()
        {
            this.Init();
        }

        private void Init()
        {

        }

        public override bool ValueChange(T newValue, DateTime changeTime, TimeSpan timeZone)
        {
            if (m_Current == null)
            {
                m_Current = new ItemDescription<T>(newValue, changeTime, new System.TimeSpan(), timeZone);
                TimeLineDuration = new Duration(changeTime);
                return false;
            }
            if (m_Current.Value.Equals(newValue))
            {
                return false;
            }
            m_Previous = m_Current;
            m_Current = new ItemDescription<T>(newValue, changeTime, new System.TimeSpan(), timeZone);
            m_Previous.Duration = TimeLineDuration.Add(changeTime);
            History.Add(m_Previous);
            return true;
        }
    }
}
