/*
 * Keeps the registry of SIP devices seen by the server and picks gateway and other configured
 * resources for calls. Devices live in one list and in three dictionaries keyed by device ID,
 * association ID and registration ID. One reader-writer lock guards all four; methods take it for
 * reading and upgrade to writing when they insert, re-key or drop entries. Devices built from SIP
 * requests are volatile and MakeClean purges them once idle, while devices built from resource
 * settings or registrations persist and take location, association and admin flags from the
 * matching resource. Resource selection scores each enabled resource with a 64-bit cost: the upper
 * 32 bits carry location, configured and dynamic cost, and the lower bits carry load or address
 * distance. Gateway selection also skips resources at their channel limits, as tracked by the
 * per-resource counters that ModifyOutboundChannelCounter maintains.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Text;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;
using System.Linq;
using System.Threading;

namespace ZalriRex.SipServer
{
    /// <summary>
    /// This class contain all the known Devices
    /// </summary>
    public class Devices
    {
        /// <summary>
        /// Pairs a phone with the association ID it should get. The pair waits in
        /// m_PhoneAssociations until a newly created device registers from the phone's address;
        /// GetOrCreate then applies it and drops it from the list.
        /// </summary>
        public class PhoneAssociation
        {
            public string AssociationId;
            public Phone Phone;
            public PhoneAssociation(Phone phone, string associationId)
            {
                this.Phone = phone;
                this.AssociationId = associationId;
            }
        }

        /// <summary>
        /// Source of phones and inter-location costs. The `as` cast leaves this null when the
        /// domain entry is missing or of another type, and GetCost then logs the resulting
        /// exception and falls back to 0.
        /// </summary>
        private Admin.AdminAccess m_AdminAccess;
        /// <summary>
        /// Resource (gateway) settings container. It supplies every lookup by key, device ID or
        /// location, and raises ResourceModified, which feeds ResourceChanged.
        /// </summary>
        private ResourceSettingsContainer m_Resources;

        // Collection of terminals
        private List<PhoneAssociation> m_PhoneAssociations = new List<PhoneAssociation>();
        private UACore m_Core;
        /// <summary>
        /// Guards m_Devices and the three ID dictionaries together. AddDevice and RemoveDevice take
        /// no lock themselves, so callers must hold it for writing, directly or by upgrading a read
        /// lock.
        /// </summary>
        private ReaderWriterLock m_DevicesSyncObject = new ReaderWriterLock();

        /// <summary>
        /// Every cached device in insertion order. TraceInfo walks it and MakeClean purges it by
        /// index, so removals must go through RemoveDevice to keep the dictionaries in step.
        /// </summary>
        private List<Device> m_Devices = new List<Device>();
        /// <summary>
        /// Device lookup by ID. Each key maps to one device, so a later device with the same ID
        /// replaces the earlier one here but stays in m_Devices.
        /// </summary>
        private Dictionary<string, Device> m_DeviceIDs = new Dictionary<string, Device>();
        /// <summary>
        /// Device lookup by association ID. CleanAssociation clears entries and
        /// UpdateAssociationIdIndex writes them; a key never points at two devices at once.
        /// </summary>
        private Dictionary<string, Device> m_DeviceAssociationIDs = new Dictionary<string, Device>();
        /// <summary>
        /// Device lookup by registration URI. UpdateRegistrationId moves a key from its previous
        /// holder to the new device, so one registration URI belongs to one device.
        /// </summary>
        private Dictionary<string, Device> m_DeviceRegistrationIDs = new Dictionary<string, Device>();

        /// <summary>
        /// Live line counts per resource key, kept in concurrent dictionaries so counter updates
        /// need no device lock. Total outbound, private outbound, dialer outbound and inbound
        /// counts are kept apart. A key that was never touched reads as 0.
        /// </summary>
        ConcurrentDictionary<string, int> m_OutboundLinesCounter = new ConcurrentDictionary<string, int>();
        ConcurrentDictionary<string, int> m_OutboundPrivateLinesCounter = new ConcurrentDictionary<string, int>();
        ConcurrentDictionary<string, int> m_OutboundDialerLinesCounter = new ConcurrentDictionary<string, int>();
        ConcurrentDictionary<string, int> m_InboundLinesCounter = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Timestamps that throttle MakeClean and ResetDynamicCosts. Each method does its work only
        /// when its interval has passed since the stored time, then stores the new time.
        /// </summary>
        DateTime m_LastCleanUp = DateTime.Now;
        DateTime m_LastDynamicCostReset = DateTime.Now;

        #region Constructors

        /// <summary>
        /// Sole constructor
        /// </summary>
        public Devices(UACore core)
        {
            // The core must be stored first because the admin access lookup below reads its
            // settings.
            this.m_Core = core;
            this.m_AdminAccess = m_Core.Settings.Domain["AdminAccess"] as AdminAccess;

            // A fresh instance has no container yet, so this branch runs on construction. Wiring
            // ResourceModified here makes later resource edits push location, association and
            // admin flags into the cached devices.
            if (this.m_Resources == null)
            {
                this.m_Resources = new ResourceSettingsContainer();
                this.m_Resources.ResourceModified += new ResourceModifiedDelegate(ResourceChanged);
            }
        }

        #endregion

        #region Device cached collections management functions

        /// <summary>
        /// Appends the device and indexes it under each non-empty key it carries. An existing key
        /// is overwritten, so the newest device wins that key. Caller must hold the write lock; the
        /// list itself is not checked for duplicates.
        /// </summary>
        private void AddDevice(Device dev)
        {
            m_Devices.Add(dev);
            if (!string.IsNullOrEmpty(dev.ID))
            {
                if (m_DeviceIDs.ContainsKey(dev.ID))
                {
                    m_DeviceIDs[dev.ID] = dev;
                }
                else
                {
                    m_DeviceIDs.Add(dev.ID, dev);
                }
            }
            if (!string.IsNullOrEmpty(dev.AssociationId))
            {
                if (m_DeviceAssociationIDs.ContainsKey(dev.AssociationId))
                {
                    m_DeviceAssociationIDs[dev.AssociationId] = dev;
                }
                else
                {
                    m_DeviceAssociationIDs.Add(dev.AssociationId, dev);
                }
            }
            if (!string.IsNullOrEmpty(dev.RegistrationId))
            {
                if (m_DeviceRegistrationIDs.ContainsKey(dev.RegistrationId))
                {
                    m_DeviceRegistrationIDs[dev.RegistrationId] = dev;
                }
                else
                {
                    m_DeviceRegistrationIDs.Add(dev.RegistrationId, dev);
                }
            }
        }

        /// <summary>
        /// Unlinks the device from the list and deletes its keys from the dictionaries. The
        /// deletion is by key, so if another device had since taken one of those keys, that entry
        /// is removed too. Caller must hold the write lock.
        /// </summary>
        private void RemoveDevice(Device dev)
        {
            m_Devices.Remove(dev);
            if (!string.IsNullOrEmpty(dev.ID))
            {
                m_DeviceIDs.Remove(dev.ID);
            }
            if (!string.IsNullOrEmpty(dev.AssociationId))
            {
                m_DeviceAssociationIDs.Remove(dev.AssociationId);
            }
            if (!string.IsNullOrEmpty(dev.RegistrationId))
            {
                m_DeviceRegistrationIDs.Remove(dev.RegistrationId);
            }
        }

        /// <summary>
        /// Index-based removal used by MakeClean while it walks m_Devices, so the caller must step
        /// its index back after this call.
        /// </summary>
        private void RemoveDeviceAt(int index)
        {
            Device dev = m_Devices[index];
            RemoveDevice(dev);
        }

        #endregion

        #region Device public manegement fuctions

        /// <summary>
        /// Moves a party's active call to a copy of the device filed under newId. The copy is
        /// indexed by AddDevice, so any association or registration key it carries now points at
        /// the copy, while the original stays in the list under oldId without that call. The device
        /// counters rise only when every step, including the conversation switch and AddToCall,
        /// completes.
        /// </summary>
        public void UpdateDeviceId(string oldId, string newId, SipParty party)
        {
            bool added = false;
            UACore.Monitoring.Log($"Updating device identifier {oldId} -> {newId} for party {party.DeviceDescription}", "Devices");
            try
            {
                // Only the party's last active call moves; the method stops early, with nothing
                // changed, when that call or its conversation is missing.
                SipCall call = party.LastActive;
                if (call == null)
                {
                    UACore.Monitoring.Log("Cannot update device id due to null sip call", "Devices");
                    return;
                }
                SipConversation conv = call.Conversation;
                if (conv == null)
                {
                    UACore.Monitoring.Log("Cannot update device id due to null sip conversation", "Devices");
                    return;
                }
                Device newDevice = null;
                // The write lock covers only the cache changes. The conversation and call updates
                // below run after release, so they never hold the device lock while they call into
                // other objects.
                UACore.LockWrite(m_DevicesSyncObject, "1F801090-E586-4F3E-A31Z-EABCEF6D4316", "ZalriRex.SipServer.Devices.m_Devices");
                try
                {
                    Device dev;
                    m_DeviceIDs.TryGetValue(oldId,out dev);
                    if (dev != null)
                    {
                        dev.RemoveCall(call);
                        // The copy constructor carries the old device's state, then only the ID
                        // changes. The old device has already dropped this call, so the call ends
                        // up referenced by the copy alone.
                        newDevice = new Device(dev);
                        newDevice.ID = newId;
                        AddDevice(newDevice);
                    }
                }
                catch (Exception exc)
                {
                    UACore.Monitoring.Log(exc.ToString(), "Devices");
                }
                finally
                {
                    UACore.UnlockWrite(m_DevicesSyncObject, "1F801090-E586-4F3E-A31Z-EABCEF6D4316");
                }
                // newDevice stays null when oldId is not cached. Any exception from here on lands
                // in the outer catch and leaves added false.
                conv.ChangeDevice(call, newDevice);
                newDevice.AddToCall(call, call.ID);
                added = true;
            }
            catch (Exception exc)
            {
                UACore.Monitoring.Log(exc.ToString(), "Devices");
            }
            if (added)
            {
                // Performance counters are updated only when the AppDomain slot holds true; a
                // missing or non-boolean value reads as false. Counter failures are swallowed so
                // they cannot affect device handling.
                if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault())
                {
                    try
                    {
                        SipServer.DevicesCounter.Increment();
                        m_Core.DevicesCounter.Increment();
                    }
                    catch{}
                }
            }
        }

        /// <summary>
        /// Handler for ResourceModified. It clears the resource's dynamic cost, finds the device
        /// the resource describes, and copies the resource's location and admin flags onto it.
        /// Registering resources match devices by association and registration URI; other resources
        /// match or create a device by URI.
        /// </summary>
        private void ResourceChanged(ResourceSettings res)
        {
            Device deviceToUpdate = null;
            if(res != null)
            {
                // An edited resource restarts with no failure penalty in cost-based selection.
                res.DynamicCost = 0;
                if(res.Register)
                {
                    deviceToUpdate = GetDeviceFromAssociationId(res.AssociationId);
                    // A device holding this static association ID is taken as the starting point.
                    // Devices whose association was set dynamically from a phone are left alone.
                    if(!string.IsNullOrEmpty(res.AssociationId) && deviceToUpdate != null && !deviceToUpdate.AssociationIdIsDynamic)
                    {
                        // The association holder is registered from a different URI than the
                        // resource now names. In that case the association moves to whichever
                        // device is registered at res.Uri, if any.
                        if(deviceToUpdate.RegistrationId == null || !deviceToUpdate.RegistrationId.Equals(res.Uri))
                        {
                            // The old holder loses the association first, so the index never maps
                            // the ID to two devices. If no device is registered at res.Uri, the
                            // association stays unassigned.
                            CleanAssociation(deviceToUpdate);
                            deviceToUpdate = GetDeviceFromRegistrationId(res.Uri);
                            if(deviceToUpdate != null)
                            {
                                deviceToUpdate.AssociationId = res.AssociationId;
                                UpdateAssociationIdIndex(deviceToUpdate);
                            }
                        }
                    }
                    else
                    {
                        // No static holder was found, so the device registered at the resource URI
                        // takes the association, unless its association came from a phone.
                        deviceToUpdate = GetDeviceFromRegistrationId(res.Uri);
                        if(deviceToUpdate != null && !deviceToUpdate.AssociationIdIsDynamic)
                        {
                            deviceToUpdate.AssociationId = res.AssociationId;
                            UpdateAssociationIdIndex(deviceToUpdate);
                        }
                    }
                }
                else if(res.Uri != null)
                {
                    // Non-registering resources describe a device by URI. GetOrCreate makes it
                    // persistent and applies its own resource matching before the flags below are
                    // copied.
                    deviceToUpdate = GetOrCreate(res.Uri, null, res.UserAgent, res.ChannelId);
                    deviceToUpdate.Location = res.Location;
                }
                // Whichever device was resolved gets the resource's flags. Keep-connection is
                // forced off when the resource is an integrated softphone.
                if(deviceToUpdate != null)
                {
                    deviceToUpdate.Location = res.Location;
                    deviceToUpdate.KeepConnectionOpened = res.KeepConnectionOpened && !res.AdminIntegratedSoftphone;
                    deviceToUpdate.AdminAutoAnswer = res.AdminAutoAnswer;
                    deviceToUpdate.AdminAutoAnswerDelay = res.AdminAutoAnswerDelay;
                    deviceToUpdate.AdminIntegratedSoftphone = res.AdminIntegratedSoftphone;
                    deviceToUpdate.AdminExternal = res.AdminExternal;
                }
            }
        }

        /// <summary>
        /// Resolves the device behind a SIP request and creates a volatile one when its ID is not
        /// cached. A received request is keyed by its first Contact URI, and its From URI serves as
        /// a fallback for location and resource lookup. A sent request is keyed by the To URI, with
        /// the To user part as an alternative ID. Resource settings then fill ResourceId and the
        /// admin flags.
        /// </summary>
        public Device GetOrCreate(SipRequest request)
        {
            string id;
            string idAlt = null;
            string userAgent = string.Empty;
            string deviceHeader = null;
            bool found = false;
            Device dev = null;
            // A request without a User-Agent header leaves the agent empty, so resource settings
            // or a default can fill it later.
            IHttpHeader uaHeader = request.SipHeaders.Others["user-agent"];
            if (uaHeader != null)
            {
                userAgent = uaHeader.Value;
            }

            // The Contact URI names the sender's device for incoming requests, while outgoing
            // requests target the To device. Only the incoming case keeps the From URI for the
            // location fallback.
            if (request.IsReceived)
            {
                id = request.SipHeaders.Contact[0].Uri.CanonicalForm;
                deviceHeader = request.SipHeaders.From.Uri.CanonicalForm;
            }
            else
            {
                id = request.SipHeaders.To.Uri.CanonicalForm;
                idAlt = request.SipHeaders.To.Uri.User;
            }

            bool added = false;
            // The read lock is held for the lookup and is upgraded only when a new device has to
            // be inserted, so concurrent lookups are not blocked.
            UACore.LockRead(m_DevicesSyncObject, "1F801090-E586-4F3E-A313-EABCEF6D4316", "ZalriRex.SipServer.Devices.m_Devices");
            try
            {
                Device d;
                m_DeviceIDs.TryGetValue(id,out d);
                dev = d;
                if (dev == null)
                {
                    // Request-driven devices are volatile, which lets MakeClean drop them once
                    // they are idle and have no calls.
                    dev = new Device(id, userAgent, this);
                    dev.Volatile = true;

                    // The location comes from the resource container's match on the ID. For
                    // received requests with no match, the From URI is tried, and a non-empty
                    // result switches the later resource lookups to the From URI as well.
                    dev.Location = m_Resources.GetMatchingLocation(id);
                    if (dev.Location == null && request.IsReceived)
                    {
                        dev.Location = m_Resources.GetMatchingLocation(deviceHeader);
                        UACore.Monitoring.Log(String.Format("Location guessing: falback using from header ({0}) resulted in {1}", deviceHeader, dev.Location), "Devices");
                        if (!string.IsNullOrEmpty(dev.Location))
                        {
                            found = true;
                        }
                    }

                    // Upgrades to write only for the insertion. The outer finally still releases
                    // the original read lock after the upgrade is undone.
                    UACore.LockUpgradeToWrite(m_DevicesSyncObject, "14D200CD-9CA0-4560-816B-684347A27E37", "ZalriRex.SipServer.Devices.m_Devices");
                    AddDevice(dev);
                    added = true;
                    UACore.UnlockUpgradedWrite("14D200CD-9CA0-4560-816B-684347A27E37");
                }
                else
                {
                    // An existing device keeps its agent and only gains one when it had none. A
                    // device left without one gets a fixed default string, so the later
                    // resource-based fill-ins never apply to it.
                    if (string.IsNullOrEmpty(dev.UserAgent) && !string.IsNullOrEmpty(userAgent))
                    {
                        dev.UserAgent = userAgent;
                    }
                    if (string.IsNullOrEmpty(dev.UserAgent))
                    {
                        dev.UserAgent = "Belnolia";
                    }
                }
                // A volatile device inherits keep-connection and, if it lacks one, the agent from
                // a persistent device cached under the alternative ID. For a sent request, the
                // user part of the To URI is used as that alternative ID.
                if (!string.IsNullOrEmpty(idAlt))
                {
                    if (dev != null && dev.Volatile)
                    {
                        //If we are receiving a REGISTER, there's an alternative id (the SIP username) and another device with that idAlt is already registered,
                        // the new registration must be merged with the "alt" device, to maintain previous options
                        Device devAlt;
                        m_DeviceIDs.TryGetValue(idAlt, out devAlt);
                        if (devAlt != null && !devAlt.Volatile)
                        {
                            dev.KeepConnectionOpened = devAlt.KeepConnectionOpened && !devAlt.AdminIntegratedSoftphone;
                            if (string.IsNullOrEmpty(dev.UserAgent))
                            {
                                dev.UserAgent = devAlt.UserAgent;
                            }
                        }
                    }
                }
                if (dev != null)
                {
                    // Every resolution refreshes LastUsage, which restarts the idle timer that
                    // MakeClean compares with unusedDeviceTime.
                    dev.LastUsage = DateTime.Now;
                }
            }
            finally
            {
                UACore.UnlockRead(m_DevicesSyncObject, "1F801090-E586-4F3E-A313-EABCEF6D4316");
            }
            // Counters are touched after the lock is released and only for a device inserted by
            // this call.
            if (added)
            {
                if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault())
                {
                    try
                    {
                        SipServer.DevicesCounter.Increment();
                        m_Core.DevicesCounter.Increment();
                    }
                    catch { }
                }
            }
            // The location came from the From header, so resource settings are looked up by that
            // URI instead of the Contact URI.
            if (found)
            {
                string userRealmAuthKey;
                // The lookup with false sets ResourceId. The lookup with true picks the key the
                // admin flags come from and falls back to ResourceId when it yields nothing.
                userRealmAuthKey = m_Resources.GetResourceSettingsByDeviceId(deviceHeader, false);
                if (!string.IsNullOrEmpty(userRealmAuthKey))
                {
                    dev.ResourceId = userRealmAuthKey;
                    if (string.IsNullOrEmpty(dev.UserAgent))
                    {
                        try { dev.UserAgent = m_Resources.GetResourceSettingsByKey(userRealmAuthKey).UserAgent; }
                        catch { }
                    }
                }
                userRealmAuthKey = m_Resources.GetResourceSettingsByDeviceId(deviceHeader, true);
                if (string.IsNullOrEmpty(userRealmAuthKey))
                {
                    userRealmAuthKey = dev.ResourceId;
                }
                if (!string.IsNullOrEmpty(userRealmAuthKey))
                {
                    // Each flag read sits in its own try, so a failed lookup for one flag still
                    // lets the others be copied.
                    try { dev.AdminExternal = m_Resources.GetResourceSettingsByKey(userRealmAuthKey).AdminExternal; }
                    catch { }
                    try { dev.AdminAutoAnswer = m_Resources.GetResourceSettingsByKey(userRealmAuthKey).AdminAutoAnswer; }
                    catch { }
                    try { dev.AdminAutoAnswerDelay = m_Resources.GetResourceSettingsByKey(userRealmAuthKey).AdminAutoAnswerDelay; }
                    catch { }
                    try { dev.AdminIntegratedSoftphone = m_Resources.GetResourceSettingsByKey(userRealmAuthKey).AdminIntegratedSoftphone; }
                    catch { }
                }
            }
            else
            {
                // Same resource resolution as above, keyed by the device ID itself.
                string userRealmAuthKey = m_Resources.GetResourceSettingsByDeviceId(id, false);
                if (!string.IsNullOrEmpty(userRealmAuthKey))
                {
                    dev.ResourceId = userRealmAuthKey;
                    if (string.IsNullOrEmpty(dev.UserAgent))
                    {
                        try { dev.UserAgent = m_Resources.GetResourceSettingsByKey(userRealmAuthKey).UserAgent; }
                        catch { }
                    }
                }
                userRealmAuthKey = m_Resources.GetResourceSettingsByDeviceId(id, true);
                if (string.IsNullOrEmpty(userRealmAuthKey))
                {
                    userRealmAuthKey = dev.ResourceId;
                }
                if (!string.IsNullOrEmpty(userRealmAuthKey))
                {
                    try { dev.AdminExternal = m_Resources.GetResourceSettingsByKey(userRealmAuthKey).AdminExternal; }
                    catch { }
                    try { dev.AdminAutoAnswer = m_Resources.GetResourceSettingsByKey(userRealmAuthKey).AdminAutoAnswer; }
                    catch { }
                    try { dev.AdminAutoAnswerDelay = m_Resources.GetResourceSettingsByKey(userRealmAuthKey).AdminAutoAnswerDelay; }
                    catch { }
                    try { dev.AdminIntegratedSoftphone = m_Resources.GetResourceSettingsByKey(userRealmAuthKey).AdminIntegratedSoftphone; }
                    catch { }
                }
            }
            return dev;
        }

        /// <summary>
        /// Finds or creates a persistent device by URI, used for registrations and for
        /// non-registering resources. It then claims the registration URI and applies the first
        /// matching resource's association, location and flags. Location falls back to a container
        /// match and then to GuessLocation. A device created here also consumes a pending phone
        /// association. A null ID yields null.
        /// </summary>
        public Device GetOrCreate(string deviceId, string registrationId, string userAgent, string channelId)
        {
            if(deviceId == null)
            {
                return null;
            }
            bool continueLoop = false;
            Device dev = null;
            bool added = false;
            UACore.LockRead(m_DevicesSyncObject, "68C427D4-E498-4B2E-81CC-D075A3EAB72E", "ZalriRex.SipServer.Devices.m_Devices");
            try
            {
                Device d;
                m_DeviceIDs.TryGetValue(deviceId,out d);
                dev = d;
                if(dev == null)
                {
                    // Devices made here are not volatile, so MakeClean never purges them.
                    dev = new Device(deviceId, userAgent, this);
                    dev.Volatile = false;
                    dev.ChannelId = channelId;

                    UACore.LockUpgradeToWrite(m_DevicesSyncObject, "3EC63985-E13E-4D0E-91DC-9C6FDA9B2A75", "ZalriRex.SipServer.Devices.m_Devices");
                    AddDevice(dev);
                    continueLoop = true;
                    added = true;
                    UACore.UnlockUpgradedWrite("3EC63985-E13E-4D0E-91DC-9C6FDA9B2A75");
                }
                else
                {
                    // An existing device always takes the given channel, even null. Its agent is
                    // replaced only by a non-empty, different value.
                    dev.ChannelId = channelId;
                    if (string.IsNullOrEmpty(userAgent) == false && userAgent.Equals(dev.UserAgent) == false)
                    {
                        dev.UserAgent = userAgent;
                    }
                }
                if (dev != null)
                {
                    dev.LastUsage = DateTime.Now;
                }
            }
            finally
            {
                UACore.UnlockRead(m_DevicesSyncObject, "68C427D4-E498-4B2E-81CC-D075A3EAB72E");
            }
            if (added)
            {
                if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault())
                {
                    try
                    {
                        SipServer.DevicesCounter.Increment();
                        m_Core.DevicesCounter.Increment();
                    }
                    catch { }
                }
            }
            if (dev != null)
            {
                // Takes the registration URI from any device that held it before, so lookups by
                // registration reach this device from now on.
                UpdateRegistrationId(dev, registrationId);
                ResourceSettings[] resourcesSettings = m_Resources.GetResourcesSettings();

                // Only the first matching resource is applied; the loop breaks after it.
                foreach (ResourceSettings rs in resourcesSettings)
                {
                    bool matches;
                    if (rs.Register)
                    {
                        matches = rs.Uri.Equals(dev.RegistrationId) || (rs.Uri.StartsWith("sip:") && (rs.Uri + ":5060").Equals(dev.RegistrationId));
                    }
                    else
                    {
                        matches = rs.Uri != null && rs.Uri.Equals(dev.ID);
                    }
                    if (matches)
                    {
                        // An association set from a phone is dynamic and outranks the resource's
                        // static one. Otherwise the previous holder of this association ID is
                        // cleared before this device takes it.
                        if (!dev.AssociationIdIsDynamic)
                        {
                            CleanAssociation(rs.AssociationId);
                            dev.AssociationId = rs.AssociationId;
                            UpdateAssociationIdIndex(dev);
                        }
                        dev.KeepConnectionOpened = rs.KeepConnectionOpened && !rs.AdminIntegratedSoftphone;
                        dev.Location = rs.Location;
                        dev.ResourceId = rs.Key;
                        dev.AdminExternal = rs.AdminExternal;
                        dev.AdminAutoAnswer = rs.AdminAutoAnswer;
                        dev.AdminAutoAnswerDelay = rs.AdminAutoAnswerDelay;
                        dev.AdminIntegratedSoftphone = rs.AdminIntegratedSoftphone;
                        break;
                    }
                }
                // Location fallback order is the matched resource, then the container's location
                // match for the URI, then the nearest-address guess.
                if (string.IsNullOrEmpty(dev.Location))
                {
                    dev.Location = m_Resources.GetMatchingLocation(deviceId);
                    if (string.IsNullOrEmpty(dev.Location))
                    {
                        dev.Location = GuessLocation(deviceId);
                    }
                }
            }
            // Only newly inserted devices look for a pending phone association. An existing device
            // keeps what it already has.
            if (dev != null & added)
            {
                UACore.Lock(m_PhoneAssociations, "9E923EF3-6369-4C9E-B98D-DAC36A8C767D", "ZalriRex.SipServer.Devices.m_PhoneAssociations");
                try
                {
                    for (int i = 0; i < m_PhoneAssociations.Count; i++)
                    {
                        PhoneAssociation pa = m_PhoneAssociations[i];
                        if (pa != null && pa.Phone.Register && pa.Phone.Address != null)
                        {
                            // The phone address matches the registration URI either literally or
                            // after both are put into canonical SIP form.
                            if (pa.Phone.Address.Equals(dev.RegistrationId) || UACore.InternalGetCanonicalSipUri(pa.Phone.Address).Equals(UACore.InternalGetCanonicalSipUri(dev.RegistrationId)))
                            {
                                // Marking the association dynamic stops later static resource
                                // matches in this method and ResourceChanged from overwriting it.
                                dev.AssociationIdIsDynamic = true;
                                dev.AssociationId = pa.AssociationId;
                                UpdateAssociationIdIndex(dev);
                                dev.Location = pa.Phone.ComputedLocationId;
                                dev.KeepConnectionOpened = pa.Phone.KeepConnected && !pa.Phone.IntegratedSoftphone;
                                if (!pa.Phone.Register && !string.IsNullOrEmpty(pa.Phone.UserAgent))
                                {
                                    if (string.IsNullOrEmpty(dev.UserAgent))
                                    {
                                        dev.UserAgent = pa.Phone.UserAgent;
                                    }
                                }
                                // The pending entry is consumed, so a phone association applies to
                                // one device. Breaking right after RemoveAt keeps the loop index
                                // valid.
                                m_PhoneAssociations.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
                finally
                {
                    UACore.Unlock(m_PhoneAssociations, "9E923EF3-6369-4C9E-B98D-DAC36A8C767D");
                }
            }
            return dev;
        }

        /// <summary>
        /// Null yields null. Otherwise the association index is read under the read lock, and a
        /// missing ID also yields null.
        /// </summary>
        public Device GetDeviceFromAssociationId(string associationId)
        {
            if(associationId == null)
            {
                return null;
            }
            UACore.LockRead(m_DevicesSyncObject, "EC8045C9-4C21-479C-92AD-8CAD29E9D21D", "ZalriRex.SipServer.Devices.m_Devices");
            try
            {
                Device d;
                m_DeviceAssociationIDs.TryGetValue(associationId,out d);
                return d;
            }
            finally
            {
                UACore.UnlockRead(m_DevicesSyncObject, "EC8045C9-4C21-479C-92AD-8CAD29E9D21D");
            }
        }

        /// <summary>
        /// Null yields null. Otherwise the registration index is read under the read lock, and a
        /// missing URI also yields null.
        /// </summary>
        public Device GetDeviceFromRegistrationId(string registrationId)
        {
            if (registrationId == null)
            {
                return null;
            }
            UACore.LockRead(m_DevicesSyncObject, "96609692-4ADF-4062-90AD-5DA301B36552", "ZalriRex.SipServer.Devices.m_Devices");
            try
            {
                Device d;
                m_DeviceRegistrationIDs.TryGetValue(registrationId,out d);
                return d;
            }
            finally
            {
                UACore.UnlockRead(m_DevicesSyncObject, "96609692-4ADF-4062-90AD-5DA301B36552");
            }
        }

        /// <summary>
        /// Re-keys the device registered at registrationId to deviceId, refreshing its agent on the
        /// way. A device that already has that ID only gets the agent refresh.
        /// </summary>
        public void UpdateDeviceFromRegistration(string registrationId, string deviceId, string userAgent)
        {
            if (registrationId == null)
            {
                return;
            }
            UACore.LockRead(m_DevicesSyncObject, "7D779FF0-89F6-41AD-9BA5-8BE53E78F96E", "ZalriRex.SipServer.Devices.m_Devices");
            try
            {
                Device d;
                m_DeviceRegistrationIDs.TryGetValue(registrationId, out d);
                if (d != null)
                {
                    // The write upgrade covers both the agent update and the re-keying. Each exit
                    // path undoes it before the outer finally releases the read lock.
                    UACore.LockUpgradeToWrite(m_DevicesSyncObject, "35EFD44F-A667-43A0-91E8-E8BE387D4201", "ZalriRex.SipServer.Devices.m_Devices");

                    if (string.IsNullOrEmpty(userAgent) == false && userAgent.Equals(d.UserAgent) == false)
                    {
                        d.UserAgent = userAgent;
                    }
                    if (d.ID.Equals(deviceId))
                    {
                        UACore.UnlockUpgradedWrite("35EFD44F-A667-43A0-91E8-E8BE387D4201");
                        return;
                    }
                    // The device is unindexed under its old keys before the ID changes, then
                    // indexed again under the new one, so the old ID no longer resolves.
                    RemoveDevice(d);
                    d.ID = deviceId;
                    AddDevice(d);
                    UACore.UnlockUpgradedWrite("35EFD44F-A667-43A0-91E8-E8BE387D4201");
                }
            }
            finally
            {
                UACore.UnlockRead(m_DevicesSyncObject, "7D779FF0-89F6-41AD-9BA5-8BE53E78F96E");
            }
        }
        /// <summary>
        /// Null yields null. Otherwise the ID index is read under the read lock, and a missing ID
        /// also yields null.
        /// </summary>
        public Device GetDeviceById(string id)
        {
            if(id == null)
            {
                return null;
            }
            UACore.LockRead(m_DevicesSyncObject, "D4905B05-5B4C-40E4-BC8F-C5F1E4311ADB", "ZalriRex.SipServer.Devices.m_Devices");
            try
            {
                Device d;
                m_DeviceIDs.TryGetValue(id, out d);
                return d;
            }
            finally
            {
                UACore.UnlockRead(m_DevicesSyncObject, "D4905B05-5B4C-40E4-BC8F-C5F1E4311ADB");
            }
        }

        /// <summary>
        /// Frees an association ID from whichever device holds it, leaving that device with a null
        /// association. Null or empty IDs are ignored.
        /// </summary>
        private void CleanAssociation(string associationId)
        {
            if(string.IsNullOrEmpty(associationId))
            {
                return;
            }
            UACore.LockRead(m_DevicesSyncObject, "28527095-9549-4368-9B5F-05E0C9E36F8F", "ZalriRex.SipServer.Devices.m_Devices");
            try
            {
                Device dev;
                m_DeviceAssociationIDs.TryGetValue(associationId,out dev);
                if(dev != null)
                {
                    UACore.LockUpgradeToWrite(m_DevicesSyncObject, "3EF725C2-BBFC-47AC-A53B-4AB3EF984477", "ZalriRex.SipServer.Devices.m_Devices");
                    m_DeviceAssociationIDs.Remove(associationId);
                    dev.AssociationId = null;
                    UACore.UnlockUpgradedWrite("3EF725C2-BBFC-47AC-A53B-4AB3EF984477");
                }
            }
            finally
            {
                UACore.UnlockRead(m_DevicesSyncObject, "28527095-9549-4368-9B5F-05E0C9E36F8F");
            }
        }

        /// <summary>
        /// Frees a registration URI from its holder. The index entry is removed under the upgraded
        /// write lock, and the holder's field is then set to null.
        /// </summary>
        private void CleanRegistrationId(string registrationId)
        {
            if (string.IsNullOrEmpty(registrationId))
            {
                return;
            }
            UACore.LockRead(m_DevicesSyncObject, "FB9B3EF4-5200-4016-96E7-373449A13E8E", "ZalriRex.SipServer.Devices.m_Devices");
            try
            {
                Device dev;
                m_DeviceRegistrationIDs.TryGetValue(registrationId, out dev);
                if (dev != null)
                {
                    UACore.LockUpgradeToWrite(m_DevicesSyncObject, "498DA4F2-4F2F-4155-B096-B10E4E860475", "ZalriRex.SipServer.Devices.m_Devices");
                    m_DeviceRegistrationIDs.Remove(registrationId);
                    UACore.UnlockUpgradedWrite("498DA4F2-4F2F-4155-B096-B10E4E860475");
                    dev.RegistrationId = null;
                }
            }
            finally
            {
                UACore.UnlockRead(m_DevicesSyncObject, "FB9B3EF4-5200-4016-96E7-373449A13E8E");
            }
        }

        /// <summary>
        /// Gives newRegistrationId to dev and strips it from any earlier holder, keeping the index
        /// one-to-one. Empty values are ignored and leave dev's current registration untouched.
        /// </summary>
        private void UpdateRegistrationId(Device dev, string newRegistrationId)
        {
            if(string.IsNullOrEmpty(newRegistrationId))
            {
                return;
            }
            UACore.LockWrite(m_DevicesSyncObject, "A6493A79-FFCC-4EF6-B3FC-03C116DBBBDB", "ZalriRex.SipServer.Devices.m_Devices");
            try
            {
                Device d;
                m_DeviceRegistrationIDs.TryGetValue(newRegistrationId, out d);
                if(d != null)
                {
                    m_DeviceRegistrationIDs.Remove(newRegistrationId);
                    d.RegistrationId = null;
                }
                // Add cannot collide because any previous entry was removed just above.
                m_DeviceRegistrationIDs.Add(newRegistrationId, dev);
                dev.RegistrationId = newRegistrationId;
            }
            finally
            {
                UACore.UnlockWrite(m_DevicesSyncObject, "A6493A79-FFCC-4EF6-B3FC-03C116DBBBDB");
            }
        }

        /// <summary>
        /// Points the device's current association ID at it, replacing any earlier holder's index
        /// entry. That holder's own field is not cleared, so callers that need exclusivity call
        /// CleanAssociation first, as GetOrCreate does.
        /// </summary>
        public void UpdateAssociationIdIndex(Device dev)
        {
            if(string.IsNullOrEmpty(dev.AssociationId))
            {
                return;
            }
            UACore.LockWrite(m_DevicesSyncObject, "33C0E962-1D64-4617-A7BA-141327760F5A", "ZalriRex.SipServer.Devices.m_Devices");
            try
            {
                if (m_DeviceAssociationIDs.ContainsKey(dev.AssociationId))
                {
                    m_DeviceAssociationIDs[dev.AssociationId] = dev;
                }
                else
                {
                    m_DeviceAssociationIDs.Add(dev.AssociationId, dev);
                }
            }
            finally
            {
                UACore.UnlockWrite(m_DevicesSyncObject, "33C0E962-1D64-4617-A7BA-141327760F5A");
            }
        }

        /// <summary>
        /// Removes the device's association from the index and sets it to empty. Both empty and
        /// null count as "no association" for the checks in this class.
        /// </summary>
        public void CleanAssociation(Device dev)
        {
            if (string.IsNullOrEmpty(dev.AssociationId))
            {
                return;
            }
            UACore.LockWrite(m_DevicesSyncObject, "33C0E962-1D64-4617-A7BA-141327760F5A", "ZalriRex.SipServer.Devices.m_Devices");
            try
            {
                m_DeviceAssociationIDs.Remove(dev.AssociationId);
                dev.AssociationId = string.Empty;
            }
            finally
            {
                UACore.UnlockWrite(m_DevicesSyncObject, "33C0E962-1D64-4617-A7BA-141327760F5A");
            }
        }
        #endregion

        #region Routing related functions
        public bool IsResource(string host)
        {
            foreach (ResourceSettings setting in m_Resources.GetResourcesSettings())
            {
                foreach (ResourceSettings.ResourceRoleCfg resourceRole in setting.Roles)
                {
                    SipURI uri = new SipURI(resourceRole.Uri);
                    string hostport = String.Format("{0}:{1}", uri.Host, uri.Port > 0 ? uri.Port : uri.Secure ? 5061 : 5060);
                    if (hostport.Equals(host))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the cheapest outbound gateway for a location and carrier without a destination
        /// address. It returns null when no enabled resource qualifies, and resourceId then stays
        /// null.
        /// </summary>
        public string GetOutboundGatewayUri(string location, string carrier, out string resourceId)
        {
            return this.GetOutboundGatewayUri(location, (SipURI)null, carrier, out resourceId);
        }

        /// <summary>
        /// Scans enabled resources that handle the carrier and have a SimpleOut role, scores each
        /// one, and keeps the lowest score. It also returns the winning resource key. Errors are
        /// logged and the best choice found so far is returned.
        /// </summary>
        private string GetOutboundGatewayUri(string location, SipURI destination, string carrier, out string resourceId)
        {
            ulong minCost = UInt64.MaxValue;
            ulong currentCost;
            string configuredUri = null;
            bool locationMatches = false;
            float locationCost = 0.0F;
            resourceId = null;

            try
            {
                ResourceSettings[] list = m_Resources.GetResourcesSettings();

                for (int i = 0; i < list.Length; i++)
                {
                    bool skip = false;
                    ResourceSettings rs = list[i];
                    if (rs.Enabled && rs.HandlesCarrier(carrier))
                    {                        
                        ResourceSettings.ResourceRoleCfg res = rs.GetResourceRole(ResourceRole.SimpleOut);
                        if (res != null)
                        {
                            // The parsed URI value is cached on the role, with 0 meaning not yet
                            // computed.
                            if (res.UriValue == 0)
                            {
                                SipURI uri = new SipURI(res.Uri);
                                res.UriValue = uri.Value;
                            }
                            // A negative location cost from admin data excludes the resource. Zero
                            // and above are usable.
                            locationCost = GetCost(location, rs.Location);
                            if (locationCost >= 0)
                            {
                                currentCost = 0;
                                // Location, configured and dynamic cost form the upper 32 bits, so
                                // they outrank any load or distance term added below. Example: 2.5
                                // + 10 + 1 truncates to 13, giving 13 << 32 = 55834574848.
                                currentCost = (UInt32)(locationCost + res.Cost + rs.DynamicCost);
                                currentCost <<= 32;
                                if (destination != null)
                                {
                                    // Load balancing adds the used share of the capacity, scaled
                                    // to 100000. Example: 3 channels in use with MaxOutChannels 30
                                    // adds 300000 / 30 = 10000. Inbound channels count only when
                                    // the setting says so.
                                    if (m_Core.Settings.ResourcesLoadBalanced == true)
                                    {
                                        int chansUsed = GetOutboundChannels(rs.Key);
                                        int inChansUsed = GetInChannels(rs.Key);
                                        int totalChannels = (m_Core.Settings.ResourcesLoadBalancingIncludeInbound == true) ? inChansUsed + chansUsed : chansUsed;
                                        if (rs.MaxChannels > 0)
                                        {
                                            if (rs.MaxOutChannels > 0)
                                            {
                                                currentCost += (UInt32)((totalChannels * 100000) / rs.MaxOutChannels);
                                            }
                                            else
                                            {
                                                currentCost += (UInt32)((totalChannels * 100000) / rs.MaxChannels);
                                            }
                                        }
                                        else if (rs.MaxOutChannels > 0)
                                        {
                                            currentCost += (UInt32)((totalChannels * 100000) / rs.MaxOutChannels);
                                        }
                                        else
                                        {
                                            // Without any positive limit, the load term divides by
                                            // 9999. Example: 5 channels add 500000 / 9999 = 50.
                                            currentCost += (UInt32)((totalChannels * 100000) / 9999);
                                        }
                                        // A limit of zero or more is enforced, and a negative
                                        // limit disables that check. Example: MaxOutChannels 10
                                        // with 10 used skips the resource; MaxChannels 20 with 12
                                        // in and 8 out also skips it.
                                        if (((chansUsed >= rs.MaxOutChannels) && (rs.MaxOutChannels >= 0)) || ((totalChannels >= rs.MaxChannels) && (rs.MaxChannels >= 0)))
                                        {
                                            skip = true;
                                        }
                                    }
                                    else
                                    {
                                        // Without load balancing, the lower bits hold the numeric
                                        // distance between destination and gateway URI values, so
                                        // the nearest gateway wins among equal static costs.
                                        currentCost += (uint)Math.Abs(destination.Value - res.UriValue);
                                        int chansUsed = -1;
                                        // Outbound-only and total (in plus out) limits are checked
                                        // separately. The outbound count is read once and reused.
                                        if (rs.MaxOutChannels >= 0)
                                        {
                                            chansUsed = this.GetOutboundChannels(rs.Key);
                                            if (chansUsed >= rs.MaxOutChannels)
                                            {
                                                skip = true;
                                            }
                                        }
                                        if (rs.MaxChannels >= 0)
                                        {
                                            if (chansUsed == -1)
                                            {
                                                chansUsed = this.GetOutboundChannels(rs.Key);
                                            }
                                            int inChansUsed = this.GetInChannels(rs.Key);
                                            if ((chansUsed + inChansUsed) >= rs.MaxChannels)
                                            {
                                                skip = true;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Same load or limit handling as above, minus the distance
                                    // term, because there is no destination to measure against.
                                    if (m_Core.Settings.ResourcesLoadBalanced == true)
                                    {
                                        int chansUsed = GetOutboundChannels(rs.Key); 
                                        int inChansUsed = GetInChannels(rs.Key);
                                        int totalChannels = (m_Core.Settings.ResourcesLoadBalancingIncludeInbound == true) ? inChansUsed + chansUsed : chansUsed;
                                        if (rs.MaxChannels > 0)
                                        {
                                            if (rs.MaxOutChannels > 0)
                                            {
                                                currentCost += (UInt32)((totalChannels * 100000) / rs.MaxOutChannels);
                                            }
                                            else
                                            {
                                                currentCost += (UInt32)((totalChannels * 100000) / rs.MaxChannels);
                                            }
                                        }
                                        else if (rs.MaxOutChannels > 0)
                                        {
                                            currentCost += (UInt32)((totalChannels * 100000) / rs.MaxOutChannels);
                                        }
                                        else
                                        {
                                            currentCost += (UInt32)((totalChannels * 100000) / 9999);
                                        }
                                        if (((chansUsed >= rs.MaxOutChannels) && (rs.MaxOutChannels >= 0)) || ((totalChannels >= rs.MaxChannels) && (rs.MaxChannels >= 0)))
                                        {
                                            skip = true;
                                        }
                                    }
                                    else
                                    {
                                        int chansUsed = -1;
                                        if (rs.MaxOutChannels >= 0)
                                        {
                                            chansUsed = this.GetOutboundChannels(rs.Key);
                                            if (chansUsed >= rs.MaxOutChannels)
                                            {
                                                skip = true;
                                            }
                                        }
                                        if (rs.MaxChannels >= 0)
                                        {
                                            if (chansUsed == -1)
                                            {
                                                chansUsed = this.GetOutboundChannels(rs.Key);
                                            }
                                            int inChansUsed = this.GetInChannels(rs.Key);
                                            if ((chansUsed + inChansUsed) >= rs.MaxChannels)
                                            {
                                                skip = true;
                                            }
                                        }
                                    }
                                }
                                // Lower cost wins. On a tie, a resource in the caller's own
                                // location replaces one from elsewhere, once only. Example: equal
                                // costs in locations B then A, with caller in A, selects the A
                                // resource, and a later tied A resource does not replace it.
                                if (currentCost < minCost || (currentCost == minCost && location == rs.Location && !locationMatches))
                                {
                                    // Resources over their channel limits can still win when the
                                    // DoNotCheckMaxChannels setting is on.
                                    if (m_Core.Settings.DoNotCheckMaxChannels || !skip)
                                    {
                                        configuredUri = res.Uri;
                                        resourceId = rs.Key;
                                        minCost = currentCost;
                                        locationMatches = location == rs.Location;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UACore.Monitoring.Log(e.ToString());
            }
            return configuredUri;

        }



        /// <summary>
        /// Gateway selection by the caller's IP endpoint. The address becomes a number, and its
        /// distance to each resource's URI value breaks ties under equal static cost. With
        /// StickyResources on, static cost and load balancing are dropped, so only address distance
        /// and channel limits matter.
        /// </summary>
        private string GetOutboundGatewayUri(string location, IPEndPoint destination, string carrier, out string resourceId)
        {
            ulong minCost = UInt64.MaxValue;
            ulong currentCost;
            string configuredUri = null;
            bool locationMatches = false;
            float locationCost = 0.0F;
            resourceId = null;
            long inetAddr = 0;
            if (destination != null)
            {
                IPAddress ip = destination.Address;
                if (ip != null)
                {
                    if (ip != IPAddress.None)
                    {
                        byte[] ipBytes = ip.GetAddressBytes();
                        for (int i = 0; i < ipBytes.Length; i++)
                        {
                            inetAddr <<= 8;
                            inetAddr += ipBytes[i];
                        }
                    }
                }
            }
            ResourceSettings[] list = m_Resources.GetResourcesSettings();
            for (int i = 0; i < list.Length; i++)
            {
                bool skip = false;
                ResourceSettings rs = list[i];
                if (rs.Enabled && rs.HandlesCarrier(carrier))
                {
                    ResourceSettings.ResourceRoleCfg res = rs.GetResourceRole(ResourceRole.SimpleOut);
                    if (res != null)
                    {
                        // Here the parsed value is cached on the resource settings rather than on
                        // the role, and that value is what the distance is measured against.
                        if (rs.UriValue == 0)
                        {
                            SipURI uri = new SipURI(rs.Uri);
                            rs.UriValue = uri.Value;
                        }
                        locationCost = this.GetCost(location, rs.Location);
                        if (locationCost >= 0)
                        {
                            // With StickyResources on, the upper cost bits stay zero, so static
                            // and dynamic cost play no part.
                            currentCost = 0;
                            // dynamic cost has less weight
                            if (!m_Core.Settings.StickyResources)
                            {
                                currentCost = (UInt32)(locationCost + res.Cost + rs.DynamicCost);
                                currentCost <<= 32;
                            }

                            // The load term applies only when balancing is on and stickiness is
                            // off. Otherwise the distance and limit branch runs.
                            if (m_Core.Settings.ResourcesLoadBalanced == true && !m_Core.Settings.StickyResources)
                            {
                                int chansUsed = GetOutboundChannels(rs.Key);
                                int inChansUsed = GetInChannels(rs.Key);
                                int totalChannels = (m_Core.Settings.ResourcesLoadBalancingIncludeInbound == true) ? inChansUsed + chansUsed : chansUsed;
                                if (rs.MaxChannels > 0)
                                {
                                    if (rs.MaxOutChannels > 0)
                                    {
                                        currentCost += (UInt32)((totalChannels * 100000) / rs.MaxOutChannels);
                                    }
                                    else
                                    {
                                        currentCost += (UInt32)((totalChannels * 100000) / rs.MaxChannels);
                                    }
                                }
                                else if (rs.MaxOutChannels > 0)
                                {
                                    currentCost += (UInt32)((totalChannels * 100000) / rs.MaxOutChannels);
                                }
                                else
                                {
                                    currentCost += (UInt32)((totalChannels * 100000) / 9999);
                                }

                                if (((chansUsed >= rs.MaxOutChannels) && (rs.MaxOutChannels >= 0)) || ((totalChannels >= rs.MaxChannels) && (rs.MaxChannels >= 0)))
                                {
                                    skip = true;
                                }
                            }
                            else
                            {
                                if (inetAddr != 0)
                                {
                                    currentCost += (uint)Math.Abs(inetAddr - rs.UriValue);
                                }
                                int chansUsed = -1;
                                if (rs.MaxOutChannels >= 0)
                                {
                                    chansUsed = this.GetOutboundChannels(rs.Key);
                                    if (chansUsed >= rs.MaxOutChannels)
                                    {
                                        skip = true;
                                    }
                                }
                                if (rs.MaxChannels >= 0)
                                {
                                    if (chansUsed == -1)
                                    {
                                        chansUsed = this.GetOutboundChannels(rs.Key);
                                    }
                                    int inChansUsed = this.GetInChannels(rs.Key);
                                    if ((chansUsed + inChansUsed) >= rs.MaxChannels)
                                    {
                                        skip = true;
                                    }
                                }
                            }
                            if (currentCost < minCost || (currentCost == minCost && location == rs.Location && !locationMatches))
                            {
                                if (m_Core.Settings.DoNotCheckMaxChannels || !skip)
                                {
                                    configuredUri = res.Uri;
                                    resourceId = rs.Key;
                                    minCost = currentCost;
                                    locationMatches = location == rs.Location;
                                }
                            }
                        }
                    }
                }
            }
            return configuredUri;
        }


        /// <summary>
        /// Derives location and endpoint from the first party's call in the conversation. When any
        /// step yields nothing or throws, it falls back to selection with an empty location and no
        /// destination.
        /// </summary>
        public string GetOutboundGatewayUri(ICtiConversation conversation, string carrier, out string resourceId)
        {
            try
            {
                SipConversation conv = conversation as SipConversation;
                if (conv != null)
                {
                    if (conv.Parties.Length > 0)
                    {
                        SipParty party = conv.Parties[0] as SipParty;
                        if (party != null)
                        {
                            SipCall call = conv.GetSipCall(party);
                            if (call != null)
                            {
                                // The endpoint of the client channel that carried the call's last
                                // INVITE is the address used for the distance term.
                                IPEndPoint addr = call.LastInvite.ClientChannel.ClientEndPoint as IPEndPoint;
                                if (addr != null)
                                {
                                    return GetOutboundGatewayUri(call.Device.Location, addr, carrier, out resourceId);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UACore.Monitoring.Log(e.ToString(), "GetResourceUri");
            }
            return GetOutboundGatewayUri(string.Empty, carrier, out resourceId);
        }

        /// <summary>
        /// Cheapest resource with the given role for a location, with no destination term and no
        /// channel-limit check.
        /// </summary>
        public string GetResourceUri(ResourceRole role, string location)
        {
            return GetResourceUri(role, location, (SipURI)null);
        }
        /// <summary>
        /// Same scoring as the gateway version minus carrier filtering and channel limits. Errors
        /// are logged, and the best choice found so far is returned.
        /// </summary>
        private string GetResourceUri(ResourceRole role, string location, SipURI destination)
        {
            ulong minCost = UInt64.MaxValue;
            ulong currentCost;
            string configuredUri = null;
            bool locationMatches = false;
            float locationCost = 0.0F;
            try
            {
                ResourceSettings[] list = m_Resources.GetResourcesSettings();

                for (int i = 0; i < list.Length; i++)
                {
                    bool skip = false;
                    ResourceSettings rs = list[i];
                    if (rs.Enabled)
                    {
                        ResourceSettings.ResourceRoleCfg res = rs.GetResourceRole(role);
                        if (res != null)
                        {
                            if (res.UriValue == 0)
                            {
                                SipURI uri = new SipURI(res.Uri);
                                res.UriValue = uri.Value;
                            }
                            locationCost = this.GetCost(location, rs.Location);
                            if (locationCost >= 0)
                            {
                                // For ManipulationIn roles and in sticky mode, the static cost is
                                // not used, so the choice depends on the distance term when there
                                // is one, and otherwise on list order.
                                currentCost = 0;
                                // dynamic cost has less weight
                                if (role != ResourceRole.ManipulationIn && !m_Core.Settings.StickyResources)
                                {
                                    currentCost = (UInt32)(locationCost + res.Cost + rs.DynamicCost);
                                    currentCost <<= 32;
                                }
                                if (destination != null)
                                {
                                    // The lower bits measure how far the destination's numeric
                                    // value lies from the role URI's value.
                                    currentCost += (uint)Math.Abs(destination.Value - res.UriValue);
                                }
                                if (currentCost < minCost || (currentCost == minCost && location == rs.Location && !locationMatches))
                                {
                                    if (m_Core.Settings.DoNotCheckMaxChannels || !skip)
                                    {
                                        configuredUri = res.Uri;
                                        minCost = currentCost;
                                        locationMatches = location == rs.Location;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UACore.Monitoring.Log(e.ToString());
            }
            return configuredUri;
        }



        /// <summary>
        /// Role lookup by caller endpoint, with the same address packing and sticky/ManipulationIn
        /// rules as the gateway endpoint version. Distance is taken against the resource-level
        /// cached URI value.
        /// </summary>
        private string GetResourceUri(ResourceRole role, string location, IPEndPoint destination)
        {
            ulong minCost = UInt64.MaxValue;
            ulong currentCost;
            string configuredUri = null;
            bool locationMatches = false;
            float locationCost = 0.0F;
            long inetAddr = 0;
            if (destination != null)
            {
                IPAddress ip = destination.Address;
                if (ip != null)
                {
                    if (ip != IPAddress.None)
                    {
                        byte[] ipBytes = ip.GetAddressBytes();
                        for (int i = 0; i < ipBytes.Length; i++)
                        {
                            inetAddr <<= 8;
                            inetAddr += ipBytes[i];
                        }
                    }
                }
            }
            ResourceSettings[] list = m_Resources.GetResourcesSettings();
            for (int i = 0; i < list.Length; i++)
            {
                bool skip = false;
                ResourceSettings rs = list[i];
                if (rs.Enabled)
                {
                    ResourceSettings.ResourceRoleCfg res = rs.GetResourceRole(role);
                    if (res != null)
                    {
                        if (rs.UriValue == 0)
                        {
                            SipURI uri = new SipURI(rs.Uri);
                            rs.UriValue = uri.Value;
                        }
                        locationCost = this.GetCost(location, rs.Location);
                        if (locationCost >= 0)
                        {
                            currentCost = 0;
                            // dynamic cost has less weight
                            if (role != ResourceRole.ManipulationIn && !m_Core.Settings.StickyResources)
                            {
                                currentCost = (UInt32)(locationCost + res.Cost + rs.DynamicCost);
                                currentCost <<= 32;
                            }
                            if(inetAddr != 0)
                            {
                                currentCost += (uint)Math.Abs(inetAddr - rs.UriValue);
                            }
                            if (currentCost < minCost || (currentCost == minCost && location == rs.Location && !locationMatches))
                            {
                                if (m_Core.Settings.DoNotCheckMaxChannels || !skip)
                                {
                                    configuredUri = res.Uri;
                                    locationMatches = location == rs.Location;
                                    minCost = currentCost;
                                }
                            }
                        }
                    }
                }
            }
            return configuredUri;
        }


        /// <summary>
        /// Pure address-distance selection with no location cost. For SimpleOut roles, resources at
        /// their outbound or total channel limits are skipped unless DoNotCheckMaxChannels is set.
        /// </summary>
        private string GetResourceUri(ResourceRole role, IPAddress destination)
        {
            ulong minCost = UInt64.MaxValue;
            ulong currentCost;
            string configuredUri = null;
            long inetAddr = 0;
            if (destination != null)
            {
                IPAddress ip = destination;
                if (ip != null || ip != IPAddress.None)
                {
                    byte[] ipBytes = ip.GetAddressBytes();
                    for (int i = 0; i < ipBytes.Length; i++)
                    {
                        inetAddr <<= 8;
                        inetAddr += ipBytes[i];
                    }
                }
            }
            ResourceSettings[] list = m_Resources.GetResourcesSettings();
            for (int i = 0; i < list.Length; i++)
            {
                bool skip = false;
                ResourceSettings rs = list[i];
                if (rs.Enabled)
                {
                    ResourceSettings.ResourceRoleCfg res = rs.GetResourceRole(role);
                    if (res != null)
                    {
                        if (rs.UriValue == 0)
                        {
                            SipURI uri = new SipURI(rs.Uri);
                            rs.UriValue = uri.Value;
                        }
                        currentCost = 0;
                        if (inetAddr != 0)
                        {
                            currentCost += (uint)Math.Abs(inetAddr - rs.UriValue);
                        }
                        if (role == ResourceRole.SimpleOut)
                        {
                            if (((rs.MaxOutChannels >= 0) && (rs.MaxOutChannels <= GetOutboundChannels(rs.Key))) || ((rs.MaxChannels >= 0) && (rs.MaxChannels <= GetInChannels(rs.Key) + GetOutboundChannels(rs.Key))))
                            {
                                skip = true;
                            }
                        }
                        // Strict comparison means the first resource wins among equal distances.
                        if (currentCost < minCost)
                        {
                            if (m_Core.Settings.DoNotCheckMaxChannels || !skip)
                            {
                                configuredUri = res.Uri;
                                minCost = currentCost;
                            }
                        } 
                    }
                }
            }
            return configuredUri;
        }


        /// <summary>
        /// Resolves location and endpoint from the conversation's first party call. It falls back
        /// to role selection with an empty location when they cannot be found.
        /// </summary>
        public string GetResourceUri(ResourceRole role, ICtiConversation conversation)
        {
            try
            {
                SipConversation conv = conversation as SipConversation;
                if (conv != null)
                {
                    if (conv.Parties.Length > 0)
                    {
                        SipParty party = null;
                        try
                        {
                            party = conv.Parties[0] as SipParty;
                        }
                        catch { }
                        if (party != null)
                        {
                            SipCall call = conv.GetSipCall(party);
                            if (call != null)
                            {

                                IPEndPoint addr = call.LastInvite.ClientChannel.ClientEndPoint as IPEndPoint;
                                if (addr != null)
                                {
                                    return GetResourceUri(role, call.Device.Location, addr);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UACore.Monitoring.Log(e.ToString(), "GetResourceUri");
            }
            return GetResourceUri(role, string.Empty);
        }

        /// <summary>
        /// Uses the party's own call. It prefers the endpoint that delivered the last INVITE and
        /// otherwise the INVITE's Request-URI host when that parses as an IP address. Every failure
        /// path is logged and ends in selection with an empty location.
        /// </summary>
        public string GetResourceUri(ResourceRole role, ICtiParty ctiParty)
        {
            try
            {
                SipParty party = ctiParty as SipParty;
                if (party != null)
                {
                    SipCall call = (party.Conversation as SipConversation).GetSipCall(party);
                    if (call != null)
                    {
                        IPEndPoint addr = call.LastInvite.ClientChannel.ClientEndPoint as IPEndPoint;
                        if (addr != null)
                        {
                            try
                            { UACore.Monitoring.Log(String.Format("Getting resource with role {0} based on IP {1}", role, addr.Address), "GetResourceUri"); }
                            catch { }
                            return GetResourceUri(role, addr.Address);
                        }
                        else
                        {
                            try
                            { UACore.Monitoring.Log(String.Format("Cannot get resource with role {0} because IP endpoint is null", role), "GetResourceUri"); }
                            catch { }
                            try
                            {
                                // Parse throws on a host name, which the empty catch absorbs
                                // before the final fallback.
                                System.Net.IPAddress destination = System.Net.IPAddress.Parse(call.LastInvite.RequestLine.URI.Host);
                                return GetResourceUri(role, destination);
                            }
                            catch
                            {

                            }
                        }
                    }
                    else
                    {
                        try
                        { UACore.Monitoring.Log(String.Format("Cannot get resource with role {0} because provided call is null", role), "GetResourceUri"); }
                        catch { }
                    }
                }
                else
                {
                    try
                    { UACore.Monitoring.Log(String.Format("Cannot get resource with role {0} because provided party is null", role), "GetResourceUri"); }
                    catch { }
                }
            }
            catch (Exception e)
            {
                UACore.Monitoring.Log(e.ToString(), "GetResourceUri");
            }
            return GetResourceUri(role, string.Empty);
        }

        /// <summary>
        /// Returns the Recording role URI of the resource with this key. It is null when the key is
        /// unknown or the resource has no such role.
        /// </summary>
        public string GetRecordingUri(string resourceId)
        {
            ResourceSettings rs = m_Resources.GetResourceSettingsByKey(resourceId);
            if (rs != null)
            {
                return rs.GetResourceRole(ResourceRole.Recording)?.Uri;
            }
            return null;
        }

        /// <summary>
        /// Checks inbound capacity against the resource's inbound and total limits, each enforced
        /// only when it is zero or more. Unknown resources and resources without limits always
        /// allow the call.
        /// </summary>
        public bool IsInboundAllowed(string resourceId)
        {
            ResourceSettings rs = this.m_Resources.GetResourceSettingsByKey(resourceId);
            if (rs != null)
            {
                int chansInUsed = 0;
                if (rs.MaxInChannels >= 0)
                {
                    if (rs.MaxChannels >= 0)
                    {
                        int chansUsed = this.GetOutboundChannels(resourceId);
                        chansInUsed = this.GetInChannels(resourceId);
                        // Both limits use <=, so a count equal to the limit still passes. Example:
                        // MaxChannels 10 with 6 out and 4 in allows, and 5 in makes 11 and
                        // refuses.
                        return ((chansUsed + chansInUsed) <= rs.MaxChannels) && (chansInUsed <= rs.MaxInChannels);
                    }
                    chansInUsed = this.GetInChannels(resourceId);
                    return (chansInUsed <= rs.MaxInChannels);
                }
                else if (rs.MaxChannels >= 0)
                {
                    int chansUsed = this.GetOutboundChannels(resourceId);
                    chansInUsed = this.GetInChannels(resourceId);
                    return ((chansUsed + chansInUsed) <= rs.MaxChannels);
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Absent keys read as 0 because TryGetValue leaves the default. The same holds for the
        /// three readers below.
        /// </summary>
        private int GetOutboundChannels(string resourceId)
        {
            int counter;
            m_OutboundLinesCounter.TryGetValue(resourceId,out counter);
            return counter;
        }
        private int GetOutboundPrivateChannels(string resourceId)
        {
            int counter = 0;
            m_OutboundPrivateLinesCounter.TryGetValue(resourceId,out counter);
            return counter;
        }

        private int GetDialerOutboundChannels(string resourceId)
        {
            int counter = 0;
            m_OutboundDialerLinesCounter.TryGetValue(resourceId,out counter);
            return counter;
        }

        public int GetInChannels(string resourceId)
        {
            int counter = 0;
            m_InboundLinesCounter.TryGetValue(resourceId,out counter);
            return counter;
        }

        /// <summary>
        /// Passes a null destination, so the SipURI overload ranks by static cost alone.
        /// </summary>
        public int CurrentResourceFailed(ResourceRole role, string location)
        {
            return CurrentResourceFailed(role, location, (SipURI)null);
        }
        public int CurrentResourceFailed(ResourceRole role, string location, string deviceId)
        {
            ulong minCost = UInt64.MaxValue;
            ulong currentCost;
            ResourceSettings selectedResource = null;

            foreach (ResourceSettings rs in m_Resources.GetResourcesSettings())
            {
                if (rs.Enabled)
                {
                    ResourceSettings.ResourceRoleCfg res = rs.GetResourceRole(role);
                    if (res != null)
                    {
                        // Only the segment right after the first '@' is compared. IDs or URIs
                        // without '@' never match.
                        var deviceIdParts = deviceId.Split('@');
                        var resourceUriParts = res.Uri.Split('@');
                        if (deviceIdParts.Length >= 2 && resourceUriParts.Length>=2 && deviceIdParts[1].Equals(resourceUriParts[1]))
                        {                     
                            if (res.UriValue == 0)
                            {
                                SipURI uri = new SipURI(res.Uri);
                                res.UriValue = uri.Value;
                            }
                            float locationCost = this.GetCost(location, rs.Location);
                            if (locationCost >= 0)
                            {
                                currentCost = (UInt32)(locationCost + res.Cost + rs.DynamicCost);
                                currentCost <<= 32;
                                if (currentCost < minCost)
                                {
                                    selectedResource = rs;
                                    minCost = currentCost;
                                }
                            }
                        }
                    }
                }
            }
            if (selectedResource != null)
            {
                // The penalty grows only below the cap and only when AllowDynamicCost is on;
                // otherwise the method returns -1.
                if (selectedResource.DynamicCost < 2147483646)
                {
                    if (m_Core.Settings.AllowDynamicCost)
                    {
                        UACore.Monitoring.Log(String.Format("Increasing dynamic cost of {0}({1})", selectedResource.Uri, selectedResource.DynamicCost), "Devices");
                        // Post-increment returns the value before the increase. Example: a dynamic
                        // cost of 3 returns 3 and leaves 4, raising the resource's upper cost bits
                        // by one for later selections.
                        return selectedResource.DynamicCost++;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Locates the failing resource through the conversation's first party call endpoint. It
        /// falls back to the location-only overload when the endpoint cannot be resolved.
        /// </summary>
        public int CurrentResourceFailed(ResourceRole role, ICtiConversation conversation)
        {
            try
            {
                SipConversation conv = conversation as SipConversation;
                if (conv != null)
                {
                    if (conv.Parties.Length > 0)
                    {
                        SipParty party = conv.Parties[0] as SipParty;
                        if (party != null)
                        {
                            SipCall call = conv.GetSipCall(party);
                            if (call != null)
                            {

                                IPEndPoint addr = call.LastInvite.ClientChannel.ClientEndPoint as IPEndPoint;
                                if (addr != null)
                                {
                                    return CurrentResourceFailed(role, call.Device.Location, addr);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UACore.Monitoring.Log(e.ToString(), "CurrentResourceFailed");
            }
            return CurrentResourceFailed(role, string.Empty);
        }
        /// <summary>
        /// Picks the resource with the given role that selection would most likely have chosen,
        /// using static cost plus optional URI distance, and raises its dynamic cost so the next
        /// selection leans away from it.
        /// </summary>
        private int CurrentResourceFailed(ResourceRole role, string location, SipURI destination)
        {
            ulong minCost = UInt64.MaxValue;
            ulong currentCost;
            ResourceSettings selectedResource = null;
            float locationCost = 0.0F;
            foreach (ResourceSettings rs in m_Resources.GetResourcesSettings())
            {
                if (rs.Enabled)
                {
                    ResourceSettings.ResourceRoleCfg res = rs.GetResourceRole(role);
                    if (res != null)
                    {
                        if (res.UriValue == 0)
                        {
                            SipURI uri = new SipURI(res.Uri);
                            res.UriValue = uri.Value;
                        }

                        locationCost = this.GetCost(location, rs.Location);
                        if (locationCost >= 0)
                        {
                            currentCost = (UInt32)(locationCost + res.Cost + rs.DynamicCost);
                            currentCost <<= 32;
                            if (destination != null)
                            {
                                currentCost += (uint)Math.Abs(destination.Value - res.UriValue);
                            }
                            if (currentCost < minCost)
                            {
                                selectedResource = rs;
                                minCost = currentCost;
                            }
                        }
                    }
                }
            }
            if (selectedResource != null)
            {
                if (selectedResource.DynamicCost < 2147483646)
                {
                    if (m_Core.Settings.AllowDynamicCost)
                    {
                        UACore.Monitoring.Log(String.Format("Increasing dynamic cost of {0}({1})", selectedResource.Uri, selectedResource.DynamicCost), "Devices");
                        return selectedResource.DynamicCost++;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Endpoint-based variant: the address is packed big-endian as in the selection methods,
        /// and its distance is added below the static cost to find the resource to penalise.
        /// </summary>
        private int CurrentResourceFailed(ResourceRole role, string location, IPEndPoint destination)
        {
            ulong minCost = UInt64.MaxValue;
            ulong currentCost;
            ResourceSettings selectedResource = null;
            long inetAddr = 0;
            if (destination != null)
            {
                IPAddress ip = destination.Address;
                if (ip != null || ip != IPAddress.None)
                {
                    byte[] ipBytes = ip.GetAddressBytes();
                    for (int i = 0; i < ipBytes.Length; i++)
                    {
                        inetAddr <<= 8;
                        inetAddr += ipBytes[i];
                    }
                }
            }
            float locationCost = 0.0F;
            foreach (ResourceSettings rs in m_Resources.GetResourcesSettings())
            {
                if (rs.Enabled)
                {
                    ResourceSettings.ResourceRoleCfg res = rs.GetResourceRole(role);
                    if (res != null)
                    {
                        if (rs.UriValue == 0)
                        {
                            SipURI uri = new SipURI(rs.Uri);
                            rs.UriValue = uri.Value;
                        }

                        locationCost = this.GetCost(location, rs.Location);
                        if (locationCost >= 0)
                        {
                            currentCost = (UInt32)(locationCost + res.Cost + rs.DynamicCost);
                            currentCost <<= 32;
                            if (inetAddr != 0)
                            {
                                currentCost += (uint)Math.Abs(inetAddr - res.UriValue);
                            }
                            if (currentCost < minCost)
                            {
                                selectedResource = rs;
                                minCost = currentCost;
                            }
                        }
                    }
                }
            }
            if (selectedResource != null)
            {
                if (selectedResource.DynamicCost < 2147483646)
                {
                    if (m_Core.Settings.AllowDynamicCost)
                    {
                        UACore.Monitoring.Log(String.Format("Increasing dynamic cost of {0}({1})", selectedResource.Uri, selectedResource.DynamicCost), "Devices");
                        return selectedResource.DynamicCost++;
                    }
                }
            }
            return -1;
        }
        #endregion

        #region Locations related functions
        // This function compares the deviceuri to the URIs of all ressources to guess the location 
        // It is based on the theory that EPABX whill connect in the same segment than the PBX itself and that the telsets 
        // are connected on the same physical segment than the EPABX or directly without passing by public patforms.
        // This guess will not work if the he d evices are within the same rang in diferent locations
        private string GuessLocation(string deviceuri)
        {
            SipURI device = new SipURI(deviceuri);
            string location = null;
            Int64 minDiff = Int64.MaxValue;
            foreach (ResourceSettings setting in m_Resources.GetResourcesSettings())
            {
                if (!string.IsNullOrEmpty(setting.Location))
                {
                    SipURI uri = new SipURI(setting.Uri);
                    // The resource whose URI value is numerically closest to the device's wins,
                    // and ties keep the first one. Resources without a location are ignored, and
                    // null is returned when none has one.
                    Int64 diff = Math.Abs(uri.Value - device.Value);
                    if (diff < minDiff)
                    {
                        minDiff = diff;
                        location = setting.Location;
                    }
                }
            }
            return location;
        }
        #endregion

        #region Business data functions
        /// <summary>
        /// Delegates directly to the admin access lookup by station code.
        /// </summary>
        public Phone GetPhone(string stationShortCode)
        {
            return m_AdminAccess.GetPhoneByCode(stationShortCode);
        }
        /// <summary>
        /// Location-to-location cost from admin data. A failed lookup is logged and counts as cost
        /// 0, which callers treat as a usable, free location.
        /// </summary>
        private float GetCost(string from, string to)
        {
            try
            {
                return m_AdminAccess.GetLocationCost(from, to);
            }
            catch (Exception exc)
            {
                UACore.Monitoring.Log(exc.ToString(), "Devices");
            }
            return 0.0F;
        }
        /// <summary>
        /// Renders every cached device as an HTML table row under the read lock, with text fields
        /// HTML-encoded.
        /// </summary>
        public string TraceInfo
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<TABLE><TR><TH>Id</TH><TH>Keep connection</TH><TH>Location</TH><TH>Association</TH><TH>Registration</TH><TH>User agent</TH><TH>Calls</TH><TH>AdminExternal</TH><TH>External</TH><TH>AutoAnswer</TH><TH>ResourceId</TH></TR>");
                UACore.LockRead(m_DevicesSyncObject, "66A9C44D-B95E-473F-A8CB-1F7DFA18A515", "ZalriRex.SipServer.Devices.m_Devices");
                try
                {
                    int count = m_Devices.Count;
                    for (int i = 0; i < count; i++)
                    {
                        Device d = m_Devices[i];
                        // Placeholders are out of order so the columns line up with the header:
                        // the Association column shows {5}, the AssociationId, and the
                        // Registration column shows {3}, the RegistrationId.
                        sb.AppendFormat("<TR><TD>{0}</TD><TD>{1}</TD><TD>{2}</TD><TD>{5}</TD><TD>{3}</TD><TD>{4}</TD><TD>{6}</TD><TD>{7}</TD><TD>{8}</TD><TD>{9}</TD><TD>{10}</TD></TR>",
                            WebUtility.HtmlEncode(m_Devices[i].ID), d.KeepConnectionOpened, WebUtility.HtmlEncode(d.Location), WebUtility.HtmlEncode(d.RegistrationId), WebUtility.HtmlEncode(d.UserAgent), WebUtility.HtmlEncode(d.AssociationId), d.Calls.Length, d.AdminExternal, d.ExternalLine, d.AutoAnswer, WebUtility.HtmlEncode(d.ResourceId));
                    }
                }
                finally
                {
                    UACore.UnlockRead(m_DevicesSyncObject, "66A9C44D-B95E-473F-A8CB-1F7DFA18A515");
                }
                sb.Append("</TABLE>");
                return sb.ToString();
            }
        }

        /// <summary>
        /// HTML table of each enabled resource that has roles, sorted by key, with current line
        /// counts next to its configured maximums. The counters are concurrent, so no device lock
        /// is taken.
        /// </summary>
        public string LinesUsageTraceInfo
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<TABLE>\r\n                    ");
                sb.Append(@"<TR><TH rowspan=""2"">Id</TH><TH rowspan=""2"">Uri</TH><TH rowspan=""2"">Location</TH><TH colspan=""3"">Current lines usage</TH><TH colspan=""3"">Configured maximums</TH></TR>");
                sb.Append("\r\n                    <TR><TH>Inbound</TH><TH>Out(dialer)</TH><TH>Total</TH><TH>Inbound</TH><TH>Outbound</TH><TH>Total</TH></TR>");
                foreach (ResourceSettings resourceSettings in m_Resources.GetResourcesSettings().OrderBy(r => r.Key).ToArray())
                {
                    if (resourceSettings.Enabled && (resourceSettings.Roles != null) && (resourceSettings.Roles.Length > 0))
                    {
                        int chansIn = GetInChannels(resourceSettings.Key);
                        int chansOut = GetOutboundChannels(resourceSettings.Key);
                        int chansOutDialer = GetDialerOutboundChannels(resourceSettings.Key);
                        // The Out column shows total outbound with the dialer share in
                        // parentheses. Total is inbound plus total outbound. Example: 2 in and 5
                        // out, 3 of them dialer, prints "5(3)" and 7.
                        sb.AppendFormat("<TR><TD>{0}</TD><TD>{1}</TD><TD>{2}</TD><TD>{3}</TD><TD>{4}({5})</TD><TD>{6}</TD><TD>{7}</TD><TD>{8}</TD><TD>{9}</TD></TR>", 
                            WebUtility.HtmlEncode(resourceSettings.Key), WebUtility.HtmlEncode(resourceSettings.Uri), WebUtility.HtmlEncode(resourceSettings.Location),
                            chansIn, chansOut, chansOutDialer, chansIn + chansOut, resourceSettings.MaxInChannels, resourceSettings.MaxOutChannels, resourceSettings.MaxChannels
                            );
                    }
                }
                sb.Append("</TABLE>");
                return sb.ToString();
            }
        }
        #endregion

        #region Maintanance functions

        /// <summary>
        /// Sums private outbound lines across enabled SimpleOut resources in exactly this location,
        /// matched by string equality.
        /// </summary>
        public int GetOutboundPrivateLines(string location)
        {
            int lines = 0;
            foreach (ResourceSettings setting in m_Resources.GetResourcesSettings())
            {
                if (setting.Enabled)
                {
                    if (setting.Location == location)
                    {
                        if (setting.GetResourceRole(ResourceRole.SimpleOut) != null)
                        {
                            lines += GetOutboundPrivateChannels(setting.Key);
                        }
                    }
                }
            }
            return lines;
        }

        /// <summary>
        /// Like GetOutboundPrivateLines, but every enabled resource in the location also adds its
        /// inbound lines, whether or not it has a SimpleOut role.
        /// </summary>
        public int GetPrivateLines(string location)
        {
            int lines = 0;
            foreach (ResourceSettings setting in m_Resources.GetResourcesSettings())
            {
                if (setting.Enabled)
                {
                    if (setting.Location == location)
                    {
                        if (setting.GetResourceRole(ResourceRole.SimpleOut) != null)
                        {
                            lines += GetOutboundPrivateChannels(setting.Key);
                        }
                        lines += GetInChannels(setting.Key);
                    }
                }
            }
            return lines;
        }

        /// <summary>
        /// Purges volatile devices idle longer than unusedDeviceTime seconds that have no calls.
        /// The purge runs only when more than cleanupDelay seconds have passed since the previous
        /// one.
        /// </summary>
        public void MakeClean(int cleanupDelay, int unusedDeviceTime)
        {
            DateTime now = DateTime.Now;
            // The timestamp is stored before the purge starts, so an exception during the sweep
            // still postpones the next attempt by a full delay.
            if (now.Subtract(m_LastCleanUp).TotalSeconds > cleanupDelay)
            {
                m_LastCleanUp = now;
                int removedDevices = 0;
                UACore.LockWrite(m_DevicesSyncObject, "37046D34-59E4-40A8-A488-10E150BA121D", "ZalriRex.SipServer.Devices.m_Devices");
                try
                {
                    for (int i = 0; i < m_Devices.Count; i++)
                    {
                        if (m_Devices[i].Volatile)//Device is volatile
                        {
                            if (now.Subtract(m_Devices[i].LastUsage).TotalSeconds > unusedDeviceTime)//Device has not registered nor been used recently
                            {
                                if (m_Devices[i].Calls.Length == 0)//Device has no active call
                                {
                                    RemoveDeviceAt(i);
                                    // RemoveDeviceAt shifts later devices down by one, so the
                                    // index steps back to visit the device that moved into this
                                    // slot.
                                    i--;//Rewind the loop 1 step back
                                    removedDevices++;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    UACore.UnlockWrite(m_DevicesSyncObject, "37046D34-59E4-40A8-A488-10E150BA121D");
                }
                // Counters drop once per removed device, after the write lock is released.
                if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool?).GetValueOrDefault())
                {
                    for (int i = 0; i < removedDevices; i++)
                    {
                        SipServer.DevicesCounter.Decrement();
                        m_Core.DevicesCounter.Decrement();
                    }
                }
            }
        }

        /// <summary>
        /// Clears the failure penalty on every resource once per interval. Any exception is
        /// swallowed, so a failed reset simply waits for the next call.
        /// </summary>
        public void ResetDynamicCosts(int dynamicCostResetInterval)
        {
            try
            {
                DateTime now = DateTime.Now;
                if (now.Subtract(m_LastDynamicCostReset).TotalSeconds > dynamicCostResetInterval)
                {
                    m_LastDynamicCostReset = now;
                    UACore.Monitoring.Log("Resetting resources dynamic costs", "Devices", MonitoringLevel.Info);
                    foreach (ResourceSettings resourceSetting in m_Resources.GetResourcesSettings())
                    {
                        resourceSetting.DynamicCost = 0;
                    }
                }
            }
            catch{}
        }

        #endregion


        /// <summary>
        /// Records a pending phone association under the list lock. An entry with the same
        /// association ID takes the new phone; otherwise an entry for the same phone takes the new
        /// ID; otherwise a new entry is appended. The scan stops at the first entry that matches
        /// either rule.
        /// </summary>
        public void AddPhoneAssociationId(Phone phone, string associationId)
        {
            UACore.Lock(m_PhoneAssociations, "FA95512B-FFBA-4FD7-83C7-B0850CBF3756", "ZalriRex.SipServer.Devices.m_PhoneAssociations");
            try
            {
                for (int i = 0; i < m_PhoneAssociations.Count; i++)
                {
                    PhoneAssociation pa = m_PhoneAssociations[i];
                    if (pa != null)
                    {
                        if (pa.AssociationId != null && pa.AssociationId.Equals(associationId))
                        {
                            pa.Phone = phone;
                            return;
                        }
                        else if (pa.Phone != null && pa.Phone.Id.Equals(phone.Id))
                        {
                            pa.AssociationId = associationId;
                            return;
                        }
                    }
                }
                m_PhoneAssociations.Add(new PhoneAssociation(phone, associationId));
            }
            finally
            {
                UACore.Unlock(m_PhoneAssociations, "FA95512B-FFBA-4FD7-83C7-B0850CBF3756");
            }
        }

        /// <summary>
        /// Drops every pending entry with this association ID. The index steps back after each
        /// RemoveAt, so adjacent matches are not skipped.
        /// </summary>
        public void RemovePhoneAssociationId(string associationId)
        {
            UACore.Lock(m_PhoneAssociations, "CFEF7CEF-A0E9-4188-BFD6-A373BCE4136D", "ZalriRex.SipServer.Devices.m_PhoneAssociations");
            try
            {
                for (int i = 0; i < m_PhoneAssociations.Count; i++)
                {
                    PhoneAssociation pa = m_PhoneAssociations[i];
                    if (pa != null && pa.AssociationId != null && pa.AssociationId.Equals(associationId))
                    {
                        m_PhoneAssociations.RemoveAt(i);
                        i--;
                    }
                }
            }
            finally
            {
                UACore.Unlock(m_PhoneAssociations, "CFEF7CEF-A0E9-4188-BFD6-A373BCE4136D");
            }
        }

        /// <summary>
        /// This function verifies if a given uri is used in at least one resource role
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public bool IsGatewayRelated(string address)
        {
            foreach (ResourceSettings setting in m_Resources.GetResourcesSettings())
            {
                if (setting.Enabled)
                {
                    // Only the SimpleOut role of enabled resources is tested, using that role's
                    // URI regular expression.
                    ResourceSettings.ResourceRoleCfg role = setting.GetResourceRole(ResourceRole.SimpleOut);
                    if (role != null)
                    {
                        if (role.UriRegex.IsMatch(address))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The three phone notifications pass straight to the resource container, which owns
        /// phone-derived settings.
        /// </summary>
        public void PhoneAdded(Phone phone)
        {
            m_Resources.PhoneAdded(phone);
        }
        public void PhoneUpdated(Phone phone)
        {
            m_Resources.PhoneChanged(phone);
        }
        public void PhoneDeleted(Phone phone)
        {
            m_Resources.PhoneDeleted(phone);
        }

        /// <summary>
        /// Resource notifications pass straight to the container, which may in turn raise
        /// ResourceModified and so call ResourceChanged.
        /// </summary>
        public void ResourceAdded(Resource res)
        {
            m_Resources.ResourceAdded(res);
        }
        public void ResourceUpdated(Resource res)
        {
            m_Resources.ResourceChanged(res);
        }
        public void ResourceDeleted(Resource res)
        {
            m_Resources.ResourceDeleted(res);
        }

        /// <summary>
        /// Adjusts the line counters of the device's resource. External-line devices change
        /// outbound totals by toAdd, together with the dialer or private share. Other devices
        /// change inbound by toAddIn. A device without ResourceId changes nothing.
        /// </summary>
        public void ModifyOutboundChannelCounter(Device dev, int toAdd, int toAddIn)
        {
            if (dev.ResourceId != null)
            {
                if (dev.ExternalLine)
                {
                    if (dev.DialerRequest)
                    {
                        bool mayAdd = true;
                        // For flagged dialer requests, only decrements are counted, so the line is
                        // not counted a second time when it is entered.
                        if (dev.DialerRequestFlagged)
                        {
                            //If entering and the dynamic was flagged -> no increment
                            mayAdd = (toAdd < 0);
                        }
                        if (mayAdd)
                        {
                            // AddOrUpdate starts an absent key at toAdd and otherwise adds to it
                            // atomically. Example: 3 with toAdd -1 becomes 2, and the returned
                            // total is what gets logged.
                            int newCount = m_OutboundLinesCounter.AddOrUpdate(dev.ResourceId, str => toAdd, (str, oldValue) => toAdd + oldValue);
                            m_OutboundDialerLinesCounter.AddOrUpdate(dev.ResourceId, str => toAdd, (str, oldValue) => toAdd + oldValue);
                            UACore.Monitoring.Log(String.Format("{0} -> {1}", dev.ResourceId, newCount), "LinesCounter");
                        }
                    }
                    else
                    {
                        int newCount = m_OutboundLinesCounter.AddOrUpdate(dev.ResourceId, str => toAdd, (str, oldValue) => toAdd + oldValue);
                        m_OutboundPrivateLinesCounter.AddOrUpdate(dev.ResourceId, str => toAdd, (str, oldValue) => toAdd + oldValue);
                        UACore.Monitoring.Log(String.Format("{0} -> {1}", dev.ResourceId, newCount), "LinesCounter");
                    }
                }
                else
                {
                    // Only toAddIn applies on this path; toAdd is not used for internal devices.
                    m_InboundLinesCounter.AddOrUpdate(dev.ResourceId, str => toAddIn, (str, oldValue) => toAddIn + oldValue);
                }
            }
        }

        /// <summary>
        /// Changes the total and dialer outbound counts of a resource by toAdd. It returns the new
        /// total, or -1 when resourceId is null.
        /// </summary>
        public int ModifyOutboundChannelCounter(string resourceId, int toAdd, int toAddIn)
        {
            int newCount = -1;
            if (resourceId != null)
            {
                newCount = m_OutboundLinesCounter.AddOrUpdate(resourceId, str => toAdd, (str, oldValue) => toAdd + oldValue);
                m_OutboundDialerLinesCounter.AddOrUpdate(resourceId, str => toAdd, (str, oldValue) => toAdd + oldValue);
                UACore.Monitoring.Log(String.Format("{0} -> {1}", resourceId, newCount), "LinesCounter");
            }
            return newCount;
        }
    }
}
