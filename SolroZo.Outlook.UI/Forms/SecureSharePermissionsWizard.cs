using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SolroZo.Common.Abstractions;
using SolroZo.Outlook.Service.Representation;
using SolroZo.Outlook.UI.Interfaces;
using SolroZo.Outlook.UI.Utils;

namespace SolroZo.Outlook.UI.Forms
{
    /// <summary>
    ///     Lets the sender set, per recipient of a secure share, whether the recipient may upload
    ///     and delete. The grid edits the given objects in place; OK keeps the edits, Cancel puts
    ///     back the values the dialog opened with.
    /// </summary>
    public partial class SecureSharePermissionsWizard : Form, ISecureSharePermissionsWizard
    {
        private readonly List<RecipientSharePermissions> _recipients;

        /// <summary>
        /// CanUpload and CanDelete of each recipient as they were when the dialog was created.
        /// </summary>
        private readonly List<Tuple<bool, bool>> _openedWith;

        /// <summary>
        /// Initializes a new instance of the <see cref="SecureSharePermissionsWizard"/> class.
        /// </summary>
        public SecureSharePermissionsWizard(IRegistry registry, List<RecipientSharePermissions> recipients)
        {
            _recipients = recipients;
            _openedWith = recipients.Select(r => Tuple.Create(r.CanUpload, r.CanDelete)).ToList();

            // The font is adjusted from the screen's horizontal DPI before the controls are built.
            using (var graphics = CreateGraphics())
                this.UpdateFont(graphics.DpiX);
            InitializeComponent();
            this.UpdateContainers();

            // A missing value gives an empty name in place of {0}.
            Text = String.Format(Resources.Resources.SecureShare_WizardCaption,
                registry.GetValue("BrandingName", String.Empty, false));
            Icon = new Icon(
                Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "../res/program-icon.ico"));

            // BindingList wraps the same list, so the check boxes write straight into the
            // recipients' properties.
            dgvRecipients.DataSource = new BindingList<RecipientSharePermissions>(_recipients);
            dgvRecipients.CurrentCellDirtyStateChanged += dgvRecipients_CurrentCellDirtyStateChanged;
            btnCancel.Click += btnCancel_Click;
        }

        /// <summary>
        /// A check box cell only writes its value when the edit ends, so each click is committed at
        /// once and OK never misses the last change.
        /// </summary>
        private void dgvRecipients_CurrentCellDirtyStateChanged(object sender, EventArgs args)
        {
            if (dgvRecipients.IsCurrentCellDirty)
            {
                dgvRecipients.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void btnCancel_Click(object sender, EventArgs args)
        {
            for (int i = 0; i < _recipients.Count; i++)
            {
                _recipients[i].CanUpload = _openedWith[i].Item1;
                _recipients[i].CanDelete = _openedWith[i].Item2;
            }
        }
    }
}
