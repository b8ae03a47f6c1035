/*
 * Models one participant of a SIP conversation as a stack of SipCall references, where the most
 * recently added call (index m_RefCount - 1) answers most queries and carries most actions. A
 * ReaderWriterLock guards the list and its count. Queries and hand-offs mostly take the read side,
 * while operations that change the list or drive a call mostly take the write side.
 * SipCallStateChanged folds the states of all referenced calls into one logical party state,
 * stores the previous one, and notifies the owning conversation after the lock is released.
 * Several actions copy the current call out under the lock and invoke it afterwards, so the lock
 * is not held while the call does its work.
 */
using System;
using System.Collections.Generic;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using System.Collections.Concurrent;
using System.Threading;
using System.Xml.Linq;

namespace ZalriRex.SipServer
{
	public class SipParty : ICtiParty
	{
		/// <summary>
		/// Guards m_Refs and m_RefCount. It is taken through UACore.LockRead/LockWrite with a tag
		/// string, and the same tag is passed again on unlock.
		/// </summary>
		private ReaderWriterLock m_SyncObject = new ReaderWriterLock();
		/// <summary>
		/// Number of calls sharing this party. It starts at 1 from the constructor and is kept in
		/// step with m_Refs by AddRef and Release, because index m_RefCount - 1 selects the current
		/// call.
		/// </summary>
		private int m_RefCount;
		private List<SipCall> m_Refs = new List<SipCall>();
		private Device m_Device;

		/// <summary>
		/// Progress and logical state are written only by SipCallStateChanged, InitNewConversation
		/// and ChangeConversation. m_OldLogicalState keeps the value before the last update so
		/// listeners receive the transition.
		/// </summary>
		private ProgressStep m_ProgressState;
		private PartyState m_LogicalState;
		private PartyState m_OldLogicalState;

		private int m_SequenceNumber;
		/// <summary>
		/// Stays -1 until a caller assigns it through PublicSequenceNumber.
		/// </summary>
		private int m_PublicSequenceNumber = -1;
		private PartyRole m_Role;
		private string m_Address = String.Empty;
		private string m_Location;
		/// <summary>
		/// Makes Ring a one-shot: once set it is never cleared in this class.
		/// </summary>
		private bool m_RingSent;
		/// <summary>
		/// Both timestamps stay at MinValue until the first SipCallStateChanged copies them from a
		/// call.
		/// </summary>
		private DateTime m_LastProgress = DateTime.MinValue;
		private DateTime m_FirstProgress = DateTime.MinValue;

		/// <summary>
		/// The role is taken from the creating call's Type, and the party begins with exactly one
		/// reference, that call.
		/// </summary>
		public SipParty ( Device device, SipCall call, int sequence, string address, string location )
		{
			m_Address = address;
			m_Role = call.Type;
			m_SequenceNumber = sequence;
			m_Device = device;
			m_Location = location;

			m_RefCount = 1;
			m_Refs.Add( call );
		}

		public string Location
		{
			get
			{
				return m_Location;
			}

			set
			{
				m_Location = value;
			}
		}

		public ProgressStep ProgressState
		{
			get
			{
				return m_ProgressState;
			}
		}

		public PartyState PreviousState
		{
			get
			{
				return m_OldLogicalState;
			}
		}

		public PartyState State
		{
			get
			{
				return m_LogicalState;
			}
		}

		/// <summary>
		/// Falls back to "Unknown" when no device is attached; ResourceId falls back to null in the
		/// same case.
		/// </summary>
		public string DeviceDescription
		{
			get
			{
				if ( m_Device != null )
					return m_Device.ID;

				return "Unknown";
			}
		}

		public string ResourceId
		{
			get
			{
				if ( m_Device != null )
					return m_Device.ResourceId;

				return null;
			}
		}

		/// <summary>
		/// Like most getters below, this reads the newest call and expects at least one reference,
		/// since index m_RefCount - 1 is used without a count check.
		/// </summary>
		public string DNIS
		{
			get
			{
				UACore.LockRead( m_SyncObject, "A085298C-BB3B-4F7A-A338-65DBA2B127AF", "ZalriRex.SipServer.SipParty" );
				try
				{
					return m_Refs[m_RefCount - 1].DNIS.ToString(); 
				}
				finally
				{
					UACore.UnlockRead( m_SyncObject, "A085298C-BB3B-4F7A-A338-65DBA2B127AF" );
				}
			}
		}

		public string ID
		{
			get
			{
				UACore.LockRead( m_SyncObject, "A085298C-BB3B-4F7A-A338-65DBA2B127AZ", "ZalriRex.SipServer.SipParty" );
				try
				{
					return m_Refs[m_RefCount - 1].ID;
				}
				finally
				{
					UACore.UnlockRead( m_SyncObject, "A085298C-BB3B-4F7A-A338-65DBA2B127AZ" );
				}
			}
		}

