/*
 * Mutable settings for sharing a node: upload and download notifications, an optional expiry and
 * download limit, and a secure-share flag.
 */
namespace SolroZo.Outlook.Service.Representation
{
    internal class NodeShareSettings : INodeShareSettings
    {
        public bool NotifyOnUpload { get; set; }

        public bool NotifyOnDownload { get; set; }

        public int? ExpireShareAfter { get; set; }

        public int? DownloadLimit { get; set; }

        public bool SecureShare { get; set; }
    }
}
