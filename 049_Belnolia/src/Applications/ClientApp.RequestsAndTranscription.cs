/*
 * Routes each request for this client application into one of three paths. URLs with exactly three
 * segments whose last starts with "salesforce" go to a SalesForce login-and-page flow. Query-less
 * URLs get static files, login redirects and login form handling. Other URLs are split into
 * parameters and dispatched as actions to system actions, registered extension functions or the
 * logged-in agent's standard actions. Every path first needs a session, hooks its close event once
 * and lazily loads the shared admin access object. The transcription helpers pick the first
 * qualification, activity, campaign or global setting that asks for automatic transcription and
 * pass its id to the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Configuration.Install;
using System.Diagnostics;
using ZalriRex;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Applications;
using ZalriRex.Dispatcher;
using Belnolia.Client;
using Microsoft.JScript;

namespace Belnolia.Applications
{
    public partial class ClientApp : ClientBaseApplication, AgentExtensions.IAgentExtensionRegistrar
    {
        #region Request processing
        /// <summary>
        /// Checks run in a fixed order: session, admin access, then segment count. Only after all
        /// three pass does the URL shape pick a branch, and each branch ends by serving a file,
        /// redirecting, sending text or rejecting.
        /// </summary>
        public override void ProcessRequest(IHttpRequest request)
        {
            #region Session management
            // Everything below keeps state in the session (the close hook flag, the "agent" entry,
            // enabled actions and events), so a request without one is rejected with 500.
            if (request.Session == null)
            {
                request.Reject(500, "<html><head></head><body><h2>No valid session</h2></body></html>");
                return;
            }

            // ProcessRequest runs for every request of a session, and the flag key records that
            // OnSessionClosed is already attached. Without it, each request would add one more
            // handler to the same session.
            if (!request.Session.ContainsKey("__sessionClosedHooked"))
            {
                request.Session.SessionClosed += new SessionEventDelegate(OnSessionClosed);
                request.Session["__sessionClosedHooked"] = true;
            }
            #endregion Session management

            #region Administrative data access
            // The admin access object is cached in a field after the first request finds it. The
            // null tests are outside the lock, so only the read from Domain is serialized.
            if (m_AdminAccess == null)
            {
                lock (AppDomain.CurrentDomain)
                {
                    m_AdminAccess = this.Domain["AdminAccess"] as AdminAccess;
                }
                // A missing entry, or one that is not an AdminAccess (the "as" cast yields null),
                // leaves the field null, so the next request tries the lookup again.
                if (m_AdminAccess == null)
                {
                    request.Reject(400, "<html><head></head><body>Administrative date is not accessible</body></html>");
                    return;
                }
            }
            #endregion Administrative data access

            #region Application initialization & validation
            if (request.Url.Segments.Length < 2)
            {
                request.Reject(400, "<html><head></head><body>Invalid request: " + request.Url.AbsolutePath + "</body></html>");
                return;
            }
            #endregion Application initialization & validation

            // Example: "/app/SalesForce.htm" gives segments "/", "app/", "SalesForce.htm", and the
            // prefix test ignores case, so it matches. "/app/x/salesforce.htm" has four segments
            // and takes another branch.
            if (request.Url.Segments.Length == 3 && request.Url.Segments[2].StartsWith("salesforce", StringComparison.OrdinalIgnoreCase))
            {
                #region SalesForce support
                // Each request's own session id is filled in (the shared processor would keep the first one's).
                StaticFilesProcessor salesForceFiles = new StaticFilesProcessor(m_StaticFilesPath, m_StaticFilesSettings + ";sessionid='" + request.SessionID + "'");

                // The session counts as logged in only if "agent" exists, is non-null and reports
                // Valid. The direct cast throws if the entry holds some other type.
                if (!request.Session.ContainsKey("agent") || request.Session["agent"] == null || !((AgentStateMachine)request.Session["agent"]).Valid)
                {
                    // Waits up to 5000 ms for the body. On timeout or with no body, control falls
                    // through to serving the SalesForce login file below.
                    if (request.WaitForCompletion(5000) && request.RawData != null)
                    {
                        // These defaults stand when a field is missing. The extension stays null
                        // rather than empty, so DoLogin can tell an absent extension from an empty
                        // one.
                        string agent = string.Empty;
                        string password = string.Empty;
                        string domain = string.Empty;
                        string exten = null;
                        string role = m_Settings["defaultPage"];
                        string roles = string.Empty;

                        // The body has trailing CR/LF trimmed and is split on '&'. Each pair is
                        // split on the separator into at most two parts, so a value may itself
                        // contain the separator. Pairs without the separator are skipped.
                        foreach (string pair in Encoding.UTF8.GetString(request.RawData).TrimEnd('\r', '\n').Split('&'))
                        {
                            string[] part = pair.TrimEnd('\r', '\n').Split(ProtocolOptions.ValueSeparator, 2);
                            if (part.Length > 1)
                            {
                                try
                                {
                                    // JScript unescape decodes %xx and %uxxxx sequences but does
                                    // not turn '+' into a space. If it throws, the raw value is
                                    // kept.
                                    part[1] = GlobalObject.unescape(part[1]);
                                }
                                catch
                                { }

                                // Field names match regardless of case. A field repeated in the
                                // body overwrites its earlier value.
                                if (part[0].Equals("useraccount", StringComparison.OrdinalIgnoreCase))
                                {
                                    agent = part[1];
                                }
                                else if (part[0].Equals("password", StringComparison.OrdinalIgnoreCase))
                                {
                                    password = part[1];
                                }
                                else if (part[0].Equals("domain", StringComparison.OrdinalIgnoreCase))
                                {
                                    domain = part[1];
                                }
                                else if (part[0].Equals("extension", StringComparison.OrdinalIgnoreCase))
                                {
                                    exten = part[1];
                                }
                                else if (part[0].Equals("startpage", StringComparison.OrdinalIgnoreCase))
                                {
                                    role = part[1];
                                }
                                else if (part[0].Equals("roles", StringComparison.OrdinalIgnoreCase))
                                {
                                    roles = part[1];
                                }
                            }
                        }

                        AgentStateMachine asm = null;
                        // The minimum role is fixed to Agent here. A null result means the login
                        // failed, and control drops to the login file at the end of this block.
                        if ((asm = DoLogin(request, agent, password, domain, exten, ClientRoles.Agent)) != null)
                        {
                            // Every action is disabled first so that nothing enabled for an
                            // earlier login stays on, and only the actions below are switched back
                            // on.
                            EnableAllActions(request.Session, false, false);

                            if (!asm.Valid)
                                request.Session.AddEvent(new AgentWarningEvent(WarningCodes.IncorrectAdminSettings, new string[] { "User could have incorrect administration settings, please contact your administrator" }));

                            // Only the Agent role gets the media actions. Each channel flag comes
                            // from the CanGetMore checks. Ready and ContactPickup need any one
                            // channel. Example: voice true, chat and mail false enables
                            // WaitForCall, SearchMode, Ready and ContactPickup, and disables
                            // WaitForChat and WaitForMail.
                            if ((asm.Roles & ClientRoles.Agent) != 0)
                            {
                                bool voice = CanGetMoreVoice(asm);
                                bool chat = CanGetMoreChat(asm);
                                bool mail = CanGetMoreMail(asm);

                                EnableAction(request.Session, CommandCodes.StartScript, true);
                                EnableAction(request.Session, CommandCodes.TerminateContact, true);
                                EnableAction(request.Session, CommandCodes.WaitForCall, voice);
                                EnableAction(request.Session, CommandCodes.WaitForChat, chat);
                                EnableAction(request.Session, CommandCodes.WaitForMail, mail);
                                EnableAction(request.Session, CommandCodes.Pause, false, true);
                                EnableAction(request.Session, CommandCodes.SearchMode, voice);
                                EnableAction(request.Session, CommandCodes.Ready, voice | chat | mail, false);
                                EnableAction(request.Session, CommandCodes.RequestAssistance, true);
                                EnableAction(request.Session, CommandCodes.VoiceNewCall, true);
                                EnableAction(request.Session, CommandCodes.VoicePersonalCall, true);
                                EnableAction(request.Session, CommandCodes.VoiceTrialCall, false);
                                EnableAction(request.Session, CommandCodes.VoiceConsultationCall, false);
                                EnableAction(request.Session, CommandCodes.VoiceReconnectCall, false);
                                EnableAction(request.Session, CommandCodes.VoiceRebootCall, false);
                                EnableAction(request.Session, CommandCodes.ContactPickup, voice | chat | mail);
                            }

                            // Events queued during login are dropped before the agent page is
                            // served.
                            request.Session.ClearEvents();
                            // The agent page is served through the per-request processor so that
                            // its settings carry this request's session id.
                            salesForceFiles.ProcessRequest(request, m_Settings, m_Settings["sfAgtFile"]);
                            return;
                        }
                    }

                    // Reached when the body is missing or the login failed.
                    salesForceFiles.ProcessRequest(request, m_Settings, m_Settings["sfLoginFile"]);
                }
                else
                {

                    // An already valid agent in the session skips the login and gets the agent
                    // page directly.
                    salesForceFiles.ProcessRequest(request, m_Settings, m_Settings["sfAgtFile"]);
                }
                #endregion SalesForce support
            }
            else if (string.IsNullOrEmpty(request.Url.Query))
            {
                #region Static files
                if (request.Headers["content-type"] != null)
                {
                    if (request.Headers["content-type"].Value.Equals("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                    { }
                }

                // This is the last URL segment, for example "agent.htm", or "app/" for a directory
                // URL.
                string lastSegment = request.Url.Segments[request.Url.Segments.Length - 1];

                // The shared processor is created on first use and reused by later static and
                // action requests.
                if (m_StaticFilesProcessor == null)
                {
                    m_StaticFilesProcessor = new StaticFilesProcessor(m_StaticFilesPath, m_StaticFilesSettings);
                }

                // A dot at index 0 or no dot at all is treated as a directory. Example: "app/"
                // gives -1 and ".config" gives 0, so both count as directories, while "login.htm"
                // counts as a file.
                if (lastSegment.IndexOf('.') <= 0)
                {
                    //no extension (=directory)

                    string defaultFile = m_Settings["defaultFile"];
                    // Visitors without a valid agent are sent to the login file instead of the
                    // default file.
                    if (!request.Session.ContainsKey("agent") || request.Session["agent"] == null || !((AgentStateMachine)request.Session["agent"]).Valid)
                        defaultFile = m_Settings["loginFile"];

                    // redirect...
                    if (defaultFile != null)
                    {
                        if (!lastSegment.EndsWith("/"))
                        {
                            request.Redirect(new Uri(request.Url.ToString() + "/" + defaultFile).ToString());
                        }
                        else
                        {
                            request.Redirect(new Uri(request.Url, defaultFile).ToString());
                        }
                        // When the setting is null, no redirect happens and the request falls
                        // through to static serving of the directory URL.
                        return;
                    }
                }
                else if ((lastSegment.Equals(m_Settings["agtFile"], StringComparison.OrdinalIgnoreCase) || lastSegment.Equals(m_Settings["supFile"], StringComparison.OrdinalIgnoreCase)) &&
                    (!request.Session.ContainsKey("agent") || request.Session["agent"] == null || !((AgentStateMachine)request.Session["agent"]).Valid))
                {
                    // Requests for the agent or supervisor page without a valid login are
                    // redirected to the login file, resolved next to the requested page.
                    string loginFile = m_Settings["loginFile"];
                    request.Redirect(new Uri(request.Url, loginFile).ToString());
                    return;
                }
                else if (lastSegment.Equals(m_Settings["loginFile"], StringComparison.OrdinalIgnoreCase) &&
                         request.Verb.Equals("POST", StringComparison.OrdinalIgnoreCase))
                {
                    // Same form fields as the SalesForce branch, except that "startpage" sets the
                    // redirect target and "roles" is used as the minimum role.
                    string agent = string.Empty;
                    string password = string.Empty;
                    string domain = string.Empty;
                    string exten = null;
                    string redirect = m_Settings["defaultPage"];
                    string roles = string.Empty;

                    #region Read Post to retrieve login credentials + redirection target
                    // If the body times out or is missing, every field keeps its default and the
                    // login is still attempted with empty credentials.
                    if (request.WaitForCompletion(5000) && request.RawData != null)
                    {
                        foreach (string pair in Encoding.UTF8.GetString(request.RawData).TrimEnd('\r', '\n').Split('&'))
                        {
                            string[] part = pair.TrimEnd('\r', '\n').Split(ProtocolOptions.ValueSeparator, 2);
                            if (part.Length > 1)
                            {
                                try
                                {
                                    part[1] = GlobalObject.unescape(part[1]);
                                }
                                catch
                                { }

                                if (part[0].Equals("useraccount", StringComparison.OrdinalIgnoreCase))
                                    agent = part[1];
                                else if (part[0].Equals("password", StringComparison.OrdinalIgnoreCase))
                                    password = part[1];
                                else if (part[0].Equals("domain", StringComparison.OrdinalIgnoreCase))
                                    domain = part[1];
                                else if (part[0].Equals("extension", StringComparison.OrdinalIgnoreCase))
                                    exten = part[1];
                                else if (part[0].Equals("startpage", StringComparison.OrdinalIgnoreCase))
                                    redirect = part[1];
                                else if (part[0].Equals("roles", StringComparison.OrdinalIgnoreCase))
                                    roles = part[1];
                            }
                        }
                    }
                    #endregion Read Post and get fields
                    AgentStateMachine asm = null;
                    ClientRoles minRole = ClientRoles.None;

                    try
                    {
                        // Enum.Parse ignores case and accepts comma-separated names such as
                        // "agent,supervisor". An empty or unknown value throws, and the catch
                        // leaves the minimum role at None.
                        minRole = (ClientRoles)Enum.Parse(typeof(ClientRoles), roles, true);
                    }
                    catch { }

                    if ((asm = DoLogin(request, agent, password, domain, exten, minRole)) != null)
                    {
                        #region Enable certain actions
                        EnableAllActions(request.Session, false, false);

                        string redirectSup = null;

                        // The Supervisor flag takes precedence. Supervisors land on the supervisor
                        // page with ChatSpy enabled and RequestAssistance disabled, and get none
                        // of the media actions, even if they also hold the Agent role.
                        if ((asm.Roles & ClientRoles.Supervisor) == ClientRoles.Supervisor)
                        {
                            redirectSup = m_Settings["supFile"];
                            EnableAction(request.Session, CommandCodes.ChatSpy, true);
                            EnableAction(request.Session, CommandCodes.RequestAssistance, false);
                        }
                        else
                        {
                            // Every non-supervisor is sent to the agent page. The media actions
                            // are enabled only if the Agent role is also present.
                            redirectSup = m_Settings["agtFile"];
                            if (!asm.Valid)
                                request.Session.AddEvent(new AgentWarningEvent(WarningCodes.IncorrectAdminSettings, new string[] { "User could have incorrect administration settings, please contact your administrator" }));

                            if ((asm.Roles & ClientRoles.Agent) != 0)
                            {
                                bool voice = CanGetMoreVoice(asm);
                                bool chat = CanGetMoreChat(asm);
                                bool mail = CanGetMoreMail(asm);

                                EnableAction(request.Session, CommandCodes.StartScript, true);
                                EnableAction(request.Session, CommandCodes.TerminateContact, true);
                                EnableAction(request.Session, CommandCodes.WaitForCall, voice);
                                EnableAction(request.Session, CommandCodes.WaitForChat, chat);
                                EnableAction(request.Session, CommandCodes.WaitForMail, mail);
                                EnableAction(request.Session, CommandCodes.Pause, false, true);
                                EnableAction(request.Session, CommandCodes.SearchMode, voice);
                                EnableAction(request.Session, CommandCodes.ContactPickup, voice | chat | mail);
                                EnableAction(request.Session, CommandCodes.Ready, voice | chat | mail, false);
                                EnableAction(request.Session, CommandCodes.RequestAssistance, true);
                            }
                        }

                        // redirectSup comes straight from the supFile or agtFile setting, so it is
                        // null only when that setting is absent, and then the voice call actions
                        // stay disabled.
                        if (redirectSup != null)
                        {
                            EnableAction(request.Session, CommandCodes.VoiceNewCall, true);
                            EnableAction(request.Session, CommandCodes.VoicePersonalCall, true);
                            EnableAction(request.Session, CommandCodes.VoiceTrialCall, false);
                            EnableAction(request.Session, CommandCodes.VoiceConsultationCall, false);
                            EnableAction(request.Session, CommandCodes.VoiceReconnectCall, false);
                            EnableAction(request.Session, CommandCodes.VoiceRebootCall, false);
                        }

                        #endregion Enable certain actions

                        request.Session.ClearEvents();
                        // A configured role page overrides any startpage sent in the form.
                        if (!string.IsNullOrEmpty(redirectSup))
                            redirect = redirectSup;

                        Uri target;
                        if (!string.IsNullOrEmpty(redirect) && Uri.TryCreate(request.Url, redirect, out target) &&
                            Uri.Compare(target, request.Url, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) != 0)
                            redirect = m_Settings["defaultPage"];

                        // If no redirect is left, the method continues to the static serving below
                        // and returns the login page itself.
                        if (!string.IsNullOrEmpty(redirect))
                        {
                            Uri start = new Uri(request.Url, redirect);
                            request.Redirect(start.ToString());
                            return;
                        }

                        // otherwise continue and give the static page to the request.               
                    }
                    else
                    {
                        // A failed login goes back to the login page with "?status=404" appended
                        // for the page to read.
                        Uri start = new Uri(request.Url, m_Settings["loginFile"]);
                        request.Redirect(start.ToString() + "?status=404");  // Means not found.
                        return;
                    }
                }

                // Ultimately, if none of the above worked, just serve the static page
                m_StaticFilesProcessor.ProcessRequest(request, m_Settings);

                #endregion Static files
            }
            else
            {
                #region Editing & Commands

                // Substring(1) drops the leading '?'. Empty pieces from doubled separators are
                // discarded.
                string[] querySplit = request.Url.Query.Substring(1).Split(QuerySeparator, StringSplitOptions.RemoveEmptyEntries);

                // Keys are stored in lower case. Query values are kept as sent, without
                // unescaping.
                SortedDictionary<string, string> queryData = new SortedDictionary<string, string>();
                string[] parameters = new string[0];
                int parameterCount = 0;
                foreach (string queryPart in querySplit)
                {
                    // A piece without a value separator is stored with a null value.
                    string[] data = queryPart.Split(ValueSeparator, 2);
                    queryData.Add(data[0].ToLowerInvariant(), data.Length > 1 ? data[1] : null);

                    // The count tests the name as sent, but the stored key is lower case, so
                    // "__P1" is stored but not counted.
                    if (data[0].StartsWith("__p"))
                    {
                        parameterCount++;
                    }
                }

                // "__pN" names are one-based positions. Example: "__p1=a&__p2=b" gives ["a","b"].
                // The array size is the count, so the numbers must run from 1 to the count. Each N
                // lands at index N - 1.
                if (parameterCount > 0)
                {
                    parameters = new string[parameterCount];

                    foreach (string key in queryData.Keys)
                    {
                        if (key.StartsWith("__p"))
                        {
                            parameters[int.Parse(key.Substring(3)) - 1] = queryData[key];
                        }
                    }
                }

                // A POST body that arrives within 5000 ms replaces any query parameters. Each
                // non-empty line becomes one parameter, in order.
                if (request.Verb.Equals("POST", StringComparison.OrdinalIgnoreCase) && request.WaitForCompletion(5000) && request.RawData != null)
                {
                    string postData = Encoding.UTF8.GetString(request.RawData);

                    parameters = postData.TrimEnd('\r', '\n').Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                    if (queryData.ContainsKey("fmt"))
                    {
                        // With fmt=uri, each line is unescaped on its own, and a line that fails
                        // to decode keeps its raw text.
                        if (queryData["fmt"] == "uri")
                        {
                            for (int i = 0; i < parameters.Length; i++)
                            {
                                try
                                {
                                    parameters[i] = GlobalObject.unescape(parameters[i]);
                                }
                                catch
                                { }
                            }
                        }
                        else if (queryData["fmt"] == "form")
                        {
                            // With fmt=form, the body is re-split on '&' and the array reset to
                            // nulls of the same length. "pN" fields fill index N - 1, and other
                            // fields are added to queryData. Example: "p1=x&action=go&p2=y" gives
                            // ["x","y",null] and adds "action". A field that fails to parse is
                            // skipped by the catch.
                            parameters = postData.Split('&');
                            string[] oldParams = (string[])parameters.Clone();
                            for (int i = 0; i < parameters.Length; i++)
                            {
                                parameters[i] = null;
                            }

                            for (int i = 0; i < oldParams.Length; i++)
                            {
                                string[] pSplit = oldParams[i].Split(ValueSeparator, 2);

                                try
                                {
                                    if (pSplit[0].StartsWith("p"))
                                    {
                                        parameters[int.Parse(pSplit[0].Substring(1)) - 1] = GlobalObject.unescape(pSplit[1]);
                                    }
                                    else
                                    {
                                        queryData.Add(pSplit[0].ToLowerInvariant(), GlobalObject.unescape(pSplit[1]));
                                    }
                                }
                                catch
                                { }
                            }
                        }
                    }
                }

                // A query without an "action" key is handled as a static file request, without
                // passing the settings.
                if (!queryData.ContainsKey("action"))
                {
                    if (m_StaticFilesProcessor == null)
                    {
                        m_StaticFilesProcessor = new StaticFilesProcessor(m_StaticFilesPath, m_StaticFilesSettings);
                    }

                    m_StaticFilesProcessor.ProcessRequest(request);
                }
                else
                {
                    #region Parameters processing
                    // Date and Expires both hold the current time in RFC1123 format, together with
                    // no-cache, so action responses are not reused from a cache.
                    DateTime now = DateTime.Now;
                    string formattedNow = now.ToString("r");

                    request.Response.Headers.Add("date", formattedNow);
                    request.Response.Headers.Add("cache-control", "no-cache");
                    request.Response.Headers.Add("expires", formattedNow);
                    #endregion Parameters processing

                    try
                    {
                        #region Action handling
                        // A missing value (null) or an empty action throws here or at the index,
                        // and the catch below turns that into a 404. Action names are matched in
                        // lower case.
                        string actionName = queryData["action"].ToLowerInvariant();
                        ActionInfo actionHandler = null;

                        // Names starting with '~' are system actions looked up in m_SystemActions,
                        // and no logged-in agent is needed. An unknown name leaves the handler
                        // null, which leads to 404 "Unknown action".
                        if(actionName[0] == '~')
                        {
                            m_SystemActions.TryGetValue(actionName, out actionHandler);
                        }
                        else
                        {
                            AgentStateMachine asm = null;

                            // The agent may be null when nobody is logged in. Extension functions
                            // are still invoked with the null agent.
                            if (request.Session.ContainsKey("agent"))
                            {
                                asm = request.Session["agent"] as AgentStateMachine;
                            }

                            // Extension functions are looked up before the agent's standard
                            // actions, so an extension with the same name as a command code takes
                            // precedence.
                            if (ExtensionFunctions.Contains(actionName))
                            {
                                AgentExtensions.IExtensionFunction extFunc = ExtensionFunctions[actionName];
                                // The argument array is sized to the declared parameters. Request
                                // parameters beyond that are ignored, missing ones stay null, and
                                // a data type not listed below also leaves null.
                                object[] extParams = new object[extFunc.Parameters.Length];
                                for (int paramIdx = 0; paramIdx < parameters.Length && paramIdx < extFunc.Parameters.Length; paramIdx++)
                                {
                                    switch(extFunc.Parameters[paramIdx].DataType)
                                    {
                                        case AgentExtensions.SimpleDataType.String:
                                            extParams[paramIdx] = parameters[paramIdx];
                                            break;

                                        case AgentExtensions.SimpleDataType.Int:
                                            // Empty or missing text becomes 0. Text that does not
                                            // parse throws, and the outer catch answers 404.
                                            extParams[paramIdx] = string.IsNullOrEmpty(parameters[paramIdx]) ? 0 : int.Parse(parameters[paramIdx]);
                                            break;

                                        case AgentExtensions.SimpleDataType.Float:
                                            extParams[paramIdx] = string.IsNullOrEmpty(parameters[paramIdx]) ? (float)0 : float.Parse(parameters[paramIdx]);
                                            break;

                                        case AgentExtensions.SimpleDataType.DateTime:
                                            // The number is read as milliseconds since 1970-01-01
                                            // UTC and then converted to local time. Example:
                                            // "86400000" becomes 1970-01-02 00:00 UTC.
                                            extParams[paramIdx] = (new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds(string.IsNullOrEmpty(parameters[paramIdx]) ? 0 : double.Parse(parameters[paramIdx])).ToLocalTime();
                                            break;
                                    }
                                }

                                object res = null;
                                // IExtensionFunction2 also receives the request. When it reports
                                // IsRequestProcessor, it has produced the response itself, so the
                                // method returns without sending anything.
                                if(extFunc is AgentExtensions.IExtensionFunction2)
                                {
                                    res = ((AgentExtensions.IExtensionFunction2)extFunc).Invoke(request.Session, request, asm, extParams);
                                    if(((AgentExtensions.IExtensionFunction2)extFunc).IsRequestProcessor)
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    res = extFunc.Invoke(request.Session, asm, extParams);
                                }

                                // An array result gives one line per element. An element that is
                                // itself an array gives its fields joined by commas. Example:
                                // {{1,"a"},{2,"b"}} is sent as "1,a", newline, "2,b". A null
                                // element or field throws at GetType, and the catch answers 404.
                                if(res != null)
                                {
                                    if(res.GetType().IsArray)
                                    {
                                        // Capacity is a rough guess of 100 characters per record,
                                        // only to limit buffer growth.
                                        StringBuilder multiResponse = new StringBuilder(((Array)res).Length * 100);
                                        for(int recordIdx = 0; recordIdx < ((Array)res).Length; recordIdx++)
                                        {
                                            object record = ((Array)res).GetValue(recordIdx);
                                            if(record.GetType().IsArray)
                                            {
                                                if(recordIdx > 0)
                                                {
                                                    multiResponse.AppendLine();
                                                }

                                                for(int fieldIdx = 0; fieldIdx < ((Array)record).Length; fieldIdx++)
                                                {
                                                    object field = ((Array)record).GetValue(fieldIdx);
                                                    Type fieldType = field.GetType();

                                                    if(fieldIdx > 0)
                                                    {
                                                        multiResponse.Append(',');
                                                    }

                                                    if(field is DateTime)
                                                    {
                                                        // DateTime fields become milliseconds since the Unix
                                                        // epoch in UTC, the inverse of the parameter parsing
                                                        // above. Integer division drops any fraction of a
                                                        // millisecond.
                                                        multiResponse.Append((((DateTime)field).ToUniversalTime().Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / TimeSpan.TicksPerMillisecond);
                                                    }
                                                    else
                                                    {
                                                        multiResponse.Append(field.ToString());
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if(recordIdx > 0)
                                                {
                                                    multiResponse.AppendLine();
                                                }

                                                if(record is DateTime)
                                                {
                                                    multiResponse.Append((((DateTime)record).ToUniversalTime().Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / TimeSpan.TicksPerMillisecond);
                                                }
                                                else
                                                {
                                                    multiResponse.Append(record.ToString());
                                                }
                                            }
                                        }

                                        request.Response.SendText(multiResponse.ToString());
                                    }
                                    else
                                    {
                                        string sres;

                                        // A single DateTime result uses the same epoch-millisecond
                                        // form as array fields, so the client reads dates one way.
                                        if(res is DateTime)
                                        {
                                            sres = ((((DateTime)res).ToUniversalTime().Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / TimeSpan.TicksPerMillisecond).ToString();
                                        }
                                        else
                                        {
                                            sres = res.ToString();
                                        }

                                        request.Response.SendText(sres);
                                    }

                                    return;
                                }

                                // A function with no result has still run.
                                request.Reject(200);
                                return;
                            }
                            else if (asm != null)
                            {
                                // Otherwise a logged-in agent's action name must be a CommandCodes
                                // name, matched regardless of case. An unknown name throws and
                                // ends in a 404. Without an agent, the handler stays null and the
                                // request gets "Unknown action".
                                CommandCodes cc = (CommandCodes)Enum.Parse(typeof(CommandCodes), actionName, true);
                                actionHandler = asm.StandardActions[cc];
                            }
                        }

                        if (actionHandler != null)
                        {
                            // Every handler is called with the same three arguments: the request,
                            // the lower-cased query dictionary and the positional parameters. An
                            // exception inside it arrives wrapped in TargetInvocationException.
                            actionHandler.Handler.DynamicInvoke(
                                new object[] { request, queryData, parameters });
                        }
                        else
                        {
                            request.Reject(404, "Unknown action");
                        }

                        #endregion Action handling
                    }
                    catch (TargetInvocationException tie)
                    {
                        // The innermost exception is logged, but the reply carries the wrapper's
                        // message.
                        BaseApplication.Monitoring.Log(tie.GetBaseException());
                        request.Reject(404, tie.Message);
                    }
                    catch (Exception e)
                    {
                        // Parse errors, missing keys and other failures in action handling all end
                        // as a logged 404 carrying the exception text.
                        BaseApplication.Monitoring.Log(e);
                        request.Reject(404, e.Message);
                    }
                }
                #endregion Editing & Commands
            }
        }
        #endregion Request processing

        /// <summary>
        /// Search order is qualification, then activity, then campaign, then the first global
        /// settings entry. Default passes to the next level. YesTranscription returns that object's
        /// id. The other two values stop the search with null. Example: qualification Default and
        /// activity YesTranscription returns the activity id.
        /// </summary>
        private string GetTranscribeRequestor(ContactInfo cInfo)
        {
            // The qualification is skipped only when null, while activity and campaign ids are
            // also skipped when empty.
            if(cInfo.LastQualification != null)
            {
                Qualification q = m_AdminAccess.GetQualification(cInfo.LastQualification);
                if (q != null)
                {
                    switch (q.AutomaticTranscriptionBehavior)
                    {
                        case AutomaticTranscriptionBehavior.Default: break;
                        case AutomaticTranscriptionBehavior.YesTranscription: return q.Id;
                        case AutomaticTranscriptionBehavior.ForceYesTranscription: case AutomaticTranscriptionBehavior.NoTranscription: return null;
                    }
                }
            }

            if(!string.IsNullOrEmpty(cInfo.ActivityId))
            {
                IActivity a = m_AdminAccess.GetActivity(cInfo.ActivityId);
                if(a != null)
                {
                    switch(a.AutomaticTranscriptionBehavior)
                    {
                        case AutomaticTranscriptionBehavior.Default: break;
                        case AutomaticTranscriptionBehavior.YesTranscription: return a.Id;
                        case AutomaticTranscriptionBehavior.ForceYesTranscription: case AutomaticTranscriptionBehavior.NoTranscription: return null;
                    }
                }
            }

            if (!string.IsNullOrEmpty(cInfo.CampaignId))
            {
                Campaign c = m_AdminAccess.GetCampaign(cInfo.CampaignId);
                if (c != null)
                {
                    switch (c.AutomaticTranscriptionBehavior)
                    {
                        case AutomaticTranscriptionBehavior.Default: break;
                        case AutomaticTranscriptionBehavior.YesTranscription: return c.Id;
                        case AutomaticTranscriptionBehavior.ForceYesTranscription: case AutomaticTranscriptionBehavior.NoTranscription: return null;
                    }
                }
            }

            // Only the first settings entry is read. With no entries the result is null.
            if (m_AdminAccess.Settings.Length > 0)
            {
                switch (m_AdminAccess.Settings[0].AutomaticTranscriptionBehavior)
                {
                    case AutomaticTranscriptionBehavior.YesTranscription: return m_AdminAccess.Settings[0].Id;
                    case AutomaticTranscriptionBehavior.ForceYesTranscription: case AutomaticTranscriptionBehavior.NoTranscription: return null;
                    case AutomaticTranscriptionBehavior.Default:
                        // Default has no level left to pass to at the global level, so it is
                        // traced and treated as no transcription.
                        Trace.WriteLine("AutomaticTranscriptionBehavior should not be set to default on global settings!", "Transcriptions"); return null;
                }
            }

            return null;
        }

        /// <summary>
        /// A null requestor means no transcription. Otherwise the dispatcher gets the contact id,
        /// the requestor id, a null third argument and the rule set chosen from the contact's last
        /// qualification and activity.
        /// </summary>
        private void HandleTranscription(ContactInfo cInfo)
        {
            string requestor = GetTranscribeRequestor(cInfo);
            if (requestor != null)
            {
                m_Dispatcher.Transcribe(cInfo.Id, requestor, (string)null, this.m_AdminAccess.GetTranscribeRuleSet(cInfo.LastQualification, cInfo.ActivityId));
            }
        }
    }
}
