/*
 * Handles the agent's contact commands: voice conference, external spy, selecting the active
 * contact, starting a contact's script and ending a contact, plus reading one dialer setting. Each
 * handler takes the agent's AgentStateMachine from the session under "agent", reads or updates its
 * contacts, signals the dispatcher through m_Dispatcher, and ends the request with a status code
 * through request.Reject. The agent state carries the shared ActiveContactId, which the
 * active-contact handler sets and which the conference, spy and script handlers use when no
 * contact id is passed. The Initiated flag on each ContactInfo is shared by the active-contact and
 * script handlers, so a contact's lock and "@@ContactInitiated" trigger are sent only once,
 * whichever handler reaches it first.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Data.OleDb;
using System.Data.Common;
using System.Linq;
using Microsoft.JScript;
using System.Xml.Serialization;
using ZalriRex.Dispatcher;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using Belnolia.Client;
using Belnolia.Applications.AgentExtensions;

namespace Belnolia.Applications
{
    public partial class ClientApp : ClientBaseApplication, IAgentExtensionRegistrar
    {
        private void ProcessActionVoiceConference(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            string sDispatcherVariable = "@@DoConference";
            AgentStateMachine sas = request.Session["agent"] as AgentStateMachine;
            string ctxt = sas.ActiveContactId;
            // An explicit first parameter takes the place of the agent's active contact id.
            if (parameters.Length >= 1)
            {
                ctxt = parameters[0];
            }

            // The trigger goes out before the lookup, so it is sent even when the id matches none
            // of the agent's contacts.
            m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, sas.AgentID, sDispatcherVariable, ctxt);

            ContactInfo cinfo = sas.Contacts.Find(ctxt);
            if (cinfo != null)
            {
                // Contact state events are added between LockEvents and ReleaseEvents, and the
                // finally block releases the lock even if a step inside throws.
                request.Session.LockEvents();
                // ConsultedBy is cleared for any contact that is found, whether or not the hold
                // swap below takes place.
                cinfo.ConsultedBy = null;
                try
                {
                    // The swap applies only to a connected ('C') contact that is on hold. Example:
                    // A is held and connected, and voice contact B is not held. B is put on hold
                    // and A is retrieved, and each change queues one ContactStateEvent.
                    if (cinfo.OnHold && cinfo.State == 'C')
                    {
                        foreach (ContactInfo t in sas.Contacts)
                        {
                            if (!t.Id.Equals(cinfo.Id) && t.Media == 'V' && !t.OnHold)
                            {
                                t.OnHold = true;
                                request.Session.AddEvent(new ContactStateEvent(t));
                            }
                        }
                        cinfo.OnHold = false;
                        request.Session.AddEvent(new ContactStateEvent(cinfo));
                    }
                }
                finally
                {
                    request.Session.ReleaseEvents();
                }
            }

            // Status 200 is returned even when no matching contact was found.
            request.Reject(200);
        }

        private void ProcessActionVoiceExternalSpy(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            string sDispatcherVariable = "@@DoExternalSpy";
            AgentStateMachine sas = request.Session["agent"] as AgentStateMachine;
            string ctxt = sas.ActiveContactId;

            string[] args = { ctxt };
            // Union is a set union that keeps order and drops duplicates. Example: ctxt "c1" with
            // parameters {"x","c1","x"} sends {"c1","x"}.
            m_Dispatcher.TriggerItem(DispatcherItemTypes.Agent, sas.AgentID, sDispatcherVariable, args.Union(parameters).ToArray());

            request.Reject(200);
        }
        /// <summary>
        /// Moves focus to the contact named by the first parameter and publishes it to the
        /// dispatcher and supervisors. It then recalculates the enabled state of every mail, chat
        /// and voice command from the contact's media and state, and finally ends any related
        /// contact.
        /// </summary>
        private void ProcessActionActiveContact(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine sas = request.Session["agent"] as AgentStateMachine;

            // Without a contact id, the command set is reset so that only a personal call is
            // allowed, and the answer is 404.
            if (parameters.Length < 1)
            {
                EnableActionIfChanged(request.Session, CommandCodes.VoicePersonalCall, true);
                EnableActionIfChanged(request.Session, CommandCodes.VoiceTrialCall, false);
                EnableActionIfChanged(request.Session, CommandCodes.VoiceConsultationCall, false);
                EnableActionIfChanged(request.Session, CommandCodes.VoiceReconnectCall, false);
                EnableActionIfChanged(request.Session, CommandCodes.VoiceRebootCall, false);
                request.Reject(404);
                return;
            }

            string ctxt = parameters[0];
            ContactInfo cinfo = null;
            bool bFocusChanged = false;

            // The lookup and the ActiveContactId update happen under the agent-state lock, so
            // other handlers that lock sas (such as the script handler) see both changes together.
            lock (sas)
            {
                cinfo = sas.Contacts.Find(ctxt);
                if (cinfo != null)
                {
                    sas.ActiveContactId = parameters[0];
                    bFocusChanged = true;
                    // A dummy contact is published to the dispatcher as an empty active contact.
                    if (cinfo.IsDummyContact)
                    {
                        m_Dispatcher.SetItemData(DispatcherItemTypes.Agent, sas.AgentID, "@@ActiveContact", string.Empty);
                    }
                    else
                    {
                        m_Dispatcher.SetItemData(DispatcherItemTypes.Agent, sas.AgentID, "@@ActiveContact", sas.ActiveContactId);
                    }
                    // Elapsed time is rounded to the nearest second by adding 500 ms before
                    // dividing by 1000. Example: 2,499 ms gives 2 and 2,500 ms gives 3.
                    request.Session.AddEvent(new AgentProgressEvent(CommandCodes.Extend.ToString(), cinfo.ProgressDescription, (int)((DateTime.Now.Subtract(cinfo.ProgressStartTime).TotalMilliseconds + 500) / 1000), cinfo.ProgressMaxValue, cinfo.ProgressUnits));
                }
                else
                {
                    // For an unknown contact, the progress event carries an empty description and
                    // -1 for both the elapsed and maximum values.
                    request.Session.AddEvent(new AgentProgressEvent(CommandCodes.Extend.ToString(), string.Empty, -1, -1, (string)"sec"));
                }
            }

            if (bFocusChanged)
            {
                // Supervisors are notified after the lock is released, and only when the focus
                // actually moved.
                NotifySelectingSups(sas, cinfo, SupNotificationType.VoiceListen | SupNotificationType.VoiceRecord);
            }

            // These defaults apply when no contact is found: media '-' matches no case in the
            // switch, and the voicemail command still depends on the agent's SelectedRecording.
            bool diallingOrPreview = true;
            char media = '-';
            string vm = null;
            string lastRecording = null;
            bool bConsultedBySameAgent = false;

            if (cinfo != null)
            {
                // True when the agent who consulted on this contact is this same agent. It blocks
                // qualification and most voice call controls.
                bConsultedBySameAgent = (cinfo.ConsultedBy != null && cinfo.ConsultedBy.Equals(sas.AgentID));
                // Initiated ensures the dispatcher lock and the "@@ContactInitiated" trigger
                // happen once per contact, whether this handler or the script handler reaches it
                // first.
                if (!cinfo.Initiated)
                {
                    cinfo.Initiated = true;

                    m_Dispatcher.LockItem(DispatcherItemTypes.Contact, cinfo.Id);
                    m_Dispatcher.TriggerItem(ZalriRex.Dispatcher.DispatcherItemTypes.Agent, sas.AgentID, "@@ContactInitiated", new object[] { cinfo.Id, cinfo.Script });
                }

                EnableActionIfChanged(request.Session, CommandCodes.ShowHistory, cinfo.AllowShowHistory.GetValueOrDefault());

                // In search mode, qualification also needs a contact list. In every case it can be
                // turned off by DisableManualQualification or by a consult made by the same agent.
                EnableActionIfChanged(request.Session, CommandCodes.SetQualification, (!cinfo.IsSearchMode || (cinfo.IsSearchMode && cinfo.ContactListId != null))
                    && !cinfo.DisableManualQualification.GetValueOrDefault() && !bConsultedBySameAgent);

                media = cinfo.Media;
                // States 'D' and 'P' set diallingOrPreview. This enables the listen commands and
                // disables reply, hold, hangup and similar in-call commands.
                diallingOrPreview = (cinfo.State == 'D') || (cinfo.State == 'P');

                // The values come back in the order the names were asked for: index 0 is the
                // voicemail and index 1 is the last recording file. Values that are not strings
                // become null.
                object[] dispOut = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, cinfo.Id, "@@Voicemail", "@@LastRecordingFile");
                vm = dispOut[0] as string;
                lastRecording = dispOut[1] as string;
                EnableActionIfChanged(request.Session, CommandCodes.Extend, cinfo.ExtendEnabled, cinfo.ExtendActive);
            }

            // Voicemail listening needs either the agent's selected recording or the contact's
            // voicemail, and only in state 'D' or 'P'.
            EnableActionIfChanged(request.Session, CommandCodes.VoicemailListen, (!string.IsNullOrEmpty(sas.SelectedRecording) || !string.IsNullOrEmpty(vm)) && diallingOrPreview);
            EnableActionIfChanged(request.Session, CommandCodes.LastConversationListen, !string.IsNullOrEmpty(lastRecording) && diallingOrPreview);

            switch (media)
            {
                case 'M':
                    // When bit 4 of ContentType is set, both reply commands are disabled.
                    // Forwarding is still governed by the state.
                    if ((cinfo.ContentType & 4) == 4)
                    {
                        EnableActionIfChanged(request.Session, CommandCodes.MailReply, false);
                        EnableActionIfChanged(request.Session, CommandCodes.MailReplySender, false);
                    }
                    else
                    {
                        EnableActionIfChanged(request.Session, CommandCodes.MailReply, !diallingOrPreview);
                        EnableActionIfChanged(request.Session, CommandCodes.MailReplySender, !diallingOrPreview);
                    }

                    EnableActionIfChanged(request.Session, CommandCodes.MailForward, !diallingOrPreview);
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceHold, false);
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceRetrieve, false);
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceTransfer, false);
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceConference, false);
                    EnableActionIfChanged(request.Session, CommandCodes.ExternalSpy, false);
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceForward, false);
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceHangup, false);

                    EnableActionIfChanged(request.Session, CommandCodes.VoiceConference, false);
                    EnableActionIfChanged(request.Session, CommandCodes.ExternalSpy, false);
                    EnableActionIfChanged(request.Session, CommandCodes.ChatHold, false);
                    EnableActionIfChanged(request.Session, CommandCodes.ChatRetrieve, false);
                    EnableActionIfChanged(request.Session, CommandCodes.ChatHangup, false);
                    EnableActionIfChanged(request.Session, CommandCodes.ChatForward, false);

                    break;

                case 'C':
                    EnableActionIfChanged(request.Session, CommandCodes.ChatHold, !diallingOrPreview);
                    EnableActionIfChanged(request.Session, CommandCodes.ChatRetrieve, !diallingOrPreview);
                    EnableActionIfChanged(request.Session, CommandCodes.ChatHangup, !diallingOrPreview);
                    EnableActionIfChanged(request.Session, CommandCodes.ChatForward, !diallingOrPreview);

                    EnableActionIfChanged(request.Session, CommandCodes.VoiceHold, false);
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceRetrieve, false);
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceTransfer, false);
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceConference, false);
                    EnableActionIfChanged(request.Session, CommandCodes.ExternalSpy, false);
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceForward, false);
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceHangup, false);

                    EnableActionIfChanged(request.Session, CommandCodes.VoiceConference, false);
                    EnableActionIfChanged(request.Session, CommandCodes.ExternalSpy, false);
                    EnableActionIfChanged(request.Session, CommandCodes.MailReply, false);
                    EnableActionIfChanged(request.Session, CommandCodes.MailReplySender, false);
                    EnableActionIfChanged(request.Session, CommandCodes.MailForward, false);

                    break;

                case 'V':
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceConsultationCall,
                        ((sas.AllowConsultInConference || (!(cinfo.IsPreview && cinfo.State != 'P' && !sas.AutoRedial)
                        && !cinfo.IsConsulting && !cinfo.IsConference && cinfo.ConsultedBy == null)))
                    );
                    EnableActionIfChanged(request.Session, CommandCodes.VoicePersonalCall, false);
                    // A trial call needs all of the following: preview state, a contact that has
                    // not been rebooted, a contact list, attempts left, either no callback date
                    // (MinValue) or no last qualification, and a restricted dial start date that
                    // is absent or already past.
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceTrialCall,
                        cinfo.State == 'P' && string.IsNullOrEmpty(cinfo.RebootedId) && cinfo.ContactListId != null && cinfo.MaxAttempts > 0
                        && (cinfo.MinCBDate == DateTime.MinValue || cinfo.LastQualification == null)
                        && (cinfo.RestrictedDialStartDate == null || cinfo.RestrictedDialStartDate <= DateTime.Now)
                    );
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceConsultationCall,
                        (!String.IsNullOrEmpty(cinfo.ActivityId) || sas.AllowConsultOnPersonalCall) && (cinfo.State == 'C') && !cinfo.IsConsulting && !cinfo.IsConference && cinfo.ConsultedBy == null
                    );
                    // Reboot is allowed while dialling, or in preview for a contact that was
                    // already rebooted. It needs an activity and an outbound ("O") initial
                    // direction. When RestrictRebootToMaxAttempts is set, it also needs the same
                    // attempts and callback check used for a trial call.
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceRebootCall,
                        ((cinfo.State == 'D') || ((cinfo.State == 'P' && !string.IsNullOrEmpty(cinfo.RebootedId))))
                            && !string.IsNullOrEmpty(cinfo.ActivityId) && cinfo.InitialDirection == "O"
                            && (!sas.RestrictRebootToMaxAttempts || (cinfo.MaxAttempts > 0 && (cinfo.MinCBDate == DateTime.MinValue || cinfo.LastQualification == null)))
                    );
                    // Reconnect is allowed only while dialling with an activity. The attempts
                    // check applies only when RestrictReconnectToMaxAttempts is set.
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceReconnectCall,
                        (cinfo.State == 'D') && !String.IsNullOrEmpty(cinfo.ActivityId) && (!sas.RestrictReconnectToMaxAttempts || (cinfo.MaxAttempts > 0 && (cinfo.MinCBDate == DateTime.MinValue || cinfo.LastQualification == null)))
                    );
                    // In-call voice controls need a call that is not dialling or in preview and
                    // was not consulted by this same agent. Conference calls also block hold,
                    // retrieve, conference, spy and forward, but transfer and hangup stay
                    // available.
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceHold, !diallingOrPreview && !bConsultedBySameAgent && !cinfo.IsConference);
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceRetrieve, !diallingOrPreview && !bConsultedBySameAgent && !cinfo.IsConference);
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceTransfer, !diallingOrPreview && !bConsultedBySameAgent);
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceConference, !diallingOrPreview && !bConsultedBySameAgent && !cinfo.IsConference);
                    EnableActionIfChanged(request.Session, CommandCodes.ExternalSpy, !diallingOrPreview && !bConsultedBySameAgent && !cinfo.IsConference);
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceForward, !diallingOrPreview && !bConsultedBySameAgent && !cinfo.IsConference);
                    EnableActionIfChanged(request.Session, CommandCodes.VoiceHangup, !diallingOrPreview);

                    // The VoiceRecord command is updated only when the active role has no
                    // Supervisor bit, so a supervisor's VoiceRecord state is not changed here.
                    if ((sas.ActiveRole & ClientRoles.Supervisor) == 0)
                    {
                        EnableActionIfChanged(request.Session, CommandCodes.VoiceRecord, AgentRecordingAllowed(cinfo, sas), AgentRecordingFeedback(cinfo, sas));
                    }

                    // The third argument tells whether the command may be used. The fourth
                    // reflects whether the contact's recording mode is already Forbid (and Suspend
                    // for the next command).
                    EnableActionIfChanged(request.Session, CommandCodes.ForbidRecording,
                        RecordingForbiddenAllowed(cinfo, sas),
                        cinfo.RecordingForbidden == RecordingAuthorizationMode.Forbid
                    );
                    EnableActionIfChanged(request.Session, CommandCodes.SuspendRecording,
                        RecordingSuspendedAllowed(cinfo, sas),
                        cinfo.RecordingForbidden == RecordingAuthorizationMode.Suspend
                    );

                    EnableActionIfChanged(request.Session, CommandCodes.MailReply, false);
                    EnableActionIfChanged(request.Session, CommandCodes.MailReplySender, false);
                    EnableActionIfChanged(request.Session, CommandCodes.MailForward, false);
                    EnableActionIfChanged(request.Session, CommandCodes.ChatHold, false);
                    EnableActionIfChanged(request.Session, CommandCodes.ChatRetrieve, false);
                    EnableActionIfChanged(request.Session, CommandCodes.ChatHangup, false);
                    EnableActionIfChanged(request.Session, CommandCodes.ChatForward, false);
                    break;
                default:
                    break;
            }

            // A contact with a related id is marked as not a real contact. The related contact is
            // then ended through the overload that takes a session and agent state, with no
            // request, and receives {RelatedId, Id} as parameters.
            if (cinfo != null && cinfo.RelatedId != null)
            {
                cinfo.RealContact = false;
                ProcessActionTerminateContact(null, request.Session, sas, commands, new string[] { cinfo.RelatedId, cinfo.Id });
            }

            request.Reject(200);
        }

        /// <summary>
        /// Finds the contact by id under the agent-state lock, using the active contact when no id
        /// is given, and answers 404 when none matches. It marks the contact initiated once and,
        /// for chat contacts, makes the agent available for chat when AutoReady is not negative.
        /// </summary>
        private void ProcessActionStartScript(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            AgentStateMachine sas = request.Session["agent"] as AgentStateMachine;
            ContactInfo cinfo = null;
            lock (sas)
            {
                string ctxt = sas.ActiveContactId;
                if (parameters.Length >= 1)
                {
                    ctxt = parameters[0];
                }
                // A linear search with ordinal string equality, where the first matching contact
                // wins.
                for (int i = 0; i < sas.Contacts.Count; i++)
                {
                    if (sas.Contacts[i].Id == ctxt)
                    {
                        cinfo = sas.Contacts[i];
                        break;
                    }
                }
            }

            if (cinfo == null)
            {
                request.Reject(404);
                return;
            }

            if (!cinfo.Initiated)
            {
                cinfo.Initiated = true;

                m_Dispatcher.LockItem(DispatcherItemTypes.Contact, cinfo.Id);
                m_Dispatcher.TriggerItem(ZalriRex.Dispatcher.DispatcherItemTypes.Agent, sas.AgentID, "@@ContactInitiated", new object[] { cinfo.Id, cinfo.Script });
            }
            // A negative AutoReady value skips the chat availability step.
            if (cinfo.Media == 'C' && sas.AutoReady >= 0)
            {
                SetAvailableChat(request.Session, sas, true);
            }
            request.Reject(200);
        }

        private void ProcessActionTerminateContact(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters)
        {
            // Forwards to the five-argument overload with a null session and agent state, whereas
            // the active-contact handler passes a null request instead.
            ProcessActionTerminateContact(request, null, null, commands, parameters);
        }

        //check legacy dialing count for the dialer legacy option
        private bool LegacyDialingCount
        {
            get
            {
                // Reads the dialer's "legacyDialingCount" setting. "true" or "false" is parsed as
                // a boolean, otherwise an integer above 0 means true, and anything else means
                // false. Example: "1" gives true, while "0" and "yes" give false.
                try
                {
                    if (m_DomainSettings.GetApplicationSettingsByServiceId("dialer") != null)
                    {
                        string s = m_DomainSettings.GetApplicationSettingsByServiceId("dialer").Settings["legacyDialingCount"];
                        bool value;
                        // A null setting fails both parses and gives false.
                        if (!bool.TryParse(s, out value))
                        {
                            int intValue;
                            if (int.TryParse(s, out intValue))
                            {
                                return intValue > 0;
                            }
                            else
                            {
                                return false;
                            }
                        }

                        return value;
                    }
                }
                catch
                {

                }
                // This is also the result when the dialer has no application settings, or when
                // reading the settings throws.
                return false;
            }
        }
    }
}
