/*
 * Maps SIP event packages to handlers that fill and read NOTIFY bodies. GetHandler picks a handler
 * by comparing the subscription's event class with each handler's name, ignoring case, and returns
 * null for unknown packages. The message-summary handler keeps mailbox counters.
 * PrepareNotification writes them as a three-line text body, and ProcessNotification parses such a
 * body back into the same fields, which ToString renders in the same format.
 */
using ZalriRex.ApplicationServer;
using System;
using System.Text;

namespace ZalriRex.SipServer
{
	public abstract class BaseEventPackageHandler : ICtiSubscriptionEventPackageHandler
	{
		/// <summary>
		/// Subscription this handler serves, set by the constructor and read by derived handlers.
		/// </summary>
		protected Subscription m_Subscription;

        #region ICtiSubscriptionEventPackageHandler Members

        public abstract string EventPackageName
		{
			get;
		}

		public abstract void PrepareNotification(SipRequest notifyRequest);

		public abstract void ProcessNotification(SipRequest notifyRequest);

		#endregion
        
        protected BaseEventPackageHandler(Subscription sub)
		{
			m_Subscription = sub;
		}

        /// <summary>
        /// The SUBSCRIBE request is passed only to the refer and presence handlers; message-summary
        /// needs just the subscription.
        /// </summary>
        public static BaseEventPackageHandler GetHandler(Subscription sub, SipRequest SubscribeRequest)
        {
            if (sub.EventClass.Equals(MessageSummaryEventHandler.Name, StringComparison.OrdinalIgnoreCase))
            {
                return new MessageSummaryEventHandler(sub);
            }
            else if (sub.EventClass.Equals(ReferEventHandler.Name, StringComparison.OrdinalIgnoreCase))
            {
                return new ReferEventHandler(sub, SubscribeRequest);
            }
            else if (sub.EventClass.Equals(PresenceEventHandler.Name, StringComparison.OrdinalIgnoreCase))
            {
                return new PresenceEventHandler(sub, SubscribeRequest);
            }
            return null;
        }
	}

	public class MessageSummaryEventHandler : BaseEventPackageHandler, ICtiMessageWaitingSubscription
	{
		internal static string Name = "message-summary";

		private bool m_MessagesWaiting;
		private string m_MessageAccount;
		private int m_NewVoiceMessages;
		private int m_OldVoiceMessages;
		private int m_UrgentNewVoiceMessages;
		private int m_UrgentOldVoiceMessages;

		public bool MessagesWaiting
		{
			get
			{
				return m_MessagesWaiting;
			}
			set
			{
				m_MessagesWaiting = value;
			}
		}
		public string MessageAccount
		{
			get
			{
				return m_MessageAccount;
			}
			set
			{
				m_MessageAccount = value;
			}
		}
		public int NewVoiceMessages
		{
			get
			{
				return m_NewVoiceMessages;
			}
			set
			{
				m_NewVoiceMessages = value;
			}
		}
		public int OldVoiceMessages
		{
			get
			{
				return m_OldVoiceMessages;
			}
			set
			{
				m_OldVoiceMessages = value;
			}
		}
		public int UrgentNewVoiceMessages
		{
			get
			{
				return m_UrgentNewVoiceMessages;
			}
			set
			{
				m_UrgentNewVoiceMessages = value;
			}
		}
		public int UrgentOldVoiceMessages
		{
			get
			{
				return m_UrgentOldVoiceMessages;
			}
			set
			{
				m_UrgentOldVoiceMessages = value;
			}
		}

		public override string EventPackageName
		{
			get
			{
				return Name;
			}
		}

		public MessageSummaryEventHandler(Subscription sub) : base(sub)
		{
			// The account defaults to the subscribed URI, and every counter starts at zero until a
			// notification is parsed.
			m_MessageAccount = m_Subscription.SubscribeUri;
			m_MessagesWaiting = false;
			m_NewVoiceMessages = 0;
			m_OldVoiceMessages = 0;
			m_UrgentNewVoiceMessages = 0;
			m_UrgentOldVoiceMessages = 0;
		}

