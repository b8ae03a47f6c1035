/*
 * Runs a WPF wizard that collects a LinkedIn group id and four OAuth 1 values, checks them against
 * the LinkedIn API, and stores them in an XML config node. When the step counter reaches 2, a
 * background task fetches the group with the entered credentials. An "[unauthorized]" reply counts
 * as bad tokens. Otherwise the group name is parsed from the XML reply and handed to the step
 * model, and any failure or exception sends the wizard back with a message. LoadConfig prefills
 * the text boxes before the dialog is shown, and SaveConfig rewrites the node after it returns
 * true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Belnolia;
using Belnolia.Client.Admin.Reusable;
using Belnolia.Client.Controls;
using RestSharp;
using RestSharp.Authenticators;
using HelpNavigator = System.Windows.Forms.HelpNavigator;

namespace Belnolia.Client.Admin.LinkedInPlugin
{
    /// <summary>
    /// Interaction logic for LinkedInProviderConfigDlg.xaml
    /// </summary>
    public partial class LinkedInProviderConfigDlg : Window
    {
        /// <summary>
        /// Every request path below is resolved against this base address.
        /// </summary>
        private const string LINKEDIN_API_URL = "http://api.linkedin.com/v1/";
        /// <summary>
        /// {0} takes the group id text, so id 12345 gives groups/12345.
        /// </summary>
        private const string GROUP = "groups/{0}";
        static private readonly TranslationContext _translationContext = new TranslationContext("LinkedInProviderConfig");

        static private string Translate(string text)
        {
            return _translationContext.Translate(text);
        }

        /// <summary>
        /// It is set as the DataContext and holds the step counter, the status text and the
        /// validated group name.
        /// </summary>
        readonly StepModel _stepModel;

        public LinkedInProviderConfigDlg()
        {
            InitializeComponent();
            _stepModel = new StepModel();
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
            // The summary is rebuilt each time the block becomes visible, reading the current text
            // boxes.
            if ((bool)e.NewValue)
            {
                var text = sender as TextBlock;

                if (text != null)
                {
                    var builder = new StringBuilder();
                    builder.AppendFormat(Translate("Group Id: {0}\n"), txtGroupId.Text);
                    builder.AppendFormat(Translate("Group name: {0}\n"), _stepModel.SearchedElement);
                    builder.AppendFormat(Translate("Consumer key: {0}\n"), txtConsumerKey.Text);
                    builder.AppendFormat(Translate("Consumer secret: {0}\n"), txtConsumerSecret.Text);
                    builder.AppendFormat(Translate("Access token id: {0}\n"), txtAccessToken.Text);
                    builder.AppendFormat(Translate("Access token secret: {0}\n"), txtAccessTokenSecret.Text);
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
                // An empty node means first-time setup, so the boxes stay blank.
                if (nde.ChildNodes.Count > 0)
                {
                    txtGroupId.Text = nde.GetNodeTextOrDefault("GroupId");
                    txtConsumerKey.Text = nde.GetNodeTextOrDefault("ConsumerKey");
                    txtConsumerSecret.Text = nde.GetNodeTextOrDefault("ConsumerSecret");
                    txtAccessToken.Text = nde.GetNodeTextOrDefault("AccessToken");
                    txtAccessTokenSecret.Text = nde.GetNodeTextOrDefault("AccessTokenSecret");
                }
            }
            catch (Exception ex)
            {
                // Read errors go to debug output and are otherwise ignored; boxes already set keep
                // their values.
                Debug.WriteLine(ex);
            }
        }

        public void SaveConfig(XmlNode nde)
        {
            // Removes the first child repeatedly until none remain; unlike the Facebook dialog,
            // this clearing always happens.
            while (nde.ChildNodes.Count > 0)
            {
                nde.RemoveChild(nde.ChildNodes[0]);
            }

            // OwnerDocument is null only when nde is itself an XmlDocument; in that case the node
            // is left empty.
            XmlDocument xmlDoc = nde.OwnerDocument;
            if (xmlDoc != null)
            {
                // These keys become flat child element names, including GroupName, which
                // ConfigDescription reports.
                var listOfConfig = new Dictionary<string, string>
                {
                    {"GroupId", txtGroupId.Text},
                    {"GroupName", _stepModel.SearchedElement},
                    {"ConsumerKey", txtConsumerKey.Text},
                    {"ConsumerSecret", txtConsumerSecret.Text},
                    {"AccessToken", txtAccessToken.Text},
                    {"AccessTokenSecret" ,txtAccessTokenSecret.Text}

                };

                nde.AppendChildValues(listOfConfig);
            }
        }

        /// <summary>
        /// Resets the counter whenever the first-step box is visible, so returning to step one
        /// restarts counting toward the validation trigger.
        /// </summary>
        private void StepOne_Loaded(object sender, DependencyPropertyChangedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null && tb.Visibility == Visibility.Visible)
                _stepModel.ResetStep();
        }

        private void WizControl_OnWizardStepChanging(object sender, RoutedEventArgs e)
        {
            if (_stepModel != null)
            {
                // The counter is incremented on every step change. When it reaches 2, it is reset
                // and validation runs on a thread-pool task.
                _stepModel.IncrementStep();
                if (_stepModel.CurrentStep == 2)
                {
                    _stepModel.ResetStep();
                    Task.Factory.StartNew(() =>
                    {
                        // Any exception, such as a network error or a reply that is not XML, is
                        // logged and turned into a message that sends the wizard back.
                        try
                        {
                            ValidateInput();
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine(ex);
                            ResetPlugin(Translate("The group could not be checked"));
                        }
                    });
                }
            }
        }

        private void ValidateInput()
        {
            // These status updates are made from the worker task.
            _stepModel.Information = "Checking for validity of the tokens/secrets";
            var tryExtractWithTokensAndGroupId = HasValidTokensAndSecretsAndExtractGroupResponse();
            if (tryExtractWithTokensAndGroupId.Success)
            {
                _stepModel.Information = "Valid tokens/Secrets, now Checking validity of the group id";
                // The raw reply content becomes the input for the group-name parse.
                TryExtractElement tryGroupName = TryExtractGroupName(tryExtractWithTokensAndGroupId.Element);
                if (tryGroupName.Success)
                    _stepModel.SetDone(tryGroupName.Element);
                else
                    ResetPlugin(Translate("Wrong group ID"));
            }
            else
            {
                ResetPlugin(Translate("One of the tokens/secrets was invalid"));
            }
        }

        /// <summary>
        /// Runs on the worker task, so each text box is read through GetTextCrossThreaded with this
        /// window's dispatcher. The four values sign the request with OAuth 1 protected-resource
        /// credentials.
        /// </summary>
        private TryExtractElement HasValidTokensAndSecretsAndExtractGroupResponse()
        {
            var client = new RestClient(LINKEDIN_API_URL);
            client.Authenticator = OAuth1Authenticator.ForProtectedResource(txtConsumerKey.GetTextCrossThreaded(Dispatcher),
                                                                 txtConsumerSecret.GetTextCrossThreaded(Dispatcher),
                                                                 txtAccessToken.GetTextCrossThreaded(Dispatcher),
                                                                 txtAccessTokenSecret.GetTextCrossThreaded(Dispatcher));

            IRestRequest request = new RestRequest(string.Format(GROUP,
                txtGroupId.GetTextCrossThreaded(Dispatcher)), Method.GET);
            var response = client.Execute(request);
            var content = response.Content;
            // Only the "[unauthorized]" marker counts as failure; the content is passed on either
            // way.
            return new TryExtractElement(!content.Contains("[unauthorized]"), content);
        }

        private TryExtractElement TryExtractGroupName(string responseContent)
        {
            var groupName = ExtractGroupName(responseContent);
            // An empty or missing name counts as a wrong group id.
            return new TryExtractElement(!string.IsNullOrEmpty(groupName), groupName);
        }

        private string ExtractGroupName(string response)
        {
            if (!string.IsNullOrEmpty(response))
            {
                // Setting XmlResolver to null stops external references from being resolved.
                // Setting InnerXml throws on malformed text, and the task's handler catches that.
                var xmlDocument = new XmlDocument { XmlResolver = null, InnerXml = response };
                // Returns text at group/name, or null when the element is absent.
                var groupName = xmlDocument.GetNodeTextOrDefault("group/name");
                if (!string.IsNullOrEmpty(groupName))
                    return groupName;
            }
            return null;
        }

        private void ResetPlugin(string information)
        {
            // The step model is updated directly from the worker thread; only PreviousClick goes
            // through the dispatcher.
            _stepModel.Information = information;
            _stepModel.ResetStep();
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                              new Action(() =>
                              {
                                  wizControl.PreviousClick(this, new RoutedEventArgs());
                              }));
        }

        private void LinkedInHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help file at its LinkedIn index entry, using a new WinForms Control as the
            // parent.
            System.Windows.Forms.Help.ShowHelp(new System.Windows.Forms.Control(), HelpResources.HelpFileLocation, HelpNavigator.Index, HelpResources.HelpFileLinkedInInfoIndex);
        }
    }
}
