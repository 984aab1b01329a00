/*
 * End-to-end tests of the add-in's Connecter. Each test opens an OutlookSession, which holds an
 * in-memory Outlook Application and an AddInHost that connects the add-in and builds the compose
 * ribbon into a Panel. The session logs in with the credentials the constructor writes to the
 * registry, then drives ribbon callbacks, item events and modal dialogs, and checks attachments,
 * folders and stored settings. OnStaThread installs a per-thread ThreadContext, so posted work
 * returns to the test thread. WaitFor polls for asynchronous results, and ClosingMessageBoxes
 * closes or drives modal forms from a timer. The constructor and Dispose share the registry keys
 * and the cloud account named by _user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;
using OutlookStandIn;
using SolroZo.Common.Implementations;
using SolroZo.Injection;
using SolroZo.Model.ValueObjects;
using SolroZo.Outlook.AddIn;
using SolroZo.Outlook.AddIn.Utils;
using SolroZo.Outlook.Model.Services;
using SolroZo.Outlook.Service;
using SolroZo.Outlook.Service.Extensions;
using SolroZo.Outlook.Service.Representation;
using SolroZo.Outlook.Service.Responses;
using SolroZo.Outlook.UI.Interfaces;
using Xunit;
using static SolroZo.Outlook.Tests.TestSupport;
using OL = Microsoft.Office.Interop.Outlook;

namespace SolroZo.Outlook.Tests
{
	/// <summary>
	/// The add-in's jobs through the Connecter, driven as Outlook drives it: the Outlook stand-in's
	/// object model and add-in host (OnConnection, OnStartupComplete, ribbon callbacks, item
	/// events), with stored credentials for an account of the cloud stand-in on loopback. Each test
	/// runs on an STA thread that pumps messages, as Outlook's main thread does; message boxes are
	/// closed from a timer.
	/// </summary>
	public class ConnecterTests : IDisposable
	{
		/// <summary>
		/// Written to the registry as Host and Port; the send test expects links in the sent body
		/// to start with ServerHost:ServerPort/.
		/// </summary>
		private const string ServerHost = "http://localhost";
		private const int ServerPort = 18097;
		/// <summary>
		/// 1024 × 1024 bytes. A 2 * MB file exceeds the AttachmentLimitInMB of "1" set below; the
		/// 100- and 1000-byte files stay under it.
		/// </summary>
		private const int MB = 1048576;

		/// <summary>
		/// Data directory of the local cloud: AddCloudAccount registers accounts here,
		/// files/&lt;user&gt; holds the user's files and settings.txt is read by the token test.
		/// </summary>
		private static readonly string CloudDataFolder = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolroZo", "CloudStandIn");

		/// <summary>
		/// Settings store the constructor fills and Dispose clears; the AttachFile test also reads
		/// back values the add-in wrote into it.
		/// </summary>
		private readonly Registry _registry = new Registry(new AddInConfigurationProvider(new SolroZo.Common.Implementations.Directory()));
		/// <summary>
		/// One name serves as the cloud account, the stored UserID and the folder name under files
		/// in the cloud data.
		/// </summary>
		private readonly string _user = NewUser("c");
		/// <summary>
		/// The "N" Guid format has no hyphens; the folder holds the pickup directory and the test
		/// files, and Dispose deletes it recursively.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "connecter-" + Guid.NewGuid().ToString("N"));

		public ConnecterTests()
		{
			// CreateDirectory does nothing when the folder exists, so every test can run this.
			System.IO.Directory.CreateDirectory(CloudDataFolder);
			// The password matches the PWD value stored below, so the start-up login succeeds.
			AddCloudAccount(CloudDataFolder, _user, "pw");
			System.IO.Directory.CreateDirectory(_folder);

			_registry.SetValue("ShowSetupWizard", "0");
			_registry.SetValue("Host", ServerHost);
			_registry.SetValue("Port", ServerPort.ToString());
			_registry.SetValue("UserID", _user);
			_registry.SetValue("PWD", "pw", true);
			// Attachments over 1 MB become links, uploaded to the default folder.
			_registry.SetValue("AttachmentPolicy", "1");
			// With a limit of 1 the 2 * MB files turn into links while the small files stay
			// regular attachments.
			_registry.SetValue("AttachmentLimitInMB", "1");
			// Setting null clears a value, as Dispose does, so earlier runs leave no upload target
			// behind.
			_registry.SetValue("UseDefaultUploadFolder", null);
			_registry.SetValue("UploadFolder", null);
			_registry.SetValue("UploadRootId", null);
		}

		public void Dispose()
		{
			// Includes ShowAttachmentNotice and NativeClipDisabled, which the add-in itself writes
			// during the AttachFile test.
			foreach (string name in new[] { "ShowSetupWizard", "Host", "Port", "UserID", "PWD", "AttachmentPolicy", "AttachmentLimitInMB", "ShowAttachmentNotice", "NativeClipDisabled" })
				_registry.SetValue(name, null);
			RemoveCloudAccount(CloudDataFolder, _user);
			System.IO.Directory.Delete(_folder, true);
		}

		#region Harness

		/// <summary>
		/// Outlook with the add-in connected through the stand-in host, and the compose ribbon
		/// loaded into a window as Office loads it at start-up.
		/// </summary>
		private sealed class OutlookSession : IDisposable
		{
			public readonly OutlookStandIn.Application Application;
			public readonly AddInHost Host;
			private readonly Panel _window = new Panel();
			private readonly Ribbon _ribbon;

			public OutlookSession(string pickup, string version = "16.0.0.0")
			{
				Application = new OutlookStandIn.Application("Tester", "tester@localhost", pickup) { Version = version };
				// Anything the host reports is turned into a test failure, since the exception
				// propagates from the callback.
				Host = new AddInHost(Application) { Report = message => throw new Xunit.Sdk.XunitException(message) };
				Host.Connect();
				// Reading Handle creates the Panel's native window, so the Explorer has a real
				// window handle before the ribbon is built.
				Application.Explorer.Handle = _window.Handle;
				// GetRibbon can return null, as it does for old Outlook versions, so then no
				// groups are built and RibbonItem must not be used.
				_ribbon = Host.GetRibbon("Microsoft.Outlook.Mail.Compose");
				if (_ribbon != null)
					_window.Controls.AddRange(_ribbon.BuildGroups(_window, null).ToArray());
			}

			/// <summary>
			/// Returns null when no item with that id was built in this window.
			/// </summary>
			public ToolStripItem RibbonItem(string id) => _ribbon.Find(_window, id);

			/// <summary>
			/// Outlook's start-up completes; the add-in logs in with the stored credentials and
			/// invalidates the ribbon, which enables the attach button.
			/// </summary>
			public void StartUpAndLogIn()
			{
				Host.StartupComplete();
				WaitFor(() => RibbonItem("attachButton").Enabled, "the login to enable the attach button");
			}

			public void Call(string callback, string controlId, object context)
			{
				// The mail passed as context becomes the RibbonControl's Context, which is how the
				// add-in finds the compose item; the tag is null.
				Host.Call(callback, new object[] { new RibbonControl(controlId, context, null) });
			}

			public MailItem Compose(string subject)
			{
				var mail = (MailItem)Application.CreateItem(OL.OlItemType.olMailItem);
				mail.Subject = subject;
				mail.Display();
				return mail;
			}

			public void Dispose()
			{
				// After a Quit the add-in is already disconnected, so Shutdown runs only while it
				// is still connected.
				if (Host.Registration.Connect)
					Host.Shutdown();
				((IDisposable)Host.AddIn).Dispose();
				_window.Dispose();
			}
		}

		/// <summary>
		/// Mono's WindowsFormsSynchronizationContext posts to the thread that created the first one
		/// in the process (and every new control installs it), so while these tests run each test
		/// thread has a context that posts to itself instead.
		/// </summary>
		private sealed class ThreadContext : SynchronizationContext
		{
			private readonly Control _control = new Control();

			public ThreadContext()
			{
				// Forces the native window to be created on this thread; BeginInvoke and Invoke
				// need a handle and marshal to the thread that created it.
				IntPtr handle = _control.Handle;
			}

			/// <summary>
			/// Post is asynchronous and Send blocks; both run the callback on the thread that
			/// created _control.
			/// </summary>
			public override void Post(SendOrPostCallback d, object state) => _control.BeginInvoke(d, state);

			public override void Send(SendOrPostCallback d, object state) => _control.Invoke(d, state);
		}

		/// <summary>
		/// The shared STA thread, with the thread's own synchronization context installed.
		/// </summary>
		private static void OnStaThread(Action body)
		{
			TestSupport.OnStaThread(() =>
			{
				// Stops newly created controls from replacing the context set below; the finally
				// block restores the default for other code.
				WindowsFormsSynchronizationContext.AutoInstall = false;
				try
				{
					SynchronizationContext.SetSynchronizationContext(new ThreadContext());
					body();
				}
				finally
				{
					WindowsFormsSynchronizationContext.AutoInstall = true;
				}
			});
		}

		/// <summary>
		/// Runs the action while a timer closes every modal message box it opens and hands any
		/// other modal form to drive on each tick (closed when there is no driver, when the driver
		/// throws, which fails the test, or after 30 s); returns "caption: text" of each form closed
		/// (Mono's message box keeps its text in msgbox_text).
		/// </summary>
		private static List<string> ClosingMessageBoxes(Action action, Action<Form> drive = null)
		{
			var shown = new List<string>();
			Exception failure = null;
			// Deadline after which forms are closed instead of driven, so a driver that never
			// finishes cannot hang the test.
			DateTime end = DateTime.UtcNow.AddSeconds(30);
			// A Windows Forms timer ticks only while this thread pumps messages, for example
			// inside a modal dialog's loop or WaitFor.
			using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
			{
				timer.Tick += (s, e) =>
				{
					// Snapshot with ToList, because closing a form changes OpenForms during the
					// loop.
					foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
					{
						// Null for any form that is not a message box, which marks it as a form to
						// drive.
						object text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form);
						try
						{
							if (text == null && drive != null && DateTime.UtcNow < end)
							{
								drive(form);
								// Driven forms are neither recorded nor closed; the driver closes
								// them or waits for a later tick.
								continue;
							}
						}
						catch (Exception ex)
						{
							// Only the first failure is kept; the failing form then falls through
							// and is closed so the action can return.
							failure = failure ?? ex;
						}
						shown.Add(form.Text + ": " + text);
						form.Close();
					}
				};
				timer.Start();
				action();
			}
			// Rethrown with its original stack trace once the action has returned and the timer is
			// disposed.
			if (failure != null)
				ExceptionDispatchInfo.Capture(failure).Throw();
			return shown;
		}

		/// <summary>
		/// Searches all nested controls; Single throws if the name matches none or more than one.
		/// </summary>
		private static T Child<T>(Control owner, string name) where T : Control => (T)owner.Controls.Find(name, true).Single();

		private string NewFile(string name, int size)
		{
			// Each file gets its own Guid folder, so the same file name can be reused within a
			// test.
			string path = Path.Combine(_folder, Guid.NewGuid().ToString("N"), name);
			System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));
			// Bytes count 0 to 255 and wrap; for example, a size of 300 gives 0..255 then 0..43.
			File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
			return path;
		}

		private static Attachment[] AttachmentsOf(MailItem mail) => mail.Attachments.Cast<Attachment>().ToArray();

		private static bool IsLocalLink(Attachment attachment) => attachment.IsLocalAttachment(null);

		#endregion

		[Fact]
		public void StartupAutoLoginEnablesTheComposeRibbon()
		{
			OnStaThread(() =>
			{
				using (var outlook = new OutlookSession(Path.Combine(_folder, "pickup")))
				{
					ToolStripItem attach = outlook.RibbonItem("attachButton");
					// Before login the attach button and its menu are disabled and show the
					// disabled tooltip.
					Assert.False(attach.Enabled);
					Assert.False(outlook.RibbonItem("attachButtonAndMenu").Enabled);
					Assert.Equal(Resources.Resources.AttachButtonDisabled_ToolTip, attach.ToolTipText);

					outlook.StartUpAndLogIn();

					Assert.True(outlook.RibbonItem("attachButtonAndMenu").Enabled);
					Assert.Equal(string.Format(Resources.Resources.AttachButton_ToolTip, "SolroZo"), attach.ToolTipText);
				}
			});
		}

		[Fact]
		public void ConvertTurnsRegularAttachmentsIntoLinksAndSaysWhenNothingIsLeft()
		{
			OnStaThread(() =>
			{
				using (var outlook = new OutlookSession(Path.Combine(_folder, "pickup")))
				{
					outlook.StartUpAndLogIn();
					MailItem mail = outlook.Compose("Convert me");
					// 100 bytes is under the 1 MB limit, so the policy leaves it as a regular
					// attachment until it is converted.
					mail.Attachments.Add(NewFile("notes.txt", 100));

					outlook.Call("comEventHandler_attachButtonMenuItem_convertToSolroZo_Action",
						"attachButtonMenuItem_convertToSolroZo", mail);

					Attachment link = Assert.Single(AttachmentsOf(mail));
					Assert.Equal("notes.txt (Share Link)", link.DisplayName);
					Assert.True(IsLocalLink(link));

					// The second conversion finds only a link, shows the information box and
					// leaves the same attachment object in place.
					List<string> shown = ClosingMessageBoxes(() => outlook.Call(
						"comEventHandler_attachButtonMenuItem_convertToSolroZo_Action", "attachButtonMenuItem_convertToSolroZo", mail));

					Assert.Equal(new[] { "Information: There is nothing to convert." }, shown);
					Assert.Same(link, Assert.Single(AttachmentsOf(mail)));
				}
			});
		}

		[Fact]
		public void PolicyTurnsLargeAttachmentsIntoLinksAndRefusesExcludedTypes()
		{
			OnStaThread(() =>
			{
				using (var outlook = new OutlookSession(Path.Combine(_folder, "pickup")))
				{
					outlook.StartUpAndLogIn();
					MailItem mail = outlook.Compose("Policy");

					// 1000 bytes stays regular; the 2 MB file is replaced by a link as it is
					// added.
					mail.Attachments.Add(NewFile("small.txt", 1000));
					mail.Attachments.Add(NewFile("large.bin", 2 * MB));

					Attachment[] attachments = AttachmentsOf(mail);
					Assert.Equal(new[] { "small.txt", "large.bin (Share Link)" }, attachments.Select(a => a.DisplayName));
					Assert.Equal(new[] { false, true }, attachments.Select(IsLocalLink));

					// An .exe over the limit is refused as a link, and the add-in shows the policy
					// message.
					List<string> shown = ClosingMessageBoxes(() => mail.Attachments.Add(NewFile("setup.exe", 2 * MB)));

					Assert.Equal("Attachment is not allowed by policy: Attachments of filetype '.exe' is not allowed by SolroZo policy", Assert.Single(shown));
					// The refused file remains as a regular third attachment.
					Assert.False(IsLocalLink(AttachmentsOf(mail).Last()));
					Assert.Equal(3, mail.Attachments.Count);
				}
			});
		}

		[Fact]
		public void SendWithLinksSendsAProcessedCopyAndRemovesTheDummy()
		{
			string pickup = Path.Combine(_folder, "pickup");
			OnStaThread(() =>
			{
				using (var outlook = new OutlookSession(pickup))
				{
					outlook.StartUpAndLogIn();
					MailItem mail = outlook.Compose("Report with link");
					mail.Recipients.Add("Reader <reader@example.com>");
					mail.HTMLBody = "<html><body><p>Here it is.</p></body></html>";
					mail.Attachments.Add(NewFile("report.pdf", 2 * MB));
					// The 2 MB report became a link, so sending must go through the add-in's
					// processed copy.
					Assert.True(IsLocalLink(Assert.Single(AttachmentsOf(mail))));

					mail.Send();

					var folders = outlook.Application.DefaultStore;
					Folder sent = folders.GetDefaultFolder(OL.OlDefaultFolders.olFolderSentMail);
					Folder drafts = folders.GetDefaultFolder(OL.OlDefaultFolders.olFolderDrafts);
					Folder deleted = folders.GetDefaultFolder(OL.OlDefaultFolders.olFolderDeletedItems);

					WaitFor(() => sent.Mails.Any(), "the copy to be sent");
					MailItem copy = Assert.Single(sent.Mails);
					Assert.NotSame(mail, copy);
					// The copy carries no attachments; the link is in its HTML body next to the
					// original text.
					Assert.Empty(AttachmentsOf(copy));
					Assert.Contains(ServerHost + ":" + ServerPort + "/", copy.HTMLBody);
					Assert.Contains("Here it is.", copy.HTMLBody);

					// The original (the dummy) is cleaned from Drafts and Deleted Items after a pause.
					WaitFor(() => !drafts.Mails.Any() && !deleted.Mails.Any(), "the dummy to be removed");
				}
			});

			// Read after the session is disposed; exactly one .eml must be in pickup.
			string eml = File.ReadAllText(System.IO.Directory.GetFiles(pickup, "*.eml").Single());
			Assert.Contains("Subject: Report with link", eml);
			Assert.Contains("reader@example.com", eml);
		}

		[Fact]
		public void QuitUnhooksTheMailsAndLeavesTheAddInInactive()
		{
			OnStaThread(() =>
			{
				using (var outlook = new OutlookSession(Path.Combine(_folder, "pickup")))
				{
					outlook.StartUpAndLogIn();
					MailItem mail = outlook.Compose("Still open at quit");

					outlook.Application.RaiseQuit();

					// After Quit the add-in no longer reacts, so a 2 MB file stays a regular
					// attachment.
					mail.Attachments.Add(NewFile("large.bin", 2 * MB));
					Assert.Equal("large.bin", Assert.Single(AttachmentsOf(mail)).DisplayName);
					// An inactive add-in returns an empty customUI.
					Assert.Equal(string.Empty, ((IRibbonExtensibility)outlook.Host.AddIn).GetCustomUI("Microsoft.Outlook.Mail.Compose"));
				}
				// Disposing the session runs Outlook's OnBeginShutdown and OnDisconnection after
				// the Quit, then the final release: each finds the add-in already disconnected.
			});
		}

		[Fact]
		public void OutlookBefore2010LeavesTheAddInInactive()
		{
			OnStaThread(() =>
			{
				using (var outlook = new OutlookSession(Path.Combine(_folder, "pickup"), "12.0.6423.1000"))
				{
					// The start-up is completed without waiting for a login, since no ribbon
					// exists to enable.
					outlook.Host.StartupComplete();

					Assert.Null(outlook.Host.GetRibbon("Microsoft.Outlook.Explorer"));
					Assert.Null(outlook.Host.GetRibbon("Microsoft.Outlook.Mail.Compose"));
				}
			});
		}

		[Fact]
		public void AttachButtonAttachesTheCloudAndLocalFilesPickedInTheBrowserAsLinksKeepingTheLocalFile()
		{
			// Created before the STA thread starts; the browser's tree must reach this exact path.
			string local = NewFile("notes.txt", 100);
			OnStaThread(() =>
			{
				using (var outlook = new OutlookSession(Path.Combine(_folder, "pickup")))
				{
					outlook.StartUpAndLogIn();
					// Placing the file in the user's cloud folder after login makes report.txt
					// appear at the browser's root.
					File.WriteAllText(Path.Combine(CloudDataFolder, "files", _user, "report.txt"), "report");
					MailItem mail = outlook.Compose("From the cloud");
					// Remembers expanded nodes, so a node that loads its children later is
					// expanded once and only looked up again on later ticks.
					var expanded = new HashSet<TreeNode>();

					// The browser's menu item calls the same HandleBrowserAttach as the button.
					List<string> shown = ClosingMessageBoxes(() => ((ToolStripSplitButton)outlook.RibbonItem("attachButton")).PerformButtonClick(), browser =>
					{
						TreeView tree = Child<TreeView>(browser, "multiSelectTreeview");
						Button attach = Child<Button>(browser, "buttonAttach");
						TreeNode report = Node(tree.Nodes, "report.txt");
						if (report == null)
							return;
						if (!report.Checked)
						{
							report.Checked = true;
							return;
						}
						// The cloud file's details load before Attach is enabled; then This PC, one
						// folder a tick, down from the drive holding the local file.
						if (!attach.Enabled)
							return;
						// Of the This PC drives whose path prefixes the local file, takes the one
						// with the longest label.
						TreeNode node = Node(tree.Nodes, "This PC").Nodes.Cast<TreeNode>()
							.Where(d => local.StartsWith(((INodeRepresentation)d.Tag).Path.TrimEnd('/') + "/")).OrderBy(d => d.Text.Length).Last();
						// The rest of the path, split into folder names and finally the file name,
						// walked one node a tick.
						foreach (string name in local.Substring(((INodeRepresentation)node.Tag).Path.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
						{
							if (expanded.Add(node))
								node.Expand();
							node = Node(node.Nodes, name);
							// The children have not loaded yet; the next tick resumes from the top
							// with the expanded nodes left as they are.
							if (node == null)
								return;
						}
						node.Checked = true;
						attach.PerformClick();
					});

					Assert.Empty(shown);
					Attachment[] links = AttachmentsOf(mail).OrderBy(a => a.DisplayName).ToArray();
					Assert.Equal(new[] { "notes.txt (Share Link)", "report.txt (Share Link)" }, links.Select(a => a.DisplayName));
					Assert.True(IsLocalLink(links[0]));
					// The local link keeps the original path and does not delete the source, which
					// still exists afterwards.
					Assert.Equal(local, links[0].GetFilePath(null));
					Assert.False(links[0].GetDeleteSource(null));
					Assert.True(links[1].IsSolroZo(null));
					Assert.True(File.Exists(local));
				}
			});
		}

		[Fact]
		public void AttachFileNoticeYesAndDontShowAgainOpensTheBrowserAndTheStoredChoiceSkipsTheNotice()
		{
			OnStaThread(() =>
			{
				using (var outlook = new OutlookSession(Path.Combine(_folder, "pickup")))
				{
					outlook.StartUpAndLogIn();
					MailItem mail = outlook.Compose("Attach File");
					Ribbon ribbon = outlook.Host.GetRibbon("Microsoft.Outlook.Mail.Compose");
					var opened = new List<string>();
					bool native = true;
					Action<Form> answer = modal =>
					{
						// Records each modal's name once per appearance, in the order the modals
						// open.
						if (opened.LastOrDefault() != modal.Name)
							opened.Add(modal.Name);
						if (modal is IAttachmentNoticeDialog)
						{
							Child<CheckBox>(modal, "chDontShow").Checked = true;
							Child<Button>(modal, "btnYes").PerformClick();
						}
						else
							modal.Close();
					};

					// RunCommand returns false when the add-in sets cancelDefault, so Outlook's
					// own Attach File does not run.
					Assert.Empty(ClosingMessageBoxes(() => native = ribbon.RunCommand("AttachFile", mail), answer));

					Assert.False(native);
					Assert.Equal(new[] { "AttachmentNoticeDialog", "CloudBrowserForm" }, opened);
					// The choice is stored: the notice is turned off, NativeClipDisabled is "1"
					// and AttachmentPolicy changes from "1" to "2".
					Assert.Equal(new[] { "0", "1", "2" }, new[] { "ShowAttachmentNotice", "NativeClipDisabled", "AttachmentPolicy" }.Select(n => _registry.GetValue(n)));

					opened.Clear();
					native = true;
					// The stored choice skips the notice and opens the browser directly.
					Assert.Empty(ClosingMessageBoxes(() => native = ribbon.RunCommand("AttachFile", mail), answer));

					Assert.False(native);
					Assert.Equal(new[] { "CloudBrowserForm" }, opened);
					// The browser was closed without a pick, so nothing was attached.
					Assert.Empty(AttachmentsOf(mail));
				}
			});
		}

		[Fact]
		public void AnExpiredTokenMakesConnecterLogInAgainWithTheCodeAndTheRequestCarriesOnUnderThatLogin()
		{
			string settings = Path.Combine(CloudDataFolder, "settings.txt");
			// The settings file is restored afterwards, so a 3-second token lifetime applies only
			// around this login.
			string saved = File.Exists(settings) ? File.ReadAllText(settings) : null;
			OnStaThread(() =>
			{
				using (var outlook = new OutlookSession(Path.Combine(_folder, "pickup")))
				{
					try
					{
						File.WriteAllText(settings, "TokenLifetimeSeconds=3\n");
						outlook.StartUpAndLogIn();
					}
					finally
					{
						if (saved == null)
							File.Delete(settings);
						else
							File.WriteAllText(settings, saved);
					}
					// From here the account asks for a second factor.
					RemoveCloudAccount(CloudDataFolder, _user);
					// The account is recreated with a second-factor code, so a login without the
					// code fails from here on.
					AddCloudAccount(CloudDataFolder, _user, "pw", "654321");
					// The add-in's container, read by reflection, gives the same ICloud and
					// IOutlookService instances the add-in uses.
					var container = (Container)typeof(Connecter).GetField("_injector", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(outlook.Host.AddIn);
					var cloud = container.Resolve<ICloud>();
					IToken expired = ServiceToken(container);
					WaitFor(() => !cloud.IsTokenValid(expired), "the token to expire");

					// The cloud browser's request meets the expiry; Connecter.Login asks for the code.
					ServiceReply<INodeRepresentation> root = null;
					var dialogs = new List<Form>();
					Assert.Empty(ClosingMessageBoxes(() =>
					{
						container.Resolve<IOutlookService>().GetRepresentationAsync(true, reply => root = reply);
						// WaitFor pumps messages, so the timer can drive the code dialog while the
						// request waits for its login.
						WaitFor(() => root != null, "the cloud browser's root");
					}, modal =>
					{
						if (!dialogs.Contains(modal))
							dialogs.Add(modal);
						Child<TextBox>(modal, "txtCode").Text = "654321";
						Child<Button>(modal, "btnOk").PerformClick();
					}));

					// One login, the dialog's: an AutoLogin without the code could not have succeeded.
					Assert.IsAssignableFrom<IAuthCodeDialog>(Assert.Single(dialogs));
					Assert.Equal(ServiceStatus.Success, root.Status);
					Assert.Contains(root.Result.Children.List, n => n.DisplayName == "Shared Items");
					IToken renewed = ServiceToken(container);
					// A different token value shows the request got a fresh login rather than
					// reusing the expired token.
					Assert.NotEqual(expired.Value, renewed.Value);
					// A new login: had Connecter answered false, the cloud would have refreshed the old token.
					Assert.False(cloud.IsTokenValid(expired));
					Assert.Equal(_user, cloud.GetUserInfoResponse(renewed).Result.Workspace.DisplayName);
				}
			});
		}
	}
}
