/*
 * Keeps the real-time contact counts for one inbound queue, and a peak for each count so a value
 * that briefly rose between two reads is not lost. Each setter stores the new value and raises the
 * inherited Update flag when the value changed; the ten NumericCustom setters skip that flag. The
 * setter then lifts the matching peak field if the new value is higher. Each Peak getter returns
 * the mark gathered since its previous read and then lowers it to the current value, so reading
 * changes state and a peak read twice gives two different answers. OldestEnqueue is tracked the
 * other way round: its peak keeps the smallest value seen.
 */
using System;

namespace ZalriRex.Statistics
{
	/// <summary>
	/// Real time entities for Contacts in Queue.
	/// </summary>
	[Serializable]
	[ZalriRex.Supervision.DispatcherSerializable(KeyName="@@RealTime", Prefix="RealTime")]
	public class InboundRealTime : SupervisionBaseClass
	{
		#region Fields

		/// <summary>
		/// Current values, written only through the setters below. Each one has a Peak twin further
		/// down that can only grow between two reads of its Peak getter.
		/// </summary>
		private int m_ActiveContacts;
		private int m_SystemPreprocessing;
		private int m_Closing;
		private int m_Ivr;

		/// <summary>
		/// Waiting follows the same change check and high-water rule as the other counts.
		/// </summary>
		private int m_Waiting;

		/// <summary>
		/// The four current counts below each have their own peak, tracked independently, so their
		/// peaks can come from different moments.
		/// </summary>
		private int m_Online;
		private int m_WrapUp;
		private int m_Transfer;
		private int m_Overflowing;

		/// <summary>
		/// AlertLevel is an int like the counts and gets the same peak handling, so its peak is the
		/// highest level set since the last read.
		/// </summary>
		private int m_AlertLevel;

		/// <summary>
		/// The ten custom values. Their setters lift the peaks like every other setter here, but
		/// they never set Update.
		/// </summary>
		private int m_NumericCustom1;
		private int m_NumericCustom2;
		private int m_NumericCustom3;
		private int m_NumericCustom4;
		private int m_NumericCustom5;
		private int m_NumericCustom6;
		private int m_NumericCustom7;
		private int m_NumericCustom8;
		private int m_NumericCustom9;
		private int m_NumericCustom10;


		/// <summary>
		/// High-water marks for AlertLevel and the custom values. As int fields they start at 0, so
		/// a value that only ever takes negative numbers leaves its peak at 0 until the first read
		/// resets the peak to the current value.
		/// </summary>
		private int m_PeakAlertLevel;
		private int m_PeakNumericCustom1;
		private int m_PeakNumericCustom2;
		private int m_PeakNumericCustom3;
		private int m_PeakNumericCustom4;
		private int m_PeakNumericCustom5;
		private int m_PeakNumericCustom6;
		private int m_PeakNumericCustom7;
		private int m_PeakNumericCustom8;
		private int m_PeakNumericCustom9;
		private int m_PeakNumericCustom10;


		/// <summary>
		/// Held as a long, not an int. Its peak keeps the smallest value seen, not the largest, and
		/// both fields start at the sentinel set in the constructor.
		/// </summary>
		private long m_OldestEnqueue;
		/// <summary>
		/// The three counts below are plain ints with the usual change check and high-water peak.
		/// </summary>
		private int m_AgentInReady;
		private int m_ContactMsgSend;
		private int m_ContactMsgReceived;

		/// <summary>
		/// Peaks of the main counts. The setters raise them, and the Peak getters read them and
		/// then reset them to the current value.
		/// </summary>
		private int m_PeakActiveContacts;
		private int m_PeakSystemPreprocessing;

		private int m_PeakClosing;
		private int m_PeakIvr;
		private int m_PeakWaiting;

		private int m_PeakOnline;
		private int m_PeakWrapUp;
		private int m_PeakTransfer;
		private int m_PeakOverflowing;

		/// <summary>
		/// Low-water mark of OldestEnqueue. The setter lowers it, and the getter resets it to the
		/// current value when read.
		/// </summary>
		private long m_PeakOldestEnqueue; 
		private int m_PeakAgentInReady;
		private int m_PeakContactMsgSend;
		private int m_PeakContactMsgReceived;

