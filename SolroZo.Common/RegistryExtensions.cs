using SolroZo.Common.Abstractions;
using SolroZo.DataLayer.Access.Anchor;

namespace SolroZo.Common
{
	public static class RegistryExtensions
	{
		/// <summary>
		/// The stored user name, or null.
		/// </summary>
		public static string GetUsername(this IRegistry registry)
		{
			return registry.GetValue("UserID");
		}

		/// <summary>
		/// The stored server address with its port ("Host" + "Port"), or null when no host is
		/// stored.
		/// </summary>
		public static string GetHost(this IRegistry registry)
		{
			return string.IsNullOrEmpty(registry.GetValue("Host")) ? null : new EndpointHostBuilder(registry).GetHost();
		}
	}
}
