/*
 * Parses free-form address text into System.Net.Mail addresses with a one-pass character scan:
 * text in double quotes joins the display name with doubled quotes read as one, text in <...> or
 * [...] becomes the address, and other characters join the name. FromString builds one address and
 * FromStringList splits on commas and semicolons.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Belnolia.Links.Mail
{
	public static class TestMailAddress
	{
		public static System.Net.Mail.MailAddress FromString(string fullName)
		{
			string address = null;
			bool quotedString = false;

			StringBuilder sbName = new StringBuilder(100);
			for (int pos = 0; pos < fullName.Length; pos++)
			{
				if (quotedString)
				{
					if (fullName[pos] == '"')
					{
						if ((pos < fullName.Length - 1) && (fullName[pos + 1] == '"'))
						{
							sbName.Append(fullName[pos]);
							pos++;
						}
						else
						{
							quotedString = false;
						}
					}
					else
					{
						sbName.Append(fullName[pos]);
					}
				}
				else if (fullName[pos] == '"')
					quotedString = true;
				else if (fullName[pos] == '<' || fullName[pos] == '[')
				{
					// The closer is searched from the opening bracket; a later bracket pair
					// replaces the earlier address, and an opener with no closer is dropped
					// without being added to the name.
					int etpos = fullName.IndexOf(fullName[pos] == '<' ? '>' : ']', pos);
					if (etpos >= 0)
					{
						address = fullName.Substring(pos + 1, etpos - (pos + 1));
						pos = etpos;
					}
				}
				else
					sbName.Append(fullName[pos]);
			}

			// With no bracketed address the whole name text is handed to MailAddress to parse;
			// '"Desk, Main" <box>' gives address text 'box' and name text 'Desk, Main'.
			if (address == null)
				return new System.Net.Mail.MailAddress(sbName.ToString().Trim());
			else if (sbName.Length == 0)
				return new System.Net.Mail.MailAddress(address.Trim());
			else
				return new System.Net.Mail.MailAddress(address, sbName.ToString().Trim());
		}

		public static System.Net.Mail.MailAddressCollection FromStringList(string fullName)
		{
			string address = null;
			bool quotedString = false;

			StringBuilder sbName = new StringBuilder(100);
			System.Net.Mail.MailAddressCollection result = new System.Net.Mail.MailAddressCollection();
			for (int pos = 0; pos < fullName.Length; pos++)
			{
				if (quotedString)
				{
					if (fullName[pos] == '"')
					{
						if ((pos < fullName.Length - 1) && (fullName[pos + 1] == '"'))
						{
							sbName.Append(fullName[pos]);
							pos++;
						}
						else
						{
							quotedString = false;
						}
					}
					else
					{
						sbName.Append(fullName[pos]);
					}
				}
				else if (fullName[pos] == '"')
					quotedString = true;
				else if ((fullName[pos] == ',') || (fullName[pos] == ';'))
				{
					// Before any address is found and while the name has no '@', a separator
					// belongs to the display name, so 'Sales, East <box>' stays one entry.
					if (address == null && sbName.ToString().IndexOf('@') < 0)
					{
						sbName.Append(fullName[pos]);
					}
					else
					{
						// An entry MailAddress rejects is dropped by the empty catch, and scanning
						// goes on with the next one.
						try
						{
							if (address == null)
							{
								result.Add(new System.Net.Mail.MailAddress(sbName.ToString().Trim()));
							}
							else if (sbName.Length == 0)
							{
								result.Add(new System.Net.Mail.MailAddress(address.Trim()));
							}
							else
							{
								result.Add(new System.Net.Mail.MailAddress(address, sbName.ToString().Trim()));
							}
						}
						catch
						{
						}

						// The name buffer and the address are cleared, so the next entry starts
						// without the earlier address.
						sbName.Remove(0, sbName.Length);
						address = null;
					}
				}
				else if (fullName[pos] == '<' || fullName[pos] == '[')
				{
					int etpos = fullName.IndexOf(fullName[pos] == '<' ? '>' : ']', pos);
					if (etpos >= 0)
					{
						address = fullName.Substring(pos + 1, etpos - (pos + 1));
						pos = etpos;
					}
				}
				else
					sbName.Append(fullName[pos]);
			}

			// The text after the last separator forms the final entry; after a trailing ';' it is
			// empty, MailAddress throws on it and the catch leaves the collection unchanged.
			try
			{
				if (address == null)
				{
					result.Add(new System.Net.Mail.MailAddress(sbName.ToString().Trim()));
				}
				else if (sbName.Length == 0)
				{
					result.Add(new System.Net.Mail.MailAddress(address.Trim()));
				}
				else
				{
					result.Add(new System.Net.Mail.MailAddress(address, sbName.ToString().Trim()));
				}
			}
			catch
			{
			}
			return result;
		}
	}
}
