/*
 * Routes incoming HTTP requests for one domain to the application whose settings match the first
 * URL path segment, and answers some requests itself. ProcessRequest resolves those settings,
 * authenticates, logs, handles global query requests when no application matches, applies CORS,
 * verb and origin rules, then creates or finds the session and checks it. It finally either parks
 * an event-polling request or hands the request to the bound application. Sessions live in a
 * session master created from the domain settings and are indexed first by the application's
 * SessionID group, then by session id. Held event requests are answered later through
 * RespondEventRequest, which the session calls back with the events it has queued.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.ApplicationServer.Formatting;
using System.Collections.Generic;

namespace ZalriRex.HttpServer
{
  /// <summary>
  /// Acts as the per-domain request dispatcher; the same domain settings and session master serve
  /// every application in the domain.
  /// </summary>
  public class HttpProcessor : IApplication
  {
    /// <summary>
    /// Shared by all instances and filled once by the static constructor; every logging and alert
    /// call in this class goes through it.
    /// </summary>
    private static IMonitoring Monitoring;

    /// <summary>
    /// Used both to set the session cookie on cookie-based sessions and to expire it when a session
    /// cannot be found.
    /// </summary>
    public const string SessionCookieName = "zalrirexhttpserversessionid";
    /// <summary>
    /// Splitting on both '?' and '&amp;' lets the raw query, which keeps its leading '?', be split
    /// in one step without stripping it first.
    /// </summary>
    static char[] m_EventQuerySeparator = new char[] { '?', '&' };

    private IDomain m_Domain;

    private HttpDomainSettings m_DomainSettings;
    /// <summary>
    /// Indexed by an application's SessionID to get its group of sessions, and that group is
    /// indexed by session id to get one session.
    /// </summary>
    private ISessionMaster m_SessionMaster;

    /// <summary>
    /// Reads the monitoring object stored in the AppDomain data under "Monitoring"; any failure is
    /// swallowed and leaves the field null.
    /// </summary>
    static HttpProcessor()
    {
      try
      {
        Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
      }
      catch
      {
      }
    }
    public HttpProcessor(IDomain domain, HttpDomainSettings domainSettings)
    {
      m_Domain = domain;
      m_DomainSettings = domainSettings;
      // The session type must have a public parameterless constructor; if it does not implement
      // ISessionMaster the as-cast gives null.
      m_SessionMaster = Activator.CreateInstance(m_DomainSettings.SessionType) as ISessionMaster;
      // Only session masters of the extended interface receive the configured events queue limit;
      // plain ones keep their own behaviour.
      if (m_SessionMaster is ISessionMaster2)
      {
        ((ISessionMaster2)m_SessionMaster).MaxEventsQueueLength = m_DomainSettings.MaxEventsQueueLength;
      }
      // A missing session master is only alerted, not thrown, so the processor is still built and
      // later session lookups depend on it.
      if (m_SessionMaster == null)
      {
        Monitoring.Alert(string.Format("HTTP processor for domain {0} is missing session master", m_DomainSettings.Key), MonitoringLevel.Critical);
      }
    }

    #region IApplication Interface Members
    public bool Load(string appID, IApplicationDefinition appDefinition)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public bool Start()
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public bool Unload()
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public void Add(string key, string value)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public void Remove(string key)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public string this[string key]
    {
      get
      {
        throw new Exception("The method or operation is not implemented.");
      }
      set
      {
        throw new Exception("The method or operation is not implemented.");
      }
    }

    public string ApplicationID
    {
      get
      {
        throw new Exception("The method or operation is not implemented.");
      }
    }

    /// <summary>
    /// Returns the domain given to the constructor; the service listing uses its DomainId to build
    /// per-domain data keys and reads "AdminAccess" from it.
    /// </summary>
    public IDomain Domain
    {
      get
      {
        return m_Domain;
      }
    }

    public NameValueCollection Settings
    {
      get
      {
        throw new Exception("The method or operation is not implemented.");
      }
    }

    public virtual bool Authorize(System.Net.NetworkCredential credential, IHttpSession session)
    {
      throw new Exception("The method or operation is not implemented.");
    }
    public virtual System.Net.NetworkCredential GetCredential(string userName, IHttpSession session)
    {
      throw new Exception("The method or operation is not implemented.");
    }
    /// <summary>
    /// Used as the callback handed to SetEventRequest, so it runs when the session has events or
    /// gives up on a held poll. The date, no-cache and Expires headers stop clients and proxies
    /// from reusing an old poll answer.
    /// </summary>
    private void RespondEventRequest(IHttpRequest request, IHttpSessionEvent[] sessionEvents)
    {
      if (request != null)
      {
        string date = DateTime.Now.ToString("r");
        request.Response.Headers.Add("Date", date);
        request.Response.Headers.Add("Cache-Control", "no-cache");
        request.Response.Headers.Add("Expires", date);
        // With no events the held poll is closed with an empty 200, so the client simply polls
        // again.
        if (sessionEvents == null)
        {
          request.Reject(200);
        }
        else
        {
          // Binary output goes into a pooled formatter; other formats go into a plain byte array
          // sized from each event's own byte count.
          if (request.Session.SessionEventFormat == HttpSessionEventFormat.Binary)
          {
            request.Response.Headers.Add("Content-Type", "application/octet-stream");
            DataFormatter buffer = DataFormatter.GetFromPool();
            try
            {
              // The count is written as two bytes, high byte first, and saturates at 65535; for
              // example 300 events give 0x012C, written as bytes 1 and 44.
              ushort count = (ushort)(sessionEvents.Length > 65535 ? 65535 : sessionEvents.Length);
              buffer.WriteByte((byte)(count >> 8));
              buffer.WriteByte((byte)(count));
              foreach (IHttpSessionEvent sessionEvent in sessionEvents)
              {
                sessionEvent.Format(HttpSessionEventFormat.Binary, buffer);
              }

              // Use alternate response send approach for potentially long transfers
              if (buffer.Length >= 300 && request.Response is HttpResponse)
              {
                Stream s = ((HttpResponse)request.Response).GetResponseStream(false, true);
                s.Write(buffer.UnderlyingBuffer, 0, (int)buffer.Length);
                s.Close();
              }
              else
              {
                request.Response.SendBuffer(buffer.UnderlyingBuffer, (int)buffer.Length);
              }
            }
            finally
            {
              // The pooled formatter is returned even if formatting or sending throws, so its
              // underlying buffer must not be kept past this point.
              DataFormatter.ReleaseToPool(buffer);
            }
          }
          else
          {
            request.Response.Headers.Add("Content-Type", "text/plain");
            // The buffer starts at 512 bytes per event and grows only when an event's announced
            // size would not fit.
            byte[] buffer = new byte[sessionEvents.Length * 512];
            int length = 0;

            foreach (IHttpSessionEvent sessionEvent in sessionEvents)
            {
              int expectedLength = sessionEvent.GetFormattedByteCount(request.Session.SessionEventFormat);
              if (length + expectedLength > buffer.Length)
              {
                // The new size is rounded up to the next multiple of 5000; with 1000 bytes used
                // and a 600 byte event, 1600 / 5000 = 0, plus 1, gives a 5000 byte buffer.
                byte[] buffer2 = new byte[((length + expectedLength) / 5000 + 1) * 5000];
                if (length > 0)
                {
                  Buffer.BlockCopy(buffer, 0, buffer2, 0, length);
                }
                buffer = buffer2;
              }
              // Format writes at the current offset and returns the bytes written, so length
              // always marks the end of the valid data.
              length += sessionEvent.Format(request.Session.SessionEventFormat, buffer, length);
            }

            // Use alternate response send approach for potentially long transfers
            if (length >= 300 && request.Response is HttpResponse)
            {
              Stream s = ((HttpResponse)request.Response).GetResponseStream(false, true);
              s.Write(buffer, 0, length);
              s.Close();
            }
            else
            {
              request.Response.SendBuffer(buffer, length);
            }
          }
        }
      }
    }
    /// <summary>
    /// Answers a grouped-events poll by collecting, into one text reply, the pending events of
    /// every session in this application's group that carries a non-null "agent" entry and asks for
    /// grouped events.
    /// </summary>
    public void ProcessGroupEventsRequest(HttpApplicationSettings settings, IHttpRequest request)
    {
      // Without a session group name there is no group to scan, so the request gets a 404.
      if (settings.SessionID == null)
      {
        request.Reject(404);
        return;
      }

      // The capacity is a guess of 500 characters per session in the group, to limit regrowth
      // while appending.
      StringBuilder buffer = new StringBuilder(m_SessionMaster[settings.SessionID].Count * 500);
      foreach (IHttpSession testSession in m_SessionMaster[settings.SessionID])
      {
        HttpSession session = testSession as HttpSession;
        if (session != null && session.ContainsKey("agent") && session["agent"] != null && session.WantsGroupedEvents)
        {
          // Each selected session's block starts with a "session=<id>" line so the client can
          // split the shared reply by session.
          buffer.Append("session=").AppendLine(session.SessionID);
          // Polling on a session's behalf keeps it alive, as its own polls would.
          session.RefreshTimeout();
          if (buffer.Length > 0)
          {
            // Format events in a non-typical format regardless of preferences
            session.SendEvents(HttpSessionEventFormat.Text, buffer);
          }
        }
      }

      // The whole text is sent in one reply only after every session has been visited.
      request.Response.SendText(buffer.ToString(), ".txt");
    }
    // Process a server request
    public void ProcessRequest(IHttpRequest request)
    {
      // Get request specific data
      HttpRequest httpRequest = request as HttpRequest;
      // Settings cached on the request by an earlier pass (see IsAuthorized and the dispatch
      // below) are reused instead of being resolved again from the URL.
      HttpApplicationSettings settings = null;
      if (httpRequest != null && httpRequest.ApplicationSettings != null)
      {
        settings = httpRequest.ApplicationSettings;
      }
      else
      {
        string applicationId = string.Empty;
        // Url.Segments for "/app/page" is "/", "app/", "page", so the second segment with its
        // trailing slash removed gives "app"; a bare "/" leaves the id empty.
        if (request.Url.Segments.Length > 1)
        {
          applicationId = request.Url.Segments[1];
          int length = applicationId.Length;
          if (length > 0 && applicationId[length - 1] == '/')
          {
            applicationId = applicationId.Remove(length - 1);
          }
        }
        // An unknown or empty application id yields null settings, which later routes the request
        // to the global query handling.
        settings = m_DomainSettings.GetApplicationSettings(applicationId);
      }

      // Perform authentication
      IAuthenticationProvider authenticationProvider = m_DomainSettings.AuthenticationProvider;
      IHttpSession session = null;
      // Any exception during authentication is swallowed, so the request carries on
      // unauthenticated and may be challenged at the authorization step below.
      try
      {
        if (authenticationProvider != null)
        {
          // The provider's result is stored on the concrete request; a null user means no
          // credentials were accepted.
          httpRequest.User = authenticationProvider.Authenticate(request);
          if (httpRequest.User != null)
          {
            httpRequest.SetUserName(httpRequest.User.UserAccount);
            // Only session-based applications take their session id from the authenticated user.
            if (settings != null && !settings.SessionLess)
            {
              string sessionId = httpRequest.User.SessionId;
              if (!string.IsNullOrEmpty(request.SessionID))
              {
                // A client-sent session id that differs from the one bound to the authenticated
                // user is refused with whatever status the provider's challenge returns.
                if (request.SessionID != sessionId)
                {
                  // Some sort of problem
                  Monitoring.Log("Session id " + request.SessionID + " does not match authentication id " + sessionId + " in " + request.Verb + " " + httpRequest.RawURL, "Authentication31");
                  request.Reject(authenticationProvider.RequestAuthentication(request));
                  return;
                }
                else
                {
                  // A matching client-sent id is accepted but raises an alert, since the
                  // authenticated user already carries it.
                  Monitoring.Alert("Session id " + request.SessionID + " transmitted the old way in " + request.Verb + " " + httpRequest.RawURL, "Authentication31");
                }
              }
              else
              {
                // With no client-sent id, the request takes the session id bound to the
                // authenticated user.
                httpRequest.SetSessionId(sessionId);
              }
            }
          }
        }
      }
      catch
      {
      }

      // A session is only looked up for session-based applications when the request carries an id;
      // sessionless applications and requests without an id leave it null.
      if (settings != null && session == null && !settings.SessionLess && !string.IsNullOrEmpty(request.SessionID))
      {
        session = m_SessionMaster[settings.SessionID][request.SessionID];
      }

      // Log the request
      if (settings == null || settings.DebugMode)
      {
        if (httpRequest != null && settings != null)
        {
          httpRequest.DebugLevel = settings.DebugLevel;
        }
        try
        {
          // Above debug level 1 the monitoring lock is held across the summary, header and body
          // lines, and released in the finally block even if logging throws.
          if (settings != null && settings.DebugLevel > 1)
          {
            Monitoring.EnterLock();
          }
          
          string clientSignature = (request.ClientChannel.ClientEndPoint == null ? "disconnected" : request.ClientChannel.ClientEndPoint.ToString());
          if (session == null)
          {
            // Requests without a found session show the client-sent id in braces, or a
            // placeholder; requests with a session show its id in square brackets.
            Monitoring.Log(clientSignature + " " + (request.User == null ? "N/A" : request.User.UserAccount) + " {" + 
              (string.IsNullOrEmpty(request.SessionID) ? " --- no session identifier ---  " : request.SessionID) + "} "
              + request.Verb + " " + request.RawURL, "HttpServer <--", MonitoringLevel.Information);
          }
          else
          {
            Monitoring.Log(clientSignature + " " + (request.User == null ? "N/A" : request.User.UserAccount) + " [" + session.SessionID + "] " + request.Verb + " " + request.RawURL, "HttpServer <--", MonitoringLevel.Information);
          }
          if (settings != null && settings.DebugLevel > 1)
          {
            for (int i = 0; i < request.Headers.Count; i++)
            {
              // The authorization header is the only one left out of the header dump.
              if (!request.Headers[i].Name.Equals("authorization", StringComparison.OrdinalIgnoreCase))
              {
                Monitoring.Log(request.Headers[i].Name + ": " + request.Headers[i].Value, "\t\t", MonitoringLevel.Information);
              }
            }
            // The POST body is logged only if the request finishes receiving within the given
            // wait; it is decoded as UTF-8 and logged one line at a time with carriage returns
            // removed.
            if (request.Verb == "POST" && request.WaitForCompletion(100) && request.RawData != null)
            {
              Monitoring.Log("", "\t\t", MonitoringLevel.Information);
              foreach (string str in Encoding.UTF8.GetString(request.RawData).Replace("\r", "").Split('\n'))
              {
                Monitoring.Log(str, "\t\t", MonitoringLevel.Information);
              }
            }
          }
        }
        catch (Exception ex)
        {
          Monitoring.Log(ex);
        }
        finally
        {
          if (settings != null && settings.DebugLevel > 1)
          {
            Monitoring.LeaveLock();
          }
        }
      }

      // With no matching application, only a bare root URL with a query is treated as a global
      // request; otherwise the domain's default application, if any, receives a redirect.
      if (settings == null)
      {
        // Determine "global" requests
        if (request.Url.Segments.Length <= 1 && !string.IsNullOrEmpty(request.Url.Query))
        {
          // The query's leading '?' is dropped and each pair is split at its first '=' only, so
          // values may contain further '=' signs.
          foreach (string kvp in request.Url.Query.Substring(1).Split(new char[] { '&' }))
          {
            string[] factor = kvp.Split(new char[] { '=' }, 2);
            if (factor[0].Equals("service", StringComparison.OrdinalIgnoreCase))
            {
              NameValueCollection services = null;
              // "service" with no value lists every service of the domain; "service=x" lists only
              // the service with id x, and an unknown id gives nothing to list.
              if (factor.Length == 1 || string.IsNullOrEmpty(factor[1]))
              {
                services = m_DomainSettings.GetServices();
              }
              else
              {
                // Request for a single service - retrieve the application settings for that service
                settings = m_DomainSettings.GetApplicationSettingsByServiceId(factor[1]);
                if (settings != null)
                {
                  services = new NameValueCollection();
                  services.Add(factor[1], settings.ApplicationID);
                }
              }

              // Respond with a list of services
              if (services != null)
              {
                request.Response.Headers.Add("Content-Type", "text/xml");
                // The listing is written straight to the response stream as UTF-8 XML: a services
                // root with domain attributes, then one service element per entry.
                XmlTextWriter writer = new XmlTextWriter(request.Response.GetResponseStream(), Encoding.UTF8);
                writer.WriteStartDocument(true);
                writer.WriteStartElement("services");
                writer.WriteAttributeString("id", m_DomainSettings.Key);
                writer.WriteAttributeString("name", m_DomainSettings.Name);
                object ostate;
                // All these attributes share one try block, so if one stored value has an
                // unexpected type the remaining attributes of this block are skipped without
                // error.
                try
                {
                  ostate = AppDomain.CurrentDomain.GetData("6829ac25-11a3-47ee-8911-9000b0719775");
                  if (ostate != null)
                  {
                    // The product attribute takes one of two fixed labels, chosen by whether the
                    // stored integer flags are zero, and the flags are written as well.
                    string product = "NCS";
                    int flags = (int)ostate;
                    if (flags == 0)
                      product = "EXPRESS";
                    writer.WriteAttributeString("product", product);
                    writer.WriteAttributeString("flags", flags.ToString());
                  }
                  ostate = AppDomain.CurrentDomain.GetData("AE9DC8CF-70A9-4EB9-ABAD-826F78B91B37"); // Determine the running mode
                  if (ostate != null)
                  {
                    writer.WriteAttributeString("mode", (string)ostate);
                  }
                  ostate = AppDomain.CurrentDomain.GetData("43DD2D01-7764-4E8B-829A-BE34F0248E72"); // Determine if running in a demo mode 
                  if (ostate != null && (bool)ostate)
                  {
                    writer.WriteAttributeString("demo", "true");
                  }
                  // Per-domain values are stored under the domain id followed by a fixed suffix,
                  // so each domain reads only its own entries.
                  ostate = AppDomain.CurrentDomain.GetData(Domain.DomainId + "1C551092-A59B-4ED8-B38D-EF4CE5795A35"); // Determine maximum number of campaigns
                  if (ostate != null)
                  {
                    writer.WriteAttributeString("maxCampaigns", ((int)ostate).ToString());
                  }
                  ostate = AppDomain.CurrentDomain.GetData(Domain.DomainId + "CDC0503D-11A1-41C4-9A4E-7C35A30FB7A4"); // Determine hidden elements
                  if (ostate != null)
                  {
                    writer.WriteAttributeString("hiddenElements", ostate.ToString());
                  }
                  ostate = AppDomain.CurrentDomain.GetData(Domain.DomainId + "A4523D7E-7B50-4249-9580-05C30CED7E42"); // Default number format
                  if (ostate != null)
                  {
                    writer.WriteAttributeString("defaultNumberFormat", ostate.ToString());
                  }
                  ostate = AppDomain.CurrentDomain.GetData(Domain.DomainId + "E362A3BF-CB0D-4D18-846E-9863B16F72FE"); // Phone auto creation mode
                  if (ostate != null)
                  {
                    writer.WriteAttributeString("phoneAutoCreationMode", ostate.ToString());
                  }
                  ostate = AppDomain.CurrentDomain.GetData(Domain.DomainId + "177449A4-3EF5-40EF-B599-FBFC949D84DE"); // Phone Short code pattern
                  if (ostate != null)
                  {
                    writer.WriteAttributeString("phoneShortCodePattern", ostate.ToString());
                  }
                  ostate = AppDomain.CurrentDomain.GetData(Domain.DomainId + "3BFC082E-FF6C-4843-B6E2-997CE1E07725"); // Backward compatibility mode
                  if (ostate != null)
                  {
                    writer.WriteAttributeString("backwardCompatibilityLevel", ostate.ToString());
                  }
                  ostate = AppDomain.CurrentDomain.GetData(Domain.DomainId + "21557486-660D-477A-9F5E-8E602EBF78E9"); // Softphone
                  if (ostate != null)
                  {
                    writer.WriteAttributeString("softphone", "true");
                  }
                  ostate = AppDomain.CurrentDomain.GetData(Domain.DomainId + "EF17CEC6-EAD0-4C56-A64D-0AC7837A6C38"); // Softphone Registration Domain
                  if (ostate != null)
                  {
                    writer.WriteAttributeString("softphoneregistrationdomain", ostate as string);
                  }
                }
                catch
                {
                }
                try
                {
                  object oValidity = AppDomain.CurrentDomain.GetData("a28fc234-5071-43a0-a99c-e88e2b9f0b40");
                  if (oValidity != null)
                  {
                    DateTime validity = (DateTime)oValidity;
                    // The validity date is written in the sortable "s" pattern, for example
                    // 2000-01-31T13:45:00.
                    writer.WriteAttributeString("validity", validity.ToString("s"));
                  }
                }
                catch { }
                try
                {
                  // Each stored count found adds a space and its value; Trim removes the leading
                  // space, so counts 10 and 5 give "10 5", and none at all gives an empty
                  // attribute.
                  string license = "";
                  ostate = AppDomain.CurrentDomain.GetData("8cd641ba-dde5-4f42-a760-fb21f5e81773"); // license seats
                  if (ostate != null)
                  {
                    license += " " + ((int)ostate).ToString();
                  }
                  ostate = AppDomain.CurrentDomain.GetData("409ae92b-4de5-40c2-888e-46d056c2dc5f"); // license medium
                  if (ostate != null)
                  {
                    license += " " + ((int)ostate).ToString();
                  }
                  ostate = AppDomain.CurrentDomain.GetData("afa548af-59a1-4205-b15f-24a4331b7f31"); // license full
                  if (ostate != null)
                  {
                    license += " " + ((int)ostate).ToString();
                  }
                  ostate = AppDomain.CurrentDomain.GetData("e143e5dc-4905-473e-8997-bffaccf4a8e5"); // license monitoring
                  if (ostate != null)
                  {
                    license += " " + ((int)ostate).ToString();
                  }
                  ostate = AppDomain.CurrentDomain.GetData("b0d5a88f-70f4-47f7-ace3-ac3b58e4617d"); // license customer info
                  if (ostate != null)
                  {
                    license += " " + ((int)ostate).ToString();
                  }
                  ostate = AppDomain.CurrentDomain.GetData("40eab658-c5de-4502-8889-c109d2194d2b"); // license sms
                  if (ostate != null)
                  {
                    license += " " + ((int)ostate).ToString();
                  }
                  ostate = AppDomain.CurrentDomain.GetData("69ac5015-05aa-4d2e-839f-1f9ee0a509eb"); // license dialer
                  if (ostate != null)
                  {
                    license += " " + ((int)ostate).ToString();
                  }
                  writer.WriteAttributeString("license", license.Trim());
                }
                catch
                {
                }
                try
                {
                  // Only major, minor and build of the entry assembly's version are shown;
                  // failures, such as having no entry assembly, leave the attribute out.
                  Version version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
                  writer.WriteAttributeString("version", string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build));
                }
                catch
                {
                }

                // Keys are service ids and values are application ids, so each service element
                // links a service to the application that serves it.
                foreach (string key in services.AllKeys)
                {
                  writer.WriteStartElement("service");
                  writer.WriteAttributeString("id", key);

                  // write  extra (optional) settings from service configuration
                  try
                  {
                    // Extra attributes come from the application's settings; any failure skips the
                    // remaining extras of this service but still writes its URL.
                    HttpApplicationSettings settings2 = m_DomainSettings.GetApplicationSettings(services[key]);
                    if (!string.IsNullOrEmpty(settings2.ServiceClientType))
                    {
                      writer.WriteAttributeString("clientType", m_DomainSettings.GetApplicationSettings(services[key]).ServiceClientType);
                    }


                    // Write extra (optional) settings from service configuration
                    object plugInSettings;
                    plugInSettings = settings2.PluginSettings;
                    // Plugin settings are exposed only when their type carries
                    // ClientVisibleAttribute; the admin plugin then supplies the settings text and
                    // its type name.
                    if (plugInSettings != null && plugInSettings.GetType().GetCustomAttribute(typeof(ClientVisibleAttribute)) != null)
                    {
                      // Put ClientVisible part of the plugin configuration to the end of this part

                      try
                      {
                        Admin.AdminAccess aa = Domain["AdminAccess"] as Admin.AdminAccess;
                        if (aa != null)
                        {
                          writer.WriteAttributeString("settings", aa.GetPlugin(settings2.PluginSettings.PluginId).Settings);
                          writer.WriteAttributeString("settingstype", aa.GetPlugin(settings2.PluginSettings.PluginId).ConfigurationAdminPlugin);
                        }
                      }
                      catch
                      {
                      }
                    }
                    if (settings2.Settings != null)
                    {
                      foreach (string property in settings2.Settings.Keys)
                      {
                        // Both prefixes are eight characters long, so Substring(8) turns
                        // "service.color" or "service_color" into the attribute name "color".
                        if (property.StartsWith("service.", StringComparison.OrdinalIgnoreCase) || property.StartsWith("service_", StringComparison.OrdinalIgnoreCase))
                        {
                          writer.WriteAttributeString(property.Substring(8), settings2.Settings[property]);
                        }
                      }
                    }
                  }
                  catch
                  {
                  }
                  // Attributes must all be written before WriteString below, because writing text
                  // closes the element's attribute list.
                  string forwarded = null;
                  try
                  {
                    IHttpHeader fwdHeader = request.Headers["Forwarded"];
                    if (fwdHeader != null)
                    {
                      forwarded = fwdHeader.Value;
                    }
                  }
                  catch
                  {
                  }
                  if (!string.IsNullOrEmpty(forwarded))
                  {
                    string scheme = request.Url.Scheme + "://";
                    string authority = request.Url.Authority;
                    foreach (string pair in forwarded.Replace(" ", "").Replace("\t", "").Split(new char[] { ';' }))
                    {
                      string[] kvs = pair.Split(new char[] { '=' }, 2);
                      if (kvs.Length == 2)
                      {
                        if (!kvs[0].Equals("for", StringComparison.OrdinalIgnoreCase) && !kvs[0].Equals("by", StringComparison.OrdinalIgnoreCase))
                        {
                          if (kvs[0].Equals("proto", StringComparison.OrdinalIgnoreCase))
                          {
                            scheme = kvs[1] + "://";
                          }
                          else if (kvs[0].Equals("host", StringComparison.OrdinalIgnoreCase))
                          {
                            authority = kvs[1];
                          }
                        }
                      }
                    }
                    writer.WriteString((new Uri(scheme + authority + "/" + services[key] + "/")).ToString());
                  }
                  else
                  {
                    // Without a Forwarded header the service URL is resolved against the request
                    // URL, keeping its scheme and authority.
                    writer.WriteString((new Uri(request.Url, "/" + services[key] + "/")).ToString());
                  }
                  writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
                // Closing the writer finishes the XML on the response stream; the return ends
                // processing so nothing else writes to the reply.
                writer.Close();
                return;
              }
            }
            else if (factor[0].Equals("launch", StringComparison.OrdinalIgnoreCase))
            {
              // Request for a single service - retrieve the application settings for that service
              if (factor.Length > 1 && !string.IsNullOrEmpty(factor[1]))
              {
                // "launch=x" redirects to the root of the application serving service x; an
                // unknown id falls through and later gives a 404.
                settings = m_DomainSettings.GetApplicationSettingsByServiceId(factor[1]);
                if (settings != null)
                {
                  // Redirect to the application root
                  request.Redirect((new Uri(request.Url, "/" + settings.ApplicationID + "/")).ToString());
                  return;
                }
              }
            }
            else if (factor[0].Equals("servertime", StringComparison.OrdinalIgnoreCase))
            {
              DateTime now = DateTime.Now;
              // Milliseconds since the Unix epoch in UTC, computed from ticks; a tick is 100 ns,
              // so dividing by TicksPerMillisecond converts to milliseconds.
              long ticks = (now.ToUniversalTime().Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / TimeSpan.TicksPerMillisecond;

              // Measure some delay in
              long delay = 0;
              if (factor.Length > 1 && !string.IsNullOrEmpty(factor[1]))
              {
                DateTime ping = DateTime.Parse(factor[1]);
                // The delay is the server's local time minus the client-sent time, in ticks; a
                // positive value gets a leading "+" in the reply.
                delay = now.Subtract(ping).Ticks;
              }

              // Request for time - respond with time values
              request.Response.SendText(now.ToString("o") + "\r\n" + now.Ticks.ToString() + "\r\n" + ticks.ToString() + "\r\n" + (delay > 0 ? "+" : "") + delay.ToString(), ".txt");
              return;
            }
          }
        }
        else if (!string.IsNullOrEmpty(m_DomainSettings.DefaultApp))
        {
          // A default application containing "://" after its first character is taken as an
          // absolute URL; otherwise it is treated as an application id under this host.
          if (m_DomainSettings.DefaultApp.IndexOf("://") > 0)
          {
            request.Redirect(m_DomainSettings.DefaultApp);
          }
          else
          {
            request.Redirect((new Uri(request.Url, "/" + m_DomainSettings.DefaultApp + "/")).ToString());
          }
          return;
        }

        // This is a legit request for application that is not loaded
        // I.e. we cannot decide if application is not here because it is misspelled
        // or because it is not loaded
        if (settings == null)
        {
          // ApplicationID is not present after processing of settings
          request.Reject(404);
          return;
        }
      }

      // Perform and honor CORS
      if (request.Verb.Equals("OPTIONS", StringComparison.OrdinalIgnoreCase) && request.Headers["Access-Control-Request-Method"] != null)
      {
        // Declare allowed origin
        if (settings.AllowedOrigins.Length > 0)
        {
          // Retrieve max seconds the request could be cached by client
          long maxAge = (long)m_DomainSettings.SessionTimeout.TotalSeconds;
          // The session timeout doubles as the preflight cache lifetime; a zero timeout falls back
          // to 120 seconds. Origin falls back to Host, and with neither the origin is checked as
          // "*".
          var originHeader = request.Headers["origin"] ?? request.Headers["host"];
          if (maxAge == 0)
            maxAge = 120;

          string allowedOrigin;
          if (settings.IsAllowedOrigin(originHeader == null ? "*" : originHeader.Value, out allowedOrigin))
          {
            request.Response.Headers.Add("Access-Control-Allow-Origin", allowedOrigin);
            request.Response.Headers.Add("Access-Control-Allow-Methods", string.Join(",", settings.AllowedVerbs));
            request.Response.Headers.Add("Access-Control-Allow-Headers", string.Join(",", settings.AllowedHeaders));
            request.Response.Headers.Add("Access-Control-Max-Age", maxAge.ToString());
          }
        }

        // A preflight always gets 200 and stops here; a refused origin simply receives no CORS
        // headers.
        request.Reject(200);
        return;
      }

      // Evaluate if application and method are both allowed in configuration
      if (!settings.IsAllowedVerb(request.Verb))
      {
        // A disallowed verb gets 405 with the Allow header listing the verbs this application
        // accepts.
        request.Response.Headers.Add("Allow", string.Join(",", settings.AllowedVerbs));
        request.Reject(405);
        return;
      }

      // Declare allowed origin
      string allowOrigin = null;
      // The allowed origin is only remembered here; it is added to the response later, on both the
      // session-expired path and the normal path.
      if (settings.AllowedOrigins.Length > 0)
      {
        var originHeader = request.Headers["origin"] ?? request.Headers["host"];
        string alloworigin;
        if (settings.IsAllowedOrigin(originHeader == null ? "*" : originHeader.Value, out alloworigin))
        {
          allowOrigin = alloworigin;
        }
        else
        {
          request.Reject(403, "CORS");
          return;
        }
      }
      // Settings can exist with no application instance bound to them; such requests get a 500
      // rather than a null dereference further down.
      if (settings.Application == null)
      {
        // No application bound
        request.Reject(500);
        return;
      }

      // Authorize the request
      if (request.User == null && authenticationProvider != null)
      {
        if (settings == null || settings.ServiceIds.FirstOrDefault((id) => id.Equals("signon", StringComparison.OrdinalIgnoreCase)) == null)
        {
          if (settings == null || settings.Authentication != AuthenticationMode.None)
          {
            Monitoring.Alert("No authorization for " + httpRequest.Verb + " " + httpRequest.RawURL, "Authentication31");
            int res = authenticationProvider.RequestAuthentication(request);
            // A negative result lets the request go on unauthenticated; zero stops it with no
            // further reply here; a positive value is sent as the rejection status.
            if (res >= 0)
            {
              if (res > 0)
                request.Reject(res);
              return;
            }
          }
        }
      }

      // Handle event polling request
      if (request.Url.Segments.Length > 2 && request.Url.Segments[2].StartsWith("__groupevents", StringComparison.OrdinalIgnoreCase))
      {
        ProcessGroupEventsRequest(settings, httpRequest);
        return;
      }
      try
      {
        // This is now responsibility of the calling program to perform authentication and setting (sticky) session

        // Validate session / create new session if necessary
        // Session retrieved here is an internal (protected) session instance
        if (request.Session == null && !settings.SessionLess)
        {
          // A request with an id but no found session is refused below unless the application
          // allows reusing session ids, in which case a new session is created.
          if (!string.IsNullOrEmpty(request.SessionID))
          {
            request.Session = session;

            if (request.Session == null && settings.ReuseSessionId)
            {
              request.Session = m_SessionMaster[settings.SessionID].NewSession(request);
            }
          }
          else
          {
            // Create a new session
            request.Session = m_SessionMaster[settings.SessionID].NewSession(request);
            // The request now carries the id of its new session, as the following ones will.
            if (httpRequest != null && request.Session != null)
              httpRequest.SetSessionId(request.Session.SessionID);
          }

          // Reaching here means a session-based application could not obtain a session for the
          // request.
          if (request.Session == null)
          {
            // This is not for services that authentication against server or for login facility, reject the request
            if (authenticationProvider == null && request.User == null)
            {
              // Remove session cookie
              request.Response.AddCookie(SessionCookieName, "\"\";Path=" + (httpRequest.Url.Segments.Length >= 2 ? (httpRequest.Url.Segments[0] + httpRequest.Url.Segments[1]).TrimEnd('/') : "/") + ";Max-Age=0;Expires=01-Jan-1970 00:00:00 GMT");
            }
            if (!string.IsNullOrEmpty(allowOrigin))
            {
              // The CORS header is added even to this refusal so a cross-origin client can read
              // the redirect or the 403.
              request.Response.Headers.Add("Access-Control-Allow-Origin", allowOrigin);
            }
            if (!string.IsNullOrEmpty(settings.RedirectOnSessionExpired))
            {
              string rurl;
              // The value "." means a resource-based login, and everything before the first dot in
              // the raw URL is used; for example "/app/login.app.html" redirects to "/app/login".
              if (settings.RedirectOnSessionExpired == ".")
              {
                // Resource-based login
                // Expects request to be: {app}/{login}.{app}.{ext}
                int i = request.RawURL.IndexOf('.');
                if (i >= 0)
                {
                  rurl = request.RawURL.Substring(0, i);
                }
                else
                {
                  rurl = request.RawURL;
                }
              }
              else
              {
                string applicationId = string.Empty;
                if (request.Url.Segments.Length > 1)
                {
                  applicationId = request.Url.Segments[1];
                  int length = applicationId.Length;
                  if (length > 0 && applicationId[length - 1] == '/')
                  {
                    applicationId = applicationId.Remove(length - 1);
                  }
                }
                rurl = request.Url.Scheme + @"://" + request.Url.Authority + @"/" + applicationId + settings.RedirectOnSessionExpired;
              }
              request.Redirect(rurl);
            }
            else
            {
              // Without a configured redirect the client gets 403 with reason "EXP".
              request.Reject(403, "EXP");
            }
            return;
          }
        }
        if (!string.IsNullOrEmpty(allowOrigin))
        {
          request.Response.Headers.Add("Access-Control-Allow-Origin", allowOrigin);
        }
        if (request.Session != null)
        {
          // Handle referer header
          // Only referers with same domain are allowed i.e.
          // subdomains are trusted also.
          if (settings.IsMatchRefererNeeded(request.Verb))
          {
            // The referer check applies only to verbs the settings mark as needing it, and then
            // only its authority is compared against the domain's valid domains.
            var refererHeader = request.Headers["Referer"];
            // Referer header is missing respond accordingly
            if (refererHeader == null)
            {
              // A missing Referer is accepted unless the session's stored first referer lies
              // outside the valid domains.
              if (request.Session.ContainsKey("__FirstReferer"))
              {
                var referer = (new Uri(request.Session["__FirstReferer"] as string)).Authority;
                if (!settings.DomainSettings.IsValidDomain(referer))
                {
                  Monitoring.Log("Missing referer while original is " + request.Session["__FirstReferer"] as string, "HTTP Processor");
                  request.Reject(403, "REF");
                  return;
                }
              }
            }
            else
            {
              string referer = (new Uri(refererHeader.Value)).Authority;
              // A new session's first referer is stored without validation; only later requests
              // are checked against the valid domains.
              if (request.Session.IsNewSession)
              {
                request.Session.Add("__FirstReferer", refererHeader.Value);
                Monitoring.Log("Storing initial referer: " + refererHeader.Value, "HTTP Processor");
              }
              else if (!settings.DomainSettings.IsValidDomain(referer))
              {
                Monitoring.Log("Invalid referer host: " + referer, "HTTP Processor");
                request.Reject(403, "REF");
                return;
              }
            }
          }

          // Set session timeout
          if (request.Session.IsNewSession && settings.SessionTimeout != TimeSpan.Zero)
          {
            request.Session.Timeout = settings.SessionTimeout;
          }

          // The session cookie is issued only when neither an authentication provider nor an
          // authenticated user carries the session id instead.
          if (authenticationProvider == null && request.User == null)
          {
            request.Response.AddCookie(
              SessionCookieName,
              request.Session.SessionID + ";Path=" +
              (httpRequest.Url.Segments.Length >= 2 ? (httpRequest.Url.Segments[0] + httpRequest.Url.Segments[1]).TrimEnd('/') : "/"));
          }
          // Every request that reaches this point extends the session's lifetime, including event
          // polls.
          request.Session.RefreshTimeout();
        }

        if (request.Url.Segments.Length > 2 && request.Url.Segments[2].StartsWith("__events", StringComparison.OrdinalIgnoreCase))
        {
          // Subscribe for events
          // sample: app/hello/__events?fmt=xml&seq=1
          if (request.Session == null)
          {
            // A sessionless application has no session to hold events, so the events URL is
            // answered with 404.
            request.Reject(404, "Application is configured as sessionless");
            return;
          }
          try
          {
            // The lowercased query "?fmt=xml&seq=1" splits into "fmt=xml" and "seq=1"; empty
            // pieces are dropped.
            string[] kvp = request.Url.Query.ToLowerInvariant().Split(m_EventQuerySeparator, StringSplitOptions.RemoveEmptyEntries);
            ulong seq = 0;

            HttpSessionEventFormat format = HttpSessionEventFormat.Json;
            foreach (string keyValue in kvp)
            {
              if (keyValue.StartsWith("fmt="))
              {
                // The format name is parsed ignoring case, which the lowercasing requires; an
                // unknown name throws and gets a 500 with the exception message.
                format = (HttpSessionEventFormat)Enum.Parse(typeof(HttpSessionEventFormat), keyValue.Substring(4), true);
              }
              else if (keyValue.StartsWith("seq="))
              {
                seq = Convert.ToUInt64(keyValue.Substring(4));
              }
              else if (keyValue.StartsWith("to="))
              {
                // "to" sets the hold time for this poll in whole seconds.
                request.Timeout = new TimeSpan(0, 0, Convert.ToInt32(keyValue.Substring(3)));
              }
              else if (keyValue.StartsWith("sequence="))
              {
                seq = Convert.ToUInt64(keyValue.Substring(9));
              }
            }

            request.Session.SessionEventFormat = format;
            // The request is held by the session rather than answered now; RespondEventRequest
            // answers it later with events after the given sequence number.
            request.Session.SetEventRequest(request, seq, RespondEventRequest);
          }
          catch (Exception ex)
          {
            // Indicate an error
            request.Reject(500, ex.Message);
          }
          return;
        }

        if (httpRequest != null)
        {
          // Storing the settings on the request lets a later pass through ProcessRequest or
          // IsAuthorized skip the URL lookup.
          httpRequest.DomainSettings = m_DomainSettings;
          httpRequest.ApplicationSettings = settings;
        }
        settings.Application.ProcessRequest(request);

        if (request.Session != null)
        {
          // A session stops counting as new only after its first request has been fully
          // dispatched, so referer storing and timeout setup happen once; a session whose first
          // request is an event poll returns earlier and stays new.
          request.Session.IsNewSession = false;
        }
      }
      catch (Exception ex)
      {
        // In debug mode the full exception text is sent HTML-encoded in a small page; otherwise
        // only a generic message is sent.
        if (settings.DebugMode)
        {
          request.Reject(500, string.Format(@"<html><head></head><body><h2>{0}</h2></body></html>", System.Net.WebUtility.HtmlEncode(ex.ToString())));
        }
        else
        {
          request.Reject(500, "Server error");
        }
        return;
      }
    }

    /// <summary>
    /// Checks authorization for the concrete request type only: it resolves the application from
    /// the first path segment as ProcessRequest does and returns false for an unknown application
    /// or a disallowed verb. When the check can go ahead, it caches the settings on the request and
    /// leaves the decision to the application.
    /// </summary>
    public bool IsAuthorized(IHttpRequest request, IUserCredentials user)
    {
      HttpRequest httpRequest = request as HttpRequest;
      if (httpRequest != null)
      {
        string applicationId = string.Empty;
        if (request.Url.Segments.Length > 1)
        {
          applicationId = request.Url.Segments[1];
          int length = applicationId.Length;
          if (length > 0 && applicationId[length - 1] == '/')
          {
            applicationId = applicationId.Remove(length - 1);
          }
        }
        HttpApplicationSettings settings = m_DomainSettings.GetApplicationSettings(applicationId);
        if (settings == null || !settings.IsAllowedVerb(request.Verb))
        {
          return false;
        }
        httpRequest.ApplicationSettings = settings;
        // The cached settings let a following ProcessRequest for the same request skip resolving
        // the application again.
        return settings.Application.IsAuthorized(request, request.User);
      }
      return false;
    }
    #endregion
  }
}
