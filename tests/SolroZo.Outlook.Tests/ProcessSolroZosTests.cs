/*
 * Runs the mail send processing end to end against a loopback host, once per scenario. Each test
 * logs in with a fresh cloud account and attaches cloud nodes or local files to an
 * OutlookStandIn.MailItem through CloudAttach or LocalAttach. It then runs ProcessSolroZos, or
 * ProcessSolroZosAsync with a reply callback, and checks the body, the attachments left, and the
 * outbox and share files written under the data folder. Where links result, it also fetches them
 * over HTTP. The account's content is the folder files/<user> under the data folder, which the
 * tests write to directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SolroZo.Injection;
using SolroZo.Outlook.Service;
using SolroZo.Outlook.Service.Extensions;
using SolroZo.Outlook.Service.Representation;
using SolroZo.Outlook.Service.Responses;
using Xunit;
using static SolroZo.Outlook.Tests.TestSupport;
using OL = Microsoft.Office.Interop.Outlook;

namespace SolroZo.Outlook.Tests
{
	/// <summary>
	/// The send pipeline's processing of a mail copy (OutlookService.ProcessSolroZos): local
	/// uploads, share links, the body, secure shares and the "Please re-attach" failure, through
	/// OutlookService composed as the add-in composes it, against the cloud stand-in on loopback
	/// and a stand-in MailItem. Each test has its own account and port.
	/// </summary>
	public class ProcessSolroZosTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new class instance per test, so each test gets its own container and with
		/// it its own service and login state.
		/// </summary>
		private readonly Container _container = new Container();
		private readonly IOutlookService _service;
		private readonly string _dataFolder;
		private readonly string _user = NewUser("p");
		/// <summary>
		/// The "N" format makes the Guid 32 hex digits with no hyphens, so the folder name is
		/// unique per test; Dispose deletes it with everything in it.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "process-" + Guid.NewGuid().ToString("N"));

		public ProcessSolroZosTests()
		{
			// AutoLoad must register the components before anything is resolved from the
			// container.
			AssemblyLoader.AutoLoad(_container);
			_service = _container.Resolve<IOutlookService>();
			_dataFolder = StandInDataFolder(_container);
			Directory.CreateDirectory(_folder);
			// The account's password is "pw", which every LoginToHost call in these tests passes.
			AddCloudAccount(_dataFolder, _user, "pw");
		}

		public void Dispose()
		{
			// The container goes first, then the account and the temporary folder.
			_container.Dispose();
			RemoveCloudAccount(_dataFolder, _user);
			Directory.Delete(_folder, true);
		}

		/// <summary>
		/// Logs in, puts report.txt and the folder Projects (with plan.txt) in the account and
		/// returns their nodes as the cloud browser gets them.
		/// </summary>
		private INodeRepresentation[] LoginWithCloudItems(string host)
		{
			// The login must succeed before the account's files are written and listed.
			Assert.Equal(ServiceStatus.Success, _service.LoginToHost(host, _user, "pw").Status);
			// Files written under this folder appear in the account's root listing.
			string root = Path.Combine(_dataFolder, "files", _user);
			File.WriteAllText(Path.Combine(root, "report.txt"), "quarterly report");
			Directory.CreateDirectory(Path.Combine(root, "Projects"));
			File.WriteAllText(Path.Combine(root, "Projects", "plan.txt"), "the plan");

			// Result blocks until the root listing task finishes.
			List<INodeRepresentation> children = GetRoot(_service).Result.Children.List;
			// Single throws unless each name occurs exactly once, so the result is always [file,
			// folder]; tests use index 0 for report.txt and index 1 for Projects.
			return new[] { children.Single(n => n.DisplayName == "report.txt"), children.Single(n => n.DisplayName == "Projects") };
		}

		private OutlookStandIn.MailItem NewMail(string recipient)
		{
			var mail = new OutlookStandIn.MailItem(new OutlookStandIn.Application("Tester", "tester@localhost", _folder));
			mail.Subject = "Files";
			// This paragraph is checked after processing to show the original body text survives.
			mail.HTMLBody = "<html><body><p>Here they are.</p></body></html>";
			mail.Recipients.Add(recipient);
			return mail;
		}

		private INodeShareSettings Settings(bool secure)
		{
			// Each attach gets fresh settings from the factory, with only SecureShare changed.
			INodeShareSettings settings = _container.Resolve<INodeShareSettingsFactory>().Create();
			settings.SecureShare = secure;
			return settings;
		}

		[Fact]
		public async Task CloudFileLocalFileAndFolderEndAsThreeWorkingLinksInTheBody()
		{
			const string host = "http://localhost:18090";
			INodeRepresentation[] nodes = LoginWithCloudItems(host);
			string local = Path.Combine(_folder, "notes.txt");
			File.WriteAllText(local, "meeting notes");
			OutlookStandIn.MailItem mail = NewMail("ann@example.com");
			Assert.Equal(ServiceStatus.Success, _service.CloudAttach(mail, nodes[0], Settings(false)).Status);
			Assert.Equal(ServiceStatus.Success, _service.CloudAttach(mail, nodes[1], Settings(false)).Status);
			Assert.Equal(ServiceStatus.Success, _service.LocalAttach(mail, local, Settings(false), false).Status);
			// The sender name set here is the one the processed body must contain.
			mail.SetSenderName(null, "Tester");
			// Each attachment has a temporary file on disk; all three must exist now so the later
			// check proves that processing deleted them.
			string[] placeholderFiles = mail.Attachments.Cast<OL.Attachment>().Select(a => a.GetTempFilePath(null)).ToArray();
			Assert.Equal(3, placeholderFiles.Count(File.Exists));

			// An empty permissions list is enough because none of the shares is secure.
			ServiceReply reply = await _service.ProcessSolroZos(mail, new List<RecipientSharePermissions>());

			Assert.Equal(ServiceStatus.Success, reply.Status);
			Assert.Equal(0, mail.Attachments.Count);
			Assert.DoesNotContain(placeholderFiles, File.Exists);
			Assert.Contains("Here they are.", mail.HTMLBody);
			Assert.Contains("Tester shared these files with you", mail.HTMLBody);
			// A link can appear more than once in the body, so Distinct reduces the matches to one
			// per shared item: three items give three links.
			string[] links = Regex.Matches(mail.HTMLBody, Regex.Escape(host) + @"/s/\w+").Cast<Match>().Select(m => m.Value).Distinct().ToArray();
			Assert.Equal(3, links.Length);
			using (var http = new HttpClient())
			{
				// The folder's link serves a listing whose line for plan.txt starts with the name
				// and a tab.
				string[] contents = await Task.WhenAll(links.Select(link => http.GetStringAsync(link)));
				Assert.Contains("quarterly report", contents);
				Assert.Contains("meeting notes", contents);
				Assert.Contains(contents, c => c.StartsWith("plan.txt\t"));
			}
		}

		[Fact]
		public async Task SecureFolderShareIsSentPerRecipientAndLeavesNoPublicLink()
		{
			const string host = "http://localhost:18091";
			INodeRepresentation folder = LoginWithCloudItems(host)[1];
			// Building the recipient from the per-test user makes the outbox line unique to this
			// test when tests run in parallel.
			string bob = "bob-" + _user + "@example.com";
			OutlookStandIn.MailItem mail = NewMail(bob);
			Assert.Equal(ServiceStatus.Success, _service.CloudAttach(mail, folder, Settings(true)).Status);
			// With CanDelete false, the share file's subscriber entry is expected to end in
			// True|False.
			var permissions = new List<RecipientSharePermissions> { new RecipientSharePermissions(bob) { CanDelete = false } };

			ServiceReply reply = await _service.ProcessSolroZos(mail, permissions);

			Assert.Equal(ServiceStatus.Success, reply.Status);
			Assert.Equal(0, mail.Attachments.Count);
			// A secure share must put no public /s/ link in the mail; the link only goes out in
			// the per-recipient notice.
			Assert.DoesNotContain("/s/", mail.HTMLBody);
			Assert.Contains("sent to each recipient separately", mail.HTMLBody);
			// Outbox lines are tab-separated; Single requires exactly one secure-share notice for
			// this recipient.
			string notice = File.ReadAllLines(Path.Combine(_dataFolder, "outbox.txt")).Single(l => l.Contains("\tsecure-share\t" + bob + "\t"));
			// Group 1 is the share id, which names the share file; group 2 is the h value the
			// subscriber entry must carry.
			Match link = Regex.Match(notice, Regex.Escape(host) + @"/s/(\w+)\?h=(\w+)");
			Assert.True(link.Success, notice);
			Assert.Contains("Subscriber=" + bob + "|" + link.Groups[2].Value + "|True|False",
				File.ReadAllText(Path.Combine(_dataFolder, "shares", link.Groups[1].Value + ".txt")));
			using (var http = new HttpClient())
			{
				Assert.StartsWith("plan.txt\t", await http.GetStringAsync(link.Value));
				// The same share without its h value is refused, so only the per-recipient link
				// opens it.
				Assert.Equal(HttpStatusCode.Forbidden, (await http.GetAsync(host + "/s/" + link.Groups[1].Value)).StatusCode);
			}
		}

		[Fact]
		public void AttachingToAMailWithAPlaceholderFromBeforeARestartAddsTheLink()
		{
			INodeRepresentation[] nodes = LoginWithCloudItems("http://localhost:18093");
			OutlookStandIn.MailItem mail = NewMail("ann@example.com");
			Assert.Equal(ServiceStatus.Success, _service.CloudAttach(mail, nodes[0], Settings(false)).Status);

			// A second container built the same way acts as the add-in after a restart, attaching
			// to a mail that already holds a link attachment from the first service.
			using (var restarted = new Container())
			{
				AssemblyLoader.AutoLoad(restarted);
				ServiceReply reply = restarted.Resolve<IOutlookService>().CloudAttach(mail, nodes[1], Settings(false));
				Assert.Equal(ServiceStatus.Success, reply.Status);
			}

			// Both attachments end as share links, in the order they were attached.
			Assert.Equal(new[] { "report.txt (Share Link)", "Projects (Share Link)" }, mail.Attachments.Cast<OL.Attachment>().Select(a => a.DisplayName));
		}

		[Fact]
		public async Task SecureLinkTheServerRefusesStopsTheMailWithTheServersMessage()
		{
			INodeRepresentation file = LoginWithCloudItems("http://localhost:18094")[0];
			OutlookStandIn.MailItem mail = NewMail("ann@example.com");
			Assert.Equal(ServiceStatus.Success, _service.CloudAttach(mail, file, Settings(true)).Status);
			// Deleting the file after the attach makes the server refuse the secure link only when
			// the mail is processed.
			File.Delete(Path.Combine(_dataFolder, "files", _user, "report.txt"));
			OutlookServiceReply<string> reported = null;

			// The async variant reports through the callback instead of a return value, so the
			// test keeps the last reply it is given.
			await _service.ProcessSolroZosAsync(mail, new List<RecipientSharePermissions>(), reply => reported = reply);

			Assert.Equal(ServiceStatus.Failure, reported.Status);
			Assert.Contains("The item to share does not exist.", reported.Result);
			Assert.False(mail.Sent);
			// On failure the mail is not sent and keeps its attachment.
			Assert.Equal(1, mail.Attachments.Count);
		}

		[Fact]
		public async Task MissingLocalFileFailsAskingToReattach()
		{
			Assert.Equal(ServiceStatus.Success, _service.LoginToHost("http://localhost:18092", _user, "pw").Status);
			string missing = Path.Combine(_folder, "gone.txt");
			OutlookStandIn.MailItem mail = NewMail("ann@example.com");
			// Attaching a path that does not exist still succeeds; the missing file only shows up
			// during processing.
			Assert.Equal(ServiceStatus.Success, _service.LocalAttach(mail, missing, Settings(false), false).Status);
			OutlookServiceReply<string> reported = null;

			await _service.ProcessSolroZosAsync(mail, new List<RecipientSharePermissions>(), reply => reported = reply);

			// The null check proves the callback ran at all before the reply's fields are read.
			Assert.NotNull(reported);
			Assert.Equal(ServiceStatus.Failure, reported.Status);
			Assert.Contains("gone.txt", reported.Result);
			Assert.Contains("Please re-attach.", reported.Result);
			Assert.False(mail.Sent);
		}
	}
}
