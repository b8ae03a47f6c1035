/*
 * Manages the event subscriptions carried by one SIP dialog, keyed by event class, plus a
 * process-wide ordered list of all subscriptions that a background thread checks for validity.
 * SUBSCRIBE or REFER transactions create or refresh a subscription, and in the subscribing role
 * the dialog answers with an immediate NOTIFY that the subscription fills in. Incoming NOTIFYs go
 * to the matching subscription, or create one when the NOTIFY comes from a notifier before any
 * subscription exists. Every add and remove updates both the per-dialog and the global list under
 * their locks, and removing the last subscription tells the core the dialog has ended.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;

using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Tools.Threading;

namespace ZalriRex.SipServer
{
	public class SipSubscribeDialog : SipBaseDialog
	{
		/// <summary>
		/// Every subscription of every dialog, kept in the order of Subscription's comparison so
		/// the verifier only has to look at the head.
		/// </summary>
		static List<Subscription> m_AllSubscriptions;
		static ControlledThread m_Verifier;

		/// <summary>
		/// The verifier thread is created and started on the type's first use, before any dialog
		/// instance exists.
		/// </summary>
		static SipSubscribeDialog()
		{
			m_AllSubscriptions = new List<Subscription>();

			m_Verifier = new ControlledThread(new ControlledThreadStart(Verify), "Subscription verifier", ThreadPriority.AboveNormal);
			m_Verifier.Start();
		}

		/// <summary>
		/// This dialog's subscriptions, at most one per event class, because SortedList.Add throws
		/// on a duplicate key.
		/// </summary>
		SortedList<string, Subscription> m_Subscriptions = new SortedList<string, Subscription>();

		public SipSubscribeDialog(UACore core, SipRequest SubscribeRequest, SipResponse SubscribeResponse)
			: base(core, SubscribeRequest, SubscribeResponse)
		{
		}

		public SipSubscribeDialog(UACore core, SipRequest SubscribeRequest, SipRequest NotifyRequest)
			: base(core, SubscribeRequest, NotifyRequest)
		{
		}

		public SipSubscribeDialog(SipDialog inviteDialog)
			: base(inviteDialog)
		{
		}

		/// <summary>
		/// A response matches its SUBSCRIBE when the Call-ID, the From tag and the full CSeq text
		/// are equal; a null From tag on the request throws instead of returning false.
		/// </summary>
		public static bool Match(SipRequest SubscribeRequest, SipResponse SubscribeResponse)
		{
			if (SubscribeRequest.SipHeaders.CallID.Value.Equals(SubscribeResponse.SipHeaders.CallID.Value) &&
				SubscribeRequest.SipHeaders.From.Parameters.Tag.Equals(SubscribeResponse.SipHeaders.From.Parameters.Tag) &&
				SubscribeRequest.SipHeaders.CSeq.ToString().Equals(SubscribeResponse.SipHeaders.CSeq.ToString()))
				return true;
			else
				return false;
		}

		/// <summary>
		/// A NOTIFY matches when its Call-ID equals the SUBSCRIBE's, its To tag equals the
		/// SUBSCRIBE's From tag, since the notifier addresses the subscriber, and the Event headers
		/// match.
		/// </summary>
		public static bool Match(SipRequest SubscribeRequest, SipRequest NotifyRequest)
		{
			if (SubscribeRequest.SipHeaders.CallID.Value.Equals(NotifyRequest.SipHeaders.CallID.Value) &&
				SubscribeRequest.SipHeaders.From.Parameters.Tag.Equals(NotifyRequest.SipHeaders.To.Parameters.Tag) &&
				SubscribeRequest.SipHeaders.Event.Match(NotifyRequest.SipHeaders.Event))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Same Call-ID + local tag + remote tag concatenation as the INVITE dialog id, returning
		/// null on any exception.
		/// </summary>
		public static string GetDialogId(SipRequest SubscribeRequest, SipMessage ResponseOrNotify)
		{
			try
			{
				string callId;
				string localTag;
				string remoteTag;
				if (SubscribeRequest.IsReceived)
				{
					callId = SubscribeRequest.SipHeaders.CallID.ToString();
					localTag = ResponseOrNotify.SipHeaders.From.Parameters.Tag;
					remoteTag = ResponseOrNotify.SipHeaders.To.Parameters.Tag;
				}
				else
				{
					callId = SubscribeRequest.SipHeaders.CallID.ToString();
					localTag = ResponseOrNotify.SipHeaders.To.Parameters.Tag;
					remoteTag = SubscribeRequest.SipHeaders.From.Parameters.Tag;
				}
				return callId + localTag + remoteTag;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// For a received message the From tag comes first and for a sent one the To tag, so in
		/// both cases the peer's tag comes before ours.
		/// </summary>
		public static string GetDialogId(SipMessage message)
		{
			if (message.SipHeaders.To.Parameters.Tag != null)
			{
				if (message.IsReceived)
					return message.SipHeaders.CallID.ToString() + message.SipHeaders.From.Parameters.Tag + message.SipHeaders.To.Parameters.Tag;
				else
					return message.SipHeaders.CallID.ToString() + message.SipHeaders.To.Parameters.Tag + message.SipHeaders.From.Parameters.Tag;
			}
			return null;
		}

		public void ProcessSubscription(SipRequest subscribeRequest, SipResponse subscribeResponse)
		{
			Subscription ourSub = null;
			string eventClass;

			// REFER creates a subscription with the fixed class refer; SUBSCRIBE uses the
			// canonical Event header value.
			if (subscribeRequest.RequestLine.Method == SipRequest.Method.REFER)
			{
				eventClass = "refer";
			}
			else if (subscribeRequest.RequestLine.Method == SipRequest.Method.SUBSCRIBE)
			{
				eventClass = subscribeRequest.SipHeaders.Event.CanonicalForm;
			}
			else
			{
				SipDialog.Monitoring.Log("Subscription being established by unknown method(not REFER, not SUBSCRIBE)!", "SipDialog");
				return;
			}

			// Each access to m_Subscriptions is wrapped in UACore.Lock and Unlock with a string
			// that the matching Unlock repeats, and the unlock in finally runs even when an
			// exception is thrown.
			UACore.Lock(m_Subscriptions, "C044E066-93E7-4A1A-838B-54B61082AC19", "ZalriRex.SipServer.SipSubscribeDialog.m_Subscriptions");
			try
			{
				if (m_Subscriptions.TryGetValue(eventClass, out ourSub))
				{
					// Taken out of the global list before Refresh and put back after it, so the
					// binary search finds the subscription at its old position and the reinsertion
					// places it by its refreshed state.
					RemoveSubscriptionFromGlobal(ourSub);
					ourSub.Refresh(subscribeResponse);
					AddSubscriptionToGlobal(ourSub);
				}
				else
				{
					ourSub = new Subscription(this, subscribeRequest, subscribeResponse);
					AddSubscription(ourSub);
				}

				if (ourSub.Role == SubscriptionRole.Subscribing)
				{
					// Perform an immediate notification...
					NotifyState(ourSub);
					// A validity of zero still gets the immediate NOTIFY above before the
					// subscription is removed.
					if (ourSub.Validity == 0)
					{
						//If a suscription is short lived remove it
						RemoveSubscription(ourSub);
					}
				}
			}
			finally { UACore.Unlock(m_Subscriptions, "C044E066-93E7-4A1A-838B-54B61082AC19"); }
		}

		/// <summary>
		/// Any failed NOTIFY response drops the subscription for that event class; nothing happens
		/// if there is none.
		/// </summary>
		public void NotificationFailed(SipRequest notifyRequest, SipResponse notifyResponse)
		{
			Subscription ourSub = null;
			string eventClass = notifyRequest.SipHeaders.Event.CanonicalForm;

			UACore.Lock(m_Subscriptions, "2BF89126-8CFF-4CF8-A8FF-ADC6B413F478", "ZalriRex.SipServer.SipSubscribeDialog.m_Subscriptions");
			try
			{
				if (m_Subscriptions.TryGetValue(eventClass, out ourSub))
				{
					RemoveSubscription(ourSub);
				}
			}
			finally { UACore.Unlock(m_Subscriptions, "2BF89126-8CFF-4CF8-A8FF-ADC6B413F478"); }
		}

		//Subscribe failed while forming subscription from subscribe/202; 
		//this is different from notify/#.
		public void SubscribeFailed(SipRequest subscribeRequest, SipResponse subscribeResponse)
		{
			Subscription ourSub = null;
			string eventClass = subscribeRequest.SipHeaders.Event.CanonicalForm;

			UACore.Lock(m_Subscriptions, "B22FAECE-9A52-4C61-B7FA-05B71CDA5743", "ZalriRex.SipServer.SipSubscribeDialog.m_Subscriptions");
			try
			{
				if (m_Subscriptions.TryGetValue(eventClass, out ourSub))
				{
					RemoveSubscription(ourSub);
				}
			}
			finally { UACore.Unlock(m_Subscriptions, "B22FAECE-9A52-4C61-B7FA-05B71CDA5743"); }
		}

		//Process a notify as received from a subscription (NOTIFY/2XX or NOTIFY/202)
		public void ProcessNotification(SipRequest notifyRequest)
		{
			Subscription ourSub = null;
			string eventPackage = notifyRequest.SipHeaders.Event.CanonicalForm;

			UACore.Lock(m_Subscriptions, "F2C39722-D098-4E26-8BCE-B07F7CE38C81", "ZalriRex.SipServer.SipSubscribeDialog.m_Subscriptions");
			try
			{
				// Here a NOTIFY with no matching subscription is only logged, unlike the
				// two-argument overload, which creates one.
				if (m_Subscriptions.TryGetValue(eventPackage, out ourSub))
				{
					ourSub.ProcessNotification(notifyRequest);
				}
				else
				{
					SipDialog.Monitoring.Log("Could not find a valid subscription while processing notification", MonitoringLevel.Warning);
				}
			}
			finally { UACore.Unlock(m_Subscriptions, "F2C39722-D098-4E26-8BCE-B07F7CE38C81"); }
		}

		//Process a notify from a subscriber (NOTIFY forming subscription, NOTIFY/200 or NOTIFY/202)
		public void ProcessNotification(SipRequest subscribeRequest, SipRequest notifyRequest)
		{
			Subscription ourSub = null;
			string eventPackage = notifyRequest.SipHeaders.Event.CanonicalForm;

			UACore.Lock(m_Subscriptions, "D586C5BF-34A1-4573-89AE-1C0FA3597C0E", "ZalriRex.SipServer.SipSubscribeDialog.m_Subscriptions");
			try
			{
				if (m_Subscriptions.TryGetValue(eventPackage, out ourSub))
				{
					ourSub.ProcessNotification(notifyRequest);
				}
				else
				{
					// The subscription is created from the SUBSCRIBE and the NOTIFY, registered,
					// and then given the same NOTIFY to process.
					ourSub = new Subscription(this, subscribeRequest, notifyRequest);
					AddSubscription(ourSub);
					ourSub.ProcessNotification(notifyRequest);
				}
			}
			finally { UACore.Unlock(m_Subscriptions, "D586C5BF-34A1-4573-89AE-1C0FA3597C0E"); }
		}

		//Construct and send a notify; the notify request is configured mostly by the event handler
		//of the subscription
		public void NotifyState(Subscription sub)
		{
			// Initiate supplies the in-dialog headers; the subscription then adds the
			// event-specific parts before the core sends the request.
			SipRequest notify = Initiate(SipRequest.Method.NOTIFY, null, null);

			if (!string.IsNullOrEmpty(UACore.SupportedEventPackages))
			{
				notify.SipHeaders.AllowEvents.Value = UACore.SupportedEventPackages;
			}

			sub.PrepareRequest(notify);
			m_Core.Process(notify);
		}

		//Send a subscribe to refresh an outgoing subscription
		public void RefreshSubscription(Subscription sub)
		{
			SipRequest subscribe = Initiate(SipRequest.Method.SUBSCRIBE, null, null);

			if (!string.IsNullOrEmpty(UACore.SupportedEventPackages))
			{
				subscribe.SipHeaders.AllowEvents.Value = UACore.SupportedEventPackages;
			}

			// A refresh always asks for 60 seconds, whatever the subscription's current validity.
			subscribe.SipHeaders.Event = new EventHeader(sub.EventClass);
			subscribe.SipHeaders.Expires = 60;

			m_Core.Process(subscribe);
		}

		//Notify expired, upate the notifier and remove it
		public void SubscriptionExpired(Subscription sub)
		{
			UACore.Lock(m_Subscriptions, "63209FE4-5644-482D-AF83-F0826EDDA512", "ZalriRex.SipServer.SipSubscribeDialog.m_Subscriptions");
			try
			{
				// Checked by event class, so an expiry for a class this dialog no longer holds
				// does nothing.
				if (m_Subscriptions.ContainsKey(sub.EventClass))
				{
					if (sub.Role == SubscriptionRole.Subscribing)
						NotifyState(sub); // Notify send a last notification to update the subscriber
					RemoveSubscription(sub); // Be sure to have removed the subscription
				}
			}
			finally { UACore.Unlock(m_Subscriptions, "63209FE4-5644-482D-AF83-F0826EDDA512"); }
		}

		public void NotificationReceived(Subscription sub)
		{
			m_Core.NotificationReceived(sub);
		}

		/// <summary>
		/// Returns null when this dialog has no subscription for that event class.
		/// </summary>
		public Subscription GetSubscription(string eventClass)
		{
			Subscription sub = null;

			UACore.Lock(m_Subscriptions, "7581DB88-37AC-40CC-9FBB-6EF46CCB2E8D", "ZalriRex.SipServer.SipSubscribeDialog.m_Subscriptions");
			try
			{
				m_Subscriptions.TryGetValue(eventClass, out sub);
				return sub;
			}
			finally { UACore.Unlock(m_Subscriptions, "7581DB88-37AC-40CC-9FBB-6EF46CCB2E8D"); }
		}

		static void AddSubscriptionToGlobal(Subscription sub)
		{
			UACore.Lock(m_AllSubscriptions, "7581DB88-37AC-40CC-9FBB-6EF46CCB2E8D", "ZalriRex.SipServer.SipSubscribeDialog.m_AllSubscriptions");
			try
			{
				// Add it in an ordered fashion
				int pos = m_AllSubscriptions.BinarySearch(sub);
				// BinarySearch returns the bitwise complement of the insertion point when no equal
				// element exists; ~pos turns that back into the index that keeps the list ordered.
				m_AllSubscriptions.Insert(~pos, sub);
			}
			finally { UACore.Unlock(m_AllSubscriptions, "7581DB88-37AC-40CC-9FBB-6EF46CCB2E8D"); }
		}

		static void RemoveSubscriptionFromGlobal(Subscription sub)
		{
			UACore.Lock(m_AllSubscriptions, "6C770BE5-A62A-4218-A56B-CA7289FCA5DF", "ZalriRex.SipServer.SipSubscribeDialog.m_AllSubscriptions");
			try
			{
				// Starts at the binary-search position and removes each later entry whose Key
				// equals the subscription's Key.
				int pos = m_AllSubscriptions.BinarySearch(sub);
				for (int i = pos; i < m_AllSubscriptions.Count; i++)
					if (m_AllSubscriptions[i].Key.Equals(sub.Key))
						m_AllSubscriptions.RemoveAt(i);
			}
			finally { UACore.Unlock(m_AllSubscriptions, "6C770BE5-A62A-4218-A56B-CA7289FCA5DF"); }
		}

		//One by one, verify validity of subscriptions
		static void Verify(ControlledThread owner)
		{
			Subscription subs = null;
			// Wakes about once a second; the loop ends when Wait returns false.
			while (owner.Wait(1000))
			{
				// Any exception is swallowed so the thread keeps running and tries again on the
				// next tick.
				try
				{
					UACore.Lock(m_AllSubscriptions, "42F59DD4-D771-4248-ABB5-54C25622238B", "ZalriRex.SipServer.SipSubscribeDialog.m_AllSubscriptions");
					try
					{
						// Only the head is read under the lock; CheckValidity runs after the lock
						// is released.
						if (m_AllSubscriptions.Count > 0)
							subs = m_AllSubscriptions[0];
						else
							subs = null;
					}
					finally { UACore.Unlock(m_AllSubscriptions, "42F59DD4-D771-4248-ABB5-54C25622238B"); }
					// Test only the oldest subscription because it is at the list head
					// Continue to remove subscription up to a valid or no subscription 
					while (subs != null && !subs.CheckValidity())
					{
						// The head is read again after each failed check, so the loop only moves
						// on when checking an invalid subscription takes it out of the list.
						UACore.Lock(m_AllSubscriptions, "EA028505-6531-423A-9859-1C420C3F2FA7", "ZalriRex.SipServer.SipSubscribeDialog.m_AllSubscriptions");
						try
						{
							if (m_AllSubscriptions.Count > 0)
								subs = m_AllSubscriptions[0];
							else
								subs = null;
						}
						finally { UACore.Unlock(m_AllSubscriptions, "EA028505-6531-423A-9859-1C420C3F2FA7"); }
					}
				}
				catch
				{
				}
			}
		}

		//Subscriber, add successful subscription
		private void AddSubscription(Subscription subs)
		{
			UACore.Lock(m_Subscriptions, "778F0994-BA74-4ACA-B2DC-7A0583A9AEE4", "ZalriRex.SipServer.SipSubscribeDialog.m_Subscriptions");
			try
			{
				// Registers in the dialog first, then globally, then reports to the core; a second
				// subscription with the same event class makes Add throw before the global list or
				// the core is touched.
				m_Subscriptions.Add(subs.EventClass, subs);
				AddSubscriptionToGlobal(subs);
				m_Core.SubscriptionAdded(subs);
			}
			finally { UACore.Unlock(m_Subscriptions, "778F0994-BA74-4ACA-B2DC-7A0583A9AEE4"); }
		}

		//REMOVE a successful, invalide subscription; inform Core of subscription deletion
		private void RemoveSubscription(Subscription sub)
		{
			UACore.Lock(m_Subscriptions, "F1B1959E-D70D-4774-B8BE-FB53671E4FCC", "ZalriRex.SipServer.SipSubscribeDialog.m_Subscriptions");
			try
			{
				// Order of removal: dialog list, then the core's notice, then the global list.
				m_Subscriptions.Remove(sub.EventClass);
				m_Core.SubscriptionTerminated(sub);
				RemoveSubscriptionFromGlobal(sub);

				//If all events are deleted from this dialog, destroy it
				if (m_Subscriptions.Count <= 0)
				{
					// Once no event class remains in this dialog, the core is told the whole
					// subscribe dialog has ended.
					m_Core.SubscribeDialogTerminated(this);
				}
			}
			finally { UACore.Unlock(m_Subscriptions, "F1B1959E-D70D-4774-B8BE-FB53671E4FCC"); }
		}
	}
}
