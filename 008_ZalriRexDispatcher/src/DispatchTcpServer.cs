/*
 * Runs a line-based text protocol over TCP that lets remote clients register event sinks with an
 * IDispatcher and add, list, remove, trigger and set its items. DispatchTcpServer subscribes to a
 * TcpServer's accept and data-ready events, wraps each accepted socket in a
 * DispatchConnectedClient, and on each data-ready notification hands that client the shared
 * dispatcher. The client reads complete lines, splits each into a command word and arguments,
 * calls the matching dispatcher method and writes back a reply line. Values arrive either as
 * inline text or as a "+length" binary chunk decoded by a pooled FormatterTool. Events the
 * dispatcher raises for a registered sink are written back on the same connection as "event"
 * lines.
 */
using System;
using System.Net;
using System.Text;
using System.Net.Sockets;

using ZalriRex.Tools.Communications;
using ZalriRex.ApplicationServer.Diagnostics;


namespace ZalriRex.Dispatcher
{
	/// <summary>
	/// Holds per-connection protocol state, so each socket gets its own instance and its own sink
	/// id.
	/// </summary>
	internal class DispatchConnectedClient : TextLineServerClient
	{
		int ExpectedArgsSize;
		/// <summary>
		/// Set by "hello" or by the result of RegisterEventSink, and passed to later "sink" and
		/// "add" commands from this connection.
		/// </summary>
		string m_SinkId;
		/// <summary>
		/// A command line whose binary chunk has not fully arrived; non-null only between a
		/// deferral in OnLine and the next OnDataReady call.
		/// </summary>
		string m_ChunkLine;

		DispatchConnectedClient() : base((Socket)null)
		{
		}

		public DispatchConnectedClient(Socket clientSock, IPEndPoint endPoint) : base(clientSock, endPoint)
		{
			// Replies and the text parts of event frames are both encoded with this encoding.
			this.Encoding = Encoding.UTF8;
		}

		/// <summary>
		/// Handles every complete line received so far; several lines can come in one packet. A line
		/// whose chunk ("+length") has not all come yet waits, and is handled again with later data.
		/// </summary>
		public void OnDataReady(IDispatcher dispatcher)
		{
			string cmd;
			// A saved chunk line is retried before a new line is read, so the payload bytes after
			// it are consumed by that command rather than parsed as text.
			while ((cmd = m_ChunkLine ?? this.ReadLine()) != null)
			{
				// Cleared before handling so that only a fresh deferral inside OnLine can set it
				// again.
				m_ChunkLine = null;
				OnLine(dispatcher, cmd);
				// Stops while the chunk is still incomplete; the next data-ready call resumes with
				// the saved line.
				if (m_ChunkLine != null)
					return;
			}
		}

