/*
 * Plugs an HTTP layer into an application server host by registering named type factories with it
 * and building a settings container from a given or default http.config path. The container is
 * shared through the AppDomain data slot "HttpSettings" rather than a field, so OnLoad must run
 * before OnStart and OnStop. OnStart reloads the settings and reads each preloaded application,
 * raising a critical alert when one is null. OnStop unloads the applications the settings created,
 * unregisters the same factory names and clears the slot. The factory classes turn positional
 * activation-data arrays into processors, requests and responses.
 */
using System;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Diagnostics;
using System.Configuration.Install;

using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;
using static ZalriRex.ApplicationServer.Diagnostics.PerformanceCounters;

namespace ZalriRex.HttpServer
{
    /// <summary>
    /// Installer tools that honour RunInstaller run this class; its one contribution is the HTTP
    /// performance counter installer.
    /// </summary>
    [RunInstaller( true )]
    public class HttpServerInstaller : Installer
    {
        public HttpServerInstaller()
        {
            Installers.Add( HttpCounters.Installer );
        }
    }

    public abstract class HttpApplication : BaseApplication
    {
        public override void ProcessRequest( IHttpRequest request )
        {
            // The cast throws InvalidCastException for any IHttpRequest that is not an
            // HttpRequest, so subclasses only ever see the concrete type.
            ProcessRequest( (HttpRequest)request );
        }

        public abstract void ProcessRequest( HttpRequest request );
    }

    public class HttpServer : IApplicationServerAddOn
    {
        /// <summary>
        /// Static and filled once by the type initializer from AppDomain data; any failure there is
        /// swallowed, leaving it null.
        /// </summary>
        private static IMonitoring Monitoring;
        private string m_SettingsFile;

        static HttpServer()
        {
            try
            {
                // `as` yields null both when the slot is missing and when it holds another type.
                Monitoring = AppDomain.CurrentDomain.GetData( "Monitoring" ) as IMonitoring;
            }
            catch
            {}
        }

        public HttpServer()
        {}

        public void OnLoad( IApplicationServer mainApplication, string[] args, string settings )
        {
            mainApplication.RegisterTypeFactory( "HttpProcessor", new HttpProcessorTypeFactory() );
            mainApplication.RegisterTypeFactory( "HttpRequest", new HttpRequestTypeFactory() );
            mainApplication.RegisterTypeFactory( "HttpResponse", new HttpResponseTypeFactory() );
            mainApplication.RegisterTypeFactory( "StaticFile", new ZalriRex.ApplicationServer.Applications.StaticFileTypeFactory() );
            mainApplication.RegisterTypeFactory( "ClientCheck", new ZalriRex.ApplicationServer.Applications.ClientCheckTypeFactory() );
            mainApplication.RegisterTypeFactory( "BlackList", new ZalriRex.ApplicationServer.Applications.BlackListProviderTypeFactory() );
            mainApplication.RegisterTypeFactory( "Trace", new ZalriRex.ApplicationServer.Applications.TraceProviderTypeFactory() );
            mainApplication.RegisterTypeFactory( "DynamicFile", new ZalriRex.ApplicationServer.Applications.DynamicFileTypeFactory() );

            // `as bool?` gives null for missing or non-bool data, so counters bind only when the
            // flag is exactly true.
            if( ( AppDomain.CurrentDomain.GetData( "PerfCountersEnabled" ) as bool? ) == true )
            {
                try
                {
                    HttpCounters.Bind( typeof(HttpServer) );
                }
                catch( Exception ex1 )
                {
                    // Writes the inner exception when there is one, so a wrapping exception shows
                    // its cause; a binding failure does not stop the load.
                    Trace.WriteLine( (ex1.InnerException ?? ex1).ToString() );
                }
            }

            m_SettingsFile = settings;

            if( string.IsNullOrEmpty( m_SettingsFile ) )
            {
                // With no settings argument the file sits beside the entry executable, e.g.
                // bin\host.exe gives bin\http.config.
                m_SettingsFile = Path.Combine( Path.GetDirectoryName( Assembly.GetEntryAssembly().Location ), "http.config" );
            }

            HttpSettingsContainer oSettings = new HttpSettingsContainer( m_SettingsFile, mainApplication );
            AppDomain.CurrentDomain.SetData( "HttpSettings", oSettings );
        }

