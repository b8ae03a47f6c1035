/*
 * Plain data carrier passed to the pre-processors, with public fields for routing ids, status,
 * polling time, skills, title and dynamic parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Belnolia.Links.Mail
{
	public class MailProcessingData
	{
		public int Status;
		public string ActivityId;
		public string QueueId;
		public float InitialProfit;
		public DateTime NextPolling;

		/// <summary>
		/// Starts empty, while DynamicParameters stays null until assigned.
		/// </summary>
		public List<Skill> Skills = new List<Skill>();
		public int ContentType;
		public string Title;
		public Skill Language;
		public string ContactListId;
		public string CustomerId;

		public NameValueCollection DynamicParameters;

		/// <summary>
		/// Pairs an id with requested and minimum levels; Language uses the same type.
		/// </summary>
		public class Skill
		{
			public string Id;
			public int RequestedLevel;
			public int MinimumLevel;

			public Skill(string id, int requestedLevel, int minimumLevel)
			{
				Id = id;
				RequestedLevel = requestedLevel;
				MinimumLevel = minimumLevel;
			}
		}
	}
}
