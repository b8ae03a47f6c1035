// Stand-in for the Salesforce partner SOAP API (SOAP 1.1, document/literal, urn:partner.soap.sforce.com) that
// the dialer's Salesforce contact source calls (072 SFContactsProvider through its proxy SFS.SforceService; the
// source's `connection` setting is this stand-in's address). It listens on this machine only and keeps its
// records in memory, loaded from a JSON file of tables:
//
//   {"CampaignMember": [{"Id": "00v1", "CampaignId": "701A", "LeadId": "00Q1", "belnolia__Dialer_priority__c": 1}],
//    "Lead": [{"Id": "00Q1", "Phone": "0471100001", "MobilePhone": null}], "Contact": []}
//
//   POST /services/Soap/u/<version>   login(username, password), checked against --user and --password: a session
//                                     id and the server address (this one); query(queryString), update(sObjects)
//                                     and create(sObjects) with that session in the SessionHeader, else the fault
//                                     INVALID_SESSION_ID
//   GET  /records/<type>/<id>         one record as JSON (what tests read back)
//
// query runs SOQL on the records: SELECT fields FROM type [WHERE ...] [ORDER BY field [ASC|DESC]] [LIMIT n]. A
// field is one of the record or relation.field, the relation being the record that <relation>Id names in the
// table of that name (lead.phone: the Phone of the Lead whose Id is the member's LeadId; campaign.id: the
// member's CampaignId); the fields of one relation come back as one element, as the partner API gives them.
// WHERE compares with = != <> < <= > >= against 'text', numbers, dates and times, NULL, TRUE and FALSE, with
// AND, OR, NOT and parentheses; names are case-insensitive. update sets the given fields (fieldsToNull clears
// them), create adds a record with a new id.
//
//   dotnet stubs/Salesforce/bin/Debug/net10.0/Salesforce.dll [--port 8099] [--data members.json] [--user U --password P]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Xml;

namespace SalesforceStandIn
{
    public static class Program
    {
        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string Partner = "urn:partner.soap.sforce.com";
        private const string SObjects = "urn:sobject.partner.soap.sforce.com";
        private const string Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        private static readonly Dictionary<string, List<Dictionary<string, string>>> s_Tables = new Dictionary<string, List<Dictionary<string, string>>>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> s_Sessions = new HashSet<string>();
        private static string s_Address, s_User = "dialer@example.com", s_Password = "secret";
        private static int s_NextId;

