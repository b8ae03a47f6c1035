/*
 * Serves the agent client's HTTP actions for setting info items, sending messages, asking to be
 * watched, sending DTMF, reading server time and culture, resyncing supervision, and building the
 * connect or login reply. Most handlers take the AgentStateMachine stored under the session's
 * "agent" key and check their positional parameters. They then hand the work to the dispatcher,
 * admin access, event shipping or another agent's session. Each ends with a status through
 * request.Reject or with a text body. m_IdentifiedSessions, which maps agent ids to sessions, and
 * m_SupEventsList, which queues supervision items, are shared and locked around use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Collections.Concurrent;

using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.Dispatcher;
using ZalriRex.Data;

using Belnolia.Client;
using Microsoft.JScript;
using System.ComponentModel;
using Belnolia.Applications.AgentExtensions;


namespace Belnolia.Applications
{
    public partial class ClientApp : ClientBaseApplication, IAgentExtensionRegistrar
    {
        /// <summary>
        /// Depth-first search that returns the first active qualification whose CustomValue equals
        /// the code, ignoring case. The node itself is checked before its children, and children
        /// are searched in array order. Returns null when no node in the subtree matches. An
        /// inactive node with a matching code does not end the search, so an active descendant with
        /// the same code can still be returned.
        /// </summary>
        private Qualification GetQualificationIdByCustomCode(string qualificationCode, Qualification parent)
        {
            // A node with an empty or null CustomValue never matches, so an empty
            // qualificationCode never finds anything.
            if (!string.IsNullOrEmpty(parent.CustomValue) && parent.CustomValue.Equals(qualificationCode, StringComparison.InvariantCultureIgnoreCase) && parent.Active)
            {
                return parent;
            }
            else
            {
                // Leaves with null Children end this branch; the loop's first non-null result wins
                // over later siblings.
                if (parent.Children != null)
                {
                    for (int i = 0; i < parent.Children.Length; i++)
                    {
                        Qualification q2 = GetQualificationIdByCustomCode(qualificationCode, parent.Children[i]);
                        if (q2 != null && q2.Active)
                            return q2;
                    }
                }
            }
            // Reached when neither this node nor any descendant matched.
            return null;
        }

        /// <summary>
        /// parameters[0] names an InfoCodes member and the rest depend on the code. Cases that
        /// return have already sent their own reply. Cases that break fall through to the
        /// Reject(200) at the end. An empty first parameter gets 404.
        /// </summary>
        private void ProcessActionSetInfo(ZalriRex.ApplicationServer.IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            StringBuilder SB = new StringBuilder();
            AgentStateMachine State = null;

            if (((IDictionary<string, object>)request.Session).ContainsKey("agent"))
                State = ((IDictionary<string, object>)request.Session)["agent"] as AgentStateMachine;

            if (parameters.Length < 1 || string.IsNullOrEmpty(parameters[0]))
            {
                request.Reject(404);
                return;
            }

            // Enum.Parse accepts a member name or its numeric value; text that is neither throws,
            // and no status is sent from this method.
            switch ((InfoCodes)Enum.Parse(typeof(InfoCodes), parameters[0]))
            {
                case InfoCodes.RecordingPlayback:
                    {
                        // EventShipping is looked up from Domain only while the field is still
                        // null. A failed lookup leaves it null, and the recording event is
                        // skipped.
                        if (m_EventShipping == null)
                            try { m_EventShipping = Domain["EventShipping"] as EventShipping; }
                            catch { }
                        try
                        {
                            if (m_EventShipping != null)
                            {
                                // A playback event carries parameters[1] and parameters[2] with
                                // flag 0, stamped in UTC along with the server's local UTC offset.
                                // Any exception is swallowed and the request still ends with 200.
                                m_EventShipping.RecordingEvent(DateTime.UtcNow, TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now), String.Empty, String.Empty, State.AgentID, parameters[1], parameters[2], 0);
                            }
                        }
                        catch { }
                        break;
                    }

                case InfoCodes.RecordingSave:
                    {
                        if (m_EventShipping == null)
                            try { m_EventShipping = Domain["EventShipping"] as EventShipping; }
                            catch { }
                        try
                        {
                            if (m_EventShipping != null)
                            {
                                string[] TempSav;
                                // Every parameter after the code is one saved recording written as
                                // "a;b", sent with flag 1. For example "x;y" gives x and y. An
                                // entry without ';' throws inside the try, which stops the
                                // remaining entries, and the request still gets 200.
                                for (int i = 1; i < parameters.Length; i++)
                                {
                                    TempSav = parameters[i].Split(new Char[] { ';' });
                                    m_EventShipping.RecordingEvent(DateTime.UtcNow, TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now), String.Empty, String.Empty, State.AgentID, TempSav[0], TempSav[1], 1);
                                }
                            }
                        }
                        catch { }
                        break;
                    }

                case InfoCodes.Qualifications:
                    {
                        // Drops the code and passes the remaining parameters on unchanged, so
                        // ["Qualifications","a","b"] becomes ["a","b"]. Returns at once because
                        // ProcessActionSetQualification sends the reply.
                        var wrongparams = new string[parameters.Length - 1];
                        for (int i = 1; i <= parameters.Length - 1; i++)
                            wrongparams[i - 1] = parameters[i];

                        ProcessActionSetQualification(request, commands, wrongparams);
                        return;
                    }
                case InfoCodes.ContactProperty:
                    {

                        // Expects [1] contact id, [2] key and [3] value. With three or fewer
                        // entries nothing is set and the request falls through to 200.
                        if (parameters.Length > 3)
                        {
                            string contactId = parameters[1];
                            // An empty id or "*" stands for the session agent's active contact. If
                            // there is none, the request gets 404.
                            if (string.IsNullOrEmpty(contactId) || contactId == "*")
                            {
                                if (State != null)
                                    contactId = State.ActiveContactId;

                                if (string.IsNullOrEmpty(contactId))
                                {
                                    request.Reject(404);
                                    return;
                                }
                            }


                            ContactInfo ci = State.Contacts.Find(contactId);
                            // "@@ContactListId" may only be set once. If the contact known to this
                            // agent already has a list id, the request gets 409 and the value is
                            // not written.
                            if (parameters[2].Equals("@@ContactListId") && ci != null && !string.IsNullOrEmpty(ci.ContactListId))
                            {
                                request.Reject(409, "ContactListId cannot be set twice");
                                break;
                            }

                            // The dispatcher's boolean result picks the "Success" or "Failed"
                            // body.
                            if (m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, contactId, parameters[2], parameters[3]))
                            {
                                // Keys starting with "@@" change contact data held in the agent's
                                // state. A contact found in State.Contacts is re-read through
                                // ReadContactData with the session so the change reaches it.
                                if (parameters[2].StartsWith("@@"))
                                {
                                    if (ci != null)
                                        ReadContactData(State, ci, request.Session);
                                }
                                request.Response.SendText("Success");
                            }
                            else
                                request.Response.SendText("Failed");
                            return;
                        }
                    }
                    break;

                case InfoCodes.AgentProperty:
                    {
                        // Same layout as ContactProperty: [1] agent id, [2] key, [3] value. An
                        // empty id or "*" means the session's own agent, and 404 is sent when that
                        // is unknown.
                        if (parameters.Length > 3)
                        {
                            string agentId = parameters[1];
                            if (string.IsNullOrEmpty(agentId) || agentId == "*")
                            {
                                if (State != null)
                                    agentId = State.AgentID;

                                if (string.IsNullOrEmpty(agentId))
                                {
                                    request.Reject(404);
                                    return;
                                }
                            }

                            if (m_Dispatcher.SetItemData(DispatcherItemTypes.Agent, agentId, parameters[2], parameters[3]))
                                request.Response.SendText("Success");
                            else
                                request.Response.SendText("Failed");
                            return;
                        }
                    }
                    break;

                case InfoCodes.ScreenRecording:
                    {
                        // Expects [1] contact id and [2] the recording setting; an empty id or "*"
                        // means the active contact. With fewer entries it falls through to 200.
                        if (parameters.Length > 2)
                        {
                            string id = parameters[1];
                            if (string.IsNullOrEmpty(id) || id == "*")
                            {
                                if (State != null)
                                    id = State.ActiveContactId;

                                if (string.IsNullOrEmpty(id))
                                {
                                    request.Reject(404);
                                    return;
                                }
                            }
                            
                            if (m_Dispatcher.SetScreenRecording(id, parameters[2]))
                                request.Response.SendText("Success");
                            else
                                request.Response.SendText("Failed");
                            return;
                        }
                    }
                    break;

                case InfoCodes.AgentSubState:
                    {
                        // Writes parameters[1] as the agent's "@@WaitingCodeId". The dispatcher's
                        // result is not checked, so the reply is 200 either way.
                        if (State != null && parameters.Length > 1)
                        {
                            m_Dispatcher.SetItemData(DispatcherItemTypes.Agent, State.AgentID, "@@WaitingCodeId", parameters[1]);
                        }
                    }
                    break;

                case InfoCodes.ContextData:
                    {
                        // Expects [1] contact id and [2] Base64 text of a UTF-8 XML document. The
                        // updated XML is returned as the body only when the contact is resolved
                        // and has a contact list id. Otherwise the request falls through to 200
                        // with no body.
                        if (parameters.Length > 2)
                        {
                            ContactInfo CntInf = State.Contacts.Find(parameters[1]);

                            if (CntInf == null)
                            {
                                // Ids starting with "file:" that the agent's state does not know
                                // get a temporary ContactInfo with fixed campaign and contact list
                                // ids.
                                if (parameters[1].StartsWith("file:"))
                                {

                                    CntInf = new ContactInfo('U', parameters[1]);
                                    CntInf.CampaignId = "37d5c0aa55544d28853b1addb83844ad";
                                    CntInf.ContactListId = "001491d49ee94f6aa6d99594b4c15401";
                                }
                            }

                            if (CntInf != null && !string.IsNullOrEmpty(CntInf.ContactListId))
                            {
                                XmlDocument contextXml = new XmlDocument();
                                // Base64 is decoded to bytes, then to UTF-8 text, then parsed as
                                // XML. Malformed Base64 or XML throws here.
                                contextXml.LoadXml(System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(parameters[2])));

                                Campaign campaign = m_AdminAccess.GetCampaign(CntInf.CampaignId);
                                // The campaign of the contact is handed in with the list id, and
                                // the returned document replaces the parsed one.
                                contextXml = ContextData.UpdateContextData((object)campaign, null, CntInf.ContactListId, contextXml);

                                request.Response.SendText(contextXml.OuterXml);
                                return;
                            }
                        }
                    }
                    break;

                case InfoCodes.SoftphoneStats:
                    {
                        // Positions 1 to 9 are ip, loss percent, jitter, latency, input max,
                        // output max, output min, input min and a using-mic flag. They keep this
                        // order when passed to the dispatcher.
                        string ip = parameters[1];
                        int loss_percent = 0;
                        // TryParse leaves 0 (or false for the flag) on text that does not parse,
                        // so "abc" for loss gives 0 rather than an error.
                        int.TryParse(parameters[2], out loss_percent);
                        int jitter = 0;
                        int.TryParse(parameters[3], out jitter);
                        int latency = 0;
                        int.TryParse(parameters[4], out latency);
                        int input_max = 0;
                        int.TryParse(parameters[5], out input_max);
                        int output_max = 0;
                        int.TryParse(parameters[6], out output_max);
                        int output_min = 0;
                        int.TryParse(parameters[7], out output_min);
                        int input_min = 0;
                        int.TryParse(parameters[8], out input_min);
                        bool usingMic = false;
                        bool.TryParse(parameters[9], out usingMic);

                        // Stats are only stored when the session has an agent state; the reply is
                        // 200 either way.
                        if (State != null)
                            m_Dispatcher.SetAgentSoftphoneNetworkInfo(State.AgentID, ip, loss_percent, jitter, latency, input_max, output_max, output_min, input_min, usingMic);
                    }
                    break;

                // These four codes are accepted and answered with 200 without doing anything.
                case InfoCodes.PredefinedTexts:
                    break;

                case InfoCodes.Attachments:
                    break;

                case InfoCodes.AgentsInfo:
                    break;

                case InfoCodes.SupervisionData:
                    break;
            }

            // Common exit for every case that breaks, and for cases whose parameter count was too
            // small.
            request.Reject(200);
            return;
        }

        /// <summary>
        /// parameters[0] is the recipient, [1] the escaped message and any further entries are
        /// escaped extra values. A recipient written as "~type~destination~to" also sets the
        /// MessageType and the MessageDestinations flags. Without that form the message is a
        /// Default-type direct message.
        /// </summary>
        private void ProcessActionSendMessage(ZalriRex.ApplicationServer.IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            StringBuilder SB = new StringBuilder();
            AgentStateMachine State = null;

            if (((IDictionary<string, object>)request.Session).ContainsKey("agent"))
                State = ((IDictionary<string, object>)request.Session)["agent"] as AgentStateMachine;

            if (parameters.Length < 1 || string.IsNullOrEmpty(parameters[0]))
            {
                request.Reject(404);
                return;
            }

            MessageType messageType = MessageType.Default;
            MessageDestinations messageDestination = MessageDestinations.None;
            string to = parameters[0];
            // JScript unescape decodes %xx and %uxxxx sequences, so "a%20b" becomes "a b".
            string msg = parameters.Length > 1 ? Microsoft.JScript.GlobalObject.unescape(parameters[1]) : "";
            string[] vars = parameters.Length > 2 ? parameters.Skip(2).Select(z => Microsoft.JScript.GlobalObject.unescape(z)).ToArray() : new string[0];

            // The sender's display text comes from the admin agent attached to the caller's state.
            string fromTxt = ((Agent)State.AdminAgent).DisplayText;

            if (parameters[0].StartsWith("~"))
            {
                // Splitting into at most four parts keeps any further '~' inside the recipient.
                // "~Default~Supervisors~x" gives type Default, destination Supervisors and
                // recipient "x". Names that are not enum members make Enum.Parse throw.
                var p = parameters[0].Split(new char[] { '~' }, 4);

                if (p.Length == 4)
                {
                    messageType = (MessageType)Enum.Parse(typeof(MessageType), p[1]);
                    messageDestination = (MessageDestinations)Enum.Parse(typeof(MessageDestinations), p[2]);
                    to = p[3];
                }
            }

            // Messages flagged for supervisors are not delivered here. They are queued as a
            // "@@Message" supervision loop item, and the request is answered 200 at once.
            if ((messageDestination & MessageDestinations.Supervisors) != 0)
            {
                // The remaining destination flags go into SourceId, with Agent used when nothing
                // else is set. So Supervisors alone gives SourceId "Agent_" followed by the
                // sender's id. The data array still carries the full destination value,
                // Supervisors bit included.
                MessageDestinations dest = (messageDestination & ~MessageDestinations.Supervisors);
                if (dest == MessageDestinations.None)
                    dest = MessageDestinations.Agent;

                // The list is locked on its own instance, and only the Add runs inside the lock.
                var supEventsList = m_SupEventsList;
                lock (supEventsList)
                    m_SupEventsList.Add(new SupervisionLoopItem
                    {
                        SourceId = dest.ToString() + "_" + State.AgentID,
                        DataKey = "@@Message",
                        Data = new[] { ((int)messageType).ToString(), ((int)messageDestination).ToString(), fromTxt, msg }.Concat(vars).ToArray()
                    });

                request.Reject(200);
                return;
            }

            {
                Agent a;

                // The recipient is looked up as an agent id first, then as an account name.
                if ((a = m_AdminAccess.GetAgent(to)) == null)
                    a = m_AdminAccess.GetAgentByAccount(to);

                if (a != null)
                {
                    // The session map stays locked while the recipient's session and state are
                    // read and the event is queued on it.
                    lock (m_IdentifiedSessions)
                    {
                        IHttpSession s;

                        if (m_IdentifiedSessions.TryGetValue(a.Id, out s))
                        {
                            AgentStateMachine dst = null;

                            if (((IDictionary<string, object>)s).ContainsKey("agent"))
                                dst = ((IDictionary<string, object>)s)["agent"] as AgentStateMachine;

                            if (dst != null)
                            {
                                // Only the message text is delivered on this path; any extra
                                // values in vars are not part of the event.
                                s.AddEvent(new AgentMessageEvent(messageType, State.AgentID, fromTxt, dst.AgentID, "", msg));
                                request.Reject(200);
                                return;
                            }
                        }
                    }
                }
            }

            // 404 covers an unknown recipient, a recipient with no identified session and a
            // session without an agent state.
            request.Reject(404);
        }



        private void ProcessActionWatchMe(ZalriRex.ApplicationServer.IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            StringBuilder SB = new StringBuilder();
            AgentStateMachine State = null;

            if (((IDictionary<string, object>)request.Session).ContainsKey("agent"))
                State = ((IDictionary<string, object>)request.Session)["agent"] as AgentStateMachine;

            if (parameters.Length < 1 || string.IsNullOrEmpty(parameters[0]))
            {
                request.Reject(404);
                return;
            }

            if (State == null)
            {
                request.Reject(404);
                return;
            }


            var to = parameters[0];
            var addonChosen = parameters[1];
            var viewAddons = (parameters[2]).Split('/')[0];
          


            // on envoie la notif d'un watch à la session de l'agent qui demande son écran
            IHttpSession s = null;

            AgentStateMachine SupState = null;

            lock (m_IdentifiedSessions)
            {
                // The session is fetched under the map lock. The event is added after the lock is
                // released, using the session found here.
                if (m_IdentifiedSessions.TryGetValue(to, out s) && s!= null)
                    if (((IDictionary<string, object>)s).ContainsKey("agent"))
                        SupState = ((IDictionary<string, object>)s)["agent"] as AgentStateMachine;
            }

            if (SupState != null)
            {
                
                // Addon index i is kept when bit i%32 is set in the integer parsed from character
                // i/32 of the selection string. Each character is parsed alone, so only digits 0
                // to 9 carry bits and any other character selects nothing. For example, "5" keeps
                // indexes 0 and 2 (5 is binary 101), and indexes from 32 on read the second
                // character.
                s.AddEvent(new Watch(true, SupState.ViewClientAddons.Where((x,i) => { int m1 = i % 32; int curI = (int)Math.Floor(((double)i) / 32.0); if (curI > -1 && curI < addonChosen.Length) { Int32 uInt32Integer1 = 0; Int32.TryParse(addonChosen[curI] + "", out uInt32Integer1); return (((1 << m1) & uInt32Integer1) != 0); } return false; }).ToArray(), parameters.Skip(2).ToArray()));

                m_Dispatcher.SetItemData(DispatcherItemTypes.Agent, to, "@@ViewedAgent", State.AgentID);
                m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, to, "@@ViewScreenStart", State.AgentID);
            }
     
            // Answered 200 even when no session with an agent state was found for the target.
            request.Reject(200);
            return;
        }

        private void ProcessActionSendDtmf(ZalriRex.ApplicationServer.IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            StringBuilder SB = new StringBuilder();
            AgentStateMachine State = null;

            if (((IDictionary<string, object>)request.Session).ContainsKey("agent"))
                State = ((IDictionary<string, object>)request.Session)["agent"] as AgentStateMachine;

            if (parameters.Length < 1 || string.IsNullOrEmpty(parameters[0]))
            {
                request.Reject(404);
                return;
            }

            string interactionId = State.ActiveContactId;

            if (parameters.Length > 1)
            {
                interactionId = parameters[1];
            }

            if (string.IsNullOrEmpty(interactionId))
            {
                request.Reject(404);
                return;
            }

            m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, interactionId, "@@DoSendDtmf", parameters[0]);

            request.Reject(200);
            return;
        }

        /// <summary>
        /// Finds which of the current culture's short-date and long-time patterns reproduce the
        /// standard "d" and "T" output of a fixed sample moment; the first match wins, and a
        /// pattern stays empty if none matches. With day 31 and hour 23, patterns that swap day and
        /// month or use a 12-hour clock render differently and are not picked. The result is the
        /// culture name, LCID, date pattern and time pattern joined by the separator, such as
        /// "en-US|1033|M/d/yyyy|h:mm:ss tt".
        /// </summary>
        private string BuildDateTimeInfoString(string separator)
        {
            string datePattern = "";
            string timePattern = "";
            DateTime dt = new DateTime(2012, 12, 31, 23, 59, 59, DateTimeKind.Utc);
            string f1;
            string f2;
            f1 = dt.ToString("d");
            f2 = dt.ToString("T");
            foreach (string pattern in CultureInfo.CurrentCulture.DateTimeFormat.GetAllDateTimePatterns('d'))
            {
                if (dt.ToString(pattern).Equals(f1))
                {
                    datePattern = pattern;
                    break;
                }
            }
            foreach (string pattern in CultureInfo.CurrentCulture.DateTimeFormat.GetAllDateTimePatterns('T'))
            {
                if (dt.ToString(pattern).Equals(f2))
                {
                    timePattern = pattern;
                    break;
                }
            }
            return string.Join(separator, CultureInfo.CurrentCulture.ToString(), CultureInfo.CurrentCulture.LCID.ToString(), datePattern, timePattern);
        }

        /// <summary>
        /// Adds the number formatting symbols after the date and time fields. For en-US with "|"
        /// this ends in "|+|-|,|.".
        /// </summary>
        private string BuildCultureInfoString(string separator)
        {
            NumberFormatInfo nfi = CultureInfo.CurrentCulture.NumberFormat;
            // LCID locale; culture datetime format; culture positive sign, culture negative sign, number group separator, number decimal separator
            return string.Join(separator, new string[] { BuildDateTimeInfoString(separator), nfi.PositiveSign, nfi.NegativeSign, nfi.NumberGroupSeparator, nfi.NumberDecimalSeparator });
        }

        /// <summary>
        /// Sends a text reply with the server's local time in round-trip form, its local ticks, UTC
        /// milliseconds since the Unix epoch and the signed server-minus-client offset in ticks.
        /// The date/time culture fields follow, each on its own line.
        /// </summary>
        private void ProcessActionServerTime(ZalriRex.ApplicationServer.IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            long l1; // a ticks number
            long diff1 = 0;
            // l1: .Net ticks number representing UTC datetime
            // diff1: .Net ticks number representing guessed time offset of client by comparing local datetime to server datetime ("guess" parameter)
            DateTime now = DateTime.Now;
            l1 = now.ToUniversalTime().Ticks;
            // For example, 1970-01-01 00:00:01 UTC gives 10,000,000 ticks after the epoch, which
            // divided by 10,000 ticks per millisecond is 1000.
            l1 = (l1 - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / TimeSpan.TicksPerMillisecond; // transform .Net ticks number into Javascript ticks number (milliseconds since 1/1/1970)
            if (commands.ContainsKey("guess"))
            {
                DateTime t2;
                TimeSpan ts1;
                // The client's "guess" is parsed with the current culture's rules; text that does
                // not parse throws and nothing is sent.
                t2 = DateTime.Parse(commands["guess"]);
                // A server time of 12:00:05 against a guess of 12:00:00 gives 5 seconds, which is
                // 50,000,000 ticks and is sent as "+50000000". A negative value already carries
                // its '-', and zero is sent as "0".
                ts1 = now.Subtract(t2);
                diff1 = ts1.Ticks;
            }
            DateTime dt = new DateTime(2012, 12, 31, 23, 59, 59, DateTimeKind.Utc);
            string f1;
            string f2;
            string datePattern = "d";
            string timePattern = "d";
            f1 = dt.ToString("d");
            f2 = dt.ToString("T");
            foreach (string p in CultureInfo.CurrentCulture.DateTimeFormat.GetAllDateTimePatterns('d'))
            {
                if (dt.ToString(p).Equals(f1))
                {
                    datePattern = p;
                    break;
                }
            }
            foreach (string p in CultureInfo.CurrentCulture.DateTimeFormat.GetAllDateTimePatterns('T'))
            {
                if (dt.ToString(p).Equals(f2))
                {
                    timePattern = p;
                    break;
                }
            }

            // 1st shot : level 1 datetime - date and time as text
            request.Response.SendText(now.ToString("o") + "\r\n"
                 + now.Ticks + "\r\n" // 2nd : level 1 datetime - ticks number
                 + l1 + "\r\n" // 3rd : UTC date time in Javascript ticks number
                 + (diff1 > 0 ? "+" : "") + diff1 + "\r\n" // 4th : time difference between server and client in .Net ticks number
                 + BuildDateTimeInfoString("\r\n")
                 , ".txt");
        }

        private void ProcessActionSupervision(ZalriRex.ApplicationServer.IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            // A supervisor session asks for the supervision data again: the supervision loop sends it
            // the snapshot of every source it may see at its next pass, then the changes.
            AgentStateMachine State = request.Session.ContainsKey("agent") ? request.Session["agent"] as AgentStateMachine : null;
            // Only a valid agent state whose active role includes Supervisor may ask; anything
            // else gets 404.
            if (State == null || !State.Valid || (State.ActiveRole & Belnolia.Client.ClientRoles.Supervisor) == 0)
            {
                request.Reject(404);
                return;
            }
            State.SupInfoProgressLevel = 1;
            request.Reject(200);
        }

        private bool IsInitialRequestAddressedToPrivate(AgentStateMachine State)
        {
            try
            {
                Monitoring.Log("Trying to guess private/public: " + State.InitialHost, "PhonePublicResource");
                IPAddress ip;
                if (!IPAddress.TryParse(State.InitialHost, out ip) || ip.Equals(IPAddress.None))
                {
                    Monitoring.Log(State.InitialHost + " is not an IP", "PhonePublicResource");
                    var hInfo = Dns.GetHostEntry(State.InitialHost);
                    if (hInfo == null)
                    {
                        Monitoring.Log(State.InitialHost + " cannot be resolved by DNS", "PhonePublicResource");
                        return true;
                    }
                    // Only the first resolved address is judged; an empty address list throws and
                    // ends in the catch, giving true.
                    ip = hInfo.AddressList[0];
                    Monitoring.Log(State.InitialHost + " resolves to " + ip.ToString(), "PhonePublicResource");
                }

                if (ip != null)
                {
                    byte[] addressBytes = ip.GetAddressBytes();
                    switch (addressBytes[0])
                    {
                        case 10:
                            Monitoring.Log(ip.ToString() + " is considered private as it starts by 10", "PhonePublicResource");
                            return true;
                        case 172:
                            if (addressBytes[1] < 32 && addressBytes[1] >= 16)
                            {
                                Monitoring.Log(ip.ToString() + " is considered private as it is between 172.16 and 172.31", "PhonePublicResource");
                                return true;
                            }
                            return false;
                        case 192:
                            if (addressBytes[1] == 168)
                            {
                                Monitoring.Log(ip.ToString() + " is considered private as it starts by 192.168", "PhonePublicResource");
                                return true;
                            }
                            return false;
                        default:
                            return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Monitoring.Log(ex);
            }

            // Reached after an exception or when no address was obtained.
            return true; // will always try the private one by default
        }

        /// <summary>
        /// Appends "key=value" lines for the connect or login reply to SB. The culture line comes
        /// first every time and the "actions=" line comes last. In between, an active admin agent
        /// gets identity, softphone, pause, search, role, contact, team and flag lines. A missing
        /// state or an inactive agent gets "state=none" instead. It also changes state: it rebuilds
        /// State.Teams, may raise SupInfoProgressLevel, publishes persisted teams and replays queue
        /// info.
        /// </summary>
        private void PrepareConnectOrLoginReply(AgentStateMachine State, StringBuilder SB)
        {
            SB.Append("culture=").AppendLine(BuildCultureInfoString("|"));
            if (State != null)
            {
                Agent agent = State.AdminAgent as Agent;
                if (agent != null && agent.Active)
                {
                    Monitoring.Log(string.Format("Agent {0} connected", State.Account));

                    SB.AppendFormat("account=").AppendLine(State.Account);
                    SB.AppendFormat("name=").AppendLine(State.Name);
                    SB.AppendFormat("extension=").AppendLine(State.Extension);

                    // The three softphone values are read from named data slots of the current
                    // AppDomain, keyed by the domain id followed by a fixed suffix; an unset slot
                    // gives null.
                    string softPhoneUserName = AppDomain.CurrentDomain.GetData(this.Domain.DomainId + "21557486-660D-477A-9F5E-8E602EBF78E9") as string;
                    string softPhonePassword = AppDomain.CurrentDomain.GetData(this.Domain.DomainId + "AEDCB883-7AFE-4A57-B888-CC147A7C0867") as string;
                    string outboundProxy = AppDomain.CurrentDomain.GetData(this.Domain.DomainId + "EF17CEC6-EAD0-4C56-A64D-0AC7837A6C38") as string;

                    Phone phone = m_AdminAccess.GetPhoneByCode(State.Extension);

                    // Softphone lines are written only for an existing phone marked as integrated
                    // softphone when a username is available. Each line uses the matching Settings
                    // entry when present and the default otherwise.
                    if (phone != null && phone.IntegratedSoftphone && !string.IsNullOrEmpty(softPhoneUserName))
                    {
                        SB.AppendFormat("softphone=").AppendLine(Settings["softphone"] ?? "Belnolia.Client.Softphone.ZdkWrapper, BelnoliaZdk");
                        SB.AppendFormat("softphone.minoutputlevel=").AppendLine(Settings["softphone.minoutputlevel"] ?? "0.25");
                        SB.AppendFormat("softphone.mininputlevel=").AppendLine(Settings["softphone.mininputlevel"] ?? "0.25");
                        SB.AppendFormat("softphone.activationuser=").AppendLine(Settings["softphone.activationuser"] ?? softPhoneUserName);
                        SB.AppendFormat("softphone.activationpassword=").AppendLine(Settings["softphone.activationpassword"] ?? softPhonePassword);

                        if (!string.IsNullOrEmpty(phone.ResourceId))
                        {
                            string outboundGateway = phone.Resource.ExtensionsGateway;


                            // the gateway is specified like this:  sip:{0}@<internal address>;<external address>
                            // the first address is used for internal registration, the second for external registration

                            // the next logic must identify which of the gateways to put in the reply
                            // the identification is the type of IP at CONNECT time 
                            // If private, we take the internal one, otherwise the external one.
                            string[] gatewaysArray = outboundGateway.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            Monitoring.Log("Phone registers on resource " + phone.ResourceId + ": " + outboundGateway, "PhonePublicResource");
                            if (gatewaysArray.Length > 1) // in that case, the 1st is private, the second is public
                            {
                                Monitoring.Log("Extension gateway choices: " + gatewaysArray[0] + ", " + gatewaysArray[1], "PhonePublicResource");

                                if(IsInitialRequestAddressedToPrivate(State))
                                    outboundGateway = gatewaysArray[0];
                                else
                                    outboundGateway = gatewaysArray[1];

 
                            }

                            // Replace strips the literal "sip:{0}@" text, so an entry written
                            // without that prefix passes through unchanged.
                            SB.AppendFormat("softphone.registrationdomain=").AppendLine(Settings["softphone.registrationdomain"] ?? outboundGateway.Replace("sip:{0}@", ""));
                        }
                        else
                        {
                            // Same logic as above for 2 ip addresses here...
                            string[] outboundGateways = outboundProxy.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                            if (outboundGateways.Length > 1)
                            {
                                if (IsInitialRequestAddressedToPrivate(State))
                                    outboundProxy = outboundGateways[0];
                                else
                                    outboundProxy = outboundGateways[1];
                            }
                            SB.AppendFormat("softphone.registrationdomain=").AppendLine(Settings["softphone.registrationdomain"] ?? outboundProxy);
                        }
                    }

                    SB.AppendFormat("description=").AppendLine(State.Description);
                    SB.Append("autoready=").AppendLine((State.AutoReady).ToString());
                    // Writes AllowDialOnBehalf unless ForceDialThroughSup is set for an agent
                    // without the Supervisor role, which gets False. A supervisor always gets
                    // their own AllowDialOnBehalf value.
                    SB.Append("allowdialonbehalf=").AppendLine((!State.ForceDialThroughSup || (State.Roles & Belnolia.Client.ClientRoles.Supervisor) != 0) ? (State.AllowDialOnBehalf).ToString() : bool.FalseString);

                    foreach (Pause p in m_AdminAccess.GetAgentPauses(State.AgentID))
                    {
                        // One line per pause, "pausecode_<id>=<description>"; a pause whose line
                        // throws is skipped.
                        try { SB.Append("pausecode_").Append(p.Id).Append('=').AppendLine(p.Description); }
                        catch { }
                    }

                    foreach (string search in m_AdminAccess.GetActiveSearchActivities(State.AgentID, null))
                    {
                        OutboundActivity activity = m_AdminAccess.GetOutboundActivity(search);
                        Campaign campaign = m_AdminAccess.GetCampaign(activity.CampaignId);
                        // Written as "searchmode_<activity id>=<campaign id>,<campaign
                        // text>,<activity id>,<activity text>". Both texts go through escape, so
                        // commas inside them do not split the fields.
                        SB.Append("searchmode_").Append(activity.Id).Append('=').Append(activity.CampaignId).Append(',').Append(GlobalObject.escape(campaign.Description)).Append(',').Append(activity.Id).Append(',').Append(GlobalObject.escape(activity.Description)).AppendLine();
                    }

                    if (!string.IsNullOrEmpty(m_Settings["stateSelection"]))
                        SB.Append("stateselection=").AppendLine(m_Settings["stateSelection"]);

                    SB.AppendFormat("roles=").AppendLine(ZalriRex.EnumText.Of(State.Roles));

                    // The contact lines, active contact and agent id are read while holding the
                    // State lock, so any other code that locks State cannot change them in
                    // between.
                    lock (State)
                    {
                        for (int i = 0; i < State.Contacts.Count; i++)
                        {
                            SB.Append("contact=");
                            State.Contacts[i].ToString(SB);
                            SB.AppendLine();
                        }

                        if (!string.IsNullOrEmpty(State.ActiveContactId))
                            SB.Append("activecontact=").AppendLine(State.ActiveContactId);
                        SB.Append("agentid=").AppendLine(State.AgentID);
                    }

                    // A supervisor still at level 0 is raised to level 1, the same value
                    // ProcessActionSupervision sets, so the supervision loop sends a snapshot.
                    if ((State.Roles & Belnolia.Client.ClientRoles.Supervisor) != 0 && State.SupInfoProgressLevel == 0)
                        State.SupInfoProgressLevel = 1;

                    // Teams are rebuilt from the admin agent's team links, each marked active;
                    // links whose Team is null are skipped.
                    State.Teams.Clear();

                    foreach (AgentTeam t in agent.AgentTeams)
                    {
                        if (t.Team != null)
                            State.Teams.Add(new TeamInfo(t.TeamId, true, t.Team.Description));
                    }

                    if (State.AllowTeamSelection)
                    {
                        if (State.PersistTeamSelection)
                        {
                            // The persisted selection is a comma-separated list of team ids stored
                            // under the agent id followed by "PersistedTeams". A missing value or
                            // "*" leaves every team active.
                            string s = m_Dispatcher.GetItemData(DispatcherItemTypes.Persistent, "BelnoliaClientPersistentData", State.AgentID + "PersistedTeams") as string;

                            if (s != null && s != "*")
                            {
                                // Every team is switched off first, then only the listed ids are
                                // switched back on. An id not in State.Teams throws and is
                                // skipped. The result is published through PublishActiveTeams.
                                foreach (TeamInfo ti in State.Teams)
                                    ti.InternalRefresh(false, ti.Description);
                                foreach (string teamId in s.Split(','))
                                {
                                    try
                                    {
                                        TeamInfo ti = State.Teams[teamId];
                                        ti.InternalRefresh(true, ti.Description);
                                    }
                                    catch { }
                                }

                                PublishActiveTeams(State.AgentID, State.Teams);
                            }
                        }

                        // When teams can be selected, the current team state is added inline as a
                        // full byte-streamed AgentTeamsChangedEvent after "event=".
                        SB.Append("event=");
                        new AgentTeamsChangedEvent(State.Teams).ToStringBuilder(HttpSessionEventFormat.FullByteStreamed, SB);
                    }

                    // An existing "@@AgentQueuesInfo" value is passed through
                    // OnDispatcherDataChanged as if it had just changed; nothing happens when the
                    // dispatcher holds none.
                    object qd = m_Dispatcher.GetItemData(DispatcherItemTypes.Agent, State.AgentID, "@@AgentQueuesInfo");

                    if (qd != null)
                        OnDispatcherDataChanged(DispatcherItemTypes.Agent, State.AgentID, "@@AgentQueuesInfo", qd);
                }
                else
                    SB.AppendLine("state=none");
            }
            else
                SB.AppendLine("state=none");

            // Each standard action is written as "code,enabled,active " with active set to -1 when
            // unknown. For example, an enabled action with code 5 and no active value gives
            // "5,1,-1 ". With no state the line is just "actions=".
            SB.Append("actions=");

            if (State != null)
            foreach (KeyValuePair<CommandCodes, ActionInfo> entry in State.StandardActions)
            {
                ActionInfo ai = entry.Value;

                SB.Append((int)entry.Key).Append(',').Append(ai.Enabled ? '1' : '0').Append(',').Append(ai.Active.HasValue ? ai.Active.Value ? "1" : "0" : "-1").Append(' ');
            }

            SB.AppendLine();

            return;
        }
    }
}
