/*
 * Describes one party of a conversation: its progress times, current and previous state,
 * direction, role, numbers, addresses and owning conversation. Through this interface only
 * Location, Address and HeldByAssociationId can be set. Ringing, sending DTMF, custom info or a
 * message, and killing are all invoked on the party itself.
 */
using System;

namespace ZalriRex.ApplicationServer
{
	public interface ICtiParty
	{
        #region Properties
		
        DateTime FirstProgress { get; }
		DateTime LastProgress { get; }
		ProgressStep ProgressState { get; }
	    PartyState PreviousState { get; }
		PartyState State { get; }
		PartyDirection Direction { get; }
		PartyRole Role { get; }
		string Location { get; set; }
		string ResourceId { get; }
		string DeviceDescription { get; }
		string DNIS { get; }
		string ShortDNIS { get; }
        string ANI { get; }
        string MonitorId { get; }
        string ID { get; }
        string ShortANI { get; }
		string RestrictedShortANI { get; }
        string Address { get; set; }
		ICtiConversation Conversation { get; }
		int SequenceNumber { get; }
		int PublicSequenceNumber { get; }
		PopupCapabilities PopupCapabilities { get; }
		string HeldByAssociationId { get; set; }
        #endregion Properties
		void Ring();
		void SendDtmf(string dtmf);
		void SendCustomInfo();
        /// <summary>
        /// One SendCustomInfo overload takes no arguments and this one takes explicit content.
        /// </summary>
        void SendCustomInfo(string content);
		void SendMessage(string message);
        /// <summary>
        /// Each flag tests a single role name, so callers can check a role without comparing
        /// against Role.
        /// </summary>
        bool IsRoleUnknown { get; }
        bool IsRoleAgent { get; }
        bool IsRoleConsultedAgent { get; }
        bool IsRoleCustomer { get; }
        bool IsRoleHoldServer { get; }
        bool IsRoleQueueServer { get; }
        bool IsRolePreprocessor { get; }
        bool IsRoleRinger { get; }
        bool IsRoleConferenceBridge { get; }
        bool IsRoleAmdServer { get; }
        bool IsRoleMonitoringServer { get; }
        bool IsRoleRecordingServer { get; }
        bool IsRoleAnnouncer { get; }
	    void Kill();
	}
}
