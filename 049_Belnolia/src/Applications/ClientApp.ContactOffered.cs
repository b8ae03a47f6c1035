/*
 * Builds the contact-offered notification for an agent from the dispatcher's data about one
 * contact, and lets plugin applications rewrite the contact's popup script. SendContactOffered
 * reads a fixed set of contact fields by position and strips SIP addresses to their user part. It
 * resolves the script and its parameters from the contact, its activity or the manual-calls
 * settings, and expands the `{{...}}` placeholders. It then passes the pair through HandlePopup
 * before expanding the `{#...}` and `{@...}` placeholders. Each changed value is copied into the
 * ContactInfo and, when a session is given, appended to a query-style string raised as a
 * ContactOfferedEvent.
 */
namespace Belnolia.Applications
{
	using System;
	using System.Collections.Generic;
	using System.Configuration.Install;
	using System.Diagnostics;
	using System.Runtime;
	using System.Reflection.Emit;
	using System.Text;
	using System.Xml;

	using GlobalObject = Microsoft.JScript.GlobalObject;

	using ZalriRex.Admin;
	using ZalriRex.ApplicationServer;
	using ZalriRex.ApplicationServer.Configuration;
	using ZalriRex.ApplicationServer.Diagnostics;
	using ZalriRex.Dispatcher;
	using Belnolia.Client;
	
