/*
 * Serializable record of one consultation made during a contact: destination, originator,
 * recording id, timing and outcome flags. It holds data only, and every member is a plain field
 * behind a get/set property with no checks.
 */
using System;

namespace ZalriRex.Statistics
{
	[Serializable]
	public class ContactConsultItem
	{
		private System.TimeSpan m_TimeZone;
		private string m_Destination = "";
		/// <summary>
		/// Like ConferenceStart and ConnectDateTimeValue, this holds DateTime.MaxValue until
		/// assigned. That lets readers tell a time that was never set from a real one.
		/// </summary>
		private System.DateTime m_DateTimeValue = System.DateTime.MaxValue;
		/// <summary>
		/// The duration fields are plain ints starting at 0. Their unit is fixed by whoever writes
		/// them, not by this class.
		/// </summary>
		private int m_ConferenceDuration;
		private bool m_Transfered;
		private int m_ConsultDuration;
		private bool m_IsSaved;
		private bool m_IsForward;
		private System.DateTime m_ConferenceStart = System.DateTime.MaxValue;
		private bool m_DestinationIsInternal;
		/// <summary>
		/// Backs the Connected property.
		/// </summary>
		private bool _Connteced;
		private int m_DiallingDuration;
		private System.DateTime _ConnectDateTimeValue = System.DateTime.MaxValue;
		private string _Originator = "";
		private string _RecordingId = "";
		/// <summary>
		/// Starts at -1 rather than 0, so a consultation with no recorded first agent action is
		/// distinct from index or code 0.
		/// </summary>
		private int m_FirstConsultedAgentAction = -1;

		public ContactConsultItem()
		{

		}

        /// <summary>
        /// Like Destination and Originator, this starts as an empty string, not null, so it can be
        /// read without a null check until a caller assigns null.
        /// </summary>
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

		public System.DateTime ConferenceStart
		{
			get
			{
				return this.m_ConferenceStart;
			}
			set
			{
				this.m_ConferenceStart = value;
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

		public int DiallingDuration
		{
			get
			{
				return this.m_DiallingDuration;
			}
			set
			{
				this.m_DiallingDuration = value;
			}
		}

		public int ConferenceDuration
		{
			get
			{
				return this.m_ConferenceDuration;
			}
			set
			{
				this.m_ConferenceDuration = value;
			}
		}

		public bool Transfered
		{
			get
			{
				return this.m_Transfered;
			}
			set
			{
				this.m_Transfered = value;
			}
		}

		public int ConsultDuration
		{
			get
			{
				return this.m_ConsultDuration;
			}
			set
			{
				this.m_ConsultDuration = value;
			}
		}

		/// <summary>
		/// Reads and writes the _Connteced field.
		/// </summary>
		public bool Connected
		{
			get
			{
				return this._Connteced;
			}
			set
			{
				this._Connteced = value;
			}
		}

        public System.DateTime ConnectDateTimeValue
        {
            get
            {
                return this._ConnectDateTimeValue;
            }
            set
            {
                this._ConnectDateTimeValue = value;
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

		public bool IsForward
		{
			get
			{
				return this.m_IsForward;
			}
			set
			{
				this.m_IsForward = value;
			}
		}

		/// <summary>
		/// Returns -1 until a value is assigned.
		/// </summary>
		public int FirstConsultedAgentAction
		{
			get
			{
				return this.m_FirstConsultedAgentAction;
			}
			set
			{
				this.m_FirstConsultedAgentAction = value;
			}
		}

		public bool DestinationIsInternal
		{
			get
			{
				return this.m_DestinationIsInternal;
			}
			set
			{
				this.m_DestinationIsInternal = value;
			}
		}
	}
}
