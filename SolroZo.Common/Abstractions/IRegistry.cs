namespace SolroZo.Common.Abstractions
{
	/// <summary>
	/// The add-in's settings in the current user's registry key. Values written with
	/// <c>encrypted</c> set are stored protected for the current user and must be read the same way.
	/// </summary>
	public interface IRegistry
	{
		/// <summary>
		/// Returns null when the value is missing.
		/// </summary>
		string GetValue(string name, bool encrypted = false);

		string GetValue(string name, string defaultValue, bool encrypted = false);

		void SetValue(string name, string value, bool encrypted = false);
	}
}
