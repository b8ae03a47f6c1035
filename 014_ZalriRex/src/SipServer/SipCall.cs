/*
 * Models one SIP call leg, identified by its Call-ID, and ties it to a device, to the UACore
 * registry and to a SipConversation that holds the other legs of the same conversation. The
 * constructors take either a target URI, from which an outgoing INVITE is built, or an INVITE that
 * was received. They register the leg, pick or create its conversation, copy conversation
 * properties into the INVITE headers, and hand outbound INVITEs to the core. Dialog callbacks
 * (DialogCreated, DialogDestroyed) and the Evt methods update State and notify the conversation.
 * The action methods build the local SDP with CreateOrUpdateLocalSdp and then send a re-INVITE, a
 * 200 OK or an ACK, chosen by direction and by whether the dialog has a transaction in progress.
 * Clear picks BYE, a final response or CANCEL, and the potential-destination list holds pending
 * outgoing legs until one of them connects.
 */
using System;
using System.Collections.Generic;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using System.Threading;
using System.Collections;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Tools.Collections;
using System.Diagnostics;
using System.Collections.Specialized;

namespace ZalriRex.SipServer {
	/// <summary>
	/// One call leg; it links to other legs through m_ConnectedTo (media partner), m_HeldBy
	/// (holder), m_WaitingConnectTo and m_PotentialDestinations (legs offered as targets of a
	/// transfer or conference that has not completed yet).
	/// </summary>
	public class SipCall {
		/// <summary>
		/// Read once by the static constructor from the AppDomain data slot "Monitoring"; the "as"
		/// cast leaves it null when that slot is empty or holds another type.
		/// </summary>
		private static IMonitoring Monitoring;
		/// <summary>
		/// Set on the held leg by SendOnly and Hold to point at the leg that holds it; SendRcv and
		/// Retrieve set it back to null, and IsHeldBy compares against it.
		/// </summary>
		private SipCall m_HeldBy;
		/// <summary>
		/// Receives the holder's Address at the same moments m_HeldBy is set or cleared.
		/// </summary>
		private string m_HeldByAssociationId;
		/// <summary>
		/// Starts as the constructing INVITE; SubstituteRequests replaces it together with
		/// m_LastInvite.
		/// </summary>
		private SipRequest m_InitialRequest;
		/// <summary>
		/// The INVITE whose server or client transaction is answered or cancelled by Ring,
		/// Redirect, BlackHole, FinishConnectTo, Clear and SendCancel; SubstituteLastInvite
		/// replaces only this one.
		/// </summary>
		private SipRequest m_LastInvite;
		private PartyDirection m_Direction;
		/// <summary>
		/// The role passed in at construction; it can differ from Role, which is read from this
		/// leg's party in the conversation.
		/// </summary>
		private PartyRole m_Type;
		private SipConversation m_Conversation;
		private SipDialog m_Dialog;
		private string m_ID;
		private string m_MonitorId;
		private UACore m_Core;
		private SipURI m_DNIS;
		private SipURI m_ANI;
		/// <summary>
		/// Only changed through the State setter, which copies the previous value into m_OldState,
		/// except in the keep-connection branch of Clear, which assigns Held directly.
		/// </summary>
		private PartyState m_State;
		private PartyState m_OldState;
		private Device m_Device;
		private SessionDescription m_RemoteSdp;
		private SessionDescription m_LocalSdp;
		/// <summary>
		/// Chosen by ConnectTo or DevConnectTo; FinishConnectTo reads it to pick between
		/// re-inviting this leg and answering or acknowledging its pending INVITE.
		/// </summary>
		private bool m_NeedReinvite;
		private SipCall m_ConnectedTo;
		/// <summary>
		/// Set only after a CANCEL went out on an outbound leg that had received a response; a
		/// later Clear on the dying leg then sends one BYE or aborts the transaction, and resets
		/// the flag so this happens at most once.
		/// </summary>
		private bool m_AllowSendBye;
		/// <summary>
		/// Once true, Redirect refuses to act, the request substitutions are refused, and a
		/// non-forced Clear takes its short "last bye" path.
		/// </summary>
		private bool m_Dying;
		/// <summary>
		/// True while Clear runs; SubstituteRequests and SubstituteLastInvite read it under the
		/// same lock and refuse to swap requests while it is set.
		/// </summary>
		private bool m_Clearing;
		private bool m_Hidden;
		/// <summary>
		/// True after this leg itself offered sendonly media (SendOnly, or Hold without a pending
		/// transaction); EvtHeld is ignored while it is set, and SendRcv only restores media when
		/// it is set. Most other actions reset it.
		/// </summary>
		private bool m_SendOnlyUsed;
		private SipCall m_WaitingConnectTo;
		/// <summary>
		/// Reason code stored by Clear or by DialogDestroyed(dialog, reason).
		/// </summary>
		private int m_ClearInfo;
		private bool m_ForceSendRcv;
		private bool m_IsSessionProgress;
		private ProgressStep m_SessionProgress;
		private ProgressStep m_OldSessionProgress;

		/// <summary>
		/// Any exception while reading the AppDomain data is swallowed, leaving Monitoring null.
		/// </summary>
		static SipCall () {
			try {
				Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
			} catch {
			}
		}

		public SipCall (SipURI uri, PartyRole role, UACore core, string address)
			: this(uri, role, core, false, address) {
		}

		public SipCall (SipURI uri, PartyRole role, UACore core, bool hidden, string address)
			: this(uri, role, core, null, hidden, address) {
		}

		/// <summary>
		/// Builds an outgoing INVITE to uri. GetBestChannel gets true when the URI has no transport
		/// parameter or its transport is "udp" in any case, e.g. "sip:x@host" or ";transport=UDP"
		/// give true and ";transport=tcp" gives false. The other URI constructors repeat this
		/// expression and differ only in the extra arguments they pass to the main constructor.
		/// </summary>
		public SipCall (SipURI uri, PartyRole role, UACore core, ICtiController controller, bool hidden, string address)
			: this(SipRequest.FromUri(uri, core.Settings, core.GetBestChannel(uri, (uri.Parameters.Transport == null) || (uri.Parameters.Transport.Equals("udp", StringComparison.OrdinalIgnoreCase))), core.DefaultOriginator), core, null, role, controller, hidden, address, null, null, false, false, false, false) {
		}

		public SipCall (SipURI uri, PartyRole role, UACore core, ICtiController controller, string address)
			: this(SipRequest.FromUri(uri, core.Settings, core.GetBestChannel(uri, (uri.Parameters.Transport == null) || (uri.Parameters.Transport.Equals("udp", StringComparison.OrdinalIgnoreCase))), core.DefaultOriginator), core, null, role, controller, false, address, null, null, false, false, false, false) {
		}

		public SipCall (SipURI uri, PartyRole role, UACore core, ICtiController controller, string address, NameValueCollection properties)
			: this(SipRequest.FromUri(uri, core.Settings, core.GetBestChannel(uri, (uri.Parameters.Transport == null) || (uri.Parameters.Transport.Equals("udp", StringComparison.OrdinalIgnoreCase))), core.DefaultOriginator), core, null, role, controller, false, address, properties, null, false, false, false, false) {
		}

		public SipCall (SipURI uri, PartyRole role, UACore core, ICtiController controller, string address, NameValueCollection properties, SortedList<ConversationExtraData, object> userData, bool externalLine, bool dialerRequest, bool autoanswer, bool dialerRequestFlagged)
			: this(SipRequest.FromUri(uri, core.Settings, core.GetBestChannel(uri, (uri.Parameters.Transport == null) || (uri.Parameters.Transport.Equals("udp", StringComparison.OrdinalIgnoreCase))), core.DefaultOriginator), core, null, role, controller, false, address, properties, userData, externalLine, dialerRequest, autoanswer, dialerRequestFlagged) {
		}

		/// <summary>
		/// Takes an INVITE built elsewhere or received; with no conversation given, the main
		/// constructor finds or creates one, and the role defaults to Customer in the chained
		/// constructors.
		/// </summary>
		public SipCall (SipRequest InviteRequest, UACore core, string address)
			: this(InviteRequest, core, null, false, address) {
		}

		public SipCall (SipRequest InviteRequest, UACore core, bool hidden, string address)
			: this(InviteRequest, core, null, hidden, address) {
		}

		public SipCall (SipRequest InviteRequest, UACore core, SipConversation conversation, string address)
			: this(InviteRequest, core, conversation, PartyRole.Customer, false, address, false, false, false) {
		}

		public SipCall (SipRequest InviteRequest, UACore core, SipConversation conversation, bool hidden, string address)
			: this(InviteRequest, core, conversation, PartyRole.Customer, hidden, address, false, false, false) {
		}

		public SipCall (SipRequest InviteRequest, UACore core, SipConversation conversation, PartyRole role, bool hidden, string address, bool externalLine, bool dialerRequest, bool autoanswer)
			: this(InviteRequest, core, conversation, role, null, hidden, address, null, null, externalLine, dialerRequest, autoanswer, false) {
		}

		/// <summary>
		/// Stays MinValue until the first time State is set to Connected.
		/// </summary>
		private DateTime m_LastConnected = DateTime.MinValue;
		/// <summary>
		/// A value of -1 means no ACK is owed on this leg; FinishConnectTo, Send183SDP and Clear
		/// use it as the CSeq for SendAck and then set it back to -1.
		/// </summary>
		private int m_NeedCompletionSequence = -1;
		/// <summary>
		/// Key that the core maps to the outbound ACK through AddAckAssociation, set together with
		/// NeedCompletionSequence.
		/// </summary>
		private string m_NeedCompletionHash = string.Empty;
		private string m_Address = string.Empty;

