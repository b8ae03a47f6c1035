/*
 * Runs a web chat channel. Browser clients drive chat conversations through HTTP query actions
 * handled by ProcessRequest, other code drives them through the ISimpleChatApi methods, and the
 * call center dispatcher reports queue, distribution, hold, forward and termination events through
 * the trigger handlers. Load registers the agent-side chat extension functions. Start must run
 * before any handler fires, because it creates m_Dispatcher and m_AdminAccess and then registers
 * the triggers. Every dispatcher handler first checks that the contact's @@ControllerId equals
 * PluginSettings.PluginId and that a ChatConversation exists for the id. BeginConversation writes
 * that controller id when it publishes a new contact, so each handler only acts on chats this
 * plugin created.
 */
using ZalriRex;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Applications;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using ZalriRex.Dispatcher;
using Belnolia.Applications;
using Belnolia.Applications.AgentExtensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Belnolia.Api.Models.Chat;
using Belnolia.Api.Channels;

namespace Belnolia.Plugins.WebChat
{


	#region Web application



	public partial class HttpApplication : ZalriRex.ApplicationServer.BaseApplication2<WebChatSettings>, ISimpleChatApi
	{
		#region Fields
		/// <summary>
		/// Set in Start from Domain["AdminAccess"], or looked up again on demand in ProcessRequest
		/// while still null. Prompt texts, activities, agents, queues and opening-hours planning
		/// are all read through it.
		/// </summary>
		private AdminAccess m_AdminAccess;
		/// <summary>
		/// Splits a raw query string into its key/value pairs. ProcessRequest uses it together with
		/// ValueSeparator.
		/// </summary>
		private static char[] QuerySeparator = new char[] { '&' };
		/// <summary>
		/// Splits one pair on its first '=' only, because ProcessRequest passes a count of 2.
		/// </summary>
		private static char[] ValueSeparator = new char[] { '=' };
		/// <summary>
		/// Created in Start for contact and agent items. Every trigger handler and the conversation
		/// methods assume it is already set.
		/// </summary>
		private DispatcherClient m_Dispatcher;
		/// <summary>
		/// Created on the first static-file request from the settings current at that moment.
		/// PluginSettingsChanged only logs, so a later change of StaticFilesPath does not rebuild
		/// it.
		/// </summary>
		private StaticFilesProcessor m_StaticFilesProcessor;
		#endregion

