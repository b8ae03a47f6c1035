/*
 * Holds an ordered list of sort fields and converts it to and from XML. Each part has a field
 * name, a direction and an AppointmentFunction flag. Every child of the given node or document
 * root becomes one DataSortOrderPart, read from its FieldName, Asc and AppointmentFunction
 * attributes. ToXml writes the parts back as SortPart elements, in list order, under a root
 * element named by the caller.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using ZalriRex.Data;

namespace ZalriRex.Admin
{
    /// <summary>
    /// Helper class to dynamically modify the sort order on a data table
    /// </summary>
    public class DataSortOrder
    {
        /// <summary>
        /// Sub class representing the data sort by
        /// </summary>
        public class DataSortOrderPart
        {
            private string m_FieldName;
            private bool m_Ascending;
            private bool m_AppointmentFunction;

            public DataSortOrderPart()
            {

            }

            /// <summary>
            /// Xml node parsing constructor
            /// </summary>
            public DataSortOrderPart(XmlNode node)
            {
                // A null node leaves every field at its default, so Ascending is false here,
                // whereas a node that merely lacks Asc gets true.
                if (node == null)
                    return;
                // FieldName is read outside any try. A missing attribute, or a child with no
                // attributes, throws, and the exception propagates out of the DataSortOrder
                // constructors.
                m_FieldName = node.Attributes["FieldName"].Value;
                m_Ascending = true;

                // A missing or unparseable Asc keeps the ascending default set just above.
                // bool.Parse accepts the "True"/"False" text that ToXml writes.
                try
                {
                    m_Ascending = bool.Parse(node.Attributes["Asc"].Value);
                }
                catch { }
                
                try
                {
                    // An absent or invalid AppointmentFunction leaves the flag false.
                    m_AppointmentFunction = bool.Parse(node.Attributes["AppointmentFunction"].Value);
                }
                catch { }
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public DataSortOrderPart(string fieldName, bool ascending, bool appointmentFunction)
            {
                m_FieldName = fieldName;
                m_Ascending = ascending;
                m_AppointmentFunction = appointmentFunction;
            }

            public string FieldName
            {
                get { return m_FieldName; }
                set { m_FieldName = value; }
            }

            public bool Ascending
            {
                get { return m_Ascending; }
                set { m_Ascending = value; }
            }

            public bool AppointmentFunction
            {
                get { return m_AppointmentFunction; }
                set { m_AppointmentFunction = value; }
            }

            /// <summary>
            /// Create an xml node that represents this sort by
            /// </summary>
            public XmlNode ToXml(XmlDocument doc)
            {
                XmlElement xmlNode = doc.CreateElement("SortPart");
                XmlAttribute xmlAtt = doc.CreateAttribute("FieldName");

                xmlAtt.Value = m_FieldName;
                xmlNode.Attributes.Append(xmlAtt);

                xmlAtt = doc.CreateAttribute("Asc");
                xmlAtt.Value = m_Ascending.ToString();
                xmlAtt = xmlNode.Attributes.Append(xmlAtt);

                xmlAtt = doc.CreateAttribute("AppointmentFunction");
                xmlAtt.Value = m_AppointmentFunction.ToString();
                xmlAtt = xmlNode.Attributes.Append(xmlAtt);

                return xmlNode;
            }
        }

        /// <summary>
        /// Kept in the order read or added; ToXml writes the parts in the same order.
        /// </summary>
        private List<DataSortOrderPart> m_OrderParts = new List<DataSortOrderPart>();

        public DataSortOrder()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DataSortOrder(XmlDocument doc)
        {
            // A null document, or one with no root element, yields an empty sort order.
            if (doc == null || doc.DocumentElement == null)
                return;

            for (int i = 0; i < doc.DocumentElement.ChildNodes.Count; i++)
            {
                m_OrderParts.Add(new DataSortOrderPart(doc.DocumentElement.ChildNodes[i]));
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DataSortOrder(XmlNode node)
        {
            if (node == null)
                return;

            for (int i = 0 ; i < node.ChildNodes.Count ; i++)
            {
                m_OrderParts.Add(new DataSortOrderPart(node.ChildNodes[i]));
            }
        }

        /// <summary>
        /// Access the sub sort by parts
        /// </summary>
        public List<DataSortOrderPart> Parts
        {
            // Returns the live list, so changes made through it show up in the next ToXml call.
            get { return m_OrderParts; }
        }

        /// <summary>
        /// Generate a xml document that represents this data sort order
        /// </summary>
        public XmlDocument ToXml(string name)
        {
            // Example: the parts (Name, ascending) and (Date, descending) become two SortPart
            // elements, with Asc True and Asc False, in that order.
            XmlDocument doc = new XmlDocument();
            XmlNode node = doc.AppendChild(doc.CreateElement(name));

            for (int i = 0 ; i < m_OrderParts.Count ; i++)
            {
                XmlNode part = doc.DocumentElement.AppendChild(m_OrderParts[i].ToXml(doc));
            }
            return doc;
        }
    }
}