		/// <summary>
		/// Order matters: the leg is registered in the core and on its device before a conversation
		/// exists, the conversation is notified before an outbound INVITE is sent, and the INVITE
		/// headers are filled from conversation properties only after those properties have been
		/// merged. The stopwatch records one elapsed time per phase, and the final log line prints
		/// them.
		/// </summary>
		public SipCall (SipRequest InviteRequest, UACore core, SipConversation conversation, PartyRole role, ICtiController controller, bool hidden, string address, NameValueCollection properties, SortedList<ConversationExtraData, object> userData, bool externalLine, bool dialerRequest, bool autoAnswer, bool dialerRequestFlagged) {
			Stopwatch sw = new Stopwatch();
			List<long> swTimes = new List<long>();
			sw.Start();

			// marking initial invite
			InviteRequest.IsInitial = true;
			// caching the endpoint object
			m_Address = address;
			// keeping track of hidden connections
			m_Hidden = hidden;
			// save the type of the call
			m_Type = role;
			// get the call id
			m_ID = InviteRequest.SipHeaders.CallID.Value;
			// A missing header or any exception while reading it leaves MonitorId null.
			try {
				var header = InviteRequest.SipHeaders.Others["x-cr-mon"];
				if (header != null) {
					m_MonitorId = header.Value;
				}
			} catch {
			}
			// save the core
			m_Core = core;
			// save the initial request
			m_InitialRequest = InviteRequest;
			// save the last invite
			m_LastInvite = m_InitialRequest;

			// handling direction
			if (InviteRequest.IsReceived) {
				// A received INVITE starts as Alerting, and its SDP, if any, becomes the remote
				// SDP; if parsing fails the exception is logged and RemoteSdp stays null.
				m_Direction = PartyDirection.Inbound;
				State = PartyState.Alerting;

				// parsing the SDP
				if ((InviteRequest.Body != null) && (InviteRequest.Body.Length > 0)) {
					try {
						m_RemoteSdp = new SessionDescription(InviteRequest.Body);
					} catch (Exception ex) {
						Monitoring.Log(ex, "SipCall");
					}
				}
			} else {
				// An outbound leg starts as Attempting; its INVITE is only handed to the core at
				// the end of this constructor.
				m_Direction = PartyDirection.Outbound;
				State = PartyState.Attempting;
			}

			// retreiving the dnis/ani
			m_DNIS = m_InitialRequest.SipHeaders.To.Uri;
			m_ANI = m_InitialRequest.SipHeaders.From.Uri;

			// dialog is empty for now
			m_Dialog = null;
			// The first timing sample covers the header parsing and state setup above.
			sw.Stop();
			swTimes.Add(sw.ElapsedMilliseconds);
			sw.Restart();

			// add the messages
			m_Core.AddSipCall(this);

			// add the call to associate the device
			m_Device = m_Core.Devices.GetOrCreate(InviteRequest);
			// Registration with the core has just happened; the device is then looked up or
			// created from the same INVITE.
			sw.Stop();
			swTimes.Add(sw.ElapsedMilliseconds);
			sw.Restart();

			// Altering the external line flag if necessary
			if (m_Device.AdminExternal) {
				// An administratively external device always counts as an external line, whatever
				// the caller passed.
				m_Device.ExternalLine = true;
			} else {
				m_Device.ExternalLine = externalLine;
			}

			m_Device.DialerRequest = dialerRequest;
			m_Device.DialerRequestFlagged = dialerRequestFlagged;

			Monitoring.Log(string.Format("Created {0} associated with {1} at {2}", m_ID, m_Device.ID, m_Device.Location), "SipCall");

			// Links the device to this Call-ID; EvtDisconnected later passes null for the same ID
			// to unlink it.
			m_Device.AddToCall(this, this.ID);
			sw.Stop();
			swTimes.Add(sw.ElapsedMilliseconds);

			// creating the conversation
			sw.Restart();
			// With no conversation given, an x-cr-id header naming a conversation known to the
			// core yields a new conversation that takes the given controller, or the parent's
			// controller if none was given, followed by a transferring event from the parent
			// conversation. An unknown ID is kept as the "Redirector" property. A missing or empty
			// header gives a plain new conversation. A given conversation is joined, and its
			// controller is replaced only when a controller is supplied.
			if (conversation == null) {
				// using the following header can be problematic, if the subscription environment is not shared.
				IHttpHeader conversationHeader = null;
				conversationHeader = InviteRequest.SipHeaders.Others["x-cr-id"];
				if (conversationHeader != null && !string.IsNullOrEmpty(conversationHeader.Value)) {
					SipConversation parentConversation = m_Core.GetConversation(conversationHeader.Value) as SipConversation;
					if (parentConversation != null) {
						if (controller != null) {
							m_Conversation = new SipConversation(this, controller);
						} else {
							m_Conversation = new SipConversation(this, parentConversation.Controller);
						}
						m_Conversation.AddCall(this);
						SipConversation.HandleEvtTransferring(parentConversation.Controller, parentConversation, new ICtiParty[] { }, m_Conversation, new ICtiParty[] { });
					} else {
						m_Conversation = new SipConversation(this, controller);
						m_Conversation.Properties.Add("Redirector", conversationHeader.Value);
					}
				}
				if (m_Conversation == null) {
					m_Conversation = new SipConversation(this, controller);
				}
			} else {
				m_Conversation = conversation;
				if (controller != null) {
					m_Conversation.Controller = controller;
				}
				m_Conversation.AddCall(this);
			}
			sw.Stop();
			swTimes.Add(sw.ElapsedMilliseconds);
			sw.Restart();
			// Properties are merged in this order: the INVITE's own, then the explicit collection,
			// then each user data entry.
			m_Conversation.MergeProperties(InviteRequest.Properties);
			if (properties != null) {
				m_Conversation.MergeProperties(properties);
			}
			if (userData != null) {
				foreach (var pair in userData) {
					m_Conversation.SetUserData(pair.Key, pair.Value);
				}
			}
			// setting the x-cr properties that can be transfered.
			if (m_Device != null) {
				// The capability flags choose the name list given to AddPropertiesHeader: the full
				// list for AllInformationSignaling, a shorter list for MinimalInformationSignaling
				// (which also adds x-cr-iex = "http" when it is missing), and otherwise only
				// x-cr-rec for agent roles or an empty list.
				if ((m_Device.Capabilities & DeviceCapabilities.AllInformationSignaling) != DeviceCapabilities.AllInformationSignaling) {
					if ((m_Device.Capabilities & DeviceCapabilities.MinimalInformationSignaling) != DeviceCapabilities.MinimalInformationSignaling) {
						if ((role & PartyRole.Agent) == PartyRole.Agent) {
							// since it's an agent connection, we need to keep the x-cr-rec headers
							m_InitialRequest.AddPropertiesHeader(m_Conversation.Properties, new string[] { "x-cr-rec" });
						} else {
							m_InitialRequest.AddPropertiesHeader(m_Conversation.Properties, new string[] { });
						}
					} else {
						if (m_Conversation.Properties.Contains("x-cr-iex") == false) {
							m_Conversation.Properties.Add("x-cr-iex", "http");
						}
						m_InitialRequest.AddPropertiesHeader(m_Conversation.Properties, new string[] {
							"x-cr-rec",
							"x-cr-prompt",
							"x-cr-ivrdir",
							"x-cr-ani",
							"x-cr-dnis",
							"x-cr-ivr",
							"x-cr-ivrcfg",
							"x-cr-uui",
							"x-cr-mongroup",
							"x-cr-mon",
							"x-cr-hmt",
							"x-cr-ewt",
							"x-cr-rew",
							"x-cr-pos",
							"x-cr-rpo",
							"x-cr-lqp",
							"x-cr-lqs",
							"x-cr-prov",
							"x-cr-id",
							"x-cr-var",
							"x-cr-acdagt",
							"x-cr-spyoptions",
							"x-cr-spyid"
						});

					}
				} else {
					m_InitialRequest.AddPropertiesHeader(m_Conversation.Properties, new string[] {
						"x-cr-lan",
						"x-cr-act",
						"x-cr-acc",
						"x-cr-rec",
						"x-cr-prompt",
						"x-cr-ivrdir",
						"x-cr-con",
						"x-cr-ani",
						"x-cr-dnis",
						"x-cr-hsr",
						"x-cr-ivr",
						"x-cr-ivrcfg",
						"x-cr-uui",
						"x-cr-mongroup",
						"x-cr-mon",
						"x-cr-hmt",
						"x-cr-ewt",
						"x-cr-rew",
						"x-cr-pos",
						"x-cr-rpo",
						"x-cr-lqp",
						"x-cr-lqs",
						"x-cr-prov",
						"x-cr-id",
						"x-cr-var",
						"x-cr-cid",
						"x-cr-acdagt",
						"x-cr-spyoptions",
						"x-cr-spyid"
					});

				}
			} else if ((role & PartyRole.Agent) == PartyRole.Agent) {
				// since it's an agent connection, we need to keep the x-cr-rec headers
				m_InitialRequest.AddPropertiesHeader(m_Conversation.Properties, new string[] { "x-cr-rec" });
			} else {
				m_InitialRequest.AddPropertiesHeader(m_Conversation.Properties, new string[] { });
			}

			sw.Stop();
			swTimes.Add(sw.ElapsedMilliseconds);
			sw.Restart();

			//Set the Auto Answer if it's specified in the Admin
			if (m_Device != null) {
				// The device setting has the form name=value and is split at the first "=" only,
				// so "Call-Info=answer-after=0" adds a header "Call-Info" with value
				// "answer-after=0"; a value with no "=" throws when split[1] is read, and the
				// catch leaves the header out.
				if (!string.IsNullOrEmpty(m_Device.AutoAnswer)) {
					try {
						string[] split = m_Device.AutoAnswer.Split(new string[] { "=" }, 2, StringSplitOptions.RemoveEmptyEntries);
						m_InitialRequest.AddHeader(split[0], split[1]);
					} catch { }
				} else if (autoAnswer && !string.IsNullOrEmpty(m_Device.RawAutoAnswer) && m_Device.AdminIntegratedSoftphone) {
					// The raw setting is used only when the device's own setting is empty, the
					// caller asked for auto answer, and the device is an integrated softphone.
					try {
						string[] split = m_Device.RawAutoAnswer.Split(new string[] { "=" }, 2, StringSplitOptions.RemoveEmptyEntries);
						m_InitialRequest.AddHeader(split[0], split[1]);
					} catch { }
				}
			}

			// letting all the world associate itself the call
			m_Conversation.EvtSipCallStateChanged(this);

			// sending to core
			if (m_Direction == PartyDirection.Outbound) {
				// Only outbound INVITEs go to the core here; a received INVITE is answered later
				// through Ring, FinishConnectTo, BlackHole, Redirect or Clear.
				m_Core.Process(InviteRequest);
			}
			sw.Stop();
			swTimes.Add(sw.ElapsedMilliseconds);
			// The timings are joined with commas, e.g. "2,0,1,3,0,4" for the six samples taken
			// above.
			Monitoring.Log(string.Format("SipCall construction {0} {1} {3}: {2}", m_ID, m_Device.ID, string.Join(",", swTimes), m_Direction), "SipCall");
		}

