using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// One value of a header.
    /// </summary>
    [Serializable]
    public class HttpHeaderValue : IHttpHeaderValue
    {
        private string m_Value;

        public HttpHeaderValue(string value)
        {
            m_Value = value;
        }

        public virtual string Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// A header of a message: a name and its values (a header given several times, or with
    /// comma-separated values, keeps them in order). Value joins them with ", "; setting it leaves
    /// one value.
    /// </summary>
    [Serializable]
    public class HttpHeader : IHttpHeader
    {
        private readonly string m_Name;
        private readonly List<IHttpHeaderValue> m_Values = new List<IHttpHeaderValue>();

        public HttpHeader(string name)
        {
            m_Name = name;
        }

        public HttpHeader(string name, string value)
            : this(name)
        {
            if (value != null) Add(value);
        }

        public string Name { get { return m_Name; } }

        public string Value
        {
            get
            {
                if (m_Values.Count == 1) return m_Values[0].Value;
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < m_Values.Count; i++)
                {
                    if (i > 0) sb.Append(", ");
                    sb.Append(m_Values[i].Value);
                }
                return sb.ToString();
            }
            set
            {
                m_Values.Clear();
                if (value != null) Add(value);
            }
        }

        public IHttpHeaderValue this[int index] { get { return m_Values[index]; } }

        public int Count { get { return m_Values.Count; } }

        public int Add(string headerValue)
        {
            return Add(new HttpHeaderValue(headerValue));
        }

        public int Add(IHttpHeaderValue headerValue)
        {
            m_Values.Add(headerValue);
            return m_Values.Count - 1;
        }

        public void Insert(int index, string headerValue)
        {
            Insert(index, new HttpHeaderValue(headerValue));
        }

        public void Insert(int index, IHttpHeaderValue headerValue)
        {
            m_Values.Insert(index, headerValue);
        }

        public void RemoveAt(int index)
        {
            m_Values.RemoveAt(index);
        }

        public IEnumerator GetEnumerator()
        {
            return m_Values.GetEnumerator();
        }

        public int CompareTo(object obj)
        {
            IHttpHeader other = obj as IHttpHeader;
            if (other != null) return string.Compare(m_Name, other.Name, StringComparison.OrdinalIgnoreCase);
            return string.Compare(m_Name, Convert.ToString(obj), StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return m_Name + ": " + Value;
        }
    }

    /// <summary>
    /// The headers of a message, in the order they were added; names compare without case.
    /// </summary>
    [Serializable]
    public class HttpHeaders : IHttpHeadersCollection
    {
        public const string Date = "Date";
        public const string CacheControl = "Cache-Control";
        public const string Expires = "Expires";

        private readonly List<IHttpHeader> m_Headers = new List<IHttpHeader>();

        public HttpHeaders()
        {
        }

        /// <summary>
        /// The headers written as the query part of a URI (a SIP URI's "?name=value&amp;..."), unescaped.
        /// </summary>
        public HttpHeaders(string uriHeaders)
        {
            if (string.IsNullOrEmpty(uriHeaders)) return;
            foreach (string pair in uriHeaders.Split('&'))
            {
                if (pair.Length == 0) continue;
                int equals = pair.IndexOf('=');
                string name = Uri.UnescapeDataString(equals < 0 ? pair : pair.Substring(0, equals));
                Add(name, equals < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(equals + 1)));
            }
        }

        /// <summary>
        /// Compares the headers as sets of name=value pairs: names without case, in any order.
        /// </summary>
        public int CompareTo(HttpHeaders other)
        {
            return string.Compare(SortedPairs(this), other == null ? string.Empty : SortedPairs(other), StringComparison.Ordinal);
        }

        private static string SortedPairs(HttpHeaders headers)
        {
            List<string> pairs = new List<string>();
            foreach (IHttpHeader header in headers.m_Headers) pairs.Add(header.Name.ToLowerInvariant() + "=" + header.Value);
            pairs.Sort(StringComparer.Ordinal);
            return string.Join("&", pairs.ToArray());
        }

        public void Add(string headerName, string headerValue)
        {
            Add(headerName, new HttpHeaderValue(headerValue));
        }

        public void Add(string headerName, IHttpHeaderValue headerValue)
        {
            IHttpHeader header = this[headerName];
            if (header == null)
            {
                header = new HttpHeader(headerName);
                m_Headers.Add(header);
            }
            header.Add(headerValue);
        }

        public void Add(IHttpHeader header)
        {
            IHttpHeader existing = this[header.Name];
            if (existing == null)
            {
                m_Headers.Add(header);
                return;
            }
            for (int i = 0; i < header.Count; i++) existing.Add(header[i]);
        }

        public void Set(IHttpHeader header)
        {
            int index = IndexOf(header.Name);
            if (index < 0) m_Headers.Add(header);
            else m_Headers[index] = header;
        }

        public void Remove(string headerName)
        {
            int index = IndexOf(headerName);
            if (index >= 0) m_Headers.RemoveAt(index);
        }

        public void Clear()
        {
            m_Headers.Clear();
        }

        public int Count { get { return m_Headers.Count; } }

        public IHttpHeader this[string headerName]
        {
            get
            {
                int index = IndexOf(headerName);
                return index < 0 ? null : m_Headers[index];
            }
        }

        public IHttpHeader this[int index] { get { return m_Headers[index]; } }

        public string[] Keys
        {
            get
            {
                string[] keys = new string[m_Headers.Count];
                for (int i = 0; i < keys.Length; i++) keys[i] = m_Headers[i].Name;
                return keys;
            }
        }

        public object[] Values
        {
            get { return m_Headers.ToArray(); }
        }

        public void Log(IMonitoring monitoring, string strPrefix, MonitoringLevel level)
        {
            if (monitoring == null) return;
            foreach (IHttpHeader header in m_Headers)
            {
                monitoring.Log(strPrefix + header.Name + ": " + header.Value, level);
            }
        }

        /// <summary>
        /// The headers as the query part of a URI: name=value pairs, escaped, joined by '&amp;'.
        /// </summary>
        public string ToUriString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (IHttpHeader header in m_Headers)
            {
                if (sb.Length > 0) sb.Append('&');
                sb.Append(Uri.EscapeDataString(header.Name)).Append('=').Append(Uri.EscapeDataString(header.Value ?? string.Empty));
            }
            return sb.ToString();
        }

        private int IndexOf(string headerName)
        {
            for (int i = 0; i < m_Headers.Count; i++)
            {
                if (string.Equals(m_Headers[i].Name, headerName, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }
    }
}