		/// <summary>
		/// Ignores blank lines, splits the rest at the first space into a command word and its
		/// remainder, and compares the word case-insensitively.
		/// </summary>
		void OnLine(IDispatcher dispatcher, string cmd)
		{
			if(cmd != null && cmd.Trim().Length>0)
			{
				// With a limit of 2, "add X|Y k1" gives args ["add", "X|Y k1"]; a line with only a
				// command word gives one element.
				string[] args = cmd.Split(new char[] {' '}, 2, StringSplitOptions.RemoveEmptyEntries);

				if (string.Equals(args[0], "sink", StringComparison.OrdinalIgnoreCase))
				{
					if (args.Length <2)
					{
						this.WriteLine("err Missing Parameters");
						return;
					}
					// Expects an item type, an event type and an optional data mode; names are
					// parsed case-insensitively, and an unknown name throws into the catch below.
					string[] subArgs = args[1].Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
					if (subArgs.Length < 2)
					{
						this.WriteLine("err Missing Parameters");
						return;
					}
					
					try
					{
						DispatcherItemTypes itemType = (DispatcherItemTypes)Enum.Parse(typeof(DispatcherItemTypes) , subArgs[0], true);
						DispatcherEventTypes           events = (DispatcherEventTypes          )Enum.Parse(typeof(DispatcherEventTypes          ), subArgs[1], true);
						// Without a third argument the sink asks for no data.
						DispatcherDataModes              mode = DispatcherDataModes.NoData;
						if (subArgs.Length > 2)
						{
							mode = (DispatcherDataModes)Enum.Parse(typeof(DispatcherDataModes), subArgs[2], true);
						}

						// The current sink id is handed in and replaced by the dispatcher's
						// result, and OnDispatcherEvent is bound as this connection's callback;
						// the reply is "res True" when the result is non-null.
						m_SinkId = dispatcher.RegisterEventSink(itemType, events, mode ,m_SinkId, new DispatcherSinkDelegate(OnDispatcherEvent));

						this.WriteLine(string.Format("res {0}", (m_SinkId != null).ToString()));
					} 
					catch (Exception ex)
					{
						this.WriteLine(string.Format("err Invalid Parameters", ex.Message));
					}
				}
				else if (string.Equals(args[0], "add", StringComparison.OrdinalIgnoreCase))
				{
					if (args.Length <2)
					{
						this.WriteLine("err Missing Parameters");
						return;
					}
					bool result = false;
					string[] subArgs = args[1].Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
					if (subArgs.Length < 2)
					{
						this.WriteLine("err Missing Parameters");
						return;
					}
					
					try
					{
						string itemTypeList = subArgs[0];
						DispatcherItemTypes itemType = DispatcherItemTypes.None;
						// Item types may be joined with '|'; each part is parsed and OR-ed into a
						// value that starts at None, so "A|B" gives A | B.
						foreach (string type in itemTypeList.Split(new char[]{'|'}))
						{
							itemType |= (DispatcherItemTypes)Enum.Parse(typeof(DispatcherItemTypes) , type, true);
						}

						// The item is added under this connection's sink id.
						result = dispatcher.AddItem(itemType, subArgs[1], m_SinkId);

						this.WriteLine(string.Format("res {0}", result.ToString()));
					} 
					catch (Exception ex)
					{
						this.WriteLine(string.Format("err Invalid Parameters", ex.Message));
					}
				}
				else if (string.Equals(args[0], "lst", StringComparison.OrdinalIgnoreCase))
				{
					if (args.Length <2)
					{
						this.WriteLine("err Missing Parameters");
						return;
					}
					bool result = false;
					string[] subArgs = args[1].Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
					// Only the type list is needed here.
					if (subArgs.Length < 1)
					{
						this.WriteLine("err Missing Parameters");
						return;
					}
					
					try
					{
						string itemTypeList = subArgs[0];
						DispatcherItemTypes itemType = DispatcherItemTypes.None;
						foreach (string type in itemTypeList.Split(new char[]{'|'}))
						{
							itemType |= (DispatcherItemTypes)Enum.Parse(typeof(DispatcherItemTypes) , type, true);
						}

						IDispatcherItem[] items = dispatcher.ListItems(itemType);
						string list = string.Empty;
						// A null array from ListItems gives "res False " with an empty list;
						// otherwise the item ids follow "res True", separated by single spaces.
						if (items != null)
						{
							result = true;
							list = string.Join(" ", Array.ConvertAll(items, item => item.ItemId));
						}

						this.WriteLine(string.Format("res {0} {1}", result.ToString(), list));
					} 
					catch (Exception ex)
					{
						this.WriteLine(string.Format("err Invalid Parameters", ex.Message));
					}
				}
				else if (string.Equals(args[0], "del", StringComparison.OrdinalIgnoreCase))
				{
					if (args.Length <2)
					{
						this.WriteLine("err Missing Parameters");
						return;
					}
					bool result = false;
					string[] subArgs = args[1].Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
					if (subArgs.Length < 2)
					{
						this.WriteLine("err Missing Parameters");
						return;
					}
					
					try
					{
						// Takes a single type name here, not a '|' list.
						DispatcherItemTypes itemType = (DispatcherItemTypes)Enum.Parse(typeof(DispatcherItemTypes) , subArgs[0], true);

						result = dispatcher.RemoveItem(itemType, subArgs[1]);

						this.WriteLine(string.Format("res {0}", result.ToString()));
					} 
					catch (Exception ex)
					{
						this.WriteLine(string.Format("err Invalid Parameters", ex.Message));
					}
				}
				else if (string.Equals(args[0], "trigger", StringComparison.OrdinalIgnoreCase))
				{
					if (args.Length <2)
					{
						this.WriteLine("err Missing Parameters");
						return;
					}
					string[] subArgs = args[1].Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
					// Needs a type and two more arguments; a fourth, the value, is optional.
					if (subArgs.Length < 3)
					{
						this.WriteLine("err Missing Parameters");
						return;
					}
					
					try
					{
						DispatcherItemTypes itemType = (DispatcherItemTypes)Enum.Parse(typeof(DispatcherItemTypes) , subArgs[0], true);
						bool result = false;
						string okResult = string.Empty;
						// A fourth argument starting with '+' announces a binary payload of that
						// many bytes following the line, e.g. "+12" reads 12 bytes; a non-numeric
						// length throws into the outer catch.
						if (subArgs.Length > 3 && subArgs[3][0] == '+')
						{	// Data length is provided
							int length = Convert.ToInt32(subArgs[3].Substring(1) );
							byte[] buffer = this.ReadChunk(length);
							if (buffer == null)
							{	// The rest of the chunk comes with later data
								// The whole line is saved so that OnDataReady re-runs this command
								// once more data arrives; nothing is written yet.
								m_ChunkLine = cmd;
								return;
							}

							object val;
							FormatterTool formatter = FormatterTool.GetFromPool();
							try 
							{
								val = formatter.Deserialize(buffer);
								result = dispatcher.TriggerItem(itemType, subArgs[1], subArgs[2], val);
							} 
							catch(Exception ex)
							{
								// Decoding or dispatch errors are reported in the reply's second
								// field while the result stays False.
								okResult = ex.Message;
							}
							finally
							{
								// The formatter goes back to the pool whether or not decoding
								// succeeded.
								FormatterTool.ReleaseToPool(formatter);
							}
						}
						else
						{
							// Otherwise the fourth argument is passed as a plain string, or null
							// when absent.
							result = dispatcher.TriggerItem(itemType, subArgs[1], subArgs[2], subArgs.Length > 3 ? subArgs[3] : null);
						}

						this.WriteLine(string.Format("result {0} {1}", result.ToString(), okResult));
					} 
					catch (Exception ex)
					{
						this.WriteLine(string.Format("err Invalid Parameters", ex.Message));
					}
				}
				else if (string.Equals(args[0], "set", StringComparison.OrdinalIgnoreCase))
				{
					if (args.Length <2)
					{
						this.WriteLine("err Missing Parameters");
						return;
					}
					// A limit of 4 keeps spaces inside the value: "set T a b hello world" gives
					// the value "hello world".
					string[] subArgs = args[1].Split(new char[] {' '}, 4, StringSplitOptions.RemoveEmptyEntries);
					if (subArgs.Length < 4)
					{
						this.WriteLine("err Missing Parameters");
						return;
					}
					
					try
					{
						DispatcherItemTypes itemType = (DispatcherItemTypes)Enum.Parse(typeof(DispatcherItemTypes) , subArgs[0], true);
						bool result = false;
						string okResult = string.Empty;
						// Same chunk convention as trigger, except that here the value argument is
						// required.
						if (subArgs[3][0] == '+')
						{	// Data length is provided
							int length = Convert.ToInt32(subArgs[3].Substring(1) );
							byte[] buffer = this.ReadChunk(length);
							if (buffer == null)
							{	// The rest of the chunk comes with later data
								m_ChunkLine = cmd;
								return;
							}

							object val;
							FormatterTool formatter = FormatterTool.GetFromPool();
							try 
							{
								val = formatter.Deserialize(buffer);
								result = dispatcher.SetItemData(itemType, subArgs[1], subArgs[2], val);
							} 
							catch(Exception ex)
							{
								okResult = ex.Message;
							}
							finally
							{
								FormatterTool.ReleaseToPool(formatter);
							}
						}
						else
						{
							result = dispatcher.SetItemData(itemType, subArgs[1], subArgs[2], subArgs[3]);
						}


						this.WriteLine(string.Format("res {0} {1}", result.ToString(), okResult));
					} 
					catch (Exception ex)
					{
						this.WriteLine(string.Format("err Invalid Parameters", ex.Message));
					}
				}
				else if (string.Equals(args[0], "get", StringComparison.OrdinalIgnoreCase))
				{
					if (args.Length <2)
					{
						this.WriteLine("err Missing Parameters");
						return;
					}
					string[] subArgs = args[1].Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
					if (subArgs.Length < 3)
					{
						this.WriteLine("err Missing Parameters");
						return;
					}
				}
				else if (string.Equals(args[0], "hello", StringComparison.OrdinalIgnoreCase))
				{
					if (args.Length < 2)
					{
						// Without an argument a new GUID is used as 32 hex digits with no dashes;
						// a given id is lower-cased and trimmed. The reply is "res True <id>".
						m_SinkId = Guid.NewGuid().ToString("N");
					} 
					else
					{
						m_SinkId = args[1].ToLowerInvariant().Trim();
					}
					this.WriteLine(string.Format("res {0} {1}", true.ToString(), m_SinkId));
				}
				else
				{
					this.WriteLine("err Unknow command");
				}
			}
		}

