/*
 * Base store for a value's timeline: the current entry, the last closed one, the closed History,
 * and a shared Duration that subclasses create on the first change and advance when they close
 * entries. Both ValueChange overloads do nothing here and return false, so a subclass overrides
 * the one its callers use.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ZalriRex.Data;

namespace ZalriRex.Statistics
{
    [Serializable]
    public class ListItems<Titem, Tvalue> where Titem : new()
    {
        private List<Titem> m_History;
        protected Titem m_Previous; 
        protected Titem m_Current;
        private Duration m_TimeLineDuration;

        public ListItems()
        {
            this.Init();
        }

        private void Init()
        {
            m_History = new List<Titem>();
        }

        public List<Titem> History
        {
            get { return m_History; }
            set { m_History = value; }
        }

        public Titem Previous
        {
            get 
            {
                // An unset slot yields a new default instance rather than null, and that instance
                // is not stored, so changes made to it are not kept.
                if (m_Previous == null)
                {
                    return (Titem)Activator.CreateInstance(typeof(Titem));
                }
                return m_Previous; 
            }
            set { m_Previous = value; }
        }

        public Titem Current
        {
            get 
            {
                if (m_Current == null)
                {
                    return (Titem)Activator.CreateInstance(typeof(Titem));
                }
                return m_Current; 
            }
            set { m_Current = value; }
        }

        /// <summary>
        /// Stays null until it is set, as the subclasses do on their first ValueChange.
        /// </summary>
        public Duration TimeLineDuration
        {
            get { return m_TimeLineDuration; }
            set { m_TimeLineDuration = value; }
        }

        public virtual bool ValueChange(Tvalue newValue, DateTime changeTime, TimeSpan timeZone)
        {
            return false;
        }
        public virtual bool ValueChange(Tvalue newValue, DateTime changeTime, TimeSpan timeZone, string data)
        {
            return false;
        }
    }
}
