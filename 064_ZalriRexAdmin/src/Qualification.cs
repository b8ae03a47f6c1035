/*
 * Represents one node of a qualification tree, persisted to the Qualifications table through
 * attributed properties and linked to its parent by the Parent identifier. PrepareTree turns a
 * flat array of loaded nodes into a tree by filling m_Children, sorted by DisplayOrder through
 * CompareTo, and m_ParentQualification; the traversal methods then walk that shared structure.
 * DeepCopy and RenewIds produce an independent subtree with fresh identifiers plus a map from old
 * to new ids. Flatten turns a subtree back into an array, ApplyExclusions prunes it, and ToString
 * and ToStringCollection render it for display.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using ZalriRex;
using ZalriRex.Data;
using System.Xml;
using System.Runtime.Serialization;
using System.Data;

namespace ZalriRex.Admin
{
	/// <summary>
	/// The Qualification class.
	/// </summary>
	[Serializable]
	[DBXmlElement("qualification")]
	[DBSerializable(TableName = "Qualifications", Description="Defines the qualifications.")]
	public class Qualification : AdminObject, IComparable<Qualification>
		{

   #region Fields
		/// <summary>
		/// Defaults to true, so a newly built node is active until set otherwise. Inactive nodes
		/// are hidden by ToString and bracketed by ToStringCollection.
		/// </summary>
		private bool m_Active = true;
		private string m_Id;
		private string m_Description;
		private string m_Parent;
		private bool m_Argued;
		private int m_Positive;
		private bool m_PositiveUpdatable;
		private string m_GroupKey;
		private XmlDocument m_ExternalData;
		private int m_DisplayOrder;
		private int m_Action;
		private string m_NewActivity;
		private int m_SystemMapping;
		private string m_ActionParameters;
		private string m_CustomValue;
		/// <summary>
		/// Filled by PrepareTree or DeepCopy. Each node owns its own list, and the list is replaced
		/// rather than cleared when the tree is rebuilt.
		/// </summary>
		internal List<Qualification> m_Children = new List<Qualification>();
		/// <summary>
		/// Back link that ToStringCollection uses to build the description path. It stays null for
		/// the top node, and for every node until PrepareTree sets it.
		/// </summary>
		internal Qualification m_ParentQualification=null;
		private bool m_Exportable;
		private bool m_TriggerHangup;
		private bool m_IgnoreMaxDialAttempts;
		private int m_Delay;
		private int m_AutoReadyDelay;
		/// <summary>
		/// Nullable so the stored value can be absent, which is distinct from false.
		/// </summary>
		private bool? m_WrapupExtendable;
		private int m_WrapupTime;
		private int m_PostWrapupOptionsValue;
		private string m_WorkflowId;
		private int m_AddressBookOptionsValue;
		private string m_AddressBookId;
		private int m_KeepRecording;
		private int m_AutomaticTranscriptionBehaviorValue;
		private string m_TranscriptionRuleSet;
    #endregion

    #region Construction
		/// <summary>
		/// Constructs an empty qualification.
		/// </summary>
		public Qualification()
			{
			}
		/// <summary>
		/// Used by runtime serialization. All state is restored by the base constructor.
		/// </summary>
		public Qualification(SerializationInfo info, StreamingContext context) : base (info, context)
			{
			}
		/// <summary>
		/// Constructs an entry as a copy of the specified source.
		/// </summary>
		/// <param name="src"></param>
		public Qualification(Qualification src) : base(src)
			{
			}
	#endregion

   #region Properties
		
		/// <summary>
		/// Identifiers produced by RenewIds are 32-character GUID strings, which exactly fill this
		/// char(32) column.
		/// </summary>
		[DBSerializableField(Nullable=false, Length=32, Collate="Latin1_General_BIN", FieldType=SqlDbType.Char, Description="The qualifiaction identifier.")]		
		[DBPrimaryKeyField]
		public virtual string Id
			{
			get{return m_Id;}
            set { m_Id = value; }
			}
		
		[DBSerializableField(Nullable=false, Default="1", Description="Indicates if the qualification is still in activity.")]
		public bool Active
			{
			get{return m_Active;}
			set{m_Active = value;}
			}

		[DBSerializableField(Length=250, Description="The description of the qualification.")]
		public string Description
			{
			get{return m_Description;}
			set{m_Description = value;}
			}

		[DBSerializableField(Length = 250, Description = "The custom value of the qualification.")]
		public string CustomValue
			{
			get { return m_CustomValue; }
			set { m_CustomValue = value; }
			}
		
		/// <summary>
		/// Holds the Id of the parent node. PrepareTree matches children to parents by comparing
		/// this string with Id.
		/// </summary>
		[DBSerializableField(Nullable=true, Length=32, Collate="Latin1_General_BIN", FieldType=SqlDbType.Char, Description="The parent qualification.")]
		public string Parent
			{
			get{return m_Parent;}
			set{m_Parent = value;}
			}
		
		[DBSerializableField(Nullable=false, Default="1", Description="Indicates if the qualification is argued.")]
		public bool Argued
			{
			get{return m_Argued;}
			set{m_Argued = value;}
			}
		
		[DBSerializableField(Nullable=false, Default="1", Description="Indicates if the qualification is positive.")]
		public int Positive
			{
			get{return m_Positive;}
			set{m_Positive = value;}
			}
		
		[DBSerializableField(Nullable=true, Default="0", Description="Indicates if the positive value can be set by agent.")]
		public bool PositiveUpdatable
			{
			get{return m_PositiveUpdatable;}
			set{m_PositiveUpdatable = value;}
			}
		
		/// <summary>
		/// Sort key for siblings. CompareTo uses only this value.
		/// </summary>
		[DBSerializableField(Nullable=true, Default="0", Description="Indicates if the order of the qualification in relation with sisters qualifications.")]
		public int DisplayOrder
			{
			get{return m_DisplayOrder;}
			set{m_DisplayOrder = value;}
			}

		[DBSerializableField(Nullable = true, Default = "0", Description = "Indicates the delay associated to the qualification action")]
		public int Delay
			{
			get { return m_Delay; }
			set { m_Delay = value; }
			}

		[DBSerializableField(Nullable = true, Default = "0", Description = "Indicates the agents autoready delay.")]
		public virtual int AutoReadyDelay
			{
			get { return m_AutoReadyDelay; }
			set { m_AutoReadyDelay = value; }
			}

		[DBSerializableField(Nullable = true, Description = "Indicates if the agent can extend his wrapup")]
		public Nullable<bool> WrapupExtendable
			{
			get { return m_WrapupExtendable; }
			set { m_WrapupExtendable = value; }
			}

		[DBSerializableField(Nullable = true, Default = "0", Description = "Indicates the address book options.")]
		public int AddressBookOptionsValue
			{
			get { return m_AddressBookOptionsValue; }
			set { m_AddressBookOptionsValue = value; }
			}
		/// <summary>
		/// Enum view over AddressBookOptionsValue. It is not persisted, so changes are stored
		/// through the integer.
		/// </summary>
		public AddressBookOption AddressBookOptions
			{
			get { return (AddressBookOption)AddressBookOptionsValue; }
			set { AddressBookOptionsValue = (int)value; }
			}

		[DBSerializableField(Length = 32, Collate = "Latin1_General_BIN", FieldType=SqlDbType.Char, Description = "The address book reference")]
		public string AddressBookId
			{
			get { return m_AddressBookId; }
			set { m_AddressBookId = value; }
			}

		[DBSerializableField(Nullable = true, Default = "0", Description = "Indicates the agents allowed wrapup time.")]
		public int WrapupTime
			{
			get { return m_WrapupTime; }
			set { m_WrapupTime = value; }
			}

		[DBSerializableField(Nullable = true, Default = "0", Description = "Indicates the agents allowed wrapup time.")]
		public int PostWrapupOptionsValue
			{
			get { return m_PostWrapupOptionsValue; }
			set { m_PostWrapupOptionsValue = value; }
			}

		/// <summary>
		/// Read-only view computed from the single PostWrapupOptionsValue integer by
		/// PostWrapupOptionHelper, so it changes whenever that value does.
		/// </summary>
		public virtual PostWrapupOption AllowedPostWrapupOptions
			{
			get { return PostWrapupOptionHelper.AllowedOptions(PostWrapupOptionsValue); }
			}

		public virtual PostWrapupOption DeniedPostWrapupOptions
			{
			get { return PostWrapupOptionHelper.DeniedOptions(PostWrapupOptionsValue); }
			}
		
		[DBSerializableField(Length=100, Description="Topic group key")]
		public string GroupKey
			{
			get{return m_GroupKey;}
			set{m_GroupKey = value;}
			}
		
		[DBSerializableField(Nullable = true, Default = "0", Description = "Indicates the recording conservation behavior")]
		public int KeepRecording
			{
			get { return m_KeepRecording; }
			set { m_KeepRecording = value; }
			}

		[DBSerializableField(Description="External data.")]
		public XmlDocument ExternalData
			{
			get{return m_ExternalData;}
			set{m_ExternalData = value;}
			}

		[DBSerializableField(Nullable = true, Default = "0", Description = "Indicates the action to be taken when the qualification is selected.")]
		public int Action
			{
			get { return m_Action; }
			set { m_Action = value; }
			}
		
		[DBSerializableField(Length = 250, Description = "Action parameters.")]
		public string ActionParameters
			{
			get { return m_ActionParameters; }
			set { m_ActionParameters = value; }
			}

		[DBSerializableField(Nullable = true, Length = 32, Collate = "Latin1_General_BIN", FieldType=SqlDbType.Char, Description = "The qualifiaction identifier.")]
		public string NewActivity
			{
			get { return m_NewActivity; }
            set { m_NewActivity = value; }
			}

		[DBSerializableField(Nullable = true, Default = "0", Description = "Indicates the mapping used when the qualification is selected.")]
		public int SystemMapping
			{
			get { return m_SystemMapping; }
			set { m_SystemMapping = value; }
			}
    
		[DBSerializableField(Nullable = true, Default = "1", Description = "Indicates if the qualification is to be exported.")]
		public bool Exportable
			{
			get { return m_Exportable; }
			set { m_Exportable = value; }
			}

		[DBSerializableField(Nullable = true, Default = "0", Description = "Indicates if the qualification triggers an hangup action.")]
		public bool TriggerHangup
			{
			get { return m_TriggerHangup; }
			set { m_TriggerHangup = value; }
			}

		[DBSerializableField(Nullable = true, Default = "0", Description = "Indicates if the qualification ignore the max dial attempts constraint.")]
		public bool IgnoreMaxDialAttempts
			{
			get { return m_IgnoreMaxDialAttempts; }
			set { m_IgnoreMaxDialAttempts = value; }
			}

		public ContactState SystemMappingValue
			{
			get { return (ContactState)m_SystemMapping; }
			set { m_SystemMapping = (int)value; }
			}

		public QualificationAction ActionValue
			{
			get { return (QualificationAction)m_Action; }
			set { m_Action = (int)value; }
			}

		[DBSerializableField(Nullable = true, Length = 32, Collate = "Latin1_General_BIN", FieldType=SqlDbType.Char, Description = "The activity workflow identifier.")]
		public string WorkflowId
			{
			get { return m_WorkflowId; }
			set { m_WorkflowId = value; }
			}

		[DBSerializableField(Nullable = true, Default = "0", Description = "Indicates the transcription behavior.")]
		public int AutomaticTranscriptionBehaviorValue
			{
			get { return m_AutomaticTranscriptionBehaviorValue; }
			set { m_AutomaticTranscriptionBehaviorValue = value; }
			}
		public AutomaticTranscriptionBehavior AutomaticTranscriptionBehavior
			{
			get { return (AutomaticTranscriptionBehavior)m_AutomaticTranscriptionBehaviorValue; }
			set { m_AutomaticTranscriptionBehaviorValue = (int)value; }
			}

		[DBSerializableField(Nullable = true, Length=250, Collate="Latin1_General_BIN", Description="The appointments setting context associated to the campaign.")]		
		public string TranscriptionRuleSet
			{
			get { return m_TranscriptionRuleSet; }
			set { m_TranscriptionRuleSet = value; }
			}
    #endregion

   #region Methods

		/// <summary>
		/// Copies the whole subtree. The copy constructor handles the base state, each field is
		/// then assigned, and children are copied recursively into a fresh list, so the two trees
		/// share no child nodes. ExternalData is a reference type, so the original and the copy
		/// point to the same XmlDocument. m_ParentQualification is not assigned, so copies have no
		/// back links until PrepareTree runs on them.
		/// </summary>
		internal Qualification DeepCopy ()
			{
			Qualification copy = new Qualification(this);
			copy.m_Delay = m_Delay;
			copy.m_AutoReadyDelay = m_AutoReadyDelay;
			copy.m_WrapupTime = m_WrapupTime;
			copy.m_PostWrapupOptionsValue = m_PostWrapupOptionsValue;
			copy.m_WrapupExtendable = m_WrapupExtendable;
			copy.m_Action = m_Action;
			copy.m_ActionParameters = m_ActionParameters;
			copy.m_NewActivity = m_NewActivity;
			copy.m_Active = m_Active;
			copy.m_Argued = m_Argued;
			copy.m_CustomValue = m_CustomValue;
			copy.m_Description = m_Description;
			copy.m_DisplayOrder = m_DisplayOrder;
			copy.m_ExternalData = m_ExternalData;
			copy.m_GroupKey = m_GroupKey;
			copy.m_Id = m_Id;
			copy.m_Parent = m_Parent;
			copy.m_Positive = m_Positive;
			copy.m_PositiveUpdatable = m_PositiveUpdatable;
			copy.m_Children = new List<Qualification>();
			copy.m_WorkflowId = m_WorkflowId;
			copy.m_SystemMapping = m_SystemMapping;
			copy.m_Exportable = m_Exportable;
			copy.m_TriggerHangup = m_TriggerHangup;
			copy.m_IgnoreMaxDialAttempts = m_IgnoreMaxDialAttempts;
			copy.m_AddressBookOptionsValue = m_AddressBookOptionsValue;
			copy.m_AddressBookId = m_AddressBookId;
			copy.m_KeepRecording = m_KeepRecording;
			copy.m_AutomaticTranscriptionBehaviorValue = m_AutomaticTranscriptionBehaviorValue;
			copy.m_TranscriptionRuleSet = m_TranscriptionRuleSet;
			// Children returns a new array on each access. The loop bound is therefore the current
			// count of m_Children.
			for (int i = 0; i < Children.Length; i++)
				copy.m_Children.Add(m_Children[i].DeepCopy());
			
			return copy;
			}
		/// <summary>
		/// Gives this node and every descendant a new identifier. Returns a map from each old Id to
		/// its new one, for callers that must update references.
		/// </summary>
		internal Dictionary<string, string> RenewIds()
			{
			Dictionary<string, string> map = new Dictionary<string, string>();
			RenewIds(map);
			return map;
			}
		
		/// <summary>
		/// Each id is a GUID in N format: 32 hex digits with no dashes. The parent's new id is
		/// written into each child's Parent before recursing, which keeps the links consistent.
		/// Dictionary.Add throws ArgumentException if an old id occurs twice in the subtree.
		/// </summary>
		private void RenewIds(Dictionary<string, string> map)
			{
			string newId = Guid.NewGuid().ToString("N");
			map.Add(m_Id, newId);
			m_Id = newId;
			for (int i = 0; i<m_Children.Count;i++)
				{
				m_Children[i].m_Parent = m_Id;
				m_Children[i].RenewIds (map);
				}
			}

		/// <summary>
		/// Returns the subtree in pre-order: this node first, then each child's subtree in
		/// m_Children order. For a root R with children A (which has child A1) and B, the array is
		/// R, A, A1, B.
		/// </summary>
		internal Qualification[] Flatten()
			{
			List<Qualification> list = new List<Qualification>();
			Flatten(list);
			return list.ToArray();
			}
		
		private void Flatten(List<Qualification> list)
			{
			list.Add(this);
			for (int i = 0; i<m_Children.Count;i++)
				m_Children[i].Flatten(list);
			}
		
		public Qualification[] Children
			{
			get{return m_Children.ToArray();}
			}
		
		/// <summary>
		/// Builds the tree below this node breadth-first from a flat array. Each pass gives every
		/// node of the current level a new child list by scanning all of allnodes for entries whose
		/// Parent equals its Id, and those children form the next level. The same scan sets the
		/// node's back link when an entry's Id equals its Parent. The cost is one full scan of
		/// allnodes for each node reached, and each node reached must have a non-null Id because
		/// Equals is called on it.
		/// </summary>
		public void PrepareTree(Qualification[] allnodes)
			{
			List<Qualification> previous = new List<Qualification>();
			List<Qualification> next = new List<Qualification>();
			previous.Add(this);
			while (previous.Count>0)
				{
				next = new List<Qualification>();
				foreach (Qualification el in previous)
					{
					// Replacing the list drops children from an earlier build, so calling
					// PrepareTree again does not duplicate them.
					el.m_Children = new List<Qualification>();
					foreach (Qualification n in allnodes)
						{
						if (el.Id.Equals(n.Parent))
							{
							el.m_Children.Add(n);
							next.Add(n);
							}

						if (n.Id.Equals(el.Parent))
							{
							el.m_ParentQualification = n;
							}
						}
					// Sorts siblings by DisplayOrder through CompareTo. List.Sort is not stable,
					// so siblings with equal DisplayOrder may come out in any order.
					el.m_Children.Sort();
					}
				previous = next;
				}
			}
		
		/// <summary>
		/// Removes, at every depth below this node, each child whose Id is in exclusions, together
		/// with its subtree. This node itself is never checked. BinarySearch requires exclusions to
		/// be sorted by the default string comparer; otherwise matches can be missed.
		/// </summary>
		public void ApplyExclusions(List<string> exclusions)
			{
			for (int i=0;i<m_Children.Count;i++)
				{
				bool removed = false;
				if (exclusions.BinarySearch(m_Children[i].Id)>=0)
					{
					m_Children.RemoveAt(i);
					removed =true;
					// Steps back so that the loop's increment revisits the same index, which now
					// holds the next sibling. With children A, B and C and B excluded, i goes from
					// 1 back to 0, then to 1 again for C.
					i--;
					}
				if (!removed)
					m_Children[i].ApplyExclusions(exclusions);
				}
			}

		public override bool Equals(object obj)
			{
			return base.Equals (obj);
			}

		public override int GetHashCode()
			{
			return base.GetHashCode ();
			}

		/// <summary>
		/// Renders the active part of the subtree as one line per node, indented by one dash per
		/// depth level.
		/// </summary>
		public override string ToString()
			{
			StringBuilder sb = new StringBuilder(128);
			AppendTree(sb, 0);
			return sb.ToString();
			}

		/// <summary>
		/// An inactive node is skipped with its whole subtree, even if some descendants are active.
		/// At depth 2 a node described as Sale prints '-- Sale' followed by a newline. The root, at
		/// depth 0, prints a leading space before its description.
		/// </summary>
		private void AppendTree(StringBuilder builder, int depth)
			{
			if (m_Active)
				{
				StringBuilder sb = builder.AppendFormat("{0} {1}\n", new string('-', depth), m_Description );
				for (int i = 0; i<m_Children.Count;i++)
					m_Children[i].AppendTree(builder, depth+1);
				}
			}

		/// <summary>
		/// Maps each node Id to a display label built from the descriptions on its path. Only nodes
		/// with no active children get an entry, so intermediate nodes with active children are
		/// left out. The path walk follows m_ParentQualification, so PrepareTree must have run
		/// first. The walk stops at the node without a parent, whose own description is never
		/// included.
		/// </summary>
		public IDictionary<string,string> ToStringCollection()
			{
			IDictionary<string,string> results = new Dictionary<string, string>();
			string text = string.Empty;
			Qualification q;
			// Prepends each description, joined by ' - ' separators. For Root > Sale > Accepted,
			// starting at Accepted the text becomes 'Accepted', then 'Sale - Accepted', and the
			// walk stops at Root. Called on the top node itself, the text stays empty.
			for (q = this; q.m_ParentQualification != null; q = q.m_ParentQualification)
				text = q.Description + (!string.IsNullOrEmpty(text) ? " - " : string.Empty) + text;
			int n = 0;
			for (int i = 0; i<m_Children.Count;i++)
				if (m_Children[i].Active)
					n++;
			// Inactive entries are wrapped in brackets, so '[Sale - Refused]' marks a
			// qualification that is no longer in use.
			if (n==0)
				results.Add(Id, Active ? text : "[" + text + "]");
			// Dictionary.Add throws if two nodes in the subtree share an Id.
			for (int i = 0; i<m_Children.Count;i++)
				foreach (KeyValuePair<string,string> kvp in m_Children[i].ToStringCollection (Active))
					results.Add (kvp.Key, kvp.Value);
			return results;
			}
			
		/// <summary>
		/// Works like the public overload, except that a node counts as active only if it and every
		/// ancestor down from the starting node are active. Children of an inactive node are
		/// therefore bracketed even when they are active themselves.
		/// </summary>
		private IDictionary<string,string> ToStringCollection(bool parentActive)
			{
			IDictionary<string,string> results = new Dictionary<string, string>();
			string text = string.Empty;
			Qualification q;
			for (q = this; q.m_ParentQualification != null; q = q.m_ParentQualification)
				text = q.Description + (!string.IsNullOrEmpty(text) ? " - " : string.Empty) + text;
			int n=0;
			for (int i = 0; i<m_Children.Count;i++)
				if (m_Children[i].Active)
					n++;
			if (n==0)
				results.Add(Id, Active & parentActive ? text : "[" + text + "]");
			for (int i = 0; i<m_Children.Count;i++)
				foreach (KeyValuePair<string,string> kvp in m_Children[i].ToStringCollection (Active & parentActive))
					results.Add (kvp.Key, kvp.Value);
			return results;
			}
	 #endregion
	     #region IComparable<Qualification> implementation
		
		/// <summary>
		/// Orders by DisplayOrder ascending and is used by PrepareTree's sort. Nodes with equal
		/// DisplayOrder compare as equal.
		/// </summary>
		public int CompareTo(Qualification other)
			{
			return m_DisplayOrder.CompareTo (other.DisplayOrder);
			}
		#endregion
		#region Overrided properties
		
		protected override string FullTypeName
			{
			get {return "t";}
			}
		#endregion
		}
}
