/*
 * Lets the user pick an upload folder from the account's folder tree and returns its path and root
 * id. On load the top-level representation is requested asynchronously, and its folder children
 * become root nodes. Expanding a node requests that node's children, and the node is tracked by
 * reference URI in _inProgressNodes until the reply arrives. Service callbacks may arrive on
 * another thread, so each one checks _closed under _closedMutex and re-posts itself to the UI
 * thread with BeginInvoke. OK looks up folder info for the selected node and Create Folder creates
 * a child under it; a successful reply to either stores UploadFolder and UploadRootId and closes
 * the form with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SolroZo.Data.Entities;
using SolroZo.Outlook.Service;
using SolroZo.Outlook.Service.Representation;
using SolroZo.Outlook.Service.Responses;
using SolroZo.Outlook.UI.Interfaces;
using SolroZo.Outlook.UI.Utils;

namespace SolroZo.Outlook.UI.Forms
{
    /// <summary>
    ///     Represents a folder / file browser form for accounts data representation.
    /// </summary>
    public partial class AccountFoldersBrowser : Form, IFolderBrowser
    {
        private readonly IOutlookService _outlookService;
        private readonly IFolderNameDialogFactory _folderNameDialogFactory;

        /// <summary>
        /// Nodes waiting for a child-list reply, keyed by the node's ReferenceUri. While an entry
        /// exists, a second request for the same URI is blocked; the matching callback removes the
        /// entry on every outcome.
        /// </summary>
        private readonly Dictionary<Uri, TreeNode> _inProgressNodes;
        /// <summary>
        /// Guards _closed, so a callback cannot pass the closed check while FormClosed is setting
        /// the flag.
        /// </summary>
        private readonly Object _closedMutex = new Object();
        private bool _closed;

        /// <summary>
        ///     Initializes a new instance of the <see cref="AccountFoldersBrowser"/> class.
        /// </summary>
        public AccountFoldersBrowser(IFolderNameDialogFactory folderNameDialogFactory, IOutlookService outlookService)
        {
            _folderNameDialogFactory = folderNameDialogFactory;
            _outlookService = outlookService;
            _inProgressNodes = new Dictionary<Uri, TreeNode>();

            // The container is created before the image list so the list is owned by it and
            // released with the form in Dispose.
            components = new System.ComponentModel.Container();

            var images = new System.Windows.Forms.ImageList(components);

            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(CloudBrowserForm));
            images.ImageStream = ((System.Windows.Forms.ImageListStreamer)
                (resources.GetObject("accountBrowserIcons.ImageStream")));
            images.TransparentColor = System.Drawing.Color.Transparent;
            // Tree nodes refer to their image by this key, which CreateNode sets for both the
            // normal and selected image.
            images.Images.SetKeyName(46, "folder");

            InitializeComponent();
            // Assigned after InitializeComponent because tvFolders is only created there.
            tvFolders.ImageList = images;

            // The icon path is resolved from the directory of the running assembly, one level up
            // and into res.
            Icon = new Icon(
                Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "../res/program-icon.ico"));
                 
        }

        /// <summary>
        ///     Gets UploadFolder.
        /// </summary>
        public string UploadFolder { get; private set; }

        /// <summary>
        ///     Gets UploadRootId.
        /// </summary>
        public long UploadRootId { get; private set; }

        private void btnCancel_Click(object sender, EventArgs args)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Handles the top-level reply. The closed check and BeginInvoke both happen inside the
        /// lock. The re-posted call runs on the UI thread and checks _closed again before it
        /// touches any control.
        /// </summary>
        private void GetCloudRepresentationCallback(ServiceReply<INodeRepresentation> reply)
        {
            lock (_closedMutex)
            {
                if (_closed)
                    return;

                if (InvokeRequired)
                {
                    BeginInvoke(new GetRepresentationCallbackDelegate(GetCloudRepresentationCallback), reply);

                    return;
                }
            }

            if (reply.Status == ServiceStatus.AuthenticationRequired)
            {
                MessageBox.Show("You are not logged in.", "Error", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                tvFolders.Cursor = Cursors.Default;

                return;
            }

            if (reply.Status == ServiceStatus.Success)
            {
                // Replaces any existing roots. Only Folder children are shown; file entries are
                // skipped.
                tvFolders.Nodes.Clear();
                foreach (INodeRepresentation child in reply.Result.Children.List)
                {
                    if (child.Type == NodeRepresentationType.Folder)
                    {
                        var node = CreateNode(child);
                        tvFolders.Nodes.Add(node);
                    }
                }

                tvFolders.Refresh();

                tvFolders.Cursor = Cursors.Default;

                return;
            }

            // Any status other than AuthenticationRequired or Success is reported as a connection failure.
            MessageBox.Show("Unable to reach the server. Please check your connection and try again.", Resources.Resources.ErrorMsgCaption);
            tvFolders.Cursor = Cursors.Default;
        }

        private TreeNode CreateNode(INodeRepresentation representation)
        {
            TreeNode node = new TreeNode();

            node.ImageKey = "folder";
            node.SelectedImageKey = "folder";

            UpdateNode(node, representation);

            return node;
        }

        private void UpdateNode(TreeNode node, INodeRepresentation fromRepresentation)
        {
            if (node == null)
                return;

            // Text is set only while it is blank, so rebuilding a node from a newer reply keeps
            // its existing label.
            if (string.IsNullOrEmpty(node.Text))
            {
                node.Text = fromRepresentation.DisplayName;
            }
            
            node.Tag = fromRepresentation;
            // Old children are dropped first, then rebuilt from the reply's child list.
            node.Nodes.Clear();
                
            // If Children is null, the node gets no children and no expand glyph. An empty list
            // gets one blank child keyed placeholder, which shows an expand glyph until
            // tvFolders_BeforeExpand removes it.
            if (fromRepresentation.Children != null)
            {
                List<INodeRepresentation> children = fromRepresentation.Children.List;
                if (children.Count == 0)
                {
                    node.Nodes.Add("placeholder", string.Empty);
                }

                // Children are built recursively through CreateNode, so a reply with nested lists
                // fills several levels at once.
                foreach (INodeRepresentation child in children)
                {
                    if (child.Type == NodeRepresentationType.File)
                        continue;
                    
                    node.Nodes.Add(CreateNode(child));
                }
            }
        }

        private void AccountFoldersBrowser_Load(object sender, EventArgs args)
        {
            // Passing true asks the service to refresh its cache for the first load.
            GetCloudRepresentation(true);
        }

        private void GetCloudRepresentation(bool refreshCache)
        {
            _outlookService.GetRepresentationAsync(refreshCache, GetCloudRepresentationCallback);
            
            // Every branch of the callback sets the wait cursor back to Default.
            tvFolders.Cursor = Cursors.WaitCursor;
        }

        private void tvFolders_BeforeExpand(object sender, TreeViewCancelEventArgs args)
        {
            // A lone placeholder child is removed before loading, so it never appears as an entry.
            if ((args.Node.Nodes.Count == 1) &&
                (args.Node.Nodes.ContainsKey("placeholder")))
            {
                args.Node.Nodes.Clear();
            }

            var nodeData = args.Node.Tag as INodeRepresentation;
            // Cloud nodes and nodes without a ReferenceUri are not loaded. A node already in
            // _inProgressNodes is skipped, so repeated expands of it send only one request.
            if (nodeData != null && nodeData.ReferenceUri != null && nodeData.Type != NodeRepresentationType.Cloud &&
                !_inProgressNodes.ContainsKey(nodeData.ReferenceUri))
            {
                _inProgressNodes.Add(nodeData.ReferenceUri, args.Node);

                GetItemRepresentation(args.Node, true);
            }
        }

        private void GetItemRepresentation(TreeNode node, bool refreshCache)
        {
            if (node != null && node.Tag is INodeRepresentation)
            {
                if (refreshCache)
                {
                    // With refreshCache set, the current children are cleared while the reply is
                    // pending.
                    node.Nodes.Clear();
                }

                var nodeData = node.Tag as INodeRepresentation;
                _outlookService.GetRepresentationAsync(nodeData.ReferenceUri, refreshCache, GetItemRepresentationCallback);

                tvFolders.Cursor = Cursors.WaitCursor;
            }
        }

        private void GetItemRepresentationCallback(ServiceReply<INodeRepresentation> reply, Uri uri)
        {
            lock (_closedMutex)
            {
                if (_closed)
                    return;

                if (InvokeRequired)
                {
                    BeginInvoke(new GetNodeRepresentationCallbackDelegate(GetItemRepresentationCallback), reply, uri);

                    return;
                }
            }

            // The uri passed back to the callback is the key under which tvFolders_BeforeExpand
            // registered the node.
            TreeNode node = _inProgressNodes[uri];

            if (reply.Status == ServiceStatus.AuthenticationRequired)
            {
                MessageBox.Show("You are not logged in.", "Error", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                tvFolders.Cursor = Cursors.Default;
                _inProgressNodes.Remove(uri);

                return;
            }

            if (reply.Status == ServiceStatus.Success)
            {
                // Remove runs after Expand. If Expand raises BeforeExpand, the uri is therefore
                // still tracked and no second request is sent.
                UpdateNode(node, reply.Result);
                node.Expand();

                tvFolders.Cursor = Cursors.Default;

                _inProgressNodes.Remove(uri);

                return;
            }

            // Any other status is shown as a connection failure. The uri is released so the node
            // can be expanded and requested again.
            MessageBox.Show("Unable to reach the server. Please check your connection and try again.", Resources.Resources.ErrorMsgCaption);
            tvFolders.Cursor = Cursors.Default;
            _inProgressNodes.Remove(uri);
        }
        
        /// <summary>
        /// The folder name comes from a dialog that is disposed before the blocking CreateFolder
        /// call. Cancelling that dialog returns with the form left open and nothing created.
        /// </summary>
        private void btnCreateFolder_Click(object sender, EventArgs args)
        {
            TreeNode currentNode = tvFolders.SelectedNode;
            if (currentNode == null)
            {
                MessageBox.Show("Please select place for create new folder", "Error", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                return;
            }

            var nodeData = (NodeRepresentation)currentNode.Tag;

            string folderName;
            using (IFolderNameDialog dialog = _folderNameDialogFactory.Create())
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return;
                folderName = dialog.FolderName;
            }

            Cursor = Cursors.WaitCursor;

            // This call blocks the UI thread, which is why the wait cursor is set on the whole
            // form rather than just the tree.
            var reply = _outlookService.CreateFolder(nodeData.ReferenceUri, folderName);

            // On failure the service's message is shown, the cursor is restored and the form stays
            // open for another try.
            if (reply.Status != ServiceStatus.Success)
            {
                MessageBox.Show(reply.Message, "Can't create folder.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Cursor = Cursors.Default;
                return;
            }
            setResultAndClose(reply.Result);
        }

        private void btnOk_Click(object sender, EventArgs args)
        {
            var currentNode = tvFolders.SelectedNode;
            if (currentNode == null)
            {
                MessageBox.Show("Please select folder", "Error", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            Cursor = Cursors.WaitCursor;

            var nodeData = (NodeRepresentation) currentNode.Tag;

            // Folder info is fetched through a blocking call, and the form only closes when the
            // reply succeeds.
            var reply = _outlookService.GetFolderInfo(nodeData.ReferenceUri);
            if (reply.Status != ServiceStatus.Success)
            {
                MessageBox.Show(reply.Message, "Can't get folder info.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Cursor = Cursors.Default;
                return;
            }
            setResultAndClose(reply.Result);
        }

        /// <summary>
        /// Both success paths end here, so UploadFolder and UploadRootId are set before
        /// DialogResult becomes OK and the caller reads them.
        /// </summary>
        private void setResultAndClose(IFolderInfo folderInfo)
        {
            UploadFolder = folderInfo.Path;
            UploadRootId = folderInfo.RootId;

            DialogResult = DialogResult.OK;
            Close();
        }

        private void AccountFoldersBrowser_FormClosed(object sender, FormClosedEventArgs args)
        {
            // Once _closed is set under the lock, late service callbacks return without touching
            // the form.
            lock(_closedMutex)
                _closed = true;
        }
    }
}
