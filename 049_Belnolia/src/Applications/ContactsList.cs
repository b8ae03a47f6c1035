/*
 * Keeps one session's contact list and, beside it, a process-wide index from contact id to the
 * sessions holding that contact. The index is shared by every instance and guarded by locking the
 * index object itself. Add and Remove update both the local list and the index whenever a session
 * is set, and Clear removes items one at a time through Remove so the index stays in step. An
 * index entry holds a single session until a second one arrives, and from then on it holds a list.
 * Find locks the agent state object for up to five seconds before searching.
 */
using System;
using System.Collections.Generic;
using ZalriRex.ApplicationServer;

namespace Belnolia.Applications
{
	class ContactsList : IList<ContactInfo>, IDisposable
	{
		private List<ContactInfo> m_List = new List<ContactInfo>();

		private IHttpSession m_Session;
		private ClientApp.AgentStateMachine m_State;


		// Store references with to session(s)
		// contactId is associated with a session
		// A contact can be associated with several sessions
		// A session has zero or one contact association
		private static SortedList<string, object /*(IHttpSession or List<IHttpSession>)*/> m_GlobalContacts = new SortedList<string, object>();

		/// <summary>
		/// Returns every session indexed for the contact, or null if none or on error. A single
		/// stored session is wrapped in a new one-element list; a stored list is returned as a copy.
		/// </summary>
		public static List<IHttpSession> GetAssociatedSession(string contactId)
		{
			lock (m_GlobalContacts)
			{
				try
				{
					if (m_GlobalContacts.ContainsKey(contactId))
					{
						List<IHttpSession> sessions = m_GlobalContacts[contactId] as List<IHttpSession>;
						if (sessions == null)
						{
							IHttpSession oneSession = m_GlobalContacts[contactId] as IHttpSession;
							if (oneSession != null)
							{
								sessions = new List<IHttpSession>();
								sessions.Add(oneSession);
							}
						}
						return sessions == null ? null : new List<IHttpSession>(sessions);
					}
				}
				catch { }
				// Reached when the id is absent or when the lookup throws, because the catch
				// swallows every exception.
				return null;
			}
		}


		private ContactsList()
		{
		}

		/// <summary>
		/// The session may be null; contacts are then kept only in the local list and never
		/// indexed.
		/// </summary>
		public ContactsList(IHttpSession session, ClientApp.AgentStateMachine state)
		{
			this.m_Session = session;
			this.m_State = state;
		}

		public ContactInfo Find(string contactId)
		{
			if (System.Threading.Monitor.TryEnter(this.m_State, 5000))
			{
				// Matching ignores case and returns the first matching contact, or null if there
				// is none.
				try { return m_List.Find(C => C.Id.Equals(contactId, StringComparison.OrdinalIgnoreCase)); }
				finally { System.Threading.Monitor.Exit(this.m_State); }
			}
			else
			{
				// On a 5000 ms timeout the failure is logged under the "ContactInfo" category and
				// treated as not found.
				System.Diagnostics.Trace.WriteLine("State locking too long, failed", "ContactInfo");
				return null;
			}
		}

		bool m_Disposed = false;
		/// <summary>
		/// The m_Disposed flag makes repeat calls do nothing; Clear then drops this session's index
		/// entries.
		/// </summary>
		void IDisposable.Dispose()
		{
			if (!m_Disposed)
			{
				m_Disposed = true;
				m_State = null;
				this.Clear();
			}
		}

		#region IList<ContactInfo> Members

		public int IndexOf(ContactInfo item)
		{
			return m_List.IndexOf(item);
		}

		public void Insert(int index, ContactInfo item)
		{
			throw new NotImplementedException();
		}

		public void RemoveAt(int index)
		{
			throw new NotImplementedException();
		}

		public ContactInfo this[int index]
		{
			get
			{
				return m_List[index];
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		#endregion

		#region ICollection<ContactInfo> Members

		public void Add(ContactInfo item)
		{
			m_List.Add(item);

			// Also store a reference to the item with the session
			if (m_Session != null)
			{
				try
				{
					lock (m_GlobalContacts)
					{
						// Example: the first Add for id X stores session s1 itself, and a second
						// Add for X turns the entry into the list [s1, s2]. Later sessions are
						// appended, even one already present.
						if (m_GlobalContacts.ContainsKey(item.Id))
						{
							List<IHttpSession> sessions = m_GlobalContacts[item.Id] as List<IHttpSession>;
							if (sessions == null)
							{
								sessions = new List<IHttpSession>();
								IHttpSession oneSession = m_GlobalContacts[item.Id] as IHttpSession;
								if (oneSession != null)
								{
									sessions.Add(oneSession);
								}
								m_GlobalContacts[item.Id] = sessions;
							}
							sessions.Add(m_Session);
						}
						else
						{
							m_GlobalContacts.Add(item.Id, m_Session);
						}
					}
				}
				catch { }
			}
		}

		public void Clear()
		{
			if (m_Session != null)
			{
				// Also remove the reference(s) to the item(s) related to the session
				try
				{
					lock (m_GlobalContacts)
					{
						// Each Remove takes m_List[0] off the list, so the loop ends when the list
						// is empty. Remove locks the index again, which Monitor allows on the same
						// thread.
						while (m_List.Count > 0)
						{
							Remove(m_List[0]);
						}
					}
				}
				catch { }
			}
			else
			{
				// With no session there are no index entries to clean, so the list is simply
				// emptied.
				m_List.Clear();
			}
		}

		public bool Contains(ContactInfo item)
		{
			return m_List.Contains(item);
		}

		public void CopyTo(ContactInfo[] array, int arrayIndex)
		{
			throw new NotImplementedException();
		}

		public int Count
		{
			get { return m_List.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Remove(ContactInfo item)
		{

			if (m_Session != null)
			{
				// Also remove the reference(s) to the item(s) related to the session
				try
				{
					lock (m_GlobalContacts)
					{
						if (m_GlobalContacts.ContainsKey(item.Id))
						{
							List<IHttpSession> sessions = m_GlobalContacts[item.Id] as List<IHttpSession>;
							if (sessions != null)
							{
								// Entries are compared by SessionID, not by reference, and every
								// entry for this session is removed. The i-- re-checks the slot
								// that shifted down after a removal.
								for (int i = 0; i < sessions.Count; i++)
								{
									if (sessions[i].SessionID == m_Session.SessionID)
									{
										sessions.RemoveAt(i);
										i--;
									}
								}
								// An emptied list is dropped, so the id leaves the index entirely.
								if (sessions.Count == 0)
								{
									m_GlobalContacts.Remove(item.Id);
								}
							}
							else
							{
								if ((m_GlobalContacts[item.Id] as IHttpSession).SessionID == m_Session.SessionID)
								{
									m_GlobalContacts.Remove(item.Id);
								}
							}
						}
					}
				}
				catch { }
			}

			// The local list is updated whatever happened to the index, and its result is what the
			// caller gets.
			return m_List.Remove(item);
		}

		#endregion

		#region IEnumerable<ContactInfo> Members

		public IEnumerator<ContactInfo> GetEnumerator()
		{
			return m_List.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return m_List.GetEnumerator();
		}

		#endregion

	}
}
