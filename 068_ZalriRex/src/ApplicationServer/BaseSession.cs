/*
 * Keeps per-session key/value data (the class is itself a sorted dictionary) alongside a queue of
 * numbered events delivered to one waiting request. AddEvent numbers and queues events.
 * SetEventRequest parks a request and drops events the client already acknowledged. SendEvents
 * hands a batch either to the parked request's handler or into a caller's StringBuilder.
 * LockEvents and ReleaseEvents share a counter that holds back delivery while it is nonzero, and
 * every change to event state happens under a lock on m_Events.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ZalriRex.ApplicationServer
{

	public class BaseSession : SortedDictionary<string, object>, IHttpSession
	{
		object m_SessionMaster;

		string m_SessionGroup;

		string m_SessionID;

		TimeSpan m_Timeout = new TimeSpan(0, 2, 0);

		DateTime m_LastRequestTime = DateTime.UtcNow;

		bool m_IsNewSession = true;

		System.Collections.SortedList m_List = new System.Collections.SortedList();

		IHttpRequest m_EventRequest = null;

		EventRequestHandler m_EventHandler;

		List<IHttpSessionEvent> m_Events = new List<IHttpSessionEvent>();

		/// <summary>
		/// Maps each swap key to the newest queued event carrying it, so a later event can mark the
		/// older one obsolete; cleared on every delivery pass.
		/// </summary>
		SortedDictionary<IComparable, BaseSessionEvent> m_SwapKeys = new SortedDictionary<IComparable, BaseSessionEvent>();

		int m_MaxEventsListLength = 10000;

		int m_MaxSend = 1000;

		/// <summary>
		/// Last sequence number handed out; numbering starts at 1 because 0 marks an event as
		/// unnumbered or superseded.
		/// </summary>
		ulong m_LastSequence = 0;

		/// <summary>
		/// Nesting counter from LockEvents/ReleaseEvents; events are delivered only while it is
		/// zero.
		/// </summary>
		int m_EventLock = 0;

		HttpSessionEventFormat m_EventFormat = HttpSessionEventFormat.Serialized;

		protected bool Disposed = false;

		protected BaseSession()
		{
		}

		public BaseSession(object server, string sessionGroup, string sessionID, int maxEventsListLength)
			: this()
		{
			m_SessionMaster = server;
			m_SessionGroup = sessionGroup;
			m_SessionID = sessionID;
			this.MaxEventsListLength = maxEventsListLength;
		}

		public TimeSpan Timeout { get { return m_Timeout; } set { m_Timeout = value; } }

		public DateTime LastRequestTime { get { return m_LastRequestTime; } set { m_LastRequestTime = value; } }

		public int MaxEventsListLength
		{
			get { return m_MaxEventsListLength; }
			set
			{
				m_MaxEventsListLength = value;
				// Batch size is a tenth of the queue limit, e.g. 10000 gives batches of at most
				// 1000 events.
				m_MaxSend = m_MaxEventsListLength / 10;
			}
		}

		public object SessionMaster { get { return m_SessionMaster; } }

		public string SessionGroup { get { return m_SessionGroup; } }

		public string SessionID { get { return m_SessionID; } }

		public bool IsNewSession { get { return m_IsNewSession; } set { m_IsNewSession = value; } }

		public HttpSessionEventFormat SessionEventFormat { get { return m_EventFormat; } set { m_EventFormat = value; } }

		public event SessionEventDelegate SessionClosed;

		public virtual void RefreshTimeout()
		{
			m_LastRequestTime = DateTime.UtcNow;
		}

		public virtual void AddEvent(IHttpSessionEvent sessionEvent)
		{
			lock (m_Events)
			{
				var bSessionEvent = sessionEvent as BaseSessionEvent;
				if (bSessionEvent != null)
				{
					// Sequence 0 means not yet numbered, so only fresh events receive the next
					// number.
					if (bSessionEvent.Sequence == 0)
						bSessionEvent.SetSequence(++m_LastSequence);
					var swapKey = sessionEvent.SwapKey;
					if (swapKey != null)
					{
						// The earlier event with the same swap key is reset to sequence 0, which
						// makes SendEvents drop it, so only the newest one is delivered.
						if (m_SwapKeys.ContainsKey(swapKey))
							m_SwapKeys[swapKey].SetSequence(0);
						m_SwapKeys[swapKey] = bSessionEvent;
					}
				}
				// Once the queue holds more than MaxEventsListLength entries, further events are
				// not added; reaching exactly the limit is traced and still accepted.
				if (m_Events.Count <= m_MaxEventsListLength)
				{
					if (m_Events.Count == m_MaxEventsListLength)
						System.Diagnostics.Trace.WriteLine(string.Format("Overloaded event on session {0}, size={1} lock={2} req={3}", m_SessionID, m_Events.Count, m_EventLock, (m_EventRequest != null)));
					m_Events.Add(sessionEvent);
				}
			}
			// Called outside the lock; SendEvents takes the lock again itself.
			SendEvents();
		}

		public virtual IHttpRequest EventRequest { get { lock (m_Events) { return m_EventRequest; } } }

		public virtual void ClearEventRequest()
		{
			m_EventRequest = null;
			m_EventHandler = null;
		}


		public virtual void SetEventRequest(IHttpRequest request, ulong lastKnownSequence, EventRequestHandler handler)
		{
			lock (m_Events)
			{
				if (request == null)
				{
					// A null request ends the wait: the previously parked handler is invoked with
					// a null event array.
					if (m_EventHandler != null)
						try { m_EventHandler(m_EventRequest, null); } catch { }
					m_EventRequest = null;
					m_EventHandler = null;
					return;
				}

				// A different request replaces the parked one, and the old one is answered with
				// null first.
				if (m_EventHandler != null && m_EventRequest != request)
					try { m_EventHandler(m_EventRequest, null); } catch { }
				m_EventRequest = request;
				m_EventHandler = handler;

				if (m_Events.Count > 0)
				{
					if (m_Events[m_Events.Count - 1].Sequence < lastKnownSequence)
					{
						System.Diagnostics.Trace.WriteLine(
							String.Format("Disrupted event sequence {0} on session {1}",
										lastKnownSequence, m_SessionID));
					}

					// Drops events the client already has: with sequences 5, 6, 7 and
					// lastKnownSequence 6, the first two are removed and 7 stays.
					var sentSequence = 0;
					for (; sentSequence < m_Events.Count; sentSequence++)
						if (m_Events[sentSequence].Sequence > lastKnownSequence) break;
					if (sentSequence > 0)
						m_Events.RemoveRange(0, sentSequence);
				}
				// Nothing can be sent right now, so the request is marked asynchronous and waits
				// for a later SendEvents.
				if ((m_EventLock != 0) || (m_Events.Count == 0))
					m_EventRequest.SetAsync(true);
			}
			SendEvents();
		}

		/// <summary>
		/// Each call must be matched by a ReleaseEvents call; the release that brings the counter
		/// back to zero triggers delivery.
		/// </summary>
		public virtual int LockEvents()
		{
			int lck;
			lock (m_Events)
				lck = ++m_EventLock;
			return lck;
		}

		public virtual void ClearEvents()
		{
			lock (m_Events)
				m_Events.Clear();
		}

		public virtual int ReleaseEvents()
		{
			return ReleaseEvents(HttpSessionEventFormat.Serialized, null);
		}

		public virtual int ReleaseEvents(HttpSessionEventFormat sbFormat, StringBuilder sb)
		{
			int lck;
			lock (m_Events)
				lck = --m_EventLock;
			SendEvents(sbFormat, sb);
			return lck;
		}


		void SendEvents()
		{
			SendEvents(HttpSessionEventFormat.Serialized, null);
		}


		protected void SendEvents(HttpSessionEventFormat sbFormat, StringBuilder sb)
		{
			EventRequestHandler handler = null;
			IHttpRequest request = null;

			IHttpSessionEvent[] events;
			lock (m_Events)
			{
				// Delivery needs the counter at zero, a destination (a parked request or a
				// StringBuilder) and at least one queued event.
				if ((m_EventLock != 0)
				|| (sb == null && m_EventRequest == null)
				|| (m_Events.Count == 0)) return;

				for (int i = 0; i < m_Events.Count; i++)
				{
					// Removes events whose sequence is 0, which are the ones superseded through a
					// swap key.
					if (m_Events[i].Sequence == 0)
					{
						m_Events.RemoveAt(i);
						i--;
					}
				}
				m_SwapKeys.Clear();

				// At most m_MaxSend events go out per pass, taken from the front of the queue.
				if (m_Events.Count > m_MaxSend)
				{
					events = new IHttpSessionEvent[m_MaxSend];
					m_Events.CopyTo(0, events, 0, m_MaxSend);
				}
				else
				{
					events = m_Events.ToArray();
				}

				// When written into a StringBuilder, the batch is removed from the queue now. When
				// sent to a handler, it stays queued until the next SetEventRequest acknowledges
				// it through lastKnownSequence.
				if (sb != null)
				{
					m_Events.RemoveRange(0, events.Length);
					foreach (var evt in events)
					{
						sb.Append("event=");
						evt.ToStringBuilder(sbFormat, sb);
					}
				}
				else
				{
					// The parked request is consumed, so a new SetEventRequest is needed for the
					// next batch; the handler runs only after the lock is released.
					handler = m_EventHandler;
					request = m_EventRequest;
					m_EventHandler = null;
					m_EventRequest = null;
				}
			}
			if (handler != null)
				try { handler(request, events); } catch { }
		}

		public virtual void Dispose()
		{
			// The Disposed flag turns repeated calls into no-ops; clearing the event request
			// answers any parked request with null before SessionClosed is raised.
			if (!Disposed)
			{
				Disposed = true;
				SetEventRequest(null, 0, null);
				GC.SuppressFinalize(this);
				if (SessionClosed != null)
					try { SessionClosed(this); } catch { }
			}
		}
	}





}