        public void OnStart( IApplicationServer mainApplication )
        {
            HttpSettingsContainer oSettings = AppDomain.CurrentDomain.GetData( "HttpSettings" ) as HttpSettingsContainer;
            // `as` gives null if OnLoad never stored the container, and Reload would then throw;
            // reloading here picks up settings changed since load.
            oSettings.Reload( mainApplication );

            foreach( HttpDomainSettings oDomain in oSettings.Domains )
            {
                foreach( HttpApplicationSettings oApplication in oDomain.Applications )
                {
                    if( oApplication.Preload == true )
                    {
                        try
                        {
                            // Reading Application is the preload step. A null result is reported
                            // as a critical alert and any exception is logged; neither stops the
                            // loop over the remaining applications.
                            if( oApplication.Application == null )
                            {
                                Monitoring.Alert( string.Format( "Error starting application {0}", oApplication.ApplicationID ), MonitoringLevel.Critical );
                            }
                        }
                        catch( Exception ex )
                        {
                            Monitoring.Log( ex );
                        }
                    }
                }
            }
        }
        
        public void OnStop( IApplicationServer mainApplication )
        {
            HttpSettingsContainer oSettings = AppDomain.CurrentDomain.GetData( "HttpSettings" ) as HttpSettingsContainer;

            if( oSettings != null )
            {
                foreach( HttpDomainSettings oDomain in oSettings.Domains )
                {
                    foreach( HttpApplicationSettings oApplication in oDomain.Applications )
                    {
                        try
                        {
                            // Only applications whose settings report that they created the
                            // instance are unloaded; each failure is logged and the loop goes on.
                            if( oApplication.IsApplicationCreator == true )
                            {
                                oApplication.Application.Unload();
                            }
                        }
                        catch( Exception ex )
                        {
                            Monitoring.Log( ex );
                        }
                    }
                }
            }

            // These names mirror those registered in OnLoad, so a later OnLoad can register them
            // again.
            mainApplication.UnregisterTypeFactory( "HttpProcessor" );
            mainApplication.UnregisterTypeFactory( "HttpRequest" );
            mainApplication.UnregisterTypeFactory( "HttpResponse" );
            mainApplication.UnregisterTypeFactory( "StaticFile" );
            mainApplication.UnregisterTypeFactory( "ClientCheck" );
            mainApplication.UnregisterTypeFactory( "BlackList" );
            mainApplication.UnregisterTypeFactory( "Trace" );
            mainApplication.UnregisterTypeFactory( "DynamicFile" );

            // Clearing the slot means an OnStart without a fresh OnLoad finds no container.
            AppDomain.CurrentDomain.SetData( "HttpSettings", null );
        }
    }

    public class HttpProcessorTypeFactory : IApplicationServerTypeFactory
    {
        public HttpProcessorTypeFactory()
        {}

        public Type GetRealType()
        {
            return typeof(HttpProcessor);
        }

        public object CreateInstance( object[] activationData )
        {
            // Expects [0] a domain and [1] its settings; `as` passes null for a wrong type, and an
            // array shorter than two throws IndexOutOfRangeException.
            return new HttpProcessor( activationData[0] as IDomain, activationData[1] as HttpDomainSettings );
        }
    }

    public class HttpRequestTypeFactory : IApplicationServerTypeFactory
    {
        public HttpRequestTypeFactory()
        {}

        public Type GetRealType()
        {
            return typeof(HttpRequest);
        }

        public object CreateInstance( object[] activationData )
        {
            // Expects [0] the client channel and [1] the domain type provider; wrong types arrive
            // as null.
            return new HttpRequest(activationData[0] as IClientChannel, activationData[1] as IDomainTypeProvider);
        }
    }

    public class HttpResponseTypeFactory : IApplicationServerTypeFactory
    {
        public HttpResponseTypeFactory()
        {}

        public Type GetRealType()
        {
            return typeof(HttpResponse);
        }

        public object CreateInstance( object[] activationData )
        {
            // Two call shapes: a channel first builds a response with a type provider, otherwise
            // [0] is taken as the request. Convert.ToInt32 accepts the optional [1] as a number or
            // numeric string, so 404 and "404" both give 404.
            if( activationData[0] is IClientChannel )
            {
                return new HttpResponse( activationData[0] as IClientChannel, activationData[1] as IDomainTypeProvider );
            }
            else
            {
                if( activationData.Length > 1 )
                {
                    return new HttpResponse( activationData[0] as HttpRequest, Convert.ToInt32( activationData[1] ) );
                }
                else
                {
                    return new HttpResponse( activationData[0] as HttpRequest );
                }
            }
        }
    }
}
