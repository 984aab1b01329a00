using SolroZo.Common.AttachmentPolicy;

namespace SolroZo.Common.Abstractions
{
	/// <summary>
	/// The user's attachment policy: when attachments become share links and where local files
	/// are uploaded.
	/// </summary>
	public interface IAttachmentPolicyManager
	{
		AttachmentPolicyMode AttachmentPolicy { get; set; }

		int AttachmentLimitInMB { get; set; }

		bool ShowAttachmentNotice { get; set; }

		bool NativeClipDisabled { get; set; }

		bool UseDefaultUploadFolder { get; set; }

		string UploadFolder { get; set; }

		/// <summary>
		/// Null means the account's own root.
		/// </summary>
		long? UploadRootId { get; set; }
	}
}
