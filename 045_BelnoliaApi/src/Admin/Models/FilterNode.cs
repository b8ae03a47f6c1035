/*
 * Models a filter as a tree. FilterElement is a leaf that tests one field with an operator against
 * a value or another field, and FilterGroup joins child nodes with a logical operator. Elements
 * holds FilterNode, so groups can nest to any depth. The KnownType attributes let a data-contract
 * serializer read either subtype wherever a FilterNode is declared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
    // Defines a filter node
    [DataContract]
    [Serializable]
    [KnownType(typeof(FilterElement))]
    [KnownType(typeof(FilterGroup))]
    public abstract class FilterNode
    {
        /// <summary>
        /// Discriminator that is serialised; each subclass returns a fixed value, and its setter
        /// ignores incoming values.
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        [Description("Field discriminator")]
        public abstract FilterNodeKind NodeType { get; protected set; }
    }

    // Defines a filter element
    [DataContract]
    [Serializable]
    [Description("Represents a filter element")]
    public class FilterElement : FilterNode
    {
        [DataMember(Order = 0, IsRequired = true)]
        [Description("Field discriminator")]
        public override FilterNodeKind NodeType { get { return FilterNodeKind.Element; } protected set { } }

        [DataMember(Order = 1, IsRequired = true)]
        [Description("The field's identifier")]
        public Identifier Field { get; set; }

        [DataMember(Order = 2, IsRequired = true)]
        [Description("Operator")]
        public FilterOperator Operator { get; set; }

        /// <summary>
        /// The contract requires neither Operand nor FieldOperand. Operand is typed object, so it
        /// can hold any kind of value.
        /// </summary>
        [DataMember(Order = 3, IsRequired = false)]
        [Description("Operand")]
        public object Operand { get; set; }

        [DataMember(Order = 4, IsRequired = false)]
        [Description("Field operand")]
        public Identifier? FieldOperand { get; set; }
    }

    // Defines a group of filter elements
    [DataContract]
    [Serializable]
    [Description("Represents a group of filter elements")]
    public class FilterGroup : FilterNode
    {
        [DataMember(Order = 0, IsRequired = true)]
        [Description("Field discriminator")]
        public override FilterNodeKind NodeType { get { return FilterNodeKind.Group; } protected set { } }

        [DataMember(Order = 1, IsRequired = true)]
        [Description("Logical operator")]
        public FilterLogicalOperator LogicalOperator { get; set; }
        /// <summary>
        /// The contract requires this list, but it may be empty or hold FilterElement and
        /// FilterGroup items in any mix.
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        [Description("Filter elements")]
        public List<FilterNode> Elements { get; set; }
    }
}
