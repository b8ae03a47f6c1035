/*
 * Handles an offered call party from start to finish. It reads the activity and
 * original-conversation ids from user data, falling back to conversation properties, and stamps
 * the conversation with recording and server properties. It then validates the call against its
 * location's numbering rules and the blacklist. A call that resolves to an inbound activity goes
 * through statistics, line limits, planning, rejection, IVR or queueing. Without an activity it is
 * handled as a direct call to a registered endpoint, a phone command, an agent account or an
 * external number. Each rejection clears the conversation and returns, and a statistics contact id
 * is created before any routing statistics.
 */
using System;
using System.Text.RegularExpressions;

using ZalriRex.Dispatcher;
using ZalriRex.Admin;
using ZalriRex.Data;
using ZalriRex.Tools.Collections;
using ZalriRex.ApplicationServer.Diagnostics;
using Belnolia.Applications;

namespace ZalriRex.ApplicationServer
{
  public partial class TortaVik : ICtiController
  {
    #region


    /// <summary>
    /// Runs when a party is offered on this controller; every early exit clears the conversation,
    /// mostly with code 486.
    /// </summary>
    public void EvtPartyOffered(ICtiConversation conversation, ICtiParty party)
    {
      Monitoring.Log(string.Format("Party {0}({2}) in conversation {1} is offered on controller {3} (ANI:{4}, DNIS:{5})", party.DeviceDescription, conversation.Id, party.Role, m_Settings.ServerId, party.ANI, party.DNIS), "TortaVik");

      string callerId = null;
      string contactId = null;
      string ani = null;
      string dnis = null;

      // Values already in user data take priority; the property lookups below are used only when
      // these casts give null.
      string activityId = conversation.GetUserData(ConversationExtraData.kActivityID) as string;
      string conversationId = conversation.GetUserData(ConversationExtraData.kOriginalConversationID) as string;
      RelationTypes relationType = RelationTypes.Standard;
      if (activityId == null)
      {
        activityId = conversation.Properties["x-cr-con-act"];
      }

      // An original conversation id that comes only from the property marks this contact as
      // KnowledgeBase-related. The referenced conversation is then given this conversation's id as
      // its web callback id.
      if (conversationId == null)
      {
        conversationId = conversation.Properties["x-cr-con-con"];
        if (conversationId != null)
        {
          relationType = RelationTypes.KnowledgeBase;
          ConversationProperties convPropTmp = new ConversationProperties();
          convPropTmp.Add("x-cr-con", conversationId);
          ICtiConversation newConv = m_Core.GetConversation(convPropTmp);
          newConv.SetUserData(ConversationExtraData.kWebCallbackConversationID, conversation.Id);
        }
      }

      // The HTTP server root is published to the conversation only when it is configured.
      if (!String.IsNullOrEmpty(m_Settings.HttpServerRoot))
      {
        conversation.Properties.Add("x-cr-hsr", m_Settings.HttpServerRoot);
      }

      // A recording id is generated once per conversation; the "N" format gives 32 hex digits with
      // no hyphens.
      if (String.IsNullOrEmpty(conversation.Properties["x-cr-rec"]))
      {
        conversation.Properties.Add("x-cr-rec", System.Guid.NewGuid().ToString("N"));
      }

      // The recording mode is stored as its integer value, not its name.
      conversation.Properties.Add("x-cr-rcm", ((int)m_Admin.RecordingSettings.Mode).ToString());

      // When no caller id property exists yet, the party id is used.
      if (String.IsNullOrEmpty(conversation.Properties["x-cr-cid"]))
      {
        conversation.Properties.Add("x-cr-cid", party.ID);
      }

      // ani and dnis start as the short forms and may be rewritten by a numbering rule. fullAni
      // keeps the unmodified ANI for the registration and gateway checks below.
      ani = party.ShortANI;
      dnis = party.ShortDNIS;

      bool gateway = false;
      string fullAni = party.ANI;

      NumberingRule rule = null;
      Agent outboundServiceAgent = null;
      // A party with no location is rejected before any numbering rule is looked up.
      if (!string.IsNullOrEmpty(party.Location))
      {
        // Registered-phone branch: the rule is first matched on the agent's account as source,
        // then on the short ANI if no rule was found that way.
        if (!string.IsNullOrEmpty(m_Core.UriByRegistrationId(fullAni)))
        {
          outboundServiceAgent = m_Admin.GetAgent(party.Address);
          if (outboundServiceAgent != null)
          {
            rule = m_Admin.GetMatchingNumberingRule(party.Location, outboundServiceAgent.Account, party.ShortDNIS, NumberingCallType.Inbound);
          }
          if (rule == null)
          {
            rule = m_Admin.GetMatchingNumberingRule(party.Location, party.ShortANI, party.ShortDNIS, NumberingCallType.Inbound);
          }
        }
        else if (m_Core.IsGatewayRelated(fullAni) || !String.IsNullOrEmpty(party.ResourceId))
        {
          gateway = true;
          rule = m_Admin.GetMatchingNumberingRule(party.Location, party.ShortANI, party.ShortDNIS, NumberingCallType.Undefined);
        }
        else
        {
          Monitoring.Log(string.Format("Rejecting call (ANI:{0}, DNIS:{1}) because it is not coming from a gateway and not from a registered phone", party.ANI, party.DNIS), "TortaVik");
          conversation.Clear(486);
          return;
        }
      }
      else
      {
        Monitoring.Log(string.Format("Rejecting call (ANI:{0}, DNIS:{1}) because it is not linked to a location", party.ANI, party.DNIS), "TortaVik");
        conversation.Clear(486);
        return;
      }

      // Without a matching rule, ani and dnis keep their short forms and the call is not blocked
      // here.
      if (rule != null)
      {
        // A rule that forbids the call clears it and warns the originating agent when one was
        // identified.
        if (!rule.Allowed)
        {
          conversation.Clear(486);
          if (outboundServiceAgent != null)
          {
            WarningDestinationNotAllowed(outboundServiceAgent.Id);
          }
          return;
        }

        // Replacements change the local dnis and ani used for activity lookup and statistics;
        // party.ShortDNIS itself stays unchanged.
        if (!String.IsNullOrEmpty(rule.DestinationReplace))
        {
          dnis = rule.ApplyDestinationReplacement(dnis);
        }

        if (!String.IsNullOrEmpty(rule.SourceReplace))
        {
          ani = rule.ApplySourceReplacement(ani);
        }
      }

      // The blacklist is checked against the original short DNIS, not the replaced one; a positive
      // result rejects the call.
      if (CheckBlackList(null, null, party.ShortDNIS, -1) > 0)
      {
        conversation.Clear(486);
        if (outboundServiceAgent != null)
        {
          WarningDestinationNotAllowed(outboundServiceAgent.Id);
        }
        return;
      }

      // Contact  ID has to be generated before any other statphone event
      contactId = StatPhoneGetContactId();
      // Stored so later steps can read the contact id back from the conversation, as the enqueue
      // calls below do.
      conversation.SetUserData(ConversationExtraData.kStatPhoneContactId, contactId);

      InboundActivity activity = null;
      // An explicit activity id wins; if it names a non-inbound activity the cast gives null and
      // the call takes the direct-call branch.
      if (!String.IsNullOrEmpty(activityId))
      {
        activity = m_Admin.GetActivity(activityId) as InboundActivity;
      }
      else
      {
        // Otherwise the activity is resolved from the possibly replaced dnis, the voice media type
        // and the provider property.
        activity = m_Admin.GetInboundActivity(dnis, MediaType.Voice, conversation.Properties["x-cr-prov"]);
      }

      Monitoring.Log(string.Format("Party offered with short dnis {0}", party.ShortDNIS), "TortaVik");
      if (activity != null)
      {
        Monitoring.Log(string.Format("Activity is {0}", activity.Id), "TortaVik");

        // This setting decides whether statistics receive the replaced dnis or the full original
        // party.DNIS.
        if (m_Settings.NumberingRulesReplaceStatDestination)
        {
          StatPhoneContactOffered(contactId, conversationId, relationType, dnis, ani, conversation.Properties["x-cr-uui"], activity.Id, activity.CampaignId, conversation.Id, party.Location, conversation.Properties["x-cr-rec"], party.RestrictedShortANI, party.ResourceId, activity.PluginId);
        }
        else
        {
          StatPhoneContactOffered(contactId, conversationId, relationType, party.DNIS, ani, conversation.Properties["x-cr-uui"], activity.Id, activity.CampaignId, conversation.Id, party.Location, conversation.Properties["x-cr-rec"], party.RestrictedShortANI, party.ResourceId, activity.PluginId);
        }

        // Recording starts here only when both bits 0x1 and 0x8 of the mode are clear and the
        // activity needs recording. For example, mode 2 passes the bit test, while mode 9 skips
        // it.
        if (((int)m_Admin.RecordingSettings.Mode & 0x1) == 0 && ((int)m_Admin.RecordingSettings.Mode & 0x8) == 0 && m_Admin.RecordingNeeded(activity.Id))
        {
          StatPhoneContactRecordingStart(contactId, conversation.Properties["x-cr-rec"], string.Empty);
        }

        // This check comes after the offered statistics, so a refused call is still counted as
        // offered.
        if (!m_Core.IsInboundAllowed(party))
        {
          EvaluateAndPublishDynamicParameters(contactId, party.Location, null, activity.Id);
          conversation.Clear(486);
          return;
        }

        conversation.SetUserData(ConversationExtraData.kInboundActivity, activity);
        conversation.SetUserData(ConversationExtraData.kActivityID, activity.Id);
        conversation.SetUserData(ConversationExtraData.kListenAllowed, activity.ListenAllowed);

        // A negative Lines value disables the limit. With Lines = 2 and three active conversations
        // on the activity, busyLines = 3 > 2 and the call is refused.
        if (activity.Lines >= 0)
        {
          ICtiConversation[] conversations = m_Core.GetConversations(ConversationExtraData.kActivityID, activity.Id);
          int busyLines = 0;
          for (int nnc = 0; nnc < conversations.Length; ++nnc)
          {
            if (conversations[nnc].ActiveParties > 0)
            {
              ++busyLines;
            }
          }
          if (busyLines > activity.Lines)
          {
            EvaluateAndPublishDynamicParameters(contactId, party.Location, null, activity.Id);
            conversation.Clear(486);
            return;
          }
        }

        // Planning is evaluated against the server's local current time.
        ClosedAction closedActionApplicable = m_Admin.CheckPlanning(activity.Id, DateTime.Now);

        // Accepted is recorded for every non-rejecting activity, even one that is currently
        // closed.
        if (!activity.Reject) StatPhoneContactAccepted(contactId);

        if (closedActionApplicable != null)
        {
          StatActivityClosed(contactId, closedActionApplicable.ActionTypeValue, closedActionApplicable.Param);
          // An Accept overflow action falls through to normal handling; any other action runs the
          // overflow action and returns.
          if (closedActionApplicable.ActionTypeValue != OverflowAction.Accept)
          {
            conversation.Properties.Add("x-cr-act", activity.Id);
            conversation.Properties.Add("x-cr-con", contactId);
            fullAni = ani;
            if (fullAni.StartsWith("sip:", StringComparison.OrdinalIgnoreCase))
              fullAni = fullAni.Substring(4);
            int index = fullAni.IndexOf("@");
            if (index >= 0)
              fullAni = fullAni.Substring(0, index);
            // The routing ANI property carries the restricted short ANI, and the DNIS property
            // carries the original short DNIS.
            conversation.Properties.Add("x-cr-ani", party.RestrictedShortANI);
            conversation.Properties.Add("x-cr-dnis", party.ShortDNIS);
            AddDefaultLanguages(activity, conversation);
            AddDefaultSkills(activity, conversation);
            ExecuteOverflowAction(contactId, closedActionApplicable, conversation, activity);
            EvaluateAndPublishDynamicParameters(contactId, party.Location, null, activity.Id);
            return;
          }
        }

        // Rejecting activities clear the offered party with 404, after the closed-planning check
        // has had its chance to apply an overflow action.
        if (activity.Reject)
        {
          EvaluateAndPublishDynamicParameters(contactId, party.Location, null, activity.Id);
          conversation.Clear(party, 404);
          return;
        }

        if (activity.Ring)
        {
          party.Ring();
        }

        conversation.Properties.Add("x-cr-act", activity.Id);
        conversation.Properties.Add("x-cr-con", contactId);
        fullAni = ani;
        if (fullAni.StartsWith("sip:", StringComparison.OrdinalIgnoreCase))
          fullAni = fullAni.Substring(4);
        int pos = fullAni.IndexOf("@");
        if (pos >= 0)
          fullAni = fullAni.Substring(0, pos);
        conversation.Properties.Add("x-cr-ani", party.RestrictedShortANI);
        conversation.Properties.Add("x-cr-dnis", party.ShortDNIS);
        // The alternate profit is used when the regex matches anywhere in the replaced ani. For
        // example, rule "^33" with ani "33612" selects AlternateInitialProfit.
        if (!string.IsNullOrEmpty(activity.AlternateInitialProfitRule) && Regex.Matches(ani, activity.AlternateInitialProfitRule).Count > 0)
        {
          conversation.Properties.Add("CRIVRprof", activity.AlternateInitialProfit.ToString());
          Monitoring.Log(string.Format("Initial profit is set to {0}", activity.AlternateInitialProfit), "TortaVik");
        }
        else
        {
          conversation.Properties.Add("CRIVRprof", activity.InitialProfit.ToString());
          Monitoring.Log(string.Format("Initial profit is set to {0}", activity.InitialProfit), "TortaVik");
        }

        // An IVR preprocessor takes precedence over a queue; when neither applies and no queue
        // property is set, the call is left without further routing here.
        if (activity.Preprocessor != null)
        {
          AddDefaultLanguagesProposal(activity, conversation);
          conversation.Properties.Add("x-cr-ivr", activity.PreprocessorId);
          // Any failure while reading the upload path is swallowed, so x-cr-upp is simply missing
          // and the call still proceeds to the IVR.
          try
          {
            conversation.Properties.Add("x-cr-upp", ((CrAdminHttpApplication)m_Settings.Domain["AdminServer"]).UploadPublicPath);
          }
          catch
          {
          }
          conversation.Properties.Add("x-cr-ivrcfg", activity.Id + ".cfg");
          conversation.Properties.Add("x-cr-acc", m_Settings.ServerId);
          conversation.SetUserData(ConversationExtraData.kPreprocessor, activity.Preprocessor);
          EvaluateAndPublishDynamicParameters(contactId, party.Location, activity.Preprocessor.Id, activity.Id);
          // The current queue is moved into CRIVRpreviousQueue, or an empty string if none, so the
          // IVR starts with no active queue.
          string queueIVR = conversation.Properties["CRIVRqueue"];
          conversation.Properties.Remove("CRIVRqueue");
          conversation.Properties.Add("CRIVRpreviousQueue", queueIVR ?? string.Empty);
          // All contact properties are dispatched before the IVR leg is created.
          DispatchAllContactProperties(conversation);
          conversation.MakeCall(party, VerifyDestination(conversation, new Destination(activity.Preprocessor.Resource, PartyRole.Ivr, activity.Preprocessor.Resource)));
        }
        else if (activity.Queue != null)
        {
          // Queue branch: the queue id is published, overflow state is reset, and an overflow
          // check timer is registered before the ACD enqueue.
          AddDefaultSkills(activity, conversation);
          AddDefaultLanguages(activity, conversation);
          conversation.Properties.Add("CRIVRqueue", activity.QueueId);
          Monitoring.Log(string.Format("Enqueue {0} for overflow checking", contactId), "TortaVik", MonitoringLevel.Business);
          ResetOverflowConditions(conversation, activity.QueueId);
          // The timer key is derived from the contact id, giving each contact its own overflow
          // entry that runs VerifyOverflow on the conversation.
          AsyncExecutionTimer.Global.Add(string.Format("Ovf{0}", contactId), conversation, 10000, VerifyOverflow);
          EvaluateAndPublishDynamicParameters(contactId, party.Location, null, activity.Id);
          DispatchACDContactEnqueue(conversation.GetUserData(ConversationExtraData.kStatPhoneContactId) as string, conversation.Id, conversation.Properties.ToNameValueCollection(), true);

        }
        else if (!string.IsNullOrEmpty(conversation.Properties["CRIVRqueue"]))
        {
          AddDefaultSkills(activity, conversation);
          AddDefaultLanguages(activity, conversation);
          Monitoring.Log(string.Format("Enqueue {0} for overflow checking", contactId), "TortaVik", MonitoringLevel.Business);
          ResetOverflowConditions(conversation, conversation.Properties["CRIVRqueue"]);
          AsyncExecutionTimer.Global.Add(string.Format("Ovf{0}", contactId), conversation, 10000, VerifyOverflow);
          EvaluateAndPublishDynamicParameters(contactId, party.Location, null, activity.Id);
          DispatchACDContactEnqueue(conversation.GetUserData(ConversationExtraData.kStatPhoneContactId) as string, conversation.Id, conversation.Properties.ToNameValueCollection(), true);

        }
      }
      else
      {
        // No matching activity: the call is treated as a direct call and checked against the
        // inbound permission first.
        conversation.Properties.Add("x-cr-acc", m_Settings.ServerId);
        if (!m_Core.IsInboundAllowed(party))
        {
          // Statistics for direct calls use empty activity and campaign ids.
          StatPhoneContactOffered(contactId, conversationId, relationType, party.DNIS, ani, conversation.Properties["x-cr-uui"], string.Empty, string.Empty, conversation.Id, party.Location, conversation.Properties["x-cr-rec"], party.RestrictedShortANI, party.ResourceId);

          EvaluateAndPublishDynamicParameters(contactId, party.Location, null, null);
          conversation.Clear(486);
          return;
        }

        // If the dialed number is a registered endpoint, the call is sent straight to it.
        string dialString = m_Core.UriByRegistrationId(party.DNIS);
        if (!string.IsNullOrEmpty(dialString))
        {
          party.Ring();

          // Caller-id precedence: an identified caller id, then the SIP format setting, then
          // "from=" with the ani, then a fixed "Direct call" label.
          callerId = GetCallerIdentification(party.ANI, m_Core.GetAssociationId(party.ANI), false);
          if (!string.IsNullOrEmpty(callerId))
          {
            dialString = IncludeHeaders(dialString, string.Format(m_Settings.OutboundOriginatorPattern, callerId));
          }
          else if (!string.IsNullOrEmpty(m_Settings.SipCallerIdentificationFormat))
          {
            // "{1}" and "{2}" are passed as literal text so those placeholders survive. For
            // example, format "from={0};x={1}" with ani 1001 gives "from=1001;x={1}".
            dialString = IncludeHeaders(dialString, string.Format(m_Settings.SipCallerIdentificationFormat, ani, "{1}", "{2}"));
          }
          else if (m_Settings.SipCallerIdentification)
          {
            dialString = IncludeHeaders(dialString, "from=" + ani);
          }
          else
          {
            dialString = IncludeHeaders(dialString, "from=Direct call");
          }

          StatPhoneContactOffered(contactId, conversationId, relationType, party.DNIS, ani, conversation.Properties["x-cr-uui"], string.Empty, string.Empty, conversation.Id, party.Location, conversation.Properties["x-cr-rec"], party.RestrictedShortANI, party.ResourceId);
          StatPhoneContactAccepted(contactId);
          string associationId = m_Core.GetAssociationId(party.DNIS);
          // When enabled, the agent associated with the dialed number is forced into pause before
          // the call is placed.
          if (m_Settings.DirectCallsForcePause && !string.IsNullOrEmpty(associationId))
          {     //Force pause
            m_DispatcherClient.TriggerItem(DispatcherItemTypes.Agent, associationId, "@@ForcePause", new object[] { string.Format("Forced to pause because handling a direct call!"), -22 });

          }
          // The leg is an Insider when the dialed number has an association, otherwise an
          // Outsider; a failed call clears with 486.
          if (!conversation.MakeCall(party, new Destination(dialString, !string.IsNullOrEmpty(associationId) ? PartyRole.Insider : PartyRole.Outsider, associationId)).IsSuccess)
          {
            conversation.Clear(486);
            return;
          }
        }
        else if (!string.IsNullOrEmpty(m_Settings.PhoneCommandsPrefix) && party.ShortDNIS.StartsWith(m_Settings.PhoneCommandsPrefix)) //C PHONE COMMANDS
        {
          conversation.SetUserData(ConversationExtraData.kPhoneCommand, party.ShortDNIS);

          if (!string.IsNullOrEmpty(party.ShortDNIS))
          {
            // A command needs a customer party; without one nothing is dialed and the method
            // returns.
            ICtiParty customer = conversation.Customer;
            if (customer != null)
            {
              string association = m_Core.GetAssociationId(customer.ANI);
              // The party address is replaced by the customer's association when it differs,
              // before the noise resource is connected.
              if (!string.IsNullOrEmpty(association) && !association.Equals(party.Address))
              {
                party.Address = association;
              }
              conversation.MakeCall(party, VerifyDestination(conversation, GetResource(conversation, PartyRole.Noise)));

              HandlePhoneCommand(party.ShortDNIS, customer.ANI, association);
            }
            return;
          }
        }
        else if (m_Settings.AllowDirectCalls || m_Settings.AllowInboundToAgentAccount) //D AGENT TO AGENT
        {
          string association = string.Empty;
          bool external = false;
          Agent outboundagent = m_Admin.GetAgentByAccount(dnis);
          if (outboundagent != null)
          {
            association = m_Core.UriByAssociationId(outboundagent.Id);
            external = false;

            // A known agent with no registered URI cannot be reached, so the call is cleared.
            if (string.IsNullOrEmpty(association))
            {
              conversation.Clear(486);
              return;
            }

            // With inbound-to-account enabled, the agent is dialed directly and the method returns
            // whether or not direct calls are allowed.
            if (m_Settings.AllowInboundToAgentAccount)
            {
              dialString = association;
              party.Ring();

              callerId = GetCallerIdentification(party.ANI, m_Core.GetAssociationId(party.ANI), false);
              if (!string.IsNullOrEmpty(callerId))
              {
                dialString = IncludeHeaders(dialString, string.Format(m_Settings.OutboundOriginatorPattern, callerId));
              }
              else if (!string.IsNullOrEmpty(m_Settings.SipCallerIdentificationFormat))
              {
                dialString = IncludeHeaders(dialString, string.Format(m_Settings.SipCallerIdentificationFormat, ani, "{1}", "{2}"));
              }
              else if (m_Settings.SipCallerIdentification)
              {
                dialString = IncludeHeaders(dialString, "from=" + ani);
              }
              else
              {
                dialString = IncludeHeaders(dialString, "from=Direct call");
              }

              StatPhoneContactOffered(contactId, conversationId, relationType, party.DNIS, ani, conversation.Properties["x-cr-uui"], string.Empty, string.Empty, conversation.Id, party.Location, conversation.Properties["x-cr-rec"], party.RestrictedShortANI, party.ResourceId);
              EvaluateAndPublishDynamicParameters(contactId, party.Location, null, null);

              StatPhoneContactAccepted(contactId);
              string associationId = outboundagent.Id;
              if (m_Settings.DirectCallsForcePause && !string.IsNullOrEmpty(associationId))
              {     //Force pause
                m_DispatcherClient.TriggerItem(DispatcherItemTypes.Agent, associationId, "@@ForcePause", new object[] { string.Format("Forced to pause because handling a direct call!"), -23 });

              }
              if (!conversation.MakeCall(party, new Destination(dialString, !string.IsNullOrEmpty(associationId) ? PartyRole.Insider : PartyRole.Outsider, associationId)).IsSuccess)
              {
                conversation.Clear(486);
              }
              return;
            }
          }
          else
          {
            // Unknown accounts keep the dnis as the target and are flagged as an external line.
            association = dnis;
            external = true;

            if (string.IsNullOrEmpty(conversation.Properties["x-cr-rec"]))
            {
              conversation.Properties.Add("x-cr-rec", System.Guid.NewGuid().ToString("N"));
            }

          }
          // Reaching here without direct calls allowed rejects the party with 404 after the
          // statistics are recorded.
          if (!m_Settings.AllowDirectCalls)
          {
            StatPhoneContactOffered(contactId, conversationId, relationType, party.DNIS, ani, conversation.Properties["x-cr-uui"], string.Empty, string.Empty, conversation.Id, party.Location, conversation.Properties["x-cr-rec"], party.RestrictedShortANI, party.ResourceId);
            EvaluateAndPublishDynamicParameters(contactId, party.Location, null, null);
            conversation.Clear(party, 404);
            return;
          }

          party.Ring();

          callerId = GetCallerIdentification(party.ANI, m_Core.GetAssociationId(party.ANI), false);
          Destination destinationTmp = InterpretDestination(association, party.Location);
          // A destination that cannot be interpreted for the party's location clears the call.
          if (destinationTmp == null)
          {
            conversation.Clear(486);
            return;
          }
          // Destinations that need a carrier get the code of the carrier that this lookup returns,
          // added as a provider header.
          if (destinationTmp.CarrierNeeded)
          {
            destinationTmp.RawValue = IncludeHeaders(destinationTmp.RawValue, "x-cr-prov=" + m_Admin.GetCarrier("defaultcarrier++++++++++++++++++").Code);
          }

          if (!string.IsNullOrEmpty(callerId))
          {
            destinationTmp.RawValue = IncludeHeaders(destinationTmp.RawValue, string.Format(m_Settings.OutboundOriginatorPattern, callerId));
          }
          else if (!string.IsNullOrEmpty(m_Settings.SipCallerIdentificationFormat))
          {
            destinationTmp.RawValue = IncludeHeaders(destinationTmp.RawValue, string.Format(m_Settings.SipCallerIdentificationFormat, ani, "{1}", "{2}"));
          }
          else if (m_Settings.SipCallerIdentification)
          {
            destinationTmp.RawValue = IncludeHeaders(destinationTmp.RawValue, "from=" + ani);
          }
          else
          {
            destinationTmp.RawValue = IncludeHeaders(destinationTmp.RawValue, "from=Direct call");
          }

          StatPhoneContactOffered(contactId, conversationId, relationType, party.DNIS, ani, conversation.Properties["x-cr-uui"], string.Empty, string.Empty, conversation.Id, party.Location, conversation.Properties["x-cr-rec"], party.RestrictedShortANI, party.ResourceId);
          StatPhoneContactAccepted(contactId);
          EvaluateAndPublishDynamicParameters(contactId, party.Location, null, null);

          // The conversation is marked as already initiated before the outbound leg is attempted.
          conversation.SetUserData(ConversationExtraData.kAlreadyInitiated, "true");


          PartyResult res = null;
          // For gateway calls res stays null, so the check below clears them with 486.
          if (!gateway)
          {
            // The outbound leg is an Insider with "customer" as its association value, and it
            // carries the external-line flag chosen above.
            Destination outboundDestination = new Destination(destinationTmp.RawValue, PartyRole.Insider, "customer");
            outboundDestination.ExternalLine = external;
            res = conversation.MakeCall(party, outboundDestination);
          }

          if (res == null || !res.IsSuccess)
          {
            conversation.Clear(486);
            return;
          }
        }
        else
        {
          // When no direct-call mode applies, the call is recorded as offered and the party is
          // rejected with 404.
          StatPhoneContactOffered(contactId, conversationId, relationType, party.DNIS, ani, conversation.Properties["x-cr-uui"], string.Empty, string.Empty, conversation.Id, party.Location, conversation.Properties["x-cr-rec"], party.RestrictedShortANI, party.ResourceId);
          EvaluateAndPublishDynamicParameters(contactId, party.Location, null, null);
          conversation.Clear(party, 404);
        }
      }
    }

    /// <summary>
    /// Callback taking an untyped state. Non-party states are only logged, and every exception is
    /// swallowed so the callback never throws.
    /// </summary>
    void SendCustomInfo(object state)
    {
      try
      {
        ICtiParty party = null;
        party = state as ICtiParty;
        Monitoring.Log(string.Format("SendCustomInfo (x-cr-mongroup purpose) on {0}", (party == null?"null":party.DeviceDescription)),
          "TortaVik", ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.Business);
        if (party != null)
        {
          party.SendCustomInfo();
        }
      }
      catch { }
    }
    #endregion
  }
}
