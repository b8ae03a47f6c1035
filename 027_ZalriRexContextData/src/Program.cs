/*
 * Reads server names, connection strings and paths from app settings, lets command-line switches
 * override them, and then runs one action through a LogShipping instance. Arguments starting with
 * '-' or '/' are switches: named ones consume the next argument, and any other name is parsed as
 * the action. A bare argument names the target database. Missing server names are derived from the
 * roots of the network paths. The failover action also stops and starts local Windows services
 * before calling into the primary.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.IO;
using System.ServiceProcess;
using System.Threading;

namespace ZalriRex.ContextData
{
	internal class Program
	{
		private static void Main(string[] args)
		{
			string primaryServer, secondaryServer;
			string primaryCS, secondaryCS;
			string primaryLocalPath, secondaryLocalPath, primaryNetworkPath, secondaryNetworkPath;
			string belnoliaFolder;
			string campaignDbPrefix = null;
			// Status is what runs when no action switch is given.
			Actions action = Actions.Status;
			string targetApp = null;
			SchedulePriority priority = SchedulePriority.Normal;

			/*
			 * Defaults from config file
			 */
			primaryServer = ConfigurationSettings.AppSettings["PrimaryServer"];
			secondaryServer = ConfigurationSettings.AppSettings["SecondaryServer"];
			primaryCS = ConfigurationSettings.AppSettings["PrimaryCS"];
			secondaryCS = ConfigurationSettings.AppSettings["SecondaryCS"];
			primaryLocalPath = ConfigurationSettings.AppSettings["PrimaryLocalPath"];
			secondaryLocalPath = ConfigurationSettings.AppSettings["SecondaryLocalPath"];
			primaryNetworkPath = ConfigurationSettings.AppSettings["PrimaryNetworkPath"];
			secondaryNetworkPath = ConfigurationSettings.AppSettings["SecondaryNetworkPath"];
			belnoliaFolder = ConfigurationSettings.AppSettings["BelnoliaFolder"];
			try
			{
				campaignDbPrefix = ConfigurationSettings.AppSettings["CampaignsDbNameAndPrefix"];
			}
			catch {}

			/*
			 * Campaign db name for auto priority.
			 */
			if (string.IsNullOrEmpty(campaignDbPrefix))
				campaignDbPrefix = "Data_";

			/*
			 * Parse command line
			 */
			for (int i = 0; i < args.Length; i++)
			{
				// Only the first character is checked, so "-Setup" and "/Setup" select the same
				// switch.
				if ("-/".IndexOf(args[i][0]) >= 0)
				{
					string par = args[i].Substring(1);

					// Names are compared ignoring case. Each value switch advances i past its
					// value, so "/PrimaryCS x" sets primaryCS to "x" and x is never read as a
					// target. Any unmatched name goes to Enum.Parse on Actions, which throws if it
					// names no action.
					if (par.Equals("PrimaryCS", StringComparison.OrdinalIgnoreCase))
						primaryCS = args[++i];
					else if (par.Equals("SecondaryCS", StringComparison.OrdinalIgnoreCase))
						secondaryCS = args[++i];
					else if (par.Equals("PrimaryLocalPath", StringComparison.OrdinalIgnoreCase))
						primaryLocalPath = args[++i];
					else if (par.Equals("SecondaryLocalPath", StringComparison.OrdinalIgnoreCase))
						secondaryLocalPath = args[++i];
					else if (par.Equals("PrimaryNetworkPath", StringComparison.OrdinalIgnoreCase))
						primaryNetworkPath = args[++i];
					else if (par.Equals("SecondaryNetworkPath", StringComparison.OrdinalIgnoreCase))
						secondaryNetworkPath = args[++i];
					else if (par.Equals("BelnoliaFolder", StringComparison.OrdinalIgnoreCase))
						belnoliaFolder = args[++i];
					else if (par.Equals("Priority", StringComparison.OrdinalIgnoreCase))
						priority = (SchedulePriority)Enum.Parse(typeof(SchedulePriority), args[++i], true);
					else
						action = (Actions)Enum.Parse(typeof(Actions), par, true);
				}
				else
				{
					// Only one bare argument is allowed, because it is the single target database.
					if (targetApp != null)
						throw new Exception("Target db already specified");
					targetApp = args[i];
				}
			}

			/*
			 * Fallbacks if config file does not contain server names
			 */
			if (string.IsNullOrEmpty(primaryServer))
			{
				// For "\\srv1\share\logs" the path root is "\\srv1\share". Removing the leading
				// double backslash gives "srv1\share", and cutting at the backslash leaves "srv1".
				// A null path uses "\", which has no double backslash and a backslash at index 0,
				// so the server name stays "\".
				primaryServer = Path.GetPathRoot(primaryNetworkPath ?? "\\").Replace("\\\\", "");
				if (primaryServer.IndexOf('\\') > 0)
					primaryServer = primaryServer.Substring(0, primaryServer.IndexOf('\\'));
			}
			if (string.IsNullOrEmpty(secondaryServer))
			{
				// The secondary server name is derived the same way as the primary one.
				secondaryServer = Path.GetPathRoot(secondaryNetworkPath ?? "\\").Replace("\\\\", "");
				if (secondaryServer.IndexOf('\\') > 0)
					secondaryServer = secondaryServer.Substring(0, secondaryServer.IndexOf('\\'));
			}

			/*
			 * Instantiate the LogShipping class
			 */
			if (targetApp == null && (action == Actions.Setup || action == Actions.Remove))
				throw new Exception("Target db not specified");

			// The check just above ensures Setup and Remove always have a target database before
			// any LogShipping work starts.
			LogShipping ls = new LogShipping(primaryServer, secondaryServer,
				primaryCS, secondaryCS, primaryLocalPath, secondaryLocalPath, primaryNetworkPath, secondaryNetworkPath);
			ls.TraceMode = TraceMode.Output;

			if (action == Actions.Status)
			{
				LogShippingStatus[] statusList;

				// With no target, the status of every database is listed. A single target is
				// wrapped in a one-element array so both cases share the printing loop.
				if (targetApp == null)
					statusList = ls.GetStatus();
				else
					statusList = new LogShippingStatus[] { ls.GetStatus(targetApp) };
				foreach (LogShippingStatus status in statusList)
					Console.WriteLine(status.ToString());
			}
			else if (action == Actions.Setup)
			{
				LogShippingStatus status = ls.GetStatus(targetApp);

				// Databases named with the campaign prefix (default "Data_") are raised to High
				// unless a priority was given explicitly.
				if (priority == SchedulePriority.Normal && targetApp.StartsWith(campaignDbPrefix, StringComparison.OrdinalIgnoreCase))
					priority = SchedulePriority.High;

				// Setup is skipped when shipping is already active, so running Setup again does
				// nothing.
				if (status.IsActive)
					Console.WriteLine(string.Format("Log shipping already active on database {0}", targetApp));
				else
					ls.SetupLogShipping(targetApp, priority);
			}
			else if (action == Actions.Remove)
			{
				LogShippingStatus status = ls.GetStatus(targetApp);

				if (!status.IsActive)
					Console.WriteLine(string.Format("Log shipping not active on database {0}", targetApp));
				else
					ls.RemoveLogShipping(targetApp);
			}
			else if (action == Actions.PromoteSecondary)
			{
				ls.Failover();
			}
			else if (action == Actions.FailoverAppServer)
			{
				FailoverAppServer(ls, belnoliaFolder);
			}
		}

		/// <summary>
		/// Reports both services first. It then stops the reporting service unless it is already
		/// stopped, and starts the application service unless it is already running. Finally it
		/// notifies the primary. A service that cannot be opened becomes null and its step is
		/// skipped. Exceptions from Stop and Start are swallowed, so each poll waits at most 60
		/// one-second intervals and then continues either way.
		/// </summary>
		private static void FailoverAppServer(LogShipping ls, string belnoliaFolder)
		{
			ServiceController appSrv = null;

			try
			{
				appSrv = new ServiceController("CrAppServer");
				Console.WriteLine(string.Format("{0} service {1}", appSrv.DisplayName, appSrv.Status.ToString().ToLower()));
			}
			catch
			{
				appSrv = null;
			}

			if (appSrv == null)
			{
				Console.WriteLine("Warning: Application Server service not found");
			}

			ServiceController repSrv = null;

			try
			{
				repSrv = new ServiceController("CrReportingServer");
				Console.WriteLine(string.Format("{0} service {1}", repSrv.DisplayName, repSrv.Status.ToString().ToLower()));
			}
			catch
			{
				repSrv = null;
			}

			if (repSrv == null)
			{
				Console.WriteLine("Reporting Server service not found");
			}
			else
			{
				if (repSrv.Status != ServiceControllerStatus.Stopped)
				{
					Console.WriteLine(string.Format("Stopping {0}...", repSrv.DisplayName));

					try
					{
						repSrv.Stop();
					}
					catch {}

					for (int i = 0; i < 60; i++)
					{
						Thread.Sleep(1000);
						// ServiceController caches Status, so without Refresh the loop would keep
						// seeing the old value.
						repSrv.Refresh();
						if (repSrv.Status == ServiceControllerStatus.Stopped) break;
					}
				}
			}

			if (appSrv != null && appSrv.Status != ServiceControllerStatus.Running)
			{
				Console.WriteLine(string.Format("Starting {0}...", appSrv.DisplayName));

				try
				{
					appSrv.Start();
				}
				catch {}

				for (int i = 0; i < 60; i++)
				{
					Thread.Sleep(1000);
					appSrv.Refresh();
					if (appSrv.Status == ServiceControllerStatus.Running) break;
				}
			}

			// This runs whether or not the services reached the wanted state.
			ls.ExecOnPrimary("Admin", "SecondaryAppServerActivated");
		}

		/// <summary>
		/// Switch names are matched to these members ignoring case; for example,
		/// "-promotesecondary" selects PromoteSecondary.
		/// </summary>
		enum Actions
		{
			Status,
			Setup,
			Remove,
			PromoteSecondary,
			FailoverAppServer
		}
	}
}
