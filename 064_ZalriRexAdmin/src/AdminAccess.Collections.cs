/*
 * Holds the in-memory configuration model behind AdminAccess and turns changes in it into events.
 * Most collections are arrays in fields that getters hand out under the reader side of mLock.
 * ActiveAgents and OutboundActivities build new arrays, and the Static lists are copied without
 * taking the lock. The Compare methods take an old snapshot and a new snapshot of one collection,
 * match entries by Id, and raise a deleted, changed or added event for each difference. They
 * return whether anything differed. NotifyObjectChanged takes a collection name and a key, looks
 * the object up again, and raises that collection's change event with the current object passed as
 * both old and new value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Timers;
using System.Runtime.CompilerServices;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using System.Reflection;
namespace ZalriRex.Admin
{
    public partial class AdminAccess
    {
        /// <summary>
        /// Process-wide monitoring sink, shared by every AdminAccess instance because both the
        /// property and mMonitoring are static. The getter resolves it lazily, first from AppDomain
        /// data and then by creating one through reflection. Once mMonitoring is non-null, later
        /// reads return it without looking again.
        /// </summary>
        public static ZalriRex.ApplicationServer.Diagnostics.IMonitoring Monitoring
        {
            get
            {
                // Takes an IMonitoring that the host stored in the AppDomain under "Monitoring".
                // The as cast gives null if nothing is stored or the stored object doesn't
                // implement IMonitoring, which lets the next check fall back.
                if (mMonitoring == null)
                    mMonitoring = AppDomain.CurrentDomain.GetData("Monitoring") as ZalriRex.ApplicationServer.Diagnostics.IMonitoring;
                if (mMonitoring == null)
                {
                    // Fallback path. Type.GetType returns null when the named type or assembly
                    // can't be loaded, and Activator.CreateInstance then throws. The as cast gives
                    // null if the created object isn't an IMonitoring, and the LogLevel assignment
                    // below then throws NullReferenceException. So this path needs that assembly
                    // to be loadable.
                    mMonitoring = Activator.CreateInstance(Type.GetType("ZalriRex.ApplicationServer.Diagnostics.TraceMonitoring, CrAppServer")) as ZalriRex.ApplicationServer.Diagnostics.IMonitoring;
                    // Combines four MonitoringLevel flags with bitwise OR, replacing whatever
                    // level the new instance started with. This applies only to the
                    // fallback-created instance; an instance taken from AppDomain data keeps its
                    // own level.
                    mMonitoring.LogLevel = ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.InformationImportant | ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.WarningInformation | ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.ErrorWarning | ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.Error;
                }
                return mMonitoring;
            }
            set
            {
                mMonitoring = value;
                // The setter forces the same four-flag level onto the assigned instance. Assigning
                // null therefore throws NullReferenceException here, after mMonitoring has already
                // been set to null. The next get would then look the sink up again.
                mMonitoring.LogLevel = ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.InformationImportant | ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.WarningInformation | ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.ErrorWarning | ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel.Error;
            }
        }
        /// <summary>
        /// Every array getter in this part follows the same shape. It takes the reader side of
        /// mLock, reads the field, and releases the lock in finally. Only the read of the field
        /// reference is guarded. The caller gets the very array held in the field, not a copy, so
        /// changes to its elements are seen by every other reader.
        /// </summary>
        public Attachment[] Attachments
        {
            get
            {
                // The release in finally matters. Without it, an exception between acquire and
                // release would leave a reader lock held, and any writer waiting on mLock would
                // block.
                mLock.AcquireReaderLock(-1);
                try
                {
                    // The return value is computed before finally runs, so the lock is released
                    // after the field has been read.
                    return mAttachments;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public PredefinedText[] PredefinedTexts
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mPredefinedTexts;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public Campaign[] Campaigns
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mCampaigns;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public Queue[] Queues
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mQueues;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public Pause[] Pauses
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mPauses;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public DynamicParameterLink[] DynamicParameterLinks
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mDynamicParameterLinks;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public Setting[] Settings
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mSettings;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public Carrier[] Carriers
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mCarriers;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public NumberingPlanEntry[] NumberingPlanEntries
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mNumberingPlanEntries;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public ResourceCarrier[] ResourcesCarriers
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mResourcesCarriers;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public NumberFormat[] NumberFormats
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mNumberFormats;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public ViewRestriction[] ViewRestrictions
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mViewRestrictions;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public CallbackRule[] CallbackRules
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mCallbackRules;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public AddressBook[] AddressBooks
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mAddressBooks;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
            // Replaces the whole array reference without going through mLock. Readers that fetched
            // the old array keep using it; only later reads see the new one.
            internal set
            {
                mAddressBooks = value;
            }
        }

        public ImportModel[] ImportModels
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mImportModels;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public ImportModelStep[] ImportModelSteps
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mImportModelSteps;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public ClosedAction[] ClosedActions
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mClosedActions;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public AppointmentsArea[] AppointmentsAreas
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mAppointmentsAreas;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public AppointmentsMember[] AppointmentsMembers
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mAppointmentsMembers;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public AppointmentsSkill[] AppointmentsSkills
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mAppointmentsSkills;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public AppointmentsLanguage[] AppointmentsLanguages
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mAppointmentsLanguages;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public AppointmentsContext[] AppointmentsContexts
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mAppointmentsContexts;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public AppointmentsRelation[] AppointmentsRelations
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mAppointmentsRelations;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public AppointmentsMemberSkill[] AppointmentsMemberSkills
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mAppointmentsMemberSkills;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public AppointmentsMemberLanguage[] AppointmentsMemberLanguages
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mAppointmentsMemberLanguages;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public Qualification[] Qualifications
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mQualifications;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
            // Same direct replacement as the AddressBooks setter. Readers holding the previous
            // Qualification array are unaffected, and later calls to Qualifications return the new
            // reference.
            internal set
            {
                mQualifications = value;
            }
        }

        public Phone[] Phones
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mPhones;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public NumberingRule[] NumberingRules
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mNumberingRules;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public Planning[] Plannings
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mPlannings;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public ReportSettings[] ReportsSettings
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mReportsSettings;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public Translation[] Translations
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mTranslations;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public Resource[] Resources
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mResources;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public Location[] Locations
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mLocations;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public LocationCost[] LocationCosts
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mLocationCosts;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public Topic[] Topics
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mTopics;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public Team[] Teams
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mTeams;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public Skill[] Skills
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mSkills;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public Language[] Languages
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mLanguages;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public Prompt[] Prompts
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mPrompts;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public TeamCrossPoint[] CrossPoints
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mCrossPoints;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        /// <summary>
        /// The raw agent list, inactive agents included. ActiveAgents copies from this same field
        /// and filters out the inactive ones.
        /// </summary>
        public Agent[] Agents
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mAgents;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        /// <summary>
        /// Unlike the plain getters, this one returns a new array, so callers may change it freely.
        /// Only the copy from mAgents happens under the reader lock. The Active filter runs
        /// afterwards without the lock, on the private list.
        /// </summary>
        public Agent[] ActiveAgents
        {
            get
            {
                List<Agent> lr = new List<Agent>();
                mLock.AcquireReaderLock(-1);
                try
                {
                    // AddRange copies the references while the lock is held. Filtering lr later
                    // cannot change mAgents, and the lock isn't held during the loop. If mAgents
                    // is null, AddRange throws ArgumentNullException, and the finally still
                    // releases the lock.
                    lr.AddRange(mAgents);
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
                // Removes inactive agents in place and keeps the original order of the rest. For
                // example, [A active, B inactive, C inactive]: at i=1, B is removed and i goes
                // back to 0, then to 1. C now sits at index 1 and is removed. The count drops to
                // 1, the loop ends, and the result is [A].
                for (int i = 0; i < lr.Count; i++)
                    if (!lr[i].Active)
                    {
                        lr.RemoveAt(i);
                        // After RemoveAt, the next element moves down into index i. Stepping i
                        // back keeps it from being skipped when two inactive agents are adjacent.
                        i--;
                    }
                return lr.ToArray();
            }
        }

        public AgentTeam[] AgentsTeams
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mAgentsTeams;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public AgentSkill[] AgentsSkills
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mAgentsSkills;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public ActivityQualificationExclusion[] ActivitiesQualificationsExclusions
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mActivitiesQualificationsExclusions;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public AgentLanguage[] AgentLanguages
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mAgentLanguages;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public ActivitySkill[] ActivitiesSkills
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mActivitiesSkills;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public ActivityLanguage[] ActivitiesLanguages
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mActivitiesLanguages;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public ActivityQueue[] ActivitiesQueues
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mActivitiesQueues;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public Preprocessor[] Preprocessors
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mPreprocessors;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public Plugin[] Plugins
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mPlugins;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public InboundActivity[] InboundActivities
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mInboundActivities;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public OutboundActivity[] OutboundActivities
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    // mOutboundActivities is a keyed collection, unlike the other fields.
                    // Values.ToArray builds a new array on each call, in the collection's
                    // enumeration order. The copy is made inside the lock, so callers get a
                    // snapshot that later changes to the collection won't affect.
                    return mOutboundActivities.Values.ToArray();
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        public AmdSettings[] AmdSettings
        {
            get
            {
                mLock.AcquireReaderLock(-1);
                try
                {
                    return mAmdSettings;
                }
                finally
                {
                    mLock.ReleaseReaderLock();
                }
            }
        }

        /// <summary>
        /// The Static* getters don't take mLock. Each returns a new array copied from its field, so
        /// callers can change the result without touching the stored list.
        /// </summary>
        public StaticMediaTypes[] StaticMediaTypes
        {
            get
            {
                return mStaticMediaTypes.ToArray();
            }
        }

        public StaticDialDisconnections[] StaticDialDisconnections
        {
            get
            {
                return mStaticDialDisconnections.ToArray();
            }
        }

        public StaticOutboundAbandonRateModes[] StaticOutboundAbandonRateModes
        {
            get
            {
                return mStaticOutboundAbandonRateModes.ToArray();
            }
        }

        public StaticOutboundModes[] StaticOutboundModes
        {
            get
            {
                return mStaticOutboundModes.ToArray();
            }
        }


        public StaticFrequency[] StaticFrequencies
        {
            get
            {
                return mStaticFrequencies.ToArray();
            }
        }

        public StaticAppointmentRule[] StaticAppointmentRules
        {
            get
            {
                return mStaticAppointmentRules.ToArray();
            }
        }

        public StaticOverflowAction[] StaticOverflowActions
        {
            get
            {
                return mStaticOverflowActions.ToArray();
            }
        }

        public StaticOutboundClosingAction[] StaticOutboundClosingActions
        {
            get
            {
                return mStaticOutboundClosingActions.ToArray();
            }
        }

        public StaticOverflowCondition[] StaticOverflowConditions
        {
            get
            {
                return mStaticOverflowConditions.ToArray();
            }
        }

        public StaticNumberingCallType[] StaticNumberingCallTypes
        {
            get
            {
                return mStaticNumberingCallTypes.ToArray();
            }
        }

        public StaticQualificationAction[] StaticQualificationsActions
        {
            get
            {
                return mStaticQualificationsActions.ToArray();
            }
        }

        public StaticLanguage[] StaticLanguages
        {
            get
            {
                return mStaticLanguages.ToArray();
            }
        }

        /// <summary>
        /// Returned directly, without mLock and without a copy. TypedGroupKeys also returns this
        /// same array in its fallback cases.
        /// </summary>
        public string[] GroupKeys
        {
            get
            {
                return mGroupKeys;
            }
        }

        /// <summary>
        /// Gives the group keys registered for a given type once groups are loaded. In every other
        /// case it returns the full mGroupKeys array instead.
        /// </summary>
        public string[] TypedGroupKeys(System.Type tpe)
        {
            // Before mGroupsLoaded is set, mTypedGroupKeys isn't consulted, and the untyped keys
            // are returned even when a type is given.
            if (mGroupsLoaded)
            {
                if (tpe != null)
                {
                    // The lookup key is tpe.ToString(), which for a System.Type is its full name
                    // including the namespace, such as "ZalriRex.Admin.Agent". Entries in
                    // mTypedGroupKeys must be stored under that exact text. ToArray returns a
                    // copy, so callers can't change the stored list.
                    return mTypedGroupKeys[tpe.ToString()].ToArray();
                }
            }

            // Reached when groups aren't loaded yet or tpe is null. In both cases callers get the
            // shared mGroupKeys reference.
            return mGroupKeys;
        }

        public string DefaultAgentAccount
        {
            get
            {
                // Computed from mLastAgentAccount on every read and never stored. Two reads with
                // no change to mLastAgentAccount in between return the same text, so reading this
                // doesn't reserve an account.
                return (mLastAgentAccount + 1).ToString();
            }
        }

        /// <summary>
        /// Filters the current resources down to those whose AddonsCompatibility accepts
        /// pluginName. The input order is kept, and when nothing matches an empty array is returned
        /// rather than null.
        /// </summary>
        public Resource[] GetCompatibleResources(string pluginName)
        {
            // Reads Resources once, so the reader lock is taken a single time. The scan then runs
            // over that array reference with no lock held.
            Resource[] all = Resources;
            List<Resource> compatible = new List<Resource>();

            for (int i = 0; i < all.Length; i++)
            {
                // The match is whatever AddonsCompatibility.Contains decides for pluginName. Each
                // resource is tested once and added at most once.
                if (all[i].AddonsCompatibility.Contains(pluginName))
                    compatible.Add(all[i]);
            }

            return compatible.ToArray();
        }

        /// <summary>
        /// Diffs two topic snapshots by Id and raises TopicDeletedEvent, TopicUpdatedEvent(old,
        /// new) or TopicAddedEvent for each difference. It returns true if anything differed.
        /// Example: old {A, B}, act {B', C}. A has no match, so it is deleted. B matches B', and if
        /// they are not Equal, updated(B, B') fires. C is left over, so it is added. The result is
        /// true. Deletions and updates fire in old order; additions fire afterwards.
        /// </summary>
        private bool CompareTopics(Topic[] old, Topic[] act)
        {
            bool b = false;
            bool found;
            // Starts as every new topic keyed by Id. Each match found below removes its entry, so
            // whatever is left at the end exists only in act.
            SortedList<string, Topic> brandNewList = new SortedList<string, Topic>();

            for (int i = 0; i < act.Length; i++)
            {
                // SortedList.Add throws ArgumentException if two entries in act share an Id, and
                // ArgumentNullException if an Id is null. Either one aborts the diff before any
                // event has fired.
                brandNewList.Add(act[i].Id, act[i]);
            }

            for (int i = 0; i < old.Length; i++)
            {
                found = false;
                // Linear search for each old entry, so the cost grows as old.Length times
                // act.Length. Ids are compared with string Equals, which is ordinal and
                // case-sensitive.
                for (int j = 0; j < act.Length; j++)
                {
                    if (act[j].Id.Equals(old[i].Id))
                    {
                        // If old holds two entries with the same Id, both match the same new
                        // entry. The second Remove finds nothing and just returns false. Both old
                        // entries are still compared and can each raise an update.
                        brandNewList.Remove(act[j].Id);
                        found = true;
                        // Whether a matched pair counts as changed depends entirely on the element
                        // type's Equals. With reference equality, a freshly loaded object differs
                        // from its older copy even when no field changed.
                        if (!act[j].Equals(old[i]))
                        {
                            b = true;
                            if (TopicUpdatedEvent != null)
                                TopicUpdatedEvent(old[i], act[j]);
                        }
                        // Stops after the first match, so when several new entries share an Id,
                        // only the first is ever compared with an old entry.
                        break;
                    }
                }
                if (!found)
                {
                    b = true;
                    if (TopicDeletedEvent != null)
                        TopicDeletedEvent(old[i]);
                }
            }

            // The leftovers are enumerated through Values in key order. Additions therefore fire
            // sorted by Id under the default string comparer, not in the order of act.
            for (int i = 0; i < brandNewList.Count; i++)
            {
                b = true;
                if (TopicAddedEvent != null)
                    TopicAddedEvent(brandNewList.Values[i]);
            }

            // True when at least one delete, update or add was found. Handlers run during the
            // scan, so they have already fired by the time the caller sees the result.
            return b;
        }

        private void CompareClosedActions(ClosedAction[] old, ClosedAction[] act)
        {

        }

        /// <summary>
        /// Handles a change signal that names only a collection and an object key. It fetches the
        /// object's current state through the matching Get method and raises that collection's
        /// change event with the same object as both old and new value. Unknown collection names,
        /// names that differ in case, and keys whose lookup returns null are ignored without an
        /// error.
        /// </summary>
        private void NotifyObjectChanged(string oneObject, string objectType)
        {
            // A null collection name is ignored, which also keeps the Length and indexer reads
            // below from throwing.
            if (objectType == null)
                return;

            // Dispatch first narrows by name length, then where needed by one character, and only
            // then compares the full string. A name that matches on length and character but not
            // on full text, such as "Agentz", does nothing. A new collection name needs its length
            // case, its character case if that length is shared, and its exact comparison.
            switch (objectType.Length)
            {
                case 6:
                    // Six-letter names are told apart by their second character: 'g' for Agents,
                    // 'u' for Queues, 'k' for Skills, 'h' for Phones, 'a' for Pauses and 'o' for
                    // Topics. A new six-letter name whose second character is already used must go
                    // inside the existing case, next to that comparison.
                    switch (objectType[1])
                    {
                        case 'g':
                            if (objectType == "Agents")
                            {
                                // GetAgent returning null means the key is unknown, and no event
                                // fires. The same null guard follows every lookup in this switch.
                                Agent a = GetAgent(oneObject);
                                if (a != null)
                                    if (agentDataChanged != null)
                                        agentDataChanged(a, a);
                            }
                            break;
                        case 'u':
                            if (objectType == "Queues")
                            {
                                Queue que = GetQueue(oneObject);
                                if (que != null)
                                    if (queueDataChanged != null)
                                        queueDataChanged(que, que);
                            }
                            break;
                        case 'k':
                            if (objectType == "Skills")
                            {
                                Skill sk = GetSkill(oneObject);
                                if (sk != null)
                                    if (skillDataChanged != null)
                                        skillDataChanged(sk, sk);
                            }
                            break;
                        case 'h':
                            if (objectType == "Phones")
                            {
                                Phone fs = GetPhone(oneObject);
                                if (fs != null)
                                    if (PhoneUpdatedEvent != null)
                                        PhoneUpdatedEvent(fs, fs);
                            }
                            break;
                        case 'a':
                            if (objectType == "Pauses")
                            {
                                Pause pa = GetPause(oneObject);
                                if (pa != null)
                                    if (pauseDataChanged != null)
                                        pauseDataChanged(pa, pa);
                            }
                            break;
                        case 'o':
                            if (objectType == "Topics")
                            {
                                Topic to = GetTopic(oneObject);
                                if (to != null)
                                    if (TopicUpdatedEvent != null)
                                        TopicUpdatedEvent(to, to);
                            }
                            break;
                    }
                    break;
                case 14:
                    // Both 14-letter names, NumberingRules and Qualifications, differ in their
                    // first character, so that character selects the branch.
                    switch (objectType[0])
                    {
                        case 'N':
                            if (objectType == "NumberingRules")
                            {
                                NumberingRule nr = GetNumberingRule(oneObject);
                                if (nr != null)
                                    if (NumberingRuleUpdatedEvent != null)
                                        NumberingRuleUpdatedEvent(nr, nr);
                            }
                            break;
                        case 'Q':
                            if (objectType == "Qualifications")
                            {
                                Qualification qa = GetQualification(oneObject);
                                if (qa != null)
                                    if (qualificationDataChanged != null)
                                        qualificationDataChanged(qa, qa);
                            }
                            break;
                    }
                    break;
                case 9:
                    // The four nine-letter names, Plannings, Resources, Campaigns and Locations,
                    // each start with a different letter, so the first character decides.
                    switch (objectType[0])
                    {
                        case 'P':
                            if (objectType == "Plannings")
                            {
                                Planning pg = GetPlanning(oneObject);
                                if (pg != null)
                                    if (PlanningUpdatedEvent != null)
                                        PlanningUpdatedEvent(pg, pg);
                            }
                            break;
                        case 'R':
                            if (objectType == "Resources")
                            {
                                Resource re = GetResource(oneObject);
                                if (re != null)
                                    if (ResourceUpdatedEvent != null)
                                        ResourceUpdatedEvent(re, re);
                            }
                            break;
                        case 'C':
                            if (objectType == "Campaigns")
                            {
                                Campaign ca = GetCampaign(oneObject);
                                if (ca != null)
                                    if (campaignDataChanged != null)
                                        campaignDataChanged(ca, ca);
                            }
                            break;
                        case 'L':
                            if (objectType == "Locations")
                            {
                                Location lo = GetLocation(oneObject);
                                if (lo != null)
                                    if (LocationUpdatedEvent != null)
                                        LocationUpdatedEvent(lo, lo);
                            }
                            break;
                    }
                    break;
                case 13:
                    // CallbackRules and Preprocessors both have 13 letters and are told apart by
                    // 'C' and 'P'.
                    switch (objectType[0])
                    {
                        case 'C':
                            if (objectType == "CallbackRules")
                            {
                                CallbackRule cb = GetCallbackRule(oneObject);
                                if (cb != null)
                                    if (CallbackRuleUpdatedEvent != null)
                                        CallbackRuleUpdatedEvent(cb, cb);
                            }
                            break;
                        case 'P':
                            if (objectType == "Preprocessors")
                            {
                                Preprocessor pp = GetPreprocessor(oneObject);
                                if (pp != null)
                                    if (preprocessorDataChanged != null)
                                        preprocessorDataChanged(pp, pp);
                            }
                            break;
                    }
                    break;
                case 20:
                    // AppointmentsContexts is the only twenty-letter name, so the length alone
                    // picks it. This branch checks for a null object and a missing handler in a
                    // single condition instead of two nested ifs.
                    if (objectType == "AppointmentsContexts")
                    {
                        AppointmentsContext ac = GetAppointmentsContext(oneObject);
                        if (ac != null && appointmentsContextChanged != null)
                            appointmentsContextChanged(ac, ac);
                    }
                    break;
                case 10:
                    if (objectType == "Activities")
                    {
                        // Activities are looked up through the IActivity interface and routed by
                        // runtime type. An activity that is neither InboundActivity nor
                        // OutboundActivity is found but raises no event.
                        IActivity acti = GetActivity(oneObject);
                        if (acti != null)
                        {
                            // The is check runs before the as casts, so the casts here never yield
                            // null and the handler gets the same non-null object twice.
                            if (acti is InboundActivity)
                            {
                                if (inboundActivityDataChanged != null)
                                    inboundActivityDataChanged(acti as InboundActivity, acti as InboundActivity);
                            }
                            else if (acti is OutboundActivity)
                            {
                                if (outboundActivityDataChanged != null)
                                    outboundActivityDataChanged(acti as OutboundActivity, acti as OutboundActivity);
                            }
                        }
                    }
                    break;
                case 5:
                    // Lengths 5, 8, 16, 12, 11 and 7 each have a single candidate, Teams,
                    // Settings, ViewRestrictions, AddressBooks, AmdSettings and Plugins, so only
                    // the full comparison follows.
                    if (objectType == "Teams")
                    {
                        Team te = GetTeam(oneObject);
                        if (te != null)
                            if (teamDataChanged != null)
                                teamDataChanged(te, te);
                    }
                    break;
                case 8:
                    if (objectType == "Settings")
                    {
                        Setting se = GetSetting(oneObject);
                        if (se != null)
                            if (settingDataChanged != null)
                                settingDataChanged(se, se);
                    }
                    break;
                case 16:
                    if (objectType == "ViewRestrictions")
                    {
                        ViewRestriction vr = GetViewRestriction(oneObject);
                        if (vr != null)
                            if (ViewRestrictionUpdatedEvent != null)
                                ViewRestrictionUpdatedEvent(vr, vr);
                    }
                    break;
                case 12:
                    if (objectType == "AddressBooks")
                    {
                        AddressBook adb = GetAddressBook(oneObject);
                        if (adb != null)
                            if (AddressBookUpdatedEvent != null)
                                AddressBookUpdatedEvent(adb, adb);
                    }
                    break;
                case 11:
                    if (objectType == "AmdSettings")
                    {
                        AmdSettings ams = GetAmdSettings(oneObject);
                        if (ams != null)
                            if (amdSettingsDataChanged != null)
                                amdSettingsDataChanged(ams, ams);
                    }
                    break;
                case 7:
                    if (objectType == "Plugins")
                    {
                        Plugin plu = GetPlugin(oneObject);
                        if (plu != null)
                            if (pluginDataChanged != null)
                                pluginDataChanged(plu, plu);
                    }
                    break;
            }
        }

        /// <summary>
        /// Has the signature of an AppDomain.AssemblyResolve handler. It answers with the executing
        /// assembly when the requested name is exactly "a", using ordinal, case-sensitive string
        /// equality. For any other name it returns null, so this handler doesn't resolve it.
        /// </summary>
        private System.Reflection.Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            if (args.Name.Equals("a"))
                return Assembly.GetExecutingAssembly();

            return null;
        }

        /// <summary>
        /// Same diff as CompareTopics, applied to teams. A matched pair that differs raises
        /// teamDataChanged(old, new), an Id missing from act raises teamDeleted, and leftover new
        /// teams raise TeamAddedEvent in Id order. A duplicate or null Id in act throws before any
        /// event fires.
        /// </summary>
        private bool CompareTeams(Team[] old, Team[] act)
        {
            bool b = false;
            bool found;
            SortedList<string, Team> brandNewList = new SortedList<string, Team>();

            for (int i = 0; i < act.Length; i++)
            {
                // Seeds the leftover set with every new team. Matches found below remove their
                // entries, so only teams absent from old remain.
                brandNewList.Add(act[i].Id, act[i]);
            }

            for (int i = 0; i < old.Length; i++)
            {
                found = false;
                for (int j = 0; j < act.Length; j++)
                {
                    if (act[j].Id.Equals(old[i].Id))
                    {
                        brandNewList.Remove(act[j].Id);
                        found = true;
                        // The Team type's Equals decides what counts as changed. A matching pair
                        // that compares equal raises nothing.
                        if (!act[j].Equals(old[i]))
                        {
                            b = true;
                            if (teamDataChanged != null)
                                teamDataChanged(old[i], act[j]);
                        }
                        break;
                    }
                }
                if (!found)
                {
                    b = true;
                    if (teamDeleted != null)
                        teamDeleted(old[i]);
                }
            }

            // Fires the additions after all deletions and changes, in key order of the sorted
            // list.
            for (int i = 0; i < brandNewList.Count; i++)
            {
                b = true;
                if (TeamAddedEvent != null)
                    TeamAddedEvent(brandNewList.Values[i]);
            }

            return b;
        }

        /// <summary>
        /// Skill snapshots diffed by Id in the same way. skillDataChanged fires for matched pairs
        /// that differ, skillDeleted for Ids gone from act, and skillAdded for Ids new in act. The
        /// result is true if any of these happened.
        /// </summary>
        private bool CompareSkills(Skill[] old, Skill[] act)
        {
            bool b = false;
            bool found;
            SortedList<string, Skill> brandNewList = new SortedList<string, Skill>();

            for (int i = 0; i < act.Length; i++)
            {
                // Throws ArgumentException if act holds the same skill Id twice, and
                // ArgumentNullException if an Id is null.
                brandNewList.Add(act[i].Id, act[i]);
            }

            for (int i = 0; i < old.Length; i++)
            {
                found = false;
                for (int j = 0; j < act.Length; j++)
                {
                    if (act[j].Id.Equals(old[i].Id))
                    {
                        brandNewList.Remove(act[j].Id);
                        found = true;
                        if (!act[j].Equals(old[i]))
                        {
                            b = true;
                            if (skillDataChanged != null)
                                skillDataChanged(old[i], act[j]);
                        }
                        break;
                    }
                }
                if (!found)
                {
                    b = true;
                    if (skillDeleted != null)
                        skillDeleted(old[i]);
                }
            }

            // Leftover entries exist only in act and are announced as additions, sorted by Id.
            for (int i = 0; i < brandNewList.Count; i++)
            {
                b = true;
                if (skillAdded != null)
                    skillAdded(brandNewList.Values[i]);
            }

            return b;
        }

        /// <summary>
        /// Language snapshots diffed by Id. The events are languageDataChanged(old, new),
        /// languageDeleted and languageAdded, with the same ordering and duplicate-Id rules as the
        /// other Compare methods.
        /// </summary>
        private bool CompareLanguages(Language[] old, Language[] act)
        {
            bool b = false;
            bool found;
            SortedList<string, Language> brandNewList = new SortedList<string, Language>();

            for (int i = 0; i < act.Length; i++)
            {
                brandNewList.Add(act[i].Id, act[i]);
            }

            for (int i = 0; i < old.Length; i++)
            {
                found = false;
                for (int j = 0; j < act.Length; j++)
                {
                    // Matching is ordinal and case-sensitive on Id. Ids that differ only in case
                    // count as one deletion plus one addition, not as an update.
                    if (act[j].Id.Equals(old[i].Id))
                    {
                        brandNewList.Remove(act[j].Id);
                        found = true;
                        if (!act[j].Equals(old[i]))
                        {
                            b = true;
                            if (languageDataChanged != null)
                                languageDataChanged(old[i], act[j]);
                        }
                        break;
                    }
                }
                if (!found)
                {
                    b = true;
                    if (languageDeleted != null)
                        languageDeleted(old[i]);
                }
            }

            // Languages present only in act are raised here, after every deletion and update has
            // been raised.
            for (int i = 0; i < brandNewList.Count; i++)
            {
                b = true;
                if (languageAdded != null)
                    languageAdded(brandNewList.Values[i]);
            }

            return b;
        }

        /// <summary>
        /// Agent snapshots diffed by Id, raising agentDataChanged(old, new), agentDeleted or
        /// agentAdded. Team membership changes are reported separately by CompareAgentsTeams, which
        /// uses CheckTeamChanged instead of Equals.
        /// </summary>
        private bool CompareAgents(Agent[] old, Agent[] act)
        {
            bool b = false;
            bool found;
            SortedList<string, Agent> brandNewList = new SortedList<string, Agent>();

            for (int i = 0; i < act.Length; i++)
            {
                // A duplicate agent Id in act makes SortedList.Add throw, so no agent event fires
                // for that refresh.
                brandNewList.Add(act[i].Id, act[i]);
            }

            for (int i = 0; i < old.Length; i++)
            {
                found = false;
                for (int j = 0; j < act.Length; j++)
                {
                    if (act[j].Id.Equals(old[i].Id))
                    {
                        brandNewList.Remove(act[j].Id);
                        found = true;
                        // Whether an agent counts as changed depends on Agent.Equals. Any field
                        // that Equals compares will trigger agentDataChanged when it differs.
                        if (!act[j].Equals(old[i]))
                        {
                            b = true;
                            if (agentDataChanged != null)
                                agentDataChanged(old[i], act[j]);
                        }
                        break;
                    }
                }
                if (!found)
                {
                    b = true;
                    if (agentDeleted != null)
                        agentDeleted(old[i]);
                }
            }

            // New agents are announced in Id order, not in the order of act.
            for (int i = 0; i < brandNewList.Count; i++)
            {
                b = true;
                if (agentAdded != null)
                    agentAdded(brandNewList.Values[i]);
            }

            return b;
        }

        /// <summary>
        /// Looks only at agents present in both snapshots and asks CheckTeamChanged whether their
        /// team data differs. For each such agent it raises agentTeamDataChanged(old, new). An
        /// agent present in only one array is skipped. Unlike the other Compare methods, it builds
        /// no leftover list and tolerates duplicate Ids.
        /// </summary>
        private bool CompareAgentsTeams(Agent[] old, Agent[] act)
        {
            bool b = false;
            int i, j;

            for (i = 0; i < old.Length; i++)
            {
                for (j = 0; j < act.Length; j++)
                {
                    if (act[j].Id.Equals(old[i].Id))
                    {
                        // CheckTeamChanged is called on the new agent with the old one as
                        // argument, and this method relies only on its boolean result.
                        if (act[j].CheckTeamChanged(old[i]))
                        {
                            b = true;

                            if (agentTeamDataChanged != null)
                                agentTeamDataChanged(old[i], act[j]);
                        }
                        // Only the first new agent with a matching Id is checked, and then the
                        // search moves on to the next old agent.
                        break;
                    }
                }
            }

            return b;
        }

        /// <summary>
        /// Inbound activity snapshots diffed by Id, raising inboundActivityDataChanged(old, new),
        /// inboundActivityDeleted and inboundActivityAdded. The result is true if any difference
        /// was found.
        /// </summary>
        private bool CompareInboundActivities(InboundActivity[] old, InboundActivity[] act)
        {
            bool b = false;
            bool found;
            SortedList<string, InboundActivity> brandNewList = new SortedList<string, InboundActivity>();

            for (int i = 0; i < act.Length; i++)
            {
                // Duplicate or null Ids in act throw here before any inbound event is raised.
                brandNewList.Add(act[i].Id, act[i]);
            }

            for (int i = 0; i < old.Length; i++)
            {
                found = false;
                for (int j = 0; j < act.Length; j++)
                {
                    if (act[j].Id.Equals(old[i].Id))
                    {
                        brandNewList.Remove(act[j].Id);
                        found = true;
                        if (!act[j].Equals(old[i]))
                        {
                            b = true;
                            if (inboundActivityDataChanged != null)
                                inboundActivityDataChanged(old[i], act[j]);
                        }
                        break;
                    }
                }
                if (!found)
                {
                    b = true;
                    if (inboundActivityDeleted != null)
                        inboundActivityDeleted(old[i]);
                }
            }

            // Inbound activities found only in act are raised in Id order.
            for (int i = 0; i < brandNewList.Count; i++)
            {
                b = true;
                if (inboundActivityAdded != null)
                    inboundActivityAdded(brandNewList.Values[i]);
            }

            return b;
        }

        /// <summary>
        /// Keyed version of the same diff, for outbound activities. Lookups use ContainsKey and the
        /// indexer instead of a nested loop, so each old entry costs one lookup. Dictionary keys
        /// are unique, so there is no duplicate-key exception.
        /// </summary>
        private bool CompareOutboundActivities(Dictionary<String, OutboundActivity> oldSortedList, Dictionary<String, OutboundActivity> newSortedList)
        {
            bool b = false;

            // check if they're different

            Dictionary<String, OutboundActivity> tempNewList = new Dictionary<string, OutboundActivity>(newSortedList);

            // tempNewList is a copy of newSortedList, so removing matched keys from it leaves
            // newSortedList itself untouched. Whatever stays in tempNewList after this loop exists
            // only in the new set.
            foreach (KeyValuePair<String, OutboundActivity> actPair in oldSortedList)
            {
                if (newSortedList.ContainsKey(actPair.Key))
                {
                    bool ok = tempNewList.Remove(actPair.Key);
                    // Compares the new value with the old one through OutboundActivity's Equals,
                    // and raises outboundActivityDataChanged with the old value first.
                    if (!newSortedList[actPair.Key].Equals(actPair.Value))
                    {
                        b = true;
                        if (outboundActivityDataChanged != null)
                            outboundActivityDataChanged(actPair.Value, newSortedList[actPair.Key]);
                    }
                }
                else
                {
                    b = true;
                    if (outboundActivityDeleted != null)
                        outboundActivityDeleted(actPair.Value);
                }
            }

            // Additions fire in Dictionary enumeration order, which is not key-sorted. This
            // differs from the array-based methods, which add in Id order.
            foreach (KeyValuePair<String, OutboundActivity> actPair in tempNewList)
            {
                b = true;
                if (outboundActivityAdded != null)
                    outboundActivityAdded(actPair.Value);
            }
            return b;
        }

        /// <summary>
        /// Appointments context snapshots diffed by Id, raising appointmentsContextChanged(old,
        /// new), appointmentsContextDeleted and appointmentsContextAdded. NotifyObjectChanged also
        /// raises appointmentsContextChanged, with the same object as both arguments.
        /// </summary>
        private bool CompareAppointmentsContexts(AppointmentsContext[] old, AppointmentsContext[] act)
        {
            bool b = false;
            bool found;
            SortedList<string, AppointmentsContext> brandNewList = new SortedList<string, AppointmentsContext>();

            for (int i = 0; i < act.Length; i++)
            {
                // Throws ArgumentException on a duplicate context Id in act, and
                // ArgumentNullException on a null Id.
                brandNewList.Add(act[i].Id, act[i]);
            }
            for (int i = 0; i < old.Length; i++)
            {
                found = false;
                for (int j = 0; j < act.Length; j++)
                {
                    if (act[j].Id.Equals(old[i].Id))
                    {
                        brandNewList.Remove(act[j].Id);
                        found = true;
                        if (!act[j].Equals(old[i]))
                        {
                            b = true;
                            if (appointmentsContextChanged != null)
                                appointmentsContextChanged(old[i], act[j]);
                        }
                        break;
                    }
                }
                if (!found)
                {
                    b = true;
                    if (appointmentsContextDeleted != null)
                        appointmentsContextDeleted(old[i]);
                }
            }

            // Contexts that appear only in act are raised last, sorted by Id.
            for (int i = 0; i < brandNewList.Count; i++)
            {
                b = true;
                if (appointmentsContextAdded != null)
                    appointmentsContextAdded(brandNewList.Values[i]);
            }

            return b;
        }
    }
}
