/*
 * Gives AdminAccess its public events, its Start and Stop calls and its XML export. Each event
 * passes subscribers on to a private multicast delegate. Start records the caller's flags in aj
 * and ai, may run Initialize at once, and leaves exactly one Initialize handler attached to the ap
 * action; Stop detaches it. ToXml serialises agents or a single object under an admin root
 * element. AddFieldsToDataStructure checks an XML field configuration, wraps it in
 * DataFieldsConfiguration and hands it to a core overload.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Xml;
using ZalriRex.Data;
using Newtonsoft.Json;
using ZalriRex.Admin;

namespace ZalriRex.Admin
{
    public partial class AdminAccess
    {
        #region Events
        /// <summary>
        /// Every Updated event adds to a field named DataChanged rather than Updated, so
        /// TeamUpdatedEvent subscribers land in teamDataChanged. Search for the field name, not the
        /// event name, to find where a handler is invoked.
        /// </summary>
        public event TeamUpdatedDelegate TeamUpdatedEvent { add { teamDataChanged += value; } remove { teamDataChanged -= value; } }
        public event TeamDeletedDelegate TeamDeletedEvent { add { teamDeleted += value; } remove { teamDeleted -= value; } }

        public event SkillAddedDelegate SkillAddedEvent { add { skillAdded += value; } remove { skillAdded -= value; } }
        public event SkillUpdatedDelegate SkillUpdatedEvent { add { skillDataChanged += value; } remove { skillDataChanged -= value; } }
        public event SkillDeletedDelegate SkillDeletedEvent { add { skillDeleted += value; } remove { skillDeleted -= value; } }

        public event LanguageAddedDelegate LanguageAddedEvent { add { languageAdded += value; } remove { languageAdded -= value; } }
        public event LanguageUpdatedDelegate LanguageUpdatedEvent { add { languageDataChanged += value; } remove { languageDataChanged -= value; } }
        public event LanguageDeletedDelegate LanguageDeletedEvent { add { languageDeleted += value; } remove { languageDeleted -= value; } }

        public event AppointmentsContextAddedDelegate AppointmentsContextAddedEvent { add { appointmentsContextAdded += value; } remove { appointmentsContextAdded -= value; } }
        public event AppointmentsContextUpdatedDelegate AppointmentsContextUpdatedEvent { add { appointmentsContextChanged += value; } remove { appointmentsContextChanged -= value; } }
        public event AppointmentsContextDeletedDelegate AppointmentsContextDeletedEvent { add { appointmentsContextDeleted += value; } remove { appointmentsContextDeleted -= value; } }

        public event AgentAddedDelegate AgentAddedEvent { add { agentAdded += value; } remove { agentAdded -= value; } }
        public event AgentUpdatedDelegate AgentUpdatedEvent { add { agentDataChanged += value; } remove { agentDataChanged -= value; } }
        public event AgentDeletedDelegate AgentDeletedEvent { add { agentDeleted += value; } remove { agentDeleted -= value; } }
        /// <summary>
        /// This handler goes into its own agentTeamDataChanged delegate, which is separate from
        /// agentDataChanged behind AgentUpdatedEvent.
        /// </summary>
        public event AgentTeamChangedDelegate AgentTeamChangedEvent { add { agentTeamDataChanged += value; } remove { agentTeamDataChanged -= value; } }

        public event InboundActivityAddedDelegate InboundActivityAddedEvent { add { inboundActivityAdded += value; } remove { inboundActivityAdded -= value; } }
        public event InboundActivityUpdatedDelegate InboundActivityUpdatedEvent { add { inboundActivityDataChanged += value; } remove { inboundActivityDataChanged -= value; } }
        public event InboundActivityDeletedDelegate InboundActivityDeletedEvent { add { inboundActivityDeleted += value; } remove { inboundActivityDeleted -= value; } }
        public event OutboundActivityAddedDelegate OutboundActivityAddedEvent { add { outboundActivityAdded += value; } remove { outboundActivityAdded -= value; } }
        public event OutboundActivityUpdatedDelegate OutboundActivityUpdatedEvent { add { outboundActivityDataChanged += value; } remove { outboundActivityDataChanged -= value; } }
        public event OutboundActivityDeletedDelegate OutboundActivityDeletedEvent { add { outboundActivityDeleted += value; } remove { outboundActivityDeleted -= value; } }

        public event InitializedDelegate InitializedEvent { add { initialized += value; } remove { initialized -= value; } }

        public event DialingGroupComputationNeededDelegate DialingGroupComputationNeededEvent { add { dialingGroupComputationNeeded += value; } remove { dialingGroupComputationNeeded -= value; } }
        
        public event CarrierAddedDelegate CarrierAddedEvent { add { carrierAdded += value; } remove { carrierAdded -= value; } }
        public event CarrierUpdatedDelegate CarrierUpdatedEvent { add { carrierDataChanged += value; } remove { carrierDataChanged -= value; } }
        public event CarrierDeletedDelegate CarrierDeletedEvent { add { carrierDeleted += value; } remove { carrierDeleted -= value; } }
        //
        #endregion
        //
        //
        #region Events methods and call methods - by name
        public void Start()
        {
            // Passes updateStructure as false and leaves ai as it was.
            Start(false);
        }
        /// <param name="updateStructure"></param>
        public void Start(bool updateStructure)

        {
            // This stores updateStructure in aj only. Unlike the three-argument overload, ai is
            // not touched.
            aj = updateStructure;

            // Initialize is not called here. It is only attached to ap, once however often Start
            // is called.
            ap -= new Action(Initialize);
            // Delegates made from the same instance method compare equal, so the removal above
            // takes out any earlier copy. Calling Start three times still leaves one Initialize in
            // ap's invocation list, not three.
            ap += new Action(Initialize);
        } // Start(bool)



        /// <param name="sync"></param>
        /// <param name="updateStructure"></param>
        public void Start(bool sync, bool updateStructure)
        {
            // The flag is set before any synchronous Initialize below, so that run sees the new
            // value.
            aj = updateStructure;

            if (sync)
            {
                // With sync true, Initialize runs here on the calling thread. It is also attached
                // to ap below, so it runs again whenever ap is invoked.
                Initialize();
            }

            ap -= new Action(Initialize);
            // Detach then attach, as in Start(bool), so that repeated calls never add a second
            // handler.
            ap += new Action(Initialize);
        }
        /// <summary>
        /// Start加载管理类 
        /// </summary>
        /// <param name="sync">同步</param>
        /// <param name="updateStructure"></param>
        /// <param name="ensureVersion">确保版本</param>
        public void Start(bool sync, bool updateStructure, bool ensureVersion)
        {
            // Both flags are stored before the optional synchronous Initialize, so the first run
            // sees ensureVersion and updateStructure.
            ai = ensureVersion;
            aj = updateStructure;

            if (sync)
            {
                Initialize();
            }

            ap -= new Action(Initialize);
            // Same detach-then-attach rule as the other overloads: one Initialize handler, however
            // many times Start is called.
            ap += new Action(Initialize);
        }
        public void Stop()
        {
            // Stop detaches Initialize. Removing it when it is not attached leaves ap unchanged,
            // and any exception is swallowed, so Stop never throws.
            try
            {
                ap -= new Action(Initialize);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 强制数据更新
        /// </summary>
        public bool ForceUpdateStructure
        {
            set
            {
                // The value is only stored in ak; this property does nothing else when it is set.
                ak = value;
            }
            get
            {
                return ak;
            }
        }

        public XmlDocument ToXml()
        {
            XmlDocument xmlDoc = new XmlDocument();

            // The declaration gets version 1.0, the UTF-8 web name "utf-8" and standalone "yes".
            xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", System.Text.Encoding.UTF8.WebName, "yes"));

            XmlNode parentNode = xmlDoc.AppendChild(xmlDoc.CreateElement("admin"));
            // The prefixed name makes XmlDocument create an attribute in the xmlns namespace, so
            // the xsi prefix is declared on the root.
            parentNode.Attributes.Append(xmlDoc.CreateAttribute("xmlns:xsi")).Value = "http://www.w3.org/2000/10/XMLSchema-instance";

            // The agents collection is written under a single agents element below admin. The
            // result of XmlManager.ToXml is not checked, so a failed write still returns the
            // document.
            XmlManager.ToXml(xmlDoc, parentNode.AppendChild(xmlDoc.CreateElement("agents")), mAgents, 1);

            return xmlDoc;
        }

        /// <summary>
        /// The method follows the same layout as ToXml() but writes any one AdminObject in place of
        /// the agents collection.
        /// </summary>
        public XmlDocument ToXml(AdminObject aobj)
        {
            XmlDocument xmlDoc = new XmlDocument();

            xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", System.Text.Encoding.UTF8.WebName, "yes"));

            XmlNode parentNode = xmlDoc.AppendChild(xmlDoc.CreateElement("admin"));
            parentNode.Attributes.Append(xmlDoc.CreateAttribute("xmlns:xsi")).Value = "http://www.w3.org/2000/10/XMLSchema-instance";

            // The element is named after the runtime type, so an instance of a class named Agent
            // becomes an Agent element. A null aobj throws at GetType before anything is written.
            bool ok = XmlManager.ToXml(xmlDoc, parentNode.AppendChild(xmlDoc.CreateElement(aobj.GetType().Name)), aobj, 1);

            return xmlDoc;
        }

        #region AddFieldsToDataStructure - helper

        private void AddFieldsToDataStructureCore(System.Xml.XmlDocument xmlFieldsConfig, string campId, string systemDataTableName, string userDataTableName, string extraTableName)
        {
            // Bad input makes the method return silently: a null document, a document with no
            // root, or a null or empty campId. Nothing is thrown and nothing is added.
            if ((xmlFieldsConfig == null) || (xmlFieldsConfig.DocumentElement == null) || (xmlFieldsConfig.ChildNodes.Count == 0) || string.IsNullOrEmpty(campId))
            {
                return;
            }
            // Parsing the XML happens in the DataFieldsConfiguration constructor; this method only
            // checks that a root exists.
            DataFieldsConfiguration fieldsConfig = new DataFieldsConfiguration(xmlFieldsConfig);

            // The parsed configuration goes to the overload that takes DataFieldsConfiguration and
            // passes extraTableName through.
            this.AddFieldsToDataStructureCore(fieldsConfig, campId, systemDataTableName, userDataTableName, extraTableName);
        }
        //
        public void AddFieldsToDataStructure(System.Xml.XmlDocument xmlFieldsConfig, string campId, string systemDataTableName, string userDataTableName)

        {
            // The guard here is the same as in the private XML helper, so an invalid document or
            // campId is a silent no-op.
            if ((xmlFieldsConfig == null) || (xmlFieldsConfig.DocumentElement == null) || (xmlFieldsConfig.ChildNodes.Count == 0) || string.IsNullOrEmpty(campId))
            {
                return;
            }
            DataFieldsConfiguration fc = new DataFieldsConfiguration(xmlFieldsConfig);

            // This call takes four arguments and passes no extraTableName. It therefore goes to a
            // different core overload from the one used by the private helper above.
            this.AddFieldsToDataStructureCore(fc, campId, systemDataTableName, userDataTableName);
        }
        #endregion
        #endregion
    } // class AdminAccess
} // namespace ZalriRex.Admin