		public SipRequest InitialRequest {
			get { return m_InitialRequest; }
			set { m_InitialRequest = value; }
		}

		public SipRequest LastInvite {
			get { return m_LastInvite; }
			set { m_LastInvite = value; }
		}

		public SipDialog Dialog {
			get { return m_Dialog; }
		}

		public UACore Core {
			get { return m_Core; }
		}

		public PartyDirection Direction {
			get { return m_Direction; }
		}

		public SipConversation Conversation {
			get { return m_Conversation; }
		}

		public SipURI DNIS {
			get { return m_DNIS; }
		}

		public SipURI ANI {
			get { return m_ANI; }
		}

		public PartyState OldState {
			get { return m_OldState; }
		}

		/// <summary>
		/// Each assignment pushes the current value into OldState, so OldState reflects only the
		/// most recent change; every assignment of Connected refreshes LastConnected.
		/// </summary>
		public PartyState State {
			get { return m_State; }
			set {
				m_OldState = m_State;
				m_State = value;
				if (m_State == PartyState.Connected) {
					m_LastConnected = DateTime.Now;
				}
			}
		}

		public ProgressStep OldSessionProgress {
			get { return m_OldSessionProgress; }
		}

		public ProgressStep SessionProgress {
			get { return m_SessionProgress; }
			// Assigning copies the current flags into OldSessionProgress first.
			internal set {
				m_OldSessionProgress = m_SessionProgress;
				m_SessionProgress = value;
			}
		}

		private DateTime m_LastProgress = DateTime.MinValue;
		public DateTime LastProgress {
			get { return m_LastProgress; }
		}
		private DateTime m_FirstProgress = DateTime.MinValue;
		public DateTime FirstProgress {
			get { return m_FirstProgress; }
		}
		/// <summary>
		/// Each assignment stamps LastProgress. FirstProgress is stamped only while SessionProgress
		/// is still None. True ORs in SeenEarly and false ORs in SeenFinal; neither flag is cleared
		/// here, so after EvtRinging(true) and then EvtRinging(false) both flags are set.
		/// </summary>
		public bool IsSessionProgress {
			get { return m_IsSessionProgress; }
			set {
				// handling first/last progress flags
				m_LastProgress = DateTime.Now;
				if (m_SessionProgress == ProgressStep.None) {
					m_FirstProgress = DateTime.Now;
				}

				m_IsSessionProgress = value;
				if (value) {
					m_SessionProgress |= ProgressStep.SeenEarly;
				} else {
					m_SessionProgress |= ProgressStep.SeenFinal;
				}
			}
		}

		public string ID {
			get { return m_ID; }
			set { m_ID = value; }
		}

		public Device Device {
			get { return m_Device; }
		}

		/// <summary>
		/// Asks the conversation whether this leg is the one holding other legs.
		/// </summary>
		public bool IsHoldingCalls {
			get {
				return m_Conversation.IsCallHolder(this);
			}
		}

		public SessionDescription RemoteSdp {
			get { return m_RemoteSdp; }
			set { m_RemoteSdp = value; }
		}

		/// <summary>
		/// The first call copies the given SDP with ServerId as the origin name and the first
		/// channel's private address (IgnorePublic) or public address. Later calls update the same
		/// object in place and return it, so callers that change VoiceDirection or
		/// ConnectionAddress afterwards are changing the stored m_LocalSdp.
		/// </summary>
		public SessionDescription CreateOrUpdateLocalSdp (SessionDescription sdp) {
			if (m_LocalSdp == null) {
				string localName = m_Core.Settings.ServerId;
				System.Net.IPAddress publicAddress;
				if (m_Core.Settings.IgnorePublic) {
					publicAddress = m_Core.Settings.Channels[0].PrivateAddress;
				} else {
					publicAddress = m_Core.Settings.Channels[0].PublicAddress;
				}
				m_LocalSdp = new SessionDescription(sdp, localName, publicAddress);
			} else {
				m_LocalSdp.Update(sdp);
			}
			return m_LocalSdp;
		}

		public DateTime LastConnected {
			get { return m_LastConnected; }
		}

		/// <summary>
		/// Setting a sequence also clears the re-INVITE flag, so FinishConnectTo then takes its ACK
		/// branch unless the value is negative.
		/// </summary>
		public int NeedCompletionSequence {
			get { return m_NeedCompletionSequence; }
			set {
				m_NeedReinvite = false;
				m_NeedCompletionSequence = value;
			}
		}
		public string NeedCompletionHash {
			get { return m_NeedCompletionHash; }
			set {
				m_NeedCompletionHash = value;
			}
		}

		public PartyRole Type {
			get { return m_Type; }
			internal set { m_Type = value; }
		}

		/// <summary>
		/// Read from this leg's party in the conversation each time; it returns Unknown when the
		/// conversation has no party for this leg.
		/// </summary>
		public PartyRole Role {
			get {
				SipParty party = Conversation.SipParties[this];
				if (party != null) {
					return party.Role;
				}
				return PartyRole.Unknown;
			}
		}

		/// <summary>
		/// Any exception while looking up the party is logged and reported as Unknown.
		/// </summary>
		public PartyState PartyState {
			get {
				try {
					return Conversation.SipParties[this].State;
				} catch (Exception ex) {
					Monitoring.Log(ex);
				}
				return PartyState.Unknown;
			}
		}

		public SipCall ConnectedTo {
			get { return m_ConnectedTo; }
			set { m_ConnectedTo = value; }
		}

		/// <summary>
		/// Returns the connected leg only when that leg's conversation role has the HoldServer
		/// flag.
		/// </summary>
		public SipCall HoldServer {
			get {
				if ((m_ConnectedTo != null) && (m_ConnectedTo.IsRoleHoldServer)) {
					return m_ConnectedTo;
				}
				return null;
			}
		}

		public bool Hidden {
			get { return m_Hidden; }
			set {
				m_Hidden = value;
			}
		}

		public bool Dying {
			get { return m_Dying; }
			set {
				m_Dying = value;
			}
		}

		public string Address {
			get { return m_Address; }
			set { m_Address = value; }
		}

		public SipCall WaitingConnectTo {
			get { return m_WaitingConnectTo; }
			set { m_WaitingConnectTo = value; }
		}

		public int ClearInfo {
			get { return m_ClearInfo; }
			set { m_ClearInfo = value; }
		}

		public string Location {
			get {
				if (m_Device != null) {
					return m_Device.Location;
				}
				return null;
			}
		}

		public bool ForceSendRcv {
			get { return m_ForceSendRcv; }
			set { m_ForceSendRcv = value; }
		}

		public string HeldByAssociationId {
			get { return m_HeldByAssociationId; }
			set { m_HeldByAssociationId = value; }
		}

		public string MonitorId {
			get { return m_MonitorId; }
			set { m_MonitorId = value; }
		}

		public bool IsRoleUnknown {
			// An exact comparison, unlike the checks below, which test single flags, so a combined
			// role such as Agent|ConsultedAgent answers true to both of those checks.
			get { return Role == PartyRole.Unknown; }
		}

		public bool IsRoleAgent {
			get { return (Role & PartyRole.Agent) == PartyRole.Agent; }
		}

		public bool IsRoleConsultedAgent {
			get { return (Role & PartyRole.ConsultedAgent) == PartyRole.ConsultedAgent; }
		}

		public bool IsRoleCustomer {
			get { return (Role & PartyRole.Customer) == PartyRole.Customer; }
		}

		public bool IsRoleHoldServer {
			get { return (Role & PartyRole.HoldServer) == PartyRole.HoldServer; }
		}

		public bool IsRoleQueueServer {
			get { return (Role & PartyRole.QueueServer) == PartyRole.QueueServer; }
		}

		public bool IsRolePreprocessor {
			get { return (Role & PartyRole.Preprocessor) == PartyRole.Preprocessor; }
		}

		public bool IsRoleRinger {
			get { return (Role & PartyRole.Ringer) == PartyRole.Ringer; }
		}

