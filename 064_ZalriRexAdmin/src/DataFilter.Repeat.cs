using System;
using System.Collections.Generic;
using System.Xml;

namespace ZalriRex.Admin
{
    /// <summary>
    /// Defines an outbound list filter.
    /// </summary>
    public class DataFilter
    {
        /// <summary>
        /// Determinates the filter operators
        /// </summary>
        public class OperatorsHelper
        {
            /// <summary>
            /// Determinates the filter operators
            /// </summary>
            public enum OperatorType
            {
                IsNotNull,   // Unary
                IsNull,      // Unary 
                IsTrue,      // Unary
                IsFalse,     // Unary
                Equal,       // Binary
                NotEqual,    // Binary
                Inferior,    // Binary
                InferiorOrEqual,     // Binary
                Superior,    // Binary
                SuperiorOrEqual,     // Binary
                Like,        // Binary
                NotLike,     // Binary
                IsBefore,    // Binary (datetime)
                IsAfter,     // Binary (datetime)
                IsInThePast,  // unary (datetime)
                IsInTheFuture,    // unary (datetime)
                IsXMinutesInThePast,    //Binary (datetime)
                IsXMinutesInTheFuture,    //Binary (datetime)
                IsLessthanXMinutesInThePast,    //Binary (datetime)
                IsLessThanXMinutesInTheFuture,    //Binary (datetime)
                IsEmpty, //Unary
                IsNotEmpty,     //Unary
                IsNullOrEmpty,      //Unary
                IsNotNullAndNotEmpty,    //Unary
                In,         //in (list)
                InAvailableSkills,
            }

            /// <summary>
            /// Indexed by the OperatorType integer value, so it must stay in the same order and
            /// length as the enum. Adding an operator without a matching entry makes IsUnary throw
            /// an index error.
            /// </summary>
            private static bool[] m_Unary = {
                true, // IsNotNull, // Unary
                true, // IsNull,    // Unary 
                true, // IsTrue,    // Unary
                true, // IsFalse,   // Unary
                false,// Equal,       // Binary
                false,// NotEqual,    // Binary
                false,// Inferior,    // Binary
                false,// InferiorOrEqual,     // Binary
                false,// Superior,    // Binary
                false,// SuperiorOrEqual,     // Binary
                false,// Like,        // Binary
                false,// NotLike,     // Binary
                false,// IsBefore,    // Binary (datetime)
                false,// IsAfter,     // Binary (datetime)
                true,// IsInThePast  // unary (datetime)
                true,// IsInTheFuture    // unary (datetime)
                false,//IsXMinutesInThePast Binary (datetime)
                false,//IsXMinutesInTheFuture Binary (datetime)
                false,//IsLessthanXMinutesInThePast Binary (datetime)
                false,//IsLessThanXMinutesInTheFuture Binary (datetime)
                true,//IsEmpty
                true,//IsNotEmpty
                true,//IsNullOrEmpty
                true,//IsNotNullAndNotEmpty
                false,//In
                false,//InAvailableSkills
                };

