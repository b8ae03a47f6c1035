/*
 * Holds one serializable record that ties an originator, given by type and id, to a relationship,
 * given by type and id, plus a flag saying whether they are related. Values come either from the
 * four-argument constructor or through the get/set properties.
 */
using System;

namespace ZalriRex.Statistics
{
	/// <summary>class that contains RelationshipItem</summary>
	[Serializable()]
	public class RelationshipItem
	{
		private ZalriRex.Data.OriginatorType _OriginatorType;
		/// <summary>
		/// With the parameterless constructor both ids start as empty strings; the four-argument
		/// constructor stores whatever is passed, null included.
		/// </summary>
		private string _OriginatorId = "";
		private ZalriRex.Data.RelationTypes _RelationshipType;
		private string _RelationshipId = "";
		private bool _IsRelated = false;

		/// <summary>Initialize RelationshipItem</summary>
		public RelationshipItem(ZalriRex.Data.OriginatorType originatorType, string originatorId,
			Data.RelationTypes relationshipType, string relationshipId)
		{
			_OriginatorType = originatorType;
			_OriginatorId = originatorId;
			_RelationshipType = relationshipType;
			_RelationshipId = relationshipId;
			// Only this constructor sets the flag; an item built with the parameterless
			// constructor stays unrelated until IsRelated is set.
			_IsRelated = true;
		}

		/// <summary>Initialize RelationshipItem</summary>
		public RelationshipItem(){ }

		/// <summary>get/set OriginatorType</summary>
		public Data.OriginatorType OriginatorType
		{
			set { _OriginatorType = value; }
			get { return _OriginatorType; }
		}

		/// <summary>get/set OriginatorId</summary>
		public string OriginatorId
		{
			set { _OriginatorId = value; }
			get { return _OriginatorId; }
		}

		/// <summary>get/set RelationshipType</summary>
		public Data.RelationTypes RelationshipType
		{
			set { _RelationshipType = value; }
			get { return _RelationshipType; }
		}

		/// <summary>get/set RelationshipId</summary>
		public string RelationshipId
		{
			set { _RelationshipId = value; }
			get { return _RelationshipId; }
		}

		/// <summary>get/set IsRelated</summary>
		public bool IsRelated
		{
			set { _IsRelated = value; }
			get { return _IsRelated; }
		}
	}
}
