using System;
using Belnolia.Client;
using Belnolia.Client.Agent;
using Belnolia.Client.Controls;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The Salesforce extension as the client's browser loads it (WebView2Wrapper.Init: the type of
    /// the "BrowserExtension" client setting, created with the browser, the link and the contact).
    /// </summary>
    public class SalesForceTests
    {
        internal sealed class Browser : IBelnoliaBrowser
        {
            public event NavigatingEventHandler Navigating;
            public event SourceChangedEventHandler SourceChanged;
            public event TitleChangedEventHandler TitleChanged;

            public bool Navigate(string uri)
            {
                NavigatingEventArgs args = new NavigatingEventArgs { Uri = uri, IsUserInitiated = true };
                if (Navigating != null) Navigating(this, args);
                if (!args.Cancel && SourceChanged != null) SourceChanged(this, new SourceChangedEventArgs { Uri = uri, IsNewDocument = true });
                if (!args.Cancel && TitleChanged != null) TitleChanged(this, new TitleChangedEventArgs { Uri = uri, Title = "Salesforce" });
                return !args.Cancel;
            }
        }

        [Fact]
        public void TelLinkBecomesNewCallOfTheContact()
        {
            using (Listener clientApp = new Listener(r => Tuple.Create(200, "")))
            {
                HttpLink link = new HttpLink(clientApp.Uri("/agent/"));
                link.ClientSettings["BrowserExtension"] = "Belnolia.Client.SalesForce.BrowserExtension, BelnoliaClientSalesForce";
                ContactInfo contact = new ContactInfo(link, "C1", "LIST7");
                Browser browser = new Browser();
                IBrowserExtension extension = (IBrowserExtension)Activator.CreateInstance(Type.GetType(link.ClientSettings["BrowserExtension"], true), browser, link, contact);

                Assert.True(browser.Navigate("https://example.lightning.force.com/lightning/r/Contact/003AB0000012345/view"));
                // A short id segment is no contact: the last one seen stays.
                Assert.True(browser.Navigate("https://example.lightning.force.com/lightning/r/Contact/home/"));
                Assert.Empty(clientApp.Requests);

                Assert.False(browser.Navigate("tel:+3221234567"));
                Listener.Request call = Assert.Single(clientApp.Requests);
                Assert.Equal("POST", call.Method);
                Assert.Equal("/agent/?action=VoiceNewCall&fmt=uri", call.Url);
                Assert.Equal(new[] { "+3221234567", "CuId=003AB0000012345", "LsId=LIST7" },
                    Array.ConvertAll(call.Body.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries), Uri.UnescapeDataString));

                extension.Dispose();
                Assert.True(browser.Navigate("tel:+3221234567"));
                Assert.Single(clientApp.Requests);
            }
        }
    }
}
