// Stand-in for the InfluxDB 2 HTTP API that the InfluxDB export (059 InfluxDBApplication, settings ServiceUri,
// Organization, Token) writes to and reads its plans from. It listens on this machine only and keeps one
// organization (--org, with a 16 hex digit id made at start), its buckets (--bucket name[:retentionSeconds], as the
// provisioning would make them, or POST /api/v2/buckets) with the points written to them, and its authorizations
// (the operator token --token, all permissions), in memory. Every /api/v2 request needs "Authorization: Token <t>"
// of an active authorization (401); a read-only token reads (queries, lists) only its buckets (403 otherwise).
//
//   POST   /api/v2/write?org=|orgID=&bucket=&precision=ns|us|ms|s   line protocol: 204; 400 for a bad line, 404 for
//                                                                    an unknown bucket or organization
//   POST   /api/v2/query?org=|orgID=          Flux (application/vnd.flux, or JSON {"query"}), answered as annotated
//                                             CSV from what was written. The Flux it runs: from(bucket:), range(start:
//                                             [, stop:]), filter(fn: (r) => r.col == "v" / != with and, or, parentheses),
//                                             last(), first(), pivot(rowKey:, columnKey:, valueColumn:), group([columns:]),
//                                             keep(columns:), drop(columns:); anything else is a 400.
//   GET    /api/v2/buckets?org=|orgID=[&name=]   {"buckets":[{id, orgID, name, retentionRules:[{type, everySeconds,
//                                             shardGroupDurationSeconds}]}]}
//   POST   /api/v2/buckets                    {orgID, name, retentionRules}: 201 with the bucket (422 when it exists)
//   PATCH  /api/v2/buckets/{id}               {name, retentionRules}: the updated bucket
//   GET    /api/v2/orgs?org=|orgID=           {"orgs":[{id, name}]}
//   GET    /api/v2/authorizations?org=|orgID=  {"authorizations":[{id, token, status, description, orgID, org,
//                                             permissions:[{action, resource:{type, id, name, orgID}}]}]}
//   POST   /api/v2/authorizations             {orgID, description, status, permissions}: 201 with a new token (404
//                                             when orgID is not the organization's id)
//   GET    /api/v2/authorizations/{id}, DELETE /api/v2/authorizations/{id} (204)
//
//   dotnet stubs/InfluxDB/bin/Debug/net10.0/InfluxDB.dll [--port 8086] [--org belnolia] [--token influxdb-token]
//          [--bucket config --bucket realtime:86400 ...]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace InfluxDBStandIn
{
    public static class Program
    {
        private static string s_Org = "belnolia";
        private static readonly string s_OrgId = NewId();
        private static readonly List<Bucket> s_Buckets = new List<Bucket>();
        private static readonly List<JsonObject> s_Authorizations = new List<JsonObject>();

        /// <summary>A bucket and its points, one record per field (as Flux sees them).</summary>
        private sealed class Bucket
        {
            public string Id, Name;
            public long Retention, Shard;
            public readonly List<Dictionary<string, object>> Records = new List<Dictionary<string, object>>();

            public JsonObject ToJson()
            {
                JsonObject rule = new JsonObject { ["type"] = "expire", ["everySeconds"] = Retention, ["shardGroupDurationSeconds"] = Shard };
                return new JsonObject { ["id"] = Id, ["orgID"] = s_OrgId, ["name"] = Name, ["retentionRules"] = Retention == 0 && Shard == 0 ? new JsonArray() : new JsonArray(rule) };
            }
        }

        /// <summary>A Flux table: its group key and rows.</summary>
        private sealed class Table
        {
            public List<string> Key;
            public List<Dictionary<string, object>> Rows = new List<Dictionary<string, object>>();
        }

        private sealed class FluxException : Exception
        {
            public FluxException(string message) : base(message) { }
        }

        public static int Main(string[] args)
        {
            int port = 8086;
            string token = "influxdb-token";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--org") s_Org = args[i + 1];
                else if (args[i] == "--token") token = args[i + 1];
                else if (args[i] == "--bucket")
                {
                    string[] parts = args[i + 1].Split(':');
                    s_Buckets.Add(new Bucket { Id = NewId(), Name = parts[0], Retention = parts.Length > 1 ? long.Parse(parts[1]) : 0 });
                }
            }
            s_Authorizations.Add(new JsonObject
            {
                ["id"] = NewId(), ["token"] = token, ["status"] = "active", ["description"] = "operator", ["orgID"] = s_OrgId, ["org"] = s_Org,
                ["permissions"] = new JsonArray(new JsonObject { ["action"] = "read", ["resource"] = new JsonObject { ["type"] = "buckets", ["orgID"] = s_OrgId } },
                                                new JsonObject { ["action"] = "write", ["resource"] = new JsonObject { ["type"] = "buckets", ["orgID"] = s_OrgId } }),
            });
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                Console.WriteLine("InfluxDB stand-in listening on http://127.0.0.1:{0}, organization {1} ({2})", port, s_Org, s_OrgId);
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    try
                    {
                        lock (s_Buckets)
                            Answer(context);
                    }
                    catch (FluxException ex)
                    {
                        Error(context.Response, 400, "invalid", ex.Message);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex);
                        try { Error(context.Response, 500, "internal error", ex.Message); } catch { }
                    }
                }
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            Console.WriteLine("{0} {1} ({2} bytes)", request.HttpMethod, request.Url.PathAndQuery, body.Length);
            string auth = request.Headers["Authorization"] ?? string.Empty;
            JsonObject caller = s_Authorizations.FirstOrDefault(a => auth == "Token " + a["token"].GetValue<string>() && a["status"].GetValue<string>() == "active");
            if (path.Length < 3 || path[0] != "api" || path[1] != "v2")
            {
                Error(response, 404, "not found", "path not found");
                return;
            }
            if (caller == null)
            {
                Error(response, 401, "unauthorized", "unauthorized access");
                return;
            }
            string resource = path[2];
            string id = path.Length > 3 ? Uri.UnescapeDataString(path[3]) : null;
            string verb = request.HttpMethod;
            if ((resource == "write" || resource == "query" || (resource == "buckets" && verb == "GET") || (resource == "authorizations" && verb == "GET" && id == null) || (resource == "orgs" && verb == "GET"))
                && request.QueryString["org"] != s_Org && request.QueryString["orgID"] != s_OrgId)
            {
                Error(response, 404, "not found", "organization not found");
                return;
            }
            if (resource == "write" && verb == "POST")
            {
                Bucket bucket = s_Buckets.FirstOrDefault(b => b.Name == request.QueryString["bucket"]);
                if (bucket == null)
                    Error(response, 404, "not found", "bucket \"" + request.QueryString["bucket"] + "\" not found");
                else if (!Allowed(caller, "write", bucket))
                    Error(response, 403, "forbidden", "insufficient permissions for write");
                else
                {
                    string problem = Write(bucket, body, request.QueryString["precision"] ?? "ns");
                    if (problem != null)
                        Error(response, 400, "invalid", problem);
                    else
                        Send(response, 204, null, null);
                }
            }
            else if (resource == "query" && verb == "POST")
            {
                string flux = (request.ContentType ?? string.Empty).StartsWith("application/json") ? JsonNode.Parse(body)["query"].GetValue<string>() : body;
                Send(response, 200, "text/csv; charset=utf-8", Query(flux, caller));
            }
            else if (resource == "buckets" && verb == "GET" && id == null)
            {
                string name = request.QueryString["name"];
                Send(response, 200, new JsonObject { ["buckets"] = new JsonArray(s_Buckets.Where(b => (name == null || b.Name == name) && Allowed(caller, "read", b)).Select(b => (JsonNode)b.ToJson()).ToArray()) });
            }
            else if (resource == "buckets" && verb == "POST" && id == null)
            {
                JsonObject wanted = JsonNode.Parse(body).AsObject();
                string name = wanted["name"]?.GetValue<string>();
                if (!Allowed(caller, "write", null))
                    Error(response, 403, "forbidden", "insufficient permissions for write");
                else if (string.IsNullOrEmpty(name) || s_Buckets.Any(b => b.Name == name))
                    Error(response, 422, "conflict", "bucket with name " + name + " already exists or has no name");
                else
                {
                    Bucket bucket = new Bucket { Id = NewId(), Name = name };
                    Retention(bucket, wanted);
                    s_Buckets.Add(bucket);
                    Send(response, 201, bucket.ToJson());
                }
            }
            else if (resource == "buckets" && verb == "PATCH" && id != null)
            {
                Bucket bucket = s_Buckets.FirstOrDefault(b => b.Id == id);
                JsonObject wanted = JsonNode.Parse(body).AsObject();
                if (bucket == null)
                    Error(response, 404, "not found", "bucket not found");
                else if (!Allowed(caller, "write", bucket))
                    Error(response, 403, "forbidden", "insufficient permissions for write");
                else
                {
                    if (wanted["name"] != null)
                        bucket.Name = wanted["name"].GetValue<string>();
                    Retention(bucket, wanted);
                    Send(response, 200, bucket.ToJson());
                }
            }
            else if (resource == "orgs" && verb == "GET" && id == null)
            {
                Send(response, 200, new JsonObject { ["orgs"] = new JsonArray(new JsonObject { ["id"] = s_OrgId, ["name"] = s_Org }) });
            }
            else if (resource == "authorizations")
            {
                JsonObject found = id == null ? null : s_Authorizations.FirstOrDefault(a => a["id"].GetValue<string>() == id);
                if (!Allowed(caller, "write", null))
                    Error(response, 403, "forbidden", "insufficient permissions for authorizations");
                else if (verb == "GET" && id == null)
                    Send(response, 200, new JsonObject { ["authorizations"] = new JsonArray(s_Authorizations.Select(a => a.DeepClone()).ToArray()) });
                else if (verb == "POST" && id == null && JsonNode.Parse(body)["orgID"]?.GetValue<string>() != s_OrgId)
                    Error(response, 404, "not found", "organization not found");
                else if (verb == "POST" && id == null)
                    Send(response, 201, Authorize(JsonNode.Parse(body).AsObject()));
                else if (found == null)
                    Error(response, 404, "not found", "authorization not found");
                else if (verb == "GET")
                    Send(response, 200, found.DeepClone());
                else if (verb == "DELETE")
                {
                    s_Authorizations.Remove(found);
                    Send(response, 204, null, null);
                }
                else
                    Error(response, 405, "method not allowed", verb);
            }
            else
            {
                Error(response, 404, "not found", "path not found");
            }
        }

        /// <summary>
        /// Whether the authorization may act on the bucket (null: on the organization's buckets in general).
        /// </summary>
        private static bool Allowed(JsonObject authorization, string action, Bucket bucket)
        {
            foreach (JsonNode permission in authorization["permissions"].AsArray())
            {
                JsonNode target = permission["resource"];
                if (permission["action"].GetValue<string>() == action && target["type"].GetValue<string>() == "buckets"
                    && (target["id"] == null || (bucket != null && target["id"].GetValue<string>() == bucket.Id)))
                    return true;
            }
            return false;
        }

        private static JsonObject Authorize(JsonObject wanted)
        {
            JsonArray permissions = new JsonArray();
            foreach (JsonNode permission in wanted["permissions"]?.AsArray() ?? new JsonArray())
            {
                JsonObject target = permission["resource"].DeepClone().AsObject();
                Bucket bucket = target["id"] == null ? null : s_Buckets.FirstOrDefault(b => b.Id == target["id"].GetValue<string>());
                if (target["id"] != null && bucket == null)
                    throw new FluxException("bucket " + target["id"] + " not found");
                if (bucket != null)
                    target["name"] = bucket.Name;
                target["orgID"] = s_OrgId;
                permissions.Add(new JsonObject { ["action"] = permission["action"].GetValue<string>(), ["resource"] = target });
            }
            JsonObject created = new JsonObject
            {
                ["id"] = NewId(),
                ["token"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(48)),
                ["status"] = wanted["status"]?.GetValue<string>() ?? "active",
                ["description"] = wanted["description"]?.GetValue<string>() ?? string.Empty,
                ["orgID"] = s_OrgId,
                ["org"] = s_Org,
                ["permissions"] = permissions,
            };
            s_Authorizations.Add(created);
            return (JsonObject)created.DeepClone();
        }

        private static void Retention(Bucket bucket, JsonObject wanted)
        {
            JsonArray rules = wanted["retentionRules"]?.AsArray();
            if (rules == null)
                return;
            bucket.Retention = rules.Count > 0 ? rules[0]["everySeconds"]?.GetValue<long>() ?? 0 : 0;
            bucket.Shard = rules.Count > 0 ? rules[0]["shardGroupDurationSeconds"]?.GetValue<long>() ?? 0 : 0;
        }

        #region Line protocol

        /// <summary>
        /// Adds the points of the body to the bucket, all or none; answers the problem of the first bad line.
        /// </summary>
        private static string Write(Bucket bucket, string body, string precision)
        {
            long factor;
            switch (precision)
            {
                case "ns": factor = 1; break;
                case "us": factor = 1000; break;
                case "ms": factor = 1000000; break;
                case "s": factor = 1000000000; break;
                default: return "invalid precision " + precision;
            }
            var records = new List<Dictionary<string, object>>();
            int number = 0;
            foreach (string raw in body.Split('\n'))
            {
                number++;
                string line = raw.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                    continue;
                try
                {
                    records.AddRange(ParseLine(line, factor));
                }
                catch (FormatException ex)
                {
                    return "unable to parse '" + line + "' (line " + number + "): " + ex.Message;
                }
            }
            bucket.Records.AddRange(records);
            return null;
        }

        /// <summary>
        /// One line: measurement[,tag=value...] field=value[,...] [timestamp]; the records of its fields.
        /// </summary>
        internal static List<Dictionary<string, object>> ParseLine(string line, long factor)
        {
            int position = 0;
            string measurement = Token(line, ref position, ",  ", false);
            if (measurement.Length == 0)
                throw new FormatException("missing measurement");
            var tags = new SortedDictionary<string, string>(StringComparer.Ordinal);
            while (position < line.Length && line[position] == ',')
            {
                position++;
                string key = Token(line, ref position, "=", false);
                Expect(line, ref position, '=');
                string value = Token(line, ref position, ", ", false);
                if (key.Length == 0 || value.Length == 0)
                    throw new FormatException("missing tag key or value");
                tags[key] = value;
            }
            Expect(line, ref position, ' ');
            var fields = new List<KeyValuePair<string, object>>();
            do
            {
                if (fields.Count > 0)
                    position++;
                string key = Token(line, ref position, "=", false);
                Expect(line, ref position, '=');
                string text = Token(line, ref position, ", ", true);
                if (key.Length == 0)
                    throw new FormatException("missing field key");
                fields.Add(new KeyValuePair<string, object>(key, FieldValue(text)));
            }
            while (position < line.Length && line[position] == ',');
            long time = Now();
            if (position < line.Length)
            {
                Expect(line, ref position, ' ');
                long stamp;
                if (!long.TryParse(line.Substring(position).Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out stamp))
                    throw new FormatException("bad timestamp");
                time = stamp * factor;
            }
            var records = new List<Dictionary<string, object>>();
            foreach (var field in fields)
            {
                var record = new Dictionary<string, object>(StringComparer.Ordinal) { ["_measurement"] = measurement, ["_field"] = field.Key, ["_value"] = field.Value, ["_time"] = time };
                foreach (var tag in tags)
                    record[tag.Key] = tag.Value;
                records.Add(record);
            }
            return records;
        }

        /// <summary>
        /// The unescaped text up to one of the stop characters (a backslash escapes the next one; in a field value,
        /// a double-quoted string runs to its closing quote and keeps its quotes).
        /// </summary>
        private static string Token(string line, ref int position, string stops, bool fieldValue)
        {
            StringBuilder text = new StringBuilder();
            bool quoted = false;
            for (; position < line.Length; position++)
            {
                char c = line[position];
                if (quoted)
                {
                    if (c == '\\' && position + 1 < line.Length && (line[position + 1] == '"' || line[position + 1] == '\\'))
                        text.Append(line[++position]);
                    else
                    {
                        text.Append(c);
                        if (c == '"')
                            quoted = false;
                    }
                    continue;
                }
                if (fieldValue && c == '"' && text.Length == 0)
                {
                    text.Append(c);
                    quoted = true;
                    continue;
                }
                if (stops.IndexOf(c) >= 0)
                    break;
                if (!fieldValue && c == '\\' && position + 1 < line.Length && ",= \\".IndexOf(line[position + 1]) >= 0)
                    c = line[++position];
                text.Append(c);
            }
            if (quoted)
                throw new FormatException("unterminated string");
            return text.ToString();
        }

        private static void Expect(string line, ref int position, char c)
        {
            if (position >= line.Length || line[position] != c)
                throw new FormatException("expected '" + c + "' at " + position);
            position++;
        }

        private static object FieldValue(string text)
        {
            if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
                return text.Substring(1, text.Length - 2);
            long integer;
            if ((text.EndsWith("i") || text.EndsWith("u")) && long.TryParse(text.Substring(0, text.Length - 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out integer))
                return integer;
            switch (text)
            {
                case "t": case "T": case "true": case "True": case "TRUE": return true;
                case "f": case "F": case "false": case "False": case "FALSE": return false;
            }
            double number;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return number;
            throw new FormatException("bad field value " + text);
        }

        #endregion

        #region Flux

        /// <summary>
        /// Runs the pipeline on the bucket's records and answers the tables as annotated CSV.
        /// </summary>
        internal static string Query(string flux, JsonObject caller)
        {
            List<string> stages = SplitPipeline(flux);
            Call from = ParseCall(stages[0]);
            if (from.Name != "from")
                throw new FluxException("a query starts with from()");
            string name = from.String("bucket");
            Bucket bucket = s_Buckets.FirstOrDefault(b => b.Name == name || b.Id == from.String("bucketID"));
            if (bucket == null)
                throw new FluxException("could not find bucket \"" + name + "\"");
            if (!Allowed(caller, "read", bucket))
                throw new FluxException("insufficient permissions for read on bucket " + name);
            List<Table> tables = GroupBy(bucket.Records, null);
            foreach (string stage in stages.Skip(1))
                tables = Apply(ParseCall(stage), tables);
            return Csv(tables);
        }

        private static List<Table> Apply(Call call, List<Table> tables)
        {
            switch (call.Name)
            {
                case "range":
                    long start = Time(call.Args["start"]), stop = call.Args.ContainsKey("stop") ? Time(call.Args["stop"]) : Now();
                    foreach (Table t in tables)
                    {
                        t.Rows = t.Rows.Where(r => (long)r["_time"] >= start && (long)r["_time"] < stop).ToList();
                        foreach (var r in t.Rows)
                        {
                            r["_start"] = start;
                            r["_stop"] = stop;
                        }
                        t.Key.InsertRange(0, new[] { "_start", "_stop" });
                    }
                    break;
                case "filter":
                    string fn = call.Args["fn"];
                    int arrow = fn.IndexOf("=>");
                    string parameter = fn.Substring(0, arrow).Trim().Trim('(', ')').Trim();
                    Expression condition = new Expression(fn.Substring(arrow + 2), parameter);
                    foreach (Table t in tables)
                        t.Rows = t.Rows.Where(condition.Matches).ToList();
                    break;
                case "last":
                case "first":
                    foreach (Table t in tables)
                    {
                        var ordered = t.Rows.OrderBy(r => (long)r["_time"]).ToList();
                        t.Rows = ordered.Count == 0 ? ordered : new List<Dictionary<string, object>> { call.Name == "last" ? ordered[ordered.Count - 1] : ordered[0] };
                    }
                    break;
                case "pivot":
                    List<string> rowKey = call.List("rowKey"), columnKey = call.List("columnKey");
                    string valueColumn = call.String("valueColumn");
                    // The tables that differ only by the pivoted columns become one: their rows are grouped by the
                    // group key left.
                    var pivoted = new List<Table>();
                    var regrouped = new List<Table>();
                    foreach (Table t in tables)
                    {
                        List<string> key = t.Key.Where(k => !columnKey.Contains(k) && k != valueColumn).ToList();
                        foreach (Table group in GroupBy(t.Rows, key))
                        {
                            Table same = regrouped.FirstOrDefault(g => g.Key.SequenceEqual(key) && key.All(k => Text(g.Rows[0].TryGetValue(k, out object a) ? a : null) == Text(group.Rows[0].TryGetValue(k, out object b) ? b : null)));
                            if (same == null)
                                regrouped.Add(group);
                            else
                                same.Rows.AddRange(group.Rows);
                        }
                    }
                    foreach (Table group in regrouped)
                    {
                        var rows = new Dictionary<string, Dictionary<string, object>>();
                        foreach (var r in group.Rows)
                        {
                            string id = string.Join("\u0001", rowKey.Select(k => Text(r.TryGetValue(k, out object v) ? v : null)));
                            Dictionary<string, object> row;
                            if (!rows.TryGetValue(id, out row))
                            {
                                rows[id] = row = new Dictionary<string, object>(StringComparer.Ordinal);
                                foreach (string k in group.Key.Concat(rowKey))
                                    if (r.ContainsKey(k)) row[k] = r[k];
                            }
                            row[string.Join("_", columnKey.Select(k => Text(r[k])))] = r[valueColumn];
                        }
                        pivoted.Add(new Table { Key = group.Key, Rows = rows.Values.ToList() });
                    }
                    tables = pivoted;
                    break;
                case "group":
                    List<string> columns = call.Args.ContainsKey("columns") ? call.List("columns") : new List<string>();
                    tables = GroupBy(tables.SelectMany(t => t.Rows), columns);
                    break;
                case "keep":
                case "drop":
                    List<string> named = call.List("columns");
                    foreach (Table t in tables)
                    {
                        foreach (var r in t.Rows)
                            foreach (string k in r.Keys.ToList())
                                if (named.Contains(k) != (call.Name == "keep"))
                                    r.Remove(k);
                        t.Key = t.Key.Where(k => named.Contains(k) == (call.Name == "keep")).ToList();
                    }
                    break;
                default:
                    throw new FluxException("function \"" + call.Name + "\" is not supported by this stand-in");
            }
            return tables;
        }

        /// <summary>
        /// The rows in tables by the values of the key (null: the series key, measurement, tags and field).
        /// </summary>
        private static List<Table> GroupBy(IEnumerable<Dictionary<string, object>> rows, List<string> key)
        {
            var tables = new List<Table>();
            var byKey = new Dictionary<string, Table>();
            foreach (var source in rows)
            {
                var r = new Dictionary<string, object>(source, StringComparer.Ordinal);
                List<string> k = key ?? r.Keys.Where(c => c != "_value" && c != "_time").OrderBy(c => c, StringComparer.Ordinal).ToList();
                string id = string.Join("\u0001", k.Select(c => c + "=" + Text(r.TryGetValue(c, out object v) ? v : null)));
                Table t;
                if (!byKey.TryGetValue(id, out t))
                {
                    byKey[id] = t = new Table { Key = new List<string>(k) };
                    tables.Add(t);
                }
                t.Rows.Add(r);
            }
            return tables;
        }

        /// <summary>
        /// A time of range(): 0 or nanoseconds since 1970 as a number, a duration back from now (-1h), or an
        /// RFC 3339 time.
        /// </summary>
        private static long Time(string value)
        {
            long now = Now();
            long number;
            if (long.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number))
                return number * 1000000000L;
            if (value.StartsWith("-") && value.Length > 2 && long.TryParse(value.Substring(1, value.Length - 2), out number))
            {
                switch (value[value.Length - 1])
                {
                    case 's': return now - number * 1000000000L;
                    case 'm': return now - number * 60000000000L;
                    case 'h': return now - number * 3600000000000L;
                    case 'd': return now - number * 86400000000000L;
                }
            }
            DateTime time;
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time))
                return (time.Ticks - 621355968000000000L) * 100;
            throw new FluxException("bad time " + value);
        }

        /// <summary>The tables as annotated CSV: #datatype, #group and #default, the header, the rows.</summary>
        private static string Csv(List<Table> tables)
        {
            var columns = new List<string> { "_start", "_stop", "_time", "_value", "_field", "_measurement" };
            columns = columns.Where(c => tables.Any(t => t.Rows.Any(r => r.ContainsKey(c))))
                .Concat(tables.SelectMany(t => t.Rows.SelectMany(r => r.Keys)).Distinct().Where(c => !columns.Contains(c)).OrderBy(c => c, StringComparer.Ordinal)).ToList();
            StringBuilder csv = new StringBuilder();
            if (tables.Count == 0 || columns.Count == 0)
                return "\r\n";
            Func<string, object> sample = c => tables.SelectMany(t => t.Rows).Select(r => r.TryGetValue(c, out object v) ? v : null).FirstOrDefault(v => v != null);
            csv.Append("#datatype,string,long");
            foreach (string c in columns)
                csv.Append(',').Append(c == "_time" || c == "_start" || c == "_stop" ? "dateTime:RFC3339" : sample(c) is long ? "long" : sample(c) is double ? "double" : sample(c) is bool ? "boolean" : "string");
            csv.Append("\r\n#group,false,false");
            foreach (string c in columns)
                csv.Append(',').Append(tables[0].Key.Contains(c) ? "true" : "false");
            csv.Append("\r\n#default,_result,");
            foreach (string c in columns)
                csv.Append(',');
            csv.Append("\r\n,result,table,").Append(string.Join(",", columns)).Append("\r\n");
            for (int i = 0; i < tables.Count; i++)
            {
                foreach (var r in tables[i].Rows)
                {
                    csv.Append(",,").Append(i);
                    foreach (string c in columns)
                        csv.Append(',').Append(Quote(r.TryGetValue(c, out object v) ? (c == "_time" || c == "_start" || c == "_stop" ? Rfc3339((long)v) : Text(v)) : string.Empty));
                    csv.Append("\r\n");
                }
            }
            return csv.Append("\r\n").ToString();
        }

        private static string Rfc3339(long nanoseconds)
        {
            return new DateTime(nanoseconds / 100 + 621355968000000000L, DateTimeKind.Utc).ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'", CultureInfo.InvariantCulture);
        }

        private static string Text(object value)
        {
            if (value == null) return string.Empty;
            if (value is bool) return (bool)value ? "true" : "false";
            if (value is double) return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is long) return ((long)value).ToString(CultureInfo.InvariantCulture);
            return value.ToString();
        }

        private static string Quote(string text)
        {
            return text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>A call of the pipeline: its name and its named arguments as written.</summary>
        private sealed class Call
        {
            public string Name;
            public Dictionary<string, string> Args = new Dictionary<string, string>();

            public string String(string name)
            {
                string value;
                if (!Args.TryGetValue(name, out value))
                    return null;
                if (value.Length < 2 || value[0] != '"')
                    throw new FluxException(name + " must be a string");
                return value.Substring(1, value.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
            }

            public List<string> List(string name)
            {
                string value;
                if (!Args.TryGetValue(name, out value) || !value.StartsWith("[") || !value.EndsWith("]"))
                    throw new FluxException(name + " must be a list");
                return SplitTop(value.Substring(1, value.Length - 2), ',').Where(s => s.Trim().Length > 0)
                    .Select(s => { var c = new Call(); c.Args["v"] = s.Trim(); return c.String("v"); }).ToList();
            }
        }

        private static Call ParseCall(string text)
        {
            text = text.Trim();
            int open = text.IndexOf('(');
            if (open <= 0 || !text.EndsWith(")"))
                throw new FluxException("expected a function call: " + text);
            Call call = new Call { Name = text.Substring(0, open).Trim() };
            foreach (string argument in SplitTop(text.Substring(open + 1, text.Length - open - 2), ','))
            {
                if (argument.Trim().Length == 0)
                    continue;
                int colon = argument.IndexOf(':');
                if (colon <= 0)
                    throw new FluxException("expected name: value in " + call.Name + "()");
                call.Args[argument.Substring(0, colon).Trim()] = argument.Substring(colon + 1).Trim();
            }
            return call;
        }

        private static List<string> SplitPipeline(string flux)
        {
            var stages = new List<string>();
            foreach (string part in SplitTop(flux, '|'))
                stages.Add(part.StartsWith(">") ? part.Substring(1) : part);
            if (stages.Count == 0 || stages[0].Trim().Length == 0)
                throw new FluxException("empty query");
            return stages;
        }

        /// <summary>Splits on the separator outside strings, parentheses and brackets.</summary>
        private static List<string> SplitTop(string text, char separator)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '\\') i++;
                    else if (c == '"') quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == '(' || c == '[' || c == '{') depth++;
                else if (c == ')' || c == ']' || c == '}') depth--;
                else if (c == separator && depth == 0 && (separator != '|' || (i + 1 < text.Length && text[i + 1] == '>')))
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts;
        }

        /// <summary>
        /// A filter function's body: comparisons of the record's columns with strings, numbers or booleans (==, !=),
        /// joined by and / or, in parentheses.
        /// </summary>
        private sealed class Expression
        {
            private readonly List<string> m_Tokens = new List<string>();
            private readonly string m_Parameter;
            private int m_Position;
            private Dictionary<string, object> m_Row;

            public Expression(string text, string parameter)
            {
                m_Parameter = parameter;
                for (int i = 0; i < text.Length;)
                {
                    char c = text[i];
                    if (char.IsWhiteSpace(c)) { i++; continue; }
                    int start = i;
                    if (c == '"')
                    {
                        for (i++; i < text.Length && text[i] != '"'; i++)
                            if (text[i] == '\\') i++;
                        i++;
                    }
                    else if (c == '(' || c == ')') i++;
                    else if (c == '=' || c == '!') i += 2;
                    else if (c == '[')
                        i = text.IndexOf(']', i) + 1;
                    else
                        while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.' || text[i] == '-')) i++;
                    if (i == start)
                        throw new FluxException("unexpected " + c + " in filter");
                    string token = text.Substring(start, i - start);
                    if (token.StartsWith("[") && m_Tokens.Count > 0 && m_Tokens[m_Tokens.Count - 1] == parameter)
                        m_Tokens[m_Tokens.Count - 1] = parameter + "." + token.Substring(2, token.Length - 4);
                    else
                        m_Tokens.Add(token);
                }
            }

            public bool Matches(Dictionary<string, object> row)
            {
                m_Row = row;
                m_Position = 0;
                bool result = Or();
                if (m_Position != m_Tokens.Count)
                    throw new FluxException("unexpected " + m_Tokens[m_Position] + " in filter");
                return result;
            }

            private bool Or()
            {
                bool value = And();
                while (Next("or"))
                    value = And() | value;
                return value;
            }

            private bool And()
            {
                bool value = Comparison();
                while (Next("and"))
                    value = Comparison() & value;
                return value;
            }

            private bool Comparison()
            {
                if (Next("("))
                {
                    bool inner = Or();
                    if (!Next(")"))
                        throw new FluxException("missing ) in filter");
                    return inner;
                }
                string left = Operand();
                string op = m_Position < m_Tokens.Count ? m_Tokens[m_Position++] : null;
                string right = Operand();
                if (op == "==") return left == right;
                if (op == "!=") return left != right;
                throw new FluxException("unsupported operator " + op + " in filter");
            }

            private string Operand()
            {
                if (m_Position >= m_Tokens.Count)
                    throw new FluxException("incomplete filter");
                string token = m_Tokens[m_Position++];
                if (token.StartsWith(m_Parameter + "."))
                {
                    object value;
                    return m_Row.TryGetValue(token.Substring(m_Parameter.Length + 1), out value) ? Text(value) : null;
                }
                if (token.StartsWith("\""))
                    return token.Substring(1, token.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
                return token;
            }

            private bool Next(string token)
            {
                if (m_Position < m_Tokens.Count && m_Tokens[m_Position] == token)
                {
                    m_Position++;
                    return true;
                }
                return false;
            }
        }

        #endregion

        /// <summary>Nanoseconds since 1970.</summary>
        private static long Now()
        {
            return (DateTime.UtcNow.Ticks - 621355968000000000L) * 100;
        }

        private static string NewId()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
        }

        private static void Error(HttpListenerResponse response, int status, string code, string message)
        {
            Send(response, status, new JsonObject { ["code"] = code, ["message"] = message });
        }

        private static void Send(HttpListenerResponse response, int status, JsonNode body)
        {
            Send(response, status, "application/json; charset=utf-8", body.ToJsonString());
        }

        private static void Send(HttpListenerResponse response, int status, string contentType, string body)
        {
            response.StatusCode = status;
            if (body != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                response.ContentType = contentType;
                response.ContentLength64 = data.Length;
                response.OutputStream.Write(data, 0, data.Length);
            }
            response.Close();
        }
    }
}
