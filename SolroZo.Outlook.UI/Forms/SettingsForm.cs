/*
 * Presents a modal settings dialog with tabs for server credentials, default share options,
 * attachment policy and product information, and on OK writes the chosen values to the registry
 * and the attachment policy manager. The constructor builds and brands the controls, routes
 * child-control change events into a SettingsSaver that stages credential and general changes
 * separately, and then loads the current values. OK first validates both child controls, then logs
 * in through the Outlook service, possibly via a second-factor code dialog, and only after a
 * successful login allows credentials to be saved and commits the staged groups. A two-minute
 * timer and the last entered credentials decide whether a pending authentication code is reused
 * instead of sending a new login request. The _preventClosing flag, read in OnClosing, keeps the
 * dialog open after a failed login.
 */
using System;
using System.Timers;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;

using SolroZo.Common.Abstractions;
using SolroZo.Common.AttachmentPolicy;
using SolroZo.Common.PolicyManager;
using SolroZo.Outlook.Service;
using SolroZo.Outlook.Service.Responses;
using SolroZo.Outlook.UI.Interfaces;
using SolroZo.Outlook.UI.Utils;

namespace SolroZo.Outlook.UI.Forms
{
    using Resources = SolroZo.Outlook.Resources.Resources;

    /// <summary>
    /// Dialog behind ISettingsForm; all services come through the constructor, which also loads
    /// every value, so a caller only has to show it.
    /// </summary>
    public class SettingsForm : Form, ISettingsForm
    {
        // UI components
        private Button btnCancel;
        private Button btnOk;
        private TabControl tabControl;
        private TabPage tabServerSettings;
        private TabPage tabShareSettings;
        private TabPage tabAbout;
        private PictureBox _aboutPictureBox;
        private Label _labelProductName;
        private CustomControls.SetupShareSettingsUserControl setupShareSettingsControl;
        private CustomControls.SetupServerSettingsUserControl setupServerSettingsControl;
        private Button btnTestServerSettings;
        private Label lblVersionCaption;
        private Label _labelProductVersion;
        private TabPage tabAttachmentPolicy;
        private GroupBox grBox;
        private RadioButton rbAdvanced;
        private RadioButton rbAlways;
        private RadioButton rbAutomatic;
        private Label lblAttpol;
        private Label lblMB;
        private NumericUpDown numMB;
        private Button btnBrowse;
        private Label lblDesc;
        private CheckBox cbUseDefaultUploadFolder;
        private Label lblDefaultUploadFolder;

        // produces logging info
        private readonly ILogger _logger;

        private readonly IRegistry _registry;

        /// <summary>
        /// Creates the modal dialog that collects a second-factor code; used only by
        /// ShowAuthCodeDialog.
        /// </summary>
        private readonly IAuthCodeDialogFactory _authCodeDialogFactory;

        // To save all settings at once
        private SettingsSaver _settingSaver;

        /// <summary>
        /// Set true when a login reply asks for a second factor; cleared by the expiration timer or
        /// when different credentials are entered. While it is true and the credentials are
        /// unchanged, TryLogin shows only the code dialog.
        /// </summary>
        private bool _reuseExisting2FactorAuthenticationCode = false;
        /// <summary>
        /// Reference point for comparing credentials between OK clicks; null until the first login
        /// attempt that gets past the cached-token check.
        /// </summary>
        private LoginCredentialsInfo _lastEnteredLoginCredentials = null;

        /// <summary>
        /// One-shot timer of 120000 ms, so two minutes after a server asks for a second factor the
        /// pending code is no longer reused. AutoReset is false, so each AuthenticationCodeRequired reply
        /// starts exactly one countdown.
        /// </summary>
        private System.Timers.Timer _2FactorAuthenticationCodeExpirationTimer = new System.Timers.Timer(120000) { AutoReset = false };

        private readonly IAttachmentPolicyManager _attachmentPolicyManager;
        /// <summary>
        /// Mode read when the dialog loaded; SaveGeneralSettings compares against it so
        /// ShowAttachmentNotice is raised only when the user picked a different mode.
        /// </summary>
        private AttachmentPolicyMode _loadedAttachmentPolicyMode;
        private readonly IFolderBrowserFactory _folderBrowserFactory;
        private readonly IOutlookService _outlookService;
        private readonly IPolicyManager _policyManager;
        private readonly IHostFormatter _formatter;
        /// <summary>
        /// When true, OnClosing cancels any close. Set after a failed login on OK, because the
        /// button has already set DialogResult.OK; cleared by Cancel and by a successful OK.
        /// </summary>
        private bool _preventClosing = false;

        // Details of upload folder
        private string _uploadFolder;
        /// <summary>
        /// Null while the default folder is used; otherwise the root id from the policy manager or
        /// the folder browser, always saved together with _uploadFolder.
        /// </summary>
        private Nullable<long> _uploadRootId;

