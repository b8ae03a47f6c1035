/*
 * Implements a SIP registrar that stores, for each address of record (the canonical To URI), a
 * registration holding contact bindings that expire. ProcessRegistrationRequest edits a clone of
 * the stored registration, checks each Contact and asks the CTI controllers for approval, then
 * commits the result into m_Registrations and rebuilds the m_Bindings list that is sorted by
 * expiry. The device store and the controllers are told about each add, update and removal. A
 * static thread, started by the static constructor, calls VerifyExpiration on every constructed
 * registrar after each one-second wait, and that call drops bindings that have passed their expiry
 * from the front of m_Bindings. m_Registrations and m_GruusByKeys are only touched between
 * UACore.Lock and UACore.Unlock calls.
 */
using System;
using System.Text;
using System.Threading;

using System.Security.Principal;
using System.Security;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic ;

using ZalriRex.ApplicationServer ;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Tools.Diagnostics;
using ZalriRex.Tools.Threading;

namespace ZalriRex.SipServer
{
	public class SipRegistrar : IRegistrationHandler, IEnumerable
	{
        /// <summary>
        /// Adds this instance to the static list that the verifier thread walks; the list is locked
        /// because Verify iterates it on another thread.
        /// </summary>
        public SipRegistrar(UACore core)
		{
			this.m_Core = core ;
            UACore.Lock(m_Registrars, "E07B8D7C-558D-418C-9B13-E468633C262B", "ZalriRex.SipServer.SipRegistrar.m_Registrars");
            try
            {
                SipRegistrar.m_Registrars.Add(this);
            }            
            finally
            {
                UACore.Unlock(m_Registrars, "E07B8D7C-558D-418C-9B13-E468633C262B");
            }		
		}

		/// <summary>
		/// Creates the list before starting the thread, because Verify reads m_Registrars as soon
		/// as it runs.
		/// </summary>
		static SipRegistrar()
		{
			m_Registrars = new List<SipRegistrar>();
			m_VerifierThread = new ControlledThread(new ControlledThreadStart(Verify),"Registrar expiration verifier");
			m_VerifierThread.Start();
		}

		/// <summary>
		/// Builds an outgoing REGISTER for the given URI. An empty method parameter is set to
		/// REGISTER on the caller's URI object itself. The channel flag passed to GetBestChannel is
		/// true when the transport is absent or equals "udp" in any case. To is copied from From,
		/// so both carry the target's host and port. The first Contact must exist, because its host
		/// is replaced by the configured outgoing host name.
		/// </summary>
		public static SipRequest GetRegistrationRequest(SipURI uri, SipServerSettings serverSettings, UACore core)
		{
            if (string.IsNullOrEmpty(uri.Parameters.Method))
            {
                uri.Parameters.Method = SipRequest.Method.REGISTER.ToString();
            }
			SipRequest request = SipRequest.FromUri(uri,serverSettings,core.GetBestChannel(uri, null == uri.Parameters.Transport || uri.Parameters.Transport.Equals("udp", StringComparison.OrdinalIgnoreCase)),core.DefaultOriginator);
			request.SipHeaders.From.Uri.Host = uri.Host ;
			request.SipHeaders.From.Uri.Port = uri.Port ;
			request.SipHeaders.To = new ToHeader(request.SipHeaders.From.Uri) ;

            request.SipHeaders.Contact[0].Uri.Host = serverSettings.FredOutgoingHostName;

			return request ;
		}

		/// <summary>
		/// Loops for as long as owner.Wait(1000) returns true. Any exception in a pass is
		/// swallowed, so one failing registrar does not end the thread, and the next pass retries.
		/// </summary>
		private static void Verify(ControlledThread owner)
		{
			while(owner.Wait(1000))
			{
				try
				{
                    UACore.Lock(m_Registrars, "96E35C55-AC85-4F84-9117-317145773EF1", "ZalriRex.SipServer.SipRegistrar.m_Registrars");
                    try
                    {
                        for (int i = 0; i < m_Registrars.Count; ++i)
                        {
                            ((SipRegistrar)SipRegistrar.m_Registrars[i]).VerifyExpiration();
                        }
                    }
                    finally
                    {
                        UACore.Unlock(m_Registrars, "96E35C55-AC85-4F84-9117-317145773EF1");
                    }
				}			
				catch
				{
				}
			}
		}