            /// <summary>
            /// Instanciates the available operators for numeric field type.
            /// </summary>
            public static List<OperatorsHelper> NumericOperators = new List<OperatorsHelper>();
            /// <summary>
            /// Instanciates the available operators for string field type.
            /// </summary>
            public static List<OperatorsHelper> StringOperators = new List<OperatorsHelper>();
            /// <summary>
            /// Instanciates the available operators for boolean fiels type.
            /// </summary>
            public static List<OperatorsHelper> BooleanOperators = new List<OperatorsHelper>();
            /// <summary>
            /// Instanciates the available operators for datetime field type.
            /// </summary>
            public static List<OperatorsHelper> DatetimeOperators = new List<OperatorsHelper>();
            /// <summary>
            /// Each list sets which operators are offered for a field type, in display order.
            /// </summary>
            static OperatorsHelper()
            {
                //---For Numeric fields
                NumericOperators.Add(new OperatorsHelper(OperatorType.IsNotNull));
                NumericOperators.Add(new OperatorsHelper(OperatorType.IsNull));
                NumericOperators.Add(new OperatorsHelper(OperatorType.Equal));
                NumericOperators.Add(new OperatorsHelper(OperatorType.NotEqual));
                NumericOperators.Add(new OperatorsHelper(OperatorType.Inferior));
                NumericOperators.Add(new OperatorsHelper(OperatorType.InferiorOrEqual));
                NumericOperators.Add(new OperatorsHelper(OperatorType.Superior));
                NumericOperators.Add(new OperatorsHelper(OperatorType.SuperiorOrEqual));
                // In is offered for numeric and string fields only. InAvailableSkills is offered
                // for string fields only.
                NumericOperators.Add(new OperatorsHelper(OperatorType.In));
                
                //---For String
                StringOperators.Add(new OperatorsHelper(OperatorType.IsNotNull));
                StringOperators.Add(new OperatorsHelper(OperatorType.IsNull));
                StringOperators.Add(new OperatorsHelper(OperatorType.Equal));
                StringOperators.Add(new OperatorsHelper(OperatorType.NotEqual));
                StringOperators.Add(new OperatorsHelper(OperatorType.Inferior));
                StringOperators.Add(new OperatorsHelper(OperatorType.InferiorOrEqual));
                StringOperators.Add(new OperatorsHelper(OperatorType.Superior));
                StringOperators.Add(new OperatorsHelper(OperatorType.SuperiorOrEqual));
                StringOperators.Add(new OperatorsHelper(OperatorType.Like));
                StringOperators.Add(new OperatorsHelper(OperatorType.NotLike));
                StringOperators.Add(new OperatorsHelper(OperatorType.In));
                StringOperators.Add(new OperatorsHelper(OperatorType.InAvailableSkills));

                //---For Boolean
                BooleanOperators.Add(new OperatorsHelper(OperatorType.IsNotNull));
                BooleanOperators.Add(new OperatorsHelper(OperatorType.IsNull));
                BooleanOperators.Add(new OperatorsHelper(OperatorType.IsTrue));
                BooleanOperators.Add(new OperatorsHelper(OperatorType.IsFalse));

                //---For Datetime
                DatetimeOperators.Add(new OperatorsHelper(OperatorType.IsNotNull));
                DatetimeOperators.Add(new OperatorsHelper(OperatorType.IsNull));
                DatetimeOperators.Add(new OperatorsHelper(OperatorType.Equal));
                DatetimeOperators.Add(new OperatorsHelper(OperatorType.NotEqual));
                DatetimeOperators.Add(new OperatorsHelper(OperatorType.Inferior));
                DatetimeOperators.Add(new OperatorsHelper(OperatorType.InferiorOrEqual));
                DatetimeOperators.Add(new OperatorsHelper(OperatorType.Superior));
                DatetimeOperators.Add(new OperatorsHelper(OperatorType.SuperiorOrEqual));
                DatetimeOperators.Add(new OperatorsHelper(OperatorType.IsBefore));
                DatetimeOperators.Add(new OperatorsHelper(OperatorType.IsAfter));
                DatetimeOperators.Add(new OperatorsHelper(OperatorType.IsInThePast));
                DatetimeOperators.Add(new OperatorsHelper(OperatorType.IsInTheFuture));
                DatetimeOperators.Add(new OperatorsHelper(OperatorType.IsXMinutesInThePast));
                DatetimeOperators.Add(new OperatorsHelper(OperatorType.IsXMinutesInTheFuture));
                DatetimeOperators.Add(new OperatorsHelper(OperatorType.IsLessthanXMinutesInThePast));
                DatetimeOperators.Add(new OperatorsHelper(OperatorType.IsLessThanXMinutesInTheFuture));
            }
            /// <summary>
            /// Instanciates a new operator.
            /// </summary>
            /// <param name="type">The opeartor type.</param>
            public OperatorsHelper(OperatorType type)
            {
                this.m_Type = type;
            }

            #region Members
            private OperatorType m_Type;
            /// <summary>
            /// Get or set the operator type.
            /// </summary>
            public OperatorType Type
            {
                get { return this.m_Type; }
                set { this.m_Type = value; }
            }
            /// <summary>
            /// Get the operator description.
            /// </summary>
            public String Description
            {
                
                // The text is read from a non-public static resource named "OperatorType" plus the
                // member name. An operator without a resource makes this getter throw.
                get {
                    return typeof(ZalriRex.Admin.Resources).InvokeMember(
                    typeof(OperatorType).Name + this.m_Type.ToString(),
                    System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.NonPublic,
                    null, null, null).ToString();
                }
            }
            /// <summary>
            /// Get the operator value.
            /// </summary>
            public OperatorsHelper Value
            {
                // Returns the instance itself, so a list of helpers can bind both its display and
                // its value members to this type.
                get { return this; }
            }
            /// <summary>
            /// Get a boolean indicating whether the filter operator is unary.<para/>
            /// A filter is unary if it have no operands.
            /// </summary>
            public bool IsUnary
            {
                // True means the operator takes no operand. Examples are IsNull, IsInThePast and
                // IsEmpty.
                get { return m_Unary[(int)this.m_Type]; }
            }
            #endregion
        }

