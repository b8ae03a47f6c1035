/*
 * Answers one GetInfo query from a client session with a text body: parameters[0] names an
 * InfoCodes value and the remaining parameters select what the chosen branch reports. Each branch
 * reads from the session's agent state machine, the admin access layer (agents, teams, queues,
 * activities, campaigns), the dispatcher item store or the supervision cache, then writes lines
 * into one shared StringBuilder. In most lines, values that may carry separators go through
 * JScript escape. A branch that has a result sends it with SendText and returns, rejects with 404
 * when a required target cannot be resolved, or breaks to the final Reject(200). Address-book
 * history is kept per agent in a global dispatcher item under the key "<agentId>_ABH", so the
 * load, save and append branches share that value.
 */
using System;
using Microsoft.JScript;
using System.Xml;
using System.Configuration.Install;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using ZalriRex;
using ZalriRex.ApplicationServer;
using ZalriRex.Admin;
using ZalriRex.Data;
using ZalriRex.Dispatcher;

using System.Globalization;
using Belnolia.Client;
using System.Text;
using System.Security.Cryptography;
using System.Linq;
using Belnolia.Applications.AgentExtensions;

namespace Belnolia.Applications
{
	public partial class ClientApp : ClientBaseApplication, IAgentExtensionRegistrar
	{
		/// <summary>
		/// Dispatches on parameters[0] and passes the later parameters to the chosen branch;
		/// commands is used only when forwarding a ContextData request to ProcessActionShowHistory.
		/// </summary>
		private void ProcessActionGetInfo(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
		{
			// Every branch writes into this one builder; 1000 is only an initial capacity.
			StringBuilder stringBuilder = new StringBuilder(1000);
			// Stays null when the session has no "agent" entry or holds another type there; some
			// branches check for null and others read AgentID directly, so those need an
			// identified session.
			AgentStateMachine agentStateMachine = null;
			if (request.Session.ContainsKey("agent"))
			{
                agentStateMachine = (request.Session["agent"] as AgentStateMachine);
			}
			// The info code is mandatory; a missing or empty first parameter is answered with 404
			// before any parsing.
			if (parameters.Length < 1 || string.IsNullOrEmpty(parameters[0]))
			{
				request.Reject(404);
				return;
			}
			// Enum.Parse accepts a member name or a numeric string; any other text throws, and
			// this method does not catch it.
			InfoCodes infoCodes = (InfoCodes)Enum.Parse(typeof(InfoCodes), parameters[0]);
			string storedHistory;
			switch (infoCodes)
			{
				// Teams needs a second parameter; without one the break leads to the final
				// Reject(200).
				case InfoCodes.Teams:
					if (parameters.Length > 1)
					{
						string sessionId = parameters[1];
						AgentStateMachine targetAgent = null;
						// An empty session id or "*" means the caller's own agent, which may
						// itself be null and then gives 404.
						if (string.IsNullOrEmpty(sessionId) || sessionId == "*")
						{
							targetAgent = agentStateMachine;
						}
						else
						{
							// The lock keeps the scan of m_IdentifiedSessions from overlapping
							// with other code that locks the same dictionary.
							lock (m_IdentifiedSessions)
							{
                                // The sessions are keyed by agent id: the one asked for is found by its session id.
                                IHttpSession targetSession = m_IdentifiedSessions.Values.FirstOrDefault(s => s.SessionID == sessionId);
                                // When no session matches, the null-conditional gives null and the
                                // request is answered with 404 below.
                                targetAgent = (targetSession?["agent"] as AgentStateMachine);
							}
						}
						if (targetAgent == null)
						{
							request.Reject(404);
							return;
						}
						foreach (TeamInfo team in targetAgent.Teams)
						{
							// One line per team as id=active:description, for example team T1,
							// active, described "Sales A" gives "T1=1:Sales%20A".
							stringBuilder.AppendFormat("{0}={1}:{2}\n", team.TeamId, team.Active ? 1 : 0, Microsoft.JScript.GlobalObject.escape(team.Description));
						}
						request.Response.SendText(stringBuilder.ToString());
						return;
					}
					break;
				case InfoCodes.AgentsInfo:
				{
					// The target is parameters[1] when present, else the caller's own agent id;
					// with neither, nothing is sent here and the break reaches Reject(200).
					string agentOrTeamId = null;
					bool onlyLoggedIn = true;
					if (parameters.Length > 1)
					{
						agentOrTeamId = parameters[1];
					}
					else if (agentStateMachine != null)
					{
						agentOrTeamId = agentStateMachine.AgentID;
					}
					if (parameters.Length > 2)
					{
						// bool.TryParse sets onlyLoggedIn to false when it fails, so any third
						// parameter that is not "true" or "false" turns the filter off.
						bool.TryParse(parameters[2], out onlyLoggedIn);
					}
					if (agentOrTeamId != null)
					{
						Agent[] agents;
						// An id known as an agent lists that agent's coworkers; any other id is
						// read as a team id.
						if (m_AdminAccess.GetAgent(agentOrTeamId) != null)
						{
							agents = m_AdminAccess.GetCoworkers(agentOrTeamId);
						}
						else
						{
							agents = m_AdminAccess.GetAgentsInTeam(agentOrTeamId);
						}
						for (int i = 0; i < agents.Length; i++)
						{
							// Each agent's supervision record holds real-time fields; with the
							// filter on, an agent is listed only when this record exists and its
							// first field is not "0".
							string[] realTime = m_Dispatcher.GetItemData(DispatcherItemTypes.Supervision, "Agent_" + agents[i].Id, "@@RealTime") as string[];
							if (!onlyLoggedIn || (realTime != null && realTime[0] != "0"))
							{
								// Line layout is id;account;displayText, followed by every
								// real-time field when the record exists, each value escaped.
								stringBuilder.Append(agents[i].Id).Append(";").Append(Microsoft.JScript.GlobalObject.escape(agents[i].Account)).Append(";").Append(Microsoft.JScript.GlobalObject.escape(agents[i].DisplayText));
								if (realTime != null)
								{
									for (int j = 0; j < realTime.Length; j++)
									{
										stringBuilder.Append(";").Append(Microsoft.JScript.GlobalObject.escape(realTime[j]));
									}
								}
								stringBuilder.AppendLine();
							}
						}
						request.Response.SendText(stringBuilder.ToString());
					}
					break;
				}
				case InfoCodes.ContactProperty:
				{
					// The contact id is required; without it the branch ends in Reject(200).
					if (parameters.Length <= 1)
					{
						break;
					}
					string contactId = parameters[1];
					// An empty id or "*" falls back to the agent's active contact; when there is
					// none, the reply is 404.
					if (string.IsNullOrEmpty(contactId) || contactId == "*")
					{
						if (agentStateMachine != null)
						{
							contactId = agentStateMachine.ActiveContactId;
						}
						if (string.IsNullOrEmpty(contactId))
						{
							request.Reject(404);
							return;
						}
					}
					// With a key in parameters[2], only that item is returned, sent as an empty
					// string when the dispatcher holds no value.
					if (parameters.Length > 2)
					{
						object value = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contactId, parameters[2]);
						request.Response.SendText((value ?? "").ToString());
						return;
					}
					// Without a key, every data item of the contact is listed as key=escaped
					// value, and some keys add lookup lines after them.
					IDispatcherData[] contactData = m_Dispatcher.ListItemData(DispatcherItemTypes.Contact, contactId);
					foreach (IDispatcherData dispatcherData in contactData)
					{
						stringBuilder.Append(dispatcherData.Key).Append('=').AppendLine(Microsoft.JScript.GlobalObject.escape(dispatcherData.Value.ToString()));
                        if (dispatcherData.Key == "@@Skills")
                        {
                            // The skills value is split on spaces and every third token, starting
                            // at index 0, is taken as a skill id; for "A b c D e f" the ids A and
                            // D are looked up. Lookup errors are caught so the loop moves on.
                            string[] skills = dispatcherData.Value.ToString().Split(' ');
                            for (int i = 0; i < skills.Length; i += 3)
                                if (!string.IsNullOrEmpty(skills[i]))
                                {
                                    try
                                    {
                                        stringBuilder.Append("$$Skill_").Append(skills[i]).Append('=').AppendLine(Microsoft.JScript.GlobalObject.escape(m_AdminAccess.GetSkill(skills[i]).Description));
                                    }
                                    catch { }
                                }
                        }
                        if (dispatcherData.Key == "@@Language")
                        {
                            // Parsed like the skills list, every third space-separated token from
                            // index 0, and each id is resolved through GetSkill as well.
                            string[] languages = dispatcherData.Value.ToString().Split(' ');
                            for (int i = 0; i < languages.Length; i += 3)
                                if (!string.IsNullOrEmpty(languages[i]))
                                {
                                    try
                                    {
                                        stringBuilder.Append("$$Language_").Append(languages[i]).Append('=').AppendLine(Microsoft.JScript.GlobalObject.escape(m_AdminAccess.GetSkill(languages[i]).Description));
                                    }
                                    catch { }
                                }
                        }
                        // The whole queue value is used as one queue id for the description
                        // lookup; a failed lookup is caught.
                        if (dispatcherData.Key == "@@Queue")
                        {
                            try
                            {
                                stringBuilder.Append("$$Queue_").Append(dispatcherData.Value.ToString()).Append('=').AppendLine(m_AdminAccess.GetQueue(dispatcherData.Value.ToString()).Description);
                            }
                            catch { }
                        }
					}
					request.Response.SendText(stringBuilder.ToString());
					return;
				}
				case InfoCodes.AgentProperty:
				{
					// AgentProperty needs both an agent id and a key; with fewer parameters the
					// break leads to Reject(200).
					if (parameters.Length <= 2)
					{
						break;
					}
					string agentId = parameters[1];
					// An empty id or "*" means the caller's own agent; without one the reply is
					// 404.
					if (string.IsNullOrEmpty(agentId) || agentId == "*")
					{
						if (agentStateMachine != null)
						{
							agentId = agentStateMachine.AgentID;
						}
						if (string.IsNullOrEmpty(agentId))
						{
							request.Reject(404);
							return;
						}
					}
					object value = m_Dispatcher.GetItemData(DispatcherItemTypes.Agent, agentId, parameters[2]);
					// A missing value is sent as an empty body rather than rejected.
					request.Response.SendText((value == null) ? "" : value.ToString());
					return;
				}
				case InfoCodes.Qualifications:
					// An unknown activity still gets a reply, made of a single empty line.
					if (parameters.Length > 1)
					{
						IActivity activity = m_AdminAccess.GetActivity(parameters[1]);
						if (activity != null)
						{
							// Only an active activity with a qualification gets its qualification
							// tree, written by RecurseQualifications before the
							// ActivityQualification line, which then carries activity id, root
							// qualification id and 0.
							if (activity.Qualification != null && activity.Active)
							{
								RecurseQualifications(stringBuilder, activity.Qualification);
                                stringBuilder.Append("ActivityQualification=").Append(activity.Id).Append(';').Append(activity.Qualification.Id).Append(';').Append(0);
							}
							else
							{
                                stringBuilder.Append("ActivityQualification=").Append(activity.Id);
							}
						}
						stringBuilder.AppendLine();
						request.Response.SendText(stringBuilder.ToString());
						return;
					}
					break;
				case InfoCodes.PickupQueues:
				{
					// The agent item in the dispatcher computes the pickup queue list;
					// agentStateMachine is dereferenced without a check, so this needs an
					// identified session.
					IEnumerable<string> queueIds = m_Dispatcher.ExecuteItem(DispatcherItemTypes.Agent, agentStateMachine.AgentID, "@@PickupQueues", (object)null) as IEnumerable<string>;
					if (queueIds != null)
					{
						foreach (string queueId in queueIds)
						{
							Queue queue = m_AdminAccess.GetQueue(queueId);
							// A queue id the admin layer does not know is still listed, with "-"
							// as its description.
							if (queue == null)
							{
								stringBuilder.Append(queueId).Append("=").Append(Microsoft.JScript.GlobalObject.escape("-")).AppendLine();
							}
							else if (queue.PickupAllowed)
							{
								stringBuilder.Append(queueId).Append("=").Append(Microsoft.JScript.GlobalObject.escape(queue.Description)).AppendLine();
							}
						}
					}
					request.Response.SendText(stringBuilder.ToString());
					return;
				}
				case InfoCodes.WaitingContacts:
				{
					// Every parameter after the info code is passed on as a filter; with only the
					// code the array is empty and the copy is skipped.
					string[] filters = new string[parameters.Length - 1];
					if (filters.Length != 0)
					{
						Array.Copy(parameters, 1, filters, 0, filters.Length);
					}
					IEnumerable<string> contactIds = m_Dispatcher.ExecuteItem(DispatcherItemTypes.Agent, agentStateMachine.AgentID, "@@WaitingContacts", (object)filters) as IEnumerable<string>;
					List<string> activityIds = new List<string>();
					List<string> queueIds = new List<string>();
					if (contactIds != null)
					{
						foreach (string contactId in contactIds)
						{
							// The seven values come back in the order of the key array, so indexes
							// 0 to 6 below map to originator, destination, activity, queue, media,
							// UUI and queue insert time.
							object[] contactData = this.m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contactId, new string[]
							{
								"@@Originator",
								"@@Destination",
								"@@ActivityId",
								"@@Queue",
								"@@Media",
								"@@UUI",
								"@@QueueInsertTime"
							});
							// Append returns the same builder, so line and stringBuilder are one
							// object and every append lands in the response. The layout is
							// WaitingContact<id>=originator;destination;activity;queue;media;uui;seconds.
							StringBuilder line = stringBuilder.Append("WaitingContact").Append(contactId).Append("=").Append(Microsoft.JScript.GlobalObject.escape(contactData[0] as string)).Append(";").Append(Microsoft.JScript.GlobalObject.escape(contactData[1] as string)).Append(";").Append(Microsoft.JScript.GlobalObject.escape(contactData[2] as string)).Append(";").Append(Microsoft.JScript.GlobalObject.escape(contactData[3] as string)).Append(";").Append(Microsoft.JScript.GlobalObject.escape(contactData[4].ToString())).Append(";")
								.Append(Microsoft.JScript.GlobalObject.escape((contactData[5] == null) ? string.Empty : contactData[5].ToString())).Append(";");
							// The cast requires a DateTime for the insert time. Waiting time is
							// measured in local time; a contact inserted 12.5 seconds ago gives
							// "12.5", formatted with the invariant culture so the decimal point
							// does not depend on the server locale.
							TimeSpan waiting = DateTime.Now.Subtract((DateTime)contactData[6]);
							double seconds = waiting.TotalSeconds;
							line.Append(seconds.ToString(CultureInfo.InvariantCulture));
							stringBuilder.AppendLine();
							// Activity and queue ids are collected once each, so two contacts in
							// the same queue give one QueueDescription line.
							if (!activityIds.Contains(contactData[2] as string))
							{
								activityIds.Add(contactData[2] as string);
							}
							if (!queueIds.Contains(contactData[3] as string))
							{
								queueIds.Add(contactData[3] as string);
							}
						}
						// The description lines follow all contact lines, one per distinct
						// activity and one per distinct queue.
						foreach (string activityId in activityIds)
						{
							stringBuilder.Append("ActivityDescription").Append(activityId).Append("=").Append(Microsoft.JScript.GlobalObject.escape(this.m_AdminAccess.GetActivity(activityId).Description)).AppendLine();
						}
						foreach (string queueId in queueIds)
						{
							stringBuilder.Append("QueueDescription").Append(queueId).Append("=").Append(Microsoft.JScript.GlobalObject.escape(this.m_AdminAccess.GetQueue(queueId).Description)).AppendLine();
						}
					}
					request.Response.SendText(stringBuilder.ToString());
					return;
				}
				case InfoCodes.Attachments:
					// Attachments takes an activity id, then an optional language ("-" means any)
					// and an optional "1" that requests locations.
					if (parameters.Length > 1)
					{
						bool includeLocation = false;
						string language = null;
						if (parameters.Length > 2)
						{
							language = parameters[2];
							if (language == "-")
							{
								language = null;
							}
						}
						if (parameters.Length > 3)
						{
							includeLocation = parameters[3].Equals("1");
						}
						IActivity activity = m_AdminAccess.GetActivity(parameters[1]);
						if (activity != null)
						{
							Campaign campaign = m_AdminAccess.GetCampaign(activity.CampaignId);
							if (campaign != null)
							{
								Attachment[] attachments = campaign.Attachments.ToArray();
								for (int i = 0; i < attachments.Length; i++)
								{
									Attachment attachment = attachments[i];
									// An attachment is kept when its compatible media bits overlap
									// the activity's media type and it has no language, no
									// language was asked for, or the languages match without
									// regard to case.
									if ((activity.Type & attachment.CompatibleMediasValue) != MediaType.None && (language == null || string.IsNullOrEmpty(attachment.Language) || attachment.Language.Equals(language, StringComparison.OrdinalIgnoreCase)))
									{
										// When locations are requested, attachments whose location
										// is local are skipped and the rest are written as
										// id=description@location.
										if (!includeLocation || !attachment.LocationIsLocal)
										{
											if (includeLocation)
											{
                                                stringBuilder.Append(attachment.Id).Append("=").Append(Microsoft.JScript.GlobalObject.escape(attachment.Description)).Append("@").Append(Microsoft.JScript.GlobalObject.escape(attachment.Location)).AppendLine();
											}
											else
											{
                                                stringBuilder.Append(attachment.Id).Append("=").Append(Microsoft.JScript.GlobalObject.escape(attachment.Description)).AppendLine();
											}
										}
									}
								}
							}
						}
						request.Response.SendText(stringBuilder.ToString());
						return;
					}
					break;
				case InfoCodes.PredefinedTexts:
					// PredefinedTexts takes an activity id, a format flag, a language ("-" means
					// any), a values string and a comment, all but the first optional.
					if (parameters.Length > 1)
					{
						bool mixed = false;
						bool textOnly = true;
						string language = null;
						string values = null;
                        string comment = null;
						if (parameters.Length > 2)
						{
							// A failed parse resets textOnly to true, so "false" selects HTML,
							// "mix" selects both, and any other text selects plain text.
							if (!bool.TryParse(parameters[2], out textOnly))
							{
								textOnly = true;
							}
							if (parameters[2] == "mix")
							{
								mixed = true;
							}
						}
						if (parameters.Length > 3)
						{
							language = parameters[3];
							if (language == "-")
							{
								language = null;
							}
						}
						if (parameters.Length > 4)
						{
							values = parameters[4];
						}
                        if (parameters.Length > 5)
                        {
                            comment = parameters[5];
                        }
						IActivity activity = m_AdminAccess.GetActivity(parameters[1]);
						if (activity != null)
						{
							Campaign campaign = m_AdminAccess.GetCampaign(activity.CampaignId);
							if (campaign != null)
							{
								PredefinedText[] predefinedTexts = campaign.PredefinedTexts.ToArray();
								for (int i = 0; i < predefinedTexts.Length; i++)
								{
									PredefinedText predefinedText = predefinedTexts[i];
									// The same filter as for attachments: the media bits must
									// overlap and the language must be empty, not asked for, or
									// equal without regard to case.
									if ((activity.Type & predefinedText.CompatibleMediasValue) != MediaType.None && (language == null || string.IsNullOrEmpty(predefinedText.Language) || predefinedText.Language.Equals(language, StringComparison.OrdinalIgnoreCase)))
									{
										// The layout is id=description&content, or
										// id=description&text&html in mixed mode, with the
										// placeholders replaced from the values and comment
										// parameters.
										stringBuilder.Append(predefinedText.Id).Append("=").Append(Microsoft.JScript.GlobalObject.escape(predefinedText.Description)).Append("&");
										if (mixed)
										{
											stringBuilder.Append(Microsoft.JScript.GlobalObject.escape(ApplyPlaceHolderReplacements(predefinedText.TextContent, values, comment)));
											stringBuilder.Append("&");
											stringBuilder.Append(Microsoft.JScript.GlobalObject.escape(ApplyPlaceHolderReplacements(predefinedText.HtmlContent, values, comment)));
										}
										else
										{
											if (textOnly)
											{
                                                stringBuilder.Append(Microsoft.JScript.GlobalObject.escape(ApplyPlaceHolderReplacements(predefinedText.TextContent, values, comment)));
											}
											else
											{
                                                stringBuilder.Append(Microsoft.JScript.GlobalObject.escape(ApplyPlaceHolderReplacements(predefinedText.HtmlContent, values, comment)));
											}
										}
										stringBuilder.AppendLine();
									}
								}
							}
						}
						request.Response.SendText(stringBuilder.ToString());
						return;
					}
					break;
				case InfoCodes.SupervisionData:
					// Without a key parameter the branch sends an empty body.
					if (parameters.Length > 1)
					{
						try
						{
							// A campaign id expands to one key per inbound activity, then one per
							// outbound activity; any other text is read as a comma-separated key
							// list.
							Campaign campaign = m_AdminAccess.GetCampaign(parameters[1]);
							string[] keys;
							if (campaign != null)
							{
								InboundActivity[] inboundActivities = campaign.InboundActivities.ToArray();
								OutboundActivity[] outboundActivities = campaign.OutboundActivities.ToArray();
								keys = new string[inboundActivities.Length + outboundActivities.Length];
								int index = 0;
								for (int j = 0; j < inboundActivities.Length; j++)
								{
									keys[index++] = "Inbound_" + inboundActivities[j].Id;
								}
								for (int k = 0; k < outboundActivities.Length; k++)
								{
									keys[index++] = "Outbound_" + outboundActivities[k].Id;
								}
							}
							else
							{
								keys = parameters[1].Split(new char[]
								{
									','
								});
							}
							foreach (string key in keys)
							{
								SupervisionInfo supervisionInfo;
								try
								{
									// The key is written before the lookup, so a key missing from
									// m_SupInfoCache, or one whose lookup fails, still yields a
									// line such as "Inbound_A1=" with no values.
									stringBuilder.Append(key).Append("=");
									if (this.m_SupInfoCache.TryGetValue(key, out supervisionInfo))
									{
										// The data set name comes from parameters[2] and defaults
										// to "@@RealTime"; its values are joined with commas.
										stringBuilder.Append(string.Join(",", supervisionInfo.Data[(parameters.Length > 2) ? parameters[2] : "@@RealTime"]));
									}
								}
								catch
								{
								}
								stringBuilder.AppendLine();
							}
						}
						catch
						{
						}
					}
					request.Response.SendText(stringBuilder.ToString());
					return;
				case InfoCodes.ContextData:
				{
					// The info code is removed and the rest of the parameters are forwarded, so
					// the first context parameter becomes index 0 for ProcessActionShowHistory.
					string[] subParameters = new string[parameters.Length - 1];
					for (int i = 1; i < parameters.Length; i++)
					{
						subParameters[i - 1] = parameters[i];
					}
					ProcessActionShowHistory(request, commands, subParameters);
					return;
				}
				case InfoCodes.AddressBook:
					// AddressBook takes a goal in parameters[1] and an optional contact in
					// parameters[2], where "*" means the agent's active contact.
					if (parameters.Length > 1)
					{
						ContactInfo contactInfo = null;
						if (parameters.Length > 2)
						{
							if ("*".Equals(parameters[2]))
							{
								contactInfo = ((agentStateMachine.ActiveContactId == null) ? null : agentStateMachine.Contacts.Find(agentStateMachine.ActiveContactId));
							}
							else if (agentStateMachine != null)
							{
								contactInfo = agentStateMachine.Contacts.Find(parameters[2]);
							}
						}
						AddressBookGoal addressBookGoal = AddressBookGoal.None;
						// The goal is accepted as an enum name or a number; when both parses fail,
						// it stays at the default that TryParse wrote.
						if (!Enum.TryParse<AddressBookGoal>(parameters[1], out addressBookGoal))
						{
							try
							{
								addressBookGoal = (AddressBookGoal)int.Parse(parameters[1]);
							}
							catch
							{
							}
						}
						string defaultDestination = null;
						List<string> entries = new List<string>();
						int entryIndex = 0;
						bool outbound = false;
						// The Emergency, Repatriation and Callback checks run in that order, and
						// each one that matches clears the goal, so at most one of the three fixed
						// entries is added and later Multimedia tests see no bits.
						if ((addressBookGoal & AddressBookGoal.Emergency) != AddressBookGoal.None)
						{
							outbound = true;
							addressBookGoal = AddressBookGoal.None;
							defaultDestination = contactInfo?.Destination;
							// Entry keys are "ABE" plus an index padded to eight digits, so index
							// 12 gives ABE00000012. Each entry is nine comma-separated fields;
							// activity entries add a tenth.
							if (contactInfo != null)
							entries.Add("ABE" + (entryIndex++).ToString("D8") + "=" + string.Join(",", new string[]
							{
								Microsoft.JScript.GlobalObject.escape(defaultDestination),
								Microsoft.JScript.GlobalObject.escape("Main"),
								string.Empty,
								Microsoft.JScript.GlobalObject.escape("0"),
								Microsoft.JScript.GlobalObject.escape("Activity"),
								"-1",
								Microsoft.JScript.GlobalObject.escape(defaultDestination),
								string.Empty,
								string.Empty
							}));
						}
						if ((addressBookGoal & AddressBookGoal.Repatriation) != AddressBookGoal.None)
						{
							addressBookGoal = AddressBookGoal.None;
							defaultDestination = contactInfo?.Destination;
							if (contactInfo != null)
							entries.Add("ABE" + (entryIndex++).ToString("D8") + "=" + string.Join(",", new string[]
							{
								Microsoft.JScript.GlobalObject.escape(defaultDestination),
								Microsoft.JScript.GlobalObject.escape("Main"),
								string.Empty,
								Microsoft.JScript.GlobalObject.escape("0"),
								Microsoft.JScript.GlobalObject.escape("Activity"),
								"-1",
								Microsoft.JScript.GlobalObject.escape(defaultDestination),
								string.Empty,
								string.Empty
							}));
						}
						// For a callback, the default destination is the contact's destination
						// when its direction is "O", otherwise its origin.
						if ((addressBookGoal & AddressBookGoal.Callback) != AddressBookGoal.None)
						{
							addressBookGoal = AddressBookGoal.None;
							defaultDestination = (contactInfo == null) ? null : ((contactInfo.Direction == "O") ? contactInfo.Destination : contactInfo.Origin);
							if (contactInfo != null)
							entries.Add("ABE" + (entryIndex++).ToString("D8") + "=" + string.Join(",", new string[]
							{
								Microsoft.JScript.GlobalObject.escape(defaultDestination),
								Microsoft.JScript.GlobalObject.escape("Main"),
								string.Empty,
								Microsoft.JScript.GlobalObject.escape("0"),
								Microsoft.JScript.GlobalObject.escape("Activity"),
								"-1",
								Microsoft.JScript.GlobalObject.escape(defaultDestination),
								string.Empty,
								string.Empty
							}));
						}
						bool outboundPreview = false;
						bool outboundPreviewRestrictedToList = true;
						try
						{
							// Entries are requested for the agent, its active teams, and the
							// contact's activity and last qualification; the two out values decide
							// whether coworkers are added and how LimitToList is written.
							IEnumerable<AddressBookEntry> addressBookEntries = this.m_AdminAccess.GetAddressBookEntries(agentStateMachine.AgentID, from t in agentStateMachine.Teams
							where t.Active
							select t.TeamId, (contactInfo == null) ? null : contactInfo.ActivityId, (contactInfo == null) ? null : contactInfo.LastQualification, addressBookGoal, out outboundPreview, out outboundPreviewRestrictedToList);
							if (outbound)
							{
								try
								{
									// In emergency mode the restriction comes from the contact's
									// outbound activity instead; if that lookup or cast fails, the
									// value returned by GetAddressBookEntries is kept.
									outboundPreviewRestrictedToList = !(this.m_AdminAccess.GetActivity(contactInfo.ActivityId) as OutboundActivity).PreviewDestinationRestrictedToList;
								}
								catch
								{
								}
							}
							List<string> listedAgents = new List<string>();
							string[] realTime = null;
							MediaType medias = MediaType.All;
							MediaType defaultMedia = MediaType.Phone;
							MediaType hiddenMedias = MediaType.None;
							if (!outbound)
							{
								int hidden = 0;
								// The hiddenAddressBookMedias setting may be a number or a
								// MediaType name; emergency mode always hides email and chat.
								if (int.TryParse(this.m_ApplicationDefinition.Settings["hiddenAddressBookMedias"], out hidden))
								{
									hiddenMedias = (MediaType)hidden;
								}
								else
								{
									Enum.TryParse<MediaType>(this.m_ApplicationDefinition.Settings["hiddenAddressBookMedias"], out hiddenMedias);
								}
							}
							else
							{
								hiddenMedias = (MediaType.Email | MediaType.Chat);
							}
							// The contact's media letter narrows the offered media: 'M' email, 'C'
							// chat, 'V' phone; any other letter keeps all media with phone as the
							// default.
							if (contactInfo != null)
							{
								char media = contactInfo.Media;
                                if (media == 'M')
								{
									medias = MediaType.Email;
									defaultMedia = ((addressBookGoal & AddressBookGoal.Multimedia) == AddressBookGoal.Multimedia) ? MediaType.Email : MediaType.Phone;
								}
								else if (media == 'C')
								{
									medias = MediaType.Chat;
									defaultMedia = ((addressBookGoal & AddressBookGoal.Multimedia) == AddressBookGoal.Multimedia) ? MediaType.Chat : MediaType.Phone;
								}
								else if (media == 'V')
								{
									medias = MediaType.Phone;
									defaultMedia = MediaType.Phone;
								}
							}
							else
							{
								medias = MediaType.Phone;
								defaultMedia = MediaType.Phone;
							}
							if (addressBookEntries != null)
							{
								foreach (AddressBookEntry entry in addressBookEntries)
								{
									switch (entry.TypeValue)
									{
										case AddressBookEntryType.Phone:
											// A phone-type entry is listed when it has an address
											// for at least one of the offered media.
											if (((medias & MediaType.Phone) != MediaType.None && !string.IsNullOrEmpty(entry.Phone)) || ((medias & MediaType.Email) != MediaType.None && !string.IsNullOrEmpty(entry.Email)) || ((medias & MediaType.Chat) != MediaType.None && !string.IsNullOrEmpty(entry.IMAddress)))
											{
												entries.Add("ABE" + (entryIndex++).ToString("D8") + "=" + string.Join(",", new string[]
												{
													(entry.ShortCode == null) ? string.Empty : Microsoft.JScript.GlobalObject.escape(entry.ShortCode),
													Microsoft.JScript.GlobalObject.escape(entry.Description),
													string.Empty,
													Microsoft.JScript.GlobalObject.escape(entry.Type.ToString()),
													Microsoft.JScript.GlobalObject.escape(entry.Category),
													"-1",
													Microsoft.JScript.GlobalObject.escape(entry.Phone),
													Microsoft.JScript.GlobalObject.escape(entry.Email),
													Microsoft.JScript.GlobalObject.escape(entry.IMAddress)
												}));
											}
											break;
										case AddressBookEntryType.Agent:
											{
												// listedAgents stops an agent from appearing twice
												// across agent, team and coworker entries; only
												// agents whose real-time first field is not "0" are
												// added.
												if (!listedAgents.Contains(entry.Target))
												{
													Agent agent = m_AdminAccess.GetAgent(entry.Target);
													realTime = m_Dispatcher.GetItemData(DispatcherItemTypes.Supervision, "Agent_" + agent.Id, "@@RealTime") as string[];
													if (realTime != null && realTime[0] != "0")
													{
														entries.Add("ABE" + (entryIndex++).ToString("D8") + "=" + string.Join(",", new string[]
														{
															Microsoft.JScript.GlobalObject.escape(agent.Account),
															Microsoft.JScript.GlobalObject.escape(agent.ShortDisplayText),
															Microsoft.JScript.GlobalObject.escape(entry.Target),
															Microsoft.JScript.GlobalObject.escape(entry.Type.ToString()),
															Microsoft.JScript.GlobalObject.escape(entry.TypeValue.ToString()),
															"-1",
															Microsoft.JScript.GlobalObject.escape(agent.Account),
															Microsoft.JScript.GlobalObject.escape(agent.Account),
															Microsoft.JScript.GlobalObject.escape(agent.Account)
														}));
														listedAgents.Add(agent.Id);
													}
												}
												break;
											}
										case AddressBookEntryType.Queue:
											{
												// Queue entries carry the queue state in the sixth
												// field and repeat the short code, or an empty
												// string, in the last three fields.
												Queue queue = this.m_AdminAccess.GetQueue(entry.Target);
												entries.Add("ABE" + (entryIndex++).ToString("D8") + "=" + string.Join(",", new string[]
												{
													(queue.ShortCode == null) ? string.Empty : Microsoft.JScript.GlobalObject.escape(queue.ShortCode),
													Microsoft.JScript.GlobalObject.escape(queue.Description),
													Microsoft.JScript.GlobalObject.escape(entry.Target),
													Microsoft.JScript.GlobalObject.escape(entry.Type.ToString()),
													Microsoft.JScript.GlobalObject.escape(entry.TypeValue.ToString()),
													this.GetQueueState(entry.Target).ToString(),
													(queue.ShortCode == null) ? string.Empty : Microsoft.JScript.GlobalObject.escape(queue.ShortCode),
													(queue.ShortCode == null) ? string.Empty : Microsoft.JScript.GlobalObject.escape(queue.ShortCode),
													(queue.ShortCode == null) ? string.Empty : Microsoft.JScript.GlobalObject.escape(queue.ShortCode)
												}));
												break;
											}
										case AddressBookEntryType.Activity:
											{
												// The dial number is taken from the first numbering
												// plan entry whose id is a prefix of the activity
												// destination; with no match or no destination it
												// stays empty.
												InboundActivity inboundActivity = this.m_AdminAccess.GetActivity(entry.Target) as InboundActivity;
												string number = string.Empty;
												if (!string.IsNullOrEmpty(inboundActivity.Destination))
												{
													NumberingPlanEntry[] numberingPlanEntries = this.m_AdminAccess.NumberingPlanEntries;
													for (int i = 0; i < numberingPlanEntries.Length; i++)
													{
														NumberingPlanEntry numberingPlanEntry = numberingPlanEntries[i];
														if (inboundActivity.Destination.StartsWith(numberingPlanEntry.Id))
														{
															number = numberingPlanEntry.Entry;
															break;
														}
													}
												}
												// closedState is 0 unless the activity rejects or
												// its planning is closed now, and the behaviour is
												// not CreateNewAnyway; then UseFinalQualification
												// gives 1 and any other behaviour gives 2. An entry
												// with Unknown behaviour uses the admin default.
												int closedState = 0;
												AddressBookActivityClosedBehavior closedBehavior = AddressBookActivityClosedBehavior.CreateNewAnyway;
												if (entry.ActivityClosedBehaviorValue == AddressBookActivityClosedBehavior.Unknown)
												{
													closedBehavior = this.m_AdminAccess.AddressBookDefaultActivityClosedBehavior;
												}
												else
												{
													closedBehavior = entry.ActivityClosedBehaviorValue;
												}
												if (closedBehavior != AddressBookActivityClosedBehavior.CreateNewAnyway)
												{
													if (inboundActivity.Reject || this.m_AdminAccess.CheckPlanningClosed(entry.Target, DateTime.Now))
													{
														if (closedBehavior == AddressBookActivityClosedBehavior.UseFinalQualification)
														{
															closedState = 1;
														}
														else
														{
															closedState = 2;
														}
													}
												}
												entries.Add("ABE" + (entryIndex++).ToString("D8") + "=" + string.Join(",", new string[]
												{
													number,
													Microsoft.JScript.GlobalObject.escape(inboundActivity.Description),
													Microsoft.JScript.GlobalObject.escape(entry.Target),
													Microsoft.JScript.GlobalObject.escape(entry.Type.ToString()),
													Microsoft.JScript.GlobalObject.escape(entry.TypeValue.ToString()),
													"-1",
													number,
													number,
													number,
													closedState.ToString()
												}));
												break;
											}
										case AddressBookEntryType.Team:
											{
												// A team entry expands into one line per member
												// whose real-time first field is not "0" and who is
												// not already listed, with that field as the sixth
												// value.
												Agent[] agentsInTeam = this.m_AdminAccess.GetAgentsInTeam(entry.Target);
												for (int i = 0; i < agentsInTeam.Length; i++)
												{
													Agent agent = agentsInTeam[i];
													if (!listedAgents.Contains(agent.Id))
													{
														realTime = this.m_Dispatcher.GetItemData(DispatcherItemTypes.Supervision, "Agent_" + agent.Id, "@@RealTime") as string[];
														if (realTime != null && !(realTime[0] == "0"))
														{
															entries.Add("ABE" + (entryIndex++).ToString("D8") + "=" + string.Join(",", new string[]
															{
																Microsoft.JScript.GlobalObject.escape(agent.Account),
																Microsoft.JScript.GlobalObject.escape(agent.ShortDisplayText),
																Microsoft.JScript.GlobalObject.escape(agent.Id),
																Microsoft.JScript.GlobalObject.escape("1"),
																Microsoft.JScript.GlobalObject.escape(entry.TypeValue.ToString()),
																realTime[0],
																Microsoft.JScript.GlobalObject.escape(agent.Account),
																Microsoft.JScript.GlobalObject.escape(agent.Account),
																Microsoft.JScript.GlobalObject.escape(agent.Account)
															}));
															listedAgents.Add(agent.Id);
														}
													}
												}
												break;
											}
									}
								}
							}
							// When GetAddressBookEntries allows outbound preview, the agent's
							// coworkers are added under the "Coworkers" category with the same
							// filters.
							if (outboundPreview)
							{
								Agent[] coworkers = this.m_AdminAccess.GetCoworkers(agentStateMachine.AgentID);
								for (int i = 0; i < coworkers.Length; i++)
								{
									Agent coworker = coworkers[i];
									if (!listedAgents.Contains(coworker.Id))
									{
										realTime = this.m_Dispatcher.GetItemData(DispatcherItemTypes.Supervision, "Agent_" + coworker.Id, "@@RealTime") as string[];
										if (realTime != null && !(realTime[0] == "0"))
										{
											entries.Add("ABE" + (entryIndex++).ToString("D8") + "=" + string.Join(",", new string[]
											{
												Microsoft.JScript.GlobalObject.escape(coworker.Account),
												Microsoft.JScript.GlobalObject.escape(coworker.ShortDisplayText),
												Microsoft.JScript.GlobalObject.escape(coworker.Id),
												"1",
												Microsoft.JScript.GlobalObject.escape("Coworkers"),
												realTime[0],
												Microsoft.JScript.GlobalObject.escape(coworker.Account),
												Microsoft.JScript.GlobalObject.escape(coworker.Account),
												Microsoft.JScript.GlobalObject.escape(coworker.Account)
											}));
											listedAgents.Add(coworker.Id);
										}
									}
								}
							}
							// The placeholders are used out of order: {0} LimitToList, {4}
							// HiddenMedias, {2} Medias, {3} DefaultMedia, {5} DefaultDestination,
							// {6} ShowHistory, {7} and {8} both set from the email bit, and the
							// entries {1} last. The restriction flag is inverted, so a restricted
							// list writes LimitToList=0.
							stringBuilder.AppendFormat("LimitToList={0}\r\nHiddenMedias={4}\r\nMedias={2}\r\nDefaultMedia={3}\r\nDefaultDestination={5}\r\nShowHistory={6}\r\nShowSpamButton={7}\r\nShowAdvanced={8}\r\n{1}",
								outboundPreviewRestrictedToList ? "0" : "1", string.Join("\r\n", entries), (int)medias, (int)defaultMedia, (int)hiddenMedias, defaultDestination, outbound ? "0" : "1", ((medias & MediaType.Email) != MediaType.None) ? "1" : "0", ((medias & MediaType.Email) != MediaType.None) ? "1" : "0");
						}
						catch
						{
						}
					}
					request.Response.SendText(stringBuilder.ToString());
					return;
				case InfoCodes.LoadABHistory:
					// Reads the agent's history from the global persistent-data item; when none is
					// stored, the reply is Reject(200) with no body.
					storedHistory = (this.m_Dispatcher.GetItemData(DispatcherItemTypes.Global, "BelnoliaClientPersistentData", string.Format("{0}_ABH", agentStateMachine.AgentID)) as string);
					if (storedHistory == null)
					{
						request.Reject(200);
						return;
					}
					request.Response.SendText("History=" + Microsoft.JScript.GlobalObject.escape(storedHistory.ToString()));
					return;
				case InfoCodes.SaveABHistory:
					if (parameters.Length > 1)
					{
						// Entries split on the protocol line separator with empty entries dropped;
						// the oldest are removed until at most m_MaxHistorySize remain, so with a
						// limit of 3, a,b,c,d,e is stored as c,d,e.
						List<string> historyEntries = new List<string>(parameters[1].Split(ProtocolOptions.LineSeparator, StringSplitOptions.RemoveEmptyEntries));
						while (historyEntries.Count > this.m_MaxHistorySize)
						{
							historyEntries.RemoveAt(0);
						}
						// The history is stored as CRLF-joined lines, which is the text the load
						// and append branches read back.
						this.m_Dispatcher.SetItemData(DispatcherItemTypes.Global, "BelnoliaClientPersistentData", string.Format("{0}_ABH", agentStateMachine.AgentID), string.Join("\r\n", historyEntries), true);
						request.Reject(200);
					}
					return;
				case InfoCodes.AppendToABHistory:
					if (parameters.Length > 1)
					{
						List<string> historyEntries = null;
						// The append branch reads the stored value, adds the new entry at the end
						// and trims from the front, so with a limit of 3 and stored a,b,c,
						// appending d stores b,c,d.
						string currentHistory = this.m_Dispatcher.GetItemData(DispatcherItemTypes.Global, "BelnoliaClientPersistentData", string.Format("{0}_ABH", agentStateMachine.AgentID)) as string;
						if (!string.IsNullOrEmpty(currentHistory))
						{
							historyEntries = new List<string>(currentHistory.Split(ProtocolOptions.LineSeparator, StringSplitOptions.RemoveEmptyEntries));
						}
						else
						{
							historyEntries = new List<string>();
						}
						historyEntries.Add(parameters[1]);
						while (historyEntries.Count > this.m_MaxHistorySize)
						{
							historyEntries.RemoveAt(0);
						}
						this.m_Dispatcher.SetItemData(DispatcherItemTypes.Global, "BelnoliaClientPersistentData", string.Format("{0}_ABH", agentStateMachine.AgentID), string.Join("\r\n", historyEntries), true);
						request.Reject(200);
					}
					return;
				case InfoCodes.CallbacksAgenda:
					// CallbacksAgenda takes a target in parameters[1] (contact id, "*", campaign
					// id or activity id), an optional qualification id, and optional XML start and
					// end times.
					if (parameters.Length > 1)
					{
						ContactInfo contactInfo = null;
						OutboundActivity callbackActivity = null;
						IActivity activity = null;
						Planning planning = null;
						Campaign campaign = null;
						DateTime start;
						if (parameters.Length > 3)
						{
							start = XmlConvert.ToDateTime(parameters[3], XmlDateTimeSerializationMode.Unspecified);
						}
						else
						{
							start = DateTime.Now.Date;
						}
						// Without explicit bounds the range starts today at midnight local time
						// and ends seven days later.
						DateTime end = (parameters.Length > 4) ? XmlConvert.ToDateTime(parameters[4], XmlDateTimeSerializationMode.Unspecified) : start.AddDays(7.0);
						if ("*".Equals(parameters[1]))
						{
							contactInfo = ((agentStateMachine.ActiveContactId == null) ? null : agentStateMachine.Contacts.Find(agentStateMachine.ActiveContactId));
						}
						else if (agentStateMachine != null)
						{
							contactInfo = agentStateMachine.Contacts.Find(parameters[1]);
						}
						// A contact gives both its campaign and its activity; otherwise the id is
						// tried as a campaign and then as an activity. Only the contact and
						// activity forms set activity, which the agenda below needs.
						if (contactInfo != null)
						{
							campaign = this.m_AdminAccess.GetCampaign(contactInfo.CampaignId);
							activity = this.m_AdminAccess.GetActivity(contactInfo.ActivityId);
						}
						else
						{
							campaign = this.m_AdminAccess.GetCampaign(parameters[1]);
							if (campaign == null)
							{
								activity = this.m_AdminAccess.GetActivity(parameters[1]);
								if (activity != null)
								{
									campaign = this.m_AdminAccess.GetCampaign(activity.CampaignId);
								}
							}
						}
						// A qualification that names a new outbound activity makes that activity
						// the callback activity; otherwise the activity's best callback activity
						// is used to look for a planning.
						Qualification qualification = (parameters.Length > 2) ? this.m_AdminAccess.GetQualification(parameters[2]) : null;
						if (qualification != null && !string.IsNullOrEmpty(qualification.NewActivity))
						{
							OutboundActivity outboundActivity;
							callbackActivity = (outboundActivity = (this.m_AdminAccess.GetActivity(qualification.NewActivity) as OutboundActivity));
							if (outboundActivity != null)
							{
								// The null check at the top of each pass stops at the first closed
								// action whose planning is found.
								for (int i = 0; i < outboundActivity.ClosedActions.Count; i++)
								{
									if (planning != null)
									{
										break;
									}
									planning = this.m_AdminAccess.GetPlanning(outboundActivity.ClosedActions[i].PlanningId);
								}
							}
						}
						else if (activity != null)
						{
							OutboundActivity outboundActivity = this.m_AdminAccess.GetOutboundActivity(activity.BestCallbackActivity);
							if (outboundActivity != null)
							{
								for (int i = 0; i < outboundActivity.ClosedActions.Count; i++)
								{
									if (planning != null)
									{
										break;
									}
									planning = this.m_AdminAccess.GetPlanning(outboundActivity.ClosedActions[i].PlanningId);
								}
							}
						}
						if (campaign != null && activity != null)
						{
							List<Callback> callbacks = new List<Callback>(20);
							try
							{
								using (SqlConnection sqlConnection = campaign.ConnectionProperties.CreateConnection(null, null))
								{
									sqlConnection.MonitorConnection();
									sqlConnection.Open();
									using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
									{
										// The stored procedure name ends with the activity id;
										// @agent is DBNull when the session has no agent.
										sqlCommand.CommandText = "GetTargetedCallbacksEx" + activity.Id;
										sqlCommand.CommandType = CommandType.StoredProcedure;
										sqlCommand.Parameters.AddWithValue("@start", start);
										sqlCommand.Parameters.AddWithValue("@end", end);
										sqlCommand.Parameters.AddWithValue("@includeAllActivities", true);
										if (agentStateMachine == null)
										{
											sqlCommand.Parameters.AddWithValue("@agent", DBNull.Value);
										}
										else
										{
											sqlCommand.Parameters.AddWithValue("@agent", agentStateMachine.AgentID);
										}
										using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
										{
											int idOrdinal = -1;
											int handlerOrdinal = -1;
											int startOrdinal = -1;
											int endOrdinal = -1;
											while (sqlDataReader.Read())
											{
												// Column ordinals are looked up once, on the first
												// row, and reused for the remaining rows.
												if (idOrdinal == -1)
												{
													idOrdinal = sqlDataReader.GetOrdinal("SDInternal__id__");
													handlerOrdinal = sqlDataReader.GetOrdinal("SDTargetHandler");
													startOrdinal = sqlDataReader.GetOrdinal("SDDialStartDate");
													endOrdinal = sqlDataReader.GetOrdinal("SDDialEndDate");
												}
												callbacks.Add(new Callback(sqlDataReader.GetString(idOrdinal), sqlDataReader.GetString(handlerOrdinal), sqlDataReader.GetDateTime(startOrdinal), sqlDataReader.GetDateTime(endOrdinal)));
											}
										}
									}
								}
							}
							catch (Exception ex)
							{
								// A database failure is only logged; the agenda is still built
								// from the callbacks read before it.
								BaseApplication.Monitoring.Log(ex.ToString());
							}
							Belnolia.Agenda.User callbacksUser = new Belnolia.Agenda.User(string.Empty);
							foreach (Callback callback in callbacks)
							{
								// Every callback becomes one appointment in the user's calendar,
								// and the schedule below is built from that calendar.
								callbacksUser.Calendar.Add(new Belnolia.Agenda.Appointment(callback.MemberId, callback.StartTime, callback.EndTime, null, null, null));
							}
							Belnolia.Agenda.Schedule schedule = new Belnolia.Agenda.Schedule(15, callbacksUser, 0, 0, false);
							// Days run from the start date up to, but not including, the end date,
							// so the default range yields seven days.
							for (DateTime day = start.Date; day < end.Date; day = day.AddDays(1.0))
							{
								DateTime dayStart = day.Add(new TimeSpan(0, 0, 0));
								DateTime dayEnd = day.Add(new TimeSpan(24, 0, 0));
								Belnolia.Agenda.ScheduleItem[] items = schedule[dayStart, dayEnd.AddMilliseconds(1.0)];
								if (items.Length != 0)
								{
									// Each row starts with the day's midnight as milliseconds
									// since the Unix epoch, in UTC: the tick difference divided by
									// 10000; a day one day after the epoch gives 86400000.
									stringBuilder.Append("['").Append((day.ToUniversalTime().Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / 10000L).Append("'");
									for (int j = 0; j < items.Length; j++)
									{
										// A slot is 2 when the planning reports a closure at its
										// start, 1 when open and available, 0 otherwise; contact
										// restrictions can then force 2.
										int state = 0;
										if (planning != null)
										{
											if (string.IsNullOrEmpty(planning.CheckPlanning(items[j].From)))
											{
												state = 0;
											}
											else
											{
												state = 2;
											}
										}
										if (state == 0 && items[j].OccupationLevel == Belnolia.Agenda.ScheduleOccupationLevel.Available)
										{
											state = 1;
										}
										if (contactInfo != null)
										{
											// The restrictions apply only when there is no
											// callback activity or its DialAttemptsRules is 1: a
											// day on or before MinCBDate with no attempts left, or
											// on or before a restricted dial start date.
											if (callbackActivity == null || callbackActivity.DialAttemptsRules == 1)
											{
												if ((contactInfo.MaxAttempts <= 0 && day <= contactInfo.MinCBDate) || (contactInfo.RestrictedDialStartDate.HasValue && day <= contactInfo.RestrictedDialStartDate))
												{
													state = 2;
												}
											}
										}
										// Each slot is written as
										// 'timeName,occupationLevel,state,label', and the row ends
										// with "]" and a newline.
										stringBuilder.Append(",'").Append(items[j].TimeName).Append(',').Append((int)items[j].OccupationLevel).Append(',').Append(state).Append(',').Append(string.IsNullOrEmpty(items[j].Label) ? "" : Microsoft.JScript.GlobalObject.escape(items[j].Label)).Append("'");
									}
									stringBuilder.AppendLine("]");
								}
							}
						}
					}
					request.Response.SendText(stringBuilder.ToString());
					return;
			}
			// Branches that break out of the switch end here with Reject(200).
			request.Reject(200);
		}
	}
}