		public SipResponse ProcessRegistrationRequest(SipRequest request)
		{
			// Requests are handled one at a time, so each clone is taken from the latest stored
			// registration.
			lock (m_RequestLock)
			{
            // The disabled check comes before any state is read, so a disabled registrar answers
            // 500 and stores nothing.
            if (m_Core.Settings.RegisterDisabled)
                return new SipResponse(request, new SipResponse.ResponseStatus(500, "Server error"));

			SipResponse response = null ;

            SortedList<string, GruuData> gruuDatasToAdd = new SortedList<string, GruuData>();

			bool validDomain = m_Core.Settings.IsValidDomain(request.RequestLine.URI.Host) ;

			// The canonical To URI is the key into m_Registrations, so To URIs that differ only in
			// a non-canonical form share one registration.
			string AoR = request.SipHeaders.To.Uri.CanonicalForm ;

			// All edits go to this copy (empty for a new AoR, a clone otherwise), so each early
			// 400, 423 or 500 return leaves the stored registration unchanged.
			SipRegistration registration = new SipRegistration(AoR) ;
            UACore.Lock(m_Registrations, "14BDCE65-C027-4E59-B703-431EA19E414F", "ZalriRex.SipServer.SipRegistrar.m_Registrations");
            try
            {
                if (m_Registrations.ContainsKey(AoR))
                {
                    
                    registration = m_Registrations[AoR].Clone() as SipRegistration;
                }
            }
            finally
            {
                UACore.Unlock(m_Registrations, "14BDCE65-C027-4E59-B703-431EA19E414F");
            }

			// The first pass handles a "*" contact. A star is accepted only when it is the sole
			// contact, its expires parameter is empty or 0, and the Expires header is 0; otherwise
			// the answer is 400.
			if ((request.SipHeaders.Contact != null) && (request.SipHeaders.Contact.Count > 0))
			{
				for (int i = 0; i < request.SipHeaders.Contact.Count; ++i)
				{
					if (request.SipHeaders.Contact[i].IsStar)
					{
						if ((!string.IsNullOrEmpty(request.SipHeaders.Contact[i].Parameters.Expires) && (0 != int.Parse(request.SipHeaders.Contact[i].Parameters.Expires))) || (request.SipHeaders.Contact.Count > 1) || (request.SipHeaders.Expires != 0))
						{
							response = new SipResponse(request, new SipResponse.ResponseStatus(400, "Invalid request"));
							return response;
						}

						// Clears every binding for a star. A binding is dropped when the request
						// has a different Call-ID or a higher CSeq than the binding last saw; the
						// same Call-ID with an equal or lower CSeq returns 500. Bindings and
						// StrBindings are parallel lists removed at the same index, and --j
						// re-reads the slot that RemoveAt shifted.
						for (int j = 0; j < registration.Bindings.Count; ++j)
						{
							if (registration.Bindings[j].m_LastCallID != request.SipHeaders.CallID.ToString() || (registration.Bindings[j].m_LastCSeq < request.SipHeaders.CSeq.Sequence))
							{
								registration.Bindings.RemoveAt(j);
								registration.StrBindings.RemoveAt(j);
								--j;
							}
							else
							{
								return new SipResponse(request, new SipResponse.ResponseStatus(500, "Server error"));
							}
						}
					}
				}
				// The second pass works out the expiry for each contact and applies it.
				for (int i = 0; i < request.SipHeaders.Contact.Count; ++i)
				{
					int expires = request.SipHeaders.Expires;

					// A negative header value is treated as absent and replaced by the configured
					// default.
					if (expires < 0)
					{
						expires = m_Core.Settings.DefaultRegistrarExpiration;
					}

					string expiresHeader = request.SipHeaders.Contact[i].Parameters.Expires;
					// A contact's expires parameter overrides the header. An unparsable parameter
					// is ignored, so the header or default value stands.
					if (!String.IsNullOrEmpty(expiresHeader))
					{
						try
						{
							expires = int.Parse(expiresHeader);
						}
						catch
						{}
					}

					// Only intervals from 1 to 3599 seconds can be too short. Example: with a
					// minimum of 600, an expiry of 300 gets 423 with Min-Expires 600. With a
					// minimum of 7200, an expiry of 5000 passes because it is not below 3600. Zero
					// (removal) is never rejected.
					if ((0 < expires) && (expires < 3600) && (expires < m_Core.Settings.MinRegistrarExpiration))
					{
						response = new SipResponse(request, new SipResponse.ResponseStatus(423, "Interval too brief"));
						response.SipHeaders.Others.Add("Min-Expires", m_Core.Settings.MinRegistrarExpiration.ToString());                        
						return response;
					}

					// A forced expiration replaces every nonzero expiry. With a deviation, the
					// value is drawn by Random.Next, whose upper bound is exclusive. Example:
					// force 3600, deviation 300, minimum 600 gives Next(3300, 3900), so 3300 to
					// 3899. If force minus deviation falls below the minimum, the minimum becomes
					// the lower bound: force 600, deviation 300, minimum 500 gives Next(500, 900).
					if (m_Core.Settings.ForceRegistrarExpiration > 0 && 0 != expires)
					{
						if (m_Core.Settings.RegistrarExpirationDeviation > 0)
						{
							System.Random random = new System.Random();
							expires = random.Next(
							    (m_Core.Settings.ForceRegistrarExpiration - m_Core.Settings.RegistrarExpirationDeviation) < m_Core.Settings.MinRegistrarExpiration ? m_Core.Settings.MinRegistrarExpiration : m_Core.Settings.ForceRegistrarExpiration - m_Core.Settings.RegistrarExpirationDeviation, m_Core.Settings.ForceRegistrarExpiration + m_Core.Settings.RegistrarExpirationDeviation);
						}
						else
						{
							expires = m_Core.Settings.ForceRegistrarExpiration ;
						}
					}

					string instanceId = request.SipHeaders.Contact[i].Parameters.InstanceID;

                    instanceId = null;
					if (!string.IsNullOrEmpty(instanceId))
					{
						if (AoR.Equals(request.SipHeaders.Contact[i].Uri.CanonicalForm))
						{
							response = new SipResponse(request, new SipResponse.ResponseStatus(403, "Circular reference"));
							return response;
						}

						GruuData gruuData = GetGruuDataCopy(AoR, instanceId);
                        
						if (null == gruuData || null == gruuData.PublicGruu)
						{
							gruuData = new GruuData(AoR, instanceId, request.SipHeaders.CallID.ToString(), request.SipHeaders.Contact[i].Uri.CanonicalForm);
							gruuData.GeneratePublicGruu();
						}

						if (null != gruuData && (null != gruuData.Contact))
						{
							if(!gruuData.LastCallId.Equals(request.SipHeaders.CallID.Value))
								gruuData.TempGruu.Clear() ;
						}

						if (null == gruuData)
						{
							gruuData = new GruuData(AoR, instanceId, request.SipHeaders.CallID.Value, request.SipHeaders.Contact[i].Uri.CanonicalForm);
							gruuData.GenerateTempGruu();
						}
						else
						{
							gruuData.GenerateTempGruu();
						}

						if (null != gruuData)
						{
                            gruuDatasToAdd.Add(gruuData.Key, gruuData);
						}
					}

					// Looks for an existing binding whose address compares equal to the contact
					// URI, and stops at the first match.
					bool binded = false;
					for (int j = 0; j < registration.Bindings.Count; ++j)
					{
						if (registration.Bindings[j].m_Address.CompareTo(request.SipHeaders.Contact[i].Uri) == 0)
						{
							binded = true ;
							// Uses the same Call-ID/CSeq rule as the star case. A newer request
							// with expiry 0 removes the binding from both parallel lists, a newer
							// request with another value refreshes it, and a stale request returns
							// 500.
							if (registration.Bindings[j].m_LastCallID != request.SipHeaders.CallID.ToString() || (registration.Bindings[j].m_LastCSeq < request.SipHeaders.CSeq.Sequence))
							{
								if (0 == expires)
								{
									registration.Bindings.RemoveAt(j);
									registration.StrBindings.RemoveAt(j);
									break;
								}
								else
								{
									registration.Bindings[j].Update(request.SipHeaders.CallID.ToString(), request.SipHeaders.CSeq.Sequence, expires);
									break;
								}
							}
							else
							{
								return new SipResponse(request, new SipResponse.ResponseStatus(500, "Server error"));
							}                            
						}
					}
					// An unmatched, non-star contact becomes a new binding appended at the end, so
					// the last StrBindings entry is the most recently added contact. The stored
					// string is the full URI text or its canonical form, and it is the value that
					// BindingFromRegisteredDestination returns and
					// RegisteredDestinationFromBinding matches.
					if (!binded && !request.SipHeaders.Contact[i].IsStar)
					{
							registration.Bindings.Add(new SipRegistrationBinding(request.SipHeaders.Contact[i].Uri, request.SipHeaders.CallID.ToString(), request.SipHeaders.CSeq.Sequence, expires, instanceId, registration));
							
							if (m_Core.Settings.KeepStrictRegistrationBindings)
							{
								registration.StrBindings.Add(request.SipHeaders.Contact[i].Uri.ToString());
							}
							else
							{
								registration.StrBindings.Add(request.SipHeaders.Contact[i].Uri.CanonicalForm);
							}							
					}
				}                
			}

            // Approval is asked only after all edits succeed. A refusal returns before the commit,
            // so the stored registration is left as it was.
            if (!RegistrationAllowed(registration.AddressOfRecord))
            {
				return new SipResponse(request, new SipResponse.ResponseStatus(500, "Not authorized"));
            }

			// Commit phase. Everything below runs under the m_Registrations lock, and
			// InvalidateTempGruu takes the m_GruusByKeys lock inside it.
			UACore.Lock(m_Registrations, "A1FA0F9A-D34C-4DB2-893B-3B415A8150CA", "ZalriRex.SipServer.SipRegistrar.m_Registrations");
            try
            {
                if (m_Registrations.ContainsKey(AoR))
                {
                    // Takes the old registration's bindings out of the shared expiry list first,
                    // so they are not left there after the replacement below.
                    for (int i = 0; i < m_Registrations[AoR].Bindings.Count; ++i)
                    {
                        m_Bindings.Remove(m_Registrations[AoR].Bindings[i]);
                    }				
            
                    if (registration.Bindings.Count == 0)
                    {
                        // Temporary GRUUs are cleared for the old bindings' instances.
                        // RegistrationRemoved runs while the entry still exists, then the entry is
                        // deleted and the counters are decremented when counters are enabled.
                        for (int i = 0; i < m_Registrations[AoR].Bindings.Count; ++i)
                            InvalidateTempGruu(AoR, m_Registrations[AoR].Bindings[i].m_InstanceId);
                        RegistrationRemoved(registration.AddressOfRecord);
                        m_Registrations.Remove(registration.AddressOfRecord);
                        if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as Nullable<bool>).GetValueOrDefault(false))
                        {
                            m_Core.ActiveRegistrationCounter.Decrement();
                            SipServer.ActiveRegistrationCounter.Decrement();
                        }
                    }
                    else 
                    {
                        // The new registration is stored before RegistrationUpdated, so the
                        // binding lookup inside that call sees the new last binding.
                        m_Registrations[AoR] = registration;
                        IHttpHeader userAgent = request.SipHeaders.Others["user-agent"];
                        RegistrationUpdated(registration.AddressOfRecord, userAgent == null ? null : userAgent.Value);
                        for (int i = 0; i < registration.Bindings.Count; ++i)
                        {
                            m_Bindings.Add(registration.Bindings[i]);
                        }
                    }
                    // Re-sorting restores the order that VerifyExpiration relies on, where it
                    // stops at the first binding that has not expired.
                    m_Bindings.Sort(new SipRegistrationBindingComparer());
                }
                else if (registration.Bindings.Count > 0)
                {
                    if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as Nullable<bool>).GetValueOrDefault(false))
                    {
                        m_Core.ActiveRegistrationCounter.Increment();
                        SipServer.ActiveRegistrationCounter.Increment();
                    }
                    m_Registrations[AoR] = registration;
                    RegistrationAdded(registration.AddressOfRecord);

