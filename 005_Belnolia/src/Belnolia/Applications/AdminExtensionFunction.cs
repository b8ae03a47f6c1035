/*
 * Exposes a pause/unpause switch for outbound activities as an admin extension function.
 * PopulateSupActions offers the requestor an action only if they hold supervisor power over the
 * activity. The action carries an escaped XML command with a "{0}" placeholder for the user. When
 * the action is invoked, the base class logs the call, then the derived class fills the
 * placeholder with the caller's agent ID and parses the XML. It saves the XML through the owning
 * application only if every element it holds is a permitted Paused update.
 */
using System;
using System.Collections.Generic;
using ZalriRex;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using Microsoft.JScript;
using System.Text;
using System.Xml;
using ZalriRex.Admin;
using Belnolia.Applications.AgentExtensions;

namespace Belnolia.Applications
{
    internal abstract class BaseExtensionFunction : IExtensionFunction3
    {
        private string m_Name;
        /// <summary>
        /// Looked up from AppDomain data on every access rather than cached, so it picks up
        /// whatever "Monitoring" value is current when logging happens.
        /// </summary>
        private IMonitoring Monitoring
        {
            get { return AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring; }
        }

        protected BaseExtensionFunction(string name)
        {
            m_Name = name;
        }

        public virtual object Invoke(IHttpSession session, IAgentInfo agentInfo, object[] parameters)
        {
            try
            {
                StringBuilder log = new StringBuilder();
                ExtensionParameter[] pi = Parameters;

                log.Append("Invoke ").Append(Name).Append(" ");

                for (int i = 0; i < parameters.Length; i++)
                {
                    if (i > 0) log.Append(", ");
                    // Arguments beyond the declared Parameters are labelled by index. For example,
                    // ["x", null] with one declared "operation" parameter logs "Invoke
                    // AdminExtensionFunction operation=x, 1=(null)".
                    if (i < pi.Length)
                        log.Append(pi[i].Name);
                    else
                        log.Append(i);
                    log.Append("=").Append(parameters[i] == null ? "(null)" : parameters[i].ToString());
                }
                Monitoring.Log(log.ToString(), "CrAdminServer");
            }
            catch (System.Exception ex)
            {
                Monitoring.Log(ex, "CrAdminServer");
            }

            return null;
        }

        public virtual string Name
        {
            get { return m_Name; }
        }

        public bool IsRequestProcessor
        {
            get { return false; }
        }

        public virtual object Invoke(IHttpSession session, IHttpRequest request, IAgentInfo agentInfo, object[] parameters)
        {
            try
            {
                StringBuilder log = new StringBuilder();
                ExtensionParameter[] pi = Parameters;
               
                log.Append("Invoke ").Append(Name).Append(" ");

                for (int i = 0; i < parameters.Length; i++)
                {
                    if (i > 0) log.Append(", ");
                    if (i < pi.Length)
                        log.Append(pi[i].Name);
                    else
                        log.Append(i);
                    log.Append("=").Append(parameters[i] == null ? "(null)" : parameters[i].ToString());
                }
                Monitoring.Log(log.ToString(), "CrAdminServer");
            }
            catch (System.Exception ex)
            {
                Monitoring.Log(ex, "CrAdminServer");
            }

            return null;
        }

        public abstract ExtensionParameter[] Parameters { get; }
        public abstract bool PopulateSupActions(string requestor, string objectId, ZalriRex.SupervisionCategory objectType, List<string> actions);

    }

    internal class AdminExtensionFunction : BaseExtensionFunction
    {
        private AdminExtensionFunction()
            : base("AdminExtensionFunction")
        {
        }

        internal AdminExtensionFunction(CrAdminHttpApplication application)
            : this()
        {
            m_Application = application;
        }

        public override object Invoke(IHttpSession session, IAgentInfo agentInfo, object[] parameters)
        {
            // The base result is null, so this override returns null after the save path runs.
            object result = base.Invoke(session, agentInfo, parameters);

            Invoke(GlobalObject.unescape((string)parameters[0]), agentInfo.AgentID);
            return result;
        }

