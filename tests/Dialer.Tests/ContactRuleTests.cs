using System;
using System.Linq;
using System.Xml;
using Xunit;
using ZalriRex;
using ZalriRex.Dialer;

namespace Dialer.Tests
{
    /// <summary>
    /// The contact sources' rules in this process: which contacts of a campaign's list the SQL
    /// source gives, in which order, and how the cached sources rank by profit.
    /// </summary>
    [Collection("Campaign")]
    public class ContactRuleTests
    {
        private readonly CampaignFixture m_Campaign;

        public ContactRuleTests(CampaignFixture campaign)
        {
            m_Campaign = campaign;
        }

        [Fact]
        public void Selection_ContactsDueInTheActivity_InTheSortOrder_TakenOnce_TargetedCallbacksApart()
        {
            CampaignData data = m_Campaign.Data;
            string activity = m_Campaign.AddActivity(), other = m_Campaign.AddActivity();
            DateTime now = DateTime.Now;
            Func<string, string, object[], string> contact = (name, assignments, values) =>
            {
                string id = data.AddContact(activity, name, "0471700000");
                if (assignments != null)
                    data.SetSystemData(id, assignments, values);
                return id;
            };
            string anna = contact("Anna", null, null), bert = contact("Bert", null, null), carl = contact("Carl", null, null);
            string callback = contact("Dora", "State=@p1, DialStartDate=@p2, DialEndDate=@p3", new object[] { (int)ContactState.Callback, now.AddHours(-1), now.AddHours(1) });
            // Not given: dial attempts used up, not before a later time, excluded, in another
            // activity, locked, a callback whose time is over, a callback for an agent.
            contact("Emil", "MaxDialAttempts=@p1, TotalDialed=@p1", new object[] { 2 });
            contact("Fred", "DialStartDate=@p1", new object[] { now.AddHours(1) });
            contact("Gina", "Excluded=1", new object[0]);
            contact("Hans", "CurrentActivity=@p1", new object[] { other });
            contact("Ines", "State=@p1", new object[] { (int)ContactState.Locked });
            contact("Jack", "State=@p1, DialStartDate=@p2, DialEndDate=@p3", new object[] { (int)ContactState.Callback, now.AddHours(-2), now.AddHours(-1) });
            string targeted = contact("Kurt", "State=@p1, DialStartDate=@p2, DialEndDate=@p3, TargetHandler=@p4", new object[] { (int)ContactState.Callback, now.AddHours(-1), now.AddHours(1), "agent7" });

            // The campaign's own datasources may sort the list (here by name, descending).
            using (DBContactsProvider provider = m_Campaign.Sources(activity, sources =>
            {
                XmlElement order = sources.CreateElement("UserSortOrders");
                XmlElement part = sources.CreateElement("SortPart");
                part.SetAttribute("FieldName", "Name");
                part.SetAttribute("Asc", "False");
                order.AppendChild(part);
                sources.DocumentElement.FirstChild.AppendChild(order);
            }))
            {
                // The call the dialer makes (ActContactsManager: the source's skills-aware retrieval).
                IContactsDataSource11 list = (IContactsDataSource11)provider.DataSources.Single();
                ContactInformation[] next = list.GetNextContacts(20, MediaType.Voice, activity, null).Where(c => c != null).ToArray();
                Assert.Equal(new[] { callback, carl, bert, anna }, next.Select(c => c.ContactId));
                Assert.Equal(new[] { true, false, false, false }, next.Select(c => c.IsCallback));
                Assert.Empty(list.GetNextContacts(20, MediaType.Voice, activity, null).Where(c => c != null));
                Assert.Equal(new[] { targeted }, list.GetTargetedCallbacks(MediaType.Voice, activity).Where(c => c != null).Select(c => c.ContactId));
            }
        }

