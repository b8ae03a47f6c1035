/*
 * Defines a numbering plan entry as an admin record that the DBSerializable attributes map onto
 * the NumberingPlanEntries table, one column per attributed property. Each property simply reads
 * and writes a private field, and Id is the single primary key column. An entry belongs to a
 * carrier through CarrierId, holds its pattern text in Entry with EntryIsRegexp saying how that
 * text is to be read, and may carry optional area and phone matching values, each paired with an
 * integer operator. Three constructors are provided: an empty one, one that hands deserialization
 * to AdminObject, and a field-by-field copy.
 */
using System;
using System.Data;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Data.SqlTypes;
using ZalriRex.Data;

namespace ZalriRex.Admin
{
    [DBSerializable(TableName = "NumberingPlanEntries", Description = "Defines the numbering plan", Version = "1.1")]
    [Serializable]
    public class NumberingPlanEntry : AdminObject
    {
        /// <summary>
        /// Each AdminObject subclass shown here overrides this with its own fixed string (here
        /// "wwz", elsewhere "zab" and "zr").
        /// </summary>
        protected override string FullTypeName
        {
            get { return "wwz"; }
        }

        public NumberingPlanEntry()
        {
        }

        /// <summary>
        /// Deserialization is handed wholly to the base constructor; this class reads nothing from
        /// info itself.
        /// </summary>
        public NumberingPlanEntry(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

		/// <summary>
		/// Chains to the parameterless base constructor, so only the ten fields declared in this
		/// class are copied, and the string values are shared with src; a null src throws
		/// NullReferenceException on the first assignment.
		/// </summary>
		public NumberingPlanEntry(NumberingPlanEntry src)
        {
            m_Id = src.m_Id;
            m_CarrierId = src.m_CarrierId;
            m_Entry = src.m_Entry;
            m_EntryIsRegexp = src.m_EntryIsRegexp;
            m_AutoCreated = src.m_AutoCreated;
            m_ExternalId = src.m_ExternalId;
            m_AreaMatchingOperator = src.m_AreaMatchingOperator;
            m_AreaMatching = src.m_AreaMatching;
            m_PhoneMatching = src.m_PhoneMatching;
            m_PhoneMatchingOperator = src.m_PhoneMatchingOperator;
        }

        /// <summary>
        /// Answering machine detection strategy unique identifier.
        /// </summary>
        [DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Nullable = false, Collate = "Latin1_General_BIN", Description = "Answering machine detection strategy unique identifier.")]
        [DBPrimaryKeyField]
        public string Id
        {
            get
            {
                return m_Id;
            }
            set
            {
                m_Id = value;
            }
        }

        /// <summary>
        /// The numbering plan entry.
        /// </summary>
        [DBSerializableField(Length = 250, Description = "The numbering plan entry.", Nullable = false)]
        public string Entry
        {
            get
            {
                return m_Entry;
            }
            set
            {
                m_Entry = value;
            }
        }

        /// <summary>
        /// The numbering plan entry external id.
        /// </summary>
        [DBSerializableField(Length = -1, Description = "The numbering plan entry external id.", Nullable = true)]
        public string ExternalId
        {
            get
            {
                return m_ExternalId;
            }
            set
            {
                m_ExternalId = value;
            }
        }

        /// <summary>
        /// The carrier identifier.
        /// </summary>
        [DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Nullable = false, Collate = "Latin1_General_BIN", Description = "The carrier identifier.")]
        public string CarrierId
        {
            get
            {
                return m_CarrierId;
            }
            set
            {
                m_CarrierId = value;
            }
        }

        /// <summary>
        /// The column is non-nullable with a default of "0", which agrees with the field
        /// initializer of false.
        /// </summary>
        [DBSerializableField(Nullable = false, Default = "0")]
        public bool EntryIsRegexp
        {
            get
            {
                return m_EntryIsRegexp;
            }

            set
            {
                m_EntryIsRegexp = value;
            }
        }

        /// <summary>
        /// The column is nullable while the property is a plain bool, so in memory an unset value
        /// shows as false.
        /// </summary>
        [DBSerializableField(Nullable = true, Default = "0")]
        public bool AutoCreated
        {
            get
            {
                return m_AutoCreated;
            }

            set
            {
                m_AutoCreated = value;
            }
        }

        /// <summary>
        /// Phone matching value
        /// </summary>
        [DBSerializableField(Length=250, Nullable=true, Description="Phone matching value")]
        public string PhoneMatching
        {
            get { return m_PhoneMatching; }
            set { m_PhoneMatching = value; }
        }

        /// <summary>
        /// Indicates how to use area matching
        /// </summary>
        [DBSerializableField(Nullable=true, Description="Indicates how to use area matching")]
        public int PhoneMatchingOperator
        {
            get { return m_PhoneMatchingOperator; }
            set { m_PhoneMatchingOperator = value; }
        }

        /// <summary>
        /// Area matching value
        /// </summary>
        [DBSerializableField(Length=250, Nullable=true, Description="Area matching value")]
        public string AreaMatching
        {
            get { return m_AreaMatching; }
            set { m_AreaMatching = value; }
        }

        /// <summary>
        /// Indicates how to use area matching
        /// </summary>
        [DBSerializableField(Nullable=true, Description="Indicates how to use area matching")]
        public int AreaMatchingOperator
        {
            get { return m_AreaMatchingOperator; }
            set { m_AreaMatchingOperator = value; }
        }

        /// <summary>
        /// Overridden only to call the base, which keeps Equals and GetHashCode a matching pair.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
       
        /// <summary>
        /// Backing fields for the properties above; the matching values and ExternalId start as
        /// null, the flags as false, and the operators as 0.
        /// </summary>
        private string m_Id;
        private string m_CarrierId;
        private string m_Entry;
        private bool m_EntryIsRegexp = false;
        private bool m_AutoCreated = false;
        private string m_AreaMatching = null;
        private int m_AreaMatchingOperator = 0;
        private string m_PhoneMatching = null;
        private int m_PhoneMatchingOperator = 0;
        private string m_ExternalId = null;
    }
}