		/// <summary>
		/// Called by the dispatcher for this sink; builds one frame in a pooled formatter and
		/// writes it to the socket. No key gives "event &lt;info&gt;"; a string value gives "event
		/// &lt;info&gt; &lt;key&gt; &lt;value&gt;"; otherwise "event &lt;info&gt; &lt;key&gt;" is
		/// followed by " =" and the serialized value when it is non-null. Each frame ends in CRLF,
		/// write or format errors are swallowed, and the return is null.
		/// </summary>
		object OnDispatcherEvent(string targetSinkId, DispatcherEventInfo eventInfo, string dataKey, object dataValue)
		{
			FormatterTool formatter = FormatterTool.GetFromPool();
			try
			{
				byte[] frBuf;
				int frIndex, frSize;
				if (dataKey != null)
				{
					if (dataValue != null && dataValue is string)
					{
						string rep = string.Format("event {0} {1} {2}\r\n", eventInfo.ToString(), dataKey, (string)dataValue);
						formatter.Add(rep, this.Encoding);
					}
					else
					{
						string rep = string.Format("event {0} {1}", eventInfo.ToString(), dataKey);
						formatter.Add(rep, this.Encoding);

						if (dataValue != null)
						{
							formatter.Add(" =");
							formatter.Serialize(dataValue);
						}
						formatter.Add("\r\n");
					}
				} 
				else
				{
					string rep = string.Format("event {0}\r\n", eventInfo.ToString());
					formatter.Add(rep, this.Encoding);
				}
				// Yields the buffer, offset and length of the bytes accumulated in the formatter.
				formatter.GetData(out frBuf, out frIndex, out frSize);
				this.Write(frBuf, frIndex, frSize);
			}
			catch { }
			finally
			{
				FormatterTool.ReleaseToPool(formatter);
			}

