/*
 * Tracks one contact's dialing attempts for an activity: it picks the next destination, screens it
 * against the black list, and hands the attempt to the DialerClient, either as an immediate Dial
 * or as a queued EnqueueDial. Destination selection keeps state. Each read of Destination records
 * the index it chose, HasDestination compares that record with the valid destinations for the
 * media, and the ResetLastDestination overloads give the last choice back when the dialer refuses
 * it. Dials the dialer accepts, and queued dials that have a destination, append their
 * destination, dial id and UTC time to parallel history lists, while DialResult records end
 * reasons on its own. Dial reports its outcome through its return value, LastRefusal and the CAPS
 * out flag, and CompareTo orders contacts for dispatch by dialing state and start time.
 */
using System;
using System.Collections.Generic;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer.Diagnostics;
using static ZalriRex.Dialer.DialerEngine;

namespace ZalriRex.Dialer
{
	public class Contact : IComparable<Contact>
	{
		/// <summary>
		/// Outcome of the last Dial call, read through LastRefusal. None holds before a dial and
		/// after a successful one. BlackListed covers a local black-list hit or a dialer refusal
		/// flagged as CAPS. DestinationRestored covers any other dialer refusal, NoDestination
		/// covers a call with nothing left to dial, and Failed covers a caught exception.
		/// </summary>
		public enum DialRefusal
		{
			None,
			DestinationRestored,
			BlackListed,
			NoDestination,
			Failed
		}

		internal bool m_reactivated;

		private int m_CongestionCount;

		private bool m_Cancelled;

		private string m_ContactListId;

		private string m_DialId;

		private bool m_DoNotDispatchDialingFinished;

		private string m_DialGroup;

		private DialingState m_DialingState;

		private ContactInformation m_contactInformation;

		private DialerClient m_dialerClient;

		private MediaType m_Media;

		private ContactDestinationRole m_Role;

		private ContactDestinationType m_Type;

		private string m_queueId;

		private string m_Skills;

		private string m_Languages;

		private ActivityEngine m_Activity;

		private string m_ActivityId;

		private string m_LockId;

		private string m_Qualification;

		private bool m_SearchMode;

		/// <summary>
		/// Passed unchanged to DialerClient.Dial on every Dial call; this class does not read it
		/// otherwise.
		/// </summary>
		private float m_AbandonProximity;

		/// <summary>
		/// Copied from the contact information in the constructor only. Dial passes the contact
		/// information's own Originator by ref, so a value the dialer writes back lands there and
		/// not in this field.
		/// </summary>
		public string Originator;

		private DialRefusal m_LastRefusal;

		/// <summary>
		/// Indexes into the contact's destinations, in the order the Destination getter handed them
		/// out, with -1 appended when no untried destination matched. Its count drives
		/// HasDestination and TriedDestinationsCount, and ResetLastDestination removes its last
		/// entry.
		/// </summary>
		private List<int> m_triedDestinationIndexes = new List<int>();

		private List<string> m_destinationStrings = new List<string>();

		/// <summary>
		/// m_dialedDestinations, m_dialIds and m_timeStamps are appended together by
		/// AddDialedDestination, so the same position in each refers to the same attempt.
		/// </summary>
		private List<string> m_dialedDestinations = new List<string>();

		private List<string> m_dialIds = new List<string>();

		private List<DateTime> m_timeStamps = new List<DateTime>();

		/// <summary>
		/// Filled only by DialResult, separately from the three lists above, so its positions need
		/// not line up with theirs.
		/// </summary>
		private List<DialDisconnectionReason> m_disconnectionReasons = new List<DialDisconnectionReason>();

		/// <summary>
		/// MaxValue until Dial or EnqueueDial stamps the local start time; DialingDuration and
		/// CompareTo read it.
		/// </summary>
		internal DateTime m_dialingStart = DateTime.MaxValue;

		/// <summary>
		/// Stays MaxValue until the State setter runs for the first time; the constructor sets the
		/// state field directly and so leaves this unset.
		/// </summary>
		private DateTime m_progressStart = DateTime.MaxValue;

		public float AbandonProximity
		{
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			get => m_AbandonProximity;
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			set => m_AbandonProximity = value;
		}

		public bool SearchMode
		{
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			get => m_SearchMode;
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			set => m_SearchMode = value;
		}

		public string DialId
		{
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			get => m_DialId;
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			set => m_DialId = value;
		}

		public bool DoNotDispatchDialingFinished
		{
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			get => m_DoNotDispatchDialingFinished;
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			set => m_DoNotDispatchDialingFinished = value;
		}

		public string DialGroup
		{
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			get => m_DialGroup;
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			set => m_DialGroup = value;
		}

		public string LockId
		{
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			get => m_LockId;
		}

		public string ContactListId
		{
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			get => m_ContactListId;
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			set => m_ContactListId = value;
		}

		public string ActivityId
		{
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			get => m_ActivityId;
		}

		public bool ContactReasonIsCallback
		{
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			get => m_contactInformation.IsCallback;
		}

