using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Threading;
using System.Data;
using System.Data.SqlTypes;
using ZalriRex.Data;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Collections;
using System.Net;
using System.DirectoryServices;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.Admin
{
	// declare the delegate for an event
	
#if false // Repeats ObjectList.cs's two delegates (same parameter types); kept out of the build.
	public delegate void TraceAdminEventDelegate(string table, string item, string prby, int status, string operation);
    public delegate void SetupHighAvailabilityEventDelegate(string sql);
#endif

	public partial class AdminAccess
    {
		#region Fields and properties
        // flag used to trace memory usage
        public bool TraceMemoryUsage
        {
            get { return aa; }
            set { aa = value; }
        }

        public string CampaignDatabasePatern
        {
            get { return ab; }
            set { ab = value; }
        }

        public string SystemTableNamePatern
        {
            get { return ac; }
            set { ac = value; }
        }

        public string QuotasTableNamePatern
        {
            get { return ad; }
            set { ad = value; }
        }

        public string DomainId
        {
            get { return ae; }
            set { ae = value; }
        }
        public bool RestrictedGroups
        {
            get { return ax; }
            set { ax = value; }
        }

        public Func<string, string> CanonicalFormater
        {
            get { return fy; }
            set
            {

                fy = value;

                mLock.AcquireReaderLock(-1);
                try
                {

                    Dictionary<string, Phone> tmp = new Dictionary<string, Phone>();
                    if (fy != null)
                    {

                        for (int i = 0; i < mPhones.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(mPhones[i].Address))
                            {
                                string ep = fy(mPhones[i].Address);
                                if (!tmp.ContainsKey(ep)) tmp.Add(ep, mPhones[i]);
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < mPhones.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(mPhones[i].Address) && !tmp.ContainsKey(mPhones[i].Address))
                            {
                                tmp.Add(mPhones[i].Address, mPhones[i]);
                            }
                        }
                    }

                    LockCookie lc = mLock.UpgradeToWriterLock(-1);
                    try
                    {
                        fx = tmp;
                    }
                    finally
                    {
                        mLock.DowngradeFromWriterLock(ref lc);
                    }
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }
        #endregion
        #region Maintenance tasks
		public void InitMaintenance(string licenseRenewalHost,string maintenanceProcedureName, string time, string daysOfWeek, string daysOfMonth, string backupPath, int backupsToKeep, int deleteInactiveData, bool unlockDialer)
		{
			if (string.IsNullOrEmpty(time)) return;
			gp = licenseRenewalHost;
			go = maintenanceProcedureName;
			gq = backupPath;
			gr = backupsToKeep;
			if (gq == null) gq = string.Empty;
			string[] timeTokens = time.Split(',');
			gt.Clear();
			int tmp;
			for (int i = 0; i < timeTokens.Length; i++)
			{
				if (int.TryParse(timeTokens[i], out tmp))
					gt.Add(tmp);
			}
			timeTokens = daysOfWeek.Split(',');
			gu.Clear();
			for (int i = 0; i < timeTokens.Length; i++)
			{
				if (int.TryParse(timeTokens[i], out tmp))
					gu.Add(tmp);
			}
			timeTokens = daysOfMonth.Split(',');
			gv.Clear();
			for (int i = 0; i < timeTokens.Length; i++)
			{
				if (int.TryParse(timeTokens[i], out tmp))
					gv.Add(tmp);
			}
			gw = deleteInactiveData;
			gx = unlockDialer;
		}
		private void RunMaintenance(object state)
		{
			try
			{
				RaiseTraceAdminEvent(null, "AutomaticMaintenance", 1, "Maintenance started");
			}
			catch
			{
			}

			if (go != null && go!= string.Empty)
			{
				SqlConnection conn = dataSession.CreateConnection();
				conn.FireInfoMessageEventOnUserErrors = true;
				conn.InfoMessage += new SqlInfoMessageEventHandler(conn_InfoMessage);
				System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
				try
				{
					SqlConnectionExtension.MonitorConnection(conn);

					conn.Open();
					cmd.CommandTimeout = 60 * 60 * 4;
					cmd.Connection = conn;
					cmd.CommandText = go;
					cmd.CommandType = CommandType.StoredProcedure;
					
					cmd.Parameters.AddWithValue("@BackupPath", string.Format(gq, gr > 1 ? (gs % gr).ToString() : string.Empty));
					SqlParameter daysParam = cmd.Parameters.AddWithValue("@DeleteOldInactiveData", gw);
					SqlParameter unlockParam = cmd.Parameters.AddWithValue("@UnlockDialer", gx);
					int nNumRows = cmd.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					AdminAccess.Monitoring.Log(ex.ToString(), "AdminAccess");
				}
				finally
				{
					try
					{
						conn.Close();
					}
					catch
					{
					}
				}
			}
			// license renewal
			if (gp != null && gp!=string.Empty)
			{
				int res = RenewLicenses();
				AdminAccess.Monitoring.Log(string.Format("License renewal finished with result {0}", res), "LicenseRenewal");
			}
			try
			{
				RaiseTraceAdminEvent(null, "AutomaticMaintenance", 1, "Maintenance terminated");
			}
			catch
			{
			}
		}
		private int RenewLicenses()
		{

			string client = "?";
			try
			{
				System.Version vs = System.Reflection.Assembly.LoadFile(Path.Combine(Directory.GetCurrentDirectory(), "ACD.dll")).GetName().Version;
				client = string.Format("{0}.{1}.{2}", vs.Major, vs.Minor, vs.MajorRevision);
			}
			catch
			{
			}

			bool force = false;
			string extr = null;
			string extra = null;
			string licfile = null;
			string dfile = null;
			int renewDays = -1;
			System.DateTime nextLic = DateTime.MinValue;
			ServicePointManager.Expect100Continue = false;
			int result = 9;
			if (extr == null)
			{
				if (gp != null)
				{
					extr = "http://" + gp + "/Request.ashx";
				}
			}


            string cnts = null;
			licfile = "CrAppServer.exe.lic";

			try
			{
				if (File.Exists(licfile))
				{
					for (int cnt = 0; cnt < 200; cnt++)
					{
						try
						{
							using (Stream fs = File.Open(licfile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
							{
								XmlDocument doc = new XmlDocument();

								doc.Load(fs);
								cnts = doc.SelectSingleNode("//ReqId").InnerText;
								try
								{
									string auto = doc.SelectSingleNode("//authorizationCode").Attributes["source"].Value;
									nextLic = new DateTime(Convert.ToInt32(auto.Substring(0, 3), 16), Convert.ToInt32(auto.Substring(3, 1), 16), Convert.ToInt32(auto.Substring(4), 16));
									if (!force && renewDays >= 0)
									{
										if (DateTime.Now.AddDays(renewDays) < nextLic)
										{
											AdminAccess.Monitoring.Log("Too early to renew", "LicenseRenewal");
											return 0;
										}
									}
								}
								catch
								{
								}
								break;
							}
						}
						catch
						{
							Thread.Sleep(50);
						}
					}
				}
			}
			catch
			{
			}

            License.LicenseRequest cp1 = null;
			if (dfile == null)
			{
				for (int i = 0; i < 50; i++)
				{
					try
					{
						cp1 = License.LicenseRequest.NewRequest();
					}
					catch
					{
						System.Threading.Thread.Sleep(100);
						continue;
					}
					break;
				}
				if (cp1 == null)
				{

					AdminAccess.Monitoring.Log("Unable to access configuration store", "LicenseRenewal");
					return 11;
				}
			}

            if (!string.IsNullOrEmpty(extr))
            {
                try
                {
                    string url = extr + extra;
					if (!string.IsNullOrEmpty(cnts))
					{
						url += ((string.IsNullOrEmpty(extra) ? "?" : "&") + "__reqid=" + cnts);
						AdminAccess.Monitoring.Log(string.Format("Requesting renewal for license id {0}", cnts), "LicenseRenewal");
					}
					else
					{
						AdminAccess.Monitoring.Log("No reqId for license renewal, aborting!", "LicenseRenewal");
						return -1;
					}
                    url += ("&version=" + Microsoft.JScript.GlobalObject.escape(client));

                    HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
                    req.Method = "POST";

                    using (Stream output = req.GetRequestStream())
                    {
                        if (dfile == null)
                        {
                            byte[] data = Encoding.UTF8.GetBytes(cp1.ToString());
                            output.Write(data, 0, data.Length);
                        }
                        else
                        {
                            byte[] buffer = new byte[1024];
                            int cnt = 0;
                            using (Stream input = File.Open(dfile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                while ((cnt = input.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    output.Write(buffer, 0, cnt);
                                }
                            }
                        }
                    }

                    try
                    {
                        using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
                        {
                            if (resp.StatusCode == HttpStatusCode.OK)
                            {
                                using (Stream input = resp.GetResponseStream())
                                {

                                    for (int i = 0; i < 10; i++)
                                    {
                                        try
                                        {
                                            using (Stream output = File.Open(licfile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                                            {
                                                byte[] buffer = new byte[1000];
                                                int cnt;
                                                while ((cnt = input.Read(buffer, 0, buffer.Length)) > 0)
                                                {
                                                    output.Write(buffer, 0, cnt);
                                                }
                                                AdminAccess.Monitoring.Log("License updated.", "LicenseRenewal");
                                                result = 0;
                                                break;
                                            }
                                        }
                                        catch
                                        {
                                            Thread.Sleep(100);
                                        }
                                    }

                                }
                            }
                        }
                    }
                    catch (WebException wex)
                    {
                        if (wex.Response != null && wex.Response.Headers["X-LicMessage"] != null)
                        {
                            AdminAccess.Monitoring.Log(wex.Response.Headers["X-LicMessage"], "LicenseRenewal");
                        }
                        else
                        {
                            AdminAccess.Monitoring.Log(wex.Message, "LicenseRenewal");
                        }
                        return 8;
                    }
                }
                catch (Exception ex)
                {
                    AdminAccess.Monitoring.Log(ex.ToString(), "LicenseRenewal");
                    return 1;
                }
            }
            else
			{
				result = 0;
                AdminAccess.Monitoring.Log(cp1.ToString(), "LicenseRenewal");
            }
            

			return result;
		}

		private void conn_InfoMessage(object sender, SqlInfoMessageEventArgs e)
		{
			AdminAccess.Monitoring.Log(e.ToString(), "AdminAccess");

		}
		private void CheckMaintenanceSchedule()
		{
			if (gt.Count == 0) return;
			DateTime now = DateTime.Now;
			if (now.Subtract(gn).TotalMinutes > 5.0)
			{
				for (int i = 0; i < gt.Count; i++)
				{
					if (now.Hour * 100 + now.Minute == gt[i])
					{
						for (int dw = 0; dw < gu.Count; dw++)
						{
							if ((int)now.DayOfWeek == gu[dw])
							{
								for (int dm = 0; dm < gv.Count; dm++)
								{
									if (now.Day == gv[dm])
									{
										gn = DateTime.Now;
										gs++;
										bool success = ThreadPool.QueueUserWorkItem(new WaitCallback(RunMaintenance));
									}
								}
							}
						}
                    }
				}
			}
		}
		#endregion

		public bool UploadAttachmentContent(byte[] content, string targetName, params string[] targetFolder)
		{
			if (string.IsNullOrEmpty(AttachmentFtpServer))
			{
				FileStream fs = null;
				try
				{
					string tgf = string.Join("\\", targetFolder);
					string target = string.Format("{0}\\{1}", tgf, targetName);
					if (targetFolder.Length > 0 && (!IsWithinFolder(targetFolder[0], target) || !IsWithinFolder(tgf, target)))
					{
						return false;
					}
					if (!Directory.Exists(tgf))
					{
						DirectoryInfo x = Directory.CreateDirectory(tgf);
					}

					fs = File.Open(target, FileMode.Create);
					fs.Write(content, 0, content.Length);
					return true;
				}
				catch
				{
				}
				finally
				{
					try
					{
						if (fs != null) fs.Close();
					}
					catch
					{
					}
				}
				return false;
			}
			string tg = string.Join("/", targetFolder);

			MakeDirectory(string.Format("{0}/{1}", AttachmentFtpServer, tg), AttachmentFtpUser,AttachmentFtpPassword);

			return UploadFileContent(string.Format("{0}/{1}/{2}", AttachmentFtpServer, tg, targetName), content, AttachmentFtpUser, AttachmentFtpPassword);
		}
		private static bool IsWithinFolder(string folder, string path)
		{
			string root = Path.GetFullPath(folder).TrimEnd('\\', '/') + "\\";
			return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}
		public bool UploadAttachment(string file, string targetName, params string[] targetFolder)
		{
			if (string.IsNullOrEmpty(AttachmentFtpServer)) return false;
			string tg = string.Join("/", targetFolder);

            MakeDirectory(string.Format("{0}/{1}", AttachmentFtpServer, tg), AttachmentFtpUser, AttachmentFtpPassword);

			return UploadFile(string.Format("{0}/{1}/{2}", AttachmentFtpServer, tg, targetName), file, AttachmentFtpUser, AttachmentFtpPassword);
		}
		public void DuplicateFolder(string ftpUrl,string user,string password,string srcFolder,string dstFolder)
		{
			MakeDirectory(string.Format("{0}/{1}", ftpUrl, dstFolder), user,password);
			string[] files = ListDirectoryContents(ftpUrl, srcFolder, user, password, (string[])null, false);
			for (int i = 0; i < files.Length; i++)
			{
				CopyFile(string.Format("{0}/{1}/{2}", ftpUrl, srcFolder, files[i]), string.Format("{0}/{1}/{2}", ftpUrl, dstFolder, files[i]),user,password);
			}
			string[] fold = ListSubDirectories(ftpUrl, srcFolder,user, password);
			for (int i = 0; i < fold.Length; i++)
			{
				DuplicateFolder(ftpUrl,user,password, string.Format("{0}/{1}", srcFolder, fold[i]), string.Format("{0}/{1}", dstFolder, fold[i]));
			}

		}
		public string AttachmentFtpServer { get { return af; } set { af = value; } }
		public string AttachmentFtpUser { get { return ag; } set { ag = value; } }
		public string AttachmentFtpPassword { get { return ah; } set { ah = value; } }
		public string AdminDbPrefix { get { return na; } set { na = value; } }
		public string Information
		{
			get
			{
				StringBuilder res = new StringBuilder(1024);
				res.Append("<HTML><HEAD><TITLE>Admin server information</TITLE>");
				res.Append("<style type=\"text/css\"><!--h1{font-size: 20px}h2{font-size: 16px}p{font-size: 12px}");
				res.Append("table {font-size:12px; border-width: 1px 1px 1px 1px;border-spacing: 2px;border-style: outset outset outset outset;border-color: gray gray gray gray;border-collapse: collapse;background-color: white;}");
				res.Append("table th {border-width: 1px 1px 1px 1px;padding: 1px 1px 1px 1px;border-style: inset inset inset inset;border-color: gray gray gray gray;background-color: white;-moz-border-radius: 0px 0px 0px 0px;}");
				res.Append("table td {vertical-align: top; border-width: 1px 1px 1px 1px;padding: 1px 1px 1px 1px;border-style: inset inset inset inset;border-color: gray gray gray gray;background-color: white;-moz-border-radius: 0px 0px 0px 0px;}--></style></HEAD><BODY>");
				res.AppendFormat("<H1>Admin server information generated at {0}</H1>", DateTime.Now);

				Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
				List<string> vers = new List<string>();
				foreach (Assembly asm in asms)
				{
					object[] ca = asm.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
					if (ca.Length > 0)
					{
						AssemblyCompanyAttribute ac = ca[0] as AssemblyCompanyAttribute;
						if (ac != null)
						{
							if (!ac.Company.StartsWith("Belnolia", StringComparison.OrdinalIgnoreCase) && !ac.Company.StartsWith("Ralvavik", StringComparison.OrdinalIgnoreCase)) continue;
							FileVersionInfo ass = FileVersionInfo.GetVersionInfo(asm.Location);
							if (ass != null && ass.FileVersion != null)
							{
								vers.Add(asm.GetName().Name + " " + ass.FileVersion);
							}
							else
							{
								vers.Add(asm.GetName().Name);
							}
						}
					}
				}
				vers.Sort();

				ThreadPool.GetAvailableThreads(out int availableInPool, out int nio);
				res.AppendFormat("<p>Available threads in TP: {0}</p>", availableInPool);

				res.Append("<TABLE>");
				foreach (string ver in vers)
				{
					res.AppendFormat("<TR><TD>{0}</TD></TR>", ver);
				}
				res.AppendFormat("<TR><TD>{0}</TD></TR>", Convert.ToBase64String(System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.Default.GetBytes(string.Join(",", vers.ToArray())))));

				res.Append("</TABLE>");

				res.Append("<H2>Agents</H2>");
				res.Append("<TABLE><tr><th>Agent id</th><th>Account</th><th>FirstName</th><th>LastName</th><th>Teams and levels</th></tr>");
				foreach (Agent a in ActiveAgents)
				{
					res.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td>", a.Id, a.Account, a.FirstName, a.LastName);
					res.Append("<td><table>");
					for (int i = 0; i < a.AgentTeams.Count; i++)
					{
						res.AppendFormat("<tr><td>{0}</td><td>{1}</td></tr>", a.AgentTeams[i].TeamId, a.AgentTeams[i].BaseLevel);
					}
					res.Append("</table></td></tr>");
				}
				res.Append("</TABLE>");
				res.Append("<H2>Teams</H2>");
				res.Append("<table><tr><th>Team id</th><th>Description</th><th>Cost</th><th>Crosspoints (queues, min wait, max wait)</th></tr>");
				foreach (Team t in Teams)
				{
					res.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>", t.Id, t.Description, t.Cost);
					res.Append("<table>");
					for (int i = 0; i < t.CrossPoints.Count; i++)
					{
						res.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", t.CrossPoints[i].QueueId, t.CrossPoints[i].MinWaitTime, t.CrossPoints[i].MaxWaitTime);
					}
					res.Append("</table></td></tr>");
				}
				res.Append("</TABLE>");

				res.Append("<H2>Queues</H2>");
				res.Append("<table><tr><th>Queue id</th><th>Description</th><th>High priority</th><th>Media</th></tr>");
				foreach (Queue q in Queues)
				{
					if (q.Active)
					{
						res.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td></tr>", q.Id, q.Description, q.HighPriority, q.Type);
					}
				}
				res.Append("</TABLE>");
				res.Append("<H2>Inbound activities</H2>");
				res.Append("<table><tr><th>Activity id</th><th>Destination</th><th>Description</th><th>Queue</th><th>Campaign id</th></tr>");
				foreach (InboundActivity a in InboundActivities)
				{
					if (a.Active)
					{
						res.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td></tr>", a.Id, a.Destination, a.Description, a.QueueId, a.CampaignId);
					}
				}
				res.Append("</TABLE>");
				res.Append("<H2>Outbound activities</H2>");
				res.Append("<table><tr><th>Activity id</th><th>Description</th><th>Queue</th><th>Paused</th><th>Mode</th><th>Location</th><th>Campaign id</th></tr>");
				foreach (OutboundActivity a in OutboundActivities)
				{
					if (a.Active)
					{
						res.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td></tr>", a.Id, a.Description, a.QueueId, a.Paused, a.Mode, a.LocationId, a.CampaignId);
					}
				}
				res.Append("</TABLE>");
				res.Append("<H2>Campaigns</H2>");
				res.Append("<table><tr><th>Campaign id</th><th>Description</th><th>Data</th></tr>");
				foreach (Campaign c in Campaigns)
				{
					if (c.Active)
					{
						res.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", c.Id, c.Description, c.ConnectionProperties.ToProtectedString());
					}
				}
				res.Append("</TABLE>");
				res.Append("<H2>Locations</H2>");
				res.Append("<table><tr><th>Location id</th><th>Description</th></tr>");
				foreach (Location c in Locations)
				{
					res.AppendFormat("<tr><td>{0}</td><td>{1}</td></tr>", c.Id, c.Description);
				}
				res.Append("</TABLE>");

				res.Append("<H2>Phones</H2>");
				res.Append("<table><tr><th>Phone id</th><th>Shortcode</th><th>Description</th><th>Address</th><th>Location</th></tr>");
				foreach (Phone c in Phones)
				{
					res.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td></tr>", c.Id, c.ShortCode, c.Description, c.Address, c.LocationId);
				}
				res.Append("</TABLE>");
				res.Append("<H2>Numbering Rules</H2>");
				res.Append("<table><tr><th>NumberingRule id</th><th>Call type</th><th>Description</th><th>Source</th><th>Destination</th><th>Location</th></tr>");
				foreach (NumberingRule n in NumberingRules)
				{
					res.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td></tr>", n.Id, n.CallType.ToString(), n.Description, n.Source, n.Destination, n.LocationId);
				}
				res.Append("</TABLE>");

				res.Append("</BODY></HTML>");
				return res.ToString();
			}
		}
		public Pause[] GetAgentPauses(string agentId)
		{
			List<Pause> availablePause;
			List<string> availableGroup;
			try
			{
				availablePause = new List<Pause>(this.Pauses);
				availableGroup = new List<string>();
				Agent agent = GetAgent(agentId);
				for (int i = 0; i < agent.AgentTeams.Count; i++)
				{
					if (agent.AgentTeams[i].Team != null) availableGroup.Add(agent.AgentTeams[i].Team.PauseGroup);
				}
                int mnum;
                for (int i = 0; i < availablePause.Count; i++)
					if (!availablePause[i].Active || (availablePause[i].GroupId != null && !availableGroup.Contains(availablePause[i].GroupId)))
					{
						availablePause.RemoveAt(i);
						i--;
					}
				availablePause.Sort((x, y) => int.TryParse(x.Description, out mnum) ? (int.TryParse(y.Description, out mnum) ? int.Parse(x.Description).CompareTo(int.Parse(y.Description)) : -1) : (int.TryParse(y.Description, out mnum) ? 1 : string.Compare(x.Description, y.Description)));
				return availablePause.ToArray();
			}
			catch(Exception ex)
			{
				Monitoring.Log(ex.ToString());
			}
			return new Pause[0];
		}

		// service registering data
		public string SyncCredentials { get { return qf; } set { qf = value; } }
		public string PostConversationCommandCredentials
		{
			get
			{
				return qg;
			}
			set
			{
				qg = value;
			}
		}

		/// <summary>
		/// Path to the registered sync service connecting keys
		/// </summary>
		public string SyncKeyPath { get { return qh; } set { qh = value; } }

        private void SetupHighAvailability(string sql)
        {
            Monitoring.Log(string.Format("Setting up high availability options"), "DataManager", MonitoringLevel.Info);

            try
            {
                if (setupHighAvailability != null)
                {
                    setupHighAvailability(sql);
                }
            }
            catch (Exception ex)
            {
                AdminAccess.Monitoring.Log(ex.ToString(), "AdminAccess");
            }
        }

        public event TraceAdminEventDelegate TraceAdminEvent
		{
			add 
			{
				System.Delegate d = null;
				TraceAdminEventDelegate l = traceAdminEvent;
				TraceAdminEventDelegate prev;
				do
				{
					prev = l;
					d = System.Delegate.Combine(prev, value);
					l = System.Threading.Interlocked.CompareExchange<TraceAdminEventDelegate>(ref traceAdminEvent, d as TraceAdminEventDelegate, prev);
				}
				while (l != prev);
			}
            
			remove
			{
				System.Delegate d = null;
				TraceAdminEventDelegate l = traceAdminEvent;
				TraceAdminEventDelegate prev;
				do
				{
					prev = l;
					d = System.Delegate.Remove(prev, value);
					l = System.Threading.Interlocked.CompareExchange(ref traceAdminEvent, d as TraceAdminEventDelegate, prev);
				}
				while (l != prev);
			}
		}
		private void RaiseTraceAdminEvent(string table, string item, int status, string operation)
		{
			// check to see if 
			// anyone has attached listeners
			try
			{
				if (traceAdminEvent != null)
				{
                    traceAdminEvent(table, item, "Admin", status, operation);
				}
			}
			catch (Exception ex)
			{
				AdminAccess.Monitoring.Log(ex.ToString(), "AdminAccess");
			}
		}

        public event SetupHighAvailabilityEventDelegate SetupHighAvailabilityEvent
        {
            add
            {
                System.Delegate d = null;
                SetupHighAvailabilityEventDelegate l = setupHighAvailability;
                SetupHighAvailabilityEventDelegate prev;
                do
                {
                    prev = l;
                    d = System.Delegate.Combine(prev, value);
                    l = System.Threading.Interlocked.CompareExchange<SetupHighAvailabilityEventDelegate>(ref setupHighAvailability, d as SetupHighAvailabilityEventDelegate, prev);
                }
                while (l != prev);
            }

            remove
            {
                System.Delegate d = null;
                SetupHighAvailabilityEventDelegate l = setupHighAvailability;
                SetupHighAvailabilityEventDelegate prev;
                do
                {
                    prev = l;
                    d = System.Delegate.Remove(prev, value);
                    l = System.Threading.Interlocked.CompareExchange(ref setupHighAvailability, d as SetupHighAvailabilityEventDelegate, prev);
                }
                while (l != prev);
            }
        }

        public static string Version
        {
            get { return qi; }
            set { qi = value; }
        }
        public static bool IsV2 { get { 
				return true;
			} }
    }
}
