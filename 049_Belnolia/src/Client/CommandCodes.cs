namespace Belnolia.Client
{
	/// <summary>
	/// The agent commands of the client protocol. An action named by one of these (case-insensitive,
	/// or by its number) is run through the agent's AgentStateMachine.StandardActions, and its number
	/// is the code of the action-state events ("0,code,enabled,active"). Values count up from zero in
	/// declaration order: new codes go at the end.
	/// </summary>
	public enum CommandCodes
	{
		WaitForCall,
		WaitForChat,
		WaitForMail,
		Ready,
		Pause,
		SearchMode,
		ContactPickup,
		PriorityPickup,
		StartScript,
		TerminateContact,
		SetQualification,
		Extend,
		ShowHistory,
		RequestAssistance,
		VoiceNewCall,
		VoicePersonalCall,
		VoiceTrialCall,
		VoiceConsultationCall,
		VoiceReconnectCall,
		VoiceRebootCall,
		VoiceFeedbackCall,
		VoiceHold,
		VoiceRetrieve,
		VoiceHangup,
		VoiceTransfer,
		VoiceForward,
		VoiceConference,
		VoiceRecord,
		VoiceListen,
		ForbidRecording,
		SuspendRecording,
		VoicemailListen,
		RecordingSelect,
		RecordingListen,
		LastConversationListen,
		Transcribe,
		ChatNewCall,
		ChatHold,
		ChatRetrieve,
		ChatHangup,
		ChatForward,
		ChatSpy,
		MailNewMail,
		MailReply,
		MailReplySender,
		MailForward,
		SupervisionSelect,
		ViewScreen,
		ExternalSpy,
		GetCallback,
		// The agent client's WrapupCommand (046) names the Extend command so.
		ExtendWrapup = Extend,
	}
}
