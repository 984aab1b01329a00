namespace SolroZo.Common.Abstractions
{
	/// <summary>
	/// Formats the server address the user types and the one stored as "Host" + "Port".
	/// </summary>
	public interface IHostFormatter
	{
		/// <summary>
		/// "scheme://host:port"; no port part when the port is empty or the scheme's default.
		/// </summary>
		string Format(string host, string port);

		/// <summary>
		/// The port of a URL as text.
		/// </summary>
		string GetPort(string host);
	}
}