		#endregion

		#region Constructors

		/// <summary>
		///	Default constructor
		/// </summary>
		public InboundRealTime()
		{
			// Both fields start at the largest whole-second count a DateTime can hold, so the
			// first real value assigned to OldestEnqueue is below it and becomes the peak. With
			// the default 0, any positive value would leave the minimum stuck at 0.
			m_OldestEnqueue = DateTime.MaxValue.Ticks / TimeSpan.TicksPerSecond;
			m_PeakOldestEnqueue = DateTime.MaxValue.Ticks  / TimeSpan.TicksPerSecond;
		}

		#endregion

		#region Public properties

		/// <summary>
		/// ActiveContacts property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int ActiveContacts
		{
			get
			{
				return m_ActiveContacts;
			}
			set
			{
				// Only a real change raises Update. Assigning the same value again leaves the flag
				// as it was, and no setter here ever sets it back to false.
				if( m_ActiveContacts != value )
				{
					Update = true;
				}
				m_ActiveContacts = value;
				// The peak follows the highest value since the last PeakActiveContacts read. For
				// example, setting 3, then 7, then 4 leaves the current value at 4 and the peak at
				// 7.
				if( m_PeakActiveContacts < value )
				{
					m_PeakActiveContacts = value;
				}
			}
		}

		/// <summary>
		/// SystemPreprocessing property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int SystemPreprocessing
		{
			get
			{
				return m_SystemPreprocessing;
			}
			set
			{
				if( m_SystemPreprocessing != value )
				{
					Update = true;
				}
				m_SystemPreprocessing = value;
				if( m_PeakSystemPreprocessing < value )
				{
					m_PeakSystemPreprocessing = value;
				}
			}
		}

		/// <summary>
		/// Closing property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int Closing
		{
			get
			{
				return m_Closing;
			}
			set
			{
				if( m_Closing != value )
				{
					Update = true;
				}
				m_Closing = value;
				if( m_PeakClosing < value )
				{
					m_PeakClosing = value;
				}
			}
		}

		/// <summary>
		/// Ivr property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int Ivr
		{
			get
			{
				return m_Ivr;
			}
			set
			{
				// Ivr uses the same pattern: a change check on the old value first, then the
				// store, then the peak comparison against the new value.
				if( m_Ivr != value )
				{
					Update = true;
                }
                m_Ivr = value;
				if( m_PeakIvr < value )
				{
					m_PeakIvr = value;
				}
			}
		}

		/// <summary>
		/// Waiting property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int Waiting
		{
			get
			{
				return m_Waiting;
			}
			set
			{
				if( m_Waiting != value )
				{
					Update = true;
                }
                m_Waiting = value;
				if( m_PeakWaiting < value )
				{
					m_PeakWaiting = value;
				}
			}
		}



		/// <summary>
		/// Online property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int Online
		{
			get
			{
				return m_Online;
			}
			set
			{
				if( m_Online != value )
				{
					Update = true;
                }
                m_Online = value;
				if( m_PeakOnline < value )
				{
					m_PeakOnline = value;
				}
			}
		}

		/// <summary>
		/// WrapUp property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int WrapUp
		{
			get
			{
				return m_WrapUp;
			}
			set
			{
				if( m_WrapUp != value )
				{
					Update = true;
                }
                m_WrapUp = value;
				if( m_PeakWrapUp < value )
				{
					m_PeakWrapUp = value;
				}
			}
		}

		/// <summary>
		/// Overflowing property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int Overflowing
		{
			get
			{
				return m_Overflowing;
			}
			set
			{
				// The peak is compared after the store, so assigning a value equal to the peak
				// changes nothing there.
				if( m_Overflowing != value )
				{
					Update = true;
                }
                m_Overflowing = value;
				if( m_PeakOverflowing < value )
				{
					m_PeakOverflowing = value;
				}
			}
		}

		/// <summary>
		/// Transfer property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int Transfer
		{
			get
			{
				return m_Transfer;
			}
			set
			{
				if( m_Transfer != value )
				{
					Update = true;
                }
                m_Transfer = value;
				if( m_PeakTransfer < value )
				{
					m_PeakTransfer = value;
				}
			}
		}

