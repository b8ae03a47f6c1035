/*
 * Runs a wizard dialog that collects Facebook chat credentials, checks them against the Facebook
 * Graph API, and writes them as child elements of an XML node. The caller calls LoadConfig, shows
 * the dialog, and calls SaveConfig only if the dialog closes with true. Step changes are counted
 * in a StepModel that is also the data context. When the count reaches step 2, ValidateInput
 * starts on a worker task and either marks the model done or moves the wizard back through the
 * dispatcher. The page access token and application id come from a separate extractor dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using Facebook;
using Belnolia.Client.Admin.PageAccessTokenExtractor;
using Belnolia.Client.Admin.Reusable;
using Belnolia.Client.Controls;

namespace Belnolia.Client.Admin.FacebookChatPlugin
{
    using Belnolia;

    /// <summary>
    /// Interaction logic for FacebookChatProviderConfigDlg.xaml
    /// </summary>
    public partial class FacebookChatProviderConfigDlg : Window
    {
        /// <summary>
        /// Shared by all instances; Translate looks up each summary label in this context.
        /// </summary>
        private static readonly TranslationContext _translationContext = new TranslationContext("FacebookChatProviderConfig");

        private readonly StepModel _stepModel;

        /// <summary>
        /// Created without an access token and used only by HasValidFacebookResponse.
        /// </summary>
        private readonly FacebookClient _facebookClient;
        
        /// <summary>
        /// Overwritten by every successful HasValidFacebookResponse call, so after validation it
        /// holds the id returned for the username lookup.
        /// </summary>
        private string _userId;

        /// <summary>
        /// Set only by PageAccessToken_Click; LoadConfig does not restore it.
        /// </summary>
        private string _applicationId;

        private static string Translate(string text)
        {
            return _translationContext.Translate(text);
        }

        public FacebookChatProviderConfigDlg()
        {
            InitializeComponent();
            _stepModel = new StepModel();
            _facebookClient = new FacebookClient();
            DataContext = _stepModel;
        }

        private void WizControl_WizardFinished(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and makes ShowDialog return true, which
            // is what lets the caller save.
            DialogResult = true;
        }

        private void TextBlock_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the block becomes visible, so the summary reflects the fields at that
            // moment.
            if (!(bool)e.NewValue)
                return;
            var txtblock = sender as TextBlock;
            if (txtblock != null)
            {
                var message = new StringBuilder();
                // Each label, newline included, is translated separately; the server and port are
                // the same fixed values that SaveConfig writes.
                message.AppendFormat(Translate("Server: {0}\n"), "chat.facebook.com");
                message.AppendFormat(Translate("Port: {0}\n"), "5222");
                message.AppendFormat(Translate("Username: {0}\n"), txtUsername.Text);
                message.AppendFormat(Translate("UserId: {0}\n"), _userId);
                message.AppendFormat(Translate("Password: {0}\n"), txtPassword.Password);
                message.AppendFormat(Translate("Application id: {0}\n"), _applicationId);
                message.AppendFormat(Translate("Page accesstoken: {0}\n"), txtPageAccessToken.Text);
                txtblock.Text = message.ToString();
            }
        }

        public void Initialize(AdminCore core)
        {
        }

        public void LoadConfig(XmlNode nde)
        {
            try
            {
                // An empty node leaves the fields unchanged; any exception is written to debug
                // output and swallowed.
                if (nde.ChildNodes.Count > 0)
                {
                    txtUsername.Text = nde.GetNodeTextOrDefault("Username");
                    txtPassword.Password = nde.GetNodeTextOrDefault("Password");
                    txtPageAccessToken.Text = nde.GetNodeTextOrDefault("PageAccessToken");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }

        public void SaveConfig(XmlNode nde)
        {
            // Removing all children first stops repeated saves from adding duplicate elements.
            while (nde.ChildNodes.Count > 0)
                nde.RemoveChild(nde.ChildNodes[0]);

            XmlDocument doc = nde.OwnerDocument;

            if (doc != null)
            {
                var values = new Dictionary<string, string>()
                {
                    {"Server", "chat.facebook.com"},
                    {"Port", "5222"},
                    {"Username", txtUsername.Text},
                    {"UserId", _userId},
                    {"Password", txtPassword.Password},
                    {"ApplicationId", _applicationId},
                    {"PageAccessToken", txtPageAccessToken.Text}
                };

                nde.AppendChildValues(values);
            }
        }

        private void StepOne_Loaded(object sender, DependencyPropertyChangedEventArgs e)
        {
            var txtbox = sender as TextBox;
            if (txtbox != null)
            {
                // Resets the model's step count only when the sender is a TextBox that is
                // currently Visible.
                if (txtbox.Visibility == Visibility.Visible)
                    _stepModel.ResetStep();
            }
        }

        private void WizControl_OnWizardStepChanging(object sender, RoutedEventArgs e)
        {
            if (_stepModel != null)
            {
                // Every step change increments the count; at 2 the count is reset and
                // ValidateInput runs on a worker task instead of the UI thread.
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
            // The checks run in order and stop at the first failure: app id, then username, then a
            // non-empty page token, then a non-empty password. Control text is read through
            // GetTextCrossThreaded with the window's Dispatcher because this code runs off the UI
            // thread.
            _stepModel.Information = "Checking for app id validity" ;
            var validAppId = HasValidFacebookResponse(_applicationId);
            if (validAppId)
            {
                _stepModel.Information = "Valid app id, now checking for user validty";
                var validUserId = HasValidFacebookResponse(txtUsername.GetTextCrossThreaded(Dispatcher));
                if (validUserId)
                {
                    _stepModel.Information = "Valid user now checking for page token validty";
                    var validPageToken = !string.IsNullOrEmpty(txtPageAccessToken.GetTextCrossThreaded(Dispatcher));
                    if (validPageToken)
                    {
                        _stepModel.Information = "Valid page token";
                        var validPassword = !string.IsNullOrEmpty(txtPassword.GetTextCrossThreaded(Dispatcher));
                        // A missing password only sets the message; unlike the earlier failures,
                        // it does not move the wizard back.
                        if (validPassword)
                            _stepModel.SetDone(string.Empty);
                        else
                            _stepModel.Information = "Invalid password";
                    }
                    else
                        ResetPlugin("Invalid page token");
                }
                else
                    ResetPlugin("Invalid user");
            }
            else
                ResetPlugin("Invalid app id");
        }

        private bool HasValidFacebookResponse(string request)
        {
            try
            {
                // A result that is not a JsonObject becomes null and counts as invalid. Success
                // needs only the serialized response to contain the substring id, and any
                // exception from the request also gives false.
                dynamic response = _facebookClient.Get(request) as JsonObject;
                if (response != null && response.ToString().Contains("id"))
                {
                    _userId = response.id;
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void ResetPlugin(string information)
        {
            _stepModel.Information = information;
            _stepModel.ResetStep();
            // Going back acts on the wizard control, so the call is marshalled to the UI thread
            // with a synchronous Invoke.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => wizControl.PreviousClick(this, new RoutedEventArgs())));
        }

        private void FacebookChatHelp_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.Help.ShowHelp(new System.Windows.Forms.Control(), HelpResources.HelpFileLocation, System.Windows.Forms.HelpNavigator.Index, HelpResources.HelpFileFacebookInfoIndex);
        }

        private void PageAccessToken_Click(object sender, RoutedEventArgs e)
        {
            var acctoken = new FacebookPageAccessTokenExtractor();
            // The extractor is owned by the application's main window, not by this dialog; the
            // token and app id are copied only when it returns true.
            acctoken.Owner = Application.Current.MainWindow;
            var result = acctoken.ShowDialog();
            if (result.HasValue && result.Value)
            {
                txtPageAccessToken.Text = acctoken.PageAccessToken;
                _applicationId = acctoken.ApplicationId;
            }
        }
    }
}
