// Stand-in for the cloud SDK's registration: the real cloud service and its SDK cannot be had, so
// this assembly (found in bin/ by AssemblyLoader.AutoLoad) registers CloudStandIn as ICloud.
using SolroZo.Common.Abstractions;
using SolroZo.Common.Implementations;
using SolroZo.Injection;
using SolroZo.Outlook.Model.Services;

namespace SolroZo.Cloud.StandIn
{
	public class Assembler : IAssembler
	{
		public void RegisterDependencies(Container injector)
		{
			injector.RegisterType<ICloud, CloudStandIn>();
			injector.RegisterType<ILogger<CloudStandIn>, Logger<CloudStandIn>>();
		}
	}
}
