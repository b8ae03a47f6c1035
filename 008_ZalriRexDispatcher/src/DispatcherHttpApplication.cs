using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Formatting;

namespace ZalriRex.Dispatcher
{
	/// <summary>
	/// Server side of DispatcherHttpLink and of the reporting client's DispatcherClient (070): an HTTP
	/// application on the domain's dispatcher. One HTTP session is one link. GET
	/// ?action=hello|sink|unsink|lst|get|set|coff answer in text lines (a value as "=" and its base 64
	/// BinaryFormatter form; set adds the item and sets a text value, persistent with persist=true); a binary post to
	/// the application's address is a DataFormatter command (a DispatcherCommandItems byte, the item
	/// type byte, the item id, then the command's own fields) or a batch of them; POST ?action=batch
	/// holds text requests. The session's sink queues each event as a DispatcherHttpEvent (event
	/// info, key, value), which the link reads through the HTTP server's __events long poll.
	/// </summary>
	public class DispatcherHttpApplication : BaseApplication
	{
		private const string SinkKey = "DispatcherSink";
		private static readonly char[] LineSeparator = new char[] { '\r', '\n' };

		private IDispatcher m_Dispatcher;

		public DispatcherHttpApplication(IDomain domain, HttpDomainSettings domainSettings)
		{
		}

		public override bool Start()
		{
			m_Dispatcher = Domain["Dispatcher"] as IDispatcher;
			if (m_Dispatcher == null)
			{
				Monitoring.Log("Could not start the dispatcher HTTP application because there is no available dispatcher", "Dispatcher");
				return false;
			}
			return base.Start();
		}

		public override void ProcessRequest(IHttpRequest request)
		{
			try
			{
				request.Response.Headers.Add("cache-control", "no-cache");
				string action = request.Parameters["action"];
				byte[] body = request.WaitForCompletion(5000) && request.RawData != null ? request.RawData : new byte[0];
				if (action == null)
				{
					ExecuteCommands(request, body);
					return;
				}
				StringBuilder reply = new StringBuilder();
				if (action == "batch")
				{
					// Lines "?action items id", then "key value" lines, then "-".
					string[] lines = Encoding.UTF8.GetString(body).Split(LineSeparator, StringSplitOptions.RemoveEmptyEntries);
					for (int i = 0; i < lines.Length; i++)
					{
						string[] head = lines[i].TrimStart('?').Split(new char[] { ' ' }, 3);
						NameValueCollection parameters = new NameValueCollection();
						parameters["items"] = head.Length > 1 ? head[1] : "0";
						parameters["id"] = head.Length > 2 ? head[2] : null;
						StringBuilder keys = new StringBuilder();
						while (++i < lines.Length && lines[i] != "-")
							keys.AppendLine(lines[i].Split(' ')[0]);
						Answer(request, head[0], parameters, keys.Length > 0 ? keys.ToString() : null, reply);
					}
				}
				else if (!Answer(request, action, request.Parameters, body.Length > 0 ? Encoding.UTF8.GetString(body) : null, reply))
				{
					request.Reject(400, "Unknown action");
					return;
				}
				request.Response.SendText(reply.ToString(), ".txt");
			}
			catch (Exception ex)
			{
				request.Reject(400, ex.Message);
			}
		}

