using System;
using System.Text;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Xml;

namespace ZalriRex.ContextData
{
    /// <summary>
    /// Associate a parameter name to a value to submit to a request. The value is stored depending on its type
    /// </summary>
    public class DataParameter
    {
        /// <summary>
        /// Parameter name
        /// </summary>
        public string Name;
        /// <summary>
        /// Parameter value, set to null if undefined
        /// </summary>
        public object Value;
        /// <summary>
        /// Parameter value type
        /// </summary>
        public DataParameterType Type;
        /// <summary>
        /// Initialize a new instance of the parameter
        /// </summary>
        /// <param name="name">Name of the parameter</param>
        /// <param name="type">Parameter type</param>
        /// <param name="value">Parameter value that must math the type</param>
        public DataParameter(string name, DataParameterType type, object value)
        {
            Name = name;
            Type = type;
            Value = value;
        }
        
        /// <summary>
        /// Initialize a new instance of the parameter, auto detecting parameter value type.
        /// If value is null or empty, an null type parameter is created
        /// </summary>
        /// <param name="name">Name of the parameter</param>
        /// <param name="value">Parameter value</param>
        public DataParameter(string name, object value)
        {
            // Type is inferred from the runtime type of the value. Null gives the Null type. Other
            // numeric types such as short or decimal, and every other object, fall through to
            // String.
            Name = name;
            Value = value;
            if (value == null)
            {
                Type = DataParameterType.Null;
                return;
            }
            // Int64 is also sent as Integer, so the receiver must accept values beyond the Int32
            // range.
            if (typeof(int).IsInstanceOfType(value) || 
                typeof(Int64).IsInstanceOfType(value))
            {
                Type = DataParameterType.Integer;
                return;
            }
            if (typeof(double).IsInstanceOfType(value) ||
                typeof(float).IsInstanceOfType(value))
            {
                Type = DataParameterType.Double;
                return;
            }
            if (typeof(DateTime).IsInstanceOfType(value))
            {
                Type = DataParameterType.DateTime;
                return;
            }
            if (typeof(bool).IsInstanceOfType(value))
            {
                Type = DataParameterType.Boolean;
                return;
            }
            Type = DataParameterType.String;
        }

        /// <summary>
        /// Encodes the parameter as one "name=code,value" query item, for example Count=i,42 or
        /// When=d,20240131235959. Null is written as "name=n".
        /// </summary>
        public override string ToString()
        {
            switch (Type)
            {
                case DataParameterType.Null:
                    return this.Name + "=n";
                case DataParameterType.Integer:
                    // Only string values are URI-escaped. Doubles and dates are written with the
                    // invariant culture; the other types use culture-dependent ToString, and the
                    // name is never escaped.
                    return this.Name + "=i," + this.Value.ToString();
                case DataParameterType.Double:
                    return this.Name + "=f," + Convert.ToString(this.Value, System.Globalization.CultureInfo.InvariantCulture);
                case DataParameterType.DateTime:
                    // The DateTime is formatted without any offset or kind, so the receiver sees
                    // local clock digits only.
                    return this.Name + "=d," + ((DateTime)this.Value).ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                case DataParameterType.Boolean:
                    return this.Name + "=b," + this.Value.ToString();
                case DataParameterType.String:
                default:
                    // Value must not be null here; a String-typed parameter built with the
                    // three-argument constructor and a null value throws.
                    return this.Name + "=s," + Uri.EscapeDataString(this.Value.ToString());
            }
        }
    }

    public class DataClient
    {
        /// <summary>
        /// Absolute path to the context data server and notification page
        /// *** DO NOT SET IT IN WEB CONTEXT
        ///     if it is run by contexdata services simply let it null ***
        ///     
        /// ex: http://localhost/ContextData/mynotify.aspx
        /// </summary>
        public string ContextDataServiceLocation { get; set; }
        /// <summary>
        /// This array is shared state: the params overload of Execute overwrites it, so concurrent
        /// Execute calls on one instance interfere.
        /// </summary>
        public DataParameter[] Parameters { get; set; }

        public DataClient() { }
        public DataClient(string contextDataServiceLocation)
        {
            this.ContextDataServiceLocation = contextDataServiceLocation;
        }
        private void TraceWebRequest(HttpWebRequest request)
        {
            TraceWebRequest(request, null);
        }
        private void TraceWebRequest(HttpWebRequest request, string data)
        {
            StringBuilder sbReq = new StringBuilder();
            sbReq.Append(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff"));
            sbReq.Append(" HWR ").Append(request.Method).Append(" ");
            sbReq.Append(request.RequestUri.ToString());
            sbReq.AppendLine();
            if (!String.IsNullOrEmpty(data))
            {
                // Line endings are normalized to CRLF and continuation lines are tab-indented, so
                // a multi-line body reads as one trace entry.
                sbReq.Append("\t").AppendLine(data.Replace("\r", "").Replace("\n", "\r\n\t"));
            }

            System.Diagnostics.Trace.WriteLine(sbReq.ToString());
        }
        private void TraceWebResponse(HttpStatusCode statusCode, string data)
        {
            StringBuilder sbRes = new StringBuilder();
            sbRes.Append(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff"));
            sbRes.Append(" HWR ").Append((int)statusCode).Append(" ");
            sbRes.AppendLine();
            if (!String.IsNullOrEmpty(data))
            {
                sbRes.Append("\t").AppendLine(data.Replace("\r", "").Replace("\n", "\r\n\t"));
            }
            System.Diagnostics.Trace.WriteLine(sbRes.ToString());
        }

        /// <summary>
        /// Issues a GET to the service location with action=RemoteData plus each parameter's
        /// ToString. source and procedure are appended unescaped. Non-success HTTP status codes
        /// make GetResponse throw WebException, and a body that is not XML throws on Load.
        /// </summary>
        public XmlDocument Execute(string source, string procedure)
        {
            StringBuilder strReq = new StringBuilder(this.ContextDataServiceLocation);
            strReq.Append("?action=RemoteData&source=").Append(source).Append("&exec=").Append(procedure);
            if (this.Parameters != null && this.Parameters.Length > 0)
            {
                foreach (var p in this.Parameters)
                {
                    strReq.Append('&').Append(p.ToString());
                }
            }

            // If ContextDataServiceLocation is null the URL starts with "?", and WebRequest.Create
            // throws UriFormatException.
            HttpWebRequest request = WebRequest.Create(strReq.ToString()) as HttpWebRequest;
            this.TraceWebRequest(request);

            using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(response.GetResponseStream());
                // The whole response is serialized again just for the trace, which costs time for
                // large result sets.
                this.TraceWebResponse(response.StatusCode, doc.OuterXml);
                return doc;
            }

        }
        /// <summary>
        /// The parameters are stored on the instance and stay there after the call, so a later
        /// two-argument Execute reuses them.
        /// </summary>
        public XmlDocument Execute(string source, string procedure, params DataParameter[] parameters)
        {
            this.Parameters = parameters;
            return Execute(source, procedure);
        }
    }
}
