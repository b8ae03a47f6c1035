using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// A cookie: received in a Cookie header (name and value only) or sent in a Set-Cookie header,
    /// whose text is Value.
    /// </summary>
    [Serializable]
    public class HttpCookie : IHttpCookie
    {
        private readonly string m_Name;

        public HttpCookie(string name, string value)
        {
            m_Name = name;
            CookieValue = value;
            Expires = DateTime.MinValue;
        }

        public string CookieName { get { return m_Name; } }
        public string CookieValue { get; set; }
        public string Domain { get; set; }
        public string Path { get; set; }
        public DateTime Expires { get; set; }

        public string Value
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(m_Name).Append('=').Append(CookieValue);
                if (!string.IsNullOrEmpty(Path)) sb.Append("; Path=").Append(Path);
                if (!string.IsNullOrEmpty(Domain)) sb.Append("; Domain=").Append(Domain);
                if (Expires != DateTime.MinValue) sb.Append("; Expires=").Append(Expires.ToUniversalTime().ToString("R", CultureInfo.InvariantCulture));
                return sb.ToString();
            }
            set
            {
                CookieValue = value;
            }
        }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// The cookies of a message, by name (without case).
    /// </summary>
    [Serializable]
    public class HttpCookies : IHttpCookiesCollection
    {
        private readonly List<IHttpCookie> m_Cookies = new List<IHttpCookie>();

        public void Add(string cookieName, string cookieValue)
        {
            Add(new HttpCookie(cookieName, cookieValue));
        }

        public void Add(string cookieName, string cookieValue, string path)
        {
            Add(new HttpCookie(cookieName, cookieValue) { Path = path });
        }

        public void Add(string cookieName, string cookieValue, string path, string domain)
        {
            Add(new HttpCookie(cookieName, cookieValue) { Path = path, Domain = domain });
        }

        public void Add(string cookieName, string cookieValue, string path, string domain, DateTime expires)
        {
            Add(new HttpCookie(cookieName, cookieValue) { Path = path, Domain = domain, Expires = expires });
        }

        /// <summary>
        /// A cookie with the name of one already held replaces it.
        /// </summary>
        public void Add(IHttpCookie cookie)
        {
            Remove(cookie.CookieName);
            m_Cookies.Add(cookie);
        }

        public void Remove(string cookieName)
        {
            m_Cookies.RemoveAll(c => string.Equals(c.CookieName, cookieName, StringComparison.OrdinalIgnoreCase));
        }

        public void Clear()
        {
            m_Cookies.Clear();
        }

        public int Count { get { return m_Cookies.Count; } }

        public IHttpCookie this[string cookieName]
        {
            get { return m_Cookies.Find(c => string.Equals(c.CookieName, cookieName, StringComparison.OrdinalIgnoreCase)); }
        }

        public IHttpCookie this[int index] { get { return m_Cookies[index]; } }

        public string[] Keys
        {
            get { return m_Cookies.ConvertAll(c => c.CookieName).ToArray(); }
        }

        public IHttpCookie[] Values
        {
            get { return m_Cookies.ToArray(); }
        }

        /// <summary>
        /// Reads the pairs of a Cookie header ("a=1; b=2").
        /// </summary>
        public void Parse(string cookieHeader)
        {
            if (string.IsNullOrEmpty(cookieHeader)) return;
            foreach (string part in cookieHeader.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq <= 0) continue;
                Add(part.Substring(0, eq).Trim(), part.Substring(eq + 1).Trim());
            }
        }
    }
}
