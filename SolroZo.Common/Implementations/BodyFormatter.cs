using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using SolroZo.Common.Abstractions;

namespace SolroZo.Common.Implementations
{
	/// <summary>
	/// Writes the share links into an HTML mail body, right after its &lt;body&gt; tag.
	/// </summary>
	public class BodyFormatter : IBodyFormatter
	{
		private static readonly Regex BodyTag = new Regex(@"<body\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

		/// <summary>
		/// The block lists each link as &lt;a href=url&gt;name&lt;/a&gt;, all text HTML-encoded. With
		/// no links and no secure links the body is returned unchanged. Without a &lt;body&gt; tag the
		/// block is put in front.
		/// </summary>
		public string InsertLinks(string htmlBody, IDictionary<string, string> links, string senderName, bool secureLinksSentSeparately)
		{
			string body = htmlBody ?? string.Empty;
			bool hasLinks = links != null && links.Count > 0;
			if (!hasLinks && !secureLinksSentSeparately)
			{
				return body;
			}

			StringBuilder block = new StringBuilder();
			block.Append("<div class=\"solrozo-links\" style=\"font-family:Calibri,Arial,sans-serif;font-size:11pt\">");
			if (hasLinks)
			{
				string intro = string.IsNullOrWhiteSpace(senderName)
					? "These files were shared with you:"
					: string.Format("{0} shared these files with you:", senderName.Trim());
				block.Append("<p>").Append(WebUtility.HtmlEncode(intro)).Append("</p><ul>");
				foreach (KeyValuePair<string, string> link in links)
				{
					string name = string.IsNullOrEmpty(link.Value) ? link.Key : link.Value;
					block.Append("<li><a href=\"").Append(WebUtility.HtmlEncode(link.Key)).Append("\">")
						.Append(WebUtility.HtmlEncode(name)).Append("</a></li>");
				}
				block.Append("</ul>");
			}
			if (secureLinksSentSeparately)
			{
				block.Append("<p>").Append(WebUtility.HtmlEncode("Secure links were sent to each recipient separately.")).Append("</p>");
			}
			block.Append("</div>");

			Match match = BodyTag.Match(body);
			return match.Success
				? body.Insert(match.Index + match.Length, block.ToString())
				: block.ToString() + body;
		}
	}
}
