using System;
using System.Globalization;
using System.Net;
using SolroZo.Common.Abstractions;

namespace SolroZo.DataLayer.Access.Anchor
{
	/// <summary>
	/// Builds the server address from the registry, where "Host" holds scheme://host and "Port"
	/// the port.
	/// </summary>
	public class EndpointHostBuilder
	{
		private readonly IRegistry _registry;

		public EndpointHostBuilder(IRegistry registry)
		{
			_registry = registry;
		}

		/// <summary>
		/// The stored host with the stored port, e.g. "http://localhost:8080/". Throws
		/// InvalidOperationException when no host is stored.
		/// </summary>
		public string GetHost()
		{
			string host = _registry.GetValue("Host");
			if (string.IsNullOrEmpty(host))
			{
				throw new InvalidOperationException("No server host is stored in the settings.");
			}
			return GetHostWithPort(host);
		}

		/// <summary>
		/// <paramref name="host"/> with the stored port; unchanged when it names a port of its own
		/// or no valid port is stored.
		/// </summary>
		public string GetHostWithPort(string host)
		{
			UriBuilder builder = new UriBuilder(host);
			int port;
			if (builder.Uri.IsDefaultPort && int.TryParse(_registry.GetValue("Port"), NumberStyles.None, CultureInfo.InvariantCulture, out port) && port > 0 && port <= IPEndPoint.MaxPort)
			{
				builder.Port = port;
			}
			return builder.Uri.ToString();
		}
	}
}