        /// <summary>
        /// Builds and lays out all controls. Label and radio texts contain {0} placeholders that
        /// InitializeComponentTitles replaces with the branding name. numMB accepts 1 to 100000 and
        /// starts at 5, so a stored limit assigned in LoadAttachmentPolicy has to lie in that range
        /// for NumericUpDown to accept it.
        /// </summary>
        private void InitializeComponent()
        {
            btnCancel = new Button();
            btnOk = new Button();
            tabControl = new TabControl();
            tabServerSettings = new TabPage();
            btnTestServerSettings = new Button();
            setupServerSettingsControl = new CustomControls.SetupServerSettingsUserControl();
            tabShareSettings = new TabPage();
            setupShareSettingsControl = new CustomControls.SetupShareSettingsUserControl();
            tabAttachmentPolicy = new TabPage();
            cbUseDefaultUploadFolder = new CheckBox();
            lblDefaultUploadFolder = new Label();
            btnBrowse = new Button();
            lblDesc = new Label();
            grBox = new GroupBox();
            lblMB = new Label();
            numMB = new NumericUpDown();
            rbAdvanced = new RadioButton();
            rbAlways = new RadioButton();
            rbAutomatic = new RadioButton();
            lblAttpol = new Label();
            tabAbout = new TabPage();
            lblVersionCaption = new Label();
            _labelProductVersion = new Label();
            _aboutPictureBox = new PictureBox();
            _labelProductName = new Label();
            tabControl.SuspendLayout();
            tabServerSettings.SuspendLayout();
            tabShareSettings.SuspendLayout();
            tabAttachmentPolicy.SuspendLayout();
            grBox.SuspendLayout();
            ((ISupportInitialize)numMB).BeginInit();
            tabAbout.SuspendLayout();
            ((ISupportInitialize)_aboutPictureBox).BeginInit();
            SuspendLayout();
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.BackColor = System.Drawing.Color.Transparent;
            btnCancel.BackgroundImageLayout = ImageLayout.Center;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.FlatStyle = FlatStyle.System;
            btnCancel.Location = new System.Drawing.Point(334, 245);
            btnCancel.Margin = new Padding(2);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 25);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "&Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new EventHandler(btnCancel_Click);
            // 
            // btnOk
            // 
            btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOk.BackColor = System.Drawing.Color.Transparent;
            btnOk.BackgroundImageLayout = ImageLayout.Center;
            btnOk.DialogResult = DialogResult.OK;
            btnOk.FlatStyle = FlatStyle.System;
            btnOk.Location = new System.Drawing.Point(255, 245);
            btnOk.Margin = new Padding(2);
            btnOk.Name = "btnOk";
            btnOk.Size = new System.Drawing.Size(75, 25);
            btnOk.TabIndex = 2;
            btnOk.Text = "&OK";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += new EventHandler(btnOk_Click);
            // 
            // tabControl
            // 
            tabControl.Controls.Add(tabServerSettings);
            tabControl.Controls.Add(tabShareSettings);
            tabControl.Controls.Add(tabAttachmentPolicy);
            tabControl.Controls.Add(tabAbout);
            tabControl.Dock = DockStyle.Top;
            tabControl.Location = new System.Drawing.Point(0, 0);
            tabControl.Name = "tabControl";
            tabControl.SelectedIndex = 0;
            tabControl.Size = new System.Drawing.Size(420, 233);
            tabControl.TabIndex = 32;
            // 
            // tabServerSettings
            // 
            tabServerSettings.Controls.Add(btnTestServerSettings);
            tabServerSettings.Controls.Add(setupServerSettingsControl);
            tabServerSettings.Location = new System.Drawing.Point(4, 22);
            tabServerSettings.Name = "tabServerSettings";
            tabServerSettings.Padding = new Padding(3);
            tabServerSettings.Size = new System.Drawing.Size(412, 207);
            tabServerSettings.TabIndex = 0;
            tabServerSettings.Text = "Server Settings";
            tabServerSettings.UseVisualStyleBackColor = true;
            // 
            // btnTestServerSettings
            // 
            btnTestServerSettings.Anchor = AnchorStyles.None;
            btnTestServerSettings.BackColor = System.Drawing.Color.Transparent;
            btnTestServerSettings.BackgroundImageLayout = ImageLayout.Center;
            btnTestServerSettings.FlatStyle = FlatStyle.System;
            btnTestServerSettings.Location = new System.Drawing.Point(228, 139);
            btnTestServerSettings.Margin = new Padding(2);
            btnTestServerSettings.Name = "btnTestServerSettings";
            btnTestServerSettings.Size = new System.Drawing.Size(141, 25);
            btnTestServerSettings.TabIndex = 33;
            btnTestServerSettings.Text = "Test Credentials";
            btnTestServerSettings.UseVisualStyleBackColor = true;
            btnTestServerSettings.Click += new EventHandler(btnTestServerSettings_Click);
            // 
            // setupServerSettingsControl
            // 
            setupServerSettingsControl.Location = new System.Drawing.Point(15, 14);
            setupServerSettingsControl.Margin = new Padding(4);
            setupServerSettingsControl.Name = "setupServerSettingsControl";
            setupServerSettingsControl.Size = new System.Drawing.Size(397, 118);
            setupServerSettingsControl.TabIndex = 0;
            // 
            // tabShareSettings
            // 
            tabShareSettings.Controls.Add(setupShareSettingsControl);
            tabShareSettings.Location = new System.Drawing.Point(4, 22);
            tabShareSettings.Name = "tabShareSettings";
            tabShareSettings.Padding = new Padding(3);
            tabShareSettings.Size = new System.Drawing.Size(412, 207);
            tabShareSettings.TabIndex = 1;
            tabShareSettings.Text = "Default Share Settings";
            tabShareSettings.UseVisualStyleBackColor = true;
            // 
            // setupShareSettingsControl
            // 
            setupShareSettingsControl.Location = new System.Drawing.Point(41, 22);
            setupShareSettingsControl.Margin = new Padding(4);
            setupShareSettingsControl.Name = "setupShareSettingsControl";
            setupShareSettingsControl.Size = new System.Drawing.Size(362, 175);
            setupShareSettingsControl.TabIndex = 0;
            // 
            // tabAttachmentPolicy
            // 
            tabAttachmentPolicy.Controls.Add(cbUseDefaultUploadFolder);
            tabAttachmentPolicy.Controls.Add(lblDefaultUploadFolder);
            tabAttachmentPolicy.Controls.Add(btnBrowse);
            tabAttachmentPolicy.Controls.Add(lblDesc);
            tabAttachmentPolicy.Controls.Add(grBox);
            tabAttachmentPolicy.Controls.Add(lblAttpol);
            tabAttachmentPolicy.Location = new System.Drawing.Point(4, 22);
            tabAttachmentPolicy.Name = "tabAttachmentPolicy";
            tabAttachmentPolicy.Padding = new Padding(3);
            tabAttachmentPolicy.Size = new System.Drawing.Size(412, 207);
            tabAttachmentPolicy.TabIndex = 3;
            tabAttachmentPolicy.Text = "Attachment Policy";
            tabAttachmentPolicy.UseVisualStyleBackColor = true;
            // 
            // cbUseDefaultUploadFolder
            // 
            cbUseDefaultUploadFolder.AutoSize = true;
            cbUseDefaultUploadFolder.Checked = true;
            cbUseDefaultUploadFolder.CheckState = CheckState.Checked;
            cbUseDefaultUploadFolder.Location = new System.Drawing.Point(11, 144);
            cbUseDefaultUploadFolder.Name = "cbUseDefaultUploadFolder";
            cbUseDefaultUploadFolder.Size = new System.Drawing.Size(187, 17);
            cbUseDefaultUploadFolder.TabIndex = 33;
            cbUseDefaultUploadFolder.Text = "Use default folder";
            cbUseDefaultUploadFolder.UseVisualStyleBackColor = true;
            // 
            // lblDefaultUploadFolder
            // 
            lblDefaultUploadFolder.Location = new System.Drawing.Point(82, 174);
            lblDefaultUploadFolder.Name = "lblDefaultUploadFolder";
            lblDefaultUploadFolder.Size = new System.Drawing.Size(300, 18);
            lblDefaultUploadFolder.TabIndex = 4;
            // 
            // btnBrowse
            // 
            btnBrowse.Location = new System.Drawing.Point(11, 171);
            btnBrowse.Name = "btnBrowse";
            btnBrowse.Size = new System.Drawing.Size(65, 27);
            btnBrowse.TabIndex = 3;
            btnBrowse.Text = "Browse";
            btnBrowse.UseVisualStyleBackColor = true;
            btnBrowse.Click += new EventHandler(btnBrowse_Click);
            // 
            // lblDesc
            // 
            lblDesc.AutoSize = true;
            lblDesc.Location = new System.Drawing.Point(11, 124);
            lblDesc.Name = "lblDesc";
            lblDesc.Size = new System.Drawing.Size(284, 13);
            lblDesc.TabIndex = 2;
            lblDesc.Text = "Please specify a folder where all your files will be uploaded:";
            // 
            // grBox
            // 
            grBox.Controls.Add(lblMB);
            grBox.Controls.Add(numMB);
            grBox.Controls.Add(rbAdvanced);
            grBox.Controls.Add(rbAlways);
            grBox.Controls.Add(rbAutomatic);
            grBox.Location = new System.Drawing.Point(11, 37);
            grBox.Name = "grBox";
            grBox.Size = new System.Drawing.Size(395, 81);
            grBox.TabIndex = 1;
            grBox.TabStop = false;
            // 
            // lblMB
            // 
            lblMB.AutoSize = true;
            lblMB.Location = new System.Drawing.Point(370, 17);
            lblMB.Name = "lblMB";
            lblMB.Size = new System.Drawing.Size(23, 13);
            lblMB.TabIndex = 4;
            lblMB.Text = "MB";
            // 
            // numMB
            // 
            numMB.Location = new System.Drawing.Point(303, 13);
            numMB.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            numMB.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numMB.Name = "numMB";
            numMB.Size = new System.Drawing.Size(68, 20);
            numMB.TabIndex = 3;
            numMB.Value = new decimal(new int[] { 5, 0, 0, 0 });
            numMB.KeyUp += new KeyEventHandler(numMB_KeyUp);
            // 
            // rbAdvanced
            // 
            rbAdvanced.AutoSize = true;
            rbAdvanced.Location = new System.Drawing.Point(7, 58);
            rbAdvanced.Name = "rbAdvanced";
            rbAdvanced.Size = new System.Drawing.Size(258, 17);
            rbAdvanced.TabIndex = 2;
            rbAdvanced.Text = "Advanced - use {0} only when I choose";
            rbAdvanced.UseVisualStyleBackColor = true;
            // 
            // rbAlways
            // 
            rbAlways.AutoSize = true;
            rbAlways.Location = new System.Drawing.Point(7, 37);
            rbAlways.Name = "rbAlways";
            rbAlways.Size = new System.Drawing.Size(223, 17);
            rbAlways.TabIndex = 1;
            rbAlways.Text = "Always - use {0} for attachments";
            rbAlways.UseVisualStyleBackColor = true;
            // 
            // rbAutomatic
            // 
            rbAutomatic.AutoSize = true;
            rbAutomatic.Checked = true;
            rbAutomatic.Location = new System.Drawing.Point(7, 15);
            rbAutomatic.Name = "rbAutomatic";
            rbAutomatic.Size = new System.Drawing.Size(264, 17);
            rbAutomatic.TabIndex = 0;
            rbAutomatic.TabStop = true;
            rbAutomatic.Text = "Automatic - use {0} for attachments over:";
            rbAutomatic.UseVisualStyleBackColor = true;
            // 
            // lblAttpol
            // 
            lblAttpol.Location = new System.Drawing.Point(8, 3);
            lblAttpol.Name = "lblAttpol";
            lblAttpol.Size = new System.Drawing.Size(396, 39);
            lblAttpol.TabIndex = 0;
            lblAttpol.Text = "Choose how you would like the {0} Outlook add-in to handle your attachments:";
            // 
            // tabAbout
            // 
            tabAbout.Controls.Add(lblVersionCaption);
            tabAbout.Controls.Add(_labelProductVersion);
            tabAbout.Controls.Add(_aboutPictureBox);
            tabAbout.Controls.Add(_labelProductName);
            tabAbout.Location = new System.Drawing.Point(4, 22);
            tabAbout.Name = "tabAbout";
            tabAbout.Size = new System.Drawing.Size(412, 207);
            tabAbout.TabIndex = 2;
            tabAbout.Text = "About";
            tabAbout.UseVisualStyleBackColor = true;
            // 
            // lblVersionCaption
            // 
            lblVersionCaption.AutoSize = true;
            lblVersionCaption.Location = new System.Drawing.Point(101, 75);
            lblVersionCaption.Name = "lblVersionCaption";
            lblVersionCaption.Padding = new Padding(0, 0, 0, 5);
            lblVersionCaption.Size = new System.Drawing.Size(45, 18);
            lblVersionCaption.TabIndex = 40;
            lblVersionCaption.Text = "Version:";
            // 
            // _labelProductVersion
            // 
            _labelProductVersion.AutoSize = true;
            _labelProductVersion.Location = new System.Drawing.Point(101, 97);
            _labelProductVersion.Name = "_labelProductVersion";
            _labelProductVersion.Padding = new Padding(0, 5, 0, 0);
            _labelProductVersion.Size = new System.Drawing.Size(47, 18);
            _labelProductVersion.TabIndex = 39;
            _labelProductVersion.Text = "[version]";
            // 
            // _aboutPictureBox
            // 
            _aboutPictureBox.ErrorImage = null;
            _aboutPictureBox.InitialImage = null;
            _aboutPictureBox.Location = new System.Drawing.Point(32, 38);
            _aboutPictureBox.Name = "_aboutPictureBox";
            _aboutPictureBox.Size = new System.Drawing.Size(60, 60);
            _aboutPictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            _aboutPictureBox.TabIndex = 38;
            _aboutPictureBox.TabStop = false;
            // 
            // _labelProductName
            // 
            _labelProductName.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            _labelProductName.ForeColor = System.Drawing.Color.Black;
            _labelProductName.Location = new System.Drawing.Point(101, 19);
            _labelProductName.Margin = new Padding(6, 0, 3, 0);
            _labelProductName.Name = "_labelProductName";
            _labelProductName.Size = new System.Drawing.Size(208, 47);
            _labelProductName.TabIndex = 37;
            _labelProductName.Text = "[Product Name]";
            _labelProductName.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // SettingsForm
            // 
            AcceptButton = btnOk;
            AutoScaleMode = AutoScaleMode.None;
            BackColor = System.Drawing.SystemColors.Control;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(420, 281);
            Controls.Add(tabControl);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Margin = new Padding(2);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SettingsForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            tabControl.ResumeLayout(false);
            tabServerSettings.ResumeLayout(false);
            tabShareSettings.ResumeLayout(false);
            tabAttachmentPolicy.ResumeLayout(false);
            tabAttachmentPolicy.PerformLayout();
            grBox.ResumeLayout(false);
            grBox.PerformLayout();
            ((ISupportInitialize)numMB).EndInit();
            tabAbout.ResumeLayout(false);
            tabAbout.PerformLayout();
            ((ISupportInitialize)_aboutPictureBox).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// The order of steps matters: controls exist only after InitializeComponent, branding then
        /// overwrites their placeholder texts, and event handlers are attached before LoadSettings.
        /// Loading values raises those events, but _settingSaver is still null then, so nothing is
        /// staged until LoadSettings creates the saver as its last step.
        /// </summary>
        public SettingsForm(
            IAttachmentPolicyManager attachmentPolicyManager,
            IAuthCodeDialogFactory authCodeDialogFactory,
            IFolderBrowserFactory folderBrowserFactory,
            IHostFormatter formatter,
            ILogger<SettingsForm> logger,  // produces logging info
            IOutlookService outlookService,
            IPolicyManager policyManager,
            IRegistry registry)
        {
            _attachmentPolicyManager = attachmentPolicyManager;
            _authCodeDialogFactory = authCodeDialogFactory;
            _folderBrowserFactory = folderBrowserFactory;
            _formatter = formatter;
            _logger = logger;
            _policyManager = policyManager;
            _outlookService = outlookService;
            _registry = registry;

            // The handler is removed again in Dispose. With no SynchronizingObject set, Elapsed
            // runs on a thread-pool thread, and the handler only clears a bool.
            _2FactorAuthenticationCodeExpirationTimer.Elapsed += _2FactorAuthenticationCodeExpirationTimer_Elapsed;

            // Apply font and resize controls based on DPI
            using (var graphics = CreateGraphics())
                this.UpdateFont(graphics.DpiX);
            InitializeComponent();
            this.UpdateContainers(); // dynamic control sizing and positioning based on form size

            // BrandingName is read once and substituted into the window title and every
            // attachment-policy text.
            var brandingName = _registry.GetValue("BrandingName", string.Empty);
            InitializeComponentTitles(brandingName);

            // Server-tab edits are staged as credential changes, kept apart from general settings
            // so the saver can run SaveCredentials on its own.
            setupServerSettingsControl.HostChanged += (sender) => childControl_CredentialsChanged();
            setupServerSettingsControl.UsernameChanged += (sender) => childControl_CredentialsChanged();
            setupServerSettingsControl.PasswordChanged += (sender) => childControl_CredentialsChanged();

            // Share-tab edits are staged as general settings.
            setupShareSettingsControl.ExpireAfterChanged += (sender) => childControl_Changed();
            setupShareSettingsControl.DownloadLimitChanged += (sender) => childControl_Changed();
            setupShareSettingsControl.NotifyOnUploadChanged += (sender) => childControl_Changed();
            setupShareSettingsControl.NotifyOnDownloadChanged += (sender) => childControl_Changed();
            setupShareSettingsControl.SecureShareByDefChanged += (sender) => childControl_Changed();

            // Set the title and button images
            Icon = new System.Drawing.Icon(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "../res/program-icon.ico"), 48, 48);
            // Renders the 48x48 window icon into a bitmap of the same size for the About tab; the
            // picture box stretches it to 60x60.
            _aboutPictureBox.Image = new System.Drawing.Bitmap(Icon.Size.Width, Icon.Size.Height);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(_aboutPictureBox.Image))
            {
                using (var icon = System.Drawing.Icon.FromHandle(Icon.Handle))
                {
                    g.DrawIcon(icon, 0, 0);
                }
            }