		public bool IsRoleConferenceBridge {
			get { return (Role & PartyRole.ConferenceBridge) == PartyRole.ConferenceBridge; }
		}

		public bool IsRoleAmdServer {
			get { return (Role & PartyRole.AmdServer) == PartyRole.AmdServer; }
		}

		public bool IsRoleMonitoringServer {
			get { return (Role & PartyRole.MonitoringServer) == PartyRole.MonitoringServer; }
		}

		public bool IsRoleRecordingServer {
			get { return (Role & PartyRole.RecordingServer) == PartyRole.RecordingServer; }
		}
		public bool IsRoleAnnouncer {
			get { return (Role & PartyRole.Announcer) == PartyRole.Announcer; }
		}


		/// <summary>
		/// Moves this leg into a new conversation that uses the given controller, or the current
		/// one when null. The leg leaves the old conversation first. The new conversation gets the
		/// old properties merged in, shares the same user data object, and records the old
		/// conversation as its parent. Recording properties are copied on request, and finally a
		/// hold server or bridge connected to this leg is cleared.
		/// </summary>
		public ICtiConversation InitNewConversation (ICtiController controller, bool transferRecordingProperties) {
			ICtiController ctiController = m_Conversation.Controller;
			if (controller != null) {
				ctiController = controller;
			}
			SipConversation previousConversation = m_Conversation;
			m_Conversation.RemoveCall(this);
			m_Conversation = new SipConversation(this, ctiController);
			m_Conversation.MergeProperties(previousConversation.Properties as ConversationProperties);
			m_Conversation.m_UserData = previousConversation.m_UserData;
			m_Conversation.ParentConversation = previousConversation;
			if (transferRecordingProperties) {
				previousConversation.TransferRecordingProperties(m_Conversation);
			}
			EvtLeavingConversation();
			return m_Conversation;
		}

		/// <summary>
		/// Moves this leg to destination. With includeHoldResource, a live hold server connected to
		/// this leg follows it (the recursive call passes false); without it, the
		/// leaving-conversation cleanup runs instead.
		/// </summary>
		public ICtiConversation ChangeConversation (SipConversation destination, bool includeHoldResource) {

			m_Conversation.RemoveCall(this);
			m_Conversation = destination;
			m_Conversation.AddCall(this);

			if (includeHoldResource) {
				if ((m_ConnectedTo != null)
				&& (m_ConnectedTo.State != PartyState.Unknown)
				&& (!IsRoleHoldServer)
				&& (m_ConnectedTo.IsRoleHoldServer)) {
					m_ConnectedTo.ChangeConversation(destination, false);
				}
			} else {
				EvtLeavingConversation();
			}
			return m_Conversation;
		}

		#region Event interface
		/// <summary>
		/// Each Evt method changes State before notifying the conversation, so handlers can compare
		/// State with OldState.
		/// </summary>
		public void EvtConnected () {
			State = PartyState.Connected; ;
			// system event
			m_Conversation.EvtSipCallStateChanged(this);
		}

		/// <summary>
		/// The flag decides whether SeenEarly or SeenFinal is recorded in SessionProgress.
		/// </summary>
		public void EvtRinging (bool isSessionProgress) {
			State = PartyState.Ringing;
			IsSessionProgress = isSessionProgress;
			// system event
			m_Conversation.EvtSipCallStateChanged(this);
		}

		public void EvtHeld () {
			// Ignored while this leg itself offered sendonly media, so that offer does not mark
			// this leg as Held.
			if ((!m_SendOnlyUsed)) {
				State = PartyState.Held;
				// system event
				m_Conversation.EvtSipCallStateChanged(this);
			}
		}

		/// <summary>
		/// Logical disconnection keeps the SIP leg and its core and device registrations;
		/// EvtDisconnected below also removes those.
		/// </summary>
		public void EvtLogicalDisconnected () {
			State = PartyState.Unknown;
			// cti event
			EvtLeavingConversation();
			// system event
			m_Conversation.EvtSipCallStateChanged(this);
		}

		public void EvtDisconnected () {
			// Marking the leg as dying first makes any Clear reached from the handlers take the
			// short path instead of starting a second teardown.
			m_Dying = true;
			State = PartyState.Unknown;
			// cti event
			EvtLeavingConversation();
			// system event
			m_Conversation.EvtSipCallStateChanged(this);
			// we are not anymore associate to this device
			m_Core.RemoveSipCall(this);
			if (m_Device != null) {
				m_Device.AddToCall(null, ID);
			}
		}

		/// <summary>
		/// Clears the partner only when it is still live, this leg is neither a hold server nor a
		/// conference bridge, and the partner is one of those two; the partner link is then
		/// dropped.
		/// </summary>
		public void EvtLeavingConversation () {
			// cleaning up connected party, if not needed
			if ((m_ConnectedTo != null)
			&& (m_ConnectedTo.State != PartyState.Unknown)
			&& (!IsRoleHoldServer)
			&& (!IsRoleConferenceBridge)) {
				if ((m_ConnectedTo.IsRoleHoldServer)
				|| (m_ConnectedTo.IsRoleConferenceBridge)) {
					// forcing hold server/conference bridge party to clear if we are leaving this party
					m_ConnectedTo.Clear();
					m_ConnectedTo = null;
				}
			}
		}

		/// <summary>
		/// Answers the transaction in progress with 488, adding Allow-Events when supported
		/// packages are configured; it needs Dialog and its current transaction to be non-null.
		/// </summary>
		public void EvtReinvited () {
			Monitoring.Log("Reinvite processing: danger...cancelling it...", MonitoringLevel.Warnings);
			// on reinvite detection, we just reject the call
			SipResponse response = new SipResponse(Dialog.CurrentTransaction.InitialRequest, new SipResponse.ResponseStatus(488, "Not Acceptable Here"));
			if (!string.IsNullOrEmpty(UACore.SupportedEventPackages)) {
				response.SipHeaders.AllowEvents.Value = UACore.SupportedEventPackages;
			}
			Dialog.CurrentTransaction.Process(response);
		}
		#endregion

		#region Dialog management

		/// <summary>
		/// The first dialog is kept; any later dialog for this leg is ended with BYE at once.
		/// </summary>
		public void DialogCreated (SipDialog dialog) {
			// handle end of me
			if (m_Dialog == null) {
				m_Dialog = dialog;
			} else {
				Monitoring.Log("Received multiple dialogs for one call, dropping extra ones!");
				dialog.SendBye();
			}
		}

		public void DialogDestroyed (SipDialog dialog) {
			// Only the first destruction triggers EvtDisconnected; a second one only logs a
			// warning, because m_Dialog is already null.
			if (m_Dialog != null) {
				m_Dialog = null;
				EvtDisconnected();
			} else {
				Monitoring.Log("Received dialog destruction without active dialog!", MonitoringLevel.Warnings);
			}
		}

		public void DialogDestroyed (SipDialog dialog, int reason) {
			if (m_Dialog != null) {
				m_Dialog = null;
				// The reason is stored before EvtDisconnected so the disconnect handlers can read
				// it through ClearInfo.
				m_ClearInfo = reason;
				EvtDisconnected();
			} else {
				Monitoring.Log("Received dialog destruction without active dialog!", MonitoringLevel.Warnings);
			}
		}

		#endregion

		#region Actions

		public void ProcessDtmf (byte[] dtmfs) {
			m_Conversation.ProcessDtmf(this, dtmfs);
		}

		public void SendDtmf (string dtmf) {
			// send a temp dtmf to the process
			if (m_Dialog != null) {
				// Without a dialog, this and the two send methods below do nothing.
				m_Dialog.SendDtmf(dtmf);
			}
		}
		public void SendCustomInfo (string data) {
			if (m_Dialog != null) {
				m_Dialog.SendCustomInfo(data, m_Conversation.Properties);
			}
		}

		public void SendMessage (string data) {
			if (m_Dialog != null) {
				m_Dialog.SendMessage(data);
			}
		}

		/// <summary>
		/// This method sends a ringing response to the inbound call
		/// </summary>
		public void Ring () {
			// Sends 180 on the last INVITE's server transaction; an outbound leg only logs a
			// warning.
			m_SendOnlyUsed = false;
			if (m_Direction == PartyDirection.Inbound) {
				SipTransaction transaction = m_LastInvite.Transaction as SipTransaction;
				SipResponse response = new SipResponse(m_LastInvite, new SipResponse.ResponseStatus(180, "Ringing"));
				transaction.Process(response);
			} else {
				Monitoring.Log("Trying to ring an outbound call !", MonitoringLevel.Warnings);
			}
		}

		/// <summary>
		/// Sends a change sdp
		/// </summary>
		/// <param name="sdp"></param>
		public void Change (SessionDescription sdp) {
			// Sends a re-INVITE with the given SDP and the conversation properties; without a
			// dialog nothing is sent.
			m_SendOnlyUsed = false;
			if (m_Dialog != null) {
				m_Dialog.SendInvite(sdp, m_Conversation.Properties);
			}
		}

