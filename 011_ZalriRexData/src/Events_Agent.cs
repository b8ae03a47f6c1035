using System;
using System.Linq;

namespace ZalriRex.Data
{
    /// <summary>
    /// Base for events about one agent. AgentId is encoded.
    /// </summary>
    [Serializable]
    public abstract class AgentEvents : Events
    {
        string m_AgentId;

         protected AgentEvents()
        { }

        /// <summary>
        /// Gets or sets identificator of the Agent
        /// </summary>
        /// <value>Agent´s ID</value>
        public string AgentId
        {
            get { return m_AgentId; }
            set { m_AgentId = value; }
        }
    }
    /// <summary>
    /// Media is sent as the integer of MediaType, not its name.
    /// </summary>
    [Serializable]
    public class AgentReady : AgentEvents
    {
        MediaType m_Media;
        string m_TeamId;

        /// <summary>
        /// Gets or sets media over which unreadiness was reported to CRCC
        /// </summary>
        /// <value>Media ID</value>
        public MediaType Media
        {
            get { return m_Media; }
            set { m_Media = value; }
        }

        public string TeamId
        {
            get { return m_TeamId; }
            set { m_TeamId = value; }
        }
    }

    /// <summary>
    /// Same encoding as AgentReady but without a team.
    /// </summary>
    [Serializable]
    public class AgentNotReady : AgentEvents
    {
        MediaType m_Media;
        /// <summary>
        /// Gets or sets media over which unreadiness was reported to CRCC
        /// </summary>
        /// <value>Media ID</value>
        public MediaType Media
        {
            get { return m_Media; }
            set { m_Media = value; }
        }
    }

    /// <summary>
    /// The reason id is sent as given; a null id gives an empty value.
    /// </summary>
    [Serializable]
    public class AgentSetPauseCodeId : AgentEvents
    {
        string m_PauseReasonId;
        /// <summary>
        /// Gets or sets identifier of the pause reason as set by the agent
        /// </summary>
        public string PauseReasonId
        {
            get { return m_PauseReasonId; }
            set { m_PauseReasonId = value; }
        }
    }

    /// <summary>
    /// ReasonId and PauseReasonId are different properties, so they need separate EventClassData
    /// members.
    /// </summary>
    [Serializable]
    public class AgentSetWaitingCodeId : AgentEvents
    {
        string m_ReasonId;
        /// <summary>
        /// Gets or sets identifier of the pause reason as set by the agent
        /// </summary>
        public string ReasonId
        {
            get { return m_ReasonId; }
            set { m_ReasonId = value; }
        }
    }

    /// <summary>
    /// UserRoles is sent as one integer, so a combination of roles arrives as the combined value.
    /// </summary>
    [Serializable]
    public class AgentLogin : AgentEvents
    {
        UserRoles m_UserRoles;
        string m_Extension;
        string m_IpAddress;

        /// <summary>
        /// Gets or sets User roles int he form of bits as int
        /// </summary>
        /// <value>Integer with appropriated values</value>
        public UserRoles UserRoles
        {
            get { return m_UserRoles; }
            set { m_UserRoles = value; }
        }

        /// <summary>
        /// Gets or sets extension for reporting offs, from agent IP
        /// </summary>
        public string Extension
        {
            get { return m_Extension; }
            set { m_Extension = value; }
        }


        /// <summary>
        /// Gets or sets IP address, from which login was performed
        /// </summary>
        /// <value>IP address</value>
        public string IpAddress
        {
            get { return m_IpAddress; }
            set { m_IpAddress = value; }
        }
    }
    /// <summary>
    /// The ContactId here shares its wire key with the ContactId of contact events.
    /// </summary>
    [Serializable]
    public class AgentActiveContact : AgentEvents
    {
        string m_ContactId;

