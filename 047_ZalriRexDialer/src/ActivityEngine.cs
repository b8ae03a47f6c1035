/*
 * Tracks the live dials of one dialer activity and settles their outcomes. DialLocked,
 * DialUnlocked, AddContact and DialSearchMode put each placed contact into pendingDials under its
 * dial id, guarded by dlck. When DialingProgress reports a final state, DialingTerminated moves
 * the contact into previousCounted, guarded by pndlck, and adjusts the lines-in-use count and
 * performance counters. It may then redial the contact's next destination, and it writes the
 * outcome through ActContactsManager. Later callback, retry, qualification and termination
 * requests look the contact up by dial id in pendingDials first and previousCounted second. Clean
 * drops previousCounted entries once they are two hours old.
 */
using System;
using ZalriRex;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using ZalriRex.Dialer;
using ZalriRex.Dispatcher;
using ZalriRex.Tools.Collections;
using ZalriRex.Tools.Diagnostics;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections;
using System.Linq;
using System.Threading;
using ZalriRex.Tools;
using NullMonitoring = ZalriRex.ApplicationServer.Diagnostics.NullMonitoring;
using static ZalriRex.Dialer.AdminDialingGroup;

namespace ZalriRex.Dialer
{
	/// <summary>
	/// Per-activity dialing state. Both dial tables are SortedList instances, which are not
	/// thread-safe, so every read or write of them goes through dlck or pndlck.
	/// </summary>
	public class ActivityEngine : IDisposable
	{
		/// <summary>
		/// Performance counters stay null unless the constructor's Bind call fills them, so every
		/// use checks for null first.
		/// </summary>
		public PerformanceCounter UnlockedDialingCounter;

		public PerformanceCounter LockedDialingCounter;

		public PerformanceCounter LinesInUseCounter;

		private string remarks = string.Empty;

		private int initialProfit;

		/// <summary>
		/// Activity definition; Id, Media, Mode, Paused and the other pass-through properties all
		/// read from it.
		/// </summary>
		private DialerActivity Act;

		/// <summary>
		/// Built over this engine; its ContactNotReached picks the final disconnection reason,
		/// destination and contact id reported when a contact could not be reached.
		/// </summary>
		private DialerRules rules;

		/// <summary>
		/// Count of lines held by this activity's dials. Increment and decrement change it through
		/// Interlocked, gated by dialIds.
		/// </summary>
		private int linesInUse;

		/// <summary>
		/// Guards pendingDials. A thread holding the writer lock may also take the reader lock,
		/// which SetDialingStarted relies on when the dial methods call it under the writer lock.
		/// </summary>
		private ReaderWriterLock dlck = new ReaderWriterLock();

		/// <summary>
		/// Guards previousCounted. The shown code releases dlck before taking pndlck and never
		/// holds both at once.
		/// </summary>
		private ReaderWriterLock pndlck = new ReaderWriterLock();

		/// <summary>
		/// Set of dial ids that currently hold a line. TryAdd and TryRemove make counting
		/// idempotent: decrementing the same dial id twice lowers linesInUse only once.
		/// </summary>
		private ConcurrentDictionary<string, string> dialIds = new ConcurrentDictionary<string, string>();

		private ActContactsManager contactsManager;

		internal DialerEngine engine;

		/// <summary>
		/// Dial id to contact for dials still in progress. A contact redialed to another
		/// destination is added again under its new dial id.
		/// </summary>
		internal SortedList<string, Contact> pendingDials = new SortedList<string, Contact>();

		/// <summary>
		/// Dial id to contact for finished dials, so that late events such as qualifications,
		/// callbacks or agent hang-ups can still find the contact.
		/// </summary>
		internal SortedList<string, Contact> previousCounted = new SortedList<string, Contact>();

		/// <summary>
		/// Last time Clean ran its date-range callback check, which it limits to once every five
		/// minutes.
		/// </summary>
		private DateTime cleanupStamp = DateTime.MinValue;

		/// <summary>
		/// Last time DBAction reached the contacts manager, which it limits to once per
		/// DBActionDelay seconds.
		/// </summary>
		private DateTime dbactionStamp = DateTime.MinValue;

		/// <summary>
		/// Last time supervisor data was dispatched, which SystemDataRetrieve limits to once per
		/// SupInfoDelay seconds.
		/// </summary>
		private DateTime systemDataStamp = DateTime.MinValue;

		/// <summary>
		/// Time of the most recent SetWarning call. The warning text is shown for 60 seconds after
		/// it.
		/// </summary>
		private DateTime dialingStartForWaitingTime = DateTime.Now;

		/// <summary>
		/// Set by callers. Remarks reports stale data when more than 60 seconds pass without an
		/// update.
		/// </summary>
		private DateTime lastDialingGroupCheck = DateTime.MinValue;

		private DateTime capsBackoffUntil = DateTime.MinValue;

		/// <summary>
		/// Created lazily by the Monitoring getter when nothing has been assigned.
		/// </summary>
		private IMonitoring monitoring;

		/// <summary>
		/// Warning text already wrapped in markup with its time of day.
		/// </summary>
		private string warning;

		private int alertLevel;

		/// <summary>
		/// Raw text of the last warning, compared against the next one to skip re-dispatching the
		/// same warning.
		/// </summary>
		private string warningSaved;

		/// <summary>
		/// When the app-domain flag is set, the counters are bound to this instance under the
		/// activity id. A binding failure is only logged, and construction continues.
		/// </summary>
		public ActivityEngine(DialerActivity act, DBConnectionProperties connectionProperties, DialerEngine engine)
		{
			if ((AppDomain.CurrentDomain.GetData(global::A.KQ.A(3717)) as bool?) ?? false)
			{
				try
				{
					PerformanceCounters.DialerInstancesCounters.Bind(this, act.Id, true);
				}
				catch (Exception ex)
				{
					Monitoring.Log(ex.ToString(), global::A.KQ.A(6202));
				}
			}
			this.engine = engine;
			Act = act;
			// LinesInUseReset logs through the Monitoring getter, which creates the
			// NullMonitoring. That means the next lines hand a non-null monitor to the new
			// contacts manager.
			LinesInUseReset();
			contactsManager = new ActContactsManager(Act, connectionProperties, this);
			// This assigns the field directly, not the Monitoring setter, because the setter would
			// touch contactsManager, which is still null before the line above runs.
			contactsManager.Monitoring = monitoring;
			rules = new DialerRules(this);
		}

		public DateTime CapsBackoffUntil
		{
			get
			{
				return capsBackoffUntil;
			}
			set
			{
				capsBackoffUntil = value;
			}
		}

		public DateTime LastDialingGroupCheck
		{
			get
			{
				return lastDialingGroupCheck;
			}
			set
			{
				lastDialingGroupCheck = value;
			}
		}

