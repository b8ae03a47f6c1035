using System;
using System.Collections.Specialized;
using System.Xml;
using ZalriRex.Admin;

namespace ZalriRex.Dialer
{
    /// <summary>
    /// The admin activity an ActivityEngine dials for (an outbound activity, or an inbound one
    /// whose callbacks it writes): the values the engine and its contacts manager read, taken from
    /// the admin configuration by Update.
    /// </summary>
    public class DialerActivity : IDisposable
    {
        private AdminAccess m_Admin;
        private IActivity m_Activity;

        public DialerActivity(IActivity activity, AdminAccess admin)
        {
            m_Admin = admin;
            Update(activity);
        }

        public string Id { get { return m_Activity.Id; } }
        public string CampaignId { get { return m_Activity.CampaignId; } }
        public MediaType Media { get { return m_Activity.Type; } }
        public string QueueId { get { return m_Activity.QueueId; } }
        public bool Active { get { return m_Activity.Active; } }
        public bool IsInbound { get { return m_Activity is InboundActivity; } }

        public DialingMode Mode
        {
            get
            {
                OutboundActivity outbound = m_Activity as OutboundActivity;
                return outbound == null ? DialingMode.None : outbound.Mode;
            }
        }

        public string LocationId
        {
            get
            {
                OutboundActivity outbound = m_Activity as OutboundActivity;
                return outbound == null ? null : outbound.LocationId;
            }
        }

        public int DialAttempsRules
        {
            get
            {
                OutboundActivity outbound = m_Activity as OutboundActivity;
                return outbound == null ? 0 : outbound.DialAttemptsRules;
            }
        }

        /// <summary>The activity an inbound activity's callbacks go to.</summary>
        public string CallbackActivityId
        {
            get
            {
                InboundActivity inbound = m_Activity as InboundActivity;
                return inbound == null ? null : inbound.CallbackActivityId;
            }
        }

        /// <summary>The skills of the activity, separated by Constants.Vertical.</summary>
        public string Skills
        {
            get
            {
                var skills = m_Admin.GetActivitySkills(Id);
                return skills == null || skills.Length == 0 ? null : string.Join(Constants.Vertical, Array.ConvertAll(skills, s => s.SkillId));
            }
        }

        public string Languages
        {
            get
            {
                var languages = m_Admin.GetActivityLanguages(Id);
                return languages == null || languages.Length == 0 ? null : string.Join(Constants.Vertical, Array.ConvertAll(languages, l => l.LanguageId));
            }
        }

        /// <summary>
        /// Paused by the admin or a supervisor, or closed by the activity's planning (a closed
        /// action for now).
        /// </summary>
        public PausedReason Paused
        {
            get
            {
                OutboundActivity outbound = m_Activity as OutboundActivity;
                if (outbound != null && outbound.Paused)
                    return PausedReason.Paused;
                if (m_Admin.CheckCachedPlanning(Id, DateTime.Now) != null)
                    return PausedReason.Closed;
                return PausedReason.None;
            }
        }

        /// <summary>
        /// The contacts sources of the activity, as the admin gives them
        /// (datasources/datasource, the campaign's contact table by default).
        /// </summary>
        public XmlDocument DataSources { get { return m_Activity.DataSources; } }

        /// <summary>
        /// What the campaign's contact sources need besides their connection: the names of its
        /// system and quotas tables, and the suffix of its procedures (its database name).
        /// </summary>
        public NameValueCollection ExtraData
        {
            get
            {
                NameValueCollection extraData = new NameValueCollection();
                Campaign campaign = m_Admin.GetCampaign(CampaignId);
                if (campaign != null)
                {
                    extraData["SystemTable"] = campaign.SystemTable;
                    extraData["QuotasTable"] = campaign.QuotasTable;
                    extraData["CampaignId"] = campaign.ConnectionProperties == null ? campaign.Id : campaign.ConnectionProperties.GetInitialCatalog();
                }
                return extraData;
            }
        }

        /// <summary>The dialer checks the black list itself: no contact source does.</summary>
        public bool ContactProviderVerifiesBlackList { get { return false; } }

        /// <summary>The index of a contact source among the activity's sources (0 when unknown).</summary>
        public int GetContactDatasourceIndex(string contactListId)
        {
            XmlDocument sources = DataSources;
            if (sources != null && contactListId != null)
            {
                XmlNodeList nodes = sources.SelectNodes("datasources/datasource");
                for (int i = 0; i < nodes.Count; i++)
                    if (nodes[i].Attributes["id"] != null && nodes[i].Attributes["id"].Value == contactListId)
                        return i;
            }
            return 0;
        }

        public void Update(IActivity activity)
        {
            m_Activity = activity;
        }

        public void Dispose()
        {
        }
    }
}
