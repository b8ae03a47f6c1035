/*
 * Writes named values into XML as child elements that carry a type attribute, and reads them back.
 * It can also copy those values onto an object's members by reflection. The AddValue overloads
 * pick a typed writer, and each writer calls CreateChildNode to emit either a Value element with a
 * name attribute or an element named after the value. A null value is written as nil="true".
 * GetName, GetValue, GetValueType and GetSqlDbType decode such a node, and FillValues pairs each
 * child node with a public property or field that has the same name.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Data;
using System.Globalization;

namespace ZalriRex.ContextData
{
    /// <summary>
    /// Encapsulation of xml name and value pairs
    /// </summary>
    public static class XmlPacking
    {
        /// <summary>
        /// The parent must be a node inside a document, because the new node is created through
        /// parent.OwnerDocument. That property is null on an XmlDocument itself, so a document
        /// cannot be the parent.
        /// </summary>
        private static XmlNode CreateChildNode(XmlNode parent, string dataType, string name, XmlPackingFormat format)
        {
            XmlNode nNode;
            if (format == XmlPackingFormat.Value)
            {
                nNode = parent.OwnerDocument.CreateElement(ElementDataNodeName.ValueNode);
                XmlAttribute attName = parent.OwnerDocument.CreateAttribute("name");
                attName.Value = name;
                nNode.Attributes.Append(attName);
            }
            else
            {
                // EncodeLocalName turns characters that are not valid in a name into escapes. For
                // example, "first name" becomes "first_x0020_name", and GetName decodes it back.
                nNode = parent.OwnerDocument.CreateElement(XmlConvert.EncodeLocalName(name));
            }
            // When dataType is null or empty, no type attribute is written. Readers then treat the
            // node as a string.
            if (!string.IsNullOrEmpty(dataType))
            {
                XmlAttribute attType = parent.OwnerDocument.CreateAttribute("type");
                attType.Value = dataType;
                nNode.Attributes.Append(attType);
            }
            parent.AppendChild(nNode);
            return nNode;
        }

        public static string GetName(XmlNode node)
        {
            // A name attribute takes priority over the element name. This lets nodes written in
            // the Value format and nodes written in other formats be read the same way.
            XmlAttribute attName = node.Attributes["name"];
            if (attName != null)
                return attName.Value;
            return XmlConvert.DecodeName(node.LocalName);
        }

        public static Type GetValueType(XmlNode node)
        {
            XmlAttribute attType = node.Attributes["type"];

            // A missing type attribute means string. This matches the string writer, which never
            // writes a type attribute.
            if (attType == null || attType.Value.Equals("string"))
                return typeof(string);
            if (attType.Value.Equals("bool"))
                return typeof(bool);
            if (attType.Value.Equals("int"))
                return typeof(int);
            if (attType.Value.Equals("long"))
                return typeof(long);
            if (attType.Value.Equals("date"))
                return typeof(DateTime);
            if (attType.Value.Equals("time"))
                return typeof(DateTime);
            if (attType.Value.Equals("datetime"))
                return typeof(DateTime);

            // Any other value is looked up as a .NET type name, and Type.GetType returns null when
            // the name cannot be resolved.
            return Type.GetType(attType.Value);
        }

        public static SqlDbType GetSqlDbType(XmlNode node)
        {
            XmlAttribute attType = node.Attributes["type"];

            if (attType == null || attType.Value.Equals("string"))
                return SqlDbType.NVarChar;
            if (attType.Value.Equals("bool"))
                return SqlDbType.Bit;
            if (attType.Value.Equals("int"))
                return SqlDbType.Int;
            if (attType.Value.Equals("long"))
                return SqlDbType.BigInt;
            if (attType.Value.Equals("date"))
                return SqlDbType.DateTime;
            if (attType.Value.Equals("time"))
                return SqlDbType.DateTime;
            if (attType.Value.Equals("datetime"))
                return SqlDbType.DateTime;

            // Any type name not listed above maps to Variant.
            return SqlDbType.Variant;
        }

        public static object GetValue(XmlNode node)
        {
            XmlAttribute attType = node.Attributes["type"];
            XmlAttribute attNil = node.Attributes["nil"];
            object obj;
            bool nil = false;

            // bool.Parse ignores case, so it accepts both "true" from the object overload and
            // "True" (bool.TrueString) from the string overload. Any other text throws.
            if (attNil != null) nil = bool.Parse(attNil.Value);

            // Each typed branch parses with XmlConvert, using the same format strings that
            // AddValue writes, so a value written here reads back as the same type. An unknown
            // type yields null.
            if (attType == null)
                obj = nil ? null : node.InnerText;
            else if (attType.Value.Equals("string"))
                obj = nil ? null : node.InnerText;
            else if (attType.Value.Equals("bool"))
                obj = XmlConvert.ToBoolean(node.InnerText);
            else if (attType.Value.Equals("int"))
                obj = XmlConvert.ToInt32(node.InnerText);
            else if (attType.Value.Equals("long"))
                obj = XmlConvert.ToInt64(node.InnerText);
            else if (attType.Value.Equals("date"))
                obj = XmlConvert.ToDateTime(node.InnerText, "yyyy-MM-dd");
            else if (attType.Value.Equals("time"))
                obj = XmlConvert.ToDateTime(node.InnerText, "HH:mm:sszzzzzz");
            else if (attType.Value.Equals("datetime"))
                obj = XmlConvert.ToDateTime(node.InnerText, "yyyy-MM-ddTHH:mm:sszzzzzz");
            else
                obj = null;

            return obj;
        }

        /// <summary>
        /// With no format given, the Auto format is used, so the child element is named after the
        /// value unless a Value format is requested.
        /// </summary>
        public static void AddValue(XmlNode parent, string name, object value)
        {
            AddValue(parent, name, value, XmlPackingFormat.Auto);
        }
        /// <summary>
        /// Dispatch uses exact type matches. A short or double is not matched and falls through to
        /// ToString, which for a double depends on the current culture. For example, 1.5 may be
        /// written as "1,5", with no type attribute, and is read back as a string.
        /// </summary>
        public static void AddValue(XmlNode parent, string name, object value, XmlPackingFormat format)
        {
            if (value == null)
            {
                XmlNode nNode = CreateChildNode(parent, null, name, format);
                XmlAttribute attNil = nNode.OwnerDocument.CreateAttribute("nil");
                attNil.Value = "true";
                nNode.Attributes.Append(attNil);
                return;
            }
            Type type = value.GetType();
            if (type.Equals(typeof(bool)))
            {
                // The cast makes the compiler pick the typed overload rather than this object
                // overload. Without it the call would recurse into this method.
                AddValue(parent, name, (bool)value, format);
                return;
            }
            if (type.Equals(typeof(int)))
            {
                AddValue(parent, name, (int)value, format);
                return;
            }
            if (type.Equals(typeof(long)))
            {
                AddValue(parent, name, (long)value, format);
                return;
            }
            if (type.Equals(typeof(DateTime)))
            {
                AddValue(parent, name, (DateTime)value, format);
                return;
            }
            AddValue(parent, name, value.ToString(), format);
        }
        public static void AddValue(XmlNode parent, string name, string value)
        {
            AddValue(parent, name, value, XmlPackingFormat.Auto);
        }
        /// <summary>
        /// A null string still gets a node, marked nil="True", so readers can tell it apart from an
        /// empty string, which is written as an element with no text.
        /// </summary>
        public static void AddValue(XmlNode parent, string name, string value, XmlPackingFormat format)
        {
            XmlNode nNode = CreateChildNode(parent, null, name, format);
            if (value == null)
            {
                XmlAttribute attName = nNode.OwnerDocument.CreateAttribute("nil");
                attName.Value = bool.TrueString;
                nNode.Attributes.Append(attName);
                return;
            }
            nNode.AppendChild(nNode.OwnerDocument.CreateTextNode(value));
        }

        public static void AddValue(XmlNode parent, string name, bool value)
        {
            AddValue(parent, name, value, XmlPackingFormat.Auto);
        }
        public static void AddValue(XmlNode parent, string name, bool value, XmlPackingFormat format)
        {
            XmlNode nNode = CreateChildNode(parent, "bool", name, format);
            nNode.AppendChild(nNode.OwnerDocument.CreateTextNode(value ? "true" : "false"));
        }
        public static void AddValue(XmlNode parent, string name, int value)
        {
            AddValue(parent, name, value, XmlPackingFormat.Auto);
        }
        public static void AddValue(XmlNode parent, string name, int value, XmlPackingFormat format)
        {
            XmlNode nNode = CreateChildNode(parent, "int", name, format);
            nNode.AppendChild(nNode.OwnerDocument.CreateTextNode(value.ToString()));
        }
        public static void AddValue(XmlNode parent, string name, long value)
        {
            AddValue(parent, name, value, XmlPackingFormat.Auto);
        }
        public static void AddValue(XmlNode parent, string name, long value, XmlPackingFormat format)
        {
            XmlNode nNode = CreateChildNode(parent, "long", name, format);
            nNode.AppendChild(nNode.OwnerDocument.CreateTextNode(value.ToString()));
        }

        public static void AddValue(XmlNode parent, string name, DateTime value)
        {
            AddValue(parent, name, value, true, true, XmlPackingFormat.Auto);
        }
        public static void AddValue(XmlNode parent, string name, DateTime value, bool includeDate, bool includeTime)
        {
            AddValue(parent, name, value, includeDate, includeTime, XmlPackingFormat.Auto);
        }
        public static void AddValue(XmlNode parent, string name, DateTime value, XmlPackingFormat format)
        {
            AddValue(parent, name, value, true, true, format);
        }
        /// <summary>
        /// Both flags set writes "datetime", date only writes "date", and time only writes "time".
        /// With both flags false, nothing is appended at all.
        /// </summary>
        public static void AddValue(XmlNode parent, string name, DateTime value, bool includeDate, bool includeTime, XmlPackingFormat format)
        {
            if (includeDate)
            {

                if (includeTime)
                {
                    XmlNode nNode = CreateChildNode(parent, "datetime", name, format);
                    // The invariant culture, together with the exact pattern that GetValue parses,
                    // keeps the text readable no matter which culture wrote it.
                    nNode.AppendChild(nNode.OwnerDocument.CreateTextNode(value.ToString("yyyy-MM-ddTHH:mm:sszzzzzz", CultureInfo.InvariantCulture)));
                    return;
                }
                XmlNode nNode2 = CreateChildNode(parent, "date", name, format);
                nNode2.AppendChild(nNode2.OwnerDocument.CreateTextNode(value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));
                return;
            }
            if (includeTime)
            {
                XmlNode nNode = CreateChildNode(parent, "time", name, format);
                nNode.AppendChild(nNode.OwnerDocument.CreateTextNode(value.ToString("HH:mm:sszzzzzz", CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>
        /// A property is checked before a field with the same name. Both lookups find only public
        /// members. A node with no matching member is skipped.
        /// </summary>
        public static void FillValues(XmlNode parent, object target)
        {
            Type type = target.GetType();
            foreach (XmlNode node in parent)
            {
                string fieldName = GetName(node);
                try
                {
                    // An exception from the lookup itself, such as an ambiguous match, is caught
                    // by the outer handler, and that node is skipped.
                    PropertyInfo prop = type.GetProperty(fieldName);
                    if (prop != null)
                    {
                        try
                        {
                            // An exception from parsing or assigning is swallowed, and the member
                            // keeps its old value. For example, a node with type="int" and text 42
                            // sets a public int property, but throws on a string property, and
                            // that property is left unchanged.
                            prop.SetValue(target, GetValue(node), null);
                        }
                        catch
                        {
                        }
                        continue;
                    }
                    FieldInfo fld = type.GetField(fieldName);
                    if (fld != null)
                    {
                        try
                        {
                            fld.SetValue(target, GetValue(node));
                        }
                        catch
                        {
                        }
                        continue;
                    }
                }
                catch
                {
                }
            }
        }
    }
}
