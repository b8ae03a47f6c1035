/*
 * Models one HTTP request on a client channel. After the headers arrive it takes an optional
 * session id from a "/~id" URL prefix and builds the absolute Url. The request is queued at most
 * once on the shared SequentialHandler, keyed by session id plus client endpoint, either when
 * AcceptBodyTransfer accepts it or when it completes. A handler thread then calls ProcessFromPool,
 * which finds the domain settings by origin domain id or host, hands the request to that
 * IApplication, and sends 400, 404 or 500 when a step fails. The handler, settings and counters
 * are static and are set once from AppDomain data.
 */
using System;
using System.Threading;

using ZalriRex.Tools.Diagnostics;
using ZalriRex.Tools.Threading;

using ZalriRex.ApplicationServer.Configuration;
using static ZalriRex.ApplicationServer.Diagnostics.PerformanceCounters;

namespace ZalriRex.ApplicationServer
{
	public class HttpRequest : BaseMessage
	{
		static HttpRequest()
		{
			// Counters are bound only when the AppDomain value is a boxed true. Bind errors are
			// traced instead of thrown, because an exception escaping a static constructor makes
			// the type unusable.
			if(AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool? == true)
			{
				try
				{
					HttpCounters.Bind(typeof(HttpRequest));
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine((ex.InnerException ?? ex).ToString());
				}
			}

			m_ReqSeqHandler = new SequentialHandler( 8, "HTTP sequential handler", ProcessFromPool, ThreadPriority.Normal );
			m_HttpSettings = AppDomain.CurrentDomain.GetData("HttpSettings") as HttpSettingsContainer;

			if(AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as bool? == true)
			{
				m_ReqSeqHandler.QueueCounter = HttpServerQueueLength;
				m_ReqSeqHandler.ProcessingCounter = HttpServerProcessingCounter;
			}
		}

		public HttpRequest(IClientChannel clientChannel, IDomainTypeProvider domainTypeProvider) 
			: base(clientChannel, domainTypeProvider)
		{
		}

		/// <summary>
		/// The handler passes its items as object, so this adapter casts back and calls the
		/// instance method.
		/// </summary>
		private static void ProcessFromPool(object request)
		{
			((HttpRequest)request).ProcessFromPool();
		}

		public HttpDomainSettings DomainSettings
		{
			get;
			internal set;
		}

		public HttpApplicationSettings ApplicationSettings
		{
			get;
			internal set;
		}

		public void SetUserName(string userName)
		{
			this.m_UserName = userName;
		}

		public void SetSessionId(string sessionId)
		{
			this.m_SessionID = sessionId;
		}

		public void SetSessionLess(bool value = true)
		{
			this.m_SessionLess = value;
			// Clearing the id to null makes a later SetHeadersReceived treat it as not yet set.
			if (this.m_SessionLess)
			{
				this.m_SessionID = null;
			}
		}

		protected override void SetHeadersReceived()
		{
			base.SetHeadersReceived();

			try
			{
				if (this.m_SessionID == null)
				{
					if (this.m_RawURL.StartsWith("/~"))
					{
						// For "/~abc/page", the next '/' is at index 5, so the id is "abc" and the
						// raw URL becomes "/page". For "/~abc" the end is the length, so the id is
						// "abc" and the URL becomes "".
						int iEndSession = m_RawURL.IndexOf('/', 1);
						if (iEndSession < 0)
						{
							iEndSession = m_RawURL.Length;
						}
						m_SessionID = m_RawURL.Substring(2, iEndSession - 2);
						m_RawURL = m_RawURL.Substring(iEndSession);
					}
					else
					{
						// An empty id marks "no session" and stays distinct from null, so the URL
						// is not parsed again.
						m_SessionID = String.Empty;
					}
				}

				// If this throws, the error is logged and m_Url stays null. AcceptBodyTransfer
				// then returns false and ProcessFromPool replies 400.
				m_Url = new Uri("http://" + (m_Host ?? "") + m_RawURL);
			}
			catch (Exception ex)
			{
				Monitoring.Log(ex);
			}
		}

		protected override void SetCompleted()
		{
			base.SetCompleted();
			// AcceptBodyTransfer may already have queued this request; the flag stops it being
			// queued twice.
			if (!this.m_Enqueued)
			{
				try
				{
					m_ReqSeqHandler.Enqueue(this, m_SessionID + (m_ClientChannel.ClientEndPoint?.ToString() ?? "") );
					m_Enqueued = true;
				}
				catch
				{
					BasePacket.Monitoring.Log("Http client disconnected before request was queued for processing");
				}
			}
		}

