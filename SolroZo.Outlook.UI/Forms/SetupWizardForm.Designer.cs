using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SolroZo.Outlook.UI.CustomControls;

namespace SolroZo.Outlook.UI.Forms
{
    partial class SetupWizardForm
    {
        private IContainer components;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private Button btnNextTab1;
        private Button btnNextTab2;
        private Button btnBackTab2;
        private TabPage tabPage4;
        private Button btnBackTab4;
        private Button btnFinish;
        private Label lblAllSet;
        private Label lblChooseShareSettings;
        private Label lblWelcome;
        private Label lblForOutlook;
        private Label lblProductName;
        private PictureBox pbAppIcon;
        private Panel pnlWelcome;
        private Wizard tabControl;
        private ErrorProvider errorProvider;
        private SetupShareSettingsUserControl setupShareSettingsControl;
        private SetupServerSettingsUserControl setupServerSettingsControl;
        private Label lblFinishText;
        private TabPage tabPage3;
        private CheckBox cbUseDefaultUploadFolder;
        private Button btnBrowse;
        private Label lblDesc;
        private GroupBox grBox;
        private Label lblMB;
        private NumericUpDown numMB;
        private RadioButton rbAdvanced;
        private RadioButton rbAlways;
        private RadioButton rbAutomatic;
        private Label lblAttpol;
        private Button btnBackTab3;
        private Button btnNextTab3;
        private Label lblDefaultUploadFolder;
        private TabPage tabPageAuthCode;
        private Button btnAuthCodePageNext;
        private Label lblAuthCodePageCaption;
        private Label lblAuthCodePageLegend;
        private TextBox txtAuthCodePageCode;
        private LinkLabel lnkAuthCodePageRecovery;
        private Label lblAuthCodePageCodeCaption;
        private Button btnAuthCodePageBack;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(SetupWizardForm));
            errorProvider = new ErrorProvider(components);
            tabControl = new Wizard();
            tabPage1 = new TabPage();
            setupServerSettingsControl = new SetupServerSettingsUserControl();
            pnlWelcome = new Panel();
            lblProductName = new Label();
            pbAppIcon = new PictureBox();
            lblWelcome = new Label();
            lblForOutlook = new Label();
            btnNextTab1 = new Button();
            tabPageAuthCode = new TabPage();
            btnAuthCodePageBack = new Button();
            txtAuthCodePageCode = new TextBox();
            lnkAuthCodePageRecovery = new LinkLabel();
            lblAuthCodePageCodeCaption = new Label();
            lblAuthCodePageCaption = new Label();
            lblAuthCodePageLegend = new Label();
            btnAuthCodePageNext = new Button();
            tabPage2 = new TabPage();
            lblChooseShareSettings = new Label();
            btnBackTab2 = new Button();
            btnNextTab2 = new Button();
            setupShareSettingsControl = new SetupShareSettingsUserControl();
            tabPage3 = new TabPage();
            lblDefaultUploadFolder = new Label();
            btnBackTab3 = new Button();
            btnNextTab3 = new Button();
            cbUseDefaultUploadFolder = new CheckBox();
            btnBrowse = new Button();
            lblDesc = new Label();
            grBox = new GroupBox();
            lblMB = new Label();
            numMB = new NumericUpDown();
            rbAdvanced = new RadioButton();
            rbAlways = new RadioButton();
            rbAutomatic = new RadioButton();
            lblAttpol = new Label();
            tabPage4 = new TabPage();
            lblFinishText = new Label();
            lblAllSet = new Label();
            btnBackTab4 = new Button();
            btnFinish = new Button();
            ((ISupportInitialize)errorProvider).BeginInit();
            tabControl.SuspendLayout();
            tabPage1.SuspendLayout();
            pnlWelcome.SuspendLayout();
            ((ISupportInitialize)pbAppIcon).BeginInit();
            tabPageAuthCode.SuspendLayout();
            tabPage2.SuspendLayout();
            tabPage3.SuspendLayout();
            grBox.SuspendLayout();
            ((ISupportInitialize)numMB).BeginInit();
            tabPage4.SuspendLayout();
            SuspendLayout();
            // 
            // errorProvider
            // 
            errorProvider.ContainerControl = this;
            // 
            // tabControl
            // 
            tabControl.Controls.Add(tabPage1);
            tabControl.Controls.Add(tabPageAuthCode);
            tabControl.Controls.Add(tabPage2);
            tabControl.Controls.Add(tabPage3);
            tabControl.Controls.Add(tabPage4);
            tabControl.Dock = DockStyle.Fill;
            tabControl.Location = new Point(0, 0);
            tabControl.Name = "tabControl";
            tabControl.SelectedIndex = 0;
            tabControl.Size = new Size(400, 290);
            tabControl.TabIndex = 0;
            tabControl.SelectedIndexChanged += tabControl_SelectedIndexChanged;
            // 
            // tabPage1
            // 
            tabPage1.Controls.Add(setupServerSettingsControl);
            tabPage1.Controls.Add(pnlWelcome);
            tabPage1.Controls.Add(btnNextTab1);
            tabPage1.Location = new Point(4, 22);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new Padding(3);
            tabPage1.Size = new Size(392, 264);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "tabPage1";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // setupServerSettingsControl
            // 
            setupServerSettingsControl.Location = new Point(39, 123);
            setupServerSettingsControl.Margin = new Padding(4, 5, 4, 5);
            setupServerSettingsControl.Name = "setupServerSettingsControl";
            setupServerSettingsControl.Size = new Size(326, 85);
            setupServerSettingsControl.TabIndex = 30;
            // 
            // pnlWelcome
            // 
            pnlWelcome.AutoSize = true;
            pnlWelcome.Controls.Add(lblProductName);
            pnlWelcome.Controls.Add(pbAppIcon);
            pnlWelcome.Controls.Add(lblWelcome);
            pnlWelcome.Controls.Add(lblForOutlook);
            pnlWelcome.Location = new Point(39, 6);
            pnlWelcome.Name = "pnlWelcome";
            pnlWelcome.Size = new Size(309, 100);
            pnlWelcome.TabIndex = 29;
            // 
            // lblProductName
            // 
            lblProductName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblProductName.AutoSize = true;
            lblProductName.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            lblProductName.Location = new Point(96, 38);
            lblProductName.Name = "lblProductName";
            lblProductName.Size = new Size(122, 20);
            lblProductName.TabIndex = 26;
            lblProductName.Text = "{0}";
            // 
            // pbAppIcon
            // 
            pbAppIcon.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            pbAppIcon.Location = new Point(44, 25);
            pbAppIcon.Name = "pbAppIcon";
            pbAppIcon.Size = new Size(46, 46);
            pbAppIcon.SizeMode = PictureBoxSizeMode.StretchImage;
            pbAppIcon.TabIndex = 28;
            pbAppIcon.TabStop = false;
            // 
            // lblWelcome
            // 
            lblWelcome.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblWelcome.AutoSize = true;
            lblWelcome.Location = new Point(97, 25);
            lblWelcome.Name = "lblWelcome";
            lblWelcome.Size = new Size(64, 13);
            lblWelcome.TabIndex = 8;
            lblWelcome.Text = "Welcome to";
            // 
            // lblForOutlook
            // 
            lblForOutlook.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblForOutlook.AutoSize = true;
            lblForOutlook.Location = new Point(159, 66);
            lblForOutlook.Name = "lblForOutlook";
            lblForOutlook.Size = new Size(59, 13);
            lblForOutlook.TabIndex = 27;
            lblForOutlook.Text = "for Outlook";
            // 
            // btnNextTab1
            // 
            btnNextTab1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnNextTab1.Location = new Point(311, 235);
            btnNextTab1.Name = "btnNextTab1";
            btnNextTab1.Size = new Size(75, 23);
            btnNextTab1.TabIndex = 6;
            btnNextTab1.Text = "Next";
            btnNextTab1.UseVisualStyleBackColor = true;
            btnNextTab1.Click += btnNextTab1_Click;
            // 
            // tabPageAuthCode
            // 
            tabPageAuthCode.Controls.Add(btnAuthCodePageBack);
            tabPageAuthCode.Controls.Add(txtAuthCodePageCode);
            tabPageAuthCode.Controls.Add(lnkAuthCodePageRecovery);
            tabPageAuthCode.Controls.Add(lblAuthCodePageCodeCaption);
            tabPageAuthCode.Controls.Add(lblAuthCodePageCaption);
            tabPageAuthCode.Controls.Add(lblAuthCodePageLegend);
            tabPageAuthCode.Controls.Add(btnAuthCodePageNext);
            tabPageAuthCode.Location = new Point(4, 22);
            tabPageAuthCode.Name = "tabPageAuthCode";
            tabPageAuthCode.Size = new Size(392, 264);
            tabPageAuthCode.TabIndex = 4;
            tabPageAuthCode.Text = "tabPageAuthCode";
            tabPageAuthCode.UseVisualStyleBackColor = true;
            // 
            // btnAuthCodePageBack
            // 
            btnAuthCodePageBack.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnAuthCodePageBack.Location = new Point(230, 235);
            btnAuthCodePageBack.Name = "btnAuthCodePageBack";
            btnAuthCodePageBack.Size = new Size(75, 23);
            btnAuthCodePageBack.TabIndex = 2;
            btnAuthCodePageBack.Text = "Back";
            btnAuthCodePageBack.UseVisualStyleBackColor = true;
            btnAuthCodePageBack.Click += btnAuthCodePageBack_Click;
            // 
            // txtAuthCodePageCode
            // 
            txtAuthCodePageCode.Location = new Point(133, 120);
            txtAuthCodePageCode.MaxLength = 35535;
            txtAuthCodePageCode.Name = "txtAuthCodePageCode";
            txtAuthCodePageCode.Size = new Size(200, 20);
            txtAuthCodePageCode.TabIndex = 0;
            // 
            // lnkAuthCodePageRecovery
            // 
            lnkAuthCodePageRecovery.AutoSize = true;
            lnkAuthCodePageRecovery.LinkBehavior = LinkBehavior.NeverUnderline;
            lnkAuthCodePageRecovery.Location = new Point(133, 143);
            lnkAuthCodePageRecovery.Name = "lnkAuthCodePageRecovery";
            lnkAuthCodePageRecovery.Size = new Size(200, 13);
            lnkAuthCodePageRecovery.TabIndex = 1;
            lnkAuthCodePageRecovery.TabStop = true;
            lnkAuthCodePageRecovery.Text = "Unable to access Authentication Codes?";
            lnkAuthCodePageRecovery.Click += lnkAuthCodePageRecovery_Click;
            // 
            // lblAuthCodePageCodeCaption
            // 
            lblAuthCodePageCodeCaption.AutoSize = true;
            lblAuthCodePageCodeCaption.Location = new Point(21, 123);
            lblAuthCodePageCodeCaption.Name = "lblAuthCodePageCodeCaption";
            lblAuthCodePageCodeCaption.Size = new Size(106, 13);
            lblAuthCodePageCodeCaption.TabIndex = 29;
            lblAuthCodePageCodeCaption.Text = "Authentication Code:";
            // 
            // lblAuthCodePageCaption
            // 
            lblAuthCodePageCaption.AutoSize = true;
            lblAuthCodePageCaption.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            lblAuthCodePageCaption.Location = new Point(100, 17);
            lblAuthCodePageCaption.Name = "lblAuthCodePageCaption";
            lblAuthCodePageCaption.Size = new Size(210, 20);
            lblAuthCodePageCaption.TabIndex = 26;
            lblAuthCodePageCaption.Text = "Provide Authentication Code";
            // 
            // lblAuthCodePageLegend
            // 
            lblAuthCodePageLegend.AutoSize = true;
            lblAuthCodePageLegend.Location = new Point(21, 58);
            lblAuthCodePageLegend.Name = "lblAuthCodePageLegend";
            lblAuthCodePageLegend.Size = new Size(338, 26);
            lblAuthCodePageLegend.TabIndex = 8;
            lblAuthCodePageLegend.Text = "Two-Step Authentication is enabled. Please supply the Authentication \r\nCode provided (via email, SMS, or app)";
            // 
            // btnAuthCodePageNext
            // 
            btnAuthCodePageNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnAuthCodePageNext.Location = new Point(311, 235);
            btnAuthCodePageNext.Name = "btnAuthCodePageNext";
            btnAuthCodePageNext.Size = new Size(75, 23);
            btnAuthCodePageNext.TabIndex = 3;
            btnAuthCodePageNext.Text = "Next";
            btnAuthCodePageNext.UseVisualStyleBackColor = true;
            btnAuthCodePageNext.Click += btnAuthCodePageNext_Click;
            // 
            // tabPage2
            // 
            tabPage2.Controls.Add(lblChooseShareSettings);
            tabPage2.Controls.Add(btnBackTab2);
            tabPage2.Controls.Add(btnNextTab2);
            tabPage2.Controls.Add(setupShareSettingsControl);
            tabPage2.Location = new Point(4, 22);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new Padding(3);
            tabPage2.Size = new Size(392, 264);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "tabPage2";
            tabPage2.UseVisualStyleBackColor = true;
            // 
            // lblChooseShareSettings
            // 
            lblChooseShareSettings.AutoSize = true;
            lblChooseShareSettings.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            lblChooseShareSettings.Location = new Point(67, 17);
            lblChooseShareSettings.Name = "lblChooseShareSettings";
            lblChooseShareSettings.Size = new Size(259, 20);
            lblChooseShareSettings.TabIndex = 25;
            lblChooseShareSettings.Text = "Choose your default share settings:";
            // 
            // btnBackTab2
            // 
            btnBackTab2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnBackTab2.CausesValidation = false;
            btnBackTab2.Location = new Point(230, 235);
            btnBackTab2.Name = "btnBackTab2";
            btnBackTab2.Size = new Size(75, 23);
            btnBackTab2.TabIndex = 1;
            btnBackTab2.Text = "Back";
            btnBackTab2.UseVisualStyleBackColor = true;
            btnBackTab2.Click += btnBackTab2_Click;
            // 
            // btnNextTab2
            // 
            btnNextTab2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnNextTab2.Location = new Point(311, 235);
            btnNextTab2.Name = "btnNextTab2";
            btnNextTab2.Size = new Size(75, 23);
            btnNextTab2.TabIndex = 0;
            btnNextTab2.Text = "Next";
            btnNextTab2.UseVisualStyleBackColor = true;
            btnNextTab2.Click += btnNextTab2_Click;
            // 
            // setupShareSettingsControl
            // 
            setupShareSettingsControl.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            setupShareSettingsControl.Location = new Point(47, 41);
            setupShareSettingsControl.Margin = new Padding(4, 5, 4, 5);
            setupShareSettingsControl.Name = "setupShareSettingsControl";
            setupShareSettingsControl.Size = new Size(341, 175);
            setupShareSettingsControl.TabIndex = 26;
            // 
            // tabPage3
            // 
            tabPage3.Controls.Add(lblDefaultUploadFolder);
            tabPage3.Controls.Add(btnBackTab3);
            tabPage3.Controls.Add(btnNextTab3);
            tabPage3.Controls.Add(cbUseDefaultUploadFolder);
            tabPage3.Controls.Add(btnBrowse);
            tabPage3.Controls.Add(lblDesc);
            tabPage3.Controls.Add(grBox);
            tabPage3.Controls.Add(lblAttpol);
            tabPage3.Location = new Point(4, 22);
            tabPage3.Name = "tabPage3";
            tabPage3.Padding = new Padding(3);
            tabPage3.Size = new Size(392, 264);
            tabPage3.TabIndex = 3;
            tabPage3.Text = "tabPage3";
            tabPage3.UseVisualStyleBackColor = true;
            // 
            // lblDefaultUploadFolder
            // 
            lblDefaultUploadFolder.Location = new Point(79, 184);
            lblDefaultUploadFolder.Name = "lblDefaultUploadFolder";
            lblDefaultUploadFolder.Size = new Size(300, 18);
            lblDefaultUploadFolder.TabIndex = 41;
            // 
            // btnBackTab3
            // 
            btnBackTab3.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnBackTab3.CausesValidation = false;
            btnBackTab3.Location = new Point(230, 235);
            btnBackTab3.Name = "btnBackTab3";
            btnBackTab3.Size = new Size(75, 23);
            btnBackTab3.TabIndex = 40;
            btnBackTab3.Text = "Back";
            btnBackTab3.UseVisualStyleBackColor = true;
            btnBackTab3.Click += btnBackTab3_Click;
            // 
            // btnNextTab3
            // 
            btnNextTab3.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnNextTab3.Location = new Point(311, 235);
            btnNextTab3.Name = "btnNextTab3";
            btnNextTab3.Size = new Size(75, 23);
            btnNextTab3.TabIndex = 39;
            btnNextTab3.Text = "Next";
            btnNextTab3.UseVisualStyleBackColor = true;
            btnNextTab3.Click += btnNextTab3_Click;
            // 
            // cbUseDefaultUploadFolder
            // 
            cbUseDefaultUploadFolder.AutoSize = true;
            cbUseDefaultUploadFolder.Checked = true;
            cbUseDefaultUploadFolder.CheckState = CheckState.Checked;
            cbUseDefaultUploadFolder.Location = new Point(9, 155);
            cbUseDefaultUploadFolder.Name = "cbUseDefaultUploadFolder";
            cbUseDefaultUploadFolder.Size = new Size(187, 17);
            cbUseDefaultUploadFolder.TabIndex = 38;
            cbUseDefaultUploadFolder.Text = "Use default folder";
            cbUseDefaultUploadFolder.UseVisualStyleBackColor = true;
            // 
            // btnBrowse
            // 
            btnBrowse.Location = new Point(9, 182);
            btnBrowse.Name = "btnBrowse";
            btnBrowse.Size = new Size(64, 23);
            btnBrowse.TabIndex = 37;
            btnBrowse.Text = "Browse";
            btnBrowse.UseVisualStyleBackColor = true;
            btnBrowse.Click += btnBrowse_Click;
            // 
            // lblDesc
            // 
            lblDesc.AutoSize = true;
            lblDesc.Location = new Point(9, 135);
            lblDesc.Name = "lblDesc";
            lblDesc.Size = new Size(284, 13);
            lblDesc.TabIndex = 36;
            lblDesc.Text = "Please specify a folder where all your files will be uploaded:";
            // 
            // grBox
            // 
            grBox.Controls.Add(lblMB);
            grBox.Controls.Add(numMB);
            grBox.Controls.Add(rbAdvanced);
            grBox.Controls.Add(rbAlways);
            grBox.Controls.Add(rbAutomatic);
            grBox.Location = new Point(9, 41);
            grBox.Name = "grBox";
            grBox.Size = new Size(377, 81);
            grBox.TabIndex = 35;
            grBox.TabStop = false;
            // 
            // lblMB
            // 
            lblMB.AutoSize = true;
            lblMB.Location = new Point(348, 17);
            lblMB.Name = "lblMB";
            lblMB.Size = new Size(23, 13);
            lblMB.TabIndex = 4;
            lblMB.Text = "MB";
            // 
            // numMB
            // 
            numMB.Location = new Point(277, 13);
            numMB.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            numMB.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numMB.Name = "numMB";
            numMB.Size = new Size(68, 20);
            numMB.TabIndex = 3;
            numMB.Value = new decimal(new int[] { 5, 0, 0, 0 });
            // 
            // rbAdvanced
            // 
            rbAdvanced.AutoSize = true;
            rbAdvanced.Location = new Point(7, 58);
            rbAdvanced.Name = "rbAdvanced";
            rbAdvanced.Size = new Size(262, 17);
            rbAdvanced.TabIndex = 2;
            rbAdvanced.Text = "Advanced - use {0} only when I choose";
            rbAdvanced.UseVisualStyleBackColor = true;
            // 
            // rbAlways
            // 
            rbAlways.AutoSize = true;
            rbAlways.Location = new Point(7, 37);
            rbAlways.Name = "rbAlways";
            rbAlways.Size = new Size(223, 17);
            rbAlways.TabIndex = 1;
            rbAlways.Text = "Always - use {0} for attachments";
            rbAlways.UseVisualStyleBackColor = true;
            // 
            // rbAutomatic
            // 
            rbAutomatic.AutoSize = true;
            rbAutomatic.Checked = true;
            rbAutomatic.Location = new Point(7, 15);
            rbAutomatic.Name = "rbAutomatic";
            rbAutomatic.Size = new Size(264, 17);
            rbAutomatic.TabIndex = 0;
            rbAutomatic.TabStop = true;
            rbAutomatic.Text = "Automatic - use {0} for attachments over:";
            rbAutomatic.UseVisualStyleBackColor = true;
            // 
            // lblAttpol
            // 
            lblAttpol.Location = new Point(6, 16);
            lblAttpol.Name = "lblAttpol";
            lblAttpol.Size = new Size(327, 30);
            lblAttpol.TabIndex = 34;
            lblAttpol.Text = "Choose how you would like the {0} Outlook add-in to handle your attachments:";
            // 
            // tabPage4
            // 
            tabPage4.Controls.Add(lblFinishText);
            tabPage4.Controls.Add(lblAllSet);
            tabPage4.Controls.Add(btnBackTab4);
            tabPage4.Controls.Add(btnFinish);
            tabPage4.Location = new Point(4, 22);
            tabPage4.Name = "tabPage4";
            tabPage4.Size = new Size(392, 264);
            tabPage4.TabIndex = 2;
            tabPage4.Text = "tabPage4";
            tabPage4.UseVisualStyleBackColor = true;
            // 
            // lblFinishText
            // 
            lblFinishText.AutoSize = true;
            lblFinishText.Location = new Point(51, 96);
            lblFinishText.MaximumSize = new Size(293, 0);
            lblFinishText.Name = "lblFinishText";
            lblFinishText.Size = new Size(291, 78);
            lblFinishText.TabIndex = 6;
            lblFinishText.Text = resources.GetString("lblFinishText.Text");
            // 
            // lblAllSet
            // 
            lblAllSet.AutoSize = true;
            lblAllSet.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            lblAllSet.Location = new Point(50, 52);
            lblAllSet.Name = "lblAllSet";
            lblAllSet.Size = new Size(114, 20);
            lblAllSet.TabIndex = 5;
            lblAllSet.Text = "You are all set!";
            // 
            // btnBackTab4
            // 
            btnBackTab4.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnBackTab4.CausesValidation = false;
            btnBackTab4.Location = new Point(230, 235);
            btnBackTab4.Name = "btnBackTab4";
            btnBackTab4.Size = new Size(75, 23);
            btnBackTab4.TabIndex = 3;
            btnBackTab4.Text = "Back";
            btnBackTab4.UseVisualStyleBackColor = true;
            btnBackTab4.Click += btnBackTab4_Click;
            // 
            // btnFinish
            // 
            btnFinish.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnFinish.Location = new Point(311, 235);
            btnFinish.Name = "btnFinish";
            btnFinish.Size = new Size(75, 23);
            btnFinish.TabIndex = 2;
            btnFinish.Text = "Finish";
            btnFinish.UseVisualStyleBackColor = true;
            btnFinish.Click += btnFinish_Click;
            // 
            // SetupWizardForm
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            AutoValidate = AutoValidate.EnableAllowFocusChange;
            ClientSize = new Size(400, 290);
            Controls.Add(tabControl);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "SetupWizardForm";
            StartPosition = FormStartPosition.CenterScreen;
            ((ISupportInitialize)errorProvider).EndInit();
            tabControl.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            tabPage1.PerformLayout();
            pnlWelcome.ResumeLayout(false);
            pnlWelcome.PerformLayout();
            ((ISupportInitialize)pbAppIcon).EndInit();
            tabPageAuthCode.ResumeLayout(false);
            tabPageAuthCode.PerformLayout();
            tabPage2.ResumeLayout(false);
            tabPage2.PerformLayout();
            tabPage3.ResumeLayout(false);
            tabPage3.PerformLayout();
            grBox.ResumeLayout(false);
            grBox.PerformLayout();
            ((ISupportInitialize)numMB).EndInit();
            tabPage4.ResumeLayout(false);
            tabPage4.PerformLayout();
            ResumeLayout(false);
        }
    }
}
