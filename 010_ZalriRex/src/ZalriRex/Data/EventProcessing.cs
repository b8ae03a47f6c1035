using System;
using System.Collections.Generic;

using System.Threading;

using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Tools.Threading;
using System.IO;


namespace ZalriRex.Data

{
	/// <summary>
	/// Event Processing Type
	///		
	/// </summary> 
	public class EventProcessing 
	{
		#region Class Variables
		/// <summary>
		/// Database: Events Database
		/// </summary>
		private EventsDatabase mDB					= null;

		/// <summary>
		/// Defaults to true, so every monitoring level is logged until DebugActive is set to false.
		/// </summary>
		private bool mDebugActive					= true;

		/// <summary>
		/// Monitoring Engine.
		/// </summary>
		IMonitoring mMonitor			            = null;

		private MessageList mErrors;	// Error Message Collector
		
		/// <summary>
		/// Transaction counter
		/// </summary>
		private int mTransactionCounter				= 0;
		/// <summary>
		/// Events Per Transaction
		/// How Many Events are processed in one transaction
		/// </summary>
		public int MaxEventsPerTransaction          = 100;

        /// <summary>
        /// Events of the open transaction, kept in arrival order so RollbackTransaction can replay
        /// them or write them to the file. Cleared only after a successful commit.
        /// </summary>
        List<ZalriRex.Data.Events> mTransactEvents = new List<ZalriRex.Data.Events>();

		/// <summary>
		/// Queueprocessing pool
		/// </summary>
		private QueueProcessingPool mCommandPool	= null;
		/// <summary>
		/// Log File Stream for complete capture
		/// </summary>
		private TextWriter mLogFileWriter           = null;

		/// <summary>
		/// Copied to the events database only in the constructor; later changes reach it only
		/// through DebugDatabaseActive.
		/// </summary>
		private bool mDatabaseDebugActive           = true;
		#endregion

		#region Constructors
		/// <summary>
		/// Constructor for Setting up a single DB Table for evests 
		///	Communications Server Transfer
		/// </summary>
		/// <param name="dbMain"></param>
		/// <param name="eventTableName"></param>
		/// <param name="connectionProperties"></param>
		/// <param name="multiTable"></param>
		/// <param name="timeout"></param>
		/// <param name="updateTable"></param>
		internal EventProcessing(IDbManagementAddon dbMain, string eventTableName, DBConnectionProperties connectionProperties, bool multiTable, int timeout, bool updateTable)
		{
            mMonitor = AppDomain.CurrentDomain.GetData("Monitoring.AppName")  as IMonitoring;

			mErrors		= new MessageList((MessageList.MessageListType)MessageListType.EVENT);

			// Allocate Database Connection
			try {
				// If this throws, mDB stays null and the error is only logged; the constructor
				// still completes.
				mDB = new EventsDatabase(dbMain, eventTableName, connectionProperties, timeout, updateTable);
				//Setup multitable handling
				mDB.MultiTable = multiTable;
				mDB.DebugActive = this.mDatabaseDebugActive;
			}
			catch (System.Exception e) {
				MonitoringLog( string.Format(mErrors.Message(32000), eventTableName), MonitoringLevel.Critical	);
				MonitoringLog( e.ToString(), MonitoringLevel.Critical	);
			}
		}

		/// <summary>
		/// Constructor for Setting up a single DB Table for evests 
		///	Dispatcher Transfer
		/// </summary>
		/// <param name="dbMain"></param>
		/// <param name="con"></param>
		/// <param name="conInfoSecondary"></param>
		internal EventProcessing(IDbManagementAddon dbMain, Shared.ConnectionInfo con, List<Shared.ConnectionInfo> conInfoSecondary)
		{

            mMonitor = AppDomain.CurrentDomain.GetData("Monitoring.AppName") as IMonitoring;

			mErrors = new MessageList((MessageList.MessageListType)MessageListType.EVENT);

			// Allocate Database Connection
			try {
                // As in the other constructor, a failure leaves mDB null and is only logged.
                mDB = new EventsDatabase(dbMain, con, conInfoSecondary);
                mDB.DebugActive = this.mDatabaseDebugActive;
			}
			catch (System.Exception e) {
				MonitoringLog( String.Format("Failed to open connections to event database using primary- and secondary database. Error: {0}", e.ToString()), MonitoringLevel.Critical	);

			}
		}
		#endregion

		#region Class Properties

