/*
 * Holds the statistics and parameters kept for each queue. QueueHistory stores counts paired with
 * TimeSpan values, plus service-level figures. As in the real-time entities, each setter raises
 * the inherited Update flag on change and lifts a matching high-water mark, which the Peak getters
 * return and then reset to the current value. Queue holds the identifying parameters of one queue
 * and owns one QueueRealTime and one QueueHistory, both created in its constructor.
 * ResetStatistics swaps both for fresh instances.
 */
using System;

namespace ZalriRex.Statistics
{
	/// <summary>
	/// History entities for queue.
	/// </summary>
	[Serializable]
	[ZalriRex.Supervision.DispatcherSerializable( KeyName = "@@History", Prefix="History" )]
	public class QueueHistory : SupervisionBaseClass
	{
		#region Fields

		/// <summary>
		/// Each count is paired with a TimeSpan. Both halves have their own peak, tracked
		/// separately, so a peak count and a peak time may come from different updates.
		/// </summary>
		private int m_Received;
		private TimeSpan m_ReceivedTime;

		private int m_Processed;
		private TimeSpan m_ProcessedTime;

		private int m_ProcessedDirect;
		private TimeSpan m_ProcessedDirectTime;

		private int m_ProcessedWaiting;
		private TimeSpan m_ProcessedWaitingTime;

		private int m_ProcessedOverflow;
		private TimeSpan m_ProcessedOverflowTime;

		private int m_Abandoned;
		private TimeSpan m_AbandonedTime;

		/// <summary>
		/// These two carry the same peak handling as the pairs above, so PeakMaxQueueSize is the
		/// highest MaxQueueSize assigned since the last read.
		/// </summary>
		private int m_MaxQueueSize;
		private TimeSpan m_MaxWaitingTime;

		/// <summary>
		/// The peaks start at 0 and TimeSpan.Zero. A negative count or a negative TimeSpan never
		/// raises them until a read resets them to the current value.
		/// </summary>
		private int m_PeakReceived;
		private TimeSpan m_PeakReceivedTime;

		private int m_PeakProcessed;
		private TimeSpan m_PeakProcessedTime;

		private int m_PeakProcessedDirect;
		private TimeSpan m_PeakProcessedDirectTime;

		private int m_PeakProcessedWaiting;
		private TimeSpan m_PeakProcessedWaitingTime;

		private int m_PeakProcessedOverflow;
		private TimeSpan m_PeakProcessedOverflowTime;

		private int m_PeakAbandoned;
		private TimeSpan m_PeakAbandonedTime;

		private int m_PeakMaxQueueSize;
		private TimeSpan m_PeakMaxWaitingTime;


		/// <summary>
		/// All three service-level values are ints, including the two named as ratios.
		/// </summary>
		private int m_Sla_HandledInTime;
		private int m_Sla_RatioToHandle;
		private int m_Sla_RatioHandledInTime;


		/// <summary>
		/// The two ratio peaks are doubles while their current values are ints. The int is widened
		/// when compared and when reset, so these peaks only ever hold whole numbers.
		/// </summary>
		private int m_PeakSla_HandledInTime;
		private double m_PeakSla_RatioToHandle;
		private double m_PeakSla_RatioHandledInTime;


		#endregion

		#region Constructors

