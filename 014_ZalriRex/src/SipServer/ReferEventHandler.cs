/*
 * Holds a referral's outcome as a SipResponse whose status is the state, and exposes it as four
 * boolean views: pending (1xx), successful (2xx), failed (any failure except 603) and denied
 * (603). Setting a view to true overwrites the status with a fixed code and reason, and setting it
 * to false does nothing. PrepareNotification sends the status as a message/sipfrag body.
 * ProcessNotification first resets to pending and then parses the incoming NOTIFY body as a status
 * line. The Refer-To value captured at construction is used only by IsReferingToSip.
 */
using System;
using System.Text;
using ZalriRex.ApplicationServer;

namespace ZalriRex.SipServer
{
    public class ReferEventHandler : BaseEventPackageHandler
    {
        internal static string Name = "refer";
        private ZalriRex.ApplicationServer.SipResponse m_State;

        private string m_ReferTo;

        public ReferEventHandler(Subscription sub, SipRequest subscribeRequest)
            : base(sub)
        {
            // A new handler starts as 100 Trying by way of the StatePending setter.
            this.m_State = new SipResponse();
            this.StatePending = true;
            m_ReferTo = subscribeRequest.SipHeaders.ReferTo.Value;
        }

        public bool StatePending
        {
            get
            {
                // If reading the status throws, this getter reports pending (true), while the
                // other three getters report false.
                try
                {
                    return this.m_State.Is1xx;
                }
                catch { }
                return true;
            }
            set
            {
                // Assigning false is ignored, so a state can only be left by setting a different
                // one to true.
                if (value == true)
                    this.m_State.Status = new SipResponse.ResponseStatus(100, "Trying");
            }
        }
        public bool StateSuccessful
        {
            get
            {
                try
                {
                    return this.m_State.Is2xx;
                }
                catch { }
                return false;
            }
            set
            {
                if (value == true)
                    this.m_State.Status = new SipResponse.ResponseStatus(200, "OK");
            }
        }
        public bool StateFailed
        {
            get
            {
                try
                {
                    // 603 is excluded so that a decline is reported by StateDenied alone; for
                    // example, 503 from the StateFailed setter reads true here, and 603 reads
                    // false.
                    return (this.m_State.IsFailure && this.m_State.StatusCode != 603);
                }
                catch { }
                return false;
            }
            set
            {
                if (value == true)
                    this.m_State.Status = new SipResponse.ResponseStatus(503, "Service Unavailable");
            }
        }
        public bool StateDenied
        {
            get
            {
                try
                {
                    return this.m_State.StatusCode == 603;
                }
                catch { }
                return false;
            }
            set
            {
                if (value == true)
                    this.m_State.Status = new SipResponse.ResponseStatus(603, "Declined");
            }
        }

        public override string EventPackageName
        {
            get
            {
                return Name;
            }
        }

        /// <summary>
        /// Prepare a NOTIFY request advertising our refer/referTo state.
        /// </summary>
        public override void PrepareNotification(SipRequest notifyRequest)
        {
            notifyRequest.SipHeaders.ContentType.Value = "message/sipfrag";
            // The body is the response's string form encoded with Encoding.Default, which depends
            // on the platform; ProcessNotification decodes with the same encoding.
            string notifyBody = this.m_State.ToString();
            notifyRequest.Body = System.Text.Encoding.Default.GetBytes(notifyBody);
        }

        /// <summary>
        /// Process a NOTIFY request with the state of the referTo response.
        /// </summary>
        public override void ProcessNotification(SipRequest notifyRequest)
        {
            string notifyBody;
            try
            {
                // The state is reset to 100 Trying before parsing, so if decoding or parsing
                // throws, the handler is left pending rather than keeping the previous status.
                this.m_State = new SipResponse();
                this.StatePending = true;
                notifyBody = System.Text.Encoding.Default.GetString(notifyRequest.Body);
                this.m_State.Status = new SipResponse.ResponseStatus(notifyBody);
            }
            catch { }
        }

        public override string ToString()
        {
            // Every newline in the status text is replaced by a '\0' character.
            return this.m_State.ToString().Replace('\n', '\0');
        }

        public bool IsReferingToSip
        {
            get
            {
                // m_ReferTo should always be a valid SIP URI 
                //   when ReferEventHandler is created from a REFER or SUBSCRIBE to a refer event
                IdentityHeader referTarget = new IdentityHeader(m_ReferTo);
                // Returns true only when the Refer-To value yields a non-null URI that reports
                // itself as valid.
                if (referTarget.Uri != null && referTarget.Uri.IsValid)
                    return true;
                return false;
            }
        }
    }
}