        public static int Main(string[] args)
        {
            int port = 8099;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") Load(File.ReadAllText(args[i + 1]));
                else if (args[i] == "--user") s_User = args[i + 1];
                else if (args[i] == "--password") s_Password = args[i + 1];
            }
            s_Address = "http://127.0.0.1:" + port;
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(s_Address + "/");
                listener.Start();
                Console.WriteLine("Salesforce stand-in listening on {0}", s_Address);
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    try
                    {
                        lock (s_Tables)
                            Answer(context);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex.Message);
                        try { Fault(context.Response, ex is FormatException ? "MALFORMED_QUERY" : "UNKNOWN_EXCEPTION", ex.Message); } catch { }
                    }
                }
            }
        }

        private static void Load(string json)
        {
            using (JsonDocument document = JsonDocument.Parse(json))
                foreach (JsonProperty table in document.RootElement.EnumerateObject())
                {
                    List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
                    foreach (JsonElement row in table.Value.EnumerateArray())
                    {
                        Dictionary<string, string> record = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (JsonProperty field in row.EnumerateObject())
                            record[field.Name] = field.Value.ValueKind == JsonValueKind.Null ? null : field.Value.ValueKind == JsonValueKind.String ? field.Value.GetString() : field.Value.GetRawText();
                        rows.Add(record);
                    }
                    s_Tables[table.Name] = rows;
                }
        }

        private static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            Console.WriteLine("{0} {1}", request.HttpMethod, path);
            if (request.HttpMethod == "GET" && path.StartsWith("/records/"))
            {
                string[] parts = path.Substring(9).Split('/');
                Dictionary<string, string> record = parts.Length == 2 ? Find(parts[0], Uri.UnescapeDataString(parts[1])) : null;
                Send(context.Response, record == null ? 404 : 200, "application/json", JsonSerializer.Serialize(record ?? new Dictionary<string, string>()));
                return;
            }
            if (request.HttpMethod != "POST" || !path.StartsWith("/services/Soap/"))
            {
                Send(context.Response, 404, "text/plain", "Not found");
                return;
            }
            XmlDocument envelope = new XmlDocument();
            envelope.Load(request.InputStream);
            XmlNamespaceManager ns = new XmlNamespaceManager(envelope.NameTable);
            ns.AddNamespace("s", Soap);
            ns.AddNamespace("p", Partner);
            XmlElement call = (XmlElement)envelope.SelectSingleNode("/s:Envelope/s:Body/*", ns);
            if (call.LocalName != "login")
            {
                XmlNode session = envelope.SelectSingleNode("/s:Envelope/s:Header/p:SessionHeader/p:sessionId", ns);
                if (session == null || !s_Sessions.Contains(session.InnerText))
                {
                    Fault(context.Response, "INVALID_SESSION_ID", "Invalid Session ID found in SessionHeader: Illegal Session");
                    return;
                }
            }
            StringBuilder result = new StringBuilder();
            switch (call.LocalName)
            {
                case "login":
                    if (Child(call, "username") != s_User || Child(call, "password") != s_Password)
                    {
                        Fault(context.Response, "INVALID_LOGIN", "Invalid username, password, security token; or user locked out.");
                        return;
                    }
                    string id = Guid.NewGuid().ToString("N");
                    s_Sessions.Add(id);
                    result.AppendFormat("<result><serverUrl>{0}</serverUrl><sessionId>{1}</sessionId><userId>005000000000001</userId></result>", Escape(s_Address + path), id);
                    break;
                case "query":
                    Query(Child(call, "queryString"), result);
                    break;
                case "update":
                case "create":
                    foreach (XmlElement o in call.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "sObjects"))
                        Save(o, call.LocalName == "create", result);
                    break;
                default:
                    Fault(context.Response, "INVALID_OPERATION", "Not supported by the stand-in: " + call.LocalName);
                    return;
            }
            Send(context.Response, 200, "text/xml; charset=utf-8", string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"{0}\" xmlns=\"{1}\" xmlns:sf=\"{2}\" xmlns:xsi=\"{3}\"><soapenv:Body><{4}Response>{5}</{4}Response></soapenv:Body></soapenv:Envelope>",
                Soap, Partner, SObjects, Xsi, call.LocalName, result));
        }

        private static void Query(string text, StringBuilder result)
        {
            Soql query = new Soql(text);
            List<Dictionary<string, string>> rows;
            if (!s_Tables.TryGetValue(query.Type, out rows))
                throw new FormatException("sObject type '" + query.Type + "' is not supported.");
            IEnumerable<Dictionary<string, string>> matches = rows.Where(r => query.Where(r));
            if (query.OrderBy != null)
            {
                Comparer<string> order = Comparer<string>.Create((a, b) => a == null || b == null ? (a == null ? 0 : 1) - (b == null ? 0 : 1) : CompareValues(a, b));
                matches = query.Descending ? matches.OrderByDescending(r => Value(r, query.OrderBy), order) : matches.OrderBy(r => Value(r, query.OrderBy), order);
            }
            List<Dictionary<string, string>> found = matches.Take(query.Limit).ToList();
            result.Append("<result xsi:type=\"QueryResult\"><done>true</done><queryLocator xsi:nil=\"true\"/>");
            foreach (Dictionary<string, string> record in found)
            {
                result.Append("<records xsi:type=\"sf:sObject\">");
                Record(TableName(query.Type), record, query.Fields, result);
                result.Append("</records>");
            }
            result.AppendFormat("<size>{0}</size></result>", found.Count);
        }

        /// <summary>A record's type, its Id (nil unless selected), then the selected fields in order.</summary>
        private static void Record(string type, Dictionary<string, string> record, List<string> fields, StringBuilder result)
        {
            result.AppendFormat("<sf:type>{0}</sf:type>", Escape(type));
            Field(result, "Id", fields.Any(f => f.Equals("Id", StringComparison.OrdinalIgnoreCase)) ? Get(record, "Id") : null);
            HashSet<string> relations = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string field in fields)
            {
                int dot = field.IndexOf('.');
                if (dot < 0)
                {
                    Field(result, record.Keys.FirstOrDefault(k => k.Equals(field, StringComparison.OrdinalIgnoreCase)) ?? field, Get(record, field));
                    continue;
                }
                string relation = field.Substring(0, dot);
                if (!relations.Add(relation))
                    continue;
                string table = TableName(relation);
                Dictionary<string, string> related = Find(table, Get(record, relation + "Id"));
                if (related == null)
                {
                    result.AppendFormat("<sf:{0} xsi:nil=\"true\"/>", table);
                    continue;
                }
                result.AppendFormat("<sf:{0} xsi:type=\"sf:sObject\">", table);
                Record(table, related, fields.Where(f => f.StartsWith(relation + ".", StringComparison.OrdinalIgnoreCase)).Select(f => f.Substring(dot + 1)).ToList(), result);
                result.AppendFormat("</sf:{0}>", table);
            }
        }

        private static void Save(XmlElement o, bool create, StringBuilder result)
        {
            string type = null, id = null;
            List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
            foreach (XmlElement e in o.ChildNodes.OfType<XmlElement>())
            {
                bool nil = e.GetAttribute("nil", Xsi) == "true";
                if (e.LocalName == "type") type = e.InnerText;
                else if (e.LocalName == "Id") id = nil ? null : e.InnerText;
                else if (e.LocalName == "fieldsToNull") fields.Add(new KeyValuePair<string, string>(e.InnerText, null));
                else fields.Add(new KeyValuePair<string, string>(e.LocalName, nil ? null : e.InnerText));
            }
            Dictionary<string, string> record = null;
            if (create && !string.IsNullOrEmpty(type))
            {
                List<Dictionary<string, string>> rows;
                if (!s_Tables.TryGetValue(type, out rows))
                    s_Tables[type] = rows = new List<Dictionary<string, string>>();
                id = type.Substring(0, Math.Min(3, type.Length)).ToUpperInvariant() + (++s_NextId).ToString("D12");
                record = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["Id"] = id };
                rows.Add(record);
            }
            else if (!create)
                record = Find(type, id);
            if (record == null)
            {
                result.Append("<result><errors><message>entity is deleted or of another type</message><statusCode>ENTITY_IS_DELETED</statusCode></errors><id xsi:nil=\"true\"/><success>false</success></result>");
                return;
            }
            foreach (KeyValuePair<string, string> field in fields)
                record[field.Key] = field.Value;
            result.AppendFormat("<result><id>{0}</id><success>true</success></result>", Escape(id));
        }

        /// <summary>A field of a record, or of the record a relation names (relation.field).</summary>
        internal static string Value(Dictionary<string, string> record, string field)
        {
            int dot = field.IndexOf('.');
            if (dot < 0)
                return Get(record, field);
            string relation = field.Substring(0, dot), part = field.Substring(dot + 1);
            string relatedId = Get(record, relation + "Id");
            if (part.Equals("Id", StringComparison.OrdinalIgnoreCase))
                return relatedId;
            Dictionary<string, string> related = Find(TableName(relation), relatedId);
            return related == null ? null : Get(related, part);
        }

        internal static int CompareValues(string a, string b)
        {
            double x, y;
            if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                return x.CompareTo(y);
            DateTimeOffset d, e;
            if (DateTimeOffset.TryParse(a, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out d) && DateTimeOffset.TryParse(b, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out e))
                return d.CompareTo(e);
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static string Get(Dictionary<string, string> record, string field)
        {
            string value;
            return record != null && record.TryGetValue(field, out value) ? value : null;
        }

        private static Dictionary<string, string> Find(string table, string id)
        {
            List<Dictionary<string, string>> rows;
            if (table == null || id == null || !s_Tables.TryGetValue(table, out rows))
                return null;
            return rows.FirstOrDefault(r => string.Equals(Get(r, "Id"), id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The table's name as the data spells it (Lead for lead), else the name capitalised.</summary>
        private static string TableName(string name)
        {
            return s_Tables.Keys.FirstOrDefault(k => k.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? char.ToUpperInvariant(name[0]) + name.Substring(1);
        }

        private static string Child(XmlElement element, string name)
        {
            XmlElement child = element.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == name);
            return child == null ? null : child.InnerText;
        }

        private static void Field(StringBuilder result, string name, string value)
        {
            if (value == null)
                result.AppendFormat("<sf:{0} xsi:nil=\"true\"/>", name);
            else
                result.AppendFormat("<sf:{0}>{1}</sf:{0}>", name, Escape(value));
        }

        private static string Escape(string text)
        {
            return SecurityElement.Escape(text);
        }

        private static void Fault(HttpListenerResponse response, string code, string message)
        {
            Send(response, 500, "text/xml; charset=utf-8", string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"{0}\" xmlns:sf=\"{1}\"><soapenv:Body><soapenv:Fault><faultcode>sf:{2}</faultcode><faultstring>{2}: {3}</faultstring></soapenv:Fault></soapenv:Body></soapenv:Envelope>",
                Soap, Partner, code, Escape(message)));
        }

        private static void Send(HttpListenerResponse response, int status, string contentType, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }

    /// <summary>A SOQL query of the subset the stand-in answers (see Program).</summary>
    internal sealed class Soql
    {
        private readonly List<string> m_Tokens;
        private int m_Position;

        public readonly List<string> Fields = new List<string>();
        public readonly string Type;
        public readonly Func<Dictionary<string, string>, bool> Where = r => true;
        public readonly string OrderBy;
        public readonly bool Descending;
        public readonly int Limit = int.MaxValue;

        public Soql(string text)
        {
            m_Tokens = Tokenize(text);
            Expect("select");
            do Fields.Add(Next()); while (Accept(","));
            Expect("from");
            Type = Next();
            if (Accept("where"))
                Where = Or();
            if (Accept("order"))
            {
                Expect("by");
                OrderBy = Next();
                Descending = Accept("desc");
                if (!Descending)
                    Accept("asc");
            }
            if (Accept("limit"))
                Limit = int.Parse(Next(), CultureInfo.InvariantCulture);
            if (m_Position < m_Tokens.Count)
                throw new FormatException("Unexpected token: " + m_Tokens[m_Position]);
        }

        private Func<Dictionary<string, string>, bool> Or()
        {
            Func<Dictionary<string, string>, bool> left = And();
            while (Accept("or"))
            {
                Func<Dictionary<string, string>, bool> a = left, b = And();
                left = r => a(r) || b(r);
            }
            return left;
        }

        private Func<Dictionary<string, string>, bool> And()
        {
            Func<Dictionary<string, string>, bool> left = Not();
            while (Accept("and"))
            {
                Func<Dictionary<string, string>, bool> a = left, b = Not();
                left = r => a(r) && b(r);
            }
            return left;
        }

        private Func<Dictionary<string, string>, bool> Not()
        {
            if (Accept("not"))
            {
                Func<Dictionary<string, string>, bool> negated = Not();
                return r => !negated(r);
            }
            if (Accept("("))
            {
                Func<Dictionary<string, string>, bool> inner = Or();
                Expect(")");
                return inner;
            }
            string field = Next(), op = Next(), literal = Next();
            if (!new[] { "=", "!=", "<>", "<", "<=", ">", ">=" }.Contains(op))
                throw new FormatException("Unexpected operator: " + op);
            string other = Literal(literal);
            return r => Compare(Program.Value(r, field), op, other);
        }

        private static bool Compare(string value, string op, string other)
        {
            if (value == null || other == null)
                return op == "=" ? value == other : (op == "!=" || op == "<>") && value != other;
            int c = Program.CompareValues(value, other);
            switch (op)
            {
                case "=": return c == 0;
                case "<": return c < 0;
                case "<=": return c <= 0;
                case ">": return c > 0;
                case ">=": return c >= 0;
                default: return c != 0;
            }
        }

        /// <summary>A literal's value: quoted text unescaped, NULL null, others as written.</summary>
        private static string Literal(string token)
        {
            if (token.Equals("null", StringComparison.OrdinalIgnoreCase))
                return null;
            if (!token.StartsWith("'"))
                return token;
            StringBuilder text = new StringBuilder();
            for (int i = 1; i < token.Length - 1; i++)
                text.Append(token[i] == '\\' && i + 1 < token.Length - 1 ? token[++i] : token[i]);
            return text.ToString();
        }

        private static List<string> Tokenize(string text)
        {
            List<string> tokens = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                int start = i;
                if (c == '\'')
                {
                    for (i++; i < text.Length && text[i] != '\''; i++)
                        if (text[i] == '\\')
                            i++;
                    i++;
                }
                else if ("(),".IndexOf(c) >= 0)
                    i++;
                else if ("=<>!".IndexOf(c) >= 0)
                {
                    i++;
                    if (i < text.Length && "=>".IndexOf(text[i]) >= 0)
                        i++;
                }
                else
                    while (i < text.Length && !char.IsWhiteSpace(text[i]) && "(),=<>!'".IndexOf(text[i]) < 0)
                        i++;
                tokens.Add(text.Substring(start, Math.Min(i, text.Length) - start));
            }
            return tokens;
        }

        private bool Accept(string word)
        {
            if (m_Position < m_Tokens.Count && m_Tokens[m_Position].Equals(word, StringComparison.OrdinalIgnoreCase))
            {
                m_Position++;
                return true;
            }
            return false;
        }

        private void Expect(string word)
        {
            if (!Accept(word))
                throw new FormatException("Expected " + word.ToUpperInvariant());
        }

        private string Next()
        {
            if (m_Position >= m_Tokens.Count)
                throw new FormatException("Unexpected end of query");
            return m_Tokens[m_Position++];
        }
    }
}
