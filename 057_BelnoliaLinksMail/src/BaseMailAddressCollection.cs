/*
 * List of mail addresses; ToString joins entries with "; ", first turning any ';' inside an entry
 * into ','.
 */
using System.Collections.Generic;

namespace Belnolia.Links.Mail
{
	public class BaseMailAddressCollection : List<IMailAddress>, IMailAddressCollection
	{
		public override string ToString()
		{
			string[] strList = new string[this.Count];
			for (int i = 0; i < strList.Length; i++)
				strList[i] = this[i].ToString().Replace(';', ',');
			return string.Join("; ", strList);
		}
	}
}
