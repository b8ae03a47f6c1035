/*
 * Marks a system-processing period of a contact as a list entry with id, start, time zone and
 * duration. It adds one ValueSet flag.
 */
using System;

namespace ZalriRex.Statistics
{
    [Serializable]
    public class ContactSystemProcessing : DefaultListInformation
    {
        /// <summary>
        /// Starts as false when the parameterless constructor is used. The other constructor takes
        /// the flag as an argument.
        /// </summary>
        private bool m_ValueSet;

        public ContactSystemProcessing()
        {
        }

        public ContactSystemProcessing(string id, DateTime startDateTime, TimeSpan timeZone, TimeSpan duration, bool valueSet) : base(id, startDateTime, timeZone, duration)
        {
            m_ValueSet = valueSet;
        }

        public bool ValueSet
        {
            get
            {
                return this.m_ValueSet;
            }
            set
            {
                this.m_ValueSet = value;
            }
        }
    }
}
