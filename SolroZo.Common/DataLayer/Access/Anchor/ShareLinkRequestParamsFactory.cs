/*
 * Produces blank share-link request parameters for a caller to fill in. Every limit is null, every
 * flag is false, and the subscriber list is empty but never null, so subscribers can be added at
 * once without a null check.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using SolroZo.DataLayer.Entities.Anchor;

namespace SolroZo.DataLayer.Access.Anchor
{
	public class ShareLinkRequestParamsFactory : IShareLinkRequestParamsFactory
	{
		/// <summary>
		/// New parameters: no limits, no notifications, no login, no subscribers.
		/// </summary>
		public IShareLinkRequestParams Create()
		{
			return new ShareLinkRequestParams();
		}
	}

	public class ShareLinkRequestParams : IShareLinkRequestParams
	{
		public Uri MetadataReferenceUri { get; set; }

		public int? DownloadLimit { get; set; }

		public bool NotifyOnUpload { get; set; }

		public bool NotifyOnDownload { get; set; }

		public int? ExpireShareAfter { get; set; }

		public bool LoginRequired { get; set; }

		public List<MailAddress> Subscribers { get; set; } = new List<MailAddress>();
	}
}
