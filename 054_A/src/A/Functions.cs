/*
 * Agenda extension functions that trace each call before serving it. The abstract base writes the
 * function name and every argument to the "Agenda" trace category, labelling each argument with
 * its declared parameter name. The appointments function runs that tracing first, then asks the
 * application for a week schedule. Subclasses supply the name through the base constructor and the
 * argument definitions through Parameters.
 */
using System;
using System.Text;
using Belnolia;
using Belnolia.Applications.AgentExtensions;


namespace A
{
    abstract class AgendaFunction : IExtensionFunction
    {
        string name;
        public abstract ExtensionParameter[] Parameters { get; }

        protected AgendaFunction(string name)
          : base()
        {
            this.name = name;
        }

        public virtual object Invoke(ZalriRex.ApplicationServer.IHttpSession session, IAgentInfo agentInfo, object[] parameters)
        {
            // Tracing errors are caught and traced, so logging never stops the call, and the base
            // always returns null.
            try
            {
                StringBuilder text = new StringBuilder();
                // Read once here because a subclass may build a new array on every get.
                ExtensionParameter[] definitions = Parameters;
                text.Append("<Function Name=\"").Append(Name).Append("\">");
                for (int index = 0; index < parameters.Length; index++)
                {
                    if (index > 0)
                    {
                        text.Append("<Param>");
                    }
                    // Arguments beyond the declared definitions are labelled by position, so a
                    // fourth argument with three definitions is written as 3.
                    if (index < definitions.Length)
                    {
                        text.Append(definitions[index].Name);
                    }
                    else
                    {
                        text.Append(index);
                    }
                    // A null argument is written as the literal text [null] rather than throwing.
                    text.Append("</Param>").Append(parameters[index] == null ? "[null]" : parameters[index].ToString());
                }
                System.Diagnostics.Trace.WriteLine(text.ToString(), "Agenda");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString(), "Agenda");
            }
            return null;
        }

        public virtual string Name
        {
            get
            {
                return this.name;
            }
        }
    }

    class GetAppointmentsFunction : AgendaFunction
    {
        CK application;

        /// <summary>
        /// The private constructor fixes the name, and only the internal one, which also takes the
        /// application, can be called from outside.
        /// </summary>
        GetAppointmentsFunction()
          : base("GetAppointments")
        {
        }
        internal GetAppointmentsFunction(CK application)
          : this()
        {
            this.application = application;
        }

        public override object Invoke(ZalriRex.ApplicationServer.IHttpSession session, IAgentInfo agentInfo, object[] parameters)
        {
            base.Invoke(session, agentInfo, parameters);
            // The casts follow the order of Parameters, so fewer than three arguments, or
            // arguments of other types, throw here after the call has been traced.
            return this.application.GetWeekSchedule(this.application.AdminAccess.GetAppointmentsContext((string)parameters[0]), (DateTime)parameters[1], (string)parameters[2], false);
        }

        public override ExtensionParameter[] Parameters
        {
            get
            {
                // A new array is built on every get.
                return new ExtensionParameter[]
                {
                    new ExtensionParameter(SimpleDataType.String, "contextId"), 
                    new ExtensionParameter(SimpleDataType.DateTime, "scheduleDate"), 
                    new ExtensionParameter(SimpleDataType.String, "areaId")
                };
            }
        }
    }
}
