using System;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.SipServer
{
    /// <summary>
    /// The handlers of received requests, by method, called once per server transaction.
    /// </summary>
    public partial class UACore
    {
        private const string AllowedMethods = "INVITE, ACK, CANCEL, BYE, OPTIONS, REGISTER, SUBSCRIBE, NOTIFY, REFER, INFO, MESSAGE";

        private void Dispatch(SipRequest request)
        {
            switch (request.RequestLine.Method)
            {
                case SipRequest.Method.REGISTER:
                    Respond(request, m_Registrar.ProcessRegistrationRequest(request));
                    break;
                case SipRequest.Method.INVITE:
                    ProcessInvite(request);
                    break;
                case SipRequest.Method.BYE:
                    ProcessBye(request);
                    break;
                case SipRequest.Method.CANCEL:
                    ProcessCancel(request);
                    break;
                case SipRequest.Method.SUBSCRIBE:
                    ProcessSubscribe(request);
                    break;
                case SipRequest.Method.NOTIFY:
                    ProcessNotify(request);
                    break;
                case SipRequest.Method.REFER:
                    ProcessRefer(request);
                    break;
                case SipRequest.Method.INFO:
                    ProcessInfo(request);
                    break;
                case SipRequest.Method.MESSAGE:
                    if (GetDialog((SipMessage)request) == null) RespondNotAllowed(request);
                    else Respond(request, 200, "OK");
                    break;
                case SipRequest.Method.OPTIONS:
                    SipResponse options = new SipResponse(request, new SipResponse.ResponseStatus(200, "OK"));
                    options.SipHeaders.Others.Add("Allow", AllowedMethods);
                    options.SipHeaders.AllowEvents.Value = SupportedEventPackages;
                    Respond(request, options);
                    break;
                default:
                    RespondNotAllowed(request);
                    break;
            }
        }

        /// <summary>The ACK of a 2xx: it ends nothing, but shows the dialog is alive.</summary>
        private void ProcessAck(SipRequest request)
        {
            SipDialog dialog = GetDialog((SipMessage)request) as SipDialog;
            if (dialog == null)
            {
                Monitoring.Log(string.Format("ACK outside any dialog ({0})", request.SipHeaders.CallID.Value), "UACore");
                return;
            }
            dialog.LastRealActivity = DateTime.Now;
            dialog.LastActivity = DateTime.Now;
        }

        private void RespondNotAllowed(SipRequest request)
        {
            SipResponse response = new SipResponse(request, new SipResponse.ResponseStatus(405, "Method Not Allowed"));
            response.SipHeaders.Others.Add("Allow", AllowedMethods);
            Respond(request, response);
        }

        /// <summary>
        /// A new INVITE becomes a call (with its conversation) that the controllers handle; with
        /// no controller nobody routes it and it is refused. An INVITE in a dialog is a re-INVITE.
        /// </summary>
        private void ProcessInvite(SipRequest request)
        {
            if (request.SipHeaders.To.Parameters.Tag != null)
            {
                SipCall existing = GetSipCall(request.SipHeaders.CallID.Value);
                if (existing == null || existing.Dialog == null)
                {
                    Respond(request, 481, "Call/Transaction Does Not Exist");
                    return;
                }
                existing.Dialog.CurrentTransaction = request.Transaction as SipTransaction;
                existing.EvtReinvited();
                return;
            }
            if (Controllers.Length == 0)
            {
                Monitoring.Log(string.Format("No controller to route call {0} from {1}", request.SipHeaders.CallID.Value, request.SipHeaders.From.Uri), "UACore", MonitoringLevel.Warning);
                Respond(request, 480, "Temporarily Unavailable");
                return;
            }
            new SipCall(request, this, request.SipHeaders.From.Uri.CanonicalForm);
        }

        private void ProcessBye(SipRequest request)
        {
            SipDialog dialog = GetDialog((SipMessage)request) as SipDialog;
            if (dialog == null)
            {
                Respond(request, 481, "Call/Transaction Does Not Exist");
                return;
            }
            Respond(request, 200, "OK");
            DialogTerminated(dialog);
        }

        /// <summary>CANCEL: 200 for the CANCEL, 487 for the INVITE it cancels while unanswered.</summary>
        private void ProcessCancel(SipRequest request)
        {
            SipServerInviteTransaction invite = null;
            lock (m_ServerTransactions)
            {
                foreach (SipServerTransaction transaction in m_ServerTransactions)
                    if (transaction is SipServerInviteTransaction && transaction.MatchCancel(request))
                        invite = (SipServerInviteTransaction)transaction;
            }
            if (invite == null)
            {
                Respond(request, 481, "Call/Transaction Does Not Exist");
                return;
            }
            Respond(request, 200, "OK");
            SipResponse last = invite.LastResponse;
            if (last == null || last.Is1xx)
                invite.Process(new SipResponse(invite.InitialRequest, new SipResponse.ResponseStatus(487, "Request Terminated")));
        }

        /// <summary>
        /// SUBSCRIBE to a known event package: answered 200 with the granted Expires, then the
        /// subscription's first NOTIFY; a refresh goes to the dialog's subscription.
        /// </summary>
        private void ProcessSubscribe(SipRequest request)
        {
            string eventClass = request.SipHeaders.Event == null ? null : request.SipHeaders.Event.CanonicalForm;
            if (string.IsNullOrEmpty(eventClass) ||
                !(eventClass.Equals(MessageSummaryEventHandler.Name, StringComparison.OrdinalIgnoreCase) ||
                  eventClass.Equals(PresenceEventHandler.Name, StringComparison.OrdinalIgnoreCase) ||
                  eventClass.Equals(ReferEventHandler.Name, StringComparison.OrdinalIgnoreCase)))
            {
                SipResponse badEvent = new SipResponse(request, new SipResponse.ResponseStatus(489, "Bad Event"));
                badEvent.SipHeaders.AllowEvents.Value = SupportedEventPackages;
                Respond(request, badEvent);
                return;
            }
            int expires = request.SipHeaders.Expires < 0 ? m_Settings.DefaultSubscribeExpiration : request.SipHeaders.Expires;
            if (expires > 0 && expires < m_Settings.MinSubscribeExpiration)
            {
                SipResponse tooBrief = new SipResponse(request, new SipResponse.ResponseStatus(423, "Interval Too Brief"));
                tooBrief.SipHeaders.Others.Add("Min-Expires", m_Settings.MinSubscribeExpiration.ToString());
                Respond(request, tooBrief);
                return;
            }
            SipSubscribeDialog dialog = null;
            if (request.SipHeaders.To.Parameters.Tag != null)
            {
                dialog = GetSubscribeDialog(request);
                if (dialog == null)
                {
                    Respond(request, 481, "Subscription Does Not Exist");
                    return;
                }
            }
            else
            {
                foreach (ICtiController controller in Controllers)
                {
                    if (!controller.EvtSubscriptionRequested(request.RequestLine.URI.CanonicalForm, request.SipHeaders.From.Uri.CanonicalForm, eventClass))
                    {
                        Respond(request, 403, "Forbidden");
                        return;
                    }
                }
            }
            SipResponse response = new SipResponse(request, new SipResponse.ResponseStatus(200, "OK"));
            response.SipHeaders.Expires = expires;
            AddLocalContact(request, response);
            if (dialog == null)
            {
                dialog = new SipSubscribeDialog(this, request, response);
                lock (m_SubscribeDialogs) m_SubscribeDialogs[dialog.Key] = dialog;
            }
            Respond(request, response);
            dialog.ProcessSubscription(request, response);
        }

        /// <summary>NOTIFY of a subscription this server made (or of a REFER it sent in a call).</summary>
        private void ProcessNotify(SipRequest request)
        {
            SipSubscribeDialog dialog = GetSubscribeDialog(request);
            if (dialog == null)
            {
                SipDialog inviteDialog = GetDialog((SipMessage)request) as SipDialog;
                if (inviteDialog == null)
                {
                    Respond(request, 481, "Subscription Does Not Exist");
                    return;
                }
                dialog = new SipSubscribeDialog(inviteDialog);
                lock (m_SubscribeDialogs) m_SubscribeDialogs[dialog.Key] = dialog;
            }
            Respond(request, 200, "OK");
            dialog.ProcessNotification(request);
        }

        /// <summary>REFER in a call: 202, a refer subscription in the call's dialog, and the controller asked to transfer.</summary>
        private void ProcessRefer(SipRequest request)
        {
            SipDialog inviteDialog = GetDialog((SipMessage)request) as SipDialog;
            SipCall call = inviteDialog == null ? null : GetSipCall(inviteDialog.CallId);
            if (call == null || request.SipHeaders.ReferTo == null || string.IsNullOrEmpty(request.SipHeaders.ReferTo.Value))
            {
                Respond(request, call == null ? 481 : 400, call == null ? "Call/Transaction Does Not Exist" : "Missing Refer-To");
                return;
            }
            SipResponse response = new SipResponse(request, new SipResponse.ResponseStatus(202, "Accepted"));
            AddLocalContact(request, response);
            SipSubscribeDialog dialog = new SipSubscribeDialog(inviteDialog);
            lock (m_SubscribeDialogs) m_SubscribeDialogs[dialog.Key] = dialog;
            Respond(request, response);
            dialog.ProcessSubscription(request, response);
            SipConversation conversation = call.Conversation;
            if (conversation != null && conversation.Controller != null)
                conversation.Controller.EvtTransferRequested(conversation, conversation.SipParties[call], request.SipHeaders.ReferTo.Value);
        }

        /// <summary>INFO in a call: a DTMF relay body goes to the call; anything else is just acknowledged.</summary>
        private void ProcessInfo(SipRequest request)
        {
            SipDialog dialog = GetDialog((SipMessage)request) as SipDialog;
            SipCall call = dialog == null ? null : GetSipCall(dialog.CallId);
            if (call == null)
            {
                Respond(request, 481, "Call/Transaction Does Not Exist");
                return;
            }
            dialog.LastRealActivity = DateTime.Now;
            Respond(request, 200, "OK");
            IHttpHeader contentType = request.SipHeaders.Others["content-type"] ?? request.SipHeaders.Others["c"];
            string type = request.SipHeaders.ContentType.Value ?? (contentType == null ? null : contentType.Value);
            if (request.Body != null && request.Body.Length > 0 && type != null && type.IndexOf("dtmf", StringComparison.OrdinalIgnoreCase) >= 0)
                call.ProcessDtmf(request.Body);
        }

        private void AddLocalContact(SipRequest request, SipResponse response)
        {
            ChannelSettings channel = request.ClientChannel == null ? null : m_Settings.GetChannel(request.ClientChannel.ChannelSettingsKey);
            if (channel == null) return;
            response.SipHeaders.Contact.Add(new ContactHeader(new SipURI(false, channel.Key, null, m_Settings.FredOutgoingHostName,
                m_Settings.IgnorePublic ? channel.PrivatePort : channel.PublicPort)));
        }

        private SipSubscribeDialog GetSubscribeDialog(SipMessage message)
        {
            string id = SipSubscribeDialog.GetDialogId(message);
            if (id == null) return null;
            SipSubscribeDialog dialog;
            lock (m_SubscribeDialogs) m_SubscribeDialogs.TryGetValue(id, out dialog);
            return dialog;
        }
    }
}