		/// <summary>
		/// Causes media reflection, usefull for MP pearl
		/// </summary>
		/// <returns></returns>
		public bool BlackHole () {
			// A connected leg with a dialog and a partner is re-invited with the partner's remote
			// SDP in black-hole mode; without a partner it returns false. Any other leg answers
			// its pending INVITE with 200 OK, a black-holed copy of its own remote SDP, and a
			// Contact on the channel the INVITE arrived on. Any exception makes it return false.
			m_SendOnlyUsed = false;
			try {
				if ((State == PartyState.Connected) && (Dialog != null)) {
					if (ConnectedTo != null) {
						// putting in send/receive media
						CreateOrUpdateLocalSdp(ConnectedTo.m_RemoteSdp);

						// setting black hole mode
						m_LocalSdp.SetBlackHole();
						Dialog.SendInvite(m_LocalSdp, m_Conversation.Properties);
						return true;
					}
				} else {
					// retreiving chanel information
					ChannelSettings channelSettings = m_Core.Settings.GetChannel(LastInvite.ClientChannel.ChannelSettingsKey);
					if (channelSettings == null) {
						// failed to retreive channel settings or url settings
						Monitoring.Log("Could not retrieve channel settings and url settings while making black hole", MonitoringLevel.Warnings);
						return false;
					}

					// putting call to send/receive media
					CreateOrUpdateLocalSdp(m_RemoteSdp);

					// setting black hole mode
					m_LocalSdp.SetBlackHole();

					// constructing 200 OK
					SipTransaction transaction = m_LastInvite.Transaction as SipTransaction;
					SipResponse response = new SipResponse(m_LastInvite, new SipResponse.ResponseStatus(200, "OK"));
					if (!string.IsNullOrEmpty(UACore.SupportedEventPackages)) {
						response.SipHeaders.AllowEvents.Value = UACore.SupportedEventPackages;
					}
					// The Contact uses the channel's private port when IgnorePublic is set and its
					// public port otherwise, matching the address choice in
					// CreateOrUpdateLocalSdp.
					if (m_Core.Settings.IgnorePublic) {
						response.SipHeaders.Contact.Add(new ContactHeader(new SipURI(false, channelSettings.Key, null, m_Core.Settings.FredOutgoingHostName, channelSettings.PrivatePort)));
					} else {
						response.SipHeaders.Contact.Add(new ContactHeader(new SipURI(false, channelSettings.Key, null, m_Core.Settings.FredOutgoingHostName, channelSettings.PublicPort)));
					}
					response.Body = m_LocalSdp.ToBytes();
					transaction.Process(response);
					// sending response (ok)
					return true;
				}
			} catch {
			}
			return false;
		}

		/// <summary>
		/// Allows for device substitution
		/// </summary>
		/// <param name="device"></param>
		public void ChangeDevice (Device device) {
			// Only the reference is replaced; the old device keeps its AddToCall link to this ID.
			m_Device = device;
		}

		/// <summary>
		/// Send an invite with a call on hold, the other call remains in media lock.
		/// </summary>
		/// <param name="otherCall"></param>
		public void SendOnly (SipCall otherCall) {
			// With no transaction in progress, a sendonly offer is sent only when the device's
			// capabilities lack the CpSendOnly flag. With a transaction in progress, it is
			// answered with 200 OK and recvonly media built from the other leg's SDP. Every path
			// marks otherCall as held by this leg, including the path that sends nothing.
			if (Dialog.CurrentTransaction == null) {
				// check that hold media is allowed
				if ((this.Device.Capabilities & DeviceCapabilities.CpSendOnly) != DeviceCapabilities.CpSendOnly) {
					m_SendOnlyUsed = true;
					CreateOrUpdateLocalSdp(otherCall.m_RemoteSdp);
					// A device-specific address replaces the connection address instead of
					// changing the media direction.
					string sendOnlyAddress = this.Device.SendonlyAddress;
					if (string.IsNullOrEmpty(sendOnlyAddress)) {
						m_LocalSdp.VoiceDirection = SessionDescription.SessionDirection.sendonly;
					} else {
						m_LocalSdp.ConnectionAddress = sendOnlyAddress;
					}
					Dialog.SendInvite(m_LocalSdp, m_Conversation.Properties);
				}
			} else {
				CreateOrUpdateLocalSdp(otherCall.m_RemoteSdp);
				m_LocalSdp.VoiceDirection = SessionDescription.SessionDirection.recvonly;
				SipResponse response = new SipResponse(Dialog.CurrentTransaction.InitialRequest, new SipResponse.ResponseStatus(200, "OK"));
				if (!string.IsNullOrEmpty(UACore.SupportedEventPackages)) {
					response.SipHeaders.AllowEvents.Value = UACore.SupportedEventPackages;
				}
				response.Body = m_LocalSdp.ToBytes();
				Dialog.CurrentTransaction.Process(response);
			}
			otherCall.m_HeldBy = this;
			otherCall.m_HeldByAssociationId = Address;
		}

		/// <summary>
		/// Resets the media to send and receive and is triggered by a call associated to 'this'.
		/// </summary>
		/// <param name="otherCall"></param>
		public bool SendRcv (SipCall otherCall) {
			// Returns true only when an offer or answer was sent. With no transaction, it sends a
			// sendrecv re-INVITE only if this leg had offered sendonly and the device has all
			// CpAll flags. A pending transaction is always answered with sendrecv. The held-by
			// link on otherCall is cleared only on the paths that return false.
			if (Dialog.CurrentTransaction == null) {
				if (m_SendOnlyUsed) {
					// check that hold media is allowed
					if ((this.Device.Capabilities & DeviceCapabilities.CpAll) == DeviceCapabilities.CpAll) {
						m_SendOnlyUsed = false;
						CreateOrUpdateLocalSdp(otherCall.m_RemoteSdp);
						m_LocalSdp.VoiceDirection = SessionDescription.SessionDirection.sendrecv;
						Dialog.SendInvite(m_LocalSdp, m_Conversation.Properties);
						return true;
					}
				}
			} else {
				CreateOrUpdateLocalSdp(otherCall.m_RemoteSdp);
				m_LocalSdp.VoiceDirection = SessionDescription.SessionDirection.sendrecv;
				SipResponse response = new SipResponse(Dialog.CurrentTransaction.InitialRequest, new SipResponse.ResponseStatus(200, "OK"));
				if (!string.IsNullOrEmpty(UACore.SupportedEventPackages)) {
					response.SipHeaders.AllowEvents.Value = UACore.SupportedEventPackages;
				}
				response.Body = m_LocalSdp.ToBytes();
				Dialog.CurrentTransaction.Process(response);
				return true;
			}
			otherCall.m_HeldBy = null;
			otherCall.m_HeldByAssociationId = null;
			return false;
		}

		/// <summary>
		/// Sends an invite to form a new association, maybe dropping the previous (same configuration as topbx)
		/// </summary>
		/// <param name="destination"></param>
		/// <returns></returns>
		public SipCall ConnectTo (SipURI destination, PartyRole role, bool dropPrevious, bool hidden, string address, bool externalLine, bool dialerRequest, bool autoanswer) {
			// Returns null for an invalid URI. A Connected or Held leg with no ACK owed (sequence
			// -1) must be re-invited later, and dropPrevious clears its live partner. Otherwise,
			// if the leg has remote SDP, the new INVITE offers a copy of it. Example: an alerting
			// inbound leg with SDP offers it right away, and FinishConnectTo answers the leg
			// later; a connected leg sends an INVITE without SDP, and FinishConnectTo re-invites
			// this leg with the answer.
			if (!destination.IsValid) {
				return null;
			}

			// we are not anymore in hold if we are going to connect to another party
			m_SendOnlyUsed = false;

			// initialize sending of a new INVITE
			m_NeedReinvite = false;

			// check if it's a new transfer or a conference
			if ((State == PartyState.Connected) || (State == PartyState.Held)) {
				if (m_NeedCompletionSequence < 0) {
					m_NeedReinvite = true;
					if ((dropPrevious) && (m_ConnectedTo != null) && (m_ConnectedTo.State != PartyState.Unknown)) {
						// we put the previous connected bond in attempt state (drop)
						m_ConnectedTo.Clear();
						m_ConnectedTo = null;
					}
				}
			}

			// smuggling channel to get the default interface on a multihomed system
			SipRequest request = SipRequest.FromUri(destination, m_Core.Settings, m_Core.GetBestChannel(destination, (destination.Parameters.Transport == null) || (destination.Parameters.Transport.Equals("udp", StringComparison.OrdinalIgnoreCase))), Core.DefaultOriginator);
			SipCall connectedCall = null;

			// associating up and down party
			if (m_NeedReinvite == false) {
				if (m_RemoteSdp != null) {
					SessionDescription localSdp;
					if (m_Core.Settings.IgnorePublic) {
						localSdp = new SessionDescription(m_RemoteSdp, m_Core.Settings.ServerId, m_Core.Settings.Channels[0].PrivateAddress);
					} else {
						localSdp = new SessionDescription(m_RemoteSdp, m_Core.Settings.ServerId, m_Core.Settings.Channels[0].PublicAddress);
					}
					// ringer send only
					if (address == "ringing" && !string.IsNullOrEmpty(m_Core.Settings.RingerSendOnlyAddress)) {
						localSdp.ConnectionAddress = m_Core.Settings.RingerSendOnlyAddress;
					}
					request.Body = localSdp.ToBytes();
					connectedCall = new SipCall(request, m_Core, m_Conversation, role, hidden, address, externalLine, dialerRequest, autoanswer);
					// The offered SDP becomes the new leg's local SDP, so a later
					// CreateOrUpdateLocalSdp on that leg updates this object.
					connectedCall.m_LocalSdp = localSdp;
				} else {
					connectedCall = new SipCall(request, m_Core, m_Conversation, role, hidden, address, externalLine, dialerRequest, autoanswer);
				}
			} else {
				connectedCall = new SipCall(request, m_Core, m_Conversation, role, hidden, address, externalLine, dialerRequest, autoanswer);
			}

			// dialog will be completed later
			AddPotentialDestination(connectedCall);

			// we cannot hold anymore from the client that preceded this event
			if ((PartyState == PartyState.Held) && (m_ConnectedTo != null) && (m_ConnectedTo.IsRoleHoldServer)) {
				// The new leg is now a potential destination; a held leg connected to a hold
				// server releases that hold server here.
				m_ConnectedTo.Clear();
				m_ConnectedTo = null;
			}

			return connectedCall;
		}

