/*
 * Models a user-built row filter as an ordered list of parts and converts it to and from XML. Each
 * DataFilterPart reads its settings from the attributes of one XML child node. When an attribute
 * is missing or does not parse, the part keeps a default for it, and ToXml writes the settings
 * back as a FilterPart element. A part's And flag links it to the part that follows, so the flag
 * is stored as a NextPart attribute on every part except the last. OperatorsHelper pairs an
 * operator value with its unary flag and resource text, and QuotaCombinationHelper maps
 * combination names to enum values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using ZalriRex.Data;

namespace ZalriRex.Admin
{
    /// <summary>
    /// Helper class representing a dynamic data filter
    /// </summary>
    public class DataFilter
    {
        /// <summary>
        /// Helper to resolve quota combinations by name
        /// </summary>
        public class QuotaCombinationHelper
        {
            /// <summary>
            /// Determines whether the string content is a valid one
            /// </summary>
            public static bool IsValid(string strName)
            {
                // Only a name that matches a member other than None counts, so "None" itself, null
                // and unknown names all give false. Example: "MinRelativeRemaining" gives true,
                // while "minrelativeremaining" gives false because the comparison is case
                // sensitive.
                if (GetCombination(strName) != QuotaCombination.None)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Return the combination corresponding to the string
            /// </summary>
            public static QuotaCombination GetCombination(string strName)
            {
                // Walks every declared value, converts it back to its name and compares that name
                // with strName using ordinal, case-sensitive string equality; the first match is
                // returned. None is skipped, so it can only come back as the not-found result.
                foreach (int iCombination in Enum.GetValues(typeof(QuotaCombination)))
                {
                    if (iCombination == (int)QuotaCombination.None)
                        continue;
                    if (Enum.GetName(typeof(QuotaCombination), iCombination).Equals(strName))
                    {
                        return (QuotaCombination)iCombination;
                    }
                }
                // Also reached for a null strName, since Equals(null) is false for every name.
                return QuotaCombination.None;
            }
        }

        /// <summary>
        /// The member names are the lookup keys for QuotaCombinationHelper, so renaming a member
        /// changes which strings are accepted.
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
            MinRelativeRemaining,
            // The contacts provider's combinations (system filters and sort orders). The helper
            // finds a combination by its one name, so each has its own value.
            MaxQuotaIsCompleted,
            MaxQuotaIsNotCompleted,
            MaxQuotaIsWaiting,
            MaxQuotaIsNotWaiting,
            MinQuotaIsCompleted,
            MinQuotaIsNotCompleted,
            MinQuotaIsWaiting,
            MinQuotaIsNotWaiting,
            MaxWithoutValueToNull,
            MaxWithValueToNull,
            MaxReversedWithoutValueToNull,
            MaxReversedWithValueToNull,
            MinWithoutValueToNull,
            MinWithValueToNull,
            MinReversedWithoutValueToNull,
            MinReversedWithValueToNull,
        }

        /// <summary>
        /// Aggregation is stored in XML as the integer value, so the alias names at the end read
        /// and write exactly like the members they equal. Reordering the first five members would
        /// change how saved filters are read back.
        /// </summary>
        public enum Aggregator
        {
            None,
            AbsoluteAggregatedValue,
            AbsoluteRemainingAggregated,
            RelativeAggregatedValue,
            RelativeRemainingAggregated,
            // The contacts provider's spellings.
            AvgCompleted = AbsoluteAggregatedValue,
            AvgWaiting = AbsoluteRemainingAggregated,
            PercentageCompleted = RelativeAggregatedValue,
            PercentageWaiting = RelativeRemainingAggregated
        }

        /// <summary>
        /// Sub class that defines all the operators available for filtering parts
        /// </summary>
        public class OperatorsHelper
            {
                /// <summary>
                /// An alias has the same value as its target, so it shares the target's unary flag.
                /// Reading XML with Enum.Parse accepts either the alias or the target name.
                /// </summary>
                public enum OperatorType
                {
                    IsNotNull,
                    IsNull,
                    IsTrue,
                    IsFalse,
                    Equal,
                    NotEqual,
                    Inferior,
                    InferiorOrEqual,
                    Superior,
                    SuperiorOrEqual,
                    Like,
                    NotLike,
                    IsBefore,
                    IsAfter,
                    IsInThePast,
                    IsInTheFuture,
                    IsXMinutesInThePast,
                    IsXMinutesInTheFuture,
                    IsLessthanXMinutesInThePast,
                    IsLessThanXMinutesInTheFuture,
                    IsEmpty,
                    IsNotEmpty,
                    IsNullOrEmpty,
                    IsNotNullAndNotEmpty,
                    In,
                    InAvailableSkills,
                    // The contacts provider's spellings of the operators above, then its own
                    // operators (flagged at the end of m_Unary).
                    IsEqualTo = Equal,
                    IsSameAsConstant = NotEqual,
                    Less = Inferior,
                    LessOrEqual = InferiorOrEqual,
                    Greater = Superior,
                    GreaterOrEqual = SuperiorOrEqual,
                    LessThanDateTime = IsInThePast,
                    GreaterThanDateTime = IsInTheFuture,
                    LessCurrTimeMinutes = IsXMinutesInThePast,
                    CurrTimeLessMinutes = IsXMinutesInTheFuture,
                    CurrTimeGreaterMinutes = IsLessthanXMinutesInThePast,
                    GreaterCurrTimeMinutes = IsLessThanXMinutesInTheFuture,
                    EmptyString = IsNullOrEmpty,
                    NotEmptyNotEmptyString = IsNotNullAndNotEmpty,
                    FromList = In,
                    SkillsRequirement = InAvailableSkills,
                    /// <summary>
                    /// The explicit 26 follows on from InAvailableSkills (25), so the provider's
                    /// own operators take values 26 to 32 with no gap. Those values line up with
                    /// the last seven m_Unary entries.
                    /// </summary>
                    LessMinutesWithoutCalling = 26,
                    GreaterMinutesWithoutCalling,
                    IsEmptyQuotas,
                    IsEmptyOrEmptyStringValue,
                    NotEmptyString,
                    StringContainsNot,
                    NotUserActivity = StringContainsNot,
                    StringBeginsWith,
                    SystemActivity = StringBeginsWith
                }

                /// <summary>
                /// Unary flag per operator, indexed by the integer value of OperatorType; filled
                /// once in the static constructor.
                /// </summary>
                static bool[] m_Unary;

                private OperatorType m_Type;

                /// <summary>
                /// Runs once, before the type is first used, and builds the flag table and the four
                /// per-type operator lists.
                /// </summary>
                static OperatorsHelper()
                {
                    // One flag per OperatorType value, 33 in all. True marks
                    // IsNotNull, IsNull, IsTrue, IsFalse, IsInThePast, IsInTheFuture, IsEmptyQuotas,
                    // IsEmptyOrEmptyStringValue and NotEmptyString. A member
                    // added without a flag makes IsUnary throw IndexOutOfRangeException.
                    m_Unary = new bool[] { true, 
                                            true, 
                                            true,
                                            true,
                                            false, 
                                            false, 
                                            false,
                                            false, 
                                            false, 
                                            false, 
                                            false, 
                                            false,
                                            false, 
                                            false, 
                                            true,
                                            true,
                                            false, 
                                            false,
                                            false,
                                            false,
                                            false,
                                            false,
                                            false,
                                            false,
                                            false,
                                            false,
                                            false, 
                                            false,
                                            true,
                                            true,
                                            true,
                                            false,
                                            false
                    };
                    // The numeric, string and datetime lists each start with IsNotNull and IsNull.
                    // Only the boolean list holds IsTrue and IsFalse, and only the datetime list
                    // holds the before/after and minutes operators.
                    NumericOperators = new List<OperatorsHelper>();
                    StringOperators = new List<OperatorsHelper>();
                    BooleanOperators = new List<OperatorsHelper>();
                    DatetimeOperators = new List<OperatorsHelper>();

                    NumericOperators.Add(new OperatorsHelper(OperatorType.IsNotNull));
                    NumericOperators.Add(new OperatorsHelper(OperatorType.IsNull));
                    
                    NumericOperators.Add(new OperatorsHelper(OperatorType.Equal));
                    NumericOperators.Add(new OperatorsHelper(OperatorType.NotEqual));
                    NumericOperators.Add(new OperatorsHelper(OperatorType.Inferior));
                    NumericOperators.Add(new OperatorsHelper(OperatorType.InferiorOrEqual));
                    NumericOperators.Add(new OperatorsHelper(OperatorType.Superior));
                    NumericOperators.Add(new OperatorsHelper(OperatorType.SuperiorOrEqual));
                    NumericOperators.Add(new OperatorsHelper(OperatorType.In));

                    StringOperators.Add(new OperatorsHelper(OperatorType.IsNotNull));
                    StringOperators.Add(new OperatorsHelper(OperatorType.IsNull));
                    
                    StringOperators.Add(new OperatorsHelper(OperatorType.Equal));
                    StringOperators.Add(new OperatorsHelper(OperatorType.NotEqual));
                    StringOperators.Add(new OperatorsHelper(OperatorType.Inferior));
                    StringOperators.Add(new OperatorsHelper(OperatorType.InferiorOrEqual));
                    StringOperators.Add(new OperatorsHelper(OperatorType.Superior));
                    StringOperators.Add(new OperatorsHelper(OperatorType.SuperiorOrEqual));
                    // Strings add Like, NotLike and InAvailableSkills on top of the comparison set
                    // shared with numbers.
                    StringOperators.Add(new OperatorsHelper(OperatorType.Like));
                    StringOperators.Add(new OperatorsHelper(OperatorType.NotLike));
                    StringOperators.Add(new OperatorsHelper(OperatorType.In));
                    StringOperators.Add(new OperatorsHelper(OperatorType.InAvailableSkills));

                    BooleanOperators.Add(new OperatorsHelper(OperatorType.IsNotNull));
                    BooleanOperators.Add(new OperatorsHelper(OperatorType.IsNull));
                    BooleanOperators.Add(new OperatorsHelper(OperatorType.IsTrue));
                    BooleanOperators.Add(new OperatorsHelper(OperatorType.IsFalse));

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
                /// The value is stored without a range check. A cast value outside 0 to 32 is
                /// accepted here, and IsUnary then throws IndexOutOfRangeException.
                /// </summary>
                public OperatorsHelper(OperatorType type)
                {
                    m_Type = type;
                }

                public OperatorType Type
                {
                    get { return m_Type; }
                    // IsUnary and Description read m_Type on every call, so both follow a new
                    // value as soon as it is set.
                    set { m_Type = value; }
                }

                public string Description
                {
                    get 
                    {
                        // Builds the resource property name from the enum type name and the value
                        // name, for example IsTrue gives OperatorTypeIsTrue. It then reads that
                        // static non-public property of Resources by reflection, and InvokeMember
                        // throws if no such property exists. For a value that has aliases, the
                        // name used is whatever Enum.ToString returns for that number.
                        return typeof(Resources).InvokeMember(string.Format("{0}{1}", typeof(OperatorType).Name, m_Type.ToString()), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.NonPublic, null, null, null).ToString();
                    }
                }

                public OperatorsHelper Value
                {
                    // Returns the instance itself rather than Type, so code that reads Value gets
                    // the whole helper, including Description and IsUnary.
                    get { return this; }
                }

                public bool IsUnary
                {
                    // Example: IsInThePast has value 14 and m_Unary[14] is true, so it takes no
                    // operand; Equal has value 4 and gives false.
                    get { return m_Unary[(int)m_Type]; }
                }

                /// <summary>
                /// Static lists shared by every caller. Each holds its own helper instances, so
                /// setting Type on an entry changes it for everyone who reads that list, but not in
                /// the other lists.
                /// </summary>
                public static List<OperatorsHelper> NumericOperators;
                public static List<OperatorsHelper> StringOperators;
                public static List<OperatorsHelper> BooleanOperators;
                public static List<OperatorsHelper> DatetimeOperators;
            }

        /// <summary>
        /// Sub class that represents a filtering part
        /// </summary>
        public class DataFilterPart
        {
            private string m_FieldName;
            private string m_LookupType;

            private string m_Operand;
            /// <summary>
            /// True when Operand names another field rather than holding a literal value; it
            /// decides whether ToXml writes FieldOperand or Operand.
            /// </summary>
            private bool m_OperandIsField;
            private bool m_AppointmentFunction;
            private OperatorsHelper.OperatorType m_Operator;
            private DataFieldsConfiguration.DBTypes m_DbType;
            private Aggregator m_Aggregator;
            /// <summary>
            /// Links this part to the next one. True is written as NextPart 0 and false as NextPart
            /// 1.
            /// </summary>
            private bool m_And;

            /// <summary>
            /// Leaves every field at its CLR default. Unlike the XML constructor, this leaves And
            /// false and Operator at IsNotNull, the member with value 0.
            /// </summary>
            public DataFilterPart()
            {

            }

            /// <summary>
            /// Xml parsing constructor 
            /// </summary>
            public DataFilterPart(XmlNode node)
            {
                // Defaults are set before parsing and kept for any attribute that is absent or
                // fails to parse. iNextPart -1 marks NextPart as absent.
                m_Operator = OperatorsHelper.OperatorType.IsNull;
                m_Operand = null;
                m_OperandIsField = false;
                m_And = true;
                m_DbType = DataFieldsConfiguration.DBTypes.Unknown;
                int iNextPart = -1;

                XmlAttribute xAtt = null;
                // Each attribute is read in its own try/catch, so a bad value only resets that one
                // setting. A child with no attribute collection, such as a text or comment node,
                // throws on every lookup and yields a part with all defaults.
                try
                {
                    xAtt = node.Attributes["FieldName"];
                    if (xAtt != null)
                    {
                        m_FieldName = xAtt.Value;
                    }
                }
                catch {}
                try
                {
                    xAtt = node.Attributes["LookupType"];
                    if (xAtt != null)
                    {
                        m_LookupType = xAtt.Value;
                    }
                }
                catch { }

                try
                {
                    xAtt = node.Attributes["Operator"];
                    if (xAtt != null)
                    {
                        // Enum.Parse here is case sensitive. It also accepts a numeric string,
                        // including a number outside 0 to 32, without throwing.
                        m_Operator = (OperatorsHelper.OperatorType)Enum.Parse(typeof(OperatorsHelper.OperatorType), xAtt.Value);
                    }
                }
                catch {}

                try
                {
                    xAtt = node.Attributes["Operand"];
                    if (xAtt != null)
                    {
                        m_Operand = xAtt.Value;
                    }
                }
                catch {}

                // Three attributes feed the same field in this order, so when several are present
                // the last one read wins: FieldOperand over LookupOperand over Operand. ToXml
                // writes only Operand or FieldOperand, so a LookupOperand value is written back as
                // Operand.
                try
                {
                    xAtt = node.Attributes["LookupOperand"];
                    if (xAtt != null)
                    {
                        m_Operand = xAtt.Value;
                    }
                }
                catch { }

                try
                {
                    xAtt = node.Attributes["FieldOperand"];
                    if (xAtt != null)
                    {
                        m_Operand = xAtt.Value;
                        // Only FieldOperand marks the operand as a field name.
                        m_OperandIsField = true;
                    }
                }
                catch { }

                try
                {
                    xAtt = node.Attributes["DBType"];
                    if (xAtt != null)
                    {
                        m_DbType = (DataFieldsConfiguration.DBTypes)Enum.Parse(typeof(DataFieldsConfiguration.DBTypes), xAtt.Value);
                    }
                }
                catch { }

                try
                {
                    xAtt = node.Attributes["Aggregation"];
                    if (xAtt != null)
                    {
                        // Aggregation is read as an integer, not a name. Any int is cast without a
                        // range check, and text that is not an integer leaves the aggregator at
                        // None (0).
                        m_Aggregator = (Aggregator)XmlConvert.ToInt32(xAtt.Value);
                    }
                }
                catch { }

                try
                {
                    xAtt = node.Attributes["AppointmentFunction"];
                    if (xAtt != null)
                    {
                        // bool.Parse accepts "True" or "False" in any case, which matches what
                        // ToXml writes with bool.ToString.
                        m_AppointmentFunction = bool.Parse(xAtt.Value);
                    }
                }
                catch { }

                try
                {
                    xAtt = node.Attributes["NextPart"];
                    if (xAtt != null)
                    {
                        iNextPart = int.Parse(xAtt.Value);
                    }
                }
                catch { }

                // Only the value 1 clears And. A value of 0, any other number, a missing attribute
                // or unparseable text all keep the default of true.
                if (iNextPart == 1)
                {
                    m_And = false;
                }
            }
            
            public string FieldName
            {
                get { return m_FieldName; }
                set { m_FieldName = value; }
            }

            public string Operand
            {
                get { return m_Operand; }
                set { m_Operand = value; }
            }

            public bool OperandIsField
            {
                get { return m_OperandIsField; }
                set { m_OperandIsField = value; }
            }

            public bool AppointmentFunction
            {
                get { return m_AppointmentFunction; }
                set { m_AppointmentFunction = value; }
            }

            public OperatorsHelper.OperatorType Operator
            {
                get { return m_Operator; }
                set { m_Operator = value; }
            }

            public DataFieldsConfiguration.DBTypes DBType
            {
                get { return m_DbType; }
                set { m_DbType = value; }
            }

            public Aggregator Aggregator
            {
                get { return m_Aggregator; }
                set { m_Aggregator = value; }
            }

            public string LookupType
            {
                get
                { return m_LookupType; }
                set
                { m_LookupType = value; }
            }

            public bool And
            {
                get { return m_And; }
                set { m_And = value; }
            }

            /// <summary>
            /// The attribute names written here match the ones the XML constructor reads, so a
            /// written part reads back with the same values. The exception is the last part: it has
            /// no NextPart, so it always reads back with And true.
            /// </summary>
            public XmlNode ToXml(XmlDocument doc, bool isLast)
            {
                XmlNode node = doc.CreateElement("FilterPart");

                XmlAttribute xAtt = doc.CreateAttribute("FieldName");
                xAtt.Value = m_FieldName;
                xAtt = node.Attributes.Append(xAtt);

                // Written only when there is text, so an empty LookupType reads back as null.
                if (!String.IsNullOrEmpty(m_LookupType))
                {
                    xAtt = doc.CreateAttribute("LookupType");
                    xAtt.Value = m_LookupType.ToString();
                    node.Attributes.Append(xAtt);
                }

                xAtt = doc.CreateAttribute("Operator");
                // Written by name through ToString. For a value with aliases the text is whichever
                // name ToString picks, and Enum.Parse reads it back to the same value.
                xAtt.Value = m_Operator.ToString();
                xAtt = node.Attributes.Append(xAtt);

                if (!m_OperandIsField)
                {
                    xAtt = doc.CreateAttribute("Operand");
                    xAtt.Value = m_Operand;
                    xAtt = node.Attributes.Append(xAtt);
                }
                else
                {
                    xAtt = doc.CreateAttribute("FieldOperand");
                    xAtt.Value = m_Operand;
                    xAtt = node.Attributes.Append(xAtt);
                }

                xAtt = doc.CreateAttribute("DBType");
                xAtt.Value = m_DbType.ToString();
                node.Attributes.Append(xAtt);

                xAtt = doc.CreateAttribute("Aggregation");
                // Written as an integer through XmlConvert, the counterpart of the
                // XmlConvert.ToInt32 read.
                xAtt.Value = XmlConvert.ToString((int)m_Aggregator);
                xAtt = node.Attributes.Append(xAtt);

                xAtt = doc.CreateAttribute("AppointmentFunction");
                xAtt.Value = m_AppointmentFunction.ToString();
                xAtt = node.Attributes.Append(xAtt);

                // isLast comes from DataFilter.ToXml. The final part has nothing after it to link
                // to, so it gets no NextPart.
                if (!isLast)
                {
                    xAtt = doc.CreateAttribute("NextPart");
                    if (m_And)
                    {
                        xAtt.Value = "0";
                    }
                    else
                    {
                        xAtt.Value = "1";
                    }
                    xAtt = node.Attributes.Append(xAtt);
                }
                return node;
            }
        }

        /// <summary>
        /// Parts are kept in XML order, and that order also decides which part counts as last when
        /// writing.
        /// </summary>
        private List<DataFilterPart> m_FilterParts = new List<DataFilterPart>();

        public DataFilter()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DataFilter(XmlNode node)
        {
            // A null node gives an empty filter; otherwise each child node, element or not,
            // becomes one part.
            if (node != null)
            {
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    m_FilterParts.Add(new DataFilterPart(node.ChildNodes[i]));
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DataFilter(XmlDocument doc)
        {
            // Reads the children of the root element, which is the layout ToXml produces. A null
            // document, or one without a root, gives an empty filter.
            if (doc != null)
            {
                if (doc.DocumentElement != null)
                {
                    for (int i = 0; i < doc.DocumentElement.ChildNodes.Count; i++)
                    {
                        m_FilterParts.Add(new DataFilterPart(doc.DocumentElement.ChildNodes[i]));
                    }
                }
            }
        }

        /// <summary>
        /// Get all the subparts of the datafilter
        /// </summary>
        public List<DataFilterPart> Parts
        {
            // Returns the live list, not a copy. Adding, removing or reordering parts through it
            // changes what ToXml writes and which part counts as last.
            get { return m_FilterParts; }
        }

        /// <summary>
        /// Creates a new document whose root element is called name and appends one FilterPart per
        /// part, in list order. Example: with three parts, indexes 0 and 1 get isLast false and
        /// carry NextPart, while index 2 gets none. An empty list yields just the root, and
        /// CreateElement throws XmlException if name is not a valid XML name.
        /// </summary>
        public XmlDocument ToXml(string name)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode node = doc.AppendChild(doc.CreateElement(name));

            for (int i = 0; i < m_FilterParts.Count; i++)
            {
                doc.DocumentElement.AppendChild(m_FilterParts[i].ToXml(doc, (i == (m_FilterParts.Count-1))));
            }
           return doc;
        }
    }
}
