/*
 * Builds, in memory, an XML Schema with five value types: StringValue, IntValue, FloatValue,
 * BoolValue and DateTimeValue. Each one has simple content that extends a built-in XSD type and
 * carries two optional attributes, readonly and system, which both default to "false". Every call
 * creates and returns a new schema object, so callers share no state and may change their copy
 * freely.
 */
using System.Xml;
using System.Xml.Schema;

namespace ZalriRex.ContextData
{
    /// <summary>
    /// Describe the schema of the base complex elements
    /// </summary>
    public static class BaseElements
    {
        /// <summary>
        /// The schema is returned uncompiled. A caller must add it to an XmlSchemaSet and compile
        /// it before any validation uses it.
        /// </summary>
        public static XmlSchema NewBaseSchema()
        {
            XmlSchema schema = new XmlSchema();
            // The "nx" prefix is bound to the same URI as the target namespace, so qualified names
            // written with that prefix resolve to the types declared below.
            schema.Namespaces.Add("nx", "http://schemas.contextdata.example/ContextData");
            schema.TargetNamespace = "http://schemas.contextdata.example/ContextData";

            // These four variables are reused for every type. Each block assigns a new object to
            // all of them before setting anything, so no settings carry over from one type to the
            // next.
            XmlSchemaComplexType type;
            XmlSchemaSimpleContent simpleContent;
            XmlSchemaSimpleContentExtension simpleContentExtension;
            XmlSchemaAttribute attribute;

            // StringValue
            type = new XmlSchemaComplexType();
            // The type is added to Items before it is configured. This works because the
            // collection holds a reference to the same object, and the later assignments change it
            // in place.
            schema.Items.Add(type);
            type.Name = "StringValue";
            simpleContent = new XmlSchemaSimpleContent();
            type.ContentModel = simpleContent;
            simpleContentExtension = new XmlSchemaSimpleContentExtension();
            simpleContent.Content = simpleContentExtension;
            // XmlSchema.Namespace is the XSD namespace, so "string" here means xs:string, not a
            // type in the target namespace.
            simpleContentExtension.BaseTypeName = new XmlQualifiedName("string", XmlSchema.Namespace);
            // attribute readonly
            attribute = new XmlSchemaAttribute();
            type.Attributes.Add(attribute);
            attribute.Name = "readonly";
            // The attribute is optional and defaults to "false", so a validating reader treats an
            // element without it as if readonly="false" were present.
            attribute.Use = XmlSchemaUse.Optional;
            attribute.DefaultValue = "false";
            // attribute system
            attribute = new XmlSchemaAttribute();
            type.Attributes.Add(attribute);
            attribute.Name = "system";
            attribute.Use = XmlSchemaUse.Optional;
            attribute.DefaultValue = "false";

            // IntValue
            type = new XmlSchemaComplexType();
            schema.Items.Add(type);
            type.Name = "IntValue";
            simpleContent = new XmlSchemaSimpleContent();
            type.ContentModel = simpleContent;
            simpleContentExtension = new XmlSchemaSimpleContentExtension();
            simpleContent.Content = simpleContentExtension;
            // xs:integer has no fixed range. A value larger than a 32-bit int still validates
            // against IntValue.
            simpleContentExtension.BaseTypeName = new XmlQualifiedName("integer", XmlSchema.Namespace);
            // attribute readonly
            attribute = new XmlSchemaAttribute();
            type.Attributes.Add(attribute);
            attribute.Name = "readonly";
            attribute.Use = XmlSchemaUse.Optional;
            attribute.DefaultValue = "false";
            // attribute system
            attribute = new XmlSchemaAttribute();
            type.Attributes.Add(attribute);
            attribute.Name = "system";
            attribute.Use = XmlSchemaUse.Optional;
            attribute.DefaultValue = "false";

            // FloatValue
            type = new XmlSchemaComplexType();
            schema.Items.Add(type);
            type.Name = "FloatValue";
            simpleContent = new XmlSchemaSimpleContent();
            type.ContentModel = simpleContent;
            simpleContentExtension = new XmlSchemaSimpleContentExtension();
            simpleContent.Content = simpleContentExtension;
            // xs:float is single precision, so values that need double precision are not stated
            // exactly by this type.
            simpleContentExtension.BaseTypeName = new XmlQualifiedName("float", XmlSchema.Namespace);
            // attribute readonly
            attribute = new XmlSchemaAttribute();
            type.Attributes.Add(attribute);
            attribute.Name = "readonly";
            attribute.Use = XmlSchemaUse.Optional;
            attribute.DefaultValue = "false";
            // attribute system
            attribute = new XmlSchemaAttribute();
            type.Attributes.Add(attribute);
            attribute.Name = "system";
            attribute.Use = XmlSchemaUse.Optional;
            attribute.DefaultValue = "false";

            // BoolValue
            type = new XmlSchemaComplexType();
            schema.Items.Add(type);
            type.Name = "BoolValue";
            simpleContent = new XmlSchemaSimpleContent();
            type.ContentModel = simpleContent;
            simpleContentExtension = new XmlSchemaSimpleContentExtension();
            simpleContent.Content = simpleContentExtension;
            // xs:boolean accepts the lexical forms true, false, 1 and 0.
            simpleContentExtension.BaseTypeName = new XmlQualifiedName("boolean", XmlSchema.Namespace);
            // attribute readonly
            attribute = new XmlSchemaAttribute();
            type.Attributes.Add(attribute);
            attribute.Name = "readonly";
            attribute.Use = XmlSchemaUse.Optional;
            attribute.DefaultValue = "false";
            // attribute system
            attribute = new XmlSchemaAttribute();
            type.Attributes.Add(attribute);
            attribute.Name = "system";
            attribute.Use = XmlSchemaUse.Optional;
            attribute.DefaultValue = "false";

            // DateTimeValue
            type = new XmlSchemaComplexType();
            schema.Items.Add(type);
            type.Name = "DateTimeValue";
            simpleContent = new XmlSchemaSimpleContent();
            type.ContentModel = simpleContent;
            simpleContentExtension = new XmlSchemaSimpleContentExtension();
            simpleContent.Content = simpleContentExtension;
            // xs:dateTime requires a date and a time joined by "T", with an optional time zone
            // offset.
            simpleContentExtension.BaseTypeName = new XmlQualifiedName("dateTime", XmlSchema.Namespace);
            // attribute readonly
            attribute = new XmlSchemaAttribute();
            type.Attributes.Add(attribute);
            attribute.Name = "readonly";
            attribute.Use = XmlSchemaUse.Optional;
            attribute.DefaultValue = "false";
            // attribute system
            attribute = new XmlSchemaAttribute();
            type.Attributes.Add(attribute);
            attribute.Name = "system";
            attribute.Use = XmlSchemaUse.Optional;
            attribute.DefaultValue = "false";

            return schema;
        }
    }
}
