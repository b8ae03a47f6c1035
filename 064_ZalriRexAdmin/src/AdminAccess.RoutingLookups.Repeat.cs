/*
 * Answers lookups over the configuration held by AdminAccess, mostly by scanning an array under a
 * reader lock on mLock and either returning the first match or collecting all matches into a new
 * array. Inbound activity resolution takes two routes: phone destinations are matched through
 * numbering plan entries and their carrier code, and other media through a pattern stored on the
 * activity. Numbering rule matching takes a sorted, location-filtered copy from
 * GetNumberingRulesAtLocation and returns the first rule whose source and destination both fit.
 * Outbound queue lookups intersect the queue ids of active, unpaused outbound activities with the
 * cross points of an agent's teams.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace ZalriRex.Admin
{
	/// <summary>
	/// Repository for administered product data.
	/// <summary>
	public partial class AdminAccess
	{
		/// <summary>
		/// Returns a specific outbound activity.
		/// <summary>
		public OutboundActivity GetOutboundActivity(string activityId)
		{
			// A null id returns null before the lock is taken, so mOutboundActivities is never
			// asked about a null key.
			if (activityId == null)
				return null;

			// A timeout of -1 waits for the reader lock without limit; the finally below pairs
			// each acquire with a release even when the try block returns early.
			mLock.AcquireReaderLock(-1);
			try
			{
				OutboundActivity activity;
				if (mOutboundActivities.TryGetValue(activityId, out activity))
					return (activity);
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}

		/// <summary>
		/// Returns the numbering rule data for the specified id.
		/// <summary>
		public NumberingRule GetNumberingRule(string numberingRuleId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				// The first entry whose Id equals the argument wins, so a later entry with the
				// same Id is never returned; a null argument matches nothing and yields null.
				for (int n = 0; n < mNumberingRules.Length; n = (n + 1))
				{
					if (mNumberingRules[n].Id.Equals(numberingRuleId))
						return (mNumberingRules[n]);
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}

		/// <summary>
		/// Returns the view restriction for the specified id.
		/// <summary>
		public ViewRestriction GetViewRestriction(string id)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mViewRestrictions.Length; n = (n + 1))
				{
					// View restrictions are keyed by UserId and Precedence joined with a hyphen,
					// so UserId "u7" with Precedence 3 is found by id "u7-3".
					if (String.Format("{0}-{1}", mViewRestrictions[n].UserId, mViewRestrictions[n].Precedence).Equals(id))
						return (mViewRestrictions[n]);
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}

		/// <summary>
		/// Returns the callback rule data for the specified id.
		/// <summary>
		public CallbackRule GetCallbackRule(string id)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mCallbackRules.Length; n = (n + 1))
				{
					// Same first-match scan by Id as the other single-item getters; with no match
					// the lock is released and null is returned.
					if (mCallbackRules[n].Id.Equals(id))
						return (mCallbackRules[n]);
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}

		/// <summary>
		/// Returns the address book data for the specified id.
		/// <summary>
		public AddressBook GetAddressBook(string id)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mAddressBooks.Length; n = (n + 1))
				{
					if (mAddressBooks[n].Id.Equals(id))
						return (mAddressBooks[n]);
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}

		/// <summary>
		/// Returns a planning.
		/// <summary>
		public Planning GetPlanning(string planningId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mPlannings.Length; n = (n + 1))
				{
					if (mPlannings[n].Id.Equals(planningId))
						return (mPlannings[n]);
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}

		/// <summary>
		/// Returns the report settings data for the specified id.
		/// <summary>
		public ReportSettings GetReportSettings(string reportId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mReportsSettings.Length; n = (n + 1))
				{
					if (mReportsSettings[n].Id.Equals(reportId))
						return (mReportsSettings[n]);
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}

		/// <summary>
		/// Returns the report path for the specified id.
		/// <summary>
		public string GetReportPath(string reportId)
		{
			// Reads the same array as GetReportSettings but returns only ReportPath, so a caller
			// cannot tell a missing report from one whose path is null.
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mReportsSettings.Length; n = (n + 1))
				{
					if (mReportsSettings[n].Id.Equals(reportId))
						return (mReportsSettings[n].ReportPath);
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}


		/// <summary>
		/// Returns the topic data for the specified id.
		/// <summary>
		public Topic GetTopic(string topicId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mTopics.Length; n = (n + 1))
				{
					if (mTopics[n].Id.Equals(topicId))
						return (mTopics[n]);
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}

		/// <summary>
		/// Returns the team cross point data for the specified id.
		/// <summary>
		public TeamCrossPoint GetTeamCrossPoint(string crossPointId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mCrossPoints.Length; n = (n + 1))
				{
					if (mCrossPoints[n].Id.Equals(crossPointId))
						return (mCrossPoints[n]);
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}

		/// <summary>
		/// Returns the preprocessor data for the specified id.
		/// <summary>
		public Preprocessor GetPreprocessor(string preprocessorId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mPreprocessors.Length; n = (n + 1))
				{
					if (mPreprocessors[n].Id.Equals(preprocessorId))
						return (mPreprocessors[n]);
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}

		/// <summary>
		/// Returns the plugin data for the specified id.
		/// <summary>
		public Plugin GetPlugin(string pluginId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mPlugins.Length; n = (n + 1))
				{
					if (mPlugins[n].Id.Equals(pluginId))
						return (mPlugins[n]);
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}

		/// <summary>
		/// Returns the amd settings data for the specified id.
		/// <summary>
		public AmdSettings GetAmdSettings(string amdSettingsId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mAmdSettings.Length; n = (n + 1))
				{
					if (mAmdSettings[n].Id.Equals(amdSettingsId))
						return (mAmdSettings[n]);
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}



		/// <summary>
		/// Private counterpart of the public getters for import models, using the same lock and
		/// first-match scan.
		/// </summary>
		private ImportModel GetImportModel(string importModelId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mImportModels.Length; n = (n + 1))
				{
					if (mImportModels[n].Id.Equals(importModelId))
						return (mImportModels[n]);
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}

		private ImportModelStep[] GetImportModelSteps(string importModelId)
		{
			List<ImportModelStep> list = new List<ImportModelStep>();
			this.mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mImportModelSteps.Length; n = (n + 1))
				{
					// Steps are matched on their own Id against the model id, so every step
					// sharing that id is returned in array order; with no match the result is an
					// empty array, never null.
					if (mImportModelSteps[n].Id.Equals(importModelId))
						list.Add(mImportModelSteps[n]);
				}
			}
			finally
			{
				this.mLock.ReleaseReaderLock();
			}
			return (list.ToArray());
		}

		/// <summary>
		/// Returns all view restrictions applicable to the requested agent.
		/// <summary>
		public ViewRestriction[] GetAgentViewRestrictions(string agentId)
		{
			// Copies the list from the ViewRestrictions property and filters it without taking
			// mLock here. Removing by index shifts later items down, so n is stepped back to
			// recheck the same slot: with [a, b] where a is removed, n goes 0, -1, then 0 again
			// and b is checked.
			List<ViewRestriction> restrictions = new List<ViewRestriction>(this.ViewRestrictions);
			for (int n = 0; n < restrictions.Count; n = (n + 1))
			{
				if (!restrictions[n].UserId.Equals(agentId))
				{
					restrictions.RemoveAt(n);
					n--;
				}
			}
			return (restrictions.ToArray());
		}

		public Agent[] GetCoworkers(string agentId)
		{
			// The agent is looked up before the lock; an unknown id gives an empty array rather
			// than null.
			Agent agent = GetAgent(agentId);
			if (agent == null)
				return (new Agent[] { });

			List<Agent> list = new List<Agent>();
			List<AgentTeam> teams = new List<AgentTeam>(agent.AgentTeams);
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mAgents.Length; n = (n + 1))
				{
					// The agent itself is left out by comparing Id with string equality.
					if (mAgents[n].Id == agentId) continue;
					// An agent is added on its first shared TeamId; the inner break and the found
					// check then move on to the next agent, and Contains keeps an agent object
					// that occurs twice in mAgents from being added twice.
					foreach (AgentTeam at in mAgents[n].AgentTeams)
					{
						bool found = false;
						foreach (AgentTeam at2 in teams)
						{
							if (at.TeamId == at2.TeamId)
							{
								found = true;
								if (!list.Contains(mAgents[n]))
									list.Add(mAgents[n]);
								break;
							}
						}
						if (found)
							break;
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
		/// Returns all agents configured to a specified team.
		/// <summary>
		public Agent[] GetAgentsInTeam(string teamId)
		{
			List<Agent> at = new List<Agent>();
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mAgents.Length; n = (n + 1))
				{
					// Only the first team entry matching teamId counts for an agent; both branches
					// break, so an agent listing the team twice is added once.
					foreach (AgentTeam x in mAgents[n].AgentTeams)
					{
						if (x.TeamId == teamId)
						{
							if (at.Contains(mAgents[n]))
								break;
							at.Add(mAgents[n]);
							break;
						}
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}

			return (at.ToArray());
		}

		/// <summary>
		/// Returns the no-agent action if any. 
		/// <summary>
		public ClosedAction GetNoAgentAction(string activityId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mClosedActions.Length; n = (n + 1))
				{
					// Only closed actions with no PlanningId qualify; the first such entry for the
					// activity in array order is returned.
					if (mClosedActions[n].ActivityId.Equals(activityId))
					{
						if (mClosedActions[n].PlanningId == null)
							return (mClosedActions[n]);
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}

		/// <summary>
		/// Returns all activities created with the specified plugin id.
		/// <summary>
		public IEnumerable<IActivity> GetActivitiesByPluginId(string pluginId)
		{
			List<IActivity> activities = new List<IActivity>();
			mLock.AcquireReaderLock(-1);
			try
			{
				// Only inbound activities are searched, and only active ones with a non-null
				// PluginId; the list is built afresh on each call and returned as is.
				for (int n = 0; n < mInboundActivities.Length; n = (n + 1))
				{
					if (mInboundActivities[n].Active)
					{
						if (mInboundActivities[n].PluginId != null)
						{
							if (mInboundActivities[n].PluginId.Equals(pluginId))
								activities.Add((IActivity)mInboundActivities[n]);
						}
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (activities);
		}

		/// <summary>
		/// Returns the inbound activity with the specified parameters or null if none is found.
		/// <summary>
		public InboundActivity GetInboundActivity(string destination, MediaType media)
		{
			// Passing a null provider skips both the provider filter and the fallback pass in the
			// phone path.
			return (GetInboundActivity(destination, media, null));
		}

		/// <summary>
		/// Returns the inbound activity with the specified parameters or null if none is found.
		/// <summary>
		public InboundActivity GetInboundActivity(string destination, MediaType media, string provider)
		{
			// Phone destinations go through numbering plan entries and honour provider. Other
			// media match against the activity's own Destination and ignore provider. In both
			// paths the order of mInboundActivities sets precedence.
			if (media == MediaType.Phone)
			{
				// First pass: for each active phone activity, its numbering plan entry ids are
				// tried in order, and the first entry whose pattern fits destination decides the
				// result.
				mLock.AcquireReaderLock(-1);
				try
				{
					for (int n = 0; n < mInboundActivities.Length; n = (n + 1))
					{
						if (mInboundActivities[n].Active)
						{
							if (mInboundActivities[n].Type.Equals(media))
							{
								if (String.IsNullOrEmpty(mInboundActivities[n].Destination))
									continue;

								// Destination holds numbering plan entry ids separated by ';',
								// with empty segments dropped. The first mNumberingPlanEntries entry with that id
								// decides; break leaves the mNumberingPlanEntries scan and moves on to the next id.
								string[] destinationIds = mInboundActivities[n].Destination.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
								foreach (string destinationId in destinationIds)
								{
									for (int i = 0; i < mNumberingPlanEntries.Length; i = (i + 1))
									{
										if (mNumberingPlanEntries[i].Id == destinationId)
										{
											NumberingPlanEntry npe = mNumberingPlanEntries[i];
											// Only the carrier code up to the first '/' is
											// compared, so a code "A/B" is compared as "A"; a null
											// code stays null.
											string cr = GetCarrier(npe.CarrierId).Code;
											if (cr != null)
												cr = cr.Split(new String[] { "/" }, StringSplitOptions.None)[0];
											// With a provider given, an entry whose carrier prefix
											// differs is passed over and the activity's next id is
											// tried.
											if (!String.IsNullOrEmpty(provider))
											{      /* caller id specified. Only match entries configured for the provider */
												if (!provider.Equals(cr))
													break;
											}

											if (npe.EntryIsRegexp)
											{
												// A regexp entry is first compared literally, so an
												// entry equal to destination matches even if it
												// would not compile as a pattern.
												if (npe.Entry.Trim().Equals(destination))
													return (mInboundActivities[n]);

												Regex rx = null;
												try
												{
													// An entry that fails to compile leaves rx null and
													// is passed over instead of ending the lookup.
													rx = new Regex(npe.Entry.Trim());
												}
												catch
												{
												}
												if (rx == null)
													break;
												// Regex.Match is unanchored, so pattern "12" matches
												// destination "51234"; anchors must be written into
												// the entry itself to force a full match.
												if (!rx.Match(destination).Success)
													break;
												return (mInboundActivities[n]);
											}

											// Plain entries need an exact match against the
											// trimmed entry; destination itself is not trimmed, so
											// " 100" does not match entry "100".
											if (!npe.Entry.Trim().Equals(destination))
												break;
											return (mInboundActivities[n]);
										}
									}
								}
							}
						}
					}

					// Fallback pass, reached only when a provider was given and the first pass
					// returned nothing: the same walk runs again but accepts only entries whose
					// carrier prefix is null or empty, and the provider is ignored for those.
					if (!String.IsNullOrEmpty(provider))
					{      /* caller id specified, but we found no match for that provider. */
						for (int n = 0; n < mInboundActivities.Length; n = (n + 1))
						{
							if (mInboundActivities[n].Active)
							{
								if (mInboundActivities[n].Type.Equals(media))
								{
									if (String.IsNullOrEmpty(mInboundActivities[n].Destination))
										continue;

									string[] destinationIds = mInboundActivities[n].Destination.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
									foreach (string destinationId in destinationIds)
									{
										for (int i = 0; i < mNumberingPlanEntries.Length; i = (i + 1))
										{
											if (mNumberingPlanEntries[i].Id == destinationId)
											{
												NumberingPlanEntry npe = mNumberingPlanEntries[i];
												string cr = GetCarrier(npe.CarrierId).Code;
												if (cr != null)
													cr = cr.Split(new String[] { "/" }, StringSplitOptions.None)[0];
												// Entries tied to a carrier were already judged in
												// the first pass, so here they are passed over.
												if (!String.IsNullOrEmpty(cr))
												{
													break;
												}

												if (npe.EntryIsRegexp)
												{
													if (npe.Entry.Trim().Equals(destination))
														return (mInboundActivities[n]);

													Regex rx = null;
													try
													{
														rx = new Regex(npe.Entry.Trim());
													}
													catch
													{
													}
													if (rx == null)
														break;
													if (!rx.Match(destination).Success)
														break;
													return (mInboundActivities[n]);
												}

												if (!npe.Entry.Trim().Equals(destination))
													break;
												return (mInboundActivities[n]);
											}
										}
									}
								}
							}
						}
					}
				}
				finally
				{
					mLock.ReleaseReaderLock();
				}
			}
			else
			{
				// Non-phone media: each activity's Destination is tried as a pattern in array
				// order, and the first that matches with the same media type and Active set is
				// returned.
				mLock.AcquireReaderLock(-1);
				try
				{
					for (int n = 0; n < mInboundActivities.Length; n = (n + 1))
					{
						if (String.IsNullOrEmpty(mInboundActivities[n].Destination))
							continue;

						Regex rx = null;
						try
						{
							rx = new Regex(mInboundActivities[n].Destination.Trim());
						}
						catch
						{
						}
						if (rx != null)
						{
							// Match is tested before type and Active, so a matching activity of
							// another media or an inactive one is passed over and the scan goes
							// on.
							if (!rx.Match(destination).Success)
								continue;
							if (!mInboundActivities[n].Type.Equals(media))
								continue;
							if (!mInboundActivities[n].Active)
								continue;
							return (mInboundActivities[n]);
						}
						
						// Reached only when Destination failed to compile as a pattern, since a
						// compiled pattern always leads to continue or return above; such a
						// destination must then equal the argument exactly after trimming.
						if (mInboundActivities[n].Destination.Trim().Equals(destination))
						{
							if (mInboundActivities[n].Type.Equals(media))
							{
								if (mInboundActivities[n].Active)
									return (mInboundActivities[n]);
							}
						}
					}
				}
				finally
				{
					mLock.ReleaseReaderLock();
				}
			}
			// Both paths end here when no activity matched.
			return (null);
		}


		/// <summary>
		/// Returns the agent the specified account or null if none is found.
		/// <summary>
		public Agent GetAgentByAccount(string account)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mAgents.Length; n = (n + 1))
				{
					// Agents without an account are passed over; an inactive agent with a matching
					// account does not end the scan, so a later active agent with the same account
					// can still be returned.
					if (mAgents[n].Account == null)
						continue;
					if (mAgents[n].Account.Equals(account))
					{
						if (mAgents[n].Active)
							return (mAgents[n]);
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}

		/// <summary>
		/// Returns the active prompt with the specified shortcode or null if none is found.
		/// <summary>
		public Prompt GetPromptByShortCode(string shortcode)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mPrompts.Length; n = (n + 1))
				{
					if (mPrompts[n].ShortCode == null)
						continue;
					if (mPrompts[n].ShortCode.Equals(shortcode))
					{
						// A State above zero counts as active here; a matching prompt with State
						// zero or below is passed over and the scan continues.
						if (mPrompts[n].State > 0)
							return (mPrompts[n]);
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}

		
		/// <summary>
		/// Returns the active queue with the specified shortcode or null if none is found.
		/// <summary>
		public Queue GetQueueByShortCode(string shortCode)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mQueues.Length; n = (n + 1))
				{
					if (mQueues[n].ShortCode == null)
						continue;
					if (mQueues[n].ShortCode.Equals(shortCode))
					{
						// Same rule as for prompts, but judged by the Active flag.
						if (mQueues[n].Active)
							return (mQueues[n]);
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}

		/// <summary>
		/// Returns the desired closed action.
		/// <summary>
		public ClosedAction GetClosedAction(string activityId, string closedReason)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mClosedActions.Length; n = (n + 1))
				{
					if (mClosedActions[n].ActivityId.Equals(activityId))
					{
						// An action with a null ClosedReasonId fits any reason for its activity,
						// so array order decides: a catch-all placed before a reason-specific
						// action for the same activity shadows it.
						if (mClosedActions[n].ClosedReasonId != null)
						{
							if (!mClosedActions[n].ClosedReasonId.Equals(closedReason))
								continue;
						}
						return (mClosedActions[n]);
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}

		/// <summary>
		/// Returns the matching numbering rule or null if none is found.
		/// From can be an empty string or null.
		/// <summary>
		public NumberingRule GetMatchingNumberingRule(string locationId, string from, string destination, NumberingCallType callType)
		{
			// Normalising null to empty lets the EndsWith, StartsWith and Equals calls on from
			// run; an empty from is then matched by source "*" or by a pattern that accepts empty
			// input.
			if (from == null)
				from = String.Empty;

			// Any exception, such as an invalid pattern in one rule or a null destination, ends
			// the whole search with null instead of moving on to the next rule.
			try
			{
				// Rules come filtered and sorted from GetNumberingRulesAtLocation, which takes and
				// releases the lock itself; the first rule in that order that fits both source and
				// destination is returned.
				foreach (NumberingRule rule in GetNumberingRulesAtLocation(locationId))
				{
					if (rule.CallTypeValue == callType)
					{
						// Every path in this branch returns or continues, so a regexp source never
						// falls through to the wildcard source test below.
						if (rule.SourceIsRegExp)
						{
							Regex rx = new Regex(rule.Source);
							if (!rx.Match(from).Success)
								continue;
							if (rule.DestinationIsRegExp)
							{
								Regex rx2 = new Regex(rule.Destination);
								if (!rx2.Match(destination).Success)
									continue;
								return (rule);
							}
							else 
							{
								// A leading '*' asks for a suffix match and a trailing '*' for a
								// prefix match: "*1234" fits "5551234", "00*" fits "0044123", and
								// "*" alone fits any destination because the remaining suffix is
								// empty.
								if (rule.Destination.StartsWith("*"))
								{
									if (!destination.EndsWith(rule.Destination.Substring(1)))
										continue;
									return (rule);
								}
								else if (rule.Destination.EndsWith("*"))
								{
									if (!destination.StartsWith(rule.Destination.Substring(0, rule.Destination.Length - 1)))
										continue;
									return (rule);
								}
								if (!destination.Equals(rule.Destination))
									continue;
								return (rule);
							}
						}

						// Source wildcards follow the same rule as destinations; s records whether
						// from fits, for example source "0*" fits from "0612".
						bool s = false;
						if (rule.Source.StartsWith("*"))
						{
							if (from.EndsWith(rule.Source.Substring(1)))
								s = true;
						}
						else if (rule.Source.EndsWith("*"))
						{
							if (from.StartsWith(rule.Source.Substring(0, rule.Source.Length - 1)))
								s = true;
						}
						else if (from.Equals(rule.Source))
							s = true;
						if (s)
						{			// source matches
							if (rule.DestinationIsRegExp)
							{
								Regex rx = new Regex(rule.Destination);
								if (!rx.Match(destination).Success)
									continue;
								return (rule);
							}
							else
							{			// wildcard destination
								if (rule.Destination.StartsWith("*"))
								{
									if (!destination.EndsWith(rule.Destination.Substring(1)))
										continue;
		 							return (rule);
								}
								else if (rule.Destination.EndsWith("*"))
								{
									if (!destination.StartsWith(rule.Destination.Substring(0, rule.Destination.Length - 1)))
										continue;
		 							return (rule);
								}
								// A plain destination that differs falls out of this block and the
								// loop moves on to the next rule.
								if (destination.Equals(rule.Destination))
									return (rule);
							}
						}
					}
				}
			}
			catch
			{
			}
			return (null);
		}

		/// <summary>
		/// Returns the matching numbering rule or null if none is found.
		/// From can be an empty string or null.
		/// <summary>
		public NumberingRule GetMatchingNumberingRule(string locationId, string from, string destination, NumberingCallType callType, string carrierId)
		{
			// Same matching as the four-argument overload, with one extra filter on carrier.
			if (from == null)
				from = String.Empty;

			try
			{
				foreach (NumberingRule rule in GetNumberingRulesAtLocation(locationId))
				{
					if (rule.CallTypeValue == callType)
					{
						// A rule with no Carrier applies to any carrierId; otherwise the rule's
						// Carrier must equal carrierId exactly.
						if (String.IsNullOrEmpty(rule.Carrier)
								|| rule.Carrier.Equals(carrierId))
						{
							if (rule.SourceIsRegExp)
							{
								Regex rx = new Regex(rule.Source);
								if (!rx.Match(from).Success)
									continue;
								if (rule.DestinationIsRegExp)
								{
									Regex rx2 = new Regex(rule.Destination);
									if (!rx2.Match(destination).Success)
										continue;
									return (rule);
								}
								else 
								{
									if (rule.Destination.StartsWith("*"))
									{
										if (!destination.EndsWith(rule.Destination.Substring(1)))
											continue;
										return (rule);
									}
									else if (rule.Destination.EndsWith("*"))
									{
										if (!destination.StartsWith(rule.Destination.Substring(0, rule.Destination.Length - 1)))
											continue;
										return (rule);
									}
									if (!destination.Equals(rule.Destination))
										continue;
									return (rule);
								}
							}

							bool s = false;
							if (rule.Source.StartsWith("*"))
							{
								if (from.EndsWith(rule.Source.Substring(1)))
									s = true;
							}
							else if (rule.Source.EndsWith("*"))
							{
								if (from.StartsWith(rule.Source.Substring(0, rule.Source.Length - 1)))
									s = true;
							}
							else if (from.Equals(rule.Source))
								s = true;
							if (s)
							{			// source matches
								if (rule.DestinationIsRegExp)
								{
									Regex rx = new Regex(rule.Destination);
									if (!rx.Match(destination).Success)
										continue;
									return (rule);
								}
								else
								{			// wildcard destination
									if (rule.Destination.StartsWith("*"))
									{
										if (!destination.EndsWith(rule.Destination.Substring(1)))
											continue;
		 								return (rule);
									}
									else if (rule.Destination.EndsWith("*"))
									{
										if (!destination.StartsWith(rule.Destination.Substring(0, rule.Destination.Length - 1)))
											continue;
		 								return (rule);
									}
									if (destination.Equals(rule.Destination))
										return (rule);
								}
							}
						}
					}
				}
			}
			catch
			{
			}
			return (null);
		}

		/// <summary>
		/// Returns the translation for the specified item in a language. 
		/// <summary>
		public Translation GetTranslation(string id, string languageId)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mTranslations.Length; n = (n + 1))
				{
					if (mTranslations[n].Id.Equals(id))
					{
						// An entry qualifies when its Language equals languageId, or when both are
						// null or empty, so null and "" both mean the default translation. There
						// is no fallback: asking for "fr" when only the default exists returns
						// null.
						if (!string.Equals(mTranslations[n].Language, languageId))
						{
							if (!String.IsNullOrEmpty(languageId))
								continue;
							if (!String.IsNullOrEmpty(mTranslations[n].Language))
								continue;
						}
						return (mTranslations[n]);
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}

		/// <summary>
		/// Returns all translations of an item.
		/// <summary>
		public Translation[] GetTranslations(string id)
		{
			List<Translation> translations = new List<Translation>();
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mTranslations.Length; n = (n + 1))
				{
					// All entries for the item are collected, the default included, in array
					// order.
					if (mTranslations[n].Id.Equals(id))
					{
						translations.Add(mTranslations[n]);
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (translations.ToArray());
		}

		/// <summary>
		/// Returns all localized translations of an item (skips the default translation).
		/// <summary>
		public Translation[] GetLocalizedTranslations(string id)
		{
			List<Translation> translations = new List<Translation>();
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mTranslations.Length; n = (n + 1))
				{
					if (mTranslations[n].Id.Equals(id))
					{
						// Entries with a null or empty Language are the default and are left out.
						if (!String.IsNullOrEmpty(mTranslations[n].Language))
						{
							translations.Add(mTranslations[n]);
						}
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (translations.ToArray());
		}



		/// <summary>
		/// Returns the phone with the requested short code
		/// or null if none is found.
		/// <summary>
		public Phone GetPhoneByCode(string shortCode)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mPhones.Length; n = (n + 1))
				{
					// Phones with no short code are passed over, so an empty or null shortCode
					// never finds a phone.
					if (!String.IsNullOrEmpty(mPhones[n].ShortCode) && mPhones[n].ShortCode.Equals(shortCode))
						return (mPhones[n]);
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (null);
		}

		/// <summary>
		/// Returns the the phone at the specified address
		/// or null if none is found.
		/// <summary>
		public Phone GetPhoneByAddress(string address)
		{
			mLock.AcquireReaderLock(-1);
			try
			{
				Phone phone = null;
				// The lookup key depends on whether fy is null; in both branches the result lands
				// in phone, which starts as null, and it is returned inside try so the finally
				// still releases the lock.
				if (fy != null)
				{
					bool found = fx.TryGetValue(fy(address), out phone);
				}
				else
					fx.TryGetValue(address, out phone);
				return (phone);
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Returns all phones at the specified location.
		/// <summary>
		public Phone[] GetPhonesAtLocation(string locationId)
		{
			List<Phone> phones = new List<Phone>();
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mPhones.Length; n = (n + 1))
				{
					// Calling Equals on locationId means it must not be null, while phones with a
					// null LocationId simply do not match.
					if (locationId.Equals(mPhones[n].LocationId))
						phones.Add(mPhones[n]);
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (phones.ToArray());
		}

		/// <summary>
		/// Returns all numbering rules at the specified location.
		/// <summary>
		public NumberingRule[] GetNumberingRulesAtLocation(string locationId)
		{
			List<NumberingRule> rules = new List<NumberingRule>();
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mNumberingRules.Length; n = (n + 1))
				{
					if (locationId.Equals(mNumberingRules[n].LocationId))
						rules.Add(mNumberingRules[n]);
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}

			// Sorting happens on the local copy after the lock is released and uses
			// NumberingRule's default ordering; this order is the precedence
			// GetMatchingNumberingRule follows.
			rules.Sort();
			return (rules.ToArray());
		}

		/// <summary>
		/// Returns all resources at the specified location.
		/// <summary>
		public Resource[] GetResourcesAtLocation(string locationId)
		{
			List<Resource> resources = new List<Resource>();
			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < mResources.Length; n = (n + 1))
				{
					// Same location filter as GetPhonesAtLocation; locationId must not be null.
					if (locationId.Equals(mResources[n].LocationId))
						resources.Add(mResources[n]);
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			return (resources.ToArray());
		}

		/// <summary>
		/// Returns the cost of a phone call between 2 locations.
		/// <summary>
		public float GetLocationCost(string from, string to)
		{
			// A null from skips the same-location shortcut and goes straight to the cost table
			// scan.
			if (from != null)
			{
				// When both ends are the same location, the cost is that location's DefaultCost,
				// or 0 if GetLocation finds nothing; this runs before the lock is taken.
				if (from.Equals(to))
				{
					Location location = GetLocation(from);
					if (location != null)
						return (location.DefaultCost);
					return (0);
				}
			}

			mLock.AcquireReaderLock(-1);
			try
			{
				for (int n = 0; n < cn.Length; n = (n + 1))
				{
					// Entries are directional: an entry from A to B does not price a call from B
					// to A.
					if (cn[n].SourceLocation.Equals(from))
					{
						if (cn[n].DestinationLocation.Equals(to))
						{
							Location location = GetLocation(to);
							if (location != null)
								return ((cn[n].Cost < 0) ? cn[n].Cost : (cn[n].Cost + location.DefaultCost));
							return (cn[n].Cost);
						}
					}
				}
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
			// No matching entry gives 0, the same as an unknown location in the shortcut above.
			return (0);
		}



		/// <summary>
		/// Returns all distinct queue ids tied to active outbound activities.
		/// This takes the teams node configured for an agent into account.
		/// <summary>
		private string[] GetActiveOutboundQueues(string agentId)
		{
			List<string> qs = new List<string>();
			List<string> vs = new List<string>();
			// vs gathers the queue ids of active, unpaused outbound activities read through the
			// OutboundActivities property; activities without a queue id are skipped, and an id
			// can occur more than once.
			OutboundActivity[] activities = OutboundActivities;
			for (int n = 0; n < activities.Length; n = (n + 1))
			{
				string qid = activities[n].QueueId;
				if (String.IsNullOrEmpty(qid))
					continue;
				if (!activities[n].Active)
					continue;
				if (activities[n].Paused)
					continue;
				vs.Add(qid);
			}

			// An unknown agent gives an empty array.
			Agent agent = GetAgent(agentId);
			if (agent == null)
				return (new string[] { });
			for (int n = 0; n < agent.AgentTeams.Count; n = (n + 1))
			{
				AgentTeam a = agent.AgentTeams[n];
				if (a == null)
					continue;
				if (a.Team == null)
					continue;
				// A team's cross point contributes its QueueId only when that queue belongs to a
				// qualifying activity; qs keeps each id once, ordered by the agent's teams and
				// then by cross points.
				for (int m = 0; m < a.Team.CrossPoints.Count; m = (m + 1))
				{
					TeamCrossPoint tcp = a.Team.CrossPoints[m];
					if (tcp == null)
						continue;
					if (tcp.QueueId == null)
						continue;
					if (!vs.Contains(tcp.QueueId))
						continue;
					if (qs.Contains(tcp.QueueId))		// already present
						continue;
					for (int i = 0; i < vs.Count; i = (i + 1))
					{
						if (vs[i].Equals(tcp.QueueId))
						{
							qs.Add(tcp.QueueId);
							break;
						}
					}
				}
			}
			return (qs.ToArray());
		}

		/// <summary>
		/// Returns all distinct queue ids tied to active outbound activities present in the specified teams.
		/// This takes the teams node configured for an agent into account.
		/// <summary>
		public string[] GetActiveOutboundQueues(string agentId, string[] teamIds)
		{
			// Same as the private overload, with the agent's teams narrowed to teamIds.
			List<string> qs = new List<string>();
			List<string> vs = new List<string>();
			OutboundActivity[] activities = OutboundActivities;
			for (int n = 0; n < activities.Length; n = (n + 1))
			{
				string qid = activities[n].QueueId;
				if (String.IsNullOrEmpty(qid))
					continue;
				if (!activities[n].Active)
					continue;
				if (activities[n].Paused)
					continue;
				vs.Add(qid);
			}

			Agent agent = GetAgent(agentId);
			if (agent == null)
				return (new string[] { });
			for (int n = 0; n < agent.AgentTeams.Count; n = (n + 1))
			{
				AgentTeam a = agent.AgentTeams[n];
				if (a == null)
					continue;
				bool valid = false;
				// A null teamIds accepts every team of the agent, while an empty array accepts
				// none and so yields an empty result.
				if (teamIds != null)
				{
					for (int g = 0; g < teamIds.Length; g = (g + 1))
					{
						if (teamIds[g].Equals(a.TeamId))
						{
							valid = true;
							break;
						}
					}
				}
				else
					valid = true;
				if (!valid)
					continue;

				// Team entries with no Team object are passed over, as are cross points without a
				// queue.
				if (a.Team == null)
					continue;
				for (int m = 0; m < a.Team.CrossPoints.Count; m = (m + 1))
				{
					TeamCrossPoint tcp = a.Team.CrossPoints[m];
					if (tcp == null)
						continue;
					if (tcp.QueueId == null)
						continue;
					if (!vs.Contains(tcp.QueueId))
						continue;
					if (qs.Contains(tcp.QueueId))		// already present
						continue;
					for (int i = 0; i < vs.Count; i = (i + 1))
					{
						if (vs[i].Equals(tcp.QueueId))
						{
							qs.Add(tcp.QueueId);
							break;
						}
					}
				}
			}
			return (qs.ToArray());
		}
	}
}