        public override object Invoke(IHttpSession session, IHttpRequest request, IAgentInfo agentInfo, object[] parameters)
        {
            object result = base.Invoke(session, request, agentInfo, parameters);

            Invoke(GlobalObject.unescape((string)parameters[0]), agentInfo.AgentID);

            return result;
        }

        private void Invoke(string strCommand, string userId)
        {
            XmlDocument xmlconfig = new XmlDocument();

            // String.Format replaces the "{0}" user placeholder left by PopulateSupActions with
            // the caller's ID. Any other unpaired brace in the command makes it throw
            // FormatException before the XML is parsed.
            xmlconfig.LoadXml(String.Format(GlobalObject.unescape(strCommand), userId));

            if (!IsPermitted(xmlconfig, userId))
                return;

            m_Application.Save(xmlconfig);
        }

        private bool IsPermitted(XmlDocument xmlconfig, string userId)
        {
            AdminAccess admin = m_Application.Domain["AdminAccess"] as AdminAccess;
            XmlElement root = xmlconfig.DocumentElement;
            if (admin == null || root == null || root.Name != "Admin")
                return false;

            // Every element child must pass; one failure rejects the whole document. Text and
            // comment nodes are skipped, so an Admin root with no element children passes.
            foreach (XmlNode node in root.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                    continue;
                if (element.Name != "OutboundActivity" || element.GetAttribute("operation") != "update")
                    return false;
                foreach (XmlNode child in element.ChildNodes)
                {
                    // Only Paused may be changed, so any other element inside an update makes the
                    // document fail the check.
                    if (child is XmlElement && child.Name != "Paused")
                        return false;
                }
                OutboundActivity outboundActivity = admin.GetOutboundActivity(element.GetAttribute("id"));
                // The right is a nullable result, and null counts as no right.
                if (outboundActivity == null || !(admin.HasSupervisorPowerRight(userId, outboundActivity) ?? false))
                    return false;
            }
            return true;
        }

        public override ExtensionParameter[] Parameters
        {
            get
            {
                // A new array is built on each read. Its single name labels the first argument in
                // the base log line.
                return new ExtensionParameter[] { new ExtensionParameter(SimpleDataType.STRING, "operation") };
            }
        }

        public override bool PopulateSupActions(string requestor, string objectId, ZalriRex.SupervisionCategory objectType, List<string> actions)
        {
            bool result = false;
            AdminAccess admin = m_Application.Domain["AdminAccess"] as AdminAccess;
            if (admin != null && !String.IsNullOrEmpty(objectId))
            {
                if (objectType == ZalriRex.SupervisionCategory.Outbound)
                {
                    OutboundActivity outboundActivity = admin.GetOutboundActivity(objectId);
                    if (outboundActivity != null)
                    {
                        // Only supervisors with the power right get an entry in actions; otherwise
                        // actions is untouched and false is returned.
                        if (admin.HasSupervisorPowerRight(requestor, outboundActivity) ?? false)
                        {
                            // "{0}" is passed as argument 0 so that it survives literally for the
                            // later Format in Invoke. For objectId "A7" and a paused activity,
                            // this yields <Admin user="{0}"><OutboundActivity operation="update"
                            // id="A7"><Paused>0</Paused></OutboundActivity></Admin>. The new
                            // Paused value is the inverse of the current state.
                            string unescapedString = String.Format("<Admin user=\"{0}\">" +
                                                                            "<OutboundActivity operation=\"update\" id=\"{1}\">" +
                                                                                "<Paused>{2}</Paused>" +
                                                                            "</OutboundActivity>" +
                                                                            "</Admin>",
                                                                            "{0}", objectId, outboundActivity.Paused ? "0" : "1");

                            // JScript escape encodes commas, so the three comma-separated fields
                            // (label, function name, command) cannot collide. Invoke later
                            // receives the escaped command as its first parameter and unescapes
                            // it.
                            actions.Add(GlobalObject.escape(outboundActivity.Paused ? "Unpause activity" : "Pause activity") + "," + Name + "," + GlobalObject.escape(unescapedString));
                            result = true;
                        }
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Assigned only by the internal constructor; it supplies both the AdminAccess lookup and
        /// the Save target.
        /// </summary>
        private CrAdminHttpApplication m_Application;
    }
}
