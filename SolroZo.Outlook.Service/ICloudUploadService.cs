using SolroZo.Common.AttachmentPolicy;
using SolroZo.Outlook.Service.Responses;

namespace SolroZo.Outlook.Service
{
	/// <summary>
	/// Decides on the upload of attachments to the cloud
	/// </summary>
	public interface ICloudUploadService
	{
		/// <summary>
		/// Checks whether a file should be cloud attached under the given policy
		/// </summary>
		/// <param name="policy">Attachment policy mode</param>
		/// <param name="fileName">Name of the file</param>
		/// <param name="fileSize">Size of the file</param>
		/// <returns>ServiceReply holding the decision</returns>
		ServiceReply<bool> ShouldBeCloudAttached(AttachmentPolicyMode policy, string fileName, int fileSize);
	}
}
