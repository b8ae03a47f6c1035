using System;
using System.Collections.Generic;

namespace Belnolia.Api
{
    /// <summary>
    /// Api service to invoke workflows
    /// </summary>
    public interface IWorkflowController
    {
        /// <summary>
        /// To invoke a workflow
        /// </summary>
        IDictionary<string, object> Invoke(Guid workflowId, WorkflowEventCodes handler, params object[] parameters);

        /// <summary>
        /// To invoke a workflow
        /// </summary>
        IDictionary<string, object> Invoke(string workflowId, WorkflowEventCodes handler, params object[] parameters);
    }

    /// <summary>
    /// Workflow Event Codes to use in parameters
    /// </summary>
    public enum WorkflowEventCodes
    {
        /// <summary>
        /// Parameters:
        /// * ImportRecord phone
        /// </summary>
        Admin_ImportRecord = 0,

        /// <summary>
        /// Parameters:
        /// * OutboundBeforeDial phone
        /// </summary>
        Dialer_OutboundBeforeDial,

        /// <summary>
        /// Parameters:
        /// * Agent
        /// * Session
        /// </summary>
        Agent_Qualification,

        /// <summary>
        /// The agent's qualification of a contact (the name the agent sessions use for Agent_Qualification).
        /// </summary>
        OnQualificationDone = Agent_Qualification,

        /// <summary>
        /// Parameters:
        /// * Activity code 1
        /// * Activity code 2
        /// * Activity code 3
        /// * Activity code 4
        /// * Activity code 5
        /// </summary>
        Dialer_WorkflowActivity,

        /// <summary>
        /// The models' name for Dialer_WorkflowActivity.
        /// </summary>
        Dialer_Unattended = Dialer_WorkflowActivity
    }
}
