using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Tools;
using ZalriRex.Tools.Collections;
using System;
using System.Collections.Generic;
using System.Text;

namespace ZalriRex.Dialer
{
    /// <summary>
    /// ManualEngine implements control of manual calls.
    /// </summary>
    public class ManualEngine
    {
        /// <summary>manualMonitoring is the default event channel for manual events.</summary>
        private IMonitoring _manualMonitoring = null;

        /// <summary>
        /// Gets or sets per-executor monitoring. Note that for the entire system, one executor is one dispatched location (could be one agent, or an entire IVR).
        /// As such, the executor cannot be granular, and should be aggregate for an entire location (we could be aggregating thousands of agents).
        /// </summary>
        public IMonitoring Monitoring
        {
            get
            {
                // The getter lazily creates a NullMonitoring limited to Business, Critical and
                // Exception. Because of this, the Log calls in this class never see a null monitor
                // when none was assigned.
                if (_manualMonitoring == null)
                {
                    _manualMonitoring = new NullMonitoring();
                    _manualMonitoring.LogLevel = MonitoringLevel.Business | MonitoringLevel.Critical | MonitoringLevel.Exception;
                }
                return _manualMonitoring;
            }
            set
            {
                _manualMonitoring = value;
            }
        }

        /// <summary>engine is the dialer engine.</summary>
        private DialerEngine engine;

        /// <summary>manualCount is the count of manual lines in use, per location.</summary>
        private SortedList<string, int> manualCount = new SortedList<string, int>();

        /// <summary>manualDialLock is a lock for contacts in dials that are not aggregated by the engine yet.</summary>
        private object manualDialLock = new object();

        /// <summary>manualCall is the list of manual call identifiers not aggregated.</summary>
        private List<string> manualCall = new List<string>();

        /// <summary>manualQueue is the list of manual calls to be transferred to the engine.</summary>
        private Queue<ManualRequest> manualQueue = new Queue<ManualRequest>();

        /// <summary>timeout is the expiration timer.</summary>
        private AsyncExecutionTimer timeout = new AsyncExecutionTimer();

        /// <summary>ctor initializes an instance of the ManualEngine class.</summary>
        public ManualEngine(DialerEngine engine)
        {
            this.engine = engine;
        }

        /// <summary>LinesInUse returns the count of manual lines in use for a location.</summary>
        public int LinesInUse(string location)
        {
            // A null or unknown location yields 0, because TryGetValue leaves lines at 0 when the
            // key is missing.
            int lines = 0;
            if (location != null)
            {
                manualCount.TryGetValue(location, out lines);
            }
            return lines;
        }

        /// <summary>ManualRequest identifies a manual request to be passed to the dialer engine.</summary>
        public class ManualRequest
        {
            /// <summary>ctor initializes an instance of the ManualRequest class.</summary>
            public ManualRequest(DialerEngine.DialerClient client, string destination, MediaType media, string targetQueueId, string skills, string targetWorkerId, string description, string activityId, string customerId, string contactListId, string location, bool preview, string originator, string carrierId)
            {
                // Use a guid as the new dialId for every manual calls.
                dialId = Guid.NewGuid().ToString("N");

                // The dialId above is a new Guid in "N" form, 32 hex digits without hyphens, so
                // every request gets its own timer key. languages, dialHistory and
                // restrictedDialStartDate stay null with this constructor.
                this.client = client;
                this.destination = destination;
                this.media = media;
                this.targetQueueId = targetQueueId;
                this.skills = skills;
                this.targetWorkerId = targetWorkerId;
                this.description = description;
                this.activityId = activityId;
                this.customerId = customerId;
                this.contactListId = contactListId;
                this.location = location;
                this.preview = preview;
                this.originator = originator;
                this.carrierId = carrierId;
            }
            public ManualRequest(string dialId, DialerEngine.DialerClient client, string destination, MediaType media, string targetQueueId, string skills, string languages, string targetWorkerId, string description, string activityId, string customerId, string contactListId, string location, bool preview, string originator, string carrierId, string dialHistory, DateTime? restrictedDialStartDate)
            {
                // The caller's dialId is kept, so later progress notifications for that dialId
                // match the timer key set in Distribute.
                this.dialId = dialId;

                this.client = client;
                this.destination = destination;
                this.media = media;
                this.targetQueueId = targetQueueId;
                this.skills = skills;
                this.languages = languages;
                this.targetWorkerId = targetWorkerId;
                this.description = description;
                this.activityId = activityId;
                this.customerId = customerId;
                this.contactListId = contactListId;
                this.location = location;
                this.preview = preview;
                this.originator = originator;
                this.carrierId = carrierId;
                this.dialHistory = dialHistory;
                this.restrictedDialStartDate = restrictedDialStartDate;
            }