		/// <summary>
		/// Black-list callback passed to DialerClient.Dial together with the numeric DialingMode of
		/// the attempt. It returns 0 when the contact provider does the check or no check is
		/// possible. Otherwise it returns the CheckBlackList result, using the global-format number
		/// from Check and falling back to the raw string when Check gives null. A positive result
		/// is logged and the contact is suggested as Excluded, not to be retried.
		/// </summary>
		private int Recalc(string str, int dialingMode)
		{
			DialingMode mode = DialingMode.Call;
			try
			{
				mode = ((DialingMode)dialingMode);
			}
			catch
			{
			}
			// Returning 0 here gives the caller the same value as a number with no black-list hit.
			if (m_Activity.ContactProviderVerifiesBlackList)
			{
				return 0;
			}
			if (m_Activity.IsAbleToCheckBlackList)
			{
				string globalNumber = Check(str);
				int blackListResult = (globalNumber != null) ? m_Activity.CheckBlackList(globalNumber, DestinationMeaning, mode, m_contactInformation.MeaningfulFields, numberInGlobalFormat: true) : m_Activity.CheckBlackList(str, DestinationMeaning, mode, m_contactInformation.MeaningfulFields);
				if (blackListResult > 0)
				{
					m_Activity.Monitoring.Log(string.Format("El contacto {0} marcado en la sesión {1} con destino {2} ha sido rechazado por lista negra", m_contactInformation.ContactId, m_DialId, str), "Contact");
					m_Activity.SuggestDoNotRetry(m_contactInformation.ContactListId, m_contactInformation.ContactId, null, ContactState.Excluded, null, false);
				}
				return blackListResult;
			}
			return 0;
		}

		/// <summary>
		/// Returns the cheapest untried destination whose media matches this contact and whose text
		/// is non-empty, and marks it tried. Because the cost comparison is strict, ties go to the
		/// lower index. Example: costs 5 and 3 on phone and 2 on email, with media phone. The first
		/// read returns the cost-3 entry, the second returns the cost-5 one, and the third returns
		/// null.
		/// </summary>
		public string Destination
		{
			get
			{
				ContactDestination contactDestination = null;
				ContactDestination cheapest = null;
				int cost = int.MaxValue;
				string destination = null;
				int cheapestIndex = -1;
				for (int i = 0; i < m_contactInformation.DestinationsCount; i++)
				{
					if (!m_triedDestinationIndexes.Contains(i))
					{
						contactDestination = m_contactInformation.GetDestination(i);
						if (cost > contactDestination.Cost && contactDestination.Media == m_Media && !string.IsNullOrEmpty(contactDestination.Destination))
						{
							cost = contactDestination.Cost;
							destination = contactDestination.Destination;
							cheapest = contactDestination;
							cheapestIndex = i;
						}
					}
				}
				// The index is recorded even when nothing matched, as -1, so every read adds one
				// to TriedDestinationsCount. Repeated reads therefore change state, and callers
				// test HasDestination before reading.
				m_triedDestinationIndexes.Add(cheapestIndex);
				if (cheapest != null)
				{
					// The chosen entry's role and type are kept for Role, Type and
					// DestinationMeaning, and for AddDialData.
					m_Role = cheapest.Role;
					m_Type = cheapest.Type;
				}
				return destination;
			}
		}

		public ContactDestinationRole Role => m_Role;

		public ContactDestinationType Type => m_Type;

		/// <summary>
		/// Maps the role and type of the last chosen destination to the field meaning used by the
		/// black-list check. optimalTime gives Phone1 for phone or ipAddress and Email1 for email.
		/// secondary or preferred email gives Email2. Every other pairing ends at Phone2, including
		/// optimalTime with any other type.
		/// </summary>
		public FieldMeanings DestinationMeaning
		{
			get
			{
				switch (m_Role)
				{
				case ContactDestinationRole.optimalTime:
					switch (m_Type)
					{
					case ContactDestinationType.phone:
						return FieldMeanings.Phone1;
					case ContactDestinationType.email:
						return FieldMeanings.Email1;
					case ContactDestinationType.ipAddress:
						return FieldMeanings.Phone1;
					}
					break;
				case ContactDestinationRole.secondary:
					switch (m_Type)
					{
					default:
						return FieldMeanings.Phone2;
					case ContactDestinationType.email:
						return FieldMeanings.Email2;
					case ContactDestinationType.ipAddress:
						return FieldMeanings.Phone2;
					}
				case ContactDestinationRole.preferred:
					switch (m_Type)
					{
					default:
						return FieldMeanings.Phone2;
					case ContactDestinationType.email:
						return FieldMeanings.Email2;
					case ContactDestinationType.ipAddress:
						return FieldMeanings.Phone2;
					}
				default:
					return FieldMeanings.Phone2;
				}
				return FieldMeanings.Phone2;
			}
		}

		/// <summary>
		/// True while the number of recorded Destination reads differs from the number of valid
		/// destinations for this media. Example: with two valid phone destinations it turns false
		/// after two reads, and ResetLastDestination pops an entry and makes it true again.
		/// </summary>
		public bool HasDestination => m_triedDestinationIndexes.Count != m_contactInformation.ValidDestinationsCount(m_Media);

