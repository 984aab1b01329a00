namespace SolroZo.Common.Abstractions
{
	/// <summary>
	/// Values shared by every part of the add-in.
	/// </summary>
	public interface IDistributedCache
	{
		/// <summary>
		/// Returns default(T) for a missing key.
		/// </summary>
		T Get<T>(string key);

		void Replace<T>(string key, T value);
	}
}
