/*
 * Decides what the dialer does next with a contact whose dial attempt reached no one, and reports
 * the reason, destination and dial id behind that decision. ContactNotReached first reduces the
 * contact's per-destination end reasons to one disconnection reason. It then tries, in order, the
 * early exits for agent-unavailable and search-mode contacts, the outbound activity's callback
 * rule, and finally per-reason rules from the engine settings, falling back to built-in defaults.
 * Each path hands at most one suggestion (callback, retry at, retry not before or do not retry) to
 * the shared ActivityEngine and returns a DialDisconnectionDestinationPair. The engine is the only
 * state held, and decisions are applied through it rather than stored here.
 */
using System;
using Microsoft.JScript;
using ZalriRex.Admin;

namespace ZalriRex.Dialer
{
    public class DialerRules
    {
        /// <summary>
        /// Supplies the settings, the current admin activity, the monitoring log and the
        /// UnlockContact and Suggest operations. It is set once by the constructor and never
        /// replaced in this class.
        /// </summary>
        private ActivityEngine engine;

        public DialerRules(ActivityEngine engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// Return value of ContactNotReached. It holds the reason the decision was based on, plus
        /// the destination and dial id taken from the loop entry that last moved the destination.
        /// Its properties are plain read/write wrappers over the three fields.
        /// </summary>
        public class DialDisconnectionDestinationPair
        {
            private DialDisconnectionReason disconnectionReason;
            private string destination;
            private string contactId;

            /// <summary>
            /// Arguments are destination, reason, dial id, in that order. When no dialed
            /// destination outranked the default reason, destination and contactId arrive as null
            /// and the reason as the enum default.
            /// </summary>
            public DialDisconnectionDestinationPair(string destination, DialDisconnectionReason disconnectionReason, string contactId)
            {
                this.DisconectReason = disconnectionReason;
                this.Destination = destination;
                this.ContactId = contactId;
            }

            public DialDisconnectionReason DisconectReason
            {
                get { return disconnectionReason; }
                set { disconnectionReason = value; }
            }

            public string Destination
            {
                get { return destination; }
                set { destination = value; }
            }

            public string ContactId
            {
                get { return contactId; }
                set { contactId = value; }
            }

        }

        /// <summary>
        /// Both arrays are read only up to the shorter length. An empty DestinationsDialed
        /// therefore leaves the reason at the enum default and both destination and contactId null.
        /// The method sends at most one suggestion to the engine, and the returned pair does not
        /// say which suggestion, if any, was made.
        /// </summary>
        public DialDisconnectionDestinationPair ContactNotReached(Contact contact)
        {
            // Determines the last disconnection reason
            DialDisconnectionReason disconnectionReason = default(DialDisconnectionReason);
            // These stay null when no loop entry outranks the running reason.
            string destination = null;
            string contactId = null;  // CCN-4377

            for (int i = 0; i < contact.DestinationsDialed.Length && i < contact.DestinationEndReasons.Length; i++)
            {
                // Keeps the highest-ranked end reason by enum order, using a strict comparison, so
                // on a tie the earlier entry wins. For example, if Busy ranks above NoAnswer in
                // the enum, end reasons [NoAnswer, Busy] give Busy with the second destination.
                if (contact.DestinationEndReasons[i] > disconnectionReason)
                {
                    // NotReached is never taken as the reason here. A NotReached entry that
                    // outranks the running reason still moves destination and contactId to its own
                    // index.
                    if(contact.DestinationEndReasons[i] != DialDisconnectionReason.NotReached)
                        disconnectionReason = contact.DestinationEndReasons[i];
                    destination = contact.DestinationsDialed[i];
                    // DialIds is read with the same loop index, without its own bound check.
                    contactId = contact.DialIds[i];
                }
            }

            // Congestion overrides whatever the loop chose. Once the consecutive congestion count
            // reaches the configured maximum (for example 3 of 3), the reason becomes NotReached.
            // For a non-callback contact, the settings path later turns that into DO_NOT_RETRY,
            // unless an activity callback rule action matches first.
            if (contact.CongestionCount >= engine.Settings.MaxConsecutiveCongestions)
            {
                disconnectionReason = DialDisconnectionReason.NotReached;
            }

            // Stays at the enum default unless a switch below maps the reason. It feeds both the
            // suggested state and the final flag of every Suggest call, and that flag is false
            // only when the state is AgentNotAvailable.
            ContactState contactState = default(ContactState);

            DialerSettings.DialerRuleDefinition callDefinition = null;

            // Agent-unavailable contacts that already carry a qualification, or that were opened
            // in search mode, get no suggestion at all. Search-mode ones are unlocked before
            // returning.
            if ( disconnectionReason == DialDisconnectionReason.AgentNotAvailable )
            {
                if (!String.IsNullOrEmpty(contact.Qualification) || contact.SearchMode)
                {
                    if (contact.SearchMode)
                        this.engine.UnlockContact(contact.ContactListId, contact.ContactId);

                    return new DialDisconnectionDestinationPair(destination, disconnectionReason, contactId);
                }
            }

            // With this setting on, any search-mode contact is unlocked and suggested as
            // Completed, whatever the disconnection reason. Both the activity rule and the
            // settings rules are skipped.
            if (this.engine.Settings.IgnoreCallbackRulesInSearchMode)
            {
                if (contact.SearchMode)
                {
                    this.engine.UnlockContact(contact.ContactListId, contact.ContactId);
                    // contactState is still its default here, so the final flag compares that
                    // default against AgentNotAvailable.
                    this.engine.SuggestDoNotRetry(contact.ContactListId, contact.ContactId, contact.DialId, ContactState.Completed, null, contactState != ContactState.AgentNotAvailable);
                    return new DialDisconnectionDestinationPair(destination, disconnectionReason, contactId);
                }
            }

            // Only an outbound admin activity carries a callback rule. For any other activity
            // type, a is null and control passes to the settings rules below.
            OutboundActivity a = engine.AdminActivity as OutboundActivity;

            

            // GetAction gets the consecutive count only when the chosen reason repeats the
            // contact's last end reason, otherwise 0. For example, last reason Busy with count 2
            // passes 2 for a current Busy but 0 for a current NoAnswer. A null action falls
            // through to the settings rules; the same call is repeated on the next line to fetch
            // the action.
            if (a != null && a.CallbackRule != null && a.CallbackRule.GetAction(disconnectionReason, disconnectionReason == contact.ContactInformation.LastEndReason ? contact.ContactInformation.ConsecutiveEndReasonCount : 0,contact.ContactInformation.TotalDialed, contact.ContactReasonIsCallback) != null)
            {
                CallbackRuleAction callbackAction = a.CallbackRule.GetAction(disconnectionReason, disconnectionReason == contact.ContactInformation.LastEndReason ? contact.ContactInformation.ConsecutiveEndReasonCount : 0, contact.ContactInformation.TotalDialed, contact.ContactReasonIsCallback);
                // Maps each reason to the ContactState of the same name. A reason not listed here
                // leaves contactState at its default.
                switch (disconnectionReason)
                {
                    case DialDisconnectionReason.Fax:
                        contactState = ContactState.Fax;
                        break;
                    case DialDisconnectionReason.Disturbed:
                        contactState = ContactState.Disturbed;
                        break;
                    case DialDisconnectionReason.NoAnswer:
                        contactState = ContactState.NoAnswer;
                        break;
                    case DialDisconnectionReason.AnsweringMachine:
                        contactState = ContactState.AnsweringMachine;
                        break;
                    case DialDisconnectionReason.Busy:
                        contactState = ContactState.Busy;
                        break;
                    case DialDisconnectionReason.ValidityEllapsed:
                        contactState = ContactState.ValidityEllapsed;
                        break;
                    case DialDisconnectionReason.AgentNotAvailable:
                        contactState = ContactState.AgentNotAvailable;
                        break;
                    case DialDisconnectionReason.Abandoned:
                        contactState = ContactState.Abandoned;
                        break;
                    case DialDisconnectionReason.NotReached:
                        contactState = ContactState.NotReached;
                        break;
                }

                switch (callbackAction.ActionValue)
                {
                    case QualificationAction.Callback:
                        // A loose target schedules the callback with no handler and no
                        // destination. Otherwise the contact's target handler is kept, and its
                        // target destination is passed only when that destination is non-empty.
                        if (callbackAction.LooseTarget)
                        {
                            // The callback window opens RelativeDelay minutes from now and closes
                            // Validity minutes after that. For example, delay 30 and validity 60
                            // give a window from now+30 to now+90 minutes.
                            this.engine.SuggestCallback(contact.ContactListId, contact.ContactId, contact.DialId, null, null, null, null, null, DateTime.Now.AddMinutes(callbackAction.RelativeDelay), DateTime.Now.AddMinutes(callbackAction.RelativeDelay + callbackAction.Validity), callbackAction.DialingModeOverride, null, contactState != ContactState.AgentNotAvailable, null, null);                            
                        }
                        else
                        {
                            if (contact.ContactInformation.TargetDestination != null && !String.IsNullOrEmpty(contact.ContactInformation.TargetDestination.Destination))
                            {
                                this.engine.SuggestCallback(contact.ContactListId, contact.ContactId, contact.DialId, null, contact.ContactInformation.TargetHandler, null, null, contact.ContactInformation.TargetDestination.Destination, DateTime.Now.AddMinutes(callbackAction.RelativeDelay), DateTime.Now.AddMinutes(callbackAction.RelativeDelay + callbackAction.Validity),  callbackAction.DialingModeOverride, null, contactState != ContactState.AgentNotAvailable, null, null);
                            }
                            else
                            {
                                this.engine.SuggestCallback(contact.ContactListId, contact.ContactId, contact.DialId, null, contact.ContactInformation.TargetHandler, null, null, null, DateTime.Now.AddMinutes(callbackAction.RelativeDelay), DateTime.Now.AddMinutes(callbackAction.RelativeDelay + callbackAction.Validity), callbackAction.DialingModeOverride, null, contactState != ContactState.AgentNotAvailable, null, null);
                            }
                        }
                        break;
                    case QualificationAction.DoNotRetry:
                        // With MaxDialAttempts set, the attempt now being closed counts toward the
                        // limit. For example, max 3 and TotalDialed 2 give 3 <= 3, so the state
                        // becomes MaxDialAttemptsReached instead of the mapped reason. A value of
                        // 0 or below skips this check.
                        if (a.CallbackRule.MaxDialAttempts > 0)
                        {
                   
                            if (a.CallbackRule.MaxDialAttempts <= (contact.ContactInformation.TotalDialed + 1))
                            {
                                this.engine.SuggestDoNotRetry(contact.ContactListId, contact.ContactId, contact.DialId, ContactState.MaxDialAttemptsReached, null, contactState != ContactState.AgentNotAvailable);
                                break;
                            }
                        }
                        this.engine.SuggestDoNotRetry(contact.ContactListId, contact.ContactId, contact.DialId, contactState, null, contactState != ContactState.AgentNotAvailable);
                        break;
                    case QualificationAction.RetryAt:
                        // RetryAt and RetryNotBefore both take RelativeDelay minutes from now as
                        // their time and carry the rule's dialing mode override.
                        this.engine.SuggestRetryAt(contact.ContactListId, contact.ContactId, contact.DialId, contactState, DateTime.Now.AddMinutes(callbackAction.RelativeDelay), callbackAction.DialingModeOverride, null, contactState != ContactState.AgentNotAvailable);
                        break;
                    case QualificationAction.RetryNotBefore:
                        this.engine.SuggestRetryNotBefore(contact.ContactListId, contact.ContactId, contact.DialId, contactState, DateTime.Now.AddMinutes(callbackAction.RelativeDelay), callbackAction.DialingModeOverride, null, contactState != ContactState.AgentNotAvailable);
                        break;
                    case QualificationAction.Cancel:
                        // Cancel issues the same untargeted callback, with the same delay and
                        // validity window, as a loose-target Callback.
                        this.engine.SuggestCallback(contact.ContactListId, contact.ContactId, contact.DialId, null, null, null, null, null, DateTime.Now.AddMinutes(callbackAction.RelativeDelay), DateTime.Now.AddMinutes(callbackAction.RelativeDelay + callbackAction.Validity), callbackAction.DialingModeOverride, null, contactState != ContactState.AgentNotAvailable, null, null);
                        break;
                    case QualificationAction.OriginalAttempts:
                       
                        break;
                    case QualificationAction.NextAttempts:
                       
                        break;
                    case QualificationAction.GenericAttempts:
                       
                        break;
                }
                // Once an activity rule action matched, the method ends here, so the settings
                // rules below run only when the activity offered no action.
                return new DialDisconnectionDestinationPair(destination, disconnectionReason, contactId);
            }
            else
            {
                // Logged under the DDP-DEBUG category; execution then continues to the settings
                // rules.
                this.engine.Monitoring.Log(string.Format("Activity {0} - DialerRules ContactNotReached -No action in callback rule", engine.Id), "DDP-DEBUG");
            }
            
 
            // Contacts not being dialed as a callback get a per-reason rule: the engine settings
            // rule when configured, otherwise a built-in default definition.
            if (!contact.ContactReasonIsCallback)
            {
                switch (disconnectionReason)
                {
                    case DialDisconnectionReason.Fax:
                        contactState = ContactState.Fax;
                        if (this.engine.Settings != null)
                            if (this.engine.Settings.FaxRule != null)
                                callDefinition = this.engine.Settings.FaxRule;
                        if (callDefinition == null)
                            callDefinition = new DialerSettings.DialerRuleDefinition("RETRY_NOT_BEFORE", 120, 0, 0);
                        break;
                    case DialDisconnectionReason.NotReached:
                        contactState = ContactState.NotReached;
                        // NotReached ignores the settings entirely and always closes the contact.
                        callDefinition = new DialerSettings.DialerRuleDefinition("DO_NOT_RETRY", 0, 0, 0);
                        break;
                    case DialDisconnectionReason.Disturbed:
                        contactState = ContactState.Disturbed;
                        if (this.engine.Settings != null)
                            if (this.engine.Settings.DisturbedRule != null)
                                callDefinition = this.engine.Settings.DisturbedRule;
                        if (callDefinition == null)
                            callDefinition = new DialerSettings.DialerRuleDefinition("DO_NOT_RETRY", 0, 0, 0);
                        break;
                    case DialDisconnectionReason.NoAnswer:
                        contactState = ContactState.NoAnswer;
                        if (this.engine.Settings != null)
                            if (this.engine.Settings.NoAnswerRule != null)
                                callDefinition = this.engine.Settings.NoAnswerRule;
                        if (callDefinition == null)
                            callDefinition = new DialerSettings.DialerRuleDefinition("RETRY_NOT_BEFORE", 120, 0, 0);
                        break;
                    case DialDisconnectionReason.AnsweringMachine:
                        contactState = ContactState.AnsweringMachine;
                        if (this.engine.Settings != null)
                            if (this.engine.Settings.AnsweringMachineRule != null)
                                callDefinition = this.engine.Settings.AnsweringMachineRule;
                        if (callDefinition == null)
                            callDefinition = new DialerSettings.DialerRuleDefinition("RETRY_NOT_BEFORE", 120, 0, 0);
                        break;
                    case DialDisconnectionReason.Busy:
                        contactState = ContactState.Busy;
                        if (this.engine.Settings != null)
                            if (this.engine.Settings.BusyRule != null)
                                callDefinition = this.engine.Settings.BusyRule;
                        if (callDefinition == null)
                            callDefinition = new DialerSettings.DialerRuleDefinition("RETRY_AT", 10, 0, 0);
                        break;
                    case DialDisconnectionReason.ValidityEllapsed:
                        contactState = ContactState.ValidityEllapsed;
                        if (this.engine.Settings != null)
                            if (this.engine.Settings.ValidityEllapsedRule != null)
                                callDefinition = this.engine.Settings.ValidityEllapsedRule;
                        // ValidityEllapsed has no built-in default. Without a configured rule,
                        // callDefinition stays null and no suggestion is made.
                        if (callDefinition == null)
                            callDefinition = null;
                        break;
                    case DialDisconnectionReason.AgentNotAvailable:
                        // The early return above already handled agent-unavailable contacts with a
                        // qualification or in search mode. Reaching here therefore implies an
                        // empty qualification, so this test passes.
                        if (string.IsNullOrEmpty(contact.Qualification))
                        {
                            contactState = ContactState.AgentNotAvailable;
                            if (this.engine.Settings != null)
                                if (this.engine.Settings.AgentUnavailableRule != null)
                                    callDefinition = this.engine.Settings.AgentUnavailableRule;
                            if (callDefinition == null)
                                callDefinition = new DialerSettings.DialerRuleDefinition("RETRY_NOT_BEFORE", 60, 0, 3);
                        }
                        break;
                    case DialDisconnectionReason.Abandoned:
                        contactState = ContactState.Abandoned;
                        if (this.engine.Settings != null)
                            if (this.engine.Settings.AbandonedRule != null)
                                callDefinition = this.engine.Settings.AbandonedRule;
                        if (callDefinition == null)
                            callDefinition = new DialerSettings.DialerRuleDefinition("RETRY_NOT_BEFORE", 60, 0, 0);
                        break;
                    default:
                        // A reason not listed above is logged at error level and leaves
                        // callDefinition null, so no suggestion follows.
                        this.engine.Monitoring.Log(string.Format("ERROR : unknown end reason : {0}", disconnectionReason), "DDP-DEBUG", ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.Error);
                        break;
                }
                if (callDefinition != null)
                {
                    // Actions are matched as exact, case-sensitive strings, and any other value
                    // sends no suggestion. StartTime and EndTime are offsets in minutes from now.
                    switch (callDefinition.Action)
                    {
                        case "RETRY_NOT_BEFORE":
                            this.engine.SuggestRetryNotBefore(contact.ContactListId, contact.ContactId, contact.DialId, contactState, DateTime.Now.AddMinutes(callDefinition.StartTime), callDefinition.DialingModeOverride, null, contactState != ContactState.AgentNotAvailable);
                            break;
                        case "RETRY_AT":
                            this.engine.SuggestRetryAt(contact.ContactListId, contact.ContactId, contact.DialId, contactState, DateTime.Now.AddMinutes(callDefinition.StartTime), callDefinition.DialingModeOverride, null, contactState != ContactState.AgentNotAvailable);
                            break;
                        case "DO_NOT_RETRY":
                            this.engine.SuggestDoNotRetry(contact.ContactListId, contact.ContactId, contact.DialId, contactState, null, contactState != ContactState.AgentNotAvailable);
                            break;
                        case "CALLBACK":
                            // A CALLBACK from a per-reason rule never targets a handler or
                            // destination, unlike the callback-contact branch below.
                            this.engine.SuggestCallback(contact.ContactListId, contact.ContactId, contact.DialId, null, null, null, null, null, DateTime.Now.AddMinutes(callDefinition.StartTime), DateTime.Now.AddMinutes(callDefinition.EndTime), callDefinition.DialingModeOverride, null, contactState != ContactState.AgentNotAvailable, null, null);   
                            break;
                    }
                }

                return new DialDisconnectionDestinationPair(destination, disconnectionReason, contactId);
            }
            else
            {
                // Callback contacts use the single CallbackRule from settings, or a built-in
                // CALLBACK default, whatever the reason. contactState is never mapped on this path
                // and keeps its default.
                if (this.engine.Settings != null)
                    if (this.engine.Settings.CallbackRule != null)
                        callDefinition = this.engine.Settings.CallbackRule;
                if (callDefinition == null)
                    callDefinition = new DialerSettings.DialerRuleDefinition("CALLBACK", 60, 75, 3);
                if (disconnectionReason == DialDisconnectionReason.AgentNotAvailable)
                {
                    // CCM-8989
                    if (!String.IsNullOrEmpty(contact.Qualification)|| contact.SearchMode)
                    {
                        // off
                        callDefinition = null;
                    }
                }

                if (callDefinition != null)
                {
                    switch (callDefinition.Action)
                    {
                        case "RETRY_NOT_BEFORE":
                            this.engine.SuggestRetryNotBefore(contact.ContactListId, contact.ContactId, contact.DialId, contactState, DateTime.Now.AddMinutes(callDefinition.StartTime), callDefinition.DialingModeOverride, null, contactState != ContactState.AgentNotAvailable);
                            break;
                        case "RETRY_AT":
                            this.engine.SuggestRetryAt(contact.ContactListId, contact.ContactId, contact.DialId, contactState, DateTime.Now.AddMinutes(callDefinition.StartTime), callDefinition.DialingModeOverride, null, contactState != ContactState.AgentNotAvailable);
                            break;
                        case "DO_NOT_RETRY":
                            this.engine.SuggestDoNotRetry(contact.ContactListId, contact.ContactId, contact.DialId, contactState, null, contactState != ContactState.AgentNotAvailable);
                            break;
                        case "CALLBACK":
                            // The target destination is passed only when it is non-empty. A
                            // non-empty TargetHandler forces OutboundDialModifier.UseManual in
                            // place of the rule's override. The four calls differ only in those
                            // two arguments.
                            if (contact.ContactInformation.TargetDestination != null && !string.IsNullOrEmpty(contact.ContactInformation.TargetDestination.Destination))
                            {
                                if (string.IsNullOrEmpty(contact.ContactInformation.TargetHandler))
                                {                                        
                                    this.engine.SuggestCallback(contact.ContactListId, contact.ContactId, contact.DialId, null, contact.ContactInformation.TargetHandler, null, null, contact.ContactInformation.TargetDestination.Destination, DateTime.Now.AddMinutes(callDefinition.StartTime), DateTime.Now.AddMinutes(callDefinition.EndTime), callDefinition.DialingModeOverride, null, contactState != ContactState.AgentNotAvailable, null, null);
                                }
                                else
                                {
                                    this.engine.SuggestCallback(contact.ContactListId, contact.ContactId, contact.DialId, null, contact.ContactInformation.TargetHandler, null, null, contact.ContactInformation.TargetDestination.Destination, DateTime.Now.AddMinutes(callDefinition.StartTime), DateTime.Now.AddMinutes(callDefinition.EndTime), OutboundDialModifier.UseManual, null, contactState != ContactState.AgentNotAvailable, null, null);
                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(contact.ContactInformation.TargetHandler))
                                {
                                    this.engine.SuggestCallback(contact.ContactListId, contact.ContactId, contact.DialId, null, contact.ContactInformation.TargetHandler, null, null, null, DateTime.Now.AddMinutes(callDefinition.StartTime), DateTime.Now.AddMinutes(callDefinition.EndTime), callDefinition.DialingModeOverride, null, contactState != ContactState.AgentNotAvailable, null, null);
                                }
                                else
                                {
                                    this.engine.SuggestCallback(contact.ContactListId, contact.ContactId, contact.DialId, null, contact.ContactInformation.TargetHandler, null, null, null, DateTime.Now.AddMinutes(callDefinition.StartTime), DateTime.Now.AddMinutes(callDefinition.EndTime), OutboundDialModifier.UseManual, null, contactState != ContactState.AgentNotAvailable, null, null);
                                }
                            }
                            break;
                    }
                }
                // The pair is returned whether or not a suggestion was sent, for example when the
                // action string is none of the four handled ones.
                return new DialDisconnectionDestinationPair(destination, disconnectionReason, contactId);
            }
        }
    }

    
}
