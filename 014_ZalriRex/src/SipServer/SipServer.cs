/*
 * Hooks SIP support into the application server as an add-on. OnLoad registers four named type
 * factories and, when the "PerfCountersEnabled" AppDomain flag is true, binds the static counters.
 * OnStart builds the SIP settings from the file path saved in OnLoad, publishes them under
 * "SipSettings" and reloads them. OnStop unregisters the factories and clears that slot. The
 * extended OnLoad also reads an optional "compactheaders" value, and each factory builds a SIP
 * object from a positional activation array.
 */
using System;

using System.Collections;
using System.Collections.Generic;

using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.ApplicationServer.Configuration;

using ZalriRex.Tools.Diagnostics;

namespace ZalriRex.SipServer
{
	public class SipServer : IApplicationServerAddOn2, IApplicationServerAddOn
	{
        /// <summary>
        /// Process-wide counters that other classes, such as the registrar, update directly. Those
        /// callers check the same AppDomain flag before using them.
        /// </summary>
        public static ZalriRex.Tools.Diagnostics.PerformanceCounter SipCallsCounter;
        public static ZalriRex.Tools.Diagnostics.PerformanceCounter ActiveRegistrationCounter;
        public static ZalriRex.Tools.Diagnostics.PerformanceCounter DevicesCounter;        
        public static ZalriRex.Tools.Diagnostics.PerformanceCounter SipConversationsCounter;
        public static ZalriRex.Tools.Diagnostics.PerformanceCounter ActiveTransactionCounter;
        public static ZalriRex.Tools.Diagnostics.PerformanceCounter TransportSenderQueue;
        public static ZalriRex.Tools.Diagnostics.PerformanceCounter TransportReceiverQueue;
        public static ZalriRex.Tools.Diagnostics.PerformanceCounter SipClientTransactionCounter;
        public static ZalriRex.Tools.Diagnostics.PerformanceCounter SipServerTranscationCounter;
        public static ZalriRex.Tools.Diagnostics.PerformanceCounter SipServerQueueLength;

        public static ZalriRex.Tools.Diagnostics.PerformanceCounter ServerTransactionStartedCounter;
        public static ZalriRex.Tools.Diagnostics.PerformanceCounter ClientTransactionStartedCounter;        
        public static ZalriRex.Tools.Diagnostics.PerformanceCounter ServerTransactionCompletedCounter;
        public static ZalriRex.Tools.Diagnostics.PerformanceCounter ClientTransactionCompletedCounter;
        public static ZalriRex.Tools.Diagnostics.PerformanceCounter ServerInviteTransactionsTimerCounter;
        public static ZalriRex.Tools.Diagnostics.PerformanceCounter ServerNonInviteTransactionsTimerCounter;
        public static ZalriRex.Tools.Diagnostics.PerformanceCounter ClientInviteTransactionsTimerCounter;
        public static ZalriRex.Tools.Diagnostics.PerformanceCounter ClientNonInviteTransactionsTimerCounter;


        private static IMonitoring Monitoring;

        private string m_SettingsFile;

        /// <summary>
        /// Reads the monitoring hook from AppDomain data; any failure is ignored and leaves it
        /// null.
        /// </summary>
        static SipServer()
        {
            try
            {
                Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
            }
            catch
            {
            }
        }

		public SipServer()
		{
		}

        /// <summary>
        /// A failure to bind the counters is traced and does not stop loading. The settings path is
        /// only stored here and is first used in OnStart.
        /// </summary>
        public void OnLoad(IApplicationServer mainApplication, string[] args, string settings)
		{
   			mainApplication.RegisterTypeFactory("SipProcessor", new SipProcessorTypeFactory() );
            mainApplication.RegisterTypeFactory("SipRequest", new SipRequestTypeFactory() ); 
            mainApplication.RegisterTypeFactory("SipResponse", new SipResponseTypeFactory() );
            mainApplication.RegisterTypeFactory("SipApplication", new SipProcessorAppTypeFactory() );

            if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as Nullable<bool>).GetValueOrDefault(false))
            {
                try
                {
                    PerformanceCounters.SipInstanceCounters.Bind(typeof(SipServer), "Total", true);
                }
                catch (Exception error)
                {
                    System.Diagnostics.Trace.WriteLine((error.InnerException ?? error).ToString());
                }
			}

