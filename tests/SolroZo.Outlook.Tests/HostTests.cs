using System;
using System.IO;
using System.Linq;
using OutlookStandIn;
using Xunit;
using static SolroZo.Outlook.Tests.TestSupport;
using OL = Microsoft.Office.Interop.Outlook;

namespace SolroZo.Outlook.Tests
{
	/// <summary>
	/// The start job, through the Outlook stand-in host's own code: the host loads the add-in by
	/// its ProgId, builds the add-in's ribbons, a plain mail sent from the compose window lands as
	/// an .eml in the pickup folder, and closing the main window disconnects the add-in.
	/// </summary>
	public class HostTests
	{
		private static readonly string LogPath = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolroZo", "Outlook", "SolroZo.Outlook.log");

		[Fact]
		public void HostLoadsAddInSendsPlainMailAndDisconnectsOnQuit()
		{
			string pickup = Path.Combine(Path.GetTempPath(), "pickup-" + Guid.NewGuid().ToString("N"));
			// A missing log counts as length 0, so the whole file is read later.
			long logStart = File.Exists(LogPath) ? new FileInfo(LogPath).Length : 0;

			// Assertion failures inside RunHost are rethrown here and fail this test.
			OnStaThread(() => RunHost(pickup));

			// Single fails unless exactly one .eml exists; the folder name is new for each run.
			string eml = File.ReadAllText(Directory.GetFiles(pickup, "*.eml").Single());
			Assert.Contains("Subject: Plain mail", eml);
			Assert.Contains("reader@example.com", eml);

			string log = ReadFrom(LogPath, logStart);
			Assert.Contains("OnDisconnection", log);
			// Splitting on '\n' means ERROR and the class name must be on the same line.
			Assert.DoesNotContain(log.Split('\n'), line => line.Contains(" ERROR ") && line.Contains("SolroZo.Outlook.AddIn.Connecter"));
		}

		private static void RunHost(string pickup)
		{
			var application = new OutlookStandIn.Application("Tester", "tester@localhost", pickup);
			var host = new AddInHost(application);
			using (var main = new MainForm(application, host))
			{
				main.Show();
				// Pumps pending window messages once before the connect state is checked.
				System.Windows.Forms.Application.DoEvents();
				Assert.True(host.Registration.Connect);
				Assert.Equal(Resources.Resources.SettingsCaption, main.AddInRibbon.Find(main, "settingsButton").Text);

				ComposeForm compose = main.NewEmail();
				Assert.NotNull(compose.AddInRibbon.Find(compose, "attachButtonAndMenu"));
				compose.To = "Reader <reader@example.com>";
				compose.Subject = "Plain mail";
				compose.Body = "No links in here.";
				compose.Send();

				var sent = application.DefaultStore.GetDefaultFolder(OL.OlDefaultFolders.olFolderSentMail);
				Assert.Equal("Plain mail", sent.Mails.Single().Subject);
				// The send must also have removed the compose form from the main form's list.
				Assert.Empty(main.ComposeForms);

				main.Close();
				Assert.False(host.Registration.Connect);
			}
		}

		private static string ReadFrom(string path, long start)
		{
			// FileShare.ReadWrite allows the log to be opened while another writer still holds it.
			using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				stream.Seek(start, SeekOrigin.Begin);
				return new StreamReader(stream).ReadToEnd();
			}
		}
	}
}
