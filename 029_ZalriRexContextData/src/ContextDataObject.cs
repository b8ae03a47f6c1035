using System;
using System.Reflection;
using System.Xml;

namespace ZalriRex.ContextData
{
    /// <summary>
    /// Useful derived class of ContextData that allow xml serialization
    /// Fields =&gt; name value pair in Xml packing
    /// ContextDataUpdate attribute =&gt; set to field that will be tracked in case of update 
    /// This is very useful to update a contact with only the modified values.
    /// </summary>
    public abstract class ContextDataObject
    {
        /// <summary>
        /// The node the object was loaded from. It is kept as the reference for change detection,
        /// so it must not be edited afterwards. It is null when the parameterless constructor was
        /// used, in which case BuildXmlUpdate throws.
        /// </summary>
        private XmlNode m_SourceNode = null;

        protected ContextDataObject()
        {
        }

        /// <summary>
        /// Members are filled in the base constructor, so derived field initializers run afterwards
        /// and overwrite loaded values.
        /// </summary>
        protected ContextDataObject(XmlNode sourceNode)
        {
            m_SourceNode = sourceNode;
            LoadXmlSource();
        }

        protected ContextDataObject(XmlDocument sourceDoc)
        {
            m_SourceNode = sourceDoc.DocumentElement;
            LoadXmlSource();
        }

        protected void LoadXmlSource()
        {
            XmlPacking.FillValues(m_SourceNode, this);
        }

        /// <summary>
        /// Returns an Element document holding only members whose current value differs from the
        /// source node, plus Always members. It returns null when nothing qualifies. Only names
        /// present in the source node are considered, so members set later but never loaded are
        /// never sent.
        /// </summary>
        public XmlDocument BuildXmlUpdate()
        {
            XmlDocument doc = null;
            XmlNode docNode = null;
            string identifier = null;

            Type type = this.GetType();
            foreach (XmlNode node in m_SourceNode)
            {
                string fieldName = XmlPacking.GetName(node);
                try
                {
                    bool found = false;
                    object value = null;
                    // The reference is reparsed from the source node; a value that fails to parse
                    // throws and drops that member without any trace.
                    object reference = XmlPacking.GetValue(node);
                    bool canUpdate = false;
                    PropertyInfo prop = type.GetProperty(fieldName);
                    if (prop != null)
                    {
                        found = true;
                        value = prop.GetValue(this, null);
                        object[] attr = prop.GetCustomAttributes(typeof(ContextDataIdentifierAttribute), true);
                        if (attr != null && attr.Length > 0)
                        {
                            // Get the identifier
                            if (value != null) identifier = value.ToString();
                            // The identifier member is never written as a value; it only supplies
                            // the ID attribute below.
                            continue;
                        }
                        object[] attr1 = prop.GetCustomAttributes(typeof(ContextDataUpdateAttribute), true);
                        if (attr1 != null && attr1.Length > 0)
                        {
                            switch (((ContextDataUpdateAttribute)attr1[0]).UpdateMode)
                            {
                                case ContextDataUpdateMode.Always:
                                    canUpdate = true;
                                    break;
                                case ContextDataUpdateMode.Never:
                                    // This continue targets the foreach, not the switch, so Never
                                    // members are skipped entirely.
                                    continue;
                            }
                        }
                    }
                    else
                    {
                        FieldInfo fld = type.GetField(fieldName);
                        if (fld != null)
                        {
                            found = true;
                            value = fld.GetValue(this);
                            object[] attr = fld.GetCustomAttributes(typeof(ContextDataIdentifierAttribute), true);
                            if (attr != null && attr.Length > 0)
                            {
                                // Get the identifier
                                if (value != null) identifier = value.ToString();
                                continue;
                            }
                            object[] attr1 = fld.GetCustomAttributes(typeof(ContextDataUpdateAttribute), true);
                            if (attr1 != null && attr1.Length > 0)
                            {
                                switch (((ContextDataUpdateAttribute)attr1[0]).UpdateMode)
                                {
                                    case ContextDataUpdateMode.Always:
                                        canUpdate = true;
                                        break;
                                    case ContextDataUpdateMode.Never:
                                        continue;
                                }
                            }
                        }
                    }
                    if (found)
                    {
                        if (value == null)
                        {
                            if (reference != null) canUpdate = true;
                        }
                        else if (reference == null)
                        {
                            canUpdate = true;
                        }
                        else if (value is IComparable)
                        {
                            // CompareTo throws ArgumentException when the types differ, for
                            // example a long member against an int reference. The catch then drops
                            // that member from the update.
                            if (((IComparable)value).CompareTo(reference) != 0)
                            {
                                canUpdate = true;
                            }
                        }
                        else
                        {
                            if (!value.Equals(reference)) canUpdate = true;
                        }
                    }
                    if (canUpdate)
                    {
                        if (doc == null)
                        {
                            doc = new XmlDocument();
                            docNode = doc.CreateElement(ElementDataNodeName.ElementNode);
                            doc.AppendChild(docNode);
                        }
                        // The value is written by runtime type, so a DateTime member is always
                        // packed as a full datetime even if its source node held only a date or a
                        // time.
                        XmlPacking.AddValue(docNode, fieldName, value);
                    }
                }
                catch
                {
                }
            }
            // The ID attribute is added only when at least one value changed. An update carrying
            // only the identifier yields null.
            if (doc != null && identifier != null)
            {
                XmlAttribute attId = doc.CreateAttribute(ElementDataNodeName.ElementID);
                attId.Value = identifier;
                doc.DocumentElement.Attributes.Append(attId);
            }

            return doc;
        }

        /// <summary>
        /// Mark one member as the element identifier. If several members are marked, the last one
        /// in node order wins.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
        public class ContextDataIdentifierAttribute : Attribute
        {
            public ContextDataIdentifierAttribute()
            {
            }
        }

        [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
        public class ContextDataUpdateAttribute : Attribute
        {
            public ContextDataUpdateMode UpdateMode { get; protected set; }

            public ContextDataUpdateAttribute(ContextDataUpdateMode updateMode)
            {
                this.UpdateMode = updateMode;
            }
        }

        /// <summary>
        /// Set update mode applied to field if exist
        /// </summary>
        public enum ContextDataUpdateMode
        {
            /// <summary>
            /// Default behavior that check current value of the field of context data object. 
            /// It will generate request with it that will be but to the destination only if the
            /// value is equal to the reference value.
            /// </summary>
            Default = 0,
            /// <summary>
            /// Unconditionnal, allow setting request with fields value whatever the current value.
            /// This will directly generate a request that can directly be interpreted without 
            /// knowing the current value.
            /// For instance a call check will generate all the required fields, so that it 
            /// can be executed without any knowledge of the current values of these fields.
            /// </summary>
            Always = 1,
            /// <summary>
            /// This value will always be ignored
            /// </summary>
            Never = 2,
        }
    }
}
