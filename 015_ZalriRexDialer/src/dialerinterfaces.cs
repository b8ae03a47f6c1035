using ZalriRex.Admin;
#if false // Only ContactInformationExtension (below, out of the build) uses them.
using ZalriRex.ContextData;
using Belnolia.Api.Models;
#endif
using System;
using System.Collections.Generic;
namespace ZalriRex.Dialer
{
    [System.Serializable]
    public class ContactDestination
    {
#region Declarations

        private MediaType m_Media;
        private ContactDestinationType m_Type;
        private ContactDestinationRole m_Role;
        private string m_Destination;
        private int m_Cost;

#endregion

        /// <summary>
        /// Tries the enum name first and then the numeric form. Anything that fails both, including
        /// null, gives MediaType.None.
        /// </summary>
        public static MediaType GetMedia(object media)
        {
            try
            {
                return ContactDestination.GetMedia(media.ToString());
            }
            catch
            {
                try
                {
                    return ContactDestination.GetMedia(int.Parse(media.ToString()));
                }
                catch { }
            }
            return MediaType.None;
        }

        public static MediaType GetMedia(int media)
        {
            return (MediaType)media;
        }

        public static MediaType GetMedia(string media)
        {
            return (MediaType)Enum.Parse(typeof(MediaType), media);
        }

        public ContactDestination()
        {
        }

        public void SetType(int type)
        {
            m_Type = (ContactDestinationType)type;
        }
        public void SetMedia(int media)
        {
            m_Media = (MediaType)media;
        }
        public void SetRole(int role)
        {
            m_Role = (ContactDestinationRole)role;
        }

        public void SetType(string type)
        {
            m_Type = (ContactDestinationType)Enum.Parse(typeof(ContactDestinationType), type);
        }
        public void SetMedia(string media)
        {
            m_Media = (MediaType)Enum.Parse(typeof(MediaType), media);
        }
        public void SetRole(string role)
        {
            m_Role = (ContactDestinationRole)Enum.Parse(typeof(ContactDestinationRole), role);
        }

        /// <summary>
        /// Parse failures and null are ignored, so the current value is left unchanged. SetMedia,
        /// SetRole and SetCost behave the same way.
        /// </summary>
        public void SetType(object type)
        {
            try
            {
                SetType(type.ToString());
            }
            catch
            {
                try
                {
                    SetType(int.Parse(type.ToString()));
                }
                catch { }
            }
        }
        public void SetMedia(object media)
        {
            try
            {
                SetMedia(media.ToString());
            }
            catch
            {
                try
                {
                    SetMedia(int.Parse(media.ToString()));
                }
                catch { }
            }
        }
        public void SetRole(object role)
        {
            try
            {
                SetRole(role.ToString());
            }
            catch
            {
                try
                {
                    SetRole(int.Parse(role.ToString()));
                }
                catch { }
            }
        }
        public void SetCost(object cost)
        {
            try
            {
                m_Cost = int.Parse(cost.ToString());
            }
            catch
            { }
        }

        public MediaType Media
        {
            get { return m_Media; }
            set { m_Media = value; }
        }

        public ContactDestinationType Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public ContactDestinationRole Role
        {
            get { return m_Role; }
            set { m_Role = value; }
        }

        public string Destination
        {
            get { return m_Destination; }
            set { m_Destination = value; }
        }

        public int Cost
        {
            get { return m_Cost; }
            set { m_Cost = value; }
        }
    }

    [System.Serializable]
    public class ContactInformation
    {
        #region Declarations
        string m_ContactId;
        string m_CustomerId;
        string m_Voicemail;
        string m_VoicemailResource;

        //for back-compatibility, will be replaced with the destinations below, when Admin_02_08_XX will be discontinued the destinations can be removed and these will become standard properties
        private string m_LastOriginator;
        private string m_LastDestination;
        private int m_OriginatorStrategy;
        private int m_DestinationStrategy;
        private string m_DialHistory;
        private Nullable<DateTime> m_DialStartDate;
        private Nullable<DateTime> m_RestrictedDialStartDate;

