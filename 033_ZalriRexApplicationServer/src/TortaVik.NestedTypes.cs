/*
 * Declares helper types nested in TortaVik: a DialRequestData constructor that copies every
 * dial-request argument into its members, a small EnqueuedInfo holder of a contact's queue
 * placement, and three delegate types that take a PartyResult, a ConversationResult or a bool.
 * DialRequestData is partial, so its members are declared elsewhere in the class.
 */
namespace ZalriRex.ApplicationServer
{
	public partial class TortaVik : ICtiController
	{
		#region DialRequestData Class
		private partial class DialRequestData
		{
			/// <summary>
			/// The assignments run in a different order from the parameters, so callers must match
			/// the parameter list; numerbingRulesEvaluated is stored in NumberingRulesEvaluated.
			/// </summary>
			public DialRequestData(string dialId, string customerId, string contactListId, string activityId, string destination, MediaType media,
				string targetQueueId, string targetWorkerId, string description, bool lockedDialing, bool manual, bool preview, bool blacklistVerified,
				string originator, string carrierId, string locationId, string resourceId, bool numerbingRulesEvaluated, string extendedCarrierId)
			{
				this.CustomerId = customerId;
				this.ContactListId = contactListId;
				this.DialId = dialId;
				this.ActivityId = activityId;
				this.Destination = destination;
				this.Media = media;
				this.TargetQueueId = targetQueueId;
				this.TargetWorkerId = targetWorkerId;
				this.Description = description;
				this.LockedDialing = lockedDialing;
				this.Manual = manual;
				this.Preview = preview;
				this.BlacklistVerified = blacklistVerified;
				this.Originator = originator;
				this.CarrierId = carrierId;
				this.LocationId = locationId;
				this.ResourceId = resourceId;
				this.NumberingRulesEvaluated = numerbingRulesEvaluated;
				this.ExtendedCarrierId = extendedCarrierId;
			}
		}
		#endregion

		#region EnqueuedInfo Class
		/// <summary>
		/// The fields are public and mutable, so values set by the constructor can be changed
		/// afterwards by any code inside TortaVik.
		/// </summary>
		private class EnqueuedInfo
		{
			public string ContactId;
			public string ConversationId;
			public string QueueId;
			public int Position;
			public int EWT;
			public EnqueuedInfo(string contactId, string conversationId, string queueId, int position, int ewt)
			{
				this.ContactId = contactId;
				this.ConversationId = conversationId;
				this.QueueId = queueId;
				this.Position = position;
				this.EWT = ewt;
			}
		}
		#endregion

		/// <summary>
		/// These three delegate types differ only in the result type their target accepts.
		/// </summary>
		internal  delegate void MakeCallPartyDoneDelegate (PartyResult res);
		internal  delegate void MakeCallDoneDelegate (ConversationResult res);
		internal  delegate void InternalEvtTransferRequestedDelegate (bool res);
	}
}
