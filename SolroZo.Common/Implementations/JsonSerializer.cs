using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SolroZo.Common.Abstractions;

namespace SolroZo.Common.Implementations
{
	/// <summary>
	/// Newtonsoft.Json. Values held through an interface (e.g. the children of a node) carry their
	/// type name, which may only name a type of a SolroZo assembly.
	/// </summary>
	public class JsonSerializer : ISerializer
	{
		private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.Auto,
			SerializationBinder = new SolroZoTypesBinder(),
		};

		public string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value, Settings);
		}

		public object Deserialize(string value, Type type)
		{
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			return JsonConvert.DeserializeObject(value, type, Settings);
		}

		private class SolroZoTypesBinder : DefaultSerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (assemblyName == null || !assemblyName.StartsWith("SolroZo.", StringComparison.Ordinal))
				{
					throw new JsonSerializationException(string.Format("Type {0}, {1} is not allowed here.", typeName, assemblyName));
				}
				return base.BindToType(assemblyName, typeName);
			}
		}
	}
}
