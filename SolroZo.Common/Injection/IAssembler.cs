namespace SolroZo.Injection
{
	/// <summary>
	/// Registers one assembly's implementations in the container.
	/// </summary>
	public interface IAssembler
	{
		void RegisterDependencies(Container injector);
	}
}
