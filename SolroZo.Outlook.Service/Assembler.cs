/*
 * Maps the interfaces used by the Outlook service layer to their implementations in the injection
 * container. RegisterDependencies has to run before any of these interfaces is resolved from it.
 */
using SolroZo.Common;
using SolroZo.Common.Abstractions;
using SolroZo.Common.Implementations;
using SolroZo.Injection;
using SolroZo.Outlook.Service.Representation;

namespace SolroZo.Outlook.Service
{
	/// <summary>
	/// Assemble the required dependency in Container
	/// </summary>
	public class Assembler : IAssembler
	{
		/// <summary>
		/// Register dependency in Container
		/// </summary>
		/// <param name="injector">injector</param>
		public void RegisterDependencies(Container injector)
		{
			injector.RegisterType<ICloudUploadService, CloudUploadService>();
			// This maps only the closed type ILogger<OutlookService>, not other ILogger<T>
			// instantiations.
			injector.RegisterType<ILogger<OutlookService>, Logger<OutlookService>>();
			injector.RegisterType<INodeRepresentationFactory, NodeRepresentationFactory>();
			injector.RegisterType<INodeShareSettingsFactory, NodeShareSettingsFactory>();
			injector.RegisterType<IOutlookService, OutlookService>();
			injector.RegisterType<ISerializer, JsonSerializer>();
		}
	}
}
