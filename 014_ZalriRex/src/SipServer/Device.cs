/*
 * Keeps the per-device state for one SIP endpoint: identity, user agent, registration and
 * association data, admin flags, and the calls the device is part of. Capability, send-only
 * address, auto-answer and popup values are not stored. They are looked up by user agent in a
 * settings container, which is read once from the AppDomain data slot "DevicesSettings" and then
 * cached for all devices. AddToCall and RemoveCall change the call list and then report the change
 * in call count and in inbound calls to the owning Devices collection through
 * ModifyOutboundChannelCounter. For external lines that have a resource id, they also log a
 * "LinesCounter" entry. Devices sort by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.ApplicationServer.Configuration;

namespace ZalriRex.SipServer
{
    public class Device : IComparable
    {
        /// <summary>
        /// AddToCall removes null entries and calls whose State is None from this list. Calls hands
        /// out a copy of it, never the list itself.
        /// </summary>
        private List<SipCall> m_Calls = new List<SipCall>();
        /// <summary>
        /// Set to the construction time. The copy constructor carries the source's value over
        /// unchanged.
        /// </summary>
        private DateTime m_LastUsage = DateTime.Now;
        /// <summary>
        /// Static, so one container is shared by every Device. It stays null until DeviceSettings
        /// first finds a container in the AppDomain slot.
        /// </summary>
        private static DevicesSettingsContainer m_DevicesSettings;
        private string m_ID;
        private string m_UserAgent;
        private string m_RegistrationId;
        private string m_AssociationId;
        private bool m_AssociationIdIsDynamic;
        private string m_Allow;
        private string m_Location;
        private bool m_KeepConnectionOpened;
        // used when AssociationIdIsDynamic = true to store AssociationId
        private string m_StaticAssociationId;
        private string m_ChannelId;
        private bool m_Volatile;
        private bool m_ExternalLine;
        private bool m_DialerRequest;
        /// <summary>
        /// Backing field for DialerRequestFlagged.
        /// </summary>
        private bool m_DialerRequestCounted;
        private bool m_AdminExternal;
        private string m_ResourceId;
        private string m_AutoAnswer;
        private bool m_AdminAutoAnswer;
        private int m_AdminAutoAnswerDelay;
        private bool m_AdminIntegratedSoftphone;
        /// <summary>
        /// Owning collection that receives the counter deltas. AddToCall and RemoveCall call it
        /// without a null check, so it must be set before either runs.
        /// </summary>
        private Devices m_Devices;

        /// <summary>
        /// Copies fields directly rather than through the properties, so the AssociationId setter
        /// does not log. The copy starts with an empty call list, and DialerRequestFlagged is not
        /// carried over, so it starts false.
        /// </summary>
        public Device(Device src)
        {
            m_AdminAutoAnswer = src.m_AdminAutoAnswer;
            m_AdminAutoAnswerDelay = src.m_AdminAutoAnswerDelay;
            m_AdminIntegratedSoftphone = src.m_AdminIntegratedSoftphone;
            m_AdminExternal = src.m_AdminExternal;
            m_Allow = src.m_Allow;
            m_AssociationId = src.m_AssociationId;
            m_AssociationIdIsDynamic = src.m_AssociationIdIsDynamic;
            m_AutoAnswer = src.m_AutoAnswer;
            m_Calls = new List<SipCall>();
            m_ChannelId = src.m_ChannelId;
            m_DialerRequest = src.m_DialerRequest;
            m_ExternalLine = src.m_ExternalLine;
            m_ID = src.m_ID;
            m_KeepConnectionOpened = src.m_KeepConnectionOpened;
            m_LastUsage = src.m_LastUsage;
            m_Location = src.m_Location;
            m_RegistrationId = src.m_RegistrationId;
            m_ResourceId = src.m_ResourceId;
            m_StaticAssociationId = src.m_StaticAssociationId;
            m_UserAgent = src.m_UserAgent;
            m_Volatile = src.m_Volatile;
            m_Devices = src.m_Devices;
        }

        /// <summary>
        /// Fields not set here keep their defaults (false, null or 0), so a new device has no
        /// association, is not external and has auto-answer off.
        /// </summary>
        public Device(string id, string userAgent, Devices devices)
        {
            m_ID = id;
            m_UserAgent = userAgent;
            m_Devices = devices;
        }

        /// <summary>
        /// If the slot is empty or holds another type, `as` yields null, so the next access tries
        /// again. Capabilities, SendonlyAddress, RawAutoAnswer, AutoAnswer and PopupCapabilities
        /// dereference the result, so the slot must hold a container before any of them is read.
        /// </summary>
        private static DevicesSettingsContainer DeviceSettings
        {
            get
            {
                if (m_DevicesSettings == null)
                {
                    m_DevicesSettings = AppDomain.CurrentDomain.GetData("DevicesSettings") as DevicesSettingsContainer;
                }
                return m_DevicesSettings;
            }
        }

        public bool KeepConnectionOpened
        {
            get { return m_KeepConnectionOpened; }
            set { m_KeepConnectionOpened = value; }
        }

        public string ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public string UserAgent
        {
            get { return m_UserAgent; }
            set { m_UserAgent = value; }
        }

        /// <summary>
        /// Switching from static to dynamic saves the current AssociationId once. Setting true
        /// again keeps the first saved value. Setting false always writes the saved value back
        /// through the AssociationId setter, which logs, even when the flag was already false.
        /// Example: static "A", then set true (saved "A"), dynamic updates change it to "B", then
        /// set false gives "A" again.
        /// </summary>
        public bool AssociationIdIsDynamic
        {
            get { return m_AssociationIdIsDynamic; }
            set
            {
                if (value)
                {
                    // store static association if switching to dynamic aassociatiion 
                    if (!m_AssociationIdIsDynamic)
                    {
                        m_StaticAssociationId = AssociationId;
                    }
                }
                else
                {
                    // restore static association if switching to static association 
                    AssociationId = m_StaticAssociationId;
                }
                m_AssociationIdIsDynamic = value;
            }
        }

        /// <summary>
        /// Every assignment is logged to "Devices". A null or empty value is logged as a removal,
        /// and any other value as an addition.
        /// </summary>
        public string AssociationId
        {
            get { return m_AssociationId; }
            set 
            { 
                m_AssociationId = value;
                if (String.IsNullOrEmpty(value))
                {
                    UACore.Monitoring.Log(String.Format("Association removed from device {0}, {1}", m_ID, m_RegistrationId), "Devices");
                }
                else
                {
                    UACore.Monitoring.Log(String.Format("Association {0} added to device {1}, {2}", m_AssociationId, m_ID, m_RegistrationId), "Devices");
                }
            }
        }

        public string RegistrationId
        {
            get { return m_RegistrationId; }
            set { m_RegistrationId = value; }
        }

        public string Allow
        {
            get { return m_Allow; }
            set { m_Allow = value; }
        }

        public string Location
        {
            get { return m_Location; }
            set { m_Location = value; }
        }

        public string ChannelId
        {
            get { return m_ChannelId; }
            set { m_ChannelId = value; }
        }

        public bool Volatile
        {
            get { return m_Volatile; }
            set { m_Volatile = value; }
        }

        public DateTime LastUsage
        {
            get { return m_LastUsage; }
            set { m_LastUsage = value; }
        }

        /// <summary>
        /// Gets the count delta by taking the count before pruning and the count after adding.
        /// Example: 3 calls, one of them inbound and in state None, and a new outbound call is
        /// added: count=3, 2 after pruning, 3 after adding, so the delta is 0 and inboundDelta is
        /// -1.
        /// </summary>
        public void AddToCall(SipCall call, string callId)
        {
            int count = 0;
            int counteAfter = 0;
            int inboundDelta = 0;
            try
            {
                count = m_Calls.Count;
                // clearup null or stale sips call objects
                for (int i = 0; i < m_Calls.Count; i++)
                {
                    if (m_Calls[i] == null)
                    {
                        UACore.Monitoring.Log(String.Format("Possible inbound counter failure due to null call in device {0} calls collection!", ID), "Devices");
                        m_Calls.RemoveAt(i);
                        i--;
                    }
                    else if (m_Calls[i].State == PartyState.None)
                    {
                        if (m_Calls[i].Direction == PartyDirection.In)
                        {
                            inboundDelta = -1;
                        }
                        m_Calls.RemoveAt(i);
                        i--;
                    }
                }

                // The list is not checked for the call first, so adding a call that is already
                // present appends it again and counts it again.
                if (call != null)
                {
                    {
                        m_Calls.Add(call);
                        if (call.Direction == PartyDirection.In)
                        {
                            inboundDelta++;
                        }
                    }
                }
                counteAfter = m_Calls.Count;
            }
            catch
            {
            }
            // Any exception above is swallowed, and the log and counter update below still run. A
            // dialer request that is already flagged is logged only when the count went down.
            if (ResourceId != null && ExternalLine)
            {
                if( !DialerRequest || !DialerRequestFlagged || (counteAfter - count) < 0 ) 
                {
                    UACore.Monitoring.Log(String.Format("{0} {1} ({2} {3})-B", ResourceId, (counteAfter - count), callId, ID), "LinesCounter");
                }
            }
            // Called even when both deltas are 0.
            m_Devices.ModifyOutboundChannelCounter(this, counteAfter - count, inboundDelta);
        }

        /// <summary>
        /// The count delta is -1 only when the call was really in the list, and 0 for a null or
        /// unknown call. Direction is read before removal, so inbound calls give inboundDelta -1. A
        /// null call is logged with "*" as its call id.
        /// </summary>
        public void RemoveCall(SipCall call)
        {
            int count = 0;
            int inboundDelta = 0;
            {
                try
                {
                    if (call != null)
                    {
                        bool inboundCall = call.Direction == PartyDirection.In;
                        if (m_Calls.Remove(call))
                        {
                            --count;
                            if (inboundCall)
                            {
                                inboundDelta = -1;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            if (ResourceId != null && ExternalLine)
            {
                if (!DialerRequest || !DialerRequestFlagged || (count) < 0)
                {
                    UACore.Monitoring.Log(String.Format("{0} {1} ({2} {3})-C", ResourceId, (count), (call == null ? "*" : call.ID), ID), "LinesCounter");
                }
            }
            m_Devices.ModifyOutboundChannelCounter(this, count, inboundDelta);
        }
        /// <summary>
        /// Returns a snapshot, so callers can iterate it while the list changes.
        /// </summary>
        public SipCall[] Calls
        {
            get { return m_Calls.ToArray(); }
        }

        /// <summary>
        /// Looked up again on every read, by the current user agent.
        /// </summary>
        public DeviceCapabilities Capabilities
        {
            get
            {
                return DeviceSettings.GetDeviceCapabilities(m_UserAgent);
            }
        }

        public String SendonlyAddress
        {
            get
            {
                return DeviceSettings.GetDeviceSendonlyAddress(m_UserAgent);
            }
        }

        public bool ExternalLine
        {
            get { return m_ExternalLine; }
            set { m_ExternalLine = value; }
        }

        public bool DialerRequest
        {
            get { return m_DialerRequest; }
            set { m_DialerRequest = value; }
        }

        public bool DialerRequestFlagged
        {
            get { return m_DialerRequestCounted; }
            set { m_DialerRequestCounted = value; }
        }

        public bool AdminExternal
        {
            get { return m_AdminExternal; }
            set { m_AdminExternal = value; }
        }

        /// <summary>
        /// The unformatted per-user-agent template. It is null when no user agent is known and does
        /// not depend on the admin flags.
        /// </summary>
        public string RawAutoAnswer
        {
            get
            {
                if (m_UserAgent != null)
                {
                    return DeviceSettings.GetDeviceAutoAnswerString(m_UserAgent);
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Non-null only when admin auto-answer is on, the device is not an integrated softphone, a
        /// user agent is known and a template exists. The template is formatted with
        /// AdminAutoAnswerDelay as {0}. Example: delay 3 puts 3 where {0} stands.
        /// </summary>
        public string AutoAnswer
        {
            get
            {
                if (!m_AdminIntegratedSoftphone && m_AdminAutoAnswer && m_UserAgent != null)
                {
                    string fmt = DeviceSettings.GetDeviceAutoAnswerString(m_UserAgent);
                    if (fmt == null)
                    {
                        return null;
                    }
                    return String.Format(fmt, AdminAutoAnswerDelay);
                }
                else
                {
                    return null;
                }
            }
        }

        public bool AdminIntegratedSoftphone
        {
            get { return m_AdminIntegratedSoftphone; }
            set { m_AdminIntegratedSoftphone = value; }
        }

        public bool AdminAutoAnswer
        {
            get { return m_AdminAutoAnswer; }
            set { m_AdminAutoAnswer = value; }
        }

        public int AdminAutoAnswerDelay
        {
            get { return m_AdminAutoAnswerDelay; }
            set { m_AdminAutoAnswerDelay = value; }
        }

        public string ResourceId
        {
            get { return m_ResourceId; }
            set { m_ResourceId = value; }
        }

        public PopupCapabilities PopupCapabilities
        { 
            get
            {
                return DeviceSettings.GetDevicePopupCapabilities(m_UserAgent);
            }
        }

        #region IComparable Members

        /// <summary>
        /// A null or non-Device argument gives -1, so this device sorts before it. Otherwise the
        /// order is that of string.CompareTo on the IDs, which throws if this device's ID is null.
        /// </summary>
        public int CompareTo(object obj)
        {
            Device dev = obj as Device;
            if (dev == null) return -1;
            return m_ID.CompareTo(dev.ID);
        }

        #endregion
    }
}
