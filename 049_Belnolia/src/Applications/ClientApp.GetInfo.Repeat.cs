/*
 * Answers a client's "get info" request over HTTP. The first parameter is parsed into an InfoCodes
 * value, and a switch picks the branch that builds the reply. Most branches write lines of
 * key=value into one StringBuilder, escape the values with GlobalObject.escape, and send the text
 * with request.Response.SendText. The session's "agent" entry is the calling agent, and many
 * branches fall back to it when a parameter is "*" or empty. Lookups go through the shared
 * m_AdminAccess configuration, m_Dispatcher item data, m_IdentifiedSessions (locked while read)
 * and m_SupInfoCache. A branch that breaks instead of returning reaches the final
 * request.Reject(200).
 */
#region Using Directives

using Microsoft.Win32;
using Microsoft.JScript;

using ZalriRex;
using ZalriRex.Admin;
using ZalriRex.AddressBook;
using ZalriRex.AdminAccess;
using ZalriRex.AgentDialerPlugin;
using ZalriRex.ApiModel;
using ZalriRex.ApplicationServer;
using ZalriRex.Data;
using ZalriRex.Dispatcher;
using ZalriRex.DispatcherExtensions;
using ZalriRex.Events;
using ZalriRex.Server;
using Belnolia.Applications;
using Belnolia.Applications.AgentExtensions;
using Belnolia.Client;
using Belnolia;
using PushContact;

using SendingChannel = ZalriRex.ApplicationServer.IEventsSender;
using SendingKey = System.String;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Xml;
using System.Linq;

using System.Net.Mail;
using System.Text;
using System.Globalization;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;

using System.Configuration.Install;
using Belnolia.Client.ViewModel;

#endregion

namespace Belnolia.Applications
{
    using CloseWrapInfo = System.Tuple<int, string, System.DateTime>;

