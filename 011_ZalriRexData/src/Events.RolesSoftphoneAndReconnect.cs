using System;

namespace ZalriRex.Data
{
    /// <summary>
    /// The agent's client roles, as the integer of the roles value.
    /// </summary>
    [Serializable]
    public class AgentClientRoles : AgentEvents
    {
        int m_ClientRoles;

        public int ClientRoles
        {
            get { return m_ClientRoles; }
            set { m_ClientRoles = value; }
        }
    }

    /// <summary>
    /// Network quality of an agent's softphone session, for one contact. Intermediate reports
    /// are sent while the session goes on.
    /// </summary>
    [Serializable]
    public class AgentSoftphoneNetworkInfo : AgentEvents
    {
        string m_ContactId;
        string m_SoftphoneSessionId;
        int m_SoftphoneQualityLevel;
        int m_SoftphoneAvgInputBitRate;
        int m_SoftphoneAvgOutputBitRate;
        int m_SoftphoneAvgJitter;
        int m_SoftphoneMaxJitter;
        int m_SoftphoneAvgLoss;
        int m_SoftphoneMaxLoss;
        bool m_SoftphoneIntermediate;

        public string ContactId
        {
            get { return m_ContactId; }
            set { m_ContactId = value; }
        }

        public string SoftphoneSessionId
        {
            get { return m_SoftphoneSessionId; }
            set { m_SoftphoneSessionId = value; }
        }

        public int SoftphoneQualityLevel
        {
            get { return m_SoftphoneQualityLevel; }
            set { m_SoftphoneQualityLevel = value; }
        }

        public int SoftphoneAvgInputBitRate
        {
            get { return m_SoftphoneAvgInputBitRate; }
            set { m_SoftphoneAvgInputBitRate = value; }
        }

        public int SoftphoneAvgOutputBitRate
        {
            get { return m_SoftphoneAvgOutputBitRate; }
            set { m_SoftphoneAvgOutputBitRate = value; }
        }

        public int SoftphoneAvgJitter
        {
            get { return m_SoftphoneAvgJitter; }
            set { m_SoftphoneAvgJitter = value; }
        }

        public int SoftphoneMaxJitter
        {
            get { return m_SoftphoneMaxJitter; }
            set { m_SoftphoneMaxJitter = value; }
        }

        public int SoftphoneAvgLoss
        {
            get { return m_SoftphoneAvgLoss; }
            set { m_SoftphoneAvgLoss = value; }
        }

        public int SoftphoneMaxLoss
        {
            get { return m_SoftphoneMaxLoss; }
            set { m_SoftphoneMaxLoss = value; }
        }

        public bool SoftphoneIntermediate
        {
            get { return m_SoftphoneIntermediate; }
            set { m_SoftphoneIntermediate = value; }
        }
    }

    /// <summary>
    /// Screen recording reference set for a contact.
    /// </summary>
    [Serializable]
    public class SetScreenRecording : ContactEvents
    {
        string m_ScreenRecording;

        public string ScreenRecording
        {
            get { return m_ScreenRecording; }
            set { m_ScreenRecording = value; }
        }
    }

    /// <summary>
    /// End of the dialing of an outbound contact, with the contact it relates to.
    /// </summary>
    [Serializable]
    public class DialingFinished : ContactEvents
    {
        string m_RelatedContactId;

        public string RelatedContactId
        {
            get { return m_RelatedContactId; }
            set { m_RelatedContactId = value; }
        }
    }

    /// <summary>
    /// A contact reconnected to a destination.
    /// </summary>
    [Serializable]
    public class Reconnect : ContactEvents
    {
        string m_Destination;
        string m_Originator;

        public string Destination
        {
            get { return m_Destination; }
            set { m_Destination = value; }
        }

        public string Originator
        {
            get { return m_Originator; }
            set { m_Originator = value; }
        }
    }
}