		/// <summary>
		/// Sends the current remarks to the engine. Probability and congestion are scaled to
		/// integers by 10,000,000, so a probability of 0.42 goes out as 4,200,000. Any failure is
		/// swallowed.
		/// </summary>
		public void DispatchActivityRemarks()
		{
			try
			{
				engine.DispatchActivityRemarks(Act.Id, Remarks, (int)(10000000 * ConnectionProbability), (int)(10000000 * GetCongestionsPercentageMovingAverage()), AlertLevel);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Within 60 seconds of the previous warning, the remarks are dispatched only when the text
		/// changed. After 60 seconds they are always dispatched. For example, the same text at 0 s
		/// and again at 30 s sends once, but at 90 s it sends again. Every call restarts the
		/// 60-second window.
		/// </summary>
		public void SetWarning(string strWarning, bool notify)
		{
			bool dispatchNeeded = false;
			if ((DateTime.Now - dialingStartForWaitingTime).TotalSeconds < 60)
			{
				dispatchNeeded = strWarning != warningSaved;
			}
			else
			{
				dispatchNeeded = true;
			}
			dialingStartForWaitingTime = DateTime.Now;
			warningSaved = strWarning;
			// The time is formatted with hh, so it uses a 12-hour clock.
			warning = string.Format("<eb>{0}</eb> <ca>{1:hh:mm:ss}</ca>", strWarning, dialingStartForWaitingTime);
			// The non-short-circuit & evaluates both bools; dispatch happens only when the text is
			// new or stale and the caller asked to notify.
			if (dispatchNeeded & notify)
			{
				engine.DispatchActivityRemarks(Act.Id, Remarks, (int)(10000000f * GetConnectionProbability()), (int)(10000000 * GetCongestionsPercentageMovingAverage()), AlertLevel);
			}
		}

		public int AlertLevel
		{
			get
			{
				return alertLevel;
			}
			set
			{
				alertLevel = value;
			}
		}

		/// <summary>
		/// Returns the stored warning for 60 seconds after SetWarning, and an empty markup element
		/// after that.
		/// </summary>
		public string Warning
		{
			get
			{
				if ((DateTime.Now - dialingStartForWaitingTime).TotalSeconds < 60)
				{
					return warning;
				}
				return "<cb></cb>";
			}
		}

		/// <summary>
		/// Precedence is paused, then closed, then stale group data (no LastDialingGroupCheck
		/// update for over 60 seconds), then the current warning.
		/// </summary>
		public string Remarks
		{
			get
			{
				if (Act.Paused == PausedReason.Paused)
				{
					return "<ea>Activity paused</ea>";
				}
				if (Act.Paused == PausedReason.Closed)
				{
					return "<ea>Activity closed</ea>";
				}
				if ((DateTime.Now - LastDialingGroupCheck).TotalSeconds > 60)
				{
					return "<ea>Activity data not updated</ea> <ca>services not communicating</ca>";
				}
				return Warning;
			}
		}

		public double ConnectionProbability => GetConnectionProbability();

		public double CongestionRatio => GetCongestionsPercentageMovingAverage();

		/// <summary>
		/// Falls back to a NullMonitoring when nothing was assigned. Assigning a monitor also
		/// passes it to the contacts manager.
		/// </summary>
		public IMonitoring Monitoring
		{
			get
			{
				if (monitoring == null)
				{
					monitoring = new NullMonitoring();
					monitoring.LogLevel = (MonitoringLevel)(1 + 4 + 8);
				}
				return monitoring;
			}
			set
			{
				monitoring = value;
				contactsManager.Monitoring = value;
			}
		}

		/// <summary>
		/// The setter writes linesInUse directly and leaves dialIds untouched. When the app-domain
		/// flag is set, it mirrors the value into LinesInUseCounter and ignores counter errors.
		/// </summary>
		public int LinesInUse
		{
			get
			{
				return linesInUse;
			}
			set
			{
				linesInUse = value;
				if (((AppDomain.CurrentDomain.GetData(global::A.KQ.A(3717)) as bool?) ?? false) && LinesInUseCounter != null)
				{
					try
					{
						LinesInUseCounter.RawValue = linesInUse;
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Counts a line only the first time a dial id is seen. A repeated id is ignored, so
		/// progress events and redial paths cannot count the same dial twice.
		/// </summary>
		public void LinesInUseIncrement(string dialId)
		{
			if (dialIds.TryAdd(dialId, dialId))
			{
				int lines = Interlocked.Increment(ref linesInUse);
				Monitoring.Log(string.Format("+LinesInUse={0}  {1}  {2}", lines, Id, dialId), "P3");
			}
		}

		/// <summary>
		/// Releases a line only for a dial id that was counted. Unknown or already released ids
		/// leave the count unchanged.
		/// </summary>
		public void LinesInUseDecrement(string dialId)
		{
			if (dialIds.TryRemove(dialId, out var _))
			{
				int lines = Interlocked.Decrement(ref linesInUse);
				Monitoring.Log(string.Format("-LinesInUse={0}  {1}  {2}", lines, Id, dialId), "P3");
			}
		}

		/// <summary>
		/// Forgets every counted dial id and sets the count to zero without Interlocked. Any later
		/// decrement for an old id then does nothing.
		/// </summary>
		public void LinesInUseReset()
		{
			dialIds.Clear();
			linesInUse = 0;
			Monitoring.Log(string.Format("++++++++++ resetting LinesInUse=0 for {0}", Id), "P3");
		}

		/// <summary>
		/// Only succeeds when the admin check returns exactly true, so a false or null result
		/// returns false with nothing reset. On success it clears the congestion counter, zeroes
		/// AlertLevel and pushes fresh remarks.
		/// </summary>
		public bool CongestionsCounterReset(string userId)
		{
			if (engine.Admin.HasSupervisorFullRight(userId, engine.Admin.GetActivity(Id) as AdminObject) == true)
			{
				engine.DialerStats.ResetCongestionsCounter(Act.Id, Act.Media);
				AlertLevel = 0;
				engine.DispatchActivityRemarks(Act.Id, Remarks, (int)(10000000f * GetConnectionProbability()), (int)(10000000 * GetCongestionsPercentageMovingAverage()), AlertLevel);
				return true;
			}
			return false;
		}

		public int InitialProfit
		{
			get
			{
				return initialProfit;
			}
			set
			{
				initialProfit = value;
			}
		}

		public virtual string Id => Act.Id;

		public virtual MediaType Media => Act.Media;

		public virtual string QueueId => Act.QueueId;

		public virtual string Skills => Act.Skills;

		public virtual string Languages => Act.Languages;

		public string LocationId => Act.LocationId;

		public bool ProgressiveDialingNeeded(string skillsSignature)
		{
			return contactsManager.ProgressiveDialingNeeded(skillsSignature);
		}

		public ActContactsManager ContactsManager
		{
			get
			{
				return contactsManager;
			}
			set
			{
				contactsManager = value;
			}
		}

		/// <summary>
		/// Null while no engine is attached.
		/// </summary>
		public IDialerSettings Settings => engine?.DialerSettings;

		public bool IsInbound => Act.IsInbound;

		public bool IsActive => Act.Active;

		/// <summary>
		/// True for any non-zero paused reason, which includes Closed as well as Paused.
		/// </summary>
		public bool IsPaused => (int)Act.Paused != 0;

		public IActivity AdminActivity => engine.Admin.GetActivity(Id);

		/// <summary>
		/// Null when the admin layer has no activity for this Id; otherwise the campaign named by
		/// that activity.
		/// </summary>
		public Campaign AdminCampaign
		{
			get
			{
				if (!(AdminActivity is IActivity activity))
				{
					return null;
				}
				return engine.Admin.GetCampaign(activity.CampaignId);
			}
		}

		public string GlobalWorkflow => engine.Admin.GlobalWorkflow;

		public bool ContactProviderVerifiesBlackList => Act.ContactProviderVerifiesBlackList;

		/// <summary>
		/// Only outbound activities with a configured provider have one. Each access goes back
		/// through the domain's factory.
		/// </summary>
		public IBlackListProvider BlackListProvider
		{
			get
			{
				if (AdminActivity is OutboundActivity outboundActivity && outboundActivity.BlackListProvider != null)
				{
					return (engine.DomainSettings.Domain[global::A.KQ.A(4008)] as IBlackListFactory).GetBlackListProvider(outboundActivity.BlackListProvider);
				}
				return null;
			}
		}

		public bool IsAbleToCheckBlackList => BlackListProvider != null;

		/// <summary>
		/// Returns -1 for an empty destination or when no provider is available; otherwise it
		/// returns the provider's result. Unless the caller says the number is already global, it
		/// first tries to convert it with the campaign's number format. If conversion yields
		/// nothing, it logs and keeps the original. If conversion throws, the exception is
		/// swallowed and the check still runs on the original number.
		/// </summary>
		public int CheckBlackList(string destination, FieldMeanings numberType, DialingMode dialMode, IList<Tuple<FieldMeanings, object>> meaningfulFields, bool numberInGlobalFormat = false)
		{
			if (string.IsNullOrEmpty(destination))
			{
				return -1;
			}
			if (IsAbleToCheckBlackList)
			{
				try
				{
					if (!numberInGlobalFormat)
					{
						// This local deliberately shadows the engine field; it holds the
						// campaign's number-format engine.
						INumberFormatEngine engine = this.engine.Admin.GetNumberFormat(this.engine.Admin.GetCampaign(AdminActivity.CampaignId).NumberFormat).Engine;
						if (engine.CanConvertTo(GlobalFormatEngine.Engine))
						{
							string globalNumber = engine.ConvertTo(destination, GlobalFormatEngine.Engine);
							if (!string.IsNullOrEmpty(globalNumber))
							{
								destination = globalNumber;
							}
							else
							{
								Monitoring.Log($"Unable to convert {destination} from '{engine.Description}' to '{GlobalFormatEngine.Engine.Description}'", "P2");
							}
						}
					}
				}
				catch
				{
				}
				if (BlackListProvider != null)
				{
					return BlackListProvider.CheckNumber(destination, numberType, null, dialMode, meaningfulFields);
				}
			}
			return -1;
		}

		/// <summary>
		/// Registers a dial created outside this class. Setting DoNotDispatchDialingFinished stops
		/// the termination paths from sending DialingFinished for this contact. A duplicate dial id
		/// makes Add throw before anything else runs, and the exception is swallowed, so nothing is
		/// counted.
		/// </summary>
		public void AddContact(string dialid, Contact ctct, bool increment)
		{
			dlck.AcquireWriterLock(Timeout.Infinite);
			try
			{
				ctct.DialId = dialid;
				ctct.DoNotDispatchDialingFinished = true;
				pendingDials.Add(dialid, ctct);
				SetDialingStarted(dialid);
				// Only when the caller asks does the dial take a line and bump the locked or
				// unlocked counter at registration time.
				if (increment)
				{
					LinesInUseIncrement(dialid);
					IncrementLockedContactsLocked(ctct.LockId);
					ctct.State = ctct.State;
				}
			}
			catch
			{
			}
			finally
			{
				dlck.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Returns null when the dial id is not pending.
		/// </summary>
		public Contact GetContact(string dialId)
		{
			Contact @object = null;
			dlck.AcquireReaderLock(Timeout.Infinite);
			try
			{
				pendingDials.TryGetValue(dialId, out @object);
			}
			catch
			{
			}
			finally
			{
				dlck.ReleaseReaderLock();
			}
			return @object;
		}

		/// <summary>
		/// Returns null when the dial id is not among finished dials.
		/// </summary>
		public Contact GetPreviousContact(string dialId)
		{
			Contact @object = null;
			pndlck.AcquireReaderLock(Timeout.Infinite);
			try
			{
				previousCounted.TryGetValue(dialId, out @object);
			}
			catch
			{
			}
			finally
			{
				pndlck.ReleaseReaderLock();
			}
			return @object;
		}

		public void AddDialedDestination(string destination)
		{
		}

		/// <summary>
		/// These statistics are all keyed by this activity's id and media in the engine's
		/// DialerStats.
		/// </summary>
		public long StatAbandonsCounter => engine.DialerStats.ActGetAbandonsCounter(Act.Id, Act.Media);

		public long StatAgentsCounter => engine.DialerStats.ActGetAgentsCounter(Act.Id, Act.Media);

		public long StatAnsweringMachinesCounter => engine.DialerStats.ActGetAnsweringMachinesCounter(Act.Id, Act.Media);

		public long StatDialedCounter => engine.DialerStats.ActGetDialedCounter(Act.Id, Act.Media);

		public int GetAvgDialingDuration()
		{
			return engine.DialerStats.ActGetAvgDialingDuration(Act.Id, Act.Media);
		}

		public float GetAbandonRate(AbandonRateMode mode)
		{
			return engine.DialerStats.ActGetAbandonRate(Act.Id, Act.Media, mode);
		}

		public double GetCongestionsPercentageMovingAverage()
		{
			return engine.DialerStats.ActGetCongestionsPercentageMovingAverage(Act.Id, Act.Media);
		}

		public float GetConnectionProbability()
		{
			return engine.DialerStats.ActGetConnectionProbability(Act.Id, Act.Media);
		}

		/// <summary>
		/// Copies the pending contacts under the reader lock and filters the copy outside it. It
		/// keeps contacts of the given group that have a lock id and are dialing, progressing or
		/// have progress detected. Errors on single entries skip that entry.
		/// </summary>
		public List<Contact> LockedConnectedOrProgressingDetails(string dialGroup)
		{
			List<Contact> list = new List<Contact>();
			try
			{
				IList<Contact> pending = null;
				dlck.AcquireReaderLock(Timeout.Infinite);
				try
				{
					pending = new List<Contact>(pendingDials.Values);
				}
				catch
				{
				}
				finally
				{
					dlck.ReleaseReaderLock();
				}
				if (pending != null)
				{
					for (int i = 0; i < pending.Count; i++)
					{
						try
						{
							if (pending[i].DialGroup != null && pending[i].DialGroup == dialGroup && pending[i].LockId != null && (pending[i].State == DialingState.ProgressDetected || pending[i].State == DialingState.Dialing || pending[i].State == DialingState.Progressing))
							{
								list.Add(pending[i]);
							}
						}
						catch
						{
						}
					}
				}
			}
			catch
			{
			}
			return list;
		}

		/// <summary>
		/// Same filter as LockedConnectedOrProgressingDetails but returns only the count, so
		/// callers that need just the number avoid building a list.
		/// </summary>
		public int LockedConnectedOrProgressing(string dialGroup)
		{
			int count = 0;
			try
			{
				IList<Contact> list = null;
				dlck.AcquireReaderLock(Timeout.Infinite);
				try
				{
					list = new List<Contact>(pendingDials.Values);
				}
				catch
				{
				}
				finally
				{
					dlck.ReleaseReaderLock();
				}
				if (list != null)
				{
					for (int i = 0; i < list.Count; i++)
					{
						try
						{
							if (list[i].DialGroup != null && list[i].DialGroup == dialGroup && list[i].LockId != null && (list[i].State == DialingState.ProgressDetected || list[i].State == DialingState.Dialing || list[i].State == DialingState.Progressing))
							{
								count++;
							}
						}
						catch
						{
						}
					}
				}
			}
			catch
			{
			}
			return count;
		}

		/// <summary>
		/// Expected connections among unlocked dials (no lock id) of the group. Progress detected
		/// counts 1. Dialing or progressing adds the statistical connection probability for that
		/// contact's source, start, type, role and duration. It adds 1 instead when predictTime is
		/// negative or the probability is negative. Example: one detected plus two dialing at 0.3
		/// and 0.25 gives 1.55. Only the sign of predictTime is used here.
		/// </summary>
		public float PredictedConnected(string dialGroup, int predictTime)
		{
			float predicted = 0f;
			float probability = 0f;
			IList<Contact> list = null;
			dlck.AcquireReaderLock(Timeout.Infinite);
			try
			{
				list = new List<Contact>(pendingDials.Values);
			}
			catch
			{
			}
			finally
			{
				dlck.ReleaseReaderLock();
			}
			if (list == null)
			{
				return 0f;
			}
			for (int i = 0; i < list.Count; i++)
			{
				try
				{
					if (list[i].DialGroup == null || !(list[i].DialGroup == dialGroup) || list[i].LockId != null)
					{
						continue;
					}
					if (list[i].State == DialingState.ProgressDetected)
					{
						predicted += 1f;
					}
					else
					{
						if (list[i].State != DialingState.Dialing && list[i].State != DialingState.Progressing)
						{
							continue;
						}
						if (predictTime < 0)
						{
							predicted += 1f;
							continue;
						}
						try
						{
							probability = engine.DialerStats.ActGetConnectionProbability(list[i].ActivityId, list[i].Media, Act.GetContactDatasourceIndex(list[i].ContactListId), list[i].DialingStart, list[i].Type, list[i].Role, list[i].DialingDuration);
						}
						catch
						{
						}
						if (probability >= 0f)
						{
							predicted += probability;
						}
						else
						{
							predicted += 1f;
						}
					}
				}
				catch
				{
				}
			}
			return predicted;
		}

		/// <summary>
		/// Cancels up to count dials of the group, taken from a snapshot sorted by Contact's own
		/// ordering, walking from the last element. The walk stops entirely at the first contact
		/// that is not dialing or progressing, or that has dialed for less than
		/// MinimumDurationBeforeCancel. Cancelled contacts stay in pendingDials until their
		/// termination is reported.
		/// </summary>
		public void CancelDial(string dialGroup, int count)
		{
			Contact[] array = null;
			dlck.AcquireReaderLock(Timeout.Infinite);
			try
			{
				array = new Contact[pendingDials.Count];
				pendingDials.Values.CopyTo(array, 0);
			}
			catch
			{
			}
			finally
			{
				dlck.ReleaseReaderLock();
			}
			Array.Sort(array);
			for (int i = array.Length - 1; i >= 0 && count > 0; i--)
			{
				if (array[i] != null)
				{
					// This is a break, not a continue, so one young or finished contact at the end
					// of the order stops all further cancels, including those for other groups.
					if ((array[i].State != DialingState.Progressing && array[i].State != DialingState.Dialing) || array[i].DialingDuration < engine.DialerSettings.MinimumDurationBeforeCancel)
					{
						break;
					}
					if (array[i].DialGroup == dialGroup)
					{
						array[i].Cancel();
						count--;
					}
				}
			}
		}

		/// <summary>
		/// Registers a search-mode dial under its existing dial id without taking a line. The line
		/// is counted later, when DialingProgress reports Dialing for a search-mode contact.
		/// </summary>
		public void DialSearchMode(Contact ct)
		{
			dlck.AcquireWriterLock(Timeout.Infinite);
			try
			{
				pendingDials.Add(ct.DialId, ct);
			}
			catch
			{
			}
			finally
			{
				dlck.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Updates the unlocked counter for an empty lock id and the locked counter otherwise. It
		/// does nothing unless the app-domain flag is set, and counter errors are ignored.
		/// </summary>
		internal void IncrementLockedContactsLocked(string lockId)
		{
			if (!((AppDomain.CurrentDomain.GetData(global::A.KQ.A(3717)) as bool?) ?? false))
			{
				return;
			}
			try
			{
				if (string.IsNullOrEmpty(lockId))
				{
					if (UnlockedDialingCounter != null)
					{
						UnlockedDialingCounter.Increment();
					}
				}
				else if (LockedDialingCounter != null)
				{
					LockedDialingCounter.Increment();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Mirror of IncrementLockedContactsLocked and must be paired with it for the same lock id,
		/// or the two counters drift.
		/// </summary>
		internal void DecrementLockedContactsLocked(string lockId)
		{
			if (!((AppDomain.CurrentDomain.GetData(global::A.KQ.A(3717)) as bool?) ?? false))
			{
				return;
			}
			try
			{
				if (string.IsNullOrEmpty(lockId))
				{
					if (UnlockedDialingCounter != null)
					{
						UnlockedDialingCounter.Decrement();
					}
				}
				else if (LockedDialingCounter != null)
				{
					LockedDialingCounter.Decrement();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Dials one contact for an agent lock. It returns false when Dial gives no dial id. A
		/// reused dial id replaces the earlier pending entry instead of failing.
		/// </summary>
		public bool DialLocked(Contact ctct, string lockId, string currentDialId)
		{
			bool ghostOverride = false;
			// A DialingModeOverride of 2 is treated like progressive dialing: no line is counted
			// at dial time.
			if (ctct.ContactInformation != null && ctct.ContactInformation.DialingModeOverride == 2)
			{
				ghostOverride = true;
			}
			bool capsConstraintActivity;
			string dialId = ctct.Dial(Act.Mode == DialingMode.Progressive || ctct.SearchMode || ghostOverride, lockId, currentDialId, true, out capsConstraintActivity);
			if (dialId == null)
			{
				return false;
			}
			dlck.AcquireWriterLock(Timeout.Infinite);
			try
			{
				if (pendingDials.ContainsKey(dialId))
				{
					pendingDials[dialId] = ctct;
				}
				else
				{
					pendingDials.Add(dialId, ctct);
				}
			}
			catch
			{
			}
			finally
			{
				dlck.ReleaseWriterLock();
			}
			try
			{
				SetDialingStarted(dialId);
				// Progressive, search-mode and override dials do not take a line here. For
				// progressive and search mode the line is taken when DialingProgress reports
				// Dialing.
				if (Act.Mode != DialingMode.Progressive && !ctct.SearchMode && !ghostOverride)
				{
					LinesInUseIncrement(dialId);
					IncrementLockedContactsLocked(ctct.LockId);
				}
			}
			catch
			{
			}
			return true;
		}

		/// <summary>
		/// Returns the array unchanged, so the dial order is the one the contacts manager produced.
		/// </summary>
		public Contact[] ReorderUsingSkills(Contact[] originalContacts, List<List<AdminDialingGroupSkill>> lockedAgentsSkills)
		{
			return originalContacts;
		}

		/// <summary>
		/// Pairs fetched contacts with lock ids in order and returns the lock ids left unused. Each
		/// successful dial consumes the first remaining lock id; a refused dial keeps it for the
		/// next contact. Example: ids [A,B,C] with a successful contact and then a caps-refused one
		/// returns [B,C] with notDialedDueToCAPS 1.
		/// </summary>
		public string[] DialLocked(string dialGroup, string[] lockedIds, string skillSignature, List<List<AdminDialingGroupSkill>> lockedAgentsSkills, out int notDialedDueToCAPS)
		{
			List<string> list = new List<string>(lockedIds);
			notDialedDueToCAPS = 0;
			// Activity mode dials only non-targeted callbacks.
			if (Act.Mode == DialingMode.Activity)
			{
				Contact[] nonTargetedCallbacks = contactsManager.GetNonTargetedCallbacks(list.Count, skillSignature);
				nonTargetedCallbacks = ReorderUsingSkills(nonTargetedCallbacks, lockedAgentsSkills);
				for (int i = 0; i < nonTargetedCallbacks.Length && list.Count > 0; i++)
				{
					Contact contact = nonTargetedCallbacks[i];
					contact.DialGroup = dialGroup;
					if (contact.DialerClient == null)
					{
						contact.DialerClient = engine.Client;
					}
					string lockId = list[0];
					bool ghostOverride = false;
					if (contact.ContactInformation != null && contact.ContactInformation.DialingModeOverride == 2)
					{
						ghostOverride = true;
					}
					bool callCapsReached;
					string dialId = contact.Dial(ghostOverride, lockId, null, false, out callCapsReached);
					if (dialId != null)
					{
						list.RemoveAt(0);
						dlck.AcquireWriterLock(Timeout.Infinite);
						try
						{
							pendingDials.Add(dialId, contact);
							SetDialingStarted(dialId);
							if (!ghostOverride)
							{
								LinesInUseIncrement(dialId);
								IncrementLockedContactsLocked(contact.LockId);
							}
						}
						catch
						{
						}
						finally
						{
							dlck.ReleaseWriterLock();
						}
					}
					else if (callCapsReached)
					{
						notDialedDueToCAPS++;
					}
				}
				return list.ToArray();
			}
			// These modes try progressive contacts first and then ordinary next contacts with
			// whatever lock ids are still unused.
			if (Act.Mode == DialingMode.ActivityAndExtended || Act.Mode == DialingMode.Progressive || Act.Mode == DialingMode.Search)
			{
				Contact[] nextProgressiveContacts = contactsManager.GetNextProgressiveContacts(list.Count, skillSignature);
				nextProgressiveContacts = ReorderUsingSkills(nextProgressiveContacts, lockedAgentsSkills);
				for (int j = 0; j < nextProgressiveContacts.Length && list.Count > 0; j++)
				{
					Contact contact = nextProgressiveContacts[j];
					contact.DialGroup = dialGroup;
					if (contact.DialerClient == null)
					{
						contact.DialerClient = engine.Client;
					}
					string lockId = list[0];
					bool ghostOverride = false;
					if (contact.ContactInformation != null && contact.ContactInformation.DialingModeOverride == 2)
					{
						ghostOverride = true;
					}
					bool callCapsReached;
					string dialId = contact.Dial((Act.Mode == DialingMode.Progressive || Act.Mode == DialingMode.Search) || ghostOverride, lockId, null, false, out callCapsReached);
					if (dialId != null)
					{
						list.RemoveAt(0);
						// Removed together with the lock id on each success, so lockedAgentsSkills
						// must hold at least as many entries as this loop dials; the removal sits
						// outside the try block.
						lockedAgentsSkills.RemoveAt(0);
						dlck.AcquireWriterLock(Timeout.Infinite);
						try
						{
							pendingDials.Add(dialId, contact);
							SetDialingStarted(dialId);
							if (Act.Mode != DialingMode.Progressive && Act.Mode != DialingMode.Search && !ghostOverride)
							{
								LinesInUseIncrement(dialId);
								IncrementLockedContactsLocked(contact.LockId);
							}
						}
						catch
						{
						}
						finally
						{
							dlck.ReleaseWriterLock();
						}
					}
					else if (callCapsReached)
					{
						notDialedDueToCAPS++;
					}
				}
				nextProgressiveContacts = contactsManager.GetNextContacts(list.Count, skillSignature);
				nextProgressiveContacts = ReorderUsingSkills(nextProgressiveContacts, lockedAgentsSkills);
				for (int k = 0; k < nextProgressiveContacts.Length && list.Count > 0; k++)
				{
					Contact contact = nextProgressiveContacts[k];
					contact.DialGroup = dialGroup;
					if (contact.DialerClient == null)
					{
						contact.DialerClient = engine.Client;
					}
					string lockId = list[0];
					bool ghostOverride = false;
					if (contact.ContactInformation != null && contact.ContactInformation.DialingModeOverride == 2)
					{
						ghostOverride = true;
					}
					bool callCapsReached;
					string dialId = contact.Dial((Act.Mode == DialingMode.Progressive || Act.Mode == DialingMode.Search) || ghostOverride, lockId, null, false, out callCapsReached);
					if (dialId != null)
					{
						list.RemoveAt(0);
						dlck.AcquireWriterLock(Timeout.Infinite);
						try
						{
							pendingDials.Add(dialId, contact);
							SetDialingStarted(dialId);
							if (Act.Mode != DialingMode.Progressive && Act.Mode != DialingMode.Search && !ghostOverride)
							{
								LinesInUseIncrement(dialId);
								IncrementLockedContactsLocked(lockId);
							}
						}
						catch
						{
						}
						finally
						{
							dlck.ReleaseWriterLock();
						}
					}
					else if (callCapsReached)
					{
						notDialedDueToCAPS++;
					}
				}
				return list.ToArray();
			}
			// Every other mode takes progressive contacts only.
			Contact[] progressiveContacts = contactsManager.GetNextProgressiveContacts(list.Count, skillSignature);
			progressiveContacts = ReorderUsingSkills(progressiveContacts, lockedAgentsSkills);
			for (int l = 0; l < progressiveContacts.Length && list.Count > 0; l++)
			{
				Contact contact = progressiveContacts[l];
				contact.DialGroup = dialGroup;
				if (contact.DialerClient == null)
				{
					contact.DialerClient = engine.Client;
				}
				string lockId = list[0];
				bool ghostOverride = false;
				if (contact.ContactInformation != null && contact.ContactInformation.DialingModeOverride == 2)
				{
					ghostOverride = true;
				}
				bool callCapsReached;
				string dialId = contact.Dial((Act.Mode == DialingMode.Progressive || Act.Mode == DialingMode.Search) || ghostOverride, lockId, null, false, out callCapsReached);
				if (dialId != null)
				{
					list.RemoveAt(0);
					dlck.AcquireWriterLock(Timeout.Infinite);
					try
					{
						pendingDials.Add(dialId, contact);
						SetDialingStarted(dialId);
						if (Act.Mode != DialingMode.Progressive && Act.Mode != DialingMode.Search && !ghostOverride)
						{
							LinesInUseIncrement(dialId);
							IncrementLockedContactsLocked(lockId);
						}
					}
					catch
					{
					}
					finally
					{
						dlck.ReleaseWriterLock();
					}
				}
				else if (callCapsReached)
				{
					notDialedDueToCAPS++;
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Returns how many of toDial were left unplaced. toDial drops for every contact tried,
		/// even when Dial refuses it. Example: toDial 5 with 3 contacts returned gives 2.
		/// </summary>
		public int DialUnlocked(string dialGroup, int toDial, float abandonProximity, string skillsSignature, out int notDialedDueToCAPS)
		{
			notDialedDueToCAPS = 0;
			Contact[] nextContacts = contactsManager.GetNextContacts(toDial, skillsSignature);
			foreach (Contact contact in nextContacts)
			{
				if (toDial <= 0)
				{
					break;
				}
				contact.AbandonProximity = abandonProximity;
				contact.DialGroup = dialGroup;
				if (contact.DialerClient == null)
				{
					contact.DialerClient = engine.Client;
				}
				toDial--;
				bool callCapsReached;
				// This overload takes no lock id; the dial is unlocked and not tied to an agent.
				string dialId = contact.Dial(Act.Mode == DialingMode.Progressive || Act.Mode == DialingMode.Search, false, out callCapsReached);
				dlck.AcquireWriterLock(Timeout.Infinite);
				try
				{
					pendingDials.Add(dialId, contact);
					if (Act.Mode != DialingMode.Progressive && Act.Mode != DialingMode.Search)
					{
						LinesInUseIncrement(dialId);
						IncrementLockedContactsLocked(contact.LockId);
					}
				}
				catch
				{
				}
				finally
				{
					dlck.ReleaseWriterLock();
				}
				if (callCapsReached)
				{
					notDialedDueToCAPS++;
				}
			}
			return toDial;
		}

		/// <summary>
		/// Returns null while fewer than DBActionDelay seconds have passed since the last run;
		/// otherwise it returns the contacts manager's result and restarts the wait.
		/// </summary>
		public IDictionary<string, int> DBAction()
		{
			DateTime now = DateTime.Now;
			if (now.Subtract(dbactionStamp).TotalSeconds >= engine.DialerSettings.DBActionDelay)
			{
				dbactionStamp = now;
				return ContactsManager.DBAction();
			}
			return null;
		}

		/// <summary>
		/// Memory cleanup runs on every call. The outbound date-range callback check runs at most
		/// every five minutes, in batches of 50.
		/// </summary>
		public void Clean()
		{
			contactsManager.MemoryCleanup();
			DateTime now = DateTime.Now;
			if (now.Subtract(cleanupStamp).TotalMinutes >= 5.0)
			{
				cleanupStamp = now;
				if (!Act.IsInbound && engine.DateRangeExitedCallbackcheckNeeded(Act.CampaignId))
				{
					contactsManager.CheckDateRangeExitedCallbacks(50);
				}
			}
			// Pruning holds pndlck for at most about 500 ms per call, so a large backlog is
			// cleared over several calls. Entries whose dialing began two or more hours ago are
			// removed.
			pndlck.AcquireWriterLock(Timeout.Infinite);
			try
			{
				now = DateTime.Now;
				for (int i = 0; i < previousCounted.Count && DateTime.Now.Subtract(now).TotalMilliseconds < 500.0; i++)
				{
					if (now.Subtract(previousCounted.Values[i].DialingStart).TotalHours >= 2.0)
					{
						previousCounted.RemoveAt(i);
						// Stepping back after RemoveAt keeps the index on the element that moved
						// into the freed slot.
						i--;
					}
				}
			}
			finally
			{
				pndlck.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Remarks are dispatched on every call. Supervisor data waits SupInfoDelay seconds, or ten
		/// times that while paused; a delay of 5 becomes 50. Failures while building or sending
		/// supervisor data are logged.
		/// </summary>
		public void SystemDataRetrieve()
		{
			DateTime now = DateTime.Now;
			try
			{
				engine.DispatchActivityRemarks(Act.Id, Remarks, (int)(10000000 * ConnectionProbability), (int)(10000000 * CongestionRatio), AlertLevel);
			}
			catch
			{
			}
			try
			{
				if (now.Subtract(systemDataStamp).TotalSeconds >= (double)engine.DialerSettings.SupInfoDelay * (((int)Act.Paused != 0) ? 10.0 : 1.0))
				{
					systemDataStamp = now;
					SystemDataInformation sdi = contactsManager.GetSystemDataInformation();
					sdi.ActivityId = Act.Id;
					sdi.CampaignId = Act.CampaignId;
					engine.DispatchSupInfo(sdi);
				}
			}
			catch (Exception e)
			{
				Monitoring.Log(e, global::A.KQ.A(4249), MonitoringLevel.Information);
			}
		}

		/// <summary>
		/// Timer callback for a congestion delay. The payload holds the contact and the reason,
		/// which is DueToNoMoreLinesAvailable, so DialingTerminated takes its redial path.
		/// </summary>
		private void ActivityDialingContactActiveDelayTimerTimeout(object data)
		{
			object[] array = data as object[];
			DialingTerminated(array[0] as Contact, (DialDisconnectionReason)array[1], null);
		}

		private void LogLinesInUseNegative(string reason)
		{
			if (LinesInUse < 0)
			{
				Monitoring.Log($"LinesInUse is negative reason=[{reason}]", "P2");
			}
		}

		/// <summary>
		/// Final step for a contact that got no further dial. When the flag is true, the rules
		/// choose the reason, destination and reporting contact id, and the status is stored, with
		/// a dial history except for not-a-prospect, progressive, search-mode or manipulation
		/// outcomes. When it is false, the status write is skipped and the last dial id reports the
		/// result. Either way DialingFinished goes out per dial id unless suppressed, and the agent
		/// lock is released.
		/// </summary>
		private void HandleNotAbleToReach(Contact contact, bool linesInUseDecrement)
		{
			string cid;
			if (linesInUseDecrement)
			{
				int toDial = 0;
				string dialHistory = null;
				DialerRules.DialDisconnectionDestinationPair dialDisconnectionDestinationPair = rules.ContactNotReached(contact);
				DialDisconnectionReason dialDisconnectionReason = dialDisconnectionDestinationPair.DisconectReason;
				string originator = null;
				if (contact.ContactInformation != null)
				{
					originator = contact.ContactInformation.Originator;
				}
				if (dialDisconnectionReason != DialDisconnectionReason.NotAProspect && Act.Mode != DialingMode.Progressive && !contact.SearchMode && dialDisconnectionReason != DialDisconnectionReason.DueToContactsManipulation)
				{
					toDial += contact.DialIds.Length;
					List<string> list = new List<string>();
					for (int i = 0; i < contact.DestinationsDialed.Length; i++)
					{
						// History entries are the sortable "s" timestamp, "$ " and the
						// destination, joined by ", " in dial order.
						list.Add(contact.DialTimeStamps[i].ToString("s") + "$ " + contact.DestinationsDialed[i]);
					}
					dialHistory = string.Join(", ", list);
				}
				contactsManager.SetContactDialingStatus(contact.ContactListId, contact.ContactId, contact.ActivityId, contact.DialId, dialDisconnectionReason, dialDisconnectionDestinationPair.Destination, originator, 0, 0, toDial, dialHistory);
				cid = dialDisconnectionDestinationPair.ContactId;
			}
			else
			{
				string[] dialIds = contact.DialIds;
				cid = ((dialIds.Length == 0) ? contact.DialId : dialIds[dialIds.Length - 1]);
			}
			string[] contactDialIds = contact.DialIds;
			foreach (string dialId in contactDialIds)
			{
				if (!contact.DoNotDispatchDialingFinished)
				{
					contact.DialerClient.DispatchDialingFinished(dialId, cid);
				}
			}
			engine.UnlockAgent(contact.LockId, true);
		}

		/// <summary>
		/// Settles a finished dial: drops it from pendingDials, keeps it in previousCounted,
		/// releases lines and counters according to the reason, then either redials, records the
		/// status, or both. A dial id not found pending is logged and still processed.
		/// </summary>
		public void DialingTerminated(Contact contact, DialDisconnectionReason reason, string relatedAgent)
		{
			int toDial = 0;
			string dialHistory = null;
			Monitoring.Log(string.Format("DialingTerminated for contact {0}, reason {1}", contact.ContactId, reason), "P2");
			// Callback contacts do not get the dial result recorded on the contact.
			if (!contact.ContactReasonIsCallback)
			{
				contact.DialResult(reason);
			}
			switch (reason)
			{
			// No line was available for the dial. The contact's destinations are retried right
			// away.
			case DialDisconnectionReason.DueToNoMoreLinesAvailable:
			{
				bool wasPending = false;
				dlck.AcquireWriterLock(Timeout.Infinite);
				try
				{
					wasPending = pendingDials.Remove(contact.DialId);
					if (wasPending)
					{
						// A line is released when progress had started, or when the mode counts
						// lines at dial time. Progressive and search dials without progress had
						// not taken one yet.
						if (contact.ProgressStart != DateTime.MaxValue || (Act.Mode != DialingMode.Progressive && !contact.SearchMode))
						{
							LinesInUseDecrement(contact.DialId);
						}
						try
						{
							LogLinesInUseNegative(string.Format("DueToNoMoreLinesAvail cid={0}", contact.DialId));
						}
						catch
						{
						}
						if (contact.ProgressStart != DateTime.MaxValue)
						{
							DecrementLockedContactsLocked(contact.LockId);
						}
					}
				}
				catch
				{
				}
				finally
				{
					dlck.ReleaseWriterLock();
				}
				if (!wasPending)
				{
					Monitoring.Log(string.Format("Ignored dialid not found: {0}", contact.DialId), Id, MonitoringLevel.Warning);
				}
				else
				{
					pndlck.AcquireWriterLock(Timeout.Infinite);
					try
					{
						if (previousCounted.ContainsKey(contact.DialId))
						{
							previousCounted[contact.DialId] = contact;
						}
						else
						{
							previousCounted.Add(contact.DialId, contact);
						}
					}
					catch
					{
					}
					finally
					{
						pndlck.ReleaseWriterLock();
					}
				}
				string lastDestination = null;
				try
				{
					lastDestination = contact.DestinationsDialed[contact.DestinationsDialed.Length - 1];
				}
				catch
				{
				}
				if (lastDestination == null)
				{
					// The last destination is reset so it can be tried again, since congestion
					// says nothing about the number itself.
					contact.ResetLastDestination();
				}
				else
				{
					contact.ResetLastDestination(lastDestination);
				}
				Contact.DialRefusal dialRefusal = Contact.DialRefusal.None;
				int triedDestinationsCount = contact.TriedDestinationsCount;
				// Returns on the first successful redial, leaving the contact pending under its
				// new dial id. It keeps looping only while each refusal is a blacklist hit that
				// consumed another destination. Any other refusal, or no progress in
				// TriedDestinationsCount, stops the loop.
				while (contact.HasDestination)
				{
					if (contact.DialerClient == null)
					{
						contact.DialerClient = engine.Client;
					}
					bool callCapsReached;
					string newDialId = contact.Dial(false, contact.LockId, null, true, out callCapsReached);
					if (newDialId != null)
					{
						dlck.AcquireWriterLock(Timeout.Infinite);
						try
						{
							pendingDials.Add(newDialId, contact);
							SetDialingStarted(newDialId);
							if (Act.Mode != DialingMode.Progressive && !contact.SearchMode)
							{
								LinesInUseIncrement(newDialId);
								IncrementLockedContactsLocked(contact.LockId);
							}
						}
						catch
						{
						}
						finally
						{
							dlck.ReleaseWriterLock();
						}
						return;
					}
					dialRefusal = contact.LastRefusal;
					if (dialRefusal != Contact.DialRefusal.BlackListed || contact.TriedDestinationsCount <= triedDestinationsCount)
					{
						break;
					}
					triedDestinationsCount = contact.TriedDestinationsCount;
				}
				// A final blacklist refusal skips the status write in HandleNotAbleToReach and
				// reports with the last dial id.
				HandleNotAbleToReach(contact, dialRefusal != Contact.DialRefusal.BlackListed);
				break;
			}
			// A hang-up always releases the line and the counter for a pending dial, whatever the
			// mode.
			case DialDisconnectionReason.HungUp:
			case DialDisconnectionReason.DueToContactsManipulation:
			{
				bool wasPending = false;
				dlck.AcquireWriterLock(Timeout.Infinite);
				try
				{
					wasPending = pendingDials.Remove(contact.DialId);
					if (wasPending)
					{
						LinesInUseDecrement(contact.DialId);
						try
						{
							LogLinesInUseNegative(string.Format("HungUp||DueToContactManip cid={0}", contact.DialId));
						}
						catch
						{
						}
						DecrementLockedContactsLocked(contact.LockId);
					}
				}
				catch
				{
				}
				finally
				{
					dlck.ReleaseWriterLock();
				}
				if (!wasPending)
				{
					Monitoring.Log(string.Format("Ignored dialid not found: {0}", contact.DialId), Id, MonitoringLevel.Warning);
				}
				else
				{
					pndlck.AcquireWriterLock(Timeout.Infinite);
					try
					{
						if (previousCounted.ContainsKey(contact.DialId))
						{
							previousCounted[contact.DialId] = contact;
						}
						else
						{
							previousCounted.Add(contact.DialId, contact);
						}
					}
					catch
					{
					}
					finally
					{
						pndlck.ReleaseWriterLock();
					}
				}
				DialerRules.DialDisconnectionDestinationPair dialDisconnectionDestinationPair = rules.ContactNotReached(contact);
				var destinationPair = dialDisconnectionDestinationPair;
				DialDisconnectionReason disconectReason = dialDisconnectionDestinationPair.DisconectReason;
				engine.UnlockAgent(contact.LockId, true);
				string originator = null;
				if (contact.ContactInformation != null)
				{
					originator = contact.ContactInformation.Originator;
				}
				// The dial count and history are sent only when the rules did not settle on
				// contacts manipulation.
				if (disconectReason != DialDisconnectionReason.DueToContactsManipulation)
				{
					toDial += contact.DialIds.Length;
					List<string> historyEntries = new List<string>();
					for (int i = 0; i < contact.DestinationsDialed.Length; i++)
					{
						historyEntries.Add(contact.DialTimeStamps[i].ToString("s") + "$ " + contact.DestinationsDialed[i]);
					}
					dialHistory = string.Join(", ", historyEntries);
				}
				contactsManager.SetContactDialingStatus(contact.ContactListId, contact.ContactId, contact.ActivityId, contact.DialId, disconectReason, destinationPair.Destination, originator, 0, 0, toDial, dialHistory);
				string[] dialIds = contact.DialIds;
				foreach (string dialId in dialIds)
				{
					if (!contact.DoNotDispatchDialingFinished)
					{
						contact.DialerClient.DispatchDialingFinished(dialId, destinationPair.ContactId);
					}
				}
				break;
			}
			// Connected calls arrive here as NotAProspect, with the answering agent passed as
			// relatedAgent.
			case DialDisconnectionReason.NotAProspect:
			case DialDisconnectionReason.WrongNumber:
			case DialDisconnectionReason.DoNotCall:
			{
				bool wasPending = false;
				// For modes that count lines at dial time, the dial-request count and the
				// destination history are pushed onto the dispatcher item for this dial id.
				if (Act.Mode != DialingMode.Progressive && !contact.SearchMode)
				{
					try
					{
						List<string> list = new List<string>();
						for (int i = 0; i < contact.DestinationsDialed.Length; i++)
						{
							list.Add(contact.DialTimeStamps[i].ToString("s") + "$ " + contact.DestinationsDialed[i]);
						}
						engine.m_MainDispatcher.SetItemData(DispatcherItemTypes.Activity, contact.DialId, new string[2] { "DialingRequsetCount", "DestinationsDialed" }, new object[2] { contact.DialIds.Length, string.Join(", ", list) });
					}
					catch
					{
					}
				}
				dlck.AcquireWriterLock(Timeout.Infinite);
				try
				{
					wasPending = pendingDials.Remove(contact.DialId);
					// NotAProspect keeps its line, because the call is still with an agent.
					// HandleLinesInUseAfterAgent releases it when Undialed later arrives for that
					// connected contact.
					if (wasPending && reason != DialDisconnectionReason.NotAProspect)
					{
						LinesInUseDecrement(contact.DialId);
						try
						{
							LogLinesInUseNegative(string.Format("DueToNotAProspect|Wrong|DoNotCall={0}  cid={1}", reason, contact.DialId));
						}
						catch
						{
						}
					}
					if (wasPending)
					{
						DecrementLockedContactsLocked(contact.LockId);
					}
				}
				catch
				{
				}
				finally
				{
					dlck.ReleaseWriterLock();
				}
				if (!wasPending)
				{
					Monitoring.Log(string.Format("Ignored dialid not found: {0}", contact.DialId), Id, MonitoringLevel.Warning);
				}
				else
				{
					pndlck.AcquireWriterLock(Timeout.Infinite);
					try
					{
						if (previousCounted.ContainsKey(contact.DialId))
						{
							previousCounted[contact.DialId] = contact;
						}
						else
						{
							previousCounted.Add(contact.DialId, contact);
						}
					}
					catch
					{
					}
					finally
					{
						pndlck.ReleaseWriterLock();
					}
				}
				switch (reason)
				{
				case DialDisconnectionReason.WrongNumber:
					if (!contact.ContactReasonIsCallback)
					{
						// The rules are consulted here for their effect only; their result is not
						// used in this branch.
						rules.ContactNotReached(contact);
					}
					break;
				case DialDisconnectionReason.NotAProspect:
					SuggestDoNotRetry(contact.ContactListId, contact.ContactId, contact.DialId, ContactState.NotAProspect, relatedAgent, true);
					break;
				case DialDisconnectionReason.DoNotCall:
					SuggestDoNotRetry(contact.ContactListId, contact.ContactId, contact.DialId, ContactState.DoNotCall, null, true);
					break;
				}
				// Only WrongNumber passes true when releasing the agent lock.
				engine.UnlockAgent(contact.LockId, reason == DialDisconnectionReason.WrongNumber);
				string[] array = contact.DestinationsDialed;
				string lastDestination = null;
				try
				{
					if (array.Length != 0)
					{
						lastDestination = array[array.Length - 1];
					}
				}
				catch
				{
				}
				string originator = null;
				if (contact.ContactInformation != null)
				{
					originator = contact.ContactInformation.Originator;
				}
				// For non-callbacks the two integer flags are 1 only for NotAProspect; callbacks
				// always send 1 and 1. The destination is the last one dialed, or the contact's
				// Destination when none was recorded.
				if (!contact.ContactReasonIsCallback)
				{
					contactsManager.SetContactDialingStatus(contact.ContactListId, contact.ContactId, contact.ActivityId, contact.DialId, reason, (lastDestination == null) ? contact.Destination : lastDestination, originator, (reason == DialDisconnectionReason.NotAProspect) ? 1 : 0, (reason == DialDisconnectionReason.NotAProspect) ? 1 : 0, 0, null);
				}
				else
				{
					contactsManager.SetContactDialingStatus(contact.ContactListId, contact.ContactId, contact.ActivityId, contact.DialId, reason, (lastDestination == null) ? contact.Destination : lastDestination, originator, 1, 1, 0, null);
				}
				string[] dialIds = contact.DialIds;
				foreach (string dialId in dialIds)
				{
					if (!contact.DoNotDispatchDialingFinished)
					{
						contact.DialerClient.DispatchDialingFinished(dialId, contact.DialId);
					}
				}
				break;
			}
			// Every other reason is handled here. Line and counter release follow the same rule as
			// the congestion case.
			default:
			{
				bool wasPending = false;
				dlck.AcquireWriterLock(Timeout.Infinite);
				try
				{
					wasPending = pendingDials.Remove(contact.DialId);
					if (wasPending)
					{
						if (contact.ProgressStart != DateTime.MaxValue || (Act.Mode != DialingMode.Progressive && !contact.SearchMode))
						{
							LinesInUseDecrement(contact.DialId);
						}
						try
						{
							LogLinesInUseNegative(string.Format("DueToNotAProspect|Wrong|DoNotCall={0}  cid={1}", reason, contact.DialId));
						}
						catch
						{
						}
						if (contact.ProgressStart != DateTime.MaxValue)
						{
							DecrementLockedContactsLocked(contact.LockId);
						}
					}
				}
				catch
				{
				}
				finally
				{
					dlck.ReleaseWriterLock();
				}
				if (!wasPending)
				{
					Monitoring.Log(string.Format("Ignored dialid not found: {0}", contact.DialId), Id, MonitoringLevel.Warning);
				}
				else
				{
					pndlck.AcquireWriterLock(Timeout.Infinite);
					try
					{
						if (previousCounted.ContainsKey(contact.DialId))
						{
							previousCounted[contact.DialId] = contact;
						}
						else
						{
							previousCounted.Add(contact.DialId, contact);
						}
					}
					catch
					{
					}
					finally
					{
						pndlck.ReleaseWriterLock();
					}
				}
				Contact.DialRefusal dialRefusal = Contact.DialRefusal.None;
				int triedDestinationsCount = contact.TriedDestinationsCount;
				// Remaining destinations are redialed only for non-callback, non-cancelled
				// contacts outside search and progressive modes, and only when DialAttempsRules is
				// 0. The state goes back to Undialed before each try. The loop ends the same way
				// as the congestion redial loop.
				if (!contact.ContactReasonIsCallback && !contact.Cancelled)
				{
					contact.ContactInformation.TargetDestination = null;
					while (contact.HasDestination && !contact.SearchMode && Act.Mode != DialingMode.Progressive && Act.DialAttempsRules == 0)
					{
						contact.State = DialingState.Undialed;
						if (contact.DialerClient == null)
						{
							contact.DialerClient = engine.Client;
						}
						bool callCapsReached;
						string newDialId = contact.Dial(false, contact.LockId, null, true, out callCapsReached);
						if (newDialId != null)
						{
							dlck.AcquireWriterLock(Timeout.Infinite);
							try
							{
								pendingDials.Add(newDialId, contact);
								SetDialingStarted(newDialId);
								if (Act.Mode != DialingMode.Progressive && !contact.SearchMode)
								{
									LinesInUseIncrement(newDialId);
									IncrementLockedContactsLocked(contact.LockId);
								}
							}
							catch
							{
							}
							finally
							{
								dlck.ReleaseWriterLock();
							}
							return;
						}
						dialRefusal = contact.LastRefusal;
						if (dialRefusal != Contact.DialRefusal.BlackListed || contact.TriedDestinationsCount <= triedDestinationsCount)
						{
							break;
						}
						triedDestinationsCount = contact.TriedDestinationsCount;
					}
				}
				HandleNotAbleToReach(contact, dialRefusal != Contact.DialRefusal.BlackListed);
				break;
			}
			}
		}

		/// <summary>
		/// Applies a state change reported for a pending dial and sets the reporting client on the
		/// contact. Unknown dial ids are only logged, so events for dials that have already
		/// finished are ignored here.
		/// </summary>
		public void DialingProgress(string dialId, DialerEngine.DialerClient client, DialingState state, DialDisconnectionReason reason, string relatedAgent)
		{
			Contact contact = null;
			dlck.AcquireReaderLock(Timeout.Infinite);
			try
			{
				pendingDials.TryGetValue(dialId, out contact);
			}
			catch
			{
			}
			finally
			{
				dlck.ReleaseReaderLock();
			}
			if (contact != null)
			{
				contact.DialerClient = client;
				switch (state)
				{
				case DialingState.Undialed:
					// Undialed after progress was detected counts as a hang-up, unless the reason
					// asks to resend the contact.
					if (contact.State == DialingState.ProgressDetected && reason != DialDisconnectionReason.ContactActive_ResendContact)
					{
						DialingTerminated(contact, DialDisconnectionReason.HungUp, null);
					}
					else
					{
						// A connected contact is ignored here; its line is released through
						// HandleLinesInUseAfterAgent instead.
						if (contact.State == DialingState.Connected)
						{
							break;
						}
						// Each congestion raises the contact's count. Reaching
						// MaxConsecutiveCongestions ends the dial as ExceededCongestionCount.
						// Otherwise the contact stays pending and is retried after the congestion
						// delay.
						if (reason == DialDisconnectionReason.DueToNoMoreLinesAvailable)
						{
							contact.CongestionCount++;
							if (contact.CongestionCount >= Settings.MaxConsecutiveCongestions)
							{
								DialingTerminated(contact, DialDisconnectionReason.ExceededCongestionCount, null);
								break;
							}
							Monitoring.Log(string.Format("cid {0} dial congestion, going for congestion delay ({1} consecutive congestions)", contact.DialId, contact.CongestionCount), "P2", MonitoringLevel.Critical);
							if (Settings.CongestionDelayDeviation <= 0)
							{
								AsyncExecutionTimer.Global.Add(null, new object[2] { contact, reason }, Settings.CongestionDelay, ActivityDialingContactActiveDelayTimerTimeout);
							}
							else
							{
								// The delay is spread over [delay - deviation, delay + deviation),
								// because Random.Next excludes its upper bound. Example: 10000 and
								// 2000 give 8000 to 11999. Negative results are clamped to 0.
								int delay = new Random().Next(Settings.CongestionDelay - Settings.CongestionDelayDeviation, Settings.CongestionDelay + Settings.CongestionDelayDeviation);
								if (delay < 0)
								{
									delay = 0;
								}
								AsyncExecutionTimer.Global.Add(null, new object[2] { contact, reason }, delay, ActivityDialingContactActiveDelayTimerTimeout);
							}
						}
						else
						{
							DialingTerminated(contact, reason, null);
						}
					}
					break;
				case DialingState.Dialing:
					contact.State = DialingState.Dialing;
					// Progressive and search dials take their line here, because the dial methods
					// skipped it. dialIds keeps a repeated Dialing event from counting twice.
					if (!IsInbound && ((AdminActivity as OutboundActivity).Mode == DialingMode.Progressive || contact.SearchMode))
					{
						LinesInUseIncrement(contact.DialId);
						IncrementLockedContactsLocked(contact.LockId);
					}
					break;
				case DialingState.Progressing:
					contact.State = DialingState.Progressing;
					break;
				case DialingState.ProgressDetected:
					contact.State = DialingState.ProgressDetected;
					break;
				case DialingState.Connected:
					contact.State = DialingState.Connected;
					// Connected hands the call to the agent: the dial leaves pendingDials as
					// NotAProspect but keeps its line.
					DialingTerminated(contact, DialDisconnectionReason.NotAProspect, relatedAgent);
					break;
				}
			}
			else
			{
				Monitoring.Log($"Ignored dialid not found: {dialId}", "P2", MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Releases the line kept by a connected call when Undialed arrives for it. It looks only
		/// in previousCounted and acts only when the contact is still Connected. Setting the state
		/// to Undialed makes any later duplicate event a no-op.
		/// </summary>
		public void HandleLinesInUseAfterAgent(string dialId, DialerEngine.DialerClient client, DialingState state, DialDisconnectionReason reason, string relatedAgent)
		{
			Contact contact = null;
			pndlck.AcquireReaderLock(Timeout.Infinite);
			try
			{
				previousCounted.TryGetValue(dialId, out contact);
			}
			catch
			{
			}
			finally
			{
				pndlck.ReleaseReaderLock();
			}
			if (contact != null)
			{
				if (state != DialingState.Undialed || contact.State != DialingState.Connected)
				{
					return;
				}
				dlck.AcquireWriterLock(Timeout.Infinite);
				try
				{
					LinesInUseDecrement(contact.DialId);
					try
					{
						LogLinesInUseNegative(string.Format("ProgressingDll: CancelReceivedLatency cid={0}", contact.DialId));
					}
					catch
					{
					}
					contact.State = DialingState.Undialed;
				}
				catch
				{
				}
				finally
				{
					dlck.ReleaseWriterLock();
				}
			}
			else
			{
				Monitoring.Log($"Ignored dialid not found: {dialId}", "P2", MonitoringLevel.Error);
			}
		}

		/// <summary>
		/// Looks in pending dials first and finished dials second. The qualification is stored on
		/// the contact and persisted; unknown dial ids are ignored.
		/// </summary>
		public void ContactQualificationGiven(string dialId, string qualifiactionId, bool argued, int positive, bool exportable)
		{
			Contact contact = null;
			dlck.AcquireReaderLock(Timeout.Infinite);
			try
			{
				pendingDials.TryGetValue(dialId, out contact);
			}
			catch
			{
			}
			finally
			{
				dlck.ReleaseReaderLock();
			}
			if (contact == null)
			{
				pndlck.AcquireReaderLock(Timeout.Infinite);
				try
				{
					previousCounted.TryGetValue(dialId, out contact);
				}
				catch
				{
				}
				finally
				{
					pndlck.ReleaseReaderLock();
				}
			}
			if (contact != null)
			{
				contact.Qualification = qualifiactionId;
				contactsManager.SetContactQualification(contact.ContactListId, contact.ContactId, qualifiactionId, argued, positive, exportable);
			}
		}

		/// <summary>
		/// True while the dial id is still pending.
		/// </summary>
		public bool Handles(string dialId)
		{
			dlck.AcquireReaderLock(Timeout.Infinite);
			try
			{
				return pendingDials.ContainsKey(dialId);
			}
			catch
			{
			}
			finally
			{
				dlck.ReleaseReaderLock();
			}
			return false;
		}

		/// <summary>
		/// True once the dial id has been moved to finished dials and not yet pruned.
		/// </summary>
		public bool WasHandling(string dialId)
		{
			pndlck.AcquireReaderLock(Timeout.Infinite);
			try
			{
				return previousCounted.ContainsKey(dialId);
			}
			catch
			{
			}
			finally
			{
				pndlck.ReleaseReaderLock();
			}
			return false;
		}

		/// <summary>
		/// Forwards dial metadata along with the datasource index of the contact list and this
		/// activity's id and media.
		/// </summary>
		public void AddDialData(string dialId, string contactId, string contactListId, ContactDestinationRole role, ContactDestinationType type)
		{
			engine.AddDialData(dialId, contactId, Act.GetContactDatasourceIndex(contactListId), contactListId, Id, role, type, Media);
		}

		/// <summary>
		/// Updates the activity first so the contacts manager receives the refreshed definition.
		/// </summary>
		public void Update(IActivity act)
		{
			Act.Update(act);
			contactsManager.Update(Act);
		}

		/// <summary>
		/// Falls back to this activity's own id when the admin activity cannot be read.
		/// </summary>
		public string BestCallbackActivity
		{
			get
			{
				try
				{
					return AdminActivity.BestCallbackActivity;
				}
				catch
				{
				}
				return Id;
			}
		}

		/// <summary>
		/// A blank or whitespace-only callback activity id does not count as forced.
		/// </summary>
		public bool HasCallbackActivityIdForced => Act.IsInbound && !string.IsNullOrEmpty(Act.CallbackActivityId) && Act.CallbackActivityId.Trim().Length != 0;

		/// <summary>
		/// Inbound activities have no pending contact, so the callback is keyed by internalId with
		/// no contact list. The target is the forced callback activity unless an explicit
		/// activityChange was given. Outbound activities look the contact up by dial id. Unless
		/// told to ignore the limit, they end it as MaxDialAttemptsExit when this attempt would
		/// reach MaxDialAttempts: a limit of 3 with TotalDialed 2 gives 3 &lt;= 3. Unknown dial ids
		/// are ignored.
		/// </summary>
		public void ContactCallbackRequested(string dialId, string internalId, bool ignoreMaxDialAttempts, string agentId, string targetAgentId, string targetDestination, DateTime startDate, DateTime endDate, int dialingModeOverride, string activityChange, bool increaseDialed, string locationId, string voicemail, string voicemailResource, string uui, bool immediateLock)
		{
			Contact contact = null;
			if (Act.IsInbound)
			{
				if (string.IsNullOrEmpty(activityChange) && HasCallbackActivityIdForced)
				{
					contactsManager.SuggestCallback(null, internalId, dialId, agentId, targetAgentId, Act.CallbackActivityId, Act.Id, targetDestination, startDate, endDate, dialingModeOverride, increaseDialed, voicemail, voicemailResource, uui);
					if (immediateLock)
					{
						contactsManager.LockContact(null, internalId);
					}
				}
				else
				{
					contactsManager.SuggestCallback(null, internalId, dialId, agentId, targetAgentId, activityChange, Act.Id, targetDestination, startDate, endDate, dialingModeOverride, increaseDialed, voicemail, voicemailResource, uui);
					if (immediateLock)
					{
						contactsManager.LockContact(null, internalId);
					}
				}
			}
			else
			{
				dlck.AcquireReaderLock(Timeout.Infinite);
				try
				{
					pendingDials.TryGetValue(dialId, out contact);
				}
				catch
				{
				}
				finally
				{
					dlck.ReleaseReaderLock();
				}
				if (contact == null)
				{
					pndlck.AcquireReaderLock(Timeout.Infinite);
					try
					{
						previousCounted.TryGetValue(dialId, out contact);
					}
					catch
					{
					}
					finally
					{
						pndlck.ReleaseReaderLock();
					}
				}
				if (contact != null)
				{
					if (!ignoreMaxDialAttempts && AdminActivity is OutboundActivity outboundActivity && outboundActivity.CallbackRule != null && outboundActivity.CallbackRule.MaxDialAttempts > 0 && outboundActivity.CallbackRule.MaxDialAttempts <= contact.ContactInformation.TotalDialed + 1)
					{
						contactsManager.SuggestDoNotRetry(contact.ContactListId, contact.ContactId, dialId, ContactState.MaxDialAttemptsExit, agentId, increaseDialed);
						return;
					}
					contactsManager.SuggestCallback(contact.ContactListId, contact.ContactId, dialId, agentId, targetAgentId, activityChange, null, targetDestination, startDate, endDate, dialingModeOverride, increaseDialed, voicemail, voicemailResource, uui);
					if (immediateLock)
					{
						// The lock is requested by internalId with no contact list, as in the
						// inbound branch.
						contactsManager.LockContact(null, internalId);
					}
				}
			}
		}

		/// <summary>
		/// Same inbound and outbound split and max-attempts exit as ContactCallbackRequested, but
		/// it schedules a retry at a given time.
		/// </summary>
		public void ContactRetryAtRequested(string dialId, string internalId, bool ignoreMaxDialAttempts, ContactState state, string agentId, DateTime dialStartDate, int dialingModeOverride, string activityChange, bool increaseDialed)
		{
			Contact contact = null;
			if (Act.IsInbound)
			{
				contactsManager.SuggestRetryAt(null, internalId, dialId, state, dialStartDate, dialingModeOverride, activityChange, increaseDialed);
				return;
			}
			dlck.AcquireReaderLock(Timeout.Infinite);
			try
			{
				pendingDials.TryGetValue(dialId, out contact);
			}
			catch
			{
			}
			finally
			{
				dlck.ReleaseReaderLock();
			}
			if (contact == null)
			{
				pndlck.AcquireReaderLock(Timeout.Infinite);
				try
				{
					previousCounted.TryGetValue(dialId, out contact);
				}
				catch
				{
				}
				finally
				{
					pndlck.ReleaseReaderLock();
				}
			}
			if (contact != null)
			{
				if (!ignoreMaxDialAttempts && AdminActivity is OutboundActivity outboundActivity && outboundActivity.CallbackRule != null && outboundActivity.CallbackRule.MaxDialAttempts > 0 && outboundActivity.CallbackRule.MaxDialAttempts <= contact.ContactInformation.TotalDialed + 1)
				{
					contactsManager.SuggestDoNotRetry(contact.ContactListId, contact.ContactId, dialId, ContactState.MaxDialAttemptsExit, agentId, increaseDialed);
					return;
				}
				contactsManager.SuggestRetryAt(contact.ContactListId, contact.ContactId, dialId, state, dialStartDate, dialingModeOverride, activityChange, increaseDialed);
			}
		}

		/// <summary>
		/// Same as ContactRetryAtRequested except that the retry is scheduled as not-before the
		/// given time.
		/// </summary>
		public void ContactRetryNotBeforeRequested(string dialId, string internalId, bool ignoreMaxDialAttempts, ContactState state, string agentId, DateTime dialStartDate, int dialingModeOverride, string activityChange, bool increaseDialed)
		{
			Contact contact = null;
			if (Act.IsInbound)
			{
				contactsManager.SuggestRetryNotBefore(null, internalId, dialId, state, dialStartDate, dialingModeOverride, activityChange, increaseDialed);
				return;
			}
			dlck.AcquireReaderLock(Timeout.Infinite);
			try
			{
				pendingDials.TryGetValue(dialId, out contact);
			}
			catch
			{
			}
			finally
			{
				dlck.ReleaseReaderLock();
			}
			if (contact == null)
			{
				pndlck.AcquireReaderLock(Timeout.Infinite);
				try
				{
					previousCounted.TryGetValue(dialId, out contact);
				}
				catch
				{
				}
				finally
				{
					pndlck.ReleaseReaderLock();
				}
			}
			if (contact != null)
			{
				if (!ignoreMaxDialAttempts && AdminActivity is OutboundActivity outboundActivity && outboundActivity.CallbackRule != null && outboundActivity.CallbackRule.MaxDialAttempts > 0 && outboundActivity.CallbackRule.MaxDialAttempts <= contact.ContactInformation.TotalDialed + 1)
				{
					contactsManager.SuggestDoNotRetry(contact.ContactListId, contact.ContactId, dialId, ContactState.MaxDialAttemptsExit, agentId, increaseDialed);
					return;
				}
				contactsManager.SuggestRetryNotBefore(contact.ContactListId, contact.ContactId, dialId, state, dialStartDate, dialingModeOverride, activityChange, increaseDialed);
			}
		}

		/// <summary>
		/// Marks the contact as not to be retried. Inbound requests go by internalId; outbound
		/// requests go by the contact found for the dial id. There is no max-attempts check,
		/// because the contact ends either way.
		/// </summary>
		public void ContactDoNotRetryRequested(string dialId, string internalId, ContactState state, string agentId, bool increaseDialed)
		{
			Contact contact = null;
			if (Act.IsInbound)
			{
				contactsManager.SuggestDoNotRetry(null, internalId, dialId, state, agentId, increaseDialed);
				return;
			}
			dlck.AcquireReaderLock(Timeout.Infinite);
			try
			{
				pendingDials.TryGetValue(dialId, out contact);
			}
			catch
			{
			}
			finally
			{
				dlck.ReleaseReaderLock();
			}
			if (contact == null)
			{
				pndlck.AcquireReaderLock(Timeout.Infinite);
				try
				{
					previousCounted.TryGetValue(dialId, out contact);
				}
				catch
				{
				}
				finally
				{
					pndlck.ReleaseReaderLock();
				}
			}
			if (contact != null)
			{
				contactsManager.SuggestDoNotRetry(contact.ContactListId, contact.ContactId, dialId, state, agentId, increaseDialed);
			}
		}

		/// <summary>
		/// Moves the contact to another activity, unless the outbound max-attempts check ends it
		/// first. In that case the handler is recorded as the agent and the dialed count is not
		/// increased.
		/// </summary>
		public void ContactActivityChangeRequested(string dialId, string internalId, bool ignoreMaxDialAttempts, string newActivityId, ContactState state, string handlerActivity, string handler)
		{
			Contact contact = null;
			if (Act.IsInbound)
			{
				contactsManager.ActivityChange(null, internalId, dialId, newActivityId, state, handlerActivity, handler);
				return;
			}
			dlck.AcquireReaderLock(Timeout.Infinite);
			try
			{
				pendingDials.TryGetValue(dialId, out contact);
			}
			catch
			{
			}
			finally
			{
				dlck.ReleaseReaderLock();
			}
			if (contact == null)
			{
				pndlck.AcquireReaderLock(Timeout.Infinite);
				try
				{
					previousCounted.TryGetValue(dialId, out contact);
				}
				catch
				{
				}
				finally
				{
					pndlck.ReleaseReaderLock();
				}
			}
			if (contact != null)
			{
				if (!ignoreMaxDialAttempts && AdminActivity is OutboundActivity outboundActivity && outboundActivity.CallbackRule != null && outboundActivity.CallbackRule.MaxDialAttempts > 0 && outboundActivity.CallbackRule.MaxDialAttempts <= contact.ContactInformation.TotalDialed + 1)
				{
					contactsManager.SuggestDoNotRetry(contact.ContactListId, contact.ContactId, dialId, ContactState.MaxDialAttemptsExit, handler, false);
				}
				else
				{
					contactsManager.ActivityChange(contact.ContactListId, contact.ContactId, dialId, newActivityId, state, handlerActivity, handler);
				}
			}
		}

		/// <summary>
		/// The UUI is fetched from the engine by dial id. The activityChange argument is not passed
		/// on.
		/// </summary>
		public void SuggestCallback(string contactListId, string internalId, string dialId, string agentId, string targetAgentId, string targetActivityId, string previousActivityId, string targetDestination, DateTime startDate, DateTime endDate, int dialingModeOverride, string activityChange, bool increaseDialed, string voicemail, string voicemailResource)
		{
			Monitoring.Log($"Setting callback for CID {internalId}, targeting {targetAgentId}, triggered by dialid {dialId}", "DeviceDataSource");
			contactsManager.SuggestCallback(contactListId, internalId, dialId, agentId, targetAgentId, targetActivityId, previousActivityId, targetDestination, startDate, endDate, dialingModeOverride, increaseDialed, voicemail, voicemailResource, engine.GetUUI(dialId));
		}

		public void SuggestRetryAt(string contactListId, string internalId, string dialId, ContactState state, DateTime dialStartDate, int dialingModeOverride, string activityChange, bool increaseDialed)
		{
			Monitoring.Log($"Setting retry for CID {internalId}, triggered by dialid {dialId}", "DeviceDataSource");
			contactsManager.SuggestRetryAt(contactListId, internalId, dialId, state, dialStartDate, dialingModeOverride, activityChange, increaseDialed);
		}

		public void SuggestRetryNotBefore(string contactListId, string internalId, string dialId, ContactState state, DateTime dialStartDate, int dialingModeOverride, string activityChange, bool increaseDialed)
		{
			Monitoring.Log($"Setting retry for CID {internalId}, triggered by dialid {dialId}", "DeviceDataSource");
			contactsManager.SuggestRetryNotBefore(contactListId, internalId, dialId, state, dialStartDate, dialingModeOverride, activityChange, increaseDialed);
		}

		public void SuggestDoNotRetry(string contactListId, string internalId, string dialId, ContactState state, string agentId, bool increaseDialed)
		{
			Monitoring.Log($"Setting donotretry for CID {internalId}, triggered by dialid {dialId}", "DeviceDataSource");
			contactsManager.SuggestDoNotRetry(contactListId, internalId, dialId, state, agentId, increaseDialed);
		}

		public void UnlockContact(string contactListId, string internalId)
		{
			contactsManager.UnlockContact(contactListId, internalId);
		}

		/// <summary>
		/// Tells the contacts manager that the contact behind this dial id began dialing. The dial
		/// methods call this while holding dlck's writer lock, which the reader acquisition here
		/// tolerates.
		/// </summary>
		public void SetDialingStarted(string dialId)
		{
			Contact contact = null;
			dlck.AcquireReaderLock(Timeout.Infinite);
			try
			{
				pendingDials.TryGetValue(dialId, out contact);
			}
			catch
			{
			}
			finally
			{
				dlck.ReleaseReaderLock();
			}
			if (contact == null)
			{
				pndlck.AcquireReaderLock(Timeout.Infinite);
				try
				{
					previousCounted.TryGetValue(dialId, out contact);
				}
				catch
				{
				}
				finally
				{
					pndlck.ReleaseReaderLock();
				}
			}
			if (contact != null)
			{
				contactsManager.SetDialingStarted(contact.ContactListId, contact.ContactId);
			}
		}

		/// <summary>
		/// For callback contacts, a synthetic Undialed/WrongNumber progress is injected, which ends
		/// the dial through DialingTerminated when it is still pending. It then reads the
		/// dispatcher item data for the dial id: the first element selects the engine handler, and
		/// the remaining elements are passed to it. Finally it marks the contact terminated for the
		/// agent.
		/// </summary>
		public void SetContactTerminated(string dialId, string agentId)
		{
			Contact contact = null;
			dlck.AcquireReaderLock(Timeout.Infinite);
			try
			{
				pendingDials.TryGetValue(dialId, out contact);
			}
			catch
			{
			}
			finally
			{
				dlck.ReleaseReaderLock();
			}
			if (contact == null)
			{
				pndlck.AcquireReaderLock(Timeout.Infinite);
				try
				{
					previousCounted.TryGetValue(dialId, out contact);
				}
				catch
				{
				}
				finally
				{
					pndlck.ReleaseReaderLock();
				}
			}
			if (contact != null && contact.ContactReasonIsCallback)
			{
				DialingProgress(dialId, contact.DialerClient, DialingState.Undialed, DialDisconnectionReason.WrongNumber, agentId);
			}
			object[] array = engine.m_MainDispatcher.GetItemData(DispatcherItemTypes.Activity, dialId, "DIALID") as object[];
			// At least two elements are needed: the trigger id plus its arguments. A trigger id
			// that matches none of the keys does nothing.
			if (array != null && array.Count() > 1)
			{
				string triggerId = array[0] as string;
				if (!(triggerId == global::A.KQ.A(5951)))
				{
					if (triggerId == global::A.KQ.A(6000))
					{
						engine.OnContactDoNotRetryRequested(DispatcherItemTypes.Activity, dialId, triggerId, array.Skip(1).ToArray());
					}
					else if (triggerId == global::A.KQ.A(6051))
					{
						engine.OnContactRetryAtRequested(DispatcherItemTypes.Activity, dialId, triggerId, array.Skip(1).ToArray());
					}
					else if (triggerId == global::A.KQ.A(6096))
					{
						engine.OnContactRetryNotBeforeRequested(DispatcherItemTypes.Activity, dialId, triggerId, array.Skip(1).ToArray());
					}
					else if (triggerId == global::A.KQ.A(6155))
					{
						engine.OnContactCallbackRequested(DispatcherItemTypes.Activity, dialId, triggerId, array.Skip(1).ToArray());
					}
				}
				else
				{
					engine.OnContactBlackListRequested(DispatcherItemTypes.Activity, dialId, triggerId, array.Skip(1).ToArray());
				}
			}
			if (contact != null)
			{
				contactsManager.SetContactTerminated(contact.ContactListId, contact.ContactId, agentId);
			}
		}

		/// <summary>
		/// Disposes the activity definition and swallows any error.
		/// </summary>
		public void Dispose()
		{
			try
			{
				Act.Dispose();
			}
			catch
			{
			}
		}
	}
}
