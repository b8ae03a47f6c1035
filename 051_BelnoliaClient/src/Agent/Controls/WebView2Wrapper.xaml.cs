/*
 * Wraps a WPF WebView2 control behind IBelnoliaBrowser and passes its navigation, source and title
 * events on to subscribers. The CoreWebView2 starts asynchronously, so Navigate and
 * AddObjectForScripting store their argument under m_Sync until initialization completes. The
 * initialization-completed handler then sets the ready flag, registers any pending host object,
 * hooks title changes and navigates to the stored URL. The host object is published as
 * "objectForScripting". Unless PreventExternalReplace is set, each new document also gets it as
 * window.external. Init may create an extension type named in the client settings, and Detach
 * disposes that extension.
 */
using System;
using System.Diagnostics;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Belnolia.Client;
using Belnolia.Client.Controls;

namespace Belnolia.Client.Agent.Controls
{
	/// <summary>
	/// Interaction logic for WebView2Wrapper.xaml
	/// </summary>
	public partial class WebView2Wrapper : IBelnoliaBrowser, IDisposable
	{
		/// <summary>
		/// Set only by the initialization-completed handler, even when IsSuccess is false. It is
		/// guarded by m_Sync and decides whether calls act now or are deferred.
		/// </summary>
		bool m_CoreWebView2Ready = false;
		/// <summary>
		/// Pending values kept until the core is ready; a later call overwrites an earlier one, so
		/// only the last is replayed.
		/// </summary>
		object m_ObjectForScripting = null;
		string m_NavigateSource = null;
		BrowserOptions m_Options = BrowserOptions.None;


		HttpLink m_ClientLink = null;
		ContactInfo m_ContactInfo = null;

		IBrowserExtension m_BrowserExtension;


		/// <summary>
		/// Copies the WebView2 arguments into NavigatingEventArgs so subscribers can cancel the
		/// navigation through their own Cancel flag.
		/// </summary>
		private void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
		{
			Trace.WriteLine($"Navigating to {e.Uri} ({e.IsUserInitiated} - {e.IsRedirected})");
			if (this.Navigating != null)
			{
				NavigatingEventArgs args = new NavigatingEventArgs
				{
					Uri = e.Uri,
					IsUserInitiated = e.IsUserInitiated,
					Cancel = e.Cancel
				};
				this.Navigating(sender, args);
				// Writing Cancel back is what actually stops the WebView2 navigation.
				e.Cancel = args.Cancel;
			}
		}

		private void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
		{
			Trace.WriteLine($"Navigated to {e.NavigationId} ({e.IsSuccess} - {e.HttpStatusCode})");

			// Subscribers receive null event arguments here.
			if (this.Navigated != null)
				this.Navigated(sender, null);
		}

		private void WebView_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
		{
			// The URI is read from the control's Source, because the event arguments carry only
			// IsNewDocument.
			Trace.WriteLine($"Source changed to {webView.Source.AbsoluteUri} ({e.IsNewDocument})");
			if (this.SourceChanged != null)
			{
				this.SourceChanged(sender, new SourceChangedEventArgs
				{
					Uri = webView.Source.AbsoluteUri,
					IsNewDocument = e.IsNewDocument
				});
			}
		}

		private void CoreWebView2_DocumentTitleChanged(object sender, object e)
		{
			Trace.WriteLine("Title changed to " + webView.CoreWebView2.DocumentTitle + " (" + webView.Source?.AbsoluteUri + ")");
			if (TitleChanged != null)
			{
				TitleChanged(sender, new TitleChangedEventArgs
				{
					Uri = webView.Source?.AbsoluteUri,
					Title = webView.CoreWebView2.DocumentTitle
				});
			}
		}

		private object m_Sync = new object();
		public WebView2Wrapper() : this(null)
		{
		}

		/// <summary>
		/// prms is parsed as a BrowserOptions name or number, such as "PreventExternalReplace" or
		/// "1". A string that fails to parse leaves m_Options at None.
		/// </summary>
		public WebView2Wrapper(string prms)
		{
			if (!string.IsNullOrEmpty(prms))
			{
				Enum.TryParse(prms, out m_Options);
			}
			Trace.WriteLine("Init WebView2Wrapper start");
			InitializeComponent();
			webView.NavigationCompleted += WebView_NavigationCompleted;
			webView.NavigationStarting += WebView_NavigationStarting;
			webView.Loaded += WebView_Loaded;
			webView.ContentLoading += WebView_ContentLoading;
			webView.SourceChanged += WebView_SourceChanged;

			// Not awaited, so the constructor returns before the core exists; readiness is
			// signalled through the initialization-completed handler.
			webView.EnsureCoreWebView2Async();
			Trace.WriteLine("Init WebView2Wrapper end");
		}

		private void WebView_ContentLoading(object sender, CoreWebView2ContentLoadingEventArgs e)
		{
			Trace.WriteLine($"Loading {e.NavigationId}");
		}

		private void WebView_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			Trace.WriteLine("Loading");
		}

