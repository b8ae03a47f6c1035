using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Data;

using ZalriRex.Data;

namespace ZalriRex.Admin
{
    /// <summary>
    /// The media pause justification.
    /// </summary>
    [Serializable, DBSerializable (Version="1.1", TableName =  "Pauses", Description="Defines the pause justifications.")]
    public class Pause : AdminObject
    {
        /// <summary>
        /// The pause id.
        /// </summary>
        private string m_Id;

        /// <summary>
        /// The pause group id.
        /// </summary>
        private string m_GroupId;

        /// <summary>
        /// The pause description.
        /// </summary>
        private string m_Description;

        /// <summary>
        /// Indicates if the pause is still activy.
        /// </summary>
        private bool m_Active = true;

        /// <summary>
        /// The group key.
        /// </summary>
        private string m_GroupKey;

        private XmlDocument m_ExternalData;

        /// <summary>
        /// Creates a new empty pause.
        /// </summary>
        public Pause()
            : base()
        {
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public Pause(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Create a new pause from a source one.
        /// </summary>
        /// <param name="src">The source pause.</param>
        public Pause(Pause src)
            : base(src)
        {
            // The copy takes every field from the source, so the new pause has the same Id and
            // maps to the same primary key row.
            this.m_Id = src.m_Id;
            this.m_GroupId = src.m_GroupId;
            this.m_Description = src.m_Description;
            this.m_Active = src.m_Active;
            this.m_GroupKey = src.m_GroupKey;
            // XmlDocument is a reference type, so both pauses share one document, and editing its
            // nodes through either pause shows in the other.
            this.m_ExternalData = src.m_ExternalData;
        }

        /// <summary>
        /// Get/Set the pause identifier.
        /// </summary>
        [DBPrimaryKeyField]
        [DBSerializableField(Description = "The pause identifier.", Collate = "Latin1_General_BIN", FieldType = SqlDbType.Char, Length = 32, Nullable = false)]
        public string Id
        {
            get { return this.m_Id; }
            set { this.m_Id = value; }
        }

        /// <summary>
        /// Get/Set the pause group identifier.
        /// </summary>
        [DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", Nullable = true, Description="The pause group identifiaction")]
        public string GroupId
        {
            get { return this.m_GroupId; }
            set { this.m_GroupId = value; }
        }

        /// <summary>
        /// Get/Set the pause description.
        /// </summary>
        [DBSerializableField(Description="The description of the pause.", Length=250)]
        public string Description
        {
            get { return this.m_Description; }
            set { this.m_Description = value; }
        }

        /// <summary>
        /// Indicates if the pause is still in activity.
        /// </summary>
        [DBSerializableField(Default = "1", Nullable=false, Description="Indicates if the pause is still in activity.")]
        public bool Active
        {
            // The field starts as true, matching the column default of 1, so a new pause is active
            // until it is turned off.
            get { return this.m_Active; }
            set { this.m_Active = value; }
        }

        /// <summary>
        /// Get/Set the group key.
        /// </summary>
        [DBSerializableFieldAttribute (Length=100, Description="Pause group key")]
        public string GroupKey
        {
            get { return this.m_GroupKey; }
            set { this.m_GroupKey = value; }
        }
        /// <summary>
        /// Xml evaluation result
        /// </summary>
        [DBSerializableFieldAttribute (Description = "External data.")]
        public XmlDocument ExternalData
        {
            // Null is allowed here and is simply returned, so readers of ExternalData must handle
            // an absent document.
            get { return this.m_ExternalData; }
            set { this.m_ExternalData = value; }
        }

        /// <summary>
        /// Check identity.
        /// </summary>
        /// <param name="obj">The object to compare with.</param>
        /// <returns>True is identical.</returns>
        public override bool Equals(object obj)
        {
            // Equality is left entirely to AdminObject, and this class adds no field comparison of
            // its own.
            return base.Equals(obj);
        }

        /// <summary>
        /// Create a HashCode from this object.
        /// </summary>
        /// <returns>The computed HashCode.</returns>
        public override int GetHashCode()
        {
            // The hash comes from the same base as Equals, so the pair stays consistent for use in
            // hashed collections.
            return base.GetHashCode();
        }

        /// <summary>
        /// Return the type name.
        /// </summary>
        protected override string FullTypeName
        {
            get { return  "z";
            }
        }
    }
}
