/*
 * Tracks one SIP dialog set up by INVITE. It builds the dialog identifier from the Call-ID and
 * both tags, leaves the early state on a 2xx, and keeps the dialog alive by sending in-dialog INFO
 * requests. Update is driven by INVITE responses: a received 2xx copies the remote target, remote
 * tag and reversed Record-Route list into the state that CheckStillAlive later uses to address its
 * requests. A failure response while early ends the dialog through the core with a reason code,
 * which a configurable header can extend. Inactivity beyond a configured number of minutes makes
 * CheckStillAlive send BYE instead.
 */
using System;

using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;

namespace ZalriRex.SipServer
{
	public class SipDialog : SipBaseDialog
	{
		/// <summary>
		/// Shared logger for the dialog classes, read from the AppDomain slot named Monitoring; it
		/// stays null if that slot holds no IMonitoring, because the as cast and the empty catch
		/// absorb failures.
		/// </summary>
		public static IMonitoring Monitoring;

		/// <summary>
		/// Defaults to construction time and is only touched through the LastActivity property; the
		/// inactivity check in CheckStillAlive reads LastRealActivity instead.
		/// </summary>
		private DateTime m_LastActivity = DateTime.Now;
		private SipTransaction m_CurrentTransaction = null;
		private SipResponse m_LastReceived   = null;

		/// <summary>
		/// Set once a liveness check gets past the channel lookup; while true, CheckStillAlive
		/// returns at once without sending anything.
		/// </summary>
		public  bool       m_CheckingStillAlive = false;
		public  int        m_PendingRetries = 0;

		static SipDialog()
		{
			try
			{
				Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
			}
			catch{}
		}

		public SipDialog(UACore core, SipRequest InviteRequest, SipResponse InviteResponse)
			: base(core, InviteRequest, InviteResponse)
		{
		}

