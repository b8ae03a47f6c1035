using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Xml;

namespace ZalriRex.ContextData
{
    /// <summary>
    /// The stored procedure gateway's other outputs, run on the thread pool as XmlAsyncExec is:
    /// output=csv (a header line and a line a row, after skipping "skip" result sets) and
    /// output=rawxml (the XML the procedure returns, as it comes).
    /// </summary>
    public partial class HttpApplication
    {
        void CsvAsyncExec(object state)
        {
            ZalriRex.ApplicationServer.IHttpRequest request = (ZalriRex.ApplicationServer.IHttpRequest)((object[])state)[0];
            SortedDictionary<string, string> commands = (SortedDictionary<string, string>)((object[])state)[1];
            SqlCommand cmd = (SqlCommand)((object[])state)[2];
            SqlConnection cn = cmd.Connection;
            try
            {
                int skip = commands.ContainsKey("skip") ? int.Parse(commands["skip"]) : 0;
                Encoding cpe = commands.ContainsKey("encoding") ? Encoding.GetEncoding(commands["encoding"]) : new UTF8Encoding(false);
                SqlDataReader r;
                try
                {
                    r = cmd.ExecuteReader();
                }
                catch (Exception e)
                {
                    Monitoring.Log(e, "ContextData");
                    request.Reject(400);
                    return;
                }
                request.Response.Headers.Add("Content-Type", "text/csv; charset=" + cpe.WebName);
                using (r)
                using (StreamWriter w = new StreamWriter(request.Response.GetResponseStream(), cpe))
                {
                    bool first = true;
                    do
                    {
                        if (r.FieldCount == 0 || skip-- > 0) continue;
                        if (!first) w.WriteLine();
                        first = false;
                        object[] items = new object[r.FieldCount];
                        for (int i = 0; i < r.FieldCount; i++)
                            items[i] = r.GetName(i);
                        WriteCsvLine(w, items);
                        while (r.Read())
                        {
                            r.GetValues(items);
                            WriteCsvLine(w, items);
                        }
                    } while (r.NextResult());
                }
            }
            catch (Exception e)
            {
                Monitoring.Log(e);
            }
            finally
            {
                cn.Close();
            }
        }

        /// <summary>Values separated by commas; a value holding a comma, quote or line break is quoted.</summary>
        private static void WriteCsvLine(TextWriter w, object[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                if (i > 0) w.Write(',');
                string text;
                if (items[i] == null || items[i] == DBNull.Value) text = string.Empty;
                else if (items[i] is DateTime) text = ((DateTime)items[i]).ToString("s");
                else if (items[i] is bool) text = (bool)items[i] ? "true" : "false";
                else text = Convert.ToString(items[i], System.Globalization.CultureInfo.InvariantCulture);
                if (text.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
                    text = "\"" + text.Replace("\"", "\"\"") + "\"";
                w.Write(text);
            }
            w.Write("\r\n");
        }

        void RawXmlAsyncExec(object state)
        {
            ZalriRex.ApplicationServer.IHttpRequest request = (ZalriRex.ApplicationServer.IHttpRequest)((object[])state)[0];
            SqlCommand cmd = (SqlCommand)((object[])state)[2];
            SqlConnection cn = cmd.Connection;
            try
            {
                XmlReader r;
                try
                {
                    r = cmd.ExecuteXmlReader();
                }
                catch (Exception e)
                {
                    Monitoring.Log(e, "ContextData");
                    request.Reject(400);
                    return;
                }
                request.Response.Headers.Add("Content-Type", "text/xml");
                using (r)
                using (XmlWriter w = XmlWriter.Create(request.Response.GetResponseStream(), new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment, Encoding = new UTF8Encoding(false) }))
                {
                    r.MoveToContent();
                    while (!r.EOF)
                        w.WriteNode(r, true);
                }
            }
            catch (Exception e)
            {
                Monitoring.Log(e);
            }
            finally
            {
                cn.Close();
            }
        }
    }
}