            private DialerEngine.DialerClient client;
            private string destination;
            private MediaType media;
            private string targetQueueId;
            private string skills;
            private string languages;
            private string targetWorkerId;
            private string description;
            private string activityId;
            private string customerId;
            private string contactListId;
            private string location;
            private bool preview;
            private string originator;
            private string carrierId;
            private string dialId;
            private string dialHistory;
            private DateTime? restrictedDialStartDate;

            /// <summary>DialId returns the dial identifier</summary>
            public string DialId { get { return dialId; } }

            /// <summary>Media returns the media</summary>
            public MediaType Media { get { return media; } }

            /// <summary>Location returns the location.</summary>
            public string Location { get { return location; } }

            /// <summary>Preview returns true if the call is a call preview (i.e. agent requested to see the information before dialing).</summary>
            public bool Preview { get { return preview; } }

            /// <summary>ActivityId return the identifier of the contact's activity.</summary>
            public string ActivityId { get { return activityId; } }

            /// <summary>ContactListId return the identifier of the contact list.</summary>
            public string ContactListId { get { return contactListId; } }

            /// <summary>Dial tells the dialer to proceed with the dial.</summary>
            public void Dial()
            {
                // These locals exist because the client takes the values by ref. Whatever it
                // writes back stays in the locals and never changes the request's fields.
                string recordedUrl = null;
                string recordedPhoneNumber = null;
                List<string> hints = new List<string>();
                string af = destination;
                string agentFavoriteRecordedNumber = originator;
                string kr = carrierId;
                bool agentFavoriteCanceled;

                // Manual dials are sent with isManual true, no dial-ahead and a predictive ratio
                // of 1.
                this.client.Dial(dialId: this.dialId,
                                 customerId: this.customerId,
                                 contactListId: contactListId,
                                 externalId: null,
                                 activityId: this.activityId,
                                 destination: ref af,
                                 media: this.media,
                                 targetQueueId: this.targetQueueId,
                                 skillIds: this.skills,
                                 languages: this.languages,
                                 targetWorkerId: this.targetWorkerId,
                                 description: this.description,
                                 dialAhead: false,
                                 clientDialerMode: 0,
                                 clientDialerWorkerId: null,
                                 dialingModeOverride: 0,
                                 currentRecordedPhoneNumber: null,
                                 agentFavoriteRecordedNumber: ref agentFavoriteRecordedNumber,
                                 carrierId: ref kr,
                                 location: this.location,
                                 agentListenToRecording: false,
                                 contactProperties: null,
                                 phoneTypeId: null,
                                 null,
                                 ratioPredictive: 1,
                                 dialHistory: this.dialHistory,
                                 restrictedDialStartDate: this.restrictedDialStartDate,
                                 isManual: true,
                                 recordedUrl: ref recordedUrl,
                                 recordedPhoneNumber: ref recordedPhoneNumber,
                                 dialingHints: hints,
                                 agentFavoriteCanceled: out agentFavoriteCanceled,
                                 null,
                                 0);
            }

            /// <summary>ToString returns a string representation of the object, mostly for diagnostics.</summary>
            public override string ToString()
            {
                // The layout is activity/contact list/destination, then the dialId, the location
                // after '@', and the preview flag.
                return $"DialID:{activityId}/{contactListId}/{destination} {dialId} @{location} {preview}";
            }
        }

