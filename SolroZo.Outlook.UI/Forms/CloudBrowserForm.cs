/*
 * Shows a modal tree of the user's cloud account and local drives so the user can pick files and
 * folders, and returns each pick in SelectedNodes paired with share settings. Load and Clear
 * request the root from the outlook service. The callback comes back on a background thread and is
 * re-posted to the UI thread, where it rebuilds the tree with a local "This PC" node followed by
 * the cloud roots. Child nodes are filled lazily. Expanding or selecting a cloud node fetches it
 * by ReferenceUri and tracks the request in _inProgressNodes, while a local folder is read on a
 * Task. The _closed flag, guarded by _closedMutex, stops every background callback once FormClosed
 * has run.
 */
namespace SolroZo.Outlook.UI.Forms
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using System.Windows.Forms.VisualStyles;
    using SolroZo.Common;
    using SolroZo.Common.Abstractions;
    using SolroZo.Common.EventsArgs;
    using SolroZo.Common.PolicyManager;
    using SolroZo.Outlook.Resources;
    using SolroZo.Outlook.Service;
    using SolroZo.Outlook.Service.Representation;
    using SolroZo.Outlook.Service.Responses;
    using SolroZo.Outlook.UI.CustomControls;
    using SolroZo.Outlook.UI.Interfaces;
    using SolroZo.Outlook.UI.Utils;

    /// <summary>
    /// Represents the cloud account browser form.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CloudBrowserForm : Form, ICloudBrowserForm
    {
        /// <summary>
        /// Sentinel meaning "no icon chosen yet". UpdateNode replaces it with the result of
        /// GetNodeIconImageIndex.
        /// </summary>
        private const int undefinedImageIndex = -1;
        /// <summary>
        /// These indices point into accountBrowserIcons and must match the keys set in
        /// InitializeComponent: 46 is "folder", 141 "undefinite", 142 "mycomputer" and 143 "drive".
        /// If the image list is reordered, these must change with it.
        /// </summary>
        private const int FolderImageIndex = 46;
        private const int FileImageIndex = 141;
        private const int MyComputerImageIndex = 142;
        private const int LocalDriveImageIndex = 143;
        /// <summary>
        /// Win32 tree-view values used by HideCheckBox. TVIF_STATE marks only the state and
        /// stateMask fields of TVITEM as meaningful. TVIS_STATEIMAGEMASK selects the state-image
        /// bits, which is where the control draws checkboxes.
        /// </summary>
        private const int TVIF_STATE = 0x8;
        private const int TVIS_STATEIMAGEMASK = 0xF000;
        private const int TV_FIRST = 0x1100;          //  TreeView messages
        /// <summary>
        /// Works out to 0x1100 + 63 = 0x113F, the set-item message sent to the native tree control.
        /// </summary>
        private const int TVM_SETITEM = TV_FIRST + 63;   // used to get / set some info about a node;
        private readonly INodeShareSettingsFactory _nodeShareSettingsFactory;
        private readonly IOutlookService _outlookService;
        private readonly IPolicyManager _policyManager;
        private readonly IRegistry _registry;
        private readonly ISettingsFormFactory _settingsFormFactory;
        /// <summary>
        /// Held while reading or writing _closed. Background callbacks also queue their BeginInvoke
        /// inside this lock, so a post cannot race with FormClosed setting the flag.
        /// </summary>
        private readonly object _closedMutex = new object();
        /// <summary>
        /// Maps a ReferenceUri to the node whose children are being fetched for it. An entry is
        /// added before each service request and removed when its callback finishes without a
        /// retry. It blocks duplicate requests for the same URI, and it is the only way
        /// GetNodeRepresentationCallback finds its node from the uri.
        /// </summary>
        private readonly Dictionary<Uri, TreeNode> _inProgressNodes;
        /// <summary>
        /// Becomes true once, in FormClosed, and is never reset.
        /// </summary>
        private bool _closed;

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudBrowserForm"/> class.
        /// </summary>
        /// <param name="nodeSorter">The node sorter.</param>
        /// <param name="nodeShareSettingsFactory">The node share settings factory.</param>
        /// <param name="outlookService">The outlook service.</param>
        /// <param name="policyManager">The policy manager.</param>
        /// <param name="registry">The registry.</param>
        /// <param name="settingsFormFactory">Factory to create the settings dialog.</param>
        [SuppressMessage(
            "Microsoft.Usage",
            "CA2214:DoNotCallOverridableMethodsInConstructors",
            Justification = "Need to adjust the font after obtaining the DPI setting at the form level")]
        public CloudBrowserForm(
            IComparer nodeSorter,
            INodeShareSettingsFactory nodeShareSettingsFactory,
            IOutlookService outlookService,
            IPolicyManager policyManager,
            IRegistry registry,
            ISettingsFormFactory settingsFormFactory)
        {
            this._nodeShareSettingsFactory = nodeShareSettingsFactory;
            this._outlookService = outlookService;
            this._policyManager = policyManager;
            this._registry = registry;
            this._settingsFormFactory = settingsFormFactory;

            // DPI is read from a short-lived Graphics, disposed by the using block, before
            // InitializeComponent builds the controls.
            using (var graphics = this.CreateGraphics())
                this.UpdateFont(graphics.DpiX);
            this.InitializeComponent();
            this.UpdateContainers();
            // The sorter can only be assigned after InitializeComponent has created the tree
            // control.
            this.multiSelectTreeview.TreeViewNodeSorter = nodeSorter;
            this._inProgressNodes = new Dictionary<Uri, TreeNode>();
            this.SelectedNodes = new Dictionary<INodeRepresentation, INodeShareSettings>();
            // Unsubscribed in FormClosed. The handler re-applies the forced secure-share policy
            // whenever the service refreshes its token.
            this._outlookService.AccessTokenRefreshed += this._outlookService_AccessTokenRefreshed;
            // The icon path is relative to the executing assembly's folder, so an assembly in a
            // "bin" folder loads "res/program-icon.ico" from bin's parent. The Icon constructor
            // throws if that file cannot be opened.
            this.Icon = new Icon(
                Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "../res/program-icon.ico"));
        }

        /// <summary>
        /// Gets the selected nodes.
        /// </summary>
        /// <value>The selected nodes.</value>
        public IDictionary<INodeRepresentation, INodeShareSettings> SelectedNodes { get; private set; }

        /// <summary>
        /// Hides the check box.
        /// </summary>
        /// <param name="node">The node.</param>
        private void HideCheckBox(TreeNode node)
        {
            // With stateMask limited to the state-image bits, setting state to 0 erases only the
            // state-image index, so the node draws no checkbox and its other state bits stay as
            // they were.
            NativeMethods.TVITEM tvi = new NativeMethods.TVITEM { hItem = node.Handle, mask = TVIF_STATE, stateMask = TVIS_STATEIMAGEMASK, state = 0 };
            // Sent synchronously to the native tree window. The node must already belong to a
            // TreeView, because node.TreeView.Handle is dereferenced here.
            NativeMethods.SendMessage(node.TreeView.Handle, TVM_SETITEM, IntPtr.Zero, ref tvi);
        }

        /// <summary>
        /// Gets the current share settings.
        /// </summary>
        /// <returns>Current share settings.</returns>
        private INodeShareSettings GetCurrentShareSettings()
        {
            // A fresh settings object is built on each call, copying the control's current values.
            // Every node accepted in one OK or double-click shares this single instance.
            INodeShareSettings shareSettings = this._nodeShareSettingsFactory.Create();
            shareSettings.NotifyOnUpload = this.setupShareSettingsControl.NotifyOnUpload;
            shareSettings.NotifyOnDownload = this.setupShareSettingsControl.NotifyOnDownload;
            shareSettings.DownloadLimit = this.setupShareSettingsControl.DownloadLimit;
            shareSettings.ExpireShareAfter = this.setupShareSettingsControl.ExpireShareAfter;
            shareSettings.SecureShare = this.setupShareSettingsControl.SecureShareByDefault;
            return shareSettings;
        }

        /// <summary>
        /// Handles the AccessTokenRefreshed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="AccessTokenRefreshedArgs"/> instance containing the event data.
        /// </param>
        private void _outlookService_AccessTokenRefreshed(IOutlookService sender, AccessTokenRefreshedArgs args)
        {
            // Taking the lock means either the form is already closed and the call returns, or the
            // post to the UI thread is queued before FormClosed can mark it closed.
            lock (this._closedMutex)
            {
                if (this._closed)
                {
                    // Form is not visible, no need to do anything
                    return;
                }

                // When the event fires off the UI thread, the handler re-posts itself through
                // BeginInvoke. The second call, now on the UI thread, passes this check and falls
                // through to the policy update.
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(
                        new AccessTokenRefreshedHandler(this._outlookService_AccessTokenRefreshed),
                        new object[] { sender, args });
                    return;
                }
            }

            // Runs on the UI thread outside the lock, because it touches the settings control.
            bool forceSecureShare = this._policyManager.ForceSecureShare();
            this.setupShareSettingsControl.ForceSecureShare(forceSecureShare, this._registry);
        }

        #region UI Events listeners

        /// <summary>
        /// Handles the Click event of the ButtonAttach control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ButtonAttach_Click(object sender, EventArgs args)
        {
            // One shared settings object is used for all nodes attached in this click.
            INodeShareSettings shareSettings = this.GetCurrentShareSettings();
            // Passing false leaves out cloud nodes whose contents are still being fetched.
            foreach (INodeRepresentation node in this.GetSelectedNodes(false))
            {
                this.SelectedNodes.Add(node, shareSettings);
            }

            // DialogResult is set before Close so that ShowDialog returns OK to the caller.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the ButtonCancel control.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="args">Not used.</param>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "1",
            Justification = "Invoked by UI")]
        private void ButtonCancel_Click(object sender, EventArgs args)
        {
            // The selection is discarded so a cancelled dialog always hands back an empty
            // SelectedNodes.
            this.SelectedNodes.Clear();
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the ButtonClear control.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="args">Not used.</param>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "1",
            Justification = "Invoked by UI")]
        private void ButtonClear_Click(object sender, EventArgs args)
        {
            this.Clear();
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        private void Clear()
        {
            // Attach stays disabled until a selection handler finds at least one eligible node.
            this.buttonAttach.Enabled = false;
            this.SelectedNodes.Clear();
            // Both the visible nodes and the multi-select list are emptied, so GetSelectedNodes
            // cannot return nodes from the discarded tree.
            this.multiSelectTreeview.Nodes.Clear();
            this.multiSelectTreeview.SelectedNodes.Clear();

            // Passing true asks the service to refresh its cache. The tree is rebuilt later, in
            // GetCloudRepresentationCallback.
            this.GetCloudRepresentation(true);
        }

        /// <summary>
        /// Handles the Load event of the CloudBrowser control.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="args">Not used.</param>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "1",
            Justification = "Invoked by UI")]
        private void CloudBrowser_Load(object sender, EventArgs args)
        {
            // Stored settings are loaded first, and the policy is applied after them.
            this.setupShareSettingsControl.SetupSettings(this._registry);

            bool forceSecureShare = this._policyManager.ForceSecureShare();
            this.setupShareSettingsControl.ForceSecureShare(forceSecureShare, this._registry);

            // The advanced-settings handler toggles Enabled instead of reading Checked, so the
            // checkbox and the control must start in step: unchecked and disabled.
            this.cbxAdvancedSettings.Checked = false;
            this.setupShareSettingsControl.Enabled = false;

            // Clear also starts the first load of the tree.
            this.Clear();
        }

        /// <summary>
        /// Handles the FormClosed event of the CloudBrowserForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="FormClosedEventArgs"/> instance containing the event data.</param>
        private void CloudBrowserForm_FormClosed(object sender, FormClosedEventArgs args)
        {
            lock (this._closedMutex)
            {
                // From here on, every background callback returns at its _closed check.
                this._closed = true;
            }

            // Detaching here stops the service from calling into a closed form after an
            // access-token refresh.
            this._outlookService.AccessTokenRefreshed -= this._outlookService_AccessTokenRefreshed;
        }
        #endregion
        #region Cloud tree

        /// <summary>
        /// Gets the local root.
        /// </summary>
        /// <returns>Node for the local file system root</returns>
        private TreeNode GetLocalRoot()
        {
            // With no Path and type LocalFolder, this node gets no checkbox and is never
            // reloaded on expand.
            var root = new NodeRepresentation
            {
                Type = NodeRepresentationType.LocalFolder,
                DisplayName = "This PC",
                Children = new ChildrenRepresentation()
            };
            // Passing false means the root gets no placeholder; its drive children are added
            // directly below.
            var computerNode = this.CreateNode(root, imgIndex: MyComputerImageIndex, mayHaveUnknownChildren: false);
            // Every logical drive reported by the system gets a node. Each has an empty Children
            // list and the default mayHaveUnknownChildren, so it receives a placeholder and can be
            // expanded. Expanding it triggers GetLocalFolderNodeRepresentation.
            foreach (var drive in DriveInfo.GetDrives())
            {
                // A Path with no ReferenceUri is what makes BeforeExpand treat this node as a
                // local folder.
                var driveRep = new NodeRepresentation
                {
                    Type = NodeRepresentationType.LocalFolder,
                    DisplayName = drive.Name,
                    Path = drive.RootDirectory.FullName,
                    Children = new ChildrenRepresentation()
                };
                var driveNode = this.CreateNode(driveRep, imgIndex: LocalDriveImageIndex);
                computerNode.Nodes.Add(driveNode);
            }

            return computerNode;
        }

        /// <summary>
        /// Creates the node.
        /// </summary>
        /// <param name="representation">The representation.</param>
        /// <returns>Fully updated node</returns>
        private TreeNode CreateNode(INodeRepresentation representation, int imgIndex = undefinedImageIndex, bool mayHaveUnknownChildren = true)
        {
            var node = new TreeNode();
            // With the default arguments, the icon comes from the type or file extension, and a
            // node with an empty child list gets a placeholder.
            this.UpdateNode(node, representation, imgIndex, mayHaveUnknownChildren);
            return node;
        }

        #endregion
        #region Component Designer generated code

        /// <summary>
        /// Owns the image list created in InitializeComponent and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button buttonAttach;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonClear;
        private System.Windows.Forms.Label lblChooseShare;
        private SetupShareSettingsUserControl setupShareSettingsControl;
        private System.Windows.Forms.Panel pnlButtons;
        private System.Windows.Forms.CheckBox cbxAdvancedSettings;
        private System.Windows.Forms.ImageList accountBrowserIcons;
        private MultiSelectTreeView multiSelectTreeview;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only components registered with the container, such as the image list, are disposed
            // here. Child controls are handled by base.Dispose.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CloudBrowserForm));
            this.accountBrowserIcons = new System.Windows.Forms.ImageList(this.components);
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonAttach = new System.Windows.Forms.Button();
            this.buttonClear = new System.Windows.Forms.Button();
            this.lblChooseShare = new System.Windows.Forms.Label();
            this.pnlButtons = new System.Windows.Forms.Panel();
            this.cbxAdvancedSettings = new System.Windows.Forms.CheckBox();
            this.setupShareSettingsControl = new SolroZo.Outlook.UI.CustomControls.SetupShareSettingsUserControl();
            this.multiSelectTreeview = new SolroZo.Outlook.UI.CustomControls.MultiSelectTreeView();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // accountBrowserIcons
            // 
            this.accountBrowserIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("accountBrowserIcons.ImageStream")));
            this.accountBrowserIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.accountBrowserIcons.Images.SetKeyName(0, "7z");
            this.accountBrowserIcons.Images.SetKeyName(1, "accdb");
            this.accountBrowserIcons.Images.SetKeyName(2, "ai");
            this.accountBrowserIcons.Images.SetKeyName(3, "aif");
            this.accountBrowserIcons.Images.SetKeyName(4, "as");
            this.accountBrowserIcons.Images.SetKeyName(5, "asf");
            this.accountBrowserIcons.Images.SetKeyName(6, "asp");
            this.accountBrowserIcons.Images.SetKeyName(7, "aspx");
            this.accountBrowserIcons.Images.SetKeyName(8, "asx");
            this.accountBrowserIcons.Images.SetKeyName(9, "avi");
            this.accountBrowserIcons.Images.SetKeyName(10, "bat");
            this.accountBrowserIcons.Images.SetKeyName(11, "bin");
            this.accountBrowserIcons.Images.SetKeyName(12, "bmp");
            this.accountBrowserIcons.Images.SetKeyName(13, "c");
            this.accountBrowserIcons.Images.SetKeyName(14, "cab");
            this.accountBrowserIcons.Images.SetKeyName(15, "cer");
            this.accountBrowserIcons.Images.SetKeyName(16, "cfg");
            this.accountBrowserIcons.Images.SetKeyName(17, "cfm");
            this.accountBrowserIcons.Images.SetKeyName(18, "cgi");
            this.accountBrowserIcons.Images.SetKeyName(19, "class");
            this.accountBrowserIcons.Images.SetKeyName(20, "com");
            this.accountBrowserIcons.Images.SetKeyName(21, "cpl");
            this.accountBrowserIcons.Images.SetKeyName(22, "cpp");
            this.accountBrowserIcons.Images.SetKeyName(23, "cs");
            this.accountBrowserIcons.Images.SetKeyName(24, "csr");
            this.accountBrowserIcons.Images.SetKeyName(25, "css");
            this.accountBrowserIcons.Images.SetKeyName(26, "csv");
            this.accountBrowserIcons.Images.SetKeyName(27, "cue");
            this.accountBrowserIcons.Images.SetKeyName(28, "cur");
            this.accountBrowserIcons.Images.SetKeyName(29, "dat");
            this.accountBrowserIcons.Images.SetKeyName(30, "dbf");
            this.accountBrowserIcons.Images.SetKeyName(31, "deb");
            this.accountBrowserIcons.Images.SetKeyName(32, "dll");
            this.accountBrowserIcons.Images.SetKeyName(33, "dmg");
            this.accountBrowserIcons.Images.SetKeyName(34, "dmp");
            this.accountBrowserIcons.Images.SetKeyName(35, "doc");
            this.accountBrowserIcons.Images.SetKeyName(36, "docx");
            this.accountBrowserIcons.Images.SetKeyName(37, "drv");
            this.accountBrowserIcons.Images.SetKeyName(38, "drw");
            this.accountBrowserIcons.Images.SetKeyName(39, "dtd");
            this.accountBrowserIcons.Images.SetKeyName(40, "efx");
            this.accountBrowserIcons.Images.SetKeyName(41, "eps");
            this.accountBrowserIcons.Images.SetKeyName(42, "exe");
            this.accountBrowserIcons.Images.SetKeyName(43, "fla");
            this.accountBrowserIcons.Images.SetKeyName(44, "flv");
            this.accountBrowserIcons.Images.SetKeyName(45, "fnt");
            this.accountBrowserIcons.Images.SetKeyName(46, "folder");
            this.accountBrowserIcons.Images.SetKeyName(47, "fon");
            this.accountBrowserIcons.Images.SetKeyName(48, "gadget");
            this.accountBrowserIcons.Images.SetKeyName(49, "gif");
            this.accountBrowserIcons.Images.SetKeyName(50, "gz");
            this.accountBrowserIcons.Images.SetKeyName(51, "h");
            this.accountBrowserIcons.Images.SetKeyName(52, "hpp");
            this.accountBrowserIcons.Images.SetKeyName(53, "htm");
            this.accountBrowserIcons.Images.SetKeyName(54, "html");
            this.accountBrowserIcons.Images.SetKeyName(55, "icns");
            this.accountBrowserIcons.Images.SetKeyName(56, "ico");
            this.accountBrowserIcons.Images.SetKeyName(57, "iff");
            this.accountBrowserIcons.Images.SetKeyName(58, "ini");
            this.accountBrowserIcons.Images.SetKeyName(59, "iso");
            this.accountBrowserIcons.Images.SetKeyName(60, "jar");
            this.accountBrowserIcons.Images.SetKeyName(61, "java");
            this.accountBrowserIcons.Images.SetKeyName(62, "jpg");
            this.accountBrowserIcons.Images.SetKeyName(63, "js");
            this.accountBrowserIcons.Images.SetKeyName(64, "jsp");
            this.accountBrowserIcons.Images.SetKeyName(65, "keychain");
            this.accountBrowserIcons.Images.SetKeyName(66, "lnk");
            this.accountBrowserIcons.Images.SetKeyName(67, "log");
            this.accountBrowserIcons.Images.SetKeyName(68, "m3u");
            this.accountBrowserIcons.Images.SetKeyName(69, "m4a");
            this.accountBrowserIcons.Images.SetKeyName(70, "max");
            this.accountBrowserIcons.Images.SetKeyName(71, "mdb");
            this.accountBrowserIcons.Images.SetKeyName(72, "mid");
            this.accountBrowserIcons.Images.SetKeyName(73, "mov");
            this.accountBrowserIcons.Images.SetKeyName(74, "mp3");
            this.accountBrowserIcons.Images.SetKeyName(75, "mp4");
            this.accountBrowserIcons.Images.SetKeyName(76, "mpa");
            this.accountBrowserIcons.Images.SetKeyName(77, "mpd");
            this.accountBrowserIcons.Images.SetKeyName(78, "mpg");
            this.accountBrowserIcons.Images.SetKeyName(79, "mpp");
            this.accountBrowserIcons.Images.SetKeyName(80, "mpt");
            this.accountBrowserIcons.Images.SetKeyName(81, "mpx");
            this.accountBrowserIcons.Images.SetKeyName(82, "msg");
            this.accountBrowserIcons.Images.SetKeyName(83, "msi");
            this.accountBrowserIcons.Images.SetKeyName(84, "otf");
            this.accountBrowserIcons.Images.SetKeyName(85, "pages");
            this.accountBrowserIcons.Images.SetKeyName(86, "pdb");
            this.accountBrowserIcons.Images.SetKeyName(87, "pdf");
            this.accountBrowserIcons.Images.SetKeyName(88, "php");
            this.accountBrowserIcons.Images.SetKeyName(89, "pif");
            this.accountBrowserIcons.Images.SetKeyName(90, "pkg");
            this.accountBrowserIcons.Images.SetKeyName(91, "pl");
            this.accountBrowserIcons.Images.SetKeyName(92, "png");
            this.accountBrowserIcons.Images.SetKeyName(93, "pps");
            this.accountBrowserIcons.Images.SetKeyName(94, "ppt");
            this.accountBrowserIcons.Images.SetKeyName(95, "pptx");
            this.accountBrowserIcons.Images.SetKeyName(96, "prf");
            this.accountBrowserIcons.Images.SetKeyName(97, "ps");
            this.accountBrowserIcons.Images.SetKeyName(98, "psd");
            this.accountBrowserIcons.Images.SetKeyName(99, "py");
            this.accountBrowserIcons.Images.SetKeyName(100, "ra");
            this.accountBrowserIcons.Images.SetKeyName(101, "rar");
            this.accountBrowserIcons.Images.SetKeyName(102, "rb");
            this.accountBrowserIcons.Images.SetKeyName(103, "rm");
            this.accountBrowserIcons.Images.SetKeyName(104, "rpm");
            this.accountBrowserIcons.Images.SetKeyName(105, "rss");
            this.accountBrowserIcons.Images.SetKeyName(106, "rtf");
            this.accountBrowserIcons.Images.SetKeyName(107, "sh");
            this.accountBrowserIcons.Images.SetKeyName(108, "share");
            this.accountBrowserIcons.Images.SetKeyName(109, "sit");
            this.accountBrowserIcons.Images.SetKeyName(110, "sitx");
            this.accountBrowserIcons.Images.SetKeyName(111, "sln");
            this.accountBrowserIcons.Images.SetKeyName(112, "sql");
            this.accountBrowserIcons.Images.SetKeyName(113, "suo");
            this.accountBrowserIcons.Images.SetKeyName(114, "svg");
            this.accountBrowserIcons.Images.SetKeyName(115, "swc");
            this.accountBrowserIcons.Images.SetKeyName(116, "swf");
            this.accountBrowserIcons.Images.SetKeyName(117, "swt");
            this.accountBrowserIcons.Images.SetKeyName(118, "sys");
            this.accountBrowserIcons.Images.SetKeyName(119, "tar");
            this.accountBrowserIcons.Images.SetKeyName(120, "toast");
            this.accountBrowserIcons.Images.SetKeyName(121, "ttf");
            this.accountBrowserIcons.Images.SetKeyName(122, "txt");
            this.accountBrowserIcons.Images.SetKeyName(123, "vb");
            this.accountBrowserIcons.Images.SetKeyName(124, "vcd");
            this.accountBrowserIcons.Images.SetKeyName(125, "vfc");
            this.accountBrowserIcons.Images.SetKeyName(126, "vob");
            this.accountBrowserIcons.Images.SetKeyName(127, "wav");
            this.accountBrowserIcons.Images.SetKeyName(128, "wma");
            this.accountBrowserIcons.Images.SetKeyName(129, "wmv");
            this.accountBrowserIcons.Images.SetKeyName(130, "wpd");
            this.accountBrowserIcons.Images.SetKeyName(131, "wps");
            this.accountBrowserIcons.Images.SetKeyName(132, "wsf");
            this.accountBrowserIcons.Images.SetKeyName(133, "xhtml");
            this.accountBrowserIcons.Images.SetKeyName(134, "xlr");
            this.accountBrowserIcons.Images.SetKeyName(135, "xls");
            this.accountBrowserIcons.Images.SetKeyName(136, "xlsm");
            this.accountBrowserIcons.Images.SetKeyName(137, "xlsx");
            this.accountBrowserIcons.Images.SetKeyName(138, "xml");
            this.accountBrowserIcons.Images.SetKeyName(139, "zip");
            this.accountBrowserIcons.Images.SetKeyName(140, "zipx");
            this.accountBrowserIcons.Images.SetKeyName(141, "undefinite");
            this.accountBrowserIcons.Images.SetKeyName(142, "mycomputer");
            this.accountBrowserIcons.Images.SetKeyName(143, "drive");
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCancel.Location = new System.Drawing.Point(394, 4);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 25);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // buttonAttach
            // 
            this.buttonAttach.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAttach.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonAttach.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonAttach.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonAttach.Location = new System.Drawing.Point(313, 4);
            this.buttonAttach.Name = "buttonAttach";
            this.buttonAttach.Size = new System.Drawing.Size(75, 25);
            this.buttonAttach.TabIndex = 1;
            this.buttonAttach.Text = "&OK";
            this.buttonAttach.UseVisualStyleBackColor = true;
            this.buttonAttach.Click += new System.EventHandler(this.ButtonAttach_Click);
            // 
            // buttonClear
            // 
            this.buttonClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonClear.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(255)))));
            this.buttonClear.FlatAppearance.BorderSize = 8;
            this.buttonClear.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Silver;
            this.buttonClear.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.buttonClear.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonClear.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonClear.Location = new System.Drawing.Point(10, 4);
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.Size = new System.Drawing.Size(129, 25);
            this.buttonClear.TabIndex = 3;
            this.buttonClear.Text = "C&lear Selected";
            this.buttonClear.UseVisualStyleBackColor = true;
            this.buttonClear.Click += new System.EventHandler(this.ButtonClear_Click);
            // 
            // lblChooseShare
            // 
            this.lblChooseShare.AutoSize = true;
            this.lblChooseShare.Location = new System.Drawing.Point(12, 6);
            this.lblChooseShare.Name = "lblChooseShare";
            this.lblChooseShare.Size = new System.Drawing.Size(146, 20);
            this.lblChooseShare.TabIndex = 20;
            this.lblChooseShare.Text = "Choose your share:";
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.buttonCancel);
            this.pnlButtons.Controls.Add(this.buttonAttach);
            this.pnlButtons.Controls.Add(this.buttonClear);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Location = new System.Drawing.Point(0, 426);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(481, 41);
            this.pnlButtons.TabIndex = 25;
            // 
            // cbxAdvancedSettings
            // 
            this.cbxAdvancedSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbxAdvancedSettings.AutoSize = true;
            this.cbxAdvancedSettings.Location = new System.Drawing.Point(12, 220);
            this.cbxAdvancedSettings.Name = "cbxAdvancedSettings";
            this.cbxAdvancedSettings.Size = new System.Drawing.Size(213, 24);
            this.cbxAdvancedSettings.TabIndex = 26;
            this.cbxAdvancedSettings.Text = "Change Sharing Settings";
            this.cbxAdvancedSettings.UseVisualStyleBackColor = true;
            this.cbxAdvancedSettings.CheckedChanged += new System.EventHandler(this.cbxAdvancedSettings_CheckedChanged);
            // 
            // setupShareSettingsControl
            // 
            this.setupShareSettingsControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.setupShareSettingsControl.Location = new System.Drawing.Point(11, 252);
            this.setupShareSettingsControl.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.setupShareSettingsControl.Name = "setupShareSettingsControl";
            this.setupShareSettingsControl.Size = new System.Drawing.Size(439, 175);
            this.setupShareSettingsControl.TabIndex = 24;
            // 
            // multiSelectTreeview
            // 
            this.multiSelectTreeview.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.multiSelectTreeview.CheckBoxes = true;
            this.multiSelectTreeview.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.multiSelectTreeview.ImageIndex = 47;
            this.multiSelectTreeview.ImageList = this.accountBrowserIcons;
            this.multiSelectTreeview.Indent = 17;
            this.multiSelectTreeview.Location = new System.Drawing.Point(12, 29);
            this.multiSelectTreeview.Name = "multiSelectTreeview";
            this.multiSelectTreeview.SelectedImageIndex = 0;
            this.multiSelectTreeview.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            this.multiSelectTreeview.SelectionMode = SolroZo.Outlook.UI.CustomControls.TreeViewSelectionMode.MultiSelect;
            this.multiSelectTreeview.Size = new System.Drawing.Size(457, 189);
            this.multiSelectTreeview.TabIndex = 19;
            this.multiSelectTreeview.AfterDeselect += new System.Windows.Forms.TreeViewEventHandler(this.multiSelectTreeview_AfterDeselect);
            this.multiSelectTreeview.AfterCheck += new System.EventHandler<System.Windows.Forms.TreeViewEventArgs>(this.multiSelectTreeview_AfterCheck);
            this.multiSelectTreeview.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.multiSelectTreeview_AfterCheck);
            this.multiSelectTreeview.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.multiSelectTreeview_BeforeExpand);
            this.multiSelectTreeview.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.multiSelectTreeview_AfterSelect);
            this.multiSelectTreeview.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.multiSelectTreeview_NodeMouseDoubleClick);
            // 
            // CloudBrowserForm
            // 
            this.AcceptButton = this.buttonAttach;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoScroll = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(481, 467);
            this.Controls.Add(this.cbxAdvancedSettings);
            this.Controls.Add(this.setupShareSettingsControl);
            this.Controls.Add(this.lblChooseShare);
            this.Controls.Add(this.multiSelectTreeview);
            this.Controls.Add(this.pnlButtons);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(332, 283);
            this.Name = "CloudBrowserForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Account Browser";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.CloudBrowserForm_FormClosed);
            this.Load += new System.EventHandler(this.CloudBrowser_Load);
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Get all selected nodes (flat list)
        /// </summary>
        /// <param name="includeInProgressNodes">if flag is set to <c>false</c> then nodes with unfetched children will be skipped.</param>
        /// <returns>An <see cref="IEnumerable{INodeRepresentation}"/> containing representations of all selected nodes.</returns>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0",
            Justification = "Invoked by UI")]
        private IEnumerable<INodeRepresentation> GetSelectedNodes(bool includeInProgressNodes)
        {
            // Flattens the multi-select list and keeps only File, Folder and LocalFile tags, so
            // LocalFolder, Cloud and workspace nodes are never returned. The query is lazy, so it
            // reflects _inProgressNodes at the moment it is enumerated.
            var selectedItems = this.multiSelectTreeview.SelectedNodes
                .ToTreeNodes()
                .Select(n => new { node = n, tag = n.Tag as INodeRepresentation })
                .Where(f => f.tag.Type == NodeRepresentationType.File ||
                             f.tag.Type == NodeRepresentationType.Folder || f.tag.Type == NodeRepresentationType.LocalFile)
                .Select(f => f.tag);
            if (!includeInProgressNodes)
            {
                // Local items pass on their Path. Cloud items pass only if their ReferenceUri has
                // no pending fetch. For example, a cloud folder whose children are still loading
                // is skipped, while a local file always passes.
                selectedItems = selectedItems.Where(f => f.Path != null || (
                    f.ReferenceUri != null && !this._inProgressNodes.ContainsKey(f.ReferenceUri)));
            }

            return selectedItems;
        }

        /// <summary>
        /// Get all selected files (flat list)
        /// </summary>
        /// <param name="includeInProgressFiles">if flag is set to <c>false</c> then nodes with unfetched children will be skipped.</param>
        /// <returns>An <see cref="IEnumerable{INodeRepresentation}"/> containing representations of all selected files.</returns>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0",
            Justification = "Invoked by UI")]
        private IEnumerable<INodeRepresentation> GetSelectedFiles(bool includeInProgressFiles)
        {
            // Narrows the selection to files; used by the double-click handler.
            return this.GetSelectedNodes(includeInProgressFiles).Where(n => n.Type == NodeRepresentationType.File || n.Type == NodeRepresentationType.LocalFile);
        }


        /// <summary>
        /// Sends the request to the outlook service to get the representation of the current account
        /// </summary>
        /// <param name="refreshCache">if set to <c>true</c> then account will be asked to refresh its data.</param>
        private void GetCloudRepresentation(bool refreshCache)
        {
            // The callback arrives later on a background thread. The wait cursor is reset inside
            // it, unless a retry request is issued.
            this._outlookService.GetRepresentationAsync(refreshCache, this.GetCloudRepresentationCallback);
            this.multiSelectTreeview.Cursor = Cursors.WaitCursor;
        }

        /// <summary>
        /// Shows the settings dialog modally and disposes it afterwards. It returns true only when
        /// the dialog closes with OK.
        /// </summary>
        private bool AttemptLogin()
        {
            using (ISettingsForm settingsForm = this._settingsFormFactory.Create())
            {
                return settingsForm.ShowDialog() == DialogResult.OK;
            }
        }

        /// <summary>
        /// Callback for the service call to retrieve root node representation.
        /// </summary>
        /// <param name="reply">The reply.</param>
        /// <remarks>Invoked on a background thread from the started service call.</remarks>
        private void GetCloudRepresentationCallback(ServiceReply<INodeRepresentation> reply)
        {
            {
                // Switch to the UI thread if necessary
                lock (this._closedMutex)
                {
                    // Returns without touching the UI once the form has closed.
                    if (this._closed)
                    {
                        // Form is not visible, no need to do anything
                        return;
                    }

                    if (this.InvokeRequired)
                    {
                        // Re-posts the same reply to the UI thread, where this method runs again
                        // and skips this branch.
                        this.BeginInvoke(new GetRepresentationCallbackDelegate(this.GetCloudRepresentationCallback), new object[] { reply });
                        return;
                    }
                }
            }

            // Set to false when a retry is started, so the wait cursor stays on until the retry's
            // own callback resets it.
            bool mayAllowSelection = true;
            try
            {
                // If the user cancels the login, nothing is retried: the tree stays as it is and
                // the cursor is reset in finally.
                if (reply.Status == ServiceStatus.AuthenticationRequired)
                {
                    if (this.AttemptLogin())
                    {
                        this.GetCloudRepresentation(true);
                        mayAllowSelection = false;
                    }
                }
                else if (reply.Status == ServiceStatus.Success)
                {
                    // The tree is rebuilt from scratch: the local root first, then one node per
                    // top-level cloud child. The assigned sorter then orders them.
                    this.multiSelectTreeview.Nodes.Clear();
                    TreeNode localRootNode = this.GetLocalRoot();
                    this.multiSelectTreeview.Nodes.Add(localRootNode);
                    foreach (var child in reply.Result.Children.List)
                    {
                        TreeNode node = this.CreateNode(child);
                        this.multiSelectTreeview.Nodes.Add(node);
                    }

                    // Runs after the nodes are in the tree, because HideCheckBox needs
                    // node.TreeView and its handle.
                    this.UpdateCheckboxesVisibility(this.multiSelectTreeview);
                    this.multiSelectTreeview.Refresh();
                }
                else
                {
                    // Any status other than success or authentication-required shows this message
                    // and leaves the tree unchanged.
                    MessageBox.Show("Unable to reach the server. Please check your connection and try again.", Resources.ErrorMsgCaption);
                }
            }
            finally
            {
                if (mayAllowSelection)
                {
                    this.multiSelectTreeview.Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Updates the checkboxes visibility.
        /// </summary>
        /// <param name="treeView">The tree view.</param>
        private void UpdateCheckboxesVisibility(TreeView treeView)
        {
            // Starts the recursive pass at each root node.
            foreach (TreeNode node in treeView.Nodes)
            {
                this.UpdateCheckboxesVisibility(node);
            }
        }

        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0",
            Justification = "Invoked by UI")]
        private void UpdateCheckboxesVisibility(TreeNode node)
        {
            // The tree has CheckBoxes enabled, so every new node starts with a checkbox. This pass
            // removes it from unselectable nodes and then visits every descendant.
            if (!this.isNodeSelectable(node))
            {
                this.HideCheckBox(node);
            }

            foreach (TreeNode childNode in node.Nodes)
            {
                this.UpdateCheckboxesVisibility(childNode);
            }
        }

        /// <summary>
        /// Used only by UpdateCheckboxesVisibility to decide which checkboxes to hide. Excluding
        /// LocalFolder is why local folders cannot be checked while local files can.
        /// </summary>
        private bool isNodeSelectable(TreeNode node)
        {
            // Any type not excluded here, including File, Folder and LocalFile, keeps
            // its checkbox. A node without a representation tag loses it.
            return node.Tag is INodeRepresentation representation
                   && representation.Type != NodeRepresentationType.SyncWorkspace
                   && representation.Type != NodeRepresentationType.ShareWorkspace
                   && representation.Type != NodeRepresentationType.Cloud
                   && representation.Type != NodeRepresentationType.TeamShares
                   && representation.Type != NodeRepresentationType.LocalFolder;
        }

        /// <summary>
        /// Queues the retreiveal of needed representation via service.
        /// </summary>
        /// <param name="node">The node to update.</param>
        /// <param name="refreshCache">if set to <c>true</c> then account will be asked to refresh its data.</param>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0",
            Justification = "Invoked by UI")]
        private void GetNodeRepresentation(TreeNode node, bool refreshCache)
        {
            // On refresh, the current children are dropped first, so stale entries disappear while
            // the request runs.
            if (refreshCache)
            {
                node.Nodes.Clear();
            }

            var representation = node.Tag as INodeRepresentation;
            // The callback receives the URI back and uses it to look up the node in
            // _inProgressNodes. Callers must therefore register the node before calling this, as
            // AfterSelect and BeforeExpand do; a login retry reuses the entry that already exists.
            this._outlookService.GetRepresentationAsync(representation.ReferenceUri, refreshCache, this.GetNodeRepresentationCallback);
            this.multiSelectTreeview.Cursor = Cursors.WaitCursor;
        }

        /// <summary>
        /// Queues the retreiveal of needed representation via service.
        /// </summary>
        /// <param name="node">The node to update.</param>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0",
            Justification = "Invoked by UI")]
        private void GetLocalFolderNodeRepresentation(TreeNode node)
        {
            // The representation is read on the UI thread before the work moves to the thread
            // pool.
            var representation = node.Tag as INodeRepresentation;
            // The folder is listed on a pool thread. The finally block always hands back to
            // UpdateUIAfterLoadingLocalFolderData, passing null children when the listing did not
            // complete, so the cursor is reset in every case.
            Task.Factory.StartNew(
                () =>
                {
                    var updateUI = false;
                    ChildrenRepresentation children = null;
                    try
                    {
                        children = new ChildrenRepresentation();
                        try
                        {
                            var dirPath = representation.Path;
                            // A missing or unreadable path returns early. updateUI stays false, so
                            // the finally block passes null.
                            if (!Directory.Exists(dirPath))
                            {
                                // no such directory
                                return;
                            }

                            var dirInfo = new DirectoryInfo(dirPath);
                            // Subfolders are added before files, and hidden entries are skipped.
                            // Each subfolder gets an empty Children list, so UpdateNode gives it a
                            // placeholder and it becomes expandable.
                            foreach (var subDir in dirInfo.GetDirectories())
                            {
                                if (!subDir.Attributes.HasFlag(FileAttributes.Hidden))
                                {
                                    var folderNode = new NodeRepresentation()
                                    {
                                        Type = NodeRepresentationType.LocalFolder,
                                        DisplayName = subDir.Name,
                                        Path = subDir.FullName,
                                        Children = new ChildrenRepresentation()
                                    };
                                    children.List.Add(folderNode);
                                }
                            }

                            foreach (var file in dirInfo.GetFiles())
                            {
                                if (!file.Attributes.HasFlag(FileAttributes.Hidden))
                                {
                                    var fileSize = file.Length;
                                    // With no policy manager, every file is listed. Otherwise a
                                    // file must pass both the extension check and the size limits.
                                    // FileInfo.Extension includes the leading dot, for example
                                    // ".pdf".
                                    if (this._policyManager == null || (!this._policyManager.IsExtensionExcludedFromAttach(file.Extension) && this._policyManager.FileSatisfyPolicyLimits(fileSize)))
                                    {
                                        // Children is left null, so UpdateNode adds no placeholder
                                        // and the file node cannot be expanded.
                                        var fileNode = new NodeRepresentation()
                                        {
                                            Type = NodeRepresentationType.LocalFile,
                                            DisplayName = file.Name,
                                            Path = file.FullName
                                        };
                                        children.List.Add(fileNode);
                                    }
                                }
                            }

                            // Set only after the whole listing succeeds. An exception part-way
                            // through discards the partial list.
                            updateUI = true;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Unable to read the folder. Please try again later. " + ex.Message, Resources.ErrorMsgCaption);
                        }
                    }
                    finally
                    {
                        this.UpdateUIAfterLoadingLocalFolderData(node, updateUI ? children : null);
                    }
                });
        }

        private void UpdateUIAfterLoadingLocalFolderData(TreeNode node, ChildrenRepresentation children)
        {
            // Switch to the UI thread if necessary
            lock (this._closedMutex)
            {
                if (this._closed)
                {
                    // Form is not visible, no need to do anything
                    return;
                }

                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new Action(() => { this.UpdateUIAfterLoadingLocalFolderData(node, children); }));
                    return;
                }
            }

            // The node may have been removed, for example by Clear, while the listing ran. A
            // detached node has no TreeView, so there is nothing to update.
            if (node.TreeView == null)
            {
                // UI was destroyed
                return;
            }

            if (children != null)
            {
                var representation = node.Tag as INodeRepresentation;
                // The listing is stored on the representation, and UpdateNode rebuilds the child
                // nodes while keeping this node's image. Passing false means an empty folder ends
                // up with no children and no expander.
                representation.Children = children;
                this.UpdateNode(node, representation, node.ImageIndex, false);
                // Newly created children start with checkboxes, so the hiding pass runs again over
                // this subtree.
                this.UpdateCheckboxesVisibility(node);
                node.Expand();
                // Passing true counts pending cloud fetches as selected, so the button reflects
                // every checked item.
                this.buttonAttach.Enabled = this.GetSelectedNodes(true).Any();
            }

            this.multiSelectTreeview.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Updates the tree with received representation.
        /// </summary>
        /// <param name="reply">The reply.</param>
        /// <param name="uri">The URI.</param>
        /// <remarks>Invoked on a background thread from the started service call.</remarks>
        private void GetNodeRepresentationCallback(ServiceReply<INodeRepresentation> reply, Uri uri)
        {
            // Switch to the UI thread if necessary
            lock (this._closedMutex)
            {
                if (this._closed)
                {
                    // Form is not visible, no need to do anything
                    return;
                }

                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new GetNodeRepresentationCallbackDelegate(this.GetNodeRepresentationCallback), new object[] { reply, uri });
                    return;
                }
            }

            // The entry must exist: the indexer throws if the uri was never registered or has
            // already been removed.
            var node = this._inProgressNodes[uri];
            var mayAllowSelection = true;
            try
            {
                if (reply.Status == ServiceStatus.AuthenticationRequired)
                {
                    if (this.AttemptLogin())
                    {
                        // Retries with refreshCache false and keeps both the _inProgressNodes
                        // entry and the wait cursor, because mayAllowSelection becomes false.
                        this.GetNodeRepresentation(node, false);
                        mayAllowSelection = false;
                    }
                }
                else if (reply.Status == ServiceStatus.Success)
                {
                    // Default arguments are used: the icon is recomputed from the type, the
                    // children are rebuilt with placeholders for empty ones, and the existing Text
                    // is kept.
                    this.UpdateNode(node, reply.Result);
                    node.Expand();

                    this.buttonAttach.Enabled = this.GetSelectedNodes(true).Any();
                }
                else
                {
                    MessageBox.Show("Unable to reach the server. Please check your connection and try again.", Resources.ErrorMsgCaption);
                }
            }
            finally
            {
                if (mayAllowSelection)
                {
                    this.multiSelectTreeview.Cursor = Cursors.Default;
                    // The entry is removed only when no retry is pending, so a retry's callback
                    // can still find the node.
                    this._inProgressNodes.Remove(uri);
                }
            }
        }

        /// <summary>
        /// Handles the AfterSelect event of the CloudTree control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="TreeViewEventArgs"/> instance containing the event data.</param>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "1",
            Justification = "Invoked by UI")]
        private void multiSelectTreeview_AfterSelect(object sender, TreeViewEventArgs args)
        {
            var representation = args.Node.Tag as INodeRepresentation;
            // Loading is started only for collapsed nodes; selecting an expanded node just
            // recomputes the button.
            if (!args.Node.IsExpanded)
            {
                // A node without a ReferenceUri, such as a local item, is simply expanded. For a
                // local folder, that expansion triggers loading through BeforeExpand.
                if (representation.ReferenceUri == null)
                {
                    args.Node.Expand();
                }
                else if (!this._inProgressNodes.ContainsKey(representation.ReferenceUri))
                {
                    // Attach is disabled while the fetch runs; the callback re-enables it if a
                    // selection remains.
                    this.buttonAttach.Enabled = false;
                    // The node is registered before the request so the callback can find it by
                    // URI.
                    this._inProgressNodes.Add(representation.ReferenceUri, args.Node);
                    this.GetNodeRepresentation(args.Node, false);
                }

                // A checked local item with a path enables Attach at once, since no fetch is
                // needed for it.
                if (!string.IsNullOrEmpty(representation.Path) && args.Node.Checked)
                {
                    this.buttonAttach.Enabled = true;
                }
            }
            else
            {
                this.buttonAttach.Enabled = this.GetSelectedNodes(true).Any();
            }
        }

        /// <summary>
        /// Handles the BeforeExpand event of the CloudTree control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="TreeViewCancelEventArgs"/> instance containing the event data.</param>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "1",
            Justification = "Invoked by UI")]
        private void multiSelectTreeview_BeforeExpand(object sender, TreeViewCancelEventArgs args)
        {
            // Removes the "placeholder" child added by UpdateNode before real children arrive. The
            // search covers direct children only.
            foreach (TreeNode placeholder in args.Node.Nodes.Find("placeholder", false))
            {
                args.Node.Nodes.Remove(placeholder);
            }

            {
                // Fill the subtree of the currently selected node with fresh data
                var reference = args.Node.Tag as INodeRepresentation;
                if (reference.ReferenceUri != null)
                {
                    // Cloud-type nodes are never refetched here, and a URI already pending is not
                    // requested twice. Expansion asks for a cache refresh, while selection does
                    // not.
                    if (reference.Type != NodeRepresentationType.Cloud && !this._inProgressNodes.ContainsKey(reference.ReferenceUri))
                    {
                        this._inProgressNodes.Add(reference.ReferenceUri, args.Node);
                        this.GetNodeRepresentation(args.Node, true);
                    }
                }
                else if (!string.IsNullOrEmpty(reference.Path) && reference.Type == NodeRepresentationType.LocalFolder)
                {
                    // Local folders are re-read from disk on every expansion.
                    this.GetLocalFolderNodeRepresentation(args.Node);
                }
            }
        }

        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "1",
            Justification = "Invoked by UI")]
        private void multiSelectTreeview_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs args)
        {
            // The settings object is built before the type check, even when the double-click is
            // not on a file.
            var shareSettings = this.GetCurrentShareSettings();
            var representation = args.Node.Tag as INodeRepresentation;
            if (representation.Type == NodeRepresentationType.File || representation.Type == NodeRepresentationType.LocalFile)
            {
                // Double-clicking a file accepts every selected file, including those with pending
                // fetches, not only the clicked one. The dialog then closes with OK.
                foreach (var node in this.GetSelectedFiles(true))
                {
                    this.SelectedNodes.Add(node, shareSettings);
                }

                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }
        #endregion
        #region Content presentation

        /// <summary>
        /// Updates the node with contents provided by representation.
        /// Create sub-nodes based upon the children in representation.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="fromRepresentation">The node representation.</param>
        /// <param name="imgIndex">The image index to apply to this node/children.</param>
        /// <param name="mayHaveUnknownChildren">if set to <c>false</c> child node creation will be skipped if child list is empty.</param>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "1",
            Justification = "Invoked by UI")]
        private void UpdateNode(TreeNode node, INodeRepresentation fromRepresentation, int imgIndex = undefinedImageIndex, bool mayHaveUnknownChildren = true)
        {
            // When no icon is passed in, it is derived from the representation's type and
            // extension.
            if (imgIndex == undefinedImageIndex)
            {
                imgIndex = this.GetNodeIconImageIndex(fromRepresentation);
            }

            // Other handlers cast Tag to INodeRepresentation, so every node built here carries
            // one.
            node.Tag = fromRepresentation;
            node.ImageIndex = imgIndex;
            node.SelectedImageIndex = imgIndex;
            // The label is set only on first fill, so a later refresh keeps the existing text.
            if (string.IsNullOrEmpty(node.Text))
            {
                node.Text = fromRepresentation.DisplayName;
            }

            // Clearing removes both the placeholder and any earlier children before the rebuild.
            node.Nodes.Clear();
            // A null Children, as on file nodes, marks a leaf: it gets no placeholder and no
            // expander.
            if (fromRepresentation.Children != null)
            {
                var children = fromRepresentation.Children.List;
                // For example, a cloud folder reported with an empty list gets a placeholder and
                // stays expandable. With mayHaveUnknownChildren false, it simply stays empty.
                if (mayHaveUnknownChildren && children.Count == 0)
                {
                    // placeholder is used so that the customer can expand
                    // the subtree and cause a service call to fill children info
                    node.Nodes.Add("placeholder", string.Empty);
                }

                foreach (var childNode in children)
                {
                    // Recursive: each child is built through CreateNode with its own icon and, if
                    // needed, its own placeholder.
                    node.Nodes.Add(this.CreateNode(childNode));
                }
            }
        }

        private int GetNodeIconImageIndex(INodeRepresentation representation)
        {
            // Every non-file type, including Cloud and ShareWorkspace, gets the folder icon.
            if (representation.Type != NodeRepresentationType.File && representation.Type != NodeRepresentationType.LocalFile)
            {
                return FolderImageIndex;
            }

            var cleanedName = Helper.ReplaceSpecialChars(representation.DisplayName);
            // For example, "report.docx" becomes "docx", which matches key index 36. A name with
            // no extension yields an empty key and no match.
            var extension = Path.GetExtension(cleanedName).Replace(".", string.Empty);
            var imgIndex = this.accountBrowserIcons.Images.IndexOfKey(extension);
            if (imgIndex != -1)
            {
                return imgIndex;
            }

            // Index 141 is the generic "undefinite" icon, used when the extension has no entry in
            // the list.
            return FileImageIndex;
        }
        #endregion
        #region Different stuff

        private void cbxAdvancedSettings_CheckedChanged(object sender, EventArgs args)
        {
            // Toggles instead of copying Checked, so it stays correct only while Load keeps the
            // two states aligned.
            this.setupShareSettingsControl.Enabled = !this.setupShareSettingsControl.Enabled;
        }

        private void multiSelectTreeview_AfterCheck(object sender, TreeViewEventArgs args)
        {
            // Recomputes Attach, then re-hides checkboxes in the changed subtree.
            this.buttonAttach.Enabled = this.GetSelectedNodes(true).Any();
            this.UpdateCheckboxesVisibility(args.Node);
        }

        private void multiSelectTreeview_AfterDeselect(object sender, TreeViewEventArgs args)
        {
            // Recomputes Attach after a node leaves the multi-selection.
            this.buttonAttach.Enabled = this.GetSelectedNodes(true).Any();
        }
        #endregion

        #region Connectors

        /// <summary>
        /// Explicit implementation that exposes the modal dialog through ICloudBrowserForm.
        /// </summary>
        DialogResult ICloudBrowserForm.ShowDialog()
        {
            return this.ShowDialog();
        }
        #endregion
        [SuppressMessage("Microsoft.Security", "CA5122:PInvokesShouldNotBeSafeCriticalFxCopRule", Justification = "Will think about it.")]
        internal class NativeMethods
        {

            /// <summary>
            /// SendMessage overload that marshals TVITEM by reference, as a pointer to the struct.
            /// CharSet.Auto selects the Unicode entry point on current Windows.
            /// </summary>
            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref TVITEM lParam);

            /// <summary>
            /// Sequential layout mirrors the native TVITEM structure, so the order and types of
            /// these fields must not change.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Auto)]
            public struct TVITEM
            {
                public int mask;
                public IntPtr hItem;
                public int state;
                public int stateMask;
                /// <summary>
                /// Left null in HideCheckBox, because the TVIF_STATE mask makes the native side
                /// ignore the text fields.
                /// </summary>
                [MarshalAs(UnmanagedType.LPTStr)]
                public String lpszText;
                public int cchTextMax;
                public int iImage;
                public int iSelectedImage;
                public int cChildren;
                public IntPtr lParam;
            }
        }
    }
}
