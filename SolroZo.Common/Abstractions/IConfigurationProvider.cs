namespace SolroZo.Common.Abstractions
{
	/// <summary>
	/// The add-in's configuration file (appSettings).
	/// </summary>
	public interface IConfigurationProvider
	{
		/// <summary>
		/// Returns null for a key that is not present.
		/// </summary>
		string this[string key] { get; }

		string FilePath { get; }
	}
}
