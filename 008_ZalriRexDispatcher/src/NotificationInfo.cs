/*
 * Bundles one dispatcher event with its item, data key, data value and persistence flag.
 * WaitHandle and ReturnValue start null and are not set by either constructor.
 */
using System.Threading;

namespace ZalriRex.Dispatcher
{
	internal class NotificationInfo
	{
		public DispatcherEventInfo EventInfo;
		public ItemInfo Info;
		public string DataKey;
		public object DataValue;
        public bool Persistent;

		public EventWaitHandle WaitHandle = null;
		public object ReturnValue = null;

		public NotificationInfo(
			DispatcherEventInfo eventInfo,
			ItemInfo info,
			string dataKey,
			object dataValue,
            bool persist)
		{
			this.EventInfo = eventInfo;
			this.Info = info;
			this.DataKey = dataKey;
			this.DataValue = dataValue;
            this.Persistent = persist;
		}

		/// <summary>
		/// Info is not assigned here, so it stays null.
		/// </summary>
		public NotificationInfo(
			DispatcherEventInfo eventInfo,
			string dataKey,
			object dataValue,
            bool persist)
		{
			this.EventInfo = eventInfo;
			this.DataKey = dataKey;
			this.DataValue = dataValue;
            this.Persistent = persist;
		}
    }
}