        /// <summary>
        /// Written to XML as its integer value, so the member order is part of the stored format.
        /// </summary>
        public enum Aggregator
        {
            None,
            AbsoluteAggregatedValue,
            AbsoluteRemainingAggregated,
            RelativeAggregatedValue,
            RelativeRemainingAggregated
        }

        /// <summary>
        /// Matched by member name in QuotaCombinationHelper, so renaming a member breaks stored
        /// names.
        /// </summary>
        public enum QuotaCombination
        {
            None,
            MaxAbsoluteProgress,
            MaxAbsoluteRemaining,
            MaxRelativeProgress,
            MaxRelativeRemaining,
            MinAbsoluteProgress,
            MinAbsoluteRemaining,
            MinRelativeProgress,
            MinRelativeRemaining
        }

        /// <summary>
        /// Helper for QuotaCombinations enumeration
        /// </summary>
        public class QuotaCombinationHelper
        {
            public QuotaCombinationHelper()
            {
            }

            /// <summary>
            /// Only a name that exactly matches a member other than None is valid. Case matters,
            /// and null or empty names are invalid.
            /// </summary>
            public static bool IsValid(string strName)
            {
                return (GetCombination(strName) != QuotaCombination.None);
            }

            public static QuotaCombination GetCombination(string strName)
            {
                // Skips the zero value (None), so the text "None" is never matched and falls
                // through to None anyway.
                foreach( int value in Enum.GetValues(typeof(QuotaCombination)))
                {
                    switch (value)
                    {
                        case 0:
                            continue;
                        default:
                            // Ordinal, case-sensitive comparison. For example,
                            // "maxAbsoluteProgress" returns None.
                            if(Enum.GetName(typeof(QuotaCombination), value).Equals(strName) )
                                return (QuotaCombination)value;
                            break;
                    }
                }
                return QuotaCombination.None;
            }

        }
        /// <summary>
        /// Defines and outbound filter part.
        /// </summary>
        public class DataFilterPart
        {
            /// <summary>
            /// Parameterless constructor. Here And defaults to false, unlike the XML constructor.
            /// </summary>
            public DataFilterPart() { }

