// Stand-in for Outlook's mail window (Inspector), part of the stand-in host (Outlook is not
// rebuilt): To, Cc, Subject, Body and the attachment list bound to the MailItem, the compose
// ribbon with the add-in's groups, Attach File (the add-in may repurpose it) and Send.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using OL = Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn {

	/// <summary>
	/// Unlike Outlook, which edits the formatted HTML body in place, this window shows the body as
	/// text with the tags stripped. Each edit replaces HTMLBody with the encoded text and
	/// &lt;br&gt; line breaks, so formatting and any markup the add-in put into the body are lost
	/// once the body is typed in.
	/// </summary>
	public class ComposeForm : Form {
		readonly AddInHost _host;
		readonly TextBox _to = new TextBox { Dock = DockStyle.Fill };
		readonly TextBox _cc = new TextBox { Dock = DockStyle.Fill };
		readonly TextBox _subject = new TextBox { Dock = DockStyle.Fill };
		readonly TextBox _body = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true };
		readonly ListView _attachments = new ListView { Dock = DockStyle.Fill, View = View.List };
		readonly Button _send = new Button { Text = "Send", Dock = DockStyle.Fill };
		bool _loading = true, _dirty;

		public ComposeForm(AddInHost host, Inspector inspector) {
			_host = host;
			Inspector = inspector;
			Mail = inspector.Item;
			Text = (Mail.Subject.Length > 0 ? Mail.Subject : "Untitled") + " - Message";
			Size = new Size(900, 640);

			var fields = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 3, AutoSize = true };
			fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80));
			fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70));
			fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			fields.Controls.Add(_send, 0, 0);
			fields.SetRowSpan(_send, 2);
			AddRow(fields, 0, "To...", _to);
			AddRow(fields, 1, "Cc...", _cc);
			AddRow(fields, 2, "Subject", _subject);
			fields.Controls.Add(new Label { Text = "Attached", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 1, 3);
			_attachments.Height = 48;
			fields.Controls.Add(_attachments, 2, 3);
			Controls.Add(_body);
			Controls.Add(fields);
			Controls.Add(BuildRibbon());

			_to.Text = Join(OL.OlMailRecipientType.olTo);
			_cc.Text = Join(OL.OlMailRecipientType.olCC);
			_subject.Text = Mail.Subject;
			_body.Text = ToText(Mail.HTMLBody);
			ShowAttachments();
			_loading = false;
			if (Mail.Sent) {
				_to.ReadOnly = _cc.ReadOnly = _subject.ReadOnly = _body.ReadOnly = true;
				_send.Enabled = false;
			}

			_to.TextChanged += (s, e) => SetRecipients();
			_cc.TextChanged += (s, e) => SetRecipients();
			_subject.TextChanged += (s, e) => { Mail.Subject = _subject.Text; _dirty = true; };
			_body.TextChanged += (s, e) => { Mail.HTMLBody = ToHtml(_body.Text); _dirty = true; };
			_send.Click += (s, e) => Send();
			_attachments.KeyDown += (s, e) => {
				if (e.KeyCode == Keys.Delete && !Mail.Sent)
					foreach (var item in _attachments.SelectedItems.Cast<ListViewItem>().ToList())
						((Attachment)item.Tag).Delete();
			};
			Mail.AttachmentsChanged += OnAttachmentsChanged;
			inspector.Closed += OnInspectorClosed;
			inspector.Handle = Handle;
			Activated += (s, e) => inspector.Activate();
		}

		public Inspector Inspector { get; }
		public MailItem Mail { get; }
		public string To { get => _to.Text; set => _to.Text = value; }
		public string Cc { get => _cc.Text; set => _cc.Text = value; }
		public string Subject { get => _subject.Text; set => _subject.Text = value; }
		public string Body { get => _body.Text; set => _body.Text = value; }
		/// <summary>The add-in's ribbon for this window (Compose, or Read for a sent mail); null without one.</summary>
		public Ribbon AddInRibbon => _host.GetRibbon(Mail.Sent ? "Microsoft.Outlook.Mail.Read" : "Microsoft.Outlook.Mail.Compose");
		/// <summary>Picks the files for the native Attach File (an open-file dialog unless replaced).</summary>
		public Func<string[]> ChooseFiles { get; set; }

		static void AddRow(TableLayoutPanel panel, int row, string label, Control field) {
			panel.Controls.Add(new Label { Text = label, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 1, row);
			panel.Controls.Add(field, 2, row);
		}

		Control BuildRibbon() {
			var ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = false };
			var strip = Ribbon.NewStrip();
			var attach = new ToolStripButton("Attach File", new Bitmap(32, 32)) { TextImageRelation = TextImageRelation.ImageAboveText, ImageScaling = ToolStripItemImageScaling.None, Name = "AttachFile", Enabled = !Mail.Sent };
			attach.Click += (s, e) => AttachFile();
			strip.Items.Add(attach);
			var include = new GroupBox { Text = "Include", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(2) };
			include.Controls.Add(strip);
			ribbon.Controls.Add(include);
			var addIn = AddInRibbon;
			if (addIn != null)
				ribbon.Controls.AddRange(addIn.BuildGroups(this, Inspector).ToArray());
			return ribbon;
		}

		/// <summary>The built-in Attach File: the add-in's repurposing callback first, then the native file choice unless it cancelled.</summary>
		public void AttachFile() {
			var ribbon = AddInRibbon;
			if (ribbon != null && !ribbon.RunCommand("AttachFile", Inspector))
				return;
			var files = ChooseFiles != null ? ChooseFiles() : ChooseWithDialog();
			foreach (var path in files ?? new string[0]) {
				try {
					Mail.Attachments.Add(path, OL.OlAttachmentType.olByValue, Type.Missing, Path.GetFileName(path));
				}
				catch (COMException ex) {
					MessageBox.Show(this, ex.Message, "Attach File", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		string[] ChooseWithDialog() {
			using (var dialog = new OpenFileDialog { Multiselect = true, Title = "Insert File" })
				return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileNames : null;
		}

		/// <summary>Sends the mail (Application.ItemSend runs first); an error shows as Outlook shows it.</summary>
		public void Send() {
			try {
				Mail.Send();
			}
			catch (COMException ex) {
				MessageBox.Show(this, ex.Message, "Microsoft Outlook", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e) {
			base.OnFormClosing(e);
			if (((Inspectors)Mail.Application.Inspectors).Find(Mail) != Inspector)
				return;
			var mode = OL.OlInspectorClose.olDiscard;
			if (_dirty && !Mail.Sent) {
				var answer = MessageBox.Show(this, "Do you want to save changes?", "Microsoft Outlook", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
				if (answer == DialogResult.Cancel) {
					e.Cancel = true;
					return;
				}
				mode = answer == DialogResult.Yes ? OL.OlInspectorClose.olSave : OL.OlInspectorClose.olDiscard;
			}
			Mail.Close(mode);
			e.Cancel = ((Inspectors)Mail.Application.Inspectors).Find(Mail) == Inspector;
		}

		protected override void OnFormClosed(FormClosedEventArgs e) {
			Mail.AttachmentsChanged -= OnAttachmentsChanged;
			Inspector.Closed -= OnInspectorClosed;
			base.OnFormClosed(e);
		}

		void OnInspectorClosed(object sender, EventArgs e) => OnUiThread(Close);

		void OnAttachmentsChanged(object sender, EventArgs e) {
			if (!_loading)
				_dirty = true;
			OnUiThread(ShowAttachments);
		}

		void OnUiThread(Action action) {
			if (IsDisposed)
				return;
			if (InvokeRequired)
				BeginInvoke(action);
			else
				action();
		}

		void ShowAttachments() {
			_attachments.Items.Clear();
			foreach (Attachment attachment in Mail.Attachments)
				_attachments.Items.Add(new ListViewItem(attachment.DisplayName + " (" + (attachment.Size + 1023) / 1024 + " KB)") { Tag = attachment });
		}

		string Join(OL.OlMailRecipientType type) =>
			string.Join("; ", Mail.Recipients.Cast<Recipient>().Where(r => r.Type == (int)type).Select(r => r.AddressEntry?.Address ?? r.Name));

		void SetRecipients() {
			_dirty = true;
			var recipients = Mail.Recipients;
			// Every change in To or Cc removes all Recipient objects and adds new ones from the
			// text split on ';' or ','. A Recipient the add-in held or resolved is replaced on the
			// next keystroke, whereas Outlook keeps the existing recipients as the line is edited.
			while (recipients.Count > 0)
				((Recipients)recipients).Remove(1);
			foreach (var pair in new[] { (_to, OL.OlMailRecipientType.olTo), (_cc, OL.OlMailRecipientType.olCC) })
				foreach (var name in pair.Item1.Text.Split(';', ',').Select(n => n.Trim()).Where(n => n.Length > 0))
					recipients.Add(name).Type = (int)pair.Item2;
		}

		static string ToHtml(string text) =>
			"<html><body>" + WebUtility.HtmlEncode(text).Replace("\r\n", "\n").Replace("\n", "<br>") + "</body></html>";

		static string ToText(string html) {
			string text = Regex.Replace(html ?? string.Empty, @"<(head|style|script)[^>]*>.*?</\1>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"<br\s*/?>|</p>|</div>|</tr>", "\r\n", RegexOptions.IgnoreCase);
			return WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", string.Empty)).Trim();
		}
	}
}