        /// <summary>
        /// Never null, so DestinationsCount and the loops over it need no null check.
        /// </summary>
        private ContactDestination[] m_Destinations = new ContactDestination[0];
        private ContactDestination m_TargetDestination;
        string m_Description;
        int m_ExpectedProfit;
        bool m_IsCallback;
        DateTime m_MaxExecutionTime;
        string m_TargetHandler;
        string m_ContactListId;
        List<Tuple<FieldMeanings, object>> m_MeaningfulFields = new List<Tuple<FieldMeanings, object>>();
        int m_ConsecutiveEndReasonCount = 0;
        DialDisconnectionReason m_LastEndReason;
        int m_TotalDialed;
        string m_ImportTag;
        string m_AreaId;
        string m_UUI;
        int m_ImportSequence;
        int m_DialingModeOverride;
        private string m_ActivityId;
        private string m_LocationId;
        public string Originator;
        public string CarrierId;
        public string ExtendedCarrierId;
        public string ResourceId;
        private string m_Skills;
        public List<string> NumberingRuleEvaluated = new List<string>();

        #endregion Declarations

        public void ClearDestinations()
        {
            m_Destinations = new ContactDestination[0];
        }

        public string ActivityId
        {
            get
            {
                return m_ActivityId;
            }
            set
            {
                m_ActivityId = value;
            }
        }

        public string ContactId
        {
            get
            {
                return m_ContactId;
            }
            set
            {
                m_ContactId = value;
            }
        }

        public string CustomerId
        {
            get
            {
                return m_CustomerId;
            }
            set
            {
                m_CustomerId = value;
            }
        }

        public string Description
        {
            get
            {
                return m_Description;
            }
            set
            {
                m_Description = value;
            }
        }

        public int ExpectedProfit
        {
            get
            {
                return m_ExpectedProfit;
            }
            set
            {
                m_ExpectedProfit = value;
            }
        }

        public int DestinationsCount
        {
            get
            {
                return m_Destinations.Length;
            }
        }

        public bool IsCallback
        {
            get
            {
                return m_IsCallback;
            }
            set
            {
                m_IsCallback = value;
            }
        }

        public DateTime MaxExecutionTime
        {
            get
            {
                return m_MaxExecutionTime;
            }
            set
            {
                m_MaxExecutionTime = value;
            }
        }

        public string TargetHandler
        {
            get
            {
                return m_TargetHandler;
            }
            set
            {
                m_TargetHandler = value;
            }
        }

        public string ContactListId
        {
            get
            {
                return m_ContactListId;
            }
            set
            {
                m_ContactListId = value;
            }
        }

        public ContactDestination TargetDestination
        {
            get
            {
                return m_TargetDestination;
            }
            set
            {
                m_TargetDestination = value;
            }
        }

        public int ConsecutiveEndReasonCount
        {
            get
            {
                return m_ConsecutiveEndReasonCount;
            }
            set
            {
                m_ConsecutiveEndReasonCount = value;
            }
        }

        public DialDisconnectionReason LastEndReason
        {
            get
            {
                return m_LastEndReason;
            }
            set
            {
                m_LastEndReason = value;
            }
        }

        public int TotalDialed
        {
            get
            {
                return m_TotalDialed;
            }
            set
            {
                m_TotalDialed = value;
            }
        }

        public string ImportTag
        {
            get
            {
                return m_ImportTag;
            }
            set
            {
                m_ImportTag = value;
            }
        }

        public string AreaId
        {
            get
            {
                return m_AreaId;
            }
            set
            {
                m_AreaId = value;
            }
        }

        public string UUI
        {
            get
            {
                return m_UUI;
            }
            set
            {
                m_UUI = value;
            }
        }