		/// <summary>
		/// Concatenates Call-ID, local tag and remote tag with no separator; which message supplies
		/// each tag depends on whether the INVITE was received. Any exception, such as a missing
		/// header, yields null rather than an id.
		/// </summary>
		public static string GetDialogId(SipRequest InviteRequest, SipResponse InviteResponse)
		{
			try
			{
				string callId; 
				string localTag; 
				string remoteTag;

				if (InviteRequest.IsReceived)
				{
					callId = InviteRequest.SipHeaders.CallID.ToString();
					remoteTag = InviteResponse.SipHeaders.To.Parameters.Tag;
					localTag = InviteResponse.SipHeaders.From.Parameters.Tag;
				}
				else
				{
					callId = InviteRequest.SipHeaders.CallID.ToString();
					remoteTag = InviteRequest.SipHeaders.From.Parameters.Tag;
					localTag = InviteResponse.SipHeaders.To.Parameters.Tag;
				}

				return callId + localTag + remoteTag;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Builds Call-ID + From tag + To tag from one message, and returns null while the To tag
		/// is absent.
		/// </summary>
		public static string GetDialogId(SipMessage message)
		{
            if(message.SipHeaders.To.Parameters.Tag != null)
				return message.SipHeaders.CallID.ToString() + message.SipHeaders.From.Parameters.Tag + message.SipHeaders.To.Parameters.Tag;
            else
				return null;
		}

		/// <summary>
		/// LastRealActivity is refreshed for every response passed in, before any of the
		/// early-state checks.
		/// </summary>
		public void Update(SipResponse InviteResponse)
		{
			// We now have a real dialog
			LastRealActivity = DateTime.Now;

			// Only an early dialog changes state here; once m_Early is cleared, later responses
			// only refresh LastRealActivity.
			if (m_Early && InviteResponse.Is2xx)
			{
                m_Early = false;                
				// Only a received 2xx rewrites the remote side; for a sent 2xx the early flag is
				// cleared and the remote fields are left unchanged.
				if (InviteResponse.IsReceived)
				{
					// Less data must be kept; reset route set
					if (InviteResponse.SipHeaders.Contact.Count > 0)
						m_RemoteTarget = InviteResponse.SipHeaders.Contact[0].Uri;
					m_RemoteTag = InviteResponse.SipHeaders.To.Parameters.Tag;
					m_RemoteUri = InviteResponse.SipHeaders.To.Uri;            
					if (InviteResponse.SipHeaders.RecordRoute != null && InviteResponse.SipHeaders.RecordRoute.Count > 0)
					{
						// The Record-Route list is reversed to form the route set, so its first
						// entry is the one CheckStillAlive inspects for the lr parameter.
						m_RouteSet = InviteResponse.SipHeaders.RecordRoute;
						m_RouteSet.Reverse();
					}
					else
						m_RouteSet = null;
				}
            }
			else if (m_Early && InviteResponse.Is1xx && InviteResponse.Status.Code != 100)
			{
				// Provisional responses leave the dialog unchanged
			}
			else if (m_Early && InviteResponse.IsFailure)
			{
				// Starts from the SIP status code; a 486 response whose cause header holds 17
				// becomes 486 + 1000000 + 17 * 1000 = 1017486.
				int reason = InviteResponse.StatusCode;
				//IF HangupCauseCodeHeader specified; look for it in headers
				string causecode = null;
				try
				{
					if (!string.IsNullOrEmpty(m_Core.Settings.HangupCauseCodeHeader))
					{						
						if (InviteResponse.SipHeaders != null
							&& InviteResponse.SipHeaders.Others[m_Core.Settings.HangupCauseCodeHeader] != null)
						{							
							causecode = InviteResponse.SipHeaders.Others[m_Core.Settings.HangupCauseCodeHeader].Value;
						}
						if (!string.IsNullOrEmpty(causecode))
						{
							// If int.Parse throws, reason keeps the plain status code and the
							// exception is logged below; DialogTerminated is still called either
							// way.
							reason += 1000000 + (int.Parse(causecode) * 1000);	
						}
						else if (m_Core.Settings.TraceMissingHangupCauseCodeHeader
								 && InviteResponse.SipHeaders != null)
						{
							Monitoring.Log(string.Format("Could not find {0} in {1}",
									m_Core.Settings.HangupCauseCodeHeader,
									InviteResponse.SipHeaders.ToHttpHeaders().ToUriString()),
									"SipDialog");	
						}
					}
				}
				catch(Exception ex)
				{
					Monitoring.Log(ex.ToString(), "SipDialog");
				}
				m_Core.DialogTerminated(this, reason);
			}
		}

		public SipTransaction CurrentTransaction
		{
			get{ return m_CurrentTransaction; }
			set{ m_CurrentTransaction = value; }
		}

		public DateTime LastActivity
		{
			get{ return m_LastActivity; }
			set{ m_LastActivity = value; }
		}

		public SipResponse LastReceived
		{
			get{ return m_LastReceived; }
			set{ m_LastReceived = value; }
		}

		/// <summary>
		/// A received INVITE belongs to this dialog when its To tag is ours, its From tag is the
		/// peer's and its CSeq is not below the last remote sequence, so a retransmission with the
		/// same CSeq also matches.
		/// </summary>
		public bool MatchReceivedInvite(SipMessage InviteRequest)
		{
			if (InviteRequest.SipHeaders.To.Parameters.Tag == m_LocalTag &&
				InviteRequest.SipHeaders.From.Parameters.Tag == m_RemoteTag &&
				InviteRequest.SipHeaders.CSeq.Sequence >= m_RemoteSeq)
				   return true;
			else
				return false;
		}

		public void CheckStillAlive()
		{
			if (m_CheckingStillAlive)
				return;

			// Without channel settings no Contact can be built, so the check is abandoned with a
			// warning and the checking flag stays unset.
			ChannelSettings channel = m_Core.Settings.GetChannel(m_ChannelKey);

			if (channel == null)
			{
				Monitoring.Log("Could not retrieve channel settings and url settings while sending OPTIONS",
					"SipDialog", MonitoringLevel.Warning);
				return;
			}

			m_CheckingStillAlive = true;

			double meins;
			// Example: last real activity 45 minutes ago with a limit of 30 sends BYE and skips
			// the INFO.
			if ((meins = DateTime.Now.Subtract(LastRealActivity).TotalMinutes) > m_Core.Settings.MaxInactiveDialogDuration)
			{
				Monitoring.Log(string.Format("Sending bye to end dialog {0} lasting for {1} minutes", Key, meins), "SipDialog", MonitoringLevel.Warning);
				SendBye();
				return;
			}

			// A negative local sequence means none has been used yet, so a random starting CSeq
			// from 1 to Int32.MaxValue - 1 is picked; otherwise it goes up by one.
			if (m_LocalSeq < 0)
			{
				Random rand = new Random ();
				m_LocalSeq = rand.Next (1, Int32.MaxValue);
			}	
			else
				m_LocalSeq += 1;

			SipRequest kas_options = new SipRequest(m_Core.Settings);
			// With no route set the request goes straight to the remote target. When the first
			// route has lr, the target stays in the request line and every route becomes a Route
			// header. Otherwise the first route becomes the request URI and the remote target is
			// appended as the last Route.
			if (m_RouteSet == null || m_RouteSet.Count == 0)
				kas_options.RequestLine = new SipRequest.RequestLineInfo(SipRequest.Method.INFO, m_RemoteTarget);
			else if (m_RouteSet[0].Uri.Parameters != null && m_RouteSet[0].Uri.Parameters.Lr)
			{
				kas_options.RequestLine = new SipRequest.RequestLineInfo(SipRequest.Method.INFO, m_RemoteTarget);
				for (int i = 0; i < m_RouteSet.Count; i++ )
					kas_options.SipHeaders.Route.Add(m_RouteSet[i]);
			}
			else
			{
				kas_options.RequestLine = new SipRequest.RequestLineInfo(SipRequest.Method.INFO, m_RouteSet[0].Uri);
				for (int i = 1; i < m_RouteSet.Count; i++ )
					kas_options.SipHeaders.Route.Add(m_RouteSet[i]);
				kas_options.SipHeaders.Route.Add(m_RemoteTarget);
			}
			kas_options.SipHeaders.CallID.Value = m_CallID;
			kas_options.SipHeaders.To = new ToHeader (m_RemoteUri);
			if (m_RemoteTag != null)
				kas_options.SipHeaders.To.Parameters.Tag = m_RemoteTag;
			kas_options.SipHeaders.From = new FromHeader (m_LocalUri);
			if (m_LocalTag != null)
				kas_options.SipHeaders.From.Parameters.Tag = m_LocalTag;
			kas_options.SipHeaders.CSeq = new CSeqHeader(m_LocalSeq, SipRequest.Method.INFO);
			kas_options.SipHeaders.MaxForwards.Value = "70";
			// The Contact advertises the channel key as user at the outgoing host name, with the
			// private port when IgnorePublic is set and the public port otherwise.
			if (m_Core.Settings.IgnorePublic)
				kas_options.SipHeaders.Contact.Add(new ContactHeader (new SipURI(false, channel.Key, null, m_Core.Settings.FredOutgoingHostName, channel.PrivatePort)));
			else
				kas_options.SipHeaders.Contact.Add(new ContactHeader (new SipURI(false, channel.Key, null, m_Core.Settings.FredOutgoingHostName, channel.PublicPort)));
			
			kas_options.SipHeaders.Via.Insert(0, new ViaHeader ());
			kas_options.SipHeaders.Via[0].Protocol = m_InitialProtocol;
			// The branch starts with the z9hG4bK cookie and adds a fresh GUID, so each request
			// carries a unique transaction branch.
			kas_options.SipHeaders.Via[0].Parameters.Branch = @"z9hG4bK" + @Guid.NewGuid().ToString("N") + @"-" + m_Core.Settings.FredOutgoingHostName;
            // Ties the request to this dialog and to the dialog's channel before it is handed to
            // the core.
            kas_options.Dialog = this;
			kas_options.SendParams = new SipRequest.SendingParam(m_ChannelKey);
			
			m_Core.Process(kas_options);
		}

		// Specifies if he is the owner of the associated call ID. 
		// Necessary for Sip Smart Proxy while transferring
		public bool OwnCallId
		{
			get{ return m_CallIdOwned; }
		}
        
		public int PendingRetries
		{
			get{ return m_PendingRetries; }
			set{ m_PendingRetries = value; }
		}	

	}
}
