/*
 * Decides whether the user of an HTTP session holds supervisor read rights on an object named by a
 * source id made of a type, an underscore and an id. The two shorter public overloads pass null
 * for the missing information and trace arguments into the full overload. That overload parses the
 * source id, caches each answer in the session and asks the AdminAccess object through the private
 * overload. The rest of the file declares a delegate that computes a field value from raw values,
 * a flag set of dialing remarks and two supervision category enumerations.
 */
using System;
using System.Collections.Generic;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.ApplicationServer
{
  //**REGIONS: GENERAL ****************************************************************************

  /// <summary>
  /// Checks the permission of Supervisor to access.
  /// </summary>
  internal class SupCheckFilter
  {
    /// <summary>
    /// Checks the permission with only two parameters.
    /// </summary>
    /// <param name="adminAccess">Access to admin for given site.</param>
    /// <param name="session">Open session for current connected user.</param>
    /// <param name="sourceId">SourceId.</param>
    /// <returns></returns>
    public static bool IsAllowed(AdminAccess adminAccess, IHttpSession session, string sourceId)
    {
      // Passes null information, so the answer is cached under the source id followed by an
      // asterisk.
      return IsAllowed(adminAccess, session, sourceId, null);
    }

    /// <summary>
    /// Checks the permission of Supervisor to access.
    /// </summary>
    /// <param name="adminAccess">Access to admin for given site.</param>
    /// <param name="session">Open session for current connected user.</param>
    /// <param name="sourceId">SourceId.</param>
    /// <param name="information">Information.</param>
    /// <returns></returns>
    public static bool IsAllowed(
      AdminAccess adminAccess, IHttpSession session, string sourceId, string information)
    {
      // Passes no trace, so a cached answer is returned when present and a new answer is stored.
      return IsAllowed(adminAccess, session, sourceId, information, null);
    }

    /// <summary>
    /// Checks the permission of Supervisor to access.
    /// </summary>
    /// <param name="adminAccess">Access to admin for given site.</param>
    /// <param name="session">Open session for current connected user.</param>
    /// <param name="sourceId">SourceId.</param>
    /// <param name="information">Information.</param>
    /// <param name="trace">Specifys wheter the action should be traced. This is default null..</param>
    /// <returns></returns>
    public static bool IsAllowed(
      AdminAccess adminAccess, IHttpSession session, string sourceId, string information, IMonitoring trace)
    {
      // retrieve typeId
      int index = sourceId.IndexOf('_');
      // A source id with no underscore carries no target type, so it is allowed at once and the
      // answer is not cached.
      if (index < 0)
        return true;

      // These defaults stay in place when parsing below fails, so the rights check then runs with
      // target type Any and a null target id.
      var targetType = RestrictionTargetType.Any;
      string targetId = null;
      var informationLevel = RestrictionInformationLevel.Off;

      //lookup in cache
      string key = sourceId + (information ?? "*");

      //retrieve caching object
      SortedDictionary<string, bool> allowedViews = null;
      // The cache lives in the session under "AllowedViews" and is keyed by the source id plus the
      // information, or plus an asterisk when the information is null; for example "Queue_7" with
      // no information becomes "Queue_7*". The dictionary is created and stored on the first call
      // for a session.
      if (session.ContainsKey("AllowedViews"))
        allowedViews = session["AllowedViews"] as SortedDictionary<string, bool>;
      else
      {
        allowedViews = new SortedDictionary<string, bool>();
        session["AllowedViews"] = allowedViews;
      }

      //bypass caching if needed.
      if (allowedViews.ContainsKey(key))
      {
        // With a trace, a cached answer is only logged and the check runs again, so traced calls
        // always reach AdminAccess; without a trace, the cached answer is returned directly.
        if (trace != null)
          trace.Log("Cache entry found for " + key + ", would return " + allowedViews[key], "AllowedView", MonitoringLevel.Verbose);
        else
          return allowedViews[key];
      }

      bool allowed;

      try
      {
        // For "Supervisors_42" the prefix "Supervisors" is replaced by "Agent" before parsing, so
        // it is checked as agent 42; the parse ignores case, so a prefix that differs from a
        // member name only in letter case still matches.
        string tempTargetType = sourceId.Substring(0, index);
        if(sourceId.Substring(0,index).Equals("Supervisors"))
        {
          tempTargetType = "Agent";
        }
        targetType = (RestrictionTargetType)Enum.Parse(typeof(RestrictionTargetType), tempTargetType, true);
        // The id is everything after the first underscore, so "Team_a_b" gives the target id
        // "a_b".
        targetId = sourceId.Substring(index+1);
       
        // The logged information level is always Off, since nothing in this method changes it.
        if (trace != null)
          trace.Log("TargetType:" + targetType.ToString() + " TargetId:" + targetId + " InfoLevel:" + informationLevel.ToString(), "AllowedView", MonitoringLevel.Verbose);
      }
      catch (Exception ex)
      {
        // A prefix that names no member of RestrictionTargetType makes Enum.Parse throw. The
        // exception is only logged when tracing and otherwise ignored, and the check continues
        // with the defaults set above.
        if (trace != null)
          trace.Log(ex.Message, "AllowedView", MonitoringLevel.Verbose);
      }

      // The user checked is the session's "AgentID" entry; if that entry is not a string, the
      // as-cast gives null.
      allowed = IsAllowed(adminAccess, session["AgentID"] as string, targetType, targetId);

      // Traced calls never write their answer into the cache, so tracing does not change later
      // untraced answers. Untraced calls add the answer, and the exception that Add raises when
      // the key is already present is discarded, so the first stored answer stays.
      if (trace != null)
        trace.Log("Returning " + allowed, "AllowedView", MonitoringLevel.Verbose);
      else
        //Ignore duplicate entry exception
        try { allowedViews.Add(key, allowed); }
        catch { }

      return allowed;
    }

    /// <summary>
    /// Checks the permission.
    /// </summary>
    /// <param name="adminAccess">Access to admin for given site.</param>
    /// <param name="userId">Unique Id of user.</param>
    /// <param name="targetType">Target True/False.</param>
    /// <param name="targetId">Unique Id of target.</param>
    /// <returns></returns>
    static bool IsAllowed(AdminAccess adminAccess, string userId, RestrictionTargetType targetType, string targetId)
    {
      // Looks up the admin object for the parsed type and id; the rights check returns a nullable
      // result, and GetValueOrDefault turns a null into false.
      AdminObject targetObject = adminAccess.GetObject(targetType, targetId);
      if (targetObject != null)
        return adminAccess.HasSupervisorReadRight(userId, targetObject).GetValueOrDefault();
      else
      {
        // An object that cannot be found is written to the "Supervision" trace category and access
        // is denied.
        System.Diagnostics.Trace.WriteLine(String.Format("Could not get object with id {0} and type {1}", targetId, targetType), "Supervision");
        return false;
      }
    }
  }

  //**REGIONS: TELBEVEX ********************************************************************************

  /// <summary>
  /// Represents the field requested to compute a value.
  /// </summary>
  /// <param name="fields">Field Helper.</param>
  /// <param name="rawValues">An array of arbitrary objects to compute the value.</param>
  /// <returns></returns>
  public delegate object ComputeDelegate(FieldHelper[] fields, object[] rawValues);

  //**REGIONS: ENUMERATIONS ***********************************************************************

  /// <summary>
  /// Represents the reasons for which a program can be closed.
  /// </summary>
  [Flags]
  public enum DialRemark : int
  {
    /// <summary>
    /// No remark.
    /// </summary>
    None = 0,  //b00000
    /// <summary>
    /// The program is running.
    /// </summary>
    UpAndRunning = 1 << 0,  //b00001
    /// <summary>
    /// The program has been paused.
    /// </summary>
    Paused = 1 << 1,  //b00010
    /// <summary>
    /// The dialing group is not defined.
    /// </summary>
    NoDialingGroup = 1 << 2, //b00100
    /// <summary>
    /// The program closed due to an abandon rate limit.
    /// </summary>
    AbandonRateLimit = 1 << 3, //b01000
    /// <summary>
    /// The program closed due to a limit set on the maximum number.
    /// </summary>
    MaxDialPerAgentLimit = 1 << 4,  //b010000
    /// <summary>
    /// The program closed due to the max number of lines restriction selected by the user.
    /// </summary>
    LinesRestrictionLimit = 1 << 5,  //b0100000
    /// <summary>
    /// The program is closed due to no more dialable records.
    /// </summary>
    DialiableRecordsLimit = 1 << 6,  //b1000000
    /// <summary>
    /// The program is closed due to a high congestion ration.
    /// </summary>
    HighCongestionRatio = 1 << 7, //b10000000
    /// <summary>
    /// The program is closed because the congestion ration is too high.
    /// </summary>
    CongestionRatioPreventsDialing = 1 << 8, //b100000000
    /// <summary>
    /// The Program is closed because the number of locked calls exceeds the number of logged-in agents in the dialing group.
    /// </summary>
    MoreLockedCallsThanLockedAgents = 1 << 9, //b1000000000
  }

  /// <summary>
  /// This enumerator is used to identify supervision categories.
  /// </summary>
  enum IxlaVelCategory : int
  {
    /// <summary>
    /// General agents supervision.
    /// </summary>
    Agents = 0,
    /// <summary>
    /// Realtime supervision for agents.
    /// </summary>
    AgentsRealTime = 1,
    /// <summary>
    /// History supervision for agent.
    /// </summary>
    AgentsHistory = 2,
    /// <summary>
    /// Production counters for agents.
    /// </summary>
    AgentsProduction = 3,
    /// <summary>
    /// General inbounds supervision.
    /// </summary>
    Inbounds = 4,
    /// <summary>
    /// Realtime supervision for inbounds.
    /// </summary>
    InboundsRealTime = 5,
    /// <summary>
    /// History supervision for inbounds.
    /// </summary>
    InboundsHistory = 6,
    /// <summary>
    /// Production counters for inbounds.
    /// </summary>
    InboundsProduction = 7,
    /// <summary>
    /// General outbounds supervision.
    /// </summary>
    Outbounds = 8,
    /// <summary>
    /// Supervision for contactlist from outbounds.
    /// </summary>
    OutboundsContactListInfo = 9,
    /// <summary>
    /// Supervision remarks for outbounds.
    /// </summary>
    OutboundsRemarks = 10,
    /// <summary>
    /// Realtime supervision for outbounds.
    /// </summary>
    OutboundsRealTime = 11,
    /// <summary>
    /// History supervision for outbounds.
    /// </summary>
    OutboundsHistory = 12,
    /// <summary>
    /// Production counters for outbounds.
    /// </summary>
    OutboundsProduction = 13,
    /// <summary>
    /// General queues supervision.
    /// </summary>
    Queues = 14,
    /// <summary>
    /// Realtime supervision for queues.
    /// </summary>
    QueuesRealTime = 15,
    /// <summary>
    /// History supervision for queues.
    /// </summary>
    QueuesHistory = 16,
    /// <summary>
    /// Admin queue information.
    /// </summary>
    QueuesAdmin = 17,
    /// <summary>
    /// General campaigns supervision.
    /// </summary>
    Campaigns = 18,
    /// <summary>
    /// Production counters for campaigns.
    /// </summary>
    CampaignsProduction = 19,
    /// <summary>
    /// Supervision for contactlist from campaigns.
    /// </summary>
    CampaignsContactListInfo = 20,
    /// <summary>
    /// General teams supervision.
    /// </summary>
    Teams = 21,
  }

  /// <summary>
  /// This enumerator is used to identify supervision categories to history
  /// collection.
  /// </summary>
  enum IxlaVelSimpleCategory : int
  {
    /// <summary>
    /// History of agggregates produced this historization process.
    /// </summary>
    None = 0,
    /// <summary>
    /// Agent supervision.
    /// </summary>
    Agent = 1,
    /// <summary>
    /// Inbound call supervision.
    /// </summary>
    Inbound = 2,
    /// <summary>
    /// Outbound call supervision.
    /// </summary>
    Outbound = 3,
    /// <summary>
    /// Queue supervision.
    /// </summary>
    Queue = 4,
    /// <summary>
    /// Campaign supervision.
    /// </summary>
    Campaign = 5,
    /// <summary>
    /// Team supervision.
    /// </summary>
    Team = 6,
  }
}
