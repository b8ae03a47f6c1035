/*
 * Identifies which agent session and contact a dispatcher event belongs to, then syncs the
 * dispatcher's stored contact data into the agent-side ContactInfo and reacts to preview events.
 * OnPreview calls IdentifyContactEvent, which uses IdentifyGenericEvent to find the session and
 * agent state and then finds or creates the ContactInfo while holding a lock on that state.
 * OnPreview then calls ReadContactData, which copies item data, builds the script URL and tells
 * the session which fields changed, and finally enables or disables actions and starts an
 * immediate or delayed dial. Two pieces of shared state are guarded by locks:
 * m_IdentifiedSessions, with a lock statement, and each AgentStateMachine, with Monitor.
 * UpdateContactSystemData writes last-handler columns to the campaign's system table once per
 * contact.
 */
using System;
using System.Xml;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Admin;
using ZalriRex.Data;
using ZalriRex.Dispatcher;
using Belnolia.Client;
using ZalriRex.Tools;
using System.Runtime.InteropServices;
using Microsoft.JScript;
using System.Security.Cryptography.X509Certificates;
using System.Security;

namespace Belnolia.Applications
{
	public partial class ClientApp : ClientBaseApplication, AgentExtensions.IAgentExtensionRegistrar
	{
		// store and get item data before and after each script page

