using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;
using Microsoft.JScript;

#pragma warning disable 219

namespace Belnolia.Client.Reporting
{
	/// <summary>
	/// Client to interface with the dispatcher.
	/// </summary>
	public class DispatcherClient : IDisposable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DispatcherClient"/> class.
		/// </summary>
		/// <param name="baseLocation">The base location.</param>
		public DispatcherClient(Uri baseLocation)
		{
			// Base location.
			this.m_BaseLocation = baseLocation;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DispatcherClient"/> class.
		/// </summary>
		/// <param name="baseLocation">The base location.</param>
		public DispatcherClient(string baseLocation)
			: this(new Uri(baseLocation))
		{
			// Base location.
		}

		/// <summary>
		/// Does the request.
		/// </summary>
		/// <param name="request">The request.</param>
		private HttpWebResponse DoRequest(string request)
		{
			// Uri of the request to the wcf service.
			Uri url = string.IsNullOrEmpty(request) ? this.m_BaseLocation : new Uri(this.m_BaseLocation, request);

			// The last web response.
			HttpWebResponse lastResp = null;

			// Do this twice.
			for (int q = 0; q < 2; q++)
			{
				// Create the actual request.
				HttpWebRequest wr = WebRequest.Create(url) as HttpWebRequest;

				// Timeout is in milliseconds: 15 * 60 * 1000 = 900000, fifteen minutes per
				// attempt. With two attempts a call can block for about thirty minutes.
				wr.Timeout = m_RequestsTimeout;

				// Get the response
				try
				{
					HttpWebResponse resp = wr.GetResponse() as HttpWebResponse;
					if (lastResp != null) lastResp.Close();
					lastResp = resp;
				}
				catch (WebException wex)
				{
					// An HTTP error status still carries a response. It is kept and the loop tries
					// again, so after two failures the caller gets the last error response, or
					// null if none arrived.
					if (wex.Response is HttpWebResponse)
					{
						if (lastResp != null) lastResp.Close();
						lastResp = wex.Response as HttpWebResponse;
						Trace.WriteLine(string.Format("Received http status: {0}", lastResp.StatusCode), "DataClient");
					}
					else
					{
						Trace.WriteLine(wex.GetBaseException().ToString(), "DataClient");
					}

					continue;
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex.GetBaseException().ToString(), "DataClient");
					continue;
				}

				// Important!
				break;
			}

			// Log and return.
			return lastResp;
		}

		/// <summary>
		/// Does the request post data.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <param name="postData">The postData.</param>
		/// <param name="offset">The offset.</param>
		/// <param name="count">The count.</param>
		private HttpWebResponse DoRequest(string request, byte[] postData, int offset, int count)
		{
			// Uri of the request to the wcf service.
			Uri url = string.IsNullOrEmpty(request) ? this.m_BaseLocation : new Uri(this.m_BaseLocation, request);

			// The last web response.
			HttpWebResponse lastResp = null;

			// Do this twice.
			for (int q = 0; q < 2; q++)
			{
				// Create the actual request.
				HttpWebRequest wr = WebRequest.Create(url) as HttpWebRequest;

				// Same two-attempt rules as the overload above. When postData is null, no body is
				// written and the method is left unchanged.
				wr.Timeout = m_RequestsTimeout;

				// Get the response too.
				try
				{
					// Is there is post data?
					if (postData != null)
					{
						//
						// This must be a POST request specifying the content type and length.
						// Copy the post data to the actual request. This will automatically
						// add the correct header for the content length.
						//
						wr.Method = "POST";
						using (Stream requestStream = wr.GetRequestStream())
						{
							requestStream.Write(postData, offset, count);
						}
					}

					// Get the response
					HttpWebResponse resp = wr.GetResponse() as HttpWebResponse;
					if (lastResp != null) lastResp.Close();
					lastResp = resp;
				}
				catch (WebException wex)
				{
					if (wex.Response is HttpWebResponse)
					{
						if (lastResp != null) lastResp.Close();
						lastResp = wex.Response as HttpWebResponse;
						Trace.WriteLine(string.Format("Received http status: {0}", lastResp.StatusCode), "DataClient");
					}
					else
					{
						Trace.WriteLine(wex.GetBaseException().ToString(), "DataClient");
					}

					continue;
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex.GetBaseException().ToString(), "DataClient");
					continue;
				}

				// Important!
				break;
			}