        /// <summary>RequestDial is the <see cref="DialerEngine.RequestDial"/> passer. The parameters must comply with the <see cref="DialerEngine.RequestDial"/> prototype.</summary>
        public void RequestDial(string dialId,
                                DialerEngine.DialerClient client,
                                string destination,
                                MediaType media,
                                string targetQueueId,
                                string skills,
                                string languages,
                                string targetWorkerId,
                                string description,
                                string activityId,
                                string customerId,
                                string contactListId,
                                string location,
                                bool preview,
                                string originator,
                                string dialHistory,
                                DateTime? restrictedDialStartDate)
        {
            ContactInformation _destination = new ContactInformation();
            _destination.ContactId = dialId;
            _destination.AddDestination(new ContactDestination { Destination = destination, Media = media });
            _destination.TargetHandler = targetWorkerId;
            _destination.Description = description;
            _destination.CustomerId = customerId;
            _destination.LocationId = location;
            _destination.Originator = originator;

            // If there is no contact list specified, apply a global skills workflow if there is one.
            if (string.IsNullOrEmpty(contactListId))
            {
                try
                {
                    if (!string.IsNullOrEmpty(engine.Admin.GlobalWorkflow))
                    {
                        _destination = engine.WorkflowContactInformation(_destination, engine.Admin.GlobalWorkflow);
                    }
                }
                catch
                {
                    // Do not fail to cancel the contact.
                }
            }

            // A cancelled contact is logged and never queued, so it takes no line and gets no
            // timer.
            if (_destination == null)
            {
                Monitoring.Log(string.Format(ResourcesDispatcherLink.ContactForManualDialCanceled, dialId), LoggerNames.Exception);
                return;
            }

            lock (this.manualQueue)
            {
                // Only the first destination of the resulting contact is dialed. Handler,
                // description, customer, location, originator and carrier come from the contact,
                // and the remaining values come straight from the parameters.
                this.manualQueue.Enqueue(new ManualRequest(dialId,
                                                           client,
                                                           _destination.GetDestination(0).Destination,
                                                           _destination.GetDestination(0).Media,
                                                           targetQueueId,
                                                           skills,
                                                           languages,
                                                           _destination.TargetHandler,
                                                           _destination.Description,
                                                           activityId,
                                                           _destination.CustomerId,
                                                           contactListId,
                                                           _destination.LocationId,
                                                           preview,
                                                           _destination.Originator,
                                                           _destination.CarrierId,
                                                           dialHistory,
                                                           restrictedDialStartDate));
            }
        }

        /// <summary>RequestDial is the <see cref="DialerEngine.RequestDial"/> passer. The parameters must comply with the <see cref="DialerEngine.RequestDial"/> prototype.</summary>
        public void RequestDial(DialerEngine.DialerClient client, string destination, MediaType media, string targetQueueId, string skills, string targetWorkerId, string description, string activityId, string customerId, string contactListId, string location, bool preview)
        {
            ContactInformation _destination = new ContactInformation();
            _destination.SetDestination(0, new ContactDestination { Destination = destination, Media = media });
            _destination.TargetHandler = targetWorkerId;
            _destination.Description = description;
            _destination.CustomerId = customerId;
            _destination.LocationId = location;

            // If there is no contact list specified, apply a global skills workflow if there is one.
            if (string.IsNullOrEmpty(contactListId))
            {
                try
                {
                    if (!string.IsNullOrEmpty(engine.Admin.GlobalWorkflow))
                    {
                        _destination = engine.WorkflowContactInformation(_destination, engine.Admin.GlobalWorkflow);
                    }
                }
                catch
                {
                    // Do not fail to cancel the contact.
                }
            }

            if (_destination == null)
            {
                Monitoring.Log(string.Format(ResourcesDispatcherLink.ContactForManualDialCanceled, destination), LoggerNames.Exception);
                return;
            }

            lock (this.manualQueue)
            {
                this.manualQueue.Enqueue(new ManualRequest(client, _destination.GetDestination(0).Destination, _destination.GetDestination(0).Media, targetQueueId, skills, _destination.TargetHandler, _destination.Description, activityId, _destination.CustomerId, contactListId, _destination.LocationId, preview, _destination.Originator, _destination.CarrierId));
            }
        }