		public void AddObjectForScripting(object obj)
		{
			try
			{
				Trace.WriteLine("Add object for scipting " + (obj == null ? "obj is null" : "obj is not null"));
				// The lock keeps the ready check and the deferred store atomic with respect to the
				// initialization-completed handler.
				lock (m_Sync)

				{
					if (this.m_CoreWebView2Ready)
					{
						if (webView != null)
						{
							Trace.WriteLine("webview is not null");
						}
						else
						{
							Trace.WriteLine("webview is null");
						}

						if (webView.CoreWebView2 != null)
						{
							Trace.WriteLine("webview.coreWebView2 is not null");
						}
						else
						{
							Trace.WriteLine("webview.coreWebView2 is null");
						}
						// Any earlier registration is removed first; the exception thrown when
						// none exists is ignored.
						try
						{
							webView.CoreWebView2.RemoveHostObjectFromScript("objectForScripting");
						}
						catch
						{

						}
						webView.CoreWebView2.AddHostObjectToScript("objectForScripting", obj);
						// With the flag clear, a script runs in every new document and aliases
						// window.external to the synchronous host-object proxy.
						if ((m_Options & BrowserOptions.PreventExternalReplace) == 0)
						{
							webView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("window.external = window.chrome.webview.hostObjects.sync.objectForScripting");
						}
					}
					else
						this.m_ObjectForScripting = obj;
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine(e.ToString());
			}
		}

		public bool IsNullOrEmptyNavigation
		{
			get
			{
				// about:blank counts as empty, matching what Dispose navigates to.
				return (webView.Source == null || webView.Source.ToString() == "about:blank"); ;
			}
		}

		public object Document
		{
			get
			{
				return null;
			}
		}

		public string Title
		{
			get
			{
				return webView.CoreWebView2.DocumentTitle;
			}
		}

		public string Uri
		{
			get
			{
				return webView.Source.AbsoluteUri;
			}
		}

		public event System.Windows.Navigation.NavigatedEventHandler Navigated;

		public event NavigatingEventHandler Navigating;

		public event SourceChangedEventHandler SourceChanged;

		public event TitleChangedEventHandler TitleChanged;

		public void Navigate(string strUrl)
		{
			try
			{
				lock (m_Sync)
				{
					if (this.m_CoreWebView2Ready)
					{
						// An invalid or relative URL makes new Uri throw; the exception is logged
						// and nothing navigates.
						webView.Source = new Uri(strUrl);
						System.Diagnostics.Trace.WriteLine("Navigate to " + strUrl);
					}
					else
						m_NavigateSource = strUrl;
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine(e.ToString());
			}
		}

		public bool Init(HttpLink httpLink, ContactInfo contact)
		{
			m_ClientLink = httpLink;
			m_ContactInfo = contact;

			try
			{
				// The setting must name a type that Type.GetType can resolve. That type needs a
				// constructor taking (wrapper, link, contact) and must implement
				// IBelnoliaBrowserExtension, or the field stays null.
				Type t = Type.GetType(m_ClientLink.ClientSettings["BrowserExtension"] ?? "");
				if(t != null)
				{
					m_BrowserExtension = Activator.CreateInstance(t, this, httpLink, contact) as IBrowserExtension;
				}
			}

			catch (Exception x)
			{

				Trace.WriteLine(x.Message, "BrowserExtension");
			}
			// Returns true even when the extension could not be created.
			return true;
		}

		public void Detach()
		{
			if (m_ClientLink != null) m_ClientLink = null;
			if (m_ContactInfo != null) m_ContactInfo = null;
			if(m_BrowserExtension != null)
			{
				m_BrowserExtension.Dispose();
				m_BrowserExtension = null;
			}
		}

		public void Dispose()
		{
			try
			{
				// Navigates to about:blank before disposing. Any exception is swallowed, including
				// the one from a repeated call after webView was set to null.
				webView.Source = new Uri("about:blank");
				webView.Dispose();
				webView = null;
			}
			catch
			{
			}
		}

		private void webView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
		{
			Trace.WriteLine("webView_CoreWebView2InitializationCompleted");
			try
			{
				if (!e.IsSuccess)
				{
					Trace.WriteLine("Failed " + e.InitializationException.Message);
				}
				lock (m_Sync)
				{
					// The flag is set before the pending work, so calls made after this point act
					// directly.
					m_CoreWebView2Ready = true;
					Trace.WriteLine("webView_CoreWebView2InitializationCompleted object for scripting starting");
					if (m_ObjectForScripting != null)
					{
						try
						{
							webView.CoreWebView2.RemoveHostObjectFromScript("objectForScripting");
						}
						catch
						{

						}

						webView.CoreWebView2.AddHostObjectToScript("objectForScripting", m_ObjectForScripting);
						if ((m_Options & BrowserOptions.PreventExternalReplace) == 0)
						{
							webView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("window.external = window.chrome.webview.hostObjects.sync.objectForScripting");
						}
					}

					// The title event is hooked here because CoreWebView2 is null before
					// initialization.
					webView.CoreWebView2.DocumentTitleChanged += CoreWebView2_DocumentTitleChanged;

					// Replays the navigation stored by Navigate before the core was ready.
					if (m_NavigateSource != null)
					{
						webView.Source = new Uri(m_NavigateSource);
					}
				}
			}
			catch
			{ }
		}
	}
}