		/// <summary>
		/// Monitoring Engine
		/// </summary>
		public IMonitoring Monitoring {
			get {
				if (mMonitor == null) {
					mMonitor = AppDomain.CurrentDomain.GetData("Monitoring.AppName")  as IMonitoring;
				}

				//	Default
				if (mMonitor == null) {
					// Last resort when no monitor is registered in the AppDomain: a default
					// instance is created from a type name and set to log every level.
					mMonitor = Activator.CreateInstance(System.Type.GetType(global::A.JH.A(22)))  as IMonitoring;
					mMonitor.LogLevel = MonitoringLevel.All;
				}

				return mMonitor;
			}
			set {
				mMonitor = value;
			}
		}

		/// <summary>
		/// Global Debug Flag
		/// </summary>
		public bool DebugActive {	
			get { return mDebugActive;	}
			set { mDebugActive = value; }
		}

		public bool DebugDatabaseActive {
			get { return mDatabaseDebugActive; }
			set { 
				mDatabaseDebugActive = value;
				// This dereferences mDB, so the database must have been created in the
				// constructor.
				mDB.DebugActive = value;
			}
		}

		#endregion

		#region Class Methods

		/// <summary>
		/// Logs debug text (if global debugging is active)
		/// </summary>
		/// <param name="text">Text to be logged</param>
		protected void MonitoringLog(string text, MonitoringLevel monLevel)
		{		
			// With debug off, only Critical and Error messages are logged; all other levels are
			// dropped.
			if ( mDebugActive ) {
				//	Log all
				this.Monitoring.Log(text, global::A.JH.A(166), monLevel);
			}
			else if ( monLevel == MonitoringLevel.Critical || monLevel == MonitoringLevel.Error  ) {
				//	Log only important messages
				this.Monitoring.Log(text, global::A.JH.A(189), monLevel);
			}
		}

		/// <summary>
		/// define Queue processing pool
		/// </summary>
		public QueueProcessingPool ProcessingPool {
			get {
				return mCommandPool;
			}
			set {
				mCommandPool = value;
			}
		}

		/// <summary>
		/// A non-null writer sends every later event to the file, and ProcessEvent then does not
		/// touch the database.
		/// </summary>
		public void SetSerializationToFile(TextWriter writer)
		{
			mLogFileWriter = writer;
		}

		/// <summary>
		/// Command Processor -  Adds Event to Event entry Table. 
		/// </summary>
		/// <param name="obj">Event object holding data to be added</param>
        internal void ProcessEvent(object obj)
		{
			
			// The runtime type name must match a member of EventClassNames; Enum.Parse throws for
			// any other name.
			Type t = obj.GetType();
			// obj must be an Events and, further down, a BaseEvent; the casts throw otherwise.
			var cmd = (Events)obj;

			// serialize only
			if (mLogFileWriter != null) {
				// A failed write is logged and the event is lost. The method still returns without
				// using the database.
				try {
					//Log into file
					mLogFileWriter.WriteLine(string.Format(global::A.JH.A(214),
						cmd.UTCDateTime.Year, cmd.UTCDateTime.Month, cmd.UTCDateTime.Day, cmd.UTCDateTime.Hour,
						cmd.UTCDateTime.Minute, cmd.UTCDateTime.Second, cmd.UTCDateTime.Millisecond, (int)cmd.TimezoneOffset.TotalMinutes, cmd.SiteId, cmd.ServerId, ((int)EventClassNames.Parse(typeof(EventClassNames), t.Name)).ToString("0"),
						((BaseEvent)cmd).EncodeParameter()));
				}
				catch(Exception e)
				{
					this.Monitoring.Log(e.ToString());
				}

				return;
			}


			// use database
			int num		 = 0;
			int lastError = -2;
			// A transaction is opened only for the first event of a batch. Later events join it
			// until the commit below.
			if (mTransactionCounter == 0) {
				mDB.BeginTransaction();
			}
			mTransactionCounter++;

            // The event is buffered before the insert, so a replay after a rollback includes it.
            mTransactEvents.Add(cmd);
			// process all trials
			do {
                // The offset is stored as whole minutes and any fraction is cut off: +05:30 gives
                // 330. The event class is stored as its integer value.
                lastError = mDB.AddEvent(cmd.UTCDateTime, (int)cmd.TimezoneOffset.TotalMinutes, cmd.SiteId,
                  cmd.ServerId, ((int)EventClassNames.Parse(typeof(EventClassNames), t.Name)).ToString("0"), ((BaseEvent)cmd).EncodeParameter());

				// Five attempts in all. num goes from 0 to 4 over four 2-second waits, about 8 s,
				// and the fifth failure goes to the rollback.
				if (lastError < 0) {
					MonitoringLog( mErrors.Message(32002), MonitoringLevel.Error );	
					// Log Error or shape-up database and/or proceed

					if (num > 3) {  //retried several times, but still get error: bad database

                        //If rollback fails:
                        if (RollbackTransaction())
						   return;

						// RollbackTransaction returns true only when a file writer is set.
						// Otherwise the loop ends here, and the secondary write and the commit
						// check still run.
						lastError = 0;
					}
					else {
						num++;
						Thread.Sleep(2000);  //wait and try again
					}
				}

			} while (lastError < 0);

            // The secondary copy is outside the primary retry and transaction handling. Its
            // failures are only logged and never stop the commit.
            try
            {
                var lastSecError = mDB.AddEventSecConnection(cmd.UTCDateTime, (int)cmd.TimezoneOffset.TotalMinutes, cmd.SiteId,
                  cmd.ServerId, ((int)EventClassNames.Parse(typeof(EventClassNames), t.Name)).ToString("0"), ((BaseEvent)cmd).EncodeParameter());

            }
            catch (Exception e)
            {
                this.MonitoringLog(string.Format("Failed to add event to secondary events database: {0}", e.ToString()), MonitoringLevel.Critical);
            }
                      

			// Commits when the batch is full or at most one item is left in the pool, so a quiet
			// queue does not keep events uncommitted. With the default of 100, the 100th event
			// commits; a value of 0 or less commits every event.
			if (mTransactionCounter >= MaxEventsPerTransaction || ProcessingPool.Count <= 1) {
                // The commit is retried until it succeeds or RollbackTransaction returns true.
                // Each failed commit first rolls back and replays the buffer.
                while (true)
                {
                    bool commitSucceeded = mDB.CommitTransaction();
                    if (!commitSucceeded)
                    {
                        //If rollback fails:
                        if (RollbackTransaction())
                            return;
                    }
                    else
                    {
                        // The counter and buffer are reset only here, so a batch that is not yet
                        // committed stays available for replay.
                        mTransactionCounter = 0;
                        mTransactEvents.Clear();
                        break;
                    }
                }

			} 
		}

