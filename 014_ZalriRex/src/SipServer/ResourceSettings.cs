/*
 * Turns an admin phone record or resource record into one set of SIP endpoint settings. Each
 * constructor reads one record type. Both try to normalize the address through SipURI and fall
 * back to the raw text. Only the resource path fills carriers, channel limits and a list of role
 * entries. Roles are held as nested ResourceRoleCfg objects, each pairing a role with a trimmed
 * URI pattern, an anchored regex built from it, and the resource's cost. After construction the
 * object is read through properties; on the outer object only UriValue, DynamicCost and the three
 * channel limits can be changed later.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ZalriRex.ApplicationServer;
using ZalriRex.Admin;

namespace ZalriRex.SipServer
{

    public class ResourceSettings
    {
        private string m_Key = null;
        private long m_UriValue = 0;
        private string m_Uri = null;
        private bool m_Register = false;
        private string m_UserAgent = null;
        private bool m_KeepConnectionOpened = false;
        private string m_AssociationId = null;
        private string m_Location = null;
        private bool m_AdminExternal = false;
        private bool m_AdminAutoAnswer = false;
        private int m_AdminAutoAnswerDelay = 0;
        private bool m_AdminIntegratedSoftphone = false;
        private int m_DynamicCost = 0;
        /// <summary>
        /// Starts empty, so an object built from a phone never reports handling any carrier; the
        /// resource constructor replaces it with a new list of the record's carrier ids.
        /// </summary>
        private List<string> m_Carriers = new List<string>();
        /// <summary>
        /// Phones always stay enabled, while resources copy their own Enabled flag.
        /// </summary>
        private bool m_Enabled = true;

        public string Key
        {
            get { return m_Key; }
        }
        public string Uri
        {
            get { return m_Uri; }
        }
        public long UriValue
        {
            get { return m_UriValue; }
            set { m_UriValue = value; }
        }
        public bool Register
        {
            get { return m_Register; }
        }
        public string UserAgent
        {
            get { return m_UserAgent; }
        }
        public bool KeepConnectionOpened
        {
            get { return m_KeepConnectionOpened; }
        }
        public string Location
        {
            get { return m_Location; }
        }
        public bool AdminExternal
        {
            get { return m_AdminExternal; }
        }
        public bool AdminAutoAnswer
        {
            get { return m_AdminAutoAnswer; }
        }
        public int AdminAutoAnswerDelay
        {
            get { return m_AdminAutoAnswerDelay; }
        }
        public bool AdminIntegratedSoftphone
        {
            get { return m_AdminIntegratedSoftphone; }
        }

        public string AssociationId
        {
            get { return m_AssociationId; }
        }


        public string ChannelId
        {
            get { return m_ChannelId; }
        }
        public bool Enabled
        {
            get { return m_Enabled; }
        }
        public int DynamicCost
        {
            get { return m_DynamicCost; }
            set { m_DynamicCost = value; }
        }
        public int MaxChannels
        {
            get { return m_MaxChannels; }
            set { m_MaxChannels = value; }
        }
        public int MaxOutChannels
        {
            get { return m_MaxOutChannels; }
            set { m_MaxOutChannels = value; }
        }
        public int MaxInChannels
        {
            get { return m_MaxInChannels; }
            set { m_MaxInChannels = value; }
        }
        /// <summary>
        /// A null carrier is looked up as a fixed placeholder entry, so a resource handles a call
        /// with no carrier only if its admin record lists that exact id. Matching uses
        /// List.Contains with ordinary string equality, so it is exact and case-sensitive.
        /// </summary>
        public bool HandlesCarrier(string carrier)
        {
            if (carrier == null) { return m_Carriers.Contains("defaultcarrier++++++++++++++++++"); }
            return m_Carriers.Contains(carrier);
        }
        /// <summary>
        /// Start at -1; the phone constructor keeps that value and the resource constructor
        /// overwrites all three with the record's line limits.
        /// </summary>
        private int m_MaxChannels = -1;
        private int m_MaxOutChannels = -1;
        private int m_MaxInChannels = -1;

        private string m_ChannelId = null;
        private List<ResourceRoleCfg> m_Roles = new List<ResourceRoleCfg>();
        /// <summary>
        /// Returns a new array on each call, so callers cannot add or remove roles on this object
        /// through it.
        /// </summary>
        public ResourceRoleCfg[] Roles
        {
            get { return m_Roles.ToArray(); }
        }
        /// <summary>
        /// Linear search that returns the first entry for the role, or null when none exists; the
        /// resource constructor adds each role at most once, so there is never more than one match.
        /// </summary>
        public ResourceRoleCfg GetResourceRole(ZalriRex.ApplicationServer.ResourceRole role)
        {
            for (int k = 0; k < m_Roles.Count; k++)
            {
                if (m_Roles[k].Role == role)
                {
                    return m_Roles[k];
                }
            }
            return null;
        }
        public ResourceSettings(ZalriRex.Admin.Phone phone)
        {
            m_Key = phone.Id;

            // SipURI construction may throw on a malformed address. The exception is swallowed and
            // handled like an invalid URI, so m_Uri falls back to the raw address instead of
            // failing the whole object.
            ZalriRex.ApplicationServer.SipURI uri = null;
            try { uri = new ZalriRex.ApplicationServer.SipURI(phone.Address); }
            catch { }
            if (uri != null && uri.IsValid)
            {
                m_Uri = uri.CanonicalForm;
            }
            else
            {
                m_Uri = phone.Address;
            }

            m_KeepConnectionOpened = phone.KeepConnected;
            m_AdminExternal = phone.ExternalLine;
            m_AdminAutoAnswer = phone.AutoAnswer;
            m_AdminAutoAnswerDelay = phone.AutoAnswerDelay;
            m_AdminIntegratedSoftphone = phone.IntegratedSoftphone;
            m_Register = phone.Register;
            m_UserAgent = phone.UserAgent;
            m_Location = phone.ComputedLocationId;
            // Phones never carry channel limits or roles, so these are set to the same values as
            // the field defaults and the role list is emptied.
            m_MaxChannels = -1;
            m_MaxOutChannels = -1;
            m_MaxInChannels = -1;
            m_AssociationId = phone.AgentAssociation;
            m_Enabled = true;
            m_Roles.Clear();
        }
        public ResourceSettings(ZalriRex.Admin.Resource resource)
        {
            m_Key = resource.Id;
            ZalriRex.ApplicationServer.SipURI uri = null;
            try
            {
                // A base URI without a sip: or sips: scheme, checked case-insensitively, gets sip:
                // prepended before parsing, so host.local:5060 is parsed as sip:host.local:5060
                // and SIPS:x is left alone; a null or empty value is passed through unchanged.
                uri = new ZalriRex.ApplicationServer.SipURI(
                string.IsNullOrEmpty(resource.BaseUri)
                || resource.BaseUri.StartsWith("sip:", StringComparison.InvariantCultureIgnoreCase)
                || resource.BaseUri.StartsWith("sips:", StringComparison.InvariantCultureIgnoreCase)
                ? resource.BaseUri
                : "sip:" + resource.BaseUri);
            }
            catch { }
            if (uri != null && uri.IsValid)
            {
                m_Uri = uri.CanonicalForm;
            }
            else
            {
                // The fallback stores the original text without the prepended scheme.
                m_Uri = resource.BaseUri;
            }
            List<string> carriers = new List<string>();
            foreach (ZalriRex.Admin.ResourceCarrier carrier in resource.Carriers)
            {
                carriers.Add(carrier.CarrierId);
            }
            m_Carriers = carriers;
            // Admin phone options do not exist on a resource record, so they are forced off and
            // the auto-answer delay is zero.
            m_KeepConnectionOpened = false;
            m_AdminExternal = false;
            m_AdminAutoAnswer = false;
            m_AdminAutoAnswerDelay = 0;
            m_AdminIntegratedSoftphone = false;
            m_Register = false;
            m_UserAgent = resource.UserAgent;
            m_Location = resource.LocationId;
            m_MaxChannels = resource.MaxLines;
            m_MaxOutChannels = resource.MaxOutLines;
            m_MaxInChannels = resource.MaxInLines;
            // Resources get an empty association id, whereas phones copy AgentAssociation, which
            // may be null.
            m_AssociationId = string.Empty;

            m_Enabled = resource.Enabled;

            // Adds one role entry for each non-empty role field, in the fixed order below. Every
            // entry shares the resource's Cost, converted to int with an explicit cast, so roles
            // of one resource never differ in cost.
            m_Roles.Clear();
            ResourceRoleCfg role = null;
            if (!string.IsNullOrEmpty(resource.AnsweringMachineDetector))
            {
                role = new ResourceRoleCfg(ZalriRex.ApplicationServer.ResourceRole.AnsweringMachineDetector, resource.AnsweringMachineDetector, (int)resource.Cost);
                m_Roles.Add(role);
            }
            if (!string.IsNullOrEmpty(resource.ConferenceBridge))
            {
                role = new ResourceRoleCfg(ZalriRex.ApplicationServer.ResourceRole.ConferenceBridge, resource.ConferenceBridge, (int)resource.Cost);
                m_Roles.Add(role);
            }
            if (!string.IsNullOrEmpty(resource.HoldMusicPlayer))
            {
                role = new ResourceRoleCfg(ZalriRex.ApplicationServer.ResourceRole.HoldMusicPlayer, resource.HoldMusicPlayer, (int)resource.Cost);
                m_Roles.Add(role);
            }
            if (!string.IsNullOrEmpty(resource.IvrPlayer))
            {
                role = new ResourceRoleCfg(ZalriRex.ApplicationServer.ResourceRole.IvrPlayer, resource.IvrPlayer, (int)resource.Cost);
                m_Roles.Add(role);
            }
            if (!string.IsNullOrEmpty(resource.Monitoring))
            {
                role = new ResourceRoleCfg(ZalriRex.ApplicationServer.ResourceRole.Monitoring, resource.Monitoring, (int)resource.Cost);
                m_Roles.Add(role);
            }
            if (!string.IsNullOrEmpty(resource.OutboundGateway))
            {
                role = new ResourceRoleCfg(ZalriRex.ApplicationServer.ResourceRole.OutboundGateway, resource.OutboundGateway, (int)resource.Cost);
                m_Roles.Add(role);
            }
            if (!string.IsNullOrEmpty(resource.QueueLoopPlayer))
            {
                role = new ResourceRoleCfg(ZalriRex.ApplicationServer.ResourceRole.QueueLoopPlayer, resource.QueueLoopPlayer, (int)resource.Cost);
                m_Roles.Add(role);
            }
            if (!string.IsNullOrEmpty(resource.Recording))
            {
                role = new ResourceRoleCfg(ZalriRex.ApplicationServer.ResourceRole.Recording, resource.Recording, (int)resource.Cost);
                m_Roles.Add(role);
            }
            if (!string.IsNullOrEmpty(resource.RecordingPlayer))
            {
                role = new ResourceRoleCfg(ZalriRex.ApplicationServer.ResourceRole.RecordingPlayer, resource.RecordingPlayer, (int)resource.Cost);
                m_Roles.Add(role);
            }
            if (!string.IsNullOrEmpty(resource.Ringer))
            {
                role = new ResourceRoleCfg(ZalriRex.ApplicationServer.ResourceRole.Ringer, resource.Ringer, (int)resource.Cost);
                m_Roles.Add(role);
            }
            if (!string.IsNullOrEmpty(resource.Announcer))
            {
                role = new ResourceRoleCfg(ZalriRex.ApplicationServer.ResourceRole.Announcer, resource.Announcer, (int)resource.Cost);
                m_Roles.Add(role);
            }
        }



        public class ResourceRoleCfg
        {
            private long m_UriValue = 0;
            private string m_Uri = null;
            private int m_Cost = 0;
            private ZalriRex.ApplicationServer.ResourceRole m_Role;
            private Regex m_UriRegex;
            public ResourceRoleCfg(ZalriRex.ApplicationServer.ResourceRole role, string uri, int cost)
            {
                m_Role = role;
                // Trims surrounding whitespace so the anchored pattern starts at the first real
                // character of the URI.
                if (uri != null) { m_Uri = uri.Trim(); }
                else { m_Uri = uri; }
                m_Cost = cost;
                // Dots are escaped, @ is removed and a {0} placeholder becomes .*, giving a prefix
                // match. For example, sip:ivr{0}@host.local becomes sip:ivr{0}@host\.local, then
                // sip:ivr{0}host\.local, then the regex ^sip:ivr.*host\.local. Because
                // string.Format processes the whole text, literal braces in the URI are treated as
                // format syntax.
                m_UriRegex = new Regex("^" + string.Format(m_Uri.Replace(".", "\\.").Replace("@", string.Empty), ".*"));
            }
            public Regex UriRegex
            {
                get { return m_UriRegex; }
            }
            public string Uri
            {
                get { return m_Uri; }
            }
            public int Cost
            {
                get { return m_Cost; }
            }
            public ZalriRex.ApplicationServer.ResourceRole Role
            {
                get { return m_Role; }
            }
            public long UriValue
            {
                get { return m_UriValue; }
                set { m_UriValue = value; }
            }
        }
    }
}
