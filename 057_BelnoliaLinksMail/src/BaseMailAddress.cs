/*
 * Keeps a mail address as a display name and an address, and converts between that pair and one
 * combined string; the string constructor and ToString both go through FullName.
 */
using System;

namespace Belnolia.Links.Mail
{
	public class BaseMailAddress : IMailAddress
	{
		private string m_Name;
		public string Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
			}
		}

		private string m_Address;
		public string Address
		{
			get
			{
				return m_Address;
			}
			set
			{
				m_Address = value;
			}
		}

		public string FullName
		{
			get
			{
				if (string.IsNullOrEmpty(m_Name))
				{
					return m_Address;
				}
				else
				{
					return m_Name + " <" + m_Address + ">";
				}
			}
			set
			{
				// The first '<' wins over any '['; the name is the untrimmed text before it and
				// the address runs to the closing bracket, or to the end without one: "Desk <box>"
				// gives Name "Desk " and Address "box".
				int sub = value.IndexOf('<');
				if (sub >= 0)
				{
					int esub = value.IndexOf('>', sub);
					if (esub >= 0)
					{
						m_Address = value.Substring(sub + 1, esub - (sub + 1));
					}
					else
					{
						m_Address = value.Substring(sub + 1);
					}
					m_Name = value.Substring(0, sub);
				}
				else if ((sub = value.IndexOf('[')) >= 0)
				{
					int esub = value.IndexOf(']', sub);
					if (esub >= 0)
					{
						m_Address = value.Substring(sub + 1, esub - (sub + 1));
					}
					else
					{
						m_Address = value.Substring(sub + 1);
					}
					m_Name = value.Substring(0, sub);
				}
				else
				{
					m_Name = string.Empty;
					m_Address = value;
				}
			}
		}

		public BaseMailAddress()
		{ }

		public BaseMailAddress(string address)
			: this()
		{
			FullName = address;
		}

		public override string ToString()
		{
			return FullName;
		}
	}
}
