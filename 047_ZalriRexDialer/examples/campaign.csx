// Example of the admin part of a dialer try (Mono's C# shell, from the repository root, the server stopped):
//
//   csharp -r:bin/ZenbeTix.dll -r:bin/DataManager.dll -r:bin/ZalriRex.Admin.dll -r:System.Data 047_ZalriRexDialer/examples/campaign.csx
//
// Through AdminAccess (064) on the admin database of the shipped configuration (database Admin of the SQL
// Server stand-in, HTTP domain "default"): the general settings, an agent "ann" (password "secret", with a
// phone) of a team serving an outbound queue, a campaign (AdminAccess makes its database: tables, Internal*
// procedures, quota functions), a progressive activity on the queue (5 lines) and two contacts in the
// campaign's list: the SIP address sipp answers on with tests/sipp/customer.xml, and a plain number.
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using ZalriRex.Admin;
using ZalriRex.Data;

string server = "Data Source=127.0.0.1,1433;User ID=sa;Password=StandIn-sa-1";
Func<string, string> Id = name => name.PadRight(32, '+');
Action<string, string, object[]> Execute = (database, sql, values) =>
{
    using (SqlConnection connection = new SqlConnection(server + ";Initial Catalog=" + database))
    {
        connection.Open();
        SqlCommand command = new SqlCommand(sql, connection);
        for (int i = 0; i < values.Length; i++)
            command.Parameters.AddWithValue("@p" + i, values[i]);
        command.ExecuteNonQuery();
    }
};

AdminAccess admin = new AdminAccess(null, new DBConnectionProperties(server + ";Initial Catalog=Admin"), "default");
admin.Start(true, true);
string passKey = Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("secret")));
Execute("Admin", "if not exists (select * from Settings) insert into Settings (Id, Description) values ('defaultsetting++++++++++++++++++', 'General')", new object[0]);
Execute("Admin", "insert into Queues (Id, Description) values (@p0, 'Outbound')", new object[] { Id("outbound") });
Execute("Admin", "insert into Teams (Id, Description) values (@p0, 'Sales team')", new object[] { Id("sales") });
Execute("Admin", "insert into TeamsCrossPoints (Id, QueueId, TeamId, BaseLevel, MaxWaitTime, MinWaitTime) values (@p0, @p1, @p2, 1, 0, 0)", new object[] { Id("salesoutbound"), Id("outbound"), Id("sales") });
Execute("Admin", "insert into Phones (Id, ShortCode, Address, Description) values (@p0, '201', 'sip:201@127.0.0.1', 'Desk 201')", new object[] { Id("phone201") });
Execute("Admin", "insert into Agents (Id, Account, FirstName, LastName, Description, Active, PassKey, PhoneId) values (@p0, 'ann', 'Ann', 'Agent', 'Ann', 1, @p1, @p2)", new object[] { Id("ann"), passKey, Id("phone201") });
Execute("Admin", "insert into AgentsTeams (AgentId, TeamId, BaseLevel) values (@p0, @p1, 1)", new object[] { Id("ann"), Id("sales") });

XmlDocument fields = new XmlDocument();
fields.LoadXml("<FieldsConfig><FieldConfig><NewFieldName>Name</NewFieldName><DBType>String</DBType><Length>50</Length><Meaning>ContactDescription</Meaning></FieldConfig>" +
    "<FieldConfig><NewFieldName>Phone</NewFieldName><DBType>String</DBType><Length>60</Length><Meaning>HomePhoneNumber</Meaning></FieldConfig></FieldsConfig>");
string campaign = admin.AddCampaign(new Campaign { Description = "Sales", SystemTable = "SystemData", UserTable = "ContactData", QuotasTable = "Quotas", FieldsConfig = fields });
string list = admin.GetCampaign(campaign).ConnectionProperties.GetInitialCatalog();
Execute("Admin", "insert into Activities (Id, CampaignId, Description, QueueId, MediaType, Lines, Active) values (@p0, @p1, 'Sales calls', @p2, 1, 5, 1)", new object[] { Id("salescalls"), campaign, Id("outbound") });
Execute("Admin", "insert into OutboundActivities (Id, ModeValue) values (@p0, @p1)", new object[] { Id("salescalls"), (int)DialingMode.Progressive });
foreach (string phone in new[] { "sip:customer@127.0.0.1:5090", "0471000001" })
{
    string contact = Guid.NewGuid().ToString("N");
    Execute(list, "insert into ContactData (Internal__Id__, Name, Phone) values (@p0, @p1, @p2)", new object[] { contact, "Customer " + phone, phone });
    Execute(list, "insert into SystemData (Internal__Id__, State, CurrentActivity) values (@p0, 0, @p1)", new object[] { contact, Id("salescalls") });
}
admin.Stop();
Console.WriteLine("campaign " + campaign + " (database " + list + "), activity " + Id("salescalls") + ", agent " + Id("ann"));
