using System;
using System.Collections.Generic;
using System.IO;
using Client.Tests;
using ContextData.Tests;
using Xunit;

namespace Scripts.Tests
{
    /// <summary>
    /// The call scripts (018) of the shipped configuration: CrBaseDataScript (/datascript/contact.nsp, the
    /// contact's record and the activity's qualifications) and CrBaseScript (/script/page.nsp, the
    /// contact found by the page's query and the campaign's script pages), on CampaignServer's campaign.
    /// </summary>
    public class ScriptTests : IClassFixture<CampaignServer>
    {
        private readonly CampaignServer m_Server;

        public ScriptTests(CampaignServer server)
        {
            m_Server = server;
        }

        /// <summary>The triggers the dispatcher reports on the contact, until all the expected ones came.</summary>
        private static List<string> Triggers(Dispatcher.Tests.LineClient line, string contact, params string[] expected)
        {
            var seen = new List<string>();
            while (!Array.TrueForAll(expected, seen.Contains))
            {
                string e = line.Next("event ");
                int key = e.IndexOf(" @@", StringComparison.Ordinal);
                if (e.Contains(":" + contact + ":") && key > 0)
                    seen.Add(e.Substring(key + 1).Split(' ')[0]);
            }
            return seen;
        }

        [Fact]
        public void ScriptPageShowsTheContactsDataAndAQualificationTriggersTheDialer()
        {
            using (var line = m_Server.Dispatcher())
            {
                line.Ask("add Contact sc1");
                line.Ask("set Contact sc1 @@ContactListId " + CampaignServer.Ada);
                line.Ask("sink Contact All Data");
                string query = "?AcId=" + CampaignServer.Activity + "&AgId=ann&CtId=sc1";
                string page = m_Server.Get("/datascript/contact.nsp" + query);
                Assert.Contains("<h1>Ada &lt;Lovelace&gt;</h1>", page);
                Assert.Contains("Phone: 0612345678, city: London", page);
                Assert.Contains("href=\"contact.nsp" + query + "&RequireQualification=" + CampaignServer.Sold + "\">Sold</A>", page);
                Assert.Contains(">Call back</A>", page);

                page = m_Server.Get("/datascript/contact.nsp" + query + "&RequireQualification=" + CampaignServer.Sold);
                Assert.Contains("Qualified: Sold", page);
                List<string> triggers = Triggers(line, "sc1", "@@StatEvent", "@@DialerQualificationGiven", "@@DialerDoNotRetryRequest");
                Assert.DoesNotContain("@@DialerCallbackRequest", triggers);

                // A callback qualification asks the dialer for the call back at the date and number given.
                m_Server.Get("/datascript/contact.nsp" + query + "&CallbackDte=202701041030&CallbackTel=0611111111&RequireQualification=" + CampaignServer.Later);
                Triggers(line, "sc1", "@@DialerQualificationGiven", "@@DialerCallbackRequest");
            }
        }

        [Fact]
        public void TemplateTagsAreEvaluatedAndHtmlEncodedUnlessMarkedOtherwise()
        {
            string page = m_Server.Get("/script/page.nsp?AcId=" + CampaignServer.Activity + "&PgId=welcome&x=%3Cb%3E");
            Assert.Contains("<h1>Welcome &amp; hello</h1>", page);                                   // CurrentPage.Title, encoded
            Assert.Contains("<LI><A href=\"/script/page.nsp?AcId=" + CampaignServer.Activity + "&PgId=offer\">Present the offer</A>", page); // ListLinks, markup
            Assert.Contains("javascript:QualifyAndClose('" + CampaignServer.Later + "'", page);
            Assert.Contains("Parameters: ?AcId=" + CampaignServer.Activity + "&amp;PgId=welcome&amp;x=%3Cb%3E", page);
            Assert.Contains("Customer:  (), city ", page);                                            // no contact yet

            // The query of the page's header finds one contact by the number posted: the session keeps it and the
            // page goes on to its result page.
            int status;
            string header = File.ReadAllText(Path.Combine(m_Server.Folder, "www/script/page.nsp"));
            File.WriteAllText(Path.Combine(m_Server.Folder, "www/script/find.nsp"), header.Replace(" %>", " ContactInfoQuery=SELECT%20Internal__Id__%20AS%20Id,%20Name%20AS%20LastName,%20City%20FROM%20[" +
                m_Server.CampaignDatabase + "]..Data%20WHERE%20Phone%20LIKE%20@ContactInfoQuery%20ORDER%20BY%20Name %>"));
            m_Server.Send("/script/find.nsp?AcId=" + CampaignServer.Activity, "ContactInfoQuery=0612345678\n", out status);
            Assert.Equal(302, status);
            page = m_Server.Get("/script/page.nsp?AcId=" + CampaignServer.Activity + "&PgId=offer");
            Assert.Contains("<h1>Our offer</h1>", page);
            Assert.Contains("Customer: Ada &lt;Lovelace&gt; (" + CampaignServer.Ada + "), city London", page);

            // Several contacts: the list page lets the agent choose one.
            m_Server.Send("/script/find.nsp?AcId=" + CampaignServer.Activity, "ContactInfoQuery=06%\n", out status);
            Assert.Equal(302, status);
            page = m_Server.Get("/script/list.nsp");
            Assert.Contains("<TD><A href=\"?Selected=1\">" + CampaignServer.Blaise + "</A></TD><TD>Blaise Pascal</TD><TD>Paris</TD>", page);
            m_Server.Send("/script/list.nsp?Selected=1", null, out status);
            Assert.Equal(302, status);
            Assert.Contains("Customer: Blaise Pascal (" + CampaignServer.Blaise + "), city Paris", m_Server.Get("/script/page.nsp?AcId=" + CampaignServer.Activity));
        }

        [Fact]
        public void RequireHttpCallCallsOnlyTheAddressOfThePagesHeader()
        {
            using (var crm = new Listener(r => Tuple.Create(200, "ok")))
            using (var other = new Listener(r => Tuple.Create(200, "ok")))
            {
                File.WriteAllText(Path.Combine(m_Server.Folder, "www/script/notify.nsp"), "<%@ HttpCallAddress=http://127.0.0.1:" + crm.Port + " %>Noted");
                m_Server.Get("/script/notify.nsp?RequireHttpCall=" + Uri.EscapeDataString(crm.Uri("/sold?n=1").ToString()));
                m_Server.Get("/script/notify.nsp?RequireHttpCall=" + Uri.EscapeDataString(other.Uri("/sold?n=2").ToString()));
                Assert.Equal("/sold?n=1", Assert.Single(crm.Requests).Url);
                Assert.Empty(other.Requests);
            }
        }
    }
}
