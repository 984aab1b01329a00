using System;

namespace SolroZo.DataLayer.Access.Anchor
{
	public static class AnchorHelper
	{
		/// <summary>
		/// The server's page where a user regains access (lost password or second-factor device).
		/// </summary>
		public const string AccessRecoveryPath = "/account/recovery";

		/// <summary>
		/// GetAccessRecoveryUrl("http://localhost:8080/") = "http://localhost:8080/account/recovery".
		/// </summary>
		public static string GetAccessRecoveryUrl(string host)
		{
			return new Uri(new Uri(host), AccessRecoveryPath).ToString();
		}
	}
}
