/*
 * Holds one prompt record whose properties carry column attributes for the Prompts table, with Id
 * as primary key. Most properties wrap a field directly. Folder and RelativePath derive a location
 * from Path and Id. FillRelatedPrompts scans a caller-supplied array and keeps in RelatedPrompts
 * the prompts whose RelatedTo names this Id.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Runtime.Serialization;

using ZalriRex.Data;

namespace ZalriRex.Admin 
{
	[Serializable()]
	[DBSerializable(TableName="Prompts", Description="Defines the prompts.")]
	public class Prompt: AdminObject
	{
		protected override string FullTypeName { get { return "ppp" ; } }

		public Prompt()
		{
		}
		public Prompt(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		/// <summary>
		/// Copies by assignment, so the copy shares the same ExternalData XmlDocument instance as
		/// src. Language and RelatedTo are not assigned here, and the copy starts with its own
		/// empty RelatedPrompts list.
		/// </summary>
		public Prompt(Prompt src)
			: base(src)
		{
			m_Id = src.m_Id;
			m_Description = src.m_Description;
			m_Path = src.m_Path;
			m_GroupKey = src.m_GroupKey;
			m_ExternalData = src.m_ExternalData;
			m_ShortCode = src.m_ShortCode;
			m_GenericTextContent = src.m_GenericTextContent;
			m_SynchronousTextContent = src.m_SynchronousTextContent;
			m_AsynchronousTextContent = src.m_AsynchronousTextContent;
		}
		/// <summary>
		/// The binary collation makes database comparisons on this key case-sensitive, like the
		/// ordinal Equals used in FillRelatedPrompts.
		/// </summary>
		[DBPrimaryKeyField]
		[DBSerializableField(Description="The skill identifier.", Nullable=false, Length=32, FieldType=System.Data.SqlDbType.Char, Collate="Latin1_General_BIN")]
		public string Id
		{
			set { m_Id = value; }
			get { return m_Id; }
		}
		[DBSerializableField(Description="The description of the prompt.", Length=250)]
		public string Description
		{
			set { m_Description = value; }
			get { return m_Description; }
		}
		[DBSerializableField(Description="The shortcode of the prompt.", Length=250)]
		public string ShortCode
		{
			set { m_ShortCode = value; }
			get { return m_ShortCode; }
		}
		[DBSerializableField(Description="The path of the prompt.", Length=1000)]
		public string Path
		{
			set { m_Path = value; }
			get { return m_Path; }
		}
		[DBSerializableField(Description="The language identifier.", Nullable=true, Length=32)]
		public string Language
		{
			set { m_Language = value; }
			get { return m_Language; }
		}
		[DBSerializableField(Description="Generic text content.", Length=-1)]
		public string GenericTextContent 
		{
			set { m_GenericTextContent = value; }
			get { return m_GenericTextContent; }
		}
		[DBSerializableField(Description="Asynchronous text content.", Length=-1)]
		public string AsynchronousTextContent
		{
			set { m_AsynchronousTextContent = value; }
			get { return m_AsynchronousTextContent; }
		}
		[DBSerializableField(Description="Synchronous text content.", Length=-1)]
		public string SynchronousTextContent
		{
			set { m_SynchronousTextContent = value; }
			get { return m_SynchronousTextContent; }
		}
		[DBSerializableField(Description="The related prompt.", Nullable=true, Length=32, FieldType=System.Data.SqlDbType.Char, Collate="Latin1_General_BIN")]
		public string RelatedTo
		{
			set { m_RelatedTo = value; }
			get { return m_RelatedTo; }
		}
		public string Folder
		{
			get 
			{
				// Backslashes become slashes before splitting, so "voice\menu\greet.wav" yields
				// "menu". A path with no separator yields null, and a null Path throws.
				string[] folders = Path.Replace('\\','/').Split('/');
				return (folders.Length >= 2) ? folders[folders.Length-2] : null;
			}
		}

		public string RelativePath
		{
			get
			{
				// With Folder "menu" and Id "p1" this gives "menu/p1"; with no folder it is just
				// Id.
				return Folder == null ? Id : Folder+"/"+Id;
			}
		}
		[DBSerializableField(Description="Skill group key", Length=100)]
		public string GroupKey
		{
			set { m_GroupKey = value; }
			get { return m_GroupKey; }
		}
		[DBSerializableField(Description="External data.")]
		public XmlDocument ExternalData
		{
			set { m_ExternalData = value; }
			get 
			{ 
				return m_ExternalData; 
			}
		}
		/// <summary>
		/// Equality and hashing both defer to AdminObject, which keeps them consistent.
		/// </summary>
		public override bool Equals( object obj )
		{
			return base.Equals( obj );
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		public void FillRelatedPrompts(Prompt[] prompts)
		{
			// Replaces any earlier result rather than appending, so repeated calls do not pile up
			// duplicates. A null Id, a null array or a null entry throws.
			m_RelatedPrompts = new List<Prompt>();
			foreach (Prompt prompt in prompts)
			{
				// Ordinal match. A prompt whose RelatedTo is null never matches, and one whose
				// RelatedTo equals its own Id is included in its own list.
				if (Id.Equals(prompt.RelatedTo))
				{
					m_RelatedPrompts.Add(prompt);
				}
			}
		}

		public List<Prompt> RelatedPrompts
		{
			get { return m_RelatedPrompts; }
		}

		private string m_Id;
		private string m_Description;
		private string m_Path;
		private string m_Language;
		private string m_RelatedTo;
		private string m_GroupKey;
		private string m_ShortCode;
		private XmlDocument m_ExternalData;
		private string m_GenericTextContent;
		private string m_AsynchronousTextContent;
		private string m_SynchronousTextContent;
		/// <summary>
		/// Starts empty so RelatedPrompts is not null before FillRelatedPrompts runs.
		/// </summary>
		private List<Prompt> m_RelatedPrompts = new List<Prompt>();
	}
}
