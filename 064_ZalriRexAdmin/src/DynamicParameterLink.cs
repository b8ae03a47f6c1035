/*
 * Stores one row of DynamicParameterLinks: an action code and a text value attached to a pair of
 * ids, the dynamic parameter definition and the admin object it applies to, which together form
 * the composite primary key. The class only holds these values. Equals and GetHashCode pass
 * through to AdminObject, and FullTypeName supplies its fixed string.
 */
using System;
using ZalriRex.Data;
using System.Diagnostics;

namespace ZalriRex.Admin
{
    [DBSerializableAttribute(Description = "Defines dynamic parameters", TableName = "DynamicParameterLinks")]
    [Serializable]
    public class DynamicParameterLink : AdminObject
    {
        /// <summary>
        /// Action code; the column is NOT NULL with default 0, matching the int's initial value.
        /// </summary>
        int m_Action;
        string m_Value;
        string m_AdminObjectId;
        string m_DynamicParameterId;
        public DynamicParameterLink()
        {
        }
        public DynamicParameterLink(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        /// <summary>
        /// Copies the action and both key ids after base(src); all of them are immutable or value
        /// types.
        /// </summary>
        public DynamicParameterLink(DynamicParameterLink src)
            : base(src)
        {
            m_Action = src.m_Action;
            m_AdminObjectId = src.m_AdminObjectId;
            m_DynamicParameterId = src.m_DynamicParameterId;
        }
        /// <summary>
		/// The id of the dynamic parameter definition.
		/// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = false, FieldType = System.Data.SqlDbType.Char, Description = "The id of the dynamic parameter definition.")]
        [DBPrimaryKeyField(Ordinal = 0)]
        public string DynamicParameterId
        {
            // Ordinal 0 places this id first in the composite key.
            get { return m_DynamicParameterId; }
            set { m_DynamicParameterId = value; }
        }
        /// <summary>
		/// The id of the object.
		/// </summary>
        [DBPrimaryKeyField(Ordinal = 1)]
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = false, FieldType = System.Data.SqlDbType.Char, Description = "The id of the object.")]
        public string AdminObjectId
        {
            // Ordinal 1 places this second, so the key allows one row per parameter-and-object
            // pair.
            get { return m_AdminObjectId; }
            set { m_AdminObjectId = value; }
        }
        /// <summary>
		/// The action
		/// </summary>
        [DBSerializableField(Default = "0", Description = "The action", Nullable = false)]
        public int Action
        {
            get { return this.m_Action; }
            set { this.m_Action = value; }
        }
        /// <summary>
		/// Activity description.
		/// </summary>
        [DBSerializableField(Length = -1, Description = "Activity description.")]
        public string Value
        {
            // Free-text value of the link, which the class stores without parsing.
            get { return m_Value; }
            set { m_Value = value; }
        }
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        protected override string FullTypeName
        {
            // Fixed string returned to the base class for this type.
            get { return "aos"; }
        }
    }
}
