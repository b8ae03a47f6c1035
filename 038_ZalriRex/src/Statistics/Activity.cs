/*
 * Holds the descriptive fields of a supervised activity (id, description, group key, campaign,
 * media type, plugin, SupGroup) as an abstract base for concrete activity types. The setters of
 * Id, Description, GroupKey, CampaignId, CampaignName and SupGroup raise the inherited Update flag
 * when the new value differs from the stored one. The properties marked
 * DispatcherSerializableField are the ones the base class turns into published name and value
 * arrays.
 */
using System;

using ZalriRex.Supervision;
using ZalriRex.Data;

namespace ZalriRex.Statistics
{
	[Serializable]
	public abstract class Activity : SupervisionBaseClass
	{
		#region Private Fields

		string m_Id;

		string m_Description;

		string m_GroupKey;

		string m_CampaignId;

		string m_CampaignName;

		MediaType m_MediaType;

		string m_PluginId;
        /// <summary>
        /// Unlike the other string fields it starts empty, not null, so assigning an empty string
        /// to a fresh object does not count as a change.
        /// </summary>
        string m_SupGroup = "";
		#endregion Private fields

		#region Constructor

        protected Activity()
		{
		}
		#endregion Constructor

		#region Public Properties

		[DispatcherSerializableField]
		public string Id
		{
			get
			{
				return m_Id;
			}
			set
			{
				if (m_Id != value)
					Update = true;
				m_Id = value;
			}
		}

		[DispatcherSerializableField(UrlEncoding = true)]
		public string Description
		{
			get
			{
				return m_Description;
			}
			set
			{
				if (m_Description != value)
					Update = true;
				m_Description = value;
			}
		}

		[DispatcherSerializableField]
		public string GroupKey
		{
			get
			{
				return m_GroupKey;
			}
			set
			{
				if (m_GroupKey != value)
					Update = true;
				m_GroupKey = value;
			}
		}

		[DispatcherSerializableField]
		public string CampaignId
		{
			get
			{
				return m_CampaignId;
			}
			set
			{
				if (m_CampaignId != value)
					Update = true;
				m_CampaignId = value;
			}
		}

		[DispatcherSerializableField]
		public string CampaignName
		{
			get
			{
				return m_CampaignName;
			}
			set
			{
				if (m_CampaignName != value)
					Update = true;
				m_CampaignName = value;
			}
		}

		/// <summary>
		/// The enum itself carries no dispatcher attribute and its setter never raises Update; it
		/// is published only through the two derived properties below.
		/// </summary>
		public MediaType MediaType
		{
			get
			{
				return m_MediaType;
			}
			set
			{
				m_MediaType = value;
			}
		}

		[DispatcherSerializableField]
		public string MediaTypeDescription
		{
			get
			{
				// Has no field of its own: it is worked out from m_MediaType on every read, so it
				// always follows the current MediaType.
				return EnumText.Of(m_MediaType);
			}
		}

		[DispatcherSerializableField]
		public int MediaTypeId
		{
			get
			{
				// The enum's underlying number is published, e.g. a member with value 2 is sent as
				// 2.
				return (int)m_MediaType;
			}
		}

		[DispatcherSerializableField]
		public string PluginId
		{
			get
			{
				return m_PluginId;
			}
			// Unlike most setters in this class, this one does not raise Update.
			set
			{
				m_PluginId = value;
			}
		}
        [DispatcherSerializableField]
        public string SupGroup
        {
            get
            {
                return m_SupGroup;
            }
            set
            {
                if (m_SupGroup != value)
                {
                    Update = true;
                }
                m_SupGroup = value;
            }
        }
		#endregion Public Properties
	}
}
