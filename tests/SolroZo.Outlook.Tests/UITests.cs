/*
 * Drives the add-in's settings form, setup wizard, auth code dialog, folder and cloud browsers,
 * attachment notice and secure share permissions wizard, each resolved through its factory from a
 * freshly loaded container. A test creates cloud accounts with AddAccount, optionally with a login
 * code, and may log the service in first. It then shows a form on an STA thread, fills private
 * controls found by reflection and calls the form's private handlers directly. Any modal window
 * those handlers open is handled by WithModals from a timer. Afterwards the test checks the
 * registry, the service's connection and the logged-in user. The registry values are cleared
 * before and after every test, and the accounts a test made are removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using SolroZo.Cloud.StandIn;
using SolroZo.Common.Abstractions;
using SolroZo.Common.AttachmentPolicy;
using SolroZo.Injection;
using SolroZo.Outlook.Model.Services;
using SolroZo.Outlook.Service;
using SolroZo.Outlook.Service.Representation;
using SolroZo.Outlook.Service.Responses;
using SolroZo.Outlook.UI.CustomControls;
using SolroZo.Outlook.UI;
using SolroZo.Outlook.UI.Interfaces;
using SolroZo.Outlook.UI.Utils;
using Xunit;
using static SolroZo.Outlook.Tests.TestSupport;

namespace SolroZo.Outlook.Tests
{
	/// <summary>
	/// Runs after the parallel tests: the forms read and write the user's registry (credentials,
	/// share defaults, policy), which the other tests' services write too.
	/// </summary>
	[CollectionDefinition(nameof(UITests), DisableParallelization = true)]
	public class UICollection
	{
	}

	/// <summary>
	/// The add-in's dialogs, built by their factories from the container as the add-in builds them,
	/// against the cloud stand-in on loopback. Each test runs on an STA thread that pumps messages;
	/// forms are shown modelessly and driven through their own handlers, modal windows they open
	/// are driven (or, for message boxes, closed) from a timer.
	/// </summary>
	[Collection(nameof(UITests))]
	public class UITests : IDisposable
	{
		/// <summary>
		/// These are the registry values the forms and services read or write; ClearRegistry sets
		/// each to null so no credential or setting carries from one test into the next.
		/// </summary>
		private static readonly string[] RegistryValues =
		{
			"Host", "Port", "UserID", "PWD", "ShowSetupWizard", "FriendlyName", "DownloadLimit", "ExpireShareAfter",
			"NotifyOnUpload", "NotifyOnDownload", "SecureSharebyDefault", "AttachmentPolicy", "AttachmentLimitInMB",
			"ShowAttachmentNotice", "UseDefaultUploadFolder", "UploadFolder", "UploadRootId",
		};

		private readonly Container _container = new Container();
		private readonly IOutlookService _service;
		private readonly IRegistry _registry;
		private readonly string _dataFolder;
		private readonly string _user = NewUser("ui");
		/// <summary>
		/// AddAccount records every account it makes here, since one test may make more than one,
		/// and Dispose removes them all.
		/// </summary>
		private readonly List<string> _accounts = new List<string>();

		public UITests()
		{
			AssemblyLoader.AutoLoad(_container);
			_service = _container.Resolve<IOutlookService>();
			_registry = _container.Resolve<IRegistry>();
			_dataFolder = StandInDataFolder(_container);
			// Clearing before the test keeps values left by an earlier test or a real installation
			// out of the forms.
			ClearRegistry();
		}

		public void Dispose()
		{
			_container.Dispose();
			ClearRegistry();
			foreach (string user in _accounts)
				RemoveCloudAccount(_dataFolder, user);
		}

		#region Harness

		private void ClearRegistry()
		{
			foreach (string name in RegistryValues)
				_registry.SetValue(name, null);
		}

		/// <summary>
		/// The password is always "pw-" plus the user name, returned so the caller can enter it; a
		/// non-empty code makes login to that account ask for that code.
		/// </summary>
		private string AddAccount(string user, string code = "")
		{
			AddCloudAccount(_dataFolder, user, "pw-" + user, code);
			_accounts.Add(user);
			return "pw-" + user;
		}

		private void LogIn(string host, string user, string password)
		{
			ServiceReply reply = _service.LoginToHost(host, user, password);
			// The failure text carries both the status and the service message.
			Assert.True(reply.Status == ServiceStatus.Success, reply.Status + ": " + reply.Message);
		}

		/// <summary>
		/// The user the service's current token belongs to.
		/// </summary>
		private string LoggedInUser()
		{
			// ServiceToken reads the service's current token; the null-conditional gives null when
			// the user info response has no result.
			return _container.Resolve<ICloud>().GetUserInfoResponse(ServiceToken(_container)).Result?.Workspace.DisplayName;
		}

		/// <summary>
		/// Runs the action while a timer hands the newest modal window to drive on every tick and
		/// closes message boxes (Mono keeps their text in msgbox_text); returns the boxes' texts.
		/// A window still open after 30 s is closed and fails the test.
		/// </summary>
		private static List<string> WithModals(Action action, Action<Form> drive = null)
		{
			var boxes = new List<string>();
			Exception failure = null;
			// One deadline covers every window the action opens, 30 s from the start.
			DateTime end = DateTime.UtcNow.AddSeconds(30);
			// A Windows Forms timer ticks on the UI thread through the message loop, so ticks only
			// run while the action is inside a modal loop, DoEvents or a pumping wait.
			using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
			{
				timer.Tick += (s, e) =>
				{
					// Only modal windows count: forms opened with Show are never driven or closed
					// here, and the newest modal is the one on top.
					Form top = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
					if (top == null)
						return;
					try
					{
						// Only a message box has the msgbox_text field; any other modal window
						// gives null here and is handed to drive.
						object text = top.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(top);
						if (text != null || DateTime.UtcNow > end)
						{
							// A window closed for the deadline is recorded as "timed out: " plus
							// its title, which the check after the loop turns into a test failure.
							boxes.Add(text as string ?? "timed out: " + top.Text);
							top.Close();
						}
						else
							drive?.Invoke(top);
					}
					catch (Exception ex)
					{
						// Only the first error is kept, and the window is closed so its modal loop
						// returns and the action can finish.
						failure = failure ?? ex;
						top.Close();
					}
				};
				timer.Start();
				action();
			}
			// The error is rethrown after the timer is disposed, and ExceptionDispatchInfo keeps
			// its original stack trace.
			if (failure != null)
				ExceptionDispatchInfo.Capture(failure).Throw();
			Assert.DoesNotContain(boxes, b => b.StartsWith("timed out: "));
			return boxes;
		}

		private static T Get<T>(object owner, string field)
		{
			// GetField returns null for a missing name, so a misspelt field name surfaces here as
			// a NullReferenceException.
			return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		/// <summary>
		/// Calls the form's own event handler, as the control it is wired to would.
		/// </summary>
		private static void Click(object owner, string handler)
		{
			// Handlers get a null sender and EventArgs.Empty, so only handlers that ignore their
			// sender can be driven this way.
			owner.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { null, EventArgs.Empty });
		}

		private static Form Show(object form)
		{
			var shown = (Form)form;
			shown.Show();
			// DoEvents lets the form's load and first paint run before the test reads its
			// controls.
			System.Windows.Forms.Application.DoEvents();
			return shown;
		}

		private static void EnterServer(object form, string host, string user, string password)
		{
			// The settings form and the setup wizard both hold the server fields inside a control
			// named setupServerSettingsControl.
			Control control = Get<Control>(form, "setupServerSettingsControl");
			Get<TextBox>(control, "txtHost").Text = host;
			Get<TextBox>(control, "txtUsername").Text = user;
			Get<TextBox>(control, "txtPassword").Text = password;
		}

		#endregion

		[Fact]
		public void SettingsOkWithOtherCredentialsLogsOutAndLogsInToTheNewAccount()
		{
			const string host = "http://localhost:18110";
			string other = _user + "b";
			LogIn(host, _user, AddAccount(_user));
			// The second account exists but is not logged in; the form switches to it.
			string password = AddAccount(other);

			OnStaThread(() =>
			{
				Form form = Show(_container.Resolve<ISettingsFormFactory>().Create());
				// The form opens showing the host of the current login.
				Assert.Equal(host, Get<SetupServerSettingsUserControl>(form, "setupServerSettingsControl").Host);
				EnterServer(form, host, other, "wrong");

				// Other credentials end the old session first, even when they are refused.
				Assert.Equal(Resources.Resources.SettingsForm_ServiceStatus_AuthenticationRequired, Assert.Single(WithModals(() => Click(form, "btnOk_Click"))));
				Assert.True(form.Visible);
				Assert.False(_service.IsConnected);

				// Success opens no modal window, so the handler is called without WithModals; a
				// box here would block the test.
				Get<TextBox>(Get<Control>(form, "setupServerSettingsControl"), "txtPassword").Text = password;
				Click(form, "btnOk_Click");

				Assert.Equal(DialogResult.OK, form.DialogResult);
				Assert.False(form.Visible);
				// The first-run flag is cleared once a connection test with the saved values passes.
				WaitFor(() => _registry.GetValue("ShowSetupWizard") == "0", "the setup wizard flag to be cleared");
			});

			Assert.True(_service.IsConnected);
			Assert.Equal(other, LoggedInUser());
			Assert.Equal(other, _registry.GetValue("UserID"));
			// Passing true to GetValue reads the stored password, which must equal the second
			// account's.
			Assert.Equal(password, _registry.GetValue("PWD", true));
		}

		[Fact]
		public void SettingsOkWithAChangedPasswordAfterACodeChallengeLogsInAgainInsteadOfAskingForTheCode()
		{
			// This account asks for a login code, so a correct password opens the code dialog.
			string password = AddAccount(_user, "141421");

			OnStaThread(() =>
			{
				Form form = Show(_container.Resolve<ISettingsFormFactory>().Create());
				EnterServer(form, "http://localhost:18119", _user, password);
				bool codeAsked = false;
				// Any modal window is taken to be the code dialog: it is marked as asked and
				// closed, which cancels it.
				Action<Form> cancelCode = modal => { codeAsked = true; modal.Close(); };

				// The first OK shows no message box, only the code dialog.
				Assert.Empty(WithModals(() => Click(form, "btnOk_Click"), cancelCode));
				Assert.True(codeAsked);

				// After a wrong password, the first OK is refused by a new login.
				codeAsked = false;
				Get<TextBox>(Get<Control>(form, "setupServerSettingsControl"), "txtPassword").Text = "wrong";
				Assert.Equal(Resources.Resources.SettingsForm_ServiceStatus_AuthenticationRequired, Assert.Single(WithModals(() => Click(form, "btnOk_Click"), cancelCode)));
				// The same new values again: refused by a new login, with no code asked for them.
				Assert.Equal(Resources.Resources.SettingsForm_ServiceStatus_AuthenticationRequired, Assert.Single(WithModals(() => Click(form, "btnOk_Click"), cancelCode)));
				Assert.False(codeAsked);
				Click(form, "btnCancel_Click");
			});
		}

		[Fact]
		public void CredentialsWithoutAHostDifferFromOnesWithAHost()
		{
			var entered = new LoginCredentialsInfo("ann", "pw", "http://localhost:8080/");

			// A host set on one side and null on the other never makes the two equal, whichever
			// side Equals is called on.
			Assert.False(new LoginCredentialsInfo("ann", "pw", null).Equals(entered));
			Assert.False(entered.Equals(new LoginCredentialsInfo("ann", "pw", null)));
			// With both hosts null, user names differ only in case and still compare equal.
			Assert.True(new LoginCredentialsInfo("ann", "pw", null).Equals(new LoginCredentialsInfo("ANN", "pw", null)));
		}

		[Fact]
		public void UpdateContainersGivesNestedContainersTheFontForTheScreensDpi()
		{
			OnStaThread(() =>
			{
				using (var form = new Form())
				{
					// The 20 pt start font proves UpdateContainers overwrote it.
					var inner = new UserControl { Font = new Font(FontFamily.GenericSansSerif, 20f) };
					form.Controls.Add(inner);

					form.UpdateContainers();

					using (Graphics graphics = form.CreateGraphics())
						Assert.Equal(11 * 72f / graphics.DpiX, inner.Font.Size, 2);
				}
			});
		}

		[Fact]
		public void TestCredentialsRefusesAnEmptyFieldAndConnectsWithGoodOnesStoringNothing()
		{
			string password = AddAccount(_user);

			OnStaThread(() =>
			{
				Form form = Show(_container.Resolve<ISettingsFormFactory>().Create());
				Control server = Get<Control>(form, "setupServerSettingsControl");
				// An empty password is entered to test the field check.
				EnterServer(form, "http://localhost:18112", _user, "");

				// The empty field is caught by the error provider, so no message box appears.
				Assert.Empty(WithModals(() => Click(form, "btnTestServerSettings_Click")));
				Assert.Equal("Password cannot be empty", Get<ErrorProvider>(server, "errorProvider").GetError(Get<TextBox>(server, "txtPassword")));

				Get<TextBox>(server, "txtPassword").Text = password;
				List<string> shown = WithModals(() =>
				{
					Click(form, "btnTestServerSettings_Click");
					// The test runs in the background; the cursor returns to default when it ends,
					// and waiting here pumps messages so the timer can close the result box.
					WaitFor(() => form.Cursor == Cursors.Default, "the connection test");
				});

				Assert.Equal(new[] { "Connected successfully" }, shown);
				form.Close();
			});

			// A passed connection test neither logs the service in nor stores the user.
			Assert.False(_service.IsConnected);
			Assert.Null(_registry.GetValue("UserID"));
		}

		[Fact]
		public void SettingsOkStoresShareDefaultsAndAttachmentPolicy()
		{
			LogIn("http://localhost:18113", _user, AddAccount(_user));
			var policy = _container.Resolve<IAttachmentPolicyManager>();
			// Set false first so the true read at the end proves the mode change reset it.
			policy.ShowAttachmentNotice = false;

			OnStaThread(() =>
			{
				Form form = Show(_container.Resolve<ISettingsFormFactory>().Create());
				Control share = Get<Control>(form, "setupShareSettingsControl");
				Get<CheckBox>(share, "cbxDownloadLimit").Checked = true;
				Get<TextBox>(share, "tbxDownloadLimit").Text = "3";
				Get<CheckBox>(share, "cbxNotifyOnDownload").Checked = true;
				Get<CheckBox>(share, "chSecureShare").Checked = true;
				Get<RadioButton>(form, "rbAlways").Checked = true;
				Get<NumericUpDown>(form, "numMB").Value = 25;

				Click(form, "btnOk_Click");

				Assert.Equal(DialogResult.OK, form.DialogResult);
			});

			Assert.Equal("3", _registry.GetValue("DownloadLimit"));
			// Values the form did not change are still written, as "0".
			Assert.Equal("0", _registry.GetValue("ExpireShareAfter"));
			Assert.Equal("1", _registry.GetValue("NotifyOnDownload"));
			Assert.Equal("0", _registry.GetValue("NotifyOnUpload"));
			Assert.Equal("1", _registry.GetValue("SecureSharebyDefault"));
			Assert.Equal(AttachmentPolicyMode.AlwaysCloud, policy.AttachmentPolicy);
			Assert.Equal(25, policy.AttachmentLimitInMB);
			// A changed mode shows the attach notice again.
			Assert.True(policy.ShowAttachmentNotice);
		}

		[Fact]
		public void SettingsBrowseCreatesAFolderThatOkStoresAsUploadFolder()
		{
			LogIn("http://localhost:18114", _user, AddAccount(_user));
			var policy = _container.Resolve<IAttachmentPolicyManager>();

			OnStaThread(() =>
			{
				Form form = Show(_container.Resolve<ISettingsFormFactory>().Create());
				// Unchecking the default makes OK store the browsed folder instead.
				Get<CheckBox>(form, "cbUseDefaultUploadFolder").Checked = false;
				bool createClicked = false;

				WithModals(() => Click(form, "btnBrowse_Click"), modal =>
				{
					// The name dialog opened from the browser is newest on top, so it is driven
					// here first.
					if (modal is IFolderNameDialog)
					{
						Get<TextBox>(modal, "txtFolderName").Text = "Reports";
						Get<Button>(modal, "btnOk").PerformClick();
						return;
					}
					TreeView tree = Get<TreeView>(modal, "tvFolders");
					TreeNode shared = Node(tree.Nodes, "Shared Items");
					// Early ticks see no tree yet; after one click, createClicked stops later
					// ticks on the browser from creating a second folder.
					if (shared == null || createClicked)
						return;
					tree.SelectedNode = shared;
					createClicked = true;
					// Opens the name dialog, which the next ticks drive.
					modal.BeginInvoke(new Action(() => Click(modal, "btnCreateFolder_Click")));
				});

				// The browser has to close by itself once the folder is made; if it stays open,
				// the deadline in WithModals fails the test.
				Assert.Equal("/Shared Items/Reports", Get<Label>(form, "lblDefaultUploadFolder").Text);
				Click(form, "btnOk_Click");
				Assert.Equal(DialogResult.OK, form.DialogResult);
			});

			Assert.True(Directory.Exists(Path.Combine(_dataFolder, "files", _user, "Shared Items", "Reports")));
			Assert.False(policy.UseDefaultUploadFolder);
			Assert.Equal("/Shared Items/Reports", policy.UploadFolder);
			// The expected root id comes from a CloudAccount for the same user.
			Assert.Equal(new CloudAccount { User = _user }.RootId, policy.UploadRootId);
		}

		[Fact]
		public void FolderBrowserOkReturnsTheExpandedSubfolderWithItsRootId()
		{
			LogIn("http://localhost:18115", _user, AddAccount(_user));
			// The subfolder is made directly in the account's folder on disk.
			Directory.CreateDirectory(Path.Combine(_dataFolder, "files", _user, "Projects", "2024"));

			OnStaThread(() =>
			{
				var browser = _container.Resolve<IFolderBrowserFactory>().Create();
				Form form = Show(browser);
				TreeView tree = Get<TreeView>(form, "tvFolders");
				// The tree fills asynchronously, so the test waits until the account's folders
				// appear.
				WaitFor(() => Node(tree.Nodes, "Projects") != null, "the account's folders");

				// Expanding loads the subfolders lazily, hence the second wait.
				Node(tree.Nodes, "Projects").Expand();
				WaitFor(() => Node(Node(tree.Nodes, "Projects").Nodes, "2024") != null, "the folder's subfolders");
				tree.SelectedNode = Node(Node(tree.Nodes, "Projects").Nodes, "2024");
				Click(form, "btnOk_Click");

				Assert.Equal(DialogResult.OK, form.DialogResult);
				Assert.Equal("/Projects/2024", browser.UploadFolder);
				Assert.Equal(new CloudAccount { User = _user }.RootId, browser.UploadRootId);
			});
		}

		[Fact]
		public void AboutShowsFriendlyNameAndVersion()
		{
			_registry.SetValue("FriendlyName", "Files for Outlook");

			OnStaThread(() =>
			{
				Form form = Show(_container.Resolve<ISettingsFormFactory>().Create());

				Assert.Equal("Files for Outlook", Get<Label>(form, "_labelProductName").Text);
				// The label is expected to show the version of the assembly that defines the form.
				Assert.Equal(form.GetType().Assembly.GetName().Version.ToString(), Get<Label>(form, "_labelProductVersion").Text);
				form.Close();
			});
		}

		[Fact]
		public void AuthCodeDialogClearsAWrongCodeAndLogsInWithTheRightOne()
		{
			const string host = "http://localhost:18116";
			string password = AddAccount(_user, "271828");

			OnStaThread(() =>
			{
				// As the settings form opens it: the entered server, not yet stored.
				Form dialog = Show(_container.Resolve<IAuthCodeDialogFactory>().Create(host, _user, password));
				TextBox code = Get<TextBox>(dialog, "txtCode");
				code.Text = "123456";

				// A wrong code shows one box, empties the code field and leaves the dialog open
				// and the service logged out.
				Assert.Equal(Resources.Resources.AuthCodeDialog_Cannot_Validate_Code, Assert.Single(WithModals(() => Click(dialog, "btnOk_Click"))));
				Assert.Equal("", code.Text);
				Assert.True(dialog.Visible);
				Assert.False(_service.IsConnected);

				code.Text = "271828";
				Click(dialog, "btnOk_Click");

				Assert.Equal(DialogResult.OK, dialog.DialogResult);
			});

			Assert.True(_service.IsConnected);
			Assert.Equal(_user, LoggedInUser());
			// The port stored is the one in the host URL.
			Assert.Equal("18116", _registry.GetValue("Port"));
		}

		[Fact]
		public void SetupWizardGoesThroughSignInCodeShareAndPolicyPagesToFinish()
		{
			string password = AddAccount(_user, "161803");
			var policy = _container.Resolve<IAttachmentPolicyManager>();

			OnStaThread(() =>
			{
				Form wizard = Show(_container.Resolve<ISetupWizardFormFactory>().Create());
				TabControl tabs = Get<TabControl>(wizard, "tabControl");
				EnterServer(wizard, "http://localhost:18117", _user, password);

				// Next runs the connection test and login in the background; this account asks for
				// a code, so the wizard moves to the code page.
				Click(wizard, "btnNextTab1_Click");
				WaitFor(() => tabs.SelectedTab == Get<TabPage>(wizard, "tabPageAuthCode"), "the code page");
				Get<TextBox>(wizard, "txtAuthCodePageCode").Text = "161803";
				Click(wizard, "btnAuthCodePageNext_Click");
				// A correct code goes straight on to the share settings page.
				Assert.Same(Get<TabPage>(wizard, "tabPage2"), tabs.SelectedTab);

				Get<CheckBox>(Get<Control>(wizard, "setupShareSettingsControl"), "cbxNotifyOnUpload").Checked = true;
				Click(wizard, "btnNextTab2_Click");
				Assert.Same(Get<TabPage>(wizard, "tabPage3"), tabs.SelectedTab);
				Get<RadioButton>(wizard, "rbAlways").Checked = true;
				Click(wizard, "btnNextTab3_Click");
				Assert.Same(Get<TabPage>(wizard, "tabPage4"), tabs.SelectedTab);

				Click(wizard, "btnFinish_Click");
				Assert.False(wizard.Visible);
			});

			Assert.Equal("0", _registry.GetValue("ShowSetupWizard"));
			Assert.Equal(_user, _registry.GetValue("UserID"));
			Assert.Equal(password, _registry.GetValue("PWD", true));
			Assert.Equal("18117", _registry.GetValue("Port"));
			Assert.Equal("1", _registry.GetValue("NotifyOnUpload"));
			Assert.Equal(AttachmentPolicyMode.AlwaysCloud, policy.AttachmentPolicy);
			Assert.True(policy.UseDefaultUploadFolder);
			// With the default upload folder kept, the stored folder is "/Shared Items".
			Assert.Equal("/Shared Items", policy.UploadFolder);
			Assert.Equal(_user, LoggedInUser());
		}

		[Fact]
		public void SetupWizardStaysOnTheSignInPageWhenTheLoginAfterAPassedTestFails()
		{
			string password = AddAccount(_user);
			// Another program holds the port: the connection test passes, the login cannot serve there.
			var other = new TcpListener(IPAddress.Loopback, 18120);
			other.Start();
			try
			{
				OnStaThread(() =>
				{
					Form wizard = Show(_container.Resolve<ISetupWizardFormFactory>().Create());
					EnterServer(wizard, "http://localhost:18120", _user, password);

					List<string> shown = WithModals(() =>
					{
						Click(wizard, "btnNextTab1_Click");
						WaitFor(() => wizard.Cursor == Cursors.Default, "the connection test and the login");
					});

					// The wizard reports one failure and stays on the sign-in page.
					Assert.Equal(new[] { Resources.Resources.SettingsForm_ServiceStatus_Failure }, shown);
					Assert.Same(Get<TabPage>(wizard, "tabPage1"), Get<TabControl>(wizard, "tabControl").SelectedTab);
					wizard.Close();
				});
			}
			finally
			{
				// The listener is stopped even when the test fails, so the port is freed.
				other.Stop();
			}
			Assert.False(_service.IsConnected);
		}

		[Fact]
		public void CloudBrowserReturnsTheFilesPickedAfterClearSelectedFromAccountAndThisPC()
		{
			// Short-lived tokens: a request after the expiry refreshes the token on a worker thread.
			File.WriteAllText(Path.Combine(_dataFolder, "settings.txt"), "TokenLifetimeSeconds=2\n");
			LogIn("http://localhost:18118", _user, AddAccount(_user));
			string root = Path.Combine(_dataFolder, "files", _user);
			File.WriteAllText(Path.Combine(root, "report.txt"), "report");
			Directory.CreateDirectory(Path.Combine(root, "Projects"));
			string local = Path.Combine(Path.GetTempPath(), "ui-" + _user);
			// The local folder sits under the temporary folder so the This PC tree can reach it.
			Directory.CreateDirectory(local);
			File.WriteAllText(Path.Combine(local, "notes.txt"), "notes");

			try
			{
				OnStaThread(() =>
				{
					var browser = _container.Resolve<ICloudBrowserFormFactory>().Create();
					Form form = Show(browser);
					TreeView tree = Get<TreeView>(form, "multiSelectTreeview");
					Button attach = Get<Button>(form, "buttonAttach");
					WaitFor(() => Node(tree.Nodes, "report.txt") != null, "the account tree");
					// The share default changes only after the form has loaded, so the check box
					// can only become checked through the token refresh.
					_registry.SetValue("SecureSharebyDefault", "1");
					// Sleeping 2.5 s outlasts the 2 s token lifetime, so the next request must
					// refresh.
					Thread.Sleep(2500);

					Node(tree.Nodes, "report.txt").Checked = true;
					Node(tree.Nodes, "Projects").Checked = true;
					WaitFor(() => attach.Enabled, "the picked items to load");
					// The token refresh re-reads the share defaults.
					WaitFor(() => Get<CheckBox>(Get<Control>(form, "setupShareSettingsControl"), "chSecureShare").Checked, "the refresh to update the share settings");
					// Clear empties the selection, disables Attach and reloads the tree, whose
					// nodes then come back unchecked.
					Click(form, "ButtonClear_Click");
					Assert.False(attach.Enabled);
					WaitFor(() => Node(tree.Nodes, "report.txt") != null, "the account tree to reload");
					Assert.DoesNotContain(tree.Nodes.Cast<TreeNode>(), n => n.Checked);

					// This PC: down from the drive holding the folder.
					TreeNode node = Node(tree.Nodes, "This PC").Nodes.Cast<TreeNode>()
						.Where(d => (local + "/").StartsWith(((INodeRepresentation)d.Tag).Path)).OrderBy(d => d.Text.Length).Last();
					// The path below the drive is walked one name at a time, ending at notes.txt;
					// a drive "/" and folder /tmp/ui-x give tmp, ui-x, notes.txt. Each node is
					// expanded and its lazy children waited for.
					foreach (string name in local.Substring(((INodeRepresentation)node.Tag).Path.Length).Split('/').Where(s => s != "").Concat(new[] { "notes.txt" }))
					{
						TreeNode parent = node;
						parent.Expand();
						WaitFor(() => Node(parent.Nodes, name) != null, name + " in " + parent.Text);
						node = Node(parent.Nodes, name);
					}
					node.Checked = true;
					Node(tree.Nodes, "report.txt").Checked = true;
					WaitFor(() => attach.Enabled, "the picked items to load");
					Click(form, "ButtonAttach_Click");

					Assert.Equal(DialogResult.OK, form.DialogResult);
					// Local and cloud picks both come back as keys of SelectedNodes.
					Assert.Equal(new[] { "notes.txt", "report.txt" }, browser.SelectedNodes.Keys.Select(n => n.DisplayName).OrderBy(n => n));
					INodeRepresentation picked = browser.SelectedNodes.Keys.Single(n => n.DisplayName == "notes.txt");
					Assert.Equal(NodeRepresentationType.LocalFile, picked.Type);
					Assert.Equal(Path.Combine(local, "notes.txt"), picked.Path);
					Assert.Equal(NodeRepresentationType.File, browser.SelectedNodes.Keys.Single(n => n.DisplayName == "report.txt").Type);
				});
			}
			finally
			{
				Directory.Delete(local, true);
				File.Delete(Path.Combine(_dataFolder, "settings.txt"));
			}
		}

		[Fact]
		public void AttachmentNoticeAnswersYesWithDontShowAgainOrNo()
		{
			OnStaThread(() =>
			{
				var factory = _container.Resolve<IAttachmentNoticeDialogFactory>();
				using (IAttachmentNoticeDialog notice = factory.Create())
				{
					DialogResult answer = DialogResult.None;
					// The modal is driven on its first tick: the check box is ticked, then Yes is
					// clicked.
					WithModals(() => answer = notice.ShowCustomDialog(), modal =>
					{
						Get<CheckBox>(modal, "chDontShow").Checked = true;
						Get<Button>(modal, "btnYes").PerformClick();
					});
					Assert.Equal(DialogResult.Yes, answer);
					Assert.True(notice.DontShowAgain);
				}
				using (IAttachmentNoticeDialog notice = factory.Create())
				{
					DialogResult answer = DialogResult.None;
					WithModals(() => answer = notice.ShowCustomDialog(), modal => Get<Button>(modal, "btnNo").PerformClick());
					Assert.Equal(DialogResult.No, answer);
					// Answering No leaves DontShowAgain false.
					Assert.False(notice.DontShowAgain);
				}
			});
		}

		[Fact]
		public void SecureSharePermissionsAreEditedInPlaceAndCancelRestoresThem()
		{
			var recipients = new List<RecipientSharePermissions>
			{
				new RecipientSharePermissions("ann@example.com"),
				new RecipientSharePermissions("bob@example.com") { CanUpload = false },
			};

			OnStaThread(() =>
			{
				Form wizard = Show(_container.Resolve<ISecureSharePermissionsWizardFactory>().Create(recipients));
				DataGridView grid = Get<DataGridView>(wizard, "dgvRecipients");
				// Rows follow the list's order.
				Assert.Equal(new[] { "ann@example.com", "bob@example.com" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["colRecipient"].Value));

				// A click on bob's "Can delete" box, then focus leaves the grid: Mono commits a check box
				// cell only then (it raises no CurrentCellDirtyStateChanged, which .NET commits on).
				grid.CurrentCell = grid.Rows[1].Cells["colCanDelete"];
				grid.BeginEdit(false);
				((IDataGridViewEditingCell)grid.CurrentCell).EditingCellFormattedValue = false;
				grid.EndEdit();

				// The edit is written straight into the caller's list object.
				Assert.False(recipients[1].CanDelete);
				Get<Button>(wizard, "btnCancel").PerformClick();
				Assert.Equal(DialogResult.Cancel, wizard.DialogResult);
			});

			// After Cancel, both recipients hold their original values again: CanUpload true and
			// false, CanDelete true for both.
			Assert.Equal(new[] { true, false }, recipients.Select(r => r.CanUpload));
			Assert.Equal(new[] { true, true }, recipients.Select(r => r.CanDelete));
		}
	}
}
