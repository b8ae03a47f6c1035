/*
 * Registers a type factory with the application server so that it can build an HTTP application
 * which runs a reporting engine in its own AppDomain. OnLoad registers the factory under a fixed
 * name, and OnStop removes it again. The factory builds CrReportingServerHttpApplication from the
 * first two activation data items. Load creates a new domain, unloading any earlier one first,
 * then creates the engine inside it. A Sponsor keeps the engine's remoting lease alive, and
 * settings events are forwarded to the engine. Monitoring is read once into a static field that
 * the application class uses for all its logging.
 */
using System;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;

using ZalriRex.ApplicationServer.Configuration;
using System.Reflection;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.Security.Policy;

namespace Belnolia.Applications
{
	/// <summary>
	/// Summary description for CrReportingServerAddon.
	/// </summary>
	public class CrReportingServerAddon : IApplicationServerAddOn
	{
		/// <summary>
		/// Set by the static constructor; it stays null if the domain data holds no IMonitoring
		/// under the "Monitoring" key.
		/// </summary>
		static IMonitoring Monitoring;
		public CrReportingServerAddon()
		{
		}

		#region IApplicationServerAddOn Members

		private string m_SettingsFile;

		static CrReportingServerAddon()
		{
			try
			{
				// The `as` cast gives null for an object of another type, and the empty catch
				// keeps a failure here from becoming a type initialization error.
				Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
			}
			catch
			{
			}
		}

		public void OnLoad(IApplicationServer mainApplication, string[] args , string settings)
		{
			mainApplication.RegisterTypeFactory("BelnoliaReportingApp",new CrReportingServerAppTypeFactory()); 
			// OnStart fills in a default path only when this value is null.
			m_SettingsFile = settings;
		
		}