		/// <summary>
		/// OldestEnqueue property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public long OldestEnqueue
		{
			get
			{
				return m_OldestEnqueue;
			}
			set
			{
				// The change check works as in the int setters, but the peak logic below is
				// reversed.
				if( m_OldestEnqueue != value )
				{
					Update = true;
                }
                m_OldestEnqueue = value;
				// This comparison is the opposite of the other setters, so the peak goes down.
				// Setting 120, then 90, then 150 leaves the current value at 150 and the peak at
				// 90.
				if( m_PeakOldestEnqueue > value )
				{
					m_PeakOldestEnqueue = value;
				}
			}
		}

		/// <summary>
		/// AgentInReady property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int AgentInReady
		{
			get
			{
				return m_AgentInReady;
			}
			set
			{
				if( m_AgentInReady != value )
				{
					Update = true;
                }
                m_AgentInReady = value;
				if( m_PeakAgentInReady < value )
				{
					m_PeakAgentInReady = value;
				}
			}
		}



		/// <summary>
		/// ContactMsgSend property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int ContactMsgSend
		{
			get
			{
				return m_ContactMsgSend;
			}
			set
			{
				if( m_ContactMsgSend != value )
				{
					Update = true;
                }
                m_ContactMsgSend = value;
				if( m_PeakContactMsgSend < value )
				{
					m_PeakContactMsgSend = value;
				}
			}
		}

		/// <summary>
		/// ContactMsgReceived property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int ContactMsgReceived
		{
			get
			{
				return m_ContactMsgReceived;
			}
			set
			{
				if( m_ContactMsgReceived != value )
				{
					Update = true;
                }
                m_ContactMsgReceived = value;
				if( m_PeakContactMsgReceived < value )
				{
					m_PeakContactMsgReceived = value;
				}
			}
		}



		/// <summary>
		/// AlertLevel property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int AlertLevel
		{
			get
			{
				return m_AlertLevel;
			}
			set
			{
				// AlertLevel raises Update on change like the counts. Its peak can only be lowered
				// by reading PeakAlertLevel.
				if( m_AlertLevel != value )
				{
					Update = true;
                }
                m_AlertLevel = value;
				if( m_PeakAlertLevel < value )
				{
					m_PeakAlertLevel = value;
				}
			}
		}

		/// <summary>
		/// NumericCustom1 property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int NumericCustom1
		{
			get
			{
				return m_NumericCustom1;
			}
			set
			{
				// There is no change check here, so changing a custom value on its own does not
				// raise Update. The peak still rises as in the other setters.
				m_NumericCustom1 = value;
				if( m_PeakNumericCustom1 < value )
				{
					m_PeakNumericCustom1 = value;
				}
			}
		}

		/// <summary>
		/// NumericCustom2 property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int NumericCustom2
		{
			get
			{
				return m_NumericCustom2;
			}
			set
			{
				m_NumericCustom2 = value;
				if( m_PeakNumericCustom2 < value )
				{
					m_PeakNumericCustom2 = value;
				}
			}
		}

		/// <summary>
		/// NumericCustom3 property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int NumericCustom3
		{
			get
			{
				return m_NumericCustom3;
			}
			set
			{
				m_NumericCustom3 = value;
				if( m_PeakNumericCustom3 < value )
				{
					m_PeakNumericCustom3 = value;
				}
			}
		}

		/// <summary>
		/// NumericCustom4 property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int NumericCustom4
		{
			get
			{
				return m_NumericCustom4;
			}
			set
			{
				m_NumericCustom4 = value;
				if( m_PeakNumericCustom4 < value )
				{
					m_PeakNumericCustom4 = value;
				}
			}
		}

		/// <summary>
		/// NumericCustom5 property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int NumericCustom5
		{
			get
			{
				return m_NumericCustom5;
			}
			set
			{
				m_NumericCustom5 = value;
				if( m_PeakNumericCustom5 < value )
				{
					m_PeakNumericCustom5 = value;
				}
			}
		}

