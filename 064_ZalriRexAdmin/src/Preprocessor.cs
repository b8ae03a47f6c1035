/*
 * Holds one preprocessor definition as an AdminObject whose attributed properties map to columns
 * of the Preprocessors table, each backed by a private field. The copy constructor duplicates
 * every field after the base copy, and the serialization constructor leaves restoration to the
 * base class. MediaType and Type read and write the same integer field, one as a raw number and
 * one as the MediaType enum, so the two views always agree.
 */
using System;
using System.Runtime.Serialization;
using ZalriRex.Data;
using System.Xml.Serialization;
using System.Data;

namespace ZalriRex.Admin
{
		/// <summary>
		/// The preprocessor class.
		/// </summary>
		[Serializable]
		[DBSerializable(TableName = "Preprocessors", Description = "Defines preprocessors. A preprocessor can be for example and IVR for Voice media...")]
		public class Preprocessor : AdminObject
		{
		
	
			#region Fields
			/// <summary>
			/// Primary key value. The column is fixed-width char(32) with binary collation, so
			/// database comparisons on it are exact and case-sensitive.
			/// </summary>
			private string m_Id;
			
			private string m_Description;
			private string m_Resource;
			private string m_EditorUrl;
			private string m_EditorParams;
			/// <summary>
			/// Stored as an integer so the database column stays numeric. Type casts it to and from
			/// the MediaType enum.
			/// </summary>
			private int m_MediaType;
			private bool m_Drop;
			private string m_GroupKey;
			private string m_ConfigurationAssemblyType;	
		   #endregion
	    	#region Construction
		
			/// <summary>
			/// Constructs an empty entry.
			/// </summary>
			public Preprocessor()
				{
					
				}
			/// <summary>
			/// Used by runtime serialization. All state is restored by the base constructor, since
			/// this one reads nothing from info.
			/// </summary>
			public Preprocessor(SerializationInfo info, StreamingContext context) : base (info, context)
				{
				}
			/// <summary>
			/// Constructs an entry as a copy of the specified source.
			/// </summary>
			/// <param name="src"></param>
			public Preprocessor(Preprocessor src) : base(src)
				{
				// Every field must be listed here. A field added to the class but not copied would
				// be left at its default in the copy.
				m_Id = src.m_Id;
				m_Description = src.m_Description;
				m_Resource = src.m_Resource;
				m_EditorUrl = src.m_EditorUrl;
				m_EditorParams = src.m_EditorParams;
				m_MediaType = src.m_MediaType;
				m_GroupKey = src.m_GroupKey;		
				m_Drop = src.m_Drop;
				m_ConfigurationAssemblyType = src.m_ConfigurationAssemblyType;
				}
	    #endregion
		#region Properties
		[DBPrimaryKeyField]
		[DBSerializableField(Nullable=false, FieldType = SqlDbType.Char, Length=32, Collate="Latin1_General_BIN", Description="Preprocessor unique identifier.")]
		public string Id
			{
			get{return m_Id;}
			set{m_Id = value;}
			}
		
		[DBSerializableField(Length=250, Description="Preprocessor description.")]
		public string Description
			{
			get{return m_Description;}
			set{m_Description = value;}
			}
		
		[DBSerializableField(Nullable=false, Default="1", Description="The media type of contacts handled by this preprocessor.")]
		public int MediaType
			{
			get{return m_MediaType;}
			set{m_MediaType = value;}
			}
		
		[DBSerializableField(Length=100, Description="Group key")]
		public string GroupKey
			{
			get{return m_GroupKey;}
			set{m_GroupKey = value;}
			}
		
		[DBSerializableField(Length=250, Description="Location of the resource able to execute the preprocessing.")]
		public string Resource
			{
			get{return m_Resource;}
			set{m_Resource = value;}
			}

		[DBSerializableField(Length=250, Description="Location of the resource able to configure the preprocessor.")]
		public string EditorUrl
			{
			get{return m_EditorUrl;}
			set{m_EditorUrl = value;}
			}

		[DBSerializableField(Length=250, Description="Configuration assembly.")]
		public string ConfigurationAssemblyType
			{
			get{return m_ConfigurationAssemblyType;}
			set{m_ConfigurationAssemblyType = value;}
			}
		
		[DBSerializableField(Length=250, Description="Parameters for the preprocessor editor.")]
		public string EditorParams
			{
			get{return m_EditorParams;}
			set{m_EditorParams = value;}
			}
		
		/// <summary>
		/// Persisted under the name DropAfter but backed by m_Drop. The column is nullable and
		/// defaults to 0, which is false.
		/// </summary>
		[DBSerializableField(Nullable=true, Default="0", Description="Indicates if contact must be dropped after preprocessor execution.")]
		public bool DropAfter
			{
			get{return m_Drop;}
			set{m_Drop = value;}
			}
			
		/// <summary>
		/// Carries no DBSerializableField attribute, so this value persists only through MediaType.
		/// An integer with no matching enum member still casts without error.
		/// </summary>
		public MediaType Type
			{
			get{return (MediaType)m_MediaType;}
			set{m_MediaType = (int)value;}
			}
		#endregion   
	    #region Methods
		
		/// <summary>
		/// Delegates to the base class so that equality and hashing stay consistent with
		/// AdminObject.
		/// </summary>
		public override bool Equals(object obj)
			{
			return base.Equals (obj);
			}
		public override int GetHashCode()
			{
			return base.GetHashCode ();
			}
		#endregion
		#region Overrided properties
		
		protected override string FullTypeName
			{
			get {return "as";}
			}
         #endregion
      }
    

}