		public string ShortDNIS
		{
			get
			{
				UACore.LockRead( m_SyncObject, "FDE24503-78BA-496F-8FF3-6FB66AD38C5B", "ZalriRex.SipServer.SipParty" );
				try
				{
					return m_Refs[m_RefCount - 1].DNIS.User;
				}
				finally
				{
					UACore.UnlockRead( m_SyncObject, "FDE24503-78BA-496F-8FF3-6FB66AD38C5B" );
				}
			}
		}

		/// <summary>
		/// When the configured HiddenAniPattern matches the caller's non-empty user part, a URI is
		/// rebuilt with the user "Hidden" but the original secure flag, password, host and port.
		/// Otherwise the full ANI is returned unchanged.
		/// </summary>
		public string ANI
		{
			get
			{
				UACore.LockRead( m_SyncObject, "DB24260C-7F9B-46B4-A09E-E86340C7C093", "ZalriRex.SipServer.SipParty" );
				try
				{
					// This member may be called outside the conversation's lock.
					System.Text.RegularExpressions.Regex hiddenRegex = m_Refs[m_RefCount - 1].Core.Settings.HiddenAniPattern;
					if( hiddenRegex != null && !string.IsNullOrEmpty( m_Refs[m_RefCount - 1].ANI.User ) && hiddenRegex.Match( m_Refs[m_RefCount - 1].ANI.User ).Success )
					{
						return new SipURI( m_Refs[m_RefCount - 1].ANI.Secure, "Hidden", m_Refs[m_RefCount - 1].ANI.Password, m_Refs[m_RefCount - 1].ANI.Host, m_Refs[m_RefCount - 1].ANI.Port ).ToString();
					}
					else
					{
						return m_Refs[m_RefCount - 1].ANI.ToString();
					}
				}
				finally
				{
					UACore.UnlockRead( m_SyncObject, "DB24260C-7F9B-46B4-A09E-E86340C7C093" );
				}
			}
		}

		/// <summary>
		/// Applies the same pattern test as ANI but returns only the user part. The result is
		/// "Hidden" on a match, and an empty string when the user is null.
		/// </summary>
		public string ShortANI
		{
			get
			{
				UACore.LockRead( m_SyncObject, "5172C332-66D6-48EB-A7DC-8532DDB63E19", "ZalriRex.SipServer.SipParty" );
				try
				{
					// This member may be called outside the conversation's lock.
					System.Text.RegularExpressions.Regex hiddenRegex = m_Refs[m_RefCount - 1].Core.Settings.HiddenAniPattern;
					if( hiddenRegex != null && !string.IsNullOrEmpty( m_Refs[m_RefCount - 1].ANI.User ) && hiddenRegex.Match( m_Refs[m_RefCount - 1].ANI.User ).Success )
					{
						return "Hidden";
					}
					else
					{
						return ( m_Refs[m_RefCount - 1].ANI.User == null ? String.Empty : m_Refs[m_RefCount - 1].ANI.User );
					}
				}
				finally
				{
					UACore.UnlockRead( m_SyncObject, "5172C332-66D6-48EB-A7DC-8532DDB63E19" );
				}
			}
		}

		/// <summary>
		/// Returns the raw user part without applying HiddenAniPattern, so a masked caller's real
		/// number is visible here.
		/// </summary>
		public string RestrictedShortANI
		{
			get
			{
				UACore.LockRead( m_SyncObject, "AD0D2AF2-129A-41FA-B525-B2DB55608F5E", "ZalriRex.SipServer.SipParty" );
				try
				{
					return ( m_Refs[m_RefCount - 1].ANI.User == null ? String.Empty : m_Refs[m_RefCount - 1].ANI.User );
				}
				finally
				{
					UACore.UnlockRead( m_SyncObject, "AD0D2AF2-129A-41FA-B525-B2DB55608F5E" );
				}
			}
		}

		public SipURI DNISURI
		{
			get
			{
				UACore.LockRead( m_SyncObject, "7B05B51D-3BE8-430B-8410-F2C8AC654F31", "ZalriRex.SipServer.SipParty" );
				try
				{
					return m_Refs[m_RefCount - 1].DNIS;
				}
				finally
				{
					UACore.UnlockRead( m_SyncObject, "7B05B51D-3BE8-430B-8410-F2C8AC654F31" );
				}
			}
		}

		/// <summary>
		/// Any exception, including one raised when there is no reference, is turned into Inbound.
		/// </summary>
		public PartyDirection Direction
		{
			get
			{
				try
				{
					UACore.LockRead( m_SyncObject, "8CC46653-1751-4BA4-AB53-B69212CBB44A", "ZalriRex.SipServer.SipParty" );
					try
					{
						return m_Refs[m_RefCount - 1].Direction;
					}
					finally
					{
						UACore.UnlockRead( m_SyncObject, "8CC46653-1751-4BA4-AB53-B69212CBB44A" );
					}
				}
				catch
				{
					return PartyDirection.Inbound;
				}
			}
		}

