/*
 * Exposes the top-level elements of an XML schema as data-binding properties over XmlNode rows.
 * GetItemProperties builds one ElementDataPropertyDescriptor per schema element on its first call
 * and caches the list, so later changes to Schema are not seen. Each descriptor reads and writes
 * the child element named after its property, converting text to the schema's value type. SetValue
 * records the text from before the first edit in an OriginalValue attribute, and ResetValue
 * restores it.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using ZalriRex.ContextData;
using ZalriRex;
using DataParameter = System.Collections.Generic.KeyValuePair<string, object>;

namespace ZalriRex.ContextData.ComponentModel {
    public abstract class ElementDataTypeDescriptor : ITypedList {
	    List<PropertyDescriptor> m_ListAccessors;

	    protected abstract XmlSchema Schema { get; }
	    protected abstract string Name { get; }
	    protected abstract string ContextId { get; }

	    protected class ElementDataPropertyDescriptor : PropertyDescriptor {
		    Type m_PropertyType;
		    string m_PropertyName;
		    bool m_ReadOnly;

		    ElementDataPropertyDescriptor()
			    : base(null) {
		    }

		    public ElementDataPropertyDescriptor(Type propertyType, string propertyName, bool readOnly)
			    : base(propertyName, new Attribute[0]) {
			    m_PropertyType = propertyType;
			    m_PropertyName = propertyName;
			    m_ReadOnly = readOnly;
		    }

		    public override bool CanResetValue(object component) {
			    return true;
		    }

		    public override Type ComponentType {
			    get { return typeof(XmlNode); }
		    }

		    public override object GetValue(object component) {
			    XmlNode node = component as XmlNode;

			    if (!(component is XmlNode))
				    throw (new ArgumentException("Invalid XML node", "component"));

			    // The property is read from the direct child element with this name, so rows are
			    // expected as one element per field.
			    XmlNode item = node.SelectSingleNode("./" + m_PropertyName);

			    if (item == null)
				    return null;

			    // The text is converted to the schema type, for example "42" with Int32 gives 42;
			    // without a type the raw text is returned and PropertyType reports string.
			    if (m_PropertyType != null)
				    return Convert.ChangeType(item.InnerText, m_PropertyType);

			    return item.InnerText;
		    }

		    public override bool IsReadOnly {
			    get { return m_ReadOnly; }
		    }

		    public override Type PropertyType {
			    get { if (m_PropertyType == null) return typeof(string); return m_PropertyType; }
		    }

		    public override void ResetValue(object component) {
			    XmlNode node = component as XmlNode;

			    if (!(component is XmlNode))
				    throw (new ArgumentException("Invalid XML node", "component"));

			    XmlNode item = node.SelectSingleNode("./" + m_PropertyName);

			    if (item != null) {
				    // OriginalValue is only present after SetValue has run on this element, so an
				    // unedited field is left unchanged.
				    XmlAttribute attr = item.Attributes["OriginalValue"];

				    if (attr != null)
					    item.InnerText = attr.Value;
			    }
		    }

		    public override void SetValue(object component, object value) {
			    XmlNode node = component as XmlNode;

			    if (node == null)
				    throw (new ArgumentException("Invalid XML node", "component"));

			    XmlNode item = node.SelectSingleNode("./" + m_PropertyName);

			    // A missing field is created on first write, so setting works on rows that lacked
			    // the element.
			    if (item == null) {
				    item = node.OwnerDocument.CreateElement(m_PropertyName);
				    node.AppendChild(item);
			    }

			    // Only the first write saves the old text, so later edits keep the value from
			    // before any change; a newly created element saves an empty string.
			    if (item.Attributes["OriginalValue"] == null) {
				    XmlAttribute attr = item.OwnerDocument.CreateAttribute("OriginalValue");
				    item.Attributes.Append(attr);
				    attr.Value = item.InnerText;
			    }

			    item.InnerText = value.ToString();
		    }

		    public override bool ShouldSerializeValue(object component) {
			    return true;
		    }
	    }

	    #region ITypedList Members

	    public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) {
		    if (m_ListAccessors == null) {
			    XmlSchema schema = Schema;

			    m_ListAccessors = new List<PropertyDescriptor>();

			    // ElementSchemaType is filled in only by schema compilation, so Schema must return
			    // a compiled schema.
			    foreach (DictionaryEntry de in schema.Elements) {
				    if (de.Value is XmlSchemaElement) {
					    XmlSchemaElement element = (XmlSchemaElement)de.Value;

					    Trace.WriteLine(element.Name + " " + element.ElementSchemaType.Name + " " + element.ElementSchemaType.Datatype.ValueType.FullName);
					    m_ListAccessors.Add(new ElementDataPropertyDescriptor(element.ElementSchemaType.Datatype.ValueType, element.Name, false));
				    }
			    }
		    }

		    return new PropertyDescriptorCollection(m_ListAccessors.ToArray());
	    }

	    public string GetListName(PropertyDescriptor[] listAccessors) {
		    return Name;
	    }

	    #endregion
    }
}
