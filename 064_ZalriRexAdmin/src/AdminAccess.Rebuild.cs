/*
 * Rebuilds the cached admin configuration in one pass when a change is detected. It cross-links
 * the freshly loaded arrays, fills creator and modifier descriptions, gathers group keys overall
 * and per type, and trims the inbound and outbound activities when t is 0. The linking runs
 * without any lock; the current m-fields are captured, the new arrays are published under the
 * writer lock of mLock, and after release the captured old sets are compared with the new ones.
 * Comparisons that report a change trigger dialingGroupComputationNeeded once. The file also holds
 * a polling loop that invokes ap and a command that rewrites prompt paths.
 */
using ZalriRex.Tools.Threading;
using System;
using System.Collections.Generic;
using System.IO;

namespace ZalriRex.Admin
{
	public partial class AdminAccess
	{
		/// <summary>
		/// The order of the linking steps matters: cross points get their queues before teams load
		/// them, and team links are loaded before agents. Activities are trimmed before campaigns
		/// link them, and the qualification parent pass runs only once every Id is in the
		/// dictionary. Any exception thrown before the writer lock leaves all m-fields at their
		/// previous values, though objects already touched keep whatever links were set on them.
		/// </summary>
		private void sh()
		{
			List<string> groupKeys;
			SortedList<string, List<string>> groupKeysByType;
			// maxAccount holds the highest numeric Account seen among the cz entries; account only
			// receives the TryParse output and is overwritten for every agent.
			int maxAccount;
			int account;
			Dictionary<string, string> agentNames;
			Dictionary<string, Qualification> qualificationsById;
			Campaign[] oldCampaigns;
			Queue[] oldQueues;
			Pause[] oldPauses;
			Setting[] oldSettings;
			Carrier[] oldCarriers;
			NumberingPlanEntry[] oldNumberingPlanEntries;
			ResourceCarrier[] oldResourceCarriers;
			NumberFormat[] oldNumberFormats;
			ViewRestriction[] oldViewRestrictions;
			CallbackRule[] oldCallbackRules;
			AddressBook[] oldAddressBooks;
			ImportModel[] oldImportModels;
			ImportModelStep[] oldImportModelSteps;
			Qualification[] oldQualifications;
			Phone[] oldPhones;
			NumberingRule[] oldNumberingRules;
			Planning[] oldPlannings;
			Translation[] oldTranslations;
			Resource[] oldResources;
			Location[] oldLocations;
			LocationCost[] oldLocationCosts;
			Topic[] oldTopics;
			Team[] oldTeams;
			Skill[] oldSkills;
			Language[] oldLanguages;
			Agent[] oldAgents;
			Preprocessor[] oldPreprocessors;
			Plugin[] oldPlugins;
			InboundActivity[] oldInboundActivities;
			// Held as a dictionary because mOutboundActivities is rebuilt keyed by activity Id,
			// while the other captured fields are arrays.
			Dictionary<string, OutboundActivity> oldOutboundActivities;
			AmdSettings[] oldAmdSettings;
			ClosedAction[] oldClosedActions;
			AppointmentsContext[] oldAppointmentsContexts;
			Dictionary<string, Phone> phonesByAddress;
			// The rebuild runs only when IsModified() reports a change or u differs from t. Otherwise
			// nothing is touched and the cached arrays stay as they are.
			if (IsModified() || u != t)
			{
				Monitoring.Log(string.Format("*** Change detected -> rebuilding objects"), "AdminAccess");
				// groupKeys collects distinct, non-empty keys from all types, in first-seen order.
				// mGroupKeys receives it as an array.
				groupKeys = new List<string>();
				// Keys are type full names from Type.ToString(), and SortedList keeps them in
				// comparer order rather than in the order the Add calls run. Each type name is
				// added exactly once; adding the same name twice would throw ArgumentException.
				groupKeysByType = new SortedList<string, List<string>>();
				// Starting at 0 means that when no Account parses to a positive number,
				// mLastAgentAccount ends up 0.
				maxAccount = 0;
				account = 0;
				// Cross points are linked to queues first because the team loop below passes cy to
				// each team's Load.
				foreach (TeamCrossPoint crossPoint in cy)
				{
					crossPoint.LinkQueue(queues);
				}
				// Sized to cz.Length. Add throws ArgumentException on a repeated Id, for example
				// two entries with Id "7", and ArgumentNullException on a null Id; either ends the
				// rebuild before anything is published.
				agentNames = new Dictionary<string, string>(cz.Length);
				for (int i = 0; i < cz.Length; i++)
				{
					agentNames.Add(cz[i].Id, cz[i].ShortDisplayText);
				}
				// Each block follows the same pattern: a null or empty GroupKey is ignored,
				// otherwise the key is appended to groupKeys and to the type's own list, each only
				// if not already present. Team keys "A", "B", "A" give groupKeys [A, B] and the
				// Team list [A, B]; a role with "A" later adds nothing to groupKeys but puts "A"
				// in the Role list. Both checks are linear Contains scans.
				groupKeysByType.Add(typeof(Team).ToString(), new List<string>());
				for (int i = 0; i < cp.Length; i++)
				{
					if (!(string.IsNullOrEmpty(cp[i].GroupKey)))
					{
						if (!(groupKeys.Contains(cp[i].GroupKey)))
						{
							groupKeys.Add(cp[i].GroupKey);
						}
						if (!(groupKeysByType[typeof(Team).ToString()].Contains(cp[i].GroupKey)))
						{
							groupKeysByType[typeof(Team).ToString()].Add(cp[i].GroupKey);
						}
					}
					// Runs after the cross points were linked to queues at the start of the
					// rebuild.
					cp[i].Load(cy);
					cp[i].CreatorDescription = A(cp[i].CreatorId, agentNames);
					cp[i].LastModifiedByDescription = A(cp[i].LastModifiedBy, agentNames);
				}
				groupKeysByType.Add(typeof(Role).ToString(), new List<string>());
				for (int i = 0; i < cq.Length; i++)
				{
					if (!(string.IsNullOrEmpty(cq[i].GroupKey)))
					{
						if (!(groupKeys.Contains(cq[i].GroupKey)))
						{
							groupKeys.Add(cq[i].GroupKey);
						}
						if (!(groupKeysByType[typeof(Role).ToString()].Contains(cq[i].GroupKey)))
						{
							groupKeysByType[typeof(Role).ToString()].Add(cq[i].GroupKey);
						}
					}
					cq[i].CreatorDescription = A(cq[i].CreatorId, agentNames);
					cq[i].LastModifiedByDescription = A(cq[i].LastModifiedBy, agentNames);
				}
				groupKeysByType.Add(typeof(SecurityContext).ToString(), new List<string>());
				for (int i = 0; i < cr.Length; i++)
				{
					if (!(string.IsNullOrEmpty(cr[i].GroupKey)))
					{
						if (!(groupKeys.Contains(cr[i].GroupKey)))
						{
							groupKeys.Add(cr[i].GroupKey);
						}
						if (!(groupKeysByType[typeof(SecurityContext).ToString()].Contains(cr[i].GroupKey)))
						{
							groupKeysByType[typeof(SecurityContext).ToString()].Add(cr[i].GroupKey);
						}
					}
					cr[i].CreatorDescription = A(cr[i].CreatorId, agentNames);
					cr[i].LastModifiedByDescription = A(cr[i].LastModifiedBy, agentNames);
				}
				// Runs after every cp entry has run Load(cy), so da receives team objects already
				// loaded.
				for (int i = 0; i < da.Length; i++)
				{
					da[i].Load(cp);
				}
				for (int i = 0; i < db.Length; i++)
				{
					db[i].Load(cv);
				}
				// de is initialized with cv and dg with queues here because dh and di load them
				// further down.
				for (int i = 0; i < de.Length; i++)
				{
					de[i].Init(cv);
				}
				for (int i = 0; i < dg.Length; i++)
				{
					dg[i].Init(queues);
				}
				groupKeysByType.Add(typeof(Planning).ToString(), new List<string>());
				for (int i = 0; i < cg.Length; i++)
				{
					if (!(string.IsNullOrEmpty(cg[i].GroupKey)))
					{
						if (!(groupKeys.Contains(cg[i].GroupKey)))
						{
							groupKeys.Add(cg[i].GroupKey);
						}
						if (!(groupKeysByType[typeof(Planning).ToString()].Contains(cg[i].GroupKey)))
						{
							groupKeysByType[typeof(Planning).ToString()].Add(cg[i].GroupKey);
						}
					}
					// Both Load calls run before the loop below sets PlanningObjToApply on the ci
					// entries.
					cg[i].Load(ch);
					cg[i].Load(ci);
					cg[i].CreatorDescription = A(cg[i].CreatorId, agentNames);
					cg[i].LastModifiedByDescription = A(cg[i].LastModifiedBy, agentNames);
				}
				// Each ci entry with a non-empty PlanningTopApply is matched by a linear search
				// over cg on Id, and the first match wins. When no cg entry matches,
				// PlanningObjToApply keeps whatever value it already had; it is cleared to null
				// only when PlanningTopApply is null or empty. Example: PlanningTopApply "P2" with
				// cg Ids [P1, P2] links the second planning.
				for (int i = 0; i < ci.Length; i++)
				{
					if (!(string.IsNullOrEmpty(ci[i].PlanningTopApply)))
					{
						for (int j = 0; j < cg.Length; j++)
						{
							if (cg[j].Id.Equals(ci[i].PlanningTopApply))
							{
								ci[i].PlanningObjToApply = cg[j];
								break;
							}
						}
					}
					else
					{
						ci[i].PlanningObjToApply = null;
					}
				}
				groupKeysByType.Add(typeof(Agent).ToString(), new List<string>());
				for (int i = 0; i < cz.Length; i++)
				{
					if (!(string.IsNullOrEmpty(cz[i].GroupKey)))
					{
						// Only active entries contribute keys here, to both the overall list and
						// the Agent list; an inactive agent's key is left out unless another
						// object supplies it.
						if (cz[i].Active)
						{
							if (!(groupKeys.Contains(cz[i].GroupKey)))
							{
								groupKeys.Add(cz[i].GroupKey);
							}
							if (!(groupKeysByType[typeof(Agent).ToString()].Contains(cz[i].GroupKey)))
							{
								groupKeysByType[typeof(Agent).ToString()].Add(cz[i].GroupKey);
							}
						}
					}
					// Non-numeric or missing accounts fail TryParse and are skipped. Example:
					// accounts "5", "17" and "x" leave maxAccount at 17.
					if ((int.TryParse(cz[i].Account, out account)) && (account > maxAccount))
					{
						maxAccount = account;
					}
					// da was loaded with cp above, before being handed to each cz entry here.
					cz[i].Load(da);
					cz[i].Load(db);
					cz[i].Load(dd);
					cz[i].CreatorDescription = A(cz[i].CreatorId, agentNames);
					cz[i].LastModifiedByDescription = A(cz[i].LastModifiedBy, agentNames);
				}
				groupKeysByType.Add(typeof(Location).ToString(), new List<string>());
				for (int i = 0; i < cm.Length; i++)
				{
					if (!(string.IsNullOrEmpty(cm[i].GroupKey)))
					{
						if (!(groupKeys.Contains(cm[i].GroupKey)))
						{
							groupKeys.Add(cm[i].GroupKey);
						}
						if (!(groupKeysByType[typeof(Location).ToString()].Contains(cm[i].GroupKey)))
						{
							groupKeysByType[typeof(Location).ToString()].Add(cm[i].GroupKey);
						}
					}
					cm[i].CreatorDescription = A(cm[i].CreatorId, agentNames);
					cm[i].LastModifiedByDescription = A(cm[i].LastModifiedBy, agentNames);
				}
				for (int i = 0; i < cn.Length; i++)
				{
					cn[i].FillDescriptions(cm);
				}
				groupKeysByType.Add(typeof(Phone).ToString(), new List<string>());
				for (int i = 0; i < ce.Length; i++)
				{
					if (!(string.IsNullOrEmpty(ce[i].GroupKey)))
					{
						if (!(groupKeys.Contains(ce[i].GroupKey)))
						{
							groupKeys.Add(ce[i].GroupKey);
						}
						if (!(groupKeysByType[typeof(Phone).ToString()].Contains(ce[i].GroupKey)))
						{
							groupKeysByType[typeof(Phone).ToString()].Add(ce[i].GroupKey);
						}
					}
					// First of two ResolveReferences passes over ce: this one takes cm, and the
					// second one below takes cl after each cl entry has loaded cm and
					// resourceCarriers.
					ce[i].ResolveReferences(cm);
					ce[i].CreatorDescription = A(ce[i].CreatorId, agentNames);
					ce[i].LastModifiedByDescription = A(ce[i].LastModifiedBy, agentNames);
				}
				groupKeysByType.Add(typeof(CallbackRule).ToString(), new List<string>());
				for (int i = 0; i < callbackRules.Length; i++)
				{
					if (!(string.IsNullOrEmpty(callbackRules[i].GroupKey)))
					{
						if (!(groupKeys.Contains(callbackRules[i].GroupKey)))
						{
							groupKeys.Add(callbackRules[i].GroupKey);
						}
						if (!(groupKeysByType[typeof(CallbackRule).ToString()].Contains(callbackRules[i].GroupKey)))
						{
							groupKeysByType[typeof(CallbackRule).ToString()].Add(callbackRules[i].GroupKey);
						}
					}
					callbackRules[i].Load(callbackRuleActions);
					callbackRules[i].CreatorDescription = A(callbackRules[i].CreatorId, agentNames);
					callbackRules[i].LastModifiedByDescription = A(callbackRules[i].LastModifiedBy, agentNames);
				}
				groupKeysByType.Add(typeof(AddressBook).ToString(), new List<string>());
				for (int i = 0; i < addressBooks.Length; i++)
				{
					if (!(string.IsNullOrEmpty(addressBooks[i].GroupKey)))
					{
						if (!(groupKeys.Contains(addressBooks[i].GroupKey)))
						{
							groupKeys.Add(addressBooks[i].GroupKey);
						}
						if (!(groupKeysByType[typeof(AddressBook).ToString()].Contains(addressBooks[i].GroupKey)))
						{
							groupKeysByType[typeof(AddressBook).ToString()].Add(addressBooks[i].GroupKey);
						}
					}
					addressBooks[i].Load(addressBookEntries);
					addressBooks[i].CreatorDescription = A(addressBooks[i].CreatorId, agentNames);
					addressBooks[i].LastModifiedByDescription = A(addressBooks[i].LastModifiedBy, agentNames);
				}
				for (int i = 0; i < cf.Length; i++)
				{
					cf[i].Load(cm);
					cf[i].CreatorDescription = A(cf[i].CreatorId, agentNames);
					cf[i].LastModifiedByDescription = A(cf[i].LastModifiedBy, agentNames);
				}
				groupKeysByType.Add(typeof(Resource).ToString(), new List<string>());
				for (int i = 0; i < cl.Length; i++)
				{
					if (!(string.IsNullOrEmpty(cl[i].GroupKey)))
					{
						if (!(groupKeys.Contains(cl[i].GroupKey)))
						{
							groupKeys.Add(cl[i].GroupKey);
						}
						if (!(groupKeysByType[typeof(Resource).ToString()].Contains(cl[i].GroupKey)))
						{
							groupKeysByType[typeof(Resource).ToString()].Add(cl[i].GroupKey);
						}
					}
					// cl entries load cm and resourceCarriers before ce and cm receive cl in the
					// passes below.
					cl[i].Load(cm);
					cl[i].Load(resourceCarriers);
					cl[i].CreatorDescription = A(cl[i].CreatorId, agentNames);
					cl[i].LastModifiedByDescription = A(cl[i].LastModifiedBy, agentNames);
				}
				for (int i = 0; i < ce.Length; i++)
				{
					ce[i].ResolveReferences(cl);
				}
				for (int i = 0; i < cm.Length; i++)
				{
					// Each cm entry receives the full cl array only after all cl entries have
					// loaded.
					cm[i].FillMaxLines(cl);
				}
				for (int i = 0; i < cx.Length; i++)
				{
					// Each cx entry is given the whole cx array, itself included.
					cx[i].FillRelatedPrompts(cx);
				}
				// dh gets queues, dk, campaigns, de and df here; dc is loaded into it later, after
				// the campaign loop.
				for (int i = 0; i < dh.Length; i++)
				{
					dh[i].Load(queues);
					dh[i].Load(dk);
					dh[i].Load(campaigns);
					dh[i].CreatorDescription = A(dh[i].CreatorId, agentNames);
					dh[i].LastModifiedByDescription = A(dh[i].LastModifiedBy, agentNames);
					dh[i].Load(de);
					dh[i].Load(df);
				}
				// di entries load dh after the dh loop above and dg after its Init. Their keys go
				// into groupKeys only when the entry is Active, and groupKeysByType gets no entry
				// for them.
				for (int i = 0; i < di.Length; i++)
				{
					di[i].Load(dh);
					di[i].Load(dg);
					di[i].Load(dn);
					if (!(string.IsNullOrEmpty(di[i].GroupKey)))
					{
						if (!(groupKeys.Contains(di[i].GroupKey)))
						{
							if (di[i].Active)
							{
								groupKeys.Add(di[i].GroupKey);
							}
						}
					}
				}
				// When t is 0, the inbound activities are cut down before anything later reads di.
				// Campaigns (644) and the swapped field mInboundActivities (822) only ever see the reduced array.
				if (t == 0)
				{
					// Null Ids sort first; other Ids use string.CompareTo, which is
					// culture-sensitive. List.Sort is unstable, so entries that compare equal may
					// come out in any order.
					List<InboundActivity> activities = new List<InboundActivity>(di);
					activities.Sort(delegate (InboundActivity first, InboundActivity second)
					{
						if (first.Id == second.Id)
						{
							return (0);
						}
						if (first.Id == null)
						{
							return (-1);
						}
						if (second.Id == null)
						{
							return (1);
						}
						return (first.Id.CompareTo(second.Id));
					});
					// An activity survives only if it is Voice and its CampaignId differs from
					// that of the last survivor. Because the list is sorted by Id and not by
					// CampaignId, only runs of neighbours collapse: Ids a1 (c1), a2 (c1), a3 (c2),
					// a4 (c1), all Voice, keep a1, a3 and a4. A non-Voice entry is dropped without
					// changing lastCampaignId.
					string lastCampaignId = null;
					for (int i = 0; i < activities.Count; i++)
					{
						if (activities[i].CampaignId.Equals(lastCampaignId) || activities[i].Type != ZalriRex.MediaType.Voice)
						{
							// Stepping i back makes the next pass look at the element that moved
							// into position i.
							activities.RemoveAt(i);
							i--;
							continue;
						}
						else
							lastCampaignId = activities[i].CampaignId;
					}
					di = activities.ToArray();
				}
				// dj entries load dh, dm, cm, callbackRules and dn; as with di, keys count only
				// for active entries and go into groupKeys alone.
				for (int i = 0; i < dj.Length; i++)
				{
					dj[i].Load(dh);
					dj[i].Load(dm);
					dj[i].Load(cm);
					dj[i].Load(callbackRules);
					dj[i].Load(dn);
					if (!(string.IsNullOrEmpty(dj[i].GroupKey)))
					{
						if (!(groupKeys.Contains(dj[i].GroupKey)))
						{
							if (dj[i].Active)
							{
								groupKeys.Add(dj[i].GroupKey);
							}
						}
					}
				}
				// Settings receive dk here, before the settings and dk loops further down fill
				// their descriptions.
				for (int i = 0; i < settings.Length; i++)
				{
					settings[i].FillPreprocessors(dk);
				}
				// Same sort as for inbound activities, but the comparison key depends on the mode:
				// Power entries use CampaignId plus "p", all others the plain CampaignId. A Power
				// and a non-Power activity of one campaign both survive even when adjacent, while
				// adjacent entries with the same key keep only the first. Example in Id order: a1
				// (c1, Power), a2 (c1, Power), a3 (c1, non-Power) keeps a1 and a3. No mode is
				// removed outright here.
				if (t == 0)
				{
					List<OutboundActivity> activities = new List<OutboundActivity>(dj);
					activities.Sort(delegate (OutboundActivity first, OutboundActivity second)
					{
						if (first.Id == second.Id)
						{
							return (0);
						}
						if (first.Id == null)
						{
							return (-1);
						}
						if (second.Id == null)
						{
							return (1);
						}
						return (first.Id.CompareTo(second.Id));
					});
					string lastCampaignId = null;
					for (int i = 0; i < activities.Count; i++)
					{
						if (((activities[i].Mode == DialingMode.Power) && ((activities[i].CampaignId + "p").Equals(lastCampaignId))) || (activities[i].Mode != DialingMode.Power && activities[i].CampaignId.Equals(lastCampaignId)))
						{
							activities.RemoveAt(i);
							i--;
							continue;
						}
						else
							lastCampaignId = activities[i].Mode == DialingMode.Power ? activities[i].CampaignId + "p" : activities[i].CampaignId;
					}
					// dj is replaced before campaigns link it and before mOutboundActivities is
					// built from it.
					dj = activities.ToArray();
				}
				groupKeysByType.Add(typeof(Skill).ToString(), new List<string>());
				for (int i = 0; i < cv.Length; i++)
				{
					if (!(string.IsNullOrEmpty(cv[i].GroupKey)))
					{
						if (!(groupKeys.Contains(cv[i].GroupKey)))
						{
							groupKeys.Add(cv[i].GroupKey);
						}
						if (!(groupKeysByType[typeof(Skill).ToString()].Contains(cv[i].GroupKey)))
						{
							groupKeysByType[typeof(Skill).ToString()].Add(cv[i].GroupKey);
						}
					}
					cv[i].CreatorDescription = A(cv[i].CreatorId, agentNames);
					cv[i].LastModifiedByDescription = A(cv[i].LastModifiedBy, agentNames);
				}
				groupKeysByType.Add(typeof(Queue).ToString(), new List<string>());
				for (int i = 0; i < queues.Length; i++)
				{
					if (!(string.IsNullOrEmpty(queues[i].GroupKey)))
					{
						// Only active queues contribute keys; the same holds for pauses below.
						if (queues[i].Active)
						{
							if (!(groupKeys.Contains(queues[i].GroupKey)))
							{
								groupKeys.Add(queues[i].GroupKey);
							}
							if (!(groupKeysByType[typeof(Queue).ToString()].Contains(queues[i].GroupKey)))
							{
								groupKeysByType[typeof(Queue).ToString()].Add(queues[i].GroupKey);
							}
						}
					}
					queues[i].CreatorDescription = A(queues[i].CreatorId, agentNames);
					queues[i].LastModifiedByDescription = A(queues[i].LastModifiedBy, agentNames);
				}
				groupKeysByType.Add(typeof(Pause).ToString(), new List<string>());
				for (int i = 0; i < pauses.Length; i++)
				{
					if (!(string.IsNullOrEmpty(pauses[i].GroupKey)))
					{
						if (pauses[i].Active)
						{
							if (!(groupKeys.Contains(pauses[i].GroupKey)))
							{
								groupKeys.Add(pauses[i].GroupKey);
							}
							if (!(groupKeysByType[typeof(Pause).ToString()].Contains(pauses[i].GroupKey)))
							{
								groupKeysByType[typeof(Pause).ToString()].Add(pauses[i].GroupKey);
							}
						}
					}
					pauses[i].CreatorDescription = A(pauses[i].CreatorId, agentNames);
					pauses[i].LastModifiedByDescription = A(pauses[i].LastModifiedBy, agentNames);
				}
				groupKeysByType.Add(typeof(Setting).ToString(), new List<string>());
				for (int i = 0; i < settings.Length; i++)
				{
					if (!(string.IsNullOrEmpty(settings[i].GroupKey)))
					{
						if (!(groupKeys.Contains(settings[i].GroupKey)))
						{
							groupKeys.Add(settings[i].GroupKey);
						}
						if (!(groupKeysByType[typeof(Setting).ToString()].Contains(settings[i].GroupKey)))
						{
							groupKeysByType[typeof(Setting).ToString()].Add(settings[i].GroupKey);
						}
					}
					settings[i].CreatorDescription = A(settings[i].CreatorId, agentNames);
					settings[i].LastModifiedByDescription = A(settings[i].LastModifiedBy, agentNames);
				}
				groupKeysByType.Add(typeof(Carrier).ToString(), new List<string>());
				for (int i = 0; i < carriers.Length; i++)
				{
					if (!(string.IsNullOrEmpty(carriers[i].GroupKey)))
					{
						if (!(groupKeys.Contains(carriers[i].GroupKey)))
						{
							groupKeys.Add(carriers[i].GroupKey);
						}
						if (!(groupKeysByType[typeof(Carrier).ToString()].Contains(carriers[i].GroupKey)))
						{
							groupKeysByType[typeof(Carrier).ToString()].Add(carriers[i].GroupKey);
						}
					}
					carriers[i].CreatorDescription = A(carriers[i].CreatorId, agentNames);
					carriers[i].LastModifiedByDescription = A(carriers[i].LastModifiedBy, agentNames);
				}
				groupKeysByType.Add(typeof(NumberFormat).ToString(), new List<string>());
				for (int i = 0; i < numberFormats.Length; i++)
				{
					if (!(string.IsNullOrEmpty(numberFormats[i].GroupKey)))
					{
						if (!(groupKeys.Contains(numberFormats[i].GroupKey)))
						{
							groupKeys.Add(numberFormats[i].GroupKey);
						}
						if (!(groupKeysByType[typeof(NumberFormat).ToString()].Contains(numberFormats[i].GroupKey)))
						{
							groupKeysByType[typeof(NumberFormat).ToString()].Add(numberFormats[i].GroupKey);
						}
					}
					numberFormats[i].CreatorDescription = A(numberFormats[i].CreatorId, agentNames);
					numberFormats[i].LastModifiedByDescription = A(numberFormats[i].LastModifiedBy, agentNames);
				}
				// The entries for AmdSettings, Preprocessor and Plugin are created but never
				// filled here. mTypedGroupKeys therefore holds empty lists under these type names.
				groupKeysByType.Add(typeof(AmdSettings).ToString(), new List<string>());
				for (int i = 0; i < dm.Length; i++)
				{
					if (!(string.IsNullOrEmpty(dm[i].GroupKey)))
					{
						if (!(groupKeys.Contains(dm[i].GroupKey)))
						{
							groupKeys.Add(dm[i].GroupKey);
						}
					}
					dm[i].CreatorDescription = A(dm[i].CreatorId, agentNames);
					dm[i].LastModifiedByDescription = A(dm[i].LastModifiedBy, agentNames);
				}
				groupKeysByType.Add(typeof(Preprocessor).ToString(), new List<string>());
				for (int i = 0; i < dk.Length; i++)
				{
					if (!(string.IsNullOrEmpty(dk[i].GroupKey)))
					{
						if (!(groupKeys.Contains(dk[i].GroupKey)))
						{
							groupKeys.Add(dk[i].GroupKey);
						}
					}
					dk[i].CreatorDescription = A(dk[i].CreatorId, agentNames);
					dk[i].LastModifiedByDescription = A(dk[i].LastModifiedBy, agentNames);
				}
				groupKeysByType.Add(typeof(Plugin).ToString(), new List<string>());
				for (int i = 0; i < dl.Length; i++)
				{
					if (!(string.IsNullOrEmpty(dl[i].GroupKey)))
					{
						if (!(groupKeys.Contains(dl[i].GroupKey)))
						{
							groupKeys.Add(dl[i].GroupKey);
						}
					}
					dl[i].CreatorDescription = A(dl[i].CreatorId, agentNames);
					dl[i].LastModifiedByDescription = A(dl[i].LastModifiedBy, agentNames);
				}
				// Add throws on a repeated or null Id, which stops the rebuild before the swap.
				qualificationsById = new Dictionary<string, Qualification>(cd.Length);
				for (int i = 0; i < cd.Length; i++)
				{
					qualificationsById.Add(cd[i].Id, cd[i]);
					if (!(string.IsNullOrEmpty(cd[i].GroupKey)))
					{
						if (!(groupKeys.Contains(cd[i].GroupKey)))
						{
							// Qualifications, like topics below, add keys only to the overall list
							// and only when active.
							if (cd[i].Active)
							{
								groupKeys.Add(cd[i].GroupKey);
							}
						}
					}
					cd[i].CreatorDescription = A(cd[i].CreatorId, agentNames);
					cd[i].LastModifiedByDescription = A(cd[i].LastModifiedBy, agentNames);
				}
				// Runs as a second pass so a child may precede its parent in cd. Entries whose
				// m_ParentQualification is already set are skipped, so an object linked in an
				// earlier run is not appended to m_Children again. Example: cd = [C with Parent
				// "P", P] gives C.m_ParentQualification = P and P.m_Children = [C]. A Parent
				// missing from the Ids makes the indexer throw KeyNotFoundException before
				// anything is published.
				for (int i = 0; i < cd.Length; i++)
				{
					if (!(string.IsNullOrEmpty(cd[i].Parent)))
					{
						if (cd[i].m_ParentQualification == null)
						{
							Qualification parent;
							cd[i].m_ParentQualification = (parent = qualificationsById[cd[i].Parent]);
							if (parent.m_Children == null)
							{
								parent.m_Children = new List<Qualification>();
							}
							parent.m_Children.Add(cd[i]);
						}
					}
				}
				// Topics get no entry in groupKeysByType at all, unlike AmdSettings, Preprocessor
				// and Plugin, which get empty lists.
				for (int i = 0; i < co.Length; i++)
				{
					if (!(string.IsNullOrEmpty(co[i].GroupKey)))
					{
						if (!(groupKeys.Contains(co[i].GroupKey)) && co[i].Active)
							groupKeys.Add(co[i].GroupKey);
					}
					co[i].CreatorDescription = A(co[i].CreatorId, agentNames);
					co[i].LastModifiedByDescription = A(co[i].LastModifiedBy, agentNames);
				}
				groupKeysByType.Add(typeof(Campaign).ToString(), new List<string>());
				// Campaigns link di and dj after the t == 0 trimming, and dq before the dq loop
				// below runs its Load calls.
				for (int i = 0; i < campaigns.Length; i++)
				{
					campaigns[i].SetConnectionProperties(sr(campaigns[i].Id));
					if (!(string.IsNullOrEmpty(campaigns[i].GroupKey)))
					{
						if (campaigns[i].Active)
						{
							if (!(groupKeys.Contains(campaigns[i].GroupKey)))
							{
								groupKeys.Add(campaigns[i].GroupKey);
							}
							if (!(groupKeysByType[typeof(Campaign).ToString()].Contains(campaigns[i].GroupKey)))
							{
								groupKeysByType[typeof(Campaign).ToString()].Add(campaigns[i].GroupKey);
							}
						}
					}
					campaigns[i].SetLinkedCampaigns(di);
					campaigns[i].SetLinkedOutboundActivities(dj);
					campaigns[i].SetAppointmentsContext(dq);
					campaigns[i].SetLinkedAttachments(attachments);
					campaigns[i].SetLinkedPredefinedTexts(predefinedTexts);
					campaigns[i].SetQualifications(cd);
					campaigns[i].CreatorDescription = A(campaigns[i].CreatorId, agentNames);
					campaigns[i].LastModifiedByDescription = A(campaigns[i].LastModifiedBy, agentNames);
				}
				// Second Load pass on dh, now with dc, after the campaigns are linked.
				for (int i = 0; i < dh.Length; i++)
				{
					dh[i].Load(dc);
				}
				// Appointment links build bottom-up: dv loads du and dx gets dw, then dr receives
				// dv and dx, then dp loads dr with ds, and finally dq loads dr, dp, du and dw.
				for (int i = 0; i < dv.Length; i++)
				{
					dv[i].Load(du);
				}
				for (int i = 0; i < dx.Length; i++)
				{
					dx[i].SetLanguageMember(dw);
				}
				for (int i = 0; i < dr.Length; i++)
				{
					dr[i].SetMemberSkills(dv);
					dr[i].SetMemberLanguages(dx);
				}
				for (int i = 0; i < dp.Length; i++)
				{
					dp[i].Load(dr, ds);
				}
				groupKeysByType.Add(typeof(AppointmentsContext).ToString(), new List<string>());
				for (int i = 0; i < dq.Length; i++)
				{
					if (!(string.IsNullOrEmpty(dq[i].GroupKey)))
					{
						if (!(groupKeys.Contains(dq[i].GroupKey)))
						{
							groupKeys.Add(dq[i].GroupKey);
						}
						if (!(groupKeysByType[typeof(AppointmentsContext).ToString()].Contains(dq[i].GroupKey)))
						{
							groupKeysByType[typeof(AppointmentsContext).ToString()].Add(dq[i].GroupKey);
						}
					}
					dq[i].CreatorDescription = A(dq[i].CreatorId, agentNames);
					dq[i].LastModifiedByDescription = A(dq[i].LastModifiedBy, agentNames);
					dq[i].Load(dr);
					dq[i].Load(dp);
					dq[i].Load(du);
					dq[i].Load(dw);
				}
				// cq entries receive ct after every other linking step.
				for (int i = 0; i < cq.Length; i++)
				{
					cq[i].SetObjectsSecurity(ct);
				}
				// The current fields are captured before the swap so each Compare call below gets
				// the old and the new set. Every captured field has a matching Compare call;
				// fields such as mAttachments, mPrompts and mAgentsSkills are replaced without any
				// comparison.
				oldCampaigns = mCampaigns;
				oldQueues = mQueues;
				oldPauses = mPauses;
				oldSettings = mSettings;
				oldCarriers = mCarriers;
				oldNumberingPlanEntries = mNumberingPlanEntries;
				oldResourceCarriers = mResourcesCarriers;
				oldNumberFormats = mNumberFormats;
				oldViewRestrictions = mViewRestrictions;
				oldCallbackRules = mCallbackRules;
				oldAddressBooks = mAddressBooks;
				oldImportModels = mImportModels;
				oldImportModelSteps = mImportModelSteps;
				oldQualifications = mQualifications;
				oldPhones = mPhones;
				oldNumberingRules = mNumberingRules;
				oldPlannings = mPlannings;
				oldTranslations = mTranslations;
				oldResources = mResources;
				oldLocations = mLocations;
				oldLocationCosts = mLocationCosts;
				oldTopics = mTopics;
				oldTeams = mTeams;
				oldSkills = mSkills;
				oldLanguages = mLanguages;
				oldAgents = mAgents;
				oldPreprocessors = mPreprocessors;
				oldPlugins = mPlugins;
				oldInboundActivities = mInboundActivities;
				oldOutboundActivities = mOutboundActivities;
				oldAmdSettings = mAmdSettings;
				oldClosedActions = mClosedActions;
				oldAppointmentsContexts = mAppointmentsContexts;
				try
				{
					// An exception from CompareAgentsTeams is only logged. The rebuild still continues, so one
					// failing agent comparison does not keep the new configuration out.
					CompareAgentsTeams(oldAgents, cz);
				}
				catch (Exception ex)
				{
					Monitoring.Log(ex.ToString());
				}
				// With fy set, keys are fy(Address); otherwise the raw Address is used. Phones
				// with a null or empty Address are left out, and on a repeated key the first phone
				// in ce order keeps the slot, so two phones sharing one address map it to the
				// earlier phone.
				phonesByAddress = new Dictionary<string, Phone>();
				if (fy != null)
				{
					for (int i = 0; i < ce.Length; i++)
					{
						if (!string.IsNullOrEmpty(ce[i].Address))
						{
							string key = fy(ce[i].Address);
							if (!phonesByAddress.ContainsKey(key))
							{
								phonesByAddress.Add(key, ce[i]);
							}
						}
					}
				}
				else
				{
					for (int i = 0; i < ce.Length; i++)
					{
						if (!string.IsNullOrEmpty(ce[i].Address))
						{
							if (!phonesByAddress.ContainsKey(ce[i].Address))
							{
								phonesByAddress.Add(ce[i].Address, ce[i]);
							}
						}
					}
				}
				// -1 is an infinite timeout, so the call waits until the writer lock is granted.
				// Every field published below is assigned inside this one critical section.
				mLock.AcquireWriterLock(-1);
				try
				{
					mAttachments = attachments;
					mPredefinedTexts = predefinedTexts;
					mAgents = cz;
					mCrossPoints = cy;
					mQueues = queues;
					mPauses = pauses;
					mDynamicParameterLinks = dynamicParameterLinks;
					mSettings = settings;
					mCarriers = carriers;
					mNumberingPlanEntries = numberingPlanEntries;
					mResourcesCarriers = resourceCarriers;
					mNumberFormats = numberFormats;
					mViewRestrictions = viewRestrictions;
					mCallbackRules = callbackRules;
					em = callbackRuleActions;
					mAddressBooks = addressBooks;
					en = addressBookEntries;
					mImportModels = importModels;
					mImportModelSteps = importModelSteps;
					mQualifications = cd;
					mPhones = ce;
					fx = phonesByAddress;
					mNumberingRules = cf;
					mPlannings = cg;
					eu = ch;
					ev = ci;
					mReportsSettings = cj;
					mTranslations = ck;
					mResources = cl;
					mLocations = cm;
					mLocationCosts = cn;
					mTopics = co;
					mAgentsSkills = db;
					mActivitiesQualificationsExclusions = dc;
					mAgentLanguages = dd;
					mActivitiesSkills = de;
					mActivitiesLanguages = df;
					mActivitiesQueues = dg;
					mSkills = cv;
					mLanguages = cw;
					mPrompts = cx;
					mAgentsTeams = da;
					mTeams = cp;
					mPreprocessors = dk;
					mPlugins = dl;
					fd = cq;
					ff = cs;
					fg = ct;
					fe = cr;
					fh = cu;
					fu = dh;
					mInboundActivities = di;
					// mOutboundActivities is rebuilt inside the lock, keyed by activity Id. A duplicate Id throws
					// at this point. The finally block still releases the lock, but the fields
					// after this one keep their old values.
					mOutboundActivities = new Dictionary<string, OutboundActivity>();
					foreach (OutboundActivity act in dj)
						mOutboundActivities.Add(act.Id, act);
					mCampaigns = campaigns;
					mAmdSettings = dm;
					mClosedActions = dn;
					mAppointmentsAreas = dp;
					mAppointmentsContexts = dq;
					mAppointmentsMembers = dr;
					mAppointmentsRelations = ds;
					mAppointmentsSkills = du;
					mAppointmentsMemberSkills = dv;
					mAppointmentsLanguages = dw;
					mAppointmentsMemberLanguages = dx;
					// groupKeys keeps first-seen order: team keys first, then roles, security
					// contexts, plannings and so on down to appointments contexts.
					mGroupKeys = groupKeys.ToArray();
					mTypedGroupKeys = groupKeysByType;
					// Receives the highest numeric Account found in cz, or 0 if none parsed to a
					// positive number.
					mLastAgentAccount = maxAccount;
				}
				finally
				{
					mLock.ReleaseWriterLock();
				}
				// Only the queue, resource, planning, team, skill, language, agent, outbound and
				// campaign comparisons feed changed. The other handlers run for their own effects,
				// and dialingGroupComputationNeeded fires at most once, after all handlers have run.
				bool changed = CompareQueues(oldQueues, mQueues);
				CompareAMDSettings(oldAmdSettings, mAmdSettings);
				ComparePauses(oldPauses, mPauses);
				CompareSettings(oldSettings, mSettings);
				CompareCarriers(oldCarriers, mCarriers);
				CompareNumberingPlanEntries(oldNumberingPlanEntries, mNumberingPlanEntries);
				CompareResourceCarriers(oldResourceCarriers, mResourcesCarriers);
				CompareNumberFormats(oldNumberFormats, mNumberFormats);
				CompareViewRestrictions(oldViewRestrictions, mViewRestrictions);
				CompareCallbackRules(oldCallbackRules, mCallbackRules);
				CompareAddressBooks(oldAddressBooks, mAddressBooks);
				CompareImportModels(oldImportModels, mImportModels);
				CompareImportModelSteps(oldImportModelSteps, mImportModelSteps);
				ComparePreprocessors(oldPreprocessors, mPreprocessors);
				ComparePlugins(oldPlugins, mPlugins);
				CompareQualifications(oldQualifications, mQualifications);
				CompareLocations(oldLocations, mLocations);
				CompareLocationCosts(oldLocationCosts, mLocationCosts);
				// The |= operator on bool always evaluates its right side, so each Compare call
				// runs even once changed is already true.
				changed |= CompareResources(oldResources, mResources);
				CompareClosedActions(oldClosedActions, mClosedActions);
				CompareAppointmentsContexts(oldAppointmentsContexts, mAppointmentsContexts);
				ComparePhones(oldPhones, mPhones);
				CompareNumberingRules(oldNumberingRules, mNumberingRules);
				changed |= ComparePlannings(oldPlannings, mPlannings);
				CompareTopics(oldTopics, mTopics);
				changed |= CompareTeams(oldTeams, mTeams);
				changed |= CompareSkills(oldSkills, mSkills);
				changed |= CompareLanguages(oldLanguages, mLanguages);
				changed |= CompareAgents(oldAgents, mAgents);
				CompareInboundActivities(oldInboundActivities, mInboundActivities);
				changed |= CompareOutboundActivities(oldOutboundActivities, mOutboundActivities);
				changed |= CompareCampaigns(oldCampaigns, mCampaigns);
				CompareTranslations(oldTranslations, mTranslations);
				if (changed && dialingGroupComputationNeeded != null)
					dialingGroupComputationNeeded();
				Monitoring.Log(String.Format("Admin data {0} updated", ae), "AdminAccess");
				return;
			}
		}
		
		/// <summary>
		/// Repeats while thread.Wait(100) returns true; each round invokes ap when it is set, so ap
		/// runs once for every true result of the wait.
		/// </summary>
		private void A(ControlledThread thread)
		{
			while (thread.Wait(100))
			{
				if (ap != null)
					ap();
			}
		}

		public void ContentUpdate(string uploadPublicPath)
		{
			// A null uploadPublicPath becomes an empty string, and each single quote in it is
			// doubled so the value stays inside the SQL string literal. The count returned by
			// ExecuteCommand is stored in res.
			int res = campaignManager.ExecuteCommand(string.Format("update prompts set Path = '{0}'+ Substring(Path, len('http://{0}/' + '{1}' + '/') + 1 , 1000 )  where  LEFT(Path, len('http://{0}/' + '{1}' + '/')  ) = 'http://{0}/' + '{1}' + '/'", "{0}", (uploadPublicPath ?? string.Empty).Replace("'", "''")));
		}
	}
}
