using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace ZalriRex.Client
{
	/// <summary>
	/// HTTP client of one server (the scheme, host and port of the base URI). Get and Post send
	/// one request for a path and query and keep the reply's status, body and the cookies the
	/// server sets; the cookies go back with every later request. They return false when no reply
	/// came.
	/// </summary>
	public class HttpClientSocket
	{
		Uri m_BaseUri;
		Dictionary<string, Cookie> m_Cookies = new Dictionary<string, Cookie>();
		int m_Timeout = 100000;
		int m_StatusCode;
		byte[] m_RawData = new byte[0];

		public HttpClientSocket(Uri baseUri)
		{
			m_BaseUri = baseUri;
		}

		public Dictionary<string, Cookie> Cookies
		{
			get { return m_Cookies; }
		}

		/// <summary>Milliseconds to wait for a reply.</summary>
		public int Timeout
		{
			get { return m_Timeout; }
			set { m_Timeout = value; }
		}

		public int StatusCode
		{
			get { return m_StatusCode; }
		}

		public byte[] RawData
		{
			get { return m_RawData; }
		}

		public int ContentLength
		{
			get { return m_RawData.Length; }
		}

		public bool Get(string pathAndQuery)
		{
			return Send("GET", pathAndQuery, null, 0, 0, null);
		}

		public bool Post(string pathAndQuery, byte[] data, int offset, int count)
		{
			return Post(pathAndQuery, data, offset, count, "application/octet-stream");
		}

		public bool Post(string pathAndQuery, byte[] data, int offset, int count, string contentType)
		{
			return Send("POST", pathAndQuery, data, offset, count, contentType);
		}

		bool Send(string verb, string pathAndQuery, byte[] data, int offset, int count, string contentType)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(m_BaseUri, pathAndQuery));
			request.Method = verb;
			request.Timeout = m_Timeout;
			request.CookieContainer = new CookieContainer();
			foreach (Cookie cookie in m_Cookies.Values)
				request.CookieContainer.Add(request.RequestUri, new Cookie(cookie.Name, cookie.Value));
			m_StatusCode = 0;
			m_RawData = new byte[0];
			try
			{
				if (data != null)
				{
					request.ContentType = contentType;
					request.ContentLength = count;
					using (Stream stream = request.GetRequestStream())
						stream.Write(data, offset, count);
				}
				HttpWebResponse response;
				try
				{
					response = (HttpWebResponse)request.GetResponse();
				}
				catch (WebException e)
				{
					// An error status still is a reply.
					response = e.Response as HttpWebResponse;
					if (response == null)
						return false;
				}
				using (response)
				{
					m_StatusCode = (int)response.StatusCode;
					foreach (Cookie cookie in response.Cookies)
						m_Cookies[cookie.Name] = cookie;
					MemoryStream body = new MemoryStream();
					using (Stream stream = response.GetResponseStream())
						stream.CopyTo(body);
					m_RawData = body.ToArray();
				}
				return true;
			}
			catch (WebException)
			{
				return false;
			}
			catch (IOException)
			{
				return false;
			}
		}
	}
}