		/// <summary>
		/// One text request; false for an action this application does not know.
		/// </summary>
		private bool Answer(IHttpRequest request, string action, NameValueCollection parameters, string body, StringBuilder reply)
		{
			IHttpSession session = request.Session;
			// Item types as numbers or names (items=2, items=Data).
			DispatcherItemTypes items = (DispatcherItemTypes)Enum.Parse(typeof(DispatcherItemTypes), parameters["items"] ?? "0", true);
			string id = parameters["id"];
			switch (action)
			{
				case "hello":
					string sinkId = string.IsNullOrEmpty(parameters["sink"]) ? Guid.NewGuid().ToString("N") : parameters["sink"].ToLowerInvariant();
					session[SinkKey] = sinkId;
					reply.AppendLine(sinkId);
					return true;
				case "sink":
					sinkId = string.IsNullOrEmpty(parameters["sink"]) ? session[SinkKey] as string : parameters["sink"].ToLowerInvariant();
					if (!session.ContainsKey("__sinkHooked"))
					{
						session["__sinkHooked"] = true;
						session.SessionClosed += OnSessionClosed;
					}
					session[SinkKey] = m_Dispatcher.RegisterEventSink(items, (DispatcherEventTypes)Convert.ToInt32(parameters["types"]),
						(DispatcherDataModes)Convert.ToInt32(parameters["mode"]), sinkId,
						delegate(string targetSinkId, DispatcherEventInfo eventInfo, string dataKey, object dataValue)
						{
							session.AddEvent(new DispatcherHttpEvent(eventInfo.ToString(), dataKey, dataValue));
							return null;
						});
					reply.AppendLine(session[SinkKey] as string);
					return true;
				case "unsink":
					m_Dispatcher.UnregisterEventSink(parameters["sink"] ?? session[SinkKey] as string);
					return true;
				case "set":
					// The data service's clients set a value on an item they never add: it is added first.
					reply.AppendLine((m_Dispatcher.AddItem(items, id, null) && m_Dispatcher.SetItemData(items, id, parameters["key"], parameters["value"],
						string.Equals(parameters["persist"], "true", StringComparison.OrdinalIgnoreCase))).ToString());
					return true;
				case "lst":
					IDispatcherItem[] list = m_Dispatcher.ListItems(items);
					if (list != null)
						foreach (IDispatcherItem item in list)
							reply.AppendLine(item.ItemId);
					return true;
				case "get":
					if (parameters["key"] != null)
						reply.AppendLine(Format(m_Dispatcher.GetItemData(items, id, parameters["key"])));
					else if (body != null)
						foreach (object value in m_Dispatcher.GetItemData(items, id, body.Split(LineSeparator, StringSplitOptions.RemoveEmptyEntries)))
							reply.AppendLine(Format(value));
					else
					{
						IDispatcherData[] data = m_Dispatcher.ListItemData(items, id);
						if (data != null)
							foreach (IDispatcherData entry in data)
								reply.Append(entry.Key).Append(' ').AppendLine(Format(entry.Value));
					}
					return true;
				case "coff":
					byte[] rawAssembly = m_Dispatcher.GetRawAssembly(id);
					if (rawAssembly != null)
						reply.AppendLine(Format(rawAssembly));
					return true;
			}
			return false;
		}

		/// <summary>
		/// "=" and the value's base 64 serialized form (a null value: "=" alone), which both clients
		/// read: DispatcherHttpLink and the reporting client's DispatcherClient.
		/// </summary>
		private static string Format(object value)
		{
			if (value == null)
				return "=";
			FormatterTool formatter = FormatterTool.GetFromPool();
			try
			{
				formatter.Add("=");
				formatter.Serialize(value);
				return formatter.GetData();
			}
			finally
			{
				FormatterTool.ReleaseToPool(formatter);
			}
		}

