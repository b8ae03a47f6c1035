/*
 * Code-behind for a wizard dialog that collects an app id, app secret and remote script URL,
 * validates them, and then hands the extraction to a controller that drives an embedded Windows
 * Forms browser. A step counter kept in the shared model decides the flow: each wizard step change
 * increments it, and reaching 2 starts validation on a background task. Validation reads the text
 * boxes through the Dispatcher and either starts extraction or resets the wizard. When the
 * controller raises DoneExtractingEvent, the browser is hidden and the wizard shown again. Once
 * the dialog returns true, the public properties expose the model's results.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using Facebook;
using Belnolia.Client.Admin.FacebookPlugin;
using WebBrowser = System.Windows.Forms.WebBrowser;
using Page = Belnolia.Client.Admin.FacebookPlugin.Page;

using Belnolia.Client.Admin.Reusable;


namespace Belnolia.Client.Admin.PageAccessTokenExtractor
{
    /// <summary>
    ///     Interaction logic for FacebookPageAccessTokenExtractor.xaml
    /// </summary>
    public partial class FacebookPageAccessTokenExtractor
    {

        #region private And properties field

        /// <summary>
        /// Stays true until ValidateInput first runs, so StepOn_Loaded does not reset the step
        /// counter when the first step is initially shown.
        /// </summary>
        private bool _firstLoad = true;
        private readonly TokenExtractorController _tokenExtractorController;
        private readonly TokenExtractorModel _tokenExtractorModel;
        private readonly FacebookClient _facebookClient;
        private string _pageAccessToken;


        /// <summary>
        /// Reads the model's long-lived token rather than the _pageAccessToken field.
        /// </summary>
        public string PageAccessToken
        {
            get { return _tokenExtractorModel.LongLivedToken; }
        }
        public Page Page
        {
            get { return _tokenExtractorModel.Page; }
        }

        public string ManagingUserId
        {
            get { return _tokenExtractorModel.ManagingUserId; }
        }

        public string ApplicationId
        {
            get { return _tokenExtractorModel.ApplicationId; }
        }

        public string ApplicationSecret
        {
            get { return _tokenExtractorModel.ApplicationSecret; }
        }

        #endregion

        public FacebookPageAccessTokenExtractor()
        {
            InitializeComponent();

            _facebookClient = new FacebookClient();

            // The controller receives the hosted browser so it can run the extraction there; the
            // model it owns also becomes the DataContext for bindings.
            _tokenExtractorController = new TokenExtractorController(wbbFacebookBrowser);

            _tokenExtractorModel = _tokenExtractorController.GetModel();

            _tokenExtractorController.DoneExtractingEvent += () => DoneExtractingPages();

            DataContext = _tokenExtractorController.GetModel();

        }

        private void DoneExtractingPages()
        {
            // Both branches swap the browser for the wizard; the page combo box is shown only when
            // a page was found.
            if (_tokenExtractorModel.HasPage)
            {
                cboPages.Visibility = Visibility.Visible;
                wbbFacebookBrowserHolder.Visibility = Visibility.Hidden;
                wizControl.Visibility = Visibility.Visible;
            }
            else
            {
                wbbFacebookBrowserHolder.Visibility = Visibility.Hidden;
                wizControl.Visibility = Visibility.Visible;
            }
        }

        private void WizControl_WizardFinished(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Fills the token box only when it becomes visible, a page is selected and the model has a
        /// long-lived token; hiding it changes nothing.
        /// </summary>
        private void TextBlock_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool) e.NewValue)
                return;

            var selectedPage = cboPages.SelectedItem as Page;
            var textBox = sender as TextBox;
            if (textBox != null && (selectedPage != null && _tokenExtractorModel.HasLongLivedToken))
                txtPageAccessToken.Text = _tokenExtractorModel.LongLivedToken;
        }

        #region Wizard events

        /// <summary>
        /// When the first step's box becomes visible again after a validation, the counter is reset
        /// to 0 so that the following increments line up with the steps again.
        /// </summary>
        private void StepOn_Loaded(object sender, DependencyPropertyChangedEventArgs e)
        {
            var obj = sender as TextBox;
            if (obj != null)
            {
                if (_tokenExtractorModel != null)
                {
                    if (obj.Visibility == Visibility.Visible)
                        if (!_firstLoad)
                        {
                            _tokenExtractorModel.ResetStep();
                            _tokenExtractorModel.CurrentStep = 0;
                        }
                }
            }
        }


        /// <summary>
        /// Forces the counter to 2 when the page-selection step appears, whatever increments came
        /// before.
        /// </summary>
        private void StepTwo_Loaded(object sender, DependencyPropertyChangedEventArgs e)
        {
            var obj = sender as ComboBox;
            if (obj != null)
            {
                if (_tokenExtractorModel != null)
                {
                    if (obj.Visibility == Visibility.Visible)
                        _tokenExtractorModel.CurrentStep = 2;
                }
            }
        }

        private void WizControl_OnWizardStepChanging(object sender, RoutedEventArgs e)
        {
            if (_tokenExtractorController != null && _tokenExtractorModel != null)
            {
                // The increment happens before the checks: leaving step 1 raises the counter from
                // 1 to 2 and starts ValidateInput on a task, so the network call does not block
                // the UI.
                _tokenExtractorModel.IncrementStep();

                if (_tokenExtractorModel.CurrentStep == 2)
                    Task.Factory.StartNew(ValidateInput);

                if (_tokenExtractorModel.CurrentStep == 3)
                {
                    if (cboPages.SelectedItem as Page != null)
                        _tokenExtractorModel.SetDone("");
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs off the UI thread. It checks the app id first and the URL scheme second; either
        /// failure goes through ResetPlugin, which steps the wizard back.
        /// </summary>
        private void ValidateInput()
        {
            _firstLoad = false;
            _tokenExtractorModel.Information = "Checking for app id validity";
            // The app id is used as the Graph request path; the check passes when the returned
            // object's text contains "id".
            var hasValidFacebookResponse = HasValidFacebookResponse(txtApplicationId.GetTextCrossThreaded(Dispatcher));

            if (hasValidFacebookResponse)
            {
                _tokenExtractorModel.Information = "App id is valid, now checking for remote script validity";
                var scriptUrl = txtRemoteScriptUlr.GetTextCrossThreaded(Dispatcher);
                if (scriptUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || scriptUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    _tokenExtractorModel.Information = "Valid remote script url";
                    ExtractTokens();
                }
                else
                {
                    ResetPlugin("Invalid script url");
                }
            }
            else
            {
                ResetPlugin("Invalid app id");
            }
        }

        private void ExtractTokens()
        {
            _tokenExtractorModel.Information = "Started extracting tokens";
            
            // All three values are read again through the Dispatcher just before extraction
            // starts.
            var remoteUriFile = txtRemoteScriptUlr.GetTextCrossThreaded(Dispatcher);
            var applicationSecret = txtApplicationSecret.GetTextCrossThreaded(Dispatcher);
            var applicationId = txtApplicationId.GetTextCrossThreaded(Dispatcher);

            _tokenExtractorController.StartExtraction(applicationId, applicationSecret, remoteUriFile);
        }

        /// <summary>
        /// A non-object result, one whose text lacks "id", or any exception thrown by Get all yield
        /// false.
        /// </summary>
        private bool HasValidFacebookResponse(string request)
        {
            try
            {
                var result = _facebookClient.Get(request) as JsonObject;
                return (result != null && result.ToString().Contains("id"));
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
            _tokenExtractorModel.Information = information;
            _tokenExtractorModel.ResetStep();
            // Invoke marshals the wizard's back navigation onto the UI thread, because this is
            // called from the validation task.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => wizControl.PreviousClick(this, new RoutedEventArgs())));
        }

        private void FacebookPageExtractorHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opens the bundled help file at the given index keyword, using a throwaway control as
            // the parent.
            System.Windows.Forms.Help.ShowHelp(new System.Windows.Forms.Control(), "HelpFiles\\ExtractingSocialMediaInformation.chm", System.Windows.Forms.HelpNavigator.Index, "1.1.3        Retrieve Facebook information");
        }

        private void FacebookPageExtractor_DefaultRemoteScriptUrl(object sender, RoutedEventArgs e)
        {
            txtRemoteScriptUlr.Text = HelpResources.DefaultRemoteUriFile;
        }

        private void Browser_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var visability = (bool)e.NewValue;
            // The browser and the wizard are shown alternately: the wizard is hidden whenever the
            // browser is visible.
            wizControl.Visibility = visability ? Visibility.Hidden : Visibility.Visible;
        }

        private void CopyToClipBoard_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(txtPageAccessToken.Text);
        }

   }
}
