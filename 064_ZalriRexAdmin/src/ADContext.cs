using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Net;
using System.DirectoryServices;

namespace ZalriRex.Admin
{
	/// <summary>
	/// Holds a directory root entry and the domain name read from its dc attribute. Dispose it to
	/// release the entry.
	/// </summary>
	public class ADContext : IDisposable
	{
		bool m_disposed = false;
		System.DirectoryServices.DirectoryEntry m_root = null;
		string m_domainName = null;

		[DllImport("advapi32.dll")]
		public static extern bool LogonUser(
			// Name of the user account to log on to.
			string lpszUsername,

			// Name of the domain or server whose account database contains the lpszUsername account.
			string lpszDomain,

			// Plaintext password for the user account specified by lpszUsername.
			string lpszPassword,

			// Specifies the type of logon operation to perform.
			int dwLogonType,

			// Specifies the logon provider.
			int dwLogonProvider,

			// Reference to a null handle to an authentication token. When you have finished using the handle, 
			// release it by passing it to the CloseHandle function.
			ref IntPtr phToken
			);


		[DllImport("kernel32.dll")]
		public static extern Boolean CloseHandle(
			// Identifies an open object handle.
			IntPtr handle
			);


		/// <summary>
		/// Default constructor. Instantiates an AD context targeting the
		/// default domain in the tree.
		/// </summary>
		public ADContext() : this("LDAP://") { }
		public ADContext(NetworkCredential credential) : this("LDAP://", credential) { }
		public ADContext(string rootPath) : this(rootPath, null) { }

		/// <summary>
		/// Instantiate an AD context targeting a specific root.
		/// </summary>
		/// <param name="rootPath">AD path of directory entry of context. Could be in "LDAP://x=y,x=y" form or "x.y.y" form.</param>
		public ADContext(string rootPath, NetworkCredential credential)
		{
			// A path with no "DC=" part is treated as a server or domain prefix, and the root is
			// found through its RootDSE defaultNamingContext.
			if (rootPath.IndexOf("DC=", StringComparison.OrdinalIgnoreCase) < 0)
			{
				// This is a domain name... must grab the domain path
				string realPath = rootPath;
				if (!rootPath.EndsWith("/"))
				{
					realPath = rootPath + "/";
				}

				DirectoryEntry de = new DirectoryEntry(realPath + "RootDSE");

				if (credential != null)
				{
					de.Username = credential.UserName;
					de.Password = credential.Password;
				}
				m_root = new DirectoryEntry(realPath + (de.Properties["defaultNamingContext"][0] as string));
			}
			else
			{
				m_root = new DirectoryEntry(rootPath);
			}

			if (credential != null)
			{
				m_root.Username = credential.UserName;
				m_root.Password = credential.Password;
			}

			// m_domainName stays null when the root has no dc value, and LogonUser then gets a
			// null domain.
			if (m_root.Properties["dc"].Count > 0)
			{
				m_domainName = m_root.Properties["dc"][0] as string;
			}
		}

		~ADContext()
		{
			Dispose();
		}

		public bool ValidatePassword(string user, string password)
		{
			IntPtr tokenHandle = new IntPtr(0);

			// Validate the credentials with a network logon.
			if (LogonUser(user, m_domainName, password, 3, 0, ref tokenHandle))
			{
				CloseHandle(tokenHandle);
				return true;
			}

			// The directory bind is tried only with a non-empty password, since a simple bind with
			// an empty one may be treated as anonymous.
			if (!string.IsNullOrEmpty(password) && m_root.Path.LastIndexOf('/') > 0)
			{
				DirectoryEntry newRoot = new DirectoryEntry(m_root.Path);
				newRoot.Username = user;
				newRoot.Password = password;

				try
				{
					DirectorySearcher ds = new DirectorySearcher(newRoot, string.Format("(samaccountname={0})", EscapeLdapFilterValue(user)));

					SearchResult sr = ds.FindOne();

					return true;
				}
				catch
				{
				}
			}

			return false;
		}
		
		private bool PopulateAgent(AdminAccess target, SearchResult sr)
		{
			Agent agt = null;
			try
			{
				if (sr.Properties["objectguid"].Count > 0)
				{
					// objectGUID bytes become 32 hex digits with no dashes, matching the Char(32)
					// id columns.
					string id = (new System.Guid(sr.Properties["objectguid"][0] as byte[])).ToString("N");
				
					if ((agt = target.GetAgent(id)) == null)
					{
						agt = new Agent();
						agt.Id = id;
					}
				}
				else
				{
					agt = new Agent();
					agt.Id = Guid.NewGuid().ToString("N");
				}
				// Throws when samaccountname is missing; the catch then returns false and the user
				// is not counted.
				agt.Account = sr.Properties["samaccountname"][0].ToString();

				if (sr.Properties["sn"].Count > 0)
				{
					agt.LastName = sr.Properties["sn"][0].ToString();
				}
				
				if (sr.Properties["givenname"].Count > 0)
				{
					agt.FirstName = sr.Properties["givenname"][0].ToString();
				}
				
				if (sr.Properties["displayname"].Count > 0)
				{
					agt.Description = sr.Properties["displayname"][0].ToString();
				}
			}
			catch
			{
				return false;
			}

			return true;
		}
		
		public int AddUsersFromOrganizationalUnit(AdminAccess target, string ou)
		{
			// Only the first OU found with this name is searched. Users anywhere beneath it are
			// counted when their agent data could be filled in.
			DirectorySearcher dclr = new DirectorySearcher(m_root, string.Format("(OU={0})", EscapeLdapFilterValue(ou)));
			
			SearchResult sr = dclr.FindOne();
			
			DirectorySearcher dsres = new DirectorySearcher(sr.GetDirectoryEntry(), "(objectClass=user)");
			
			SearchResultCollection scoll = dsres.FindAll();

			int count = 0;
			
			foreach(SearchResult sr2 in scoll)
			{
				if(PopulateAgent(target, sr2))
					count++;
			}
			
			return count;
		}

		private static string EscapeLdapFilterValue(string value)
		{
			if (value == null)
				return null;

			// Filter metacharacters become a backslash and two hex digits, so "a*b" becomes
			// "a\2ab". A null value stays null.
			StringBuilder sb = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				switch (c)
				{
					case '\\': sb.Append("\\5c"); break;
					case '*': sb.Append("\\2a"); break;
					case '(': sb.Append("\\28"); break;
					case ')': sb.Append("\\29"); break;
					case '\0': sb.Append("\\00"); break;
					default: sb.Append(c); break;
				}
			}
			return sb.ToString();
		}

		public void Dispose()
		{
			// Repeated calls do nothing, and errors raised while disposing the root are ignored.
			if (!m_disposed)
			{
				m_disposed = true;

				try
				{
					if (m_root != null)
						m_root.Dispose();
				}
				catch
				{
				}

				GC.SuppressFinalize(this);
			}
		}
	}
}
