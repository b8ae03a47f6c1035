using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace ZalriRex.Data
{
	/// <summary>
	/// Writes [DBSerializable] objects as XML: each stored property (DBSerializableField, not
	/// DBXmlIgnore) becomes an attribute of the object's element, named after the property or the
	/// RefName of its DBXmlForeignReference; a DBXmlElement property becomes a child element holding
	/// its objects.
	/// </summary>
	public static class XmlManager
	{
		/// <summary>
		/// Writes obj into node; a collection gives one child element per item, named by the item
		/// class's DBXmlElement or its type name. depth is how many levels of DBXmlElement
		/// properties are followed. Returns false when writing failed.
		/// </summary>
		public static bool ToXml(XmlDocument doc, XmlNode node, object obj, int depth)
		{
			try {
				Write(doc, node, obj, depth);
				return true;
			} catch (Exception e) {
				Trace.WriteLine(e.ToString(), "XmlManager");
				return false;
			}
		}

		static void Write(XmlDocument doc, XmlNode node, object obj, int depth)
		{
			if (obj == null)
				return;
			IEnumerable items = obj as IEnumerable;
			if (items != null && !(obj is string)) {
				foreach (object item in items) {
					if (item == null)
						continue;
					var element = (DBXmlElementAttribute)Attribute.GetCustomAttribute(item.GetType(), typeof(DBXmlElementAttribute), true);
					Write(doc, node.AppendChild(doc.CreateElement(element != null ? element.Name : item.GetType().Name)), item, depth);
				}
				return;
			}
			foreach (PropertyInfo pi in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
				if (pi.GetIndexParameters().Length > 0 || Attribute.IsDefined(pi, typeof(DBXmlIgnoreAttribute), true))
					continue;
				var element = (DBXmlElementAttribute)Attribute.GetCustomAttribute(pi, typeof(DBXmlElementAttribute), true);
				if (element != null) {
					if (depth > 0)
						Write(doc, node.AppendChild(doc.CreateElement(element.Name)), pi.GetValue(obj, null), depth - 1);
					continue;
				}
				if (!Attribute.IsDefined(pi, typeof(DBSerializableFieldAttribute), true))
					continue;
				object value = pi.GetValue(obj, null);
				if (value == null)
					continue;
				var reference = (DBXmlForeignReferenceAttribute)Attribute.GetCustomAttribute(pi, typeof(DBXmlForeignReferenceAttribute), true);
				string name = reference != null ? reference.RefName : pi.Name;
				XmlDocument xml = value as XmlDocument;
				if (xml != null) {
					if (xml.DocumentElement != null)
						node.AppendChild(doc.CreateElement(name)).AppendChild(doc.ImportNode(xml.DocumentElement, true));
				} else {
					((XmlElement)node).SetAttribute(name, Format(value));
				}
			}
		}

		static string Format(object value)
		{
			if (value is bool)
				return XmlConvert.ToString((bool)value);
			if (value is DateTime)
				return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
			if (value is byte[])
				return Convert.ToBase64String((byte[])value);
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
