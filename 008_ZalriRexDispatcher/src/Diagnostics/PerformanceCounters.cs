/*
 * Declares the dispatcher's performance counters as static data: an array of counter descriptions
 * feeds a single CounterRegistration. Each description gives a counter name, display name, help
 * text and counter type. Of the twelve counters, three are per-second rates, eight are 32-bit item
 * counts and one is an elapsed time. Five of the item counts track one item category each:
 * Service, Contact, Agent, Data and Supervision.
 */
using ZalriRex.Tools.Diagnostics;
using System.Diagnostics;

namespace ZalriRex.Dispatcher.Diagnostics
{
	public class PerformanceCounters
	{
		/// <summary>
		/// Holds no instance state; everything this class provides is static.
		/// </summary>
		public PerformanceCounters()
		{
		}

		/// <summary>
		/// Static field initializers run in textual order, so this array must stay above
		/// CommonCounters. If the array were moved below it, the registration would be built with a
		/// null array.
		/// </summary>
		private static GlobalCounterInfo[] CommonCountersInfo = 
			new GlobalCounterInfo[]
			{
				new GlobalCounterInfo("RequestsPerSec", "Received requests/sec",
					"Number of client requests received per second",
					PerformanceCounterType.RateOfCountsPerSecond32),
				new GlobalCounterInfo("NotificationsPerSec", "Dispatched notifications/sec",
					"Number of client notifications sent per second",
					PerformanceCounterType.RateOfCountsPerSecond32),
				new GlobalCounterInfo("RepositoryAccessPerSec", "Persistent repository access/sec",
					"Number of read and writes to/from repository per second",
					PerformanceCounterType.RateOfCountsPerSecond32),
				new GlobalCounterInfo("ActiveSessions", "Active sessions",
					"Number of active sessions",
					PerformanceCounterType.NumberOfItems32),
				new GlobalCounterInfo("NotificationThreads", "Notification threads",
					"Number of notification threads running",
					PerformanceCounterType.NumberOfItems32),
				new GlobalCounterInfo("NotificationQueue", "Notification queue",
					"Length of the notification back log queue",
					PerformanceCounterType.NumberOfItems32),
				new GlobalCounterInfo("UpTimeCounter", "Up time",
					"Up time", PerformanceCounterType.ElapsedTime),
				new GlobalCounterInfo("ServiceItems", "Service items count",
					"Number of active items in category Service", 
					PerformanceCounterType.NumberOfItems32),
				new GlobalCounterInfo("ContactItems", "Contact items count",
					"Number of active items in category Contact", 
					PerformanceCounterType.NumberOfItems32),
				new GlobalCounterInfo("AgentItems", "Agent items count",
					"Number of active items in category Agent", 
					PerformanceCounterType.NumberOfItems32),
				new GlobalCounterInfo("DataItems", "Data items count",
					"Number of active items in category Data", 
					PerformanceCounterType.NumberOfItems32),
				new GlobalCounterInfo("SupervisionItems", "Supervision items count",
					"Number of active items in category Supervision", 
					PerformanceCounterType.NumberOfItems32)
			};
		/// <summary>
		/// Registered under the category name "ZalriRex Dispatcher"; renaming a counter or the
		/// category changes what monitoring tools see.
		/// </summary>
		public static CounterRegistration CommonCounters =
			new CounterRegistration("ZalriRex Dispatcher",
				"No help available", false, CommonCountersInfo);
	}
}