        /// <summary>
        /// Gets or sets idendifier of the call the agent has chosen to handle from a group of 
        /// calls offered to him
        /// </summary>
        public string ContactId
        {
            get { return m_ContactId; }
            set { m_ContactId = value; }
        }
    }
    /// <summary>
    /// Has no properties of its own, so its encoding carries only AgentId.
    /// </summary>
    [Serializable]
    public class AgentLogout : AgentEvents
    {
    }
    /// <summary>
    /// Pairs the agent with the contact being dialed and the team.
    /// </summary>
    [Serializable]
    public class AgentDialing : AgentEvents
    {
        string m_ContactId;
        string m_TeamId;

        public string ContactId
        {
            get { return m_ContactId; }
            set { m_ContactId = value; }
        }

        public string TeamId
        {
            get { return m_TeamId; }
            set { m_TeamId = value; }
        }
    }
    /// <summary>
    /// ContactId identifies the contact that could not reach the agent.
    /// </summary>
    [Serializable]
    public class AgentUnreachable : AgentEvents
    {
        string m_ContactId;
        /// <summary>
        /// Gets or sets idendifier of the call the agent has chosen to handle from a group of 
        /// calls offered to him
        /// </summary>
        public string ContactId
        {
            get { return m_ContactId; }
            set { m_ContactId = value; }
        }
    }
    /// <summary>
    /// TeamId is the only addition; a null team gives an empty value.
    /// </summary>
    [Serializable]
    public class AgentTeamChange : AgentEvents
    {
        string m_TeamId;
        public string TeamId
        {
            get { return m_TeamId; }
            set { m_TeamId = value; }
        }
    }
    /// <summary>
    /// Carries only the contact concerned.
    /// </summary>
    [Serializable]
    public class MonitorWarning : AgentEvents
    {
        string m_ContactId;
        public string ContactId
        {
            get { return m_ContactId; }
            set { m_ContactId = value; }
        }
    }

    /// <summary>
    /// AgentId comes from the base and SpiedAgentId is the agent being observed; both are encoded.
    /// </summary>
    [Serializable]
    public class MonitorStart : AgentEvents
    {
        string m_ContactId;
        string m_SpiedAgentId;

        public string ContactId
        {
            get { return m_ContactId; }
            set { m_ContactId = value; }
        }

        public string SpiedAgentId
        {
            get { return m_SpiedAgentId; }
            set { m_SpiedAgentId = value; }
        }
    }

    /// <summary>
    /// Has no properties of its own, so its encoding carries only AgentId.
    /// </summary>
    [Serializable]
    public class MonitorEnd : AgentEvents
    {
    }
    /// <summary>
    /// SpiedAgentId names the agent being listened to.
    /// </summary>
    [Serializable]
    public class VoiceListeningStart : AgentEvents
    {
        string m_SpiedAgentId;

        public string SpiedAgentId
        {
            get { return m_SpiedAgentId; }
            set { m_SpiedAgentId = value; }
        }
    }

    [Serializable]
    public class VoiceListeningStop : AgentEvents
    {
    }

    /// <summary>
    /// SpiedAgentId names the agent whose screen is viewed.
    /// </summary>
    [Serializable]
    public class ViewScreenStart : AgentEvents
    {
        string m_SpiedAgentId;

        public string SpiedAgentId
        {
            get { return m_SpiedAgentId; }
            set { m_SpiedAgentId = value; }
        }
    }

    [Serializable]
    public class ViewScreenStop : AgentEvents
    {
    }

    /// <summary>
    /// RequestorSup is sent as given, next to the base AgentId.
    /// </summary>
    [Serializable]
    public class AddRecordingRequest : AgentEvents
    {
        string m_RequestorSup;

        public string RequestorSup
        {
            get { return m_RequestorSup; }
            set { m_RequestorSup = value; }
        }
    }

    /// <summary>
    /// Same shape as AddRecordingRequest and uses the same key for RequestorSup.
    /// </summary>
    [Serializable]
    public class RemoveRecordingRequest : AgentEvents
    {
        string m_RequestorSup;

        public string RequestorSup
        {
            get { return m_RequestorSup; }
            set { m_RequestorSup = value; }
        }
    }
}
