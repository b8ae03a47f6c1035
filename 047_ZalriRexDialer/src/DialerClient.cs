using System;
using System.Collections.Generic;
using System.Linq;
using ZalriRex.Dispatcher;

namespace ZalriRex.Dialer
{
    public partial class DialerEngine
    {
        /// <summary>
        /// The dialer's link to the controller, through the dispatcher. A dial is the dial's item
        /// (DispatcherItemTypes.Call, the dial id) with its data (the request under "@@CustomerId",
        /// "@@ContactListId", "@@ActivityId", "@@Destination", ... "@@ExtendedCarrierId", then
        /// "@@Direction", "@@UUI", ...), then the "@@RequestDial" trigger on it, whose parameter
        /// holds the request, in this order: dial id, customer id, contact list id (the
        /// contact's id in its list), activity id, destination, media, target queue, target worker,
        /// description, locked dialing, manual, preview, black list verified, originator, carrier,
        /// location, resource, numbering rules evaluated, extended carrier. "@@CancelDial" cancels
        /// it; "@@DialingFinished" tells the dial is over for the dialer.
        /// </summary>
        public class DialerClient
        {
            private DialerEngine m_Engine;
            private Dictionary<string, DateTime> m_LastDialInfo = new Dictionary<string, DateTime>();

            public DialerClient(DialerEngine engine)
            {
                m_Engine = engine;
            }

            private DispatcherClient Dispatcher { get { return m_Engine.m_MainDispatcher; } }

            /// <summary>
            /// Sends a dial request. The parameters are named as the manual dials name them; the
            /// contacts' dials pass, in the same places: contact id (contactListId), lock id
            /// (externalId), ghost dial (dialAhead: the contact is shown to its agent, a preview),
            /// callback kind (clientDialerMode: 0 none, 1 callback, 2 targeted), import tag
            /// (clientDialerWorkerId), import sequence (dialingModeOverride), UUI
            /// (currentRecordedPhoneNumber), originator (agentFavoriteRecordedNumber), black list
            /// verified (agentListenToRecording), dial group (contactProperties), voicemail
            /// (phoneTypeId), voicemail resource, abandon proximity (ratioPredictive), no carrier
            /// caps hold (isManual), resource (recordedUrl), extended carrier
            /// (recordedPhoneNumber), the numbers the numbering rules gave (dialingHints), then
            /// the black list check to repeat after the numbering rules (recalc) and the dialing
            /// mode it checks for. False when the number is refused by that check
            /// (agentFavoriteCanceled then true).
            /// </summary>
            public bool Dial(string dialId, string customerId, string contactListId, string externalId, string activityId, ref string destination, MediaType media,
                string targetQueueId, string skillIds, string languages, string targetWorkerId, string description, bool dialAhead, int clientDialerMode,
                string clientDialerWorkerId, int dialingModeOverride, string currentRecordedPhoneNumber, ref string agentFavoriteRecordedNumber, ref string carrierId,
                string location, bool agentListenToRecording, string contactProperties, string phoneTypeId, string voicemailResource, float ratioPredictive,
                string dialHistory, DateTime? restrictedDialStartDate, bool isManual, ref string recordedUrl, ref string recordedPhoneNumber, List<string> dialingHints,
                out bool agentFavoriteCanceled, Func<string, int, int> recalc, int dialingMode)
            {
                agentFavoriteCanceled = false;
                if (m_Engine.DialerSettings.ReEvaluateBlackListAfterNumberingRules && recalc != null && !string.IsNullOrEmpty(destination) && recalc(destination, dialingMode) > 0)
                {
                    agentFavoriteCanceled = true;
                    return false;
                }
                string worker = targetWorkerId ?? m_Engine.GetLockedAgent(externalId);
                m_Engine.SetUUI(dialId, currentRecordedPhoneNumber);
                object[] request = new object[] {
                    dialId, customerId, contactListId, activityId, destination, media, targetQueueId, worker, description,
                    !string.IsNullOrEmpty(externalId), isManual, dialAhead, agentListenToRecording, agentFavoriteRecordedNumber, carrierId, location, recordedUrl,
                    dialingHints != null && destination != null && dialingHints.Contains(destination), recordedPhoneNumber };
                Dispatcher.AddItem(DispatcherItemTypes.Call, dialId);
                // The request also stays in the item's data, where the controller reads it.
                Dispatcher.SetItemData(DispatcherItemTypes.Call, dialId,
                    new string[] { "@@CustomerId", "@@ContactListId", "@@ActivityId", "@@Destination", "@@Media", "@@TargetQueue", "@@TargetWorker", "@@CustomerDescription",
                        "@@LockedDialing", "@@Manual", "@@Preview", "@@BlackListVerified", "@@Originator", "@@CarrierId", "@@Location", "@@ResourceId", "@@NumberingRulesEvaluated", "@@ExtendedCarrierId",
                        "@@Direction", "@@UUI", "@@Voicemail", "@@VoicemailResource", "@@DialHistory", "@@RestrictedDialStartDate", "@@DialGroup", "@@LockId" },
                    request.Skip(1).Concat(new object[] { "O", currentRecordedPhoneNumber, phoneTypeId, voicemailResource, dialHistory, restrictedDialStartDate, contactProperties, externalId }).ToArray());
                return Dispatcher.TriggerItem(DispatcherItemTypes.Call, dialId, "@@RequestDial", request);
            }