            /// <summary>
            /// Instanciates a new outbound filter part.
            /// </summary>
            /// <param name="node">The filter part xml container.</param>
            public DataFilterPart(XmlNode node)
            {
                // Defaults for missing attributes: operator IsNull, no operand, AND link to the
                // next part, unknown DB type.
                this.m_Operator = OperatorsHelper.OperatorType.IsNull;
                this.m_Operand = null;
                this.m_OperandIsField = false;
                this.m_And = true;
                this.m_DbType = DataFieldsConfiguration.DBTypes.Unknown;
                // Stays -1 if there is no NextPart attribute. Only the value 1 switches the link
                // to OR.
                int next = -1;
                XmlAttribute attr = null;
                // Each attribute is read in its own try block, so one bad value is ignored without
                // losing the others. A null node leaves only the defaults.
                try
                {
                    attr = node.Attributes["FieldName"];
                    if (attr != null)
                    {
                        this.m_FieldName = attr.Value;
                    }
                }
                catch { }
                try
                {
                    attr = node.Attributes["LookupType"];
                    if (attr != null)
                        this.m_LookupType = attr.Value;
                }
                catch { }
                try
                {
                    attr = node.Attributes["Operator"];
                    // An unknown operator name keeps the IsNull default.
                    if (attr != null)
                        this.m_Operator = (OperatorsHelper.OperatorType)Enum.Parse(typeof(OperatorsHelper.OperatorType), attr.Value);
                }
                catch { }
                try
                {
                    attr = node.Attributes["Operand"];
                    if (attr != null)
                        this.m_Operand = attr.Value;
                }
                catch { }

                // LookupOperand overrides Operand when both are present.
                try
                {
                    attr = node.Attributes["LookupOperand"];
                    if (attr != null)
                        this.m_Operand = attr.Value;

                }
                catch { }

                // Read last, so FieldOperand wins over both other operand attributes and marks the
                // operand as a field.
                try
                {
                    attr = node.Attributes["FieldOperand"];
                    if (attr != null)
                    {
                        this.m_Operand = attr.Value;
                        this.m_OperandIsField = true;
                    }
                }
                catch { }
                try
                {
                    attr = node.Attributes["DBType"];
                    if (attr != null)
                        this.m_DbType = (DataFieldsConfiguration.DBTypes)Enum.Parse(typeof(DataFieldsConfiguration.DBTypes), attr.Value);
                }
                catch { }
                try
                {
                    // Stored as an integer. A value outside the enum is still cast without an
                    // error.
                    attr = node.Attributes["Aggregation"];
                    if (attr != null)
                        this.m_Aggregator = (Aggregator)XmlConvert.ToInt32(attr.Value);
                }
                catch { }
                try
                {
                    attr = node.Attributes["AppointmentFunction"];
                    if (attr != null)
                        this.m_AppointmentFunction = bool.Parse(attr.Value);
                }
                catch { }
                try
                {
                    attr = node.Attributes["NextPart"];
                    if (attr != null)
                        next = int.Parse(attr.Value);
                }
                catch { }

                // 1 means OR. 0, a missing attribute or an unparsable value keep AND.
                if (next == 1)
                    this.m_And = false;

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
            private string m_Operand;
            /// <summary>
            /// Get or set the filter operand.
            /// </summary>
            public string  Operand
            {
                get { return this.m_Operand; }
                set { this.m_Operand = value; }
            }
            private bool m_OperandIsField = false;
            /// <summary>
            /// Get or set a boolean indicating whether the field operand is a data field value.
            /// </summary>
            public bool OperandIsField
            {
                get { return this.m_OperandIsField; }
                set { this.m_OperandIsField = value; }
            }
            private bool m_AppointmentFunction = false;
            /// <summary>
            /// Get or set a boolean indicating whether the field operand is a appointment value.
            /// </summary>
            public bool AppointmentFunction
            {
                get { return this.m_AppointmentFunction; }
                set { this.m_AppointmentFunction = value; }
            }
            private OperatorsHelper.OperatorType m_Operator;
            /// <summary>
            /// Get or set the filter operator.
            /// </summary>
            public OperatorsHelper.OperatorType Operator
            {
                get { return this.m_Operator; }
                set { this.m_Operator = value; }
            }
            private DataFieldsConfiguration.DBTypes m_DbType;
            /// <summary>
            /// Get or set the field underlined database type.
            /// </summary>
            public DataFieldsConfiguration.DBTypes DBType
            {
                get { return this.m_DbType; }
                set { this.m_DbType = value; }
            }
            private Aggregator m_Aggregator;
            /// <summary>
            /// Get or set the field aggregation type.
            /// </summary>
            public Aggregator Aggregator
            {
                get { return this.m_Aggregator; }
                set { this.m_Aggregator = value; }
            }

            private string m_LookupType;
            /// <summary>
            /// Get or set the filter lookup type.
            /// </summary>
            public string LookupType
            {
                get { return this.m_LookupType; }
                set { this.m_LookupType = value; }
            }
            /// <summary>
            /// Links this part with the next one. It is not written for the last part, so it is
            /// meaningless there.
            /// </summary>
            private bool m_And;
            /// <summary>
            /// Get or set a boolean indicating whether this outbound filter is and linked with its next one.
            /// </summary>
            public bool And
            {
                get { return this.m_And; }
                set { this.m_And = value; }
            }
            /// <summary>
            /// Convertss the outbound list filter part to its xml container.
            /// </summary>
            /// <param name="doc">The xml document container.</param>
            /// <param name="isLast">A boolean indicating whether this filter part is the last of the list.</param>
            /// <returns>The outbound list filter part xml container.</returns>
            public XmlNode ToXml(XmlDocument doc, bool isLast)
            {
                XmlNode filterpart = doc.CreateElement("FilterPart");
                XmlAttribute attr = doc.CreateAttribute("FieldName");
                attr.Value = this.m_FieldName;
                XmlAttribute attrF = filterpart.Attributes.Append(attr);
                // LookupType is written only when set. On read, a missing attribute leaves it
                // null.
                if (!String.IsNullOrEmpty(this.m_LookupType))
                {
                    attr = doc.CreateAttribute("LookupType");
                    attr.Value = this.m_LookupType.ToString();
                    XmlAttribute attrLk = filterpart.Attributes.Append(attr);
                }
                attr = doc.CreateAttribute("Operator");
                attr.Value = this.m_Operator.ToString();
                XmlAttribute attrop = filterpart.Attributes.Append(attr);
                // The operand goes under Operand or FieldOperand depending on OperandIsField. On
                // read, FieldOperand restores that flag.
                if (this.m_OperandIsField == false)
                {
                    attr = doc.CreateAttribute("Operand");
                    attr.Value = this.m_Operand;
                    XmlAttribute attropnd = filterpart.Attributes.Append(attr);
                }
                else
                {
                    attr = doc.CreateAttribute("FieldOperand");
                    attr.Value = this.m_Operand;
                    XmlAttribute attropndf = filterpart.Attributes.Append(attr);
                }
                attr = doc.CreateAttribute("DBType");
                attr.Value = this.m_DbType.ToString();
                XmlAttribute attrdb = filterpart.Attributes.Append(attr);
                attr = doc.CreateAttribute("Aggregation");
                attr.Value = XmlConvert.ToString((int)this.m_Aggregator);
                XmlAttribute attrag = filterpart.Attributes.Append(attr);
                //---Add appointment function attribut
                attr = doc.CreateAttribute("AppointmentFunction");
                attr.Value = this.m_AppointmentFunction.ToString();
                XmlAttribute attrAppF = filterpart.Attributes.Append(attr);
                // The last part gets no NextPart. "0" stands for AND and "1" for OR, matching the
                // reader.
                if (isLast == false)
                {
                    attr = doc.CreateAttribute("NextPart");
                    if (this.m_And)
                        attr.Value = "0";
                    else
                        attr.Value = "1";
                    XmlAttribute attrnx = filterpart.Attributes.Append(attr);
                }
                return (filterpart);
            }
            #endregion
        }
        /// <summary>
        /// Parts are evaluated in list order, each joined to the next by its own And flag.
        /// </summary>
        private System.Collections.Generic.List<DataFilterPart> m_FilterParts = new List<DataFilterPart>();
        /// <summary>
        /// Gets the outbound list filter parts.
        /// </summary>
        public List<DataFilterPart> Parts
        {
            get { return this.m_FilterParts; }
        }

