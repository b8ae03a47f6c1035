namespace ZalriRex.Admin
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Runtime.Serialization;
	using ZalriRex.Data;

	/// <summary>
	/// What the dialer does after an unsuccessful dial of an outbound activity (table CallbackRules):
	/// its actions, tried in Precedence order, and the limits of the rule.
	/// </summary>
	[Serializable]
	[DBSerializable(TableName = "CallbackRules", Description = "The callback rules of outbound activities.")]
	public class CallbackRule : AdminObject
	{
		private string m_Id;
		private string m_Description;
		private string m_GroupKey;
		private int m_CallbackValidity;
		private int m_MaxDialAttempts;
		private List<CallbackRuleAction> m_Actions = new List<CallbackRuleAction>();

		public CallbackRule()
		{
		}

		public CallbackRule(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[DBPrimaryKeyField]
		[DBSerializableField(FieldType = SqlDbType.Char, Length = 32, Collate = "Latin1_General_BIN", Nullable = false, Description = "The rule unique identifier.")]
		public string Id { get { return m_Id; } set { m_Id = value; } }

		[DBSerializableField(Length = 250, Description = "The description of the rule.")]
		public string Description { get { return m_Description; } set { m_Description = value; } }

		[DBSerializableField(Length = 100, Description = "The group key.")]
		public string GroupKey { get { return m_GroupKey; } set { m_GroupKey = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The validity of callbacks in minutes.")]
		public int CallbackValidity { get { return m_CallbackValidity; } set { m_CallbackValidity = value; } }

		[DBSerializableField(Default = "0", Nullable = false, Description = "The maximum number of dials of a contact (0: no limit).")]
		public int MaxDialAttempts { get { return m_MaxDialAttempts; } set { m_MaxDialAttempts = value; } }

		/// <summary>
		/// The actions of the rule, in Precedence order.
		/// </summary>
		public List<CallbackRuleAction> Actions { get { return m_Actions; } }

		internal void Load(CallbackRuleAction[] actions)
		{
			List<CallbackRuleAction> list = new List<CallbackRuleAction>();
			for (int i = 0; i < actions.Length; i++)
				if (m_Id.Equals(actions[i].CallbackRule))
					list.Add(actions[i]);
			list.Sort((a, b) => a.Precedence.CompareTo(b.Precedence));
			m_Actions = list;
		}

		/// <summary>
		/// The first action, in Precedence order, for this end reason and kind of dial (callback or
		/// not) whose ConsecutiveStatusCount is reached: consecutiveCount is the number of earlier
		/// dials that ended the same way, so the dial just ended makes it one more. totalDialed is
		/// accepted for the dialer's call and not used by the rule. Null when no action applies.
		/// </summary>
		public CallbackRuleAction GetAction(DialDisconnectionReason reason, int consecutiveCount, int totalDialed, bool isCallback)
		{
			foreach (CallbackRuleAction action in m_Actions)
				if (action.EndReason == (int)reason && action.Callback == isCallback && action.ConsecutiveStatusCount <= consecutiveCount + 1)
					return action;
			return null;
		}

		protected override string FullTypeName
		{
			get { return "CallbackRule"; }
		}
	}
}
