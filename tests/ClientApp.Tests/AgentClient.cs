using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ClientApp.Tests
{
    /// <summary>
    /// A client of the agent application /agent/ as a desktop speaks to it: one session (its cookie),
    /// actions as ?action=name&amp;__pN=..., or POSTed lines, and the session's events by long poll,
    /// kept in arrival order ("sequence,code,fields").
    /// </summary>
    public sealed class AgentClient
    {
        private readonly string m_Base;
        private readonly CookieContainer m_Cookies = new CookieContainer();
        private readonly List<string> m_Events = new List<string>();
        private ulong m_Sequence;

        public AgentClient(string baseUri)
        {
            m_Base = baseUri;
        }

        public sealed class Answer
        {
            public int Status;
            public string Body;
        }

        public Answer Get(string pathAndQuery)
        {
            return Send("GET", pathAndQuery, null);
        }

        /// <summary>?action=name with the parameters as __p1, __p2 ... (written as given, not escaped).</summary>
        public Answer Action(string name, params string[] parameters)
        {
            var query = new StringBuilder("/agent/?action=").Append(name);
            for (int i = 0; i < parameters.Length; i++)
                query.Append("&__p").Append(i + 1).Append('=').Append(parameters[i]);
            return Get(query.ToString());
        }

        /// <summary>POST of the action with one parameter per line of the body.</summary>
        public Answer Post(string name, string body, string format = null)
        {
            return Send("POST", "/agent/?action=" + name + (format == null ? "" : "&fmt=" + format), body);
        }

        public Answer Login(string account, string extension = "*", string roles = "Agent", string password = ClientAppServer.Password)
        {
            return Post("~login", "DOMAIN\\" + account + ":" + password + "\n" + extension + "\nroles=" + roles);
        }

        public Answer Send(string verb, string pathAndQuery, string body)
        {
            var request = (HttpWebRequest)WebRequest.Create(m_Base + pathAndQuery);
            request.Method = verb;
            request.CookieContainer = m_Cookies;
            request.Timeout = 30000;
            request.KeepAlive = false;
            if (body != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                request.ContentLength = data.Length;
                using (Stream s = request.GetRequestStream())
                    s.Write(data, 0, data.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                response = e.Response as HttpWebResponse;
                if (response == null)
                    throw;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return new Answer { Status = (int)response.StatusCode, Body = reader.ReadToEnd() };
        }

        /// <summary>
        /// Long-polls the session's events until one matches (searching all received so far first);
        /// returns it, or null after the timeout.
        /// </summary>
        public string WaitEvent(Func<string, bool> match, int milliseconds = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (true)
            {
                string found = m_Events.FirstOrDefault(match);
                if (found != null)
                    return found;
                int left = (int)(end - DateTime.UtcNow).TotalSeconds;
                if (left < 1)
                    return null;
                Poll(Math.Min(left, 5));
            }
        }

        /// <summary>
        /// The event whose fields (after the sequence) start with the given text; fails the test
        /// (showing the events received) when none comes.
        /// </summary>
        public string Expect(string fields, int milliseconds = 10000)
        {
            string found = WaitEvent(e => e.Substring(e.IndexOf(',') + 1).StartsWith(fields, StringComparison.Ordinal), milliseconds);
            if (found == null)
                throw new Xunit.Sdk.XunitException("No event " + fields + "; received: " + string.Join(" | ", m_Events));
            return found;
        }

        /// <summary>All events received so far; then they are forgotten.</summary>
        public List<string> TakeEvents()
        {
            Poll(1);
            var events = new List<string>(m_Events);
            m_Events.Clear();
            return events;
        }

        private void Poll(int seconds)
        {
            Answer answer = Get("/agent/__events?fmt=plaintext&seq=" + m_Sequence + "&to=" + seconds);
            foreach (string line in answer.Body.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                m_Events.Add(line);
                ulong sequence;
                if (ulong.TryParse(line.Split(',')[0], out sequence) && sequence > m_Sequence)
                    m_Sequence = sequence;
            }
        }
    }
}
