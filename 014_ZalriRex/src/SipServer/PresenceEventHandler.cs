/*
 * Tracks a presence subscription's state as "open" or "closed", starting at "closed", and converts
 * it to and from NOTIFY bodies. PrepareNotification writes the current state into a PIDF XML
 * document whose entity is the subscribed URI. ProcessNotification reads an incoming NOTIFY body
 * and sets the state from it, and the State setter can also change it directly. The station is
 * fixed at construction from the SUBSCRIBE request's From URI, while the user is derived from the
 * subscribed URI on each read.
 */
using System;
using System.Text;
using ZalriRex.ApplicationServer;

namespace ZalriRex.SipServer
{
    public class PresenceEventHandler : BaseEventPackageHandler, ICtiPresenceSubscription, ICtiSubscriptionEventPackageHandler
    {
        internal static string Name = "presence";
        private string m_State;
        private string m_Station;
        private string m_AgentId;

        public PresenceEventHandler(Subscription sub, SipRequest subscribeRequest)
            : base(sub)
        {
            m_State = "closed";
            // Station comes from the From URI of the SUBSCRIBE, which is the subscriber's side,
            // not the subscribed target, and it is stored in canonical form.
            m_Station = subscribeRequest.SipHeaders.From.Uri.CanonicalForm;
        }

        /// <summary>
        /// ICtiSubscription
        /// </summary>
        public string State
        {
            get
            {
                return m_State;
            }
            set
            {
                this.m_State = value;
            }
        }
        /// <summary>
        /// ICtiSubscription
        /// </summary>
        public string User
        {
            get
            {
                try
                {
                    // The subscribed URI is parsed again on every read; if parsing or reading User
                    // throws, the exception is swallowed and null is returned.
                    SipURI subscribeto = new SipURI(m_Subscription.SubscribeUri);
                    return subscribeto.User;
                }
                catch { }
                return null;
            }
        }

        public string Station
        {
            get
            {
                return m_Station;
            }
        }
        public string AgentId
        {
            get { return m_AgentId; }
            set { m_AgentId = value; }
        }

        public override string EventPackageName
        {
            get
            {
                return Name;
            }
        }

        /// <summary>
        /// Send a NOTIFY request advertising our presence state.
        /// </summary>
        public override void PrepareNotification(SipRequest notifyRequest)
        {
            notifyRequest.SipHeaders.ContentType.Value = "application/pidf+xml";
            // string.Format puts SubscribeUri into the entity attribute and m_State into the basic
            // element, so a new handler advertises <basic>closed</basic> until its state is
            // changed.
            string notifyBody = string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><presence xmlns=\"urn:ietf:params:xml:ns:pidf\" entity=\"{0}\"><tuple id=\"1\"><status><basic>{1}</basic></status></tuple></presence>", m_Subscription.SubscribeUri, this.m_State);
            notifyRequest.Body = System.Text.Encoding.UTF8.GetBytes(notifyBody);
        }

        /// <summary>
        /// Process a NOTIFY request with the presence state.
        /// </summary>
        public override void ProcessNotification(SipRequest notifyRequest)
        {
            string notifyBody;
            try
            {
                // The decoded body is searched for the substring "open" anywhere, so a body such
                // as <basic>open</basic> sets "open" and every other decodable body sets "closed";
                // if decoding throws, for example on a null Body, the catch leaves m_State
                // unchanged.
                notifyBody = System.Text.Encoding.UTF8.GetString(notifyRequest.Body);
                // We could properly parse XML here, but for now we'll cheat a little.
                if (notifyBody.Contains("open"))
                {
                    m_State = "open";
                }
                else
                {
                    m_State = "closed";
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns only the bare state string, "open" or "closed" unless the setter stored
        /// something else.
        /// </summary>
        public override string ToString()
        {
            return m_State;
        }
    }
}