            /// <summary>
            /// Sends a dial whose call goes to the activity's queue when reached (no agent locked
            /// for it): the same request, not locked, no preview.
            /// </summary>
            public void EnqueueDial(string dialId, string customerId, string contactId, string activityId, string destination, MediaType media, string queueId, string skills, string languages,
                string targetHandler, string description, int callbackKind, string importTag, int importSequence, string uui, string originator, string carrierId, string locationId,
                bool blacklistVerified, string dialGroup)
            {
                string resourceId = null, extendedCarrierId = null;
                bool refused;
                Dial(dialId, customerId, contactId, null, activityId, ref destination, media, queueId, skills, languages, targetHandler, description, false, callbackKind, importTag, importSequence, uui,
                    ref originator, ref carrierId, locationId, blacklistVerified, dialGroup, null, null, 0, null, null, true, ref resourceId, ref extendedCarrierId, null, out refused, null, 0);
            }

            public void CancelDialing(string dialId)
            {
                Dispatcher.TriggerItem(DispatcherItemTypes.Call, dialId, "@@CancelDial", null);
            }

            /// <summary>
            /// The dial is over for the dialer ("@@DialingFinished" on the dial's item, with the
            /// id of the contact's last dial).
            /// </summary>
            public void DispatchDialingFinished(string dialId, string contactDialId)
            {
                Dispatcher.TriggerItem(DispatcherItemTypes.Call, dialId, "@@DialingFinished", contactDialId);
                m_Engine.DialFinished(dialId);
            }

            /// <summary>
            /// When the settings ask for it, tells the agents a contact is dialed for them
            /// ("@@AgentDialInfo" of each agent: destination, cleaned destination, contact display
            /// id, dialed number), at most once per agent in SendDialInfoToAgentsMaxRate
            /// milliseconds unless targeted.
            /// </summary>
            public void DispatchAgentInfo(DateTime dialingStart, string destination, string customerId, string description, string activityId, string[] agents, bool targeted)
            {
                if (!m_Engine.DialerSettings.SendDialInfoToAgents || agents == null || destination == null)
                    return;
                string cleaned = new string(destination.Where(c => char.IsDigit(c) || c == '+').ToArray());
                foreach (string agent in agents)
                {
                    lock (m_LastDialInfo)
                    {
                        DateTime last;
                        if (!targeted && m_LastDialInfo.TryGetValue(agent, out last) && dialingStart.Subtract(last).TotalMilliseconds < m_Engine.DialerSettings.SendDialInfoToAgentsMaxRate)
                            continue;
                        m_LastDialInfo[agent] = dialingStart;
                    }
                    Dispatcher.AddItem(DispatcherItemTypes.Agent, agent);
                    Dispatcher.SetItemData(DispatcherItemTypes.Agent, agent, "@@AgentDialInfo", new string[] { destination, cleaned, customerId ?? description, destination });
                }
            }
        }
    }
}
