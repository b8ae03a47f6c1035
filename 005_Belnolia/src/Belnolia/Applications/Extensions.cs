/*
 * Helper extensions for XML nodes and three-valued booleans: wrapping a document under a new root,
 * reading attributes and direct children by name, building slash-separated node paths, and
 * combining permission results. GetResult reads a right through GetChildValue and yields true,
 * false or null, which the And and Or overloads then combine, with null meaning undecided.
 */
using System;
using System.Text;
using System.Xml;
using ZalriRex.ApplicationServer;
using ZalriRex.Admin;

namespace Belnolia.Applications
{
    public static class Extensions
    {
        /// <summary>
        /// Builds a new document with a UTF-8 standalone declaration and a newRoot element holding
        /// a deep copy of doc's root, leaving doc unchanged; a null or empty doc gives just the
        /// wrapper.
        /// </summary>
        public static XmlDocument EncapsulateIn(this XmlDocument doc, string newRoot)
        {
            XmlDocument retVal = new XmlDocument();

            XmlDeclaration xmldecl;
            xmldecl = retVal.CreateXmlDeclaration("1.0", Encoding.UTF8.WebName, "yes");
            retVal.AppendChild(xmldecl);

            XmlNode root = retVal.CreateElement(newRoot);
            try
            {
                var attr = retVal.CreateAttribute("AdminServerVersion");
                attr.Value = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Revision.ToString();
                root.Attributes.Append(attr);
            }
            catch { }

            retVal.AppendChild(root);

            if (doc != null && doc.DocumentElement != null)
                root.AppendChild(retVal.ImportNode(doc.DocumentElement, true));

            return retVal;
        }

        public static bool HasAttribute(this XmlNode node, string attributeName)
        {
            if (node == null || string.IsNullOrEmpty(attributeName))
            {
                return false;
            }
            if (node.Attributes[attributeName] == null)
            {
                return false;
            }
            return true;
        }

        public static string GetAttributeValue(this XmlNode node, string attributeName)
        {
            if (node == null || string.IsNullOrEmpty(attributeName))
            {
                return null;
            }
            // Text nodes have a null Attributes collection, so indexing it would fail.
            if (node.NodeType == XmlNodeType.Text)
            {
                return null;
            }
            XmlAttribute attribute = node.Attributes[attributeName];
            if (attribute == null)
            {
                return null;
            }
            return attribute.Value;
        }

        /// <summary>
        /// Scans direct children only and returns the inner text of the first whose qualified Name
        /// matches; null for no children or no match, an empty string for an empty element.
        /// </summary>
        public static string GetChildValue(this XmlNode node, string strChildName)
        {
            XmlNode child = node.FirstChild;

            if (child == null) return null;

            if (child.Name == strChildName) return child.InnerText;

            while ((child = child.NextSibling) != null)
            {
                if (child.Name == strChildName) return child.InnerText;
            }

            return null;
        }

        /// <summary>
        /// As GetChildValue, but a first match carrying an xsi:nil attribute gives null, so &lt;a
        /// xsi:nil="true"/&gt; reads like a missing &lt;a&gt;.
        /// </summary>
        public static string GetNullableChildValue(this XmlNode node, string strChildName)
        {
            XmlNode child = node.FirstChild;

            if (child == null) return null;
            if (child.Name == strChildName) {
                if (child.Attributes.GetNamedItem("nil", "http://www.w3.org/2001/XMLSchema-instance") != null)
                    return null;
                else
                    return child.InnerText;
            }

            while ((child = child.NextSibling) != null)
            {
                if (child.Name == strChildName) {
                    if (child.Attributes.GetNamedItem("nil", "http://www.w3.org/2001/XMLSchema-instance") != null)
                        return null;
                    else
                        return child.InnerText;
                }
            }

            return null;
        }

        public static string GetChildOuterXml(this XmlNode node, string strChildName)
        {
            XmlNode child = node.FirstChild;

            if (child == null) return null;

            if (child.Name == strChildName) return child.OuterXml;

            while ((child = child.NextSibling) != null)
            {
                if (child.Name == strChildName) return child.OuterXml;
            }

            return null;
        }

        public static string GetPathUntil(this XmlNode node, string stopNode)
        {
            return GetPath(node, string.Empty, stopNode);
        }

        public static string GetPath(this XmlNode node)
        {
            return GetPath(node, string.Empty, null);
        }

        /// <summary>
        /// Prepends "/" + Name at each ancestor. For &lt;c&gt; in &lt;b&gt; in &lt;a&gt;, GetPath
        /// gives "/#document/a/b/c", as the document node counts; GetPathUntil(c, "a") excludes
        /// &lt;a&gt; and drops the leading slash, giving "b/c".
        /// </summary>
        static string GetPath(XmlNode node, string path, string stopNode)
        {
            if (node == null) return path;

            if (stopNode == node.Name)
            {
                return path.Substring(1);
            }
            return GetPath(node.ParentNode, @"/" + node.Name + path, stopNode);
        }

        /// <summary>
        /// XmlConvert.ToBoolean accepts true, false, 1 or 0 and throws otherwise. A present value
        /// wins; an absent or empty child gives false if notAllowedMeansDenied, else null; a null
        /// node gives null.
        /// </summary>
        public static bool? GetResult(this XmlNode node, bool notAllowedMeansDenied, string strRight)
        {
            if (node != null )
            {
                bool? isAllowed = null;
                if (!string.IsNullOrEmpty(node.GetChildValue(strRight)))
                {
                    isAllowed = XmlConvert.ToBoolean(node.GetChildValue(strRight));
                }
                if (isAllowed != null)
                {
                    if (isAllowed == false)
                    {
                        return false;
                    }
                    return true;
                }
                else
                {
                    if (notAllowedMeansDenied)
                    {
                        return false;
                    }
                }
            }
            return null;
        }

        #region and
        /// <summary>
        /// Any null operand makes the result null.
        /// </summary>
        public static bool? And(this bool? a, bool? b)
        {
            if (a != null && b != null)
                return a.Value && b.Value;
            else
                return null;
        }
        #endregion and

        #region Or
        /// <summary>
        /// A true side wins; otherwise false if either side is known, null only when both are null,
        /// e.g. false Or null gives false.
        /// </summary>
        public static bool? Or(this bool? a, bool? b)
        {
            if (a != null)
            {
                if (a.Value)
                    return true;

                if (b != null && b.Value)
                    return true;

                return false;
            }
            else if (b != null)
            {
                return b.Value;
            }

            return null;
        }

        /// <summary>
        /// Never null: a null right operand counts as false.
        /// </summary>
        public static bool? Or(this bool a, bool? b)
        {
            if (a)
                return true;
            else if (b != null && b.Value)
                return true;
            return false;
        }

        public static bool? Or(this bool a, bool b)
        {
            return a || b;
        }

        #endregion Or

        #region Request Extension
        /// <summary>
        /// Returns the header's raw value unparsed, e.g. a weighted language list; a null request
        /// or missing header gives "en".
        /// </summary>
        public static string GetCulture(this IHttpRequest request)
        {
            if (request == null) return "en";

            var culture = request.Headers["Accept-Language"];

            return culture == null ? "en" : culture.Value;
        }

        #endregion
    }
}
