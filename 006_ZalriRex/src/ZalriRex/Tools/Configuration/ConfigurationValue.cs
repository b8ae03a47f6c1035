/*
 * A configuration entry with a lowercased name, a raw value and an owning item. FullName puts the
 * path that the owner's RecurseFullName builds, followed by a dot, in front of the name; with no
 * owner it is just the name.
 */
using System;
using System.Text;

namespace ZalriRex.Tools.Configuration
{
	public class ConfigurationValue
	{
	    private ConfigurationValue()
		{
		}

		internal ConfigurationValue(ConfigurationItem owner, string name, string value)
		{
			m_Owner = owner;
			m_Name = name.ToLowerInvariant();
			m_Value = value;
		}

		protected ConfigurationItem m_Owner;
		protected string m_Name;
		protected string m_Value;

		public ConfigurationItem Owner
		{
			get { return m_Owner; }
		}
		public string Name
		{
			get { return m_Name; }
		}
		public string FullName
		{
			get { StringBuilder sb = new StringBuilder(); RecurseFullName(ref sb); return sb.ToString(); }
		}
		public string Value
		{
			get { return m_Value; }
		}

		private void RecurseFullName(ref StringBuilder sb)
		{
			if (m_Owner != null)
			{
				m_Owner.RecurseFullName(ref sb);
				sb.Append('.');
			}
			sb.Append(m_Name);
		}
	}
}
