using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SolroZo.Cloud.StandIn;
using SolroZo.Common.Abstractions;
using SolroZo.Injection;
using SolroZo.Model.ValueObjects;
using SolroZo.Outlook.Model.Services;
using SolroZo.Outlook.Service;
using SolroZo.Outlook.Service.Representation;
using SolroZo.Outlook.Service.Responses;
using Xunit;

namespace SolroZo.Outlook.Tests
{
	/// <summary>
	/// Helpers the test classes share: an STA thread for the add-in's UI code, message pumping,
	/// and accounts in the cloud stand-in's data folder.
	/// </summary>
	internal static class TestSupport
	{
		/// <summary>
		/// Runs the body on an STA thread, as Outlook calls its add-ins (the test runner's threads are
		/// MTA), and rethrows what it throws.
		/// </summary>
		public static void OnStaThread(Action body)
		{
			ExceptionDispatchInfo failure = null;
			var thread = new Thread(() =>
			{
				try
				{
					body();
				}
				catch (Exception ex)
				{
					failure = ExceptionDispatchInfo.Capture(ex);
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			failure?.Throw();
		}

		/// <summary>
		/// Pumps messages (callbacks marshalled to this thread) until the condition holds.
		/// </summary>
		public static void WaitFor(Func<bool> condition, string what)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(30);
			while (!condition())
			{
				Assert.True(DateTime.UtcNow < end, "Timed out waiting for: " + what);
				System.Windows.Forms.Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		public static TreeNode Node(TreeNodeCollection nodes, string text) => nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == text);

		public static string NewUser(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 10);

		/// <summary>
		/// The cloud stand-in's data folder as the container's cloud serves it, created if missing.
		/// </summary>
		public static string StandInDataFolder(Container container)
		{
			string folder = ((CloudStandIn)container.Resolve<ICloud>()).DataFolder;
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>
		/// Adds an account with the password (and second-factor code, if any) to the stand-in's data.
		/// </summary>
		public static void AddCloudAccount(string dataFolder, string user, string password, string code = "")
		{
			File.AppendAllText(Path.Combine(dataFolder, "accounts.txt"), user + "|" + password + "|" + code + "|yes|no\n");
		}

		/// <summary>
		/// Removes the account and its files from the stand-in's data.
		/// </summary>
		public static void RemoveCloudAccount(string dataFolder, string user)
		{
			string accounts = Path.Combine(dataFolder, "accounts.txt");
			File.WriteAllLines(accounts, File.ReadAllLines(accounts).Where(l => !l.StartsWith(user + "|")));
			if (Directory.Exists(Path.Combine(dataFolder, "files", user)))
				Directory.Delete(Path.Combine(dataFolder, "files", user), true);
		}

		/// <summary>
		/// The service's current token.
		/// </summary>
		public static IToken ServiceToken(Container container) => container.Resolve<IDistributedCache>().Get<IToken>("Service_Token");

		/// <summary>
		/// The account's root node as the cloud browser gets it.
		/// </summary>
		public static ServiceReply<INodeRepresentation> GetRoot(IOutlookService service)
		{
			var done = new TaskCompletionSource<ServiceReply<INodeRepresentation>>();
			service.GetRepresentationAsync(true, reply => done.SetResult(reply));
			Assert.True(done.Task.Wait(10000), "no answer from the service");
			return done.Task.Result;
		}
	}
}
