using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SolroZo.Outlook.UI.Interfaces;
using SolroZo.Outlook.UI.Utils;

namespace SolroZo.Outlook.UI.Forms
{
    /// <summary>
    ///     Asks for the name of a new folder. OK is enabled only while the name is valid.
    /// </summary>
    public partial class FolderNameDialog : Form, IFolderNameDialog
    {
        /// <summary>
        /// The characters no folder name may hold on any platform the server's users may sync to,
        /// so the Windows set is added to the local one; '/' and '\' would also split the name into
        /// a path.
        /// </summary>
        private static readonly char[] InvalidNameChars =
            Path.GetInvalidFileNameChars().Union(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderNameDialog"/> class.
        /// </summary>
        public FolderNameDialog()
        {
            // The font is adjusted from the screen's horizontal DPI before the controls are built.
            using (var graphics = CreateGraphics())
                this.UpdateFont(graphics.DpiX);
            InitializeComponent();
            this.UpdateContainers();

            txtFolderName.TextChanged += txtFolderName_TextChanged;
            btnOk.Click += btnOk_Click;
            btnOk.Enabled = false;
        }

        /// <summary>
        ///     Gets the entered name without surrounding blanks.
        /// </summary>
        public string FolderName
        {
            get { return txtFolderName.Text.Trim(); }
        }

        /// <summary>
        /// Returns null for a valid name, else the reason it is not. For example "Reports 2024"
        /// passes, while "", "   ", "a/b", "what?" and ".." fail.
        /// </summary>
        private static string GetNameError(string name)
        {
            if (name.Length == 0)
                return "Folder name cannot be empty";

            if (name.IndexOfAny(InvalidNameChars) >= 0)
                return "Folder name cannot contain any of these characters: \\ / : * ? \" < > |";

            if (name.Trim('.').Length == 0)
                return "Folder name cannot consist of dots only";

            return null;
        }

        private void txtFolderName_TextChanged(object sender, EventArgs args)
        {
            string error = GetNameError(FolderName);

            btnOk.Enabled = error == null;
            // An empty box only disables OK; a mark is shown once something wrong was typed.
            errorProvider.SetError(txtFolderName, FolderName.Length == 0 ? String.Empty : error ?? String.Empty);
        }

        private void btnOk_Click(object sender, EventArgs args)
        {
            // Checked again, since Enter reaches the accept button without a text change.
            if (GetNameError(FolderName) != null)
                return;

            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
