/*
 * A WinForms user control for sharing options: notify on upload or download, a download limit, an
 * expiry in days, and secure share by default. SetupSettings fills the boxes from an IRegistry,
 * and the read-only properties give the host the current values. Each edit raises one of five
 * events that pass the control itself. Each number box is paired with a check box whose handler
 * enables or disables it, resets its text and clears its error. Validating handlers keep focus in
 * a box until it holds an unsigned integer, and ForceSecureShare can lock the secure-share box
 * from any thread.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using SolroZo.Common.Abstractions;
using SolroZo.Outlook.UI.Utils;

namespace SolroZo.Outlook.UI.CustomControls
{
    public class SetupShareSettingsUserControl : UserControl
    {
        /// <summary>
        /// Owns the error provider and every tooltip that SetupSettings creates, so Dispose
        /// releases them together. Each SetupSettings call adds one more ToolTip to it.
        /// </summary>
        private IContainer components;
        private Panel pnlAdvSettings;
        private TextBox tbxDownloadLimit;
        private Label lblDays;
        private TextBox tbxExpireAfter;
        private CheckBox cbxExpireAfter;
        private CheckBox cbxDownloadLimit;
        private CheckBox cbxNotifyOnUpload;
        private CheckBox cbxNotifyOnDownload;
        /// <summary>
        /// Error icons for the two number boxes. The Validating handlers set them, and the
        /// Validated handlers, the CheckedChanged handlers and SetupSettings clear them.
        /// </summary>
        private ErrorProvider errorProvider;
        /// <summary>
        /// Each event passes the control, not a value, so subscribers read the new state through
        /// the properties below.
        /// </summary>
        public event Action<SetupShareSettingsUserControl> NotifyOnUploadChanged;
        public event Action<SetupShareSettingsUserControl> NotifyOnDownloadChanged;
        public event Action<SetupShareSettingsUserControl> DownloadLimitChanged;
        public event Action<SetupShareSettingsUserControl> ExpireAfterChanged;
        public event Action<SetupShareSettingsUserControl> SecureShareByDefChanged;
        private CheckBox chSecureShare;

        /// <summary>
        /// Returns null when the box is empty, which is how an unchecked limit reads, or when the
        /// text does not parse as an int.
        /// </summary>
        public int? DownloadLimit
        {
            get
            {
                int value;

                // int.TryParse allows a sign and surrounding spaces, so "-5" reads as -5 and " 7 "
                // as 7. Text beyond int range, such as "3000000000", reads as null.
                if (int.TryParse(tbxDownloadLimit.Text, out value)) return value;

                return null;
            }
        }

        public bool NotifyOnUpload
        {
            get
            {
                return cbxNotifyOnUpload.Checked;
            }
        }

        public bool NotifyOnDownload
        {
            get
            {
                return cbxNotifyOnDownload.Checked;
            }
        }
        
        /// <summary>
        /// Same parsing as DownloadLimit. Unchecking the expiry box empties the text, so this reads
        /// null.
        /// </summary>
        public int? ExpireShareAfter
        {
            get
            {
                int value;

                if (int.TryParse(tbxExpireAfter.Text, out value)) return value;

                return null;
            }
        }

        public bool SecureShareByDefault
        {
            get
            {
                return chSecureShare.Checked;
            }
        }

        /// <summary>
        /// When force is true, the box is checked and locked. When force is false, it is unlocked
        /// and falls back to the stored default, not to the user's last choice.
        /// </summary>
        public void ForceSecureShare(bool force, IRegistry registry)
        {
            // Callers may be on another thread, so the call is re-run on the control's UI thread.
            if (chSecureShare.InvokeRequired)
            {
                // Invoke blocks until the UI thread has run the call. In the re-entered call
                // InvokeRequired is false, so it takes the else branch.
                Invoke(new Action<bool, IRegistry>(this.ForceSecureShare), force, registry);
            }
            else
            {
                // Disabling the box while forced keeps the user from unchecking it.
                chSecureShare.Enabled = !force;
                // The key is spelled "SecureSharebyDefault", the same as in SetupSettings.
                // int.Parse throws if the stored text is not a number.
                chSecureShare.Checked = force || int.Parse(registry.GetValue("SecureSharebyDefault", "0")) == 1;
            }
        }

        public SetupShareSettingsUserControl()
        {
            // The DPI is read before InitializeComponent, so the designer layout is built with the
            // updated font.
            using (var graphics = CreateGraphics())
                this.UpdateFont(graphics.DpiX);
            InitializeComponent();
            this.UpdateContainers();
        }

        /// <summary>
        /// Loads all fields from the registry. Any non-numeric stored value makes int.Parse throw
        /// partway through.
        /// </summary>
        public void SetupSettings(IRegistry registry)
        {
            // Passing components ties the tooltip's lifetime to the control.
            var toolTip = new ToolTip(this.components);
            toolTip.AutoPopDelay = 10000;
            toolTip.InitialDelay = 1000;
            toolTip.ReshowDelay = 500;
            toolTip.ShowAlways = true;
            // The resource string gets the branding name and a line break as its two format
            // arguments. An absent name gives an empty string.
            toolTip.SetToolTip(this.chSecureShare, String.Format(global::SolroZo.Outlook.Resources.Resources.SecureShareToolTip, registry.GetValue("BrandingName", String.Empty), Environment.NewLine));
            int storedValue;

            // ExpireShareAfter
            storedValue = int.Parse(registry.GetValue("ExpireShareAfter", "0"));

            // Setting Checked before Text matters: turning the box on runs
            // cbxExpireAfter_CheckedChanged, which writes "10", and the stored value must
            // overwrite that. A stored 0 means no expiry.
            if (storedValue != 0)
            {
                this.cbxExpireAfter.Checked = true;
                this.tbxExpireAfter.Text = storedValue.ToString();
            }
            else
            {
                this.cbxExpireAfter.Checked = false;
                this.tbxExpireAfter.Text = String.Empty;
            }

            // DownloadLimit
            storedValue = int.Parse(registry.GetValue("DownloadLimit", "0"));

            // Same ordering as above. The designer starts this box checked, so when the stored
            // value is non-zero, CheckedChanged does not fire and only the Text assignment
            // applies.
            if (storedValue != 0)
            {
                this.cbxDownloadLimit.Checked = true;
                this.tbxDownloadLimit.Text = storedValue.ToString();
            }
            else
            {
                this.cbxDownloadLimit.Checked = false;
                this.tbxDownloadLimit.Text = String.Empty;
            }

            // NotifyOnUpload
            this.cbxNotifyOnUpload.Checked = int.Parse(registry.GetValue("NotifyOnUpload", "0")) == 1;

            // NotifyOnDownload
            this.cbxNotifyOnDownload.Checked = int.Parse(registry.GetValue("NotifyOnDownload", "0")) == 1;

            //SecureShareByDefault
            this.chSecureShare.Checked = int.Parse(registry.GetValue("SecureSharebyDefault", "0")) == 1;
            
            // The CheckedChanged handlers clear these errors only when the checked state changes,
            // so errors left from an earlier edit are cleared here as well.
            this.errorProvider.SetError(this.tbxExpireAfter, String.Empty);
            this.errorProvider.SetError(this.tbxDownloadLimit, String.Empty);
        }

        /// <summary>
        /// Checking the box restores the default of 10. Unchecking it empties the text, so
        /// DownloadLimit reads null. The text change also raises DownloadLimitChanged, so
        /// subscribers see it twice per toggle.
        /// </summary>
        private void cbxDownloadLimit_CheckedChanged(object sender, EventArgs args)
        {
            // A disabled box cannot take focus, so its Validating handler does not run while the
            // limit is off.
            if (this.cbxDownloadLimit.Checked)
            {
                this.tbxDownloadLimit.Enabled = true;
                this.tbxDownloadLimit.Text = "10";
            }
            else
            {
                this.tbxDownloadLimit.Enabled = false;
                this.tbxDownloadLimit.Text = String.Empty;
            }

            // Once the text is reset to "10" or emptied, any earlier error about the old text no
            // longer applies.
            this.errorProvider.SetError(this.tbxDownloadLimit, String.Empty);

            if (this.DownloadLimitChanged != null) this.DownloadLimitChanged(this);
        }

        /// <summary>
        /// Same as the download-limit handler: it resets the text to "10" or empties it and clears
        /// the error. ExpireAfterChanged fires once from TextChanged and again here.
        /// </summary>
        private void cbxExpireAfter_CheckedChanged(object sender, EventArgs args)
        {
            if (this.cbxExpireAfter.Checked)
            {
                this.tbxExpireAfter.Enabled = true;
                this.tbxExpireAfter.Text = "10";
            }
            else
            {
                this.tbxExpireAfter.Enabled = false;
                this.tbxExpireAfter.Text = String.Empty;
            }

            this.errorProvider.SetError(this.tbxExpireAfter, String.Empty);

            if (this.ExpireAfterChanged != null) this.ExpireAfterChanged(this);
        }

        /// <summary>
        /// Rules apply only while the limit is enabled. Cancelling keeps focus in the box until the
        /// text is valid. For example, "" and "   " fail as empty, and "-1" and "abc" fail the
        /// unsigned parse.
        /// </summary>
        private void tbxDownloadLimit_Validating(object sender, CancelEventArgs args)
        {
            if (this.cbxDownloadLimit.Checked)
            {
                // Trim makes input that is only spaces count as empty.
                if (this.tbxDownloadLimit.Text.Trim() == String.Empty)
                {
                    this.errorProvider.SetError(this.tbxDownloadLimit, "Value cannot be empty");
                    args.Cancel = true;
                    return;
                }

                uint limit;

                // "0" passes this check. SetupSettings, though, reads a stored 0 as an unchecked
                // limit.
                if (!uint.TryParse(this.tbxDownloadLimit.Text, out limit))
                {
                    this.errorProvider.SetError(this.tbxDownloadLimit, "Fill valid unsigned integer");
                    args.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Same rules as the download-limit check: empty or spaced-only text fails first, then any
        /// text that uint.TryParse rejects. Cancelling keeps focus in the box.
        /// </summary>
        private void tbxExpireAfter_Validating(object sender, CancelEventArgs args)
        {
            if (this.cbxExpireAfter.Checked)
            {
                if (this.tbxExpireAfter.Text.Trim() == String.Empty)
                {
                    this.errorProvider.SetError(this.tbxExpireAfter, "Value cannot be empty");
                    args.Cancel = true;
                    return;
                }

                uint limit;

                if (!uint.TryParse(this.tbxExpireAfter.Text, out limit))
                {
                    this.errorProvider.SetError(this.tbxExpireAfter, "Fill valid unsigned integer");
                    args.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Runs only after Validating did not cancel, so the error mark is cleared once the input
        /// passes.
        /// </summary>
        private void tbxExpireAfter_Validated(object sender, EventArgs args)
        {
            this.errorProvider.SetError(this.tbxExpireAfter, String.Empty);
        }

        /// <summary>
        /// Clears the mark left by a failed Validating once the text passes.
        /// </summary>
        private void tbxDownloadLimit_Validated(object sender, EventArgs args)
        {
            this.errorProvider.SetError(this.tbxDownloadLimit, String.Empty);
        }

        /// <summary>
        /// Raised for user clicks and also when SetupSettings changes the checked state.
        /// </summary>
        private void cbxNotifyOnUpload_CheckedChanged(object sender, EventArgs args)
        {
            if (this.NotifyOnUploadChanged != null) this.NotifyOnUploadChanged(this);
        }

        /// <summary>
        /// Raised for user clicks and also when SetupSettings changes the checked state.
        /// </summary>
        private void cbxNotifyOnDownload_CheckedChanged(object sender, EventArgs args)
        {
            if (this.NotifyOnDownloadChanged != null) this.NotifyOnDownloadChanged(this);
        }

        /// <summary>
        /// Fires on every keystroke, including text that has not been validated yet.
        /// </summary>
        private void tbxDownloadLimit_TextChanged(object sender, EventArgs args)
        {
            if (this.DownloadLimitChanged != null) this.DownloadLimitChanged(this);
        }

        /// <summary>
        /// Fires on every keystroke, and also on the resets done by cbxExpireAfter_CheckedChanged
        /// and SetupSettings.
        /// </summary>
        private void tbxExpireAfter_TextChanged(object sender, EventArgs args)
        {
            if (this.ExpireAfterChanged != null) this.ExpireAfterChanged(this);
        }

        /// <summary>
        /// Raised on clicks and also when SetupSettings or ForceSecureShare changes the state.
        /// </summary>
        private void chSecureShare_CheckedChanged(object sender, EventArgs args)
        {
            if (this.SecureShareByDefChanged != null) this.SecureShareByDefChanged(this);
        }


        #region Component Designer generated code
        /// <summary>
        /// The base Dispose releases the child controls, and components holds the error provider
        /// and tooltips.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the starting state that SetupSettings builds on: the download limit is checked with
        /// "10", the expiry box is unchecked and disabled, and secure share is checked. Each
        /// control's Checked and Text are set before its handlers are attached, so construction
        /// raises none of the change events.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.pnlAdvSettings = new Panel();
            this.chSecureShare = new CheckBox();
            this.tbxDownloadLimit = new TextBox();
            this.lblDays = new Label();
            this.tbxExpireAfter = new TextBox();
            this.cbxExpireAfter = new CheckBox();
            this.cbxDownloadLimit = new CheckBox();
            this.cbxNotifyOnUpload = new CheckBox();
            this.cbxNotifyOnDownload = new CheckBox();
            this.errorProvider = new ErrorProvider(this.components);
            this.pnlAdvSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlAdvSettings
            // 
            this.pnlAdvSettings.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right;
            this.pnlAdvSettings.Controls.Add(this.chSecureShare);
            this.pnlAdvSettings.Controls.Add(this.tbxDownloadLimit);
            this.pnlAdvSettings.Controls.Add(this.lblDays);
            this.pnlAdvSettings.Controls.Add(this.tbxExpireAfter);
            this.pnlAdvSettings.Controls.Add(this.cbxExpireAfter);
            this.pnlAdvSettings.Controls.Add(this.cbxDownloadLimit);
            this.pnlAdvSettings.Controls.Add(this.cbxNotifyOnUpload);
            this.pnlAdvSettings.Controls.Add(this.cbxNotifyOnDownload);
            this.pnlAdvSettings.Location = new System.Drawing.Point(0, 0);
            this.pnlAdvSettings.Name = "pnlAdvSettings";
            this.pnlAdvSettings.Size = new System.Drawing.Size(293, 138);
            this.pnlAdvSettings.TabIndex = 25;
            // 
            // chSecureShare
            // 
            this.chSecureShare.AutoSize = true;
            this.chSecureShare.Checked = true;
            this.chSecureShare.CheckState = CheckState.Checked;
            this.chSecureShare.Location = new System.Drawing.Point(27, 107);
            this.chSecureShare.Name = "chSecureShare";
            this.chSecureShare.Size = new System.Drawing.Size(142, 17);
            this.chSecureShare.TabIndex = 7;
            this.chSecureShare.Text = "Secure Share by Default";
            this.chSecureShare.UseVisualStyleBackColor = true;
            this.chSecureShare.CheckedChanged += new EventHandler(this.chSecureShare_CheckedChanged);
            // 
            // tbxDownloadLimit
            // 
            this.tbxDownloadLimit.Location = new System.Drawing.Point(127, 59);
            this.tbxDownloadLimit.Name = "tbxDownloadLimit";
            this.tbxDownloadLimit.Size = new System.Drawing.Size(38, 20);
            this.tbxDownloadLimit.TabIndex = 3;
            this.tbxDownloadLimit.Text = "10";
            this.tbxDownloadLimit.TextChanged += new EventHandler(this.tbxDownloadLimit_TextChanged);
            this.tbxDownloadLimit.Validating += new CancelEventHandler(this.tbxDownloadLimit_Validating);
            this.tbxDownloadLimit.Validated += new EventHandler(this.tbxDownloadLimit_Validated);
            // 
            // lblDays
            // 
            this.lblDays.AutoSize = true;
            this.lblDays.Location = new System.Drawing.Point(186, 84);
            this.lblDays.Name = "lblDays";
            this.lblDays.Size = new System.Drawing.Size(29, 13);
            this.lblDays.TabIndex = 6;
            this.lblDays.Text = "days";
            // 
            // tbxExpireAfter
            // 
            this.tbxExpireAfter.Enabled = false;
            this.tbxExpireAfter.Location = new System.Drawing.Point(141, 81);
            this.tbxExpireAfter.Name = "tbxExpireAfter";
            this.tbxExpireAfter.Size = new System.Drawing.Size(38, 20);
            this.tbxExpireAfter.TabIndex = 5;
            this.tbxExpireAfter.TextChanged += new EventHandler(this.tbxExpireAfter_TextChanged);
            this.tbxExpireAfter.Validating += new CancelEventHandler(this.tbxExpireAfter_Validating);
            this.tbxExpireAfter.Validated += new EventHandler(this.tbxExpireAfter_Validated);
            // 
            // cbxExpireAfter
            // 
            this.cbxExpireAfter.AutoSize = true;
            this.cbxExpireAfter.Location = new System.Drawing.Point(27, 84);
            this.cbxExpireAfter.Name = "cbxExpireAfter";
            this.cbxExpireAfter.Size = new System.Drawing.Size(108, 17);
            this.cbxExpireAfter.TabIndex = 4;
            this.cbxExpireAfter.Text = "Expire share after";
            this.cbxExpireAfter.UseVisualStyleBackColor = true;
            this.cbxExpireAfter.CheckedChanged += new EventHandler(this.cbxExpireAfter_CheckedChanged);
            // 
            // cbxDownloadLimit
            // 
            this.cbxDownloadLimit.AutoSize = true;
            this.cbxDownloadLimit.Checked = true;
            this.cbxDownloadLimit.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbxDownloadLimit.Location = new System.Drawing.Point(27, 61);
            this.cbxDownloadLimit.Name = "cbxDownloadLimit";
            this.cbxDownloadLimit.Size = new System.Drawing.Size(94, 17);
            this.cbxDownloadLimit.TabIndex = 2;
            this.cbxDownloadLimit.Text = "Download limit";
            this.cbxDownloadLimit.UseVisualStyleBackColor = true;
            this.cbxDownloadLimit.CheckedChanged += new EventHandler(this.cbxDownloadLimit_CheckedChanged);
            // 
            // cbxNotifyOnUpload
            // 
            this.cbxNotifyOnUpload.AutoSize = true;
            this.cbxNotifyOnUpload.Location = new System.Drawing.Point(27, 15);
            this.cbxNotifyOnUpload.Name = "cbxNotifyOnUpload";
            this.cbxNotifyOnUpload.Size = new System.Drawing.Size(103, 17);
            this.cbxNotifyOnUpload.TabIndex = 0;
            this.cbxNotifyOnUpload.Text = "Notify on upload";
            this.cbxNotifyOnUpload.UseVisualStyleBackColor = true;
            this.cbxNotifyOnUpload.CheckedChanged += new EventHandler(this.cbxNotifyOnUpload_CheckedChanged);
            // 
            // cbxNotifyOnDownload
            // 
            this.cbxNotifyOnDownload.AutoSize = true;
            this.cbxNotifyOnDownload.Location = new System.Drawing.Point(27, 38);
            this.cbxNotifyOnDownload.Name = "cbxNotifyOnDownload";
            this.cbxNotifyOnDownload.Size = new System.Drawing.Size(117, 17);
            this.cbxNotifyOnDownload.TabIndex = 1;
            this.cbxNotifyOnDownload.Text = "Notify on download";
            this.cbxNotifyOnDownload.UseVisualStyleBackColor = true;
            this.cbxNotifyOnDownload.CheckedChanged += new EventHandler(this.cbxNotifyOnDownload_CheckedChanged);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // SetupShareSettingsUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pnlAdvSettings);
            this.Name = "SetupShareSettingsUserControl";
            this.Size = new System.Drawing.Size(293, 138);
            this.pnlAdvSettings.ResumeLayout(false);
            this.pnlAdvSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
