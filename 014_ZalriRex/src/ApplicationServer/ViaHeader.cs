/*
 * Parses and rebuilds one Via entry: transport protocol, sent-by host and port, and a parameter
 * collection. The nested collection gives typed access to maddr, ttl, received, rport and branch.
 * It caches the branch value under a lock and lets a host suffix be appended to the branch or read
 * from it. The outer class keeps m_sentBy in step with m_Host and m_Port through its setters.
 * ToString writes 'SIP/2.0/', the protocol, a space and the sent-by, followed by the parameters
 * when any exist.
 */
using System;

using static ZalriRex.ApplicationServer.SipHeaders;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.ApplicationServer
{
    public class ViaHeader
    {
        /// <summary>
        /// All typed accessors share the base m_Params dictionary. Getters return null for a
        /// missing parameter, and setters update the entry in place or insert a new typed
        /// parameter.
        /// </summary>
        public class ViaHeaderParametersCollection : HeaderParametersCollection
        {
            /// <summary>
            /// Cached branch text; it is meaningful only while m_branchValid is true.
            /// </summary>
            private string m_branch = null;
            /// <summary>
            /// Becomes true on the first Branch read or any Branch write and never resets, so later
            /// reads skip the dictionary.
            /// </summary>
            private bool m_branchValid = false;

            public ViaHeaderParametersCollection() : base() { }

            public ViaHeaderParametersCollection(string rawstring) : base(rawstring) { }

            public string Maddr
            {
                get
                {
                    HeaderParameter param = null;
                    m_Params.TryGetValue(MaddrHeaderParameter.ParamName, out param);
                    if (param != null)
                        return param.Value;
                    else
                        return null;
                }
                set
                {
                    if (m_Params.ContainsKey(MaddrHeaderParameter.ParamName))
                    {
                        m_Params[MaddrHeaderParameter.ParamName].Value = value;
                    }
                    else
                    {
                        m_Params[MaddrHeaderParameter.ParamName] = new MaddrHeaderParameter(value);
                    }
                }
            }

            public string Ttl
            {
                get
                {
                    HeaderParameter param = null;
                    m_Params.TryGetValue(TtlHeaderParameter.ParamName, out param);
                    if (param != null)
                        return param.Value;
                    else
                        return null;
                }
                set
                {
                    if (m_Params.ContainsKey(TtlHeaderParameter.ParamName))
                    {
                        m_Params[TtlHeaderParameter.ParamName].Value = value;
                    }
                    else
                    {
                        m_Params[TtlHeaderParameter.ParamName] = new TtlHeaderParameter(value);
                    }
                }
            }

            public string Received
            {
                get
                {
                    HeaderParameter param = null;
                    m_Params.TryGetValue(ReceivedHeaderParameter.ParamName, out param);
                    if (param != null)
                        return param.Value;
                    else
                        return null;
                }
                set
                {
                    if (m_Params.ContainsKey(ReceivedHeaderParameter.ParamName))
                    {
                        m_Params[ReceivedHeaderParameter.ParamName].Value = value;
                    }
                    else
                    {
                        m_Params[ReceivedHeaderParameter.ParamName] = new ReceivedHeaderParameter(value);
                    }
                }
            }

            public string Rport
            {
                get
                {
                    HeaderParameter param = null;
                    m_Params.TryGetValue(RportHeaderParameter.ParamName, out param);
                    // A present rport whose Value is null reads as an empty string, while a
                    // missing rport reads as null, so callers can tell the two apart.
                    if (param != null)
                    {
                        if (param.Value != null)
                            return param.Value;
                        else
                            return string.Empty;
                    }
                    else
                        return null;
                }
                set
                {
                    if (m_Params.ContainsKey(RportHeaderParameter.ParamName))
                    {
                        m_Params[RportHeaderParameter.ParamName].Value = value;
                    }
                    else
                    {
                        m_Params[RportHeaderParameter.ParamName] = new RportHeaderParameter(value);
                    }
                }
            }

            public string Branch
            {
                get
                {
                    // Locks on the collection itself, so the check-then-cache read and the
                    // setter's paired writes cannot interleave between threads.
                    lock (this)
                    {
                        if (m_branchValid)
                            return m_branch;
                        HeaderParameter param = null;
                        m_Params.TryGetValue(BranchHeaderParameter.ParamName, out param);
                        // A miss is cached too: m_branch stays null, and later reads return null
                        // without looking again. Only the Branch setter refreshes the cache, so a
                        // branch written into m_Params any other way is not seen.
                        m_branchValid = true;
                        if (param != null)
                            return m_branch = param.Value;
                        else
                            return null;
                    }
                }
                set
                {
                    lock (this)
                    {
                        if (m_Params.ContainsKey(BranchHeaderParameter.ParamName))
                        {
                            m_Params[BranchHeaderParameter.ParamName].Value = value;
                        }
                        else
                        {
                            m_Params[BranchHeaderParameter.ParamName] = new BranchHeaderParameter(value);
                        }
                        // Refreshes the cache inside the same lock, so dictionary and cache always
                        // agree after a write.
                        m_branch = value;
                        m_branchValid = true;
                    }
                    
                }
            }

            public string Host
            {
                get
                {
                    string branch = this.Branch;

                    if (branch == null)
                        return null;

                    // Splits at the first '-' only and returns the tail, or the whole branch when
                    // there is no '-'. 'b7-n1-n2' gives 'n1-n2', and 'b7' gives 'b7'.
                    string[] values = branch.Split(new char[] { '-' }, 2);

                    return values[values.Length - 1];
                }
                // Appends rather than replaces. Starting from 'b7', Host = 'n1' gives 'b7-n1',
                // then Host = 'n2' gives 'b7-n1-n2', which reads back as 'n1-n2'. With no branch
                // yet, it logs an error and changes nothing.
                set
                {
                    string branch = this.Branch;
                    if (branch == null)
                    {
                        Monitoring.Log("Could not set Host part of Branch because branch is not yet filled in!", MonitoringLevel.Error);
                        return;
                    }

                    Branch = branch + "-" + value;
                }
            }
        }

        private Protocol m_Protocol;
        private string m_Host;
        private int m_Port;
        /// <summary>
        /// Text written after the protocol in ToString; the parser and the Host, Port and SentBy
        /// setters keep it equal to host or host:port.
        /// </summary>
        private string m_sentBy;
        private ViaHeaderParametersCollection m_Params;
        /// <summary>
        /// Raw parameter text from parsing; it is used only to build m_Params.
        /// </summary>
        private string m_strParams;

        /// <summary>
        /// Defaults to UDP with port 0, which the Host setter treats as having no port.
        /// </summary>
        public ViaHeader()
        {
            m_Protocol = Protocol.UDP;
            m_sentBy = string.Empty;
            m_Host = string.Empty;
            m_Port = 0;
            m_Params = new ViaHeaderParametersCollection();
            m_strParams = string.Empty;
        }

        /// <summary>
        /// Parses text such as "SIP/2.0/UDP host:5060;branch=x". The first two '/' split off the
        /// version, the first space splits off the transport, and the first ';' splits off the
        /// parameters. On any failure the error is logged and the fields not yet set fall back
        /// to empty values.
        /// </summary>
        public ViaHeader(string rawstring)
        {
            try
            {
                string[] values = rawstring.Split(new char[] { '/' }, 3);
                string tmp = values[2].Trim();
                values = tmp.Split(new char[] { ' ' }, 2);
                m_Protocol = (Protocol)Enum.Parse(typeof(Protocol), values[0].Trim(), true);
                tmp = values[1];

                int pos = tmp.IndexOf(';');

                if (pos > 0)
                {
                    values[0] = tmp.Substring(0, pos);

                    // Without a ':' in the sent-by part, the port stays 0 and the sent-by is just
                    // the host.
                    if (values[0].Split(new char[] { ':' }).Length > 1)
                    {
                        m_Host = values[0].Split(new char[] { ':' })[0].Trim();
                        m_Port = Int32.Parse(values[0].Split(new char[] { ':' })[1]);
                        m_sentBy = m_Host + ":" + m_Port;
                    }
                    else
                    {
                        m_Host = values[0].Split(new char[] { ':' })[0].Trim();
                        m_sentBy = m_Host;
                    }
                    m_strParams = tmp.Substring(pos + 1);
                }
                else
                {
                    if (tmp.Split(new char[] { ':' }).Length > 1)
                    {
                        m_Host = tmp.Split(new char[] { ':' })[0].Trim();
                        m_Port = Int32.Parse(tmp.Split(new char[] { ':' })[1]);
                        m_sentBy = m_Host + ":" + m_Port;
                    }
                    else
                    {
                        m_Host = tmp.Trim();
                        m_sentBy = m_Host;
                    }
                    m_strParams = string.Empty;
                }

                m_Params = new ViaHeaderParametersCollection(m_strParams);
            }
            catch (Exception ex)
            {
                // Backfills the text fields and parameters so that ToString and Parameters still
                // work after a logged failure. m_Port keeps 0 unless it was already parsed, and
                // m_Protocol keeps whatever it held before the error.
                Monitoring.Log(ex);
                if (m_Host == null)
                    m_Host = string.Empty;
                if (m_sentBy == null)
                    m_sentBy = m_Host;
                if (m_strParams == null)
                    m_strParams = string.Empty;
                if (m_Params == null)
                    m_Params = new ViaHeaderParametersCollection();
            }
        }

        #region Properties

        public Protocol Protocol
        {
            get { return m_Protocol; }
            set { m_Protocol = value; }
        }

        public string Host
        {
            get { return m_Host; }
            set 
            { 
                m_Host = value;
                // Port 0 means no port: host 'h' gives sent-by 'h', while after Port = 5070 it
                // gives 'h:5070'.
                if (m_Port > 0)
                    m_sentBy = m_Host + ":" + m_Port;
                else
                    m_sentBy = m_Host;
            }
        }

        public int Port
        {
            get { return m_Port; }
            set 
            { 
                m_Port = value;
                // Always appends the port, even 0, so Port = 0 yields 'h:0' here, although the
                // Host setter would write 'h'.
                m_sentBy = m_Host + ":" + m_Port;
            }
        }

        public string SentBy
        {
            get
            {
                return m_sentBy;
            }
            set
            {
                // 'h2:5080' sets host 'h2' and port 5080. Text without ':' changes only the host
                // and leaves m_Port as it was. The sent-by is stored exactly as given, and a port
                // that fails Int32.Parse throws after m_sentBy and m_Host are already updated.
                m_sentBy = value;
                string[] values = value.Split(new char[] { ':' });
                if (values.Length > 1)
                {
                    m_Host = values[0].Trim();
                    m_Port = Int32.Parse(values[1]);
                }
                else
                {
                    m_Host = value.Trim();
                }
            }
        }

        public ViaHeaderParametersCollection Parameters
        {
            get { return m_Params; }
        }

        #endregion

        public override string ToString()
        {
            string s = m_sentBy;

            if (m_Params.Parameters.Count > 0)
                return "SIP/2.0/" + m_Protocol + " " + s + ";" + m_Params.ToString();
            else
                return "SIP/2.0/" + m_Protocol + " " + s;
        }
    }
}
