using System.Activities;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using Belnolia.Api.Models;
using Belnolia.Api.Realtime.Models;

namespace Belnolia.Api
{
	/// <summary>
	/// Defines a code activity that receives the manifest parameters
	/// </summary>
	public abstract class ParametrizedCodeActivity : CodeActivity
	{
		/// <summary>
		/// Stays null when the parameterless constructor is used, so derived activities must allow
		/// for that.
		/// </summary>
		protected NameValueCollection Parameters;
		public ParametrizedCodeActivity(NameValueCollection parameters)
		{
			this.Parameters = parameters;
		}
		public ParametrizedCodeActivity()
			:base()
		{
			
		}
	}
	/// <summary>
	/// Defines a workflow that update Contact Namager actions
	/// </summary>
	public abstract class DialerWorkflowActivity : ParametrizedCodeActivity
	{
		/// <summary>
		/// The host fills these properties by matching parameter types, so each argument type must
		/// differ from the others.
		/// </summary>
		public InArgument<DialerContactInfo> ContactInfo { get; set;}
		public InArgument<IEnumerable<DynamicParameterValue>> DynamicParametersInfo { get; set;}
		
		/// <summary>
		/// Any incoming value is ignored. A new action carrying only ActionType is always written
		/// back.
		/// </summary>
		public InOutArgument<DialerContactAction> ContactAction { get; set; }

        public InArgument<string> Settings { get; set; }
		
		/// <summary>
		/// Performs the workflow and returns the dialer action type to apply
		/// </summary>
		/// <param name="contactInfo"></param>
		/// <returns></returns>
		protected abstract DialerActionType Execute(DialerContactInfo contactInfo, IEnumerable<DynamicParameterValue> dynParams, XmlDocument settings);
		
        public DialerWorkflowActivity() : base() { }
        public DialerWorkflowActivity(NameValueCollection parameters) : base(parameters) { }

		protected override void Execute(CodeActivityContext context)
		{
			// Retrieve inputs
			DialerContactInfo contactInfo = context.GetValue(ContactInfo);
			IEnumerable<DynamicParameterValue> dynParams = context.GetValue(DynamicParametersInfo);
			string settings = context.GetValue(Settings);
			DialerContactAction qualificationAction = new DialerContactAction();
            XmlDocument pSettings = null;
            // Execute receives null only when the settings text is null or empty. Malformed XML is
            // swallowed and still passes a document object, not null.
            if (!string.IsNullOrEmpty(settings))
            {
                try
                {
                    pSettings = new XmlDocument();
                    pSettings.LoadXml(settings);
                }
                catch
                {

                }
            }
			qualificationAction.ActionType = Execute(contactInfo, dynParams, pSettings);
			// Set current value
			context.SetValue(ContactAction, qualificationAction);
		}
	}
	
	/// <summary>
	/// Base for import workflows. The subclass decides the action type, and a new
	/// ImportContactsAction is always returned.
	/// </summary>
	public abstract class ImportRecordsWorkflowActivity : ParametrizedCodeActivity
	{
		
		public InOutArgument<ImportContactsInfo> ImportInfo { get; set;}
		/// <summary>
		/// As an OutArgument it is never filled by the host's type matching; it is only produced as
		/// an output.
		/// </summary>
		public OutArgument<ImportContactsAction> ImportAction { get; set; }
		
		public InArgument<IEnumerable<DynamicParameterValue>> DynamicParametersInfo { get; set;}
		
		public InArgument<string> Settings { get; set; }
		
		/// <summary>
		/// Performs the workflow and returns the import action type to apply
		/// </summary>
		/// <param name="importInfo"></param>
		/// <returns></returns>
		protected abstract ImportContactsActionType Execute(ImportContactsInfo importInfo, IEnumerable<DynamicParameterValue> dynParams, XmlDocument settings);

	    public ImportRecordsWorkflowActivity() : base() { }
        public ImportRecordsWorkflowActivity(NameValueCollection parameters) : base(parameters) { }

		protected override void Execute(CodeActivityContext context)
		{
			// Retrieve inputs
			ImportContactsInfo importInfo = context.GetValue(ImportInfo);
			IEnumerable<DynamicParameterValue> dynParams = context.GetValue(DynamicParametersInfo);
			string settings = context.GetValue(Settings);
			
			ImportContactsAction importAction = new ImportContactsAction();
            XmlDocument pSettings = null;
            // Same settings rule as the dialer activity: null only for empty text, and parse
            // errors are swallowed.
            if (!string.IsNullOrEmpty(settings))
            {
                try
                {
                    pSettings = new XmlDocument();
                    pSettings.LoadXml(settings);
                }
                catch
                {

                }
            }
			importAction.ActionType = Execute(importInfo, dynParams, pSettings);
			// Set current value
			context.SetValue(ImportAction, importAction);
		}
	}
	
	/// <summary>
	/// Defines a workflow that update Contact Namager actions
	/// </summary>
	public abstract class AgentQualificationWorkflowActivity : ParametrizedCodeActivity
	{
		public InArgument<AgentContactInfo> ContactInfo { get; set;}
		public InArgument<IEnumerable<DynamicParameterValue>> DynamicParametersInfo { get; set;}
		
		/// <summary>
		/// Using InOutArgument, since all previous actions are processed in a "cascade" loop by Contact Manager
		/// </summary>
		public InOutArgument<AgentQualificationAction> QualificationAction { get; set; }
		
		public InArgument<string> Settings { get; set; }
		
		/// <summary>
		/// Performs the workflow and returns the qualification action to apply
		/// </summary>
		/// <param name="contactInfo"></param>
		/// <returns></returns>
		protected abstract AgentQualificationAction Execute(AgentContactInfo contactInfo, AgentQualificationAction qualificationAction, IEnumerable<DynamicParameterValue> dynParams, System.Xml.XmlDocument settings);
		
        public AgentQualificationWorkflowActivity() : base() { }
        public AgentQualificationWorkflowActivity(NameValueCollection parameters) : base(parameters) { }

		protected override void Execute(CodeActivityContext context)
		{
			// Retrieve inputs
			AgentContactInfo contactInfo = context.GetValue(ContactInfo);
			IEnumerable<DynamicParameterValue> dynParams = context.GetValue(DynamicParametersInfo);
			string settings = context.GetValue(Settings);
			// Initialize ouput with passed parameter
			AgentQualificationAction qualificationAction = context.GetValue(QualificationAction);
            System.Xml.XmlDocument pSettings = null;
            if (!string.IsNullOrEmpty(settings))
            {
                try
                {
                    pSettings = new System.Xml.XmlDocument();
                    pSettings.LoadXml(settings);
                }
                catch
                {

                }
            }
			// The returned action replaces the incoming one, so the next workflow in the cascade
			// sees this result.
			qualificationAction = this.Execute(contactInfo, qualificationAction, dynParams, pSettings);
			// Set current value
			context.SetValue(QualificationAction, qualificationAction);
		}
	}	
}
