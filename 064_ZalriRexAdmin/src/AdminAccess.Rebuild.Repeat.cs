/*
 * Rebuilds a linked in-memory set of admin objects (users, teams, roles, campaigns, activities,
 * phones, calendars and others) and publishes it into the fields ending in _11 and a few related
 * fields. When a change is detected or the instance id differs from the last published one, sh
 * links each working array to the arrays it refers to, fills creator and last-modifier
 * descriptions, and gathers group keys both overall and per type. It then clears shared caches,
 * builds a phone lookup keyed by address, and swaps every array into the published fields under
 * one writer lock before running comparison checks. Scheduler repeatedly invokes m_x, and
 * ContentUpdate rewrites stored prompt paths through one SQL update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Data.Common;
using System.DirectoryServices;
using System.Threading;
using System.Web;
using System.Web.Compilation;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Security.Cryptography;
using DataManager;
using Microsoft.JScript;
using NCS.Arguments.Admin;
using NCS.Server;
using ZalriRex;
using ZalriRex.Crypto;
using ZalriRex.Monitoring;
using ZalriRex.Tools;
using ZalriRex.Tools.Net;
using ZalriRex.Tools.Threading;
using ZalriRex.DispatcherListener.Messaging;
using ZalriRex.DispatcherListener.PluginFramework;
using Newtonsoft.Json;

namespace ZalriRex.Admin {
	public partial class AdminAccess {
		/// <summary>
		/// Refreshes the published admin data from the working arrays, the fields ending in a
		/// single underscore. Linking runs only inside the change branch, and order matters there:
		/// an object is filled from another array only after that array has been linked itself, so
		/// campaigns, for example, are filled from the activity arrays after those arrays were
		/// pruned. Everything after the branch, from cache clearing to the final log line, runs on
		/// every call.
		/// </summary>
		void sh ( ) {
			// Distinct non-empty group keys gathered across all object types; published as Groups_
			// once the swap below runs.
			List<string> groups
				= new List<string> ( );
			// Maps a type's full name, taken from typeof(T).ToString(), to the distinct group keys
			// seen for that type, and is published as InstanceKeys_. SortedList.Add throws on a
			// duplicate key, so each type name is added exactly once. Each name is added before
			// its loop so the indexer reads inside the loop do not throw KeyNotFoundException.
			SortedList<string, List<string> > instanceKeys
				= new SortedList<string, List<string> > ( );
			int maxAccount = 0, account = 0;

			// The rebuild runs when Changed() reports new data or when tomcatInstanceId no longer
			// equals originalInstanceId. The latter is set to the current id inside the writer
			// lock below, so an instance switch forces one rebuild even when the data is
			// unchanged.
			if ( Changed ( )
				|| tomcatInstanceId != originalInstanceId ) {
				Monitoring.Log ( string.Format (
						"*** Change detected -> rebuilding objects" )
					, "AdminAccess" );

				// Appointments contexts get their creator links from Users_ before any other array
				// is touched.
				for ( int i = 0; i < AppointmentsContexts_.Length; i++ ) {
					AppointmentsContexts_ [ i ].FillCreator (
						Users_ );
				}

				// Lookup from user Id to ShortDisplayText, passed to Description for every
				// object's creator and last-modifier ids. Dictionary.Add throws ArgumentException
				// if two users share an Id, which ends sh before anything is published or any
				// cache is cleared.
				Dictionary<string, string> userDescriptions
					= new Dictionary<string, string> (
						Users_.Length );

				for ( int i = 0; i < Users_.Length; i++ ) {
					userDescriptions.Add ( Users_ [ i ].Id
						, Users_ [ i ].ShortDisplayText );
				}

				// Each group-key block below follows the same pattern: null or empty keys are
				// skipped, and List.Contains keeps both the global list and the per-type list free
				// of duplicates. For teams with keys "A", "A" and "", groups and the Team entry
				// each end up with the single key "A".
				instanceKeys.Add ( typeof ( Team ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < Teams_.Length; i++ ) {
					if ( !string.IsNullOrEmpty ( Teams_ [ i ].GroupKey ) ) {
						if ( !groups.Contains ( Teams_ [ i ].GroupKey ) ) {
							groups.Add ( Teams_ [ i ].GroupKey );
						}

						if ( !instanceKeys [ typeof ( Team ).ToString ( ) ].Contains (
							Teams_ [ i ].GroupKey ) ) {
							instanceKeys [ typeof ( Team ).ToString ( ) ]
								.Add ( Teams_ [ i ].GroupKey );
						}
					}

					Teams_ [ i ].FillCreator ( Users_ );
					Teams_ [ i ].CreatorDescription
						= Description ( Teams_ [ i ].CreatorId
							, userDescriptions );
					Teams_ [ i ].LastModifiedByDescription
						= Description ( Teams_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				instanceKeys.Add ( typeof ( Role ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < Roles_.Length; i++ ) {
					if ( !string.IsNullOrEmpty ( Roles_ [ i ].GroupKey ) ) {
						if ( !groups.Contains ( Roles_ [ i ].GroupKey ) ) {
							groups.Add ( Roles_ [ i ].GroupKey );
						}

						if ( !instanceKeys [ typeof ( Role ).ToString ( ) ].Contains (
							Roles_ [ i ].GroupKey ) ) {
							instanceKeys [ typeof ( Role ).ToString ( ) ]
								.Add ( Roles_ [ i ].GroupKey );
						}
					}

					Roles_ [ i ].CreatorDescription
						= Description ( Roles_ [ i ].CreatorId
							, userDescriptions );
					Roles_ [ i ].LastModifiedByDescription
						= Description ( Roles_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				instanceKeys.Add ( typeof ( SecurityContext ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < SecurityContexts_.Length; i++ ) {
					if ( !string.IsNullOrEmpty (
						SecurityContexts_ [ i ].GroupKey ) ) {
						if ( !groups.Contains ( SecurityContexts_ [ i ].GroupKey ) ) {
							groups.Add ( SecurityContexts_ [ i ].GroupKey );
						}

						if ( !instanceKeys [ typeof ( SecurityContext ).ToString ( ) ].Contains (
							SecurityContexts_ [ i ].GroupKey ) ) {
							instanceKeys [ typeof ( SecurityContext ).ToString ( ) ]
								.Add ( SecurityContexts_ [ i ].GroupKey );
						}
					}

					SecurityContexts_ [ i ].CreatorDescription
						= Description ( SecurityContexts_ [ i ].CreatorId
							, userDescriptions );
					SecurityContexts_ [ i ].LastModifiedByDescription
						= Description ( SecurityContexts_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				// Cross-links between users, teams, roles, security contexts and appointments
				// contexts are made in this fixed sequence; users receive their roles, skills and
				// security contexts later, in the Agent loop.
				for ( int i = 0; i < Users_.Length; i++ ) {
					Users_ [ i ].FillTeams ( Teams_ );
				}

				for ( int i = 0; i < Roles_.Length; i++ ) {
					Roles_ [ i ].FillUsers ( Users_ );
				}

				// Security contexts and appointments contexts reference each other in both
				// directions, each side filled from the other's array.
				for ( int i = 0; i < SecurityContexts_.Length; i++ ) {
					SecurityContexts_ [ i ].FillAppointmentsContext (
						AppointmentsContexts_ );
				}

				for ( int i = 0; i < AppointmentsContexts_.Length; i++ ) {
					AppointmentsContexts_ [ i ].FillSecurityContec (
						SecurityContexts_ );
				}

				for ( int i = 0; i < AppointmentsContexts_.Length; i++ ) {
					AppointmentsContexts_ [ i ].FillCreator (
						Users_ );
				}

				for ( int i = 0; i < Teams_.Length; i++ ) {
					Teams_ [ i ].FillAppointmentsContexts (
						AppointmentsContexts_ );
				}

				// Plannings get their time slots here; the link from each slot back to a planning
				// is set in the next loop.
				instanceKeys.Add ( typeof ( Planning ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < Plannings_.Length; i++ ) {
					if ( !string.IsNullOrEmpty ( Plannings_ [ i ].GroupKey ) ) {
						if ( !groups.Contains ( Plannings_ [ i ].GroupKey ) ) {
							groups.Add ( Plannings_ [ i ].GroupKey );
						}

						if ( !instanceKeys [ typeof ( Planning ).ToString ( ) ]
							.Contains ( Plannings_ [ i ].GroupKey ) ) {
							instanceKeys [ typeof ( Planning ).ToString ( ) ]
								.Add ( Plannings_ [ i ].GroupKey );
						}
					}

					Plannings_ [ i ].FillCreator ( Users_ );
					Plannings_ [ i ].FillTimeSlots ( PlanningTimeSlots_ );
					Plannings_ [ i ].CreatorDescription
						= Description ( Plannings_ [ i ].CreatorId
							, userDescriptions );
					Plannings_ [ i ].LastModifiedByDescription
						= Description ( Plannings_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				// Each time slot with a non-empty PlanningTopApply is pointed at the first
				// planning whose Id equals it, the break stopping at that first match. A slot with
				// an empty value has its reference set to null, while a non-empty value that
				// matches no planning leaves the current reference as it was. The nested scan
				// costs slots times plannings comparisons.
				for ( int i = 0; i < PlanningTimeSlots_.Length; i++ ) {
					if ( !string.IsNullOrEmpty (
						PlanningTimeSlots_ [ i ].PlanningTopApply ) ) {
						for ( int j = 0; j < Plannings_.Length; j++ ) {
							if ( Plannings_ [ j ].Id.Equals (
								PlanningTimeSlots_ [ i ].PlanningTopApply ) ) {
								PlanningTimeSlots_ [ i ].PlanningObjToApply
									= Plannings_ [ j ];
								break;
							}
						}
					} else {
						PlanningTimeSlots_ [ i ].PlanningObjToApply = null;
					}
				}

				// Users are registered under the Agent type name, and only active users add group
				// keys; inactive users are still linked and described.
				instanceKeys.Add ( typeof ( Agent ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < Users_.Length; i++ ) {
					if ( !string.IsNullOrEmpty ( Users_ [ i ].GroupKey ) ) {
						if ( Users_ [ i ].Active ) {
							if ( !groups.Contains ( Users_ [ i ].GroupKey ) ) {
								groups.Add ( Users_ [ i ].GroupKey );
							}

							if ( !instanceKeys [ typeof ( Agent ).ToString ( ) ].Contains (
								Users_ [ i ].GroupKey ) ) {
								instanceKeys [ typeof ( Agent ).ToString ( ) ]
									.Add ( Users_ [ i ].GroupKey );
							}
						}
					}

					if ( int.TryParse (
							Users_ [ i ].Account
							, out account )
						&& account > maxAccount ) {
						maxAccount = account;
					}

					Users_ [ i ].FillRoles ( Roles_ );
					Users_ [ i ].FillSkills ( Skills_ );
					Users_ [ i ].FillSecurityContext ( SecurityContexts_ );
					Users_ [ i ].CreatorDescription
						= Description ( Users_ [ i ].CreatorId
						, userDescriptions );
					Users_ [ i ].LastModifiedByDescription
						= Description ( Users_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				// Location group keys and descriptions are handled before LocationsCosts_ and
				// Phones_ are linked to Locations_.
				instanceKeys.Add ( typeof ( Location ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < Locations_.Length; i++ ) {
					if ( !string.IsNullOrEmpty ( Locations_ [ i ].GroupKey ) ) {
						if ( !groups.Contains ( Locations_ [ i ].GroupKey ) ) {
							groups.Add ( Locations_ [ i ].GroupKey );
						}

						if ( !instanceKeys [ typeof ( Location ).ToString ( ) ].Contains (
							Locations_ [ i ].GroupKey ) ) {
							instanceKeys [ typeof ( Location ).ToString ( ) ]
								.Add ( Locations_ [ i ].GroupKey );
						}
					}

					Locations_ [ i ].CreatorDescription
						= Description ( Locations_ [ i ].CreatorId
							, userDescriptions );
					Locations_ [ i ].LastModifiedByDescription
						= Description ( Locations_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				for ( int i = 0; i < LocationsCosts_.Length; i++ ) {
					LocationsCosts_ [ i ].FillLocation ( Locations_ );
				}

				instanceKeys.Add ( typeof ( Phone ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < Phones_.Length; i++ ) {
					if ( !string.IsNullOrEmpty ( Phones_ [ i ].GroupKey ) ) {
						if ( !groups.Contains ( Phones_ [ i ].GroupKey ) ) {
							groups.Add ( Phones_ [ i ].GroupKey );
						}

						if ( !instanceKeys [ typeof ( Phone ).ToString ( ) ].Contains (
							Phones_ [ i ].GroupKey ) ) {
							instanceKeys [ typeof ( Phone ).ToString ( ) ]
								.Add ( Phones_ [ i ].GroupKey );
						}
					}

					// Phones get their location here; their resource link waits until
					// ResourcesCarriers_ has been processed further down.
					Phones_ [ i ].FillLocation ( Locations_ );
					Phones_ [ i ].CreatorDescription
						= Description ( Phones_ [ i ].CreatorId
							, userDescriptions );
					Phones_ [ i ].LastModifiedByDescription
						= Description ( Phones_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				instanceKeys.Add ( typeof ( CallbackRule ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < CallbackRules_.Length; i++ ) {
					if ( !string.IsNullOrEmpty (
						CallbackRules_ [ i ].GroupKey ) ) {
						if ( !groups.Contains ( CallbackRules_ [ i ].GroupKey ) ) {
							groups.Add ( CallbackRules_ [ i ].GroupKey );
						}

						if ( !instanceKeys [ typeof ( CallbackRule ).ToString ( ) ].Contains (
							CallbackRules_ [ i ].GroupKey ) ) {
							instanceKeys [ typeof ( CallbackRule ).ToString ( ) ]
								.Add ( CallbackRules_ [ i ].GroupKey );
						}
					}

					CallbackRules_ [ i ].FillDncCalendars (
						Calendars_ );
					CallbackRules_ [ i ].CreatorDescription
						= Description ( CallbackRules_ [ i ].CreatorId
							, userDescriptions );
					CallbackRules_ [ i ].LastModifiedByDescription
						= Description ( CallbackRules_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				instanceKeys.Add ( typeof ( AddressBook ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < AddressBooks_.Length; i++ ) {
					if ( !string.IsNullOrEmpty (
						AddressBooks_ [ i ].GroupKey ) ) {
						if ( !groups.Contains ( AddressBooks_ [ i ].GroupKey ) ) {
							groups.Add ( AddressBooks_ [ i ].GroupKey );
						}

						if ( !instanceKeys [ typeof ( AddressBook ).ToString ( ) ].Contains (
							AddressBooks_ [ i ].GroupKey ) ) {
							instanceKeys [ typeof ( AddressBook ).ToString ( ) ]
								.Add ( AddressBooks_ [ i ].GroupKey );
						}
					}

					AddressBooks_ [ i ].FillDncCalendars ( Calendars_ );
					AddressBooks_ [ i ].CreatorDescription
						= Description ( AddressBooks_ [ i ].CreatorId
							, userDescriptions );
					AddressBooks_ [ i ].LastModifiedByDescription
						= Description ( AddressBooks_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				// Resources_ adds no group keys; only account codes and descriptions are filled.
				for ( int i = 0; i < Resources_.Length; i++ ) {
					Resources_ [ i ].FillAccountCode ( AccountCodes_ );
					Resources_ [ i ].CreatorDescription
						= Description ( Resources_ [ i ].CreatorId
							, userDescriptions );
					Resources_ [ i ].LastModifiedByDescription
						= Description ( Resources_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				// The keys stored under the Resource type name come from ResourcesCarriers_, not
				// from Resources_.
				instanceKeys.Add ( typeof ( Resource ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < ResourcesCarriers_.Length; i++ ) {
					if ( !string.IsNullOrEmpty (
						ResourcesCarriers_ [ i ].GroupKey ) ) {
						if ( !groups.Contains ( ResourcesCarriers_ [ i ].GroupKey ) ) {
							groups.Add ( ResourcesCarriers_ [ i ].GroupKey );
						}

						if ( !instanceKeys [ typeof ( Resource ).ToString ( ) ].Contains (
							ResourcesCarriers_ [ i ].GroupKey ) ) {
							instanceKeys [ typeof ( Resource ).ToString ( ) ]
								.Add ( ResourcesCarriers_ [ i ].GroupKey );
						}
					}

					ResourcesCarriers_ [ i ].FillAccountCode ( AccountCodes_ );
					ResourcesCarriers_ [ i ].FillTimeTable ( TimeTables_ );
					ResourcesCarriers_ [ i ].CreatorDescription
						= Description ( ResourcesCarriers_ [ i ].CreatorId
							, userDescriptions );
					ResourcesCarriers_ [ i ].LastModifiedByDescription
						= Description ( ResourcesCarriers_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				// Phones and locations are linked to ResourcesCarriers_ only after every carrier
				// resource has its account code and time table filled.
				for ( int i = 0; i < Phones_.Length; i++ ) {
					Phones_ [ i ].FillResource ( ResourcesCarriers_ );
				}

				for ( int i = 0; i < Locations_.Length; i++ ) {
					Locations_ [ i ].FillMaxLines ( ResourcesCarriers_ );
				}

				// Prompts_ is both the target and the source, so each prompt resolves its related
				// prompts within the same array.
				for ( int i = 0; i < Prompts_.Length; i++ ) {
					Prompts_ [ i ].FillRelatedPrompts ( Prompts_ );
				}

				// Inbound resources are fully linked before both activity loops, which pass
				// InboundResources_ to FillRuleScript.
				for ( int i = 0; i < InboundResources_.Length; i++ ) {
					InboundResources_ [ i ].FillAccountCode (
						AccountCodes_ );
					InboundResources_ [ i ].FillLocation ( Locations_ );
					InboundResources_ [ i ].FillTimeTable (
						TimeTables_ );
					InboundResources_ [ i ].CreatorDescription
						= Description (
							InboundResources_ [ i ].CreatorId
							, userDescriptions );
					InboundResources_ [ i ].LastModifiedByDescription
						= Description (
							InboundResources_ [ i ].LastModifiedBy
							, userDescriptions );
					InboundResources_ [ i ].FillQualification (
						Qualifications_ );
					InboundResources_ [ i ].FillPreprocessor (
						Preprocessors_ );
				}

				// The InboundActivity entry is registered, but this loop adds keys only to the
				// global list, and only for active activities, so that entry stays empty.
				instanceKeys.Add ( typeof ( InboundActivity ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < InboundActivities_.Length; i++ ) {
					InboundActivities_ [ i ].FillRuleScript ( InboundResources_ );
					InboundActivities_ [ i ].FillEnvironmentDisposition (
						EnvironmentDispositions_ );
					InboundActivities_ [ i ].FillDialogEngine ( DialogEngines_ );

					if ( !string.IsNullOrEmpty (
						InboundActivities_ [ i ].GroupKey ) ) {
						if ( !groups.Contains ( InboundActivities_ [ i ].GroupKey ) ) {
							if ( InboundActivities_ [ i ].Active ) {
								groups.Add ( InboundActivities_ [ i ].GroupKey );
							}
						}
					}
				}

				// When tomcatInstanceId is 0, inbound activities are pruned: a copy is sorted by
				// StartDateTime, non-Voice entries are removed, and a Voice entry is removed if
				// its CampaignId equals that of the last entry kept. Only the last kept campaign
				// is compared, so only consecutive repeats go: sorted A(t1), A(t2), B(chat), B(t3)
				// keeps A(t1) and B(t3), while A, B, A keeps all three. List.Sort is not stable,
				// so on equal start times either entry may be the one kept.
				if ( tomcatInstanceId == 0 ) {
					List<InboundActivity> dialProjects = new List<InboundActivity> ( InboundActivities_ );
					dialProjects.Sort ( delegate ( InboundActivity first, InboundActivity second ) {
						return first.StartDateTime.CompareTo ( second.StartDateTime );
					} );
					string interruptedInbounds = null;

					for ( int i = 0; i < dialProjects.Count; i++ ) {
						// The first comparison is against null, which string.Equals reports as
						// false, so the earliest Voice entry is kept. After RemoveAt, i-- makes
						// the loop revisit the same index, which now holds the next entry.
						if ( dialProjects [ i ].CampaignId.Equals ( interruptedInbounds ) || dialProjects [ i ].Type != MediaType.Voice ) {
							dialProjects.RemoveAt ( i );
							i--;
						} else {
							interruptedInbounds = dialProjects [ i ].CampaignId;
						}
					}

					// Pruned entries were already filled above; the filtered array replaces
					// InboundActivities_, so the campaign links and the published field see only
					// the kept entries.
					InboundActivities_ = dialProjects.ToArray ( );
				}

				// Outbound activities are linked to rule scripts, time tables, locations, address
				// books, callback rules and dispositions; as with inbound, only active ones add
				// group keys, and only to the global list.
				for ( int i = 0; i < OutboundActivities_.Length; i++ ) {
					OutboundActivities_ [ i ].FillRuleScript (
						InboundResources_ );
					OutboundActivities_ [ i ].FillTimeTables (
						TimeTables_ );
					OutboundActivities_ [ i ].FillLocation (
						Locations_ );
					OutboundActivities_ [ i ].FillAddressBook (
						AddressBooks_ );
					OutboundActivities_ [ i ].FillCallbackRules (
						CallbackRules_ );
					OutboundActivities_ [ i ].FillEnvironmentDisposition (
						EnvironmentDispositions_ );

					if ( !string.IsNullOrEmpty (
						OutboundActivities_ [ i ].GroupKey ) ) {
						if ( !groups.Contains (
							OutboundActivities_ [ i ].GroupKey ) ) {
							if ( OutboundActivities_ [ i ].Active ) {
								groups.Add ( OutboundActivities_ [ i ].GroupKey );
							}
						}
					}
				}

				for ( int i = 0; i < AccountCodes_.Length; i++ ) {
					AccountCodes_ [ i ].FillPreprocessors ( Preprocessors_ );
				}

				// Same pruning for outbound activities when tomcatInstanceId is 0, but with no
				// media filter and a mode-dependent key: Blend entries compare and store
				// CampaignId plus "p", the others CampaignId alone. Sorted X Blend (t1), X Blend
				// (t2), X non-Blend (t3): the first stores "Xp", the second matches "Xp" and is
				// removed, the third compares "X" with "Xp", is kept and stores "X". A Blend run
				// and a non-Blend run of one campaign therefore both survive.
				if ( tomcatInstanceId == 0 ) {
					List<OutboundActivity> outboundActivities = new List<OutboundActivity> ( OutboundActivities_ );
					outboundActivities.Sort ( delegate ( OutboundActivity first, OutboundActivity second ) {
						return first.StartDateTime.CompareTo ( second.StartDateTime );
					} );
					string interruptedOutbounds = null;

					for ( int i = 0; i < outboundActivities.Count; i++ ) {
						if ( ( outboundActivities [ i ].Mode == DialingMode.Blend && ( outboundActivities [ i ].CampaignId + "p" ).Equals ( interruptedOutbounds ) )
							||
							( outboundActivities [ i ].Mode != DialingMode.Blend && outboundActivities [ i ].CampaignId.Equals ( interruptedOutbounds ) ) ) {
							outboundActivities.RemoveAt ( i );
							i--;
						} else {
							interruptedOutbounds
								= outboundActivities [ i ].Mode == DialingMode.Blend ?
									outboundActivities [ i ].CampaignId + "p" : outboundActivities [ i ].CampaignId;
						}
					}

					OutboundActivities_ = outboundActivities.ToArray ( );
				}

				// Skill group keys are gathered here for every skill, active or not, and this is
				// the only loop that fills the Skill entry in instanceKeys.
				instanceKeys.Add ( typeof ( Skill ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < Skills_.Length; i++ ) {
					if ( !string.IsNullOrEmpty ( Skills_ [ i ].GroupKey ) ) {
						if ( !groups.Contains ( Skills_ [ i ].GroupKey ) ) {
							groups.Add ( Skills_ [ i ].GroupKey );
						}

						if ( !instanceKeys [ typeof ( Skill ).ToString ( ) ].Contains (
							Skills_ [ i ].GroupKey ) ) {
							instanceKeys [ typeof ( Skill ).ToString ( ) ]
								.Add ( Skills_ [ i ].GroupKey );
						}
					}

					Skills_ [ i ].CreatorDescription
						= Description ( Skills_ [ i ].CreatorId
							, userDescriptions );
					Skills_ [ i ].LastModifiedByDescription
						= Description ( Skills_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				// A queue must be active and have a key to contribute to either groups or the
				// Queue entry.
				instanceKeys.Add ( typeof ( Queue ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < Queues_.Length; i++ ) {
					if ( !string.IsNullOrEmpty ( Queues_ [ i ].GroupKey )
						&& Queues_ [ i ].Active ) {
						if ( !groups.Contains ( Queues_ [ i ].GroupKey ) ) {
							groups.Add ( Queues_ [ i ].GroupKey );
						}

						if ( !instanceKeys [ typeof ( Queue ).ToString ( ) ].Contains (
							Queues_ [ i ].GroupKey ) ) {
							instanceKeys [ typeof ( Queue ).ToString ( ) ]
								.Add ( Queues_ [ i ].GroupKey );
						}
					}

					Queues_ [ i ].CreatorDescription
						= Description ( Queues_ [ i ].CreatorId
							, userDescriptions );
					Queues_ [ i ].LastModifiedByDescription
						= Description ( Queues_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				// Pauses likewise contribute keys only when active.
				instanceKeys.Add ( typeof ( Pause ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < Pauses_.Length; i++ ) {
					if ( !string.IsNullOrEmpty ( Pauses_ [ i ].GroupKey ) ) {
						if ( Pauses_ [ i ].Active ) {
							if ( !groups.Contains ( Pauses_ [ i ].GroupKey ) ) {
								groups.Add ( Pauses_ [ i ].GroupKey );
							}

							if ( !instanceKeys [ typeof ( Pause ).ToString ( ) ].Contains (
								Pauses_ [ i ].GroupKey ) ) {
								instanceKeys [ typeof ( Pause ).ToString ( ) ]
									.Add ( Pauses_ [ i ].GroupKey );
							}
						}
					}

					Pauses_ [ i ].CreatorDescription
						= Description ( Pauses_ [ i ].CreatorId
							, userDescriptions );
					Pauses_ [ i ].LastModifiedByDescription
						= Description ( Pauses_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				// Preprocessors_ supplies the keys stored under the Setting type name; the same
				// array is later published as Settings_11.
				instanceKeys.Add ( typeof ( Setting ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < Preprocessors_.Length; i++ ) {
					if ( !string.IsNullOrEmpty ( Preprocessors_ [ i ].GroupKey ) ) {
						if ( !groups.Contains ( Preprocessors_ [ i ].GroupKey ) ) {
							groups.Add ( Preprocessors_ [ i ].GroupKey );
						}

						if ( !instanceKeys [ typeof ( Setting ).ToString ( ) ].Contains (
							Preprocessors_ [ i ].GroupKey ) ) {
							instanceKeys [ typeof ( Setting ).ToString ( ) ]
								.Add ( Preprocessors_ [ i ].GroupKey );
						}
					}

					Preprocessors_ [ i ].CreatorDescription
						= Description ( Preprocessors_ [ i ].CreatorId
							, userDescriptions );
					Preprocessors_ [ i ].LastModifiedByDescription
						= Description ( Preprocessors_ [ i ].LastModifiedBy
							, userDescriptions );
				}


				instanceKeys.Add ( typeof ( Carrier ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < Carriers_.Length; i++ ) {
					if ( !string.IsNullOrEmpty ( Carriers_ [ i ].GroupKey ) ) {
						if ( !groups.Contains ( Carriers_ [ i ].GroupKey ) ) {
							groups.Add ( Carriers_ [ i ].GroupKey );
						}

						if ( !instanceKeys [ typeof ( Carrier ).ToString ( ) ].Contains (
							Carriers_ [ i ].GroupKey ) ) {
							instanceKeys [ typeof ( Carrier ).ToString ( ) ]
								.Add ( Carriers_ [ i ].GroupKey );
						}
					}

					Carriers_ [ i ].CreatorDescription
						= Description ( Carriers_ [ i ].CreatorId
							, userDescriptions );
					Carriers_ [ i ].LastModifiedByDescription
						= Description ( Carriers_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				instanceKeys.Add ( typeof ( NumberFormat ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < NumberFormats_.Length; i++ ) {
					if ( !string.IsNullOrEmpty ( NumberFormats_ [ i ].GroupKey ) ) {
						if ( !groups.Contains ( NumberFormats_ [ i ].GroupKey ) ) {
							groups.Add ( NumberFormats_ [ i ].GroupKey );
						}

						if ( !instanceKeys [ typeof ( NumberFormat ).ToString ( ) ].Contains (
							NumberFormats_ [ i ].GroupKey ) ) {
							instanceKeys [ typeof ( NumberFormat ).ToString ( ) ]
								.Add ( NumberFormats_ [ i ].GroupKey );
						}
					}

					NumberFormats_ [ i ].CreatorDescription
						= Description ( NumberFormats_ [ i ].CreatorId
							, userDescriptions );
					NumberFormats_ [ i ].LastModifiedByDescription
						= Description ( NumberFormats_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				// The AmdSettings, Preprocessor and Plugin entries are added with empty lists; the
				// loops over AccountCodes_, Preprocessors_ and Plugins_ that follow add their keys
				// only to the global groups list.
				instanceKeys.Add ( typeof ( AmdSettings ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < AccountCodes_.Length; i++ ) {
					if ( !string.IsNullOrEmpty ( AccountCodes_ [ i ].GroupKey ) ) {
						if ( !groups.Contains ( AccountCodes_ [ i ].GroupKey ) ) {
							groups.Add ( AccountCodes_ [ i ].GroupKey );
						}
					}

					AccountCodes_ [ i ].CreatorDescription
						= Description ( AccountCodes_ [ i ].CreatorId
							, userDescriptions );
					AccountCodes_ [ i ].LastModifiedByDescription
						= Description ( AccountCodes_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				instanceKeys.Add ( typeof ( Preprocessor ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < Preprocessors_.Length; i++ ) {
					if ( !string.IsNullOrEmpty ( Preprocessors_ [ i ].GroupKey ) ) {
						if ( !groups.Contains ( Preprocessors_ [ i ].GroupKey ) ) {
							groups.Add ( Preprocessors_ [ i ].GroupKey );
						}
					}

					Preprocessors_ [ i ].CreatorDescription
						= Description ( Preprocessors_ [ i ].CreatorId
							, userDescriptions );
					Preprocessors_ [ i ].LastModifiedByDescription
						= Description ( Preprocessors_ [ i ].LastModifiedBy
							, userDescriptions );
				}


				instanceKeys.Add ( typeof ( Plugin ).ToString ( )
					, new List<string> ( ) );

				for ( int i = 0; i < Plugins_.Length; i++ ) {
					if ( !string.IsNullOrEmpty ( Plugins_ [ i ].GroupKey ) ) {
						if ( !groups.Contains ( Plugins_ [ i ].GroupKey ) ) {
							groups.Add ( Plugins_ [ i ].GroupKey );
						}
					}

					Plugins_ [ i ].CreatorDescription
						= Description ( Plugins_ [ i ].CreatorId
							, userDescriptions );
					Plugins_ [ i ].LastModifiedByDescription
						= Description ( Plugins_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				// Index of qualifications by Id for the parent lookups below; Dictionary.Add
				// throws ArgumentException on a duplicate Id. Only active qualifications add group
				// keys.
				Dictionary<string, Qualification> qualificationsById
					= new Dictionary<string, Qualification> (
						Qualifications_.Length );

				for ( int i = 0; i < Qualifications_.Length; i++ ) {
					qualificationsById.Add ( Qualifications_ [ i ].Id
						, Qualifications_ [ i ] );

					if ( !string.IsNullOrEmpty (
						Qualifications_ [ i ].GroupKey ) ) {
						if ( !groups.Contains (
							Qualifications_ [ i ].GroupKey ) ) {
							if ( Qualifications_ [ i ].Active ) {
								groups.Add ( Qualifications_ [ i ].GroupKey );
							}
						}
					}

					Qualifications_ [ i ].CreatorDescription
						= Description ( Qualifications_ [ i ].CreatorId
							, userDescriptions );
					Qualifications_ [ i ].LastModifiedByDescription
						= Description ( Qualifications_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				for ( int i = 0; i < Skills_.Length; i++ ) {
					if ( !string.IsNullOrEmpty ( Skills_ [ i ].GroupKey ) ) {
						if ( !groups.Contains ( Skills_ [ i ].GroupKey ) ) {
							if ( Skills_ [ i ].Active ) {
								groups.Add ( Skills_ [ i ].GroupKey );
							}
						}
					}

					Skills_ [ i ].CreatorDescription
						= Description ( Skills_ [ i ].CreatorId
							, userDescriptions );
					Skills_ [ i ].LastModifiedByDescription
						= Description ( Skills_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				DateTime qualificationsStart
					= DateTime.Now;

				// Builds the qualification tree: each qualification with a non-empty Parent and no
				// parent link yet is linked to that parent and appended to the parent's m_Children
				// list, which is created on first use. Skipping qualifications that already have a
				// parent link means a child is appended to a parent's list at most once. A Parent
				// id absent from qualificationsById makes the indexer throw KeyNotFoundException.
				for ( int i = 0; i < Qualifications_.Length; i++ ) {
					if ( !string.IsNullOrEmpty (
						Qualifications_ [ i ].Parent )
						&& null == Qualifications_ [ i ].m_ParentQualification ) {
						Qualification parentQualification
							= qualificationsById [ Qualifications_ [ i ].Parent ];

						Qualifications_ [ i ].m_ParentQualification
							= parentQualification;

						if ( null == parentQualification.m_Children ) {
							parentQualification.m_Children = new List<Qualification> ( );
						}

						parentQualification.m_Children
							.Add ( Qualifications_ [ i ] );
					}
				}

				instanceKeys.Add ( typeof ( Campaign ).ToString ( )
					, new List<string> ( ) );

				// Each campaign's filter hook gets the calendars returned by
				// GetCalendarsInSecurityContext for the campaign Id. Campaigns are filled after
				// the inbound and outbound arrays were pruned and the qualification tree was
				// built; only active campaigns with a key add group keys.
				for ( int i = 0; i < Campaigns_.Length; i++ ) {
					Campaigns_ [ i ].FillFilterHook (
						GetCalendarsInSecurityContext (
							Campaigns_ [ i ].Id ) );

					if ( !string.IsNullOrEmpty (
						Campaigns_ [ i ].GroupKey ) ) {
						if ( Campaigns_ [ i ].Active ) {
							if ( !groups.Contains ( Campaigns_ [ i ].GroupKey ) ) {
								groups.Add ( Campaigns_ [ i ].GroupKey );
							}

							if ( !instanceKeys [ typeof ( Campaign ).ToString ( ) ]
								.Contains ( Campaigns_ [ i ].GroupKey ) ) {
								instanceKeys [ typeof ( Campaign ).ToString ( ) ]
									.Add ( Campaigns_ [ i ].GroupKey );
							}
						}
					}

					Campaigns_ [ i ].FillDialProjects (
						InboundActivities_ );
					Campaigns_ [ i ].FillOutboundActivities (
						OutboundActivities_ );

					Campaigns_ [ i ].FillScheduledCampaigns (
						ScheduledCampaigns_ );

					Campaigns_ [ i ].FillGoals (
						Goals_ );

					Campaigns_ [ i ].FillPlannings (
						Plannings_ );

					Campaigns_ [ i ].FillQualifications (
						Qualifications_ );

					Campaigns_ [ i ].CreatorDescription
						= Description ( Campaigns_ [ i ].CreatorId
							, userDescriptions );
					Campaigns_ [ i ].LastModifiedByDescription
						= Description ( Campaigns_ [ i ].LastModifiedBy
							, userDescriptions );
				}

				DateTime calendarsStart
					= DateTime.Now;

				// Calendar data is linked in order: Calendars_ from CalendarsDncPhones_, those
				// phones from CalendarsDncRelationships_, the relationships from Calendars_, and
				// only then are the trees in CalendarsDnc_ built from calendars and relationships
				// together.
				for ( int i = 0; i < Calendars_.Length; i++ ) {
					Calendars_ [ i ].FillDncDictionary (
						CalendarsDncPhones_ );
				}

				for ( int i = 0; i < CalendarsDncPhones_.Length; i++ ) {
					CalendarsDncPhones_ [ i ].FillCalendarRelationship (
						CalendarsDncRelationships_ );
				}

				for ( int i = 0; i < CalendarsDncRelationships_.Length; i++ ) {
					CalendarsDncRelationships_ [ i ].FillCalendar (
						Calendars_ );
				}

				for ( int i = 0; i < CalendarsDnc_.Length; i++ ) {
					CalendarsDnc_ [ i ].FillDncTree (
						Calendars_, CalendarsDncRelationships_ );
				}

				instanceKeys.Add ( typeof ( AppointmentsContext ).ToString ( )
					, new List<string> ( ) );

				// Appointments contexts are handled last among the object types so that
				// FillCampaign and FillLocations see campaigns and locations already linked.
				// Unlike campaigns, their filter hook comes from GetCalendarsInSecurityContext
				// called with string.Empty.
				for ( int i = 0; i < AppointmentsContexts_.Length; i++ ) {
					if ( !string.IsNullOrEmpty (
						AppointmentsContexts_ [ i ].GroupKey ) ) {
						if ( !groups.Contains (
							AppointmentsContexts_ [ i ].GroupKey ) ) {
							groups.Add ( AppointmentsContexts_ [ i ].GroupKey );
						}

						if ( !instanceKeys [ typeof ( AppointmentsContext ).ToString ( ) ].Contains (
							AppointmentsContexts_ [ i ].GroupKey ) ) {
							instanceKeys [ typeof ( AppointmentsContext ).ToString ( ) ]
								.Add ( AppointmentsContexts_ [ i ].GroupKey );
						}
					}

					AppointmentsContexts_ [ i ].CreatorDescription
						= Description ( AppointmentsContexts_ [ i ].CreatorId
							, userDescriptions );
					AppointmentsContexts_ [ i ].LastModifiedByDescription
						= Description ( AppointmentsContexts_ [ i ].LastModifiedBy
							, userDescriptions );

					AppointmentsContexts_ [ i ].FillSecurityContec (
						SecurityContexts_ );
					AppointmentsContexts_ [ i ].FillCreator (
						Users_ );

					AppointmentsContexts_ [ i ].FillFilterHook (
						GetCalendarsInSecurityContext (
							string.Empty ) );

					AppointmentsContexts_ [ i ].FillCampaign (
						Campaigns_ );

					AppointmentsContexts_ [ i ].FillLocations (
						Locations_ );

				}

				// Security contexts receive their teams only after teams were linked to
				// appointments contexts above.
				for ( int i = 0; i < SecurityContexts_.Length; i++ ) {
					SecurityContexts_ [ i ].FillTeams ( Teams_ );
				}
			}

			// These caches are cleared on every call, rebuild or not, so entries cached against
			// earlier data are dropped; UseTLS12 is also called each time.
			X_ext_HashtableCache.ClearAll ( );
			X_int_HashtableCache.ClearAll ( );
			PoolApplicationAccess_3.m_TemplatesCache.Clear ( );
			PoolApplicationAccess_3.m_ViewVariablesCache.Clear ( );
			PoolApplicationAccess_3.m_ReportVariablesCache.Clear ( );
			PoolApplicationAccess_3.m_CompilationCache.Clear ( );
			PoolApplicationAccess_3.emailMessageRoutingCache.Clear ( );
			PoolApplicationAccess_3.UseTLS12 ( );

			// A failure in the scheduled-campaign creation step is logged and swallowed, so it
			// does not stop the phone index or the publication below.
			try {
				bool scheduledCampaignsCreated =
					PoolApplicationAccess_7.HandleCampaignsCreationScheduler (
						ScheduledCampaigns_, Users_ );
			} catch ( Exception exc ) {
				Monitoring.Log ( exc.ToString ( ) );
			}

			// Maps each phone address to its phone, keyed by the output of s_NormalizeAddress when
			// that delegate is set and by the raw address otherwise. Phones with a null or empty
			// address are skipped, and when two addresses give the same key the phone earlier in
			// Phones_ wins.
			Dictionary<string, DataManager.Phone> normalizedPhones
				= new Dictionary<string, DataManager.Phone> ( );

			if ( null != s_NormalizeAddress ) {
				for ( int i = 0; i < Phones_.Length; i++ ) {
					if ( !string.IsNullOrEmpty ( Phones_ [ i ].Address ) ) {
						string normalizedAddress
							= s_NormalizeAddress ( Phones_ [ i ].Address );

						if ( !normalizedPhones.ContainsKey ( normalizedAddress ) ) {
							normalizedPhones.Add ( normalizedAddress
								, Phones_ [ i ] );
						}
					}
				}
			} else {
				for ( int i = 0; i < Phones_.Length; i++ ) {
					if ( !string.IsNullOrEmpty ( Phones_ [ i ].Address ) ) {
						if ( !normalizedPhones.ContainsKey ( Phones_ [ i ].Address ) ) {
							normalizedPhones.Add ( Phones_ [ i ].Address
								, Phones_ [ i ] );
						}
					}
				}
			}

			// The published appointments array is captured before the swap so
			// CheckAppointmentsContexts can compare the new array with the one it replaces.
			var previousAppointments = Appointments_11;

			// Every published field is replaced inside one writer-lock section with no timeout,
			// and the finally block releases the lock even if an assignment throws.
			m_lock_x.AcquireWriterLock ( Timeout.Infinite );

			try {
				m_Dncs
					= CalendarsDnc_;

				m_DncsPhones
					= CalendarsDncPhones_;

				Campaigns_11
					= Campaigns_;
				Skills_11
					= Skills_;
				Queues_11
					= Queues_;
				Pauses_11
					= Pauses_;
				Settings_11
					= Preprocessors_;
				Carriers_11
					= Carriers_;
				Phones_11
					= Phones_;
				NormalizedPhones_11
					= normalizedPhones;
				Planning_11
					= Plannings_;
				PlanningTimeSlots_11
					= PlanningTimeSlots_;
				Callbacks_11
					= CallbackRules_;
				AddressBooks_11
					= AddressBooks_;
				NumberFormats_11
					= NumberFormats_;
				Locations_11
					= Locations_;
				Resources_11
					= Resources_;
				AccountCodes_11
					= AccountCodes_;
				LocationsCosts_11
					= LocationsCosts_;
				Qualifications_11
					= Qualifications_;
				TimeTables_11
					= TimeTables_;
				InboundResources_11
					= InboundResources_;
				ResourcesCarriers_11
					= ResourcesCarriers_;
				InboundActivities_11
					= InboundActivities_;
				// The outbound array is published as a dictionary keyed by activity Id;
				// Dictionary.Add throws ArgumentException on a repeated Id, leaving the
				// assignments after this point undone while the lock is still released.
				OutboundActivities_11
					= new Dictionary<string, OutboundActivity> ( );

				foreach ( OutboundActivity activity
					in OutboundActivities_ ) {
					OutboundActivities_11.Add ( activity.Id, activity );
				}

				Prompts_11
					= Prompts_;
				AmdSettings_
					= AmdSettings_;
				// The same Preprocessors_ array is published under Settings_11, AmdPreprocessors_
				// and Preprocessors_11.
				AmdPreprocessors_
					= Preprocessors_;
				Preprocessors_11
					= Preprocessors_;
				Plugins_11
					= Plugins_;
				Appointments_11
					= AppointmentsContexts_;
				Goals_11
					= Goals_;

				// Groups_ and InstanceKeys_ receive whatever the branch above gathered; when no
				// rebuild ran, both are empty at this point.
				Groups_
					= groups.ToArray ( );
				InstanceKeys_
					= instanceKeys;

				// Recording the current id here means the next call skips the rebuild unless
				// Changed() reports new data or the id changes again.
				originalInstanceId
					= tomcatInstanceId;
			} finally {
				m_lock_x.ReleaseWriterLock ( );
			}

			// The comparison checks run after the lock is released; the IsPauseInQueue result is
			// turned into 1 or 0.
			int needPauseOrderChange
				= IsPauseInQueue ( Queues_, InboundActivities_ ) ? 1 : 0;

			bool needTeamOrderChange
				= CheckTeamsChanges (
					CalendarsDncRelationships_, m_Dncs );

			bool needTimeSlotsOrderChange
				= CheckPlanningTimeSlots ( Plannings_, Planning_11 );

			bool needQualifOrderChange
				= CheckQualifs ( AccountCodes_, Qualifications_ );

			CheckSelections ( Goals_, Goals_11 );

			bool needCampaignsOrderChange
				= CheckCampaigns ( Campaigns_11, Campaigns_ );

			bool needScheduledCampaignsOrderChange
				= CheckScheduledCampaigns ( ScheduledCampaigns_, ScheduledCampaigns_11 );

			bool needCampaignsFieldsOrderChange
				= CheckCampaignsFields ( Campaigns_, Campaigns_11 );

			bool needAgentsOrderChange
				= CheckAgents ( Users_, Users_11 );

			bool needLocationsOrderChange
				= CheckLocations ( Locations_, Locations_11 );

			bool needAddressBookOrderChange
				= CheckAddressBooks ( AddressBooks_, AddressBooks_11 );

			bool needCallbackOrderChange
				= CheckCallbacks ( CallbackRules_, Callbacks_11 );

			bool needPhonesOrderChange
				= CheckPhones ( Phones_, Phones_11 );

			bool needResourcesOrderChange
				= CheckResources ( ResourcesCarriers_, ResourcesCarriers_11 );

			bool needLocationCostOrderChange
				= CheckLocationsCosts ( LocationsCosts_, LocationsCosts_11 );

			// The three checks are joined with ||, so once one returns true the later ones are not
			// called.
			bool needInboundActivityChange
				= CheckInboundActivities ( InboundActivities_, InboundActivities_11 )
				|| CheckOutboundActivities ( OutboundActivities_, OutboundActivities_11 )
				|| CheckIncompleteSkillsInRuleScript ( InboundResources_ );

			bool needAppointmentContextsChange
				= CheckAppointmentsContexts ( AppointmentsContexts_, previousAppointments );

			// The event is raised only when the appointments check reports a change and a handler
			// is attached.
			if ( needAppointmentContextsChange && OnAppointmentChanged != null ) {
				OnAppointmentChanged ( );
			}

			Monitoring.Log ( string.Format (
					"Admin data {0} updated"
					, Cluster8 ) );
		}

		/// <summary>
		/// Worker loop for a ControlledThread: as long as thread.Wait(100) returns true, it calls
		/// m_x, when set, once per pass. The field is read again on each pass, so assigning or
		/// clearing m_x takes effect on the next iteration.
		/// </summary>
		private void Scheduler ( ControlledThread thread ) {
			while ( thread.Wait ( 100 ) ) {
				if ( m_x != null ) {
					m_x ( );
				}
			}
		}

		public void ContentUpdate ( string uploadPublicPath ) {

			int count = X_ext_HashtableServer.ExecuteCommand ( string.Format (
				"update prompts set Path = '{0}'+ Substring(Path, len('http://{0}/' + '{1}' + '/') + 1 , 1000 )  " +
				"where " +
				" LEFT(Path, len('http://{0}/' + '{1}' + '/')  ) = 'http://{0}/' + '{1}' + '/'",
				"{0}", ( uploadPublicPath ?? string.Empty ).Replace ( "'", "''" ) ) );
		}
	}
}
