using System;
using System.Collections.Generic;
using System.Xml;

namespace ZalriRex.Admin
{
#if false // Repeats DataSortOrder.cs's class; kept out of the build.
    /// <summary>
    /// Defines the outbound list sort order.
    /// </summary>
    public class DataSortOrder
    {
        /// <summary>
        /// Defines an outbound sort part.
        /// </summary>
        public class DataSortOrderPart
        {
            /// <summary>
            /// Parameterless constructor. All fields keep their defaults: no field name,
            /// descending, no appointment function.
            /// </summary>
            public DataSortOrderPart() { }

            /// <summary>
            /// Instanciates a new data sort part.
            /// </summary>
            /// <param name="fieldName">The data field name.</param>
            /// <param name="ascending">True if sort the field is sorted ascending.</param>
            /// <param name="appointmentFunction">True if sured field operand is an appointment value.</param>
            public DataSortOrderPart(string fieldName, bool ascending, bool appointmentFunction)
            {
                this.m_FieldName = fieldName;
                this.m_Ascending = ascending;
                this.m_AppointmentFunction = appointmentFunction;
            }

            /// <summary>
            /// Instanciates a new data sort part.
            /// </summary>
            /// <param name="node">The data sort part xml container.</param>
            public DataSortOrderPart(XmlNode node)
            {
                if (node == null)
                    return;
                // FieldName is required. A node without it makes this line throw, which stops
                // loading the whole sort order.
                this.m_FieldName = node.Attributes["FieldName"].Value;
                // Ascending is the default when "Asc" is missing or does not parse as a boolean.
                this.m_Ascending = true;
                try { this.m_Ascending = bool.Parse(node.Attributes["Asc"].Value); }
                catch { }
                //---Read optional attribut; by default false
                try { this.m_AppointmentFunction = bool.Parse(node.Attributes["AppointmentFunction"].Value); }
                catch { }
            }

            #region Members
            private string m_FieldName;
            /// <summary>
            /// Get or set the data field name.
            /// </summary>
            public string FieldName
            {
                get { return this.m_FieldName; }
                set { this.m_FieldName = value; }
            }
            private Boolean m_Ascending;
            /// <summary>
            /// Get if the data sort part is ascending.
            /// </summary>
            public Boolean Ascending
            {
                get { return this.m_Ascending; }
                set { this.m_Ascending = value; }
            }
            private Boolean m_AppointmentFunction;
            /// <summary>
            /// Get the data sort part has an appointment function.
            /// </summary>
            public Boolean AppointmentFunction
            {
                get { return this.m_AppointmentFunction; }
                set { this.m_AppointmentFunction = value; }
            }
            /// <summary>
            /// Always writes all three attributes. Booleans are written as "True" or "False", which
            /// bool.Parse reads back.
            /// </summary>
            public XmlNode ToXml(XmlDocument doc)
            {
                XmlElement sortpart = doc.CreateElement("SortPart");
                XmlAttribute attr = doc.CreateAttribute("FieldName");
                attr.Value = this.m_FieldName;
                XmlAttribute attrF = sortpart.Attributes.Append(attr);
                attr = doc.CreateAttribute("Asc");
                attr.Value = this.m_Ascending.ToString();
                XmlAttribute attrAsc = sortpart.Attributes.Append(attr);
                //---Add sort appointment function attribut
                attr = doc.CreateAttribute("AppointmentFunction");
                attr.Value = this.m_AppointmentFunction.ToString();
                XmlAttribute attrAppoF = sortpart.Attributes.Append(attr);
                return (sortpart);
            }
            #endregion
        }

        /// <summary>
        /// Parts are kept in document order. That order is the sort precedence.
        /// </summary>
        private List<DataSortOrderPart> m_SortParts = new List<DataSortOrderPart>();
        /// <summary>
        /// Get the outbound list sort parts.
        /// </summary>
        public List<DataSortOrderPart> Parts
        {
            get { return this.m_SortParts; }
        }

        /// <summary>
        /// Instanciates a new outbound list sort order.
        /// </summary>
        public DataSortOrder()
        {
        }

        /// <summary>
        /// Instanciates a new outbound list sort order.
        /// </summary>
        /// <param name="doc">The list sort order xml container.</param>
        public DataSortOrder(XmlDocument doc)
        {
            // A null document or one without a root yields an empty sort order.
            if (doc == null || doc.DocumentElement == null)
                return;
            // Every child node becomes a part, including comments or whitespace nodes. Those have
            // no attributes and make the part constructor throw.
            for (int ct = 0; ct < doc.DocumentElement.ChildNodes.Count; ct++)
                this.m_SortParts.Add(new DataSortOrderPart(doc.DocumentElement.ChildNodes[ct]));
        }

        /// <summary>
        /// Instanciates a new outbound list sort order.
        /// </summary>
        /// <param name="node">The list sort order xml container.</param>
        public DataSortOrder(XmlNode node)
        {
            // A null node yields an empty sort order.
            if (node == null)
                return;
            for (int ct = 0; ct < node.ChildNodes.Count; ct++)
                this.m_SortParts.Add(new DataSortOrderPart(node.ChildNodes[ct]));
        }

        /// <summary>
        /// Generates a xml container from the outbound list sort order.
        /// </summary>
        /// <param name="name">The list name.</param>
        /// <returns>The list sort order xml container.</returns>
        public XmlDocument ToXml(string name)
        {
            // The root element takes the given name, and each part becomes a "SortPart" child in
            // list order. The constructors ignore the root's name when reading.
            XmlDocument doc = new XmlDocument();
            XmlNode root = doc.AppendChild(doc.CreateElement(name));
            for (int ct = 0; ct < this.m_SortParts.Count; ct++)
            {
                XmlNode part = doc.DocumentElement.AppendChild(this.m_SortParts[ct].ToXml(doc));
            }
            return (doc);
        }
    }
#endif
}
