

/*
 * Keeps the latest array of string values and returns a copy from PublishRawValues only when it
 * differs from the last array returned, otherwise null. Update and PublishRawValues share one
 * lock; the enum below only names categories.
 */
namespace ZalriRex.ApplicationServer
{
	public class SupervisionItem
	{
		public SupervisionItem(string[] values)
		{
			if (values != null)
			{
				m_LastPublishedValues = null;

				// Copied so later changes to the caller's array cannot alter the stored values.
				m_RawValues = new string[values.Length];
				System.Array.Copy(values, m_RawValues, values.Length);
			}
		}

		public SupervisionItem Update(string[] values)
		{
			lock (m_SyncObject)
			{
				if (values != null)
				{
					m_RawValues = new string[values.Length];
					System.Array.Copy(values, m_RawValues, values.Length);
				}
				return this;
			}
		}

		private bool IsDirty
		{
			get
			{
				if (m_RawValues == null)
					return false;
				if (m_LastPublishedValues == null)
					return true;
				// True right after publishing, because PublishRawValues stores this very array;
				// Update always replaces it, so changes fall to the element compare.
				if (m_RawValues == m_LastPublishedValues)
					return false;
				if (m_LastPublishedValues.Length != m_RawValues.Length)
					return true;
				for (int i = 0; i < m_RawValues.Length; i++)
				{
					if (m_LastPublishedValues[i] != m_RawValues[i])
						return true;
				}
				return false;
			}
		}

		public string[] PublishRawValues()
		{
			lock (m_SyncObject)
			{
				if (this.IsDirty)
				{
					m_LastPublishedValues = m_RawValues;
					string[] values = new string[m_RawValues.Length];
					System.Array.Copy(m_RawValues, values, m_RawValues.Length);
					return values;
				}
			}
			// Null when unchanged or when no values were ever given.
			return null;
		}

		private string[] m_LastPublishedValues;
		private string[] m_RawValues;
		private object m_SyncObject = new object();
	}

	internal enum SupervisionCategory
	{
		Agents = 0,
		AgentsRealTime,
		AgentsHistory,
		AgentsProduction,

		Inbounds,
		InboundsRealTime,
		InboundsHistory,
		InboundsProduction,

		Outbounds,
		OutboundsContactListInfo,
		OutboundsRemarks,
		OutboundsRealTime,
		OutboundsHistory,
		OutboundsProduction,

		Queues,
		QueuesRealTime,
		QueuesHistory,

		Campaigns,
		CampaignsProduction,
		CampaignsContactListInfo,
	}
}