		/// <summary>
		/// Log text in the form tried/valid/media; two reads against two valid destinations yield
		/// 2/2/ followed by the media name.
		/// </summary>
		public string NoDestinationReason => $"{m_triedDestinationIndexes.Count}/{m_contactInformation.ValidDestinationsCount(m_Media)}/{m_Media}";

		public int CongestionCount
		{
			get => m_CongestionCount;
			set => m_CongestionCount = value;
		}

		/// <summary>
		/// Stamps the entry with the current dial id, so it must run after m_DialId is set for that
		/// attempt. Times here are UTC, while the dialing and progress starts use local time.
		/// </summary>
		public void AddDialedDestination(string str)
		{
			m_dialedDestinations.Add(str);
			m_dialIds.Add(m_DialId);
			m_timeStamps.Add(DateTime.UtcNow);
		}

		public string Description => m_contactInformation.Description;

		public DialerClient DialerClient
		{
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			get => m_dialerClient;
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			set => m_dialerClient = value;
		}

		/// <summary>
		/// Each of these four returns a new array, a snapshot that later dials do not change.
		/// </summary>
		public string[] DestinationsDialed => m_dialedDestinations.ToArray();

		public string[] DialIds => m_dialIds.ToArray();

		public DateTime[] DialTimeStamps => m_timeStamps.ToArray();

		public DialDisconnectionReason[] DestinationEndReasons => m_disconnectionReasons.ToArray();

		public string ContactId => m_contactInformation.ContactId;

		public int ExpectedProfit => m_contactInformation.ExpectedProfit;

		public ContactInformation ContactInformation => m_contactInformation;

		public MediaType Media => m_Media;

		public DateTime DialingStart => m_dialingStart;

		public DateTime ProgressStart => m_progressStart;

		/// <summary>
		/// Whole seconds since m_dialingStart in local time; meaningful only after Dial or
		/// EnqueueDial has set the start.
		/// </summary>
		public int DialingDuration
		{
			get
			{
				TimeSpan timeSpan = DateTime.Now.Subtract(m_dialingStart);
				return (int)timeSpan.TotalSeconds;
			}
		}

		public bool Cancelled => m_Cancelled;

		public string Qualification
		{
			get => m_Qualification;
			set => m_Qualification = value;
		}

		/// <summary>
		/// Only the first assignment records m_progressStart; later state changes leave it
		/// untouched.
		/// </summary>
		public DialingState State
		{
			get => m_DialingState;
			set
			{
				m_DialingState = value;
				if (m_progressStart == DateTime.MaxValue)
				{
					m_progressStart = DateTime.Now;
				}
			}
		}

		/// <summary>
		/// Media, queue, languages, activity id and skills are read from the engine once, here.
		/// </summary>
		public Contact(ActivityEngine engine, ContactInformation ci, string contactListId)
		{
			m_Activity = engine;
			m_ContactListId = contactListId;
			m_contactInformation = ci;
			m_DialingState = DialingState.Pending;
			m_Media = engine.Media;
			m_queueId = engine.QueueId;
			// Skills join the engine's and the contact's with Constants.Vertical: engine A and
			// contact B give A, the separator, then B. With no contact information or no contact
			// skills the engine's stand alone, and with no engine skills the contact's do.
			if (ci != null && !string.IsNullOrEmpty(ci.Skills))
			{
				if (!string.IsNullOrEmpty(engine.Skills))
				{
					m_Skills = engine.Skills + Constants.Vertical + ci.Skills;
				}
				else
				{
					m_Skills = ci.Skills;
				}
			}
			else
			{
				m_Skills = engine.Skills;
			}
			m_Languages = engine.Languages;
			m_ActivityId = engine.Id;
			if (ci != null)
			{
				Originator = ci.Originator;
			}
		}

		/// <summary>
		/// Forgets every tried index, so Destination can hand out all destinations again, starting
		/// from the cheapest.
		/// </summary>
		public void ResetDestinations()
		{
			m_triedDestinationIndexes.Clear();
		}

		/// <summary>
		/// Gives back only the most recent Destination choice; does nothing when no index has been
		/// tried.
		/// </summary>
		public void ResetLastDestination()
		{
			if (m_triedDestinationIndexes.Count > 0)
			{
				m_triedDestinationIndexes.RemoveAt(m_triedDestinationIndexes.Count - 1);
			}
		}

		/// <summary>
		/// Writes the number the dialer rewrote into the destination chosen last, then makes that
		/// destination selectable again. The last tried index is read before the count check, so at
		/// least one Destination read must come before this call.
		/// </summary>
		public void ResetLastDestination(string destination)
		{
			m_contactInformation.GetDestination(m_triedDestinationIndexes[m_triedDestinationIndexes.Count - 1]).Destination = destination;
			if (m_triedDestinationIndexes.Count > 0)
			{
				m_triedDestinationIndexes.RemoveAt(m_triedDestinationIndexes.Count - 1);
			}
		}

		/// <summary>
		/// Only the first call asks the dialer to cancel, using whatever dial id is current at that
		/// moment.
		/// </summary>
		public void Cancel()
		{
			if (!m_Cancelled)
			{
				m_Cancelled = true;
				m_dialerClient.CancelDialing(m_DialId);
			}
		}