                    string channelSettingsKey = null;
                    if(request.ClientChannel != null)
                    {
                        channelSettingsKey = request.ClientChannel.ChannelSettingsKey ;
                    }

                    IHttpHeader userAgent = request.SipHeaders.Others["user-agent"];
                    // The device is keyed by the canonical address of the last binding. The
                    // channel settings key stays null when the request has no client channel.
                    m_Core.Devices.GetOrCreate(registration.Bindings[registration.Bindings.Count - 1].m_Address.CanonicalForm, registration.AddressOfRecord, userAgent == null ? null : userAgent.Value, channelSettingsKey);

                    for (int i = 0; i < registration.Bindings.Count; ++i)
                    {
                        m_Bindings.Add(registration.Bindings[i]);
                    }
                    m_Bindings.Sort(new SipRegistrationBindingComparer());
                }

                response = new SipResponse(request, new SipResponse.ResponseStatus(200, "OK"));

                if(!string.IsNullOrEmpty(UACore.SupportedEventPackages))
                {
                    response.SipHeaders.AllowEvents.Value = UACore.SupportedEventPackages ;
                }

                // Each binding still stored for the AoR is echoed as a Contact with its expiry in
                // seconds. When a collected GRUU entry matches the contact, its instance, public
                // GRUU and newest temporary GRUU are added to the Contact and the entry is saved
                // into m_GruusByKeys.
                if (m_Registrations.ContainsKey(AoR))
                {

                    for (int i = 0; i < m_Registrations[AoR].Bindings.Count; i++)
                    {
                        ZalriRex.ApplicationServer.ContactHeader contact = new ContactHeader(m_Registrations[AoR].Bindings[i].m_Address);
                        contact.Parameters.Expires = m_Registrations[AoR].Bindings[i].m_Expires.ToString();
                        foreach (GruuData gruuData in gruuDatasToAdd.Values)
                        {
                            if (gruuData.Contact.Equals(contact.Uri.CanonicalForm))
                            {
                                contact.Parameters.InstanceID = gruuData.InstanceId;
                                if (null != gruuData.PublicGruu)
                                {
                                    contact.Parameters.PublicGruu = gruuData.PublicGruu;
                                }
                                if (0 < gruuData.TempGruu.Count)
                                {
                                    contact.Parameters.TempGruu = gruuData.TempGruu[gruuData.TempGruu.Count - 1];
                                }                                
                                if (m_GruusByKeys.ContainsKey(gruuData.Key))
                                {
                                    m_GruusByKeys[gruuData.Key] = gruuData ;
                                }
                                else
                                {
                                    m_GruusByKeys.Add(gruuData.Key, gruuData);
                                }
                                break;                                
                            }
                        }

                        response.SipHeaders.Contact.Add(contact);
                    }
                }