		public SipCall ChangeDestination (SipCall connectedCall) {
			// Registers this leg as a potential destination of connectedCall and returns
			// connectedCall unchanged.
			connectedCall.AddPotentialDestination(this);
			return connectedCall;
		}

		/// <summary>
		/// Always takes the re-INVITE path: connectedCall is re-invited without SDP to get a fresh
		/// offer, any failure in sending is swallowed, and the answer is applied later by
		/// FinishConnectTo.
		/// </summary>
		public SipCall ConnectTo (SipCall connectedCall, bool dropPrevious) {
			m_SendOnlyUsed = false;
			m_NeedReinvite = true;
			if ((dropPrevious) && (m_ConnectedTo != null) && (m_ConnectedTo.State != PartyState.Unknown)) {
				// we put the previous connected bond in attempt state (drop)
				m_ConnectedTo.Clear();
				m_ConnectedTo = null;
			}
			// the command can register the dialog...
			try {
				connectedCall.Dialog.SendInvite(null, m_Conversation.Properties);
			} catch { }
			AddPotentialDestination(connectedCall);

			// we cannot hold anymore from the client that preceded this event
			if ((PartyState == PartyState.Held) && (m_ConnectedTo != null) && (m_ConnectedTo.IsRoleHoldServer)) {
				m_ConnectedTo.Clear();
				m_ConnectedTo = null;
			}
			return connectedCall;
		}

		/// <summary>
		/// If this leg already has local SDP, connectedCall is re-invited without SDP and forced to
		/// send-recv, and this leg will be re-invited in turn. Otherwise connectedCall receives
		/// this leg's remote SDP directly, and no re-INVITE of this leg is needed.
		/// </summary>
		public SipCall DevConnectTo (SipCall connectedCall) {
			m_SendOnlyUsed = false;
			if (m_LocalSdp != null) {
				try {
					m_NeedReinvite = true;
					connectedCall.m_ForceSendRcv = true;
					connectedCall.Dialog.SendInvite(null, m_Conversation.Properties);
				} catch { }
			} else {
				try {
					m_NeedReinvite = false;
					connectedCall.Dialog.SendInvite(m_RemoteSdp, m_Conversation.Properties);
				} catch { }
			}
			AddPotentialDestination(connectedCall);

			// we cannot hold anymore from the client that preceded this event
			if ((PartyState == PartyState.Held) && (m_ConnectedTo != null) && (m_ConnectedTo.IsRoleHoldServer)) {
				m_ConnectedTo.Clear();
				m_ConnectedTo = null;
			}
			return connectedCall;
		}

		/// <summary>
		/// Needs a dialog; the REFER goes out on it with the destination string as given.
		/// </summary>
		public void SendRefer (string destination) {
			Dialog.SendRefer(destination);
		}

		/// <summary>
		/// Sends an invite to the other call, which has just failed, in order to complete the connection.
		/// This method should be called on the previously connected sip call
		/// </summary>
		/// <param name="connectedCall"></param>
		public void FinishConnectTo (SipCall connectedCall) {
			// Does nothing but log when connectedCall has no remote SDP; otherwise the branches
			// follow ConnectTo's decision.
			m_SendOnlyUsed = false;
			if (connectedCall.m_RemoteSdp != null) {
				// Re-invite branch: this leg gets an offer built from the other leg's SDP, and
				// this leg is registered as a potential destination of the other leg.
				if (m_NeedReinvite) {
					CreateOrUpdateLocalSdp(connectedCall.m_RemoteSdp);
					Dialog.SendInvite(m_LocalSdp, m_Conversation.Properties);

					// invite non associated, needing to reduce (called from ConnectTo method normally, we need to ensure)
					connectedCall.AddPotentialDestination(this);
				} else if (m_NeedCompletionSequence < 0) {
					// just answering the call, already connected
					if ((m_ConnectedTo != null) && (m_ConnectedTo.State == PartyState.Connected)) {
						// No ACK owed and the partner already connected: re-invite this leg with
						// the new media.
						CreateOrUpdateLocalSdp(connectedCall.m_RemoteSdp);
						Dialog.SendInvite(m_LocalSdp, m_Conversation.Properties);
					} else {
						// retreiving chanel information
						ChannelSettings channelSettings = m_Core.Settings.GetChannel(m_LastInvite.ClientChannel.ChannelSettingsKey);
						// If the channel the INVITE arrived on is not found, no 200 OK is sent,
						// but the legs are still linked below.
						if (channelSettings != null) {
							SipTransaction transaction = m_LastInvite.Transaction as SipTransaction;
							SipResponse response = new SipResponse(m_LastInvite, new SipResponse.ResponseStatus(200, "OK"));
							if (!string.IsNullOrEmpty(UACore.SupportedEventPackages)) {
								response.SipHeaders.AllowEvents.Value = UACore.SupportedEventPackages;
							}
							if (m_Core.Settings.IgnorePublic) {
								response.SipHeaders.Contact.Add(new ContactHeader(new SipURI(false, channelSettings.Key, null, m_Core.Settings.FredOutgoingHostName, channelSettings.PrivatePort)));
							} else {
								response.SipHeaders.Contact.Add(new ContactHeader(new SipURI(false, channelSettings.Key, null, m_Core.Settings.FredOutgoingHostName, channelSettings.PublicPort)));
							}
							CreateOrUpdateLocalSdp(connectedCall.m_RemoteSdp);
							response.Body = m_LocalSdp.ToBytes();
							transaction.Process(response);
						}
					}
				} else {
					// reply to the early call with a 200 OK response with the sdp
					CreateOrUpdateLocalSdp(connectedCall.m_RemoteSdp);
					// An ACK is owed: it is sent with the stored sequence and carries the new SDP
					// as the answer; the core maps the completion hash to this ACK, and the
					// sequence returns to -1.
					SipRequest outboundAck = Dialog.SendAck(m_NeedCompletionSequence, m_LocalSdp);
					// adding ack association to core, to redirect ack request to the right transaction
					m_Core.AddAckAssociation(m_NeedCompletionHash, outboundAck);
					m_NeedCompletionSequence = -1;
					// marking that no invite is needed
					m_NeedReinvite = true;
				}
				// The link is set in both directions, and then every other pending destination
				// with an equal or higher role value is cleared.
				m_ConnectedTo = connectedCall;
				m_ConnectedTo.ConnectedTo = this;

				// transfer or conference has been established, can reduce dialog from connectedCall
				RemovePotentialDestinationAndCheckRoles(connectedCall);
			} else {
				Monitoring.Log("Connected party without remote sdp detected!", MonitoringLevel.Warnings);
			}
		}

