using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SolroZo.Common.Abstractions;
using SolroZo.Injection;
using SolroZo.Outlook.Service;
using SolroZo.Outlook.Service.Representation;
using SolroZo.Outlook.Service.Responses;
using Xunit;
using static SolroZo.Outlook.Tests.TestSupport;

namespace SolroZo.Outlook.Tests
{
	/// <summary>
	/// The add-in's cloud side (login, second factor, upload, share links, token expiry) through
	/// OutlookService, composed as Connecter composes it, against the cloud stand-in on loopback.
	/// Each test has its own account in the stand-in's data folder and its own port. In the
	/// collection that runs alone: the tests store credentials in the user's registry and shorten
	/// the stand-in's token lifetime.
	/// </summary>
	[Collection("ConnecterTests")]
	public class CloudTests : IDisposable
	{
		private readonly Container _container = new Container();
		private readonly IOutlookService _service;
		private readonly string _dataFolder;
		private readonly string _user = NewUser("u");

		/// <summary>
		/// Answers true on every expiry, which the last test shows makes the service log in again
		/// instead of refreshing. The count uses Interlocked because the service may call back from
		/// another thread.
		/// </summary>
		private class RefusingCallbacks : IAccessTokenCallbacks
		{
			public int Calls;

			public bool expired(IOutlookService sender)
			{
				Interlocked.Increment(ref Calls);
				return true;
			}
		}

		public CloudTests()
		{
			AssemblyLoader.AutoLoad(_container);
			_service = _container.Resolve<IOutlookService>();
			_dataFolder = StandInDataFolder(_container);
		}

		public void Dispose()
		{
			// Reset before the container goes, because the upload folder is stored outside the
			// container and would otherwise carry over into later tests.
			_container.Resolve<IAttachmentPolicyManager>().UploadFolder = null;
			_container.Dispose();
			RemoveCloudAccount(_dataFolder, _user);
			File.Delete(Path.Combine(_dataFolder, "settings.txt"));
		}

		private void AddAccount(string code = "", int tokenLifetimeSeconds = 3600)
		{
			AddCloudAccount(_dataFolder, _user, "pw", code);
			File.WriteAllText(Path.Combine(_dataFolder, "settings.txt"), "TokenLifetimeSeconds=" + tokenLifetimeSeconds + "\n");
		}

		[Fact]
		public void LoginWithTheRightPasswordConnectsAndAllowsShares()
		{
			AddAccount();

			Assert.Equal(ServiceStatus.Success, _service.LoginToHost("http://localhost:18080", _user, "pw").Status);
			Assert.True(_service.IsConnected);
			Assert.True(_service.IsCurrentTokenValid());
			Assert.True(_service.SolroZoAllowed());
		}

		[Fact]
		public void LoginWithAWrongPasswordIsRefused()
		{
			AddAccount();

			Assert.Equal(ServiceStatus.AuthenticationRequired, _service.LoginToHost("http://localhost:18081", _user, "wrong").Status);
			Assert.False(_service.IsConnected);
			Assert.False(_service.IsCurrentTokenValid());
		}

		[Fact]
		public void SecondFactorAccountNeedsItsCode()
		{
			AddAccount("314159");
			const string host = "http://localhost:18082";

			Assert.Equal(ServiceStatus.AuthenticationCodeRequired, _service.LoginToHost(host, _user, "pw").Status);
			// A wrong code gets the same answer as no code at all, and neither attempt leaves the
			// service connected.
			Assert.Equal(ServiceStatus.AuthenticationCodeRequired, _service.LoginToHost(host, _user, "pw", "000000").Status);
			Assert.False(_service.IsConnected);
			Assert.Equal(ServiceStatus.Success, _service.LoginToHost(host, _user, "pw", "314159").Status);
		}

		[Fact]
		public void ShutdownDoesNotWaitForALoginJobWhoseCallbackThrew()
		{
			AddAccount();
			var answered = new ManualResetEventSlim();
			// The callback signals first and then throws, so the wait below proves the reply
			// arrived and the check that follows measures only Shutdown.
			_service.LoginToHostAsync("http://localhost:18086", _user, "pw", reply =>
			{
				answered.Set();
				throw new InvalidOperationException("the caller's callback failed");
			});
			Assert.True(answered.Wait(10000), "no answer from the service");

			var watch = Stopwatch.StartNew();
			_service.Shutdown();

			Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "Shutdown waited " + watch.Elapsed);
		}