		/// <summary>
		/// Passes no lock id and a fresh dial id, so a non-ghost dial through this overload runs in
		/// Test mode.
		/// </summary>
		public string Dial(bool ghost, bool ignoreCAPS, out bool notDialedDueToCAPS)
		{
			return Dial(ghost, null, null, ignoreCAPS, out notDialedDueToCAPS);
		}

		/// <summary>
		/// Converts a number from the location's number format to the global format, or returns
		/// null when that format's engine cannot convert to it.
		/// </summary>
		internal string Check(string num)
		{
			Location location = m_Activity.engine.Admin.GetLocation(m_Activity.LocationId);
			NumberFormat numberFormat = m_Activity.engine.Admin.GetNumberFormat(location.NumberFormat);
			if (numberFormat.Engine.CanConvertTo(GlobalFormatEngine.Engine))
			{
				return numberFormat.Engine.ConvertTo(num, GlobalFormatEngine.Engine);
			}
			return null;
		}

		/// <summary>
		/// Uses the campaign-to-location direction.
		/// </summary>
		internal string CheckForDisp(string num)
		{
			return CheckForDisp(num, true);
		}

		/// <summary>
		/// Converts between the campaign's and the location's number formats, and does so only when
		/// AdminAccess.IsV2 is set. backward goes from campaign to location, otherwise from
		/// location to campaign. Lookup or conversion errors are swallowed, and whenever no
		/// conversion happens the number comes back unchanged.
		/// </summary>
		internal string CheckForDisp(string num, bool backward)
		{
			if (AdminAccess.IsV2)
			{
				try
				{
					IActivity activity = m_Activity.engine.Admin.GetActivity(m_ActivityId);
					Campaign campaign = m_Activity.engine.Admin.GetCampaign(activity.CampaignId);
					NumberFormat campaignFormat = m_Activity.engine.Admin.GetNumberFormat(campaign.NumberFormat);
					Location location = m_Activity.engine.Admin.GetLocation(m_Activity.LocationId);
					NumberFormat locationFormat = m_Activity.engine.Admin.GetNumberFormat(location.NumberFormat);
					if (backward)
					{
						if (campaignFormat.Engine.CanConvertTo(locationFormat.Engine))
						{
							return campaignFormat.Engine.ConvertTo(num, locationFormat.Engine);
						}
					}
					else if (locationFormat.Engine.CanConvertTo(campaignFormat.Engine))
					{
						return locationFormat.Engine.ConvertTo(num, campaignFormat.Engine);
					}
				}
				catch
				{
				}
			}
			return num;
		}

