/*
 * Collects the server URL, user name and password of an account in three text boxes. SetupSettings
 * fills them from the registry. Each box's Validating handler sets an ErrorProvider message and
 * cancels on bad input, and its Validated handler clears that message once the value passes. Every
 * keystroke, and every fill by SetupSettings, raises the matching changed event with the control
 * as the argument, so listeners read the current value through the getters. Host and Username come
 * back trimmed; Password does not.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using SolroZo.Common.Abstractions;
using SolroZo.Outlook.UI.Utils;

namespace SolroZo.Outlook.UI.CustomControls
{
    /// <summary>
    /// Server URL, user name and password of the account. The forms read the three values through
    /// the getters after ValidateChildren() has passed.
    /// </summary>
    public class SetupServerSettingsUserControl : UserControl
    {
        private IContainer components;
        private Label lblHost;
        private TextBox txtHost;
        private Label lblUsername;
        private TextBox txtUsername;
        private Label lblPassword;
        private TextBox txtPassword;
        private ErrorProvider errorProvider;
        /// <summary>
        /// Each event passes the control itself, so a handler reads the new value through Host,
        /// Username or Password.
        /// </summary>
        public event Action<SetupServerSettingsUserControl> HostChanged;
        public event Action<SetupServerSettingsUserControl> UsernameChanged;
        public event Action<SetupServerSettingsUserControl> PasswordChanged;

        /// <summary>
        /// The URL as typed, without surrounding blanks, e.g. "https://cloud.example.com:8443".
        /// </summary>
        public string Host
        {
            get
            {
                return txtHost.Text.Trim();
            }
        }

        public string Username
        {
            get
            {
                return txtUsername.Text.Trim();
            }
        }

        /// <summary>
        /// Returned exactly as typed, because blanks may be part of a password.
        /// </summary>
        public string Password
        {
            get
            {
                return txtPassword.Text;
            }
        }

        public SetupServerSettingsUserControl()
        {
            // The DPI comes from a Graphics for this control, disposed right after use, and is
            // applied before InitializeComponent builds the child controls; UpdateContainers runs
            // afterwards, once they exist.
            using (var graphics = CreateGraphics())
                this.UpdateFont(graphics.DpiX);
            InitializeComponent();
            this.UpdateContainers();
        }

        /// <summary>
        /// Loads the stored account. "Host" holds scheme://host and "Port" the port, so the two
        /// are joined again by the formatter; a missing Host leaves the box empty. The password is
        /// read with the encrypted flag, the same way it is written.
        /// </summary>
        public void SetupSettings(IHostFormatter formatter, IRegistry registry)
        {
            string host = registry.GetValue("Host");

            this.txtHost.Text = String.IsNullOrEmpty(host)
                ? String.Empty
                : formatter.Format(host, registry.GetValue("Port") ?? String.Empty);
            this.txtUsername.Text = registry.GetValue("UserID") ?? String.Empty;
            this.txtPassword.Text = registry.GetValue("PWD", true) ?? String.Empty;

            // Errors left from an earlier edit do not apply to the values just loaded.
            this.errorProvider.SetError(this.txtHost, String.Empty);
            this.errorProvider.SetError(this.txtUsername, String.Empty);
            this.errorProvider.SetError(this.txtPassword, String.Empty);
        }

        /// <summary>
        /// Only absolute http or https URLs pass. For example "https://cloud.example.com" and
        /// "http://localhost:8080" pass, while "cloud.example.com" and "ftp://host" fail.
        /// </summary>
        private static bool IsValidHost(string host)
        {
            Uri uri;

            // A Windows path such as "C:\mail" also parses as an absolute URI, with the file
            // scheme, so the scheme test is what rejects it.
            return Uri.TryCreate(host, UriKind.Absolute, out uri)
                   && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                   && !String.IsNullOrEmpty(uri.Host);
        }

        /// <summary>
        /// Cancelling keeps focus in the box until the text is valid, and makes ValidateChildren()
        /// return false.
        /// </summary>
        private void txtHost_Validating(object sender, CancelEventArgs args)
        {
            // Blank text such as "   " trims to empty and gets only this message; the return skips
            // the URL check.
            if (this.Host == String.Empty)
            {
                this.errorProvider.SetError(this.txtHost, "Server URL cannot be empty");
                args.Cancel = true;
                return;
            }

            if (!IsValidHost(this.Host))
            {
                this.errorProvider.SetError(this.txtHost, "Fill a valid server URL, e.g. https://cloud.example.com");
                args.Cancel = true;
            }
        }

        private void txtUsername_Validating(object sender, CancelEventArgs args)
        {
            if (this.Username == String.Empty)
            {
                this.errorProvider.SetError(this.txtUsername, "User name cannot be empty");
                args.Cancel = true;
            }
        }

        private void txtPassword_Validating(object sender, CancelEventArgs args)
        {
            // Password is not trimmed, so a password made only of blanks passes, while a user name
            // made only of blanks fails.
            if (this.Password == String.Empty)
            {
                this.errorProvider.SetError(this.txtPassword, "Password cannot be empty");
                args.Cancel = true;
            }
        }

        private void txtHost_Validated(object sender, EventArgs args)
        {
            // Validated follows only a Validating that was not cancelled, so this clears the
            // message once the value is accepted.
            this.errorProvider.SetError(this.txtHost, String.Empty);
        }

        private void txtUsername_Validated(object sender, EventArgs args)
        {
            this.errorProvider.SetError(this.txtUsername, String.Empty);
        }

        private void txtPassword_Validated(object sender, EventArgs args)
        {
            this.errorProvider.SetError(this.txtPassword, String.Empty);
        }

        /// <summary>
        /// Fires on every keystroke, including text that has not been validated yet, and also
        /// when SetupSettings fills the boxes.
        /// </summary>
        private void txtHost_TextChanged(object sender, EventArgs args)
        {
            if (this.HostChanged != null) this.HostChanged(this);
        }

        private void txtUsername_TextChanged(object sender, EventArgs args)
        {
            if (this.UsernameChanged != null) this.UsernameChanged(this);
        }

        private void txtPassword_TextChanged(object sender, EventArgs args)
        {
            if (this.PasswordChanged != null) this.PasswordChanged(this);
        }


        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            // errorProvider was created with components, so disposing components disposes it as
            // well.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The box handlers are wired here, so the Validating, Validated and TextChanged methods
        /// run only after this call; the tab indexes 0 to 5 follow the boxes from top to bottom.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.lblHost = new Label();
            this.txtHost = new TextBox();
            this.lblUsername = new Label();
            this.txtUsername = new TextBox();
            this.lblPassword = new Label();
            this.txtPassword = new TextBox();
            this.errorProvider = new ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // lblHost
            // 
            this.lblHost.AutoSize = true;
            this.lblHost.Location = new System.Drawing.Point(3, 8);
            this.lblHost.Name = "lblHost";
            this.lblHost.Size = new System.Drawing.Size(66, 13);
            this.lblHost.TabIndex = 0;
            this.lblHost.Text = "Server URL:";
            // 
            // txtHost
            // 
            this.txtHost.Anchor = (AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right;
            this.txtHost.Location = new System.Drawing.Point(90, 5);
            this.txtHost.Name = "txtHost";
            this.txtHost.Size = new System.Drawing.Size(212, 20);
            this.txtHost.TabIndex = 1;
            this.txtHost.TextChanged += new EventHandler(this.txtHost_TextChanged);
            this.txtHost.Validating += new CancelEventHandler(this.txtHost_Validating);
            this.txtHost.Validated += new EventHandler(this.txtHost_Validated);
            // 
            // lblUsername
            // 
            this.lblUsername.AutoSize = true;
            this.lblUsername.Location = new System.Drawing.Point(3, 35);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new System.Drawing.Size(61, 13);
            this.lblUsername.TabIndex = 2;
            this.lblUsername.Text = "User name:";
            // 
            // txtUsername
            // 
            this.txtUsername.Anchor = (AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right;
            this.txtUsername.Location = new System.Drawing.Point(90, 32);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(212, 20);
            this.txtUsername.TabIndex = 3;
            this.txtUsername.TextChanged += new EventHandler(this.txtUsername_TextChanged);
            this.txtUsername.Validating += new CancelEventHandler(this.txtUsername_Validating);
            this.txtUsername.Validated += new EventHandler(this.txtUsername_Validated);
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(3, 62);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(56, 13);
            this.lblPassword.TabIndex = 4;
            this.lblPassword.Text = "Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Anchor = (AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right;
            this.txtPassword.Location = new System.Drawing.Point(90, 59);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(212, 20);
            this.txtPassword.TabIndex = 5;
            this.txtPassword.UseSystemPasswordChar = true;
            this.txtPassword.TextChanged += new EventHandler(this.txtPassword_TextChanged);
            this.txtPassword.Validating += new CancelEventHandler(this.txtPassword_Validating);
            this.txtPassword.Validated += new EventHandler(this.txtPassword_Validated);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // SetupServerSettingsUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.lblHost);
            this.Controls.Add(this.txtHost);
            this.Controls.Add(this.lblUsername);
            this.Controls.Add(this.txtUsername);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Name = "SetupServerSettingsUserControl";
            this.Size = new System.Drawing.Size(326, 85);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
