/*
 * Defines a role persisted in the Roles table through its attributed properties, keyed by Id. It
 * also holds an in-memory ObjectsSecurity list with no column attribute. SetObjectsSecurity fills
 * that list by picking this role's entries out of a full ObjectSecurity array, so Id must be set
 * first.
 */
using System;
using System.Xml;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Runtime.Serialization;
using System.Security.Principal;
using ZalriRex.Data;

namespace ZalriRex.Admin
{
	[DBSerializable(TableName="Roles", Description="The definitions of roles.")]
	[Serializable]
	public class Role : AdminObject
	{
		#region Properties
		 
        protected override string FullTypeName
        {
            get { return "zr"; }
        }
        
		/// <summary>
		/// The team unique identifier
		/// </summary>
		[DBSerializableField(FieldType=SqlDbType.Char, Length=32, Nullable=false, Collate="Latin1_General_BIN", Description="The team unique identifier")]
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
		/// The description of the team.
		/// </summary>
		[DBSerializableField(Length=250, Description="The description of the team.")]
		public string Description
		{
			get
			{
				return m_Description;
			}
			set
			{
				m_Description=value;
			}
		}
		
		/// <summary>
		/// Queue group key
		/// </summary>
		[DBSerializableField(Length=100, Description="Queue group key")]
		public string GroupKey
		{
			get
			{
				return m_GroupKey;
			}
			set
			{
				m_GroupKey = value;
			}
		}
		
		/// <summary>
		/// The Description attribute is empty; the nullable column defaults to "0", matching the
		/// field initializer of false.
		/// </summary>
		[DBSerializableField(Nullable=true, Description="", Default="0")]
		public bool NotAllowedMeansDenied
		{
			get
			{
				return m_NotAllowedMeansDenied;
			}
			set
			{
				m_NotAllowedMeansDenied = value;
			}
		}

		
		/// <summary>
		/// External data.
		/// </summary>
		[DBSerializableField(Description="External data.")]
		public XmlDocument ExternalData
		{
			get
			{
				return m_ExternalData;
			}
			set
			{
				m_ExternalData = value;
			}
		}
		#endregion
		
		#region Contructor and Methods
		public Role(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
		: base(info, context)
		{
		}

		public Role()
		{
		}
		
		/// <summary>
		/// Unlike NumberingPlanEntry, this copy passes src to the base constructor as well.
		/// ExternalData and the ObjectsSecurity list are copied by reference, so changes made
		/// through one role show in the other.
		/// </summary>
		public Role(Role src)
			: base(src)
		{
			m_Id = src.m_Id;
			m_Description = src.m_Description;
			m_GroupKey = src.m_GroupKey;
			m_ExternalData = src.m_ExternalData;
			m_NotAllowedMeansDenied = src.m_NotAllowedMeansDenied;
			m_ObjectsSecurity = src.m_ObjectsSecurity;
		}

        /// <summary>
        /// Scans every element and keeps those whose RoleId equals m_Id by string Equals, which is
        /// case-sensitive. For example, RoleIds "A", "B", "A" with m_Id "A" give a list of two. A
        /// null m_Id, a null array or a null element throws. A new list replaces the old one, so
        /// earlier references keep their old contents.
        /// </summary>
        internal void SetObjectsSecurity(ObjectSecurity[] allSecurity)
        {
            List<ObjectSecurity> list = new List<ObjectSecurity>();

            for (int i = 0; i < allSecurity.Length; i++)
            {
                if (m_Id.Equals(allSecurity[i].RoleId))
                {
                    list.Add(allSecurity[i]);
                }
            }

            m_ObjectsSecurity = list;
        }

        /// <summary>
        /// Returns the live list, not a copy; it starts empty rather than null.
        /// </summary>
        public List<ObjectSecurity> ObjectsSecurity
        {
            get { return m_ObjectsSecurity; }
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region Member variables

        private string m_Id;
        private string m_Description;
        private string m_GroupKey;
        private XmlDocument m_ExternalData = null;
        private bool m_NotAllowedMeansDenied = false;

        private List<ObjectSecurity> m_ObjectsSecurity = new List<ObjectSecurity>();
        #endregion
	}
}
