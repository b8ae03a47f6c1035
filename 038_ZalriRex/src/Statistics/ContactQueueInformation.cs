/*
 * Holds the data from one queuing period of a contact. This covers the actual and broadcast queue
 * position and estimated wait, the queue reason and type, the overflow and abandon flags, whether
 * the SLA time was met, and message counts. The constructor sets sequence, reason and queue type,
 * and every other member is a settable field with no checks.
 */
using System;
using ZalriRex.Data;

namespace ZalriRex.Statistics
{
	[Serializable]
	public class ContactQueueInformation : DefaultListInformation
	{
		/// <summary>
		/// The default of 1 is always replaced by the constructor's sequence argument. Any value,
		/// including 0 or negatives, is stored unchanged.
		/// </summary>
		private int m_Sequence = 1;
		private int m_QueuePostion;
		private int m_QueueEstWaiting;
		/// <summary>
		/// The broadcast position and wait are kept separately from QueuePostion and
		/// QueueEstWaiting, so the figures announced to the contact can differ from the computed
		/// ones.
		/// </summary>
		private int m_BroadcastedQueuePosition;
		private int m_BroadcastedQueueEstWaiting;
		/// <summary>
		/// The flags Abandoned, IsToOverflow and RespectingSLATime start as false, and the counters
		/// start at 0, until a caller sets them.
		/// </summary>
		private bool m_IsToOverflow;
        private QueueReason m_Reason;
		private QueueType m_QueueType;
		private int m_Adjustment;
		private bool m_Abandoned;
		private bool m_RespectingSLATime;
		private int m_MsgReceived;
		private int m_MsgSend;

		public ContactQueueInformation(string id, DateTime startDateTime, TimeSpan timeZone, TimeSpan duration, int sequence, QueueReason reason, QueueType queueType) : base(id, startDateTime, timeZone, duration)
		{
			this.m_Sequence = sequence;
			this.m_Reason = reason;
			this.m_QueueType = queueType;
		}

		public int Sequence
		{
			get
			{
				return this.m_Sequence;
			}
			set
			{
				this.m_Sequence = value;
			}
		}

		/// <summary>
		/// The name is spelled as QueuePostion, and callers must use that spelling.
		/// </summary>
		public int QueuePostion
		{
			get
			{
				return this.m_QueuePostion;
			}
			set
			{
				this.m_QueuePostion = value;
			}
		}

		public int QueueEstWaiting
		{
			get
			{
				return this.m_QueueEstWaiting;
			}
			set
			{
				this.m_QueueEstWaiting = value;
			}
		}

		public int BroadcastedQueuePosition
		{
			get
			{
				return this.m_BroadcastedQueuePosition;
			}
			set
			{
				this.m_BroadcastedQueuePosition = value;
			}
		}

		public int BroadcastedQueueEstWaiting
		{
			get
			{
				return this.m_BroadcastedQueueEstWaiting;
			}
			set
			{
				this.m_BroadcastedQueueEstWaiting = value;
			}
		}

		public bool IsToOverflow
		{
			get
			{
				return this.m_IsToOverflow;
			}
			set
			{
				this.m_IsToOverflow = value;
			}
		}

		public QueueReason Reason
		{
			get
			{
				return this.m_Reason;
			}
			set
			{
				this.m_Reason = value;
			}
		}

		public QueueType QueueType
		{
			get
			{
				return this.m_QueueType;
			}
			set
			{
				this.m_QueueType = value;
			}
		}

		public int Adjustment
		{
			get
			{
				return this.m_Adjustment;
			}
			set
			{
				this.m_Adjustment = value;
			}
		}

		public bool Abandoned
		{
			get
			{
				return this.m_Abandoned;
			}
			set
			{
				this.m_Abandoned = value;
			}
		}

		public bool RespectingSLATime
		{
			get
			{
				return this.m_RespectingSLATime;
			}
			set
			{
				this.m_RespectingSLATime = value;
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
	}
}
