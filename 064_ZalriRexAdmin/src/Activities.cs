namespace ZalriRex.Admin
{
	using System;
	using System.Data;
	using System.Xml.Serialization;
	using System.Collections;
	using System.Runtime.Serialization;
	using ZalriRex.Data;	

	/// <summary>
	/// Defines the queues associated to activities.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName="ActivitiesQueues", Description="Defines the queues associated to activities.")]
	public class ActivityQueue : AdminObject
	{
		// Private data members.
		private Queue m_Queue = null;
		private string m_ActivityId = null;
		private string m_QueueId = null;
		
		/// <summary>
		/// Default constructor.
		/// </summary>
		public ActivityQueue() : base() {}
		
		/// <summary>
		/// Serialization contructor.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public ActivityQueue(SerializationInfo info, StreamingContext context) : base(info, context) {}
		
		/// <summary>
		/// Queue unique identifier.
		/// </summary>
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate="Latin1_General_BIN", Nullable = false, Description="Queue unique identifier.")]
		public string QueueId
		{
			get {return m_QueueId;}
			set {m_QueueId = value;}
		}
		
		/// <summary>
		/// Activity unique identifier. To be related to Activities.Id
		/// </summary>
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32,  Collate="Latin1_General_BIN", Nullable = false, Description="Activity unique identifier. To be related to Activities.Id")]
		public string ActivityId
		{
			get {return m_ActivityId;}
			set {m_ActivityId = value;}
		}
		
		/// <summary>
		/// The Queue object
		/// </summary>
		[DBXmlIgnore()]
		public Queue Queue
		{
			get {return m_Queue;}
			set {m_Queue = value;}
		}
		
		/// <summary>
		/// Points Queue at the queue whose Id equals QueueId. When nothing matches, Queue ends up
		/// null, so callers must allow for an unresolved link. Queues whose Id is null would throw
		/// here.
		/// </summary>
		internal void Init(Queue[] queues)
		{
			// Cleared first so that a queue found by an earlier call never survives a lookup that
			// now finds nothing.
			m_Queue = null;
			
			for(int i = 0; i < queues.Length; i++)
				if(queues[i].Id.Equals(m_QueueId))
				{
					// We found our queue.
					m_Queue = queues[i];
					// Stops at the first match, so if several queues share an id the earliest one
					// in the array is kept.
					return;
				}
		}

		/// <summary>
		/// Implementation of a custom Equals.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			// Equality and hashing both come from AdminObject; change them together so equal
			// objects keep equal hash codes.
			return base.Equals (obj);
		}

		/// <summary>
		/// Implementation of a custom Hashcode.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}
		
		/// <summary>
		/// Class ID used for serialization.
		/// </summary>
		protected override string FullTypeName
		{
			// This value is the class ID used by serialization; keep it unchanged once instances
			// have been stored.
			get{return "x";}
		}
		
	}

    /// <summary>
    /// Specifies the default skills associated with activities.
    /// </summary>
    [Serializable]
	[DBSerializable(TableName="ActivitiesSkills", Description="Specify the default skills associated with activities. One activity is linked to 0 or more skills.")]
	[DBXmlElement("skill")]
    public class ActivitySkill : AdminObject
    {
        private Skill m_Skill = null;
		/// <summary>
		/// Level, MinLevel and DecreaseDuration start at 0 until they are set or loaded.
		/// </summary>
		private float m_Level = 0;
		private float m_MinLevel = 0;
		/// <summary>
		/// DecreaseDuration is in seconds. Its column is nullable with a default of 0, but this
		/// field is a plain float and cannot hold null.
		/// </summary>
		private float m_DecreaseDuration = 0;
		private string m_ActivityId = null;
		private string m_SkillId;
		
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ActivitySkill() : base() { }

        /// <summary>
        /// Serialization contructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public ActivitySkill(SerializationInfo info, StreamingContext context) : base(info, context) { }

		/// <summary>
		/// The skill identifier. To be related to Skills.Id.
		/// </summary>
		[DBXmlForeignReference(RefName="id")]
		[DBSerializableField(FieldType = System.Data.SqlDbType.Char, Length = 32,  Collate="Latin1_General_BIN", Nullable = false, Description="The skill identifier. To be related to Skills.Id.")]
		public string SkillId
		{
			get {return m_SkillId;}
			set {m_SkillId = value;}
		}

		/// <summary>
		/// The activity identifier. To be related to InboundActivities.Id
		/// </summary>
		[DBXmlIgnore()]
		[DBSerializableField(FieldType = System.Data.SqlDbType.Char, Length = 32,  Collate="Latin1_General_BIN", Nullable = false, Description="The activity identifier. To be related to InboundActivities.Id")]
		public string ActivityId
		{
			get {return m_ActivityId;}
			set {m_ActivityId = value;}
		}
		
		/// <summary>
		/// The activity requested level on the skill.
		/// </summary>
		[DBSerializableField(FieldType = System.Data.SqlDbType.Float, Nullable = false, Description="The activity requested level on the skill.")]
		public float Level
		{
			get {return m_Level;}
			set {m_Level = value;}
		}
		
		/// <summary>
		/// The activity requested minimum level on the skill.
		/// </summary>
		[DBSerializableField(FieldType = System.Data.SqlDbType.Float, Nullable = false, Description="The activity requested minimum level on the skill.")]
		public float MinLevel
		{
			get {return m_MinLevel;}
			set {m_MinLevel = value;}
		}
		
		/// <summary>
		/// The time in seconds needed for reaching the minimum level on the skill.
		/// </summary>
		[DBSerializableField(FieldType = System.Data.SqlDbType.Float, Nullable = true, Default="0", Description="The time in seconds needed for reaching the minimum level on the skill.")]
		public float DecreaseDuration
		{
			get {return m_DecreaseDuration;}
			set {m_DecreaseDuration = value;}
		}

		/// <summary>
		/// The Skill object
		/// </summary>
		[DBXmlIgnore()]
		public Skill Skill
		{
			get {return m_Skill;}
			set {m_Skill = value;}
		}
		      
		/// <summary>
		/// Points Skill at the skill whose Id equals SkillId, keeping the first match. It stays
		/// null when none matches.
		/// </summary>
		internal void Init(Skill[] skills)
		{
			// Cleared first so that a skill found by an earlier call is dropped when the lookup
			// fails.
			m_Skill = null;
			
			for(int i = 0; i < skills.Length; i++)
				if(skills[i].Id.Equals(m_SkillId))
				{
					// We found our skill.
					m_Skill = skills[i];
					return;
				}
		}

        /// <summary>
        /// Implementation of a custom Equals.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        /// <summary>
        /// Implementation of a custom Hashcode.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Class ID used for serialization.
        /// </summary>
        protected override string FullTypeName
        {
            // This value is the class ID used by serialization; keep it unchanged once instances
            // have been stored.
            get { return "ac"; }
        }
	}
}
