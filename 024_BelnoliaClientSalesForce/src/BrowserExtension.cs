/*
 * Watches an embedded browser so that Salesforce contact pages and phone links feed the call
 * agent. As pages load, the source handler remembers the contact id from the address. When a tel:
 * link is clicked, the navigation handler cancels it and starts a phone call through the contact,
 * passing that remembered id. The constructor subscribes the handlers, and Dispose unsubscribes
 * them once.
 */
namespace Belnolia.Client.SalesForce
{
    using System;
    using Belnolia.Client.Agent;
    using Belnolia.Client.Controls;
    // The client's link is Belnolia.Client.HttpLink, the type WebView2Wrapper hands in.
    using ClientLinks = Belnolia.Client;

    public class BrowserExtension : IBrowserExtension, IDisposable
    {
        private bool Disposed = false;
        private IBelnoliaBrowser m_Browser = null;
        private ClientLinks.HttpLink m_ClientLink = null;
        private ContactInfo m_ContactInfo = null;
        /// <summary>
        /// Holds the last contact id seen. It stays null until a contact page loads, so a call
        /// started before then carries no id.
        /// </summary>
        private string m_SalesForceContactId;

        public BrowserExtension(IBelnoliaBrowser browser, ClientLinks.HttpLink clientLink, ContactInfo contact)
        {
            m_Browser = browser;
            m_ClientLink = clientLink;
            m_ContactInfo = contact;

            browser.Navigating += Browser_Navigating;
            browser.SourceChanged += Browser_SourceChanged;
            browser.TitleChanged += Browser_TitleChanged;
        }

        private void Browser_TitleChanged(object sender, TitleChangedEventArgs e)
        {
        }

        private void Browser_SourceChanged(object sender, SourceChangedEventArgs e)
        {
            int p = e.Uri.IndexOf("/r/Contact/");
            if (p > 0)
            {
                // The offset 11 is the length of "/r/Contact/". For example,
                // ".../r/Contact/003ABCDEFGHIJKL/view" yields "003ABCDEFGHIJKL".
                string id = e.Uri.Substring(p + 11).Split('/')[0];
                // A shorter segment leaves the previous id in place.
                if (id.Length >= 12) m_SalesForceContactId = id;
            }
        }

        public void Dispose()
        {
            if (!Disposed)
            {
                // Setting the flag first makes any repeated Dispose call do nothing.
                Disposed = true;

                m_Browser.Navigating -= Browser_Navigating;
                m_Browser.SourceChanged -= Browser_SourceChanged;
                m_Browser.TitleChanged -= Browser_TitleChanged;

                m_Browser = null;
                m_ClientLink = null;
                m_ContactInfo = null;

                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Intercept phone number clicked on the salesforce page to start manually a new call
        /// </summary>
        private void Browser_Navigating(object sender, NavigatingEventArgs e)
        {
            if (e.Uri.StartsWith("tel:", StringComparison.OrdinalIgnoreCase))
            {
                // Cancelling stops the browser from handling the tel: link itself.
                e.Cancel = true;

                if (string.IsNullOrEmpty(m_ContactInfo.ContactListId))
                {
                }

                // Substring(4) drops the "tel:" prefix, so "tel:+3312345" dials "+3312345".
                m_ContactInfo.NewCall(e.Uri.Substring(4), ContactMedia.Phone, null, null, m_SalesForceContactId, m_ContactInfo.ContactListId, null);
            }
        }
    }
}