		void ReadContactData(AgentStateMachine state, ContactInfo contactInfo, IHttpSession sessionToNotify)
		{
			// The slot indexes used below depend on the order of ContactDataKeys, so reordering
			// that list changes what each variable holds. Slot 17 is not read here. A null result
			// skips the whole update, and no event is sent.
			object[] itemData = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contactInfo.Id, ContactDataKeys);
			if (itemData != null)
			{
				string origin = itemData[0] as string;
				string destination = itemData[1] as string;
				string uui = itemData[2] as string;
				string sActivityId = itemData[3] as string;
				string queue = itemData[4] as string;
				string direction = itemData[5] as string;
				string customerId = itemData[6] as string;
				string contentLink = itemData[7] as string;
				string contactListId = itemData[8] as string;
				// contentType stays 0 when slot 9 is missing or does not parse, and later code
				// treats 0 as "no value", so it never overwrites the contact's content type.
				int contentType = 0;
				if (itemData[9] != null)
					int.TryParse(itemData[9] as string, out contentType);
				string customerDescription = itemData[10] as string;
				string contactType = itemData[11] as string;
				string redirectedDestination = itemData[12] as string;
				string language = itemData[13] as string;
				string contentHandler = itemData[14] as string;
				string rebootedId = itemData[18] as string;
				string relatedId = itemData[19] as string;
				// Stays null unless slot 24 parses as "true" or "false"; null means the contact's
				// AttachmentSupported value is left untouched.
				bool? attachmentSupported = null;
				bool successattachmentSupported;
				if (itemData[24] != null && bool.TryParse(itemData[24] as string, out successattachmentSupported))
				{
					attachmentSupported = successattachmentSupported;
				}

				string script = null;

				string rawScriptParams = itemData[15] as string;
				// The slot is unboxed as int; any other stored type throws, the empty catch
				// swallows it, and the timeout stays 0, which still overwrites the contact value
				// later.
				int agentconnectiontimeout = 0;
				try
				{
					if (itemData[16] != null)
						agentconnectiontimeout = (int)itemData[16];
				}
				catch { }
				IActivity activity = null;
				string campaignId = string.Empty;
				string context;

				// Slot 20 sets the attempt limit and slot 21 is subtracted from it. For example, 5
				// and 2 give 3. If only slot 21 is present, it is subtracted from whatever
				// MaxAttempts already held.
				if (itemData[20] != null)
				{
					contactInfo.MaxAttempts = (int)itemData[20];
				}

				if (itemData[21] != null)
				{
					contactInfo.MaxAttempts -= (int)itemData[21];
				}

				if (itemData[22] != null)
				{
					contactInfo.MinCBDate = (DateTime)itemData[22];
				}
				// Assigned unconditionally, so a missing slot (cast from null to DateTime?) clears
				// any earlier restricted date.
				contactInfo.RestrictedDialStartDate = (DateTime?)itemData[23];

				// A non-empty redirected destination replaces the original before the SIP
				// normalisation below.
				if (!string.IsNullOrEmpty(redirectedDestination))
					destination = redirectedDestination;

				// A null origin becomes empty so it is never null later. A SIP URI keeps only the
				// user part, so "sip:1234@host;user=phone" becomes "1234".
				if (origin == null)
				{
					origin = string.Empty;
				}
				else if (origin.StartsWith("sip:", StringComparison.OrdinalIgnoreCase))
				{
					origin = origin.Substring(4);
					int end = origin.IndexOfAny(new char[] { ';', '@' });
					if (end >= 0)
						origin = origin.Substring(0, end);
				}

				// Same normalisation as origin: "sip:" is stripped, and everything from the first
				// ';' or '@' is cut.
				if (destination == null)
				{
					destination = string.Empty;
				}
				else if (destination.StartsWith("sip:", StringComparison.OrdinalIgnoreCase))
				{
					destination = destination.Substring(4);
					int end = destination.IndexOfAny(new char[] { ';', '@' });
					if (end >= 0)
						destination = destination.Substring(0, end);
				}

				// The recorder mode is read with the raw activity id, before a null id is turned
				// into an empty string.
				ScreenRecorderMode screenRecorderMode = m_AdminAccess.ScreenRecorderMode(sActivityId);

				// A missing activity id becomes empty, and no activity is looked up, so the
				// manual-calls script branch below is taken.
				if (sActivityId == null)
					sActivityId = string.Empty;
				else
					activity = m_AdminAccess.GetActivity(sActivityId);

				if (activity != null)
				{
					script = activity.Script;
					// Activity parameters are used only when the dispatcher supplied none. A
					// predefined script marked "ScriptParamsEvalRequired" has its parameters
					// expanded into the script itself instead of being passed raw.
					if (string.IsNullOrEmpty(rawScriptParams))
					{
						if (activity.PredefinedScript != null && activity.PredefinedScript.EditorParams == "ScriptParamsEvalRequired")
						{
							List<string> eScriptParams = new List<string>();
							// ScriptParams entries are separated by '|'. An entry of the form
							// "preprocessorId;value" becomes that preprocessor's Resource, with
							// "{13}" replaced by the unescaped value, or with "|{13}" removed when
							// the value is empty; entries naming an unknown preprocessor are
							// dropped. Any other non-empty entry is added unescaped, so
							// "p1;a%20b|x" yields the p1 resource with "a b" plus "x".
							if (activity.ScriptParams != null)
								foreach (var s0 in activity.ScriptParams.Split('|'))
								{
									var s = s0.Split(';');
									if (s.Length == 2)
									{
										Preprocessor pre = m_AdminAccess.GetPreprocessor(s[0]);
										if (pre != null)
										{
											if (!string.IsNullOrEmpty(s[1]))
												eScriptParams.Add(pre.Resource.Replace("{13}", Uri.UnescapeDataString(s[1])));
											else
												eScriptParams.Add(pre.Resource.Replace("|{13}", string.Empty));
										}
									}
									else if (!string.IsNullOrEmpty(s0))
									{
										eScriptParams.Add(Uri.UnescapeDataString(s0));
									}
								}

							// Cleared so the expanded values are not also sent as ScriptParams,
							// because the later copy skips null.
							rawScriptParams = null;
							// The expanded entries are joined with '|' into the script's {13}
							// placeholder; with no entries, "|{13}" is removed from the script.
							if (eScriptParams.Count > 0)
								script = script.Replace("{13}", string.Join("|", eScriptParams));
							else
								script = script.Replace("|{13}", string.Empty);
						}
						else
						{
							rawScriptParams = activity.ScriptParams;
						}
					}
				}
				else
				{						
					// Without an activity, the manual-calls script and parameters go through the
					// same expansion. Here any exception is only traced, leaving script as already
					// assigned.
					script = m_AdminAccess.ManualCallsScript;
					try
					{
						if (string.IsNullOrEmpty(rawScriptParams))
						{
							Preprocessor pre = m_AdminAccess.ManualCallsPredefindedScript;
							if (pre != null && pre.EditorParams == "ScriptParamsEvalRequired")
							{
								List<string> eScriptParams = new List<string>();
								if (m_AdminAccess.ManualCallsScriptParams != null)
									foreach (var s0 in m_AdminAccess.ManualCallsScriptParams.Split('|'))
									{
										var s = s0.Split(';');
										if (s.Length == 2)
										{
											Preprocessor p = m_AdminAccess.GetPreprocessor(s[0]);
											if (p != null)
											{
												if (!string.IsNullOrEmpty(s[1]))
													eScriptParams.Add(p.Resource.Replace("{13}", Uri.UnescapeDataString(s[1])));
												else
													eScriptParams.Add(p.Resource.Replace("|{13}", string.Empty));
											}
										}
										else if (!string.IsNullOrEmpty(s0))
										{
											eScriptParams.Add(Uri.UnescapeDataString(s0));
										}
									}

								rawScriptParams = null;
								if (eScriptParams.Count > 0)
									script = script.Replace("{13}", string.Join("|", eScriptParams));
								else
									script = script.Replace("|{13}", string.Empty);
							}
							else
							{
								rawScriptParams = m_AdminAccess.ManualCallsScriptParams;
							}
						}
					}
					catch(Exception e)
					{
						Trace.WriteLine(e.ToString());
					}
				}
				if (script != null && state.InitialUri != null)
				{
					if (script.IndexOf("{{") >= 0)
					{
						script = script
							.Replace("{{host}}", state.InitialUri.DnsSafeHost)
							.Replace("{{authority}}", state.InitialUri.Authority)
							.Replace("{{path}}", state.InitialUri.AbsolutePath)
							.Replace("{{scheme}}", state.InitialUri.Scheme);
					}
				}

				// HandlePopup may rewrite both the script and its parameters by reference. It runs
				// after the {{...}} substitution and before the {#...} and {@...} substitution
				// below.
				HandlePopup(activity == null ? null : activity.Id, ref script, ref rawScriptParams);

				// set context data when relevant
				if (activity != null)
				{
					// Context is the activity description, unless any "contextIsCampaign" setting
					// exists; then it is the campaign description.
					context = (Settings["contextIsCampaign"] == null) ? activity.Description : m_AdminAccess.GetCampaign(activity.CampaignId).Description;
					campaignId = activity.CampaignId;
					try
					{
						// History is allowed when the playback level is above 0. Manual
						// qualification is disabled when its flag is above 0 or the activity has
						// no qualification. Exceptions here leave both values unchanged.
						contactInfo.AllowShowHistory = activity.RecordingPlaybackLevel > 0;
						contactInfo.DisableManualQualification = activity.DisableManualQualification > 0 || (activity.Qualification == null);
					}
					catch { }


					// resolve context data variables in script url
					if (script != null)
					{
						// {#name} tokens are filled from campaign context data returned as XML.
						if (script.IndexOf("{#") >= 0)
						{
							try
							{
								XmlDocument xmlDoc = null;
								if (ContextData != null)
								{
									// A null contactListId means the lookup goes by customer id
									// through the "_" + FieldMeanings.Id field; a non-empty one
									// goes by contact list id; an empty string is only logged.
									if (contactListId == null)
									{
										if (!string.IsNullOrEmpty(customerId))
										{
											xmlDoc = ContextData.GetContextData(
												m_AdminAccess.GetCampaign(activity.CampaignId),
												"_" + FieldMeanings.Id,
												customerId, 0);
										}
										else
										{
											BaseApplication.Monitoring.Log("ContextData accessor cannot resolve script URL without any ID", MonitoringLevel.Warning);
										}
									}
									else if (!string.IsNullOrEmpty(contactListId))
									{
										xmlDoc = ContextData.GetContextData(
											m_AdminAccess.GetCampaign(activity.CampaignId),
											null,
											contactListId, 0);
									}
									else
									{
										BaseApplication.Monitoring.Log("ContextData accessor cannot resolve script URL without a valid ID", MonitoringLevel.Warning);
									}
								}
								else
								{
									BaseApplication.Monitoring.Log("No ContextData accessor available to resolve script URL", MonitoringLevel.Debug);
								}

								if (xmlDoc != null)
								{
									// Substitution happens only when the XML has a
									// contextdata/campaigndata element; otherwise the tokens are
									// left in the script.
									if (xmlDoc.SelectSingleNode("contextdata/campaigndata") != null)
									{
										StringBuilder scriptPattern = new StringBuilder(250);
										int t0 = 0, t1;
										// Each pass copies the text before "{#", finds the closing
										// '}', trims the name and appends the URL-escaped inner
										// text of contextdata/campaigndata/name. A missing node
										// throws inside the inner catch, so the token disappears.
										// t0++ steps past the '}'. For example, "x={# Name }" with
										// Name "J Doe" gives "x=J%20Doe".
										while ((t1 = script.IndexOf("{#", t0)) >= 0)
										{
											scriptPattern.Append(script.Substring(t0, t1 - t0));
											t0 = script.IndexOf('}', t1);
											// With no closing brace the loop stops, and the final
											// Substring(-1) throws into the outer catch, which
											// logs and leaves script unchanged.
											if (t0 < 0)
												break;
											string s = script.Substring(t1 + 2, t0 - (t1 + 2))
												.Trim();

											try
											{
												scriptPattern.Append(Uri.EscapeDataString(xmlDoc.SelectSingleNode("contextdata/campaigndata/" + s).InnerText));
											}
											catch
											{ }
											t0++;
										}
										scriptPattern.Append(script.Substring(t0));
										script = scriptPattern.ToString();
									}
									else
									{
										BaseApplication.Monitoring.Log("ContextData accessor got invalid data result", MonitoringLevel.Warning);
									}
								}
							}
							catch (Exception ex2)
							{
								BaseApplication.Monitoring.Log(ex2);
							}
						}

						// resolve data variables in script url
						if (script.IndexOf("{@") >= 0)
						{
							try
							{
								StringBuilder scriptPattern = new StringBuilder(250);
								int t0 = 0, t1;
								while ((t1 = script.IndexOf("{@", t0)) >= 0)
								{
									scriptPattern.Append(script.Substring(t0, t1 - t0));
									t0 = script.IndexOf('}', t1);
									if (t0 < 0)
										break;
									string s = script.Substring(t1 + 2, t0 - (t1 + 2))
										.Trim();
									try
									{
										// If the value is null or cannot be read or escaped, the
										// exception is swallowed and the token is removed with
										// nothing in its place.
										scriptPattern.Append(Uri.EscapeDataString(m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contactInfo.Id, s)?.ToString()));
									}
									catch
									{ }
									t0++;
								}
								scriptPattern.Append(script.Substring(t0));
								script = scriptPattern.ToString();
							}
							catch (Exception ex3)
							{
								BaseApplication.Monitoring.Log(ex3);
							}
						}
					}
				}
				else
				{
					// Without an activity, context is the origin for direction "O" and the
					// destination otherwise, and manual qualification is always disabled.
					context = direction.Equals("O", StringComparison.OrdinalIgnoreCase) ? origin : destination;
					contactInfo.DisableManualQualification = true;
				}