		/// <summary>
		/// NumericCustom6 property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int NumericCustom6
		{
			get
			{
				return m_NumericCustom6;
			}
			set
			{
				m_NumericCustom6 = value;
				if( m_PeakNumericCustom6 < value )
				{
					m_PeakNumericCustom6 = value;
				}
			}
		}

		/// <summary>
		/// NumericCustom7 property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int NumericCustom7
		{
			get
			{
				return m_NumericCustom7;
			}
			set
			{
				m_NumericCustom7 = value;
				if( m_PeakNumericCustom7 < value )
				{
					m_PeakNumericCustom7 = value;
				}
			}
		}

		/// <summary>
		/// NumericCustom8 property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int NumericCustom8
		{
			get
			{
				return m_NumericCustom8;
			}
			set
			{
				m_NumericCustom8 = value;
				if( m_PeakNumericCustom8 < value )
				{
					m_PeakNumericCustom8 = value;
				}
			}
		}

		/// <summary>
		/// NumericCustom9 property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int NumericCustom9
		{
			get
			{
				return m_NumericCustom9;
			}
			set
			{
				m_NumericCustom9 = value;
				if( m_PeakNumericCustom9 < value )
				{
					m_PeakNumericCustom9 = value;
				}
			}
		}

		/// <summary>
		/// NumericCustom10 property
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField]
		public int NumericCustom10
		{
			get
			{
				return m_NumericCustom10;
			}
			set
			{
				m_NumericCustom10 = value;
				if( m_PeakNumericCustom10 < value )
				{
					m_PeakNumericCustom10 = value;
				}
			}
		}




		/// <summary>
		/// GetPeakActiveContacts
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakActiveContacts
		{
			get
			{
				// Read and reset: the caller gets the highest value since the previous read, then
				// the mark drops to the current count. With a peak of 7 and a current value of 4,
				// this returns 7, and an immediate second read returns 4.
				int retV = m_PeakActiveContacts;
				// Resetting to the current value rather than 0 means a count that stays level
				// across reads still reports that level as its peak.
				m_PeakActiveContacts = m_ActiveContacts;
				return retV;
			}
		}

		/// <summary>
		/// GetPeakSystemPreprocessing
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakSystemPreprocessing
		{
			get
			{
				int retV = m_PeakSystemPreprocessing;
				m_PeakSystemPreprocessing = m_SystemPreprocessing;
				return retV;
			}
		}

		/// <summary>
		/// GetPeakClosing
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakClosing
		{
			get
			{
				int retV = m_PeakClosing;
				m_PeakClosing = m_Closing;
				return retV;
			}
		}

		/// <summary>
		/// GetPeakIvr
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakIvr
		{
			get
			{
				int retV = m_PeakIvr;
				m_PeakIvr = m_Ivr;
				return retV;
			}
		}

		/// <summary>
		/// GetPeakWaiting
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakWaiting
		{
			get
			{
				// Same read-and-reset as PeakActiveContacts. Reading any Peak property changes it,
				// so only one consumer per reporting cycle should read it.
				int retV = m_PeakWaiting;
				m_PeakWaiting = m_Waiting;
				return retV;
			}
		}


		/// <summary>
		/// GetPeakOnline
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakOnline
		{
			get
			{
				int retV = m_PeakOnline;
				m_PeakOnline = m_Online;
				return retV;
			}
		}

		/// <summary>
		/// GetPeakWrapUp
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakWrapUp
		{
			get
			{
				int retV = m_PeakWrapUp;
				m_PeakWrapUp = m_WrapUp;
				return retV;
			}
		}


		/// <summary>
		/// GetPeakOverflowing
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakOverflowing
		{
			get
			{
				int retV = m_PeakOverflowing;
				m_PeakOverflowing = m_Overflowing;
				return retV;
			}
		}

		/// <summary>
		/// GetPeakTransfer
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakTransfer
		{
			get
			{
				int retV = m_PeakTransfer;
				m_PeakTransfer = m_Transfer;
				return retV;
			}
		}

		/// <summary>
		/// GetPeakOldestEnqueue
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public long PeakOldestEnqueue
		{
			get
			{
				// This returns the smallest OldestEnqueue value since the last read. Before any
				// value has been set, it returns the constructor's sentinel and resets to that
				// same sentinel.
				long retV = m_PeakOldestEnqueue;
				m_PeakOldestEnqueue = m_OldestEnqueue;
				return retV;
			}
		}

