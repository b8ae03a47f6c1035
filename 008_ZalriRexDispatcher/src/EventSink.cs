/*
 * Holds one subscriber's registration: its id, item-type and event-type filters, data mode and
 * callback delegate, plus a LastSequence counter the constructor leaves at zero.
 */
namespace ZalriRex.Dispatcher
{
	internal class EventSink
	{
		public string Id;
		public DispatcherItemTypes Items;
		public DispatcherEventTypes Types;
        public DispatcherDataModes DataMode;
		public DispatcherSinkDelegate Sink;
		public long LastSequence;

		public EventSink(string id, DispatcherItemTypes items, DispatcherEventTypes types, DispatcherDataModes dataMode, DispatcherSinkDelegate sink)
		{
			this.Id = id;
			this.Items = items;
			this.Types = types;
            this.DataMode = dataMode;
			this.Sink = sink;
		}
    }
}