			return null;
		}
	}

	/// <summary>
	/// DispatchTcpServer class. To listen and dispatch messages on tcp channel
	/// </summary>
	public class DispatchTcpServer
	{
		static IMonitoring m_Monitoring;

		/// <summary>
		/// Returns current domain monitoring channel
		/// </summary>
		public static IMonitoring Monitoring
		{
			get
			{
				return m_Monitoring;
			}
		}

		/// <summary>
		/// Reads the "Monitoring" slot of the current AppDomain and falls back to NullMonitoring,
		/// so the Monitoring property is never null.
		/// </summary>
		static DispatchTcpServer()
		{
			m_Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
			if(m_Monitoring==null)
			{
				m_Monitoring = new NullMonitoring();
			}
		}

		TcpServer m_TcpServer;
		IDispatcher m_Dispatcher;
		private DispatchTcpServer()
		{
		}

		/// <summary>
		/// Handlers are attached before Listen so every accepted client is wrapped and fed; a
		/// failing endpoint is skipped, leaving the server on whichever endpoints did bind.
		/// </summary>
		public DispatchTcpServer(IDispatcher dispatcher, IPEndPoint[] endPoints)
		{
			m_Dispatcher = dispatcher;
			m_TcpServer = new TcpServer();
			m_TcpServer.ClientAccepted += new ClientAcceptedDelegate(OnClientAccepted);
			m_TcpServer.ClientRemoved += new ClientNotificationDelegate(OnClientRemoved);
			m_TcpServer.ClientDataReady += new ClientNotificationDelegate(OnClientDataReady);
			foreach (IPEndPoint endPoint in endPoints)
			{
				try 
				{
					m_TcpServer.Listen(endPoint);
				}
				catch 
				{
				}
			}
		}

		/// <summary>
		/// Every accepted socket becomes a DispatchConnectedClient, which is what lets
		/// OnClientDataReady cast each client back.
		/// </summary>
		IServerClient OnClientAccepted(Socket clientSocket, IPEndPoint endPoint)
		{
			return new DispatchConnectedClient(clientSocket, endPoint);
		}
		void OnClientRemoved(IServerClient client)
		{
		}
		/// <summary>
		/// All clients share the one dispatcher given to the constructor.
		/// </summary>
		void OnClientDataReady(IServerClient client)
		{
			((DispatchConnectedClient)client).OnDataReady(m_Dispatcher);
		}
	}
}