		[Fact]
		public async Task LocalFileGoesIntoANewUploadFolderAndItsLinkStopsAtTheDownloadLimit()
		{
			AddAccount();
			Assert.Equal(ServiceStatus.Success, _service.LoginToHost("http://localhost:18083", _user, "pw").Status);
			string file = Path.Combine(Path.GetTempPath(), _user + ".bin");
			// 70000 bytes of a varying pattern, so a truncated or misordered upload fails the byte
			// comparisons with both the stored file and the download.
			byte[] bytes = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();
			File.WriteAllBytes(file, bytes);
			_container.Resolve<IAttachmentPolicyManager>().UploadFolder = "/Shared Items/Mail/" + _user;
			var mail = new OutlookStandIn.MailItem(new OutlookStandIn.Application("Tester", "tester@localhost", Path.GetTempPath()));
			INodeShareSettings settings = _container.Resolve<INodeShareSettingsFactory>().Create();
			// A limit of one lets exactly one download through: the first GET returns the bytes
			// and the second gets 410 Gone.
			settings.DownloadLimit = 1;
			Assert.Equal(ServiceStatus.Success, _service.LocalAttach(mail, file, settings, false).Status);

			// Uploads the attachment into the folder set above and writes its share link into the
			// mail's HTML body, where the regular expression below finds it.
			ServiceReply reply = await _service.ProcessSolroZos(mail, null);

			Assert.Equal(ServiceStatus.Success, reply.Status);
			Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(_dataFolder, "files", _user, "Shared Items", "Mail", _user, _user + ".bin")));
			string link = Regex.Match(mail.HTMLBody, @"http://localhost:18083/s/\w+").Value;
			using (var http = new HttpClient())
			{
				Assert.Equal(bytes, await http.GetByteArrayAsync(link));
				Assert.Equal(HttpStatusCode.Gone, (await http.GetAsync(link)).StatusCode);
			}
			File.Delete(file);
		}

		[Fact]
		public void ExpiredTokenIsRefreshedWhenTheAddInLetsIt()
		{
			AddAccount(tokenLifetimeSeconds: 2);
			Assert.Equal(ServiceStatus.Success, _service.LoginToHost("http://localhost:18084", _user, "pw").Status);
			string token = ServiceToken(_container).Value;
			int refreshed = 0;
			_service.AccessTokenRefreshed += (sender, args) => Interlocked.Increment(ref refreshed);
			// Half a second past the two-second lifetime, so the token is surely expired when the
			// next call is made.
			Thread.Sleep(2500);
			Assert.False(_service.IsCurrentTokenValid());

			ServiceReply<INodeRepresentation> root = GetRoot(_service);

			Assert.Equal(ServiceStatus.Success, root.Status);
			Assert.Contains(root.Result.Children.List, n => n.DisplayName == "Shared Items");
			// With no callbacks set, the refresh event fires exactly once, and the stored token
			// value is asserted unchanged; the refusing case below asserts a different value
			// instead.
			Assert.Equal(1, refreshed);
			Assert.Equal(token, ServiceToken(_container).Value);
		}

		[Fact]
		public void ExpiredTokenTheAddInRefusesLeadsToANewLogin()
		{
			AddAccount(tokenLifetimeSeconds: 2);
			Assert.Equal(ServiceStatus.Success, _service.LoginToHost("http://localhost:18085", _user, "pw").Status);
			string token = ServiceToken(_container).Value;
			var callbacks = new RefusingCallbacks();
			_service.setAccessTokenCallbacks(callbacks);
			Thread.Sleep(2500);

			ServiceReply<INodeRepresentation> root = GetRoot(_service);

			Assert.Equal(ServiceStatus.Success, root.Status);
			// The callback is asked once, and refusing it leads to a fresh login, which yields a
			// new token value that is valid.
			Assert.Equal(1, callbacks.Calls);
			Assert.NotEqual(token, ServiceToken(_container).Value);
			Assert.True(_service.IsCurrentTokenValid());
		}
	}
}
