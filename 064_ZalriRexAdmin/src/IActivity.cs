/*
 * Exposes an activity's configuration for reading: its identity and campaign, media type, queue
 * and pre/postprocessors, scripts, wrap-up, recording, transcription, qualification and
 * address-book settings, skills and languages. Several settings appear twice, as a raw int and as
 * a typed value, such as ScreenRecordingValue and ScreenRecording or AddressBookOptionsValue and
 * AddressBookOptions. Nothing in the interface forces the two forms to agree.
 */
using System;
using System.Xml;
using Belnolia.Client;

namespace ZalriRex.Admin
{
	public interface IActivity
	{
		string		Id					{get;}
		string		CampaignId			{get;}
		bool		Active				{get;}			
		string		PluginsSettings		{get;}		
		string		Description			{get;}	
		int			MediaType			{get;}
		string		PreprocessorId		{get;}		
		string		PostprocessorId		{get;}	
		/// <summary>
		/// The queue, preprocessor and postprocessor are each offered both as an id string and as
		/// an object. This interface does not require the two to match.
		/// </summary>
		string		QueueId				{get;}		
		string		WaitResource		{get;}	
		Queue		Queue				{get;}			
		Preprocessor Preprocessor		{get;}	
		Preprocessor Postprocessor		{get;}	
		Preprocessor PredefinedScript	{get;}
		MediaType	Type				{get;}				
		string		GroupKey			{get;}				
		string		Script				{get;}				
		string		ScriptId			{get;}				
		string		ScriptParams		{get;}				
		string		CreatorId			{get;}				
		string		LastModifiedBy		{get;}				
		DateTime	CreationDate		{get;}
		/// <summary>
		/// This is the only member with a setter; every other member can only be read through this
		/// interface.
		/// </summary>
		DateTime	LastModification	{get;set;}
		Qualification Qualification		{get;}
		string[]	QualificationsExclusionList		{get;}
		XmlDocument DataSources			{get;}
		int			AutoReadyDelay		{get;}
		/// <summary>
		/// It is nullable, unlike WrapupTime, so an implementation can report that no value is set
		/// instead of choosing true or false.
		/// </summary>
		Boolean?	WrapupExtendable	{get;}
		int			WrapupTime			{get;}
		int			PostWrapupOptionsValue	{get;}
		PostWrapupOption	AllowedPostWrapupOptions	{get;}	
		PostWrapupOption	DeniedPostWrapupOptions		{get;}	
		int			ScreenRecordingValue		{get;}
		ScreenRecorderMode	ScreenRecording				{get;}	
		int			AutomaticTranscriptionBehaviorValue	{get;}
		AutomaticTranscriptionBehavior AutomaticTranscriptionBehavior {get;}
		string TranscriptionRuleSet							{get;}
		/// <summary>
		/// It is nullable like WrapupExtendable, whereas ListenAllowed and QualificationRequired
		/// below are plain bools that always hold a value.
		/// </summary>
		Boolean?	AutomaticRecording	{get;}	
		Boolean		ListenAllowed		{get;}	
		Boolean		QualificationRequired {get;}		
		int			Lines				{get;}	
		int			TimeOffset			{get;}	
		int			KeepRecording		{get;}
		string		WorkflowId			{get;}	
		string		StatsOptions		{get;}	
		string		Owner				{get;}	
		string		PreprocessorParams	{get;}
		string		PostprocessorParams	{get;}
		string		MusicPrompt			{get;}
		string		HoldPrompt			{get;}
		string		WaitMusicProcessor	{get;}		
		int			RecordingPlaybackLevel	{get;}	
		int			DisableManualQualification {get;} 
		XmlDocument ProviderConfigSettings {get;}		
		string		BestCallbackActivity {get;}			
		int			AddressBookOptionsValue {get;}
		AddressBookOption AddressBookOptions {get;}
		string		AddressBookId {get;}
		string		Announce {get;}
		bool		IsCallbackNumberReadOnly {get;}  
		string		PluginId { get; }
		System.Collections.Generic.List<ActivitySkill>		ActivitySkills	{ get; }
		System.Collections.Generic.List<ActivityLanguage>	ActivityLanguages { get; }

		string		SupGroupKey			{get;}				
		XmlDocument ExternalData		{ get; }
	}
}