				// A known queue id is replaced by its description. A missing queue becomes an
				// empty string, while an unknown id is kept as is.
				string sQueueId = queue;
				ZalriRex.Admin.Queue q = null;
				if (sQueueId == null)
				{
					sQueueId = string.Empty;
				}
				else
				{
					q = m_AdminAccess.GetQueue(sQueueId);
				}

				if (q != null)
					sQueueId = q.Description;

				StringBuilder updated = null;
				// The change list is built only when a session is to be notified. It starts with
				// Id and Media, so the event at the end is sent whenever a session is given, even
				// when no field changed.
				if (sessionToNotify != null)
				{
					updated = new StringBuilder();
					updated
						.Append("Id=")
						.Append(contactInfo.Id)
						.Append("&Media=")
						.Append(contactInfo.Media);
				}

                // Each field below is copied only when the new value is non-null and differs, so a
                // missing slot never clears an existing value. Each change is appended as an
                // escaped "&Name=value" pair.
                if (contactInfo.CustomerId != customerId && customerId != null)
                {
                    contactInfo.CustomerId = customerId;
                    if (updated != null)
                        updated.Append("&Customer=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.CustomerId));
                }

				if (contactInfo.CustomerDescription != customerDescription && customerDescription != null)
				{
					contactInfo.CustomerDescription = customerDescription;
					if (updated != null)
						updated.Append("&CustomerDescription=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.CustomerDescription));
				}

                if (contactInfo.ContactType != contactType && contactType != null)
                {
                    contactInfo.ContactType = contactType;
                    if (updated != null)
                        updated.Append("&ContactType=").Append(contactInfo.ContactType);
                }
                
                if (contactInfo.Origin != origin && origin != null)
                {
                    contactInfo.Origin = origin;
                    if (updated != null)
                        updated.Append("&From=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.Origin));
                }

                if (contactInfo.Destination != destination && destination != null)
                {
                    contactInfo.Destination = destination;
                    if (updated != null)
                        updated.Append("&To=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.Destination));
                }

                if (contactInfo.UUI != uui && uui != null)
                {
                    contactInfo.UUI = uui;
                    if (updated != null)
                        updated.Append("&UUI=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.UUI));
                }

                if (contactInfo.Language != language && language != null)
                {
                    contactInfo.Language = language;
                    if (updated != null)
                        updated.Append("&Language=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.Language));
                }

				if (contactInfo.Queue != sQueueId && sQueueId != null)
				{
					contactInfo.Queue = sQueueId;
					if (updated != null)
						updated.Append("&Queue=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.Queue));
				}

				if (contactInfo.Direction != direction && direction != null)
				{
					// InitialDirection is set only the first time a direction arrives, so later
					// direction changes keep the original value.
					if (contactInfo.Direction == null)
					{
						contactInfo.InitialDirection = direction;
					}

					contactInfo.Direction = direction;

					if (updated != null)
						updated.Append("&Direction=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.Direction));
				}

				if (contactInfo.RebootedId != rebootedId && rebootedId != null)
				{
					contactInfo.RebootedId = rebootedId;
					if (updated != null)
						updated.Append("&RebootedId=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.RebootedId));
				}

				if (contactInfo.RelatedId != relatedId && relatedId != null)
				{
					contactInfo.RelatedId = relatedId;
					if (updated != null)
						updated.Append("&RelatedId=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.RelatedId));
				}

				if (contactInfo.Context != context && context != null)
				{
                    contactInfo.Context = context;
                    if (updated != null)
                        updated.Append("&Context=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.Context));
				}

				if (contactInfo.CampaignId != campaignId && campaignId != null)
				{
                    contactInfo.CampaignId = campaignId;
                    if (updated != null)
                        updated.Append("&Campaign=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.CampaignId + ".1"));
                }

				if (contactInfo.ActivityId != sActivityId && sActivityId != null)
				{
                    contactInfo.ActivityId = sActivityId;
                    if (updated != null)
                        updated.Append("&Activity=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.ActivityId + ".1"));
				}

                if (contactInfo.Script != script && script != null)
                {
                    contactInfo.Script = script;
                    if (updated != null)
                        updated.Append("&Script=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.Script));
                }

                if (contactInfo.ContentLink != contentLink && contentLink != null)
                {
                    contactInfo.ContentLink = contentLink;
                    if (updated != null)
                        updated.Append("&ContentLink=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.ContentLink));
                }

                if (contactInfo.ContentHandler != contentHandler && contentHandler != null)
                {
                    contactInfo.ContentHandler = contentHandler;
                    if (updated != null)
                        updated.Append("&ContentHandler=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.ContentHandler));
                }

                if (attachmentSupported != null)
                {
                    if (contactInfo.AttachmentSupported != attachmentSupported)
                    {
                        contactInfo.AttachmentSupported = attachmentSupported;
                        if (updated != null)
                            updated.Append("&AttachmentSupported=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.AttachmentSupported.Value.ToString()));
                    }
                }

                // ShowAlertingDialog and AutoAnswerDelay are sent on every notification when set,
                // not only when they change.
                if (contactInfo.ShowAlertingDialog != null)
                {
                    if (updated != null)
                        updated.Append("&ShowAlertingDialog=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.ShowAlertingDialog.Value.ToString()));
                }

                if (contactInfo.AutoAnswerDelay >= 0)
                {
                    if (updated != null)
                        updated.Append("&AutoAnswerDelay=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.AutoAnswerDelay.ToString()));
                }

				// There is no null check, so a missing slot resets the timeout to 0 and reports
				// that change.
				if (contactInfo.AgentConnectionTimeout != agentconnectiontimeout)
				{
				contactInfo.AgentConnectionTimeout = agentconnectiontimeout;
					if (updated != null)
					updated.Append("&AgentConnectionTimeout=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.AgentConnectionTimeout.ToString()));
				}

                bool toUpdateIsCallbackNumberReadOnly = false;
                // Uses the ActivityId just stored above. An unknown or empty activity resets the
                // read-only flag to false.
                var outbAct = m_AdminAccess.GetActivity(contactInfo.ActivityId);
                if (outbAct != null)
                    toUpdateIsCallbackNumberReadOnly = outbAct.IsCallbackNumberReadOnly;

                if (contactInfo.IsCallbackNumberReadOnly != toUpdateIsCallbackNumberReadOnly)
                {
                    contactInfo.IsCallbackNumberReadOnly = toUpdateIsCallbackNumberReadOnly;
                    if (updated != null)
                        updated.Append("&IsCallbackNumberReadOnly=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.IsCallbackNumberReadOnly.ToString()));
                }

                if (contactInfo.ContactListId != contactListId && contactListId != null)
                {
                    contactInfo.ContactListId = contactListId;
                    if (updated != null)
                        updated.Append("&ContactListId=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.ContactListId));
                }

                // 0 means "not supplied" (see the parse above), so the content type is never reset
                // to 0 here.
                if (contactInfo.ContentType != contentType && contentType != 0)
                {
                    contactInfo.ContentType = contentType;
                    if (updated != null)
                        updated.Append("&ContentType=").Append(contactInfo.ContentType);
                }

                if (contactInfo.ScriptParams != rawScriptParams && rawScriptParams != null)
                {
                    contactInfo.ScriptParams = rawScriptParams;
                    if (updated != null)
                        updated.Append("&ScriptParams=").Append(Microsoft.JScript.GlobalObject.escape(contactInfo.ScriptParams));
                }

				// The recorder mode is sent as its numeric enum value.
				if (contactInfo.ScreenRecorderMode != screenRecorderMode)
				{
					contactInfo.ScreenRecorderMode = screenRecorderMode;

					if (updated != null)
						updated.Append("&ScreenRecorderMode=").Append((int)contactInfo.ScreenRecorderMode);
				}
				if (updated != null && (updated.Length > 0))
				{
					sessionToNotify.AddEvent(new ContactDataEvent(updated.ToString()));
				}
			}
		}

		/// <summary>
		/// Runs at most once per contact that has a contact list id. The SystemDataUpdated flag is
		/// set only after the UPDATE succeeds, so a failure is logged and the next call tries
		/// again.
		/// </summary>
		void UpdateContactSystemData(AgentStateMachine state, ContactInfo contactInfo)
		{
			if (!string.IsNullOrEmpty(contactInfo.ContactListId) && !contactInfo.SystemDataUpdated)
			{
				try
				{
					if ((m_DebugFlags & DebugFlags.SystemDataUpdates) != 0)
						BaseApplication.Monitoring.Log(string.Format("UpdateContactSystemData: Contact={0} Internal={1}", contactInfo.Id, contactInfo.ContactListId));

					Campaign campaign = m_AdminAccess.GetCampaign(contactInfo.CampaignId);

					using (SqlConnection conn = campaign.ConnectionProperties.CreateConnection(null, null))
					{
						conn.MonitorConnection();
						conn.Open();
						using (SqlCommand command = conn.CreateCommand())
						{
							// The table name cannot be a parameter, so it is bracket-quoted with
							// each ']' doubled. State becomes 9 unless it is already 14 or 15, and
							// the last-handler columns record the agent, activity, contact id and
							// local time.
							command.CommandText = string.Format("UPDATE [{0}] SET" +
									" [State]=case when [State]=14 or [State]=15 then [State] else 9 end," +
									" LastHandler=@LastHandler," +
									"LastHandlerActivity=@LastHandlerActivity," +
									"LastContactId=@LastContactId," +
									"LastHandlingTime=@LastHandlingTime" +
									" WHERE Internal__Id__=@Internal__Id__",
								(campaign.SystemTable ?? string.Empty).Replace("]", "]]"));

							command.Parameters.AddWithValue("@LastHandler", state.AgentID);
							command.Parameters.AddWithValue("@LastHandlerActivity", contactInfo.ActivityId);
							command.Parameters.AddWithValue("@LastContactId", contactInfo.Id);
							command.Parameters.AddWithValue("@LastHandlingTime", DateTime.Now);

							command.Parameters.AddWithValue("@Internal__Id__", contactInfo.ContactListId);

							command.ExecuteNonQuery();

							contactInfo.SystemDataUpdated = true;
						}
					}
				}
				catch (Exception ex)
				{
					BaseApplication.Monitoring.Log(ex);
				}
			}
		}

		/// <summary>
		/// The session lookup is done under the dictionary lock, and the agent state is read
		/// afterwards from the session's "agent" entry. Both outputs stay null when the item id is
		/// unknown.
		/// </summary>
		void IdentifyGenericEvent(string itemId, out IHttpSession session, out AgentStateMachine state)
		{
			session = null;
			state = null;
			lock (m_IdentifiedSessions)
			{
				if (!m_IdentifiedSessions.TryGetValue(itemId, out session))
				{
					// nothing to deliver to
					return;
				}
			}
			state = session["agent"] as AgentStateMachine;
		}

		/// <summary>
		/// parameters can take three forms: a string is the contact id; a string[] gives the id and
		/// a party id and needs at least two elements; an object[] gives the id as its first
		/// element. Any other type leaves the id as "".
		/// </summary>
		void IdentifyContactEvent(string itemId, object parameters, char createContactType, out IHttpSession session, out AgentStateMachine state, out ContactInfo contactInfo, out string partyId)
		{
			IdentifyGenericEvent(itemId, out session, out state);
			string s = "";
			partyId = "";

			if (parameters is string)
			{
				s = parameters as string;
			}
			else if (parameters is string[])
			{
				string[] so = parameters as string[];
				s = so[0];
				partyId = so[1];
			}
			else if (parameters is object[])
			{
				s = (parameters as object[])[0] as string;
			}

			contactInfo = null;
			if (state != null && s != null)
			{
				// Waits at most 5000 ms for the agent state lock. On timeout, contactInfo stays
				// null and the caller only gets session and state.
				int failsafeTimeout = 5000;
				if (!Monitor.TryEnter(state, failsafeTimeout))
				{
					Trace.WriteLine("State locking too long, failed", "ContactEvent");
					return;
				}
				try
				{
					for (int i = 0; i < state.Contacts.Count; i++)
					{
						if (state.Contacts[i].Id == s)
						{
							contactInfo = state.Contacts[i];
							break;
						}
					}

					// A createContactType of ' ' means lookup only. Any other character creates a
					// contact of that type, for example 'V' from OnPreview, and adds it to the
					// agent state.
					if (contactInfo == null && createContactType != ' ')
					{
						contactInfo = new ContactInfo(createContactType, s);
						contactInfo.HideNumbers = state.HideNumbers;
						// The recording authorisation may be stored as the enum, an int or an enum
						// name string. Each form is converted to RecordingAuthorizationMode.
						object[] data = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, s, new string[] { "@@RecordingForbidden" });
						if (data[0] != null)
						{
							if (data[0] is RecordingAuthorizationMode)
							 contactInfo.RecordingForbidden = (RecordingAuthorizationMode) data[0];
							else if (data[0] is int)
								contactInfo.RecordingForbidden = (RecordingAuthorizationMode)(int)data[0];
							else if (data[0] is string)
								contactInfo.RecordingForbidden = (RecordingAuthorizationMode)Enum.Parse(typeof(RecordingAuthorizationMode), (string)data[0]);
						}
						state.Contacts.Add(contactInfo);

						// The client state event is queued while the state lock is still held, so
						// it reflects the newly added contact.
						GenerateClientStateEvent(session, state);
					}
				}
				finally
				{
					Monitor.Exit(state);
				}

			}
		}

		/// <summary>
		/// Handles a preview event. It identifies or creates the contact as type 'V' and refreshes
		/// its data, then sets the available actions and either dials at once, schedules an
		/// auto-dial or clears the progress display.
		/// </summary>
		void OnPreview(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
		{
			IHttpSession session;
			AgentStateMachine state;
			ContactInfo contactInfo;
			string nextPhone = null;
			int autoDial = -1;
			bool autoDialExtendable = false;
			string dummyPartyId;
			IdentifyContactEvent(itemId, parameters, 'V', out session, out state, out contactInfo, out dummyPartyId);

			if (session != null && state != null)
			{
				string vm = null;
				string lcr = null;
				if (contactInfo != null)
				{
					ReadContactData(state, contactInfo, session);

					OutboundActivity outboundActivity = m_AdminAccess.GetOutboundActivity(contactInfo.ActivityId);
					if (outboundActivity != null)
					{
						autoDial = outboundActivity.AutoDialDelay;
						autoDialExtendable = outboundActivity.AutoDialDelayExtendable;
					}

					// Only the transition into state 'P' sends a state event and selects a number
					// to dial, so a repeated preview of the same contact does not dial again.
					if (contactInfo.State != 'P')
					{
						contactInfo.State = 'P';
						session.AddEvent(new ContactStateEvent(contactInfo));
						if (state.AutoDialPreview || autoDial >= 0)
						{
							nextPhone = contactInfo.Destination;
						}
					}

					contactInfo.IsPreview = true;
					// A contact without a contact list id is treated as a search-mode preview,
					// which blocks both dialing branches below.
					if (string.IsNullOrEmpty(contactInfo.ContactListId))
						contactInfo.IsSearchMode = true;

					// A rebooted contact pushes its contact list id back to the dispatcher and
					// forces dialing with a delay of 0, even if the contact was already in state
					// 'P'.
					if (!string.IsNullOrEmpty(contactInfo.RebootedId))
					{
						m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, contactInfo.Id, "@@ContactListId", (object)contactInfo.ContactListId);
						nextPhone = contactInfo.Destination;
						autoDial = 0;
					}

					m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, contactInfo.Id, "@@Dequeue", null);
					SetActiveAgentAndCheckQualifActionState(contactInfo.Id, state.AgentID);

					// The voicemail and last-recording values only decide whether the two listen
					// actions below are enabled.
					object[] data2 = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contactInfo.Id, "@@Voicemail", "@@LastRecordingFile");
					vm = data2[0] as string;
					lcr = data2[1] as string;
				}

				// this general case covers both types of contacts, passive and active
				EnableAction(session, CommandCodes.VoiceNewCall, true);
				EnableAction(session, CommandCodes.VoicePersonalCall, false);
                EnableAction(session, CommandCodes.VoiceTrialCall, (contactInfo != null && contactInfo.ContactListId != null));
				EnableActionIfChanged(session, CommandCodes.VoiceRebootCall, false);
				EnableActionIfChanged(session, CommandCodes.VoiceReconnectCall, false);
                EnableAction(session, CommandCodes.VoiceHold, false);
				EnableAction(session, CommandCodes.VoiceRetrieve, false);
				EnableAction(session, CommandCodes.VoiceTransfer, false);
				EnableAction(session, CommandCodes.VoiceConference, false);
				EnableAction(session, CommandCodes.ExternalSpy, false);
				EnableAction(session, CommandCodes.VoiceForward, false);
				EnableAction(session, CommandCodes.VoiceHangup, true);
				EnableAction(session, CommandCodes.VoiceRecord, false, false);
				EnableAction(session, CommandCodes.ForbidRecording, contactInfo != null && RecordingForbiddenAllowed(contactInfo, state), contactInfo != null && contactInfo.RecordingForbidden == RecordingAuthorizationMode.Forbidden);
				EnableAction(session, CommandCodes.SuspendRecording, contactInfo != null && RecordingSuspendedAllowed(contactInfo, state), contactInfo != null && contactInfo.RecordingForbidden == RecordingAuthorizationMode.Suspended);
				EnableAction(session, CommandCodes.VoicemailListen, (!string.IsNullOrEmpty(state.SelectedRecording) || !string.IsNullOrEmpty(vm)));
				EnableAction(session, CommandCodes.LastConversationListen, !string.IsNullOrEmpty(lcr));

				if (contactInfo != null)
				{
					EnableActionIfChanged(session, CommandCodes.ShowHistory, contactInfo.AllowShowHistory.GetValueOrDefault());
					// Qualification is allowed unless the contact is search-mode without a list
					// id, or manual qualification is disabled; a null disable flag counts as
					// enabled.
					EnableActionIfChanged(session, CommandCodes.SetQualification, (!contactInfo.IsSearchMode || (contactInfo.ContactListId != null))
						&& contactInfo.DisableManualQualification.GetValueOrDefault() != true);
				}

				SetAvailableVoice(session, state, false);

				m_Dispatcher.TriggerItem(itemType, itemId, "@@AvailableOutVoice", false.ToString());
				m_Dispatcher.TriggerItem(itemType, itemId, "@@LockId", null);

				// With AutoDialPreview, the call starts at once through the @@DoNewCall trigger on
				// the agent's session item. Otherwise a delay of 0 or more ms schedules it; for
				// example, 15000 ms shows as 15 seconds of progress. A number is needed only for
				// the immediate path.
				if ((!string.IsNullOrEmpty(nextPhone)) && (contactInfo != null)
					&& state.AutoDialPreview && !contactInfo.IsSearchMode)
				{
					EnableActionIfChanged(session, CommandCodes.Extend, false, false);
					session.AddEvent(new AgentProgressEvent(CommandCodes.Extend.ToString(), string.Empty, -1, -1, "sec"));
					contactInfo.ResetProgressStart();
					
					// The @@DoNewCall parameters are the contact id, the number to dial and three
					// null slots.
					m_Dispatcher.TriggerItem(DispatcherItemTypes.Session, state.AgentID, "@@DoNewCall", new[] { contactInfo.Id, nextPhone, null, null, null });
				}
				else if ((autoDial >= 0) && (contactInfo != null) && !contactInfo.IsSearchMode)
				{
					EnableActionIfChanged(session, CommandCodes.Extend, autoDialExtendable, (bool?)null);
					session.AddEvent(new AgentProgressEvent(CommandCodes.Extend.ToString(), "Auto dial", 0, (int)(autoDial / 1000.0), "sec"));
					contactInfo.SetProgressStart("Auto dial", (int)(autoDial / 1000.0), "sec", autoDialExtendable, null);
					DelayedAutoDial(session, contactInfo, nextPhone, autoDial);
				}
				else
				{
					// When no dialing applies, the Extend action is disabled and the progress
					// display is reset.
					EnableActionIfChanged(session, CommandCodes.Extend, false, false);
					session.AddEvent(new AgentProgressEvent(CommandCodes.Extend.ToString(), string.Empty, -1, -1, "sec"));
					if (contactInfo != null)
						contactInfo.ResetProgressStart();
				}
			}
		}
	}
}
