/*
 * Checks the shared library's rules directly on its classes, replacing configuration and registry
 * with the in-memory doubles defined below wherever a test must not touch the real registry. The
 * container tests resolve the Part and Whole types to show how instances are shared, built and
 * disposed, and what a missing registration reports. The attachment-policy rows trace one file
 * size and name each through the limit, exclusion and maximum-size rules of CloudUploadService.
 * The second class builds the real Connecter on an STA thread and uses reflection to confirm that
 * every readonly field was filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SolroZo.Common;
using SolroZo.Common.Abstractions;
using SolroZo.Common.AttachmentPolicy;
using SolroZo.Common.Implementations;
using SolroZo.DataLayer.Access.Anchor;
using SolroZo.Injection;
using SolroZo.Outlook.Service;
using SolroZo.Outlook.Service.Responses;
using Xunit;
using static SolroZo.Outlook.Tests.TestSupport;

namespace SolroZo.Outlook.Tests
{
	/// <summary>
	/// The rules of the shared library (004): container lifetimes, registry storage, attachment
	/// policy, host formatting, and the add-in's own composition.
	/// </summary>
	public class CommonTests
	{
		/// <summary>
		/// One megabyte in bytes, used to put the theory's file sizes exactly on and just past the
		/// MB limits.
		/// </summary>
		private const int MB = 1048576;

		#region Test doubles

		/// <summary>
		/// An in-memory configuration: a missing key gives null, and FilePath is always empty.
		/// </summary>
		private class Configuration : IConfigurationProvider
		{
			public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

			public string this[string key] => Values.TryGetValue(key, out string value) ? value : null;

			public string FilePath => string.Empty;
		}

		/// <summary>
		/// Ignores the encrypted flag entirely and stores plain strings; the overload with a
		/// default returns it only when the name is absent.
		/// </summary>
		private class MemoryRegistry : IRegistry
		{
			public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

			public string GetValue(string name, bool encrypted = false) => Values.TryGetValue(name, out string value) ? value : null;

			public string GetValue(string name, string defaultValue, bool encrypted = false) => GetValue(name) ?? defaultValue;

			public void SetValue(string name, string value, bool encrypted = false) => Values[name] = value;
		}

		public interface IPart { }

		/// <summary>
		/// Records whether Dispose was called, so the container tests can see which instances the
		/// container disposed.
		/// </summary>
		public class Part : IPart, IDisposable
		{
			public bool Disposed;

			public void Dispose() => Disposed = true;
		}

		public interface IWhole { IPart Part { get; } }

		/// <summary>
		/// Has both a parameterless constructor and one taking IPart, so the tests can show which
		/// one the container chooses.
		/// </summary>
		public class Whole : IWhole
		{
			public Whole() { }

			public Whole(IPart part) { Part = part; }

			public IPart Part { get; }
		}

		#endregion

		#region Container

		[Fact]
		public async Task Container_GivesOneInstancePerRegistration_BuiltWithTheLargestConstructor()
		{
			using (Container container = new Container())
			{
				container.RegisterType<IPart, Part>();
				container.RegisterType<IWhole, Whole>();

				// Eight resolves race on pool threads, yet all must return the same Whole, so one
				// instance per registration holds under concurrent first use.
				IWhole[] wholes = await Task.WhenAll(Enumerable.Range(0, 8).Select(_ => Task.Run(() => container.Resolve<IWhole>())));

				Assert.All(wholes, w => Assert.Same(wholes[0], w));
				// The Part inside Whole is the container's own IPart instance, which shows the
				// constructor taking IPart was used.
				Assert.Same(container.Resolve<IPart>(), wholes[0].Part);
			}
		}

		[Fact]
		public void Container_Dispose_DisposesCreatedInstancesOnly()
		{
			Part registered = new Part();
			Container container = new Container();
			container.RegisterInstance<IPart>(registered);
			// Registered as its own type, so resolving Part makes the container construct the
			// instance, unlike the IPart instance passed in above.
			container.RegisterType<Part, Part>();

			Assert.Same(registered, container.Resolve<IPart>());
			Part created = container.Resolve<Part>();
			container.Dispose();

			Assert.True(created.Disposed);
			// An instance handed in through RegisterInstance stays the caller's to dispose.
			Assert.False(registered.Disposed);
		}

		[Fact]
		public void Container_MissingRegistration_NamesTheTypeAndItsNeeder()
		{
			using (Container container = new Container())
			{
				container.RegisterType<IWhole, Whole>();

				// Whole's parameterless constructor is not used as a fallback: the largest
				// constructor is chosen and fails, because IPart has no registration.
				InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => container.Resolve<IWhole>());

				Assert.Contains(typeof(IPart).FullName, error.Message);
				Assert.Contains(typeof(Whole).FullName, error.Message);
			}
		}

		#endregion

		#region Registry

		[Fact]
		public void Registry_RoundTripsPlainAndEncryptedValues_AndFallsBackToConfiguration()
		{
			// A unique name, so the test cannot read or overwrite a value already stored under the
			// same name.
			string name = "Test" + Guid.NewGuid().ToString("N");
			Configuration configuration = new Configuration();
			configuration.Values[name] = "from config";
			configuration.Values[name + "Secret"] = "never used";
			Registry registry = new Registry(configuration);

			Assert.Equal("from config", registry.GetValue(name));
			// An encrypted read does not fall back to configuration; the configured value is
			// ignored, and only an explicit default comes back.
			Assert.Null(registry.GetValue(name + "Secret", true));
			Assert.Equal("default", registry.GetValue(name + "Secret", "default", true));

			registry.SetValue(name, "plain");
			registry.SetValue(name + "Secret", "p@ss", true);

			Assert.Equal("plain", registry.GetValue(name));
			Assert.Equal("p@ss", registry.GetValue(name + "Secret", true));
			// Read without decryption, the stored secret differs from the plain text, so SetValue
			// did encrypt it.
			Assert.NotEqual("p@ss", registry.GetValue(name + "Secret"));
		}

		#endregion

		#region Attachment policy

		[Fact]
		public void AttachmentPolicyManager_HasDefaults_AndKeepsWhatIsSet()
		{
			MemoryRegistry registry = new MemoryRegistry();
			AttachmentPolicyManager manager = new AttachmentPolicyManager(registry);

			// Defaults with an empty registry: automatic above 10 MB, with the upload folder at
			// the Shared Items root and no root id.
			Assert.Equal(AttachmentPolicyMode.AutomaticWhenLimitExceeded, manager.AttachmentPolicy);
			Assert.Equal(10, manager.AttachmentLimitInMB);
			Assert.True(manager.ShowAttachmentNotice);
			Assert.False(manager.NativeClipDisabled);
			Assert.True(manager.UseDefaultUploadFolder);
			Assert.Equal("/Shared Items", manager.UploadFolder);
			Assert.Null(manager.UploadRootId);

			manager.AttachmentPolicy = AttachmentPolicyMode.AlwaysCloud;
			manager.AttachmentLimitInMB = 25;
			manager.NativeClipDisabled = true;
			manager.UploadFolder = "/Mail";
			manager.UploadRootId = 42;

			Assert.Equal(AttachmentPolicyMode.AlwaysCloud, manager.AttachmentPolicy);
			Assert.Equal(25, manager.AttachmentLimitInMB);
			Assert.True(manager.NativeClipDisabled);
			Assert.Equal("/Mail", manager.UploadFolder);
			Assert.Equal(42L, manager.UploadRootId);

			// Setting null clears the stored root id instead of keeping the last value.
			manager.UploadRootId = null;
			Assert.Null(manager.UploadRootId);
		}

		/// <summary>
		/// The limit is 10 MB and the maximum is 50 MB. Exactly 10 MB stays a mail attachment but
		/// reports Failure, while one byte more goes to the cloud. The .EXE name matches the .exe
		/// exclusion despite the case difference. 60 MB is over the 50 MB maximum, so it is refused
		/// with Success, as is 20 MB under NeverCloud, while AlwaysCloud sends even a 1-byte file.
		/// </summary>
		[Theory]
		[InlineData(AttachmentPolicyMode.NeverCloud, "big.pdf", 20 * MB, false, ServiceStatus.Success)]
		[InlineData(AttachmentPolicyMode.AlwaysCloud, "small.pdf", 1, true, ServiceStatus.Success)]
		[InlineData(AttachmentPolicyMode.AutomaticWhenLimitExceeded, "limit.pdf", 10 * MB, false, ServiceStatus.Failure)]
		[InlineData(AttachmentPolicyMode.AutomaticWhenLimitExceeded, "over.pdf", 10 * MB + 1, true, ServiceStatus.Success)]
		[InlineData(AttachmentPolicyMode.AutomaticWhenLimitExceeded, "setup.EXE", 20 * MB, false, ServiceStatus.Success)]
		[InlineData(AttachmentPolicyMode.AutomaticWhenLimitExceeded, "huge.pdf", 60 * MB, false, ServiceStatus.Success)]
		public void ShouldBeCloudAttached_FollowsPolicyLimitAndExclusions(AttachmentPolicyMode policy, string fileName, int size, bool expected, ServiceStatus status)
		{
			MemoryRegistry registry = new MemoryRegistry();
			// BrandingName supplies the name that the policy refusal message must contain.
			registry.Values["BrandingName"] = "SolroZo";
			Configuration configuration = new Configuration();
			configuration.Values["ExcludedExtensions"] = ".exe;.bat";
			configuration.Values["PolicyMaxFileSizeInMB"] = "50";
			CloudUploadService service = new CloudUploadService(new AttachmentPolicyManager(registry), new PolicyManager(configuration), registry);

			ServiceReply<bool> reply = service.ShouldBeCloudAttached(policy, fileName, size);

			Assert.Equal(expected, reply.Result);
			Assert.Equal(status, reply.Status);
			// Only the policy refusals, the exclusion and the maximum size, must explain
			// themselves; NeverCloud declines without that message.
			if (status == ServiceStatus.Success && !expected && policy != AttachmentPolicyMode.NeverCloud)
			{
				Assert.Contains("SolroZo policy", reply.Message);
			}
		}

		#endregion

		#region Hosts

		/// <summary>
		/// A port equal to the scheme's default is left out, and a host without a scheme gets https
		/// with its own port kept. GetPort of a URL without a port gives the scheme's default, as
		/// the second row's "443" shows.
		/// </summary>
		[Theory]
		[InlineData("http://localhost", "8080", "http://localhost:8080", "8080")]
		[InlineData("https://cloud.example.com", "443", "https://cloud.example.com", "443")]
		[InlineData("cloud.example.com:8443", "", "https://cloud.example.com:8443", "8443")]
		public void HostFormatter_JoinsHostAndPort_LeavingOutDefaultPorts(string host, string port, string expected, string expectedPort)
		{
			HostFormatter formatter = new HostFormatter();

			Assert.Equal(expected, formatter.Format(host, port));
			Assert.Equal(expectedPort, formatter.GetPort(expected));
		}

		[Fact]
		public void EndpointHostBuilder_AppliesTheStoredPort()
		{
			MemoryRegistry registry = new MemoryRegistry();
			registry.Values["Host"] = "http://localhost";
			registry.Values["Port"] = "9090";
			EndpointHostBuilder builder = new EndpointHostBuilder(registry);

			// GetHost and GetHostWithPort both end with a slash, and the stored port is also
			// applied to a host passed in.
			Assert.Equal("http://localhost:9090/", builder.GetHost());
			Assert.Equal("https://other.example.com:9090/", builder.GetHostWithPort("https://other.example.com"));
			Assert.Equal("http://localhost:9090/account/recovery", AnchorHelper.GetAccessRecoveryUrl(builder.GetHost()));
		}

		#endregion
	}

	/// <summary>
	/// The add-in's own composition: in the Connecter tests' collection, which runs alone, since
	/// the Connecter reads the user's registry.
	/// </summary>
	[Collection("ConnecterTests")]
	public class CompositionCommonTests
	{
		/// <summary>
		/// Outlook creates the add-in on its STA main thread; so does this test.
		/// </summary>
		[Fact]
		public void Connecter_ResolvesEveryService()
		{
			// The Connecter is built on an STA thread, as Outlook builds it.
			OnStaThread(() =>
			{
				using (AddIn.Connecter connecter = new AddIn.Connecter())
				{
					// Every readonly non-public instance field of Connecter must be non-null after
					// construction, so a service that failed to resolve shows up by its field
					// name.
					FieldInfo[] fields = typeof(AddIn.Connecter)
						.GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
						.Where(f => f.IsInitOnly)
						.ToArray();

					Assert.NotEmpty(fields);
					Assert.All(fields, f => Assert.True(f.GetValue(connecter) != null, f.Name + " is null"));
				}
			});
		}
	}
}