        public string LocationId
        {
            get
            {
                return m_LocationId;
            }
            set
            {
                m_LocationId = value;
            }
        }

        public int ImportSequence
        {
            get
            {
                return m_ImportSequence;
            }
            set
            {
                m_ImportSequence = value;
            }
        }

        public int DialingModeOverride
        {
            get
            {
                return m_DialingModeOverride;
            }
            set
            {
                m_DialingModeOverride = value;
            }
        }

        public string Voicemail
        {
            get
            {
                return m_Voicemail;
            }
            set
            {
                m_Voicemail = value;
            }
        }

        public string VoicemailResource
        {
            get
            {
                return m_VoicemailResource;
            }
            set
            {
                m_VoicemailResource = value;
            }
        }

        public string LastOriginator
        {
            get
            {
                return m_LastOriginator;
            }
            set
            {
                m_LastOriginator = value;
            }
        }

        public int OriginatorStrategy
        {
            get
            {
                return m_OriginatorStrategy;
            }
            set
            {
                m_OriginatorStrategy = value;
            }
        }

        public int DestinationStrategy
        {
            get
            {
                return m_DestinationStrategy;
            }
            set
            {
                m_DestinationStrategy = value;
            }
        }

        public string LastDestination
        {
            get
            {
                return m_LastDestination;
            }
            set
            {
                m_LastDestination = value;
            }
        }

        public string Skills
        {
            get
            {
                return m_Skills;
            }
            set
            {
                m_Skills = value;
            }
        }

        public string DialHistory
        {
            get
            {
                return m_DialHistory;
            }
            set
            {
                m_DialHistory = value;
            }
        }

        public Nullable<DateTime> DialStartDate
        {
            get
            {
                return m_DialStartDate;
            }
            set
            {
                m_DialStartDate = value;
            }
        }

        public Nullable<DateTime> RestrictedDialStartDate
        {
            get
            {
                return m_RestrictedDialStartDate;
            }
            set
            {
                m_RestrictedDialStartDate = value;
            }
        }

        public ContactDestination GetDestination(int index)
        {
            return m_Destinations[index];
        }

        public void SetDestination(int index, ContactDestination destination)
        {
            m_Destinations[index] = destination;
        }

        /// <summary>
        /// Copies the array on every add, so each call costs linear time in the number of
        /// destinations.
        /// </summary>
        public void AddDestination(ContactDestination destination)
        {
            List<ContactDestination> l = new List<ContactDestination>(m_Destinations);
            l.Add(destination);
            m_Destinations = l.ToArray();
        }