		public void OnStart(IApplicationServer mainApplication)
		{
			if( m_SettingsFile == null ) 
			{
				// The default is a file placed in the same directory as the entry assembly.
				m_SettingsFile = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),"nixxisreporting.config");
			}
			
		}

		public void OnStop(IApplicationServer mainApplication)
		{
			// Uses the same name that OnLoad registered, so the two calls must keep it identical.
			mainApplication.UnregisterTypeFactory("BelnoliaReportingApp");
		}

		#endregion
	}
	/// <summary>
	/// Summary description for CrReportingServerAppTypeFactory.
	/// </summary>
	public class CrReportingServerAppTypeFactory : IApplicationServerTypeFactory
	{
		#region IApplicationServerTypeFactory Members

		public Type GetRealType()
		{
			return typeof(CrReportingServerHttpApplication);
		}

		public object CreateInstance(object[] activationData)
		{
			// activationData needs at least two items or the indexing throws; an item of the wrong
			// type becomes null. The IDomain argument is passed but the constructor does not keep
			// it.
			return new CrReportingServerHttpApplication(activationData[0] as IDomain, activationData[1] as HttpDomainSettings);
		}

		#endregion


	}
	[Serializable]
	public class Sponsor:System.Runtime.Remoting.Lifetime.ISponsor
	{
		bool m_Release;
		public bool Release
		{
			get
			{
				return m_Release; 
			}
			set
			{
				m_Release=value; 
			}
		}

		#region ISponsor Members

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags=System.Security.Permissions.SecurityPermissionFlag.Infrastructure)]
		public TimeSpan Renewal(System.Runtime.Remoting.Lifetime.ILease lease)
		{
			// While Release is false, each lease expiry is renewed by RenewOnCallTime. Once
			// Release is set, zero is returned, the lease is not renewed, and the remote object
			// may be collected.
			if(lease != null && !Release)
			{
				return System.Runtime.Remoting.Lifetime.LifetimeServices.RenewOnCallTime;
			}

			return TimeSpan.Zero;
		}

		#endregion
	}
	public class CrReportingServerHttpApplication : BaseApplication
	{
		HttpDomainSettings m_DomainSettings;
		AppDomain m_ReportingDomain;
		ICrossAppDomainApplication m_CreportingApp;
		Sponsor m_Sponsor=null;

		public CrReportingServerHttpApplication(IDomain domain, HttpDomainSettings domainSettings): base() 
		{
			m_DomainSettings = domainSettings;
		}

		#region IApplication Members

		public override bool Load(string appID, IApplicationDefinition appDefinition)
		{
			Monitoring.Log("Load...","CrReportingServerHttpApplication");
			if(base.Load(appID, appDefinition))
			{
				try
				{
					// On a reload, the old sponsor is released so that it stops renewing, and the
					// previous domain is unloaded before a new one is made.
					if(m_ReportingDomain!=null)
					{
						if(m_Sponsor!=null)
						{
							m_Sponsor.Release=true;
							m_Sponsor=null;
						}
						AppDomain.Unload(m_ReportingDomain);
					}
					// Copies the current domain's setup, so the new domain probes the same base
					// directory for assemblies.
					m_ReportingDomain = AppDomain.CreateDomain("CrReporting", null, AppDomain.CurrentDomain.SetupInformation);
					// The settings, the definition and Monitoring cross the domain boundary as
					// constructor arguments.
					m_CreportingApp = (ICrossAppDomainApplication)m_ReportingDomain.CreateInstance("CRReportingEngine", "CRReportingServer.CRReportingEngine", false, 0, null, new object[] { m_DomainSettings, appDefinition, Monitoring}, null, null, null).Unwrap();
					
					// Registering the sponsor on this lease keeps the engine proxy alive past its
					// default lease time.
					System.Runtime.Remoting.Lifetime.ILease lease=System.Runtime.Remoting.RemotingServices.GetLifetimeService((m_CreportingApp as MarshalByRefObject)) as System.Runtime.Remoting.Lifetime.ILease;
					if(m_Sponsor==null)
						m_Sponsor = new Sponsor();
					lease.Register(m_Sponsor); 
					
					if(m_CreportingApp==null)
					{
						Monitoring.Log("CrReportingEngine could not be created...","CrReportingServerHttpApplication");
					}
					if(appDefinition is BaseSettings)
					{
						(appDefinition as BaseSettings).SettingsAdded  += new SettingsChangedDelegate (SettingsChanged);
						(appDefinition as BaseSettings).SettingsChanged  += new SettingsChangedDelegate (SettingsChanged);
						(appDefinition as BaseSettings).SettingsRemoved  += new SettingsChangedDelegate (SettingsChanged);
						// Pushes the current settings once right after subscribing, so the engine
						// starts with them.
						SettingsChanged(appDefinition as BaseSettings);
					}
					m_CreportingApp.Load(appID, appDefinition);
					// Makes the engine available in the domain under the name "CrReporting".
					Domain.Add("CrReporting", m_CreportingApp);
				}
				catch(Exception e)
				{
					Monitoring.Log(e.ToString(),"CrReportingServerHttpApplication");
				}
				// Returns true even when the try block logged an exception; Start returns false if
				// the engine was never assigned.
				return true;
			}
			return false;
		}

		private void SettingsChanged(BaseSettings settings)
		{
			try
			{
				m_CreportingApp.SettingsChanged(settings as IApplicationDefinition);
			}
			catch(Exception e)
			{
				Monitoring.Log(e,"CrReportingServerHttpApplication");
			}
		}

		public override bool Unload()
		{
			if(base.Unload())
			{
				AppDomain.Unload(m_ReportingDomain);
				m_ReportingDomain = null;
				return true;
			}
			return false;
		}

		public override bool Start()
		{
			Monitoring.Log("Start...","CrReportingServerHttpApplication");
			if(m_CreportingApp!=null)
				return m_CreportingApp.Start();
			else
			{
				Monitoring.Log("Could not start due to null internal application...","CrReportingServerHttpApplication");
				return false;
			}
		}

		#endregion

		/// <summary>
		/// The application runs the reporting engine; it has no page to serve.
		/// </summary>
		public override void ProcessRequest(IHttpRequest request)
		{
			// Every request gets a 404.
			request.Reject(404);
		}
	}
}
