/*
 * Represents one SIP event subscription inside a SipSubscribeDialog, either as notifier when the
 * subscribing request was received or as subscriber when it was sent. The constructors take the
 * URI, event class, a copy of the body, the validity and a key from a SUBSCRIBE or REFER and its
 * response or NOTIFY, then pick an event package handler. CheckValidity is polled to expire or
 * refresh the subscription, PrepareRequest fills outgoing notification headers, and
 * ProcessNotification applies an incoming NOTIFY. Changes are reported back to the dialog through
 * SubscriptionExpired, RefreshSubscription, NotificationReceived and NotifyState. CompareTo orders
 * subscriptions by expiry time.
 */
using ZalriRex.ApplicationServer;
using System;
using System.Collections.Generic;

namespace ZalriRex.SipServer
{
    public class Subscription : IComparable<Subscription>,ICtiSubscription
    {
        /// <summary>
        /// Lowercase members let ToString produce the header tokens directly, and case-insensitive
        /// Enum.Parse reads them back from incoming headers.
        /// </summary>
        public enum SubscriptionState { active, pending, terminated };
        public enum EndReason { unknown, deactivated, probation, rejected, timeout, giveup, noresource };

        /// <summary>
        /// No constructor sets this, so every subscription starts as active, the enum's first
        /// value.
        /// </summary>
        private SubscriptionState m_State;
        private EndReason m_EndReason;

        private BaseEventPackageHandler m_EventPackageHandler;

        private DateTime m_ExpireAt;

        /// <summary>
        /// Either the request's "subscriptionId" property or a new GUID in 32-digit "N" format.
        /// </summary>
        private string m_Key;

        private string m_SubscribeUri;
        private string m_EventClass;

        private byte[] m_Body;

        /// <summary>
        /// Seconds; ExpireAt is derived from it at construction.
        /// </summary>
        private int m_Validity;

        private SipSubscribeDialog m_Dialog;
        private SubscriptionRole m_Role;
        /// <summary>
        /// CSeq of the subscribing request, reused as the id parameter of the Event header in
        /// PrepareRequest.
        /// </summary>
        private int m_CSeq;

        public string Key { get { return m_Key; } }
        public int Validity { get { return m_Validity; } }
        public DateTime ExpireAt { get { return m_ExpireAt; } }
        public SubscriptionState State { get { return m_State; } }
        public string SubscribeUri { get { return m_SubscribeUri; } }
        public string EventClass { get { return m_EventClass; } }
        public SipSubscribeDialog Dialog { get { return m_Dialog; } }

