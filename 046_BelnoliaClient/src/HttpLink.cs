using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Belnolia.Client
{
    /// <summary>
    /// The agent client's link to the server's client application (ClientApp, 049), an HTTP
    /// application such as http://127.0.0.1:8080/agent/. One link is one session (the server's
    /// session cookie is kept). An action is a POST of ?action=NAME&amp;fmt=uri whose body holds the
    /// parameters, one escaped line each. The key=value lines that ~connect and ~login answer are
    /// the client settings (ClientApp's client.NAME settings under NAME).
    /// </summary>
    public class HttpLink
    {
        private readonly CookieContainer m_Cookies = new CookieContainer();
        private readonly NameValueCollection m_ClientSettings = new NameValueCollection(StringComparer.OrdinalIgnoreCase);

        public HttpLink(Uri clientAppUri)
        {
            BaseUri = clientAppUri;
        }

        public Uri BaseUri { get; private set; }

        /// <summary>
        /// The settings the server sent (softphone, BrowserExtension, agentid, ...); null for a key it did not send.
        /// </summary>
        public NameValueCollection ClientSettings
        {
            get { return m_ClientSettings; }
        }

        /// <summary>
        /// Opens the session.
        /// </summary>
        public bool Connect()
        {
            return ReadSettings(Send("~connect"));
        }

        /// <summary>
        /// Logs the agent in on the session, with the extension the agent works on.
        /// </summary>
        public bool Login(string account, string password, string extension)
        {
            return ReadSettings(extension == null ? Send("~login", "\\" + account + ":" + password) : Send("~login", "\\" + account + ":" + password, extension));
        }

        /// <summary>
        /// Sends an action; the answer's text, or null when the server refused it or could not be reached.
        /// </summary>
        public string Send(string action, params string[] parameters)
        {
            StringBuilder body = new StringBuilder();
            foreach (string parameter in parameters)
                body.Append(Uri.EscapeDataString(parameter)).Append("\r\n");
            byte[] data = Encoding.UTF8.GetBytes(body.ToString());

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(BaseUri, "?action=" + Uri.EscapeDataString(action) + "&fmt=uri"));
            request.Method = "POST";
            request.CookieContainer = m_Cookies;
            request.ContentType = "text/plain; charset=utf-8";
            request.ContentLength = data.Length;
            try
            {
                using (Stream stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return reader.ReadToEnd();
            }
            catch (WebException)
            {
                return null;
            }
        }

        private bool ReadSettings(string answer)
        {
            if (answer == null)
                return false;
            foreach (string line in answer.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = line.IndexOf('=');
                // ClientApp sends its client settings as client.NAME (or client_NAME): the client reads NAME.
                if (separator > 0)
                    m_ClientSettings[Regex.Replace(line.Substring(0, separator), "^client[._]", "", RegexOptions.IgnoreCase)] = line.Substring(separator + 1);
            }
            return true;
        }
    }
}