                return response;
            }
            finally
            {
                UACore.Unlock(m_Registrations, "A1FA0F9A-D34C-4DB2-893B-3B415A8150CA");
            }
			}
		}

		/// <summary>
		/// Runs on the verifier thread. It removes bindings from the front of the sorted list while
		/// their expiry time is earlier than local DateTime.Now. The index is read before the
		/// binding is removed so StrBindings loses the entry at the same position. An emptied
		/// registration is reported, deleted and counted down.
		/// </summary>
		public void VerifyExpiration()
		{
            UACore.Lock(m_Registrations, "E0D17BC8-E5DA-4535-AB77-383DAF7EFF74", "ZalriRex.SipServer.SipRegistrar.m_Registrations");
            try
            {
                while (m_Bindings.Count > 0 && m_Bindings[0].m_ExpiresAt < DateTime.Now)
                {
                    int index = m_Bindings[0].m_Registration.Bindings.IndexOf(m_Bindings[0]);
                    m_Bindings[0].m_Registration.Bindings.Remove(m_Bindings[0]);
                    m_Bindings[0].m_Registration.StrBindings.RemoveAt(index);
                    if (m_Bindings[0].m_Registration.Bindings.Count == 0)
                    {
                        RegistrationRemoved(m_Bindings[0].m_Registration.AddressOfRecord);
                        m_Registrations.Remove(m_Bindings[0].m_Registration.AddressOfRecord);
                        if ((AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as Nullable<bool>).GetValueOrDefault(false))
                        {
                            m_Core.ActiveRegistrationCounter.Decrement();
                            SipServer.ActiveRegistrationCounter.Decrement();
                        }
                    }
                    m_Bindings.RemoveAt(0);
                }
            }
            finally
            {
                UACore.Unlock(m_Registrations, "E0D17BC8-E5DA-4535-AB77-383DAF7EFF74");
            }
		}

		/// <summary>
		/// destination must equal an AoR key, that is, a canonical To URI. Returns null when no
		/// registration matches; otherwise returns the most recently added binding string.
		/// </summary>
		public string BindingFromRegisteredDestination(string destination)
		{
            SipRegistration registration ;
            UACore.Lock(m_Registrations, "14BDCE65-C027-4E59-B703-431EA19E414z", "ZalriRex.SipServer.SipRegistrar.m_Registrations");
            try
            {
                m_Registrations.TryGetValue(destination, out registration);
            }
            finally
            {
                UACore.Unlock(m_Registrations, "14BDCE65-C027-4E59-B703-431EA19E414z");
            }

   			if(null == registration)
			{
				return null;
			}

			return registration.StrBindings[registration.StrBindings.Count - 1] ;
		}

		/// <summary>
		/// Scans every registration and every binding string with exact, case-sensitive equality,
		/// and returns the first AoR in sorted key order. Returning inside try still runs the
		/// finally block, so the lock is always released.
		/// </summary>
		public string RegisteredDestinationFromBinding(string binding)
		{
            UACore.Lock(m_Registrations, "14BDCE65-C027-4E59-B703-431EA19E414z", "ZalriRex.SipServer.SipRegistrar.m_Registrations");
            try
            {
                for (int i = 0; i < m_Registrations.Count; ++i)
                {
                    SipRegistration registration = m_Registrations.Values[i];
                    for (int j = 0; j < registration.StrBindings.Count; j++)
                    {
                        if (registration.StrBindings[j].Equals(binding))
                        {
                            return m_Registrations.Keys[i];
                        }
                    }
                }
            }
            finally
            {
                UACore.Unlock(m_Registrations, "14BDCE65-C027-4E59-B703-431EA19E414z");
            }
			return null;
		}

	    private void RegistrationRemoved(string addressOfRecord)
	    {
	        foreach(ICtiController controller in m_Core.Controllers)
	        {
	            controller.EvtRegistrationRemoved(addressOfRecord);
	        }
	    }

	    /// <summary>
	    /// Uses the newest binding to update the device with no user agent, then notifies every
	    /// controller.
	    /// </summary>
	    private void RegistrationAdded(string registrationId)
	    {
	        string binding = BindingFromRegisteredDestination(registrationId);

	        m_Core.Devices.UpdateDeviceFromRegistration(registrationId, binding, null);

	        foreach (ICtiController controller in m_Core.Controllers)
	        {
	            controller.EvtRegistrationAdded(registrationId);
	        }
	    }

	    /// <summary>
	    /// ORs the votes of all controllers. Once one controller approves, the short-circuit skips
	    /// OnRegistrationRequest on the rest. With no controllers the result is false, so every
	    /// request gets the 500 reply.
	    /// </summary>
	    private bool RegistrationAllowed(string registrationId)
	    {
	        bool allowed = false ;
	        foreach (ICtiController controller in m_Core.Controllers)
	        {
	            allowed = (bool)(allowed || controller.OnRegistrationRequest(registrationId)) ;
	        }

            return allowed;
	    }

	    /// <summary>
	    /// Same path as RegistrationAdded, but passes the User-Agent header value, which is null
	    /// when the header is absent.
	    /// </summary>
	    private void RegistrationUpdated(string registrationId, string userAgent)
	    {
	        string binding = BindingFromRegisteredDestination(registrationId);

	        m_Core.Devices.UpdateDeviceFromRegistration(registrationId, binding, userAgent);

	        foreach (ICtiController controller in m_Core.Controllers)
	        {
	            controller.EvtRegistrationUpdated(registrationId);
	        }
	    }

        #region Gruu processing

		/// <summary>
		/// GRUU state for one AoR and instance pair. TempGruu keeps every generated temporary GRUU,
		/// and the newest one is last.
		/// </summary>
		public class GruuData : ICloneable
		{
		    private string m_Contact;
            private string m_LastCallId;
            private string m_PublicGruu;
            private List<string> m_TempGruu = new List<string>();
            private string m_InstanceId;
            private string m_AddressOfRecord;

			public GruuData(string addressOfRecord, string instanceId, string lastCallId, string contactUri)
			{
                m_AddressOfRecord = addressOfRecord;
			    m_InstanceId = instanceId;
			    m_LastCallId = lastCallId;
			    m_Contact = contactUri;
			}

            public string PublicGruu
            {
                get { return m_PublicGruu; }
            }

            public List<string> TempGruu
            {
                get { return m_TempGruu; }
            }

			public string Contact
			{
                get { return m_Contact; }
			}

            public string LastCallId
            {
                get { return m_LastCallId; }
            }

		    public string InstanceId
		    {
				get { return m_InstanceId; }
		    }

            public string AddressOfRecord
            {
                get { return m_AddressOfRecord; }
            }

            /// <summary>
            /// Joins the AoR and the instance with no separator; the map methods below build the
            /// same string to look up entries.
            /// </summary>
            public string Key
            {
                get { return m_AddressOfRecord + m_InstanceId; }
            }

			/// <summary>
			/// Example: AoR "sip:a@b" and instance "x" give "sip:a@b;gr=x".
			/// </summary>
			public void GeneratePublicGruu()
			{
				m_PublicGruu = m_AddressOfRecord + ";gr=" + m_InstanceId;
			}

			/// <summary>
			/// Each call appends a new entry built from a GUID in "N" format, so the list grows
			/// until it is cleared.
			/// </summary>
			public void GenerateTempGruu()
			{
                m_TempGruu.Add(Guid.NewGuid().ToString("N") + "192.168.10.69");
			}

		    #region ICloneable Members

		    /// <summary>
		    /// The TempGruu list is copied, so changes made to a clone do not reach the instance
		    /// stored in m_GruusByKeys.
		    /// </summary>
		    public object Clone()
		    {
		        GruuData gruuData = new GruuData(m_AddressOfRecord, m_InstanceId, m_LastCallId, m_Contact) ;

				gruuData.m_PublicGruu = m_PublicGruu;
                gruuData.m_TempGruu = new List<string>();
                for (int i = 0; i < m_TempGruu.Count; ++i)
                {
                    gruuData.m_TempGruu.Add(m_TempGruu[i]);
                }

		        return gruuData ;
		    }

		    #endregion
		}

        /// <summary>
        /// Clears the stored instance's list in place, under the GRUU map lock.
        /// </summary>
        private void InvalidateTempGruu(string addressOfRecord, string instanceId)
        {
            GruuData gruuData = null;
            UACore.Lock(m_GruusByKeys, "59698286-0528-4A33-973E-60EA6ED6579B", "ZalriRex.SipServer.SipRegistrar.m_GruusByKeys");
            try
            {
                m_GruusByKeys.TryGetValue((addressOfRecord + instanceId), out gruuData);
                if (null != gruuData)
                {
                   gruuData.TempGruu.Clear();
                }
            }
            finally
            {
                UACore.Unlock(m_GruusByKeys, "59698286-0528-4A33-973E-60EA6ED6579B");
            }
        }

        /// <summary>
        /// Returns a clone, or null when the key is absent, so the caller can change it without
        /// affecting the map until it is written back.
        /// </summary>
        private GruuData GetGruuDataCopy(string addressOfRecord, string instanceId)
        {
            GruuData gruuData = null;
            UACore.Lock(m_GruusByKeys, "3290F3D7-6EAD-498F-A598-7F428EDD27B0", "ZalriRex.SipServer.SipRegistrar.m_GruusByKeys");
            try
            {
                m_GruusByKeys.TryGetValue((addressOfRecord + instanceId), out gruuData);
                if (null != gruuData)
                {
                    return gruuData.Clone() as GruuData;
                }

                return null;
            }
            catch
            {
            }
            finally
            {
                UACore.Unlock(m_GruusByKeys, "3290F3D7-6EAD-498F-A598-7F428EDD27B0");
            }
            return gruuData;
        }

        /// <summary>
        /// SortedList.Add throws ArgumentException when the AoR+instance key already exists.
        /// </summary>
        private void AddGruuData(string addressOfRecord, string instanceId, GruuData gruuData)
        {
            UACore.Lock(m_GruusByKeys, "B0FEB39B-C71B-44D0-86AD-3BF3D5014D08", "ZalriRex.SipServer.SipRegistrar.m_GruusByKeys");
            try
            {
                m_GruusByKeys.Add((addressOfRecord + instanceId), gruuData);
            }
            finally
            {
                UACore.Unlock(m_GruusByKeys, "B0FEB39B-C71B-44D0-86AD-3BF3D5014D08");
            }
        }

        #endregion

		#region IEnumerable Members

		/// <summary>
		/// Enumerates the stored registrations in sorted AoR order.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_Registrations.Values.GetEnumerator() ;
		}

		#endregion

		#region IRegistrationHandler Members

		/// <summary>
		/// The position refers to the sorted AoR order.
		/// </summary>
		public IRegistration this[int index] 
		{
			get
			{
				return m_Registrations.Values[index] as IRegistration ;
			}
		}

		/// <summary>
		/// The SortedList indexer throws KeyNotFoundException for an unknown AoR.
		/// </summary>
		public IRegistration this[string key]
		{
			get
			{
				return m_Registrations[key] as IRegistration ;
			}
		}

		public int Count
		{
			get
			{
				return m_Registrations.Count ;
			}
		}

		/// <summary>
		/// Builds an HTML table with one spanning row per AoR followed by one row per binding with
		/// its expiry time. The AoR and binding text are HTML-encoded.
		/// </summary>
		public string TraceInfo
		{
			get
			{
                StringBuilder builder = new StringBuilder();

				builder.Append("<TABLE><TR><TH>Address of record</TH><TH>Binding Address</TH><TH>Binding expiration</TH></TR>");
                UACore.Lock(m_Registrations, "60BD647F-B0E5-4F54-BB1F-8C0539BBB1BB", "ZalriRex.SipServer.SipRegistrar.m_Registrations");
                try
                {
                    for (int i = 0; i < m_Registrations.Count; ++i)
                    {
                        string key = m_Registrations.Keys[i];
                        SipRegistration registration = (SipRegistration)m_Registrations.Values[i];

                        builder.AppendFormat("<TR><TD colspan=3>{0}</TD></TR>", System.Net.WebUtility.HtmlEncode(registration.AddressOfRecord));
                        foreach (SipRegistrationBinding binding in registration.Bindings)
                        {
                            builder.AppendFormat("<TR><TD></TD><TD>{0}</TD><TD>{1}</TD></TR>", System.Net.WebUtility.HtmlEncode(Convert.ToString(binding.m_Address)), binding.m_ExpiresAt);
                        }
                    }
                }
                finally
                {
                    UACore.Unlock(m_Registrations, "60BD647F-B0E5-4F54-BB1F-8C0539BBB1BB");
                }
                builder.Append("</TABLE>");
				return builder.ToString() ;
			}
		}
		#endregion

        private UACore m_Core ;
        /// <summary>
        /// Keyed by canonical AoR; each value is the latest committed registration.
        /// </summary>
        private SortedList<string, SipRegistration> m_Registrations = new SortedList<string, SipRegistration>();
        /// <summary>
        /// Flat list of the bindings of all registrations in this registrar, kept sorted so the
        /// earliest expiry is first.
        /// </summary>
        private List<SipRegistrationBinding> m_Bindings = new List<SipRegistrationBinding>();
        /// <summary>
        /// Keyed by AoR followed by instance id, as GruuData.Key builds it.
        /// </summary>
        private SortedList<string, GruuData> m_GruusByKeys = new SortedList<string, GruuData>();
        /// <summary>
        /// Makes ProcessRegistrationRequest calls on one registrar run one at a time.
        /// </summary>
        private readonly object m_RequestLock = new object();
		private static ControlledThread m_VerifierThread ;
		/// <summary>
		/// Shared by all registrars; only ever added to, and walked by the verifier thread.
		/// </summary>
		private static List<SipRegistrar> m_Registrars;
	}
}
