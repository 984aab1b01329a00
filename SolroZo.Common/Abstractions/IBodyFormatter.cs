using System.Collections.Generic;

namespace SolroZo.Common.Abstractions
{
	/// <summary>
	/// Writes the share links of a mail into its HTML body.
	/// </summary>
	public interface IBodyFormatter
	{
		/// <summary>
		/// Returns the body with a block that lists each link (url to display name), shared by
		/// <paramref name="senderName"/>, and a note when secure links were sent to each recipient
		/// separately.
		/// </summary>
		string InsertLinks(string htmlBody, IDictionary<string, string> links, string senderName, bool secureLinksSentSeparately);
	}
}
