using SolroZo.Common.Abstractions;
using SolroZo.Common.ApplicationSettings;
using SolroZo.Common.PolicyManager;
using SolroZo.DataLayer.Access.Anchor;
using SolroZo.Injection;

namespace SolroZo.Common.Implementations
{
	/// <summary>
	/// Registers SolroZo.Common's implementations; AssemblyLoader.AutoLoad runs it before the
	/// other assemblies' Assemblers. IConfigurationProvider (needed by Registry, ApplicationSettings
	/// and PolicyManager) is registered by the add-in, ISerializer by the service.
	/// </summary>
	public class Assembler : IAssembler
	{
		public void RegisterDependencies(Container injector)
		{
			injector.RegisterType<IApplicationSettings, ApplicationSettings>();
			injector.RegisterType<IAttachmentPolicyManager, AttachmentPolicyManager>();
			injector.RegisterType<IBodyFormatter, BodyFormatter>();
			injector.RegisterType<IDirectory, Directory>();
			injector.RegisterType<IDistributedCache, DistributedCache>();
			injector.RegisterType<IHostFormatter, HostFormatter>();
			injector.RegisterType<IMainThreadGuard, MainThreadGuard>();
			injector.RegisterType<IPolicyManager, PolicyManager>();
			injector.RegisterType<IRegistry, Registry>();
			injector.RegisterType<IThreadPool, ThreadPool>();

			injector.RegisterType<ITokenFactory, TokenFactory>();
			injector.RegisterType<IShareLinkRequestParamsFactory, ShareLinkRequestParamsFactory>();
			injector.RegisterType<IUpdateSubscriberRequestParamsFactory, UpdateSubscriberRequestParamsFactory>();
		}
	}
}