		/// <summary>
		/// Scans every call for the latest LastConnected. Because the comparison is &gt;=, ties go
		/// to the later index: two calls both at MinValue yield index 1, the newest. Null is
		/// returned only when there are no references.
		/// </summary>
		public SipCall LastActive
		{
			get
			{
				Int32 iActive = -1;
				DateTime lastActive = DateTime.MinValue;

				UACore.LockRead( m_SyncObject, "47C69173-2BBB-4000-A8AB-4C7885E1E14A", "ZalriRex.SipServer.SipParty" );
				try
				{
					for ( Int32 iRef = 0; iRef < m_RefCount; iRef++ )
					{
						if ( ( m_Refs[iRef].LastConnected ) >= lastActive )
						{
							lastActive = m_Refs[iRef].LastConnected;
							iActive = iRef;
						}
					}

					if ( iActive >= 0 )
					{
						return m_Refs[iActive];
					}

					return null;
				}
				finally
				{
					UACore.UnlockRead( m_SyncObject, "47C69173-2BBB-4000-A8AB-4C7885E1E14A" );
				}
			}
		}

		public string HeldByAssociationId
		{
			get
			{
				// The getter turns any failure into null; the setter below has no such catch.
				try
				{
					UACore.LockRead( m_SyncObject, "F10A04D4-AE7C-40E2-A734-DBCB4A829C25", "ZalriRex.SipServer.SipParty" );
					try
					{
						return m_Refs[m_RefCount - 1].HeldByAssociationId;
					}
					finally
					{
						UACore.UnlockRead( m_SyncObject, "F10A04D4-AE7C-40E2-A734-DBCB4A829C25" );
					}
				}
				catch
				{
					return null;
				}
			}

			set
			{
				UACore.LockRead( m_SyncObject, "A49F5647-F819-46D5-8FE4-F3A08C40686E", "ZalriRex.SipServer.SipParty" );
				try
				{
					m_Refs[m_RefCount - 1].HeldByAssociationId = value;
				}
				finally
				{
					UACore.UnlockRead( m_SyncObject, "A49F5647-F819-46D5-8FE4-F3A08C40686E" );
				}
			}
		}

		public int SequenceNumber
		{
			get
			{
				return m_SequenceNumber;
			}
		}

		public int PublicSequenceNumber
		{
			get
			{
				return m_PublicSequenceNumber;
			}

			set
			{
				m_PublicSequenceNumber = value;
			}
		}

		public PartyRole Role
		{
			get
			{
				return m_Role;
			}

			set
			{
				m_Role = value;
			}
		}

		public string Address
		{
			get
			{
				return m_Address;
			}

			set
			{
				m_Address = value;
			}
		}

		/// <summary>
		/// Unlike DNIS and ID, this checks the count first and returns null when the party has no
		/// calls.
		/// </summary>
		public string MonitorId
		{
			get
			{
				UACore.LockRead( m_SyncObject, "A085298C-BB3B-4F7A-A338-65DBA2B127AF", "ZalriRex.SipServer.SipParty" );
				try
				{
					if ( m_RefCount > 0 )
						return m_Refs[m_RefCount - 1].MonitorId;
				}
				finally
				{
					UACore.UnlockRead( m_SyncObject, "A085298C-BB3B-4F7A-A338-65DBA2B127AF" );
				}
				return null;
			}
		}

		public ICtiConversation Conversation
		{
			get
			{
				// This method is called outside the conversation's lock.
				if ( m_RefCount > 0 )
					return m_Refs[m_RefCount - 1].Conversation;

				return null;
			}
		}

		/// <summary>
		/// True only when every referenced call is hidden. With zero references the loop does not
		/// run, so the result is true.
		/// </summary>
		public bool Hidden
		{
			get
			{
				UACore.LockRead( m_SyncObject, "E5C96BAF-72E4-4871-A0C9-30FB92FB0811", "ZalriRex.SipServer.SipParty" );
				try
				{
					for ( int iRef = 0; iRef < m_RefCount; iRef++ )
					{
						if ( !m_Refs[iRef].Hidden )
							return false;
					}

					return true;
				}
				finally
				{
					UACore.UnlockRead( m_SyncObject, "E5C96BAF-72E4-4871-A0C9-30FB92FB0811" );
				}
			}
		}

		/// <summary>
		/// PopupCapabilities.None is returned when there is no call to ask.
		/// </summary>
		public PopupCapabilities PopupCapabilities
		{
			get
			{
				UACore.LockRead( m_SyncObject, "E91E73BE-9513-4F64-91A2-15056C4AAF27", "ZalriRex.SipServer.SipParty" );
				try
				{
					if ( m_RefCount > 0 )
						return m_Refs[m_RefCount - 1].Device.PopupCapabilities;
				}
				finally
				{
					UACore.UnlockRead( m_SyncObject, "E91E73BE-9513-4F64-91A2-15056C4AAF27" );
				}
				return PopupCapabilities.None;
			}
		}

