/*
 * Runs a WPF wizard that collects a Facebook page's credentials and stores them in an XML config
 * node. The credentials come only from the page-access-token extractor dialog, which fills the
 * user id, application id, secret and page fields. When the step counter reaches 2, a background
 * task checks that the application id answers a Graph request with an id and that a page was
 * extracted. It then either marks the step model done or sends the wizard back with a message. The
 * caller runs LoadConfig before showing the dialog, and SaveConfig only after it returns true.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using Facebook;
using Belnolia;
using Belnolia.Client.Admin.PageAccessTokenExtractor;
using Belnolia.Client.Admin.Reusable;
using Belnolia.Client.Controls;

using HelpNavigator = System.Windows.Forms.HelpNavigator;

namespace Belnolia.Client.Admin.FacebookPlugin
{
    /// <summary>
    /// Interaction logic for FacebookProviderConfig.xaml
    /// </summary>
    public partial class FacebookProviderConfigDlg : Window
    {
        /// <summary>
        /// Shared by all instances; keys the summary labels under this dialog's name.
        /// </summary>
        static private readonly TranslationContext _translationContext = new TranslationContext("FacebookProviderConfig");

        static private string Translate(string text)
        {
            return _translationContext.Translate(text);
        }

        /// <summary>
        /// These four stay null until PageAccessToken_Click gets a successful extractor result,
        /// which is why SaveConfig and ValidateInput test _page.
        /// </summary>
        private Page _page;
        private string _managingUserId;
        private string _applicationId;
        private string _applicationSecret;

        /// <summary>
        /// It is set as the DataContext, so the window's bindings read its step and Information
        /// values.
        /// </summary>
        readonly StepModel _stepModel;
        private readonly FacebookClient _facebookClient;

        public FacebookProviderConfigDlg()
        {
            InitializeComponent();
            _stepModel = new StepModel();
            _facebookClient = new FacebookClient();
            DataContext = _stepModel;
        }

        void WizControl_WizardFinished(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window with true, which makes the configurator call
            // SaveConfig.
            DialogResult = true;
        }

        void TextBlock_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The summary is rebuilt only when the block becomes visible, so it reflects the
            // latest extractor values.
            if ((bool)e.NewValue)
            {
                var text = sender as System.Windows.Controls.TextBlock;
                if (text != null)
                {
                    var builder = new StringBuilder();
                    builder.AppendFormat(Translate("User id: {0}\n"), _managingUserId);
                    builder.AppendFormat(Translate("Application Id: {0}\n"), _applicationId);
                    builder.AppendFormat(Translate("Application secret: {0}\n"), _applicationSecret);
                    // Without a page, null is passed and the slot formats as empty text.
                    builder.AppendFormat(Translate("Page id: {0}\n"), _page != null ? _page.Id : null);
                    builder.AppendFormat(Translate("Page Name: {0}\n"), _page != null ? _page.Name : null);
                    builder.AppendFormat(Translate("Page AccessToken: {0}\n"), txtPageAccessToken.Text);
                    text.Text = builder.ToString();
                }
            }
        }

        public void Initialize(AdminCore core)
        {
        }
        public void LoadConfig(XmlNode nde)
        {
            try
            {
                // An empty node means first-time setup, so the box stays blank. Only the token is
                // restored here; the page, ids and secret fields are filled solely by the
                // extractor.
                if (nde.ChildNodes.Count > 0)
                {
                    txtPageAccessToken.Text = nde.GetNodeTextOrDefault("Page/PageAccessToken");
                }
            }
            catch(Exception ex)
            {
                // Read errors go to debug output and are otherwise ignored, leaving the box as it
                // was.
                Debug.WriteLine(ex);
            }
        }
        public void SaveConfig(XmlNode nde)
        {
            // Without an extracted page nothing is cleared or written, so the node keeps its
            // previous content.
            if (_page != null)
            {
                // Removes the first child repeatedly until none remain, rather than walking a list
                // that shrinks during removal.
                while (nde.ChildNodes.Count > 0)
                {
                    nde.RemoveChild(nde.ChildNodes[0]);
                }

                // OwnerDocument is null only when nde is itself an XmlDocument; in that case the
                // node stays cleared.
                XmlDocument xmlDoc = nde.OwnerDocument;
                if (xmlDoc != null)
                {
                    XmlElement child = xmlDoc.CreateElement("UserId");
                    child.InnerText = _managingUserId;
                    nde.AppendChild(child);

                    child = xmlDoc.CreateElement("ApplicationId");
                    child.InnerText = _applicationId;
                    nde.AppendChild(child);

                    child = xmlDoc.CreateElement("ApplicationSecret");
                    child.InnerText = _applicationSecret;
                    nde.AppendChild(child);

                    // The nested Page element holds PageAccessToken, Id and Name, matching the
                    // paths that LoadConfig and ConfigDescription read.
                    child = xmlDoc.CreateElement("Page");
                    XmlElement childInChild = xmlDoc.CreateElement("PageAccessToken");
                    childInChild.InnerText = _page.AccessToken;
                    child.AppendChild(childInChild);
                    childInChild = xmlDoc.CreateElement("Id");
                    childInChild.InnerText = _page.Id;
                    child.AppendChild(childInChild);
                    childInChild = xmlDoc.CreateElement("Name");
                    childInChild.InnerText = _page.Name;
                    child.AppendChild(childInChild);
                    nde.AppendChild(child);
                }
            }
        }

        /// <summary>
        /// Each step change increments the counter. When it reaches 2, the counter is reset and
        /// validation starts on a thread-pool task so the network call does not block the UI.
        /// </summary>
        private void WizControl_OnWizardStepChanging(object sender, RoutedEventArgs e)
        {
            if (_stepModel != null)
            {
                _stepModel.IncrementStep();
                if (_stepModel.CurrentStep == 2)
                {
                    _stepModel.ResetStep();
                    Task.Factory.StartNew(ValidateInput);
                }
            }
        }

        private void ValidateInput()
        {
            // These Information updates are made from the worker task, not through the dispatcher.
            _stepModel.Information = "Checking for application id validity";
            // The application id itself is sent as the Graph request path.
            var hasValidAppId = HasValidFacebookResponse(_applicationId);

            if (hasValidAppId)
            {
                _stepModel.Information = "Application id is valid, now checking for page";
                // A valid application id is not enough; the page and managing user id from the
                // extractor must also be present.
                if (_page != null && !string.IsNullOrEmpty(_managingUserId))
                {
                    _stepModel.SetDone("");
                }
                else
                {
                    ResetPlugin("Please use the Page acces token extractor");
                }
            }
            else
            {
                ResetPlugin("Invalid app id");
            }
        }

        private bool HasValidFacebookResponse(string request)
        {
            try
            {
                var jsonObject = _facebookClient.Get(request) as JsonObject;
                // Success is a substring test for "id" anywhere in the serialized JSON.
                return jsonObject != null && jsonObject.ToString().Contains("id");
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void ResetPlugin(string information)
        {
            // This runs on the worker task, so the label and the wizard are touched only through
            // the dispatcher; PreviousClick sends the wizard back a step.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                              new Action(() =>
                              {
                                  lblInformation.Content = information;
                                  wizControl.PreviousClick(this, new RoutedEventArgs());
                              }));
        }

        private void PageAccessToken_Click(object sender, RoutedEventArgs e)
        {
            // The extractor is owned by the application's main window, not by this dialog.
            var pageAccessTokenExtractor = new FacebookPageAccessTokenExtractor { Owner = Application.Current.MainWindow };
            var result = pageAccessTokenExtractor.ShowDialog();
            // Values are copied only on a true result; cancelling keeps whatever was extracted
            // before.
            if (result.HasValue && result.Value)
            {
                txtPageAccessToken.Text = pageAccessTokenExtractor.PageAccessToken;
                _managingUserId = pageAccessTokenExtractor.ManagingUserId;
                _page = pageAccessTokenExtractor.Page;
                _applicationId = pageAccessTokenExtractor.ApplicationId;
                _applicationSecret = pageAccessTokenExtractor.ApplicationSecret;
            }
        }

        private void FacebookChatHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help file at its Facebook index entry, using a new WinForms Control as the
            // parent.
            System.Windows.Forms.Help.ShowHelp(new System.Windows.Forms.Control(), HelpResources.HelpFileLocation, HelpNavigator.Index, HelpResources.HelpFileFacebookInfoIndex);
        }
    }
}
