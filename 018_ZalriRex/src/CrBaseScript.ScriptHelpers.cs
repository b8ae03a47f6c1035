/*
 * Builds HTML fragments for a script-driven page: a list of navigation links, a table of contact
 * rows that can be picked by index, and a table of customer history read through a stored
 * procedure. ScriptHelper turns each link of the current page into a list item whose target is the
 * base URL with AcId and PgId query values, either as a plain href or wrapped in a call to a
 * page-side JavaScript function. ContactInformation keeps rows as name/value collections;
 * ListContacts renders them with one link per row carrying the row's position, and SelectOne
 * copies one row into the properties and drops the rest. Properties that return ready-made markup
 * carry NeedHtmlEncode with Value set to false. ContactHistory opens its own connection for each
 * call and returns an empty string if anything fails.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Data;

namespace ZalriRex
{
    /// <summary>
    /// All three fields are set once in the constructor and never changed, so every link built by
    /// one instance shares the same base URL and activity id.
    /// </summary>
    public class ScriptHelper
    {
        /// <summary>
        /// Prefix of every generated link; "?AcId=" is appended straight after it.
        /// </summary>
        private string m_Url;
        /// <summary>
        /// Sent as the AcId query value in every link and in HomePage.
        /// </summary>
        private string m_ActivityId;
        /// <summary>
        /// May be null, in which case ListLinks yields an empty string.
        /// </summary>
        private ScriptPage m_CurrentPage;

        public ScriptHelper(string url, ScriptPage page, string activityId)
        {
            m_Url = url;
            m_ActivityId = activityId;
            m_CurrentPage = page;
        }

        /// <summary>
        /// Value is false because the property returns finished HTML that should not be encoded a
        /// second time.
        /// </summary>
        [NeedHtmlEncode(Value = false)]
        public string ListLinks
        {
            get
            {
                // A missing page gives an empty string rather than an empty <UL></UL> pair.
                if (m_CurrentPage == null)
                {
                    return string.Empty;
                }
                StringBuilder links = new StringBuilder();
                links.AppendLine("<UL>");
                // Links are emitted in list order, one <LI> each; a ScriptAction with no case
                // below adds nothing to the list.
                for (int idx = 0; idx < m_CurrentPage.Links.Count; idx++)
                {
                    switch (m_CurrentPage.Links[idx].ScriptAction)
                    {
                        case ScriptAction.CloseScript:
                            // CloseScript is the one action whose link carries no URL at all; only
                            // the encoded title goes in.
                            links.AppendFormat("<LI><A href=\"javascript:CloseScript()\">{0}</A>\n", 
                                HttpUtility.HtmlEncode(m_CurrentPage.Links[idx].Title) );
                            break;
                        case ScriptAction.OpenNewWindow:
                            // Example: with m_Url "Script.aspx", activity "A1", TargetPage "P2",
                            // Title "Next" and ActionParam "x", the anchor is
                            // href="javascript:Popup('x','Script.aspx?AcId=A1&PgId=P2')" with text
                            // Next. Only the title passes through HtmlEncode; the other values are
                            // placed as given.
                            links.AppendFormat("<LI><A href=\"javascript:Popup('{4}','{0}?AcId={1}&PgId={2}')\">{3}</A>\n", 
                                m_Url, m_ActivityId, m_CurrentPage.Links[idx].TargetPage, 
                                HttpUtility.HtmlEncode(m_CurrentPage.Links[idx].Title), m_CurrentPage.Links[idx].ActionParam);
                            break;
                        case ScriptAction.SimpleLink:
                            // SimpleLink needs no script: the browser follows the URL directly.
                            links.AppendFormat("<LI><A href=\"{0}?AcId={1}&PgId={2}\">{3}</A>\n", 
                                m_Url, m_ActivityId, m_CurrentPage.Links[idx].TargetPage, 
                                HttpUtility.HtmlEncode(m_CurrentPage.Links[idx].Title));
                            break;
                        case ScriptAction.QualifyAndClose:
                            // Same shape as the Popup case, with ActionParam as the first
                            // JavaScript argument and the page URL as the second; only the
                            // function name differs.
                            links.AppendFormat("<LI><A href=\"javascript:QualifyAndClose('{4}','{0}?AcId={1}&PgId={2}')\">{3}</A>\n", 
                                m_Url, m_ActivityId, m_CurrentPage.Links[idx].TargetPage, 
                                HttpUtility.HtmlEncode(m_CurrentPage.Links[idx].Title), m_CurrentPage.Links[idx].ActionParam);
                            break;
                        case ScriptAction.Qualify:
                            // Identical layout to QualifyAndClose, calling Qualify instead.
                            links.AppendFormat("<LI><A href=\"javascript:Qualify('{4}','{0}?AcId={1}&PgId={2}')\">{3}</A>\n",
                                m_Url, m_ActivityId, m_CurrentPage.Links[idx].TargetPage,
                                HttpUtility.HtmlEncode(m_CurrentPage.Links[idx].Title), m_CurrentPage.Links[idx].ActionParam);
                            break;
                        case ScriptAction.Transfer:
                            // Identical layout, calling InitTransfer.
                            links.AppendFormat("<LI><A href=\"javascript:InitTransfer('{4}','{0}?AcId={1}&PgId={2}')\">{3}</A>\n",
                                m_Url, m_ActivityId, m_CurrentPage.Links[idx].TargetPage,
                                HttpUtility.HtmlEncode(m_CurrentPage.Links[idx].Title), m_CurrentPage.Links[idx].ActionParam);
                            break;
                        case ScriptAction.HttpCall:
                            // Identical layout, calling HttpCall.
                            links.AppendFormat("<LI><A href=\"javascript:HttpCall('{4}','{0}?AcId={1}&PgId={2}')\">{3}</A>\n",
                                m_Url, m_ActivityId, m_CurrentPage.Links[idx].TargetPage,
                                HttpUtility.HtmlEncode(m_CurrentPage.Links[idx].Title), m_CurrentPage.Links[idx].ActionParam);
                            break;
                        case ScriptAction.confirmFinalize:
                            // Unlike the other script calls, FinalizeTransfer receives only the
                            // URL; ActionParam is not passed.
                            links.AppendFormat("<LI><A href=\"javascript:FinalizeTransfer('{0}?AcId={1}&PgId={2}')\">{3}</A>\n",
                                m_Url, m_ActivityId, m_CurrentPage.Links[idx].TargetPage,
                                HttpUtility.HtmlEncode(m_CurrentPage.Links[idx].Title));
                            break;
                        case ScriptAction.confirmFinalizeAndQualify:
                            // ActionParam goes first again, as in the Qualify cases.
                            links.AppendFormat("<LI><A href=\"javascript:FinalizeTransferAndQualify('{4}','{0}?AcId={1}&PgId={2}')\">{3}</A>\n",
                                m_Url, m_ActivityId, m_CurrentPage.Links[idx].TargetPage,
                                HttpUtility.HtmlEncode(m_CurrentPage.Links[idx].Title), m_CurrentPage.Links[idx].ActionParam);
                            break;
                        case ScriptAction.confirmFinalizeQualifyAndClose:
                            // Same two-argument form, calling FinalizeTransferQualifyAndClose.
                            links.AppendFormat("<LI><A href=\"javascript:FinalizeTransferQualifyAndClose('{4}','{0}?AcId={1}&PgId={2}')\">{3}</A>\n",
                                m_Url, m_ActivityId, m_CurrentPage.Links[idx].TargetPage,
                                HttpUtility.HtmlEncode(m_CurrentPage.Links[idx].Title), m_CurrentPage.Links[idx].ActionParam);
                            break;
                    }
                }
                links.AppendLine("</UL>");
                return links.ToString();
            }
        }

        /// <summary>
        /// Marked as not to be encoded, like ListLinks, since it is a URL built here.
        /// </summary>
        [NeedHtmlEncode(Value=false)]
        public string HomePage
        {
            get
            {
                // Example: "Script.aspx" and "A1" give "Script.aspx?AcId=A1", with no PgId value.
                return string.Format("{0}?AcId={1}", m_Url, m_ActivityId);
            }
        }
    }

    /// <summary>
    /// Holds one contact's fields plus a list of candidate rows from which SelectOne fills those
    /// fields.
    /// </summary>
    public class ContactInformation
    {
        private string m_Id;
        private string m_LastName;
        private string m_FirstName;
        private string m_MobilePhone;
        private string m_HomePhone;
        private string m_OfficePhone;
        private string m_Address;
        private string m_Country;
        private string m_HomeEmail;
        private string m_OfficeEmail;
        private string m_PostCode;
        private string m_WebSite;
        private string m_Remarks;

        public string Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        public string LastName
        {
            get { return m_LastName; }
            set { m_LastName = value; }
        }

        public string FirstName
        {
            get 
            {
                // Every read and write of FirstName, including the one in SelectOne, is written to
                // Trace.
                Trace.WriteLine(string.Format("get firstname {0}", m_FirstName));
                return m_FirstName; 
            }
            set 
            {
                Trace.WriteLine(string.Format("Set firstname {0}", value));
                m_FirstName = value; 
            }
        }

        public string MobilePhone
        {
            get { return m_MobilePhone; }
            set { m_MobilePhone = value; }
        }

        public string HomePhone
        {
            get { return m_HomePhone; }
            set { m_HomePhone = value; }
        }

        public string OfficePhone
        {
            get { return m_OfficePhone; }
            set { m_OfficePhone = value; }
        }

        public string Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }

        public string Country
        {
            get { return m_Country; }
            set { m_Country = value; }
        }

        public string PostCode
        {
            get { return m_PostCode; }
            set { m_PostCode = value; }
        }

        public string HomeEmail
        {
            get { return m_HomeEmail; }
            set { m_HomeEmail = value; }
        }

        public string OfficeEmail
        {
            get { return m_OfficeEmail; }
            set { m_OfficeEmail = value; }
        }

        public string WebSite
        {
            get { return m_WebSite; }
            set { m_WebSite = value; }
        }

        public string Remarks
        {
            get { return m_Remarks; }
            set { m_Remarks = value; }
        }

        /// <summary>
        /// Each entry is one contact row; key order matters because the first value becomes the
        /// row's link text, and keys starting with "_" are left out of the table.
        /// </summary>
        private List<NameValueCollection> m_Data = new List<NameValueCollection>();

        [NeedHtmlEncode(Value=false)]
        public string ListContacts
        {
            get
            {
                StringBuilder htmlResult = new StringBuilder();
                htmlResult.AppendFormat("<TABLE class='historyTableLayout' cellpadding='0' cellspacing='0'>\n");
                // Header
                if (m_Data.Count > 0)
                {
                    // Column headings come only from the first row's keys, so the table lines up
                    // when every row has the same keys in the same order.
                    NameValueCollection l_Row = m_Data[0];
                    if (l_Row != null)
                    {
                        htmlResult.AppendFormat("<TR>\n");
                        for (int i = 0; i < l_Row.Count; i++)
                        {
                            string l_Key = l_Row.GetKey(i);
                            // Keys starting with an underscore get no heading.
                            if (!l_Key.StartsWith("_"))
                            {
                                htmlResult.AppendFormat("<TH>{0}</TH>", HttpUtility.HtmlEncode(l_Key));
                            }
                        }
                        htmlResult.AppendFormat("</TR>\n");
                    }
                }

                // Data
                for (int i = 0; i < m_Data.Count; i++)
                {
                    NameValueCollection l_Row = m_Data[i];
                    if (l_Row != null)
                    {
                        htmlResult.AppendFormat("<TR>\n");
                        if (l_Row.Count > 0)
                        {
                            // The first value is always written, as a link to ?Selected=i where i
                            // is the row's position in m_Data, the same index SelectOne takes;
                            // unlike later columns, it is not checked for an underscore key.
                            htmlResult.AppendFormat("<TD><A href=\"?Selected={1}\">{0}</A></TD>", HttpUtility.HtmlEncode(l_Row.Get(0)), i);
                        }
                        // Starts at 1 because column 0 was written as the link above.
                        for (int j = 1; j < l_Row.Count; j++)
                        {
                            string l_Data = l_Row.Get(j);
                            if (!l_Row.GetKey(j).StartsWith("_"))
                            {
                                string l_HData = HttpUtility.HtmlEncode(l_Data);
                                // An empty or null value becomes &nbsp; so the table cell still
                                // has content.
                                if (string.IsNullOrEmpty(l_HData))
                                {
                                    // HtmlEncode of null or "" gives an empty result, so missing
                                    // values land here.
                                    htmlResult.AppendFormat("<TD>&nbsp;</TD>");
                                }
                                else
                                {
                                    htmlResult.AppendFormat("<TD>{0}</TD>", l_HData);
                                }
                            }
                        }
                        htmlResult.AppendFormat("</TR>\n");
                    }
                }

                htmlResult.AppendFormat("</TABLE>\n");
                return htmlResult.ToString();
            }
        }

        /// <summary>
        /// An index outside 0 to Count-1 changes nothing: neither the properties nor the row list.
        /// </summary>
        public void SelectOne(int index)
        {
            if (index >= 0 && index < m_Data.Count)
            {
                NameValueCollection l_Row = m_Data[index];
                // The NameValueCollection indexer returns null for a key the row lacks, so absent
                // fields become null rather than throwing.
                Id = l_Row["Id"];
                LastName = l_Row["LastName"];
                FirstName = l_Row["FirstName"];
                MobilePhone = l_Row["MobilePhone"];
                HomePhone = l_Row["HomePhone"];
                OfficePhone = l_Row["OfficePhone"];
                Address = l_Row["Address"];
                Country = l_Row["Country"];
                PostCode = l_Row["PostCode"];
                HomeEmail = l_Row["HomeEmail"];
                OfficeEmail = l_Row["OfficeEmail"];
                WebSite = l_Row["WebSite"];
                Remarks = l_Row["Remarks"];
                // Remove other rows
                while (m_Data.Count - 1 > index)
                {
                    m_Data.RemoveAt(m_Data.Count - 1);
                }
                // After this the list holds exactly one row, so a later ListContacts shows it with
                // Selected=0.
                while (m_Data.Count > 1)
                {
                    m_Data.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Returns the live list itself, so rows added through it are what ListContacts renders and
        /// SelectOne picks from.
        /// </summary>
        public List<NameValueCollection> Data
        {
            get { return m_Data; }
        }
    }

    /// <summary>
    /// Can be placed only on properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NeedHtmlEncode : Attribute
    {
        private bool m_Value;

        /// <summary>
        /// Defaults to true, so using the attribute without setting Value marks a property as
        /// needing encoding.
        /// </summary>
        public NeedHtmlEncode()
        {
            m_Value = true;
        }

        public bool Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
    }

    public static class ContactHistory
    {
        /// <summary>
        /// Runs the GetCustomerHistory stored procedure with the campaign and customer ids and
        /// renders every column of every returned row as an HTML table.
        /// </summary>
        public static string getHistory(
            string connectionString,
            string campaignId,
            string customerId)
        {
            // Stays empty unless the whole table is built, so a failure partway never returns a
            // partial table.
            string htmlResult = string.Empty;

            SqlConnection cnx = null;
            SqlDataReader reader = null;
            try
            {
                cnx = new SqlConnection(connectionString);
                cnx.Open();
                SqlCommand cmdHistory = new SqlCommand();
                cmdHistory.Connection = cnx;
                cmdHistory.CommandText = "GetCustomerHistory";
                cmdHistory.CommandType = CommandType.StoredProcedure;
                SqlParameter paramCampaignId = new SqlParameter();
                // Parameter names are given without an "@" prefix.
                paramCampaignId.ParameterName = "CampaignId";
                paramCampaignId.Direction = ParameterDirection.Input;
                paramCampaignId.SqlValue = campaignId;
                cmdHistory.Parameters.Add(paramCampaignId);
                // The same variable is reused for the second parameter; the first one is already
                // held by the command's collection.
                paramCampaignId = new SqlParameter();
                paramCampaignId.ParameterName = "CustomerId";
                paramCampaignId.Direction = ParameterDirection.Input;
                paramCampaignId.SqlValue = customerId;
                cmdHistory.Parameters.Add(paramCampaignId);
                reader = cmdHistory.ExecuteReader();
                // Counts rows read so far; it is used only to write the heading row once, before
                // the first data row.
                int idx = 0;
                // Display data in html format
                StringBuilder htmlResultBuilder = new StringBuilder();
                htmlResultBuilder.AppendFormat("<TABLE class='historyTableLayout' cellpadding='0' cellspacing='0'>\n");
                // When the procedure returns no rows, the heading is never written and the result
                // is just the opening and closing TABLE tags.
                while (reader.Read())
                {
                    if (idx == 0)
                    {
                        // Display header
                        htmlResultBuilder.AppendFormat("<TR>\n");
                        // Add headers
                        for (int fieldIdx = 0; fieldIdx < reader.FieldCount; fieldIdx++)
                        {
                            // Underscores in column names become spaces, so a column "Call_Date"
                            // gets the heading "Call Date".
                            htmlResultBuilder.AppendFormat("<TH>{0}</TH>", HttpUtility.HtmlEncode(reader.GetName(fieldIdx).Replace('_', ' ')));
                        }
                        htmlResultBuilder.AppendFormat("</TR>\n");
                    }
                    {
                        // Each row, the first included, gets its data row after any heading.
                        htmlResultBuilder.AppendFormat("<TR>\n");
                        for (int fieldIdx = 0; fieldIdx < reader.FieldCount; fieldIdx++)
                        {
                            // Any value that is not a string, such as a number, a date or DBNull,
                            // becomes null through the "as" cast and shows as &nbsp;.
                            string entry = HttpUtility.HtmlEncode(reader.GetValue(fieldIdx) as string);
                            // Values that are not strings, such as numbers, dates or DBNull,
                            // become null through the "as" cast and therefore show as &nbsp; too.
                            if (string.IsNullOrEmpty(entry))
                            {
                                htmlResultBuilder.AppendFormat("<TD>&nbsp;</TD>");
                            }
                            else
                            {
                                htmlResultBuilder.AppendFormat("<TD>{0}</TD>", entry);
                            }
                        }
                        htmlResultBuilder.AppendFormat("</TR>\n");
                    }
                    idx++;
                }
                htmlResultBuilder.AppendFormat("</TABLE>\n");
                htmlResult = htmlResultBuilder.ToString();
                
            }
            catch (Exception ex)
            {
                // The exception is only traced, not rethrown; the caller gets an empty string.
                Trace.WriteLine(ex.ToString());
            }
            finally
            {
                // Each close sits in its own try so a failure closing the reader does not keep the
                // connection from being closed.
                try { if (reader != null) reader.Close(); }
                catch { }
                try { if (cnx != null) cnx.Close(); }
                catch { }
            }
            // Either the full table or an empty string when an exception occurred.
            return htmlResult;
        }
    }
}
