/*
 * Reads campaign records and runs stored procedures from HTTP requests, returning the results as
 * XML. On the campaign side, ListCampaignData turns requested field names into SQL column names
 * and builds a FOR XML query. GetContextData and UpdateContextData wrap ReadCampaignData output in
 * a "contextdata" document held in memory, and UpdateContextData writes before it reads.
 * ProcessRemoteDataRequest checks the request, builds a typed stored-procedure command and either
 * answers at once through a DataSet or queues the command on the thread pool. When it queues, the
 * worker (XmlAsyncExec for the default path) owns the connection and closes it, so the request
 * method leaves it open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using System.Data.SqlClient;
using ZalriRex.Admin;
using ZalriRex.Data;
namespace ZalriRex.ContextData
{
    public partial class HttpApplication : ZalriRex.ApplicationServer.BaseApplication, IContextDataAccessor, Belnolia.Api.IBelnoliaDirectDataApi, Belnolia.Api.ContextData.IContextDataApi
    {
        /// <summary>
        /// Writes up to maxCount rows of the campaign's table as XML to writer. It matches
        /// filterName[i] with filterValue[i] by index, so filterValue needs at least as many
        /// entries as filterName. A name that starts with "_" is treated as a FieldMeanings member
        /// and resolved through the campaign's FieldsConfig to the configured column name.
        /// </summary>
        private void ListCampaignData(Campaign campaign, string[] filterName, string[] filterValue, string returnFields, int maxCount, XmlTextWriter writer)
        {
            // Each FieldConfig node must have "Meaning" and "NewFieldName" children, which are
            // read below without null checks; a missing child raises an exception inside the
            // surrounding try blocks.
            XmlNodeList fields = campaign.FieldsConfig.SelectNodes("FieldsConfig/FieldConfig");
            List<string> filterNameInternal = new List<string>();
            List<string> filterValueInternal = new List<string>();
            // The connection is closed only in the finally block at the end of the query, not
            // around the name-resolution loops that come first.
            SqlConnection cn = OpenConnection(campaign.ConnectionProperties);

            // With null or empty returnFields the list stays empty, and the query below then
            // selects every configured field. StringSplitOptions.None keeps empty entries.
            string[] splittedReturnFieldNames = string.IsNullOrEmpty(returnFields) ? new string[] { } : returnFields.Split(new string[] { "," }, StringSplitOptions.None);
            List<string> cleanedReturnFieldNames = new List<string>();
            for (int i = 0; i < splittedReturnFieldNames.Length; i++)
            {
                // The "_" test runs on the untrimmed name, so " _X" counts as a plain column name,
                // while QuoteColumnName still trims it to "[_X]".
                if (splittedReturnFieldNames[i].StartsWith("_"))
                {
                    try
                    {
                        // The part after "_" is parsed case-insensitively. If it is not a
                        // FieldMeanings name, Enum.Parse throws and the catch below adds the whole
                        // name as a literal column instead.
                        FieldMeanings colmeaning = (FieldMeanings)Enum.Parse(typeof(FieldMeanings), splittedReturnFieldNames[i].Substring(1), true);
                        // A name that parses to Unknown adds nothing, and so does a meaning that
                        // no FieldConfig carries. Such entries drop out of the select list.
                        if (colmeaning != FieldMeanings.Unknown)
                        {
                            for (int ifc = 0; ifc < fields.Count; ifc++)
                            {
                                // The configured Meaning text is parsed case-sensitively. If it
                                // does not parse, the catch below treats the requested name as a
                                // literal column.
                                FieldMeanings thisfield = (FieldMeanings)Enum.Parse(typeof(FieldMeanings), fields[ifc]["Meaning"].InnerText);
                                if (colmeaning == thisfield)
                                {
                                    // Every FieldConfig with the same meaning adds one aliased
                                    // column. Example: "_X", where FieldConfig NewFieldName "Col1"
                                    // has Meaning X, becomes "[Col1] as [_X]", so the result
                                    // element is named after the request, not after the table
                                    // column.
                                    cleanedReturnFieldNames.Add(string.Format("{0} as {1}", QuoteColumnName(fields[ifc]["NewFieldName"].InnerText), QuoteColumnName(splittedReturnFieldNames[i])));
                                }
                            }
                        }
                    }
                    catch
                    {
                        cleanedReturnFieldNames.Add(QuoteColumnName(splittedReturnFieldNames[i]));
                    }
                }
                else
                {
                    cleanedReturnFieldNames.Add(QuoteColumnName(splittedReturnFieldNames[i]));
                }
            }
            // If every requested name was dropped, this join yields an empty string, and the query
            // falls back to selecting all configured fields.
            returnFields = string.Join(",", cleanedReturnFieldNames);

            // Filters are resolved the same way as return fields. One meaning can expand to
            // several column filters, and each one reuses the same filter value.
            for (int i = 0; i < filterName.Length; i++)
            {
                if (filterName[i].StartsWith("_"))
                {
                    try
                    {
                        FieldMeanings filtermeaning = (FieldMeanings)Enum.Parse(typeof(FieldMeanings), filterName[i].Substring(1), true);
                        if (filtermeaning != FieldMeanings.Unknown)
                        {
                            for (int ifc = 0; ifc < fields.Count; ifc++)
                            {
                                FieldMeanings thisfield = (FieldMeanings)Enum.Parse(typeof(FieldMeanings), fields[ifc]["Meaning"].InnerText);
                                if (filtermeaning == thisfield)
                                {
                                    // The unquoted column name is stored here. Bracket escaping is
                                    // applied when the WHERE clause is built.
                                    filterNameInternal.Add(fields[ifc]["NewFieldName"].InnerText);
                                    filterValueInternal.Add(filterValue[i]);
                                }
                            }
                        }
                    }
                    catch
                    {
                        filterNameInternal.Add(filterName[i]);
                        filterValueInternal.Add(filterValue[i]);
                    }
                }
                else
                {
                    filterNameInternal.Add(filterName[i]);
                    filterValueInternal.Add(filterValue[i]);
                }
            }

            try
            {
                StringBuilder cmdText = new StringBuilder();
                // A maxCount of zero or less becomes TOP 100; 25 gives TOP 25. The "@internalId"
                // alias makes FOR XML PATH emit the internal id as an attribute of each row
                // element, and the area lookup later reads it back from there.
                cmdText.Append("SELECT TOP ").Append(maxCount <= 0 ? 100 : maxCount).Append(" [Internal__Id__] \"@internalId\" ");
                if (string.IsNullOrEmpty(returnFields))
                {
                    for (int ifc = 0; ifc < fields.Count; ifc++)
                    {
                        cmdText.Append(',');
                        // With no explicit list, each configured field is selected under its own
                        // name, so it appears as a child element with that name.
                        cmdText.Append('[').Append(fields[ifc]["NewFieldName"].InnerText).Append("] \"").Append(fields[ifc]["NewFieldName"].InnerText).Append('"');
                    }
                }
                else
                {
                    cmdText.Append(',');
                    cmdText.Append(returnFields);
                }


                // The table defaults to "Data" when the campaign has no UserTable. NOLOCK reads
                // without taking shared locks, so uncommitted rows can be returned.
                cmdText.Append(string.Format(" FROM [{0}] WITH (NOLOCK) WHERE", (campaign.UserTable ??"Data")));
                SqlCommand cmd = cn.CreateCommand();
                // Filters are combined with OR, so a row matches if any one filter matches. Each
                // value goes in as a numbered parameter (@filterValue0, @filterValue1 and so on),
                // not as SQL text.
                for (int i = 0; i < filterNameInternal.Count; i++)
                {
                    if (i > 0) cmdText.Append(" OR");
                    // A value ending in "%" switches to LIKE, so "Sm%" is a prefix match. Any
                    // other value needs an exact match.
                    if (filterValueInternal[i].EndsWith("%"))
                    {
                        // Doubling "]" keeps a column name such as "a]b" inside its brackets as
                        // "[a]]b]".
                        cmdText.Append(" ([").Append(filterNameInternal[i].Replace("]", "]]")).Append("] LIKE @filterValue").Append(i).Append(")");
                    }
                    else
                    {
                        cmdText.Append(" ([").Append(filterNameInternal[i].Replace("]", "]]")).Append("]=@filterValue").Append(i).Append(")");
                    }
                    cmd.Parameters.AddWithValue("@filterValue" + i.ToString(), filterValueInternal[i]);
                }
                // Each row becomes one ElementNode element. ELEMENTS XSINIL makes NULL columns
                // still appear as elements marked xsi:nil, so the per-field lookups below find a
                // node even for NULL values.
                cmdText.Append(" FOR XML PATH ('").Append(ElementDataNodeName.ElementNode).Append("'), ELEMENTS XSINIL"); 
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = cmdText.ToString();
                // ExecuteXmlReader returns a sequence of sibling row elements rather than one
                // document. They are loaded under a RootNode element here so the XmlDocument has a
                // single root.
                XmlReader r = cmd.ExecuteXmlReader();
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateElement(ElementDataNodeName.RootNode));
                while (!r.EOF) doc.DocumentElement.AppendChild(doc.ReadNode(r));
                r.Close();
                XmlNodeList elements = doc.DocumentElement.SelectNodes(ElementDataNodeName.ElementNode);
                if (elements != null)
                {
                    foreach (XmlNode element in elements)
                    {
                        
                        // For each configured field with a known meaning, a "_Meaning" element is
                        // added that copies the column's text. A caller can then read values by
                        // meaning without knowing the column names.
                        for (int ifc = 0; ifc < fields.Count; ifc++)
                        {
                            try
                            {
                                FieldMeanings fm = (FieldMeanings)Enum.Parse(typeof(FieldMeanings), fields[ifc]["Meaning"].InnerText);
                                if (fm != FieldMeanings.Unknown)
                                {
                                    XmlNode meaningnode = doc.CreateElement("_" + fm.ToString().Replace(" ", ""));
                                    XmlNode fieldnode = element.SelectSingleNode(fields[ifc]["NewFieldName"].InnerText);
                                    // If the row has no element for the configured column,
                                    // fieldnode is null. The exception is swallowed by the empty
                                    // catch, and that one meaning node is left out.
                                    meaningnode.AppendChild(doc.CreateTextNode(fieldnode.InnerText));
                                    element.AppendChild(meaningnode);
                                }
                            }
                            catch
                            {
                            }
                        }
                        // The area lookup runs only when the campaign has a non-blank
                        // AppointmentsContext and its parsed value defines at least one area.
                        if (campaign.AppointmentsContext != null && !string.IsNullOrEmpty(campaign.AppointmentsContext.Trim()) && campaign.AppointmentsContextValue.Areas.Count > 0)
                        {
                            XmlNode areanode = doc.CreateElement("_AppointmentAreaId");
                            try
                            {
                                // The area is matched against the whole document built so far, not
                                // against this one row element.
                                AppointmentsArea aa = campaign.AppointmentsContextValue.GetMatchingArea(doc);
                                try
                                {
                                    using (SqlCommand cmdArea = cn.CreateCommand())
                                    {
                                        // The stored procedure is called only if it exists in the
                                        // database. If it does not, no result set comes back,
                                        // ExecuteScalar yields null, and the matched area's id is
                                        // used instead.
                                        cmdArea.CommandText = "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID('GetAppointmentAreaId') AND type in (N'P', N'PC')) EXEC GetAppointmentAreaId @CampaignId, @AreaId, @InternalId";
                                        cmdArea.Parameters.AddWithValue("@CampaignId", campaign.Id);
                                        // Empty strings stand in when no area matched or the row
                                        // has no internalId attribute, so every parameter always
                                        // has a value.
                                        cmdArea.Parameters.AddWithValue("@AreaId", aa != null ? aa.Id : "");
                                        cmdArea.Parameters.AddWithValue("@InternalId", element.Attributes["internalId"] != null ? element.Attributes["internalId"].Value : "");
                                        string areaid = cmdArea.ExecuteScalar() as string;
                                        
                                        if (!string.IsNullOrEmpty(areaid))
                                        {
                                            areanode.AppendChild(doc.CreateTextNode(areaid));
                                            // A non-empty id from the procedure takes precedence.
                                            // Clearing aa stops the fallback below from adding a
                                            // second text node.
                                            aa = null;
                                        }
                                    }
                                }
                                catch
                                {
                                }

                                if (aa != null)
                                {
                                    areanode.AppendChild(doc.CreateTextNode(aa.Id));
                                }
                            }
                            catch
                            {
                            }
                            // The _AppointmentAreaId element is appended even when every lookup
                            // failed, and is then empty.
                            element.AppendChild(areanode);
                        }

                    }
                }
                if (doc.DocumentElement != null)
                {
                    // Only the RootNode element and its rows are written, into whatever element
                    // the caller currently has open on writer.
                    doc.DocumentElement.WriteTo(writer);
                }            
            }
            finally
            {
                cn.Close();
            }
        }
        /// <summary>
        /// Trims the name, doubles any "]" and wraps it in brackets, for example " a]b " becomes
        /// "[a]]b]".
        /// </summary>
        private static string QuoteColumnName(string name)
        {
            return "[" + name.Trim().Replace("]", "]]") + "]";
        }
        #region IContextDataAccessor Members
        public IElementData GetElementAccessor(object context)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        /// <summary>
        /// Same as the five-argument overload with includeSystemData set to false.
        /// </summary>
        public XmlDocument GetContextData(object context, string filterName, string filterValue, int historyLength)
        {
            return GetContextData(context, filterName, filterValue, historyLength, false);
        }
        /// <summary>
        /// Builds the "contextdata" document in a memory stream and parses it back into an
        /// XmlDocument. If context is not a Campaign, the result is an empty "contextdata" element
        /// with no context attribute.
        /// </summary>
        public XmlDocument GetContextData(object context, string filterName, string filterValue, int historyLength, bool includeSystemData)
        {

            Campaign campaign = null;
            MemoryStream ms = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(ms, Encoding.UTF8);
            writer.WriteStartDocument(true);
            writer.WriteStartElement("contextdata");
            campaign = context as Campaign;
            if (campaign != null)
            {
                writer.WriteAttributeString("context", campaign.Id);
                // Campaign data is written first and contact history after it, both under the same
                // root element.
                ReadCampaignData(campaign, filterName, filterValue, includeSystemData, writer);
                // A historyLength of zero skips the history; any other value, including a negative
                // one, is passed on to ReadContactHistory.
                if (historyLength != 0)
                {
                    ReadContactHistory(campaign, filterValue, historyLength, writer);
                }
            }
            writer.WriteEndElement();
            writer.WriteEndDocument();
            // Flush pushes the buffered output into the memory stream. Without it the stream could
            // still be incomplete when it is rewound and loaded.
            writer.Flush();
            XmlDocument doc = new XmlDocument();
            ms.Seek(0, SeekOrigin.Begin);
            doc.Load(ms);            
            // The writer is closed only after loading, because closing it also closes the memory
            // stream that doc.Load reads from.
            writer.Close();
            return doc;
        }

        /// <summary>
        /// Same as the five-argument overload with includeSystemData set to false.
        /// </summary>
        public XmlDocument UpdateContextData(object context, string filterName, string filterValue, XmlDocument data)
        {
            return UpdateContextData(context, filterName, filterValue, data, false);
        }

        /// <summary>
        /// Applies data to the matching campaign records and returns them read back in the same
        /// "contextdata" form as GetContextData. A non-Campaign context changes nothing.
        /// </summary>
        public XmlDocument UpdateContextData(object context, string filterName, string filterValue, XmlDocument data, bool includeSystemData)
        {
            
            Campaign campaign = null;
            MemoryStream ms = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(ms, Encoding.UTF8);
            writer.WriteStartDocument(true);
            writer.WriteStartElement("contextdata");

            campaign = context as Campaign;
            if (campaign != null)
            {
                writer.WriteAttributeString("context", campaign.Id);
                // The update runs before the read, so the returned document shows the stored
                // values after the change.
                UpdateCampaignData(campaign, filterName, filterValue, data);
                ReadCampaignData(campaign, filterName, filterValue, includeSystemData, writer);
            }
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
            XmlDocument doc = new XmlDocument();
            ms.Seek(0, SeekOrigin.Begin);
            doc.Load(ms);            
            writer.Close();
            return doc;
        }

        #endregion
        public void ProcessLookup(ZalriRex.ApplicationServer.IHttpRequest request, SortedDictionary<string, string> Commands, Campaign Context, IActivity Activity, string[] Params)
        {
            // The request must carry both "source" and "exec" keys. If either is missing, it is
            // rejected with 404.
            if (!Commands.ContainsKey("source") || !Commands.ContainsKey("exec"))
            {
                request.Reject(404);
                return;
            }

            if (Commands.ContainsKey("skip"))
            {
                int.Parse(Commands["skip"]);
            }

            if (Commands.ContainsKey("timeout"))
            {
                int.Parse(Commands["timeout"]);
            }

            if (Commands.ContainsKey("schema"))
            {
                bool.Parse(Commands["schema"]);
            }

            if (Commands.ContainsKey("db"))
            {
                string db = Commands["db"];
            }
        }
        /// <summary>
        /// Runs the stored procedure named by "exec" with parameters taken from the "@"-prefixed
        /// command keys. The result goes back as DataSet XML, streamed XML, CSV or raw XML,
        /// depending on the "output" and "v1" settings.
        /// </summary>
        public void ProcessRemoteDataRequest(ZalriRex.ApplicationServer.IHttpRequest request, SortedDictionary<string, string> Commands, Campaign Context, IActivity Activity, string[] Params)
        {
            ZalriRex.Data.DBConnectionProperties conprops = null;

            if (Commands.ContainsKey("source"))
            {
                // Both names are compared case-insensitively and refused with 404, so neither can
                // be picked as a source through this request.
                if (Commands["source"].Equals("connectionString", StringComparison.OrdinalIgnoreCase) || Commands["source"].Equals("historyConnectionString", StringComparison.OrdinalIgnoreCase))
                {
                    request.Reject(404);
                    return;
                }

                // Any other source name is resolved through the domain settings and application
                // definition. Without a source, the campaign context's own connection is used, and
                // with neither the request gets 404.
                conprops = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_ApplicationDefinition, Commands["source"]);
            }
            else if (Context != null)
            {
                conprops = Context.ConnectionProperties;
            }
            else
            {
                request.Reject(404);
                return;
            }

            if (!Commands.ContainsKey("exec"))
            {
                request.Reject(404);
                return;
            }

            // The defaults are: no result sets skipped, the command's default timeout, and a
            // schema in the output.
            int skip = 0, timeout = 0;
            bool schema = true;
            string db = null;
            bool isCsv = false;
            bool isRawXml = false;

            if (Commands.ContainsKey("skip"))
            {
                skip = int.Parse(Commands["skip"]);
            }

            if (Commands.ContainsKey("timeout"))
            {
                timeout = int.Parse(Commands["timeout"]);
            }

            if (Commands.ContainsKey("schema"))
            {
                schema = bool.Parse(Commands["schema"]);
            }

            if (Commands.ContainsKey("db"))
            {
                db = Commands["db"];
            }

            // "output" is compared case-insensitively; a value other than "csv" or "rawxml" leaves
            // the default XML path.
            if (Commands.ContainsKey("output"))
            {
                string output = Commands["output"];
                if (output.Equals("csv", StringComparison.OrdinalIgnoreCase))
                {
                    isCsv = true;
                }

                if (output.Equals("rawxml", StringComparison.OrdinalIgnoreCase))
                {
                    isRawXml = true;
                }
            }

            SqlConnection cn = conprops.CreateConnection();
            // Switching databases with "db" is allowed only when the connection string names no
            // database. Otherwise the request gets 406 before the connection is opened.
            if (!string.IsNullOrEmpty(db) && !string.IsNullOrEmpty(cn.Database))
            {
                request.Reject(406);
                return;
            }
            SqlConnectionExtension.MonitorConnection(cn);
            cn.Open();
            // conOpen becomes true once the command is handed to a thread-pool worker. From then
            // on the worker owns the connection, and the finally block below must not close it.
            bool conOpen = false;

            try
            {

                if (!string.IsNullOrEmpty(db))
                {
                    cn.ChangeDatabase(db);
                }

                SqlCommand cmd = cn.CreateCommand();

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = Commands["exec"];
                // Parameters are added in the dictionary's sorted key order. Each "@" key's value
                // has the form "type,value", where the type is n, s, i, f, b or d.
                foreach (string p in Commands.Keys)
                {
                    // n=null, s=string, i=int, f=float, b=bool, d=datetime
                    if (p.StartsWith("@"))
                    {
                        SqlParameter sp = null;

                        if (string.IsNullOrEmpty(Commands[p]))
                        {
                            // defaults to null if value is an empty string
                            sp = new SqlParameter(p, DBNull.Value);
                        }
                        else
                        {
                            // The split stops after the first comma, so in "s,a,b" the type is "s"
                            // and the value is "a,b".
                            string[] prms = Commands[p].Split(new char[] { ',' }, 2);
                            string val = prms.Length > 1 ? prms[1] : "";
                            // A bare type code with no comma on a POST takes the request body,
                            // decoded as UTF-8, as the value. On other verbs the value stays
                            // empty.
                            if (prms.Length == 1 && request.Verb.Equals("POST", StringComparison.OrdinalIgnoreCase))
                            {
                                val = Encoding.UTF8.GetString(request.RawData);
                            }
                            
                            // An unknown type code leaves sp null, so no parameter is added. An
                            // empty value with "i", "f" or "b" makes the parse throw, and the
                            // outer catch answers 400.
                            switch (prms[0])
                            {
                                case "n":
                                    sp = new SqlParameter(p, DBNull.Value);
                                    break;
                                case "s":
                                    sp = new SqlParameter(p, val);
                                    break;
                                case "i":
                                    sp = new SqlParameter(p, int.Parse(val));
                                    break;
                                case "f":
                                    // The invariant culture makes the decimal separator always
                                    // ".", whatever the server's locale.
                                    sp = new SqlParameter(p, double.Parse(val, System.Globalization.CultureInfo.InvariantCulture));
                                    break;
                                case "b":
                                    sp = new SqlParameter(p, bool.Parse(val));
                                    break;
                                case "d":
                                    // A 14-digit value is read as year, month, day, hour, minute
                                    // and second in that order. Twelve digits drop the seconds,
                                    // eight give midnight, and any other length must be an XML
                                    // dateTime string.
                                    if (val.Length == 14)
                                    {
                                        sp = new SqlParameter(p, new DateTime(int.Parse(val.Substring(0, 4)), int.Parse(val.Substring(4, 2)), int.Parse(val.Substring(6, 2)), int.Parse(val.Substring(8, 2)), int.Parse(val.Substring(10, 2)), int.Parse(val.Substring(12, 2))));
                                    }
                                    else
                                    {
                                        if (val.Length == 12)
                                        {
                                            sp = new SqlParameter(p, new DateTime(int.Parse(val.Substring(0, 4)), int.Parse(val.Substring(4, 2)), int.Parse(val.Substring(6, 2)), int.Parse(val.Substring(8, 2)), int.Parse(val.Substring(10, 2)), 0));
                                        }
                                        else if (val.Length == 8)
                                        {
                                            sp = new SqlParameter(p, new DateTime(int.Parse(val.Substring(0, 4)), int.Parse(val.Substring(4, 2)), int.Parse(val.Substring(6, 2)), 0, 0, 0));
                                        }
                                        else
                                        {
                                            sp = new SqlParameter(p, XmlConvert.ToDateTime(val, XmlDateTimeSerializationMode.Unspecified));
                                        }
                                    }
                                    break;
                            }
                        }

                        if (sp != null)
                        {
                            cmd.Parameters.Add(sp);
                        }
                    }
                }
                // Zero or a negative timeout leaves the command's default timeout in place.
                if (timeout > 0)
                {
                    cmd.CommandTimeout = timeout;
                }

                if (isCsv)
                {
                    // The work item gets the request, the commands and the command. The connection
                    // travels with the command, and the worker is responsible for closing it.
                    ThreadPool.QueueUserWorkItem(this.CsvAsyncExec, new object[] { request, Commands, cmd });
                    conOpen = true;
                }
                else if (isRawXml)
                {
                    ThreadPool.QueueUserWorkItem(this.RawXmlAsyncExec, new object[] { request, Commands, cmd });
                    conOpen = true;
                }
                else
                {
                    // The request's "v1" value overrides the application setting. When neither is
                    // set, or the value is "false" in any casing, the streamed XmlAsyncExec path
                    // is used; any other value selects the buffered DataSet path below.
                    string v1 = (string)base.Settings["v1"];
                    if (Commands.ContainsKey("v1"))
                    {
                        v1 = Commands["v1"];
                    }

                    if (v1 == null || v1.Equals("false", StringComparison.OrdinalIgnoreCase))
                    {
                        ThreadPool.QueueUserWorkItem(this.XmlAsyncExec, new object[] { request, Commands, cmd });
                        conOpen = true;
                    }
                    else
                    {
                        SqlDataReader r = null;
                        try
                        {
                            r = cmd.ExecuteReader();
                        }
                        catch (SqlException se)
                        {
                            Monitoring.Log("While executing remote data [" + cmd.CommandText + "]: " + se.Message, "ContextData");
                            // On this buffered path, a SQL error sends 404 with the server's
                            // message. Any other error reaches the outer catch and gets 400.
                            request.Reject(404, se.Message);
                            return;
                        }

                        DataSet ds = new DataSet();
                        do
                        {
                            if (r.FieldCount > 0)
                            {
                                // Only result sets that have columns count toward skip. Example
                                // with skip=1 and two such sets: the first sees 1 and is dropped,
                                // skip becomes 0, and the second is kept.
                                if (skip-- <= 0)
                                {
                                    DataTable dt = ds.Tables.Add();
                                    object[] items = new object[r.FieldCount];
                                    for (int i = 0; i < r.FieldCount; i++)
                                    {
                                        dt.Columns.Add(r.GetName(i), r.GetFieldType(i));
                                    }

                                    while (r.Read())
                                    {
                                        DataRow row = dt.NewRow();
                                        r.GetValues(items);
                                        // The items buffer is reused for every row, so each row
                                        // gets its own copy of the values.
                                        row.ItemArray = (object[])items.Clone();
                                        dt.Rows.Add(row);
                                    }
                                }
                            }
                        } while (r.NextResult());
                        r.Close();
                        MemoryStream ms = new MemoryStream();
                        // "schema=false" leaves out the inline XSD, and the output then holds only
                        // the table data.
                        ds.WriteXml(ms, schema ? XmlWriteMode.WriteSchema : XmlWriteMode.IgnoreSchema);
                        request.Response.AddHeader("content-type", "text/xml");
                        request.Response.SendBuffer(ms.ToArray());
                        ms.Dispose();
                    }
                }
                return;
            }
            catch (Exception e)
            {
                Monitoring.Log(e, "ContextData");
                request.Reject(400);
                return;
            }
            finally
            {
                // The connection is closed here on every path that did not hand it to a worker,
                // including the 400 and 404 returns.
                if (!conOpen)
                {
                    cn.Close();
                }
            }

        }
        /// <summary>
        /// Runs on a thread-pool thread and streams the stored procedure's result sets as
        /// DataSet-style XML straight into the response. It always closes the connection that came
        /// with the command.
        /// </summary>
        void XmlAsyncExec(object state)
        {

            ZalriRex.ApplicationServer.IHttpRequest request = (ZalriRex.ApplicationServer.IHttpRequest)((object[])state)[0];
            SortedDictionary<string, string> commands = (SortedDictionary<string, string>)((object[])state)[1];
            SqlCommand cmd = (SqlCommand)((object[])state)[2];
            SqlConnection cn = cmd.Connection;
            SqlDataReader r = null;
            int skip = 0;
            bool schema = true;
            // The default encoding is UTF-16. An "encoding" value is looked up by name through
            // Encoding.GetEncoding.
            Encoding cpe = Encoding.Unicode;

            bool forceNonNull = false;
            // The mere presence of a "skip" key, even "skip=0", switches to reading every result
            // set and gathering the schemas for the end. Without that key, only the first result
            // set is read.
            bool skipCommands = false;

            try
            {
                if (commands.ContainsKey("skip"))
                {
                    skipCommands = true;
                    skip = int.Parse(commands["skip"]);
                }
                if (commands.ContainsKey("timeout"))
                {
                    int.Parse(commands["timeout"]);
                }
                if (commands.ContainsKey("schema"))
                {
                    schema = bool.Parse(commands["schema"]);
                }
                if (commands.ContainsKey("encoding"))
                {
                    cpe = Encoding.GetEncoding(commands["encoding"]);
                }
                if (commands.ContainsKey("nonull"))
                {
                    forceNonNull = bool.Parse(commands["nonull"]);
                }

                string ns = "NewDataSet";
                // The table name is a format string filled with a running number that starts at 1,
                // so the default gives Table1, Table2 and so on. A custom "xmltable" value should
                // contain "{0}" if tables must get distinct names.
                string tablens = "Table{0}";
                if (commands.ContainsKey("xmlds"))
                {
                    ns = commands["xmlds"];
                }
                if (commands.ContainsKey("xmltable"))
                {
                    tablens = commands["xmltable"];
                }


                try
                {
                    r = cmd.ExecuteReader();
                }
                catch (Exception e)
                {
                    Monitoring.Log(e, "ContextData");
                    // A failure before anything has been written still gets a proper 400 response.
                    // Later failures are only logged, because the response is already streaming.
                    request.Reject(400);
                    return;
                }
                request.Response.Headers.Add("Content-Type", "text/xml");


                using (Stream s = (request.Response is ZalriRex.ApplicationServer.HttpResponse) ? ((ZalriRex.ApplicationServer.HttpResponse)request.Response).GetResponseStream(true, true) : request.Response.GetResponseStream())
                using (XmlWriter w = new XmlTextWriter(s, cpe))
                {
                    int tableno = 0;
                    List<DataTable> schemas = null;
                    w.WriteStartDocument(true);
                    w.WriteStartElement(ns);
                    // Declares the xsi prefix on the root so that the xsi:nil attributes written
                    // for NULL values resolve.
                    w.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                    do
                    {
                        if (r.FieldCount > 0)
                        {
                            // This countdown works like the buffered path: result sets without
                            // columns do not use up skip.
                            if (skip-- <= 0)
                            {
                                object[] items = new object[r.FieldCount];
                                string[] names = new string[r.FieldCount];
                                tableno++;
                                string currentTable = string.Format(tablens, tableno);
                                if (schema)
                                {
                                    DataTable dt = r.GetSchemaTable();
                                    // In multi-set mode the schema table is renamed to the output
                                    // table name and kept, so one combined schema can be written
                                    // after all the data.
                                    if (skipCommands)
                                    {
                                        dt.TableName = currentTable;
                                        for (int i = 0; i < dt.Rows.Count; i++)
                                        {
                                            // Only the names are filled in here. Column types are
                                            // read later, when the kept schemas are written.
                                            if (string.IsNullOrEmpty((names[i] = dt.Rows[i]["ColumnName"].ToString())))
                                            {
                                                names[i] = string.Format("UnnamedColumn{0}", i + 1);
                                            }
                                        }
                                        if (schemas == null)
                                        {
                                            schemas = new List<DataTable>();
                                        }
                                        schemas.Add(dt);
                                    }
                                    else
                                    {
                                        // In single-set mode the schema is written inline, before
                                        // the rows, as an xs:schema for the dataset that lists
                                        // this one table.
                                        w.WriteStartElement("xs", "schema", "http://www.w3.org/2001/XMLSchema");
                                        w.WriteAttributeString("id", ns);
                                        w.WriteAttributeString("xmlns", "");
                                        w.WriteAttributeString("xmlns", "msdata", null, "urn:schemas-microsoft-com:xml-msdata");
                                        w.WriteStartElement("xs:element");
                                        w.WriteAttributeString("name", ns);
                                        w.WriteAttributeString("msdata:IsDataSet", "true");
                                        w.WriteAttributeString("msdata:UseCurrentLocale", "true");
                                        w.WriteStartElement("xs:complexType");
                                        w.WriteStartElement("xs:choice");
                                        w.WriteAttributeString("minOccurs", "0");
                                        w.WriteAttributeString("maxOccurs", "unbounded");
                                        w.WriteStartElement("xs:element");
                                        w.WriteAttributeString("name", currentTable);

                                        w.WriteStartElement("xs:complexType");
                                        w.WriteStartElement("xs:sequence");
                                        for (int i = 0; i < r.FieldCount; i++)
                                        {
                                            if (string.IsNullOrEmpty((names[i] = dt.Rows[i]["ColumnName"].ToString())))
                                            {
                                                names[i] = string.Format("UnnamedColumn{0}", i + 1);
                                            }
                                            w.WriteStartElement("xs:element");
                                            w.WriteAttributeString("name", XmlConvert.EncodeLocalName(names[i]));
                                            Type t = (Type)dt.Rows[i]["DataType"];
                                            // Types are mapped by the name of their .NET type. For
                                            // example, Int16, Int32 and Int64 all become xs:int,
                                            // and types such as Decimal or String fall through to
                                            // xs:string.
                                            if (t.Name.Equals("DateTime", StringComparison.OrdinalIgnoreCase))
                                            {
                                                w.WriteAttributeString("type", "xs:dateTime");
                                            }
                                            else if (t.Name.StartsWith("Int", StringComparison.OrdinalIgnoreCase))
                                            {
                                                w.WriteAttributeString("type", "xs:int");
                                            }
                                            else if (t.Name.StartsWith("Float", StringComparison.OrdinalIgnoreCase))
                                            {
                                                w.WriteAttributeString("type", "xs:float");
                                            }
                                            else if (t.Name.StartsWith("Double", StringComparison.OrdinalIgnoreCase))
                                            {
                                                w.WriteAttributeString("type", "xs:double");
                                            }
                                            else if (t.Name.StartsWith("Bool", StringComparison.OrdinalIgnoreCase))
                                            {
                                                w.WriteAttributeString("type", "xs:boolean");
                                            }
                                            else
                                            {
                                                w.WriteAttributeString("type", "xs:string");
                                            }
                                            w.WriteAttributeString("minOccurs", "0");
                                            w.WriteEndElement();
                                        }
                                        // Closes xs:sequence and then the table's xs:complexType.
                                        w.WriteEndElement();
                                        w.WriteEndElement();

                                        // Closes, in order, the table's xs:element, xs:choice, the
                                        // dataset's xs:complexType, the dataset's xs:element and
                                        // xs:schema.
                                        w.WriteEndElement();
                                        w.WriteEndElement();
                                        w.WriteEndElement();
                                        w.WriteEndElement();
                                        w.WriteEndElement();
                                    }
                                }
                                else
                                {
                                    // Without a schema, names come straight from the reader. Empty
                                    // names still become UnnamedColumn1, UnnamedColumn2 and so on
                                    // by position.
                                    for (int i = 0; i < r.FieldCount; i++)
                                    {
                                        if (string.IsNullOrEmpty((names[i] = r.GetName(i))))
                                        {
                                            names[i] = string.Format("UnnamedColumn{0}", i + 1);
                                        }
                                    }
                                }
                                while (r.Read())
                                {
                                    r.GetValues(items);
                                    w.WriteStartElement(currentTable);
                                    for (int i = 0; i < r.FieldCount; i++)
                                    {
                                        // With "nonull=true", NULL columns are left out of the
                                        // row. Otherwise they appear as empty elements marked
                                        // xsi:nil.
                                        if (forceNonNull && r.IsDBNull(i))
                                        {
                                            continue;
                                        }
                                        // EncodeLocalName escapes characters that are not allowed
                                        // in XML names, so a column such as "Order Id" still gives
                                        // a valid element name.
                                        w.WriteStartElement(XmlConvert.EncodeLocalName(names[i]));

                                        if (r.IsDBNull(i))
                                        {
                                            w.WriteAttributeString("xsi:nil", "true");
                                        }
                                        else if (items[i] is bool)
                                        {
                                            // Written in lowercase as xs:boolean expects, instead
                                            // of the "True" and "False" that bool.ToString gives.
                                            w.WriteString((bool)items[i] ? "true" : "false");
                                        }
                                        else if (items[i] is DateTime)
                                        {
                                            // The "s" format gives a sortable ISO 8601 form
                                            // without a time zone, which matches xs:dateTime.
                                            w.WriteString(((DateTime)items[i]).ToString("s"));
                                        }
                                        else
                                        {
                                            w.WriteString(items[i].ToString());
                                        }
                                        w.WriteEndElement();
                                    }
                                    w.WriteEndElement();
                                }
                            }
                        }
                    } while (skipCommands && r.NextResult());
                    // The collected schemas are written once, after all the data. The result is a
                    // single xs:schema that lists every table emitted in multi-set mode.
                    if (schemas != null)
                    {
                        w.WriteStartElement("xs", "schema", "http://www.w3.org/2001/XMLSchema");
                        w.WriteAttributeString("id", ns);
                        w.WriteAttributeString("xmlns", "");
                        w.WriteAttributeString("xmlns", "msdata", null, "urn:schemas-microsoft-com:xml-msdata");
                        w.WriteStartElement("xs:element");
                        w.WriteAttributeString("name", ns);
                        w.WriteAttributeString("msdata:IsDataSet", "true");
                        w.WriteAttributeString("msdata:UseCurrentLocale", "true");
                        w.WriteStartElement("xs:complexType");
                        w.WriteStartElement("xs:choice");
                        w.WriteAttributeString("minOccurs", "0");
                        w.WriteAttributeString("maxOccurs", "unbounded");
                        foreach (DataTable dt in schemas)
                        {
                            string currentTable = dt.TableName;
                            w.WriteStartElement("xs:element");
                            w.WriteAttributeString("name", currentTable);

                            w.WriteStartElement("xs:complexType");
                            w.WriteStartElement("xs:sequence");

                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                string name = dt.Rows[i]["ColumnName"].ToString();
                                if (string.IsNullOrEmpty(name))
                                {
                                    name = string.Format("UnnamedColumn{0}", i + 1);
                                }
                                w.WriteStartElement("xs:element");
                                w.WriteAttributeString("name", XmlConvert.EncodeLocalName(name));
                                Type t = (Type)dt.Rows[i]["DataType"];
                                if (t.Name.Equals("DateTime", StringComparison.OrdinalIgnoreCase))
                                {
                                    w.WriteAttributeString("type", "xs:dateTime");
                                }
                                else if (t.Name.StartsWith("Int", StringComparison.OrdinalIgnoreCase))
                                {
                                    w.WriteAttributeString("type", "xs:int");
                                }
                                else if (t.Name.StartsWith("Float", StringComparison.OrdinalIgnoreCase))
                                {
                                    w.WriteAttributeString("type", "xs:float");
                                }
                                else if (t.Name.StartsWith("Double", StringComparison.OrdinalIgnoreCase))
                                {
                                    w.WriteAttributeString("type", "xs:double");
                                }
                                else if (t.Name.StartsWith("Bool", StringComparison.OrdinalIgnoreCase))
                                {
                                    w.WriteAttributeString("type", "xs:boolean");
                                }
                                else
                                {
                                    w.WriteAttributeString("type", "xs:string");
                                }
                                w.WriteAttributeString("minOccurs", "0");
                                w.WriteEndElement();
                            }

                            w.WriteEndElement();
                            w.WriteEndElement();

                            w.WriteEndElement();
                        }
                        w.WriteEndElement();
                        w.WriteEndElement();

                        w.WriteEndElement();
                        w.WriteEndElement();
                    }
                }

                return;
            }
            catch (Exception e)
            {
                // Errors raised after the response has begun are logged without a rejection, so
                // the client receives whatever XML was written up to that point.
                Monitoring.Log(e);
                return;
            }
            finally
            {
                // This closes the connection that ProcessRemoteDataRequest left open when it
                // queued the work, on every path out of this method.
                cn.Close();
            }
        }
    }
}
