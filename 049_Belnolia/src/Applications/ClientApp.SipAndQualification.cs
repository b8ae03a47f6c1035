/*
 * Handles SIP phone login and logout by extension, serves static files with per-browser copies of
 * text files, and applies an agent's qualification of a contact. Logins and logouts share
 * m_SipRegistrations, keyed by extension, and report agent state to m_Dispatcher.
 * ProcessNonQueryRequest calls MakeSpecificFile when a browser copy is missing or older than its
 * source, then sends the file with cache headers. SetQualification resolves the qualification and
 * passes it through up to four workflows, each able to replace the contact or qualification data.
 * It then records the result, writes the last qualification to the contact table for inbound or
 * search contacts, and stores the dialer action on the contact.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using ZalriRex;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using ZalriRex.Dispatcher;
using Belnolia.Api;
using Belnolia.Api.Models;
using Belnolia.Api.Models.WorkflowModels;
using Belnolia.Applications.AgentExtensions;
using Belnolia.Client;
// The contact state of the dialer actions below (ZalriRex.Data and Belnolia.Api.Models both name one).
using ContactState = ZalriRex.Data.ContactState;

namespace Belnolia.Applications
{
    public partial class ClientApp : ClientBaseApplication, IAgentExtensionRegistrar
    {
        /// <summary>
        /// Processes a SIP login for agent connectivity from a SNOM phone or equivalent.
        /// Without an account, returns the SNOM XML input screen asking for the user account;
        /// with an account, registers the agent in the dispatcher for the given extension.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="commands"></param>
        /// <param name="parameters"></param>
        private void ProcessActionSipLogin(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            // The extension is required in both branches: it is the key into m_SipRegistrations
            // and is echoed back in the login screen's query string.
            if (!commands.ContainsKey("ext"))
            {
                request.Reject(400);
                return;
            }
            StringBuilder builder = new StringBuilder();
            AgentStateMachine asm = null;
            ZalriRex.Admin.Agent agent = null;
            // An "account" key, even with an empty value, marks a submitted login; without it the
            // phone only gets the account input screen.
            if (commands.ContainsKey("account"))
            {
                if (string.IsNullOrEmpty(commands["account"]))
                    builder.Append("<SnomIPPhoneText><Title>Error</Title><Prompt>Invalid user account</Prompt><Text>Invalid user account.</Text></SnomIPPhoneText>");
                else
                {
                    // A registration already held for this extension is dropped, and its agent is
                    // marked Disconnected if still valid, so a new login on the same phone
                    // replaces the previous agent; the old state machine is reused only when
                    // valid.
                    if (m_SipRegistrations.TryGetValue(commands["ext"], out asm))
                        m_SipRegistrations.Remove(commands["ext"]);
                    if (asm != null && asm.Valid)
                        m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, asm.AgentID, "@@SessionState", "Disconnected");
                    else
                        asm = new AgentStateMachine(this, request.Session);
                    // Any exception from setting the account or from the admin lookup is
                    // swallowed, which leaves agent null so the check below rejects the request.
                    try
                    {
                        asm.Account = commands["account"];
                        agent = m_AdminAccess.GetAgentByAccount(asm.Account);
                    }
                    catch
                    {
                    }
                }
                // A null agent covers an empty account, an unknown account and a failed lookup
                // alike, and all of them get the same 404.
                if (agent == null || !agent.Active)
                {
                    request.Reject(404, "Invalid user identification");
                    return;
                }
                // Team membership is required because the team ids are published to the dispatcher
                // below; an agent with no team cannot be routed.
                if (agent.AgentTeams.Count < 1)
                {
                    request.Reject(404, "User must be member of a team, please contact your administrator");
                    return;
                }
                // Values come from the admin record rather than from the query, so Account takes
                // the stored spelling, not the typed one.
                asm.SessionID = request.Session.SessionID;
                asm.AgentID = agent.Id;
                asm.Account = agent.Account;
                asm.Name = agent.Description;
                asm.Extension = commands["ext"];
                // When no dispatcher item exists for the agent, this login creates it and sets
                // OwnAgent; an item that already exists is reused as it is.
                if (m_Dispatcher.ListItemData(DispatcherItemTypes.Agent, asm.AgentID) == null)
                {
                    asm.OwnAgent = true;
                    m_Dispatcher.AddItem(DispatcherItemTypes.Agent, asm.AgentID);
                }
                m_Dispatcher.SetItemData(DispatcherItemTypes.Agent, asm.AgentID, "@@Extension", commands["ext"]);
                // Copies each team id into a plain array, which is the form stored under @@Teams.
                string[] teams = new string[agent.AgentTeams.Count];
                for (int i = 0; i < teams.Length; i++)
                    teams[i] = agent.AgentTeams[i].TeamId;
                // The instance id is read from AppDomain data; it is null when that slot is unset
                // or holds something other than a string.
                m_Dispatcher.SetItemData(DispatcherItemTypes.Agent, asm.AgentID, "@@SessionManager", AppDomain.CurrentDomain.GetData("ApplicationServerInstanceId") as string);
                m_Dispatcher.SetItemData(DispatcherItemTypes.Agent, asm.AgentID, new string[] {
           "@@Account", "@@Teams" }, new object[] { asm.Account, teams });
                // Connected is triggered only after extension, session manager, account and teams
                // are stored, so listeners reacting to the state change find that data in place.
                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, asm.AgentID, "@@SessionState", "Connected");
                // The earlier registration for this extension was removed above, so the key is
                // free when the new state machine is added.
                m_SipRegistrations.Add(commands["ext"], asm);
            }
            else
            {
                // The input screen posts back to the request URL with its query string cut off,
                // plus the parameters "action=~sip_login&ext=<ext>&account=<typed value>", which
                // re-enters this method through the login branch. If the URL had no '?', IndexOf
                // would return -1 and Substring would throw.
                builder.AppendFormat("<SnomIPPhoneInput><Title>Belnolia login</Title><Prompt>Prompt</Prompt><URL>{0}</URL><InputItem><DisplayName>User account</DisplayName><QueryStringParam>action=~sip_login&ext={1}&account</QueryStringParam><DefaultValue/><InputFlags>n</InputFlags></InputItem></SnomIPPhoneInput>", request.Url.AbsoluteUri.Substring(0, request.Url.AbsoluteUri.IndexOf('?')), commands["ext"]);
            }
            // After a successful login the builder is still empty, so the phone receives an empty
            // text/xml body.
            request.Response.Headers.Add("content-type", "text/xml");
            request.Response.SendText(builder.ToString().TrimEnd());
        }

        /// <summary>
        /// Logout removes the extension's registration and marks its agent Disconnected when the
        /// state machine is still valid. An extension that is not registered is answered the same
        /// way, so repeated logouts are harmless.
        /// </summary>
        private void ProcessActionSipLogout(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            if (!commands.ContainsKey("ext"))
            {
                request.Reject(400);
                return;
            }
            AgentStateMachine asm = null;
            if (m_SipRegistrations.TryGetValue(commands["ext"], out asm))
            {
                m_SipRegistrations.Remove(commands["ext"]);
                if (asm != null && asm.Valid)
                    m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, asm.AgentID, "@@SessionState", "Disconnected");
            }
            // Reject with 200 is used here to send a bare success status with no body.
            request.Reject(200);
        }

        /// <summary>
        /// Builds the browser specific copy of a static file, applying the browser
        /// conditional blocks and the replacements it declares.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="specificFileName"></param>
        /// <seealso cref="BrowserType">
        /// Special internal ZalriRex class for browser detection.
        /// </seealso>
        private void MakeSpecificFile(string fileName, string specificFileName, BrowserType browserType)
        {
            // The lock covers the whole read, transform and write, so two requests generating
            // browser copies at once cannot interleave their file writes.
            lock (m_StaticFilesLock)
            {
                StringBuilder content = new StringBuilder();
                NameValueCollection replaces = new NameValueCollection();
                // print is the current block state: true copies lines, false drops them.
                // Directives do not nest; each one resets or flips this flag, and the block lasts
                // until the next directive.
                bool print = true;
                string[] lines = File.ReadAllLines(fileName);
                for (int index = 0; index < lines.Length; ++index)
                {
                    if (lines[index].StartsWith("<!IS_BROWSER_NOT") || lines[index].StartsWith("/*<!IS_BROWSER_NOT") || lines[index].StartsWith("//<!IS_BROWSER_NOT"))
                    {
                        string[] browsers = lines[index].Split(new char[] { ' ', ',', '>' });
                        print = true;
                        for (int bi = 1; bi < browsers.Length; ++bi)
                        {
                            if (browsers[bi].Length > 0 && browsers[bi][0] != '*')
                            {
                                try
                                {
                                    // Names are parsed case-insensitively. A name that is not a
                                    // BrowserVariants member throws and is ignored, so a
                                    // misspelled name neither includes nor excludes anything.
                                    BrowserVariants notBrowser = (BrowserVariants)Enum.Parse(typeof(BrowserVariants), browsers[bi], true);
                                    if (browserType.Variant == notBrowser)
                                    {
                                        // Exclusion rule: the block is dropped as soon as one
                                        // listed name matches the requesting browser; otherwise it
                                        // stays printed.
                                        print = false;
                                        break;
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        continue;
                    }
                    else if (lines[index].StartsWith("<!IS_BROWSER_ELSE") || lines[index].StartsWith("/*<!IS_BROWSER_ELSE") || lines[index].StartsWith("//<!IS_BROWSER_ELSE"))
                    {
                        // ELSE simply inverts the current state, so it only makes sense directly
                        // after an IS_BROWSER or IS_BROWSER_NOT line.
                        print = !print;
                        continue;
                    }
                    else if (lines[index].StartsWith("<!IS_BROWSER") || lines[index].StartsWith("/*<!IS_BROWSER") || lines[index].StartsWith("//<!IS_BROWSER"))
                    {
                        // A directive with no usable names leaves print true, so a bare
                        // "<!IS_BROWSER>" line acts as the end of a conditional block.
                        string[] browsers = lines[index].Split(new char[] { ' ', ',', '>' });
                        print = true;
                        for (int bi = 1; bi < browsers.Length; ++bi)
                        {
                            if (browsers[bi].Length > 0 && browsers[bi][0] != '*')
                            {
                                try
                                {
                                    // Inclusion rule: the first name that parses turns printing
                                    // off, and a match turns it back on. For "<!IS_BROWSER X,Y>"
                                    // with variant Y, X sets false and Y then sets true. If no
                                    // name parses, the block stays printed.
                                    BrowserVariants notBrowser = (BrowserVariants)Enum.Parse(typeof(BrowserVariants), browsers[bi], true);
                                    print = false;
                                    if (browserType.Variant == notBrowser)
                                    {
                                        print = true;
                                        break;
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        continue;
                    }
                    else if (lines[index].StartsWith("<!REPLACE") || lines[index].StartsWith("/*<!REPLACE") || lines[index].StartsWith("//<!REPLACE"))
                    {
                        // REPLACE lines count only inside a printed block, so replacements can
                        // differ per browser. Token 1 is the search text and token 2 the
                        // replacement, so neither may contain a space, comma or '>'. Lines with
                        // fewer than two arguments are ignored. A repeated search key accumulates
                        // values, which the collection returns joined by commas.
                        if (print)
                        {
                            string[] replacements = lines[index].Split(new char[] { ' ', ',', '>' });
                            if (replacements.Length > 2)
                            {
                                replaces.Add(replacements[1], replacements[2]);
                            }
                        }
                        continue;
                    }
                    else if (print)
                    {
                        content.AppendLine(lines[index]);
                    }
                }
                // Replacements run after all lines are collected, so they also affect text that
                // appeared above the REPLACE line. They are applied in the order in which their
                // keys were first added.
                for (int ib = 0; ib < replaces.Count; ++ib)
                {
                    // Decoding these entities lets a replacement contain characters the tokenizer
                    // would split on; for example "&lt;b&gt;" becomes "<b>" and "&nbsp;" becomes a
                    // single space.
                    string replacement = replaces[ib].Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").Replace("&nbsp;", " ").Replace("&quot;", "\"");
                    content.Replace(replaces.GetKey(ib), replacement);
                }
                // Built-in placeholders are substituted after the declared replacements: the
                // application id, the browser variant name and the server version.
                content.Replace("<!CR_LOCATION>", m_AppID);
                content.Replace("<!CR_BROWSER>", browserType.Variant.ToString());
                content.Replace("<!CR_VERSION>", BasePacket.ServerVersion);
                // Encoding.UTF8 makes WriteAllText emit a byte order mark. The new write time
                // makes this copy newer than its source, which is the test ProcessNonQueryRequest
                // uses to decide whether to regenerate.
                File.WriteAllText(specificFileName, content.ToString(), Encoding.UTF8);
            }
        }

        /// <summary>
        /// Process all non query HTTP requests that are not already simplified or trapped differently,
        /// serving the requested static file (browser specific for text files).
        /// </summary>
        /// <param name="request">
        /// Standard ZalriRex HTTP request with URL, methods and session(+context).
        /// </param>
        /// <returns>
        /// No return value or type, but HTTP response object is set through the request object
        /// that is provided as a parameter. Response code, mime type, size and content beside
        /// cache parameters. Every HTTP request is suppose to have a response, even the error
        /// responses.
        /// </returns>
        public void ProcessNonQueryRequest(IHttpRequest request)
        {
            HttpSession session = (HttpSession)request.Session;

            // For a URL such as "/app/x.js" the segments are "/", "app/" and "x.js". Only the
            // third segment names the file, and anything after it is not used.
            if (request.Url.Segments.Length < 3)
            {
                request.Reject(404);
                return;
            }

            string filePath = Path.Combine(m_StaticFilesPath, request.Url.Segments[2]);
            string specificFilePath;
            // The extension is looked up as a substring of ".htm.html.js.vbs.txt". A file with no
            // extension gives an empty string, which IndexOf finds at position 0, so such files
            // also take the browser-specific path.
            if (".htm.html.js.vbs.txt".IndexOf(Path.GetExtension(filePath).ToLowerInvariant()) >= 0)
            {
                // For family F and variant V, "main.js" maps to "main.F.V.js" in the same folder,
                // giving one cached copy per browser.
                specificFilePath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + "." + session.Browser.Family + "." + session.Browser.Variant + Path.GetExtension(filePath));
                // The copy is rebuilt when it is missing or the source was written later. If the
                // source is gone, an existing copy is still served as it is.
                if (File.Exists(filePath) && (!File.Exists(specificFilePath) || File.GetLastWriteTimeUtc(filePath) > File.GetLastWriteTimeUtc(specificFilePath)))
                    MakeSpecificFile(filePath, specificFilePath, session.Browser);
            }
            else
                specificFilePath = filePath;
            // This applies to both text and non-text files: when no file exists at the resolved
            // path, the request gets 404.
            if (!File.Exists(specificFilePath))
            {
                request.Reject(404);
                return;
            }
            // Last-Modified and ETag both come from the served file's write time, so regenerating
            // the copy changes both.
            DateTime lastModified = File.GetLastWriteTimeUtc(specificFilePath);
            request.Response.Headers.Add("Last-Modified", lastModified.ToString("r"));
            request.Response.Headers.Add("ETag", new StringValue(lastModified.Ticks.ToString(), true, '"'));
            string now = DateTime.UtcNow.ToString("r");
            // Expires is five minutes after the response time, for example 10:05:00 for a request
            // at 10:00:00 UTC. "r" produces RFC 1123 dates, and "private" keeps shared caches from
            // storing the file.
            string expires = DateTime.UtcNow.AddMinutes(5.0).ToString("r");
            request.Response.Headers.Add("Date", now);
            request.Response.Headers.Add("Cache-Control", "private");
            request.Response.Headers.Add("Expires", expires);
            request.Response.SendFile(specificFilePath);
        }

        /// <summary>
        /// Returns false only when another agent is primary on the contact. Every other path,
        /// including the logged error paths, returns true. The qualification model flows from
        /// lookup, through the workflows, to the dispatcher triggers and dialer action.
        /// </summary>
        private bool SetQualification(ContactInfo cinfo, string qualificationIdentifier, IHttpSession session, AgentStateMachine state, string callbackDate, string callbackPhone, string memo, string callbackTargetAgent, int qualificationValue)
        {
            // The identifier is tried first as a qualification id. If that fails, it is matched as
            // a custom code against the qualification set configured on the contact's campaign.
            var qualif = m_AdminAccess.GetQualification(qualificationIdentifier);
            if (qualif == null)
            {
                qualif = GetQualificationIdByCustomCode(qualificationIdentifier, m_AdminAccess.GetQualification(m_AdminAccess.GetCampaign(cinfo.CampaignId).Qualification));
                if (qualif != null)
                    BaseApplication.Monitoring.Log($"Retrieval of qualification by custom code [{qualificationIdentifier}] in the context of {cinfo.CampaignId} returned {qualif.Id}",
                        "CrBelnoliaClient");
            }
            // The caller's value overrides Positive only when the qualification allows it and the
            // value is above zero; zero or a negative value keeps the configured one.
            if (qualif != null && qualif.PositiveUpdatable && qualificationValue > 0)
                qualif.Positive = qualificationValue;


            // "*" means no callback number and is normalised to an empty string.
            if(callbackPhone=="*") callbackPhone = "";

            // Defaults to 3 * 24 * 60 = 4320, in whatever unit CallbackValidity uses. Outbound
            // activities use their own callback rule, and inbound ones use the rule of their
            // callback activity when one is set. Any failure, such as a missing activity, keeps
            // the default.
            int callbackValidity = 3 * 24 * 60;
            try
            {
                var actOrOutAct = m_AdminAccess.GetActivity(cinfo.ActivityId);
                if (actOrOutAct is ZalriRex.Admin.OutboundActivity)
                {
                    callbackValidity = (actOrOutAct as OutboundActivity).CallbackRule.CallbackValidity;
                }
                else
                {
                    var actIn = actOrOutAct as InboundActivity;
                    if (!String.IsNullOrEmpty(actIn.CallbackActivityId))
                    {
                        callbackValidity = (m_AdminAccess.GetOutboundActivity(actIn.CallbackActivityId).CallbackRule.CallbackValidity);
                    }
                }
            }
            catch (Exception)
            {
            }

            // From here on apiQual, not qualif, is the working value; each workflow below may
            // replace it, and the dispatch section reads only from it.
            var apiQual = qualif.ToApiModel(qualificationIdentifier, memo, callbackDate, callbackPhone, callbackTargetAgent, callbackValidity);

            #region [-> Call global WF]

            // Workflows run in a fixed order: global, campaign, activity, then qualification. Each
            // receives the current contact and qualification models, so a later workflow sees the
            // earlier ones' changes and the qualification workflow decides last. A failure in one
            // is logged and does not stop the others.
            try
            {
                if (!string.IsNullOrEmpty(m_AdminAccess.GlobalWorkflow))
                {
                    Guid globalWorkflowId = Guid.Parse(m_AdminAccess.GlobalWorkflow);

                    var apiManager = this.Domain["ApiManager"] as IApiManager;

                    var apiContact = cinfo.ToApiModel();
                    var res = apiManager.WorkflowController.Invoke(globalWorkflowId, WorkflowEventCodes.OnQualificationDone, new object[] { apiContact, apiQual, apiManager.DynamicParamsApi.ListContactDynamicParameters(cinfo.Id), m_AdminAccess.GetWorkflowSettings(null, m_AdminAccess.GlobalWorkflow) });

                    // Results are looked up by class-mapping key. A value under the qualification
                    // key that is not an AgentQualificationAction turns apiQual into null through
                    // the 'as' cast, which skips all dispatching below.
                    var classContactInfoKey = ClassMapping.GetClassMapping(typeof(Belnolia.Api.Models.AgentContactInfo)).Key;
                    if (res != null && res.ContainsKey(classContactInfoKey))
                        cinfo.UpdateFromApiModel(res[classContactInfoKey] as Belnolia.Api.Models.AgentContactInfo);

                    var classQualifKey = ClassMapping.GetClassMapping(typeof(Belnolia.Api.Models.AgentQualificationAction)).Key;
                    if (res != null && res.ContainsKey(classQualifKey))
                        apiQual = (res[classQualifKey] as Belnolia.Api.Models.AgentQualificationAction);
                }
            }
            catch (Exception ex)
            {
                BaseApplication.Monitoring.Log(ex, "CrBelnoliaClient");
            }

            #endregion

            #region [->Call Campaign WF]

            // The campaign workflow gets settings scoped by the campaign id; the global one above
            // passes a null scope.
            try
            {
                var camp = m_AdminAccess.GetCampaign(cinfo.CampaignId);
                if (camp != null && !String.IsNullOrEmpty(camp.WorkflowId))
                {
                    Guid campWorkflowId = Guid.Parse(camp.WorkflowId);

                    var apiManager = this.Domain["ApiManager"] as IApiManager;

                    var apiContact = cinfo.ToApiModel();
                    var res = apiManager.WorkflowController.Invoke(campWorkflowId, WorkflowEventCodes.OnQualificationDone, new object[] { apiContact, apiQual, apiManager.DynamicParamsApi.ListContactDynamicParameters(cinfo.Id), m_AdminAccess.GetWorkflowSettings(camp.Id, camp.WorkflowId) });

                    var classContactInfoKey = ClassMapping.GetClassMapping(typeof(Belnolia.Api.Models.AgentContactInfo)).Key;
                    if (res != null && res.ContainsKey(classContactInfoKey))
                        cinfo.UpdateFromApiModel(res[classContactInfoKey] as Belnolia.Api.Models.AgentContactInfo);

                    var classQualifKey = ClassMapping.GetClassMapping(typeof(Belnolia.Api.Models.AgentQualificationAction)).Key;
                    if (res != null && res.ContainsKey(classQualifKey))
                        apiQual = (res[classQualifKey] as Belnolia.Api.Models.AgentQualificationAction);
                }
            }
            catch (Exception ex)
            {
                BaseApplication.Monitoring.Log(ex, "CrBelnoliaClient");
            }

            #endregion

            #region [->Call Activity WF]

            // Same pattern for the activity, with settings scoped by the activity id.
            try
            {
                var act = m_AdminAccess.GetActivity(cinfo.ActivityId);
                if (act != null && !String.IsNullOrEmpty(act.WorkflowId))
                {
                    Guid activityWorkflowId = Guid.Parse(act.WorkflowId);

                    var apiManager = this.Domain["ApiManager"] as IApiManager;

                    var apiContact = cinfo.ToApiModel();
                    var res = apiManager.WorkflowController.Invoke(activityWorkflowId, WorkflowEventCodes.OnQualificationDone, new object[] { apiContact, apiQual, apiManager.DynamicParamsApi.ListContactDynamicParameters(cinfo.Id), m_AdminAccess.GetWorkflowSettings(act.Id, act.WorkflowId) });

                    var classContactInfoKey = ClassMapping.GetClassMapping(typeof(Belnolia.Api.Models.AgentContactInfo)).Key;
                    if (res != null && res.ContainsKey(classContactInfoKey))
                        cinfo.UpdateFromApiModel(res[classContactInfoKey] as Belnolia.Api.Models.AgentContactInfo);

                    var classQualifKey = ClassMapping.GetClassMapping(typeof(Belnolia.Api.Models.AgentQualificationAction)).Key;
                    if (res != null && res.ContainsKey(classQualifKey))
                        apiQual = (res[classQualifKey] as Belnolia.Api.Models.AgentQualificationAction);
                }
            }
            catch (Exception ex)
            {
                BaseApplication.Monitoring.Log(ex, "CrBelnoliaClient");
            }

            #endregion

            #region [->Call Qualif WF]

            // Runs only when a qualification was resolved and has a workflow of its own.
            try
            {
                if (qualif != null && !String.IsNullOrEmpty(qualif.WorkflowId))
                {
                    Guid qualifWorkflowId = Guid.Parse(qualif.WorkflowId);

                    var apiManager = this.Domain["ApiManager"] as IApiManager;

                    var apiContact = cinfo.ToApiModel();
                    var res = apiManager.WorkflowController.Invoke(qualifWorkflowId, WorkflowEventCodes.OnQualificationDone, new object[] { apiContact, apiQual, apiManager.DynamicParamsApi.ListContactDynamicParameters(cinfo.Id), m_AdminAccess.GetWorkflowSettings(qualif.Id, qualif.WorkflowId) });

                    var classContactInfoKey = ClassMapping.GetClassMapping(typeof(Belnolia.Api.Models.AgentContactInfo)).Key;
                    if (res != null && res.ContainsKey(classContactInfoKey))
                        cinfo.UpdateFromApiModel(res[classContactInfoKey] as Belnolia.Api.Models.AgentContactInfo);

                    var classQualifKey = ClassMapping.GetClassMapping(typeof(Belnolia.Api.Models.AgentQualificationAction)).Key;
                    if (res != null && res.ContainsKey(classQualifKey))
                        apiQual = (res[classQualifKey] as Belnolia.Api.Models.AgentQualificationAction);
                }
            }
            catch (Exception ex)
            {
                BaseApplication.Monitoring.Log(ex, "CrBelnoliaClient");
            }
            #endregion

            // A null apiQual is only logged; the method still returns true.
            if (apiQual != null)
            {
                if (!String.IsNullOrEmpty(state.AgentID) && !String.IsNullOrEmpty(cinfo.Id))
                {
                    // If another agent is recorded as active on the contact and this agent is not
                    // a conference member, the qualification is refused. With no active agent
                    // recorded, any agent may qualify.
                    string pid = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, cinfo.Id, "@@ActiveAgent") as string;
                    if (pid != null && pid != state.AgentID && !cinfo.ConferenceMembers.Contains(state.AgentID))
                    {
                        BaseApplication.Monitoring.Log(String.Format("Agent {0} is not primary on contact {1} and cannot qualify", state.AgentID, cinfo.Id));
                        return false;
                    }
                    // Builds the statistics record from apiQual. Parameters joins callback start,
                    // number and target agent with ';', so an empty number and target give
                    // "<start>;;".
                    ContactQualification q = new ContactQualification();
                    q.Argued = apiQual.Argued;
                    q.ContactId = cinfo.Id;
                    q.ContactQualificationId = apiQual.Id;
                    q.OriginatorId = state.AgentID;
                    q.OriginatorType = OriginatorType.Agent;
                    q.Positive = apiQual.Positive;
                    q.SystemMapping = apiQual.SystemMapping;
                    q.Action = (int)apiQual.Action;
                    q.ServerId = "";
                    q.SiteId = "";
                    q.Parameters = apiQual.CallbackStartTime + ";" + apiQual.CallbackNumber + ";" + apiQual.CallbackTargetAgent;
                    q.Memo = String.IsNullOrEmpty(apiQual.Memo) ? null : apiQual.Memo;
                    // The statistics event goes to the agent first, then the contact receives the
                    // qualification id, argued, positive and exportable flags.
                    m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, q.OriginatorId, "@@StatEvent", q);
                    BaseApplication.Monitoring.Log("Trigger @@DialerQualificationGiven", "CrBaseDataScript");
                    m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, cinfo.Id, "@@DialerQualificationGiven", new object[] {
            apiQual.Id, apiQual.Argued, apiQual.Positive, apiQual.Exportable });

                    // Write the last qualification for inbound and search contacts.
                    if (cinfo.Direction == "I" || cinfo.IsSearchMode)
                    {
                        // ContactListId is the row key in the campaign's system table; without it
                        // there is nothing to update. Doubling ']' keeps the table name inside its
                        // bracket quoting.
                        if (!String.IsNullOrEmpty(cinfo.ContactListId))
                        {
                            try
                            {
                                var camp = m_AdminAccess.GetCampaign(cinfo.CampaignId);
                                string systemTable = (camp.SystemTable ?? string.Empty).Replace("]", "]]");
                                using (var conn = camp.ConnectionProperties.CreateConnection(null, null))
                                {
                                    conn.MonitorConnection();
                                    conn.Open();
                                    using (SqlCommand cmd = conn.CreateCommand())
                                    {
                                        // The first write for this contact also sets State and the
                                        // last-handler columns, then sets SystemDataUpdated so
                                        // later requalifications only rewrite the qualification
                                        // columns.
                                        if (!cinfo.SystemDataUpdated)
                                        {
                                            cmd.CommandText = string.Format(
                                                "UPDATE [{0}] SET [State]=9, LastHandler=@LastHandler,LastHandlerActivity=@LastHandlerActivity,LastContactId=@LastContactId,LastQualification=@LastQualification,LastHandlingTime=@LastHandlingTime,LastQualificationArgued=@LastQualificationArgued,LastQualificationPositive=@LastQualificationPositive,LastQualificationExportable=@LastQualificationExportable WHERE Internal__Id__=@Internal__Id__",
                                                systemTable);

                                            cmd.Parameters.AddWithValue("@LastHandler", state.AgentID);
                                            cmd.Parameters.AddWithValue("@LastHandlerActivity", cinfo.ActivityId);
                                            cmd.Parameters.AddWithValue("@LastContactId", cinfo.Id);
                                            // The handling time is stored in local server time.
                                            cmd.Parameters.AddWithValue("@LastHandlingTime", DateTime.Now);

                                            cinfo.SystemDataUpdated = true;
                                        }
                                        else
                                        {
                                            cmd.CommandText = string.Format(
                                               "UPDATE [{0}] SET LastQualification=@LastQualification,LastQualificationArgued=@LastQualificationArgued,LastQualificationPositive=@LastQualificationPositive,LastQualificationExportable=@LastQualificationExportable WHERE Internal__Id__=@Internal__Id__",
                                               systemTable);
                                        }

                                        // These parameters are shared by both statements, so they
                                        // are added after the branch.
                                        cmd.Parameters.AddWithValue("@LastQualification", apiQual.Id);
                                        cmd.Parameters.AddWithValue("@LastQualificationArgued", apiQual.Argued);
                                        cmd.Parameters.AddWithValue("@LastQualificationPositive", apiQual.Positive);
                                        cmd.Parameters.AddWithValue("@LastQualificationExportable", apiQual.Exportable);
                                        cmd.Parameters.AddWithValue("@Internal__Id__", cinfo.ContactListId);
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Database errors are logged and do not prevent the dialer action
                                // below.
                                BaseApplication.Monitoring.Log(ex);
                            }
                        }
                    }
                    // retryTime changes only in the two retry branches and stays MinValue for
                    // every other action.
                    DateTime retryTime = DateTime.MinValue;
                    if (apiQual.Action == QualificationActionType.None)
                    {
                        // Reset the @@DialerAction so that a previous one does not kick in.
                        m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, cinfo.Id, "@@DialerAction", null);
                        // The system action is dispatched with MinValue because no time applies.
                        DispatchSystemAction(cinfo.Id, Belnolia.Client.QualificationAction.None, DateTime.MinValue, null);
                    }
                    else if (apiQual.Action == QualificationActionType.DoNotRetryAndBlacklist)
                    {
                        BaseApplication.Monitoring.Log("Trigger @@DialerBlacklistRequest", "CrBaseDataScript");
                        // Dialer action payloads are positional arrays whose layout differs per
                        // request type. Blacklisting passes the agent id where DoNotRetry passes
                        // null, but both dispatch the DoNotRetry system action.
                        m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, cinfo.Id, "@@DialerAction", new object[] {
              "@@DialerBlacklistRequest", state.AgentID, ContactState.WorkCompleted });
                        DispatchSystemAction(cinfo.Id, Belnolia.Client.QualificationAction.DoNotRetry, DateTime.MinValue, null);
                    }
                    else if (apiQual.Action == QualificationActionType.DoNotRetry)
                    {
                        BaseApplication.Monitoring.Log("Trigger @@DialerDoNotRetryRequest", "CrBaseDataScript");
                        m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, cinfo.Id, "@@DialerAction", new object[] {
              "@@DialerDoNotRetryRequest",
              null, ContactState.WorkCompleted });
                        DispatchSystemAction(cinfo.Id, Belnolia.Client.QualificationAction.DoNotRetry, DateTime.MinValue, null);
                    }
                    else if (apiQual.Action == QualificationActionType.RetryAt)
                    {
                        BaseApplication.Monitoring.Log("Trigger @@DialerRetryAtRequest", "CrBaseDataScript");
                        // The retry time is local now plus RetryDelay; for example a 30-minute
                        // delay set at 14:00 gives 14:30.
                        retryTime = DateTime.Now.Add(apiQual.RetryDelay);
                        m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, cinfo.Id, "@@DialerAction", new object[] {
              "@@DialerRetryAtRequest",
              ContactState.WorkCompleted, retryTime, 0, state.AgentID, apiQual.NewActivityId, apiQual.IgnoreMaxDialAttempts });
                        DispatchSystemAction(cinfo.Id, Belnolia.Client.QualificationAction.RetryAt, retryTime, null);
                    }
                    else if (apiQual.Action == QualificationActionType.RetryNotBefore)
                    {
                        BaseApplication.Monitoring.Log("Trigger @@DialerRetryNotBeforeRequest", "CrBaseDataScript");
                        retryTime = DateTime.Now.Add(apiQual.RetryDelay);
                        m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, cinfo.Id, "@@DialerAction", new object[] {
              "@@DialerRetryNotBeforeRequest",
              ContactState.WorkCompleted, retryTime, 0, state.AgentID, apiQual.NewActivityId, apiQual.IgnoreMaxDialAttempts });
                        DispatchSystemAction(cinfo.Id, Belnolia.Client.QualificationAction.RetryNotBefore, retryTime, null);
                    }
                    else if (apiQual.Action == QualificationActionType.Callback)
                    {
                        // A callback needs a start time; MinValue means none was given, and then
                        // only a log line is written and no dialer action is stored.
                        if (apiQual.CallbackStartTime != DateTime.MinValue)
                        {
                            BaseApplication.Monitoring.Log(
              String.Format("Trigger @@DialerCallbackRequest {0} {1} {2}", apiQual.CallbackNumber, apiQual.CallbackStartTime, apiQual.CallbackEndTime), "CrBaseDataScript");
                            // A plain callback leaves the target agent slot null and passes 0 in
                            // the flag slot.
                            m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, cinfo.Id, "@@DialerAction", new object[] {
                "@@DialerCallbackRequest",
                state.AgentID,
                null,
                apiQual.CallbackNumber,
                apiQual.CallbackStartTime,
                apiQual.CallbackEndTime,
                0, apiQual.NewActivityId, apiQual.IgnoreMaxDialAttempts });
                            DispatchSystemAction(cinfo.Id, Belnolia.Client.QualificationAction.Callback, apiQual.CallbackStartTime, null);
                        }
                        else
                        {
                            BaseApplication.Monitoring.Log(
              "Could not trigger @@DialerCallbackRequest because the date is null or the phone is null", "CrBelnoliaClient");
                        }
                    }
                    else if (apiQual.Action == QualificationActionType.TargetedCallback)
                    {
                        // As for Callback, a targeted callback needs a start time before anything
                        // is stored.
                        if (apiQual.CallbackStartTime != DateTime.MinValue)
                        {
                            BaseApplication.Monitoring.Log(
              String.Format("Trigger @@DialerCallbackRequest {0} {1} {2}", apiQual.CallbackNumber, apiQual.CallbackStartTime, apiQual.CallbackEndTime), "CrBaseDataScript");
                            // A targeted callback falls back to the qualifying agent when no
                            // target is set, and passes 3 in the flag slot.
                            m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, cinfo.Id, "@@DialerAction", new object[] {
                "@@DialerCallbackRequest",
                state.AgentID,
                String.IsNullOrEmpty(apiQual.CallbackTargetAgent) ? state.AgentID : apiQual.CallbackTargetAgent,
                apiQual.CallbackNumber,
                apiQual.CallbackStartTime,
                apiQual.CallbackEndTime,
                3, apiQual.NewActivityId, apiQual.IgnoreMaxDialAttempts });
                            DispatchSystemAction(cinfo.Id, Belnolia.Client.QualificationAction.TargetedCallback, apiQual.CallbackStartTime, null);
                        }
                        else
                        {
                            BaseApplication.Monitoring.Log(
              "Could not trigger @@DialerCallbackRequest because the date is null or the phone is null", "CrBelnoliaClient");
                        }
                    }

                    // Hangup happens only when the qualification requests it and the contact's
                    // state is 'C'. An agent who is voice-listening to a supervision target also
                    // has that listening stopped.
                    if (apiQual.TriggerHangup && cinfo.State == 'C')
                    {
                        m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, "@@DoHangup", cinfo.Id);
                        if (state.SupervisionVoiceListenTarget != null && state.SupervisionVoiceListening)
                        {
                            m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, state.AgentID, "@@VoiceListeningStop", null);
                        }
                    }
                }
                else
                    BaseApplication.Monitoring.Log(
            "Could not trigger qualification due to invalid active contact id or invalid agent id", "",
            MonitoringLevel.Error);
            }
            else
                BaseApplication.Monitoring.Log(
          "Could not trigger qualification due to invalid agent session object or invalid qualification", "",
          MonitoringLevel.Error);
            // Also reached after the logged failures above, so true does not mean a dialer action
            // was stored.
            return true;
        }
    }
}
