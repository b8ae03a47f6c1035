/*
 * Works out what happens after an agent finishes a contact by layering settings in a fixed order:
 * the global admin defaults, then the contact's activity, its team, its last qualification and
 * finally the agent. ComputeWrapupTime builds up four things across those layers: a wait in
 * seconds, a mask of requested options, a mask of denied options and an optional extendable flag.
 * It turns them into the force-terminate and force-ready outputs. ComputeAutoReadyDelay follows
 * the same layer order for an auto-ready delay but tracks only the Ready bit. Both methods look up
 * the team through dispatcher item data for the contact, log after each applied layer, and clamp
 * negative results to zero.
 */
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Admin;
using ZalriRex.Dispatcher;
using Belnolia.Applications.AgentExtensions;

namespace Belnolia.Applications {
  public partial class ClientApp : ClientBaseApplication, IAgentExtensionRegistrar {

    // compute wrapup time
    // parameters: (i) persistent agent state; (ii) contact being wrapped (peer call, IM or other);
    // when multiple parameters are populated by cascading activity / team / qualification / agent elements, last-in supersedes former values
    // returns: wrapup time in seconds
    // returns: force terminate - true if wrapup must be terminated when wrapup time has expired (default=false)
    // returns: force ready - flag if agent must be set ready by default mechanism when wrapup time has expired (default=false)
    private int? ComputeWrapupTime(
        AgentStateMachine state,
        ContactInfo cInfo,
        out bool forceTerminate,
        out bool forceReady,
        out bool extendable,
        out PostWrapupOption options) {

      // T17627; include (true) Ready option in AdminAccess PostWrapupOptions
      // T18705; allow to revert to false for new version in Wrapup
      bool IncludeReadyOption = true;

      // The agent and contact ids form the context for every log line below, so all entries for
      // one computation can be grouped together.
      const string logHead = "WrapupTime";
      string logContext = logHead + " A:" + state.AgentID + " C:" + cInfo.Id;

      // The global wrapup time is the starting value that each layer may then add to, subtract
      // from or replace.
      int wait = m_AdminAccess.WrapupTime;

      // Allowed and denied options are collected separately and combined only at the end as
      // requests & ~denies. As a result, a deny at any layer beats an allow at any other layer,
      // whatever their order.
      PostWrapupOption requests = PostWrapupOption.None;
      PostWrapupOption denies = PostWrapupOption.None;

      requests |= m_AdminAccess.AllowedPostWrapupOptions;
      // IncludeReadyOption is always true here, so denies are only accumulated. In the other
      // branch, denied bits are removed at once, and a later layer could then allow them again.
      if(IncludeReadyOption)
        denies |= m_AdminAccess.DeniedPostWrapupOptions;
      else requests &= ~m_AdminAccess.DeniedPostWrapupOptions;

      // A null value means no layer has stated whether the wrapup can be extended yet. It is kept
      // distinct from false so the first layer with a value can set it.
      bool? extend = m_AdminAccess.WrapupExtendable;

      BaseApplication.Monitoring.Log(
        "Default is " + wait.ToString()
          + "; requests " + requests.ToString()
          + "; denies " + denies.ToString()
          + (extend == null ? "" : "; exten " + extend)
        , logContext
        , MonitoringLevel.Info
        );

      // Both force flags start false and are set only from the final combined mask near the end.
      forceTerminate = forceReady = false;

      IActivity activity = null;
      Team team = null;
      Qualification qualif = null;
      // If AdminAgent is not an Agent, the cast gives null and the agent layer is skipped.
      Agent agent = state.AdminAgent as Agent;

      // The activity layer applies only when the contact carries an activity id and the lookup
      // returns an object.
      if(cInfo.ActivityId != null) {
        activity = m_AdminAccess.GetActivity(cInfo.ActivityId);
      }

      // The team id comes from the dispatcher's "@@Team" item data for this contact. A missing or
      // non-string value gives null and skips the team layer.
      string teamId = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, cInfo.Id, "@@Team") as string;

      if(teamId != null) {
        team = m_AdminAccess.GetTeam(teamId);
      }

      // The qualification layer uses the contact's last qualification only.
      if(cInfo.LastQualification != null) {
        qualif = m_AdminAccess.GetQualification(cInfo.LastQualification);
      }