		public override void SetAsync(bool eventRequest)
		{
			base.SetAsync(eventRequest);

			try
			{
				// The channel state is created on first use, and the list is changed under a lock
				// on that state.
				HttpClientChannelState state = m_ClientChannel.ClientState as HttpClientChannelState;
				if (state == null)
				{
					state = new HttpClientChannelState();
					m_ClientChannel.ClientState = state;
				}
				lock (state) { state.Requests.Add(this); }
			}
			catch (Exception ex)
			{
				Monitoring.Log(ex);
			}
		}

		#region IHttpRequest

		public override Uri Url
		{
			get { return m_Url; }
		}

		public override IHttpResponse Response
		{
			get
			{
				// The check is repeated inside the lock so concurrent callers share one
				// HttpResponse.
				if (m_Response == null)
				{
					lock (this)
					{
						if (m_Response == null)
						{
							m_Response = new HttpResponse(this);
						}
					}
				}
				return m_Response;
			}

		}

		#endregion

		/// <summary>
		/// Returns false when the host, URL, domain settings or application is missing. Otherwise
		/// it stores Application and queues the request now, unless HandleAfterCompletion is set,
		/// so processing can start before the body ends.
		/// </summary>
		protected override bool AcceptBodyTransfer()
		{
			if (m_Host == null || m_Url == null)
			{
				return false;
			}

			HttpDomainSettings httpDomainSettings;

			if (this.OriginValidation != null && !String.IsNullOrEmpty(this.OriginValidation.DomainId))
			{
				httpDomainSettings = HttpDomainSettings.GetDomainSettingsById(DomainType, this.OriginValidation.DomainId) as HttpDomainSettings;
			}
			else
			{
				httpDomainSettings = HttpDomainSettings.GetDomainSettings(DomainType, this.m_Host) as HttpDomainSettings;
			}

			IApplication application = null;

			if (httpDomainSettings == null)
			{
				return false;
			}

			application = httpDomainSettings.Instance as IApplication;

			if (application == null)
			{
				return false;
			}

			this.Application = application;
			application.IsAuthorized(this, base.User);
			if (m_Enqueued == false && this.HandleAfterCompletion == false)
			{
				try
				{
					m_ReqSeqHandler.Enqueue(this, m_SessionID + this.m_ClientChannel.ClientEndPoint.ToString());
					m_Enqueued = true;
				}
				catch
				{
					BasePacket.Monitoring.Log("Http client disconnected before request was queued for processing");
				}
			}
			return true;
		}

		protected void ProcessFromPool()
		{
			// Application is already set when AcceptBodyTransfer ran; otherwise it is looked up
			// here in the same way.
			IApplication application = this.Application;

			if (application == null)
			{
				if (this.m_Host == null || this.m_Url == null)
				{
					new HttpResponse(this).SendError(400);
					return;
				}

				HttpDomainSettings httpDomainSettings;

				if (this.OriginValidation != null && !String.IsNullOrEmpty(this.OriginValidation.DomainId))
				{
					httpDomainSettings = HttpDomainSettings.GetDomainSettingsById(DomainType, this.OriginValidation.DomainId) as HttpDomainSettings;
				}
				else
				{
					httpDomainSettings = HttpDomainSettings.GetDomainSettings(DomainType, this.m_Host) as HttpDomainSettings;
				}

				if (httpDomainSettings == null)
				{
					new HttpResponse(this).SendError(404);
					return;
				}
				else
				{
					this.Application = httpDomainSettings.Instance as IApplication;
					application = Application;
				}
			}

			// Domain settings whose Instance is not an IApplication end here with 500.
			if (application == null)
			{
				new HttpResponse(this).SendError(500);
				return;
			}

			try
			{
				application.ProcessRequest(this);
			}
			catch (Exception ex)
			{
				// An exception from the application is logged and answered with 500.
				Monitoring.Log(ex);
				new HttpResponse(this).SendError(500);
			}

		}

		protected HttpResponse m_Response;
		protected Uri m_Url;
		/// <summary>
		/// Set once the request is queued; shared by SetCompleted and AcceptBodyTransfer.
		/// </summary>
		protected bool m_Enqueued;

		static HttpSettingsContainer m_HttpSettings;
		static SequentialHandler m_ReqSeqHandler;

		static PerformanceCounter HttpServerQueueLength;
		static PerformanceCounter HttpServerProcessingCounter;
	}
}
