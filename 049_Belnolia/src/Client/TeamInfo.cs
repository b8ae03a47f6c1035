/*
 * A team record with a fixed id, whose active flag and description InternalRefresh updates in
 * place, plus a collection indexed by TeamId. The key never changes after construction, so
 * refreshing a team keeps its collection entry valid. Adding a second team with an existing id
 * throws ArgumentException.
 */
using System.Collections.ObjectModel;

namespace Belnolia.Client
{
	public class TeamInfo
	{
		private string			m_TeamId;
		private bool			m_Active;
		private string			m_Description;


		public TeamInfo(string teamId, bool active, string description)
		{
			m_TeamId = teamId;
			m_Active = active;
			m_Description = description;
		}

		public string TeamId
		{
			get { return m_TeamId; }
		}

		public bool Active
		{
			get { return m_Active; }
		}

		public string Description
		{
			get { return m_Description; }
		}

		public void InternalRefresh(bool active, string description)
		{
			m_Active = active;
			m_Description = description;
		}
	}

	public class TeamCollection : KeyedCollection<string, TeamInfo>
	{
		public TeamCollection()
		{
		}

		protected override string GetKeyForItem(TeamInfo item)
		{
			return item.TeamId;
		}
	}
}