    public partial class ClientApp : ClientBaseApplication, IAgentExtensionRegistrar
    {
        /// <summary>
        /// parameters[0] names the info code, and the later parameters mean something different in
        /// each branch. commands is only passed on, to ProcessActionShowHistory in the ContextData
        /// branch. Every path ends in exactly one SendText or Reject call.
        /// </summary>
        private void ProcessActionGetInfo(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            // All branches share one buffer. The 1000 is only a starting capacity and the builder
            // grows as lines are appended.
            StringBuilder response = new StringBuilder(1000);
            // Stays null when the session holds no agent. The "as" cast also gives null if the
            // stored object is not an AgentStateMachine.
            AgentStateMachine agent = null;

            if (request.Session.ContainsKey("agent"))
            {
                agent = request.Session["agent"] as AgentStateMachine;
            }

            // Without an info code nothing can be dispatched, so the request is answered with 404
            // before any parsing.
            if (parameters.Length < 1 || string.IsNullOrEmpty(parameters[0]))
            {
                request.Reject(404);
                return;
            }

            // Enum.Parse accepts a member name or a numeric string, and it is case-sensitive. An
            // unknown name throws, and nothing in this method catches it.
            InfoCodes code = (InfoCodes)Enum.Parse(typeof(InfoCodes), parameters[0]);
            switch (code)
            {
                // Lists the teams of an agent. parameters[1] is either "*"/empty for the calling
                // agent or a key into m_IdentifiedSessions. With only the code given, the branch
                // breaks and the request gets Reject(200).
                case InfoCodes.Teams:
                    if (parameters.Length > 1)
                    {
                        string team = parameters[1];

                        AgentStateMachine ag = null;
                        if (string.IsNullOrEmpty(team) || team == "*")
                        {
                            // A "*" or empty key means the session's own agent, which may itself
                            // be null and then leads to the 404 below.
                            ag = agent;
                        }
                        else
                        {
                            // m_IdentifiedSessions is shared by concurrent requests, so it is read
                            // under its own lock. The session found there is cast to a dictionary
                            // and its "agent" entry is read the same way as for the caller.
                            lock (m_IdentifiedSessions)
                            {
                                ag = ((IDictionary<string, object>)m_IdentifiedSessions[team])["agent"] as AgentStateMachine;
                            }
                        }

                        // Covers both a missing session agent and an identified session that holds
                        // no AgentStateMachine.
                        if (ag == null)
                        {
                            request.Reject(404);
                        }
                        else
                        {
                            foreach (TeamInfo ti in ag.Teams)
                            {
                                // One line per team as "TeamId=active:description", where active
                                // is "1" or "0". For example, an active team T1 described "Sales
                                // Team" gives "T1=1:Sales%20Team", because escape encodes the
                                // space.
                                response.AppendFormat("{0}={1}:{2}\n", ti.TeamId, ti.Active ? "1" : "0", GlobalObject.escape(ti.Description));
                            }

                            request.Response.SendText(response.ToString());
                        }

                        // Returning here keeps the 404 or the team list from being followed by the
                        // Reject(200) at the end of the method.
                        return;
                    }

                    break;

                // Lists agents with their real-time data. parameters[1] is an agent or team ID and
                // defaults to the caller's ID. parameters[2] says whether to keep only connected
                // agents.
                case InfoCodes.AgentsInfo:
                    {
                        string teamId = null;
                        // Defaults to listing only connected agents when the third parameter is
                        // absent.
                        bool connectedOnly = true;
                        if (parameters.Length > 1)
                        {
                            teamId = parameters[1];
                        }
                        else if (agent != null)
                        {
                            teamId = agent.AgentID;
                        }

                        if (parameters.Length > 2)
                        {
                            // Boolean.TryParse writes false to connectedOnly when it fails. So a
                            // value such as "1" or "yes" turns the filter off and lists every
                            // agent, and only "true" (any case) keeps it on.
                            Boolean.TryParse(parameters[2], out connectedOnly);
                        }


                        // With no parameter and no session agent, teamId stays null. Nothing is
                        // sent here and the break leads to Reject(200).
                        if (teamId != null)
                        {
                            Agent[] agents = null;
                            // The same ID is first tried as an agent. If it names one, that
                            // agent's coworkers are listed; otherwise the ID is used as a team ID.
                            if (m_AdminAccess.GetAgent(teamId) != null)
                            {
                                agents = m_AdminAccess.GetCoworkers(teamId);
                            }
                            else
                            {
                                agents = m_AdminAccess.GetAgentsInTeam(teamId);
                            }
                            for (int i = 0; i < agents.Length; i++)
                            {
                                // Real-time data is kept per agent under the dispatcher contact
                                // "Agent_<id>". A first element of "0" is taken to mean the agent
                                // is not connected.
                                string[] data = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, "Agent_" + agents[i].Id, "@@RealTime") as string[];
                                // With connectedOnly false every agent is written, including those
                                // with no real-time data at all.
                                if (!connectedOnly || (data != null && data[0] != "0"))
                                {
                                    // Line format is "id;account;display" followed by each
                                    // real-time field, each prefixed with ';'. Account, display
                                    // text and fields are escaped so they cannot break the ';'
                                    // separators.
                                    response.Append(agents[i].Id).Append(";").Append(GlobalObject.escape(agents[i].Account)).Append(";").Append(GlobalObject.escape(agents[i].DisplayText));
                                    if (data != null)
                                    {
                                        for (int j = 0; j < data.Length; j++)
                                        {
                                            response.Append(";").Append(GlobalObject.escape(data[j]));
                                        }
                                    }
                                    response.AppendLine();
                                }
                            }

                            request.Response.SendText(response.ToString());
                        }
                    }

                    break;

                // Returns dispatcher data of one item (contact). parameters[1] is the item ID or
                // "*" for the caller's active contact. An optional parameters[2] asks for a single
                // property.
                case InfoCodes.ContactProperty:
                    if (parameters.Length > 1)
                    {
                        string cid = parameters[1];
                                                
                        // "*" or empty falls back to the caller's active contact. When there is no
                        // agent or no active contact, the reply is 404.
                        if (string.IsNullOrEmpty(cid) || cid == "*")
                        {
                            if (agent != null)
                            {
                                cid = agent.ActiveContactId;
                            }

                            if (string.IsNullOrEmpty(cid))
                            {
                                request.Reject(404);
                                return;
                            }
                        }

                        if (parameters.Length > 2)
                        {
                            // The single-property form sends the raw value's ToString, unescaped,
                            // or an empty text when the property is missing.
                            object o = m_Dispatcher.GetItemData(DispatcherItemTypes.Item, cid, parameters[2]);
                            request.Response.SendText((o ?? "").ToString());
                        }
                        else
                        {

                            // The full form writes every property as "key=escapedValue". For some
                            // keys it also appends lines with descriptions looked up in the
                            // configuration.
                            foreach (IDispatcherData dd in m_Dispatcher.ListItemData(DispatcherItemTypes.Item, cid))
                            {
                                response.Append(dd.Key).Append('=').AppendLine(GlobalObject.escape(dd.Value.ToString()));
                                if (dd.Key == "@@Skills")
                                {
                                    // The value is split on spaces and every third token, starting
                                    // at index 0, is taken as a skill ID. For example, "S1 a b S2
                                    // c d" looks up S1 and S2 and adds "$$Skill_S1=..." and
                                    // "$$Skill_S2=...". Empty tokens from doubled spaces are
                                    // skipped.
                                    string[] skills = dd.Value.ToString().Split(' ');
                                    for (int i = 0; i < skills.Length; i += 3)
                                    {
                                        if (!string.IsNullOrEmpty(skills[i]))
                                        {
                                            // A skill that cannot be resolved (an exception,
                                            // including a null result being dereferenced) is
                                            // skipped silently, so the other lines are still sent.
                                            try
                                            {
                                                response.Append("$$Skill_").Append(skills[i]).Append('=').AppendLine(GlobalObject.escape(m_AdminAccess.GetSkill(skills[i]).Description));
                                            }
                                            catch { }
                                        }
                                    }
                                }
                                // "@@Language" values use the same token stepping and are also
                                // resolved through GetSkill, but are written with the
                                // "$$Language_" prefix.
                                if (dd.Key == "@@Language")
                                {
                                    string[] skills = dd.Value.ToString().Split(' ');
                                    for (int i = 0; i < skills.Length; i += 3)
                                    {
                                        if (!string.IsNullOrEmpty(skills[i]))
                                        {
                                            try
                                            {
                                                response.Append("$$Language_").Append(skills[i]).Append('=').AppendLine(GlobalObject.escape(m_AdminAccess.GetSkill(skills[i]).Description));
                                            }
                                            catch { }
                                        }
                                    }
                                }
                                if (dd.Key == "@@Queue")
                                {
                                    try
                                    {
                                        // The whole "@@Queue" value is used as one queue ID.
                                        // Unlike the other description lines, this description is
                                        // appended without escaping. A lookup failure drops only
                                        // this line.
                                        response.Append("$$Queue_").Append(dd.Value.ToString()).Append('=').AppendLine(m_AdminAccess.GetQueue(dd.Value.ToString()).Description);
                                    }
                                    catch { }
                                }
                            }

                            request.Response.SendText(response.ToString());
                        }
                        return;
                    }

                    break;

                // Returns one dispatcher property of an agent. It needs both the agent ID (or "*")
                // and the property name, otherwise it breaks to Reject(200).
                case InfoCodes.AgentProperty:
                    if (parameters.Length > 2)
                    {
                        string agentID = parameters[1];

                        // "*" or empty means the calling agent. Without a session agent the reply
                        // is 404.
                        if (string.IsNullOrEmpty(agentID) || agentID == "*")
                        {
                            if (agent != null)
                            {
                                agentID = agent.AgentID;
                            }

                            if (string.IsNullOrEmpty(agentID))
                            {
                                request.Reject(404);
                                return;
                            }
                        }

                        object o = m_Dispatcher.GetItemData(DispatcherItemTypes.Agent, agentID, parameters[2]);

                        // A missing property gives an empty body, not a rejection. The value is
                        // sent unescaped.
                        request.Response.SendText(o == null ? "" : o.ToString());
                        return;
                    }

                    break;

                // Sends the qualification tree of an activity named by parameters[1].
                case InfoCodes.Qualifications:
                    if (parameters.Length > 1)
                    {
                        IActivity ca = m_AdminAccess.GetActivity(parameters[1]);
                        if (ca != null)
                        {
                            // Only an active activity with a qualification gets its tree.
                            // RecurseQualifications appends the tree lines, and then
                            // "ActivityQualification=activityId;qualificationId;0" closes the
                            // list.
                            if (ca.Qualification != null && ca.Active)
                            {
                                RecurseQualifications(response, ca.Qualification);
                                response.Append("ActivityQualification=").Append(ca.Id).Append(';').Append(ca.Qualification.Id).Append(';').Append(0);
                            }
                            else
                            {
                                // An inactive activity, or one without a qualification, reports
                                // only its ID so the client sees that there is no tree.
                                response.Append("ActivityQualification=").Append(ca.Id);
                            }
                        }
                        // When the activity is not found, the reply is just this empty line.
                        response.AppendLine();

                        request.Response.SendText(response.ToString());
                        return;
                    }

                    break;

                // Lists the queues the caller may pick contacts from, as returned by the
                // dispatcher command "@@PickupQueues" on the agent item.
                case InfoCodes.PickupQueues:
                    {
                        IEnumerable<string> queues = m_Dispatcher.ExecuteItem(DispatcherItemTypes.Agent, agent.AgentID, "@@PickupQueues") as IEnumerable<string>;
                        if (queues != null)
                        {
                            foreach (string queueId in queues)
                            {
                                Queue q = m_AdminAccess.GetQueue(queueId);
                                // A queue ID unknown to the configuration is still listed, with
                                // "-" as its description.
                                if (q == null)
                                {
                                    response.Append(queueId).Append("=").Append(GlobalObject.escape("-")).AppendLine();
                                }
                                else if (q.PickupAllowed)
                                {
                                    response.Append(queueId).Append("=").Append(GlobalObject.escape(q.Description)).AppendLine();
                                }
                            }
                        }
                        // When the dispatcher returns no enumerable, the body is empty.
                        request.Response.SendText(response.ToString());
                    }
                    return;

                // Lists contacts waiting for the caller. Every parameter after the code is passed
                // on as a media filter to "@@WaitingContacts".
                case InfoCodes.WaitingContacts:
                    {
                        // parameters has at least one element (checked above), so the length is
                        // never negative. With only the code, an empty media array is sent.
                        string[] medias = new string[parameters.Length - 1];
                        if (medias.Length > 0)
                        {
                            System.Array.Copy(parameters, 1, medias, 0, medias.Length);
                        }

                        IEnumerable<string> contacts = m_Dispatcher.ExecuteItem(DispatcherItemTypes.Agent, agent.AgentID, "@@WaitingContacts", medias) as IEnumerable<string>;
                        List<string> activities = new List<string>();
                        List<string> queues = new List<string>();
                        if (contacts != null)
                        {
                            foreach (string c in contacts)
                            {
                                // The seven properties are fetched in one call, and the returned
                                // array follows the order of the requested names. So data[0] is
                                // the originator, through data[6], the queue insert time.
                                object[] data = m_Dispatcher.GetItemData(DispatcherItemTypes.Item, c,
                                    new[] { "@@Originator", "@@Destination", "@@ActivityId", "@@Queue", "@@Media", "@@UUI", "@@QueueInsertTime" }
                                    );

                                // The line is
                                // "WaitingContact<id>=originator;destination;activity;queue;media;uui;secondsWaiting".
                                // A null UUI becomes an empty field.
                                response.Append("WaitingContact").Append(c)
                                    .Append("=")
                                    .Append(GlobalObject.escape(data[0] as string)).Append(";")
                                    .Append(GlobalObject.escape(data[1] as string)).Append(";")
                                    .Append(GlobalObject.escape(data[2] as string)).Append(";")
                                    .Append(GlobalObject.escape(data[3] as string)).Append(";")
                                    .Append(GlobalObject.escape(data[4].ToString())).Append(";")
                                    .Append(GlobalObject.escape(data[5] == null ? string.Empty : data[5].ToString())).Append(";")
                                    .Append((DateTime.Now.Subtract((DateTime)data[6])).TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                response.AppendLine();

                                // Activities and queues are collected once each, so the
                                // description lines that follow are not repeated for contacts that
                                // share them.
                                if (!activities.Contains(data[2] as string))
                                {
                                    activities.Add(data[2] as string);
                                }

                                if (!queues.Contains(data[3] as string))
                                {
                                    queues.Add(data[3] as string);
                                }
                            }

                            // The description lines come after all contact lines:
                            // "ActivityDescription<id>=..." and "QueueDescription<id>=...".
                            foreach (string act in activities)
                            {
                                response.Append("ActivityDescription").Append(act).Append("=").Append(GlobalObject.escape(m_AdminAccess.GetActivity(act).Description)).AppendLine();
                            }

                            foreach (string q in queues)
                            {
                                response.Append("QueueDescription").Append(q).Append("=").Append(GlobalObject.escape(m_AdminAccess.GetQueue(q).Description)).AppendLine();
                            }
                        }

                        request.Response.SendText(response.ToString());
                    }
                    return;

                // Lists the campaign attachments usable by an activity. parameters[1] is the
                // activity, parameters[2] an optional language ("-" for any) and parameters[3] "1"
                // to include locations.
                case InfoCodes.Attachments:
                    if (parameters.Length > 1)
                    {
                        bool withLocation = false;
                        string lang = null;

                        if (parameters.Length > 2)
                        {
                            lang = parameters[2];
                            if (lang == "-")
                            {
                                lang = null;
                            }
                        }
                        if (parameters.Length > 3)
                        {
                            // Only the exact string "1" turns locations on; any other value leaves
                            // them off.
                            withLocation = parameters[3].Equals("1");
                        }

                        IActivity ca = m_AdminAccess.GetActivity(parameters[1]);
                        if (ca != null)
                        {
                            // Attachments belong to the activity's campaign. A missing activity or
                            // campaign gives an empty reply.
                            Campaign camp = m_AdminAccess.GetCampaign(ca.CampaignId);
                            if (camp != null)
                            {
                                foreach (var attachment in camp.Attachments)
                                {
                                    // MediaType is used as flags. An attachment qualifies when its
                                    // compatible medias share at least one bit with the activity's
                                    // type.
                                    if ((ca.Type & attachment.CompatibleMediasValue) != MediaType.None)
                                    {
                                        // No language requested, an attachment without a language,
                                        // or a case-insensitive match all pass.
                                        if ((lang == null) || string.IsNullOrEmpty(attachment.Language) || attachment.Language.Equals(lang, StringComparison.OrdinalIgnoreCase))
                                        {
                                            // When locations are requested, attachments with a
                                            // local location are left out, so every listed
                                            // location is non-local.
                                            if (!withLocation || !attachment.LocationIsLocal)
                                            {
                                                if (withLocation)
                                                {
                                                    // Form "id=description@location", with both parts
                                                    // escaped. Without locations the form is
                                                    // "id=description".
                                                    response.Append(attachment.Id).Append("=").Append(GlobalObject.escape(attachment.Description)).Append("@").Append(GlobalObject.escape(attachment.Location)).AppendLine();
                                                }
                                                else
                                                {
                                                    response.Append(attachment.Id).Append("=").Append(GlobalObject.escape(attachment.Description)).AppendLine();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        request.Response.SendText(response.ToString());
                        return;
                    }

                    break;

                // Lists the campaign's predefined texts for an activity. Placeholders are replaced
                // using the optional sender (parameters[4]) and media type (parameters[5]).
                case InfoCodes.PredefinedTexts:
                    if (parameters.Length > 1)
                    {
                        bool forMix = false;
                        // Plain text is the default when the format parameter is missing.
                        bool forSMS = true;
                        string lang = null;

                        string from = null;
                        string mediaType = null;

                        if (parameters.Length > 2)
                        {
                            // "false" selects the HTML content. Anything that is not a boolean,
                            // including "mix", falls back to plain text.
                            if (!Boolean.TryParse(parameters[2], out forSMS))
                                forSMS = true;

                            // "mix" sends both versions. For example, "mix" fails TryParse (so
                            // forSMS is true) and sets forMix, and the mix branch is checked first
                            // below.
                            if (parameters[2] == "mix")
                                forMix = true;
                        }
                        if (parameters.Length > 3)
                        {
                            // The same language rule as for attachments: "-" or a missing
                            // parameter means any language.
                            lang = parameters[3];
                            if (lang == "-")
                            {
                                lang = null;
                            }
                        }
                        if (parameters.Length > 4)
                        {
                            from = parameters[4];
                        }
                        if (parameters.Length > 5)
                        {
                            mediaType = parameters[5];
                        }

                        IActivity ca = m_AdminAccess.GetActivity(parameters[1]);
                        if (ca != null)
                        {
                            Campaign camp = m_AdminAccess.GetCampaign(ca.CampaignId);
                            if (camp != null)
                            {
                                foreach (var predefinedText in camp.PredefinedTexts)
                                {
                                    // The same media bit-overlap test as for attachments: a text
                                    // must be compatible with at least one of the activity's media
                                    // types.
                                    if ((ca.Type & predefinedText.CompatibleMediasValue) != MediaType.None)
                                    {
                                        if ((lang == null) || string.IsNullOrEmpty(predefinedText.Language) || predefinedText.Language.Equals(lang, StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Each line starts "id=description&". The content
                                            // follows: text and HTML separated by another '&' in
                                            // mix mode, otherwise only one of them. Each part is
                                            // escaped so a raw '&' inside it cannot be confused
                                            // with the separators.
                                            response.Append(predefinedText.Id).Append("=").Append(GlobalObject.escape(predefinedText.Description)).Append("&");
                                            if (forMix)
                                            {
                                                response.Append(GlobalObject.escape(ApplyPlaceHolderReplacements(predefinedText.TextContent, from, mediaType)));
                                                response.Append("&");
                                                response.Append(GlobalObject.escape(ApplyPlaceHolderReplacements(predefinedText.HtmlContent, from, mediaType)));
                                            }
                                            else if (forSMS)
                                            {
                                                response.Append(GlobalObject.escape(ApplyPlaceHolderReplacements(predefinedText.TextContent, from, mediaType)));
                                            }
                                            else
                                            {
                                                response.Append(GlobalObject.escape(ApplyPlaceHolderReplacements(predefinedText.HtmlContent, from, mediaType)));
                                            }
                                            response.AppendLine();
                                        }
                                    }
                                }
                            }
                        }

                        request.Response.SendText(response.ToString());
                        return;
                    }

                    break;

                // Returns cached supervision data. parameters[1] is a campaign ID or a
                // comma-separated list of scopes, and the optional parameters[2] selects the data
                // key.
                case InfoCodes.SupervisionData:
                    if (parameters.Length > 1)
                    {
                        try
                        {
                            string[] parms;

                            // Do we want the data for this campaign?
                            Campaign c = m_AdminAccess.GetCampaign(parameters[1]);
                            // A known campaign expands to one scope per activity, "Inbound_<id>"
                            // for each inbound and "Outbound_<id>" for each outbound activity, in
                            // that order.
                            if (c != null)
                            {
                                var inbound = c.InboundActivities.ToArray();
                                var outbound = c.OutboundActivities.ToArray();
                                parms = new string[inbound.Length + outbound.Length];
                                int idx = 0;
                                for (int i = 0; i < inbound.Length; i++)
                                {
                                    parms[idx++] = "Inbound_" + inbound[i].Id;
                                }
                                for (int i = 0; i < outbound.Length; i++)
                                {
                                    parms[idx++] = "Outbound_" + outbound[i].Id;
                                }
                            }
                            else   // It should be the activity directly
                            {
                                // Otherwise the parameter itself is split on commas. For example,
                                // "Inbound_A,Outbound_B" gives two scopes.
                                parms = parameters[1].Split(',');
                            }

                            foreach (string scope in parms)
                            {
                                try
                                {
                                    // Every scope gets a line, even one missing from
                                    // m_SupInfoCache; that line is just "scope=".
                                    response.Append(scope).Append("=");
                                    SupervisionInfo supInfo;
                                    if (m_SupInfoCache.TryGetValue(scope, out supInfo))
                                    {
                                        // The key defaults to "@@RealTime". Its values are joined
                                        // with commas. A missing key throws inside the inner try,
                                        // which leaves the line as "scope=".
                                        response.Append(string.Join(",", supInfo.Data[parameters.Length > 2 ? parameters[2] : "@@RealTime"]));
                                    }
                                }
                                catch
                                { }
                                // Kept outside the inner try so each scope line is ended even when
                                // its data could not be read.
                                response.AppendLine();
                            }
                        }
                        catch { }
                    }

                    // Reached also when parameters[1] is missing. The reply is then an empty body
                    // rather than Reject(200).
                    request.Response.SendText(response.ToString());
                    return;

                // Forwards to ProcessActionShowHistory with the info code removed, so that handler
                // sees its own parameters starting at index 0.
                case InfoCodes.ContextData:
                    string[] historyParameters = new string[parameters.Length - 1];
                    for (int i = 1; i < parameters.Length; i++)
                    {
                        historyParameters[i - 1] = parameters[i];
                    }
                    ProcessActionShowHistory(request, commands, historyParameters);
                    return;

                // Builds the address book for the caller. parameters[1] is an AddressBookGoal
                // given as a name or number, and the optional parameters[2] is a contact ID or "*"
                // for the active contact.
                case InfoCodes.AddressBook:
                    if (parameters.Length > 1)
                    {
                        ContactInfo ci = null;
                        if (parameters.Length > 2)
                        {
                            if ("*".Equals(parameters[2]))
                                ci = agent.ActiveContactId == null ? null : agent.Contacts.Find(agent.ActiveContactId);
                            else if (agent != null)
                                ci = agent.Contacts.Find(parameters[2]);
                        }
                        // Enum.TryParse writes zero to filterAction when it fails. Int32.Parse is
                        // then tried, and if it also fails the goal stays 0.
                        AddressBookGoal filterAction = 0;
                        if (!Enum.TryParse<AddressBookGoal>(parameters[1], out filterAction))
                        {
                            try
                            {
                                filterAction = (AddressBookGoal)Int32.Parse(parameters[1]);
                            }
                            catch { }
                        }

                        string callDestination = null;
                        List<string> abEntries = new List<string>();
                        int iOrder = 0;
                        bool suspectLitigant = false;

                        // SuspectLitigant, Liveware and Service are tested in this order. Each one
                        // clears filterAction, so only the first set flag takes effect. For
                        // example, a value with both Liveware and Service bits adds only the
                        // Liveware entry.
                        if ((filterAction & AddressBookGoal.SuspectLitigant) != 0)
                        {
                            suspectLitigant = true;
                            filterAction = 0;
                            // The chosen number also becomes DefaultDestination in the header. It
                            // stays null when no contact was found.
                            callDestination = ci == null ? null : ci.Destination;

                            // Entries use the key "ABE" plus an 8-digit counter, such as
                            // ABE00000000, ABE00000001, so keys sort in insertion order. The value
                            // has nine comma-separated escaped fields, and this first entry
                            // presents the contact's own number as "Main".
                            if (ci != null)
                                abEntries.Add("ABE" + (iOrder++).ToString("D8") + "=" + string.Join(",", GlobalObject.escape(callDestination), GlobalObject.escape("Main"), string.Empty, GlobalObject.escape((0).ToString()), GlobalObject.escape("Activity"), "-1", GlobalObject.escape(callDestination), string.Empty, string.Empty));
                        }

                        if ((filterAction & AddressBookGoal.Liveware) != 0)
                        {
                            filterAction = 0;
                            callDestination = ci == null ? null : ci.Destination;

                            if (ci != null)
                                abEntries.Add("ABE" + (iOrder++).ToString("D8") + "=" + string.Join(",", GlobalObject.escape(callDestination), GlobalObject.escape("Main"), string.Empty, GlobalObject.escape((0).ToString()), GlobalObject.escape("Activity"), "-1", GlobalObject.escape(callDestination), string.Empty, string.Empty));
                        }

                        if ((filterAction & AddressBookGoal.Service) != 0)
                        {
                            filterAction = 0;
                            // For an outbound contact (Direction "O") the destination is offered,
                            // otherwise the origin, which is the number of the other party in both
                            // cases.
                            callDestination = ci == null ? null : ((ci.Direction == "O") ? ci.Destination : ci.Origin);

                            if (ci != null)
                                abEntries.Add("ABE" + (iOrder++).ToString("D8") + "=" + string.Join(",", GlobalObject.escape(callDestination), GlobalObject.escape("Main"), string.Empty, GlobalObject.escape((0).ToString()), GlobalObject.escape("Activity"), "-1", GlobalObject.escape(callDestination), string.Empty, string.Empty));
                        }

                        // Defaults used when GetAddressBookEntries fails before setting its out
                        // values. The header then reports LimitToList=0.
                        bool limitToList = false;
                        bool canCrossTheList = true;

                        try
                        {
                            // Entries are selected from the caller's ID, the IDs of the caller's
                            // active teams, and the contact's activity and last qualification
                            // (both null without a contact). The possibly cleared filterAction is
                            // passed as the goal.
                            var ees = m_AdminAccess.GetAddressBookEntries(agent.AgentID, agent.Teams.Where(t => t.Active).Select(t => t.TeamId), ci == null ? null : ci.ActivityId, ci == null ? null : ci.LastQualification, filterAction,
                                out limitToList, out canCrossTheList);

                            if (suspectLitigant)
                            {
                                // Verify that the destination is restricted to list on 'dial'... if not, we revert to add this destination to address book
                                try
                                {
                                    // For suspect litigants, whether the list may be left is
                                    // decided by the outbound activity's
                                    // PreviewDestinationRestrictedToList. If the contact or an
                                    // outbound activity is missing, the exception is swallowed and
                                    // the value from GetAddressBookEntries is kept.
                                    canCrossTheList = !((m_AdminAccess.GetActivity(ci.ActivityId) as OutboundActivity).PreviewDestinationRestrictedToList);
                                }
                                catch
                                { }
                            }

                            // IDs of agents already written, so an agent reached through several
                            // team or agent entries is listed once.
                            List<string> numbersAlreadySent = new List<string>();
                            string[] data = null;
                            MediaType availableMedias = MediaType.All;
                            MediaType defaultMedia = MediaType.Voice;
                            MediaType hiddenMedias = MediaType.None;

                            if (!suspectLitigant)
                            {
                                int iMediaValue = 0;
                                // The "hiddenAddressBookMedias" setting may be an integer bit mask
                                // or a MediaType name. If neither parses, Enum.TryParse leaves
                                // hiddenMedias at the enum's zero value.
                                if (!int.TryParse(m_ApplicationDefinition.Settings["hiddenAddressBookMedias"], out iMediaValue))
                                {
                                    if (!Enum.TryParse<MediaType>(m_ApplicationDefinition.Settings["hiddenAddressBookMedias"], out hiddenMedias))
                                    {
                                    }
                                }
                                else
                                {
                                    hiddenMedias = (MediaType)iMediaValue;
                                }
                            }
                            else
                            {
                                // Mail and chat should be hidden for suspect litigant
                                hiddenMedias = MediaType.Email | MediaType.Messenger;
                            }

                            if (ci != null)
                            {
                                // The contact's media letter restricts the offered medias: 'M' to
                                // email, 'C' to messenger, 'V' to voice. Any other letter keeps
                                // all medias with voice as default.
                                switch (ci.Media)
                                {
                                    case 'M':
                                        availableMedias = MediaType.Email;
                                        // The Sender bit makes the contact's own media the
                                        // default. filterAction was cleared if one of the three
                                        // goals above matched, so in that case voice is always the
                                        // default.
                                        if ((filterAction & AddressBookGoal.Sender) == AddressBookGoal.Sender)
                                        {
                                            defaultMedia = MediaType.Email;
                                        }
                                        else
                                        {
                                            defaultMedia = MediaType.Voice;
                                        }
                                        break;

                                    case 'C':
                                        availableMedias = MediaType.Messenger;
                                        if ((filterAction & AddressBookGoal.Sender) == AddressBookGoal.Sender)
                                        {
                                            defaultMedia = MediaType.Messenger;
                                        }
                                        else
                                        {
                                            defaultMedia = MediaType.Voice;
                                        }
                                        break;

                                    case 'V':
                                        availableMedias = MediaType.Voice;
                                        defaultMedia = MediaType.Voice;
                                        break;
                                }
                            }
                            else
                            {
                                // Without a contact only voice is offered.
                                availableMedias = MediaType.Voice;
                                defaultMedia = MediaType.Voice;
                            }

                            if (ees != null)
                            {
                                foreach (var entry in ees)
                                {
                                    switch (entry.TypeValue)
                                    {
                                        case AddressBookEntryType.Number:
                                            // A number entry is listed only when it has an address
                                            // for at least one offered media. For example, with
                                            // only voice offered, an entry with an e-mail but no
                                            // phone is left out.
                                            if ((((availableMedias & MediaType.Voice) != MediaType.None) && !String.IsNullOrEmpty(entry.Phone)) ||
                                                (((availableMedias & MediaType.Email) != MediaType.None) && !String.IsNullOrEmpty(entry.Email)) ||
                                                (((availableMedias & MediaType.Messenger) != MediaType.None) && (!String.IsNullOrEmpty(entry.IMAddress)))
                                                )
                                                abEntries.Add("ABE" + (iOrder++).ToString("D8") + "=" + string.Join(",", entry.ShortCode == null ? string.Empty : GlobalObject.escape(entry.ShortCode), GlobalObject.escape(entry.Description), string.Empty, GlobalObject.escape(entry.Type.ToString()), GlobalObject.escape(entry.Category), "-1", GlobalObject.escape(entry.Phone), GlobalObject.escape(entry.Email), GlobalObject.escape(entry.IMAddress)));
                                            break;

                                        case AddressBookEntryType.Agent:
                                            // Agent entries are matched by entry.Target against
                                            // the IDs recorded after writing. Only connected
                                            // agents (real-time first field not "0") are listed,
                                            // with state "-1".
                                            if (!numbersAlreadySent.Contains(entry.Target))
                                            {
                                                var agent2 = m_AdminAccess.GetAgent(entry.Target);
                                                data = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, "Agent_" + agent2.Id, "@@RealTime") as string[];
                                                if (data != null && data[0] != "0")
                                                {
                                                    abEntries.Add("ABE" + (iOrder++).ToString("D8") + "=" + string.Join(",", GlobalObject.escape(agent2.Account), GlobalObject.escape(agent2.ShortDisplayText), GlobalObject.escape(entry.Target), GlobalObject.escape(entry.Type.ToString()), GlobalObject.escape(entry.TypeValue.ToString()), "-1", GlobalObject.escape(agent2.Account), GlobalObject.escape(agent2.Account), GlobalObject.escape(agent2.Account)));
                                                    numbersAlreadySent.Add(agent2.Id);
                                                }
                                            }
                                            break;

                                        case AddressBookEntryType.Queue:
                                            Queue queue = m_AdminAccess.GetQueue(entry.Target);
                                            // A queue entry always gets a line. Its sixth field is
                                            // the live state from GetQueueState, and the short
                                            // code (or empty) fills the three address fields.
                                            abEntries.Add("ABE" + (iOrder++).ToString("D8") + "=" + string.Join(",", queue.ShortCode == null ? string.Empty : GlobalObject.escape(queue.ShortCode), GlobalObject.escape(queue.Description), GlobalObject.escape(entry.Target), GlobalObject.escape(entry.Type.ToString()), GlobalObject.escape(entry.TypeValue.ToString()), GetQueueState(entry.Target).ToString(), queue.ShortCode == null ? string.Empty : GlobalObject.escape(queue.ShortCode), queue.ShortCode == null ? string.Empty : GlobalObject.escape(queue.ShortCode), queue.ShortCode == null ? string.Empty : GlobalObject.escape(queue.ShortCode)));
                                            break;

                                        case AddressBookEntryType.Activity:
                                            InboundActivity act = m_AdminAccess.GetActivity(entry.Target) as InboundActivity;
                                            string actNumber = string.Empty;

                                            // Get the first active number from this activity
                                            if (!String.IsNullOrEmpty(act.Destination))
                                            {
                                                NumberingPlanEntry[] npes = m_AdminAccess.NumberingPlanEntries;
                                                for (int iActNum = 0; iActNum < npes.Length; iActNum++)
                                                {
                                                    if (act.Destination.StartsWith(npes[iActNum].Id))
                                                    {
                                                        actNumber = npes[iActNum].Entry;
                                                        break;
                                                    }
                                                }
                                            }

                                            // Appended as a tenth field only for activity entries:
                                            // 0 callable, 1 closed but callback scheduling on the
                                            // contact is allowed, 2 closed.
                                            int actNumberState = 0;

                                            AddressBookActivityClosedBehavior actClosedBehavior = AddressBookActivityClosedBehavior.Allow;
                                            // An entry set to Default takes the address book's
                                            // global behaviour. An Allow behaviour skips the
                                            // closed check and keeps state 0.
                                            if (entry.ActivityClosedBehaviorValue == AddressBookActivityClosedBehavior.Default)
                                            {
                                                actClosedBehavior = m_AdminAccess.AddressBookDefaultActivityClosedBehavior;
                                            }
                                            else
                                            {
                                                actClosedBehavior = entry.ActivityClosedBehaviorValue;
                                            }
                                            if (actClosedBehavior != AddressBookActivityClosedBehavior.Allow)
                                            {
                                                // Check if the activity is 'closed'
                                                if (act.Reject || m_AdminAccess.CheckPlanningClosed(entry.Target, DateTime.Now))
                                                {
                                                    if (actClosedBehavior == AddressBookActivityClosedBehavior.AllowWithSchedulingForContact)
                                                    {
                                                        actNumberState = 1;     // Activity is closed but scheduling for cb on contact is allowed
                                                    }
                                                    else
                                                    {
                                                        actNumberState = 2;     // Activity is closed
                                                    }
                                                }
                                            }

                                            abEntries.Add("ABE" + (iOrder++).ToString("D8") + "=" + string.Join(",", actNumber, GlobalObject.escape(act.Description), GlobalObject.escape(entry.Target), GlobalObject.escape(entry.Type.ToString()), GlobalObject.escape(entry.TypeValue.ToString()), "-1", actNumber, actNumber, actNumber, actNumberState.ToString()));
                                            break;

                                        case AddressBookEntryType.StaticTeam:
                                            // Static teams expand to their connected agents that
                                            // are not yet listed. The type field is written as
                                            // "1", and the state field is the agent's raw
                                            // real-time first value.
                                            Agent[] agents = m_AdminAccess.GetAgentsInTeam(entry.Target);
                                            for (int iAgents = 0; iAgents < agents.Length; iAgents++)
                                            {
                                                if (!numbersAlreadySent.Contains(agents[iAgents].Id))
                                                {
                                                    data = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, "Agent_" + agents[iAgents].Id, "@@RealTime") as string[];
                                                    if (data != null && data[0] != "0")
                                                    {
                                                        abEntries.Add("ABE" + (iOrder++).ToString("D8") + "=" + string.Join(",", GlobalObject.escape(agents[iAgents].Account), GlobalObject.escape(agents[iAgents].ShortDisplayText), GlobalObject.escape(agents[iAgents].Id), GlobalObject.escape((1).ToString()), GlobalObject.escape(entry.TypeValue.ToString()), data[0], GlobalObject.escape(agents[iAgents].Account), GlobalObject.escape(agents[iAgents].Account), GlobalObject.escape(agents[iAgents].Account)));
                                                        numbersAlreadySent.Add(agents[iAgents].Id);
                                                    }
                                                }
                                            }
                                            break;

                                    }
                                }

                            }

                            // When the configuration limits the agent to the list, connected
                            // coworkers not yet listed are added under the category "Coworkers".
                            if (limitToList)
                            {
                                Agent[] agents = m_AdminAccess.GetCoworkers(agent.AgentID);
                                for (int iAgents = 0; iAgents < agents.Length; iAgents++)
                                {
                                    if (!numbersAlreadySent.Contains(agents[iAgents].Id))
                                    {
                                        data = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, "Agent_" + agents[iAgents].Id, "@@RealTime") as string[];
                                        if (data != null && data[0] != "0")
                                        {
                                            abEntries.Add("ABE" + (iOrder++).ToString("D8") + "=" + string.Join(",", GlobalObject.escape(agents[iAgents].Account), GlobalObject.escape(agents[iAgents].ShortDisplayText), GlobalObject.escape(agents[iAgents].Id), GlobalObject.escape(1.ToString()), GlobalObject.escape("Coworkers"), data[0], GlobalObject.escape(agents[iAgents].Account), GlobalObject.escape(agents[iAgents].Account), GlobalObject.escape(agents[iAgents].Account)));
                                            numbersAlreadySent.Add(agents[iAgents].Id);
                                        }
                                    }
                                }
                            }

                            // The header comes first, then the entries joined with CRLF.
                            // LimitToList is the inverse of canCrossTheList, and medias are
                            // written as integer masks. ShowHistory is 0 only for suspect
                            // litigants, and both ShowSpamButton and ShowAdvanced are 1 only when
                            // email is offered. A null DefaultDestination is written as empty.
                            response.AppendFormat(
        @"LimitToList={0}
HiddenMedias={4}
Medias={2}
DefaultMedia={3}
DefaultDestination={5}
ShowHistory={6}
ShowSpamButton={7}
ShowAdvanced={8}
{1}", canCrossTheList ? "0" : "1", string.Join("\r\n", abEntries), (int)availableMedias, (int)defaultMedia, (int)(hiddenMedias), callDestination, suspectLitigant ? "0" : "1", (MediaType.Email & availableMedias) != 0 ? "1" : "0", (MediaType.Email & availableMedias) != 0 ? "1" : "0");
                        }
                        catch
                        { }
                    }

                    // When anything in the block throws before AppendFormat, the exception is
                    // swallowed and an empty body is sent.
                    request.Response.SendText(response.ToString());
                    return;

                // Reads the caller's address-book history, stored as persistent event data under
                // the key "<agentId>_ABH".
                case InfoCodes.LoadABHistory:
                    object re = m_Dispatcher.GetItemData(DispatcherItemTypes.Event, "BelnoliaClientPersistentData", string.Format("{0}_ABH", agent.AgentID)) as string;
                    if (re == null)
                    {
                        // With no stored history the request is answered with Reject(200) instead
                        // of a "History=" line.
                        request.Reject(200);
                        return;
                    }
                    request.Response.SendText("History=" + GlobalObject.escape(re.ToString()));
                    return;

                // Replaces the stored history with the lines in parameters[1]. Empty lines are
                // dropped when splitting.
                case InfoCodes.SaveABHistory:
                    if (parameters.Length > 1)
                    {
                        List<string> history = new List<string>();
                        history.AddRange(parameters[1].Split(ProtocolOptions.LineSeparator, StringSplitOptions.RemoveEmptyEntries));

                        // The oldest lines are dropped first. For example, with m_MaxHistorySize
                        // 3, the lines a,b,c,d,e are stored as c,d,e.
                        while (history.Count > m_MaxHistorySize)
                        {
                            history.RemoveAt(0);
                        }
                        m_Dispatcher.SetItemData(DispatcherItemTypes.Event, "BelnoliaClientPersistentData", string.Format("{0}_ABH", agent.AgentID), string.Join("\r\n", history), true);
                        request.Reject(200);
                    }
                    return;

                // Appends parameters[1] as one line to the stored history, then trims it from the
                // oldest end to m_MaxHistorySize.
                case InfoCodes.AppendToABHistory:
                    if (parameters.Length > 1)
                    {
                        List<string> history;
                        string hist = m_Dispatcher.GetItemData(DispatcherItemTypes.Event, "BelnoliaClientPersistentData", string.Format("{0}_ABH", agent.AgentID)) as string;
                        if (!string.IsNullOrEmpty(hist))
                        {
                            // The stored text is split on the protocol line separator, and missing
                            // or empty history starts a new list. Rewriting the whole text keeps
                            // the trim applied to the combined list.
                            history = new List<string>(hist.Split(ProtocolOptions.LineSeparator, StringSplitOptions.RemoveEmptyEntries));
                        }
                        else
                        {
                            history = new List<string>();
                        }


                        history.Add(parameters[1]);

                        while (history.Count > m_MaxHistorySize)
                        {
                            history.RemoveAt(0);
                        }

                        m_Dispatcher.SetItemData(DispatcherItemTypes.Event, "BelnoliaClientPersistentData", string.Format("{0}_ABH", agent.AgentID), string.Join("\r\n", history), true);
                        request.Reject(200);
                    }
                    return;

                // Returns free or busy callback slots per day. parameters[1] is a contact ID, "*",
                // a campaign ID or an activity ID. parameters[2] is an optional qualification, and
                // parameters[3]/[4] are the range start and end as XML date-times.
                case InfoCodes.CallbacksAgenda:
                    if (parameters.Length > 1)
                    {
                        ContactInfo ci = null;
                        OutboundActivity ca = null;
                        IActivity activity = null;
                        Planning p = null;
                        Campaign c = null;

                        Qualification q = null;

                        DateTime rangeStart;
                        // Without a start parameter the range starts at today's midnight. Without
                        // an end, the end is start plus seven days.
                        if (parameters.Length <= 3)
                            rangeStart = DateTime.Now.Date;
                        else
                        {
                            rangeStart = XmlConvert.ToDateTime(parameters[3], XmlDateTimeSerializationMode.Unspecified);
                        }
                        DateTime rangeEnd = (parameters.Length > 4 ? XmlConvert.ToDateTime(parameters[4], XmlDateTimeSerializationMode.Unspecified) : rangeStart.AddDays(7));

                        // The parameter is first tried as a contact of the caller. If none is
                        // found it is tried as a campaign and then as an activity; an activity ID
                        // still has to resolve its campaign.
                        if ("*".Equals(parameters[1]))
                            ci = agent.ActiveContactId == null ? null : agent.Contacts.Find(agent.ActiveContactId);
                        else if (agent != null)
                            ci = agent.Contacts.Find(parameters[1]);

                        if (ci != null)
                        {
                            c = m_AdminAccess.GetCampaign(ci.CampaignId);
                            activity = m_AdminAccess.GetActivity(ci.ActivityId);
                        }
                        else
                        {
                            c = m_AdminAccess.GetCampaign(parameters[1]);
                            if (c == null)
                            {
                                activity = m_AdminAccess.GetActivity(parameters[1]);
                                if (activity != null)
                                {
                                    c = m_AdminAccess.GetCampaign(activity.CampaignId);
                                }
                            }
                        }

                        // The qualification is only used to pick the callback activity whose
                        // planning restricts the slots.
                        q = parameters.Length > 2 ? m_AdminAccess.GetQualification(parameters[2]) : null;

                        // When the qualification leads to a new outbound activity, that activity
                        // also becomes ca for the attempt rules below. The planning is the first
                        // closed action whose planning ID resolves.
                        if (q != null && !String.IsNullOrEmpty(q.NewActivity))
                        {
                            OutboundActivity ca2 = m_AdminAccess.GetActivity(q.NewActivity) as OutboundActivity;
                            ca = ca2;
                            if (ca2 != null)
                            {
                                for (int i = 0; i < ca2.ClosedActions.Count && p == null; i++)
                                {
                                    p = m_AdminAccess.GetPlanning(ca2.ClosedActions[i].PlanningId);
                                }
                            }
                        }
                        else if (activity != null)
                        {
                            // Otherwise the activity's best callback activity provides the
                            // planning, but ca stays null.
                            OutboundActivity ca2 = m_AdminAccess.GetOutboundActivity(activity.BestCallbackActivity);
                            if (ca2 != null)
                            {
                                for (int i = 0; i < ca2.ClosedActions.Count && p == null; i++)
                                {
                                    p = m_AdminAccess.GetPlanning(ca2.ClosedActions[i].PlanningId);
                                }
                            }
                        }

                        // Both the campaign and the activity are needed for the database query.
                        // Otherwise the reply is empty.
                        if (c != null && activity != null)
                        {
                            List<Callback> callbacks = new List<Callback>(20);
                            // Get all callbacks
                            try
                            {
                                using (SqlConnection cnx = c.ConnectionProperties.CreateConnection(null))
                                {
                                    cnx.MonitorConnection();
                                    cnx.Open();
                                    using (SqlCommand cmd = cnx.CreateCommand())
                                    {
                                        // Each activity has its own stored procedure, named
                                        // "GetTargetedCallbacksEx" followed by the activity ID.
                                        cmd.CommandText = "GetTargetedCallbacksEx" + activity.Id;
                                        cmd.CommandType = CommandType.StoredProcedure;

                                        cmd.Parameters.AddWithValue("@start", rangeStart);
                                        cmd.Parameters.AddWithValue("@end", rangeEnd);
                                        cmd.Parameters.AddWithValue("@includeAllActivities", true);
                                        // Without a session agent, @agent is passed as SQL NULL.
                                        if (agent == null)
                                        {
                                            cmd.Parameters.AddWithValue("@agent", DBNull.Value);
                                        }
                                        else
                                        {
                                            cmd.Parameters.AddWithValue("@agent", agent.AgentID);
                                        }

                                        using (SqlDataReader rd = cmd.ExecuteReader())
                                        {
                                            int colCID = -1;
                                            int colTarget = -1;
                                            int colStart = -1;
                                            int colEnd = -1;
                                            while (rd.Read())
                                            {
                                                // Column ordinals are resolved once, on the first
                                                // row, and reused for the following rows.
                                                if (colCID == -1)
                                                {
                                                    colCID = rd.GetOrdinal("SDInternal__id__");
                                                    colTarget = rd.GetOrdinal("SDTargetHandler");
                                                    colStart = rd.GetOrdinal("SDDialStartDate");
                                                    colEnd = rd.GetOrdinal("SDDialEndDate");
                                                }

                                                // Each callback keeps its contact ID, target handler
                                                // and dial start and end dates.
                                                callbacks.Add(new Callback(rd.GetString(colCID), rd.GetString(colTarget), rd.GetDateTime(colStart), rd.GetDateTime(colEnd)));
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Monitoring.Log(ex.ToString());
                            }
                            Belnolia.Agenda.User callbacksUser = new Belnolia.Agenda.User(string.Empty);
                            foreach (Callback callback in callbacks)
                            {
                                // Each callback becomes an appointment keyed by its contact ID, so
                                // the schedule can compute how occupied each slot is.
                                callbacksUser.Calendar.Add(new Belnolia.Agenda.Appointment(callback.MemberId, callback.StartTime, callback.EndTime, null, null, null));
                            }
                            Belnolia.Agenda.Schedule sched = new Belnolia.Agenda.Schedule(15, callbacksUser);
                            int[] onTarget = new int[3];
                            // One pass per calendar day from the start date up to, but not
                            // including, the end date. For example, with the default range this
                            // gives seven days.
                            for (DateTime d = rangeStart.Date; d < rangeEnd.Date; d = d.AddDays(1))
                            {
                                DateTime s = d.Add(new TimeSpan(0, 0, 0));
                                DateTime e = d.Add(new TimeSpan(24, 0, 0));

                                // Asks the schedule for the slots of the whole day. The extra
                                // millisecond makes the end time inclusive, and a day without
                                // slots writes no line.
                                Belnolia.Agenda.ScheduleItem[] items = sched[s, e.AddMilliseconds(1)];
                                if (items.Length != 0)
                                {
                                    // The day is written as milliseconds since the Unix epoch,
                                    // since ticks are 100 ns and 10000 ticks make one millisecond.
                                    // For example, 1970-01-02 00:00 UTC gives 864000000000 ticks /
                                    // 10000 = 86400000.
                                    response.Append("['").Append((d.ToUniversalTime().Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / 10000).Append("'");

                                    for (int it = 0; it < items.Length; it++)
                                    {
                                        // Slot state: 0 allowed, 1 when the occupation level is
                                        // Exceptional or higher, 2 when the planning check returns
                                        // a non-empty result or the contact rules forbid the day.
                                        int intAfter = 0;
                                        if (p != null)
                                        {
                                            if (string.IsNullOrEmpty(p.CheckPlanning(items[it].From)))
                                            {
                                                intAfter = 0;
                                            }
                                            else
                                            {
                                                intAfter = 2;
                                            }
                                        }
                                        // Occupation is only checked when the planning left the
                                        // slot allowed, so a planning block (2) is never lowered
                                        // to 1.
                                        if (intAfter == 0 && (items[it].OccupationLevel >= Belnolia.Agenda.ScheduleOccupationLevel.Exceptional))
                                        {
                                            intAfter = 1;
                                        }

                                        // Force those to 2 to disallow them in the client
                                        if (ci != null)
                                        {
                                            if (ca == null || ca.DialAttemptsRules == 1)
                                            #region " verifying Max Tries "
                                            {
                                                // A day is refused when the contact has MaxAttempts
                                                // above 0, when the day is later than MinCBDate, or
                                                // when it falls on or before
                                                // RestrictedDialStartDate. For example, with a
                                                // MinCBDate of the 10th, every slot on the 11th is
                                                // forced to 2.
                                                if ((ci.MaxAttempts > 0) || (d > ci.MinCBDate) || (ci.RestrictedDialStartDate.HasValue && d <= ci.RestrictedDialStartDate.Value))
                                                {
                                                    intAfter = 2;
                                                }
                                            }
                                            #endregion
                                        }
                                            
                                        // Each slot is added as ",'time,level,state,label'" after
                                        // the day's millisecond value. A day's line then reads
                                        // like "['86400000','09:00,0,0,']" plus one such group per
                                        // slot.
                                        response.Append(",'").Append(items[it].TimeName).Append(',')
                                            .Append((int)items[it].OccupationLevel).Append(',').Append(intAfter).Append(',')
                                            .Append(string.IsNullOrEmpty(items[it].Label) ? "" : GlobalObject.escape(items[it].Label)).Append("'");
                                    }
                                    response.AppendLine("]");
                                }
                            }
                        }
                    }

                    request.Response.SendText(response.ToString());
                    return;
            }

            // Reached by every branch that breaks instead of returning, for example when a branch
            // got too few parameters.
            request.Reject(200);
        }
    }
}
