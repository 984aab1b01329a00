using System;
using System.Globalization;
using System.Net;
using SolroZo.Common.Abstractions;

namespace SolroZo.Common.Implementations
{
	/// <summary>
	/// Server addresses as "scheme://host[:port]". An address typed without a scheme is taken as
	/// https.
	/// </summary>
	public class HostFormatter : IHostFormatter
	{
		/// <summary>
		/// Format("http://localhost", "8080") = "http://localhost:8080"; Format("https://a.com",
		/// "443") = "https://a.com"; an empty or non-numeric port keeps the address's own port. An
		/// empty host gives an empty text; an address that is no URL is returned trimmed.
		/// </summary>
		public string Format(string host, string port)
		{
			Uri uri;
			if (!TryParse(host, out uri))
			{
				return (host ?? string.Empty).Trim();
			}

			UriBuilder builder = new UriBuilder(uri);
			int portNumber;
			if (int.TryParse(port, NumberStyles.None, CultureInfo.InvariantCulture, out portNumber) && portNumber > 0 && portNumber <= IPEndPoint.MaxPort)
			{
				builder.Port = portNumber;
			}
			// The authority part leaves out a port that is the scheme's default.
			return builder.Uri.GetLeftPart(UriPartial.Authority);
		}

		/// <summary>
		/// GetPort("http://localhost:8080") = "8080", GetPort("https://a.com") = "443"; empty when
		/// the address is no URL.
		/// </summary>
		public string GetPort(string host)
		{
			Uri uri;
			return TryParse(host, out uri) ? uri.Port.ToString(CultureInfo.InvariantCulture) : string.Empty;
		}

		private static bool TryParse(string host, out Uri uri)
		{
			uri = null;
			if (string.IsNullOrWhiteSpace(host))
			{
				return false;
			}

			string text = host.Trim();
			if (text.IndexOf("://", StringComparison.Ordinal) < 0)
			{
				text = Uri.UriSchemeHttps + "://" + text;
			}
			return Uri.TryCreate(text, UriKind.Absolute, out uri) && !string.IsNullOrEmpty(uri.Host);
		}
	}
}