        /// <summary>
        /// Instanciates a new outbound list filter.
        /// </summary>
        public DataFilter()
        {
        }
        /// <summary>
        /// Instanciates a new outbound list filter.
        /// </summary>
        /// <param name="node">The outbound list filter xml container.</param>
        public DataFilter(XmlNode node)
        {
            if (node == null)
                return;
            // Every child node becomes a part. Non-element children produce default parts, because
            // the attribute reads fail silently.
            for (int ct = 0; ct < node.ChildNodes.Count; ct++ )
                this.m_FilterParts.Add(new DataFilterPart(node.ChildNodes[ct]));
        }

        /// <summary>
        /// Instanciates a new outbound list filter.
        /// </summary>
        /// <param name="doc">The outbound list filter xml container.</param>
        public DataFilter(XmlDocument doc)
        {
            // A null document or one without a root yields an empty filter.
            if (doc == null || doc.DocumentElement == null)
                return;
            for (int ct = 0; ct < doc.DocumentElement.ChildNodes.Count; ct++)
                this.m_FilterParts.Add(new DataFilterPart(doc.DocumentElement.ChildNodes[ct]));
        }

        /// <summary>
        /// Generates a xml container from the outbound list filter.
        /// </summary>
        /// <param name="name">The list name.</param>
        /// <returns>The list filter xml container.</returns>
        public XmlDocument ToXml(string name)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode root = doc.AppendChild(doc.CreateElement(name));
            for (int ct = 0; ct < this.m_FilterParts.Count; ct++)
            {
                // The last index is passed so that only the final part omits NextPart. An empty
                // filter gives a root with no children.
                XmlNode part = doc.DocumentElement.AppendChild(this.m_FilterParts[ct].ToXml(doc, ct == this.m_FilterParts.Count - 1));
            }
            return (doc);
        }
    }
}