      // Each layer reads its time adjustment from its own allowed-option bits, not from the
      // accumulated requests. This means a bit inherited from an earlier layer does not change the
      // wait again.
      if(activity != null) {
        requests |= activity.AllowedPostWrapupOptions;
        if(IncludeReadyOption) {
          denies |= activity.DeniedPostWrapupOptions;
        } else requests &= ~activity.DeniedPostWrapupOptions;

        // Increment, decrement and set are applied in that order, so Set wins within a layer.
        // Example: with a default of 30 and an activity WrapupTime of 10, Increment gives 40.
        // Adding Decrement brings it back to 30, and adding Set makes it 10.
        if(((int)activity.AllowedPostWrapupOptions & (int)PostWrapupOption.WrapupTimeIncrement) != 0)
          wait += activity.WrapupTime;

        if(((int)activity.AllowedPostWrapupOptions & (int)PostWrapupOption.WrapupTimeDecrement) != 0)
          wait -= activity.WrapupTime;

        if(((int)activity.AllowedPostWrapupOptions & (int)PostWrapupOption.WrapupTimeSet) != 0)
          wait = activity.WrapupTime;

        // When a value already exists, a layer can only turn extension off: false forces false,
        // and true keeps the earlier value. Example: admin true, then activity false, gives false,
        // and a later team true leaves it false. With admin null, activity true gives true.
        if(activity.WrapupExtendable != null) {
          if(IncludeReadyOption && extend != null) {
            extend = activity.WrapupExtendable.Value ? extend : false;
          } else extend = activity.WrapupExtendable.Value;
        }

        BaseApplication.Monitoring.Log(
          "Activity " + activity.Id
            + " applied; Delay " + wait.ToString()
            + "; requests " + requests.ToString()
            + "; denies " + denies.ToString()
            + (extend == null ? "" : "; exten " + extend)
          , logContext
          , MonitoringLevel.Info
          );
      }

      // The team layer repeats the activity steps using the team's options, time and extendable
      // value, on top of whatever the activity produced.
      if(team != null) {
        requests |= team.AllowedPostWrapupOptions;
        if(IncludeReadyOption) {
          denies |= team.DeniedPostWrapupOptions;
        } else requests &= ~team.DeniedPostWrapupOptions;

        if(((int)team.AllowedPostWrapupOptions & (int)PostWrapupOption.WrapupTimeIncrement) != 0)
          wait += team.WrapupTime;

        if(((int)team.AllowedPostWrapupOptions & (int)PostWrapupOption.WrapupTimeDecrement) != 0)
          wait -= team.WrapupTime;

        if(((int)team.AllowedPostWrapupOptions & (int)PostWrapupOption.WrapupTimeSet) != 0)
          wait = team.WrapupTime;

        if(team.WrapupExtendable != null) {
          if(IncludeReadyOption && extend != null) {
            extend = team.WrapupExtendable.Value ? extend : false;
          } else extend = team.WrapupExtendable.Value;
        }

        BaseApplication.Monitoring.Log(
          "Team " + team.Id
            + " applied; Delay " + wait.ToString()
            + "; requests " + requests.ToString()
            + "; denies " + denies.ToString()
            + (extend == null ? "" : "; exten " + extend)
          , logContext
          , MonitoringLevel.Info
          );
      }

      // The qualification layer is applied after the team, so its Set bit replaces any wait the
      // earlier layers built up.
      if(qualif != null) {
        requests |= qualif.AllowedPostWrapupOptions;
        if(IncludeReadyOption) {
          denies |= qualif.DeniedPostWrapupOptions;
        } else requests &= ~qualif.DeniedPostWrapupOptions;

        if(((int)qualif.AllowedPostWrapupOptions & (int)PostWrapupOption.WrapupTimeIncrement) != 0)
          wait += qualif.WrapupTime;

        if(((int)qualif.AllowedPostWrapupOptions & (int)PostWrapupOption.WrapupTimeDecrement) != 0)
          wait -= qualif.WrapupTime;

        if(((int)qualif.AllowedPostWrapupOptions & (int)PostWrapupOption.WrapupTimeSet) != 0)
          wait = qualif.WrapupTime;

        if(qualif.WrapupExtendable != null) {
          if(IncludeReadyOption && extend != null) {
            extend = qualif.WrapupExtendable.Value ? extend : false;
          } else extend = qualif.WrapupExtendable.Value;
        }

        BaseApplication.Monitoring.Log(
          "Qualification " + qualif.Id
            + " applied; Delay " + wait.ToString()
            + "; requests " + requests.ToString()
            + "; denies " + denies.ToString()
            + (extend == null ? "" : "; exten " + extend)
          , logContext
          , MonitoringLevel.Info
          );
      }

