/*
 * Splits an Event header value on ';' into the event name and an optional id parameter, so two
 * headers can be compared by both. The two parsing constructors repeat the same steps after the
 * base header stores the value. Any exception is swallowed, which leaves the name or id null.
 * CanonicalForm rebuilds the value from only these two parts and drops any other parameters.
 */
using System;

namespace ZalriRex.ApplicationServer
{
    public class EventHeader : BaseHeader
    {
        public static string HeaderName = "Event";
        public static string CompactHeaderName = "o";

        public EventHeader() : base() { }

        public EventHeader(IHttpHeader header)
            : base(header)
        {
            try
            {
                // Example: "presence;id=7;expires=60" gives event "presence" and id "7"; the
                // expires parameter is never read.
                string[] fieldValues = m_HeaderValue.Split(';'); //For ID and Event
                m_EventValue = fieldValues[0];
                for (int i = 1; i < fieldValues.Length; i++)
                {
                    // Any parameter whose name merely starts with "id" matches. One without '='
                    // throws on [1], and the inner catch skips it so the search goes on. The break
                    // keeps the first one that has a value.
                    if (fieldValues[i].StartsWith("id", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            m_Id = fieldValues[i].Split('=')[1];
                            break;
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the same parsing as the IHttpHeader constructor, on a raw value wrapped in a new
        /// header under the full header name.
        /// </summary>
        public EventHeader(string rawstring)
            : base(new HttpHeader(HeaderName, rawstring))
        {
            try
            {
                string[] fieldValues = m_HeaderValue.Split(';'); //For ID and Event
                m_EventValue = fieldValues[0];
                for (int i = 1; i < fieldValues.Length; i++)
                {
                    if (fieldValues[i].StartsWith("id", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            m_Id = fieldValues[i].Split('=')[1];
                            break;
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private string m_Id;
        private string m_EventValue;

        public string Id
        {
            get
            {
                return (m_Id);
            }
        }
        public string ParamterLessValue
        {
            get
            {
                return (m_EventValue);
            }
        }

        /// <summary>
        /// With event "presence" and id "7" this yields "presence;id=7". An empty id is treated
        /// like a missing one here.
        /// </summary>
        public string CanonicalForm
        {
            get
            {
                if (!String.IsNullOrEmpty(m_Id))
                {
                    return (ParamterLessValue + ";id=" + Id);
                }
                else
                {
                    return (ParamterLessValue);
                }
            }
        }

        /// <summary>
        /// Uses ordinal, case-sensitive string equality and checks the id before the name. A null
        /// part equals only another null, so an empty id and a null id do not match even though
        /// CanonicalForm treats them alike. Throws if header is null.
        /// </summary>
        public bool Match(EventHeader header)
        {
            if (m_Id == null)
            {
                if (header.m_Id != null)
                {
                    return (false);
                }
                if (m_EventValue == null)
                {
                    return (header.m_EventValue == null);
                }
                else
                {
                    return (m_EventValue.Equals(header.m_EventValue));
                }
            }
            else
            {
                if (m_EventValue == null)
                {
                    return (header.m_EventValue == null) && (m_Id.Equals(header.m_Id));
                }
                else
                {
                    return ((m_Id.Equals(header.m_Id)) && (m_EventValue.Equals(header.m_EventValue)));
                }
            }
        }
    }
}