		public override void PrepareNotification(SipRequest notifyRequest)
		{
			notifyRequest.SipHeaders.ContentType.Value="application/simple-message-summary";		
			string body = string.Empty;
			// Example: 3 new, 5 old, 1 urgent new and 0 urgent old messages give the line
			// Voice-Message: 3/5 (1/0); each line ends with a bare newline.
			body += string.Format("Messages-Waiting: {0}\n", m_MessagesWaiting ? "yes" : "no");
			body += string.Format("Message-Account: {0}\n", m_MessageAccount);
			body += string.Format("Voice-Message: {0}/{1} ({2}/{3})\n", m_NewVoiceMessages, m_OldVoiceMessages, m_UrgentNewVoiceMessages, m_UrgentOldVoiceMessages);
			// Encoded with Encoding.Default, the same encoding ProcessNotification uses to read
			// bodies back.
			notifyRequest.Body = Encoding.Default.GetBytes(body);
		}

		public override void ProcessNotification(SipRequest notifyRequest)
        {
			// Lines are handled independently and in order, so if a header appears twice the later
			// value wins; lines with unknown prefixes are ignored.
			string[] parts = System.Text.Encoding.Default.GetString(notifyRequest.Body).Split('\n');
			for(int i = 0; i < parts.Length; i++)
            {
				// A parse error on one line is swallowed and parsing continues with the next line;
				// fields already set stay set, including counts assigned earlier on that same
				// line.
				try
				{
					if(parts[i].StartsWith("Messages-Waiting:", StringComparison.OrdinalIgnoreCase))
					{
						// Any value other than yes, compared case-insensitively, clears the flag;
						// Trim also removes a trailing carriage return.
						string line = parts[i].Substring("Messages-Waiting:".Length).Trim();
						if(line.Equals("yes", StringComparison.OrdinalIgnoreCase))
							m_MessagesWaiting = true;
						else
							m_MessagesWaiting = false;
					}
					else if (parts[i].StartsWith("Message-Account:", StringComparison.OrdinalIgnoreCase))
					{
						string line = parts[i].Substring("Message-Account:".Length).Trim();
						m_MessageAccount = line;
					}
					else if (parts[i].StartsWith("Voice-Message:", StringComparison.OrdinalIgnoreCase))
					{
						string line = parts[i].Substring("Voice-Message:".Length).Trim();
						// Splitting 3/5 (1/2) on slash and parentheses with empty entries removed
						// gives 3, 5 with a trailing space, 1 and 2; int.Parse accepts the
						// surrounding white space.
						string[] voicemails = line.Split(new char[] { '/', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
						if (voicemails.Length == 4)
						{
							m_NewVoiceMessages = int.Parse(voicemails[0]);
							m_OldVoiceMessages = int.Parse(voicemails[1]);
							m_UrgentNewVoiceMessages = int.Parse(voicemails[2]);
							m_UrgentOldVoiceMessages = int.Parse(voicemails[3]);
						}
						else if (voicemails.Length >= 2)
						{
							m_NewVoiceMessages = int.Parse(voicemails[0]);
							m_OldVoiceMessages = int.Parse(voicemails[1]);
							m_UrgentNewVoiceMessages = 0;
							m_UrgentOldVoiceMessages = 0;
						}
					}
				}
				catch{}
            }
        }

        public override string ToString()
        {
            string info = string.Empty;
            info += string.Format("Messages-Waiting: {0}\n", m_MessagesWaiting ? "yes" : "no");
            info += string.Format("Message-Account: {0}\n", m_MessageAccount);
            info += string.Format("Voice-Message: {0}/{1} ({2}/{3})\n", m_NewVoiceMessages, m_OldVoiceMessages, m_UrgentNewVoiceMessages, m_UrgentOldVoiceMessages);

            return info;
        }
    }
}