        /// <summary>
        /// Rolls back, then either writes the buffered events to the log file and returns true, or
        /// replays them in a new transaction and returns false. In both cases the buffer and
        /// counter are left unchanged.
        /// </summary>
        private bool RollbackTransaction()
        {
            mDB.RollbackTransaction();

            // Starts above 3 only so that the loop is entered. It is reset to 0 at once, so the
            // body runs a single time.
            int numRetries = 4;

            int lastError = 0;
            while (numRetries > 3)
            {
                numRetries = 0;

                if (mLogFileWriter != null)
                {
                    // If has no database in use, write the command to the log file
                    foreach (var item in mTransactEvents)
                    {
                        try
                        {
                            //Log into file
                            mLogFileWriter.WriteLine(string.Format(global::A.JH.A(214),
                                item.UTCDateTime.Year, item.UTCDateTime.Month, item.UTCDateTime.Day, item.UTCDateTime.Hour,
                                item.UTCDateTime.Minute, item.UTCDateTime.Second, item.UTCDateTime.Millisecond, (int)item.TimezoneOffset.TotalMinutes, item.SiteId, item.ServerId, ((int)EventClassNames.Parse(typeof(EventClassNames), item.GetType().Name)).ToString("0"),
                                ((BaseEvent)item).EncodeParameter()));
                        }
                        catch (Exception e)
                        {
                            Monitoring.Log(e.ToString(), global::A.JH.A(166));
                        }
                    }

                    return true;
                }

                mDB.BeginTransaction();

                foreach (var cmd in mTransactEvents)
                {
                    
                    Type t = cmd.GetType();

                    // redo complete transaction
                    do
                    {
                        // Same limit as in ProcessEvent: up to five attempts per event with
                        // 2-second waits. A success resets the count for the next event.
                        lastError = mDB.AddEvent(cmd.UTCDateTime, (int)cmd.TimezoneOffset.TotalMinutes, cmd.SiteId,
                             cmd.ServerId, ((int)EventClassNames.Parse(typeof(EventClassNames), t.Name)).ToString("0"), ((BaseEvent)cmd).EncodeParameter());

                        if (lastError < 0)
                        {
                            MonitoringLog(mErrors.Message(32002), MonitoringLevel.Error);
                            // Log Error or shape-up database and/or proceed

                            if (numRetries > 3)
                            {  //retried several times, but still get error: bad database
                                // After the fifth failure the replay transaction is rolled back
                                // and this event is skipped. numRetries stays above 3, and the
                                // foreach still moves on to the next event.
                                mDB.RollbackTransaction();
                                break;
                            }
                            else
                            {
                                numRetries++;
                                Thread.Sleep(2000);  //wait and try again
                            }
                        }
                        else
                        { 
                            numRetries = 0;
                        }
                    } while (lastError < 0);

                }

                if (numRetries > 3)
                    break;

            }

            return false;
        }
		#endregion
	}


}
