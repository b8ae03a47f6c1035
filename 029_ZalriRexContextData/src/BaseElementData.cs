using System;
using System.Collections.Generic;
using System.Xml;

namespace ZalriRex.ContextData
{
    /// <summary>
    /// Base class for any element data manager allowing exchange in xml format  
    /// </summary>
    public abstract class BaseElementData : IElementData
    {
        /// <summary>
        /// The new document has a single ResultSet root. The ID attribute is added only when
        /// elementID is non-null and non-empty, so an empty string gives the same root as null.
        /// </summary>
        protected virtual XmlDocument NewXmlDocument(string elementID)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(ElementDataNodeName.RootNode);
            if (elementID != null && elementID.Length > 0)
            {
                XmlAttribute element_id = doc.CreateAttribute(ElementDataNodeName.ElementID);
                element_id.Value = elementID;
                root.Attributes.Append(element_id);
            }
            doc.AppendChild(root);
            return doc;
        }

        protected virtual XmlDocument NewXmlDocument() 
        {
            return NewXmlDocument(null);
        }

        #region IElementData Members

        /// <summary>
        /// Expose the default capabilities of the element.
        /// </summary>
        /// <returns></returns>
        public virtual ElementDataCapability Capabilities 
        {
            get
            {
                // By default only Load is advertised; a subclass that implements List or Update
                // should override this so that callers see those abilities too.
                return ElementDataCapability.Load;
            }
        }

        /// <summary>
        /// List all element
        /// It is recommended to override ListXml method only.
        /// </summary>
        /// <param name="filterNames"></param>
        /// <param name="filterValues"></param>
        /// <returns></returns>
        public virtual string List(string[] filterNames, string[] filterValues)
        {
            // Delegates to ListXml, so a subclass that only overrides ListXml gets List for free.
            // A null return from ListXml throws NullReferenceException here.
            return ListXml(filterNames, filterValues).OuterXml;
        }

        /// <summary>
        /// Load an element
        /// It is recommended to override LoadXml method only.
        /// </summary>
        /// <param name="elementID"></param>
        /// <returns></returns>
        public virtual string Load(string elementID)
        {
            // Same delegation for LoadXml; a null document throws here.
            return LoadXml(elementID).OuterXml;
        }

        /// <summary>
        /// Update an element
        /// It is recommended to override UpdateXml method.
        /// </summary>
        /// <param name="elementID"></param>
        /// <param name="elementData"></param>
        public virtual void Update(string elementID, string elementData)
        {
            // Malformed or empty elementData throws XmlException before UpdateXml is ever reached.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(elementData);
            UpdateXml(elementID, doc);
        }


        #endregion

        #region IElementData Xml Version Members
        /// <summary>
        /// Default methods should be overriden.
        /// It is recommended NOT to override IElementData members .
        /// </summary>
        /// <returns></returns>
        public virtual XmlDocument ListXml(string[] filterNames, string[] filterValues)
        {
            // The base implementation always throws; List succeeds only when a subclass overrides
            // this.
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Default methods should be overriden.
        /// It is recommended NOT to override IElementData members .
        /// </summary>
        /// <returns></returns>
        public virtual XmlDocument LoadXml(string elementID)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Default methods should be overriden.
        /// It is recommended NOT to override IElementData members .
        /// </summary>
        /// <returns></returns>
        public virtual string Create(XmlDocument elementData)
        {
            // Create is not part of IElementData, so it is only reachable through this class or a
            // subclass.
            throw new System.Exception("The method or operation is not implemented.");
        }


        /// <summary>
        /// Default methods should be overriden.
        /// It is recommended NOT to override IElementData members .
        /// </summary>
        /// <returns></returns>
        public virtual void UpdateXml(string elementID, XmlDocument elementData)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
        #endregion
    }
    /// <summary>
    /// Base class for any element data manager allowing exchange in xml format with conext
    /// </summary>
    public class BaseElementData2 : BaseElementData, IElementData2
    {
        #region IElementData2 Members

        #region IElementData Members
        /// <summary>
        /// Default methods should be overriden.
        /// </summary>
        /// <returns></returns>
        public override string Create(XmlDocument elementData)
        {
            // Each context-free overload forwards with null campaign, activity and contact ids.
            // Overriding the five-argument versions therefore covers both the plain and the
            // contextual call paths.
            return this.Create(null, null, null, elementData);
        }

        /// <summary>
        /// Default methods should be overriden.
        /// </summary>
        /// <returns></returns>
        public override XmlDocument ListXml(string[] filterNames, string[] filterValues)
        {
            return this.ListXml(null, null, null, filterNames, filterValues);
        }

        /// <summary>
        /// Default methods should be overriden.
        /// </summary>
        /// <returns></returns>
        public override XmlDocument LoadXml(string elementID)
        {
            return this.LoadXml(null, null, null, elementID);
        }

        /// <summary>
        /// Default methods should be overriden.
        /// </summary>
        /// <returns></returns>
        public override void UpdateXml(string elementID, XmlDocument elementData)
        {
            this.UpdateXml(null, null, null, elementID, elementData);
        }
        #endregion

        /// <summary>
        /// The contextual overloads throw NotSupportedException until overridden, unlike the base
        /// class, which throws a plain Exception.
        /// </summary>
        public virtual XmlDocument ListXml(string campaignId, string activityId, string contactId, string[] filterNames, string[] filterValues)
        {
            throw new NotSupportedException();
        }

        public virtual XmlDocument LoadXml(string campaignId, string activityId, string contactId, string elementID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Nothing in this class routes to this overload; it is reached only through IElementData2
        /// or a direct call.
        /// </summary>
        public virtual XmlDocument LoadXml(string campaignId, string activityId, string contactId, string[] filterNames, string[] filterValues)
        {
            throw new NotSupportedException();
        }

        public virtual string Create(string campaignId, string activityId, string contactId, XmlDocument elementData)
        {
            throw new NotSupportedException();
        }

        public virtual void UpdateXml(string campaignId, string activityId, string contactId, string elementID, XmlDocument elementData)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