		/// <summary>
		///	Default constructor
		/// </summary>
		public QueueHistory()
		{
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Queue received
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int Received
		{
			get
			{
				return m_Received;
			}
			set
			{
				// The change check runs before the store, so setting the same count twice raises
				// Update only the first time it differs.
				if( m_Received != value )
				{
					Update = true;
				}
				m_Received = value; 
				if( m_PeakReceived < value )
				{
					m_PeakReceived = value;
				}
			}
		}

		/// <summary>
		/// Queue received time
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public TimeSpan ReceivedTime
		{
			get
			{
				return m_ReceivedTime;
			}
			set
			{
				// TimeSpan equality compares durations, so a value equal in ticks counts as
				// unchanged and does not raise Update.
				if( m_ReceivedTime != value )
				{
					Update = true;
				}
				m_ReceivedTime = value; 
				// TimeSpan comparison is by length. Setting 00:05, then 00:12, then 00:08 leaves
				// the current value at 00:08 and the peak at 00:12.
				if( m_PeakReceivedTime < value )
				{
					m_PeakReceivedTime = value;
				}
			}
		}


		/// <summary>
		/// Queue processed
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int Processed
		{
			get
			{
				return m_Processed;
			}
			set
			{
				if( m_Processed != value )
				{
					Update = true;
				}
				m_Processed = value; 
				if( m_PeakProcessed < value )
				{
					m_PeakProcessed = value;
				}
			}
		}

		/// <summary>
		/// Queue processed time
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public TimeSpan ProcessedTime
		{
			get
			{
				return m_ProcessedTime;
			}
			set
			{
				if( m_ProcessedTime != value )
				{
					Update = true;
				}
				m_ProcessedTime = value; 
				if( m_PeakProcessedTime < value )
				{
					m_PeakProcessedTime = value;
				}
			}
		}


		/// <summary>
		/// Queue processedDirect
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int ProcessedDirect
		{
			get
			{
				return m_ProcessedDirect;
			}
			set
			{
				if( m_ProcessedDirect != value )
				{
					Update = true;
				}
				m_ProcessedDirect = value; 
				if( m_PeakProcessedDirect < value )
				{
					m_PeakProcessedDirect = value;
				}
			}
		}

		/// <summary>
		/// Queue processedDirect time
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public TimeSpan ProcessedDirectTime
		{
			get
			{
				return m_ProcessedDirectTime;
			}
			set
			{
				if( m_ProcessedDirectTime != value )
				{
					Update = true;
				}
				m_ProcessedDirectTime = value; 
				if( m_PeakProcessedDirectTime < value )
				{
					m_PeakProcessedDirectTime = value;
				}
			}
		}


		/// <summary>
		/// Queue processedWaiting
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int ProcessedWaiting
		{
			get
			{
				return m_ProcessedWaiting;
			}
			set
			{
				if( m_ProcessedWaiting != value )
				{
					Update = true;
				}
				m_ProcessedWaiting = value; 
				if( m_PeakProcessedWaiting < value )
				{
					m_PeakProcessedWaiting = value;
				}
			}
		}

		/// <summary>
		/// Queue processedWaiting time
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public TimeSpan ProcessedWaitingTime
		{
			get
			{
				return m_ProcessedWaitingTime;
			}
			set
			{
				if( m_ProcessedWaitingTime != value )
				{
					Update = true;
				}
				m_ProcessedWaitingTime = value; 
				if( m_PeakProcessedWaitingTime < value )
				{
					m_PeakProcessedWaitingTime = value;
				}
			}
		}


		/// <summary>
		/// Queue processedOverflow
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int ProcessedOverflow
		{
			get
			{
				return m_ProcessedOverflow;
			}
			set
			{
				if( m_ProcessedOverflow != value )
				{
					Update = true;
				}
				m_ProcessedOverflow = value; 
				if( m_PeakProcessedOverflow < value )
				{
					m_PeakProcessedOverflow = value;
				}
			}
		}

		/// <summary>
		/// Queue processedOverflow time
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public TimeSpan ProcessedOverflowTime
		{
			get
			{
				return m_ProcessedOverflowTime;
			}
			set
			{
				if( m_ProcessedOverflowTime != value )
				{
					Update = true;
				}
				m_ProcessedOverflowTime = value; 
				if( m_PeakProcessedOverflowTime < value )
				{
					m_PeakProcessedOverflowTime = value;
				}
			}
		}


		/// <summary>
		/// Queue abandoned
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int Abandoned
		{
			get
			{
				return m_Abandoned;
			}
			set
			{
				if( m_Abandoned != value )
				{
					Update = true;
				}
				m_Abandoned = value; 
				if( m_PeakAbandoned < value )
				{
					m_PeakAbandoned = value;
				}
			}
		}

		/// <summary>
		/// Queue abandoned time
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public TimeSpan AbandonedTime
		{
			get
			{
				return m_AbandonedTime;
			}
			set
			{
				if( m_AbandonedTime != value )
				{
					Update = true;
				}
				m_AbandonedTime = value; 
				if( m_PeakAbandonedTime < value )
				{
					m_PeakAbandonedTime = value;
				}
			}
		}

		

		/// <summary>
		/// Queue GetMaxQueueSize
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int MaxQueueSize
		{
			get
			{
				return m_MaxQueueSize;
			}
			set
			{
				if( m_MaxQueueSize != value )
				{
					Update = true;
				}
				m_MaxQueueSize = value; 
				// MaxQueueSize is stored as given and is not compared with the current value, so a
				// smaller assignment lowers it while its peak stays high.
				if( m_PeakMaxQueueSize < value )
				{
					m_PeakMaxQueueSize = value;
				}
			}
		}

		/// <summary>
		/// Queue GetMaxWaitingTime
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public TimeSpan MaxWaitingTime
		{
			get
			{
				return m_MaxWaitingTime;
			}
			set
			{
				if( m_MaxWaitingTime != value )
				{
					Update = true;
				}
				m_MaxWaitingTime = value; 
				if( m_PeakMaxWaitingTime < value )
				{
					m_PeakMaxWaitingTime = value;
				}
			}
		}




		/// <summary>
		/// Queue Sla_HandledInTime
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int Sla_HandledInTime
		{
			get
			{
				return m_Sla_HandledInTime;
			}
			set
			{
				if( m_Sla_HandledInTime != value )
				{
					Update = true;
				}
				m_Sla_HandledInTime = value; 
				if( m_PeakSla_HandledInTime < value )
				{
					m_PeakSla_HandledInTime = value;
				}
			}
		}

		/// <summary>
		/// Queue Sla_RatioToHandle
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int Sla_RatioToHandle
		{
			get
			{
				return m_Sla_RatioToHandle;
			}
			set
			{
				if( m_Sla_RatioToHandle != value )
				{
					Update = true;
				}
				m_Sla_RatioToHandle = value; 
				// The int value is converted to double for this comparison and then stored in the
				// double peak.
				if( m_PeakSla_RatioToHandle < value )
				{
					m_PeakSla_RatioToHandle = value;
				}
			}
		}

		/// <summary>
		/// Queue Sla_RatioHandledInTime
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int Sla_RatioHandledInTime
		{
			get
			{
				return m_Sla_RatioHandledInTime;
			}
			set
			{
				if( m_Sla_RatioHandledInTime != value )
				{
					Update = true;
				}
				m_Sla_RatioHandledInTime = value; 
				if( m_PeakSla_RatioHandledInTime < value )
				{
					m_PeakSla_RatioHandledInTime = value;
				}
			}
		}



		/// <summary>
		/// Queue GetPeakReceived
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakReceived
		{
			get
			{
				// Read and reset: this returns the highest Received since the previous read, then
				// drops the mark to the current value. An immediate second read returns the
				// current count.
				int retV = m_PeakReceived;
				m_PeakReceived = m_Received;
				return retV;
			}
		}

		/// <summary>
		/// Queue GetPeakReceivedTime
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public TimeSpan PeakReceivedTime
		{
			get
			{
				// The TimeSpan peaks reset the same way. A TimeSpan is a value type, so retV keeps
				// the old peak after the field is overwritten.
				TimeSpan retV = m_PeakReceivedTime;
				m_PeakReceivedTime = m_ReceivedTime;
				return retV;
			}
		}

		/// <summary>
		/// Queue GetPeakProcessed
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakProcessed
		{
			get
			{
				int retV = m_PeakProcessed;
				m_PeakProcessed = m_Processed;
				return retV;
			}
		}

		/// <summary>
		/// Queue GetPeakProcessedTime
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public TimeSpan PeakProcessedTime
		{
			get
			{
				TimeSpan retV = m_PeakProcessedTime;
				m_PeakProcessedTime = m_ProcessedTime;
				return retV;
			}
		}



		/// <summary>
		/// Queue GetPeakProcessedDirect
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakProcessedDirect
		{
			get
			{
				int retV = m_PeakProcessedDirect;
				m_PeakProcessedDirect = m_ProcessedDirect;
				return retV;
			}
		}

		/// <summary>
		/// Queue GetPeakProcessedDirectTime
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public TimeSpan PeakProcessedDirectTime
		{
			get
			{
				TimeSpan retV = m_PeakProcessedDirectTime;
				m_PeakProcessedDirectTime = m_ProcessedDirectTime;
				return retV;
			}
		}

		/// <summary>
		/// Queue GetPeakProcessedWaiting
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakProcessedWaiting
		{
			get
			{
				int retV = m_PeakProcessedWaiting;
				m_PeakProcessedWaiting = m_ProcessedWaiting;
				return retV;
			}
		}

		/// <summary>
		/// Queue GetPeakProcessedWaitingTime
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public TimeSpan PeakProcessedWaitingTime
		{
			get
			{
				TimeSpan retV = m_PeakProcessedWaitingTime;
				m_PeakProcessedWaitingTime = m_ProcessedWaitingTime;
				return retV;
			}
		}



		/// <summary>
		/// Queue GetPeakProcessedOverflow
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakProcessedOverflow
		{
			get
			{
				int retV = m_PeakProcessedOverflow;
				m_PeakProcessedOverflow = m_ProcessedOverflow;
				return retV;
			}
		}

		/// <summary>
		/// Queue GetPeakProcessedOverflowTime
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public TimeSpan PeakProcessedOverflowTime
		{
			get
			{
				TimeSpan retV = m_PeakProcessedOverflowTime;
				m_PeakProcessedOverflowTime = m_ProcessedOverflowTime;
				return retV;
			}
		}



		/// <summary>
		/// Queue GetPeakAbandoned
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakAbandoned
		{
			get
			{
				int retV = m_PeakAbandoned;
				m_PeakAbandoned = m_Abandoned;
				return retV;
			}
		}

		/// <summary>
		/// Queue GetPeakAbandonedTime
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public TimeSpan PeakAbandonedTime
		{
			get
			{
				TimeSpan retV = m_PeakAbandonedTime;
				m_PeakAbandonedTime = m_AbandonedTime;
				return retV;
			}
		}



		/// <summary>
		/// Queue GetPeakGetMaxQueueSize
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakMaxQueueSize
		{
			get
			{
				int retV = m_PeakMaxQueueSize;
				m_PeakMaxQueueSize = m_MaxQueueSize;
				return retV;
			}
		}

		/// <summary>
		/// Queue GetPeakGetMaxWaitingTime
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public TimeSpan PeakMaxWaitingTime
		{
			get
			{
				TimeSpan retV = m_PeakMaxWaitingTime;
				m_PeakMaxWaitingTime = m_MaxWaitingTime;
				return retV;
			}
		}



		/// <summary>
		/// Queue GetPeakSla_HandledInTime
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField()]
		public int PeakSla_HandledInTime
		{
			// These three Sla peak getters carry a DispatcherSerializableField without
			// PeakValue=true, unlike the other peak getters here. The getter still resets the mark
			// on every read.
			get
			{
				int retV = m_PeakSla_HandledInTime;
				m_PeakSla_HandledInTime = m_Sla_HandledInTime;
				return retV;
			}
		}

