// Stand-in for Outlook's main (Explorer) window, part of the stand-in host (Outlook is not
// rebuilt): connects the add-in, shows the Explorer ribbon with the add-in's groups, the folders
// and their mails, opens compose windows, and on close raises Quit and disconnects the add-in.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using OL = Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn {

	public class MainForm : Form {
		readonly Application _application;
		readonly AddInHost _host;
		readonly TreeView _folders = new TreeView { Dock = DockStyle.Left, Width = 220, HideSelection = false };
		readonly ListView _mails = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };
		readonly ToolStripStatusLabel _status = new ToolStripStatusLabel();
		readonly Dictionary<Inspector, ComposeForm> _compose = new Dictionary<Inspector, ComposeForm>();

		public MainForm(Application application, AddInHost host) {
			_application = application;
			_host = host;
			_host.Report = Report;
			Text = "Outlook (stand-in) - " + application.DefaultAccount.SmtpAddress;
			Size = new Size(1100, 700);
			try {
				host.Load();
				application.Explorer.Handle = Handle;
				host.Connect();
			}
			catch (Exception ex) {
				Report("the add-in did not load: " + (ex.InnerException ?? ex).Message);
				Console.Error.WriteLine(ex);
			}
			application.Explorer.Handle = Handle;

			_mails.Columns.Add("Subject", 420);
			_mails.Columns.Add("To", 260);
			_mails.Columns.Add("Date", 160);
			_mails.DoubleClick += (s, e) => (_mails.SelectedItems.Cast<ListViewItem>().FirstOrDefault()?.Tag as MailItem)?.Display();
			_folders.AfterSelect += (s, e) => ShowFolder();
			var status = new StatusStrip();
			status.Items.Add(_status);
			Controls.Add(_mails);
			Controls.Add(new Splitter { Dock = DockStyle.Left });
			Controls.Add(_folders);
			Controls.Add(BuildRibbon());
			Controls.Add(status);

			application.ItemsChanged += (s, e) => OnUiThread(RefreshFolders);
			((Inspectors)application.Inspectors).Opened += inspector => OnUiThread(() => Open(inspector));
			Activated += (s, e) => application.Explorer.Activate();
			RefreshFolders();
		}

		/// <summary>The add-in's Explorer ribbon (null without the add-in).</summary>
		public Ribbon AddInRibbon => _host.GetRibbon("Microsoft.Outlook.Explorer");
		public IReadOnlyCollection<ComposeForm> ComposeForms => _compose.Values;

		Control BuildRibbon() {
			var ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = false };
			var strip = Ribbon.NewStrip();
			var newEmail = new ToolStripButton("New Email", new Bitmap(32, 32)) { TextImageRelation = TextImageRelation.ImageAboveText, ImageScaling = ToolStripItemImageScaling.None, Name = "NewMailMessage" };
			newEmail.Click += (s, e) => NewEmail();
			strip.Items.Add(newEmail);
			var home = new GroupBox { Text = "New", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(2) };
			home.Controls.Add(strip);
			ribbon.Controls.Add(home);
			var addIn = AddInRibbon;
			if (addIn != null)
				ribbon.Controls.AddRange(addIn.BuildGroups(this, _application.Explorer).ToArray());
			return ribbon;
		}

		protected override void OnShown(EventArgs e) {
			base.OnShown(e);
			_host.StartupComplete();
		}

		protected override void OnFormClosing(FormClosingEventArgs e) {
			// Closing the main window first closes every compose window and stays open if any of
			// them cancels, for example when the save prompt is answered with Cancel. In Outlook,
			// an open mail window instead keeps running after the main window closes.
			foreach (var form in _compose.Values.ToList())
				form.Close();
			if (_compose.Count > 0) {
				e.Cancel = true;
				return;
			}
			base.OnFormClosing(e);
			_host.Shutdown();
		}

		/// <summary>Opens a compose window for a new mail, as Home &gt; New Email does.</summary>
		public ComposeForm NewEmail() {
			var mail = (MailItem)_application.CreateItem(OL.OlItemType.olMailItem);
			mail.Display();
			return _compose[((Inspectors)_application.Inspectors).Find(mail)];
		}

		void Open(Inspector inspector) {
			if (_compose.ContainsKey(inspector) || ((Inspectors)_application.Inspectors).Find(inspector.Item) != inspector)
				return;
			var form = new ComposeForm(_host, inspector);
			_compose[inspector] = form;
			form.FormClosed += (s, e) => _compose.Remove(inspector);
			form.Show();
		}

		void OnUiThread(Action action) {
			if (IsDisposed)
				return;
			if (InvokeRequired)
				BeginInvoke(action);
			else
				action();
		}

		void Report(string message) {
			Console.Error.WriteLine("OutlookStandIn: " + message);
			OnUiThread(() => _status.Text = message);
		}

		void RefreshFolders() {
			var selected = _folders.SelectedNode?.Tag as Folder ?? _application.Explorer.CurrentFolder;
			_folders.BeginUpdate();
			_folders.Nodes.Clear();
			var root = AddNode(_folders.Nodes, _application.DefaultStore.Root, selected);
			root.ExpandAll();
			_folders.EndUpdate();
			ShowFolder();
		}

		TreeNode AddNode(TreeNodeCollection nodes, Folder folder, Folder selected) {
			int count = folder.Items.Count;
			// Each folder shows its total item count, whereas Outlook by default shows the unread
			// count for most folders.
			var node = nodes.Add(count > 0 ? folder.Name + " (" + count + ")" : folder.Name);
			node.Tag = folder;
			if (folder == selected)
				_folders.SelectedNode = node;
			foreach (var sub in folder.SubFolders)
				AddNode(node.Nodes, sub, selected);
			return node;
		}

		void ShowFolder() {
			var folder = _folders.SelectedNode?.Tag as Folder;
			if (folder == null)
				return;
			_application.Explorer.CurrentFolder = folder;
			_mails.BeginUpdate();
			_mails.Items.Clear();
			foreach (var mail in folder.Mails.OrderByDescending(m => m.SentOn ?? m.CreationTime)) {
				var to = string.Join("; ", mail.Recipients.Cast<Recipient>().Select(r => r.Name));
				var item = new ListViewItem(new[] { mail.Subject, to, (mail.SentOn ?? mail.CreationTime).ToString("g") }) { Tag = mail };
				_mails.Items.Add(item);
			}
			_mails.EndUpdate();
		}
	}
}