      // The agent layer is last, so its Set bit decides the final wait and its false extendable
      // value is final.
      if(agent != null) {
        requests |= agent.AllowedPostWrapupOptions;
        if(IncludeReadyOption) {
          denies |= agent.DeniedPostWrapupOptions;
        } else requests &= ~agent.DeniedPostWrapupOptions;

        if(((int)agent.AllowedPostWrapupOptions & (int)PostWrapupOption.WrapupTimeIncrement) != 0)
          wait += agent.WrapupTime;

        if(((int)agent.AllowedPostWrapupOptions & (int)PostWrapupOption.WrapupTimeDecrement) != 0)
          wait -= agent.WrapupTime;

        if(((int)agent.AllowedPostWrapupOptions & (int)PostWrapupOption.WrapupTimeSet) != 0)
          wait = agent.WrapupTime;

        if(agent.WrapupExtendable != null) {
          if(IncludeReadyOption && extend != null) {
            extend = agent.WrapupExtendable.Value ? extend : false;
          } else extend = agent.WrapupExtendable.Value;
        }

        BaseApplication.Monitoring.Log(
          "Agent " + agent.Id
            + " applied; Delay " + wait.ToString()
            + "; requests " + requests.ToString()
            + "; denies " + denies.ToString()
            + (extend == null ? "" : "; exten " + extend)
          , logContext
          , MonitoringLevel.Info
          );
      }

      // If no layer ever gave an extendable value, the result defaults to not extendable.
      if(extend != null) {
        extendable = extend.Value;
      } else extendable = false;

      // Example: requests of ForceReady|Ready with denies of Ready give options of ForceReady. As
      // a result, forceReady becomes true.
      options = requests & ~denies;

      if((options & PostWrapupOption.ForceTerminate) != 0)
        forceTerminate = true;

      if((options & PostWrapupOption.ForceReady) != 0)
        forceReady = true;

      // Decrements can push the wait below zero, for example a default of 5 minus a team time of
      // 20, so the result is clamped to 0.
      if(wait < 0) wait = 0;

      BaseApplication.Monitoring.Log(
        "WrapupTime result: " + wait.ToString()
          + " FT:" + forceTerminate.ToString() + " FR:" + forceReady.ToString()
          + " EX:" + extend
        , logContext
        , MonitoringLevel.Info
        );

      // Every path returns a number; this method never returns null.
      return wait;
    }