		#region Party Role Convienence Properties
		/// <summary>
		/// Each of these tests whether all bits of one flag are present in Role, so a party can
		/// report several roles at once.
		/// </summary>
		public bool IsRoleUnknown
		{
			get
			{
				return ( Role & PartyRole.Unknown ) == PartyRole.Unknown;
			}
		}

		public bool IsRoleAgent
		{
			get
			{
				return ( Role & PartyRole.Agent ) == PartyRole.Agent;
			}
		}

		public bool IsRoleConsultedAgent
		{
			get
			{
				return ( Role & PartyRole.ConsultedAgent ) == PartyRole.ConsultedAgent;
			}
		}

		public bool IsRoleCustomer
		{
			get
			{
				return ( Role & PartyRole.Customer ) == PartyRole.Customer;
			}
		}

		public bool IsRoleHoldServer
		{
			get
			{
				return ( Role & PartyRole.HoldServer ) == PartyRole.HoldServer;
			}
		}

		public bool IsRoleQueueServer
		{
			get
			{
				return ( Role & PartyRole.QueueServer ) == PartyRole.QueueServer;
			}
		}

		public bool IsRolePreprocessor
		{
			get
			{
				return ( Role & PartyRole.Preprocessor ) == PartyRole.Preprocessor;
			}
		}

		public bool IsRoleRinger
		{
			get
			{
				return ( Role & PartyRole.Ringer ) == PartyRole.Ringer;
			}
		}

		public bool IsRoleConferenceBridge
		{
			get
			{
				return ( Role & PartyRole.ConferenceBridge ) == PartyRole.ConferenceBridge;
			}
		}

		public bool IsRoleAmdServer
		{
			get
			{
				return ( Role & PartyRole.AmdServer ) == PartyRole.AmdServer;
			}
		}

		public bool IsRoleMonitoringServer
		{
			get
			{
				return ( Role & PartyRole.MonitoringServer ) == PartyRole.MonitoringServer;
			}
		}

		public bool IsRoleRecordingServer
		{
			get
			{
				return ( Role & PartyRole.RecordingServer ) == PartyRole.RecordingServer;
			}
		}

		public bool IsRoleAnnouncer
		{
			get
			{
				return ( Role & PartyRole.Announcer ) == PartyRole.Announcer;
			}
		}
		#endregion Party Role Convienence Properties

		/// <summary>
		/// Replaces only m_Device, which DeviceDescription and ResourceId read. Members such as
		/// Capabilities and DeviceId still read the calls' own Device.
		/// </summary>
		public void ChangeDevice( Device device )
		{
			m_Device = device;
		}

		/// <summary>
		/// Appends the call and raises the count under the write lock, so readers never see the
		/// list and count out of step. Returns the new count.
		/// </summary>
		public int AddRef( SipCall call )
		{
			UACore.LockWrite( m_SyncObject, "B7079372-F006-4290-964C-5D7C774DED8F", "ZalriRex.SipServer.SipParty" );
			try
			{
				m_Refs.Add( call );
				return Interlocked.Increment( ref m_RefCount );
			}
			finally
			{
				UACore.UnlockWrite( m_SyncObject, "B7079372-F006-4290-964C-5D7C774DED8F" );
			}
		}

		/// <summary>
		/// Removes the call and lowers the count under the write lock. Returns the remaining number
		/// of references.
		/// </summary>
		public int Release( SipCall call )
		{
			UACore.LockWrite( m_SyncObject, "12FD27E5-EC63-49EA-920C-1E490BE85048", "ZalriRex.SipServer.SipParty" );
			try
			{
				m_Refs.Remove( call );
				return Interlocked.Decrement( ref m_RefCount );
			}
			finally
			{
				UACore.UnlockWrite( m_SyncObject, "12FD27E5-EC63-49EA-920C-1E490BE85048" );
			}
		}

		/// <summary>
		/// Forwards received digits to the conversation of the call that received them, with this
		/// party as the source, while the write lock is held.
		/// </summary>
		public void ProcessDtmf( SipCall call, byte[] dtmf )
		{
			UACore.LockWrite( m_SyncObject, "059014AF-C984-4878-90D5-772BBED1AD04", "ZalriRex.SipServer.SipParty" );
			try
			{
				call.Conversation.EvtDtmfReceived( this, dtmf );
			}
			finally
			{
				UACore.UnlockWrite( m_SyncObject, "059014AF-C984-4878-90D5-772BBED1AD04" );
			}
		}

