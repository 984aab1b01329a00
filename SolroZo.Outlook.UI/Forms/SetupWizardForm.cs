/*
 * Runs a five-page setup flow for the add-in. The pages are server login, authentication code,
 * share settings, attachment policy and finish, and each Back or Next handler selects one page.
 * Login is tested and performed asynchronously, and each service callback is marshalled back to
 * the UI thread. A failed login reply goes through the same switch as a connection test, which
 * either shows an error box or moves to the code page. The registry, policy managers and
 * upload-folder fields are written only when Finish is clicked, after which the form closes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SolroZo.Common.Abstractions;
using SolroZo.Common.AttachmentPolicy;
using SolroZo.Common.PolicyManager;
using SolroZo.DataLayer.Access.Anchor;
using SolroZo.Outlook.Service;
using SolroZo.Outlook.Service.Responses;
using SolroZo.Outlook.UI.Interfaces;
using SolroZo.Outlook.UI.Utils;

namespace SolroZo.Outlook.UI.Forms
{
    using Resources = SolroZo.Outlook.Resources.Resources;

    public partial class SetupWizardForm : Form, ISetupWizardForm
    {
        private readonly IAttachmentPolicyManager _attachmentPolicyManager;
        private readonly IFolderBrowserFactory _folderBrowserFactory;
        private readonly IHostFormatter _formatter;
        private readonly IOutlookService _outlookService;
        private readonly IPolicyManager _policyManager;
        private readonly IRegistry _registry;
        /// <summary>
        /// The upload folder path and its root id are set either by the default-folder checkbox or
        /// by a successful Browse, and are read only by btnFinish_Click.
        /// </summary>
        private string _uploadFolder;
        private long? _uploadRootId;

        public SetupWizardForm(IAttachmentPolicyManager attachmentPolicyManager, IFolderBrowserFactory folderBrowserFactory, IHostFormatter formatter, IOutlookService outlookService, IPolicyManager policyManager, IRegistry registry)
        {
            _attachmentPolicyManager = attachmentPolicyManager;
            _folderBrowserFactory = folderBrowserFactory;
            _formatter = formatter;
            _outlookService = outlookService;
            _policyManager = policyManager;
            _registry = registry;

            // Scales the base font inversely with horizontal DPI: at 96 DPI it stays 8.25 pt, and
            // at 120 DPI it becomes 8.25 * 96 / 120 = 6.6 pt. It is set before InitializeComponent
            // builds the child controls.
            using (Graphics graphics = CreateGraphics())
                Font = new Font(Font.Name, 8.25f * 96f / graphics.DpiX, Font.Style, Font.Unit, Font.GdiCharSet, Font.GdiVerticalFont);

            InitializeComponent();
            // Must run after InitializeComponent, because it writes into the controls created
            // there. It must also run before the label positioning below, because AutoSize labels
            // take their width from the branding text set here.
            InitializeComponentTitles();

            // Centres pnlWelcome horizontally once its size is known. With a 400 px client width and a
            // 309 px panel, X = 200 - 154 = 46, using integer division.
            pnlWelcome.Location = new Point(ClientSize.Width/2 - pnlWelcome.Size.Width/2, pnlWelcome.Location.Y);
            // Right-aligns lblForOutlook under lblProductName, whose auto-sized width now matches
            // the branding name. With the designer sizes, X = 96 + 122 - 59 = 159.
            lblForOutlook.Location = new Point(lblProductName.Location.X + lblProductName.Size.Width - lblForOutlook.Size.Width, lblForOutlook.Location.Y);

            AcceptButton = btnNextTab1;
            setupShareSettingsControl.SetupSettings(_registry);
            setupShareSettingsControl.AutoValidate = AutoValidate.EnableAllowFocusChange;
            setupServerSettingsControl.SetupSettings(_formatter, _registry);
            setupServerSettingsControl.AutoValidate = AutoValidate.EnableAllowFocusChange;
            // Loads a 48x48 icon from a res folder that sits beside the parent of the executing
            // assembly's directory.
            Icon = new Icon(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "../res/program-icon.ico"), 48, 48);
            // Renders the form icon into a bitmap of the same size so the welcome panel's picture
            // box can show it.
            pbAppIcon.Image = new Bitmap(Icon.Size.Width, Icon.Size.Height);
            using (Graphics g = Graphics.FromImage(pbAppIcon.Image))
            using (Icon icon = Icon.FromHandle(Icon.Handle))
            {
                g.DrawIcon(icon, 0, 0);
            }
            // These handlers are attached after InitializeComponent, so the designer's initial
            // Checked values do not raise them.
            rbAutomatic.CheckedChanged += rbAutomatic_CheckedChanged;
            cbUseDefaultUploadFolder.CheckedChanged += cbUseDefaultUploadFolder_CheckedChanged;
            // Syncs the initial state by hand: the checkbox starts checked, so Browse is hidden
            // and _uploadFolder becomes "/Shared Items" with no root id.
            cbUseDefaultUploadFolder_CheckedChanged(null, null);
        }

        public void Show(IntPtr parentWindowHandle)
        {
            // Wraps a foreign window handle, such as Outlook's, so it can act as the owner of this
            // form.
            var owner = new NativeWindow();
            owner.AssignHandle(parentWindowHandle);
            try
            {
                Show(owner);
            }
            finally
            {
                // The form is shown modelessly, so the wrapper is detached as soon as Show
                // returns. ReleaseHandle detaches the wrapper without destroying the parent
                // window.
                owner.ReleaseHandle();
            }
        }

        DialogResult ISetupWizardForm.ShowDialog()
        {
            return ShowDialog();
        }

        private void InitializeComponentTitles()
        {
            // Missing values fall back to an empty string, so the titles then show a blank name,
            // for example " Wizard".
            var friendlyName = _registry.GetValue("FriendlyName", string.Empty, false);
            var brandingName = _registry.GetValue("BrandingName", string.Empty, false);
            lblFinishText.Text = string.Format("You will now see a share button in new emails that will allow you to attach files you have uploaded to {0}.\r\n\r\nIf you would like to change your default settings, click the {0} settings button on the Home tab.", friendlyName);
            Text = string.Format("{0} Wizard", brandingName);
            lblProductName.Text = brandingName;
            lblAttpol.Text = string.Format("Choose how you would like the {0} Outlook add-in to handle your attachments:", brandingName);
            rbAutomatic.Text = string.Format("Automatic - use {0} for attachments over:", brandingName);
            rbAlways.Text = string.Format("Always - use {0} for attachments", brandingName);
            rbAdvanced.Text = string.Format("Advanced - use {0} only when I choose", brandingName);
            cbUseDefaultUploadFolder.Text = string.Format("Use default folder: \"{0}\"", "Shared Items");
        }

        private void btnNextTab1_Click(object sender, System.EventArgs args)
        {
            // Runs the Validating handlers inside the server-settings control. The connection test
            // starts only if they all pass, and the control stays disabled until the callback
            // arrives.
            if (setupServerSettingsControl.ValidateChildren())
            {
                DisableLogin();
                _outlookService.TestConnectionAsync(setupServerSettingsControl.Host, setupServerSettingsControl.Username, setupServerSettingsControl.Password, TestConnectionCallback);
            }
        }

        private void DisableLogin()
        {
            setupServerSettingsControl.Enabled = false;
            Cursor = Cursors.WaitCursor;
        }

        private void EnableLogin()
        {
            setupServerSettingsControl.Enabled = true;
            Cursor = Cursors.Default;

        }

        private void TestConnectionCallback(ServiceReply reply)
        {
            // The service may call back on a worker thread. BeginInvoke re-enters this method on
            // the UI thread before any control is touched.
            if (InvokeRequired)
            {
                BeginInvoke(new LoginCallbackDelegate(TestConnectionCallback), new object[] { reply });
                return;
            }

            // Re-enables input for every outcome. The Success branch then puts the wait cursor
            // back while the real login runs.
            EnableLogin();

            switch (reply.Status)
            {
                case ServiceStatus.Success:
                    Cursor = Cursors.WaitCursor;
                    // The login reply is always posted to the UI thread, where GoToTheNextTab
                    // either advances or routes a failure back through this switch.
                    _outlookService.LoginToHostAsync(setupServerSettingsControl.Host, setupServerSettingsControl.Username, setupServerSettingsControl.Password, loginReply => BeginInvoke(new LoginCallbackDelegate(GoToTheNextTab), loginReply));
                    break;
                case ServiceStatus.Failure:
                    MessageBox.Show(Resources.SettingsForm_ServiceStatus_Failure, Resources.ErrorMsgCaption);
                    break;
                case ServiceStatus.AuthenticationRequired:
                    MessageBox.Show(Resources.SettingsForm_ServiceStatus_AuthenticationRequired, Resources.ErrorMsgCaption);
                    break;
                case ServiceStatus.AuthenticationCodeRequired:
                    GoToAuthenticationCodeTab(reply);
                    break;
                default:
                    MessageBox.Show(Resources.Error_GenericRetry, Resources.ErrorMsgCaption);
                    break;
            }
        }

        private void GoToAuthenticationCodeTab(ServiceReply reply)
        {
            Cursor = Cursors.Default;
            // Selecting the tab raises SelectedIndexChanged, which makes this page's Next button
            // the AcceptButton.
            tabControl.SelectedTab = tabPageAuthCode;
        }

        /// <summary>
        /// The forced secure-share policy is applied before the share page is shown. A login that
        /// did not succeed is handled as a connection test's reply: an error box, or the code page.
        /// </summary>
        private void GoToTheNextTab(ServiceReply reply)
        {
            if (reply.Status != ServiceStatus.Success)
            {
                // Only non-success replies reach TestConnectionCallback here, so its Success
                // branch cannot start another login from this path.
                TestConnectionCallback(reply);
                return;
            }

            // The policy is re-applied to the share control every time the login succeeds,
            // including after going Back and logging in again.
            var forceSecureShare = _policyManager.ForceSecureShare();
            setupShareSettingsControl.ForceSecureShare(forceSecureShare, _registry);

            Cursor = Cursors.Default;
            tabControl.SelectedTab = tabPage2;
        }

        private void btnNextTab2_Click(object sender, System.EventArgs args)
        {
            // Moves on only if the share-settings control's own validation passes.
            if (setupShareSettingsControl.ValidateChildren())
            {
                tabControl.SelectedTab = tabPage3;
            }
        }

        private void btnBackTab2_Click(object sender, System.EventArgs eventArgs)
        {
            tabControl.SelectedTab = tabPage1;
        }

        /// <summary>
        /// Returns from the finish page to the attachment-policy page.
        /// </summary>
        private void btnBackTab4_Click(object sender, System.EventArgs eventArgs)
        {
            tabControl.SelectedTab = tabPage3;
        }

        private void btnFinish_Click(object sender, System.EventArgs args)
        {
            // Settings are persisted in this order, and ShowSetupWizard is set to "0" only after
            // all of them are written. Closing the form any other way leaves that flag untouched.
            UIHelper.CacheDownloadSettings(setupShareSettingsControl, _registry);
            UIHelper.CacheCredentials(setupServerSettingsControl, _registry);
            _attachmentPolicyManager.AttachmentPolicy = GetAttachmentPolicy();
            _attachmentPolicyManager.AttachmentLimitInMB = GetAttachmentPolicyLimit();
            _attachmentPolicyManager.UseDefaultUploadFolder = GetUseDefaultUploadFolderValue();
            _attachmentPolicyManager.UploadFolder = _uploadFolder;
            _attachmentPolicyManager.UploadRootId = _uploadRootId;
            _registry.SetValue("ShowSetupWizard", "0", false);
            Close();
        }

        private void tabControl_SelectedIndexChanged(object sender, System.EventArgs args)
        {
            // The indexes follow the order in which the designer adds the pages: 0 is server, 1 is
            // auth code, 2 is share, 3 is policy and 4 is finish. Reordering the pages means
            // updating these cases.
            switch (tabControl.SelectedIndex)
            {
                case 0:
                    AcceptButton = btnNextTab1;
                    break;
                case 1:
                    AcceptButton = btnAuthCodePageNext;
                    break;
                case 2:
                    AcceptButton = btnNextTab2;
                    break;
                case 3:
                    AcceptButton = btnNextTab3;
                    break;
                case 4:
                    AcceptButton = btnFinish;
                    break;
            }
        }

        private void btnBrowse_Click(object sender, System.EventArgs args)
        {
            using (var folderBrowser = _folderBrowserFactory.Create())
            {
                // Cancelling the dialog keeps the previously chosen folder and root id.
                if (folderBrowser.ShowDialog() == DialogResult.OK)
                {
                    _uploadFolder = folderBrowser.UploadFolder;
                    _uploadRootId = folderBrowser.UploadRootId;
                    lblDefaultUploadFolder.Text = folderBrowser.UploadFolder;
                }
            }
        }

        bool GetUseDefaultUploadFolderValue()
        {
            return cbUseDefaultUploadFolder.Checked;
        }

        AttachmentPolicyMode GetAttachmentPolicy()
        {
            // rbAdvanced is never tested directly. Any state in which neither of the first two
            // buttons is checked maps to NeverCloud.
            if (rbAutomatic.Checked)
            {
                return AttachmentPolicyMode.AutomaticWhenLimitExceeded;
            }
            else if (rbAlways.Checked)
            {
                return AttachmentPolicyMode.AlwaysCloud;
            }
            else
            {
                return AttachmentPolicyMode.NeverCloud;
            }
        }

        int GetAttachmentPolicyLimit()
        {
            // The designer limits numMB to the range 1 to 100000, so the cast to int cannot
            // overflow.
            return (int)numMB.Value;
        }

        private void rbAutomatic_CheckedChanged(object sender, System.EventArgs args)
        {
            // The size limit only applies to Automatic mode, so the spinner and its label are
            // disabled for the other two choices.
            numMB.Enabled = rbAutomatic.Checked;
            lblMB.Enabled = rbAutomatic.Checked;
        }

        private void cbUseDefaultUploadFolder_CheckedChanged(object sender, System.EventArgs args)
        {
            btnBrowse.Visible = !cbUseDefaultUploadFolder.Checked;
            lblDefaultUploadFolder.Visible = !cbUseDefaultUploadFolder.Checked;

            // Unchecking the box keeps the last folder values, which is "/Shared Items" if Browse
            // was never confirmed.
            if (cbUseDefaultUploadFolder.Checked)
            {
                // TrimStart ensures a single leading slash, so "Shared Items" becomes "/Shared
                // Items".
                _uploadFolder = string.Format("/{0}", "Shared Items".TrimStart('/'));
                _uploadRootId = null;
            }
        }

        private void btnNextTab3_Click(object sender, System.EventArgs args)
        {
            // Unlike the earlier pages, this page has no validation gate before moving on.
            tabControl.SelectedTab = tabPage4;
        }

        private void btnBackTab3_Click(object sender, System.EventArgs args)
        {
            tabControl.SelectedTab = tabPage2;
        }

        private void btnAuthCodePageNext_Click(object sender, System.EventArgs args)
        {
            // Unlike the first login, this call is synchronous, so the UI thread waits for the
            // reply.
            var reply = _outlookService.LoginToHost(setupServerSettingsControl.Host, setupServerSettingsControl.Username, setupServerSettingsControl.Password, txtAuthCodePageCode.Text);
            // The code is cleared whatever the outcome, so a retry needs a freshly entered code.
            txtAuthCodePageCode.Text = "";

            // Any other status leaves the page as it is and shows no message.
            switch (reply.Status)
            {
                case ServiceStatus.Success:
                    GoToTheNextTab(reply);
                    break;
                case ServiceStatus.AuthenticationCodeRequired:
                    txtAuthCodePageCode.Focus();
                    MessageBox.Show(Resources.AuthCodeDialog_Cannot_Validate_Code, @"Error", MessageBoxButtons.OK);
                    break;
                case ServiceStatus.Failure:
                    MessageBox.Show(Resources.SettingsForm_ServiceStatus_Failure, Resources.ErrorMsgCaption);
                    break;
                case ServiceStatus.AuthenticationRequired:
                    MessageBox.Show(Resources.SettingsForm_ServiceStatus_AuthenticationRequired, Resources.ErrorMsgCaption);
                    break;
            }
        }

        private void btnAuthCodePageBack_Click(object sender, System.EventArgs args)
        {
            tabControl.SelectedTab = tabPage1;

            // Clears the code so that an old value is not present when the user comes back to this
            // page.
            txtAuthCodePageCode.Text = string.Empty;
        }

        private void lnkAuthCodePageRecovery_Click(object sender, System.EventArgs args)
        {
            var endpointHostBuilder = new EndpointHostBuilder(_registry);
            // The recovery URL is built from the host that EndpointHostBuilder derives from the
            // registry, and it is passed to Process.Start to open.
            var url = AnchorHelper.GetAccessRecoveryUrl(endpointHostBuilder.GetHost());
            Process.Start(url);
        }
    }
}