		#region Dispatcher event handlers
		private void OnEnqueued(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
		{
            try
            {
				// Only contacts whose controller id is this plugin's id are handled. Contacts
				// owned by other channel plugins pass through untouched.
				if (m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, itemId, "@@ControllerId") as string == PluginSettings.PluginId)
				{
					if (ChatConversation.GetConversation(this, itemId) != null)
					{
						object[] args = m_Dispatcher.GetItemData(itemType, itemId, new string[] { "@@Queue", "@@Position", "@@EstimatedWait", "@@SecurePosition", "@@SecureEstimatedWait", "@@ForwardingAgent" });
						int[] ints = new int[args.Length];

						// Parses the values by position. For example, "@@Position" = "3" gives
						// ints[1] = 3, and a null or non-string value leaves 0, because TryParse
						// writes 0 on failure.
						for (int i = 0; i < args.Length; i++)
						{
							int.TryParse(args[i] as string, out ints[i]);
						}
						Enqueue enqueue = new Enqueue
						{
							ContactId = itemId,
							QueueId = args[0] as string,
							QueuePosition = ints[1],
							EstimatedWaiting = ints[2]
						};
						m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, itemId, "@@StatEvent", enqueue);

						// Index 5 is @@ForwardingAgent, matching its place in the key array above.
						string agentId = args[5] as string;

						if (!string.IsNullOrEmpty(agentId))
						{
							m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agentId, "@@ChatDisconnected", itemId);
						}

					}
				}
			}
            catch
            {
            }
		}

		private void OnDequeued(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
		{
            try
            {
				if (m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, itemId, "@@ControllerId") as string == PluginSettings.PluginId)
				{
					if (ChatConversation.GetConversation(this, itemId) != null)
					{
						object[] args = m_Dispatcher.GetItemData(itemType, itemId, new string[] { "@@Queue", "@@Position", "@@EstimatedWait", "@@SecurePosition", "@@SecureEstimatedWait" });
						int[] ints = new int[args.Length];

						for (int i = 0; i < args.Length; i++)
						{
							int.TryParse(args[i] as string, out ints[i]);
						}
						Dequeue dequeue = new Dequeue
						{
							ContactId = itemId,
							QueueId = args[0] as string,
							QueuePosition = ints[1],
							EstimatedWaiting = ints[2],
							BroadcastedQueuePosition = ints[3],
							BroadcastedEstimatedWaiting = ints[4]
						};
						m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, itemId, "@@StatEvent", dequeue);
					}
				}
			}
			catch
			{
			}
		}

		private void OnDistributionFound(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
		{
            try
            {
				if (m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, itemId, "@@ControllerId") as string == PluginSettings.PluginId)
				{
					ChatConversation conv = ChatConversation.GetConversation(this, itemId);
					if (conv != null)
					{
						if (conv.Members.Count > 0)
						{
							// The link is routed back to ProcessRequest as action=join. For
							// example, Id "webchat", conversation "c1", agent "a7" and AgentFile
							// "agent.html" give
							// "/webchat/?conversationid=c1&agent=a7&page=agent.html&action=join".
							m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, itemId, "@@ContentLink", "/" + PluginSettings.Id + "/" + "?conversationid" + "=" + conv.ConversationId + "&agent=" + (parameters as string) + "&" + "page" + "=" + PluginSettings.AgentFile + "&" + "action" + "=" + "join");
							m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, itemId, "@@AttachmentSupported", "false");
							// The content handler is published as JSON only when the conversation
							// metadata carries one. Otherwise the key is not written.
							if (conv.metadata?.contentHandler != null)
								m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, itemId, "@@ContentHandler", JsonConvert.SerializeObject(conv.metadata.contentHandler));
							m_Dispatcher.SetAgentAvailable(parameters as string, new AgentMediaAvailability(MediaType.Chat, false, true, 1));
							m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, parameters as string, "@@ChatConnected", itemId);
						}
						else
						{
							// An empty conversation means the customer left while waiting. The
							// contact is dequeued first, then its dispatcher item is removed, and
							// the conversation is disposed last.
							m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, itemId, "@@Dequeue", null);
							m_Dispatcher.RemoveItem(DispatcherItemTypes.Contact, conv.ConversationId);
							conv.Dispose();
						}
					}
				}
            }
            catch
            {
            }
		}

		private void OnHangup(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
		{
            try
            {
				// On a contact item, parameters carries the agent id. On an agent item, it carries
				// the contact id. The next line mirrors this choice.
				string contactId = (itemType == DispatcherItemTypes.Contact) ? itemId : (parameters as string);
				string agentId = (itemType == DispatcherItemTypes.Contact) ? (parameters as string) : itemId;
				if (m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contactId, "@@ControllerId") as string == PluginSettings.PluginId)
				{
					ChatConversation conv = ChatConversation.GetConversation(this, contactId);
					if (conv != null)
					{
						// Collects the names of the members without an agent id, which fill {1} in
						// the prompt. For example, customers "Ann" and "Bob" give "Ann, Bob".
						StringBuilder sb = new StringBuilder();

						foreach (ChatConversation.ConversationMemberInfo info in conv.Members)
						{
							if (string.IsNullOrEmpty(info.AgentId))
							{
								if (sb.Length > 0) sb.Append(", ");
								sb.Append(info.DisplayName);
							}
						}
						// The bye prompt is said only when the activity defines one. The leave
						// prompt further down is fetched in every case.
						if (!string.IsNullOrEmpty(conv.Activity.ByePrompt))
						{
							string s = m_AdminAccess.GetPromptText(conv.Activity.ByePrompt, MediaType.Chat, null);
							foreach (ChatConversation.ConversationMemberInfo info in conv.Members)
							{
								if (info.AgentId == agentId)
								{
									// {0} is the agent's own display name and {1} the customer
									// list. Server-side Say calls in this class pass -1 as the
									// transmit id, while the HTTP say action passes the client's
									// id.
									conv.Say(info, -1, string.Format(s, info.DisplayName, sb.ToString()));
									break;
								}
							}
						}
						m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, agentId, "@@ChatDisconnected", contactId);

						ContactDisconnected disconnected = new ContactDisconnected
						{
							ContactId = contactId,
							DisconnectParty = DisconnectParty.ControlingParty,
							MappedReason = MappedReason.DisconnectNormal
						};
						m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, contactId, "@@StatEvent", disconnected);
						string s2 = m_AdminAccess.GetPromptText(conv.Activity.LeavePrompt, MediaType.Chat, null);
						foreach (ChatConversation.ConversationMemberInfo info in conv.Members)
						{
							if (info.AgentId == agentId)
							{
								// Only the first member matching agentId is removed, with the
								// leave prompt formatted with that member's name and an empty {1}.
								conv.RemoveMember(info, string.Format(s2, info.DisplayName, ""));
								break;
							}
						}
					}
				}
            }
            catch
            {
            }
		}

		private void OnHold(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
		{
            try
            {
				string contactId = (itemType == DispatcherItemTypes.Contact) ? itemId : (parameters as string);
				string agentId = (itemType == DispatcherItemTypes.Contact) ? (parameters as string) : itemId;
				if (m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contactId, "@@ControllerId") as string == PluginSettings.PluginId)
				{
					ChatConversation conv = ChatConversation.GetConversation(this, contactId);
					if (conv != null)
					{
						StringBuilder sb = new StringBuilder();

						foreach (ChatConversation.ConversationMemberInfo info in conv.Members)
						{
							if (string.IsNullOrEmpty(info.AgentId))
							{
								if (sb.Length > 0) sb.Append(", ");
								sb.Append(info.DisplayName);
							}
						}

						foreach (ChatConversation.ConversationMemberInfo info in conv.Members)
						{
							if (info.AgentId == agentId)
							{
								string s = m_AdminAccess.GetPromptText(conv.Activity.HoldPrompt, MediaType.Chat, null);
								conv.Say(info, -1, string.Format(s, info.DisplayName, sb.ToString()));
								// The Hold event comes after the prompt, so clients see the text
								// before the state change.
								conv.NotifyEvent(info, -1, ChatEventType.Hold);

								break;
							}
						}
					}
				}
			}
            catch
            {
            }
		}

		private void OnRetrieve(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
		{
            try
            {
				string contactId = (itemType == DispatcherItemTypes.Contact) ? itemId : (parameters as string);
				string agentId = (itemType == DispatcherItemTypes.Contact) ? (parameters as string) : itemId;
				if (m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contactId, "@@ControllerId") as string == PluginSettings.PluginId)
				{
					ChatConversation conv = ChatConversation.GetConversation(this, contactId);
					if (conv != null)
					{
						StringBuilder sb = new StringBuilder();

						foreach (ChatConversation.ConversationMemberInfo info in conv.Members)
						{
							if (string.IsNullOrEmpty(info.AgentId))
							{
								if (sb.Length > 0) sb.Append(", ");
								sb.Append(info.DisplayName);
							}
						}

						foreach (ChatConversation.ConversationMemberInfo info in conv.Members)
						{
							if (info.AgentId == agentId)
							{
								string s = m_AdminAccess.GetPromptText(conv.Activity.RetrievePrompt, MediaType.Chat, null);
								conv.Say(info, -1, string.Format(s, info.DisplayName, sb.ToString()));
								conv.NotifyEvent(info, -1, ChatEventType.Retrieve);

								break;
							}
						}
					}
				}
			}
            catch
            {
            }
		}

		private void OnForward(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
		{
            try
            {
				// Accepts either a string array or a single string. The array form is expected to
				// carry the contact or agent id in slot 0 and the destination in slot 1.
				string[] args = (parameters is string[]) ? parameters as string[] : new string[] { parameters as string };
				string contactId = (itemType == DispatcherItemTypes.Contact) ? itemId : (args[0] as string);
				string agentId = (itemType == DispatcherItemTypes.Contact) ? (args[0] as string) : itemId;
				if (m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contactId, "@@ControllerId") as string == PluginSettings.PluginId)
				{
					ChatConversation conv = ChatConversation.GetConversation(this, contactId);
					if (conv != null)
					{
						string dest = null;

						// Resolves the destination in this order: agent id, agent account, queue
						// short code, queue id. The first match wins, and an agent destination
						// also yields an id that is stored in @@Queue.
						Agent agent = m_AdminAccess.GetAgent(args[1]);

						if (agent != null)
						{
							dest = agent.Id;
						}

						else
						{
							agent = m_AdminAccess.GetAgentByAccount(args[1]);

							if (agent != null)
							{
								dest = agent.Id;
							}

							else
							{
								Queue queue = m_AdminAccess.GetQueueByShortCode(args[1]);

								if (queue != null)
								{
									dest = queue.Id;
								}

								else
								{
									queue = m_AdminAccess.GetQueue(args[1]);

									if (queue != null)
										dest = queue.Id;
								}
							}
						}

						// When no destination matches, the agent is warned and the conversation is
						// left exactly as it was.
						if (string.IsNullOrEmpty(dest))
						{
							m_Dispatcher.SetAgentWarning(agentId, "Invalid destination");
							return;
						}

						// Both values are written before @@Enqueue is triggered, so the enqueue
						// processing and OnEnqueued can already see the new queue and the
						// forwarding agent.
						m_Dispatcher.SetItemData(DispatcherItemTypes.Contact,
							contactId,
							new string[] { "@@Queue", "@@ForwardingAgent" },
							new object[] { dest, agentId });
						m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, contactId, "@@Enqueue", agentId);

						foreach (ChatConversation.ConversationMemberInfo info in conv.Members)
						{
							if (info.AgentId == agentId)
							{
								string s = m_AdminAccess.GetPromptText(conv.Activity.ForwardPrompt, MediaType.Chat, null);
								conv.RemoveMember(info, string.Format(s, info.DisplayName, ""));
								break;
							}
						}
					}
				}
            }
            catch
            {
            }
		}

		private void OnContactInitiated(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
		{
            try
            {
				// For agent items, parameters is expected to be an object array whose first
				// element is the contact id.
				string contactId = (itemType == DispatcherItemTypes.Contact) ? itemId : ((parameters as object[])[0] as string);
				string agentId = (itemType == DispatcherItemTypes.Contact) ? (parameters as string) : itemId;
				if (m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contactId, "@@ControllerId") as string == PluginSettings.PluginId)
				{
					if (ChatConversation.GetConversation(this, contactId) != null)
					{
						// The dequeue is triggered before the stat event is built, so the contact
						// leaves the queue as soon as an agent takes it.
						m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, contactId, "@@Dequeue", null);
						object[] args = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact,
							contactId,
							new string[] { "@@Queue", "@@Position", "@@EstimatedWait", "@@SecurePosition", "@@SecureEstimatedWait", "@@Team" });
						int[] ints = new int[args.Length];

						for (int i = 0; i < args.Length; i++)
						{
							int.TryParse(args[i] as string, out ints[i]);
						}
						AgentProcessing proc = new AgentProcessing
						{
							ContactId = contactId,
							AgentId = agentId,
							TeamId = args[5] as string
						};
						m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, contactId, "@@StatEvent", proc);
					}
				}
			}
            catch
            {
            }
		}

		private void OnContactTerminated(DispatcherItemTypes itemType, string itemId, string triggerId, object parameters)
		{
            try
            {
				// Parameters may be a plain string or an object array whose first element holds
				// the id. Both forms are accepted for either item type.
				string contactId, agentId;
				if (itemType == DispatcherItemTypes.Contact)
				{
					contactId = itemId;
					agentId = parameters as string;
					if (agentId == null)
					{
						object[] os = parameters as object[];
						if (os != null && os.Length > 0)
						{
							agentId = os[0] as string;
						}
					}
				}
				else
				{
					contactId = parameters as string;
					if (contactId == null)
					{
						object[] os = parameters as object[];
						if (os != null && os.Length > 0)
						{
							contactId = os[0] as string;
						}
					}
					agentId = itemId;
				}


				if (m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contactId, "@@ControllerId") as string == PluginSettings.PluginId)
				{
					ChatConversation conv = ChatConversation.GetConversation(this, contactId);
					if (conv != null)
					{
						// allowed becomes true only when some member's agent id equals agentId,
						// compared case-insensitively. A termination from a non-member agent
						// therefore does nothing.
						bool allowed = false;
						StringBuilder sb = new StringBuilder();
						foreach (ChatConversation.ConversationMemberInfo info in conv.Members)
						{
							if (string.IsNullOrEmpty(info.AgentId))
							{
								if (sb.Length > 0) sb.Append(", ");
								sb.Append(info.DisplayName);
							}
							else if (info.AgentId.Equals(agentId, StringComparison.OrdinalIgnoreCase))
							{
								allowed = true;
							}
						}
						if (allowed)
						{
							if (!string.IsNullOrEmpty(conv.Activity.ByePrompt))
							{
								string s = m_AdminAccess.GetPromptText(conv.Activity.ByePrompt, MediaType.Chat, null);
								foreach (ChatConversation.ConversationMemberInfo info in conv.Members)
								{
									// The bye prompt is said by the first member that has an agent
									// id, in member order. That member is not necessarily the
									// terminating agent.
									if (!string.IsNullOrEmpty(info.AgentId))
									{
										conv.Say(info, -1, string.Format(s, info.DisplayName, sb.ToString()));
										break;
									}
								}
							}
							string s2 = m_AdminAccess.GetPromptText(conv.Activity.LeavePrompt, MediaType.Chat, null);
							foreach (ChatConversation.ConversationMemberInfo info in conv.Members)
							{
								// Removes only the first member whose AgentId is not null, then
								// stops.
								if (info.AgentId != null)
								{
									conv.RemoveMember(info, string.Format(s2, info.DisplayName, ""));
									break;
								}

							}

							// The dispatcher item is removed before Dispose, while ConversationId
							// is still read from a live conversation.
							m_Dispatcher.RemoveItem(DispatcherItemTypes.Contact, conv.ConversationId);
							conv.Dispose();
						}
					}
				}
			}
            catch
            {
            }
		}

		#endregion

		#region ISimpleChatApi implementation
		/// <summary>
		/// Static HttpClient that we need to notify that an event has occurred in a conversation
		/// </summary>
		public static HttpClient HttpClient { get; private set; }

		/// <summary>
		/// Checks if the conversation is still active or not
		/// </summary>
		/// <param name="conversationId"></param>
		/// <returns></returns>
		public bool IsConversationActive(string conversationId)
		{
			// Returns false when the conversation is unknown, has no members, or has no agent
			// member and is not waiting. For example, a customer alone in the queue counts as
			// active, but a customer alone after every agent left and outside the queue does not.
			var conv = ChatConversation.GetConversation(this, conversationId);

			if (conv == null)
				return false;

			// if there are no members,
			// consider conversation to be inactive
			if (conv.Members.Count == 0)
				return false;

			// check if we have at least one agent online
			bool hasAgent = false;

			// The member list is enumerated while holding a lock on the conversation object.
			lock (conv)
			{
				foreach (ChatConversation.ConversationMemberInfo client in conv.Members)
				{
					if (!string.IsNullOrEmpty(client.AgentId))
					{
						hasAgent = true;
						break;
					}
				}
			}

			// no agent and not waiting
			// consider conversation to be inactive
			if (!hasAgent && !conv.IsWaiting)
				return false;

			// otherwise, conversation is active
			return true;
		}

		/// <summary>
		/// Send the simple message to the user
		/// </summary>
		/// <param name="conversationId"></param>
		/// <param name="MemberId"></param>
		/// <param name="content"></param>
		/// <returns></returns>
		public bool SayInConversation(string conversationId, string MemberId, string content)
		{
			// Speaks as the member whose id is MemberId. It returns false when the conversation or
			// the member is unknown, and true once Say is called.
			var conv = ChatConversation.GetConversation(this, conversationId);

			if (conv == null)
				return false;

			var member = conv.GetMember(MemberId);

			if (member == null)
				return false;

			conv.Say(member, -1, content);

			return true;
		}

		/// <summary>
		/// Disconnect the user from conversation
		/// </summary>
		/// <param name="conversationId"></param>
		/// <param name="MemberId"></param>
		/// <returns></returns>
		public bool LeaveConversation(string conversationId, string MemberId)
		{
			// Removes the member without a leave prompt and tells every remaining agent
			// @@ChatDisconnected. Unlike WebMemberDisconnected, this path sends no @@Dequeue and
			// no ContactDisconnected stat event.
			var conv = ChatConversation.GetConversation(this, conversationId);

			if (conv == null)
				return false;

			var member = conv.GetMember(MemberId);

			if (member == null)
				return false;

			conv.RemoveMember(member);

			foreach (ChatConversation.ConversationMemberInfo info in conv.Members)
			{
				if (info.AgentId != null)
				{
					m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, info.AgentId, "@@ChatDisconnected", conv.ConversationId);
				}
			}
			return true;
		}

		/// <summary>
		/// Create a conversation
		/// </summary>
		/// <param name="memberId"></param>
		/// <param name="displayName"></param>
		/// <param name="eventHandler"></param>
		/// <param name="smsMode"></param>
		/// <returns></returns>
		public string BeginConversation(string memberId,
									    string displayName,
									    ChatEventHandler eventHandler,
									    bool smsMode)
		{
			// Delegates to the overload that takes a ChatConversation, passing null so no history
			// is copied.
			return BeginConversation(memberId, displayName, eventHandler, smsMode, (ChatConversation)null);
		}

		/// <summary>
		/// Create a conversation with initial history
		/// </summary>
		/// <param name="memberId"></param>
		/// <param name="displayName"></param>
		/// <param name="eventHandler"></param>
		/// <param name="smsMode"></param>
		/// <param name="initialHistorySourceId"></param>
		/// <returns></returns>
		public string BeginConversation(string memberId,
										string displayName,
										ChatEventHandler eventHandler,
										bool smsMode,
										string initialHistorySourceId)
		{
			// Passes on whatever GetConversation returns for the source id. A null result means no
			// history is copied.
			return BeginConversation(memberId, displayName, eventHandler, smsMode, ChatConversation.GetConversation(this, initialHistorySourceId));
		}

		/// <summary>
		/// Create a conversation with initial history
		/// </summary>
		/// <param name="memberId"></param>
		/// <param name="displayName"></param>
		/// <param name="eventHandler"></param>
		/// <param name="smsMode"></param>
		/// <param name="initialHistorySource"></param>
		/// <returns></returns>
		public string BeginConversation(string memberId,
										string displayName,
										ChatEventHandler eventHandler,
										bool smsMode,
										ChatConversation initialHistorySource)
		{
			// The new conversation is created with null as its second argument, unlike
			// CreateConversation and the HTTP begin action, which pass an activity.
			ChatConversation conv = ChatConversation.NewConversation(this, null);
			// The sixth AddMember argument is the negation of smsMode. BeginConversation then
			// receives 0x41 in SMS mode and 1 otherwise, and writes that number as @@ContentType.
			if (conv.AddMember(memberId, displayName, null, null, eventHandler, !smsMode, null))
			{
				if (initialHistorySource != null)
					conv.CopyHistory(initialHistorySource);
				BeginConversation(conv, displayName, smsMode ? 0x41 : 1);
				return conv.ConversationId;
			}
			// When the member could not be added, the conversation is disposed and null is
			// returned instead of an id.
			conv.Dispose();
			return null;
		}

		/// <summary>
		/// Creates an API-driven conversation. An unparsable notificationUri is logged and ignored.
		/// The topic is resolved as an inbound chat activity, falling back to any activity that is
		/// an InboundActivity. A null or unknown topic returns null. The conversation is returned
		/// whether or not its member was added, but only a successful add starts it through
		/// BeginConversation.
		/// </summary>
		public SimpleChatConversation CreateConversation(string partyName, SimpleChatPartyType partyType, SimpleChatConversationCreate request)
		{
			InboundActivity activity = null;
			Uri notificationUri = null;

			if (!string.IsNullOrEmpty(request.notificationUri))
			{
				try
				{
					notificationUri = new Uri(request.notificationUri);
				}
				catch (Exception ex)
				{
					BaseApplication.Monitoring.Log(ex);
				}
			}
			// check on topic, which is the activity id of the conversation
			if (request.topic != null)
			{
				activity = m_AdminAccess.GetInboundActivity(request.topic, MediaType.Chat);
				if (activity == null)
					activity = m_AdminAccess.GetActivity(request.topic) as InboundActivity;
				if (activity != null)
				{
					ChatConversation conv = ChatConversation.NewConversation(this, activity, request);

					// The caller's member id is the conversation id itself. This is why
					// ConvEventHandler and SendMessage look the member up with conversationId.
					if (conv.AddMember(conv.conversationId, partyName, null, null, ConvEventHandler, true, notificationUri))
					{
						BeginConversation(conv, partyName, 1);
					}

					return conv;
				}
			}
			return null;
		}

		/// <summary>
		/// Event callback for API-created members. It builds a SimpleChatMessageNotification and,
		/// when that has content or an event, posts it as JSON with enums written as strings.
		/// Posting only happens when the member registered a notification URI.
		/// </summary>
		private void ConvEventHandler(string conversationId, ChatEvent chatEvent)
		{
			var conv = ChatConversation.GetConversation(conversationId);

			if (conv != null)
			{
				// get the uri from the member
				var memberInfo = conv.GetMember(conversationId);

				if (memberInfo?.NotificationUri != null)
				{
					// lazy instantiation of httpclient
					if (HttpClient == null)
						HttpClient = new HttpClient();

					// Events that map to neither content nor an event type produce no request at
					// all.
					SimpleChatMessageNotification notification = new SimpleChatMessageNotification(conversationId, chatEvent);

					// make sure there is content or event
					if (notification.@event != null || notification.content != null)
					{
						// serialize to json
						var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(notification, new JsonConverter[] { new Newtonsoft.Json.Converters.StringEnumConverter() });
						try
						{
							// async notification, no need to check return
							HttpClient.PostAsync(conv.notificationUri, new StringContent(serialized, Encoding.UTF8, "application/json"));
						}
						catch (Exception ex)
						{
							BaseApplication.Monitoring.Log(ex);
						}
					}
				}
			}
		}


		/// <summary>
		/// Send a message to a conversation
		/// </summary>
		/// <param name="conversationId"></param>
		/// <param name="message"></param>
		/// <returns></returns>
		public SimpleChatMessage SendMessage(string conversationId, SimpleChatMessageCreate message)
		{
			// Handles a message from an API client, whose member id is the conversation id. Text
			// content is said in the conversation. A Leave event raises Leave, removes the member,
			// dequeues if still waiting, tells the agents, and publishes ContactDisconnected. The
			// method returns null when the conversation or member is unknown, and then neither
			// branch runs.
			SimpleChatMessage returnMessage = null;

			var conv = ChatConversation.GetConversation(conversationId);

			if (conv != null)
			{
				// get the member who said it
				ChatConversation.ConversationMemberInfo memberInfo = conv.GetMember(conversationId);

				if (memberInfo != null)
				{

					returnMessage = new SimpleChatMessage(conversationId, conversationId, message);
				}

				// check if it is a message or another event
				if (returnMessage?.content != null)
				{
					// just act as normal message creation
					conv.Say(memberInfo, -1, returnMessage.content.text);
				}
				else if (returnMessage?.@event != null && returnMessage.@event.eventType == SimpleChatEventType.Leave) // someone leaves
				{
					// Leave is raised before removal, while the member can still be named as the
					// event's source.
					conv.NotifyEvent(memberInfo, -1, ChatEventType.Leave);
					conv.RemoveMember(memberInfo);

					// check if the disconnected member is the one who was waiting for a agent
					if (conv.IsWaiting)
					{
						m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, conv.ConversationId, "@@Dequeue", null);
					}

					foreach (ChatConversation.ConversationMemberInfo info in conv.Members)
					{
						if (info.AgentId != null)
						{
							m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, info.AgentId, "@@ChatDisconnected", conv.ConversationId);
						}
					}

					ContactDisconnected disconnected = new ContactDisconnected
					{
						ContactId = conv.ConversationId,
						DisconnectParty = DisconnectParty.ControlingParty,
						MappedReason = MappedReason.DisconnectNormal
					};
					m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, conv.ConversationId, "@@StatEvent", disconnected);

				}
			}

			return returnMessage;
		}

		/// <summary>
		/// Exposes the shared monitoring instance so conversation code can log through the
		/// application.
		/// </summary>
		public IMonitoring ChatMonitoring
		{
			get { return BaseApplication.Monitoring; }
		}
		#endregion

		#region implement BaseApplication

		/// <summary>
		/// After the base load succeeds, this registers the four agent-side chat extension
		/// functions with the AgentSessionManager if the domain has one. A function that is already
		/// registered is unregistered first, so reloading replaces it. Registration errors are only
		/// logged, and Load still returns true.
		/// </summary>
		public override bool Load(string appID, IApplicationDefinition appDefinition)
		{
			if (base.Load(appID, appDefinition))
			{
				Log(string.Format("Loading application with settings {0}", PluginSettings));
				if (Domain["AgentSessionManager"] != null)
				{
					try
					{
						ClientApp agentSessionManager = (ClientApp)Domain["AgentSessionManager"];
						var functions = new List<IExtensionFunction>
						{
							new JoinConversation(),
							new SayInConversation(),
							new LeaveConversation(),
							new SpyConversation(),
						};
						foreach (var function in functions)
						{
							if (agentSessionManager.IsExtensionFunctionRegistered(function))
								agentSessionManager.UnregisterExtensionFunction(function);
							agentSessionManager.RegisterExtensionFunction(function);
						}
						Log("Chat extensions registered with agent session manager");
					}
					catch (Exception ex)
					{
						Log(ex.ToString());
					}
				}
				else
					Log("No agent session manager available, chat extensions not registered");
				return true;
			}
			return false;
		}
		/// <summary>
		/// Creates the dispatcher client, creates the persistent misc item, obtains AdminAccess,
		/// and only then registers the triggers, so no handler can run before its fields are set.
		/// It returns false when AdminAccess is missing.
		/// </summary>
		public override bool Start()
		{
			// A missing dispatcher is only logged. The client is still constructed with a null
			// dispatcher.
			if (Domain["Dispatcher"] == null)
			{
				Log("\tNo dispatcher provided by domain");
			}
			m_Dispatcher = new DispatcherClient(Domain["Dispatcher"] as IDispatcher, DispatcherItemTypes.Contact | DispatcherItemTypes.Agent, DispatcherEventTypes.All, DispatcherDataModes.Register);
			if (m_Dispatcher == null)
			{
				Log("\tUnable to create dispatcher client");
				return false;
			}
			// Create persistent data for the chat history
			// so that we can join any conversation if we know the conversation id.
			m_Dispatcher.AddItem(DispatcherItemTypes.Miscellaneous, "WebChatPersistentData");
			m_AdminAccess = Domain["AdminAccess"] as AdminAccess;
			if (m_AdminAccess == null)
			{
				Log("Could not start sample controller addon because there is no available admin access module");
				return false;
			}

			// The first three triggers are bound to contact items only. The remaining six are
			// registered without an item type, so they also arrive on agent items, which is why
			// those handlers swap contact and agent ids by itemType.
			m_Dispatcher.RegisterTriggerTarget(DispatcherItemTypes.Contact, "@@Enqueued", new DispatcherTriggerDelegate(OnEnqueued));
			m_Dispatcher.RegisterTriggerTarget(DispatcherItemTypes.Contact, "@@Dequeued", new DispatcherTriggerDelegate(OnDequeued));
			m_Dispatcher.RegisterTriggerTarget(DispatcherItemTypes.Contact, "@@DistributionFound", new DispatcherTriggerDelegate(OnDistributionFound));
			m_Dispatcher.RegisterTriggerTarget("@@DoHangup", new DispatcherTriggerDelegate(OnHangup));
			m_Dispatcher.RegisterTriggerTarget("@@DoHold", new DispatcherTriggerDelegate(OnHold));
			m_Dispatcher.RegisterTriggerTarget("@@DoRetrieve", new DispatcherTriggerDelegate(OnRetrieve));
			m_Dispatcher.RegisterTriggerTarget("@@DoForward", new DispatcherTriggerDelegate(OnForward));
			m_Dispatcher.RegisterTriggerTarget("@@ContactInitiated", new DispatcherTriggerDelegate(OnContactInitiated));
			m_Dispatcher.RegisterTriggerTarget("@@ContactTerminated", new DispatcherTriggerDelegate(OnContactTerminated));

			Log("Starting...");
			return base.Start();
		}
		/// <summary>
		/// Only logs. Values already copied from settings, such as the static files processor's
		/// paths, keep their old values.
		/// </summary>
		public override void PluginSettingsChanged(WebChatSettings oldValue, WebChatSettings newValue)
		{
			Log("Settings changed");
		}

		/// <summary>
		/// Unload only logs and returns the base result.
		/// </summary>
		public override bool Unload()
		{
			Log("Unloading...");
			if (base.Unload())
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Routes every HTTP request. With no query, or with only an activity key, it serves static
		/// pages. With a query but no action key, it also serves static content. Otherwise it
		/// dispatches on action (begin, join, say, do, leave, keepalive) and answers uncached text,
		/// a redirect or a status code.
		/// </summary>
		public override void ProcessRequest(IHttpRequest request)
		{
			#region Preliminary checks
			if (request.Session == null)
			{
				request.Reject(500, "<html><head></head><body><h2>No valid session</h2></body></html>");
				return;
			}

			if (request.Session.IsNewSession)
			{
				// Subscribes once per session, on its first request, so OnSessionClosed can
				// disconnect that session's chat members.
				request.Session.SessionClosed += new SessionEventDelegate(OnSessionClosed);
			}

			if (m_AdminAccess == null)
			{
				// Retries the AdminAccess lookup that Start may have missed. The lookup is
				// serialized through a lock on the current AppDomain.
				lock (AppDomain.CurrentDomain)
				{
					m_AdminAccess = Domain["AdminAccess"] as AdminAccess;
				}
				if (m_AdminAccess == null)
				{
					request.Reject(400, "<html><head></head><body>Administrative data is not accessible</body></html>");
					return;
				}
			}

			// should be /app/somefile?query or /app/somefile/somerequest?query
			if (request.Url.Segments.Length < 2)
			{
				request.Reject(400, "<html><head></head><body>Invalid request: " + System.Net.WebUtility.HtmlEncode(request.Url.AbsolutePath) + "</body></html>");
				return;
			}
			#endregion

			// set the default file in case it has changed
			if (m_Settings != null)
				m_Settings["defaultFile"] = PluginSettings.DefaultFile;

			// Keys are lowercased and values are kept raw, without URL decoding. For example,
			// "?Action=say&conversationId=c1" gives action="say" and conversationid="c1". A key
			// repeated in the query makes Add throw ArgumentException outside the try block below.
			SortedDictionary<string, string> query = new SortedDictionary<string, string>();
			string[] contents = new string[0];
			if (!string.IsNullOrEmpty(request.Url.Query))
			{
				foreach (string q in request.Url.Query.Substring(1).Split(QuerySeparator, StringSplitOptions.RemoveEmptyEntries))
				{
					// A pair without '=' gets an empty value. For example, "a=b=c" becomes key "a"
					// with value "b=c".
					string[] kv = q.Split(ValueSeparator, 2);
					query.Add(kv[0].ToLowerInvariant(), kv.Length > 1 ? kv[1] : string.Empty);
				}
			}

			// A query holding only "activity" still counts as a page request. It just records the
			// chosen activity first.
			if (string.IsNullOrEmpty(request.Url.Query) || (query.Count == 1 && query.ContainsKey("activity")))
			{
				// With no query, this is a normal HTTP request
				if (query.ContainsKey("activity"))
				{
					// Stores the activity in the session, where the later begin action reads it.
					if (request.Session.ContainsKey("activity"))
						request.Session["activity"] = query["activity"];
					else
						request.Session.Add("activity", query["activity"]);
				}

				// A last segment without a dot, or one starting with a dot, is treated as a page.
				// Sessions not yet marked with chatConversation get LoginFile, and marked ones get
				// DefaultFile.
				string name = request.Url.Segments[request.Url.Segments.Length - 1];
				if (m_StaticFilesProcessor == null)
					m_StaticFilesProcessor = new StaticFilesProcessor(PluginSettings.StaticFilesPath, PluginSettings.StaticFilesSettings);
				if (name.IndexOf('.') <= 0) // No extension, set the correct page first
				{
					string s = PluginSettings.DefaultFile;
					if (!request.Session.ContainsKey("chatConversation"))
						s = PluginSettings.LoginFile;

					// If the chosen file setting is null, the request falls through to the generic
					// static-file handling below.
					if (s != null)
					{
						m_StaticFilesProcessor.ProcessRequest(request, m_Settings, s);
						return;
					}
				}
				else if (name.Equals(PluginSettings.LoginFile, StringComparison.OrdinalIgnoreCase) && request.Verb.Equals("POST", StringComparison.OrdinalIgnoreCase))
				{
					// A POST request on the login page, so we wait for the posted data
					request.WaitForCompletion(5000);
					request.Session["chatConversation"] = "RealObjectHere";
				}
				// otherwise, process with the /<appid>/$/ request, i.e. simple file name
				m_StaticFilesProcessor.ProcessRequest(request, m_Settings);
				return;
			}
			else
			{
				// Requests with a query but no action key are served as static content.
				if (!query.ContainsKey("action"))
				{
					if (m_StaticFilesProcessor == null)
						m_StaticFilesProcessor = new StaticFilesProcessor(PluginSettings.StaticFilesPath, PluginSettings.StaticFilesSettings);
					m_StaticFilesProcessor.ProcessRequest(request, m_Settings);
					return;
				}

				// The date and expires headers share the same value, and together with no-cache
				// they keep browsers from caching action replies.
				string currentTime = DateTime.Now.ToString("r");
				request.Response.Headers.Add("date", currentTime);
				request.Response.Headers.Add("cache-control", "no-cache");
				request.Response.Headers.Add("expires", currentTime);

				// The body is read only for a POST that completes within 5000 ms and has data.
				// Otherwise contents stays an empty array, and the body loops below do nothing.
				if (request.Verb.Equals("POST", StringComparison.OrdinalIgnoreCase) &&
					request.WaitForCompletion(5000) &&
					request.RawData != null)
				{
					// action=type&conversationId=xxx, followed by
					// optional actions:
					// --"say\0<id>\0<text>" / say text after id received (or -1) still in the conversation
					// --"disconnect / user disconnecting, leaving conversation"

					// e.g. say:19346c159e7f498e::2008101cd9f::1:sampletext:é
					contents = Encoding.UTF8.GetString(request.RawData).TrimEnd(new char[] { '\r', '\n' }).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
					// Look if fmt=uri is used so we can unescape the messages send by the client
					if (query.ContainsKey("fmt") && query["fmt"] == "uri")
					{
						for (int i = 0; i < contents.Length; i++)
						{
							contents[i] = Microsoft.JScript.GlobalObject.unescape(contents[i]);
						}
					}

				}
				try
				{
					string action = query["action"];
					// redirect defaults to true, and any value that bool.TryParse rejects also
					// gives true.
					bool redirect = true;
					// Marks the session so OnSessionClosed will later scan the conversations for
					// its members.
					if (!request.Session.ContainsKey("chatConversation"))
					{
						request.Session["chatConversation"] = "RealObjectHere";
					}

					if (query.ContainsKey("redirect"))
					{
						if (!bool.TryParse(query["redirect"], out redirect))
							redirect = true;
					}

					// Begin needs an activity stored in the session by an earlier page request.
					// Otherwise it answers 400. The member id is the HTTP session id. An agent
					// query takes its nickname from GetAgentNickName, and a customer's nickname is
					// unescaped from the query.
					if (action.Equals("begin", StringComparison.OrdinalIgnoreCase))
					{
						InboundActivity activity = null;
						if (request.Session.ContainsKey("activity"))
						{
							string activityName = request.Session["activity"] as string;
							activity = m_AdminAccess.GetInboundActivity(activityName, MediaType.Chat);
							if (activity == null)
								activity = m_AdminAccess.GetActivity(activityName) as InboundActivity;
						}
						if (activity == null)
						{
							request.Reject(400, "<html><head></head><body>No activity or inexisting activity specified!</body></html>");
							return;
						}

						ChatConversation conv = ChatConversation.NewConversation(this, activity);
						string nickName = null;
						string agentAccount = null;

						if (query.ContainsKey("agent"))
						{
							agentAccount = query["agent"];
							nickName = GetAgentNickName(agentAccount, conv.ConversationId);
						}
						else
						{
							nickName = Microsoft.JScript.GlobalObject.unescape(query["nickname"]);
						}

						if (conv.AddMember(request.SessionID, nickName, agentAccount, null, null, true, null))
						{
							int contentType = 1;
							// contenttype defaults to 1 when absent or not an integer.
							if (query.ContainsKey("contenttype"))
							{
								if (!int.TryParse(query["contenttype"], out contentType))
									contentType = 1;
							}
							BeginConversation(conv, nickName, contentType);
							string relativeUrl = ApplyForwardedHeaders(request).AbsoluteUri;

							relativeUrl = relativeUrl.Substring(0, relativeUrl.Length - request.Url.Query.Length).TrimEnd('/');
							string urlFull = relativeUrl.Insert(relativeUrl.IndexOf('/', relativeUrl.IndexOf("//") + 2), "/~" + request.SessionID);

							if (redirect)
							{
								request.Redirect(new Uri(relativeUrl + "/?conversationId=" + conv.ConversationId).ToString() + "&sessionId=" + request.SessionID);
							}
							else
							{
								// responsetype 1, the default, returns only the conversation id.
								// responsetype 2 returns the id, session id, relative URL and full
								// URL on separate lines. Any other value sends no body.
								int responseType = 1;
								if (query.ContainsKey("responsetype"))
								{
									if (!int.TryParse(query["responsetype"], out responseType))
										responseType = 1;
								}
								if (responseType == 1)
									request.Response.SendText(conv.ConversationId, ".txt");
								else if (responseType == 2)
									request.Response.SendText(string.Join("\n", new string[] { conv.ConversationId, request.SessionID, relativeUrl, urlFull }), ".txt");
							}
						}
						else
						{
							// When the member could not be added, the fresh conversation is
							// disposed before replying 404.
							conv.Dispose();
							request.Reject(404);
						}
					}

					else if (action.Equals("join", StringComparison.OrdinalIgnoreCase))
					{
						// Join adds this session as a member of an existing conversation, ends its
						// waiting state and redirects or returns the id. Unlike begin, a customer
						// nickname is taken from the query without unescaping.
						ChatConversation conv = null;

						if (!query.ContainsKey("conversationid") || (conv = ChatConversation.GetConversation(this, query["conversationid"])) == null)
						{
							request.Reject(400, "<html><head></head><body>Invalid request: " + System.Net.WebUtility.HtmlEncode(request.Url.AbsolutePath) + "</body></html>");
						}
						else
						{
							string nickName = null;
							string agentAccount = null;

							if (query.ContainsKey("agent"))
							{
								agentAccount = query["agent"];
								nickName = GetAgentNickName(agentAccount, conv.ConversationId);
							}
							else
							{
								nickName = query["nickname"];
							}
							// Lists every current member, customers and agents alike. {0} is the
							// joiner's nickname and {1} this list in the agent initial prompt
							// passed to AddMember.
							StringBuilder sb = new StringBuilder();
							foreach (ChatConversation.ConversationMemberInfo info in conv.Members)
							{
								if (sb.Length > 0) sb.Append(", ");
								sb.Append(info.DisplayName);
							}
							string s = m_AdminAccess.GetPromptText(conv.Activity.AgentInitialPrompt, MediaType.Chat, null);
							s = string.Format(s, nickName, sb.ToString());
							if (conv.AddMember(request.SessionID, nickName, agentAccount, s, null, true, null))
							{
								Log(string.Format("Conversation {0} wait state switched from {1} to {2}", conv.ConversationId, conv.IsWaiting, false));

								conv.IsWaiting = false;
								if (redirect)
								{
									Uri requestUrl = ApplyForwardedHeaders(request);
									// The page parameter is followed only when, resolved against
									// the request URL, it keeps the same authority. Any other page
									// falls back to the request's own path.
									if (query.ContainsKey("page") && new Uri(requestUrl, query["page"]).Authority == requestUrl.Authority)
									{
										request.Redirect(new Uri(requestUrl, query["page"] + "?conversationId=" + conv.ConversationId).ToString() + "&nickName=" + nickName);
									}
									else
									{
										string absUrl = ApplyForwardedHeaders(request).ToString();
										absUrl = absUrl.Substring(0, absUrl.Length - request.Url.Query.Length);
										while (absUrl.EndsWith("//"))
											absUrl = absUrl.Substring(0, absUrl.Length - 1);
										request.Redirect(new Uri(absUrl + "?conversationId=" + conv.ConversationId).ToString() + "&nickName=" + nickName);
									}
								}
								else
									request.Response.SendText(conv.ConversationId, ".txt");
							}
							else
							{
								request.Reject(404);
							}
						}
					}
					else if (action.Equals("say", StringComparison.OrdinalIgnoreCase))
					{
						// Say accepts either a single message through the transmitid and message
						// query keys, or body lines of the form command:transmitId:text. Either
						// way, the reply is the history from the history index.
						ChatConversation conv = null;

						if (!query.ContainsKey("conversationid") || (conv = ChatConversation.GetConversation(this, query["conversationid"])) == null)
						{
							request.Reject(400, "<html><head></head><body>Invalid request: " + System.Net.WebUtility.HtmlEncode(request.Url.AbsolutePath) + "</body></html>");
						}
						else
						{
							ChatConversation.ConversationMemberInfo info = conv.GetMember(request.SessionID);

							if (info != null)
							{
								if (query.ContainsKey("transmitid") && query.ContainsKey("message"))
								{
									// On this path the message is passed exactly as parsed from
									// the query, without unescaping. Convert.ToInt32 throws on a
									// non-numeric id, which ends in the 404 below.
									conv.Say(info, Convert.ToInt32(query["transmitid"]), query["message"]);
								}
								else
								{
									foreach (string c in contents)
									{
										// Splits into at most three parts, so colons inside the
										// text survive. For example, "say:12:hi%20there" becomes
										// "say", "12" and "hi%20there", and is said as "hi there"
										// with transmit id 12.
										string[] ct = c.Split(new char[] { ':' }, 3);
										if (ct[0].Equals("say", StringComparison.OrdinalIgnoreCase))
										{
											string value;
											// Check if the request isn't a escaped uri
											if (query.ContainsKey("fmt") && query["fmt"] == "uri")
											{
												value = ct[2];
											}
											else
											{
												// No escaped, so check if empty and do StringEscape
												string[] k = ct[2].Split('é');
												// Only the text before the first 'é' is kept and
												// unescaped. An empty part gives an empty message.
												value = string.IsNullOrEmpty(k[0]) ? string.Empty : Microsoft.JScript.GlobalObject.unescape(k[0]);
											}

											conv.Say(info, Convert.ToInt32(ct[1]), value);
										}
										else if (ct[0].Equals("reset", StringComparison.OrdinalIgnoreCase))
										{
											// Reset makes the next history request start over, and
											// clears the last acknowledged transmit id.
											info.LastHistory = -1; // to force reset the history agent side
											info.LastTransmit = -1; // to force "no ack" agent side
										}
										else if (ct[0].Equals("disconnect", StringComparison.OrdinalIgnoreCase))
										{
											WebMemberDisconnected(conv, info);
										}
									}
								}
							}
							// History is built and sent even when this session is not a member. An
							// absent history key starts at index 0.
							StringBuilder history = new StringBuilder();
							if (query.ContainsKey("history") && query["history"] != null)
								BuildHistory(request, conv, Convert.ToInt32(query["history"]), history);
							else
								BuildHistory(request, conv, 0, history);
							request.Response.SendText(history.ToString());
						}
					}
					else if (action.Equals("do", StringComparison.OrdinalIgnoreCase))
					{
						// Do processes the body lines exactly like say, but has no query-string
						// message shortcut.
						ChatConversation conv = null;

						if (!query.ContainsKey("conversationid") || (conv = ChatConversation.GetConversation(this, query["conversationid"])) == null)
						{
							request.Reject(400, "<html><head></head><body>Invalid request: " + System.Net.WebUtility.HtmlEncode(request.Url.AbsolutePath) + "</body></html>");
						}
						else
						{
							ChatConversation.ConversationMemberInfo info = conv.GetMember(request.SessionID);

							if (info != null)
							{
								foreach (string c in contents)
								{
									string[] ct = c.Split(new char[] { ':' }, 3);
									if (ct[0].Equals("say", StringComparison.OrdinalIgnoreCase))
									{
										string value;
										// Check if the request isn't a escaped uri
										if (query.ContainsKey("fmt") && query["fmt"] == "uri")
										{
											value = ct[2];
										}
										else
										{
											// No escaped, so check if empty and do StringEscape
											string[] k = ct[2].Split('é');
											value = string.IsNullOrEmpty(k[0]) ? string.Empty : Microsoft.JScript.GlobalObject.unescape(k[0]);
										}

										conv.Say(info, Convert.ToInt32(ct[1]), value);
									}
									else if (ct[0].Equals("reset", StringComparison.OrdinalIgnoreCase))
									{
										info.LastHistory = -1; // to force reset the history agent side
										info.LastTransmit = -1; // to force "no ack" agent side
									}
									else if (ct[0].Equals("disconnect", StringComparison.OrdinalIgnoreCase))
									{
										WebMemberDisconnected(conv, info);
									}
								}
							}
							StringBuilder history = new StringBuilder();
							if (query.ContainsKey("history") && query["history"] != null)
								BuildHistory(request, conv, Convert.ToInt32(query["history"]), history);
							else
								BuildHistory(request, conv, 0, history);
							request.Response.SendText(history.ToString());
						}
					}
					else if (action.Equals("leave", StringComparison.OrdinalIgnoreCase))
					{
						ChatConversation conv = null;

						if (!query.ContainsKey("conversationid") || (conv = ChatConversation.GetConversation(this, query["conversationid"])) == null)
						{
							request.Reject(400, "<html><head></head><body>Invalid request: " + System.Net.WebUtility.HtmlEncode(request.Url.AbsolutePath) + "</body></html>");
						}
						else
						{
							ChatConversation.ConversationMemberInfo info = conv.GetMember(request.SessionID);
							// Disconnects this session's member and answers status 200 with no
							// body.
							WebMemberDisconnected(conv, info);
							request.Reject(200);
						}
					}
					else if (action.Equals("keepalive", StringComparison.OrdinalIgnoreCase))
					{
						// only used to keep session active
						request.Reject(206);
					}
					else
					{
						// Any other action answers 400.
						request.Reject(400);
					}
				}
				catch (Exception ex)
				{
					// Any failure inside the action handling, such as a missing nickname key or a
					// non-numeric index, is logged and answered with 404.
					Log(ex.ToString());
					request.Reject(404);
				}
			}
		}

		/// <summary>
		/// Publishes a conversation to the dispatcher and enqueues it. Each pass adds the contact
		/// item, writes 13 data keys, honours the activity's reject flag, and checks the
		/// opening-hours planning. A closed activity may disconnect, play a message, or forward to
		/// another activity, which starts the next pass. There are at most 10 passes, and the loop
		/// ends early when the activity becomes null.
		/// </summary>
		private void BeginConversation(ChatConversation conv, string nickName, int contentType)
		{
			int retry = 0;
			while (conv.Activity != null && retry++ < 10)
			{
				// keys and values correspond by index, so both arrays must change together.
				string[] keys = new string[] { "@@Originator", "@@Destination", "@@UUI", "@@ActivityId", "@@Queue", "@@Direction", "@@CustomerId", "@@Media", "@@ContentLink", "@@ContentType", "@@ControllerId", "@@PluginId", "@@InitialProfit" };
				object[] values = new object[keys.Length];

				bool added = m_Dispatcher.AddItem(DispatcherItemTypes.Contact, conv.ConversationId);
				Log(string.Format("New conversation {0} for {1} linked to activity {2}", conv.ConversationId, nickName, conv.Activity.Id));

				// Dynamic parameters and the ChatContactOffered stat event are produced only when
				// AddItem reports that the item was added.
				if (added)
				{
					EvaluateAndPublishDynamicParameters(conv.ConversationId, null, null, conv.Activity.Id);

					ChatContactOffered offered = new ChatContactOffered
					{
						ContactId = conv.ConversationId,
						ActivityId = conv.Activity.Id,
						CampaignId = conv.Activity.CampaignId,
						ContactType = MediaType.Chat,
						Originator = nickName,
						Destination = this.ApplicationID
					};
					m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, conv.ConversationId, "@@StatEvent", offered);
				}
				values[0] = nickName;
				values[1] = this.ApplicationID;
				values[2] = "";
				values[3] = conv.Activity.Id;
				values[4] = conv.Activity.QueueId;
				values[5] = "I";
				values[6] = "";
				values[7] = MediaType.Chat;
				values[8] = "";
				values[9] = contentType.ToString();
				values[10] = PluginSettings.PluginId;
				values[11] = conv.Activity.PluginId;
				// A nickname matching the alternate profit regex gets the alternate initial
				// profit. For example, the rule "^VIP" and nickname "VIP Ann" select
				// AlternateInitialProfit.
				if (!string.IsNullOrEmpty(conv.Activity.AlternateInitialProfitRule) && !string.IsNullOrEmpty(nickName) && Regex.Matches(nickName, conv.Activity.AlternateInitialProfitRule).Count > 0)
					values[12] = conv.Activity.AlternateInitialProfit;
				else
					values[12] = conv.Activity.InitialProfit;

				m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, conv.ConversationId, keys, values);

				// A rejecting activity removes every member, publishes a ControlledNetworkBlock
				// disconnect from the system, and returns without enqueuing.
				if (conv.Activity.Reject)
				{
					Log(string.Format("Conversation {0} disconnected due to rejection", conv.ConversationId));

					// Removes index 0 repeatedly until the list is empty, so the enumeration never
					// runs over a changing collection.
					while (conv.Members.Count > 0)
					{
						conv.RemoveMember(conv.Members[0], "");
					}

					ContactDisconnected disconnected = new ContactDisconnected
					{
						ContactId = conv.ConversationId,
						MappedReason = MappedReason.ControlledNetworkBlock,
						DisconnectParty = DisconnectParty.System,
						EndReason = 0
					};

					m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, conv.ConversationId, "@@StatEvent", disconnected);

					return;
				}

				// A null planning result means the activity is open now, so the loop ends and the
				// contact is enqueued.
				ClosedAction closedAction = m_AdminAccess.CheckPlanning(conv.Activity.Id, DateTime.Now);

				if (closedAction == null)
				{
					break;
				}

				ActivityIsClosed closedProcessing = new ActivityIsClosed
				{
					ContactId = conv.ConversationId,
					Reaction = (Reaction)closedAction.ActionTypeValue,
					ReactionValue = closedAction.Param
				};
				m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, conv.ConversationId, "@@StatEvent", closedProcessing);

				switch (closedAction.ActionTypeValue)
				{
					case OverflowAction.Disconnect:
						// Closed, so quit the conversation
						Log(string.Format("Conversation {0} disconnected due to closing", conv.ConversationId));
						while (conv.Members.Count > 0)
						{
							conv.RemoveMember(conv.Members[0], "");
						}
						return; // stop here the processing of the chat 

					case OverflowAction.Message:
					case OverflowAction.Goodbye:
						// Do you message - since it was the bye-message, quit the conversation
						Log(string.Format("Conversation {0} message played due to closing", conv.ConversationId));
						while (conv.Members.Count > 0)
						{
							// Each member receives the closing prompt with its own display name as
							// {0} as it is removed.
							string s2 = m_AdminAccess.GetPromptText(closedAction.Param, MediaType.Chat, null);
							conv.RemoveMember(conv.Members[0], string.Format(s2, conv.Members[0].DisplayName, ""));
						}
						return; // stop here the processing of the chat

					case OverflowAction.ForwardToTarget:
						// Forward, so try with the new activity
						Log(string.Format("Conversation {0} rerouted due to closing", conv.ConversationId));
						// The action parameter is used as the next inbound chat activity id. If it
						// does not resolve, the null activity ends the loop.
						conv.Activity = m_AdminAccess.GetInboundActivity(closedAction.Param, MediaType.Chat);
						continue;
				}
				// Closed actions with any other type end the loop and still enqueue the contact.
				break;
			}

			// The wait message is set only when the enqueue trigger succeeds. The music prompt
			// gets an empty {0} and the nickname as {1}.
			if (m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, conv.ConversationId, "@@Enqueue", null))
			{
				Log(string.Format("Conversation {0} wait state switched from {1} to {2}", conv.ConversationId, conv.IsWaiting, true));

				string s = m_AdminAccess.GetPromptText(conv.Activity.MusicPrompt, MediaType.Chat, null);
				conv.SetWaitMessage(string.Format(s, "", nickName));
			}
		}

		void EvaluateAndPublishDynamicParameters(string contactId, string locationId, string preprocessorId, string activityId)
		{
			NameValueCollection userData = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, contactId, "@@DynamicParameters") as NameValueCollection;
			m_Dispatcher.SetItemData(DispatcherItemTypes.Contact, contactId, "@@DynamicParameters", m_AdminAccess.EvaluateDynamicParameters(locationId, preprocessorId, activityId, userData));
		}

		/// <summary>
		/// Sends information about the event to all agents
		/// </summary>
		/// <param name="conv"></param>
		/// <param name="evt"></param>
		public void DispatchChatEvent(ChatConversation conv, ChatEvent evt)
		{
			// Regular messages are broadcasted to all agents
			if (evt.EventType == ChatEventType.Say || evt.EventType == ChatEventType.Whisper)
			{
				// from stays empty when the sender is not an agent. Agents in the conversation
				// other than the sender are listed comma-separated, so an agent never receives its
				// own message.
				string from = "";
				List<string> agents = new List<string>();

				if (evt.From != null && evt.From.AgentId != null)
				{
					from = evt.From.AgentId;
				}

				foreach (ChatConversation.ConversationMemberInfo info in conv.Members)
				{
					if (!string.IsNullOrEmpty(info.AgentId) && info.AgentId != from)
					{
						agents.Add(info.AgentId);
					}
				}

				// The payload is ordered as event type number, sender agent id, recipient agent
				// list, flags, and content, with null content sent as an empty string.
				m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, conv.ConversationId, "@@ChatMessage", new string[] { ((int)evt.EventType).ToString(), from, string.Join(",", agents.ToArray()), evt.Flags.ToString(), evt.Content ?? "" });
			}
		}

		/// <summary>
		/// Runs when an HTTP session ends. Only sessions marked as chat sessions are processed.
		/// Every conversation holding a member with this session id gets that member disconnected,
		/// and a failure in one conversation does not stop the rest.
		/// </summary>
		void OnSessionClosed(IHttpSession session)
		{
			if (session.ContainsKey("chatConversation"))
			{
				foreach (ChatConversation conv in ChatConversation.Conversations)
				{
					try
					{
						ChatConversation.ConversationMemberInfo info = conv.GetMember(session.SessionID);
						if (info != null)
							WebMemberDisconnected(conv, info);
					}
					catch
					{
					}
				}
				// The marker is removed only after all conversations have been scanned.
				session.Remove("chatConversation");
			}
		}

		private void WebMemberDisconnected(ChatConversation conv, ChatConversation.ConversationMemberInfo member)
		{
			Log(string.Format("Conversation {0} member {1}/{2}/{3} disconnected", conv.ConversationId, member.SessionId, member.DisplayName ?? "", member.AgentId ?? ""));

			string s2 = m_AdminAccess.GetPromptText(conv.Activity.LeavePrompt, MediaType.Chat, null);
			conv.RemoveMember(member, string.Format(s2, member.DisplayName, ""));

			foreach (ChatConversation.ConversationMemberInfo info in conv.Members)
			{
				if (info.AgentId != null)
				{
					m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, info.AgentId, "@@ChatDisconnected", conv.ConversationId);
				}
			}
			if (string.IsNullOrEmpty(member.AgentId))
			{
				if (conv.IsWaiting)
					m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, conv.ConversationId, "@@Dequeue", null);
				ContactDisconnected disconnected = new ContactDisconnected
				{
					ContactId = conv.ConversationId,
					DisconnectParty = DisconnectParty.ControlingParty,
					MappedReason = MappedReason.DisconnectNormal
				};
				m_Dispatcher.TriggerItem(DispatcherItemTypes.Contact, conv.ConversationId, "@@StatEvent", disconnected);
			}
		}

		/// <summary>
		/// Appends one line per event visible to this session's member from fromIndex onward, in
		/// the form PREFIX:index&amp;code&amp;from&amp;to&amp;content. Names and content are
		/// escaped so '&amp;' and line breaks inside them cannot break the format. Null history
		/// appends nothing.
		/// </summary>
		private void BuildHistory(IHttpRequest request, ChatConversation conv, int fromIndex, StringBuilder sb)
		{
			ChatEvent[] newHistory = conv.GetMyHistory(request.SessionID, fromIndex);
			if (newHistory != null)
			{
				for (int hi = 0; hi < newHistory.Length; hi++)
				{
					if (newHistory[hi].EventType == ChatEventType.Activate)
						sb.Append("ACTIVATE:");
					else if (newHistory[hi].EventType == ChatEventType.Wait)
						sb.Append("WAIT:");
					else
						sb.Append("HISTORY:");
					// code packs the flags above the event type. For example, flags 2 and an event
					// type value of 1 give (2 << 8) | 1 = 513.
					sb.Append(newHistory[hi].EventIndex).Append('&')
						.Append(((newHistory[hi].Flags << 8) | ((int)newHistory[hi].EventType)).ToString()).Append('&')
						.Append(Microsoft.JScript.GlobalObject.escape(newHistory[hi].From == null ? string.Empty : newHistory[hi].From.DisplayName)).Append('&')
						.Append(Microsoft.JScript.GlobalObject.escape(newHistory[hi].To == null ? string.Empty : newHistory[hi].To.DisplayName)).Append('&')
						.Append(Microsoft.JScript.GlobalObject.escape(newHistory[hi].Content));
					sb.AppendLine();
				}
			}
		}

		private string GetAgentNickName(string agentId, string conversationId)
		{
			Agent agent = m_AdminAccess.GetAgent(agentId);
			string activityId = null;
			IActivity act = null;
			string ret = agentId;

			if (!string.IsNullOrEmpty(conversationId))
			{
				activityId = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, conversationId, "@@ActivityId") as string;
				if (!string.IsNullOrEmpty(activityId))
				{
					act = m_AdminAccess.GetActivity(activityId);
				}
			}
			if (agent == null)
			{
				if (act != null)
					ret = act.Description;
			}
			else if (!string.IsNullOrEmpty(PluginSettings.AgentNickName))
			{
				// For example, the template "{1} ({5})" with first name "Ann" and activity
				// description "Sales" gives "Ann (Sales)". Without an activity, {5} is empty.
				if (act == null)
					ret = string.Format(PluginSettings.AgentNickName, agent.Account, agent.FirstName, agent.LastName, agent.Description, agent.DisplayText, "");
				else
					ret = string.Format(PluginSettings.AgentNickName, agent.Account, agent.FirstName, agent.LastName, agent.Description, agent.DisplayText, act.Description);
			}
			else if (!string.IsNullOrEmpty(agent.DisplayText))
			{
				ret = agent.DisplayText;
			}
			else
			{
				ret = agent.FirstName + " " + agent.LastName + "";
			}
			return ret;
		}

		/// <summary>
		/// This method looks for http request forwarded via proxies.
		/// If such a request is received we change the url to match the origins of the call.
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		private Uri ApplyForwardedHeaders(IHttpRequest request)
		{
			try
			{
				string scheme = request.Url.Scheme;
				string host = request.Url.Host;
				int port = request.Url.Port;
				bool portOverriden = false;
				IHttpHeader headerNew = request.Headers["Forwarded"];
				UriBuilder url;

				// RFC 7239 Forwarded headers
				if (headerNew != null)
				{
					// The Forwarded header is split only on ';' into name=value parts. Quotes
					// around values are trimmed, and a part without '=' is ignored.
					var components = headerNew.Value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
					foreach (string component in components)
					{
						var nameValue = component.Trim().Split(new char[] { '=' }, 2);
						if (nameValue.Length == 2)
						{
							if (nameValue[0].Equals("proto", StringComparison.OrdinalIgnoreCase))
							{
								scheme = nameValue[1].Trim().Trim('\"');
							}
							else if (nameValue[0].Equals("host", StringComparison.OrdinalIgnoreCase))
							{
								string h = nameValue[1].Trim().Trim('\"');
								if (h.Contains(":"))
								{
									// Splits on the last ':'. "front:8443" gives host "front" and
									// port 8443, while a non-numeric suffix keeps the whole text
									// as the host.
									int p = h.LastIndexOf(":");
									int result;
									if (int.TryParse(h.Substring(p + 1), out result))
									{
										host = h.Substring(0, p);
										port = result;
										portOverriden = true;
									}
									else
									{
										host = h;
									}
								}
								else
								{
									host = h;
								}
							}
						}
					}
				}
				// Legacy X-Forwarded headers
				else
				{
					IHttpHeader header;
					// In the X-Forwarded headers, only the first comma-separated value is used,
					// which is the one the first proxy added.
					header = request.Headers["X-Forwarded-Proto"];
					if (header != null)
					{
						scheme = header.Value.Split(new char[] { ',' })[0].Trim();
					}
					header = request.Headers["X-Forwarded-Host"];
					if (header != null)
					{
						string h = header.Value.Split(new char[] { ',' })[0].Trim();
						if (h.Contains(":"))
						{
							int p = h.LastIndexOf(":");
							int result;
							if (int.TryParse(h.Substring(p + 1), out result))
							{
								host = h.Substring(0, p);
								port = result;
								portOverriden = true;
							}
							else
							{
								host = h;
							}
						}
						else
						{
							host = h;
						}
					}
				}

				url = new UriBuilder(request.Url);
				url.Scheme = scheme;
				url.Host = host;
				// An explicit forwarded port wins. If only the scheme changed, the port is reset
				// to -1 so UriBuilder uses the new scheme's default, and https does not keep port
				// 80.
				if (portOverriden)
				{
					url.Port = port;
				}
				else if (scheme != request.Url.Scheme)
				{
					url.Port = -1;
				}

				return url.Uri;
			}
			catch
			{
				// Any parsing or UriBuilder failure falls back to the request URL unchanged.
				return request.Url;
			}
		}

		/// <summary>
		/// Reads the recording path from the current plugin settings on every access.
		/// </summary>
		public string RecordingPath
		{
			get
			{
				return PluginSettings.RecordingPath;
			}
		}
		#endregion
	}

	#endregion
}