            // rbAutomatic has two handlers: the first enables or disables numMB and lblMB, the
            // second stages general settings. Switching radios fires CheckedChanged on both the
            // newly checked and the unchecked button.
            rbAutomatic.CheckedChanged += new EventHandler(rbAutomatic_CheckedChanged);
            rbAutomatic.CheckedChanged += (object sender, EventArgs args) => childControl_Changed();
            numMB.ValueChanged += (object sender, EventArgs args) => childControl_Changed();
            rbAlways.CheckedChanged += (object sender, EventArgs args) => childControl_Changed();
            rbAdvanced.CheckedChanged += (object sender, EventArgs args) => childControl_Changed();
            // The checkbox is not wired to childControl_Changed directly; its handler calls
            // setUploadFolder, which stages the change.
            cbUseDefaultUploadFolder.CheckedChanged += new EventHandler(cbUseDefaultUploadFolder_CheckedChanged);

            LoadSettings();
        }

        // Set the strings on the various labels/headers/buttons as well as the main dialog window
        private void InitializeComponentTitles(string brandingName)
        {
            Text = $"{brandingName} Settings";
            lblAttpol.Text = $@"Choose how you would like the {brandingName} Outlook add-in to handle your attachments:";
            rbAutomatic.Text = $@"Automatic - use {brandingName} for attachments over:";
            rbAlways.Text = $@"Always - use {brandingName} for attachments";
            rbAdvanced.Text = $@"Advanced - use {brandingName} only when I choose";
            // This text is not branded; it names the folder that
            // cbUseDefaultUploadFolder_CheckedChanged stores when the box is ticked.
            cbUseDefaultUploadFolder.Text = @"Use default folder: ""Shared Items""";
        }

        // Update UI to display the right information
        private void LoadSettings()
        {
            // Product name comes from the registry, the version from the executing assembly's
            // version number.
            _labelProductName.Text = _registry.GetValue("FriendlyName", string.Empty);
            _labelProductVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            
            setupShareSettingsControl.SetupSettings(_registry);
            // EnableAllowFocusChange lets focus leave an invalid field; the errors are collected
            // later when ValidateAllSettings calls ValidateChildren.
            setupShareSettingsControl.AutoValidate = AutoValidate.EnableAllowFocusChange;

            setupServerSettingsControl.SetupSettings(_formatter, _registry);
            setupServerSettingsControl.AutoValidate = AutoValidate.EnableAllowFocusChange;

            LoadAttachmentPolicy();
            // Created only after every control has been filled, so change events raised while
            // loading reach a null saver and stage nothing.
            _settingSaver = new SettingsSaver(); // new instance is required otherwise old controls events are considered
        }

        // Update attachment policy UI to display the right information
        private void LoadAttachmentPolicy()
        {
            _loadedAttachmentPolicyMode = _attachmentPolicyManager.AttachmentPolicy;
            // Set before the radios so that the limit is in place when rbAutomatic's handlers run.
            numMB.Value = _attachmentPolicyManager.AttachmentLimitInMB;
            switch (_loadedAttachmentPolicyMode)
            {
                case AttachmentPolicyMode.AutomaticWhenLimitExceeded:
                    rbAutomatic.Checked = true;
                    break;
                case AttachmentPolicyMode.AlwaysCloud:
                    rbAlways.Checked = true;
                    break;
                // Any other mode, NeverCloud included, is shown as Advanced.
                default:
                    rbAdvanced.Checked = true;
                    break;
            }
            // Called directly because CheckedChanged fires only on a change of state: if
            // rbAutomatic was already checked by the designer default, setting it again raises
            // nothing and numMB's enabled state would not be refreshed.
            rbAutomatic_CheckedChanged(null, null);
            cbUseDefaultUploadFolder.Checked = _attachmentPolicyManager.UseDefaultUploadFolder;
            // Same reason: the designer starts the box checked, so a stored true raises no event,
            // and this call is what sets the Browse visibility and the upload folder fields.
            cbUseDefaultUploadFolder_CheckedChanged(null, null);
            var secureShareMandatory = _policyManager.ForceSecureShare(); 
            // The policy manager decides whether secure sharing is mandatory; the share control
            // receives that result together with the registry.
            setupShareSettingsControl.ForceSecureShare(secureShareMandatory, _registry);
        }

        private void _2FactorAuthenticationCodeExpirationTimer_Elapsed(object sender, ElapsedEventArgs args)
        {
            // After this runs, the next OK with the same credentials sends a new login request
            // instead of reusing the pending code.
            _reuseExisting2FactorAuthenticationCode = false;
        }

        /// <summary>
        /// Keeps the folder path and root id as a pair, shows the path in the label and stages
        /// general settings; the pair reaches the policy manager only in SaveGeneralSettings.
        /// </summary>
        private void setUploadFolder(Nullable<long> uploadRootId, string uploadFolder)
        {
            _uploadFolder = uploadFolder;
            _uploadRootId = uploadRootId;
            lblDefaultUploadFolder.Text = _uploadFolder;
            childControl_Changed();
        }

        private void cbUseDefaultUploadFolder_CheckedChanged(object sender, EventArgs args)
        {
            // Browse and the folder label are visible only while a custom folder is chosen.
            btnBrowse.Visible = !cbUseDefaultUploadFolder.Checked;
            lblDefaultUploadFolder.Visible = !cbUseDefaultUploadFolder.Checked;
            if (cbUseDefaultUploadFolder.Checked)
            {
                // Default folder: root id null and path "/Shared Items", since the literal has no
                // leading slash to trim.
                setUploadFolder(null, "/" + "Shared Items".TrimStart('/'));
            }
            else
            {
                // Unticking restores the folder stored in the policy manager, so a folder browsed
                // earlier in this session is not brought back.
                setUploadFolder(_attachmentPolicyManager.UploadRootId, _attachmentPolicyManager.UploadFolder);
            }
        }

        // Enable MB value only when the user chooses Attachment policy, Automatic
        private void rbAutomatic_CheckedChanged(object sender, EventArgs args)
        {
            numMB.Enabled = rbAutomatic.Checked;
            lblMB.Enabled = rbAutomatic.Checked;
        }

        /// <summary>
        /// Null only while the constructor is loading values, which makes this guard drop the
        /// events raised by loading.
        /// </summary>
        private void childControl_Changed()
        {
            if (_settingSaver != null)
                _settingSaver.StageGeneralSettingForSaving();
        }

        /// <summary>
        /// Same guard as childControl_Changed, but stages credentials instead of general settings.
        /// </summary>
        private void childControl_CredentialsChanged()
        {
            if (_settingSaver != null)
                _settingSaver.StageCredentialsForSaving();
        }

        private void btnCancel_Click(object sender, EventArgs args)
        {
            DialogResult = DialogResult.Cancel;
            // Clearing the flag lets a dialog that was held open by a failed login be dismissed.
            _preventClosing = false;
            Close();
        }

        private void btnOk_Click(object sender, EventArgs args)
        {
            // Button.DialogResult has already set the form's result to OK before this runs;
            // setting None on invalid input stops the modal dialog from closing.
            if (ValidateAllSettings())
            {
                bool messageShown;
                // TryLogin reports whether it showed a dialog itself, so the generic
                // authentication message appears only when the user has seen nothing else.
                if (TryLogin(out messageShown))
                {
                    // Credentials may be written only after a successful login; SetGeneralSettings
                    // then commits whatever was staged.
                    _settingSaver.AllowSaveCredentials();
                    SetGeneralSettings();
                    DialogResult = DialogResult.OK;
                    _preventClosing = false;
                    Close();
                }
                else
                {
                    if (!messageShown)
                        MessageBox.Show(Resources.SettingsForm_ServiceStatus_AuthenticationRequired, Resources.ErrorMsgCaption);
                    // DialogResult is still OK from the button, so the close must be cancelled in
                    // OnClosing.
                    _preventClosing = true;
                }
            }
            else
                DialogResult = DialogResult.None;
        }

        protected override void OnClosing(CancelEventArgs args)
        {
            // The flag stays set until Cancel or a successful OK resets it, so after a failed
            // login the title-bar close is blocked too.
            args.Cancel = _preventClosing;

            base.OnClosing(args);
        }

        /// <summary>
        /// Returns true only when both child controls validate. ValidateChildren returns true on
        /// success, so serverValid and shareValid are true when there is no error. A tab's message
        /// is left out when that tab is the one selected and the other tab is fine, because its
        /// error is already in view. In that case no box is shown at all.
        /// </summary>
        private bool ValidateAllSettings()
        {
            var serverValid = setupServerSettingsControl.ValidateChildren();
            var shareValid = setupShareSettingsControl.ValidateChildren();

            if (serverValid && shareValid)
                return true;
            else
            {
                var message = "";
                // Example: server tab invalid, share tab valid and server tab selected gives no
                // server line, the message stays empty and no box appears; with the share tab
                // selected instead, the server line is shown. When both tabs are invalid, both
                // lines appear whichever tab is selected.
                if (!serverValid && !(tabControl.SelectedTab == tabServerSettings && shareValid))
                    message = "Please correct error in \"Server Settings\" tab.\n";
                if (!shareValid && !(tabControl.SelectedTab == tabShareSettings && serverValid))
                    message += "Please correct error in \"Default Share Settings\" tab.";
                if (!string.IsNullOrEmpty(message))
                    MessageBox.Show(message, "Failed to save settings");
            }

            // Returns false even when no box was shown.
            return false;
        }

        private void SetGeneralSettings()
        {
            // Without staged changes nothing is written and the setup-wizard flag is left alone.
            if (_settingSaver.UnsavedChangesAvailable)
            {
                // SettingsSaver receives both save methods as callbacks.
                _settingSaver.SaveSettings(SaveGeneralSettings, SaveCredentials);
                UpdateSetupWizardFlag();
            }
        }

        private void UpdateSetupWizardFlag()
        {
            //If ShowSetupWizard is on, then we want to check if user accepted settings. If they accept we want to set our registry parameter off
            if (_registry.GetValue("ShowSetupWizard", "0") != "0")
            {
                // Any value other than "0" counts as on; "0" is also the default when the value is
                // missing. The call does not wait: the result arrives in AcceptSettingsCallback.
                _outlookService.TestConnectionAsync(
                        setupServerSettingsControl.Host,
                        setupServerSettingsControl.Username,
                        setupServerSettingsControl.Password,
                        AcceptSettingsCallback);
            }
        }

        private void AcceptSettingsCallback(ServiceReply serviceReply)
        {
            // TestConnectionAsync calls back on a worker thread, usually after the form has closed,
            // so nothing is posted to the form (BeginInvoke would fail): only the registry is
            // written, which any thread may do.
            if (ServiceStatus.Success == serviceReply.Status)
            {
                // Only a successful test clears the flag; a failure or a code request leaves the
                // wizard on.
                _registry.SetValue("ShowSetupWizard", "0");
            }
        }

        /// <summary>
        /// Returns the stored reuse flag only when the same credentials are entered again. Any
        /// change in host, username or password records a copy of the new credentials, clears the
        /// flag and forces a fresh login.
        /// </summary>
        private bool ReuseExisting2FactorAuthenticationCode(LoginCredentialsInfo enteredLoginInfo)
        {
            // Example: on the first attempt the stored credentials are null, so a copy is stored
            // and false returned. If the server then asks for a code, the flag becomes true, and a
            // second OK within two minutes with equal credentials returns true.
            if ((_lastEnteredLoginCredentials != null) && _lastEnteredLoginCredentials.Equals(enteredLoginInfo))
                return _reuseExisting2FactorAuthenticationCode;

            // Stores the result of CopyCredentials as the new reference point for the next
            // comparison.
            _lastEnteredLoginCredentials = enteredLoginInfo.CopyCredentials();
            _reuseExisting2FactorAuthenticationCode = false;
            return false;
        }

        private bool ShowAuthCodeDialog(string host, string username, string password)
        {
            // The code dialog is disposed after it closes; only DialogResult.OK counts as a
            // successful login.
            using (var authCodeForm = _authCodeDialogFactory.Create(host, username, password))
                return authCodeForm.ShowDialog() == DialogResult.OK;
        }

        private bool TryLogin(out bool messageShown)
        {
            // Set true on every path that shows the code dialog, because that dialog is the
            // feedback the user gets.
            messageShown = false;
            string username = setupServerSettingsControl.Username;
            string password = setupServerSettingsControl.Password;
            string host = setupServerSettingsControl.Host;

            _logger.Debug(() => "Enter TryLogin method");

            var enteredCredentials = new LoginCredentialsInfo(username, password, host);
            {
                // When the user clicks "Save" button, an external app can potentially modify the registry and login with different user credentials.
                // In other words, credential entered/modified in "Settings" form might not actually be used for login.
                var cachedCredentials = new LoginCredentialsInfo(_registry, null, null, null);
                // Credentials rebuilt from the registry are compared with the entered ones; any
                // difference in host, username or password logs out first so the previous session
                // is not kept.
                var doLogout = !cachedCredentials.Equals(enteredCredentials);
                
                _logger.DebugFormat("Cached and entered login credentials {0}match", doLogout ? "do not " : "");
                // When they match and the service is connected with a valid token, login succeeds
                // without any request.
                if (doLogout)
                    _outlookService.Logout(); // logout if login-credentials has been changed
                else if (_outlookService.IsConnected && _outlookService.IsCurrentTokenValid())
                    return true;
            }

            // Within two minutes of an AuthenticationCodeRequired reply for the same credentials, only the
            // code dialog is shown, with no new login request. This avoids asking the server to
            // send another code.
            if (ReuseExisting2FactorAuthenticationCode(enteredCredentials))
            {
                _logger.Debug(() => "Reusing existing 2-factor authentication code");
                messageShown = true;
                return ShowAuthCodeDialog(host, username, password);
            }

            // When a username/password is entered (either here in this form or in the login dialog), if those match
            // the values in the registry, we want to use them without requesting a new token. Otherwise, we will
            // request a new token using the entered username/password.
            var loginReply = _outlookService.LoginToHost(host, username, password, null);

            // Only Success and AuthenticationCodeRequired continue; every other status ends with
            // false.
            if ((loginReply.Status == ServiceStatus.AuthenticationCodeRequired) || (loginReply.Status == ServiceStatus.Success))
            {
                if (loginReply.Status == ServiceStatus.AuthenticationCodeRequired)
                {
                    // The flag and the countdown start together; when the timer elapses the flag
                    // clears.
                    _reuseExisting2FactorAuthenticationCode = true;
                    _2FactorAuthenticationCodeExpirationTimer.Start();
                    messageShown = true;
                    // The result is the code dialog's outcome, so cancelling it fails the login
                    // and keeps the settings form open.
                    return ShowAuthCodeDialog(host, username, password);
                }
                else
                    return true;
            }

            // Failure, AuthenticationRequired and any other status fall through to false.
            return false;
        }

        /// <summary>
        /// Writes share settings to the registry and attachment settings to the policy manager. An
        /// exception stops the remaining writes, is logged and shown, and the dialog still closes
        /// with OK afterwards.
        /// </summary>
        private void SaveGeneralSettings()
        {
            try
            {
                setupShareSettingsControl.CacheDownloadSettings(_registry);
                var attachmentPolicy = GetAttachmentPolicy();
                _attachmentPolicyManager.AttachmentPolicy = attachmentPolicy;
                _attachmentPolicyManager.AttachmentLimitInMB = GetAttachmentPolicyLimit();
                // Only a mode change raises the notice; a new limit or folder alone does not, and
                // the flag is never cleared here.
                if (_loadedAttachmentPolicyMode != attachmentPolicy)
                    _attachmentPolicyManager.ShowAttachmentNotice = true;
                _attachmentPolicyManager.UseDefaultUploadFolder = GetUseDefaultUploadFolderValue();
                // Path and root id are written as a pair; with the default folder they are
                // "/Shared Items" and null.
                _attachmentPolicyManager.UploadFolder = _uploadFolder;
                _attachmentPolicyManager.UploadRootId = _uploadRootId;
            }
            catch (Exception e)
            {
                _logger.Error(() => "Failed setting general settings", e);
                MessageBox.Show(e.Message, Resources.ErrorMsgCaption);
            }
        }

        private void SaveCredentials()
        {
            try
            {
                // Errors are logged and shown, and closing still goes ahead afterwards.
                setupServerSettingsControl.CacheCredentials(_registry);
            }
            catch (Exception e)
            {
                _logger.Error(() => "Failed setting general settings", e);
                MessageBox.Show(e.Message, Resources.ErrorMsgCaption);
            }
        }

        private bool GetUseDefaultUploadFolderValue()
        {
            return cbUseDefaultUploadFolder.Checked;
        }

        private AttachmentPolicyMode GetAttachmentPolicy()
        {
            // Mapping must match LoadAttachmentPolicy: Automatic is AutomaticWhenLimitExceeded, Always is
            // AlwaysCloud, and anything else, including NeverCloud, is Advanced.
            if (rbAutomatic.Checked)
                return AttachmentPolicyMode.AutomaticWhenLimitExceeded;
            if (rbAlways.Checked)
                return AttachmentPolicyMode.AlwaysCloud;
            return AttachmentPolicyMode.NeverCloud;
        }

        private int GetAttachmentPolicyLimit()
        {
            // numMB has no decimal places and its range fits in an int, so the cast loses nothing.
            return (int)numMB.Value;
        }
        

        private void btnTestServerSettings_Click(object sender, EventArgs args)
        {
            // Invalid server fields stop before any request; the control's own validation is the
            // only feedback.
            if (setupServerSettingsControl.ValidateChildren())
            {
                Cursor = Cursors.WaitCursor; //loading
                // Validates only the server tab. The wait cursor is reset in the callback.
                // AuthenticationCodeRequired counts as success here because the credentials themselves
                // were accepted.
                _outlookService.TestConnectionAsync(
                    setupServerSettingsControl.Host,
                    setupServerSettingsControl.Username,
                    setupServerSettingsControl.Password,
                    TestLoginCallback);
            }
        }

        private void TestLoginCallback(ServiceReply reply)
        { 
            // BeginInvoke queues this same method on the UI thread, where InvokeRequired is false
            // and the second call does the work.
            if (InvokeRequired)
            {
                // We're on the background login task thread. Need to invoke on the main thread.
                BeginInvoke(new LoginCallbackDelegate(TestLoginCallback), reply);
                return;
            }

            // The wait cursor is restored for every status; the default branch shows no message.
            Cursor = Cursors.Default; //completed
            switch (reply.Status)
            {
                case ServiceStatus.Success:
                case ServiceStatus.AuthenticationCodeRequired:
                    MessageBox.Show("Connected successfully");
                    break;
                case ServiceStatus.Failure:
                    MessageBox.Show(Resources.SettingsForm_ServiceStatus_Failure, Resources.ErrorMsgCaption);
                    break;
                case ServiceStatus.AuthenticationRequired:
                    MessageBox.Show(Resources.SettingsForm_ServiceStatus_AuthenticationRequired, Resources.ErrorMsgCaption);
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Cancelling the browser leaves the current folder unchanged; Browse is reachable only
        /// while the default-folder box is unticked.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs args)
        {
            using (var dialog = _folderBrowserFactory.Create())
            {
                // Show the dialog and get the result
                if (dialog.ShowDialog() == DialogResult.OK)
                    setUploadFolder(dialog.UploadRootId, dialog.UploadFolder);
            }
        }

        /// <summary>
        /// Typed digits may not have reached Value yet, so ValueChanged may not fire; staging on
        /// key release records the edit anyway.
        /// </summary>
        private void numMB_KeyUp(object sender, KeyEventArgs args)
        {
            childControl_Changed();
        }

        #region IDisposable Support

        /// <summary>
        /// Unsubscribes and stops the timer before disposing it; nulling the field lets a second
        /// Dispose skip the block.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_2FactorAuthenticationCodeExpirationTimer != null)
                {
                    _2FactorAuthenticationCodeExpirationTimer.Elapsed -= _2FactorAuthenticationCodeExpirationTimer_Elapsed;
                    _2FactorAuthenticationCodeExpirationTimer.Stop();
                    _2FactorAuthenticationCodeExpirationTimer.Dispose();
                    _2FactorAuthenticationCodeExpirationTimer = null;
                }
            }
            
            base.Dispose(disposing);
        }

        #endregion

        #region Implementation of ISettingsForm

        /// <summary>
        /// Explicit interface member that forwards to Form.ShowDialog, so callers using
        /// ISettingsForm get the modal behavior and its result.
        /// </summary>
        DialogResult ISettingsForm.ShowDialog()
        {
            return ShowDialog();
        }

        #endregion
    }
}
