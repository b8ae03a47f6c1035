using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using ZalriRex.Data;

namespace ZalriRex
{
    /// <summary>What a link of a script page does in the agent's script (ScriptHelper.ListLinks).</summary>
    public enum ScriptAction
    {
        SimpleLink = 0,
        OpenNewWindow = 1,
        CloseScript = 2,
        Qualify = 3,
        QualifyAndClose = 4,
        Transfer = 5,
        HttpCall = 6,
        confirmFinalize = 7,
        confirmFinalizeAndQualify = 8,
        confirmFinalizeQualifyAndClose = 9
    }

    /// <summary>A link of a script page: its title, what it does, the page it leads to and the action's parameter.</summary>
    public class ScriptLink
    {
        public string Title { get; set; }
        public ScriptAction ScriptAction { get; set; }
        public string TargetPage { get; set; }
        public string ActionParam { get; set; }
    }

    /// <summary>A page of a call script (&lt;%=CurrentPage.Id%&gt;, &lt;%=CurrentPage.Title%&gt;) and its links.</summary>
    public class ScriptPage
    {
        private List<ScriptLink> m_Links = new List<ScriptLink>();

        public string Id { get; set; }
        public string Title { get; set; }
        public List<ScriptLink> Links { get { return m_Links; } }
    }

    /// <summary>
    /// The call script of a campaign, read from its database: the pages of ScriptPages (Id, Title,
    /// DisplayOrder) and their links of ScriptLinks (PageId, Title, Action, TargetPage, ActionParam,
    /// DisplayOrder), in display order; the tables are made when missing.
    /// </summary>
    public class Script
    {
        private const string Schema =
            "if object_id('ScriptPages') is null create table ScriptPages (Id nvarchar(64) not null primary key, Title nvarchar(255) null, DisplayOrder int not null default 0);" +
            "if object_id('ScriptLinks') is null create table ScriptLinks (PageId nvarchar(64) not null, Title nvarchar(255) null, Action int not null default 0, TargetPage nvarchar(64) null, ActionParam nvarchar(255) null, DisplayOrder int not null default 0);";

        private DBConnectionProperties m_ConnectionProperties;
        private List<ScriptPage> m_Pages = new List<ScriptPage>();

        public Script(DBConnectionProperties connectionProperties)
        {
            m_ConnectionProperties = connectionProperties;
        }

        public List<ScriptPage> Pages { get { return m_Pages; } }

        public void FillItems()
        {
            List<ScriptPage> pages = new List<ScriptPage>();
            Dictionary<string, ScriptPage> byId = new Dictionary<string, ScriptPage>();
            using (SqlConnection connection = m_ConnectionProperties.CreateConnection())
            {
                connection.Open();
                new SqlCommand(Schema, connection).ExecuteNonQuery();
                using (SqlDataReader reader = new SqlCommand("SELECT Id, Title FROM ScriptPages ORDER BY DisplayOrder", connection).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ScriptPage page = new ScriptPage { Id = reader.GetString(0), Title = reader.IsDBNull(1) ? null : reader.GetString(1) };
                        pages.Add(page);
                        byId[page.Id] = page;
                    }
                }
                using (SqlDataReader reader = new SqlCommand("SELECT PageId, Title, Action, TargetPage, ActionParam FROM ScriptLinks ORDER BY DisplayOrder", connection).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ScriptPage page;
                        if (byId.TryGetValue(reader.GetString(0), out page))
                            page.Links.Add(new ScriptLink { Title = reader["Title"] as string, ScriptAction = (ScriptAction)Convert.ToInt32(reader["Action"]), TargetPage = reader["TargetPage"] as string, ActionParam = reader["ActionParam"] as string });
                    }
                }
            }
            m_Pages = pages;
        }
    }
}
