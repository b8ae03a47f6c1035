using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Belnolia.Client.Admin.FacebookPlugin;
using Belnolia.Client.Admin.Reusable;
using Facebook;
using WebBrowser = System.Windows.Forms.WebBrowser;

namespace Belnolia.Client.Admin.PageAccessTokenExtractor
{
    /// <summary>
    /// What the Facebook sign-in gave: the application, the signed-in (managing) user, the pages the
    /// user manages, and the long-lived access token.
    /// </summary>
    public class TokenExtractorModel : StepModel
    {
        private readonly ObservableCollection<Page> m_Pages = new ObservableCollection<Page>();
        private string m_LongLivedToken;

        public string ApplicationId { get; set; }
        public string ApplicationSecret { get; set; }
        public string ManagingUserId { get; set; }
        public ObservableCollection<Page> Pages { get { return m_Pages; } }
        public bool HasPage { get { return m_Pages.Count > 0; } }
        public Page Page { get { return HasPage ? m_Pages[0] : null; } }

        public string LongLivedToken
        {
            get { return m_LongLivedToken; }
            set { m_LongLivedToken = value; FirePropertyChanged("LongLivedToken"); }
        }

        public bool HasLongLivedToken { get { return !string.IsNullOrEmpty(m_LongLivedToken); } }
    }

    /// <summary>
    /// Signs the user in to Facebook in the dialog's browser (the OAuth dialog of the application,
    /// which sends the token to the remote script page), then asks the Graph API for the user, the
    /// long-lived token and the pages the user manages; DoneExtractingEvent comes on the browser's
    /// thread when it is over, with or without pages.
    /// </summary>
    public class TokenExtractorController
    {
        private readonly WebBrowser m_Browser;
        private readonly TokenExtractorModel m_Model = new TokenExtractorModel();
        private string m_RedirectUri;

        public event Action DoneExtractingEvent;

        public TokenExtractorController(WebBrowser browser)
        {
            m_Browser = browser;
            m_Browser.Navigated += (s, e) =>
            {
                string url = e.Url.ToString();
                int token = url.IndexOf("access_token=", StringComparison.Ordinal);
                if (m_RedirectUri != null && url.StartsWith(m_RedirectUri, StringComparison.OrdinalIgnoreCase) && token > 0)
                {
                    string userToken = url.Substring(token + 13).Split('&')[0];
                    Task.Factory.StartNew(() => Extract(Uri.UnescapeDataString(userToken)));
                }
            };
        }

        public TokenExtractorModel GetModel()
        {
            return m_Model;
        }

        public void StartExtraction(string applicationId, string applicationSecret, string remoteUriFile)
        {
            m_Model.ApplicationId = applicationId;
            m_Model.ApplicationSecret = applicationSecret;
            m_RedirectUri = remoteUriFile;
            string dialog = "https://www.facebook.com/dialog/oauth?client_id=" + Uri.EscapeDataString(applicationId) +
                "&redirect_uri=" + Uri.EscapeDataString(remoteUriFile) + "&response_type=token&scope=manage_pages";
            m_Browser.BeginInvoke(new Action(() => m_Browser.Navigate(dialog)));
        }

        private void Extract(string userToken)
        {
            List<Page> pages = new List<Page>();
            try
            {
                m_Model.Information = "Signed in, reading the user's pages";
                FacebookClient client = new FacebookClient(userToken);
                m_Model.ManagingUserId = (string)((JsonObject)client.Get("me"))["id"];
                JsonObject exchange = (JsonObject)client.Get("oauth/access_token?grant_type=fb_exchange_token&client_id=" + Uri.EscapeDataString(m_Model.ApplicationId) +
                    "&client_secret=" + Uri.EscapeDataString(m_Model.ApplicationSecret) + "&fb_exchange_token=" + Uri.EscapeDataString(userToken));
                client.AccessToken = (string)exchange["access_token"];
                foreach (object item in (IEnumerable<object>)((JsonObject)client.Get("me/accounts"))["data"])
                {
                    JsonObject page = (JsonObject)item;
                    pages.Add(new Page((string)page["id"], (string)page["name"], (string)page["access_token"]));
                }
                m_Model.LongLivedToken = client.AccessToken;
                m_Model.Information = "Pages read";
            }
            catch (Exception e)
            {
                m_Model.Information = "Extraction failed: " + e.Message;
            }
            m_Browser.Invoke(new Action(() =>
            {
                foreach (Page page in pages) m_Model.Pages.Add(page);
                if (DoneExtractingEvent != null) DoneExtractingEvent();
            }));
        }
    }
}
