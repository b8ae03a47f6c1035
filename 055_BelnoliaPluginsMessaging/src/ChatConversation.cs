/*
 * Keeps a process-wide registry of chat conversations and, for each one, its members, an
 * append-only event history and an optional text recording file. Joining with a welcome text,
 * leaving, speaking, sending client events, waiting and upload requests each create an event, most
 * of which are appended to the history with an index counted from 1. An event may also be written
 * as one line to the recording file, passed to the owning application, and sent to every member
 * that has a callback handler. Readers poll GetMyHistory from an index and get copies flagged
 * relative to themselves. Conversations enter the registry through NewConversation and leave it
 * through Dispose or DisposeConversation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Belnolia.Api.Models.Messaging;

using MessagingMessage = Belnolia.Api.Models.Messaging.MessagingMessage;

namespace Belnolia.Plugins.Messaging
{
   // Conversation d'un type Chat (par opposition à une voix ou à une routination)
   public partial class ChatConversation : MessagingConversation, IDisposable
   {
      // Application associée pour recevoir les évènements API
      HttpApplication m_Application;

      // Début de l'utilisation des membres
      SortedList<string, ConversationMemberInfo> m_Members = new SortedList<string, ConversationMemberInfo>();

      /// <summary>
      /// Events in the order they happened; an event's EventIndex is its position plus one, so the
      /// first stored event has index 1. Most writers lock this list, though the IsWaiting setter
      /// appends without a lock.
      /// </summary>
      List<ChatEvent> m_History = new List<ChatEvent>();
      /// <summary>
      /// Per reading session, the customer state last reported to it by
      /// GetCustomerIfTypingNotificationNeeded, so that a state is reported only when it changes.
      /// </summary>
      Dictionary<string, MemberState> m_NotifiedCustomerState = new Dictionary<string, MemberState>();

      // Fin de l'utilisation des membres

      // True quand la suppression est demandée
      bool m_Disposed;

      // ID de la conversation
      private string m_ConversationId;

      // Fichier d'enregistrement de l'historique
      private string m_RecordingFile;

      public bool HandledByAgent { get; set; }
      public string Language { get; set; }
      public ZalriRex.Admin.InboundActivity Activity { get; set; }

      // Dernière phase éventuelle du preprocessor
      public string PreprocessorIvrId { get; set; }


      /// <summary>
      /// Registry of live conversations keyed by conversation ID, shared by the whole process;
      /// every access locks the list itself.
      /// </summary>
      static SortedList<string, ChatConversation> m_Conversations = new SortedList<string, ChatConversation>();

      // Constructeur interne pour créer une conversation
      public static ChatConversation NewConversation(HttpApplication application, ZalriRex.Admin.InboundActivity activity)
      {
         // The constructor creates the GUID-based ID, so the conversation can be registered under
         // it right away.
         ChatConversation chat = new ChatConversation(application, activity);
         lock (m_Conversations)
         {
            // SortedList.Add throws if the key is already present.
            m_Conversations.Add(chat.ConversationId, chat);
         }
         return chat;
      }

      public static ChatConversation NewConversation(HttpApplication application, ZalriRex.Admin.InboundActivity activity, MessagingConversationCreate request)
      {
         // The constructor already copies threadId, endpoint, metadata and a start time; the
         // assignments below set them again, and notificationUri is set only here.
         ChatConversation chat = new ChatConversation(application, activity, request);
         chat.metadata = request;
         chat.startTime = DateTime.Now;
         chat.endpoint = request.endpoint;
         chat.threadId = request.threadId;
         chat.notificationUri = request.notificationUri;
         lock (m_Conversations)
         {
            m_Conversations.Add(chat.ConversationId, chat);
         }
         return chat;
      }

      // Méthode pour récupérer les conversations achar
      public static ChatConversation GetConversation(string conversationId)
      {
         ChatConversation chat = null;
         lock (m_Conversations)
         {
            m_Conversations.TryGetValue(conversationId, out chat);
         }
         return chat;
      }

      // Méthode pour une application externe qui ne devrait avoir qu'un seul message pump à la fois, dont l'application
      public static ChatConversation GetConversation(HttpApplication application, string conversationId)
      {
         ChatConversation chat = null;
         lock (m_Conversations)
         {
            m_Conversations.TryGetValue(conversationId, out chat);
         }
         // Returns null only when both the stored conversation and the caller have an application
         // and their IDs differ; if either side has no application, the conversation is returned.
         if (chat != null && chat.m_Application != null && application != null && chat.m_Application.ApplicationID != application.ApplicationID)
            return null;
         return chat;
      }

      // Termine une conversation par son ID
      public static void DisposeConversation(string conversationId)
      {
         ChatConversation chat = null;
         lock (m_Conversations)
         {
            if (m_Conversations.TryGetValue(conversationId, out chat))
            {
               // Removing from the registry before disposing means Dispose later finds no entry
               // and skips its own removal.
               m_Conversations.Remove(conversationId);
            }
         }
         if (chat != null)
            chat.Dispose();
      }


      // Retourne les Conversations en cours
      public static ChatConversation[] Conversations
      {
         get
         {
            lock (m_Conversations)
            {
               // Copies the values into a new array under the lock, so callers get a snapshot that
               // later registry changes do not affect.
               ChatConversation[] conversations = new ChatConversation[m_Conversations.Count];
               m_Conversations.Values.CopyTo(conversations, 0);
               return conversations;
            }
         }
      }

      ChatConversation(HttpApplication application, ZalriRex.Admin.InboundActivity activity)
      {
         Activity = activity;
         m_Application = application;
         // Format "N" gives 32 hex digits without dashes; the same text is the registry key and
         // the recording file name.
         m_ConversationId = Guid.NewGuid().ToString("N");
         base.conversationId = this.m_ConversationId;

         // Recherche du répertoire destiné a recevoir les historique
         try
         {
            // Any failure while reading the recording path is swallowed and leaves m_RecordingFile
            // null, which turns off all recording for this conversation.
            string path = application.RecordingPath;
            if (!string.IsNullOrEmpty(path))
               m_RecordingFile = Path.Combine(path, m_ConversationId + ".txt");
         }
         catch { }
      }

      ChatConversation(HttpApplication application, ZalriRex.Admin.InboundActivity activity, MessagingConversationCreate request)
      {
         Activity = activity;
         m_Application = application;
         m_ConversationId = Guid.NewGuid().ToString("N");
         base.conversationId = this.m_ConversationId;
         base.threadId = request.threadId;
         base.endpoint = request.endpoint;
         base.metadata = request;
         // Unlike the two-argument constructor, this one starts the conversation in the connected
         // state.
         base.state = MessagingConversationState.connected;
         base.startTime = DateTime.Now;

         // Recherche du répertoire destiné a recevoir les historique
         try
         {
            string path = application.RecordingPath;
            if (!string.IsNullOrEmpty(path))
               m_RecordingFile = Path.Combine(path, m_ConversationId + ".txt");
         }
         catch { }
      }

      // Retourne l'ID de la conversation
      public string ConversationId
      {
         get { return m_ConversationId; }
      }

      public bool AddMember(string sessionId, string displayName)
      {
         // No agent ID, no welcome event, no callback handler and verbose output.
         return AddMember(sessionId, displayName, null, (string)null, null, true);
      }

      public bool AddMember(string sessionId, string displayName, string welcomeMessage)
      {
         return AddMember(sessionId, displayName, null, welcomeMessage, null, true);
      }

      // Ajoute un membre dans la conversation
      // Note: si session ID est déjà présent, le membre n'est pas ajouté
      // et false est renvoyé
      public bool AddMember(string sessionId, string displayName, string agentId, string welcomeMessage, ChatEventHandler eventHandler, bool verbose, Uri notificationUri = null)
      {
         ChatEvent joinEvent;
         List<ConversationMemberInfo> notifyTargets;
         // The whole join, including the welcome event and callbacks, runs under the member lock.
         lock (m_Members)
         {
            if (m_Members.ContainsKey(sessionId))
            {
               // On a duplicate session the conversation's member list is logged as
               // session/name/agent lines, through the application monitor when there is one and
               // otherwise to Trace, and the member is not replaced.
               StringBuilder sb = new StringBuilder();
               sb.Append(string.Format("Session {0} is already member of conversation {1}", sessionId, this.m_ConversationId));
               foreach (ConversationMemberInfo member in m_Members.Values)
               {
                  sb.AppendLine().Append("\t\t\t");
                  sb.Append(member.SessionId ?? "")
                     .Append("/")
                     .Append(member.DisplayName ?? "")
                     .Append('/')
                     .Append(member.AgentId ?? "");
               }
               if (this.m_Application != null)
                  m_Application.ChatMonitoring.Log(sb.ToString(), "messaging");
               else
                  Trace.WriteLine(sb.ToString(), "messaging");
               return false;
            }
            ConversationMemberInfo member_info = new ConversationMemberInfo(sessionId, displayName, eventHandler, verbose, notificationUri);
            member_info.AgentId = agentId;
            // The new member is added before the wait state is cleared below, so its handler also
            // receives the Activate event the setter sends.
            m_Members.Add(sessionId, member_info);

            // A member joining ends waiting; the IsWaiting setter then emits a Wait event with
            // empty content and an Activate event.
            if (this.IsWaiting)
               IsWaiting = false;

            // Without a welcome text nothing is recorded, stored or sent for the join.
            if (welcomeMessage != null)
            {
               if (m_RecordingFile != null)
               {
                  // Si l'enregistrement est demandé...
                  try
                  {
                     // Record format: milliseconds since the Unix epoch, numeric event type, agent
                     // ID, escaped display name, escaped text, then CRLF. For example, 1 second
                     // past the epoch is 10,000,000 ticks, which divided by 10000 gives 1000. The
                     // escape call percent-encodes commas and line breaks so they cannot split
                     // fields or records.
                     File.AppendAllText(m_RecordingFile, (DateTime.Now.ToUniversalTime().Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / 10000 + "," + ((int)ChatEventType.Say).ToString() + "," + (member_info.AgentId ?? "") + "," + Microsoft.JScript.GlobalObject.escape(member_info.DisplayName) + "," + Microsoft.JScript.GlobalObject.escape(welcomeMessage) + "\r\n");
                  }
                  catch (Exception ex)
                  {
                  }
               }
               // Si un message de reception d'un visiteur doit être envoyé
               joinEvent = new ChatEvent(ChatEventType.Say, member_info, null, new ChatEventContent(welcomeMessage));
               m_History.Add(joinEvent);

               // The index is read right after Add, so it equals the count including this event.
               joinEvent.EventIndex = m_History.Count; // m_History count a changé, possible only here
               if (this.m_Application != null)
                  m_Application.DispatchChatEvent(this, joinEvent);

               // The welcome event goes to every member with a handler, the new member included.
               notifyTargets = new List<ConversationMemberInfo>();
               foreach (ConversationMemberInfo mi in m_Members.Values)
               {
                  if (mi.EventHandler != null)
                     notifyTargets.Add(mi);
               }

               // Envoyer cette info maintenant

               foreach (ConversationMemberInfo target in notifyTargets)
               {
                  // Flags are reset for each target because one event object is shared; bit 2
                  // marks that the joining member is an agent.
                  joinEvent.Flags = 0;
                  if (!string.IsNullOrEmpty(member_info.AgentId))
                     joinEvent.Flags |= 2;

                  try
                  {
                     // A failing handler is ignored so the remaining members are still notified.
                     target.EventHandler(this.m_ConversationId, joinEvent);
                  }
                  catch { }
               }
            }
         }
         // True for every new session, whether or not a welcome event was sent.
         return true;
      }

      // Retourne l'interlocuteur qui a changé son status de frappe
      public ConversationMemberInfo GetCustomerIfTypingNotificationNeeded(string notifiedSessionId)
      {
         MemberState? notifiedState = null;
         if (m_NotifiedCustomerState.ContainsKey(notifiedSessionId))
         {
            notifiedState = m_NotifiedCustomerState[notifiedSessionId];
         }

         // The customer is the member whose session key equals the conversation ID; with no such
         // member nothing is reported.
         ConversationMemberInfo cust = GetMember(base.conversationId);

         if (cust != null)
         {

            // A reader with no recorded state always gets the customer once, and its current state
            // is stored. For example, Typing is reported, then another call while still Typing
            // returns null, and a change to Idle is reported again.
            if (notifiedState == null)
            {
               m_NotifiedCustomerState[notifiedSessionId] = cust.State;
               return cust;
            }

            if (notifiedState.Value != cust.State)
            {
               m_NotifiedCustomerState[notifiedSessionId] = cust.State;
               return cust;
            }
         }
         return null;
      }

      // Retourne les données d'un membre
      // Retourne null si le membre n'existe pas
      public ConversationMemberInfo GetMember(string sessionId)
      {
         ConversationMemberInfo member;
         lock (m_Members)
         {
            // Returns null on a missing session instead of throwing.
            if (!m_Members.TryGetValue(sessionId, out member))
               return null;
         }
         return member;
      }

      // Retourne les données d'un membre agent
      // Retourne null si le membre n'existe pas
      public ConversationMemberInfo GetFirstAgentMember()
      {
         ConversationMemberInfo member;
         lock (m_Members)
         {
            // Takes the first member, in the list's key order, with a non-empty agent ID; with no
            // such member FirstOrDefault yields a default pair whose Value is null.
            member = m_Members.FirstOrDefault(x => !String.IsNullOrEmpty(x.Value.AgentId)).Value;            
         }
         return member;
      }

      // Retire un membre de la discussion
      public void RemoveMember(ConversationMemberInfo member)
      {
         // Leaves with an empty message and notifies the remaining members.
         RemoveMember(member, null);
      }

      public void RemoveMember(ConversationMemberInfo member, string leaveMessage, bool sendNotifications = true)
      {
         ChatEvent leaveEvent = null;
         // The leave is recorded and stored whether or not the member is still in the list.
         lock (m_History)
         {
            if (m_RecordingFile != null)
            {
               // Si l'enregistrement est demandé...
               try
               {
                  File.AppendAllText(m_RecordingFile, (DateTime.Now.ToUniversalTime().Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / 10000 + "," + ((int)ChatEventType.Leave).ToString() + "," + (member.AgentId ?? "") + "," + Microsoft.JScript.GlobalObject.escape(member.DisplayName) + "," + Microsoft.JScript.GlobalObject.escape(leaveMessage ?? "") + "\r\n");
               }
               catch (Exception ex)
               {
               }
            }
            // A null leave message is stored as empty text, matching the recorded line.
            leaveEvent = new ChatEvent(ChatEventType.Leave, member, null, new ChatEventContent(leaveMessage ?? ""));
            m_History.Add(leaveEvent);

            leaveEvent.EventIndex = m_History.Count; // m_History count a changé, possible only here
            if (this.m_Application != null)
               m_Application.DispatchChatEvent(this, leaveEvent);
         }

         lock (m_Members)
         {
            // Removed before notifying, so the leaving member's own handler is not called.
            m_Members.Remove(member.SessionId);
         }
         // Notifier tous les membres de cet évènement (si les handlers de callback sont disponibles)
         if (sendNotifications)
         {
            List<ConversationMemberInfo> notifyTargets = new List<ConversationMemberInfo>();
            foreach (ConversationMemberInfo mi in m_Members.Values)
            {
               if (mi.EventHandler != null)
                  notifyTargets.Add(mi);
            }
            foreach (ConversationMemberInfo target in notifyTargets)
            {
               // Bit 2 marks that the leaving member is an agent; it is reset per target because
               // all targets share the event.
               leaveEvent.Flags = 0;
               if (!string.IsNullOrEmpty(member.AgentId))
                  leaveEvent.Flags |= 2;

               try
               {
                  target.EventHandler(this.m_ConversationId, leaveEvent);
               }
               catch { }
            }
         }
      }

      public IList<ConversationMemberInfo> Members
      {
         get
         {
            lock (m_Members)
            {
               // Returns the sorted list's values collection itself, not a copy.
               return m_Members.Values;
            }
         }
      }

      // Conversation en attente de connexion ?
      private bool m_IsWaiting;

      // Message d'attente annoncé
      private string m_WaitMessage;

      // Annonce un message en réponse au SetWaitMessage
      public bool IsWaiting
      {
         get
         {
            return m_IsWaiting;
         }
         set
         {
            // Only a real change of state emits events; setting the same value again does nothing.
            if (m_IsWaiting != value)
            {
               m_IsWaiting = value;

               // Entering the wait state records and stores a Wait event carrying the wait text
               // and passes it to the application, without calling member handlers.
               if (m_IsWaiting)
               {
                  // Si le visiteur doit attendre
                  if (m_RecordingFile != null)
                  {
                     // Si l'enregistrement est demandé...
                     try
                     {
                        // The agent field is left empty and the display name is the escape of an
                        // empty string.
                        File.AppendAllText(m_RecordingFile, (DateTime.Now.ToUniversalTime().Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / 10000 + "," + ((int)ChatEventType.Wait).ToString() + ",," + Microsoft.JScript.GlobalObject.escape("") + "," + Microsoft.JScript.GlobalObject.escape(m_WaitMessage) + "\r\n");
                     }
                     catch (Exception ex)
                     {
                     }
                  }
                  ChatEvent waiEvent = new ChatEvent(ChatEventType.Wait, null, null, new ChatEventContent(m_WaitMessage));
                  m_History.Add(waiEvent);

                  waiEvent.EventIndex = m_History.Count; // m_History count a changé, possible only here
                  if (this.m_Application != null)
                     m_Application.DispatchChatEvent(this, waiEvent);
               }
               else
               {
                  // Leaving the wait state stores a Wait event with empty content, which ends the
                  // wait, and then an Activate event carrying the previous wait text.
                  ChatEvent waiEvent = new ChatEvent(ChatEventType.Wait, null, null, new ChatEventContent(""));
                  m_History.Add(waiEvent);

                  waiEvent.EventIndex = m_History.Count; // m_History count a changé, possible only here
                  if (this.m_Application != null)
                     m_Application.DispatchChatEvent(this, waiEvent);

                  waiEvent = new ChatEvent(ChatEventType.Activate, null, null, new ChatEventContent(m_WaitMessage));
                  m_History.Add(waiEvent);

                  waiEvent.EventIndex = m_History.Count; // m_History count a changé, possible only here
                  if (this.m_Application != null)
                     m_Application.DispatchChatEvent(this, waiEvent);

                  // Notifier les invités !
                  foreach (ConversationMemberInfo member in m_Members.Values)
                  {
                     // Only the Activate event goes to member handlers; its flags are not reset
                     // here.
                     if (member.EventHandler != null)
                     {
                        try
                        {
                           member.EventHandler(this.m_ConversationId, waiEvent);
                        }
                        catch { }
                     }
                  }
               }
            }
         }
      }

      // Envoie un message de conversation
      public bool Say(ConversationMemberInfo member, int sequence, MessagingMessage.MessagingTextContentPayload content)
      {
         // Vérifier que le message est envoyé dans la séquence adéquate et qu'il a une valeur
         if (sequence > member.LastTransmit || sequence < 0)
         {
            // Si on l'envoie de l'autre sens, accepter de recommencer la séquence
            member.LastTransmit = sequence;

            // The message was accepted only if its sequence is above the member's last one or
            // negative; a negative value restarts the count. For example, with LastTransmit 3 a
            // resend with 3 is dropped, while -1 is accepted and lets 0 follow. A dropped or empty
            // message still returns true.
            if (content != null)
            {
               // Stocker le message dans l'historique de la conversation
               lock (m_History)
               {
                  if (m_RecordingFile != null)
                  {
                     // Si l'enregistrement est demandé...
                     try
                     {
                        // A null text is recorded as empty; attachments are not written to the
                        // recording.
                        File.AppendAllText(m_RecordingFile, (DateTime.Now.ToUniversalTime().Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / 10000 + "," + ((int)ChatEventType.Say).ToString() + "," + (member.AgentId ?? "") + "," + Microsoft.JScript.GlobalObject.escape(member.DisplayName) + "," + Microsoft.JScript.GlobalObject.escape(content.text ?? "") + "\r\n");
                     }
                     catch (Exception ex)
                     {
                     }
                  }

                  ChatEvent sayEvent = new ChatEvent(ChatEventType.Say, member, null, new ChatEventContent(content.text, content.attachment?.fileUrl, content.attachment?.fileName, content.attachment?.mimeType, content.attachment?.fileId));
                  // Process bot message flags
                  if (member.SessionId == "bot")
                  {
                     // Bit 16 marks the bot session and bit 32 the assistant session; both are set
                     // before storing, so the stored event keeps them for later history reads.
                     sayEvent.Flags |= 16;
                  }
                  else if (member.SessionId == "assistant")
                  {
                     sayEvent.Flags |= 32;
                  }
                  m_History.Add(sayEvent);

                  sayEvent.EventIndex = m_History.Count; // m_History count a changé, possible only here
                  // The stored event keeps its flags; the copy made here is what the application
                  // and the members receive.
                  sayEvent = new ChatEvent(sayEvent); // to release bot message flags
                  if (this.m_Application != null)
                     m_Application.DispatchChatEvent(this, sayEvent);

                  // Envoyer cette info à tous les participants et à l'application
                  List<ConversationMemberInfo> notifyTargets = new List<ConversationMemberInfo>();
                  // Notifier tous les membres de cet évènement (si les handlers de callback sont disponibles)
                  foreach (ConversationMemberInfo mi in m_Members.Values)
                  {
                     if (mi.EventHandler != null)
                        notifyTargets.Add(mi);
                  }
                  foreach (ConversationMemberInfo target in notifyTargets)
                  {
                     // Bit 2 marks that the sender is an agent, reset for each target because the
                     // copy is shared.
                     sayEvent.Flags = 0;
                     if (!string.IsNullOrEmpty(member.AgentId))
                        sayEvent.Flags |= 2;

                     // When the attachment has a file ID, members get only the text and that ID,
                     // without the URL, name or MIME type; the stored event keeps the full
                     // content.
                     if (!String.IsNullOrEmpty(content.attachment?.fileId))
                        sayEvent.Content = new ChatEventContent(content.text, null, null, null, content.attachment.fileId);

                     try
                     {
                        target.EventHandler(this.m_ConversationId, sayEvent);
                     }
                     catch { }
                  }
               }
            }
         }
         // Always true, even when the message was dropped as a repeat.
         return true;
      }

      // Envoie un évènement client à tous les autres participants à la conversation
      public bool NotifyEvent(ConversationMemberInfo member, int sequence, ChatEventType eventType, object eventData = null)
      {
         // The same sequence rule as Say filters repeated events from one member.
         if (sequence > member.LastTransmit || sequence < 0)
         {
            // Si on l'envoie de l'autre sens, accepter de recommencer la séquence
            member.LastTransmit = sequence;

            // Stocker l'event dans l'historique de la conversation
            lock (m_History)
            {
               ChatEvent notifyingEvent = new ChatEvent(eventType, member, null, null);
               if (eventData != null)
                  notifyingEvent.Data = eventData;

               switch (eventType)
               {
                  // State and Leave events are not kept in the history; they get the index the
                  // next stored event would take. For example, with 7 stored events a State event
                  // gets index 8, and so does the next stored event.
                  case ChatEventType.State:
                  case ChatEventType.Leave:
                     notifyingEvent.EventIndex = m_History.Count + 1;
                     break;

                  default:
                     // Any other event type is stored and numbered like the other events.
                     m_History.Add(notifyingEvent);
                     notifyingEvent.EventIndex = m_History.Count;
                     break;
               }

               if (this.m_Application != null)
                  m_Application.DispatchChatEvent(this, notifyingEvent);

               // Envoyer cette info
               List<ConversationMemberInfo> notifyTargets = new List<ConversationMemberInfo>();
               // Notifier tous les membres de cet évènement (si les handlers de callback sont disponibles)
               foreach (ConversationMemberInfo mi in m_Members.Values)
               {
                  if (mi.EventHandler != null)
                     notifyTargets.Add(mi);
               }
               foreach (ConversationMemberInfo target in notifyTargets)
               {
                  // Bit 2 marks that the sender is an agent; the event object is shared, so flags
                  // are reset per target.
                  notifyingEvent.Flags = 0;
                  if (!string.IsNullOrEmpty(member.AgentId))
                     notifyingEvent.Flags |= 2;
                  try
                  {
                     target.EventHandler(this.m_ConversationId, notifyingEvent);
                  }
                  catch { }
               }
            }
         }
         return true;
      }


      /// <summary>
      /// If the conversation is already waiting, the setter sees no change, so the new text is kept
      /// but no event is emitted until the next wait starts.
      /// </summary>
      public void SetWaitMessage(string message)
      {
         m_WaitMessage = message;
         IsWaiting = true;
      }

      // Retourne l'historique postérieur à un index fourni
      public ChatEvent[] GetMyHistory(string sessionId, int fromIndex)
      {
         // Only current members may read the history; an unknown session gets null.
         ConversationMemberInfo notifyingMember = null;
         lock (m_Members)
         {
            if (!m_Members.TryGetValue(sessionId, out notifyingMember))
               return null;
         }

         // Si rien à renvoyer, retourner null
         if (fromIndex >= m_History.Count)
            return null;
         // A negative index means read from the start; an index at or past the count returns null.
         // For example, with 5 events and fromIndex 3, positions 3 and 4 are copied, which carry
         // EventIndex 4 and 5.
         if (fromIndex < 0)
            fromIndex = 0;

         lock (m_History)
         {
            ChatEvent[] copy = new ChatEvent[m_History.Count - fromIndex];
            m_History.CopyTo(fromIndex, copy, 0, m_History.Count - fromIndex);
            for (var i = 0; i < copy.Length; i++)
            {
               // The flags are computed per reader: bit 1 means sent by the reader, 2 sent by an
               // agent, 4 addressed to the reader, 8 addressed to an agent, and 16 or 32 sent by
               // the bot or the assistant. Array.CopyTo copies references, so each event is copied
               // first and these flags stay off the stored events.
               copy[i] = new ChatEvent(copy[i]);
               // Flags are rebuilt from scratch, so bot bits stored by Say are set again below
               // from the sender.
               copy[i].Flags = 0;

               // A qui appartient le message ?
               if (copy[i].From != null && copy[i].From.SessionId == sessionId)
                  copy[i].Flags |= 1;
               if (copy[i].From != null && !string.IsNullOrEmpty(copy[i].From.AgentId))
                  copy[i].Flags |= 2;
               if (copy[i].To != null && copy[i].To.SessionId == sessionId)
                  copy[i].Flags |= 4;
               if (copy[i].To != null && !string.IsNullOrEmpty(copy[i].To.AgentId))
                  copy[i].Flags |= 8;

               // Process bot message
               if (copy[i].From != null && copy[i].From.SessionId == "bot")
               {
                  copy[i].Flags |= 16;
               }
               else if (copy[i].From != null && copy[i].From.SessionId == "assistant")
               {
                  copy[i].Flags |= 32;
               }

               // Process bot handover
               if (copy[i].EventType == ChatEventType.Summary)
               {
                  // Summary events are shown as sent by the reader, and their content is rebuilt
                  // from Data when that is a string, otherwise from null.
                  copy[i].Flags |= 1;
                  copy[i].Content = new ChatEventContent(copy[i].Data as string);
               }
            }
            return copy;
         }
      }

      // Copie l'historique d'une autre conversation
      public int CopyHistory(ChatConversation source)
      {
         // This conversation's history is locked first, then the source's.
         lock (m_History)
         {
            lock (source.m_History)
            {
               foreach (ChatEvent ce in source.m_History)
               {
                  // Each copied event is a new object renumbered to its position here, so the
                  // source's events and indexes are left untouched.
                  ChatEvent item = new ChatEvent(ce);
                  m_History.Add(item);
                  item.EventIndex = m_History.Count;
               }
            }
            // Returns the new total count, which is also the index of the last copied event.
            return m_History.Count;
         }
      }

      public void Dispose()
      {
         // The flag makes repeated calls do nothing.
         if (!this.m_Disposed)
         {
            m_Disposed = true;
            GC.SuppressFinalize(this);

            // Removes the entry only if it is still present, which covers disposal both directly
            // and through DisposeConversation.
            lock (m_Conversations)
            {
               if (m_Conversations.ContainsKey(m_ConversationId))
                  m_Conversations.Remove(m_ConversationId);
            }
         }
      }

      /// <summary>
      /// Passes the hangup with this conversation to the application, which must be set.
      /// </summary>
      public void AgentHangup(string agentId, string byeMessage)
      {
         m_Application.AgentHangup(this, agentId, byeMessage);
      }


      // Retourne l'URL & Data pour le mécanisme d'upload de fichiers
      public string GetUploadUrlInfoAsJsonString(ConversationMemberInfo member, string fileName, string mimeType, long fileSize)
      {
         try
         {
            // The upload request is stored in the history like other events, though it is sent
            // only to the application, not to member handlers.
            ChatEvent uploadInfoEvt = new ChatEvent(ChatEventType.UploadRequest, member, null, null);
            uploadInfoEvt.Data = new Dictionary<string, object>()
            {
               { "fileName", fileName },
               { "mimeType", mimeType },
               { "fileSize", fileSize }
            };

            lock (m_History)
            {
               m_History.Add(uploadInfoEvt);

               uploadInfoEvt.EventIndex = m_History.Count; // m_History count a changé, possible only here
               // The event stays in the history even if the send below fails or no application is
               // set.
               uploadInfoEvt.Flags = 0;
               try
               {
                  // The JSON string returned by the application is passed straight to the caller.
                  if (this.m_Application != null)
                     return m_Application.SendChatEvent(m_ConversationId, uploadInfoEvt);
               }
               catch
               {
               }
            }
         }
         catch (Exception ex)
         {
            Trace.WriteLine(ex.ToString());
         }
         // Null when there is no application or any step threw.
         return null;
      }

      // Données d'un membre de la conversation
      public class ConversationMemberInfo
      {
         public string SessionId;
         public string DisplayName;
         public int LastHistory;
         public string AgentId;
         public ChatEventHandler EventHandler;
         public Uri NotificationUri;
         public MemberState State;
         /// <summary>
         /// Starts at -1 so that sequence 0 is the first one Say and NotifyEvent accept.
         /// </summary>
         public int LastTransmit = -1;
         /// <summary>
         /// Defaults to true; the constructor always overwrites it with the given value.
         /// </summary>
         public bool Verbose = true;

         public ConversationMemberInfo(string sessionId, string displayName, ChatEventHandler eventHandler, bool verbose, Uri notificationUri = null)
         {
            SessionId = sessionId;
            DisplayName = displayName;
            EventHandler = eventHandler;
            Verbose = verbose;
            NotificationUri = notificationUri;
         }
      }
   }
}