		/// <summary>
		/// Sends back an 200 OK with the SDP from the 183, there can only be one early or one ringing call
		/// </summary>
		/// <param name="connectedCall"></param>
		/// <returns></returns>
		public bool Send183SDP (SipCall connectedCall) {
			// Uses the last message received on connectedCall's dialog; only a 183 with a body is
			// used. Its SDP is sent in the ACK owed on this leg. Otherwise it returns false and
			// nothing changes.
			SipMessage progress183 = connectedCall.Dialog.LastReceived;
			if ((progress183 != null) && (progress183.StatusCode == 183) && (progress183.Body != null)) {
				SessionDescription sdp = new SessionDescription(progress183.Body);
				// NOTE: do not use the SendResponse mechanism but the SendAck mechanism as it
				// ensures the need for a received ack to confirm the call
				SipRequest outboundAck = Dialog.SendAck(m_NeedCompletionSequence, sdp);
				// adding ack association to core, to redirect ack request to the right transaction
				m_Core.AddAckAssociation(m_NeedCompletionHash, outboundAck);
				m_NeedCompletionSequence = -1;
				// marking that no invite is needed
				m_NeedReinvite = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true for null when this leg is not held, because m_HeldBy is then null.
		/// </summary>
		public bool IsHeldBy (SipCall call) {
			return call == m_HeldBy;
		}

		/// <summary>
		/// Does nothing unless toBeHeld is Connected. toBeHeld is always re-invited with sendonly
		/// media built from this leg's SDP and marked as held by this leg.
		/// </summary>
		public void Hold (SipCall toBeHeld) {
			m_SendOnlyUsed = false;
			if ((toBeHeld == null) || (toBeHeld.State != PartyState.Connected)) {
				return;
			}
			// A transaction in progress on this leg is answered with 200 OK and recvonly media;
			// otherwise this leg sends its own sendonly re-INVITE and sets m_SendOnlyUsed, so its
			// own EvtHeld is ignored.
			if (Dialog.CurrentTransaction != null) {
				toBeHeld.CreateOrUpdateLocalSdp(m_RemoteSdp);
				toBeHeld.m_LocalSdp.VoiceDirection = SessionDescription.SessionDirection.sendonly;
				toBeHeld.Dialog.SendInvite(toBeHeld.m_LocalSdp, m_Conversation.Properties);
				toBeHeld.m_HeldBy = this;
				toBeHeld.m_HeldByAssociationId = Address;

				CreateOrUpdateLocalSdp(toBeHeld.m_RemoteSdp);
				m_LocalSdp.VoiceDirection = SessionDescription.SessionDirection.recvonly;
				SipResponse response = new SipResponse(Dialog.CurrentTransaction.InitialRequest, new SipResponse.ResponseStatus(200, "OK"));
				if (!string.IsNullOrEmpty(UACore.SupportedEventPackages)) {
					response.SipHeaders.AllowEvents.Value = UACore.SupportedEventPackages;
				}
				response.Body = m_LocalSdp.ToBytes();
				Dialog.CurrentTransaction.Process(response);
			} else {
				toBeHeld.CreateOrUpdateLocalSdp(m_RemoteSdp);
				toBeHeld.m_LocalSdp.VoiceDirection = SessionDescription.SessionDirection.sendonly;
				toBeHeld.Dialog.SendInvite(toBeHeld.m_LocalSdp, m_Conversation.Properties);
				toBeHeld.m_HeldBy = this;
				toBeHeld.m_HeldByAssociationId = Address;

				m_SendOnlyUsed = true;
				CreateOrUpdateLocalSdp(toBeHeld.m_RemoteSdp);
				m_LocalSdp.VoiceDirection = SessionDescription.SessionDirection.sendonly;
				Dialog.SendInvite(m_LocalSdp, m_Conversation.Properties);
			}
		}

		/// <summary>
		/// The mirror of Hold for a Held leg: both legs return to sendrecv, and the held-by link is
		/// cleared; this leg answers a pending transaction or else sends a re-INVITE.
		/// </summary>
		public void Retrieve (SipCall toBeRetrieved) {
			m_SendOnlyUsed = false;
			if ((toBeRetrieved == null) || (toBeRetrieved.State != PartyState.Held)) {
				return;
			}
			if (Dialog.CurrentTransaction != null) {
				toBeRetrieved.CreateOrUpdateLocalSdp(m_RemoteSdp);
				toBeRetrieved.m_LocalSdp.VoiceDirection = SessionDescription.SessionDirection.sendrecv;
				toBeRetrieved.Dialog.SendInvite(toBeRetrieved.m_LocalSdp, m_Conversation.Properties);
				toBeRetrieved.m_HeldBy = null;
				toBeRetrieved.m_HeldByAssociationId = null;

				CreateOrUpdateLocalSdp(toBeRetrieved.m_RemoteSdp);
				m_LocalSdp.VoiceDirection = SessionDescription.SessionDirection.sendrecv;
				SipResponse response = new SipResponse(Dialog.CurrentTransaction.InitialRequest, new SipResponse.ResponseStatus(200, "OK"));
				if (!string.IsNullOrEmpty(UACore.SupportedEventPackages)) {
					response.SipHeaders.AllowEvents.Value = UACore.SupportedEventPackages;
				}
				response.Body = m_LocalSdp.ToBytes();
				Dialog.CurrentTransaction.Process(response);
			} else {
				toBeRetrieved.CreateOrUpdateLocalSdp(m_RemoteSdp);
				toBeRetrieved.m_LocalSdp.VoiceDirection = SessionDescription.SessionDirection.sendrecv;
				toBeRetrieved.Dialog.SendInvite(toBeRetrieved.m_LocalSdp, m_Conversation.Properties);
				toBeRetrieved.m_HeldBy = null;
				toBeRetrieved.m_HeldByAssociationId = null;

				CreateOrUpdateLocalSdp(toBeRetrieved.m_RemoteSdp);
				m_LocalSdp.VoiceDirection = SessionDescription.SessionDirection.sendrecv;
				Dialog.SendInvite(m_LocalSdp, m_Conversation.Properties);
			}
		}

		/// <summary>
		/// Helper method that forces closure of the call, no matter if the call is virtual connected or not
		/// </summary>
		public void Kill () {
			// force skips both the already-dying shortcut and the keep-connection path, so a dying
			// leg or a keep-open device still goes through full teardown with 499.
			Clear(499, true, false);
		}

		/// <summary>
		/// Sends a normal Clear with 409 reason
		/// </summary>
		public void Clear () {
			// Uses 409 without force, so a keep-connection device only disconnects logically.
			Clear(409);
		}

		/// <summary>
		/// Redirects the call, only useful when the call is in early state
		/// </summary>
		/// <param name="destination"></param>
		/// <param name="validity"></param>
		/// <returns></returns>
		public bool Redirect (SipURI destination, int validity) {
			// Works only for an inbound leg with no dialog or an early dialog whose INVITE
			// transaction is not completed; it marks the leg as dying, so a second call returns
			// false.
			m_SendOnlyUsed = false;
			if (m_Dying) {
				// if I'm clearing, I cannot redirect again
				return false;
			}

			if ((m_Dialog == null) || (m_Dialog.IsEarly)) {
				if (m_Direction == PartyDirection.Inbound) {
					SipTransaction transaction = m_LastInvite.Transaction as SipTransaction;
					if (!transaction.IsCompleted) {
						m_Dying = true;
						SipResponse response = null;
						// A positive validity sends 302 with an Expires parameter on the Contact,
						// e.g. 60 gives "60"; zero or negative sends 301 without one.
						if (validity > 0) {
							response = new SipResponse(m_LastInvite, new SipResponse.ResponseStatus(302, "Moved Temporarily"));
							response.SipHeaders.Contact = new ContactHeaderCollection();
							response.SipHeaders.Contact.Add(new ContactHeader(destination));
							response.SipHeaders.Contact[0].Parameters.Expires = validity.ToString();
						} else {
							response = new SipResponse(m_LastInvite, new SipResponse.ResponseStatus(301, "Moved Permanently"));
							response.SipHeaders.Contact = new ContactHeaderCollection();
							response.SipHeaders.Contact.Add(new ContactHeader(destination));
						}
						transaction.Process(response);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Non-forced, with no abort allowed; see the private overload.
		/// </summary>
		public void Clear (int reason) {
			Clear(reason, false, false);
		}

		#endregion

		#region Cleaning up calls

		/// <summary>
		/// Three paths. A dying leg without force may only send its one pending BYE or abort. A
		/// keep-connection device without force disconnects logically and mutes the media but keeps
		/// the dialog. Anything else tears the leg down with BYE, a final response or CANCEL,
		/// depending on direction and dialog state. Each path resets m_Clearing before it returns.
		/// </summary>
		private void Clear (int reason, bool force, bool allowabort) {
			// rearranged to avoid "infinite" loop detected by a few customers using 'barge-in'
			// in the case of disconnect notification from barging cti client, at least
			// for outbound calls...
			UACore.Lock(this, "097E75EB-FD65-4852-82F1-DBC73448D71A", "ZalriRex.SipServer.SipCall");
			// m_Clearing is set under the same lock that SubstituteRequests and
			// SubstituteLastInvite take.
			try {
				m_Clearing = true;
			} finally {
				UACore.Unlock(this, "097E75EB-FD65-4852-82F1-DBC73448D71A");
			}

			m_SendOnlyUsed = false;
			if (m_Dying && !force) {
				// triggering last bye
				if (m_AllowSendBye) {
					// The flag is reset before sending, so repeated calls send at most one BYE or
					// abort.
					m_AllowSendBye = false;
					if (m_Dialog != null) {
						m_Dialog.SendBye();
					} else if (m_Direction == PartyDirection.Outbound && allowabort) {
						SipClientInviteTransaction transaction = m_LastInvite.Transaction as SipClientInviteTransaction;
						if (transaction != null && transaction.LastReceived != null) {
							Monitoring.Log(String.Format("Aborting transaction {0} on call {1}", transaction.m_Id, m_ID), "SipCall", MonitoringLevel.Information);
							transaction.Abort();
						}
					}
				}
				// mark that the call is not anymore clearing (mess)
				m_Clearing = false;
				return;
			} else {
				// The leg leaves the conversation logically, but the dialog stays up and is
				// hidden.
				if (this.Device.KeepConnectionOpened && !force) {
					m_Dying = true;
					EvtLogicalDisconnected();
					if (m_Dialog != null) {
						if (!m_Dialog.IsEarly) {
							m_Hidden = true;
							string sendOnlyAddress = this.Device.SendonlyAddress;
							CreateOrUpdateLocalSdp(m_RemoteSdp);
							if (string.IsNullOrEmpty(sendOnlyAddress)) {
								m_LocalSdp.VoiceDirection = SessionDescription.SessionDirection.inactive;
							} else {
								m_LocalSdp.ConnectionAddress = sendOnlyAddress;
							}
							// If the ACK is already sent, the muted media goes in a re-INVITE;
							// otherwise it goes in the ACK that is still owed, and State is set to
							// Held directly, so OldState and LastConnected are left unchanged.
							if (m_Dialog.AckSent) {
								m_Dialog.SendInvite(m_LocalSdp, null);
							} else {
								// ack the call empty and send reinvite
								SipRequest outboundAck = m_Dialog.SendAck(m_NeedCompletionSequence, m_LocalSdp);
								// adding ack association to core, to redirect ack request to the right transaction
								m_Core.AddAckAssociation(m_NeedCompletionHash, outboundAck);
								m_NeedCompletionSequence = -1;
								m_NeedReinvite = true;
								// After the dialog work, the leg is moved into a fresh
								// conversation that keeps the same controller.
								m_State = PartyState.Held;
							}
						} else {
							m_Hidden = true;
							m_Dialog.SendBye();
						}
					}
					m_Clearing = false;
					InitNewConversation(this.Conversation.Controller, false);
					return;
				} else {
					m_ClearInfo = reason;
					// Full teardown stores the reason first; an inbound leg with a confirmed
					// dialog sends BYE, and an early or missing dialog gets a final response with
					// the reason code, unless its transaction is already completed.
					if (m_Direction == PartyDirection.Inbound) {
						if (m_Dialog != null) {
							if (!m_Dialog.IsEarly) {
								m_Dying = true;
								m_Dialog.SendBye();
							} else {
								SipTransaction transaction = m_LastInvite.Transaction as SipTransaction;
								if (!transaction.IsCompleted) {
									m_Dying = true;
									SipResponse response = new SipResponse(m_LastInvite, new SipResponse.ResponseStatus(reason));
									transaction.Process(response);
								}
							}
						} else {
							SipTransaction transaction = m_LastInvite.Transaction as SipTransaction;
							if (!transaction.IsCompleted) {
								m_Dying = true;
								SipResponse response = new SipResponse(m_LastInvite, new SipResponse.ResponseStatus(reason));
								transaction.Process(response);
							}
						}
					} else if (m_Direction == PartyDirection.Outbound) {
						// An outbound leg with a confirmed dialog sends BYE; otherwise the INVITE
						// is cancelled.
						if ((m_Dialog != null) && (!m_Dialog.IsEarly)) {
							m_Dying = true;
							m_Dialog.SendBye();
						} else {
							m_Dying = true;
							SipClientInviteTransaction transaction = m_LastInvite.Transaction as SipClientInviteTransaction;
							if (transaction != null) {
								// A response was already received: after CANCEL, a later BYE is
								// allowed, and VerifyCancel is scheduled with a delay of 200 and
								// the reason as its state.
								if (transaction.LastReceived != null) {
									SendCancel();
									m_AllowSendBye = true;
									AsyncExecutionTimer.Global.Add(null, reason, 200, new AsyncExecutionTimeoutDelegate(VerifyCancel));
								} else {
									// Nothing received yet: the CANCEL goes out, and the
									// transaction is aborted through the timer with a delay of 0.
									SendCancel();
									try {
										AsyncExecutionTimer.Global.Add(null, transaction, 0, new AsyncExecutionTimeoutDelegate(Abort));
									} catch (Exception ex) {
										Monitoring.Log(ex.ToString(), "SipCall", MonitoringLevel.Errors);
									}
								}
							} else {
								// With no client INVITE transaction there is nothing to cancel, so
								// the leg is disconnected at once.
								EvtDisconnected();
							}
						}
					}
				}
			}
			m_Clearing = false;
		}

		/// <summary>
		/// Runs on the timer with the transaction as state; any exception from Abort is swallowed.
		/// </summary>
		private void Abort (object transaction) {
			try {
				((SipClientInviteTransaction)transaction).Abort();
			} catch {
			}
		}

		/// <summary>
		/// The state is the boxed reason code. If the leg is still not Unknown, Clear runs again
		/// with abort allowed; since the leg is dying, this sends BYE if a dialog now exists, or
		/// aborts the INVITE transaction.
		/// </summary>
		private void VerifyCancel (object call) {
			try {
				if (State != PartyState.Unknown) {
					Monitoring.Log(String.Format("Force clearing call {0} due to no effect cancel", m_ID), "SipCall", MonitoringLevel.Information);
					Clear((int)call, false, true);
				}
			} catch (Exception ex) {
				Monitoring.Log(ex, "SipCall", MonitoringLevel.Information);
			}
		}

		/// <summary>
		/// Replaces both stored INVITEs and returns true, unless the leg is clearing or dying.
		/// </summary>
		public bool SubstituteRequests (SipRequest request) {
			UACore.Lock(this, "1D845225-2773-4EE1-896E-0600A5BE7E75", "ZalriRex.SipServer.SipCall");
			try {
				if (!m_Clearing && !m_Dying) {
					m_LastInvite = request;
					m_InitialRequest = request;
					return true;
				}
			} finally {
				UACore.Unlock(this, "1D845225-2773-4EE1-896E-0600A5BE7E75");
			}
			return false;
		}

		/// <summary>
		/// Replaces only the INVITE used for responses and CANCEL, with the same refusal rule as
		/// SubstituteRequests.
		/// </summary>
		public bool SubstituteLastInvite (SipRequest request) {
			UACore.Lock(this, "43CFF72A-0DB3-4734-8A55-CBBC372621F6", "ZalriRex.SipServer.SipCall");
			try {
				if (!m_Clearing && !m_Dying) {
					m_LastInvite = request;
					return true;
				}
			} finally {
				UACore.Unlock(this, "43CFF72A-0DB3-4734-8A55-CBBC372621F6");
			}
			return false;
		}

		/// <summary>
		/// The CANCEL copies the Request-URI, Call-ID, To, From, top Via, CSeq number and send
		/// parameters of the last INVITE, with CANCEL as the CSeq method, so it matches that
		/// INVITE's client transaction.
		/// </summary>
		private void SendCancel () {
			SipRequest cancel = new SipRequest(m_LastInvite);
			cancel.RequestLine = new SipRequest.RequestLineInfo(SipRequest.Method.CANCEL, m_LastInvite.RequestLine.URI);
			cancel.SipHeaders.CallID = m_LastInvite.SipHeaders.CallID;
			cancel.SipHeaders.To = m_LastInvite.SipHeaders.To;
			cancel.SipHeaders.From = m_LastInvite.SipHeaders.From;
			cancel.SipHeaders.CSeq = new CSeqHeader(m_LastInvite.SipHeaders.CSeq.Sequence, SipRequest.Method.CANCEL);
			cancel.SipHeaders.Via.Add(m_LastInvite.SipHeaders.Via[0]);
			cancel.SendParams = m_LastInvite.SendParams;
			m_Core.Process(cancel);
		}
		#endregion

		#region Potential Destinations
		/// <summary>
		/// These methods removes the host party from all the dialogs in potential destinations links
		/// </summary>
		private List<SipCall> m_PotentialDestinations = new List<SipCall>();
		/// <summary>
		/// Runs under its own lock on the list; duplicates are not checked, so the same leg can be
		/// listed twice.
		/// </summary>
		private void AddPotentialDestination (SipCall call) {
			UACore.Lock(m_PotentialDestinations, "DE21317D-A460-4346-87F9-75C55CBDD0DD", "ZalriRex.SipServer.SipCall.m_PotentialDestinations");
			try {
				m_PotentialDestinations.Add(call);
			} finally {
				UACore.Unlock(m_PotentialDestinations, "DE21317D-A460-4346-87F9-75C55CBDD0DD");
			}
		}

		/// <summary>
		/// Removes only the first occurrence of the leg.
		/// </summary>
		public void RemovePotentialDestination (SipCall call) {
			UACore.Lock(m_PotentialDestinations, "1F82CAC6-BB26-41D7-9401-ACA2F3AA2ABD", "ZalriRex.SipServer.SipCall.m_PotentialDestinations");
			try {
				if (m_PotentialDestinations.Contains(call)) {
					m_PotentialDestinations.Remove(call);
				}
			} finally {
				UACore.Unlock(m_PotentialDestinations, "1F82CAC6-BB26-41D7-9401-ACA2F3AA2ABD");
			}
		}

		/// <summary>
		/// True when the leg is listed at least once.
		/// </summary>
		public bool IsMatchingPotentialDestination (SipCall call) {
			UACore.Lock(m_PotentialDestinations, "87CE9291-219A-48D7-B72C-A1F82F9E4A74", "ZalriRex.SipServer.SipCall.m_PotentialDestinations");
			try {
				if (m_PotentialDestinations.Contains(call)) {
					return true;
				}
				return false;
			} finally {
				UACore.Unlock(m_PotentialDestinations, "87CE9291-219A-48D7-B72C-A1F82F9E4A74");
			}
		}

		/// <summary>
		/// Removes the leg that connected, then clears with 845 and removes every other listed leg
		/// whose role value, compared as an integer, is equal or higher. For example, with the
		/// connected role valued 4, pending legs valued 4 or 8 are cleared, and one valued 2 stays.
		/// Any exception, including one from reading Role, is swallowed.
		/// </summary>
		private void RemovePotentialDestinationAndCheckRoles (SipCall connected) {
			int connectedRole = (int)connected.Role;
			try {
				UACore.Lock(m_PotentialDestinations, "3C4B01E9-DDD7-4764-AE6F-0ECE0D0C1869", "ZalriRex.SipServer.SipCall.m_PotentialDestinations");
				try {
					if (m_PotentialDestinations.Contains(connected)) {
						m_PotentialDestinations.Remove(connected);
					}
					for (int i = 0; i < m_PotentialDestinations.Count; i++) {
						// After RemoveAt, i is stepped back so that the element that moved into
						// slot i is still checked.
						if (((int)m_PotentialDestinations[i].Role) >= connectedRole) {
							m_PotentialDestinations[i].Clear(845);
							m_PotentialDestinations.RemoveAt(i);
							i--;
						}
					}
				} finally {
					UACore.Unlock(m_PotentialDestinations, "3C4B01E9-DDD7-4764-AE6F-0ECE0D0C1869");
				}
			} catch {
			}
		}

		/// <summary>
		/// Builds a list of the listed IDs that starts with a separator, e.g. IDs "a" and "b" give
		/// ", a, b"; an empty list gives an empty string.
		/// </summary>
		private string PotentialDestinationDescription {
			get {
				string information = string.Empty;
				UACore.Lock(m_PotentialDestinations, "082E743B-D28C-463E-9553-6B0FC4F87F1B", "ZalriRex.SipServer.SipCall.m_PotentialDestinations");
				try {
					for (int i = 0; i < m_PotentialDestinations.Count; i++) {
						information = string.Format("{0}, {1}", information, m_PotentialDestinations[i].ID);
					}
				} finally {
					UACore.Unlock(m_PotentialDestinations, "082E743B-D28C-463E-9553-6B0FC4F87F1B");
				}
				return information;
			}
		}

		#endregion
	}
}