		/// <summary>
		/// The binary commands of the post: one timed command (its id followed by the UTC time and
		/// the offset in minutes), or a batch of untimed ones. 200 when each was done, else 409;
		/// an execute answers its result.
		/// </summary>
		private void ExecuteCommands(IHttpRequest request, byte[] body)
		{
			IMasterDispatcher master = (IMasterDispatcher)m_Dispatcher;
			string sinkId = request.Session == null ? null : request.Session[SinkKey] as string;
			DataFormatter reader = DataFormatter.GetFromPool();
			try
			{
				reader.Initialize(body, 0, body.Length, false);
				bool done = true;
				object result = null;
				while (reader.Position < reader.Length)
				{
					DispatcherCommandItems command = (DispatcherCommandItems)reader.ReadByte();
					bool persistent = (command & DispatcherCommandItems.PersistentItemData) != 0;
					DispatcherItemTypes item = (DispatcherItemTypes)reader.ReadByte();
					string itemId = (string)reader.Deserialize();
					DispatcherEventInfo eventInfo = null;
					// A batch's commands have no time: there the next command or field follows.
					long position = reader.Position;
					object time = null;
					try { time = reader.Deserialize(); } catch (Exception) { }
					if (time is DateTime)
						eventInfo = new DispatcherEventInfo(sinkId, DispatcherEventTypes.None, item, itemId, (DateTime)time, Convert.ToInt32(reader.Deserialize()));
					else
					{
						reader.Position = position;
						eventInfo = new DispatcherEventInfo(sinkId, DispatcherEventTypes.None, item, itemId);
					}

					switch (command & ~DispatcherCommandItems.PersistentItemData)
					{
						case DispatcherCommandItems.AddItem:
							done &= master.AddItem(eventInfo);
							break;
						case DispatcherCommandItems.RemoveItem:
							done &= master.RemoveItem(eventInfo);
							break;
						case DispatcherCommandItems.ItemLock:
							done &= m_Dispatcher.LockItem(item, itemId);
							break;
						case DispatcherCommandItems.ItemUnlock:
							done &= m_Dispatcher.UnlockItem(item, itemId);
							break;
						case DispatcherCommandItems.SetItemData:
							// 0 and one key and value, or 255, a count and as many (0, key, value).
							bool multiple = reader.ReadByte() == (byte)DispatcherDataId.Multiple;
							int count = multiple ? reader.ReadByte() : 1;
							string[] keys = new string[count];
							object[] values = new object[count];
							for (int i = 0; i < count; i++)
							{
								if (multiple)
									reader.ReadByte();
								keys[i] = (string)reader.Deserialize();
								values[i] = reader.Deserialize();
							}
							done &= master.SetItemData(eventInfo, keys, values, persistent);
							break;
						case DispatcherCommandItems.TriggerItem:
						case DispatcherCommandItems.ExecuteItem:
							reader.ReadByte(); // DispatcherDataId.Custom
							string triggerId = (string)reader.Deserialize();
							object parameters = reader.Deserialize();
							if (command == DispatcherCommandItems.TriggerItem)
								done &= master.TriggerItem(eventInfo, triggerId, parameters);
							else
								result = master.ExecuteItem(eventInfo, triggerId, parameters);
							break;
						case DispatcherCommandItems.LoadAssembly:
							byte[] rawAssembly = reader.Deserialize() as byte[];
							done &= rawAssembly == null || rawAssembly.Length == 0 ? m_Dispatcher.LoadDynamicAssembly(itemId) : m_Dispatcher.LoadDynamicAssembly(itemId, rawAssembly);
							break;
						default:
							throw new InvalidDataException("Unknown command " + command);
					}
				}
				if (!done)
				{
					request.Reject(409);
					return;
				}
				if (result == null)
				{
					request.Response.SendBuffer(new byte[0], 0);
					return;
				}
				reader.SetLength(0);
				reader.Serialize(result);
				request.Response.SendBuffer(reader.ToArray(), (int)reader.Length);
			}
			finally
			{
				DataFormatter.ReleaseToPool(reader);
			}
		}

		private void OnSessionClosed(IHttpSession session)
		{
			string sinkId = session[SinkKey] as string;
			if (sinkId != null)
				m_Dispatcher.UnregisterEventSink(sinkId);
		}
	}

	public class DispatcherHttpApplicationTypeFactory : IApplicationServerTypeFactory
	{
		public Type GetRealType()
		{
			return typeof(DispatcherHttpApplication);
		}

		public object CreateInstance(object[] activationData)
		{
			return new DispatcherHttpApplication(activationData[0] as IDomain, activationData[1] as HttpDomainSettings);
		}
	}
}
