namespace SolroZo.Outlook.Service.Representation
{
	/// <summary>
	/// Represents the share settings of a node
	/// </summary>
	public interface INodeShareSettings
	{
		/// <summary>
		/// Gets and sets notification when file uploaded
		/// </summary>
		bool NotifyOnUpload { get; set; }

		/// <summary>
		/// Gets and sets notification when file downloaded
		/// </summary>
		bool NotifyOnDownload { get; set; }

		/// <summary>
		/// Gets and sets expiry days of share
		/// </summary>
		int? ExpireShareAfter { get; set; }

		/// <summary>
		/// Gets and sets download limit for the share
		/// </summary>
		int? DownloadLimit { get; set; }

		/// <summary>
		/// Gets and sets secure share option enable or disable
		/// </summary>
		bool SecureShare { get; set; }
	}
}