		/// <summary>
		/// Queue GetPeakSla_RatioToHandle
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField()]
		public double PeakSla_RatioToHandle
		{
			get
			{
				// This returns the widened int peak as a double and then resets the peak to the
				// current int ratio.
				double retV = m_PeakSla_RatioToHandle;
				m_PeakSla_RatioToHandle = m_Sla_RatioToHandle;
				return retV;
			}
		}

		/// <summary>
		/// Queue GetPeakSla_RatioHandledInTime
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField()]
		public double PeakSla_RatioHandledInTime
		{
			get
			{
				// This is the last peak. It follows the same read-and-reset steps as the Sla peak
				// above.
				double retV = m_PeakSla_RatioHandledInTime;
				m_PeakSla_RatioHandledInTime = m_Sla_RatioHandledInTime;
				return retV;
			}
		}


		#endregion
	}


	/// <summary>
	/// Parameters entities for queue.
	/// </summary>
	[Serializable]
	[ZalriRex.Supervision.DispatcherSerializable(KeyName="@@Parameters")]
	public class Queue : SupervisionBaseClass
	{
		#region Fields

		/// <summary>
		/// These are the identifying parameters. The string setters use the string inequality
		/// operator, which compares contents, but null and "" still count as different values.
		/// </summary>
		private string m_Id;
		private string m_Description;
		/// <summary>
		/// A new Queue is an InboundTask until Type is assigned.
		/// </summary>
		private ZalriRex.Data.QueueType m_Type = ZalriRex.Data.QueueType.InboundTask;
		/// <summary>
		/// These child statistics objects are owned by this Queue and replaced by ResetStatistics.
		/// Their properties carry no DispatcherSerializableField, and their setters do not touch
		/// Update.
		/// </summary>
		private QueueRealTime m_RealTime;
		private QueueHistory m_History;
		private string m_GroupKey;
		/// <summary>
		/// This one starts as "" while m_GroupKey starts as null, so assigning "" to SupGroup on a
		/// new Queue does not raise Update, but assigning "" to GroupKey does.
		/// </summary>
		private string m_SupGroupKey = "";

		#endregion

		#region Constructors

		/// <summary>
		///	Default constructor
		/// </summary>
		public Queue()
		{
			// Both children exist from construction, so RealTime and History are non-null on a
			// fresh Queue until a caller assigns null.
			m_RealTime = new QueueRealTime();
			m_History = new QueueHistory();
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Id property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public string Id
		{
			get
			{
				return m_Id;
			}
			set
			{
				// Setting the same Id again leaves Update as it was. A different Id, including
				// null, raises it.
				if( m_Id != value )
				{
					Update = true;
				}
				m_Id = value;
			}
		}

		/// <summary>
		/// Description property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public string Description
		{
			get
			{
				return m_Description;
			}
			set
			{
				if( m_Description != value )
				{
					Update = true;
				}
				m_Description = value;
			}
		}

		/// <summary>
		/// GroupKey property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public string GroupKey
		{
			get
			{
				return m_GroupKey;
			}
			set
			{
				if( m_GroupKey != value )
				{
					Update = true;
				}
				m_GroupKey = value;
			}
		}

		/// <summary>
		/// SupGroup property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public string SupGroup
		{
			get
			{
				return m_SupGroupKey;
			}
			set
			{
				// The comparison is against m_SupGroupKey, which starts as "", so the first
				// assignment of "" counts as no change.
				if( m_SupGroupKey != value )
				{
					Update = true;
				}
				m_SupGroupKey = value;
			}
		}

		/// <summary>
		/// Type property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public ZalriRex.Data.QueueType Type
		{
			get
			{
				return m_Type;
			}
			set
			{
				// Enum values compare by their underlying value, so only a different QueueType
				// raises Update.
				if( m_Type != value )
				{
					Update = true;
				}
				m_Type = value;
			}
		}

		/// <summary>
		/// RealTime property
		/// </summary>
		public QueueRealTime RealTime
		{
			get
			{
				return m_RealTime;
			}
			set
			{
				// Any value is accepted here, including null. Replacing the child does not raise
				// Update on this Queue.
				m_RealTime = value;
			}
		}

		/// <summary>
		/// History property
		/// </summary>
		public QueueHistory History
		{
			get
			{
				return m_History;
			}
			set
			{
				// As with RealTime, the new object replaces the old one without copying its values
				// or peaks.
				m_History = value;
			}
		}

		/// <summary>
		/// All current values and peaks are discarded by replacing both children rather than
		/// zeroing them. Code that still holds the old RealTime or History reference keeps reading
		/// the old objects. This method does not raise Update.
		/// </summary>
		internal void ResetStatistics()
		{
			m_RealTime = new QueueRealTime();
			m_History = new QueueHistory();
		}
		#endregion
	}
}