			m_SettingsFile = settings;
		}

	    /// <summary>
	    /// With an empty settings path nothing is created and "SipSettings" stays unset. The
	    /// container is built with whatever "ChannelSettings" holds, which is null when that slot
	    /// is empty or holds another type.
	    /// </summary>
	    public void OnStart(IApplicationServer mainApplication)
		{
            if (!string.IsNullOrEmpty(m_SettingsFile))
            {
                SipSettingsContainer settings = new SipSettingsContainer(m_SettingsFile, AppDomain.CurrentDomain.GetData("ChannelSettings") as ChannelSettingsContainer);
                AppDomain.CurrentDomain.SetData("SipSettings", settings);
                // Reading the file creates the SIP domains, and with them their processors.
                settings.Reload();
            }
		}

	    public void OnStop(IApplicationServer mainApplication)
		{
			mainApplication.UnregisterTypeFactory("SipProcessor");
            mainApplication.UnregisterTypeFactory("SipRequest");
            mainApplication.UnregisterTypeFactory("SipResponse");
            mainApplication.UnregisterTypeFactory("SipApplication");
            AppDomain.CurrentDomain.SetData("SipSettings", null);
        }

#region IApplicationServerAddOn2 Members

	    /// <summary>
	    /// Runs the basic load first. "compactheaders" is parsed with bool.TryParse, so only "true"
	    /// or "false" in any case has an effect. An empty or unparsable value leaves the static
	    /// flag unchanged, and that flag applies to all settings containers.
	    /// </summary>
	    public void OnLoad(IApplicationServer mainApplication, string[] args, string settings, IDictionary<string, string> extraSettings)
	    {
	        OnLoad(mainApplication, args, settings);

	        if ((extraSettings != null) && extraSettings.ContainsKey("compactheaders"))
	        {
	            string compactHeadersString = extraSettings["compactheaders"];
                if (!string.IsNullOrEmpty(compactHeadersString))
                {
                    bool compactHeadersFlag = false;

                    if (bool.TryParse(compactHeadersString, out compactHeadersFlag))
                    {
                        SipSettingsContainer.CompactHeaders = compactHeadersFlag;
                    }
                }
	        }
	    }

#endregion

    }

	public class SipProcessorTypeFactory : IApplicationServerTypeFactory
	{
		public Type GetRealType()
		{
			return typeof(SipProcessor);
		}

		/// <summary>
		/// Expects an IDomain at index 0 and SipServerSettings at index 1. The "as" casts pass null
		/// for elements of other types, and a shorter array throws IndexOutOfRangeException.
		/// </summary>
		public object CreateInstance(object[] activationData)
		{
			return new SipProcessor(activationData[0] as IDomain, activationData[1] as SipServerSettings);
		}
	}

    public class SipRequestTypeFactory : IApplicationServerTypeFactory
    {
        public System.Type GetRealType()
        {
            return typeof(SipRequest);
        }

        public object CreateInstance(object[] activationData)
        {
            return new SipRequest(activationData[0] as IClientChannel, activationData[1] as IDomainTypeProvider);            
        }
    }

    public class SipResponseTypeFactory : IApplicationServerTypeFactory
    {
        public System.Type GetRealType()
        {
            return typeof(SipResponse);
        }

        /// <summary>
        /// The type of the first element chooses the constructor. A SipRequest gives a reply to
        /// that request with the status at index 1; anything else is treated as a client channel
        /// and type provider.
        /// </summary>
        public object CreateInstance(object[] activationData)
        {
            if (activationData[0] is SipRequest)
            {
                return new SipResponse(activationData[0] as SipRequest, activationData[1] as SipResponse.ResponseStatus);
            }

            return new SipResponse(activationData[0] as IClientChannel, activationData[1] as IDomainTypeProvider);
        }
    }

	public class SipProcessorAppTypeFactory : IApplicationServerTypeFactory
	{
		public Type GetRealType()
		{
			return typeof(SipHttpApplication);
		}

		/// <summary>
		/// Ignores the activation data.
		/// </summary>
		public object CreateInstance(object[] activationData)
		{
			return new SipHttpApplication();
		}
	}

}
