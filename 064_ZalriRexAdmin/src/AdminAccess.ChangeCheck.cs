/*
 * Decides whether the administration data has changed by comparing each working collection with a
 * paired array, returning true at the first difference found. It first compares the sizes of every
 * pair and then compares the elements one by one. Most pairs are compared by position. One pair is
 * compared by timestamp, and one keyed collection is looked up by Id. It also builds a campaign's
 * database name, using the campaign's own name when set and a formatted default followed by the
 * campaign id otherwise. A small helper reads a string from a dictionary and returns an empty
 * string instead of failing.
 */
using System.Collections.Generic;
namespace ZalriRex.Admin
{
	public partial class AdminAccess
	{
		/// <summary>
		/// Works in two stages. Three nested gates compare the size of every pair, and any mismatch
		/// falls through to the final return true. Once all sizes are equal, each loop walks its
		/// pair by index; the equal lengths keep every index in range for both sides. For example,
		/// with three prompts on each side where only the second differs, the method returns true
		/// at i = 1 and inspects nothing after that.
		/// </summary>
		private bool IsModified()
		{
			// Every size check reads Length or Count directly, so each array and the dictionary
			// must be non-null here. A null one throws NullReferenceException instead of producing
			// a result. For example, five working attachments against four paired ones fail this
			// test and give true without comparing any elements.
			if( mPrompts.Length == cx.Length && mAttachments.Length == attachments.Length )
			{
				// The && chain short-circuits, so the first unequal pair stops the rest of the
				// chain from being evaluated. Every pair listed here must also have an element
				// loop below, or a changed element in that pair goes unnoticed when sizes match.
				if( mPredefinedTexts.Length == predefinedTexts.Length && mAgents.Length == cz.Length && mCrossPoints.Length == cy.Length && mQueues.Length == queues.Length && mPauses.Length == pauses.Length && mDynamicParameterLinks.Length == dynamicParameterLinks.Length && mSettings.Length == settings.Length && mCarriers.Length == carriers.Length && mNumberingPlanEntries.Length == numberingPlanEntries.Length && mResourcesCarriers.Length == resourceCarriers.Length && mNumberFormats.Length == numberFormats.Length && mViewRestrictions.Length == viewRestrictions.Length && mCallbackRules.Length == callbackRules.Length && mAddressBooks.Length == addressBooks.Length && em.Length == callbackRuleActions.Length && en.Length == addressBookEntries.Length && mImportModels.Length == importModels.Length && mImportModelSteps.Length == importModelSteps.Length && mQualifications.Length == cd.Length && mPhones.Length == ce.Length && mNumberingRules.Length == cf.Length && mPlannings.Length == cg.Length && eu.Length == ch.Length && ev.Length == ci.Length && mReportsSettings.Length == cj.Length && mTranslations.Length == ck.Length && mResources.Length == cl.Length && mLocations.Length == cm.Length && mLocationCosts.Length == cn.Length && mTopics.Length == co.Length && mAgentsSkills.Length == db.Length && mActivitiesQualificationsExclusions.Length == dc.Length && mAgentLanguages.Length == dd.Length && mActivitiesSkills.Length == de.Length && mActivitiesLanguages.Length == df.Length && mActivitiesQueues.Length == dg.Length && mSkills.Length == cv.Length && mLanguages.Length == cw.Length && mAgentsTeams.Length == da.Length && mTeams.Length == cp.Length && fd.Length == cq.Length && ff.Length == cs.Length && fg.Length == ct.Length && fe.Length == cr.Length && fh.Length == cu.Length && mPreprocessors.Length == dk.Length && mPlugins.Length == dl.Length && fu.Length == dh.Length && mInboundActivities.Length == di.Length )
				{
					// mOutboundActivities is a dictionary, so its Count is checked against dj instead of a Length;
					// equal counts with matching keys mean no entry was added or removed.
					if( mOutboundActivities.Count == dj.Length && mCampaigns.Length == campaigns.Length && mAmdSettings.Length == dm.Length && mClosedActions.Length == dn.Length && mAppointmentsAreas.Length == dp.Length && mAppointmentsContexts.Length == dq.Length && mAppointmentsMembers.Length == dr.Length && mAppointmentsRelations.Length == ds.Length && mAppointmentsSkills.Length == du.Length && mAppointmentsMemberSkills.Length == dv.Length && mAppointmentsLanguages.Length == dw.Length && mAppointmentsMemberLanguages.Length == dx.Length )
					{
						// Loops run in a fixed order that only decides which difference is found
						// first. An empty pair skips its loop and counts as unchanged.
						for(  int i = 0;i < mPrompts.Length;i++  )
						{
							// EqualsTimeStamp is called on the working element with the earlier copy as
							// argument; a false result means this item was changed.
							if( !mPrompts[ i ].EqualsTimeStamp( (object)cx[ i ] ) )
							{
								// The result only says that something changed, not what, so later
								// collections are never examined once a difference is found.
								return true;
							}
						}

						// Same pattern as the prompts: a positional comparison, valid because the
						// size gate above already proved both arrays have equal length.
						for(  int i = 0;i < mAttachments.Length;i++  )
						{
							if( !mAttachments[ i ].EqualsTimeStamp( (object)attachments[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mPredefinedTexts.Length;i++  )
						{
							if( !mPredefinedTexts[ i ].EqualsTimeStamp( (object)predefinedTexts[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mAgents.Length;i++  )
						{
							// The cast to AdminObject selects EqualsTimeStamp on that type for this pair, as in
							// the other cast loops below.
							if( !( (AdminObject)mAgents[ i ] ).EqualsTimeStamp( (object)cz[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mCrossPoints.Length;i++  )
						{
							if( !( (AdminObject)mCrossPoints[ i ] ).EqualsTimeStamp( (object)cy[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mQueues.Length;i++  )
						{
							if( !mQueues[ i ].EqualsTimeStamp( (object)queues[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mPauses.Length;i++  )
						{
							if( !mPauses[ i ].EqualsTimeStamp( (object)pauses[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mDynamicParameterLinks.Length;i++  )
						{
							if( !mDynamicParameterLinks[ i ].EqualsTimeStamp( (object)dynamicParameterLinks[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mSettings.Length;i++  )
						{
							if( !mSettings[ i ].EqualsTimeStamp( (object)settings[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mCarriers.Length;i++  )
						{
							if( !mCarriers[ i ].EqualsTimeStamp( (object)carriers[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mNumberingPlanEntries.Length;i++  )
						{
							if( !mNumberingPlanEntries[ i ].EqualsTimeStamp( (object)numberingPlanEntries[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mResourcesCarriers.Length;i++  )
						{
							if( !mResourcesCarriers[ i ].EqualsTimeStamp( (object)resourceCarriers[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mNumberFormats.Length;i++  )
						{
							if( !mNumberFormats[ i ].EqualsTimeStamp( (object)numberFormats[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mViewRestrictions.Length;i++  )
						{
							if( !mViewRestrictions[ i ].EqualsTimeStamp( (object)viewRestrictions[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mCallbackRules.Length;i++  )
						{
							// Reordering items inside an array counts as a change here, because
							// elements are paired by index rather than matched by identity.
							if( !( (AdminObject)mCallbackRules[ i ] ).EqualsTimeStamp( (object)callbackRules[ i ] ) )
							{
								return true;
							}
						}

						// em is compared before mAddressBooks here, unlike the order of the count checks; the
						// order only changes which difference is found first, not the result.
						for(  int i = 0;i < em.Length;i++  )
						{
							if( !em[ i ].EqualsTimeStamp( (object)callbackRuleActions[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mAddressBooks.Length;i++  )
						{
							if( !( (AdminObject)mAddressBooks[ i ] ).EqualsTimeStamp( (object)addressBooks[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < en.Length;i++  )
						{
							// Relies on en and addressBookEntries having equal lengths, which the
							// second gate checked.
							if( !en[ i ].EqualsTimeStamp( (object)addressBookEntries[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mImportModels.Length;i++  )
						{
							if( !mImportModels[ i ].EqualsTimeStamp( (object)importModels[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mImportModelSteps.Length;i++  )
						{
							if( !mImportModelSteps[ i ].EqualsTimeStamp( (object)importModelSteps[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mQualifications.Length;i++  )
						{
							if( !( (AdminObject)mQualifications[ i ] ).EqualsTimeStamp( (object)cd[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mPhones.Length;i++  )
						{
							if( !( (AdminObject)mPhones[ i ] ).EqualsTimeStamp( (object)ce[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mNumberingRules.Length;i++  )
						{
							if( !( (AdminObject)mNumberingRules[ i ] ).EqualsTimeStamp( (object)cf[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mPlannings.Length;i++  )
						{
							if( !( (AdminObject)mPlannings[ i ] ).EqualsTimeStamp( (object)cg[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < eu.Length;i++  )
						{
							// Same positional timestamp comparison; as with all these pairs, the
							// gate above is the only guard against indexing past the end of ch.
							if( !eu[ i ].EqualsTimeStamp( (object)ch[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < ev.Length;i++  )
						{
							if( !ev[ i ].EqualsTimeStamp( (object)ci[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mReportsSettings.Length;i++  )
						{
							// ReportSettings carries no timestamp, so its two columns are compared.
							if( mReportsSettings[ i ].Id != cj[ i ].Id || mReportsSettings[ i ].ReportPath != cj[ i ].ReportPath )
							{
								// An element differs if either its Id or its ReportPath differs;
								// matching on both is required for the loop to continue.
								return true;
							}
						}

						for(  int i = 0;i < mTranslations.Length;i++  )
						{
							if( !mTranslations[ i ].EqualsTimeStamp( (object)ck[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mResources.Length;i++  )
						{
							if( !( (AdminObject)mResources[ i ] ).EqualsTimeStamp( (object)cl[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mLocations.Length;i++  )
						{
							// Locations are compared without the AdminObject cast, unlike location
							// costs just below; each pair keeps the form of call written here.
							if( !mLocations[ i ].EqualsTimeStamp( (object)cm[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mLocationCosts.Length;i++  )
						{
							if( !( (AdminObject)mLocationCosts[ i ] ).EqualsTimeStamp( (object)cn[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mTopics.Length;i++  )
						{
							if( !mTopics[ i ].EqualsTimeStamp( (object)co[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mAgentsSkills.Length;i++  )
						{
							if( !( (AdminObject)mAgentsSkills[ i ] ).EqualsTimeStamp( (object)db[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mActivitiesQualificationsExclusions.Length;i++  )
						{
							if( !mActivitiesQualificationsExclusions[ i ].EqualsTimeStamp( (object)dc[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mAgentLanguages.Length;i++  )
						{
							if( !mAgentLanguages[ i ].EqualsTimeStamp( (object)dd[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mActivitiesSkills.Length;i++  )
						{
							if( !( (AdminObject)mActivitiesSkills[ i ] ).EqualsTimeStamp( (object)de[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mActivitiesLanguages.Length;i++  )
						{
							if( !mActivitiesLanguages[ i ].EqualsTimeStamp( (object)df[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mActivitiesQueues.Length;i++  )
						{
							if( !( (AdminObject)mActivitiesQueues[ i ] ).EqualsTimeStamp( (object)dg[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mSkills.Length;i++  )
						{
							if( !mSkills[ i ].EqualsTimeStamp( (object)cv[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mLanguages.Length;i++  )
						{
							if( !mLanguages[ i ].EqualsTimeStamp( (object)cw[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mAgentsTeams.Length;i++  )
						{
							if( !( (AdminObject)mAgentsTeams[ i ] ).EqualsTimeStamp( (object)da[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mTeams.Length;i++  )
						{
							if( !( (AdminObject)mTeams[ i ] ).EqualsTimeStamp( (object)cp[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fd.Length;i++  )
						{
							if( !( (AdminObject)fd[ i ] ).EqualsTimeStamp( (object)cq[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < ff.Length;i++  )
						{
							if( !ff[ i ].EqualsTimeStamp( (object)cs[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fg.Length;i++  )
						{
							if( !fg[ i ].EqualsTimeStamp( (object)ct[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fe.Length;i++  )
						{
							if( !fe[ i ].EqualsTimeStamp( (object)cr[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fh.Length;i++  )
						{
							if( !fh[ i ].EqualsTimeStamp( (object)cu[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mPreprocessors.Length;i++  )
						{
							if( !mPreprocessors[ i ].EqualsTimeStamp( (object)dk[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mPlugins.Length;i++  )
						{
							if( !mPlugins[ i ].EqualsTimeStamp( (object)dl[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < fu.Length;i++  )
						{
							if( !( (AdminObject)fu[ i ] ).EqualsTimeStamp( (object)dh[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mInboundActivities.Length;i++  )
						{
							// This is the last positional loop before the keyed comparison of dj.
							if( !( (AdminObject)mInboundActivities[ i ] ).EqualsTimeStamp( (object)di[ i ] ) )
							{
								return true;
							}
						}

						// dj is matched by Id rather than by position, so a reordered dictionary
						// still compares equal. An Id missing from mOutboundActivities, or a present entry that
						// does not match, both reach the return true below.
						for(  int i = 0;i < dj.Length;i++  )
						{
							// Checking ContainsKey first keeps the dictionary indexer on the next
							// line from running for an absent Id. Example: dj holds Ids A and B
							// while the dictionary holds A and C, so counts match at the gate. A
							// passes, then B is not found and the loop returns true.
							if( mOutboundActivities.ContainsKey( dj[ i ].Id ) )
							{
								if( ( (AdminObject)mOutboundActivities[ dj[ i ].Id ] ).EqualsTimeStamp( (object)dj[ i ] ) )
								{
									continue;
								}
							}

							// Reached for a missing Id or a failed timestamp match; only a
							// present, matching entry skips it through continue.
							return true;
						}

						// Comparison returns to positional indexing after the keyed check. A
						// reordered campaign array therefore counts as changed, even though a
						// reordered outbound dictionary does not.
						for(  int i = 0;i < mCampaigns.Length;i++  )
						{
							if( !( (AdminObject)mCampaigns[ i ] ).EqualsTimeStamp( (object)campaigns[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mAmdSettings.Length;i++  )
						{
							if( !mAmdSettings[ i ].EqualsTimeStamp( (object)dm[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mClosedActions.Length;i++  )
						{
							if( !mClosedActions[ i ].EqualsTimeStamp( (object)dn[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mAppointmentsAreas.Length;i++  )
						{
							if( !mAppointmentsAreas[ i ].EqualsTimeStamp( (object)dp[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mAppointmentsContexts.Length;i++  )
						{
							if( !( (AdminObject)mAppointmentsContexts[ i ] ).EqualsTimeStamp( (object)dq[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mAppointmentsMembers.Length;i++  )
						{
							if( !( (AdminObject)mAppointmentsMembers[ i ] ).EqualsTimeStamp( (object)dr[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mAppointmentsRelations.Length;i++  )
						{
							if( !mAppointmentsRelations[ i ].EqualsTimeStamp( (object)ds[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mAppointmentsSkills.Length;i++  )
						{
							if( !mAppointmentsSkills[ i ].EqualsTimeStamp( (object)du[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mAppointmentsMemberSkills.Length;i++  )
						{
							if( !( (AdminObject)mAppointmentsMemberSkills[ i ] ).EqualsTimeStamp( (object)dv[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mAppointmentsLanguages.Length;i++  )
						{
							if( !mAppointmentsLanguages[ i ].EqualsTimeStamp( (object)dw[ i ] ) )
							{
								return true;
							}
						}

						for(  int i = 0;i < mAppointmentsMemberLanguages.Length;i++  )
						{
							// This is the final element loop. Adding a new collection pair means
							// extending both a size gate and this sequence of loops.
							if( !( (AdminObject)mAppointmentsMemberLanguages[ i ] ).EqualsTimeStamp( (object)dx[ i ] ) )
							{
								return true;
							}
						}

						// Reached only when every size gate passed and every pair matched. This
						// includes the case where all collections are empty on both sides, which
						// reports no change.
						return false;
					}
				}
			}

			// Reached whenever any of the three size gates fails, so a difference in count alone
			// is treated as modified.
			return true;
		}

		/// <summary>
		/// The campaign is looked up through GetCampaign. If no campaign comes back, or its
		/// DatabaseName is null or empty, the fallback name is built instead of returning null.
		/// </summary>
		private string GetDatabaseName( string campaignId )
		{
			Campaign campaign = this.GetCampaign( campaignId );
			if( campaign != null )
			{
				// An empty DatabaseName is treated the same as a missing campaign, so a blank
				// stored name never reaches the caller.
				if( !string.IsNullOrEmpty( campaign.DatabaseName ) )
				{
					return campaign.DatabaseName;
				}
			}

			// The fallback is the formatted string with the campaign id appended. For an id of
			// "42", the result is the output of string.Format(ab, ae) immediately followed by
			// "42", with no separator added here.
			return string.Format( ab, ae ) + campaignId;
		}

		/// <summary>
		/// Applies the same rule as GetDatabaseName but finds the campaign through sl. The fallback
		/// expression is written out in both methods. Changing only one makes the two return
		/// different names for a campaign without a DatabaseName.
		/// </summary>
		private string ResolveDatabaseName( string campaignId )
		{
			Campaign campaign = this.sl( campaignId );
			if( campaign != null )
			{
				if( !string.IsNullOrEmpty( campaign.DatabaseName ) )
				{
					return campaign.DatabaseName;
				}
			}

			// Same fallback as GetDatabaseName: the formatted prefix with campaignId appended
			// directly.
			return string.Format( ab, ae ) + campaignId;
		}

		/// <summary>
		/// Returns the stored value for a key, or an empty string when the key is null, empty or
		/// absent. An empty key returns before values is touched, so values may be null in that
		/// case only.
		/// </summary>
		private static string GetValueOrEmpty( string key, System.Collections.Generic.Dictionary<string,string> values )
		{
			// This check also keeps a null key away from TryGetValue, which throws
			// ArgumentNullException for a null key.
			if( string.IsNullOrEmpty( key ) )
			{
				return string.Empty;
			}

			string value = null;
			// A present key returns its stored value unchanged, which may itself be empty or null.
			// The caller therefore cannot tell a stored empty string from a missing key.
			if( values.TryGetValue( key, out value ) )
			{
				return value;
			}

			// A missing key gives string.Empty. For example, looking up "x" in a dictionary
			// without that key returns "".
			return string.Empty;
		}
	}
}
