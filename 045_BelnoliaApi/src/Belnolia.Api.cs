/*
 * Declares how callers reach workflows: an API manager exposes a workflow controller, whose Invoke
 * overloads run a workflow for one of four event codes.
 */
using System;
using System.Data.Odbc;
using System.Collections.Generic;
using System.Collections;

namespace Belnolia.Api
{
    public interface IApiManager
    {
        IWorkflowController WorkflowController { get; }
    }
    
    public enum WorkflowEventCodes
    {
        Admin_ImportRecord,
        Dialer_OutboundBeforeDial,
        Agent_Qualification,
        Dialer_Unattended
    }

    public interface IWorkflowController
    {
        /// <summary>
        /// Extra arguments pass as a params array, and results come back keyed by string.
        /// </summary>
        IDictionary<string, Object> Invoke(Guid workflowId, WorkflowEventCodes handler, params object[] parameters);
        IDictionary<string, Object> Invoke(String workflowId, WorkflowEventCodes handler, params object[] parameters);
    }
}
