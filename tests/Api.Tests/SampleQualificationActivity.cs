using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using Belnolia.Api;
using Belnolia.Api.Models;
using Belnolia.Api.Realtime.Models;

namespace Api.Tests
{
    /// <summary>
    /// A qualification workflow as a customer writes one: the contact is retried after the manifest's
    /// "retryMinutes", and the memo tells the customer and the settings' mode.
    /// </summary>
    public class SampleQualificationActivity : AgentQualificationWorkflowActivity
    {
        public SampleQualificationActivity(NameValueCollection parameters) : base(parameters) { }

        protected override AgentQualificationAction Execute(AgentContactInfo contactInfo, AgentQualificationAction qualificationAction, IEnumerable<DynamicParameterValue> dynParams, XmlDocument settings)
        {
            qualificationAction.Action = QualificationActionType.RetryNotBefore;
            qualificationAction.RetryDelay = TimeSpan.FromMinutes(int.Parse(Parameters["retryMinutes"]));
            qualificationAction.Memo = contactInfo.CustomerId + "/" + settings?.DocumentElement?.GetAttribute("mode");
            return qualificationAction;
        }
    }
}
