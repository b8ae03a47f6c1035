/*
 * Base for hosted applications. Load records the ID, settings and domain from the definition, and
 * the other hooks accept everything, with GetCredential returning null, so a subclass only has to
 * supply ProcessRequest. A sorted string store backs Add, Remove and the indexer.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Net;

namespace ZalriRex.ApplicationServer
{
	using Diagnostics;

	public abstract class BaseApplication : IApplication2
	{
		#region IApplicationServerCustomObject Members

		/// <summary>
		/// SortedList.Add throws on a duplicate key, while the indexer setter overwrites the
		/// existing value.
		/// </summary>
		public virtual void Add(string key, String value)
		{
			m_Data.Add(key, value);
		}

		public virtual void Remove(string key)
		{
			m_Data.Remove(key);
		}

		#endregion
		protected static IMonitoring Monitoring;
		protected string m_AppID;
		protected NameValueCollection m_Settings;
		protected IDomain m_Domain;

		static BaseApplication()
		{
			// Reads the monitor stored in the current AppDomain's "Monitoring" slot; the fallback
			// keeps Monitoring non-null for every subclass.
			Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
			if (Monitoring == null)
                Monitoring = new NullMonitoring();
		}

		#region IApplication Members

		public string ApplicationID
		{
			get { return m_AppID; }
		}

		public NameValueCollection Settings
		{
			get { return m_Settings; }
		}

		public IDomain Domain
		{
			get { return m_Domain; }
		}

		public virtual bool Load(string appID, IApplicationDefinition appDefinition)
		{
			m_AppID = appID;
			m_Settings = appDefinition.Settings;
			m_Domain = appDefinition.Domain;
			return true;
		}

		public abstract void ProcessRequest(IHttpRequest request);

		public virtual bool Start()
		{
			return true;
		}

		public virtual bool Unload()
		{
			return true;
		}

		public virtual bool Authorize(NetworkCredential credential, IHttpSession session)
		{
			return true;
		}

		public virtual NetworkCredential GetCredential(string userName, IHttpSession session)
		{
			return null;
		}

		public virtual bool AcceptBodyTransfer(IHttpRequest request)
		{
			return true;
		}

		public virtual string this[string key]
		{
			// A missing key or a non-string value reads as null.
			get { return m_Data[key] as string; }
			set { m_Data[key] = value; }
		}

		#endregion

		protected SortedList m_Data = new SortedList();
	}
}