    // compute autoready delay
    // parameters: (i) persistent agent state; (ii) contact being wrapped (peer call, IM or other);
    // when multiple parameters are populated by cascading activity / team / qualification / agent elements, last-in supersedes former values
    // returns: autoready delay in seconds or NULL if autoready is denied / disabled
    private int? ComputeAutoReadyDelay(AgentStateMachine state, ContactInfo cInfo) {
      // T17627; include (true) Ready option in AdminAccess PostWrapupOptions
      // T18705; allow to revert to false for new version in Wrapup
      bool IncludeReadyOption = true;

      // Only the value "O" selects the outbound default. Any other direction, including null, uses
      // the inbound delay.
      int delay = cInfo.Direction == "O" ?
        m_AdminAccess.OutboundAutoReadyDelay :
        m_AdminAccess.InboundAutoReadyDelay;

      // For auto-ready, only the Ready bit matters. requests becomes true if any layer allows
      // Ready.
      bool requests =
       (m_AdminAccess.AllowedPostWrapupOptions & PostWrapupOption.Ready) != 0;

      // denies becomes true if any layer denies Ready. A single deny anywhere in the chain
      // therefore vetoes auto-ready at the end.
      bool denies = IncludeReadyOption &&
       (m_AdminAccess.DeniedPostWrapupOptions & PostWrapupOption.Ready) != 0;

      const string logHead = "AutoReady";
      string logContext = logHead + " A:" + state.AgentID + " C:" + cInfo.Id;

      BaseApplication.Monitoring.Log(
        "Default delay is " + delay.ToString()
        , logContext
        , MonitoringLevel.Info
        );

      IActivity activity = null;
      Team team = null;
      Qualification qualif = null;
      // Same layer lookups as in ComputeWrapupTime; an absent or unresolved layer is simply
      // skipped.
      Agent agent = state.AdminAgent as Agent;

      if(cInfo.ActivityId != null) {
        activity = m_AdminAccess.GetActivity(cInfo.ActivityId);
      }

      string teamId = m_Dispatcher.GetItemData(DispatcherItemTypes.Contact, cInfo.Id, "@@Team") as string;

      if(teamId != null) {
        team = m_AdminAccess.GetTeam(teamId);
      }

      if(cInfo.LastQualification != null) {
        qualif = m_AdminAccess.GetQualification(cInfo.LastQualification);
      }

      // The delay uses the AutoReady increment, decrement and set bits with AutoReadyDelay,
      // separately from the wrapup time bits. Example: inbound default 10, activity AutoReadyDelay
      // 5 with Increment gives 15.
      if(activity != null) {
        if(((int)activity.AllowedPostWrapupOptions & (int)PostWrapupOption.AutoReadyIncrement) != 0)
          delay += activity.AutoReadyDelay;

        if(((int)activity.AllowedPostWrapupOptions & (int)PostWrapupOption.AutoReadyDecrement) != 0)
          delay -= activity.AutoReadyDelay;

        if(((int)activity.AllowedPostWrapupOptions & (int)PostWrapupOption.AutoReadySet) != 0)
          delay = activity.AutoReadyDelay;

        // Allow and deny are combined with OR across layers, so the layer order affects only the
        // delay, not whether auto-ready is allowed.
        requests |= (activity.AllowedPostWrapupOptions & PostWrapupOption.Ready) != 0;
        if(IncludeReadyOption) {
          denies |= (activity.DeniedPostWrapupOptions & PostWrapupOption.Ready) != 0;
        }

        BaseApplication.Monitoring.Log(
          "Activity " + activity.Id
            + " applied, delay=" + delay.ToString()
            + "; requests " + requests.ToString()
            + "; denies " + denies.ToString()
          , logContext
          , MonitoringLevel.Info
          );
      }

      // The team adjusts the delay after the activity, and its Set bit discards the activity's
      // arithmetic.
      if(team != null) {
        if(((int)team.AllowedPostWrapupOptions & (int)PostWrapupOption.AutoReadyIncrement) != 0)
          delay += team.AutoReadyDelay;

        if(((int)team.AllowedPostWrapupOptions & (int)PostWrapupOption.AutoReadyDecrement) != 0)
          delay -= team.AutoReadyDelay;

        if(((int)team.AllowedPostWrapupOptions & (int)PostWrapupOption.AutoReadySet) != 0)
          delay = team.AutoReadyDelay;

        requests |= (team.AllowedPostWrapupOptions & PostWrapupOption.Ready) != 0;
        if(IncludeReadyOption) {
          denies |= (team.DeniedPostWrapupOptions & PostWrapupOption.Ready) != 0;
        }

        BaseApplication.Monitoring.Log(
          "Team " + team.Id
            + " applied, delay=" + delay.ToString()
            + "; requests " + requests.ToString()
            + "; denies " + denies.ToString()
          , logContext
          , MonitoringLevel.Info
          );
      }

      // The qualification is applied after the team, using the same rules.
      if(qualif != null) {
        if(((int)qualif.AllowedPostWrapupOptions & (int)PostWrapupOption.AutoReadyIncrement) != 0)
          delay += qualif.AutoReadyDelay;

        if(((int)qualif.AllowedPostWrapupOptions & (int)PostWrapupOption.AutoReadyDecrement) != 0)
          delay -= qualif.AutoReadyDelay;

        if(((int)qualif.AllowedPostWrapupOptions & (int)PostWrapupOption.AutoReadySet) != 0)
          delay = qualif.AutoReadyDelay;

        requests |= (qualif.AllowedPostWrapupOptions & PostWrapupOption.Ready) != 0;
        if(IncludeReadyOption) {
          denies |= (qualif.DeniedPostWrapupOptions & PostWrapupOption.Ready) != 0;
        }

        BaseApplication.Monitoring.Log(
          "Qualification " + qualif.Id
            + " applied, delay=" + delay.ToString()
            + "; requests " + requests.ToString()
            + "; denies " + denies.ToString()
          , logContext
          , MonitoringLevel.Info
          );
      }

      // The agent layer is last, so its Set bit decides the final delay.
      if(agent != null) {
        if(((int)agent.AllowedPostWrapupOptions & (int)PostWrapupOption.AutoReadyIncrement) != 0)
          delay += agent.AutoReadyDelay;

        if(((int)agent.AllowedPostWrapupOptions & (int)PostWrapupOption.AutoReadyDecrement) != 0)
          delay -= agent.AutoReadyDelay;

        if(((int)agent.AllowedPostWrapupOptions & (int)PostWrapupOption.AutoReadySet) != 0)
          delay = agent.AutoReadyDelay;

        requests |= (agent.AllowedPostWrapupOptions & PostWrapupOption.Ready) != 0;
        if(IncludeReadyOption) {
          denies |= (agent.DeniedPostWrapupOptions & PostWrapupOption.Ready) != 0;
        }

        BaseApplication.Monitoring.Log(
          "Agent " + agent.Id
            + " applied, delay=" + delay.ToString()
            + "; requests " + requests.ToString()
            + "; denies " + denies.ToString()
          , logContext
          , MonitoringLevel.Info
          );
      }

      // The delay is clamped before the decision, so a permitted auto-ready never returns a
      // negative value.
      if(delay < 0) delay = 0;

      // Example: admin allows Ready and the agent denies it, so requests becomes false.
      requests = requests && !denies;

      // Returns null when no layer allowed Ready or any layer denied it, even if a delay such as
      // 15 was computed.
      return requests ? delay : (int?)null;
    }
  }
}
