/*
 * Logs what clients send and always answers 200. Load keeps the application definition, runs the
 * base load and registers this instance in the domain under the key TraceProvider. ProcessRequest
 * prefixes each log line with the client endpoint. It logs a POST body, or for other verbs the
 * query string.
 */
namespace ZalriRex.ApplicationServer.Applications {
	using System;

	using ZalriRex.ApplicationServer.Configuration;
	using ZalriRex.ApplicationServer.Diagnostics;
	
	///////////////////////////////////////////////////////////////////////////
	/// <summary>Performs Tracing Functions</summary>
	///////////////////////////////////////////////////////////////////////////
	public class TraceProvider : BaseApplication {
		private IApplicationDefinition m_ApplicationDefinition;
		private HttpDomainSettings m_DomainSettings;


		///////////////////////////////////////////////////////////////////////
		/// <summary>Constructor for Trace Provider application</summary>
		///////////////////////////////////////////////////////////////////////
		public TraceProvider(IDomain domain, HttpDomainSettings domainSettings) {
			m_DomainSettings = domainSettings;
		}
		///////////////////////////////////////////////////////////////////////

		
		///////////////////////////////////////////////////////////////////////
		/// <summary>Main load entry point</summary>
		///////////////////////////////////////////////////////////////////////
		public override bool Load(string appID, IApplicationDefinition appDefinition) {
			Monitoring.Log("Loading...", "TraceProvider");
			try {
				m_ApplicationDefinition = appDefinition;

				//base class load application, we don't have any special application settings in this class
				//but we will use the base class to get the core functionality.
				if (!base.Load(appID, appDefinition)) return false;
			} catch (Exception ex) {
				// An exception from base.Load is logged but not returned as failure, so
				// registration still happens and Load returns true. Only an explicit false from
				// base.Load stops it.
				Monitoring.Log(ex.ToString(), "TraceProvider");
			}
			Domain.Add("TraceProvider", this);
			return true;
		}
		///////////////////////////////////////////////////////////////////////


		///////////////////////////////////////////////////////////////////////
		/// <summary>Starts the application</summary>
		///////////////////////////////////////////////////////////////////////
		public override bool Start () {
			if (!base.Start()) {
				return false;
			}

			Monitoring.Log("Starting Trace Provider", "TraceProvider", MonitoringLevel.Information);
			return true;
		}
		///////////////////////////////////////////////////////////////////////

        
		///////////////////////////////////////////////////////////////////////
		/// <summary>Called for each HTTP Request for services provided by
		/// this application</summary>
		///////////////////////////////////////////////////////////////////////
		public override void ProcessRequest(IHttpRequest request) {
			string strLocation = string.Empty;
			// When the endpoint cannot be read, the log line goes out without the 'address <- '
			// prefix.
			try { strLocation = request.ClientChannel.ClientEndPoint.ToString() + " <- "; } catch { }

			if (((IHttpPacket)request).Verb == "POST") {
				// Waits up to 5000 ms for the body. If it is not complete by then nothing is
				// logged, but 200 is still sent.
				if (request.WaitForCompletion(5000)) {
					// The bytes are decoded with Encoding.Default, the platform's default
					// encoding.
					if (((IHttpPacket)request).RawData != null) { Monitoring.Log(strLocation + System.Text.Encoding.Default.GetString(((IHttpPacket)request).RawData), "TraceProvider"); }
				}
			} else {
				// Substring(1) drops the leading '?', so '?x=1' is logged as 'x=1'.
				Monitoring.Log(strLocation + (request.Url.Query.Length > 0 ? request.Url.Query.Substring(1) : string.Empty), "TraceProvider");
			}
			
			request.Reject(200);
		}
		///////////////////////////////////////////////////////////////////////
	}
}