        /// <summary>
        /// DialingProgress is the <see cref="DialerEngine.DialingProgress"/> processor. The parameters must comply with the <see cref="DialerEngine.DialingProgress"/> prototype.
        /// It is used to obtain timeout functions, specifically.
        /// </summary>
        public bool DialingProgress(string dialId,
                                    DialerEngine.DialerClient client,
                                    DialingState state,
                                    DialDisconnectionReason reason,
                                    string relatedAgent)
        {
            try
            {
                // This lock orders Remove and Set across concurrent progress notifications for the
                // same dialId. manualCount is guarded separately, by its own lock.
                lock (this.manualDialLock)
                {
                    // Idle ends the call. Removing the timer hands back the ManualRequest it held,
                    // so the line is released exactly once, here. If the timer already fired,
                    // DecrementCounter has released the line, and a null result or an exception
                    // from Remove leaves the counts untouched.
                    if (state == DialingState.Idle)
                    {
                        // We keep the timer for timeout processing in other states (for instance, we might stay in dialing for a long time.
                        object timedRequest = null;
                        try { timedRequest = this.timeout.Remove(dialId); } catch { }
                        if (timedRequest != null)
                        {
                            // If timedRequest is null, this is processed by DecrementCounter already

                            // Timer removed, this corresponds to an exact request for the call, so only decrement
                            return InternalDecrementCounter(timedRequest);
                        }
                    }
                    else
                    {
                        // Reset a 2-hour timer on this contact (Note: we need this because if a contact gets confused and never is closed,
                        // our available lines gets impacted eventually).

                        this.timeout.Set(dialId, 2 * 3600 * 1000);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as false, the same result as a notification
                // that released nothing.
                Monitoring.Log(ex.ToString());
            }

            return false;
        }

        /// <summary>ContactQualificationGiven is the <see cref="DialerEngine.ContactQualificationGiven"/>.</summary>
        /// <param name="dialId"></param>
        /// <param name="qualificationId"></param>
        public void ContactQualificationGiven(string dialId, string qualificationId)
        {
        }

        /// <summary>ContactCallbackRequested is the <see cref="DialerEngine.ContactCallbackRequested"/>.</summary>
        public void ContactCallbackRequested(string dialId, string agentId, string targetAgentId, string targetDestination, DateTime startDate, DateTime endDate, int dialingModeOverride, string activityChange,
            bool increaseDialed) // obsolete
        {
        }

        /// <summary>ContactRetryAtRequested is the <see cref="DialerEngine.ContactRetryAtRequested"/>.</summary>
        public void ContactRetryAtRequested(string dialId, ContactState state, string agentId, DateTime dialStartDate, int dialingModeOverride, string activityChange,
            bool increaseDialed) // obsolete
        {
        }

        /// <summary>ContactRetryNotBeforeRequested is the <see cref="DialerEngine.ContactRetryNotBeforeRequested"/>.</summary>
        public void ContactRetryNotBeforeRequested(string dialId, ContactState state, string agentId, DateTime dialStartDate, int dialingModeOverride, string activityChange,
            bool increaseDialed) // obsolete
        {
        }

        /// <summary>ContactDoNotRetryRequested is the <see cref="DialerEngine.ContactDoNotRetryRequested"/>.</summary>
        public void ContactDoNotRetryRequested(string dialId, ContactState state, string agentId,
            bool increaseDialed) // obsolete
        {
        }

        /// <summary>ContactActivityChangeRequested is the <see cref="DialerEngine.ContactActivityChangeRequested"/>.</summary>
        public void ContactActivityChangeRequested(string dialId, string newActivityId, ContactState state, string handlerActivity, string handler) // handlerActivity not used, anymore
        {
        }

        /// <summary>
        /// DecrementCounter is called from the timer if the call expires (we did not get an answer from the engine in less than 60 seconds).
        /// </summary>
        public void DecrementCounter(object state)
        {
            // This is the timer callback, so the bool result is discarded here.
            InternalDecrementCounter(state);
        }

        /// <summary>
        /// InternalDecrementCounter releases the manual line held by a request, returning true if the request was handled.
        /// </summary>
        public bool InternalDecrementCounter(object state)
        {
            try
            {
                ManualRequest manual = state as ManualRequest;
                // Any state that is not a ManualRequest, null included, returns false and touches
                // no count.
                if (manual == null)
                {
                    return false;
                }
                else if (string.IsNullOrEmpty(manual.ActivityId) || string.IsNullOrEmpty(manual.ContactListId))
                {
                    // Activities always have lines control by the Get Available Contacts calls, no need to double-control it.

                    lock (manualCount)
                    {
                        int lines = 0;
                        // With a null location or no entry for it, nothing is released and false
                        // is returned. An existing entry is decremented by one and written back.
                        if (manual.Location != null && manualCount.TryGetValue(manual.Location, out lines))
                        {
                            lines--;
                            Monitoring.Log(string.Format(ResourcesDispatcherLink.ManualLinesUpdated, lines, manual.Location), ApplicationServer.Diagnostics.LoggerNames.Manual, MonitoringLevel.Diagnostic);
                            manualCount[manual.Location] = lines;
                            return true;
                        }
                        return false;
                    }
                }
                else
                {
                    // Requests carrying both identifiers were never counted in Distribute, so they
                    // are reported as handled without changing any count.
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                Monitoring.Log(ex.ToString(), LoggerNames.Exception, MonitoringLevel.Diagnostic);
            }
            return false;
        }

        /// <summary>Distribute proceeds with dispatching out manual queue to the dialer engine.</summary>
        public int Distribute(StringBuilder sb)
        {
            int count = 0;
            ManualRequest request;

            // The count is taken once, so requests that RequestDial enqueues while this loop runs
            // wait for the next call. The queue lock is held only for Count and for each Dequeue,
            // so Dial never runs while the lock is held.
            lock (this.manualQueue) { count = manualQueue.Count; }
            for (int i = 0; i < count; i++)
            {
                lock (this.manualQueue) { request = manualQueue.Dequeue(); }
                if (request != null)
                {
                    Monitoring.Log(request, ApplicationServer.Diagnostics.LoggerNames.Manual);

                    // Preview requests get no timer and no line count, but they are still dialed
                    // below.
                    if (!request.Preview)
                    {
                        // Store the manual line count reserved in a 60-second expirable dictionary. Ideally this dictionary should be replaced
                        // with a linked list of entries ordered by decreasing expiration date and a timer. Note that the LINKED OBJECT would
                        // still be null the moment we receive an exact match of the NOTIFY_DIALSTATE message (see processing of messages in
                        // DialerClients) from a contact dial request and the call engine so we would not have any performance cost when the
                        // call progress normally.

                        try
                        {
                            // The request itself is stored as the timer state, so if no Idle
                            // notification removes it within 60 * 1000 = 60,000 ms,
                            // DecrementCounter receives it and frees the line. If Add fails, which
                            // the log treats as a conflict on this dialId, the request is dropped
                            // here. It is then neither counted nor dialed.
                            this.timeout.Add(request.DialId, request, 60 * 1000, this.DecrementCounter);
                        }
                        catch
                        {
                            Monitoring.Log(string.Format("Unexpected manual timeout conflict for {0}", request.DialId), LoggerNames.Manual, MonitoringLevel.Diagnostic);
                            continue;
                        }

                        // If both of those two are set, we don't wanna count the call in manual line mapping, since those two identifiers
                        // indicates we are at a given position in a list, which is controlled by the SP_GETAVAILABLECONTACTS.
                        if (string.IsNullOrEmpty(request.ActivityId) || string.IsNullOrEmpty(request.ContactListId))
                        {
                            lock (manualCount)
                            {
                                int index = 0;
                                // A location seen for the first time gets an entry of 1, and a
                                // known one is incremented. A null location is never counted, but
                                // the log line below still runs and reports an index of 0.
                                if (request.Location != null && manualCount.TryGetValue(request.Location, out index))
                                {
                                    index++;
                                    manualCount[request.Location] = index;
                                }
                                else if (request.Location != null)
                                {
                                    index++;
                                    manualCount.Add(request.Location, index);
                                }
                                Monitoring.Log(string.Format(ResourcesDispatcherLink.ManualLinesUpdated, index, request.Location), ApplicationServer.Diagnostics.LoggerNames.Manual, MonitoringLevel.Diagnostic);
                            }
                        }
                    }
                    // Dial runs after the line has been counted and outside every lock, so a slow
                    // client call does not block RequestDial or progress notifications.
                    request.Dial();
                }
            }
            return count;
        }

        /// <summary>Erases any memory of the contact (which would normally expire automatically)</summary>
        public bool RemoveContact(string dialId)
        {
            // Removal reuses the Idle path, which reads neither the client nor the reason, so null
            // and _unknown are passed for them.
            return DialingProgress(dialId, null, DialingState.Idle, DialDisconnectionReason._unknown, null);
        }
    }
}
