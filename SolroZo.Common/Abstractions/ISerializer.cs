using System;

namespace SolroZo.Common.Abstractions
{
	public interface ISerializer
	{
		string Serialize(object value);

		/// <summary>
		/// Returns null for an empty text.
		/// </summary>
		object Deserialize(string value, Type type);
	}
}