        /// <summary>
        /// Delegates with validity 0, so ExpireAt first equals the construction time. If the NOTIFY
        /// reports an active state, its expires parameter is then added; for example, expires=3600
        /// puts ExpireAt one hour after construction. int.Parse throws if that parameter is absent
        /// or not numeric.
        /// </summary>
        public Subscription(SipSubscribeDialog dialog, SipRequest SubscribeRequest, SipRequest NotifyRequest)
            : this(SubscribeRequest.Properties.Contains("subscriptionId") ? SubscribeRequest.Properties["subscriptionId"] : Guid.NewGuid().ToString("N"),
                 dialog, SubscribeRequest.RequestLine.URI.CanonicalForm,
                 SubscribeRequest.SipHeaders.Event.CanonicalForm, SubscribeRequest.Body, 0,
                 SubscribeRequest.IsReceived ? SubscriptionRole.Notifier : SubscriptionRole.Subscriber, SubscribeRequest)
        {
            if (NotifyRequest != null && NotifyRequest.SipHeaders.SubscriptionState != null)
            {
                // A pending or terminated NOTIFY leaves ExpireAt at the construction time.
                if (NotifyRequest.SipHeaders.SubscriptionState.Value.Equals(SubscriptionState.active.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    string sDelta = NotifyRequest.SipHeaders.SubscriptionState.Params.Expires;
                    m_ExpireAt = m_ExpireAt.AddSeconds(int.Parse(sDelta));
                }
            }
        }

        /// <summary>
        /// A SUBSCRIBE takes its validity from the response's Expires header, while a REFER uses
        /// event class "refer" and a fixed 60 seconds. Any other method leaves the URI and event
        /// class null and the validity 0.
        /// </summary>
        public Subscription(SipSubscribeDialog dialog, SipRequest SubscribeRequest, SipResponse SubscribeResponse)
        {
            m_CSeq = SubscribeRequest.SipHeaders.CSeq.Sequence;
            m_Role = SubscribeRequest.IsReceived ? SubscriptionRole.Notifier : SubscriptionRole.Subscriber;
            m_Dialog = dialog;
            if (SubscribeRequest.RequestLine.Method == SipRequest.Method.SUBSCRIBE)
            {
                m_SubscribeUri = SubscribeRequest.RequestLine.URI.CanonicalForm;
                m_EventClass = SubscribeRequest.SipHeaders.Event.CanonicalForm;
                m_Validity = SubscribeResponse.SipHeaders.Expires;
            }
            else if (SubscribeRequest.RequestLine.Method == SipRequest.Method.REFER)
            {
                m_SubscribeUri = SubscribeRequest.RequestLine.URI.CanonicalForm;
                m_EventClass = "refer";
                m_Validity = 60;
            }
            if (SubscribeRequest.Body == null)
            {
                m_Body = null;
            }
            else
            {
                // The body is copied into a new array, so later changes to the request's array do
                // not reach this subscription.
                m_Body = new Byte[SubscribeRequest.Body.Length];
                SubscribeRequest.Body.CopyTo(m_Body, 0);
            }

            // For example, a response Expires of 600 puts ExpireAt ten minutes after construction.
            m_ExpireAt = DateTime.Now.AddSeconds(m_Validity);

            m_Key = SubscribeRequest.Properties.Contains("subscriptionId") ? SubscribeRequest.Properties["subscriptionId"] : Guid.NewGuid().ToString("N");

            // The handler is chosen last because it receives this fully populated instance.
            m_EventPackageHandler = BaseEventPackageHandler.GetHandler(this, SubscribeRequest);
        }

        public Subscription(string subscriptionId, SipSubscribeDialog dialog, string subscribeUri, string eventClass, Byte[] body, int validity, SubscriptionRole role, SipRequest subscribeRequest)
        {
            m_CSeq = subscribeRequest.SipHeaders.CSeq.Sequence;
            m_Role = role;
            m_Dialog = dialog;
            m_SubscribeUri = subscribeUri;
            m_EventClass = eventClass;
            if (body == null)
            {
                m_Body = null;
            }
            else
            {
                m_Body = new Byte[body.Length];
                body.CopyTo(m_Body, 0);
            }
            m_Validity = validity;
            m_ExpireAt = DateTime.Now.AddSeconds(validity);

            m_Key = subscriptionId;

            m_EventPackageHandler = BaseEventPackageHandler.GetHandler(this, subscribeRequest);
        }

        /// <summary>
        /// Builds the request that starts a subscription. When the URI has no method parameter,
        /// SUBSCRIBE is written into the caller's URI object. The channel lookup is passed true
        /// when the URI names no transport or names udp. The subscriptionId is stored in Properties
        /// so the constructors later adopt it as the key.
        /// </summary>
        public static SipRequest GetSubscriptionInitiatorRequest(string subscriptionId, SipURI uri, ZalriRex.ApplicationServer.Configuration.SipServerSettings settings, string eventType, int validity, UACore core)
        {
            if (string.IsNullOrEmpty(uri.Parameters.Method))
            {
                uri.Parameters.Method = SipRequest.Method.SUBSCRIBE.ToString();
            }
            SipRequest request = SipRequest.FromUri(uri, settings, core.GetBestChannel(uri, uri.Parameters.Transport == null || uri.Parameters.Transport.Equals("udp", StringComparison.OrdinalIgnoreCase)), core.DefaultOriginator);
            request.SipHeaders.Event = new EventHeader(eventType);
            request.SipHeaders.Expires = validity;
            request.Properties.Add("subscriptionId", subscriptionId);
            request.SipHeaders.AllowEvents.Value = UACore.SupportedEventPackages;
            return request;
        }


        /// <summary>
        /// Restarts the window from now rather than from the old ExpireAt; for example, Expires 300
        /// gives now plus five minutes.
        /// </summary>
        public void Refresh(SipResponse SubscribeResponse)
        {
            int iValidity = SubscribeResponse.SipHeaders.Expires;
            m_ExpireAt = DateTime.Now.AddSeconds(iValidity);
            m_Validity = iValidity;
        }

        /// <summary>
        /// Solves expire and refresh for notifier. Checks is_notifier's dialog is still valid. If not subscription ends.
        /// </summary>
        /// <returns>is subscription still valid</returns>
        public bool CheckValidity()
        {
            DateTime now = DateTime.Now;
            // The notifier allows 10 seconds of grace: with ExpireAt at 12:00:00, the first check
            // after 12:00:10 terminates the subscription.
            if (m_Role == SubscriptionRole.Notifier)
            {
                if (now > m_ExpireAt.AddSeconds(10))
                {
                    m_State = SubscriptionState.terminated;
                    m_EndReason = EndReason.timeout;
                    m_Dialog.SubscriptionExpired(this);
                    return false;
                }
                return true;
            }
            else
            {
                // The subscriber starts refreshing 20 seconds before expiry and keeps asking on
                // every check until a response moves ExpireAt. Once ExpireAt itself has passed,
                // the subscription ends with a timeout instead.
                if (now > m_ExpireAt.AddSeconds(-20) && now <= m_ExpireAt)
                {
                    // With ExpireAt at 12:00:00, every check after 11:59:40 and up to 12:00:00
                    // requests another refresh.
                    m_Dialog.RefreshSubscription(this);
                    return true;
                }
                else if (now > m_ExpireAt)
                {
                    m_State = SubscriptionState.terminated;
                    m_EndReason = EndReason.timeout;
                    m_Dialog.SubscriptionExpired(this);
                    return false;
                }
                // More than 20 seconds before expiry nothing happens.
                return true;
            }
        }

        public void PrepareRequest(SipRequest request)
        {
            // The lowercase state name becomes the header value, such as "active".
            request.SipHeaders.SubscriptionState.Value = State.ToString();
            switch (State)
            {
                case SubscriptionState.terminated:
                    request.SipHeaders.SubscriptionState.Params.Reason = m_EndReason.ToString();
                    break;
                case SubscriptionState.active:
                    // Remaining seconds are truncated and clamped to at least 1, so 0.4 seconds
                    // left or an already passed expiry both send 1. A pending state sets neither
                    // reason nor expires.
                    int expires = (int)ExpireAt.Subtract(DateTime.Now).TotalSeconds;
                    if (expires < 1)
                    {
                        expires = 1;
                    }
                    request.SipHeaders.SubscriptionState.Params.Expires = expires.ToString();
                    break;
            }

            // For example, event class "refer" with CSeq 7 gives "refer;id=7".
            request.SipHeaders.Event = new EventHeader(string.Format("{0};id={1}", m_EventClass, m_CSeq));

            // The handler runs after the headers above are set, so it sees and can add to them.
            m_EventPackageHandler.PrepareNotification(request);
        }

        /// <summary>
        /// Called by subscriber
        /// </summary>
        /// <param name="notifyRequest"></param>
        public void ProcessNotification(SipRequest notifyRequest)
        {
            // The handler and the dialog are called before the new state is parsed, so they still
            // see the previous state and ExpireAt.
            m_EventPackageHandler.ProcessNotification(notifyRequest);
            m_Dialog.NotificationReceived(this);

            string strstate = string.Empty;
            // -1 marks an expires parameter that is absent or not an integer.
            int delta = -1;
            SubscriptionStateHeader subState = notifyRequest.SipHeaders.SubscriptionState;
            if (subState != null)
            {
                strstate = subState.Value;
                if (subState.Params != null && !string.IsNullOrEmpty(subState.Params.Expires))
                {
                    try
                    {
                        delta = int.Parse(subState.Params.Expires);
                    }
                    catch
                    {
                    }
                }
            }

            try
            {
                // A missing header leaves strstate empty, Enum.Parse throws, and the previous
                // state is kept.
                m_State = (SubscriptionState)Enum.Parse(typeof(SubscriptionState), strstate, true);
            }
            catch { }

            switch (m_State)
            {
                case SubscriptionState.active:
                    // A delta of 0 sets ExpireAt to now, so the next subscriber check finds it
                    // inside the refresh window.
                    if (delta >= 0)
                    {
                        m_ExpireAt = DateTime.Now.AddSeconds(delta);
                    }
                    break;
                case SubscriptionState.terminated:
                    // A missing or unknown reason is recorded as unknown.
                    EndReason reason = EndReason.unknown;
                    try
                    {
                        reason = (EndReason)Enum.Parse(typeof(EndReason), notifyRequest.SipHeaders.SubscriptionState.Params.Reason, true);
                    }
                    catch { }
                    m_EndReason = reason;
                    // A pending state changes nothing beyond m_State.
                    m_Dialog.SubscriptionExpired(this);
                    break;
            }
        }

        public int CompareTo(Subscription other)
        {
            // A null other returns -1, so this instance sorts before null.
            if (other == null)
            {
                return -1;
            }
            // Ascending by expiry, so the subscription that expires earliest sorts first.
            return ExpireAt.CompareTo(other.m_ExpireAt);
        }

        /// <summary>
        /// Ends the subscription locally with reason unknown and leaves any further signalling to
        /// the dialog's SubscriptionExpired.
        /// </summary>
        public void Terminate()
        {
            m_State = SubscriptionState.terminated;
            m_EndReason = EndReason.unknown;
            m_Dialog.SubscriptionExpired(this);
        }

        public void Notify()
        {
            m_Dialog.NotifyState(this);
        }

        public SubscriptionRole Role
        {
            get
            {
                return m_Role;
            }
        }


        public ICtiSubscriptionEventPackageHandler EventPackageHandler
        {
            get
            {
                return m_EventPackageHandler;
            }
        }
    }
}
