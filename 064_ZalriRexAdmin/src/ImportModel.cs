/*
 * Describes an import model as a stored admin record: attributes map it to the ImportModels table,
 * with Id as its only primary key, plus a description and an XML fields configuration. Storage and
 * equality come from AdminObject, and the class adds the column declarations and a fixed type
 * name.
 */
using System;
using System.Data;
using System.Xml;
using System.Runtime.Serialization;
using ZalriRex.Data;
namespace ZalriRex.Admin
{
	[Serializable]
	[DBSerializable( "ImportModels", Description="Defines import models")]
	public class ImportModel : AdminObject
	{
        public ImportModel() : base() {}
        public ImportModel(SerializationInfo info, StreamingContext context) : base(info, context) {}
        
        #region Properties
        
        private string m_Id;
		/// <summary>
		/// Char(32), binary collation and not nullable, so ids compare case-sensitively byte by
		/// byte, and the char column pads shorter ids to 32 characters.
		/// </summary>
		[DBSerializableField( 32, Collate="Latin1_General_BIN", FieldType = System.Data.SqlDbType.Char, Nullable = false, Description="Import model unique identifier." )]
		[DBPrimaryKeyField]
        public string Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

		
		private string m_Description;
		[DBSerializableField( 250, Description="Import model description." )]
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }

		
		private XmlDocument m_FieldsConfig;
		[DBSerializableField( Description="The xml document describing the fields configuration for campaign data." )]
		public XmlDocument FieldsConfig
		{
			get { return m_FieldsConfig; }
			set { m_FieldsConfig = value; }
		}
		#endregion

		public override bool Equals(object obj)
		{
			return base.Equals (obj);
		}
		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}
		protected override string FullTypeName
		{
			get 
			{
				return "ZalriRex.Admin.ImportModel";
			}
		}
	}
}
