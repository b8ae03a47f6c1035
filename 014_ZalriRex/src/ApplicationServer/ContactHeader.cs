/*
 * Parses and rebuilds one Contact header entry. After the IdentityHeader base constructor has
 * handled the raw text, the string constructor builds a ContactHeaderParametersCollection from
 * m_strParams. The Params override hands that collection back as text, or null when it is empty.
 * The nested collection reads and writes the expires, q, instance-ID and both GRUU parameters by
 * name in its m_Params dictionary.
 */
using System;

using static ZalriRex.ApplicationServer.SipHeaders;

namespace ZalriRex.ApplicationServer
{
    public class ContactHeader : IdentityHeader
    {
        /// <summary>
        /// Adds named accessors over the inherited m_Params dictionary. Every getter returns null
        /// when its parameter is absent, and every setter either updates the existing entry in
        /// place or inserts a new typed parameter object under that name.
        /// </summary>
        public class ContactHeaderParametersCollection : HeaderParametersCollection
        {
            public ContactHeaderParametersCollection(string rawstring) : base(rawstring) { }

            public ContactHeaderParametersCollection() : base() { }

            public string Expires
            {
                get
                {
                    HeaderParameter param = null;
                    // TryGetValue leaves param null on a miss, so one null test covers both a
                    // missing key and a stored null entry.
                    m_Params.TryGetValue(ExpiresHeaderParameter.ParamName, out param);
                    if (param != null)
                        return param.Value;
                    else
                        return null;
                }
                set
                {
                    // Updating in place keeps the parameter object already stored, for example one
                    // parsed from the raw text, and only replaces its Value.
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

            public string Q
            {
                get
                {
                    HeaderParameter param = null;
                    m_Params.TryGetValue(QHeaderParameter.ParamName, out param);
                    if (param != null)
                        return param.Value;
                    else
                        return null;
                }
                set
                {
                    if (m_Params.ContainsKey(QHeaderParameter.ParamName))
                    {
                        m_Params[QHeaderParameter.ParamName].Value = value;
                    }
                    else
                    {
                        m_Params[QHeaderParameter.ParamName] = new QHeaderParameter(value);
                    }
                }
            }

            public string InstanceID
            {
                get
                {
                    HeaderParameter param = null;
                    m_Params.TryGetValue(InstanceIDParameter.ParamName, out param);
                    if (param != null)
                        return param.Value;
                    else
                        return null;
                }
                set
                {
                    if (m_Params.ContainsKey(InstanceIDParameter.ParamName))
                    {
                        m_Params[InstanceIDParameter.ParamName].Value = value;
                    }
                    else
                    {
                        m_Params[InstanceIDParameter.ParamName] = new InstanceIDParameter(value);
                    }
                }
            }

            public string PublicGruu
            {
                get
                {
                    HeaderParameter param = null;
                    m_Params.TryGetValue(PublicGruuParameter.ParamName, out param);
                    if (param != null)
                        return param.Value;
                    else
                        return null;
                }
                set
                {
                    if (m_Params.ContainsKey(PublicGruuParameter.ParamName))
                    {
                        m_Params[PublicGruuParameter.ParamName].Value = value;
                    }
                    else
                    {
                        m_Params[PublicGruuParameter.ParamName] = new PublicGruuParameter(value);
                    }
                }
            }

            public string TempGruu
            {
                get
                {
                    HeaderParameter param = null;
                    m_Params.TryGetValue(TempGruuParameter.ParamName, out param);
                    if (param != null)
                        return param.Value;
                    else
                        return null;
                }
                set
                {
                    if (m_Params.ContainsKey(TempGruuParameter.ParamName))
                    {
                        m_Params[TempGruuParameter.ParamName].Value = value;
                    }
                    else
                    {
                        m_Params[TempGruuParameter.ParamName] = new TempGruuParameter(value);
                    }
                }
            }
        }

        /// <summary>
        /// Parameter collection for this contact; it stays null if building it in the string
        /// constructor throws.
        /// </summary>
        private ContactHeaderParametersCollection m_Params;

        public ContactHeader(string rawstring) : base(rawstring)
        {
            try
            {
                // Errors here are logged and swallowed, so bad parameter text gives a header whose
                // Parameters is null instead of a failed construction.
                m_Params = new ContactHeaderParametersCollection(m_strParams);
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex);
            }
        }

        /// <summary>
        /// Builds a contact from a URI with an empty parameter collection; other base fields keep
        /// whatever the parameterless IdentityHeader constructor leaves.
        /// </summary>
        public ContactHeader(SipURI uri)
        {
            m_Uri = uri;
            m_Params = new ContactHeaderParametersCollection();
        }

        public ContactHeaderParametersCollection Parameters
        {
            get { return m_Params; }
        }

        protected override string Params
        {
            get
            {
                // An empty collection yields null rather than an empty string, so the caller can
                // tell that there is no parameter text to write.
                if (m_Params.Parameters.Count > 0)
                    return Parameters.ToString();
                else
                    return null;
            }
        }
    }
}
