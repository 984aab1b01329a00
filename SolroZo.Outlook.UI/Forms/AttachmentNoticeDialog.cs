/*
 * Asks whether an attachment should be sent through the branded add-in instead of plain Outlook,
 * and records a don't-show-again choice. The branding name is read from the registry and formatted
 * into the two message templates. It is also formatted into the window caption on every call to
 * ShowCustomDialog. Yes closes with DialogResult.Yes, while No is the form's cancel button and
 * returns No. DontShowAgain mirrors the checkbox, so the caller can read it after the dialog
 * closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SolroZo.Common.Abstractions;
using SolroZo.Outlook.UI.Interfaces;
using SolroZo.Outlook.UI.Utils;

namespace SolroZo.Outlook.UI.Forms
{
    /// <summary>
    ///     Represents a attachment notice dialog form.
    /// </summary>
    public partial class AttachmentNoticeDialog : Form, IAttachmentNoticeDialog
    {
        private readonly IRegistry _registry;

        private bool _dontShowAgain;

        /// <summary>
        /// Initializes a new instance of the <see cref="AttachmentNoticeDialog"/> class.
        /// </summary>
        public AttachmentNoticeDialog(IRegistry registry)
        {
            _registry = registry;
            
            // UpdateFont receives the screen DPI before InitializeComponent builds the controls;
            // UpdateContainers is called only after they exist.
            using (var graphics = CreateGraphics())
                this.UpdateFont(graphics.DpiX);
            InitializeComponent();
            this.UpdateContainers();

            string brandingname = _registry.GetValue("BrandingName", String.Empty, false);

            // The designer label text is replaced here by resource templates formatted with the
            // branding name.
            lblDesc.Text = String.Format(
                Resources.Resources.AttachmentNoticeContent, brandingname);

            lblDescQuestion.Text = String.Format(
                Resources.Resources.AttachmentNoticeContentQuestion, brandingname);

            // The handlers are attached after InitializeComponent, since the controls do not exist
            // before it runs.
            chDontShow.CheckedChanged += chDontShow_CheckedChanged;
            btnYes.Click += btnYes_Click;
        }

        private void btnYes_Click(object sender, EventArgs args)
        {
            DialogResult = DialogResult.Yes;
            Close();
        }

        private void chDontShow_CheckedChanged(object sender, EventArgs args)
        {
            _dontShowAgain = chDontShow.Checked;
        }

        /// <summary>
        ///     Gets a value indicating whether
        ///     user does not want see dialog next time.
        /// </summary>
        public bool DontShowAgain
        {
            get { return _dontShowAgain; }
        }

        /// <summary>
        ///     Opens dialog window.
        /// </summary>
        /// <returns>Dialog result.</returns>
        public DialogResult ShowCustomDialog()
        {
            string brandingName = _registry.GetValue("BrandingName", String.Empty, false);
            Text = String.Format(Resources.Resources.SecureShare_WizardCaption, brandingName);

            return ShowDialog();
        }
    }
}
