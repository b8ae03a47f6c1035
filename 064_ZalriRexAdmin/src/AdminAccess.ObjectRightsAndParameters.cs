/*
 * Decides what a user may do with admin objects, and resolves settings that stack in layers for a
 * contact: dynamic parameters, address book entries, whether to keep a recording, plugin settings
 * and transcription rule sets. The rights checks read an object's Id, OwnerUserId and
 * SecurityContextId by reflection, then walk ff and fd under mLock's reader lock. In those checks
 * any explicit denial ends the check at once, while grants only accumulate. The resolvers each
 * look up a fixed chain of related objects, such as global settings, location, preprocessor, team,
 * agent, campaign, activity and qualification, in an order set by each method. Later layers
 * override earlier ones, or the first specific level that has a value stops the search. Plugin
 * settings are stored as ';'-separated text pairing a plugin id with Base64-encoded UTF-8 JSON,
 * which is deserialized into a type named by the plugin; failures are logged through Monitoring
 * and yield null or false.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace ZalriRex.Admin
{
    /// <summary>
    /// This class envelops admin objects to make them compliant
    /// with UI controls' required attributes.
    /// </summary>
    public partial class AdminAccess
    {
        /// <summary>
        /// True when the object's Id names something tied to the agent's own teams: one of the
        /// agent's team ids, a QueueId in a crosspoint of one of those teams, or an agent in
        /// mAgents that shares one of those teams. Example: agent X and agent Y both belong to team
        /// T, so passing Y's object for X gives true through the third check while T is the current
        /// team.
        /// </summary>
        public bool IsRelatedToOwnAffectations(string userId, AdminObject admobj)
        {
            // A missing agent or a null object skips every check and ends in the final false.
            var agent = GetAgent(userId);
            if (agent != null && admobj != null)
            {
                //
                // Extract Id
                // 
                string aoid = null;
                // Reflection lets any AdminObject subtype be tested. The property must hold a
                // string, because 'as string' turns any other type into null and the method then
                // returns false.
                var aoid_prop = admobj.GetType().GetProperty("Id");
                if (aoid_prop != null)
                    aoid = aoid_prop.GetValue(admobj) as string;
                // Without a usable Id nothing can be related, so the answer is an immediate false.
                if (aoid == null)
                    return false;

                // 
                // First and foremost, I can always see my own teams and even
                // 
                foreach (var ateam in agent.AgentTeams)
                {
                    // string.Equals is an ordinal, case-sensitive comparison, so team ids must
                    // match exactly.
                    if (aoid.Equals(ateam.TeamId))
                        return true;

                    // Teams crosspoints
                    foreach (var props in ateam.Team.CrossPoints)
                    {
                        // A queue reached through a crosspoint of any of the agent's teams counts
                        // as related.
                        if (aoid.Equals(props.QueueId))
                            return true;
                    }

                    // Other agents with common teams
                    foreach (var commonAgent in mAgents)
                    {
                        // mAgents is scanned again for every team of the agent; only the agent
                        // whose Id equals the object id is examined further.
                        if (aoid.Equals(commonAgent.Id))
                        {
                            foreach (var commonAgentTeam in commonAgent.AgentTeams)
                            {
                                // Shared membership is judged against the team of the current
                                // outer iteration, so sharing any one team is enough.
                                if (commonAgentTeam.TeamId == ateam.TeamId)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            // Reached when no team, crosspoint or co-member matched, or when the agent or the
            // object was missing.
            return false;
        }
        // ---------------------------------
        // Rights methods
        // ---------------------------------

        public Nullable<bool> GetObjectRights(string userid, AdminObject admobj, string rightid, RightAction right)
        {
            // 
            // Extract Id, OwnerUserId and SecurityContextId
            // 
            string aoid = null;
            // Returns one of three states: true when the right is granted, false as soon as any
            // applicable role setting denies it, and null when no rule decided, which leaves the
            // caller to apply its own default. Identity and ownership shortcuts come first, then
            // the role settings.
            string aouid = null;
            string securityContextId = null;
            // A null admobj leaves Id, OwnerUserId and SecurityContextId all null, and every check
            // below runs with those nulls.
            if (admobj != null)
            {
                // Each property is read only when the runtime type declares it, and is kept only
                // when its value is a string.
                var aoid_prop = admobj.GetType().GetProperty("Id");
                if (aoid_prop != null)
                    aoid = aoid_prop.GetValue(admobj) as string;

                aoid_prop = admobj.GetType().GetProperty("OwnerUserId");
                if (aoid_prop != null)
                    aouid = aoid_prop.GetValue(admobj) as string;

                // SecurityContextId selects the entry looked up in the third stage of each role's
                // evaluation.
                aoid_prop = admobj.GetType().GetProperty("SecurityContextId");
                if (aoid_prop != null)
                    securityContextId = aoid_prop.GetValue(admobj) as string;
            }

            // 
            // First and foremost, I can always see my own object
            // 
            if (aoid != null && aoid == userid)
                return true;

            // 
            // Default agent can always see his own object
            // 
            if (userid == "defaultagent++++++++++++++++++++")
                return true;

            // 
            // Second, if I can own the object, then I can also see it
            // 
            if (aouid == userid)
                return true;

            // 
            // Third, look into all the roles that I belong to and check if any
            // role that I belong to has general rights on the object that I
            // want to read, write, create or delete.
            // 
            // If I'm a member of at least one role that has all rights on the object,
            // then I'm given that right on the object whatever other roles I 
            // can belong to say.
            // 
            // Otherwise, if I'm a member of at least one role that does not have that
            // right then I'm denied the right on the object whatever other roles I 
            // can belong to say. This is because if you deny me something at least once, 
            // then you deny me for good indeed.
            // 
            // Notice the assumption, I can be no role at all...
            // 
            bool hasGrantedTheRight = false;
            // The argument -1 makes the reader lock wait without a timeout, so this call blocks
            // until mLock can be read.
            mLock.AcquireReaderLock(-1);
            try
            {
                // Each ff entry whose AgentId equals userid links the user to a role by RoleId. A
                // user with several such entries has each of those roles checked in turn, and any
                // one of them can end the method with a denial.
                foreach (var roleMember in ff)
                {
                    if (roleMember.AgentId == userid)
                    {
                        foreach (var role in fd)
                        {
                            // Only the first fd role with the matching Id is evaluated, because
                            // the break at the end of this block leaves the fd loop and resumes
                            // with the next ff entry.
                            if (role.Id == roleMember.RoleId)
                            {
                                //
                                // This is me in role and this is the role!
                                //
                                Nullable<bool> hasTheRight;

                                // Default for general security
                                hasTheRight = new Nullable<bool>();
                                // Stage one reads the first default-setting entry of the role
                                // whatever its RightId, so the order of ObjectsSecurity decides
                                // which entry is read when several exist. A missing entry is
                                // neutral here, unlike in the next two stages.
                                ObjectSecurity securityDefault =
                                    role.ObjectsSecurity.FirstOrDefault(x => x.SecuredAdminObjectId == "defaultsetting++++++++++++++++++");
                                if (securityDefault != null)
                                {
                                    // Maps the requested action onto the matching flag. For an
                                    // action outside these seven cases, hasTheRight keeps no value
                                    // and the stage is treated as silent.
                                    switch (right)
                                    {
                                        case RightAction.List: hasTheRight = securityDefault.ListAllowed; break;
                                        case RightAction.Read: hasTheRight = securityDefault.ReadAllowed; break;
                                        case RightAction.Write: hasTheRight = securityDefault.WriteAllowed; break;
                                        case RightAction.Create: hasTheRight = securityDefault.CreateAllowed; break;
                                        case RightAction.Delete: hasTheRight = securityDefault.DeleteAllowed; break;
                                        case RightAction.Power: hasTheRight = securityDefault.PowerUser; break;
                                        case RightAction.Full: hasTheRight = securityDefault.FullControl; break;
                                    }
                                }
                                // Deny wins: a false from any role returns false at once, whatever
                                // other roles granted earlier or would grant later. A true only
                                // records the grant, and evaluation continues.
                                if (hasTheRight.HasValue)
                                {
                                    if (hasTheRight.Value == false)
                                        return false;

                                    // hasGrantedTheRight is shared across all roles and all
                                    // stages, and it only ever changes from false to true.
                                    hasGrantedTheRight = true;
                                }

                                // Default with right
                                hasTheRight = new Nullable<bool>();
                                // Stage two reads the default-setting entry bound to this
                                // particular rightid.
                                ObjectSecurity security =
                                    role.ObjectsSecurity.FirstOrDefault(
                                        x => x.RightId == rightid && x.SecuredAdminObjectId == "defaultsetting++++++++++++++++++");
                                if (security != null)
                                {
                                    switch (right)
                                    {
                                        case RightAction.List: hasTheRight = security.ListAllowed; break;
                                        case RightAction.Read: hasTheRight = security.ReadAllowed; break;
                                        case RightAction.Write: hasTheRight = security.WriteAllowed; break;
                                        case RightAction.Create: hasTheRight = security.CreateAllowed; break;
                                        case RightAction.Delete: hasTheRight = security.DeleteAllowed; break;
                                        case RightAction.Power: hasTheRight = security.PowerUser; break;
                                        case RightAction.Full: hasTheRight = security.FullControl; break;
                                    }
                                }
                                // Example: role R1 gives true here and role R2 has no entry, with
                                // NotAllowedMeansDenied false, so the result is true. If R2 had
                                // NotAllowedMeansDenied set, its silence would return false even
                                // though R1 granted.
                                if (hasTheRight.HasValue)
                                {
                                    if (hasTheRight.Value == false)
                                        return false;

                                    hasGrantedTheRight = true;
                                }
                                else
                                {
                                    // With NotAllowedMeansDenied, a role that states nothing for
                                    // this right denies it outright.
                                    if (role.NotAllowedMeansDenied)
                                        return false;
                                }

                                // Now, with dynamic value
                                hasTheRight = new Nullable<bool>();
                                // Stage three reads the entry whose SecuredAdminObjectId equals
                                // the object's SecurityContextId, which lets a role grant or deny
                                // per context.
                                ObjectSecurity securityDyn = role.ObjectsSecurity.FirstOrDefault(x => x.SecuredAdminObjectId == securityContextId);
                                if (securityDyn != null)
                                {
                                    switch (right)
                                    {
                                        case RightAction.List: hasTheRight = securityDyn.ListAllowed; break;
                                        case RightAction.Read: hasTheRight = securityDyn.ReadAllowed; break;
                                        case RightAction.Write: hasTheRight = securityDyn.WriteAllowed; break;
                                        case RightAction.Create: hasTheRight = securityDyn.CreateAllowed; break;
                                        case RightAction.Delete: hasTheRight = securityDyn.DeleteAllowed; break;
                                        case RightAction.Power: hasTheRight = securityDyn.PowerUser; break;
                                        case RightAction.Full: hasTheRight = securityDyn.FullControl; break;
                                    }
                                }
                                if (hasTheRight.HasValue)
                                {
                                    if (hasTheRight.Value == false)
                                        return false;

                                    hasGrantedTheRight = true;
                                }
                                else
                                {
                                    // Unlike stage two, silence here denies only when the object
                                    // carries a non-empty SecurityContextId, so objects without a
                                    // context are never denied by this stage.
                                    if (role.NotAllowedMeansDenied)
                                    {
                                        if (!string.IsNullOrEmpty(securityContextId))
                                            return false;
                                    }
                                }

                                // Leaves the fd loop once the matching role has been evaluated;
                                // the ff loop then continues with the user's next membership.
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Released in finally, so denials that return from inside the nested loops do not
                // leave the reader lock held.
                mLock.ReleaseReaderLock();
            }

            // 
            // Fifth, (in compliance with normal security operations) return the
            // final true/false
            // 
            return hasGrantedTheRight ? true : new Nullable<bool>();
        }

        /// <summary>
        /// Works like GetObjectRights, but consults only each role's default-setting entries for
        /// rightid and ignores any security context. admobj must not be null, because GetType is
        /// called on it directly. An object without a string Id returns false, not null. Every
        /// matching entry of a role is evaluated rather than just the first, so one false among
        /// them denies.
        /// </summary>
        public Nullable<bool> GetObjectDefaultRights(string userid, AdminObject admobj, string rightid, RightAction right)
        {
            // 
            // Extract Id and OwnerUserId
            // 
            string aoid = null;
            string aouid = null;
            var aoid_prop = admobj.GetType().GetProperty("Id");
            if (aoid_prop != null)
                aoid = aoid_prop.GetValue(admobj) as string;
            aoid_prop = admobj.GetType().GetProperty("OwnerUserId");
            if (aoid_prop != null)
                aouid = aoid_prop.GetValue(admobj) as string;

            // An object with no readable Id is refused outright, before the identity and ownership
            // shortcuts are tried.
            if (aoid == null)
                return false;

            // 
            // First and foremost, I can always see my own object
            // 
            if (aoid == userid)
                return true;

            // 
            // Default agent can always see his own object
            // 
            if (userid == "defaultagent++++++++++++++++++++")
                return true;

            // 
            // Second, if I can own the object, then I can also see it
            // 
            if (aouid == userid)
                return true;

            // 
            // Third, look into all the roles that I belong to and check if any
            // role that I belong to has general rights on the object I am refering to .
            // 
            // We only test our right in respect to the object itself no matter the agent
            // here. We use a generic right to test if the settings object can be accessed.
            // 
            bool hasGrantedTheRight = false;
            // The reader lock, waiting without timeout, covers the ff and fd scan in the same way
            // as in GetObjectRights, and finally releases it.
            mLock.AcquireReaderLock(-1);
            try
            {
                foreach (var roleMember in ff)
                {
                    if (roleMember.AgentId == userid)
                    {
                        foreach (var role in fd)
                        {
                            if (role.Id == roleMember.RoleId)
                            {
                                // This is me in role and this is the role!
                                foreach (var security in role.ObjectsSecurity)
                                {
                                    // Both conditions must hold: the entry concerns this rightid
                                    // and carries the default-setting id. All other entries of the
                                    // role are ignored.
                                    if (security.RightId == rightid)
                                    {
                                        if (security.SecuredAdminObjectId == "defaultsetting++++++++++++++++++")
                                        {
                                            Nullable<bool> hasTheRight = new Nullable<bool>();

                                            switch (right)
                                            {
                                                case RightAction.List: hasTheRight = security.ListAllowed; break;
                                                case RightAction.Read: hasTheRight = security.ReadAllowed; break;
                                                case RightAction.Write: hasTheRight = security.WriteAllowed; break;
                                                case RightAction.Create: hasTheRight = security.CreateAllowed; break;
                                                case RightAction.Delete: hasTheRight = security.DeleteAllowed; break;
                                                case RightAction.Power: hasTheRight = security.PowerUser; break;
                                                case RightAction.Full: hasTheRight = security.FullControl; break;
                                            }

                                            if (hasTheRight.HasValue)
                                            {
                                                if (hasTheRight.Value == false)
                                                    return false;

                                                hasGrantedTheRight = true;
                                            }
                                            else
                                            {
                                                // A matching entry without a value for the action is
                                                // a denial when the role sets NotAllowedMeansDenied.
                                                // A role with no matching entry at all stays
                                                // neutral.
                                                if (role.NotAllowedMeansDenied)
                                                    return false;
                                            }
                                        }
                                    }
                                }

                                // Stops at the first fd role matching this membership.
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            // 
            // Fifth, (in compliance with normal security operations) return the
            // final true/false
            // 
            return hasGrantedTheRight ? true : new Nullable<bool>();
        }

        /// <summary>
        /// Passes the Power action to GetAgentObjectRights and returns its three-valued answer
        /// unchanged.
        /// </summary>
        public Nullable<bool> HasAgentPowerRight(string userid, AdminObject admobj)
        {
            return GetAgentObjectRights(userid, admobj, RightAction.Power);
        }

        /// <summary>
        /// Same as HasAgentPowerRight, but for the Full action.
        /// </summary>
        public Nullable<bool> HasAgentFullRight(string userid, AdminObject admobj)
        {
            return GetAgentObjectRights(userid, admobj, RightAction.Full);
        }

        /// <summary>
        /// Combines the Power right on an activity and on a queue into a plain boolean: a false
        /// from either returns false, a true from either grants, and two nulls give false. Example:
        /// activity null and queue true give true; activity true and queue false give false.
        /// </summary>
        public Boolean AgentPowerFlag(string userid, string activityId, string queueId)
        {
            // The 'as' cast passes on an activity that is not an AdminObject as null.
            AdminObject activity = GetActivity(activityId) as AdminObject;
            AdminObject queue = GetQueue(queueId);

            Nullable<Boolean> hasRightOnActivity = HasAgentPowerRight(userid, activity);
            Nullable<Boolean> hasRightOnQueue = HasAgentPowerRight(userid, queue);

            Boolean grantedRight = false;

            // A null answer for the activity is neutral; only an explicit value counts.
            if (hasRightOnActivity.HasValue)
            {
                if (hasRightOnActivity.Value)
                {
                    // Allowed = Yes
                    grantedRight = true;
                }
                else
                {
                    // Allowed = No
                    return false;
                }
            }

            // The queue is checked even after the activity granted, so a queue denial still
            // overrides an activity grant.
            if (hasRightOnQueue.HasValue)
            {
                if (hasRightOnQueue.Value)
                {
                    // Allowed = Yes
                    grantedRight = true;
                }
                else
                {
                    // Allowed = No
                    return false;
                }
            }

            return grantedRight;
        }

        /// <summary>
        /// Same combination as AgentPowerFlag, using the Full right on the activity and on the
        /// queue.
        /// </summary>
        public Boolean AgentFullFlag(string userid, string activityId, string queueId)
        {
            AdminObject activity = GetActivity(activityId) as AdminObject;
            AdminObject queue = GetQueue(queueId);

            Nullable<Boolean> hasRightOnActivity = HasAgentFullRight(userid, activity);
            Nullable<Boolean> hasRightOnQueue = HasAgentFullRight(userid, queue);

            Boolean grantedRight = false;

            if (hasRightOnActivity.HasValue)
            {
                if (hasRightOnActivity.Value)
                {
                    // Allowed = Yes
                    grantedRight = true;
                }
                else
                {
                    // Allowed = No
                    return false;
                }
            }

            if (hasRightOnQueue.HasValue)
            {
                if (hasRightOnQueue.Value)
                {
                    // Allowed = Yes
                    grantedRight = true;
                }
                else
                {
                    // Allowed = No
                    return false;
                }
            }

            return grantedRight;
        }

        /// <summary>
        /// Evaluate dynamic parameters
        /// </summary>
        /// <param name="locationId"></param>
        /// <param name="preprocessorId"></param>
        /// <param name="activityId"></param>
        /// <param name="existingCollection"></param>
        /// <returns></returns>
        public NameValueCollection EvaluateDynamicParameters(string locationId, string preprocessorId, string activityId, NameValueCollection existingCollection)
        {
            // When a collection is supplied, it is modified in place and the same instance is
            // returned, so the caller sees every addition, overwrite and removal.
            var parameters = existingCollection;
            if (parameters == null)
            {
                parameters = new NameValueCollection();
            }

            // 
            // First cold global settings
            // 
            foreach (var item in DynamicParameterLinks)
            {
                // Links are applied in five passes, from least to most specific: global default
                // setting, location, preprocessor, the activity's campaign, then the activity. A
                // later pass can override or remove what an earlier pass or the caller put in, and
                // within one pass links apply in DynamicParameterLinks order.
                if (item.AdminObjectId == "defaultsetting++++++++++++++++++")
                {
                    // Action 1 adds only when the key is absent, action 2 sets or overwrites, and
                    // action 3 removes; any other Action value is ignored. Example with caller
                    // P=x: a global link P action 1 value a leaves x, a location link P action 3
                    // removes it, and an activity link P action 1 value b then adds b.
                    switch (item.Action)
                    {
                        case 1:
                            {
                                // NameValueCollection's indexer returns null for an absent key.
                                // Add would append a second value to an existing key instead of
                                // replacing it, so it is only called when the key is absent.
                                if (parameters[item.DynamicParameterId] == null)
                                {
                                    parameters.Add(item.DynamicParameterId, item.Value);
                                }
                                break;
                            }
                        case 2:
                            {
                                // The indexer setter replaces all values under the key, and
                                // creates the key when it is absent.
                                parameters[item.DynamicParameterId] = item.Value;
                                break;
                            }
                        case 3:
                            {
                                if (parameters[item.DynamicParameterId] != null)
                                {
                                    parameters.Remove(item.DynamicParameterId);
                                }
                                break;
                            }
                    }
                }
            }

            // 
            // Now the location's settings
            // 
            foreach (var item in DynamicParameterLinks)
            {
                // Location links use the same three actions and take precedence over the global
                // pass.
                if (item.AdminObjectId == locationId)
                {
                    switch (item.Action)
                    {
                        case 1:
                            {
                                if (parameters[item.DynamicParameterId] == null)
                                {
                                    parameters.Add(item.DynamicParameterId, item.Value);
                                }
                                break;
                            }
                        case 2:
                            {
                                parameters[item.DynamicParameterId] = item.Value;
                                break;
                            }
                        case 3:
                            {
                                if (parameters[item.DynamicParameterId] != null)
                                {
                                    parameters.Remove(item.DynamicParameterId);
                                }
                                break;
                            }
                    }
                }
            }

            // 
            // Now the request preprocessor settings
            // 
            foreach (var item in DynamicParameterLinks)
            {
                // Preprocessor links run after the location, so they can undo or overwrite
                // location values.
                if (item.AdminObjectId == preprocessorId)
                {
                    switch (item.Action)
                    {
                        case 1:
                            {
                                if (parameters[item.DynamicParameterId] == null)
                                {
                                    parameters.Add(item.DynamicParameterId, item.Value);
                                }
                                break;
                            }
                        case 2:
                            {
                                parameters[item.DynamicParameterId] = item.Value;
                                break;
                            }
                        case 3:
                            {
                                if (parameters[item.DynamicParameterId] != null)
                                {
                                    parameters.Remove(item.DynamicParameterId);
                                }
                                break;
                            }
                    }
                }
            }

            // 
            // Now the campaign's settings
            // 
            if (string.IsNullOrEmpty(activityId) == false)
            {
                // The campaign pass needs the activity to find its CampaignId, so it is skipped
                // when activityId is empty or the activity is not found.
                IActivity activity = GetActivity(activityId);
                if (activity != null)
                {
                    string campaignId = activity.CampaignId;
                    foreach (var item in DynamicParameterLinks)
                    {
                        if (item.AdminObjectId == campaignId)
                        {
                            switch (item.Action)
                            {
                                case 1:
                                    {
                                        if (parameters[item.DynamicParameterId] == null)
                                        {
                                            parameters.Add(item.DynamicParameterId, item.Value);
                                        }
                                        break;
                                    }
                                case 2:
                                    {
                                        parameters[item.DynamicParameterId] = item.Value;
                                        break;
                                    }
                                case 3:
                                    {
                                        if (parameters[item.DynamicParameterId] != null)
                                        {
                                            parameters.Remove(item.DynamicParameterId);
                                        }
                                        break;
                                    }
                            }
                        }
                    }
                }
            }

            // 
            // Now the activity's settings
            // 
            foreach (var item in DynamicParameterLinks)
            {
                // Activity links run last, so they decide the final value of every parameter they
                // touch.
                if (item.AdminObjectId == activityId)
                {
                    switch (item.Action)
                    {
                        case 1:
                            {
                                if (parameters[item.DynamicParameterId] == null)
                                {
                                    parameters.Add(item.DynamicParameterId, item.Value);
                                }
                                break;
                            }
                        case 2:
                            {
                                parameters[item.DynamicParameterId] = item.Value;
                                break;
                            }
                        case 3:
                            {
                                if (parameters[item.DynamicParameterId] != null)
                                {
                                    parameters.Remove(item.DynamicParameterId);
                                }
                                break;
                            }
                    }
                }
            }

            // Finally
            return parameters;
        }

        /// <summary>
        /// Merges one address book into list and folds the book's two flags into the ref flags. It
        /// returns false only when ab is null; the public overload relies on this to tell whether
        /// any book applied.
        /// </summary>
        private bool GetAddressBookEntries(List<AddressBookEntry> list, AddressBook ab, AddressBookGoal goal, ref Nullable<bool> IncludeCoWorker, ref Nullable<bool> Unrestricted)
        {
            if (ab != null)
            {
                // A flag is taken from the book only while the current value is unset or true, so
                // once any book sets it to false it stays false until a Replace resets it.
                // Example: the default book has IncludeCoworkers false and a later team book has
                // true, so the result stays false. A book without a value leaves the flag
                // untouched.
                if (IncludeCoWorker.HasValue == false || IncludeCoWorker.Value == true)
                    if (ab.IncludeCoworkers.HasValue == true)
                        IncludeCoWorker = ab.IncludeCoworkers;

                if (Unrestricted.HasValue == false || Unrestricted.Value == true)
                    if (ab.Unrestricted.HasValue == true)
                        Unrestricted = ab.Unrestricted;

                // Int order
                foreach (var entry in ab.Entries.OrderBy(x => x.Order).Where(x => x.Goal == AddressBookGoal.Both || x.Goal == goal))
                {
                    // Entries are taken in ascending Order, and only when their Goal is Both or
                    // equals the requested goal. Scheduled lookups are identified by UniqueId, all
                    // other entries by CallbackNumber.
                    int index = -1;
                    if (entry.TypeValue == AddressBookEntryType.ScheduledLookup)
                    {
                        // Only the first list entry with the same key is found. Replacing at that
                        // index keeps its position instead of moving it to the end. Example: list
                        // [A 555, B 777] and book entry C 777 give [A, C].
                        index = list.FindIndex(x => { return x.UniqueId == entry.UniqueId; });
                        if (index >= 0)
                        {
                            // Need to replace it in place
                            list.RemoveAt(index);
                            list.Insert(index, entry);
                        }
                        else
                        {
                            // No entry has this key yet, so it goes to the end, after the entries
                            // of all earlier books.
                            list.Add(entry);
                        }
                    }
                    else
                    {
                        // Other entries are matched by callback number, so when two books list the
                        // same number only the later book's entry remains.
                        index = list.FindIndex(x => { return x.CallbackNumber == entry.CallbackNumber; });
                        if (index >= 0)
                        {
                            // Need to replace it in place
                            list.RemoveAt(index);
                            list.Insert(index, entry);
                        }
                        else
                        {
                            list.Add(entry);
                        }
                    }
                }

                // True means only that the book existed, even if no entry passed the goal filter.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes, for each of the book's entries that match goal, the first list entry with the
        /// same key. Flags are folded in exactly as when merging. Returns true whenever the book
        /// exists, even when nothing was removed.
        /// </summary>
        private bool SubtractAddressBookEntries(List<AddressBookEntry> list, AddressBook ab, AddressBookGoal goal, ref Nullable<bool> IncludeCoWorker, ref Nullable<bool> Unrestricted)
        {
            if (ab != null)
            {
                if (IncludeCoWorker.HasValue == false || IncludeCoWorker.Value == true)
                    if (ab.IncludeCoworkers.HasValue == true)
                        IncludeCoWorker = ab.IncludeCoworkers;

                if (Unrestricted.HasValue == false || Unrestricted.Value == true)
                    if (ab.Unrestricted.HasValue == true)
                        Unrestricted = ab.Unrestricted;

                // Int order
                foreach (var entry in ab.Entries.OrderBy(x => x.Order).Where(x => x.Goal == AddressBookGoal.Both || x.Goal == goal))
                {
                    int index = -1;
                    // Uses the same keys as merging: UniqueId for scheduled lookups,
                    // CallbackNumber otherwise. A book entry with no match in the list is ignored.
                    if (entry.TypeValue == AddressBookEntryType.ScheduledLookup)
                    {
                        index = list.FindIndex(x => { return x.UniqueId == entry.UniqueId; });
                        if (index >= 0)
                        {
                            // Need to remove it
                            list.RemoveAt(index);
                        }
                    }
                    else
                    {
                        index = list.FindIndex(x => { return x.CallbackNumber == entry.CallbackNumber; });
                        if (index >= 0)
                        {
                            // Need to remove it
                            list.RemoveAt(index);
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the list from layers in a fixed order: the book named by AddressBookId, each team
        /// in the given order, the agent, the activity, then the qualification. Each layer's
        /// AddressBookOptions chooses Append (merge), Subtract (remove) or Replace (discard
        /// everything so far, including both flags, then merge); any other value skips the layer.
        /// Returns null when no layer had an existing book.
        /// </summary>
        public IEnumerable<AddressBookEntry> GetAddressBookEntries(string agentId, IEnumerable<string> teams, string activityId, string qualificationId, AddressBookGoal goal, out bool includeCoWorkers, out bool unrestricted)
        {
            // Both flags start unset. The ref calls below fill them in, and the final block turns
            // an unset flag into its default.
            Nullable<bool> includeCoWorker = new Nullable<bool>();
            Nullable<bool> restricted = new Nullable<bool>();
            var addressbookentries = new List<AddressBookEntry>();
            var applied = false;

            // 
            // First the 'no context' context, by default secured: no sc entry, unrestricted: no api matching
            // Any include coworkers is always set because the address book is the default one
            // 

            AddressBook ab = GetAddressBook(AddressBookId);
            // applied becomes true once any layer's book exists, and the |= keeps it true even
            // when later layers find no book.
            applied |= GetAddressBookEntries(addressbookentries, ab, goal, ref includeCoWorker, ref restricted);

            // 
            // Then per team...
            // 

            if (teams != null)
            {
                foreach (var item in teams)
                {
                    // Unknown team ids are skipped without affecting the list or the flags.
                    var team = GetTeam(item);
                    if (team != null)
                    {
                        // 
                        // Team's addressbook
                        // 
                        if (team.AddressBookOptions == AddressBookOption.Append)
                        {
                            ab = GetAddressBook(team.AddressBookId);
                            applied |= GetAddressBookEntries(addressbookentries, ab, goal, ref includeCoWorker, ref restricted);
                        }
                        else if (team.AddressBookOptions == AddressBookOption.Subtract)
                        {
                            ab = GetAddressBook(team.AddressBookId);
                            applied |= SubtractAddressBookEntries(addressbookentries, ab, goal, ref includeCoWorker, ref restricted);
                        }
                        else if (team.AddressBookOptions == AddressBookOption.Replace)
                        {
                            ab = GetAddressBook(team.AddressBookId);
                            // Replace starts a new list and clears both flags, so a replacing book
                            // without flag values leaves them to the defaults applied at the end.
                            addressbookentries = new List<AddressBookEntry>();
                            restricted = new Nullable<bool>();
                            includeCoWorker = new Nullable<bool>();
                            applied |= GetAddressBookEntries(addressbookentries, ab, goal, ref includeCoWorker, ref restricted);
                        }
                    }
                }
            }

            // 
            // Then the agent
            // 
            var agent = GetAgent(agentId);
            // The agent layer follows all teams, so it can subtract from or replace what the teams
            // contributed.
            if (agent != null)
            {
                if (agent.AddressBookOptions == AddressBookOption.Append)
                {
                    ab = GetAddressBook(agent.AddressBookId);
                    applied |= GetAddressBookEntries(addressbookentries, ab, goal, ref includeCoWorker, ref restricted);
                }
                else if (agent.AddressBookOptions == AddressBookOption.Subtract)
                {
                    ab = GetAddressBook(agent.AddressBookId);
                    applied |= SubtractAddressBookEntries(addressbookentries, ab, goal, ref includeCoWorker, ref restricted);
                }
                else if (agent.AddressBookOptions == AddressBookOption.Replace)
                {
                    ab = GetAddressBook(agent.AddressBookId);
                    addressbookentries = new List<AddressBookEntry>();
                    restricted = new Nullable<bool>();
                    includeCoWorker = new Nullable<bool>();
                    applied |= GetAddressBookEntries(addressbookentries, ab, goal, ref includeCoWorker, ref restricted);
                }
            }

            // 
            // Then the activity
            // 
            IActivity act = GetActivity(activityId);
            // A null activity skips this layer.
            if (act != null)
            {
                if (act.AddressBookOptions == AddressBookOption.Append)
                {
                    ab = GetAddressBook(act.AddressBookId);
                    applied |= GetAddressBookEntries(addressbookentries, ab, goal, ref includeCoWorker, ref restricted);
                }
                else if (act.AddressBookOptions == AddressBookOption.Subtract)
                {
                    ab = GetAddressBook(act.AddressBookId);
                    applied |= SubtractAddressBookEntries(addressbookentries, ab, goal, ref includeCoWorker, ref restricted);
                }
                else if (act.AddressBookOptions == AddressBookOption.Replace)
                {
                    ab = GetAddressBook(act.AddressBookId);
                    addressbookentries = new List<AddressBookEntry>();
                    restricted = new Nullable<bool>();
                    includeCoWorker = new Nullable<bool>();
                    applied |= GetAddressBookEntries(addressbookentries, ab, goal, ref includeCoWorker, ref restricted);
                }
            }

            // 
            // Then the qualification
            // 
            var qualif = GetQualification(qualificationId);
            // The qualification is the last layer, so its Subtract or Replace acts on everything
            // gathered before it.
            if (qualif != null)
            {
                if (qualif.AddressBookOptions == AddressBookOption.Append)
                {
                    ab = GetAddressBook(qualif.AddressBookId);
                    applied |= GetAddressBookEntries(addressbookentries, ab, goal, ref includeCoWorker, ref restricted);
                }
                else if (qualif.AddressBookOptions == AddressBookOption.Subtract)
                {
                    ab = GetAddressBook(qualif.AddressBookId);
                    applied |= SubtractAddressBookEntries(addressbookentries, ab, goal, ref includeCoWorker, ref restricted);
                }
                else if (qualif.AddressBookOptions == AddressBookOption.Replace)
                {
                    ab = GetAddressBook(qualif.AddressBookId);
                    addressbookentries = new List<AddressBookEntry>();
                    restricted = new Nullable<bool>();
                    includeCoWorker = new Nullable<bool>();
                    applied |= GetAddressBookEntries(addressbookentries, ab, goal, ref includeCoWorker, ref restricted);
                }
            }

            // 
            // Finally...
            // 
            if (restricted.HasValue)
                unrestricted = restricted.Value;
            else
                unrestricted = true;

            // Unset flags default to unrestricted true and includeCoWorkers false. Example: the
            // default book has Unrestricted true, a team book false, and the agent uses Replace
            // with a book that has no value; restricted is reset to unset, so unrestricted comes
            // out true.
            if (includeCoWorker.HasValue)
                includeCoWorkers = includeCoWorker.Value;
            else
                includeCoWorkers = false;

            // 
            // Return! 
            // 
            return (applied == true) ? addressbookentries : null;
        }

        /// <summary>
        /// Consults the qualification, the activity, the campaign, then global Settings[0]. The
        /// first level found with a non-zero KeepRecording decides alone, even when its outcome is
        /// null. A positive value gives true when ql.Next(100) is below it, a negative value gives
        /// false when ql.Next(100) is below its magnitude, and every other case gives null.
        /// Example: -25 gives false when ql.Next(100) is under 25.
        /// </summary>
        public Nullable<bool> ComputeKeepRecordingFlag(string campaignId, string activityId, string qualificationId)
        {
            if (!string.IsNullOrEmpty(qualificationId))
            {
                Qualification qua = GetQualification(qualificationId);
                if (qua != null)
                {
                    // Zero means no opinion at this level, so control falls through to the
                    // activity.
                    if (qua.KeepRecording > 0)
                    {
                        if (ql.Next(100) < qua.KeepRecording)
                            return true;

                        return null;
                    }
                    else if (qua.KeepRecording < 0)
                    {
                        if (ql.Next(100) < -qua.KeepRecording)
                            return false;

                        return null;
                    }
                }
            }

            // The campaign is taken from campaignId as passed, not from the activity's CampaignId.
            if (!string.IsNullOrEmpty(activityId))
            {
                IActivity act = GetActivity(activityId);
                if (act != null)
                {
                    if (act.KeepRecording > 0)
                    {
                        if (ql.Next(100) < act.KeepRecording)
                            return true;

                        return null;
                    }
                    else if (act.KeepRecording < 0)
                    {
                        if (ql.Next(100) < -act.KeepRecording)
                            return false;

                        return null;
                    }
                }
            }

            if (!string.IsNullOrEmpty(campaignId))
            {
                Campaign camp = GetCampaign(campaignId);
                if (camp != null)
                {
                    if (camp.KeepRecording > 0)
                    {
                        if (ql.Next(100) < camp.KeepRecording)
                            return true;

                        return null;
                    }
                    else if (camp.KeepRecording < 0)
                    {
                        if (ql.Next(100) < -camp.KeepRecording)
                            return false;

                        return null;
                    }
                }
            }

            // Only the first entry of Settings is consulted, and an empty Settings array skips
            // this level.
            if (Settings.Length > 0)
            {
                Setting setting = Settings[0];

                if (setting.KeepRecording > 0)
                {
                    if (ql.Next(100) < setting.KeepRecording)
                        return true;

                    return null;
                }
                else if (setting.KeepRecording < 0)
                {
                    if (ql.Next(100) < -setting.KeepRecording)
                        return false;

                    return null;
                }
            }

            // No level had a non-zero KeepRecording.
            return null;
        }

        /// <summary>
        /// Get settings for a campaign
        /// </summary>
        /// <param name="campaignId"></param>
        /// <param name="pluginId"></param>
        /// <returns></returns>
        public object GetCampaignPluginSettings(string campaignId, string pluginId)
        {
            // Items in PluginsSettings are separated by ';'. An item belongs to the plugin when it
            // starts with pluginId, and the text after pluginId plus one separator character is
            // Base64 of UTF-8 JSON, deserialized into the type named by CampaignAdminPlugin. A
            // missing campaign or plugin, or no matching item, gives null.
            Campaign campaign = GetCampaign(campaignId);
            Plugin plugin = GetPlugin(pluginId);

            try
            {
                if (campaign != null)
                {
                    if (plugin != null)
                    {
                        string[] items = campaign.PluginsSettings.Split(new char[] { ';' });

                        foreach (string item in items)
                        {
                            // The first item that begins with pluginId is decoded and returned;
                            // later items are not read.
                            if (item.StartsWith(pluginId))
                            {
                                // Skips pluginId and the single character after it. Example: with
                                // a three-character pluginId, the payload starts at index 4.
                                string str = item.Substring(pluginId.Length + 1);
                                // Type.GetType resolves the target type from the name stored on
                                // the plugin.
                                var cctype = Type.GetType(plugin.CampaignAdminPlugin);
                                return JsonConvert.DeserializeObject(Encoding.UTF8.GetString(Convert.FromBase64String(str)), cctype);
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // Base64, type and JSON failures end here; they are logged under AdminAccess and
                // the method returns null.
                Monitoring.Log(x.ToString(), "AdminAccess");
            }

            return null;
        }

        /// <summary>
        /// Reports whether PluginsSettings has an item beginning with pluginId, without decoding
        /// it; the plugin must exist as well. Any exception thrown inside the try is logged and
        /// gives false.
        /// </summary>
        public bool HasCampaignPluginSettings(string campaignId, string pluginId)
        {
            Campaign campaign = GetCampaign(campaignId);
            Plugin plugin = GetPlugin(pluginId);

            try
            {
                if (campaign != null)
                {
                    if (plugin != null)
                    {
                        foreach (string item in campaign.PluginsSettings.Split(new char[] { ';' }))
                        {
                            if (item.StartsWith(pluginId))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Monitoring.Log(x.ToString(), "AdminAccess");
            }

            return false;
        }

        /// <summary>
        /// Get settings for an activity
        /// </summary>
        /// <param name="activityId"></param>
        /// <param name="pluginId"></param>
        /// <returns></returns>
        public object GetActivityPluginSettings(string activityId, string pluginId)
        {
            // Uses the same item format as the campaign settings. The target type comes from
            // ActivityAdminPlugin when it is set, and otherwise from CarrierAdminPlugin.
            IActivity activity = GetActivity(activityId);
            Plugin plugin = GetPlugin(pluginId);

            try
            {
                if (activity != null && plugin != null)
                {
                    string[] items = activity.PluginsSettings.Split(new char[] { ';' });

                    foreach (string item in items)
                    {
                        if (item.StartsWith(pluginId))
                        {
                            string str = item.Substring(pluginId.Length + 1);
                            var cctype = !string.IsNullOrEmpty(plugin.ActivityAdminPlugin) ? Type.GetType(plugin.ActivityAdminPlugin) : Type.GetType(plugin.CarrierAdminPlugin);
                            return JsonConvert.DeserializeObject(Encoding.UTF8.GetString(Convert.FromBase64String(str)), cctype);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Monitoring.Log(x.ToString(), "AdminAccess");
            }

            return null;
        }

        /// <summary>
        /// Get settings for a carrier
        /// </summary>
        /// <param name="carrier"></param>
        /// <returns></returns>
        public object GetCarrierPluginSettings(Carrier carrier)
        {
            // carrier is dereferenced before the try, so it must not be null. An empty or null
            // PluginSettings returns null without logging.
            if (String.IsNullOrEmpty(carrier.PluginSettings))
            {
                return null;
            }

            try
            {
                // Here the whole string is one pair: part 0 names the plugin and part 1 is Base64
                // of UTF-8 JSON, and any further parts are ignored. A missing part 1 or an unknown
                // plugin throws inside the try and is logged.
                string[] items = carrier.PluginSettings.Split(new string[] { ";" }, StringSplitOptions.None);
                string pluginId = items[0];
                string values = items[1];

                Plugin plugin = GetPlugin(pluginId);
                // The carrier's plugin type name selects the deserialization type.
                Type desttype = System.Type.GetType(plugin.CarrierAdminPlugin);
                return JsonConvert.DeserializeObject(Encoding.UTF8.GetString(Convert.FromBase64String(values)), desttype);

            }
            catch (Exception x)
            {
                Monitoring.Log(x.ToString(), "AdminAccess");
            }

            return null;
        }

        /// <summary>
        /// Check whether an activity has settings for a plugin
        /// </summary>
        /// <param name="activityId"></param>
        /// <param name="pluginId"></param>
        /// <returns></returns>
        public bool HasActivityPluginSettings(string activityId, string pluginId)
        {
            IActivity activity = GetActivity(activityId);
            Plugin plugin = GetPlugin(pluginId);

            try
            {
                if (activity != null)
                {
                    // A null PluginsSettings is tested here and gives false without passing
                    // through the catch.
                    if (activity.PluginsSettings != null && plugin != null)
                    {
                        string[] items = activity.PluginsSettings.Split(new char[] { ';' });

                        foreach (string item in items)
                        {
                            if (item.StartsWith(pluginId))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Monitoring.Log(x.ToString(), "AdminAccess");
            }

            return false;
        }

        /// <summary>
        /// Determine which transcription ruleset to use with a particular job.
        /// </summary>
        /// <param name="qualificationId">The topic/qualification of the job</param>
        /// <param name="activityId">The campaign/activity of the job</param>
        /// <returns></returns>
        public string GetTranscribeRuleSet(string qualificationId, string activityId)
        {
            // Returns the first non-empty rule set found going from the qualification to the
            // activity, the activity's campaign, then global Settings[0]; null when none has one.
            if (qualificationId != null)
            {
                Qualification qualification = GetQualification(qualificationId);
                if (qualification != null)
                {
                    // An empty rule set on the qualification falls through to the activity rather
                    // than counting as a choice.
                    if (!String.IsNullOrEmpty(qualification.TranscriptionRuleSet))
                    {
                        return qualification.TranscriptionRuleSet;
                    }
                }
            }

            if (!String.IsNullOrEmpty(activityId))
            {
                IActivity activity = GetActivity(activityId);
                if (activity != null)
                {
                    if (!String.IsNullOrEmpty(activity.TranscriptionRuleSet))
                    {
                        return activity.TranscriptionRuleSet;
                    }

                    // The campaign is only reached through the activity, and only when the
                    // activity has no rule set of its own.
                    if (!string.IsNullOrEmpty(activity.CampaignId))
                    {
                        Campaign camp = GetCampaign(activity.CampaignId);
                        if (camp != null)
                        {
                            if (!String.IsNullOrEmpty(camp.TranscriptionRuleSet))
                            {
                                return camp.TranscriptionRuleSet;
                            }
                        }
                    }
                }
            }

            if (Settings.Length > 0)
            {
                if (!String.IsNullOrEmpty(Settings[0].TranscriptionRuleSet))
                {
                    return Settings[0].TranscriptionRuleSet;
                }
                else
                {
                    // An empty global rule set is traced under the Transcriptions category, and
                    // the method then returns null.
                    System.Diagnostics.Trace.WriteLine("No default ruleset on global settings!", "Transcriptions");
                }
            }

            return null;
        }
    }
}
