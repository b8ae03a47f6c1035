/*
 * Wizard dialog code-behind that collects a page id and four OAuth 1 credentials, checks them
 * against the Twitter REST API and stores them as child elements of a config XmlNode. A StepModel,
 * set as DataContext, holds the step counter, status text and found page name. Each forward step
 * change increments the counter, and on reaching step 2 a background task verifies the tokens and
 * then looks up the page's screen name. On either failure it sets a message, counts back and
 * clicks the wizard's previous button through the Dispatcher. LoadConfig fills the boxes before
 * the dialog is shown, and SaveConfig replaces every child node afterwards.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Belnolia.Client.Admin.Reusable;
using RestSharp;
using RestSharp.Authenticators;
using HelpNavigator = System.Windows.Forms.HelpNavigator;
using Belnolia.Client.Admin;

namespace Belnolia.Client.Admin.TwitterPlugin
{
    public partial class TwitterProviderConfigDlg
    {
        private const string TWITTER_API_URL = "https://api.twitter.com/1/";
        /// <summary>
        /// Relative to TWITTER_API_URL; {0} becomes the page id text, and the reply is parsed as
        /// XML.
        /// </summary>
        private const string PAGE = "users/show.xml?id={0}";

        private static readonly Belnolia.TranslationContext _translationContext = new Belnolia.TranslationContext("TwitterProviderConfig");

        private readonly StepModel _stepModel;

        private static string Translate(string text)
        {
            return _translationContext.Translate(text);
        }

        public TwitterProviderConfigDlg()
        {
            InitializeComponent();
            _stepModel = new StepModel();
            DataContext = _stepModel;
        }

        /// <summary>
        /// Rebuilds the summary only when the block becomes visible, so it shows the box values and
        /// found page name at that moment.
        /// </summary>
        private void TextBlock_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool) e.NewValue)
                return;

            var txtBlock = sender as TextBlock;
            if (txtBlock != null)
            {
                var info = new System.Text.StringBuilder();
                info.AppendFormat(Translate("Page Id: {0}\n"), txtPageId.Text);
                info.AppendFormat(Translate("Page name: {0}\n"), _stepModel.SearchedElement);
                info.AppendFormat(Translate("Consumer key: {0}\n"), txtConsumerKey.Text);
                info.AppendFormat(Translate("Consumer secret: {0}\n"), txtConsumerSecret.Text);
                info.AppendFormat(Translate("Access token id: {0}\n"), txtAccessToken.Text);
                info.AppendFormat(Translate("Access token secret: {0}\n"), txtAccessTokenSecret.Text);
                txtBlock.Text = info.ToString();
            }
        }

        public void LoadConfig(XmlNode nde)
        {
            // SaveConfig writes the id as "GroupId" and the looked-up screen name as "PageName".
            txtPageId.Text = nde.GetNodeTextOrDefault("GroupId");
            txtConsumerKey.Text = nde.GetNodeTextOrDefault("ConsumerKey");
            txtConsumerSecret.Text = nde.GetNodeTextOrDefault("ConsumerSecret");
            txtAccessToken.Text = nde.GetNodeTextOrDefault("AccessToken");
            txtAccessTokenSecret.Text = nde.GetNodeTextOrDefault("AccessTokenSecret");
        }

        public void SaveConfig(XmlNode nde)
        {
            // Removing the first child until none remain clears old settings, so no key outside
            // the dictionary below survives a save.
            while (nde.ChildNodes.Count > 0)
                nde.RemoveChild(nde.ChildNodes[0]);

            // PageName comes from the step model rather than a text box, holding whatever the last
            // lookup stored.
            var values = new System.Collections.Generic.Dictionary<string, string>
                             {
                                 {"GroupId", txtPageId.Text},
                                 {"PageName", _stepModel.SearchedElement},
                                 {"ConsumerKey", txtConsumerKey.Text},
                                 {"ConsumerSecret", txtConsumerSecret.Text},                                 
                                 {"AccessToken", txtAccessToken.Text},
                                 {"AccessTokenSecret", txtAccessTokenSecret.Text}                                 
                             };

            nde.AppendChildValues(values);
        }

        protected virtual void WizControl_WizardFinished(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal dialog with ShowDialog returning true, which
            // lets the caller save.
            DialogResult = true;
        }

        protected virtual void StepOne_Loaded(object sender, DependencyPropertyChangedEventArgs e)
        {
            var txt = sender as TextBox;
            if (txt != null && txt.Visibility == Visibility.Visible)
            {
                // A visible text box sends the step counter back to its start.
                _stepModel.ResetStep();
            }
        }

        protected void WizControl_WizardWindowStepChanging(object sender, RoutedEventArgs e)
        {
            // Skips counting if the event arrives before the constructor has set _stepModel.
            if (_stepModel != null)
            {
                _stepModel.IncrementStep();
                if (_stepModel.CurrentStep == 2)
                {
                    // Both REST calls block, so validation runs on a task; the text boxes are then
                    // read through the Dispatcher.
                    System.Threading.Tasks.Task.Factory.StartNew(ValidateInput);
                }
            }
        }

        /// <summary>
        /// The page lookup runs only after the tokens pass, and progress is reported through the
        /// step model's Information text.
        /// </summary>
        void ValidateInput()
        {
            _stepModel.Information = "Trying to validate the tokens";
        
            bool success = CheckForValidTokens();

            if (success)
            {    
                _stepModel.Information = "Tokens are valid, now checking page id";
                TryExtractElement result = TryExtractPageName();
                if (result.Success)
                {
                    _stepModel.SetDone(result.Element);
                }
                else
                {
                    ResetPlugin("Invalid page id");
                }
            }
            else
            {
                ResetPlugin("Invalid token(s)");
            }
        }

        private bool CheckForValidTokens()
        {
            // Each check builds a fresh client signed with OAuth 1 from the four boxes, read
            // through the Dispatcher because this runs on a worker task.
            var client = new RestClient(TWITTER_API_URL)
            {
                Authenticator = OAuth1Authenticator.ForProtectedResource(
                  txtConsumerKey.GetTextCrossThreaded(Dispatcher),
                  txtConsumerSecret.GetTextCrossThreaded(Dispatcher),
                  txtAccessToken.GetTextCrossThreaded(Dispatcher),
                  txtAccessTokenSecret.GetTextCrossThreaded(Dispatcher)
                )
            };

            var request = new RestRequest("account/verify_credentials.json");
            var response = client.Execute(request);
            var content = response.Content;
            // Success is judged by the body text alone: a body without the substring errors counts
            // as valid tokens.
            return !content.Contains("errors");
        }

        private TryExtractElement TryExtractPageName()
        {
            // This lookup is sent without an authenticator.
            var client = new RestClient(TWITTER_API_URL);
            var request = new RestRequest(string.Format(PAGE, txtPageId.GetTextCrossThreaded(Dispatcher)));

            var response = client.Execute(request);
            var content = response.Content;
            // An <id> element in the reply is taken as proof that the user exists.
            var contentBool = response.Content.Contains("<id>");

            string page = string.Empty;

            if (contentBool)
            {
                var xml = new XmlDocument { XmlResolver = null, InnerXml = content };
                // SetDone stores the screen name as SearchedElement, which page then copies, and
                // ValidateInput calls SetDone again with the same value.
                _stepModel.SetDone(xml.GetNodeTextOrDefault("user/screen_name"));

                page = _stepModel.SearchedElement;
            }
            // Without an <id>, page stays empty and Success is false.
            return new TryExtractElement(contentBool, page);
        }

        private void ResetPlugin(string information)
        {
            _stepModel.Information = information;
            _stepModel.DecrementStep();
            // The wizard control lives on the UI thread, so the back click is marshalled with
            // Dispatcher.Invoke, which waits until it has run.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() => WizControl.PreviousClick(this, new RoutedEventArgs())));
        }

        private void TwitterHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help file's index at the Twitter entry, with a new bare WinForms Control
            // as parent.
            System.Windows.Forms.Help.ShowHelp(new System.Windows.Forms.Control(), HelpResources.HelpFileLocation, HelpNavigator.Index, HelpResources.HelpFileTwitterInInfoIndex);
        }
    }
}
