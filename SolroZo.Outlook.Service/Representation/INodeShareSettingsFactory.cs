namespace SolroZo.Outlook.Service.Representation
{
	/// <summary>
	/// Factory to create instances of INodeShareSettings
	/// </summary>
	public interface INodeShareSettingsFactory
	{
		/// <summary>
		/// Create instance of INodeShareSettings
		/// </summary>
		INodeShareSettings Create();
	}
}
