using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Xunit;
using ZalriRex;
using ZalriRex.Admin;
using ZalriRex.Dialer;

namespace Dialer.Tests
{
    /// <summary>
    /// I2: an activity's contact sources as the dialer builds them (DBContactsProvider over the
    /// activity's datasources, each source in its cache): the campaign's SQL list made by
    /// AdminAccess on the SQL Server stand-in, and a Salesforce campaign on the partner API
    /// stand-in.
    /// </summary>
    [Collection("Campaign")]
    public class ContactSourcesJobTests
    {
        private const string Members = @"{
  ""CampaignMember"": [
    {""Id"": ""00v1"", ""CampaignId"": ""701A"", ""LeadId"": ""00Q1"", ""belnolia__Dialer_priority__c"": 2, ""belnolia__Dialer_status__c"": ""ToCall""},
    {""Id"": ""00v2"", ""CampaignId"": ""701A"", ""ContactId"": ""003C"", ""belnolia__Dialer_priority__c"": 1},
    {""Id"": ""00v3"", ""CampaignId"": ""701A"", ""LeadId"": ""00Q1"", ""belnolia__Dialer_priority__c"": 0, ""belnolia__Dialer_status__c"": ""Excluded""},
    {""Id"": ""00v4"", ""CampaignId"": ""701A"", ""LeadId"": ""00Q1"", ""belnolia__Dialer_priority__c"": 0, ""belnolia__Dial_start_date__c"": ""2999-01-01T00:00:00Z""},
    {""Id"": ""00v5"", ""CampaignId"": ""701B"", ""LeadId"": ""00Q1"", ""belnolia__Dialer_priority__c"": 0},
    {""Id"": ""00v6"", ""CampaignId"": ""701A"", ""LeadId"": ""00Q1"", ""belnolia__Dialer_priority__c"": 0, ""belnolia__Dialer_target_handler__c"": ""agent7""}
  ],
  ""Lead"": [{""Id"": ""00Q1"", ""Phone"": ""0471300001"", ""MobilePhone"": null}],
  ""Contact"": [{""Id"": ""003C"", ""Phone"": ""0471300002"", ""MobilePhone"": ""0471300003""}]
}";

        private readonly CampaignFixture m_Campaign;

        public ContactSourcesJobTests(CampaignFixture campaign)
        {
            m_Campaign = campaign;
        }

        [Fact]
        public void I2_SqlAndSalesforceSources_GiveTheirNextContacts_TakeWhatTheDialerWritesBack()
        {
            CampaignData data = m_Campaign.Data;
            string activity = m_Campaign.AddActivity();
            string first = data.AddContact(activity, "First", "0471200001");
            string second = data.AddContact(activity, "Second", "0471200002");
            using (SalesforceStandIn salesforce = new SalesforceStandIn(Members))
            // The activity's datasources (the campaign's list), and a Salesforce campaign beside it.
            using (DBContactsProvider provider = m_Campaign.Sources(activity, sources =>
            {
                XmlElement crm = sources.CreateElement("datasource");
                crm.SetAttribute("type", "ZalriRex.Dialer.SFContactsProvider, ZalriRex.Dialer");
                crm.SetAttribute("id", "crm");
                crm.SetAttribute("connection", salesforce.Address);
                crm.SetAttribute("source", "701A");
                XmlElement credentials = sources.CreateElement("Credentials");
                credentials.SetAttribute("Login", SalesforceStandIn.User);
                credentials.SetAttribute("Password", SalesforceStandIn.Password);
                crm.AppendChild(credentials);
                sources.DocumentElement.AppendChild(crm);
            }))
            {
                Assert.Equal(2, provider.CachedDataSources.Length);
                IContactsDataSource list = provider.CachedDataSources.Single(s => s.Id != "crm");
                IContactsDataSource campaign = provider.CachedDataSources.Single(s => s.Id == "crm");

                // The SQL list: both contacts with their phone; a retry written back keeps the busy
                // one out until its time.
                ContactInformation[] contacts = list.GetNextContacts(5, MediaType.Voice, activity).Where(c => c != null).ToArray();
                Assert.Equal(new[] { first, second }.OrderBy(id => id), contacts.Select(c => c.ContactId).OrderBy(id => id));
                Assert.Equal("0471200001", contacts.Single(c => c.ContactId == first).GetDestination(0).Destination);
                list.UnlockContacts(new[] { first, second });
                list.SuggestNextActionIsRetryNotBefore(first, ContactState.Busy, DateTime.Now.AddMinutes(15), 0, null, true);
                Dictionary<string, object> busy = data.SystemData(first);
                Assert.Equal((int)ContactState.Busy, busy["State"]);
                Assert.InRange(((DateTime)busy["DialStartDate"] - DateTime.Now).TotalMinutes, 14, 15);
                // A dial's end as the dialer writes it, with its strategies, read back with the contact.
                ((IContactsDataSource10)provider.DataSources.Single(s => s.Id == list.Id)).SetContactDialingStatus(second, activity, "dial2", DialDisconnectionReason.NoAnswer, "0471200002", "server1", 2, 3, 1, null);
                ContactInformation again = list.GetNextContacts(5, MediaType.Voice, activity).Single(c => c != null);
                Assert.Equal(new object[] { second, 2, 3 }, new object[] { again.ContactId, again.OriginatorStrategy, again.DestinationStrategy });

                // Salesforce: the members of the campaign still to call and not targeted, by
                // priority, with the phones of their contact or lead; each taken is marked.
                ContactInformation[] members = campaign.GetNextContacts(5, MediaType.Voice, activity).Where(c => c != null).ToArray();
                Assert.Equal(new[] { "00v2", "00v1" }, members.Select(c => c.ContactId));
                Assert.Equal("003C", members[0].CustomerId);
                Assert.Equal(new[] { "0471300002", "0471300003" }, Enumerable.Range(0, members[0].DestinationsCount).Select(i => members[0].GetDestination(i).Destination));
                Assert.Equal("0471300001", members[1].GetDestination(0).Destination);
                Assert.Contains("\"belnolia__Dialer_status__c\":\"Excluded\"", salesforce.Record("CampaignMember", "00v1"));
                Assert.Contains("belnolia__Last_dialer_try__c", salesforce.Record("CampaignMember", "00v1"));

                // What the dialer learns goes back to the member: the dial's end, the next try.
                campaign.SetContactDialingStatus("00v1", activity, "dial1", DialDisconnectionReason.Busy, "0471300001");
                campaign.SuggestNextActionIsRetryAt("00v1", ContactState.Busy, DateTime.Now.AddMinutes(10), 0, null, true);
                string member = salesforce.Record("CampaignMember", "00v1");
                Assert.Contains("\"belnolia__Last_dial_status__c\":\"Busy\"", member);
                Assert.Contains("\"belnolia__Dialer_status__c\":\"ToCall\"", member);
                Assert.Empty(campaign.GetNextContacts(5, MediaType.Voice, activity).Where(c => c != null));
            }
        }
    }
}