        /// <summary>
        /// Counts only destinations of the given media that have a non-empty address.
        /// </summary>
        public int ValidDestinationsCount(MediaType media)
        {
            int count = 0;
            for (int i = 0; i < m_Destinations.Length; i++)
            {
                if (m_Destinations[i].Media == media)
                {
                    if (!string.IsNullOrEmpty(m_Destinations[i].Destination))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        public void AddOtherSetting(int meaning, object value)
        {
            m_MeaningfulFields.Add(new Tuple<FieldMeanings, object>((FieldMeanings)meaning, value));
        }

        public IList<Tuple<FieldMeanings, object>> MeaningfulFields
        {
            get
            {
                return m_MeaningfulFields;
            }
        }

        /// <summary>
        /// Rotates the list so the entry after the last-tried destination comes first and the
        /// last-tried one goes to the end. With A,B,C,D and "B" last tried, the new order is
        /// C,D,A,B. Only the first entry matching by string equality is used, so duplicate
        /// addresses rotate on their first occurrence.
        /// </summary>
        public void ReOrderDestinations(string lastTriedDestination)
        {
            int indexOfLastTried = -1;
            List<ContactDestination> newDestinationsTable;

            for (int i = 0; i < m_Destinations.Length; i++)
            {
                if (m_Destinations[i].Destination == lastTriedDestination)
                {
                    indexOfLastTried = i;
                    break;
                }
            }

            // An unknown destination leaves the order unchanged.
            if (indexOfLastTried < 0)
                return;

            // If the last-tried entry is already at the end, rotating would give the same order,
            // so it returns early.
            if (indexOfLastTried == m_Destinations.Length - 1)
                return;

            newDestinationsTable = new List<ContactDestination>();

            for (int i = indexOfLastTried + 1; i < m_Destinations.Length; i++)
            {
                newDestinationsTable.Add(m_Destinations[i]);
            }

            for (int i = 0; i < indexOfLastTried + 1; i++)
            {
                newDestinationsTable.Add(m_Destinations[i]);
            }

            m_Destinations = newDestinationsTable.ToArray();
        }

        /// <summary>
        /// Rotates the list so the matching destination comes first while the cyclic order is kept.
        /// With A,B,C,D and "C", the result is C,D,A,B. The order is not a plain move-to-front, so
        /// the entries after the match still follow it.
        /// </summary>
        public void MakeFirstDestination(string destination)
        {
            int indexOfFound = -1;
            List<ContactDestination> newDestinationsTable;

            for (int i = 0; i < m_Destinations.Length; i++)
            {
                if (m_Destinations[i].Destination == destination)
                {
                    indexOfFound = i;
                    break;
                }
            }

            if (indexOfFound < 0)
                return;

            // Already first, so the order stays as it is.
            if (indexOfFound == 0)
                return;

            newDestinationsTable = new List<ContactDestination>();

            for (int i = indexOfFound; i < m_Destinations.Length; i++)
            {
                newDestinationsTable.Add(m_Destinations[i]);
            }

            for (int i = 0; i < indexOfFound; i++)
            {
                newDestinationsTable.Add(m_Destinations[i]);
            }

            m_Destinations = newDestinationsTable.ToArray();
        }
    }

#if false // Out of the build (README): nothing calls it, and it needs the API model (045) and a context data accessor whose GetContextData takes other parameters (029).
    public static class ContactInformationExtension
    {
        /// <summary>
        /// Builds the API model from a contact. The campaign lookup and the context-data read each
        /// swallow failures, so the result can have no CampaignId or DataFields without any error
        /// being raised.
        /// </summary>
        public static DialerContactInfo ToApiModel(this ContactInformation ci, IContextDataAccessor contextDataAccessor, ZalriRex.Admin.AdminAccess adminAccess)
        {
            DialerContactInfo apiModelCi = new DialerContactInfo();

            apiModelCi.InternalId = ci.ContactId;
            apiModelCi.ContactListId = ci.ContactListId;
            apiModelCi.ActivityId = ci.ActivityId;

            // Stays null if the activity or campaign lookup throws, and it is then passed to
            // GetContextData as it is.
            ZalriRex.Admin.Campaign c = null;
            try
            {
                apiModelCi.CampaignId = adminAccess.GetActivity(apiModelCi.ActivityId).CampaignId;
                c = adminAccess.GetCampaign(apiModelCi.CampaignId);
            }
            catch { }
            apiModelCi.ConsecutiveEndReasonCount = ci.ConsecutiveEndReasonCount;
            apiModelCi.CustomerId = ci.CustomerId;
            apiModelCi.Description = ci.Description;
            // Zero or less means no override, so the API model keeps its default dialing mode.
            if (ci.DialingModeOverride > 0)
            {
                apiModelCi.DialingModeOverride = (DialingMode)ci.DialingModeOverride;
            }

            // Groups repeated meanings into one list per meaning, keeping insertion order. Two
            // entries with the same meaning, holding 5 and 7, become a single key mapped to [5,
            // 7].
            Dictionary<FieldMeaning, IEnumerable<object>> dic = new Dictionary<FieldMeaning, IEnumerable<object>>();
            List<object> l = null;
            foreach (Tuple<FieldMeanings, object> x in ci.MeaningfulFields)
            {
                // This relies on FieldMeanings and FieldMeaning sharing the same underlying
                // numeric values.
                FieldMeaning m = (FieldMeaning)x.Item1;
                if (!dic.ContainsKey(m))
                {
                    l = new List<object>();
                    dic.Add(m, l);
                }
                else
                {
                    // Safe to cast because every list stored in this dictionary is created just
                    // above as a List<object>.
                    l = dic[m] as List<object>;
                }
                l.Add(x.Item2);
            }
            apiModelCi.DataProperties = dic;
            apiModelCi.ExpectedProfit = ci.ExpectedProfit;
            apiModelCi.ImportSequence = ci.ImportSequence;
            apiModelCi.ImportTag = ci.ImportTag;
            apiModelCi.AreaId = ci.AreaId;
            apiModelCi.IsCallback = ci.IsCallback;
            apiModelCi.LastEndReason = ci.LastEndReason;
            apiModelCi.MaxExecutionTime = ci.MaxExecutionTime;
            apiModelCi.TargetHandler = ci.TargetHandler;
            apiModelCi.TotalDialed = ci.TotalDialed;
            apiModelCi.UUI = ci.UUI;
            apiModelCi.Voicemail = ci.Voicemail;
            apiModelCi.VoicemailResource = ci.VoicemailResource;
            apiModelCi.Originator = ci.Originator;
            apiModelCi.CarrierId = ci.CarrierId;
            apiModelCi.LocationId = ci.LocationId;
            apiModelCi.LastOriginator = ci.LastOriginator;
            apiModelCi.OriginatorStrategy = ci.OriginatorStrategy;
            apiModelCi.DestinationStrategy = ci.DestinationStrategy;
            apiModelCi.LastDestination = ci.LastDestination;
            // The target destination, when present, is always written first. UpdateFromApiModel
            // depends on that order and reads index 0 back as the target.
            apiModelCi.Destinations = new List<Belnolia.Api.Models.ContactDestination>();

            var td = ci.TargetDestination;
            if (td != null)
            {
                // Media, type and role are mapped by enum name, ignoring case, so a name missing
                // from the API enum throws here and is not caught. Type and role are OR-ed into
                // one flags value.
                apiModelCi.Destinations.Add(new Belnolia.Api.Models.ContactDestination() { Media = (MediaType)Enum.Parse(typeof(MediaType), td.Media.ToString(), ignoreCase: true), AddressType = ((ContactAddressType)Enum.Parse(typeof(ContactAddressType), td.Type.ToString(), true) | (ContactAddressType)Enum.Parse(typeof(ContactAddressType), td.Role.ToString(), true)), Address = td.Destination, Cost = td.Cost });
            }
            for (int i = 0; i < ci.DestinationsCount; i++)
            {
                var d = ci.GetDestination(i);
                apiModelCi.Destinations.Add(new Belnolia.Api.Models.ContactDestination() { Media = (MediaType)Enum.Parse(typeof(MediaType), d.Media.ToString(), ignoreCase: true), AddressType = ((ContactAddressType)Enum.Parse(typeof(ContactAddressType), d.Type.ToString(), true) | (ContactAddressType)Enum.Parse(typeof(ContactAddressType), d.Role.ToString(), true)), Address = d.Destination, Cost = d.Cost });
            }

            // Campaign data fields are read only when an accessor is given. A missing campaigndata
            // node or a repeated child name throws inside the try, so the fields added before the
            // failure are kept.
            if (contextDataAccessor != null)
            {
                try
                {
                    if (apiModelCi.DataFields == null)
                        apiModelCi.DataFields = new Dictionary<string, object>();
                    var contextData = contextDataAccessor.GetContextData(c, campaignDefinition: null, recordId: apiModelCi.InternalId, version: 0);
                    var campaigndata = contextData.SelectSingleNode("//contextdata/campaigndata");
                    foreach(System.Xml.XmlNode val in campaigndata.ChildNodes)
                    {
                        apiModelCi.DataFields.Add(val.Name, val.InnerText);
                    }
                }
                catch { }
            }
            return apiModelCi;
        }

        /// <summary>
        /// Copies editable fields back from the API model. Identity, counters and import data are
        /// not taken from it, and a null model is ignored.
        /// </summary>
        public static void UpdateFromApiModel(this ContactInformation ci, DialerContactInfo CInfo)
        {
            if (CInfo == null)
            {
                return;
            }

            ci.CustomerId = CInfo.CustomerId;
            ci.Description = CInfo.Description;
            // None means no override was sent, so the current value is kept and is never reset.
            if (CInfo.DialingModeOverride != DialingMode.None)
            {
                ci.DialingModeOverride = (int)CInfo.DialingModeOverride;
            }

            ci.ExpectedProfit = CInfo.ExpectedProfit;
            ci.MaxExecutionTime = CInfo.MaxExecutionTime;
            ci.TargetHandler = CInfo.TargetHandler;
            ci.UUI = CInfo.UUI;
            ci.Originator = CInfo.Originator;
            ci.CarrierId = CInfo.CarrierId;
            ci.LocationId = CInfo.LocationId;
            ci.LastOriginator = CInfo.LastOriginator;
            ci.OriginatorStrategy = CInfo.OriginatorStrategy;
            ci.DestinationStrategy = CInfo.DestinationStrategy;
            ci.LastDestination = CInfo.LastDestination;
            // When a target destination exists, index 0 of the API list is treated as that target
            // and the stored list starts from index 1, mirroring ToApiModel. An empty Destinations
            // list throws here.
            int nextI = 0;
            if (ci.TargetDestination != null)
            {
                ci.TargetDestination.Cost = CInfo.Destinations[0].Cost;
                ci.TargetDestination.Destination = CInfo.Destinations[0].Address;
                ci.TargetDestination.Media = CInfo.Destinations[0].Media;

                // Direct takes precedence when both reach flags are set. Home takes precedence
                // over Work in the same way.
                if ((CInfo.Destinations[0].AddressType & ContactAddressType.ReachDirect) != ContactAddressType.None)
                {
                    ci.TargetDestination.Role = ContactDestinationRole.Direct;
                }
                else if ((CInfo.Destinations[0].AddressType & ContactAddressType.ReachIndirect) != ContactAddressType.None)
                {
                    ci.TargetDestination.Role = ContactDestinationRole.Indirect;
                }
                else
                {
                    ci.TargetDestination.Role = ContactDestinationRole.Undefined;
                }

                if ((CInfo.Destinations[0].AddressType & ContactAddressType.HomeAddress) != ContactAddressType.None)
                {
                    ci.TargetDestination.Type = ContactDestinationType.Home;
                }
                else if ((CInfo.Destinations[0].AddressType & ContactAddressType.WorkAddress) != ContactAddressType.None)
                {
                    ci.TargetDestination.Type = ContactDestinationType.Work;
                }
                else
                {
                    ci.TargetDestination.Type = ContactDestinationType.Undefined;
                }
                nextI = 1;
            }
            // The existing destinations are replaced as a whole, not merged, so the stored order
            // follows the API list.
            ci.ClearDestinations();
            for (int i = nextI; i < CInfo.Destinations.Count; i++)
            {
                ContactDestinationRole role = ContactDestinationRole.Undefined;
                ContactDestinationType type = ContactDestinationType.Undefined;
                if ((CInfo.Destinations[i].AddressType & ContactAddressType.ReachDirect) != ContactAddressType.None)
                {
                    role = ContactDestinationRole.Direct;
                }
                else if ((CInfo.Destinations[i].AddressType & ContactAddressType.ReachIndirect) != ContactAddressType.None)
                {
                    role = ContactDestinationRole.Indirect;
                }

                if ((CInfo.Destinations[i].AddressType & ContactAddressType.HomeAddress) != ContactAddressType.None)
                {
                    type = ContactDestinationType.Home;
                }
                else if ((CInfo.Destinations[i].AddressType & ContactAddressType.WorkAddress) != ContactAddressType.None)
                {
                    type = ContactDestinationType.Work;
                }

                ci.AddDestination(new ContactDestination() { Media = CInfo.Destinations[i].Media, Cost = CInfo.Destinations[i].Cost, Role = role, Type = type, Destination = CInfo.Destinations[i].Address });
            }
        }
    }
#endif

    public class SystemDataInformation
    {
        #region Declarations
        private int m_CampaignTotal;
        private int m_CampaignToCall;
        private int m_CampaignFresh;
        private int m_CampaignCallbacks;
        private int m_ActTotal;
        private int m_ActToCall;
        private int m_ActFresh;
        private int m_ActCallbacks;
        private int m_AvgQuotaProgress;
        private string m_ActivityId;
        private string m_CampaignId;
        #endregion

        public int CampaignTotal
        {
            get { return m_CampaignTotal; }
            set
            {
                m_CampaignTotal = value;
            }
        }

        public int CampaignToCall
        {
            get { return m_CampaignToCall; }
            set
            {
                m_CampaignToCall = value;
            }
        }

        public int CampaignFresh
        {
            get { return m_CampaignFresh; }
            set
            {
                m_CampaignFresh = value;
            }
        }

        public int ActTotal
        {
            get { return m_ActTotal; }
            set
            {
                m_ActTotal = value;
            }
        }

        public int ActToCall
        {
            get { return m_ActToCall; }
            set
            {
                m_ActToCall = value;
            }
        }

        public int ActFresh
        {
            get { return m_ActFresh; }
            set
            {
                m_ActFresh = value;
            }
        }

        public string ActivityId
        {
            get { return m_ActivityId; }
            set
            {
                m_ActivityId = value;
            }
        }

        public string CampaignId
        {
            get { return m_CampaignId; }
            set
            {
                m_CampaignId = value;
            }
        }

        public int CampaignCalbacks
        {
            get { return m_CampaignCallbacks; }
            set
            {
                m_CampaignCallbacks = value;
            }
        }

        public int ActCallbacks
        {
            get { return m_ActCallbacks; }
            set
            {
                m_ActCallbacks = value;
            }
        }

        public int AvgQuotaProgress
        {
            get { return m_AvgQuotaProgress; }
            set
            {
                m_AvgQuotaProgress = value;
            }
        }

        public SystemDataInformation()
        {
            m_CampaignToCall = 0;
            m_CampaignTotal = 0;
            m_CampaignFresh = 0;
            m_ActFresh = 0;
            m_ActToCall = 0;
            m_ActTotal = 0;
            m_ActCallbacks = 0;
            m_CampaignCallbacks = 0;
            m_AvgQuotaProgress = 0;
            m_CampaignId = string.Empty;
            m_ActivityId = string.Empty;
        }

        /// <summary>
        /// Copies only the counters. ActivityId and CampaignId keep their current values.
        /// </summary>
        public void Update(SystemDataInformation sdi)
        {
            m_CampaignToCall = sdi.m_CampaignToCall;
            m_CampaignTotal = sdi.m_CampaignTotal;
            m_CampaignFresh = sdi.m_CampaignFresh;
            m_ActFresh = sdi.m_ActFresh;
            m_ActToCall = sdi.m_ActToCall;
            m_ActTotal = sdi.m_ActTotal;
            m_ActCallbacks = sdi.m_ActCallbacks;
            m_CampaignCallbacks = sdi.m_CampaignCallbacks;
            m_AvgQuotaProgress = sdi.m_AvgQuotaProgress;
        }
    }
}