		/// <summary>
		/// Recomputes the logical state from all calls, records progress from the triggering call,
		/// then raises a change event outside the lock.
		/// </summary>
		public PartyState SipCallStateChanged( SipCall call )
		{
			SipConversation conversation;

			UACore.LockWrite( m_SyncObject, "4225BEE8-C255-4167-AA8E-DFEAE458BCD9", "ZalriRex.SipServer.SipParty" );
			try
			{
				conversation = call.Conversation;

				PartyState state = PartyState.Unknown;

				// Each call overwrites the result in list order, so the newest call normally
				// decides. A call held by a hold server is the exception: it only raises the
				// result to Queuing when the value so far is ordered below Queuing in PartyState,
				// and otherwise keeps it. A held call connected to an announcer forces Announcing.
				for ( int iCallIndex = 0; iCallIndex < m_RefCount; iCallIndex++ )
				{
					if ( m_Refs[iCallIndex].State == PartyState.Held && m_Refs[iCallIndex].HoldServer != null )
					{
						if ( state < PartyState.Queuing )
						{
							state = PartyState.Queuing;
						}
					}
					else if ( m_Refs[iCallIndex].State == PartyState.Held && m_Refs[iCallIndex].ConnectedTo != null && m_Refs[iCallIndex].ConnectedTo.IsRoleAnnouncer )
					{
						state = PartyState.Announcing;
					}
					else
					{
						state = m_Refs[iCallIndex].State;
					}
				}

				// Progress values come from the call that triggered the update, not from the
				// aggregate of all calls.
				m_ProgressState = call.SessionProgress;
				m_LastProgress = call.LastProgress;
				m_FirstProgress = call.FirstProgress;

				// The previous value is saved before overwriting so the event below can report the
				// transition.
				m_OldLogicalState = m_LogicalState;
				m_LogicalState = state;
			}
			finally
			{
				UACore.UnlockWrite( m_SyncObject, "4225BEE8-C255-4167-AA8E-DFEAE458BCD9" );
			}

			// The conversation is notified after the write lock is released. Exceptions from the
			// handler are swallowed so the computed state is still returned.
			try
			{
				// && binds tighter than ||, so the event fires on any logical change, or while the
				// party stays Ringing but the call's session progress moved, for example from
				// ringing to early media.
				if ( m_OldLogicalState != m_LogicalState || m_LogicalState == PartyState.Ringing && call.SessionProgress != call.OldSessionProgress )
					conversation.EvtPartyStateChanged( this, m_OldLogicalState, m_LogicalState, call.ClearInfo );
			}
			catch
			{
				// do nothing
			}

			return m_LogicalState;
		}

		/// <summary>
		/// Only the first invocation rings the newest call. The flag is set before the lock is
		/// taken and later calls return immediately.
		/// </summary>
		public void Ring()
		{
			if ( m_RingSent == true )
				return;
			m_RingSent = true;

			UACore.LockWrite( m_SyncObject, "11FC6AD3-95B2-4013-B146-6ED838976406", "ZalriRex.SipServer.SipParty" );
			try
			{
				m_Refs[m_RefCount - 1].Ring();
			}
			finally
			{
				UACore.UnlockWrite( m_SyncObject, "11FC6AD3-95B2-4013-B146-6ED838976406" );
			}
		}

		public void SendDtmf( string dtmf )
		{
			UACore.LockWrite( m_SyncObject, "1FB49A1F-F06A-4840-A063-9A9E2F9DBC70", "ZalriRex.SipServer.SipParty" );
			try
			{
				m_Refs[m_RefCount - 1].SendDtmf( dtmf );
			}
			finally
			{
				UACore.UnlockWrite( m_SyncObject, "1FB49A1F-F06A-4840-A063-9A9E2F9DBC70" );
			}
		}

		public void SendCustomInfo()
		{
			SendCustomInfo( null );
		}

		/// <summary>
		/// The current call is copied under the read lock and the INFO is sent after unlocking, so
		/// the lock is not held during the send. SendMessage follows the same pattern.
		/// </summary>
		public void SendCustomInfo( string data )
		{
			SipCall call = null;
			UACore.LockRead( m_SyncObject, "C889C74D-2F37-48A3-BB85-DC8E582DEF71", "ZalriRex.SipServer.SipParty" );
			try
			{
				call = m_Refs[m_RefCount - 1];
			}
			finally
			{
				UACore.UnlockRead( m_SyncObject, "C889C74D-2F37-48A3-BB85-DC8E582DEF71" );
			}
			if ( call != null )
				call.SendCustomInfo( data );
		}

		public void SendMessage( string data )
		{
			SipCall call = null;
			UACore.LockRead( m_SyncObject, "71E16DDF-2A7D-4816-B413-84CF9ADCC0C0", "ZalriRex.SipServer.SipParty" );
			try
			{
				call = m_Refs[m_RefCount - 1];
			}
			finally
			{
				UACore.UnlockRead( m_SyncObject, "71E16DDF-2A7D-4816-B413-84CF9ADCC0C0" );
			}
			if ( call != null )
				call.SendMessage( data );
		}

		/// <summary>
		/// Checks both the counter and the list size before indexing, and returns false when there
		/// is no call to act on.
		/// </summary>
		public bool BlackHole()
		{
			UACore.LockWrite( m_SyncObject, "B4FFFB88-24ED-49E5-80BE-F2B0E925E67D", "ZalriRex.SipServer.SipParty" );
			try
			{
				if ( m_RefCount > 0 && m_RefCount <= m_Refs.Count )
				{
					return m_Refs[m_RefCount - 1].BlackHole();
				}
				return false;
			}
			finally
			{
				UACore.UnlockWrite( m_SyncObject, "B4FFFB88-24ED-49E5-80BE-F2B0E925E67D" );
			}
		}

