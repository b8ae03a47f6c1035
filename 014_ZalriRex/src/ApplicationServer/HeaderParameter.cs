using System;
using System.Collections.Generic;
using System.Text;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// One parameter of a SIP header ("name=value", or a bare "name" whose value is null).
    /// </summary>
    public class HeaderParameter
    {
        private string m_Name;
        private string m_Value;

        public HeaderParameter(string name, string val)
        {
            m_Name = name;
            m_Value = val;
        }

        public string Name
        {
            get { return m_Name; }
        }

        public string Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public override string ToString()
        {
            return m_Value == null ? m_Name : m_Name + "=" + m_Value;
        }

        /// <summary>
        /// Splits at the first '='; known names become their typed parameter.
        /// </summary>
        public static HeaderParameter CreateParameter(string rawstring)
        {
            string name = rawstring.Trim();
            string val = null;
            int x = name.IndexOf('=');
            if (x >= 0)
            {
                val = name.Substring(x + 1).Trim();
                name = name.Substring(0, x).Trim();
            }
            return new HeaderParameter(name, val);
        }
    }

    public class TagHeaderParameter : HeaderParameter
    {
        public const string ParamName = "tag";
        public TagHeaderParameter(string val) : base(ParamName, val) { }
    }

    public class BranchHeaderParameter : HeaderParameter
    {
        public const string ParamName = "branch";
        /// <summary>The RFC 3261 branch prefix.</summary>
        public const string MagicCookie = "z9hG4bK";
        public BranchHeaderParameter(string val) : base(ParamName, val) { }
    }

    public class ExpiresHeaderParameter : HeaderParameter
    {
        public const string ParamName = "expires";
        public ExpiresHeaderParameter(string val) : base(ParamName, val) { }
    }

    public class TtlHeaderParameter : HeaderParameter
    {
        public const string ParamName = "ttl";
        public TtlHeaderParameter(string val) : base(ParamName, val) { }
    }

    public class RportHeaderParameter : HeaderParameter
    {
        public const string ParamName = "rport";
        public RportHeaderParameter(string val) : base(ParamName, val) { }
    }

    public class RetryAfterHeaderParameter : HeaderParameter
    {
        public const string ParamName = "retry-after";
        public RetryAfterHeaderParameter(string val) : base(ParamName, val) { }
    }

    public class ReceivedHeaderParameter : HeaderParameter
    {
        public const string ParamName = "received";
        public ReceivedHeaderParameter(string val) : base(ParamName, val) { }
    }

    public class ReasonHeaderParameter : HeaderParameter
    {
        public const string ParamName = "reason";
        public ReasonHeaderParameter(string val) : base(ParamName, val) { }
    }

    public class QHeaderParameter : HeaderParameter
    {
        public const string ParamName = "q";
        public QHeaderParameter(string val) : base(ParamName, val) { }
    }

    public class MaddrHeaderParameter : HeaderParameter
    {
        public const string ParamName = "maddr";
        public MaddrHeaderParameter(string val) : base(ParamName, val) { }
    }

    public class TempGruuParameter : HeaderParameter
    {
        public const string ParamName = "temp-gruu";
        public TempGruuParameter(string val) : base(ParamName, val) { }
    }

    public class PublicGruuParameter : HeaderParameter
    {
        public const string ParamName = "pub-gruu";
        public PublicGruuParameter(string val) : base(ParamName, val) { }
    }

    public class InstanceIDParameter : HeaderParameter
    {
        public const string ParamName = "+sip.instance";
        public InstanceIDParameter(string val) : base(ParamName, val) { }
    }

    /// <summary>
    /// The parameters of a header, by name (names compare case-insensitively), in the order they
    /// were added.
    /// </summary>
    public class HeaderParametersCollection
    {
        protected ParameterTable m_Params = new ParameterTable();

        /// <summary>Parameters by name, kept in insertion order.</summary>
        public class ParameterTable : Dictionary<string, HeaderParameter>
        {
            private readonly List<string> m_Order = new List<string>();

            public ParameterTable() : base(StringComparer.OrdinalIgnoreCase) { }

            public new HeaderParameter this[string name]
            {
                get { return base[name]; }
                set
                {
                    if (!ContainsKey(name)) m_Order.Add(name);
                    base[name] = value;
                }
            }

            public new bool Remove(string name)
            {
                m_Order.RemoveAll(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
                return base.Remove(name);
            }

            public IEnumerable<HeaderParameter> InOrder
            {
                get { foreach (string name in m_Order) yield return base[name]; }
            }
        }

        public HeaderParametersCollection()
        {
        }

        /// <summary>
        /// Reads "a=1;b;c=\"x;y\"": split on ';' outside double quotes.
        /// </summary>
        public HeaderParametersCollection(string rawstring)
        {
            if (string.IsNullOrEmpty(rawstring)) return;
            bool inQuotes = false;
            StringBuilder sb = new StringBuilder(32);
            foreach (char c in rawstring + ";")
            {
                if (c == '"') inQuotes = !inQuotes;
                if (c == ';' && !inQuotes)
                {
                    if (sb.ToString().Trim().Length > 0) Add(HeaderParameter.CreateParameter(sb.ToString()));
                    sb.Length = 0;
                }
                else
                {
                    sb.Append(c);
                }
            }
        }

        /// <summary>The parameters by name.</summary>
        public ParameterTable Parameters
        {
            get { return m_Params; }
        }

        public int Count
        {
            get { return m_Params.Count; }
        }

        /// <summary>Adds the parameter, replacing one of the same name.</summary>
        public void Add(HeaderParameter parameter)
        {
            m_Params[parameter.Name] = parameter;
        }

        public void Remove(string name)
        {
            m_Params.Remove(name);
        }

        public string this[string name]
        {
            get
            {
                HeaderParameter param;
                return m_Params.TryGetValue(name, out param) ? param.Value : null;
            }
            set { m_Params[name] = new HeaderParameter(name, value); }
        }

        public override string ToString()
        {
            List<string> parts = new List<string>();
            foreach (HeaderParameter param in m_Params.InOrder) parts.Add(param.ToString());
            return string.Join(";", parts.ToArray());
        }
    }
}
