/*
 * Exposes public events whose handler lists sit in backing fields and are updated by lock-free
 * compare-and-swap loops, plus start, stop and XML entry points for the admin access object. The
 * Start overloads store flags in shared fields and attach sj to ap, and run sj once right away
 * when sync is true. Stop detaches sj again. ToXml places either the agents collection or one
 * given object under an admin root element and passes them to XmlManager.ToXml. The
 * field-configuration methods check an XML document, wrap it in DataFieldsConfiguration and
 * forward it to overloads of A.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text;
using System.Security.Permissions;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Net.Cache;
using System.DirectoryServices;
using System.Xml.Schema;


using Microsoft.JScript;

#endregion

namespace ZalriRex.Admin
{
    public partial class AdminAccess
    {
        /// <summary>
        /// Adds value to the delegate stored in field without taking a lock. It reads the current
        /// list, builds a combined list, and publishes it only if field still holds the list it
        /// read. If another thread changed field in the meantime, CompareExchange returns the newer
        /// value and the loop retries on it. Delegate.Combine treats null as empty, so the first
        /// subscriber turns a null field into a one-item list. T must be a delegate type, because
        /// the casts through object throw InvalidCastException otherwise; the class constraint
        /// alone does not enforce this.
        /// </summary>
        private static void CombineHandler<T>(ref T field, T value) where T : class
        {
            T current = field;
            T previous;
            do
            {
                previous = current;
                T combined = (T)(object)Delegate.Combine((Delegate)(object)previous, (Delegate)(object)value);
                current = Interlocked.CompareExchange<T>(ref field, combined, previous);
            } while (current != previous);
        }

        /// <summary>
        /// Unsubscribes with the same retry loop as CombineHandler. Delegate.Remove drops the last
        /// matching occurrence of value and leaves the list unchanged if value is absent. It
        /// returns null once the final handler is removed, so field goes back to null when no
        /// subscribers remain.
        /// </summary>
        private static void RemoveHandlerFrom<T>(ref T field, T value) where T : class
        {
            T current = field;
            T previous;
            do
            {
                previous = current;
                T remaining = (T)(object)Delegate.Remove((Delegate)(object)previous, (Delegate)(object)value);
                current = Interlocked.CompareExchange<T>(ref field, remaining, previous);
            } while (current != previous);
        }

        /// <summary>
        /// Every event below uses these two helpers on its own backing field, so a concurrent
        /// subscribe or unsubscribe is retried rather than overwritten. Field names do not always
        /// match event names; for example, TeamUpdatedEvent is stored in teamDataChanged, so check
        /// the field when raising or clearing an event.
        /// </summary>
        public event TeamUpdatedDelegate TeamUpdatedEvent
        {
            add { CombineHandler(ref teamDataChanged, value); }
            remove { RemoveHandlerFrom(ref teamDataChanged, value); }
        }

        public event TeamDeletedDelegate TeamDeletedEvent
        {
            add { CombineHandler(ref teamDeleted, value); }
            remove { RemoveHandlerFrom(ref teamDeleted, value); }
        }

        public event SkillAddedDelegate SkillAddedEvent
        {
            add { CombineHandler(ref skillAdded, value); }
            remove { RemoveHandlerFrom(ref skillAdded, value); }
        }

        public event SkillUpdatedDelegate SkillUpdatedEvent
        {
            add { CombineHandler(ref skillDataChanged, value); }
            remove { RemoveHandlerFrom(ref skillDataChanged, value); }
        }

        public event SkillDeletedDelegate SkillDeletedEvent
        {
            add { CombineHandler(ref skillDeleted, value); }
            remove { RemoveHandlerFrom(ref skillDeleted, value); }
        }

        public event LanguageAddedDelegate LanguageAddedEvent
        {
            add { CombineHandler(ref languageAdded, value); }
            remove { RemoveHandlerFrom(ref languageAdded, value); }
        }

        public event LanguageUpdatedDelegate LanguageUpdatedEvent
        {
            add { CombineHandler(ref languageDataChanged, value); }
            remove { RemoveHandlerFrom(ref languageDataChanged, value); }
        }

        public event LanguageDeletedDelegate LanguageDeletedEvent
        {
            add { CombineHandler(ref languageDeleted, value); }
            remove { RemoveHandlerFrom(ref languageDeleted, value); }
        }

        public event AppointmentsContextAddedDelegate AppointmentsContextAddedEvent
        {
            add { CombineHandler(ref appointmentsContextAdded, value); }
            remove { RemoveHandlerFrom(ref appointmentsContextAdded, value); }
        }

        public event AppointmentsContextUpdatedDelegate AppointmentsContextUpdatedEvent
        {
            add { CombineHandler(ref appointmentsContextChanged, value); }
            remove { RemoveHandlerFrom(ref appointmentsContextChanged, value); }
        }

        public event AppointmentsContextDeletedDelegate AppointmentsContextDeletedEvent
        {
            add { CombineHandler(ref appointmentsContextDeleted, value); }
            remove { RemoveHandlerFrom(ref appointmentsContextDeleted, value); }
        }

        public event AgentAddedDelegate AgentAddedEvent
        {
            add { CombineHandler(ref agentAdded, value); }
            remove { RemoveHandlerFrom(ref agentAdded, value); }
        }

        public event AgentUpdatedDelegate AgentUpdatedEvent
        {
            add { CombineHandler(ref agentDataChanged, value); }
            remove { RemoveHandlerFrom(ref agentDataChanged, value); }
        }

        public event AgentDeletedDelegate AgentDeletedEvent
        {
            add { CombineHandler(ref agentDeleted, value); }
            remove { RemoveHandlerFrom(ref agentDeleted, value); }
        }

        public event AgentTeamChangedDelegate AgentTeamChangedEvent
        {
            add { CombineHandler(ref agentTeamDataChanged, value); }
            remove { RemoveHandlerFrom(ref agentTeamDataChanged, value); }
        }

        public event InboundActivityAddedDelegate InboundActivityAddedEvent
        {
            add { CombineHandler(ref inboundActivityAdded, value); }
            remove { RemoveHandlerFrom(ref inboundActivityAdded, value); }
        }

        public event InboundActivityUpdatedDelegate InboundActivityUpdatedEvent
        {
            add { CombineHandler(ref inboundActivityDataChanged, value); }
            remove { RemoveHandlerFrom(ref inboundActivityDataChanged, value); }
        }

        public event InboundActivityDeletedDelegate InboundActivityDeletedEvent
        {
            add { CombineHandler(ref inboundActivityDeleted, value); }
            remove { RemoveHandlerFrom(ref inboundActivityDeleted, value); }
        }

        public event OutboundActivityAddedDelegate OutboundActivityAddedEvent
        {
            add { CombineHandler(ref outboundActivityAdded, value); }
            remove { RemoveHandlerFrom(ref outboundActivityAdded, value); }
        }

        public event OutboundActivityUpdatedDelegate OutboundActivityUpdatedEvent
        {
            add { CombineHandler(ref outboundActivityDataChanged, value); }
            remove { RemoveHandlerFrom(ref outboundActivityDataChanged, value); }
        }

        public event OutboundActivityDeletedDelegate OutboundActivityDeletedEvent
        {
            add { CombineHandler(ref outboundActivityDeleted, value); }
            remove { RemoveHandlerFrom(ref outboundActivityDeleted, value); }
        }

        public event InitializedDelegate InitializedEvent
        {
            add { CombineHandler(ref initialized, value); }
            remove { RemoveHandlerFrom(ref initialized, value); }
        }

        public event DialingGroupComputationNeededDelegate DialingGroupComputationNeededEvent
        {
            add { CombineHandler(ref dialingGroupComputationNeeded, value); }
            remove { RemoveHandlerFrom(ref dialingGroupComputationNeeded, value); }
        }

        public event CarrierAddedDelegate CarrierAddedEvent
        {
            add { CombineHandler(ref carrierAdded, value); }
            remove { RemoveHandlerFrom(ref carrierAdded, value); }
        }

        public event CarrierUpdatedDelegate CarrierUpdatedEvent
        {
            add { CombineHandler(ref carrierDataChanged, value); }
            remove { RemoveHandlerFrom(ref carrierDataChanged, value); }
        }

        public event CarrierDeletedDelegate CarrierDeletedEvent
        {
            add { CombineHandler(ref carrierDeleted, value); }
            remove { RemoveHandlerFrom(ref carrierDeleted, value); }
        }

        /// <summary>
        /// Equivalent to Start(false): it subscribes without running sj first.
        /// </summary>
        public void Start()
        {
            Start(false);
        }

        /// <summary>
        /// Sets aj before attaching sj to ap, so later runs see the requested value, and leaves ai
        /// unchanged. Unlike the overloads that take sync, nothing runs until ap fires.
        /// </summary>
        public void Start(bool updateStructure)
        {
            aj = updateStructure;
            ap += new Action(sj);
        }

        /// <summary>
        /// When sync is true, sj runs once on the calling thread before the subscription. Because
        /// aj is already set, that first run uses the new value. If sj throws, the method exits
        /// before the subscription is made.
        /// </summary>
        public void Start(bool sync, bool updateStructure)
        {
            aj = updateStructure;
            if (sync)
            {
                sj();
            }
            ap += new Action(sj);
        }

        /// <summary>
        /// Follows the same sequence as the previous overload, but also stores ensureVersion in ai
        /// before the optional immediate run.
        /// </summary>
        public void Start(bool sync, bool updateStructure, bool ensureVersion)
        {
            ai = ensureVersion;
            aj = updateStructure;
            if (sync)
            {
                sj();
            }
            ap += new Action(sj);
        }

        /// <summary>
        /// A new Action over the same instance method compares equal to the one Start added, so it
        /// is matched and removed from ap. The empty catch swallows any exception from the removal,
        /// so Stop does not report failures to its caller.
        /// </summary>
        public void Stop()
        {
            try
            {
                ap -= new Action(sj);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Backed by ak, which is separate from the aj field that the Start overloads set. Setting
        /// this property does not change the value given to Start.
        /// </summary>
        public bool ForceUpdateStructure
        {
            get
            {
                return ak;
            }
            set
            {
                ak = value;
            }
        }

        /// <summary>
        /// Builds a new document with an XML 1.0 declaration, the UTF-8 encoding name and
        /// standalone set to yes. It adds an admin root with the xsi namespace attribute and an
        /// agents child element. XmlManager.ToXml then receives the document, that element, mAgents
        /// and the value 1.
        /// </summary>
        public XmlDocument ToXml()
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", Encoding.UTF8.WebName, "yes"));
            XmlNode root = doc.AppendChild(doc.CreateElement("admin"));
            root.Attributes.Append(doc.CreateAttribute("xmlns:xsi")).Value = "http://www.w3.org/2000/10/XMLSchema-instance";
            ZalriRex.Data.XmlManager.ToXml(doc, root.AppendChild(doc.CreateElement("agents")), mAgents, 1);
            return doc;
        }

        /// <summary>
        /// Uses the same document layout, but names the child element after the runtime type of
        /// aobj, so a subclass gets its own element name. A null aobj throws NullReferenceException
        /// at GetType.
        /// </summary>
        public XmlDocument ToXml(AdminObject aobj)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", Encoding.UTF8.WebName, "yes"));
            XmlNode root = doc.AppendChild(doc.CreateElement("admin"));
            root.Attributes.Append(doc.CreateAttribute("xmlns:xsi")).Value = "http://www.w3.org/2000/10/XMLSchema-instance";
            ZalriRex.Data.XmlManager.ToXml(doc, root.AppendChild(doc.CreateElement(aobj.GetType().Name)), aobj, 1);
            return doc;
        }

        /// <summary>
        /// Returns silently when the document is null or has no root element or child nodes, or
        /// when campId is null or empty, so such input is ignored rather than reported. Otherwise
        /// it wraps the document in a DataFieldsConfiguration and forwards it, with all three table
        /// names, to the five-argument overload.
        /// </summary>
        private void A(XmlDocument xmlFieldsConfig, string campId, string systemDataTableName, string userDataTableName, string additionalTableName)
        {
            if (xmlFieldsConfig == null || xmlFieldsConfig.DocumentElement == null || xmlFieldsConfig.ChildNodes.Count == 0 || string.IsNullOrEmpty(campId))
            {
                return;
            }
            DataFieldsConfiguration config = new DataFieldsConfiguration(xmlFieldsConfig);
            this.A(config, campId, systemDataTableName, userDataTableName, additionalTableName);
        }

        /// <summary>
        /// Applies the same guard as the private method, but takes no additional table name and
        /// forwards to the four-argument overload of A.
        /// </summary>
        public void AddFieldsToDataStructure(XmlDocument xmlFieldsConfig, string campId, string systemDataTableName, string userDataTableName)
        {
            if (xmlFieldsConfig == null || xmlFieldsConfig.DocumentElement == null || xmlFieldsConfig.ChildNodes.Count == 0 || string.IsNullOrEmpty(campId))
            {
                return;
            }
            DataFieldsConfiguration config = new DataFieldsConfiguration(xmlFieldsConfig);
            this.A(config, campId, systemDataTableName, userDataTableName);
        }
    }
}