			// Log and return.
			return lastResp;
		}

		/// <summary>
		/// Saves the data.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="key">The key.</param>
		/// <param name="data">The data.</param>
		public void Save(string id, string key, string data)
		{
			// Setup the request string.
			//
			// From the service description we have:
			// HTTP POST data operation.
			// * http://locahost:8080/DispatcherWeb/dataservice?action=set&items=Data&id={Id}&key={Key}&persist={true|false}&interval={10}
			string request = string.Format("?action=set&items=Data&id={0}&key={1}&persist=true&value={2}", id, key, GlobalObject.escape(data));

			// Do the actual request.
			using (HttpWebResponse wr = DoRequest(request))
			{
				// A missing or non-OK response throws; an OK body is opened
				// and discarded.
				if (wr != null && wr.StatusCode == HttpStatusCode.OK)
				{
					// Get the reponse stream.
					using (Stream wrs = wr.GetResponseStream())
					{

					} // End: using.
				} // End: if.
				else
				{
					throw new WebException("Data could not be saved to the dispatcher.");
				}
			} // End: using.
		}

		/// <summary>
		/// Loads the data.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="key">The key.</param>
		public string Load(string id, string key)
		{
			// Setup the request string.
			//
			// From the service description we have:
			// HTTP GET data operation.
			// * http://locahost:8080/DispatcherWeb/dataservice?action=get&items=Data&id={Id}&key={Key}
			string request = string.Format("?action=get&items=Data&id={0}&key={1}", id, key);

			// Do the actual request.
			using (HttpWebResponse wr = DoRequest(request, null, 0, 0))
			{
				if (wr != null && wr.StatusCode == HttpStatusCode.OK)
				{
					// Get the reponse stream.
					using (Stream wrs = wr.GetResponseStream())
					{
						// Reader for the response.
						TextReader tr = new StreamReader(wrs);

						// Always get values until the end.
						string values;

						// The binder admits only System.String. Any other payload type throws, the
						// empty catch below swallows it, and o stays null.
						IFormatter formatter = new BinaryFormatter();
						formatter.Binder = new StringOnlyBinder();
						MemoryStream serializationStream = new MemoryStream();

						// The end of response is a null.
						while ((values = tr.ReadLine()) != null)
						{
							// Get the seperator.
							int sepPos = values.IndexOf('=');

							// Any good seperator position?
							if (sepPos < 0)
							{
								// Lines without '=' are echoed to the console and skipped.
								Console.WriteLine(values);
								continue;
							}

							// Write the key.
							if (sepPos > 0)
							{
								// Only the key part is echoed. The text after '=' must be valid
								// Base64, or the decode throws out of Load.
								Console.Write(values.Substring(0, sepPos));
							}

							// Convert to bytes.
							byte[] raw = System.Convert.FromBase64String(values.Substring(sepPos + 1));

							// Reset the stream.
							serializationStream.Seek(0, SeekOrigin.Begin);
							// Truncating and rewinding makes the deserializer read only this
							// line's bytes, starting from position 0.
							serializationStream.SetLength(0);
							serializationStream.Write(raw, 0, raw.Length);
							serializationStream.Seek(0, SeekOrigin.Begin);

							// And deserialize it.
							object o = null;
							try
							{
								o = formatter.Deserialize(serializationStream);
							}
							catch { }

							// Returns on the first line that contains '=', so later lines are
							// never read.
							return GlobalObject.unescape(o);

						} // End: while.

					} // End: using.
				} // End: if.
			} // End: using

			// Reached when no OK response arrived or no line contained '='.
			return null;
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// Only allows plain strings to be deserialized.
		/// </summary>
		private sealed class StringOnlyBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(string).FullName)
					return typeof(string);

				throw new SerializationException(string.Format("Type not allowed: {0}", typeName));
			}
		}

		private Uri m_BaseLocation;
		/// <summary>
		/// Static, so every client shares one timeout.
		/// </summary>
		private static int m_RequestsTimeout = 15 * 60 * 1000; // 15 minutes.

	}
}
