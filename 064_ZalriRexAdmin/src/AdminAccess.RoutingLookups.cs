/*
 * Read-side lookups for AdminAccess that search its in-memory configuration arrays and
 * dictionaries by id, short code, location, team or agent, mostly returning the first match or
 * null. Most methods take the shared mLock as a reader for the whole scan and release it in a
 * finally block, so an early return from inside a loop still frees the lock. GetInboundActivity
 * resolves a dialled destination to an inbound activity through numbering plan entries and carrier
 * codes. GetMatchingNumberingRule picks a rule from the sorted rules of a location by call type,
 * source and destination patterns. Some methods build on others: the numbering rule matchers call
 * GetNumberingRulesAtLocation, and the coworker and outbound queue methods start from GetAgent.
 */
using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Data.Common;
using ZalriRex.Admin;
using System.Collections.Generic;
namespace ZalriRex.Admin
{
	public partial class AdminAccess
	{

		/// <summary>
		/// Searches outbound activities first, through the id-keyed mOutboundActivities lookup, and
		/// only then scans the inbound array, so an id present in both resolves to the outbound
		/// activity.
		/// </summary>
		public virtual IActivity GetActivity(string activityId)
		{
			// A null id returns null before the lock is taken or the outbound lookup is queried.
			if (activityId == null)
			{
				return null;
			}
			// The reader lock is released in the finally block, so the returns inside the try
			// leave it released.
			mLock.AcquireReaderLock(-1);
			try
			{
				OutboundActivity value;
				if (mOutboundActivities.TryGetValue(activityId, out value))
				{
					return value;
				}
				// Inbound activities are scanned linearly and the first one whose Id equals
				// activityId is returned.
				for (int i = 0; i < mInboundActivities.Length; i++)
				{
					if (mInboundActivities[i].Id.Equals(activityId))
					{
						return mInboundActivities[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}

		/// <summary>
		/// Returns the first team in mTeams whose Id equals teamId, or null when none does; the
		/// remaining id lookups in this file follow the same reader-locked first-match pattern.
		/// </summary>
		public virtual Team GetTeam(string teamId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mTeams.Length; i++)
				{
					if (mTeams[i].Id.Equals(teamId))
					{
						return mTeams[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}
		public Resource GetResource(string resourceId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mResources.Length; i++)
				{
					if (mResources[i].Id.Equals(resourceId))
					{
						return mResources[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}
		/// <summary>
		/// Same dictionary lookup as the first half of GetActivity, but inbound activities are
		/// never searched.
		/// </summary>
		public OutboundActivity GetOutboundActivity(string activityId)
		{
			if (activityId == null)
			{
				return null;
			}
			mLock.AcquireReaderLock(-1);
			try
			{
				OutboundActivity value;
				if (mOutboundActivities.TryGetValue(activityId, out value))
				{
					return value;
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}

		
		public NumberingRule GetNumberingRule(string numberingRuleId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mNumberingRules.Length; i++)
				{
					if (mNumberingRules[i].Id.Equals(numberingRuleId))
					{
						return mNumberingRules[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}

		/// <summary>
		/// View restrictions have no single id here: the key is built from UserId and Precedence
		/// joined by a dash.
		/// </summary>
		public ViewRestriction GetViewRestriction(string id)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mViewRestrictions.Length; i++)
				{
					// For example, UserId "u7" with Precedence 2 gives "u7-2", so the caller must
					// pass an id in that exact form.
					if (string.Format("{0}-{1}", mViewRestrictions[i].UserId, mViewRestrictions[i].Precedence).Equals(id))
					{
						return mViewRestrictions[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}

		public CallbackRule GetCallbackRule(string id)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mCallbackRules.Length; i++)
				{
					if(mCallbackRules[i].Id.Equals(id)) {
						return mCallbackRules[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}

		public AddressBook GetAddressBook(string id)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mAddressBooks.Length; i++)
				{
					if (mAddressBooks[i].Id.Equals(id))
					{
						return mAddressBooks[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}

		public Planning GetPlanning(string planningId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mPlannings.Length; i++)
				{
					if (mPlannings[i].Id.Equals(planningId))
					{
						return mPlannings[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}
		public ReportSettings GetReportSettings(string reportId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mReportsSettings.Length; i++)
				{
					if (mReportsSettings[i].Id.Equals(reportId))
					{
						return mReportsSettings[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}
		/// <summary>
		/// Finds the report the same way as GetReportSettings and returns only its ReportPath; a
		/// null result can mean either no such report or a report whose path is null.
		/// </summary>
		public string GetReportPath(string reportId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mReportsSettings.Length; i++)
				{
					if (mReportsSettings[i].Id.Equals(reportId))
					{
						return mReportsSettings[i].ReportPath;
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}
		public Topic GetTopic(string topicId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mTopics.Length; i++)
				{
					if (mTopics[i].Id.Equals(topicId))
					{
						return mTopics[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}
		public TeamCrossPoint GetTeamCrossPoint(string crossPointId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mCrossPoints.Length; i++)
				{
					if (mCrossPoints[i].Id.Equals(crossPointId))
					{
						return mCrossPoints[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}
		public Preprocessor GetPreprocessor(string preprocessorId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mPreprocessors.Length; i++)
				{
					if (mPreprocessors[i].Id.Equals(preprocessorId))
					{
						return mPreprocessors[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}
		public Plugin GetPlugin(string pluginId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mPlugins.Length; i++)
				{
					if (mPlugins[i].Id.Equals(pluginId))
					{
						return mPlugins[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}

		public AmdSettings GetAmdSettings(string amdSettingsId)
		{
			mLock.AcquireReaderLock(-1);
			
			try
			{
				for (int i = 0; i < mAmdSettings.Length; i++)
				{
					if (mAmdSettings[i].Id.Equals(amdSettingsId))
					{
						return mAmdSettings[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}

		private ImportModel GetImportModel(string importModelId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mImportModels.Length; i++)
				{
					if (mImportModels[i].Id.Equals(importModelId))
					{
						return mImportModels[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}
		/// <summary>
		/// Gathers every step whose own Id equals importModelId, in array order, and returns an
		/// empty array when none match.
		/// </summary>
		private ImportModelStep[] GetImportModelSteps(string importModelId)
		{
			List<ImportModelStep> list = new List<ImportModelStep>();
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mImportModelSteps.Length; i++)
				{
					if (mImportModelSteps[i].Id.Equals(importModelId))
					{
						list.Add(mImportModelSteps[i]);
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return list.ToArray();
		}

		/// <summary>
		/// Works on a copy of the ViewRestrictions property, so removing entries leaves the source
		/// untouched, and keeps only those whose UserId equals agentId.
		/// </summary>
		public ViewRestriction[] GetAgentViewRestrictions(string agentId) {
			List<ViewRestriction> list = new List<ViewRestriction>(ViewRestrictions);
			int j = 0;
			while (j < list.Count) {
				if (!list[j].UserId.Equals(agentId)) {
					// The post-decrement cancels the j++ below, so after RemoveAt shifts the next
					// entry into slot j that entry is still checked. With entries for u1, u2, u1
					// and agentId u1, the u2 entry at j=1 is removed, j returns to 1, and the
					// second u1 entry is then kept.
					list.RemoveAt(j--);
				}
				j++;
			}
			return list.ToArray();
		}

		/// <summary>
		/// Returns every other agent that shares at least one team with the given agent, each at
		/// most once; an unknown agent gives an empty array.
		/// </summary>
		public Agent[] GetCoworkers(string agentId) {
			Agent agent = GetAgent(agentId);
			if (agent == null) {
				return new Agent[0];
			}
			List<Agent> list = new List<Agent>();
			// The agent's team memberships are copied before the lock is taken and then compared
			// by TeamId against each other agent's teams.
			List<AgentTeam> list2 = new List<AgentTeam>(agent.AgentTeams);
			mLock.AcquireReaderLock(-1);
			try {
				for (int i = 0; i < mAgents.Length; i++) {
					// The requested agent is skipped by Id so it never appears among its own
					// coworkers.
					if (mAgents[i].Id != agentId) {
						foreach (AgentTeam current in mAgents[i].AgentTeams) {
							bool flag = false;
							foreach (AgentTeam current2 in list2) {
								if (current.TeamId == current2.TeamId) {
									flag = true;
									if (!list.Contains(mAgents[i])) {
										list.Add(mAgents[i]);
									}
									break;
								}
							}
							// Once one shared team is found, the other agent is added and its
							// remaining teams are skipped.
							if (flag) {
								break;
							}
						}
					}
				}
			}
			finally {
				mLock.ReleaseReaderLock();
			}
			return list.ToArray();
		}

		/// <summary>
		/// Collects agents with any membership whose TeamId equals teamId; the break stops at the
		/// first matching membership of each agent.
		/// </summary>
		public Agent[] GetAgentsInTeam(string teamId) {
			List<Agent> list = new List<Agent>();
			mLock.AcquireReaderLock(-1);
			try {
				for (int i = 0; i < mAgents.Length; i++) {
					foreach (AgentTeam current in mAgents[i].AgentTeams) {
						if (current.TeamId == teamId) {
							// The Contains check keeps an agent that appears more than once in
							// mAgents from being added twice.
							if (!list.Contains(mAgents[i])) {
								list.Add(mAgents[i]);
							}
							break;
						}
					}
				}
			}
			finally {
				mLock.ReleaseReaderLock();
			}
			return list.ToArray();
		}
		/// <summary>
		/// Returns the first closed action for the activity that has no PlanningId, so actions tied
		/// to a planning are never chosen here.
		/// </summary>
		public ClosedAction GetNoAgentAction(string activityId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mClosedActions.Length; i++)
				{
					if (mClosedActions[i].ActivityId.Equals(activityId) && mClosedActions[i].PlanningId == null)
					{
						return mClosedActions[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}
		/// <summary>
		/// Only active inbound activities with a non-null PluginId equal to pluginId are returned;
		/// the list is filled under the lock and handed back as a new list.
		/// </summary>
		public IEnumerable<IActivity> GetActivitiesByPluginId(string pluginId)
		{

			List<IActivity> list = new List<IActivity>();
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mInboundActivities.Length; i++)
				{
					if (mInboundActivities[i].Active && mInboundActivities[i].PluginId != null && mInboundActivities[i].PluginId.Equals(pluginId))
					{
						list.Add(mInboundActivities[i]);
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return list;
		}

		/// <summary>
		/// Passes a null provider, so the voice path skips carrier filtering and the provider
		/// fallback pass.
		/// </summary>
		public InboundActivity GetInboundActivity(string destination, MediaType media) {
			return GetInboundActivity(destination, media, null);
		}

		/// <summary>
		/// Voice calls are routed through numbering plan entries referenced by each activity's
		/// Destination; other media match the Destination field itself as a pattern. Activities are
		/// tried in array order and the first match wins.
		/// </summary>
		public InboundActivity GetInboundActivity(string destination, MediaType media,string provider) { 
			if (media == MediaType.Voice) { 
				mLock.AcquireReaderLock(-1);
				try {
					for (int i = 0; i < mInboundActivities.Length; i++) {
						if (mInboundActivities[i].Active) {
							if (mInboundActivities[i].Type.Equals(media) && !string.IsNullOrEmpty(mInboundActivities[i].Destination)) {
								// Destination holds numbering plan entry ids separated by
								// semicolons; for example "n1;;n2" yields "n1" and "n2", because
								// empty parts are dropped.
								string[] array = mInboundActivities[i].Destination.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
								foreach (string id in array) {
									for (int j = 0; j < mNumberingPlanEntries.Length; j++) {
										if (mNumberingPlanEntries[j].Id == id) {
											NumberingPlanEntry entry = mNumberingPlanEntries[j];
											// Only the part of the carrier code before the first
											// slash is compared, so a code "abc/def" is treated as
											// "abc".
											string text = GetCarrier(entry.CarrierId).Code;
											if (text != null) {
												text = text.Split(new string[] { "/" }, StringSplitOptions.None)[0];
											}
											// With a provider given, an entry whose carrier code
											// differs ends the search for that id, and the loop
											// moves on to the next id in Destination.
											if (!string.IsNullOrEmpty(provider)) {
												if (!provider.Equals(text)) {
													break;
												}
											}
											// Every break below leaves the scan of plan entries
											// for the current id, so only the first entry with a
											// matching Id is ever tested for that id.
											if (entry.EntryIsRegexp) {
												if (entry.Entry.Trim().Equals(destination)) {
													return mInboundActivities[i];
												}
												Regex regex = null;
												try {
													// A pattern that fails to compile leaves regex null
													// and is compared as plain text below.
													regex = new Regex(entry.Entry.Trim());
												} catch {
												}
												// Regex.Match succeeds on a match anywhere in the
												// destination, so pattern "123" also matches "01234"
												// unless it is anchored.
												if (regex != null) {
													if (!regex.Match(destination).Success) {
														break;
													}
													return mInboundActivities[i];
												}
												if (!entry.Entry.Trim().Equals(destination)) {
													break;
												}
												return mInboundActivities[i];
											}
											if (!entry.Entry.Trim().Equals(destination)) {
												break;
											}
											return mInboundActivities[i];
										}
									}
								}
							}
						}
					}

					// Fallback pass, run only when a provider was given and the first pass found
					// nothing: it accepts only plan entries that have no carrier code, so
					// carrier-neutral numbers still route for any provider.
					if (!string.IsNullOrEmpty(provider)) {
						for (int i = 0; i < mInboundActivities.Length; i++) {
							if (mInboundActivities[i].Active) {
								if (mInboundActivities[i].Type.Equals(media) && !string.IsNullOrEmpty(mInboundActivities[i].Destination)) {
									string[] array = mInboundActivities[i].Destination.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
									foreach (string text in array) {
										for (int k = 0; k < mNumberingPlanEntries.Length; k++) {
											if (mNumberingPlanEntries[k].Id == text) {
												NumberingPlanEntry numberingPlanEntry2 = mNumberingPlanEntries[k];
												string code = GetCarrier(numberingPlanEntry2.CarrierId).Code;
												if (code != null) {
													code = code.Split(new string[] { "/" }, StringSplitOptions.None)[0];
												}
												// Entries whose carrier code is non-empty were
												// already judged against the provider in the first
												// pass, so here they break out to the next id.
												if (string.IsNullOrEmpty(code)) {
													if (numberingPlanEntry2.EntryIsRegexp) {
														if (numberingPlanEntry2.Entry.Trim().Equals(destination)) {
															return mInboundActivities[i];
														}
														Regex regex2 = null;
														try {
															regex2 = new Regex(numberingPlanEntry2.Entry.Trim());
														} catch {
														}
														if (regex2 != null) {
															if (!regex2.Match(destination).Success) {
																break;
															}
															return mInboundActivities[i];
														}
														if (!numberingPlanEntry2.Entry.Trim().Equals(destination)) {
															break;
														}
														return mInboundActivities[i];
													} else {
														if (!numberingPlanEntry2.Entry.Trim().Equals(destination)) {
															break;
														}
														return mInboundActivities[i];
													}
												} else {
													break;
												}
											}
										}
									}
								}
							}
						}
					}
				} finally {
					mLock.ReleaseReaderLock();
				}
			} else {
				// Non-voice media: each activity's trimmed Destination is tried as a regular
				// expression against the destination, and a match counts only if the activity has
				// the requested media type and is active.
				mLock.AcquireReaderLock(-1);
				try {
					for (int i = 0; i < mInboundActivities.Length; i++) {
						if (!string.IsNullOrEmpty(mInboundActivities[i].Destination)) {
							Regex regex3 = null;
							try {
								// If the Destination is not a valid pattern, the code falls
								// through to an exact comparison of the trimmed text.
								regex3 = new Regex(mInboundActivities[i].Destination.Trim());
							} catch {
							}
							if (regex3 != null) {
								if (!regex3.Match(destination).Success) {
									continue;
								}
								if (!mInboundActivities[i].Type.Equals(media) || !mInboundActivities[i].Active) {
									continue;
								}
								return mInboundActivities[i];
							}
							if (mInboundActivities[i].Destination.Trim().Equals(destination)) {
								if (mInboundActivities[i].Type.Equals(media)) {
									if (mInboundActivities[i].Active) {
										return mInboundActivities[i];
									}
								}
							}
						}
					}
				} finally {
					mLock.ReleaseReaderLock();
				}
			}
			return null;
		}

		/// <summary>
		/// Matches the account exactly and returns only an active agent, skipping agents with no
		/// account.
		/// </summary>
		public Agent GetAgentByAccount(string account)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mAgents.Length; i++)
				{
					if (mAgents[i].Account != null && mAgents[i].Account.Equals(account) && mAgents[i].Active)
					{
						return mAgents[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}
		/// <summary>
		/// Only prompts with a State above zero are returned, so a prompt with State 0 or below is
		/// treated as not found.
		/// </summary>
		public Prompt GetPromptByShortCode(string shortcode)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mPrompts.Length; i++)
				{
					if (mPrompts[i].ShortCode != null && mPrompts[i].ShortCode.Equals(shortcode) && mPrompts[i].State > 0)
					{
						return mPrompts[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}

		/// <summary>
		/// Returns the first active queue whose ShortCode equals shortCode; inactive queues with
		/// the same code are passed over.
		/// </summary>
		public Queue GetQueueByShortCode(string shortCode)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mQueues.Length; i++)
				{
					if (mQueues[i].ShortCode != null && mQueues[i].ShortCode.Equals(shortCode) && mQueues[i].Active)
					{
						return mQueues[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}
		/// <summary>
		/// A closed action with a null ClosedReasonId matches every reason for its activity, and
		/// array order decides. For example, a catch-all entry placed before one for reason "r1" is
		/// returned even when "r1" is asked for.
		/// </summary>
		public ClosedAction GetClosedAction(string activityId, string closedReason)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mClosedActions.Length; i++)
				{
					if (mClosedActions[i].ActivityId.Equals(activityId) && (mClosedActions[i].ClosedReasonId == null || mClosedActions[i].ClosedReasonId.Equals(closedReason)))
					{
						return mClosedActions[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}

		/// <summary>
		/// Returns the first rule, in the sorted order from GetNumberingRulesAtLocation, whose call
		/// type matches and whose source pattern matches from and destination pattern matches
		/// destination.
		/// </summary>
		public NumberingRule GetMatchingNumberingRule(string locationId, string from, string destination, NumberingCallType callType) {
			// A null caller becomes empty so the source checks can call EndsWith, StartsWith and
			// Regex.Match on it.
			if (from == null) {
				from = string.Empty;
			}
			// Any exception raised while matching, such as an invalid pattern passed to new Regex,
			// is swallowed and ends the whole search with a null result instead of trying later
			// rules.
			try {
				NumberingRule[] numberingRulesAtLocation = GetNumberingRulesAtLocation(locationId);
				foreach (NumberingRule numberingRule in numberingRulesAtLocation) {
					if (numberingRule.CallTypeValue == callType) {
						// Regex sources use an unanchored Match; only rules whose source matches
						// go on to the destination check.
						if (numberingRule.SourceIsRegExp) {
							Regex regex = new Regex(numberingRule.Source);
							if (regex.Match(from).Success) {
								if (numberingRule.DestinationIsRegExp) {
									Regex regex2 = new Regex(numberingRule.Destination);
									if (!regex2.Match(destination).Success) {
										continue;
									}
								} else {
									// Non-regex patterns use a simple wildcard: a leading star
									// means suffix match, a trailing star means prefix match,
									// otherwise the text must be equal. For example, "*1234"
									// accepts "5551234", "06*" accepts "0612", and "*" alone
									// accepts everything because every string ends with "".
									if (numberingRule.Destination.StartsWith("*")) {
										if (!destination.EndsWith(numberingRule.Destination.Substring(1))) {
											continue;
										}
									} else if (numberingRule.Destination.EndsWith("*")) {
										if (!destination.StartsWith(numberingRule.Destination.Substring(0, numberingRule.Destination.Length - 1))) {
											continue;
										}
									} else if (!destination.Equals(numberingRule.Destination)) {
										continue;
									}
								}
								return numberingRule;
							}
						} else {
							bool flag = false;
							// Same wildcard rules as for the destination, applied to the caller;
							// flag records whether the source matched.
							if (numberingRule.Source.StartsWith("*")) {
								if (from.EndsWith(numberingRule.Source.Substring(1))) {
									flag = true;
								}
							} else if (numberingRule.Source.EndsWith("*")) {
								if (from.StartsWith(numberingRule.Source.Substring(0, numberingRule.Source.Length - 1))) {
									flag = true;
								}
							} else if (from.Equals(numberingRule.Source)) {
								flag = true;
							}
							if (flag) {
								if (numberingRule.DestinationIsRegExp) {
									Regex regex3 = new Regex(numberingRule.Destination);
									if (!regex3.Match(destination).Success) {
										continue;
									}
								} else {
									if (numberingRule.Destination.StartsWith("*")) {
										if (!destination.EndsWith(numberingRule.Destination.Substring(1))) {
											continue;
										}
									} else if (numberingRule.Destination.EndsWith("*")) {
										if (!destination.StartsWith(numberingRule.Destination.Substring(0, numberingRule.Destination.Length - 1))) {
											continue;
										}
									} else if (!destination.Equals(numberingRule.Destination)) {
										continue;
									}
								}
								return numberingRule;
							}
						}
					}
				}
			} catch {
			}
			return null;
		}

		/// <summary>
		/// Same matching as the overload above, with one extra filter: a rule that names a Carrier
		/// applies only when it equals carrierId, while rules with an empty Carrier apply to every
		/// carrier.
		/// </summary>
		public NumberingRule GetMatchingNumberingRule(string locationId, string from, string destination, NumberingCallType callType, string carrierId) {
			if (from == null) {
				from = string.Empty;
			}
			try {
				NumberingRule[] numberingRulesAtLocation = GetNumberingRulesAtLocation(locationId);
				foreach (NumberingRule numberingRule in numberingRulesAtLocation) {
					if (numberingRule.CallTypeValue == callType) {
						if (!string.IsNullOrEmpty(numberingRule.Carrier)) {
							if (!numberingRule.Carrier.Equals(carrierId)) {
								continue;
							}
						}
						if (numberingRule.SourceIsRegExp) {
							Regex regex = new Regex(numberingRule.Source);
							if (regex.Match(from).Success) {
								if (numberingRule.DestinationIsRegExp) {
									Regex regex2 = new Regex(numberingRule.Destination);
									if (!regex2.Match(destination).Success) {
										continue;
									}
								} else {
									if (numberingRule.Destination.StartsWith("*")) {
										if (!destination.EndsWith(numberingRule.Destination.Substring(1))) {
											continue;
										}
									} else if (numberingRule.Destination.EndsWith("*")) {
										if (!destination.StartsWith(numberingRule.Destination.Substring(0, numberingRule.Destination.Length - 1))) {
											continue;
										}
									} else if (!destination.Equals(numberingRule.Destination)) {
										continue;
									}
								}
								return numberingRule;
							}
						} else {
							bool flag = false;
							if(numberingRule.Source.StartsWith("*")) {
								if(from.EndsWith(numberingRule.Source.Substring(1))) {
									flag = true;
								}
							} else if(numberingRule.Source.EndsWith("*")) {
								if(from.StartsWith(numberingRule.Source.Substring(0,numberingRule.Source.Length-1))) {
									flag = true;
								}
							} else if (from.Equals(numberingRule.Source)) {
								flag = true;
							}
							if (flag) {
								if (numberingRule.DestinationIsRegExp) {
									Regex regex3 = new Regex(numberingRule.Destination);
									if (!regex3.Match(destination).Success) {
										continue;
									}
								} else {
									if (numberingRule.Destination.StartsWith("*")) {
										if (!destination.EndsWith(numberingRule.Destination.Substring(1))) {
											continue;
										}
									} else if (numberingRule.Destination.EndsWith("*")) {
										if (!destination.StartsWith(numberingRule.Destination.Substring(0, numberingRule.Destination.Length - 1))) {
											continue;
										}
									} else if (!destination.Equals(numberingRule.Destination)) {
										continue;
									}
								}
								return numberingRule;
							}
						}
					}
				}
			} catch {
			}
			return null;
		}
		/// <summary>
		/// Returns the first translation with this id whose Language equals languageId; a null or
		/// empty languageId also matches a translation whose Language is null or empty, so "" finds
		/// one stored with a null Language.
		/// </summary>
		public Translation GetTranslation(string id,string languageId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mTranslations.Length; i++)
				{
					if (mTranslations[i].Id.Equals(id) && ((string.Equals(mTranslations[i].Language, languageId) ||
						(string.IsNullOrEmpty(languageId) && string.IsNullOrEmpty(mTranslations[i].Language)))))
					{
						return mTranslations[i];
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return null;
		}

		/// <summary>
		/// Returns every translation with the id, whatever its language, in array order.
		/// </summary>
		public Translation[] GetTranslations(string id)
		{
			List<Translation> list = new List<Translation>();
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mTranslations.Length; i++)
				{
					if (mTranslations[i].Id.Equals(id))
					{
						list.Add(mTranslations[i]);
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return list.ToArray();
		}

		/// <summary>
		/// Like GetTranslations but leaves out entries with no Language, so only language-specific
		/// versions are returned.
		/// </summary>
		public Translation[] GetLocalizedTranslations(string id)
		{
			List<Translation> list = new List<Translation>();
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mTranslations.Length; i++)
				{
					if (mTranslations[i].Id.Equals(id) && !string.IsNullOrEmpty(mTranslations[i].Language))
					{
						list.Add(mTranslations[i]);
					}
				}
			} finally {
				mLock.ReleaseReaderLock();
			}
			return list.ToArray();
		}

		/// <summary>
		/// Phones without a short code are skipped, so an empty shortCode never matches.
		/// </summary>
		public Phone GetPhoneByCode(string shortCode)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mPhones.Length; i++)
				{
					if (!string.IsNullOrEmpty(mPhones[i].ShortCode) && mPhones[i].ShortCode.Equals(shortCode))
					{
						return mPhones[i];
					}
				}
			}
			finally { 
				mLock.ReleaseReaderLock();
			}
			return null;
		}

		/// <summary>
		/// Looks up fx with a key derived from address: fy(address) when fy is set, otherwise
		/// address itself. A miss leaves result null.
		/// </summary>
		public Phone GetPhoneByAddress(string address)
		{
			mLock.AcquireReaderLock(-1);
			Phone result;
			
			try
			{
				Phone obj = null;
				if (fy != null)
				{
					
					bool flag =fx.TryGetValue(fy(address), out obj);
				}
				else
				{
					bool flag2 = fx.TryGetValue(address, out obj);
					
				}
				result = obj;
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return result;
		}

		/// <summary>
		/// locationId must be non-null, since Equals is called on it; phones with a null LocationId
		/// simply do not match.
		/// </summary>
		public Phone[] GetPhonesAtLocation(string locationId) {
			List<Phone> list = new List<Phone>();
			mLock.AcquireReaderLock(-1);
			try {
				for (int i = 0; i < mPhones.Length; i++) {
					if (locationId.Equals(mPhones[i].LocationId)) {
						list.Add(mPhones[i]);
					}
				}
			}
			finally {
				mLock.ReleaseReaderLock();
			}
			return list.ToArray();
		}

		/// <summary>
		/// Same location filter as GetPhonesAtLocation; the sort runs after the lock is released,
		/// on the private list, and sets the order in which GetMatchingNumberingRule tries rules.
		/// </summary>
		public NumberingRule[] GetNumberingRulesAtLocation(string locationId) {
			List<NumberingRule> list = new List<NumberingRule>();
			mLock.AcquireReaderLock(-1);
			try {
				for (int i = 0; i < mNumberingRules.Length; i++) {
					if (locationId.Equals(mNumberingRules[i].LocationId)) {
						list.Add(mNumberingRules[i]);
					}
				}
			}
			finally {
				mLock.ReleaseReaderLock();
			}
			list.Sort();
			return list.ToArray();
		}
		/// <summary>
		/// Returns the resources whose LocationId equals locationId, in array order, or an empty
		/// array when none match.
		/// </summary>
		public Resource[] GetResourcesAtLocation(string locationId)
		{
			List<Resource> list = new List<Resource>();
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int i = 0; i < mResources.Length; i++)
				{
					if (locationId.Equals(mResources[i].LocationId))
					{
						list.Add(mResources[i]);
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}

			return list.ToArray();

		}

		/// <summary>
		/// Staying at one location costs that location's DefaultCost, or 0 if the location is
		/// unknown. Otherwise the first cn entry from source to destination gives the cost, and 0
		/// is returned when no entry exists.
		/// </summary>
		public float GetLocationCost(string from, string to) {
			if (from != null && from.Equals(to)) {
				Location location = GetLocation(from);
				if (location != null) {
					return location.DefaultCost;
				}
				return 0f;
			}
			mLock.AcquireReaderLock(-1);
			try {
				for (int i = 0; i < cn.Length; i++) {
					if (cn[i].SourceLocation.Equals(from) && cn[i].DestinationLocation.Equals(to)) {
						Location location2 = GetLocation(to);
						if (location2 != null) {
							// A non-negative cost gets the destination's DefaultCost added, while
							// a negative cost is returned unchanged. For example, cost 5 with
							// default 2 gives 7, and cost -1 stays -1.
							return (cn[i].Cost < 0f) ? cn[i].Cost : (cn[i].Cost + location2.DefaultCost);
						}
						return cn[i].Cost;
					}
				}
			}
			finally {
				mLock.ReleaseReaderLock();
			}
			return 0f;
		}

		/// <summary>
		/// Lists the queues of active, unpaused outbound activities that the agent reaches through
		/// the cross points of any of its teams, each queue once; an unknown agent gives an empty
		/// array.
		/// </summary>
		private string[] GetAgentOutboundQueues(string agentId) {
			List<string> list = new List<string>();
			List<string> list2 = new List<string>();
			// The queue id set is built before the agent lookup, so it is computed even when the
			// agent turns out to be unknown.
			OutboundActivity[] outboundActivities = OutboundActivities;
			for (int i = 0; i < outboundActivities.Length; i++) {
				string queueId = outboundActivities[i].QueueId;
				if (!string.IsNullOrEmpty(queueId) && outboundActivities[i].Active && !outboundActivities[i].Paused) {
					list2.Add(queueId);
				}
			}
			Agent agent = GetAgent(agentId);
			if(agent == null) {
				return new string[0];
			}
			for (int j = 0; j < agent.AgentTeams.Count; j++) {
				AgentTeam agentTeam = agent.AgentTeams[j];
				if (agentTeam != null && agentTeam.Team != null) {
					for (int k = 0; k < agentTeam.Team.CrossPoints.Count; k++) {
						TeamCrossPoint teamCrossPoint = agentTeam.Team.CrossPoints[k];
						// A queue is added only if an eligible outbound activity uses it and it is
						// not yet in the result, which keeps the result free of duplicates.
						if (teamCrossPoint != null && teamCrossPoint.QueueId != null && list2.Contains(teamCrossPoint.QueueId) && 
							!list.Contains(teamCrossPoint.QueueId)) {
							for (int l = 0; l < list2.Count; l++) {
								if (list2[l].Equals(teamCrossPoint.QueueId)) {
									list.Add(teamCrossPoint.QueueId);
									break;
								}
							}
						}
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Same as GetAgentOutboundQueues, but limited to the agent's teams listed in teamIds.
		/// </summary>
		public string[] GetActiveOutboundQueues(string agentId, string[] teamIds) {
			List<string> list = new List<string>();
			List<string> list2 = new List<string>();
			OutboundActivity[] outboundActivities = OutboundActivities;
			OutboundActivity[] array = outboundActivities;
			for (int i = 0; i < array.Length; i++) {
				string queueId = array[i].QueueId;
				if (!string.IsNullOrEmpty(queueId) && array[i].Active && !array[i].Paused) {
					list2.Add(queueId);
				}
			}
			Agent agent = GetAgent(agentId);
			if (agent == null) {
				return new string[0];
			}
			for (int j = 0; j < agent.AgentTeams.Count; j++) {
				AgentTeam agentTeam = agent.AgentTeams[j];
				if (agentTeam != null) {
					bool flag2 = false;
					// A null teamIds allows all of the agent's teams, while an empty array allows
					// none. For example, teamIds {"t2"} keeps only cross points of the agent's
					// membership in team t2.
					if (teamIds != null) {
						for (int k = 0; k < teamIds.Length; k++) {
							if (teamIds[k].Equals(agentTeam.TeamId)) {
								flag2 = true;
								break;
							}
						}
					} else {
						flag2 = true;
					}
					if (flag2 && agentTeam.Team != null) {
						for (int l = 0; l < agentTeam.Team.CrossPoints.Count; l++) {
							TeamCrossPoint teamCrossPoint = agentTeam.Team.CrossPoints[l];
							if (teamCrossPoint != null && teamCrossPoint.QueueId != null && list2.Contains(teamCrossPoint.QueueId) && !list.Contains(teamCrossPoint.QueueId)) {
								for (int m = 0; m < list2.Count; m++) {
									if (list2[m].Equals(teamCrossPoint.QueueId)) {
										list.Add(teamCrossPoint.QueueId);
										break;
									}
								}
							}
						}
					}
				}
			}
			return list.ToArray();
		}
	}

}
