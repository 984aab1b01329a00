/*
 * Contracts for share-link requests, for the link content that holds a URL and one hash per
 * subscriber, and for subscriber access updates. An update names its subscriber by a Hash, the
 * same kind of value that ISubscriberHashContent pairs with an email.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;

namespace SolroZo.DataLayer.Entities.Anchor
{
	public interface IShareLinkContent
	{
		string Url { get; }

		/// <summary>
		/// One hash per subscriber of a share that requires login.
		/// </summary>
		IEnumerable<ISubscriberHashContent> SubscriberHashes { get; }
	}

	public interface ISubscriberHashContent
	{
		string Email { get; }

		string Hash { get; }
	}

	public interface IShareLinkRequestParams
	{
		Uri MetadataReferenceUri { get; set; }

		int? DownloadLimit { get; set; }

		bool NotifyOnUpload { get; set; }

		bool NotifyOnDownload { get; set; }

		/// <summary>
		/// Days.
		/// </summary>
		int? ExpireShareAfter { get; set; }

		bool LoginRequired { get; set; }

		List<MailAddress> Subscribers { get; set; }
	}

	public interface IUpdateSubscriberRequestParams
	{
		string Hash { get; set; }

		bool WriteAccess { get; set; }

		bool DeleteAccess { get; set; }
	}
}
