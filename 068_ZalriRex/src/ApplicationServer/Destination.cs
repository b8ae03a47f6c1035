/*
 * Holds the details of one call destination: the raw destination string, a party role, an address,
 * and a set of flags and identifiers. All of these are readable and writable through properties
 * without any checks. The three constructors differ only in whether the role and the auto-answer
 * flag are supplied. Each one leaves the hidden, external-line and dialer flags false.
 */
using System;

namespace ZalriRex.ApplicationServer
{
    public class Destination
    {
        private String m_Destination;
        private PartyRole m_Role;
        private String m_Address;
        private Boolean m_Hidden;
        private Boolean m_ExternalLine;
        /// <summary>
        /// Starts false. The separate counted flag below is exposed under the name
        /// DialerRequestFlagged.
        /// </summary>
        private Boolean m_DialerRequest = false;
        private Boolean m_DialerRequestCounted = false;
        private Boolean m_AutoAnswer;
        /// <summary>
        /// The only flag that starts true, and no constructor changes it. CarrierIdentifier and
        /// ResourceId start null under every constructor.
        /// </summary>
        private Boolean m_CarrierNeeded = true;
        private String m_CarrierIdentifier;
        private String m_ResourceId;

        /// <summary>
        /// Returns the destination string exactly as given to the constructor; the separate address
        /// argument is kept in Address.
        /// </summary>
        public String RawValue
        {
            get
            {
                return m_Destination;
            }
            set
            {
                m_Destination = value;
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

        public String Address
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

        public Boolean Hidden
        {
            get
            {
                return m_Hidden;
            }
            set
            {
                m_Hidden = value;
            }
        }

        public Boolean ExternalLine
        {
            get
            {
                return m_ExternalLine;
            }
            set
            {
                m_ExternalLine = value;
            }
        }

        public Boolean DialerRequest
        {
            get
            {
                return m_DialerRequest;
            }
            set
            {
                m_DialerRequest = value;
            }
        }

        /// <summary>
        /// Reads and writes m_DialerRequestCounted. Nothing in this class changes that field except
        /// this setter.
        /// </summary>
        public Boolean DialerRequestFlagged
        {
            get
            {
                return m_DialerRequestCounted;
            }
            set
            {
                m_DialerRequestCounted = value;
            }
        }

        public Boolean AutoAnswer
        {
            get
            {
                return m_AutoAnswer;
            }
            set
            {
                m_AutoAnswer = value;
            }
        }

        public Boolean CarrierNeeded
        {
            get
            {
                return m_CarrierNeeded;
            }
            set
            {
                m_CarrierNeeded = value;
            }
        }

        public String CarrierIdentifier
        {
            get
            {
                return m_CarrierIdentifier;
            }
            set
            {
                m_CarrierIdentifier = value;
            }
        }

        public String ResourceId
        {
            get
            {
                return m_ResourceId;
            }
            set
            {
                m_ResourceId = value;
            }
        }

        /// <summary>
        /// AutoAnswer takes the forceAutoAnswerIfSoftphone argument as it is; no softphone check is
        /// made here.
        /// </summary>
        public Destination(String destination, PartyRole role, String address, Boolean forceAutoAnswerIfSoftphone)
        {
            m_AutoAnswer = forceAutoAnswerIfSoftphone;
            m_DialerRequest = false;
            m_ExternalLine = false;
            m_Hidden = false;
            m_Destination = destination;
            m_Role = role;
            m_Address = address;
        }

        public Destination(String destination, PartyRole role, String address)
        {
            m_AutoAnswer = false;
            m_DialerRequest = false;
            m_ExternalLine = false;
            m_Hidden = false;
            m_Destination = destination;
            m_Role = role;
            m_Address = address;
        }

        /// <summary>
        /// Without a role argument, the role is PartyRole.Unknown.
        /// </summary>
        public Destination(String destination, String address)
        {
            m_AutoAnswer = false;
            m_DialerRequest = false;
            m_ExternalLine = false;
            m_Hidden = false;
            m_Address = address;
            m_Destination = destination;
            m_Role = PartyRole.Unknown;
        }
    }
}
