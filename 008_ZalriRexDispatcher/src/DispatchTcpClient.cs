/*
 * Implements IDispatcher as a remote client over a line-based TCP or UDP socket, sending one text
 * command at a time and blocking for its reply. Execute resets an event, sends the line and waits
 * up to 10 seconds. OnTextReceived stores the reply text in m_LastResult and sets the event.
 * Unsolicited event lines are queued to a worker thread, which parses them, updates the per-item
 * value cache in m_Infos and forwards them to the registered sink. After a disconnect the client
 * tries each endpoint in turn, clears the cache and replays the stored sink registration.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Net;
using System.Text;
using ZalriRex;
using ZalriRex.Tools.Communications;
using System.Threading;
using ZalriRex.Tools.Threading;

namespace ZalriRex.Dispatcher
{
	/// <summary>
	/// Client side of the line protocol: every request is one text line ending in CRLF, answered by
	/// a "res" ("result" for trigger) or "err" line, while "event" lines arrive unsolicited and are
	/// handed to a separate queue thread.
	/// </summary>
	public class DispatchTcpClient : IDispatcher, IDisposable
	{
		/// <summary>
		/// Wraps the single endpoint in an array of one, so reconnection has only that endpoint to
		/// try.
		/// </summary>
		public DispatchTcpClient(ProtocolType protocolType, IPEndPoint dispatcherEndPoint)
			: this(protocolType, new IPEndPoint[] { dispatcherEndPoint })
		{
		}

		/// <summary>
		/// The first endpoint is used for the initial connect, and OnDisconnect tries them all in
		/// array order. An empty array is rejected before any state is set.
		/// </summary>
		public DispatchTcpClient(ProtocolType protocolType, IPEndPoint[] dispatcherEndPoints)
		{
			if (dispatcherEndPoints.Length < 1)
				throw new ArgumentOutOfRangeException("dispatcherEndPoints");
			m_EndPoints = dispatcherEndPoints;
			if (protocolType == ProtocolType.Tcp)
			{
				m_Client = new TcpLineSocketClient();
			}
			else if (protocolType == ProtocolType.Udp)
			{
				m_Client = new UdpLineSocketClient();
			}
			InternalInit();
		}

		public DispatchTcpClient(string dispatcherSettings)
		{
			string endPoint;
			if (dispatcherSettings.StartsWith("tcp:"))
			{
				m_Client = new TcpLineSocketClient();
				endPoint = dispatcherSettings.Substring(4);
			}
			else if (dispatcherSettings.StartsWith("udp:"))
			{
				m_Client = new UdpLineSocketClient();
				endPoint = dispatcherSettings.Substring(4);
			}
			else
			{
				m_Client = new TcpLineSocketClient();
				endPoint = dispatcherSettings;
			}

			// The first colon of the remaining text separates the address from the port.
			int portStart = endPoint.IndexOf(':');
			m_EndPoints = new IPEndPoint[]
					{
						new IPEndPoint(
							IPAddress.Parse(endPoint.Substring(0, portStart)),
							Convert.ToInt32(endPoint.Substring(portStart + 1)))
					};
			InternalInit();
		}

		/// <summary>
		/// The event thread is started and the handlers are attached before Connect. This way no
		/// line that arrives right after connecting is lost or lacks a queue to go to.
		/// </summary>
		private void InternalInit()
		{
			m_Client.Encoding = Encoding.UTF8;
			m_EventThread = new QueueProcessingThread(ProcessEvent,
				"Dispatcher remote client thread", ThreadPriority.Normal).Start();
			m_Client.ProcessText +=
				new BaseLineSocketClient.ProcessTextDelegate(OnTextReceived);
			m_Client.ProcessData +=
				new SocketClient.ProcessDataDelegate(OnDataReceived);
			m_Client.OnDisconnect += new SocketClient.DisconnectedDelegate(OnDisconnect);
			m_Client.Connect(m_EndPoints[0]);
		}

		/// <summary>
		/// Tries the endpoints from the first onward, swallowing connection failures, and stops at
		/// the first one that connects. On success it clears the cache, because those values may be
		/// stale. It then sends hello with the previous sink id and calls RegisterEventSink with
		/// the stored settings, which sends its own hello before the sink command. If no endpoint
		/// connects, the client stays disconnected.
		/// </summary>
		private void OnDisconnect()
		{
			for (int nEP = 0; nEP < m_EndPoints.Length; nEP++)
			{
				try
				{
					m_Client.Connect(m_EndPoints[nEP]);
					if (m_Client.Socket.Connected)
					{
						lock (m_Infos)
						{
							m_Infos.Clear();
						}
						Execute(String.Format("hello {0}\r\n", m_SinkId));
						RegisterEventSink(m_SinkItems, m_SinkTypes, m_SinkDataMode, m_SinkId, m_Sink);
						break;
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// A cached value together with a flag saying whether it is opaque bytes. GetData returns
		/// only non-opaque values and GetOpaqueData only opaque ones.
		/// </summary>
		protected class ValueInfo
		{
			public ValueInfo(bool isOpaque, object value)
			{
				IsOpaque = isOpaque;
				Value = value;
			}
			public bool IsOpaque;
			public object Value;
		}

		/// <summary>
		/// Local cache for one item's data keys. Entries are created from server events, from
		/// successful set calls and from successful get calls.
		/// </summary>
		protected class ItemInfo
		{
			public ItemInfo(string itemId, DispatcherItemTypes item, DispatcherSinkDelegate ownerSink)
			{
				this.ItemId = itemId;
				this.Item = item;
				this.OwnerSink = ownerSink;
				m_Values = new SortedList<string,ValueInfo>();
			}

			/// <summary>
			/// SortedList.Add throws on an existing key, so an existing entry is removed first to
			/// turn the call into a replace.
			/// </summary>
			public void SetData(string dataKey, object dataValue)
			{
				lock (m_Values)
				{
					if (m_Values.ContainsKey(dataKey))
						m_Values.Remove(dataKey);
					m_Values.Add(dataKey, new ValueInfo(false, dataValue));
				}
			}

			public void SetOpaqueData(string dataKey, byte[] dataValue)
			{
				lock (m_Values)
				{
					if (m_Values.ContainsKey(dataKey))
						m_Values.Remove(dataKey);
					m_Values.Add(dataKey, new ValueInfo(true, dataValue));
				}
			}

			/// <summary>
			/// Returns false and null both for a missing key and for a key that holds opaque data.
			/// </summary>
			public bool GetData(string dataKey, out object dataValue)
			{
				lock (m_Values)
				{
					ValueInfo value;
					if (!m_Values.TryGetValue(dataKey, out value) || value.IsOpaque)
					{
						dataValue = null;
						return false;
					}
					dataValue = value.Value;
					return true;
				}
			}

			/// <summary>
			/// The opaque counterpart of GetData: it succeeds only for entries flagged opaque and
			/// casts their value to byte[].
			/// </summary>
			public bool GetOpaqueData(string dataKey, out byte[] dataValue)
			{
				ValueInfo value;
				if (!m_Values.TryGetValue(dataKey, out value) || !value.IsOpaque)
				{
					dataValue = null;
					return false;
				}
				dataValue = (byte[])value.Value;
				return true;
			}

			/// <summary>
			/// Returns a copy taken under the lock, so callers can iterate it while events keep
			/// updating the cache.
			/// </summary>
			public Dictionary<string, ValueInfo> ListData()
			{
				lock (m_Values)
				{
					return new Dictionary<string, ValueInfo>(m_Values);
				}
			}

			public string ItemId;
			public DispatcherItemTypes Item;
			public DispatcherSinkDelegate OwnerSink;
			public bool DataListed;

			private SortedList<string, ValueInfo> m_Values;
		}

		/// <summary>
		/// Starts signalled. BeginExecute resets it and OnTextReceived sets it when a res, result
		/// or err line arrives. It is also the lock object that serializes requests.
		/// </summary>
		private ManualResetEvent m_ResponseEvent = new ManualResetEvent(true);
		/// <summary>
		/// Reply timeout in milliseconds, which is 10 seconds.
		/// </summary>
		private int m_ResultTimeout = 10000;

		private BaseLineSocketClient m_Client;
		private IPEndPoint[] m_EndPoints;

		private bool m_Disposed = false;
		/// <summary>
		/// The text after the reply keyword, "False" for an err line, or null when the reply line
		/// had nothing after the keyword.
		/// </summary>
		private string m_LastResult;
		/// <summary>
		/// Keyed by item id alone, so the same id used with two item types shares one entry.
		/// </summary>
		private SortedList<string, ItemInfo> m_Infos =
			new SortedList<string,ItemInfo>();

		/// <summary>
		/// Reset comes before Send, so a reply that arrives very quickly still sets the event and
		/// is not missed.
		/// </summary>
		private bool BeginExecute(string command)
		{
			lock (m_ResponseEvent)
			{
				m_ResponseEvent.Reset();
				m_Client.Send(command);
				return true;
			}
		}

		/// <summary>
		/// Throws TimeoutException if no reply line arrives within m_ResultTimeout.
		/// </summary>
		private string EndExecute()
		{
			lock (m_ResponseEvent)
			{
				if (!m_ResponseEvent.WaitOne(m_ResultTimeout, true))
					throw new System.TimeoutException();

				return m_LastResult;
			}
		}

		/// <summary>
		/// Holds the lock across both send and wait, so only one request is outstanding and
		/// m_LastResult belongs to it. Monitor locks are re-entrant, so the nested locks in
		/// BeginExecute and EndExecute do not block.
		/// </summary>
		private string Execute(string command)
		{
			lock (m_ResponseEvent)
			{
				if (!BeginExecute(command))
					return null;
				return EndExecute();
			}
		}

		private void OnTextReceived(string text)
		{
			// Splits only at the first space. For example, "res True 17" gives the keyword "res"
			// and the result "True 17".
			string[] lines = text.Split(new char[] { ' ' }, 2);
			// The server answers trigger with "result" and every other request with "res".
			if (String.Compare(lines[0], "res", StringComparison.OrdinalIgnoreCase) == 0 ||
				String.Compare(lines[0], "result", StringComparison.OrdinalIgnoreCase) == 0)
			{
				if (lines.Length > 1)
					m_LastResult = lines[1];
				else
					m_LastResult = null;
				m_ResponseEvent.Set();
			}
			else if (String.Compare(lines[0], "err", StringComparison.OrdinalIgnoreCase) == 0)
			{
				// Callers parse the first word as a bool, so an error reply reads as a failure.
				m_LastResult = "False";
				m_ResponseEvent.Set();
			}
			else if (String.Compare(lines[0], "event", StringComparison.OrdinalIgnoreCase) == 0 && lines.Length > 1)
			{
				// Hands the event off so parsing and sink calls do not run on the socket's receive
				// path. Any line with an unknown keyword, and an "event" line with no text, is
				// dropped.
				m_EventThread.Enqueue(lines[1]);
			}
		}

		/// <summary>
		/// Event format: "eventInfo [key [value]]", where eventInfo is the encoded
		/// DispatcherEventInfo (see its ToString). The split limit of 3 keeps spaces inside the
		/// value. Any parse error drops the event silently.
		/// </summary>
		private void ProcessEvent(object state)
		{
			string text = (state as string);
			// With a limit of 3, "info key a b" splits into "info", "key" and "a b".
			string[] parameters = text.Split(new char[] { ' ' }, 3);

			try
			{
				DispatcherEventInfo eventInfo = new DispatcherEventInfo(parameters[0]);
				DispatcherItemTypes itemType = eventInfo.SourceType;
				string itemId = eventInfo.SourceId;
				DispatcherEventTypes eventType = eventInfo.EventType;
				string dataKey = null;
				object dataValue = null;

				ItemInfo info;
				lock (m_Infos)
					m_Infos.TryGetValue(itemId, out info);

				if (parameters.Length > 1)
					dataKey = parameters[1];
				if (parameters.Length > 2)
				{
					// A value of the form "=base64" is a serialized object; any other value is text.
					if (parameters[2].Length > 0 && parameters[2][0] == '=')
					{
						FormatterTool formatter = FormatterTool.GetFromPool();
						try
						{
							// The leading '=' is stripped before deserializing, and the finally
							// block returns the formatter to the pool even if deserializing
							// throws.
							dataValue = formatter.Deserialize(parameters[2].Substring(1));
						}
						finally
						{
							FormatterTool.ReleaseToPool(formatter);
						}
					}
					else
						dataValue = parameters[2];
				}

				// Masking with All clears the Persistent bit, so ChangeData|Persistent (0x4004)
				// becomes 0x4 and still matches ChangeData.
				switch (eventType & DispatcherEventTypes.All)
				{
					case DispatcherEventTypes.AddItem:
						try
						{
							// An entry from an event has no owner sink, and it is created only if
							// the item is not cached yet.
							if (info == null)
								lock (m_Infos)
									m_Infos.Add(itemId, info = new ItemInfo(itemId, itemType, null));
						}
						catch
						{
							// ignore, probably already added
						}
						break;
					case DispatcherEventTypes.RemoveItem:
						try
						{
							if (info != null)
								lock (m_Infos)
									m_Infos.Remove(info.ItemId);
						}
						catch
						{
							// ignore, probably already removed
						}
						break;
					case DispatcherEventTypes.ChangeData:
						try
						{
							// A ChangeData event without a value leaves the cache alone, but it is
							// still passed to the sink below.
							if (dataValue != null)
							{
								if (info == null)
									lock (m_Infos)
										m_Infos.Add(itemId, info = new ItemInfo(itemId, itemType, null));
								info.SetData(dataKey, dataValue);
							}
						}
						catch
						{
							// ignore, probably already removed
						}
						break;
				}

				// The sink receives every event that parsed, including types that the switch
				// ignores, such as Trigger. It is called after the cache has been updated.
				if (m_Sink != null)
					m_Sink(m_SinkId, eventInfo, dataKey, dataValue);
			}
			catch
			{
			}
		}

		private void OnDataReceived(byte[] data, int offset, int count)
		{
		}

		#region IDispatcher Members

		/// <summary>
		/// The settings are stored before sending so that OnDisconnect can re-register with them.
		/// The sink id comes from the "hello" reply ("True id"); the "sink" reply is "True" on
		/// success. Any other reply gives null.
		/// </summary>
		public string RegisterEventSink(DispatcherItemTypes items, DispatcherEventTypes types,
			DispatcherDataModes dataMode, string sinkId, DispatcherSinkDelegate sink)
		{
			m_Sink = sink;
			m_SinkItems = items;
			m_SinkTypes = types;
			m_SinkDataMode = dataMode;
			// A null sink id is sent as an empty one. A hello reply of "True 17" yields the sink
			// id "17".
			string result = Execute(String.Format("hello {0}\r\n", sinkId == null ? String.Empty : sinkId));
			if (result == null)
				return null;
			string[] response = result.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			// The first word must be True or False, because Boolean.Parse throws on anything else.
			if (!Boolean.Parse(response[0]) || response.Length < 2)
				return null;
			m_SinkId = response[1];
			// Enum values are sent as numbers. For example, Contact|Agent with AddItem|RemoveItem
			// and Data gives "sink 6 3 1".
			string command = String.Format("sink {0} {1} {2}\r\n",
				(int)items, (int)types, (int)dataMode);
			result = Execute(command);
			if (result == null)
				return null;
			response = result.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (!Boolean.Parse(response[0]))
				return null;
			return m_SinkId;
		}

		/// <summary>
		/// The server has no unsink request: the sink is registered again for no items and no
		/// events.
		/// </summary>
		public void UnregisterEventSink(string sinkId)
		{
			// The sinkId argument is not used, and the command carries only item and event masks,
			// with no data mode.
			Execute("sink 0 0\r\n");
		}
		
		/// <summary>
		/// ownerSinkId is not sent. The cache is not touched here; the entry appears when the
		/// server's AddItem event arrives.
		/// </summary>
		public bool AddItem(DispatcherItemTypes item, string itemId, string ownerSinkId)
		{
			string command = String.Format("add {0} {1}\r\n",
				(int)item, itemId);
			string result = Execute(command);
			if (result == null)
				return false;
			string[] response = result.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			return Boolean.Parse(response[0]);
		}

		/// <summary>
		/// The cached entry is removed only when the server's RemoveItem event arrives.
		/// </summary>
		public bool RemoveItem(DispatcherItemTypes item, string itemId)
		{
			string command = String.Format("del {0} {1}\r\n",
				(int)item, itemId);
			string result = Execute(command);
			if (result == null)
				return false;
			string[] response = result.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			return Boolean.Parse(response[0]);
		}

		public IDispatcherItem[] ListItems(DispatcherItemTypes item)
		{
			throw new NotSupportedException();
		}

		public bool SetItemData(DispatcherItemTypes item, string itemId, string key, object value)
		{
			return SetItemData(item, itemId, key, value, false);
		}

		/// <summary>
		/// Only string values are sent; any other type returns false without contacting the server,
		/// and persistent is never sent. The value is the last field, so it may contain spaces, as
		/// in "set 4 a7 state Not ready". After a True reply, the value is cached with the current
		/// sink as owner.
		/// </summary>
		public bool SetItemData(DispatcherItemTypes item, string itemId, string key, object value, bool persistent)
		{
			string command;
			if (value is string)
			{
				command = String.Format("set {0} {1} {2} {3}\r\n",
					(int)item, itemId, key, (string)value);
			}
			else
				return false;

			string result = Execute(command);
			if (result == null)
				return false;
			string[] response = result.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (!Boolean.Parse(response[0]))
				return false;

			ItemInfo info = null;
			lock (m_Infos)
			{
				if (!m_Infos.TryGetValue(itemId, out info))
					m_Infos.Add(itemId, info = new ItemInfo(itemId, item, m_Sink));
				info.SetData(key, value);
			}

			return true;
		}

		public bool SetItemData(DispatcherItemTypes item, string itemId, string[] key, object[] value)
		{
			return SetItemData(item, itemId, key, value, false);
		}

		/// <summary>
		/// Sends each key through the single-value overload, ignores its results and the persistent
		/// flag, and always returns true.
		/// </summary>
		public bool SetItemData(DispatcherItemTypes item, string itemId, string[] key, object[] value, bool persistent)
		{
			for (int n = 0; n < key.Length; n++)
				SetItemData(item, itemId, key[n], value[n]);
			return true;
		}

		public bool SetItemOpaqueData(DispatcherItemTypes item, string itemId, string key, byte[] value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Looks in the cache first, and only a cached non-opaque value avoids a request. A value
		/// fetched after a True reply is cached even when it is null, so a later call for the same
		/// key returns null without asking the server.
		/// </summary>
		public object GetItemData(DispatcherItemTypes item, string itemId, string key)
		{
			ItemInfo info = null;
			lock (m_Infos)
				if (m_Infos.TryGetValue(itemId, out info))
				{
					object obj;
					if (info.GetData(key, out obj))
						return obj;
				}

			string command = String.Format("get {0} {1} {2}\r\n",
				(int)item, itemId, key);

			string result = Execute(command);
			if (result == null)
				return false;
			string[] response = result.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			object resultValue = null;
			if (response.Length > 1)
			{
				// A value starting with '+' announces raw data. For example, "True +128" makes the
				// socket client expect 128 bytes, and the returned value stays null.
				if (response[1][0] == '+')
					m_Client.ExpectRawData(Convert.ToInt32(response[1].Substring(1)));
				else
					resultValue = response[1];
			}
			// ExpectRawData has already been called by this point, even when the reply turns out
			// to be False.
			if (!Boolean.Parse(response[0]))
				return null;
			lock (m_Infos)
			{
				if (!m_Infos.TryGetValue(itemId, out info))
					m_Infos.Add(itemId, info = new ItemInfo(itemId, item, m_Sink));
			}
			info.SetData(key, resultValue);
			return resultValue;
		}

		public bool GetItemOpaqueData(DispatcherItemTypes item, string itemId, string key, out byte[] value)
		{
			throw new NotSupportedException();
		}

		public IDispatcherData[] ListItemData(DispatcherItemTypes item, string itemId)
		{
			throw new NotSupportedException();
		}

		public object[] GetItemData(DispatcherItemTypes item, string itemId, string[] keys)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Only string parameters are sent. The server replies with "result" instead of "res", and
		/// OnTextReceived accepts both.
		/// </summary>
		public bool TriggerItem(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
		{
			string command;
			if (parameters is string)
			{
				command = String.Format("trigger {0} {1} {2} {3}\r\n",
					(int)item, itemId, triggerId, (string)parameters);
			}
			else
				return false;

			string result = Execute(command);
			if (result == null)
				return false;
			string[] response = result.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			return Boolean.Parse(response[0]);
		}

		public object ExecuteItem(DispatcherItemTypes item, string itemId, string triggerId, object parameters)
		{
			throw new NotSupportedException();
		}
	
		/// <summary>
		/// The flag makes repeated calls do nothing. The client reference is dropped after it
		/// disconnects.
		/// </summary>
		public void Dispose()
		{
			if (!m_Disposed)
			{
				m_Disposed = true;
				m_Client.Disconnect();
				m_Client = null;
				GC.SuppressFinalize(this);
			}
		}

		public IDispatcherBatch BeginBatch()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public bool LockItem(DispatcherItemTypes item, string itemId)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public bool UnlockItem(DispatcherItemTypes item, string itemId)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public bool LoadDynamicAssembly(string fullName)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public bool LoadDynamicAssembly(string fullName, byte[] rawAssembly)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public byte[] GetRawAssembly(string fullName)
		{
			throw new NotSupportedException();
		}

		#endregion

		/// <summary>
		/// The sink id comes from the last hello reply. The m_Sink fields below hold the last
		/// registration, which OnDisconnect replays.
		/// </summary>
		private string m_SinkId;
		private DispatcherItemTypes m_SinkItems;
		private DispatcherEventTypes m_SinkTypes;
		private DispatcherDataModes m_SinkDataMode;
		private DispatcherSinkDelegate m_Sink;
		/// <summary>
		/// Created in InternalInit; it receives event text from OnTextReceived and runs
		/// ProcessEvent on each item.
		/// </summary>
		private QueueProcessingThread m_EventThread;
	}
}
