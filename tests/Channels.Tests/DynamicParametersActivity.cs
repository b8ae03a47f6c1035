using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml;
using Belnolia.Api;
using Belnolia.Api.Models;
using Belnolia.Api.Realtime.Models;

namespace Channels.Tests
{
    /// <summary>
    /// A qualification workflow that writes the contact's dynamic parameters it is given (code=value (name)) to the
    /// file of its manifest's parameter "out".
    /// </summary>
    public class DynamicParametersActivity : AgentQualificationWorkflowActivity
    {
        public DynamicParametersActivity(NameValueCollection parameters) : base(parameters) { }

        protected override AgentQualificationAction Execute(AgentContactInfo contactInfo, AgentQualificationAction qualificationAction, IEnumerable<DynamicParameterValue> dynParams, XmlDocument settings)
        {
            File.WriteAllText(Parameters["out"], string.Join(";", dynParams.Select(p => p.ParameterCode + "=" + p.ParameterValue + " (" + p.ParameterName + ")")));
            return qualificationAction;
        }
    }
}