		/// <summary>
		/// Picks the newest call under the read lock and kills it after unlocking. It does nothing
		/// when no valid call exists, and the Clear overloads below work the same way.
		/// </summary>
		public void Kill()
		{
			SipCall call = null;
			UACore.LockRead( m_SyncObject, "6B618155-AC66-4F6C-A25B-CF8B49F79C7W", "ZalriRex.SipServer.SipParty" );
			try
			{
				if ( m_RefCount > 0 && m_RefCount <= m_Refs.Count )
				{
					call = m_Refs[m_RefCount - 1];
				}
			}
			finally
			{
				UACore.UnlockRead( m_SyncObject, "6B618155-AC66-4F6C-A25B-CF8B49F79C7W" );
			}
			if ( call != null )
				call.Kill();
		}

		public void Clear()
		{
			SipCall call = null;
			UACore.LockRead( m_SyncObject, "6B618155-AC66-4F6C-A25B-CF8B49F79C78", "ZalriRex.SipServer.SipParty" );
			try
			{
				if ( m_RefCount > 0 && m_RefCount <= m_Refs.Count )
				{
					call = m_Refs[m_RefCount - 1];
				}
			}
			finally
			{
				UACore.UnlockRead( m_SyncObject, "6B618155-AC66-4F6C-A25B-CF8B49F79C78" );
			}
			if ( call != null )
				call.Clear();
		}

		public void Clear( int reason )
		{
			SipCall call = null;
			UACore.LockRead( m_SyncObject, "5B608E27-F92D-4BEA-827A-BC586B961F2C", "ZalriRex.SipServer.SipParty" );
			try
			{
				if ( m_RefCount > 0 && m_RefCount <= m_Refs.Count )
				{
					call = m_Refs[m_RefCount - 1];
				}
			}
			finally
			{
				UACore.UnlockRead( m_SyncObject, "5B608E27-F92D-4BEA-827A-BC586B961F2C" );
			}
			if ( call != null )
				call.Clear( reason );
		}

		/// <summary>
		/// Case-insensitive substring test on the newest call's device Allow value. For example
		/// "INVITE, ACK, REFER" yields true, while an empty or null value yields false.
		/// </summary>
		public bool AllowsRefer
		{
			get
			{
				UACore.LockWrite( m_SyncObject, "6498AEBB-67CC-4509-A26C-94E9FFBAF509", "ZalriRex.SipServer.SipParty" );
				try
				{
					if ( m_RefCount > 0 )
					{
						SipCall call = m_Refs[m_RefCount - 1];
						if ( String.IsNullOrEmpty( call.Device.Allow ) )
							return false;
						return call.Device.Allow.ToLower().Contains( "refer" );
					}
				}
				finally
				{
					UACore.UnlockWrite( m_SyncObject, "6498AEBB-67CC-4509-A26C-94E9FFBAF509" );
				}
				return false;
			}
		}

		/// <summary>
		/// DeviceCapabilities.None is returned when there are no references.
		/// </summary>
		public DeviceCapabilities Capabilities
		{
			get
			{
				UACore.LockRead( m_SyncObject, "464F8711-FC7E-4D0A-AFB1-D39A549437ED", "ZalriRex.SipServer.SipParty" );
				try
				{
					if ( m_RefCount > 0 )
						return m_Refs[m_RefCount - 1].Device.Capabilities;
				}
				finally
				{
					UACore.UnlockRead( m_SyncObject, "464F8711-FC7E-4D0A-AFB1-D39A549437ED" );
				}
				return DeviceCapabilities.None;
			}
		}

		/// <summary>
		/// Rewrites the target before sending. The raw destination is parsed as an identity header
		/// and an x-cr-id URI header carrying the conversation id is added. The Destination is
		/// rebuilt with the same role and address, and its raw value is sent as a REFER on the
		/// newest call. Nothing is sent when there is no call.
		/// </summary>
		public void SendRefer( Destination destination )
		{
			UACore.LockWrite( m_SyncObject, "494607DA-810D-4C0F-80EC-6B36FF60C675", "ZalriRex.SipServer.SipParty" );
			try
			{
				if ( m_RefCount > 0 )
				{
					SipCall call = m_Refs[m_RefCount - 1];

					IdentityHeader primaryIdentity = new IdentityHeader( destination.RawValue );
					primaryIdentity.Uri.Headers.Add( "x-cr-id", Conversation.Id );

					destination = new Destination( primaryIdentity.ToString(), destination.Role, destination.Address );
					call.SendRefer( destination.RawValue );
				}
			}
			finally
			{
				UACore.UnlockWrite( m_SyncObject, "494607DA-810D-4C0F-80EC-6B36FF60C675" );
			}
		}

