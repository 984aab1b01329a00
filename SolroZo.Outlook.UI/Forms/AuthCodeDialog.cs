/*
 * Asks for a two-step authentication code and retries the login with it. The constructor resolves
 * the host and stores it with the username and password. Clicking OK sends these, plus the typed
 * code, to the Outlook service. On success the dialog closes with OK; if a code is still required,
 * the box is cleared for another try. ShowCustomModalDialog sets the caller's flag to true while
 * the dialog is open, and OnClosed sets it back to false.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SolroZo.Common.Abstractions;
using SolroZo.DataLayer.Access.Anchor;
using SolroZo.Outlook.Resources;
using SolroZo.Outlook.Service;
using SolroZo.Outlook.Service.Responses;
using SolroZo.Outlook.UI.Interfaces;
using SolroZo.Outlook.UI.Utils;

namespace SolroZo.Outlook.UI.Forms
{
    public partial class AuthCodeDialog : Form, IAuthCodeDialog
    {
        private readonly ILogger _logger;
        private readonly IOutlookService _outlookService;

        private readonly LoginCredentialsInfo _loginInfo;

        private Flag _customDialogShown;

        public AuthCodeDialog(
            ILogger<AuthCodeDialog> logger,
            IOutlookService outlookService,
            IRegistry registry,
            string host = null,
            string username = null,
            string password = null)
        {
            _logger = logger;
            _outlookService = outlookService;

            // The icon is read from a res folder beside the executing assembly's directory, so it
            // depends on the install layout.
            Icon = new Icon(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "../res/program-icon.ico"));

            InitializeComponent();

            var brandingName = registry.GetValue("BrandingName", string.Empty, false);
            // Replaces the designer's "{0} Wizard" placeholder title; an empty registry value
            // yields " Wizard".
            Text = $"{brandingName} Wizard";

            var endpointHostBuilder = new EndpointHostBuilder(registry);

            // With no host given, the endpoint builder's default host is used; otherwise the
            // builder adds a port to the given host. Either way the result must parse as a Uri or
            // the constructor throws.
            host = new Uri(host == null
                ? endpointHostBuilder.GetHost()
                : endpointHostBuilder.GetHostWithPort(host)).ToString();
            _loginInfo = new LoginCredentialsInfo(registry, username, password, host);
        }

        private void lnkRecovery_LinkClicked(object sender, LinkLabelLinkClickedEventArgs args)
        {
            var recoveryUrl = AnchorHelper.GetAccessRecoveryUrl(_loginInfo.Host);

            // Hands the URL to the shell, which opens it with the default handler.
            Process.Start(recoveryUrl);
        }

        private void btnOk_Click(object sender, EventArgs args)
        {
            var response = _outlookService.LoginToHost(_loginInfo.Host, _loginInfo.Username, _loginInfo.Password, txtCode.Text);

            // Any other status leaves the dialog open with no message and the typed code intact.
            switch (response.Status)
            {
                case ServiceStatus.Success:
                    DialogResult = DialogResult.OK;
                    Close();
                    break;
                case ServiceStatus.AuthenticationCodeRequired:
                    MessageBox.Show(Resources.Resources.AuthCodeDialog_Cannot_Validate_Code, "Error");

                    txtCode.Text = string.Empty;
                    txtCode.Focus();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Wraps the raw parent window handle in a NativeWindow so it can own the modal dialog. If
        /// showing fails, the dialog is shown again without an owner.
        /// </summary>
        public DialogResult ShowCustomModalDialog(IntPtr parentWindowHandle, ref Flag dialogShown)
        {
            StartPosition = FormStartPosition.CenterScreen;
            _customDialogShown = dialogShown;
            _customDialogShown.Value = true;

            try
            {
                _logger.Debug( () =>  "Showing custom modal dialog for AuthCode dialog");

                var owner = new NativeWindow();
                owner.AssignHandle(parentWindowHandle);
                try
                {
                    return ShowDialog(owner);
                }
                finally
                {
                    // Detaches the handle once the dialog ends, so the wrapper does not keep the
                    // parent window's handle.
                    owner.ReleaseHandle();
                }
            }
            catch(Exception e)
            { 
                _logger.ErrorFormat("Exception occurred when showing modal dialog that disables Outlook; Details: {0}", e);
                _logger.Info(() => "Showing non-blocking auth code dialog");
                _logger.DebugFormat("Parent window handle: {0}", parentWindowHandle);
                return ShowDialog();
            }
        }
         
        protected override void OnClosed(EventArgs args)
        {
            // Setting the field to null makes a later close skip resetting the flag.
            if(_customDialogShown != null)
            {
                _customDialogShown.Value = false;
                _customDialogShown = null;
            }
            base.OnClosed(args);
        }

        /// <summary>
        /// The interface version shows the dialog modally with no owner window.
        /// </summary>
        DialogResult IAuthCodeDialog.ShowDialog()
        {
            return ShowDialog();
        }
    }
}