	public partial class ClientApp : Belnolia.Applications.AgentExtensions.IAgentExtensionRegistrar
	{
		void SendContactOffered(AgentStateMachine state, ContactInfo contactInfo, IHttpSession sessionToNotify)
		{
			// The result is read by position, so indexes 0 to 24 below must match the order of
			// ContactDataKeys. When no data comes back, nothing is updated and
			// state.OfferedContact is left as it was.
			object[] contactData = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contactInfo.Id, ContactDataKeys);
			if (contactData != null)
			{
				string from = contactData[0] as string;
				string to = contactData[1] as string;
				string uui = contactData[2] as string;
				string activity = contactData[3] as string;
				string queue = contactData[4] as string;
				string direct = contactData[5] as string;
				string customer = contactData[6] as string;
				string link = contactData[7] as string;
				string listId = contactData[8] as string;
				// A missing or unparsable content type stays 0, which the update further down
				// treats as "no value".
				int contentType = 0;
				if (contactData[9] != null)
					int.TryParse(contactData[9] as string, out contentType);
				string customerDesc = contactData[10] as string;
				string type = contactData[11] as string;
				string redirect = contactData[12] as string;
				string language = contactData[13] as string;
				string handler = contactData[14] as string;

                // Stays null unless the field parses as a boolean, so only an explicit true or
                // false ever reaches the contact.
                bool? attachment = null;
				if (contactData[24] != null)
				{
					bool cs;
					if (bool.TryParse(contactData[24] as string, out cs))
						attachment = cs;
				}
				string scriptParams = contactData[15] as string;
                int timeout = 0;
                // If the field is null or is not a boxed int, the cast throws and timeout stays 0.
                try { timeout = (int)contactData[16]; } catch { }
                string script = contactData[17] as string;
                string rebootId = contactData[18] as string;
                string relatedId = contactData[19] as string;

                // MaxAttempts is the value at index 20 minus the one at index 21: for example 5
                // and 2 leave 3.
                if (contactData[20] != null)
					contactInfo.MaxAttempts = (int)contactData[20];
				if (contactData[21] != null)
					contactInfo.MaxAttempts -= (int)contactData[21];
				if (contactData[22] != null)
					contactInfo.MinCBDate = (DateTime)contactData[22];
				contactInfo.RestrictedDialStartDate = (DateTime?)contactData[23];
				string campaign = string.Empty;
                string context;
				// A non-empty redirect replaces the destination before the SIP stripping below, so
				// it is normalised the same way.
				if (!string.IsNullOrEmpty(redirect))
					to = redirect;

				// A "sip:" address is cut to the text before the first ';' or '@':
				// "sip:1234@host;x" becomes "1234@host;x", then "1234". Other values pass through
				// unchanged.
				if (from == null)
				{
					from = string.Empty;
				}
				else if (from.StartsWith("sip:", StringComparison.OrdinalIgnoreCase))
				{
					from = from.Substring(4);
					int end = from.IndexOfAny(new char[] { ';', '@' });
					if (end >= 0)
					{
						from = from.Substring(0, end);
					}
				}
				if (to == null)
				{
					to = string.Empty;
				}
				else if (to.StartsWith("sip:", StringComparison.OrdinalIgnoreCase))
				{
					to = to.Substring(4);
					int end = to.IndexOfAny(new char[] { ';', '@' });
					if (end >= 0)
					{
						to = to.Substring(0, end);
					}
				}

				// The mode is looked up with the activity id as read, before a null id is turned
				// into an empty string.
				ScreenRecorderMode mode = m_AdminAccess.ScreenRecorderMode(activity);
				IActivity task;
				if (activity == null)
				{
					activity = string.Empty;
					task = null;
				}
				else
				{
					task = m_AdminAccess.GetActivity(activity);
				}
				if (task != null)
				{
					// Script and parameters carried on the contact take precedence; the activity's
					// values only fill in what is empty.
					if (string.IsNullOrEmpty(script))
					{
						script = task.Script;
					}
					if (string.IsNullOrEmpty(scriptParams))
					{
						// With this marker, the parameters are merged into the script instead of
						// being sent separately. ScriptParams is a '|'-separated list. A
						// "preprocessor;value" item becomes that preprocessor's resource with
						// "{13}" replaced by the unescaped value, or with "|{13}" removed when the
						// value is empty. Any other non-empty item is added unescaped. For
						// example, "p1;a%20b|x", where p1's resource is "f({13})", gives "f(a
						// b)|x".
						if (task.PredefinedScript != null && task.PredefinedScript.EditorParams == "ScriptParamsEvalRequired")
						{
							List<string> evalParams = new List<string>();
							if (task.ScriptParams != null)
							{
								foreach (string s in task.ScriptParams.Split(new char[] { '|' }))
								{
									string[] sc = s.Split(new char[] { ';' });
									if (sc.Length == 2)
									{
										Preprocessor pp = m_AdminAccess.GetPreprocessor(sc[0]);
										if (pp != null)
										{
											if (!string.IsNullOrEmpty(sc[1]))
											{
												evalParams.Add(pp.Resource.Replace("{13}", Uri.UnescapeDataString(sc[1])));
											}
											else
											{
												evalParams.Add(pp.Resource.Replace("|{13}", string.Empty));
											}
										}
									}
									else if (!string.IsNullOrEmpty(s))
									{
										evalParams.Add(Uri.UnescapeDataString(s));
									}
								}
							}
							// Cleared so that no separate ScriptParams value is sent. The joined
							// list replaces "{13}" in the script, or "|{13}" is removed when
							// nothing was collected.
							scriptParams = null;
							if (evalParams.Count > 0)
							{
								script = script.Replace("{13}", string.Join("|", evalParams));
							}
							else
							{
								script = script.Replace("|{13}", string.Empty);
							}
						}
						else
						{
							scriptParams = task.ScriptParams;
						}
					}
				}
				else
				{
					// With no activity, the manual-calls script always replaces any script from
					// the contact data. Its parameters follow the same merge rules as the activity
					// branch above.
					script = m_AdminAccess.ManualCallsScript;
					try
					{
						if (string.IsNullOrEmpty(scriptParams))
						{
							Preprocessor preproc = m_AdminAccess.ManualCallsPredefindedScript;
							if (preproc != null && preproc.EditorParams == "ScriptParamsEvalRequired")
							{
								List<string> evalParams = new List<string>();
								if (m_AdminAccess.ManualCallsScriptParams != null)
								{
									foreach (string s in m_AdminAccess.ManualCallsScriptParams.Split(new char[] { '|' }))
									{
										string[] sc = s.Split(new char[] { ';' });
										if (sc.Length == 2)
										{
											Preprocessor pp = m_AdminAccess.GetPreprocessor(sc[0]);
											if (pp != null)
											{
												if (!string.IsNullOrEmpty(sc[1]))
												{
													evalParams.Add(pp.Resource.Replace("{13}", Uri.UnescapeDataString(sc[1])));
												}
												else
												{
													evalParams.Add(pp.Resource.Replace("|{13}", string.Empty));
												}
											}
										}
										else if (!string.IsNullOrEmpty(s))
										{
											evalParams.Add(Uri.UnescapeDataString(s));
										}
									}
								}
								scriptParams = null;
								if (evalParams.Count > 0)
								{
									script = script.Replace("{13}", string.Join("|", evalParams));
								}
								else
								{
									script = script.Replace("|{13}", string.Empty);
								}
							}
							else
							{
								scriptParams = m_AdminAccess.ManualCallsScriptParams;
							}
						}
					}
					catch (Exception e)
					{
						// Failures here are only traced. The script chosen above is kept, and
						// scriptParams keeps whatever value it had reached.
						Trace.WriteLine(e.ToString());
					}
				}
				// Fills the `{{host}}`, `{{authority}}`, `{{path}}` and `{{scheme}}` placeholders
				// from the URI the agent session started on. This runs before HandlePopup, so
				// handlers see the expanded text.
				if (script != null && state.InitialUri != null && script.IndexOf("{{") >= 0)
				{
					script = script.Replace("{{host}}", state.InitialUri.DnsSafeHost)
						.Replace("{{authority}}", state.InitialUri.Authority)
						.Replace("{{path}}", state.InitialUri.AbsolutePath)
						.Replace("{{scheme}}", state.InitialUri.Scheme);
				}

				// May replace both script and scriptParams. The context-data and contact-field
				// placeholders below are expanded on the handler's result.
				HandlePopup(task?.Id, ref script, ref scriptParams);

				if (task != null)
				{
					// Any value under "contextIsCampaign" switches the context to the campaign's
					// description. Without that setting, the activity's description is used.
					context = Settings["contextIsCampaign"] == null ? task.Description : m_AdminAccess.GetCampaign(task.CampaignId).Description;
					campaign = task.CampaignId;
					try
					{
						contactInfo.AllowShowHistory = task.RecordingPlaybackLevel > 0;
						contactInfo.DisableManualQualification = task.DisableManualQualification > 0 || task.Qualification == null;
					}
					catch
					{
					}
					if (script != null)
					{
						// Each `{#name}` is replaced by the URI-escaped text of
						// contextdata/campaigndata/name. The context data is looked up by contact
						// list id when one is set. With a null list id, the customer id is used
						// with the "_" + FieldMeanings.Query key. An empty list id is only logged.
						if (script.IndexOf("{#") >= 0)
						{
							try
							{
								XmlDocument xd = null;
								if (ContextData != null)
								{
									if (listId == null)
									{
										if (!string.IsNullOrEmpty(customer))
										{
											xd = ContextData.GetContextData(m_AdminAccess.GetCampaign(task.CampaignId), "_" + FieldMeanings.Query, customer, 0);
										}
										else
										{
											BaseApplication.Monitoring.Log("ContextData accessor cannot resolve script URL without any ID", MonitoringLevel.Assertion);
										}
									}
									else if (!string.IsNullOrEmpty(listId))
									{
										xd = ContextData.GetContextData(m_AdminAccess.GetCampaign(task.CampaignId), null, listId, 0);
									}
									else
									{
										BaseApplication.Monitoring.Log("ContextData accessor cannot resolve script URL without a valid ID", MonitoringLevel.Assertion);
									}
									if (xd != null)
									{
										if (xd.SelectSingleNode("contextdata/campaigndata") != null)
										{
											StringBuilder ns = new StringBuilder(250);
											int i = 0;
											int ip;
											// Trace for "a{# zip }b": ip=1, "a" is copied, i moves
											// to the '}', the trimmed name "zip" is looked up, and
											// i++ skips the brace. The remaining "b" is appended
											// after the loop.
											while ((ip = script.IndexOf("{#", i)) >= 0)
											{
												ns.Append(script.Substring(i, ip - i));
												i = script.IndexOf('}', ip);
												if (i < 0)
												{
													break;
												}
												string param = script.Substring(ip + 2, i - (ip + 2)).Trim();
												try
												{
													// If the node is missing, InnerText throws, the
													// catch swallows it, and the placeholder is replaced
													// by nothing.
													ns.Append(Uri.EscapeDataString(xd.SelectSingleNode("contextdata/campaigndata/" + param).InnerText));
												}
												catch
												{
												}
												i++;
											}
											ns.Append(script.Substring(i));
											script = ns.ToString();
										}
										else
										{
											BaseApplication.Monitoring.Log("ContextData accessor got invalid data result", MonitoringLevel.Assertion);
										}
									}
								}
								else
								{
									BaseApplication.Monitoring.Log("No ContextData accessor available to resolve script URL", MonitoringLevel.Error);
								}
							}
							catch (Exception e)
							{
								BaseApplication.Monitoring.Log(e);
							}
						}
						// Each `{@name}` is replaced by the URI-escaped value of the contact's
						// dispatcher field named name. A null value makes the escape throw, and
						// that placeholder becomes empty.
						if (script.IndexOf("{@") >= 0)
						{
							try
							{
								StringBuilder ns = new StringBuilder(250);
								int i = 0;
								int ip;
								while ((ip = script.IndexOf("{@", i)) >= 0)
								{
									ns.Append(script.Substring(i, ip - i));
									i = script.IndexOf('}', ip);
									if (i < 0)
									{
										break;
									}
									string param = script.Substring(ip + 2, i - (ip + 2)).Trim();
									try
									{
										ns.Append(Uri.EscapeDataString(m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contactInfo.Id, param)?.ToString()));
									}
									catch
									{
									}
									i++;
								}
								ns.Append(script.Substring(i));
								script = ns.ToString();
							}
							catch (Exception e)
							{
								BaseApplication.Monitoring.Log(e);
							}
						}
					}
				}
				else
				{
					// Without an activity, the context is the caller for direction "O" and the
					// destination otherwise, and manual qualification is turned off.
					context = direct.Equals("O", StringComparison.OrdinalIgnoreCase) ? from : to;
					contactInfo.DisableManualQualification = true;
				}
				Queue queueItem;
				if (queue == null)
				{
					queue = string.Empty;
					queueItem = null;
				}
				else
				{
					queueItem = m_AdminAccess.GetQueue(queue);
				}
				// The queue id is shown by its description when the queue is known. Otherwise the
				// raw id, or an empty string, is kept.
				if (queueItem != null)
				{
					queue = queueItem.Description;
				}
                // Built only when there is a session to notify. It always starts with Id and
                // Media, so it is never empty once created.
                StringBuilder notification = null;
                if (sessionToNotify != null)
                {
                    notification = new StringBuilder();
                    notification.Append("Id=").Append(contactInfo.Id).Append("&Media=").Append(contactInfo.Media);
                }
                // Each field below follows one pattern: a non-null value that differs from the
                // contact's current one is stored and, when notifying, appended as "&Name=value".
                // Values already known to the contact are not re-sent.
                if (contactInfo.CustomerId != customer && customer != null)
				{
					contactInfo.CustomerId = customer;
					if (notification != null)
					{
						notification.Append("&Customer=").Append(GlobalObject.escape(contactInfo.CustomerId));
					}
				}
                if (contactInfo.CustomerDescription != customerDesc && customerDesc != null)
                {
                    contactInfo.CustomerDescription = customerDesc;
                    if (notification != null)
                    {
                        notification.Append("&CustomerDescription=").Append(GlobalObject.escape(contactInfo.CustomerDescription));
                    }
                }
                if (contactInfo.ContactType != type && type != null)
				{
					contactInfo.ContactType = type;
					if (notification != null)
					{
						notification.Append("&ContactType=").Append(contactInfo.ContactType);
					}
				}
				if (contactInfo.Origin != from && from != null)
				{
					contactInfo.Origin = from;
					if (notification != null)
					{
						notification.Append("&From=").Append(GlobalObject.escape(contactInfo.Origin));
					}
				}
				if (contactInfo.Destination != to && to != null)
				{
					contactInfo.Destination = to;
					if (notification != null)
					{
						notification.Append("&To=").Append(GlobalObject.escape(contactInfo.Destination));
					}
				}
				if (contactInfo.UUI != uui && uui != null)
				{
					contactInfo.UUI = uui;
					if (notification != null)
					{
						notification.Append("&UUI=").Append(GlobalObject.escape(contactInfo.UUI));
					}
				}
				if (contactInfo.Language != language && language != null)
				{
					contactInfo.Language = language;
					if (notification != null)
					{
						notification.Append("&Language=").Append(GlobalObject.escape(contactInfo.Language));
					}
				}
				if (contactInfo.Queue != queue && queue != null)
				{
					contactInfo.Queue = queue;
					if (notification != null)
					{
						notification.Append("&Queue=").Append(GlobalObject.escape(contactInfo.Queue));
					}
				}
				if (contactInfo.Direction != direct && direct != null)
				{
					// InitialDirection is set only the first time a direction is assigned, so
					// later changes keep the original.
					if (contactInfo.Direction == null)
					{
						contactInfo.InitialDirection = direct;
					}
					contactInfo.Direction = direct;
					if (notification != null)
					{
						notification.Append("&Direction=").Append(GlobalObject.escape(contactInfo.Direction));
					}
				}
				if (contactInfo.RebootedId != rebootId && rebootId != null)
				{
					contactInfo.RebootedId = rebootId;
					if (notification != null)
					{
						notification.Append("&RebootedId=").Append(GlobalObject.escape(contactInfo.RebootedId));
					}
				}
				if (contactInfo.RelatedId != relatedId && relatedId != null)
				{
					contactInfo.RelatedId = relatedId;
					if (notification != null)
					{
						notification.Append("&RelatedId=").Append(GlobalObject.escape(contactInfo.RelatedId));
					}
				}
				if (contactInfo.Context != context && context != null)
				{
					contactInfo.Context = context;
					if (notification != null)
					{
						notification.Append("&Context=").Append(GlobalObject.escape(contactInfo.Context));
					}
				}
				if (contactInfo.CampaignId != campaign && campaign != null)
				{
					contactInfo.CampaignId = campaign;
					if (notification != null)
					{
						// The campaign and activity ids are sent with ".1" appended, so "C7" is
						// sent as "C7.1".
						notification.Append("&Campaign=").Append(GlobalObject.escape("" + contactInfo.CampaignId + "." + "1"));
					}
				}
				if (contactInfo.ActivityId != activity && activity != null)
				{
					contactInfo.ActivityId = activity;
					if (notification != null)
					{
						notification.Append("&Activity=").Append(GlobalObject.escape("" + contactInfo.ActivityId + "." + "1"));
					}
				}
				if (contactInfo.Script != script && script != null)
				{
					contactInfo.Script = script;
					if (notification != null)
					{
						notification.Append("&Script=").Append(GlobalObject.escape(contactInfo.Script));
					}
				}
				if (contactInfo.ContentLink != link && link != null)
				{
					contactInfo.ContentLink = link;
					if (notification != null)
					{
						notification.Append("&ContentLink=").Append(GlobalObject.escape(contactInfo.ContentLink));
					}
				}
				if (contactInfo.ContentHandler != handler && handler != null)
				{
					contactInfo.ContentHandler = handler;
					if (notification != null)
					{
						notification.Append("&ContentHandler=").Append(GlobalObject.escape(contactInfo.ContentHandler));
					}
				}
				if (attachment.HasValue && contactInfo.AttachmentSupported != attachment)
				{
					contactInfo.AttachmentSupported = attachment;
					if (notification != null)
					{
						notification.Append("&AttachmentSupported=").Append(GlobalObject.escape(contactInfo.AttachmentSupported.Value.ToString()));
					}
				}
				// Unlike the fields above, these two are sent whenever present, not only when they
				// change.
				if (contactInfo.ShowAlertingDialog.HasValue && notification != null)
				{
					notification.Append("&ShowAlertingDialog=").Append(GlobalObject.escape(contactInfo.ShowAlertingDialog.Value.ToString()));
				}
				if (contactInfo.AutoAnswerDelay >= 0 && notification != null)
				{
					notification.Append("&AutoAnswerDelay=").Append(GlobalObject.escape(contactInfo.AutoAnswerDelay.ToString()));
				}
				// Not gated on null. A missing timeout (0) resets a previously set non-zero value,
				// and that reset is notified.
				if (contactInfo.AgentConnectionTimeout != timeout)
				{
					contactInfo.AgentConnectionTimeout = timeout;
					if (notification != null)
					{
						notification.Append("&AgentConnectionTimeout=").Append(GlobalObject.escape(contactInfo.AgentConnectionTimeout.ToString()));
					}
				}
				bool isCRNR = false;
				// Looked up again by the contact's current ActivityId, which may have just been
				// updated above. Without a matching activity, the flag becomes false.
				IActivity act = m_AdminAccess.GetActivity(contactInfo.ActivityId);
				if (act != null)
				{
					isCRNR = act.IsCallbackNumberReadOnly;
				}
				if (contactInfo.IsCallbackNumberReadOnly != isCRNR)
				{
					contactInfo.IsCallbackNumberReadOnly = isCRNR;
					if (notification != null)
					{
						notification.Append("&IsCallbackNumberReadOnly=").Append(GlobalObject.escape(contactInfo.IsCallbackNumberReadOnly.ToString()));
					}
				}
				if (contactInfo.ContactListId != listId && listId != null)
				{
					contactInfo.ContactListId = listId;
					if (notification != null)
					{
						notification.Append("&ContactListId=").Append(GlobalObject.escape(contactInfo.ContactListId));
					}
				}
				// A content type of 0 counts as absent and never overwrites a stored value.
				if (contactInfo.ContentType != contentType && contentType != 0)
				{
					contactInfo.ContentType = contentType;
					if (notification != null)
					{
						notification.Append("&ContentType=").Append(contactInfo.ContentType);
					}
				}
				if (contactInfo.ScriptParams != scriptParams && scriptParams != null)
				{
					contactInfo.ScriptParams = scriptParams;
					if (notification != null)
					{
						notification.Append("&ScriptParams=").Append(GlobalObject.escape(contactInfo.ScriptParams));
					}
				}
				if (contactInfo.ScreenRecorderMode != mode)
				{
					contactInfo.ScreenRecorderMode = mode;
					if (notification != null)
					{
						notification.Append("&ScreenRecorderMode=").Append(((int)contactInfo.ScreenRecorderMode).ToString());
					}
				}
				if (notification != null && notification.Length > 0)
				{
					// Because the builder always holds Id and Media, an event is raised whenever a
					// session was passed, even if no field changed.
					sessionToNotify.AddEvent(new ContactOfferedEvent(notification.ToString()));
				}
				// Set only after the contact has been updated, so the state always refers to the
				// updated ContactInfo.
				state.OfferedContact = contactInfo;
			}
		}

		#region Popup

		/// <summary>
		/// Sorts the popup-capable applications into three tiers: the first with plugin settings
		/// for the activity, the first with settings for its campaign, then all the others in
		/// configuration order. It asks them in that order until one returns true. Handlers may
		/// change script and scriptParams even when they return false, and later handlers see those
		/// changes.
		/// </summary>
		void HandlePopup(string activityId, ref string script, ref string scriptParams)
		{
			List<IPopupHandler> handlers = new List<IPopupHandler>();
			IPopupHandler activityHandler = null;
			IPopupHandler campaignHandler = null;

			// With no matching activity, campaignId stays null for the campaign settings check.
			IActivity task = m_AdminAccess.GetActivity(activityId);
			string campaignId = null;
			if (task != null)
			{
				campaignId = task.CampaignId;
			}

			foreach (HttpApplicationSettings setting in m_DomainSettings.Applications)
			{
				IPopupHandler h = setting.Application as IPopupHandler;
				if (h != null)
				{
					// An application that matches both the activity and the campaign fills both
					// slots. If it declines as the activity handler, it is asked again as the
					// campaign handler. A claimed application is never added to the general list.
					bool store = true;
					if (activityHandler == null
						&& m_AdminAccess.HasActivityPluginSettings(activityId, setting.PluginSettings.PluginId))
					{
						activityHandler = h;
						store = false;
					}
					if (campaignHandler == null
						&& m_AdminAccess.HasCampaignPluginSettings(campaignId, setting.PluginSettings.PluginId))
					{
						campaignHandler = h;
						store = false;
					}
					if (store)
					{
						handlers.Add(h);
					}
				}
			}
			if (activityHandler != null)
			{
				if (activityHandler.HandlePopup(activityId, ref script, ref scriptParams))
				{
					return;
				}
			}
			if (campaignHandler != null)
			{
				if (campaignHandler.HandlePopup(activityId, ref script, ref scriptParams))
				{
					return;
				}
			}
			foreach (IPopupHandler h in handlers)
			{
				if (h.HandlePopup(activityId, ref script, ref scriptParams))
				{
					return;
				}
			}
		}

		#endregion
	}
}
