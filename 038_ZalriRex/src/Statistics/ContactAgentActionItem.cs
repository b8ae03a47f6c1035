/*
 * Records one agent action on a contact as an item description with start time, duration and time
 * zone. It adds a useful duration that is kept apart from the base duration.
 */
using System;
using ZalriRex.Data;

namespace ZalriRex.Statistics
{
	[Serializable]
	public class ContactAgentActionItem : ItemDescription<AgentContactAction>
	{
		private TimeSpan m_UsefullDuration;

		public ContactAgentActionItem()
		{
		}

		/// <summary>
		/// The base receives the action, start time, duration and time zone, and this class stores
		/// the useful duration on its own.
		/// </summary>
		public ContactAgentActionItem(AgentContactAction value, DateTime startTime, TimeSpan duration, TimeSpan timeZone, TimeSpan usefullDuration) : base(value, startTime, duration, timeZone)
		{
			m_UsefullDuration = usefullDuration;
		}

		public TimeSpan UsefullDuration
		{
			get
			{
				return this.m_UsefullDuration;
			}
			set
			{
				this.m_UsefullDuration = value;
			}
		}
	}
}
