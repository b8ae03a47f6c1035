/*
 * Serializable record of a reconnection during a contact. It holds the destination, originator,
 * recording id and last recording suffix, along with the time, time zone, end reason and saved
 * flag. It holds data only, and each property reads or writes one field with no checks.
 */
using System;

namespace ZalriRex.Statistics
{
	[Serializable]
	public class ContactReconnectItem
	{
		private System.TimeSpan m_TimeZone;
		private string m_Destination = "";
		/// <summary>
		/// Holds DateTime.MaxValue until assigned, so an unset reconnect time can be told apart
		/// from a real one.
		/// </summary>
		private System.DateTime m_DateTimeValue = System.DateTime.MaxValue;
		private bool m_IsSaved;
		/// <summary>
		/// A plain int starting at 0. Its meaning is fixed by the code that writes it.
		/// </summary>
		private int m_EndReason;
		private System.DateTime m_ConferenceStart = System.DateTime.MaxValue;
		private string _Originator = "";
		private string _RecordingId = "";
        /// <summary>
        /// Like the other strings, this starts empty rather than null.
        /// </summary>
        private string _LastRecordingSuffix = "";

		public ContactReconnectItem()
		{
		}

        /// <summary>
        /// Stored separately from RecordingId and returned unchanged.
        /// </summary>
        public string LastRecordingSuffix
        {
            get
            {
                return _LastRecordingSuffix;
            }
            set
            {
                _LastRecordingSuffix = value;
            }
        }

        public string RecordingId
        {
            get
            {
                return _RecordingId;
            }
            set
            {
                _RecordingId = value;
            }
        }

		public string Destination
		{
			get
			{
				return this.m_Destination;
			}
			set
			{
				this.m_Destination = value;
			}
		}

        public System.DateTime DateTimeValue
        {
            get
            {
                return this.m_DateTimeValue;
            }
            set
            {
                this.m_DateTimeValue = value;
            }
        }

		public System.TimeSpan TimeZone
		{
			get
			{
				return this.m_TimeZone;
			}
			set
			{
				this.m_TimeZone = value;
			}
		}

		public string Originator
		{
			get
			{
				return this._Originator;
			}
			set
			{
				this._Originator = value;
			}
		}

		public bool IsSaved
		{
			get
			{
				return this.m_IsSaved;
			}
			set
			{
				this.m_IsSaved = value;
			}
		}

		public int EndReason
		{
			get
			{
				return this.m_EndReason;
			}
			set
			{
				this.m_EndReason = value;
			}
		}
	}
}
