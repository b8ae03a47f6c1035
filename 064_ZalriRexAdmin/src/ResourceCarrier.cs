/*
 * Stores one link between a resource and a carrier as a row of the ResourcesCarriers table. The
 * key is composite: ResourceId is key ordinal 0 and CarrierId is ordinal 1, so each pair can
 * appear once. Equality and hashing come from the base class.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Runtime.Serialization;
using ZalriRex.Data;

namespace ZalriRex.Admin
{
	[DBSerializable(TableName = "ResourcesCarriers", Description = "Specify the links between resources and carriers.")]
	[Serializable]
	public class ResourceCarrier : AdminObject
	{
        protected override string FullTypeName
        {
            get { return "zab"; }
        }

		public ResourceCarrier()
		{
		}

		public ResourceCarrier(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}  

		/// <summary>
		/// The resource identifier. To be related to Resources.Id.
		/// </summary>
		[DBSerializableField(FieldType=SqlDbType.Char, Length=32, Nullable=false, Collate="Latin1_General_BIN", Description="The resource identifier. To be related to Resources.Id.")]
		[DBPrimaryKeyField(Ordinal=0)]
		public string ResourceId
		{
			get
			{
				return m_ResourceId;
			}
			set
			{
				m_ResourceId = value;
			}
		}

		/// <summary>
		/// The carrier identifier. To be related to Carriers.Id
		/// </summary>
		[DBSerializableField(FieldType=SqlDbType.Char, Length=32, Nullable=false, Collate="Latin1_General_BIN", Description="The carrier identifier. To be related to Carriers.Id")]
		[DBPrimaryKeyField(Ordinal=1)]
		public string CarrierId
		{
			get
			{
				return m_CarrierId;
			}
			set
			{
				m_CarrierId=value;
			}
		}

        /// <summary>
        /// Both overrides defer to AdminObject, so equality is whatever the base class defines.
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
		/// Hold the two halves of the composite key; a new instance leaves both null.
		/// </summary>
		private string m_ResourceId;
		private string m_CarrierId;
	}
}