		/// <summary>
		/// Reuses the REFER path to push the given URL to the newest call's device.
		/// </summary>
		public void Popup( string url )
		{
			UACore.LockWrite( m_SyncObject, "06FAA30F-877D-4B31-83E1-42CC4EF91627", "ZalriRex.SipServer.SipParty" );
			try
			{
				if ( m_RefCount > 0 )
				{
					m_Refs[m_RefCount - 1].SendRefer( url );
				}
			}
			finally
			{
				UACore.UnlockWrite( m_SyncObject, "06FAA30F-877D-4B31-83E1-42CC4EF91627" );
			}
		}

		public ICtiParty ConnectTo( Destination destination, bool dropPrevious, bool hidden )
		{
			return ConnectTo( destination, dropPrevious, hidden, false );
		}

		/// <summary>
		/// With bSecure set, nothing is dialled and null is returned when the current call is
		/// already connected to a party in Secure state whose role is ordered below the requested
		/// one. Otherwise the new leg is created outside the lock, and the key returned by
		/// SipCall.ConnectTo looks up the resulting party in the conversation's SipParties.
		/// </summary>
		public ICtiParty ConnectTo( Destination destination, bool dropPrevious, bool hidden, bool bSecure )
		{
			SipCall call = null;
			UACore.LockWrite( m_SyncObject, "8D435F6A-0DD7-4738-BA94-58D0553ED9EE", "ZalriRex.SipServer.SipParty" );
			try
			{
				if ( m_RefCount > 0 )
				{
					call = m_Refs[m_RefCount - 1];
					if ( bSecure && call.ConnectedTo != null && call.ConnectedTo.State == PartyState.Secure && call.ConnectedTo.Role < destination.Role )
					{
						// There is already a secure connection present.
						return null;
					}
				}
			}
			finally
			{
				UACore.UnlockWrite( m_SyncObject, "8D435F6A-0DD7-4738-BA94-58D0553ED9EE" );
			}
			if ( call != null )
				return call.Conversation.SipParties[call.ConnectTo( new SipURI( destination.RawValue ), destination.Role, dropPrevious, hidden, destination.Address, destination.ExternalLine, destination.DialerRequest, destination.AutoAnswer )];

			return null;
		}

		public ICtiParty ConnectTo( Destination destination, bool dropPrevious )
		{
			return ConnectTo( destination, dropPrevious, false, false );
		}

		public ICtiParty SecureConnectTo( Destination destination, bool dropPrevious )
		{
			return ConnectTo( destination, dropPrevious, false, true );
		}

		/// <summary>
		/// Works only when the target is a SipParty with at least one reference: the newest calls
		/// of both parties are paired. It returns the target on success and null otherwise. The
		/// target's fields are read under this party's lock only. ConnectTo, DevConnectTo and
		/// Send183SDP below follow the same pattern.
		/// </summary>
		public ICtiParty ChangeDestination( ICtiParty destination )
		{
			UACore.LockWrite( m_SyncObject, "2C6E8FD9-B924-4E4E-8B57-47133F93669F", "ZalriRex.SipServer.SipParty" );
			try
			{
				if ( m_RefCount > 0 )
				{
					SipParty sipParty = destination as SipParty;
					if ( sipParty != null && sipParty.m_RefCount > 0 )
					{
						m_Refs[m_RefCount - 1].ChangeDestination( sipParty.m_Refs[sipParty.m_RefCount - 1] );
						return destination;
					}
				}
			}
			finally
			{
				UACore.UnlockWrite( m_SyncObject, "2C6E8FD9-B924-4E4E-8B57-47133F93669F" );
			}

			return null;
		}

		public ICtiParty ConnectTo( ICtiParty destination, bool dropPrevious )
		{
			UACore.LockWrite( m_SyncObject, "05C6C514-FB59-4889-96ED-BF893384FF8B", "ZalriRex.SipServer.SipParty" );
			try
			{
				if ( m_RefCount > 0 )
				{
					SipParty sipParty = destination as SipParty;
					if ( sipParty != null && sipParty.m_RefCount > 0 )
					{
						m_Refs[m_RefCount - 1].ConnectTo( sipParty.m_Refs[sipParty.m_RefCount - 1], dropPrevious );
						return destination;
					}
				}
			}
			finally
			{
				UACore.UnlockWrite( m_SyncObject, "05C6C514-FB59-4889-96ED-BF893384FF8B" );
			}
			return null;
		}

		public ICtiParty DevConnectTo( ICtiParty destination )
		{
			UACore.LockWrite( m_SyncObject, "612DB164-A51C-46A4-B75E-927698C2A238", "ZalriRex.SipServer.SipParty" );
			try
			{
				if ( m_RefCount > 0 )
				{
					SipParty sipParty = destination as SipParty;
					if ( sipParty != null && sipParty.m_RefCount > 0 )
					{
						m_Refs[m_RefCount - 1].DevConnectTo( sipParty.m_Refs[sipParty.m_RefCount - 1] );
						return destination;
					}
				}
			}
			finally
			{
				UACore.UnlockWrite( m_SyncObject, "612DB164-A51C-46A4-B75E-927698C2A238" );
			}
			return null;
		}