        [Fact]
        public void Filters_UserAndSystemFiltersWithOrParts_HoldTogether_AnAppointmentPartWithoutContextLeftOut()
        {
            CampaignData data = m_Campaign.Data;
            string activity = m_Campaign.AddActivity();
            Func<string, int, string> contact = (name, dialed) =>
            {
                string id = data.AddContact(activity, name, "0471800000");
                data.SetSystemData(id, "TotalDialed=@p1", dialed);
                return id;
            };
            contact("Anna", 1);
            string bert = contact("Bert", 0), dora = contact("Dora", 5);
            contact("Carl", 5);

            // Name Anna or Bert or Dora, and dialed 0 or 5 times, then a part of the agenda, which
            // a source without appointment context leaves out.
            using (DBContactsProvider provider = m_Campaign.Sources(activity, sources =>
            {
                Func<string, string[][], XmlElement> filter = (name, parts) =>
                {
                    XmlElement element = sources.CreateElement(name);
                    foreach (string[] part in parts)
                    {
                        XmlElement child = sources.CreateElement("FilterPart");
                        child.SetAttribute("FieldName", part[0]);
                        child.SetAttribute("Operator", "Equal");
                        child.SetAttribute("Operand", part[1]);
                        child.SetAttribute("DBType", part[2]);
                        child.SetAttribute("NextPart", part[3]);
                        if (part.Length > 4)
                            child.SetAttribute("AppointmentFunction", "true");
                        element.AppendChild(child);
                    }
                    return element;
                };
                sources.DocumentElement.FirstChild.AppendChild(filter("UserFilter", new[] { new[] { "Name", "Anna", "String", "1" }, new[] { "Name", "Bert", "String", "1" }, new[] { "Name", "Dora", "String", "0" } }));
                sources.DocumentElement.FirstChild.AppendChild(filter("SystemFilter", new[] { new[] { "TotalDialed", "0", "Integer", "1" }, new[] { "TotalDialed", "5", "Integer", "0" }, new[] { "NextAppointment", "1", "Integer", "0", "agenda" } }));
            }))
            {
                IContactsDataSource11 list = (IContactsDataSource11)provider.DataSources.Single();
                Assert.Equal(new[] { bert, dora }.OrderBy(id => id), list.GetNextContacts(20, MediaType.Voice, activity, null).Where(c => c != null).Select(c => c.ContactId).OrderBy(id => id));
            }
        }

        [Fact]
        public void Destinations_APhoneWhoseMediaIsAFieldOfTheContact_GivesTheContactsOfThatMedia()
        {
            CampaignData data = m_Campaign.Data;
            string activity = m_Campaign.AddActivity();
            data.Execute(data.CampaignDatabase, "alter table ContactData add Media int");
            string voice = data.AddContact(activity, "Eve", "0471900001");
            data.Execute(data.CampaignDatabase, "update ContactData set Media=@p1 where Internal__Id__=@p0", voice, (int)MediaType.Voice);
            string chat = data.AddContact(activity, "Finn", "0471900002");
            data.Execute(data.CampaignDatabase, "update ContactData set Media=@p1 where Internal__Id__=@p0", chat, (int)MediaType.Chat);

            // The destination's media in the contact's own Media field, with no fixed media.
            using (DBContactsProvider provider = m_Campaign.Sources(activity, sources =>
            {
                XmlElement destination = (XmlElement)sources.SelectSingleNode("//destination[@value='Phone']");
                destination.RemoveAttribute("mediavalue");
                destination.SetAttribute("mediafield", "Media");
            }))
            {
                IContactsDataSource11 list = (IContactsDataSource11)provider.DataSources.Single();
                Assert.Equal(new[] { voice }, list.GetNextContacts(20, MediaType.Voice, activity, null).Where(c => c != null).Select(c => c.ContactId));
            }
        }

        [Fact]
        public void Columns_ASourceWithADescriptionAndNoOtherContactColumns_GivesItsContacts_WithOrWithoutACustomerId()
        {
            CampaignData data = m_Campaign.Data;
            foreach (bool customerId in new[] { false, true })
            {
                string activity = m_Campaign.AddActivity();
                string gail = data.AddContact(activity, "Gail", "0471600000");
                // No destinations: the description (and the customer id) are the only contact columns.
                using (DBContactsProvider provider = m_Campaign.Sources(activity, sources =>
                {
                    XmlNode source = sources.DocumentElement.FirstChild;
                    source.RemoveChild(source.SelectSingleNode("destinations"));
                    if (customerId)
                        source.AppendChild(sources.CreateElement("customerId")).InnerText = "Phone";
                }))
                {
                    ContactInformation contact = ((IContactsDataSource11)provider.DataSources.Single()).GetNextContacts(20, MediaType.Voice, activity, null).Single(c => c != null);
                    Assert.Equal(new[] { gail, "Gail", customerId ? "0471600000" : null }, new[] { contact.ContactId, contact.Description, contact.CustomerId });
                }
            }
        }

        [Fact]
        public void Cache_SourcesRankByTheProfitOfTheirLastFiveContacts()
        {
            SqlContactsProvider list = new SqlContactsProvider();
            ZalriRex.Dialer.SFContactsProvider crm = new ZalriRex.Dialer.SFContactsProvider();
            // Each contact a source gives records its profit; five are kept.
            foreach (int profit in new[] { 100, 100, 10, 10, 10, 10, 10 })
                list.LastProfit = profit;
            foreach (int profit in new[] { 20, 40 })
                crm.LastProfit = profit;
            Assert.Equal(10, list.ExpectedProfit);
            Assert.Equal(30, crm.ExpectedProfit);
            Assert.Equal(40, crm.LastProfit);

            // The dialer takes from the most profitable cached source first (ActContactsManager).
            IContactsDataSource[] cached = { new CachedDataSource(list, MediaType.Voice, "a"), new CachedDataSource(crm, MediaType.Voice, "a") };
            Array.Sort(cached);
            Array.Reverse(cached);
            Assert.Equal(new[] { 30, 10 }, cached.Select(s => s.ExpectedProfit));
        }
    }
}
