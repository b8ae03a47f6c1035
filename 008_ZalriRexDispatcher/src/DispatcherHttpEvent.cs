/*
 * Session event type for the dispatcher; its constructor passes its arguments straight to
 * BaseSessionEvent and adds nothing else.
 */
using ZalriRex.Dispatcher;

namespace ZalriRex.Dispatcher
{
	public class DispatcherHttpEvent : ZalriRex.ApplicationServer.BaseSessionEvent
	{
		#region Public Members

		public DispatcherHttpEvent(params object[] eventData)
			: base(eventData)
		{
		}

		#endregion
	}
}
