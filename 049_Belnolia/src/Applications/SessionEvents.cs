using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.JScript;
using ZalriRex.ApplicationServer;
using Belnolia.Client;

namespace Belnolia.Applications
{
	/// <summary>
	/// The kind of a session event, its first field. 0 is the action-state event that
	/// ClientApp.EnableAction* sends ("0,command code,enabled,active").
	/// </summary>
	public enum SessionEventCodes
	{
		ActionState = 0,
		ClientState,
		ContactState,
		ContactData,
		ContactOffered,
		ContactWithdrawn,
		AgentWarning,
		AgentProgress,
		AgentTeamsChanged,
		AgentMessage,
		AgentForcePause,
		AgentOOBInfo,
		AgentDialInfo,
		AgentQueueState,
		Supervision,
		TranscriptionProgress,
		ContactRecordingState,
		SoftphoneRingback,
		ChatSpyMessage,
		Watch,
		ViewServerOperation,
		SelectionRelatedCommands,
	}

	/// <summary>
	/// An event sent to an agent session: its code, then its fields, formatted by BaseSessionEvent
	/// (in plain text "sequence,code,field,..."). Free texts and lists are escaped, so a field holds
	/// no comma.
	/// </summary>
	internal abstract class ClientSessionEvent : BaseSessionEvent
	{
		protected readonly object[] Fields;

		protected ClientSessionEvent(object[] fields) : base(fields)
		{
			Fields = fields;
		}

		protected static object[] Make(SessionEventCodes code, params object[] fields)
		{
			var all = new object[fields.Length + 1];
			all[0] = ((int)code).ToString();
			Array.Copy(fields, 0, all, 1, fields.Length);
			return all;
		}

		protected static string Text(string text)
		{
			return text == null ? string.Empty : GlobalObject.escape(text);
		}

		protected static string List(IEnumerable<string> items)
		{
			return items == null ? string.Empty : string.Join("|", items.Select(Text));
		}

		protected static string Flag(bool value)
		{
			return value ? "1" : "0";
		}
	}

	/// <summary>The agent's state as the client shows it (AgentsStateCode) and the pause code.</summary>
	internal class ClientStateEvent : ClientSessionEvent
	{
		public ClientStateEvent(AgentsStateCode state, string pauseCodeId)
			: base(Make(SessionEventCodes.ClientState, (int)state, pauseCodeId)) { }
	}

	/// <summary>A contact's id, media, state and hold, conference and recording flags.</summary>
	internal class ContactStateEvent : ClientSessionEvent
	{
		public ContactStateEvent(ContactInfo contact)
			: base(Make(SessionEventCodes.ContactState, contact.Id, contact.Media, contact.State, Flag(contact.OnHold), Flag(contact.IsConference), Flag(contact.IsRecording))) { }
	}

	/// <summary>The contact's data as "Id=..&amp;Media=..&amp;key=escaped value" (ContactInfo.ToString).</summary>
	internal class ContactDataEvent : ClientSessionEvent
	{
		public ContactDataEvent(string contactData)
			: base(Make(SessionEventCodes.ContactData, contactData)) { }
	}

	/// <summary>A contact offered to the agent (popup), in the ContactDataEvent form.</summary>
	internal class ContactOfferedEvent : ClientSessionEvent
	{
		public ContactOfferedEvent(string contactData)
			: base(Make(SessionEventCodes.ContactOffered, contactData)) { }
	}

	/// <summary>The offer is over: "Id=contact".</summary>
	internal class ContactWithdrawnEvent : ClientSessionEvent
	{
		public ContactWithdrawnEvent(string contactData)
			: base(Make(SessionEventCodes.ContactWithdrawn, contactData)) { }
	}

	/// <summary>A warning: its code, a format text and the format's arguments.</summary>
	internal class AgentWarningEvent : ClientSessionEvent
	{
		public AgentWarningEvent(WarningCodes code, params string[] text)
			: base(Make(SessionEventCodes.AgentWarning, new object[] { (int)code }.Concat((text ?? new string[0]).Select(Text)).ToArray())) { }
	}

	/// <summary>A countdown shown by the client: the command it belongs to, its text, the current and
	/// the last value and their unit (-1, -1 ends it).</summary>
	internal class AgentProgressEvent : ClientSessionEvent
	{
		public AgentProgressEvent(string command, string description, int value, int maxValue, string units)
			: base(Make(SessionEventCodes.AgentProgress, command, Text(description), value, maxValue, units)) { }
	}

	/// <summary>The agent's teams, one field each: "teamId=active:escaped description".</summary>
	internal class AgentTeamsChangedEvent : ClientSessionEvent
	{
		public AgentTeamsChangedEvent(TeamCollection teams)
			: base(Make(SessionEventCodes.AgentTeamsChanged, teams.Select(t => (object)(t.TeamId + "=" + Flag(t.Active) + ":" + Text(t.Description))).ToArray())) { }
	}

	/// <summary>A message from another agent: its type, sender id and name, receiver id and name, text.</summary>
	internal class AgentMessageEvent : ClientSessionEvent
	{
		public AgentMessageEvent(MessageType type, string fromId, string fromText, string toId, string toText, string message)
			: base(Make(SessionEventCodes.AgentMessage, (int)type, fromId, Text(fromText), toId, Text(toText), Text(message))) { }
	}

