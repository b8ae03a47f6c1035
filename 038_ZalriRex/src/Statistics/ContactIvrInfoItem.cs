/*
 * Describes one IVR property as an item description: the property name is the base value, and
 * ValueField holds the property's value.
 */
using System;

namespace ZalriRex.Statistics
{
	[Serializable]
	public class ContactIvrInfoItem : ItemDescription<string>
	{
		private string m_ValueField = "";

		public ContactIvrInfoItem()
		{
		}

		/// <summary>
		/// The property name goes to the base as the item value, and the value string is kept in
		/// ValueField.
		/// </summary>
		public ContactIvrInfoItem(string property, string value, DateTime startTime, TimeSpan duration, TimeSpan timeZone) : base(property, startTime, duration, timeZone)
		{
			this.m_ValueField = value;
		}

		public string ValueField
		{
			get
			{
				return this.m_ValueField;
			}
			set
			{
				this.m_ValueField = value;
			}
		}
	}
}
