/*
 * Runs an HTTP endpoint for the SIP server that answers administrative and diagnostic queries
 * about SIP conversations, and keeps SIP server settings in step with the application's
 * configuration. Load subscribes to the configuration's change events and applies the current
 * settings once. Start builds the dispatcher client that some query actions rely on.
 * ProcessRequest parses the query string, dispatches on its "action" value and returns early from
 * each branch. Any request that no branch handles falls through to an HTML trace page, which needs
 * an authenticated user. All request handling goes through the UACore object that the domain holds
 * under the key "UACore".
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using System.Xml;
using ZalriRex.Dispatcher;
using Belnolia.DispatcherWellKnown;
using ZalriRex.Tools.Threading;

namespace ZalriRex.SipServer
{
    /// <summary>
    /// An HTTP application hosted by the application server. Its state is the dispatcher client and
    /// the SIP server settings; both are built lazily, by Start and by the first settings
    /// notification, rather than in the constructor.
    /// </summary>
    public class SipHttpApplication : BaseApplication
    {
        /// <summary>
        /// Set only by Start, and only when the domain holds a UACore whose dispatcher is a
        /// MainDispatcher; otherwise it stays null. The getcontactid, getsettings and setsettings
        /// actions call it directly.
        /// </summary>
        DispatcherClient dispClient;
        public SipHttpApplication()
            : base()
        {
        }

        /// <summary>
        /// Shared separator arrays passed to String.Split for every request. '&amp;' separates
        /// query pairs and '=' separates a key from its value.
        /// </summary>
        static readonly private Char[] QuerySeparator = new Char[] { '&' };
        static readonly private Char[] ValueSeparator = new Char[] { '=' };

        /// <summary>
        /// Returns false without subscribing to anything when the base load fails. Otherwise, if
        /// the definition is a BaseSettings, it wires the same handler to the added, removed and
        /// changed events. It then calls that handler once, so settings that already exist are
        /// applied before any event fires.
        /// </summary>
        public override bool Load(string appID, IApplicationDefinition appDefinition)
        {
            if (!base.Load(appID, appDefinition))
                return false;

            if (appDefinition is BaseSettings)
            {
                (appDefinition as BaseSettings).SettingsAdded += new SettingsChangedDelegate(SettingsChanged);
                (appDefinition as BaseSettings).SettingsRemoved += new SettingsChangedDelegate(SettingsChanged);
                (appDefinition as BaseSettings).SettingsChanged += new SettingsChangedDelegate(SettingsChanged);

                // Without this call, the SIP server settings would stay null until the first
                // configuration event, because subscribing does not replay the current state.
                this.SettingsChanged(appDefinition as BaseSettings);
            }

            return true;
        }

        /// <summary>
        /// Handles every settings event, and ignores settings that are not HttpApplicationSettings.
        /// It parses the stored XML and passes the document through XmlLowerCaseTransform before
        /// selecting the "/application" node, so the select works on the transformed document. The
        /// first call creates the SipServerSettings object and loads it with true; later calls
        /// reload the same object with false.
        /// </summary>
        private void SettingsChanged(BaseSettings settings)
        {
            if (settings as HttpApplicationSettings != null)
            {
                HttpApplicationSettings httpSettings = settings as HttpApplicationSettings;

                XmlDocument xmldoc = new XmlDocument();
                // LoadXml sits outside the try block, so malformed XML throws back to whoever
                // raised the event, or to Load on the first call. It is not logged here.
                xmldoc.LoadXml(httpSettings.m_XmlValue);
                xmldoc = XmlLowerCaseTransform.Transform(xmldoc);

                try
                {
                    // The object is created once, from the domain id and the
                    // ChannelSettingsContainer stored in the AppDomain data under
                    // "ChannelSettings". The as-cast gives null if that data is missing or has
                    // another type.
                    if (m_SipServerSettings == null)
                    {
                        m_SipServerSettings = new SipServerSettings(this.Domain.DomainId,
                            System.AppDomain.CurrentDomain.GetData("ChannelSettings") as ZalriRex.ApplicationServer.Configuration.ChannelSettingsContainer);
                        m_SipServerSettings.Load(xmldoc.SelectSingleNode("/application"), true);                        
                    }
                    else m_SipServerSettings.Load(xmldoc.SelectSingleNode("/application"), false);
                }
                catch (Exception ex)
                {
                    // Errors while building or loading the settings are only logged under the
                    // "SipServer" category. The previous settings object, if any, stays in place.
                    Monitoring.Log(ex.ToString(), "SipServer");
                }
            }
        }

        /// <summary>
        /// Null until the first HttpApplicationSettings notification reaches SettingsChanged. After
        /// that, the same instance is reloaded on each change.
        /// </summary>
        private SipServerSettings m_SipServerSettings;

        /// <summary>
        /// Looks up UACore in the domain and takes the dispatcher registered in the UA core's
        /// settings domain under "Dispatcher". The client is created only when that dispatcher is a
        /// MainDispatcher. It subscribes to General items for changed, existing and new events in
        /// loading data mode. Base Start runs in every case, so a missing UACore or dispatcher does
        /// not stop the application from starting.
        /// </summary>
        public override bool Start()
        {
            UACore uaCore = Domain["UACore"] as UACore;

            if (uaCore != null)
            {
                ZalriRex.Dispatcher.IDispatcher dispatcher = uaCore.Settings.Domain["Dispatcher"] as ZalriRex.Dispatcher.IDispatcher;
                if (null != dispatcher && dispatcher is ZalriRex.Dispatcher.MainDispatcher)
                {
                    dispClient = new DispatcherClient(dispatcher, DispatcherItemTypes.General, DispatcherEventTypes.Changed | DispatcherEventTypes.Existing | DispatcherEventTypes.New, DispatcherDataModes.Loading);
                }
            }
            return base.Start();
        }

        /// <summary>
        /// Splits the query into a key/value table and runs the first branch whose action value
        /// matches exactly. Each matched branch writes its own response and returns. Unknown
        /// actions, branches whose required id parameters are missing, and requests without a query
        /// all continue to the user check and the HTML trace page at the end. If the domain holds
        /// no UACore, nothing is sent at all.
        /// </summary>
        public override void ProcessRequest(IHttpRequest request)
        {
            // Any exception not caught by an inner handler lands in the outer catch at the end.
            // That includes a duplicate query key, a missing "value" outside setIvrInfo and a null
            // dispatcher client. The response body is then the exception text.
            try
            {
                UACore uaCore = Domain["UACore"] as UACore;
                
                if (uaCore != null)
                {
                    // RFC 1123 timestamp, for example "Tue, 01 Jan 2030 10:00:00 GMT". It is
                    // reused for both the date and expires headers, so responses are already
                    // expired when sent. The diagnostic, settings and fallback branches use this
                    // first value; the other branches recompute it.
                    String datetime = DateTime.Now.ToString("r");
                    if (request.Url.Query.Length > 0)
                    {
                        // Substring(1) drops the leading '?'. Empty pieces from "&&" or a trailing
                        // '&' are removed.
                        String[] queries = request.Url.Query.Substring(1).Split(QuerySeparator, StringSplitOptions.RemoveEmptyEntries);
                        
                        // Keys are lower-cased but values keep their case and are not URL-decoded
                        // here. Adding a repeated key such as "?id=1&id=2" throws, which ends up
                        // in the outer catch.
                        SortedDictionary<String, String> querytable = new SortedDictionary<String, String>();
                        foreach (String query in queries)
                        {
                            // The limit of 2 keeps any further '=' in the value. For example,
                            // "value=a=b" gives key "value" and value "a=b". A piece with no '='
                            // gives a one-element array and is skipped by the length check.
                            String[] querypair = query.Split(ValueSeparator, 2);
                            
                            if (querypair.Length > 1)
                                querytable.Add(querypair[0].ToLowerInvariant(), querypair[1]);
                        }

                        // Action names are compared with ordinal, case-sensitive Equals. So
                        // "checkDialogs" matches but "checkdialogs" does not, and falls through to
                        // the trace page.
                        if (querytable.ContainsKey("action") && querytable["action"] != null)
                        {
                            // Starts the UA core's dialog validity check and replies at once with
                            // a fixed text; the reply does not wait for or report the check's
                            // outcome.
                            if (querytable["action"].Equals("checkDialogs"))
                            {
                                datetime = DateTime.Now.ToString("r");
                                request.Response.Headers.Add("date", datetime);
                                request.Response.Headers.Add("cache-control", "no-cache");
                                request.Response.Headers.Add("expires", datetime);
                    
                                uaCore.VerifyDialogsValidity();
                                request.Response.SendText("Dialogs validity verification started");
                                return;
                            }
                            
                            if (querytable["action"].Equals("startLocksProfiling"))
                            {
                                datetime = DateTime.Now.ToString("r");
                                request.Response.Headers.Add("date", datetime);
                                request.Response.Headers.Add("cache-control", "no-cache");
                                request.Response.Headers.Add("expires", datetime);

                                // ProfileLocks is a static member of UACore, so this switches lock
                                // profiling on for everything that reads it, not just this
                                // domain's UA core.
                                UACore.ProfileLocks = true;
                                request.Response.SendText("Lock profiling started");
                                return;
                            }
                            
                            if (querytable["action"].Equals("stopLocksProfiling"))
                            {
                                datetime = DateTime.Now.ToString("r");
                                request.Response.Headers.Add("date", datetime);
                                request.Response.Headers.Add("cache-control", "no-cache");
                                request.Response.Headers.Add("expires", datetime);

                                UACore.ProfileLocks = false;
                                // Turning profiling off returns the gathered results, sent with
                                // the ".html" extension so they are served as an HTML page.
                                request.Response.SendText(UACore.LockProfilingResults, ".html");
                                return;
                            }

                            if (querytable["action"].Equals("startStackTrace"))
                            {
                                datetime = DateTime.Now.ToString("r");
                                request.Response.Headers.Add("date", datetime);
                                request.Response.Headers.Add("cache-control", "no-cache");
                                request.Response.Headers.Add("expires", datetime);

                                // Lock.KeepStackTrace is static, so the setting applies to every
                                // Lock that reads it until stopStackTrace clears it.
                                Lock.KeepStackTrace = true;
                                request.Response.SendText("Keeping stack traces for locks");
                                return;
                            }

                            if (querytable["action"].Equals("stopStackTrace"))
                            {
                                datetime = DateTime.Now.ToString("r");
                                request.Response.Headers.Add("date", datetime);
                                request.Response.Headers.Add("cache-control", "no-cache");
                                request.Response.Headers.Add("expires", datetime);

                                Lock.KeepStackTrace = false;
                                request.Response.SendText("Not keeping stack traces for locks anymore");
                                return;
                            }
                            
                            // Wraps the UA core's diagnostic trace in a fixed HTML page with
                            // inline table styling. The same header and style block is repeated in
                            // the settings, conversation and fallback pages.
                            if (querytable["action"].Equals("diagnostic"))
                            {
                                request.Response.Headers.Add("date", datetime);
                                request.Response.Headers.Add("cache-control", "no-cache");
                                request.Response.Headers.Add("expires", datetime);

                                StringBuilder diagContent = new StringBuilder();
                                diagContent.Append("<HTML><HEAD><TITLE>Sip server diagnostic</TITLE>");
                                diagContent.Append("<style type=\"text/css\"><!--h1{font-size: 20px}h2{font-size: 16px}");
                                diagContent.Append("table {font-size:12px; border-width: 1px 1px 1px 1px;border-spacing: 2px;border-style: outset outset outset outset;border-color: gray gray gray gray;border-collapse: collapse;background-color: white;}");
                                diagContent.Append("table th {border-width: 1px 1px 1px 1px;padding: 1px 1px 1px 1px;border-style: inset inset inset inset;border-color: gray gray gray gray;background-color: white;-moz-border-radius: 0px 0px 0px 0px;}");
                                diagContent.Append("table td {vertical-align: top;border-width: 1px 1px 1px 1px;padding: 1px 1px 1px 1px;border-style: inset inset inset inset;border-color: gray gray gray gray;background-color: white;-moz-border-radius: 0px 0px 0px 0px;}--></style></HEAD><BODY>");
                                diagContent.Append(uaCore.DiagnosticTrace());
                                diagContent.Append("</BODY></HTML>");
                                request.Response.SendText(diagContent.ToString(), ".html");
                                return;
                            }

                            // Renders the UA core settings as HTML inside the same page template
                            // as the diagnostic view.
                            if (querytable["action"].Equals("settings"))
                            {
                                request.Response.Headers.Add("date", datetime);
                                request.Response.Headers.Add("cache-control", "no-cache");
                                request.Response.Headers.Add("expires", datetime);

                                StringBuilder diagContent = new StringBuilder();
                                diagContent.Append("<HTML><HEAD><TITLE>Sip server diagnostic</TITLE>");
                                diagContent.Append("<style type=\"text/css\"><!--h1{font-size: 20px}h2{font-size: 16px}");
                                diagContent.Append("table {font-size:12px; border-width: 1px 1px 1px 1px;border-spacing: 2px;border-style: outset outset outset outset;border-color: gray gray gray gray;border-collapse: collapse;background-color: white;}");
                                diagContent.Append("table th {border-width: 1px 1px 1px 1px;padding: 1px 1px 1px 1px;border-style: inset inset inset inset;border-color: gray gray gray gray;background-color: white;-moz-border-radius: 0px 0px 0px 0px;}");
                                diagContent.Append("table td {vertical-align: top;border-width: 1px 1px 1px 1px;padding: 1px 1px 1px 1px;border-style: inset inset inset inset;border-color: gray gray gray gray;background-color: white;-moz-border-radius: 0px 0px 0px 0px;}--></style></HEAD><BODY>");
                                diagContent.Append(uaCore.Settings.ToHTMLString());
                                diagContent.Append("</BODY></HTML>");
                                request.Response.SendText(diagContent.ToString(), ".html");
                                return;
                            }

                            // Needs an "id" parameter. Without it, this block is skipped and the
                            // request reaches the trace page, where an anonymous caller gets 403.
                            if (querytable["action"].Equals("getConversation"))
                            {
                                if (querytable.ContainsKey("id") && querytable["id"] != null)
                                {
                                    datetime = DateTime.Now.ToString("r");
                                    request.Response.Headers.Add("date", datetime);
                                    request.Response.Headers.Add("cache-control", "no-cache");
                                    request.Response.Headers.Add("expires", datetime);

                                    try
                                    {
                                        // The id string is passed as is to GetConversation. A
                                        // result that is not a SipConversation is reported the
                                        // same way as a missing one.
                                        SipConversation conv = uaCore.GetConversation(querytable["id"]) as SipConversation;
                                        if (conv != null)
                                        {
                                            StringBuilder convContent = new StringBuilder();
                                            convContent.Append("<HTML><HEAD><TITLE>Sip server information</TITLE>");
                                            convContent.Append("<style type=\"text/css\"><!--h1{font-size: 20px}h2{font-size: 16px}");
                                            convContent.Append("table {font-size:12px; border-width: 1px 1px 1px 1px;border-spacing: 2px;border-style: outset outset outset outset;border-color: gray gray gray gray;border-collapse: collapse;background-color: white;}");
                                            convContent.Append("table th {border-width: 1px 1px 1px 1px;padding: 1px 1px 1px 1px;border-style: inset inset inset inset;border-color: gray gray gray gray;background-color: white;-moz-border-radius: 0px 0px 0px 0px;}");
                                            convContent.Append("table td {vertical-align: top;border-width: 1px 1px 1px 1px;padding: 1px 1px 1px 1px;border-style: inset inset inset inset;border-color: gray gray gray gray;background-color: white;-moz-border-radius: 0px 0px 0px 0px;}--></style></HEAD><BODY>");
                                            convContent.Append("<TABLE>");
                                            // The format string has no placeholder, so the
                                            // ActiveParties argument does not appear in this
                                            // header row.
                                            convContent.AppendFormat("<TR><TH colspan=2>Properties</TH></TR>", conv.ActiveParties);
                                            convContent.AppendFormat("<TR><TD>Id</TD><TD>{0}</TD></TR>", conv.Id);
                                            convContent.AppendFormat("<TR><TD>Creation time</TD><TD>{0}</TD></TR>", conv.CreationTime);
                                            convContent.AppendFormat("<TR><TD>Is conference</TD><TD> {0}</TD></TR>", conv.IsConference);
                                            convContent.AppendFormat("<TR><TD>Is monitoring conversation</TD><TD> {0}</TD></TR>", conv.IsMonitoringConversation);
                                            convContent.AppendFormat("<TR><TD>Is real conference</TD><TD> {0}</TD></TR>", conv.IsRealConference);
                                            convContent.AppendFormat("<TR><TD>One party time</TD><TD> {0}</TD></TR>", conv.TimeOneParty);
                                            convContent.AppendFormat("<TR><TD>Active parties</TD><TD>{0}</TD></TR>", conv.ActiveParties);

                                            // Lists each SIP party's device description with its
                                            // role, headed by the party count.
                                            convContent.AppendFormat("<TR><TH colspan=2>Sip parties({0})</TH></TR>", conv.SipParties.Count);
                                            foreach (SipParty party in conv.SipParties)
                                            {
                                                convContent.AppendFormat("<TR><TD>{0}</TD><TD> {1}</TD></TR>", party.DeviceDescription, party.Role);
                                            }

                                            convContent.AppendFormat("<TR><TH colspan=2>Named parties</TH></TR>");
                                            // Each named party slot prints "Null" when empty, so
                                            // every row is always present whatever the
                                            // conversation's state.
                                            convContent.AppendFormat("<TR><TD>Agent party</TD><TD> {0}</TD></TR>", conv.Agent == null ? "Null" : conv.Agent.DeviceDescription);
                                            convContent.AppendFormat("<TR><TD>Amd party</TD><TD> {0}</TD></TR>", conv.AmdServer == null ? "Null" : conv.AmdServer.DeviceDescription);
                                            convContent.AppendFormat("<TR><TD>Announcer party</TD><TD> {0}</TD></TR>", conv.Announcer == null ? "Null" : conv.Announcer.DeviceDescription);
                                            convContent.AppendFormat("<TR><TD>Conference bridge party</TD><TD> {0}</TD></TR>", conv.ConferenceBridge == null ? "Null" : conv.ConferenceBridge.DeviceDescription);
                                            convContent.AppendFormat("<TR><TD>Consulted agent party</TD><TD> {0}</TD></TR>", conv.ConsultedAgent == null ? "Null" : conv.ConsultedAgent.DeviceDescription);
                                            convContent.AppendFormat("<TR><TD>Customer party</TD><TD>{0}</TD></TR>", conv.Customer == null ? "Null" : conv.Customer.DeviceDescription);
                                            convContent.AppendFormat("<TR><TD>Monitoring party</TD><TD> {0}</TD></TR>", conv.MonitoringServer == null ? "Null" : conv.MonitoringServer.DeviceDescription);
                                            convContent.AppendFormat("<TR><TD>Preprocessor party</TD><TD> {0}</TD></TR>", conv.Preprocessor == null ? "Null" : conv.Preprocessor.DeviceDescription);
                                            convContent.AppendFormat("<TR><TD>Queue party</TD><TD> {0}</TD></TR>", conv.QueueServer == null ? "Null" : conv.QueueServer.DeviceDescription);
                                            convContent.AppendFormat("<TR><TD>MonitorId party</TD><TD> {0}</TD></TR>", conv.MonitorId == null ? "Null" : conv.MonitorId.DeviceDescription);
                                            
                                            convContent.AppendFormat("<TR><TH colspan=2>Properties({0})</TH></TR>", conv.Properties.Count);
                                            // Properties are read by index, pairing
                                            // PropertyName(index) with the value at the same
                                            // index.
                                            for (int index = 0; index < conv.Properties.Count; index++)
                                            {
                                                convContent.AppendFormat("<TR><TD>{0}</TD><TD>{1}</TD></TR>", conv.Properties.PropertyName(index), conv.Properties[index]);
                                            }

                                            // User data entries are written with their key and
                                            // value converted by the format call's default string
                                            // conversion.
                                            convContent.AppendFormat("<TR><TH colspan=2>User data({0})</TH></TR>", conv.GetUserDataCollection().Count);
                                            foreach (KeyValuePair<ConversationExtraData, Object> data in conv.GetUserDataCollection())
                                            {
                                                convContent.AppendFormat("<TR><TD>{0}</TD><TD>{1}</TD></TR>", data.Key, data.Value);
                                            }
                                            convContent.Append("</BODY></HTML>");
                                            request.Response.SendText(convContent.ToString(), ".html");
                                            return;
                                        }
                                        else
                                        {
                                            request.Response.SendText("Requested conversation cannot be found");
                                            return;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Lookup or rendering errors are returned as plain text
                                        // with the normal response, not as an HTTP error status.
                                        request.Response.SendText(ex.ToString());
                                        return;
                                    }
                                }
                            }

                            if (querytable["action"].Equals("deleteConversation"))
                            {
                                if (querytable.ContainsKey("id") && querytable["id"] != null)
                                {
                                    datetime = DateTime.Now.ToString("r");
                                    request.Response.Headers.Add("date", datetime);
                                    request.Response.Headers.Add("cache-control", "no-cache");
                                    request.Response.Headers.Add("expires", datetime);

                                    try
                                    {
                                        SipConversation conv = uaCore.GetConversation(querytable["id"]) as SipConversation;
                                        if (conv != null)
                                        {
                                            // Removes only the SIP call of the first party per
                                            // request. Only an empty conversation is removed from
                                            // the UA core outright. For example, three parties
                                            // need three calls before a fourth call removes the
                                            // conversation.
                                            if (conv.Parties.Length > 0)
                                            {
                                                conv.RemoveCall(conv.GetSipCall(conv.Parties[0]));
                                            }
                                            else
                                            {
                                                uaCore.RemoveConversation(conv);
                                            }
                                        }
                                        else
                                        {
                                            request.Response.SendText("Requested conversation cannot be found");
                                            return;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        request.Response.SendText(ex.ToString());
                                        return;
                                    }
                                    // This text is sent for both outcomes above, including when
                                    // the whole conversation was removed.
                                    request.Response.SendText("1 Party removed from conversation");
                                    return;
                                }
                            }

                            if (querytable["action"].Equals("clearConversation"))
                            {
                                if (querytable.ContainsKey("id") && querytable["id"] != null)
                                {
                                    datetime = DateTime.Now.ToString("r");
                                    request.Response.Headers.Add("date", datetime);
                                    request.Response.Headers.Add("cache-control", "no-cache");
                                    request.Response.Headers.Add("expires", datetime);

                                    try
                                    {
                                        SipConversation conv = uaCore.GetConversation(querytable["id"]) as SipConversation;
                                        if (conv != null)
                                        {
                                            // Clears the conversation in place through its own
                                            // Clear method; the UA core's RemoveConversation is
                                            // not called here.
                                            conv.Clear();
                                        }
                                        else
                                        {
                                            request.Response.SendText("Requested conversation cannot be found");
                                            return;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        request.Response.SendText(ex.ToString());
                                        return;
                                    }
                                    request.Response.SendText("Conversation cleared");
                                    return;
                                }
                            }

                            // Accepts three ways to find a conversation, checked in the order id,
                            // callid, sipid. If several are given, only the first present one is
                            // used.
                            if (querytable["action"].Equals("setIvrInfo"))
                            {
                                if ((querytable.ContainsKey("id") && querytable["id"] != null) || (querytable.ContainsKey("callid") && querytable["callid"] != null) || (querytable.ContainsKey("sipid") && querytable["sipid"] != null))
                                {
                                    datetime = DateTime.Now.ToString("r");
                                    request.Response.Headers.Add("date", datetime);
                                    request.Response.Headers.Add("cache-control", "no-cache");
                                    request.Response.Headers.Add("expires", datetime);

                                    try
                                    {
                                        ConversationProperties properties = new ConversationProperties();
                                        
                                        SipConversation conv = null;
                                        if (querytable.ContainsKey("id") && querytable["id"] != null)
                                        {
                                            // "id" and "callid" are turned into conversation
                                            // property filters ("x-cr-con" and "x-cr-cid") and
                                            // resolved by the property lookup below. "sipid" goes
                                            // straight to a call-id lookup.
                                            properties.Add("x-cr-con", querytable["id"]);
                                        }
                                        else if (querytable.ContainsKey("callid") && querytable["callid"] != null)
                                        {
                                            properties.Add("x-cr-cid", querytable["callid"]);
                                        }
                                        else if (querytable.ContainsKey("sipid") && querytable["sipid"] != null)
                                        {
                                            conv = uaCore.GetConversationByCallId(querytable["sipid"]) as SipConversation;
                                        }
                                        else
                                        {
                                            request.Response.SendError(404, "No id or callid found on request url");
                                            return;
                                        }

                                        // The property lookup runs only when no conversation was
                                        // found by SIP call id and a filter was added. So it runs
                                        // only for the id and callid paths.
                                        if (conv == null && properties.Count > 0)
                                            conv = uaCore.GetConversation(properties) as SipConversation;
                                        if (conv != null)
                                        {
                                            // The "value" parameter is URL-decoded and then
                                            // preprocessed before the data-changed trigger.
                                            // Without a "value" parameter, the table lookup throws
                                            // and the catch below answers 404 with the exception
                                            // text.
                                            conv.TriggerConversationDataChanged(ConversationProperties.PreprocessPropertyString(System.Web.HttpUtility.UrlDecode(querytable["value"])));
                                        }
                                        else
                                        {
                                            request.Response.SendError(404, "Requested conversation cannot be found");
                                            return;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Unlike the conversation views, this branch reports
                                        // failures with SendError 404, including exceptions, so
                                        // callers can tell success from failure by status code.
                                        request.Response.SendError(404, ex.ToString());
                                        return;
                                    }
                                    request.Response.SendText("Command succeeded");
                                    return;
                                }
                            }

                            // Returns the conversation's properties as text joined by "separator",
                            // which defaults to "&". For some callers reached through "sipid", the
                            // "x-cr-rec" property is left out of the output.
                            if (querytable["action"].Equals("getIvrInfo"))
                            {
                                if ((querytable.ContainsKey("id") && querytable["id"] != null) || (querytable.ContainsKey("callid") && querytable["callid"] != null) || (querytable.ContainsKey("sipid") && querytable["sipid"] != null))
                                {
                                    datetime = DateTime.Now.ToString("r");
                                    request.Response.Headers.Add("date", datetime);
                                    request.Response.Headers.Add("cache-control", "no-cache");
                                    request.Response.Headers.Add("expires", datetime);

                                    try
                                    {
                                        ConversationProperties properties = new ConversationProperties();
                                        
                                        SipConversation conv = null;
                                        // Stays false on the id and callid paths, so those callers
                                        // always get every property.
                                        bool removeRecordingLink = false;
                                        if (querytable.ContainsKey("id") && querytable["id"] != null)
                                        {
                                            properties.Add("x-cr-con", querytable["id"]);
                                        }
                                        else if (querytable.ContainsKey("callid") && querytable["callid"] != null)
                                        {
                                            properties.Add("x-cr-cid", querytable["callid"]);
                                        }
                                        else if (querytable.ContainsKey("sipid") && querytable["sipid"] != null)
                                        {
                                            conv = uaCore.GetConversationByCallId(querytable["sipid"]) as SipConversation;
                                            // A customer leg drops "x-cr-rec" only when "x-cr-rcm"
                                            // parses to a non-zero integer. For example, "1" drops
                                            // it, while "0", an empty value or "abc" keep it. Any
                                            // role other than customer or monitoring coach always
                                            // drops it.
                                            if (conv.GetRoleByCallId(querytable["sipid"]) == PartyRole.ROLE_CUSTOMER)
                                            {
                                                string monitored = conv.Properties["x-cr-rcm"];
                                                int monitoredValue;
                                                if (!String.IsNullOrEmpty(monitored) && int.TryParse(monitored, out monitoredValue) && monitoredValue != 0)
                                                    removeRecordingLink = true;
                                            }
                                            else if (conv.GetRoleByCallId(querytable["sipid"]) != PartyRole.ROLE_MONITORING_COACH) 
                                                removeRecordingLink = true;
                                        }
                                        else
                                        {
                                            request.Response.SendError(404, "No id or callid found on request url");
                                            return;
                                        }

                                        if (conv == null && properties.Count > 0)
                                            conv = uaCore.GetConversation(properties) as SipConversation;
                                        if (conv != null)
                                        {
                                            // The separator value is used raw, without URL
                                            // decoding. For example, "separator=;" gives
                                            // "a=1;b=2"-style output, while an encoded separator
                                            // arrives still encoded.
                                            if (removeRecordingLink)
                                                request.Response.SendText(conv.Properties.ToString(querytable.ContainsKey("separator") ? querytable["separator"] : "&", new string[] { "x-cr-rec" }), ".txt");
                                            else
                                                request.Response.SendText(conv.Properties.ToString(querytable.ContainsKey("separator") ? querytable["separator"] : "&"), ".txt");
                                            return;
                                        }
                                        else
                                        {
                                            request.Response.SendError(404, "Requested conversation cannot be found");
                                            return;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        request.Response.SendError(404, ex.ToString());
                                        return;
                                    }
                                }
                            }

                            // Answers with the conversation's "x-cr-con" property as text, found
                            // either by the "x-cr-cid" property filter or by SIP call id. Here
                            // callid takes precedence over sipid.
                            if (querytable["action"].Equals("getContactId"))
                            {
                                if ((querytable.ContainsKey("callid") && querytable["callid"] != null) || (querytable.ContainsKey("sipid") && querytable["sipid"] != null))
                                {
                                    datetime = DateTime.Now.ToString("r");
                                    request.Response.Headers.Add("date", datetime);
                                    request.Response.Headers.Add("cache-control", "no-cache");
                                    request.Response.Headers.Add("expires", datetime);

                                    try
                                    {
                                        ConversationProperties properties = new ConversationProperties();
                                        
                                        SipConversation conv = null;
                                        if (querytable.ContainsKey("callid") && querytable["callid"] != null)
                                        {
                                            properties.Add("x-cr-cid", querytable["callid"]);
                                            conv = uaCore.GetConversation(properties) as SipConversation;
                                        }
                                        else if (querytable.ContainsKey("sipid") && querytable["sipid"] != null)
                                        {
                                            conv = uaCore.GetConversationByCallId(querytable["sipid"]) as SipConversation;
                                        }

                                        if (conv != null)
                                        {
                                            request.Response.SendText(conv.Properties["x-cr-con"], ".txt");
                                            return;
                                        }
                                        else
                                        {
                                            // A missing conversation gives 404 with an empty
                                            // message, unlike the other branches, which explain
                                            // the failure.
                                            request.Response.SendError(404, String.Empty);
                                            return;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        request.Response.SendError(404, ex.ToString());
                                        return;
                                    }
                                }
                            }

                            // Because the comparison is case-sensitive, only the all-lowercase
                            // "getcontactid" reaches this dispatcher-based lookup. It asks the SIP
                            // service slot to run GetContactId for the SIP id and sends the result
                            // as text. A non-string result becomes null through the as-cast.
                            if (querytable["action"].Equals("getcontactid") && querytable.ContainsKey("sipid") && querytable["sipid"] != null)
                            {
                                request.Response.SendText(this.dispClient.ExecuteItem(DispatcherItemTypes.Slot, Belnolia.DispatcherWellKnown.Service.WellKnown.Sip.ServiceId, Belnolia.DispatcherWellKnown.Service.WellKnown.Sip.Execute.GetContactId, querytable["sipid"]) as string);
                                return;
                            }

                            // Reads a contact's property collection through the dispatcher client.
                            // It writes one "key=value" line per entry, for example "name=alice"
                            // followed by a newline. These dispatcher branches add no cache
                            // headers, and their exceptions fall to the outer catch.
                            if (querytable["action"].Equals("getsettings") && querytable.ContainsKey("id") && querytable["id"] != null)
                            {
                                System.Collections.Specialized.NameValueCollection settings = this.dispClient.GetItemData(DispatcherItemTypes.Contact, querytable["id"],
                                    Contact.Data.Properties) as System.Collections.Specialized.NameValueCollection;

                                StringBuilder sbreturn = new StringBuilder();

                                // A null result, from a missing contact or a
                                // non-NameValueCollection return, is reported as 404 before any
                                // lines are built.
                                if (settings == null)
                                {
                                    request.Response.SendError(404, @"Cannot get settings");
                                    return;
                                }

                                foreach (string key in settings)
                                {
                                    sbreturn.AppendLine(string.Format(@"{0}={1}", key, settings[key].ToString()));
                                }

                                request.Response.SendText(sbreturn.ToString());
                                return;
                            }

                            // Merges a single key into the contact's properties through the
                            // MergeProperties trigger. A missing "newvalue" adds the key with a
                            // null value. The reply is the trigger's boolean as text, "True" or
                            // "False".
                            if (querytable["action"].Equals("setsettings") && querytable.ContainsKey("id") && querytable["id"] != null
                                && querytable.ContainsKey("newkey") && querytable["newkey"] != null)
                            {
                                System.Collections.Specialized.NameValueCollection newsettings = new System.Collections.Specialized.NameValueCollection();
                                newsettings.Add(querytable["newkey"], querytable.ContainsKey("newvalue") ? querytable["newvalue"] : null);

                                bool hasbeenset = this.dispClient.TriggerItem(DispatcherItemTypes.Contact, querytable["id"], Contact.Triggers.MergeProperties, newsettings);
                                request.Response.SendText(hasbeenset.ToString());
                                return;
                            }

                            // Returns the "x-cr-con" property of whatever conversation the UA core
                            // reports as first, or an empty 404 when there is none.
                            if (querytable["action"].Equals("getfirstcontact"))
                            {
                                datetime = DateTime.Now.ToString("r");
                                request.Response.Headers.Add("date", datetime);
                                request.Response.Headers.Add("cache-control", "no-cache");
                                request.Response.Headers.Add("expires", datetime);

                                try
                                {
                                    ConversationProperties properties = new ConversationProperties();

                                    SipConversation conv = null;
                                    conv = uaCore.GetFirstConversation() as SipConversation;

                                    if (conv != null)
                                    {
                                        request.Response.SendText(conv.Properties["x-cr-con"], ".txt");
                                        return;
                                    }
                                    else
                                    {
                                        request.Response.SendError(404, String.Empty);
                                        return;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    request.Response.SendError(404, ex.ToString());
                                    return;
                                }
                            }
                        }
                    }

                    // Only this fallback trace page checks the user; every action branch above
                    // returns before reaching it. An anonymous caller gets the three headers and a
                    // 403 rejection.
                    if (request.User == null)
                    {
                        request.Response.Headers.Add("date", datetime);
                        request.Response.Headers.Add("cache-control", "no-cache");
                        request.Response.Headers.Add("expires", datetime);

                        request.Reject(403);
                        return;
                    }

                    request.Response.Headers.Add("date", datetime);
                    request.Response.Headers.Add("cache-control", "no-cache");
                    request.Response.Headers.Add("expires", datetime);

                    // add ohter content
                    StringBuilder content = new StringBuilder();
                    content.Append("<HTML><HEAD><TITLE>Sip server information</TITLE>");
                    content.Append("<style type=\"text/css\"><!--h1{font-size: 20px}h2{font-size: 16px}");
                    content.Append("table {font-size:12px; border-width: 1px 1px 1px 1px;border-spacing: 2px;border-style: outset outset outset outset;border-color: gray gray gray gray;border-collapse: collapse;background-color: white;}");
                    content.Append("table th {border-width: 1px 1px 1px 1px;padding: 1px 1px 1px 1px;border-style: inset inset inset inset;border-color: gray gray gray gray;background-color: white;-moz-border-radius: 0px 0px 0px 0px;}");
                    content.Append("table td {vertical-align: top;border-width: 1px 1px 1px 1px;padding: 1px 1px 1px 1px;border-style: inset inset inset inset;border-color: gray gray gray gray;background-color: white;-moz-border-radius: 0px 0px 0px 0px;}--></style></HEAD><BODY>");
                    // The trace receives the raw query string, still including its leading '?', so
                    // it can apply its own filtering.
                    content.Append(uaCore.TraceInfo(request.Url.Query));
                    content.Append("</BODY></HTML>");
                    request.Response.SendText(content.ToString(), ".html");
                }
            }
            catch (Exception ex)
            {
                // The last fallback for every uncaught error. The exception text is sent as an
                // HTML page, which may happen after a branch has already added headers to the
                // response.
                request.Response.SendText(ex.ToString(), ".html");
            }
        }
    }
}