		/// <summary>
		/// Queues a dial instead of placing it, checks the black list in DialingMode.Campaign, and
		/// returns the new dial id or null. It sets neither the lock id nor LastRefusal, so its
		/// black-list log shows whatever lock id an earlier Dial left.
		/// </summary>
		public string EnqueueDial()
		{
			try
			{
				m_dialingStart = DateTime.Now;
				m_DialId = Guid.NewGuid().ToString("N");
				string destination = null;
				bool bindToOriginalNumber = false;
				// Without a target destination the next cheapest destination is selected. A target
				// destination bypasses selection and is registered as a preferred phone.
				if (m_contactInformation.TargetDestination == null)
				{
					if (HasDestination && !string.IsNullOrEmpty(destination = Destination))
					{
						// bindToOriginalNumber ends true when the provider checks the list or the
						// local check passed, and stays false when no check is possible.
						if (m_Activity.ContactProviderVerifiesBlackList)
						{
							bindToOriginalNumber = true;
						}
						else if (m_Activity.IsAbleToCheckBlackList)
						{
							if (m_Activity.CheckBlackList(destination, DestinationMeaning, DialingMode.Campaign, m_contactInformation.MeaningfulFields) > 0)
							{
								m_Activity.Monitoring.Log(string.Format("El contacto {0} marcado en la sesión {1} con destino {2} ha sido rechazado por lista negra", m_contactInformation.ContactId, m_LockId, destination), "Contact");
								m_Activity.SuggestDoNotRetry(m_contactInformation.ContactListId, m_contactInformation.ContactId, null, ContactState.Excluded, null, false);
								return null;
							}
							bindToOriginalNumber = true;
						}
						m_Activity.Monitoring.Log(string.Format("SQUEUE-DIAL>  {0}/{1}/{2}/{3}/{4}/{5}/{6}/{7}", destination, m_DialId, m_contactInformation.ContactId, m_Media, m_queueId, m_contactInformation.TargetHandler, m_contactInformation.Description, m_LockId), "Contact", MonitoringLevel.Information);
						m_Activity.AddDialData(m_DialId, m_contactInformation.ContactId, m_ContactListId, Role, Type);
						AddDialedDestination(destination);
						// The argument after the description is 1 without a target handler and 2
						// with one.
						m_dialerClient.EnqueueDial(m_DialId, m_contactInformation.CustomerId, m_contactInformation.ContactId, m_ActivityId, destination, m_Media, m_queueId, m_Skills, m_Languages, m_contactInformation.TargetHandler, m_contactInformation.Description, string.IsNullOrEmpty(m_contactInformation.TargetHandler) ? 1 : 2, m_contactInformation.ImportTag, m_contactInformation.ImportSequence, m_contactInformation.UUI, m_contactInformation.Originator, m_contactInformation.CarrierId, m_contactInformation.LocationId, bindToOriginalNumber, m_DialGroup);
					}
					else
					{
						// Nothing was left to select, yet the dial is still queued with a null or
						// empty destination and no history entry, and the method returns null
						// rather than the dial id.
						m_Activity.Monitoring.Log(string.Format("SQUEUE-DIAL>  {0}/{1}/{2}/{3}/{4}/{5}/{6}/{7}", destination, m_DialId, m_contactInformation.ContactId, m_Media, m_queueId, m_contactInformation.TargetHandler, m_contactInformation.Description, m_LockId), "Contact", MonitoringLevel.Information);
						m_Activity.AddDialData(m_DialId, m_contactInformation.ContactId, m_ContactListId, Role, Type);
						m_dialerClient.EnqueueDial(m_DialId, m_contactInformation.CustomerId, m_contactInformation.ContactId, m_ActivityId, destination, m_Media, m_queueId, m_Skills, m_Languages, m_contactInformation.TargetHandler, m_contactInformation.Description, string.IsNullOrEmpty(m_contactInformation.TargetHandler) ? 1 : 2, m_contactInformation.ImportTag, m_contactInformation.ImportSequence, m_contactInformation.UUI, m_contactInformation.Originator, m_contactInformation.CarrierId, m_contactInformation.LocationId, bindToOriginalNumber, m_DialGroup);
						return null;
					}
				}
				else
				{
					if (m_Activity.ContactProviderVerifiesBlackList)
					{
						bindToOriginalNumber = true;
					}
					else if (m_Activity.IsAbleToCheckBlackList)
					{
						if (m_Activity.CheckBlackList(m_contactInformation.TargetDestination.Destination, DestinationMeaning, DialingMode.Campaign, m_contactInformation.MeaningfulFields) > 0)
						{
							m_Activity.Monitoring.Log(string.Format("El contacto {0} marcado en la sesión {1} con destino {2} ha sido rechazado por lista negra", m_contactInformation.ContactId, m_LockId, m_contactInformation.TargetDestination.Destination), "Contact");
							m_Activity.SuggestDoNotRetry(m_contactInformation.ContactListId, m_contactInformation.ContactId, null, ContactState.Excluded, null, false);
							return null;
						}
						bindToOriginalNumber = true;
					}
					m_Activity.Monitoring.Log(string.Format("SQUEUE-DIAL>  {0}/{1}/{2}/{3}/{4}/{5}/{6}/{7}", m_contactInformation.TargetDestination.Destination, m_DialId, m_contactInformation.ContactId, m_Media, m_queueId, m_contactInformation.TargetHandler, m_contactInformation.Description, m_LockId), "Contact", MonitoringLevel.Information);
					m_Activity.AddDialData(m_DialId, m_contactInformation.ContactId, m_ContactListId, ContactDestinationRole.preferred, ContactDestinationType.phone);
					AddDialedDestination(m_contactInformation.TargetDestination.Destination);
					m_dialerClient.EnqueueDial(m_DialId, m_contactInformation.CustomerId, m_contactInformation.ContactId, m_ActivityId, m_contactInformation.TargetDestination.Destination, m_Media, m_queueId, m_Skills, m_Languages, m_contactInformation.TargetHandler, m_contactInformation.Description, string.IsNullOrEmpty(m_contactInformation.TargetHandler) ? 1 : 2, m_contactInformation.ImportTag, m_contactInformation.ImportSequence, m_contactInformation.UUI, m_contactInformation.Originator, m_contactInformation.CarrierId, m_contactInformation.LocationId, bindToOriginalNumber, m_DialGroup);
				}
				return m_DialId;
			}
			catch (Exception ex)
			{
				// Any exception is logged and reported as null; the dial id set above is left in
				// place.
				m_Activity.Monitoring.Log(ex, "Contact");
				return null;
			}
		}

		public DialRefusal LastRefusal
		{
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			get => m_LastRefusal;
			private set => m_LastRefusal = value;
		}

		public int TriedDestinationsCount => m_triedDestinationIndexes.Count;

