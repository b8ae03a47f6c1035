/*
 * Splits a Subscription-State value at the first ';' into a base state and parameter text, and
 * exposes the parameters through a nested collection with typed accessors for expires, reason and
 * retry-after. Every constructor calls Init after the base header has set the stored value, so the
 * split happens once, at construction. Later writes to Value replace only the base state and leave
 * the parsed parameters untouched. ToString joins the base state with the collection's own text,
 * so it reflects parameter edits made through Params.
 */
using System;

namespace ZalriRex.ApplicationServer
{
    public class SubscriptionStateHeader : BaseHeader
    {
        /// <summary>
        /// Assigned in every branch of Init, which every constructor calls, so it is not null once
        /// construction finishes.
        /// </summary>
        private SubscriptionStateHeaderParametersCollection m_Params;
        private string m_BaseValue;
        /// <summary>
        /// Raw text after the first ';', as it was read at construction.
        /// </summary>
        private string m_strParams;

        public static string HeaderName = "Subscription-State";
        public SubscriptionStateHeader() : base() { Init(); }

        public SubscriptionStateHeader(IHttpHeader header)
            : base(header)
        {
            Init();
        }

        public SubscriptionStateHeader(string rawstring)
            : base(new HttpHeader(HeaderName, rawstring))
        {
            Init();
        }

        private void Init()
        {
            if (String.IsNullOrEmpty(m_HeaderValue))
            {
                m_BaseValue = String.Empty;
                m_strParams = String.Empty;
                m_Params = new SubscriptionStateHeaderParametersCollection();
            }
            else
            {
                // Example: "active;expires=3600;reason=x" gives base "active" and parameter text
                // "expires=3600;reason=x". The Join puts back the semicolons between the later
                // fields.
                string[] fields = m_HeaderValue.Split(';');
                m_BaseValue = fields[0];
                // A value without ';' yields a single field, so the collection starts empty.
                if (fields.Length > 1)
                {
                    m_strParams = String.Join(";", fields, 1, fields.Length - 1);
                    m_Params = new SubscriptionStateHeaderParametersCollection(m_strParams);
                }
                else
                {
                    m_strParams = String.Empty;
                    m_Params = new SubscriptionStateHeaderParametersCollection();
                }
            }
        }

        /// <summary>
        /// Reads and writes see only the state before the parameters. Setting "active;expires=5"
        /// stores that whole string as the base state without reparsing it.
        /// </summary>
        public override string Value
        {
            get
            {
                return (m_BaseValue);
            }
            set
            {
                m_BaseValue = value;
            }
        }

        public SubscriptionStateHeaderParametersCollection Params
        {
            get
            {
                return (m_Params);
            }
        }

        public override string ToString()
        {
            // Parameters are written only when the collection holds any, so an empty collection
            // gives just the base state with no trailing ';'.
            if (m_Params.Parameters.Count > 0)
                return (m_BaseValue + ";" + m_Params.ToString());
            else
                return (m_BaseValue);
        }

        public class SubscriptionStateHeaderParametersCollection : HeaderParametersCollection
        {
            public SubscriptionStateHeaderParametersCollection(string rawstring)
                : base(rawstring)
            {
            }

            public SubscriptionStateHeaderParametersCollection()
            {
            }

            /// <summary>
            /// Here m_Params is the inherited parameter map, not the outer header's field. The
            /// getter returns null when the parameter is absent. The setter updates an existing
            /// parameter's value in place or adds a new ExpiresHeaderParameter under its name.
            /// </summary>
            public string Expires
            {
                get
                {
                    HeaderParameter param=null;
                    m_Params.TryGetValue(ExpiresHeaderParameter.ParamName, out param);
                    if (param != null)
                    {
                        return (param.Value);
                    }
                    else
                    {
                        return (null);
                    }
                }
                set
                {
                    if (m_Params.ContainsKey(ExpiresHeaderParameter.ParamName))
                    {
                        m_Params[ExpiresHeaderParameter.ParamName].Value = value;
                    }
                    else
                    {
                        m_Params[ExpiresHeaderParameter.ParamName] = new ExpiresHeaderParameter(value);
                    }
                }
            }

            /// <summary>
            /// Same lookup-or-add pattern as Expires, keyed by the reason parameter name.
            /// </summary>
            public string Reason
            {
                get
                {
                    HeaderParameter param=null;
                    m_Params.TryGetValue(ReasonHeaderParameter.ParamName, out param);
                    if (param != null)
                    {
                        return (param.Value);
                    }
                    else
                    {
                        return (null);
                    }
                }
                set
                {
                    if (m_Params.ContainsKey(ReasonHeaderParameter.ParamName))
                    {
                        m_Params[ReasonHeaderParameter.ParamName].Value = value;
                    }
                    else
                    {
                        m_Params[ReasonHeaderParameter.ParamName] = new ReasonHeaderParameter(value);
                    }
                }
            }

            /// <summary>
            /// Same lookup-or-add pattern as Expires, keyed by the retry-after parameter name.
            /// </summary>
            public string RetryAfter
            {
                get
                {
                    HeaderParameter param=null;
                    m_Params.TryGetValue(RetryAfterHeaderParameter.ParamName, out param);
                    if (param != null)
                    {
                        return (param.Value);
                    }
                    else
                    {
                        return (null);
                    }
                }
                set
                {
                    if (m_Params.ContainsKey(RetryAfterHeaderParameter.ParamName))
                    {
                        m_Params[RetryAfterHeaderParameter.ParamName].Value = value;
                    }
                    else
                    {
                        m_Params[RetryAfterHeaderParameter.ParamName] = new RetryAfterHeaderParameter(value);
                    }
                }
            }
        }
    }
}
