using System.Xml;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Copies an XML document with every element and attribute name lower-cased (values, text and
    /// comments unchanged), so configuration files may spell names in any case.
    /// </summary>
    public static class XmlLowerCaseTransform
    {
        public static XmlDocument Transform(XmlDocument source)
        {
            XmlDocument result = new XmlDocument();
            result.XmlResolver = null;
            foreach (XmlNode node in source.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.DocumentType) continue;
                XmlNode copy = Copy(result, node);
                if (copy != null) result.AppendChild(copy);
            }
            return result;
        }

        private static XmlNode Copy(XmlDocument document, XmlNode node)
        {
            switch (node.NodeType)
            {
                case XmlNodeType.Element:
                    XmlElement element = document.CreateElement(node.Prefix, node.LocalName.ToLowerInvariant(), node.NamespaceURI);
                    foreach (XmlAttribute attribute in node.Attributes)
                    {
                        XmlAttribute a = document.CreateAttribute(attribute.Prefix, attribute.LocalName.ToLowerInvariant(), attribute.NamespaceURI);
                        a.Value = attribute.Value;
                        element.Attributes.Append(a);
                    }
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        XmlNode copy = Copy(document, child);
                        if (copy != null) element.AppendChild(copy);
                    }
                    return element;
                case XmlNodeType.XmlDeclaration:
                case XmlNodeType.Text:
                case XmlNodeType.CDATA:
                case XmlNodeType.Comment:
                case XmlNodeType.Whitespace:
                case XmlNodeType.SignificantWhitespace:
                case XmlNodeType.ProcessingInstruction:
                    return document.ImportNode(node, false);
                default:
                    return null;
            }
        }
    }
}