		/// <summary>
		/// Returns false when either side has no usable call; otherwise it returns the result
		/// reported by the call.
		/// </summary>
		public bool Send183SDP( ICtiParty destination )
		{
			UACore.LockWrite( m_SyncObject, "6093D8BA-9A33-4440-BFE4-78E9DFC011DB", "ZalriRex.SipServer.SipParty" );
			try
			{
				if ( m_RefCount > 0 )
				{
					SipParty sipParty = destination as SipParty;
					if ( sipParty != null && sipParty.m_RefCount > 0 )
					{
						return m_Refs[m_RefCount - 1].Send183SDP( sipParty.m_Refs[sipParty.m_RefCount - 1] );
					}
				}
			}
			finally
			{
				UACore.UnlockWrite( m_SyncObject, "6093D8BA-9A33-4440-BFE4-78E9DFC011DB" );
			}
			return false;
		}

		/// <summary>
		/// Moves the newest call into a new conversation and looks up the party created there by
		/// that call. The current and previous logical states are copied to it so the next
		/// SipCallStateChanged compares against the right values. ChangeConversation does the same
		/// for an existing conversation.
		/// </summary>
		public ICtiParty InitNewConversation( ICtiController controller )
		{
			UACore.LockWrite( m_SyncObject, "8D6238B6-E5FE-48E8-B0DF-F713CDFD5171", "ZalriRex.SipServer.SipParty" );
			try
			{
				if ( m_RefCount > 0 )
				{
					SipCall call = m_Refs[m_RefCount - 1];
					SipConversation conv = call.InitNewConversation( controller, true ) as SipConversation;
					SipParty sipParty = conv.SipParties[call];
					sipParty.m_LogicalState = m_LogicalState;
					sipParty.m_OldLogicalState = m_OldLogicalState;
					return sipParty;
				}
			}
			finally
			{
				UACore.UnlockWrite( m_SyncObject, "8D6238B6-E5FE-48E8-B0DF-F713CDFD5171" );
			}
			return null;
		}

		public ICtiParty ChangeConversation( SipConversation conversation, bool doNotCleanRelated )
		{
			UACore.LockWrite( m_SyncObject, "D95412F2-94AA-4069-B228-0C570941B133", "ZalriRex.SipServer.SipParty" );
			try
			{
				if ( m_RefCount > 0 )
				{
					SipCall call = m_Refs[m_RefCount - 1];
					SipConversation conv = call.ChangeConversation( conversation, doNotCleanRelated ) as SipConversation;
					SipParty sipParty = conv.SipParties[call];
					sipParty.m_LogicalState = m_LogicalState;
					sipParty.m_OldLogicalState = m_OldLogicalState;
					return sipParty;
				}
			}
			finally
			{
				UACore.UnlockWrite( m_SyncObject, "D95412F2-94AA-4069-B228-0C570941B133" );
			}
			return null;
		}


		public DateTime FirstProgress
		{
			get
			{
				return m_FirstProgress;
			}
		}

		public DateTime LastProgress
		{
			get
			{
				return m_LastProgress;
			}
		}

		/// <summary>
		/// Unlike most members, this reads the first, oldest call rather than the newest.
		/// </summary>
		public string DeviceId
		{
			get
			{
				UACore.LockRead( m_SyncObject, "5172y332-66D6-48EB-A7DC-8532DDB63E1Z", "ZalriRex.SipServer.SipParty" );
				try
				{
					if ( m_Refs.Count > 0 )
						return m_Refs[0].Device.ID;
				}
				finally
				{
					UACore.UnlockRead( m_SyncObject, "5172y332-66D6-48EB-A7DC-8532DDB63E1Z" );
				}
				return null;
			}
		}

		/// <summary>
		/// Acts only when Address differs from associationId. It then retags the party and its
		/// first call as Agent and builds "#" + monitoringUniqueId + device id, for example "M1"
		/// and "1001" give "#M11001". Null is returned when the address already matched, there is
		/// no call, or the device id already starts with "#".
		/// </summary>
		public string EnsureAgent( string associationId, string monitoringUniqueId )
		{
			string operationId = null;
			if ( Address == null || !Address.Equals( associationId ) )
			{
				Address = associationId;
				Role = PartyRole.Agent;
				UACore.LockRead( m_SyncObject, "5172C332-66D6-48EB-A7DC-8532DDB63E1Z", "ZalriRex.SipServer.SipParty" );
				try
				{
					if ( m_Refs.Count > 0 )
					{
						m_Refs[0].Type = PartyRole.Agent;
						if ( m_Refs[0].Device.ID.StartsWith( "#" ) == false )
						{
							operationId = ( "#" + monitoringUniqueId + m_Refs[0].Device.ID );
						}
					}
				}
				finally
				{
					UACore.UnlockRead( m_SyncObject, "5172C332-66D6-48EB-A7DC-8532DDB63E1Z" );
				}
			}
			return operationId;
		}
	}
}
