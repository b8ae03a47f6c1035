/*
 * Collects the information from one IVR session on a contact. This includes its type, end state,
 * message counts, whether it runs as a post-processor, and a list of property/value items. The
 * constructor seeds the list with a first property, and AddProperty appends further ones with
 * their own timestamps.
 */
using System;
using ZalriRex.Data;

namespace ZalriRex.Statistics
{
	[Serializable]
	public class ContactIvrInformation : DefaultListInformation
	{
		private int m_EndState;
		private ContactIvrInfoList m_IvrInfoList;
		private bool m_IsPostProcessor;
		private IvrType m_IvrType;
		private int m_MsgReceived;
		private int m_MsgSend;

		public ContactIvrInformation(string id, DateTime startDateTime, TimeSpan timeZone, TimeSpan duration, string property, string value, bool isPostProcessor, IvrType type) : base(id, startDateTime, timeZone, duration)
		{
			m_IsPostProcessor = isPostProcessor;
			m_IvrInfoList = new ContactIvrInfoList();
			// The first property is stored at the session start time with a zero duration, so the
			// list is never empty after construction.
			m_IvrInfoList.ValueChange(new ContactIvrInfoItem(property, value, startDateTime, TimeSpan.Zero, timeZone));
			m_IvrType = type;
		}

		/// <summary>
		/// Read-only because the list is created once in the constructor, and callers add entries
		/// through AddProperty.
		/// </summary>
		public ContactIvrInfoList IvrInfoList
		{
			get
			{
				return this.m_IvrInfoList;
			}
		}

		public int EndState
		{
			get
			{
				return this.m_EndState;
			}
			set
			{
				this.m_EndState = value;
			}
		}

		public bool IsPostProcessor
		{
			get
			{
				return this.m_IsPostProcessor;
			}
			set
			{
				this.m_IsPostProcessor = value;
			}
		}

		public IvrType IvrType
		{
			get
			{
				return this.m_IvrType;
			}
			set
			{
				this.m_IvrType = value;
			}
		}

		public int MsgReceived
		{
			get
			{
				return this.m_MsgReceived;
			}
			set
			{
				this.m_MsgReceived = value;
			}
		}

		public int MsgSend
		{
			get
			{
				return this.m_MsgSend;
			}
			set
			{
				this.m_MsgSend = value;
			}
		}

		/// <summary>
		/// Each added property gets a zero duration. Only its timestamp and time zone offset place
		/// it in time.
		/// </summary>
		public void AddProperty(string property, string value, DateTime dateTime, TimeSpan timeZoneOffset)
		{
			m_IvrInfoList.ValueChange(new ContactIvrInfoItem(property, value, dateTime, TimeSpan.Zero, timeZoneOffset));
		}
	}
}