		/// <summary>
		/// Places a dial now and returns its dial id, or null with LastRefusal giving the reason. A
		/// supplied dialId is reused, otherwise a new one is made. The mode sent to the black list
		/// and the dialer is Ghost for ghost dials, Test when lockId is empty, and Call otherwise.
		/// </summary>
		public string Dial(bool ghost, string lockId, string dialId, bool ignoreCAPS, out bool notDialedDueToCAPS)
		{
			// Reset first so a refused or failed call does not report the previous call's refusal.
			notDialedDueToCAPS = false;
			LastRefusal = DialRefusal.None;
			try
			{
				m_dialingStart = DateTime.Now;
				m_DialId = (dialId ?? Guid.NewGuid().ToString("N"));
				m_LockId = lockId;
				bool bindToOriginalNumber = false;
				string destination = null;
				// Callbacks may carry a target destination and a handler; other contacts always go
				// through destination selection and ignore any target destination.
				if (m_contactInformation.IsCallback)
				{
					if (m_contactInformation.TargetDestination == null)
					{
						// A ghost dial goes ahead even without a destination, in which case destination
						// stays null.
						if ((HasDestination && !string.IsNullOrEmpty(destination = Destination)) || ghost)
						{
							if (m_Activity.ContactProviderVerifiesBlackList)
							{
								bindToOriginalNumber = true;
							}
							else if (m_Activity.IsAbleToCheckBlackList)
							{
								if (m_Activity.CheckBlackList(destination, DestinationMeaning, ghost ? DialingMode.Ghost : (string.IsNullOrEmpty(lockId) ? DialingMode.Test : DialingMode.Call), m_contactInformation.MeaningfulFields) > 0)
								{
									m_Activity.Monitoring.Log(string.Format("El contacto {0} marcado en la sesión {1} con destino {2} ha sido rechazado por lista negra", m_contactInformation.ContactId, m_LockId, destination), "Contact");
									m_Activity.SuggestDoNotRetry(m_contactInformation.ContactListId, m_contactInformation.ContactId, null, ContactState.Excluded, null, false);
									LastRefusal = DialRefusal.BlackListed;
									return null;
								}
								bindToOriginalNumber = true;
							}
							m_Activity.AddDialData(m_DialId, m_contactInformation.ContactId, m_ContactListId, Role, Type);
							// destination and several ContactInformation fields are passed by ref, so the
							// dialer may rewrite the number, originator, carrier and resource ids.
							if (!m_dialerClient.Dial(m_DialId, m_contactInformation.CustomerId, m_contactInformation.ContactId, m_LockId, m_ActivityId, ref destination, m_Media, m_queueId, m_Skills, m_Languages, m_contactInformation.TargetHandler, m_contactInformation.Description, ghost, string.IsNullOrEmpty(m_contactInformation.TargetHandler) ? 1 : 2, m_contactInformation.ImportTag, m_contactInformation.ImportSequence, m_contactInformation.UUI, ref m_contactInformation.Originator, ref m_contactInformation.CarrierId, m_contactInformation.LocationId, bindToOriginalNumber, m_DialGroup, m_contactInformation.Voicemail, m_contactInformation.VoicemailResource, AbandonProximity, m_contactInformation.DialHistory, m_contactInformation.RestrictedDialStartDate, ignoreCAPS, ref m_contactInformation.ResourceId, ref m_contactInformation.ExtendedCarrierId, m_contactInformation.NumberingRuleEvaluated, out var notEnqueuedDueToCAPS, Recalc, (int)(ghost ? DialingMode.Ghost : (string.IsNullOrEmpty(lockId) ? DialingMode.Test : DialingMode.Call))))
							{
								// On a refusal without the CAPS flag, the dial id is cleared and
								// the tried destination is handed back. The rewritten number is
								// stored when NumberingRuleEvaluated lists it, and
								// notDialedDueToCAPS is set. With the CAPS flag, the id and the
								// tried list stay as they are and LastRefusal becomes BlackListed.
								if (!notEnqueuedDueToCAPS)
								{
									m_DialId = null;
									if (m_contactInformation.NumberingRuleEvaluated.Contains(destination))
									{
										ResetLastDestination(destination);
									}
									else
									{
										ResetLastDestination();
									}
									notDialedDueToCAPS = true;
								}
								LastRefusal = (notEnqueuedDueToCAPS ? DialRefusal.BlackListed : DialRefusal.DestinationRestored);
								return null;
							}
							// Agent info goes to the target handler alone when one is set, and
							// otherwise to the agents of the dialing group. A failure here is
							// logged and does not undo the dial.
							try
							{
								if (!string.IsNullOrEmpty(m_contactInformation.TargetHandler))
								{
									m_dialerClient.DispatchAgentInfo(m_dialingStart, destination, m_contactInformation.CustomerId, m_contactInformation.Description, m_ActivityId, new string[1] { m_contactInformation.TargetHandler }, true);
								}
								else
								{
									m_dialerClient.DispatchAgentInfo(m_dialingStart, destination, m_contactInformation.CustomerId, m_contactInformation.Description, m_ActivityId, m_Activity.engine.GetAgentsInDialingGroup(m_DialGroup), false);
								}
							}
							catch (Exception exc)
							{
								m_Activity.Monitoring.Log(exc, "Contact");
							}
							m_Activity.Monitoring.Log(string.Format("SQUEUE-DIAL> {0}/{1}/{2}/{3}/{4}/{5}/{6}/{7}", destination ?? string.Empty, m_DialId, m_contactInformation.ContactId, m_Media, m_queueId, m_contactInformation.TargetHandler, m_contactInformation.Description, m_LockId), "Contact", MonitoringLevel.Information);
							// Recorded after the dialer call, so the history keeps the number as
							// the dialer may have rewritten it; a ghost dial can record null.
							AddDialedDestination(destination);
						}
						else
						{
							// Reached only by a non-ghost call whose destinations are used up or
							// yield an empty number.
							m_Activity.Monitoring.Log(string.Format("El contacto {0} en la sesión {1} no se va a marcar porque {2}", m_contactInformation.ContactId, m_LockId, NoDestinationReason), "Contact");
							LastRefusal = DialRefusal.NoDestination;
							return null;
						}
					}
					else
					{
						if (m_Activity.ContactProviderVerifiesBlackList)
						{
							bindToOriginalNumber = true;
						}
						else if (m_Activity.IsAbleToCheckBlackList)
						{
							if (m_Activity.CheckBlackList(m_contactInformation.TargetDestination.Destination, DestinationMeaning, ghost ? DialingMode.Ghost : (string.IsNullOrEmpty(lockId) ? DialingMode.Test : DialingMode.Call), m_contactInformation.MeaningfulFields) > 0)
							{
								m_Activity.Monitoring.Log(string.Format("El contacto {0} marcado en la sesión {1} con destino {2} ha sido rechazado por lista negra", m_contactInformation.ContactId, m_LockId, m_contactInformation.TargetDestination.Destination), "Contact");
								m_Activity.SuggestDoNotRetry(m_contactInformation.ContactListId, m_contactInformation.ContactId, null, ContactState.Excluded, null, false);
								LastRefusal = DialRefusal.BlackListed;
								return null;
							}
							bindToOriginalNumber = true;
						}
						// The target destination is registered as a preferred phone whatever its
						// own role and type, and dialing it leaves the tried indexes untouched.
						m_Activity.AddDialData(m_DialId, m_contactInformation.ContactId, m_ContactListId, ContactDestinationRole.preferred, ContactDestinationType.phone);
						destination = m_contactInformation.TargetDestination.Destination;
						if (!m_dialerClient.Dial(m_DialId, m_contactInformation.CustomerId, m_contactInformation.ContactId, m_LockId, m_ActivityId, ref destination, m_Media, m_queueId, m_Skills, m_Languages, m_contactInformation.TargetHandler, m_contactInformation.Description, ghost, string.IsNullOrEmpty(m_contactInformation.TargetHandler) ? 1 : 2, m_contactInformation.ImportTag, m_contactInformation.ImportSequence, m_contactInformation.UUI, ref m_contactInformation.Originator, ref m_contactInformation.CarrierId, m_contactInformation.LocationId, bindToOriginalNumber, m_DialGroup, m_contactInformation.Voicemail, m_contactInformation.VoicemailResource, AbandonProximity, m_contactInformation.DialHistory, m_contactInformation.RestrictedDialStartDate, ignoreCAPS, ref m_contactInformation.ResourceId, ref m_contactInformation.ExtendedCarrierId, m_contactInformation.NumberingRuleEvaluated, out var notEnqueuedDueToCAPS2, Recalc, (int)(ghost ? DialingMode.Ghost : (string.IsNullOrEmpty(lockId) ? DialingMode.Test : DialingMode.Call))))
						{
							if (!notEnqueuedDueToCAPS2)
							{
								// With no tried index to hand back, the rewritten number is stored
								// on the target destination itself.
								if (m_contactInformation.NumberingRuleEvaluated.Contains(destination))
								{
									m_contactInformation.TargetDestination.Destination = destination;
								}
								m_DialId = null;
								notDialedDueToCAPS = true;
							}
							LastRefusal = (notEnqueuedDueToCAPS2 ? DialRefusal.BlackListed : DialRefusal.DestinationRestored);
							return null;
						}
						try
						{
							if (!string.IsNullOrEmpty(m_contactInformation.TargetHandler))
							{
								m_dialerClient.DispatchAgentInfo(m_dialingStart, m_contactInformation.TargetDestination.Destination, m_contactInformation.CustomerId, m_contactInformation.Description, m_ActivityId, new string[1] { m_contactInformation.TargetHandler }, true);
							}
							else
							{
								m_dialerClient.DispatchAgentInfo(m_dialingStart, m_contactInformation.TargetDestination.Destination, m_contactInformation.CustomerId, m_contactInformation.Description, m_ActivityId, m_Activity.engine.GetAgentsInDialingGroup(m_DialGroup), false);
							}
						}
						catch (Exception exc2)
						{
							m_Activity.Monitoring.Log(exc2, "Contact");
						}
						m_Activity.Monitoring.Log(string.Format("SQUEUE-DIAL> {0}/{1}/{2}/{3}/{4}/{5}/{6}/{7}", m_contactInformation.TargetDestination.Destination, m_DialId, m_contactInformation.ContactId, m_Media, m_queueId, m_contactInformation.TargetHandler, m_contactInformation.Description, m_LockId), "Contact", MonitoringLevel.Information);
						// The history gets the target destination's stored number, not the local
						// copy the dialer may have rewritten.
						AddDialedDestination(m_contactInformation.TargetDestination.Destination);
					}
				}
				else if ((HasDestination && !string.IsNullOrEmpty(destination = Destination)) || ghost)
				{
					// The black list is consulted only when there is a number, so a ghost dial
					// without one skips it and bindToOriginalNumber stays false.
					if (!string.IsNullOrEmpty(destination) && m_Activity.ContactProviderVerifiesBlackList)
					{
						bindToOriginalNumber = true;
					}
					else if (!string.IsNullOrEmpty(destination) && m_Activity.IsAbleToCheckBlackList)
					{
						if (m_Activity.CheckBlackList(destination, DestinationMeaning, ghost ? DialingMode.Ghost : (string.IsNullOrEmpty(lockId) ? DialingMode.Test : DialingMode.Call), m_contactInformation.MeaningfulFields) > 0)
						{
							m_Activity.Monitoring.Log(string.Format("El contacto {0} marcado en la sesión {1} con destino {2} ha sido rechazado por lista negra", m_contactInformation.ContactId, m_DialId, destination), "Contact");
							m_Activity.SuggestDoNotRetry(m_contactInformation.ContactListId, m_contactInformation.ContactId, null, ContactState.Excluded, null, false);
							LastRefusal = DialRefusal.BlackListed;
							return null;
						}
						bindToOriginalNumber = true;
					}
					m_Activity.AddDialData(m_DialId, m_contactInformation.ContactId, m_ContactListId, Role, Type);
					// Unlike the callback paths, no target handler is passed and the argument
					// after the ghost flag is 0.
					if (!m_dialerClient.Dial(m_DialId, m_contactInformation.CustomerId, m_contactInformation.ContactId, m_LockId, m_ActivityId, ref destination, m_Media, m_queueId, m_Skills, m_Languages, null, m_contactInformation.Description, ghost, 0, m_contactInformation.ImportTag, m_contactInformation.ImportSequence, m_contactInformation.UUI, ref m_contactInformation.Originator, ref m_contactInformation.CarrierId, m_contactInformation.LocationId, bindToOriginalNumber, m_DialGroup, m_contactInformation.Voicemail, m_contactInformation.VoicemailResource, AbandonProximity, m_contactInformation.DialHistory, m_contactInformation.RestrictedDialStartDate, ignoreCAPS, ref m_contactInformation.ResourceId, ref m_contactInformation.ExtendedCarrierId, m_contactInformation.NumberingRuleEvaluated, out var notEnqueuedDueToCAPS3, Recalc, (int)(ghost ? DialingMode.Ghost : (string.IsNullOrEmpty(lockId) ? DialingMode.Test : DialingMode.Call))))
					{
						// Same refusal handling as the callback path that selects a destination.
						if (!notEnqueuedDueToCAPS3)
						{
							m_DialId = null;
							if (m_contactInformation.NumberingRuleEvaluated.Contains(destination))
							{
								ResetLastDestination(destination);
							}
							else
							{
								ResetLastDestination();
							}
							notDialedDueToCAPS = true;
						}
						LastRefusal = (notEnqueuedDueToCAPS3 ? DialRefusal.BlackListed : DialRefusal.DestinationRestored);
						return null;
					}
					try
					{
						// Ordinary contacts always notify the agents of the dialing group.
						m_dialerClient.DispatchAgentInfo(m_dialingStart, destination, m_contactInformation.CustomerId, m_contactInformation.Description, m_ActivityId, m_Activity.engine.GetAgentsInDialingGroup(m_DialGroup), false);
					}
					catch (Exception exc3)
					{
						m_Activity.Monitoring.Log(exc3, "Contact");
					}
					m_Activity.Monitoring.Log(string.Format("SQUEUE-DIAL> {0}/{1}/{2}/{3}/{4} {5}/{6}", destination, m_DialId, m_contactInformation.ContactId, m_Media, m_queueId, m_contactInformation.Description, m_LockId), "Contact", MonitoringLevel.Information);
					AddDialedDestination(destination);
				}
				else
				{
					m_Activity.Monitoring.Log(string.Format("El contacto {0} en la sesión {1} no se va a marcar porque {2}", m_contactInformation.ContactId, m_LockId, NoDestinationReason), "Contact");
					LastRefusal = DialRefusal.NoDestination;
					return null;
				}
				// Every successful path ends here with the dial id, which may be the caller's own
				// dialId.
				return m_DialId;
			}
			catch (Exception ex)
			{
				// Exceptions from any step, including the dialer call, are logged and reported as
				// Failed.
				m_Activity.Monitoring.Log(ex, "Contact");
				LastRefusal = DialRefusal.Failed;
				return null;
			}
		}

		public void DialResult(DialDisconnectionReason endReason)
		{
			// Appends in call order; no dial id is stored with it.
			m_disconnectionReasons.Add(endReason);
		}

		/// <summary>
		/// compares two contacts to dispatch first the ones that are being dialed,
		/// the most recently started first
		/// </summary>
		/// <param name="other">Another Contact object to be compared with</param>
		/// <returns>State comparison or DateTime comparison</returns>
		public int CompareTo(Contact other)
		{
			if (other == null)
				return 1;

			if (other == this)
				return 0;

			// Pending and Dialing count as active. Active contacts sort before inactive ones, and
			// two active contacts sort with the later DialingStart first. Example: this started at
			// time t and other at t plus 5 s, so other.DialingStart.CompareTo(DialingStart) is 1
			// and this sorts after other.
			if (other.State == DialingState.Pending ||
				other.State == DialingState.Dialing)
			{
				if (State == DialingState.Pending ||
					State == DialingState.Dialing)
					return other.DialingStart.CompareTo(DialingStart);

				return -1; // this is first
			}
				
			if (State == DialingState.Pending ||
				State == DialingState.Dialing)
				return 1;// other is second

			// Two inactive contacts compare equal, whatever their start times.
			return 0;
		}
	}
}
