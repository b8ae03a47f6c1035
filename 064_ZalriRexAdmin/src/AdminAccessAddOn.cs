using System;
using System.Collections.Generic;

using ZalriRex.ApplicationServer;
using ZalriRex.Data;

namespace ZalriRex.Admin
{
	/// <summary>
	/// Application server add-on that starts the AdminAccess the applications of a domain share
	/// as Domain["AdminAccess"]. Its settings are the add-on's add key/value pairs: "domains" (the
	/// ids of the domains that get it) and "connectionString" (the admin database; its structure is
	/// created or brought up to date at start).
	/// </summary>
	public class AdminAccessAddOn : IApplicationServerAddOn2
	{
		AdminAccess m_AdminAccess;

		public void OnLoad(IApplicationServer mainApplication, string[] args, string settings, IDictionary<string, string> extraSettings)
		{
			string connectionString, domains;
			if (extraSettings == null || !extraSettings.TryGetValue("connectionstring", out connectionString) || string.IsNullOrEmpty(connectionString))
				return;
			m_AdminAccess = new AdminAccess(new DBConnectionProperties(connectionString));
			m_AdminAccess.Start(true, true);

			// Shared before any add-on starts, so that applications find it when they start.
			if (extraSettings.TryGetValue("domains", out domains))
				foreach (string domain in domains.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
					Domains.GetDomain(domain.Trim(), true)["AdminAccess"] = m_AdminAccess;
		}

		public void OnLoad(IApplicationServer mainApplication, string[] args, string settings)
		{
			OnLoad(mainApplication, args, settings, null);
		}

		public void OnStart(IApplicationServer mainApplication)
		{
		}

		public void OnStop(IApplicationServer mainApplication)
		{
			if (m_AdminAccess != null)
				m_AdminAccess.Stop();
		}
	}
}
