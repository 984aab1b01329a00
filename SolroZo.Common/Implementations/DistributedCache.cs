using System.Collections.Concurrent;
using SolroZo.Common.Abstractions;

namespace SolroZo.Common.Implementations
{
	/// <summary>
	/// In-process values shared by every part of the add-in (the container gives one instance).
	/// </summary>
	public class DistributedCache : IDistributedCache
	{
		private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();

		/// <summary>
		/// default(T) when the key is missing or holds a value of another type.
		/// </summary>
		public T Get<T>(string key)
		{
			object value;
			return _values.TryGetValue(key, out value) && value is T ? (T)value : default(T);
		}

		public void Replace<T>(string key, T value)
		{
			_values[key] = value;
		}
	}
}
