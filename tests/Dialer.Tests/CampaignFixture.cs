using System;
using System.IO;
using System.Xml;
using Xunit;
using ZalriRex;
using ZalriRex.Admin;
using ZalriRex.Dialer;

namespace Dialer.Tests
{
    /// <summary>
    /// One campaign made by AdminAccess on the SQL Server stand-in for the tests of the contact
    /// sources in this process (each test adds its own activity and contacts), and a dialer
    /// settings file with the defaults.
    /// </summary>
    public sealed class CampaignFixture : IDisposable
    {
        internal readonly CampaignData Data = new CampaignData("SourcesAdmin");
        private readonly string m_Settings = Path.GetTempFileName();

        public CampaignFixture()
        {
            File.WriteAllText(m_Settings, "<configuration><appSettings /></configuration>");
        }

        /// <summary>A progressive activity of the campaign, on a queue of its own.</summary>
        public string AddActivity()
        {
            return Data.AddActivity(Data.AddQueueAndAgents().Item1, DialingMode.Progressive, 5);
        }

        /// <summary>
        /// The activity's contact sources as the dialer builds them (the admin configuration read
        /// again for the activities added since), its datasources edited first.
        /// </summary>
        internal DBContactsProvider Sources(string activity, Action<XmlDocument> edit = null)
        {
            Data.Reload();
            DialerActivity dialerActivity = new DialerActivity(Data.Admin.GetActivity(activity), Data.Admin);
            XmlDocument sources = (XmlDocument)dialerActivity.DataSources.Clone();
            if (edit != null)
                edit(sources);
            return new DBContactsProvider(sources, MediaType.Voice, new DialerSettings(m_Settings, null, "dialer"), activity, dialerActivity.ExtraData, Data.Admin);
        }

        public void Dispose()
        {
            Data.Admin.Stop();
            File.Delete(m_Settings);
        }
    }

    [CollectionDefinition("Campaign")]
    public class CampaignCollection : ICollectionFixture<CampaignFixture>
    {
    }
}