		/// <summary>
		/// GetPeakAgentInReady
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakAgentInReady
		{
			get
			{
				int retV = m_PeakAgentInReady;
				m_PeakAgentInReady = m_AgentInReady;
				return retV;
			}
		}


		/// <summary>
		/// GetPeakContactMsgSend
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakContactMsgSend
		{
			get
			{
				int retV = m_PeakContactMsgSend;
				m_PeakContactMsgSend = m_ContactMsgSend;
				return retV;
			}
		}

		/// <summary>
		/// GetPeakContactMsgReceived
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakContactMsgReceived
		{
			get
			{
				int retV = m_PeakContactMsgReceived;
				m_PeakContactMsgReceived = m_ContactMsgReceived;
				return retV;
			}
		}



		/// <summary>
		/// GetPeakAlertLevel
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakAlertLevel
		{
			get
			{
				// AlertLevel's peak resets to the current level, so a level that was raised and
				// then lowered reports the raised level once.
				int retV = m_PeakAlertLevel;
				m_PeakAlertLevel = m_AlertLevel;
				return retV;
			}
		}

		/// <summary>
		/// GetPeakNumericCustom1
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakNumericCustom1
		{
			get
			{
				// The custom peaks reset the same way. Their setters never raise Update, so a
				// custom peak can change while the flag stays unset.
				int retV = m_PeakNumericCustom1;
				m_PeakNumericCustom1 = m_NumericCustom1;
				return retV;
			}
		}

		/// <summary>
		/// GetPeakNumericCustom2
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakNumericCustom2
		{
			get
			{
				int retV = m_PeakNumericCustom2;
				m_PeakNumericCustom2 = m_NumericCustom2;
				return retV;
			}
		}

		/// <summary>
		/// GetPeakNumericCustom3
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakNumericCustom3
		{
			get
			{
				int retV = m_PeakNumericCustom3;
				m_PeakNumericCustom3 = m_NumericCustom3;
				return retV;
			}
		}

		/// <summary>
		/// GetPeakNumericCustom4
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakNumericCustom4
		{
			get
			{
				int retV = m_PeakNumericCustom4;
				m_PeakNumericCustom4 = m_NumericCustom4;
				return retV;
			}
		}

		/// <summary>
		/// GetPeakNumericCustom5
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakNumericCustom5
		{
			get
			{
				int retV = m_PeakNumericCustom5;
				m_PeakNumericCustom5 = m_NumericCustom5;
				return retV;
			}
		}

		/// <summary>
		/// GetPeakNumericCustom6
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakNumericCustom6
		{
			get
			{
				int retV = m_PeakNumericCustom6;
				m_PeakNumericCustom6 = m_NumericCustom6;
				return retV;
			}
		}

		/// <summary>
		/// GetPeakNumericCustom7
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakNumericCustom7
		{
			get
			{
				int retV = m_PeakNumericCustom7;
				m_PeakNumericCustom7 = m_NumericCustom7;
				return retV;
			}
		}

		/// <summary>
		/// GetPeakNumericCustom8
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakNumericCustom8
		{
			get
			{
				int retV = m_PeakNumericCustom8;
				m_PeakNumericCustom8 = m_NumericCustom8;
				return retV;
			}
		}

		/// <summary>
		/// GetPeakNumericCustom9
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakNumericCustom9
		{
			get
			{
				int retV = m_PeakNumericCustom9;
				m_PeakNumericCustom9 = m_NumericCustom9;
				return retV;
			}
		}

		/// <summary>
		/// GetPeakNumericCustom10
		/// </summary>
		[ZalriRex.Supervision.DispatcherSerializableField( PeakValue=true )]
		public int PeakNumericCustom10
		{
			get
			{
				// This is the last peak in the class. Like the others, it returns the high-water
				// mark and hands back the current value on the next read unless a setter raises it
				// again.
				int retV = m_PeakNumericCustom10;
				m_PeakNumericCustom10 = m_NumericCustom10;
				return retV;
			}
		}
		#endregion
	}
}