	/// <summary>The agent was forced to pause: the reason, its code and whether the client shows it.</summary>
	internal class AgentForcePauseEvent : ClientSessionEvent
	{
		public AgentForcePauseEvent(string message, int code, bool notify)
			: base(Make(SessionEventCodes.AgentForcePause, Text(message), code, Flag(notify))) { }
	}

	/// <summary>Out-of-band information for the agent (@@OOBInfo).</summary>
	internal class AgentOOBInfoEvent : ClientSessionEvent
	{
		public AgentOOBInfoEvent(string info)
			: base(Make(SessionEventCodes.AgentOOBInfo, Text(info))) { }
	}

	/// <summary>What is being dialled: "destination,cleaned destination,contact display id,dnis", escaped.</summary>
	internal class AgentDialInfoEvent : ClientSessionEvent
	{
		public AgentDialInfoEvent(string dialInfo)
			: base(Make(SessionEventCodes.AgentDialInfo, dialInfo)) { }
	}

	/// <summary>The agent's queues: "count,visible,suspended".</summary>
	internal class AgentQueueStateEvent : ClientSessionEvent
	{
		public AgentQueueStateEvent(string queueState)
			: base(Make(SessionEventCodes.AgentQueueState, queueState)) { }
	}

	/// <summary>
	/// Supervision data of a source ("Type_id"): its removal (no more field), its parameters, or
	/// one data key and its values. Each supervisor session gets its own copy.
	/// </summary>
	internal class SupervisionEvent : ClientSessionEvent
	{
		public SupervisionEvent(string sourceId)
			: base(Make(SessionEventCodes.Supervision, sourceId)) { }

		public SupervisionEvent(string sourceId, string[] parameters)
			: base(Make(SessionEventCodes.Supervision, sourceId, string.Empty, List(parameters))) { }

		public SupervisionEvent(string sourceId, string dataKey, string[] data)
			: base(Make(SessionEventCodes.Supervision, sourceId, dataKey, List(data))) { }

		public SupervisionEvent(SupervisionEvent other)
			: base((object[])other.Fields.Clone()) { }
	}

	/// <summary>The progress of a transcription: started, failed or completed, with its data.</summary>
	internal class TranscriptionProgressEvent : ClientSessionEvent
	{
		public TranscriptionProgressEvent(string transcriptionId, string contactId, string recordingId)
			: base(Make(SessionEventCodes.TranscriptionProgress, "Started", transcriptionId, contactId, recordingId)) { }

		public TranscriptionProgressEvent(string transcriptionId, string message)
			: base(Make(SessionEventCodes.TranscriptionProgress, "Failed", transcriptionId, Text(message))) { }

		public TranscriptionProgressEvent(string transcriptionId, string transcription, string details, string score, string followUp, string summary, string tags)
			: base(Make(SessionEventCodes.TranscriptionProgress, "Completed", transcriptionId, Text(transcription), Text(details), Text(score), Text(followUp), Text(summary), Text(tags))) { }
	}

	/// <summary>A contact's recording: recording or not, suspended, cancelled, the file and its maximum.</summary>
	internal class ContactRecordingStateEvent : ClientSessionEvent
	{
		public ContactRecordingStateEvent(string contactId, bool recording, bool suspended, bool cancelled, string file, int maxValue)
			: base(Make(SessionEventCodes.ContactRecordingState, contactId, Flag(recording), Flag(suspended), Flag(cancelled), Text(file), maxValue)) { }
	}

	/// <summary>The softphone plays (or stops) the ringback tone.</summary>
	internal class SoftphoneRingbackEvent : ClientSessionEvent
	{
		public SoftphoneRingbackEvent(bool play)
			: base(Make(SessionEventCodes.SoftphoneRingback, Flag(play))) { }
	}

	/// <summary>A chat message seen by a spying supervisor.</summary>
	internal class ChatSpyMessageEvent : ClientSessionEvent
	{
		public ChatSpyMessageEvent(int kind, string conversationId, string from, int sequence, string message)
			: base(Make(SessionEventCodes.ChatSpyMessage, kind, conversationId, Text(from), sequence, Text(message))) { }
	}

	/// <summary>To an agent's client: a supervisor starts or stops watching it, with the add-ons to
	/// show and their parameters.</summary>
	internal class Watch : ClientSessionEvent
	{
		public Watch(bool start, string[] addons, string[] parameters)
			: base(Make(SessionEventCodes.Watch, Flag(start), List(addons), List(parameters))) { }
	}

	/// <summary>To a client: viewing the screen of another one starts or stops (supervisor id,
	/// start, parameters, the server add-ons).</summary>
	internal class ViewServerOperation : ClientSessionEvent
	{
		public ViewServerOperation(string supervisorId, bool start, string[] parameters, string[] addons)
			: base(Make(SessionEventCodes.ViewServerOperation, supervisorId, Flag(start), List(parameters), List(addons))) { }
	}

	/// <summary>The commands a supervisor may run on the selected object, "label,command[,target]"
	/// each (the label escaped), joined by '|'.</summary>
	internal class SelectionRelatedCommands : ClientSessionEvent
	{
		public SelectionRelatedCommands(string objectId, List<string> commands)
			: base(Make(SessionEventCodes.SelectionRelatedCommands, objectId, string.Join("|", commands))) { }
	}
}
